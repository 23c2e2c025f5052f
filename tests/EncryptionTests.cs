/*
 * Exercises the string encryption helpers. It covers round trips with the default algorithm, the
 * switch to the FIPS algorithm when a policy value is present, the results for bad input, and XML
 * escaping. The policy value is written under the current user hive at the Lsa path. Dispose
 * removes it after each test, so the next test starts with the default algorithm again.
 */
using System;
using ElriBex;
using Microsoft.Win32;
using Xunit;

namespace DittoDirector.Tests
{
    public class EncryptionTests : IDisposable
    {
        private const string FipsPolicy = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(FipsPolicy, false);
        }

        [Fact]
        public void AesRoundTrip()
        {
            // This needs the policy key to be absent, which Dispose of any earlier test ensures.
            Assert.False(ZaltefenEncryption.CheckUseFIPS());

            string encrypted = ZaltefenEncryption.EncryptString("moderator passwörd");

            Assert.NotEqual("moderator passwörd", encrypted);
            Assert.Equal("moderator passwörd", ZaltefenEncryption.DecryptString(encrypted));

            // Text that neither algorithm can decrypt comes back empty, not as the cipher text.
            Assert.Equal(string.Empty, ZaltefenEncryption.DecryptString(encrypted, "another salt"));

            // A salt under eight bytes makes the key derivation throw: nothing comes back, not the plain text.
            Assert.Null(ZaltefenEncryption.EncryptString("moderator passwörd", "salt"));
        }

        [Fact]
        public void FipsPolicyInRegistryChoosesTripleDesRoundTrip()
        {
            string aesEncrypted = ZaltefenEncryption.EncryptString("room 1234");
            // Writing the policy value "1" makes CheckUseFIPS true. The same plain text then
            // encrypts differently from the default algorithm's output and still decrypts back.
            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, FipsPolicy, "Enabled", "1", RegistryValueKind.String, true));
            Assert.True(ZaltefenEncryption.CheckUseFIPS());

            string encrypted = ZaltefenEncryption.EncryptString("room 1234");

            Assert.NotEqual(aesEncrypted, encrypted);
            Assert.Equal("room 1234", ZaltefenEncryption.DecryptString(encrypted));
        }

        [Fact]
        public void TextThatIsNotBase64OrNotWholeBlocksDecryptsToEmpty()
        {
            Assert.Equal(string.Empty, ZaltefenEncryption.DecryptString("not base64!"));
            // Five bytes are valid Base64 but make up no whole cipher block, so this also ends in
            // empty text; only the empty input gives null.
            Assert.Equal(string.Empty, ZaltefenEncryption.DecryptString(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 })));
            Assert.Null(ZaltefenEncryption.DecryptString(""));
        }

        [Fact]
        public void XmlSafeStringIsReadBack()
        {
            const string text = "Tom & Jerry's <room> \"&lt;1234&gt;\"";

            // Ampersands, quotes, angle brackets and text that already looks escaped must all
            // survive the round trip unchanged.
            Assert.Equal(text, ZaltefenEncryption.ConvertFromXMLSafeString(ZaltefenEncryption.ConvertToXMLSafeString(text)));
        }
    }
}
