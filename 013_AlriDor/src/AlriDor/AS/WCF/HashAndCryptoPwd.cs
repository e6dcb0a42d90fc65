using System;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;

namespace AlriDor.AS.WCF
{
    /// <summary>
    /// SHA-256 hashing helpers and the service password check.
    /// </summary>
    public class HashAndCryptoPwd
    {
        private static int _saltLengthLimit = 32;

        private static byte[] GetSalt(int maximumSaltLength)
        {
            var salt = new byte[maximumSaltLength];

            using (var random = new RNGCryptoServiceProvider())
            {
                // GetNonZeroBytes never yields a zero byte, so each salt byte takes one of 255
                // values.
                random.GetNonZeroBytes(salt);
            }

            return salt;
        }

        /// <summary>
        /// Metoda, pomocí algoritmu ověří password pro daného uživatele
        /// </summary>
        /// <param name="aUserName">Uživatelské jméno</param>
        /// <param name="aPassword">Původní heslo</param>
        /// <exception cref="FaultException">Unknown Username or Incorrect Password</exception>
        public static void Authenticate(string aUserName, string aPassword)
        {
            string passwordHash = "PASSWORD_HASH_PLACEHOLDER";
            string salt = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";

            // The password is hashed with the salt and compared to the stored Base64 hash. A
            // mismatch throws a FaultException, which WCF returns to the client as a fault.
            if (GenerateSaltedHashBase64(aPassword, salt) != passwordHash)
            {
                throw new FaultException("Unknown Username or Incorrect Password");
            }
        }

        /// <summary>
        /// Metoda, generuje hash
        /// </summary>
        /// <param name="aPassword">Původní byte array</param>
        /// <returns>Zašifrovaný byte array</returns>
        public static byte[] GenerateHash(byte[] aPassword)
        {
            SHA256Managed hashing = new SHA256Managed();
            return hashing.ComputeHash(aPassword);
        }

        /// <summary>
        /// Metoda, generuje hash
        /// </summary>
        /// <param name="aPassword">Původní heslo</param>
        /// <returns>Zašifrovaný string</returns>
        public static string GenerateHashBase64(string aPassword)
        {
            // Encoding.ASCII turns every non-ASCII character into '?' before hashing.
            byte[] password = Encoding.ASCII.GetBytes(aPassword);
            SHA256Managed hashing = new SHA256Managed();
            return Convert.ToBase64String(HashAndCryptoPwd.GenerateHash(password));
        }
        /// <summary>
        /// Metoda, generuje hash se saltem
        /// </summary>
        /// <param name="aPassword">Původní byte array</param>
        /// <param name="aSalt">Salt</param>
        /// <returns>Zašifrovaný byte array</returns>
        public static byte[] GenerateSaltedHash(byte[] aPassword, byte[] aSalt)
        {
            HashAlgorithm hash = new SHA256Managed();

            // The password bytes come first, then the salt. A 5-byte password with a 32-byte salt
            // hashes 37 bytes, and the result is always 32 bytes.
            byte[] plainTextWithSaltBytes =
              new byte[aPassword.Length + aSalt.Length];

            for (int i = 0; i < aPassword.Length; i++)
            {
                plainTextWithSaltBytes[i] = aPassword[i];
            }
            for (int i = 0; i < aSalt.Length; i++)
            {
                plainTextWithSaltBytes[aPassword.Length + i] = aSalt[i];
            }

            return hash.ComputeHash(plainTextWithSaltBytes);
        }

        /// <summary>
        /// Metoda, generuje hash se saltem
        /// </summary>
        /// <param name="aPassword">Původní heslo</param>
        /// <param name="aSaltBase64">Salt</param>
        /// <returns>Zašifrovaný string</returns>
        public static string GenerateSaltedHashBase64(string aPassword, string aSaltBase64)
        {
            byte[] password = Encoding.ASCII.GetBytes(aPassword);
            // A salt that is not valid Base64 throws FormatException; a null password throws from
            // GetBytes.
            byte[] salt = Convert.FromBase64String(aSaltBase64);

            SHA256Managed hash = new SHA256Managed();
            return Convert.ToBase64String(HashAndCryptoPwd.GenerateSaltedHash(password, salt));
        }

        /// <summary>
        /// Metoda, generuje salt
        /// </summary>
        /// <returns>Vygenerovaný byte array</returns>
        public static byte[] GetSalt()
        {
            // Gives 32 bytes, which is a 44-character Base64 string.
            return GetSalt(_saltLengthLimit);
        }
        /// <summary>
        /// Metoda, generuje salt
        /// </summary>
        /// <returns>Vygenerovaný string</returns>
        public static string GetSaltBase64()
        {
            return Convert.ToBase64String(GetSalt());
        }
    }
}
