/*
 * Defines two background tasks built on ASUlohaAbstract. ASUlohaCheckExternalSign asks
 * SignProcessing to check externally requested signatures and reports a summary of the returned
 * results through the start and completion events. ASUlohaTSARazitka first analyzes PDF signatures
 * that have no analysis yet, stores each result and adds long-term validation where it can. It
 * then picks signatures whose validity ended within the last 30 days, adds a document timestamp
 * from the configured TSA server and writes the changed PDF back to the info blob. A failure on
 * one document is reported through OnUlohaException and the loop continues with the next one.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.InfoBlob;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dokument
{
    public class ASUlohaCheckExternalSign : ASUlohaAbstract
    {
        /// <summary>
        /// Reports the start, runs the check once and derives every counter from the single
        /// returned list, so an empty list gives zero for all counters.
        /// </summary>
        public override void Run()
        {
            OnUlohaStarted(new ASUlohaArgs
            {
                EventName = "Start",
                Message = "Začátek zpracování",
                Time = DateTime.Now,
            });

            List<SignProcessing.ExternalSignCheckResult> result = SignProcessing.ZkontrolujVysledekExternihoPodpisu(null, this);

            int pocetZkontrolovanych = result.Count;
            // Signed and unsigned counts split the same list by IsSigned, so they always add up to
            // pocetZkontrolovanych. The state counts compare exact lowercase strings, so a state
            // with other casing falls into none of them.
            int pocetPodepsanych = result.Count(r => r.IsSigned);
            int pocetFixniSAR = result.Count(r => r.NotFindedNextStep);
            int pocetNepodepsanych = result.Count(r => !r.IsSigned);
            int pocetZamitnutych = result.Count(r => r.State == "rejected");
            int pocetVyprsenych = result.Count(r => r.State == "expired");
            int pocetCekajicich = result.Count(r => r.State == "pending");
            int pocetChyb = result.Count(r => !string.IsNullOrEmpty(r.Error));          // Počet záznamů s chybou

            OnUlohaCompleted(new ASUlohaArgs
            {
                EventName = "Konec",
                Message = $"Konec zpracování. Zkontrolovaných: {pocetZkontrolovanych}, podepsaných: {pocetPodepsanych}, čekajících: {pocetCekajicich}, následný krok nenalezen: {pocetFixniSAR}, nepodepsaných: {pocetNepodepsanych}, počet zamítnutých: {pocetZamitnutych}, počet expirovaných: {pocetVyprsenych}, počet chyb: {pocetChyb}",
                Time = DateTime.Now,
            });
        }

        /// <summary>
        /// Only forwards to the base implementation, so exceptions are reported exactly as
        /// ASUlohaAbstract reports them.
        /// </summary>
        internal override void OnUlohaException(ASUlohaExceptionArgs ex)
        {
            base.OnUlohaException(ex);
        }

        /// <summary>
        /// Declared without override, so it hides the base member, and it makes OnUlohaRunning
        /// callable from any code in the same assembly.
        /// </summary>
        protected internal void OnUlohaRunning(ASUlohaArgs args)
        {
            base.OnUlohaRunning(args);
        }
    }

    /// <summary>
    /// Třída poskytující funkce ouloh na analýzu a razítkování platnosti podpisů pro uložené dokumenty
    /// </summary>
    public class ASUlohaTSARazitka : ASUlohaAbstract
    {
        /// <summary>
        /// Stores the TSA endpoint and credentials that every call of RazitkujPodpis uses; they are
        /// not checked here.
        /// </summary>
        public ASUlohaTSARazitka(string tsaUrl, string tsaUser, string tsaPass)
        {
            _tsaUrl = tsaUrl;
            _tsaUser = tsaUser;
            _tsaPass = tsaPass;
        }

        /// <summary>
        /// Order matters: analysis runs first because the stamping query only selects rows whose
        /// analysis columns (analyzovano, pocet_podepsanych, vsechny_ltv, vsechny_tsa, platnost_do)
        /// are filled.
        /// </summary>
        public override void Run()
        {
            OnUlohaStarted(new ASUlohaArgs
            {
                EventName = "Start ",
                Message = "Začátek zpracování",
                Time = DateTime.Now,
            });

            AnalyzujPodpisy();

            OnUlohaRunning(new ASUlohaArgs
            {
                EventName = "Průběh ",
                Message = "Zpuštění razítkování dokumentů",
                Time = DateTime.Now
            });

            List<PodpisIdInfo> podpisy = PodpisyKOrazitkovani();

            OnUlohaRunning(new ASUlohaArgs
            {
                EventName = "Průběh ",
                Message = $"Dokumentů k oražení: {podpisy.Count}",
                Time = DateTime.Now
            });

            // Counts every document for which RazitkujPodpis returned true, which includes
            // documents whose stamping threw after the PDF had been opened.
            int pocetOrazitkovanych = 0;
            foreach (PodpisIdInfo podpis in podpisy)
            {
                if (RazitkujPodpis(podpis))
                {
                    pocetOrazitkovanych++;
                }
            }

            OnUlohaCompleted(new ASUlohaArgs
            {
                EventName = "Konec ",
                Message = $"Konec zpracování, počet orazítkovaných: {pocetOrazitkovanych}",
                Time = DateTime.Now
            });
        }

        /// <summary>
        /// Vrátí true, pokud byl zpracován alespoň jeden podpis
        /// </summary>
        public bool AnalyzujPodpisy()
        {
            OnUlohaRunning(new ASUlohaArgs
            {
                EventName = "Průběh ",
                Message = "Zpuštění analýzy podpisů",
                Time = DateTime.Now
            });

            List<PodpisIdInfo> podpisy = NeanalyzovanePodpisy();

            OnUlohaRunning(new ASUlohaArgs
            {
                EventName = "Průběh ",
                Message = $"Podpisů k analýze: {podpisy.Count}",
                Time = DateTime.Now
            });

            int pocetAnalyzovanych = 0;
            bool nezpracovano = false;
            foreach (PodpisIdInfo podpis in podpisy)
            {
                bool byloFinco = AnalyzujPodpis(podpis);
                if (byloFinco)
                {
                    pocetAnalyzovanych++;
                }
                // Becomes true with the first opened PDF and then stays true, so the result equals
                // pocetAnalyzovanych > 0.
                nezpracovano |= byloFinco;
            }

            OnUlohaRunning(new ASUlohaArgs
            {
                EventName = "Průběh ",
                Message = $"Podpisů analyzováno: {pocetAnalyzovanych}",
                Time = DateTime.Now
            });

            return nezpracovano;
        }

        public List<PodpisIdInfo> PodpisyKOrazitkovani()
        {
            // Picks analyzed signatures with at least one signed signature and skips those that
            // are both all-LTV and all-TSA. It keeps only validity dates in the window (today
            // minus 30 days, today], and when the agenda has an end date the signature must expire
            // before it. Example: a validity that ended yesterday qualifies, but one that ended
            // exactly 30 days ago does not, because the lower bound is exclusive.
            string cmd = @"SELECT p.id_podpisu, p.id_infoblob FROM dok_podpisy p 
                        INNER JOIN dok_agenda a ON p.id_dok_agenda = a.id AND (a.platnost_do IS NULL OR p.platnost_do < a.platnost_do) 
                        WHERE p.analyzovano IS NOT NULL AND p.pocet_podepsanych IS NOT NULL AND p.pocet_podepsanych > 0 
                        AND NOT (p.vsechny_ltv IS NOT NULL AND p.vsechny_ltv = 1 AND p.vsechny_tsa IS NOT NULL AND p.vsechny_tsa = 1) 
                        AND p.platnost_do IS NOT NULL AND p.platnost_do <= @dnes AND p.platnost_do > @timebuff ";

            // Both bounds are passed as DbType.Date taken from the local date, so the time of day
            // of the run does not shift the window.
            ParametryPrikazu pars = new ParametryPrikazu()
            {
                  new VelmeZo("dnes", System.Data.DbType.Date,DateTime.Now.Date),
                  new VelmeZo("timebuff", System.Data.DbType.Date,DateTime.Now.AddDays(-30).Date)
            };

            return SqlPrikaz.ExecuteCommand(cmd, ref pars).ToList<PodpisIdInfo>();
        }

        public List<PodpisIdInfo> NeanalyzovanePodpisy()
        {
            // Selects PDF signatures (the file type is compared case-insensitively via UPPER) that
            // have a blob, a positive signature count and no analysis yet. The inner join also
            // drops rows whose blob row does not exist.
            string cmd = @"SELECT p.id_podpisu, p.id_infoblob FROM dok_podpisy p
                        INNER JOIN info_blob b ON p.id_infoblob = b.id
                        WHERE p.id_infoblob IS NOT NULL AND p.typ_souboru IS NOT NULL AND UPPER (p.typ_souboru) ='PDF'
                        AND p.pocet_podpisu IS NOT NULL AND p.pocet_podpisu > 0 AND p.analyzovano IS NULL";

            return SqlPrikaz.ExecuteCommand(cmd).ToList<PodpisIdInfo>();
        }

        /// <summary>
        /// Provede analýzu podpisu PDF a zapíše výsledek analýzy do databáze.
        /// </summary>
        /// <param name="podpis">Id_podpisu a id_infoblob informace</param>
        /// <returns>Vrátí true pokud je informace PDF, jinak false</returns>
        public bool AnalyzujPodpis(PodpisIdInfo podpis)
        {
            bool jeFinco = false;
            // Returns false without touching the database when the row has no blob id or the blob
            // cannot be read.
            if (podpis.id_infoblob.HasValue)
            {
                InfoBlob.InfoBlob.InfoBlobRadek r;
                if (InfoBlob.InfoBlob.Read(podpis.id_infoblob.Value, out r))
                {
                    try
                    {
                        using (PDF pdf = new PDF(r.informace))
                        {
                            PlatnostInfo pi = null;
                            // Set before the analysis runs, so any exception after the PDF was
                            // opened still makes the method return true.
                            jeFinco = true;
                            pi = pdf.AnalyzujPodpisy();
                            // Long-term validation is added only to a valid document whose
                            // signatures all have a TSA timestamp but are not all LTV. The blob is
                            // rewritten only if a second analysis confirms that every signature is
                            // now LTV; otherwise the stored PDF stays unchanged.
                            if (pi.JeValidni && pi.VsechnyPodpisyMajiTSA && !pi.VsechnyPodpisyJsouLTV)
                            {
                                pdf.AddLongTermValidation();
                                pi = pdf.AnalyzujPodpisy();
                                if (pi.VsechnyPodpisyJsouLTV)
                                {
                                    r.informace = pdf.Bytes;
                                    InfoBlob.InfoBlob.Write(ref r);
                                }
                            }
                            // The latest analysis result is stored in every case, including when
                            // LTV was not attempted or did not take effect.
                            pi.UpdateInfoDB(podpis.id_podpisu);
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is reported and the method returns, so the caller's loop goes
                        // on with the next signature.
                        OnUlohaException(new ASUlohaExceptionArgs
                        {
                            Data = $"Při analýze podpisu s ID {podpis.id_podpisu} došlo k chybě.",
                            Exception = e,

                        });
                        return jeFinco;
                    }
                }
            }
            return jeFinco;
        }

        public bool RazitkujPodpis(PodpisIdInfo podpis)
        {
            bool jeFinco = false;
            if (podpis.id_infoblob.HasValue)
            {
                InfoBlob.InfoBlob.InfoBlobRadek r;
                if (InfoBlob.InfoBlob.Read(podpis.id_infoblob.Value, out r))
                {
                    try
                    {
                        using (PDF pdf = new PDF(r.informace))
                        {
                            jeFinco = true;
                            // The stamped bytes are written to the blob before the new analysis,
                            // so if the analysis or UpdateInfoDB throws, the blob already holds
                            // the stamp while the database record keeps its older analysis.
                            pdf.AddTsaDocRazitko(_tsaUrl, _tsaUser, _tsaPass);
                            r.informace = pdf.Bytes;
                            InfoBlob.InfoBlob.Write(ref r);
                            PlatnostInfo pi = pdf.AnalyzujPodpisy();
                            pi.UpdateInfoDB(podpis.id_podpisu);
                        }
                    }
                    catch (Exception e)
                    {
                        OnUlohaException(new ASUlohaExceptionArgs
                        {
                            Data = $"Při razítkování podpisu s ID {podpis.id_podpisu} došlo k chybě.",
                            Exception = e,
                        });
                        return jeFinco;
                    }
                }
            }
            return jeFinco;
        }

        /// <summary>
        /// Set only by the constructor and passed unchanged to AddTsaDocRazitko.
        /// </summary>
        private string _tsaUrl { get; set; }
        private string _tsaUser { get; set; }
        private string _tsaPass { get; set; }

        /// <summary>
        /// Property names match the columns id_podpisu and id_infoblob returned by both queries. A
        /// null id_infoblob makes both per-signature methods return false.
        /// </summary>
        public class PodpisIdInfo
        {
            public int id_podpisu { get; set; }

            public int? id_infoblob { get; set; }
        }
    }
}
