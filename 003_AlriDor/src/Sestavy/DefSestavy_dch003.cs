/*
 * Builds a report table that sets absences entered as absence records against absences summed from
 * recorded attendance times, for the period from the given date to its PosledniDen, and marks each
 * row where the two disagree. DataBind first reads absence records whose codes are payroll codes
 * listed on the attendance codes from GetKodyDokladAbs, merges records that continue one another,
 * and fills the m_ columns. It then sums attendance for each employment relationship, merges
 * summed absences separated only by days without a shift, and fills the d_ columns of matching
 * rows or adds new rows. Both passes write into the inherited Table, so the absence-record pass
 * must run first: the attendance pass finds its rows by kod1..kod3 and the m_ dates. A final pass
 * fills kod and sets rozdil to "a" or "n".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;

using AlriDor;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using AlriDor.Sestavy;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report data source marked with DataObject so data-bound controls can call Retrieve; DataBind
    /// fills the inherited Table with the columns that GetSloupce lists.
    /// </summary>
    [Author("AB", "23.6.2009")]
    [DataObject]
    public class DefSestavy_dch003 : SestavaParent
    {
        /// <summary>
        /// Packs obdobi into DatumOd, the comma-separated seznamStr into PracStr and co into OAS0,
        /// then passes them to the base Retrieve. OAS0 "prac_str" filters on prac_pom.prac_str and
        /// "kmen_str" on pracovnici.kmen_str; any other value adds no filter on the list.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, string seznamStr, string co)
        {
            var args = new RetrieveArgs();
            {
                args.DatumOd = obdobi;
                args.PracStr = seznamStr;
                args.OAS0 = co;
            }
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            var _pd = args.DatumOd;
            // An unset date returns a fresh DataTable with no columns rather than Table.
            if (_pd == new DateTime())
                return new DataTable();

            var parDch = new ParametryDochazky();
            // Each entry pairs an attendance kod with up to three payroll codes; with no entries
            // there is nothing to compare, so the report stops with a notice.
            var kody = ParametryDochazky.GetKodyDokladAbs();
            if (kody.Count == 0)
                throw new NoticeException("Sestavu nelze vytvořit. V číselníku kódů pro docházku nejsou žádné " +
                    " kódy dokladovaných absencí. Prosím doplnit.");//26.7.2021

            // Collects two things in one loop: where, a filter on attendance codes, and kodyStr,
            // the payroll codes. With entries {kod 10, mzd_kod1 100} and {kod 20, mzd_kod1 200,
            // mzd_kod2 201}, where becomes "( kod=10 or  kod=20)" and kodyStr becomes
            // "100,200,201,".
            string where = "(";
            string kodyStr = "";
            for (int i = 0; i < kody.Count; i++)
            {
                where += " kod=" + kody[i].kod;
                if (i < kody.Count - 1)
                    where += " or ";

                if (kody[i].mzd_kod1 != null)
                    kodyStr += kody[i].mzd_kod1 + ",";

                if (kody[i].mzd_kod2 != null)
                    kodyStr += kody[i].mzd_kod2 + ",";

                if (kody[i].mzd_kod3 != null)
                    kodyStr += kody[i].mzd_kod3 + ",";
            }
            // Drops the trailing comma left by the loop, so "100,200,201," becomes "100,200,201".
            kodyStr = kodyStr.Substring(0, kodyStr.Length - 1);
            where += ")";

            var datumOd = args.DatumOd;
            var datumDo = datumOd.PosledniDen();

            decimal os_cislo = 0;
            short cislo_pom = 0;
            bool vse_v_jednom_radku = false;

            // An empty list returns Table before either query runs, so no rows are added.
            if (string.IsNullOrEmpty(args.PracStr))
                return Table;
            // Selects absence records that overlap the period (start on or before @posledni, end
            // open or on or after @prvni), joined to the person and to the same employment
            // relationship, and skips records whose zpet_propl is 's'.
            string sql = "select absence.os_cislo,absence.cislo_pom,pracovnici.kmen_str, prijmeni, jmeno, " +
                " absence.kod, dat_od, dat_do, hodiny, hodiny_posl, " +
                " prac_pom.typ_kal, prac_pom.smena, prac_pom.hod_uvazek, prac_pom.zak_uvazek, prac_pom.prac_str, prac_pom.datum_ukonc,absence.dny, absence.c_dokladu " +
                " from absence,pracovnici,prac_pom " +
                " where absence.os_cislo=pracovnici.os_cislo " +
                " and (zpet_propl IS NULL OR zpet_propl<>'s') " +
                " and dat_od<=@posledni and (dat_do IS NULL OR dat_do>=@prvni)" +
                " and prac_pom.os_cislo=absence.os_cislo " +
                " and prac_pom.cislo_pom=absence.cislo_pom ";

            if (args.OAS0 == "prac_str")
                sql += " and prac_pom.prac_str in(@stred)";
            else if (args.OAS0 == "kmen_str")
                sql += " and pracovnici.kmen_str in(@stred)";
            sql += " and absence.kod in(@kody)";

            // PO_POMERECH decides where the doch_karta='a' condition applies: to the employment
            // relationship itself, or, through the subquery, to any pracovnici row with the same
            // os_cislo.
            if (ParametryDochazky.PO_POMERECH)
                sql += DochazkaFunkce.Dch_vse_podminka(" and prac_pom.doch_karta='a'");
            else
                sql += " and (0<(select count(*) from pracovnici b" +
                    " where absence.os_cislo=b.os_cislo " +
                    DochazkaFunkce.Dch_vse_podminka(" and b.doch_karta='a'") + "))";

            // Sorting by os_cislo keeps each person's records together as they are merged into
            // rows below.
            sql += " order by absence.os_cislo";

            var pp1 = new ParametryPrikazu();
            pp1.Add(new VelmeZo("prvni", DbType.Date, datumOd));
            pp1.Add(new VelmeZo("posledni", DbType.Date, datumDo));
            // Both lists are bound as lists of strings for the IN clauses; an entry such as "A,B"
            // yields two values.
            pp1.Add(new VelmeZo("stred", DbType.String, args.PracStr.Split(',').ToList()));
            pp1.Add(new VelmeZo("kody", DbType.String, kodyStr.Split(',').ToList()));//od 1.1.2020 zapracovań mzdové kódy
            var pp = pp1;

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, pp))
            {
                while (reader.Read())
                {
                    os_cislo = reader.GetDecimal(0);
                    cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
                    var kmenStr = GetNullOrData.GetString(reader, 2);
                    var drDatumUkonceni = GetNullOrData.GetDateTime(reader, 15);
                    var absDny = GetNullOrData.GetDecimal(reader, 16);
                    // Column 17 is absence.c_dokladu; its value is passed to
                    // NactiDnyPrerusOtcovska for one code below.
                    var adc_prac_typ = GetNullOrData.GetInt32(reader, 17, 0);

                    // Rows the current user has no right to see are skipped entirely and add
                    // nothing to the table.
                    if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, kmenStr))
                    {
                        var adi_kod = GetNullOrData.GetInt16(reader, 5, 0);
                        DateTime? ad_od = GetNullOrData.GetDateTime(reader, 6);
                        DateTime? ad_do = GetNullOrData.GetDateTime(reader, 7);

                        // Turns the record's payroll code into every attendance kod that lists it
                        // among mzd_kod1..3, in list order.
                        List<short> seznamMzdkodu = _prevodNaDochazkovy(adi_kod, ad_od, ad_do, kody);//05.02.2021

                        // The null check is needed because a lifted comparison with null is false;
                        // after these lines both dates lie inside the period.
                        if (ad_od < datumOd || ad_od == null)
                            ad_od = datumOd;
                        if (ad_do > datumDo || ad_do == null)
                            ad_do = datumDo;

                        DataRow dr = null;
                        DataRow[] foundRows = null;
                        if (ad_od != null)
                        {
                            DateTime casOd = ad_od.Value;
                            // The day before this record's start is used to find a row whose last
                            // merged record ended the previous day.
                            casOd = casOd.AddDays(-1);

                            string mzdKody = "";
                            if (seznamMzdkodu.Count > 0)
                            {
                                // Two attendance codes per payroll code is the limit; a third
                                // stops the report with a notice.
                                if (seznamMzdkodu.Count >= 3)
                                    throw new NoticeException("V číselníku docházkových kódů je stejný mzdový kód zadán u tří nebo více " +
                                        "docházkových kódů. Prosím opravit.");//26.7.2021
                                for (int i = 0; i < seznamMzdkodu.Count && i < 3; i++)
                                {
                                    if (!String.IsNullOrEmpty(mzdKody))
                                        mzdKody += " or ";
                                    // For attendance codes [10, 20] this builds "( kod1=10 or
                                    // kod2=20 )", matching the slots written into new rows below.
                                    mzdKody += " kod" + (i + 1) + "=" + seznamMzdkodu[i];
                                }
                                mzdKody = "(" + mzdKody + " )";
                            }

                            // Looks for a row of the same person and relationship with the same
                            // code slots whose m_do_puv is the day before this record starts,
                            // meaning this record continues it.
                            foundRows = Table.Select("os_cislo=" + os_cislo +
                                    " and cislo_pom=" + cislo_pom + " and " + mzdKody +
                                    " and m_do_puv=#" + casOd.ToString("yyyy-MM-dd") + "#");
                        }

                        // Only a single match is extended; no match or several matches start a new
                        // row.
                        if (foundRows != null && foundRows.Length == 1)
                        {
                            dr = foundRows[0];
                            vse_v_jednom_radku = true;
                        }
                        else
                        {
                            vse_v_jednom_radku = false;
                            dr = Table.Rows.Add();
                            dr["os_cislo"] = os_cislo;
                            dr["cislo_pom"] = cislo_pom;
                            dr["prijmeni"] = GetNullOrData.GetDbString(reader, 3);
                            dr["jmeno"] = GetNullOrData.GetDbString(reader, 4);
                            dr["kmen_str"] = kmenStr;
                            dr["prac_str"] = GetNullOrData.GetString(reader, 14, "").Trim();
                            // Attendance codes fill kod1, kod2 in order; kod stays empty here and
                            // is filled at the end or in the attendance pass.
                            for (int i = 0; i < seznamMzdkodu.Count; i++)
                                dr["kod" + (i + 1)] = seznamMzdkodu[i];
                            // The name is looked up from the record's own code in column 5, not
                            // from the attendance codes.
                            dr["nazev"] = AlriDor.Ciselniky.CisDchKody.GetNazev((short)GetNullOrData.GetDbInt16(reader, 5));
                            if (drDatumUkonceni != null)
                                dr["datum_ukonc"] = drDatumUkonceni;
                        }

                        if (ad_od < datumOd || ad_od == null)
                            ad_od = datumOd;
                        if (ad_do > datumDo || ad_do == null)
                            ad_do = datumDo;

                        DateTime datumNastupu;
                        DateTime? datumUkonceni;
                        Prac_pom.Get_datum_nastupu_ukonc(os_cislo, cislo_pom,
                            out datumNastupu, out datumUkonceni);

                        // A relationship that ends inside the span cuts the span at its end date.
                        if (datumUkonceni != null && ad_do != null && datumUkonceni < ad_do)
                            ad_do = datumUkonceni;

                        // A new row takes this record's start; a continued row keeps its first
                        // start, and ad_od is reset to it so the day and hour counts below cover
                        // the whole merged span.
                        if (!vse_v_jednom_radku)
                        {
                            dr["m_od"] = ad_od;
                            dr["m_od_puv"] = ad_od;
                        }
                        else
                            ad_od = Convert.ToDateTime(dr["m_od"]);
                        dr["m_do"] = ad_do;
                        // m_do_puv always follows the end of the last merged record, which is what
                        // the continuation lookup compares against.
                        dr["m_do_puv"] = ad_do;

                        decimal? m_hodiny = GetNullOrData.GetDecimal(reader, 8);
                        decimal? m_hodiny_posl = GetNullOrData.GetDecimal(reader, 9);

                        // Missing hours count as zero, so the subtractions below always have a
                        // value.
                        if (m_hodiny == null)
                            m_hodiny = 0;
                        if (m_hodiny_posl == null)
                            m_hodiny_posl = 0;

                        short? typKal = GetNullOrData.GetInt16(reader, 10);
                        short? smena = GetNullOrData.GetInt16(reader, 11);
                        decimal? hodUvazek = GetNullOrData.GetDecimal(reader, 12);
                        decimal? hodUvazekSkut = GetNullOrData.GetDecimal(reader, 13);

                        decimal m_dny = 0;
                        // Working and holiday days and hours for the span are computed from the
                        // relationship's calendar type, shift and two hour fields.
                        var pracdnySvatky = Funkce.PracdnySvatky.Get(ad_od.Value, ad_do.Value,
                            typKal, smena, hodUvazekSkut, hodUvazek);

                        // For this code the days from NactiDnyPrerusOcr are added to the working
                        // days, and to the working hours multiplied by hod_uvazek.
                        if (adi_kod == 512)//18.10.2023 úprava a doplnění výpočtu pro 512
                        {
                            m_dny = Funkce.Absence.NactiDnyPrerusOcr(os_cislo, cislo_pom, ad_od.Value, ad_do.Value);
                            pracdnySvatky.Prac += (short)m_dny;
                            if (hodUvazek != 0)
                                pracdnySvatky.Prhod += (short)(m_dny * hodUvazek);
                        }

                        decimal m_hodiny_vysl = 0;
                        decimal m_dny_dorovnani_otc = 0;
                        
                        // For these codes the hours are derived: expected hours minus recorded
                        // ones. With Prhod 160, Svhod 8, hodiny 16 and hodiny_posl 0 the result is
                        // 152.
                        if (adi_kod == 511 || adi_kod == 509 || adi_kod == 508 || adi_kod == 831 || adi_kod == 517 || adi_kod == 512)//18.10.2023
                        {
                            m_hodiny_vysl = ((pracdnySvatky.Prhod + pracdnySvatky.Svhod) - m_hodiny - m_hodiny_posl).Value;
                            //pracdnySvatky.Prhod - prac. hod., Svhod - svatek. hod.
                        }
                        else if (adi_kod == 855)//18.5.2021
                        {
                            // For this code NactiDnyPrerusOtcovska gives the amount subtracted
                            // from the expected hours instead of the recorded hours.
                            m_dny_dorovnani_otc = Funkce.Absence.NactiDnyPrerusOtcovska(ad_od.Value, ad_do.Value, adc_prac_typ);
                            m_hodiny_vysl = ((pracdnySvatky.Prhod + pracdnySvatky.Svhod) - m_dny_dorovnani_otc).Value;
                        }
                        else if (m_hodiny != null)
                            m_hodiny_vysl = m_hodiny.Value;

                        dr["m_hodiny"] = m_hodiny_vysl;

                        decimal m_dny_1 = 0;
                        if (adi_kod == 511 || adi_kod == 509 || adi_kod == 508 || adi_kod == 831 || adi_kod == 517 || adi_kod == 512)//18.10.2023
                        {
                            // Days are the same hour figure divided by hod_uvazek: (160 + 8 - 16 -
                            // 0) / 8 = 19. A missing or zero value gives 0 days instead of
                            // dividing.
                            if (hodUvazek != null && hodUvazek > 0)
                                m_dny_1 = ((pracdnySvatky.Prhod + pracdnySvatky.Svhod - m_hodiny - m_hodiny_posl) / hodUvazek).Value;
                            else
                                m_dny_1 = 0;
                        }
                        else if (adi_kod == 855)//18.5.2021
                        {
                            if (hodUvazek != null && hodUvazek > 0)
                                m_dny_1 = (((pracdnySvatky.Prhod + pracdnySvatky.Svhod) - m_dny_dorovnani_otc) / hodUvazek).Value;
                            else
                                m_dny_1 = 0;
                        }
                        else if (absDny != null)
                            m_dny_1 = absDny.Value;

                        dr["m_dny"] = m_dny_1;
                    }
                }
            }

            // Selects employment relationships running on the first day whose person has
            // attendance times in the period with one of the codes in where and a status other
            // than 'D'; where is inserted as text and not bound as a parameter.
            string sql2 = "select a.os_cislo, a.cislo_pom,kmen_str, pracovnici.jmeno,pracovnici.prijmeni, a.prac_str, a.datum_ukonc " +
                " from prac_pom a,pracovnici " +
                " where a.datum_nastupu<=@posledni and (a.datum_ukonc>=@prvni or a.datum_ukonc IS NULL)" +
                " and a.os_cislo=pracovnici.os_cislo " +
                " and a.os_cislo IN (select os_cislo from v_dch_casy where " + where + " and cas between @prvni17 and @posledni17 and" +
                " (status is null or status<>'D'))";

            if (args.OAS0 == "prac_str")
                sql2 += " and a.prac_str in(@stred)";
            else if (args.OAS0 == "kmen_str")
                sql2 += " and pracovnici.kmen_str in(@stred)";

            if (ParametryDochazky.PO_POMERECH)
                sql2 += DochazkaFunkce.Dch_vse_podminka(" and a.doch_karta='a'");
            else
                sql2 += " and (0<(select count(*) from pracovnici b" +
                    " where a.os_cislo=b.os_cislo " +
                    DochazkaFunkce.Dch_vse_podminka(" and b.doch_karta='a' ") + "))";

            sql2 += " order by a.os_cislo ";

            var pp2 = new ParametryPrikazu();
            pp2.Add(new VelmeZo("prvni", DbType.Date, datumOd));
            // Binding @posledni to the first day limits the query to relationships that are
            // running on that day.
            pp2.Add(new VelmeZo("posledni", DbType.Date, datumOd));//chci jen pomery, ktere v den datum_od pracuji
            // The times in v_dch_casy are compared as strings in the ToString17 format, from the
            // first day to the last minute of datumDo.
            pp2.Add(new VelmeZo("prvni17", DbType.String, datumOd.ToString17()));
            pp2.Add(new VelmeZo("posledni17", DbType.String, datumDo.PosledniMinuta().ToString17()));
            pp2.Add(new VelmeZo("stred", DbType.String, args.PracStr.Split(',').ToList()));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql2, pp2))
            {
                while (reader.Read())
                {
                    os_cislo = reader.GetDecimal(0);
                    var temp = GetNullOrData.GetInt16(reader, 1);
                    cislo_pom = temp.Value;
                    var kmenStr = GetNullOrData.GetString(reader, 2);
                    var pracStr = GetNullOrData.GetString(reader, 5, "").Trim();
                    var drDatumUkonceni = GetNullOrData.GetDateTime(reader, 6);

                    if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, kmenStr))
                    {
                        var jmeno = GetNullOrData.GetString(reader, 3);
                        var prijmeni = GetNullOrData.GetString(reader, 4);

                        DochazkaFunkce df = new DochazkaFunkce();
                        StrZam strukturaPomeru;
                        strukturaPomeru = new StrZam();
                        // The relationship structure is filled for the first day and then passed
                        // by ref to the summing calls.
                        df.NaplnStrukturuStrZam(datumOd, os_cislo, cislo_pom, ref strukturaPomeru);

                        StrPracdnySvatky str;
                        TDataSet data2 = new TDataSet();
                        // GetSumaci loads the attendance data for the period into data2; its
                        // absence table is summed by SesumujAbsence2 and then merged across
                        // shift-free days by _sesumujPoKalendarnichDnech.
                        Dochazka.Dochazka.GetSumaci(datumOd, datumDo, ref strukturaPomeru, true, ref data2, false, false);
                        DataTable absence = data2.Tables["absence"];
                        StrPracdnySvatky.Init(os_cislo, cislo_pom, datumOd, out str);
                        DataTable sesumovano = PrenosDochazky.SesumujAbsence2(ref parDch, ref strukturaPomeru, ref absence, ref str, datumOd, datumDo);
                        sesumovano = _sesumujPoKalendarnichDnech(sesumovano, str);

                        // Keeps only summed absences whose kod is one of the attendance codes from
                        // GetKodyDokladAbs.
                        var absen = sesumovano.Select(where);

                        foreach (DataRow dr in absen)
                        {
                            short li_kod = Convert.ToInt16(dr["kod"]);
                            DateTime ad_od_tmp = Convert.ToDateTime(dr["dat_od"]);
                            DateTime ad_do_tmp = Convert.ToDateTime(dr["dat_do"]);

                            decimal m_hodiny = Convert.ToDecimal(dr["hodiny"]);

                            // Finds rows of the same relationship that carry this code in any slot
                            // and whose m_ span overlaps the summed absence.
                            DataRow[] rows2 = Table.Select("os_cislo=" + os_cislo +
                                " and cislo_pom=" + cislo_pom + " and (kod1=" + li_kod + " or kod2=" + li_kod + " or kod3=" + li_kod +
                                ") and m_od<=#" + ad_do_tmp.ToString("yyyy-MM-dd") + "# and m_do>=#" + ad_od_tmp.ToString("yyyy-MM-dd") + "#");

                            // A summed absence with no matching row gets a row with only d_
                            // values, which the final pass marks as a difference unless its days
                            // and hours are both zero.
                            if (rows2.Length == 0)
                            {
                                DataRow dr2 = Table.Rows.Add();
                                dr2["os_cislo"] = os_cislo;
                                dr2["cislo_pom"] = cislo_pom;
                                dr2["prijmeni"] = prijmeni;
                                dr2["kmen_str"] = kmenStr;
                                dr2["prac_str"] = pracStr;//19.1.2021
                                dr2["jmeno"] = jmeno;
                                dr2["kod"] = li_kod;
                                dr2["nazev"] = AlriDor.Ciselniky.CisDchKody.GetNazev(li_kod);

                                // Passing null as the previous hours means only this absence's
                                // hours count toward the days.
                                dr2["d_dny"] = _dopoctiDny(os_cislo, cislo_pom, strukturaPomeru.PracPom.Hod_uvazek,
                                    ad_od_tmp, ad_do_tmp, m_hodiny, null);
                                dr2["d_hodiny"] = m_hodiny;
                                dr2["d_od"] = ad_od_tmp.Date;
                                dr2["d_do"] = ad_do_tmp.Date;

                                if (drDatumUkonceni != null)
                                    dr2["datum_ukonc"] = drDatumUkonceni;
                            }
                            else//19.10.2017
                            {
                                DateTime dt1;
                                DateTime dt2;
                                var d_do = GetNullOrData.GetNullableDateTime(rows2[0]["d_do"]);
                                var d_od = GetNullOrData.GetNullableDateTime(rows2[0]["d_od"]);

                                // When several rows together span exactly this absence and their
                                // m_hodiny add up to its hours, each row copies its m_ values into
                                // d_ and the absence is done.
                                if (rows2.Length > 1)
                                {
                                    var m_odA = GetNullOrData.GetNullableDateTime(rows2[0]["m_od"]);
                                    var m_doA = GetNullOrData.GetNullableDateTime(rows2[rows2.Length - 1]["m_do"]);
                                    if (m_odA == ad_od_tmp && m_doA == ad_do_tmp)
                                    {
                                        decimal d_hodiny_2 = 0;
                                        foreach (DataRow dr2 in rows2)
                                            if (dr2["m_hodiny"] != System.DBNull.Value)
                                                d_hodiny_2 += Convert.ToDecimal(dr2["m_hodiny"]);
                                        if (d_hodiny_2 == m_hodiny)
                                        {
                                            foreach (DataRow dr2 in rows2)
                                            {
                                                dr2["d_od"] = dr2["m_od"];
                                                dr2["d_do"] = dr2["m_do"];
                                                dr2["d_hodiny"] = dr2["m_hodiny"];
                                                dr2["d_dny"] = dr2["m_dny"];
                                            }
                                            // Skips the single-row update below, since every
                                            // matched row already holds its share.
                                            continue;
                                        }
                                    }
                                }

                                bool order = false;
                                decimal? d_hodiny_3 = 0;
                                if (d_od != null && d_do != null)//zpracuj pruniky casu
                                {
                                    // With d_ dates already set by an earlier absence, they become
                                    // the dt1 and dt2 dates returned by PrunikCasovychIntervalu,
                                    // and this absence's hours are added to d_hodiny; if it
                                    // returns false, the row is left unchanged.
                                    if (F_DateTime.PrunikCasovychIntervalu(ad_od_tmp, ad_do_tmp, (DateTime)d_od, (DateTime)d_do, out dt1, out dt2))
                                    {
                                        rows2[0]["d_od"] = dt1.Date;
                                        rows2[0]["d_do"] = dt2.Date;
                                        d_hodiny_3 = GetNullOrData.GetDecimal(rows2[0]["d_hodiny"]);
                                        if (d_hodiny_3 == null)
                                            d_hodiny_3 = 0;
                                        rows2[0]["d_hodiny"] = d_hodiny_3 + m_hodiny;//jen puvodni #8.10.2024
                                        order = true;
                                    }
                                }
                                else
                                {
                                    // The first summed absence for this row sets the d_ dates
                                    // outright and adds its hours to any hours already held.
                                    rows2[0]["d_od"] = ad_od_tmp.Date;
                                    rows2[0]["d_do"] = ad_do_tmp.Date;
                                    d_hodiny_3 = GetNullOrData.GetDecimal(rows2[0]["d_hodiny"]);
                                    if (d_hodiny_3 == null)
                                        d_hodiny_3 = 0;
                                    rows2[0]["d_hodiny"] = d_hodiny_3 + m_hodiny;  //jen puvodni
                                    order = true;
                                }
                                if (order)
                                {
                                    // Days are recomputed from the updated dates, with the hours
                                    // held before this absence passed separately from its own
                                    // hours.
                                    rows2[0]["d_dny"] = _dopoctiDny(os_cislo, cislo_pom, strukturaPomeru.PracPom.Hod_uvazek,
                                            Convert.ToDateTime(rows2[0]["d_od"]), Convert.ToDateTime(rows2[0]["d_do"]), m_hodiny, d_hodiny_3);
                                    // kod is set to whichever slot holds this absence's code, so
                                    // the row shows the code that was matched.
                                    if (rows2[0]["kod1"].ToString() == li_kod.ToString())
                                        rows2[0]["kod"] = rows2[0]["kod1"];
                                    else if (rows2[0]["kod2"].ToString() == li_kod.ToString())
                                        rows2[0]["kod"] = rows2[0]["kod2"];
                                    else if (rows2[0]["kod3"].ToString() == li_kod.ToString())
                                        rows2[0]["kod"] = rows2[0]["kod3"];
                                }
                            }
                        }
                    }
                }
            }

            // Runs after both passes, over every row, whatever pass added it.
            foreach (DataRow dr in Table.Rows)
            {
                // Rows that no attendance absence matched still lack kod; the first filled slot
                // supplies it.
                if (dr["kod"] == System.DBNull.Value)//nejedna se o kod uvazku. V preklad je jen jeden z mzdkodu. Je nutne ho doplnit
                {
                    if (dr["kod1"] != System.DBNull.Value)
                        dr["kod"] = dr["kod1"];
                    else if (dr["kod2"] != System.DBNull.Value)
                        dr["kod"] = dr["kod2"];
                    else if (dr["kod3"] != System.DBNull.Value)
                        dr["kod"] = dr["kod3"];
                }
                decimal? d_dny = GetNullOrData.GetDecimal(dr["d_dny"]);
                decimal? m_dny = GetNullOrData.GetDecimal(dr["m_dny"]);
                decimal? d_hodiny = GetNullOrData.GetDecimal(dr["d_hodiny"]);
                decimal? m_hodiny = GetNullOrData.GetDecimal(dr["m_hodiny"]);
                DateTime? d_od = GetNullOrData.GetNullableDateTime(dr["d_od"]);
                DateTime? d_do = GetNullOrData.GetNullableDateTime(dr["d_do"]);
                DateTime? m_od = GetNullOrData.GetNullableDateTime(dr["m_od"]);
                DateTime? m_do = GetNullOrData.GetNullableDateTime(dr["m_do"]);

                // Empty values count as zero, so a row with neither d_ nor m_ figures compares as
                // equal.
                if (d_dny == null)
                    d_dny = 0;
                if (d_hodiny == null)
                    d_hodiny = 0;
                if (m_dny == null)
                    m_dny = 0;
                if (m_hodiny == null)
                    m_hodiny = 0;

                // Any difference in days or hours marks the row "a" without looking at the dates.
                if (!(d_dny == m_dny && d_hodiny == m_hodiny))
                {
                    dr["rozdil"] = "a";
                    continue;
                }
                // With equal figures, the row is "n" only when both start dates and both end dates
                // are equal; two empty dates also count as equal. For example, d_od set and m_od
                // empty gives "a".
                if (d_od == m_od && d_do == m_do && d_od != null && d_do != null)
                    dr["rozdil"] = "n";
                else
                {
                    bool d_od_jiny = false;
                    bool d_do_jiny = false;
                    if (d_od == m_od || d_od == null || m_od == null)
                    {
                        if (d_od == m_od)
                            d_od_jiny = true;//je to OK: hodnoty jsou nastaveny do max. rozsahu m_od a m_do zacatek odpovida pokracovani
                    }
                    
                    if (d_do == m_do || d_do == null || m_do == null)
                    {
                        if (d_do == m_do)
                            d_do_jiny = true;//je to OK: hodnoty jsou nastaveny do max. rozsahu m_od a m_do konec odpovida pokracovani
                    }
                       
                    dr["rozdil"] = d_od_jiny && d_do_jiny ? "n" : "a";
                }
            }

            return Table;
        }

        /// <summary>
        /// Merges summed absences of the same code when the days between one absence's end and the
        /// next one's start all have a shift length of zero, adding their days and hours into one
        /// row.
        /// </summary>
        private DataTable _sesumujPoKalendarnichDnech(DataTable sesumovano, StrPracdnySvatky str)
        {
            bool bool_pokracovani_ineter = false;
            // nesesum gets the same columns but no rows; kept and merged rows are written there,
            // and the input table is not changed.
            DataTable nesesum = sesumovano.Clone();
            DataView view = new DataView(sesumovano);
            // The distinct kod values drive the outer loop, so each code's rows are merged only
            // with each other.
            DataTable vse = view.ToTable(true, "kod");
            for (int i = 0; i < vse.Rows.Count; i++)
            {
                int li_kod = Convert.ToInt32(vse.Rows[i]["kod"]);

                bool_pokracovani_ineter = false;
                DataRow[] rows = sesumovano.Select("kod=" + li_kod);
                // The default DateTime marks that this code has no earlier row yet, so its first
                // row is always imported.
                DateTime? ad_konec_exist = new DateTime();
                for (int k = 0; k < rows.Length; k++)
                {
                    DateTime ad_od = Convert.ToDateTime(rows[k]["dat_od"]);
                    DateTime ad_do = Convert.ToDateTime(rows[k]["dat_do"]);
                    decimal dny = 0;
                    decimal hodiny = 0;
                    if (rows[k]["dny"] != System.DBNull.Value)
                        dny = Convert.ToDecimal(rows[k]["dny"]);
                    if (rows[k]["hodiny"] != System.DBNull.Value)
                        hodiny = Convert.ToDecimal(rows[k]["hodiny"]);

                    // Checks each day from the day after the previous end up to the day before
                    // this start. If the previous absence ends on Friday, this one starts on
                    // Monday, and Saturday and Sunday have shift length 0, they merge; an absence
                    // starting the day after the previous end merges without any check.
                    if (ad_konec_exist != new DateTime())
                    {
                        int daysDiff = (int)F_DateTime.DaysAfter((DateTime)ad_konec_exist, ad_od);//1 pokud den sem den tam
                        DateTime checkingDate = ((DateTime)ad_konec_exist).AddDays(1);
                        bool_pokracovani_ineter = true;
                        while (checkingDate < ad_od)
                        {
                            decimal? delka = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str, checkingDate).Delka;
                            if (delka != 0)
                            {
                                bool_pokracovani_ineter = false;
                                break;
                            }
                            checkingDate = checkingDate.AddDays(1);
                        }
                    }

                    // The last row of nesesum is the previous row of this same code, because each
                    // code's rows are handled in one unbroken run.
                    if (bool_pokracovani_ineter)
                    {
                        nesesum.Rows[nesesum.Rows.Count - 1]["dat_do"] = ad_do;

                        if (nesesum.Rows[nesesum.Rows.Count - 1]["dny"] != System.DBNull.Value)
                            nesesum.Rows[nesesum.Rows.Count - 1]["dny"] = Convert.ToDecimal(nesesum.Rows[nesesum.Rows.Count - 1]["dny"]) + dny;
                        else
                            nesesum.Rows[nesesum.Rows.Count - 1]["dny"] = dny;

                        if (nesesum.Rows[nesesum.Rows.Count - 1]["hodiny"] != System.DBNull.Value)
                            nesesum.Rows[nesesum.Rows.Count - 1]["hodiny"] = Convert.ToDecimal(nesesum.Rows[nesesum.Rows.Count - 1]["hodiny"]) + hodiny;
                        else
                            nesesum.Rows[nesesum.Rows.Count - 1]["hodiny"] = hodiny;
                    }
                    else
                        nesesum.ImportRow(rows[k]);
                    // The end of each row, merged or imported, becomes the reference for the next
                    // row of this code.
                    ad_konec_exist = ad_do;
                }
            }
            return nesesum;
        }

        /// <summary>
        /// Converts hours to days. For a single day it uses that day's working and holiday figures
        /// from PracdnySvatky; for a longer span it divides the earlier hours plus adc_hod by
        /// adc_hod_uvazek.
        /// </summary>
        private decimal _dopoctiDny(decimal adc_os_cislo, short ai_cislo_pom, decimal? adc_hod_uvazek,
                        DateTime ad_od, DateTime ad_do, decimal adc_hod, decimal? adc_pom)
        {
            if (adc_pom == null) adc_pom = 0;
            decimal retVal = 0;
            // The equality compares the full DateTime values, so a time part on either date sends
            // the case to the multi-day branch.
            if (ad_od == ad_do)
            {
                var pd = Funkce.PracdnySvatky.Get(adc_os_cislo, ai_cislo_pom, ad_od, ad_do);
                decimal hodin = 0;

                if (pd.Prhod != null)
                    hodin += (decimal)pd.Prhod;
                if (pd.Svhod != null)
                    hodin += (decimal)pd.Svhod;
                decimal dnuu = 0;
                if (pd.Prac != null)
                    dnuu += (decimal)pd.Prac;
                if (pd.Svat != null)
                    dnuu += (decimal)pd.Svat;

                // Hours equal to the day's full hours give the day's count; otherwise the fraction
                // of the day, e.g. 4 of 8 hours gives 0.5. A day with no hours gives 0.
                if (hodin == adc_hod)//22.5.2009
                    retVal = dnuu;
                else if (hodin != decimal.Zero)
                    retVal = adc_hod / hodin;
            }
            else
            {
                // With 16 earlier hours, adc_hod 8 and adc_hod_uvazek 8 the result is (16 + 8) / 8
                // = 3; a missing or non-positive value gives 0. adc_pom is used only in this
                // branch.
                if (adc_hod_uvazek > 0 && adc_hod_uvazek != null)
                    retVal = ((decimal)adc_pom + adc_hod) / (decimal)adc_hod_uvazek;
                else
                    retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// One attendance kod with up to three payroll codes; the instances come from
        /// GetKodyDokladAbs and are searched in both directions below.
        /// </summary>
        public class Vyr_kod_mzd_kody
        {
            public short kod { get; set; }
            public short? mzd_kod1 { get; set; }
            public short? mzd_kod2 { get; set; }
            public short? mzd_kod3 { get; set; }
        }

        /// <summary>
        /// Returns the kod of every entry whose mzd_kod1, mzd_kod2 or mzd_kod3 equals vyr_kod, in
        /// list order, or an empty list when none does.
        /// </summary>
        private List<short> _prevodNaDochazkovy(short vyr_kod, DateTime? ad_od, DateTime? ad_do,
            List<Vyr_kod_mzd_kody> seznam)
        {
            List<short> retVal = new List<short>();

            List<Vyr_kod_mzd_kody> nalezeneZaznamy = seznam
                .FindAll(x => x.mzd_kod1 == vyr_kod || x.mzd_kod2 == vyr_kod || x.mzd_kod3 == vyr_kod);
            retVal = nalezeneZaznamy.Select(a => a.kod).ToList();

            return retVal;
        }

        /// <summary>
        /// Builds a filter on the payroll codes of the entry with kod li_kod: with mzd_kod1 100 and
        /// mzd_kod3 300 it gives "( kod=100 or kod=300)" after dropping the last " or". It returns
        /// an empty string when no entry has that kod.
        /// </summary>
        private string _preklopNaMzdove(short li_kod, List<Vyr_kod_mzd_kody> seznam)//20.1.2021 retezec pro where
        {
            string where = "";
            int index = seznam.FindIndex(x => x.kod == li_kod);
            if (index > -1)
            {
                if (seznam[index].mzd_kod1 != null)
                    where += " kod=" + seznam[index].mzd_kod1 + " or";
                if (seznam[index].mzd_kod2 != null)
                    where += " kod=" + seznam[index].mzd_kod2 + " or";
                if (seznam[index].mzd_kod3 != null)
                    where += " kod=" + seznam[index].mzd_kod3 + " or";
                where = where.Substring(0, where.Length - 3);
                return "(" + where + ")";
            }
            return where;
        }

        /// <summary>
        /// Lists every column DataBind writes, with its type: identity and name columns, kod and
        /// its three slots, the d_ and m_ pairs, m_od_puv and m_do_puv, rozdil and datum_ukonc.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce retVal = new SestavaSloupce
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(short) },
                { "prijmeni", typeof(string) },
                { "jmeno", typeof(string) },
                { "prac_str", typeof(string) },
                { "kmen_str", typeof(string) },
                { "kod", typeof(short) },
                { "kod1", typeof(short) },
                { "kod2", typeof(short) },
                { "kod3", typeof(short) },
                { "nazev", typeof(string) },
                { "d_od", typeof(DateTime) },
                { "d_do", typeof(DateTime) },
                { "d_dny", typeof(decimal) },
                { "d_hodiny", typeof(decimal) },
                { "m_od", typeof(DateTime) },
                { "m_do", typeof(DateTime) },
                { "m_od_puv", typeof(DateTime) },
                { "m_do_puv", typeof(DateTime) },
                { "m_dny", typeof(decimal) },
                { "m_hodiny", typeof(decimal) },
                { "rozdil", typeof(string) },
                { "datum_ukonc", typeof(DateTime) }
            };

            return retVal;
        }
    }
}
