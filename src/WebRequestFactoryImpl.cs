/*
 * Supplies IWebRequest instances backed by real HTTP requests, so code written against the
 * interfaces can be given another factory.
 */
namespace BridaFen
{
    public class WebRequestFactoryImpl : IWebRequestFactory
    {
        public IWebRequest Create(string webRequestUri)
        {
            return new WebRequestImpl(webRequestUri);
        }
    }
}
