/*
 * Encrypts strings to Base64 text and decrypts them back with AES in CBC mode. The key and IV come
 * from GetKey and GetInitVector, so both methods use the same values on every call. Decrypt
 * reverses only output made this way, and both methods return null when the cipher raises a
 * CryptographicException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace callaTix.Helpers
{
    public class AESEncryption
    {
        private const string key_one = "KEYPART1";
        private const string key_two = "KEYPART2";
        private const string initVector_one = "IVPART01";
        private const string initVector_two = "IVPART02";



        /// <summary>
        /// Encrypt a string using AES. Return a encrypted cipher Text
        /// </summary>
        /// <param name="textToEncrypt"></param>
        /// <returns></returns>
        public static string Encrypt(string textToEncrypt)
        {
            try
            {
                AesManaged aesCipher = new AesManaged();
                aesCipher.Key = GetKey();
                aesCipher.IV = GetInitVector();
                // AesManaged pads with PKCS7 by default, so output grows to whole 16-byte blocks.
                // A 5-byte UTF-8 text becomes 16 bytes, or 24 Base64 characters, and even empty
                // text yields one full block.
                aesCipher.Mode = CipherMode.CBC;

                using (AesManaged symmetricKey = aesCipher)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
                            symmetricKey.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                            {
                                streamWriter.Write(textToEncrypt);
                            }
                            // The return follows the StreamWriter block because disposing the
                            // writer closes the CryptoStream, which writes the final padded block.
                            // ToArray still works on the closed MemoryStream.
                            return Convert.ToBase64String(memoryStream.ToArray());     
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }


        /// <summary>
        ///  Decrypt the given text using AES. Return a plain text
        /// </summary>
        /// <param name="textToDecrypt"></param>
        /// <returns></returns>
        public static string Decrypt(string textToDecrypt)
        {
            try
            {
                AesManaged aesCipher = new AesManaged();
                aesCipher.Key = GetKey();
                aesCipher.IV = GetInitVector();
                aesCipher.Mode = CipherMode.CBC;

                using (AesManaged symmetricKey = aesCipher)
                {
                    // FromBase64String throws FormatException on non-Base64 text and
                    // ArgumentNullException on null. Neither is caught below, so only key or
                    // padding mismatches become null.
                    using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(textToDecrypt)))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
                            symmetricKey.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }


        private static byte[] GetKey()
        {
            return Encoding.ASCII.GetBytes(key_one + key_two);  // making the final key as 16 bytes.
        }


        private static byte[] GetInitVector()
        {
            // Because the IV is the same on every call, Decrypt needs no IV stored with the
            // ciphertext, and equal plaintexts give equal ciphertexts.
            return Encoding.ASCII.GetBytes(initVector_one + initVector_two);
        }
    }
}
