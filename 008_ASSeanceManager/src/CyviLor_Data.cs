/*
 * Static helpers that build SQL text for the webapi_items, webapi_permissions, webapi_users and
 * webapi_items-based group lists and run it through SqlPrikaz. GetItemsPermission merges licence
 * flags read from a new CyviLor instance with the permission letters stored per item into a
 * DataTable that has one row per item. The GetItemGroups overloads choose which item groups are
 * offered. InitData seeds missing groups through the private _WebapiItemsInsert helpers, whose
 * INSERT templates keep a {0} placeholder that InsertWithSerial fills together with the table name
 * and the id column. SqlText doubles apostrophes so that user and group names can sit inside
 * quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.AS.WCF;
using System.Windows.Forms;
using AlriDor.PriveNor;
using System.Linq;

namespace ASSeanceManager
{
    public class CyviLor_Data
    {
        /// <summary>
        /// Vrací tabulku s položkami které daný uživatel může nějak editovat.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetItemsPermission(string aUser, string aItemGroup)
        {
            //získat konektor
            string lConnector = new Connectors().GetConnector(aUser);
            // The licence flags come from this instance, so the same user can get different
            // results under a different licence.
            CyviLor request = new CyviLor();

            //priznaky: S (SELECT) - lze cist, U (UPDATE) - lze zapisovat
            bool lReadAllowed = request.IsWebAPIFree || request.IsWebAPIReader || request.IsWebAPIWriter || request.IsConnector;
            // Because && binds tighter than ||, writing is allowed for a writer licence, or for a
            // connector licence only when the user has a non-empty connector; IsConnector true
            // with an empty connector gives false.
            bool lWriteAllowed = request.IsWebAPIWriter || request.IsConnector && !string.IsNullOrEmpty(lConnector);

            // Allowed columns hold what licence and item definition permit, Permission columns
            // hold what is stored for the user, and PermissionSet keeps the raw stored letters.
            DataTable result = new DataTable("ItemsPermission");
            result.Columns.Add(new DataColumn("Id", typeof(int)));
            result.Columns.Add(new DataColumn("Item", typeof(string)));
            result.Columns.Add(new DataColumn("ReadAllowed", typeof(bool))); //co má povoleno systémem
            result.Columns.Add(new DataColumn("WriteAllowed", typeof(bool)));
            result.Columns.Add(new DataColumn("ReadPermission", typeof(bool))); //co uživatel nastaví
            result.Columns.Add(new DataColumn("WritePermission", typeof(bool)));
            result.Columns.Add(new DataColumn("PermissionSet", typeof(string)));

            // Without read rights the caller still gets the full column schema, just with no rows.
            if (!lReadAllowed)
            {
                return result;
            }

            // The LEFT OUTER JOINs keep every item of the group even when the user has no
            // permission row, in which case opravneni_nastaveno is null; ORDER BY 3 sorts by
            // polozka.
            string sSql = "SELECT i.id, i.skupina_udaju, i.polozka, i.typ_prava AS opravneni_povoleno, p.typ_prava AS opravneni_nastaveno, u.uzivatel " +
                "FROM webapi_items i " +
                "LEFT OUTER JOIN webapi_permissions p ON (p.id_polozky = i.id AND p.uzivatel = '" + SqlText(aUser) + "') " +
                "LEFT OUTER JOIN webapi_users u ON u.uzivatel = p.uzivatel " +
                "WHERE i.skupina_udaju = '" + SqlText(aItemGroup) + "' " +
                "ORDER BY 3";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sSql))
            {
                while (reader.Read())
                {
                    int id = (int)GetNullOrData.GetInt32(reader, "id");
                    string polozka = GetNullOrData.GetString(reader, "polozka");
                    string opravneni_povoleno = GetNullOrData.GetString(reader, "opravneni_povoleno");
                    string opravneni_nastaveno = GetNullOrData.GetString(reader, "opravneni_nastaveno");

                    DataRow dr = result.NewRow();
                    dr["Id"] = id;
                    dr["Item"] = polozka;
                    // Permission strings are tested for the letters S and U, and a null string
                    // counts as false; e.g. item letters 'S---' with lReadAllowed true give
                    // ReadAllowed true and WriteAllowed false.
                    dr["ReadAllowed"] = (opravneni_povoleno?.Contains("S") ?? false) & lReadAllowed;
                    dr["WriteAllowed"] = (opravneni_povoleno?.Contains("U") ?? false) & lWriteAllowed;
                    dr["ReadPermission"] = opravneni_nastaveno?.Contains("S") ?? false;
                    dr["WritePermission"] = opravneni_nastaveno?.Contains("U") ?? false;
                    dr["PermissionSet"] = opravneni_nastaveno;
                    result.Rows.Add(dr);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every uzivatel in webapi_users, in whatever order the database yields.
        /// </summary>
        public static List<string> GetUsers()
        {
            return SqlPrikaz.ExecuteScalarList<string>("select uzivatel from webapi_users", null);
        }

        /// <summary>
        /// Vrátí množinu skupin údajů.
        /// </summary>
        public static List<string> GetItemGroups()
        {
            CyviLor request = new CyviLor();
            // With only the free flag set, the fixed single group KmenoveUdaje is returned without
            // querying the database.
            if ((request.IsWebAPIFree) && (!request.IsWebAPIReader) && (!request.IsWebAPIWriter))
            {
                return new List<string>() { "KmenoveUdaje" };
            }
            else
            {
                // Groups whose typ_prava is null or '----' are left out; the result is sorted by
                // name.
                return SqlPrikaz.ExecuteScalarList<string>("SELECT DISTINCT skupina_udaju FROM webapi_items WHERE typ_prava IS NOT NULL AND typ_prava != '----' ORDER BY 1", null);
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this one also requires the connector flag to be off
        /// before falling back to KmenoveUdaje, and otherwise limits the groups to those that the
        /// user's connector lists.
        /// </summary>
        public static List<string> GetItemGroups(string aUserName)
        {
            List<string> lOutputResult = new List<string>();
            CyviLor request = new CyviLor();
            if ((request.IsWebAPIFree) && (!request.IsWebAPIReader) && (!request.IsWebAPIWriter) && (!request.IsConnector))
            {
                return new List<string>() { "KmenoveUdaje" };
            }

            try
            {
                //získat konektor
                Connectors lConnectors = new Connectors();
                string lConnector = lConnectors.GetConnector(aUserName);

                // If the connector lists no groups, no query runs and the empty list is returned.
                List<string> lConnectorItemGroups = lConnectors.GetItemGroups(lConnector);

                //načíst skupinu údajů

                if (lConnectorItemGroups.Count > 0)
                {
                    string sqlQuery = "SELECT DISTINCT skupina_udaju FROM webapi_items WHERE typ_prava IS NOT NULL AND typ_prava != '----'";
                    // GetINclause takes a list of objects, so the strings are cast before the IN
                    // clause is built.
                    List<object> lombres = lConnectorItemGroups.Cast<object>().ToList();

                    lOutputResult = SqlPrikaz.ExecuteScalarList<string>(sqlQuery + " AND " + SqlPrikaz.GetINclause("skupina_udaju", lombres) + " ORDER BY 1", null);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box, and the list returned is still the
                // initial empty one unless the query had already finished.
                MessageBox.Show(ex.Message, "Chyba při načítání skupiny údajů");
            }

            return lOutputResult;
        }

        /// <summary>
        /// The result depends only on whether the count query throws, not on the count, so an empty
        /// table still gives true.
        /// </summary>
        public static bool ExistWebapiItems()
        {
            bool lOk = false;
            try
            {
                var res = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(id) FROM webapi_items");
                lOk = true;
            }
            catch (Exception)
            {
            }

            return lOk;
        }

        /// <summary>
        /// Zkontroluje a vytvoří pevný dataset - obsah webapi_items odvozen od scriptu.
        /// </summary>
        public static void InitData()
        {
            try
            {
                // The existing groups are read once. A group is seeded only when it is entirely
                // absent, so a group that already has some rows is never topped up.
                var lItemGroupList = SqlPrikaz.ExecuteScalarList<string>("SELECT DISTINCT skupina_udaju FROM webapi_items", string.Empty);

                if (!lItemGroupList.Contains("iTutor_Person"))
                {
                    // These literal statements match the shape built by _GetWebapiItemsInsert;
                    // Title, Phone and Email carry 'A' in the null-flag column and the rest carry
                    // 'N'.
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Id', 'iTutor_Person', 'Id', 'N', 'S---', 'CHAR(50)', 'A')", "webapi_items", "id");
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Title', 'iTutor_Person', 'Title', 'A', 'S---', 'CHAR(25)', 'A')", "webapi_items", "id");
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Surname', 'iTutor_Person', 'Surname', 'N', 'S---', 'CHAR(40)', 'A')", "webapi_items", "id");
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Name', 'iTutor_Person', 'Name', 'N', 'S---', 'CHAR(40)', 'A')", "webapi_items", "id");
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Phone', 'iTutor_Person', 'Phone', 'A', 'S---', 'CHAR(50)', 'A')", "webapi_items", "id");
                    SqlPrikaz.InsertWithSerial("INSERT INTO webapi_items VALUES ({0}, 'iTutor_Person', 'Email', 'iTutor_Person', 'Email', 'A', 'S---', 'CHAR(50)', 'A')", "webapi_items", "id");
                }
                if (!lItemGroupList.Contains("iTutor_PersonTo"))
                {
                    // Each call passes false for the null flag, which writes 'N', and reuses the
                    // group and item as table and column.
                    _WebapiItemsInsert("iTutor_PersonTo", "UserId", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_PersonTo", "GroupId", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_PersonTo", "Type", false, "CHAR(50)", "S---");
                }
                if (!lItemGroupList.Contains("iTutor_ManagerTo"))
                {
                    _WebapiItemsInsert("iTutor_ManagerTo", "UserId", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_ManagerTo", "GroupId", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_ManagerTo", "Type", false, "CHAR(50)", "S---");
                }

                if (!lItemGroupList.Contains("iTutor_OrgStru"))
                {
                    _WebapiItemsInsert("iTutor_OrgStru", "Type", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_OrgStru", "Id", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_OrgStru", "Name", false, "CHAR(250)", "S---");
                    _WebapiItemsInsert("iTutor_OrgStru", "ParentId", false, "CHAR(50)", "S---");
                    _WebapiItemsInsert("iTutor_OrgStru", "ParentType", false, "CHAR(50)", "S---");
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown; rows inserted before the failing statement are not
                // removed here.
                MessageBox.Show(ex.Message, "Chyba");
            }
        }

        /// <summary>
        /// Zdvojí apostrofy, aby hodnota mohla být vložena do textového literálu SQL.
        /// </summary>
        internal static string SqlText(string aValue)
        {
            // Null input returns null; e.g. O'Neil becomes O''Neil.
            return aValue?.Replace("'", "''");
        }

        /// <summary>
        /// Values go in this column order: id placeholder, group, item, table, column, null flag,
        /// permission, type, pseudo flag. Booleans become 'A' or 'N', and this variant always
        /// writes 'A' as the pseudo flag.
        /// </summary>
        private static string _GetWebapiItemsInsert(string aItemGroup, string aItem, bool aDbNull, string aDbType, string aPermission)
        {
            string lDbNull = aDbNull ? "A" : "N";
            return "INSERT INTO webapi_items VALUES ({0}, '" + aItemGroup + "', '" + aItem + "', '" + aItemGroup + "', '" + aItem + "', '" + lDbNull + "', '" + aPermission + "', '" + aDbType + "', 'A')";
        }

        /// <summary>
        /// Same column order as the shorter overload, but with an explicit table, column and pseudo
        /// flag.
        /// </summary>
        private static string _GetWebapiItemsInsert(string aItemGroup, string aItem, string aTable, string aColumn, bool aDbNull, string aDbType, string aPermission, bool aPseudo)
        {
            string lDbNull = aDbNull ? "A" : "N";
            string lPseudo = aPseudo ? "A" : "N";
            return "INSERT INTO webapi_items VALUES ({0}, '" + aItemGroup + "', '" + aItem + "', '" + aTable + "', '" + aColumn + "', '" + lDbNull + "', '" + aPermission + "', '" + aDbType + "', '" + lPseudo + "')";
        }

        private static void _WebapiItemsInsert(string aItemGroup, string aItem, bool aDbNull, string aDbType, string aPermission)
        {
            // The value returned by InsertWithSerial is discarded.
            _ = SqlPrikaz.InsertWithSerial(_GetWebapiItemsInsert(aItemGroup, aItem, aDbNull, aDbType, aPermission), "webapi_items", "id");
        }

        private static void _WebapiItemsInsert(string aItemGroup, string aItem, string aTable, string aColumn, bool aDbNull, string aDbType, string aPermission, bool aPseudo)
        {
            _ = SqlPrikaz.InsertWithSerial(_GetWebapiItemsInsert(aItemGroup, aItem, aTable, aColumn, aDbNull, aDbType, aPermission, aPseudo), "webapi_items", "id");
        }
    }
}
