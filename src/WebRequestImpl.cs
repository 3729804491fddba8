/*
 * Wraps HttpWebRequest behind IWebRequest, exposing setters only. Writing Body opens and writes
 * the request stream at once, so Method, ContentType and the user agent have to be set before
 * Body; after that the headers are already committed. GetResponse wraps the HTTP reply in
 * WebResponseImpl.
 */
using System.Net;
using System.IO;

namespace BridaFen
{
    public class WebRequestImpl:IWebRequest
    {
        private HttpWebRequest webRequest;

        public string ContentType
        {
            set { webRequest.ContentType = value; }
        }

        public string Method
        {
            set { webRequest.Method = value; }
        }

        public string Body
        {
            set
            {
                // Disposing the writer closes the request stream, so the whole body has to go in
                // one assignment.
                using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                {                    
                    streamWriter.Write(value);                    
                }
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the ServicePoint gets the default;
        /// setting this property later does not reach the ServicePoint.
        /// </summary>
        public int ConnectionLeaseTimeout { get; set; } = Common.DefaultConnectionLeaseTimeout;

        public WebRequestImpl(string webRequestUri)
        {
            webRequest = (HttpWebRequest)WebRequest.Create(webRequestUri);
            // ServicePoint objects are shared per host, so this delegate and lease timeout apply
            // to later requests to the same host too.
            webRequest.ServicePoint.BindIPEndPointDelegate = OnBindIPEndPointDelegate;
            webRequest.ServicePoint.ConnectionLeaseTimeout = ConnectionLeaseTimeout;
        }

        public IWebResponse GetResponse()
        {
            return new WebResponseImpl((HttpWebResponse)webRequest.GetResponse());
        }

        public string getUserAgent()
        {
            return webRequest.UserAgent;
        }

        public void setUserAgent(string userAgent)
        {
            // A blank value is ignored and keeps the request's current user agent.
            if (!string.IsNullOrWhiteSpace(userAgent))
            {
                webRequest.UserAgent = userAgent;
            }
        }
        /// <summary>
        /// Only logs the resolved remote address; returning null lets the system pick the local
        /// endpoint.
        /// </summary>
        private static IPEndPoint OnBindIPEndPointDelegate(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            Logger.Log("Request to " + servicePoint.Address.Host + " resolved to " + remoteEndPoint.Address?.ToString());
            // Dynamic binding - localEndPoint = null
            return null;
        }
    }
}
