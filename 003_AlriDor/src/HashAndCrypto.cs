using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using AlriDor.Data;

namespace AlriDor
{
    /// <summary>
    /// Hashe, certifikáty, podpis a šifrování dat aplikace.
    /// Code/CodePassword stand for the product's own coder of hidden values (stored passwords,
    /// *REZIM_DB, the AS connection-string password, the cloud mail setting). That coder is not
    /// written here: both hand the text back unchanged, so a plain value round-trips and a value
    /// hidden by a real installation stays unreadable instead of being guessed or decoded.
    /// </summary>
    public static class HashAndCrypto
    {
        public enum HashType
        {
            MD5,
            SHA1,
            SHA256,
            SHA512
        }

        // Placeholder key, like the one of QueryStringCrypto; an installation sets its own.
        private const string _dataKey = "CHANGEME";

        private static HashAlgorithm _algorithm(HashType type)
        {
            switch (type)
            {
                case HashType.MD5: return MD5.Create();
                case HashType.SHA1: return SHA1.Create();
                case HashType.SHA512: return SHA512.Create();
                default: return SHA256.Create();
            }
        }

        /// <summary>
        /// Hash textu (UTF-8) v Base64, zkrácený na maxLength znaků (0 = celý).
        /// </summary>
        public static string GetHash(string text, HashType type = HashType.SHA256, int maxLength = 0)
        {
            return GetHash(Encoding.UTF8.GetBytes(text ?? string.Empty), type, maxLength);
        }

        /// <summary>
        /// Hash dat v Base64, zkrácený na maxLength znaků (0 = celý).
        /// </summary>
        public static string GetHash(byte[] data, HashType type = HashType.SHA256, int maxLength = 0)
        {
            using (HashAlgorithm alg = _algorithm(type))
            {
                string hash = Convert.ToBase64String(alg.ComputeHash(data ?? new byte[0]));
                return (maxLength > 0 && hash.Length > maxLength) ? hash.Substring(0, maxLength) : hash;
            }
        }

