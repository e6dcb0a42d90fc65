/*
 * Runs a currency exchange rate update as a logged, verified job. Process first saves this
 * notification so it has an Id, then inserts a message row tied to that Id. It then asks
 * KurzyMenAktualizace to load rates from the earliest date it reports. The outcome is stamped on
 * the message as delivered or undelivered, passed to ASZpravy.Verificate, and appended to an
 * optional text log named by task parameter Specifikum05.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Obecne;
using AlriDor.Zpravy;
using System;
using System.IO;
using System.Text;

namespace ASServer
{
    /// <summary>
    /// Aktualizace kurzů.
    /// </summary>
    class N070_AktualizaceKurzu : Notification
    {
        public N070_AktualizaceKurzu()
        {
        }

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N070AktualizaceKurzu; }
        }

        public override string NazevTypu
        {
            get { return "Aktualizace kurzů"; }
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            // The job window is two minutes from now on today's date; a start at 10:00 gives 10:00
            // to 10:02, with Datum_od and Datum_do both today.
            Cas_od = DateTime.Now;
            Cas_do = Cas_od?.AddMinutes(2);
            Datum_od = Cas_od?.Date;
            Datum_do = Datum_od;
            
            string msg = string.Empty;
            Save(ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id));
            }
            else
            {
                throw new ASException(this, msg);
            }
            
            // Needs the Id set by the Save above; an error text from the insert aborts Process
            // before any rates are fetched.
            int id_zprava = ASZpravy.Insert(Id, Zprava.TypZpravy.Aktualizace_kurzovniho_listku, "-1", Predmet, null, Datum_od, Datum_do, Cas_od, Cas_do, Priorita, Grupa, null, null, ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", id_zprava));
            }
            else
            {
                throw new ASException(this, msg);
            }

            Zprava zprava = ASZpravy.GetZprava(id_zprava);
            string fileLog = null;
            string path = DataInfo.TaskParameters.Specifikum05;
            // A missing log file is created empty first, and fileLog is used only when the path
            // exists afterwards; a blank Specifikum05 turns file logging off.
            if (!string.IsNullOrEmpty(path))
            {
                if (!File.Exists(path))
                {
                    File.Create(path).Close();
                }
                if (File.Exists(path))
                {
                    fileLog = path;
                }
            }
            StringBuilder sb = new StringBuilder();
            try
            {
                // msg is cleared so that only the text returned by AktualizujOd decides between
                // the failure and success branches.
                msg = null;
                DateTime cas = DateTime.Now;
                KurzyMenAktualizace kurzy = new KurzyMenAktualizace();
                DateTime minDatum = kurzy.ZjistiMinDate();
                kurzy.AktualizujOd(minDatum, out msg, Objects.proxyUrl, Objects.proxyPort, Objects.proxyUsername, Objects.proxyPassword);
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    zprava.Nedoruceno = cas;

                    sb.AppendLine(string.Format("{0} - CHYBA: {1}", cas.ToString(), msg));
                    ASAudit.Write(this, msg, true);
                }
                else
                {
                    zprava.Doruceno = cas;
                    zprava.Info = "Kurzovní lístek byl úspěšně zaktualizován.";
                    sb.Append(cas.ToString() + " - OK: " + zprava.Info);
                    sb.AppendLine(" Přeneseny kurzy měn od data " + minDatum.ToShortDateString() + ".");
                    ASAudit.Write(this, sb.ToString());
                }
                // Called in both branches with whatever msg AktualizujOd returned, so verification
                // sees the error text on failure.
                ASZpravy.Verificate(Kod, zprava, msg);

                if (!string.IsNullOrWhiteSpace(fileLog))
                {
                    File.AppendAllText(fileLog, sb.ToString());
                }

            }
            catch (Exception ex)
            {
                // The exception is wrapped but not rethrown, so Process returns normally; its
                // message is appended to the log file without a timestamp or line break.
                ASException exAS = new ASException(ex);
                if (!string.IsNullOrWhiteSpace(fileLog))
                {
                    File.AppendAllText(fileLog, ex.Message);
                }
            }
        }
    }
}
