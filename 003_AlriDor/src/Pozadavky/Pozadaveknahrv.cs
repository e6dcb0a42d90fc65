/*
 * Implements the workflow request of type "nahrv", whose user messages describe it as náhradní
 * volno, with doba kept in minutes. Insert creates the header through the base class and adds
 * version 1 of the body inside a transaction. Update adds a new body version and archives the
 * others. Retrieve reads the single live body and process row back for Validate, the text builders
 * and display. Validation checks the closed period, overlaps, the planning calendar and,
 * optionally, an overtime balance. On workflow events, the actions zapsat and smazat_plan,
 * ZmenaStavuRouter and Delete write or remove attendance, absence and plan records, mostly only
 * when the portal parameter ZapisNVKod holds a positive code.
 */
namespace AlriDor.Pozadavky
{
    using AlriDor.Data;
    using AlriDor.Email;
    using AlriDor.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.ComponentModel;
    using System.Linq;
    using AlriDor.Funkce;
    using AlriDor.Dochazka;
    using AlriDor.Obecne;
    using AlriDor.Security;

    /// <summary>
    /// Request handler for type "nahrv". It has one processing phase (pocFazi), is always
    /// expirable, and registers two extra exe actions on top of the base ones.
    /// </summary>
    [AuthorAttribute("XY", "10.3.2010")]
	[DataObject()]
	public class Pozadaveknahrv : PozadavekZpracovaniAbstract
    {
        #region konstruktory
        public Pozadaveknahrv() : base() { }

        public Pozadaveknahrv(Int32 id_poz) : base(id_poz) { }
        #endregion    

        #region override-properties
        public override bool Expirovatelny { get { return true; } }
        #endregion

