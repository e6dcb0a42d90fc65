/*
 * Handles requests that cancel an existing, already approved absence, holiday, time-off or
 * business-trip request. Insert creates the cancellation header, a body row whose id_vazba points
 * at the cancelled request, and the first workflow step, all in one transaction. Update appends a
 * new body version and archives older ones. GetAbsence lists what can still be cancelled and gives
 * the text shown in Retrieve and in mails. When the workflow reaches sys_stav "o",
 * ZmenaStavuRouter marks the cancelled request with storno=1, while zapsat removes its attendance
 * data according to the DovolSchvaleno parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Email;

namespace AlriDor.Pozadavky
{

    /// <summary>
    /// Požadavek na storno existující absence
    /// </summary>
    [Author("AB", "4.7.2012")]
    [System.ComponentModel.DataObject]
    public class Pozadavekstabs : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Creates an instance not bound to any request, as Validate does before calling Retrieve.
        /// </summary>
        public Pozadavekstabs()
            : base()
        { }
        /// <summary>
        /// Binds the instance to the existing request id_poz through the base constructor.
        /// </summary>
        public Pozadavekstabs(int id_poz)
            : base(id_poz)
        { }

        /// <summary>
        /// Always true, so GetValidaceMessage runs its date-expiry check for a cancellation that is
        /// itself the target of another cancellation.
        /// </summary>
        public override bool Expirovatelny
        {
            get { return true; }
        }

        [System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(int id_pozadavku)
        {
            // Must run before the row is filled, because the stav column is translated through
            // this instance.
            _stav = new WorkflowStavy(id_pozadavku,false);

            DataTable Table = new DataTable();
            Table.Columns.Add("id_poz", typeof(int));
            Table.Columns.Add("os_cislo", typeof(decimal));
            Table.Columns.Add("typ", typeof(string));
            Table.Columns.Add("agenda", typeof(string));
            Table.Columns.Add("verze", typeof(string));
            Table.Columns.Add("id_vazba", typeof(int));
            Table.Columns.Add("absence_text", typeof(string));
            Table.Columns.Add("poznamka", typeof(string));
            Table.Columns.Add("datum", typeof(DateTime));
            Table.Columns.Add("vyridit_do", typeof(DateTime));
            Table.Columns.Add("faze", typeof(int));
            Table.Columns.Add("stav", typeof(string));
            Table.Columns.Add("vyriz_uzivatel", typeof(string));
            Table.Columns.Add("vyriz_datum", typeof(DateTime));

           // Joins header, body and process rows of one request, skipping archived body and
           // process rows and discussion entries. Only the first returned row is used.
           string Prikaz = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, workfl_body.id_vazba,  workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze " +
                        " from workfl_hl, workfl_body, workfl_proc " +
                        " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
                        " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.stav<>'diskuse') and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)" +   
                        " and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            IDataReader Reader = null;
            try
            {
                // The id is embedded as a literal through ValueToString, so no parameter set is
                // passed.
                Reader = SqlPrikaz.ExecuteReader(Prikaz, (ParametryPrikazu)null);

                // With no matching row the table comes back empty, and callers that index Rows[0]
                // will throw.
                if (Reader.Read())
                {
                    // A missing personal number becomes 0 instead of null.
                    decimal OsCislo = GetNullOrData.GetDecimal(Reader, 1, 0);

                    DataRow NovyRadek = Table.Rows.Add();
                    NovyRadek["id_poz"] = GetNullOrData.GetDbInt32(Reader, 0);
                    NovyRadek["os_cislo"] = OsCislo;
                    NovyRadek["typ"] = GetNullOrData.GetDbString(Reader, 2);
                    NovyRadek["agenda"] = GetNullOrData.GetDbString(Reader, 3);
                    NovyRadek["verze"] = GetNullOrData.GetDbInt32(Reader, 4);
                    // A missing link becomes 0, so id_vazba is always an int when a row exists.
                    int id_vazba = GetNullOrData.GetInt32(Reader, 5, 0);
                    NovyRadek["id_vazba"] = id_vazba;
                    NovyRadek["datum"] = GetNullOrData.GetDbDateTime(Reader, 6);
                    string poznamka = GetNullOrData.GetString(Reader, 7, "").Trim();
                    NovyRadek["poznamka"] = poznamka;
                    int faze = GetNullOrData.GetInt32(Reader, 12, 0);
                    // Column 8 is the process stav. Together with faze it is turned into display
                    // text.
                    NovyRadek["stav"] = _stav.GetStavText(GetNullOrData.GetString(Reader, 8), faze); 
                    NovyRadek["vyriz_datum"] = GetNullOrData.GetDbDateTime(Reader, 9);
                    // Column 10 is the process writer's personal number, shown as surname and
                    // name. Value is read without a null check.
                    NovyRadek["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(Reader, 10).Value);
                    NovyRadek["vyridit_do"] = GetNullOrData.GetDbDateTime(Reader, 11);
                    NovyRadek["faze"] = faze;
                    // Describes the cancelled absence, or gives an empty string when GetAbsence
                    // finds nothing for that id.
                    NovyRadek["absence_text"] = GetAbsenceText(id_pozadavku, id_vazba);
                }
            }
            finally
            {
                // Closing before Dispose is guarded, so a reader that failed mid-read or is
                // already closed is still released.
                if(Reader != null)
                {
                    if(!Reader.IsClosed)
                        Reader.Close();
                    Reader.Dispose();
                }
            }

            return Table;
        }

        /// <summary>
        /// Shortcut without a new workflow state and without a step reason. Both are passed on as
        /// null.
        /// </summary>
        public static void Insert(ref int id_poz, int id_poz_storno, string poznamka, DateTime? vyridit_do, decimal adresat)
        {
            Insert(ref id_poz, id_poz_storno, poznamka, vyridit_do, adresat, null, null);
        }

        [System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, int id_poz_storno, string poznamka, DateTime? vyridit_do, decimal adresat, string novy_stav, string duvod)
        {
            // poznamka and duvod go to different places. poznamka is stored in the body's duvod
            // column, while duvod is the reason text of the first workflow step.
            poznamka = InputChecker.Text(poznamka, "poznamka");
            poznamka = poznamka.Left(999);
            duvod = InputChecker.Text(duvod, "duvod");
            duvod = duvod.Left(999);

            workfl_body body = new workfl_body();
            // Loads the body of the cancelled request, whose datum_od provides both the default
            // deadline and the period.
            Str_workfl_body strBody = body.NaplnStrukturu(id_poz_storno);

            if (!vyridit_do.HasValue)
                vyridit_do = strBody.datum_od;

            // Header, body and workflow step are written in one transaction, so a failure in any
            // of them rolls back all three.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    workfl_hl HlBody = new workfl_hl();
                    // The new request inherits personal number and employment relation from the
                    // cancelled request's header, not from the current user.
                    Str_workfl_hl strGlobalHL = HlBody.NaplnStrukturu(id_poz_storno);

                    string id_sekvence = "";
                    int? poradi_kroku = null;
                    // Creates the "stabs" header and returns the new id through the ref parameter.
                    // The sequence id and step order it fills are used for the first step below.
                    id_poz = Workfl_hl_insert("stabs", strGlobalHL.os_cislo, strGlobalHL.cislo_pom, "workfl_body", ref id_sekvence, ref poradi_kroku, null, null);

                    // The period is the first day of the month of the cancelled absence's start.
                    // For example, a start on the 17th gives the 1st of that month.
                    DateTime obdobi = new DateTime(strBody.datum_od.Value.Year, strBody.datum_od.Value.Month, 1);
                    // {0} is filled by InsertWithSerial with the generated serial id. A new
                    // request always starts at version 1.
                    string prikaz = "insert into workfl_body (id, id_poz, verze, id_vazba, duvod, vyridit_do, obdobi, datum, zapsal) " +
                                    " values ({0}, @id_poz, 1, @id_vazba, @duvod, @vyridit_do, @obdobi, @datum, @zapsal)";
                    ParametryPrikazu para = new ParametryPrikazu();
                    para.Add(new VelmeZoInt32("id_poz", id_poz));
                    para.Add(new VelmeZoInt32("id_vazba", id_poz_storno));
                    para.Add(new VelmeZoString("duvod", poznamka));
                    para.Add(new VelmeZoDatum("vyridit_do", vyridit_do));
                    para.Add(new VelmeZoDatum("obdobi", obdobi));
                    para.Add(new VelmeZoDatum("datum", DateTime.Today.Date));
                    para.Add(new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser));

                    SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", true, para);

                    // Registers the first workflow step, addressed to adresat, inside the same
                    // transaction.
                    WorkflowProces.KrokProcesu(id_poz, id_sekvence, adresat, duvod, "");

                    SqlPrikaz.Commit();
                }
                catch
                {
                    // Rethrows after rollback so the caller sees the original error and id_poz
                    // must not be trusted.
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        [System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Update, false)]
        public static void Update(int id_poz,string poznamka, DateTime? vyridit_do)
        {
            poznamka = InputChecker.Text(poznamka, "duvod");
            poznamka = poznamka.Left(999);

            int verze = 0;
            // Rejects both null and DateTime's default value (the year 1 date) as a missing
            // deadline.
            if((vyridit_do == null || vyridit_do == new DateTime()) || !vyridit_do.HasValue)
                throw new Exception("Požadované datum vyřízení musí být vyplněno.");

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    workfl_body brecord = new workfl_body();
                    // Reads the current body of the cancellation to find which request it cancels.
                    // The period is then taken from that cancelled request's start month, as in
                    // Insert.
                    Str_workfl_body str = brecord.NaplnStrukturu(id_poz);
                    int id_vazba = str.id_vazba;

                    workfl_body body = new workfl_body();
                    Str_workfl_body strBody = body.NaplnStrukturu(id_vazba);

                    DateTime obdobi = new DateTime(strBody.datum_od.Value.Year, strBody.datum_od.Value.Month, 1);

                    // Versions grow by one per edit. If the highest stored version is 2 the new
                    // row gets 3, and with no rows the default 0 gives version 1.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(),0);
                    verze++;

                    string prikaz = "insert into workfl_body (id, id_poz, id_vazba, verze,  duvod, vyridit_do, obdobi, " +
                                    "datum, zapsal) values(" +
                                    "{0}, @id_poz, @id_vazba, @verze,  @duvod, @vyridit_do, @obdobi, " +
                                    "@datum, @zapsal)";
                    ParametryPrikazu para = new ParametryPrikazu()
                        { 
                              new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                              new VelmeZo("id_vazba", System.Data.DbType.Int32, id_vazba),
                              new VelmeZo("verze", System.Data.DbType.Int32, verze),
                              new VelmeZo("duvod", System.Data.DbType.String, poznamka),
                              new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do),
                              new VelmeZo("obdobi", System.Data.DbType.Date, obdobi),
                              new VelmeZo("datum", System.Data.DbType.Date, DateTime.Today.Date),
                              new VelmeZo("zapsal", System.Data.DbType.Decimal, Globals.OsCisloAktUser)
                        };
                    // Edits never overwrite a body row. Each one inserts a full new row and keeps
                    // the returned serial id.
                    long newId = SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", true, para);

                    para = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                        new VelmeZo("id", System.Data.DbType.Int32, newId)
                    };
                    // Archives every other body row of this request, so only the row just inserted
                    // stays active. The reads in Retrieve, GetAbsence and the mail body rely on
                    // this.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' " +
                                              " where id_poz=@id_poz and id<>@id", true, para);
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
        /// Workflow action registered by name in PropertiesAkce. For the customer flagged by
        /// ZapisSmenovnice the work is handed over completely to the shift-plan routine.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            if (ZapisSmenovnice)
            {
                AlriDor.ZakSpec.poriz_smenovnic_funkce.ZrusitDovolenouZeSmenovnice(sender, poz);
                return;
            }

            // Attendance data is removed only when DovolSchvaleno is "d". With any other value
            // this method does nothing.
            string dovolSchvaleno = Parametry.ParametrCti("DovolSchvaleno");
            if (dovolSchvaleno == "d")
            { 
                // Deletes the attendance times that belong to the cancelled request for the
                // employee in the header.
                Dochazka.Dch_Casy.DbDelete(poz.Hlavicka.os_cislo, poz.TeloPozadavku.id_vazba);

                // Only for one customer, checked by code: home-office data is regenerated for the
                // range of the cancelled absence.
                if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                {
                    Str_workfl_body strAbsStornovana = new workfl_body().NaplnStrukturu(poz.TeloPozadavku.id_vazba);
                    DateTime dateFrom = strAbsStornovana.datum_od.Value;
                    // A one-day absence with no datum_do is treated as a range starting and ending
                    // on datum_od.
                    DateTime dateTo = dateFrom;
                    if (strAbsStornovana.datum_do.HasValue)
                        dateTo = strAbsStornovana.datum_do.Value;

                    OSC_POMER osobniCislo = new OSC_POMER { Os_cislo = poz.Hlavicka.os_cislo, Cislo_pom = poz.Hlavicka.cislo_pom };                   
                    // Default setting with no period and no absence codes. It is replaced only
                    // when payroll absence codes exist and NacitatAbsObd is set.
                    Dochazka.D4.AbsenceSettingD4 absenceBonusSetting = new Dochazka.D4.AbsenceSettingD4(null, new List<short>());
                    if (Dochazka.ParametryDochazky.KodyAbsProNatazeniZMezd.Count > 0 && !string.IsNullOrEmpty(Parametry.ParametrCti("NacitatAbsObd")))
                    {
                        string[] nacitatAbsObd = Parametry.ParametrCti("NacitatAbsObd").Split('|');
                        // The parameter must contain exactly one '|'. The part before it must
                        // split on '/' into exactly two numbers, which become the year and month
                        // arguments of the first day. Any other shape keeps the default setting.
                        if (nacitatAbsObd.Length == 2)
                        {
                            string[] mesicRok = nacitatAbsObd[0].Split('/');
                            if (mesicRok.Length == 2)
                            {
                                absenceBonusSetting = new Dochazka.D4.AbsenceSettingD4(new DateTime(Convert.ToInt32(mesicRok[0]), Convert.ToInt32(mesicRok[1]), 1), Dochazka.ParametryDochazky.KodyAbsProNatazeniZMezd);                                
                            }                          
                        }
                    }
                    // Holds the first day of the start month, plus the end month if it differs. A
                    // range from the 28th of one month to the 3rd of the next gives two entries. A
                    // range over three months still gives only the first and last.
                    List<DateTime> acceptedMonths = new List<DateTime>();
                    acceptedMonths.Add(dateFrom.PrvniDen());
                    if (dateTo.PrvniDen() != dateFrom.PrvniDen())
                    {
                        acceptedMonths.Add(dateTo.PrvniDen());
                    }
                    Dochazka.D4.FunkceD4.GenerujHomeOffice(osobniCislo, dateFrom, dateTo, absenceBonusSetting, acceptedMonths, poz.TeloPozadavku.id_vazba);
                }
            }
        }

        /// <summary>
        /// Hides the base method. It counts active "stabs" requests, excluding discussion entries
        /// and sys_stav "s", whose id_vazba points at id_poz. One or more means a cancellation
        /// already exists.
        /// </summary>
        new public static bool JeZalozenoStorno(int id_poz)
        {
            int pocet = SqlPrikaz.ExecuteScalarInt32(" select count(*) from workfl_hl, workfl_body, workfl_proc " +
                                                     " where workfl_hl.id_poz=workfl_body.id_poz " +
                                                     " and workfl_proc.id_poz=workfl_hl.id_poz " +
                                                     " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                                                     " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                                                     " and typ = 'stabs' and stav<>'diskuse' and sys_stav<>'s' "+
                                                     " and workfl_body.id_vazba=" + SqlPrikaz.ValueToString(id_poz), 0);

            return pocet > 0;
        }

        /// <summary>
        /// Answers from the header's storno state, through IsStornovan, rather than from the
        /// workflow rows.
        /// </summary>
        new public static bool JeSchvalenoStorno(int id_poz)
        {
            return JeSchvalenoStornoNew(id_poz);
        }

        new public static bool JeSchvalenoStornoNew(int id_poz)
        {
            var workfl_Hl = new workfl_hl(id_poz);
            return workfl_Hl.IsStornovan();
        }

        /// <summary>
        /// Puts the executable action "zapsat" ahead of the inherited actions, so it is listed
        /// first.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce novaAkce = default(Str_workfl_akce);
                novaAkce.Typ = Workfl_akce_typy.exe;
                novaAkce.Akce = "zapsat";
                List<Str_workfl_akce> list = new List<Str_workfl_akce>() { novaAkce };

                list.AddRange(base.PropertiesAkce);

                return list;
            }
        }

        /// <summary>
        /// A cancellation request has one processing phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Skips the cancellability test, so the text is found even for a request that may no
        /// longer be cancelled. If id_abs is 0, row 0 is the inserted blank row and the result is
        /// empty.
        /// </summary>
        static public string GetAbsenceText(int id_poz, int id_abs)
        {
            DataTable tb = GetAbsence(id_poz, id_abs, true);
            string absenceText = "";

            if (tb.Rows.Count > 0)
                absenceText = tb.Rows[0]["popis"].ToString();

            return absenceText;
        }
        /// <summary>
        /// Keeps the cancellability test, so this overload lists only requests that can still be
        /// cancelled.
        /// </summary>
        static public DataTable GetAbsence(int id_poz, int id_abs)
        {
            return GetAbsence(id_poz, id_abs, false);
        }

        [System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Select, false)]
        static public DataTable GetAbsence(int id_poz, int id_abs, bool bez_testu_na_stornovatelnost)
        {
            string id_poz_odecti = "";
            decimal os_cislo;
            // A new cancellation (id_poz 0) lists absences of the current or represented user. An
            // existing one lists absences of its own header's employee.
            if (id_poz == 0)
                os_cislo = Globals.OsCisloNeboZastupovany;
            else
            {
                var Workfl = new workfl_hl();
                os_cislo = Workfl.NaplnStrukturu(id_poz).os_cislo;
                // Used in the subquery so that the cancellation being edited does not hide its own
                // target from the list.
                id_poz_odecti = "id_poz<>" + id_poz.ToString();
            }
            DataTable rv = new DataTable();
            rv.Columns.Add("id_abs", typeof(int));
            rv.Columns.Add("popis", typeof(string));

            ParametryPrikazu para = new ParametryPrikazu();
            para.Add(new VelmeZoOsCislo("os_cislo", os_cislo));

            // Only approved (sys_stav "o") holiday, absence, time-off and business-trip requests
            // with active body and process rows qualify.
            string sql = "select workfl_hl.id_poz,typ,workfl_proc.stav, workfl_body.datum_od, workfl_body.datum_do, workfl_body.pul_den," +
                                      " workfl_body.doba, workfl_body.titul " +
                                      " from workfl_hl, workfl_body, workfl_proc " +
                                      " where workfl_hl.id_poz=workfl_body.id_poz " +
                                      " and workfl_proc.id_poz=workfl_hl.id_poz " +
                                      " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                                      " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                                      " and typ in('dovol', 'absence', 'nahrv', 'sluzc') and stav<>'diskuse' and sys_stav='o' " +
                                      " and workfl_hl.os_cislo=@os_cislo";
            if (id_abs > 0)
            {
                para.Add(new VelmeZoInt32("id_abs", id_abs));
                sql += " and workfl_hl.id_poz=@id_abs";
            }
            else
            {
                // Leaves out requests already targeted by an active cancellation in sys_stav "o",
                // "r" or "n". A rejected or discussion cancellation does not block a new one.
                sql += " and workfl_hl.id_poz not in( select workfl_body.id_vazba " +
                        " from workfl_hl, workfl_body, workfl_proc " +
                        " where workfl_hl.id_poz=workfl_body.id_poz " +
                        " and workfl_proc.id_poz=workfl_hl.id_poz " +
                        " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                        " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                        " and typ = 'stabs' and stav<>'diskuse' and sys_stav IN ('o', 'r', 'n')";
                if (!string.IsNullOrEmpty(id_poz_odecti))
                    sql += " and " + id_poz_odecti;
                sql += ")";

                //neberu v uvahu autorizovane pozadavky s datem popletu k aktualnimu obdobi
                DateTime datum = new DateTime();
                // The earliest start date depends on the parameter. "a", or "e" for the shift-plan
                // customer, use the current period. "d" uses the current attendance period. Any
                // other value leaves the default date, and no date filter is added.
                string p_schvaleno = Parametry.ParametrCti("DovolSchvaleno").ToLower().Trim();
                if ((p_schvaleno == "e") && ZapisSmenovnice)
                    datum = Globals.AktObdobi;
                else if ((p_schvaleno == "a"))
                    datum = Globals.AktObdobi;
                else if (p_schvaleno == "d")
                    datum = Globals.AktObdobiDochazka;

                if (datum != new DateTime())
                {
                    sql += " and (workfl_body.datum_od >=@dch_obdobi)";
                    para.Add(new VelmeZoDatum("dch_obdobi", datum));
                }

            }
            sql += " ORDER BY workfl_body.datum_od DESC";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, para))
            {
                while (reader.Read())
                {
                    int id_abs_radek = GetNullOrData.GetInt32(reader, 0, 0);
                    // Creates the request object for each row to ask it whether it is cancellable.
                    // Rows that are not are left out unless the test is switched off.
                    if (!bez_testu_na_stornovatelnost && !((PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_abs_radek)).Stornovatelny)
                        continue;

                    string typ = GetNullOrData.GetString(reader, 1,"").Trim();
                    GetNullOrData.GetString(reader, 2);
                    DateTime? datum_od = GetNullOrData.GetDateTime(reader, 3);
                    DateTime? datum_do = GetNullOrData.GetDateTime(reader, 4);
                    string pul_den = GetNullOrData.GetString(reader, 5,"").Trim();
                    int doba = GetNullOrData.GetInt32(reader, 6,0);
                    string titul = GetNullOrData.GetString(reader, 7,"").Trim();

                    string popis = "";
                    // The SQL allows only these four types, so every row gets a text. Absences use
                    // their own builder with the title and no translated prefix.
                    if (typ == "dovol")
                    {
                        decimal? zbytek_hodin = Pozadavekdovol.ZbytekHodinRetrieve(id_abs_radek);
                        popis = ReadGlobalResource.ZmenaTextu("[%Dovolená%]")+" " + Pozadavekdovol.BuildPozadavekText(datum_od, datum_do, pul_den, zbytek_hodin);
                    }
                    else if (typ == "absence")
                    {
                        popis = Pozadavekabsence.BuildPozadavekText(datum_od, datum_do, titul, pul_den);
                    }
                    else if (typ == "nahrv")
                        popis = ReadGlobalResource.ZmenaTextu("[%Náhradní volno%]") + " "+ Pozadaveknahrv.BuildPozadavekText(datum_od.Value, doba);
                    else if (typ == "sluzc")
                        popis = ReadGlobalResource.ZmenaTextu("[%Služební cesta%]") + " " + Pozadaveksluzc.BuildPozadavekText(id_abs_radek, datum_od.Value, datum_do);

                    DataRow newRow = rv.Rows.Add();
                    newRow["id_abs"] = id_abs_radek;
                    newRow["popis"] = popis;
                }
                reader.Close();
            }
            // When listing all candidates, an empty row with null id and text is inserted at
            // position 0, ahead of the sorted results.
            if (id_abs==0)
            {
                DataRow newRow = rv.NewRow();
                rv.Rows.InsertAt(newRow, 0);
            }
            return rv;
        }

        protected override TMailBody _createMailBodySetProperties(ref String subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Returns a mail body whose event and detail depend on the workflow stav, and sets the
            // subject through the ref parameter. Texts in [% %] are translated through ZmenaTextu
            // before use. Entry 2 is null and is not used below.
            subject = InputChecker.Text(subject, "subject");
            string[] texty = new string[]
            {
                "[%KS Portál%]",
                "[%Žádost o storno nepřítomnosti%]",
                null,
                "[%Žádám o schválení%]",
                "[%Žádám o storno nepřítomnosti%]",
                "[%Schválení požadavku%]",
                "[%Zamítnutí požadavku%]",
                "[%Vaše žádost o storno nepřítomnosti%]",
                "[%byla schválena%]",
                "[%byla zamítnuta%]",
                "[%_Diskuse%]",
                "[%Žádám o storno storna nepřítomnosti%]"
            };

            for (int i = 0; i < texty.Length; i++)
            {
                texty[i] = ReadGlobalResource.ZmenaTextu( texty[i]);
            }

            subject = texty[0] + ": " + texty[1];
            string subject_text = texty[1];
            TMailBody body = new TMailBody(subject_text, poz.Hlavicka.os_cislo);

            string doplnujici_text = BuildPozadavekText(poz.Hlavicka.id_poz, poz.TeloPozadavku.id_vazba);
            body.Pozadavek = subject_text + ": " + doplnujici_text;

            // The substring checks run in this order, so a stav containing both "schvalen" and
            // "storno" takes the approval branch. An unmatched stav leaves only an empty event.
            if (poz.ProcesStav.stav == "novy")
            {
                body.Udalost = texty[3];
                body.Detail = texty[4]+ " " + doplnujici_text + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                body.Udalost = texty[5];
                body.Detail = texty[7] + " " + doplnujici_text + " "+ texty[8] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                body.Udalost = texty[11];
                body.Detail = texty[11] + " " + doplnujici_text + ".";
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                body.Udalost = texty[6];
                body.Detail = texty[7] + " " + doplnujici_text + " "+ texty[9] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                body.Udalost = texty[10];
                // In a discussion, the detail is the reason stored on that process row, read by
                // its id.
                string doplnujici_text2 = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(doplnujici_text2))
                    doplnujici_text2 = "";
                body.Detail = doplnujici_text2;
            }
            else
                body.Udalost = "";


            // Discussion mails get "!" as the note. All others carry the reason from the request's
            // active body row, or an empty string.
            if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                body.Poznamka = "!";
            }
            else
            {
                string doplnujici_text2 = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString()+ " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)","");
                
                if (string.IsNullOrEmpty(doplnujici_text2))
                    doplnujici_text2 = "";
                
                body.Poznamka = doplnujici_text2;
            }

            return body;
        }

        /// <summary>
        /// The mail text for a cancellation is the description of the absence it cancels.
        /// </summary>
        public static string BuildPozadavekText(int id_poz,int id_abs)
        {
            return GetAbsenceText(id_poz, id_abs);
        }
        public override string BuildPozadavekText(int id_poz)
        {
            // Needs Retrieve to find the request, since Rows[0] on an empty table throws.
            DataTable dt = Retrieve(id_poz);
            int id_abs_stornovana = (int)dt.Rows[0]["id_vazba"];
            return BuildPozadavekText(id_poz, id_abs_stornovana);
        }

        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
        }

        override public void ZmenaStavuRouter(object sender, Str_pozadavek poz)
        {
            // The base transition runs first. When the resulting sys_stav is "o", the cancelled
            // request's header gets storno=1.
            base.ZmenaStavuRouter(sender, poz);

            if (poz.ProcesStav.sys_stav == "o")
            {

                ParametryPrikazu para = new ParametryPrikazu();
                VelmeZo par = new VelmeZo("id_poz", System.Data.DbType.Int32, poz.TeloPozadavku.id_vazba);

                para.Add(par);
                SqlPrikaz.ExecuteNonQuery("update workfl_hl set storno=1 where id_poz=@id_poz", true, para);
                // Resets the static list of cancelled requests to null after the header update.
                workfl_hl.StornovanePozadavky = null;
            }
        }

        public override ValidacePozadavku Validate(string stav)
        {
            // Base validation runs first. Extra checks apply only to a request that already exists
            // (IdPoz > 0).
            ValidacePozadavku vp = base.Validate(stav);
            string sys_stav = "";

            if (IdPoz > 0)
            {
                var workflMaster = new WorkflowMaster(IdPoz, "stabs",null);
                // Finds the sys_stav that the requested stav would give in the current phase. This
                // lets GetValidaceMessage skip checks for "s".
                sys_stav = workfl_stavy.GetSysStav(2, workflMaster.FazeZprac, stav);

                Pozadavekstabs stabs = new Pozadavekstabs();
                System.Data.DataTable tb = stabs.Retrieve(IdPoz);

                if (tb.Rows[0]["id_vazba"] != DBNull.Value)
                {
                    // At most one message is added, namely the first failing check of
                    // GetValidaceMessage. An empty string means no objection.
                    vp.AddErrorMessage(GetValidaceMessage(IdPoz, Convert.ToInt32(tb.Rows[0]["id_vazba"]), sys_stav));
                }
                else
                    throw new Exception("V požadavku na storno chybí odkaz na stornovaný požadavek");
            }

            return vp;
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. They are: a closed D4 attendance,
        /// a closed attendance workflow period when DovolSchvaleno is "d", a past period for the
        /// shift-plan customer when it is "e", and finally expiry of the cancelled request.
        /// sys_stav "s" skips all of them.
        /// </summary>
        static public string GetValidaceMessage(int pozId, int? id_abs, string sys_stav)
        {
            if (sys_stav == "s")
                return string.Empty;

            // Periods are taken from the cancellation itself when pozId is given, otherwise from
            // the cancelled request.
            var idPoz = pozId > 0 ? pozId : id_abs.GetValueOrDefault();
            var workfl_hl = new workfl_hl();
            var strHlavicka = workfl_hl.NaplnStrukturu(idPoz);

            if (!strHlavicka.cislo_pom.HasValue)
                strHlavicka.cislo_pom = Prac_pom.Platny_Pomer(strHlavicka.os_cislo, DateTime.Now.Date);

            var workfl_body = new workfl_body();
            var strBody = workfl_body.NaplnStrukturu(idPoz);

            if (Dochazka.ParametryDochazky.DochazkaD4 && Pozadavekdochazka.IsUzavrenaProPozadavky(strHlavicka.os_cislo, strHlavicka.cislo_pom.Value, strBody.obdobi))
            {
                return "Nelze schvalovat do uzavřené docházky".Preloz();
            }
            
            if (Parametry.ParametrCti("DovolSchvaleno").ToLower().Trim() == "d" && Parametry.ParametrCti("Dochazka") != "n")
            {
                var prcProces = new WorkflowProces();
                Str_workfl_proc prcStav = prcProces.GetStav(strHlavicka.os_cislo, strHlavicka.cislo_pom.Value,
                        "dochazka", strBody.obdobi);

                // The attendance period blocks approval unless its workflow state is "r", "n" or
                // not yet started (empty).
                if (!(prcStav.sys_stav == "r" || prcStav.sys_stav == "n") && !string.IsNullOrEmpty(prcStav.sys_stav))
                {
                    return "Nelze schvalovat do uzavřeného období".Preloz();
                }
            }
            else if (Parametry.ParametrCti("DovolSchvaleno").ToLower().Trim() == "e" && ZapisSmenovnice && !(strBody.obdobi >= Globals.AktObdobi))
            {
                return "Nelze schvalovat do uzavřeného období".Preloz();
            }

            // id_abs must hold a value here. The checks below apply to the request being
            // cancelled.
            PozadavekZpracovaniAbstract prcAbstract = (PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_abs.Value);

            if (prcAbstract.Expirace.Expiroval)
                return "Právě stornovávaný požadavek již expiroval".Preloz();

            if (prcAbstract.Expirovatelny && prcAbstract.ExpiraceKAktualnimuDatu)
            {                             
                // For requests that expire at the current date, a start or end before today blocks
                // the cancellation.
                if (prcAbstract.DatumOd < DateTime.Now.Date || prcAbstract.DatumDo < DateTime.Now.Date)
                {
                    return "Právě stornovávaný požadavek již nelze stornovat. Platnost před aktuálním datem".Preloz();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Evaluated once when the type is first used, from the current customer check. It then
        /// switches zapsat, GetAbsence and GetValidaceMessage to the shift-plan behaviour.
        /// </summary>
        public static bool ZapisSmenovnice = Zakaznik.IsCurrent("DALVEREX_GROUP");

        /// <summary>
        /// Set by Retrieve and used there to turn stav and phase into text.
        /// </summary>
        private WorkflowStavy _stav = null;
    }
}
