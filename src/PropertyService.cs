using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace BridaFen
{
    /// <summary>
    /// Reads the appSettings of BridaFen.dll.config beside the assembly, anew on each call. A flag
    /// is set only when its value is "true"; a missing one is false.
    /// </summary>
    public class PropertyService
    {
        private static string getSetting(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            return config.AppSettings.Settings[key]?.Value;
        }

        private static bool isSet(string key)
        {
            return "true".Equals(getSetting(key), StringComparison.OrdinalIgnoreCase);
        }

        public static bool isInternetFailOpenOptionSet()
        {
            return isSet("InternetFailOpenOption");
        }

        public static bool isCredentialFilteringEnabled()
        {
            return isSet("CredentialFiltering");
        }

        public static bool isRdpOnly()
        {
            return isSet("RdpOnly");
        }

        public static bool displayPasswordResetLink()
        {
            return isSet("DisplayPasswordResetLink");
        }

        /// <summary>
        /// The identity server's address, without a trailing slash, e.g. http://localhost:8085.
        /// </summary>
        public static string getServerUrl()
        {
            return getSetting("ServerUrl");
        }

        /// <summary>
        /// The pinned public keys, separated by commas in the settings, trimmed. Blank entries are
        /// left out, so none when the setting is missing or empty.
        /// </summary>
        public static string[] getPinnedPublicKeys()
        {
            return (getSetting("PinnedPublicKeys") ?? "").Split(',').Select(key => key.Trim()).Where(key => key.Length > 0).ToArray();
        }
    }
}
