/*
 * Supplies job lists and single-job lookups, with the table and column names chosen per customer
 * by ZdrojProZakaznika: cis_zakazky, or vyr_zakazky in one of two column layouts. Select and
 * Retrieve build three-column tables of number, name and "number - name" for jobs valid on a date.
 * Select also adds a blank row and moves favourite, implicit and overhead jobs to the top.
 * CelyNazev, CelyNazev2 and Exists resolve one number. The two invest methods limit cis_zakazky to
 * the worker's cost centre, and RezijniZakazka reads a worker's overhead job from the employment
 * record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.ZakSpec;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// These attributes mark the class and Select for design-time data source binding, such as an
    /// ObjectDataSource.
    /// </summary>
    [System.ComponentModel.DataObject(true)]
    public class CisZakazky
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Select(DateTime datum, string typ)
        {
            var dtr = new DataTable();
            dtr.Columns.Add("cis_zakazky", typeof(string));
            dtr.Columns.Add("nazev", typeof(string));
            dtr.Columns.Add("cely_nazev", typeof(string));
            // The blank row starts as row 0 so a bound list can offer an empty choice. Promoted
            // rows are later inserted at index 0, ahead of it.
            var dtr_row = dtr.NewRow();
            dtr_row["cis_zakazky"] = "";
            dtr_row["nazev"] = "";
            dtr_row["cely_nazev"] = "";
            dtr.Rows.Add(dtr_row);
            // sRez is filled only for typ "T" under the Jalralix source. It is still compared with
            // every code read below to decide promotion.
            string sRez = string.Empty;
            string sql = "";
            // The query depends on the customer's source. NESPECIFIKOVANO leaves sql empty, so no
            // query runs and only the blank row is returned.
            if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_BONATRA)
            {
                sql = "select cis_zakazky,nazev from vyr_zakazky where plati_od<=@dat and (plati_do is null or plati_do>=@dat)";
                sql += " order by cis_zakazky";
            }
            else
                if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_JALRALIX)
                {
                    // This layout reads projekt and nazev_p and, unlike the other vyr_zakazky
                    // branch, also accepts a null plati_od.
                    sql = "select projekt,nazev_p from vyr_zakazky where (plati_od is null or plati_od<=@dat) and (plati_do is null or plati_do>=@dat)";
                    if (string.IsNullOrEmpty(typ) == false)
                    {
                        // typ is matched case-insensitively. For "Z", LIKE's _ matches exactly one
                        // character, so 'R____0__' keeps 8-character trimmed codes that start with
                        // R and have 0 in sixth place. Any typ other than "Z" or "T" adds no
                        // filter.
                        if (typ.ToUpper().Equals("Z"))
                        {
                            sql += " and (rtrim(projekt) like 'R____0__' or rtrim(projekt) like '1____D__' or rtrim(projekt) like '1____E__' or rtrim(projekt) like '1____H__')";
                        }
                        if (typ.ToUpper().Equals("T"))
                        {
                            // For "T", passing nulls resolves the overhead job of the current or
                            // represented person. That job is kept, plus codes whose positions 6
                            // to 8 are H99.
                            sRez = RezijniZakazka(null, null);
                            sql += " and (rtrim(projekt)=" + SqlPrikaz.ValueToString(sRez) + " or rtrim(projekt) like '_____H99')";
                        }

                    }
                    sql += " order by projekt";
                }
                else
                    if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.CIS_ZAKAZKY)
                    {
                        sql = "select cislo,nazev from cis_zakazky where (dat_od<=@dat or dat_od is null) and (dat_do is null or dat_do>=@dat)";
                        sql += " order by cislo";
                    }

            if (sql.Length > 0)
            {
                // Both values stay empty unless the source is Jalralix.
                string sImpProj = string.Empty;

                var aRetVal = new List<string>();
                if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_JALRALIX)
                {
                    sImpProj = AlriDor.ZakSpec.Vyr_zakazky.ImplicitniProjekt();
                    // A null implicit project becomes empty so that Equals can be called on it in
                    // the loop.
                    if (sImpProj == null)
                    {
                        sImpProj = string.Empty;
                    }
                    aRetVal = AlriDor.ZakSpec.Vyr_zakazky.OblibeneProjekty();
                }

                // @dat is bound to datum and appears twice in each query, for the start and end of
                // validity.
                sql = SqlPrikaz.AddInParametr(sql, "dat", DbType.DateTime, datum);

                using (IDataReader dtrData = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dtrData.Read())
                    {
                        dtr_row = dtr.NewRow();
                        var comingStr = GetNullOrData.GetString(dtrData, 0, true);
                        dtr_row["cis_zakazky"] = comingStr;
                        dtr_row["nazev"] = GetNullOrData.GetString(dtrData, 1, true);
                        // For example, "123" and "Oprava" give "123 - Oprava".
                        dtr_row["cely_nazev"] = dtr_row["cis_zakazky"] + " - " + dtr_row["nazev"];

                        // Matching rows are inserted at index 0 and the rest are appended. If
                        // favourites A and then B are read, the order becomes B, A, blank row,
                        // then the rest in query order, so promoted rows appear in reverse read
                        // order.
                        if (aRetVal.Contains(comingStr) || sImpProj.Equals(comingStr) || sRez.Equals(comingStr))
                        {
                            dtr.Rows.InsertAt(dtr_row, 0);
                        }
                        else
                        {
                            dtr.Rows.Add(dtr_row);
                        }
                    }
                    dtrData.Close();
                }
            }
            return dtr;
        }

        /// <summary>
        /// Always reads cis_zakazky, whatever the customer's source. It adds no blank row, promotes
        /// nothing and binds the date as DbType.Date.
        /// </summary>
        public static DataTable Retrieve(DateTime datum)
        {
            DataTable dtr = new DataTable();
            dtr.Columns.Add(new DataColumn("cis_zakazky", typeof(System.String)));
            dtr.Columns.Add(new DataColumn("nazev", typeof(System.String)));
            dtr.Columns.Add(new DataColumn("cely_nazev", typeof(System.String)));

            string sSQL = "select cislo,nazev from cis_zakazky where (dat_od<=@dat or dat_od is null) and (dat_do is null or dat_do>=@dat)";
            sSQL += " order by cislo";
            var compars = new AlriDor.Data.ParametryPrikazu
            {
                new AlriDor.Data.VelmeZo("dat",DbType.Date,datum)
            };
            using (IDataReader dtrData = SqlPrikaz.ExecuteReader(sSQL, compars))
            {
                while (dtrData.Read())
                {
                    DataRow drw = dtr.Rows.Add();
                    var comingStr = GetNullOrData.GetString(dtrData, 0, true);
                    drw[0] = comingStr;
                    drw[1] = GetNullOrData.GetString(dtrData, 1, true);
                    drw[2] = drw[0] + " - " + drw[1];
                }
            }

            return dtr;

        }


        /// <summary>
        /// Returns the number, a space and the trimmed name from the table of the current source.
        /// When no name is found, or the source is unspecified, only the number is returned.
        /// </summary>
        public static string CelyNazev(string c_pole1, DateTime dateTime)
        {
            if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.CIS_ZAKAZKY)
            {
                var compars = new AlriDor.Data.ParametryPrikazu
                {
                    new AlriDor.Data.VelmeZo("cis_zakazky", DbType.String, c_pole1)
                };
                string sRet = SqlPrikaz.ExecuteScalar<string>("select nazev from cis_zakazky where cislo=@cis_zakazky", ref compars).SafeTrim();
                if (string.IsNullOrEmpty(sRet))
                {
                    return c_pole1;
                }
                else
                {
                    return c_pole1 + " " + sRet;
                }

            }
            else
                if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_JALRALIX)
            {
                var compars = new AlriDor.Data.ParametryPrikazu
                {
                    new AlriDor.Data.VelmeZo("cis_zakazky", DbType.String, c_pole1)
                };
                string sRet = SqlPrikaz.ExecuteScalar<string>("select nazev_p from vyr_zakazky where projekt=@cis_zakazky", ref compars).SafeTrim();
                if (string.IsNullOrEmpty(sRet))
                {
                    return c_pole1;
                }
                else
                {
                    return c_pole1 + " " + sRet;
                }

            }
            else
                    if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_BONATRA)
            {
                var compars = new AlriDor.Data.ParametryPrikazu
                {
                    new AlriDor.Data.VelmeZo("cis_zakazky", DbType.String, c_pole1)
                };
                string sRet = SqlPrikaz.ExecuteScalar<string>("select nazev from vyr_zakazky where cis_zakazky=@cis_zakazky", ref compars).SafeTrim();
                if (string.IsNullOrEmpty(sRet))
                {
                    return c_pole1;
                }
                else
                {
                    return c_pole1 + " " + sRet;
                }

            }
            else
            {
                return c_pole1;
            }

        }

        /// <summary>
        /// Same result as the cis_zakazky branch of CelyNazev, but it queries cis_zakazky
        /// regardless of the customer's source.
        /// </summary>
        public static string CelyNazev2(string str, DateTime dateTime)
        {
            var compars = new AlriDor.Data.ParametryPrikazu
            {
                new AlriDor.Data.VelmeZo("cis_zakazky", DbType.String, str)
            };
            string sRet = SqlPrikaz.ExecuteScalar<string>("select nazev from cis_zakazky where cislo=@cis_zakazky", ref compars).SafeTrim();
            if (string.IsNullOrEmpty(sRet))
            {
                return str;
            }
            else
            {
                return str + " " + sRet;
            }

        }

        /// <summary>
        /// Both outputs start empty and stay empty when no row has this id. Found values are
        /// trimmed.
        /// </summary>
        public static void CisloNazev(int id, out string cislo, out string nazev)
        {
            cislo = "";
            nazev = "";
            var compars = new AlriDor.Data.ParametryPrikazu
            {
                new AlriDor.Data.VelmeZo("id",DbType.Int32,id)
            };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select cislo, nazev from cis_zakazky where id=@id", compars))
            {
                if (rdr.Read())
                {
                    cislo = GetNullOrData.GetString(rdr, 0, "").Trim();
                    nazev = GetNullOrData.GetString(rdr, 1, "").Trim();
                }
            }
        }


        /// <summary>
        /// max() yields one row even without a match, holding null. A non-empty trimmed result
        /// therefore means the number exists. An unspecified source returns false without a query.
        /// </summary>
        public static bool Exists(string cislo)
        {
            string sSql = "";
            if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.CIS_ZAKAZKY)
            {
                sSql = "select max(cislo) from cis_zakazky where cislo=@cislo";
            }
            else
            if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_BONATRA)
            {
                sSql = "select max(cis_zakazky) from vyr_zakazky where cis_zakazky=@cislo";
            }
            else
            if (ZdrojProZakaznika == ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_JALRALIX)
            {
                sSql = "select max(projekt) from vyr_zakazky where projekt=@cislo";
            }
            if (sSql.Length > 0)
            {
                var compars = new AlriDor.Data.ParametryPrikazu
                {
                    new AlriDor.Data.VelmeZo("cislo",DbType.String,cislo)
                };
                if (string.IsNullOrEmpty(SqlPrikaz.ExecuteScalar<string>(sSql, ref compars).SafeTrim()) == false)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Evaluated on every access. Customers are checked in this order, and the first match
        /// decides the source.
        /// </summary>
        public static ZDROJ_ZAKAZEK ZdrojProZakaznika
        {
            get
            {
                if (Zakaznik.IsCurrent("JALREBEX_GROUP") || Zakaznik.IsCurrent("NAVLACIL_GROUP") || Zakaznik.IsCurrent("PSG_CONSTRUCTION") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
                {
                    return ZDROJ_ZAKAZEK.CIS_ZAKAZKY;
                }
                else if (Zakaznik.IsCurrent("JALRALIX PRAHA"))
                {
                    return ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_JALRALIX;
                }
                else if (Zakaznik.IsCurrent("BONATRANS") || Zakaznik.IsCurrent("VALDERA"))
                {
                    return ZDROJ_ZAKAZEK.VYR_ZAKAZKY_ALA_BONATRA;
                }
                else
                {
                    return ZDROJ_ZAKAZEK.NESPECIFIKOVANO;
                }
            }
        }

        /// <summary>
        /// Pro zobrazení spec.zakázek před zaúčtováním práce pro invest.služby
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obd"></param>
        /// <returns></returns>
        public static DataTable ZakazkyProInvest(decimal os_cislo, short cislo_pom, DateTime obd)
        {
            // Resolves the worker's cost centre for this employment as of the first day of obd.
            string gstr = Prac_pom.Get_prac_str(os_cislo, cislo_pom, obd.PrvniDen());
            var comingData = new DataTable();
            comingData.Columns.Add("uloha", typeof(string));
            comingData.Columns.Add("nazev", typeof(string));
            comingData.Columns.Add("cely_nazev", typeof(string));

            AlriDor.Data.ParametryPrikazu compars = new AlriDor.Data.ParametryPrikazu();
            compars.Add(new AlriDor.Data.VelmeZo("str", DbType.String, gstr));

            // Because of the left outer join, a link with no matching job gives null number and
            // name. These become "", so cely_nazev is a single space. The parts are joined with a
            // space here, not " - " as in Select.
            using (var dataReader = SqlPrikaz.ExecuteReader("SELECT Z.cislo, Z.nazev FROM strediska_zakazky S left outer join cis_zakazky Z on S.id_zakazky=Z.id  WHERE(stred = @str) ", compars))
            {
                while (dataReader.Read())
                {
                    var row = comingData.Rows.Add();

                    row["uloha"] = GetNullOrData.GetString(dataReader, 0, "").Trim();
                    row["nazev"] = GetNullOrData.GetString(dataReader, 1, "").Trim();
                    row["cely_nazev"] = row["uloha"].ToString() + " " + row["nazev"].ToString();
                }
            }

            return comingData;
        }

        /// <summary>
        /// Pro otestování spec.zakázek před zaúčtováním práce pro invest.služby
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obd"></param>
        /// <returns></returns>
        public static bool TestZakazkyProInvest(decimal os_cislo, short cislo_pom, DateTime obd, string zakazka)
        {
            string gstr = Prac_pom.Get_prac_str(os_cislo, cislo_pom, obd.PrvniDen());

            AlriDor.Data.ParametryPrikazu compars = new AlriDor.Data.ParametryPrikazu();
            compars.Add(new AlriDor.Data.VelmeZo("str", DbType.String, gstr));
            compars.Add(new AlriDor.Data.VelmeZo("cislo", DbType.String, zakazka));

            // The condition on Z.cislo drops unmatched joined rows, so true means the job is
            // linked to the worker's cost centre.
            return SqlPrikaz.ExecuteScalar<int>("SELECT count(*) FROM strediska_zakazky S left outer join cis_zakazky Z on S.id_zakazky=Z.id  WHERE(stred = @str and Z.cislo=@cislo) ", 0, ref compars) > 0;
        }

        /// <summary>
        /// A null oscislo means the current or represented person. A null cislo_pom means the
        /// employment valid today, or else the one valid in the active period. If none is valid, an
        /// empty string is returned.
        /// </summary>
        public static string RezijniZakazka(Decimal? oscislo, Int16? cislo_pom)
        {
            string vyslStr = string.Empty;
            decimal oscis;
            short pomer;
            if (oscislo == null)
            {
                oscis = Globals.OsCisloNeboZastupovany;
            }
            else
            {
                oscis = oscislo.Value;
            }
            if (cislo_pom == null)
            {
                DateTime probdatum = DateTime.Today;
                if (Prac_pom.Platny_Pomer_Den(oscis, probdatum, out pomer) == false)
                {
                    probdatum = Globals.AktObdobi;
                    if (Prac_pom.Platny_Pomer(oscis, probdatum, out pomer) == false)
                    {
                        return vyslStr;
                    }
                }
            }
            else
            {
                pomer = cislo_pom.Value;
            }
            object[] retVal;
            // Reads only the rez_zakazka item. Null, DBNull and an empty value all leave the
            // result empty, and trailing spaces are trimmed.
            Prac_pom.GetPolozky(oscis, pomer, new string[] { "rez_zakazka" }, out retVal);
            if (retVal[0] != null && DBNull.Value.Equals(retVal[0]) == false && string.IsNullOrEmpty((string)retVal[0]) == false)
            {
                vyslStr = ((string)retVal[0]).TrimEnd();
            }
            return vyslStr;
        }
    }
}
