/*
 * Compares the hours recorded for an employee's employment relation and period with the hours
 * already split onto product codes, and edits rows of the smenovnice table. Rozkont reads its
 * parameters once, when it is built. _rozkontovatPodle then picks the hour source for each
 * employee, relation and period: dch_sumace for "d", pichacky otherwise. _k_rozkontu runs that
 * query and builds three result tables. Each public method loads the split rows through
 * Rozkontovano, runs _k_rozkontu again and returns one of the three tables. Smenovnice has static
 * statements that build SQL text by joining values formatted with SqlPrikaz.ValueToString, and one
 * step that halves or clears hours for half days.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System.Linq;
using AlriDor.Exceptions;
using System.Web.Caching;

namespace AlriDor.ZakSpec
{
    public class Rozkont
    {
        /// <summary>
        /// Set when parameter DochazkaVsem equals "a". In "d" mode it sends every employee to
        /// dch_sumace without reading the doch_karta flag.
        /// </summary>
        private bool _ib_dochazka_vsem;
        /// <summary>
        /// Set when parameter "PoPoměrech" equals "a". It makes doch_karta come from the employment
        /// relation instead of from the employee record.
        /// </summary>
        private bool _ib_po_pomerech;
      
        /// <summary>
        /// Holds parameter "rozkont" for Globals.AktObdobi. Only "m" and "d" are handled; any other
        /// value makes _rozkontovatPodle return an empty string, and the pichacky query is then
        /// used.
        /// </summary>
        private string _isRozkont = String.Empty;

        public Rozkont()
        {
            // Parameters are read only here, so an instance keeps the values it saw when it was
            // created.
            _init();
        }

        private void _init()
        {
            
            string ls_value = String.Empty;
            _isRozkont = Funkce.Parametr_cti.Get("rozkont", Globals.AktObdobi, 0);
            ls_value = Parametry.ParametrCti("DochazkaVsem");
            _ib_dochazka_vsem = ls_value == "a" ? true : false;

            _ib_po_pomerech = Parametry.ParametrCti("PoPoměrech") == "a" ? true : false;
        }

        /// <summary>
        /// Returns "d" (use dch_sumace), "m" (use pichacky) or an empty string when _isRozkont is
        /// neither. Results are cached for 30 seconds under a key built from the three arguments.
        /// </summary>
        private string _rozkontovatPodle(decimal adc_os_cislo, Int16 cislo_pom, DateTime obdobi)
        {
            // The key is os_cislo, "_", cislo_pom, "_" and the period's ToString text. For
            // example, employee 1234 with relation 1 gives "1234_1_" followed by the period text,
            // so the key depends on the current culture's date format.
            var cached = CacheInfo.GetItemFromCache(adc_os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi.ToString());
            if (cached != null)
            {
                return cached.ToString();
            }

            // Only a placeholder; the GetPolozky calls replace it through their out parameter.
            object[] ao_polozky = new object[1];

            /**
             * m (Mzdu)
             * d (Dochazky)
             * 
             * podle nastaveni parametru rozkont by mel brat zaznamy z piChacky / dch_sumace
             */

            string ls_rozkontovat = String.Empty;
            string ls_doch_karta = String.Empty;

            if (_isRozkont == "m")
            {
                ls_rozkontovat = "m";
            }
            else if (_isRozkont == "d")
            {
                // This early return skips the cache write at the end, so the "DochazkaVsem" case
                // is never cached.
                if (_ib_dochazka_vsem)
                {
                    return "d";
                }

                if (_ib_po_pomerech)
                {
                    // Reads doch_karta of this relation as valid for the given period.
                    Funkce.Prac_pom.GetPolozky(adc_os_cislo, cislo_pom, new string[] { "doch_karta" }, obdobi, out ao_polozky);
                    if (ao_polozky[0] != null && ao_polozky[0] != DBNull.Value)
                    {
                        ls_doch_karta = ao_polozky[0].ToString().Trim();
                    }
                }
                else
                {
                    // For the current period or later, doch_karta comes from the employee record.
                    // Earlier periods read the row stored in pom_zal for that relation and date.
                    if (obdobi >= Globals.AktObdobi)
                    {

                        Funkce.Pracovnik.GetPolozky(adc_os_cislo, new string[] { "doch_karta" }, out ao_polozky);

                        if (ao_polozky[0] != null && ao_polozky[0] != DBNull.Value)
                        {
                            ls_doch_karta = ao_polozky[0].ToString().Trim();
                        }
                    }
                    else
                    {
                        var parametry = new ParametryPrikazu() { 
                            new Data.VelmeZo( "os_cislo", adc_os_cislo),
                            new Data.VelmeZo( "cislo_pom", cislo_pom),
                            new Data.VelmeZo( "obdobi", obdobi)
                        };
                        // The default is an empty string when no row matches, and that empty
                        // string ends in "m".
                        ls_doch_karta = SqlPrikaz.ExecuteScalarString("select doch_karta from pom_zal where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@obdobi", parametry, "");
                    }
                }

                // Only "a", after trimming, selects "d"; null, an empty string or any other text
                // gives "m".
                if (ls_doch_karta.Trim() == "a")
                {
                    ls_rozkontovat = "d";
                }
                else
                {
                    ls_rozkontovat = "m";
                }
            }

            // The value stored can also be an empty string, when _isRozkont is neither "m" nor
            // "d".
            CacheInfo.AddItemToCache(adc_os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi.ToString(), ls_rozkontovat, DateTime.Now.AddSeconds(30), CacheItemPriority.Normal);

            return ls_rozkontovat;
        }

        /// <summary>
        /// Builds k_rozkontu (hours per code from the chosen source, with the split amount and the
        /// difference), dt_kody (distinct codes with names) and dt_chyby (codes where more was
        /// split than recorded). dt_rozkontovano must have columns kod and hodiny; it is read but
        /// not replaced. It returns the number of rows in k_rozkontu and sets ab_podle_dochazky to
        /// true when dch_sumace was used.
        /// </summary>
        private int _k_rozkontu(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi, ref DataTable dt_rozkontovano,
                                out DataTable k_rozkontu, out DataTable dt_kody, out DataTable dt_chyby,
                                ref bool ab_podle_dochazky)
        {
            int li_kod;
            decimal ld_k_rozkontu, ld_rozkontovano, ld_rozdil;
            string ls_zpusob, ls_nazev;
            List<Tuple<int, decimal>> list = new List<Tuple<int, decimal>>();

            k_rozkontu = new DataTable();
            k_rozkontu.Columns.Add("kod", typeof(int));
            k_rozkontu.Columns.Add("nazev", typeof(string));
            k_rozkontu.Columns.Add("k_rozkontu", typeof(decimal));
            k_rozkontu.Columns.Add("rozkontovano", typeof(decimal));
            k_rozkontu.Columns.Add("rozdil", typeof(decimal));

            dt_kody = new DataTable();
            dt_kody.Columns.Add("kod", typeof(int));
            dt_kody.Columns.Add("nazev", typeof(string));
            dt_kody.Columns.Add("cely_nazev", typeof(string));

            dt_chyby = new DataTable();
            dt_chyby.Columns.Add("kod", typeof(int));
            dt_chyby.Columns.Add("hodiny", typeof(decimal));

            // Both results are pasted unchanged into "P.kod in(...)", so they must be
            // comma-separated code lists. An empty result leaves its OR clause out.
            string ls_dpp = Funkce.F_PojemInseqSep.Get("DPP", ",", false);
            string ls_dpc = Funkce.F_PojemInseqSep.Get("DPČ", ",", false);

            // Both queries cover codes 100–169 plus the extra lists, grouped by code and ciselnik
            // meaning. Only the pichacky query leaves out rows with zero hours.
            String sql = "select P.kod, C.vyznam, sum(P.hodiny) from pichacky P, ciselnik C where P.kod=C.kod and P.hodiny <> 0 and " +
                              "P.os_cislo=@os_cislo  and " +
                              "((P.kod between 100 and 169) " + (ls_dpp.Length > 0 ? " OR P.kod in(" + ls_dpp + ")" : "") + 
                                      (ls_dpc.Length > 0 ? " OR P.kod in(" + ls_dpc + ")" : "") + ")  and " +
                              "P.cislo_pom=@cislo_pom and " +
                              "P.datum=@obdobi group by P.kod, C.vyznam";


            String sqlDochazka = "select P.kod, C.vyznam, sum(P.hodiny) from dch_sumace P, ciselnik C where P.kod=C.kod and P.os_cislo=@os_cislo  and " +
                                 "((P.kod between 100 and 169) " + (ls_dpp.Length > 0 ? " OR P.kod in(" + ls_dpp + ")" : "") +
                                         (ls_dpc.Length > 0 ? " OR P.kod in(" + ls_dpc + ")" : "") + ")  and " +
                                 "P.cislo_pom=@cislo_pom and " +
                                 "P.datum=@obdobi group by P.kod, C.vyznam";



            String sqlQuery;

            // When the source is "d" the dch_sumace query runs; "m" and an empty string both fall
            // through to pichacky.
            if (_rozkontovatPodle(adc_os_cislo, ai_cislo_pom, ad_obdobi) == "d")
            {
                sqlQuery = sqlDochazka;
                ab_podle_dochazky = true;
            }
            else
            {
                sqlQuery = sql;
                ab_podle_dochazky = false;
            }

            var psqlp = new ParametryPrikazu() {
                new Data.VelmeZo( "os_cislo", adc_os_cislo),
                new Data.VelmeZo( "cislo_pom", ai_cislo_pom),
                new Data.VelmeZo( "obdobi", ad_obdobi)
            };

            using (var r = SqlPrikaz.ExecuteReader(sqlQuery, psqlp))
            {
                while (r.Read())
                {
                    DataRow dr;

                    dr = k_rozkontu.Rows.Add();
                    // A null code is read as 0, and a null sum goes into k_rozkontu as a database
                    // null.
                    li_kod = GetNullOrData.GetInt32(r, 0, 0);
                    ls_nazev = GetNullOrData.GetString(r, 1, true);
                    dr["kod"] = li_kod;
                    dr["nazev"] = ls_nazev;
                    dr["k_rozkontu"] = GetNullOrData.GetDbDecimal(r, 2);

                    // The check keeps dt_kody to one row per code even when the grouping returns
                    // the same code under more than one meaning.
                    if (dt_kody.Select("kod=" + li_kod.ToString()).Length == 0)
                    {
                        dr = dt_kody.Rows.Add();
                        dr["kod"] = li_kod;
                        dr["nazev"] = ls_nazev.Trim();
                        dr["cely_nazev"] = li_kod.ToString() + " " + ls_nazev.Trim();
                    }
                }
                if (!r.IsClosed)
                {
                    r.Close();
                }
            }


            // For each source row, sums the split hours with the same code, skipping null hodiny.
            // For example, 8 recorded and 5.5 split gives rozkontovano 5.5 and rozdil 2.5.
            for (int j = 0; j < k_rozkontu.Rows.Count; j++)
            {
                li_kod = Convert.ToInt32(k_rozkontu.Rows[j]["kod"]);
                ld_k_rozkontu = Convert.ToDecimal(k_rozkontu.Rows[j]["k_rozkontu"]);
                ld_rozkontovano = 0;

                foreach (DataRow drx in dt_rozkontovano.Select("kod=" + li_kod.ToString()))
                {
                    if (drx["hodiny"] != DBNull.Value)
                    {
                        ld_rozkontovano = ld_rozkontovano +
                                          Convert.ToDecimal(drx["hodiny"]);
                    }
                }
                k_rozkontu.Rows[j]["rozkontovano"] = ld_rozkontovano;
                k_rozkontu.Rows[j]["rozdil"] = ld_k_rozkontu - ld_rozkontovano;
            }

            // Totals the split hours per code in list. Unlike the loop above, this one reads
            // hodiny without a null check, so Convert.ToDecimal throws when it meets a DBNull.
            for (int j = 0; j < dt_rozkontovano.Rows.Count; j++)
            {
                li_kod = Convert.ToInt32(dt_rozkontovano.Rows[j]["kod"]);
                ld_rozkontovano = Convert.ToDecimal(dt_rozkontovano.Rows[j]["hodiny"]);
                int index = list.FindIndex(n => n.Item1 == li_kod);
                if (index < 0)
                {
                    list.Add(new Tuple<int, decimal>(li_kod, ld_rozkontovano));
                }
                else
                {
                    list[index] = new Tuple<int, decimal>(list[index].Item1, list[index].Item2 + ld_rozkontovano);
                }
            }

            // For each split code, sums the recorded hours for that code; a code split but never
            // recorded counts 0. An error row stores the negative difference: 6 recorded and 7.5
            // split gives hodiny -1.5.
            for (int j = 0; j < list.Count; j++)
            {
                li_kod = list[j].Item1;
                ld_rozkontovano = list[j].Item2;
                ld_k_rozkontu = 0;

                foreach (DataRow drx in k_rozkontu.Select("kod=" + li_kod.ToString()))
                {
                    if (drx["k_rozkontu"] != DBNull.Value)
                    {
                        ld_k_rozkontu = ld_k_rozkontu +
                                          Convert.ToDecimal(drx["k_rozkontu"]);
                    }
                }

                if (ld_k_rozkontu < ld_rozkontovano)
                {
                    DataRow dr = dt_chyby.Rows.Add();
                    dr["kod"] = li_kod;
                    dr["hodiny"] = ld_k_rozkontu - ld_rozkontovano;
                }
            }

            return k_rozkontu.Rows.Count;
        }


        /// <summary>
        /// Metoda poskytuje datovou tabulku se vsemi vyrobkovymi kody, ktere nebyly jeste rozkontovany
        /// </summary>
        /// <param name="adc_os_cislo">os. cislo</param>
        /// <param name="ai_cislo_pom">cislo_pom</param>
        /// <param name="ad_obdobi">obdobi</param>
        /// <returns></returns>
        public DataTable KodyProRozkont(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi)
        {
            // Returns dt_kody, meaning every distinct code present in the hour source; whether a
            // code has been split does not change the result.
            DataTable list_rozkontovat;

            DataTable chyby;
            DataTable kody;
            DataTable rozkontovat;

            bool ib_podle_dochazky;

            // The source flag is set by _k_rozkontu but dropped here.
            ib_podle_dochazky = false;


            list_rozkontovat = this.Rozkontovano(adc_os_cislo, ai_cislo_pom, ad_obdobi);
            _k_rozkontu(adc_os_cislo, ai_cislo_pom, ad_obdobi, ref list_rozkontovat, out rozkontovat, out kody, out chyby, ref ib_podle_dochazky);

            return kody;
        }

        /// <summary>
        /// Metoda poskytuje datovou tabulku se vsemi vyrobkovymi kody, ktere se v predchazejicich davkach rozkontovaly
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        /// <param name="ad_obdobi"></param>
        /// <param name="lb_podle_dochazky"></param>
        /// <returns></returns>
        public DataTable K_rozkontu(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi,
                                           ref bool lb_podle_dochazky)
        {
            // Returns k_rozkontu with the split and difference columns filled, and reports the
            // chosen source through lb_podle_dochazky.
            DataTable list_rozkontovat;

            DataTable chyby;
            DataTable kody;
            DataTable rozkontovat;
            list_rozkontovat = this.Rozkontovano(adc_os_cislo, ai_cislo_pom, ad_obdobi);
            _k_rozkontu(adc_os_cislo, ai_cislo_pom, ad_obdobi, ref list_rozkontovat, out rozkontovat, out kody, out chyby, ref lb_podle_dochazky);

            return rozkontovat;
        }

        /// <summary>
        /// Metoda poskytuje chyby vyrobkove dochazky, jde o kody, ktere se predchazejicich davkach rozkontovaly
        /// a jeste je potreba navyrobkovat
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        /// <param name="ad_obdobi"></param>
        /// <returns></returns>
        public DataTable Chyby(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi)
        {
            // Returns only dt_chyby, the codes whose split hours exceed their recorded hours.
            DataTable list_rozkontovat;

            DataTable chyby;
            DataTable kody;
            DataTable rozkontovat;
            bool ib_podle_dochazky;

            ib_podle_dochazky = false;

            list_rozkontovat = this.Rozkontovano(adc_os_cislo, ai_cislo_pom, ad_obdobi);
            _k_rozkontu(adc_os_cislo, ai_cislo_pom, ad_obdobi, ref list_rozkontovat, out rozkontovat, out kody, out chyby, ref ib_podle_dochazky);

            return chyby;
        }

        /// <summary>
        /// Metoda poskytuje data o vyrobkach
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        /// <param name="ad_obdobi"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public int Rozkontovano(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi, out DataTable table)
        {
            // The returned table is what _k_rozkontu reads, so it must supply kod and hodiny
            // columns.
            table = AlriDor.Dochazka.Vyrobak.Retrieve(adc_os_cislo, ai_cislo_pom, ad_obdobi);

            return table.Rows.Count;
        }

        /// <summary>
        /// Metoda poskytuje data o vyrobcich
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        /// <param name="ad_obdobi"></param>
        /// <returns></returns>
        public DataTable Rozkontovano(decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_obdobi)
        {
            // This overload only exists to return the table directly.
            DataTable dt_rozkontovano;
            this.Rozkontovano(adc_os_cislo, ai_cislo_pom, ad_obdobi, out dt_rozkontovano);

            return dt_rozkontovano;
        }

    }

    [Author("JN", "2015-12-17")]
    public class Smenovnice
    {
        /// <summary>
        /// The value list starts with a {0} slot for id, which is left to
        /// SqlPrikaz.InsertWithSerial along with the table name "smenovnice" and the key column
        /// "id".
        /// </summary>
        public static void Insert(Str_smenovnice str)
        {
            SqlPrikaz.InsertWithSerial("insert into smenovnice (" +
                                       "id" +
                                       ", os_cislo" +
                                       ", cislo_pom" +
                                       ", id_vazby" +
                                       ", id_smen_pol" +
                                       ", dny" +
                                       ", hodiny" +
                                       ", castka" +
                                       ", den" +
                                       ", davka" +
                                       ", inf" +
                                       ", id_poz" +
                                       ")" +
                                       " values ({0}," +
                                       SqlPrikaz.ValueToString(str.Os_cislo) +
                                       "," + SqlPrikaz.ValueToString(str.Cislo_pom) +
                                       "," + SqlPrikaz.ValueToString(str.Id_vazby) +
                                       "," + SqlPrikaz.ValueToString(str.Id_smen_pol) +
                                       "," + SqlPrikaz.ValueToString(str.Dny) +
                                       "," + SqlPrikaz.ValueToString(str.Hodiny) +
                                       "," + SqlPrikaz.ValueToString(str.Castka) +
                                       "," + SqlPrikaz.ValueToString(str.Den) +
                                       "," + SqlPrikaz.ValueToString(str.Davka) +
                                       "," + SqlPrikaz.ValueToString(str.Inf) +
                                       "," + SqlPrikaz.ValueToString(str.Id_poz) +
                                       ")", "smenovnice", "id", true);
        }

        /// <summary>
        /// Smazat mzdové položky pro požadavky.
        /// </summary>
        /// <param name="poz_id">id požadavku</param>
        public static void DeletePodleIdPoz(Int64 poz_id)
        {
            // Removes every row written for the request, whatever the day.
            SqlPrikaz.ExecuteNonQuery("delete from smenovnice" +
                                      " where id_poz=" + SqlPrikaz.ValueToString(poz_id));
        }

        internal static void DeletePodleIdPozObdobi(Int64 poz_id, DateTime obdobi)
        {
            // Limits the delete to days from obdobi.PrvniDen() to obdobi.PosledniDen(), both
            // included.
            SqlPrikaz.ExecuteNonQuery("delete from smenovnice" +
                                       " where id_poz=" + SqlPrikaz.ValueToString(poz_id) +
                                       " and den between " + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + " and " + SqlPrikaz.ValueToString(obdobi.PosledniDen()));
        }
        /// <summary>
        /// Changes one row only, matched by both id and its current id_poz, giving it a new item
        /// (id_smen_pol) and a new request id. If id_poz does not match, nothing changes.
        /// </summary>
        internal static void UpdateKodIdPoz(Int64 id_poz, Int64 id, Int64 kod, Int64 id_new_id_poz)
        {
            SqlPrikaz.ExecuteNonQuery("update smenovnice " +
                                      " set id_smen_pol=" + SqlPrikaz.ValueToString(kod) + 
                                       ", id_poz=" + SqlPrikaz.ValueToString(id_new_id_poz) + 
                                       " where id=" + SqlPrikaz.ValueToString(id) +
                                       " and id_poz=" + SqlPrikaz.ValueToString(id_poz));
        }

        internal static void OdstranDen(decimal os_cislo, Int16 cislo_pom, DateTime date)
        {
            // Deletes all rows of the relation for that day; date.Date drops the time so the match
            // is on the day itself.
            SqlPrikaz.ExecuteNonQuery("delete from smenovnice where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                                    " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                                    " and den= " + SqlPrikaz.ValueToString(date.Date));

        }

        /// <summary>
        /// Does nothing unless polovina is true. It reads the hours of the item 63 row for that
        /// day, with 0 when there is no such row.
        /// </summary>
        internal static void PonizitHodiny(decimal os_cislo, Int16 cislo_pom, DateTime date, bool polovina, decimal hod)
        {
            if (polovina)
            {
                var parametry = new ParametryPrikazu() {
                    new Data.VelmeZo( "os_cislo", System.Data.DbType.Decimal, os_cislo),
                    new Data.VelmeZo( "cislo_pom", System.Data.DbType.Int16, cislo_pom),
                    new Data.VelmeZo( "den", System.Data.DbType.Date, date)
                };

                decimal hodiny = SqlPrikaz.ExecuteScalar<decimal>("select hodiny from smenovnice where os_cislo=@os_cislo and cislo_pom=@cislo_pom and id_smen_pol=63 and den=@den", 0, ref parametry);
                // When item 63 already holds exactly hod, the other items of the day are deleted
                // and item 63 is kept. For example, hod 4 with 4 on item 63 leaves only that row.
                if (hodiny == hod)
                {
                    SqlPrikaz.ExecuteNonQuery("delete from smenovnice " +
                                            " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and den=@den " +
                                            " and id_smen_pol<>63", true, parametry);
                }
                else if (hodiny == 0)
                {
                    SqlPrikaz.ExecuteNonQuery("update smenovnice set hodiny= hodiny / 2 where os_cislo=@os_cislo and cislo_pom=@cislo_pom and den=@den ", true, parametry);
                }
            }
        }
    }
}
