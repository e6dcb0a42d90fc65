/*
 * Reads projects from cis_projekty, both as a date-filtered selection list and as single-value
 * lookups by id or cislo. Select builds one SQL string with a @dat parameter and optional
 * employee-based restrictions, then copies the reader rows after a leading blank row. Each of the
 * other methods runs one query. Lookups with no match fall back to empty strings or null, while
 * Vedouci throws instead.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Ciselniky
{
    [DataObject]
    public class CisProjekty
    {
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Select(DateTime datum)
        {
            // An employee number of zero skips the company and centre restrictions in the overload
            // below.
            return Select(datum, 0.0m);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Select(DateTime datum, decimal os_cislo)
        {
            // The first row has a DBNull id and empty strings, so the list always starts with an
            // empty choice.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(Int32));
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            DataRow dr = dt.NewRow();
            dr["id"] = DBNull.Value;
            dr["cislo"] = "";
            dr["nazev"] = "";
            dr["cely_nazev"] = "";
            dt.Rows.Add(dr);

            // A project is valid on datum when plati_od is on or before it and plati_do is missing
            // or on or after it. Both comparisons use the same @dat.
            string sqlSelect = "select id, cislo, nazev from cis_projekty where plati_od<=@dat and (plati_do is null or plati_do>=@dat)";
            if (os_cislo != 0m)
            {
                // From here on, only projects with no prac_str, or with a prac_str belonging to
                // the employee's company through stred.id_podniku, remain.
                int id_podniku = AlriDor.Funkce.Pracovnik.IdPodniku(os_cislo);
                sqlSelect += " and (prac_str is NULL OR prac_str in (select str from stred where id_podniku=" + id_podniku.ToString() + "))";
                // For one customer code the list is further narrowed by adm_stred and faze.
                if (Zakaznik.IsCurrent("DORVELIA_GROUP"))
                {
                    sqlSelect += " and (adm_stred is NULL";
                    string kmenovyStred = AlriDor.Funkce.Pracovnik.KmenStr(os_cislo);
                    if (kmenovyStred != null)
                    {
                        // do SqlSelect pridam i typ strediska
                        if (kmenovyStred.Length > 2) kmenovyStred = kmenovyStred.Substring(0, 2);
                        // Example: home centre "12345" is cut to "12", so adm_stred starting with
                        // "12" or equal to "12" passes, along with a null adm_stred. When KmenStr
                        // returns null, only a null adm_stred passes.
                        sqlSelect += " or (adm_stred LIKE " + SqlPrikaz.ValueToString(kmenovyStred + "%") + " or adm_stred=" + SqlPrikaz.ValueToString(kmenovyStred) + ")";
                    }
                    // The closing parenthesis pairs with "(adm_stred is NULL" opened above.
                    // Projects whose faze is 'd' are excluded.
                    sqlSelect += ") and (faze is null or faze<>'d')";
                }
            }
            sqlSelect += " ORDER BY nazev";

            if (sqlSelect.Length > 0)
            {
                // The string returned by AddInParametr replaces sqlSelect and is what
                // ExecuteReader runs.
                sqlSelect = SqlPrikaz.AddInParametr(sqlSelect, "dat", DbType.DateTime, datum);
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlSelect))
                {
                    while (rdr.Read())
                    {
                        dr = dt.NewRow();
                        dr["id"] = GetNullOrData.GetDbInt32(rdr, 0);
                        dr["cislo"] = GetNullOrData.GetString(rdr, 1, true);
                        dr["nazev"] = GetNullOrData.GetString(rdr, 2, true);
                        // The label joins cislo and nazev with " - ", for example "P1 - Name".
                        dr["cely_nazev"] = dr["cislo"].ToString() + " - " + dr["nazev"]?.ToString();
                        dt.Rows.Add(dr);
                    }
                    rdr.Close();
                }
            }
            return dt;
        }

        public static string Nazev(int id)
        {
            string sqlSelect = SqlPrikaz.AddInParametr("SELECT nazev FROM cis_projekty where id = @id", "id", DbType.Int32, id);
            // The two Nazev overloads differ in their second argument: this one passes "", and the
            // cislo overload passes cislo itself.
            return SqlPrikaz.ExecuteScalarString(sqlSelect, "", true);
        }

        public static string Nazev(string cislo)
        {
            string sqlSelect = SqlPrikaz.AddInParametr("SELECT nazev FROM cis_projekty where cislo = @cislo", "cislo", DbType.String, cislo);
            return SqlPrikaz.ExecuteScalarString(sqlSelect, cislo, true);
        }
        
        public static string CelyNazev(int id)
        {
            string sqlSelect = SqlPrikaz.AddInParametr("SELECT cislo,nazev FROM cis_projekty where id = @id", "id", DbType.Int32, id);
            string cislo = string.Empty;
            string nazev = string.Empty;
            ParametryPrikazu prms = new ParametryPrikazu() { new VelmeZo("id", DbType.Int32, id) };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlSelect, ref prms))
            {
                if (rdr.Read())
                {
                    cislo = GetNullOrData.GetString(rdr, 0).Trim();
                    nazev = GetNullOrData.GetString(rdr, 1).Trim();
                }
            }

            // The parts are joined with "-" and no spaces, unlike the " - " used in Select. With
            // no row both parts stay empty and the result is "-".
            return cislo + "-" + nazev;
        }

        public static string CelyNazev(string cislo)
        {
            // cislo is trimmed before the query, so the returned prefix is the trimmed value even
            // when no project matches: " P1 " with no row gives "P1-".
            cislo = cislo.SafeTrim();

            string sqlSelect = "SELECT nazev FROM cis_projekty where cislo = @cislo";
            
            string nazev = string.Empty;
            ParametryPrikazu prms = new ParametryPrikazu() { new VelmeZo("cislo", DbType.String, cislo) };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlSelect, ref prms))
            {
                if (rdr.Read()) nazev = GetNullOrData.GetString(rdr, 0).Trim();
            }

            return cislo + "-" + nazev;
        }

        public static string Cislo(int id_proj)
        {
            return SqlPrikaz.ExecuteScalarString("SELECT cislo FROM cis_projekty where id = " + SqlPrikaz.ValueToString(id_proj));
        }

        public static bool Exists(string cislo)
        {
            // Counts rows with this cislo regardless of their validity dates. Any count above zero
            // means the project exists.
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from cis_projekty where cislo=" + SqlPrikaz.ValueToString(cislo), 0) > 0;
        }

        public static bool Exists(int id_proj)
        {
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from cis_projekty where id=" + SqlPrikaz.ValueToString(id_proj), 0) > 0;
        }

        public static string StrediskoProProjekt(string cislo)
        {
            string sqlSelect = SqlPrikaz.AddInParametr("SELECT prac_str FROM cis_projekty where cislo = @cislo", "cislo", DbType.String, cislo);
            return SqlPrikaz.ExecuteScalarString(sqlSelect, "", true);
        }

        public static int? GetId(string cislo, DateTime obdobi)
        {
            int? result = null;
            if (string.IsNullOrEmpty(cislo)) return result;

            // The search range runs from PrvniDen of obdobi to its PosledniDen. A project
            // qualifies when plati_od is not after the end and plati_do is not before the start or
            // is null, meaning the two ranges overlap.
            obdobi = obdobi.PrvniDen();
            DateTime obdobi_do = obdobi.PosledniDen();

            string sqlSelect = "select id from cis_projekty where cislo=@cislo and plati_od<=@dat_do and (plati_do>=@dat_od or plati_do is null)";
            ParametryPrikazu prm = new ParametryPrikazu()
            {
                new VelmeZo("cislo", DbType.String, cislo),
                new VelmeZo("dat_od", DbType.DateTime, obdobi),
                new VelmeZo("dat_do", DbType.DateTime, obdobi_do)
            };
            object ret = SqlPrikaz.ExecuteScalar(sqlSelect, prm);
            // Both a missing result and DBNull map to null, the same as an empty cislo.
            if (ret == null || ret == DBNull.Value) return result;
            else return Convert.ToInt32(ret);
        }

        public static void CisloNazev(int id, out string cislo, out string nazev)
        {
            // Both outputs start empty and stay empty when no row has this id.
            cislo = string.Empty;
            nazev = string.Empty;


            string sqlSelect = "select cislo, nazev from cis_projekty where id=@id";
            ParametryPrikazu prms = new ParametryPrikazu() { new VelmeZo("id", DbType.Int32, id) };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlSelect, prms))
            {
                if (rdr.Read())
                {
                    cislo = GetNullOrData.GetString(rdr, 0, "").Trim();
                    nazev = GetNullOrData.GetString(rdr, 1, "").Trim();
                }
            }
        }

        /// <summary>
        /// Vrátí os. číslo vedoucího projektu. Pokud není nastaven, vyvolá se výjimka
        /// </summary>
        /// <param name="cislo"></param>
        /// <param name="ad_od"></param>
        /// <param name="ad_do"></param>
        /// <returns></returns>
        public static string Vedouci(string cislo,DateTime ad_od, DateTime ad_do)
        {
            ParametryPrikazu prm = new ParametryPrikazu() { new VelmeZoString("cislo", cislo) };
            // A project counts when its validity overlaps ad_od to ad_do, with a null bound
            // treated as open. The value is trimmed before the checks, so whitespace alone counts
            // as missing and throws.
            string vedouci = SqlPrikaz.ExecuteScalar<string>("select vedouci from cis_projekty where cislo=@cislo" +
                " and (plati_od<=" + SqlPrikaz.DateTimeToString(ad_do) + " or plati_od is null)" +
                " and (plati_do>=" + SqlPrikaz.DateTimeToString(ad_od) + " or plati_do is null)", ref prm).SafeTrim();
            if (string.IsNullOrEmpty(vedouci))
            {
                throw new Exception("U projektu " + cislo + ", není uveden vedoucí projektu. Nelze pokračovat");
            }
            // For one customer code the value must be longer than two characters, so a value such
            // as "12" throws.
            if (Zakaznik.IsCurrent("PRINEZO_GROUP") && vedouci.Length <= 2)
            {
                throw new Exception("U projektu " + cislo + ", je uveden vedoucí projektu, ale délka hodnoty je menší nebo rovna 2, což je příliš krátká délka. Nemůže obsahovat zároveň os. číslo a číslo poměru");
            }
            return vedouci;
        }
    }
}
