/*
 * Builds DataTables of evaluation actions and goals for the employee whose number is in
 * Globals.OsCislo, marked with DataObject attributes for data-bound controls. HodnAkce lists all
 * of that employee's hz3_hodnoceni rows, and JednaHodnAkce returns those for one cislo_pom and
 * obdobi with job details from prac_pom. SeznCilu lists goals from hz3_cile with a per-goal total
 * whose formula is picked through kpi_prenos. CelkoveHodnoceni turns the same goals into one
 * weight-averaged score, and TypHodnoceni turns a typ_hodn code into the label shown by the list
 * methods. Most result rows trigger further queries for names and descriptions.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor;
using AlriDor.Funkce;

namespace AlriDor.Hodnoceni
{
    [AuthorAttribute("jdoe", "2006-06-19")]
    [DataObject(true)]
    public class HodnoceniZamestnancu
    {
        // ziska soupis akci - pro jednoho zamestnance v letech
        [DataObjectMethod(DataObjectMethodType.Select)]

        public DataTable HodnAkce()
        {
            // Returns every hz3_hodnoceni row of Globals.OsCislo, newest obdobi first, with names
            // in place of codes and personal numbers. An employee without rows gets an empty table
            // that still has all the columns.
            string sqlstring =
                "select id, akce, cislo_pom, obdobi, datum," +
                "ukonceno, id_pracmista, vyhod, schvalil, typ_hodn ";
            sqlstring += "from hz3_hodnoceni ";
            sqlstring += "where os_cislo = " + Globals.OsCislo + " order by obdobi desc, cislo_pom";

            DataTable dt_hodn_akce = new DataTable("hodn_akce");
            dt_hodn_akce.Columns.Add("id", typeof(Int32));
            dt_hodn_akce.Columns.Add("akce", typeof(Int16));
            dt_hodn_akce.Columns.Add("cislo_pom", typeof(Int16));
            dt_hodn_akce.Columns.Add("nazev", typeof(String));
            dt_hodn_akce.Columns.Add("obdobi", typeof(TDate));
            dt_hodn_akce.Columns.Add("datum", typeof(TDate));
            dt_hodn_akce.Columns.Add("ukonceno", typeof(String));
            dt_hodn_akce.Columns.Add("id_pracmista", typeof(Int32));
            dt_hodn_akce.Columns.Add("vyhod", typeof(String));
            dt_hodn_akce.Columns.Add("schvalil", typeof(String));
            dt_hodn_akce.Columns.Add("typ_hodn", typeof(String));


            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlstring))
            {
                while (reader.Read())
                {
                    DataRow row = dt_hodn_akce.NewRow();

                    row["id"] = GetNullOrData.GetDbInt32(reader, 0);
                    row["akce"] = GetNullOrData.GetDbInt16(reader, 1);

                    // nazev is looked up in kpi_cis_akci by the value of column 0, the row's id,
                    // with one query per row. A null id leaves nazev empty.
                    if (!reader.IsDBNull(0))
                    {
                        String sqlString = "select popis from kpi_cis_akci where cislo = " + reader.GetInt32(0);
                        row["nazev"] = SqlPrikaz.ExecuteScalarString(sqlString).Trim();
                    }
                    row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, 2);
                    row["obdobi"] = GetNullOrData.GetDbTDate(reader, 3);
                    row["datum"] = GetNullOrData.GetDbTDate(reader, 4);
                    row["ukonceno"] = GetNullOrData.GetDbString(reader, 5);
                    row["id_pracmista"] = GetNullOrData.GetDbInt16(reader, 6);
                    // vyhod and schvalil hold personal numbers read as decimal, which
                    // Pracovnik.CeleJmeno replaces with full names. The null checks leave those
                    // cells DBNull instead of calling GetDecimal on a null, which throws.
                    if (!reader.IsDBNull(7))
                        row["vyhod"] = Pracovnik.CeleJmeno(reader.GetDecimal(7));
                    if (!reader.IsDBNull(8))
                        row["schvalil"] = Pracovnik.CeleJmeno(reader.GetDecimal(8));
                    // The check matters here too, because TypHodnoceni calls Trim on its argument.
                    if (!reader.IsDBNull(9))
                        row["typ_hodn"] = TypHodnoceni(reader.GetString(9));

                    dt_hodn_akce.Rows.Add(row);
                }
                reader.Close();
            }

            return dt_hodn_akce;
        }



        // ziska jednu konkretni hodnoticí akci - podle klíče cislo_pom a obdobi
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable JednaHodnAkce( Int32 cislo_pom, TDate obdobi)

        {
            // Runs the HodnAkce query narrowed by cislo_pom and obdobi. It adds columns for
            // acknowledgement, consent and lock, the employee's name, and job details from
            // prac_pom.
            string sqlstring =
                "select id, akce, cislo_pom, obdobi, datum," +
                "ukonceno, id_pracmista, vyhod, schvalil, typ_hodn, obeznamen, souhlas, zamknuto, dat_zamek, dat_obezn ";
            sqlstring += "from hz3_hodnoceni ";
            sqlstring += "where os_cislo = " + Globals.OsCislo.ToString() + " ";
            sqlstring += " and cislo_pom = " + cislo_pom + " and obdobi = " + SqlPrikaz.DateTimeToString(obdobi);
            sqlstring += "order by obdobi desc, cislo_pom";


            DataTable dt_hodn_akce = new DataTable("hodn_akce");
            dt_hodn_akce.Columns.Add("id", typeof(Int32));
            dt_hodn_akce.Columns.Add("akce", typeof(Int16));
            dt_hodn_akce.Columns.Add("cislo_pom", typeof(Int16));
            dt_hodn_akce.Columns.Add("nazev", typeof(String));
            dt_hodn_akce.Columns.Add("obdobi", typeof(TDate));
            dt_hodn_akce.Columns.Add("datum", typeof(TDate));
            dt_hodn_akce.Columns.Add("ukonceno", typeof(String));
            dt_hodn_akce.Columns.Add("id_pracmista", typeof(Int32));
            dt_hodn_akce.Columns.Add("pracovni_misto", typeof(String));
            dt_hodn_akce.Columns.Add("vyhod", typeof(String));
            dt_hodn_akce.Columns.Add("schvalil", typeof(String));
            dt_hodn_akce.Columns.Add("typ_hodn", typeof(String));
            dt_hodn_akce.Columns.Add("obeznamen", typeof(String));
            dt_hodn_akce.Columns.Add("zamknuto", typeof(String));
            dt_hodn_akce.Columns.Add("souhlas", typeof(String));
            dt_hodn_akce.Columns.Add("dat_zamek", typeof(TDate));
            dt_hodn_akce.Columns.Add("dat_obezn", typeof(TDate));
            dt_hodn_akce.Columns.Add("jmeno", typeof(String));
            dt_hodn_akce.Columns.Add("nadrizeny", typeof(String));
            dt_hodn_akce.Columns.Add("usek", typeof(String));
            dt_hodn_akce.Columns.Add("pr_misto_od", typeof(String));
            dt_hodn_akce.Columns.Add("funkce", typeof(String));
            dt_hodn_akce.Columns.Add("vypracoval", typeof(String));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlstring))
            {
                while (reader.Read())
                {
                    DataRow row = dt_hodn_akce.NewRow();

                    row["id"] = GetNullOrData.GetDbInt32(reader, 0);
                    row["akce"] = GetNullOrData.GetDbInt16(reader, 1);

                    if (!reader.IsDBNull(0))
                    {
                        String sqlString = "select popis from kpi_cis_akci where cislo = " + reader.GetInt32(0);
                        row["nazev"] = SqlPrikaz.ExecuteScalarString(sqlString).Trim();
                        // Job title, department and start date come from prac_pom for the same
                        // os_cislo and cislo_pom, and if several rows match, the last one read
                        // wins. This runs only for a non-null id, and it opens a second reader
                        // while the first is still open.
                        using (IDataReader reader2 = SqlPrikaz.ExecuteReader("select pov_funkce, prac_str, datum_nastupu from prac_pom where os_cislo = " + Globals.OsCislo + " and cislo_pom = " + cislo_pom))
                        {
                            while (reader2.Read())
                            {
                                row["pracovni_misto"] = GetNullOrData.GetDbString(reader2, 0);
                                row["usek"] = GetNullOrData.GetDbString(reader2, 1);
                                row["pr_misto_od"] = GetNullOrData.GetDbTDate(reader2, 2);
                            }
                            reader2.Close();
                        }
                    }
                    row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, 2);
                    row["obdobi"] = GetNullOrData.GetDbTDate(reader, 3);
                    row["datum"] = GetNullOrData.GetDbTDate(reader, 4);
                    row["ukonceno"] = GetNullOrData.GetDbString(reader, 5);
                    row["id_pracmista"] = GetNullOrData.GetDbInt16(reader, 6);

                    // Column 7 (vyhod) fills both nadrizeny and vypracoval with the same name.
                    if (!reader.IsDBNull(7))
                    {
                        row["nadrizeny"] = Pracovnik.CeleJmeno(reader.GetDecimal(7));
                        row["vypracoval"] = Pracovnik.CeleJmeno(reader.GetDecimal(7));
                    }
                    if (!reader.IsDBNull(8))
                        row["schvalil"] = Pracovnik.CeleJmeno(reader.GetDecimal(8));
                    if (!reader.IsDBNull(9))
                        row["typ_hodn"] = TypHodnoceni(reader.GetString(9));


                    // Indexes follow the select order obeznamen, souhlas, zamknuto, dat_zamek,
                    // dat_obezn, so zamknuto is 12 and souhlas is 11.
                    row["obeznamen"] = GetNullOrData.GetDbString(reader, 10);
                    row["zamknuto"] = GetNullOrData.GetDbString(reader, 12);
                    row["souhlas"] = GetNullOrData.GetDbString(reader, 11);
                    row["dat_zamek"] = GetNullOrData.GetDbTDate(reader, 13);
                    row["dat_obezn"] = GetNullOrData.GetDbTDate(reader, 14);
                    // jmeno is the name of Globals.OsCislo, the employee the query filters on.
                    row["jmeno"] = Pracovnik.CeleJmeno(Globals.OsCislo);

                    dt_hodn_akce.Rows.Add(row);
                }
                reader.Close();
            }
            return dt_hodn_akce;
        }




        // ziska cilove parametry pro hodnocene obdobi
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznCilu(Int32 cislo_pom, TDate obdobi)
        {  
            // Lists the goals of one cislo_pom and obdobi with weight, fulfilment and a per-goal
            // total. The typ_hodn code picks a kpi_prenos column, and that column's text selects
            // the formula for the total.
            DataTable dt_sezn_cilu = new DataTable("sezn_cilu");
            dt_sezn_cilu.Columns.Add("krit_cislo", typeof(Int32));
            dt_sezn_cilu.Columns.Add("krit_nazev", typeof(String));
            dt_sezn_cilu.Columns.Add("vaha", typeof(Int16));
            dt_sezn_cilu.Columns.Add("plneni", typeof(System.Decimal));
            dt_sezn_cilu.Columns.Add("celkem", typeof(System.Decimal));


            // zjisti typ hodnoceni
            string typHodn = SqlPrikaz.ExecuteScalarString("select typ_hodn from hz3_hodnoceni").Trim();
            string hod_celkem = "";

            // z, d, m and n select zp_ost, zp_del, zp_mgr and zp_mgr2, and the match is
            // case-sensitive, unlike in TypHodnoceni. Any other code leaves hod_celkem empty, so
            // the default branch below runs and celkem stays DBNull in every row.
            switch (typHodn)
            {
                case "z":
                    hod_celkem = SqlPrikaz.ExecuteScalarString("select zp_ost from kpi_prenos").Trim();
                    break;
                case "d":
                    hod_celkem = SqlPrikaz.ExecuteScalarString("select zp_del from kpi_prenos").Trim();
                    break;
                case "m":
                    hod_celkem = SqlPrikaz.ExecuteScalarString("select zp_mgr from kpi_prenos").Trim();
                    break;
                case "n":
                    hod_celkem = SqlPrikaz.ExecuteScalarString("select zp_mgr2 from kpi_prenos").Trim();
                    break;
            }


            String sql = "select krit, vaha, opr_hodn  from hz3_cile where os_cislo = "
                    + Globals.OsCislo.ToString() + " and cislo_pom = "
                    + cislo_pom + " and obdobi = " + SqlPrikaz.DateTimeToString(obdobi) + " order by krit";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    DataRow row = dt_sezn_cilu.NewRow();

                    row["krit_cislo"] = GetNullOrData.GetDbInt32(reader, 0);

                    if (!reader.IsDBNull(0))
                    {
                        String sqlString = "select nazev from hod_krit where cislo = " + reader.GetInt32(0);
                        row["krit_nazev"] = SqlPrikaz.ExecuteScalarString(sqlString).Trim();
                    }

                    // vaha is a decimal, not a short, so vaha / 100 below is decimal division: a
                    // weight of 30 gives 0.3, not the 0 that integer division would give. A null
                    // weight or fulfilment leaves its cell empty but enters the formula as 0.
                    decimal vaha = 0;

                    if (!reader.IsDBNull(1))
                    {
                        vaha = reader.GetInt16(1);

                        row["vaha"] = vaha;
                    }

                    decimal plneni = 0;

                    if (!reader.IsDBNull(2))
                    {
                        plneni = reader.GetDecimal(2);

                        row["plneni"] = plneni;
                    }


                    // For vaha 30 and plneni 80, "0" gives 0.3 * 80 = 24, "1" gives 2400, "2"
                    // gives -50, and "3" gives 80 / 30 * 100, about 266.67. Formula "3" throws
                    // DivideByZeroException when vaha is 0 or null.
                    switch (hod_celkem)
                    {
                        case "0":
                            row["celkem"] = vaha / 100 * plneni;
                            break;
                        case "1":
                            row["celkem"] = vaha * plneni;
                            break;
                        case "2":
                            row["celkem"] = vaha - plneni;
                            break;
                        case "3":
                            row["celkem"] = plneni / vaha * 100;
                            break;
                        default:
                            break;
                    }
                    dt_sezn_cilu.Rows.Add(row);
                }
                reader.Close();
            }


            return dt_sezn_cilu;
        }




        // Funkce, která spočítá celkové hodnocení pracovníka - vyhodnocení - konce hodnotícího období 
        // to znamená, že vyhodnocuje z již založených parametrů

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static decimal CelkoveHodnoceni(Int32 cislo_pom, TDate obdobi)

        {
            // Returns the weighted average of opr_hodn over the employee's goals for cislo_pom and
            // obdobi, skipping rows with typ_hodn 'o'. For weights 60 and 40 with fulfilment 80
            // and 100, the sum 4800 + 4000 = 8800 divided by 100 gives 88.00.
            decimal act_hodnoceni;

            act_hodnoceni = 0;

            int soucet_vah = 0;

            String sql = "select krit, vaha, opr_hodn from hz3_cile where os_cislo = "
                + Globals.OsCislo.ToString() + " and cislo_pom = "
                + cislo_pom + " and obdobi = " + SqlPrikaz.DateTimeToString(obdobi) + " and typ_hodn <> 'o' order by krit";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    Int16 vaha = 0;
                    if (!reader.IsDBNull(1))
                    {
                        vaha = reader.GetInt16(1);
                        // The weight joins the divisor even when opr_hodn is null, so such a goal
                        // lowers the average as if fulfilled at 0.
                        soucet_vah += vaha;
                    }

                    decimal plneni = 0;
                    if (!reader.IsDBNull(2))
                    {
                        plneni = reader.GetDecimal(2);
                        act_hodnoceni += vaha * plneni;
                    }
                }
                reader.Close();
            }

            // If the weight sum is not positive, the undivided sum is returned, which is 0 when
            // every weight is 0 or null.
            if (soucet_vah > 0)
                act_hodnoceni = act_hodnoceni / soucet_vah;

            // decimal.Round with two places rounds midpoints to even, so 88.125 becomes 88.12.
            return decimal.Round(act_hodnoceni, 2);

        }


        /// <summary>
        /// Maps a typ_hodn code to its display label, ignoring case and surrounding spaces; any
        /// unknown code gets the unclassified label. A null argument throws on Trim, which is why
        /// callers check for DBNull first.
        /// </summary>
        public static string TypHodnoceni(string typ_hodn)
        {
            switch (typ_hodn.Trim().ToLower())
            {
                case "m":
                    return "Manažeři I";
                case "n":
                    return "Manažeři II";
                case "d":
                    return "Dělníci";
                case "z":
                    return "Ostatní";
                default:
                    return "Nezařazení";
            }
        }


    }
}
