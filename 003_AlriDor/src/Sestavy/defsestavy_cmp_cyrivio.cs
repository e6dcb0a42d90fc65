/*
 * Builds a month-by-month report from mzd_prostr_ur_dt for one type, year and id, and offers a
 * list of the ids in mzd_prostr_ur_hd so the user can pick one. Retrieve packs its three values
 * into RetrieveArgs as strings and hands them to the inherited Retrieve, which calls DataBind.
 * DataBind parses them back, fills the inherited Table with one row per month and returns it.
 * GetSloupce declares the columns DataBind writes plus three computed ones, so the names used in
 * both must match. SeznamVykazu uses no instance state: it groups header rows by id and lets
 * _popis turn each group into a label.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace AlriDor.Sestavy
{
    public class DefSestavy_cmp_cyrivio : SestavaParent
    {
        /// <summary>
        /// Typ and id go into OAS0 and OAS2 and the year into OAS1, and DataBind reads them back
        /// from those same slots.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(Int32 rok, String typ, Int32 id)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.OAS1 = rok.ToString();
            args.OAS0 = typ.ToString();
            args.OAS2 = id.ToString();
            return Retrieve(args);
        }


        protected override DataTable DataBind(RetrieveArgs args)

        {

            string sql;
            Int32 al_rok;
            // The current period; months dated before it get the " sk" suffix below.
            DateTime mDatumUzav = Globals.AktObdobi;


            // The year is concatenated into the SQL as an integer, while typ and id go as
            // parameters; a non-numeric OAS1 throws FormatException before any query runs.
            al_rok = Convert.ToInt32(args.OAS1);

            sql = "select mesic,poc_zam,zakl,osob,ved,pripl,odm,nahr,kum_rozp,kum_zam,kum_poc,zakl_pr,osob_pr,ved_pr,pripl_pr,odm_pr,nahr_pr,rozp,rozp_sum  " +
                      "from mzd_prostr_ur_dt  " +
                      "where typ=@typ and rok=" + al_rok.ToString() + " and id=@id order by mesic";
            var parametry = new ParametryPrikazu();
            // Convert.ToInt32 on OAS0 and OAS2 throws if either slot does not hold a number.
            parametry.Add(new VelmeZo("typ", System.Data.DbType.Int32, Convert.ToInt32(args.OAS0)));
            parametry.Add(new VelmeZo("id", System.Data.DbType.Int32, Convert.ToInt32(args.OAS2)));
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql, ref parametry);
                while (reader.Read())
                {
                    // Rows.Add() with no values appends an empty row to the inherited Table, whose
                    // columns come from GetSloupce; each field is then set by name.
                    DataRow row = Table.Rows.Add();

                    // A NULL mesic makes .Value throw InvalidOperationException.
                    Int32 mesic = GetNullOrData.GetInt32(reader, 0).Value;

                    DateTime mesicRok = new DateTime();
                    // Month 12 is dated in the year before rok and every other month in rok
                    // itself: for rok R, mesic 12 gives 1 December of R-1 and mesic 3 gives 1
                    // March of R. A mesic outside 1 to 12 makes the DateTime constructor throw.
                    if (mesic == 12)
                    {
                        mesicRok = new DateTime(al_rok - 1, mesic, 1);
                    }
                    else
                    {
                        mesicRok = new DateTime(al_rok, mesic, 1);
                    }
                    row["mesic"] = mesicRok;
                    // If the current period is the first of month M, every earlier month gets the
                    // display text with " sk" appended, and month M and later months do not.
                    if (mesicRok < mDatumUzav)
                    {
                        // The M/yyyy format has no leading zero, e.g. 3/R for March of year R.
                        row["mesic_zobr"] = mesicRok.ToString("M/yyyy") + " sk";
                    }
                    else
                    {
                        row["mesic_zobr"] = mesicRok.ToString("M/yyyy");
                    }


                    // Ordinals 1 to 18 follow the order of the select list, so adding or
                    // reordering a SQL column means shifting these indexes too.
                    row["poc_zam"] = GetNullOrData.GetDbDecimal(reader, 1);
                    row["zakl"] = GetNullOrData.GetDbDecimal(reader, 2);
                    row["osob"] = GetNullOrData.GetDbDecimal(reader, 3);
                    row["ved"] = GetNullOrData.GetDbDecimal(reader, 4);
                    row["pripl"] = GetNullOrData.GetDbDecimal(reader, 5);
                    row["odm"] = GetNullOrData.GetDbDecimal(reader, 6);
                    row["nahr"] = GetNullOrData.GetDbDecimal(reader, 7);
                    row["kum_rozp"] = GetNullOrData.GetDbDecimal(reader, 8);
                    row["kum_zam"] = GetNullOrData.GetDbDecimal(reader, 9);
                    row["kum_poc"] = GetNullOrData.GetDbDecimal(reader, 10);
                    row["zakl_pr"] = GetNullOrData.GetDbDecimal(reader, 11);
                    row["osob_pr"] = GetNullOrData.GetDbDecimal(reader, 12);
                    row["ved_pr"] = GetNullOrData.GetDbDecimal(reader, 13);
                    row["pripl_pr"] = GetNullOrData.GetDbDecimal(reader, 14);
                    row["odm_pr"] = GetNullOrData.GetDbDecimal(reader, 15);
                    row["nahr_pr"] = GetNullOrData.GetDbDecimal(reader, 16);
                    row["rozp"] = GetNullOrData.GetDbDecimal(reader, 17);
                    row["rozp_sum"] = GetNullOrData.GetDbDecimal(reader, 18);

                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();

            }
            // Rows keep the mesic order from the query, so December of the prior year comes last
            // even though its date is the earliest.
            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sloupce = new SestavaSloupce();
            // The three entries at the end carry formula text instead of read values: cf_pripl
            // sums ved and osob, cf_moon adds that to zakl, pripl, odm and nahr, and prum_mes_plat
            // divides cf_moon by poc_zam. IIF gives 0 when poc_zam is 0, so there is no division
            // by zero; cf_moon 90000 with poc_zam 3 gives 30000.
            sloupce
                .Add("mesic_zobr", typeof(String))
                .Add("mesic", typeof(DateTime))
                .Add("poc_zam", typeof(decimal))
                .Add("zakl", typeof(decimal))
                .Add("osob", typeof(decimal))
                .Add("ved", typeof(decimal))
                .Add("pripl", typeof(decimal))
                .Add("odm", typeof(decimal))
                .Add("nahr", typeof(decimal))
                .Add("kum_rozp", typeof(decimal))
                .Add("kum_zam", typeof(decimal))
                .Add("kum_poc", typeof(decimal))
                .Add("zakl_pr", typeof(decimal))
                .Add("osob_pr", typeof(decimal))
                .Add("ved_pr", typeof(decimal))
                .Add("pripl_pr", typeof(decimal))
                .Add("odm_pr", typeof(decimal))
                .Add("nahr_pr", typeof(decimal))
                .Add("rozp", typeof(decimal))
                .Add("rozp_sum", typeof(decimal))
                .Add("cf_pripl", typeof(decimal), "ved + osob")
                .Add("cf_moon", typeof(decimal), "zakl+cf_pripl+pripl+odm+nahr")
                .Add("prum_mes_plat", typeof(decimal), "IIF(poc_zam=0,0,cf_moon/poc_zam)")
            ;

            return sloupce;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable SeznamVykazu(Int32 arok, Int32 atyp)
        {
            // The atyp argument is overwritten with 1, so the query reads header rows of that type
            // whatever the caller passes.
            atyp = 1; // mzda
            // State carried across reader rows: s_Str and s_Skup accumulate text for the current
            // id, oldStr holds the previous row's id, and mb_Dalsi records whether any row was
            // read.
            string s_Str = null;
            string s_Skup = null;
            int? oldStr = null;
            int? str = null;
            bool mb_Dalsi = false;


            DataTable mTabulka = new DataTable();
            mTabulka.Columns.Add("text", typeof(String));
            mTabulka.Columns.Add("value", typeof(String));

            IDataReader reader = null;
            try
            {
                // Ordering by id, then poradi, makes all rows of one id arrive together and in
                // sequence; the grouping below depends on that.
                reader = SqlPrikaz.ExecuteReader("select id,str,skup_str, poradi from mzd_prostr_ur_hd where typ=" + atyp.ToString() + " and rok=" + arok.ToString() + " order by id, poradi");
                while (reader.Read())
                {
                    string sStr;
                    string sSkup;
                    int? lx;
                    // A NULL id makes this cast throw, and a NULL poradi makes .Value below throw.
                    str = (int)GetNullOrData.GetInt32(reader, 0);
                    sStr = GetNullOrData.GetString(reader, 1, "");
                    sSkup = GetNullOrData.GetString(reader, 2, "");
                    lx = GetNullOrData.GetInt32(reader, 3);
                    int poradi = lx.Value;

                    // When the id changes, the previous id's group is complete: _popis labels it,
                    // it is added as one list row with that id as value, and the accumulators are
                    // cleared for the new id.
                    if (oldStr != null && oldStr != str)
                    {
                        string popis = _popis((int)oldStr, s_Str, s_Skup);
                        DataRow radek = mTabulka.Rows.Add();
                        radek["text"] = popis.Trim();
                        radek["value"] = oldStr.ToString();

                        s_Str = null;
                        s_Skup = null;
                    }

                    sStr = sStr.Trim();
                    sSkup = sSkup.Trim();

                    if (sStr != null)
                    {
                        if (s_Str == null)
                        {
                            s_Str = sStr;
                        }
                        else
                        {
                            // Texts from consecutive rows of one id are joined with no separator,
                            // e.g. parts A1 and B2 give A1B2.
                            s_Str = s_Str + sStr;
                        }
                    }
                    if (sSkup != null)
                    {
                        if (s_Skup == null)
                        {
                            s_Skup = sSkup;
                        }
                        else
                        {
                            s_Skup = s_Skup + sSkup;
                        }
                    }

                    oldStr = str;
                    mb_Dalsi = true;
                }
                // The last group is still pending after the loop and is written here; with no rows
                // at all, one row with empty text and value "0" is added instead, so the list is
                // never empty.
                string retez = "";
                if (mb_Dalsi == true)
                {
                    retez = _popis((int)oldStr, s_Str, s_Skup);
                }
                else
                {
                    oldStr = 0;
                }
                DataRow mRadek = mTabulka.Rows.Add();
                mRadek["text"] = retez;
                mRadek["value"] = oldStr.ToString();
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }


            return mTabulka;
        }


        /// <summary>
        /// Builds a display label: the id left-aligned in five characters, followed by either the
        /// whole-organisation text or the ODDĚL. and ODBOR parts.
        /// </summary>
        private static string _popis(int al_Id, string as_Str, string as_Skup)
        {
            string popis = "";

            if (string.IsNullOrEmpty(as_Str))
            {
                as_Str = "";
            }
            else
            {
                // Single quotes are stripped only from the str text, not from skup.
                as_Str = as_Str.Replace("'", "").Trim();
            }

            if (string.IsNullOrEmpty(as_Skup))
            {
                as_Skup = "";
            }
            else
            {
                as_Skup = as_Skup.Trim();
            }

            // Padding with five spaces and then cutting to five characters left-aligns short ids,
            // so id 42 becomes "42   "; an id longer than five digits is cut to its first five.
            popis = (al_Id.ToString() + "     ").Substring(0, 5);

            // If both parts are empty, the label names the whole organisation. Otherwise each
            // non-empty part is appended, with three spaces between them when both exist, e.g. "42
            // ODDĚL.: X   ODBOR: Y".
            if ((as_Str == "") && (as_Skup == ""))
            {
                popis = popis + "CELÁ ORGANIZACE";
            }
            else
            {
                if (as_Str != "")
                {
                    popis = popis + "ODDĚL.: " + as_Str;
                }

                if (as_Skup != "")
                {
                    if (as_Str != "")
                    {
                        popis = popis + "   ";
                    }
                    popis = popis + "ODBOR: " + as_Skup;
                }
            }
            return popis;
        }


    }
}
