/*
 * Pulls chip-card records from a remote JSON endpoint and reconciles them into the prukazy table.
 * Process validates five task parameters, sends one authenticated GET, derives each record's type,
 * key, chip code and contract number, and hands it to UpdateCard, which deletes, updates or
 * inserts the prukazy row found by the card's label. After the loop, Process deletes rows matched
 * by a clause built from the received labels. The computed KS fields are set on the deserialized
 * PersonalIdMedium objects in place, so they must be filled before UpdateCard reads them. Any
 * exception ends the run and is recorded through SaveErr and the event log.
 */
using AlriDor.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;

namespace ASServer.Tasks
{
    /// <summary>
    ///   Notification type implementation.<br />
    /// </summary>
    internal class N120_ImportCipovychKaret_RON : Notification
    {
        #region Init (constructors)

        /// <summary>
        ///   Constructor.
        /// </summary>
        public N120_ImportCipovychKaret_RON()
        {
        }

        #endregion Init (constructors)

        #region Public properties

        /// <summary>
        /// Fixed code that ties this implementation to its notification type.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N120ImportCipovychKaretRON; }
        }

        /// <summary>
        /// Pojmenování konkrétního typu, např. "Úvodní inicializace zešedivování kódů", "Kontrola změny jména pracovníka" atd.
        /// </summary>
        public override string NazevTypu
        {
            // Display name of this notification type, returned as a constant.
            get { return "Import čipových karet z RON"; }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Does nothing; all reading, validation and database work happens in Process.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Runs the whole import in one pass. Later cards see the database changes made for earlier
        /// ones, and nothing is rolled back if a later step throws.
        /// </summary>
        public override void Process()
        {
            // The "AktObdobi" cache entry is removed before the current period is read. UpdateCard
            // compares dates against AlriDor.Globals.AktObdobi, so it gets a value read after this
            // removal.
            AlriDor.Data.CacheInfo.RemoveItemFromCache("AktObdobi");
            DateTime dtToday = AlriDor.Globals.AktObdobi;

            string sErr = string.Empty;

            ASAudit.Write(this, $"Načtení čipových karet z RON.", false);

            // Specifikum02 to 06 carry base URL, endpoint, token, the type value that marks login
            // cards, and which key field identifies the card.
            string paramBaseURL = DataInfo.TaskParameters.Specifikum02;
            string paramEndpoint = DataInfo.TaskParameters.Specifikum03;
            string paramToken = DataInfo.TaskParameters.Specifikum04;
            string paramType = DataInfo.TaskParameters.Specifikum05;
            string paramIdentificationKeyIdField = DataInfo.TaskParameters.Specifikum06;

            // The token passes through CodePassword first, and the result is what is checked for
            // emptiness and sent as the bearer value. The raw parameter itself is never checked.
            string encryptedToken = AlriDor.HashAndCrypto.CodePassword(paramToken, 64);

            try
            {
                //kontrola povinných parametrů
                if (string.IsNullOrEmpty(paramBaseURL))
                {
                    throw new Exception($"Parametr 'Base URL' není vyplněno.");
                }
                if (string.IsNullOrEmpty(paramEndpoint))
                {
                    throw new Exception($"Parametr 'Endpoint' není vyplněn.");
                }
                if (string.IsNullOrEmpty(encryptedToken))
                {
                    throw new Exception($"Parametr 'Token' není vyplněn.");
                }
                if (string.IsNullOrEmpty(paramType))
                {
                    throw new Exception($"Parametr 'Type' není vyplněn.");
                }
                if (string.IsNullOrEmpty(paramIdentificationKeyIdField))
                {
                    throw new Exception($"Parametr 'Identifikace čísla karty' není vyplněn.");
                }
                // Only these two exact, case-sensitive values are accepted. Because of this check,
                // the keyId/keyId2 branch in the loop always assigns KSkeyId.
                if (paramIdentificationKeyIdField != "keyId" && paramIdentificationKeyIdField != "keyId2")
                {
                    throw new Exception($"Neznámá hodnota parametru 'Identifikace čísla karty': '{paramIdentificationKeyIdField}'. Očekávané hodnoty jsou 'keyId' nebo 'keyId2'.");
                }

                //vytvoření HTTP requestu
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The query collection stays empty, so the URL always ends in a bare "?". Slashes
                // are trimmed on both sides of the join, so "base/" plus "/cards" gives
                // "base/cards?" with exactly one separator.
                NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);

                //header s autentizačním tokenem.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", encryptedToken);

                //vytvoření url
                string url = $"{paramBaseURL.TrimEnd('/')}/{paramEndpoint.TrimStart('/')}?{queryString}";

                //request na url
                HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                // Only a 2xx status reaches the reconciliation. Any other status throws below, so
                // no rows are changed or deleted on a failed call.
                if (response.IsSuccessStatusCode)
                {
                    //načtení dat z odpovědi
                    PersonalIdMediumResponse obj = JsonConvert.DeserializeObject<PersonalIdMediumResponse>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    // Count is taken from the JSON body as sent, not from the length of Data. The
                    // emptiness test below relies on that field.
                    ASAudit.Write(this, $"Počet načtených záznamů čipových karet z RON: {obj.Count}.", false);

                    // Returning here also skips the deletion pass, so an empty response leaves
                    // every existing ADS row untouched.
                    if (obj.Count == 0)
                    {
                        //načten prázdný list - nevkládám nic do KS
                        return;
                    }

                    //seznam Label načtených z RON
                    List<string> listADSLabels = obj.Data.Where(x => !string.IsNullOrEmpty(x.Label)).Select(x => x.Label).Distinct().ToList();

                    //procházení jednotlivých čipových karet z odpovědi
                    ASAudit.Write(this, $"Zpracování jednotlivých čipových karet z RON.", false);
                    // Labels for the deletion pass were collected before this loop from every
                    // record with a non-empty Label, including records that are skipped below for
                    // an empty EmployeeId.
                    foreach (var card in obj.Data)
                    {
                        // A non-empty EmployeeId is required before GetCisloPomeru, where it is
                        // the search string of string.Replace, which throws on an empty search
                        // string.
                        if (string.IsNullOrEmpty(card.EmployeeId))
                        {
                            ASAudit.Write(this, "Varování: Nalezen záznam s prázdným 'EmployeeId'. Tento záznam nebude vložen do KS.", false);
                            continue;
                        }
                        else if (string.IsNullOrEmpty(card.Label))
                        {
                            ASAudit.Write(this, "Varování: Nalezen záznam s prázdným 'Label'. Tento záznam nebude vložen do KS.", false);
                            continue;
                        }
                        else
                        {
                            ASAudit.Write(this, $"Zpracování karty: {card.Label}.", false);
                        }                        

                        //nastavení KSkeyId
                        if (paramIdentificationKeyIdField == "keyId")
                        {
                            card.KSkeyId = card.KeyId;
                        }
                        else if (paramIdentificationKeyIdField == "keyId2")
                        {
                            card.KSkeyId = card.KeyId2;
                        }

                        // The match uses the Type exactly as received, before it is overwritten.
                        // Both results start with "ADS", so the LIKE 'ADS%' filters used in the
                        // queries always find rows this task writes.
                        if (card.Type == paramType)
                        {
                            ASAudit.Write(this, $"Nalezen záznam s Type '{card.Type}', nastaveno 'ADSlogin'.", false);

                            card.Type = "ADSlogin";
                            card.KSsystemPouziti = 1;
                            // The chip code is a 20-character-length MD5-based hash of the chosen
                            // key field. Only login cards get a chip code and system_pouziti 1;
                            // other cards get nulls in both.
                            card.KSchipCode = AlriDor.HashAndCrypto.GetHash(card.KSkeyId, AlriDor.HashAndCrypto.HashType.MD5, 20);
                        }
                        else
                        {
                            ASAudit.Write(this, $"Nalezen záznam s Type '{(string.IsNullOrEmpty(card.Type) ? "null" : card.Type)}', nastaveno 'ADS'.", false);

                            card.Type = "ADS";
                            card.KSsystemPouziti = null;
                            card.KSchipCode = null;
                        }

                        //výpočet KScisloPomeru
                        card.KScisloPomeru = GetCisloPomeru(card.EmployeeId, card.ContractNumber);

                        //pokusím se aktualizovat záznam karty v KS, pokud neexistuje pak nový vložím.
                        UpdateCard(card);
                    }

                    //smazání záznamů karet v KS, které neodpovídají načteným kartám z RON
                    using (IDataReader readerCards = SqlPrikaz.ExecuteReader($"SELECT id, cis_prukazu FROM prukazy WHERE naz_prukazu LIKE 'ADS%' AND {SqlPrikaz.GetINclause("cis_prukazu", listADSLabels.ToList<object>(), false)}"))
                    {
                        // Each matched row is deleted separately by its id, and each deletion gets
                        // its own audit line naming the label and id.
                        while (readerCards.Read())
                        {
                            int data_id = GetNullOrData.GetInt32(readerCards, "id", 0);
                            string cis_prukazu = GetNullOrData.GetString(readerCards, "cis_prukazu", string.Empty);
                            string commandText = $@"DELETE FROM prukazy WHERE id = @id";
                            // This flag is passed together with the plain DELETE text; the same
                            // pattern appears in every ExecuteNonQuery call in this file.
                            bool isStoredProc = true;
                            ParametryPrikazu parameters = new ParametryPrikazu();
                            parameters.Add(new VelmeZo("id", data_id, DbType.Int32));
                            SqlPrikaz.ExecuteNonQuery(commandText, isStoredProc, parameters);

                            ASAudit.Write(this, $"Z KS byla smazána karta, která neexistuje v RON. Label '{cis_prukazu}', prukazy.id '{data_id}'.", false);
                        }
                    }

                    ASAudit.Write(this, $"Načtení čipových karet z RON bylo ukončeno.", false);
                }
                else
                {
                    //response bez úspěchu
                    sErr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The response body becomes part of the message, so whatever the server
                    // returned in the body ends up in the stored error text.
                    throw new Exception($"Chyba při načítání dat z RON. StatusCode: {response.StatusCode}. Detail chyby: {sErr}");
                }
            }
            catch (Exception ex)
            {
                // SaveErr stores the message and the event log gets the full exception. Parameter
                // validation errors, HTTP failures and database errors all end up here.
                SaveErr(ex.Message, false); //zápis do tabulky notifi
                ASAudit.WriteToEvenTog(ex, AlriDor.AS.ASClasses.Audit.AuditSourceType.Connector); //zápis do audit.log
            }
        }
        #endregion Public methods

