/*
 * Sends workflow notification e-mails. PrepareAndSend turns each Str_workfl_proc into an AdresatPT
 * and fills its Oznamitele through DoplnitAdresaty. SeskupitPodleOznamitelu then merges the items
 * into one AdresatSeskupeno per recipient and Stav. OdeslatNotifikaci sends one message per group,
 * with the body built by CreateMailBody. Typ, fixed at construction, decides the subject text,
 * whether lists of import types are tracked, and whether UPOZORNENI copies also go to an
 * administrator address. IdPozTypyImportu is instance state that PrepareAndSend sets before
 * grouping reads it.
 */
using System;
using System.Collections.Generic;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using System.Linq;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class NotifikacePT
    {

        /// <summary>
        /// Oznámení o změně stavu požadavků.
        /// </summary>
        public NotifikacePT(DateTime obdobi, string poznamka)
            : this(obdobi, TypNotifikacePT.ZMENASTAVU, poznamka)
        {
        }

        /// <summary>
        /// Poznamka defaults to empty text, and CreateMailBody treats empty text as no note.
        /// </summary>
        public NotifikacePT(DateTime obdobi, TypNotifikacePT typ, string poznamka = "")
        {
            Obdobi = obdobi;
            Poznamka = poznamka;
            Typ = typ;
        }

        /// <summary>
        /// Outside the assembly these three values can only be set through the constructor.
        /// IdPozTypyImportu, by contrast, is public, and PrepareAndSend overwrites it on every
        /// call.
        /// </summary>
        public DateTime Obdobi { get; internal set; }
        public TypNotifikacePT Typ { get; internal set; }
        public string Poznamka { get; internal set; }
        public Dictionary<int, string> IdPozTypyImportu { get; set; }

        /// <summary>
        /// The list itself is never reassigned, so ref only passes the same list. Each item's
        /// Oznamitele is extended in place, so a second call appends the WorkflAdresat numbers
        /// again.
        /// </summary>
        public static void DoplnitAdresaty(ref List<AdresatPT> aa_adresati)
        {
            foreach (var item in aa_adresati)
            {
                List<decimal> list = WorkflAdresat.GetOsCislaOznamitelu(item.IdPoz);
                item.Oznamitele.AddRange(list);
            }
        }

        /// <summary>
        /// Groups items by recipient number and Stav, and adds each item's OsCislo_WORKLF_HL to the
        /// group of every number in its Adresati. For example, A with Adresati [5] and B with
        /// Adresati [5,7], both with Stav S, give group 5/S holding [A,B] and group 7/S holding
        /// [B].
        /// </summary>
        public List<AdresatSeskupeno> SeskupitPodleAdresatu(List<AdresatPT> aa_adresati)
        {
            List<AdresatSeskupeno> toReturn = new List<AdresatSeskupeno>();
            foreach (var item in aa_adresati)
            {
                foreach (var adr in item.Adresati)
                {
                    // Faze is not part of the key. Items with the same Stav but a different Faze
                    // therefore share one group, which keeps the Faze of the item that created it.
                    int index = toReturn.FindIndex(aa => aa.Adresat == adr && aa.Stav == item.Stav);
                    if (index == -1)
                    {
                        AdresatSeskupeno adresatSeskupeno = new AdresatSeskupeno();
                        adresatSeskupeno.Adresat = adr;
                        adresatSeskupeno.OsCislaPodriz.Add(item.OsCislo_WORKLF_HL);
                        adresatSeskupeno.Stav = item.Stav;
                        adresatSeskupeno.Faze = item.Faze;
                        toReturn.Add(adresatSeskupeno);
                    }
                    else
                    {
                        toReturn[index].OsCislaPodriz.Add(item.OsCislo_WORKLF_HL);
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Same grouping as SeskupitPodleAdresatu, but over Oznamitele. For IMPORT notifications
        /// each group also keeps SeznamImportu, a comma-separated list of import types taken from
        /// IdPozTypyImportu by IdPoz.
        /// </summary>
        public List<AdresatSeskupeno> SeskupitPodleOznamitelu(List<AdresatPT> aa_adresati)
        {
            List<AdresatSeskupeno> toReturn = new List<AdresatSeskupeno>();
            foreach (var item in aa_adresati)
            {
                foreach (var adr in item.Oznamitele)
                {
                    int index = toReturn.FindIndex(aa => aa.Adresat == adr && aa.Stav == item.Stav);
                    if (index == -1)
                    {
                        AdresatSeskupeno adresatSeskupeno = new AdresatSeskupeno();
                        adresatSeskupeno.Adresat = adr;
                        adresatSeskupeno.OsCislaPodriz.Add(item.OsCislo_WORKLF_HL);
                        adresatSeskupeno.Stav = item.Stav;
                        adresatSeskupeno.Faze = item.Faze;
                        if (Typ == TypNotifikacePT.IMPORT)
                            adresatSeskupeno.SeznamImportu = IdPozTypyImportu?.GetValueOrNull(item.IdPoz);
                        toReturn.Add(adresatSeskupeno);
                    }
                    else
                    {
                        toReturn[index].OsCislaPodriz.Add(item.OsCislo_WORKLF_HL);
                        if (Typ == TypNotifikacePT.IMPORT)
                        {
                            List<string> nove = new List<string>();
                            List<string> nove2 = new List<string>();
                            if (!string.IsNullOrEmpty(toReturn[index]?.SeznamImportu))
                                nove = toReturn[index].SeznamImportu.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                            string novy2 = IdPozTypyImportu?.GetValueOrNull(item.IdPoz);
                            if (!string.IsNullOrEmpty(novy2))
                                nove2 = novy2.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                            // Only types present in both lists survive, trimmed and deduplicated
                            // by Intersect. For example, "A, B" merged with "B,C" gives "B". If
                            // either side is empty the result is empty text, and the list then
                            // stays empty for every later item in that group.
                            var unique = nove.Intersect(nove2).ToList();
                            toReturn[index].SeznamImportu = string.Join(",", unique);
                        }
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// An explicit aEmail takes precedence. Otherwise the address comes from GetEmailProAgendu,
        /// with GetEmailDoPrace as the fallback. If neither yields an address, nothing is sent and
        /// no error is raised.
        /// </summary>
        public void OdeslatNotifikaci(AdresatSeskupeno adr_sesk, DateTime obdobi, string aEmail = "")
        {
            string email = string.Empty;
            if (!string.IsNullOrEmpty(aEmail))
                email = aEmail;
            else
            {
                email = Pracovnik.GetEmailProAgendu(adr_sesk.Adresat, 20);
                if (string.IsNullOrEmpty(email)) // pokud neni nastaven email pro agendu Modul OH, pouzije se jeho emailu do prace
                    email = Pracovnik.GetEmailDoPrace(adr_sesk.Adresat);
            }
            string typ = string.Empty;
            // Any Typ not listed here leaves the subject ending in "Modul odměňování-" with
            // nothing after it.
            if (Typ == TypNotifikacePT.INICIALIZACE)
                typ = "spuštění modulu odměňování";
            else if (Typ == TypNotifikacePT.ZMENASTAVU)
                typ = "změna stavu";
            else if (Typ == TypNotifikacePT.IMPORT)
                typ = "import souborů";
            else if (Typ == TypNotifikacePT.UPOZORNENI)
                typ = "upozornění na řešení";
            if (!string.IsNullOrEmpty(email))
            {
                if (Parametry.ParametrCti("EmailZpusobOdeslani") == "p"
                    && string.IsNullOrEmpty(Parametry.ParametrCti("Email SMTP")))
                    return; // neni definovan SMTP server - nelze odeslat mail ne
                var body = CreateMailBody(adr_sesk, obdobi);
                var msg = new TMailMessage(new TMailAddress(email,
                    Pracovnik.CeleJmeno(adr_sesk.Adresat, "{titul} {jmeno} {prijmeni}{titul_za}")),
                    "Modul odměňování-" + typ);
                msg.SetBody(body);
                // A send failure is rethrown with the recipient's number and address, and the
                // original exception is kept as InnerException.
                try
                {
                    msg.Send();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Při odesílání emailu zaměstnanci s os. číslem {adr_sesk.Adresat} a emailem {email} došlo k chybě", ex);
                }
            }
        }

        /// <summary>
        /// Because ForEach stops at the first exception, one failed send skips the remaining
        /// groups. For UPOZORNENI, after all the regular sends, a second pass sends every group
        /// again to EmailSpravceUpozorneni when that parameter is set, so the administrator gets
        /// one copy per group.
        /// </summary>
        public void OdeslatNotifikaci(List<AdresatSeskupeno> adr, DateTime obdobi)
        {
            adr.ForEach(aa => OdeslatNotifikaci(aa, obdobi));
            if (Typ == TypNotifikacePT.UPOZORNENI)
            {
                string emailSpravce = Parametry.ParametrCti("EmailSpravceUpozorneni");
                if (!string.IsNullOrEmpty(emailSpravce))
                    adr.ForEach(aa => OdeslatNotifikaci(aa, obdobi, emailSpravce));
            }

        }

        public TMailBody CreateMailBody(AdresatSeskupeno adr_sesk, DateTime obdobi)
        {
            string pozad = "[%Schvalování - modul odměňování%]";
            var body = new TMailBody(pozad, 0);
            body.OP1T = "Schvalovatel";
            body.OP1 = Pracovnik.OsCisloCeleJmeno(adr_sesk.Adresat);
            body.OP2T = "Stav";
            WorkflowStavy wfs = new WorkflowStavy(42, true);
            body.OP2 = wfs.GetStavText(adr_sesk.Stav, adr_sesk.Faze);
            string kmen_str = string.Empty;
            // Each KmenStr is followed by ", ", so OP3 ends with that separator. Duvod below is
            // trimmed and does not.
            adr_sesk.OsCislaPodriz.ForEach(aa => kmen_str = kmen_str + Pracovnik.KmenStr(aa) + ", ");
            body.OP3T = "Kmenová střediska";
            body.OP3 = kmen_str;
            body.Pozadavek = pozad + ": " + obdobi.ToString("MMMM yyyy");
            body.PokynyT = "Pokyny";
            List<Str_workfl_email_pozn> list = WorkflowMaster.GetEmailPozn(42, adr_sesk.Faze, adr_sesk.Stav);
            // Only the first note returned is used. Its Key, when non-empty, replaces the default
            // "Pokyny" heading.
            if (list.Count > 0)
            {
                if (!string.IsNullOrEmpty(list[0].Key))
                    body.PokynyT = list[0].Key;
                body.Pokyny = list[0].Value;
            }
            body.DuvodT = "Zaměstnanci";
            if (!string.IsNullOrEmpty(Poznamka))
            {
                body.Poznamka = Poznamka;
                // The import types are added only when Poznamka is non-empty, Typ is IMPORT and
                // the group has a SeznamImportu.
                if (Typ == TypNotifikacePT.IMPORT && !string.IsNullOrEmpty(adr_sesk?.SeznamImportu))
                    body.Poznamka += ", typy importů: " + adr_sesk?.SeznamImportu;
            }
            string seznam = string.Empty;
            adr_sesk.OsCislaPodriz.ForEach(aa => seznam = seznam + Pracovnik.CeleJmeno(aa) + ", ");
            body.UrlOdkaz = AlriDor.Funkce.Parametr_cti.Get("portal_url") + "/ZakSpec/ModulOdmenovani.aspx?dbname=" + Uri.EscapeDataString(Globals.DBName);
            // Groups built by the Seskupit methods always hold at least one number, so seznam ends
            // with ", ", and Left removes those two characters. For example, "X, Y, " becomes "X,
            // Y".
            body.Duvod = seznam.Left(seznam.Length - 2);
            return body;
        }

        /// <summary>
        /// Does nothing for a null or empty list. typy must be stored before grouping because
        /// SeskupitPodleOznamitelu reads it. Passing null clears any value left by an earlier call.
        /// </summary>
        public void PrepareAndSend(List<Str_workfl_proc> lst, Dictionary<int, string> typy = null)
        {
            if (lst == null || lst.Count == 0)
                return;
            IdPozTypyImportu = typy;
            List<AdresatPT> adr = new List<AdresatPT>();
            // Adresati stays empty here. Only Oznamitele is filled, by DoplnitAdresaty.
            lst.ForEach(aa => adr.Add(new AdresatPT
            {
                IdPoz = aa.id_poz,
                Stav = aa.stav,
                Faze = aa.faze,
                OsCislo_WORKLF_HL = new workfl_hl(aa.id_poz).GetOsCislo()
            }));
            DoplnitAdresaty(ref adr);

            List<AdresatSeskupeno> oznamitele = SeskupitPodleOznamitelu(adr); // notifikace do e-mailu pro manazery a podrizene, kteri maji v modulu odmenovani notifikace zaskrtnute

            OdeslatNotifikaci(oznamitele, Obdobi);
        }
    }

    /// <summary>
    /// The constructor ensures OsCislaPodriz is non-null, which the grouping code relies on when it
    /// adds numbers.
    /// </summary>
    public class AdresatSeskupeno
    {
        public AdresatSeskupeno()
        {
            OsCislaPodriz = new List<decimal>();
        }
        public decimal Adresat { get; set; }
        public string Stav { get; set; }
        public int Faze { get; set; }
        public string SeznamImportu { get; set; }
        public List<decimal> OsCislaPodriz
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both lists are created in the constructor so that DoplnitAdresaty and the grouping loops can
    /// use them without null checks.
    /// </summary>
    public class AdresatPT
    {
        public AdresatPT()
        {
            Adresati = new List<decimal>();
            Oznamitele = new List<decimal>();
        }
        public decimal OsCislo_WORKLF_HL { get; set; }
        public short CisloPom_WORKFL_HL { get; set; }
        public int IdPoz { get; set; }
        public string Stav { get; set; }
        public int Faze { get; set; }
        public List<decimal> Adresati { get; set; } // uzivatel, ktery bude notifikovany
        public List<decimal> Oznamitele { get; set; } // seznam adresatu s notifikaci v ESTAT, ktere se bude posilat mail - manager nebo znamitel prislusneho zamestnance
    }

}
