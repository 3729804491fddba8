/*
 * Wraps HttpWebResponse behind IWebResponse and exposes the response body as one string.
 */
using System.IO;
using System.Net;

namespace BridaFen
{
    public class WebResponseImpl : IWebResponse
    {
        private HttpWebResponse webResponse;
        public string Body
        {
            get
            {
                // Disposing the reader closes the response stream, so read Body once and keep the
                // string.
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public WebResponseImpl(HttpWebResponse webResponse)
        {
           this.webResponse = webResponse;                
        }
    }
}
