/*
 * Encrypts and decrypts strings to Base64 text, choosing the cipher from the FIPS algorithm policy
 * read from the registry on each call. With the policy enabled it uses TripleDES in ECB mode with
 * a fixed key; otherwise it uses AES with a key and IV derived by PBKDF2 from a fixed password and
 * a salt. With the policy off, decryption tries AES first and then falls back to TripleDES, so
 * text written while the policy was on stays readable after it is turned off. It also holds plain
 * Base64 text helpers and an escape/unescape pair for the five XML special characters.
 */
namespace ElriBex
{
    #region usings
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    #endregion

    public class ZaltefenEncryption
    {
        #region constants
        /// <summary>
        /// Fixed TripleDES key whose UTF-8 bytes are used directly as the key. Their length must be
        /// one TripleDES accepts (16 or 24 bytes), or setting Key throws and the TripleDES paths
        /// log and return null.
        /// </summary>
        private const string KEY = "KEY_PLACEHOLDER_24_BYTES";
        /// <summary>
        /// Password fed to PBKDF2 for the AES paths; changing it, like changing KEY, leaves earlier
        /// ciphertext undecryptable.
        /// </summary>
        private const string PASS = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Default salt used by the one-argument EncryptString and DecryptString overloads; a value
        /// must be decrypted with the same salt it was encrypted with.
        /// </summary>
        private const string SALT = "SALT_PLACEHOLDER";
        #endregion

        #region methods
        /// <summary>
        /// Reads the Enabled value of the LSA FipsAlgorithmPolicy key through the registry helper.
        /// A missing or empty value, or one TryParseBool rejects, counts as disabled. The registry
        /// is read on every call, so a policy change takes effect on the next encrypt or decrypt.
        /// </summary>
        public static bool CheckUseFIPS()
        {
            string FIPS = ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled");
            if (string.IsNullOrEmpty(FIPS))
            {
                return false;
            }
            bool FIPSValue = false;
            if (!CalviRioExtendedFunctionality.TryParseBool(FIPS, out FIPSValue))
            {
                return false;
            }
            return FIPSValue;
        }

        public static string EncryptString(string plainText)
        {
            return EncryptString(plainText, SALT);
        }

