/*
 * Keeps the list of received documents for a request of this type. Each document is stored as an
 * attachment, plus one JSON workflow value per document keyed by its blob id, plus a per-user
 * cached copy of the list. Inserting and deleting both rewrite the whole set of workflow values
 * and then cache the list again, in that order. The class also declares a single processing phase
 * and lists the form items whose visibility or edit mode can be configured. It also builds the
 * localized notification mail for each request state, and the short list text from a cached name
 * and date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Caching;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using Newtonsoft.Json;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Removes one received document, identified by its id, from the request's list, then
        /// persists and recaches what remains. An unknown id is silently ignored.
        /// </summary>
        public static void deleteDokumentPrijaty(int id_poz, int? id_pracmist, int id)
        {
            var all = getDokumetyPrijate(id_poz, id_pracmist);
            var doc = all.FirstOrDefault(x => x.id == id);
            if (doc == null)
                return;
            // The stored attachment is deleted first; the list rewrite below only removes the
            // reference to it.
            Obecne.Prilohy.Delete(doc.id.Value, true);
            // Besides the deleted item, entries without a blob id are dropped too, because the
            // workflow keys are built from id_blob and such entries could not be stored under a
            // distinct key.
            all.RemoveAll(x => x.id_blob == null || x.id == id);

            // This call clears the user's cached lists, so the fresh list is cached only
            // afterwards; the reverse order would leave nothing cached.
            saveDokumentyToWorkflow(all, id_poz);
            saveDokumentyToCache(id_poz, getDokumetyPrijate(id_poz, id_pracmist));
        }

        /// <summary>
        /// Adds an uploaded file as a received document of the given type. An empty type aborts,
        /// and a file whose type and hash match an existing entry is not stored a second time.
        /// </summary>
        public static void insertDokumentPrijaty(int id_poz, int? id_pracmist, string typ_dokumentu, byte[] file, string nazev)
        {
            if (string.IsNullOrEmpty(typ_dokumentu))
                return;
            var all = getDokumetyPrijate(id_poz, id_pracmist);
            // md5 is the MD5 hash shortened with Left(6). nazev is the file name without its last
            // extension: for "smlouva.pdf" the split gives a last part "pdf", so Left gets 11 - 3
            // - 1 = 7, the length of "smlouva". pripona is that last part, here "pdf".
            var novy = new dokument_p
            {
                typ = typ_dokumentu,
                informace = file,
                md5 = file == null ? null : HashAndCrypto.GetHash(file, HashAndCrypto.HashType.MD5).Left(6),
                nazev = nazev == null ? null : nazev.Left(nazev.Length - (nazev.Split(new[] { '.' }).LastOrDefault()?.Length ?? 0) - 1),
                pripona = nazev == null ? null : nazev.Split(new[] { '.' }).Last()
            };

            // Duplicates are matched on type plus shortened hash only, so the same file under a
            // different name still counts as already present.
            if (all.Exists(x => x.typ == novy.typ && x.md5 == novy.md5))
                return;

            int? id_blob = null;
            // Prilohy.Insert stores the attachment under "workfl_hl" and this request id, returns
            // the new attachment id and reports the blob id through the out parameter. Without a
            // file, no attachment is created and both ids stay null.
            novy.id = file == null ? (int?)null : Obecne.Prilohy.Insert("workfl_hl", id_poz, novy.nazev, nazev, ref file, out id_blob);
            novy.id_blob = id_blob;

            all.Add(novy);
            // A document added without a file has a null id_blob, so it is removed here again and
            // never reaches the workflow values.
            all.RemoveAll(x => x.id_blob == null);

            saveDokumentyToWorkflow(all, id_poz);
            saveDokumentyToCache(id_poz, getDokumetyPrijate(id_poz, id_pracmist));
        }


        /// <summary>
        /// Stores the list under a key made of the current user's personal number and the request
        /// id. NotRemovable keeps the ASP.NET cache from evicting it under memory pressure.
        /// </summary>
        public static void saveDokumentyToCache(int poz_id, List<dokument_p> list)
        {
            Data.CacheInfo.AddItemToCache("NZdataDokPr_" + Globals.OsCisloAktUser + "_" + poz_id, list, CacheItemPriority.NotRemovable);
        }

        /// <summary>
        /// Replaces every stored document entry of the request with the given list. Old keys are
        /// deleted first, so a document missing from the list disappears from the workflow values.
        /// </summary>
        public static void saveDokumentyToWorkflow(List<dokument_p> list, int id_poz)
        {
            workfl_hodnoty.GetSavedKeys(id_poz)
                .FindAll(x => x.StartsWith("dokument_p_"))
                .ForEach(klic => workfl_hodnoty.Delete(id_poz, klic, true));

            // Only these six fields are serialized, so the file content in informace is not
            // written into the workflow value. Two entries with the same id_blob share one key,
            // and the later one wins.
            list.Select(x => new { x.typ, x.id_blob, x.nazev, x.pripona, x.id, x.md5 })
                .ToList()
                .ForEach(x => workfl_hodnoty.Save(id_poz, "dokument_p_" + x.id_blob, JsonConvert.SerializeObject(x), true));

            // Invalidates the cached document lists of the current user after every rewrite, so no
            // stale copy survives.
            clearDokumentyCache();
        }

        public static void clearDokumentyCache()
        {
            // Prefix removal clears the current user's cached lists for all requests, not only the
            // one just saved.
            Data.CacheInfo.RemoveItemStartWithFromCache("NZdataDokPr_" + Globals.OsCisloAktUser + "_");
        }


        /// <summary>
        /// This request type is processed in a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Extends the base table with one row per configurable form item. Each row names the item
        /// (polozka), the property being set (vlastnost) and the allowed values (hodnoty) separated
        /// by slashes.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // The base rows come first; this override only appends to them.
            base.PropertiesUNFillImplicit(table);
            table.Rows.Newrow(row => { row["polozka"] = "PracPomer"; row["vlastnost"] = "Visible"; row["hodnoty"] = "True/False"; });
            table.Rows.Newrow(row => { row["polozka"] = "Příplatky"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Edit/ReadOnly/Hidden"; });
            // The Print visibility option is offered only when the current customer is one of the
            // three checked here.
            if (Zakaznik.IsCurrent("JALLEREX") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("BLANKYT"))
                table.Rows.Newrow(row => { row["polozka"] = "Print"; row["vlastnost"] = "Visible"; row["hodnoty"] = "True/False"; });


            // Personal data items from here on allow only ReadOnly or Hidden. The employment items
            // further down also allow Required and Optional, so they can be edited in the request.
            table.Rows.Newrow(row => { row["polozka"] = "Rodné č"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Jméno"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Rodné přijm"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Jiná přijm"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Titul"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Tel"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Email"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Účet"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Iban"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Vzděl"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Bydliště"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Bydl stat"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Bydl psc"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Bydl post"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Doručovací"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Dor stat"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Dor psc"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Dor post"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Místo nar"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Stát nar"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Stav"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Pocet deti"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Stát"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "OP"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Pas"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Č pobytu"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "ŘP"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Zdr poj"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Postizeni"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Invalid"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Exekuce"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Kmen stř"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Datum nást"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Plati od"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Prac místo"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Přímý nad"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Prac stř"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Kmen stř změna"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Divize"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Skup str"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Druh pom"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Skup prac"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Místo výkonu"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Typ mzdy"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Trida"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Stupen"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Tarif"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Přípl"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Prémie"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Typ prémií"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });

            // The two additional supplement items exist only for customers where
            // Zakaznik.IsRozpoctovka is true.
            if (Zakaznik.IsRozpoctovka)
            {
                table.Rows.Newrow(row => { row["polozka"] = "Přípl Vedení"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
                table.Rows.Newrow(row => { row["polozka"] = "Přípl Zvláštní"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            }

            table.Rows.Newrow(row => { row["polozka"] = "Zahájení p p"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Skut nást"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Ukonč p p"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Prac kateg"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Kalendář"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Rozvrh"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            // Unlike its neighbours, this item allows Required but not Optional, and the next one
            // allows no edit mode at all.
            table.Rows.Newrow(row => { row["polozka"] = "Skut úvazek"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Zák úvazek"; row["vlastnost"] = "Mode"; row["hodnoty"] = "ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Délka úvazku"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Zk doba"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "CZ-ISCO"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });
            table.Rows.Newrow(row => { row["polozka"] = "Důvod nást"; row["vlastnost"] = "Mode"; row["hodnoty"] = "Required/Optional/ReadOnly/Hidden"; });

            return table;
        }

        /// <summary>
        /// Fills the notification mail for the request and sets its subject through the ref
        /// parameter. The event and detail texts are chosen from the request's processing state.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The translation helper is loaded by reflection from the WebControls assembly, and
            // its ZmenaTextu(string) method is invoked on each placeholder.
            var cls = System.Reflection.Assembly.Load("WebControls").GetType("AlriDor.WebControls.WebControlHelper");
            var byRef = new ParameterModifier(1) { [0] = false };
            var param = new[] { typeof(string) };
            var obj = Activator.CreateInstance(cls);
            var method = obj.GetType().GetMethod("ZmenaTextu", param);
            var zmen = new object[] { "" };

            // The code below reads these texts by index, so inserting or reordering entries shifts
            // every later reference.
            var sn = new[]
            {
                "[%KS Portál%]",
                "[%Žádost o změnu PPV%]",
                "[%Žádost o schválení%]",
                "[%Žádám o schválení údajů pracovněprávního vztahu%]",
                "[%Poznámka%]",
                "[%Změna zaměstnance%]",
                "[%Na pracovním místě%]",
                "",
                "",
                "[%Schválení požadavku%]",
                "[%Vaše žádost o změnu údajů pracovněprávního vztahu%]",
                "[%byla schválena%]",
                "[%Zamítnutí požadavku%]",
                "[%byla zamítnuta%]",
                "[%Diskuse%]"
            };

            // Each placeholder is replaced in place by its translated text, reusing the
            // one-element argument array for every call.
            for (var i = 0; i < sn.Length; i++)
            {
                zmen[0] = sn[i];
                sn[i] = (string)method.Invoke(obj, zmen);
            }

            string jmenoZam = "", nazevPM = "";

            // Employee name and workplace come from the request's workflow values. A missing value
            // leaves the empty string in the subject and body.
            var osCislo = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "os_cislo");
            if (osCislo.HasValue)
                jmenoZam = Funkce.Pracovnik.CeleJmeno(osCislo.Value, "{os_cislo} - {prijmeni} {jmeno}");

            var idPracmist = workfl_hodnoty.GetInt32N(poz.Hlavicka.id_poz, "old_k_id_pracmist");
            if (idPracmist.HasValue)
                nazevPM = PracMisto.NazevPM(idPracmist.Value);

            // The subject is built from the portal title, the request title, the employee and the
            // workplace in parentheses.
            subject = sn[0] + ": " + sn[1] + " - " + jmenoZam + " (" + nazevPM + ")";

            var mailBody = new TMailBody(sn[1], poz.Hlavicka.os_cislo)
            {
                Pozadavek = sn[1]
            };

            string strMail = "";
            // "!" stays as the note unless the new-request branch finds a reason stored on the
            // request body.
            mailBody.Poznamka = "!";
            // The state "n" asks for approval and takes its note from workfl_body. "o" reports
            // approval and "s" reports rejection.
            if (poz.ProcesStav.sys_stav == "n")
            {
                mailBody.Udalost = sn[2];
                strMail = sn[3] + ".";
                mailBody.Detail = strMail;
                mailBody.PoznamkaT = sn[4];
                string duvodStara = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id=" + poz.TeloPozadavku.id, "").Trim();
                if (!string.IsNullOrEmpty(duvodStara))
                    mailBody.Poznamka = duvodStara;
            }
            else if (poz.ProcesStav.sys_stav == "o")
            {
                mailBody.Udalost = sn[9];
                strMail = sn[11];
                mailBody.Detail = strMail;
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                mailBody.Udalost = sn[12];
                strMail = sn[10];
                strMail += " " + sn[13] + ".";
                mailBody.Detail = strMail;
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                // Discussion is checked on stav rather than sys_stav, and only after the three
                // sys_stav cases fail. Its detail is the reason stored on the process step.
                mailBody.Udalost = sn[14];
                var duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id, "");
                if (string.IsNullOrEmpty(duvod)) duvod = "";
                mailBody.Detail = duvod;
            }
            else
                mailBody.Udalost = "";

            // Duvod is filled in every state, including those where the same reason was already
            // used as the detail.
            string duvodNov = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id, "");
            mailBody.Duvod = duvodNov?.Trim();

            // The two labelled lines always show the employee and the workplace found above.
            mailBody.OP1T = sn[5];
            mailBody.OP1 = jmenoZam;

            mailBody.OP2T = sn[6];
            mailBody.OP2 = nazevPM;

            return mailBody;
        }

        /// <summary>
        /// Returns the short text shown for a request: a name followed by an optional date part.
        /// Name and validity date are read from the workflow values only once and are then served
        /// from the shared text cache.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            var strings = _getPozadavekTextCache();
            var assignment = strings.FindAll(x => x.id_poz == id_poz).FirstOrDefault();
            // On a cache miss a new row is built and the whole list is stored back, so later calls
            // skip the workflow reads.
            if (assignment == null)
            {
                decimal? osCislo = workfl_hodnoty.GetDecimal(id_poz, "os_cislo");
                var plati = workfl_hodnoty.GetDbDateTime(id_poz, "plati_od").GetDateTime();
                string jmeno = null;
                if (osCislo != null) jmeno = Funkce.Pracovnik.CeleJmeno(osCislo.Value, "{prijmeni} {jmeno}");
                assignment = new cache_radek(id_poz: id_poz, jmeno: jmeno, plati_od: plati, zapsan_od: null);
                strings.Add(assignment);
                _setPozadavekTextCache(strings);
            }
            // An external recording date, when present for this request, takes precedence over the
            // validity date.
            var cacheExter = cache_exter_zprc;
            DateTime? zapsaneExtern = (cacheExter.ContainsKey(id_poz) ? cacheExter[id_poz] : (DateTime?)null);
            // Without an employee name, the translated generic "change" label stands in its place.
            string result2 = (string.IsNullOrEmpty(assignment.jmeno) ? ReadGlobalResource.ZmenaTextu("[%Změna v p.p.v.%]") : assignment.jmeno);
            // The result is either " zapsán " plus the recording date, or " platnost od " plus the
            // validity date, or nothing when neither date exists, each translated and in short
            // date format.
            string result = (
                zapsaneExtern != null ? ReadGlobalResource.ZmenaTextu(" [%zapsán%] ") + zapsaneExtern.Value.ToShortDateString()
                : assignment.plati_od != null ? ReadGlobalResource.ZmenaTextu(" [%platnost od%] ") + assignment.plati_od.Value.ToShortDateString()
                : "");
            return result2 + result;
        }


    }
}
