/*
 * Works out which medical examinations an employee still has to have as of a date, and returns
 * those results and several code lists as DataTables for data binding. Required exam kinds come
 * from the exam attributes of each workplace the employee holds (PozadovanePM) and from the
 * employee's additional-exam records (Pozadovane). Both sources go through JeSplnena, which finds
 * the latest counted exam and derives the due date. Entries of the same kind are merged so the
 * earliest due date survives. The two FormProLekare methods build the header and body of the
 * physician form, and ImportLP routes an import request and logs it.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OracleClient;
using System.Linq;


namespace AlriDor.LekarskaEvidence
{
    /// <summary>
    /// DataObject marks the class as a data component, so designer data-source binding lists its
    /// public Select methods.
    /// </summary>
    [DataObject]
    public class LekProhlidky
    {
        /// <summary>
        /// One required examination as built by PozadovanePM and Pozadovane. It is a value type, so
        /// list entries are copied when read and are replaced through RemoveAt and Add rather than
        /// edited in place.
        /// </summary>
        internal struct StrLekProhlidka
        {
            /// <summary>
            /// Exam kind, the cislo key of dr_proh. Merging of duplicates compares only this field.
            /// </summary>
            public int druh;
            public string nazev;
            /// <summary>
            /// Date of the latest counted exam, or DateTime.MinValue when none was found.
            /// PlanovaneZam and PlanovaneAll leave datum_posl empty in that case.
            /// </summary>
            public DateTime datumPosl;
            /// <summary>
            /// Due date. When the same kind arrives from several places, the entry with the
            /// earliest value is the one kept.
            /// </summary>
            public DateTime datumNasl;
            /// <summary>
            /// Whole months past due, from datumNasl to the target date. It stays 0 when the due
            /// date is not before that date.
            /// </summary>
            public int zpozdeni;
            /// <summary>
            /// Readable source text, written to the zdroj column.
            /// </summary>
            public string odkud;
            public string riziko;
            public string rizikoFaktor;
            /// <summary>
            /// PozadovanePM sets this to 0 and Pozadovane leaves the default, so it is 0 in every
            /// entry built here.
            /// </summary>
            public long idPracMista;
        }

        /// <summary>
        /// Walks the nadrizena chain of dr_proh upward and lets a later exam of any kind in the
        /// chain count as the last exam. For each kind it takes the newest prohl date strictly
        /// between datumPosl and keDni, so datumPosl can only move forward. Example: datumPosl is
        /// 2022-05-10 and an exam of the superior kind exists on 2023-01-20, before keDni;
        /// datumPosl becomes 2023-01-20. The walk stops when the nadrizena lookup yields the
        /// fallback -1.
        /// </summary>
        private void VyhovujeNadrizena(decimal osCislo, int druhProhl, DateTime keDni, ref DateTime datumPosl)
        {
            // Sorting by datum desc makes the first row the newest matching exam, and only that
            // row is read.
            IDataReader idr = SqlPrikaz.ExecuteReader("select datum from prohl where os_cislo = " + osCislo.ToString() + " and dr_proh = " + druhProhl.ToString() +
                                                      " and datum is not null and datum > " + SqlPrikaz.DateTimeToString(datumPosl) + " and datum < " +
                                                      SqlPrikaz.DateTimeToString(keDni) + " order by datum desc");
            if (idr.Read())
            {
                DateTime dat = GetNullOrData.GetDateTime(idr, 0, DateTime.MinValue);
                // A date that comes back as the MinValue fallback is ignored, and datumPosl keeps
                // its value.
                if (dat != DateTime.MinValue)
                    datumPosl = dat;
            }
            // The reader is closed before the next query and before recursing, so no reader stays
            // open at any depth of the chain.
            idr.Close();

            // -1 is the fallback given to ExecuteScalarInt32. It is taken as the end of the chain.
            int nadr = SqlPrikaz.ExecuteScalarInt32("select nadrizena from dr_proh where cislo = " + druhProhl.ToString(), -1);
            if (nadr != -1)
                VyhovujeNadrizena(osCislo, nadr, keDni, ref datumPosl);
        }

        /// <summary>
        /// Same search as VyhovujeNadrizena but it follows the predch column, so an exam of a
        /// preceding kind done after the current datumPosl also counts. JeSplnena runs the superior
        /// chain first, so this walk only finds exams later than any that chain already found.
        /// </summary>
        private void VyhovujePredchozi(decimal osCislo, int druhProhl, DateTime keDni, ref DateTime datumPosl)
        {
            IDataReader idr = SqlPrikaz.ExecuteReader("select datum from prohl where os_cislo = " + osCislo.ToString() + " and dr_proh = " + druhProhl.ToString() +
                                                      " and datum is not null and datum > " + SqlPrikaz.DateTimeToString(datumPosl) + " and datum < " +
                                                      SqlPrikaz.DateTimeToString(keDni) + " order by datum desc");
            if (idr.Read())
            {
                DateTime dat = GetNullOrData.GetDateTime(idr, 0, DateTime.MinValue);
                if (dat != DateTime.MinValue)
                    datumPosl = dat;
            }
            idr.Close();

            // Reads the predch link of the current kind into nadr. The fallback -1 ends the walk.
            int nadr = SqlPrikaz.ExecuteScalarInt32("select predch from dr_proh where cislo = " + druhProhl.ToString(), -1);
            if (nadr != -1)
                VyhovujePredchozi(osCislo, nadr, keDni, ref datumPosl);
        }

        /// <summary>
        /// Decides whether exam kind druhProhl is already fulfilled for osCislo as of keDni, and
        /// returns true when nothing needs planning. Otherwise it leaves datumPosl at the newest
        /// counted exam and raises datumNasl to that date plus cetnost months; datumNasl is never
        /// lowered. Callers pass datumPosl as MinValue and datumNasl as the earliest due date they
        /// computed. Example: last exam 2023-03-15, cetnost 24, incoming datumNasl 2022-01-01. The
        /// result is datumNasl 2025-03-15 and a return of false.
        /// </summary>
        private bool JeSplnena(decimal osCislo, int druhProhl, DateTime keDni, ref DateTime datumPosl, ref DateTime datumNasl)
        {
            // Defaults for a kind missing from dr_proh: cetnost 0 and no chain links.
            int cetn = 0;
            int nadr = -1;
            int predch = -1;

            IDataReader idr = SqlPrikaz.ExecuteReader("select cetnost, nadrizena, predch  from dr_proh where cislo = " + druhProhl.ToString());
            if (idr.Read())
            {
                cetn = GetNullOrData.GetInt32(idr, 0, 0);
                nadr = GetNullOrData.GetInt32(idr, 1, -1);
                predch = GetNullOrData.GetInt32(idr, 2, -1);
            }
            idr.Close();

            // v prvni rade se dohledavaji lekarske prohlidky
            // te, ktere maji cetnost nulovou nebo potlacenou periodu, se bez dalšího uznají
            bool voCetnostiMesice = false;

            // This query has no lower bound, unlike the chain helpers. It finds the newest exam of
            // the kind before keDni whatever datumPosl holds.
            idr = SqlPrikaz.ExecuteReader("select datum, potl_period from prohl where os_cislo = " + osCislo.ToString() + " and dr_proh = " + druhProhl.ToString() +
                                          " and datum is not null and datum < " + SqlPrikaz.DateTimeToString(keDni) + " order by datum desc");
            if (idr.Read())
            {
                DateTime dat = GetNullOrData.GetDateTime(idr, 0, DateTime.MinValue);
                if (dat != DateTime.MinValue)
                {
                    datumPosl = dat;

                    string potl_period = GetNullOrData.GetString(idr, 1);

                    // The flag is set only when an exam row with a real date exists. When the
                    // employee has no exam of the kind at all, even a kind with cetnost 0 stays
                    // unsettled and is planned.
                    if (!(cetn > 0 && potl_period != "A"))
                        voCetnostiMesice = true;
                }
            }
            idr.Close();

            // Returning here skips the chain walks and leaves datumNasl untouched.
            if (voCetnostiMesice)
                return true;

            // The superior chain runs before the previous chain, and both start from the linked
            // kind rather than from druhProhl, which the query above already covered.
            if (nadr != -1)
                VyhovujeNadrizena(osCislo, nadr, keDni, ref datumPosl);
            if (predch != -1)
                VyhovujePredchozi(osCislo, predch, keDni, ref datumPosl);

            // When no exam was found, datumPosl is still MinValue and MinValue.AddMonths gives a
            // date in the first years of the calendar. The comparison below then keeps the
            // incoming datumNasl, usually the start date. A cetnost of 0 or less never changes
            // datumNasl.
            if (cetn > 0)
            {
                DateTime datNasl = datumPosl.AddMonths(cetn);
                // stara se nemeni, protoze pri vice radech muzem dostavat ruzna data
                if (datumNasl < datNasl)
                    datumNasl = datNasl;
            }
            // false tells the caller that the exam must be planned, with datumNasl as its due
            // date.
            return false;
        }


        /// <summary>
        /// Vrací požadované lékařské prohlídky pro pracovní místo k určitému datu.
        /// </summary>
        /// <param name="osCislo">Pracovník.</param>
        /// <param name="kDatu">Datum.</param>
        /// <returns>Požadované lékařské prohlídky.</returns>
        private List<StrLekProhlidka> PozadovanePM(decimal osCislo, DateTime kDatu)
        {
            List<StrLekProhlidka> res = new List<StrLekProhlidka>();

            // kDatu.PosledniDen() is the upper bound for the start date and kDatu the lower bound
            // for the end date. An employment qualifies when it started by the first and did not
            // end before the second.
            DateTime posledni_den_z_obdobi = kDatu.PosledniDen();

            // Age at kDatu, from the stored birth number after trimming. It is compared with
            // vek_od and vek_do of each kind, both bounds inclusive.
            int vek = F_RodneCislo.Vek(SqlPrikaz.ExecuteScalarString("select rodne_cislo from pracovnici where os_cislo = " + osCislo.ToString()).Trim(), kDatu);

            string sql;

            // Dates before Globals.AktObdobi read the stored snapshot in pom_zal for exactly that
            // datum. Later dates read the live prac_pom rows.
            if (kDatu < Globals.AktObdobi)
                sql = "select id_pracmist, datum_nastupu, datum_ukonc from pom_zal where os_cislo = " + osCislo.ToString() + " and datum = " + SqlPrikaz.DateTimeToString(kDatu) +
                    " and datum_nastupu <= " + SqlPrikaz.DateTimeToString(posledni_den_z_obdobi) + " and (datum_ukonc is null or datum_ukonc >= " + SqlPrikaz.DateTimeToString(kDatu) + ")";
            else
                sql = "select id_pracmist, datum_nastupu, datum_ukonc from prac_pom where os_cislo = " + osCislo.ToString() + " and datum_nastupu <= " + SqlPrikaz.DateTimeToString(posledni_den_z_obdobi) +
                " and (datum_ukonc is null or datum_ukonc >= " + SqlPrikaz.DateTimeToString(kDatu) + ")";

            // ...projdi vsechna pracovni mista, kde je evidovan od zadaneho datumu
            IDataReader idr = SqlPrikaz.ExecuteReader(sql);
            while (idr.Read())
            {
                // Rows without id_pracmist are skipped, since no workplace attributes can be
                // loaded for them.
                if (!idr.IsDBNull(0))
                {
                    // A missing start date stays default(DateTime), the earliest possible value,
                    // so platnost_od takes over below.
                    DateTime datNastupu = default(DateTime);
                    DateTime datUkonc = default(DateTime);

                    int idPracmist = idr.GetInt32(0);
                    if (!idr.IsDBNull(1))
                        datNastupu = (DateTime)GetNullOrData.GetDbDateTime(idr, 1);

                    // A missing end date becomes MaxValue, which makes the "V" check below skip
                    // the kind for an open-ended employment.
                    datUkonc = GetNullOrData.GetDateTime(idr, "datum_ukonc", DateTime.MaxValue);

                    PracMisto pracmist = new PracMisto(idPracmist, (short)6);

                    // ...projdi atributy - lekarske prohlidky (id = 6)
                    foreach (DataRow dr in pracmist.Atributy().Rows)
                    {
                        // id dr_proh
                        string line = dr["hodnota"].ToString().Trim();
                        // Each attribute row is expected to hold a dr_proh number as text in
                        // hodnota. Blank or non-integer values are passed over without error.
                        if (line != null && line.Trim() != "" && int.TryParse(line, out _))
                        {
                            int drProh = int.Parse(line);

                            // platnost vlastnosti pracmistu
                            line = dr["platnost_od"].ToString().Trim();
                            // A blank validity value leaves default(DateTime). DateTime.Parse
                            // reads the text under the current culture and throws FormatException
                            // on text it cannot read.
                            DateTime plastnostHodnotyOd = default(DateTime);
                            if (line != null && line.Trim() != "")
                                plastnostHodnotyOd = DateTime.Parse(line);

                            line = dr["platnost_do"].ToString().Trim();
                            DateTime plastnostHodnotyDo = default(DateTime);
                            if (line != null && line.Trim() != "")
                                plastnostHodnotyDo = DateTime.Parse(line);

                            // vsechny druhy LP jsou ve vychozim stavu jedinecne
                            bool jedinecnaLP = true;

                            string nazPoz = string.Empty;
                            int vekOd = int.MinValue;
                            int vekDo = int.MaxValue;
                            string vstupMimo = string.Empty;
                            string rizikovaKategorie = string.Empty;
                            string rizikovyFaktor = string.Empty;
                            // Defaults cover a kind missing from dr_proh. The age bounds span the
                            // full int range so the age test passes, and the name, entry type and
                            // risk texts are empty.
                            using (IDataReader idr2 = SqlPrikaz.ExecuteReader("select nazev, vek_od, vek_do, vstup, riziko, riziko_faktor from dr_proh where cislo = " + drProh.ToString()))
                            {
                                if (idr2.Read())
                                {
                                    nazPoz = GetNullOrData.GetString(idr2, "nazev", string.Empty).Trim();
                                    vekOd = GetNullOrData.GetInt32(idr2, "vek_od", int.MinValue);
                                    vekDo = GetNullOrData.GetInt32(idr2, "vek_do", int.MaxValue);
                                    vstupMimo = GetNullOrData.GetString(idr2, "vstup", string.Empty).Trim();
                                    // The risk category is the column riziko of the select list above.
                                    rizikovaKategorie = GetNullOrData.GetString(idr2, "riziko", string.Empty).Trim();
                                    rizikovyFaktor = GetNullOrData.GetString(idr2, "riziko_faktor", string.Empty).Trim();
                                }
                                idr2.Close();
                                idr2.Dispose();
                            }

                            // Example: vek_od 18 and vek_do 50 accept ages 18 through 50
                            // inclusive.
                            if (vek >= vekOd && vekDo >= vek)
                            {
                                // schvalne jako minimum
                                DateTime datPosl = DateTime.MinValue;

                                // vychozi je datum nastupu, nejdrive vsak od platnosti vlastnosti
                                DateTime datNasl = datNastupu;

                                // Example: start date 2020-03-01 and attribute valid from
                                // 2021-07-01 give a starting due date of 2021-07-01.
                                if (datNasl < plastnostHodnotyOd)
                                    datNasl = plastnostHodnotyOd;

                                // omezeni
                                if (vstupMimo == "V")
                                {
                                    // pracmist musel skoncit!
                                    if (datUkonc > posledni_den_z_obdobi)
                                        continue;
                                    // jinak masime na datum ukonceni (a to vime az zde)
                                    datNasl = datUkonc;
                                }

                                // When JeSplnena returns true the kind is fulfilled, and nothing
                                // is added for this attribute row.
                                bool byloSplneno = JeSplnena(osCislo, drProh, kDatu, ref datPosl, ref datNasl);
                                if (!byloSplneno)
                                {
                                    // hledani jestli lekarska prohlidka na pracovnim miste potlacuje nektere drive nalezene
                                    for (int ii = res.Count; ii > 0; ii--)
                                    {
                                        int i = ii - 1;
                                        if (res[i].druh == drProh)
                                        {
                                            if (datNasl < res[i].datumNasl)
                                                // existuje drivejsi, ale prohlidka odpocitana je pozdeji
                                                res.RemoveAt(i);
                                            else
                                                // existuje drivejsi s kratsi dobou, prohlidka se neprida
                                                jedinecnaLP = false;
                                        }
                                    }

                                    // jedinecnaLP is declared per attribute row, so a blocked kind
                                    // does not affect later rows.
                                    if (jedinecnaLP)
                                    {
                                        var prohl = new StrLekProhlidka();
                                        prohl.druh = drProh;
                                        prohl.nazev = nazPoz;
                                        prohl.datumPosl = datPosl;
                                        prohl.datumNasl = datNasl;
                                        // MonthsAfter counts the months from the due date to
                                        // kDatu. A due date on or after kDatu leaves zpozdeni at
                                        // 0.
                                        if (datNasl < kDatu)
                                            prohl.zpozdeni = F_DateTime.MonthsAfter(prohl.datumNasl, kDatu);
                                        prohl.odkud = "Pracovní místo č. " + pracmist.Cislo;
                                        prohl.riziko = rizikovaKategorie;
                                        prohl.rizikoFaktor = rizikovyFaktor;
                                        prohl.idPracMista = 0;
                                        res.Add(prohl);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            idr.Close(); idr.Dispose();

            return res;
        }

        /// <summary>
        /// ALL Vrací požadované lékařské prohlídky zaměstnance k určitému datu.
        /// </summary>
        /// <param name="osCislo">Zaměstnanec.</param>
        /// <param name="kDatu">Datum.</param>
        /// <returns>Požadované lékařské prohlídky jednotlivého zaměstnance.</returns>
        internal List<StrLekProhlidka> Pozadovane(decimal osCislo, DateTime kDatu)
        {
            // Workplace requirements come first. Additional exams below merge into the same list
            // with the same earliest-due rule, so the result holds at most one entry per exam
            // kind.
            List<StrLekProhlidka> res = PozadovanePM(osCislo, kDatu);

            // udalosti zamestnance - aktualne jen dodatecne prohlidky
            string sql = "select rodne_cislo, datum_vystupu from pracovnici where os_cislo = " + osCislo.ToString();
            string rc = string.Empty;
            // MaxValue stands for "no exit date" and is the value the "V" check tests.
            DateTime datVyst = DateTime.MaxValue;

            using (IDataReader idr = SqlPrikaz.ExecuteReader(sql))
            {
                if (idr.Read())
                {
                    rc = GetNullOrData.GetString(idr, 0).Trim();
                    datVyst = GetNullOrData.GetDateTime(idr, 1, DateTime.MaxValue);
                }
                idr.Close();
            }

            // Age is computed again here from the trimmed birth number read above, with the same
            // inclusive test as in PozadovanePM.
            int vek = F_RodneCislo.Vek(rc, kDatu);

            // smycka pres udalosti zamestnance
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select max(datum), dr_proh, period, vstup from dod_prohl where dod_prohl.os_cislo = " + osCislo.ToString() + " group by dr_proh, period, vstup"))
            {
                while (idr.Read())
                {
                    // A row is skipped only when both date and kind are null. A null date becomes
                    // MinValue and a null kind becomes 0, which is then looked up as dr_proh cislo
                    // 0.
                    if (!idr.IsDBNull(0) || !idr.IsDBNull(1))
                    {
                        DateTime datUdal = GetNullOrData.GetDateTime(idr, 0, DateTime.MinValue);
                        int drProh = GetNullOrData.GetInt32(idr, 1, 0);
                        string period = GetNullOrData.GetString(idr, "period").ToLower();
                        bool peri = period != "n";
                        string vstupMimo = GetNullOrData.GetString(idr, "vstup");

                        // Exit-type additional exams apply only once an exit date is recorded, and
                        // that date replaces the event date. The "V" test is case-sensitive,
                        // unlike period, which is lowercased.
                        if (vstupMimo == "V")
                        {
                            if (datVyst == DateTime.MaxValue)
                                continue;
                            // jinak masime na datum vystupu (a to vime az zde)
                            datUdal = datVyst;
                        }

                        string nazPoz = string.Empty;
                        int vekOd = int.MinValue;
                        int vekDo = int.MaxValue;

                        // Only name and age range are read here, so riziko and rizikoFaktor stay
                        // null in entries from this source.
                        sql = "select nazev, vek_od, vek_do from dr_proh where cislo = " + drProh.ToString();
                        using (IDataReader idr2 = SqlPrikaz.ExecuteReader(sql))
                        {
                            if (idr2.Read())
                            {
                                if (!idr2.IsDBNull(0))
                                    nazPoz = idr2.GetString(0);
                                if (!idr2.IsDBNull(1))
                                    vekOd = idr2.GetInt32(1);
                                if (!idr2.IsDBNull(2))
                                    vekDo = idr2.GetInt32(2);
                            }
                            idr2.Close(); idr2.Dispose();
                        }

                        if (vek >= vekOd && vekDo >= vek)
                        {
                            // schvalne jako minimum
                            DateTime datPosl = DateTime.MinValue;
                            // The event date is the starting due date, and JeSplnena can only move
                            // it later.
                            DateTime datNasl = datUdal;

                            bool byloSplneno = JeSplnena(osCislo, drProh, kDatu, ref datPosl, ref datNasl);
                            if (!byloSplneno)
                            {
                                // hledani jestli prohlidka potlacuje nektere drive nalezene
                                bool jedinecnaLP = true;
                                // Same backward merge as in PozadovanePM. An additional exam can
                                // replace a workplace entry of the same kind that has a later due
                                // date, or be dropped in favour of one due earlier or on the same
                                // day.
                                for (int ii = res.Count; ii > 0; ii--)
                                {
                                    int i = ii - 1;
                                    if (res[i].druh == drProh)
                                    {
                                        if (datNasl < res[i].datumNasl)
                                            // existuje drivejsi, ale prohlidka odpocitana je pozdeji
                                            res.RemoveAt(i);
                                        else
                                            // existuje drivejsi s kratsi dobou, prohlidka se neprida
                                            jedinecnaLP = false;
                                    }
                                }

                                if (jedinecnaLP)
                                {

                                    var prohl = new StrLekProhlidka();
                                    prohl.druh = drProh;
                                    prohl.nazev = nazPoz;
                                    prohl.datumPosl = datPosl;
                                    prohl.datumNasl = datNasl;
                                    if (datNasl < kDatu)
                                        prohl.zpozdeni = F_DateTime.MonthsAfter(prohl.datumNasl, kDatu);
                                    prohl.odkud = "Dodatečné prohlídky";
                                    res.Add(prohl);
                                }
                            }
                        }
                    }
                }
                idr.Close(); idr.Dispose();
            }

            return res;
        }


        /// <summary>
        /// Vrací seznam plánovaných lékařských prohlídek k dnešnímu dni vztahujících se k aktuálnímu zaměstnanci 
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable PlanovaneZam()
        {
            // The columns mirror StrLekProhlidka. zpozdeni and datum_posl stay DBNull when the
            // field is 0 or MinValue, so a bound grid shows them empty.
            DataTable dt = new DataTable();
            dt.Columns.Add("druh", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("datum_posl", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("zpozdeni", typeof(int));
            dt.Columns.Add("zdroj", typeof(string));
            dt.Columns.Add("riziko_kategorie", typeof(string));
            dt.Columns.Add("riziko_faktor", typeof(string));

            DateTime kDatu = DateTime.Today;

            // Globals.OsCisloselects the employee, and the target date is today.
            List<StrLekProhlidka> seznam = Pozadovane(Globals.OsCislo, kDatu);
            foreach (StrLekProhlidka slp in seznam)
            {
                DataRow dr = dt.NewRow();
                dr["druh"] = slp.druh;
                dr["nazev"] = slp.nazev;
                if (slp.zpozdeni > 0)
                    dr["zpozdeni"] = slp.zpozdeni;
                if (slp.datumPosl != DateTime.MinValue)
                    dr["datum_posl"] = slp.datumPosl;
                dr["datum"] = slp.datumNasl;
                dr["zdroj"] = slp.odkud;
                dr["riziko_kategorie"] = slp.riziko;
                dr["riziko_faktor"] = slp.rizikoFaktor;
                dt.Rows.Add(dr);
            }

            return dt;
        }


        /// <summary>
        /// Vrací seznam plánovaných lékařských prohlídek k dnešnímu dni. 
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable PlanovaneAll()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("zamestnanec", typeof(string));
            dt.Columns.Add("druh", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("datum_posl", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("zpozdeni", typeof(int));
            dt.Columns.Add("zdroj", typeof(string));

            DateTime kDatu = DateTime.Today;

            // radkove prava
            RadkovePrava rp = Globals.RadkovePrava;

            // Employees active today: started on or before today and with no exit date, or an exit
            // date not before today.
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select os_cislo from pracovnici where datum_nastupu <= " + SqlPrikaz.DateTimeToString(kDatu) +
                                                              " and (datum_vystupu is null or datum_vystupu >= " + SqlPrikaz.DateTimeToString(kDatu) + ")"))
            {
                while (idr.Read())
                {
                    decimal osCislo = GetNullOrData.GetDecimal(idr, 0, decimal.Zero);
                    // decimal.Zero is the fallback for a null os_cislo, and such rows are skipped.
                    if (osCislo != decimal.Zero)
                    {
                        // Row rights decide for each employee whether they appear. A refused
                        // employee is skipped before any exam is computed.
                        if (rp.OsCislo(osCislo))
                        {
                            // Every listed employee triggers a full Pozadovane run with its own
                            // queries, so the work grows with the number of active employees.
                            // Unlike PlanovaneZam, this table has no risk columns.
                            List<StrLekProhlidka> seznam = Pozadovane(osCislo, DateTime.Today);
                            foreach (StrLekProhlidka slp in seznam)
                            {
                                DataRow dr = dt.NewRow();
                                dr["os_cislo"] = osCislo;
                                // CeleJmeno is called once per exam row, not once per employee.
                                dr["zamestnanec"] = AlriDor.Funkce.Pracovnik.CeleJmeno(osCislo);
                                dr["druh"] = slp.druh;
                                dr["nazev"] = slp.nazev;
                                if (slp.zpozdeni > 0)
                                    dr["zpozdeni"] = slp.zpozdeni;
                                if (slp.datumPosl != DateTime.MinValue)
                                    dr["datum_posl"] = slp.datumPosl;
                                dr["datum"] = slp.datumNasl;
                                dr["zdroj"] = slp.odkud;
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                }
                idr.Close();
                idr.Dispose();
            }

            return dt;
        }


        /// <summary>
        /// Vrací číselník lékařů.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable CiselnikLekaru()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("ulice", typeof(string));
            dt.Columns.Add("misto", typeof(string));
            dt.Columns.Add("psc", typeof(string));
            dt.Columns.Add("telefon", typeof(string));
            dt.Columns.Add("komplet", typeof(string));

            // Rows are sorted by nazev. komplet joins the stored values in the pattern "nazev,
            // ulice, psc tel. telefon".
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select cislo,nazev,ulice,misto,psc,dat_od,dat_do,telefon,email from lekar order by nazev"))
            {
                while (idr.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["cislo"] = GetNullOrData.GetDbInt32(idr, "cislo");
                    dr["nazev"] = GetNullOrData.GetDbString(idr, "nazev");
                    dr["komplet"] = GetNullOrData.GetDbString(idr, "nazev") + ", " + GetNullOrData.GetDbString(idr, "ulice") + ", " +
                        GetNullOrData.GetDbString(idr, "psc") + " tel. " + GetNullOrData.GetDbString(idr, "telefon");
                    dt.Rows.Add(dr);
                }
                idr.Close();
                idr.Dispose();
            }

            return dt;
        }


        /// <summary>
        /// Vrací číselník plátců.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable CiselnikPlatcu()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));

            // There is no ORDER BY, so row order is whatever the database returns.
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select cislo,nazev from platce"))
            {
                while (idr.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["cislo"] = GetNullOrData.GetDbInt32(idr, "cislo");
                    dr["nazev"] = GetNullOrData.GetDbString(idr, "nazev");
                    dt.Rows.Add(dr);
                }
                idr.Close();
                idr.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// Vrací číselník lékařských prohlídek u prací s písemnou smlouvou.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable CiselnikProhlidek(string parKtere)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            dt.Columns.Add("castka", typeof(decimal));
            dt.Columns.Add("platce", typeof(int));
            dt.Columns.Add("lekar", typeof(int));
            dt.Columns.Add("vstup", typeof(string));

            // The predicate stays "vsechny" unless exactly one of the two rights is granted. Right
            // 387 alone gives "testy" and right 243 alone gives "zbytek".
            bool pravo1 = Prava.PravaAkce.PristupPovolen(243);
            bool pravo2 = Prava.PravaAkce.PristupPovolen(387);
            string predikat = "vsechny";
            if (!(pravo2 && pravo1))
            {
                if (pravo2)
                    predikat = "testy";
                if (pravo1)
                    predikat = "zbytek";
            }

            string sql = "";
            sql = "select cislo,nazev,castka,platce,lekar,vstup from dr_proh ";
            // parKtere "akt" keeps rows whose pouzivano is 'A' or null, and "all" keeps every row.
            // Any other value leaves the statement without a WHERE clause and without an ORDER BY.
            if (predikat == "vsechny")
            {
                if (parKtere == "akt")
                    sql = sql + "where ( pouzivano = 'A' or pouzivano is null ) order by cislo";
                if (parKtere == "all")
                    sql = sql + "order by cislo";
            }
            else
            {
                // "testy" keeps vstup t or T. "zbytek" uses <> comparisons, which in SQL also
                // exclude rows whose vstup is null.
                if (predikat == "testy")
                {
                    if (parKtere == "akt")
                        sql = sql + "where ( vstup = 't' or vstup = 'T' ) and ( pouzivano = 'A' or pouzivano is null ) order by cislo";
                    if (parKtere == "all")
                        sql = sql + "where ( vstup = 't' or vstup = 'T' ) order by cislo";
                }
                if (predikat == "zbytek")
                {
                    if (parKtere == "akt")
                        sql = sql + "where ( vstup <> 't' and vstup <> 'T' ) and ( pouzivano = 'A' or pouzivano is null ) order by cislo";
                    if (parKtere == "all")
                        sql = sql + "where ( vstup <> 't' and vstup <> 'T' ) order by cislo";
                }
            }

            using (IDataReader idr = SqlPrikaz.ExecuteReader(sql))
            {
                while (idr.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["cislo"] = GetNullOrData.GetDbInt32(idr, "cislo");
                    dr["nazev"] = GetNullOrData.GetDbString(idr, "nazev");
                    // cely_nazev prefixes the number to the name with one space. Example: cislo 12
                    // and nazev "Vstupní" give "12 Vstupní".
                    dr["cely_nazev"] = GetNullOrData.GetDbInt32(idr, "cislo") + " " + GetNullOrData.GetDbString(idr, "nazev");
                    dr["castka"] = GetNullOrData.GetDbDecimal(idr, "castka");
                    dr["platce"] = GetNullOrData.GetDbInt32(idr, "platce");
                    dr["lekar"] = GetNullOrData.GetDbInt32(idr, "lekar");
                    dr["vstup"] = GetNullOrData.GetDbString(idr, "vstup");
                    dt.Rows.Add(dr);
                }
                idr.Close();
                idr.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// Vrací číselník lékařských prohlídek u prací s písemnou smlouvou.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable CiselnikProhlidekAkt()
        {
            return CiselnikProhlidek("akt");
        }


        /// <summary>
        /// Vrací číselník lékařských prohlídek u prací s písemnou smlouvou.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable CiselnikProhlidekAll()
        {
            return CiselnikProhlidek("all");
        }


        /// <summary>
        /// Vrací číselník kategorií lékařských prohlídek.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable TypLekProhl(string asTyp)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("zkratka", typeof(string));
            dt.Columns.Add("text", typeof(string));

            DataRow dr;

            // "ALL" returns all eight codes regardless of rights. Any other value includes each
            // group only when its right is granted, so with neither right the table is empty. The
            // letters are the ones FormProLekareHlavicka searches for in the typ column.
            if (PravaAkce.PristupPovolen(243) || asTyp == "ALL")
            {
                dr = dt.NewRow();
                dr["zkratka"] = "O";
                dr["text"] = "Periodická";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "N";
                dr["text"] = "Vstupní";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "Y";
                dr["text"] = "Vstupní z.p.p.";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "V";
                dr["text"] = "Výstupní";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "M";
                dr["text"] = "Mimořádná neúplná";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "Q";
                dr["text"] = "Mimořádná úplná";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr["zkratka"] = "F";
                dr["text"] = "Následná";
                dt.Rows.Add(dr);
            }

            if (PravaAkce.PristupPovolen(387) || asTyp == "ALL")
            {
                dr = dt.NewRow();
                dr["zkratka"] = "T";
                dr["text"] = "Test";
                dt.Rows.Add(dr);
            }

            return dt;
        }


        /// <summary>
        /// Vrací číselník kategorií lékařských prohlídek.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable TypLekProhl()
        {
            return TypLekProhl("ALL");
        }

        /// <summary>
        /// Vrací číselník kategorie "TEST" lékařských prohlídek.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable TypLekProhlTest()
        {
            // "TEST" matches no special case, so the result depends only on the two rights, as
            // with any value other than "ALL".
            return TypLekProhl("TEST");
        }

        /// <summary>
        /// Vrací data pro formulář pro lékaře.
        /// </summary>
        /// <param name="aOsCislo">Os. číslo.</param>
        /// <param name="aCisloPom">Číslo pracovního poměru.</param>
        /// <param name="aVzdTel">Vzdání se telefonně</param>
        /// <param name="aVzdNec">Vzdání se pisemně</param>
        /// <param name="aVybLek">Výběr lékaře</param>
        /// <param name="aFlags">4 znaky, každý pro jeden DateEdit, jestli se má tisknout v úvodu tabulky list</param>
        /// <param name="aReferencniDatum">Referenční datum.</param>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable FormProLekareHlavicka(decimal aOsCislo, short? aCisloPom, bool aVzdTel, bool aVzdNec, string aVybLek, string aFlags, DateTime aReferencniDatum)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("nazev_firmy", typeof(string));
            dt.Columns.Add("ulice_firmy", typeof(string));
            dt.Columns.Add("misto_firmy", typeof(string));
            dt.Columns.Add("ico_firmy", typeof(string));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("titul", typeof(string));
            dt.Columns.Add("titul_za", typeof(string));
            dt.Columns.Add("rodne_cislo", typeof(string));
            dt.Columns.Add("datum_narozeni", typeof(string));
            dt.Columns.Add("adresa", typeof(string));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("druh_pom", typeof(int));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("id_pracmist", typeof(int));
            dt.Columns.Add("cis_pracmist", typeof(string));
            dt.Columns.Add("naz_pracmist", typeof(string));
            dt.Columns.Add("zdrav_poj", typeof(short));
            dt.Columns.Add("zdravotni_pojistovna", typeof(string));
            dt.Columns.Add("zmen_prac_sch", typeof(string));
            dt.Columns.Add("pov_funkce", typeof(string));
            dt.Columns.Add("pracoviste", typeof(string));
            dt.Columns.Add("vysl_kateg_rizika", typeof(string));
            dt.Columns.Add("prac_pozice", typeof(string));
            dt.Columns.Add("prac_rezim", typeof(string));
            dt.Columns.Add("rezim_pr_doby", typeof(string));
            dt.Columns.Add("cinnosti", typeof(string));
            dt.Columns.Add("soubeh", typeof(string));
            dt.Columns.Add("datum_nastupu", typeof(DateTime));
            dt.Columns.Add("opr_osoba", typeof(string));
            dt.Columns.Add("dne", typeof(string));
            dt.Columns.Add("pn", typeof(bool));
            dt.Columns.Add("py", typeof(bool));
            dt.Columns.Add("po", typeof(bool));
            dt.Columns.Add("pm", typeof(bool));
            dt.Columns.Add("pq", typeof(bool));
            dt.Columns.Add("pv", typeof(bool));
            dt.Columns.Add("pf", typeof(bool));
            dt.Columns.Add("vzd_tel", typeof(bool));
            dt.Columns.Add("vzd_nec", typeof(bool));
            dt.Columns.Add("vzd_tel_text", typeof(string));
            dt.Columns.Add("vybrany_lekar", typeof(string));
            dt.Columns.Add("flags", typeof(string));
            dt.Columns.Add("rizikove_faktory", typeof(string));

            // The body is built with aIdPracMist 0, so its workplace safety row is left out. Only
            // its typ column is used here, to set the pn through pf flags.
            DataTable dtVspom = FormProLekareTelo(aOsCislo, aCisloPom, 0, aFlags, aReferencniDatum);

            // Joins employee, employment and workplace for one employment number. Each matching
            // row produces one header row.
            string sql = "SELECT jmeno,prijmeni,titul,titul_za,prac_str,pov_funkce,zmen_prac_sch," +
                "rodne_cislo,zdrav_poj,ulice_trv,psc_trv,misto_trv,druh_pom,typ_kal,prac_pom.smena," +
                "prac_pom.legislat_uvazek,prac_pom.zak_uvazek,prac_pom.smluv_pom_uv," +
                "prac_mist.cis_pracmist,prac_mist.naz_pracmist,prac_pom.datum_nastupu,prac_mist.id_pracmist" +
                " FROM pracovnici, prac_pom, prac_mist" +
                " WHERE pracovnici.os_cislo = " + SqlPrikaz.ValueToString(aOsCislo) +
                " AND pracovnici.os_cislo = prac_pom.os_cislo" +
                " AND prac_pom.cislo_pom = " + SqlPrikaz.ValueToString(aCisloPom) +
                " AND prac_pom.id_pracmist = prac_mist.id_pracmist";
            CisOsoby cisOs = new CisOsoby("zp");
            using (IDataReader idr = SqlPrikaz.ExecuteReader(sql))
            {
                while (idr.Read())
                {
                    string prac_str = (string)GetNullOrData.GetDbString(idr, "prac_str");

                    // nazev pracoviste
                    string prac_str_nazev = SqlPrikaz.ExecuteScalarString("SELECT nazev FROM stred WHERE str = '" + prac_str.Trim().Replace("'", "''") + "'", true);

                    // firma
                    string nazev_firmy = CisPodniky.Nazev(ViceIco.GetIdPodnikuZamestnance(aOsCislo));
                    // The company id is looked up twice, once for the name and once for the
                    // address. ulice_firmy joins street and house number with no separator.
                    str_adresa adrPodniku = CisPodniky.Adresa(ViceIco.GetIdPodnikuZamestnance(aOsCislo));
                    string ulice_firmy = adrPodniku.ulice + adrPodniku.cislo_domu;
                    string misto_firmy = adrPodniku.psc + " " + adrPodniku.misto;
                    string ico = Globals.ICO;

                    // typ_kal, together with the workplace regime found below, decides whether the
                    // working-time text is written.
                    int firma_krok = (int)GetNullOrData.GetDbInt32(idr, "typ_kal");
                    // hodnota smeny, muze byt prepsana rezimem pracovniho mista
                    int prac_smena = GetNullOrData.GetInt32(idr, "smena", 0);

                    decimal lekZapoctenych = GetNullOrData.GetDecimal(idr, "legislat_uvazek", decimal.Zero);
                    decimal smZapocteny = GetNullOrData.GetDecimal(idr, "zak_uvazek", decimal.Zero);

                    decimal smPomer = GetNullOrData.GetDecimal(idr, "smluv_pom_uv").Value;

                    // ****************************************
                    DataRow dr = dt.NewRow();
                    dr["nazev_firmy"] = nazev_firmy;
                    dr["ulice_firmy"] = ulice_firmy;
                    dr["misto_firmy"] = misto_firmy;
                    dr["ico_firmy"] = ico;
                    dr["os_cislo"] = aOsCislo;
                    dr["jmeno"] = GetNullOrData.GetDbString(idr, "jmeno");
                    dr["prijmeni"] = GetNullOrData.GetDbString(idr, "prijmeni");
                    dr["titul"] = GetNullOrData.GetDbString(idr, "titul");
                    dr["titul_za"] = GetNullOrData.GetDbString(idr, "titul_za");
                    dr["rodne_cislo"] = GetNullOrData.GetDbString(idr, "rodne_cislo");
                    // The birth date is derived from the birth number text by
                    // F_RodneCislo.DatumNarozeni.
                    string rc = GetNullOrData.GetDbString(idr, "rodne_cislo").ToString();


                    dr["datum_narozeni"] = F_RodneCislo.DatumNarozeni(rc);

                    string ulice = GetNullOrData.GetDbString(idr, "ulice_trv").ToString();
                    string psc = GetNullOrData.GetDbString(idr, "psc_trv").ToString();
                    string misto = GetNullOrData.GetDbString(idr, "misto_trv").ToString();

                    dr["adresa"] = ulice + ", " + psc + " " + misto;
                    dr["cislo_pom"] = aCisloPom;
                    dr["druh_pom"] = GetNullOrData.GetDbInt32(idr, "druh_pom");
                    dr["prac_str"] = prac_str;
                    int idPracMist = (int)GetNullOrData.GetDbInt32(idr, "id_pracmist");
                    dr["id_pracmist"] = idPracMist;
                    dr["cis_pracmist"] = GetNullOrData.GetDbString(idr, "cis_pracmist");
                    dr["naz_pracmist"] = GetNullOrData.GetDbString(idr, "naz_pracmist");
                    int zp;
                    // A null insurer code becomes 0 before its name is looked up in the "zp" list.
                    if (GetNullOrData.GetDbInt16(idr, "zdrav_poj") != DBNull.Value)
                        zp = (short)GetNullOrData.GetDbInt16(idr, "zdrav_poj");
                    else
                        zp = 0;
                    dr["zdrav_poj"] = zp;
                    dr["zdravotni_pojistovna"] = cisOs.CelyNazev(zp.ToString());
                    dr["zmen_prac_sch"] = GetNullOrData.GetDbString(idr, "zmen_prac_sch");
                    dr["pov_funkce"] = GetNullOrData.GetDbString(idr, "pov_funkce");
                    dr["pracoviste"] = prac_str + " - " + prac_str_nazev;
                    dr["vysl_kateg_rizika"] = "VkR";
                    dr["prac_pozice"] = GetNullOrData.GetDbString(idr, "cis_pracmist") + " - " + GetNullOrData.GetDbString(idr, "naz_pracmist");
                    dr["datum_nastupu"] = GetNullOrData.GetDbDateTime(idr, "datum_nastupu");
                    // opr_osoba is the full name of the current user, and dne is today's date as
                    // dd.MM.yyyy.
                    dr["opr_osoba"] = AlriDor.Funkce.Pracovnik.CeleJmeno(Globals.OsCisloAktUser);
                    dr["dne"] = DateTime.Today.ToString("dd.MM.yyyy");
                    dr["pn"] = false;
                    dr["py"] = false;
                    dr["po"] = false;
                    dr["pm"] = false;
                    dr["pq"] = false;
                    dr["pv"] = false;
                    dr["pf"] = false;

                    // jednotlive druhy lekarske prohlidky
                    if (dtVspom.Select("typ like '%N%'").Length != 0)
                        dr["pn"] = true;
                    if (dtVspom.Select("typ like '%Y%'").Length != 0)
                        dr["py"] = true;
                    if (dtVspom.Select("typ like '%O%'").Length != 0)
                        dr["po"] = true;
                    if (dtVspom.Select("typ like '%M%'").Length != 0)
                        dr["pm"] = true;
                    if (dtVspom.Select("typ like '%Q%'").Length != 0)
                        dr["pq"] = true;
                    if (dtVspom.Select("typ like '%V%'").Length != 0)
                        dr["pv"] = true;
                    if (dtVspom.Select("typ like '%F%'").Length != 0)
                        dr["pf"] = true;

                    // && binds tighter than ||, so soubeh is "ANO" when O is present together with
                    // M or Q.
                    if ((bool)dr["po"] && (bool)dr["pm"] || (bool)dr["po"] && (bool)dr["pq"])
                        dr["soubeh"] = "ANO";
                    else
                        dr["soubeh"] = "NE";

                    // rezim prace doby
                    int prac_rezim = 0;
                    // Reads attribute 50 of the workplace as of aReferencniDatum. Only the text of
                    // the first property is used.
                    PracMisto pm = new PracMisto(idPracMist, aReferencniDatum, 0, 50, true);
                    System.Collections.Generic.List<StrPracmistoVlastnost> pracmist = pm.VlastnostiAtributu(50);
                    string hodnota = string.Empty;
                    if (pracmist.Count > 0)
                        hodnota = pracmist[0].Hodnota.Trim();
                    // Later tests override earlier ones. Example: a text containing both "dvou"
                    // and "jin" gives 99. Any positive result replaces the shift value from the
                    // employment.
                    if (hodnota.Contains("jedno"))
                        prac_rezim = 1;
                    if (hodnota.Contains("dvou"))
                        prac_rezim = 2;
                    if (hodnota.Contains("tří"))
                        prac_rezim = 3;
                    if (hodnota.Contains("nepř"))
                        prac_rezim = 4;
                    if (hodnota.Contains("jin"))
                        prac_rezim = 99;
                    if (prac_rezim > 0)
                        prac_smena = prac_rezim;
                    pracmist.Clear();

                    // cinnosti
                    PracMisto pm2 = new PracMisto(idPracMist, aReferencniDatum, 0, 115, true);
                    // Attribute 115 fills cinnosti from the first property's text. Without a
                    // property the column stays DBNull.
                    pracmist = pm2.VlastnostiAtributu(115);
                    hodnota = string.Empty;
                    if (pracmist.Count > 0)
                        dr["cinnosti"] = pracmist[0].HodnotaText.Trim();

                    decimal zapocteny_uvazek;
                    zapocteny_uvazek = default(decimal);
                    // legislat_uvazek is used unless it is zero; then zak_uvazek is used. The
                    // chosen value is multiplied by smluv_pom_uv and 5 and rounded to two places.
                    // Example: 0 and 7.5 with smluv_pom_uv 1 give 37.50.
                    if (lekZapoctenych == decimal.Zero)
                        zapocteny_uvazek = smZapocteny;
                    else
                        zapocteny_uvazek = lekZapoctenych;
                    zapocteny_uvazek = Math.Round(zapocteny_uvazek * smPomer * new decimal(5), 2);

                    // Shift 0 or 1 gives "j", 2 gives "d", 3 gives "t" and 4 gives "n". A shift of
                    // 99 or any other value leaves prac_rezim empty and rezim_pr_doby DBNull.
                    // Shifts 3 and 4 share the same sentence but get different codes.
                    if (firma_krok == 1 || firma_krok == 2 || firma_krok == 6 || prac_rezim > 0)
                    {
                        dr["prac_rezim"] = "";
                        if (prac_smena == 0 || prac_smena == 1)
                        {
                            dr["prac_rezim"] = "j";
                            dr["rezim_pr_doby"] = "Jednosměnný pracovní režim " + zapocteny_uvazek.ToString() + " hodin týdně.";
                        }
                        if (prac_smena == 2)
                        {
                            dr["prac_rezim"] = "d";
                            dr["rezim_pr_doby"] = "Dvousměnný pracovní režim " + zapocteny_uvazek.ToString() + " hodin týdně.";
                        }
                        if (prac_smena == 3)
                        {
                            dr["prac_rezim"] = "t";
                            dr["rezim_pr_doby"] = "Vícesměnný nebo nepřetržitý pracovní režim " + zapocteny_uvazek.ToString() + " hodin týdně.";
                        }
                        if (prac_smena == 4)
                        {
                            dr["prac_rezim"] = "n";
                            dr["rezim_pr_doby"] = "Vícesměnný nebo nepřetržitý pracovní režim " + zapocteny_uvazek.ToString() + " hodin týdně.";
                        }
                    }


                    // upozorneni vzdani se prezkoumani posudku
                    dr["vzd_tel"] = aVzdTel;
                    // aVzdNec is only copied. When aVzdTel is false, the longer text below
                    // replaces this one and adds the waiver of review.
                    dr["vzd_nec"] = aVzdNec;
                    dr["vzd_tel_text"] = "Zaměstnavatel pověřuje posuzovanou osobu k převzetí lékařského posudku.";
                    if (!aVzdTel)
                        dr["vzd_tel_text"] = "Zaměstnavatel pověřuje posuzovanou osobu k převzetí lékařského posudku a zároveň stvrzuje podpisem, že se vzdává práva na přezkoumání lékařského posudku, bude-li posuzovaná osoba uznána zdravotně způsobilou/způsobilá se stejnou podmínkou, kterou obsahoval již předchozí lékařský posudek.";
                    dr["vybrany_lekar"] = aVybLek;
                    // flags is the fixed string "0110". aFlags is passed only to
                    // FormProLekareTelo.
                    dr["flags"] = "0110";
                    pracmist.Clear();

                    // rizikove faktory
                    PracMisto pm3 = new PracMisto(idPracMist, aReferencniDatum, 0, 122, true);
                    pracmist = pm3.VlastnostiAtributu(122);
                    hodnota = string.Empty;
                    if (pracmist.Count > 0)
                    {
                        string txt = pracmist[0].HodnotaText.Trim();
                        dr["rizikove_faktory"] = txt + "Řižikové faktory zatím jenom pokusně zadaný text.";
                    }

                    // konec - ulozeni radky
                    dt.Rows.Add(dr);
                }
                idr.Close();
                idr.Dispose();
            }

            return dt;
        }


        /// <summary>
        /// Vrací data pro tělo formuláře pro lékaře.
        /// </summary>
        /// <param name="aOsCislo">Os. číslo.</param>
        /// <param name="aCisloPom">Číslo pracovního poměru.</param>
        /// <param name="aIdPracMist">Primární klíč pracovního místa.</param>
        /// <param name="aFlags">4 znaky, každý pro jeden DateEdit, jestli se má tisknout v úvodu tabulky list</param>
        /// <param name="aReferencniDatum">Referenční datum.</param>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable FormProLekareTelo(decimal aOsCislo, short? aCisloPom, int aIdPracMist, string aFlags, DateTime aReferencniDatum)
        {
            string skupina = "";
            DataTable dt = new DataTable();
            dt.Columns.Add("radek", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("vysl_kateg_rizika", typeof(string));

            // A LEK_RIZIKA value of "c" or "v" makes every line carry the risk factor and
            // category.
            string flagUprFormLek = AlriDor.Funkce.Parametr_cti.Get("LEK_RIZIKA");

            PlanCelkLekProhl pclp = new PlanCelkLekProhl();
            // PlanCelkLekProhl.PozadovaneAll supplies the exam rows. Their prohlidka, perioda, typ
            // and risk columns are read below, and skupina is passed by ref starting empty.
            DataTable dtPozadLP = pclp.PozadovaneAll(aOsCislo, aCisloPom, "", ref skupina, aFlags, aReferencniDatum);

            string cisKatMax = "";
            foreach (DataRow drLP in dtPozadLP.Rows)
            {
                DataRow dr = dt.NewRow();

                // conf_db is 2, so every line reads "prohlidka ... perioda v měsících ...
                // perioda".
                int conf_db = 2;

                string pom = "";
                switch (conf_db)
                {
                    case 1:
                        pom = drLP["prohlidka"].ToString();
                        break;
                    case 2:
                        pom = drLP["prohlidka"].ToString() + " ... perioda v měsících ... " + drLP["perioda"].ToString();
                        break;
                    case 3:
                        pom = drLP["prohlidka"].ToString() + " ... platnost do ... " + drLP["termin"].ToString();
                        break;
                }

                // podle parametru se pripoji rizikovy faktor a kategorie
                if (flagUprFormLek == "c" || flagUprFormLek == "v")
                {
                    pom = pom + " ... " + drLP["riziko_faktor"]?.ToString() + " kategorie " + drLP["riziko_kategorie"]?.ToString();
                }

                // vraceni LP
                dr["radek"] = pom;
                dr["typ"] = drLP["typ"].ToString();
                dt.Rows.Add(dr);

                // cisKatMax starts empty and accumulates the highest risk category over all exam
                // rows.
                VyslednaKategorieRizika(drLP["riziko_kategorie"].ToString(), ref cisKatMax);
            }


            //pracoviste bezpecnost
            if (aIdPracMist > 0)
            {
                string nic = "";
                PracMisto pm3 = new PracMisto(aIdPracMist, (short)7);
                System.Collections.Generic.List<StrPracmistVlastnostiPropojene> pracmist = pm3.VlastnostiAtributuPropojene(76);
                DataRow dr;

                if (pracmist.Count > 0)
                {
                    foreach (StrPracmistVlastnostiPropojene item in pracmist)
                    {
                        nic = nic + item.Vlastnost.HodnotaText.Trim() + " --> " + item.Propojena1.HodnotaText.Trim() + "  ";
                    }
                }

                // vraceni bezpecnosti
                dr = dt.NewRow();
                dr["radek"] = nic;
                dt.Rows.Add(dr);
            }

            //nastaveni vychoziho MAX
            foreach (DataRow item in dt.Rows)
            {
                item["vysl_kateg_rizika"] = cisKatMax;
            }

            return dt;
        }


        /// <summary>
        /// Keeps the higher of two risk categories in aVyslednaKategorie. Both texts are ranked
        /// 1→10, 2→20, 2R→25, 3→30, 4→40, so "2R" sits between "2" and "3", and unrecognised text
        /// ranks 0. Example: current "2" and new "2R" give "2R"; current "3" and new "2R" keep "3".
        /// When both rank 0, no case matches and the value is left as it was. Matching is exact, so
        /// "2r" ranks 0.
        /// </summary>
        public static void VyslednaKategorieRizika(string aKategorieRizika, ref string aVyslednaKategorie)
        {
            // dosazovana kat
            short intDosKat = 0;

            // vysledna max kategorie
            short intMaxKat = 0;

            switch (aKategorieRizika)
            {
                case "1":
                    intDosKat = 10;
                    break;
                case "2":
                    intDosKat = 20;
                    break;
                case "2R":
                    intDosKat = 25;
                    break;
                case "3":
                    intDosKat = 30;
                    break;
                case "4":
                    intDosKat = 40;
                    break;
            }
            switch (aVyslednaKategorie)
            {
                case "1":
                    intMaxKat = 10;
                    break;
                case "2":
                    intMaxKat = 20;
                    break;
                case "2R":
                    intMaxKat = 25;
                    break;
                case "3":
                    intMaxKat = 30;
                    break;
                case "4":
                    intMaxKat = 40;
                    break;
            }

            if (intDosKat > intMaxKat)
                intMaxKat = intDosKat;

            switch (intMaxKat)
            {
                case 10:
                    aVyslednaKategorie = "1";
                    break;
                case 20:
                    aVyslednaKategorie = "2";
                    break;
                case 25:
                    aVyslednaKategorie = "2R";
                    break;
                case 30:
                    aVyslednaKategorie = "3";
                    break;
                case 40:
                    aVyslednaKategorie = "4";
                    break;
            }

        }

        /// <summary>
        /// Import lékařských prohlídek
        /// </summary>
        /// <param name="aDruhImportu">Zadejte druh importu lékařských prohlídek z důvodu konzistence načítaného záznamu.</param>
        /// <param name="aZpusobImportu">Zadejte typ importu (zdroje, který se naímpoortuje jako podklad)</param>
        public static int ImportLP(string aDruhImportu, string aZpusobImportu, string aSoubor)
        {
            // navratove zpravy
            int result = 0;
            // popis parametru v logu
            string errMsg = "";
            // The log file name comes from the FileNameAttribute on the LPImportUskutecnene entry
            // of SeznamLogProcesu.
            KSLogProcess logSoub;
            logSoub = new KSLogProcess(KSLogPro.SeznamLogProcesu.LPImportUskutecnene.GetAttributeOfType<FileNameAttribute>().Value);
            logSoub.WriteLine("");
            logSoub.WriteLine("");
            logSoub.WriteLine("*************** IMPORT LÉKAŘSKÝCH PROHLÍDEK  ***************");
            logSoub.WriteLine("***************           START              ***************");
            logSoub.WriteLine("");

            // An empty file name is logged as "prázdný řetězec" so the log line is never blank.
            // errMsg is reused for each parameter text that gets logged.
            if (aSoubor == "")
            {
                errMsg = "prázdný řetězec";
            }
            else
            {
                errMsg = aSoubor;
            }
            logSoub.WriteLine("Název souboru pro import: " + errMsg);

            // Only druh "uskutecnene" with zpusob "csv" reaches UskProhlidky.ImportUskutecnene,
            // and its return value becomes the result. Every other combination is logged as
            // unsupported and returns 0. Both comparisons are exact and case-sensitive.
            if (aDruhImportu == "uskutecnene")
            {
                if (aZpusobImportu == "csv")
                {
                    result = UskProhlidky.ImportUskutecnene(aZpusobImportu, aSoubor, logSoub);
                }
                else
                {
                    if (aZpusobImportu == "")
                    {
                        errMsg = "prázdný řetězec";
                    }
                    else
                    {
                        errMsg = aZpusobImportu;
                    }
                    logSoub.WriteLine("Tento způsob importu ( " + errMsg + " ) není podporován.");
                    logSoub.WriteLine("Podporované způsoby importu : csv");
                }
            }
            else
            {
                if (aDruhImportu == "")
                {
                    errMsg = "prázdný řetězec";
                }
                else
                {
                    errMsg = aDruhImportu;
                }
                logSoub.WriteLine("Tento druh importu ( " + errMsg + " ) není podporován.");
                logSoub.WriteLine("Podporované druhy importu: uskutecnene");
            }

            // The closing banner is written on every path, supported or not.
            logSoub.WriteLine("");
            logSoub.WriteLine("***************            END               ***************");
            logSoub.WriteLine("*************** IMPORT LÉKAŘSKÝCH PROHLÍDEK  ***************");


            return result;

        }
    }
}
