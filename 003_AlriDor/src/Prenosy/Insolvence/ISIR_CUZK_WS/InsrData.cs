/*
 * Checks employees against the insolvency register web service and keeps the insr_osoba table in
 * step with the matches it finds. GetData reads settings, can resume from a stored birth-number
 * prefix, and calls _CheckOutEmployees. That method reads employees ordered by rodne_cislo. For
 * each one, _CheckOutPerson queries the service with retries, _MatchWithEmployee scores the
 * returned records, and _SaveFoundEmployee replaces that person's stored rows. LastProcessNumber,
 * CasSynchronizace and CountProcessEmployees are shared state: they are updated per employee and
 * written to the audit log and the insr_param values when the run ends or fails. Each paired
 * _TimeMonitor.Start/Stop call writes one audit line through _LogElapsedTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AlriDor.Data;
using Funkce = AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS;
using System.ServiceModel;
using System.Net;


namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
	#region Public Class "InsrData"

	public class InsrData
	{
		#region Private structures

		/// <summary>
		/// One employee as read from pracovnici; datumNarozeni stays null when rc is empty or its
		/// date cannot be derived.
		/// </summary>
		struct Employee
		{
			public decimal osCislo;
			public string jmeno;
			public string prijmeni;
			public string rc;
			public DateTime? datumNarozeni;
			public string tr_cislo;
			public string tr_misto;
			public string tr_ulice;
			public string tr_psc;
		}

		/// <summary>
		/// One register record accepted as this employee, with shodaSeZamestnancem holding the sum
		/// of the matched Kriteria bits.
		/// </summary>
		struct EmployeeFound
		{
			public isirWsCuzkData isirData;
			public string isirStav;
			public int shodaSeZamestnancem;
			public decimal osCislo;
		}

		#endregion

		#region Private enums

		/// <summary>
		/// Distinct bit values, so a match result is their sum: surname, first name and city give
		/// 0x2 + 0x4 + 0x40 = 70.
		/// </summary>
		enum Kriteria
		{
			rc = 0x1,
			prijmeni = 0x2,
			jmeno = 0x4,
			datum_narozeni = 0x8,
			psc = 0x10,
			tr_cislo = 0x20,
			tr_misto = 0x40,
			tr_ulice = 0x80
		}

		enum FinalState
		{
			success = 0,
			error = 1
		}

		#endregion

		#region variables
		private TransferParameters _TransferParameters;
		private string _LogPath = string.Empty;
		private string _ConfigFile = string.Empty;
		/// <summary>
		/// Null until CountSkipExceptionSQL1 is first read; from then on it caches the configured
		/// limit.
		/// </summary>
		private short? _CountSkipExceptionSQL1 = null;

		private DateTime? _CasSynchronizace = null;
		private TimeMonitor _TimeMonitor;
		#endregion

		#region Public properties

		/// <summary>
		/// Udává, po kolika případech SQL chyby "SQL1" se ověření zaměstnance vzdá a zaměstnanec je uložen
		/// s "relevance_vysl" = 'Zaměstnance se nepodařilo ověřit!!!'
		/// </summary>
		public short CountSkipExceptionSQL1
		{
			get
			{
				// The config file is read only once; later reads return the cached value, so
				// changes to the setting need a new instance.
				if (this._CountSkipExceptionSQL1.HasValue)
				{
					return this._CountSkipExceptionSQL1.Value;
				}
				else
				{

					WSAppConfigSetting AppSetting = new WSAppConfigSetting(this.ConfigFile);
					this._CountSkipExceptionSQL1 = Convert.ToInt16(AppSetting.AppSettings["ISIR_CountSkipExceptionSQL1"]?.Value ?? "5");
					return this._CountSkipExceptionSQL1.Value;
				}
			}
		}
		public bool AktualniRizeni
		{
			get
			{
				// Unlike CountSkipExceptionSQL1, this re-reads the config file on every access,
				// and _CheckOutPerson reads it once per service call. A missing key means false.
				WSAppConfigSetting AppSetting = new WSAppConfigSetting(this.ConfigFile);
				return Convert.ToBoolean(AppSetting.AppSettings["ISIR_CurrentProceedings"]?.Value ?? "false");				
			}
		}

		/// <summary>
		/// čas synchronizace
		/// </summary>
		public DateTime? CasSynchronizace
		{
			get
			{
				return this._CasSynchronizace;
			}
			set
			{
				// Null assignments are ignored, so a call that returns no synchronisation time
				// keeps the last known one for the final UpdateParamsInsr call.
				if (value.HasValue)
				{
					this._CasSynchronizace = value;
				}
			}
		}

		/// <summary>
		/// Holds the first six digits of the current employee's rc padded with zeros; GetData
		/// stores it as parameter 3 on failure so a later run can resume from it.
		/// </summary>
		public string LastProcessNumber { get; set; } = null;

		/// <summary>
		///  Doba začátku synchronizace
		/// </summary>
		DateTime StartTime { get; set; }

		/// <summary>
		/// Doba konce synchronizace
		/// </summary>
		DateTime EndTime { get; set; }

		/// <summary>
		/// Doba zpracování
		/// </summary>
		DateTime ProcessTime { get; set; }

		/// <summary>
		/// Počet zaměstnanců, kteří byli ověřeni v ISIR
		/// </summary>
		long CountProcessEmployees { get; set; }

		#region Local properties
		
		/// <summary>
		/// Log 
		/// </summary>
		string LogPath
		{
			get
			{
				// Only a non-blank path is cached, so if the LogPath key is missing, every access
				// reads the config file again and returns null.
				if (!string.IsNullOrWhiteSpace(this._LogPath))
				{
					return this._LogPath;
				}

				if (string.IsNullOrWhiteSpace(this._TransferParameters.ConfigFile))
				{
					throw new Exception("Není zadána cesta ke konfiguračnímu souboru pro ISIR.");
				}

				WSAppConfigSetting AppSetting = new WSAppConfigSetting(this._TransferParameters.ConfigFile);
				this._LogPath = AppSetting.AppSettings["LogPath"]?.Value;

				return this._LogPath;
			}
		}

		/// <summary>
		/// config file
		/// </summary>
		string ConfigFile
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(this._ConfigFile))
				{
					return this._ConfigFile;
				}

				if (string.IsNullOrWhiteSpace(this._TransferParameters.ConfigFile))
				{
					throw new Exception("Není zadána cesta ke konfiguračnímu souboru pro ISIR.");
				}

				this._ConfigFile = this._TransferParameters.ConfigFile;

				return this._ConfigFile;
			}
		}

		#endregion

		#endregion public properties

		#region Constructor

		public InsrData(TransferParameters aParametres)
		{
			// The parameters must carry a ConfigFile path; LogPath and ConfigFile throw on first
			// use otherwise.
			this._TransferParameters = aParametres;
			this._TimeMonitor = new TimeMonitor();
			// Every _TimeMonitor.Stop raises OnStop, so each Start(message)/Stop pair below acts
			// as one audit log entry.
			this._TimeMonitor.OnStop += _LogElapsedTime;
			this.CountProcessEmployees = 0;
		}

		#endregion Constructor

		#region Private Functions

		/// <summary>
		/// Určuje relevanci výsledku 
		/// </summary>
		/// <param name="aR"></param>
		/// <returns></returns>
		private string _GetStringRelevanceResult(int aR)
		{
			// The output order is rodné číslo, jméno, příjmení, datum narození, PSČ, město, ulice,
			// číslo popisné, not bit order. For example, 14 (0x2 + 0x4 + 0x8) gives "jméno,
			// příjmení, datum narození", and 0 gives "".
			string res = "";

			if ((aR & (int)Kriteria.rc) == (int)Kriteria.rc)
				res += "rodné číslo, ";
			if ((aR & (int)Kriteria.jmeno) == (int)Kriteria.jmeno)
				res += "jméno, ";
			if ((aR & (int)Kriteria.prijmeni) == (int)Kriteria.prijmeni)
				res += "příjmení, ";
			if ((aR & (int)Kriteria.datum_narozeni) == (int)Kriteria.datum_narozeni)
				res += "datum narození, ";
			if ((aR & (int)Kriteria.psc) == (int)Kriteria.psc)
				res += "PSČ, ";
			if ((aR & (int)Kriteria.tr_misto) == (int)Kriteria.tr_misto)
				res += "město, ";
			if ((aR & (int)Kriteria.tr_ulice) == (int)Kriteria.tr_ulice)
				res += "ulice, ";
			if ((aR & (int)Kriteria.tr_cislo) == (int)Kriteria.tr_cislo)
				res += "číslo popisné, ";

			// Removes the trailing ", " left by the last appended criterion.
			if (res.Length > 2)
				res = res.Substring(0, res.Length - 2);

			return res;
		}

		/// <summary>
		/// Ověřování zaměstnanců proti ISIR CUZK
		/// </summary>
		/// <param name="aCondition">podmínka select</param>
		private void _CheckOutEmployees(string aCondition)
		{
			// Read once here, but _CheckOutPerson re-reads AktualniRizeni for every service call.
			bool aktualni_rizeni = this.AktualniRizeni;

			InsrDB InsrDBData = new InsrDB(this.ConfigFile, this.LogPath);
			// Employees who left on or after 1 January of the previous year are included, as are
			// those with no exit date.
			DateTime dt = new DateTime(DateTime.Now.Year - 1, 1, 1);

			// Sets parameter 0 to -1 at the start of a run; GetData sets it to -10 if the run
			// fails.
			InsrDBData.UpdateParamsInsr(0, -1);
			int ne_vyplata_s_tripl = Funkce.Parametr_cti.GetInt32("nepoc_vypl_str");

			string strsel = @"
SELECT DISTINCT
	rodne_cislo, jmeno, prijmeni, tr_cislo, misto_trv, tr_ulice, psc_trv
FROM pracovnici 
WHERE (datum_vystupu >= " + SqlPrikaz.DateTimeToString(dt) + " OR datum_vystupu IS NULL) ";
// aCondition must start with AND. Ordering by rodne_cislo is what makes the resume condition
// "rodne_cislo >= prefix" in GetData skip only people already processed.
strsel += $@" AND NOT (id_agentury IS NOT NULL AND vypl_str = {ne_vyplata_s_tripl}) {aCondition} ORDER BY rodne_cislo ";

			InsrDataTable InsrData = new InsrDataTable();
			DataTable tabInsrOsoba = InsrData.GetEmptyTable_InsrOsoba();

			isirWsCuzkStatus aIsirStatus = new isirWsCuzkStatus();
			IDataReader res = null;
			int pocet_zam;
			
			try // izolace pred connektem
			{
				res = SqlPrikaz.ExecuteReader(strsel, null);
				while (res.Read())
				{
					string rc        = GetNullOrData.GetString(res, "rodne_cislo", "", true);
					string jmeno     = GetNullOrData.GetString(res, "jmeno", true);
					string prijmeni  = GetNullOrData.GetString(res, "prijmeni", true);
					string tr_cislo  = GetNullOrData.GetString(res, "tr_cislo", true);
					string tr_misto  = GetNullOrData.GetString(res, "misto_trv", true);
					string tr_ulice  = GetNullOrData.GetString(res, "tr_ulice", true);
					string tr_psc    = GetNullOrData.GetString(res, "psc_trv", true);

					// Set before checking, so when a later step throws, LastProcessNumber points
					// at the employee that failed.
					LastProcessNumber = _GetLastProcessNumber(rc);

					DateTime? dtNarozeni = null;
					if (!string.IsNullOrEmpty(rc))
					{
						try
						{
							// A birth number that cannot be parsed leaves the date null; matching
							// then simply cannot score datum_narozeni.
							dtNarozeni = Funkce.F_RodneCislo.DatumNarozeni(rc).Date;
						}
						catch { }
					}

					Employee aEmployee = new Employee();
						aEmployee.rc = rc;
						aEmployee.jmeno = jmeno;
						aEmployee.prijmeni = prijmeni;
						aEmployee.datumNarozeni = dtNarozeni;
						aEmployee.tr_cislo = tr_cislo;
						aEmployee.tr_ulice = tr_ulice;
						aEmployee.tr_misto = tr_misto;
						aEmployee.tr_psc = tr_psc;

					// The current count is passed only so error messages can report how many
					// employees were done before a failure.
					DataTable tabInsrOsobaTemp = this._CheckOutPerson(aEmployee, this.CountProcessEmployees);
					this._SaveFoundEmployee(tabInsrOsobaTemp, rc);
					
					// Counts every employee read, including those returned without any service
					// call for missing data.
					this.CountProcessEmployees++;
				}
			}
			finally
			{
				if (res != null)
				{
					if (!res.IsClosed) { res.Close(); }
					res.Dispose();
				}
			}
			// After all employees are processed, the total row count of insr_osoba and the latest
			// synchronisation time are recorded.
			pocet_zam = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM insr_osoba", 0);
			InsrDBData.UpdateParamsInsr((long)pocet_zam, DateTime.Now, this.CasSynchronizace, "");			
		}

		private DataTable _CheckOutPerson(Employee aEmployee, long aEmployeesCount)
		{			
			// Builds an insr_osoba-shaped table for one employee: one row per accepted register
			// match, a single "Zaměstnance se nepodařilo ověřit!!!" row when retries are used up,
			// or no rows. Without rc, a first name and a surname are both required; otherwise the
			// table is returned empty and only an audit line is written.
			isirWsCuzkStatus aIsirStatus = new isirWsCuzkStatus();
			
			InsrDB InsrDBData = new InsrDB(this.ConfigFile, this.LogPath);
			InsrDataTable InsrData = new InsrDataTable();

			DataTable tabInsrOsoba = InsrData.GetEmptyTable_InsrOsoba();

																									
			if (string.IsNullOrEmpty(aEmployee.rc))
			{
				if (string.IsNullOrEmpty(aEmployee.jmeno) || string.IsNullOrEmpty(aEmployee.prijmeni))
				{
					InsrAudit audit = new InsrAudit(this.ConfigFile, this.LogPath);
					audit.WriteAuditMessage($"Zaměstnanec nemůže být ověřen! Nejsou zadány všechny potřebné údaje (rodné číslo, nebo jméno a příjmení).");
					return tabInsrOsoba;
				}
			}
			
			string infoAboutEmployee = aEmployee.jmeno + " " + aEmployee.prijmeni;
			if (aEmployee.datumNarozeni.HasValue)
			{
				infoAboutEmployee += " " + aEmployee.datumNarozeni.Value.ToString("d.M.yyyy");
			}

			long pocitadlo_z = aEmployeesCount;

			short excep = 0;
			short excepTw3 = 0;
			short excepCodeS1 = 0;
			// Three counters govern the retries. excep counts general failures (5 cause a throw),
			// excepTw3 counts 502 responses (3 give the failure row), and excepCodeS1 counts SQL1
			// status codes (CountSkipExceptionSQL1 give the failure row).
			bool again = true;
			while (again) 
			{
				try 
				{
					// A new client is created on each attempt. aIsirStatus is an out argument, so
					// after a failed call it holds whatever that call last assigned.
					InsrWS insrWS = new InsrWS(this.ConfigFile, this.LogPath);
					isirWsCuzkData[] aIsirData = insrWS.GetIsirData(aEmployee.rc, aEmployee.jmeno, aEmployee.prijmeni, aEmployee.datumNarozeni, AktualniRizeni, out aIsirStatus);
					this.CasSynchronizace = insrWS.casSynchronizace;

					// Cleared only after the service call succeeds. A failure during matching or
					// row building then finds again false, and the catch blocks stop retrying at
					// once.
					again = false;
					EmployeeFound[] aMatchWithEmployees = this._MatchWithEmployee(aEmployee, aIsirData, aIsirStatus);
					
					foreach (EmployeeFound employeeFound in aMatchWithEmployees)
					{
						InsrOsoba aInsrOsoba = new InsrOsoba();
						aInsrOsoba.RC = aEmployee.rc;
						// The case number is built from the register record, e.g. bcVec 123 and
						// rocnik 45 give "INS 123/45".
						aInsrOsoba.SpisZnacka = "INS " + employeeFound.isirData.bcVec.ToString() + "/" + employeeFound.isirData.rocnik.ToString();
						
						aInsrOsoba.StavKonkurzu = employeeFound.isirData.druhStavKonkursu.Trim();
						aInsrOsoba.RelevanceVysl = this._GetStringRelevanceResult(employeeFound.shodaSeZamestnancem);
						
						DataRow tabInsrOsobaRow = InsrData.SetDataInsrOsoba(tabInsrOsoba, aInsrOsoba);
						tabInsrOsoba.Rows.Add(tabInsrOsobaRow);
					}
				} 
				catch (System.ServiceModel.ProtocolException pro) 
				{
					// Někdy je špatně nastavená služba v IIS - chyba se projevuje asi týden a pak zase vše funguje.
					if (pro.InnerException is WebException ex)
					{
						// Only a 502 Bad Gateway from the server is retried here; any other HTTP
						// status is rethrown to the caller.
						if (((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.BadGateway)
						{
							++excepTw3;
							// On the third 502, or when the call had already succeeded, the
							// employee is marked as not verified and processing continues with the
							// next person instead of failing the run.
							if (excepTw3 >= 3 || !again)
							{
								again = false;
								DataRow tabInsrOsobaRow = InsrData.SetDataInsrOsoba(tabInsrOsoba, aEmployee.rc, "", "", "Zaměstnance se nepodařilo ověřit!!!");
								tabInsrOsoba.Rows.Add(tabInsrOsobaRow);

								InsrAudit audit = new InsrAudit(this.ConfigFile, this.LogPath);
								audit.WriteAuditMessage($"Počet zpracovaných zaměstnanců: {pocitadlo_z}, poslední zpracovávaný zaměstnanec: {infoAboutEmployee}. Byla odchycena výjimka, pro kterou nebylo přerušeno zpracování. Text výjímky: {pro.Message}");
								continue;
							}
						}
						else
						{
							throw;
						}
					}
				}
				catch (Exception e) 
				{
					// Any other exception counts towards the limit of 5. Reaching it, or failing
					// after a successful call, ends the whole run with the employee count and name
					// attached.
					excep++;

					if (excep >= 5 || !again)
					{
						again = false;
						throw new Exception("Počet zpracovaných zaměstnanců: " + pocitadlo_z +", poslední zpracovávaný zaměstnanec: " + infoAboutEmployee + ".", e);
					}

					// After a WS4 status, waits 120000 ms (two minutes) before the next attempt.
					if (aIsirStatus.kodChyby == kodChybyType.WS4)
					{
						InsrAudit audit = new InsrAudit(this.ConfigFile, this.LogPath);
						audit.WriteAuditMessage("Čekání 2min po chybě W4!");
						Thread.Sleep(120000);
					}

					//pokud SQL1 - tak novy pokus
					if (aIsirStatus.kodChyby == kodChybyType.SQL1)
					{
						++excepCodeS1;
						// SQL1 failures are undone from the general count, so only
						// CountSkipExceptionSQL1 limits them. With the default 5, the fifth SQL1
						// stores the failure row instead of throwing.
						--excep;
						if (excepCodeS1 >= this.CountSkipExceptionSQL1)
						{
							_TimeMonitor.Start("Zaměstnance se nepodařilo ověřit!!! (chyba SQL1) | <" + aEmployee.rc + ">");
							_TimeMonitor.Stop();
							again = false;
							DataRow tabInsrOsobaRow = InsrData.SetDataInsrOsoba(tabInsrOsoba, aEmployee.rc, "", "", "Zaměstnance se nepodařilo ověřit!!!");
							tabInsrOsoba.Rows.Add(tabInsrOsobaRow);

							InsrAudit audit = new InsrAudit(this.ConfigFile, this.LogPath);
							audit.WriteAuditMessage($"Počet zpracovaných zaměstnanců: {pocitadlo_z}, poslední zpracovávaný zaměstnanec: {infoAboutEmployee}. Byla odchycena výjimka, pro kterou nebylo přerušeno zpracování. Text výjímky: {e.Message}");
							continue;
						}
					}
				}						
			}

			return tabInsrOsoba;
		}


		/// <summary>
		/// Zjistí datum změny u (zpracovaného) aDataTable
		/// a zapíše ho také do aDataTable
		/// </summary>
		/// <param name="aData"></param>
		/// <param name="aCondition"></param>
		private void _UpdateDateOfChange(DataTable aData, string aCondition)
		{
			// For each row in aData, looks up the stored row with the same spis_znacka,
			// stav_konkurzu and rc (or null rc) among rows selected by aCondition, and carries
			// over its datum_zmeny. A new case or a changed status therefore gets today's date,
			// while unchanged ones keep the original date.
			InsrDataTable InsrData = new InsrDataTable();
			DataTable tabInsrOsoba = InsrData.GetData_InsrOsoba(aCondition);

			string spis_znacka = "";
			object RC = null;
			object stav_k = null;
			object dt_zm = null;

			foreach (DataRow aRow in aData.Rows)
			{
				spis_znacka = (string)aRow["spis_znacka"];
				RC = aRow["rc"];
				stav_k = (string)aRow["stav_konkurzu"];
				dt_zm = DateTime.Now.Date;

				//Nyní je klíčem spis_znacka a stav_konkurzu
				string condition = "spis_znacka = '" + _EscapeText(spis_znacka) + "' AND stav_konkurzu = '" + _EscapeText(stav_k as string) + "' AND datum_zmeny IS NOT NULL";

				if (aRow["rc"] == DBNull.Value)
				{
					condition += " AND rc IS NULL";
				}
				else
				{
					condition += @" AND rc = '" + _EscapeText(RC as string) + @"'";
				}

				DataRow[] aFoundedRow = tabInsrOsoba.Select(condition);

				// One stored match keeps its date, no match keeps today's date, and more than one
				// stops processing with an exception.
				if (aFoundedRow.Count() == 1)
				{
					dt_zm = aFoundedRow[0]["datum_zmeny"];
				}
				else if (aFoundedRow.Count() > 1)
				{
					throw new Exception(@"Chyba! V databázi bylo nalezeno víc záznamů pro podmínku: " + condition);
				}

				aRow["datum_zmeny"] = dt_zm;
			}

			tabInsrOsoba.Clear();
			tabInsrOsoba.Dispose();
		}

		private EmployeeFound[] _MatchWithEmployee(Employee aEmployeeData,isirWsCuzkData[] aIsirData,isirWsCuzkStatus aIsirStatus)
		{
			// Every register record is tested on its own, so one employee can yield several
			// matches, one per insolvency case.
			List<EmployeeFound> aReturnedList = new List<EmployeeFound>();
			foreach (isirWsCuzkData isirD in aIsirData)
			{
				// Records are accepted on equal rc alone. Different non-empty rc values reject the
				// record. Otherwise first name and surname must both match, ignoring case, plus at
				// least one of PSČ, city or birth date. Street and house number only add to the
				// reported relevance. Example: name 0x4 + surname 0x2 + street 0x80 = 134 is
				// rejected, while adding city gives 198 and is accepted.
				int Relevance = 0;

				//rodné číslo
				if (aEmployeeData.rc == isirD.rc)
				{
					_TimeMonitor.Start("Je shoda: rodné číslo | <" + aEmployeeData.rc + ">");
					_TimeMonitor.Stop();

					EmployeeFound aEmployeeFound = new EmployeeFound();
					aEmployeeFound.isirData = isirD;
					aEmployeeFound.shodaSeZamestnancem = (int)Kriteria.rc;
					aReturnedList.Add(aEmployeeFound);
				}
				else
				{
					// Passing Relevance, still 0, makes the logged criteria text empty here.
					if (!string.IsNullOrEmpty(aEmployeeData.rc) && !string.IsNullOrEmpty(isirD.rc))
					{
						_TimeMonitor.Start("Není shoda RČ s ISIR: " + _GetStringRelevanceResult(Relevance) + " | <" + aEmployeeData.rc + ">");
						_TimeMonitor.Stop();
						continue; // Pokud je vyplnene RC a nesedi = nejedna se o spravnou osobu v ISIR.
					}
					else
					{
						// _ToLower maps null to "", so a null register value matches an empty
						// employee value.
						if (_ToLower(aEmployeeData.prijmeni) == _ToLower(isirD.nazevOsoby))
						{
							Relevance += (int)Kriteria.prijmeni;
						}
						if (_ToLower(aEmployeeData.jmeno) == _ToLower(isirD.jmeno))
						{
							Relevance += (int)Kriteria.jmeno;
						}

						//relevance výsledku 
						if ((Relevance & (int)Kriteria.jmeno) != (int)Kriteria.jmeno ||
							(Relevance & (int)Kriteria.prijmeni) != (int)Kriteria.prijmeni)
						{
							String name = isirD.jmeno ?? "";
							String lastName = isirD.nazevOsoby ?? "";
							_TimeMonitor.Start("Není shoda: " + _GetStringRelevanceResult(Relevance) + " | <" + aEmployeeData.jmeno + " " + aEmployeeData.prijmeni + " X " + name + " " + lastName + ">");
							_TimeMonitor.Stop();
							continue; // Pokud nesedi jmeno nebo prijmeni tak neni nactena shoda se zmestnancem
						}
						else
						{						
							// A null employee birth date never equals a DateTime, so it never
							// scores datum_narozeni.
							if (aEmployeeData.datumNarozeni == isirD.datumNarozeni.Date)
							{
								Relevance += (int)Kriteria.datum_narozeni;
							}
							if (aEmployeeData.tr_psc == isirD.psc)
							{
								Relevance += (int)Kriteria.psc;
							}
							if (_ToLower(aEmployeeData.tr_misto) == _ToLower(isirD.mesto))
							{
								Relevance += (int)Kriteria.tr_misto;
							}
							// Street counts only when the employee has one, so two empty streets
							// do not score. Empty house numbers and other fields are not guarded
							// this way.
							if (_ToLower(aEmployeeData.tr_ulice) == _ToLower(isirD.ulice) && !string.IsNullOrEmpty(aEmployeeData.tr_ulice))
							{
								Relevance += (int)Kriteria.tr_ulice;
							}
							if (_ToLower(aEmployeeData.tr_cislo) == _ToLower(isirD.cisloPopisne))
							{
								Relevance += (int)Kriteria.tr_cislo;
							}

							if ((Relevance & (int)Kriteria.psc) == (int)Kriteria.psc ||
								(Relevance & (int)Kriteria.tr_misto) == (int)Kriteria.tr_misto ||
								(Relevance & (int)Kriteria.datum_narozeni) == (int)Kriteria.datum_narozeni)
							{
								_TimeMonitor.Start("Je shoda: " + _GetStringRelevanceResult(Relevance) + " | <" + aEmployeeData.rc + ">");
								_TimeMonitor.Stop();
								EmployeeFound aEmployeeFound = new EmployeeFound();
								aEmployeeFound.isirData = isirD;
								aEmployeeFound.shodaSeZamestnancem = Relevance;
								aReturnedList.Add(aEmployeeFound);
							}
						}
					}
				}
			}

			return aReturnedList.ToArray();
		}

		/// <summary>
		/// Pouze pro testovaci ucely
		/// </summary>
		/// <param name="aIsirData"></param>
		/// <param name="aEmployee"></param>
		private void _WriteIsirData(isirWsCuzkData[] aIsirData, Employee aEmployee, isirWsCuzkStatus aIsirStatus)
		{
			foreach (isirWsCuzkData aIsirD in aIsirData)
			{
				//os.cislo, pred,jmeno,prijmeni,rc | pocet, shoda | rc, jmeno,prijmeni | ulice,cp,misto,psc
				string row = "" + aEmployee.osCislo.ToString();
				row += "," + aEmployee.rc + "|" + aEmployee.jmeno + "|" + aEmployee.prijmeni;
				if (aEmployee.datumNarozeni != null)
				{
					row += "|" + aEmployee.datumNarozeni.Value.ToString("d.M.yyyy");
				}
				row += "," + aIsirStatus.pocetVysledku.ToString() + "," + aIsirStatus.relevanceVysledku.ToString();

				row += "," + aIsirD.rc + "," + aIsirD.jmeno + "," + aIsirD.nazevOsoby;
				row += "," + aIsirD.ulice + "," + aIsirD.cisloPopisne + "," + aIsirD.mesto + "," + aIsirD.psc;

				StreamWriter aWriter = new StreamWriter(@"d:\ISIR_data.csv", true, Encoding.UTF8);
				aWriter.WriteLine(row);
				aWriter.Close(); 
			}
		}

		/// <summary>
		/// Ulozeni neshod
		/// </summary>
		/// <param name="aData"></param>
		/// <param name="aRC"></param>
		private void _SaveFoundEmployee(DataTable aData, string aRC)
		{
			// Replaces the stored insr_osoba rows for aRC with the new result, except that a
			// failure placeholder never overwrites real earlier matches.
			InsrDataTable InsrData = new InsrDataTable();
			DataTable tabInsrOsobaBefore = InsrData.GetData_InsrOsoba(" AND rc = '" + _EscapeText(aRC) + "'");

			DataView view = new DataView(aData);
			// Keeps only the five stored columns and removes duplicate rows that differ only in
			// the unused os_cislo and operace columns.
			DataTable distinctValues = view.ToTable(true, new[] { "rc", "spis_znacka", "datum_zmeny", "stav_konkurzu", "relevance_vysl" });

			// With no matches, the only change made is deleting a stored failure placeholder,
			// since saving the empty table inserts nothing. Otherwise the stored rows stay as they
			// are.
			if (distinctValues.Rows.Count == 0)
			{
				//uloží
				if (tabInsrOsobaBefore.Rows.Count > 0 && (string)tabInsrOsobaBefore.Rows[0]["relevance_vysl"] == "Zaměstnance se nepodařilo ověřit!!!")
				{
					SqlPrikaz.ExecuteNonQuery(@"DELETE FROM insr_osoba WHERE rc = '" + _EscapeText(aRC) + "'", false, null);
					this._SaveDataToDB(distinctValues);
				}
				return;
			}

			string R = (string)distinctValues.Rows[0]["relevance_vysl"];
			// Only the first row is checked; _CheckOutPerson adds the failure row to a table that
			// holds no matches.
			if (R == "Zaměstnance se nepodařilo ověřit!!!")
			{
				// The placeholder replaces stored rows only when they are themselves a
				// placeholder. It is inserted directly when nothing was stored before.
				if (tabInsrOsobaBefore.Rows.Count > 0) //pouze známé chyby (např. konkursy - chyba asi dočasná)
				{
					if ((string)tabInsrOsobaBefore.Rows[0]["relevance_vysl"] == R)
					{
						SqlPrikaz.ExecuteNonQuery(@"DELETE FROM insr_osoba WHERE rc = '" + _EscapeText(aRC) + "'", false, null);
						this._SaveDataToDB(distinctValues);
					}
				}
				else //při selhání barierového dotazu
				{
					this._SaveDataToDB(distinctValues);
				}
			}
			else //nalezena neshoda
			{
				//datum změny
				this._UpdateDateOfChange(distinctValues, " AND rc = '" + _EscapeText(aRC) + @"'");

				// Dates are carried over before the delete, because _UpdateDateOfChange reads the
				// old rows from the database.
				SqlPrikaz.ExecuteNonQuery(@"DELETE FROM insr_osoba WHERE rc = '" + _EscapeText(aRC) + "'", false, null);
				this._SaveDataToDB(distinctValues);
			}

		}


		/// <summary>
		/// Provede parametrem prenosu hledání a ověření zaměstnanců v ISIR
		/// </summary>
		/// <param name="aPodminka">Caratační podmínka (připojti před WHERE)</param>
		private void _ProcessISIR(string aPodminka)
		{
			this._CheckOutEmployees(aPodminka);
		}

		/// <summary>
		/// Ulozeni do DB
		/// </summary>
		/// <param name="aData"></param>
		private void _SaveDataToDB(DataTable aData)
		{
			// This Start/Stop pair writes the row count to the audit log.
			this._TimeMonitor.Start("Počet nalezených dlužníků: " + aData.Rows.Count);
			this._TimeMonitor.Stop();

			string strins = "";

			foreach (DataRow aRow in aData.Rows)
			{
				// A DBNull rc is written as an unquoted SQL NULL; other values go through
				// SqlPrikaz.StringToDbString.
				string rc = aRow["rc"] == DBNull.Value ? "NULL" : SqlPrikaz.StringToDbString(aRow["rc"].ToString());
				string spis_znacka = aRow["spis_znacka"].ToString();
				string stav_konkurzu = aRow["stav_konkurzu"].ToString();
				// Rows without a carried-over date are stored with today's date.
				string datum_zmeny = aRow["datum_zmeny"] == DBNull.Value ? SqlPrikaz.DateTimeToString(DateTime.Now.Date) : SqlPrikaz.DateTimeToString((DateTime)aRow["datum_zmeny"]);
				string relevance_vysl = aRow["relevance_vysl"].ToString();

				strins = @"INSERT INTO insr_osoba(rc, spis_znacka, datum_zmeny, stav_konkurzu, relevance_vysl)";
				strins += @" VALUES (" + rc + ",'" + _EscapeText(spis_znacka) + "'," + datum_zmeny + ",'" + _EscapeText(stav_konkurzu) + "','" + _EscapeText(relevance_vysl) + "')";
				SqlPrikaz.ExecuteNonQuery(strins, false, null);
			}
		}

		/// <summary>
		/// Zmeni na mala pismena
		/// </summary>
		/// <param name="aStr"></param>
		/// <returns></returns>
		private string _ToLower(string aStr)
		{
			// Null becomes "", so comparisons in _MatchWithEmployee treat a missing value and an
			// empty one as equal.
			return aStr != null ? aStr.ToLower() : "";
		}

		/// <summary>
		/// Zdvojí apostrofy pro vložení do textového literálu
		/// </summary>
		/// <param name="aStr"></param>
		/// <returns></returns>
		private string _EscapeText(string aStr)
		{
			// Doubling each apostrophe keeps the value inside its quoted literal; null is returned
			// unchanged.
			return aStr != null ? aStr.Replace("'", "''") : aStr;
		}
		
		private void _LogElapsedTime()
		{
			// Runs on every _TimeMonitor.Stop and writes the message given to the preceding Start.
			InsrAudit audit = new InsrAudit(this.ConfigFile, this.LogPath);
			audit.WriteAuditTimeProcess(_TimeMonitor, _TimeMonitor.Message);
		}

		private string _GetLastProcessNumber(string aRC)
		{
			// Keeps the first six characters and pads the rest with zeros, e.g. "1234567890"
			// becomes "1234560000". A resume from this value re-checks everyone sharing the first
			// six digits. Strings shorter than six characters give "".
			string number = "";
			if (aRC.Length >= 6)
			{
				number = aRC.Substring(0, 6) + new string('0', aRC.Length - 6);
			}
			return number;
		}

		private TimeSpan _GetProcessTime(DateTime aStartTime, DateTime aStopTime)
		{
			return aStopTime - aStartTime;
		}

		private string _GetEndProcessText(FinalState aState, DateTime aStartTime, DateTime aEndTime)
		{
			string text = "";

			if (aState == FinalState.success)
			{
				text = "END. OK!";
			}
			else if (aState == FinalState.error)
			{
				text = "END. ERR!";
			}

			// The duration is shown as a time of day built from the elapsed ticks, e.g. 3725
			// seconds become "01:02:05".
			text = text + " Doba zpracování: " + (new DateTime(_GetProcessTime(this.StartTime, aEndTime).Ticks)).ToString("HH:mm:ss") 
				+ ". Počet ověřených osob: " + this.CountProcessEmployees + ".";

			return text;
		}

		private string _GetStartProcessText(string aPodminka)
		{
			InsrDB InsrDBData = new InsrDB(this.ConfigFile, this.LogPath);

			string text = "START.";

			if (!string.IsNullOrEmpty(aPodminka))
			{
				text += " Podminka: " + aPodminka + ".";
			}
			return text;
		}

		#endregion Private Functions

		#region Public Functions

		/// <summary>
		/// Spuštění pro získání dat z ISIR
		/// </summary>
		public Response GetData()
		{
			// Errors are reported in the returned Response rather than thrown.
			Response resp = new Response();

			//osetreni nefunkcniho logovani
			string log_path;
			// If the log path cannot be resolved, the method returns at once with the exception,
			// before any audit entry or parameter update.
			try
			{
				log_path = this.LogPath;
			}
			catch (Exception ex)
			{
				resp.Exception = ex;
				return resp;
			}

			InsrDB InsrDBData = new InsrDB(this.ConfigFile, log_path);
			InsrAudit audit = new InsrAudit(this.ConfigFile, log_path);

			try
			{
				WSAppConfigSetting AppSetting = new WSAppConfigSetting(this.ConfigFile);
				string podminka = "";
				// When ISIR_ContinueAfterException is true, the run resumes from the prefix stored
				// as parameter 3 by a previous failed run; otherwise all employees are checked.
				if (Convert.ToBoolean(AppSetting.AppSettings["ISIR_ContinueAfterException"]?.Value ?? "false"))
				{
					// Nacteni parametru ISIR - podle tabulky insr_param - sloupec nastaven - id_parm = 3 je rodne cislo.
					string lastProcessNumber = InsrDBData.GetParamInsr(3);
					podminka = " AND rodne_cislo >= '" + _EscapeText(lastProcessNumber) + "'";
				}
							
				audit.WriteAuditMessage(this._GetStartProcessText(podminka));
				this.StartTime = DateTime.Now;

				this._ProcessISIR(podminka);

				string Text = this._GetEndProcessText(FinalState.success, this.StartTime, DateTime.Now);
				audit.WriteAuditMessage(Text);
				resp.Message = Text;
			}
			catch (DirectoryNotFoundException fileEx)
			{
				resp.Exception = fileEx;

				// A missing directory is not written to the audit log, but the failure flag and
				// the resume prefix are still stored.
				InsrDBData.UpdateParamsInsr(0, -10);
				InsrDBData.UpdateParamsInsr(3, LastProcessNumber);
			}
			catch (Exception ex)
			{
				resp.Exception = ex;

				string errorMessage = ex.Message + " " + ex.StackTrace;
				if (ex.InnerException != null)
				{
					errorMessage += " [InnerException]: " + ex.InnerException.Message;
				}
				audit.WriteAuditException(errorMessage);
				string Text = this._GetEndProcessText(FinalState.error, this.StartTime, DateTime.Now);
				resp.Message = Text;
				audit.WriteAuditMessage(Text);

				// Marks the run as failed with -10 and stores the prefix of the employee being
				// processed, so the next resumed run starts there.
				InsrDBData.UpdateParamsInsr(0, -10);
				InsrDBData.UpdateParamsInsr(3, LastProcessNumber);
			}



			return resp;
		}

		#endregion Public Functions

	}

	#endregion

}
