/*
 * Holds a time-stamp check's validity, message, stamp time and signer certificate.
 */
using System;

namespace ElveRel.TimeStamp
{
    public class GenerationTimeStamp
    {
        public bool IsValid = false;
        public string strTsState = String.Empty;
        public DateTime dtGenerationTime;
        public BridaVia.Certificate tspCert = null;

    }
}