        /// <summary>
        /// Builds a fixed-schema table and fills at most one row from the first row of a join of
        /// header, non-archived body and non-archived, non-'diskuse' process rows. It returns an
        /// empty table when nothing matches, and callers here read Rows[0] directly. As a side
        /// effect it sets IdPoz to the requested id.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            IdPoz = id_pozadavku;
            // The state list is loaded once so that the raw stav code and phase can be turned into
            // display text below.
            WorkflowStavy stavy = new WorkflowStavy(id_pozadavku, false);
            int doba_hod;
            int doba_min;
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(Int32));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("doba", typeof(int));
            dt.Columns.Add("doba_hod", typeof(int));
            dt.Columns.Add("doba_min", typeof(int));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            dt.Columns.Add("storno", typeof(string));
            dt.Columns.Add("stornovatelny", typeof(bool));
            dt.Columns.Add("storno_url", typeof(string));
            // Columns are read by ordinal below, so this select order must stay in step with the
            // GetNullOrData indexes. For example, 6 is the body's datum, 10 is the process datum,
            // 11 is zapsal, 13 is faze and 15 is sys_stav.
            string prikaz = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, datum_od,  workfl_body.datum, workfl_body.doba, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_hl.storno, workfl_proc.sys_stav " +
                            " from workfl_hl, workfl_body, workfl_proc " +
                            " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
                            " and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse' " +
                            " and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            IDataReader dr = null;
            try// block try-finally zajistuje uzavření kurzoru v pripade chyby (napr. snad bych do ZE mel zadat kod, na ktery nemam pravo, ...) 
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                // Only the first reader row is used; if the join returns several process rows, the
                // rest are ignored.
                if (dr.Read())
                {
                    // A null personal number becomes 0. That value also takes part in the
                    // stornovatelny comparison below.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1) ?? 0;
                    DataRow dtr = dt.Rows.Add();
                    dtr["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    dtr["os_cislo"] = os_cislo;
                    dtr["typ"] = GetNullOrData.GetDbString(dr, 2);
                    dtr["agenda"] = GetNullOrData.GetDbString(dr, 3);
                    dtr["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    dtr["datum_od"] = GetNullOrData.GetDbDateTime(dr, 5);
                    // The table's "datum" column holds the body's datum, while "vyriz_datum" holds
                    // the process row's datum.
                    dtr["datum"] = GetNullOrData.GetDbDateTime(dr, 6);
                    int doba = GetNullOrData.GetInt32(dr, 7, 0);
                    dtr["doba"] = doba;
                    // Splits the minute count into hours and minutes for the edit form; Update
                    // later recombines them as hours*60 + minutes.
                    Funkce.Cas_na_min.GetCas(doba, out doba_hod, out doba_min);
                    dtr["doba_hod"] = doba_hod;
                    dtr["doba_min"] = doba_min;
                    string duvod = GetNullOrData.GetString(dr, 8, "").Trim(); //In. misto dr["duvod"].ToString() kvuli pripadnym null hodnotam
                    dtr["duvod"] = duvod;
                    // Phase is read before the state because the state's display text depends on
                    // both.
                    int faze = GetNullOrData.GetInt32(dr, 13, 0);
                    string stav = GetNullOrData.GetString(dr, 9).Trim();
                    dtr["stav"] = stavy.GetStavText(stav, faze);
                    dtr["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 12);
                    dtr["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 10);
                    // The process row's zapsal number is turned into a display name for the user
                    // who handled the step.
                    dtr["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 11).Value);
                    dtr["faze"] = faze;
                    // Storno flag 1 shows the storno text; any other value leaves the column
                    // empty.
                    int storno = GetNullOrData.GetInt16(dr, 14, 0);
                    dtr["storno"] = (storno == 1 ? StornoText(true) : "");
                    // Defaults to false. It becomes true only when the type is stornovatelny, the
                    // request is not already cancelled, the process sys_stav is "o", and the
                    // requester is the current or represented user. storno_url is filled only in
                    // that branch and is otherwise DBNull.
                    dtr["stornovatelny"] = false;
                    if (this.Stornovatelny && storno == 0)
                    {
                        string sys_stav = GetNullOrData.GetString(dr, 15, "").SafeTrim();
                        dtr["stornovatelny"] = (sys_stav == "o" && os_cislo == Globals.OsCisloAktUserNeboZastupovany);
                        dtr["storno_url"] = this.StornoURL;
                    }
                }
            }
            finally
            {
                // Runs even when reading throws, so the reader is closed and disposed on every
                // path.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }

            return dt;
        }
        /// <summary>
        /// Validace zadavaneho pozadavku
        /// </summary>
        /// <param name="stav">text stavu, ktery chce uzivatel zadat - text se pouzije u chybovych hlasek.</param>
        /// <returns>stav != null  - validace selhala, hodnota stav obsahuje text chyby
        ///          stav == null  - validace byla uspesna
        /// </returns>
        public override ValidacePozadavku Validate(string stav)
        {
            // Base validation always runs. The extra checks run only for a saved request (IdPoz >
            // 0), so an unsaved one gets only the base result.
            ValidacePozadavku validace = base.Validate(stav);
            if (IdPoz > 0)
            { 
                WorkflowMaster wm = new WorkflowMaster(IdPoz, "nahrv", null);
                // Finds the system state of the state the user is moving to; GetValidaceMessage
                // skips every check when this is "s".
                string sys_stav = wm.StavyAkt.Stavy.Where(aa => aa.stav == stav).FirstOrDefault().sys_stav;
                // A fresh instance reloads the saved request, so this instance's own fields are
                // not overwritten by Retrieve.
                DataTable poz = new Pozadaveknahrv().Retrieve(IdPoz);
                decimal os_cislo = System.Convert.ToDecimal(poz.Rows[0]["os_cislo"]);
                short cislo_pom = Convert.ToInt16(poz.Rows[0]["cislo_pom"]);
                DateTime datum = System.Convert.ToDateTime(poz.Rows[0]["datum"]);
                int doba = 0;
                if (poz.Rows[0]["doba"] != DBNull.Value)
                    doba = Convert.ToInt32(poz.Rows[0]["doba"]);
                // Mode "R" is passed. The message is handed over whether it is empty (success) or
                // holds an error text.
                validace.AddErrorMessage(GetValidaceMessage("R", os_cislo, cislo_pom, IdPoz, datum, doba, sys_stav));
            }
            return validace;
        }

        /// <summary>
        /// Vraci text s chybovou hlaskou. Pokud se bude validovat vrati prazdny retezec
        /// </summary>
        /// <param name="mode">mod validace: I - insert, R - remove, U - update (pouzito nyni u validace v plan smeny)
        /// </param>
        /// <param name="sys_stav">
        /// pokud sys_stav == "s" musim provest kontrolu pro mazani pozadavku </param>
        public static string GetValidaceMessage(string mode, decimal os_cislo, short cislo_pom, int id_poz, DateTime datum, int doba, string sys_stav)
        {
            // The checks run in a fixed order and the first failure returns its translated text.
            // An empty string means every check passed, and sys_stav "s" returns empty at once.
            if (sys_stav == "s")
                return string.Empty;
            // Rejects a date before the employee's current open attendance period.
            if (datum < Dch_Uzaverka.GetAktObdobi(os_cislo))
                return "Záznam nelze zadat do uzavřeného období".Preloz();
            // A zero code blocks the request type; a non-numeric parameter value makes
            // Convert.ToInt32 throw instead of returning this text.
            if (Convert.ToInt32(Parametry.ParametrCti("ZapisNVKod")) == 0)
                return "Pro využívání požadavku na náhradní volno je potřeba mít nastaven portálový parametr 'ZapisNVKod' na platný docházkový kód.".Preloz();

            int chybaPrekryvani = 0;
            // The overlap and daily-fund check gets the request's own id and uses datum as both
            // start and end, so it covers one day with doba minutes.
            if (!Pozadavek.PrekrivajiciPozadavky(id_poz, 0, "nahrv", os_cislo, cislo_pom, datum, datum, doba, null, null))
                chybaPrekryvani = 1;
            if (chybaPrekryvani > 0)
                return "Překrývající požadavky nebo překročen denní fond, nelze pokračovat".Preloz();

            if (datum < Dch_Uzaverka.GetAktObdobi(os_cislo))
                return "Záznam nelze zadat do uzavřeného období".Preloz();
            // Requires a planning calendar for the request date's year.
            if (!Pozadavek.PlanovaciKalendarExists(datum.Year, os_cislo))
                return "Nelze pokračovat. Kontaktujte mzdovou účetní. Nevyplněn plánovací kalendář pro následující rok".Preloz();
            // The balance check runs only when NV_KONTROLA_CERPANI is nonzero, and its own message
            // is returned unchanged.
            if (ParametryDochazky.NV_KONTROLA_CERPANI != 0)
            {
                string mess;
                if (! KontrolujCerpaniNV(id_poz, datum, os_cislo, cislo_pom, doba, out mess))
                {
                    return mess;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Ziskame podle workflow intervaly s dobou (interval pokud je nastavena, pokud ne tak pouze datum_od a datum_do 
        /// </summary>
        /// <param name="interval"></param>
        public static void GetIntervalyDoby(int id_poz, out List<IntervalDoba> interval)
        {
            // Reads the first non-archived body row for the request. A missing datum_do makes the
            // range a single day. Each day returned by PracdnySvatky with a non-null length then
            // gets an interval of that day carrying the whole doba, so doba 120 over three such
            // days gives three 2-hour entries. A zero doba yields an empty list.
            interval = new List<IntervalDoba>();
            string sqlIntervaly =
            "select H.os_cislo, H.cislo_pom, B.datum_od, B.datum_do,B.doba from workfl_hl H, workfl_body B " +
            "where (B.archiv<>'a' OR B.archiv IS NULL) and H.id_poz=B.id_poz " +
            " and H.id_poz=@id_poz";
            ParametryPrikazu par = new ParametryPrikazu() { new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz) };
            // These defaults stay in place when no row is found, and PracdnySvatky is then still
            // called with person 0, relation -1 and default dates.
            decimal os_cislo = new decimal();
            short cislo_pom = -1;
            DateTime datum_od = new DateTime();
            DateTime datum_do = new DateTime();
            TimeSpan cas = new TimeSpan();
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlIntervaly, par))
            {
                if (dr.Read())
                {
                    os_cislo = GetNullOrData.GetDecimal(dr, 0) ?? 0;
                    cislo_pom = GetNullOrData.GetInt16(dr, 1) ?? -1;
                    datum_od = GetNullOrData.GetDateTime(dr, 2) ?? new DateTime();
                    datum_do = GetNullOrData.GetDateTime(dr, 3) ?? new DateTime();
                    if (datum_do == new DateTime())
                        datum_do = datum_od;
                    // The stored minutes become a TimeSpan; null counts as zero, and zero
                    // suppresses every interval below.
                    cas = TimeSpan.FromMinutes(GetNullOrData.GetInt32(dr, 4) ?? 0);
                }
            }
            

            PracdnySvatky pracdny_svatky = new PracdnySvatky(os_cislo, cislo_pom, datum_od, datum_do, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
            foreach (StrDelkySmen strDelkySmen in pracdny_svatky.Get().Ddny)
            {
                if (strDelkySmen.Delka != null) //nemuze byt null ale pro jistotu testuju
                {
                    IntervalDoba interval_doba = new IntervalDoba();
                    interval_doba.Interval.Start = strDelkySmen.Datum;
                    interval_doba.Interval.End = strDelkySmen.Datum;
                    // Unlike the other overload, zero-length days are still added here as long as
                    // the duration is nonzero.
                    if (cas != new TimeSpan())
                    {
                        interval_doba.Doba = cas;
                        interval.Add(interval_doba);
                    }
                }
            }
        }

        /// <summary>
        /// Ziskame podle nahrazeni pracovni doby intervaly s dobou (interval pokud je nastavena, pokud ne tak pouze datum_od a datum_do)
        /// Nahrazeni pracovni doby ma nastavenou konstantu kodu na NV proto ji zde nezadavam ale cerpam primo z patricnych sekci.
        /// Vychazim z metody GetIntervalyDoby()
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="ad_od"></param>
        /// <param name="ad_do"></param>
        /// <param name="doba"></param>
        public static List<IntervalDoba> GetIntervalyDoby(decimal adc_os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do, TimeSpan doba)
        {
            // The code from ZapisNVKod is wrapped once and attached to every interval as its
            // attendance code.
            int kodNV = Convert.ToInt32(Parametry.ParametrCti("ZapisNVKod"));
            ParametryDochazky parametry_dochazky = new ParametryDochazky();
            DchKod kod_nahrazeni = new DchKod(kodNV);            

            List<IntervalDoba> interval = new List<IntervalDoba>();
            // Both ends are cut to whole dates before the working days and holidays are fetched.
            StrPracdnySvatky pracdny_svatky = PracdnySvatky.Get(adc_os_cislo, cislo_pom, ad_od.Date, ad_do.Date);

            foreach (StrDelkySmen strDelkySmen in pracdny_svatky.Ddny)
            {
                if (strDelkySmen.Delka != null) //nemuze byt null ale pro jistotu testuju pokud je 0 hod (svatek) tak se nezadava TNV
                {
                    // Only days with a positive length get an interval, and each one receives the
                    // full doba passed in.
                    if (strDelkySmen.Delka > 0)
                    {
                        interval.Add(new IntervalDoba(strDelkySmen.Datum, strDelkySmen.Datum, doba, kod_nahrazeni));
                    }
                }
            }
            return interval;
        }

        /// <summary>
        /// Vlozi novy pozadavek
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="datum_od"></param>
        /// <param name="doba"></param>
        /// <param name="duvod"></param>
        /// <param name="vyridit_do"></param>
        /// <param name="adresat"></param>
        [DataObjectMethod(DataObjectMethodType.Insert)]
		public static void Insert(ref int id_poz, DateTime datum_od, int doba, string duvod, DateTime? vyridit_do, decimal adresat)
		{
            // Cleans the reason text before it is stored.
            duvod = InputChecker.Text(duvod, "duvod");
			// A default DateTime counts as "not given". A missing deadline then falls back to
			// datum_od, so the deadline is never stored as null.
			if( vyridit_do == new DateTime() )
				vyridit_do = null;
			if( vyridit_do == null )
				vyridit_do = datum_od;
            // The accounting period is the first day of datum_od's month; for example, day 17 of a
            // month becomes day 1 of that month.
            DateTime obdobi = new DateTime(datum_od.Year, datum_od.Month, 1);
			// The {0} slot for id is left for InsertWithSerial, which is given the table and its
			// key column. A new request always starts at verze 1.
			string insert_body = "insert into workfl_body (id, id_poz, verze, datum_od, " +
				"doba, duvod, vyridit_do, obdobi, datum, zapsal) values({0}, @id_poz, 1, @datum_od, " +
				"@doba, @duvod, @vyridit_do, @obdobi, @datum, @zapsal)";

            string stav = string.Empty;
			int? verze = null;
            // The header is created before the transaction is opened, because the id_poz, initial
            // stav and verze it returns feed the body row and the first workflow step. The payroll
            // account comes from the employment relation valid on datum_od.
            decimal vydal = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
            Prac_pom.Platny_Pomer_Den(vydal, datum_od, out short mzdovy_ucet);
            id_poz = PozadavekZpracovaniAbstract.Workfl_hl_insert("nahrv", vydal, mzdovy_ucet, "workfl_body", ref stav, ref verze, null, null);

            ParametryPrikazu parametry = new ParametryPrikazu() {
                new VelmeZoInt32("id_poz", id_poz),
                new VelmeZoDatum("datum_od", datum_od),
                new VelmeZoInt32("doba", doba),
                new VelmeZoString("duvod", duvod),
                new VelmeZoDatum("vyridit_do", vyridit_do),
                new VelmeZoDatum("obdobi", obdobi),
                new VelmeZoDatum("datum", DateTime.Today),
                new VelmeZoString("zapsal", Globals.OsCisloAktUser) };

            // The body row and the first workflow step are committed together; any exception rolls
            // both back and is rethrown.
            using (SqlPrikaz.CreateConnectionWithTrans())
			{
				try
				{ 
                    SqlPrikaz.InsertWithSerial(insert_body, "workfl_body", "id", true, parametry);

					#region SchvalovaciProcesWorkflow
					// Starts the approval process in the initial state returned by the header
					// insert, addressed to adresat.
					WorkflowProces.KrokProcesu(id_poz, stav, adresat, null, "");
					#endregion SchvalovaciProcesWorkflow

					SqlPrikaz.Commit();
				}
				catch
				{
					SqlPrikaz.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// The doba argument is overwritten by doba_hod*60 + doba_min, so 2 h and 30 min gives 150;
		/// null minutes give whole hours. A new body version is inserted and every other body row
		/// of the request is archived, which leaves exactly one live row for Retrieve.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(int id_poz, DateTime datum_od, int doba, string duvod, DateTime? vyridit_do, int doba_hod, int? doba_min)
		{
            duvod = InputChecker.Text(duvod, "duvod");
			// Same deadline rules as Insert: a default or null date becomes datum_od.
			if( vyridit_do == new DateTime() )
				vyridit_do = null;
			int verze = 0;
			if( vyridit_do == null )
				vyridit_do = datum_od;
			doba = doba_hod * 60;
			if( doba_min != null )
			{
				doba += (int)doba_min;
			}
            DateTime obdobi = new DateTime(datum_od.Year, datum_od.Month, 1);

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // With no body rows the scalar defaults to 0, so the first version becomes 1;
                    // otherwise it is the highest version plus one.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
					verze++;

					string insert_body = "insert into workfl_body (id, id_poz, verze, datum_od, " +
						" doba, duvod, vyridit_do, obdobi, datum, " +
                        " zapsal) values({0}, @id_poz, @verze, @datum_od, @doba, @duvod, @vyridit_do, @obdobi, @datum, @zapsal)";
                    ParametryPrikazu parametry = new ParametryPrikazu() {
                        new VelmeZoInt32("id_poz", id_poz),
                        new VelmeZoInt32("verze", verze),
                        new VelmeZoDatum("datum_od", datum_od),
                        new VelmeZoInt32("doba", doba),
                        new VelmeZoString("duvod", duvod),
                        new VelmeZoDatum("vyridit_do", vyridit_do),
                        new VelmeZoDatum("obdobi", obdobi),
                        new VelmeZoDatum("datum", DateTime.Today.Date),
                        new VelmeZoString("zapsal", Globals.OsCisloAktUser) };
					// The serial id of the new row is kept so that the archiving step can exclude
					// it.
					long id_workfl_body = SqlPrikaz.InsertWithSerial(insert_body, "workfl_body", "id", true, parametry);

					// Archiving runs after the insert so that the new id is known. Reversing the
					// order would leave either no live row or two.
					string update_body = "update workfl_body set archiv='a' " + 
						" where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(id_workfl_body);

					SqlPrikaz.ExecuteNonQuery(update_body, true);
					SqlPrikaz.Commit();
				}
				catch
				{
					SqlPrikaz.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// The workflow exe action "zapsat" does nothing unless ZapisNVKod is positive. Parameter
		/// NVSchvaleno then picks the target: "d" writes an attendance time record, "a" inserts an
		/// absence record, and any other value writes nothing.
		/// </summary>
		public void zapsat(object sender, Str_pozadavek poz)
		{
			int kodNV = Convert.ToInt32(Parametry.ParametrCti("ZapisNVKod"));
			if (kodNV > 0)
			{
                // Period is the first day of the request month. It is used to find the employment
                // relation when the header has none, and for the absence row.
                DateTime _obdobi = poz.TeloPozadavku.datum_od.Value;
                _obdobi = new  DateTime(_obdobi.Year, _obdobi.Month, 1);
				short cislo_pom = -1;
                if (poz.Hlavicka.cislo_pom != null)
                    cislo_pom = (short)poz.Hlavicka.cislo_pom;
                else
					cislo_pom = Prac_pom.Platny_Pomer(poz.Hlavicka.os_cislo, _obdobi);
				string NVSchvaleno = Parametry.ParametrCti("NVSchvaleno");
				if (NVSchvaleno == "d")
				{
                    // Stops when attendance transfer is not enabled for this person and relation.
                    if (!PrenosDochazky.ProvadetPrenos(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom))
                        return;
					StrKalendarDen strKalendarR = new StrKalendarDen();
					List<StrKalendarDen> tnv_load = new List<StrKalendarDen>();
					strKalendarR.Kod = kodNV;
					// Minutes become decimal hours for the attendance entry, so 90 minutes gives
					// 1.5.
					strKalendarR.Hodiny = ((decimal)poz.TeloPozadavku.doba) / 60;
					tnv_load.Add(strKalendarR);
                    // For one configured customer, existing entries with this code on the request
                    // day are deleted first, so the new record replaces rather than adds.
                    if (Zakaznik.IsCurrent("NORVAVIO"))
                    {
                        Dch_Casy.DbDelete(poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value, (short) strKalendarR.Kod);
                    }
                    // Stays an empty day description when PracdnySvatky returns no days.
                    StrDelkySmen strSvatky = new StrDelkySmen();
                    StrPracdnySvatky strPracdnySvatky = PracdnySvatky.Get(poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value,
                                                                     poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_od.Value.PrvniDen(), poz.Hlavicka.cislo_pom);
                    if (strPracdnySvatky.Ddny.Count > 0)
                    {
                        strSvatky = strPracdnySvatky.Ddny[0];
                    }
                    Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, cislo_pom, poz.TeloPozadavku.datum_od.Value,
                                                tnv_load, strSvatky);
                }
                else if (NVSchvaleno == "a")
                {
                    ParametryDochazky parametry_dochazky = new ParametryDochazky();
                    // The payroll code for KodNV1 must be positive, or no absence is written.
                    int tnvKod = parametry_dochazky.GetMzdovyKod1(Globals.DchKody.KodNV1);
                    if (tnvKod > 0)
                    {
                        decimal hod = ((decimal)poz.TeloPozadavku.doba) / 60;
                        StrPracdnySvatky strPS = PracdnySvatky.Get(poz.Hlavicka.os_cislo, cislo_pom, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_od.Value, _obdobi);
                        // Dny is the hours divided by the day's Prhod value, so 4 hours against 8
                        // gives 0.5. Both date bounds are the single request day.
                        str_absence pomA = new str_absence()
                        {
                            Os_cislo = poz.Hlavicka.os_cislo,
                            Cislo_pom = cislo_pom,
                            Kod = (short)tnvKod,
                            Dat_od = poz.TeloPozadavku.datum_od,
                            Dat_do = poz.TeloPozadavku.datum_od,
                            Zpet_propl = "n",
                            Zdroj = "w",
                            Datum = _obdobi,
                            Dny = hod / strPS.Prhod.Value,
                            Hodiny = hod,
                            Id_poz = poz.Hlavicka.id_poz
                        };
                        // Requests with zero hours create no absence row.
                        if (hod > 0)
                        {
                            absence.Insert(pomA);
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Returns false with a message when this request would overdraw the balance. rozdil is the
        /// summed month overtime, plus today's shortfall, minus this request's doba, minus doba of
        /// other live requests from the month start to year end. For example, 600 overtime, 360
        /// used and 300 requested give -60, which fails and reports 60.
        /// </summary>
        public static bool KontrolujCerpaniNV(int id_poz, DateTime ld_den, decimal os_cislo, short cislo_pom, int poz_cerpani, out string mess)
        {
            bool result = true;
            mess = string.Empty;
            
            #region kontrola prescasu
            int celkem_hod_pres = 0;
            int maximalni_pres = 0;
            // Overtime rows of the request's month that were not paid out; null hour values are
            // skipped.
            DataTable dt_pres = RozdeleniPrescasu.GetPrescasyPodnechBezProplacenych(PrescasyZdrojVolani.Rozdeleni, new DateTime(ld_den.Year, ld_den.Month, 1), os_cislo, cislo_pom,out maximalni_pres);
            for (int i = 0; i < dt_pres.Rows.Count; i++)
            {
                if (dt_pres.Rows[i]["hodiny"] != DBNull.Value)
                {
                    celkem_hod_pres += Convert.ToInt32(dt_pres.Rows[i]["hodiny"]);
                }
            }
            
            // Only for a request dated today, the day's summary differences are summed; a negative
            // total such as -45 adds 45 to the overtime side.
            if (ld_den.Date == DateTime.Now.Date)//testuju jestli je pozadavek na dnesek
            {
                TDataSet ds = new TDataSet();
                TDataTable dt_sumace = Dochazka.GetSumaci(ld_den, ld_den, os_cislo, cislo_pom, false, ref ds);
                int uleti = 0;
                foreach (DataRow dr in dt_sumace.Rows)
                {
                    if (dr["rozdil"] != DBNull.Value)
                    {
                        uleti += Convert.ToInt32(dr["rozdil"]);
                    }
                }
                if (uleti < 0)
                    celkem_hod_pres += Math.Abs(uleti);
            }
            #endregion


            #region kontrola cerpani jiz dane NV

            int celkem_hod_cerpani = 0;
            // The window for already used amounts runs from the first day of the request month to
            // 31 December of the same year.
            DateTime zacatek_mesice = 	ld_den.PrvniDen();
            DateTime konec_roku = new DateTime(zacatek_mesice.Year, 12, 31);
            // Counts other requests of this type for the same person and relation. They must have
            // non-archived header, body and process rows, must not be in 'diskuse', and must have
            // sys_stav other than "s". The person and relation are concatenated into the SQL text.
            string sqlStr =
                "select workfl_body.datum_od, workfl_body.doba  from workfl_hl, workfl_body, workfl_proc " +
                " where workfl_hl.id_poz=workfl_body.id_poz " +
                " and workfl_proc.id_poz=workfl_hl.id_poz " +
                " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                " and typ='nahrv' " +
                " and stav<>'diskuse'and sys_stav<>'s' " +
                " and workfl_hl.os_cislo=" + os_cislo.ToString() + " and workfl_hl.cislo_pom=" + cislo_pom.ToString() +
                " and (workfl_body.datum_od between " + SqlPrikaz.ValueToString(zacatek_mesice) + " and " + SqlPrikaz.ValueToString(konec_roku) + ")";
            // Nepocitat hodiny u pozadavku s NV, pokud je navazany na pozadavek stabs
            sqlStr +=
                " and workfl_hl.id_poz not in( select workfl_body.id_vazba " +
                "   from workfl_hl, workfl_body, workfl_proc " +
                "  where workfl_hl.id_poz=workfl_body.id_poz " +
                "    and workfl_proc.id_poz=workfl_hl.id_poz " +
                "    and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                "    and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                "    and typ = 'stabs' " +  
                "    and stav<>'diskuse' and sys_stav='o')";
            // Pokud se jedna o pozadavek pro editaci tak hodiny z tohoto pozadavku zde nechci k aktualnimu poctu pricitat ...
            if (id_poz > 0)
            {
                sqlStr += " and workfl_hl.id_poz <> " + id_poz.ToString();
            }
            // Sums doba of every matching row, treating null as 0.
            using(IDataReader dr2 = SqlPrikaz.ExecuteReader(sqlStr))
            {
                while (dr2.Read())
                {
                    celkem_hod_cerpani += GetNullOrData.GetInt32(dr2, 1) ?? 0;
                }
                dr2.Close();
            }

            // A result of zero or more passes and leaves the message empty.
            int rozdil = celkem_hod_pres - poz_cerpani - celkem_hod_cerpani;

            if (rozdil < 0)
            {
                result = false;
                string um = Cas_na_min.GetCas(Math.Abs(rozdil));
                mess = "Nelze uložit NV, došlo by k přečerpání o " + um;
            }

            #endregion
            return result;
        }

        #region override-metody
        /// <summary>
        /// This request type has a single processing phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// The workflow exe action "smazat_plan" removes planned-shift entries carrying the
        /// ZapisNVKod code for the requester's relation between datum_od and datum_do. It does
        /// nothing when the code is not positive.
        /// </summary>
        public void smazat_plan(object sender, Str_pozadavek poz)
        {
            DateTime od = poz.TeloPozadavku.datum_od.Value;
            DateTime doo = poz.TeloPozadavku.datum_do.Value;
            int kodNV = Convert.ToInt32(Parametry.ParametrCti("ZapisNVKod"));
            if (kodNV > 0)
            {
                // From all attendance codes, it keeps only those equal to the configured code, so
                // only matching plan entries are deleted.
                var ldKodyNvOs = PlanovaniSmen.GetDochKody("all").FindAll(x => x.kod == kodNV);
                PlanovaniSmen.DeleteRange(od, doo, new List<PlanovaniSmen.os_c_key> { new PlanovaniSmen.os_c_key(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value) }, ldKodyNvOs);
            }
        }

        

        /// <summary>
        /// The action list is zapsat, then smazat_plan, then the base actions; the Akce strings are
        /// the names of this class's methods zapsat and smazat_plan.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce akce = default(Str_workfl_akce);
                akce.Typ = Workfl_akce_typy.exe;
                akce.Akce = "zapsat"; // Mel by se uskutecnit pokud znami workflowProcsesu prechaze odpovidajicim a nadefinovanym stavem.

                List<Str_workfl_akce> akceList = new List<Str_workfl_akce>() { akce };
                akceList.Add(new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "smazat_plan" });
                akceList.AddRange(base.PropertiesAkce);
                return akceList;
            }
        }
        #endregion


        #region Public methods

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Placeholder keys are translated in place below. The code picks them by index, so
            // their order must stay fixed.
            string[] _msgs = {
                // 0 - KS Portál
                "[%KS Portál%]",
                // 1 - Žádost o náhradní volno
                "[%Žádost o náhradní volno%]",
                // 2 - Žádost o schválení
                "[%Žádost o schválení%]",
                // 3 - Žádám o náhradní volno
                "[%Žádám o náhradní volno%]",
                // 4 - na den
                "[%na den%]",
                // 5 - a počet hodin
                "[%a počet hodin%]",
                // 6 - Schválení požadavku
                "[%Schválení požadavku%]",
                // 7 - Vaše žádost o náhradní volno
                "[%Vaše žádost o náhradní volno%]",
                // 8 - byla schválena
                "[%byla schválena%]",
                // 9 - Zamítnutí požadavku
                "[%Zamítnutí požadavku%]",
                // 10 - byla zamítnuta
                "[%byla zamítnuta%]",
                // 11 - Diskuse
                "[%Diskuse%]",
            };
            for (int i = 0; i < _msgs.Length; i++)
            {
                _msgs[i] = Obecne.ReadGlobalResource.ZmenaTextu(_msgs[i]);
            }

            // Subject is the translated portal name and request name; the same request name also
            // heads the body.
            subject = _msgs[0] + ": " + _msgs[1];
            TMailBody mailBody;
            string pozadavek = _msgs[1];
            mailBody = new TMailBody(pozadavek, poz.Hlavicka.os_cislo);
            // Short date in the current culture, as in the detail lines below.
            string datum_pozadavek = (poz.TeloPozadavku.datum_od.Value).ToString("d");

            mailBody.Pozadavek = pozadavek + ": " + datum_pozadavek;

            // Exact "novy" or any state containing "opraven" asks for approval. Later branches
            // match substrings, so the first matching check wins.
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav.Contains("opraven"))
            {
                mailBody.Udalost = _msgs[2];
                mailBody.Detail = _msgs[3] + " " + _msgs[4] + " " + poz.TeloPozadavku.datum_od.Value.ToString("d") + " " + _msgs[5] + " " + Cas_na_min.GetCasString(poz.TeloPozadavku.doba) + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                mailBody.Udalost = _msgs[6];
                mailBody.Detail = _msgs[7] + " " + _msgs[4] + " " + poz.TeloPozadavku.datum_od.Value.ToString("d") + " " + _msgs[5] + " " + Cas_na_min.GetCasString(poz.TeloPozadavku.doba) + " " + _msgs[8] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                mailBody.Udalost = _msgs[9];
                mailBody.Detail = _msgs[7] + " " + _msgs[4] + " " + poz.TeloPozadavku.datum_od.Value.ToString("d") + " " + _msgs[5] + " " + Cas_na_min.GetCasString(poz.TeloPozadavku.doba) + " " + _msgs[10] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                mailBody.Udalost = _msgs[11];
                // The discussion text comes from this exact process row, looked up by its id.
                string duvod_pozadavek = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(duvod_pozadavek))
                    duvod_pozadavek = "";
                mailBody.Detail = duvod_pozadavek;
            }
            else
            {
                mailBody.Udalost = "";
            }

            if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                // The approval reason is read from the request's process row in state 'schvaleny',
                // and null becomes empty.
                string zschvaleno = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and stav = 'schvaleny'", "");
                if (string.IsNullOrEmpty(zschvaleno))
                    zschvaleno = "";
                mailBody.Duvod = zschvaleno;
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                string zamitnuto = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and stav = 'zamitnuty'", "");
                if (string.IsNullOrEmpty(zamitnuto))
                    zamitnuto = "";
                mailBody.Duvod = zamitnuto;
            }
            else
            {
                // Duvod is "!" in every state that is neither approved nor rejected.
                mailBody.Duvod = "!";
            }
            // Poznamka holds the live body's reason only for exact state "novy"; every other state
            // sets "!".
            if (poz.ProcesStav.stav == "diskuse")
            {
                mailBody.Poznamka = "!";
            }
            else if (poz.ProcesStav.stav == "novy")
            {
                string poznamka = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
                if (string.IsNullOrEmpty(poznamka))
                    poznamka = "";
                mailBody.Poznamka = poznamka;
            }
            else
            {
                mailBody.Poznamka = "!";
            }
            return mailBody;
        }

        /// <summary>
        /// Text is "dd.MM.yyyy-" followed by doba formatted by Cas_na_min.GetCas and then " h.".
        /// </summary>
        public static string BuildPozadavekText(DateTime dat_od, int doba)
        {
            return dat_od.ToString("dd.MM.yyyy") + "-" + Cas_na_min.GetCas(doba) + " h.";
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Uses the single live row from Retrieve, and a DBNull doba is treated as 0.
            DataTable dt = Retrieve(id_poz);
            int doba = dt.Rows[0]["doba"].Equals(DBNull.Value) ? 0 : (int)dt.Rows[0]["doba"];
            return BuildPozadavekText((DateTime)dt.Rows[0]["datum_od"], doba);
        }

        public override void Delete(long poz_id)
        {
            // Base deletion runs first; the header is then read to get the personal number for the
            // attendance cleanup.
            base.Delete(poz_id);
            workfl_hl whl = new workfl_hl();
            workfl_body wbody = new workfl_body();
            Str_workfl_hl str_whl = whl.NaplnStrukturu((int)poz_id);
            string doba = Cas_na_min.GetCasString(wbody.NaplnStrukturu((int)poz_id).doba);
            // Attendance time rows linked to this request id are removed only when ZapisNVKod is
            // positive.
            if (Convert.ToInt16(Parametry.ParametrCti("ZapisNVKod")) > 0)
            {
                Dch_Casy.DbDeleteBezDoplneni(str_whl.os_cislo, (int)poz_id);
            }
        }

        /// <summary>
        /// After the base routing, every state change adds a workfl_absence row. The row is a
        /// snapshot of the request day, hours, codes, state, system state, state text and the
        /// process row id.
        /// </summary>
        public override void ZmenaStavuRouter(object sender, Str_pozadavek poz)
        {

            base.ZmenaStavuRouter(sender, poz);

            DateTime _obdobi = poz.TeloPozadavku.datum_od.Value;
            _obdobi = new DateTime(_obdobi.Year, _obdobi.Month, 1);

            // The relation comes from the header, or, when it is null, from the relation valid in
            // the request month.
            short cislo_pom = -1;
            if (poz.Hlavicka.cislo_pom != null)
                cislo_pom = (short)poz.Hlavicka.cislo_pom;
            else
                cislo_pom = Prac_pom.Platny_Pomer(poz.Hlavicka.os_cislo, _obdobi);

            ParametryDochazky parametry_dochazky = new ParametryDochazky();
            int tnvKod = parametry_dochazky.GetMzdovyKod1(Globals.DchKody.KodNV1);
            decimal hod = ((decimal)poz.TeloPozadavku.doba) / 60;
            StrPracdnySvatky strPS = PracdnySvatky.Get(poz.Hlavicka.os_cislo, cislo_pom, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_od.Value, _obdobi);
            workfl_absence pomA = new workfl_absence() 
            {
                os_cislo = poz.Hlavicka.os_cislo,
                cislo_pom = cislo_pom,
                dch_kod = (int)Globals.DchKody.KodNV1,
                mzd_kod = tnvKod,
                dat_od = poz.TeloPozadavku.datum_od.Value,
                dat_do = poz.TeloPozadavku.datum_od.Value,
                cas_od = poz.TeloPozadavku.datum_od.Value,
                cas_do = poz.TeloPozadavku.datum_od.Value,
                doba = poz.TeloPozadavku.doba
            };
            // dny is set only when the day's Prhod is nonzero; otherwise it keeps its default, for
            // example on a holiday.
            if (strPS.Prhod != 0)
                pomA.dny = hod / strPS.Prhod.Value;
            pomA.hodiny = hod;
            pomA.id_poz = poz.Hlavicka.id_poz;
            pomA.stav = poz.ProcesStav.stav;
            pomA.sys_stav = poz.ProcesStav.sys_stav;
            pomA.popis = WorkflowProces.GetStavText(poz.Hlavicka.id_poz, poz.ProcesStav.stav, poz.ProcesStav.faze);
            pomA.workfl_proc_id = poz.ProcesStav.id;

            workfl_absence.Insert(pomA, false);
        }

        #endregion
    }
}
