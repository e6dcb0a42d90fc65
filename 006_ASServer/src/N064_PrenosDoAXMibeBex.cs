/*
 * Runs a data transfer to AX as a notification. Process saves the notification and inserts a
 * PRENOS message for it. It then checks the config file and log directory from the task
 * parameters, builds TransferParameters and calls SendData on WelneTix_AX_Data. On success the
 * response time and message are stored on that message through Verificate. Any exception is stored
 * there instead, and its text is mailed to each helpdesk address from Specifikum10.
 */
using System;
using AlriDor.Data;
using AlriDor.Prenosy;
using AlriDor.Prenosy.Axapta.WelneTix;
using AlriDor.Zpravy;
using System.IO;
using AlriDor.AS.ASClasses;

namespace ASServer
{
    class N064_PrenosDoAXMibeBex : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N064PrenosDoAxAlvoNor; }
        }

        public override string NazevTypu
        {
            get { return "Přenos do AX"; }
        }

        /// <summary>
        /// Left empty, so every step of the transfer runs inside Process.
        /// </summary>
        public override void Prepare()
        {
        }

        public override void Process()
        {
            string error = string.Empty;
            AlriDor.Zpravy.Zprava zprava = null;
            // Starts empty, so when Specifikum10 is empty the mail loop in the catch block runs
            // zero times.
            string[] emailsToHelpdesk = new string[0];
            string userName = DataInfo.TaskParameters.Specifikum02;
            string password = DataInfo.TaskParameters.Specifikum03;
            string pathConfigFile = DataInfo.TaskParameters.Specifikum04;
            string pathLogFile = DataInfo.TaskParameters.Specifikum05;
            string axToken = DataInfo.TaskParameters.Specifikum06;
            string dataSource = DataInfo.TaskParameters.Specifikum07;
            string helpdeskSubject = DataInfo.TaskParameters.Specifikum09;
            string emailsToHelpdeskRaw = DataInfo.TaskParameters.Specifikum10;

            try
            {
                //Uložení do tabulky 'zpr_notif'
                Save(ref error);
                // Save signals failure only through the error string, so a non-empty value is
                // turned into an exception to reach the catch block.
                if (string.IsNullOrEmpty(error))
                    ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id));
                else
                    throw new ASException(this, error);

                //Vytvoření zprávy v tabulce 'zpravy'.
                int idZprava = ASZpravy.Insert(
                     Id
                   , AlriDor.Zpravy.Zprava.TypZpravy.PRENOS
                   , null
                   , null
                   , null
                   , Datum_od
                   , Datum_do
                   , Cas_od
                   , Cas_do
                   , Priorita
                   , null
                   , null
                   , null
                   , 1
                   , ref error
                );
                if (string.IsNullOrEmpty(error))
                    ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", idZprava));
                else
                    throw new ASException(this, error);

                //Vytvoření objektu se zprávou
                zprava = ASZpravy.GetZprava(idZprava);



                // A non-empty password is passed through CodePassword with 64 before it goes into
                // the transfer parameters; null or empty becomes an empty string.
                password = !string.IsNullOrEmpty(password) ? AlriDor.HashAndCrypto.CodePassword(password, 64) : String.Empty;

                // Both paths are checked before the transfer, so a missing file or directory fails
                // with a message naming the parameter to correct.
                if (string.IsNullOrWhiteSpace(pathConfigFile) || !File.Exists(pathConfigFile))
                    throw new ASException(this, "Konfigurační soubor nebyl nalezen. Zkontrolujte nastavení parametru 'Konfigurační soubor s cestou'.");

                if (!Directory.Exists(pathLogFile))
                    throw new ASException(this, "Adresář pro logovací soubory nebyl nalezen. Zkontrolujte nastavení parametru 'Umístění logů'.");

                // Token comes from Specifikum06 and String_1 carries the data source from
                // Specifikum07.
                var tp = new TransferParameters
                {
                    UserName = userName,
                    Password = password,
                    ConfigFile = pathConfigFile,
                    LogFilePath = pathLogFile,
                    Token = axToken,
                    String_1 = dataSource
                };

                AlriDor.Prenosy.Response response = null;

                response = new WelneTix_AX_Data(tp).SendData();
   

                if (response == null)
                    throw new ASException(this, "Klient webové služby nepředal žádnou odpověď.");

                // A flagged error is audited with its exception and rethrown, so it takes the same
                // catch path as local failures.
                if(response.IsError)// je v tělu odpovědi tag isError = true
                {

                    ASAudit.Write(this, response.Exception);
                    throw new ASException(this, response.Exception?.Message);
                }

                // uloží informace o odpovědi z axapty do zprávy v db
                zprava.Doruceno = response.ResponseDateTime;
                // Doruceno gets the response time and Info the response text; Verificate with an
                // empty error then stores them.
                zprava.Info = response.Message;

                // aktualizuje záznam v db
                ASZpravy.Verificate(Kod, zprava, "");

            }
            catch (Exception ex)
            {
                // uloží informace o chybě z kódu do db
                error = ex.Message;
                ASZpravy.Verificate(Kod, zprava, error);

                //Odeslání chybové zprávy na uvedné emaily z parametru specifikum 10 
                if (!string.IsNullOrEmpty(emailsToHelpdeskRaw))
                    emailsToHelpdesk = emailsToHelpdeskRaw?.Split(new[] { ',', ';' });

                string email = string.Empty;
                if (emailsToHelpdeskRaw == null) emailsToHelpdeskRaw = "";
                foreach (var mail in emailsToHelpdesk)
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(helpdeskSubject))
                            helpdeskSubject = "Upozornění z přenosu dat";

                        email = mail;
                        var subject = helpdeskSubject;
                        var msg = ex.Message ?? "";

                        ASMailMessage newMessage = new ASMailMessage(
                               DataInfo.EmailOdesilatele
                             , email
                             , subject
                             , msg
                             , false
                        );

                        newMessage.Send();
                    }
                    catch (Exception e)
                    {
                        // A failed send is audited with its recipient and the loop moves on, so
                        // one bad address does not stop the rest.
                        ASAudit.Write(this, "Chyba při odesílání e-mailu příjemci '" + email + "'. " + e.Message + ".", true);
                    }
                }
            }
        }
    }
}
