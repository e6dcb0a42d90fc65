/*
 * Imports daily attendance hours from the WebServiceRON client into chr_podklad, one employment at
 * a time. Before any import, Process saves the notification and inserts a linked message record;
 * if either reports an error, an ASException is thrown. Each prac_pom row from the reader gets its
 * own request, a replace of its chr_podklad rows, and up to two approval updates. A failure inside
 * one row is only audited, and the loop moves on to the next row. A failure outside the loop
 * closes the message with a shortened error and emails each address listed in Specifikum01.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AlriDor.Extensions;

namespace ASServer.Tasks
{
    /// <summary>
    /// Denní import s RON
     /// </summary>
    class N115_ImportDochazkyDenni_RON : Notification
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public N115_ImportDochazkyDenni_RON() : base()
        {
        }

        /// <summary>
        /// Kód typu notifikace
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N115ImportDochazkyRON;

        /// <summary>
        /// Název typu notifikace
        /// </summary>
        public override string NazevTypu => "Denní import docházkových dat z RON";

        /// <summary>
        /// Provedení přípravných akcií
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Zpracování notifikace
        /// </summary>
        public override void Process()
        {
            // The cached entry is dropped first so that the AktObdobi read on the next line is not
            // served from the cache. nastupniAO then bounds both the employment query and the
            // import start date.
            AlriDor.Data.CacheInfo.RemoveItemFromCache(nameof(AlriDor.Globals.AktObdobi));
            var nastupniAO = AlriDor.Globals.AktObdobi;

            // chyba is passed by ref to Save and to Insert. An empty string after each call means
            // success; anything else aborts before the message record is used.
            string chyba = string.Empty;
            this.Save(ref chyba);
            if (string.IsNullOrEmpty(chyba))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", this.Id));
            else
                throw new ASException(this, chyba);

            // The returned id is what GetZprava loads below. From here on, every outcome is
            // reported through that message by ASZpravy.Verificate.
            int zpravaId = AlriDor.Zpravy.Zpravy.Insert(
                this.Id,                //id_or_notify
                AlriDor.Zpravy.Zprava.TypZpravy.Info,     //kod
                "-1",                   //kod_or_db
                0m,                     //cislo_info
                Predmet,                //predmet
                null,                   //text
                Datum_od,               //datum_od
                Datum_do,               //datum_do
                Cas_od?.ToString("HHmmss"),          //cas_od
                Cas_do?.ToString("HHmmss"),          //cas_do
                Priorita,               //priorita
                Grupa,                  //grupa
                (short)1,               //user
                "UTF8",                 //csv_kodovani
                null,                   //csv_oddelovac
                null,                   //csv_kodovani_output
                null,                   //csv_oddelovac_output
                null,                   //database_count_max
                ref chyba);             //vyst_chyba

            if (string.IsNullOrEmpty(chyba))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpravaId));
            else
                throw new ASException(this, chyba);

            var zprava = ASZpravy.GetZprava(zpravaId);
            // By the error texts below, Specifikum02 is the endpoint, 03 the user, 04 the password
            // and 06 the approval level. Specifikum01 is a comma-separated list of error
            // recipients, and 05 is a comma-separated ignore list.
            var strNotifList = this.DataInfo.TaskParameters.Specifikum01;
            string strEndpoint = this.DataInfo.TaskParameters.Specifikum02;
            string strAccname = this.DataInfo.TaskParameters.Specifikum03;
            string strAccPswd = this.DataInfo.TaskParameters.Specifikum04;
            string strIgnoreListOfBH = this.DataInfo.TaskParameters.Specifikum05;
            string strApprovalLevel = this.DataInfo.TaskParameters.Specifikum06;
            string strClockType = this.DataInfo.TaskParameters.Specifikum07;
            string strReportType = this.DataInfo.TaskParameters.Specifikum08;

            // The password parameter is replaced by the result of CodePassword before the
            // emptiness check, so the check below tests the converted value.
            strAccPswd = AlriDor.HashAndCrypto.CodePassword(strAccPswd);

            try
            {
                // These checks throw plain exceptions to the outer catch, which sends the error
                // mails. They run after the message record exists, so a missing parameter still
                // leaves a message closed with an error.
                if(string.IsNullOrEmpty(strEndpoint))
                     throw new Exception("Parametr 'Endpoint' není vyplněn.");

                if(string.IsNullOrEmpty(strAccname))
                    throw new Exception("Parametr 'Uživatel' není vyplněn.");

                if(string.IsNullOrEmpty(strAccPswd))
                    throw new Exception("Parametr 'Heslo' není vyplněn.");

                if (string.IsNullOrEmpty(strApprovalLevel))
                    throw new Exception("Parametr 'Číslo úrovně schválení docházky' není vyplněn.");

                short apprLevel;
                // TryParse accepts only values in the short range. For example, "2" gives 2, while
                // "2a" or "40000" raises the error.
                if (!short.TryParse(strApprovalLevel, out apprLevel))
                    throw new Exception("Parametr 'Číslo úrovně schválení docházky' není číslo.");

                ASAudit.Write(this, String.Format("Zpracování dat. zpravy.id={0}.", zprava.Id));
                // A blank parameter yields an empty array. Split does not trim, so "A, B" gives
                // "A" and " B".
                string[] ignoreBH = new string[0];
                if (!String.IsNullOrEmpty(strIgnoreListOfBH))
                {
                    ignoreBH = strIgnoreListOfBH.Split(',');
                }

                // Selects employments that started by today, end on or after nastupniAO or have no
                // end date, and have druh_pom other than 0.
                using (var reader = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom " +
                                                                           "FROM prac_pom " + 
                                                                           "WHERE datum_nastupu <= " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Today) + 
                                                                           " AND (datum_ukonc >= " + AlriDor.Data.SqlPrikaz.ValueToString(nastupniAO) + " OR datum_ukonc IS NULL)" +
                                                                           " AND druh_pom <> 0"))
                {
                    while (reader.Read())
                    {

                        // The per-row try means one failing employment does not stop the others.
                        // Statements already executed for that row, such as the DELETE below, are
                        // not undone by this catch.
                        try
                        {

                            // A null os_cislo becomes 0 and a null cislo_pom becomes -1. Those
                            // defaults then flow into the lookups below.
                            decimal osCislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                            short cisloPOM = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom", -1);

                            // Only approved rows count here. If the latest approved day is the
                            // 10th, the import starts on the 11th; with no approved row, it starts
                            // at nastupniAO. Already approved days are therefore never
                            // re-imported.
                            var lastDate = AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM chr_podklad" +
                                    $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPOM}" +
                                    $" AND schvaleni IS NOT NULL");

                            DateTime from = lastDate == null ? nastupniAO : lastDate.Value.AddDays(1);
                            DateTime to = DateTime.Today;

                            // The same contract number identifies the employment both in the daily
                            // request and in both approval-date queries below.
                            string contractNumber = AlriDor.Prenosy.RON.WebServiceRON.GetContractNumber(osCislo, cisloPOM);

                            ASAudit.Write(this, $"Vytvořeni requestu 'getDailyResults'. Rozmezí datumů {from:dd.MM.yyyy}-{to:dd.MM.yyyy}.");
                            var wsr = new AlriDor.Prenosy.RON.WebServiceRON(strEndpoint, strAccname, strAccPswd);
                            string strRequest = wsr.GetDailyRequestXML(from, to, contractNumber, null, strClockType, strReportType, ignoreBH, 0);

                            ASAudit.Write(this, "Volání webové služby RON.");
                            string strResponse = wsr.GetRONResponse("getDailyResults", strRequest);

                            ASAudit.Write(this, "Zpracování dat z RON.");

                            // LoadXml throws on a response that is not well-formed XML. That lands
                            // in the per-row catch before anything is deleted.
                            XmlDocument document = new XmlDocument();
                            document.LoadXml(strResponse);

                            XmlNamespaceManager xmlManager = new XmlNamespaceManager(document.NameTable);
                            xmlManager.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                            xmlManager.AddNamespace("ns", "urn:RON_Time_And_AttendanceIntf");

                            // Matches elements by their exact tag name anywhere in the document.
                            XmlNodeList nodes = document.GetElementsByTagName("TDailyResult");

                            string strSQL = string.Empty;
                            // Hours are summed per Day string, because the service can return
                            // several results for one day. For example, 4.0 and 3.5 for the same
                            // day store 7.5. Unparseable or empty Hours count as 0, and a missing
                            // Hours or Day child throws into the per-row catch.
                            var res = new Dictionary<string, decimal>();
                            
                            foreach (XmlNode node in nodes)
                            {
                                decimal? hoursHelper = AlriDor.Funkce.F_String.StrDecNum(node["Hours"].InnerText);
                                string day = node["Day"].InnerText;

                                if (res.ContainsKey(day))
                                {
                                    res[day] += hoursHelper.GetValueOrDefault();
                                }
                                else {
                                    res.Add(day, hoursHelper.GetValueOrDefault());
                                }
                            }

                            // Removes every row from the start date onward, including days absent
                            // from the response, so the inserted set fully replaces that range.
                            // Rows before the start date stay untouched.
                            int affected = AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM chr_podklad" +
                                    $" WHERE os_cislo = {osCislo}" +
                                    $" AND cislo_pom = {cisloPOM}" +
                                    $" AND datum >= {AlriDor.Data.SqlPrikaz.ValueToString(from)}");

                            foreach (var node in res)
                            {
                                // DateTime.Parse uses the current culture. A key it cannot parse
                                // throws after the DELETE has already run, leaving the remaining
                                // days of that range empty.
                                DateTime date = DateTime.Parse(node.Key);
                                decimal hours = node.Value;

                                // schvaleni is not set on insert, so the new rows are exactly the
                                // ones the approval UPDATEs below can mark.
                                strSQL = "INSERT INTO chr_podklad(os_cislo, cislo_pom, datum, hodiny) VALUES(@os_cislo, @cislo_pom, @datum, @hodiny)";

                                var par = new AlriDor.Data.ParametryPrikazu();
                                par.Add(new AlriDor.Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, osCislo));
                                par.Add(new AlriDor.Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, cisloPOM));
                                par.Add(new AlriDor.Data.VelmeZo("datum", System.Data.DbType.DateTime, date));
                                par.Add(new AlriDor.Data.VelmeZo("hodiny", System.Data.DbType.Decimal, hours));

                                affected = AlriDor.Data.SqlPrikaz.ExecuteNonQuery(strSQL, false, par);
                            }

                            ASAudit.Write(this, $"Přenos dat zaměstnance os. číslo {osCislo}, číslo pom. {cisloPOM} v rozmezí datumů {from:dd.MM.yyyy}-{to:dd.MM.yyyy} proběhl úspěšně.");

                            // GetApprovaLevelDate is asked about the nastupniAO month. Every
                            // unapproved row up to the returned date gets 'Level_n', e.g.
                            // 'Level_2' for level 2. Those marked rows move the start date of the
                            // next run forward.
                            var approvalDate = wsr.GetApprovaLevelDate(apprLevel, nastupniAO, contractNumber);
                            ASAudit.Write(this, $"Načtení datumu schválení prostřednictvím 'getAttendanceApprovalStates' pro datum: {nastupniAO.ToString("dd.MM.yyyy")}. Vrácena hodnota: {approvalDate?.ToString("dd.MM.yyyy") ?? "NULL"}.");
                            if (approvalDate != null)
                            {
                                affected = AlriDor.Data.SqlPrikaz.ExecuteNonQuery($"UPDATE chr_podklad SET schvaleni = 'Level_{apprLevel}'" +
                                        $" WHERE schvaleni IS NULL" +
                                        $" AND os_cislo = {osCislo}" +
                                        $" AND cislo_pom = {cisloPOM}" +
                                        $" AND datum <= {AlriDor.Data.SqlPrikaz.ValueToString(approvalDate)}");

                                ASAudit.Write(this, $"Počet nastavených 'schválení' pro datum <= {approvalDate.Value.ToString("dd.MM.yyyy")}: {affected}.");
                            }

                            // When today lies in a later month than nastupniAO, approval for the
                            // current month is queried as well. Both months can then be marked in
                            // one run.
                            if (nastupniAO < to.PrvniDen())
                            {
                                approvalDate = wsr.GetApprovaLevelDate(apprLevel, to.PrvniDen(), contractNumber);
                                ASAudit.Write(this, $"Načtení datumu schválení prostřednictvím 'getAttendanceApprovalStates' pro datum: {to.PrvniDen().ToString("dd.MM.yyyy")}. Vrácena hodnota: {approvalDate?.ToString("dd.MM.yyyy") ?? "NULL"}.");

                                if (approvalDate != null)
                                {
                                    affected = AlriDor.Data.SqlPrikaz.ExecuteNonQuery($"UPDATE chr_podklad SET schvaleni = 'Level_{apprLevel}'" +
                                            $" WHERE schvaleni IS NULL" +
                                            $" AND os_cislo = {osCislo}" +
                                            $" AND cislo_pom = {cisloPOM}" +
                                            $" AND datum <= {AlriDor.Data.SqlPrikaz.ValueToString(approvalDate)}");

                                    ASAudit.Write(this, $"Počet nastavených 'schválení' pro datum <= {approvalDate.Value.ToString("dd.MM.yyyy")}: {affected}.");
                                }
                            }
                        }
                        catch(Exception exc)
                        {
                            // Only the message is audited; the loop continues with the next
                            // employment.
                            ASAudit.Write(this, "Zpracování záznamu skončilo chybou: " + exc.Message);
                        }

                    }

                    // Set after the loop even when some rows failed, since per-row failures are
                    // visible only in the audit log.
                    zprava.Info = "Přenos docházkových dat v proběhl úspěšně.";
                }

                // Called without an error text, so the message is closed as successful.
                ASZpravy.Verificate(this.Kod, zprava);
                ASAudit.Write(this, zprava.Info ?? "");
            }
            catch (Exception exc)
            {
                // Messages longer than 250 characters are cut to their first 230 plus a suffix
                // pointing to the log. For example, a 300-character message becomes 230 characters
                // plus " ... Více v logu.".
                chyba = exc.Message;

                if (!string.IsNullOrEmpty(chyba) && chyba.Length > 250)
                    chyba = chyba.Substring(0, Math.Min(230, chyba.Length)) + " ... Více v logu.";

                ASZpravy.Verificate(this.Kod, zprava, chyba);

                ASAudit.Write(this, exc);
                // Each recipient is mailed separately, so one failed send is audited and does not
                // stop the rest. A blank list sends no mail.
                string[] notifList = new string[0];

                if(!string.IsNullOrEmpty(strNotifList))
                {
                    notifList = strNotifList?.Split(',');
                }
                
                foreach(var strList in notifList)
                {
                    try
                    {
                        string nazev = this.Nazev + " - Došlo k CHYBÁM!";
                        string message = exc.Message ?? "";

                        var email = new ASMailMessage(DataInfo.EmailOdesilatele, strList, nazev, message);
                        email.Send();
                    }
                    catch (Exception exc2)
                    {
                        ASAudit.Write(this, "Chyba při odesílání e-mailu příjemci '" + strList + "'. " + exc2.Message + ".", true);
                    }
                }
            }
        }
    }
}
