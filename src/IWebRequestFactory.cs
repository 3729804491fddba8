namespace BridaFen
{
    /// <summary>
    /// Creates the requests BridaFenForm sends to the identity server.
    /// </summary>
    public interface IWebRequestFactory
    {
        IWebRequest Create(string webRequestUri);
    }

    /// <summary>
    /// One request. Set ContentType, Method and the user agent before Body, which sends it.
    /// </summary>
    public interface IWebRequest
    {
        string ContentType { set; }

        string Method { set; }

        string Body { set; }

        void setUserAgent(string userAgent);

        IWebResponse GetResponse();
    }

    public interface IWebResponse
    {
        string Body { get; }
    }
}
