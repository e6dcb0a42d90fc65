/*
 * Manages a workflow request that records an employee's hours on projects for one month, and the
 * activities under each project. Retrieve, Insert and Update read and write the request header and
 * its versioned workfl_body rows. The project-hour and activity rows are edited in a session list
 * under the key "DobaNaProj". Every in-memory save recalculates project totals and checks them
 * against the monthly working-hours fund. Save then writes that list to the database and removes
 * it from the session. The class also adds two workflow actions, deletes linked project rows with
 * the request, and builds the notification mail text for each workflow state.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls.Expressions;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Email;
using AlriDor.Projekty;
using AlriDor.Obecne;
using AlriDor.Extensions;
using DobaNaProj = AlriDor.Projekty.Projekty.DobaNaProj;
using CinnNaProj = AlriDor.Projekty.Projekty.CinnNaProj;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Workflow request of type "dobanaproj". Its static methods serve as data-object Select,
    /// Insert and Update methods for a data-bound page, and the ...Mem methods keep uncommitted
    /// edits in the session until Save is called.
    /// </summary>
    [DataObject]
    public class Pozadavekdobanaproj : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Parameterless constructor, needed where the type is created without a request id.
        /// </summary>
        public Pozadavekdobanaproj() { }
        /// <summary>
        /// Binds the instance to an existing request id through the base class.
        /// </summary>
        public Pozadavekdobanaproj(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Reports this request type as one that can expire.
        /// </summary>
        public override bool Expirovatelny
        {
            get { return true; }
        }

        /// <summary>
        /// The request goes through a single workflow phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Adds the two executable actions "zapsat" and "predvyplnit" in front of the actions the
        /// base class supplies. Their names match the instance methods of the same names below.
        /// </summary>
        public override System.Collections.Generic.List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                List<Str_workfl_akce> Akce = new List<Str_workfl_akce>() 
                { 
                    new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "zapsat" },
                    new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "predvyplnit" }
                };
                // The base actions are appended after this type's own two, so the two come first
                // in the returned list.
                Akce.AddRange(base.PropertiesAkce);
                return Akce;
            }
        }

        /// <summary>
        /// Returns a resource marker that ReadGlobalResource.ZmenaTextu-style translation turns
        /// into the request's display text. It is the same for every request.
        /// </summary>
        public static string BuildPozadavekText()
        {
            return "[%doba na proj.%]";
        }

        /// <summary>
        /// Ignores the id and returns the same static marker text.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            return BuildPozadavekText();
        }
        /// <summary>
        /// Loads the request header, its current workfl_body row and its process row into a one-row
        /// DataTable. The table is empty when the query finds nothing.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Retrieve(int id_pozadavku)
        {
            // Used below to turn the process state and phase into display text.
            WorkflowStavy wfStavy = new WorkflowStavy(id_pozadavku);
            // osCislo is never read after this. Retrieve fills the employee number from the query
            // instead.
            decimal osCislo = Globals.OsCislo;
            // Default value only. It is overwritten from the body row when a row is found.
            DateTime obdobi = Globals.AktObdobi;
            string sysStav = "";

            // The schema is built by hand so a page can bind to these column names even when no
            // row is returned.
            DataTable tab = new DataTable();
            tab.Columns.Add("id_poz", typeof(int));
            tab.Columns.Add("os_cislo", typeof(decimal));
            tab.Columns.Add("cislo_pom", typeof(short));
            tab.Columns.Add("typ", typeof(string));
            tab.Columns.Add("agenda", typeof(string));
            tab.Columns.Add("verze", typeof(string));
            tab.Columns.Add("faze", typeof(int));
            tab.Columns.Add("stav", typeof(string));
            tab.Columns.Add("vyriz_uzivatel", typeof(string));
            tab.Columns.Add("vyriz_datum", typeof(DateTime));
            tab.Columns.Add("datum", typeof(DateTime));
            tab.Columns.Add("obdobi", typeof(DateTime));
            tab.Columns.Add("jmeno", typeof(string));

            // Joins the header, the body row and the process row by id_poz. Rows with archiv = 'a'
            // are skipped in both workfl_body and workfl_proc. Update archives every older body
            // version, so only the newest version normally matches.
            string prikaz = 
                " SELECT workfl_hl.id_poz, workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, A.datum, A.duvod, " +
                   "workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, A.obdobi, workfl_proc.sys_stav, A.id, workfl_hl.cislo_pom " +
                " FROM workfl_hl, workfl_body A, workfl_proc " +
                " WHERE (A.archiv <> 'a' OR A.archiv IS NULL) " +
                " AND workfl_hl.id_poz = A.id_poz " +
                " AND workfl_hl.id_poz = workfl_proc.id_poz " +
                " AND (workfl_proc.archiv <> 'a' OR workfl_proc.archiv IS NULL) " +
                " AND workfl_hl.id_poz = " + SqlPrikaz.ValueToString(id_pozadavku);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                // Only the first joined row is read. Any further matches are ignored.
                if (dr.Read())
                {
                    // A null employee number becomes 0. The same value feeds both os_cislo and the
                    // jmeno display name.
                    decimal osCisl = GetNullOrData.GetDecimal(dr, 1, 0);
                    DataRow row = tab.Rows.Add();
                    sysStav = GetNullOrData.GetString(dr, 7, "").Trim();
                    row["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["os_cislo"] = osCisl;
                    row["cislo_pom"] = GetNullOrData.GetDbInt16(dr, 15);
                    row["typ"] = GetNullOrData.GetDbString(dr, 2);
                    row["agenda"] = GetNullOrData.GetDbString(dr, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    // Column 9 is workfl_proc.zapsal. It is converted to the surname and first
                    // name of the user who processed the step.
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 9).Value);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 10);
                    // A null phase becomes 0 before it is passed to the state-text lookup.
                    int procFaze = GetNullOrData.GetInt32(dr, 11, 0);
                    row["faze"] = procFaze;

                    row["stav"] = wfStavy.GetStavText(sysStav, procFaze);
                    row["jmeno"] = Pracovnik.OsCisloPrijmeniJmeno(osCisl);
                    string txt = GetNullOrData.GetString(dr, 13, "").Trim();
                    int faze = GetNullOrData.GetInt32(dr, 14, 0);
                    // Column 12 is the body row's obdobi. Save relies on this column to stamp new
                    // project rows with the request's month.
                    obdobi = (System.DateTime)GetNullOrData.GetDateTime(dr, 12);
                    row["obdobi"] = obdobi;
                }
            }
            finally
            {
                // The reader is closed and disposed even when the query or a column read throws.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }
            return tab;
        }

        /// <summary>
        /// Creates a new request in one transaction: the workflow header, version 1 of the body
        /// row, and the first process step addressed to adresat. Any failure rolls back all three.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, DateTime obdobi, DateTime vyridit_do, short cislo_pom, decimal adresat)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string id_proc = "";
                    int? pom_akce = null;
                    // Creates the header with type "dobanaproj" and returns the new request id
                    // through ref. It also fills id_proc, which the process step below needs.
                    id_poz = Workfl_hl_insert("dobanaproj", VydavatelProNovyPoz(), cislo_pom, "workfl_body", ref id_proc, ref pom_akce);

                    // The {0} placeholder is left for InsertWithSerial together with the table and
                    // key column names. datum_od and datum_do are the first and last day of the
                    // month in obdobi. For example, an obdobi in March gives 1 March to 31 March.
                    SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) values({0},"
                    + id_poz + ", 1,"
                    + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ","
                    + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + ","
                    + SqlPrikaz.ValueToString(vyridit_do) + ","
                    + SqlPrikaz.ValueToString(obdobi) + ","
                    + SqlPrikaz.ValueToString(DateTime.Today.Date) + ","
                    + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")"
                    , "workfl_body", "id");

                    // Runs after the body row exists, so the first process step is recorded
                    // against a complete request.
                    WorkflowProces.KrokProcesu(id_poz, id_proc, adresat, null, "");

                    // Committing only after all three writes keeps the header, the body and the
                    // process step together.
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
        /// Saves a changed month or deadline as a new body version instead of overwriting the
        /// current one, then archives every other version of the request.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(ref int id_poz, DateTime obdobi, DateTime vyridit_do)
        {
            int verze = 0;
            //k tomuto se nám hodí transakce
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Next version number is the current maximum plus one. For example, existing
                    // versions 1 and 2 give verze 3.
                    verze = (int)SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz);
                    verze++;
                    // The new row is inserted first so that its id is known and can be excluded
                    // from the archive update.
                    long new_id_body = SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) values({0},"
                             + id_poz + ","
                             + verze + ","
                             + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ","
                             + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + ","
                             + SqlPrikaz.ValueToString(vyridit_do) + ","
                             + SqlPrikaz.ValueToString(obdobi) + ","
                             + SqlPrikaz.ValueToString(DateTime.Today.Date) + ","
                             + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")"
                             , "workfl_body", "id");

                    // Marks every other body row of the request as archived. After this, Retrieve
                    // sees only the row just inserted.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and id<>" + SqlPrikaz.ValueToString(new_id_body));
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
        /// Loads project-hour rows either for an existing request (PozId &gt; 0) or, for a new
        /// request, for the current user's employee number and employment relation as of now.
        /// </summary>
        public static List<DobaNaProj> InitDobaNaProjektech(int PozId)
        {
            if (PozId > 0)
                return Projekty.Projekty.DobaNaProjektech(null, null, (decimal?)null, null, null, PozId, null, false);
            else
                return Projekty.Projekty.DobaNaProjektech(null, DateTime.Now, Globals.OsCisloPomer.OsCislo
                , Globals.OsCisloPomer.CisloPom, null, null, null, false);
        }

        /// <summary>
        /// Returns the non-deleted project-hour rows from the session. It returns an empty list
        /// when nothing has been stored yet.
        /// </summary>
        public static List<DobaNaProj> DobaNaProjektechMem()
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;

            Data = Data == null ? new List<DobaNaProj>() : Data;
            Data = Data.FindAll(x => x.Deleted == false);
            return Data;
        }

        /// <summary>
        /// Same save with the parameters in another order, taking the key as original_Id. It only
        /// forwards to the overload below.
        /// </summary>
        public static void SaveDobaNaProjektechMem(int? IdProj, decimal? Hod, string Poz
                                , int? original_Id, DateTime Obd, decimal OsCislo, short CisloPom)
        {
            SaveDobaNaProjektechMem(original_Id, IdProj, Hod, Poz, Obd, OsCislo, CisloPom);
        }

        /// <summary>
        /// Edits or adds a project-hour row in the session list, then recalculates totals and
        /// checks the monthly fund. If the fund is exceeded, the list is restored to its previous
        /// state and an exception is thrown.
        /// </summary>
        public static void SaveDobaNaProjektechMem(int? Id, int? IdProj, decimal? Hod, string Poz
                                        , DateTime Obd, decimal OsCislo, short CisloPom)
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
            // Snapshot of cloned rows, used to roll back the session list when the fund check
            // fails.
            List<DobaNaProj> OldValData = Data == null ? new List<DobaNaProj>() : Data.Select(x => x.Clone()).ToList();

            if (Data == null) { Data = new List<DobaNaProj>(); }

            // With neither a project nor a row id, nothing is changed and no fund check runs.
            if (IdProj != null || Id != null)
            {
                // Lookup is by project id when one is given, otherwise by row id. In both cases it
                // searches only non-deleted rows.
                int idx = -1;
                if (IdProj != null)
                {
                    // idx is a position in the filtered list of non-deleted rows, not in Data. The
                    // edits below re-apply the same filter, which keeps the order, so the index
                    // points at the same row.
                    idx = Data.FindAll(x => x.Deleted == false).FindIndex(x => x.IdProj == IdProj.Value);
                }
                else
                {
                    idx = Data.FindAll(x => x.Deleted == false).FindIndex(x => x.Id == Id.Value);
                }

                // Editace 
                if (idx > -1)
                {
                    if (IdProj != null)
                    {
                        Data.FindAll(x => x.Deleted == false)[idx].IdProj = IdProj.Value;
                    }
                    Data.FindAll(x => x.Deleted == false)[idx].Hod = Hod;
                    Data.FindAll(x => x.Deleted == false)[idx].Poz = Poz;
                }
                else // Novy zaznam
                {
                    DobaNaProj DataProj = new DobaNaProj();
                    // Unsaved rows get negative ids: minus (largest absolute id + 1) over all
                    // rows, deleted ones included. For example, ids 5, -2 and -6 give -7. Save
                    // uses a negative id to tell a new row from a stored one.
                    DataProj.Id = Data.Count > 0 ? (-1 * Data.Max(x => Math.Abs(x.Id) + 1)) : -1;
                    DataProj.IdProj = IdProj.Value;
                    DataProj.Hod = Hod;
                    DataProj.Poz = Poz;
                    DataProj.Deleted = false;
                    DataProj.OsCislo = OsCislo;
                    DataProj.CisloPom = CisloPom;
                    DataProj.Datum = Obd;
                    Data.Add(DataProj);
                }

                // The list is stored before _checkSums, because _checkSums reads and rewrites it
                // from the session.
                SessionInfo.SetVariable("DobaNaProj", Data);
                // With false, a project with no activity hours keeps the hours typed for it.
                _checkSums(false);
                // Re-read after _checkSums so the fund check uses the recalculated hours.
                Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
                if (Data != null && Data.Count > 0)
                {
                    // The total is summed over every row in the session list. The fund is taken
                    // for the month and the employee of the first row.
                    decimal? Hodiny = Data.Sum(x => x.Hod);
                    // Prhod from PracdnySvatky.Get for the whole month of the first row's Datum is
                    // the limit. For example, a fund of 160 with existing rows at 150 means adding
                    // 20 gives 170 and fails.
                    decimal? FondPrac = Funkce.PracdnySvatky.Get(Data[0].OsCislo
                        , Data[0].CisloPom
                        , Data[0].Datum.PrvniDen()
                        , Data[0].Datum.PosledniDen(), Data[0].Datum.PrvniDen()).Prhod;
                    if (Hodiny > FondPrac)
                    {
                        // Restores the pre-change snapshot and recalculates sums before throwing,
                        // so a failed save leaves the session as it was.
                        SessionInfo.SetVariable("DobaNaProj", OldValData);
                        _checkSums(false);
                        throw new System.Exception(ReadGlobalResource.ZmenaTextu("[%Při pokusu o vložení hodnoty Hodiny ({0} hodin) Suma na projektech ({1} hodin) přesáhla Fond ({2} hodin) %]"
                                        , Hod, Hodiny, FondPrac));

                    }
                }
            }
        }

        /// <summary>
        /// Soft-deletes a project-hour row by setting Deleted, so that Save can still delete the
        /// stored row from the database. Rows with a negative id are simply never written.
        /// </summary>
        public static void DeleteDobaNaProjektechMem(int? original_Id)
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
            DobaNaProj record = Data.FindAll(x => x.Deleted == false).Find(x => x.Id == original_Id);

            if (record != null)
            {
                record.Deleted = true;
            }
            // The same list object is stored back, so its deleted rows stay in the session for
            // Save.
            SessionInfo.SetVariable("DobaNaProj", Data);

            _checkSums(false);
        }

        /// <summary>
        /// Returns the non-deleted activities of the non-deleted project row whose Id is IdProjHod.
        /// It returns an empty list when no such row exists.
        /// </summary>
        public static List<CinnNaProj> CinnostiNaProjektechMem(int IdProjHod)
        {

            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;

            Data = Data == null ? new List<DobaNaProj>() : Data;
            Data = Data.FindAll(x => x.Deleted == false);
            var val = Data.Find(x => x.Id == IdProjHod);
            return val == null
                    ? new List<CinnNaProj>()
                    : val.Cinn.FindAll(x => x.Deleted == false);
        }

        /// <summary>
        /// Same save with the parameters in another order, taking the keys as original_ values. It
        /// only forwards to the overload below.
        /// </summary>
        public static void SaveCinnostiNaProjektechMem(decimal? Hod, string Nazev
                            , string Popis, int? original_Id, int? original_IdProjHod)
        {
            SaveCinnostiNaProjektechMem(original_Id, original_IdProjHod, Hod, Nazev, Popis);

        }

        /// <summary>
        /// Edits or adds an activity under a project row in the session. It then sets project hours
        /// from the activity sums and checks the monthly fund, rolling back and throwing when the
        /// fund is exceeded.
        /// </summary>
        public static void SaveCinnostiNaProjektechMem(int? Id, int? IdProjHod, decimal? Hod, string Nazev, string Popis)
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
            List<DobaNaProj> OldValData = Data == null ? new List<DobaNaProj>() : Data.Select(x => x.Clone()).ToList();

            Data = Data == null ? new List<DobaNaProj>() : Data;
            // Without a parent row id, or when the parent is not found, nothing is changed.
            if (IdProjHod.HasValue)
            {
                // The parent is looked up among all rows, including soft-deleted ones.
                DobaNaProj DataProj = Data.Find(x => x.Id == IdProjHod);

                if (DataProj != null)
                {
                    List<CinnNaProj> DataCinn = DataProj.Cinn;
                    // Editace 
                    int idx = -1;
                    if (Id.HasValue)
                    {
                        // Without Id, idx stays -1 and a new activity is added.
                        idx = DataCinn.FindAll(x => x.Deleted == false).FindIndex(x => x.Id == Id.Value);
                    }
                    if (idx > -1)
                    {
                        DataCinn.FindAll(x => x.Deleted == false)[idx].Id = Id.Value;
                        DataCinn.FindAll(x => x.Deleted == false)[idx].IdProjHod = IdProjHod.Value;
                        DataCinn.FindAll(x => x.Deleted == false)[idx].Nazev = Nazev;
                        DataCinn.FindAll(x => x.Deleted == false)[idx].Hod = Hod;
                        DataCinn.FindAll(x => x.Deleted == false)[idx].Popis = Popis;
                    }
                    else // Novy zaznam
                    {
                        CinnNaProj CinnacProj = new CinnNaProj();
                        // New activity ids are negative and unique across the activities of all
                        // project rows: minus (largest absolute id + 1). For example, activities
                        // with ids 3 and -4 give -5.
                        int? maxId = 0;
                        foreach (DobaNaProj curValue in Data)
                        {
                            int? maxIdRow = curValue.Cinn.Count > 0 ? curValue.Cinn.Max(x => Math.Abs(x.Id)) : 0;
                            maxId = maxIdRow > maxId ? maxIdRow : maxId;
                        }
                        maxId = (-1) * (maxId + 1);
                        CinnacProj.Id = maxId.Value;
                        CinnacProj.IdProjHod = IdProjHod.Value;
                        CinnacProj.Nazev = Nazev;
                        CinnacProj.Hod = Hod;
                        CinnacProj.Popis = Popis;
                        CinnacProj.Deleted = false;
                        DataCinn.Add(CinnacProj);
                    }

                    SessionInfo.SetVariable("DobaNaProj", Data);

                    // Runs before the fund check, so the project hours being checked are the new
                    // activity sums.
                    _checkSums(false);
                    Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
                    if (Data != null && Data.Count > 0)
                    {
                        decimal? Hodiny = Data.Sum(x => x.Hod);
                        Funkce.StrPracdnySvatky fond = Funkce.PracdnySvatky.Get(Data[0].OsCislo
                        , Data[0].CisloPom
                        , Data[0].Datum.PrvniDen()
                        , Data[0].Datum.PosledniDen(), Data[0].Datum.PrvniDen());
                        // The fund is Prhod, plus Svhod when Zakaznik.IsCurrent matches that
                        // single customer code.
                        decimal? FondPrac = fond.Prhod
                            + ((Zakaznik.IsCurrent("FENRALOR") ? fond.Svhod : 0));
                        if (Hodiny > FondPrac)
                        {
                            // Restores the snapshot and recalculates sums so that a rejected
                            // activity leaves no trace in the session.
                            SessionInfo.SetVariable("DobaNaProj", OldValData);

                            _checkSums(false);
                            throw new System.Exception(ReadGlobalResource.ZmenaTextu("[%Při pokusu o vložení hodnoty Hodiny ({0} hodin) Suma na projektech ({1} hodin) přesáhla Fond ({2} hodin) %]"
                                        , Hod, Hodiny, FondPrac));

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Soft-deletes one activity and then recalculates project hours. A project whose last
        /// activity is removed drops to 0 hours.
        /// </summary>
        public static void DeleteCinnNaProjektechMem(int? original_Id, int? original_IdProjHod)
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;

            // Does nothing when there is no session list.
            Data = Data?.FindAll(x => x.Deleted == false);
            if (Data == null) { return; }

            // Stops at the first activity found with that id. The ids are unique across projects,
            // so at most one activity matches.
            foreach (DobaNaProj IterDataProj in Data)
            {
                // Big Pozor: vyhledavam podle vlastniho klice Id, protoze DataKey.Value obsahuje hodnotu otevreneho Gridveiw.
                CinnNaProj record = IterDataProj.Cinn.FindAll(x => x.Deleted == false).Find(x => x.Id == original_Id);
                if (record != null)
                {
                    record.Deleted = true;
                    break;
                }
            }
            // The list stored back here is the filtered list of non-deleted project rows built
            // above.
            SessionInfo.SetVariable("DobaNaProj", Data);

            // True means a project with no remaining activity hours is set to 0 instead of keeping
            // its own value.
            _checkSums(true);
        }

        /// <summary>
        /// Sets each project row's Hod to the sum of its non-deleted activities, then stores the
        /// list back in the session. When that sum is 0 or null, Hod is kept, or set to 0 if
        /// delHodProjIfNull is true. For example, activities of 2 and 3 hours give 5, and no
        /// activities with the flag set give 0.
        /// </summary>
        private static void _checkSums(bool delHodProjIfNull)
        {
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;
            Data = Data == null ? new List<DobaNaProj>() : Data;
            foreach (DobaNaProj Iter in Data)
            {
                decimal? SumCinn = Iter.Cinn.FindAll(x => x.Deleted == false).Sum(x => x.Hod);
                Iter.Hod = SumCinn == 0 || SumCinn == null
                    ? (!delHodProjIfNull
                            ? Iter.Hod
                            : 0)
                    : SumCinn;
            }
            SessionInfo.SetVariable("DobaNaProj", Data);
        }

        /// <summary>
        /// Writes the session edits to the database and then drops them from the session. The order
        /// is: deletions of stored project rows, deletions of stored activities, then inserts and
        /// updates of projects, each followed by its activities.
        /// </summary>
        public static void Save(int id_poz)
        {
            // Assumes the session list exists. The edit methods above create it.
            List<DobaNaProj> Data = SessionInfo.GetVariable("DobaNaProj") as List<DobaNaProj>;

            // Smazani nepotrebnych zaznamu
            foreach (DobaNaProj Iter in Data.FindAll(x => x.Deleted == true))
            {
                // Rows with a negative id were never stored, so deleting them needs no database
                // call.
                if (Iter.Id >= 0)
                {
                    Projekty.Projekty.DeleteDobaNaProj(Iter);
                }
            }

            foreach (DobaNaProj IterPar in Data.FindAll(x => x.Deleted == false))
            {
                foreach (CinnNaProj Iter in IterPar.Cinn.FindAll(x => x.Deleted == true))
                {
                    if (Iter.Id >= 0)
                    {
                        Projekty.Projekty.DeleteCinnNaProj(Iter);
                    }
                }
            }
            // Vlozeni zaznamu
            foreach (DobaNaProj Iter in Data.FindAll(x => x.Deleted == false))
            {
                // A negative id marks a row not yet stored. It gets the month, employee and
                // relation from the request's current body row before the insert.
                if (Iter.Id < 0)
                {
                    DataTable tab = Retrieve(id_poz);
                    if (tab.Rows.Count > 0)
                    {
                        DateTime? datum = tab.Rows[0]["obdobi"] == System.DBNull.Value ?
                            (DateTime?)null : (DateTime)tab.Rows[0]["obdobi"];
                        decimal? os_cislo = tab.Rows[0]["os_cislo"] == System.DBNull.Value ?
                            (decimal?)null : (decimal)tab.Rows[0]["os_cislo"];
                        short? cislo_pom = tab.Rows[0]["cislo_pom"] == System.DBNull.Value ?
                            (short?)null : (short)tab.Rows[0]["cislo_pom"];
                        // The row is inserted only when all three values are present in the
                        // request row.
                        if ((datum != null) && (os_cislo != null) && (cislo_pom != null))
                        {
                            Iter.Datum = datum.Value;
                            Iter.OsCislo = os_cislo.Value;
                            Iter.CisloPom = cislo_pom.Value;
                            Iter.IdPoz = id_poz;
                            // The returned database id replaces the negative one, so the child
                            // activities below get the real parent id.
                            Iter.Id = Projekty.Projekty.InsertDobaNaProj(Iter);
                        }
                    }
                }
                else
                {
                    Projekty.Projekty.UpdateDobaNaProj(Iter);
                }

                //Upravy pro Cinnosti
                foreach (CinnNaProj Iter2 in Iter.Cinn.FindAll(x => x.Deleted == false))
                {
                    // Runs after the parent insert or update, so every activity points at the
                    // parent's current id.
                    Iter2.IdProjHod = Iter.Id;
                    if (Iter2.Id < 0)
                    {
                        Projekty.Projekty.InsertCinnNaProj(Iter2);
                    }
                    else
                    {
                        Projekty.Projekty.UpdateCinnNaProj(Iter2);
                    }
                }
            }

            // Clears the edits so the next page load starts from the database again.
            SessionInfo.RemoveVariable("DobaNaProj");

        }

        /// <summary>
        /// Workflow action "zapsat": calls Projekty.SchvalitKeDni for this request with the current
        /// date and time.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            Projekty.Projekty.SchvalitKeDni(poz.Hlavicka.id_poz
                , DateTime.Now);
        }

        /// <summary>
        /// Deletes the request through the base class, then deletes every project-hour row linked
        /// to the request id.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
            Projekty.Projekty.DobaNaProjektech(null, null, null, null, null, (int)poz_id
                , null, false).ForEach(x => Projekty.Projekty.DeleteDobaNaProj(x));
        }

        /// <summary>
        /// Workflow action "predvyplnit": calls InsertProjektyFrom_Prac_projekty with the request's
        /// employee, relation (0 when null), month and id.
        /// </summary>
        public void predvyplnit(object sender, Str_pozadavek poz)
        {
            Projekty.Projekty.InsertProjektyFrom_Prac_projekty(
                poz.Hlavicka.os_cislo
                , poz.Hlavicka.cislo_pom.GetValueOrDefault()
                , poz.TeloPozadavku.obdobi
                , poz.Hlavicka.id_poz);
        }

        /// <summary>
        /// Builds the mail subject and body for the request's current process state. New, approved
        /// and rejected requests and discussions each get their own event, detail and reason text.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] Text = { "[%KS Portál%]"                               //0
                ,"[%Žádost o schválení doby na projektech%]"                //1
                ,"[%Žádost o schválení%]"                                   //2
                ,"[%Žádám o schválení doby na projektech%]"                 //3
                ,"[%Poznámka%]"                                             //4
                ,"②"                                                        //5
                ,"②"                                                        //6
                ,"②"                                                        //7
                ,"②"                                                        //8
                ,"[%Schválení požadavku%]"                                  //9
                ,"[%Vaše žádost o schválení doby na projektech%]"           //10
                ,"[%byla schválena%]"                                       //11
                ,"[%Zamítnutí požadavku%]"                                  //12
                ,"[%byla zamítnuta%]"                                       //13
                ,"[%Diskuse%]"                                              //14
            };

            // Every entry is passed through ZmenaTextu before use, so the markers become
            // translated text.
            for (int i = 0; i < Text.Length; i++)
            {
                Text[i] = ReadGlobalResource.ZmenaTextu(Text[i]);
            }

            subject = Text[0] + ": " + Text[1];
            string body = Text[1];
            var MailBody = new TMailBody(body, poz.Hlavicka.os_cislo);

            MailBody.Pozadavek = body;
            string detail = "";
            // Poznamka stays "!" unless a new request has a non-empty reason in its body row.
            MailBody.Poznamka = "!";
            // sys_stav "n" sends a request for approval, with the reason read from the body row.
            if (poz.ProcesStav.sys_stav == "n")
            {
                MailBody.Udalost = Text[2];
                detail = Text[3] + ".";
                MailBody.Detail = detail;
                MailBody.PoznamkaT = Text[4];
                string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id=" 
                    + poz.TeloPozadavku.id, "").Trim();
                if (!string.IsNullOrEmpty(duvod))
                {
                    MailBody.Poznamka = duvod;
                }
            }
            else if (poz.ProcesStav.sys_stav == "o")
            {
                MailBody.Udalost = Text[9];
                detail = Text[11];
                MailBody.Detail = detail;
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                MailBody.Udalost = Text[12];
                detail = Text[10];
                detail = detail + " " + Text[13] + ".";
                MailBody.Detail = detail;
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                MailBody.Udalost = Text[14];
                string val = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" 
                    + poz.ProcesStav.id, "");
                if (string.IsNullOrEmpty(val)) val = "";
                MailBody.Detail = val;
            }
            else
            {
                MailBody.Udalost = "";
            }
            // For approved ("o") and rejected ("s") requests, Duvod is the reason from the
            // request's process row with that state. Otherwise it is "!".
            if (poz.ProcesStav.sys_stav == "o")
            {
                string val = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id_poz="
                    + poz.ProcesStav.id_poz + " and sys_stav = 'o'", "");
                if (string.IsNullOrEmpty(val)) val = "";
                MailBody.Duvod = val;
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                string val = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id_poz="
                    + poz.ProcesStav.id_poz + " and sys_stav = 's'", "");
                if (string.IsNullOrEmpty(val)) val = "";
                MailBody.Duvod = val;
            }
            else
            {
                MailBody.Duvod = "!";
            }

            return MailBody;
        }

    }
}
