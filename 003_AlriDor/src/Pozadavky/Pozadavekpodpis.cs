/*
 * Runs a workflow request of type "podpis" that gets a document signed. It covers creating and
 * updating the request, emailing the document and handing it to an external signing service.
 * Insert creates the workflow header, stores the template and document ids, writes the first
 * workfl_body version, runs the first process step and then starts the signing process. Update
 * appends a newer body version and restarts the signing process. Later readers get the document id
 * through GetIdDokumentu, which checks a cache before the stored workflow value. The two exe
 * actions listed in PropertiesAkce read the Sign and IsProposer settings declared in
 * PropertiesUNFillImplicit. The mail text and the request title come from BuildPozadavekText,
 * whose result is cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Email;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Signi;
using Newtonsoft.Json;
using System.Linq;
using PDF = AlriDor.Dokument.PDF;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Signing-request workflow type that overrides the base request's viewing right, exe actions,
    /// UN property defaults, request text, mail body, phase count and deletion.
    /// </summary>
    [Author("DevA", "19.6.2020")]
    [System.ComponentModel.DataObject]
    public class Pozadavekpodpis : PozadavekZpracovaniAbstract
    {
        private int? _id_dokumentu;
        public Pozadavekpodpis()
        { }

        /// <summary>
        /// Loads an existing request by its id through the base constructor.
        /// </summary>
        public Pozadavekpodpis(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni
        {
            get
            {
                // Action right 365 is used only when the user has rights to sensitive requests and
                // that action is among the available ones; otherwise the base right applies.
                if (Prava.PravaAkce.PravaNaCitlivePozadavky && Prava.PravaAkce.DostupneAkce.Contains(365))
                {
                    return 365;
                }
                return base.IdPravaProhlizeni;
            }
        }

        [WFProperty]
        public int IdSablony
        {
            get
            {
                
                    ParametryPrikazu pp = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, IdPoz)};
                // A template id stored by Insert wins; the query below is only a fallback for
                // requests that lack this value.
                int? id_sablony = workfl_hodnoty.GetInt32N(IdPoz, "id_sablony");
                if (id_sablony.HasValue)
                {
                    return id_sablony.Value;
                }
                // The fallback goes from dok_podpisy to its dok_agenda, then to that agenda's
                // template agenda (id_predlohy) and its dokumenty row. The template's document id
                // is preferred over the agenda's own, and 0 is returned when neither exists.
                // Example: id=12 with id_predloha=null gives 12, and id=12 with id_predloha=7
                // gives 7.
                var sablona = SqlPrikaz.ExecuteCommand("SELECT d.id, dp.id AS id_predloha FROM dok_podpisy dpod INNER JOIN dok_agenda da ON da.id = dpod.id_dok_agenda LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty LEFT OUTER JOIN dok_agenda dap ON dap.id = da.id_predlohy LEFT OUTER JOIN dokumenty dp ON dp.id = dap.id_dokumenty WHERE dpod.id_poz = @id_poz", ref pp)
                    .ToList(new {id = (int?)0, id_predloha = (int?)0}).FirstOrDefault();
                return sablona?.id_predloha ?? sablona?.id ?? 0;
            }
        }
        [WFProperty]
        public int IdDokumentu => GetIdDokumentu(IdPoz);

        public static int GetIdDokumentu(int id_poz)
        {
            // A cache hit holding an int is returned directly. Otherwise the value stored in
            // workfl_hodnoty is read, and 0 is returned when that is absent too.
            return CacheInfo.GetItemFromCache("Pozadavekpodpis.id_dokumentu_" + id_poz) as int? ?? workfl_hodnoty.GetInt32N(id_poz, "id_dokumentu").GetValueOrDefault();
        }
        public static void SetIdDokumentu(int id_poz, int id_dokumentu)
        {
            // Cache and persistent value are written together so GetIdDokumentu sees the new id at
            // once; Delete removes this same cache key.
            CacheInfo.AddItemToCache("Pozadavekpodpis.id_dokumentu_" + id_poz, id_dokumentu, 10);
            workfl_hodnoty.Save(id_poz, "id_dokumentu", id_dokumentu, true);
        }

        [WFProperty]
        public int? IdPodpisu
        {
            get
            {
                // Prefers the id_podpisu stored by Insert or Update, and falls back to the
                // dok_podpisy row of this request, which gives null when no row exists.
                int? id_podpisu = workfl_hodnoty.GetInt32N(IdPoz, "id_podpisu");
                if (id_podpisu.HasValue) {
                    return id_podpisu.Value;
                }
                string strSql = "SELECT id_podpisu FROM dok_podpisy WHERE id_poz = @id_poz";
                ParametryPrikazu p = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, IdPoz)};
                return SqlPrikaz.ExecuteScalar<int?>(strSql, ref p);
            }
        }

        [WFProperty]
        public int? IdBlobDokumentu
        {
            get
            {
                // Both conditions must match. When IdPodpisu is null, the SQL comparison with NULL
                // matches no row.
                string strSql = "SELECT id_infoblob FROM dok_podpisy WHERE id_podpisu = @id_podpisu AND id_poz = @id_poz";
                ParametryPrikazu p = new ParametryPrikazu
                {
                    new VelmeZo("id_podpisu", DbType.Int32, IdPodpisu),
                    new VelmeZo("id_poz", DbType.Int32, IdPoz)
                };
                return SqlPrikaz.ExecuteScalar<int?>(strSql, ref p);
            }
        }

        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // odeslatDokumentZam is offered in every case. predat_Signi is added only when the
                // SIGNY module is active or the current customer matches one of the two listed
                // codes.
                List<Str_workfl_akce> ret = new List<Str_workfl_akce>
                {
                    new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = nameof(odeslatDokumentZam) }
                };
                if (Globals.RAActive("SIGNY") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    ret.Add(new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "predat_Signi" });
                }
                return ret;
            }
        }
        /// <summary>
        /// Emails the request's document to the employee on the request header. The address is the
        /// employee's agenda email for signed documents, falling back to the work email, and
        /// nothing is sent unless the result is a valid email.
        /// </summary>
        public void odeslatDokumentZam(object sender, Str_pozadavek poz)
        {
            var email = Pracovnik.GetEmailProAgendu(poz.Hlavicka.os_cislo, Pracovnik.CO_AGENDA.PODEPSANE_DOKUMENTY);
            if (string.IsNullOrEmpty(email)) { email = Pracovnik.GetEmailDoPrace(poz.Hlavicka.os_cislo); }
            if (!string.IsNullOrEmpty(email) && email.IsEmail())
            {
                string nazev = null;
                string format = "pdf";
                bool soubor_uz_existuje = true;
                var taskManager = UlozDokumentTaskManager.FromSession();
                byte[] data = null;
                // The document comes from the session's UlozDokumentTaskManager when it holds one
                // for this request. Without a manager, or when it returns false, the stored
                // document id is read through DokumentyVystavene.
                if (taskManager == null || !taskManager.GetDocument(poz.Hlavicka.id_poz, out nazev, out format, out data))
                {
                    data = DokumentyVystavene.GetDokument(GetIdDokumentu(poz.Hlavicka.id_poz), out nazev, ref format, ref soubor_uz_existuje);
                }
                // Only non-empty data whose format is exactly "pdf" is sent; in any other case the
                // method ends without mailing anything.
                if (data != null && data.Length > 0 && format == "pdf")
                {
                    format = format.ToLower();
                    // Dots are stripped from the attachment name, so "plan.v2" becomes "planv2".
                    nazev = nazev.Replace(".", "").RemoveDiacritics();

                    // Password protection needs both the DOKUMENTY_VYST_HESLO module and parameter
                    // SifrovaneDokumenty equal to "a". The password comes from
                    // HashAndCrypto.HesloGet for the employee, and an empty result leaves the PDF
                    // unprotected. SetPassword may change format through its ref argument.
                    if (Globals.RAActive("DOKUMENTY_VYST_HESLO") && Parametry.ParametrCti("SifrovaneDokumenty") == "a")
                    {
                        string pin = HashAndCrypto.HesloGet(poz.Hlavicka.os_cislo, 90);
                        if (!string.IsNullOrEmpty(pin))
                        {
                            data = PDF.SetPassword(data, nazev, pin, ref format);
                        }
                    }

                    string textPozadavku = "";
                    // CreateMailBody fills textPozadavku by ref, and the next line uses it as the
                    // message subject.
                    TMailBody body = CreateMailBody(ref textPozadavku, poz, VariantaMailu.Info);
                    // The recipient's display name is formatted from the title, first name,
                    // surname and post-nominal title.
                    TMailMessage msg = new TMailMessage(new TMailAddress(email, Pracovnik.CeleJmeno(poz.Hlavicka.os_cislo, "{titul} {jmeno} {prijmeni}{titul_za}")), textPozadavku, "", VariantaMailu.Info);
                    msg.AddAttachment(data, nazev, format);
                    msg.SetBody(body);
                    msg.Send();
                }
            }
        }
        /// <summary>
        /// Collects the request's document and its signers for the external signing service. When
        /// the next workflow state runs predat_Signi again, it stores them in the session so that
        /// step can add signers before one combined send. Nothing happens when the step's Sign
        /// setting is empty or "None". Every exception, including the notices thrown here, is
        /// rethrown wrapped in a NoticeException with the original kept as the inner exception.
        /// </summary>
        public void predat_Signi(object sender, Str_pozadavek poz)
        {
            try
            {
                // One session key per request lets signers gathered in consecutive steps of the
                // same request accumulate in one entry.
                string dataKey = $"PodpisovyPozadavek_{poz.Hlavicka.id_poz}";
                var wf = new WorkflowMaster(poz.Hlavicka.id_poz, "podpis");
                // Sign holds this step's mark (sign1 to sign9, see PropertiesUNFillImplicit), and
                // IsProposer "Yes" marks every signer added in this step as a proposer.
                string signMark = wf.Get_UN("", "Sign", "Current");
                bool isProposer = wf.Get_UN("", "IsProposer", "Current") == "Yes";
                if (!string.IsNullOrEmpty(signMark) && signMark != "None")
                {               
                    // SigniSpecTelefonu is a '|'-separated list handed to GetMobil; a missing
                    // parameter gives an empty list.
                    List<string> specMob = Parametry.ParametrCti("SigniSpecTelefonu")?.SplitToList<string>('|') ?? new List<string>();
                    // A new instance is built from the id so that IdDokumentu and IdPoz describe
                    // this request. The cast throws if the generated type is not Pozadavekpodpis,
                    // and the catch below wraps that exception.
                    var fixedPozadavek = (Pozadavekpodpis)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(poz.Hlavicka.id_poz);
                    int id_dokumentu = fixedPozadavek.IdDokumentu;
                    string format = "";
                    string nazev = "";
                    bool soubor_uz_existuje = true;
                    byte[] data = null;
                    var taskManager = UlozDokumentTaskManager.FromSession();
                    if (taskManager == null || !taskManager.GetDocument(poz.Hlavicka.id_poz, out nazev, out format, out data))
                    {
                        data = DokumentyVystavene.GetDokument(id_dokumentu, out nazev, ref format, ref soubor_uz_existuje);
                    }
                    // Only null data is rejected here; an empty array goes on.
                    if (data == null)
                    {
                        throw new NoticeException($"Nelze předat dokument k podpisu Signi, protože nebyl nalezen pro IdDokumentu {id_dokumentu} a IdPozadavku {poz.Hlavicka.id_poz}");
                    }

                    var osCisla = WorkflAdresat.GetOsCislaAdresatu(poz.Hlavicka.id_poz);
                    // A non-PDF document that PDF.TryCreateFromFile can open gets signature
                    // fields, the document id, the title and the first addressee as author, and
                    // its bytes replace data. PDF input keeps its original bytes.
                    if (format.ToLower() != "pdf"  && PDF.TryCreateFromFile(data, format.ToLower(), out PDF pdf))
                    {
                        using (pdf)
                        {
                            using (var signProcessingPdfData = format.ToLower() == "pdf"
                                       ? pdf
                                       : SignProcessing.AddSignatureFields(pdf, null))
                            {
                                signProcessingPdfData.SetDocumentId(id_dokumentu.ToString());
                                signProcessingPdfData.SetDocumentTitle(nazev);
                                signProcessingPdfData.AddDocumentAuthor(osCisla.First());
                                data = signProcessingPdfData.Bytes;
                            }
                        }
                    }

                    // Without addressees there is nobody to sign, so handing off stops with a
                    // notice.
                    if (osCisla == null || !osCisla.Any())
                    {
                        throw new NoticeException($"Nelze předat dokument k podpisu Signi, protože nebyl nalezen žádný adresát.");
                    }

                    // Select is lazy, so this lambda and its missing-email notice run once per
                    // addressee when ToList or AddRange below enumerates it. Each signer gets the
                    // same proposer flag and the same anchor: signMark "sign2" yields the anchor
                    // "{sign2}".
                    var signers = osCisla.Select((os_cislo) =>
                    {
                        string email = Pracovnik.GetEmailProAgendu(os_cislo, Pracovnik.CO_AGENDA.PODEPSANE_DOKUMENTY);
                        if (string.IsNullOrEmpty(email)) { email = Pracovnik.GetEmailDoPrace(os_cislo); }

                        // The name is formatted as "first;surname" and split on ';' into its two
                        // parts.
                        string[] jmeno = Pracovnik.CeleJmeno(os_cislo, "{jmeno};{prijmeni}").Split(';');
                        if (email == null || string.IsNullOrEmpty(email))
                        {
                            throw new NoticeException($"Nelze předat dokument k podpisu Signi, protože nebylo možné získat email pro {jmeno[0]} {jmeno[1]}.");
                        }

                        string telefon = Pracovnik.GetMobil(os_cislo, specMob);

                        return new Person
                        {
                            email = email,
                            first_name = jmeno[0],
                            last_name = jmeno[1],
                            phone = telefon,
                            is_proposer = isProposer,
                            positions = new List<Positions>() { new Positions { anchor = $"{{{signMark}}}" } },
                        };
                    });

                    // Session data is reused only when both the request id and the document id
                    // match. Otherwise a new entry starts with just this step's signers.
                    var pozadavekData = SessionInfo.GetVariable(dataKey) as PodpisovyPozadavek;
                    if (pozadavekData == null || pozadavekData.IdPozadavku != poz.Hlavicka.id_poz || pozadavekData.IdDokumentu != id_dokumentu)
                    {
                        pozadavekData = new PodpisovyPozadavek
                        {
                            IdPozadavku = poz.Hlavicka.id_poz,
                            Signers = signers.ToList(),
                            IdDokumentu = id_dokumentu
                        };
                    }
                    else
                    {
                        pozadavekData.Signers.AddRange(signers);
                    }
                    // When no signer is a proposer yet, proposers saved as JSON by an earlier call
                    // are restored from the Proposers value.
                    if (!pozadavekData.Signers.Any((s) => s.is_proposer))
                    {
                        var proposer = new List<Person>();
                        var json = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "Proposers");
                        if (!string.IsNullOrEmpty(json))
                        {
                            proposer = JsonConvert.DeserializeObject<List<Person>>(json);
                            pozadavekData.Signers.AddRange(proposer);
                        }
                    }
                    // The current proposers are saved back on every call, so a later call can
                    // restore them through the check above.
                    workfl_hodnoty.Save(poz.Hlavicka.id_poz, "Proposers", JsonConvert.SerializeObject(pozadavekData.Signers.FindAll((s) => s.is_proposer)), true);
                    var possibleStates = DokumentyVystavene.GetNasledneStavyPozadavku(fixedPozadavek.IdPoz, false);
                    int? externalId = null;
                    // Only the first following state is checked. If its action text contains
                    // [exe:predat_Signi], the data is kept in the session for that next step.
                    // Otherwise the file, file name and mark are attached, the request is sent,
                    // and the session entry is cleared.
                    if (possibleStates != null && possibleStates.Count > 0 && possibleStates.First().Value.Item2.Contains("[exe:predat_Signi]"))
                    {
                        SessionInfo.SetVariable(dataKey, pozadavekData);
                    }
                    else
                    {
                        pozadavekData.File = data;
                        pozadavekData.FileName = $"{nazev}.{format}";
                        pozadavekData.SignMark = signMark;
                        externalId = Signi.Signi.SendPozadavek(pozadavekData);
                        SessionInfo.RemoveVariable(dataKey);
                    }
                    // Only a real send yields an id. It is stored per mark, for example under
                    // id_externi_sign2, and the deferred branch saves nothing.
                    if (externalId.HasValue)
                    {
                        workfl_hodnoty.Save(fixedPozadavek.IdPoz, $"id_externi_{signMark}", externalId.ToString(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new NoticeException($"Chyba při předávání Signi: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Declares the UN properties the workflow configuration can set for this type:
        /// Sign/Current with None and sign1 to sign9, and IsProposer/Current with Yes/No.
        /// predat_Signi reads both.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            DataRow row = table.Rows.Add();
            row["polozka"] = "Sign";
            row["vlastnost"] = "Current";
            row["hodnoty"] = "None/sign1/sign2/sign3/sign4/sign5/sign6/sign7/sign8/sign9";
            DataRow row2 = table.Rows.Add();
            row2["polozka"] = "IsProposer";
            row2["vlastnost"] = "Current";
            row2["hodnoty"] = "Yes/No";
            return table;
        }

        /// <summary>
        /// Builds the request title and caches it per request with duration 15.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            string res = null;
            res = CacheInfo.GetItemFromCache("Pozadavekpodpis.PozadavekText_" + id_poz) as string;	// res se bude cachovat, takže se musí předat z-cache
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            ParametryPrikazu pp = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, id_poz)};
            var dok_podpisy =
                SqlPrikaz.ExecuteCommand(
                    "SELECT dp.nazev, da.externi_cesta, da.adresat, d.nazev AS d_nazev FROM dok_podpisy dp LEFT OUTER JOIN dok_agenda da ON da.id = dp.id_dok_agenda LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty WHERE dp.id_poz = @id_poz",
                    true, ref pp)
                    .ToList(new {nazev = "", externi_cesta = "", adresat = "", d_nazev = ""}).FirstOrDefault();
            // Without a dok_podpisy row, the agenda row is read directly using the stored document
            // id. That query has no nazev column.
            if (dok_podpisy == null)
            {
                int? dok_agendy = GetIdDokumentu(id_poz);
                if (dok_agendy != null)
                {
                    pp.Add(new VelmeZo("id_dok_agenda", DbType.Int32, dok_agendy));
                    dok_podpisy =
                        SqlPrikaz.ExecuteCommand(
                            "SELECT da.externi_cesta, da.adresat, d.nazev AS d_nazev FROM dok_agenda da LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty WHERE da.id = @id_dok_agenda",
                            true, ref pp)
                            .ToList(dok_podpisy).FirstOrDefault();
                }
            }

            // Order of preference: dok_podpisy.nazev, then the external path, then the document
            // name joined with the addressee or with Vydavatel, then "Dokument - " with the
            // addressee or Vydavatel. ?? skips only null, so an empty nazev is returned as is.
            // Example: nazev and externi_cesta null, d_nazev "Smlouva" and adresat "" give
            // "Smlouva - " followed by Vydavatel.
            res = dok_podpisy?.nazev ?? dok_podpisy?.externi_cesta ?? (!string.IsNullOrEmpty(dok_podpisy?.d_nazev) ? !string.IsNullOrEmpty(dok_podpisy?.adresat) ? dok_podpisy?.d_nazev + " - " + dok_podpisy?.adresat: dok_podpisy?.d_nazev + " - " + Vydavatel.ToString() : !string.IsNullOrEmpty(dok_podpisy?.adresat) ? "Dokument - " + dok_podpisy?.adresat : "Dokument - " + Vydavatel.ToString()) ?? "Dokument";

            CacheInfo.AddItemToCache("Pozadavekpodpis.PozadavekText_" + id_poz, res, 15);

            return res;
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz,
            VariantaMailu var)
        {
            string[] text =
            {
                "[%KS Portál%]",
                "[%Žádost o podpis dokumentu%]",
                "[%Žádám o podepsání dokumentu%]", "[%Dokument byl podepsán%]", "[%Podpis byl odmítnut%]",
                "[%Dokument připraven k podpisu%]", "[%Předání dokumentu zaměstnanci%]",
                "[%V příloze tohoto emailu naleznete dokument, který byl právě předán k podpisu.%]",
                "[%V příloze tohoto emailu naleznete dokument, který je právě podepisován.%]",
                "[%V příloze tohoto emailu naleznete dokument, který byl právě podepsán.%]",
                "[%V příloze tohoto emailu naleznete dokument, jehož podepsání bylo odmítnuto.%]",
                "[%Pro otevření dokumentu použijte heslo požívané pro výplatní lístek.%]",
                null, null
            };
            // Each entry, including the two trailing nulls, passes through
            // ReadGlobalResource.ZmenaTextu, and the indexes below refer to this array.
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = ReadGlobalResource.ZmenaTextu(text[i]);
            }

            string textPozadavku = BuildPozadavekText(poz.Hlavicka.id_poz);

            // The subject is text[0] + ": " + text[1], and the body's Pozadavek joins text[1] with
            // the request title.
            subject = text[0] + ": " + text[1];
            TMailBody res =
                new TMailBody(text[1], poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom) {Pozadavek = text[1] + ": " + textPozadavku};
            // In the Info variant, Udalost is text[6] and Detail is chosen by sys_stav: "n" gives
            // text[7], "r" text[8], "s" text[10] and "o" text[9], each followed by text[11]. Any
            // other state gives text[11] alone.
            if (var == VariantaMailu.Info)
            {
                res.Udalost = text[6];
                if (poz.ProcesStav.sys_stav == "n")
                {
                    res.Detail = text[7] + " " + text[11];
                }
                else if (poz.ProcesStav.sys_stav == "r")
                {
                    res.Detail = text[8] + " " + text[11];
                }
                else if (poz.ProcesStav.sys_stav == "s")
                {
                    res.Detail = text[10] + " " + text[11];
                }
                else if (poz.ProcesStav.sys_stav == "o")
                {
                    res.Detail = text[9] + " " + text[11];
                }
                else
                {
                    res.Detail = text[11];
                }
            }
            else
            {
                // Other variants set only Udalost: text[5] for "n" or "r", text[4] for "s",
                // text[3] for "o", and empty otherwise.
                if (poz.ProcesStav.sys_stav == "n" || poz.ProcesStav.sys_stav == "r")
                {
                    res.Udalost = text[5];
                }
                else if (poz.ProcesStav.sys_stav == "s")
                {
                    res.Udalost = text[4];
                }
                else if (poz.ProcesStav.sys_stav == "o")
                {
                    res.Udalost = text[3];
                }
                else
                {
                    res.Udalost = "";
                }
            }

            // In state "diskuse" the note is just "!". Otherwise it is duvod from the non-archived
            // workfl_body row, or "" when that is null or empty.
            if (poz.ProcesStav.stav == "diskuse")
            {
                res.Poznamka = "!";
            }
            else
            {
                ParametryPrikazu pd = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, poz.ProcesStav.id_poz)};
                string poznamka = SqlPrikaz.ExecuteScalar<string>(
                    "select duvod from workfl_body where id_poz=@id_poz" +
                    " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", ref pd);

                if (string.IsNullOrEmpty(poznamka))
                {
                    poznamka = "";
                }

                res.Poznamka = poznamka;
            }

            return res;
        }

        /// <summary>
        /// The signing request has a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Creates a signing request for the agenda document id_dokumentu and returns the new id
        /// through id_poz. The header, template id, document id, first body version and first
        /// process step are written in one transaction. The signing process is created after the
        /// commit, and the request is advanced when a Signi handoff is the next state both before
        /// the first step and after.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, int id_dokumentu, decimal adresat, string duvod,
            out string kod_podpisu)
        {
            kod_podpisu = null;
            // A count of signature places of zero or less throws a notice saying the template
            // needs {sign1} to {signN} marks.
            int alowed = DokumentyVystavene.GetPocetPodpisu(id_dokumentu);
            Dictionary<string, (string, string)> nasledujiciStavy = new Dictionary<string, (string, string)>();
            bool predaniSigni = false;
            if (alowed > 0)
            {
                ParametryPrikazu pp = new ParametryPrikazu {new VelmeZo("id", DbType.Int32, id_dokumentu)};
                // The agenda's id_adresat owns the header. When it is null nothing is created and
                // the method returns without error, leaving id_poz unchanged.
                decimal? dok_agendy =
                    SqlPrikaz.ExecuteScalar<decimal?>("SELECT id_adresat FROM dok_agenda d WHERE d.id = @id", ref pp);
                if (dok_agendy != null)
                {
                    string strSql;
                    using (SqlPrikaz.CreateConnectionWithTrans())
                    {
                        try
                        {
                            string kod_smycky = "";
                            int? id_parent = null;
                            // kod_smycky and id_parent are filled by ref; kod_smycky is then
                            // passed to KrokProcesu.
                            id_poz = PozadavekZpracovaniAbstract.Workfl_hl_insert("podpis", (decimal) dok_agendy,
                                "dok_podpisy", ref kod_smycky, ref id_parent);
                            workfl_hodnoty.Save(id_poz, "id_sablony", getIdSablony(id_dokumentu), true);
                            SetIdDokumentu(id_poz, id_dokumentu);
                            strSql =
                                "INSERT INTO workfl_body (id, id_poz, verze, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @obdobi, @dnes, @os_cislo)";
                            ParametryPrikazu p = new ParametryPrikazu();
                            p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                            // The first body gets version 1; Update appends max(verze)+1.
                            p.Add(new VelmeZo("verze", DbType.Int32, 1));
                            p.Add(new VelmeZo("obdobi", DbType.Date, Globals.AktObdobi));
                            p.Add(new VelmeZo("dnes", DbType.Date, DateTime.Now.Date));
                            p.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                            SqlPrikaz.InsertWithSerial(strSql, "workfl_body", "id", true, p);
                            // The handoff check happens before KrokProcesu moves the workflow, and
                            // is repeated after the signing process exists.
                            nasledujiciStavy = DokumentyVystavene.GetNasledneStavyPozadavku(id_poz, false);
                            if (nasledujiciStavy != null && nasledujiciStavy.Count > 0 &&
                                nasledujiciStavy.First().Value.Item2.Contains("[exe:predat_Signi]"))
                            {
                                predaniSigni = true;
                            }

                            WorkflowProces.KrokProcesu(id_poz, kod_smycky, adresat, duvod, "");
                            SqlPrikaz.Commit();
                        }
                        catch
                        {
                            // Any failure rolls back the header, the stored values and the body
                            // row together, then rethrows.
                            SqlPrikaz.Rollback();
                            throw;
                        }
                    }

                    // The signing process is created after the commit, so its failure leaves the
                    // request in place. The exception is the case of an external signer with no
                    // addressees, where the request is deleted before the notice is rethrown.
                    if (id_poz != 0)
                    {
                        var osCisla = new List<decimal>();
                        bool isExternal = false;
                        try
                        {
                            var id_podpisu = DokumentyVystavene.InsertProcesPodpisu(
                                id_dokumentu, id_poz, out kod_podpisu, ref osCisla, ref isExternal);
                            workfl_hodnoty.Save(id_poz, "id_podpisu", (decimal?)id_podpisu, true);
                        }
                        catch (NoticeException nex)
                        {
                            if (isExternal && osCisla.Count == 0)
                            {
                                PozadavekSeznam.Delete(id_poz, id_poz, "podpis");
                            }
                            throw nex;
                        }
                        nasledujiciStavy = DokumentyVystavene.GetNasledneStavyPozadavku(id_poz, false);
                        // Advancing requires the handoff both at creation and now. A null target
                        // key is passed here, while Update passes the state key.
                        if (predaniSigni && nasledujiciStavy != null && nasledujiciStavy.Count > 0 &&
                            nasledujiciStavy.First().Value.Item2.Contains("[exe:predat_Signi]"))
                        {
                            DokumentyVystavene.PosunPozadavekDoDalsihoKroku(id_poz, null);
                        }
                    }
                }
            }
            else
            {
                throw new NoticeException(
                    "Dokument neobsahuje žádné podpisové místo. Doplňte šablonu dokumentu o značky {sign1} až {signN}");
            }
        }

        /// <summary>
        /// Applies the same template preference as the IdSablony fallback, but starts from an
        /// agenda row instead of from the request's dok_podpisy.
        /// </summary>
        private static int getIdSablony(int id_dok_agenda)
        {
            ParametryPrikazu pp = new ParametryPrikazu {new VelmeZo("id_dok_agenda", DbType.Int32, id_dok_agenda)};
            var sablony =
                SqlPrikaz.ExecuteCommand(
                    "SELECT d.id, dp.id AS id_predloha FROM dok_agenda da LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty LEFT OUTER JOIN dok_agenda dap ON dap.id = da.id_predlohy LEFT OUTER JOIN dokumenty dp ON dp.id = dap.id_dokumenty WHERE da.id = @id_dok_agenda",
                    ref pp).ToList(new {id = (int?)0, id_predloha = (int?)0}).FirstOrDefault();
            return sablony?.id_predloha ?? sablony?.id ?? 0;
        }

        /// <summary>
        /// Within one transaction, appends a new body version, archives all other bodies, runs any
        /// pending session document task for this request and recreates the signing process from
        /// the agenda in dok_podpisy. After the commit, the request is advanced to the first
        /// following state when isSigni is set and that state's actions contain [exe:predat_Signi].
        /// Example: with versions 1 and 2 present, version 3 is written and rows 1 and 2 get archiv
        /// 'a'.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update(int id_poz, bool isSigni, out string kod_podpisu)
        {
            kod_podpisu = null;
            Dictionary<string, (string, string)> nasledujiciStavy;
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                int maxVerze = 0;
                try
                {
                    ParametryPrikazu pv = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, id_poz)};
                    // With no body rows max() is null, so this becomes 0 and the new version is 1.
                    maxVerze = SqlPrikaz.ExecuteScalar<int?>("select max(verze) from workfl_body where id_poz=@id_poz", ref pv) ?? 0;
                    maxVerze++;
                    string strSql =
                        "INSERT INTO workfl_body (id, id_poz, verze, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @obdobi, @dnes, @os_cislo)";

                    ParametryPrikazu p = new ParametryPrikazu();
                    p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    p.Add(new VelmeZo("verze", DbType.Int32, maxVerze));
                    p.Add(new VelmeZo("obdobi", DbType.Date, Globals.AktObdobi));
                    p.Add(new VelmeZo("dnes", DbType.Date, DateTime.Now.Date));
                    p.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                    int id_ins = SqlPrikaz.InsertWithSerial(strSql, "workfl_body", "id", true, p);

                    ParametryPrikazu pp = new ParametryPrikazu();
                    pp.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    pp.Add(new VelmeZo("id", DbType.Int32, id_ins));
                    // Leaves only the new row non-archived, and _createMailBodySetProperties reads
                    // its note from that row.
                    SqlPrikaz.ExecuteNonQuery("UPDATE workfl_body SET archiv = 'a' WHERE id_poz = @id_poz AND id <> @id", true, pp);
                    var taskManager = UlozDokumentTaskManager.FromSession();
                    if (taskManager != null)
                    {
                        // The pending save task runs before the signing process is recreated
                        // below.
                        taskManager.ExecuteTaskByKey(id_poz);
                    }
                    ParametryPrikazu P = new ParametryPrikazu();
                    P.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    int? id_dok_agenda = SqlPrikaz.ExecuteScalar<int>("SELECT id_dok_agenda FROM dok_podpisy WHERE id_poz = @id_poz", ref P);
                    List<decimal> osCisla = new List<decimal>();
                    bool isExternal = false;
                    if (id_dok_agenda != null)
                    {
                        var id_podpisu = DokumentyVystavene.InsertProcesPodpisu(id_dok_agenda.Value, id_poz, out kod_podpisu, ref osCisla, ref isExternal);
                        workfl_hodnoty.Save(id_poz, "id_podpisu", (decimal?)id_podpisu, true);
                    }
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }

            nasledujiciStavy = DokumentyVystavene.GetNasledneStavyPozadavku(id_poz, false);
            if (isSigni && nasledujiciStavy != null && nasledujiciStavy.Count > 0 &&
                nasledujiciStavy.First().Value.Item2.Contains("[exe:predat_Signi]"))
            {
                DokumentyVystavene.PosunPozadavekDoDalsihoKroku(id_poz, nasledujiciStavy.First().Key);
            }
        }

        /// <summary>
        /// Calls the Get_UN overload with a login status only when one is given.
        /// </summary>
        public static string GetUNProperty(WorkflowMaster wf, string page, string control, string property,
            WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
        {
            if (workflowStatut == null)
            {
                return wf.Get_UN(page, control, property);
            }
            return wf.Get_UN(page, control, property, workflowStatut.Value);
        }

        /// <summary>
        /// Removes the signature rows first, then the cached document id so it cannot outlive the
        /// request, and finally the base request.
        /// </summary>
        public override void Delete(long poz_id)
        {
            DokumentyVystavene.DeletePodpisy(null, (int?) poz_id);
            CacheInfo.RemoveItemFromCache("Pozadavekpodpis.id_dokumentu_" + poz_id);
            base.Delete(poz_id);
        }
    }
}
