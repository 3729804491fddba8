namespace BridaFen
{
    /// <summary>
    /// What the native sign-in component calls. BridaFenClass implements it.
    /// </summary>
    public interface BridaFenInterface
    {
        int displayWidget(long parent, string username, long flow);

        int filterCredentialProvider();

        string getDomainName();

        int isRdpOnly();

        int displayPasswordResetLink();

        int appendUserAgentString(string uaSubstring);

        string getUserAgent();
    }
}
