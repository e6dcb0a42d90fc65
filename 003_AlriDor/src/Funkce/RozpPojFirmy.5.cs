/*
 * Spreads the amount booked in pichacky under code 999 for one month across str values, and for
 * method 4 also across link pairs, for each company from ViceIco.PlatnePodniky2 whose id lies
 * within id_min_podnik..id_max_podnik. It collects the result in anv_data. For each company with
 * at least one such booking, it reads each employment's base from pom_mes and prices it with
 * idc_SazbaZPCelk minus idc_SazbaZPZam. The base either stays whole on one str or is split over
 * wage entries, day counts priced with idc_MesMinMzda and code-902 entries, and the rounding
 * residue goes to the part that received the largest single contribution. A second pass adds
 * employments whose 902 entries carry an insurer code different from telegram's. The computed rows
 * are then reconciled per code against the booked 999 sums and marked 'a', and when dle_zp is
 * false the insurer column is cleared and equal neighbouring rows are merged.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Funkce
{
  public partial class RozpPojFirmy
  {
    /// <summary>
    /// Returns true once all companies are processed. Every detected problem fills as_err and
    /// throws NoticeException instead of returning false. anv_data is always replaced by a new
    /// table, and any table the caller passed in is disposed. ai_kod must be 999 and ai_zpusob must
    /// be 1 to 4. dle_pk keeps prac_kateg in the main pass, and dle_zp keeps rows of different
    /// insurer codes apart. A non-blank as_strzaokrrozd restricts which str may absorb the final
    /// difference.
    /// </summary>
    private bool Rozdelnapp999_ViceIco(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
    {
      // Scratch variables are reused across unrelated steps under the same names. ll_celkcastka
      // holds os_cislo, ll_pocetdnuzam sums the base placed so far and ll_maxminmzda sums the
      // amount placed so far. Read each use within its own block.
      DateTime ld_do,
        ld_dostr,
        ld_datum,
        ld_datum2;
      decimal ll_celkcastka,
        ll_zaklad,
        ll_castka,
        ll_castka2,
        ll_maxzaklad,
        ll_pocetdnu,
        ll_maxminmzda,
        ll_pocetdnuzam;
      decimal? ll_maxcastka;
      short ll_cislopom,
        ll_druh_pom;
      int? ll_dlevymeru1,
        ll_dlevymeru2;
      int ll_pocetdnuobd,
        ll_maxindex,
        ll_id_podnik;
      int? ll_kateg = null;
      int? ll_za_vazby = null;
      short? ll_zdrav_poj,
        ll_druh_slevy,
        ll_doklad;
      int ll_i1,
        ll_vypocetdnu;
      string ls_str = String.Empty;
      string ls_pracstr,
        ls_strzdrpoj,
        ls_dlevym,
        ls_dlevym2,
        ls_dlevym3,
        ls_dlevym4,
        ls_kodpsv,
        ls_za_typ_vazby;
      string ls_filtr = String.Empty;

      // Every query below compares datum for equality with this value, so the date is moved to the
      // first day of its month before anything else uses it.
      ad_datum = ad_datum.PrvniDen();
      // A null preferred str becomes empty. After trimming, an empty value means the
      // reconciliation step may pick any str.
      if (as_strzaokrrozd == null) as_strzaokrrozd = "";
      as_strzaokrrozd = as_strzaokrrozd.Trim();

      // The output table is rebuilt on every call. The DefaultView sort only orders views; loops
      // below walk anv_data.Rows in insertion order.
      if (anv_data != null) anv_data.Dispose();
      anv_data = new DataTable();
      anv_data.Columns.Add("os_cislo", typeof(decimal));
      anv_data.Columns.Add("cislo_pom", typeof(short));
      anv_data.Columns.Add("str", typeof(string));
      anv_data.Columns.Add("prac_kateg", typeof(int));
      anv_data.Columns.Add("zp", typeof(int));
      anv_data.Columns.Add("zaklad", typeof(decimal));
      anv_data.Columns.Add("castka", typeof(decimal));
      // prizn starts as 'n' on computed rows and turns to 'a' once the row is matched against a
      // booked 999 sum or zeroed. At the end, every row of a processed company carries 'a'.
      anv_data.Columns.Add("prizn", typeof(string));
      anv_data.Columns.Add("id_podniku", typeof(int));
      anv_data.Columns.Add("id_vazby", typeof(int));
      anv_data.Columns.Add("typ_vazby", typeof(string));
      anv_data.Columns.Add("id_vazby2", typeof(int));
      anv_data.Columns.Add("typ_vazby2", typeof(string));
      anv_data.DefaultView.Sort = "os_cislo, cislo_pom, str, prac_kateg,zp, id_podniku,id_vazby,typ_vazby,id_vazby2,typ_vazby2";

      // Per-employment work table with one row per str and link combination, holding a base
      // (zaklad) and an amount (castka). It is cleared for each employment, and its rows are
      // copied into anv_data afterwards.
      DataTable anv_vazby2 = new DataTable();
      anv_vazby2.Columns.Add("str", typeof(string));
      anv_vazby2.Columns.Add("zaklad", typeof(decimal));
      anv_vazby2.Columns.Add("castka", typeof(decimal));
      anv_vazby2.Columns.Add("id_vazby", typeof(int));
      anv_vazby2.Columns.Add("typ_vazby", typeof(string));
      anv_vazby2.Columns.Add("id_vazby2", typeof(int));
      anv_vazby2.Columns.Add("typ_vazby2", typeof(string));
      anv_vazby2.DefaultView.Sort = "str,id_vazby,typ_vazby,id_vazby2,typ_vazby2";

      // Per-employment day totals per str, gathered from zap_zdrav '4' entries and turned into
      // bases later.
      DataTable adt_t1 = new DataTable();
      adt_t1.Columns.Add("str", typeof(string));
      adt_t1.Columns.Add("dny", typeof(int));
      adt_t1.DefaultView.Sort = "str";

      // ld_datum equals ad_datum, so the between @dat_od and @dat_do filter in the employment
      // query selects only this one month date.
      if (ai_kod == 999) ld_datum = ad_datum;
      else
      {
        // as_err is filled before the throw, so the caller gets the same text through the ref
        // parameter and the exception.
        as_err = "uo_rozd_poj_firmy.of_RozdelNaPP999(): Chybný kód mzdové položky. Očekává se 999.";
        throw new NoticeException(as_err);
      }
      if (ai_zpusob != 1 && ai_zpusob != 2 && ai_zpusob != 3 && ai_zpusob != 4)
      {
        as_err = "uo_rozd_poj_firmy.of_RozdelNaPP999(): Chybná identifikace způsobu rozpadu na střediska. Očekává se 1, 2, 3, nebo 4.";
        throw new NoticeException(as_err);
      }

      // Per-company state such as IdPodniku and the values loaded by Init is overwritten on each
      // iteration. Everything below for a company must therefore run inside this loop in the order
      // shown.
      foreach (DataRow lrow_podniky in ViceIco.PlatnePodniky2().Rows)
      {
        ll_id_podnik = Convert.ToInt32(lrow_podniky["id"]);
        if (ll_id_podnik >= id_min_podnik && ll_id_podnik <= id_max_podnik)
        {
          IdPodniku = ll_id_podnik;
          // From this period onwards, employments are linked to the company through pracovnici.
          // For earlier months, prac_zal is joined on datum as well, both here and in the second
          // pass.
          DateTime ld_obdobi_podniku = ViceIco.ObdobiPodniku(ll_id_podnik, 0);
          // Init receives the month before any idc_ rate field is read for this company.
          Init(ad_datum);
          ParametryPrikazu args = new ParametryPrikazu();
          args.Add(new VelmeZo("kod", DbType.Int32, ai_kod));
          args.Add(new VelmeZo("datum", DbType.Date, ad_datum));
          args.Add(new VelmeZo("id_podniku", DbType.Int32, ll_id_podnik));
          string sql = "select count(*) " +
                       " from pichacky " +
                       "where kod =@kod" +
                       "  and datum =@datum " +
                       "  and id_podniku =@id_podniku ";
          // A company with no 999 row for the month is skipped entirely, including reconciliation,
          // and adds no rows to anv_data.
          if (SqlPrikaz.ExecuteScalar<int>(sql, 0, ref args) >= 1)  //pokud v pichackách existuje pro dané období zaúčtovný rozpad
          {
            if (ad_datum >= ld_obdobi_podniku)
              sql = "select a.os_cislo,a.cislo_pom,a.zdrav_zakl,a.zdrav_zakln,a.zdrav_zaklp,a.prac_str,a.prac_kateg,b.str, b.zdrav_poj,a.datum,a.druh_pom,b.druh_slevy" +
                    " from pom_mes a, telegram b, pracovnici c" +
                    " where a.os_cislo=c.os_cislo and c.id_podniku=@id_podniku " +
                    " and a.os_cislo=b.os_cislo and a.datum=b.datum" +
                    " and a.datum between @dat_od and @dat_do" +
                    " order by a.os_cislo asc, a.cislo_pom asc";
            else
              sql = "select a.os_cislo,a.cislo_pom,a.zdrav_zakl,a.zdrav_zakln,a.zdrav_zaklp,a.prac_str,a.prac_kateg,b.str, b.zdrav_poj,a.datum,a.druh_pom,b.druh_slevy" +
                  " from pom_mes a, telegram b, prac_zal c" +
                  " where a.os_cislo=c.os_cislo and a.datum=c.datum and id_podniku=@id_podniku " +
                  " and a.os_cislo=b.os_cislo and a.datum=b.datum" +
                  " and a.datum between @dat_od and @dat_do" +
                  " order by a.os_cislo asc, a.cislo_pom asc";
            args = new ParametryPrikazu();
            args.Add(new VelmeZo("id_podniku", DbType.Int32, ll_id_podnik));
            args.Add(new VelmeZo("dat_od", DbType.Date, ld_datum));
            args.Add(new VelmeZo("dat_do", DbType.Date, ad_datum));
            // The readers below address columns by index, so the order of the select list must
            // stay in step with the GetNullOrData calls.
            using (IDataReader ornr_radky = SqlPrikaz.ExecuteReader(sql, args))
            {
              while (ornr_radky.Read())
              {
                // A null number reads as 0 and a null cislo_pom as -1. ll_maxzaklad receives
                // zdrav_zakl, the base to be split for this employment.
                ll_celkcastka = GetNullOrData.GetDecimal(ornr_radky, 0, decimal.Zero);
                ll_cislopom = GetNullOrData.GetInt16(ornr_radky, 1, (short)-1);
                ll_maxzaklad = GetNullOrData.GetDecimal(ornr_radky, 2, decimal.Zero);
                ls_pracstr = GetNullOrData.GetString(ornr_radky, 5).SafeTrim();
                ll_kateg = GetNullOrData.GetInt16(ornr_radky, 6);
                ls_strzdrpoj = GetNullOrData.GetString(ornr_radky, 7).SafeTrim();
                ll_zdrav_poj = GetNullOrData.GetInt16(ornr_radky, 8);
                ld_datum2 = GetNullOrData.GetDateTime(ornr_radky, 9, default(DateTime));
                // ls_kodpsv receives druh_pom from pom_mes and is compared with text values below.
                ls_kodpsv = GetNullOrData.GetString(ornr_radky, 10).SafeTrim();
                ll_druh_slevy = GetNullOrData.GetInt16(ornr_radky, 11);

                // With dle_pk false, the category is dropped, so rows that differ only in
                // prac_kateg add up into one.
                if (!dle_pk) ll_kateg = null;

                // The whole base goes to a single str for methods 1 and 2, for druh_pom '4' or '6'
                // dated before 2012, for druh_slevy 3, and when the base is zero. All other cases
                // of methods 3 and 4 split it by entries.
                if (ai_zpusob == 1 || ai_zpusob == 2 || ((ls_kodpsv == "4" || ls_kodpsv == "6") && ld_datum2.Year < 2012) || ll_druh_slevy == 3 || ll_maxzaklad == 0)
                {
                  // The amount is the difference of the two rounded products. For example, a base
                  // of 20000 with rates 0.135 and 0.045 gives 2700 − 900 = 1800 when both products
                  // are already whole. The split branch uses the same formula as its target total.
                  ll_castka = TCastka.Nahoru(ll_maxzaklad * idc_SazbaZPCelk.SafeDecimal(0)) - TCastka.Nahoru(ll_maxzaklad * idc_SazbaZPZam.SafeDecimal(0));

                  // Method 1 takes str from telegram. Every other method reaching this branch
                  // takes prac_str from pom_mes.
                  if (ai_zpusob == 1) ls_str = ls_strzdrpoj;
                  else ls_str = ls_pracstr;

                  // The filter matches employment, str, category, insurer and company, so repeated
                  // pom_mes rows for the same key accumulate instead of adding duplicates. Null
                  // values are matched with "is null".
                  ls_dlevym = String.Format("os_cislo={0} and cislo_pom={1}", ll_celkcastka, ll_cislopom);
                  if (ls_str == null) ls_dlevym += " and str is null";
                  else ls_dlevym += " and str='" + ls_str + "'";

                  if (ll_kateg == null) ls_dlevym += " and prac_kateg is null";
                  else ls_dlevym += " and prac_kateg=" + ll_kateg.ToString();

                  if (ll_zdrav_poj == null) ls_dlevym += " and zp is null";
                  else ls_dlevym += " and zp=" + ll_zdrav_poj.ToString();

                  ls_dlevym += String.Format(" and id_podniku={0}", ll_id_podnik);

                  DataRow[] olr_radek = anv_data.Select(ls_dlevym);
                  if (olr_radek.Length == 0)
                  {
                    // The new row leaves all link columns null and starts with prizn 'n'.
                    DataRow lr_row = anv_data.Rows.Add();
                    lr_row["os_cislo"] = ll_celkcastka;
                    lr_row["cislo_pom"] = ll_cislopom;
                    lr_row["str"] = ls_str;
                    lr_row["prac_kateg"] = ll_kateg.Int32OrDbNull();
                    lr_row["zp"] = ll_zdrav_poj.Int32OrDbNull();
                    lr_row["zaklad"] = ll_maxzaklad;
                    lr_row["castka"] = ll_castka;
                    lr_row["prizn"] = "n";
                    lr_row["id_podniku"] = ll_id_podnik;
                  }
                  else
                  {
                    // An existing row keeps its prizn and only accumulates base and amount.
                    olr_radek[0]["zaklad"] = ((decimal)olr_radek[0]["zaklad"]) + ll_maxzaklad;
                    olr_radek[0]["castka"] = ((decimal)olr_radek[0]["castka"]) + ll_castka;
                  }
                }
                else // Rozpad na MZDu
                {
                  // These values are reset for each employment. ll_maxindex and ll_maxcastka track
                  // the work row that received the largest single contribution; that row later
                  // absorbs the differences. -1 and null mean that no row has been tracked yet.
                  ll_pocetdnuzam = 0;
                  ll_maxminmzda = 0;
                  ll_maxindex = -1;
                  ll_maxcastka = null;

                  adt_t1.Rows.Clear();
                  anv_vazby2.Rows.Clear();

                  // vypocet rozpadu z pichacek
                  ls_dlevym = "select a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2,sum(a.castka) " +
                              "from pichacky a, ciselnik b " +
                              "where a.kod=b.kod and " +
                              "a.os_cislo=@os_cislo and a.cislo_pom=@cislo_pom and a.datum=@datum " +
                              " and b.zap_zdrav in ('1','5') " +
                              "and (a.kod<900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999) " +
                              " group by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2 " +
                              " order by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2";
                  // The query sums this employment's wage entries for the month per prac_str and
                  // link pair. Only codes whose ciselnik zap_zdrav is '1' or '5' and that fall in
                  // the listed code ranges are counted. Each sum becomes one slice of the base.
                  args = new ParametryPrikazu();
                  args.Add(new VelmeZo("os_cislo", DbType.Decimal, ll_celkcastka));
                  args.Add(new VelmeZo("cislo_pom", DbType.Int16, ll_cislopom));
                  args.Add(new VelmeZo("datum", DbType.Date, ld_datum2));
                  using (IDataReader olr_pich = SqlPrikaz.ExecuteReader(ls_dlevym, args))
                  {
                    while (olr_pich.Read())
                    {
                      ls_str = GetNullOrData.GetString(olr_pich, 0).SafeTrim();
                      ll_dlevymeru1 = GetNullOrData.GetInt32(olr_pich, 1);
                      ls_dlevym3 = GetNullOrData.GetString(olr_pich, 2);
                      ll_dlevymeru2 = GetNullOrData.GetInt32(olr_pich, 3);
                      ls_dlevym4 = GetNullOrData.GetString(olr_pich, 4);
                      ll_castka2 = GetNullOrData.GetDecimal(olr_pich, 5, decimal.Zero);

                      // Only method 4 keeps the link pair. For method 3 the pair is nulled, so all
                      // entries of one str fall into a single work row.
                      if (ai_zpusob != 4) // pokud se nedele rozpad po výkonech z pichacek
                      {
                        ll_dlevymeru1 = null;
                        ls_dlevym3 = null;
                        ll_dlevymeru2 = null;
                        ls_dlevym4 = null;
                      }

                      // Each slice is priced with the rate difference and rounded per slice; for
                      // example, 12000 at 0.09 gives 1080. Both running sums feed the residue
                      // steps below.
                      ll_castka = TCastka.Round(ll_castka2 * (idc_SazbaZPCelk.SafeDecimal(0) - idc_SazbaZPZam.SafeDecimal(0)));
                      ll_pocetdnuzam += ll_castka2;
                      ll_maxminmzda += ll_castka;

                      if (ls_str == null) ls_filtr = "str is null";
                      else ls_filtr = "str='" + ls_str + "'";

                      if (ll_dlevymeru1 == null)
                        ls_filtr += " and id_vazby is null";
                      else
                        ls_filtr += " and id_vazby=" + ll_dlevymeru1.ToString();

                      if (ls_dlevym3 == null)
                        ls_filtr += " and typ_vazby is null";
                      else
                        ls_filtr += " and typ_vazby='" + ls_dlevym3 + "'";

                      if (ll_dlevymeru2 == null)
                        ls_filtr += " and id_vazby2 is null";
                      else
                        ls_filtr += " and id_vazby2=" + ll_dlevymeru2.ToString();

                      if (ls_dlevym4 == null)
                        ls_filtr += " and typ_vazby2 is null ";
                      else
                        ls_filtr += " and typ_vazby2='" + ls_dlevym4 + "'";

                      // The lookup finds a work row with the same str and link values, so several
                      // query rows that end up with the same key add into one row.
                      DataRow[] olr_vaz = anv_vazby2.Select(ls_filtr);
                      DataRow lr_vaz = null;
                      if (olr_vaz.Length == 0)
                      {
                        lr_vaz = anv_vazby2.Rows.Add();
                        lr_vaz["str"] = ls_str;
                        lr_vaz["id_vazby"] = ll_dlevymeru1.Int32OrDbNull();
                        lr_vaz["typ_vazby"] = ls_dlevym3.StringOrDbNull();
                        lr_vaz["id_vazby2"] = ll_dlevymeru2.Int32OrDbNull();
                        lr_vaz["typ_vazby2"] = ls_dlevym4.StringOrDbNull();
                        lr_vaz["zaklad"] = ll_castka2;
                        lr_vaz["castka"] = ll_castka;
                      }
                      else
                      {
                        lr_vaz = olr_vaz[0];
                        olr_vaz[0]["zaklad"] = (decimal)olr_vaz[0]["zaklad"] + ll_castka2;
                        olr_vaz[0]["castka"] = (decimal)olr_vaz[0]["castka"] + ll_castka;
                      }
                      // The tracked row changes only when this single contribution is strictly
                      // larger than the best so far. On ties the earlier row stays. The comparison
                      // uses the contribution, not the row's running total.
                      if (ll_maxcastka != null && ll_castka2 <= ll_maxcastka) continue;
                      ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                      ll_maxcastka = ll_castka2;
                    }
                  }

                  //výpočet rozpadu normozy
                  ll_pocetdnuobd = (int)F_DateTime.DaysAfter(ld_datum2, ld_datum2.PosledniDen()) + 1;
                  // ll_pocetdnuobd counts the days from ld_datum2 to the last day of its month
                  // with both ends included; for example, day 1 of a 30-day month gives 29 + 1 =
                  // 30. Prac_pom.Platny_Pomer then supplies ll_druh_pom for this os_cislo and
                  // date.
                  Prac_pom.Platny_Pomer(ll_celkcastka, ld_datum2, out ll_druh_pom, out ls_dlevym, out ls_dlevym2);

                  // Day-based slices are added only when ll_druh_pom equals this cislo_pom,
                  // druh_pom is '1' and druh_slevy is 0.
                  if (ll_druh_pom == ll_cislopom && ls_kodpsv == "1" && ll_druh_slevy == 0)
                  {
                    args = new ParametryPrikazu();
                    args.Add(new VelmeZo("os_cislo", DbType.Decimal, ll_celkcastka));
                    args.Add(new VelmeZo("cislo_pom", DbType.Int16, ll_cislopom));
                    args.Add(new VelmeZo("datum", DbType.Date, ld_datum2));
                    ls_dlevym = "select a.prac_str,a.dat_od,a.dat_do,a.dny from pichacky a, ciselnik b " +
                                "where a.kod = b.kod and " +
                                "a.os_cislo =@os_cislo and a.cislo_pom=@cislo_pom and a.datum=@datum " +
                                "and b.zap_zdrav = '4' " +
                                " and(a.kod < 900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999) " +
                                "order by a.prac_str,a.dat_od,a.dat_do,a.dny";
                    // The query reads entries with zap_zdrav '4' in the same code ranges. Each
                    // entry gives a prac_str, a date span and a day count.
                    using (IDataReader olr_pich = SqlPrikaz.ExecuteReader(ls_dlevym, args))
                    {
                      while (olr_pich.Read())
                      {
                        ls_str = GetNullOrData.GetString(olr_pich, 0, "").Trim();
                        ld_dostr = GetNullOrData.GetDateTime(olr_pich, 1, default(DateTime));
                        ld_do = GetNullOrData.GetDateTime(olr_pich, 2, default(DateTime));
                        ll_pocetdnu = GetNullOrData.GetDecimal(olr_pich, 3, decimal.Zero);

                        ll_vypocetdnu = 0;
                        ll_dlevymeru2 = null;

                        // A span counts when both dates are set, with both ends included; for
                        // example, the 3rd to the 12th gives 10.
                        if (ld_dostr != default(DateTime) && ld_do != default(DateTime))
                        {
                          ll_dlevymeru2 = (int)F_DateTime.DaysAfter(ld_dostr, ld_do) + 1;
                        }

                        // Entries with dny below 1 contribute nothing, even when dates are
                        // present. Otherwise the date span wins over dny, and dny is used only
                        // when a date is missing, rounded by Math.Round to the nearest even value
                        // at midpoints (2.5 gives 2).
                        if (ll_pocetdnu >= 1)
                        {
                          if (ll_dlevymeru2 != null)
                          {
                            ll_vypocetdnu = ll_dlevymeru2.Value;
                          }
                          else
                          {
                            ll_vypocetdnu = (int)Math.Round(ll_pocetdnu, 0);
                          }
                        }

                        if (ll_vypocetdnu > 0)
                        {
                          if (ls_str == null) ls_filtr = "str is null";
                          else ls_filtr = "str='" + ls_str + "'";

                          // Days are summed per str, so several entries on the same str form one
                          // total.
                          DataRow[] olr_t1 = adt_t1.Select(ls_filtr);
                          if (olr_t1.Length != 0)
                          {
                            olr_t1[0]["dny"] = (olr_t1[0]["dny"].SafeDecimal() + ll_vypocetdnu);
                          }
                          else
                          {
                            DataRow r11 = adt_t1.Rows.Add();
                            r11["str"] = ls_str;
                            r11["dny"] = ll_vypocetdnu;
                          }
                        }
                      }
                    }

                    // Each str's days become a base of days × (idc_MesMinMzda / month days),
                    // rounded with TCastka.Nahoru. For example, 10 days with 15000 in a 30-day
                    // month give 10 × 500 = 5000. That base is then priced with the rate
                    // difference like a wage slice.
                    for (ll_i1 = 0; ll_i1 < adt_t1.Rows.Count; ll_i1++)
                    {
                      ll_vypocetdnu = adt_t1.Rows[ll_i1]["dny"].SafeInt32(0);
                      ls_str = adt_t1.Rows[ll_i1]["str"].SafeString();

                      ll_castka = TCastka.Nahoru(ll_vypocetdnu * (idc_MesMinMzda.Value / ll_pocetdnuobd));
                      ll_castka2 = TCastka.Round(ll_castka * (idc_SazbaZPCelk.Value - idc_SazbaZPZam.Value));
                      ll_pocetdnuzam += ll_castka;
                      ll_maxminmzda += ll_castka2;

                      // A zero base adds nothing. New rows leave every link column null, so the
                      // link-null filter finds them again for the same str.
                      if (ll_castka != 0)
                      {
                        if (ls_str == null) ls_filtr = "str is null";
                        else ls_filtr = "str='" + ls_str + "'";
                        ls_filtr += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                        DataRow[] olr_vaz = anv_vazby2.Select(ls_filtr);
                        DataRow lr_vaz = null;
                        if (olr_vaz.Length == 0)
                        {
                          lr_vaz = anv_vazby2.Rows.Add();
                          lr_vaz["str"] = ls_str;
                          lr_vaz["zaklad"] = ll_castka;
                          lr_vaz["castka"] = ll_castka2;
                        }
                        else
                        {
                          lr_vaz = olr_vaz[0];
                          olr_vaz[0]["zaklad"] = (decimal)olr_vaz[0]["zaklad"] + ll_castka;
                          olr_vaz[0]["castka"] = (decimal)olr_vaz[0]["castka"] + ll_castka2;
                        }
                        // The same largest-single-contribution rule as for wage slices picks the
                        // row that absorbs later differences.
                        if (ll_maxcastka != null && ll_castka <= ll_maxcastka) continue;
                        ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                        ll_maxcastka = ll_castka;
                      }
                    }
                  }
                  // konec vypoctu normzat

                  //vypocet rozpadu nařízkove vyplacené povinné pojištění z UHr
                  args = new ParametryPrikazu();
                  // Code-902 entries with prizn_aut 'o' whose c_dokladu equals this employment's
                  // telegram insurer code are summed per prac_str. Each sum is divided by
                  // idc_SazbaZPZam to recover a base; for example, 450 / 0.045 = 10000.
                  args.Add(new VelmeZo("os_cislo", DbType.Decimal, ll_celkcastka));
                  args.Add(new VelmeZo("cislo_pom", DbType.Int16, ll_cislopom));
                  args.Add(new VelmeZo("doklad", DbType.Int32, ll_zdrav_poj));
                  args.Add(new VelmeZo("datum", DbType.Date, ld_datum2));
                  ls_dlevym = "select prac_str,sum(castka) " +
                              "from pichacky " +
                              "where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum " +
                              "and kod=902 and prizn_aut='o' and c_dokladu=@doklad " +
                              " group by prac_str" +
                              " order by prac_str";
                  using (IDataReader olr_pich = SqlPrikaz.ExecuteReader(ls_dlevym, args))
                  {
                    while (olr_pich.Read())
                    {
                      ls_str = GetNullOrData.GetString(olr_pich, 0).SafeTrim();
                      ll_castka2 = GetNullOrData.GetDecimal(olr_pich, 1).SafeDecimal(0);

                      ll_castka2 = TCastka.Round(ll_castka2 / idc_SazbaZPZam.Value);
                      // This slice's amount is rounded by Math.Round to whole units with midpoints
                      // to even, not by TCastka.Round as in the other slices.
                      ll_castka = Math.Round(ll_castka2 * (idc_SazbaZPCelk.Value - idc_SazbaZPZam.Value), 0);
                      ll_pocetdnuzam += ll_castka2;
                      ll_maxminmzda += ll_castka;

                      if (ll_castka2 != 0)
                      {
                        if (ls_str == null) ls_filtr = "str is null";
                        else ls_filtr = "str='" + ls_str + "'";

                        ls_filtr += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                        DataRow[] olr_vaz = anv_vazby2.Select(ls_filtr);
                        DataRow lr_vaz = null;
                        if (olr_vaz.Length == 0)
                        {
                          lr_vaz = anv_vazby2.Rows.Add();
                          lr_vaz["str"] = ls_str;
                          lr_vaz["zaklad"] = ll_castka2;
                          lr_vaz["castka"] = ll_castka;
                        }
                        else
                        {
                          lr_vaz = olr_vaz[0];
                          olr_vaz[0]["zaklad"] = (decimal)olr_vaz[0]["zaklad"] + ll_castka2;
                          olr_vaz[0]["castka"] = (decimal)olr_vaz[0]["castka"] + ll_castka;
                        }
                        if (ll_maxcastka != null && ll_castka2 <= ll_maxcastka) continue;
                        ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                        ll_maxcastka = ll_castka2;
                      }
                    }
                  }

                  // konec vypoctu rozpadu uhrazeneho nemocneho z ERR

                  // dopocet rozdilu na vazby 1
                  if (ll_pocetdnuzam != ll_maxzaklad)
                  {
                    // When the placed slices do not add up to the pom_mes base, the missing base,
                    // possibly negative, is priced and added to the tracked row. If no row was
                    // placed, a new row on the employee's prac_str takes it. For example, base
                    // 20000 with slices of 18000 leaves 2000, priced at 0.09 to 180. ll_maxminmzda
                    // includes it before the next step.
                    ll_castka = TCastka.Round((ll_maxzaklad - ll_pocetdnuzam) * (idc_SazbaZPCelk.Value - idc_SazbaZPZam.Value));
                    ll_maxminmzda = ll_maxminmzda + ll_castka;
                    if (ll_maxindex == -1)
                    {
                      DataRow lr_vaz = anv_vazby2.Rows.Add();
                      ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                      lr_vaz["str"] = ls_pracstr;
                      lr_vaz["zaklad"] = (ll_maxzaklad - ll_pocetdnuzam);
                      lr_vaz["castka"] = ll_castka;
                    }
                    else
                    {
                      anv_vazby2.Rows[ll_maxindex]["zaklad"] = (anv_vazby2.Rows[ll_maxindex]["zaklad"].SafeDecimal() + (ll_maxzaklad - ll_pocetdnuzam));
                      anv_vazby2.Rows[ll_maxindex]["castka"] = (anv_vazby2.Rows[ll_maxindex]["castka"].SafeDecimal() + ll_castka);
                    }
                  }

                  // dopocet rozdilu na vazby 2
                  ll_castka = TCastka.Nahoru(ll_maxzaklad * idc_SazbaZPCelk.Value) - TCastka.Nahoru(ll_maxzaklad * idc_SazbaZPZam.Value) - ll_maxminmzda;
                  // The target total repeats the undivided formula on the whole base, minus
                  // everything placed. For example, a target of 1800 against 1799 placed adds 1 to
                  // the tracked row's castka without touching its zaklad. Without a tracked row, a
                  // new row with zaklad 0 takes the amount.
                  if (ll_castka != 0)
                  {
                    if (ll_maxindex == -1)
                    {
                      DataRow lr_vaz = anv_vazby2.Rows.Add();
                      ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                      lr_vaz["str"] = ls_pracstr;
                      lr_vaz["zaklad"] = 0;
                      lr_vaz["castka"] = ll_castka;
                    }
                    else
                      anv_vazby2.Rows[ll_maxindex]["castka"] = (anv_vazby2.Rows[ll_maxindex]["castka"].SafeDecimal() + ll_castka);
                  }

                  // When no work row exists, one zero row on prac_str keeps the employment in the
                  // output.
                  if (anv_vazby2.Rows.Count == 0)
                  {
                    DataRow lr_row2 = anv_data.Rows.Add();
                    lr_row2["os_cislo"] = ll_celkcastka;
                    lr_row2["cislo_pom"] = ll_cislopom;
                    lr_row2["str"] = ls_pracstr;
                    if (ll_kateg != null) lr_row2["prac_kateg"] = ll_kateg;
                    if (ll_zdrav_poj != null) lr_row2["zp"] = ll_zdrav_poj;
                    lr_row2["zaklad"] = 0;
                    lr_row2["castka"] = 0;
                    lr_row2["prizn"] = "n";
                    lr_row2["id_podniku"] = ll_id_podnik;
                  }
                  else
                  {
                    // Work rows are appended to anv_data without merging into existing rows. Each
                    // row carries employment, category, telegram insurer and company, with prizn
                    // 'n' until reconciliation.
                    for (ll_i1 = 0; ll_i1 < anv_vazby2.Rows.Count; ll_i1++)
                    {
                      DataRow lr_row2 = anv_data.Rows.Add();
                      lr_row2["os_cislo"] = ll_celkcastka;
                      lr_row2["cislo_pom"] = ll_cislopom;
                      lr_row2["str"] = anv_vazby2.Rows[ll_i1]["str"];
                      lr_row2["id_vazby"] = anv_vazby2.Rows[ll_i1]["id_vazby"];
                      lr_row2["typ_vazby"] = anv_vazby2.Rows[ll_i1]["typ_vazby"];
                      lr_row2["id_vazby2"] = anv_vazby2.Rows[ll_i1]["id_vazby2"];
                      lr_row2["typ_vazby2"] = anv_vazby2.Rows[ll_i1]["typ_vazby2"];
                      lr_row2["prac_kateg"] = ll_kateg.Int32OrDbNull();
                      lr_row2["zp"] = ll_zdrav_poj.Int32OrDbNull();
                      lr_row2["zaklad"] = anv_vazby2.Rows[ll_i1]["zaklad"];
                      lr_row2["castka"] = anv_vazby2.Rows[ll_i1]["castka"];
                      lr_row2["prizn"] = "n";
                      lr_row2["id_podniku"] = ll_id_podnik;
                    }
                  }
                }
              }
            }

            // doplneni POJ2 a prirazeni odpvidajicich zdravotnich pojistoven
            if (ad_datum < ld_obdobi_podniku)
              sql = "select distinct a.os_cislo,a.cislo_pom,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,c.c_dokladu" +
                           " from pom_mes a, telegram b, pichacky c, prac_zal d" +
                           " where a.os_cislo=d.os_cislo and a.datum=d.datum and d.id_podniku=" + ll_id_podnik + " and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=b.os_cislo and a.datum=b.datum " +
                             "and a.datum=@datum and c.kod=902 and c.prizn_aut='o' and c.c_dokladu<>b.zdrav_poj" +
                           " order by a.os_cislo,a.cislo_pom,c.c_dokladu";
            else
              sql = "select distinct a.os_cislo,a.cislo_pom,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,c.c_dokladu" +
                           " from pom_mes a, telegram b, pichacky c, pracovnici d" +
                           " where a.os_cislo=d.os_cislo and d.id_podniku=" + ll_id_podnik + " and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=b.os_cislo and a.datum=b.datum" +
                              " and a.datum=@datum and c.kod=902 and c.prizn_aut='o' and c.c_dokladu<>b.zdrav_poj" +
                           " order by a.os_cislo,a.cislo_pom,c.c_dokladu";
            // The second pass selects employments of this company that have code-902 entries with
            // prizn_aut 'o' whose c_dokladu differs from the telegram insurer code. The same
            // period rule as before chooses prac_prac_zal or pracovnici. distinct yields one pass
            // per combination of the selected columns, so each other code of an employment is
            // handled once.
            args = new ParametryPrikazu();
            args.Add(new VelmeZo("datum", DbType.Date, ad_datum));
            using (IDataReader orn_radky = SqlPrikaz.ExecuteReader(sql, args))
            {
              while (orn_radky.Read())
              {
                ll_celkcastka = GetNullOrData.GetDecimal(orn_radky, 0, decimal.Zero);
                ll_cislopom = GetNullOrData.GetInt16(orn_radky, 1, (short)-1);
                ls_pracstr = GetNullOrData.GetString(orn_radky, 2).SafeTrim();
                ll_kateg = GetNullOrData.GetInt16(orn_radky, 3);
                ls_strzdrpoj = GetNullOrData.GetString(orn_radky, 4).SafeTrim();
                ll_zdrav_poj = GetNullOrData.GetInt16(orn_radky, 5);
                // ll_doklad, the other insurer code, becomes the zp of every row this pass writes.
                ll_doklad = GetNullOrData.GetInt16(orn_radky, 6);

                // Accumulators and the work table are reset per employment, as in the main pass.
                // adt_t1 plays no part here.
                ll_pocetdnuzam = 0;
                ll_maxminmzda = 0;
                ll_maxindex = -1;
                ll_maxcastka = null;

                anv_vazby2.Rows.Clear();

                ls_dlevym = "select prac_str,sum(castka) " +
                            " from pichacky" +
                            " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum" +
                              " and c_dokladu=@zp and kod=902 and prizn_aut='o'" +
                            " group by prac_str" +
                            " order by prac_str";
                args = new ParametryPrikazu();
                args.Add(new VelmeZo("os_cislo", DbType.Decimal, ll_celkcastka));
                args.Add(new VelmeZo("cislo_pom", DbType.Int16, ll_cislopom));
                args.Add(new VelmeZo("datum", DbType.Date, ad_datum));
                args.Add(new VelmeZo("zp", DbType.Int16, ll_doklad));
                // The query sums those 902 entries per prac_str, for the other code only.
                using (IDataReader olr_pich = SqlPrikaz.ExecuteReader(ls_dlevym, args))
                {
                  while (olr_pich.Read())
                  {
                    ls_str = GetNullOrData.GetString(olr_pich, 0).SafeTrim();
                    ll_castka2 = GetNullOrData.GetDecimal(olr_pich, 1, decimal.Zero);

                    // Method 1 replaces str with telegram's str and method 2 with pom_mes
                    // prac_str. Methods 3 and 4 keep the str of the entries.
                    if (ai_zpusob == 1) ls_str = ls_strzdrpoj;
                    else if (ai_zpusob == 2) ls_str = ls_pracstr;

                    // The base is recovered by dividing by idc_SazbaZPZam and then priced with the
                    // rate difference. For example, 900 / 0.045 = 20000, and 20000 × 0.09 = 1800.
                    ll_castka2 = TCastka.Round(ll_castka2 / idc_SazbaZPZam.Value);
                    ll_castka = TCastka.Round(ll_castka2 * (idc_SazbaZPCelk.Value - idc_SazbaZPZam.Value));
                    ll_pocetdnuzam += ll_castka2;
                    ll_maxminmzda += ll_castka;
                    if (ls_str == null) ls_filtr = "str is null";
                    else ls_filtr = "str='" + ls_str + "'";
                    ls_filtr += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                    DataRow[] olr_vaz = anv_vazby2.Select(ls_filtr);
                    DataRow lr_vaz = null;
                    if (olr_vaz.Length == 0)
                    {
                      lr_vaz = anv_vazby2.Rows.Add();
                      lr_vaz["str"] = ls_str;
                      lr_vaz["zaklad"] = ll_castka2;
                      lr_vaz["castka"] = ll_castka;
                    }
                    else
                    {
                      lr_vaz = olr_vaz[0];
                      olr_vaz[0]["zaklad"] = (decimal)olr_vaz[0]["zaklad"] + ll_castka2;
                      olr_vaz[0]["castka"] = (decimal)olr_vaz[0]["castka"] + ll_castka;
                    }
                    // The same largest-single-contribution rule marks the row that takes the
                    // residue.
                    if (ll_maxcastka != null && ll_castka2 <= ll_maxcastka) continue;
                    ll_maxindex = anv_vazby2.Rows.IndexOf(lr_vaz);
                    ll_maxcastka = ll_castka2;
                  }
                }

                // dopocet rozdilu na str
                ll_castka = TCastka.Nahoru(ll_pocetdnuzam * idc_SazbaZPCelk.Value) - TCastka.Nahoru(ll_pocetdnuzam * idc_SazbaZPZam.Value) - ll_maxminmzda;
                // The residue here is measured against the sum of recovered bases, not against a
                // pom_mes base. Each rate is applied to that sum through TCastka.Nahoru, and the
                // amounts already placed are subtracted. Without a tracked row, a new row on
                // prac_str with zaklad 0 takes the residue.
                if (ll_castka != 0)
                {
                  if (ll_maxindex == -1)
                  {
                    DataRow lr_vaz = anv_vazby2.Rows.Add();
                    lr_vaz["str"] = ls_pracstr;
                    lr_vaz["zaklad"] = 0;
                    lr_vaz["castka"] = ll_castka;
                  }
                  else
                    anv_vazby2.Rows[ll_maxindex]["castka"] = (anv_vazby2.Rows[ll_maxindex]["castka"].SafeDecimal() + ll_castka);
                }

                // Rows are copied with zp set to the other code. prac_kateg is written only when
                // it has a value and otherwise stays DBNull.
                for (ll_i1 = 0; ll_i1 < anv_vazby2.Rows.Count; ll_i1++)
                {
                  DataRow lr_row2 = anv_data.Rows.Add();
                  lr_row2["os_cislo"] = ll_celkcastka;
                  lr_row2["cislo_pom"] = ll_cislopom;
                  lr_row2["str"] = anv_vazby2.Rows[ll_i1]["str"];
                  lr_row2["id_vazby"] = anv_vazby2.Rows[ll_i1]["id_vazby"];
                  lr_row2["typ_vazby"] = anv_vazby2.Rows[ll_i1]["typ_vazby"];
                  lr_row2["id_vazby2"] = anv_vazby2.Rows[ll_i1]["id_vazby2"];
                  lr_row2["typ_vazby2"] = anv_vazby2.Rows[ll_i1]["typ_vazby2"];
                  if (ll_kateg != null) lr_row2["prac_kateg"] = ll_kateg;
                  lr_row2["zp"] = ll_doklad.Int32OrDbNull();
                  lr_row2["zaklad"] = anv_vazby2.Rows[ll_i1]["zaklad"];
                  lr_row2["castka"] = anv_vazby2.Rows[ll_i1]["castka"];
                  lr_row2["prizn"] = "n";
                  lr_row2["id_podniku"] = ll_id_podnik;
                }
              }
            }

            // priznak anv_radek.prizn='a' - radek po uspesnem uloyeni
            sql = "select c_dokladu,sum(castka) " +
                               " from pichacky" +
                               " where id_podniku=@id_podniku and kod=@kod and datum=@datum" +
                                " group by c_dokladu order by c_dokladu";
            // Reconciliation sums the booked 999 amounts of this company for the month per
            // c_dokladu. Each sum is compared with the computed castka of the anv_data rows of
            // this company whose zp equals that code.
            args = new ParametryPrikazu();
            args.Add(new VelmeZo("id_podniku", DbType.Int32, ll_id_podnik));
            args.Add(new VelmeZo("kod", DbType.Int32, ai_kod));
            args.Add(new VelmeZo("datum", DbType.Date, ad_datum));
            using (IDataReader olr_rozp = SqlPrikaz.ExecuteReader(sql, args))
            {
              while (olr_rozp.Read())
              {
                ll_zdrav_poj = GetNullOrData.GetInt16(olr_rozp, 0);
                // ll_zaklad holds the booked total for the code here, not a base.
                ll_zaklad = GetNullOrData.GetDecimal(olr_rozp, 1, decimal.Zero);
                ll_castka = 0;
                ll_maxcastka = null;
                ll_maxindex = -1;

                ls_filtr = "id_podniku=" + ll_id_podnik;
                if (ll_zdrav_poj == null) ls_filtr += " and zp is null";
                else ls_filtr += " and zp=" + ll_zdrav_poj.ToString();

                DataRow[] olr_radky = anv_data.Select(ls_filtr);
                // Each matched row is marked 'a'. The tracked row is the one with the largest
                // castka, keeping the first on ties. When as_strzaokrrozd is set, only rows with
                // that str can become tracked. A row not above the current maximum is skipped
                // before the str test.
                for (int i2 = 0; i2 < olr_radky.Length; i2++)
                {
                  ll_castka += (decimal)olr_radky[i2]["castka"];
                  olr_radky[i2]["prizn"] = "a";
                  if (ll_maxcastka != null && olr_radky[i2]["castka"].SafeDecimal() <= ll_maxcastka) continue;
                  if (as_strzaokrrozd == "" || as_strzaokrrozd == olr_radky[i2]["str"].SafeString())
                  {
                    ll_maxcastka = olr_radky[i2]["castka"].SafeDecimal();
                    ll_maxindex = anv_data.Rows.IndexOf(olr_radky[i2]);
                  }
                }

                // A difference is handled only when the booked and computed totals differ. For
                // example, booked 5000 against computed 4998 leaves 2.
                if (ll_castka != ll_zaklad)
                {
                  // With ab_pricistzaokrrozd set and a tracked row found, the difference is added
                  // to that row's castka. In every other case it becomes a separate row.
                  if (ab_pricistzaokrrozd && ll_maxindex != -1)
                    anv_data.Rows[ll_maxindex]["castka"] = (anv_data.Rows[ll_maxindex]["castka"].SafeDecimal() + (ll_zaklad - ll_castka));
                  else
                  {
                    // Without a tracked row, str comes from as_strzaokrrozd or from zjistiStr. The
                    // category comes from zjistiPK only when dle_pk is set, and the links are
                    // null. Either helper failing throws NoticeException with its as_err.
                    if (ll_maxindex == -1)
                    {
                      if (as_strzaokrrozd != "") ls_str = as_strzaokrrozd;
                      else if (!zjistiStr(ad_datum,
                                          ref ls_str,
                                          ref as_err)) throw new NoticeException(as_err);
                      if (dle_pk)
                      {
                        if (!zjistiPK(ad_datum,
                                      ref ll_kateg,
                                      ref as_err)) throw new NoticeException(as_err);
                      }
                      else ll_kateg = null;
                      ll_za_vazby = null;
                      ls_za_typ_vazby = null;
                      ll_dlevymeru2 = null;
                      ls_dlevym4 = null;
                    }
                    else
                    {
                      // With a tracked row, the new row copies that row's category and both link
                      // pairs. It also takes the row's str unless as_strzaokrrozd overrides it.
                      if (as_strzaokrrozd != "") ls_str = as_strzaokrrozd;
                      else ls_str = anv_data.Rows[ll_maxindex]["str"].SafeString();
                      ll_kateg = anv_data.Rows[ll_maxindex]["prac_kateg"].SafeInt32();
                      ll_za_vazby = anv_data.Rows[ll_maxindex]["id_vazby"].SafeInt32();
                      ls_za_typ_vazby = anv_data.Rows[ll_maxindex]["typ_vazby"].SafeString();
                      ll_dlevymeru2 = anv_data.Rows[ll_maxindex]["id_vazby2"].SafeInt32();
                      ls_dlevym4 = anv_data.Rows[ll_maxindex]["typ_vazby2"].SafeString();
                    }
                    // The difference row has no os_cislo or cislo_pom and a zaklad of 0. Its
                    // castka equals the booked amount minus the computed amount, and it is created
                    // already marked 'a'.
                    DataRow anv_neznamy = anv_data.Rows.Add();
                    anv_neznamy["str"] = ls_str;
                    anv_neznamy["id_vazby"] = ll_za_vazby.Int32OrDbNull();
                    anv_neznamy["typ_vazby"] = ls_za_typ_vazby.StringOrDbNull();
                    anv_neznamy["id_vazby2"] = ll_dlevymeru2.Int32OrDbNull();
                    anv_neznamy["typ_vazby2"] = ls_dlevym4.StringOrDbNull();
                    anv_neznamy["prac_kateg"] = ll_kateg.Int32OrDbNull();
                    anv_neznamy["zp"] = ll_zdrav_poj.Int32OrDbNull();
                    anv_neznamy["zaklad"] = 0;
                    anv_neznamy["castka"] = (ll_zaklad - ll_castka);
                    anv_neznamy["prizn"] = "a";
                    anv_neznamy["id_podniku"] = ll_id_podnik;
                  }
                }
              }
            }

            // nuluji neulozene
            DataRow[] olr_vysl = anv_data.Select("id_podniku=" + ll_id_podnik + " and prizn='n'");
            // Rows of this company still marked 'n' carry a zp with no booked 999 sum. Their
            // castka is zeroed, so the castka of the company's rows adds up to its booked 999
            // total.
            for (int i2 = 0; i2 < olr_vysl.Length; i2++)
            {
              olr_vysl[i2]["castka"] = 0;
              olr_vysl[i2]["prizn"] = "a";
            }

            // pokud neni napriklad u (OSS, kraj) rozdeleni podle zdrav pojistoven je nutne scitat radky
            olr_vysl = anv_data.Select("id_podniku=" + ll_id_podnik,
                                       "os_cislo ASC, cislo_pom ASC, str ASC, prac_kateg ASC, id_vazby ASC, typ_vazby ASC, id_vazby2 ASC, typ_vazby2 ASC");
            // When dle_zp is false, zp is set to null on every row of anv_data, including rows of
            // earlier companies. Each row is compared with the row just before it in anv_data.Rows
            // order. If os_cislo, cislo_pom, both link pairs, prac_kateg and id_podniku all match
            // as strings via Differ, zaklad and castka are added into the earlier row and the
            // later row is removed.
            if (!dle_zp)
            {
              ll_i1 = 0;
              ll_zdrav_poj = null;
              anv_data.DefaultView.Sort = "id_podniku ASC, os_cislo ASC, cislo_pom ASC, str ASC, prac_kateg ASC, id_vazby ASC, typ_vazby ASC, id_vazby2 ASC, typ_vazby2 ASC";
              // The index advances only when two neighbours differ. After a removal, the next row
              // is compared with the same earlier row, so three equal neighbours collapse into
              // one.
              while (ll_i1 < anv_data.Rows.Count)
              {
                anv_data.Rows[ll_i1]["zp"] = ll_zdrav_poj.Int32OrDbNull();
                if (ll_i1 > 0)
                {
                  if (anv_data.Rows[ll_i1 - 1]["os_cislo"].SafeString().Differ(anv_data.Rows[ll_i1]["os_cislo"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["cislo_pom"].SafeString().Differ(anv_data.Rows[ll_i1]["cislo_pom"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["id_vazby"].SafeString().Differ(anv_data.Rows[ll_i1]["id_vazby"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["typ_vazby"].SafeString().Differ(anv_data.Rows[ll_i1]["typ_vazby"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["id_vazby2"].SafeString().Differ(anv_data.Rows[ll_i1]["id_vazby2"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["typ_vazby2"].SafeString().Differ(anv_data.Rows[ll_i1]["typ_vazby2"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["prac_kateg"].SafeString().Differ(anv_data.Rows[ll_i1]["prac_kateg"].SafeString()) ||
                      anv_data.Rows[ll_i1 - 1]["id_podniku"].SafeString().Differ(anv_data.Rows[ll_i1]["id_podniku"].SafeString()))
                  {
                    ll_i1++;
                  }
                  else
                  {
                    anv_data.Rows[ll_i1 - 1]["zaklad"] = anv_data.Rows[ll_i1 - 1]["zaklad"].SafeDecimal()
                        + anv_data.Rows[ll_i1]["zaklad"].SafeDecimal();
                    anv_data.Rows[ll_i1 - 1]["castka"] = anv_data.Rows[ll_i1 - 1]["castka"].SafeDecimal()
                        + anv_data.Rows[ll_i1]["castka"].SafeDecimal();
                    anv_data.Rows.RemoveAt(ll_i1);
                  }
                }
                else { ll_i1++; }
              }
            }
          }
        }
      }
      // Reaching this line means every company in range was processed without a NoticeException.
      return true;
    }
  }
}
