/*
 * Helpers for the notification server. They find notification classes by reflection and start a
 * prepare and a core timer on a notification object, with the interval taken from its priority.
 * They also e-mail a single message, build a map of supervisors to their subordinates, and collect
 * ids of unsent messages for a notification type. MakeTimersOfImplemented relies on the static
 * notification list in Objects and initialises it on first use. Most failures are reported by
 * constructing AsServerException objects instead of letting exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.AS.ASClasses;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using System.Timers;

namespace ASServer
{
    internal class Maker
    {
        /// <summary>
        /// Converts a priority value into a Timer interval in milliseconds; a priority of 30
        /// becomes 30000 ms.
        /// </summary>
        internal const int _CMILISEC = 1000;
        #region Metody pro ciselnik notifikaci

        /// <summary> Metoda vyhlada vsechny notifikace - tridy, ktere implementuji 'INotifImplementedToAS' </summary>
        public List<Type> FindImplementedNotif()
        {
            List<Type> listOfType = new List<Type>();
            
            // Matches by the interface name string through GetInterface, so any type in the
            // executing assembly that implements an interface with that name is returned.
            IEnumerable<Type> result = from n in Assembly.GetExecutingAssembly().GetTypes().Select(n => n).Distinct()
                                       where n.GetInterface("INotifImplementedToAS") != null
                                       select n;
            foreach (Type inType in result)
            {
                listOfType.Add(inType);  
            }

            return listOfType;
        }
        [Obsolete("Metoda byla přesunuta do 'NotifInfoData.cs'")]
        public List<Type> FindImplementedNotif<T>()
        {
            List<Type> listOfType = new List<Type>();
            Assembly assemblyInfo = Assembly.GetExecutingAssembly();
            var derivedType = typeof(T);

            // The type T itself is excluded, but interfaces and abstract types assignable to T are
            // still returned along with concrete classes.
            var result = from n in assemblyInfo.GetTypes().Select(n => n).Distinct()
                         where n != (Type)derivedType && (derivedType).IsAssignableFrom(n)
                         select n;
            foreach (Type inType in result)
            {
                listOfType.Add(inType);
            }

            return listOfType;
        }
        /// <summary> Metoda nastavi 'Timery' pro zjisteni stavu notifikaci </summary>
        internal void MakeTimersOfImplemented(Objects.ENotifikaceInfoKod aKod, object aNotif, DateTime aStartTime)
        {
            try
            {
                int kod = (int)aKod;
                #region Podminka inicializace objektu 'NotifInfo' - jakmile projdu, tak uz se objekt neinicializuje znovu
                // The shared list is initialised only while it is null or empty; if initialisation
                // fails, the method returns before touching the database or any timer.
                if (Objects.listNotifInfos == null || Objects.listNotifInfos.Count() == 0)
                {
                    if (Objects.InitNotifInfos())
                    {
                        new AsServerException("Došlo k nastavení časovačů.", null, null, System.Diagnostics.EventLogEntryType.Information);
                    }
                    else
                    {
                        new AsServerException("Došlo k neúspešnému nastavení časovačů.", null, null, System.Diagnostics.EventLogEntryType.Warning);
                        return;
                    }
                }
                #endregion
                // nastavovani hodnoty 'spustit' na cas startu
                if (Objects.listNotifInfos != null && Objects.listNotifInfos.Count() > 0)
                {
                    // Only the first entry with a matching code is used; if none matches, the
                    // update is skipped but timers are still set up below.
                    Objects.NotifikaceInfo notifInfo = Objects.listNotifInfos.FirstOrDefault(x => x.Kod == kod);

                    // The start time is written only for entries with positive priority whose code
                    // is not handled by the newer start logic.
                    if (notifInfo != null && notifInfo.Priorita > 0 && !SpolecnaCast.PouzitNovouLogikuSpousteni.Contains(kod))
                    {
                        // A missing interval unit or unit count marks a one-shot notification, and
                        // only that case gets its start time written.
                        if (notifInfo.JednotkaIntevalu == null || notifInfo.PocetJednotek == null) // jednorazove_jednoduche
                        {
                            string timeString = F_DateTime.DateTimeToString17(aStartTime);
                            SqlPrikaz.ExecuteNonQuery(@"UPDATE cis_notifikaci SET spustit = '" + timeString + "' WHERE kod = " + kod, true);
                        }
                    }
                }
                // These two codes get the start-time update above but never receive timers.
                if (aKod == Objects.ENotifikaceInfoKod.N014PrenosDoSap)
                {
                    return;
                }
                if (aKod == Objects.ENotifikaceInfoKod.N099SablonovaciSystem)
                {
                    return;
                }
                #region Nastaveni prepare timeru
                System.Timers.Timer prepareTimer = null;
                try
                {
                    prepareTimer = new System.Timers.Timer();
                }
                catch (Exception exc)
                {
                    // The exception object is created, not thrown, so the method continues with a
                    // null timer, and the interval check below then skips it.
                    new AsServerException("Prepare timer pro kod = " + kod + " se nepodařilo získat.", exc);
                }
                double priorPrepare;
                try
                {
                    // If reading the priority fails, the interval falls back to 0, which also
                    // leaves the timer unstarted.
                    priorPrepare = Objects.GetPrioritaNotifikaceSKodem(kod: aKod) * _CMILISEC;
                }
                catch (Exception exc)
                {
                    priorPrepare = 0;
                    new AsServerException("Pro kod = " + kod + " se nepodařilo nastavit časovač - prepare.", exc);
                }
                // A zero or negative interval leaves the created timer unassigned and unstarted.
                if (prepareTimer != null && priorPrepare > 0)
                {
                    // The cast requires aNotif to implement INotifImplementedToAS; otherwise the
                    // InvalidCastException is caught by the outer handler and no core timer is
                    // set.
                    prepareTimer.Interval = priorPrepare;
                    ((INotifImplementedToAS)aNotif).prepareTimer = prepareTimer;
                    ((INotifImplementedToAS)aNotif).prepareTimer.Start();
                }
                #endregion
                #region Nastaveni coreTimeru
                System.Timers.Timer coreTimer = null;
                try
                {
                    coreTimer = new System.Timers.Timer();
                }
                catch (Exception exc)
                {
                    new AsServerException("Core timer pro kod = " + kod + " se nepodařilo získat.", exc);
                }
                double priorCore;
                try
                {
                    // Uses the same priority as the prepare timer, so both timers run at the same
                    // interval.
                    priorCore = Objects.GetPrioritaNotifikaceSKodem(kod: aKod) * _CMILISEC;
                }
                catch (Exception exc)
                {
                    priorCore = 0;
                    new AsServerException("Pro kod = " + kod + " se nepodařilo nastavit časovač - core.", exc);
                }
                if (coreTimer != null && priorCore > 0)
                {
                    coreTimer.Interval = priorCore;
                    ((INotifImplementedToAS)aNotif).coreTimer = coreTimer;
                    ((INotifImplementedToAS)aNotif).coreTimer.Start();
                }
                #endregion
            }
            catch (Exception exc)
            {
                // Any unexpected failure is only reported; the caller gets no indication through
                // the void return.
                new AsServerException(exc);
            }

        }
        #endregion
        #region Odeslani zprav
        /// <summary> Metoda odesle dodanou zpravu
        /// <para>Pokud je 'odesilatel' prazdna pouzije se z Objects =  sendFromAdr + "," + sendFromName</para>
        /// <para>Pokud je 'modifiedPredmet' prazdna pouzije se predmet ze zadane zpravy</para> </summary>
        internal static bool SendZpravy(Zprava zprava, string modifiedPredmet = null, string odesilatel = null)
        {
            string err;
            string info = string.Empty;
            byte[] blobData = null;
            // Only null falls back to the message's subject; an empty string is used as given.
            string predmet = modifiedPredmet != null ? modifiedPredmet : zprava.Predmet; // pokud chcem modifikovat 'Predmet' mailu
            if (string.IsNullOrWhiteSpace(odesilatel))
            {
                // The default sender is built as address and display name joined by a comma, the
                // form passed on to SendMessage.
                odesilatel = Objects.sendFromAdr + "," + Objects.sendFromName;
            }

            if (zprava.Telo_id != null)
            {
                // Without a body id, info stays empty and the mail is sent with an empty body.
                info = SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + zprava.Telo_id, 65001, 1);
            }
            string predmetZeSablony = "";
            if (!AlriDor.Globals.DbJeOstra)
            {
                // Mail sent from a non-production database gets this prefix on the subject, so
                // test messages can be told apart.
                predmetZeSablony = "Testovací databáze: ";
            }
            // The plain-text body is converted to HTML before sending, and SendMessage is told the
            // body is HTML.
            info = Objects.TransformTextEmailToHtmlEmail(info);
            bool result;
            if (!string.IsNullOrWhiteSpace(zprava.Adresa))
            {
                TMailMessage.SendMessage(Objects.sendHost, (int)Objects.smtpPort, Objects.sendUser,
                    Objects.sendPassword, "", Objects.sendSSL, odesilatel, zprava.Adresa,
                    predmetZeSablony + predmet, info, blobData, true, Objects.sendEncoding.WebName,
                    new string[] { }, new string[] { }, null, null, false,
                    false, 3, out err);
                // The send error text from SendMessage is handed to Verificate, and its return
                // value becomes the result of this method.
                result = zprava.Verificate(err);
            }
            else
            {
                // With no recipient address nothing is sent, and the message is verified with a
                // fixed error text instead.
                result = zprava.Verificate("Není vyplněný příjemce");
            }
            return result;
        }
        #endregion
        //tato metoda vrati Dictionary ve tvaru, kde klicem je unikatni cislo zamestnance, ktery je zaroven misrem
        //a hodnotou je List<decimal> kde jsou jeho zamestante (os. cisla) podrizeni a cim je podrizeny daneho Mistra
        [Obsolete("Tuto metodu již nepoužívat.")]
        public static Dictionary<decimal, List<decimal>> SeznamOsCiselMistruAJehoPrimychPodrizenych(int? aTaskId)
        {
            Dictionary<decimal, List<decimal>> dicOsCiselAPodrizeni = new Dictionary<decimal, List<decimal>>();
            var zamestnanci = Pracovnici.SeznamZam("a", null, false);
            // The result is keyed by leader personal number, and each value is a list of OSC_POMER
            // employment records.
            var vedouci = NotificationsRecipients.GetPrijemci(aTaskId, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.ViceStupnuNadrizenychPodrizenych, 0, null, zamestnanci);
            foreach (var vedouc in vedouci)
            {
                decimal osCislo = vedouc.Key;
                foreach (OSC_POMER pod in vedouc.Value)
                {
                    // Leaders whose list is empty never get a key, so the result holds only
                    // supervisors with at least one subordinate.
                    if (dicOsCiselAPodrizeni.ContainsKey(osCislo))
                    {
                        dicOsCiselAPodrizeni[osCislo].Add(pod.Os_cislo);
                    }
                    else
                    {
                        dicOsCiselAPodrizeni.Add(osCislo, new List<decimal> { pod.Os_cislo });
                    }
                }
            }
            return dicOsCiselAPodrizeni;
        }

        #region Znovu vytvoreni NOTIFIKACI

        internal static List<int> GetZpravyIds(Objects.ENotifikaceInfoKod typNotifikace, DateTime? dateNotifikace, bool onlyActive = true)
        {
            List<int> result = new List<int>();
            try
            {
                short? aAktualizovano = null;
                if (onlyActive)
                {
                    // When onlyActive is false, the value stays null and is passed on like that in
                    // place of 1.
                    aAktualizovano = 1;
                }
                List<Notif> notifikaceList = new Notifikace(null, ((int)typNotifikace).ToString(), null, dateNotifikace, null, null, null, null, aAktualizovano, false, false).ListNotifikaci;
                List<Zprava> zpravyList = new List<Zprava>();
                foreach (Notif notifikace in notifikaceList)
                {
                    int notifId = notifikace.Id;
                    // Each notification is queried again by its id, and it is processed only when
                    // exactly one record comes back.
                    List<Notif> listNotif = new Notifikace(notifId, ((int)typNotifikace).ToString(), null, dateNotifikace, null, null, null, null, aAktualizovano, false, false).ListNotifikaci;
                    if (listNotif.Count == 1)
                    {
                        Notif batch = listNotif.ElementAt(0);
                        // pro některé notifikace nepotřebujeme kotrolovat změny v evidovaných hodnotách
                        if (typNotifikace != Objects.ENotifikaceInfoKod.N036KonciPlatnostLekarskeProhlidky && typNotifikace != Objects.ENotifikaceInfoKod.N034KonciPlatnostVzdelavaciAktivity && typNotifikace != Objects.ENotifikaceInfoKod.N065KonecZkusebniDobyPodrizeneho && typNotifikace != Objects.ENotifikaceInfoKod.N066NastupNovehoPodrizeneho && typNotifikace != Objects.ENotifikaceInfoKod.N019KonecZkusebniDoby)
                        {
                            // Kontrola receives notifId by reference, so the id used for the
                            // message lookup below may differ from notifikace.Id.
                            batch.Kontrola(ref notifId);
                        }
                        // Only unsent messages from dateNotifikace onward are fetched for the
                        // notification.
                        List<Zprava> zprava = Zpravy.ZpravyList(null, null, aNotifikaceId: notifId, null, null, null, null, null, aOdeslano: 0, aOdKdy: dateNotifikace);
                        if (typNotifikace == Objects.ENotifikaceInfoKod.N001VyplatniListky)
                        {
                            for (int x = 0; x < zprava.Count; x++)
                            {
                                if (zprava[x].Odeslano != null)
                                {
                                    // Messages with a sent timestamp are deleted and taken out of
                                    // the list, and x is decremented so the element shifted into
                                    // that index is not skipped.
                                    Zpravy.Delete(zprava[x].Id);
                                    zprava.Remove(zprava[x]);
                                    x--;
                                }
                            }
                            if (zprava.Count > 1)
                            {
                                // All but the first remaining message are deleted from storage;
                                // with three unsent messages, the second and third are deleted and
                                // only the first is kept.
                                for (int x = 1; x <= zprava.Count - 1; x++)
                                {
                                    Zpravy.Delete(zprava[x].Id);
                                }
                            }
                            if (zprava.Count > 0)
                            {
                                zpravyList.Add(zprava[0]);
                            }
                        }
                        else
                        {
                            zpravyList.AddRange(zprava);
                        }
                    }
                }

                // The list of ids is filled only here, so an exception anywhere earlier makes the
                // catch return an empty list.
                result.AddRange(zpravyList.Select(z => z.Id));
                return result;
            }
            catch (Exception exc)
            {
                new AsServerException(exc);
                return result;
            }
        }
        #endregion
    }
}
