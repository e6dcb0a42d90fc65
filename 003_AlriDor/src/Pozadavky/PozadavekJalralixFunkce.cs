/*
 * Finds the projects a worker booked attendance time on within a period, together with each
 * project's manager, and e-mails those managers asking them to approve the hours.
 * CreateAndSendEmailsManagerum drives the flow. It calls ProjektyVObdobi, skips projects already
 * handled in the current workflow step unless they were sent back for correction, and passes each
 * remaining project to CreateAndSendEmail. CreateAndSendEmail picks the recipient from its kam
 * argument and gets the text from CreateEmailBody. CreateEmailBody translates its fixed phrases
 * through a helper class loaded by reflection from the WebControls assembly, then fills the body
 * according to the request state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Email;
using AlriDor.Extensions;

namespace AlriDor.Pozadavky {
    /// <summary>
    /// Funkce souvisejici se schvalovanim projektovych hodin
    /// </summary>
    public class PozadavekJalralixFunkce {
        /// <summary>
        /// Funkce vráti projekty, na kterých pracovník pracuje v zadaném období
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"></param>
        /// <returns></returns>
        public static List<StrProjektManager> ProjektyVObdobi(decimal os_cislo, Int16 cislo_pom, DateTime obdobi) {
            List<StrProjektManager> lstprojekty = new List<StrProjektManager>();
            // The period runs from obdobi itself to the value PosledniDenMinuta gives for it. Both
            // ends are formatted by DateTimeToString15 and compared to A.cas as string literals in
            // the between clause.
            string sysdatuminterval = F_DateTime.DateTimeToString15(obdobi);
            string sysdatuminterval_kon = F_DateTime.DateTimeToString15(obdobi.PosledniDenMinuta());

            // distinct keeps one row per project and manager pair, so many time records on the
            // same project give a single entry; rows without a project are excluded.
            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(
                    "select distinct A.prac_str,B.osc_pmob " +
                    " from v_dch_casy A, vyr_zakazky B " +
                    " where A.prac_str=B.projekt " +
                    " and A.cas between '" + sysdatuminterval + "' and '" + sysdatuminterval_kon + "' " +
                    " and A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                    " and A.cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                    " and A.prac_str is not null", null)) {
                while (dataReader.Read()) {
                    StrProjektManager projektmanager;
                    // Project codes are trimmed. The manager number stays nullable, and
                    // CreateAndSendEmailsManagerum skips projects whose manager is null.
                    projektmanager.Projekt = GetNullOrData.GetString(dataReader, 0).Trim();
                    projektmanager.Manager = GetNullOrData.GetDecimal(dataReader, 1);

                    lstprojekty.Add(projektmanager);
                }
                dataReader.Close();
            }
            return lstprojekty;
        }


        #region Business manager functions

        /// <summary>
        /// Rozesle email projektovym managerum projektu, na kterych pracovnik v obdobi pracoval
        /// a na kterych jeste hodiny neschvalovali nebo je vratili k oprave.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="obdobi"></param>
        /// <param name="stav"></param>
        public static void CreateAndSendEmailsManagerum(int id_poz,
                                             DateTime obdobi,
                                             string stav,
                                             decimal os_cislo_dochazky,
                                             Int16 cislo_pom_dochazky,
                                             ref bool projekty_vyplneny) {
            // Projects without a manager get no mail but still count toward projekty_vyplneny
            // below.
            List<StrProjektManager> projekty = ProjektyVObdobi(os_cislo_dochazky, cislo_pom_dochazky, obdobi);

            foreach (var projektmanager in projekty) {
                var x = projektmanager;
                if (x.Manager != null) {
                    // The process record is looked up again for each project from id_poz; its id
                    // limits the "schvalproj" records to the current step of the request.
                    Str_workfl_proc stav_pozadavku = workfl_proc.NaplnStrukturuPodlePredPosl(id_poz);
                    List<Str_workfl_zazn_tab> zprac_schval = workfl_zazn.RetrieveProjekt(id_poz, "schvalproj", x.Projekt, stav_pozadavku.id);
                    // Email nebudu zasílat, pokud už manažer na projektu hodiny schvaloval.
                    if (zprac_schval.Count == 0) {
                        CreateAndSendEmail(obdobi, stav, x.Projekt, os_cislo_dochazky, x.Manager.Value,
                            "", "man");
                    } else if (zprac_schval.Count > 0 && zprac_schval[0].string1 == "opravit") {
                        // A manager who already acted is mailed again only when the first returned
                        // record has string1 equal to "opravit"; any other value means no mail.
                        // Both branches send the same message.
                        CreateAndSendEmail(obdobi, stav, x.Projekt, os_cislo_dochazky, x.Manager.Value,
                            "", "man");
                    }
                }
            }
            // True when at least one project was found in the period, whether or not any mail went
            // out; with no projects the flag becomes false.
            projekty_vyplneny = (projekty.Count > 0);
        }


        /// <summary>
        /// Posle email managerum, kdyz se deje neco dulezitego
        /// </summary>
        /// <param name="stav"></param>
        /// <param name="projekt"></param>
        /// <param name="os_cislo_dochazky"></param>
        /// <param name="os_cislo_manager"></param>
        /// <param name="poznamka"></param>
        public static void CreateAndSendEmail(DateTime obdobi, string stav, string projekt, decimal os_cislo_dochazky,
            decimal os_cislo_manager, string poznamka, string kam) {
            // man - projektovy manazer, zam - zamestnanec
            if (kam == "man") {
                // Only the exact values "man" and "zam" send anything; any other kam returns
                // without a mail. kam is also passed on and ends up as the body's Param.
                VariantaMailu var = VariantaMailu.VyzvaAdresatovi;
                string vmPropertyManagera = Pracovnik.GetEmailDoPrace(os_cislo_manager);
                TMailBody mailBodyProManager = CreateEmailBody(obdobi, stav, projekt,
                        os_cislo_dochazky, poznamka, kam);
                TMailMessage emailZam = new TMailMessage(vmPropertyManagera,
                    "VALSANO Portál - Žádost o schválení hodin na projektu",
                    "", var);
                emailZam.SetBody(mailBodyProManager);
                emailZam.Send();
            } else if (kam == "zam") {
                VariantaMailu var = VariantaMailu.VyzvaAdresatovi;
                string adresa = Pracovnik.GetEmailDoPrace(os_cislo_dochazky);
                TMailBody mailBodyProZamest = CreateEmailBody(obdobi,
                    stav, projekt, os_cislo_dochazky, poznamka, kam);
                TMailMessage emailMan = new TMailMessage(adresa,
                    "VALSANO Portál - Žádost o opravu hodin na projektu",
                    "", var);
                emailMan.SetBody(mailBodyProZamest);
                emailMan.Send();
            }
        }

        /// <summary>
        /// Pripravi text mailu:
        /// </summary>
        /// <param name="stav"></param>
        /// <param name="projekt"></param>
        /// <param name="os_cislo_dochazky"></param>
        /// <param name="poznamka"></param>
        /// <param name="smer"></param>
        public static TMailBody CreateEmailBody(DateTime obdobi, string stav, string projekt, decimal os_cislo_dochazky, string poznamka, string smer) {
            // WebControlHelper is reached by reflection, so the WebControls assembly must be
            // loadable at run time. The type needs a public parameterless constructor and a public
            // ZmenaTextu(string) method, otherwise GetType or GetMethod yields null and the
            // following calls throw.
            Type csmWebControlHelper = Assembly.Load("WebControls")
                            .GetType("AlriDor.WebControls.WebControlHelper");
            Type[] parameterTypes = new Type[1] { typeof(string) };
            var instanza = Activator.CreateInstance(csmWebControlHelper);

            MethodInfo method = instanza.GetType().GetMethod("ZmenaTextu", parameterTypes);

            object[] parametersArray = new object[] { "" };

            string[] tx = {"[%VALSANO Portál%]","[%Schválení docházky - projektových hodin%]",
                                "[%prosím opravit%]","[%Žádám o schválení%]",
                                "[%Nový%]","[%Schválení požadavku%]",
                                "[%Zamítnutí požadavku%]","[%Vaše docházka za období%]",
            					"[%byla schválena%]","[%byla zamítnuta%]","[%_Diskuse%]",
                                "[%Žádost o schválení projektových hodin%]" ,
            					"[%Žádost o opravu projektových hodin%]"};

            // Each phrase is replaced in place by its translation, so the indices used below refer
            // to translated texts. The one-element argument array is reused for every Invoke call.
            for (int i = 0; i < tx.Length; i++) {
                parametersArray[0] = tx[i];
                tx[i] = (string)method.Invoke(instanza, parametersArray);
            }

            string typ = tx[1];
            TMailBody mail = new TMailBody(typ, os_cislo_dochazky);

            // Example: an obdobi in March gives "03", then the culture's date separator, then the
            // four-digit year, because "/" in a custom format string is replaced by the current
            // culture's separator.
            string obd = obdobi.ToString("MM/yyyy");
            mail.Pozadavek = typ + ": " + obd;

            // States are matched exactly. "potvrzeny" and "opraveny" share a branch, and an
            // unknown state leaves Udalost empty and Detail unset.
            if (stav == "novy") {
                mail.Udalost = tx[4];
                mail.Detail = tx[1] + " " + obd + ".";
            } else if (stav == "potvrzeny" || stav == "opraveny") {
                mail.Udalost = tx[1] + " " + obd + ".";
                mail.Detail = tx[11] + " " + projekt;
            } else if (stav == "opravit") {
                mail.Udalost = tx[1] + " " + obd + ".";
                mail.Detail = tx[12] + " " + projekt + " " + tx[2];
            } else if (stav == "schvaleny") {
                mail.Udalost = tx[5];
                mail.Detail = tx[7] + " " + obd + " " + tx[8] + ".";
            } else if (stav == "zamitnuty") {
                mail.Udalost = tx[5];
                mail.Detail = tx[7] + " " + obd + " " + tx[9] + "," + tx[2] + ".";
            } else {
                mail.Udalost = "";
            }
            mail.Poznamka = poznamka;
            mail.Vlozeno = DateTime.Today;
            mail.Param = smer;
            return mail;
        }
        #endregion Business manager functions
    }
}
