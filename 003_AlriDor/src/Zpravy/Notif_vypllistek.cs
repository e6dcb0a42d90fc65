/*
 * Queues a payslip e-mail, with its PDF password and attachments, from a notification whose body
 * carries tagged fields. Kontrola passes unsaved notifications (Id below 1) to the base class. An
 * active notification inside its interval is deactivated and its body is split by ParseNotif into
 * texts, password, recipient, blob ids and names, personal number and company id. At most one
 * message is then inserted per notification, its grupa is set from the payslip archive,
 * attachments are linked, and the notification is saved. UpdateAktivita writes the active flag
 * straight to the database row.
 */
using System;
using System.Web;
using AlriDor.Data;
using AlriDor.Zpravy;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace výplatní lístek
    /// </summary>
    public class Notif_vypllistek : Notif
    {
        /// <summary>
        /// E-mail zaměstnance skrze nařhož byl výplatní lístek odeslán
        /// </summary>
        public string EMail
        {
            // Filled from the parsed body in Kontrola and used as the single recipient of the
            // queued message.
            get;
            set;
        }

        /// <summary>
        /// heslo pro otevření PDF výplatnícho lístku
        /// </summary>
        public string Heslo
        {
            // Filled from the ASHeslo element in Kontrola and passed to Zpravy.Insert with the
            // message.
            get;
            set;
        }

        /// <summary>
        /// Id Blob souboru uloženého v databázi tabulce archiv_vl
        /// </summary>
        public int IdBlobuPrilohy
        {
            get;
            set;
        }

        /// <summary>
        /// Set only in Kontrola, from the tenth parsed value when it parses as an integer;
        /// otherwise it keeps its current value, initially 0.
        /// </summary>
        private int _IdPodniku;
        /// <summary>
        /// Id Podniku kam zařadit přílohu
        /// </summary>
        public int IdPodniku
        {
            get
            {
                return _IdPodniku;
            }
        }

        public Notif_vypllistek()
            : base()
        {

        }

        public override short Typ { get { return 1; } }                             //typ Výplatní lístek
        public override String NazevTypu { get { return "Výplatní lístek"; } }//název typu Výplatní lístek
        public override bool Nabizet { get { return true; } }

        //kontrola
        public override void Kontrola(ref int ir)
        {
            //pokud neexistuje odesila se jen zpráva
            if (Id < 1)
            {
                base.Kontrola(ref ir);
                return;
            }

            try
            {
                if (Aktivni == 1)
                {
                    if (IsInInterval(this) == true)
                    {
                        // Deactivation comes before the body check; on an empty body the method
                        // returns before Save, so this change stays in memory only.
                        Aktivni = 0;
                        if (String.IsNullOrEmpty(Telo)) { return; }

                        string predmet = "", TeloZpravy = "", NazevZprava = "", NazevNapovedy = "";
                        int IdZpravy = -1, IdNapovedy = -1;
                        string strerr;
                        try
                        {
                            // Index 0 (the ASTelo content) goes to predmet and index 1 (the
                            // ASPredmet content) to TeloZpravy, each replaced by NazevTypu when
                            // blank.
                            string[] strZpracovanaPole = Notif_vypllistek.ParseNotif(Telo);
                            predmet = String.IsNullOrWhiteSpace(strZpracovanaPole[0]) == true ? NazevTypu : strZpracovanaPole[0];
                            TeloZpravy = String.IsNullOrWhiteSpace(strZpracovanaPole[1]) == true ? NazevTypu : strZpracovanaPole[1];
                            Heslo = strZpracovanaPole[2];
                            EMail = strZpracovanaPole[3];
                            IdZpravy = -1;
                            // int.TryParse yields 0 for non-numeric text, so the -1 preset remains
                            // only when this line is not reached; the same holds for IdNapovedy.
                            int.TryParse(strZpracovanaPole[4], out IdZpravy);
                            NazevZprava = strZpracovanaPole[5];
                            IdNapovedy = -1;
                            int.TryParse(strZpracovanaPole[6], out IdNapovedy);
                            NazevNapovedy = strZpracovanaPole[7];
                            decimal dos;
                            if (decimal.TryParse(strZpracovanaPole[8], out dos) == true)
                            {
                                Os_Cislo = dos;
                            }
                            int idpodn;
                            if (int.TryParse(strZpracovanaPole[9], out idpodn) == true)
                            {
                                _IdPodniku = idpodn;
                            }
                        }
                        catch (Exception ex)
                        {
                            // If ParseNotif throws, for example on a missing closing tag, nothing
                            // above is assigned, so the message is built with empty texts, no
                            // attachments and EMail as it was.
                            OLENotifikace.PutToLog(ex, true);
                        }

                        strerr = null;
                        // Counting messages already tied to this notification id keeps a repeated
                        // Kontrola from queueing a second payslip.
                        if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(id) FROM zpravy WHERE notif_id = " + Id.ToString(), 0) == 0)
                        {
                            // The returned id of the new message keys the grupa update and the
                            // attachment links below.
                            int IDzpravy = Zpravy.Insert(Id, Zprava.TypZpravy.e_mail, EMail, 0,
                                TeloZpravy, predmet, Datum_od, Datum_do, "000000", "235959", this.Priorita, this.Grupa,
                                5, "UTF8", null, null, null, Heslo, null, ref strerr);

                            try
                            {
                                // Looks up os_cislo in archiv_vl through this message's
                                // attachments whose typ matches 'VL %' (a space is required after
                                // VL, so 'VLN ...' rows do not match); grupa gets it, or -1 when
                                // none is found, and failures are only logged.
                                decimal? osc = (decimal?)SqlPrikaz.ExecuteScalar("SELECT a.os_cislo FROM archiv_vl a, zpr_prilohy p WHERE a.id=p.id_blob AND p.typ LIKE 'VL %' AND p.id_zpravy=" + IDzpravy.ToString(), null);

                                string sOsc = "-1";
                                if (osc.HasValue) { sOsc = osc.ToString(); }
                                SqlPrikaz.ExecuteNonQuery("UPDATE zpravy SET grupa=" + sOsc + " WHERE id=" + IDzpravy.ToString(), false, null);
                                OLENotifikace.PutToLog("Nastaveno osobní číslo", "OLE", "Application", false, false);
                            }
                            catch (Exception ex)
                            {
                                OLENotifikace.PutToLog(ex, true);
                            }

                            // Attachments are linked only when Insert reported no error: the help
                            // file as "VLN " plus its name, the payslip blob as "VL " plus its
                            // name.
                            if (String.IsNullOrEmpty(strerr) == true && IdNapovedy != -1)
                            { Zpravy.InsertPriloha(IDzpravy, IdNapovedy, "VLN " + NazevNapovedy); }
                            if (String.IsNullOrEmpty(strerr) == true && IdZpravy != -1)
                            { Zpravy.InsertPriloha(IDzpravy, IdZpravy, "VL " + NazevZprava); }
                        }
                        // Save runs whether or not a message was inserted, persisting Aktivni = 0
                        // so later calls skip this notification.
                        strerr = null;
                        this.Save(ref strerr);
                    }
                }
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog(ex, true);
                throw ex;
            }
        }

        /// <summary>
        /// Zpracuje text notifikace do proměnných
        /// </summary>
        /// <param name="aTeloStr">Celé tělo Zprávy výplatní lístek</param>
        /// <returns>ARRAY s hodnotami 
        /// Telo,
        /// Predmet, 
        /// Heslo,
        /// EMail,
        /// IdZpravy,
        /// NazevZpravy,
        /// IdNapovedy,
        /// NazevNapovedy
        /// Os_cislo
        /// IdPodniku</returns>
        public static string[] ParseNotif(string aTeloStr)
        {
            // CDATA markers are stripped first; the fixed offsets below require the text to start
            // exactly with <ASNotif><ASTelo> and each closing tag to be directly followed by the
            // next opening tag, in this order, with nothing between.
            string strTrimAplied = aTeloStr.Replace("<![CDATA[", "").Replace("]]>", "");

            int idxASTELO = "<ASNotif><ASTelo>".Length;
            int idxASTELOend = strTrimAplied.IndexOf("</ASTelo>") - 1;

            // Each start is the previous end plus the closing-and-opening tag pair length plus
            // one: for "<ASNotif><ASTelo>ab</ASTelo><ASPredmet>...", Telo starts at 17,
            // "</ASTelo>" is at 19 so its end is 18, and Predmet starts at 18 + 20 + 1 = 39, just
            // after "<ASPredmet>".
            int idxASPREDMET = idxASTELOend + "</ASTelo><ASPredmet>".Length + 1;
            int idxASPREDMETend = strTrimAplied.IndexOf("</ASPredmet>") - 1;

            int idxASHESLO = idxASPREDMETend + "</ASPredmet><ASHeslo>".Length + 1;
            int idxASHESLOend = strTrimAplied.IndexOf("</ASHeslo>") - 1;

            int idxASEMAIL = idxASHESLOend + "</ASHeslo><ASEmail>".Length + 1;
            int idxASEMAILend = strTrimAplied.IndexOf("</ASEmail>") - 1;

            int idxASIDBLOBU = idxASEMAILend + "</ASEmail><ASIDBlobu>".Length + 1;
            // From here closing tags are searched without the final '>', which finds the same
            // position; start offsets still count the full tag.
            int idxASIDBLOBUend = strTrimAplied.IndexOf("</ASIDBlobu") - 1;

            int idxASNAZEVBLOBU = idxASIDBLOBUend + "</ASIDBlobu><ASNazevBlobu>".Length + 1;
            int idxASNAZEVBLOBUend = strTrimAplied.IndexOf("</ASNazevBlobu") - 1;

            int idxASIDNAPOVEDPY = idxASNAZEVBLOBUend + "</ASNazevBlobu><ASIDNapovedy>".Length + 1;
            int idxASIDNAPOVEDYend = strTrimAplied.IndexOf("</ASIDNapovedy>") - 1;

            int idxASNAZEVNAPOVEDY = idxASIDNAPOVEDYend + "</ASIDNapovedy><ASNazevNapovedy>".Length + 1;
            int idxASNAZEVNAPOVEDYend = strTrimAplied.IndexOf("</ASNazevNapovedy") - 1;

            int idxASOSCISLO = idxASNAZEVNAPOVEDYend + "</ASNazevNapovedy><ASOsCislo>".Length + 1;
            int idxASOSCISLOend = strTrimAplied.IndexOf("</ASOsCislo") - 1;

            int idxASIDPODN = idxASOSCISLOend + "</ASOsCislo><ASIdPodniku>".Length + 1;
            int idxASIDPODNend = strTrimAplied.IndexOf("</ASIdPodniku") - 1;


            // Length is end - start + 1, so an empty element gives 0, and a missing closing tag
            // (IndexOf -1, end -2) gives a negative length and an ArgumentOutOfRangeException.
            string Telo = strTrimAplied.Substring(idxASTELO, idxASTELOend - idxASTELO + 1);
            string Predmet = strTrimAplied.Substring(idxASPREDMET, idxASPREDMETend - idxASPREDMET + 1);
            string Heslo = strTrimAplied.Substring(idxASHESLO, idxASHESLOend - idxASHESLO + 1);
            string Email = strTrimAplied.Substring(idxASEMAIL, idxASEMAILend - idxASEMAIL + 1);
            string sidzpr = strTrimAplied.Substring(idxASIDBLOBU, idxASIDBLOBUend - idxASIDBLOBU + 1);
            string nazevzpr = strTrimAplied.Substring(idxASNAZEVBLOBU, idxASNAZEVBLOBUend - idxASNAZEVBLOBU + 1);
            string sidnapo = strTrimAplied.Substring(idxASIDNAPOVEDPY, idxASIDNAPOVEDYend - idxASIDNAPOVEDPY + 1);
            string nazevnapo = strTrimAplied.Substring(idxASNAZEVNAPOVEDY, idxASNAZEVNAPOVEDYend - idxASNAZEVNAPOVEDY + 1);
            string OsCisloStr = strTrimAplied.Substring(idxASOSCISLO, idxASOSCISLOend - idxASOSCISLO + 1);
            string IdPodnStr = strTrimAplied.Substring(idxASIDPODN, idxASIDPODNend - idxASIDPODN + 1);

            // Ten elements in tag order: ASTelo, ASPredmet, ASHeslo, ASEmail, ASIDBlobu,
            // ASNazevBlobu, ASIDNapovedy, ASNazevNapovedy, ASOsCislo, ASIdPodniku.
            return new string[] { Telo, Predmet, Heslo, Email, sidzpr, nazevzpr, sidnapo, nazevnapo, OsCisloStr, IdPodnStr };
        }

        /// <summary>
        /// Updatuej atributy notifikace Aktivni
        /// </summary>
        /// <param name="isAktivni">Notifikace aktivna</param>
        public bool UpdateAktivita(bool isAktivni)
        {
            try
            {
                // Writes 1 or 0 to zpr_notif.aktivni for this Id directly in the database without
                // touching the in-memory Aktivni; returns false, after logging, when the update
                // throws.
                string bitAktivni = "";
                if (isAktivni == true)
                    bitAktivni = "1";
                else
                    bitAktivni = "0";
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + bitAktivni + " WHERE id=" + Id.ToString(), false, null);
                OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false, false);
                return true;
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + ex.Message, "OLE", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);
                return false;
            }
        }
    }
}
