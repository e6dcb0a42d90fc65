/*
 * Queues, sends and settles outgoing messages stored in the zpravy table. Insert normalises the
 * caller's values and hands them to Zpravy.Insert. GetZpravyId picks the ids still waiting to be
 * sent today, and GetZprava or GetLastZprava load a Zprava by id. SendZpravy mails one loaded
 * Zprava over SMTP using the shared settings in Objects, then passes the outcome to Verificate on
 * both of its paths. Verificate is the one place here that writes the send result back, setting
 * state, attempts, cancellation flag, timestamps and error text in a single UPDATE.
 */
using AlriDor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Zpravy;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Email;

namespace ASServer
{
    public class ASZpravy
    {
        /// <summary>
        /// Vloží danou zprávu do databáze
        /// </summary>

        public static int Insert(
            int aNotifId,
            Zprava.TypZpravy aTypZpravy,
            string aAdresa,            
            string aPredmet,
            string aTelo,
            DateTime? aDatumOd,
            DateTime? adatumDo,
            DateTime? aCasOd,
            DateTime? aCasDo,
            short? aPriorita,
            short? aSkupina,
            string aKodovani,
            string aInfo,
            ref string aErrorMessage)
        {
            // Passes 10 as aPokus, so messages inserted through this overload start with that
            // attempt count.
            return Insert(aNotifId, aTypZpravy, aAdresa, aPredmet, aTelo, aDatumOd, adatumDo, aCasOd, aCasDo, aPriorita, aSkupina, aKodovani, aInfo, 10, ref aErrorMessage);
        }

        public static int Insert(
            int aNotifId,
            Zprava.TypZpravy aTypZpravy,
            string aAdresa,            
            string aPredmet,
            string aTelo,
            DateTime? aDatumOd,
            DateTime? adatumDo,
            DateTime? aCasOd,
            DateTime? aCasDo,
            short? aPriorita,
            short? aSkupina,
            string aKodovani,
            string aInfo,
            short aPokus,
            ref string aErrorMessage)
        {
            // Times keep only their HHmmss text, so 14:05:09 becomes "140509" and the date part is
            // dropped; a null time stays null.
            string casOd = aCasOd.HasValue ? aCasOd.Value.ToString("HHmmss") : null;
            string casDo = aCasDo.HasValue ? aCasDo.Value.ToString("HHmmss") : null;
            // A missing encoding falls back to "UTF8", and a null address or subject becomes an
            // empty string, while the body and info are passed on as given.
            string kodovani = aKodovani ?? "UTF8";
            string adresa = aAdresa ?? string.Empty ;
            string predmet = aPredmet ?? string.Empty ;
            return Zpravy.Insert(aNotifId, aTypZpravy, adresa, null, predmet, aTelo,
                aDatumOd, adatumDo, casOd, casDo, aPriorita, aSkupina, aPokus, kodovani, null, null, aInfo, null, ref aErrorMessage);
        }

        /// <summary>
        /// rozešle zprávy z fronty (Table zpravy) a zapíše v případě chyby do 'zpravy'.[Chyba]
        /// </summary>
        /// <returns>True pokud odesílání proběho bez chyby.</returns>


