/*
 * Warns superiors about subordinates whose probation (zk_doba) ends today or later. Prepare loads
 * employment rows through GetData and narrows them with N099_Sablona.FilteringByReferenceDate,
 * using the Specifikum01 and Specifikum02 task parameters. It then groups the rows by superior
 * through NotificationsRecipients.GetPrijemci. For each superior with a valid work e-mail and no
 * notification of this type dated today, it saves a separate N065 instance bound to that
 * superior's os_cislo and inserts one e-mail listing all of that superior's subordinates. Process
 * later loads the due messages and sends each one. _GetPrijemci builds the same kind of recipient
 * map by hand, with one branch per relation type.
 */
using AlriDor;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.Systemizace;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ASServer
{
    /// <summary>
    /// Třída pro upozornění na končící zkušební dobu u podřízeného.
    /// </summary>
    public class N065_KonecZkusebniDobyPodrizeneho : Notification
    {
        /// <summary>
        /// Kód informace o notifikaci.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N065KonecZkusebniDobyPodrizeneho;
            }
        }

        /// <summary>
        /// Typ notifikace slovně.
        /// </summary>
        public override string NazevTypu
        {
            get
            {
                return "Ukončení zkušební doby podřízeného";
            }
        }

        /// <summary>
        /// Příprava dat pro odeslání - notifikace v daném Kodu.
        /// </summary>
        public override void Prepare()
        {
            string err = string.Empty;
            // Both parameters are handed unchanged to FilteringByReferenceDate, which defines how
            // they are read.
            string referencniDatumText = DataInfo.TaskParameters.Specifikum01;
            string aktualizovatHodinyText = DataInfo.TaskParameters.Specifikum02;

            // Every row from GetData has a non-null zk_doba, so the filter always works on real
            // dates.
            DataTable data = GetData();
            ASAudit.Write(this, string.Format("Načteno poměrů: {0}.", data.Rows.Count));
            // The filter and GetPrijemci take column positions, not names, so the indexes are
            // looked up from the table schema built in GetData.
            int indexZkDoba = data.Columns.IndexOf("zk_doba");
            data = N099_Sablona.FilteringByReferenceDate(data, indexZkDoba, referencniDatumText, aktualizovatHodinyText, null);
            ASAudit.Write(this, string.Format("Počet poměrů po filtraci dat dle parametrů: {0}.", data.Rows.Count));

            int indexOsCislo = data.Columns.IndexOf("os_cislo");
            int indexCisloPom = data.Columns.IndexOf("cislo_pom");
            // Keys are the personal numbers (os_cislo) of superiors. Each value lists the
            // subordinate relations (os_cislo plus cislo_pom) that this superior should be told
            // about.
            foreach (KeyValuePair<decimal, List<OSC_POMER>> item in NotificationsRecipients.GetPrijemci(Kod, NotificationsRecipients.EVztahyAdresatu.Nadrizeny, indexOsCislo, indexCisloPom, data, null))
            {
                decimal osCislo = item.Key;
                // IsEmailAdres takes the address by ref, so both the logged text and the recipient
                // used later are whatever value it leaves.
                string adrD = Pracovnik.GetEmailDoPrace(osCislo);
                if (!Zpravy.IsEmailAdres(ref adrD))
                {
                    ASAudit.Write(this, "E-mail do práce pro zaměstnance s os. č. " + osCislo.ToString("F0") + " nemá spávný tvar: " + adrD + ".", true);
                }
                else if (SqlPrikaz.ExecuteScalarInt16(string.Format("SELECT COUNT(id) FROM zpr_notif WHERE typ = {0} AND datum_od = {1} AND os_cislo = {2}", Kod, SqlPrikaz.ValueToString(DateTime.Today), osCislo.ToString("F0")), 0) > 0)
                {
                    ASAudit.Write(this, "Tento den již byla notifikace pro os. číslo " + osCislo.ToString("F0") + " zaslána.");
                }
                else
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (var item1 in item.Value)
                    {
                        // Re-selects matching rows from the filtered table for each relation.
                        // os_cislo is formatted with F0, so 1234.00 becomes 1234 in the filter
                        // text. A superior with several subordinates gets one line per matching
                        // row.
                        DataRow[] rows = data.Select(string.Format("os_cislo = {0} AND cislo_pom = {1}", item1.Os_cislo.ToString("F0"), item1.Cislo_pom));
                        foreach (DataRow row in rows)
                        {
                            decimal os_cislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
                            short cislo_pom = GetNullOrData.GetInt16(row["cislo_pom"], -1);
                            DateTime zk_doba = GetNullOrData.GetDateTime(row["zk_doba"], DateTime.MaxValue);
                            string titul = GetNullOrData.GetString(row["titul"], "", true);
                            string jmeno = GetNullOrData.GetString(row["jmeno"], true);
                            string prijmeni = GetNullOrData.GetString(row["prijmeni"], true);
                            string titul_za = GetNullOrData.GetString(row["titul_za"], "", true);
                            // Empty titles leave spaces at the ends, which Trim removes. For
                            // example, "" + " " + "J" + " " + "P" + " " + "" gives " J P ", which
                            // becomes "J P".
                            string celeJmeno = (titul + " " + jmeno + " " + prijmeni + " " + titul_za).Trim();
                            sb.AppendLine(string.Format("Vašemu podřízenému (podřízené) {0}, s osobním číslem {1} a pracovním poměrem {2}, končí dne {3} zkušební doba.", celeJmeno, os_cislo.ToString("F0"), cislo_pom, zk_doba.ToShortDateString()));
                        }
                    }
                    // An empty body means no row matched this superior's relations, and then no
                    // notification or message is created.
                    if (sb.Length > 0)
                    {
                        // A fresh instance is made per superior, so each saved zpr_notif row
                        // carries that superior's Os_Cislo. This is exactly the row the same-day
                        // check above counts.
                        N065_KonecZkusebniDobyPodrizeneho nt = new N065_KonecZkusebniDobyPodrizeneho();
                        nt.Os_Cislo = osCislo;
                        nt.Save(ref err);
                        // The audit line is written before err is checked, so it also appears when
                        // saving failed.
                        ASAudit.Write(nt, string.Format("Vytvoření notifikace. zpr_notif.id={0}, zpr_notif.os_cislo={1}.", nt.Id, nt.Os_Cislo.Value.ToString("F0")));
                        if (!string.IsNullOrEmpty(err))
                        {
                            ASAudit.Write(nt, "Chyba při ukládání do tabulky 'zpr_notif'. " + err, true);
                            // Returning ends Prepare, so superiors later in the loop get no
                            // notification in this run.
                            return;
                        }
                        string txtTelo = sb.ToString();
                        // The plain lines collected in sb are converted to HTML before the message
                        // is stored.
                        txtTelo = Objects.TransformTextEmailToHtmlEmail(txtTelo);
                        ASAudit.Write(nt, string.Format("Vytvoření těla zprávy. zpr_notif.id={0}.", nt.Id));
                        // The message goes to the checked work address and is valid for the whole
                        // day, 000000 to 235959, within nt's Datum_od and Datum_do.
                        int zpravyId = Zpravy.Insert(nt.Id, Zprava.TypZpravy.Email, adrD, 0, nt.Predmet, txtTelo, nt.Datum_od, nt.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref err);
                        ASAudit.Write(nt, string.Format("Zápis zprávy do databáze. zpravy.notif_id={0}, zpravy.id={1}.", nt.Id, zpravyId));
                        // An Insert error is only logged, and the loop carries on with the next
                        // superior.
                        if (!string.IsNullOrEmpty(err))
                        {
                            ASAudit.Write(nt, "Chyba při ukládání do tabulky 'zpravy'. " + err, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Metoda pro zpracování odchozích zpráv.
        /// </summary>
        public override void Process()
        {
            Objects.Init();
            // Looks up the message ids for this notification type at the current time, then loads
            // them as Zprava objects.
            List<int> notifikaceIdIds = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, string.Format("Počet záznamů k odeslání: {0}.", notifikaceIdIds.Count));
            List<Zprava> zpravy = Notif.GetZpravy(notifikaceIdIds);
            ASAudit.Write(this, string.Format("Počet zpráv k odeslání: {0}.", zpravy.Count));
            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(this, string.Format("Odeslání zprávy. zpravy.id={0}, e-mail={1}.", zprava.Id, zprava.Adresa));
                // Each message is sent separately, and this method does not inspect the result of
                // sending.
                ASZpravy.SendZpravy(Kod, zprava);
            }
        }

        /// <summary>
        /// Metoda pro načtení dat o koncích zkušebních dob u podřízených osob.
        /// </summary>
        /// <returns>Data.</returns>
        public DataTable GetData()
        {
            // The schema is built by hand so that FilteringByReferenceDate and data.Select in
            // Prepare can rely on these column names.
            DataTable data = new DataTable();
            data.Columns.Add("os_cislo", typeof(decimal));
            data.Columns.Add("cislo_pom", typeof(int));
            data.Columns.Add("zk_doba", typeof(DateTime));
            data.Columns.Add("titul", typeof(string));
            data.Columns.Add("jmeno", typeof(string));
            data.Columns.Add("prijmeni", typeof(string));
            data.Columns.Add("titul_za", typeof(string));

            // Keeps relations whose probation ends today or later and whose end date is not before
            // the probation end, or is empty. The latest probation end comes first, then surname,
            // first name and titles. Today is inserted as a literal through
            // SqlPrikaz.ValueToString.
            string sql = "SELECT ppv.os_cislo, ppv.cislo_pom, ppv.zk_doba, z.titul, z.jmeno, z.prijmeni, z.titul_za FROM prac_pom ppv, pracovnici z WHERE ppv.os_cislo = z.os_cislo AND (datum_ukonc >= zk_doba OR datum_ukonc IS NULL) AND zk_doba >= " + SqlPrikaz.ValueToString(DateTime.Today) + " ORDER BY ppv.zk_doba DESC, z.prijmeni, z.jmeno, z.titul_za, z.titul";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (reader.Read())
                {
                    // The cast expects os_cislo to have a value in every row of the result.
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                    // cislo_pom falls back to -1 when the column is null. The short value is
                    // stored into the int column of the table.
                    short cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    DateTime? zk_doba = GetNullOrData.GetDateTime(reader, "zk_doba");

                    // Rows without zk_doba are dropped, so every returned row has a date for the
                    // filter to compare.
                    if (zk_doba.HasValue)
                    {
                        DataRow r = data.NewRow();
                        r["os_cislo"] = os_cislo;
                        r["cislo_pom"] = cislo_pom;
                        r["zk_doba"] = zk_doba as object ?? DBNull.Value;
                        r["titul"] = GetNullOrData.GetString(reader, "titul", true);
                        r["jmeno"] = GetNullOrData.GetString(reader, "jmeno", true);
                        r["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", true);
                        r["titul_za"] = GetNullOrData.GetString(reader, "titul_za", true);
                        data.Rows.Add(r);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Maps each recipient's os_cislo to the relations from aData that the recipient should
        /// hear about, according to aVztahAdresatu. Zadny and any unlisted value return an empty
        /// map. Every branch first parses os_cislo from the row, and also cislo_pom when
        /// aIndexCisloPom is given, throwing InvalidOperationException if parsing fails.
        /// </summary>
        [Obsolete("Asi již není potřeba, když existuje 'NotificationsRecipients.GetPrijemci'.", false)]
        private Dictionary<decimal, List<OSC_POMER>> _GetPrijemci(SpolecnaCast.EVztahyAdresatu aVztahAdresatu, int aIndexOsCislo, int? aIndexCisloPom, DataTable aData)
        {
            Dictionary<decimal, List<OSC_POMER>> adresati = new Dictionary<decimal, List<OSC_POMER>>();
            // Only the Nadrizeny branch uses this instance.
            StrukturaOrganizace so = new StrukturaOrganizace();
            switch (aVztahAdresatu)
            {
                case SpolecnaCast.EVztahyAdresatu.Zadny:
                    break;
                case SpolecnaCast.EVztahyAdresatu.Osoba:
                    foreach (DataRow item in aData.Rows)
                    {
                        decimal? os_cislo = null;
                        short? cislo_pom = null;
                        object oscislo = item[aIndexOsCislo];
                        try
                        {
                            // Convert.ToDecimal throws on DBNull or non-numeric text. The empty
                            // catch then leaves os_cislo null, and the check below turns that into
                            // InvalidOperationException naming the column index.
                            os_cislo = Convert.ToDecimal(oscislo);
                        }
                        catch { }
                        if (os_cislo == null)
                        {
                            throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aIndexOsCislo));
                        }
                        // Without a cislo_pom index, the relation is stored with Cislo_pom null.
                        if (aIndexCisloPom != null)
                        {
                            object cislopom = item[aIndexCisloPom.Value];
                            try
                            {
                                // Convert.ToInt16 also fails on values outside the short range,
                                // and such values end in the same exception as non-numeric ones.
                                cislo_pom = Convert.ToInt16(cislopom);
                            }
                            catch { }
                            if (cislo_pom == null)
                            {
                                throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota čísla pracovního poměru.", aIndexCisloPom.Value));
                            }
                        }
                        OSC_POMER ad = new OSC_POMER();
                        ad.Os_cislo = os_cislo.Value;
                        ad.Cislo_pom = cislo_pom;
                        // In the Osoba case each person is their own recipient. Only the first row
                        // per os_cislo is kept, and later rows for the same person are ignored.
                        if (!adresati.ContainsKey(ad.Os_cislo))
                        {
                            adresati.Add(ad.Os_cislo, new List<OSC_POMER>() { ad });
                        }
                    }
                    break;
                case SpolecnaCast.EVztahyAdresatu.Podrizeny:
                    foreach (DataRow item in aData.Rows)
                    {
                        decimal? os_cislo = null;
                        short? cislo_pom = null;
                        object oscislo = item[aIndexOsCislo];
                        try
                        {
                            os_cislo = Convert.ToDecimal(oscislo);
                        }
                        catch { }
                        if (os_cislo == null)
                        {
                            throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aIndexOsCislo));
                        }
                        if (aIndexCisloPom != null)
                        {
                            object cislopom = item[aIndexCisloPom.Value];
                            try
                            {
                                cislo_pom = Convert.ToInt16(cislopom);
                            }
                            catch { }
                            if (cislo_pom == null)
                            {
                                throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota čísla pracovního poměru.", aIndexCisloPom.Value));
                            }
                        }
                        OSC_POMER ad = new OSC_POMER();
                        ad.Os_cislo = os_cislo.Value;
                        ad.Cislo_pom = cislo_pom;
                        List<StrPracPom> podrizeni = new List<StrPracPom>();
                        List<string> chyby = new List<string>();
                        // Looks up related people for the row's person as of today. Each returned
                        // OsCislo becomes a key and gets this relation added, without any
                        // duplicate check.
                        NajdiPodrizeneZam.get(ad.Os_cislo, DateTime.Today, ref podrizeni, true, ref chyby, false, true, 0);
                        foreach (StrPracPom podrizena in podrizeni)
                        {
                            if (adresati.ContainsKey(podrizena.OsCislo))
                            {
                                adresati[podrizena.OsCislo].Add(ad);
                            }
                            else
                            {
                                adresati.Add(podrizena.OsCislo, new List<OSC_POMER>() { ad });
                            }
                        }
                    }
                    break;
                case SpolecnaCast.EVztahyAdresatu.Dohlednost:
                    foreach (DataRow item in aData.Rows)
                    {
                        decimal? os_cislo = null;
                        short? cislo_pom = null;
                        object oscislo = item[aIndexOsCislo];
                        try
                        {
                            os_cislo = Convert.ToDecimal(oscislo);
                        }
                        catch { }
                        if (os_cislo == null)
                        {
                            throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aIndexOsCislo));
                        }
                        if (aIndexCisloPom != null)
                        {
                            object cislopom = item[aIndexCisloPom.Value];
                            try
                            {
                                cislo_pom = Convert.ToInt16(cislopom);
                            }
                            catch { }
                            if (cislo_pom == null)
                            {
                                throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota čísla pracovního poměru.", aIndexCisloPom.Value));
                            }
                        }
                        OSC_POMER ad = new OSC_POMER();
                        ad.Os_cislo = os_cislo.Value;
                        ad.Cislo_pom = cislo_pom;
                        List<StrPracPom> podrizeni = new List<StrPracPom>();
                        List<string> chyby = new List<string>();
                        // This branch matches the Podrizeny branch, except that the seventh
                        // argument to NajdiPodrizeneZam.get is false instead of true.
                        NajdiPodrizeneZam.get(ad.Os_cislo, DateTime.Today, ref podrizeni, true, ref chyby, false, false, 0);
                        foreach (StrPracPom podrizena in podrizeni)
                        {
                            if (adresati.ContainsKey(podrizena.OsCislo))
                            {
                                adresati[podrizena.OsCislo].Add(ad);
                            }
                            else
                            {
                                adresati.Add(podrizena.OsCislo, new List<OSC_POMER>() { ad });
                            }
                        }
                    }
                    break;
                case SpolecnaCast.EVztahyAdresatu.Nadrizeny:
                    foreach (DataRow item in aData.Rows)
                    {
                        decimal? os_cislo = null;
                        short? cislo_pom = null;
                        object oscislo = item[aIndexOsCislo];
                        try
                        {
                            os_cislo = Convert.ToDecimal(oscislo);
                        }
                        catch { }
                        if (os_cislo == null)
                        {
                            throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aIndexOsCislo));
                        }
                        if (aIndexCisloPom != null)
                        {
                            object cislopom = item[aIndexCisloPom.Value];
                            try
                            {
                                cislo_pom = Convert.ToInt16(cislopom);
                            }
                            catch { }
                            if (cislo_pom == null)
                            {
                                throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota čísla pracovního poměru.", aIndexCisloPom.Value));
                            }
                        }
                        OSC_POMER ad = new OSC_POMER();
                        ad.Os_cislo = os_cislo.Value;
                        ad.Cislo_pom = cislo_pom;
                        // Recipients are the direct superiors from NajdiPrimeNadrizene. Exists
                        // skips a relation already listed for that superior, so each os_cislo and
                        // cislo_pom pair appears at most once per superior.
                        foreach (OSC_POMER nadriz in so.NajdiPrimeNadrizene(ad))
                        {
                            if (adresati.ContainsKey(nadriz.Os_cislo))
                            {
                                if (!adresati[nadriz.Os_cislo].Exists(x => x.Os_cislo == ad.Os_cislo && x.Cislo_pom == ad.Cislo_pom))
                                {
                                    adresati[nadriz.Os_cislo].Add(ad);
                                }
                            }
                            else
                            {
                                adresati.Add(nadriz.Os_cislo, new List<OSC_POMER>() { ad });
                            }
                        }
                    }
                    break;
                case SpolecnaCast.EVztahyAdresatu.Nadrizovany:
                    foreach (DataRow item in aData.Rows)
                    {
                        decimal? os_cislo = null;
                        short? cislo_pom = null;
                        object oscislo = item[aIndexOsCislo];
                        try
                        {
                            os_cislo = Convert.ToDecimal(oscislo);
                        }
                        catch { }
                        if (os_cislo == null)
                        {
                            throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aIndexOsCislo));
                        }
                        if (aIndexCisloPom != null)
                        {
                            object cislopom = item[aIndexCisloPom.Value];
                            try
                            {
                                cislo_pom = Convert.ToInt16(cislopom);
                            }
                            catch { }
                            if (cislo_pom == null)
                            {
                                throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota čísla pracovního poměru.", aIndexCisloPom.Value));
                            }
                        }
                        OSC_POMER ad = new OSC_POMER();
                        ad.Os_cislo = os_cislo.Value;
                        ad.Cislo_pom = cislo_pom;
                        List<StrPracPom> nadrizeni = new List<StrPracPom>();
                        // Recipients come from NajdiNadrizenaMista.GetNadrizeneZam as of today,
                        // with no cislo_pom passed. Relations are added without a duplicate check.
                        NajdiNadrizenaMista.GetNadrizeneZam(ad.Os_cislo, null, DateTime.Today, nadrizeni);
                        foreach (StrPracPom nadrizen in nadrizeni)
                        {
                            if (adresati.ContainsKey(nadrizen.OsCislo))
                            {
                                adresati[nadrizen.OsCislo].Add(ad);
                            }
                            else
                            {
                                adresati.Add(nadrizen.OsCislo, new List<OSC_POMER>() { ad });
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return adresati;
        }

    }
}
