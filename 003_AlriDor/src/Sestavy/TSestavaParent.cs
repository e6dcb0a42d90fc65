/*
 * Provides an empty TSestavaParent class and the attendance report DefSestavy_dch006, which totals
 * days and hours per attendance code for each employee and relation over a range of months.
 * NactiIndexy first maps each code with non-zero totals in the range to a slot index, and GetIndex
 * looks a code up in that map. DataBind then queries each month, merging rows by employee and
 * relation number and adding values into the matching dnyN and hodN columns. Months before the
 * current period are read from prac_zal and pom_zal, later months from pracovnici and prac_pom.
 * ParametryStredisek turns the centre list into named parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;


namespace AlriDor.Sestavy
{
    /// <summary>
    /// Empty class with only a parameterless constructor.
    /// </summary>
    public class TSestavaParent
    {
        public TSestavaParent()
        {
        }
    }

    public class DefSestavy_dch006 : SestavaParent
    {
        public DefSestavy_dch006()
        {
        }
        /// <summary>
        /// Data source select method. stred goes to KmenStr as the centre list parsed by
        /// ParametryStredisek, and co goes to OAS0: "prac_str" filters on the work centre, and any
        /// other value filters on the home centre.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime datum, DateTime datum_do, String stred, String co)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datum;
            args.DatumDo = datum_do;
            args.KmenStr = stred;
            args.OAS0 = co;
            return this.Retrieve(args);
        }

        public override SestavaSloupce GetSloupce()
        {
            // Fifty hod and fifty dny slots, numbered 0 to 49, hold the totals for the code to
            // which NactiIndexy assigns that index; DataBind skips codes whose index is above 49.
            return new SestavaSloupce
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(int) },
                { "jmeno", typeof(string) },
                { "prijmeni", typeof(string) },
                { "prac_str", typeof(string) },
                { "kmen_str", typeof(string) },
                { "typ_kal", typeof(int) },
                { "druh_pom_j", typeof(string) },
                { "hod0", typeof(decimal) },
                { "hod1", typeof(decimal) },
                { "hod2", typeof(decimal) },
                { "hod3", typeof(decimal) },
                { "hod4", typeof(decimal) },
                { "hod5", typeof(decimal) },
                { "hod6", typeof(decimal) },
                { "hod7", typeof(decimal) },
                { "hod8", typeof(decimal) },
                { "hod9", typeof(decimal) },
                { "hod10", typeof(decimal) },
                { "hod11", typeof(decimal) },
                { "hod12", typeof(decimal) },
                { "hod13", typeof(decimal) },
                { "hod14", typeof(decimal) },
                { "hod15", typeof(decimal) },
                { "hod16", typeof(decimal) },
                { "hod17", typeof(decimal) },
                { "hod18", typeof(decimal) },
                { "hod19", typeof(decimal) },
                { "hod20", typeof(decimal) },
                { "hod21", typeof(decimal) },
                { "hod22", typeof(decimal) },
                { "hod23", typeof(decimal) },
                { "hod24", typeof(decimal) },
                { "hod25", typeof(decimal) },
                { "hod26", typeof(decimal) },
                { "hod27", typeof(decimal) },
                { "hod28", typeof(decimal) },
                { "hod29", typeof(decimal) },
                { "hod30", typeof(decimal) },
                { "hod31", typeof(decimal) },
                { "hod32", typeof(decimal) },
                { "hod33", typeof(decimal) },
                { "hod34", typeof(decimal) },
                { "hod35", typeof(decimal) },
                { "hod36", typeof(decimal) },
                { "hod37", typeof(decimal) },
                { "hod38", typeof(decimal) },
                { "hod39", typeof(decimal) },
                { "hod40", typeof(decimal) },
                { "hod41", typeof(decimal) },
                { "hod42", typeof(decimal) },
                { "hod43", typeof(decimal) },
                { "hod44", typeof(decimal) },
                { "hod45", typeof(decimal) },
                { "hod46", typeof(decimal) },
                { "hod47", typeof(decimal) },
                { "hod48", typeof(decimal) },
                { "hod49", typeof(decimal) },
                { "dny0", typeof(decimal) },
                { "dny1", typeof(decimal) },
                { "dny2", typeof(decimal) },
                { "dny3", typeof(decimal) },
                { "dny4", typeof(decimal) },
                { "dny5", typeof(decimal) },
                { "dny6", typeof(decimal) },
                { "dny7", typeof(decimal) },
                { "dny8", typeof(decimal) },
                { "dny9", typeof(decimal) },
                { "dny10", typeof(decimal) },
                { "dny11", typeof(decimal) },
                { "dny12", typeof(decimal) },
                { "dny13", typeof(decimal) },
                { "dny14", typeof(decimal) },
                { "dny15", typeof(decimal) },
                { "dny16", typeof(decimal) },
                { "dny17", typeof(decimal) },
                { "dny18", typeof(decimal) },
                { "dny19", typeof(decimal) },
                { "dny20", typeof(decimal) },
                { "dny21", typeof(decimal) },
                { "dny22", typeof(decimal) },
                { "dny23", typeof(decimal) },
                { "dny24", typeof(decimal) },
                { "dny25", typeof(decimal) },
                { "dny26", typeof(decimal) },
                { "dny27", typeof(decimal) },
                { "dny28", typeof(decimal) },
                { "dny29", typeof(decimal) },
                { "dny30", typeof(decimal) },
                { "dny31", typeof(decimal) },
                { "dny32", typeof(decimal) },
                { "dny33", typeof(decimal) },
                { "dny34", typeof(decimal) },
                { "dny35", typeof(decimal) },
                { "dny36", typeof(decimal) },
                { "dny37", typeof(decimal) },
                { "dny38", typeof(decimal) },
                { "dny39", typeof(decimal) },
                { "dny40", typeof(decimal) },
                { "dny41", typeof(decimal) },
                { "dny42", typeof(decimal) },
                { "dny43", typeof(decimal) },
                { "dny44", typeof(decimal) },
                { "dny45", typeof(decimal) },
                { "dny46", typeof(decimal) },
                { "dny47", typeof(decimal) },
                { "dny48", typeof(decimal) },
                { "dny49", typeof(decimal) }
            };
        }

        /// <summary>
        /// Builds the code-to-slot map for one date range. Each code from dch_sumace with non-zero
        /// summed days or hours gets the next index from 0 in query order, and co records which
        /// sums are non-zero: "dh" for both, "d" for days only, "h" for hours only. For example,
        /// code 5 with days 2 and hours 0 gets index 0 and "d"; code 7 with both sums zero is
        /// skipped; code 12 with days 1 and hours 8 gets index 1 and "dh".
        /// </summary>
        public static DataTable NactiIndexy(DateTime prvni, DateTime posledni)
        {
            DataTable table = new DataTable();
            table.Columns.Add("kod", typeof(Int16));
            table.Columns.Add("co", typeof(string));
            table.Columns.Add("index", typeof(Int16));
            table.Columns.Add("popisek", typeof(string));
            // Counted before the reader opens; a non-zero count appends code 100 after the loop.
            Int16 pocetZm = SqlPrikaz.ExecuteScalarInt16("select count(*) from dch_kody where mzd_kod1=100 or mzd_kod2=100", (Int16)0);
            System.Data.IDataReader readerDb = null;
            try
            {
                // Dates are embedded as literals from DateTimeToString. The join to ciselnik
                // supplies the label, and grouping by code and label gives one sum per pair.
                readerDb = SqlPrikaz.ExecuteReader("select A.kod, sum(A.dny), sum(A.hodiny), B.vyznam " +
                    " from dch_sumace A,ciselnik B" + " where A.datum between " + SqlPrikaz.DateTimeToString(prvni) + " and " +
                    SqlPrikaz.DateTimeToString(posledni) + " and (A.dny is not null or A.hodiny is not null) " +
                    " and A.kod=B.kod " + " group by A.kod, B.vyznam " + " order by 1, 2, 3, 4 ", null);
                Int16 index = -1;
                while (readerDb.Read())
                {
                    Int16 kod = GetNullOrData.GetInt16(readerDb, 0, 0);
                    decimal dny = GetNullOrData.GetDecimal(readerDb, 1, decimal.Zero);
                    decimal hodiny = GetNullOrData.GetDecimal(readerDb, 2, decimal.Zero);
                    string vyznam = GetNullOrData.GetString(readerDb, 3, "");
                    DataRow row = null;
                    if (dny != decimal.Zero || hodiny != decimal.Zero)
                    {
                        index++;
                        row = table.Rows.Add(Array.Empty<object>());
                        row["kod"] = kod;
                        row["popisek"] = vyznam.Trim();
                        if (dny != decimal.Zero && hodiny != decimal.Zero)
                            row["co"] = "dh";
                        else if (dny != decimal.Zero)
                            row["co"] = "d";
                        else if (hodiny != decimal.Zero)
                            row["co"] = "h";
                        row["index"] = index;
                    };
                };
                // Code 100 is appended with the fixed label, "dh" and the index after the last one
                // given, e.g. index 2 after the example above. If no row got an index, index is
                // still -1 and this row gets 0.
                if (pocetZm > 0)
                {
                    DataRow row = table.Rows.Add(Array.Empty<object>());
                    row["kod"] = 100;
                    row["popisek"] = "Základní mzda";
                    row["co"] = "dh";
                    row["index"] = index + 1;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a fixed message and the original as inner
                // exception; the finally block still closes and disposes the reader.
                throw new Exception("Při zjišťování indexů položek nastala chyba", ex);
            }
            finally
            {
                if (readerDb != null)
                {
                    if (readerDb.IsClosed == false)
                        readerDb.Close();
                    readerDb.Dispose();
                }
            }
            return table;
        }

        /// <summary>
        /// Returns the index of the first row whose kod equals the given code, or -1 when the code
        /// is not in the table.
        /// </summary>
        public static int GetIndex(DataTable table, int kod)
        {
            int index = -1;
            DataRow[] indexR = table.Select("kod=" + kod.ToString());
            if (indexR.Length != 0)
            {
                index = Convert.ToInt32(indexR[0]["index"]);
                string co = Convert.ToString(indexR[0]["co"]);
            }
            return index;
        }

        private static string ParametryStredisek(ParametryPrikazu parametry, string seznam)
        {
            List<string> hodnoty = new List<string>();
            System.Text.StringBuilder hodnota = new System.Text.StringBuilder();
            bool vUvozovkach = false;
            for (int i = 0; i < seznam.Length; i++)
            {
                char c = seznam[i];
                if (c == '\'')
                {
                    if (vUvozovkach && i + 1 < seznam.Length && seznam[i + 1] == '\'')
                    {
                        hodnota.Append(c);
                        i++;
                    }
                    else
                        vUvozovkach = !vUvozovkach;
                }
                else if (c == ',' && !vUvozovkach)
                {
                    hodnoty.Add(hodnota.ToString());
                    hodnota.Clear();
                }
                else if (vUvozovkach || !char.IsWhiteSpace(c))
                    hodnota.Append(c);
            }
            // The last value has no trailing comma, so it is added after the loop.
            hodnoty.Add(hodnota.ToString());

            string[] nazvy = new string[hodnoty.Count];
            for (int j = 0; j < hodnoty.Count; j++)
            {
                // Names must match the returned placeholders, which the caller pastes into an
                // in(...) clause.
                nazvy[j] = "@stred" + j.ToString();
                SqlPrikaz.AddInParametr(parametry, "stred" + j.ToString(), DbType.String, hodnoty[j]);
            }
            return string.Join(",", nazvy);
        }

        protected override System.Data.DataTable DataBind(RetrieveArgs args)
        {
            int index;
            // With no centre list, "'-1'" is used, which parses to the single value -1 and so a
            // single parameter.
            if (string.IsNullOrEmpty(args.KmenStr))
                args.KmenStr = "'-1'";
            // The slot map covers the whole range at once, so a code keeps the same column in
            // every month.
            DataTable IndexKodu = DefSestavy_dch006.NactiIndexy(args.DatumOd, args.DatumDo);
            DateTime AktObd = Globals.AktObdobi;
            DateTime od = args.DatumOd;
            DateTime @do = args.DatumDo;

            string paramWhere = args.OAS0;
            DateTime datum_do = od.PosledniDen();
            string dotaz = "";
            string tabulkou = "";
            // One query per month: datum starts at DatumOd and moves by AddMonths(1) until it
            // passes DatumDo. For each step, datum_do is datum.PosledniDen(), and the pair bounds
            // both the employment dates and the dch_sumace dates.
            for (DateTime datum = od; datum <= @do; datum = datum.AddMonths(1))
            {
                datum_do = datum.PosledniDen();
                ParametryPrikazu parametry = new ParametryPrikazu();
                // A new parameter set is built for each month because each query gets its own
                // ParametryPrikazu.
                string stredy = ParametryStredisek(parametry, args.KmenStr);
                // Months before Globals.AktObdobi use the archived tables, matched on
                // prac_zal.datum equal to the loop date. Depending on PO_POMERECH, tabulkou picks
                // which table's doch_karta flag is passed to Dch_vse_podminka.
                if (datum < AktObd)
                {
                    //tabulka prac_zal a pom_zal
                    if (AlriDor.Dochazka.ParametryDochazky.PO_POMERECH)
                        tabulkou = " pom_zal";
                    else
                        tabulkou = " prac_zal";
                    dotaz = "select prac_zal.os_cislo,prac_zal.prijmeni, prac_zal.jmeno, pom_zal.cislo_pom,pom_zal.typ_kal,kmen_str,  dch_sumace.kod, dch_sumace.dny, dch_sumace.hodiny, pom_zal.prac_str, pom_zal.druh_pom_j  from prac_zal,pom_zal, dch_sumace" +
                        "  where prac_zal.datum=" + SqlPrikaz.ValueToString(datum) + " and prac_zal.datum_nastupu<=" + SqlPrikaz.ValueToString(datum_do) +
                        " and (prac_zal.datum_vystupu>=" + SqlPrikaz.ValueToString(datum) + " or prac_zal.datum_vystupu IS NULL)" +
                        AlriDor.Dochazka.DochazkaFunkce.Dch_vse_podminka(" and " + tabulkou + ".doch_karta='a'") + " and (prac_zal.os_cislo=pom_zal.os_cislo) " +
                        " and (prac_zal.datum=pom_zal.datum) and pom_zal.datum_nastupu<=" + SqlPrikaz.ValueToString(datum_do) + " and (pom_zal.datum_ukonc>=" +
                        SqlPrikaz.ValueToString(datum) + " or pom_zal.datum_ukonc is null)";
                    // "prac_str" filters on the relation's work centre; any other value filters on
                    // the home centre.
                    if (paramWhere == "prac_str")
                        dotaz = dotaz + " and pom_zal.prac_str in(" + stredy + ") ";
                    else
                        dotaz = dotaz + " and prac_zal.kmen_str in(" + stredy + ") ";
                    // Code 99 is excluded, and rows are sorted by employee number.
                    dotaz = dotaz + " and dch_sumace.os_cislo=pom_zal.os_cislo and dch_sumace.cislo_pom=pom_zal.cislo_pom " +
                    " and dch_sumace.datum between " + SqlPrikaz.ValueToString(datum) + " and " + SqlPrikaz.ValueToString(datum_do) +
                    " and dch_sumace.kod<> 99 " +
                    " order by prac_zal.os_cislo ";
                }
                else
                {
                    //tabulka pracovnici a prac_pom
                    if (AlriDor.Dochazka.ParametryDochazky.PO_POMERECH)
                        tabulkou = " prac_pom";
                    else
                        tabulkou = " pracovnici";
                    dotaz = "select pracovnici.os_cislo,pracovnici.prijmeni, pracovnici.jmeno, prac_pom.cislo_pom, typ_kal,kmen_str,   dch_sumace.kod, dch_sumace.dny, dch_sumace.hodiny, prac_pom.prac_str, prac_pom.druh_pom_j  from pracovnici,prac_pom,dch_sumace" +
                             "  where pracovnici.datum_nastupu<=" + SqlPrikaz.ValueToString(datum_do) +
                             " and (pracovnici.datum_vystupu>=" + SqlPrikaz.ValueToString(datum) + " or pracovnici.datum_vystupu IS NULL)" +
                             AlriDor.Dochazka.DochazkaFunkce.Dch_vse_podminka(" and " + tabulkou + ".doch_karta='a'") + " and (pracovnici.os_cislo=prac_pom.os_cislo)  and prac_pom.datum_nastupu<=" + SqlPrikaz.ValueToString(datum_do) +
                             " and (prac_pom.datum_ukonc>=" + SqlPrikaz.ValueToString(datum) + " or prac_pom.datum_ukonc is null)";
                    if (paramWhere == "prac_str")
                        dotaz = dotaz + " and prac_pom.prac_str in(" + stredy + ") ";
                    else
                        dotaz = dotaz + " and pracovnici.kmen_str in(" + stredy + ") ";
                    dotaz = dotaz + " and dch_sumace.os_cislo=prac_pom.os_cislo and dch_sumace.cislo_pom=prac_pom.cislo_pom" +
                    " and dch_sumace.datum between " + SqlPrikaz.ValueToString(datum) + " and " + SqlPrikaz.ValueToString(datum_do) +
                    " and dch_sumace.kod<> 99 " +
                    " order by pracovnici.os_cislo ";
                }
                IDataReader readerDocasne = null;
                try
                {
                    readerDocasne = SqlPrikaz.ExecuteReader(dotaz, parametry);
                    while (readerDocasne.Read())
                    {
                        decimal dny;
                        dny = decimal.Zero;
                        decimal hodiny;
                        hodiny = decimal.Zero;
                        int kod = 0;
                        // Column 3 gives the relation number pom, and column 5 gives the centre
                        // passed to the rights check. Column 4 is read into cislo_pom and later
                        // stored as typ_kal; when it is null it reads as -2 and the row is
                        // skipped.
                        decimal os = GetNullOrData.GetDecimal(readerDocasne, 0, decimal.Zero);
                        short pom = GetNullOrData.GetInt16(readerDocasne, 3, (short)0);
                        int cislo_pom = GetNullOrData.GetInt32(readerDocasne, 4, -2);
                        string str = GetNullOrData.GetString(readerDocasne, 5, "").Trim();
                        string druh_pom = GetNullOrData.GetString(readerDocasne, 10, "").Trim();
                        if (cislo_pom != -2 && Globals.RadkovePrava.Pravo(os, pom, str))
                        {
                            try
                            {
                                kod = GetNullOrData.GetInt32(readerDocasne, 6, 0);
                                dny = GetNullOrData.GetDecimal(readerDocasne, 7, decimal.Zero);
                                hodiny = GetNullOrData.GetDecimal(readerDocasne, 8, decimal.Zero);
                                DataRow row = null;
                                // Rows are merged by employee and relation number across all codes
                                // and months, so one table row collects every slot for that pair.
                                // The first hit creates the row with the name and centre details.
                                DataRow[] rows = this.Table.Select("os_cislo=" + os.ToString() + " and cislo_pom=" + pom.ToString());
                                if (rows.Length == 0)
                                {
                                    row = this.Table.Rows.Add(Array.Empty<object>());
                                    row["os_cislo"] = os;
                                    row["cislo_pom"] = pom;
                                    row["prijmeni"] = GetNullOrData.GetDbString(readerDocasne, 1);
                                    row["jmeno"] = GetNullOrData.GetDbString(readerDocasne, 2);
                                    row["prac_str"] = GetNullOrData.GetString(readerDocasne, 9, "").Trim();
                                    row["kmen_str"] = str.Trim();
                                    row["typ_kal"] = cislo_pom;
                                    row["druh_pom_j"] = druh_pom;
                                }
                                else
                                    row = rows[0];
                                index = DefSestavy_dch006.GetIndex(IndexKodu, kod);
                                // Codes past slot 49 have no column, so the loop moves on to the
                                // next reader row.
                                if (index > 49) continue;
                                // Values are added to whatever the slot already holds, so totals
                                // sum over months. For example, 8 hours in one month and 4 in the
                                // next at index 2 give hod2 = 12. Zero values are not written,
                                // leaving the cell DBNull.
                                if (dny != decimal.Zero)
                                {
                                    if (row["dny" + index.ToString()] != DBNull.Value)
                                    {
                                        decimal predchozi = Convert.ToDecimal(row["dny" + index.ToString()]);
                                        row["dny" + index.ToString()] = predchozi + dny;
                                    }
                                    else
                                        row["dny" + index.ToString()] = dny;
                                }
                                if (hodiny != decimal.Zero)
                                {
                                    if (row["hod" + index.ToString()] != DBNull.Value)
                                    {
                                        decimal predchozi = Convert.ToDecimal(row["hod" + index.ToString()]);
                                        row["hod" + index.ToString()] = predchozi + hodiny;
                                    }
                                    else
                                        row["hod" + index.ToString()] = hodiny;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures for a row are rethrown with the employee number in the
                                // message.
                                throw new Exception("Při zprac. os. čísla:" + os.ToString() + " nastala chyba", ex);
                            }
                        };

                    }; // while inner
                }
                finally
                {
                    // Each month's reader is closed and disposed before the next month's query
                    // runs.
                    if (readerDocasne != null)
                    {
                        if (readerDocasne.IsClosed == false) readerDocasne.Close();
                        readerDocasne.Dispose();
                    }
                }
            }
            // Returns the inherited Table with one merged row per employee and relation pair that
            // passed the checks.
            return Table;
        }
    }
}
