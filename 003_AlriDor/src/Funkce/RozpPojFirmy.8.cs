using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;
namespace AlriDor.Funkce
{
    /// <summary>
    /// Třída sloužící k rozpadu pojistného mezi více firem.
    /// </summary>
    public partial class RozpPojFirmy
    {
        /// <summary>
        /// Rozdělí zdravotní pojistné (ZP, ZPS) podniků z rozsahu ICO na střediska, pracovní kategorie nebo typy vazeb.
        /// </summary>
        /// <param name="ai_kod">999 nebo 989</param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk"></param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP</param>
        /// <param name="ab_prictizaokrrozd"></param>
        /// <param name="as_strzaokrrozd">středisko, ke kterému se přičítá zaokrouhlovací rozdíl</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        private bool RozdelNaPPSKZP_ViceICO(int ai_kod, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
            decimal ldc_m;
            decimal ldc_os_cislo;
            short ls_cislo_pom;
            short ls_kod;
            int li_id_podniku;
            int? li_doklad;
            int? li_vazby;
            int? li_vazby2;
            int? li_zp;
            int? li_prac_kateg = null;

            string ls_typ_vazby;
            string ls_typ_vazby2;
            string ls_prac_str;
            string ls_str;
            string ls_stredisko = String.Empty;
            string ls_prizn_aut;
            string ls_prac_str_pich;
            decimal ldc_celkem;
            decimal ldc_zaklad;
            decimal ldc_suma;


            // Everything below keys on the first day of the month, so any day within the month
            // selects the same period; the value is bound to every @datum parameter.
            ad_datum = ad_datum.PrvniDen();
            // A null split centre is normalised to "" so the later comparisons with "" treat "not
            // given" and "empty" alike.
            as_strzaokrrozd = as_strzaokrrozd == null ? "" : as_strzaokrrozd.Trim();

            // Only methods 1 to 4 are accepted; any other value sets as_err and throws, so the
            // method never returns false for a bad method.
            if (ai_zpusob != 1 && ai_zpusob != 2 && ai_zpusob != 3 && ai_zpusob != 4)
            {
                as_err = "uo_rozd_poj_firmy.of_RozdelNaPPSKZP_ViceICO(): Chybná identifikace způsobu rozpadu na střediska. " +
                    "Očekává se 1, 2, 3, nebo 4.";
                throw new NoticeException(as_err);
            }
            // Příprava cílového datatable.
            if (anv_data != null) anv_data.Dispose();
            anv_data = new DataTable();
            anv_data.Columns.Add("os_cislo", typeof(decimal));
            anv_data.Columns.Add("cislo_pom", typeof(Int16));
            anv_data.Columns.Add("str", typeof(string));
            anv_data.Columns.Add("prac_kateg", typeof(int));
            anv_data.Columns.Add("zp", typeof(int));
            anv_data.Columns.Add("zaklad", typeof(decimal));
            anv_data.Columns.Add("castka", typeof(decimal));
            anv_data.Columns.Add("id_podniku", typeof(int));
            anv_data.Columns.Add("id_vazby", typeof(int));
            anv_data.Columns.Add("typ_vazby", typeof(string));
            anv_data.Columns.Add("id_vazby2", typeof(int));
            anv_data.Columns.Add("typ_vazby2", typeof(string));
            // The default view is sorted by the full key; the rows themselves stay in insertion
            // order, which is company, then document, then the order of the helper table.
            anv_data.DefaultView.Sort = "os_cislo, cislo_pom,str,prac_kateg,zp,id_podniku,id_vazby,typ_vazby,id_vazby2,typ_vazby2";

            // Přpava pomocného datatable.
            DataTable lnv_pom = new DataTable();
            lnv_pom.Columns.Add("os_cislo", typeof(decimal));
            lnv_pom.Columns.Add("cislo_pom", typeof(Int16));
            lnv_pom.Columns.Add("str", typeof(string));
            lnv_pom.Columns.Add("prac_kateg", typeof(int));
            lnv_pom.Columns.Add("zp", typeof(int));
            lnv_pom.Columns.Add("zaklad", typeof(decimal));
            lnv_pom.Columns.Add("castka", typeof(decimal));
            lnv_pom.Columns.Add("id_vazby", typeof(int));
            lnv_pom.Columns.Add("typ_vazby", typeof(string));
            lnv_pom.Columns.Add("id_vazby2", typeof(int));
            lnv_pom.Columns.Add("typ_vazby2", typeof(string));
            lnv_pom.DefaultView.Sort = "os_cislo,cislo_pom,str,prac_kateg,zp,id_vazby,typ_vazby,id_vazby2,typ_vazby2";

