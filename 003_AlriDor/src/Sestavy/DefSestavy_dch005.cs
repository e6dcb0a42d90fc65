/*
 * Builds a monthly attendance grid with one row per employee and relationship that passes the
 * date, centre and row-rights filters. Columns d_1..d_31 hold attendance code abbreviations from
 * the attendance summation, optionally followed by durations. Columns s_1..s_31 hold image paths
 * marking vacation requests from the workflow tables. Retrieve packs the month start, the times
 * flag, the centre list and the filter column into RetrieveArgs. DataBind uses archive tables for
 * periods before Globals.AktObdobi and current tables otherwise. GetSloupce fixes 31 day column
 * pairs whatever the month length, and _seznamHodnot and _imgName are helpers for the centre list
 * and the vacation icons.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using AlriDor.Data;
using System.Web.UI.WebControls;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using AlriDor.Dochazka;
using System.ComponentModel;
using AlriDor.Extensions;
using System.Web;
using System.IO;

namespace AlriDor.Sestavy
{
    public  class DefSestavy_dch005 : SestavaParent
    {
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime datum, bool casy, string stred, string co)
        {
            // An empty centre list becomes the single value '0', which _seznamHodnot keeps as '0'.
            if (string.IsNullOrEmpty(stred))
            {
                stred = "'0'";
            }
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datum;
            // DatumDo is the last day returned by PosledniDen for datum, and the workflow query
            // uses it as the upper bound.
            args.DatumDo = datum.PosledniDen();
            args.OAB1 = casy;
            // OAS0 carries the centre list, and OAS1 chooses the filter column: "kmen_str" filters
            // on A.kmen_str, and any other value filters on B.prac_str.
            args.OAS0 = stred;
            args.OAS1 = co;

            return Retrieve(args);
        }
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // FOND_DEN_CELY multiplies the day's working and holiday hours in the half-day
            // vacation check below.
            int FOND_DEN_CELY = 60;

            Decimal os_cislo = 0;
            string prijmeni;
            string jmeno;
            string kmen_str;
            Int16 cislo_pom;
            string prac_str;
            int typ_kalendare;
            // obdobneProData is never changed here, so the summation block always runs and dtv is
            // filled for the vacation marks.
            bool obdobneProData = true; 
            bool bCasy = false;
            string druh_pom_j;
            if (args.OAB1)
            {
                bCasy = true;
            }
            string hodn = args.OAS1;
            ParametryDochazky pd = new ParametryDochazky();
            DateTime datum = args.DatumOd;
            DateTime DatumKonce = args.DatumOd.PosledniDen();
            string cWhere = "";
            string cmd = "select A.os_cislo, A.prijmeni, A.jmeno, A.kmen_str, B.cislo_pom, B.prac_str, B.typ_kal, B.druh_pom_j from ";
            if (args.DatumOd < Globals.AktObdobi)
            {
                cmd += " prac_zal A, pom_zal B";
            }
            else {
                cmd += " pracovnici A, prac_pom B";
            }
            // PO_POMERECH decides whether the doch_karta='a' condition is checked on the
            // relationship table (B) or the employee table (A).
            if (ParametryDochazky.PO_POMERECH)
            {
                cWhere = "B";
            }
            else
            {
                cWhere = "A";
            }
            // This is an overlap test: the employee started by the last day of the period and
            // neither the employee nor the relationship ended before its first day.
            cmd = cmd 
                + " where A.datum_nastupu<=" + SqlPrikaz.ValueToString(args.DatumOd.PosledniDen())
                + " and (A.datum_vystupu>=" + SqlPrikaz.ValueToString(args.DatumOd)
                + " or A.datum_vystupu is null)" 
                + " and (B.datum_ukonc>=" + SqlPrikaz.ValueToString(args.DatumOd)
                + " or B.datum_ukonc is null)";
            // The raw list is re-parsed and re-quoted by _seznamHodnot before it is inserted into
            // the IN clause.
            string seznamStred = _seznamHodnot(args.OAS0);
            if (hodn == "kmen_str")
            {
                cmd += " and A.kmen_str IN("+seznamStred+")";
            }
            else
            {
                cmd += " and B.prac_str IN("+seznamStred+")";
            }
            cmd = cmd + " and A.os_cislo=B.os_cislo "
                + DochazkaFunkce.Dch_vse_podminka(" and "+cWhere+".doch_karta='a'");
            if (args.DatumOd < Globals.AktObdobi)
            {
                cmd = cmd + " and A.datum=" + SqlPrikaz.ValueToString(args.DatumOd);
                cmd += " and A.datum=B.datum ";
            }
            cmd += " order by A.prijmeni ";
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(cmd);
                while (reader.Read())
                {
                    // Any failure while processing one record is rethrown with the employee number
                    // and the original exception, which aborts the whole report.
                    try
                    {
                        os_cislo = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                        kmen_str = GetNullOrData.GetString(reader, 3);
                        cislo_pom = GetNullOrData.GetInt16(reader, 4, -1);
                        prac_str = GetNullOrData.GetString(reader, 5, "").Trim();
                        typ_kalendare = GetNullOrData.GetInt16(reader, 6, -1);
                        druh_pom_j = GetNullOrData.GetString(reader, 7, "").Trim();
                        // Records the current user has no row rights to are skipped before any
                        // column is written.
                        if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, kmen_str))
                        {
                            //zjisteni jmena a prijmeni
                            jmeno = GetNullOrData.GetString(reader, 1);
                            prijmeni = GetNullOrData.GetString(reader, 2);

                            //insert do tabulky
                            DataRow row = Table.Rows.Add();
                            row["os_cislo"] = os_cislo;
                            row["jmeno"] = jmeno.Trim() + " " + prijmeni.Trim();
                            row["kmen_str"] = kmen_str.Trim();
                            row["prac_str"] = prac_str.Trim();
                            row["cislo_pom"] = cislo_pom;
                            row["typ_kal"] = typ_kalendare;
                            row["druh_pom_j"] = druh_pom_j;

                            // When not working per relationship, only the relationship valid on
                            // DatumOd gets day data; others keep just their identity columns.
                            if (!ParametryDochazky.PO_POMERECH)
                            {
                                Int16 pracPomer = Prac_pom.Platny_Pomer(os_cislo, args.DatumOd);
                                if (pracPomer < 0)
                                {
                                    continue;
                                }
                                if (cislo_pom != pracPomer)
                                {
                                    continue;
                                }
                            }

                            TDataTable dtv = null;

                            if (obdobneProData)
                            {
                                TDataSet dataSet = new TDataSet();
                                StrZam rst = default(StrZam);
                                DochazkaFunkce dfce = new DochazkaFunkce();
                                // NaplnStrukturuStrZam prepares rst for this employee and
                                // relationship. GetSumaci then fills dataSet, including table
                                // "sumace_kody", and returns dtv, which later supplies fond and
                                // svatek per day.
                                dfce.NaplnStrukturuStrZam(args.DatumOd, os_cislo, cislo_pom, ref rst);
                                dtv = Dochazka.Dochazka.GetSumaci(datum, DatumKonce, ref rst,
                                    true, ref dataSet, false, false);

                                DataTable tableSumacKody = dataSet.Tables["sumace_kody"];

                                for (int i = 0; i < tableSumacKody.Rows.Count; i++)
                                {
                                    int kod = Convert.ToInt32(tableSumacKody.Rows[i]["kod"]);
                                    int Delka = Convert.ToInt32(tableSumacKody.Rows[i]["delka"]);
                                    DateTime dtumRek = Convert.ToDateTime(tableSumacKody.Rows[i]["datum"]);
                                    bool bDvaKraty = false;
                                    // For the half-day vacation code, a length equal to the full
                                    // day's fund means two half days. For example, Prhod+Svhod = 8
                                    // gives 480; if Delka is 480, it is halved to 240 and the
                                    // entry is written twice.
                                    if (Globals.DchKody.KodDovolPulDen == kod)
                                    {
                                        var pracdnySvatky = Funkce.PracdnySvatky.Get(os_cislo, cislo_pom,
                                        dtumRek, dtumRek);

                                        if
                                        (
                                                (pracdnySvatky.Prhod + pracdnySvatky.Svhod)
                                                *
                                                FOND_DEN_CELY
                                                ==
                                                Delka
                                        )
                                        {
                                            bDvaKraty = true;
                                            Delka = Delka / 2;
                                        }
                                    }

                                    int den = dtumRek.Day;
                                    // The cell text is the code abbreviation, with the formatted
                                    // duration appended only when bCasy is set.
                                    string doplnek = CisDchKody.GetZkratku((short)kod)
                                        + (bCasy ? " " +
                                        Funkce.Cas_na_min.GetCasString(Delka) : "");

                                    if (bDvaKraty)
                                    {
                                        doplnek = doplnek + ";" + doplnek;
                                    }

                                    // Several codes on the same day are joined with ";" in one d_
                                    // cell.
                                    if (row["d_" + den.ToString()] == DBNull.Value)
                                    {
                                        row["d_" + den.ToString()] = doplnek;
                                    }
                                    else
                                    {
                                        row["d_" + den.ToString()] = row["d_" + den.ToString()].ToString()
                                        + ";" + doplnek;
                                    }
                                }

                            }

                            //poznamky
                            using (IDataReader reader2 = SqlPrikaz.ExecuteReader(
                            "select workfl_body.datum_od, " +
                            " workfl_body.datum_do, " +
                            " workfl_body.pul_den, " +
                            " workfl_proc.sys_stav " +
                            " from " +
                            "workfl_hl, workfl_body, workfl_proc " +
                            "where " +
                            "(workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) " +
                            "and workfl_hl.id_poz=workfl_body.id_poz " +
                            " and workfl_hl.id_poz=workfl_proc.id_poz" +
                            " and typ='dovol' " +
                            " and (workfl_proc.archiv<>'a' " +
                            "OR workfl_proc.archiv IS NULL) " +
                            " and workfl_proc.stav<>'diskuse' " +
                            " "+
                            " and workfl_proc.sys_stav<>'s' " +
                            " and workfl_proc.sys_stav<>'o' " +
                            " and workfl_body.obdobi between " +
                            SqlPrikaz.ValueToString(args.DatumOd) +
                            " and " +
                            SqlPrikaz.ValueToString(args.DatumDo) +
                            " and workfl_hl.os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                            " and workfl_hl.cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                            " and datum_od IS NOT NULL"
                                ))
                            {
                                // Each row is a non-archived vacation workflow item for this
                                // employee and relationship that is not in discussion, has
                                // sys_stav other than 's' and 'o', has obdobi within the period
                                // and has a start date.
                                while (reader2.Read())
                                {
                                    // datumZ holds datum_od (the start) and datumOD holds datum_do
                                    // (the end); when the end is missing only the start day is
                                    // marked.
                                    DateTime datumZ = GetNullOrData.GetDateTime(reader2, 0, default(DateTime));
                                    DateTime? datumOD = GetNullOrData.GetDateTime(reader2, 1);
                                    string pul_den = GetNullOrData.GetString(reader2, 2, "").Trim();
                                    string sys_stav = GetNullOrData.GetString(reader2, 3, "").Trim();

                                    if (datumOD != null)
                                    {
                                        // Every day from start to end inclusive is checked, and a
                                        // mark is set only where dtv shows a positive fund and no
                                        // holiday for that day.
                                        for (DateTime dtum = datumZ; dtum <= datumOD; dtum =
                                            dtum.AddDays(1))
                                        {
                                            //dovolena v plan dni>0 a nem svatek
                                            bool bSvatek = false;
                                            short fond = 0;
                                            if (dtv != null)
                                            {
                                                // DataTable.Select needs the #yyyy-MM-dd# date
                                                // literal syntax to match the den column.
                                                DataRow[] rowt = dtv.Select("den=#" + 
                                                    dtum.ToString("yyyy-MM-dd")
                                                    + "#");
                                                if (rowt.Length > 0)
                                                {
                                                    fond = Convert.ToInt16(rowt[0]["fond"]);
                                                    bSvatek = Convert.ToBoolean(rowt[0]["svatek"]);
                                                }

                                            }

                                            if (fond>0 && !bSvatek)
                                            {
                                                row["s_" + dtum.Day] = _imgName(sys_stav, pul_den);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // With no end date, the start day is marked without any
                                        // fund or holiday check.
                                        row["s_" + datumZ.Day] = _imgName(sys_stav, pul_den);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Při zprac. os. čísla "
                            + os_cislo.ToString() + " došlo k chybě", ex);
                    }

                }
            }
            finally
            {
                // The main reader is closed and disposed even when a record's processing throws.
                if(reader!=null)
                {
                    if(!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            
            return Table;
            
        }

        /// <summary>
        /// Parses a comma-separated list whose items may be quoted with '' as an escaped quote, and
        /// rebuilds it as an SQL-quoted list. For example, "A, 'B''C' ,D" becomes 'A','B''C','D'. A
        /// list holding only commas or spaces becomes '0'.
        /// </summary>
        private static string _seznamHodnot(string seznam)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            string text = seznam ?? "";
            while (i < text.Length)
            {
                // Commas and whitespace between items are skipped.
                while (i < text.Length && (text[i] == ',' || char.IsWhiteSpace(text[i])))
                {
                    i++;
                }
                if (i >= text.Length)
                {
                    break;
                }
                StringBuilder hodnota = new StringBuilder();
                if (text[i] == '\'')
                {
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'')
                        {
                            // A doubled quote inside a quoted item stands for one literal quote
                            // and does not end the item.
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                hodnota.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        hodnota.Append(text[i]);
                        i++;
                    }
                    // Any text after the closing quote, up to the next comma, is discarded, so
                    // 'x'y yields x.
                    while (i < text.Length && text[i] != ',')
                    {
                        i++;
                    }
                }
                else
                {
                    while (i < text.Length && text[i] != ',')
                    {
                        hodnota.Append(text[i]);
                        i++;
                    }
                }
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                // Each item is trimmed and its quotes are doubled again, so the value cannot end
                // the SQL literal early.
                sb.Append('\'').Append(hodnota.ToString().Trim().Replace("'", "''")).Append('\'');
            }
            if (sb.Length == 0)
            {
                return "'0'";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds "~/Images/dovolena_" plus "zapsana" for stav "o", "zadost" for "n" or "r",
        /// nothing otherwise, then "_pul" for a half day, then ".png". For example, stav "n" with
        /// pul_den "a" gives dovolena_zadost_pul.png. It needs HttpContext.Current to map the path
        /// and returns null when the file does not exist.
        /// </summary>
        private static string _imgName(string stav, string pul_den)
        {
            string imgName = "~/Images/dovolena_";
            //zapsana
            if (stav == "o")
            {
                imgName = imgName + "zapsana";
            }
            //zadost
            else if (stav == "n" || stav == "r")
            {
                imgName = imgName + "zadost";
            }

            if (pul_den == "a")
            {
                imgName = imgName + "_pul";
            }

            imgName = imgName + ".png";

            if (!File.Exists(HttpContext.Current.Server.MapPath(imgName)))
            {
                return null;
            }
            else
            {
                return imgName;
            }
        }

        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sl = new SestavaSloupce();
            sl.Add("os_cislo", typeof(Decimal));
            sl.Add("cislo_pom", typeof(Int32));
            sl.Add("jmeno", typeof(string));
            sl.Add("kmen_str", typeof(string));
            sl.Add("prac_str", typeof(string));
            sl.Add("typ_kal", typeof(int));
            sl.Add("druh_pom_j", typeof(string));
            // All 31 pairs exist whatever the month length; d_ takes code text and s_ takes an
            // image path, and unused days stay null.
            for (int i = 1; i <= 31; i++)
            {
                sl.Add("d_"+i.ToString(), typeof(string));
                sl.Add("s_"+i.ToString(), typeof(string));
            }
	        return sl;
        }
    }
}
