/*
 * Builds the prefilled itinerary rows (a DataTableSlcPrubeh) for a business trip. GetData first
 * tries to reuse the rows of a related trip: either the given parent trip, or the smallest
 * sluz_cesty.ev_cislo with slc_prub rows whose par_ev_cislo equals this trip's ev_cislo. When the
 * given parent has the same os_cislo, the reused dates are shifted so they start at dat_od. When
 * nothing can be reused, GetDataDleHlavicky derives the rows from the header values by picking a
 * local and a main transport code. It then hands off to Predvyplneni_Letadlo for categories L and
 * P, or to Predvyplneni_Simple, which adds border-crossing rows using the transit countries from
 * PrestupniZeme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Sluzebky {
    public class SlcPrubehPredvypln {
        /// <summary>
        /// Returns the itinerary rows for trip ev_cislo. A positive par_ev_cislo names a parent
        /// trip; otherwise a related trip is looked up. Reused rows are returned as loaded unless
        /// the parent has the same os_cislo, in which case their dates are moved. With no reusable
        /// rows, the header arguments build a fresh table.
        /// </summary>
        public static DataTableSlcPrubeh GetData(decimal os_cislo, int ev_cislo, int par_ev_cislo, DateTime dat_od, string cas_od, DateTime dat_do, string cas_do, string poc_misto, string kon_misto, string cil, string cil_zeme, string druh_dopr) {
            DataTableSlcPrubeh data = null;
            // Set only in the par_ev_cislo branch, so rows found by the lookup in the else branch
            // keep their original dates.
            bool jeSoucasti = false;

            // Spojovaci cesta existuje
            if (par_ev_cislo > 0) {
                // Loads the itinerary rows of the given parent trip; both loads pass 0 as the
                // second argument.
                data = SlcPrubeh.Select(par_ev_cislo, 0);

                // Je soucasti sluzebni cesty
                jeSoucasti = SlcHlavicka.OsCislo(par_ev_cislo) == os_cislo;

            }
            // Pripad kdy vstup je zadosti na delku saze
            else {
                // Dotaz na jeho zadost
                var parametry = new ParametryPrikazu() { new VelmeZo("ev_cislo", ev_cislo) };
                // par_ev_cislo is overwritten with the query result; when it is not positive, data
                // stays null and the header-derived prefill is used.
                par_ev_cislo = SqlPrikaz.ExecuteScalar<int>("select min(sluz_cesty.ev_cislo) from sluz_cesty, slc_prub where sluz_cesty.ev_cislo=slc_prub.ev_cislo and par_ev_cislo=@ev_cislo", 0, ref parametry);
                // Je slc antry vypracovana
                if (par_ev_cislo > 0) {
                    data = SlcPrubeh.Select(par_ev_cislo, 0);
                }
            }

            // Both a null table (no related trip found) and an empty one fall through to the
            // header-derived prefill.
            if (data != null && data.Rows.Count > 0) {
                if (jeSoucasti) {
                    // Offset in days between the first row's datum and dat_od, as given by
                    // F_DateTime.DaysAfter. The first row in table order is treated as the trip
                    // start, so the order of the loaded rows matters.
                    long DatRozdil = F_DateTime.DaysAfter((DateTime)data.Rows[0]["datum"], dat_od);
                    if (DatRozdil != 0) {
                        for (int i = 0; i < data.Rows.Count; i++) {
                            // Every row moves by the same offset, which keeps the day gaps between
                            // steps; e.g. an offset of 3 turns rows dated the 10th and 12th into
                            // the 13th and 15th.
                            data.Rows[i]["datum"] = ((DateTime)data.Rows[i]["datum"]).AddDays(DatRozdil);
                            //pro nesoucast sr zmena hodnot idoprav, tady uz nejsou vstupem doprav ale pokud je jich VICE, tak se musi vice doprav radit, tady bereme jen prvni, pozdeji uplatnime
                            string dop = data.Rows[i]["dopr_prost"].ToString();
                            if (!jeSoucasti) {
                                if (dop == "AUV" || dop == "NAV" || dop == "MOV") data.Rows[i]["dopr_prost"] = "AUC";
                            }
                        }
                    }
                }
            }
            // Vyplni z hodnot hlavickoveho radku
            else {
                // Reached only when nothing could be reused; the rows come purely from the header
                // arguments, and os_cislo and ev_cislo play no part.
                data = GetDataDleHlavicky(dat_od, cas_od, dat_do, cas_do, poc_misto, kon_misto, cil, cil_zeme, druh_dopr);
            }

            return data;
        }

        /// <summary>
        /// Normalises the header inputs, then picks two codes from the comma-separated druh_dopr:
        /// dopr_auto for the local legs and dopr_hlavni for the main leg. The main leg's category
        /// decides which prefill layout is built.
        /// </summary>
        private static DataTableSlcPrubeh GetDataDleHlavicky(DateTime dat_od, string cas_od, DateTime dat_do, string cas_do, string poc_misto, string kon_misto, string cil, string cil_zeme, string druh_dopr) {
            // S vysledek primo pouziti
            string dopr_auto = "";
            // Becomes the first code in druh_dopr whose category is L or P, and stays empty if
            // there is none.
            string dopr_hlavni = "";
            // Category from SlcCisDruhDopr.GetKat; it is assigned on each loop pass and looked up
            // again below when no L or P code was found.
            string dopr_hlavni_kat = "";

            // Vstupy upravy
            if (string.IsNullOrEmpty(cil_zeme)) {
                // Pokud neni vyplnena zeme cile, zajistit nastaveni z tuzemska
                cil_zeme = SlcCisZemi.TUZEMSKO();
            }

            // cil, poc_misto and kon_misto are each cut to their first 40 characters before being
            // written into rows; shorter values pass unchanged.
            if (cil.Length > 40) {
                cil = cil.Substring(0, 40);
            }

            if (poc_misto.Length > 40) {
                poc_misto = poc_misto.Substring(0, 40);
            }

            if (kon_misto.Length > 40) {
                kon_misto = kon_misto.Substring(0, 40);
            }

            // Pokud by doprav bylo vice, vybrat prednostne auto, letadlo, cokoliv krome v.o., az jako posledni v.o.
            // dopr_auto  AUV, AUS, TAX
            if (druh_dopr.Contains("AUV"))
                dopr_auto = "AUV";
            else if (druh_dopr.Contains("AUS"))
                dopr_auto = "AUS";
            else if (druh_dopr.Contains("TAX"))
                dopr_auto = "TAX";
            else if (druh_dopr.Contains("MHD"))
                dopr_auto = "MHD";

            // Smycka nad dopravami
            foreach (string sl_dopr in druh_dopr.Split(',')) {
                // Zjisteni jeho kategorie
                dopr_hlavni_kat = SlcCisDruhDopr.GetKat(sl_dopr);
                // Only the first L or P code is kept as the main transport, because the empty
                // check below skips later ones.
                if (dopr_hlavni_kat == "L" || dopr_hlavni_kat == "P") {
                    if (string.IsNullOrEmpty(dopr_hlavni)) {
                        dopr_hlavni = sl_dopr;
                    }
                }
                else {
                    // dopr_auto is filled here only when the precedence chain above matched none
                    // of AUV, AUS, TAX or MHD. That chain tests the whole string with Contains, so
                    // for "TAX,AUS" it picks AUS even though TAX comes first.
                    if (string.IsNullOrEmpty(dopr_auto)) {
                        dopr_auto = sl_dopr;
                    }
                }
            }

            // Without an L or P code, the local code doubles as the main transport, and its own
            // category is looked up so the branch below follows it.
            if (string.IsNullOrEmpty(dopr_hlavni)) {
                dopr_hlavni = dopr_auto;
                dopr_hlavni_kat = SlcCisDruhDopr.GetKat(dopr_auto);
            }

            // Predvyplneni jinak pro letdalo a jinak pro zbytek
            if (dopr_hlavni_kat == "L" || dopr_hlavni_kat == "P") {
                // Plane/ship layout: no border rows, with local legs to and from the airport or
                // port added when needed.
                return Predvyplneni_Letadlo(dat_od, cas_od, poc_misto, cil, cil_zeme, dat_do, cas_do, kon_misto, dopr_auto, dopr_hlavni, dopr_hlavni_kat);
            }
            else {
                // Layout for the remaining categories, with border-crossing rows for a foreign
                // destination.
                return Predvyplneni_Simple(dat_od, cas_od, poc_misto, cil, cil_zeme, dat_do, cas_do, kon_misto, dopr_auto, dopr_hlavni, dopr_hlavni_kat);
            }
        }

        // Predvyplneni pro auto a MHD
        private static DataTableSlcPrubeh Predvyplneni_Simple(DateTime dat_od, string cas_od, string poc_misto, string cil, string cil_zeme, DateTime dat_do, string cas_do, string kon_misto, string dopr_small, string dopr_hlavni, string dopr_hlavni_kat) {
            DataTableSlcPrubeh data = new DataTableSlcPrubeh();
            string Tuzemsko = SlcCisZemi.TUZEMSKO();
            // A destination that differs from the home country (case-sensitive Equals) adds border
            // rows. cil_zeme is never empty when this is called from GetDataDleHlavicky, which
            // defaulted it.
            bool JeVystup = !string.IsNullOrEmpty(cil_zeme) && !Tuzemsko.Equals(cil_zeme);

            // Rows are appended in travel order. As the border rows show, the two country
            // arguments are the country left and the country entered.
            data.NewRow("O", dat_od, cas_od, poc_misto, Tuzemsko, Tuzemsko, dopr_small);

            List<string> zeme = null;

            if (JeVystup) {
                // The transit list is framed by the home and destination countries. E.g. transit
                // [A, B] gives [home, A, B, dest] and three outbound border rows: home→A, A→B,
                // B→dest. An unknown destination gives [home, dest] and one crossing each way.
                // PrestupniZeme builds its dictionary afresh on each call, so changing the
                // returned list touches no shared data.
                zeme = PrestupniZeme(cil_zeme);
                zeme.Insert(0, Tuzemsko);
                zeme.Add(cil_zeme);

                for (int i = 0; i < zeme.Count - 1; i++) {
                    data.NewRow("H", dat_od, "", "hraniční přechod", zeme[i], zeme[i + 1], dopr_hlavni);
                }
            }

            // Arrival at and departure from the destination both use the main transport; the stay
            // spans dat_od to dat_do.
            data.NewRow("P", dat_od, "", cil, cil_zeme, cil_zeme, dopr_hlavni);
            data.NewRow("O", dat_do, "", cil, cil_zeme, cil_zeme, dopr_hlavni);

            if (JeVystup) {
                // Walks the same list backwards on dat_do, so the return crossings mirror the
                // outbound ones.
                for (int i = zeme.Count - 1; i > 0; i--) {
                    data.NewRow("H", dat_do, "", "hraniční přechod", zeme[i], zeme[i - 1], dopr_hlavni);
                }
            }

            // Final arrival home with cas_do and the local transport. With transit [A, B], the
            // table holds ten rows in total.
            data.NewRow("P", dat_do, cas_do, kon_misto, Tuzemsko, Tuzemsko, dopr_small);

            return data;
        }

        // Predvyplneni pro letadlo a lod
        private static DataTableSlcPrubeh Predvyplneni_Letadlo(DateTime dat_od, string cas_od, string poc_misto, string cil, string cil_zeme, DateTime dat_do, string cas_do, string kon_misto, string dopr_small, string dopr_hlavni, string dopr_hlavni_kat) {
            DataTableSlcPrubeh data = new DataTableSlcPrubeh();
            string Tuzemsko = SlcCisZemi.TUZEMSKO();
            // Neni mozne si vynutit, ze doprava zacina na letisti nebo prisravu

            bool PolohaOdZacatku = (dopr_hlavni_kat == "L" && poc_misto.ToLower().Contains("letiště")) || (dopr_hlavni_kat == "P" && poc_misto.ToLower().Contains("přístav"));
            // Both checks lower-case the place and look for "letiště" under category L or
            // "přístav" under P. A start or end place that is already the airport or port needs no
            // local leg.
            bool PolohaDoKonce = (dopr_hlavni_kat == "L" && kon_misto.ToLower().Contains("letiště")) || (dopr_hlavni_kat == "P" && kon_misto.ToLower().Contains("přístav"));

            // Used as the place name of the inserted airport or port rows.
            string DestDaneho = (dopr_hlavni_kat == "L") ? "letiště" : "přístav";

            if (PolohaOdZacatku) {
                // When the start is already the airport or port, one departure row with the main
                // transport goes straight from the home country to cil_zeme.
                data.NewRow("O", dat_od, cas_od, poc_misto, Tuzemsko, cil_zeme, dopr_hlavni);
            }
            else {
                // Otherwise three rows: leave the start by local transport, arrive at the airport
                // or port, then depart it by main transport towards cil_zeme.
                data.NewRow("O", dat_od, cas_od, poc_misto, Tuzemsko, Tuzemsko, dopr_small);
                data.NewRow("P", dat_od, "", DestDaneho, Tuzemsko, Tuzemsko, dopr_small);
                data.NewRow("O", dat_od, "", DestDaneho, Tuzemsko, cil_zeme, dopr_hlavni);
            }

            data.NewRow("P", dat_od, "", cil, cil_zeme, cil_zeme, dopr_hlavni); // Musi se startovat na zemi kde se jeste nedorazi, kvuli Letiste, oprava pres variantu
            // The return leg leaves cil with countries cil_zeme → home, so this layout creates no
            // border rows.
            data.NewRow("O", dat_do, "", cil, cil_zeme, Tuzemsko, dopr_hlavni);

            if (PolohaDoKonce) {
                // When the end place is an airport or port, arriving there at cas_do ends the
                // table.
                data.NewRow("P", dat_do, cas_do, kon_misto, Tuzemsko, Tuzemsko, dopr_hlavni);
            }
            else {
                // Otherwise arrive at the airport or port by main transport, and a local leg then
                // reaches kon_misto. Depending on both ends, the table holds four to eight rows.
                data.NewRow("P", dat_do, "", DestDaneho, Tuzemsko, Tuzemsko, dopr_hlavni);
                data.NewRow("O", dat_do, "", DestDaneho, Tuzemsko, Tuzemsko, dopr_small);
                data.NewRow("P", dat_do, cas_do, kon_misto, Tuzemsko, Tuzemsko, dopr_small);
            }

            return data;
        }

        /// <summary>
        /// Returns the countries crossed, in order, between the home country and cilova_zeme.
        /// Predvyplneni_Simple uses list order for the outbound border rows and reverse order for
        /// the return.
        /// </summary>
        public static List<string> PrestupniZeme(string cilova_zeme) {
            List<string> lst = new List<string>();

            // Seznam zemi nasich a ostatnich uvedenych v Ministerskem vynosu, ktere se projizdeji kvuli cilove (z CHeskych zemi kam jsou predvyplneny dvojnasobne krajiny kterymi se projizdi)
            // Ctenar si vsimne ze se prechazim v rozsahu EU plus dolozene predpisy MInisterskho vynosu kterymi se neprojizdi
            Dictionary<string, List<string>> Exceptions = null;


            // Zakaznik.IsSR() selects a table with Slovak country names, and otherwise one with
            // Czech names. Both tables match keys ignoring letter case, so cilova_zeme must
            // otherwise be spelled exactly as a key.
            Exceptions = (Zakaznik.IsSR()) ? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase) {
                // Zeme Exception neuvedene v PF: Andorra, Belgie, Estonsko, Irsko, Itálie včetně Vatikánu a San Marina, Kosovo, Lucembursko, Monako
                { "Albánsko", new List<string>{"Maďarsko","Srbsko","Kosovo"}},
                { "Andorra", new List<string>{"Česko","Nemecko","Francúzsko"}},
                { "Belgicko", new List<string>{"Rakúsko","Nemecko"} },
                { "Bielorusko", new List<string>{ "Poľsko" } },
                { "Bosna a Hercegovina", new List<string>{ "Maďarsko", "Chorvátsko" } },
                { "Bulharsko", new List<string>{ "Maďarsko", "Rumunsko" } },
                { "Čierna Hora", new List<string>{ "Maďarsko", "Srbsko" } },
                { "Chorvátsko", new List<string>{ "Maďarsko" } },
                { "Dánsko", new List<string>{"Česko","Nemecko"} },
                { "Estónsko", new List<string>{"Poľsko","Litva","Lotyšsko"} },
                { "Fínsko", new List<string>{"Česko","Poľsko","Litva","Lotyšsko"} },
                { "Francúzsko", new List<string>{"Rakúsko","Nemecko"} },
                { "Írsko", new List<string>{"Rakúsko","Nemecko","Belgicko","Francúzsko","Spojené kráľovstvo"} },
                { "Taliansko", new List<string>{"Rakúsko"} },
                { "Kosovo", new List<string>{"Maďarsko","Srbsko"} },
                { "Litva", new List<string>{ "Poľsko" } },
                { "Lotyšsko", new List<string>{ "Poľsko", "Litva" } },
                { "Luxembursko", new List<string>{"Rakúsko","Nemecko"} },
                { "Macedónsko", new List<string>{ "Maďarsko", "Srbsko"}  },
                { "Moldavsko", new List<string>{ "Maďarsko", "Ukrajina"} },
                { "Monako", new List<string>{"Rakúsko","Taliansko"} },
                { "Holandsko", new List<string>{"Česko","Nemecko"} },
                { "Nórsko", new List<string>{"Česko","Nemecko","Dánsko","Švédsko"} },
                { "Portugalsko a Azory", new List<string>{"Rakúsko","Taliansko","Francúzsko","Španielsko a Kanárské ostrovy"} },
                { "Rumunsko", new List<string>{ "Maďarsko" } },
                { "Rusko", new List<string>{ "Poľsko", "Bielorusko" } },
                { "Grécko", new List<string>{ "Maďarsko", "Srbsko" , "Macedónsko" } },
                { "San Maríno", new List<string>{"Rakúsko","Taliansko"} },
                { "Slovinsko", new List<string>{"Rakúsko"} },
                {"Srbsko",new List<string>{ "Slovensko", "Maďarsko" }},
                { "Španielsko a Kanárské ostrovy", new List<string>{"Rakúsko","Taliansko","Francúzsko"} },
                { "Švédsko", new List<string>{"Česko","Nemecko","Dánsko"} },
                {"Švajcarsko", new List<string>{"Rakúsko"}},
                {"Vatikán", new List<string>{"Rakúsko","Taliansko"}},
                {"Spojené kráľovstvo", new List<string>{"Rakúsko","Nemecko","Francúzsko"}}
            }
            :
            // Zeme Exception neuvedene v PF:  Belgie, Estonsko, Itálie včetně Vatikánu a San Maria, Kosovo, Lucembursko, Monako
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase) {
                { "Albánie", new List<string>{"Rakousko","Slovinsko","Chorvatsko","Bosna a Hercegovina","Černá Hora"}},
                { "Andorra", new List<string>{"Německo","Francie"}},
                { "Belgie", new List<string>{"Německo"} },
                { "Bělorusko", new List<string>{ "Polsko" } },
                { "Bosna a Hercegovina", new List<string>{ "Rakousko", "Slovinsko", "Chorvatsko" } },
                { "Bulharsko", new List<string>{ "Slovensko","Maďarsko", "Rumunsko" } },
                { "Černá Hora", new List<string>{ "Slovensko","Maďarsko", "Srbsko" } },
                { "Chorvatsko", new List<string>{ "Rakousko","Slovinsko" } },
                { "Dánsko", new List<string>{"Německo"} },
                { "Estonsko", new List<string>{"Polsko","Litva","Lotyšsko"} },
                { "Finsko", new List<string>{"Německo","Dánsko","Švédsko"} },
                { "Francie", new List<string>{"Německo"} },
                { "Irsko", new List<string>{"Německo","Belgie","Francie","Velká Británie"} },
                { "Itálie", new List<string>{"Rakousko"} },
                { "Itálie včetně Vatikánu a San Marina", new List<string>{"Rakousko"} },
                { "Kosovo", new List<string>{"Rakousko","Slovinsko","Chorvatsko","Bosna a Hercegovina","Černá Hora","Srbsko"} },
                { "Litva", new List<string>{ "Polsko" } },
                { "Lotyšsko", new List<string>{ "Polsko", "Litva" } },
                { "Lucembursko", new List<string>{"Německo"} },
                { "Maďarsko", new List<string>{"Slovensko"} },
                { "Severní Makedonie", new List<string>{ "Slovensko", "Maďarsko", "Srbsko" } },
                { "Moldavsko", new List<string>{ "Slovensko","Maďarsko", "Ukrajina"} },
                { "Monako", new List<string>{"Německo","Francie"} },
                { "Nizozemsko", new List<string>{"Německo"} },
                { "Norsko", new List<string>{"Německo","Dánsko","Švédsko"} },
                { "Portugalsko", new List<string>{"Německo","Francie","Španělsko"} },
                { "Rumunsko", new List<string>{ "Slovensko","Maďarsko" } },
                { "Rusko", new List<string>{ "Polsko", "Bělorusko" } },
                { "Řecko", new List<string>{ "Slovensko","Maďarsko", "Srbsko" , "Severní Makedonie" } },
                { "San Marino", new List<string>{"Rakousko","Itálie"} },
                { "Slovinsko", new List<string>{"Rakousko"} },
                {"Srbsko",new List<string>{ "Slovensko", "Maďarsko" }},
                { "Španělsko", new List<string>{"Německo","Francie"} },
                { "Švédsko", new List<string>{"Německo","Dánsko"} },
                {"Švýcarsko", new List<string>{"Německo"}},
                {"Ukrajina", new List<string>{"Slovensko","Polsko"}},
                {"Vatikán", new List<string>{"Rakousko","Itálie"}},
                {"Velká Británie", new List<string>{"Německo","Nizozemsko","Belgie","Francie"}}
            };

            List<string> outVal;
            // A destination missing from the table returns the empty list created above, meaning
            // no transit countries.
            if (Exceptions.TryGetValue(cilova_zeme, out outVal))
                lst = outVal;

            return lst;
        }
    }
}
