using System;
using System.Security.Cryptography;
using System.Text;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Represents the HashAndCryptoClass.
    /// </summary>
    public class HashAndCryptoClass
    {
        /// <summary>
        /// The salt length limit
        /// </summary>
        private static int _saltLengthLimit = 32;

        /// <summary>
        /// Gets the salt.
        /// </summary>
        /// <param name="maximumSaltLength">Maximum length of the salt.</param>
        private static byte[] GetSalt(int maximumSaltLength)
        {
            byte[] data = new byte[maximumSaltLength];

            using (var serviceProvider = new RNGCryptoServiceProvider())
            {
                // Non-zero bytes are used, so each salt byte has 255 possible values.
                serviceProvider.GetNonZeroBytes(data);
            }

            return data;
        }

        /// <summary>
        /// Generates a salted hash.
        /// </summary>
        /// <param name="aString">A string.</param>
        /// <param name="aSalt">A salt.</param>
        /// <returns>Salted hash</returns>
        public static byte[] GenerateSaltedHash(byte[] aString, byte[] aSalt)
        {
            // The input is the string bytes followed by the salt bytes; an empty salt hashes the
            // string alone.
            HashAlgorithm hashAlg = new SHA256Managed();
            byte[] stringWithSalt = new byte[aString.Length + aSalt.Length];

            for (int i = 0; i < aString.Length; i++)
            {
                stringWithSalt[i] = aString[i];
            }

            for (int i = 0; i < aSalt.Length; i++)
            {
                stringWithSalt[aString.Length + i] = aSalt[i];
            }

            return hashAlg.ComputeHash(stringWithSalt);
        }

        /// <summary>
        /// Generates a salted hash base64.
        /// </summary>
        /// <param name="aString">A string.</param>
        /// <param name="aSalt">A salt.</param>
        public static string GenerateSaltedHashBase64(string aString, string aSalt)
        {
            // ASCII encoding turns non-ASCII characters into '?', so names differing only in such
            // characters hash the same.
            byte[] aStringBytes = Encoding.ASCII.GetBytes(aString);
            // The salt must be valid Base64; an empty string gives a zero-length salt.
            byte[] aSaltBytes = Convert.FromBase64String(aSalt);

            // A SHA-256 digest of 32 bytes becomes a 44-character Base64 string.
            return Convert.ToBase64String(GenerateSaltedHash(aStringBytes, aSaltBytes));
        }

        /// <summary>
        /// Gets the salt.
        /// </summary>
        public static byte[] GetSalt()
        {
            // The default salt is 32 bytes, 44 characters in Base64.
            return GetSalt(_saltLengthLimit);
        }

        /// <summary>
        /// Gets the salt base64.
        /// </summary>
        public static string GetSaltBase64()
        {
            return Convert.ToBase64String(GetSalt());
        }
    }
}