        /// <summary>
        /// Hash that stays the same between runs and processes (unlike GetHashCode of a string).
        /// </summary>
        public static uint GetUIntHashCode(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToUInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)), 0);
            }
        }

        /// <summary>
        /// Stable hash of several values, from their invariant text form.
        /// </summary>
        public static int StableHashInt(params object[] values)
        {
            string text = string.Join("\u001f", values.Select(v => v == null ? "\u0000" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
            return unchecked((int)GetUIntHashCode(text));
        }

        /// <summary>
        /// Stand-in for the product's hidden coder: returns the text unchanged (see the class comment).
        /// </summary>
        public static string CodePassword(this string text, short maxLength = 0)
        {
            return text;
        }

        /// <summary>
        /// Stand-in for the product's hidden coder of URL parameters and settings: returns the text
        /// unchanged (see the class comment).
        /// </summary>
        public static string Code(string text, bool encode = true, int maxLength = 0)
        {
            return text;
        }

        private static SymmetricAlgorithm _dataAlgorithm()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(_dataKey));
            }
            return aes;
        }

        /// <summary>
        /// Zašifruje text (AES, náhodný IV na začátku výsledku).
        /// </summary>
        public static byte[] EncryptToByte(string text)
        {
            using (SymmetricAlgorithm alg = _dataAlgorithm())
            using (MemoryStream ms = new MemoryStream())
            {
                alg.GenerateIV();
                ms.Write(alg.IV, 0, alg.IV.Length);
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Dešifruje data z EncryptToByte; prázdná data dávají prázdný text.
        /// </summary>
        public static string DecryptToString(byte[] data)
        {
            if (data == null || data.Length == 0)
                return string.Empty;
            using (SymmetricAlgorithm alg = _dataAlgorithm())
            {
                byte[] iv = new byte[alg.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                alg.IV = iv;
                using (ICryptoTransform dec = alg.CreateDecryptor())
                {
                    byte[] plain = dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// Heslo zaměstnance v daném slotu (90 heslo výplatní pásky, 91 tajemství dvoufázového
        /// ověření), uložené v info_blob s použitím = slot.
        /// </summary>
        public static string HesloGet(decimal os_cislo, short slot)
        {
            int? id = _hesloId(os_cislo, slot);
            return id == null ? null : SqlPrikaz.ExecuteScalarBlobString(id.Value);
        }

        public static void UlozHeslo(decimal os_cislo, short slot, string heslo)
        {
            int? id = _hesloId(os_cislo, slot);
            SqlPrikaz.SaveTextToInfoBlob(ref id, os_cislo, null, slot, null, null, heslo, true, 65001, 0, null, false);
        }

        /// <summary>
        /// Smaže heslo ve slotu; vrací počet smazaných hesel (0, když žádné uložené není).
        /// </summary>
        public static int HesloSmaz(decimal os_cislo, short slot)
        {
            int? id = _hesloId(os_cislo, slot);
            if (id == null)
                return 0;
            SqlPrikaz.SaveTextToInfoBlob(ref id, os_cislo, null, slot, null, null, null, true, 65001, 0, null, false);
            return 1;
        }

        private static int? _hesloId(decimal os_cislo, short slot)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "pouziti", slot } };
            object id = SqlPrikaz.ExecuteScalar("SELECT MAX(id) FROM info_blob WHERE os_cislo = @os_cislo AND pouziti = @pouziti", ref par);
            return (id == null || id == DBNull.Value) ? (int?)null : Convert.ToInt32(id);
        }

        /// <summary>
        /// Certifikát z úložiště CurrentUser/My podle sériového čísla.
        /// </summary>
        public static X509Certificate2 GetCertificate(string serialNumber, bool onlyValid)
        {
            return GetCertificate(serialNumber, StoreName.My, StoreLocation.CurrentUser, X509FindType.FindBySerialNumber, onlyValid);
        }

        public static X509Certificate2 GetCertificate(string findValue, StoreName storeName, StoreLocation storeLocation, X509FindType findType, bool onlyValid)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection found = store.Certificates.Find(findType, findValue, onlyValid);
                return found.Count > 0 ? found[0] : null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Certifikát podle otisku (thumbprint) v úložištích CurrentUser/My a LocalMachine/My.
        /// </summary>
        public static X509Certificate2 GetCertificate(string thumbprint)
        {
            string tp = (thumbprint ?? string.Empty).Replace(" ", string.Empty);
            return GetCertificate(tp, StoreName.My, StoreLocation.CurrentUser, X509FindType.FindByThumbprint, false)
                ?? GetCertificate(tp, StoreName.My, StoreLocation.LocalMachine, X509FindType.FindByThumbprint, false);
        }

        /// <summary>
        /// Certifikát ze souboru (pfx/p12).
        /// </summary>
        public static X509Certificate2 GetCertificate(string path, string password, X509KeyStorageFlags flags)
        {
            return new X509Certificate2(path, password, flags);
        }

        public static bool TryGetCertificate(string path, out X509Certificate2 cert, out string jsonError, string password, X509KeyStorageFlags flags)
        {
            cert = null;
            jsonError = null;
            try
            {
                cert = GetCertificate(path, password, flags);
                return true;
            }
            catch (Exception ex)
            {
                jsonError = Newtonsoft.Json.JsonConvert.SerializeObject(new { error = ex.Message });
                return false;
            }
        }

        /// <summary>
        /// Podepíše data certifikátem (PKCS#7 / CMS, data zahrnuta).
        /// </summary>
        public static void Podepis(byte[] data, X509Certificate2 cert, ref byte[] vysledek)
        {
            SignedCms cms = new SignedCms(new ContentInfo(data), false);
            cms.ComputeSignature(new CmsSigner(cert));
            vysledek = cms.Encode();
        }

        /// <summary>
        /// DER (PKCS#7) v PEM obálce.
        /// </summary>
        public static string ConvertDerToPem(byte[] der)
        {
            return "-----BEGIN PKCS7-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n")
                + "\n-----END PKCS7-----\n";
        }
    }
}