        #region Pomocné metody

        /// <summary>
        /// Strips every occurrence of the employee id from the contract number and parses what
        /// remains. EmployeeId "1234" with ContractNumber "12342" leaves "2", giving 2. "1212" with
        /// "12" leaves "", and text that does not parse, such as "A1", also gives 0.
        /// </summary>
        private short GetCisloPomeru(string aEmployeeId, string aContractNumber)
        {
            string pomerCislo = aContractNumber.Replace(aEmployeeId, "");
            short cisloPomeru = 0;
            // A failed parse leaves 0 in the out value, so non-numeric or out-of-range remainders
            // map to contract 0 rather than throwing.
            short.TryParse(pomerCislo, out cisloPomeru);
            return cisloPomeru;
        }

        /// <summary>
        /// Reconciles one card with the ADS rows that share its label. If a row exists, the card is
        /// either deleted or has its changed columns updated. If no row exists, the card is
        /// inserted only when it and its employment are still valid on the current period date.
        /// </summary>
        private void UpdateCard(PersonalIdMedium aCard)
        {
            //načtu záznam s daným štítkem z KS
            string sqlPrukazy = "SELECT p.os_cislo, p.id_externi_vazby, p.poznamka, p.chip_code, p.dat_vydani, p.platnost_do, p.naz_prukazu, p.system_pouziti, p.portal, ppv.os_cislo AS ppv_osc, ppv.datum_ukonc AS ppv_duo FROM prukazy p LEFT OUTER JOIN prac_pom ppv ON p.os_cislo = ppv.os_cislo AND p.id_externi_vazby = ppv.cislo_pom WHERE p.cis_prukazu = @label AND p.naz_prukazu LIKE 'ADS%'";
            // The LEFT JOIN matches prac_pom on the employee and contract stored in the row, not
            // on the incoming values. A null ppv_osc therefore means the stored pairing has no
            // employment record.
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("label", aCard.Label, DbType.String)
            };
            using (IDataReader readerCard = SqlPrikaz.ExecuteReader(sqlPrukazy, parametry))
            {
                // Only the first row returned is read. If several ADS rows share the label, the
                // rest are not inspected here, but the UPDATE below changes them all.
                if (readerCard.Read())
                {
                    //záznam karty existuje v KS - UPDATE do KS
                    string currEmployeeId = GetNullOrData.GetDecimal(readerCard, "os_cislo")?.ToString(); ;
                    // Stored employee and contract are turned into strings so they can be compared
                    // with the incoming EmployeeId and with KScisloPomeru.ToString().
                    string currKScisloPomeru = GetNullOrData.GetInt32(readerCard, "id_externi_vazby")?.ToString();
                    string currSourceId = GetNullOrData.GetString(readerCard, "poznamka");
                    string currChipCode = GetNullOrData.GetString(readerCard, "chip_code");
                    DateTime? currAssignmentDate = GetNullOrData.GetDateTime(readerCard, "dat_vydani");
                    DateTime? currReturnDate = GetNullOrData.GetDateTime(readerCard, "platnost_do");
                    string currType = GetNullOrData.GetString(readerCard, "naz_prukazu");
                    short? currSystemPouziti = GetNullOrData.GetInt16(readerCard, "system_pouziti");
                    string currPortal = GetNullOrData.GetString(readerCard, "portal");
                    decimal? kscisloZam = GetNullOrData.GetDecimal(readerCard, "ppv_osc");
                    DateTime? ppvduo = GetNullOrData.GetDateTime(readerCard, "ppv_duo");

                    // Holds the audit text for a deletion first. It is then reset and reused to
                    // build the SET list for the UPDATE.
                    string labelsUPDATE = string.Empty;

                    //kontrola jestli byl změněn zaměstnanec (karta byla vložena na chybného zaměstnance, či byla přiřazena na jiný poměr)
                    bool bExists = false;


                    //záznam karty se z KS maže když:
                    //1. neexistuje daný zaměstnanec s daným poměrem
                    //2. zaměstnanec má ukončený pracovní poměr
                    //3. karta má prošlou platnost do
                    //4. karta má prošlé datum vyřazení
                    //5. karta je v RON zablokovaná
                    if (kscisloZam.HasValue && (currEmployeeId != aCard.EmployeeId || currKScisloPomeru != aCard.KScisloPomeru.ToString())) { } //karta přiřazena jinému zaměstnanci či poměru - jen UPDATE
                    else if (!kscisloZam.HasValue)
                    {
                        // The checks run in order and the first match wins. A reassigned card goes
                        // straight to UPDATE without any expiry or block check. Otherwise a
                        // missing employment, ended employment, past return date, past
                        // decommission date or a block, in that order, marks the row for deletion.
                        bExists = true;
                        labelsUPDATE = $"Z KS byla smazána karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}', protože zaměstnanec s EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS evidován.";
                    }
                    else if (ppvduo != null && ppvduo < AlriDor.Globals.AktObdobi.Date)
                    {
                        // Dates are compared with the period date, so a date equal to that day is
                        // still valid. With a period date of the 10th, an end date of the 10th
                        // keeps the card, while the 9th removes it.
                        bExists = true;
                        labelsUPDATE = $"Z KS byla smazána karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}', protože zaměstnanec s EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' má ukončený pracovní poměr k datu '{ppvduo?.ToString("yyyy-MM-dd")}'.";
                    }
                    else if (aCard.ReturnDate != null && aCard.ReturnDate < AlriDor.Globals.AktObdobi.Date)
                    {
                        bExists = true;
                        labelsUPDATE = $"Z KS byla smazána karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}', protože má platnost do '{aCard.ReturnDate?.ToString("yyyy-MM-dd")}'.";
                    }
                    else if (aCard.DecommissionDate != null && aCard.DecommissionDate < AlriDor.Globals.AktObdobi.Date)
                    {
                        bExists = true;
                        labelsUPDATE = $"Z KS byla smazána karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}', protože má datum vyřazení '{aCard.DecommissionDate?.ToString("yyyy-MM-dd")}'.";
                    }
                    else if (aCard.Blocked)
                    {
                        bExists = true;
                        labelsUPDATE = $"Z KS byla smazána karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}', protože je zablokovaná.";
                    }

                    //mazání řádku karty z KS
                    if (bExists) 
                    {
                        // The delete is limited to the incoming employee and contract as well as
                        // the label, so it removes only rows stored under those values.
                        string commandDelete = "DELETE FROM prukazy WHERE cis_prukazu = @label AND naz_prukazu LIKE 'ADS%' AND os_cislo = @os_cislo AND id_externi_vazby = @id_externi_vazby";
                        bool isStoredProcDelete = true;
                        ParametryPrikazu parametryDeleted = new ParametryPrikazu()
                        {
                            new VelmeZo("label", aCard.Label, DbType.String),
                            new VelmeZo("os_cislo", aCard.EmployeeId, DbType.Decimal),
                            new VelmeZo("id_externi_vazby", aCard.KScisloPomeru, DbType.Int32)
                        };
                        int iMaz = SqlPrikaz.ExecuteNonQuery(commandDelete, isStoredProcDelete, parametryDeleted);
                        // The audit line is written only when a row was actually removed. The
                        // method returns either way, so a marked card is never updated.
                        if (iMaz > 0)
                        {
                            ASAudit.Write(this, labelsUPDATE, false);
                        }

                        return;
                    }



                    //UPDATE změněných sloupců
                    labelsUPDATE = string.Empty;
                    // Each differing column adds its own assignment, so an unchanged row produces
                    // no UPDATE at all. If only the chip code differs, the statement becomes
                    // "UPDATE prukazy SET chip_code = @chip_code  WHERE ...".
                    if (currEmployeeId != aCard.EmployeeId)
                    {
                        labelsUPDATE += $"os_cislo = @os_cislo, ";
                    }
                    if (currKScisloPomeru != aCard.KScisloPomeru.ToString())
                    {
                        labelsUPDATE += $"id_externi_vazby = @id_externi_vazby, ";
                    }
                    // poznamka is compared with and written from KeyId, regardless of which key
                    // field was chosen for KSkeyId.
                    if (currSourceId != aCard.KeyId)
                    {
                        labelsUPDATE += "poznamka = @poznamka, ";
                    }
                    if (currChipCode != aCard.KSchipCode) 
                    {
                        labelsUPDATE += "chip_code = @chip_code, ";
                    }
                    if (currAssignmentDate != aCard.AssignmentDate)
                    {
                        labelsUPDATE += "dat_vydani = @dat_vydani, ";
                    }
                    if (currReturnDate != aCard.ReturnDate)
                    {
                        labelsUPDATE += "platnost_do = @platnost_do, ";
                    }
                    if (currType != aCard.Type)
                    {
                        labelsUPDATE += "naz_prukazu = @naz_prukazu, ";
                    }
                    if (currSystemPouziti != aCard.KSsystemPouziti)
                    {
                        labelsUPDATE += "system_pouziti = @system_pouziti, ";
                    }
                    // portal is forced to 'p' on every existing row, written as a literal rather
                    // than a parameter.
                    if (currPortal != "p")
                    {
                        labelsUPDATE += $"portal = 'p', ";
                    }
                    if (!string.IsNullOrEmpty(labelsUPDATE))
                    {
                        // Removes the trailing ", " left by the last appended assignment.
                        labelsUPDATE = labelsUPDATE.TrimEnd(',', ' ');
                        string commandText = @"UPDATE prukazy SET " + labelsUPDATE + "  WHERE cis_prukazu = @label AND naz_prukazu LIKE 'ADS%'";
                        bool isStoredProc = true;
                        // Every parameter is supplied whether or not its column appears in the SET
                        // list. "label" serves the WHERE clause, and "cis_prukazu" is never
                        // referenced in this statement.
                        ParametryPrikazu parameters1 = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", aCard.EmployeeId, DbType.Decimal),
                            new VelmeZo("id_externi_vazby", aCard.KScisloPomeru, DbType.Int32),
                            new VelmeZo("poznamka", aCard.KeyId, DbType.String),
                            new VelmeZo("dat_vydani", aCard.AssignmentDate, DbType.DateTime),
                            new VelmeZo("platnost_do", aCard.ReturnDate, DbType.DateTime),
                            new VelmeZo("naz_prukazu", aCard.Type, DbType.String),
                            new VelmeZo("cis_prukazu", aCard.Label, DbType.String),
                            new VelmeZo("label", aCard.Label, DbType.String),
                            new VelmeZo("system_pouziti", aCard.KSsystemPouziti, DbType.Int16),
                            new VelmeZo("chip_code", aCard.KSchipCode, DbType.String)

                        };

                        SqlPrikaz.ExecuteNonQuery(commandText, isStoredProc, parameters1);

                        ASAudit.Write(this, $"Aktualizace záznamu čipové karty v KS s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}'.", false);
                    }
                    else
                    {
                        ASAudit.Write(this, $"Záznam čipové karty s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' je již v KS aktuální. Není potřeba provádět UPDATE.", false);
                    }

                }
                else
                {
                    //záznam karty neexistuje v KS
                    if (aCard.ReturnDate != null && aCard.ReturnDate < AlriDor.Globals.AktObdobi.Date)
                    {
                        //nad rámec specifikace
                        ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS a má platnost do '{aCard.ReturnDate?.ToString("yyyy-MM-dd")}', proto nebude aktualizována v KS.", false);
                        // A card that is not stored yet and is already expired, decommissioned or
                        // blocked is only logged, mirroring the deletion rules for existing rows.
                        return;
                    }
                    else if (aCard.DecommissionDate != null && aCard.DecommissionDate < AlriDor.Globals.AktObdobi.Date)
                    {
                        //nad rámec specifikace
                        ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS a má datum vyřazení '{aCard.DecommissionDate?.ToString("yyyy-MM-dd")}', proto nebude vložena do KS.", false);
                        return;
                    }
                    else if (aCard.Blocked)
                    {
                        //nad rámec specifikace
                        ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS a je zablokovaná, proto nebude vložena do KS.", false);
                        return;
                    }

                    // The {0} in the id position is left for InsertWithSerial, which receives the
                    // table and key column names. vazba_osve is always 0 and portal is always 'p'.
                    string commandText1 = @"INSERT INTO prukazy (id, os_cislo, id_externi_vazby, poznamka, chip_code, cis_prukazu, dat_vydani, platnost_do, vazba_osve, naz_prukazu, system_pouziti, portal) VALUES ({0}, @os_cislo, @id_externi_vazby, @poznamka, @chip_code, @cis_prukazu, @dat_vydani, @platnost_do, 0, @naz_prukazu, @system_pouziti, 'p')";
                    ParametryPrikazu parameters2 = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", aCard.EmployeeId, DbType.Decimal),
                        new VelmeZo("id_externi_vazby", aCard.KScisloPomeru, DbType.Int32),
                        new VelmeZo("poznamka", aCard.KeyId, DbType.String),
                        new VelmeZo("chip_code", aCard.KSchipCode, DbType.String),
                        new VelmeZo("cis_prukazu", aCard.Label, DbType.String),
                        new VelmeZo("dat_vydani", aCard.AssignmentDate, DbType.DateTime),
                        new VelmeZo("platnost_do", aCard.ReturnDate, DbType.DateTime),
                        new VelmeZo("naz_prukazu", aCard.Type, DbType.String),
                        new VelmeZo("system_pouziti", aCard.KSsystemPouziti, DbType.Int16)
                    };

