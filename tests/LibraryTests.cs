/*
 * Checks three things. BridaFenClass's settings queries answer 1 only for a value of true, in any
 * case. SecurityService round-trips a secret and gives its sentinel for text it did not produce.
 * The pinned-key check matches only a whole pinned key.
 */
using System;
using BridaFen;
using Xunit;

namespace BridaFen.Tests
{
    /// <summary>
    /// The settings queries, the secret encryption and the pinned keys.
    /// </summary>
    public class LibraryTests
    {
        private readonly BridaFenInterface bridaFen = new BridaFenClass();

        [Fact]
        public void SettingsQueries_Answer1OnlyForTrue()
        {
            // TRUE counts because case is ignored; yes does not.
            Settings.Write(("CredentialFiltering", "true"), ("RdpOnly", "TRUE"), ("DisplayPasswordResetLink", "yes"));
            Assert.Equal(1, bridaFen.filterCredentialProvider());
            Assert.Equal(1, bridaFen.isRdpOnly());
            Assert.Equal(0, bridaFen.displayPasswordResetLink());

            // Write replaces the whole file, so the two flags set before are now missing and read
            // as 0.
            Settings.Write(("DisplayPasswordResetLink", "true"));
            Assert.Equal(0, bridaFen.filterCredentialProvider());
            Assert.Equal(0, bridaFen.isRdpOnly());
            Assert.Equal(1, bridaFen.displayPasswordResetLink());
        }

        [Fact]
        public void SecurityService_RoundTripsAndAnswersTheSentinelForForeignText()
        {
            string encrypted = SecurityService.encryptData("client secret");

            Assert.NotEqual(SecurityService.INVALID_ENCRYPTED_TEXT, encrypted);
            Assert.Equal("client secret", SecurityService.unencryptData(encrypted));
            Assert.Equal(SecurityService.INVALID_DECRYPTED_TEXT, SecurityService.unencryptData(Convert.ToBase64String(new byte[64])));
        }

        [Fact]
        public void CheckForPinnedKey_MatchesOnlyAPinnedKey()
        {
            // The second key follows a space and is queried in lower case; a prefix of the first
            // key must not match.
            Settings.Write(("PinnedPublicKeys", "3082010A02820101, 30820122300D0609"));

            Assert.True(SecurityService.checkForPinnedKey("30820122300d0609"));
            Assert.False(SecurityService.checkForPinnedKey("3082010A"));
        }
    }
}
