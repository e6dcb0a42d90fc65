/*
 * Decides whether a named extension is enabled for the current customer, and also wraps calls to a
 * remote usage-statistics service. The constructor loads every distinct value of the ra table into
 * memory and captures whether the database is the production one. IsRAActive first consults the
 * hardcoded customer lists in IsRAActiveInCode and then IsRAActiveInDB. IsRAActiveInDB derives up
 * to three CRC32-based keys (customer, group, global) and looks each one up in the loaded list.
 * Keys are read only once per instance, so rows added later are seen only by a new RA_keys. The
 * static statistics methods each open a new ServiceClient over a shared binding and endpoint.
 */
using ObveRia.ExtensionService;
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Text;

namespace AlriDor
{
    public class RA_keys
    {
        /// <summary>
        /// Holds one entry per distinct ra value, in the form read. Lookups use List.Contains,
        /// which is an exact, case-sensitive string comparison.
        /// </summary>
        private List<string> ias_Keys;
        /// <summary>
        /// Captured at construction and fed into key generation as the letter O or T, so production
        /// and non-production databases need different keys. IsRAActiveInCode reads
        /// Globals.DbJeOstra live instead.
        /// </summary>
        private bool ib_JeDBOstra;

        private const string ApiKey = "YOUR_API_KEY";

        /// <summary>
        /// The binding and endpoint are shared statics; CreateServiceClient builds a fresh client
        /// from them for each call.
        /// </summary>
        private static readonly BasicHttpsBinding Binding = new BasicHttpsBinding();

        private static readonly EndpointAddress EndpointAddress = new EndpointAddress("https://localhost:56309/WCFExtensionService/Service.svc");

        public RA_keys()
        {
            this.ias_Keys = new List<string>();

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader("SELECT DISTINCT ra FROM ra", null as ParametryPrikazu))
            {
                while (dataReader.Read())
                {
                    this.ias_Keys.Add(GetNullOrData.GetString(dataReader, 0));
                }

                // Closes the reader explicitly before the using block disposes it.
                if (!dataReader.IsClosed)
                {
                    dataReader.Close();
                }
            }

            this.ib_JeDBOstra = Globals.DbJeOstra;
        }

        /// <summary>
        /// Throws when Globals.Db is not set. Otherwise the code list is checked before the
        /// database keys, and the first hit returns true.
        /// </summary>
        public bool IsRAActive(string as_RAIdentifikator)
        {
            if (Globals.Db == null)
            {
                throw new Exception("Čtení rozšíření " + as_RAIdentifikator + " před připojením k databázi!");
            }

            if (IsRAActiveInCode(as_RAIdentifikator))
            {
                return true;
            }

            if (this.IsRAActiveInDB(as_RAIdentifikator))
            {
                return true;
            }

            // Compares the raw argument, so only the exact upper-case "DANOVKA" falls back to the
            // "DANOVKA_2" extension in both sources.
            if (as_RAIdentifikator == "DANOVKA")
            {
                return this.IsRAActiveInCode("DANOVKA_2")
                       || this.IsRAActiveInDB("DANOVKA_2");
            }

            return false;
        }

