/*
 * Collects archived database changes that concern employees of the configured companies and sends
 * them as employee records through the AX web-service wrapper. The archive changes come from
 * several tables: employees, contracts, absences, timer data, notes, systemization, cost centres
 * and bank accounts. Each change is read by `_GetRawChangeData` and reshaped by `_GetChangeData`.
 * `_GetSendData` then groups the changes by personal number and contract, or by the workplace or
 * cost centre affected, and builds one `ZamestnanecType` per employee through `_GetEmployeeData`.
 * `SendData` sends each item, audits every request, and only afterwards stores the item's archive
 * ids in `dbarch_process` under `_CExportName`. The company list, the current systemization id and
 * the full change list are loaded lazily once per instance and reused by all of these calls.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.DbChangeData;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using PeldaTro.ServiceReference_AX;
using AlriDor.PracovniMista;
using AlriDor.Personal;

namespace AlriDor.Prenosy.Axapta.WelneTix
{
    public class WelneTix_AX_Data
    {
        #region Fields
        /// <summary>
        /// Kept so that `SendData` can build the web-service wrapper from the same settings the
        /// constructor received.
        /// </summary>
        private TransferParameters _TransferParameters;

        /// <summary>
        /// Created once in the constructor with the log path; every string and XML audit entry goes
        /// through it.
        /// </summary>
        private WelneTix_AX_Audit _Audit;

        /// <summary>
        /// Application name under which archive ids are stored in `dbarch_process`; the same value
        /// is used to exclude already processed ids and to save new ones.
        /// </summary>
        private const string _CExportName = "AS_AXEmployee";

        /// <summary>
        /// Parsed from `_IdCompanyString` on first access through `IdCompanyTransferList`; null
        /// means not parsed yet.
        /// </summary>
        private List<int> _IdCompanyTransferList;
        /// <summary>
        /// Zero means not loaded; see `IdSyst`.
        /// </summary>
        private int _IdSyst;

        /// <summary>
        /// Every change, including already exported ones, built once per instance and read by
        /// `_GetLastChange_Job` instead of querying per employee.
        /// </summary>
        private List<ChangeData> _ChangeDataAll;

        #endregion

        #region Properites

        private int IdSyst
        {
            get
            {
                // Zero marks the value as unloaded, so if the lookup itself returns 0 it is
                // repeated on each access.
                if (_IdSyst == 0)
                {
                    _IdSyst = SystemizacePodniku.IdPlatneSystemizace(DateTime.Today);
                }
                return _IdSyst;
            }
        }

        private List<ChangeData> ChangeDataAll
        {
            get
            {
                if (_ChangeDataAll == null)
                {
                    // No personal or contract filter and exported changes included, so the cache
                    // holds the whole pending-and-exported set for the transferred companies.
                    _ChangeDataAll = _GetChangeData(null, null, true);
                }
                return _ChangeDataAll;
            }
        }
                
        private List<int> IdCompanyTransferList
        {
            get
            {
                if (_IdCompanyTransferList == null)
                {
                    // Relies on `_IdCompanyString` having been set by the constructor; a parse
                    // failure throws from here on first use.
                    _IdCompanyTransferList = _GetIdCompanyTransferList(_IdCompanyString);
                }
                return _IdCompanyTransferList;
            }
        }
        #endregion

        private string _LogPath = string.Empty;
        private string _UserName = string.Empty;
        private string _Password = string.Empty;

        private string _FileName = string.Empty;
        private string _IdCompanyString = string.Empty;

        /// <summary>
        /// The comma-separated company ids come from `String_1`; they are parsed only when first
        /// needed, so a bad value surfaces during the run, not here.
        /// </summary>
        public WelneTix_AX_Data(TransferParameters aParametres)
        {
            _TransferParameters = aParametres;
            _LogPath = aParametres.LogFilePath;
            _Audit = new WelneTix_AX_Audit(_LogPath);

            _IdCompanyString = aParametres.String_1;
        }


        #region Main methods
        /// <summary>
        /// Vraci seznam změn zaměstnání v databázi s parametry přijatými funkci. 
        /// </summary>
        /// <param name="aPersonalNumber"> - osobní číslo, které chceme filtrovat, nepovinné. </param>
        /// <param name="aContractNumber"> - číslo pp, které chceme filtrovat, nepovinné. Je-li zadáno, je nutné zadat i číslo osobní.</param>
        /// <param name="aIncludeExportedChanges"> - kontrolovat i již exportované, true zobrazí i již exportované záznamy.</param>
        private List<ChangeData> _GetRawChangeData(decimal? aPersonalNumber, short? aContractNumber, bool aIncludeExportedChanges)
        {
            string _CSql;
            // Highest archive id recorded in `dbarch_process` by any application; only archive
            // rows with a larger id are read (see the first clause below), e.g. with 500 stored,
            // rows 501 and up are considered.
            int aMaxId = SqlPrikaz.ExecuteScalarInt32("SELECT MAX(id_dbarch) FROM dbarch_process", 0);
            // The top-level filter carries the personal number, contract number and change kinds;
            // each `_crit` added below names one table, optionally narrowed to columns, change
            // kinds or its own condition.
            SearchCriteria aSearchFilter = new SearchCriteria();
            aSearchFilter.OrSearchCriteria = new List<SearchCriteria>();

            aSearchFilter.OsCislo = aPersonalNumber;
            aSearchFilter.CisloPom = aContractNumber;
            aSearchFilter.DruhZmeny = new string[] { "I", "U", "D" };

            // pracovnici
            SearchCriteria _crit = new SearchCriteria();
            // Employee columns whose changes matter for the exported personal data and address.
            _crit.Tabulka = new string[] { "pracovnici" };
            _crit.Sloupec = new string[] { "evid_cislo", "rodne_cislo", "titul", "titul_za", "jmeno", "prijmeni", "rodne_jmeno", "ulice_trv", "misto_trv", "psc_trv", "stat_adr", "kmen_str", "st_prisl" };
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // pomery
            _crit = new SearchCriteria();
            _crit.Tabulka = new string[] { "prac_pom" };

            // Contract columns whose changes matter for the exported contract and workplace.
            _crit.Sloupec = new string[] { "prac_str", "datum_nastupu", "druh_pom_j", "doba_uvazku", "zak_uvazek", "id_pracmist", "datum_plan_odch", "datum_ukonc" }; 
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // absence
            _crit = new SearchCriteria();
            _crit.Tabulka = new string[] { "absence" };
            // Only absence rows whose archived condition holds one of the out-of-register codes;
            // see `_GetCondition_MimEvidStav`.
            _crit.VlastniPodminka = _GetCondition_MimEvidStav();
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // timery
            _crit = new SearchCriteria();
            // All timer-data changes are read; `_GetChangeData` replaces them with derived
            // contract and employee changes.
            _crit.Tabulka = new string[] { "timer_data" };
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // poznamky
            _crit = new SearchCriteria();
            // Only updates and deletes of notes are requested; `_GetChangeData` keeps updates
            // only.
            _crit.DruhZmeny = new string[] { "U", "D" };
            _crit.Tabulka = new string[] { "poznam_id" };
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // systemizace
            _crit = new SearchCriteria();
            _crit.Tabulka = new string[] { "systemizace" };
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // strediska
            _crit = new SearchCriteria();
            // Only updates of `id_str` on cost centres; these fan out to every employee of the
            // centre in `_GetSendDataFromCisStred`.
            _crit.DruhZmeny = new string[] { "U" };
            _crit.Tabulka = new string[] { "stred" };
            _crit.Sloupec = new string[] { "id_str" };
            aSearchFilter.OrSearchCriteria.Add(_crit);

            // platby - cislo uctu
            _crit = new SearchCriteria(); 
            _crit.DruhZmeny = new string[] { "U" };
            _crit.Tabulka = new string[] { "platby" };
            _crit.Sloupec = new string[] { "cislo_platby", "cislo_banky", "iban" };
            // Narrows bank changes to rows whose archived condition contains the text `kod=941`,
            // the same code `_GetBankovniUcet` reads.
            _crit.VlastniPodminka = string.Format("a.podminka LIKE '%kod={0}%'", 941);
            aSearchFilter.OrSearchCriteria.Add(_crit);


            string _CEnter = Environment.NewLine;
            // Each clause ends with a newline so the assembled condition reads one clause per
            // line.
            _CSql = $"a.id > {aMaxId}" + _CEnter;

            if (!aIncludeExportedChanges)
            {
                 // Skips ids this export already stored with state 0 or 1; ids stored with state 2
                 // stay selectable, which `_GetSendDataBySyst` relies on. The last-change lookups
                 // pass true to see all history.
                 _CSql = _CSql + " AND a.id NOT IN (SELECT id_dbarch FROM dbarch_process WHERE (zpracovano = '0' OR zpracovano = '1') AND aplikace = " + SqlPrikaz.ValueToString(_CExportName) + ")" +_CEnter;
            }

            // Changes whose source is MU or BZ are never exported.
            _CSql = _CSql + " AND a.zdroj_zmeny NOT IN ('MU', 'BZ')" + _CEnter;
            
            // Local copy shadows the field; reading the property triggers the lazy parse.
            List<int> _IdCompanyTransferList = IdCompanyTransferList;

            // Rows without a personal number, such as systemization or cost-centre changes, always
            // pass; rows with one pass only if that employee belongs to a listed company.
            if (_IdCompanyTransferList.Count > 0)
            {
                _CSql = _CSql + "AND" + _CEnter;
                _CSql = _CSql + "(" + _CEnter;
                _CSql = _CSql + "a.os_cislo IS NULL" + _CEnter;
                _CSql = _CSql + "OR a.os_cislo IN (SELECT os_cislo FROM pracovnici WHERE" + SqlPrikaz.WhereInClausule("id_podniku IN({0})", _IdCompanyTransferList) + ")" + _CEnter;
                _CSql = _CSql + ")";
            }
            else
            {
                // An empty company list stops the whole run rather than exporting every company.
                throw new System.Exception("Není nastavena množina přenášených podniků!");
            }


            // The whole assembled text becomes the shared condition of the top-level filter.
            aSearchFilter.VlastniPodminka = _CSql;

            DbChangeData.DbChangeData _DbChangeData = new DbChangeData.DbChangeData();
            List<ChangeData> objMods = _DbChangeData.GetData(aSearchFilter);
            return objMods;
        }

        private string _GetCondition_MimEvidStav()
        {
            Absence _Absence = new Absence();
            string _CCodes = _Absence.Kody_MimEvi;
            // Turns the pipe-separated codes into an OR of LIKE tests. For example `10|20` becomes
            // `(a.podminka LIKE '%kod=10 %' OR a.podminka LIKE '%kod=20 %')`. The space after each
            // code keeps `kod=10` from matching `kod=100`.
            return "(a.podminka LIKE '%kod=" + _CCodes.Replace("|", " %' OR a.podminka LIKE '%kod=") + " %')";
        }

        /// <summary>
        /// GetRawChangeData projde seznam a odstraní změny timerdat. Místo nich přidá změnu pracovního místa a změnu osobních údajů.
        /// </summary>
        private List<ChangeData> _GetChangeData(decimal? aPersonalNumber, short? aContractNumber, bool aIncludeExportedChanges = false)
        {
            List<ChangeData> chlist = new List<ChangeData>();
            // Used only to derive changes from timer rows.
            DbChangeData.DbChangeData _DbChangeData = new DbChangeData.DbChangeData();

            foreach (ChangeData change in _GetRawChangeData(aPersonalNumber, aContractNumber, aIncludeExportedChanges))
            {
                // A timer change is not passed on itself. It is replaced by up to two derived
                // changes: one for the contract's work centre and workplace, and one for personal
                // columns. A null result means nothing derived.
                if (change.Tabulka == "timer_data")
                {
                    ChangeData aNewCh;

                    TableAndColumns _TC = new TableAndColumns("prac_pom", new string[] { "prac_str", "id_pracmist" });
                    aNewCh = _DbChangeData.GetChangeDataFromTimerData(change, _TC);
                    if (aNewCh != null)
                    {
                        chlist.Add(aNewCh);
                    }

                    _TC = new TableAndColumns("pracovnici", new string[]
                        {"rodne_cislo", "titul", "titul_za", "jmeno", "prijmeni", "rodne_jmeno", "tr_ulice", "tr_cislo", "misto_trv", "psc_trv", "stat_adr", "kmen_str", "st_prisl"});
                    aNewCh = _DbChangeData.GetChangeDataFromTimerData(change, _TC);
                    if (aNewCh != null)
                    {
                        chlist.Add(aNewCh);
                    }
                }
                else if (change.Tabulka == "poznam_id")
                {
                    // Only note updates go further; deletes fall through and are neither returned
                    // nor marked.
                    if (change.DruhZmeny == KindOfChange.Update)
                    {
                        // The archived condition is used directly as the WHERE clause to read the
                        // note's header.
                        string _NazevPoznamky = SqlPrikaz.ExecuteScalarString("SELECT hlavicka FROM poznam_id WHERE " + change.Podminka, "", true);
                        if (_NazevPoznamky == "Poznámka")
                        {
                            chlist.Add(change);
                        }
                        else
                        {
                            // Updates of notes with any other header are marked processed at once,
                            // so they are not read again. This write happens even when the caller
                            // is only looking up last-change dates.
                            _SaveIdDbArch(new int[] { change.IdDbArch }, "1");
                        }

                    }
                }
                else if (change.Tabulka == "systemizace")
                {
                    // Systemization changes are rewritten to carry the workplace id and its
                    // validity; a null result drops the change without marking it.
                    ChangeData aNewCh = _GetChangeDataFromSyst(change);
                    if (aNewCh != null)
                    {
                        chlist.Add(aNewCh);
                    }
                }
                else
                {
                    chlist.Add(change);
                }
            }
            // Changes that take effect later than now are held back and come back on a later run,
            // e.g. one valid from tomorrow is not returned today.
            return chlist.FindAll(x => x.PlatnostOd <= DateTime.Now);
        }

        private List<ChangeData> _GetChangeData()
        {
            // Exported changes excluded, which is what the send path needs.
            return _GetChangeData(null, null);
        }
        
        private List<SendDataType> _GetSendData()
        {
            List<SendDataType> _SendData = new List<SendDataType>();
            // Fetched once; every grouping below works on this list.
            List<ChangeData> lstChangeData = _GetChangeData();

            // Distinct personal numbers among changes that have one; changes without a person are
            // handled by the table loops further down.
            decimal?[] pn_array = lstChangeData.FindAll(x => x.OsCislo.HasValue).Select(x => x.OsCislo).Distinct().ToArray();
            for (int i = 0; i < pn_array.Length; i++)
            {
                decimal? pn = pn_array[i];
                // If any change of this person has no contract number, one record with all
                // contracts is sent and carries all the person's archive ids. Otherwise one record
                // per changed contract carries only that contract's ids.
                if (lstChangeData.Exists(x => x.OsCislo == pn && x.CisloPom == null ))
                {
                    // Null when the employee is outside the transferred companies or has no joined
                    // rows; no record is built and those ids stay unmarked.
                    ZamestnanecType _Employee = _GetEmployeeData(pn.Value, null);        

                    if (_Employee != null)
                    {
                        SendDataType _SendValue = new SendDataType();
                        _SendValue.zamestnanec = _Employee;
                        List<int> _IdList = new List<int>();
                        foreach (ChangeData aData in lstChangeData)
                        {
                            //vystup jen pro z filtru(lstPn)
                            if (aData.OsCislo == pn) 
                            {
                                //timerdata den pracoviste jsou prevedeny v rodicovi na zmenu pracoviste
                                if (!(aData.Tabulka == "prac_pom" && aData.Sloupec == "id_pracmist"))
                                {
                                    // Workplace changes are left out here because the workplace
                                    // loop below attaches their id to its own items.
                                    _IdList.Add(aData.IdDbArch); 
                                }
                            }
                        }
                        _SendValue.DbArchID = _IdList.ToArray();
                        _SendData.Add(_SendValue);
                    }                     
                }
                else
                {
                    // Distinct contract numbers that changed for this person.
                    short?[] cislo_pom_array = lstChangeData.FindAll(x => x.OsCislo == pn && x.CisloPom.HasValue).Select(x => x.CisloPom).Distinct().ToArray();
                    for (int j = 0; j < cislo_pom_array.Length; j++)
                    {
                        short? cislo_pom = cislo_pom_array[j];
                        ZamestnanecType _Employee = _GetEmployeeData(pn.Value, cislo_pom);

                        if (_Employee != null)
                        {
                            SendDataType _SendValue = new SendDataType();
                            _SendValue.zamestnanec = _Employee;
                            List<int> _IdList = new List<int>();
                            foreach (ChangeData aData in lstChangeData)
                            {
                                //vystup jen pro z filtru(lst)
                                if (aData.OsCislo == pn && aData.CisloPom == cislo_pom)
                                {
                                    //timerdata den pracoviste jsou prevedeny v rodicovi na zmenu pracoviste
                                    if (!(aData.Tabulka == "prac_pom" && aData.Sloupec == "id_pracmist"))
                                    {
                                        // Same exclusion of workplace changes as in the
                                        // whole-person branch.
                                        _IdList.Add(aData.IdDbArch);
                                    }
                                }
                            }
                            _SendValue.DbArchID = _IdList.ToArray();
                            _SendData.Add(_SendValue);
                        }
                    }
                }
            }

            // systemizace
            foreach (ChangeData change in lstChangeData.FindAll(x => x.Tabulka == "systemizace"))
            {
                List<SendDataType> _lstSD = _GetSendDataBySyst(change);
                _SendData.AddRange(_lstSD);
            }

            // stredisko
            foreach (ChangeData change in lstChangeData.FindAll(x => x.Tabulka == "stred"))
            {
                // Each cost-centre change sends every employee whose home or work centre it is.
                List<SendDataType> _lstSD = _GetSendDataFromCisStred(change);
                _SendData.AddRange(_lstSD);
            }

            // pracoviste
            foreach (ChangeData change in lstChangeData.FindAll(x => x.Tabulka == "prac_pom" && x.Sloupec == "id_pracmist"))
            {
                // Each workplace change sends the employees on the workplaces directly under the
                // old and the new workplace.
                List<SendDataType> _lstSD = _GetSendDataByChangeWp(change);
                _SendData.AddRange(_lstSD);
            }

            return _SendData;
        }

        private List<decimal> _GetEmployeesWithPIN(string aPIN)
        {
            // Personal numbers of all employees with the given birth number; more than one can
            // match.
            string sql = "SELECT os_cislo FROM pracovnici WHERE rodne_cislo = " + SqlPrikaz.ValueToString(aPIN);
            List<decimal> result = SqlPrikaz.ExecuteScalarList(sql, default(decimal), true);
            return result;
        }

        private List<SendDataType> _GetSendDataBySyst(ChangeData aChangeData)
        {
            List<SendDataType> _SendData = new List<SendDataType>();
            ChangeData change = aChangeData;
            if (change != null)
            {
                // Default state for marking the archive id.
                string _DbArchProcessState = "1";

                // A systemization still valid after today and already stored with state 2 produces
                // nothing, so it is neither resent nor re-marked.
                if (change.PlatnostDo != null && change.PlatnostDo.Value > DateTime.Today && change.DbArchProcess == "2")
                {
                    //systemizace je platna a byla predtim exportovana
                    return _SendData;
                }
                else if (change.PlatnostDo != null && change.PlatnostDo.Value > DateTime.Today)
                {
                    // Still valid after today, so it is marked 2. The exclusion in
                    // `_GetRawChangeData` lets such ids return on every run and be skipped by the
                    // branch above until `PlatnostDo` has passed; then they are sent again and
                    // marked 1.
                    _DbArchProcessState = "2";
                }

                // Employees of the workplace id the change carries in `NewHodnota`.
                List<ZamestnanecType> lstZaM = _GetEmploeeDataByWp(change);
                foreach (ZamestnanecType _Employee in lstZaM)
                {
                    SendDataType _SendValue = new SendDataType();
                    _SendValue.zamestnanec = _Employee;
                    _SendData.Add(_SendValue);
                }
                // The archive id and state go only on the last item, so `SendData` marks the
                // change only after all employees before it were sent; a failure midway leaves it
                // unmarked.
                if (_SendData.Count > 0)
                {
                    _SendData[_SendData.Count - 1].DbArchID = new int[] { change.IdDbArch };
                    _SendData[_SendData.Count - 1].DbArchProcessState = _DbArchProcessState;
                }
                else if (_SendData.Count == 0)
                {
                    // žádný zaměstnanec v systemizaci v podniku
                    SendDataType _SendValue = new SendDataType();
                    // With no employee on the workplace, an item without an employee still carries
                    // the id so the change gets marked.
                    _SendValue.DbArchID = new int[] { change.IdDbArch };
                    _SendValue.DbArchProcessState = _DbArchProcessState;
                    _SendData.Add(_SendValue);
                }
            }

            return _SendData;
        }

        private List<SendDataType> _GetSendDataFromCisStred(ChangeData aChangeData)
        {
            List<SendDataType> _SendData = new List<SendDataType>();

            if (aChangeData != null)
            {
                // Reads the cost-centre code using the archived condition as WHERE clause; an
                // empty or missing code yields no employees.
                string aStr = SqlPrikaz.ExecuteScalarString("SELECT str FROM stred WHERE " + aChangeData.Podminka, true);

                if (!string.IsNullOrEmpty(aStr))
                {
                    // Employees whose home centre is this code; each is sent with all contracts.
                    List<decimal> aPersNumList = SqlPrikaz.ExecuteScalarList("SELECT os_cislo FROM pracovnici WHERE kmen_str = " + SqlPrikaz.ValueToString(aStr), decimal.Zero, true);

                    foreach (decimal cis in aPersNumList)
                    {
                        ZamestnanecType _Employee = _GetEmployeeData(cis);

                        if (_Employee != null)
                        {
                            SendDataType _SendValue = new SendDataType();
                            _SendValue.zamestnanec = _Employee;
                            _SendData.Add(_SendValue);
                        }
                    }

                    // Contracts whose work centre is this code as of today; those of employees
                    // already sent above are skipped, the rest are sent per contract.
                    DataTable aPrac_PomList = Prac_postup.Get("prac_str", aStr, DateTime.Today, true);
                    foreach (DataRow row in aPrac_PomList.Rows)
                    {
                        // The columns must hold `decimal` and `short` values; any other type
                        // throws on these casts.
                        decimal cis = (decimal)row["os_cislo"];
                        short cispom = (short)row["cislo_pom"];

                        if (!aPersNumList.Contains(cis))
                        {
                            ZamestnanecType _Employee = _GetEmployeeData(cis, cispom);

                            if (_Employee != null)
                            {
                                SendDataType _SendValue = new SendDataType();
                                _SendValue.zamestnanec = _Employee;
                                _SendData.Add(_SendValue);
                            }
                        }
                    }
                }
            }

            if (_SendData.Count > 0)
            {
                // As in `_GetSendDataBySyst`, the id travels on the last item so it is marked only
                // after all employees were sent.
                _SendData[_SendData.Count - 1].DbArchID = new int[] { aChangeData.IdDbArch };
                _SendData[_SendData.Count - 1].DbArchProcessState = "1";
            }
            else if (_SendData.Count == 0)
            {
                // žádný zaměstnanec v systemizaci v podniku
                SendDataType _SendValue = new SendDataType();
                // No affected employee: an item without employee still marks the change.
                _SendValue.DbArchID = new int[] { aChangeData.IdDbArch };
                _SendValue.DbArchProcessState = "1";
                _SendData.Add(_SendValue);
            }

            return _SendData;
        }

        private List<SendDataType> _GetSendDataByChangeWp(ChangeData aChangeData)
        {
            List<SendDataType> _SendData = new List<SendDataType>();

            // A non-numeric or missing old value skips the old side; otherwise employees under
            // each workplace directly subordinate to it, as of today, are added.
            if (int.TryParse(aChangeData.OldHodnota, out int aIdWpOld))
            {
                foreach (int aWp in NajdiPodrizeneMista.GetJenPrimePodrizene(aIdWpOld, DateTime.Today.Date))
                {
                    // The change's `PlatnostOd` is passed so each employee's workplace last-change
                    // date is raised to at least that date.
                    foreach (ZamestnanecType _Employee in _GetEmploeeDataByWp(aWp, aChangeData.PlatnostOd))
                    {
                        SendDataType _SendValue = new SendDataType();
                        _SendValue.zamestnanec = _Employee;
                        _SendData.Add(_SendValue);
                    }
                }
            }
            // Same for the new workplace; an employee found on both sides is added twice.
            if (int.TryParse(aChangeData.NewHodnota, out int aIdWpNew))
            {
                foreach (int aWp in NajdiPodrizeneMista.GetJenPrimePodrizene(aIdWpNew, DateTime.Today.Date))
                {
                    foreach (ZamestnanecType _Employee in _GetEmploeeDataByWp(aWp, aChangeData.PlatnostOd))
                    {
                        SendDataType _SendValue = new SendDataType();
                        _SendValue.zamestnanec = _Employee;
                        _SendData.Add(_SendValue);
                    }
                }
            }

            if (_SendData.Count > 0)
            {
                // The id goes on the last item only, so the change is marked after every affected
                // employee was sent.
                _SendData[_SendData.Count - 1].DbArchID = new int[] { aChangeData.IdDbArch };
                _SendData[_SendData.Count - 1].DbArchProcessState = "1";
            }
            else if (_SendData.Count == 0)
            {
                // žádný zaměstnanec v systemizaci v podniku
                SendDataType _SendValue = new SendDataType();
                _SendValue.DbArchID = new int[] { aChangeData.IdDbArch };
                _SendValue.DbArchProcessState = "1";
                _SendData.Add(_SendValue);
            }

            return _SendData;
        }

        private ZamestnanecType _GetEmployeeData(decimal aPersonalNumber, short? aContractNumber = null)
        {
            DateTime _DTNow = DateTime.Today;
            ZamestnanecType aZM = null;
            List<PPVType> _PPVList = new List<PPVType>();

            // One row per contract. Joining `stred` on the home centre means an employee whose
            // home centre has no `stred` row yields no rows and a null result. The personal number
            // is written into the SQL text.
            string _CSql = "SELECT z.os_cislo, z.evid_cislo, z.rodne_cislo, z.titul, z.titul_za, z.jmeno, z.prijmeni, z.rodne_jmeno, z.kmen_str, s.id_str, z.id_podniku, z.datum_nastupu AS nastup_zam, z.ulice_trv, z.misto_trv, z.psc_trv, z.stat_adr, z.st_prisl, ppv.cislo_pom, ppv.datum_nastupu, ppv.datum_ukonc, ppv.druh_pom_j, ppv.doba_uvazku, ppv.zak_uvazek, ppv.datum_plan_odch, ppv.id_pracmist, ppv.prac_str FROM pracovnici z, prac_pom ppv, stred s WHERE z.os_cislo = ppv.os_cislo AND z.kmen_str = s.str AND z.os_cislo = " + aPersonalNumber;
            
            if (aContractNumber != null)
            {
                // With a contract number only that contract is returned, so the result has exactly
                // one contract or is null.
                _CSql = _CSql + " AND ppv.cislo_pom = " + aContractNumber;
            }
            
            using (IDataReader aReader = SqlPrikaz.ExecuteReader(_CSql))
            {
                while (aReader.Read())
                {
                    // Employee-level fields are read from the first row only; every row, the first
                    // included, adds one contract.
                    if (aZM == null)
                    {
                        //**Spolecnost
                        int _IdPodniku = GetNullOrData.GetInt32(aReader, "id_podniku", -1);
                        // Checked on the first row; a missing company id reads as -1. An employee
                        // of another company gives null before any contract is read.
                        if (!IdCompanyTransferList.Contains(_IdPodniku))
                        {
                            //zaměstnanec neni z prenášeného podniku
                            return null;
                        }

                        //**Zamestnanci a jejich udaje
                        aZM = new ZamestnanecType();
                        aZM.OsCislo = GetNullOrData.GetDecimal(aReader, "os_cislo").Value;
                        aZM.EvidCislo = GetNullOrData.GetString(aReader, "evid_cislo", true);
                        aZM.RodneCislo = GetNullOrData.GetString(aReader, "rodne_cislo", true);
                        aZM.TitulPred = GetNullOrData.GetString(aReader, "titul", true);
                        aZM.TitulZa = GetNullOrData.GetString(aReader, "titul_za", true);
                        aZM.Jmeno = GetNullOrData.GetString(aReader, "jmeno", true);
                        aZM.Prijmeni = GetNullOrData.GetString(aReader, "prijmeni", true);
                        aZM.RodnePrijmeni = GetNullOrData.GetString(aReader, "rodne_jmeno", true);
                        aZM.StPrisl = GetNullOrData.GetString(aReader, "st_prisl", true);
                        // Home centre is sent as the numeric `stred.id_str`, not as the centre
                        // code.
                        aZM.KmenStr = GetNullOrData.GetInt32(aReader, "id_str").ToString();

                        // Latest archived change to personal columns. With no such change it falls
                        // back to the employee's start date, and `_GetLastChange_Address` uses the
                        // same fallback for the address. Each call runs a separate archive query.
                        aZM.OsobniUdajePosledniZmena = _GetLastChange_Employee(aZM.OsCislo);
                        if (aZM.OsobniUdajePosledniZmena == DateTime.MinValue)
                        {
                            aZM.OsobniUdajePosledniZmena = GetNullOrData.GetDateTime(aReader, "nastup_zam", DateTime.MinValue);
                        }

                        AdresaType aMyAdr = new AdresaType();
                        aMyAdr.Ulice = GetNullOrData.GetString(aReader, "ulice_trv", true);
                        aMyAdr.Mesto = GetNullOrData.GetString(aReader, "misto_trv", true);
                        aMyAdr.PSC = GetNullOrData.GetString(aReader, "psc_trv", true);
                        aMyAdr.StatKod = GetNullOrData.GetString(aReader, "stat_adr", true);
                        aMyAdr.AdresaPosledniZmena = _GetLastChange_Address(aZM.OsCislo);
                        if (aMyAdr.AdresaPosledniZmena == DateTime.MinValue)
                        {
                            aMyAdr.AdresaPosledniZmena = GetNullOrData.GetDateTime(aReader, "nastup_zam", DateTime.MinValue);
                        }

                        aZM.AdresaPobytu = aMyAdr;
                        // Empty parts when no single account is valid today; see
                        // `_GetBankovniUcet`.
                        aZM.BankovniUcet = _GetBankovniUcet(aZM.OsCislo);
                        aZM.SpolecnostID = _IdPodniku;
                        // Country code is chosen only from `Zakaznik.IsSR()`, not from the
                        // company's data.
                        aZM.SpolecnostZdroj = Zakaznik.IsSR() ? "SK" : "CZ";

                        // Company ID number, country and name come from the first person record of
                        // type `vl` or `sh` for that company; with none they stay unset.
                        using (IDataReader aReader2 = SqlPrikaz.ExecuteReader("SELECT o.ico, o.stat, o.nazev FROM osoby o, osoby_typ t WHERE o.id_osoby = t.id_osoby AND t.typ IN ('vl', 'sh') AND o.id_podniku = " + SqlPrikaz.ValueToString(aZM.SpolecnostID)))
                        {
                            if (aReader2.Read())
                            {
                                aZM.SpolecnostICO = GetNullOrData.GetString(aReader2, "ico", "", true);
                                aZM.SpolecnostSidloStatKod = GetNullOrData.GetString(aReader2, "stat", "", true);
                                aZM.SpolecnostNazev = GetNullOrData.GetString(aReader2, "nazev", "", true);
                            }
                            aReader2.Close();
                        }

                        //**Vyneti
                        AbsenceType[] _Vyneti = _GetVyneti(aZM.OsCislo);
                        // The absence list is left null, not empty, when there are none.
                        if (_Vyneti.Length > 0)
                            aZM.SeznamVyneti = _Vyneti;
                    }

                    //**Pracovni pomer  
                    PPVType aPPV = new PPVType();
                    // A null contract number reads as -1.
                    aPPV.CisloPom = GetNullOrData.GetInt16(aReader, "cislo_pom", -1);
                    aPPV.ZahajeniPracovnihoPomeru = GetNullOrData.GetDateTime(aReader, "datum_nastupu", DateTime.MinValue);
                    aPPV.UkonceniPracovnihoPomeru = GetNullOrData.GetDateTime(aReader, "datum_ukonc");
                    aPPV.DruhPracovnihoPomeruKod = GetNullOrData.GetString(aReader, "druh_pom_j", true);
                    aPPV.DruhPracovnihoPomeruNazev = CisDruhPom.GetNazevPom(aPPV.DruhPracovnihoPomeruKod);
                    aPPV.DelkaUvazkuKod = GetNullOrData.GetString(aReader, "doba_uvazku", true);
                    aPPV.DelkaUvazkuNazev = CisUniv.Nazev(22, aPPV.DelkaUvazkuKod);
                    aPPV.ZakonnyUvazek = GetNullOrData.GetDecimal(aReader, "zak_uvazek", -1);
                    aPPV.DatumPlanovanehoOdchodu = GetNullOrData.GetDateTime(aReader, "datum_plan_odch");                        
                    // Latest archived contract change; with none, the contract start date is used.
                    aPPV.PracovniPomerPosledniZmena = _GetLastChange_Contract(aZM.OsCislo, aPPV.CisloPom);
                    if (aPPV.PracovniPomerPosledniZmena == DateTime.MinValue)
                    {
                        aPPV.PracovniPomerPosledniZmena = aPPV.ZahajeniPracovnihoPomeru;
                    }

                    // Contract progression as of today; its work centre and workplace override the
                    // columns of the joined row when present.
                    DataTable _PrcPom = Prac_postup.Get(aZM.OsCislo, aPPV.CisloPom, _DTNow, false);

                    string prac_str_text = GetNullOrData.GetString(aReader, "prac_str", true);
                    // When a progression value is found, it replaces the row's work centre,
                    // trimmed, with null treated as empty.
                    if (Prac_postup.Prac_str(_PrcPom, out string _PracStr))
                    {
                        prac_str_text = _PracStr == null ? "" : _PracStr.Trim();
                    }

                    if (!string.IsNullOrEmpty(prac_str_text))
                    {
                        // The work centre code is sent as its `stred.id_str`; an unknown code
                        // leaves `PracStr` unset.
                        int _IdStr_WP = SqlPrikaz.ExecuteScalarInt32("SELECT id_str FROM stred WHERE str = " + SqlPrikaz.ValueToString(prac_str_text), -1);
                        if (_IdStr_WP != -1)
                        {
                            aPPV.PracStr = _IdStr_WP.ToString();
                        }
                    }

                    //Poznámky ke zaměstnanci nejsou exportovány
                    if (!string.IsNullOrEmpty(_GetContractNote(aZM.OsCislo, aPPV.CisloPom)))
                    {
                        // When a note exists the field is set to an empty string; otherwise it
                        // stays unset.
                        aPPV.PracovniPomerPoznamka = string.Empty;
                    }

                    // Workplace from the progression, else from the row. A contract with neither
                    // throws, and that exception aborts the whole `SendData` run.
                    Prac_postup.Id_pracmist(_PrcPom, out int? id_pracmist_pom);

                    if (id_pracmist_pom == null) id_pracmist_pom = GetNullOrData.GetInt32(aReader, "id_pracmist");
                    if (id_pracmist_pom == null)
                    {
                        throw new Exception("Zaměstnanec " + aZM.OsCislo + "/" + aPPV.CisloPom + " nemá přiřazeno pracovní místo!");
                    }

                    // At most one superior is allowed; more than one throws from
                    // `_GetIdSuperiorJob`.
                    int? id_pracmist_nadr = _GetIdSuperiorJob(id_pracmist_pom.Value);
                    if (id_pracmist_nadr.HasValue)
                    {
                        PracovniMistoType aNadrizeneWp = new PracovniMistoType(id_pracmist_nadr.Value);
                        aNadrizeneWp.Nazev = PracovniMista.PracMisto.NazevPM(aNadrizeneWp.ID);
                        aNadrizeneWp.Cislo = PracovniMista.PracMisto.CisloPM(aNadrizeneWp.ID);

                        aPPV.PracovniMistoNadrizene = aNadrizeneWp;
                    }

                    PracovniMistoType aPrirazeneWp = new PracovniMistoType(id_pracmist_pom.Value);
                    aPrirazeneWp.Nazev = PracovniMista.PracMisto.NazevPM(aPrirazeneWp.ID);
                    aPrirazeneWp.Cislo = PracovniMista.PracMisto.CisloPM(aPrirazeneWp.ID);
                    // The workplace last-change date also considers systemization changes of the
                    // superior workplace; with none found it falls back to the contract's
                    // last-change date.
                    aPrirazeneWp.PracovniMistoPosledniZmena = _GetLastChange_Job(aZM.OsCislo, aPPV.CisloPom, id_pracmist_nadr);
                    if (aPrirazeneWp.PracovniMistoPosledniZmena == DateTime.MinValue)
                    {
                        aPrirazeneWp.PracovniMistoPosledniZmena = aPPV.PracovniPomerPosledniZmena;
                    }
                    aPPV.PracovniMistoPrirazene = aPrirazeneWp;

                    _PPVList.Add(aPPV);
                }
            }

            if (aZM != null)
            {
                aZM.PPV = _PPVList.ToArray();
            }

            return aZM;
        }

        private List<ZamestnanecType> _GetEmploeeDataByWp(ChangeData aData)
        {
            // `NewHodnota` holds the workplace id set by `_GetChangeDataFromSyst`; a non-numeric
            // value throws here.
            int aIdWp = Convert.ToInt32(aData.NewHodnota);

            List<ZamestnanecType> _Employees = new List<ZamestnanecType>();
            foreach (StrPracPom aData1 in Prac_pom.GetPomeryPodleMista(aIdWp, DateTime.Today.Date))
            {
                DateTime _ChangeFrom = aData.PlatnostOd;
                // Loaded for that single contract, so a non-null result has exactly one contract
                // and `PPV[0]` is it.
                ZamestnanecType _Employee = _GetEmployeeData(aData1.OsCislo, aData1.CisloPom);
                if (_Employee != null)
                {
                    //chci mít pracovní místo podřízené platné v novém stavu
                    if (_Employee.PPV[0].PracovniMistoPrirazene.PracovniMistoPosledniZmena < _ChangeFrom)
                    {
                        // Raises the workplace date to the change's date, e.g. a last change on 1
                        // March with systemization valid from 1 April reports 1 April.
                        _Employee.PPV[0].PracovniMistoPrirazene.PracovniMistoPosledniZmena = _ChangeFrom;
                    }
                    _Employees.Add(_Employee);
                }
            }

            return _Employees;
        }

        private List<ZamestnanecType> _GetEmploeeDataByWp(int aIdWp, DateTime aChangeFrom)
        {
            List<ZamestnanecType> _Employees = new List<ZamestnanecType>();
            foreach (StrPracPom aData1 in Prac_pom.GetPomeryPodleMista(aIdWp, DateTime.Today.Date))
            {
                DateTime _ChangeFrom = aChangeFrom;
                // Same single-contract load as the overload above, with the date supplied by the
                // caller.
                ZamestnanecType _Employee = _GetEmployeeData(aData1.OsCislo, aData1.CisloPom);
                if (_Employee != null)
                {
                    //chci mít pracovní místo podřízené platné v novém stavu
                    if (_Employee.PPV[0].PracovniMistoPrirazene.PracovniMistoPosledniZmena < _ChangeFrom)
                    {
                        _Employee.PPV[0].PracovniMistoPrirazene.PracovniMistoPosledniZmena = _ChangeFrom;
                    }
                    _Employees.Add(_Employee);
                }
            }

            return _Employees;
        }

        private AbsenceType[] _GetVyneti(decimal aPersonalNumber)
        {
            List<AbsenceType> _Abs = new List<AbsenceType>();

            Absence _Absence = new Absence();
            // Pipe-separated codes become a comma list written straight into the IN clause, e.g.
            // `10|20` gives `IN (10,20)`.
            string _CCodes = _Absence.Kody_MimEvi.Replace("|", ",");
            string _CSql = "SELECT a.kod, c.vyznam, a.dat_od, a.dat_do FROM absence a, ciselnik c WHERE a.kod = c.kod AND a.kod IN (" + _CCodes + ") AND a.os_cislo = " + aPersonalNumber;

            using (IDataReader _Reader = SqlPrikaz.ExecuteReader(_CSql))
            {
                while (_Reader.Read())
                {
                    AbsenceType _CurAbs = new AbsenceType();
                    _CurAbs.DuvodKod = GetNullOrData.GetInt16(_Reader, "kod").ToString();
                    _CurAbs.DuvodNazev = GetNullOrData.GetString(_Reader, "vyznam", true);
                    // `dat_od` must be non-null; a null value throws on `.Value`.
                    _CurAbs.PlatnostOd = GetNullOrData.GetDateTime(_Reader, "dat_od").Value;
                    DateTime? aDatDo = GetNullOrData.GetDateTime(_Reader, "dat_do");
                    if (aDatDo == null)
                    {
                        // Open-ended absences are sent with `DateTime.MaxValue` as their end.
                        _CurAbs.PlatnostDo = DateTime.MaxValue;
                    }
                    else
                    {
                        _CurAbs.PlatnostDo = aDatDo.Value;
                    }
                    _Abs.Add(_CurAbs);
                }
            }

            return _Abs.ToArray();
        }

        private string _GetContractNote(decimal aPersonalNumber, short aContractNumber)
        {
            // Looks up the contract note under the same header `Poznámka` that `_GetChangeData`
            // requires for note updates.
            return Poznamky.Get(aPersonalNumber, aContractNumber, "POMERY", "Poznámka");
        }

        private int? _GetIdSuperiorJob(int aIdJob)
        {
            int? _Id = null;
            DateTime _Date = DateTime.Today.Date;

            ArrayList _Lst = new ArrayList();
            // Superior workplaces as of today are collected into `_Lst`.
            NajdiNadrizenaMista.Get(aIdJob, _Date, ref _Lst);

            if (_Lst.Count > 1)
            {
                // More than one superior stops the run with an exception listing their ids.
                throw new Exception("Pro pracovní místo ID = " + aIdJob.ToString() + " bylo nalezeno více nadřízených pracovních míst (ID pracmist [" + string.Join(", ", _Lst.ToArray()) + "])");
            }
            if (_Lst.Count == 1)
            {
                // Exactly one gives its id; none gives null.
                _Id = (int)_Lst[0];
            }

            return _Id;
        }

        private ChangeData _GetChangeDataFromSyst(ChangeData aData)
        {
            ChangeData retRowModif = null;

            if (aData.Tabulka == "systemizace")
            {
                // Workplace id parsed from the archived condition; without one the change is
                // dropped.
                int? _IdWp = DbChangeData.DbChangeData.GetIdWpFromCondition(aData.Podminka);
                if (!_IdWp.HasValue)
                {
                    return null;
                }

                // Validity of that workplace in the current systemization; no row also drops the
                // change.
                PracovniMistoType aWpAtrib = _GetJobAttributesFromSyst(_IdWp.Value);
                if (aWpAtrib == null)
                {
                    return null;
                }

                //Zmena nastaveni systemizace
                retRowModif = new ChangeData();
                retRowModif.IdDbArch = aData.IdDbArch;
                retRowModif.DruhZmeny = aData.DruhZmeny;
                retRowModif.Tabulka = aData.Tabulka;
                retRowModif.PlatnostOd = aData.PlatnostOd;
                retRowModif.DbArchProcess = aData.DbArchProcess;
                // The workplace id travels in `NewHodnota`; `_GetEmploeeDataByWp` and
                // `_GetLastChange_Job` both read it from there.
                retRowModif.NewHodnota = _IdWp.ToString();
                retRowModif.DatumZmeny = aData.DatumZmeny;
                switch (aData.DruhZmeny)
                {
                    case KindOfChange.Insert:
                        // For inserts and updates, validity comes from the systemization row, with
                        // the archive's date used when `datum_od` is null. Other kinds keep the
                        // copied `PlatnostOd` and no `PlatnostDo`.
                        retRowModif.PlatnostOd = aWpAtrib.PlatnostOd ?? aData.PlatnostOd;
                        retRowModif.PlatnostDo = aWpAtrib.PlatnostDo;
                        break;
                    case KindOfChange.Update:
                        retRowModif.PlatnostOd = aWpAtrib.PlatnostOd ?? aData.PlatnostOd;
                        retRowModif.PlatnostDo = aWpAtrib.PlatnostDo;
                        break;
                }
            }

            return retRowModif;
        }

        private PracovniMistoType _GetJobAttributesFromSyst(int aIdJob)
        {
            PracovniMistoType aWpAtrib = null;

            // Uses the systemization valid today via `IdSyst`; only the first row is read.
            string _CSql = "SELECT s.datum_od, s.datum_do FROM systemizace s WHERE s.id_systemizace = " + IdSyst + " AND s.id_pracmist = " + aIdJob;
            using (IDataReader aReader = SqlPrikaz.ExecuteReader(_CSql))
            {
                if (aReader.Read())
                {
                    aWpAtrib = new PracovniMistoType(aIdJob);
                    //**Atribut PlatnostOd
                    aWpAtrib.PlatnostOd = GetNullOrData.GetDateTime(aReader, "datum_od");
                    aWpAtrib.PlatnostDo = GetNullOrData.GetDateTime(aReader, "datum_do");
                }
            }

            return aWpAtrib;
        }

        private bool _IsSystDraft(string aCondition)
        {
            bool _DraftState = false;

            // Takes the first space-separated token containing `id_systemizace=`. For example
            // `id_systemizace=12 AND id_pracmist=5` yields `12`, and the result is true when that
            // systemization has `navrh` 1. A condition without the token throws from `First()`.
            string _CIdSyst = aCondition.Split(' ').Where(x => x.Contains("id_systemizace=")).First();
            if (!string.IsNullOrWhiteSpace(_CIdSyst))
            {
                _CIdSyst = _CIdSyst.Replace("id_systemizace=", "");
                _DraftState = (SqlPrikaz.ExecuteScalarInt32("SELECT navrh FROM systemiz_podnik WHERE id_systemizace = " + _CIdSyst.Trim(), 0) == 1);
            }

            return _DraftState;
        }

        private DateTime _GetLastChange_Employee(decimal aPersonalNumber)
        {
            // Full history of this person, exported changes included, so the date reflects the
            // latest change ever archived, not only pending ones.
            List<ChangeData> _AllChangeData = _GetChangeData(aPersonalNumber, null, true);
            DateTime _RetDate = DateTime.MinValue;

            string[] columns = { "evid_cislo", "rodne_cislo", "titul", "titul_za", "jmeno", "prijmeni", "rodne_jmeno", "kmen_str", "st_prisl" };
            // Changes with an empty column name count as well as changes to the listed personal
            // columns.
            List<ChangeData> _EmployeeChanges = _AllChangeData.FindAll(x => x.OsCislo == aPersonalNumber && x.Tabulka == "pracovnici" && (columns.Contains(x.Sloupec) || String.IsNullOrEmpty(x.Sloupec)));
            if (_EmployeeChanges.Count > 0)
            {
                // Latest `PlatnostOd`; `DateTime.MinValue` when none, which callers replace with a
                // fallback date.
                _RetDate = _EmployeeChanges.Select(x => x.PlatnostOd).Max();
            }

            return _RetDate;
        }

        private DateTime _GetLastChange_Address(decimal aPersonalNumber)
        {
            List<ChangeData> _AllChangeData = _GetChangeData(aPersonalNumber, null, true);
            DateTime _RetDate = DateTime.MinValue;

            string[] columns = { "ulice_trv", "misto_trv", "psc_trv", "stat_adr" };
            // Same scheme as `_GetLastChange_Employee`, restricted to address columns.
            List<ChangeData> _EmployeeChanges = _AllChangeData.FindAll(x => x.OsCislo == aPersonalNumber && x.Tabulka == "pracovnici" && (columns.Contains(x.Sloupec) || String.IsNullOrEmpty(x.Sloupec)));
            if (_EmployeeChanges.Count > 0)
            {
                _RetDate = _EmployeeChanges.Select(x => x.PlatnostOd).Max();
            }

            return _RetDate;
        }

        private DateTime _GetLastChange_Contract(decimal aPersonalNumber, short aContractNumber)
        {
            List<ChangeData> _AllChangeData = _GetChangeData(aPersonalNumber, aContractNumber, true);
            DateTime _RetDate = DateTime.MinValue;

            string[] columns = { "datum_nastupu", "datum_ukonc", "druh_pom_j", "doba_uvazku", "zak_uvazek", "datum_plan_odch", "prac_str" };
            // Restricted to this contract and its contract columns; workplace changes are handled
            // by `_GetLastChange_Job`.
            List<ChangeData> _EmployeeChanges = _AllChangeData.FindAll(x => x.OsCislo == aPersonalNumber && x.CisloPom == aContractNumber && x.Tabulka == "prac_pom" && (columns.Contains(x.Sloupec) || String.IsNullOrEmpty(x.Sloupec)));
            if (_EmployeeChanges.Count > 0)
            {
                _RetDate = _EmployeeChanges.Select(x => x.PlatnostOd).Max();
            }

            return _RetDate;
        }

        private DateTime _GetLastChange_Job(decimal aPersonalNumber, short aContractNumber, int? aSuperiorJob)
        {
            // Uses the per-instance cache instead of a per-person query.
            List<ChangeData> _AllChangeData = ChangeDataAll;
            DateTime _RetDate = DateTime.MinValue;

            //systemizace(na párování změn s datem platnosti je použita platnostPodrizeneho)
            string[] columns = { "id_pracmist" };
            List<ChangeData> _EmployeeChanges = _AllChangeData.FindAll(x => x.OsCislo == aPersonalNumber && x.CisloPom == aContractNumber && x.Tabulka == "prac_pom" && (columns.Contains(x.Sloupec) || String.IsNullOrEmpty(x.Sloupec)));
            if (aSuperiorJob != null)
            {
                // Systemization changes of the superior workplace count too, matched through
                // `NewHodnota`. For example, with superior 42, a systemization change carrying
                // `42` and valid from 1 May makes the date at least 1 May.
                List<ChangeData> aJobChng = _AllChangeData.FindAll(x => x.Tabulka == "systemizace" && x.NewHodnota == aSuperiorJob.ToString());
                if (aJobChng.Count > 0)
                {
                    _EmployeeChanges.AddRange(aJobChng);
                }
            }

            if (_EmployeeChanges.Count > 0)
            {
                _RetDate = _EmployeeChanges.Select(x => x.PlatnostOd).Max();
            }

            return _RetDate;
        }
        
        private string _GetBankovniUcet(decimal aOsCislo)
        {
            string _Ret = string.Empty;

            string aCislo_platby = "";
            string aCislo_banky = "";
            string aIban = "";

            DateTime aDatum = DateTime.Today;
            
            // Code 941 accounts valid today; a null start or end counts as open.
            string _CSql = "SELECT p.cislo_platby, p.cislo_banky, p.iban FROM platby p WHERE p.kod = 941 AND p.os_cislo = @os_cislo AND (p.dat_od <= @datum OR p.dat_od IS NULL) AND (p.dat_do >= @datum OR p.dat_do IS NULL)";

            ParametryPrikazu aP = new ParametryPrikazu();
            aP.Add(new VelmeZo("datum", DbType.DateTime, aDatum));
            aP.Add(new VelmeZo("os_cislo", DbType.Decimal, aOsCislo));
            DataTable aSql_ = SqlPrikaz.ExecuteCommand(_CSql, true, ref aP, null);
            if (aSql_ != null && aSql_.Rows.Count == 1)
            {
                aCislo_platby = GetNullOrData.GetString(aSql_.Rows[0]["cislo_platby"]);
                aCislo_banky = GetNullOrData.GetString(aSql_.Rows[0]["cislo_banky"]);
                aIban = GetNullOrData.GetString(aSql_.Rows[0]["iban"]);
            }
            else if (aSql_ != null && aSql_.Rows.Count > 1)
            {
                // More than one valid account stops the run.
                throw new Exception("Bylo nalezeno více bankovních účtů pro kód 941.");
            }

            if (Zakaznik.IsSR())
            {
                _Ret = aIban;
            }
            else
            {
                // Outside SR the account is number and bank code joined by a slash, e.g.
                // `123/456`. With no account found this yields just `/`.
                _Ret = aCislo_platby + "/" + aCislo_banky;
            }

            return _Ret;
        }

        private void _SaveIdDbArch(int[] aId, string aDbArchProcessState = "1")
        {
            if (aId == null)
            {
                // A null id list is ignored, which lets items without ids pass through `SendData`.
                return;
            }
            if (string.IsNullOrEmpty(aDbArchProcessState))
            {
                aDbArchProcessState = "1";
            }

            foreach (int id in aId)
            {
                // Each id is stored separately under this export's name, so a repeated id is
                // stored repeatedly.
                DbChangeData.DbChangeData.SaveIdToDbArchProcess(id, aDbArchProcessState, _CExportName);
            }            
        }

        private List<int> _GetIdCompanyTransferList(string aIdCompanyString)
        {
            // A comma-separated string like `1, 3` gives `[1, 3]`, since surrounding spaces are
            // accepted by the conversion.
            List<string> _IdCompanyStringList = aIdCompanyString.Split(',').ToList();
            List<int> iIdList = new List<int>();

            try
            {
                if (_IdCompanyStringList.Count > 0)
                {
                    _IdCompanyStringList.ForEach(x => iIdList.Add(Convert.ToInt32(x)));
                }
            }
            catch (Exception)
            {
                string _TextList = _IdCompanyString ?? "";
                // Any entry that does not convert, such as an empty one in `1,,3`, replaces the
                // original exception with one naming the configured string.
                throw new System.Exception("Při zpracování seznamu přenášených podniků (" + _TextList + ") nastala chyba. Zkontrolujte nastavení parametru se seznamem podniků!");
            }

            return iIdList;
        }

        #endregion

        #region Help EXE methods

        public Response SendData()
        {
            // Stays true from building a request until its response has been audited, so the catch
            // block audits only a request whose outcome was not yet logged.
            bool _isError = true;
            long _DataCount = 0;
            string _ResultMessage = "Počet přenesených záznamů: 0.";
            string _IdList = string.Empty;
            Response _SendRes = new Response();
            AXExportData _RW = new AXExportData();
            try
            {
                WelneTix_AX_WS oWS = new WelneTix_AX_WS(_TransferParameters);
                // Error codes that may be ignored, from the `SkipErrorCodes` setting with spaces
                // removed, e.g. `E1, E2` gives `E1` and `E2`. A missing setting gives one empty
                // code.
                string[] skipErrorCodes = (oWS.GetAppConfig().AppSettings["SkipErrorCodes"]?.Value ?? string.Empty).Replace(" ", "").Split(',');

                foreach (SendDataType aData in _GetSendData())
                {
                    ChangeDataInfo ci = new ChangeDataInfo();
                    // Reset per item so an error message names the ids of the item that failed.
                    _IdList = String.Empty;
                    if (aData.DbArchID != null)
                    {
                        _IdList = string.Join(", ", aData.DbArchID);
                    }

                    ci.IdList = _IdList;
                    ci.ProcessState = aData.DbArchProcessState;
                    // The same export object is reused for every request; its change info
                    // describes the current item in the audits.
                    _RW.ChangeDataInfo = ci;

                    // One employee may be split into several requests; all must succeed or be
                    // skipped before the item's ids are saved.
                    foreach (PeldaTro.ServiceReference_AX.RequestFullPagedList _Request in oWS.GetAXData(aData.zamestnanec))
                    {
                        _isError = true;
                        _RW.RequestData = _Request;
                        // Cleared so a request that fails while sending is not audited with the
                        // previous response.
                        _RW.Response = null;

                        Result _ServiceResult = oWS.SendData(_Request);

                        _RW.Response = _ServiceResult.Response;
                        _WriteAudit(_RW, LogMessageType.RequestData);

                        _isError = false;

                        if (_ServiceResult.IsError)
                        {
                            PeldaTro.ServiceReference_AX.Chyba[] _WSErrors = _ServiceResult?.Response?.SeznamChyb;
                            //chyba pro už existující data zaměstnance
                            if (_WSErrors != null && _WSErrors.Count() == 1)
                            {
                                PeldaTro.ServiceReference_AX.Chyba _WSError = _WSErrors[0];
                                if (skipErrorCodes.Contains(_WSError.ChybaKod))
                                {
                                    //skip error
                                    continue;
                                }
                            }

                            // Any other error aborts the whole run. Items already finished keep
                            // their saved ids, while the current item's ids are not saved.
                            throw new Exception(_ServiceResult.Error);
                        }
                        else
                        {
                            _DataCount++;
                            _ResultMessage = "Počet přenesených záznamů: " + _DataCount + ".";
                        }
                    }

                    // Ids are marked only after all requests for the item; items with a null id
                    // list mark nothing.
                    _SaveIdDbArch(aData.DbArchID, aData.DbArchProcessState);
                }
            }
            catch (Exception ex)
            {
                string _ErText = ex.Message;
                if (!string.IsNullOrEmpty(_IdList))
                {
                    _ErText = _ErText + " [IdList: " + _IdList + "]";
                }
                if (ex.InnerException != null)
                {
                    _ErText = _ErText + " | InnerException: " + ex.InnerException.Message;
                }

                _SendRes.Exception = ex;

                //zapíšeme archivaci, která způsobila chybu.
                if (_isError && _RW.RequestData != null)
                {
                    _WriteAudit(_RW, LogMessageType.RequestData);
                }
                //zapíšeme - kolik synchandlerů bylo zpracováno
                if (_DataCount > 0)
                {
                    // Progress count is logged before the error so the audit shows how far the run
                    // got.
                    _WriteAudit(_ResultMessage, LogMessageType.ResultMessage);
                }
                //zapíšeme - kde došlo k chybě
                _WriteAudit(_ErText, LogMessageType.ResultError);
            }
            if (!_SendRes.IsError)
            {
                // Success path: the count is written to the audit and returned as the message.
                _WriteAudit(_ResultMessage, LogMessageType.ResultMessage);
                _SendRes.Message = _ResultMessage;
            }

            return _SendRes;
        }

        public static string _GetJT(decimal aPersonalNumber)
        {
            // Reads `evid_cislo` for the personal number; an empty string is passed as default.
            string aReti2 = SqlPrikaz.ExecuteScalarString("SELECT evid_cislo FROM pracovnici WHERE os_cislo = " + aPersonalNumber, string.Empty, true);
            return aReti2;
        }


        private void _WriteAudit(string aMessage, LogMessageType aMessageType)
        {
            _Audit.WriteAudit(aMessage, aMessageType);
        }

        private void _WriteAudit(object aObj, LogMessageType aMessageType)
        {
            // A separate audit instance is used only to serialise the object to XML; the shared
            // `_Audit` writes it.
            WelneTix_AX_Audit aAudit = new WelneTix_AX_Audit(_LogPath);
            XElement aXElement = aAudit.ObjectToXML(aObj);
            _Audit.WriteAudit(aXElement, aMessageType);
        }

        #endregion
    }
}
