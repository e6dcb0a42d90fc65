/*
 * Builds a one-row safety-training card for the employee in Globals.OsCislo and returns it as a
 * DataTable. DataBind fills that row from several sources: personal data from pracovnici, and the
 * current work position from the employment relationship valid today or, failing that, at the exit
 * date. It adds the previous position with its categories and the certificates whose codes come
 * from the parameters BOZPnastup, BOZPinstr, BOZPperiod and BOZPmimorad. It also adds the latest
 * injury. GetSloupce declares the column names DataBind writes to, and Osnova separately lists the
 * numbered points stored in akce_obsah for one p_cislo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.PracovniMista;
using System.Data;
using AlriDor.Data;
using System.ComponentModel;
using System.Text.RegularExpressions;
using AlriDor.Ciselniky;
using AlriDor.Vzdelavani;
using AlriDor.Funkce;
using AlriDor.LekarskaEvidence;

namespace AlriDor.Sestavy {
    /// <summary>
    /// DataObject and DataObjectMethod (System.ComponentModel) let data-source designers offer
    /// Retrieve and Osnova as select methods.
    /// </summary>
    [DataObject]
    public class DefSestavy_KartaBOZP : SestavaParent {
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve() {
            // No filters are needed because the employee comes from Globals.OsCislo, so an empty
            // RetrieveArgs is handed to the inherited Retrieve.
            RetrieveArgs args = new RetrieveArgs();
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args) {
            // A code of "0" or an empty string switches off the matching certificate section
            // below.
            string kodNastup = Parametr_cti.Get("BOZPnastup");
            string kodInstr = Parametr_cti.Get("BOZPinstr");
            // \w+ splits each parameter into words, and every word is treated as one certificate
            // code; for example "A1, B2" yields the matches "A1" and "B2".
            Regex rePeriod = new Regex("\\w+", RegexOptions.IgnoreCase);
            MatchCollection menaPeriody = rePeriod.Matches(Parametr_cti.Get("BOZPperiod"));
            MatchCollection menaMimoradny = rePeriod.Matches(Parametr_cti.Get("BOZPmimorad"));
            // The single row is filled step by step and only added to Table at the end, so any
            // column that no step assigns stays DBNull.
            DataRow row = Table.NewRow();
            decimal osc = Globals.OsCislo;
            // MaxValue is the marker for "no exit date"; it stays so when the employee row is
            // missing or datum_vystupu is null.
            DateTime datDo = DateTime.MaxValue;
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT jmeno, prijmeni, rodne_cislo, " +
                "tr_ulice, tr_cislo, psc_trv, posta_trv, datum_nastupu, datum_vystupu " +
                "FROM pracovnici WHERE os_cislo=" + osc.ToString())) {
                if (reader.Read()) {
                    row["jmeno"] = GetNullOrData.GetDbString(reader, "jmeno");
                    row["prijmeni"] = GetNullOrData.GetDbString(reader, "prijmeni");
                    // The birth date is derived from rodne_cislo by F_RodneCislo rather than read
                    // from a column.
                    DateTime dn = F_RodneCislo.DatumNarozeni(GetNullOrData.GetString(reader, "rodne_cislo").Trim());
                    row["dat_narozeni"] = dn;
                    // Address text has the form "street number, psc  post office", with two spaces
                    // before the post office.
                    row["trv_bydliste"] = GetNullOrData.GetString(reader, "tr_ulice", string.Empty).Trim() + " " +
                        GetNullOrData.GetString(reader, "tr_cislo", string.Empty).Trim() + ", " +
                        GetNullOrData.GetString(reader, "psc_trv", string.Empty).Trim() + "  " +
                        GetNullOrData.GetString(reader, "posta_trv", string.Empty).Trim();
                    row["datum_nastupu"] = GetNullOrData.GetDbDateTime(reader, "datum_nastupu");
                    datDo = GetNullOrData.GetDateTime(reader, "datum_vystupu", DateTime.MaxValue);
                    if (datDo != DateTime.MaxValue) {
                        row["datum_vystupu"] = datDo;
                    }
                    else {
                        row["datum_vystupu"] = DBNull.Value;
                    }
                }
                reader.Close();
            }
            decimal osCislo = osc;
            // Platny_Pomer returns -1 when no relationship is valid on the given day; the fallback
            // then looks at the exit date, which is MaxValue for someone still employed.
            Int16 cp = Prac_pom.Platny_Pomer(osCislo, DateTime.Now.Date);
            if (-1 == cp) {
                cp = Prac_pom.Platny_Pomer(osc, datDo);
            }
            object[] po = new object[1];
            Prac_pom.GetPolozky(osc, cp, new string[] { "id_pracmist" }, out po);
            // The first item of po is unboxed as int and becomes the position id used for all
            // position look-ups below.
            int idpm = (int)po[0];
            PracMisto pm = new PracMisto(idpm);
            // Attribute 81 of the position, read as of today, is a code that AtrTextZCiselniku
            // turns into display text from codelist 81.
            string kodlok = PracMisto.AtributPM(idpm, 81, DateTime.Now.Date);
            row["pracoviste"] = PracMisto.AtrTextZCiselniku(81, kodlok);
            row["zaraz"] = PracMisto.CelyNazev(idpm);
            int idpmPred;
            DateTime? datOd, datDoDo;
            // The out values idpmPred, datOd and datDoDo are also used later for the
            // previous-position instruction query, whether or not a previous position was found.
            if (PracMisto.NajdiPredchoziPM(osc, idpm, out idpmPred, out datOd, out datDoDo)) {
                if (!datOd.HasValue) {
                    row["zmena_od"] = DBNull.Value;
                }
                else {
                    row["zmena_od"] = datOd;
                }
                if (!datDoDo.HasValue) {
                    row["zmena_do"] = DBNull.Value;
                }
                else {
                    row["zmena_do"] = datDoDo;
                }
                row["zmena_zaraz"] = PracMisto.CelyNazev(idpmPred);
                PracMisto pmPred = new PracMisto(idpmPred);
                string kat = string.Empty;
                bool bylo = false;
                // Each linked pair of attribute 76 becomes "value&nbsp;-&nbsp;linked<br>"; the
                // final four characters strip the last "<br>", so two pairs give
                // "A&nbsp;-&nbsp;X<br>B&nbsp;-&nbsp;Y".
                foreach (StrPracmistVlastnostiPropojene s in pmPred.VlastnostiAtributuPropojene(76)) {
                    kat += s.Vlastnost.HodnotaText.Trim() + "&nbsp;-&nbsp;" + s.Propojena1.HodnotaText.Trim() + "<br>";
                    bylo = true;
                }
                if (bylo) {
                    kat = kat.Substring(0, kat.Length - 4);
                }
                row["zmena_kategorie"] = kat;
                string lokaceZaprac;
                // The previous position's location is read as of the day that position began, or
                // today if its start is unknown.
                if (datOd.HasValue) {
                    lokaceZaprac = PracMisto.AtributPM(idpmPred, 81, datOd.Value);
                }
                else {
                    lokaceZaprac = PracMisto.AtributPM(idpmPred, 81, DateTime.Now.Date);
                }
                row["4002_pre_pracoviste"] = PracMisto.AtrTextZCiselniku(81, lokaceZaprac);
            }
            if (kodNastup != "0" && !string.IsNullOrEmpty(kodNastup)) {
                // Only the first returned row is used, so which certificate appears depends on the
                // ordering inside OsvedZamestnance.
                DataTable dt = Osvedceni.OsvedZamestnance(osc, kodNastup, null, null, null);
                if (dt.Rows.Count != 0) {
                    row["4001_od"] = (DateTime)dt.Rows[0]["datum"];
                    // Lecturer text is "id - name", using the lecturer number both as text and as
                    // the key for SkoliciAkce.Lektor.
                    row["4001_lektor"] = dt.Rows[0]["lektor"]?.ToString() + " - "
                        + SkoliciAkce.Lektor((int)dt.Rows[0]["lektor"]);
                }
            }
            if (PracMisto.NajdiPM(osc, idpm, out DateTime? datOdNakt, out DateTime? datDoNakt)) {
                if (!datOdNakt.HasValue) {
                    row["4002_datum_nastupu"] = DBNull.Value;
                }
                else {
                    row["4002_datum_nastupu"] = datOdNakt;
                }
            }
            if (kodInstr != "0" && !string.IsNullOrEmpty(kodInstr)) {
                // The same instruction code is searched twice: once within the current position's
                // interval and once within the previous position's interval.
                DataTable dt1 = Osvedceni.OsvedZamestnance(osc, kodInstr, null, datOdNakt, datDoNakt);
                if (dt1.Rows.Count != 0) {
                    DateTime d1 = (DateTime)dt1.Rows[0]["datum"];
                    row["4002_akt_datum"] = d1;
                    // The instructor shown is the superior of the position as of the instruction
                    // date, not the lecturer stored on the certificate.
                    row["4002_akt_lektor"] = Systemizace.NajdiNadrizenaMista.NadrizenyJmeno(idpm, d1, false);
                }
                DataTable dt2 = Osvedceni.OsvedZamestnance(osc, kodInstr, null, datOd, datDoDo);
                if (dt2.Rows.Count != 0) {
                    DateTime d2 = (DateTime)dt2.Rows[0]["datum"];
                    row["4002_pre_datum"] = d2;
                    row["4002_pre_lektor"] = Systemizace.NajdiNadrizenaMista.NadrizenyJmeno(idpmPred, d2, false);
                }
            }
            if (menaPeriody.Count != 0) {
                // Attribute 26 values of the current position are scanned in list order, and the
                // first one equal to any BOZPperiod word is chosen; the double break stops both
                // loops at that match.
                List<StrPracmistoVlastnost> perioda = pm.VlastnostiAtributu(26);
                string s1 = string.Empty;
                bool bylo = false;
                foreach (StrPracmistoVlastnost s in perioda) {
                    foreach (Match m1 in menaPeriody) {
                        if (m1.Value == s.Hodnota.Trim()) {
                            s1 = s.Hodnota.Trim();
                            bylo = true;
                            break;
                        }
                    }
                    if (bylo) {
                        break;
                    }
                }
                if (string.Empty != s1) {
                    // A search with today's date is tried first, and without a date only when that
                    // returns nothing.
                    DataTable dt = Osvedceni.OsvedZamestnance(osc, s1, DateTime.Now.Date, null, null);
                    if (dt.Rows.Count == 0) {
                        dt = Osvedceni.OsvedZamestnance(osc, s1, null, null, null);
                    }
                    if (dt.Rows.Count != 0) {
                        // The period is stored in sko_cisl, and dividing by 12 rounds to one
                        // decimal: 18 gives 1.5 and 24 gives 2.0. SkloneniPodleCisla then picks
                        // one of the three bracketed word forms for that number.
                        int? p = SqlPrikaz.ExecuteScalarInt16("select perioda from sko_cisl where cislo='" + s1 + "'");
                        if (p.HasValue) {
                            row["4010_perioda"] = Math.Round((double)(p.Value / 12.0), 1);
                            row["4010_let"] = F_String.SkloneniPodleCisla(Math.Round((double)(p.Value / 12.0), 1),
                                "[%rok%]", "[%roky%]", "[%let%]");
                        }
                        row["4010_datum"] = (DateTime)dt.Rows[0]["datum"];
                        row["4010_lektor"] = dt.Rows[0]["lektor"]?.ToString() + " - "
                            + SkoliciAkce.Lektor((int)dt.Rows[0]["lektor"]);
                        row["4010_p_cislo"] = dt.Rows[0]["p_cislo"];
                    }
                }
            }
            if (menaMimoradny.Count != 0) {
                // The BOZPmimorad words are tried in order, and the first code with any
                // certificate fills the 4023 columns; later codes are ignored.
                foreach (Match m1 in menaMimoradny) {
                    DataTable dt = Osvedceni.OsvedZamestnance(osc, m1.Value, null, null, null);
                    if (dt.Rows.Count != 0) {
                        row["4023_datum"] = (DateTime)dt.Rows[0]["datum"];
                        row["4023_lektor"] = dt.Rows[0]["lektor"]?.ToString() + " - "
                            + SkoliciAkce.Lektor((int)dt.Rows[0]["lektor"]);
                        row["4023_p_cislo"] = dt.Rows[0]["p_cislo"];
                        row["4023_text_osve"] = dt.Rows[0]["text_osve"];
                        break;
                    }
                }
            }
            List<StrukturaUrazu> su = Uraz.UrazyZamestnance(osc, true, true);
            if (su.Count > 0) {
                Uraz u = new Uraz();
                // The last element of the injury list is shown, so which injury that is depends on
                // the order UrazyZamestnance returns.
                u.Zaznam = su[su.Count - 1];
                row["uraz_datum"] = u.Zaznam.datum;
                row["uraz_druh"] = u.Zaznam.dr_zran;
                // The "; " separators of the source and cause lists are turned into HTML line
                // breaks for display.
                row["uraz_zdroj"] = u.ZdrojToString().Replace("; ", "<br>");
                row["uraz_pricina"] = u.PricinaToString().Replace("; ", "<br>");
            }
            Table.Rows.Add(row);
            return Table;
        }
        /// <summary>
        /// The names here must match the keys DataBind writes, including the "4001_" to "4023_"
        /// prefixed ones.
        /// </summary>
        public override SestavaSloupce GetSloupce() {
            return new SestavaSloupce {
                { "jmeno", typeof(string) },
                { "prijmeni", typeof(string) },
                { "dat_narozeni", typeof(DateTime) },
                { "trv_bydliste", typeof(string) },
                { "datum_nastupu", typeof(DateTime) },
                { "datum_vystupu", typeof(DateTime) },
                { "pracoviste", typeof(string) },
                { "zaraz", typeof(string) },
                { "zmena_od", typeof(DateTime) },
                { "zmena_do", typeof(DateTime) },
                { "zmena_zaraz", typeof(string) },
                { "zmena_kategorie", typeof(string) },
                { "4001_od", typeof(DateTime) },
                { "4001_lektor", typeof(string) },
                { "4002_datum_nastupu", typeof(DateTime) },
                { "4002_akt_datum", typeof(DateTime) },
                { "4002_akt_lektor", typeof(string) },
                { "4002_pre_pracoviste", typeof(string)},
                { "4002_pre_datum", typeof(DateTime) },
                { "4002_pre_lektor", typeof(string) },
                { "4010_perioda", typeof(decimal) },
                { "4010_let", typeof(string) },
                { "4010_datum", typeof(DateTime) },
                { "4010_p_cislo", typeof(int) },
                { "4010_lektor", typeof(string) },
                { "4023_datum", typeof(DateTime) },
                { "4023_p_cislo", typeof(int) },
                { "4023_lektor", typeof(string) },
                { "4023_text_osve", typeof(string) },
                { "uraz_datum", typeof(DateTime) },
                { "uraz_druh", typeof(string) },
                { "uraz_zdroj", typeof(string) },
                { "uraz_pricina", typeof(string) }
            };
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Osnova(int p_cislo) {
            string cmdtx = "select bod_cislo, bod from akce_obsah where p_cislo = " + p_cislo.ToString();
            DataTable dt = new DataTable("akce_obsah");
            dt.Columns.Add("bod_cislo", typeof(Int16));
            dt.Columns.Add("bod", typeof(string));
            IDataReader reader = null;
            // The try/finally closes and disposes the reader even when Read or a column conversion
            // throws.
            try {
                reader = SqlPrikaz.ExecuteReader(cmdtx);
                while (reader.Read()) {
                    DataRow row = dt.NewRow();
                    row["bod_cislo"] = GetNullOrData.GetDbInt16(reader, "bod_cislo");
                    row["bod"] = GetNullOrData.GetDbString(reader, "bod");
                    dt.Rows.Add(row);
                }
            }
            finally {
                if (reader != null) {
                    if (!reader.IsClosed) {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            return dt;
        }
    }
}
