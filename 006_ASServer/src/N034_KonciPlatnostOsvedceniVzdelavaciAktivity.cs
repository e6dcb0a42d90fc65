/*
 * Builds, for each supervisor, a list of direct subordinates' training certificates that are
 * expired or about to expire, and stores it as an e-mail to that supervisor's work address.
 * Prepare runs GetOsvedceni, which keeps the latest validity date per employee and certificate and
 * filters it by the advance-day settings Specifikum1, Specifikum5 and Specifikum6.
 * VypisyOsvedceniProPrimeNadrizene then turns the result into one HTML block per supervisor. Each
 * supervisor without a current type-34 record gets a new notification object, whose Kontrola
 * inserts the messages and saves it. Process sends the stored messages and sets each
 * notification's aktivni flag from the send result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;

namespace ASServer
{
    class N034_KonciPlatnostOsvedceniVzdelavaciAktivity : Notification
    {
        #region properties

        /// <summary>
        /// Typ notifikace (n034)
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N034KonciPlatnostVzdelavaciAktivity;

        /// <summary>
        /// Text typu notifikace
        /// </summary>
        public override string NazevTypu => "Končí platnost vzdělávací aktivity";

        #endregion

        #region Konstruktory

        public N034_KonciPlatnostOsvedceniVzdelavaciAktivity() : base()
        {
            // Setting Datum_do to Datum_od makes each notification valid only for the day set as
            // Datum_od.
            Datum_do = Datum_od;
            RozsireniAplikace = "NOTIF_KONECPLATNOSTIOSVVZDELAKT";
        }
        #endregion

        #region Prepare

        public override void Prepare()
        {
            // Keys are employee numbers, so the logged count is employees, not certificates.
            Dictionary<decimal, List<Skoleni>> KonciciOsvedceni = GetOsvedceni();
            ASAudit.Write(Kod, string.Format("Počet načtených záznamů: {0}.", KonciciOsvedceni.Count), false);


            Dictionary<decimal, string> SeznamOsvedceni = VypisyOsvedceniProPrimeNadrizene(KonciciOsvedceni);
            // The supervisor count is logged only when it is zero.
            if (SeznamOsvedceni.Count == 0)
            {
                ASAudit.Write(Kod, string.Format("Počet načtených nadřízených: {0}.", SeznamOsvedceni.Count), false);
            }

            ASAudit.Write(Kod, "Vytvoření notifikací pro nadřízené.", false);

            foreach (KeyValuePair<decimal, string> Osvedceni in SeznamOsvedceni)
            {
                decimal Os_cislo = Osvedceni.Key;
                try
                {
                    ASAudit.Write(Kod, string.Format("Zpracování notifikace pro os. číslo {0}.", Os_cislo), false);

                    DateTime datum = DateTime.Now;
                    // A supervisor is skipped when a type-34 record for them already covers the
                    // current moment, so a second run creates no further notification for them.
                    if (SqlPrikaz.ExecuteScalarInt32($"SELECT COUNT (id) FROM zpr_notif WHERE os_cislo = {Osvedceni.Key.ToString()} AND typ = 34  AND datum_od <= {SqlPrikaz.DateTimeToString(datum)} AND datum_do >= {SqlPrikaz.DateTimeToString(datum)}", 0) > 0)
                    {
                        ASAudit.Write(this, string.Format("Tento den již byla notifikace pro os. číslo {0} zaslána.", Os_cislo), false);
                        continue;
                    }
                    // The new object takes the supervisor number as Os_Cislo and the prepared HTML
                    // as body. Its constructor again gives it a one-day validity.
                    N034_KonciPlatnostOsvedceniVzdelavaciAktivity notif = new N034_KonciPlatnostOsvedceniVzdelavaciAktivity()
                    {
                        Os_Cislo = Osvedceni.Key,
                        Telo = Osvedceni.Value
                    };

                    List<Adresat> adresati = new List<Adresat>();

                    // The address is the work e-mail stored in telefony, matched on tel_kam
                    // without regard to case through UPPER.
                    string email = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + Os_cislo.ToString() + " AND UPPER(tel_kam) LIKE '%E-MAIL DO PRÁCE%'");

                    // An invalid address is only logged, and the notification is still built with
                    // it.
                    if (!Zpravy.IsEmailAdres(ref email))
                    {
                        ASAudit.Write(Kod, string.Format("Osobní číslo: {0}. Email '{1}' nemá spávný tvar.", Os_cislo, email ?? string.Empty), true);
                    }

                    Adresat adresat = new Adresat();
                    adresat.Adres = email;
                    // The single recipient gets Typ 0, the supervisor number formatted with the
                    // invariant culture as Oj, and a CilAdresy with code 1.
                    adresat.Typ = 0;
                    adresat.Oj = Os_cislo.ToString(CultureInfo.InvariantCulture);
                    adresat.Cil = new CilAdresy(1);
                    
                    adresati.Add(adresat);

                    notif.Adresati = adresati;

                    int ir = -1;

                    // Kontrola inserts the messages. An exception from it is caught below, so one
                    // failing supervisor does not stop the others.
                    notif.Kontrola(ref ir);
                }
                catch (Exception ex)
                {
                    ASAudit.Write(Kod, ex);
                }
            }
            ASAudit.Write(Kod, "Konec vytváření notifikací pro nadřízené.", false);
        }
        #endregion

        #region Process

        /// <summary>
        /// Odeslaní připravených dat
        /// </summary>
        public override void Process()
        {
            Objects.Init();

            // Loads the messages for this notification type that are due now.
            List<Zprava> zpravy = Notif.GetZpravy(Maker.GetZpravyIds(KodInfo, DateTime.Now, true));

            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(34, string.Format("Odeslání zprávy zpravy.id={0}, e-mail={1}.", zprava.Id, zprava.Adresa), false);
                
                bool isOk = Maker.SendZpravy(zprava, null, null);
                // Because the send result is negated, aktivni becomes "1" when sending failed and
                // "0" when it succeeded.
                UpdateAktivita(!isOk, zprava.Notif_Id);
            }
        }
        #endregion

        #region Funkce

        /// <summary>
        /// Returns the certificates to report, keyed by employee number, with each list in
        /// ascending cis_osve order. The dictionary is empty when Specifikum1 gives no day counts.
        /// </summary>
        private Dictionary<decimal, List<Skoleni>> GetOsvedceni()
        {
            DateTime dnesniDatum = DateTime.Today;

            Dictionary<decimal, List<Skoleni>> KonciciOsvedceni = new Dictionary<decimal, List<Skoleni>>();
            Objects.NotifikaceInfo Info = Objects.GetNotifikaceSKodem(this.KodInfo);

            //
            // Mají se zpěrovat i dny mimo?
            //
            bool BrzyKvšemuMaSeNotifikovat = Info?.Specifikum5 != null && Info.Specifikum5.Trim() == "1";
            // When Specifikum5 is "1", a certificate is reported only on days that lie exactly one
            // of the configured counts before its end. When Specifikum6 is "1", employees with
            // absence entries for today are skipped.
            bool BrzyKonciZpocitatPouzeDnyVPraci = Info?.Specifikum6 != null && Info.Specifikum6.Trim() == "1";

            //
            // Načteme pole s počtem dní kdy se má notifikace poslat v předstihu. Tato pole jsou uložena v parametru Specifikum1
            //
            List<int> PredemNotifikacniDny = new List<int>();

            if (Info != null && !String.IsNullOrWhiteSpace(Info.Specifikum1))
            {
                string PredemNotifikacniDnyValue = Info.Specifikum1?.Trim();
                try
                {
                    // Specifikum1 holds comma-separated day counts such as "30,14,7".
                    // Convert.ToInt32 accepts spaces around a number, but any other non-numeric
                    // item throws; the error is then logged and the list stays empty.
                    PredemNotifikacniDny = PredemNotifikacniDnyValue.Split(',').Select((n => Convert.ToInt32(n))).ToList();
                }
                catch (Exception ex)
                {
                    ASAudit.Write(this.Kod, ex);
                }
            }

            // Without any day counts, no certificate is loaded.
            if (PredemNotifikacniDny.Count == 0)
            {
                AsServerException ex = new AsServerException("Není zadán parametr, kolik dnů předem odesílat.");
                return KonciciOsvedceni;
            }

            //
            // Připravíme sql pro načtení osvědčení
            //
            string sqlQuery = "SELECT " +
                                     "s.os_cislo, " +
                                     "s.cis_osve, " +
                                     "c.text_osve, " +
                                     "MAX(s.plati_do), " +
                                     "z.titul, " +
                                     "z.jmeno, " +
                                     "z.prijmeni, " +
                                     "z.titul_za " +
                              "FROM pracovnici z, " +
                                   "sko_sezn s, " +
                                   "sko_cisl c " +
                              "WHERE " +
                              "s.plati_do IS NOT NULL AND " +
                              "s.cis_osve = c.cislo AND " +
                              "s.os_cislo = z.os_cislo AND " +
                              "(z.datum_vystupu IS NULL OR " +
                              "z.datum_vystupu >= " + SqlPrikaz.ValueToString(dnesniDatum) +
                              ")" +
                              " AND " +
                              "s.c_listiny IS NULL " +
                              "GROUP BY " +
                                   "s.os_cislo, " +
                                   "s.cis_osve, " +
                                   "c.text_osve, " +
                                   "z.jmeno, " +
                                   "z.prijmeni, " +
                                   "z.titul, " +
                                   "z.titul_za " +
                              "ORDER BY s.os_cislo ASC, s.cis_osve ASC";


            // The query keeps the latest plati_do per employee and certificate, only for rows
            // without c_listiny and for employees who have not left before today. The aggregate
            // has no column name, so it is read by position 3.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlQuery))
            {
                while (dr.Read())
                {
                    /*
                    * Datum konce platnosti osvědčení
                    */
                    DateTime Plati_do = GetNullOrData.GetDateTime(dr, 3, DateTime.MaxValue);

                    // A missing employee number becomes -1.
                    decimal Os_Cislo = GetNullOrData.GetDecimal(dr, "os_cislo", decimal.MinusOne);

                    //
                    // Přeskočíme pokud zaměstanecn aní žádnou pracovní plánou
                    //
                    if (BrzyKonciZpocitatPouzeDnyVPraci && Dny_Mimo.Get(Os_Cislo, dnesniDatum, dnesniDatum) > 0)
                    {
                        continue;
                    }


                    //
                    // Počty dní předem se kontrolují jen u osvědčení, jejichž platnost ještě neskončila
                    //
                    if (Plati_do >= dnesniDatum)
                    {
                        //
                        // Mají se posílat přesně dne kdy končí platnost školení
                        //
                        if (BrzyKvšemuMaSeNotifikovat)
                        {
                            // Example with counts 30,14,7 on 1 March: an end date of 15 March
                            // matches 14 and is kept, while 16 March matches none and is skipped.
                            bool odpoved = false;

                            //
                            //Zjistíme zda je nějaký z předtím zadaných dní zákonný nebo ne
                            //
                            foreach (int numnerOfDays in PredemNotifikacniDny)
                            {
                                //
                                // Pokud se některý den v paramatru shoduje s dnem kdy předtím zadaný den chci notifikaci poslat tak vše povolíme
                                //
                                if (dnesniDatum.AddDays(numnerOfDays) == Plati_do)
                                {
                                    odpoved = true;
                                }
                            }

                            if (!odpoved)
                            {
                                continue;
                            }
                        }
                        //
                        // Pokud nemá být notifikace odesílána chytře a musí vždy vyskočit max. dne notifikace, která je zadám v parametru 
                        // 'Specifikum1'tak musíme zjistit, zda má být poslána a nebo nemá
                        //
                        else
                        {
                            // In this mode only the largest count matters. With 30,14,7 on 1
                            // March, every end date up to 31 March is reported daily and 1 April
                            // is skipped.
                            int nejvyssiHodnota = PredemNotifikacniDny.Max();
                            if (dnesniDatum.AddDays(nejvyssiHodnota) < Plati_do)
                            {
                                continue;
                            }
                        }
                    }

                    // Records arrive here either already expired, which skips both day checks so
                    // they are reported on every run, or after passing the day check.
                    Skoleni skoleni = new Skoleni();
                    skoleni.os_cislo = Os_Cislo;
                    skoleni.cis_osve = GetNullOrData.GetString(dr, "cis_osve");
                    skoleni.text_osve = GetNullOrData.GetString(dr, "text_osve");
                    skoleni.plati_do = Plati_do;
                    skoleni.titul = GetNullOrData.GetString(dr, "titul");
                    skoleni.jmeno = GetNullOrData.GetString(dr, "jmeno");
                    skoleni.prijmeni = GetNullOrData.GetString(dr, "prijmeni");
                    skoleni.titul_za = GetNullOrData.GetString(dr, "titul_za");

                    // Records of one employee are collected into a single list in query order.
                    if (KonciciOsvedceni.ContainsKey(skoleni.os_cislo))
                    {
                        KonciciOsvedceni[skoleni.os_cislo].Add(skoleni);
                    }
                    else
                    {
                        KonciciOsvedceni.Add(skoleni.os_cislo, new List<Skoleni>() { skoleni });
                    }
                }
            }

            return KonciciOsvedceni;
        }

        /// <summary>
        /// Maps each supervisor from Maker.SeznamOsCiselMistruAJehoPrimychPodrizenych to an HTML
        /// text listing the certificates of their direct subordinates. Supervisors with no reported
        /// subordinate get no entry, and an employee under several supervisors appears in each of
        /// their lists.
        /// </summary>
        private Dictionary<decimal, string> VypisyOsvedceniProPrimeNadrizene(Dictionary<decimal, List<Skoleni>> aKonciciOsvedceni)
        {
            Dictionary<decimal, string> Informace = new Dictionary<decimal, string>();

            Dictionary<decimal, List<decimal>> Struktura = Maker.SeznamOsCiselMistruAJehoPrimychPodrizenych(Kod);

            foreach (KeyValuePair<decimal, List<decimal>> zaznam in Struktura)
            {
                StringBuilder buffer = new StringBuilder();

                decimal mistrUrovenAdresat = zaznam.Key;

                foreach (decimal zamestnanec in zaznam.Value)
                {
                    if (aKonciciOsvedceni.ContainsKey(zamestnanec))
                    {
                        List<Skoleni> skoleni = aKonciciOsvedceni[zamestnanec];

                        if (skoleni == null || skoleni.Count == 0)
                        {
                            continue;
                        }

                        // The name is taken from the first record, since all records in one list
                        // come from the same employee row.
                        string titulySjmenem = (skoleni[0].titul + " " + skoleni[0].jmeno + " " + skoleni[0].prijmeni + " " + skoleni[0].titul_za)?.Trim();

                        string jmenoZamestnance = $"<table><tr><td><strong><u>Os. číslo: {zamestnanec} - {titulySjmenem}</u><strong></td></tr>";

                        buffer = buffer.Append(jmenoZamestnance);


                        foreach (Skoleni ZaznamOSkoleni in skoleni)
                        {
                            // Each certificate adds a row with its number and text, then a row
                            // with its end date and an empty spacer row.
                            String osvedceni = $"<tr><td>Vzdělávací aktivita: <b>" + ZaznamOSkoleni.cis_osve + " - " + ZaznamOSkoleni.text_osve + "</b></td></tr>";

                            buffer = buffer.Append(osvedceni);

                            //Přidáme dky do kdy dané vydělávací aktivtion platí
                            string konecPlatnosti = $"<tr><td><i>Končí platnost: " + ZaznamOSkoleni.plati_do.ToShortDateString() + "</i></td></tr>" + "<tr><td></td></tr>";
                            buffer = buffer.Append(konecPlatnosti);
                        }

                        string koncStranky = "</table>";
                        // Each employee's table is followed by a horizontal rule that separates
                        // the blocks.
                        buffer = buffer.Append(koncStranky).Append("<br/><hr><br/>");
                    }
                }

                if (buffer.Length > 0)
                {
                    Informace.Add(mistrUrovenAdresat, buffer.ToString());
                }
            }

            return Informace;
        }


        /// <summary>
        /// Notifikace byla již zaznamenána do DB - test na při opakovaném spuštání
        /// </summary>
        /// <param name="ir">evidovaná hláška</param>
        public override void Kontrola(ref int ir)
        {
            // Runs the base check first. When zpravy already holds rows for this Id it returns, so
            // repeated runs insert no more messages. Otherwise it inserts one e-mail for each
            // non-empty address in zpr_notif_adr, valid all day from 000000 to 235959.
            base.Kontrola(ref ir);
            try
            {
                decimal vystupDecimal = 0; //žádny význam pouze při False - nevyužívaný parametr v tomto kontextu

                if (SqlPrikaz.ExecuteScalarInt32($"SELECT count(id) FROM zpravy WHERE notif_id = {Id.ToString()}", 0) > 0)
                    return;

                using (IDataReader dr = SqlPrikaz.ExecuteReader($"SELECT adresa FROM zpr_notif_adr WHERE not_id = {Id.ToString()}"))
                {
                    while (dr.Read())
                    {
                        String email = GetNullOrData.GetString(dr, "adresa", "");
                        String ir1 = null;

                        if (!string.IsNullOrEmpty(email))
                        {

                            Zpravy.Insert((decimal)Id,
                                Zprava.TypZpravy.eMail,
                                email,
                                vystupDecimal, //nevyužívaný parametr => default 0
                                Predmet,
                                Telo,
                                Datum_od,
                                Datum_do,
                                "000000",
                                "235959",
                                Priorita,
                                Grupa,
                                (short)10,
                                "UTF8",
                                null,
                                null,
                                null,
                                null,
                                ref ir1);

                            // Save runs after each successful insert, with ir1 reset first.
                            if (String.IsNullOrEmpty(ir1))
                            {
                                ir1 = null;
                                Save(ref ir1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ASAudit.Write(Kod, ex);
                // The exception is rethrown after logging, so the catch in Prepare logs it too and
                // moves on to the next supervisor.
                throw ex;
            }
        }

        /// <summary>
        /// Writes "1" or "0" into zpr_notif.aktivni for the given notification. It returns false
        /// for a null id or a failed update, and true otherwise.
        /// </summary>
        public bool UpdateAktivita(bool isAktivni, int? aNotifId)
        {
            if (aNotifId == null)
                return false;

            try
            {
                //zapisuji do db, proto se nemůže zapisovat hned bool
                //nastavuji string na lepším místě
                string aktivita = "";

                if (isAktivni)
                    aktivita = "1";
                else
                    aktivita = "0";

                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni = " + aktivita +" WHERE id = " + aNotifId);
                return true;
            }
            catch (Exception ex)
            {
                ASAudit.Write(Kod, ex);
                return false;

            }

        }



        #endregion



    }
}