                    // EmployeeId is parsed with the invariant culture, so a value such as "1,5" or
                    // "abc" fails and the card is skipped as an unknown employee instead of being
                    // inserted.
                    if (!decimal.TryParse(aCard.EmployeeId, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal osCislo))
                    {
                        ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' nebude vložena do KS, protože zaměstnanec s EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS evidován.", false);
                        return;
                    }

                    // The parsed number and the short contract number are put straight into the
                    // SQL text. The invariant format keeps "." as the decimal separator.
                    string sqlDatumUkonc = $"SELECT datum_ukonc FROM prac_pom WHERE os_cislo = {osCislo.ToString(CultureInfo.InvariantCulture)} AND cislo_pom = {aCard.KScisloPomeru}";

                    //musím si nejprv načíst datum ukončení z dané tabulky
                    using (IDataReader readerDatumUkonc = SqlPrikaz.ExecuteReader(sqlDatumUkonc))
                    {
                        // No prac_pom row for this employee and contract means the card is not
                        // inserted.
                        if (readerDatumUkonc.Read())
                        {
                            DateTime? datum_ukonc = GetNullOrData.GetDateTime(readerDatumUkonc, "datum_ukonc");
                            //kontrola jestli má zaměstnanec ukončený pracovní poměr k aktuálnímu datu, pak kartu nevkládám do KS
                            if (datum_ukonc != null && datum_ukonc < AlriDor.Globals.AktObdobi.Date)
                            {
                                ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' nebude vložena do KS, protože zaměstnanec má ukončený pracovní poměr k datu '{datum_ukonc?.ToString("yyyy-MM-dd")}'.", false);
                                return;
                            }
                        }
                        else
                        {
                            ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' nebude vložena do KS, protože zaměstnanec s EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' není v KS evidován.", false);
                            return;
                        }
                    }

