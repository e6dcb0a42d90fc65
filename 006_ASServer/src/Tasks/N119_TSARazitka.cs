
/*
 * Configures and runs a time-stamping job against a TSA server and records its outcome as the task
 * result. Process reads the server URL, user name and password from the task parameters, encodes
 * the password and hands all three to an ASUlohaTSARazitka job. Event handlers on the job write
 * progress to the audit log and store the completion message or the error message in fields, which
 * Process checks once Run returns.
 */
using AlriDor;
using AlriDor.Dokument;
using AlriDor.Obecne;

namespace ASServer.Tasks {

    internal class N119_TSARazitka : Notification {

        /// <summary>
        /// A non-empty value here makes Process report an error instead of the completion message.
        /// </summary>
        private string _errMessage;
        private string _message;

        public N119_TSARazitka() {
            RozsireniAplikace = "BEZPAPIROVE_HR";
        }

        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N119TSARazitka;

        public override string NazevTypu => "Razítkování vystavených dokumentů pomocí časového razítka";

        public override void Prepare() {
        }

        public override void Process() {
            try {
                var tsaUrl = DataInfo.TaskParameters.Specifikum01;
                if (string.IsNullOrEmpty(tsaUrl))
                    throw new System.Exception("Nezadána adresa TSA serveru v parametru 'URL TSA serveru'.");

                var username = DataInfo.TaskParameters.Specifikum02;
                if (string.IsNullOrEmpty(username))
                    throw new System.Exception("Nezadáno uživatelské jméno pro přístup k TSA serveru v parametru 'Uživatelské jméno pro přístup k TSA serveru'.");

                var password = DataInfo.TaskParameters.Specifikum03;
                if (string.IsNullOrEmpty(password))
                    throw new System.Exception("Nezadáno heslo pro přístup k TSA serveru v parametru 'Heslo pro přístup k TSA serveru'.");
                // The job receives the encoded form of the password, not the raw parameter value.
                password = HashAndCrypto.CodePassword(password, 64);

                ASAudit.Write(this, "Spuštění procesu razítkování.");

                var ASUlohaTSARazitka = new ASUlohaTSARazitka(tsaUrl, username, password);
                // The handlers are attached before Run so that events raised during the run reach
                // the audit log and the result fields.
                ASUlohaTSARazitka.UlohaStartedEvent += TSARazitka_UlohaStartedEvent;
                ASUlohaTSARazitka.UlohaRunningEvent += TSARazitka_UlohaRunningEvent;
                ASUlohaTSARazitka.UlohaExceptionEvent += TSARazitka_UlohaExceptionEvent;
                ASUlohaTSARazitka.UlohaCompletedEvent += TSARazitka_UlohaCompletedEvent;
                ASUlohaTSARazitka.Run();

                // The error message takes priority: if any exception event was raised, the
                // completion message is not saved.
                if (string.IsNullOrEmpty(_errMessage))
                    SaveInfo(_message);
                else
                    SaveErr(_errMessage, false);
            } catch (System.Exception ex) {
                // This also catches the missing-parameter exceptions thrown above, so their text
                // becomes the saved error.
                SaveErr(ex.Message, false);
            }
        }

        private void TSARazitka_UlohaCompletedEvent(object sender, ASUlohaArgs args) {
            _message = args.Message;
            ASAudit.Write(this, args.Message);
        }

        private void TSARazitka_UlohaExceptionEvent(object sender, ASUlohaExceptionArgs args) {
            // Only the message text is kept, and a later exception event overwrites an earlier
            // one.
            _errMessage = args.Exception.Message;
            ASAudit.Write(this, args.Data, true);
            ASAudit.Write(this, args.Exception);
        }

        private void TSARazitka_UlohaRunningEvent(object sender, ASUlohaArgs args) {
            ASAudit.Write(this, args.Message);
        }
        private void TSARazitka_UlohaStartedEvent(object sender, ASUlohaArgs args) {
            ASAudit.Write(this, args.Message);
        }
    }
}