            // Only valid companies whose id lies within id_min_podnik..id_max_podnik inclusive are
            // processed; with an empty range the result is an empty table and true.
            foreach (DataRow lr_row in Obecne.ViceIco.PlatnePodniky2().Rows)
            {
                li_id_podniku = Convert.ToInt32(lr_row["id"]);
                if (li_id_podniku >= id_min_podnik && li_id_podniku <= id_max_podnik)
                {

                    // IdPodniku and Init must be set per company before the rate fields are read,
                    // because idc_SazbaZdr and idc_SazbaZdrZPS are read after Init for that
                    // company.
                    IdPodniku = li_id_podniku;
                    // The company's start date decides which employee table is joined below:
                    // before it prac_zal, from it onward pracovnici.
                    DateTime ldt_dat_od_podniku = ViceIco.ObdobiPodniku(li_id_podniku, 0);
                    Init(ad_datum);

                    string lsql;

                    // Sestavení části SQLka pro zjištění přicházejících dat.
                    string lsql_vyber = "select a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2,sum(a.castka) from pichacky a, ciselnik b " +
                        string.Format("where a.kod=b.kod and a.id_podniku={0} and a.os_cislo=@os_cislo and a.cislo_pom=@cislo_pom and a.datum=@datum and (a.kod<900 or " +
                        "a.kod between 2800 and 2900 or a.kod between 3000 and 8999)", li_id_podniku);
                    decimal ldc_sazba;

                    // The code picks the rate and the employee line item that carries the
                    // individual base: 989 uses the special rate and item 904, 999 the general
                    // rate and item 902. Any other code throws on the first company in range.
                    switch (ai_kod)
                    {
                        case 989:
                            // The nullable rate is read with .Value, so a missing rate for the
                            // company throws here.
                            ldc_sazba = idc_SazbaZdrZPS.Value;
                            ls_kod = 904;
                            lsql_vyber = lsql_vyber + " and b.zap_zdrav in('1','2')";
                            break;
                        case 999:
                            ldc_sazba = idc_SazbaZdr.Value;
                            ls_kod = 902;
                            lsql_vyber = lsql_vyber + " and b.zap_zdrav in('1','2')";
                            break;
                        default:
                            throw new NoticeException("uo_rozd_poj_firmy.of_RozdelNaPPSKZP_VidceICO(): Chybný kód mzdové položky. Očekává se 989 nebo 999.");
                    }
                    lsql_vyber += " group by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2 order by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2";

                    // Příprava cyklu dle c_dokladu
                    lsql = string.Format("select c_dokladu,sum(castka) from pichacky where id_podniku = {0} and kod =@kod and " +
                        "datum =@datum and os_cislo = 0 group by c_dokladu", li_id_podniku);
                    ParametryPrikazu lpar = new ParametryPrikazu();
                    lpar.Add(new VelmeZo("kod", DbType.Int32, ai_kod));
                    lpar.Add(new VelmeZo("datum", DbType.Date, ad_datum));
                    using (IDataReader r_doklad = SqlPrikaz.ExecuteReader(lsql, lpar))
                    {
                        while (r_doklad.Read())
                        {
                            // A null c_dokladu gives a null document; for 999 with splitting by
                            // insurer the document is then used as the insurer key (zp).
                            li_doklad = GetNullOrData.GetInt32(r_doklad, 0);
                            // A null sum is taken as 0, so a document with no amount still
                            // produces rows whose rounding difference is the negative of their
                            // sum.
                            ldc_celkem = GetNullOrData.GetDecimal(r_doklad, 1, 0);

                            // Before the company start date employee membership comes from
                            // prac_zal, which is matched on date; from the start date it comes
                            // from pracovnici, which has no date condition.
                            if (ad_datum < ldt_dat_od_podniku)
                            {
                                lsql = "select a.os_cislo,a.cislo_pom,c.zaklad_firma,a.prac_str,a.prac_kateg,b.str,c.prizn_aut,c.prac_str  from pom_mes a, telegram b, pichacky c, prac_zal d  " +
                                    "where a.os_cislo=b.os_cislo and a.datum=b.datum and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=d.os_cislo and a.datum=d.datum and " +
                                    string.Format("      d.id_podniku={0} and a.datum=@datum and a.os_cislo<>0 and c.kod=@kod and c_dokladu=@doklad order by a.os_cislo asc, a.cislo_pom asc", li_id_podniku);
                            }
                            else
                            {
                                lsql = "select a.os_cislo,a.cislo_pom,c.zaklad_firma,a.prac_str,a.prac_kateg,b.str,c.prizn_aut,c.prac_str from pom_mes a, telegram b, pichacky c, pracovnici d " +
                                    "where a.os_cislo=b.os_cislo and a.datum=b.datum and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=d.os_cislo and " +
                                    string.Format("      d.id_podniku={0} and a.datum=@datum and a.os_cislo<>0 and c.kod=@kod and c_dokladu=@doklad order by a.os_cislo asc, a.cislo_pom asc", li_id_podniku);
                            }

                            ParametryPrikazu lpar2 = new ParametryPrikazu();
                            lpar2.Add(new VelmeZo("datum", DbType.Date, ad_datum));
                            lpar2.Add(new VelmeZo("kod", DbType.Int32, ls_kod));
                            lpar2.Add(new VelmeZo("doklad", DbType.Int32, li_doklad));
                            using (IDataReader r_data = SqlPrikaz.ExecuteReader(lsql, lpar2))
                            {
                                while (r_data.Read())
                                {
                                    ldc_os_cislo = GetNullOrData.GetDecimal(r_data, 0, 0);
                                    // A null employment number becomes -1 and is kept as a real
                                    // key value in the helper table.
                                    ls_cislo_pom = GetNullOrData.GetInt16(r_data, 1, -1);
                                    ldc_zaklad = GetNullOrData.GetDecimal(r_data, 2, 0);
                                    ls_prac_str = GetNullOrData.GetString(r_data, 3).SafeTrim();
                                    li_prac_kateg = GetNullOrData.GetInt16(r_data, 4);
                                    ls_str = GetNullOrData.GetString(r_data, 5);
                                    ls_prizn_aut = GetNullOrData.GetString(r_data, 6).SafeTrim();
                                    ls_prac_str_pich = GetNullOrData.GetString(r_data, 7).SafeTrim();
                                    // Without splitting by job category the category is cleared
                                    // before the key is built, so all categories of one employee
                                    // merge into one row.
                                    if (!ab_dlepk) li_prac_kateg = null; // Pracovně kategorie se nemá dělit.

                                    if (ab_dlezp)
                                    {
                                        // ZP se má dělit.
                                        li_zp = li_doklad == null ? (int?)null : (Int16)li_doklad;

                                    }
                                    else
                                    {
                                        // ZP se nemá dělit.
                                        li_zp = null;
                                    }

                                    // Methods 1 and 2 always take this branch; methods 3 and 4
                                    // take it only for lines not marked "v" in prizn_aut, and
                                    // those lines are grouped by the time-sheet cost centre
                                    // without link types.
                                    if (ai_zpusob == 1 || ai_zpusob == 2 || ls_prizn_aut != "v")
                                    {
                                        // ai_zpusob 1= střediska , 2= prac. kategorie
                                        if (ldc_zaklad != 0)
                                        {
                                            // Není to nula.
                                            // Nejdříve vyřešení tabulky pomocné.
                                            if (ai_zpusob == 1)
                                            {
                                                // Střediska
                                                ls_stredisko = ls_str;
                                            }
                                            else if (ai_zpusob == 2)
                                            {
                                                // Prac. kateg.
                                                ls_stredisko = ls_prac_str;
                                            }
                                            else
                                            {
                                                // Typ vazby
                                                ls_stredisko = ls_prac_str_pich;
                                            }
                                            // The key is built as a DataTable.Select filter: nulls
                                            // need "is null" because "= null" never matches, and
                                            // quotes in text values are doubled so a cost centre
                                            // containing ' does not break the expression.
                                            string lfind = String.Format("os_cislo={0} and cislo_pom={1}", ldc_os_cislo, ls_cislo_pom);

                                            // These rows leave the link columns empty, but the
                                            // filter does not test them, so a row added by the
                                            // link-type branch with the same centre, category and
                                            // insurer can be matched and its base increased.
                                            if (ls_stredisko == null) lfind = lfind + " and str is null";
                                            else lfind = lfind + " and str='" + ls_stredisko.Replace("'", "''") + "'";

                                            if (li_prac_kateg == null) lfind = lfind + " and prac_kateg is null";
                                            else lfind = lfind + string.Format(" and prac_kateg={0}", li_prac_kateg);

                                            if (li_zp == null) lfind = lfind + " and zp is null";
                                            else lfind = lfind + string.Format(" and zp={0}", li_zp);

                                            DataRow[] lr_finds = lnv_pom.Select(lfind);

                                            if (lr_finds.Length == 0)
                                            {
                                                // Žadný nález.
                                                DataRow lnv_new = lnv_pom.Rows.Add();

                                                lnv_new["os_cislo"] = ldc_os_cislo;
                                                lnv_new["cislo_pom"] = ls_cislo_pom;
                                                lnv_new["str"] = ls_stredisko;
                                                if (li_prac_kateg != null) lnv_new["prac_kateg"] = li_prac_kateg;
                                                if (li_zp != null) lnv_new["zp"] = li_zp;
                                                lnv_new["zaklad"] = ldc_zaklad;
                                                lnv_new["castka"] = 0;
                                            }
                                            else
                                            {
                                                // Nález.
                                                lr_finds[0]["zaklad"] = lr_finds[0]["zaklad"].SafeDecimal() + ldc_zaklad;
                                            }
                                            // The row is done; the link-type split below is
                                            // skipped for it.
                                            continue;
                                        }

                                    }
                                    // Link-type split: the employee base ldc_zaklad is spread over
                                    // the time-sheet groups by their summed amounts. The largest
                                    // group takes any difference between those amounts and the
                                    // base.
                                    if (ai_zpusob == 3 || ai_zpusob == 4)
                                    {
                                        // ldc_suma collects the time-sheet amounts for this
                                        // employee line; ll_curr and ldc_curr track the row that
                                        // received the largest single amount.
                                        ldc_suma = 0;
                                        int? ll_curr = null;
                                        decimal? ldc_curr = null;

                                        // Zjištění vazeb z píchaček.
                                        ParametryPrikazu lpar_tel = new ParametryPrikazu();
                                        lpar_tel.Add(new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo));
                                        lpar_tel.Add(new VelmeZo("cislo_pom", DbType.Int16, ls_cislo_pom));
                                        lpar_tel.Add(new VelmeZo("datum", DbType.Date, ad_datum));
                                        // The same reader query runs once per employee line; the
                                        // company id is built into the SQL text and the employee,
                                        // employment and date are bound as parameters.
                                        using (IDataReader r_data1 = SqlPrikaz.ExecuteReader(lsql_vyber, lpar_tel))
                                        {
                                            
                                            while (r_data1.Read())
                                            {
                                                ls_stredisko = GetNullOrData.GetString(r_data1, 0).SafeTrim();
                                                li_vazby = GetNullOrData.GetInt32(r_data1, 1);
                                                ls_typ_vazby = GetNullOrData.GetString(r_data1, 2).SafeTrim();
                                                li_vazby2 = GetNullOrData.GetInt32(r_data1, 3);
                                                ls_typ_vazby2 = GetNullOrData.GetString(r_data1, 4).SafeTrim();
                                                ldc_m = GetNullOrData.GetDecimal(r_data1, 5, 0);
                                                // Method 3 keeps only the cost centre; link ids and
                                                // types are cleared so that rows differing only in
                                                // link type merge.
                                                if (ai_zpusob != 4)
                                                {
                                                    li_vazby = null;
                                                    ls_typ_vazby = null;
                                                    li_vazby2 = null;
                                                    ls_typ_vazby2 = null;
                                                }
                                                ldc_suma = ldc_suma + ldc_m;

                                                // Proved'me nalezení shod a pokud nejsou provedeme přidání.
                                                string lfind = String.Format("os_cislo={0} and cislo_pom={1}", ldc_os_cislo, ls_cislo_pom);

                                                if (ls_stredisko == null) lfind = lfind + " and str is null";
                                                else lfind = lfind + " and str='" + ls_stredisko.Replace("'", "''") + "'";

                                                if (li_vazby == null) lfind = lfind + " and id_vazby is null";
                                                else lfind = lfind + string.Format(" and id_vazby={0}", li_vazby);

                                                if (ls_typ_vazby == null) lfind = lfind + " and typ_vazby is null";
                                                else lfind = lfind + " and typ_vazby='" + ls_typ_vazby.Replace("'", "''") + "'";

                                                if (li_vazby2 == null) lfind = lfind + " and id_vazby2 is null";
                                                else lfind = lfind + string.Format(" and id_vazby2={0}", li_vazby2);

                                                if (ls_typ_vazby2 == null) lfind = lfind + " and typ_vazby2 is null";
                                                else lfind = lfind + " and typ_vazby2='" + ls_typ_vazby2.Replace("'", "''") + "'";

                                                if (li_prac_kateg == null) lfind = lfind + " and prac_kateg is null";
                                                else lfind = lfind + string.Format(" and prac_kateg={0}", li_prac_kateg);

                                                DataRow[] lr_finds = lnv_pom.Select(lfind);
                                                DataRow lnv_curr = null;
                                                if (lr_finds.Length == 0)
                                                {
                                                    // Žadný nález.

                                                    lnv_curr = lnv_pom.Rows.Add();
                                                    lnv_curr["os_cislo"] = ldc_os_cislo;
                                                    lnv_curr["cislo_pom"] = ls_cislo_pom;
                                                    lnv_curr["str"] = ls_stredisko;
                                                    lnv_curr["id_vazby"] = li_vazby.Int32OrDbNull();
                                                    lnv_curr["typ_vazby"] = ls_typ_vazby.StringOrDbNull();
                                                    lnv_curr["id_vazby2"] = li_vazby2.Int32OrDbNull();
                                                    lnv_curr["typ_vazby2"] = ls_typ_vazby2.StringOrDbNull();
                                                    lnv_curr["prac_kateg"] = li_prac_kateg.Int32OrDbNull();
                                                    lnv_curr["zp"] = li_zp.Int32OrDbNull();
                                                    lnv_curr["zaklad"] = ldc_m;
                                                    lnv_curr["castka"] = 0;
                                                }
                                                else
                                                {
                                                    // Nález.
                                                    lnv_curr = lr_finds[0];
                                                    lnv_curr["zaklad"] = lr_finds[0]["zaklad"].SafeDecimal() + ldc_m;
                                                }

                                                // The row is chosen by the largest amount in this
                                                // query and not by the row's accumulated base; ties
                                                // keep the first row found.
                                                if (ldc_curr != null && ldc_m <= ldc_curr) continue;
                                                // A row index is stored rather than the row itself;
                                                // it remains valid because rows are only added while
                                                // the helper table is being filled.
                                                ll_curr = lnv_pom.Rows.IndexOf(lnv_curr);
                                                ldc_curr = ldc_m;
                                            }
                                        }
                                        // No time-sheet group was found, so the whole base goes to
                                        // one row on the employee's pom_mes cost centre. This row
                                        // is always added and never merged with an existing row.
                                        if (ll_curr == null)
                                        {
                                            // Žádný typ_vazby nebyl dopočten.
                                            DataRow lnv_new = lnv_pom.Rows.Add();
                                            lnv_new["os_cislo"] = ldc_os_cislo;
                                            lnv_new["cislo_pom"] = ls_cislo_pom;
                                            lnv_new["str"] = ls_prac_str;
                                            lnv_new["prac_kateg"] = li_prac_kateg.Int16OrDbNull();
                                            lnv_new["zp"] = li_zp.Int16OrDbNull();
                                            lnv_new["zaklad"] = ldc_zaklad - ldc_suma;
                                            lnv_new["castka"] = 0;
                                        }
                                        else if (ldc_suma != ldc_zaklad)
                                        {

                                            // Některý typ vazby byl dopočten, ale součet nesouhlasí s celkem.
                                            lnv_pom.Rows[(int)ll_curr]["zaklad"] = lnv_pom.Rows[(int)ll_curr]["zaklad"].SafeDecimal() + (ldc_zaklad - ldc_suma);
                                        }

                                    }
                                }

                            }
                            // Rounding pass: each row's amount is its base times the rate, rounded
                            // by ZdrPojSK. ll_main marks the row that receives the rounding
                            // difference.
                            ldc_suma = 0;
                            int? ll_main = null;
                            decimal? ldc_main = null;
                            for (int ii = 0; ii < lnv_pom.Rows.Count; ii++)
                            {
                                ldc_m = TCastka.ZdrPojSK((lnv_pom.Rows[ii]["zaklad"].SafeDecimal(0) * ldc_sazba));
                                lnv_pom.Rows[ii]["castka"] = ldc_m;
                                ldc_suma = ldc_suma + ldc_m;
                                // Only a strictly larger amount replaces the candidate, so ties
                                // keep the earlier row.
                                if (ldc_main != null && ldc_m <= ldc_main) continue;
                                // With a preferred centre given, only rows with exactly that
                                // centre can be chosen, compared after trim and with case kept;
                                // otherwise any row can. For example, with "Z" requested and no
                                // row on centre Z, ll_main stays null.
                                if (as_strzaokrrozd == "" || as_strzaokrrozd == lnv_pom.Rows[ii]["str"].SafeString())
                                {
                                    ll_main = ii;
                                    ldc_main = ldc_m;
                                }

                            }
                            // kontrola přičtení odchylky z ZP.
                            if (ldc_suma != ldc_celkem)
                            {
                                // With the difference added to the result, it is added to the
                                // chosen row and no new row is created. Without a chosen row it
                                // falls through to a separate difference row.
                                if (ab_prictizaokrrozd && (ll_main != null))
                                {
                                    // Přičítám kde ukáže na výsledku.
                                    lnv_pom.Rows[(int)ll_main]["castka"] = lnv_pom.Rows[(int)ll_main]["castka"].SafeDecimal() + (ldc_celkem - ldc_suma);
                                }
                                else
                                {
                                    // Without a target row, the key for the difference row is
                                    // looked up: the given or default cost centre, and the job
                                    // category and insurer only if those splits are on.
                                    if (ll_main == null)
                                    {
                                        // Největší záznam nebyl nalezen.
                                        if (as_strzaokrrozd != "")
                                        {
                                            ls_stredisko = as_strzaokrrozd;
                                        }
                                        else
                                        {
                                            // The lookup helpers report failure through as_err,
                                            // and failure is turned into an exception, so the
                                            // method still never returns false.
                                            if (zjistiStr(ad_datum, ref ls_stredisko, ref as_err) == false) throw new NoticeException(as_err);
                                        }

                                        if (ab_dlepk)
                                        {
                                            // Pracovně kategorie se má dělit.
                                            if (zjistiPK(ad_datum, ref li_prac_kateg, ref as_err) == false) throw new NoticeException(as_err);
                                        }
                                        else
                                        {
                                            // Pracovně kategorie se nemá dělit.
                                            li_prac_kateg = null;
                                        }

                                        // The insurer of the difference row is looked up only for
                                        // code 999; for 989 it stays empty even when splitting by
                                        // insurer is requested.
                                        if (ab_dlezp && (ai_kod == 999))
                                        {
                                            // ZP se má dělit.
                                            li_zp = li_doklad;
                                            if (zjistiZP(ad_datum, ref li_zp, ref as_err) == false) throw new NoticeException(as_err);
                                        }
                                        else
                                        {
                                            // ZP se nemá dělit.
                                            li_zp = null;
                                        }
                                        li_vazby = null;
                                        ls_typ_vazby = null;
                                        li_vazby2 = null;
                                        ls_typ_vazby2 = null;

                                    }
                                    else
                                    {
                                        // The preferred centre overrides the centre of the chosen
                                        // row, while the other keys are copied from that row.
                                        if (as_strzaokrrozd != "")
                                        {
                                            ls_stredisko = as_strzaokrrozd;
                                        }
                                        else
                                        {
                                            ls_stredisko = lnv_pom.Rows[(int)ll_main]["str"].SafeString();
                                        }
                                        li_prac_kateg = lnv_pom.Rows[(int)ll_main]["prac_kateg"].SafeInt16();
                                        li_vazby = lnv_pom.Rows[(int)ll_main]["id_vazby"].SafeInt32();
                                        ls_typ_vazby = lnv_pom.Rows[(int)ll_main]["typ_vazby"].SafeString();
                                        li_vazby2 = lnv_pom.Rows[(int)ll_main]["id_vazby2"].SafeInt32();
                                        ls_typ_vazby2 = lnv_pom.Rows[(int)ll_main]["typ_vazby2"].SafeString();
                                        li_zp = lnv_pom.Rows[(int)ll_main]["zp"].SafeInt32();
                                    }
                                    // The difference row has a zero base and the difference as its
                                    // amount. Employee and employment stay null, so it is one row
                                    // per document and not per person.
                                    DataRow lnv_new = lnv_pom.Rows.Add();
                                    lnv_new["str"] = ls_stredisko;
                                    lnv_new["id_vazby"] = li_vazby.Int32OrDbNull();
                                    lnv_new["typ_vazby"] = ls_typ_vazby.StringOrDbNull();
                                    lnv_new["id_vazby2"] = li_vazby2.Int32OrDbNull();
                                    lnv_new["typ_vazby2"] = ls_typ_vazby2.StringOrDbNull();
                                    lnv_new["prac_kateg"] = li_prac_kateg.Int16OrDbNull();
                                    lnv_new["zp"] = li_zp.Int16OrDbNull();
                                    lnv_new["zaklad"] = 0;
                                    lnv_new["castka"] = (ldc_celkem - ldc_suma);
                                }
                            }

                            // The document's rows are copied into the result with the company id
                            // added. Clearing afterwards makes sure the next document starts its
                            // grouping and rounding from nothing.
                            for (int ii = 0; ii < lnv_pom.Rows.Count; ii++)
                            {
                                DataRow lnv_new = anv_data.Rows.Add();
                                lnv_new["os_cislo"] = lnv_pom.Rows[ii]["os_cislo"];
                                lnv_new["cislo_pom"] = lnv_pom.Rows[ii]["cislo_pom"];
                                lnv_new["str"] = lnv_pom.Rows[ii]["str"];
                                lnv_new["id_vazby"] = lnv_pom.Rows[ii]["id_vazby"];
                                lnv_new["typ_vazby"] = lnv_pom.Rows[ii]["typ_vazby"];
                                lnv_new["id_vazby2"] = lnv_pom.Rows[ii]["id_vazby2"];
                                lnv_new["typ_vazby2"] = lnv_pom.Rows[ii]["typ_vazby2"];
                                lnv_new["prac_kateg"] = lnv_pom.Rows[ii]["prac_kateg"];
                                lnv_new["zp"] = lnv_pom.Rows[ii]["zp"];
                                lnv_new["zaklad"] = lnv_pom.Rows[ii]["zaklad"];
                                lnv_new["castka"] = lnv_pom.Rows[ii]["castka"];
                                lnv_new["id_podniku"] = li_id_podniku;
                            }
                            lnv_pom.Rows.Clear();
                        }
                    }
                }
            }
            return true;
        }
        #region RozdelAKompatibiliyTypMethodyPBOuklien

        [PBProxyMethod]
        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_dledisp">TRUE = rozdělit podle typu sociálního pojištění (zatížení záloh v bancích)</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_dispzaokrrozd">Pokud jsou DISP rozděleny na více ICO, toto slouží k zaokrouhlení pokud je vyplněno')</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        public bool Rozdel(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, string as_typ_soc_poj, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {

            // The range is stored in fields because the split works company by company within it;
            // the period refresh uses only the lower bound of the range.
            this.id_min_podnik = id_min_podnik; this.id_max_podnik = id_max_podnik;
            Globals.AktObdobi_Refresh(id_min_podnik);
            DataTable lnv_data = null;
            bool lb_ret = RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_dledisp, ab_prictizaokrrozd, as_strzaokrrozd, as_dispzaokrrozd, as_typ_soc_poj, ref lnv_data, ref as_err);
            // The legacy client receives the table serialised as a string and not as an object.
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);
            return lb_ret;
        }



        [PBProxyMethod]
        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_dledisp">TRUE = rozdělit podle typu sociálního pojištění (zatížení záloh v bancích)</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_dispzaokrrozd">Pokud jsou DISP rozděleny na více ICO, toto slouží k zaokrouhlení pokud je vyplněno')</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        public bool Rozdel(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {

            this.id_min_podnik = id_min_podnik; this.id_max_podnik = id_max_podnik;
            Globals.AktObdobi_Refresh(id_min_podnik);
            DataTable lnv_data = null;
            bool lb_ret = RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_dledisp, ab_prictizaokrrozd, as_strzaokrrozd, as_dispzaokrrozd, "", ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }


        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_dledisp">TRUE = rozdělit podle typu sociálního pojištění (zatížení záloh v bancích)</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_dispzaokrrozd">Pokud jsou DISP rozděleny na více ICO, toto slouží k zaokrouhlení pokud je vyplněno')</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public bool RozdelStatic(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            Globals.AktObdobi_Refresh(id_min_podnik);
            // A new instance is used so that the range fields and the per-company state set by
            // Init do not affect the instance the call is made on.
            RozpPojFirmy lc_this = new RozpPojFirmy();
            lc_this.id_min_podnik = id_min_podnik; lc_this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            bool lb_ret = lc_this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_dledisp, ab_prictizaokrrozd, as_strzaokrrozd, as_dispzaokrrozd, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_dledisp">TRUE = rozdělit podle typu sociálního pojištění (zatížení záloh v bancích)</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_dispzaokrrozd">Pokud jsou DISP rozděleny na více ICO, toto slouží k zaokrouhlení pokud je vyplněno')</param>
        /// <param name="as_typ_soc_poj">typ sociálního distribučního pojištění v kombinaci P#.#, J#.#, U#.#, F kde # jsou čísla</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public bool RozdelStatic(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, string as_typ_soc_poj, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            Globals.AktObdobi_Refresh(id_min_podnik);
            RozpPojFirmy lc_this = new RozpPojFirmy();
            lc_this.id_min_podnik = id_min_podnik; lc_this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            bool lb_ret = lc_this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_dledisp, ab_prictizaokrrozd, as_strzaokrrozd, as_dispzaokrrozd, as_typ_soc_poj, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public bool Rozdel(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            Globals.AktObdobi_Refresh(id_min_podnik);
            this.id_min_podnik = id_min_podnik; this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            // Without a social-insurance type an empty string is passed, so this overload has the
            // same effect as passing "" to the variant that takes a type.
            bool lb_ret = RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp,  ab_prictizaokrrozd, as_strzaokrrozd, String.Empty, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_typ_soc_poj">typ sociálního distribučního pojištění v kombinaci P#.#, J#.#, U#.#, F kde # jsou čísla</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public bool Rozdel(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_typ_soc_poj, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            Globals.AktObdobi_Refresh(id_min_podnik);
            this.id_min_podnik = id_min_podnik; this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            bool lb_ret = RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public static bool RozdelStatic(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            // Static entry point: it works on its own new instance, so the settings of one call
            // are not shared with another.
            Globals.AktObdobi_Refresh(id_min_podnik);
            RozpPojFirmy lc_this = new RozpPojFirmy();
            lc_this.id_min_podnik = id_min_podnik; lc_this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            bool lb_ret = lc_this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp,  ab_prictizaokrrozd, as_strzaokrrozd, String.Empty, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        /// <summary>
        /// Rozdělí pojistné na střediska, pracovní kategorie, typy vazeb nebo pracovní kategorie+typy vazeb (ZP (ZPS))
        /// </summary>
        /// <param name="id_min_podnik">ICO od</param>
        /// <param name="id_max_podnik">ICO do</param>
        /// <param name="ai_kod">989 nebo 999</param>
        /// <param name="as_co"></param>
        /// <param name="ai_zpusob">1= střediska , 2= prac. kategorie , 3= typ vazby , 4= typ vazby + prac. kategorie</param>
        /// <param name="ad_datum"></param>
        /// <param name="ab_dlepk">TRUE = rozdělit podle pracovní kategorie, FALSE = ne</param>
        /// <param name="ab_dlezp">TRUE = rozdělit podle ZP, FALSE = ne</param>
        /// <param name="ab_prictizaokrrozd">TRUE = zaokrouhlit</param>
        /// <param name="as_strzaokrrozd">"" nebo 'Z', '1', '3'</param>
        /// <param name="as_typ_soc_poj">typ sociálního distribučního pojištění v kombinaci P#.#, J#.#, U#.#, F kde # jsou čísla</param>
        /// <param name="anv_data"></param>
        /// <param name="as_err"></param>
        /// <returns></returns>
        [PBProxyMethod]
        public static bool RozdelStatic(int id_min_podnik, int id_max_podnik, int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_typ_soc_poj, [PBProxyType(typeof(DataTable))] ref string anv_data, ref string as_err)
        {
            Globals.AktObdobi_Refresh(id_min_podnik);
            RozpPojFirmy lc_this = new RozpPojFirmy();
            lc_this.id_min_podnik = id_min_podnik; lc_this.id_max_podnik = id_max_podnik;
            // C#
            DataTable lnv_data = null;
            bool lb_ret = lc_this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref lnv_data, ref as_err);
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(lnv_data, TypyExplicit);
            // Čištění v C#
            lnv_data.Dispose(); GC.SuppressFinalize(lnv_data);

            return lb_ret;
        }

        #endregion
    }
}