        public static bool SendZpravy(int aKodNotifikace,AlriDor.Zpravy.Zprava aZprava, string aPredmet = null, string aOdesilatel = null)
        {

            bool retBool = false;
            string errorMessage;
            string body = string.Empty;
            string subject = aPredmet ?? aZprava.Predmet;
            byte[] binary = null;
            // A missing sender becomes the configured address and name joined by a comma; a sender
            // without a comma is doubled, so x becomes x,x, keeping the two-part comma shape
            // passed to SendMessage.
            if (string.IsNullOrWhiteSpace(aOdesilatel))
            {
                aOdesilatel = Objects.sendFromAdr+ "," + Objects.sendFromName;
            }
            else if(!aOdesilatel.Contains(","))
            {
                aOdesilatel = aOdesilatel + "," + aOdesilatel;
            }

           // The body is read from info_blob only when the message has a body id; otherwise an
           // empty body is sent.
           if( aZprava.Telo_id.HasValue)
            {
                body = SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = "+aZprava.Telo_id.Value, 65001, 1);
            }



            string testy = "";
            // Outside the production database every subject is prefixed with this text.
            if (!AlriDor.Globals.DbJeOstra)
            {
                testy = "Testovací databáze: ";
            }

            // Attachments are copied into two parallel arrays, content and name at the same index,
            // as SendMessage takes them; a message with no attachments gives two empty arrays.
            byte[][] prilohy = new byte[aZprava.Prilohy.Count][];
            string[] nazvy_prilohy = new string[aZprava.Prilohy.Count];
            for (int i = 0; i < aZprava.Prilohy.Count; i++)
            {
                prilohy[i] = aZprava.Prilohy[i].Obsah;
                nazvy_prilohy[i] = aZprava.Prilohy[i].Nazev;
            }

            // A blank recipient skips sending but still goes through Verificate as a failure, so
            // it uses up one attempt.
            if (!string.IsNullOrWhiteSpace(aZprava.Adresa))
            {
                TMailMessage.SendMessage(
                    Objects.sendHost,
                    (int)Objects.smtpPort,
                    Objects.sendUser,
                    Objects.sendPassword,
                    "",
                    Objects.sendSSL,
                    aOdesilatel, // odesilatel x from              
                    aZprava.Adresa, // prijimace
                    testy+subject,
                    body,
                    binary,
                    true,
                    Objects.sendEncoding.WebName,
                    prilohy,
                    nazvy_prilohy,
                    null,
                    null, 
                    false, false,3, 
                    Objects.SslProtocols,
                    Objects.SslOption,
                    Objects.OauthMethod,
                    Objects.ClientId,
                    Objects.ClientSecret,
                    Objects.TenantId,
                    Objects.Scopes,
                    out errorMessage
                    );
    

                // SendMessage reports failure through errorMessage; a null or empty value is what
                // Verificate treats as success.
                retBool =Verificate(aKodNotifikace, aZprava, errorMessage);                
            }
            else
            {
                retBool = Verificate(aKodNotifikace, aZprava, "Není vyplněný příjemce");
            }
            return retBool;
        }

        /// <summary>
        /// Returns ids of unsent messages due today: the parent notification must be of type
        /// aNotif.Kod and valid today, the message's own date window must cover today, none of the
        /// sent, undelivered or delivered stamps may be set, and stav must be nonzero with storno
        /// 0.
        /// </summary>
        public static List<int> GetZpravyId(
            NotifInfo aNotif,
            DateTime? aDate,
            bool aOnlyActive = true)
        {
            List<int> ret = new List<int>();
            try
            {

                string datum = SqlPrikaz.ValueToString(DateTime.Today.Date);

                string sql =
                "SELECT id FROM zpravy" +
                string.Format(" WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = {0} AND datum_od <= {1} AND datum_do >= {2})", aNotif.Kod, datum, datum) +
                " AND (datum_od <= " + datum + " AND datum_do >= " + datum + ") AND (odeslano IS NULL AND nedoruceno IS NULL AND doruceno IS NULL) AND (stav <> 0 AND storno = 0)";
                using (IDataReader rdr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, null))
                {
                    while (rdr.Read())
                    {
                        // A null id is added to the list as -1.
                        ret.Add(GetNullOrData.GetInt32(rdr, "id", -1));
                    }
                }

                return ret;
            }
            catch (Exception e)
            {
                // On any error the exception is handed to ASException and the ids read so far are
                // returned, so a failure yields an empty or partial list instead of throwing.
                new ASException(aNotif, e);
                return ret;
            }
        }

        public static Zprava GetZprava(int aIdZpravy)
        {                  
            return new Zprava(aIdZpravy);
        }

        /// <summary>
        /// Takes the highest message id across all notifications of type aKod, with no date or
        /// state filter.
        /// </summary>
        public static int? GetLastId(int aKod)
        {
            string sql = "SELECT MAX(id) FROM zpravy" +
                string.Format(" WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = {0})", aKod);
            return SqlPrikaz.ExecuteScalarInt32(sql);           

        }

