/*
 * Runs ElveRel's time-stamp, OCSP, CRL, signing and certificate-cache code against a PkiHost
 * started on a free loopback port for each test. The constructor points the static CTimeStamp
 * settings at that host. Dispose stops the host and resets the proxy and TSP settings, so a test
 * that changes this static state does not pass it on to the next test. Certificates under test are
 * issued by the host through Issue. fx.Cert comes from the shared KeyFolder fixture and is unknown
 * to the host, so the OCSP and CRL tests use it as the negative case.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BridaVia;
using BridaVia.Certificates;
using BridaVia.StandIn;
using ElveRel;
using ElveRel.OCSP;
using ElveRel.TimeStamp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using PkiServer;
using Xunit;

namespace Security.Tests
{
    /// <summary>Time stamps, OCSP and CRL of ElveRel against the PKI server stand-in started on a free port.</summary>
    [Collection("KeyFolder")]
    public class PkiTests : IDisposable
    {
        private readonly KeyFolderFixture fx;
        /// <summary>
        /// xUnit builds one class instance per test, so each test gets a new host and revocations
        /// made in one test do not carry over.
        /// </summary>
        private readonly PkiHost server = new PkiHost();

        public PkiTests(KeyFolderFixture fx)
        {
            this.fx = fx;
            // Binding to port 0 lets the OS pick a free port. The listener is stopped only to
            // release that port, so the host can bind the same number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            CTimeStamp.TSP_SERVER_IP = "127.0.0.1";
            CTimeStamp.TSP_SERVER_PORT = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server.Start(CTimeStamp.TSP_SERVER_PORT);
        }

        public void Dispose()
        {
            server.Stop();
            // These fields are static and only the proxy test sets them, so they are cleared after
            // every test. TSP_SERVER_IP is not reset here because the next constructor overwrites
            // it.
            CTimeStamp.HTTP_PROXY = null;
            CTimeStamp.HTTP_PROXY_PORT = 0;
            // The signing test turns time stamping on for PFX signing, and clearing it keeps later
            // tests signing without a TSP.
            Support.IsUseTSP = false;
            Support.TspServer = null;
        }

        /// <summary>
        /// Issues a certificate for a fresh key pair from the host's CA. The serial is what Revoke
        /// matches, so Issue("Revoked", 11) after Revoke(11, 1) yields a revoked certificate.
        /// </summary>
        private Certificate Issue(string cn, long serial)
        {
            return new Certificate(server.Issue(KeyMaker.NewKeyPair(), "ARM-" + serial, cn, serial));
        }

        [Fact]
        public void TimeStampVerifiesForItsDataOnly()
        {
            byte[] data = Encoding.UTF8.GetBytes("Платіжне доручення 1");
            byte[] ts = CTimeStamp.GetTimeStamp(data);
            GenerationTimeStamp res = CTimeStamp.VerifyTimeStamp(data, ts);
            Assert.True(res.IsValid, res.strTsState);
            // The generation time must lie within one minute either side of now, which shows the
            // host stamps current UTC time.
            Assert.InRange(res.dtGenerationTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            // The token's signing certificate is expected to be the host's CA certificate itself.
            Assert.True(res.tspCert.isEqualTo(new Certificate(server.CaCertificate)));

            // The same token checked against different data no longer matches, and this is
            // reported with a different text than a broken signature below.
            res = CTimeStamp.VerifyTimeStamp(Encoding.UTF8.GetBytes("Платіжне доручення 2"), ts);
            Assert.False(res.IsValid);
            Assert.Equal("Timestamp doesn't correspond the data", res.strTsState);

            ts[ts.Length - 1] ^= 1; // the last byte belongs to the token's signature
            Assert.Equal("Timestamp is corrupted", CTimeStamp.VerifyTimeStamp(data, ts).strTsState);
        }

        [Fact]
        public void TimeStampGoesThroughTheProxy()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            CTimeStamp.HTTP_PROXY = "127.0.0.1";
            CTimeStamp.HTTP_PROXY_PORT = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            CTimeStamp.TSP_SERVER_IP = "tsp.invalid"; // a name only the proxy serves
            // HttpListener stands in for the proxy: it forwards the request body unchanged to the
            // host and returns the reply, so the time stamp succeeds only if CTimeStamp sends its
            // request through the proxy.
            HttpListener proxy = new HttpListener();
            proxy.Prefixes.Add(string.Format("http://*:{0}/", CTimeStamp.HTTP_PROXY_PORT));
            proxy.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                // Serves one request only, then the task ends.
                HttpListenerContext ctx = proxy.GetContext();
                // Reads exactly Content-Length bytes of the TSP request and keeps its content type
                // for the forwarded request.
                byte[] rawReq = new BinaryReader(ctx.Request.InputStream).ReadBytes((int)ctx.Request.ContentLength64), rawResp;
                using (WebClient wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = ctx.Request.ContentType;
                    rawResp = wc.UploadData(server.Url, rawReq);
                }
                ctx.Response.ContentType = "application/timestamp-reply";
                ctx.Response.OutputStream.Write(rawResp, 0, rawResp.Length);
                ctx.Response.Close();
            });
            try
            {
                byte[] data = Encoding.UTF8.GetBytes("Платіжне доручення 3");
                Assert.True(CTimeStamp.VerifyTimeStamp(data, CTimeStamp.GetTimeStamp(data)).IsValid);
            }
            finally
            {
                proxy.Close();
            }
        }

        [Fact]
        public void OcspGivesGoodRevokedAndUnknown()
        {
            // The OCSP responder sits under the host URL at the "ocsp" path. Serial 11 is revoked
            // with reason code 1 before any query, which is the reason text expected below.
            string strUri = server.Url + "ocsp", strStatus;
            server.Revoke(11, 1);
            Assert.True(COCSP.VerifyOcspCertStatus(Issue("Good", 10), strUri, out strStatus), strStatus);
            Assert.EndsWith("status=0 GOOD, reason=0", strStatus);
            Assert.False(COCSP.VerifyOcspCertStatus(Issue("Revoked", 11), strUri, out strStatus));
            Assert.Equal("Невірний сертифікат: статус=1: ВІДКЛИКАНИЙ, причина=1: Приватний ключ скомпрометовано", strStatus);
            // fx.Cert was not issued by this host, so the responder answers status 2 and the check
            // fails with that text.
            Assert.False(COCSP.VerifyOcspCertStatus(fx.Cert, strUri, out strStatus));
            Assert.Equal("Невірний сертифікат: статус=2: НЕВІДОМИЙ, причина=0: Невідомо", strStatus);
        }

        [Fact]
        public void CrlIsDownloadedAndVerifiedByItsCa()
        {
            // The CRL is saved under the file template with index 0. Deleting the file first makes
            // the later read prove that this download wrote it.
            string strFile = string.Format(ElveRel.CRL.CRL.CRL_FILE_TEMPLATE, 0), strError;
            File.Delete(strFile);
            server.Revoke(11, 1);
            Assert.True(ElveRel.CRL.CRL.downloadCRL(Issue("Client", 10), out strError), strError);
            CertRevocationList crl = new CertRevocationList(File.ReadAllBytes(strFile));
            File.Delete(strFile);
            // Only the issuing CA verifies the CRL; the fixture certificate and a second host's CA
            // are both expected to fail.
            Assert.True(ElveRel.CRL.CRL.verifyCrlSignature(crl, new Certificate(server.CaCertificate)));
            Assert.False(ElveRel.CRL.CRL.verifyCrlSignature(crl, fx.Cert));
            Assert.False(ElveRel.CRL.CRL.verifyCrlSignature(crl, new Certificate(new PkiHost().CaCertificate)));

            // fx.Cert carries no CRL distribution point, so there is nothing to fetch and the
            // download reports that error.
            Assert.False(ElveRel.CRL.CRL.downloadCRL(fx.Cert, out strError));
            Assert.Equal("Certificate doesn't contain the CRL distribution URIs", strError);
        }

        [Fact]
        public void SignDataCarriesTimeStampOrFailsWithoutServer()
        {
            // Loads the fixture's PFX key for signing, and the TSP settings below make SignData
            // ask the host's "tsp" path for a token.
            ElveRelTests.InitPfx(fx);
            Support.IsUseTSP = true;
            Support.TspServer = server.Url + "tsp";
            string strError;
            byte[] sig = CryptoServicePFX.SignData(Encoding.UTF8.GetBytes("Документ"), out strError);
            Assert.NotNull(sig);
            // Walks the CMS structure from ContentInfo to SignedData to the first signer's
            // unsigned attributes, where the token is expected as the first attribute.
            SignedData sd = SignedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(sig)).Content);
            Asn1Set unsigned = Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(sd.SignerInfos[0]).UnsignedAttrs;
            Org.BouncyCastle.Asn1.Cms.Attribute token = Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance(unsigned[0]);
            // The attribute type must be the CMS signature time-stamp token attribute.
            Assert.Equal("1.2.840.113549.1.9.16.2.14", token.AttrType.Id);
            // The attribute value is itself a CMS signed structure. verifyBegin with null
            // arguments is called first, and verifyAll then checks the token.
            CmsSigned tst = new CmsSigned(token.AttrValues[0].GetEncoded());
            tst.verifyBegin(null, null);
            Assert.True(tst.verifyAll());

            // With the host stopped, signing returns null with an error rather than a signature
            // without a time stamp.
            server.Stop();
            Assert.Null(CryptoServicePFX.SignData(Encoding.UTF8.GetBytes("Документ"), out strError));
            Assert.StartsWith("SignDataPFX: Сервер позначки часу недоступний", strError);
        }

        [Fact]
        public void CertificateCacheFindsBySubjectInBothFolders()
        {
            // Unique sibling folders of the fixture folder keep test runs apart. The second folder
            // name is the first plus "-certs".
            string strTrusted = Path.Combine(fx.Folder, "..", "trusted-" + Guid.NewGuid().ToString("N")), strCerts = strTrusted + "-certs";
            Directory.CreateDirectory(strTrusted);
            Directory.CreateDirectory(strCerts);
            File.WriteAllBytes(Path.Combine(strTrusted, "ca.cer"), server.CaCertificate);
            File.WriteAllBytes(Path.Combine(strCerts, "a.crt"), Issue("Петренко", 20).getEncoded());
            File.WriteAllBytes(Path.Combine(strCerts, "b.der"), Issue("Петренко", 21).getEncoded());
            // A file with a certificate extension but text content must be skipped, as the count
            // of two below shows.
            File.WriteAllText(Path.Combine(strCerts, "c.cer"), "not a certificate");
            CertificateDirHttpCacheBIT cache = new CertificateDirHttpCacheBIT(strTrusted, strCerts, null, 0, null, null);
            // The CA certificate is found in the trusted folder and the issued ones in the other
            // folder, so lookups search both.
            Assert.Single(cache.findCertificateBySubjectName("CN", "PKI stand-in CA"));
            Assert.Equal(2, cache.findCertificateBySubjectName("CN", "Петренко").Length);
            Assert.Empty(cache.findCertificateBySubjectName("CN", "Сидоренко"));
            Directory.Delete(strTrusted, true);
            Directory.Delete(strCerts, true);
        }
    }
}
