/*
 * Represents one row of the certifikaty table and resolves it to an X509 certificate held in a
 * certificate store, then judges whether that certificate is usable. GetCertifikaty builds a
 * filtered SELECT, and the int constructor and GetCertifikat reuse it to fetch one record by ID.
 * The thumbprint and store fields from the record drive LoadCertifikat, which caches the found
 * certificate in _certificate. X509certifikat and the three validity properties read that cache
 * and load it on first use, and LoadCertifikat(ref string) chains these steps into a single call
 * that returns the certificate or a Czech error text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Obecne {
    internal class Certifikat {
        public Certifikat() { }

        /// <summary>
        /// Copies every column of the fetched record onto this instance; an unknown ID throws
        /// rather than leaving an empty object. The X509 certificate itself is loaded later, on
        /// first use.
        /// </summary>
        public Certifikat(int id) {
            var cert = GetCertifikat(id);
            if(cert != null) {
                id_certifikatu = cert.id_certifikatu;
                ucel = cert.ucel;
                system_ucel = cert.system_ucel;
                id_podniku = cert.id_podniku;
                uzivatel = cert.uzivatel;
                nazev = cert.nazev;
                store_name = cert.store_name;
                store_location = cert.store_location;
                otisk = cert.otisk;
                expirace = cert.expirace;
            } else {
                throw new Exception("Certifikát s ID " + id + " nebyl nalezen.");
            }
        }

        public int id_certifikatu {
            get; set;
        }
        public string ucel {
            get; set;
        }
        public string system_ucel {
            get; set;
        }
        public int? id_podniku {
            get; set;
        }
        public string uzivatel {
            get; set;
        }
        public string nazev {
            get; set;
        }
        /// <summary>
        /// Null when the stored text does not parse to the enum; together with store_location it
        /// decides which lookup LoadCertifikat uses.
        /// </summary>
        public StoreName? store_name {
            get; set;
        }
        public StoreLocation? store_location {
            get; set;
        }
        public string otisk {
            get; set;
        }
        public DateTime? expirace {
            get; set;
        }

        /// <summary>
        /// Cache shared by X509certifikat, the validity properties and LoadCertifikat; every call
        /// of LoadCertifikat overwrites it, even with null.
        /// </summary>
        private X509Certificate2 _certificate {
            get; set;
        }

        /// <summary>
        /// Loads lazily with valid_only left at true; while the lookup yields null the cache stays
        /// null, so each read repeats the lookup.
        /// </summary>
        public X509Certificate2 X509certifikat {
            get {
                if(_certificate == null) {
                    LoadCertifikat();
                }
                return _certificate;
            }
        }

        /// <summary>
        /// Searches by thumbprint in the recorded store only when both store_name and
        /// store_location are set, otherwise by thumbprint alone; valid_only is passed through and
        /// the result is cached and returned.
        /// </summary>
        public X509Certificate2 LoadCertifikat(bool valid_only = true) {
            if(store_name.HasValue && store_location.HasValue) {
                _certificate = HashAndCrypto.GetCertificate(otisk, store_name.Value, store_location.Value, X509FindType.FindByThumbprint, valid_only);
            } else {
                _certificate = HashAndCrypto.GetCertificate(otisk, valid_only);
            }
            return _certificate;
        }

        /// <summary>
        /// Loads with valid_only false so expired certificates can still be examined, and relies on
        /// that lookup returning one. Both ends of the window count as valid: the check fails only
        /// when UTC now is strictly before NotBefore or after NotAfter.
        /// </summary>
        public bool IsCertificateDateValid {
            get {
                if(_certificate == null) {
                    LoadCertifikat(valid_only: false);
                }

                if(DateTime.UtcNow < _certificate.NotBefore.ToUniversalTime() || DateTime.UtcNow > _certificate.NotAfter.ToUniversalTime()) {
                    return false;
                }

                return true;
            }
        }

        public bool IsCertificateValid {
            get {
                if(_certificate == null) {
                    LoadCertifikat(valid_only: false);
                }

                if(!IsCertificateDateValid) {
                    return false;
                }

                // Revocation checking is off, so this step only tests that a chain can be built;
                // revocation is left to IsCertificateFullyValid.
                using(X509Chain chain = new X509Chain()) {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    var chainBuilt = chain.Build(_certificate);

                    if(!chainBuilt) {
                        return false;
                    }
                }

                return true;
            }
        }
        public bool IsCertificateFullyValid {
            get {
                if (_certificate == null) {
                    LoadCertifikat(valid_only: false);
                }

                // kontrola pouze dle data platnosti certifikátu
                if(!IsCertificateDateValid) {
                    return false; // již není platný, nemají smysl žádné další testy a je možno končit
                }

                using(X509Chain chain = new X509Chain()) {
                    // Checks revocation online for every element except the root, waiting at most
                    // 10 seconds for revocation data; a failed build prints each chain status to
                    // the console before false is returned.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 10);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

                    var built = chain.Build(_certificate);
                    if(!built) {
                        foreach(X509ChainStatus chainStatus in chain.ChainStatus) {
                            Console.WriteLine("Chain error: " + chainStatus.StatusInformation);
                        }
                    }
                    return built;
                }
            }
        }

        /// <summary>
        /// The 0 for id_podniku is not null, so the query also requires c.id_podniku = 0; returns
        /// null when no row matches.
        /// </summary>
        public static Certifikat GetCertifikat(int id) => GetCertifikaty(new List<int> { id }, null, null, 0, null, null, null).FirstOrDefault();

        /// <summary>
        /// Tries a lookup with valid_only true and turns an exception into the error text with a
        /// null result. If nothing is found, it reloads without the validity filter and runs the
        /// date, chain and revocation checks in turn to choose the message; a found but expired
        /// certificate gets its NotAfter date. On success error is cleared to null.
        /// </summary>
        public X509Certificate2 LoadCertifikat(ref string error) {
            X509Certificate2 result = null;
            try {
                LoadCertifikat();
            } catch(Exception e) {
                error = "Certifikát s ID " + id_certifikatu + " se nepodařilo načíst z úložiště: " + e.Message;
                return result;
            }

            if(X509certifikat == null) {
                LoadCertifikat(false);
                if(X509certifikat != null) {
                    if(IsCertificateDateValid) {
                        if(IsCertificateValid) {
                            // When all three checks pass but the filtered lookup still found
                            // nothing, only the generic invalid message remains.
                            if(IsCertificateFullyValid) {
                                error = "Certifikát s ID " + id_certifikatu + " je neplatný.";
                            } else {
                                error = "Certifikát s ID " + id_certifikatu + " je neplatný. Certifikát možná expiroval nebo byl revokován.";
                            }
                        } else {
                            error = "Certifikát s ID " + id_certifikatu + " je neplatný. Řetězec není validní (nedůvěryhodný, chybí intermediate, atd.).";
                        }
                    } else {
                        error = "Certifikát s ID " + id_certifikatu + " vypršel " + X509certifikat.NotAfter.ToShortDateStringCZ();
                    }
                } else {
                    error = "Certifikát s ID " + id_certifikatu + " se nepodařilo načíst z úložiště";
                }
                return result;
            } else {
                error = null;
            }

            return X509certifikat;
        }

        public static List<Certifikat> GetCertifikaty() => GetCertifikaty(null, null, null, null, null, null, null);

        public static List<Certifikat> GetCertifikaty(List<int> ids, string ucel, string system_ucel, int? id_podniku, string uzivatel, string store_name, string store_location) {
            // WHERE 1=1 lets each non-null filter be appended as its own AND clause. IDs are
            // joined straight into the text, e.g. ids 3 and 7 give AND c.id_certifikatu IN (3,7);
            // other values use named parameters.
            var prikaz = "SELECT * FROM certifikaty c " + "WHERE 1=1 " + (ids != null ? "AND c.id_certifikatu IN (" + string.Join(",", ids) + ") " : "") + (ucel != null ? "AND c.ucel = @ucel " : "") + (system_ucel != null ? "AND c.system_ucel = @system_ucel " : "") + (id_podniku != null ? "AND c.id_podniku = @id_podniku " : "") + (uzivatel != null ? "AND c.uzivatel = @uzivatel " : "") + (store_name != null ? "AND c.store_name = @store_name " : "") + (store_location != null ? "AND c.store_location = @store_location " : "");

            // Parameters are added under the same null conditions as their clauses, so each
            // placeholder gets a value.
            ParametryPrikazu param = new ParametryPrikazu();
            if(ucel != null) {
                param.Add(new VelmeZo("ucel", DbType.String, ucel));
            }
            if(system_ucel != null) {
                param.Add(new VelmeZo("system_ucel", DbType.String, system_ucel));
            }
            if(id_podniku != null) {
                param.Add(new VelmeZo("id_podniku", DbType.Int32, id_podniku));
            }
            if(uzivatel != null) {
                param.Add(new VelmeZo("uzivatel", DbType.String, uzivatel));
            }
            if(store_name != null) {
                param.Add(new VelmeZo("store_name", DbType.String, store_name));
            }
            if(store_location != null) {
                param.Add(new VelmeZo("store_location", DbType.String, store_location));
            }

            // The anonymous object is a row template giving column names and types; store texts
            // that Enum.TryParse rejects become null, and an empty expirace becomes null.
            return (from r in SqlPrikaz.ExecuteToList(prikaz, false, ref param, new { id_certifikatu = 0, ucel = "", system_ucel = "", id_podniku = (int?)null, uzivatel = "", nazev = "", store_name = "", store_location = "", otisk = "", expirace = "" })
                    select new Certifikat {
                        id_certifikatu = r.id_certifikatu,
                        ucel = r.ucel,
                        system_ucel = r.system_ucel,
                        id_podniku = r.id_podniku,
                        uzivatel = r.uzivatel,
                        nazev = r.nazev,
                        store_name = (Enum.TryParse(r.store_name, out StoreName _store_name) ? (StoreName?)_store_name : null),
                        store_location = (Enum.TryParse(r.store_location, out StoreLocation _store_location) ? (StoreLocation?)_store_location : null),
                        otisk = r.otisk,
                        expirace = (!string.IsNullOrEmpty(r.expirace) ? (DateTime?)F_DateTime.String19ToDateTime(r.expirace) : null)
                    }).ToList();
        }
    }
}
