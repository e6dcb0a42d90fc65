/*
 * Imports monthly attendance results from the WebServiceRON client for the month of nastupniAO and
 * writes them through the BelvaRia API into ZpracovanaDochazka. The notification save and message
 * insert run first, exactly as in the daily import. If dch_sumace already holds rows for that
 * date, the month is reported as done and nothing is requested. Otherwise, one request covers the
 * contract numbers of all employments active in the month. Data is written only when the response
 * holds as many distinct contract numbers as were requested; otherwise the missing ones are
 * audited. Errors close the message with a shortened text and are mailed to the Specifikum01
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Xml;
using AlriDor.Extensions;

namespace ASServer.Tasks
{
    /// <summary>
    /// Měsíční import s RON
    /// </summary>
    class N116_ImportDochazkyMesicni_RON : Notification
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public N116_ImportDochazkyMesicni_RON() : base()
        {
        }

        /// <summary>
        /// Kód typu notifikace
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N116ImportDochazkyRON;

        /// <summary>
        /// Název typu notifikace
        /// </summary>
        public override string NazevTypu => "Měsíční import docházkových dat z RON";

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
            // Dropping the cache entry makes the following AktObdobi read fetch it anew, which
            // fixes the month this run imports.
            AlriDor.Data.CacheInfo.RemoveItemFromCache(nameof(AlriDor.Globals.AktObdobi));
            var nastupniAO = AlriDor.Globals.AktObdobi;

            string chyba = string.Empty;
            this.Save(ref chyba);
            if (string.IsNullOrEmpty(chyba))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", this.Id));
            else
                throw new ASException(this, chyba);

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

            // Same parameter layout as the daily import, plus Specifikum09.
            var strNotifList = DataInfo.TaskParameters.Specifikum01;
            string strEndpoint = DataInfo.TaskParameters.Specifikum02;
            string strAccname = DataInfo.TaskParameters.Specifikum03;
            string strAccPswd = DataInfo.TaskParameters.Specifikum04;
            string strIgnoreListOfBH = DataInfo.TaskParameters.Specifikum05;
            string strApprovalLevel = DataInfo.TaskParameters.Specifikum06;
            string strClockType = DataInfo.TaskParameters.Specifikum07;
            string strReportType = DataInfo.TaskParameters.Specifikum08;
            string strEmailText = DataInfo.TaskParameters.Specifikum09;

            // Converted before the emptiness check below, so that check tests the result of
            // CodePassword.
            strAccPswd = AlriDor.HashAndCrypto.CodePassword(strAccPswd);

            var zprava = ASZpravy.GetZprava(zpravaId);
            try
            {
                // Any dch_sumace row dated nastupniAO counts as a finished import. This check
                // precedes the parameter checks, so an already imported month reports success even
                // with blank parameters. chyba is still empty when passed to Verificate here.
                int count = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM dch_sumace WHERE datum = " + AlriDor.Data.SqlPrikaz.ValueToString(nastupniAO), 0);

                if (count > 0)
                {
                    zprava.Info = $"Měsíční výsledky zpracování docházky za období {nastupniAO.ToString("dd.MM.yyyy")} již byly úspěšně přeneseny.";
                    ASZpravy.Verificate(this.Kod, zprava, chyba);
                    return;
                }
                if (string.IsNullOrEmpty(strEndpoint))
                    throw new Exception("Parametr 'Endpoint' není vyplněn.");

                if (string.IsNullOrEmpty(strAccname))
                    throw new Exception("Parametr 'Uživatel' není vyplněn.");

                if (string.IsNullOrEmpty(strAccPswd))
                    throw new Exception("Parametr 'Heslo' není vyplněn.");

                if (string.IsNullOrEmpty(strApprovalLevel))
                    throw new Exception("Parametr 'Číslo úrovně schválení docházky' není vyplněn.");

                short apprLevel;
                // Only values in the short range parse. The level is then sent with the monthly
                // request.
                if (!short.TryParse(strApprovalLevel, out apprLevel))
                    throw new Exception("Parametr 'Číslo úrovně schválení docházky' není číslo.");

                ASAudit.Write(this, String.Format("Zpracování dat. zpravy.id={0}.", zprava.Id));
                string[] ignoreBH = new string[0];
                if (!String.IsNullOrEmpty(strIgnoreListOfBH))
                {
                    // Split on commas without trimming; a blank parameter keeps the empty array.
                    ignoreBH = strIgnoreListOfBH.Split(',');
                }

                // Unlike the daily query, the start-date bound is the last day of the nastupniAO
                // month, so an employment counts if it overlaps that month at all.
                string querty = "SELECT os_cislo, cislo_pom " +
                                $"FROM prac_pom " +
                                $"WHERE datum_nastupu <= {AlriDor.Data.SqlPrikaz.ValueToString(nastupniAO.PosledniDen())} " +
                                $"AND (datum_ukonc >= {AlriDor.Data.SqlPrikaz.ValueToString(nastupniAO)} OR datum_ukonc IS NULL) " +
                                $"AND druh_pom <> 0";

                // Collects contract numbers, not employee numbers. Their count is the expected
                // size of the response.
                List<string> lstOscPom = new List<string>();
                using (var reader = AlriDor.Data.SqlPrikaz.ExecuteReader(querty))
                {
                    while (reader.Read())
                    {
                        decimal osCislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                        short cisloPOM = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom", -1);

                        string contractNumber = AlriDor.Prenosy.RON.WebServiceRON.GetContractNumber(osCislo, cisloPOM);

                        lstOscPom.Add(contractNumber);
                    }
                }
                // Both bounds are nastupniAO, so the request covers that single month.
                DateTime from = nastupniAO;
                DateTime to = nastupniAO;

                ASAudit.Write(this, $"Vytvořeni requestu 'getMonthlyResults'. Rozmezí datumů {from:dd.MM.yyyy} - {to:dd.MM.yyyy}.");
                var wsr = new AlriDor.Prenosy.RON.WebServiceRON(strEndpoint, strAccname, strAccPswd);
                string strRequest = wsr.GetMonthlyRequestXML(from, to, null, lstOscPom.ToArray(), strClockType, strReportType, ignoreBH, apprLevel);

                ASAudit.Write(this, "Volání webové služby RON.");
                string sResponse = wsr.GetRONResponse("getMonthlyResults", strRequest);

                ASAudit.Write(this, "Zpracování dat z RON.");

                XmlDocument document = new XmlDocument();
                document.LoadXml(sResponse);

                XmlNamespaceManager xmlManager = new XmlNamespaceManager(document.NameTable);
                xmlManager.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                xmlManager.AddNamespace("ns", "urn:RON_Time_And_AttendanceIntf");

                var nodes = document.GetElementsByTagName("TMonthlyResult");

                // A result node without Contract_Number throws into the outer catch. Duplicates
                // are removed because one contract can return several result types.
                var cnRON = nodes.Cast<XmlNode>().Select(node => node["Contract_Number"].InnerText).Distinct().ToList();

                // Only counts are compared, not membership. For example, 40 requested and 38
                // returned goes to the else branch and writes nothing.
                if (cnRON.Count == lstOscPom.Count)
                {
                    string json = string.Empty;

                    foreach (XmlNode node in nodes)
                    {
                        string employeeID = node["Employee_ID"].InnerText;
                        string contractNumber = node["Contract_Number"].InnerText;
                        string contractStartDate = node["Contract_StartDate"].InnerText;
                        string month = node["Month"].InnerText;
                        string resultTypeCode = node["ResultTypeCode"].InnerText;

                        // The result code is passed through ConvertCode before it is stored as
                        // Typ.
                        resultTypeCode = AlriDor.Prenosy.RON.WebServiceRON.ConvertCode(resultTypeCode);
                        string resultTypeDescription = node["ResultTypeDescription"].InnerText;
                        string hours = node["Hours"].InnerText;

                        // Hours are rounded with format "F2" and days with "F1" before they go
                        // into the JSON.
                        hours = AlriDor.Prenosy.RON.WebServiceRON.RoundDecimal(hours, "F2");
                        string days = node["Days"].InnerText;
                        days = AlriDor.Prenosy.RON.WebServiceRON.RoundDecimal(days, "F1");

                        string calendarDays = node["CalendarDays"].InnerText;

                        string remark = node["Remark"]?.InnerText;

                        // Maps the contract number back to os_cislo and cislo_pom for the stored
                        // record.
                        var oscPom = AlriDor.Prenosy.RON.WebServiceRON.GetOscPomer(contractNumber);

                        // Os_cislo is formatted with "F0", so 1234.00 is written as "1234". Pomer
                        // carries Month, Vykaz the days and Sazba the hours.
                        var result = new { Os_cislo = oscPom.Os_cislo.ToString("F0"), Cislo_pom = oscPom.Cislo_pom, Typ = resultTypeCode, Pomer = month, Vykaz = days, Sazba = hours };

                        string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(result);

                        // Objects are joined with commas here and wrapped in brackets below,
                        // giving a JSON array such as [{...},{...}].
                        if (!string.IsNullOrEmpty(json)) json += ",";

                        json += strJson;
                    }

                    // With no result nodes nothing is deleted or written. zprava.Info then stays
                    // unset by this code.
                    if (json.Length > 0)
                    {
                        var data = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.PriveNor);

                        // Built with single quotes, which are then replaced by double quotes,
                        // giving a JSON filter on Datum equal to the month date in yyyy-MM-dd
                        // form.
                        string filter = ("[{ 'Item': 'Datum', 'Operator': '=', 'Value': '" + from.ToString("yyyy-MM-dd") + "' }]").Replace("'", "\"");
                        ASAudit.Write(this, $"Smazání dat z 'dch_sumace'. {filter}.");

                        // The delete runs before the insert. If InsertData throws, the outer catch
                        // reports the error while that date's data is already removed.
                        data.DeleteData("ZpracovanaDochazka", filter);

                        json = $"[{json}]";
                        ASAudit.Write(this, "Zápis dat do 'dch_sumace'.");

                        data.InsertData("ZpracovanaDochazka", json);

                        zprava.Info = $"Přenos docházkových dat pro období {from.ToString("dd.MM.yyyy")} proběhl úspěšně.";
                    }
                }
                else
                {
                    // Reports that not every employee is approved at the requested level. No data
                    // for the month is changed.
                    zprava.Info = $"Pro období {from.ToString("dd.MM.yyyy")} {$"nebyli schválení všichni zaměstnanci na úrovni {apprLevel}."}";

                    if (cnRON.Count == 0)
                        cnRON.Add("-");

                    // The contract numbers requested but absent from the response are written to
                    // the audit log.
                    var chybejici = lstOscPom.FindAll(x => !cnRON.Contains(x));

                    ASAudit.Write(this, "Seznam neschválených ContractNumbers: " + string.Join(",", chybejici) + ".");
                }

                ASZpravy.Verificate(this.Kod, zprava);
                ASAudit.Write(this, zprava.Info ?? "");
            }
            catch (Exception exc)
            {
                // Messages over 250 characters are cut to 230 characters plus a suffix pointing to
                // the log.
                chyba = exc.Message;

                if (!string.IsNullOrEmpty(chyba) && chyba.Length > 250)
                    chyba = chyba.Substring(0, Math.Min(230, chyba.Length)) + " ... Více v logu.";

                ASZpravy.Verificate(this.Kod, zprava, chyba);

                // Each recipient is mailed separately, and a failed send is audited without
                // stopping the others. A blank list sends nothing.
                string[] notifList = new string[0];

                if (!string.IsNullOrEmpty(strNotifList))
                {
                    notifList = strNotifList?.Split(',');
                }

                foreach (var strList in notifList)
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
