/*
 * Handles absence requests in a workflow: it stores them in workfl_hl, workfl_body and
 * workfl_hodnoty, reads them back for display, validates them and, once approved, writes them into
 * attendance or absence tables. The body row keeps the attendance code in titul, the total
 * duration in minutes in doba, and the start and end as an "od,do" minute string in cislo_platby,
 * and edits add a new body version while archiving the rest, so readers filter on archiv.
 * GetIntervalyDoby expands a request into per-day IntervalDoba entries that ZmenaStavuRouter sums
 * into workfl_absence rows, while _zapisProOsCislo picks its write path from the DovolSchvaleno
 * parameter. GetValidaceMessage runs its checks in a fixed order and returns the first error text.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using AlriDor.Data;
using Itenso.TimePeriod;
using AlriDor.Funkce;
using AlriDor.ZakSpec;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.Ciselniky;
using AlriDor.Personal;

namespace AlriDor.Pozadavky {
	[Author("XY", "19.2.2012")]
	[DataObject]
	public class Pozadavekabsence: PozadavekZpracovaniAbstract {
		/// <summary>
		/// Workflow state helper, created by Retrieve for the request it loads and used there to
		/// turn the stored state and phase into display text.
		/// </summary>
		WorkflowStavy _stav;

		public Pozadavekabsence() {
		}

		/// <summary>
		/// property Expirovatelny je definovana u jednotlivych pozadavku; pokud vraci true, pak je pozadavek expirovatelny, pokud false pak je neexpirovatelny.<br></br>		
		/// </summary>
		public override bool Expirovatelny {
			// Unconditional: every absence request can expire.
			get { return true; }
		}

		public override bool ExpiraceKAktualnimuDatu {
			// Expiration is tied to the current date only when Zakaznik.IsCurrent matches this one
			// customer identifier; for every other installation it is false.
			get { return Zakaznik.IsCurrent("ELTAVEL_GROUP"); }
		}

		public Pozadavekabsence(int id_poz) : base(id_poz) { }

		/// <summary>
		/// Returns null only when both parts are null; otherwise a missing part counts as zero.
		/// Examples: (1, null) gives 60, (null, 30) gives 30, (2, 15) gives 135. Insert and Update
		/// use it to turn form fields into the minute values stored in doba and in the "od,do"
		/// string.
		/// </summary>
		public static int? MinFromHodMin(int? hod, int? min) {
			int? ret = null;
			if (hod.HasValue || min.HasValue) {
				if (hod.HasValue) {
					ret = hod*60;
				}
				if (min.HasValue) {
					if (!ret.HasValue) {
						ret = 0;
					}
					ret = ret +min;
				}
			}
			return ret;
		}

		/// <summary>
		/// Rozdělí dodaný čas (v minutách) na hodiny a minuty
		/// </summary>
		/// <param name="min_celk"></param>
		/// <param name="hod"></param>
		/// <param name="min"></param>
		public static void HodMinFromCelkMin(int min_celk, out int hod, out int min) {
			// min_celk/60 is already integer division, so the truncation keeps the same whole
			// hours: 135 gives hod 2 and min 15. A negative total truncates toward zero, so -90
			// gives hod -1 and min -30.
			hod = (int)(Decimal.Truncate(min_celk/60));
			min = min_celk - (hod*60);
		}

		/// <summary>
		/// Z uloženého řetězce "od,do" (v minutách) načte hodiny a minuty od a do
		/// </summary>
		/// <param name="retez"></param>
		/// <param name="hod_od"></param>
		/// <param name="min_od"></param>
		/// <param name="hod_do"></param>
		/// <param name="min_do"></param>
		public static void GetHodMin(string retez, out int? hod_od, out int? min_od, out int? hod_do, out int? min_do) {
			// All four outputs start as null, so a null, empty or unparsable string leaves every
			// part unset instead of throwing.
			hod_od = null;
			min_od = null;
			hod_do = null;
			min_do = null;
			if (string.IsNullOrEmpty(retez)) {
				return;
			}
			retez = retez.Trim();
			if (retez.IndexOf(",") > 0) {
				string[] pp = retez.Split(',');
				// Only a string that splits into exactly two parts is parsed; each side is
				// converted with Convert.ToInt32 and split into hours and minutes independently.
				if (pp.Length == 2) {
					if (!string.IsNullOrEmpty(pp[0])) {
						int hod;
						int min;
						AlriDor.Funkce.Cas_na_min.GetCas(Convert.ToInt32(pp[0]), out hod, out min);
						// A zero hour or minute part is left as null, not 0, so 600 minutes yields
						// hod_od 10 and min_od null; callers must treat null as zero when adding
						// the parts back together.
						if (hod != 0) {
							hod_od = hod;
						}
						if (min != 0) {
							min_od = min;
						}
					}
					if (!string.IsNullOrEmpty(pp[1])) {
						int hod;
						int min;
						AlriDor.Funkce.Cas_na_min.GetCas(Convert.ToInt32(pp[1]), out hod, out min);
						if (hod != 0) {
							hod_do = hod;
						}
						if (min != 0) {
							min_do = min;
						}
					}
				}
			}
		}

		/// <summary>
		/// Expands a stored request into one IntervalDoba per requested date. It reads the active
		/// body row for the code, total duration and "od,do" string, then handles each date by
		/// priority: whole-day code, half-day code, total duration, and finally an od-do range
		/// clipped to the shift. kod is returned through the ref parameter so callers learn the
		/// code without a second query. ad_datod and ad_datdo narrow the dates only when both are
		/// given.
		/// </summary>
		public static void GetIntervalyDoby(decimal os_cislo, short cislo_pom, int id_poz, DateTime? ad_datod, DateTime? ad_datdo, out List<IntervalDoba> interval, ref int kod) {
			interval = new List<IntervalDoba>();
			// The date list includes the od-do range when no explicit day selection was saved, so
			// a plain range request still yields one entry per calendar day.
			List<DateTime> datumy = GetDatumy(id_poz, true);
			ParametryDochazky pardoch = new ParametryDochazky();
			string sqlstr = "select  cislo_platby, doba, titul  from workfl_body " +
				" where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_body.id_poz=@id_poz";
			ParametryPrikazu parameters = new ParametryPrikazu();
			parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
			string cas = string.Empty;
			int hod = 0;
			int min = 0;
			int? hod_od = null;
			int? min_od = null;
			int? hod_do = null;
			int? min_do = null;
			kod = 0;
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlstr, ref parameters)) {
				if (reader.Read()) {
					// Column 2 is titul, the attendance code; columns 0 and 1 are the minute
					// string and total duration, matching the select order.
					kod = Convert.ToInt32(GetNullOrData.GetString(reader, 2, "").SafeTrim());
					cas = GetNullOrData.GetString(reader, 0, "").SafeTrim();
					// Insert writes "," when neither start nor end was given, so that value means
					// no interval and is cleared before parsing.
					if (cas == ",") {
						cas = "";
					}
					short? doba = GetNullOrData.GetInt16(reader, 1);
					// A stored total duration takes priority; the "od,do" string is only parsed
					// when doba is null, so a request never carries both sets of values here.
					if (doba.HasValue) {//Je vyplněna celková doba
						Cas_na_min.GetCas(doba.Value, out hod, out min);
					} else if (!string.IsNullOrEmpty(cas)) {
						GetHodMin(cas, out hod_od, out min_od, out hod_do, out min_do);                    
					}
				}
			}
			// Covers both a body row without a code and a request with no active body row, since
			// kod was reset to 0 before the read.
			if (kod == 0) {
				throw new Exception(string.Format("V požadavku id={0} chybí číslo docházkového kódu", id_poz));
			}
			DchKod dchKod = new DchKod(kod);
			// Shift lengths for all dates are loaded once and then looked up per day with
			// Get(datum), instead of querying the calendar for each date.
			PracdnySvatky prdny = new PracdnySvatky(os_cislo, cislo_pom, datumy, true);
			foreach (DateTime datum in datumy) {
				// Dates outside the optional bounds are skipped with inclusive comparisons on the
				// date part; ZmenaStavuRouter passes null for both, so it keeps all dates.
				if (ad_datod.HasValue && ad_datdo.HasValue) {
					if (!(datum.Date >= ad_datod.Value.Date)) {
						continue;
					}
					if (!(datum.Date <= ad_datdo.Value.Date)) {
						continue;
					}
				}
				//pd = delky smen v konkretni den
				StrDelkySmen pd = prdny.Get(datum);
				// celodenni kod
				if (dchKod.Zpusob == "c" && !ParametryDochazky.DochazkaD4) {
					// A day without a shift length is not a whole-day absence here; it falls
					// through to the total-duration and od-do branches below.
					if (pd.Delka.HasValue) {
						IntervalDoba intervalDoba = new IntervalDoba(datum, datum, dchKod);
						intervalDoba.Interval.Start = datum;
						intervalDoba.Interval.End = datum;
						// A whole-day entry is a zero-length range at midnight whose Doba equals
						// the shift length: a shift of 7.5 hours gives a Doba of 7 h 30 min.
						intervalDoba.Doba = TimeSpan.FromHours((double)pd.Delka.Value);
						interval.Add(intervalDoba);
						continue;
					}
				}
				// puldenni kod
				if (dchKod.Zpusob == "p" && !ParametryDochazky.DochazkaD4) {
					if (pd.Delka.HasValue) {
						IntervalDoba intervalDoba = new IntervalDoba(datum, datum, dchKod);
						// Missing parts count as zero, so od 480 and do 720 give 08:00 to 12:00 on
						// that date, and a request without times gives a zero-length range at
						// midnight.
						DateTime startCas = datum.AddHours(hod_od.GetValueOrDefault()).AddMinutes(min_od.GetValueOrDefault());
						DateTime endCas = datum.AddHours(hod_do.GetValueOrDefault()).AddMinutes(min_do.GetValueOrDefault());
						// A reversed range is collapsed to zero length, which then takes the
						// half-shift fallback below instead of spanning midnight.
						if (endCas < startCas) {
							endCas = startCas;
						}
						intervalDoba.Interval = new TimeRange(startCas, endCas);
						if (intervalDoba.Interval.Duration.TotalMinutes == 0) {//je zadano kodem, vychazime z delky smeny
							// For a zero-length range Doba is half the shift length, e.g. 4 hours
							// for an 8-hour shift; with an explicit range Doba stays unset and the
							// range itself carries the time.
							intervalDoba.Doba = TimeSpan.FromHours((double)pd.Delka.Value / 2d);
						}
						interval.Add(intervalDoba);
						continue;
					}
				}
				// je zadáno celkovým časem
				if (hod > 0 || min > 0) {
					IntervalDoba intervalDoba = new IntervalDoba(datum, datum, dchKod);
					intervalDoba.Interval.Start = datum;
					intervalDoba.Interval.End = datum;
					// Total duration is applied to every date as hours and minutes, e.g. doba 90
					// becomes 1 h 30 min, regardless of shift length.
					intervalDoba.Doba = new TimeSpan(hod, min, 0);
					interval.Add(intervalDoba);
					continue;
				}
				// jinak se pocita od-do oriznute pracovni dobou smeny
				// pokud není zadan cas od-do, den se preskoci
				if (!(hod_od > 0) && !(min_od > 0) && !(hod_do > 0) && !(min_do > 0)) {
					continue;
				}
				IntervalDoba doba_od_do = new IntervalDoba();
				doba_od_do.Interval.Start = datum;
				if (hod_od.HasValue) {
					doba_od_do.Interval.Start = doba_od_do.Interval.Start.AddHours(hod_od.Value);
				}
				if (min_od.HasValue) {
					doba_od_do.Interval.Start = doba_od_do.Interval.Start.AddMinutes(min_od.Value);
				}
				DateTime endtime = datum;
				if (hod_do.HasValue) {
					endtime = endtime.AddHours(hod_do.Value);
				}
				if (min_do.HasValue) {
					endtime = endtime.AddMinutes(min_do.Value);
				}
				// An end before the start is read as crossing midnight: od 22:00 and do 06:00 give
				// an end at 06:00 on the next day.
				if (endtime < doba_od_do.Interval.Start) {
					endtime = endtime.AddDays(1);
				}
				doba_od_do.Interval.End = endtime;
				doba_od_do.KodVlastnosti = dchKod;
				// orezani od-do pracovni dobou smeny, pokud je smena definovana
				TimeRange pracDoba = PracdnySvatky.GetTimRangeSmeny(pd);
				// Clipping uses the shift's working range only when one exists; when the
				// intersection is null the unclipped od-do range is kept as is.
				if (pracDoba != null) {
					TimeRange timeDuration = (TimeRange)pracDoba.GetIntersection(new TimeRange(doba_od_do.Interval.Start, doba_od_do.Interval.End));
					if (timeDuration != null) {
						doba_od_do.Interval.Start = timeDuration.Start;
						doba_od_do.Interval.End = timeDuration.End;
					}
				}
				interval.Add(doba_od_do);
			}
		}

		/// <summary>
		/// Na zakladnich parametrech získá interval dob <br></br>		
		/// </summary>
		/// <param name="adc_os_cislo"></param>
		/// <param name="kod"></param>
		/// <param name="ad_od"></param>
		/// <param name="ad_do"></param>
		/// <param name="doba"></param>
		/// <returns></returns>
		public static List<IntervalDoba> GetIntervalyDoby(decimal adc_os_cislo, short cislo_pom, int kod, DateTime ad_od, DateTime ad_do, TimeSpan? doba) {
			TimeSpan cas_od = ad_od.TimeOfDay;
			TimeSpan cas_doo = ad_do.TimeOfDay;
			ParametryDochazky ppardoch = new ParametryDochazky();
			DchKod dchKod = new DchKod(kod);
			List<IntervalDoba> result = new List<IntervalDoba>();
			PracdnySvatky prdny = new PracdnySvatky(adc_os_cislo, cislo_pom, ad_od.Date, ad_do.Date, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
			foreach (StrDelkySmen smena in prdny.Get().Ddny) {
				// smena musi byt delky > 0, jinak je den volny
				if (smena.Delka > 0m) {
					TimeRange pracdoba = PracdnySvatky.GetTimRangeSmeny(smena);
					// A zero TimeSpan is treated like null, which sends the day to the time-range
					// branches below.
					if (doba.HasValue && doba != default(TimeSpan)) {
						if (doba.Value == TimeSpan.FromMinutes(-1d)) {
							// celodenní kód - doba celé směny
							result.Add(new IntervalDoba(new DateTime?(smena.Datum), new DateTime?(smena.Datum), new TimeSpan?(TimeSpan.FromHours((double)smena.Delka.Value)), dchKod));
							continue;
						} else if (doba.Value == TimeSpan.FromMinutes(-2)) {
							// First half starts at the shift start given in minutes from midnight:
							// Zacatek 360 and Delka 8 give 06:00 to 10:00 with a Doba of 4 hours.
							// Without Zacatek the range starts at midnight.
							DateTime start = smena.Datum;
							DateTime ende = smena.Datum;
							if (smena.Zacatek.HasValue) {
								start = start.AddMinutes(smena.Zacatek.Value);
							}
							ende = start;
							if (smena.Delka != 0) {
								ende = ende.AddHours((double)smena.Delka.Value / 2d);
							}
							IntervalDoba d_na_start = new IntervalDoba(start, ende, TimeSpan.FromHours((double)smena.Delka.Value / 2d), dchKod);
							result.Add(d_na_start);
							continue;
						} else if (doba.Value == TimeSpan.FromMinutes(-3)) {
							// Second half starts half a shift after the shift start: Zacatek 360
							// and Delka 8 give 10:00 to 14:00. Unlike the first half, Doba is left
							// null, so the range itself carries the duration.
							DateTime start = smena.Datum;
							DateTime ende = smena.Datum;
							if (smena.Zacatek.HasValue) {
								DateTime p_zacatek = start.AddMinutes((double)smena.Zacatek.Value);
								start = p_zacatek.AddHours((double)smena.Delka.Value / 2d);
							}
							ende = start;
							if (smena.Delka != 0) {
								ende = ende.AddHours((double)smena.Delka.Value / 2d);
							}
							IntervalDoba d_na_konec = new IntervalDoba(start, ende, null, dchKod);
							result.Add(d_na_konec);
							continue;
						} else {
							// Any other positive or negative duration is attached to the date as
							// given, without comparing it with the shift length.
							result.Add(new IntervalDoba(new DateTime?(smena.Datum), new DateTime?(smena.Datum), new TimeSpan?(doba.Value), dchKod));
							continue;
						}
					}
					// Without a shift working range the full ad_od to ad_do datetimes are cut to
					// this calendar day, so a multi-day range contributes only the part lying
					// within each day.
					if (pracdoba == null) {
						DateTime den = smena.Datum;
						ITimePeriod pracdoba_od_do = new TimeRange(den.Date, den.AddDays(1)).GetIntersection(new TimeRange(ad_od, ad_do));
						if (pracdoba_od_do != null) {
							result.Add(new IntervalDoba(pracdoba_od_do.Start, pracdoba_od_do.End, dchKod));
						}
						continue;
					}
					// Only the time-of-day parts of ad_od and ad_do are applied to each shift
					// date: 09:00 to 11:00 with a 06:00 to 14:00 shift stays 09:00 to 11:00, while
					// 05:00 to 07:00 becomes 06:00 to 07:00. A null intersection adds nothing for
					// that day.
					ITimePeriod d_od_do_in_den = pracdoba.GetIntersection(new TimeRange(smena.Datum.Add(cas_od), smena.Datum.Add(cas_doo)));// interval od-do, rezany pracovni dobou
					if (d_od_do_in_den != null) {
						result.Add(new IntervalDoba(new DateTime?(d_od_do_in_den.Start), new DateTime?(d_od_do_in_den.End), null, dchKod));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Loads one request into a single-row DataTable for display and editing, and sets IdPoz
		/// and _stav as a side effect. If the joined query finds no row, the table is returned with
		/// its columns but no rows, which callers that read Rows[0] must not receive.
		/// </summary>
		public DataTable Retrieve(int id_pozadavku) {
			IdPoz = id_pozadavku;
			_stav = new WorkflowStavy(id_pozadavku, false);
			DataTable atableout = new DataTable();
			atableout.Columns.Add("id_poz", typeof(int));
			atableout.Columns.Add("os_cislo", typeof(decimal));
			atableout.Columns.Add("cislo_pom", typeof(Int16));
			atableout.Columns.Add("pomer_text", typeof(string));
			atableout.Columns.Add("typ", typeof(string));
			atableout.Columns.Add("agenda", typeof(string));
			atableout.Columns.Add("verze", typeof(string));
			atableout.Columns.Add("check_vyber_dnu", typeof(bool));
			atableout.Columns.Add("datumy", typeof(string));
			atableout.Columns.Add("datum_od", typeof(DateTime));
			atableout.Columns.Add("datum_do", typeof(DateTime));
			atableout.Columns.Add("kod", typeof(int));
			atableout.Columns.Add("pul_den", typeof(string));
			atableout.Columns.Add("hod_od", typeof(int));
			atableout.Columns.Add("min_od", typeof(int));
			atableout.Columns.Add("suma_min_od", typeof(int));
			atableout.Columns.Add("hod_do", typeof(int));
			atableout.Columns.Add("min_do", typeof(int));
			atableout.Columns.Add("suma_min_do", typeof(int));
			atableout.Columns.Add("hod_doba", typeof(int));
			atableout.Columns.Add("min_doba", typeof(int));
			atableout.Columns.Add("suma_min_doba", typeof(Int32));
			atableout.Columns.Add("poznamka", typeof(string));
			atableout.Columns.Add("datum", typeof(DateTime));
			atableout.Columns.Add("vyridit_do", typeof(DateTime));
			atableout.Columns.Add("faze", typeof(Int32));
			atableout.Columns.Add("stav", typeof(string));
			atableout.Columns.Add("vyriz_uzivatel", typeof(string));
			atableout.Columns.Add("vyriz_datum", typeof(DateTime));
			// sloupce pro storno požadavku
			atableout.Columns.Add("storno", typeof(string));
			atableout.Columns.Add("stornovatelny", typeof(bool));
			atableout.Columns.Add("storno_url", typeof(string));

			// The join keeps only active body and process rows and excludes process rows in state
			// 'diskuse'; only the first returned row is read.
			string sqlstr = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, datum_od, datum_do, " +
				" cislo_platby,  workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal," +
				"vyridit_do, faze, doba, titul, workfl_hl.cislo_pom, " +
				"workfl_hl.storno, workfl_proc.sys_stav, workfl_body.pul_den " +
				" from workfl_hl, workfl_body, workfl_proc " +
				" where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
				" and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse' " +
				" and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=@id_poz";
			AlriDor.Data.ParametryPrikazu parameters = new AlriDor.Data.ParametryPrikazu();
			parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_pozadavku));
			IDataReader reader = null;
			try {
				reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sqlstr, ref parameters);
				if (reader.Read()) {
					// Reader ordinals follow the select list: 0 id_poz, 1 os_cislo, 2 typ, 3
					// agenda, 4 verze, 5 and 6 dates, 7 cislo_platby, 8 body datum, 9 duvod, 10
					// stav, 11 process datum, 12 zapsal, 13 vyridit_do, 14 faze, 15 doba, 16
					// titul, 17 cislo_pom, 18 storno, 19 sys_stav, 20 pul_den.
					decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, 1, 0m);
					DataRow arow = atableout.Rows.Add();
					arow["id_poz"] = AlriDor.Data.GetNullOrData.GetDbInt32(reader, 0);
					arow["os_cislo"] = os_cislo;
					arow["typ"] = AlriDor.Data.GetNullOrData.GetDbString(reader, 2);
					arow["agenda"] = AlriDor.Data.GetNullOrData.GetDbString(reader, 3, true);
					arow["verze"] = AlriDor.Data.GetNullOrData.GetDbInt32(reader, 4);
					DateTime aDatum_od = (System.DateTime)AlriDor.Data.GetNullOrData.GetDateTime(reader, 5);
					arow["datum_od"] = aDatum_od;
					arow["datum_do"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 6);
					workfl_hodnoty.GetString(id_pozadavku, "check_vyber_dnu");
					arow["check_vyber_dnu"] = Check_vyber_dnu(id_pozadavku);
					string cas = AlriDor.Data.GetNullOrData.GetString(reader, 7);
					if (!string.IsNullOrEmpty(cas)) {
						int? suma_min_od = null;
						int? suma_min_do = null;
						int? hod_od;
						int? min_od;
						int? hod_do;
						int? min_do;
						// The suma columns rebuild total minutes from the split parts, so
						// "495,750" is shown as 8:15 to 12:30 with suma_min_od 495 and suma_min_do
						// 750; a part left null by GetHodMin leaves its column as DBNull.
						GetHodMin(cas, out hod_od, out min_od, out hod_do, out min_do);
						if (hod_od.HasValue) {
							arow["hod_od"] = hod_od;
							suma_min_od = hod_od * 60;
						}
						if (min_od.HasValue) {
							arow["min_od"] = min_od;
							if (!suma_min_od.HasValue) {
								suma_min_od = min_od;
							} else {
								suma_min_od = suma_min_od + min_od;
							}
						}
						if (hod_do.HasValue) {
							arow["hod_do"] = hod_do;
							suma_min_do = hod_do * 60;
						}
						if (min_do.HasValue) {
							arow["min_do"] = min_do;
							if (!suma_min_do.HasValue) {
								suma_min_do = min_do;
							} else {
								suma_min_do = suma_min_do + min_do;
							}
						}
						if (suma_min_od.HasValue) {
							arow["suma_min_od"] = suma_min_od;
						}
						if (suma_min_do.HasValue) {
							arow["suma_min_do"] = suma_min_do;
						}
					}
					arow["datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 8);
					string poznamka = AlriDor.Data.GetNullOrData.GetString(reader, 9, "").Trim();
					arow["poznamka"] = poznamka;
					int faze = AlriDor.Data.GetNullOrData.GetInt32(reader, 14, 0);
					// Faze is read before stav because the state text depends on both.
					arow["stav"] = _stav.GetStavText(AlriDor.Data.GetNullOrData.GetString(reader, 10), faze);
					arow["vyridit_do"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 13);
					arow["vyriz_datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 11);
					// zapsal is required here: calling .Value on a null result throws.
					arow["vyriz_uzivatel"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno(AlriDor.Data.GetNullOrData.GetDecimal(reader, 12).Value);
					arow["faze"] = faze;
					// Column 15 holds the total duration in minutes; it is shown split into hours
					// and minutes, and suma_min_doba keeps the raw minute value that Validate
					// later reads.
					int? doba = AlriDor.Data.GetNullOrData.GetInt32(reader, 15);
					if (doba.HasValue) {
						int hod;
						int min;
						AlriDor.Funkce.Cas_na_min.GetCas(Convert.ToInt32(doba), out hod, out min);
						arow["hod_doba"] = hod;
						arow["min_doba"] = min;
						arow["suma_min_doba"] = doba.Value;
					}
					string kod = AlriDor.Data.GetNullOrData.GetString(reader, 16, true);
					if (!string.IsNullOrEmpty(kod)) {
						arow["kod"] = Convert.ToInt32(kod);
					}
					// A missing relation number is stored as -1 rather than DBNull.
					Int16 cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, 17, -1);
					arow["cislo_pom"] = cislo_pom;
					arow["datumy"] = workfl_hodnoty.GetString(id_pozadavku, "datumy");
					Int16 storno = AlriDor.Data.GetNullOrData.GetInt16(reader, 18, 0);

					arow["storno"] = storno == 1 ? StornoText(true) : "";
					arow["stornovatelny"] = false;
					// A request can be cancelled from this row only if the class allows
					// cancellation, no cancellation exists yet (storno 0), sys_stav is "o" and the
					// request belongs to the current or represented user.
					if (Stornovatelny && storno == 0) {
						string typ = AlriDor.Data.GetNullOrData.GetString(reader, 19, "").SafeTrim();
						arow["stornovatelny"] = (typ == "o" && os_cislo == Globals.OsCisloAktUserNeboZastupovany);
						arow["storno_url"] = StornoURL;
					}
					// The employment relation text is resolved for the first day of datum_od's
					// month.
					arow["pomer_text"] = AlriDor.Funkce.Prac_pom.Get_druh_pom_j_text(os_cislo,
					cislo_pom, aDatum_od.PrvniDen()).SafeString();
					string puldenretsez = AlriDor.Data.GetNullOrData.GetString(reader, 20);
					if (!string.IsNullOrEmpty(puldenretsez)) {
						arow["pul_den"] = puldenretsez;
					}
				}
			} finally {
				// The reader is closed and disposed in finally so that an exception while filling
				// the row does not leave it open.
				if (reader != null) {
					if (!reader.IsClosed) {
						reader.Close();
					}
					reader.Dispose();
				}
			}
			return atableout;
		}

		/// <summary>
		/// Maps each request id to its explicitly selected dates, but only for requests whose
		/// check_vyber_dnu value is 'a'. An empty stored value gives an empty list. ToDictionary
		/// throws if the query returns two 'datumy' rows for one id.
		/// </summary>
		public static Dictionary<int, List<DateTime>> RetriveDatumy(List<int> id_poz) {
			string sqlstr = "SELECT wh.id_poz, wh.hodnota " +
				"FROM workfl_hodnoty wh " +
				"WHERE wh.id_poz IN (@id_poz) " +
					"AND wh.klic = 'datumy' " +
					"AND (SELECT COUNT(whs.id_poz)" +
							" FROM workfl_hodnoty whs" +
							" WHERE whs.id_poz = wh.id_poz" +
								" AND whs.klic = 'check_vyber_dnu'" +
								" AND whs.hodnota = 'a') > 0";
			ParametryPrikazu parameters = new ParametryPrikazu();
			parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
			return SqlPrikaz.ExecuteCommand(sqlstr, true, ref parameters).ToList(
				new { id_poz = 0, hodnota = "" }
				).ToDictionary(x => x.id_poz, x => string.IsNullOrEmpty(x.hodnota) ? new List<DateTime>() : x.hodnota.SplitToList<DateTime>(new char[] { ',' }));
		}

		public static bool Check_vyber_dnu(int id_pozadavku) {
			string vyber_dnu = workfl_hodnoty.GetString(id_pozadavku, "check_vyber_dnu");
			// Any value other than exactly "a", including null or "n", means no explicit day
			// selection.
			return !string.IsNullOrEmpty(vyber_dnu) && vyber_dnu == "a";
		}

		/// <summary>
		/// Parses a comma-separated date list with Convert.ToDateTime under the current culture;
		/// null or empty input gives an empty list, and any unparsable element throws a
		/// FormatException.
		/// </summary>
		public static List<DateTime> GetDatumy(string retez) {
			List<DateTime> result = new List<DateTime>();
			if (!string.IsNullOrEmpty(retez)) {
				result = Array.ConvertAll(retez.Split(','), o => Convert.ToDateTime(o)).ToList();
			}
			return result;
		}

		/// <summary>
		/// Returns the saved day selection; when none is stored and vcetne_rozsahu_oddo is true,
		/// expands the body's datum_od to datum_do into consecutive dates instead.
		/// </summary>
		public static List<DateTime> GetDatumy(int id_pozadavku, bool vcetne_rozsahu_oddo = false) {
			List<DateTime> result = new List<DateTime>();
			result = GetDatumy(workfl_hodnoty.GetString(id_pozadavku, "datumy"));
			if (vcetne_rozsahu_oddo && result.Count == 0) {
				DateTime datum_od = new DateTime();
				DateTime datum_do = new DateTime();
				string sqlstr = "select datum_od, datum_do FROM workfl_body " +
				" where id_poz=@id_poz" +
				" and (archiv IS NULL or archiv='') ";
				ParametryPrikazu parameters = new ParametryPrikazu();
				parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_pozadavku));
				using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlstr, ref parameters)) {
					if (reader.Read()) {
						datum_od = (System.DateTime)GetNullOrData.GetDateTime(reader, 0);
						// A missing end date falls back to the start, giving a single-day request;
						// if no body row is read, both stay at DateTime.MinValue and the loop
						// yields that one date.
						datum_do = GetNullOrData.GetDateTime(reader, 1, datum_od);
					}
				}
				// Inclusive range: datum_od on the 3rd and datum_do on the 5th give three dates.
				for (DateTime date = datum_od; date <= datum_do; date = date.AddDays(1)) {
					result.Add(date);
				}
			}
			return result;
		}

		#region typovane metody

		#region ds_absences

		/// <summary>
		/// Vloží nový požadavek o absenci do tabulek workfl_hl a workfl_body a zahájí procesní krok ve workfl_proc.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(DataObjectMethodType.Insert)]
		public static void Insert(ref int id_poz, short? cislo_pom, int kod, int? hod_doba,
			int? min_doba, int? hod_od, int? min_od,
			int? hod_do, int? min_do, bool check_vyber_dnu, DateTime? datum_od,
			DateTime? datum_do, string poznamka, DateTime? vyridit_do, decimal adresat,
			string datumy, string pulden, string novy_stav, string duvod) {
			// Takes the issuer from VydavatelProNovyPoz and passes everything else unchanged to
			// the overload with an explicit personal number.
			decimal os_cislo = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
			Insert(ref id_poz, os_cislo, cislo_pom, kod, hod_doba, min_doba, hod_od, min_od, hod_do, min_do,
				check_vyber_dnu, datum_od, datum_do, poznamka, vyridit_do, adresat, datumy, pulden, novy_stav, duvod);
		}

		/// <summary>
		/// Vloží nový požadavek o absenci v transakci.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Insert)]
		public static void Insert(ref int id_poz, decimal os_cislo, short? cislo_pom, int kod, int? hod_doba,
			int? min_doba, int? hod_od, int? min_od,
			int? hod_do, int? min_do, bool check_vyber_dnu, DateTime? datum_od,
			DateTime? datum_do, string poznamka, DateTime? vyridit_do, decimal adresat,
			string datumy, string pulden, string novy_stav, string duvod) {
			// The note is checked by InputChecker and cut to 999 characters before any database
			// work. All inserts, saved values and the first process step run in one transaction,
			// and any exception rolls it back and is rethrown to the caller.
			poznamka = Security.InputChecker.Text(poznamka, "poznamka");
			poznamka = poznamka.Left(999);
			using (SqlPrikaz.CreateConnectionWithTrans()) {
				try {
					// DateTime(0) is DateTime.MinValue, which the form sends for an empty date, so
					// it is converted to null before defaults are applied.
					if (datum_do == new DateTime(0)) {
						datum_do = null;
					}
					if (datum_od == new DateTime(0)) {
						datum_od = null;
					}
					if (vyridit_do == new DateTime(0)) {
						vyridit_do = null;
					}
					// End date and deadline default to the start date; datum_od itself must be
					// set, because datum_od.Value below throws inside the try and the insert rolls
					// back.
					if (!datum_do.HasValue) {
						datum_do = datum_od;
					}
					if (!vyridit_do.HasValue) {
						vyridit_do = datum_od;
					}
					// workfl_body.titul = kod absence; workfl_body.cislo_platby = cas absence od,do v minutach
					string novystav = "";
					int? o_zmenu = null;
					// Without a given relation number, the relation valid on datum_od is used; a
					// result of -1 means none was found and cislo_pom stays null.
					if (!cislo_pom.HasValue) {
						AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, datum_od.Value, out short cp);
						if (cp > -1) {
							cislo_pom = cp;
						}
					}
					// Creates the header row and returns the new request id, which every later
					// insert refers to; novystav receives the initial workflow state.
					id_poz = Workfl_hl_insert("absence", os_cislo, cislo_pom, "workfl_body", ref novystav, ref o_zmenu, null, null);
					string cas = "";
					int? cistez = null;
					// Builds the stored values: hod_doba 1 and min_doba 30 give doba 90; hod_od 8
					// and hod_do 12 give cas "480,720"; only an end gives ",720"; neither gives
					// ",", which readers treat as empty.
					cistez = MinFromHodMin(hod_doba, min_doba);
					int? cas_od = MinFromHodMin(hod_od, min_od);
					int? cas_do = MinFromHodMin(hod_do, min_do);
					if (cas_od.HasValue) {
						cas = (cas_od).ToString() + ",";
					} else {
						cas = ",";
					}
					if (cas_do.HasValue) {
						cas += (cas_do).ToString();
					}
					if (poznamka != null) {
						poznamka = poznamka.Left(999);
					}
					DateTime obdobi = datum_od.Value;
					// obdobi and obdobi_do are the first days of the start and end months, e.g.
					// 15.3. and 2.4. give 1.3. and 1.4.
					obdobi = new DateTime(datum_od.Value.Year, datum_od.Value.Month, 1);
					DateTime obdobi_do = obdobi;
					if (datum_do.HasValue) {
						obdobi_do = new DateTime(datum_do.Value.Year, datum_do.Value.Month, 1);
					}
					// A new request starts at version 1; Update later adds versions with
					// max(verze) + 1.
					string strsql = "insert into workfl_body (id, id_poz, verze, datum_od, datum_do," +
					"titul, pul_den,  cislo_platby, doba, duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal)" +
					" values({0},@id_poz,1,@datum_od, @datum_do, @kod, @pul_den, @casy, @doba, @poznamka, @vyridit_do," +
					"@obdobi,@obdobi_do, @dnes, @os_cislo)";
					ParametryPrikazu parameters = new ParametryPrikazu();
					parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
					parameters.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
					parameters.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
					parameters.Add(new VelmeZo("kod", DbType.Int32, kod));
					parameters.Add(new VelmeZo("pul_den", DbType.String, pulden));
					parameters.Add(new VelmeZo("casy", DbType.String, cas));
					parameters.Add(new VelmeZo("doba", DbType.String, cistez));
					parameters.Add(new VelmeZo("poznamka", DbType.String, poznamka));
					parameters.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
					parameters.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
					parameters.Add(new VelmeZo("obdobi_do", DbType.Date, obdobi_do));
					parameters.Add(new VelmeZo("dnes", DbType.Date, DateTime.Today.Date));
					parameters.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
					SqlPrikaz.InsertWithSerial(strsql, "workfl_body", "id", true, parameters);
					// check_vyber_dnu is always saved as "a" or "n", while datumy is only saved
					// when a selection was given, so GetDatumy falls back to the od-do range
					// otherwise.
					workfl_hodnoty.Save(id_poz, "check_vyber_dnu", (check_vyber_dnu ? "a" : "n"), true);
					if (!string.IsNullOrEmpty(datumy)) {
						workfl_hodnoty.Save(id_poz, "datumy", datumy, true);
					}
					// An explicit novy_stav from the caller overrides the initial state returned
					// by the header insert.
					string novyStav = novystav;
					if (!string.IsNullOrEmpty(novy_stav)) {
						novyStav = novy_stav;
					}
					// The process step runs inside the same transaction, so a failure there also
					// removes the header and body rows.
					WorkflowProces.KrokProcesu(id_poz, novyStav, adresat, duvod, "");
					SqlPrikaz.Commit();
				} catch {
					SqlPrikaz.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Overload for a request entered as a total duration; start and end times and the day list
		/// are passed as null.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(int id_poz, bool check_vyber_dnu, DateTime? datum_od, DateTime? datum_do,
			string duvod, DateTime? vyridit_do, int kod, int? hod_doba, int? min_doba, string pul_den) {
			Update(id_poz, check_vyber_dnu, datum_od, datum_do, duvod, vyridit_do, kod, hod_doba, min_doba,
				null, null, null, null, null, pul_den);
		}

		/// <summary>
		/// Overload for a request entered as a start-end interval; the total duration and the day
		/// list are passed as null.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(int id_poz, bool check_vyber_dnu, DateTime? datum_od, DateTime? datum_do,
			string duvod, DateTime? vyridit_do, int kod, int? hod_od, int? min_od,
			int? hod_do, int? min_do, string pul_den) {
			Update(id_poz, check_vyber_dnu, datum_od, datum_do, duvod, vyridit_do, kod, null, null, hod_od,
				min_od, hod_do, min_do, null, pul_den);
		}

		/// <summary>
		/// Saves an edit as a new body version and archives every other body row of the request in
		/// one transaction, so exactly one active row remains. Date handling mirrors Insert: a
		/// MinValue start becomes null, and a missing or MinValue end or deadline falls back to the
		/// start. The header and process rows are not changed here.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(int id_poz, bool check_vyber_dnu, DateTime? datum_od, DateTime? datum_do,
			string poznamka, DateTime? vyridit_do, int kod, int? hod_doba, int? min_doba,
			 int? hod_od, int? min_od, int? hod_do, int? min_do, string datumy, string pulden) {
			poznamka = Security.InputChecker.Text(poznamka, "poznamka");
			poznamka.Left(999);
			if (datum_od == new DateTime(0)) {
				datum_od = null;
			}
			if (datum_do == new DateTime(0)) {
				datum_do = datum_od;
			}
			if (datum_do == null) {
				datum_do = datum_od;
			}
			if (vyridit_do == new DateTime(0)) {
				vyridit_do = null;
			}
			if (!datum_do.HasValue) {
				datum_do = datum_od;
			}
			int sumaodbehu = 0;
			if (!vyridit_do.HasValue) {
				vyridit_do = datum_od;
			}
			using (DbConnection adbconnequst = SqlPrikaz.CreateConnectionWithTrans()) {
				try {
					int? suma_min_doba;
					suma_min_doba = MinFromHodMin(hod_doba, min_doba);
					int? suma_min_od = MinFromHodMin(hod_od, min_od);
					int? suma_min_do = MinFromHodMin(hod_do, min_do);
					string cas = null;
					if (suma_min_od.HasValue) {
						cas = (suma_min_od).ToString() + ",";
					} else {
						cas = ",";
					}
					if (suma_min_do.HasValue) {
						cas += (suma_min_do).ToString();
					}
					if (poznamka != null) {
						poznamka = poznamka.Left(999);
					}
					// datum_od must be set here; after the normalization above a null start throws
					// inside the try and the transaction rolls back.
					DateTime obdobi_od = new DateTime(datum_od.Value.Year, datum_od.Value.Month, 1);
					DateTime obdobi_do = new DateTime(datum_do.Value.Year, datum_do.Value.Month, 1);
					// workfl_body.titul = kod absence
					// workfl_body.doba = potrebny cas absence
					// nejprve přičíst 1 k verzi - workfl_body.verze
					sumaodbehu = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
					sumaodbehu++;
					string strsql =
						"insert into workfl_body (id, id_poz, verze, datum_od, datum_do, "
						+ " titul, cislo_platby,doba, duvod, vyridit_do, obdobi, obdobi_do, datum, pul_den, "
						+ " zapsal) " +
						" values({0},@id_poz," +
						 "@verze, @datum_od, @datum_do," +
						 "@kod, @casy, @doba, @poznamka, @vyridit_do, @obdobi, @obdobi_do, @dnes, @pul_den, @zapsal" +
						")";
					ParametryPrikazu parameters = new ParametryPrikazu();
					parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
					parameters.Add(new VelmeZo("verze", DbType.Int32, sumaodbehu));
					parameters.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
					parameters.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
					parameters.Add(new VelmeZo("kod", DbType.Int32, kod));
					parameters.Add(new VelmeZo("casy", DbType.String, cas));
					parameters.Add(new VelmeZo("doba", DbType.Int32, suma_min_doba));
					parameters.Add(new VelmeZo("poznamka", DbType.String, poznamka));
					parameters.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
					parameters.Add(new VelmeZo("obdobi", DbType.Date, obdobi_od));
					parameters.Add(new VelmeZo("obdobi_do", DbType.Date, obdobi_do));
					parameters.Add(new VelmeZo("dnes", DbType.Date, DateTime.Today.Date));
					parameters.Add(new VelmeZo("pul_den", DbType.String, pulden));
					parameters.Add(new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser));
					// The id of the newly inserted row is kept so that the archive update below
					// can exclude exactly that row.
					long idp = SqlPrikaz.InsertWithSerial(strsql, "workfl_body", "id", true, parameters);
					workfl_hodnoty.Save(id_poz, "check_vyber_dnu", (check_vyber_dnu ? "a" : "n"), true);
					if (!string.IsNullOrEmpty(datumy)) {
						workfl_hodnoty.Save(id_poz, "datumy", datumy, true);
					}

					parameters = new ParametryPrikazu();
					parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
					parameters.Add(new VelmeZo("id", DbType.Int32, idp));
					// Runs after the insert, so within the transaction there is never a moment
					// without an active row; archived rows are what Retrieve and GetIntervalyDoby
					// filter out.
					SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' "
					+ " where id_poz=@id_poz and id<>@id", true, parameters);
					SqlPrikaz.Commit();
				} catch {
					SqlPrikaz.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Builds the code list for the absence form from the comma-separated AbsenceKody
		/// parameter, keeping only codes whose company list allows the employee's company. An empty
		/// row is added first so the list has a blank entry; a parameter that is empty or "0"
		/// returns only that row. Int32.Parse throws on any non-numeric entry in the parameter.
		/// </summary>
		public static DataTable NabidkaKodu(decimal os_cislo) {
			string kody_absence = Parametry.ParametrCti("AbsenceKody");
			DataTable dt = new DataTable();
			dt.Columns.Add("kod", typeof(string));
			dt.Columns.Add("nazev", typeof(string));
			dt.Rows.Add();
			if (kody_absence == "0" || string.IsNullOrEmpty(kody_absence)) { return dt; }
			int n_id_podn = ViceIco.GetIdPodnikuZamestnance(os_cislo);
			List<int> lstKody = kody_absence.Split(',').Select(x => Int32.Parse(x)).ToList();
			foreach (DchKod item in Globals.DchKody.Polozky.Where(aa => lstKody.Contains(aa.Vyr_kod))) {
				if (CisDchKody.PristupnyPodnik(item.Podniky, n_id_podn)) {
					DataRow nr = dt.Rows.Add();
					nr["kod"] = item.Vyr_kod;
					nr["nazev"] = item.Nazev;
				}
			}
			// Sorting through DefaultView and ToTable returns a new table ordered by name, which
			// includes the blank row.
			dt.DefaultView.Sort = "nazev";
			return dt.DefaultView.ToTable();
		}
		#endregion ds_absences

		/// <summary>
		/// Writes the approved request for its own person and, when the Split parameter is "a",
		/// again for every personal number returned for the same RC. poz.Hlavicka.os_cislo is
		/// overwritten in the loop, so after the call poz holds the last personal number written.
		/// </summary>
		public void zapsat(object sender, Str_pozadavek poz) {
			_zapisProOsCislo(sender, poz);
			if (Parametry.ParametrCti("Split") == "a") {
				foreach (decimal os_cislo in Funkce.Pracovnici.OsCislaSeStejnymiRC(poz.Hlavicka.os_cislo)) {
					poz.Hlavicka.os_cislo = os_cislo;
					_zapisProOsCislo(sender, poz);
				}
			}
		}

		/// <summary>
		/// Removes planned shifts in the request's date range for the request's code; datum_do and
		/// cislo_pom must already be set, because .Value throws on null.
		/// </summary>
		public void smazat_plan(object sender, Str_pozadavek poz) {
			DateTime od = poz.TeloPozadavku.datum_od.Value;
			DateTime dd = poz.TeloPozadavku.datum_do.Value;
			int kod = GetKod(poz.Hlavicka.id_poz);
			List<AlriDor.Dochazka.PlanovaniSmen.dch_kod> dchkody = AlriDor.Dochazka.PlanovaniSmen.GetDochKody("all").FindAll(x => x.kod == kod);
			AlriDor.Dochazka.PlanovaniSmen.DeleteRange(od, dd, new List<AlriDor.Dochazka.PlanovaniSmen.os_c_key>() { new AlriDor.Dochazka.PlanovaniSmen.os_c_key(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value) }, dchkody);
		}

		/// <summary>
		/// Writes one approved request for one person, choosing the target from the DovolSchvaleno
		/// parameter: "d" writes attendance entries per day, "a" writes absence rows, "e" writes
		/// ex_absence rows or the shift schedule. Any other value writes nothing. Days come from
		/// shift lengths by day for non-trimmable codes, otherwise from the employee's shifts on
		/// the requested dates.
		/// </summary>
		public void _zapisProOsCislo(object sender, Str_pozadavek poz) {
			string dovolSchvaleno = Parametry.ParametrCti("DovolSchvaleno");
			ParametryDochazky pd = new ParametryDochazky();
			DateTime datum = poz.TeloPozadavku.datum_od.Value;
			// datum is the first day of the start month; it is the period passed to
			// NaplnStrukturuStrZam and ZmenaVCase and stored as the absence row date.
			datum = new DateTime(datum.Year, datum.Month, 1);
			string typ_zapisu = "";
			StrKalendarDen item = new StrKalendarDen();
			List<StrKalendarDen> dny = new List<StrKalendarDen>();
			Int32? suma_min_od = null;
			Int32? suma_min_do = null;
			int kod = 0;
			if (!poz.TeloPozadavku.datum_do.HasValue) {
				poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od;
			}
			// NactiCasyAbsence decides the write type and supplies the interval minutes, code,
			// template day list and item that the branches below rely on.
			NactiCasyAbsence(poz, out typ_zapisu, out suma_min_od, out suma_min_do, out kod, out dny, out item);
			bool neorezavatelny_kod = DochazkaFunkce.NeorezavatelnyKod(kod);
			if (!poz.TeloPozadavku.datum_do.HasValue) {
				poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od;
			}
			StrPracdnySvatky smeny = new StrPracdnySvatky();
			smeny.Ddny = new List<StrDelkySmen>();
			bool check_vyber_dnu = Check_vyber_dnu(poz.Hlavicka.id_poz);
			List<DateTime> datumy = GetDatumy(poz.Hlavicka.id_poz, true);
			if (neorezavatelny_kod) {
				DochazkaFunkce.DoplnPodleDelkyDnu(ref smeny, datumy);
			} else {
				smeny = PracdnySvatky.Get(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, datumy);
			}
			if (dovolSchvaleno == "d") {
				// Attendance is only written for people for whom PrenosDochazky allows the
				// transfer; otherwise the method returns without writing anything.
				if (!PrenosDochazky.ProvadetPrenos(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value)) { return;}
				// In D4 attendance, existing entries in the range are deleted first and the
				// request is then written whole by ZapisD4, bypassing the per-day loop.
				if (ParametryDochazky.DochazkaD4) {
					Dch_Casy.DbDeleteHO(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_do.Value, null);
					DochazkaD4 dD4 = new DochazkaD4(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, poz.TeloPozadavku.datum_od.Value);
					dD4.LoadParametrsZam();
					dD4.ZapisD4(poz, kod, datumy);
					return;
				}
				StrZam szam = new StrZam();
				DochazkaFunkce dochazkaFunkce = new DochazkaFunkce();
				dochazkaFunkce.NaplnStrukturuStrZam(datum, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, ref szam);
				bool is_kod_absence_pro_zapis_ve_vol_den = ParametryDochazky.KodAbsenceProZapisVeVolnyDen(kod);
				
				bool isKodPrac = pd.IsKodPrac(kod);
				// Codes that may be written on a free day, and work codes, must reach days without
				// a shift, so missing dates are added with Zacatek -1. Their length is item.Hodiny
				// * 60 for work codes and 0 otherwise.
				if (is_kod_absence_pro_zapis_ve_vol_den || isKodPrac) {
					if (check_vyber_dnu) {
						foreach (DateTime ld_p in datumy) {
							// doplní den, který ve směnách chybí
							if (!smeny.Ddny.Exists(aa => aa.Datum.Date == ld_p)) {
								int delkatridne = isKodPrac ? (int)(item.Hodiny * 60) : 0;
								smeny.Ddny.Add(new StrDelkySmen {
									Datum = ld_p,
									Delka = delkatridne,
									Zacatek = -1
								});
							}
						}
					} else {
						// Without an explicit day selection every calendar day from start to end
						// inclusive is checked and added when missing.
						DateTime ld_p = poz.TeloPozadavku.datum_od.Value;
						while (ld_p <= poz.TeloPozadavku.datum_do.Value) {
							// doplní den, který ve směnách chybí
							if (!smeny.Ddny.Exists(aa => aa.Datum.Date == ld_p)) {
								int delkatridne = isKodPrac ? (int)(item.Hodiny * 60) : 0;
								smeny.Ddny.Add(new StrDelkySmen {
									Datum = ld_p,
									Delka = delkatridne,
									Zacatek = -1
								});
							}
							ld_p = ld_p.AddDays(1);
						}
					}
				}
				for (int jj = 0; jj < smeny.Ddny.Count; jj++) {
					StrDelkySmen strDelkySmen = smeny.Ddny[jj];
					ParametryDochazky cpardoch = new ParametryDochazky();
					bool zapsatKodDoDochSvatek = ZapsatKodDoDochSvatek(kod);
					// For this one customer identifier a work code is not written on a holiday
					// unless ZapsatKodDoDochSvatek allows it.
					if (Zakaznik.IsCurrent("J&T GROUP") && cpardoch.IsKodPrac(kod)
						&& strDelkySmen.Svatek && !zapsatKodDoDochSvatek) {
						continue;
					}
					// A day is written when it has a positive shift length, or when it is free or
					// a holiday and the code is allowed on a free day.
					if (strDelkySmen.Delka > 0M || ((strDelkySmen.Delka == 0M || strDelkySmen.Svatek) && is_kod_absence_pro_zapis_ve_vol_den)) {
						// A free day gets a "doba" entry of 00:00. typ_zapisu and dny are
						// method-wide, so later days in the loop also use this entry.
						if (strDelkySmen.Delka == 0M && is_kod_absence_pro_zapis_ve_vol_den) {
							typ_zapisu = "doba";
							dny.Clear();
							dny.Add(new StrKalendarDen { Doba = "00:00", Hodiny = 0, Kod = kod });
						}

						// Added days carry Zacatek -1; they take the shift start from the
						// employee's attendance parameters when that start is positive.
						if ((strDelkySmen.Zacatek ?? 0) == -1 && szam.ParametryDochazky.Zac_smeny > 0) {
							strDelkySmen.Zacatek = szam.ParametryDochazky.Zac_smeny;
						}

						// The default window is the whole day up to its last minute; with a known
						// start and positive length it is the shift itself, e.g. Zacatek 360 and
						// Delka 8 give 06:00 to 14:00.
						DateTime startdni_cas = strDelkySmen.Datum;
						DateTime enddni_cas = strDelkySmen.Datum.PosledniMinuta();
						if ((strDelkySmen.Zacatek ?? -1) >= 0 && strDelkySmen.Delka > 0M) {
							startdni_cas = startdni_cas.AddMinutes(strDelkySmen.Zacatek.Value);
							enddni_cas = startdni_cas.AddHours((double)strDelkySmen.Delka.Value);
						}
						if (typ_zapisu == "doba") {
							Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom, strDelkySmen.Datum, dny, strDelkySmen);
						} else if (typ_zapisu == "interval") {
							short c_pom = -1;
							if (poz.Hlavicka.cislo_pom != null) {
								c_pom = Convert.ToInt16(poz.Hlavicka.cislo_pom);
							} else {
								c_pom = Prac_pom.Platny_Pomer(poz.Hlavicka.os_cislo, strDelkySmen.Datum);
							}
							// a) zjistí, zda už je v docházce něco zapsáno
							TDataSet tsPrac = new TDataSet();
							var pracCts = Dochazka.Dochazka.GetSumaci(strDelkySmen.Datum, strDelkySmen.Datum.NasledujiciDen().AddMinutes(-1), poz.Hlavicka.os_cislo, c_pom, true, ref tsPrac);
							bool isLogicDoch = false;
							if (pracCts.Rows.Count > 0) {
								decimal odcasy = Convert.ToDecimal(pracCts.Rows[0]["odprac"]);
								decimal abscasy = Convert.ToDecimal(pracCts.Rows[0]["absence"]);
								isLogicDoch = (odcasy + abscasy) > 0M;
							}
							Dch_Casy.DbDeleteZPozadavku(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, startdni_cas, enddni_cas);
							// b) kod absence od cas_od
							dny.Clear();
							dny.Add(new StrKalendarDen { Kod = kod });
							Dch_Casy.DbInsert(poz.Hlavicka.os_cislo, strDelkySmen.Datum.AddMinutes((double)suma_min_od.Value).AddSeconds(1), dny, "w", poz.Hlavicka.id_poz, poz.Hlavicka.cislo_pom);
							// c) kod odchodu v cas_do
							dny.Clear();
							dny.Add(new StrKalendarDen { Kod = Globals.DchKody.KodOdchod });
							Dch_Casy.DbInsert(poz.Hlavicka.os_cislo, strDelkySmen.Datum.AddMinutes((double)suma_min_do.Value), dny, "w", poz.Hlavicka.id_poz, poz.Hlavicka.cislo_pom);
							// d) kod autodoplňku
							if (isLogicDoch) {
								TDataTable dochdatacasi = Dochazka.Dochazka.AutDoplneniNacist(szam, strDelkySmen.Datum, strDelkySmen.Datum);
								Dochazka.Dochazka.AutDoplneniUlozit(szam, strDelkySmen.Datum, strDelkySmen.Datum, dochdatacasi, true, "w");
							}
						} else if (typ_zapisu == "celodenni") {
							// Whole-day entries take the day's shift length in hours; half-day
							// entries below take half of it.
							dny.Clear();
							dny.Add(new StrKalendarDen { Kod = kod, Hodiny = (decimal)strDelkySmen.Delka });
							Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom, strDelkySmen.Datum, dny, strDelkySmen);
						} else if (typ_zapisu == "pulden") {
							dny.Clear();
							dny.Add(new StrKalendarDen { Kod = kod, Hodiny = (decimal)strDelkySmen.Delka / 2M });
							Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom, strDelkySmen.Datum, dny, strDelkySmen);
						}
					}
				}
				// After all days are written, the month is marked as changed, with the relation
				// number when known.
				if (poz.Hlavicka.cislo_pom != null) {
					Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, datum, true);
				} else {
					Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, datum, true);
				}
				return;
			} else if (dovolSchvaleno == "a" || dovolSchvaleno == "e") {
				// zapis do absenci nebo ex_absence
				if (dovolSchvaleno == "e") {
					if (Pozadavekstabs.ZapisSmenovnice) {
						ZakSpec.poriz_smenovnic_funkce.ZapisDoSmenovnice(sender, poz, kod);
						return;
					}
				}
				// The "e" target writes to the shift schedule instead when
				// Pozadavekstabs.ZapisSmenovnice is set and then returns.
				short c_pom = -1;
				if (poz.Hlavicka.cislo_pom != null) {
					c_pom = Convert.ToInt16(poz.Hlavicka.cislo_pom);
				} else {
					c_pom = Prac_pom.Platny_Pomer(poz.Hlavicka.os_cislo, datum);
				}
				List<DateTime> datumySpoj = GetDatumy(poz.Hlavicka.id_poz, true);
				// Each contiguous run of requested dates becomes one absence row, so a selection
				// of 3rd, 4th and 6th gives two rows.
				foreach (TDateSpan span in Dochazka.Intervaly.SpojitDatumy(ref datumySpoj)) {
					StrPracdnySvatky pr = PracdnySvatky.Get(poz.Hlavicka.os_cislo, c_pom, span.Start.Date, span.End.Date);
					str_absence str = new str_absence();
					str.Os_cislo = poz.Hlavicka.os_cislo;
					str.Cislo_pom = c_pom;
					ParametryDochazky cpardoch = new ParametryDochazky();
					List<int> lstkody = cpardoch.GetMzdoveKody(kod);
					// The absence row needs the first wage code mapped to the attendance code;
					// without one a NoticeException is thrown and nothing more is written.
					if (lstkody.Count == 0) {
						throw new Exceptions.NoticeException(string.Format(
							"Schválený požadavek nelze uložit do absencí. Docházkový kód {0} nemá v číselníku docházkových kódů vyplněn mzdový kód 1.",
							kod));
					}
					str.Kod = (short)lstkody[0];
					str.Dat_od = span.Start.Date;
					str.Dat_do = span.End.Date;
					str.Zpet_propl = "n";
					str.Dny2 = 0;
					str.Datum = datum;//datum vložení nepřítomnosti, je použité též v algoritmu pro výpočet čerpání
					str.Zdroj = "w";
					str.Id_poz = poz.Hlavicka.id_poz;
					if (typ_zapisu == "doba") {
						// Duration requests: Hodiny is the per-day hours times the day count, and
						// Dny is Hodiny / Prhod * day count; item.Hodiny 4 over 3 days with Prhod
						// 24 gives Hodiny 12 and Dny 1.5.
						if ((pr.Prhod ?? 0) > 0 && dny.Count > 0) {
							str.Hodiny = item.Hodiny * pr.Ddny.Count;
							decimal? sumahod = str.Hodiny / pr.Prhod * pr.Ddny.Count;
							str.Dny = sumahod;
						}
					} else if (typ_zapisu == "interval") {
						if ((pr.Prhod ?? 0) > 0) {
							// Interval requests: hours per day times the day count, e.g. 480 to
							// 720 minutes over 2 days gives 8 hours; Dny is then computed as in
							// the duration case.
							decimal? sumahod = (decimal)((suma_min_do.Value - suma_min_od.Value) / 60f) * pr.Ddny.Count;
							str.Hodiny = sumahod;
							decimal? sumaden = str.Hodiny / pr.Prhod * pr.Ddny.Count;
							str.Dny = sumaden;
						}
					} else if (typ_zapisu == "celodenni") {
						// Whole-day rows take the span's Prac and Prhod directly; half-day rows
						// take half of each.
						str.Dny = pr.Prac.HasValue ? pr.Prac.Value : 0;
						str.Hodiny = pr.Prhod;
					} else if (typ_zapisu == "pulden") {
						str.Dny = (decimal)pr.Prac.Value / 2;
						str.Hodiny = pr.Prhod / 2;
					}
					// Rows are only inserted when Dny is positive; a null Dny, e.g. when Prhod is
					// 0, compares as false and skips the span.
					if (str.Dny > 0) {
						if (dovolSchvaleno == "a") {
							absence.Insert(str);
						} else {
							ex_absence.Insert(str);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false only when the code is in KOD_ODPRAC_DOB_ZAK_SVATEK; a null or empty list
		/// allows writing on holidays for every code.
		/// </summary>
		private static bool ZapsatKodDoDochSvatek(int aKod) {
			int?[] koddj = ParametryDochazky.KOD_ODPRAC_DOB_ZAK_SVATEK;
			if (koddj == null || koddj.Length == 0) {
				return true;
			} else if (koddj.Contains(aKod)) {
				return false;
			}
			return true;
		}

		#region pro TAsWorkflPozPlus

		/// <summary>
		/// Puts the "zapsat" and "smazat_plan" actions, whose names match the public methods of
		/// this class, ahead of the actions of the base class.
		/// </summary>
		public override List<Str_workfl_akce> PropertiesAkce {
			get {
				List<Str_workfl_akce> lst_workfl_akce = new List<Str_workfl_akce>() {
					new Str_workfl_akce() {
						Typ = Workfl_akce_typy.exe,
						Akce = "zapsat" }
				};
				lst_workfl_akce.Add(new Str_workfl_akce() {
					Typ = Workfl_akce_typy.exe,
					Akce = "smazat_plan"
				});
				lst_workfl_akce.AddRange(base.PropertiesAkce);
				return lst_workfl_akce;
			}
		}

		/// <summary>
		/// Adds one property row that lets the VyberPomeru item be shown or hidden, after the rows
		/// from the base class.
		/// </summary>
		protected override DataTable PropertiesUNFillImplicit(DataTable table) {
			base.PropertiesUNFillImplicit(table);
			DataRow arow = table.Rows.Add();
			arow["polozka"] = "VyberPomeru";
			arow["vlastnost"] = "Visible";
			arow["hodnoty"] = "true/false";
			return table;
		}

		/// <summary>
		/// Absence requests have a single approval phase.
		/// </summary>
		public override int pocFazi() {
			return 1;
		}

		/// <summary>
		/// Builds the notification mail: the texts are translated by index (index 2 stays
		/// untranslated), the subject gets the code's name in parentheses, and event and detail
		/// lines depend on the request state. The state tests use substring matches in two steps.
		/// "novy" or "opraven" sets the first event; the following chain then replaces it when
		/// another keyword matches, and its final else clears Udalost while leaving Detail as set.
		/// </summary>
		protected override AlriDor.Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var) {
			string[] texty = new string[] { "[%KS Portál%]", "[%Žádost o nepřítomnost na pracovišti%]", "[%Stornování požadavku%]", "[%Žádám o schválení%]", "[%Žádám o schválení nepřítomnosti v termínu%]", "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše žádost o nepřítomnost v termínu%]", "[%byla schválena%]", "[%byla zamítnuta%]", "[%_Diskuse%]", "[%Žádost o opravu%]", "[%prosím opravit%]" };
			for (int ii = 0; ii < texty.Length; ii++) {
				if (ii != 2)//položka 2 se nepřekládá
					texty[ii] = Obecne.ReadGlobalResource.ZmenaTextu(texty[ii]);
			}
			subject = texty[0] + ": " + texty[1];
			string text = texty[1];
			string druh = "";
			string sqlstr = "select titul from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() +
				" and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)";
			// The code is read from the active body row; an empty titul leaves druh empty and no
			// name is added to the subject or body.
			string kod = SqlPrikaz.ExecuteScalarString(sqlstr, "").Trim();
			if (!string.IsNullOrEmpty(kod)) {
				druh = CisDchKody.GetNazev(Convert.ToInt16(kod));
			}
			string druhplus = "";
			if (!string.IsNullOrEmpty(druh)) {
				druh = GetNullOrData.GetStringPreklad(druh);
				druhplus = " (" + druh + ")";
				subject += druhplus;
			}
			AlriDor.Email.TMailBody body = new AlriDor.Email.TMailBody(text + druhplus, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);

			string datum;
			if (poz.TeloPozadavku.datum_do.HasValue) {
				datum = poz.TeloPozadavku.datum_od.Value.ToString("d") + "-" + poz.TeloPozadavku.datum_do.Value.ToString("d");
			} else {
				datum = poz.TeloPozadavku.datum_od.Value.ToString("d");
			}
			body.Pozadavek = text + druhplus + ": " + datum + ".";
			if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav.Contains("opraven")) {
				body.Udalost = texty[3] + " " + druh;
				body.Detail = texty[4] + " " + datum + ".";
			}
			if (poz.ProcesStav.stav.Contains("storno")) {
				body.Udalost = texty[2] + " " + druh;
				body.Detail = texty[4] + " " + datum + ".";
			} else if (poz.ProcesStav.stav.Contains("schvalen")) {
				body.Udalost = texty[5] + " " + druh;
				body.Detail = texty[7] + " " + datum + " " + texty[8] + ".";
			} else if (poz.ProcesStav.stav.Contains("zamitnut")) {
				body.Udalost = texty[5] + " " + druh;
				body.Detail = texty[7] + " " + datum + " " + texty[9] + ".";
			} else if (poz.ProcesStav.stav.Contains("opravit")) {
				body.Udalost = texty[11] + " " + druh;
				body.Detail = texty[7] + " " + datum + " " + texty[12] + ".";
			} else if (poz.ProcesStav.stav.Contains("diskuse")) {
				// For a discussion state the detail is the reason stored on the current process
				// row; an empty result becomes "".
				body.Udalost = texty[10];
				string duvodempty = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
				if (string.IsNullOrEmpty(duvodempty)) duvodempty = "";
				body.Detail = duvodempty;
			} else {
				body.Udalost = "";
			}
			string duvod = workfl_body.GetDuvod(poz.ProcesStav.id_poz);
			if (!string.IsNullOrEmpty(duvod)) {
				body.Poznamka = duvod;
			}
			// A discussion mail carries no note; all other mails get the body note and the reason
			// of the state change.
			if (poz.ProcesStav.stav.Contains("diskuse")) {
				body.Poznamka = "";
			} else {
				body.Poznamka = workfl_body.GetDuvod(poz.ProcesStav.id_poz);
				body.Duvod = ZmenaStavuDuvod(poz.ProcesStav.id);
			}
			return body;
		}

		/// <summary>
		/// Builds a short text from the code's name, the start date and, when different, the end
		/// date in dd.MM.yyyy form, then adds a half-shift marker: "a" for the first half, "d" for
		/// the second. pulDen must not be null because Trim is called on it.
		/// </summary>
		public static string BuildPozadavekText(DateTime? dat_od, DateTime? dat_do, string kod, string pulDen) {
			string result = "";
			if (!string.IsNullOrEmpty(kod)) {
				result = CisDchKody.GetNazev(Convert.ToInt16(kod.Trim())) + " ";
			}
			// pokud se jedna o vicedenni požadavek, dáme pozadavek od - do
			if (dat_od.HasValue) { result += dat_od.Value.ToString("dd.MM.yyyy"); }
			// The end date is only added when the text is not empty and differs from the start, so
			// a one-day request shows a single date.
			if (dat_do.HasValue && !string.IsNullOrEmpty(result)) {
				if (dat_od != dat_do)
					result += "-" + dat_do.Value.ToString("dd.MM.yyyy");
			}
			if (pulDen.Trim() == "a") {
				result += "-1. [%pol. směny%]";
			} else if (pulDen.Trim() == "d") {
				result += "-2.[%pol. směny%]";
			}
			return result;
		}
		/// <summary>
		/// Same text without dates; an empty code is looked up as 0. as_pulden must not be null.
		/// </summary>
		public static string BuildPozadavekText(string as_kod, string as_pulden) {
			int kod = 0;
			if (!string.IsNullOrEmpty(as_kod)) {
				kod = Convert.ToInt32(as_kod);
			}
			string result = CisDchKody.GetNazev((short)kod);
			if (as_pulden.Trim() == "a") {
				result += "-1. [%pol. směny%]";
			} else if (as_pulden.Trim() == "d") {
				result += "-2.[%pol. směny%]";
			}
			return result;
		}

		/// <summary>
		/// Loads the request with Retrieve and returns its code's name; the request must exist,
		/// because Rows[0] throws on an empty table, while a missing code gives the name for 0.
		/// </summary>
		public override string BuildPozadavekText(int id_poz) {
			DataTable atableout = Retrieve(id_poz);
			int kod = 0;
			if (!atableout.Rows[0]["kod"].Equals(System.DBNull.Value)) {
				kod = (int)atableout.Rows[0]["kod"];
			}
			return CisDchKody.GetNazev((short)kod);
		}



		/// <summary>
		/// After the base delete, removes the data written on approval according to DovolSchvaleno:
		/// attendance entries of the person for this request for "d", and for "e" either
		/// shift-schedule rows or ex_absence rows.
		/// </summary>
		public override void Delete(long poz_id) {
			base.Delete(poz_id);
			workfl_hl whl = new workfl_hl();
			workfl_body wbody = new workfl_body();
			Str_workfl_hl sWHL = whl.NaplnStrukturu((int)poz_id);
			Str_workfl_body sWBODY = wbody.NaplnStrukturu((int)poz_id);
			DateTime dateForProcesData;
			if (!sWBODY.datum_do.HasValue) {
				dateForProcesData = sWBODY.datum_od.Value;
			} else {
				dateForProcesData = sWBODY.datum_do.Value;
			}
			string dovolsch = Parametry.ParametrCti("DovolSchvaleno");
			if (dovolsch == "d") {
				AlriDor.Dochazka.Dch_Casy.DbDeleteBezDoplneni(sWHL.os_cislo, (int)poz_id);
			} else if (dovolsch == "e") {
				if (Pozadavekstabs.ZapisSmenovnice) {
					AlriDor.ZakSpec.Smenovnice.DeletePodleIdPoz(poz_id);
				} else {
					ex_absence.Delete((int)poz_id);
				}
			}
		}

		/// <summary>
		/// Fills one workfl_absence row for a contiguous span. For interval codes ("i") the times
		/// of day come from the start of the first interval and the end of the last, so int_doba
		/// must not be empty. Days and hours are summed per day with sumuj, using only the first
		/// interval starting that day and the first shift record of that date; days without either
		/// add nothing. doba is the rounded total in minutes, e.g. 7.5 hours give 450.
		/// </summary>
		public static void ZpracCelyInterval(bool spojity, StrPracdnySvatky pr, TDateSpan span, string zpusob,
			List<IntervalDoba> int_doba, ref workfl_absence str) {
			decimal dny = 0;
			decimal hodiny = 0;
			str.dat_od = span.Start;
			str.dat_do = span.End;
			if (zpusob != "i") {
				str.cas_od = str.dat_od;
				str.cas_do = str.dat_do;
			} else {//je zadán interval od-do
				str.cas_od = str.dat_od.AddMinutes((int_doba[0].Interval.Start - int_doba[0].Interval.Start.Date).TotalMinutes);
				str.cas_do = str.dat_do.AddMinutes((int_doba[int_doba.Count - 1].Interval.End - int_doba[int_doba.Count - 1].Interval.End.Date).TotalMinutes);
			}
			foreach (DateTime ld_p in pr.Ddny.Where(aa => aa.Datum >= span.Start && aa.Datum <= span.End).Select(aa => aa.Datum).ToList()) {//pro vsechny dny intervalu
				if (int_doba.Where(aa => aa.Interval.Start >= ld_p && aa.Interval.Start < ld_p.NasledujiciDen()).Count() > 0
					&& pr.Ddny.Where(aa => aa.Datum == ld_p).Count() > 0) {
					IntervalDoba d = int_doba.Where(aa => aa.Interval.Start >= ld_p && aa.Interval.Start < ld_p.NasledujiciDen()).ToList()[0];//jen první
					StrDelkySmen s = pr.Ddny.Where(aa => aa.Datum == ld_p).ToList()[0];//jen první
					sumuj(d, zpusob, s, ref dny, ref hodiny);
				}
			}
			str.dny = dny;
			str.hodiny = hodiny;
			// str.doba je v minutách
			str.doba = Convert.ToInt32(Math.Round(hodiny * 60, 0));
		}

		/// <summary>
		/// After the base state change, rebuilds the request's intervals and writes one
		/// workfl_absence row per contiguous span with the new state. The same str object is reused
		/// for each span, with dates and sums overwritten before each Insert.
		/// </summary>
		public override void ZmenaStavuRouter(object sender, Str_pozadavek poz) {
			base.ZmenaStavuRouter(sender, poz);
			if (!poz.TeloPozadavku.datum_do.HasValue) {
				poz.TeloPozadavku.datum_do = new DateTime?(poz.TeloPozadavku.datum_od.Value);
			}
			short cislo_pom = Convert.ToInt16(poz.Hlavicka.cislo_pom);
			List<IntervalDoba> doby = new List<IntervalDoba>();
			int kod = 0;
			GetIntervalyDoby(poz.Hlavicka.os_cislo, cislo_pom, poz.Hlavicka.id_poz, null, null, out doby, ref kod);
			string datumy = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "datumy");
			List<DateTime> datumy2 = GetDatumy(poz.Hlavicka.id_poz, true);
			workfl_absence str = new workfl_absence();
			StrPracdnySvatky smeny = PracdnySvatky.Get(poz.Hlavicka.os_cislo, cislo_pom, datumy2);
			ParametryDochazky pardoch = new ParametryDochazky();
			string dovolSchvaleno = Parametry.ParametrCti("DovolSchvaleno");
			// kod prace se do svatku nezapisuje, proto se svatky odstrani ze seznamu dnu i z intervalu doby
			if (Zakaznik.IsCurrent("J&T GROUP") && dovolSchvaleno == "d" && pardoch.IsKodPrac(kod)
				&& !ZapsatKodDoDochSvatek(kod)) {
				HashSet<DateTime> svatkySet = new HashSet<DateTime>(
					smeny.Ddny.Where(x => x.Svatek).Select(x => x.Datum));
				doby.RemoveAll(aa => svatkySet.Contains(aa.Interval.Start));
				datumy2.RemoveAll(aa => svatkySet.Contains(aa));
			}
			string zpusob = CisDchKody.GetZpusob(kod);
			List<int> mzdoveKody = pardoch.GetMzdoveKody(kod);
			// Without a mapped wage code mzd_kod keeps its default value.
			if (mzdoveKody.Count > 0) {
				str.mzd_kod = (short)mzdoveKody[0];
			}
			str.dch_kod = kod;
			str.os_cislo = poz.Hlavicka.os_cislo;
			str.cislo_pom = poz.Hlavicka.cislo_pom.Value;
			str.stav = poz.ProcesStav.stav;
			str.sys_stav = poz.ProcesStav.sys_stav;
			str.popis = WorkflowProces.GetStavText(poz.Hlavicka.id_poz, str.stav, poz.ProcesStav.faze);
			str.workfl_proc_id = poz.ProcesStav.id;
			str.id_poz = poz.Hlavicka.id_poz;
			foreach (TDateSpan span in AlriDor.Dochazka.Intervaly.SpojitDatumy(ref datumy2)) {
				ZpracCelyInterval(string.IsNullOrEmpty(datumy), smeny, span, zpusob, doby, ref str);
				workfl_absence.Insert(str, false);
			}
		}

		/// <summary>
		/// Přičte dny a hodiny absence za jeden den podle způsobu zadání kódu.
		/// </summary>
		/// <param name="interval"></param>
		/// <param name="zpusob"></param>
		/// <param name="smena"></param>
		/// <param name="dny"></param>
		/// <param name="hodiny"></param>
		private static void sumuj(IntervalDoba interval, string zpusob, AlriDor.Funkce.StrDelkySmen smena, ref decimal dny, ref decimal hodiny) {
			// Adds one day to the running sums by input mode: "h" uses the interval's Doba, e.g. 4
			// h on an 8 h shift adds 4 hours and 0.5 day; "i" uses the range duration, 240 minutes
			// on an 8 h shift adds 4 hours and 0.5 day; "c" adds 1 day and the shift length; "p"
			// adds 0.5 day and half the length. Any other mode, or a missing shift length, adds
			// nothing. For "h" Doba must be set, because .Value throws on null.
			if (zpusob == "h") {
				if (smena.Delka > 0M && interval != null) {
					decimal sumah = Convert.ToDecimal(interval.Doba.Value.TotalHours);
					hodiny += sumah;
					if (sumah != 0) {
						dny += sumah / smena.Delka.SafeDecimal(0M);
					}
					return;
				}
			} else if (zpusob == "i") {
				decimal sumah = 0;
				int sumam = (int)interval.Interval.Duration.TotalMinutes;
				if (smena.Delka > 0) {
					sumah = (decimal)sumam / 60M / smena.Delka.SafeDecimal(0M);
				}
				hodiny += (decimal)(sumam / 60f);
				dny += sumah;
				return;
			} else if (zpusob == "c") {
				if (smena.Delka != null) {
					dny += 1;
					hodiny += Convert.ToDecimal(smena.Delka);
					return;
				}
			} else if (zpusob == "p") {
				if (smena.Delka != null) {
					dny += 0.5M;
					hodiny += Convert.ToDecimal(smena.Delka) / 2;
					return;
				}
			}
		}

		/// <summary>
		/// Načte z těla požadavku kód a časy absence a určí typ zápisu (doba, interval, celodenni, pulden).
		/// </summary>
		public static void NactiCasyAbsence(Str_pozadavek poz, out string typ_zapisu, out Int32? suma_min_od, out Int32? suma_min_do, out int kod, out List<StrKalendarDen> dny, out StrKalendarDen item) {
			item = new StrKalendarDen();
			dny = new List<StrKalendarDen>();
			typ_zapisu = String.Empty;
			suma_min_od = null;
			suma_min_do = null;
			kod = 0;
			Int32? doba = null;
			dny.Clear();
			IDataReader reader = SqlPrikaz.ExecuteReader("select titul, doba, cislo_platby from workfl_body where id=" + SqlPrikaz.ValueToString(poz.TeloPozadavku.id), null);
			if (reader.Read()) {
				kod = Convert.ToInt32(GetNullOrData.GetString(reader, 0).Trim());
				item.Kod = kod;
				if (item.Kod == 0) { return; }
				doba = GetNullOrData.GetInt32(reader, 1);
				string cas = GetNullOrData.GetString(reader, 2, "").Trim();
				// A stored "," means no times and is cleared so that the mode-based branch
				// applies.
				if (cas == ",") {
					cas = "";
				}
				if (doba != null && doba != 0) {
					item.Doba = Funkce.Cas_na_min.GetCas(doba);
					decimal? dobah = doba / 60;
					item.Hodiny = (decimal)dobah;
					typ_zapisu = "doba";
					dny.Add(item);
				} else if (!string.IsNullOrEmpty(cas)) {
					int? ohm = null;
					int? omm = null;
					int? dhm = null;
					int? dmm = null;
					GetHodMin(cas, out ohm, out omm, out dhm, out dmm);
					// Minute totals are rebuilt from the split parts, treating a null part as
					// zero, e.g. hours 8 and minutes 15 give 495.
					if (ohm != null) {
						suma_min_od = ohm * 60;
					}
					if (omm != null) {
						if (suma_min_od == null) {
							suma_min_od = omm;
						} else {
							suma_min_od = suma_min_od + omm;
						}
					}
					if (dhm != null) {
						suma_min_do = dhm * 60;
					}
					if (dmm != null) {
						if (suma_min_do == null) {
							suma_min_do = dmm;
						} else {
							suma_min_do = suma_min_do + dmm;
						}
					}
					// Both ends are required; with only one the method returns with typ_zapisu
					// still empty.
					if (suma_min_od == null || suma_min_do == null) {
						return;
					} else {
						typ_zapisu = "interval";
					}
				} else {
					string zpusob = CisDchKody.GetZpusob(kod);
					if (zpusob == "c") {
						typ_zapisu = "celodenni";
					} else if (zpusob == "p") {
						typ_zapisu = "pulden";
					}
				}
			}
			if (!reader.IsClosed) {
				reader.Close();
			}
		}

		/// <summary>
		/// Returns the code of the active body row, or 0 when there is none.
		/// </summary>
		public static int GetKod(int id_poz) {
			AlriDor.Data.ParametryPrikazu parameters = new AlriDor.Data.ParametryPrikazu();
			parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
			return SqlPrikaz.ExecuteScalar("select titul from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", 0, ref parameters);
		}

		/// <summary>
		/// Returns the half-day flag of the active body row.
		/// </summary>
		public static string PulDen(int id_poz) {
			AlriDor.Data.ParametryPrikazu parameters = new AlriDor.Data.ParametryPrikazu();
			parameters.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
			return SqlPrikaz.ExecuteScalar<string>("select pul_den from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", ref parameters);
		}

		/// <summary>
		/// For a saved request, reloads its values through Retrieve and runs GetValidaceMessage in
		/// mode "R", adding any returned text as an error. The stav passed in must exist in the
		/// current state list, because FirstOrDefault returns null otherwise and reading sys_stav
		/// then throws.
		/// </summary>
		public override ValidacePozadavku Validate(string stav) {
			ValidacePozadavku result = base.Validate(stav);
			if (IdPoz > 0) {
				WorkflowMaster wm = new WorkflowMaster(IdPoz, "absence");
				string sys_stav = wm.StavyAkt.Stavy.Where(aa => aa.stav == stav).FirstOrDefault().sys_stav;
				Pozadavekabsence pa = new Pozadavekabsence();
				DataTable atab = pa.Retrieve(IdPoz);
				decimal os_cislo = Convert.ToDecimal(atab.Rows[0]["os_cislo"]);
				Int16 cislo_pom = Convert.ToInt16(atab.Rows[0]["cislo_pom"]);
				int kod = Convert.ToInt32(atab.Rows[0]["kod"]);
				DateTime datum_od = Convert.ToDateTime(atab.Rows[0]["datum_od"]);
				DateTime datum_do = Convert.ToDateTime(atab.Rows[0]["datum_do"]);
				string pulden = Convert.ToString(atab.Rows[0]["pul_den"]);
				// Missing minute columns leave zero TimeSpans, which GetValidaceMessage treats as
				// not given.
				TimeSpan? cas_od = new TimeSpan();
				TimeSpan? cas_do = new TimeSpan();
				TimeSpan? doba = new TimeSpan();
				if (atab.Rows[0]["suma_min_doba"] != DBNull.Value) {
					doba = TimeSpan.FromMinutes(Convert.ToInt32(atab.Rows[0]["suma_min_doba"]));
				}
				if (atab.Rows[0]["suma_min_od"] != DBNull.Value) {
					cas_od = TimeSpan.FromMinutes(Convert.ToInt32(atab.Rows[0]["suma_min_od"]));
				}
				if (atab.Rows[0]["suma_min_do"] != DBNull.Value) {
					cas_do = TimeSpan.FromMinutes(Convert.ToInt32(atab.Rows[0]["suma_min_do"]));
				}
				string datumy = atab.Rows[0]["datumy"].SafeString();
				List<DateTime> dny = new List<DateTime>();
				if (!string.IsNullOrEmpty(datumy)) {
					dny = datumy.Split(',').Select(aa => Convert.ToDateTime(aa)).ToList();
				}
				result.AddErrorMessage(Pozadavekabsence.GetValidaceMessage("R", os_cislo, cislo_pom, datum_od, datum_do, IdPoz, dny, (dny.Count > 0), kod, doba, cas_od, cas_do, sys_stav, pulden));
			}
			return result;
		}

		/// <summary>
		///  Validace požadavku o absenci (mode = I - založení, E - editace, R - kontrola uloženého požadavku).
		///  Vrací text chyby nebo prázdný řetězec.
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="os_cislo"></param>
		/// <param name="cislo_pom"></param>
		/// <param name="dat_od"></param>
		/// <param name="dat_do"></param>
		/// <param name="poz_id"></param>
		/// <param name="dny"></param>
		/// <param name="check_vyber_dnu"></param>
		/// <param name="kod"></param>
		/// <param name="doba"></param>
		/// <param name="cas_od"></param>
		/// <param name="cas_do"></param>
		/// <param name="sys_stav"></param>
		/// <param name="pulDen"></param>
		/// <returns></returns>
		public static string GetValidaceMessage(string mode, decimal os_cislo, short cislo_pom, DateTime dat_od,
			DateTime dat_do, int poz_id, List<DateTime> dny, bool check_vyber_dnu, int? kod,
			TimeSpan? doba, TimeSpan? cas_od, TimeSpan? cas_do, string sys_stav, string pulDen) {
			// Returns the text of the first failed check, or an empty string, so the order of the
			// checks decides which message the user sees. mt is the number of minutes in an hour,
			// used to compare hour funds with minute values.
			int mt = Convert.ToInt32(60);
			if (sys_stav == "s") {
				// validace nemá smysl, protože požadavek je už akceptován
				return string.Empty;
			}
			List<TDateSpan> spanyDatu = new List<TDateSpan>();
			// When creating or editing with a day selection, start and end are taken from the
			// first and last selected dates and the spans are built by merging consecutive dates;
			// without one, the od-do range is one span and is expanded into the day list.
			if (mode == "I") {//potencialni vytvoreni pozadavku 
				if (check_vyber_dnu) {
					if (dny.Count == 0) {
						return ReadGlobalResource.ZmenaTextu("[%Nejsou vyklikány žádné dny%]");
					} else {
						dat_od = dny.First();
						dat_do = dny.Last();
						spanyDatu = Intervaly.SpojitDatumy(ref dny);
					}
				} else {
					spanyDatu.Add(new TDateSpan(dat_od, dat_do));
					dny = Intervaly.Od_do_ToList(dat_od, dat_do);
				}
			} else if (mode == "E") {//editace
				if (check_vyber_dnu) {
					if (dny.Count == 0) {
						return ReadGlobalResource.ZmenaTextu("[%Nejsou vyklikány žádné dny%]");
					} else {
						dat_od = dny.First();
						dat_do = dny.Last();
						spanyDatu = Intervaly.SpojitDatumy(ref dny);
					}
				} else {
					spanyDatu.Add(new TDateSpan(dat_od, dat_do));
					dny = Intervaly.Od_do_ToList(dat_od, dat_do);
				}
			} else if (mode == "R") {
				// Mode "R" ignores the dates and selection passed in and reloads them from the
				// stored body row and saved values.
				workfl_body wbody = new workfl_body();
				Str_workfl_body body = wbody.NaplnStrukturu(poz_id);
				dat_od = body.datum_od.Value;
				dat_do = body.datum_do.Value;
				check_vyber_dnu = Check_vyber_dnu(poz_id);
				if (check_vyber_dnu) {
					dny = GetDatumy(poz_id);
					spanyDatu = Intervaly.SpojitDatumy(ref dny);
				} else {
					spanyDatu.Add(new TDateSpan(dat_od, dat_do));
					dny = Intervaly.Od_do_ToList(dat_od, dat_do);
				}
			}
			if (check_vyber_dnu) {
				if (dny.Count == 0) {
					return ReadGlobalResource.ZmenaTextu("[%Nejsou vyklikány žádné dny%]");
				}
			} else {
				// DateTime.MinValue is the empty date from the form.
				if (dat_od == new DateTime()) {
					return ReadGlobalResource.ZmenaTextu("[%Datum od musí být zadán%]");
				}
			}
			if (mode == "I" || mode == "E") {
				// A half-day request needs a planned shift on its start date.
				if (pulDen == "a" || pulDen == "d") {
					StrPracdnySvatky pr = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od, dat_od, new DateTime(dat_od.Year, dat_od.Month, 1));
					if (pr.Ddny.Count == 0) {
						return ReadGlobalResource.ZmenaTextu("[% O půldenní nepřítomnost lze žádat je na den plánované směny.%]");
					}
				}
			}
			string s_pom_chyba;
			// PovolenoPokracovani runs only when the request is being created or has a known state
			// other than "s".
			if ((sys_stav != "s" && !String.IsNullOrEmpty(sys_stav)) || mode == "I") {// jen pokud existuje stav, nebo pri zakladani
				s_pom_chyba = Pozadavek.PovolenoPokracovani(dat_od, poz_id, os_cislo);
				if (!String.IsNullOrEmpty(s_pom_chyba)) {
					return s_pom_chyba;
				}
			}
			if (dat_od < Dch_Uzaverka.GetAktObdobi(os_cislo)) {
				return ReadGlobalResource.ZmenaTextu("[%Záznam nelze zadat do uzavřeného období%]");
			}
			if (dat_od > dat_do) {
				return ReadGlobalResource.ZmenaTextu("[%Datum od je větší než datum do, nelze pokračovat%]");
			}
			// Start and end must share the same month number, e.g. 28.2. to 3.3. is rejected.
			if (dat_od.Month != dat_do.Month) {
				return ReadGlobalResource.ZmenaTextu("[% O absenci lze žádat jen v rámci jednoho měsíce.Absenci na další měsíc zadejte dalším požadavkem.%]");
			}
			if (!AlriDor.Funkce.Prac_pom.PlanostPomeru(os_cislo, Convert.ToInt16(cislo_pom), dat_od)) {
				return ReadGlobalResource.ZmenaTextu("[%Absence po výstupu, nelze pokračovat%]");
			}
			if (dat_do > new DateTime() && !AlriDor.Funkce.Prac_pom.PlanostPomeru(os_cislo, Convert.ToInt16(cislo_pom), dat_do)) {
				return ReadGlobalResource.ZmenaTextu("[%Konec absence po konci prac. poměru, nelze pokračovat%]");
			}
			if (!Pozadavek.PlanovaciKalendarExists(dat_od.Year, os_cislo)) {
				return ReadGlobalResource.ZmenaTextu("[% Nelze pokračovat.Kontaktujte mzdovou účetní.Nevyplněn plánovací kalendář pro následující rok %]");
			}
			// validace volby spravneho dovolenkoveho kodu
			string dch_kod_dovol;
			// Vacation codes are matched against the single whole-day and half-day codes and
			// against "|"-delimited lists, so code 12 matches "|12|" but not "|112|". Vacation
			// cannot start after 31 December of the year of Globals.AktObdobi.
			if (kod.HasValue) {
				if (Globals.DchKody.KodDovolCelyDen == kod.Value
						|| Globals.DchKody.KodDovolHodiny.Contains("|" + kod + "|")
						|| Globals.DchKody.KodDovolInterval.Contains("|" + kod + "|")
						|| Globals.DchKody.KodDovolPulDen == kod.Value) {
					DateTime rok_aktual = Globals.AktObdobi;
					DateTime max_pro_rok = new DateTime(rok_aktual.Year, 12, 31);
					if (dat_od > max_pro_rok) {
						return ReadGlobalResource.ZmenaTextu("[%Absenci lze zadat jen do aktuálně zpracovávaného roku%] " + Globals.AktObdobi.Year);
					}
				}
				dch_kod_dovol = CisDchKody.GetZpusob(kod.Value);
				// Hour-based vacation must equal the day's fund or half of it: with Prhod 8 only 8
				// or 4 hours pass. doba must be set here.
				if (Globals.DchKody.KodDovolHodiny.Contains("|" + kod + "|")) {
					//pozadavek muze byt jen jako denni fond nebo jeho polovina
					StrPracdnySvatky pr = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od, dat_od, new DateTime(dat_od.Year, dat_od.Month, 1));
					decimal muzehod = (decimal)doba.Value.TotalHours;
					decimal pulfond = (decimal)((float)pr.Prhod.Value / 2f);
					if (pr.Prhod != muzehod && pulfond != muzehod) {
						return ReadGlobalResource.ZmenaTextu("[%Hodiny pro dovolenou mohou být zadány jen jako denní fond nebo jeho polovina.%]");
					}
				} else if (Globals.DchKody.KodDovolInterval.Contains("|" + kod + "|")) {
					//jedna se o interval od-do
					DateTime dotimecas_od = new DateTime(dat_od.Year, dat_od.Month, dat_od.Day).AddSeconds(cas_od.Value.TotalSeconds);
					DateTime dotimecas_do = new DateTime(dat_od.Year, dat_od.Month, dat_od.Day).AddSeconds(cas_do.GetValueOrDefault().TotalSeconds);
					int minut = (int)Funkce.F_DateTime.MinutesAfter(dotimecas_od, dotimecas_do);
					StrPracdnySvatky pr = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od, dat_od, new DateTime(dat_od.Year, dat_od.Month, 1));
					decimal muzehod = (decimal)((float)(float)pr.Prhod / 2);
					if ((decimal)pr.Prhod * (decimal)mt != (decimal)minut && muzehod * 60 != (decimal)minut) {
						return ReadGlobalResource.ZmenaTextu("[%Hodiny pro dovolenou mohou být zadány jen jako denní fond nebo jeho polovina.%]");
					}
				}
			} else {
				return ReadGlobalResource.ZmenaTextu("[%Není vyplněno pole druh absence, nelze pokračovat.%]");
			}
			// A code of 0 on an existing request is replaced by the stored code, and its mode is
			// looked up again.
			if (kod == 0 && poz_id > 0) {
				kod = GetKod(poz_id);
				dch_kod_dovol = CisDchKody.GetZpusob(kod.Value);
			}
			// Outside D4 attendance, whole-day and half-day codes replace doba with the sentinels
			// -1, -2 (first half, "a") or -3 (second half, "d") that the parameter overload of
			// GetIntervalyDoby expects; a half-day code without "a" or "d" keeps its doba.
			if (!ParametryDochazky.DochazkaD4) {
				if (dch_kod_dovol == "c") {
					doba = TimeSpan.FromMinutes(-1);
				} else if (dch_kod_dovol == "p") {
					if (pulDen == "a") {
						doba = TimeSpan.FromMinutes(-2);
					} else if (pulDen == "d") {
						doba = TimeSpan.FromMinutes(-3);
					}
				}
			}
			ParametryDochazky pardoch = new ParametryDochazky();
			// The overlap and free-day checks are skipped for work codes unless the
			// NepřítNaPracKontr parameter is "a".
			if (!pardoch.IsKodPrac(kod.Value) || Parametry.ParametrCti("NepřítNaPracKontr") == "a") {
				foreach (TDateSpan span in spanyDatu) {
					// When both times are given, the span objects in spanyDatu are shifted by them
					// in place, so the PPD check below also receives spans carrying those times of
					// day.
					if (cas_od != new TimeSpan() && cas_do != new TimeSpan()) {
						span.Start = span.Start.AddMinutes(cas_od.Value.TotalMinutes);
						span.End = span.End.AddMinutes(cas_do.Value.TotalMinutes);
					}
					if (!Pozadavek.PrekrivajiciPozadavky(poz_id, kod.Value, "absence", os_cislo, cislo_pom, span.Start, span.End, doba)) {
						return ReadGlobalResource.ZmenaTextu("[%Překrývající požadavky nebo překročen denní fond, nelze pokračovat%]");
					}
					if ((sys_stav != "s" && !String.IsNullOrEmpty(sys_stav)) || mode == "I") {// jen pokud existuje stav, nebo pri zakladani
						// The free-day check, like PovolenoPokracovani, runs only on creation or
						// for a known state other than "s".
						if (!Pozadavek.AbsenceNaDenSFondem(os_cislo, cislo_pom, span.Start.Date, span.End.Date, kod.Value)) {
							return ReadGlobalResource.ZmenaTextu("[%Nelze žádat o absenci na volný den%]");
						}
					}
				}
			}

			if (pardoch.IsKodPPD(kod.Value)) {// kontrola pevne pracovni doby
				foreach (TDateSpan span in spanyDatu) {
					string msg = ValidacePPD(os_cislo, cislo_pom, null, kod.Value, span);
					if (!String.IsNullOrEmpty(msg)) {
						return msg;
					}
				}
			}
			string sbv = Parametry.ParametrCti("BenefitniVolnoKody");
			// The code list is padded with commas before searching, so code 2 does not match a
			// list "5,12" while 12 does.
			if (!String.IsNullOrEmpty(sbv) && ("," + sbv + ",").IndexOf("," + kod.ToString() + ",") > -1) {
				List<int> mzdoveKody = CisDchKody.GetMzdoveKody(kod.Value);
				if (mzdoveKody.Count > 0) {
					int? kod_bv = mzdoveKody[0];
					DateTime obd = ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo, 1);
					BenefitniVolno bvdata = new BenefitniVolno(os_cislo, cislo_pom, obd, poz_id);
					List<StrBenefitniVolno> strbvs = bvdata.BenefitniVolnaInfo(true);
					int bvIdx = strbvs.FindIndex(aa => aa.Kod == kod_bv);
					if (bvIdx > -1) {
						StrPracdnySvatky pr = PracdnySvatky.Get(os_cislo, cislo_pom, dny);
						StrBenefitniVolno strbv = strbvs[bvIdx];
						string chybovaHlaska = string.Empty;
						// For a day-based benefit the requested days are Prac over the day list,
						// halved for half-day codes, and must not exceed the remaining balance.
						if (strbv.Jednotka == BenefitniVolno.Jednotky.Den) {
							decimal dnyPodleKalendare = pr.Prac.Value;
							if (dch_kod_dovol == "p") {
								dnyPodleKalendare = (decimal)dnyPodleKalendare / 2;
							}
							if (strbv.Pozadavky_Zustatek < dnyPodleKalendare) {
								return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} dnů. Zadáváte {1}%].",
									strbv.Pozadavky_Zustatek.ToString("N1"), dnyPodleKalendare.ToString("N1"));
							}
						} else if (strbv.Jednotka == BenefitniVolno.Jednotky.Hodina) {
							if (dch_kod_dovol == "i") {
								DateTime den_od = dat_od.Date;
								int minuty_absence = 0;
								// For interval codes the minutes are summed day by day from start
								// to end date, counting only days with a positive fund; 240
								// minutes on 3 working days give 12 hours.
								while (den_od <= dat_do) {
									DateTime d_cas_od = new DateTime(den_od.Year, den_od.Month, den_od.Day).AddSeconds(cas_od.Value.TotalSeconds);
									DateTime d_cas_do = new DateTime(den_od.Year, den_od.Month, den_od.Day).AddSeconds(cas_do.Value.TotalSeconds);
									int minut = (int)Funkce.F_DateTime.MinutesAfter(d_cas_od, d_cas_do);
									decimal? dennifond = PracdnySvatky.Get(os_cislo, cislo_pom, den_od, den_od, new DateTime(den_od.Year, den_od.Month, 1)).Prhod;
									if (dennifond > 0) {
										minuty_absence += minut;
									}
									den_od = den_od.AddDays(1);
								}
								decimal hodiny_absence = ((decimal)minuty_absence) / 60;
								if (strbv.Pozadavky_Zustatek < hodiny_absence) {
									return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} hodin. Zadáváte {1}%].", strbv.Pozadavky_Zustatek.ToString("N2"), hodiny_absence.ToString("N2"));
								}
							} else if (dch_kod_dovol == "h") {
								// For duration codes the requested hours are working days times
								// the per-day duration, e.g. 3 days at 4 hours give 12.
								if (strbv.Pozadavky_Zustatek < ((decimal?)pr.Prac * (decimal)doba.Value.TotalHours)) {
									return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} hodin. Zadáváte {1}%].",
										strbv.Pozadavky_Zustatek.ToString("N2"), (pr.Prac.Value * Convert.ToDecimal((double)doba.Value.TotalHours)).ToString("N2"));
								}
							} else if (dch_kod_dovol == "c" || dch_kod_dovol == "p") {
								// Whole-day codes request the full fund Prhod and half-day codes
								// half of it.
								decimal pomerDnu = (decimal)1;
								if (dch_kod_dovol == "p") {
									pomerDnu = (decimal)2;
								}
								if (strbv.Pozadavky_Zustatek < ((decimal?)pr.Prhod / pomerDnu)) {
									return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} hodin. Zadáváte {1}%].",
										strbv.Pozadavky_Zustatek.ToString("N2"), ((decimal?)pr.Prhod / pomerDnu).Value.ToString("N2"));
								}
							}
							if (!String.IsNullOrEmpty(chybovaHlaska)) { return chybovaHlaska; }
						}
					} else {
						// A benefit code that has no record for the employee cannot be requested.
						return ReadGlobalResource.ZmenaTextu("[%Nemáte založeno benefitní volno, není možno o něj žádat%].");
					}
				}
			}
			// When Zakaznik.IsSR is true and the code is an IsKodOsPrekazekSk code, the total
			// hours of the day intervals built by GetIntervalyDoby must not exceed the remaining
			// balance.
			bool sail = Zakaznik.IsSR();
			if (sail && pardoch.IsKodOsPrekazekSk(kod.Value)) {
				DateTime obd = ViceIco.ObdobiPodnikuPodleZamestnance(Globals.OsCisloPomer.OsCislo, 1);
				OsPrekazkySk zust = new Funkce.OsPrekazkySk(os_cislo, cislo_pom, obd, false, true, poz_id);
				OsPrekazkySkStr str = zust.GetInfoPodleDchKodu(kod.Value);
				decimal hodinovaSouhrnRozsahVSeznamuDnu = (decimal)GetIntervalyDoby(os_cislo, cislo_pom, 0, dat_od, dat_do, doba).Sum(aa => aa.Duration.TotalHours);
				if (str.zustatek_hod < hodinovaSouhrnRozsahVSeznamuDnu) {
					return ReadGlobalResource.ZmenaTextu("[%Zůstatek osobních překážek je {0}, zadáváte {1} hodin%].", str.zustatek_hod, hodinovaSouhrnRozsahVSeznamuDnu);
				}
			}
			// Time checks run unless KontrolaCasuZadani is "n". The shift start comes from the
			// calendar, and only when that is missing and the parameter is "a" from the employee's
			// working time model.
			string s_kontroluj_cas = Parametry.ParametrCti("KontrolaCasuZadani");
			if (s_kontroluj_cas != "n") {
				ParametryDochazky pardoch2 = new ParametryDochazky();
				ParametryDochazky appparam = new ParametryDochazky();
				ParDoch pd = null;
				StrPracdnySvatky spracdnysvatky = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od, dat_od);
				short? zacatek_smeny = null;
				if (spracdnysvatky.Ddny.Count > 0) {
					int? zac_sm = spracdnysvatky.Ddny[0].Zacatek;
					if ((zac_sm ?? -1) > -1) {
						zacatek_smeny = spracdnysvatky.Ddny[0].Zacatek;
					}
				}
				if (zacatek_smeny == null && s_kontroluj_cas == "a") {// zacatek smeny z modelu pracovni doby zamestnance
					pd = ModelyPdZam.ModelProZamStruct(os_cislo, cislo_pom, new DateTime(dat_od.Year, dat_od.Month, 1));
					zacatek_smeny = pd.Zac_smeny;
				}
				if (dch_kod_dovol == "h") {
					decimal jedensekunda = (decimal)doba.Value.TotalMinutes;
					// Durations are compared in minutes against the day's hours, Prhod plus Svhod,
					// times 60.
					if (jedensekunda > (spracdnysvatky.Prhod + spracdnysvatky.Svhod) * mt) {
						return ReadGlobalResource.ZmenaTextu("[%Zadaná doba přesahuje délku směny%]");
					}
				} else if (dch_kod_dovol == "i" && zacatek_smeny != null && !appparam.IsKodGenPrest(kod.Value)) {
					// For interval codes that are not IsKodGenPrest codes, the length and both
					// ends must fit the shift: start 360 with Prhod 8 and Svhod 0 gives a limit of
					// 840, so an end of 900 (15:00) fails.
					decimal delkaAbsenceMin = (decimal)(cas_do.Value.TotalMinutes - cas_od.Value.TotalMinutes);
					if (delkaAbsenceMin > (spracdnysvatky.Prhod + spracdnysvatky.Svhod) * mt) {
						return ReadGlobalResource.ZmenaTextu("[%Zadaná doba přesahuje délku směny%]");
					}
					// kontrola jestli čas od není před začátkem smeny
					short sz = zacatek_smeny.Value;
					short? do_od_do = Convert.ToInt16(sz + Convert.ToInt16((spracdnysvatky.Prhod + spracdnysvatky.Svhod) * mt));
					if (cas_od.Value.TotalMinutes < (double?)zacatek_smeny) {
						return ReadGlobalResource.ZmenaTextu("[%Zadaný čas začátku absence je před začátkem směny%]");
					}
					// kontrola jestli čas do není za koncem smeny
					if (cas_do.Value.TotalMinutes > do_od_do) {
						return ReadGlobalResource.ZmenaTextu("[%Zadaný čas konec absence je za koncem směny%]");
					}
				}
			}
			#region Drobnosti
			// With direct attendance writing, a request cannot be changed once attendance for the
			// start month has been confirmed.
			if (Parametry.ParametrCti("DovolSchvaleno").ToLower().Trim() == "d") {
				if (Pozadavekdochazka.IsUzavrenaProPozadavky
					(poz_id, (decimal)os_cislo, (short)cislo_pom, dat_od.PrvniDen().Date)) {
					return ReadGlobalResource.ZmenaTextu("[%Docházka již byla potvrzena, nelze pokračovat%]");
				}
			}
			// For codes listed in DchKodKontrolaMinD the request is refused while last year's
			// vacation, Dov21MinRok, is greater than what remains of the total entitlement.
			string s_chk_kody = Parametry.ParametrCti("DchKodKontrolaMinD");
			if (!String.IsNullOrEmpty(s_chk_kody) && s_chk_kody != "0" &&
					("," + s_chk_kody + ",").IndexOf("," + kod.ToString() + ",") > -1) {
				// kod je uveden v parametru - kontroluje se nevycerpana lonska dovolena
				DateTime dImplicitni = ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo, 1);
				// When the company period is still in an earlier year than the request, the
				// January balance record must exist before the remainder can be computed.
				if (dImplicitni.Year < dat_od.Year) {
					AlriDor.Funkce.Dovolena oDov = new AlriDor.Funkce.Dovolena(os_cislo, cislo_pom, dImplicitni);
					if (!oDov.ZaznamVTabulceExists(new DateTime(dat_od.Year, 1, 1))) {
						return ReadGlobalResource.ZmenaTextu("[%Pro období leden dosud neexistuje záznam o zůstatcích" +
							" dovolené, nelze určit zůstatek loňské dovolené.%] " +
							"[%Záznam bude vygenerován mzdovou uzávěrkou prosince.%] " +
							"[%Nelze pokračovat%]");
					}
				}
				decimal fondhodin = 0;
				decimal vycerpanohodin = 0;
				decimal vycerpanodnu = 0;
				decimal nevycerpanohodin = 0;
				decimal stornohodin = 0;
				decimal doplpredchozihodin = 0;
				decimal nevycerpaneprohodinydnypredchozihohodin = 0;
				decimal nevycerpaneprodnydnypredchozihodni = 0;
				StrDovolena oDovStr = new StrDovolena();
				Pozadavekdovol.DovolenaZustatek(0, os_cislo, cislo_pom, dat_od, ref fondhodin,
					ref vycerpanohodin, ref vycerpanodnu, ref nevycerpanohodin, ref dImplicitni, ref oDovStr, ref stornohodin,
					ref doplpredchozihodin, ref nevycerpaneprohodinydnypredchozihohodin,
					ref nevycerpaneprodnydnypredchozihodni, "pozadavek");
				if (AlriDor.Funkce.F_String.StrDecNum(oDovStr.Dov21MinRok) >
					(oDovStr.NarokCelkem - vycerpanodnu)) {
					return ReadGlobalResource.ZmenaTextu("[%Nevyčerpaná loňská dovolená%]");
				}
			}
			#endregion
			// The continuity check with WED absences and the check against attendance run last,
			// after all other rules have passed.
			string wed = NavaznostWed(kod.Value, false, poz_id, os_cislo, cislo_pom, dat_od, dat_do);
			if (!string.IsNullOrEmpty(wed)) {
				return wed;
			}
			string protiDochazce = KontrolaPozadavkuProtiDochazce(os_cislo, cislo_pom, dat_od, dat_do, kod.Value, poz_id, dch_kod_dovol, pulDen, dny);
			if (!string.IsNullOrEmpty(protiDochazce)) {
				return protiDochazce;
			}
			return string.Empty;
		}

		/// <summary>
		/// Checks in D4 attendance whether the request collides with absence entries written for
		/// other requests. It only runs when the PozadavekProtiRucniAbs parameter is true and the
		/// code is in KodyAbs (a null code passes that test). A whole-day code fails on any such
		/// entry in the range; with a half-day flag the half-shift range of each day is tested for
		/// intersection with each entry; other cases return an empty string.
		/// </summary>
		public static string KontrolaPozadavkuProtiDochazce(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do, int? kod, int? poz_id, string zpusob, string pulDen, List<DateTime> dny) {
			string result = string.Empty;
			if (ParametryDochazky.DochazkaD4) {
				if (!Parametry.ParametrCti<bool>("PozadavekProtiRucniAbs")) {
					return result;
				}
				if (kod.HasValue && !Globals.DchKody.KodyAbs.Contains("|" + kod + "|")) {
					return result;
				}
				List<DchCistyVykazD4> lstd4 = (new DchCistyVykazD4(os_cislo, cislo_pom)).Retrieve(dat_od, dat_do, null, true, "");

				// nepritomnosti v dochazce mimo zaznamy tohoto pozadavku
				List<DchCistyVykazD4> sLstd4 = lstd4.Where(aa => aa.IdPoz != poz_id && Globals.DchKody.KodyAbs.Contains("|" + aa.Kod + "|")).ToList();
				if (sLstd4.Count > 0) {
					if (zpusob == "c") {
						return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Na zadaný datumový rozsah již existuje záznam o nepřítomnosti v docházce. Nelze pokračovat%]");
					}
					List<DchCistyVykazD4> lstnepritomnosti = lstd4.Where(aa => aa.IdPoz != poz_id && Globals.DchKody.KodyAbs.Contains("|" + aa.Kod + "|")).ToList();
					StrPracdnySvatky smeny = null;
					// Shifts come from the selected days when a day list is given, otherwise from
					// the whole date range.
					if (dny?.Count > 0) {
						smeny = new PracdnySvatky(os_cislo, cislo_pom, dny, true).Get();
					} else {
						smeny = new PracdnySvatky(os_cislo, cislo_pom, dat_od, dat_do, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano).Get();
					}
					if (!string.IsNullOrEmpty(pulDen)) {
						for (int ii = 0; ii < lstnepritomnosti.Count; ii++) {
							if (smeny != null) {
								if (smeny.Ddny?.Count > 0) {
									for (int jj = 0; jj < smeny.Ddny.Count; jj++) {
										int? delkaMin = (int?)(smeny.Ddny[jj].Zacatek ?? -1);
										// Only days with a known shift start take part, since the
										// half-shift range is placed relative to that start.
										if (delkaMin > -1) {// pokud jsou zadané skutecne časy
											DateTime datumcasod = smeny.Ddny[jj].Datum.AddMinutes((double)smeny.Ddny[jj].Zacatek);
											TimeRange tr = new TimeRange();
											// "a" covers start to start plus half the length, "d"
											// the second half: Zacatek 360 and Delka 8 give 06:00
											// to 10:00 or 10:00 to 14:00.
											if (pulDen == "a") {
												if ((smeny.Ddny[jj].Zacatek ?? -1) > -1) {
													tr = new TimeRange(datumcasod, datumcasod.AddHours((double)((smeny.Ddny[jj].Delka / 2) ?? 0m)));
												}
											} else if (pulDen == "d") {
												tr = new TimeRange(datumcasod.AddHours((double)((smeny.Ddny[jj].Delka / 2) ?? 0m)), datumcasod.AddHours((double)(smeny.Ddny[jj].Delka ?? 0m)));
											}
											TimePeriodCollection timeperiodcollection = new TimePeriodCollection();
											timeperiodcollection.Add(tr);
											timeperiodcollection.Add(lstnepritomnosti[ii].Interval);
											TimePeriodIntersector<TimeRange> timeCrossing = new TimePeriodIntersector<TimeRange>();
											// Any intersection between the half-shift range and
											// the existing entry counts as a collision.
											bool res = timeCrossing.IntersectPeriods(timeperiodcollection).Count > 0;
											if (res) {
												return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Na zadaný datumový rozsah již existuje záznam o nepřítomnosti v docházce. Nelze pokračovat%]");
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		///  Součet hodin na schválených požadavcích s daným kódem v období.
		/// </summary>
		/// <param name="os_cislo">oscislo</param>
		/// <param name="cislo_pom">cislo pomeru</param>
		/// <param name="obd_od">období od</param>
		/// <param name="obd_do">období do</param>
		/// <param name="kod">docházkový kód</param>
		/// <returns></returns>
		public static decimal Schvaleno(decimal os_cislo, Int16 cislo_pom, DateTime obd_od, DateTime obd_do, int kod, int? id_poz_nazapocitavat) {
			// Approved requests are those with sys_stav "o".
			return _hodNaPozadavcich(os_cislo, cislo_pom, obd_od, obd_do, kod, "o", id_poz_nazapocitavat);
		}

		/// <summary>
		/// Součet hodin na zažádaných (neschválených) požadavcích s daným kódem v období.
		/// Pokud je zadaný parametr id_poz_nazapocitavat, pak se tento požadavek nezapočítá.
		/// </summary>
		/// <param name="os_cislo">oscislo</param>
		/// <param name="cislo_pom">cislo pomeru</param>
		/// <param name="obd_od">obdobi od</param>
		/// <param name="obd_do">obdobi do</param>
		/// <param name="kod"></param>
		/// <param name="id_poz_nazapocitavat"></param>
		/// <returns></returns>
		public static decimal Zazadano(decimal os_cislo, short cislo_pom, DateTime obd_od, DateTime obd_do, int kod, int? id_poz_nazapocitavat) {
			// Requested but not yet approved requests are those with sys_stav "n" or "r".
			return _hodNaPozadavcich(os_cislo, cislo_pom, obd_od, obd_do, kod, "n,r", id_poz_nazapocitavat);
		}

		/// <summary>
		/// Sums workfl_absence hours for the code and person over the period, stretching the end to
		/// the last day of its month. It skips the excluded request, archived rows, requests with a
		/// cancellation, rows without a start date and rows ending before obd_od.
		/// </summary>
		private static decimal _hodNaPozadavcich(decimal os_cislo, Int16 cislo_pom, DateTime obd_od, DateTime obd_do, int kod, string sys_stavy, int? id_poz_nazapocitavat) {
			decimal hodin = 0;
			DateTime obdobi_do = obd_do.PosledniDen();
			List<workfl_absence> lstpozadavky = workfl_absence.Retrieve(null, 0, kod.ToString(), TypKodu.Dochazkovy, obd_od, obdobi_do, "vse", sys_stavy, os_cislo.ToString(), null, null, false, null, false);
			foreach (workfl_absence item in lstpozadavky) {
				if (id_poz_nazapocitavat != null)
					if (item.id_poz == id_poz_nazapocitavat)
						continue;
				if (item.archiv != "a" && !Pozadavekstabs.JeZalozenoStorno(item.id_poz))
					if (item.dat_od != null && item.dat_od != DateTime.MinValue) {
						if (item.dat_do < obd_od) {
							continue;
						}
						hodin += item.hodiny;
					}
			}
			return hodin;
		}

		/// <summary>
		/// Checks a span against fixed working time. The limits come from the PPD calendar shift
		/// when the employee has ppd_typ_kal for that day, otherwise from the model's Ppd_od and
		/// Ppd_do in minutes, e.g. 420 gives 07:00. Each side is checked only when the model's own
		/// value is non-null, even when the calendar supplied the limit. The model is loaded for
		/// the span's month when pd is null.
		/// </summary>
		public static string ValidacePPD(decimal aos_cislo, short acislo_pom, ParDoch pd, int kod, TDateSpan interval) {
			ParametryDochazky pd2 = new ParametryDochazky();
			if (pd2.IsKodPPD(kod)) {
				TimeSpan ppd_od;
				TimeSpan ppd_do;
				object[] kalendarDatData;
				if (pd == null) {
					pd = ModelyPdZam.ModelProZamStruct(aos_cislo, acislo_pom, new DateTime(interval.Start.Year, interval.Start.Month, 1));
				}
				ppd_od = new TimeSpan();
				ppd_do = new TimeSpan();
				short? pttk = null;
				int? ppsm = null;
				// pevná pracovní doba se bere ze směny kalendáře PPD, jinak z parametrů docházky
				Funkce.Prac_pom.GetPolozkyDen(aos_cislo, acislo_pom, new[] { "ppd_typ_kal", "ppd_smena" }, interval.Start.Date, out kalendarDatData);
				if (kalendarDatData.Length == 2) {
					if (kalendarDatData[0] != null && kalendarDatData[0] != DBNull.Value) {
						pttk = Convert.ToInt16(kalendarDatData[0]);
					}
					if (kalendarDatData[1] != null && kalendarDatData[1] != DBNull.Value) {
						ppsm = Convert.ToInt32(kalendarDatData[1]);
					}
				}
				if (pttk != null) {
					StrPracdnySvatky pr = PracdnySvatky.Get(interval.Start.Date, interval.Start.Date, pttk, (short?)ppsm, 0m, 0m);
					StrDelkySmen smenaPrac = PracdnySvatky.ZjistiSmenuPodleData(ref pr, interval.Start.Date);
					// The calendar shift only sets limits when it has a positive length and a
					// known start; otherwise both stay at 00:00.
					if (smenaPrac != null && (smenaPrac.Delka ?? 0) > 0m && (smenaPrac.Zacatek ?? -1) > -1) {
						DateTime smenaStart = smenaPrac.Datum.AddMinutes((double)smenaPrac.Zacatek);
						ppd_od = smenaStart.TimeOfDay;
						ppd_do = ppd_od.Add(TimeSpan.FromHours((double)smenaPrac.Delka));
					}
				} else {
					if (pd.Ppd_od != null) {
						ppd_od = new TimeSpan(0, (int)pd.Ppd_od, 0);
					}
					if (pd.Ppd_do != null) {
						ppd_do = new TimeSpan(0, (int)pd.Ppd_do, 0);
					}
				}
				if (pd.Ppd_od != null) {
					if (interval.Start.TimeOfDay < ppd_od) {
						return ReadGlobalResource.ZmenaTextu("[%Zadáno mimo pevnou pracovní dobu (Pevná pracovní doba {0} až {1})%]", ppd_od.ToString("hh\\:mm"), ppd_do.ToString("hh\\:mm"));
					}
				}
				if (pd.Ppd_do != null) {
					if (interval.End.TimeOfDay > ppd_do) {
						return ReadGlobalResource.ZmenaTextu("[%Zadáno mimo pevnou pracovní dobu (Pevná pracovní doba {0} až {1})%]", ppd_od.ToString("hh\\:mm"), ppd_do.ToString("hh\\:mm"));
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Same comma-padded membership test as in GetValidaceMessage against the
		/// BenefitniVolnoKody parameter.
		/// </summary>
		public static bool IsKodBV(int kod) {
			string kBV = Parametry.ParametrCti("BenefitniVolnoKody");
			return !String.IsNullOrEmpty(kBV) && ("," + kBV + ",").IndexOf("," + kod.ToString() + ",") > -1;
		}

		[WFProperty]
		public decimal Kod {
			get {
				// Queries the active body row on every read; a request without one gives 0.
				return (decimal)GetKod(IdPoz);
			}
		}
		#endregion pro TAsWorkflPozPlus
		#endregion Typované metody

		#region WED

		internal static readonly string KeyFloatingPuldenPredZapis1 = "pulden_predzapis1";
		internal static readonly string KeyFloatingPuldenZapsan1 = "pulden_zapsan1";
		internal static readonly string KeyFloatingPuldenPredZapis2 = "pulden_predzapis";
		internal static readonly string KeyFloatingPuldenZapsan2 = "pulden_zapsan";

		/// <summary>
		/// Checks, only for this one customer identifier, whether the request directly touches a
		/// WED absence on the previous or next shift day, excluding the request itself. A WED code
		/// spanning more than one day is rejected at once. If both neighbours match, the message
		/// for the following shift wins because it is assigned last. The result is translated with
		/// Preloz.
		/// </summary>
		public static string NavaznostWed(int? kod, bool dovol, int id_poz, decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do) {
			if (!Zakaznik.IsCurrent("J&T GROUP")) {
				return string.Empty;
			}
			bool SKUprava = ParametryDochazky.WelnetixSKUprava;
			string result = string.Empty;
			List<int> kody_wed = (new AlriDor.Dochazka.ParametryDochazky()).GetKodyWed();
			List<int> kody_nenavaz = (new AlriDor.Dochazka.ParametryDochazky()).GetKodyProNenavazovaniWED();
			// With WelnetixSKUprava only a non-empty WED list is required; otherwise the check
			// also stops for a non-vacation request whose code is not a WED code.
			if (SKUprava) {
				if (kody_wed.Count == 0) {
					return result;
				}
			} else if (kody_wed.Count == 0 || !dovol && kod.HasValue && !kody_wed.Contains(kod.Value)) {
				return result;
			}
			Func<DateTime, decimal, short, int?, List<workfl_absence>> getAbsence = (fdatum, fos_cislo, fcislo_pom, fid_poz) => {
				return workfl_absence.Retrieve(fdatum, fos_cislo, fcislo_pom, fid_poz, true);
			};
			Func<DateTime, decimal, short, PredchazejiciNeboNasledujiciSmenaEnum, DateTime?> getDatumSmeny = (fdatum, fos_cislo, fcislo_pom, typ) => {
				return (new PracdnySvatky(fos_cislo, fcislo_pom, fdatum, false, typ)).GetDatumSmeny();
			};
			string pred = "Absence bezprostředně navazuje na WED " + (SKUprava ? " nebo WED na absenci" : " nebo dovolenou");
			string nasl = "Absence bezprostředně předchází WED " + (SKUprava ? " nebo WED na absenci" : " nebo dovolenou");
			if (kod.HasValue && kody_wed.Contains(kod.Value) && dat_od != dat_do) {
				return "O WED nelze žádat na více dní";
			}
			// The previous shift date comes from PracdnySvatky; absences on that date are read
			// without the current request and matched against the WED codes, and with
			// WelnetixSKUprava also against the non-chaining codes.
			DateTime? predch = getDatumSmeny(dat_od, os_cislo, cislo_pom, PredchazejiciNeboNasledujiciSmenaEnum.PredchazejiciSmena);
			if (predch != null) {
				List<workfl_absence> strpoz = getAbsence((DateTime)predch, os_cislo, cislo_pom, id_poz);
				int idxpoz = -1;
				// For vacation only WED entries covering that date count; otherwise WED or
				// non-chaining entries count, and only when the request's own code is WED, or
				// non-chaining under WelnetixSKUprava.
				if (dovol) {
					idxpoz = strpoz.FindIndex(aa => aa.dch_kod != null && kody_wed.Contains((int)aa.dch_kod)
									&& aa.dat_od <= predch && aa.dat_do >= predch);
				} else if ((kod != null && kody_wed.Contains(kod.Value)) || (SKUprava && kody_nenavaz.Contains(kod.Value))) {
					idxpoz = strpoz.FindIndex(aa => (kody_wed.Contains((int)aa.dch_kod) || kody_nenavaz.Contains((int)aa.dch_kod))
									&& aa.dat_od <= predch && aa.dat_do >= predch);
				}
				if (idxpoz > -1) {
					result = pred;
				}
			}
			// The same test is repeated for the first shift after the end date.
			DateTime? nasled = getDatumSmeny(dat_do, os_cislo, cislo_pom, PredchazejiciNeboNasledujiciSmenaEnum.NasledujiciSmena);
			if (nasled != null) {
				List<workfl_absence> strpoz = getAbsence((DateTime)nasled, os_cislo, cislo_pom, id_poz);
				int idxpoz = -1;
				if (dovol) {
					idxpoz = strpoz.FindIndex(aa => aa.dch_kod != null && kody_wed.Contains((int)aa.dch_kod)
									&& aa.dat_od <= nasled && aa.dat_do >= nasled);
				} else if ((kod != null && kody_wed.Contains(kod.Value)) || (SKUprava && kody_nenavaz.Contains(kod.Value))) {
					idxpoz = strpoz.FindIndex(aa => (kody_wed.Contains((int)aa.dch_kod) || kody_nenavaz.Contains((int)aa.dch_kod))
									&& aa.dat_od <= nasled && aa.dat_do >= nasled);
				}
				if (idxpoz > -1) {
					result = nasl;
				}
			}
			return result.Preloz();
		}

		#endregion WED
	}
}
