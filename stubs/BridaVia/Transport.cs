// Stand-in for the outside BridaVia library: namespace BridaVia.Transport (HTTP GET/POST through HttpWebRequest).
using System;
using System.IO;
using System.Net;

namespace BridaVia.Transport
{
    public abstract class UriTransport
    {
        public abstract byte[] get(string uri, string acceptedContent, string expectedContent);
        public abstract byte[] post(string uri, byte[] data, string contentType, string expectedContent);
    }

    /// <summary>HTTP client, through a proxy when an address is given. An HTTP error status gives a DsException (ERR_TRANSPORT_STATUS).</summary>
    public class HttpTransport : UriTransport
    {
        private readonly IWebProxy proxy;

        public HttpTransport(string proxyAddress, int proxyPort, string userName, string userPassword)
        {
            if (string.IsNullOrEmpty(proxyAddress)) return;
            WebProxy p = proxyPort > 0 ? new WebProxy(proxyAddress, proxyPort) : new WebProxy(proxyAddress);
            if (!string.IsNullOrEmpty(userName)) p.Credentials = new NetworkCredential(userName, userPassword);
            proxy = p;
        }

        private HttpWebRequest Request(string uri)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(uri));
            req.Proxy = proxy;
            return req;
        }

        private static byte[] Answer(HttpWebRequest req, string expectedContent)
        {
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream s = resp.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    if (!string.IsNullOrEmpty(expectedContent) && !string.IsNullOrEmpty(resp.ContentType)
                        && !resp.ContentType.StartsWith(expectedContent, StringComparison.OrdinalIgnoreCase))
                        throw new DsException(PkcsErr.TransportStatus, "Unexpected content type " + resp.ContentType);
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                if (r == null) throw;
                throw new DsException(PkcsErr.TransportStatus, "HTTP " + (int)r.StatusCode + " " + r.StatusDescription);
            }
        }

        public override byte[] get(string uri, string acceptedContent, string expectedContent)
        {
            HttpWebRequest req = Request(uri);
            req.Method = "GET";
            if (acceptedContent != null) req.Accept = acceptedContent;
            return Answer(req, expectedContent);
        }

        public override byte[] post(string uri, byte[] data, string contentType, string expectedContent)
        {
            HttpWebRequest req = Request(uri);
            req.Method = "POST";
            if (contentType != null) req.ContentType = contentType;
            req.ContentLength = data.Length;
            using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            return Answer(req, expectedContent);
        }
    }
}
