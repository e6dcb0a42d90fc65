/*
 * Notification task that runs the external document signing check and turns the job's events into
 * one saved result. Process creates an ASUlohaCheckExternalSign job, attaches four handlers, runs
 * it, and then reads the two message fields the handlers filled. A non-empty error message is
 * saved as an error; otherwise the completion message is saved as information. Every handler also
 * copies its event message into the audit log.
 */
using ASClasses;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Dokument;
using AlriDor.Obecne;
using AlriDor.Ciselniky;
using AlriDor.Prenosy;
using System;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Data.OracleClient;
using System.ServiceModel;
using ASServer.Configuration;

using static ASServer.Objects;
namespace ASServer.Tasks
{
    class N122_KontrolaExternihoPodepisovaniDokumentu : Notification
    {
        /// <summary>
        /// Filled by the exception handler. A non-empty value after Run marks the whole run as
        /// failed.
        /// </summary>
        private string _errMessage;
        /// <summary>
        /// Filled by the completion handler and saved as information only when no error was
        /// recorded.
        /// </summary>
        private string _message;

        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N122KontrolaExternihoPodepisovaniDokumentu; }
        }

        public override string NazevTypu
        {
            get { return "Kontrola externího podepisování dokumentů"; }
        }

        public N122_KontrolaExternihoPodepisovaniDokumentu()
        {
            RozsireniAplikace = "SIGNY";
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            // Both fields are reset on every run, so messages from an earlier Process call on the
            // same instance cannot carry over into this one.
            _errMessage = string.Empty;
            _message = string.Empty;
            try
            {
                ASUlohaCheckExternalSign sign = new ASUlohaCheckExternalSign();

                // The handlers must be attached before Run; events raised during the run would
                // otherwise go unseen and both fields would stay empty.
                sign.UlohaStartedEvent += Sign_UlohaStartedEvent;
                sign.UlohaRunningEvent += Sign_UlohaRunningEvent;
                sign.UlohaExceptionEvent += Sign_UlohaExceptionEvent;
                sign.UlohaCompletedEvent += Sign_UlohaCompletedEvent;

                sign.Run();

                if (string.IsNullOrEmpty(_errMessage))
                {
                    SaveInfo(_message);
                }
                else
                {
                    SaveErr(_errMessage, false);
                }
            }
            catch (Exception err)
            {
                SaveErr(err.Message, false);
            }
        }

        private void Sign_UlohaCompletedEvent(object sender, ASUlohaArgs args)
        {
            _message = args.Message;
            ASAudit.Write(this, args.Message);
        }

        /// <summary>
        /// Only the message of the last exception event is kept in _errMessage. The event data and
        /// the full exception both go to the audit log.
        /// </summary>
        private void Sign_UlohaExceptionEvent(object sender, ASUlohaExceptionArgs args)
        {
            _errMessage = args.Exception.Message;
            ASAudit.Write(this, args.Data, true);
            ASAudit.Write(this, args.Exception);
        }

        private void Sign_UlohaRunningEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message);
        }

        private void Sign_UlohaStartedEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message);
        }
    }
}
