// Stand-in for the time-stamp (TSP, RFC 3161), OCSP (RFC 6960) and CRL servers that ElveRel's CTimeStamp, COCSP and
// CRL call: an HttpListener on 127.0.0.1 with its own DSTU 4145 CA key and certificate made at start. POST of
// application/timestamp-query gets a token over the requested hash and the current time, POST of
// application/ocsp-request the status of each certificate from the server's list of revoked serials, GET its CRL;
// built with the BouncyCastle ASN.1 classes and signed by the CA key through the BridaVia stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using BridaVia.StandIn;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CertStatus = Org.BouncyCastle.Asn1.Ocsp.CertStatus;
using Time = Org.BouncyCastle.Asn1.X509.Time;

namespace PkiServer
{
    /// <summary>The server: its CA key and certificate, its revoked serials and the HTTP listener. Start, then Stop.</summary>
    public class PkiHost
    {
        private const string OID_GOST34311 = "1.2.804.2.1.1.1.1.2.1";
        private const string OID_DSTU4145 = "1.2.804.2.1.1.1.1.3.1.1";
        private const string OID_DATA_TST_INFO = "1.2.840.113549.1.9.16.1.4";
        private const string OID_SIGNING_CERT_V2 = "1.2.840.113549.1.9.16.2.47";
        private const string OID_TSA_POLICY = "1.2.804.2.1.1.1.2.3.1";

        private readonly KeyPair caKey = KeyMaker.NewKeyPair();
        private readonly X509CertificateStructure ca;
        private readonly Dictionary<long, RevokedInfo> revoked = new Dictionary<long, RevokedInfo>();
        private HttpListener listener;
        private Thread thread;
        private long nTspSerial;
        private long nCrlNumber;

        /// <summary>The CA certificate (DER) that signs the tokens, OCSP responses and the CRL.</summary>
        public readonly byte[] CaCertificate;

        /// <summary>http://127.0.0.1:PORT/ once started; any path answers (e.g. /tsp, /ocsp, /crl).</summary>
        public string Url { get; private set; }

        public PkiHost()
        {
            CaCertificate = KeyMaker.NewCertificate(caKey, "PKI", "PKI stand-in CA", 1, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(5),
                keyUsage: KeyMaker.KU_CA);
            ca = X509CertificateStructure.GetInstance(CaCertificate);
        }

        public void Start(int nPort)
        {
            Url = string.Format("http://127.0.0.1:{0}/", nPort);
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            thread.Join(5000);
            listener = null;
        }

        /// <summary>A user certificate issued by the CA, naming the server's CRL as its distribution point.</summary>
        public byte[] Issue(KeyPair subject, string ou, string cn, long serial)
        {
            return KeyMaker.NewCertificate(subject, ou, cn, serial, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1), caKey, CaCertificate, Url + "crl");
        }

