/*
 * Turns strings into Base64 text by encrypting their UTF-16 bytes with a shared static symmetric
 * algorithm and Base64-encoding the ciphertext, and reverses that process. The file helpers apply
 * the same round trip to a whole file's contents. Every operation reads s_provider, which starts
 * as a DES provider in CBC mode with PKCS7 padding and can be replaced at any time through
 * ChangeProvider. Text encrypted under one provider therefore decrypts only under one with the
 * same key, IV and settings.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace DomainModel.Core.Common.Utility
{
    /// <summary>
    /// Encryptor/Encoder that takes a string and encrypts it and base64 encodes/decodes it
    /// </summary>
    public class EncryptorEncoder
    {
        private static SymmetricAlgorithm s_provider = InitializeDESProvider();
        /// <summary>
        /// Replaces the shared algorithm for all later calls in the process and returns the
        /// previous one so a caller can restore it.
        /// </summary>
        public static SymmetricAlgorithm ChangeProvider(SymmetricAlgorithm provider)
        {
            SymmetricAlgorithm cOld = s_provider;
            s_provider = provider;
            return cOld;
        }
        
        /// <summary>
        /// Runs once, when the static field is initialized.
        /// </summary>
        private static DESCryptoServiceProvider InitializeDESProvider()
        {
            // Placeholder values; replace with the real IV and key.
            byte[] defaultIv  = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] defaultKey = { 11, 12, 13, 14, 15, 16, 17, 18 };
            return new DESCryptoServiceProvider() {
                BlockSize = 64, FeedbackSize = 8, KeySize = 64,
                Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7,
                IV = defaultIv, Key = defaultKey};
        }
        #region Assembled Ops

        public static string EncryptEncode(string cleartext)
        {
            return Encode(Encrypt(cleartext));
        }

        public static string DecodeDecrypt(string ciphertext)
        {
            return Decrypt(Decode(ciphertext));
        }

        #endregion

        #region List of Ops

        public static byte[] Encrypt(string cleartext)
        {
            ICryptoTransform encryptor = s_provider.CreateEncryptor();

            MemoryStream memoryStream = new MemoryStream();

            //Map to UNICODE encoding, must decrypt with unicode encoding
            byte[] bytData = new UnicodeEncoding().GetBytes(cleartext);

            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(bytData, 0, bytData.Length);
            cryptoStream.Close(); memoryStream.Close();
            // MemoryStream.ToArray still works after Close, and closing the CryptoStream first
            // flushes the final padded block into it.
            return memoryStream.ToArray();
        }

        public static String Decrypt(byte[] ciphertext)
        {
            ICryptoTransform decryptor = s_provider.CreateDecryptor();

            using (Stream memoryStream = new MemoryStream(ciphertext))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor,
                    CryptoStreamMode.Read))
                {
                    // Reads with UnicodeEncoding to mirror Encrypt, and the decryptor strips the
                    // PKCS7 padding.
                    return new StreamReader(cryptoStream,
                        new UnicodeEncoding()).ReadToEnd(); 
                }
            }
        }

        public static String Encode(byte[] clearBytes)
        {
            ICryptoTransform encoder = new ToBase64Transform();

            MemoryStream memoryStream = new MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                encoder, CryptoStreamMode.Write);
            cryptoStream.Write(clearBytes, 0, clearBytes.Length);
            cryptoStream.Close(); memoryStream.Close();

            // Base64 output is pure ASCII, so ASCIIEncoding turns it into a string without loss.
            return new ASCIIEncoding().GetString(memoryStream.ToArray());
        }

        public static byte[] Decode(String encodedString)
        {
            MemoryStream memoryStream =
                new MemoryStream(new ASCIIEncoding().GetBytes(encodedString));

            ICryptoTransform decoder = new FromBase64Transform();

            CryptoStream cryptoStream =
                new CryptoStream(memoryStream, decoder, CryptoStreamMode.Read);

            //1 character encodes to 6 bits, 4 characters to 3 bytes
            //Round up to account for BinaryReader padding
            var maxSize = encodedString.Length * 3 / 4 + 1;

            var bytData = new BinaryReader(cryptoStream,
                new ASCIIEncoding()).ReadBytes(maxSize);

            cryptoStream.Close(); memoryStream.Close();
            return bytData;
        }
        #endregion
        #region File Versions
        public static String DecodeDecryptFile(string fileName)
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                // Reads the whole file as one string and passes it through DecodeDecrypt.
                try { return DecodeDecrypt(sr.ReadToEnd()); }
                finally { sr.Close(); }
            }
        }

        public static void EncryptEncodeFile(string fileName, string text)
        {
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                // StreamWriter overwrites any existing file, and the written Base64 text contains
                // no line breaks.
                sw.Write(EncryptEncode(text)); sw.Close();
            }
        }
        #endregion
    }
}
