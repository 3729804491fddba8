/*
 * Protects and restores strings with Windows DPAPI in machine scope and Base64-encodes the result
 * so it can be stored as text. Machine scope means any process on the same computer can unprotect
 * the value, not just the account that created it. Neither method throws for the caught exception
 * types; they log and return fixed marker strings instead, so callers compare results against
 * INVALID_ENCRYPTED_TEXT or INVALID_DECRYPTED_TEXT. Key pinning is delegated to KeyUtils.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace BridaFen
{
    public class SecurityService
    {
        public static string INVALID_ENCRYPTED_TEXT = "invalidEncryptedText";
        public static string INVALID_DECRYPTED_TEXT = "invalidDecryptedText";

        public static String encryptData(string data)
        {
            try
            {
                // A null input makes GetBytes throw ArgumentNullException, which is caught below
                // and yields the marker string.
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.LocalMachine));
            }
            catch (CryptographicException e)
            {
                Logger.Log("CryptographicException thrown encrypting the secret" + e.ToString());
            }
            catch (ArgumentNullException e)
            {
                Logger.Log("ArgumentNullException thrown encrypting the secret" + e.ToString());
            }
            catch (System.NotSupportedException e)
            {
                Logger.Log("NotSupportedException thrown encrypting the secret" + e.ToString());
            }

            return INVALID_ENCRYPTED_TEXT;
        }

        public static string unencryptData(string encryptedText)
        {
            try
            {
                // Text that is not valid Base64 raises FormatException, which none of the handlers
                // below catches, so it reaches the caller.
                byte[] decryptedBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (CryptographicException e)
            {
                Logger.Log("CryptographicException thrown unencrypting the secret" + e.ToString());
            }
            catch (ArgumentNullException e)
            {
                Logger.Log("ArgumentNullException thrown unencrypting the secret" + e.ToString());
            }
            catch (System.NotSupportedException e)
            {
                Logger.Log("NotSupportedException thrown unencrypting the secret" + e.ToString());
            }

            return INVALID_DECRYPTED_TEXT;
        }

        public static bool checkForPinnedKey(string certificatePublicKey)
        {
            return KeyUtils.matchesKnownPublicKey(certificatePublicKey);
        }
    }
}