        /// <summary>
        /// Tries the customer-scoped key first, then the group-scoped key, then the global key.
        /// Null or empty input returns false without generating anything.
        /// </summary>
        public bool IsRAActiveInDB(string as_RAIdentifikator)
        {
            if (string.IsNullOrEmpty(as_RAIdentifikator))
            {
                return false;
            }

            as_RAIdentifikator = as_RAIdentifikator.ToUpper(); // V DB se ukládají jen velké písmena!

            // Example: for "BUDGETY" on production, the CRC32 input is "BUDGETYZAKAZNIK" + current
            // customer + "O" + "RA".
            string ls_Key = this.of_GenerateKey(as_RAIdentifikator, "ZAKAZNIK", this._getCurrentZakaznik(), this.ib_JeDBOstra);
            if (this._IsKeyActive(ls_Key))
            {
                return true;
            }
            ls_Key = this.of_GenerateKey(as_RAIdentifikator, "SKUPINA", this._getCurrentSkupina(), this.ib_JeDBOstra);
            if (this._IsKeyActive(ls_Key))
            {
                return true;
            }
            // The empty type and empty value give one key per extension and database mode, valid
            // for every customer.
            ls_Key = this.of_GenerateKey(as_RAIdentifikator, "", "", this.ib_JeDBOstra);
            if (this._IsKeyActive(ls_Key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Upper-cases the identifier, then checks a fixed customer list for each known extension
        /// through Zakaznik.IsCurrent. An identifier without a branch, or a customer not listed,
        /// falls through to false.
        /// </summary>
        public bool IsRAActiveInCode(string as_raidentifikace)
        {
            if (string.IsNullOrEmpty(as_raidentifikace))
            {
                return false;
            }

            as_raidentifikace = as_raidentifikace.ToUpper();

            if (as_raidentifikace == "GDPR")
            {
                if (Zakaznik.IsCurrent("MELRETIA_VZOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("SOLBEDEX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("CENTRUM"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ZOOM") || Zakaznik.IsCurrent("ZOOM_SK"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ACO"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("PELRONO"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("DALRANIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("SYREDEX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("JALRALIX PRAHA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("BRILEVEX GROUP"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ALRIDOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MELRETIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("LOM"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ZALDENOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ZENRAVIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("GALBELIO"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("TORVIDOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("DORLERIX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("FENRALOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("BELTARIX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MĚSTO_FENVERIA_GROUP"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("CALLATEC"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("BELTARIX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("DORROREX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("SECO"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MESTO DORVETRO"))
                {
                    return true;
                }

                // For GDPR, any customer passes while the database is not the production one.
                if (!Globals.DbJeOstra)
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "SC UJETE KM")
            {
                if (Zakaznik.IsCurrent("ALVEBEX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MELRETIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("PHOENIX GROUP"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "ROZKONTACE PODLE TRIVI")
            {
                if (Zakaznik.IsCurrent("BUSINESS_GROUP"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "PORTAL_MENU_VERZE_2018")
            {
                if (Zakaznik.IsCurrent("RENVONIA"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "DANOVKA")
            {
                if (Zakaznik.IsCurrent("DALRANIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MELRETIA"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("ALRIDOR"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("SYREDEX"))
                {
                    return true;
                }

                if (Zakaznik.IsCurrent("MELBELOR"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "KATALOG_VZDELAVACICH_AKTIVIT")
            {
                if (Zakaznik.IsCurrent("MELRETIA_VZOR"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "VYVESKA")
            {
                if (Zakaznik.IsCurrent("RENVONIA"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "BUDGETY")
            {
                if (Zakaznik.IsCurrent("MELRETIA")
                    || Zakaznik.IsCurrent("ALRIDOR")
                    || Zakaznik.IsCurrent("LANVIVEL")
                    || Zakaznik.IsCurrent("VALDERA"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "NOTIF_NEVYRIZENEPOZADAVKYVTERMINU")
            {
                if (Zakaznik.IsCurrent("INVEST") || Zakaznik.IsCurrent("ZALOZNA ELRINOR"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "ODMENY_SLOUPCOVE")
            {
                if (Zakaznik.IsCurrent("PHOENIX GROUP"))
                {
                    return true;
                }
            }
            else if (as_raidentifikace == "DOCHAZKA_D4")
            {
                if (Zakaznik.IsCurrent("ELTAVEL_GROUP")
                    || Zakaznik.IsCurrent("VELNEVIO")
                    || Zakaznik.IsCurrent("ALRIDOR")
                    || Zakaznik.IsCurrent("PELBEREX_GROUP")
                    || Zakaznik.IsCurrent("LORVARIX_GROUP"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects malformed keys before the list search. Empty keys, which of_GenerateKey returns
        /// for bad input or a zero CRC, end here as false.
        /// </summary>
        private bool _IsKeyActive(string as_Key)
        {
            if (!this._IsValidKey(as_Key))
            {
                return false;
            }

            return this.ias_Keys.Contains(as_Key);
        }

        /// <summary>
        /// Accepts exactly nine characters with '-' at index 4 and digits everywhere else. For
        /// example, "3054-1989" passes; "30541989" fails on length and "3054x1989" fails on the
        /// dash check. The input is never null here, because of_GenerateKey always returns a
        /// string.
        /// </summary>
        private bool _IsValidKey(string as_Text)
        {
            if (as_Text.Length != 9)
            {
                return false;
            }
            
            if (as_Text.Substring(4, 1) != "-") // musí obsahovat - na 5. místě
            {
                return false;
            }

            const string cacValid = "0123456789"; // jen číslice

            // Index 4 is skipped because it was already verified to be the dash.
            for (int li = 0; li < as_Text.Length; li++)
            {
                if (li != 4 && cacValid.IndexOf(as_Text.Substring(li, 1)) < 0)
                {
                    return false; // pokud existuje píčovina v zakódování - předčasně vrať false
                }
            }

            return true;
        }

        private string _getCurrentZakaznik()
        {
            return Zakaznik.GetCustomer();
        }

        private string _getCurrentSkupina()
        {
            return Zakaznik.GetGroup();
        }

        /// <summary>
        /// Returns an empty key for a blank identifier or for a type other than ZAKAZNIK, SKUPINA
        /// or empty. The type is trimmed and upper-cased, but the type value is used as passed.
        /// </summary>
        private string of_GenerateKey(string as_RAIdentifikator, string as_Type, string as_TypeValue, bool ab_JeDBOstra)
        {
            string ls_Key = "";

            if (string.IsNullOrWhiteSpace(as_RAIdentifikator))
            {
                return ls_Key;
            }

            as_Type = as_Type.ToUpper().Trim();
            if ((as_Type != "ZAKAZNIK") && (as_Type != "SKUPINA") && (as_Type != ""))
            {
                return ls_Key;
            }

            //mnozstvi na vstupnim retezci je proto, aby CRC32 nevracelo pro 2 různé rozšíuřeni stejný klic
            uint lul_CRC32 = CRC32.of_Compute(as_RAIdentifikator + as_Type + as_TypeValue + ((ab_JeDBOstra ? "O" : "T")) + "RA", Encoding.GetEncoding(1250));
            ls_Key = this.of_NumToKey(lul_CRC32);

            return ls_Key;
        }

        /// <summary>
        /// Zero maps to an empty key, which then fails validation. Otherwise the decimal digits are
        /// right-padded with zeros and cut to eight. For example, 305419896 gives "30541989" and
        /// then "3054-1989", and 4660 gives "46600000" and then "4660-0000". Since a CRC32 value
        /// can have ten digits, two different checksums can yield the same key.
        /// </summary>
        private string of_NumToKey(uint al_Value)
        {
            string ls_Key = "";

            if (al_Value == 0)
            {
                return ls_Key;
            }
            ls_Key = (al_Value.ToString() + "00000000").Substring(0, 8);
            ls_Key = ls_Key.Substring(0, 4) + "-" + ls_Key.Substring(4);

            return ls_Key;
        }

        private static ServiceClient CreateServiceClient()
        {
            return new ServiceClient(Binding, EndpointAddress);
        }

        /// <summary>
        /// Returns the service's string, or "ERROR: " plus the exception message when the call
        /// fails, so callers can tell failures apart only by that prefix.
        /// </summary>
        public static string GetHodnotaStatistikyVyuziti(string key, string item)
        {
            using (ServiceClient client = CreateServiceClient())
            {
                try
                {
                    return client.GetData(key, item, ApiKey);
                }
                catch (Exception e)
                {
                    return "ERROR: " + e.Message;
                }
            }
        }

        /// <summary>
        /// Uses the same error convention as GetHodnotaStatistikyVyuziti, but calls SetData.
        /// </summary>
        public static string SetHodnotaStatistikyVyuziti(string key, string item)
        {
            using (ServiceClient client = CreateServiceClient())
            {
                try
                {
                    return client.SetData(key, item, ApiKey);
                }
                catch (Exception e)
                {
                    return "ERROR: " + e.Message;
                }
            }
        }

        /// <summary>
        /// Unlike the string methods, a failure here is rethrown as InvalidOperationException
        /// carrying the full exception text, because a byte array cannot carry an error prefix.
        /// </summary>
        public static byte[] GetZipStatistikyVyuziti()
        {
            using (ServiceClient client = CreateServiceClient())
            {
                try
                {
                    return client.GetZip(ApiKey);
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("ERROR: " + e);
                }
            }
        }
    }
}
