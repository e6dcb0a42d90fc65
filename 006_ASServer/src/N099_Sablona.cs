/*
 * Builds e-mail notifications from a stored template identified by a numeric code. The constructor
 * loads the template. VytvoreniSablony can narrow the template data by a reference date, then
 * renders HTML through a Razor class obtained inside a switched AppDomain. It then sends either
 * one body per employee (detail) or one shared body to a recipient list (report). _ZpracujSablonu
 * writes each body once as an info blob, inserts a zpr_notif row, and inserts one zpravy row per
 * recipient that points to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.AS.ASClasses;
using RazorTo;
using AlriDor.AS.Svc;
using AlriDor.Zpravy;
using AlriDor.Data;

namespace ASServer
{
    /// <summary>
    /// One instance serves one template code; the loaded template and the lazily created
    /// NotifInfoData are both keyed by that code.
    /// </summary>
    public class N099_Sablona
    {
        /// <summary>
        /// Chosen from KSAS_Template.IsReport: Sestava renders one report for a recipient list,
        /// Detail renders bodies grouped by employee personal number.
        /// </summary>
        private enum TypSablony
        {
            Sestava,
            Detail
        }

        private TypSablony _typSablony;
        private NotifInfoData _dataInfo;
        /// <summary>
        /// Created from _kod on first read and then cached. The detail branch uses it to resolve
        /// each employee's address; the report branch uses the template's own DataInfo instead.
        /// </summary>
        public NotifInfoData DataInfo
        {
            get
            {
                if (_dataInfo == null)
                {
                    _dataInfo = new NotifInfoData(_kod);
                }
                return _dataInfo;
            }
        }
        private Template _template;
        private int _kod;

        /// <summary>
        /// The template is loaded here, so every later call works on the template state read at
        /// construction time.
        /// </summary>
        public N099_Sablona(int aKod)
        {
            _kod = aKod;
            _template = new Template();
            _template.Load(_kod);
        }

        public void VytvoreniSablony()
        {
            ASAudit.Write(_kod, $"Vytvoření notifikací ze šablony kod={_kod}.");

            // ts is the template's own setting object, so assigning ts.Data below changes the data
            // the renderer receives.
            KSAS_Template ts = _template.TemplateSetting;

            //filtorvání sablon pokud byla nastavena
            if (_template.TemplateSetting.ReferenceDateIndex != null)
            {
                // Specifikum01 holds the comma-separated day offsets and Specifikum02 the
                // exact-match flag. Both are trimmed and may be null; null or empty offsets leave
                // the data unfiltered.
                string dnyPredem = _template.DataInfo.TaskParameters.Specifikum01?.Trim();
                string poudeDaneDny = _template.DataInfo.TaskParameters.Specifikum02?.Trim();

                ts.Data = FilteringByReferenceDate(ts.Data, _template.TemplateSetting.ReferenceDateIndex.Value, dnyPredem, poudeDaneDny);
            }

            _typSablony = ts.IsReport ? TypSablony.Sestava : TypSablony.Detail;

            Objects re = new Objects();
            // BeginSwitchDomain may hand back no Razor instance, in which case one is created.
            // Otherwise the returned instance is reconfigured with the service's connection
            // string, provider and send encoding. The returned domain is passed to EndSwitchDomain
            // after both branches; the catch blocks keep a rendering failure from skipping that
            // call.
            System.AppDomain domain = re.BeginSwitchDomain(out var razorClass3);

            if (razorClass3 == null)
            {
                razorClass3 = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
            }
            else
            {
                razorClass3.connectString = AsWinService.g_connection_string;
                razorClass3.providerName = AsWinService.g_provider_name;
                razorClass3.encoding = Objects.sendEncoding;
            }

            if (_typSablony == TypSablony.Detail)//notifikace detaily
            {
                Dictionary<decimal, List<string>> radky = new Dictionary<decimal, List<string>>();
                try
                {
                    // GetHtmlDetail returns a dictionary from personal number to a list of HTML
                    // bodies; each non-empty body becomes its own notification addressed only to
                    // that employee.
                    radky = razorClass3.GetHtmlDetail(ts, false);

                    foreach (var item in radky)
                    {
                        decimal pOsCislo = item.Key;
                        string adresa = GetEmail(pOsCislo, DataInfo);

                        // IsEmailAdres receives the address by ref. An employee whose address
                        // fails the check is written to the audit and skipped, while the remaining
                        // employees are still processed.
                        if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref adresa))
                        {
                            ASAudit.Write(_kod, $"E-mail do práce u zaměstnance s os. č. {pOsCislo} nemá spávný tvar.", true);
                            continue;
                        }
                        foreach (string teloEmailu in item.Value)
                        {
                            if (!string.IsNullOrEmpty(teloEmailu))
                            {
                                // The fixed arguments 0,0,0 and 23,59,59 become the time strings
                                // '000000' and '235959' in _ZpracujSablonu.
                                _ZpracujSablonu(teloEmailu, "", ts.Code, ts.Name, DateTime.Now, 0, 0, 0, 23, 59, 59, new List<string>() { adresa }, ts.AttachmentList);
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    // A failure anywhere in the loop ends processing of the remaining employees.
                    // The message is stored through SaveErr and passed to ASException, and the
                    // catch does not rethrow, so EndSwitchDomain still runs.
                    SaveErr(ts, e2.Message);
                    new ASException(_kod, e2);
                }
            }

            if (_typSablony == TypSablony.Sestava)//notifikace sestava
            {
                try
                {
                    string telo = string.Empty;
                    // A report renders a single body; an empty result creates no notification at
                    // all.
                    telo = razorClass3.GetHtmlReport(ts);

                    if (!string.IsNullOrEmpty(telo))
                    {
                        // Recipients come from the template's direct address list plus addresses
                        // looked up for its personal numbers.
                        List<string> prijemci = _GetPrijemciEmail(ts, _template.DataInfo);
                        _ZpracujSablonu(telo, "", ts.Code, ts.Name, DateTime.Now, 0, 0, 0, 23, 59, 59, prijemci, ts.AttachmentList);
                    }
                }
                catch (Exception e2)
                {
                    SaveErr(ts, e2.Message);
                    new ASException(_kod, e2);
                }
            }

            re.EndSwitchDomain(domain);
        }

        /// <summary>
        /// Na základě referenčního data a nastaveného počtu dnů před historkou se vytvoří filtr pro souvislou datovou sadu, která se vrací
        /// </summary>
        /// <param name="aData">Vstupní datová sada</param>
        /// <param name="aReferenceDateIndex">Index datového pole typu Date, podle kterého se provede filtrování DataROw</param>
        /// <param name="aDnyPredem">Řetězec s celými čísly oddělený čárkou, který určuje o kolre dní před aktuálním datem se má datová sada filtrovat</param>
        /// <param name="aPouzeDaneDny">Jestli jsou upřesmoovány dny = 1 = Musí přesně odpovídat; 0 = Maximum dní (dny před)</param>
        /// <returns></returns>
        public static DataTable FilteringByReferenceDate(DataTable aData, int aReferenceDateIndex, string aDnyPredem, string aPouzeDaneDny, DateTime? aDateFrom = null)
        {
            // result starts as the same instance as aData. When nothing matches, Clear therefore
            // empties the caller's table itself; when rows match, CopyToDataTable returns a new
            // table.
            DataTable result = aData;

            List<int> dnyPredemList = new List<int>();

            if (!string.IsNullOrEmpty(aDnyPredem))
            {
                try
                {
                    // If any item fails to convert, the list stays empty and the exception goes to
                    // AsServerException without being rethrown.
                    dnyPredemList = aDnyPredem.Split(',').Select(n => Convert.ToInt32(n)).ToList();
                }
                catch (Exception ee)
                {
                    new AsServerException(ee);
                }

                // Example: with offsets "3,7" and flag "1", rows dated exactly today+3 or today+7
                // are kept. With any other flag, rows dated on or before today+7 are kept, using
                // the largest offset. Offsets are added to today, so positive values point to
                // future dates.
                bool pouzeConcIntervalDnu = aPouzeDaneDny != null && aPouzeDaneDny == "1"; // 1 = Musí přesně odpovídat; 0 = Maximum dní (dny před)
                DateTime dt = DateTime.Today;
                string filterString = string.Empty;
                string referenceDateColumn = aData.Columns[aReferenceDateIndex].ColumnName;

                if (pouzeConcIntervalDnu)
                {
                    // With an empty offset list in this mode the filter string stays empty and the
                    // data is returned as it came in.
                    foreach (int days in dnyPredemList)
                    {
                        if (filterString.Count() > 0)
                        {
                            filterString += " OR ";
                        }

                        filterString += $"{referenceDateColumn} = {SqlPrikaz.ValueToString(dt.AddDays(days))}";
                    }
                }
                else
                {
                    // Max needs at least one parsed offset; with an empty list it throws.
                    int maxDays = dnyPredemList.Max();

                    filterString = $"{referenceDateColumn} <= {SqlPrikaz.ValueToString(dt.AddDays(maxDays))}";
                }

                if(aDateFrom != null)
                {
                    // The optional lower bound is appended to the expression with AND, formatted
                    // by SqlPrikaz.ValueToString like the other dates.
                    filterString += $" AND {referenceDateColumn} >= {SqlPrikaz.ValueToString((DateTime)aDateFrom)}";
                }

                if (!string.IsNullOrEmpty(filterString))
                {
                    // DataTable.Select evaluates the expression in memory against the column whose
                    // name was taken from aReferenceDateIndex.
                    DataRow[] dr = aData.Select(filterString);

                    if (dr.Count() > 0)
                    {
                        result = dr.CopyToDataTable();
                    }
                    else
                    {
                        result.Clear();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Records an informational message. A notification row is inserted for today's 00:00:00 to
        /// 23:59:59 window. If its id is positive, an e-mail Zprava with body aInfo is inserted,
        /// loaded and passed to ASZpravy.Verificate together with whatever messageErr collected.
        /// Exceptions are only written to the audit.
        /// </summary>
        private void SaveInfo(KSAS_Template aTemplate, string aInfo)
        {
            try
            {
                string messageErr = string.Empty;
                DateTime n = DateTime.Today;
                DateTime now = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0);
                DateTime now2 = new DateTime(n.Year, n.Month, n.Day, 23, 59, 59);
                // now.ToString("HHmmss") gives "000000" and now2 gives "235959" for the time
                // columns.
                int newData = Notifikace.Insert((short)aTemplate.Code, aTemplate.Name, 0, DateTime.Now, 0, 0, 0, (string)null, 0, aTemplate.Name, (string)null, now, now2, now.ToString("HHmmss"), now2.ToString("HHmmss"), 0, 0, 0, 0, ref messageErr);

                if (newData > 0)
                {
                    Zprava zprava = ASZpravy.GetZprava(ASZpravy.Insert(newData, Zprava.TypZpravy.Email, null, null, null, now, now2, now, now2, 0, null, null, aInfo, (short)1, ref messageErr));
                    ASZpravy.Verificate(aTemplate.Code, zprava, messageErr);
                }
            }
            catch (Exception e)
            {
                ASAudit.Write(aTemplate.Code, e);
            }
        }
        /// <summary>
        /// Same record shape as SaveInfo but with an empty body. aErrorMessage is passed by ref
        /// into both Insert calls, so whatever they write into it is what Verificate receives.
        /// </summary>
        private void SaveErr(KSAS_Template aTemplate, string aErrorMessage)
        {
            try
            {
                string telo3 = string.Empty;
                DateTime n = DateTime.Today;
                DateTime aDatumOd = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0);
                DateTime aDatumDo = new DateTime(n.Year, n.Month, n.Day, 23, 59, 59);
                int newData = Notifikace.Insert((short)aTemplate.Code, aTemplate.Name, 0, DateTime.Now, 0, 0, 0, (string)null, 0, aTemplate.Name, (string)null, aDatumOd, aDatumDo, aDatumOd.ToString("HHmmss"), aDatumDo.ToString("HHmmss"), 0, 0, 0, 0, ref aErrorMessage);

                if (newData > 0)
                {
                    Zprava zprava = ASZpravy.GetZprava(ASZpravy.Insert(newData, Zprava.TypZpravy.Email, null, null, null, aDatumOd, aDatumDo, aDatumOd, aDatumDo, 0, null, null, telo3, (short)1, ref aErrorMessage));
                    ASZpravy.Verificate(aTemplate.Code, zprava, aErrorMessage);
                }
            }
            catch (Exception e)
            {
                ASAudit.Write(aTemplate.Code, e);
            }
        }
        /// <summary>
        /// Returns the first telefony value whose upper-cased type starts with 'E-MAIL DO PRÁCE',
        /// trimmed; a missing or blank value gives null. The personal number is placed directly
        /// into the SQL text.
        /// </summary>
        private string _GetEmailDoPrace(decimal aOsCislo)
        {
            string pamCti = $"SELECT tel_cislo FROM telefony WHERE os_cislo = {aOsCislo}" +
                $" AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'";
            string emailZamestnance = null;
            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(pamCti))
            {
                if (dataReader.Read())
                {
                    emailZamestnance = GetNullOrData.GetString(dataReader, "tel_cislo");
                }
            }

            if (!string.IsNullOrWhiteSpace(emailZamestnance))
            {
                return emailZamestnance.Trim();
            }
            return null;
        }

        private string GetEmail(decimal aOsCislo, NotifInfoData aNotifInfoData)
        {
            // TypEmailuPrijemce is split on commas into an ordered list of e-mail types; a null
            // setting passes a null list to Pracovnik.GetEmailDlePriorityTypu.
            List<string> emailTypes = aNotifInfoData.TypEmailuPrijemce?.Split(',').ToList();

            return AlriDor.Funkce.Pracovnik.GetEmailDlePriorityTypu(aOsCislo, emailTypes);
        }

        private List<string> _GetPrijemciEmail(KSAS_Template aTemplateData, NotifInfoData aNotiInfoData)
        {
            List<string> prijemci = new List<string>();

            if (!string.IsNullOrEmpty(aTemplateData.RecipientsEmails))
            {
                prijemci = (from x in aTemplateData.RecipientsEmails.Split(new char[] { ',', ';' }) select x).ToList();
            }

            if (!string.IsNullOrEmpty(aTemplateData.RecipientsPersonalNumbers))
            {
                List<string> osCislaString = (from x in aTemplateData.RecipientsPersonalNumbers.Split(new char[] { ',', ';' }) select x).ToList();
                foreach (string item in osCislaString)
                {
                    decimal osCislo;
                    if (decimal.TryParse(item, out osCislo))
                    {
                        string email = GetEmail(osCislo, aNotiInfoData);

                        if (!string.IsNullOrEmpty(email) && !prijemci.Contains(email))
                        {
                            prijemci.Add(email);
                        }
                    }
                }
            }

            return prijemci;
        }

        /// <summary>
        /// Writes the body once to an info blob (type 52, "txt", the send encoding's code page). It
        /// then inserts one zpr_notif row and, for each recipient, a zpravy row referencing that
        /// notification id and the same blob. The validity window runs from now to now plus two
        /// hours. Time strings are built from the hour, minute and second arguments with two digits
        /// each, so 23,59,59 gives '235959'.
        /// </summary>
        private void _ZpracujSablonu(string teloEmailu, string tSablona, int tIdNotif, string tPopis, DateTime now, int odHod, int odMin, int odSec, int doHod, int doMin, int doSec, List<string> prijemciList, List<KSAS_Template.Attachment> aAttachments)
        {
            int zpr_notif_id = -1;
            int? idBlob;
            idBlob = null;
            // idBlob starts null and is passed by ref; its value after the call is what both
            // inserts write into telo.
            SqlPrikaz.SaveTextToInfoBlob(ref idBlob, zpr_notif_id, null, (short)52, DateTime.Now, DateTime.MaxValue, teloEmailu, false,
                Objects.sendEncoding.CodePage, (short)1, "txt");

            ParametryPrikazu parametryNotif = new ParametryPrikazu
            {
                new VelmeZo("nazev", DbType.String, tPopis),
                new VelmeZo("predmet", DbType.String, tPopis)
            };
            // "VALUES ({0}, " is not an interpolated string, so {0} survives for InsertWithSerial,
            // which is given the table and key column. Its return value num becomes notif_id of
            // every message. Name and subject are sent as parameters.
            int num = SqlPrikaz.InsertWithSerial("INSERT INTO zpr_notif (id, typ_podminky, perioda, perioda_typ, svatky, sql_prikaz_typ, typ, nazev, spustit, datum_od, datum_do, cas_od, cas_do, predmet, storno, telo, aktivni, os_cislo)  " +
                "VALUES ({0}, " +
                $"0, 0, 0, 0, 0, {tIdNotif}, @nazev, '{AlriDor.Funkce.F_DateTime.DateTimeToString17(now)}', " +
                $"{SqlPrikaz.ValueToString(now)}, {SqlPrikaz.ValueToString(now.AddHours(2.0))}, " +
                $"'{odHod:D2}{odMin:D2}{odSec:D2}', " +
                $"'{doHod:D2}{doMin:D2}{doSec:D2}', " +
                $"@predmet, 0, {idBlob}, 1, -1)", "zpr_notif", "id", false, parametryNotif);
            ASAudit.Write(tIdNotif, $"Vytvoření notifikace. zpr_notif.id={num}.");
            foreach (string prijemce in prijemciList)
            {
                ParametryPrikazu parametryZpravy = new ParametryPrikazu
                {
                    new VelmeZo("adresa", DbType.String, prijemce),
                    new VelmeZo("predmet", DbType.String, tPopis)
                };
                // Each message row starts with stav 1, pokus 5, the send encoding's WebName in
                // kodovani, and the recipient address bound as a parameter.
                int num2 = SqlPrikaz.InsertWithSerial("INSERT INTO zpravy (id, notif_id, typ, odesilatel, adresa, predmet, telo, datum_od, datum_do, cas_od, cas_do, stav, pokus, storno, vlozeno, crypto, kodovani)  " +
                    "VALUES({0}," +
                    $"{num}, 1, 0, @adresa, @predmet, " +
                    $"{idBlob}, {SqlPrikaz.ValueToString(now)}, {SqlPrikaz.ValueToString(now.AddHours(2.0))}, " +
                    $"'{odHod:D2}{odMin:D2}{odSec:D2}', " +
                    $"'{doHod:D2}{doMin:D2}{doSec:D2}', " +
                    $"1, 5, 0, " +
                    $"'{AlriDor.Funkce.F_DateTime.DateTimeToString17(now)}', " +
                    $"0, " +
                    $"'{Objects.sendEncoding.WebName}')", "zpravy", "id", false, parametryZpravy);
                ASAudit.Write(tIdNotif, $"Vytvoření zprávy. zpravy.id={num2}.");

                // Attachments are decoded and inserted per message, so each recipient's message
                // gets its own copy. Entries with empty Data are skipped, and malformed base64
                // throws FormatException out to the caller.
                if (aAttachments != null)
                {
                    foreach (var file in aAttachments)
                    {
                        int? tId2 = null;
                        if (!string.IsNullOrEmpty(file.Data))
                        {
                            byte[] bytes = Convert.FromBase64String(file.Data);
                            AlriDor.Zpravy.Zpravy.InsertPriloha(num2, bytes, file.FileName, out tId2);
                            ASAudit.Write(tIdNotif, $"Vložení přílohy ke zprávě. zpravy.id={num2}, id_blob={tId2}.");
                        }
                    }
                }
            }
        }
    }
}
