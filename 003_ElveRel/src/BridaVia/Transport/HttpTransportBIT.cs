/*
 * Sends HTTP POST and GET requests through HttpWebRequest with a configurable proxy and timeout.
 * The constructors choose the proxy: the system default, none, or an explicit host and port with
 * optional credentials. post and get reject any response whose final URI differs from the
 * requested one and read the whole body into a byte array. Errors caused by a SocketException are
 * rethrown as that inner exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using BridaVia.Certificates;
using BridaVia.Algorithms;

namespace BridaVia.Transport
{
    /// <summary>
    /// <p>Simple proxy-capable HTTP client for POST and GET methods</p>.
    /// 
    /// <p>This version is based on System.Net.HttpWebRequest implementation.</p>
    /// </summary>
    /// <seealso cref="BridaVia.Transport.Transport"/>
    public class HttpTransportBIT : HttpTransport
    {
        /// <summary>
        /// Assigned to every request's Proxy; null means requests go out without a proxy.
        /// </summary>
        private IWebProxy proxy2 = null;
        /// <summary>
        /// Request timeout in milliseconds, 60000 unless a constructor sets it.
        /// </summary>
        private int _nTimeout = 60000;

        /// <summary>
        /// The base gets no proxy settings, since proxy2 alone decides the proxy here.
        /// </summary>
        public HttpTransportBIT(bool bUseDefaultProxy, int nTimeout) : base(null, 0, null, null)
        {
            _nTimeout = nTimeout;
            if (bUseDefaultProxy)
            {
                proxy2 = System.Net.WebRequest.DefaultWebProxy;
            }
            else
            {
                proxy2 = null;
            }
        }

        /// <summary>
        /// Chains to the proxy constructor, then replaces the default timeout.
        /// </summary>
        public HttpTransportBIT(string proxyAddress, int proxyPort, string userName, string userPassword
            , string strAuthType , string strDomainName, int nTimeout, bool bypassProxyOnLocal = false) 
            : this(proxyAddress, proxyPort, userName, userPassword, strAuthType, strDomainName, bypassProxyOnLocal)
        {
            _nTimeout = nTimeout;
        }

        public HttpTransportBIT(string proxyAddress, int proxyPort
            , string userName, string userPassword
            , string strAuthType, string strDomainName, bool bypassProxyOnLocal = false)
            : base(proxyAddress, proxyPort, userName, userPassword)
        {
            // An empty address leaves proxy2 null, so no proxy is used and the process-wide
            // Expect100Continue setting is left untouched.
            if (proxyAddress == null || proxyAddress == String.Empty) return;
            // This setting is process-wide through ServicePointManager, so it affects every later
            // request in the process.
            System.Net.ServicePointManager.Expect100Continue = false;
            proxy2 = new WebProxy(proxyAddress, proxyPort) { BypassProxyOnLocal = bypassProxyOnLocal };
            if (userName == null || userName == String.Empty) return;
            // Without an authentication type, one NetworkCredential is offered for any scheme; an
            // empty domain becomes null.
            if (string.IsNullOrEmpty(strAuthType))
            {
                proxy2.Credentials = new NetworkCredential(userName, userPassword, string.IsNullOrEmpty(strDomainName) ? null : strDomainName);
            }
            else
            {
                // With an authentication type, the credential is registered only for that scheme
                // at the proxy host and port.
                CredentialCache creds2 = new CredentialCache();
                creds2.Add(proxyAddress, proxyPort, strAuthType, new NetworkCredential(userName, userPassword, string.IsNullOrEmpty(strDomainName) ? null : strDomainName));
                proxy2.Credentials = creds2;
            }
        }

        
        public override byte[] post(String uri, byte[] data, String contentType, String expectedContent)
        {
            Uri dest = new Uri(uri);
            HttpWebRequest req = WebRequest.Create(dest) as HttpWebRequest;
            if (contentType != null) req.ContentType = contentType;
            req.Method = "POST";
            // The length is taken from data before sending, so data must not be null.
            req.ContentLength = data.Length;
            try
            {
                req.Proxy = this.proxy2;
                req.Timeout = this._nTimeout;
                // The Expect header gets the caller's value, which may be null.
                req.Expect = expectedContent;
                Stream sw = req.GetRequestStream();
                sw.Write(data, 0, data.Length);
                sw.Close();
                WebResponse resp = req.GetResponse();
                // A differing ResponseUri means the request was redirected, and that is reported
                // as a WebException with status CacheEntryNotFound.
                if (!dest.Equals(resp.ResponseUri)) throw new WebException("Віддалений сервер повернув помилку: (404) Не знайдено.", WebExceptionStatus.CacheEntryNotFound);
                Stream s = resp.GetResponseStream();
                int count = 0;
                Byte[] b = new Byte[0];
                // The buffer grows by 1024 bytes before every read, until Read returns 0, and is
                // then trimmed to the count. For example, a 2500-byte body ends in a buffer of at
                // least 3072 bytes that is cut to 2500.
                while (true) {
                    Array.Resize<byte>(ref b, b.Length + 1024);
                    int i = s.Read(b, count, b.Length - count);
                    if (i > 0) { count += i; } else { break; }
                }
                s.Close();
                resp.Close();
                Array.Resize<byte>(ref b, count);
                return b;
            }
            catch (Exception e)
            {
                // Socket failures surface as the SocketException itself; all other errors are
                // rethrown unchanged.
                if (e.InnerException != null && e.InnerException is SocketException) throw e.InnerException;
                throw e;
            }
        }

        /** <p>HTTP/GET protocol implementation method using proxy</p>
         */
        public override Byte[] get(String uri,
		String acceptedContent, String expectedContent)
        {
            Uri dest = new Uri(uri);
            HttpWebRequest req = WebRequest.Create(dest) as HttpWebRequest;
            // Accept is set only when given; otherwise the request has no Accept header from this
            // method.
            if (acceptedContent != null) req.Accept = acceptedContent;
            try
            {
                req.Proxy = this.proxy2;
                req.Timeout = this._nTimeout;
                req.Expect = expectedContent;
                WebResponse resp = req.GetResponse();
                // Same redirect check as post: any change of final URI is treated as a failure.
                if (!dest.Equals(resp.ResponseUri)) throw new WebException("Віддалений сервер повернув помилку: (404) Не знайдено", WebExceptionStatus.CacheEntryNotFound);
                Stream s = resp.GetResponseStream();
                int count = 0;
                Byte[] b = new Byte[0];
                while (true)
                {
                    Array.Resize<byte>(ref b, b.Length + 1024);
                    int read = s.Read(b, count, b.Length - count);
                    if (read > 0)
                    {
                        count += read;
                    }
                    else
                    {
                        break;
                    }
                }
                s.Close();
                resp.Close();
                Array.Resize<byte>(ref b, count);
                return b;
            }
            catch (Exception e)
            {
                // As in post, a wrapped SocketException is unwrapped before it propagates.
                if (e.InnerException != null && e.InnerException is SocketException) throw e.InnerException;
                throw e;
            }
        }
    }
}
