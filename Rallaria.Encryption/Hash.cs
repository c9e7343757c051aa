/*
 * Computes a lowercase hex MD5 digest in two rounds: key1 is prefixed to the value and hashed,
 * then key2 is prefixed to that hex result and hashed again, reusing one MD5 instance for both
 * rounds.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Rallaria.Encryption
{
    public static class Hash
    {
        public static string GetValidHash(string valueToHash, string key1, string key2)
        {
            using MD5 md5 = MD5.Create();

            return GetHash(
                hashAlgoritm: md5,
                key: key2,
                valueToHash: GetHash(hashAlgoritm: md5, key: key1, valueToHash: valueToHash)
            );
        }

        private static string GetHash(HashAlgorithm hashAlgoritm, string key, string valueToHash)
        {
            string hashHexaDezimal = String.Empty;

            byte[] hashData = Encoding.Default.GetBytes(
                String.Format("{0}{1}", key, valueToHash)
            );

            foreach (var hashByte in hashAlgoritm.ComputeHash(hashData))
            {
                // X2 writes each byte as two uppercase hex digits, so the 16-byte digest becomes
                // 32 characters that the return lowercases.
                hashHexaDezimal += String.Format("{0:X2}", hashByte);
            }

            return hashHexaDezimal.ToLower();
        }
    }
}
