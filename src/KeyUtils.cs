using System;
using System.Linq;

namespace BridaFen
{
    public class KeyUtils
    {
        /// <summary>
        /// True when the key, hex text as X509Certificate.GetPublicKeyString() gives it, is one of
        /// the pinned public keys in the settings. Case is ignored.
        /// </summary>
        public static bool matchesKnownPublicKey(string certificatePublicKey)
        {
            return PropertyService.getPinnedPublicKeys().Contains(certificatePublicKey, StringComparer.OrdinalIgnoreCase);
        }
    }
}
