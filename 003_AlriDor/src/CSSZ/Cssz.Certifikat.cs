using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AlriDor;
using AlriDor.Obecne;

namespace CSSZ {
    public partial class Cssz {

        /// <summary>
        /// Certificate for signing from the certificate store, by thumbprint. storeName and storeLocation are the
        /// names stored in certifikaty (StoreName / StoreLocation); when either is empty or unknown, CurrentUser/My
        /// and LocalMachine/My are searched. certInfo receives the subject and the validity end.
        /// </summary>
        public static X509Certificate2 VyberCertifikat(string otisk, string storeName, string storeLocation, ref string certInfo) {
            string tp = (otisk ?? string.Empty).Replace(" ", string.Empty);
            X509Certificate2 cert = Enum.TryParse(storeName, true, out StoreName sn) && Enum.TryParse(storeLocation, true, out StoreLocation sl)
                ? HashAndCrypto.GetCertificate(tp, sn, sl, X509FindType.FindByThumbprint, false)
                : HashAndCrypto.GetCertificate(tp);
            if (cert == null) {
                throw new Exception("Certifikát s otiskem " + otisk + " nebyl v úložišti nalezen.");
            }
            certInfo = cert.Subject + ", platnost do " + cert.NotAfter.ToString("d.M.yyyy");
            return cert;
        }

        /// <summary>
        /// The first certificate of the company (certifikaty.id_podniku) that loads from its store; it throws with the
        /// reason when there is none.
        /// </summary>
        public static X509Certificate2 SelectCert(int id_podniku) {
            string error = "Podnik " + id_podniku + " nemá přiřazen certifikát.";
            foreach (Certifikat c in Certifikat.GetCertifikaty(null, null, null, id_podniku, null, null, null)) {
                X509Certificate2 cert = c.LoadCertifikat(ref error);
                if (cert != null) {
                    return cert;
                }
            }
            throw new Exception(error);
        }
    }
}
