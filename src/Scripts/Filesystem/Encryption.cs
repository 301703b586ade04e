/*
 * Encrypts text with AES and reads it back. CreateAes hashes the key string with SHA-256, or
 * DEFAULT_KEY when the key is null, which gives a 32-byte AES-256 key. Encrypt puts a fresh random
 * IV in front of the cipher text before base64 encoding, and Decrypt splits that first block off
 * again as the IV. The object variants pass through JSON on the way in and out, so an object
 * round-trips only as far as its serialization does.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BravoNo {
    // AES with a key derived from a key string; the text form is base64 of the IV followed by the cipher text.
    public static class Encryption {
        const string DEFAULT_KEY = "BRAVONO_DEFAULT_KEY";

        public static string Encrypt(string text, string key = null) {
            using (Aes aes = CreateAes(key)) {
                // A new IV for each call means that encrypting the same text twice gives different
                // output.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string Decrypt(string encryptedText, string key = null) {
            byte[] data = Convert.FromBase64String(encryptedText.Trim());
            using (Aes aes = CreateAes(key)) {
                // AES blocks are 128 bits, so the IV is the first 16 bytes of the decoded data.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
                    // With the default CBC mode and PKCS7 padding, a wrong key most often fails
                    // the padding check here and throws.
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        public static string EncryptObject<T>(T theObject, string key = null) {
            return Encrypt(theObject.ToJSON(), key);
        }

        public static T DecryptToObject<T>(string encryptedText, string key = null) {
            return GenericHelper.FromJSON<T>(Decrypt(encryptedText, key));
        }

        static Aes CreateAes(string key) {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create()) {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? DEFAULT_KEY));
            }
            return aes;
        }
    }
}