        public static Zprava GetLastZprava(int aKod)
        {
            Zprava ret = null;
            int? id =GetLastId(aKod);
            // With no id there is no message to load, and null is returned.
            if(id.HasValue)
            { 
            ret =GetZprava(id.Value);
            }
            return ret;
        }
    
        /// <summary>
        /// Records the outcome of one send attempt: an empty aInputError means success, anything
        /// else a failure. It returns true only on success when the UPDATE also completes.
        /// </summary>
        public static bool Verificate(
        int aKodNotifikace,
        AlriDor.Zpravy.Zprava aZprava,
        string aInputError = null)
        {
            bool retBool = false;
            string error = null;
            // Working copies start from the loaded message, so columns a path leaves alone are
            // written back with their current values.
            short pokus = aZprava.Pokus;
            DateTime? odeslano = aZprava.Odeslano;
            DateTime? nedoruceno = aZprava.Nedoruceno;

            short stav = aZprava.Stav;
            bool storno = aZprava.Storno;

            try
            {
                if (string.IsNullOrEmpty(aInputError))
                {
                    #region ODEZVA ODESLÁNA
                    //uspesne odeslano
                    odeslano = DateTime.Now;
                    stav = 0;
                    retBool = true;
                    #endregion
                }
                else
                {
                    // The full error text goes to the audit before it is shortened below.
                    ASAudit.Write(aKodNotifikace, "Chyba přebraná metodou ASServer.ASZpravy.Verificate. " + aInputError, true);                    

                    error = aInputError;
                    if (!string.IsNullOrEmpty(error))
                    {
                        // Texts over 250 characters are cut to 230 plus a suffix pointing to the
                        // log, so a 300-character error is stored as 247 characters.
                        if (error.Length > 250)
                        {
                            error = error.Substring(0, Math.Min(230, error.Length)) + " ... Více v logu.";
                        }
                    }
                    // For notification code 14 the stored text is replaced by a fixed message
                    // pointing to the application event log.
                    if (aKodNotifikace == 14)
                    {
                        error = string.Format("Nastala chyba při verifikaci notifikace. Více naleznete v aplikačním EventLogu.");  
                      
                    }

                    // Each failure uses up one attempt; when the count reaches exactly 0 the
                    // message is stamped undelivered (an earlier stamp is kept), set to stav 0 and
                    // cancelled, which takes it out of GetZpravyId's selection.
                    pokus--;
                    if (pokus == 0)
                    {
                        if (!nedoruceno.HasValue)
                        {
                            nedoruceno = DateTime.Now;                            
                        }

                        stav = 0;
                        storno = true;
                    }

                    

                    retBool = false;


                


                }


                // Every listed column is written on both paths, with the dates serialised as
                // strings by DateTimeToString17 and storno stored as 1 or 0.
                string sql = "UPDATE zpravy SET stav = @stav, pokus = @pokus, storno = @storno, nedoruceno = @nedoruceno, odeslano = @odeslano, chyba = @chyba, info = @info WHERE id = @id";
                ParametryPrikazu parametry = new ParametryPrikazu {
                new VelmeZo("id", aZprava.Id),
                new VelmeZo("stav", stav, DbType.Int16),
                new VelmeZo("pokus", pokus, DbType.Int16),
                new VelmeZo("storno", storno ? 1 : 0, DbType.Int16),
                new VelmeZo("nedoruceno", nedoruceno == null ? null : (F_DateTime.DateTimeToString17(nedoruceno.Value)), DbType.String),
                new VelmeZo("odeslano", odeslano == null ? null : (F_DateTime.DateTimeToString17(odeslano.Value)), DbType.String),
                new VelmeZo("chyba", error, DbType.String),
                new VelmeZo("info", aZprava.Info, DbType.String) };
                SqlPrikaz.ExecuteNonQuery(sql, ref parametry, false);

            }
            catch (Exception e)
            {
                // Errors from the audit write or the UPDATE are audited here and reported as false
                // instead of propagating.
                ASAudit.Write(aKodNotifikace, e);
                retBool = false;
            }
            return retBool;
        }
    }
}
