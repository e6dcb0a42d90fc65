/*
 * Works out who should receive a notification for each row of a DataTable of employees, where a
 * row gives a personal number and, optionally, an employment number. The chosen relation decides
 * who that is: the employee himself, his superiors, his subordinates or workflow addressees.
 * GetPrijemci first groups the source rows under a text key "personal number,employment number"
 * for each related person, looking up relations as of today. It then turns each key into final
 * recipients, using GetPrijemciZastupy to bring in deputies for every relation except the employee
 * one. The result maps each recipient's personal number to the source employments he is notified
 * about.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.Systemizace;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

namespace AlriDor.AS.ASClasses
{
    /// <summary>
    /// Has only static methods and nested types, so no state is shared between calls.
    /// </summary>
    public class NotificationsRecipients
    {
        /// <summary>
        /// Members 0 to 5 are numbered implicitly. Several later members are aliases with the same
        /// numeric value, so GetPrijemci handles each alias exactly like the member it equals.
        /// </summary>
        public enum EVztahyAdresatu
        {
            [Description("Žádný")]
            Zadny,
            [Description("Nadřízení")]
            Nadrizeni,
            [Description("Přímí nadřízení")]
            PrimiNadrizeni,
            [Description("Zaměstnanec")]
            Zamestnanec,
            [Description("Přímí podřízení")]
            PrimiPodrizeni,
            [Description("Podřízení")]
            Podrizeni,
            /// <summary>
            /// In GetPrijemci this member takes its property condition from aVztahAdresatuParam,
            /// which is wrapped as [vd_atr=...] before the workflow lookup.
            /// </summary>
            [Description("Nadřízení s vlastností PM")]
             [HelpDescription("Nejbližší nadřízený jež má (nebo nemá) určitou hodnotu vlastnosti pracovního místa. (např. 106:ano, 106!přeskočit).")]
            NadrizeniVlastnostPM = 9,
            /// <summary>
            /// Each superior receives the employments of his subordinates.
            /// </summary>
            [Description("Nadřízení s podřízenými")]
            NadrizenyA1PodrizenyA2 = 10,
            /// <summary>
            /// RadkyVRozsahu and Vystup_Z_Ub_Dotazu equal Zamestnanec (3), so they reach the
            /// Zamestnanec branch and skip deputies. ViceStupnuNadrizenychPodrizenych equals 10 and
            /// shares the Nadrizeni branch.
            /// </summary>
            Nadrizeny = Nadrizeni,
            PrimyNadrizeny_Kmen_Alternat = PrimiNadrizeni,
            ViceStupnuNadrizenychPodrizenych = NadrizenyA1PodrizenyA2,
            RadkyVRozsahu = Zamestnanec,
            Vystup_Z_Ub_Dotazu = Zamestnanec,
            nadrizeny_zamestnance_v_datu_ref = Nadrizeni,
            /// <summary>
            /// GetPrijemci has no branch for this value or for JeSpravceSobNebo, so rows with
            /// either relation add no keys and the result comes back empty.
            /// </summary>
            Stredisko = 16,
            JeSpravceSobNebo = 32
        }

        /// <summary>
        /// Holds a longer help text for an enum member next to its Description. The text is fixed
        /// at construction and only read back through Value.
        /// </summary>
        public class HelpDescription : Attribute
        {
            readonly string _value;

            public HelpDescription(string aText)
            {
                _value = aText;
            }

            public string Value
            {
                get { return _value; }
            }
        }

        /// <summary>
        /// Returns a map from each recipient's personal number to the source employments he is
        /// notified about. The column at aIndexOsCislo must convert to decimal in every row.
        /// aIndexCisloPom is optional, and aTaskId is used only by the deputy lookup.
        /// </summary>
        public static Dictionary<decimal, List<OSC_POMER>> GetPrijemci(int? aTaskId, EVztahyAdresatu aVztahAdresatu, int aIndexOsCislo, int? aIndexCisloPom, DataTable aData, string aVztahAdresatuParam = null)
        {
            // Intermediate map keyed by the related person's "osCislo,cisloPom" text, with "null"
            // when the employment number is unknown; each value lists the source rows that lead to
            // that person.
            var 
            zakResult = new Dictionary<string, List<OSC_POMER>>();
            var result = new Dictionary<decimal, List<OSC_POMER>>();
            var objStrukturaOrganizace = new StrukturaOrganizace();
            EVztahyAdresatu vztah = aVztahAdresatu;
            // The flag is cleared inside the loop only for Zamestnanec and its aliases. With an
            // empty table it stays true, but there is nothing left to resolve.
            bool bZahrnoutZastupy = true;
            switch (vztah)
            {
                // Zadny returns the empty map at once, without reading aData.
                case EVztahyAdresatu.Zadny:
                    return result;
            }

            foreach (DataRow row in aData.Rows)
            {
                decimal? osCislo = null;
                short? cisloPom = null;
                object ditem0 = row[aIndexOsCislo];
                // A conversion error is swallowed and leaves osCislo null, which leads to the
                // exception below naming the column index. A DBNull cell fails the conversion in
                // the same way.
                try { osCislo = Convert.ToDecimal(ditem0); } catch { }
                if (osCislo == null)
                {
                    throw new InvalidOperationException($"Ve sloupci s indexem {aIndexOsCislo} nenalezena očekávaná číselná hodnota osobního čísla.");
                }
                if (aIndexCisloPom != null)
                {
                    object ditem1 = row[aIndexCisloPom.Value];
                    // Unlike the personal number, an unreadable employment number is not an error;
                    // the row goes on with Cislo_pom null.
                    try { cisloPom = Convert.ToInt16(ditem1); } catch { }
                }
                OSC_POMER 
                op = new OSC_POMER() { Os_cislo = osCislo.Value, Cislo_pom = cisloPom};
                switch (vztah)
                {
                    // The employee himself is the recipient. A repeated pair keeps only its first
                    // row, so rows (100,1) and (100,1) give one entry.
                    case EVztahyAdresatu.Zamestnanec:
                        bZahrnoutZastupy = false;
                        string key = string.Format("{0},{1}", op.Os_cislo, op.Cislo_pom != null ? op.Cislo_pom.ToString() : "null");
                        if(!zakResult.ContainsKey(key))
                        {
                            zakResult.Add(key, new List<OSC_POMER> {op });
                        }
                        break;
                    // Each subordinate found today becomes a key, and this row is appended to its
                    // list without a duplicate check. The Podrizeni branch below differs only in
                    // one flag passed to the lookup.
                    case EVztahyAdresatu.PrimiPodrizeni:
                        List<StrPracPom> lstrAuxPP = new List<StrPracPom>();
                        List<string> lstrHistoriePrenosu = new List<string>();
                        NajdiPodrizeneZam.get(op.Os_cislo, DateTime.Today, ref lstrAuxPP, true, ref lstrHistoriePrenosu, false, true, 0);
                        foreach (StrPracPom item in lstrAuxPP)
                        {
                            string podrKey = string.Format("{0},{1}", item.OsCislo, item.CisloPom);

                            if (zakResult.ContainsKey(podrKey))
                            {
                                zakResult[podrKey].Add(op);
                            }
                            else
                            {
                                zakResult.Add(podrKey, new List<OSC_POMER> { op });
                            }
                        }
                        break;
                    case EVztahyAdresatu.Podrizeni:
                        List<StrPracPom> lstrAuxP = new List<StrPracPom>();
                        List<string> lstrHistoriePrenosuVse = new List<string>();
                        NajdiPodrizeneZam.get(op.Os_cislo, DateTime.Today, ref lstrAuxP, true, ref lstrHistoriePrenosuVse, false, false, 0);
                        foreach (StrPracPom item in lstrAuxP)
                        {
                            string podrKey = string.Format("{0},{1}", item.OsCislo, item.CisloPom);

                            if (zakResult.ContainsKey(podrKey))
                            {
                                zakResult[podrKey].Add(op);
                            }
                            else
                            {
                                zakResult.Add(podrKey, new List<OSC_POMER> { op });
                            }
                        }
                        break;
                    // Direct superiors are keyed by their own employment number. The Exists check
                    // stops the same source employment from being listed twice under one superior.
                    case EVztahyAdresatu.PrimiNadrizeni:
                        List<int> listAuxPN = new List<int>();
                        foreach (OSC_POMER item in objStrukturaOrganizace.NajdiPrimeNadrizene(op, null, DateTime.Today, out listAuxPN, false, true, true))
                        {
                            string podrKey = string.Format("{0},{1}", item.Os_cislo, item.Cislo_pom != null ? item.Cislo_pom.ToString() : "null");

                            if (zakResult.ContainsKey(podrKey))
                            {
                                if (!zakResult[podrKey].Exists(x => x.Os_cislo == op.Os_cislo && x.Cislo_pom == op.Cislo_pom))
                                    zakResult[podrKey].Add(op);
                            }
                            else
                            {
                                zakResult.Add(podrKey, new List<OSC_POMER> { op });
                            }
                        }
                        break;
                    // Both relations use the same superior lookup by personal and employment
                    // number, so here NadrizenyA1PodrizenyA2 behaves exactly like Nadrizeni.
                    case EVztahyAdresatu.Nadrizeni:
                    case EVztahyAdresatu.NadrizenyA1PodrizenyA2:
                        List<StrPracPom> l = new List<StrPracPom>();
                        NajdiNadrizenaMista.GetNadrizeneZam(op.Os_cislo, op.Cislo_pom, DateTime.Today, l);
                        foreach (StrPracPom item in l)
                        {
                            string podrKey = string.Format("{0},{1}", item.OsCislo, item.CisloPom);

                            if (zakResult.ContainsKey(podrKey))
                            {
                                zakResult[podrKey].Add(op);
                            }
                            else
                            {
                                zakResult.Add(podrKey, new List<OSC_POMER> { op });
                            }
                        }
                        break;
                    case EVztahyAdresatu.NadrizeniVlastnostPM:
                        List<Adresat> lal = new List<Adresat>();
                        // The parameter text becomes the vd_atr condition. Each addressee
                        // definition read for it is expanded into lal, which collects results
                        // across definitions through the ref argument.
                        string hVd_atr = $"[vd_atr={aVztahAdresatuParam}]";
                        foreach(Str_workfl_adresat i in WorkflAdresat.NactiHodnotu(WorkflAdresat.AdresatPro_vd_atr(0, op, null, hVd_atr, DateTime.Today)))
                        {
                            WorkflAdresat.GetAdresati(null, AdresatZdrojVolani.Testovaci, ref lal, i, op, null, null);
                        }
                        foreach (Adresat a in lal)
                        {
                            // Addressees carry only a personal number, so the key uses "null" and
                            // the second phase treats the employment number as unknown.
                            string podrKey = string.Format("{0},null", a.OsCislo);

                            if (zakResult.ContainsKey(podrKey))
                            {
                                if (!zakResult[podrKey].Exists(x => x.Os_cislo == op.Os_cislo && x.Cislo_pom == op.Cislo_pom))
                                    zakResult[podrKey].Add(op);
                            }
                            else
                            {
                                zakResult.Add(podrKey, new List<OSC_POMER> { op });
                            }
                        }
                        break;
                }
            }

            // Second phase: each key is split back into its personal and employment number, and
            // "null" becomes a null employment number.
            foreach (var key in zakResult)
            {
                var tmpOsCislo = key.Key.Split(',');
                var osCislo = Convert.ToDecimal(tmpOsCislo[0]);
                short? cisloPom = tmpOsCislo[1] != "null" ? Convert.ToInt16(tmpOsCislo[1]) : default(short?);
                // Each recipient from GetPrijemciZastupy receives the key's source list. An
                // existing entry gains only employments not yet present, compared by personal and
                // employment number, so a deputy returned twice does not duplicate rows.
                if (bZahrnoutZastupy)
                {
                    foreach (var zastup in GetPrijemciZastupy(aTaskId, osCislo, cisloPom))
                    {
                        if (result.ContainsKey(zastup))
                        {
                            foreach (var val in key.Value)
                                if (!result[zastup].Exists(x => x.Os_cislo == val.Os_cislo && x.Cislo_pom == val.Cislo_pom))
                                    result[zastup].Add(val.Clone<OSC_POMER>());
                        }
                        else
                            result.Add(zastup, key.Value.Clone<List<OSC_POMER>>());
                    }
                }
                else
                {
                    // Without deputies the recipient is the person himself, and his employments
                    // merge: rows (100,1) and (100,2) give result[100] = [(100,1),(100,2)].
                    if (result.ContainsKey(osCislo))
                    {
                        foreach (var val in key.Value)
                            if (!result[osCislo].Exists(x => x.Os_cislo == val.Os_cislo && x.Cislo_pom == val.Cislo_pom))
                                result[osCislo].Add(val.Clone<OSC_POMER>());
                    }
                    else
                        result.Add(osCislo, key.Value.Clone<List<OSC_POMER>>());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the personal numbers that should receive a notification meant for the given
        /// person: his deputies and, depending on their oznam values, himself. aTaskId is set on
        /// the deputy lookup object.
        /// </summary>
        private static List<decimal> GetPrijemciZastupy( int? aTaskId, decimal aOsCislo, short? aCisloPom)
        {
            List<decimal> lResult = new List<decimal>();
            bool bPrijemceJeVlastni = false;

            decimal           lOsCislo = aOsCislo;
            short? lCisloPom = aCisloPom;
            Prtl_zastup       zz = new Prtl_zastup() { AS_Uloha = aTaskId };
            // Deputies are read for the current moment, and only entries whose zastupovany equals
            // the person are used.
            List<Str_zastup>  lzz = zz.GetZastupce(lOsCislo, DateTime.Now,"1");
            foreach(var z in lzz)
            {
                decimal? loscislo = z.zastupovany;
                if (loscislo == lOsCislo)
                {
                    // With oznam "1" the deputy and the person both receive it; with "3" only the
                    // person does; with any other value only the deputy does. For example, deputy
                    // 200 with "2" gives [200], and with "1" gives [200, 100].
                    if (z.oznam == "1" || z.oznam == "3")
                    {
                        bPrijemceJeVlastni = true;
                    }
                    if (z.oznam!="3")
                    { 
                        lResult.Add(z.zastupce);
                    }
                }
            };
            // With no employment number, the employment valid today is looked up and used if one
            // exists.
            if (!lCisloPom.HasValue)
            {
                if (Funkce.Prac_pom.Platny_Pomer_Den(lOsCislo, DateTime.Today, out short poradi))
                    lCisloPom = poradi;
            }
            if (lCisloPom.HasValue)
            {

                // Deputies for that employment's workplace today are added under the same oznam
                // rules but without the zastupovany filter. lzz is replaced here, so the later
                // count checks this list whenever a workplace was found.
                int lMisto = Funkce.Prac_pom.Get_id_mista_den(lOsCislo, lCisloPom.Value, System.DateTime.Today);
                if (lMisto > 0)
                {
                    lzz = zz.GetZastupceZaMisto(lMisto);
                    foreach (var z in lzz)
                    {
                        if (z.oznam == "1" || z.oznam == "3")
                        {
                            bPrijemceJeVlastni = true;
                        }
                        if (z.oznam != "3")
                        {
                            lResult.Add(z.zastupce);
                        }
                    }
                }
            }
            // The person is also kept when the last list read is empty (the workplace list if one
            // was read, otherwise the personal list). So person 100 with no entries gives [100].
            if (bPrijemceJeVlastni || lzz.Count == 0)
                lResult.Add(lOsCislo);
            return lResult;
        }
    }
}