                    // The same query is run again as a scalar, and the result goes through the
                    // same end-date rule as the reader above.
                    DateTime? dtDatoVyst = SqlPrikaz.ExecuteScalarDateTime(sqlDatumUkonc);
                    if (dtDatoVyst != null && dtDatoVyst < AlriDor.Globals.AktObdobi.Date)
                    {
                        ASAudit.Write(this, $"Karta s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}' nebude vložena do KS, protože zaměstnanec má ukončený pracovní poměr k datu '{dtDatoVyst?.ToString("yyyy-MM-dd")}'.", false);
                        return;
                    }

                    //logika INSERTu
                    int iIns = SqlPrikaz.InsertWithSerial(commandText1, "prukazy", "id", ref parameters2);
                    // The audit line is written only when InsertWithSerial returns a positive
                    // result.
                    if (iIns > 0)
                    {
                        ASAudit.Write(this, $"Vložení záznamu čipové karty do KS s Label '{aCard.Label}' pro EmployeeId '{aCard.EmployeeId}' a ContractNumber '{aCard.ContractNumber}'.", false);
                    }
                }
            }
        }

        #endregion Pomocné metody
        #region Private helper objects

        /// <summary>
        /// Shape of one JSON record. Newtonsoft matches property names case-insensitively by
        /// default, so a field such as "keyId" fills KeyId. The KS-prefixed members are not taken
        /// from the response; Process fills them before calling UpdateCard.
        /// </summary>
        public class PersonalIdMedium
        {
            //universal
            public string EmployeeId { get; set; }
            /// <summary>
            /// Compared with EmployeeId in GetCisloPomeru to get the contract number.
            /// </summary>
            public string ContractNumber { get; set; }
            /// <summary>
            /// Stored in poznamka, and copied to KSkeyId when the task parameter selects "keyId".
            /// </summary>
            public string KeyId { get; set; }
            public DateTime? AssignmentDate { get; set; }
            public DateTime? ReturnDate { get; set; }

            /// <summary>
            /// Copied to KSkeyId when the task parameter selects "keyId2".
            /// </summary>
            public string KeyId2 { get; set; }
            /// <summary>
            /// Overwritten in Process with "ADSlogin" or "ADS" before the card is written to
            /// naz_prukazu.
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// Written to cis_prukazu and used as the lookup key for the card's row.
            /// </summary>
            public string Label { get; set; }
            /// <summary>
            /// A blocked card is deleted when already stored and is not inserted when new.
            /// </summary>
            public bool Blocked { get; set; }
            public DateTime? DecommissionDate { get; set; }

            //dopočítáno
            public short? KSsystemPouziti { get; set; }
            /// <summary>
            /// Non-nullable, so a contract that cannot be parsed is stored as 0.
            /// </summary>
            public short KScisloPomeru { get; set; }
            /// <summary>
            /// Hash of KSkeyId for login-type cards, null otherwise. Written to chip_code.
            /// </summary>
            public string KSchipCode { get; set; }
            /// <summary>
            /// Copy of KeyId or KeyId2 depending on the task parameter; it is the input to the
            /// chip-code hash.
            /// </summary>
            public string KSkeyId { get; set; }
        }

        /// <summary>
        /// Top-level JSON body. Count and Data come from the response separately, and Process
        /// relies on Count to detect an empty result.
        /// </summary>
        public class PersonalIdMediumResponse
        {
            public List<PersonalIdMedium> Data { get; set; }
            public int Count { get; set; }
        }

        #endregion Private helper objects
    }
}
