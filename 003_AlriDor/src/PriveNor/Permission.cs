using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.PriveNor

{
    /// <summary>
    /// Třída pro práci s oprávněním.
    /// </summary>
    public class Permission
    {
        private readonly APIType _APIType;

        /// <summary>
        /// Filled once per instance on the first check and keyed by lower-case group and item; it
        /// holds no user name, so later checks for another user read the first user's rights.
        /// </summary>
        private Dictionary<Tuple<string, string>, string> _cachePermissionType = new Dictionary<Tuple<string, string>, string>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aAPIType">Typ API</param>
        public Permission(APIType aAPIType)
        {
            _APIType = aAPIType;
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadané položce skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Skupina údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, string aItemGroup, PermissionType aPermissionType)
        {
            // The right code is the first letter of the enum name, e.g. UPDATE gives "U".
            string lSqlTyp_prava = aPermissionType.ToString().Substring(0, 1).ToUpper();
            if (lSqlTyp_prava == "D")
                lSqlTyp_prava = "I"; // pro smazání dat se vyhledává právo zápisu

            // Group-level test: one item in the group granting the letter, in either case, is
            // enough. LIKE matches the letter anywhere in typ_prava; a null user or group throws
            // before the query.
            if (SqlPrikaz.ExecuteScalarInt16(@"SELECT count(*) FROM webapi_items i, webapi_permissions p WHERE i.id = p.id_polozky AND p.uzivatel = '" + aUserName.Trim().Replace("'", "''") +
                @"' AND i.skupina_udaju = '" + aItemGroup.Trim().Replace("'", "''") + @"' AND (p.typ_prava LIKE '%" + lSqlTyp_prava + "%' OR p.typ_prava LIKE '%" + lSqlTyp_prava.ToLower() + "%')", 0) == 0)
            {
                throw new PermissionException(aItemGroup, "Uživatel '" + aUserName + "' nemá nastaveno právo '" + aPermissionType.ToString() + "'.");
            }
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadaným položkám skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Skupina údajů.</param>
        /// <param name="aItems">Položky skupiny údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, string aItemGroup, string[] aItems, PermissionType aPermissionType)
        {
            // Stops at the first item lacking the right by throwing; a null array throws
            // NullReferenceException.
            foreach (string lItemName in aItems)
            {
                Check(aUserName, aItemGroup, lItemName, aPermissionType);
            }
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadaným položkám skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Skupina údajů.</param>
        /// <param name="aItems">Položky skupiny údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, string aItemGroup, List<Item> aItems, PermissionType aPermissionType)
        {
            // An empty list passes without any query.
            if (aItems.Count == 0)
                return;

            string[] lItems = aItems.Select(x => x.ItemName).ToArray();
            Check(aUserName, aItemGroup, lItems, aPermissionType);
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadané skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItems">Položky skupiny údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, List<Item> aItems, PermissionType aPermissionType)
        {
            foreach (var lItem in aItems)
            {
                Check(aUserName, lItem, aPermissionType);
            }
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadané položce skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItem">Položky skupiny údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, Item aItem, PermissionType aPermissionType)
        {
            string lPermissionInfo = string.Empty;

            // DELETE leaves the info empty, so its message names no kind of right.
            if (aPermissionType == PermissionType.SELECT)
                lPermissionInfo = " čtení";

            if (aPermissionType == PermissionType.INSERT || aPermissionType == PermissionType.UPDATE)
                lPermissionInfo = " zápisu";

            if (_IsPermission(aUserName, aItem.ItemGroupName, aItem.ItemName, aPermissionType) == false)
            {
                throw new PermissionException(aItem, "Pro uživatele '" + aUserName + "' není nastaveno právo" + lPermissionInfo + " na položku.");
            }
        }

        /// <summary>
        /// Ověří, zda má uživatel nastaveno požadované právo vůči zadané položce skupiny údajů.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Skupina údajů.</param>
        /// <param name="aItemName">Položky skupiny údajů.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void Check(string aUserName, string aItemGroup, string aItemName, PermissionType aPermissionType)
        {
            string lPermissionInfo = string.Empty;

            if (aPermissionType == PermissionType.SELECT)
                lPermissionInfo = " čtení";

            if (aPermissionType == PermissionType.INSERT || aPermissionType == PermissionType.UPDATE)
                lPermissionInfo = " zápisu";

            if (_IsPermission(aUserName, aItemGroup, aItemName, aPermissionType) == false)
            {
                throw new PermissionException(aItemGroup, aItemName, "Pro uživatele '" + aUserName + "' není nastaveno právo" + lPermissionInfo + " na položku.");
            }
        }

        /// <summary>
        /// Ověří, zda je uživatele definována skupina údajů pro požadovaný typ operace.
        /// </summary>
        /// <param name="aItemGroup">Skupina údajů.</param>
        /// <param name="aConnector">Konektor pro připojení.</param>
        /// <param name="aPermissionType">Typ požadavku na čtení (Select), nebo zápis.(Update, Insert, Delete)</param>
        public void CheckItemGroup(string aItemGroup, string aConnector, PermissionType aPermissionType)
        {
            const string DbSloupec = "skupina_udaju";
            // Here DELETE keeps its own letter "D", unlike the group check in Check.
            string lSqlTyp_prava = aPermissionType.ToString().Substring(0, 1).ToUpper();

            // ověřit existenci skupiny údajů a práv pro tuto skupinu
            string lSqlSkupinaUdaju = "SELECT COUNT(*) FROM " + "webapi_items WHERE " + DbSloupec + " = '" + aItemGroup?.Replace("'", "''") + @"' AND typ_prava LIKE '%" + lSqlTyp_prava + "%'";

            // The connector's item groups restrict the count for CyviLor or whenever a connector
            // is given.
            if (_APIType == APIType.CyviLor || (String.IsNullOrEmpty(aConnector) == false))
            {
                Connectors lConnectors = new Connectors();
                List<object> lConnectorItems = lConnectors.GetItemGroups(aConnector).ToList<object>();

                lSqlSkupinaUdaju += " AND " + SqlPrikaz.GetINclause(DbSloupec, lConnectorItems);
            }

            if (SqlPrikaz.ExecuteScalarInt16(lSqlSkupinaUdaju, 0) == 0)
            {
                throw new PermissionException(aItemGroup, "Operace '" + aPermissionType.ToString() + "' není přístupná.");
            }
        }


        /// <summary>
        /// Vrací všechny přiřazené položky pro konkrétní skupinu údajů a jméno uživatele.
        /// </summary>
        /// <param name="aUserName">Uživatelské jméno</param>
        /// <param name="aItemGroup">Anglická skupina údajů</param>
        /// <returns>Všechny přiřazené položky pro skupinu údajů konkrétním uživetelem. Jsou to položky pro přístup do databáze</returns>
        public List<string> GetAllowedItemsToRead(string aUserName, string aItemGroup)
        {
            List<string> lAllowedItems = new List<string>();

            // For CyviLor only items the user may select are returned; other API types get every
            // item of the group without a user check.
            using (IDataReader lReader = SqlPrikaz.ExecuteReader("SELECT polozka FROM webapi_items WHERE skupina_udaju ='" + aItemGroup?.Replace("'", "''") + "'"))
            {
                while (lReader.Read())
                {
                    string lItemName = GetNullOrData.GetString(lReader, "polozka");
                    
                    if (_APIType == APIType.CyviLor)
                    {
                        if (_IsPermission(aUserName, aItemGroup, lItemName, PermissionType.SELECT))
                            lAllowedItems.Add(lItemName);
                    }
                    else
                    {
                        lAllowedItems.Add(lItemName);
                    }
                }
            }

            return lAllowedItems;
        }

        private void _GetPermission(string aUserName)
        {
            // One query loads every item the user has a row for; values are lower-cased so lookups
            // ignore case.
            string S = "SELECT i.skupina_udaju, i.polozka, i.db_t, i.db_c, i.typ_prava, p.typ_prava opravneni_uzivatele FROM webapi_items i, webapi_permissions p WHERE i.id = p.id_polozky AND p.uzivatel = '" + aUserName.Trim().Replace("'", "''") + "'";

            IDataReader R = null;

            try
            {
                R = SqlPrikaz.ExecuteReader(S);

                while (R.Read())
                {
                    string lSkupinaUdaju = GetNullOrData.GetString(R, "skupina_udaju")?.ToLower();
                    string lPolozka = GetNullOrData.GetString(R, "polozka")?.ToLower();
                    string lDbT = GetNullOrData.GetString(R, "db_t")?.ToLower();
                    string lDbC = GetNullOrData.GetString(R, "db_c")?.ToLower();
                    string lTypPrava = GetNullOrData.GetString(R, "typ_prava")?.ToLower();
                    string lOpravneniUzivatele = GetNullOrData.GetString(R, "opravneni_uzivatele")?.ToLower();

                    // Rows without group, item or user right are skipped, so such items stay
                    // absent and are denied.
                    if (!string.IsNullOrEmpty(lSkupinaUdaju) && !string.IsNullOrEmpty(lPolozka))
                    {
                        Tuple<string, string> lKey = Tuple.Create(lSkupinaUdaju, lPolozka);

                        if (!string.IsNullOrEmpty(lOpravneniUzivatele))
                        {
                            if (!string.IsNullOrEmpty(lTypPrava))
                            {
                                // A '-' in the item's typ_prava masks the user's right at that
                                // position, e.g. user "siud" with item "s-u-" gives "s-u-",
                                // keeping select and update. A '-' beyond the end of the user's
                                // right throws ArgumentOutOfRangeException.
                                StringBuilder r = new StringBuilder(lOpravneniUzivatele);
                                for (int i = 0; i < lTypPrava.Length; i++)
                                {
                                    if (lTypPrava[i] == '-')
                                    {
                                        r[i] = '-';
                                    }
                                }
                                lOpravneniUzivatele = r.ToString();
                            }

                            // The first row per group and item wins; later duplicates are ignored.
                            if (!_cachePermissionType.ContainsKey(lKey))
                            {
                                _cachePermissionType.Add(lKey, lOpravneniUzivatele);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed even when reading throws.
                if (R != null)
                {
                    if (!R.IsClosed)
                        R.Close();
                    R.Dispose();
                }
            }
        }
        private bool _IsPermission(string aUserName, string aItemGroup, string aItem, PermissionType aPermissionType)
        {
            string lPermissionTypes = null;

            aItemGroup = aItemGroup?.ToLower();
            aItem = aItem?.ToLower();

            // An empty cache is loaded first; if the user has no rows it stays empty and is
            // queried again on every check.
            if (_cachePermissionType.Count == 0)
                _GetPermission(aUserName);

            // A group and item missing from the cache means no right.
            if (!_cachePermissionType.TryGetValue(Tuple.Create(aItemGroup, aItem), out lPermissionTypes))
            {
                return false;
            }

            lPermissionTypes = lPermissionTypes?.Replace("----", "");

            // The right letter is the lower-case first letter of the operation name, e.g. UPDATE
            // looks for "u"; DELETE looks for "d".
            string lPermission = aPermissionType.ToString().Substring(0, 1).ToLower();
            if (lPermissionTypes.IndexOf(lPermission) >= 0)
                return true;

            return false;
        }
    }
}