        /// <summary>
        /// Returns null for null or empty input and also when encryption throws (the exception is
        /// only logged), so callers cannot tell those cases apart by the result.
        /// </summary>
        public static string EncryptString(string plainText, string salt)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return null;
            }
            string encryptedValue = null;
            byte[] clearBytes = Encoding.UTF8.GetBytes(plainText);
            // The branch taken decides the ciphertext format. DecryptString must see the same
            // policy setting, or, with the policy off, must reach it through its TripleDES
            // fallback.
            if (CheckUseFIPS())
            {
                try
                {
                    byte[] KEYBytes = Encoding.UTF8.GetBytes(KEY);
                    using (TripleDESCryptoServiceProvider FIPSEncryptor = new TripleDESCryptoServiceProvider())
                    {
                        FIPSEncryptor.Key = KEYBytes;
                        // ECB with PKCS7 uses no IV, so the output is just the padded 8-byte
                        // blocks. For example, 5 input bytes give 8 output bytes, and 8 give 16,
                        // since PKCS7 always adds padding.
                        FIPSEncryptor.Mode = CipherMode.ECB;
                        FIPSEncryptor.Padding = PaddingMode.PKCS7;
                        byte[] encryptedBytes = FIPSEncryptor.CreateEncryptor().TransformFinalBlock(clearBytes, 0, clearBytes.Length);
                        FIPSEncryptor.Clear();
                        encryptedValue = Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
                    }
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("Unable to encrypt string with FIPS-compliance. Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                }
            }
            else
            {
                try
                {
                    byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
                    // PBKDF2 with 1000 iterations. DecryptWithAES uses the default count, which
                    // for Rfc2898DeriveBytes is also 1000, so both derive the same bytes.
                    using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(PASS, saltBytes, 1000))
                    {
                        using (AesManaged aes = new AesManaged())
                        {
                            // For AesManaged the first legal ranges top out at a 128-bit block and
                            // a 256-bit key. The lines below therefore take 32 key bytes and then
                            // 16 IV bytes from one PBKDF2 stream, and this key-then-IV order must
                            // match DecryptWithAES.
                            aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                            aes.KeySize = aes.LegalKeySizes[0].MaxSize;
                            aes.Key = pdb.GetBytes(aes.KeySize / 8);
                            aes.IV = pdb.GetBytes(aes.BlockSize / 8);
                            ICryptoTransform encryptor = aes.CreateEncryptor();
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                                {
                                    cs.Write(clearBytes, 0, clearBytes.Length);
                                    cs.Flush();
                                    // Closing the CryptoStream writes the final padded block into
                                    // ms before ToArray reads it; with 20 input bytes, ms ends up
                                    // holding 32.
                                    cs.Close();
                                }
                                encryptedValue = Convert.ToBase64String(ms.ToArray());
                                ms.Close();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("Unable to encrypt string. Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                }
            }
            return encryptedValue;
        }

        public static string DecryptString(string encryptedString)
        {
            return DecryptString(encryptedString, SALT);
        }

        /// <summary>
        /// Returns null for null or empty input, but string.Empty for undecodable Base64, a bad
        /// length, or when every cipher tried fails.
        /// </summary>
        public static string DecryptString(string encryptedString, string salt)
        {
            if (string.IsNullOrEmpty(encryptedString))
            {
                return null;
            }
            byte[] encryptedBytes;
            try
            {
                encryptedBytes = Convert.FromBase64String(encryptedString);
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to decrypt string. Encrypted string not base64. Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                return string.Empty;
            }
            // Both ciphers emit whole blocks (8 bytes for TripleDES, 16 for AES), so any valid
            // ciphertext length is a multiple of 8. A length of 24 passes; 20 is rejected before
            // any cipher runs.
            if ((encryptedBytes.Length % 8) != 0)
            {
                JalriLixLogger.WriteLine("Unable to decrypt string. Length not divisible by 8. Length: " + encryptedBytes.Length, JalriLixLogger.JalriLixLoggingLevel.Production);
                return string.Empty;
            }
            string decryptedString = string.Empty;
            // With the policy on, only TripleDES is tried, so values written by the AES branch
            // cannot be read while the policy stays enabled.
            if (CheckUseFIPS())
            {
                string decryptedValue = DecryptWithFIPS(encryptedBytes);
                if (!string.IsNullOrEmpty(decryptedValue))
                {
                    decryptedString = decryptedValue;
                }
            }
            else
            {
                string decryptedValue = DecryptWithAES(encryptedBytes, salt);
                if (!string.IsNullOrEmpty(decryptedValue))
                {
                    decryptedString = decryptedValue;
                }
                else
                {
                    // Fallback for values written while the policy was on. It runs when AES throws
                    // (logged inside DecryptWithAES) or yields an empty string.
                    decryptedValue = DecryptWithFIPS(encryptedBytes);
                    if (!string.IsNullOrEmpty(decryptedValue))
                    {
                        decryptedString = decryptedValue;
                    }
                }
            }
            return decryptedString;
        }

        /// <summary>
        /// Mirrors the AES branch of EncryptString with the same key and IV derivation. A padding
        /// failure raised on Close is caught, logged and turned into null.
        /// </summary>
        private static string DecryptWithAES(byte[] encryptedBytes, string salt)
        {
            string decryptedValue = null;
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
            try
            {
                using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(PASS, saltBytes))
                {
                    using (AesManaged aes = new AesManaged())
                    {
                        aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                        aes.KeySize = aes.LegalKeySizes[0].MaxSize;
                        aes.Key = pdb.GetBytes(aes.KeySize / 8);
                        aes.IV = pdb.GetBytes(aes.BlockSize / 8);
                        ICryptoTransform decryptor = aes.CreateDecryptor();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                            {
                                cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                                cs.Flush();
                                cs.Close();
                            }
                            byte[] decryptedBytes = ms.ToArray();
                            decryptedValue = Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
                            ms.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to decrypt string. Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }
            return decryptedValue;
        }

        /// <summary>
        /// Mirrors the TripleDES branch of EncryptString and returns null when the key or the data
        /// are rejected.
        /// </summary>
        private static string DecryptWithFIPS(byte[] encryptedBytes)
        {
            string decryptedValue = null;
            try
            {
                byte[] KEYBytes = Encoding.UTF8.GetBytes(KEY);
                using (TripleDESCryptoServiceProvider FIPSEncryptor = new TripleDESCryptoServiceProvider())
                {
                    FIPSEncryptor.Key = KEYBytes;
                    FIPSEncryptor.Mode = CipherMode.ECB;
                    FIPSEncryptor.Padding = PaddingMode.PKCS7;
                    byte[] clearBytes = FIPSEncryptor.CreateDecryptor().TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    FIPSEncryptor.Clear();
                    decryptedValue = Encoding.UTF8.GetString(clearBytes);
                }
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to decrypt string with FIPS-compliance. Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }
            return decryptedValue;
        }

        public static string EncodeToBase64(string value)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Convenience overload that discards the decoded bytes.
        /// </summary>
        public static string DecodeFromBase64(string value)
        {
            byte[] valueBytes = null;
            return DecodeFromBase64(value, out valueBytes);
        }

        /// <summary>
        /// Decodes Base64 and reads the bytes as UTF-8; if that attempt throws, decoding is
        /// repeated and the bytes are read as ASCII. Returns null when both attempts throw, leaving
        /// valueBytes null.
        /// </summary>
        public static string DecodeFromBase64(string value, out byte[] valueBytes)
        {
            valueBytes = null;
            try
            {
                valueBytes = System.Convert.FromBase64String(value);
                return Encoding.UTF8.GetString(valueBytes);
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to decode from UTF8.  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }
            try
            {
                valueBytes = System.Convert.FromBase64String(value);
                return Encoding.ASCII.GetString(valueBytes);
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to decode from ASCII.  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }
            return null;
        }

        /// <summary>
        /// Escapes the five XML special characters, returning null for null or empty input.
        /// </summary>
        public static string ConvertToXMLSafeString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // & is replaced first so the ampersands of entities added afterwards are not escaped
            // again: "<" becomes "&lt;", not "&amp;lt;".
            text = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
            return text;
        }

        public static string ConvertFromXMLSafeString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // XmlConvert.DecodeName turns _xHHHH_ escapes back into characters; it runs only when
            // the text contains "_x".
            if (text.Contains("_x"))
            {
                text = XmlConvert.DecodeName(text);
            }
            // &amp; is decoded last so a literal "&amp;lt;" becomes "&lt;" and is not decoded a
            // second time into "<".
            text = text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
            return text;
        }
        #endregion
    }
}
