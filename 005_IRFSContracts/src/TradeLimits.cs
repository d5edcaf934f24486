/*
 * Reports a client's trading limits at one moment: a success flag with a message, the timestamp,
 * and several double amounts named fLimit, f686, fGuarantie, f687 and fTotal, returned by
 * GetLimitsOnCurrentTime.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct TradeLimits
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public string strMessage;
        [DataMember]
        public DateTime dtDateTime;
        /// <summary>
        /// Amounts are double, so values carry binary floating-point rounding; compare them with a
        /// tolerance rather than exact equality.
        /// </summary>
        [DataMember]
        public double fLimit;
        [DataMember]
        public double f686;
        [DataMember]
        public double fGuarantie;
        [DataMember]
        public double f687;
        [DataMember]
        public double fTotal;
    }
}
