/*
 * Sends changes from the HR database to the OKbase web services: employees, employment contracts
 * with their evidence state and vacation entitlement, job positions and organisational units.
 * ZpracujZaznam stores the incoming ExportOsCislo record in _data and hands it to the base class.
 * The overrides and helpers read that shared record, query the database through SqlPrikaz,
 * ZdrojZprac, DataZprac and AlriDor.Funkce, and build nested service types, such as an employee
 * holding a single contract or a unit holding a single position. Each result goes to an OKbase
 * import call together with the record id, which also tags every InnerAudit message. Vacation
 * entitlement is sent only when NarokNaDovTransfer is on.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Systemizace;
using BelnoTro;
using System;
using OKbaseService.ServiceReferenceZamestnanec;
using OKbaseService.ServiceReferenceOrganizacniStruktura;
using OKbaseService.ServiceReferencePPV;

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    /// <summary>
    /// One instance handles one export record. The constructor fixes the record id, and
    /// ZpracujZaznam must supply the data before any override that reads _data runs.
    /// </summary>
    public class RalnoRia : EntityProcess_mivarix
    {
        /// <summary>
        /// Record id passed to every OKbase import and InnerAudit call, so service results and
        /// audit messages are tied to the record being processed.
        /// </summary>
        private long _IDZaznamu;
        /// <summary>
        /// Set to OK by the constructor. Only UpdateZarazeniNaMisto changes it, and it never sets
        /// it back to OK.
        /// </summary>
        private ProcessState _processState;
        /// <summary>
        /// The record being processed. It stays null until ZpracujZaznam assigns it, so overrides
        /// that dereference it must not run earlier.
        /// </summary>
        private ExportOsCislo _data;

        /// <summary>
        /// Private wrapper over _IDZaznamu. Methods use the field and the property interchangeably,
        /// with the same result.
        /// </summary>
        private long IDZaznamu
        {
            get { return _IDZaznamu; }
            set { _IDZaznamu = value; }
        }

        /// <summary>
        /// Public so the caller can read the outcome after processing, for example NextRecord when
        /// a contract at a position has not started yet.
        /// </summary>
        public ProcessState ProcessState
        {
            get { return _processState; }
            set { _processState = value; }
        }

        /// <summary>
        /// Decides whether vacation entitlement is sent at all. InsertContract, UpdateDovolena and
        /// UpdateDovolenaAllEmployees all check it.
        /// </summary>
        public bool NarokNaDovTransfer
        {
            get
            {
                bool res = false;
                // Nothing in this class assigns _narokNaDovTransfer after its initializer, so this
                // path is taken. The app setting is re-read on every access and compared
                // case-sensitively, so "True" or a missing key gives false.
                if (_narokNaDovTransfer == -1)
                {
                    res = System.Configuration.ConfigurationManager.AppSettings["OKbase_NarokNaDovTransfer"] == "true";
                }
                else
                {
                    // Explicit override: 1 means on and any other value means off.
                    res = _narokNaDovTransfer == 1;
                }
                return res;
            }
        }

        /// <summary>
        /// -1 means "not set here; use the OKbase_NarokNaDovTransfer app setting".
        /// </summary>
        private short _narokNaDovTransfer = -1;

        public RalnoRia(long aIDZaznamu)
        {
            _IDZaznamu = aIDZaznamu;
            this.ProcessState = ServiceUtils.ProcessState.OK;
        }

        /// <summary>
        /// Formats decimal hours as hours:minutes. The whole part is taken by a cast, and the
        /// fraction is scaled to minutes and rounded. For example, 7.5 gives 7 and
        /// round(0.5*60)=30, so "7:30"; 2.25 gives "2:15"; 160 gives "160:00". Minutes are padded
        /// to two digits, so 3.1 gives "3:06".
        /// </summary>
        private string GetHodinyDovolene(decimal aHodnota)
        {
            int data = (int)aHodnota;
            int minuty = (int)Math.Round((aHodnota - data) * 60);
            string sMinuty = minuty.ToString().PadLeft(2, '0');

            return string.Format("{0}:{1}", data, sMinuty);
        }

        /// <summary>
        /// The only place that sets _data. The status is always "OK" when the call returns;
        /// exceptions from AsignEntity reach the caller unchanged.
        /// </summary>
        public string ZpracujZaznam(ExportOsCislo aData)
        {
            string status = "OK";
            _data = aData;
            try
            {
                AsignEntity(aData); // volá základní metody třídy ancestor
            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// Sends the full employee built from the personal number. Nothing is sent, and nothing is
        /// audited, while the number is not yet in PRACOVNICI. OsCislo must have a value, because
        /// .Value on null throws.
        /// </summary>
        public override void InsertEmployee()
        {
            decimal os_cislo = _data.OsCislo.Value;

            if (!AlriDor.Funkce.Pracovnici.ExistOsCislo(os_cislo)) // test zda existuje os. č. v tab. PRACOVNICI
                return; // zaměstnanec zatím neexistuje v tabulce PRACOVNICI

            Zamestnanec ud_zam = new Zamestnanec();
            OKbaseService.ServiceReferenceZamestnanec.ZamestnanecType evidEntity = new OKbaseService.ServiceReferenceZamestnanec.ZamestnanecType();

            evidEntity = ud_zam.SetData(os_cislo, evidEntity);

            OKbase.ZamestnanciImport(evidEntity, IDZaznamu);
        }

        /// <summary>
        /// Sends only the changed column (Polozky.Sloupec) with its new value (Polozky.Nove), not
        /// the whole employee. The existence check matches InsertEmployee.
        /// </summary>
        public override void UpdateEmployee()
        {
            decimal os_cislo = _data.OsCislo.Value;

            if (!AlriDor.Funkce.Pracovnici.ExistOsCislo(os_cislo))
                return;


            OKbaseService.ServiceReferenceZamestnanec.ZamestnanecType evidEntity = new OKbaseService.ServiceReferenceZamestnanec.ZamestnanecType();
            Zamestnanec ud_zam = new Zamestnanec();

            // The key is set before SetData, so the entity handed to it already identifies the
            // employee for the import.
            evidEntity.osobniCislo = Convert.ToString(os_cislo);
            evidEntity = ud_zam.SetData(_data.Polozky.Sloupec, _data.Polozky.Nove, evidEntity);

            OKbase.ZamestnanciImport(evidEntity, IDZaznamu);
        }

        /// <summary>
        /// Builds and sends a complete contract: the prac_pom row, the optional vacation
        /// entitlement and the evidence state, all wrapped in the employee. After the import it
        /// updates the contract's job position.
        /// </summary>
        public override void InsertContract()
        {
            // 1.Zjistit údaje pro OKbase z PRAC_POM, 2.ukládaní dat v OKbase

            OKbaseService.ServiceReferenceZamestnanec.PpvType evidEntityPpv = new OKbaseService.ServiceReferenceZamestnanec.PpvType();
            PracovniPomer ud_ppom = new PracovniPomer(_data);

            // _data.Podminka is appended verbatim as the WHERE clause, so it must be a complete
            // SQL condition on prac_pom.
            string strSqlSQLPortal = "SELECT os_cislo, cislo_pom, datum_nastupu, datum_ukonc, datum_skut_nast, druh_pom, hod_uvazek, id_pracmist FROM prac_pom WHERE " + _data.Podminka; ;

            System.Data.IDataReader prdRSdr = null;
            try
            {
                prdRSdr = SqlPrikaz.ExecuteReader(strSqlSQLPortal, null);
                // Only the first matching row is used. With no rows nothing is sent, and the
                // reader is still disposed in the finally block.
                if (prdRSdr.Read())
                {
                    decimal osCislo = Convert.ToDecimal(prdRSdr["os_cislo"]);
                    short cisloPoměru = Convert.ToInt16(prdRSdr["cislo_pom"]);
                    int PMId = Convert.ToInt32(prdRSdr["id_pracmist"]);
                    // datum_nastupu must not be null here, because .Value throws when GetDateTime
                    // returns null. The end date may be null.
                    DateTime zacPomeru = GetNullOrData.GetDateTime(prdRSdr, "datum_nastupu").Value;
                    DateTime? konPomeru = GetNullOrData.GetDateTime(prdRSdr, "datum_ukonc");

                    // Checked before anything is sent, so a contract on the unspecified position
                    // produces only the audit message.
                    if (DataZprac.IsPMNespecifikovano(PMId))
                    {
                        MiroRix.InnerAudit(_IDZaznamu, ("Zaměstnanec je zařazen na prac. místo č. 0-Nespecifikováno. Zpracování bude ukončeno"));
                        return;
                    }

                    // Each non-null column is passed to SetData by its trimmed, lower-case name
                    // and trimmed text value. Null columns are skipped and leave the matching
                    // contract fields unset.
                    for (int j = 0; j < prdRSdr.FieldCount; j++)
                    {
                        string vNazev = prdRSdr.GetName(j).ToLower();
                        vNazev = vNazev.Trim();

                        if (!prdRSdr.IsDBNull(j))
                        {
                            string vHodnota = prdRSdr[vNazev].ToString();
                            vHodnota = vHodnota.Trim();
                            evidEntityPpv = ud_ppom.SetData(vNazev, vHodnota, evidEntityPpv);
                        }
                    }

                    if (NarokNaDovTransfer)
                    {
                        // Defaults: the entitlement year is the current calendar year, and the
                        // calculation date is the current period from Akt_obdobi.Get.
                        long rok = DateTime.Today.Year;
                        DateTime datumVypoctu = AlriDor.Funkce.Akt_obdobi.Get();

                        // Compared with today's calendar year. For example, a start on 15 March of
                        // next year sets rok to next year and datumVypoctu to 1 March of next
                        // year, so the entitlement is computed for the first month of the
                        // contract.
                        if (DateTime.Today.Year < zacPomeru.Year) //Pokud rok nástupu je v budoucí (Letos je 2019, ale zaměstnanec nastupuje v roce 2020)
                        {
                            //Uděláme tento workaround, protože RalnoRia ještě nepodporuje budoucí přidělení nároku na dovolenou.
                            rok = zacPomeru.Year;
                            datumVypoctu = new DateTime(zacPomeru.Year, zacPomeru.Month, 1);
                        }

                        // DovInfo supplies the three amounts used below: the statutory
                        // entitlement, the minimum days and this year's entitlement in hours.
                        AlriDor.Funkce.StrDovolena dovolena = new AlriDor.Funkce.Dovolena(osCislo, cisloPoměru, datumVypoctu).DovInfo();

                        NarokNaDovolenouType narokNaDovolenou = new NarokNaDovolenouType();

                        narokNaDovolenou.rok = rok;
                        narokNaDovolenou.vymera = (double)dovolena.NarokZakonny; // Celkovy narok - (Zakonny + Min + navyseny)
                        narokNaDovolenou.lonskaDovolena = (double)dovolena.NarokMinDny; // Zbytek dov. za posledni rok
                        // NarokLetos is in hours and is sent as text, for example 160 becomes
                        // "160:00".
                        string sNarok = GetHodinyDovolene(dovolena.NarokLetos);
                        narokNaDovolenou.narok = sNarok; // Tohoto rok

                        // A one-element array, so this contract carries exactly one entitlement
                        // record for the year.
                        evidEntityPpv.narokNaDovolenou = new NarokNaDovolenouType[1];
                        evidEntityPpv.narokNaDovolenou[0] = narokNaDovolenou;
                    }

                    DateTime? datumEvidencniStavZac = null;
                    DateTime? datumEvidencniStavKon = null;
                    int? valEvidStav = null;
                    // The return value is treated as a count of matches for today. The state code
                    // and the start and end dates come back through the ref arguments.
                    int retCount = BelnoTro.ZdrojZprac.MimoStav(osCislo, cisloPoměru, DateTime.Today.Date, ref valEvidStav, ref datumEvidencniStavZac, ref datumEvidencniStavKon);
                    // Several matches are only audited. Processing continues with whatever
                    // MimoStav left in the ref values.
                    if (retCount > 1)
                    {
                        MiroRix.InnerAudit(IDZaznamu, "Pro osobní číslo <" + osCislo.ToString() + "> a číslo poměru <" + cisloPoměru.ToString() + "> bylo nalezeno více absencí!");
                    }
                    else if (retCount == 0) // ve stavu = 0 je evid. stav vypočítán ze začátku prac.poměru
                    {
                        // With no match, the evidence state starts at the contract start. The end
                        // stays as MimoStav left it.
                        datumEvidencniStavZac = zacPomeru;
                    }


                    EvidencniStavType evidEntityEvidStav = new EvidencniStavType();
                    // With no state code, "1" is sent. Otherwise the code is translated through
                    // Ciselniky.GetEvidStav.
                    evidEntityEvidStav.evidencniStav = valEvidStav.HasValue ? Ciselniky.GetEvidStav(valEvidStav.Value) : "1";
                    // A null DateTime? reaches ConvertDate as null, which is neither DBNull,
                    // DateTime nor string, so an empty string is sent.
                    evidEntityEvidStav.zacatekEvidencnihoStavu = ConvertDate(datumEvidencniStavZac);
                    evidEntityEvidStav.konecEvidencnihoStavu = ConvertDate(datumEvidencniStavKon);
                    evidEntityPpv.evidencniStav = new EvidencniStavType[1];
                    evidEntityPpv.evidencniStav[0] = evidEntityEvidStav;


                    ZamestnanecType evidEntity = new ZamestnanecType();
                    Zamestnanec ud_zam = new Zamestnanec();

                    // The employee part is filled from the personal number as in InsertEmployee,
                    // and the contract is attached as its only PPV.
                    evidEntity = ud_zam.SetData(osCislo, evidEntity);
                    evidEntity.ppv = new PpvType[1];
                    evidEntity.ppv[0] = evidEntityPpv;

                    // The contract is imported before the position update below, so the position
                    // assignment refers to a contract that has already been sent.
                    OKbase.ZamestnanciImport(evidEntity, IDZaznamu);

                    // 3. Zařazení na prac.místo

                    if (BelnoTro.ZdrojZprac.IsPMSoucastiPlatneOJ(PMId))
                    {
                        // The position is updated only when it belongs to a valid organisational
                        // unit.
                        UpdateJobTitle(PMId);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early return for the unspecified position, so
                // the reader is always closed and disposed.
                if (prdRSdr != null)
                {
                    if (!prdRSdr.IsClosed)
                        prdRSdr.Close();
                    prdRSdr.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles a change of one contract column. Changes from the absence table take their own
        /// path. Other changes send the changed column, and a change of the end date also refreshes
        /// the vacation entitlement.
        /// </summary>
        public override void UpdateContract()
        {
            decimal os_cislo = _data.OsCislo.Value;
            short cislo_pom = _data.Cislo_pom.Value;

            // Same stop rule as InsertContract, here checked by personal number and contract
            // number.
            if (DataZprac.IsPMNespecifikovano(os_cislo, cislo_pom))
            {
                MiroRix.InnerAudit(_IDZaznamu, ("Zaměstnanec je zařazen na prac. místo č. 0-Nespecifikováno. Zpracování bude ukončeno"));
                return;
            }

            if (_data.Tabulka == "absence")
            {
                // An absence change recomputes the evidence state and then the entitlement. The
                // column-level update below is not run for it.
                UpdateAbsence();
                UpdateDovolena(os_cislo, cislo_pom);
                return;
            }

            ZamestnanecType evidEntity = new ZamestnanecType();
            PracovniPomer ud_ppom = new PracovniPomer(_data);

            evidEntity.osobniCislo = Convert.ToString(os_cislo);

            PpvType evidEntityPpv = new PpvType();

            // The contract key is set before SetData, so only the key and the changed column are
            // sent.
            evidEntityPpv.cisloPpv = Convert.ToString(cislo_pom);
            evidEntityPpv = ud_ppom.SetData(_data.Polozky.Sloupec, _data.Polozky.Nove, evidEntityPpv);
            evidEntity.ppv = new PpvType[1];
            evidEntity.ppv[0] = evidEntityPpv;

            OKbase.ZamestnanciImport(evidEntity, IDZaznamu);

            DateTime datum = DateTime.Today.Date;

            bool pracPom = BelnoTro.ZdrojZprac.IsPracPom(os_cislo, cislo_pom, datum); // kvûli zmûnû data ukonèení pracovního pomìru
            // The entitlement is recomputed only for an update of datum_ukonc on a contract that
            // IsPracPom reports for today. Changes to other columns, or to contracts not valid
            // today, skip it.
            if (_data.Stav == ExportItemStav.Aktualizovat && _data.Polozky.Sloupec == "datum_ukonc" && pracPom)
            {
                UpdateDovolena(_data.OsCislo.Value, _data.Cislo_pom.Value);
            }
        }

        /// <summary>
        /// The contract to delete is identified by personal number and contract number only. A
        /// contract on the unspecified position is not deleted; only the audit message is written.
        /// </summary>
        public override void DeleteContract()
        {
            decimal os_cislo = _data.OsCislo.Value;
            short cislo_pom = _data.Cislo_pom.Value;

            if (DataZprac.IsPMNespecifikovano(os_cislo, cislo_pom))
            {
                MiroRix.InnerAudit(_IDZaznamu, ("Zaměstnanec je zařazen na prac. místo č. 0-Nespecifikováno. Zpracování bude ukončeno"));
                return;
            }

            PpvDeleteType ppvData = new PpvDeleteType();

            ppvData.osobniCislo = os_cislo.ToString();
            ppvData.cisloPpv = cislo_pom.ToString();

            OKbase.PPVDelete(ppvData, IDZaznamu);
        }

        /// <summary>
        /// Recomputes the evidence state of the contract for today and sends it alone, without the
        /// other contract fields.
        /// </summary>
        public void UpdateAbsence()
        {
            decimal os_cislo = _data.OsCislo.Value;
            short cislo_pom = _data.Cislo_pom.Value;

            DateTime? datumEvidencniStavZac = null;
            DateTime? datumEvidencniStavKon = null;
            int? valEvidStav = null;
            int retCount = BelnoTro.ZdrojZprac.MimoStav(os_cislo, cislo_pom, DateTime.Today.Date, ref valEvidStav, ref datumEvidencniStavZac, ref datumEvidencniStavKon);
            if (retCount > 1)
            {
                MiroRix.InnerAudit(IDZaznamu, "Pro osobní číslo <" + os_cislo.ToString() + "> a číslo poměru <" + cislo_pom.ToString() + "> bylo nalezeno více absencí!");
            }
            else if (retCount == 0) // ve stavu = 0 je evid. stav vypočítán ze začátku prac.poměru
            {
                // Only when MimoStav found nothing: if the record carries a validity whose end is
                // before today, the state starts the day after that end. For example, an end
                // yesterday gives a start of today.
                if (_data.platnost.isPlatnost && _data.platnost.platnost_do.HasValue)
                {
                    if (_data.platnost.platnost_do < DateTime.Today.Date)
                    {
                        datumEvidencniStavZac = _data.platnost.platnost_do.Value.AddDays(1);
                    }
                }
                // Otherwise the state starts at the contract start read from prac_pom.
                if (!datumEvidencniStavZac.HasValue)
                {
                    datumEvidencniStavZac = Convert.ToDateTime(BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(os_cislo, cislo_pom, "datum_nastupu"));
                }
                // A contract with an end date passes that date as the end of the state. An
                // open-ended contract leaves the end empty, and ConvertDate turns it into "".
                if (!datumEvidencniStavKon.HasValue) //kontrolujeme kvuli pracovnimu pomeru na dobu urcitou.
                {
                    string sKonecPomeru = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(os_cislo, cislo_pom, "datum_ukonc");
                    if (!String.IsNullOrEmpty(sKonecPomeru)) //Pokud je konec pomeru definovany
                    {
                        datumEvidencniStavKon = Convert.ToDateTime(sKonecPomeru);
                    }
                }
            }

            // The employee carries only the personal number and one contract with the evidence
            // state, so only that part is imported.
            ZamestnanecType evidEntityZ = new ZamestnanecType() { osobniCislo = os_cislo.ToString() };

            PpvType evidEntityPpv = new PpvType();
            evidEntityPpv.cisloPpv = cislo_pom.ToString();

            EvidencniStavType evidEntityEvidStav = new EvidencniStavType();
            evidEntityEvidStav.evidencniStav = valEvidStav.HasValue ? Ciselniky.GetEvidStav(valEvidStav.Value) : "1";
            evidEntityEvidStav.zacatekEvidencnihoStavu = ConvertDate(datumEvidencniStavZac);
            evidEntityEvidStav.konecEvidencnihoStavu = ConvertDate(datumEvidencniStavKon);
            evidEntityPpv.evidencniStav = new EvidencniStavType[1];
            evidEntityPpv.evidencniStav[0] = evidEntityEvidStav;

            evidEntityZ.ppv = new PpvType[1];
            evidEntityZ.ppv[0] = evidEntityPpv;

            OKbase.ZamestnanciImport(evidEntityZ, IDZaznamu);
        }

        /// <summary>
        /// Sends only the vacation entitlement of one contract. It returns at once when
        /// NarokNaDovTransfer is off.
        /// </summary>
        public void UpdateDovolena(decimal aOsCislo, short aCisloPom)
        {
            if (!NarokNaDovTransfer)
                return;

            ZamestnanecType zam = new ZamestnanecType() { osobniCislo = Convert.ToString(aOsCislo) };

            PpvType ppv = new PpvType();
            ppv.cisloPpv = Convert.ToString(aCisloPom);

            zam.ppv = new PpvType[1];
            zam.ppv[0] = ppv;


            // The start date is read from prac_pom as text and converted with Convert.ToDateTime.
            DateTime zacPomeru = Convert.ToDateTime(BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "datum_nastupu"));
            DateTime datumVypoctu = AlriDor.Funkce.Akt_obdobi.Get();
            // Unlike InsertContract, the year comes from the current period and not from today's
            // calendar year, and the future-start test below compares against it.
            long rok = datumVypoctu.Year;


            // For example, if the current period is in one year and the contract starts in May of
            // the next year, rok becomes the next year and the calculation date becomes 1 May of
            // that year.
            if (rok < zacPomeru.Year) //Pokud rok nástupu je v budoucí (Letos je 2019, ale zaměstnanec nastupuje v roce 2020)
            {
                //Uděláme tento workaround, protože RalnoRia ještě nepodporuje budoucí přidělení nároku na dovolenou.
                rok = zacPomeru.Year;
                datumVypoctu = new DateTime(zacPomeru.Year, zacPomeru.Month, 1);
            }

            AlriDor.Funkce.StrDovolena dovolena = new AlriDor.Funkce.Dovolena(aOsCislo, aCisloPom, datumVypoctu).DovInfo();

            NarokNaDovolenouType narokNaDovolenou = new NarokNaDovolenouType();

            narokNaDovolenou.rok = rok;
            narokNaDovolenou.vymera = (double)dovolena.NarokZakonny; // Celkovy narok - (Zakonny + Min + navyseny)
            narokNaDovolenou.lonskaDovolena = (double)dovolena.NarokMinDny; // Zbytek dov. za posledni rok
            string sNarok = GetHodinyDovolene(dovolena.NarokLetos);
            narokNaDovolenou.narok = sNarok; // Tohoto rok

            ppv.narokNaDovolenou = new NarokNaDovolenouType[1];
            ppv.narokNaDovolenou[0] = narokNaDovolenou;

            // One import per call: the contract key plus its single entitlement record.
            OKbase.ZamestnanciImport(zam, IDZaznamu);
        }

        /// <summary>
        /// Recomputes the entitlement of every contract that overlaps the current calendar month,
        /// with one UpdateDovolena call, and so one import, per contract.
        /// </summary>
        public void UpdateDovolenaAllEmployees()
        {
            if (!NarokNaDovTransfer)
                return;

            decimal osCislo;
            short cisloPom;
            DateTime akt_obd_od, akt_obd_do, aktAccObd;
            string strAktOd, strAktDo, dotaz;

            DateTime datumVypoctu = DateTime.Today;
            akt_obd_od = datumVypoctu.Date;
            aktAccObd = AlriDor.Globals.AktObdobi;

            aktAccObd.AddMonths(-1);
            // Month bounds come from today and not from the period. For example, with today on the
            // 17th of a 30-day month, contracts starting by the 30th and ending on or after the
            // 1st, or with no end, are selected.
            strAktOd = SqlPrikaz.DateTimeToString(new DateTime(akt_obd_od.Year, akt_obd_od.Month, 1));
            strAktDo = SqlPrikaz.DateTimeToString(akt_obd_od.PosledniDen());

            dotaz = "SELECT os_cislo, cislo_pom, datum_nastupu " +
                    "FROM prac_pom " +
                    "WHERE (datum_nastupu <= " + strAktDo + " AND (datum_ukonc >= " + strAktOd + " OR datum_ukonc IS NULL))";

            System.Data.IDataReader prdRSdr = null;
            try
            {
                prdRSdr = SqlPrikaz.ExecuteReader(dotaz, null);
                while (prdRSdr.Read())
                {
                    osCislo = Convert.ToDecimal(prdRSdr["os_cislo"]);
                    cisloPom = Convert.ToInt16(prdRSdr["cislo_pom"]);
                    DateTime? zacatekPom = GetNullOrData.GetDateTime(prdRSdr, "datum_nastupu");
                    // A start after today is skipped even if it falls within the month. A null
                    // start makes the lifted comparison false, so that contract is processed.
                    if (zacatekPom > datumVypoctu) // nástup v budoucnu se nezpracovává
                        continue;
                    // Contracts on the unspecified position get no entitlement update.
                    if (DataZprac.IsPMNespecifikovano(osCislo, cisloPom))
                        continue;
                    UpdateDovolena(osCislo, cisloPom);
                }
            }
            finally
            {
                if (prdRSdr != null)
                {
                    if (!prdRSdr.IsClosed)
                        prdRSdr.Close();
                    prdRSdr.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the assignment of every contract at the given position, for contracts valid today.
        /// It does nothing when the position is not part of a valid unit.
        /// </summary>
        public void UpdateZarazeniNaMisto(int aIdPracMist)
        {
            if (!ZdrojZprac.IsPMSoucastiPlatneOJ(aIdPracMist))
                return;

            DateTime datum = DateTime.Today.Date;
            foreach (StrPracPom pp in AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(aIdPracMist, datum))
            {
                decimal osCislo = pp.OsCislo;
                short cisloPom = pp.CisloPom;

                DateTime platnostEvidencniZaznam_zac;
                DateTime? platnostEvidencniZaznam_kon;
                AlriDor.Funkce.Prac_pom.Get_datum_nastupu_ukonc(osCislo, cisloPom, out platnostEvidencniZaznam_zac, out platnostEvidencniZaznam_kon);

                // A contract that starts after today is skipped and ProcessState becomes
                // NextRecord. The state stays NextRecord for the rest of the loop and afterwards.
                if (platnostEvidencniZaznam_zac > datum)
                {
                    this.ProcessState = ServiceUtils.ProcessState.NextRecord;
                    continue;
                }

                // A contract that ended before today is skipped without changing ProcessState. An
                // open end counts as still valid.
                if (platnostEvidencniZaznam_kon.HasValue && platnostEvidencniZaznam_kon.Value < datum)
                {
                    continue;
                }

                ZamestnanecType evidEntity = new ZamestnanecType();
                evidEntity.osobniCislo = Convert.ToString(osCislo);

                PpvType evidEntityPpv = new PpvType();
                evidEntityPpv.cisloPpv = Convert.ToString(cisloPom);

                evidEntity.ppv = new PpvType[1];
                evidEntity.ppv[0] = evidEntityPpv;

                ZarazeniNaMistoType evidEntityZarMist = new ZarazeniNaMistoType();
                // The position code sent is the numeric position id as text.
                evidEntityZarMist.pracovniMistoKod = aIdPracMist.ToString();

                DateTime? zacatekPlatnostiZarazeni;
                DateTime? konecPlatnostiZarazeni;
                // The assignment dates come from the contract's link to this position, not from
                // the contract itself. A missing date is sent as an empty string.
                DataZprac.GetPlatnostZarazeniPPVnaPM(osCislo, cisloPom, aIdPracMist, out zacatekPlatnostiZarazeni, out konecPlatnostiZarazeni);
                evidEntityZarMist.zacatekPlatnostiZarazeni = ConvertDate(zacatekPlatnostiZarazeni);
                evidEntityZarMist.konecPlatnostiZarazeni = ConvertDate(konecPlatnostiZarazeni);

                evidEntityPpv.zarazeniNaMisto = evidEntityZarMist;

                OKbase.ZamestnanciImport(evidEntity, IDZaznamu);
            }
        }

        /// <summary>
        /// Sends one job position. Podminka must be "id_pracmist=" followed by the number, because
        /// int.Parse throws on anything else left after the prefix is removed.
        /// </summary>
        public override void InsertJobTitle()
        {
            int idPM = int.Parse(_data.Podminka.Replace("id_pracmist=", "")); // IDENTIFIKAÈNÍ PODMÍNKA

            // Positions outside the valid systemization are audited and not sent.
            if (!ZdrojZprac.IsPracMistFromSystemizace(idPM, true)) // strediska z interniho tir. nezpracovavame 
            {
                MiroRix.InnerAudit(_IDZaznamu, "PM (" + idPM.ToString() + ") není součástí platné systemizace. Zpracování bude ukončeno");
                return;
            }

            if (DataZprac.isAdministrativniVypomoc(idPM)) //Pokud je v atributech na pracovnim misti nastaveno 34 (Administrativni výpomoc), 
            {                                           //pak se nepoužívá ve service RalnoRia:Orgjednotka.
                MiroRix.InnerAudit(_IDZaznamu, "PM (" + idPM.ToString() + ") je administrativní výpomoc. Zpracování bude ukončeno");
                return;
            }

            // GetPolozkyFromPracMist fills vratPole in the order of poleNazev, so index i pairs
            // each column name with its value.
            string[] poleNazev = new string[] { "id_pracmist", "naz_pracmist" };
            object[] vratPole = new object[2];
            PracovniMisto ud_pm = new PracovniMisto();

            OKbaseService.ServiceReferenceOrganizacniStruktura.PracovniMistoType prmiEntity = new OKbaseService.ServiceReferenceOrganizacniStruktura.PracovniMistoType();

            // A zero result means no data for the position, and processing stops without an audit
            // message.
            if (ZdrojZprac.GetPolozkyFromPracMist(idPM, poleNazev, out vratPole) == 0)
                return;

            string stringPom = "";
            for (int i = 0; i < poleNazev.Count(); i++)
            {
                // A database null is passed to SetData as an empty string, so the field is sent
                // empty.
                if (vratPole[i] == DBNull.Value)
                {
                    stringPom = "";
                }
                else
                {
                    stringPom = Convert.ToString(vratPole[i]);
                }

                prmiEntity = ud_pm.SetData(Convert.ToString(poleNazev[i]), stringPom, prmiEntity);
            }

            string stredisko = "";
            if (ZdrojZprac.IsPracMistFromSystemizace(idPM, true))
            {
                // The position's unit code comes from its attribute. It stays empty if the lookup
                // yields nothing.
                stredisko = ZdrojZprac.StrediskoFromPracMistAtrib(idPM);
            }



            DateTime? platnostPM_od = null;
            DateTime? platnostPM_do = null;
            // Both validity dates may be null, and ConvertDate then sends them as "".
            DataZprac.PlatnostPM(idPM, out platnostPM_od, out platnostPM_do);

            prmiEntity.datumVznikuMista = ConvertDate(platnostPM_od); // pro DAS jako potomci stredisek netreba
            prmiEntity.datumZanikuMista = ConvertDate(platnostPM_do);

            // jednotkaKod is left unset when there is no unit code.
            if (!string.IsNullOrEmpty(stredisko))
                prmiEntity.jednotkaKod = stredisko;

            OKbase.PracovniMistoImport(prmiEntity, IDZaznamu);

        }

        /// <summary>
        /// Inserting and updating use the same OKbase import, so an update is a full resend.
        /// </summary>
        public override void UpdateJobTitle()
        {
            InsertJobTitle();
        }

        /// <summary>
        /// Resends a position by id, for example after a contract or unit change. Unlike
        /// InsertJobTitle, it has no upfront systemization check and no audit messages, and the
        /// result of GetPolozkyFromPracMist is not tested.
        /// </summary>
        public void UpdateJobTitle(int idPracMist)
        {
            int idPM = idPracMist;

            // Administrative-help positions are skipped silently.
            if (DataZprac.isAdministrativniVypomoc(idPM)) //Pokud je v atributech na pracovnim misti nastaveno 34 (Administrativni výpomoc), 
                return;

            string[] poleNazev = new string[] { "id_pracmist", "naz_pracmist" };
            object[] vratPole = new object[2];
            PracovniMisto ud_pm = new PracovniMisto();

            OKbaseService.ServiceReferenceOrganizacniStruktura.PracovniMistoType prmiEntity = new OKbaseService.ServiceReferenceOrganizacniStruktura.PracovniMistoType();

            ZdrojZprac.GetPolozkyFromPracMist(idPM, poleNazev, out vratPole);

            string stringPom = "";
            for (int i = 0; i < poleNazev.Count(); i++)
            {
                if (vratPole[i] == DBNull.Value)
                {
                    stringPom = "";
                }
                else
                {
                    stringPom = Convert.ToString(vratPole[i]);
                }

                prmiEntity = ud_pm.SetData(Convert.ToString(poleNazev[i]), stringPom, prmiEntity);
            }

            // When the record carries a validity, its dates are sent and the unit code is always
            // set, even when empty.
            if (_data.platnost.isPlatnost)
            {
                string stredisko = ZdrojZprac.StrediskoFromPracMistAtrib(idPM);
                prmiEntity.datumVznikuMista = ConvertDate(_data.platnost.platnost_od);
                prmiEntity.datumZanikuMista = ConvertDate(_data.platnost.platnost_do);
                prmiEntity.jednotkaKod = stredisko;
            }
            else
            {
                // Without a validity, a position in the systemization gets its unit code. A
                // position outside it gets no code and its end date is set to the record's change
                // date.
                string stredisko = "";
                if (ZdrojZprac.IsPracMistFromSystemizace(idPM, true))
                {
                    stredisko = ZdrojZprac.StrediskoFromPracMistAtrib(idPM);
                }
                else // pokud neni v systemizaci pouzije se datum zmeny
                {
                    prmiEntity.datumZanikuMista = ConvertDate(_data.DatumZmeny);
                }

                if (!string.IsNullOrEmpty(stredisko))
                    prmiEntity.jednotkaKod = stredisko;
            }

            OKbase.PracovniMistoImport(prmiEntity, IDZaznamu);
        }

        /// <summary>
        /// Does nothing without a valid systemization. Otherwise it finds, as of today, the
        /// positions subordinate to idPracMist and resends each one through UpdateJobTitle(int).
        /// </summary>
        public void UpdateSubordinateJobTitle(int idPracMist)    //Metoda simuluje spusteni InsertJobTitle() pro vsechny podrizene pracovni mista
        {
            int? idSystLast = ZdrojZprac.IdPlatneSystemizace();

            if (!idSystLast.HasValue)
                return;

            List<StrPracMisto> pM = new List<StrPracMisto>();
            MistaVSystemizaci pMSozpracovane = new MistaVSystemizaci();
            NajdiPodrizeneMista.Get(idSystLast.Value, idPracMist, DateTime.Today.Date, ref pM, false, ref pMSozpracovane);
            foreach (StrPracMisto item in pM)
            {
                UpdateJobTitle(item.IdMista);
            }
        }

        public override void DeleteJobTitle()
        {
            // Same Podminka format as InsertJobTitle.
            int idPM = int.Parse(_data.Podminka.Replace("id_pracmist=", "")); // IDENTIFIKAÈNÍ PODMÍNKA

            DeleteJobTitle(idPM);
        }

        /// <summary>
        /// Only positions outside the valid systemization are ended. Those inside it are left
        /// untouched. Ending means sending the code with an end date equal to the record's change
        /// date.
        /// </summary>
        public void DeleteJobTitle(int idPracMist)
        {
            int idPM = idPracMist;

            if (ZdrojZprac.IsPracMistFromSystemizace(idPM, true)) // strediska s klice Systemizace 
                return;

            PracovniMistoType evidEntity = new PracovniMistoType();

            evidEntity.kodMista = Convert.ToString(idPM);
            evidEntity.datumZanikuMista = ConvertDate(_data.DatumZmeny);

            OKbase.PracovniMistoImport(evidEntity, IDZaznamu);
        }

        /// <summary>
        /// Builds the same position entity as InsertJobTitle without sending it. The result is
        /// never null: an empty entity comes back when the position is outside the systemization or
        /// has no data.
        /// </summary>
        public OKbaseService.ServiceReferenceOrganizacniStruktura.PracovniMistoType GetPracovniMistoType(int aIdPracMist)
        {
            int idPM = aIdPracMist;

            PracovniMistoType prmiEntity = new PracovniMistoType();

            if (!ZdrojZprac.IsPracMistFromSystemizace(idPM, true)) // strediska s klice Systemizace 
                return prmiEntity;

            string[] poleNazev = new string[] { "id_pracmist", "naz_pracmist" };
            object[] vratPole = new object[2];
            PracovniMisto ud_pm = new PracovniMisto();

            if (ZdrojZprac.GetPolozkyFromPracMist(idPM, poleNazev, out vratPole) == 0)
                return prmiEntity;

            string stringPom = "";
            for (int i = 0; i < poleNazev.Count(); i++)
            {
                if (vratPole[i] == DBNull.Value)
                {
                    stringPom = "";
                }
                else
                {
                    stringPom = Convert.ToString(vratPole[i]);
                }

                prmiEntity = ud_pm.SetData(Convert.ToString(poleNazev[i]), stringPom, prmiEntity);
            }

            string stredisko = "";
            if (ZdrojZprac.IsPracMistFromSystemizace(idPM, true))
            {
                stredisko = ZdrojZprac.StrediskoFromPracMistAtrib(idPM);
            }

            DateTime? platnostPM_od = null;
            DateTime? platnostPM_do = null;
            DataZprac.PlatnostPM(idPM, out platnostPM_od, out platnostPM_do);

            prmiEntity.datumVznikuMista = ConvertDate(platnostPM_od); // pro DAS jako potomci stredisek netreba
            prmiEntity.datumZanikuMista = ConvertDate(platnostPM_do);

            if (!string.IsNullOrEmpty(stredisko))
                prmiEntity.jednotkaKod = stredisko;

            return prmiEntity;
        }

        /// <summary>
        /// Only positions outside the valid systemization are changed. The import sends the
        /// position code with an empty unit code.
        /// </summary>
        public void RevokeJobTitleFromDepartment(int idPracMist)   //Metoda asociuje pracovni misto ze stred.tabulky (vč.zanik dat) bez-příslušnosti k nějaké jednotce.
        {
            int idPM = idPracMist;

            if (ZdrojZprac.IsPracMistFromSystemizace(idPM, true)) // strediska s klice Systemizace 
                return;

            PracovniMistoType prmiEntity = new PracovniMistoType();

            prmiEntity.kodMista = Convert.ToString(idPM);
            prmiEntity.jednotkaKod = "";
            try
            {
                OKbase.PracovniMistoImport(prmiEntity, IDZaznamu);
            }
            catch (Exception ex)
            {
                string sExMsg = ex.Message;
                string sExCmpMsg = "Message: Pracovní místo s kódem " + idPracMist.ToString() + " nebylo nalezeno.";
                if (sExMsg.Contains(sExCmpMsg))
                {
                    MiroRix.InnerAudit(IDZaznamu, "Zpracování následující výjimky bylo potlačeno!");
                    MiroRix.InnerAudit(IDZaznamu, sExMsg);
                }
                else
                {
                    throw;
                }
            }
        }

    /// <summary>
    /// Handles changes from the cost-centre table. The centre code is the text between the first
    /// pair of single quotes in Podminka, so Podminka must contain a quote. For example,
    /// stred='123' gives 123.
    /// </summary>
    public override void ProcessingDepartmentFromStred()
        {
            string strStred = _data.Podminka.Split('\'')[1];
            string sloupec = _data.Polozky.Sloupec;

            if (_data.Stav == ExportItemStav.Aktualizovat)
            {
                // Only a rename resends the unit. Updates of other columns are ignored.
                if(sloupec == "nazev")
                {
                    InsertDepartment(strStred);
                }
            }
            else if (_data.Stav == ExportItemStav.Smazat)
            {
                //Střediska rušená ze střed. tabulky se mažou ze všech středisek v OKsystému
                DeleteDepartment(strStred);
            }
        }

    /// <summary>
    /// Handles systemization changes. For updates of the date columns it resends the unit of the
    /// position. A new record resends the unit for a position in the valid systemization. A
    /// deletion detaches the position from its unit.
    /// </summary>
    public override void ProcessingDepartmentFromSystemizace()
    {
        System.Nullable<int> aIdPracMist;
        string strStred;

        if (_data.Stav == ExportItemStav.Aktualizovat)
        {
            if (_data.Polozky.Sloupec == "datum_od" || _data.Polozky.Sloupec == "datum_do")
            {
                // The position is first looked up in the valid systemization. If that fails, other
                // versions are tried, and such a position is resent before its unit is considered.
                aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, true);
                if (!aIdPracMist.HasValue)
                {
                    aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, false); // dany zaznam misto v platne systemizaci ale jen v jine verzi (platne v budoucnu/ minulosti)
                    if (!aIdPracMist.HasValue)
                        return;

                    UpdateJobTitle(aIdPracMist.Value);  //Pro pracovni misto, ktere je soucasti systemizace zdroje zprac.

                    strStred = ZdrojZprac.StrediskoFromPracMistAtrib((int)aIdPracMist);
                    if (string.IsNullOrEmpty(strStred))
                        return;

                    // For a position found only in another version, the unit is sent only when its
                    // centre is in the systemization.
                    if (ZdrojZprac.IsStredInSystemizace(strStred))
                    {
                        InsertDepartment(strStred, aIdPracMist);
                    }
                }
                else
                {
                    strStred = ZdrojZprac.StrediskoFromPracMistAtrib((int)aIdPracMist);
                    if (string.IsNullOrEmpty(strStred))
                        return;

                    InsertDepartment(strStred, aIdPracMist);
                }
            }
        }
        else if (_data.Stav == ExportItemStav.Nic)
        {
            aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, true);
            if (!aIdPracMist.HasValue)
                return;

            strStred = ZdrojZprac.StrediskoFromPracMistAtrib((int)aIdPracMist);
            if (string.IsNullOrEmpty(strStred))
                return;

            InsertDepartment(strStred, aIdPracMist);
        }
        else if (_data.Stav == ExportItemStav.Smazat)
        {
            // Podminka is split on '=' and spaces, and the id must be the second token. For
            // example, id_pracmist=42 gives 42.
            string[] aPodminkaID = _data.Podminka.Split(new char[] { '=', ' ' });  // identifikacni podminka
            aIdPracMist = int.Parse(aPodminkaID[1]);

            strStred = ZdrojZprac.StrediskoFromPracMistAtrib((int)aIdPracMist);
            if (string.IsNullOrEmpty(strStred))
                return;

            // The position is detached only when its centre is still in the systemization.
            if (ZdrojZprac.IsStredInSystemizace(strStred)) //Pokud existuje uz v systemizaci nove systemizaci tak se pokracuje.
                RevokeJobTitleFromDepartment((int)aIdPracMist); // je vymazanaza jen vazba na pracovnim mistu. Smaze se v pripade nemozne vazby na stred. pracovni mista.
        }
    }

    public override void ProcessingDepartmentFromPracMistAtrib()
    {
        // Attribute "1" carries the centre of the RalnoRia unit. Attribute "60" marks a position
        // that is an org unit. Any other attribute is ignored.
        string strCisAtributu = ZdrojZprac.CisAtributuFromPracMistAtrib(_data.Podminka);

        // Same id format as above. The id and centre are read before the column filter below, so a
        // malformed Podminka throws even for ignored columns.
        string[] aPodminkaID = _data.Podminka.Split(new char[] { '=', ' ' });  // identifikacni podminka
        int? aIdPracMist = int.Parse(aPodminkaID[1]);
        string aStred = ZdrojZprac.StrediskoFromPracMistAtrib((int)aIdPracMist);

        // Only changes of the hodnota column, or records with no column, are processed.
        if (_data.Polozky.Sloupec != "hodnota" && !String.IsNullOrEmpty(_data.Polozky.Sloupec))
            return;

        if (strCisAtributu == "1") //OKSystém
        {
            if (_data.Stav == ExportItemStav.Nic)
            {
                // The id is replaced by the position's id in the valid systemization. Without one,
                // processing stops.
                aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(aIdPracMist.Value, true);
                if (!aIdPracMist.HasValue)
                    return;

                InsertDepartment(aStred, aIdPracMist);
            }

            if (_data.Stav == ExportItemStav.Aktualizovat)
            {
                aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(aIdPracMist.Value, true);
                if (!aIdPracMist.HasValue)
                    return;

                // The new attribute value is the new centre code. The unit is resent under it, and
                // then every subordinate position's unit is refreshed.
                if (!String.IsNullOrEmpty(_data.Polozky.Nove))
                {
                    InsertDepartment(_data.Polozky.Nove, aIdPracMist);
                    UpdateSubordinateDepartment(aIdPracMist.Value);
                }

                if (!String.IsNullOrEmpty(_data.Polozky.Stare) && !ZdrojZprac.IsStredInSystemizace(_data.Polozky.Stare))
                {
                    return;
                }
            }

            if (_data.Stav == ExportItemStav.Smazat) //Nutno predat ulozene aIdPracMist
            {
                aIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(aIdPracMist.Value, true);
                if (!aIdPracMist.HasValue)
                    return;

                ZdrojZprac.IsStredInSystemizace(aStred);
            }
        }

        else if (strCisAtributu == "60") //Pracovní místo je organizační jednotka.
        {
            // For an org-unit position, only the position itself is resent, and only when it
            // belongs to a valid unit.
            if (!ZdrojZprac.IsPMSoucastiPlatneOJ(aIdPracMist.Value))
                return;

            UpdateJobTitle(aIdPracMist.Value);
        }
    }

    /// <summary>
    /// A unit without a position: no pracovniMisto is attached and no assignments are sent.
    /// </summary>
    private void InsertDepartment(string aStred)
    {
        InsertDepartment(aStred, null);
    }

    /// <summary>
    /// Builds and sends one unit. It stops silently when AnyPracMistFromStred finds no position for
    /// the centre.
    /// </summary>
    private void InsertDepartment(string aStred, int? aIdPracMist)
    {
        int? aPraKurz = ZdrojZprac.AnyPracMistFromStred(aStred);
        if (!aPraKurz.HasValue)
            return;

        string nazevOJ = ZdrojZprac.DejNazevStrediska(aStred);

        ZdrojZprac.SystNode aUzel = new ZdrojZprac.SystNode();
        aUzel.IdPracMist = aIdPracMist;
        aUzel.Stredisko = aStred;
        // NadrizenaOrgJednotka returns a node whose Stredisko is used as the parent unit code.
        aUzel = ZdrojZprac.NadrizenaOrgJednotka(aUzel);

        OrganizacniJednotkaType orgJednotkaType = new OrganizacniJednotkaType();
        orgJednotkaType.kodJednotky = aStred;
        orgJednotkaType.nazevJednotky = nazevOJ;
        orgJednotkaType.kodNadrizeneJednotky = aUzel.Stredisko;  // u radovych netreba vyplnit?
        orgJednotkaType.korenovaJednotka = false;
        // korenovaJednotkaSpecified must be true, or XML serialization omits korenovaJednotka and
        // the false value is not sent.
        orgJednotkaType.korenovaJednotkaSpecified = true;

        // For date changes in the systemization, the assignments are sent before the unit import.
        // For new systemization records they are sent after it, in the switch below.
        if (_data.Tabulka == "systemizace")
        {
            if (_data.Polozky.Sloupec == "datum_od" || _data.Polozky.Sloupec == "datum_do")
            {
                if (aIdPracMist.HasValue)
                {
                    UpdateZarazeniNaMisto(aIdPracMist.Value);
                }
            }
        }

        if (aIdPracMist.HasValue)
        {
            // The full position entity is attached, so the unit and its position are sent in one
            // import.
            PracovniMistoType prmiEntity = GetPracovniMistoType(aIdPracMist.Value);
            orgJednotkaType.pracovniMisto = new PracovniMistoType[1];
            orgJednotkaType.pracovniMisto[0] = prmiEntity;
        }

        OKbase.OrganizacniStrukturaImport(orgJednotkaType, IDZaznamu);

        switch (_data.Tabulka)
        {
            case "systemizace":
                if (aIdPracMist.HasValue && _data.Stav == ExportItemStav.Nic)
                {
                    UpdateZarazeniNaMisto(aIdPracMist.Value);
                }
                break;
            // For attribute "1", assignments are sent only for new records, after the unit import.
            case "prac_mist_atrib":
                string cisAtributu = ZdrojZprac.CisAtributuFromPracMistAtrib(_data.Podminka);
                if(cisAtributu == "1") //RalnoRia
                {
                    if(aIdPracMist.HasValue && _data.Stav == ExportItemStav.Nic)
                    {
                        UpdateZarazeniNaMisto(aIdPracMist.Value);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Resends the unit of a position's centre. It does nothing when the position has no centre.
    /// </summary>
    private void UpdateDepartment(int aIdPracMist)
    {
        string strStred = ZdrojZprac.StrediskoFromPracMistAtrib(aIdPracMist);

        if (string.IsNullOrEmpty(strStred))
            return;

        InsertDepartment(strStred, aIdPracMist);
    }

    /// <summary>
    /// Does nothing without a valid systemization. Otherwise it finds, as of today, the subordinate
    /// positions and resends each one's unit through UpdateDepartment.
    /// </summary>
    private void UpdateSubordinateDepartment(int aIdPracMist)    //Metoda simuluje spusteni InsertDepartment pro vsechny podrizena stredisek
    {
        int? idSystLast = ZdrojZprac.IdPlatneSystemizace();

        if (!idSystLast.HasValue)
            return;

        List<StrPracMisto> pM = new List<StrPracMisto>();
        MistaVSystemizaci pMSozpracovane = new MistaVSystemizaci();
        NajdiPodrizeneMista.Get(idSystLast.Value, aIdPracMist, DateTime.Today.Date, ref pM, false, ref pMSozpracovane);
        foreach (StrPracMisto item in pM)
        {
            UpdateDepartment(item.IdMista);
        }
    }

    /// <summary>
    /// Sends only the unit code with an empty parent code.
    /// </summary>
    private void DeleteDepartment(string aStred)
    {
        OrganizacniJednotkaType orgJednotkaType = new OrganizacniJednotkaType();
        orgJednotkaType.kodJednotky = aStred;
        orgJednotkaType.kodNadrizeneJednotky = "";
        OKbase.OrganizacniStrukturaImport(orgJednotkaType, IDZaznamu);
    }
    /// <summary>
    /// Deletes the unit only if the centre exists in the centre list. Otherwise it writes an audit
    /// message and sends nothing.
    /// </summary>
    [Obsolete("JN 14.4.2020 Tato metoda již nebude používána. Bude se už mazat pouze na zákaldě číselníku středisek.")]
    private void DeleteDepartment(string aStred, int? aIdPracMist)
    {
        if (!ZdrojZprac.JeVCiselnikuStredisek(aStred))
        {
            MiroRix.InnerAudit(_IDZaznamu, "V číselníku středisek neexistuje středisko s číslem: " + aStred + ". Jednotka nebude smazána.");
            return;
        }

        DeleteDepartment(aStred);
    }

    /// <summary>
    /// Formats a date as d.M.yyyy without leading zeros, for example the fifth day of the third
    /// month gives 5.3. followed by the four-digit year. Strings are parsed with Convert.ToDateTime
    /// first. Null, DBNull, empty strings and any other type give "".
    /// </summary>
    public static string ConvertDate(object aDate)
    {
        string res = "";
        string dtFormat = "d.M.yyyy";

        if (aDate != DBNull.Value)
        {
            if (aDate is DateTime)
            {
                DateTime datTime = (DateTime)aDate;
                res = datTime.ToString(dtFormat);
            }
            else if (aDate is string)
            {
                if (String.IsNullOrEmpty(aDate.ToString()))
                {
                    res = "";
                }
                else
                {
                    res = Convert.ToDateTime(aDate.ToString()).ToString(dtFormat);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Formats a decimal with the given format, parsing strings with Convert.ToDecimal first. For
    /// example, 7.5 with "0.00" gives 7.50, with the decimal separator of the current culture.
    /// Null, DBNull, empty strings and other types give "".
    /// </summary>
    public static string ConvertDec(object aDec, string aFormat)
    {
        string res = "";
        string dtFormat = aFormat;

        if (aDec != DBNull.Value)
        {
            if (aDec is decimal)
            {
                decimal datDec = (decimal)aDec;
                res = datDec.ToString(dtFormat);
            }
            else if (aDec is decimal?)
            {
                if (aDec != null)
                {
                    decimal datDec = (decimal)aDec;
                    res = datDec.ToString(dtFormat);
                }
            }
            else if (aDec is string)
            {
                if (String.IsNullOrEmpty(aDec.ToString()))
                {
                    res = "";
                }
                else
                {
                    res = Convert.ToDecimal(aDec.ToString()).ToString(dtFormat);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Only the OKbase_NarokNaDovolenou source triggers the bulk entitlement recompute. Any other
    /// UpresZdroje value does nothing.
    /// </summary>
    public override void ProcessingDBArch()
    {
        if (_data.UpresZdroje == "OKbase_NarokNaDovolenou")
        {
            UpdateDovolenaAllEmployees();
        }
    }
}
}