        /// <summary>Puts a serial on the revoked list with its CRLReason.</summary>
        public void Revoke(long serial, int reason)
        {
            lock (revoked) revoked[serial] = new RevokedInfo(new DerGeneralizedTime(DateTime.UtcNow), new CrlReason(reason));
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    string strType = ctx.Request.ContentType ?? string.Empty;
                    byte[] rawReq;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ctx.Request.InputStream.CopyTo(ms);
                        rawReq = ms.ToArray();
                    }
                    byte[] rawResp;
                    if (ctx.Request.HttpMethod == "GET")
                    {
                        ctx.Response.ContentType = "application/pkix-crl";
                        rawResp = Crl();
                    }
                    else if (strType.StartsWith("application/timestamp-query"))
                    {
                        ctx.Response.ContentType = "application/timestamp-reply";
                        rawResp = TimeStamp(rawReq);
                    }
                    else if (strType.StartsWith("application/ocsp-request"))
                    {
                        ctx.Response.ContentType = "application/ocsp-response";
                        rawResp = Ocsp(rawReq);
                    }
                    else
                    {
                        ctx.Response.StatusCode = 415;
                        rawResp = new byte[0];
                    }
                    ctx.Response.ContentLength64 = rawResp.Length;
                    ctx.Response.OutputStream.Write(rawResp, 0, rawResp.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                finally
                {
                    ctx.Response.Close();
                }
            }
        }

        private byte[] Sign(byte[] data)
        {
            BridaVia.PrivateKeys.PrivateKey key = new BridaVia.Algorithms.CryptolibAlgFactory().getSignerAlg(caKey.Pkcs8, null, -1, null);
            key.signatureUpdate(data);
            return key.signatureGetAsRequest();
        }

        private static byte[] Hash(byte[] data)
        {
            BridaVia.Algorithms.MessageDigestAlg d = new BridaVia.Algorithms.CryptolibAlgFactory().getDigestAlg(OID_GOST34311, null, null);
            d.update(data);
            return d.getDigest();
        }

        private static AlgorithmIdentifier AlgId(string oid)
        {
            return new AlgorithmIdentifier(new DerObjectIdentifier(oid));
        }

        private byte[] CaKeyId { get { return SubjectKeyIdentifier.FromExtensions(ca.TbsCertificate.Extensions).GetKeyIdentifier(); } }

        /// <summary>RFC 3161: a TSTInfo over the request's GOST 34.311 imprint, in a CMS SignedData signed by the CA.</summary>
        private byte[] TimeStamp(byte[] rawReq)
        {
            TimeStampReq req;
            try { req = TimeStampReq.GetInstance(Asn1Object.FromByteArray(rawReq)); }
            catch (Exception) { return Refuse(PkiFailureInfo.BadDataFormat); }
            MessageImprint mi = req.MessageImprint;
            // This stub takes only 32-byte GOST 34.311 imprints and never reads the request's
            // reqPolicy or extensions, whereas RFC 3161 has a server reject an unrecognised
            // requested policy or extension with unacceptedPolicy or unacceptedExtension.
            if (mi.HashAlgorithm.Algorithm.Id != OID_GOST34311 || mi.GetHashedMessage().Length != 32)
                return Refuse(PkiFailureInfo.BadAlg);
            TstInfo tst = new TstInfo(new DerObjectIdentifier(OID_TSA_POLICY), mi, new DerInteger(Interlocked.Increment(ref nTspSerial)),
                new DerGeneralizedTime(DateTime.UtcNow), null, null, req.Nonce, null, null);
            byte[] rawTst = tst.GetEncoded(Asn1Encodable.Der);
            EssCertIDv2 certId = new EssCertIDv2(AlgId(OID_GOST34311), Hash(CaCertificate),
                new IssuerSerial(new GeneralNames(new GeneralName(ca.Issuer)), ca.SerialNumber));
            DerSet signedAttrs = new DerSet(
                new Attribute(CmsAttributes.ContentType, new DerSet(new DerObjectIdentifier(OID_DATA_TST_INFO))),
                new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(Hash(rawTst)))),
                new Attribute(new DerObjectIdentifier(OID_SIGNING_CERT_V2), new DerSet(new SigningCertificateV2(new[] { certId }))));
            SignerInfo si = new SignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(ca.Issuer, ca.SerialNumber)), AlgId(OID_GOST34311),
                signedAttrs, AlgId(OID_DSTU4145), new DerOctetString(Sign(signedAttrs.GetEncoded(Asn1Encodable.Der))), (Asn1Set)null);
            bool bCert = req.CertReq != null && req.CertReq.IsTrue;
            SignedData sd = new SignedData(new DerSet(AlgId(OID_GOST34311)), new ContentInfo(new DerObjectIdentifier(OID_DATA_TST_INFO), new DerOctetString(rawTst)),
                bCert ? new DerSet(ca) : null, null, new DerSet(si));
            ContentInfo token = new ContentInfo(CmsObjectIdentifiers.SignedData, sd);
            return new TimeStampResp(new PkiStatusInfo((int)PkiStatus.Granted), token).GetEncoded(Asn1Encodable.Der);
        }

        private static byte[] Refuse(int failInfo)
        {
            return new TimeStampResp(new PkiStatusInfo((int)PkiStatus.Rejection, null, new PkiFailureInfo(failInfo)), null).GetEncoded(Asn1Encodable.Der);
        }

        /// <summary>RFC 6960: a BasicOCSPResponse with good, revoked or unknown (not this CA's certificate) for each request.</summary>
        private byte[] Ocsp(byte[] rawReq)
        {
            Org.BouncyCastle.Asn1.Ocsp.OcspRequest req;
            try { req = Org.BouncyCastle.Asn1.Ocsp.OcspRequest.GetInstance(Asn1Object.FromByteArray(rawReq)); }
            catch (Exception) { return new OcspResponse(new OcspResponseStatus(OcspResponseStatus.MalformedRequest), null).GetEncoded(); }
            byte[] nameHash = Hash(ca.Subject.GetDerEncoded());
            DateTime now = DateTime.UtcNow;
            Asn1EncodableVector responses = new Asn1EncodableVector();
            foreach (Asn1Encodable e in req.TbsRequest.RequestList)
            {
                CertID id = Request.GetInstance(e).ReqCert;
                CertStatus status = new CertStatus(2, DerNull.Instance);
                if (id.HashAlgorithm.Algorithm.Id == OID_GOST34311
                    && Org.BouncyCastle.Utilities.Arrays.AreEqual(id.IssuerNameHash.GetOctets(), nameHash)
                    && Org.BouncyCastle.Utilities.Arrays.AreEqual(id.IssuerKeyHash.GetOctets(), CaKeyId))
                {
                    RevokedInfo ri;
                    lock (revoked)
                        revoked.TryGetValue(id.SerialNumber.LongValueExact, out ri);
                    status = ri == null ? new CertStatus() : new CertStatus(ri);
                }
                responses.Add(new SingleResponse(id, status, new DerGeneralizedTime(now), new DerGeneralizedTime(now.AddDays(1)), (X509Extensions)null));
            }
            ResponseData tbs = new ResponseData(new ResponderID(new DerOctetString(CaKeyId)), new DerGeneralizedTime(now), new DerSequence(responses), (X509Extensions)null);
            BasicOcspResponse basic = new BasicOcspResponse(tbs, AlgId(OID_DSTU4145), new DerBitString(Sign(tbs.GetDerEncoded())), new DerSequence(ca));
            return new OcspResponse(new OcspResponseStatus(OcspResponseStatus.Successful),
                new ResponseBytes(OcspObjectIdentifiers.PkixOcspBasic, new DerOctetString(basic.GetDerEncoded()))).GetEncoded(Asn1Encodable.Der);
        }

        /// <summary>The CA's CRL (X.509 v2) of the revoked serials, valid for a day.</summary>
        private byte[] Crl()
        {
            V2TbsCertListGenerator gen = new V2TbsCertListGenerator();
            gen.SetIssuer(ca.Subject);
            gen.SetSignature(AlgId(OID_DSTU4145));
            gen.SetThisUpdate(new Time(DateTime.UtcNow));
            gen.SetNextUpdate(new Time(DateTime.UtcNow.AddDays(1)));
            lock (revoked)
                foreach (KeyValuePair<long, RevokedInfo> r in revoked)
                    gen.AddCrlEntry(new DerInteger(r.Key), new Time(r.Value.RevocationTime.ToDateTime()), r.Value.RevocationReason.IntValueExact);
            X509ExtensionsGenerator ext = new X509ExtensionsGenerator();
            ext.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(CaKeyId));
            ext.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(Interlocked.Increment(ref nCrlNumber))));
            gen.SetExtensions(ext.Generate());
            TbsCertificateList tbs = gen.GenerateTbsCertList();
            return new DerSequence(tbs, AlgId(OID_DSTU4145), new DerBitString(Sign(tbs.GetDerEncoded()))).GetEncoded(Asn1Encodable.Der);
        }

        public static void Main(string[] args)
        {
            // arguments: port [revoked serial[:CRLReason] ...]
            PkiHost server = new PkiHost();
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(':');
                server.Revoke(long.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0);
            }
            server.Start(Convert.ToInt32(args.Length > 0 ? args[0] : "8090"));
            string strCa = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pki-ca.cer");
            File.WriteAllBytes(strCa, server.CaCertificate);
            Console.WriteLine("PKI server stand-in at {0} (TSP: POST timestamp-query, OCSP: POST ocsp-request, CRL: GET); CA certificate in {1}",
                server.Url, strCa);
            Console.WriteLine("Ctrl+C to stop.");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
