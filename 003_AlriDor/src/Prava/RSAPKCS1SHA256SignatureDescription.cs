using System;
using System.Security.Cryptography;

namespace AlriDor.Prava
{
    /// <summary>
    /// Objekt pro ověření POST 
    /// požadavků
    /// </summary>
    public sealed class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        /// <summary>
        /// Ustanovení výchozího chování
        /// </summary>
        public RSAPKCS1SHA256SignatureDescription()
        {
            // set the RSA key algorithm to the one that supports SHA-256
             KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
            // SignatureDescription creates these types by name through CryptoConfig. The names
            // must therefore resolve to concrete algorithm types.
            DigestAlgorithm = typeof(SHA256Managed).FullName;
            FormatterAlgorithm = typeof (RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof (RSAPKCS1SignatureDeformatter).FullName;
        }

        /// <summary>
        /// Vytváření Deformatteru pro SHA-256
        /// </summary>
        /// <param name="key">RSA veřejný klíč</param>
        /// <returns>SHA-256 Deformatter pro zmíněný RSA veřejný klíč</returns>
        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            var item = new RSAPKCS1SignatureDeformatter(key);
            // The deformatter defaults to no hash algorithm. Without SHA256 here, rsa-sha256
            // signatures cannot be checked.
            item.SetHashAlgorithm("SHA256");
            return item;
        }

        /// <summary>
        /// Vytváření Formatteru pro SHA-256
        /// </summary>
        /// <param name="key">RSA soukromý klíč</param>
        /// <returns>SHA-256 Formatter pro zmíněný RSA soukromý klíč</returns>
        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            var item = new RSAPKCS1SignatureFormatter(key);
            item.SetHashAlgorithm("SHA256");
            return item;
        }

        /// <summary>
        /// Příprava šifro systému a nastavení pro sha-256
        /// </summary>
        public static void Init()
        {
            if (!_initialized)
            {
                // This registers the XML signature URI so that signed XML with rsa-sha256 resolves
                // to this class. It must run before any signature is verified.
                CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription),
                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            }
            // The flag is not synchronized. Two threads may both register, which only repeats the
            // same mapping.
            _initialized = true;
        }

        private static bool _initialized;
    }
}
