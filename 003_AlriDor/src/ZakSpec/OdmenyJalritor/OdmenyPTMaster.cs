/*
 * Sets up and refreshes the reward-sheet workflow for one period. The static Inicializace proxy
 * builds an instance for the period, runs instance Inicializace and sends the collected workflow
 * requests in a notification. Instance Inicializace gathers (employment, template name) pairs from
 * the customer's base template types. For each pair whose period is not wholly off-record, it
 * creates a sheet and initializes its workflow if the sheet reports that this was not yet done. It
 * then lets every template in SablonaPTCollection finish. The two static update methods walk each
 * template table's rows for the period date and refresh each sheet by its request id. A failing
 * sheet is written into the ref message instead of stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using System.Xml.Serialization;
using System.Data.Common;
using System.ServiceModel;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.Extensions;
using AlriDor.Systemizace;
using AlriDor.Zpravy;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class OdmenyPTMaster
    {
        /// <summary>
        /// Set once by the constructor. It is the exact datum value in queries, and the start of
        /// the range that ends at _obdobi.PosledniDen() in the off-record check.
        /// </summary>
        private DateTime _obdobi;

        /// <summary>
        /// Workflow parameters from sheets whose workflow was initialized during this instance's
        /// Inicializace call and that returned a GetWFParam value. It starts empty.
        /// </summary>
        public List<Str_workfl_proc> ZpracPozadavky { get; internal set; }

        public OdmenyPTMaster(DateTime obdobi)
        {
            _obdobi = obdobi;
            ZpracPozadavky = new List<Str_workfl_proc>();
        }

        #region Inicializace

        /// <summary>
        /// Counts pt_s_ks rows whose datum equals _obdobi exactly, so a single row is enough. For
        /// example, a count of 1 gives 1 &gt; 0 and returns true.
        /// </summary>
        public bool InicializaceProvedena()
        {
            var parametry = new ParametryPrikazu { new VelmeZo("datum", System.Data.DbType.Date, _obdobi) };
            int data = SqlPrikaz.ExecuteScalar<int>("select count(*) from pt_s_ks where datum=@datum", 0, ref parametry);
            return data > 0;
        }

        /// <summary>
        /// inicializace
        /// </summary>
        public void Inicializace()
        {
            // The pairs are read before the try, so a failure while collecting them is not wrapped
            // in the "Při inicializaci" exception.
            var pomery = _getPomeryProInicializaci();
            try
            {
                foreach (var pomer in pomery)
                {
                    if (Dny_Mimo.VsechnyDnyVMimoevidenci(pomer.Item1.OsCislo, (int)pomer.Item1.CisloPom, _obdobi, _obdobi.PosledniDen()))
                    {// v mimoevidenci je cele obdobi, nebudeme inicializovat
                        continue;
                    }
                    var sablonaPT = SablonaPT.Create(pomer.Item2,pomer.Item1.IdPracmista, _obdobi);
                    if (!sablonaPT.InicializaceWFProvedena(pomer.Item1.OsCislo, pomer.Item1.CisloPom))
                    {//inicializace pro tuto sablonu neprobehla, provedeme proto inicializaci wf
                        sablonaPT.Inicializace(pomer.Item1.OsCislo, pomer.Item1.CisloPom);
                        // Only sheets initialized in this call add a parameter. If the run is
                        // repeated after a successful one, those sheets are skipped and add
                        // nothing.
                        if (sablonaPT.GetWFParam.HasValue)
                            ZpracPozadavky.Add(sablonaPT.GetWFParam.Value);
                    }
                }

                // This step runs after the loop even when every pair was skipped. Each template in
                // a fresh collection gets the period before its InicializaceEnd is called.
                var sablony = new SablonaPTCollection();
                sablony.ForEach(aa =>
                {
                    aa.Obdobi = _obdobi;
                    aa.InicializaceEnd();
                });
            }
            catch (Exception ex)
            {
                // The original exception becomes InnerException, and the static Inicializace
                // appends that inner message to mess.
                throw new Exception("Při inicializaci došlo k chybě", ex);
            }
        }

        /// <summary>
        /// Zjistí pomery pro vyplneni.
        /// </summary>
        /// <returns></returns>
        private List<Tuple<StrPracPom, string>> _getPomeryProInicializaci()
        {
            var res = new List<Tuple<StrPracPom, string>>();
            // Activator.CreateInstance(Type) needs a public parameterless constructor, and the
            // cast throws if a returned type is not a SablonaPT. Pairs from all types are
            // concatenated in type order, and duplicates are kept.
            foreach (Type t in SablonaPTCollection.GetBaseTypesProZakaznika())
            {
                var sablona = (SablonaPT)Activator.CreateInstance(t);
                var pomery = sablona.PomeryProInicializaci(_obdobi);
                res.AddRange(pomery);
            }

            return res;
        }

        [Obecne.PBProxyMethod]
        public static void AktualizaceSablon(DateTime obdobi, ref string mess)
        {
            // For periods earlier than Globals.AktObdobi, nothing is read and mess is left as the
            // caller passed it.
            if (obdobi < Globals.AktObdobi)
                return;

            // One parameter list is built here and reused for the query on every template table.
            // Only the date is a parameter; the table name is formatted into the SQL text.
            var parametry = new ParametryPrikazu { new VelmeZo("datum", System.Data.DbType.Date, obdobi) };
            var sablonyColl = new SablonaPTCollection();
            foreach (SablonaPT sablona in sablonyColl)
            {
                using(IDataReader db_ptpol = SqlPrikaz.ExecuteReader(string.Format("select id_poz from {0} where datum=@datum ", sablona.TableName), parametry))
                {
                    while(db_ptpol.Read())
                    {
                        int id_poz = GetNullOrData.GetInt32(db_ptpol, 0, -1);
                        var sabPT = SablonaPT.Create(id_poz);
                        try
                        {
                            // Each sheet is rebuilt from its request id, and its own OsCislo and
                            // CisloPom are cast to decimal and short for the update.
                            sabPT.AktualizacePodlePichacek((decimal)sabPT.OsCislo, (short)sabPT.CisloPom);
                        }
                        catch (Exception ex)
                        {
                            // A failure does not end the loop. Each failure replaces mess, so
                            // after the run mess holds the text of the last failing sheet only.
                            // The inner message is appended only when it is non-empty.
                            mess = string.Format("{0} Při aktualizaci šablony {1}, id požadavku {2}, os. čísla {3} došlo k chybě: {4}",
                                        ex.Message, sabPT.NameId, id_poz, sabPT.OsCislo, ex?.InnerException?.Message?.Length > 0 ? ex.InnerException.Message : string.Empty);
                        }
                    }
                }
            }
        }

        public void UzavreniMesice(DateTime obdobi)
        {
            //pripraveno pro simulaci vyplneni PL APP
        }

        #region PBProxyMethods

        /// <summary>
        /// inicializace workflow
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="mess"></param>
        [Obecne.PBProxyMethod]
        public static void Inicializace(DateTime obdobi, ref string mess)
        {
            // Starting with an empty list means the notification below still runs, with no
            // requests, if initialization throws.
            var zpractest = new List<Str_workfl_proc>();
            // mess is cleared first, so a non-empty value afterwards means initialization failed.
            mess = string.Empty;
            try
            {
                var odmeny = new OdmenyPTMaster(obdobi);
                odmeny.Inicializace();
                zpractest = odmeny.ZpracPozadavky;
            }
            catch (Exception ex)
            {
                mess = "při inicializaci wf došlo k chybě: " + ex.Message + " " + (ex?.InnerException?.Message?.Length > 0 ? ex.InnerException.Message : string.Empty);
            }

            // The notification is sent on success and on failure alike.
            var notifikace = new NotifikacePT(obdobi, TypNotifikacePT.INICIALIZACE, "Inicializace workflow odměny");
            notifikace.PrepareAndSend(zpractest);
        }
        #endregion PBProxyMethods

        /// <summary>
        /// Aktualizuje daty dle hodnot v polích saz_pomeru a pevnych parametru pri prvni fazi
        /// </summary>
        /// <param name="obdobi"></param>
        public static void AktualizacePodlePomeruAParametru(DateTime obdobi, ref string mess)
        {
            // Same period guard as AktualizaceSablon. Rows of older periods are left alone.
            if (obdobi < Globals.AktObdobi)
                return;

            var parametry = new ParametryPrikazu { new VelmeZo("datum", System.Data.DbType.Date, obdobi) };
            var sablonyColl = new SablonaPTCollection();
            foreach (SablonaPT sablona in sablonyColl)
            {
                using (IDataReader db_ptpol = SqlPrikaz.ExecuteReader(string.Format("select id_poz from {0} where datum=@datum ", sablona.TableName), parametry))
                {
                    while (db_ptpol.Read())
                    {
                        int id_poz = GetNullOrData.GetInt32(db_ptpol, 0, -1);
                        var sabPT = SablonaPT.Create(id_poz);
                        try
                        {
                            // The Aktualizace mode refills the starting data of an existing sheet.
                            // This runs before the guarantee and start-date refreshes, which
                            // follow it in that order.
                            sabPT.DoplneniPocatecnichDat((decimal)sabPT.OsCislo, (short)sabPT.CisloPom,
                                                         id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT.Aktualizace);
                            // The guarantee refresh applies only to sheets that have a
                            // garancecastka column. The cast assumes every such sheet derives from
                            // SablonaBaseJalritorPT.
                            if (sabPT.Polozky.Any(aa => aa.DbName == "garancecastka")) //jina garance !!!
                                ((SablonaBaseJalritorPT)sabPT).AktualizaceGarance();
                            // Runs for every sheet whose data fill succeeded. If an earlier step
                            // throws, this step is skipped for that sheet and the error goes to
                            // mess.
                            sabPT.AktualizaceNastupu();
                        }
                        catch (Exception ex)
                        {
                            mess = string.Format("{0} Při aktualizaci šablony {1}, id požadavku {2}, os. čísla {3} došlo k chybě: {4}",
                                         ex.Message, sabPT.NameId, id_poz, sabPT.OsCislo, ex?.InnerException?.Message?.Length > 0 ? ex.InnerException.Message : string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static proxy over the instance check, for callers that only have the period.
        /// </summary>
        [Obecne.PBProxyMethod]
        public static bool InicializaceProvedena(DateTime obdobi)
        {
            var odmeny = new OdmenyPTMaster(obdobi);
            return odmeny.InicializaceProvedena();
        }

        #endregion Inicializace
    }
}
