/*
 * Assembles the data of one workflow request (id_poz) from key/value entries in workfl_hodnoty.
 * Most scalar getters return the newly entered value and fall back to the matching "old_k_" value,
 * while the "Stary" getters return only the old one. Allowance and received-document lists are
 * merged from three sources: saved JSON entries, a cache keyed by the current user and request,
 * and mandatory items taken from workplace attributes or document tables. Allowances are also
 * compared with the employee's previous ones to mark each change, and savePriplCommands applies
 * grid batch edits onto that merged list before passing it to savePriplToCache.
 */
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Vml;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection.Emit;
using System.Web.DynamicData;
using Telerik.Web.UI;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Builds the allowance list shown for a request. Saved entries are overlaid by cached ones
        /// and completed with the workplace's mandatory allowances. Each entry is then matched by
        /// kod against the old allowances to fill castka_old and a change flag, and the list is
        /// sorted by kod and then by plati_od.
        /// </summary>
        public static List<priplatek> getPriplatky(int id_poz, int? id_pracmist = null, decimal? os_cislo = null, short? cislo_pom = null, DateTime? ke_dni = null)
        {
            // The key combines the current user and the request, so each user keeps separate
            // unsaved edits for the same request.
            string kc = "NZdataPripl_" + Globals.OsCisloAktUser + "_" + id_poz;
            List<priplatek> vcache = AlriDor.Data.CacheInfo.GetItemFromCache(kc) as List<priplatek> ?? (new List<priplatek>());

            // A missing or earlier date is raised to the current period, so old allowances whose
            // plati_do ends before that period are filtered out in getPriplatkyOld.
            ke_dni = ke_dni ?? Globals.AktObdobi;
            if (ke_dni < Globals.AktObdobi) { ke_dni = Globals.AktObdobi; } //protoze ukladam od aktualniho obdobi

            // Each saved allowance is stored as a separate JSON value under a key starting with
            // "priplatek_".
            List<priplatek> ret = workfl_hodnoty
                .GetSavedKeys(id_poz)
                .FindAll(x => x.StartsWith("priplatek_"))
                .Select(x => JsonConvert.DeserializeObject<priplatek>(workfl_hodnoty.GetString(id_poz, x)))
                .ToList();



            // Cached entries win over saved ones with the same kod. For example, saved kod 5 at
            // 100 and cached kod 5 at 120 leave only the cached 120.
            ret = ret.FindAll(m => !vcache.Exists(u => u.kod == m.kod));
            ret.AddRange(vcache);

            addPovinnePriplatky(id_pracmist, ref ret);

            // Passing 0 as id_poz turns into null, which makes getPriplatkyOld read the employee's
            // current allowances instead of the request's saved snapshot.
            List<priplatek> priplatky_old = getPriplatkyOld(os_cislo, cislo_pom, id_poz != 0 ? id_poz : (int?)null, ke_dni);

            if (priplatky_old != null)
            {
                // Old amounts are looked up by kod. Where no old entry matches, the existing
                // castka_old is kept.
                ret.ForEach(x => x.castka_old = priplatky_old?.FirstOrDefault(o => o.kod == x.kod)?.castka ?? x.castka_old);
                // Old allowances missing from the new list are appended with castka_old equal to
                // castka, so the flagging below normally leaves them unmarked.
                var rozdil = priplatky_old.FindAll(o => !ret.Exists(x => x.kod == o.kod));
                rozdil.ForEach(x => x.castka_old = x.castka);
                ret.AddRange(rozdil);
            }


            if (priplatky_old != null)
            {
                ret.ForEach(p =>
                {
                    priplatek o = priplatky_old.FirstOrDefault(x => x.kod == p.kod);

                    // Flags are "i" when there was no old amount, "d" when the new amount is
                    // empty, and "u" when the amount or validity dates differ. Example: old kod 5
                    // at 80 and new kod 5 at 100 gives "u". Entries that match get no flag.
                    if (p.castka_old == null)
                        p.zmena = "i";
                    else if (p.castka == null)
                        p.zmena = "d";
                    else if (p.castka != p.castka_old || (o != null && (o.plati_od != p.plati_od || o.plati_do != p.plati_do)))
                        p.zmena = "u";
                });
            }

            ret = ret.OrderBy(x => x.kod).ThenBy(x => x.plati_od).ToList();

            return ret;
        }

        /// <summary>
        /// Adds the workplace's mandatory allowances to the list, but only for codes it does not
        /// already contain, so values the user entered are kept. Nothing happens when id_pracmist
        /// is null.
        /// </summary>
        public static void addPovinnePriplatky(int? id_pracmist, ref List<priplatek> ret)
        {
            if (id_pracmist != null)
            {
                var save = ret;

                // Loads attributes 110 and 111 of the workplace that are valid today.
                PracMistAtrib pma = new PracMistAtrib(new List<int> { id_pracmist.Value }, new List<short> { 110, 111 }, null, DateTime.Now.Date, null, false);
                // Each attribute 111 supplies the amount, and the attribute it links to through
                // IdProvazani supplies the code. A null Hodnota yields 0 for either field.
                List<priplatek> povprip = pma.AtributyList.FindAll(x => x.Cislo == 111).Select(x =>
                {
                    pma.AtributyList.FirstOrDefault(m => m.Id == x.IdProvazani);

                    return new priplatek
                    {
                        kod = pma.AtributyList.FirstOrDefault(m => m.Id == x.IdProvazani).Hodnota?.TryParse<short>(out bool sucesscode) ?? 0,
                        castka = x.Hodnota?.TryParse<decimal>(out bool sucesscastka) ?? 0m,
                        plati_od = null,
                        plati_do = null
                    };
                }).ToList();

                povprip = povprip.FindAll(m => !save.Exists(u => u.kod == m.kod));
                save.AddRange(povprip);

                // save refers to the same list object as ret, so AddRange has already changed the
                // caller's list.
                ret = save;
            }
        }

        /// <summary>
        /// Returns the previous allowances. With a request id it reads the "old_priplatek_"
        /// snapshot, which can be empty but is not null, so the employee lookup is skipped. Without
        /// one it reads the employee's records and keeps only open-ended allowances or those with
        /// plati_do on or after ke_dni.
        /// </summary>
        private static List<priplatek> getPriplatkyOld(decimal? os_cislo, short? cislo_pom, int? id_poz, DateTime? ke_dni)
        {
            List<priplatek> ret = null;

            if (id_poz != null)
            {
                ret = workfl_hodnoty
                    .GetSavedKeys(id_poz.Value)
                    .FindAll(x => x.StartsWith("old_priplatek_"))
                    .Select(x => JsonConvert.DeserializeObject<priplatek>(workfl_hodnoty.GetString(id_poz.Value, x)))
                    .ToList();
            }

            if (ret == null && os_cislo != null && cislo_pom != null)
            {
                ret = Obecne.Priplatky.Get(os_cislo.Value, cislo_pom.Value)
                    .Select(x => new priplatek
                    {
                        kod = x.kod,
                        castka = x.castka,
                        plati_od = x.plati_od,
                        plati_do = x.plati_do
                    })
                    .ToList().FindAll(x => x.plati_do != null ? x.plati_do >= ke_dni : true);
            }

            // Callers always get a list, never null.
            return ret ?? new List<priplatek>();
        }

        public static int? getIdPracMist(int id_poz)
        {
            return workfl_hodnoty.GetInt32N(id_poz, "old_k_id_pracmist");
        }

        /// <summary>
        /// Returns the newly chosen workplace, or the original one when none was chosen.
        /// </summary>
        public static int? getIdNewPracMist(int id_poz)
        {
            return workfl_hodnoty.GetInt32N(id_poz, "id_pracmist") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_id_pracmist");
        }

        public static decimal? getOsCislo(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "os_cislo");
        }

        public static short? getCisloPom(int id_poz)
        {
            return workfl_hodnoty.GetInt16N(id_poz, "cislo_pom");
        }

        /// <summary>
        /// Returns null when the request has no personal number. cislo_pom may still be null inside
        /// a returned object.
        /// </summary>
        public override OSC_POMER OSC_POMER()
        {
            OSC_POMER ret = null;

            decimal? os = this.OsCisloPR();
            if(os != null)
            {
                short? cp = this.CisloPomPR();
                ret = new OSC_POMER
                {
                    Os_cislo = os.Value,
                    Cislo_pom = cp
                };
            }

            return ret;
        }

        public override decimal? OsCisloPR()
        {
           return getOsCislo(this.IdPoz);
        }

        public override short? CisloPomPR()
        {
            return getCisloPom(this.IdPoz);
        }

        public static DateTime? getPlatiOd(int id_poz)
        {
            return workfl_hodnoty.GetDateTimeN(id_poz, "plati_od");
        }

        /// <summary>
        /// Completes the received-document list with types required by the workplace (attribute
        /// 43), then with types required from everyone. Each type is added only once. Finally the
        /// list is limited to types offered for new workflows.
        /// </summary>
        private static void addPovinneDokumentyP(int? id_pracmist, ref List<dokument_p> ret)
        {
            var save = ret;

            //z pracovniho mista
            if (id_pracmist != null)
            {
                // Attribute values are trimmed so they compare equal to the stored type codes.
                PracMistAtrib pma = new PracMistAtrib(new List<int> { id_pracmist.Value }, new List<short> { 43 }, null, DateTime.Now.Date, null, false);
                List<PracovniMista.StrPracmistoVlastnost> attrs = pma.AtributyList;
                var povdok = attrs.Select(x => new dokument_p
                {
                    typ = x.Hodnota?.Trim()
                }).ToList();

                povdok = povdok.FindAll(m => !save.Exists(u => u.typ == m.typ));
                save.AddRange(povdok);
            }

            //ze spolecne
            var dok = SqlPrikaz.ExecuteCommand("SELECT id_druhu AS typ FROM dok_druhy_prijat WHERE vyzad_odvsech = 'A' AND nabizet_wf_novy = 1", true).ToList<dokument_p>();

            dok = dok.FindAll(m => !save.Exists(u => u.typ == m.typ));
            save.AddRange(dok);


            //zpetna kontrola jestli je nabizet_wf_novy = 1 (protoze pokud v pracovnim miste je i takovy co nemuze byt vybran)
            var jenProWFNovy = SqlPrikaz.ExecuteCommand("SELECT id_druhu AS typ FROM dok_druhy_prijat WHERE nabizet_wf_novy = 1", true).ToList<dokument_p>();
            // This filter also drops saved or cached documents whose type is not offered. FindAll
            // creates a new list, so the assignment through ref below is what passes the filtered
            // result to the caller.
            save = save.FindAll(x => jenProWFNovy.Exists(n => n.typ.Equals(x.typ)));


            ret = save;
        }

        /// <summary>
        /// Applies Telerik grid batch commands to the current merged allowance list, then stores
        /// the result. The stored list therefore also includes the old-only entries and the change
        /// flags computed by getPriplatky.
        /// </summary>
        public static void savePriplCommands(List<GridBatchEditingCommand> commands, int id_poz, int? id_pracmist, decimal? os_cislo, short? cislo_pom, DateTime? ke_dni)
        {

            var pripl = getPriplatky(id_poz, id_pracmist, os_cislo, cislo_pom, ke_dni);

            foreach (GridBatchEditingCommand c in commands)
            {
                switch (c.Type)
                {
                    case GridBatchEditingCommandType.Insert:
                    case GridBatchEditingCommandType.Update:
                        // The kod cell must hold a boxed short or null for this cast to succeed. A
                        // null kod becomes 0.
                        priplatek novy = new priplatek
                        {
                            kod = ((short?)c.NewValues["kod"]) ?? 0,
                            castka = c.NewValues["castka"]?.TryParse<decimal?>(),
                            plati_od = (DateTime?)c.NewValues["plati_od"],
                            plati_do = (DateTime?)c.NewValues["plati_do"]
                        };

                        // Rows without a code are ignored. Otherwise the row replaces any entry
                        // with the same kod, which keeps one entry per code.
                        if (novy.kod != 0)
                        {
                            pripl.RemoveAll(x => x.kod == novy.kod);
                            pripl.Add(novy);
                        }

                        break;
                    // Every other command type, in practice a delete, removes entries by the row's
                    // original kod.
                    default:
                        pripl.RemoveAll(x => x.kod == (short)c.OldValues["kod"]);
                        break;
                }
            }

            // Mandatory allowances are added back here, so deleting one restores it with the
            // workplace amount.
            addPovinnePriplatky(id_pracmist, ref pripl);

            savePriplToCache(id_poz, pripl);

    }

        /// <summary>
        /// Default tariff of a workplace from attribute 101 valid today. Returns null when that
        /// value is empty or not a decimal.
        /// </summary>
        public static decimal? getVychoziTarif(int id_pracmist)
        {
            decimal? ret = null;
            PracMistAtrib pma = new PracMistAtrib(new List<int> { id_pracmist }, new List<short> { 101 }, null, DateTime.Now.Date, null, false);
            string tr = pma.HodnotaAtributu(id_pracmist, 101);
            if (!string.IsNullOrEmpty(tr) && tr.Trim().TryParse<decimal>(out decimal tr1, false)) { ret = tr1; }
            return ret;
        }

        /// <summary>
        /// New tariff, or the old one when none was entered. The old value is read through
        /// GetInt32N here, while getStaryTarif reads it through GetDecimalN.
        /// </summary>
        public static decimal? getTarif(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "tarif") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_tarif");
        }

        public static decimal? getStaryTarif(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "old_k_tarif");
        }

        /// <summary>
        /// New personal allowance, falling back to the old value read as an integer.
        /// </summary>
        public static decimal? getOsPriplatek(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "os_hodn") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_os_hodn");

        }

        public static decimal? getOsCisloNew(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "os_cislo_new");
        }

        public static short? getCisloPomeruNew(int id_poz)
        {
            return workfl_hodnoty.GetInt16N(id_poz, "cislo_pom_new");
        }

        public static decimal? getStaryOsPriplatek(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "old_k_os_hodn");
        }

        /// <summary>
        /// New premium amount, falling back to the old one. The same new-then-old pattern applies
        /// to the premium type and the two allowances below.
        /// </summary>
        public static decimal? getCastkaPramii(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "prem_cast") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_prem_cast");
        }

        public static decimal? getStaraCastkaPramii(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "old_k_prem_cast");
        }
        private static short? getTypPremii(int id_poz)
        {
            return workfl_hodnoty.GetInt16N(id_poz, "typ_premii") ?? workfl_hodnoty.GetInt16N(id_poz, "old_k_typ_premii");
        }
        private static short? getStaryTypPremii(int id_poz)
        {
            return workfl_hodnoty.GetInt16N(id_poz, "old_k_typ_premii");
        }

        public static decimal? getPriplatekVedeni(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "pripl_vedeni") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_pripl_vedeni");

        }

        public static decimal? getStaryPriplatekVedeni(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "old_k_pripl_vedeni");
        }

        public static decimal? getPriplatekZvlastni(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "pripl_zvlastni") ?? workfl_hodnoty.GetInt32N(id_poz, "old_k_pripl_zvlastni");

        }

        public static decimal? getStaryPriplatekZvlastni(int id_poz)
        {
            return workfl_hodnoty.GetDecimalN(id_poz, "old_k_pripl_zvlastni");
        }

        /// <summary>
        /// Default personal allowance of a workplace from attribute 102, parsed the same way as the
        /// default tariff.
        /// </summary>
        public static decimal? getVychoziOsPriplatek(int id_pracmist)
        {
            decimal? ret = null;
            PracMistAtrib pma = new PracMistAtrib(new List<int> { id_pracmist }, new List<short> { 102 }, null, DateTime.Now.Date, null, false);
            string tr = pma.HodnotaAtributu(id_pracmist, 102);
            if (!string.IsNullOrEmpty(tr) && tr.Trim().TryParse<decimal>(out decimal tr1, false)) { ret = tr1; }

            return ret;
        }

        /// <summary>
        /// New employment type, or the old one when no new value is stored.
        /// </summary>
        public static string getDruhPomeru(int id_poz)
        {
            return workfl_hodnoty.GetString(id_poz, "druh_pom_j") ?? workfl_hodnoty.GetString(id_poz, "old_k_druh_pom_j");
        }

        public static DateTime? getPpDatumNastupu(int id_poz)
        {
            return workfl_hodnoty.GetDateTimeN(id_poz, "pp_datum_nastupu") ?? workfl_hodnoty.GetDateTimeN(id_poz, "old_k_pp_datum_nastupu");
        }

        /// <summary>
        /// Looks up the division and cost-centre group of a cost centre. Returns null for an empty
        /// code or when no row matches.
        /// </summary>
        public static object getDivize(string str)
        {
            if(!string.IsNullOrEmpty(str))
            {
                string cmd = @"SELECT d.cis_divize, d.naz_divize, ss.skup_str, ss.skup_nazev FROM stred s INNER JOIN divize d ON d.cis_divize = s.cis_divize INNER JOIN skup_stred ss ON ss.skup_str = s. skup_str WHERE s.str = @str";
                ParametryPrikazu pp = new ParametryPrikazu
                    {

                        new VelmeZo("str", DbType.String, str)
                    };

                // Only the first row is used. Each display name is prefixed with its number, such
                // as "12 - name".
                return SqlPrikaz.ExecuteCommand(cmd, true, ref pp).AsEnumerable()
                                    .Select(d => new
                                    {
                                        cis_divize = d["cis_divize"].GetInt32(),
                                        naz_divize = d["cis_divize"].GetInt32() + " - " + d["naz_divize"].GetString(),
                                        skup_str = d["skup_str"].GetInt32(),
                                        skup_nazev = d["skup_str"].GetInt32() + " - " + d["skup_nazev"].GetString()
                                    }).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Builds the received-document list in the same way as getPriplatky. Saved "dokument_p_"
        /// entries are overlaid by cached ones, mandatory types are added, and the list is
        /// restricted to offered types.
        /// </summary>
        public static List<dokument_p> getDokumetyPrijate(int id_poz, int? id_pracmist)
        {
            string kc = "NZdataDokPr_" + Globals.OsCisloAktUser + "_" + id_poz;
            List<dokument_p> vcache = AlriDor.Data.CacheInfo.GetItemFromCache(kc) as List<dokument_p> ?? (new List<dokument_p>());


            List<dokument_p> ret = workfl_hodnoty
                .GetSavedKeys(id_poz)
                .FindAll(x => x.StartsWith("dokument_p_"))
                .Select(x => JsonConvert.DeserializeObject<dokument_p>(workfl_hodnoty.GetString(id_poz, x)))
                .ToList();

            // Here entries are matched by md5 rather than by type, so a cached document replaces
            // the saved one with the same hash.
            ret = ret.FindAll(m => !vcache.Exists(u => u.md5 == m.md5));
            ret.AddRange(vcache);

            addPovinneDokumentyP(id_pracmist, ref ret);

            // Type codes are trimmed so that values from the saved entries, the cache and the
            // database look alike.
            ret.ForEach(x => x.typ = x.typ.Trim());

            return ret;
        }

    }
}
