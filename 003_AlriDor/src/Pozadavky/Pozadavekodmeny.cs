/*
 * Implements the workflow request kind whose header type is 'odmeny', on top of
 * PozadavekZpracovaniAbstract, with the employees of a request kept in prtl_porizovak rather than
 * in workfl_hl. Insert and Update each run in one transaction and write a versioned workfl_body
 * row. They then write the employee list that an earlier page step left in the session variable
 * "porizovak_data". Update takes its values from "poriz_*" session variables instead of its own
 * arguments. Retrieve, GetPomery and GetOdmeny read the stored data back into DataTables, filtered
 * by row rights. _createMailBodySetProperties picks notification texts from the substrings found
 * in the process state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Security;
using AlriDor.Ciselniky;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Request handler for 'odmeny'. Its overrides declare it expirable, single-phase and dated by
    /// request creation, and add the "zapsat_rucni2" action ahead of the inherited actions.
    /// </summary>
    [AuthorAttribute("AB", "2011-06-08")]
    [DataObject]
    public class Pozadavekodmeny : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Used by Update to reach the instance method Delete.
        /// </summary>
        public Pozadavekodmeny()
        {
        }

        public Pozadavekodmeny(int id_poz)
            : base(id_poz)
        {
        }

        public override bool Expirovatelny
        {
            get
            {
                return true;
            }
        }

        public override ReferencniDatumProcesuSettingEnum ReferencniDatumSetting
        {
            get
            {
                return ReferencniDatumProcesuSettingEnum.DatumZalozeniPozadavku;
            }
        }

        /// <summary>
        /// True because the employees of the request are stored in prtl_porizovak, which is the
        /// table SqlPrikazProZamVPozadavku joins to list them.
        /// </summary>
        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            get
            {
                return true;
            }
        }

        public override (string, List<VelmeZo>) SqlPrikazProZamVPozadavku()
        {
            return (@"select APR.os_cislo AS os_cislo,  PR.cislo_pom AS cislo_pom,  APR.prijmeni AS prijmeni,  APR.jmeno AS jmeno, APR.kmen_str AS kmen_str  from workfl_hl H, workfl_body B, workfl_proc P, pracovnici APR, prtl_porizovak PR  where H.id_poz=B.id_poz  and H.id_poz=P.id_poz  and APR.os_cislo=PR.os_cislo  and PR.id_poz=H.id_poz  and (B.archiv<>'a' OR B.archiv IS NULL) and (P.archiv<>'a' OR P.archiv IS NULL) and (P.stav<>'diskuse' or P.stav IS NULL)  and H.typ='odmeny'  and H.id_poz = @id_poz", null);
        }

        /// <summary>
        /// Returns a table with at most one row describing the request. It is empty when the join
        /// finds no non-archived body and process rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_pozadavku)
        {
            BraneVio.WriteLine("Pozadavekodmeny Retrieve start");

            // Turns the raw process state and phase into the display text written to the "stav"
            // column.
            var wfS = new WorkflowStavy(id_pozadavku, false);
            var dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("obdobi", typeof(string));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            // The reader below reads by position: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4 verze,
            // 5 body datum, 6 duvod, 7 process stav, 8 process datum, 9 zapsal, 10 vyridit_do, 11
            // faze, 12 obdobi. Reordering the select list breaks every Get call below.
            string sql = @"select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,obdobi  from workfl_hl, workfl_body, workfl_proc  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse'  and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" +
                         SqlPrikaz.ValueToString(id_pozadavku);

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, null))
            {
                // Only the first record is used. If several non-archived process rows match, the
                // rest are ignored, and which one comes first depends on the database because the
                // query has no order by.
                if (dr.Read())
                {
                    var os_cislo = dr.GetDecimal(1, 0M);
                    var dr2 = dt.Rows.Add();
                    dr2["id_poz"] = dr.GetDbInt32(0);
                    dr2["os_cislo"] = os_cislo;
                    dr2["typ"] = dr.GetString(2, "").Trim();
                    dr2["agenda"] = dr.GetString(3, "").Trim();
                    dr2["verze"] = dr.GetDbInt32(4);
                    dr2["datum"] = dr.GetDbDateTime(5);
                    dr2["duvod"] = dr.GetString(6, "").Trim();
                    // "vyridit_do" comes from column 10, while "vyriz_datum" comes from column 8,
                    // the workfl_proc date, not from the body date at column 5.
                    dr2["vyridit_do"] = dr.GetDbDateTime(10);
                    dr2["vyriz_datum"] = dr.GetDbDateTime(8);
                    // The personal number in workfl_proc.zapsal is turned into a surname-and-name
                    // text for display.
                    dr2["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 9).Value);
                    int faze = dr.GetInt32(11, 0);
                    dr2["faze"] = faze;
                    dr2["stav"] = wfS.GetStavText(GetNullOrData.GetString(dr, 7), faze);
                    // The period is stored as text in month-year form ("MM-yyyy"), not as a
                    // DateTime, matching the string column declared above.
                    dr2["obdobi"] = GetNullOrData.GetDateTime(dr, 12).Value.ToString("MM-yyyy");
                }
            }
            BraneVio.WriteLine("Pozadavekodmeny Retrieve end");
            return dt;
        }

        /// <summary>
        /// Creates a new request and returns its id through id_poz. Writes the header, version 1 of
        /// the body, the first process step and the session employee list. Either all of these are
        /// committed or the transaction is rolled back.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, string duvod, DateTime obdobi, DateTime? vyridit_do, decimal adresat)
        {
            duvod = InputChecker.Text(duvod, "duvod");
            // A default(DateTime) deadline is treated like no deadline. A missing deadline becomes
            // the date returned by PosledniDen for the period, so callers may pass either null or
            // default.
            if (vyridit_do == default(DateTime)) vyridit_do = null;
            if (vyridit_do == null)
            {
                vyridit_do = obdobi.PosledniDen().Date;
            }
            // Falls back to a newly constructed Str_porizovak_zam when the session holds no
            // employee data.
            Str_porizovak_zam porizovak_Zam = new Str_porizovak_zam();
            if ((Obecne.SessionInfo.GetVariable("porizovak_data") != null))
                porizovak_Zam = (Str_porizovak_zam)Obecne.SessionInfo.GetVariable("porizovak_data");

            // The catch rolls back and rethrows, so a failure in any later step also undoes the
            // header and body rows already written in this transaction.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The reason is cut to 990 characters with Left before it is stored and passed
                    // to the process step.
                    if (duvod != null) duvod = duvod.Left(990);

                    string stav = "";
                    int? wfs_h_id_pozadavku = null;

                    // Creates the workfl_hl header with type "odmeny" and returns the new id. It
                    // also fills stav by reference, and that value becomes the state of the first
                    // process step below.
                    id_poz = Workfl_hl_insert("odmeny", "prtl_porizovak", ref stav, ref wfs_h_id_pozadavku);

                    // The {0} placeholder stands for the id column. It is left to
                    // InsertWithSerial, which is given the table "workfl_body" and the column
                    // "id".
                    string sql = "insert into workfl_body (id, id_poz, verze, duvod, vyridit_do, obdobi, " +
                                       "datum, zapsal) " +
                                       "values({0}, @id_poz, @verze, @duvod, @vyridit_do, @obdobi, " +
                                       "@datum, @zapsal)";
                    // A new request always starts at version 1, stamped with today's date and the
                    // current user's personal number.
                    ParametryPrikazu pp = new ParametryPrikazu
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("verze", 1),
                        new VelmeZo("duvod", duvod),
                        new VelmeZo("vyridit_do", vyridit_do),
                        new VelmeZo("obdobi", obdobi),
                        new VelmeZo("datum", DateTime.Today.Date),
                        new VelmeZo("zapsal", Globals.OsCisloAktUser)
                    };
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, pp);
                    // The first process step is addressed to adresat and carries the trimmed
                    // reason.
                    WorkflowProces.KrokProcesu(id_poz, stav, adresat, duvod, "");

                    prtl_porizovak porizovak = new prtl_porizovak("prtl");

                    // Each employee from the session list is written against the new request id.
                    foreach (Str_porizovak zs in porizovak_Zam.Zamci)
                    {
                        porizovak.Insert(id_poz, zs);
                    }

                    // The session data is removed only after all inserts succeed. If an exception
                    // occurs earlier, it stays in the session.
                    Obecne.SessionInfo.RemoveVariable("porizovak_data");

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
        /// Saves a new version of an existing request. The values for id_poz, duvod and obdobi are
        /// replaced by the session variables "poriz_id_poz", "poriz_duvod" and "poriz_obdobi". The
        /// vyridit_do argument is used only when "poriz_vyridit_do" is absent.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int id_poz, string duvod,
            DateTime obdobi, DateTime? vyridit_do)
        {
            duvod = InputChecker.Text(duvod, "duvod");

            // On missing session values, Convert yields 0 for the id, an empty string for the
            // reason and DateTime.MinValue for the period.
            id_poz = Convert.ToInt32(Obecne.SessionInfo.GetVariable("poriz_id_poz"));
            duvod = Convert.ToString(Obecne.SessionInfo.GetVariable("poriz_duvod"));
            obdobi = Convert.ToDateTime(Obecne.SessionInfo.GetVariable("poriz_obdobi"));
            if (Obecne.SessionInfo.GetVariable("poriz_vyridit_do") != null)
                vyridit_do = Convert.ToDateTime(Obecne.SessionInfo.GetVariable("poriz_vyridit_do"));

            // The "poriz_*" keys are cleared before the transaction starts, so they are gone even
            // if the database work below fails.
            Obecne.SessionInfo.RemoveVariable("poriz_id_poz");
            Obecne.SessionInfo.RemoveVariable("poriz_duvod");
            Obecne.SessionInfo.RemoveVariable("poriz_obdobi");
            Obecne.SessionInfo.RemoveVariable("poriz_vyridit_do");

            int verze = 0;
            if (vyridit_do == default(DateTime)) vyridit_do = null;
            if (vyridit_do == null)
            {
                vyridit_do = obdobi.PosledniDen().Date;
            }
            Str_porizovak_zam porizovak_Zam = new Str_porizovak_zam();
            if ((Obecne.SessionInfo.GetVariable("porizovak_data") != null))
                porizovak_Zam = (Str_porizovak_zam)Obecne.SessionInfo.GetVariable("porizovak_data");

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The next version is one above the highest stored version. When the request
                    // has no body rows, the scalar default 0 gives version 1; a stored maximum of
                    // 2 gives version 3.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" +
                                                 id_poz.ToString(), 0);
                    verze++;
                    string sql = "insert into workfl_body (id, id_poz, verze, duvod, vyridit_do, obdobi, " +
                                             "datum,  zapsal) " +
                                             "values({0},@id_poz, @verze, @duvod, @vyridit_do, @obdobi, " +
                                             "@datum,  @zapsal)";
                    ParametryPrikazu pp = new ParametryPrikazu
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("verze", verze),
                        new VelmeZo("duvod", duvod),
                        new VelmeZo("vyridit_do", vyridit_do),
                        new VelmeZo("obdobi", obdobi),
                        new VelmeZo("datum", DateTime.Today.Date),
                        new VelmeZo("zapsal", Globals.OsCisloAktUser)
                    };
                    // The id of the inserted row is kept so the following update can archive every
                    // other body row of the request.
                    long newId = SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, pp);

                    pp = new ParametryPrikazu
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("id", newId)
                    };
                    // After this, only the newest version has archiv other than 'a'. That is the
                    // row the queries in this class pick up, since they skip archived body rows.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' " +
                        " where id_poz=@id_poz and id<>@id", true, pp);

                    // Delete (overridden below) calls base.Delete and then removes the
                    // prtl_porizovak rows for the id. Running it before the loop keeps the
                    // employee rows that the loop then writes from the session list.
                    Pozadavekodmeny pozadavek = new Pozadavekodmeny();
                    pozadavek.Delete(id_poz);

                    prtl_porizovak porizovak = new prtl_porizovak("prtl");

                    foreach (Str_porizovak zs in porizovak_Zam.Zamci)
                    {
                        porizovak.Insert(id_poz, zs);
                    }

                    Obecne.SessionInfo.RemoveVariable("porizovak_data");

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
        /// The process of this request type has one phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Builds the notification for a request from resource texts selected by the current
        /// process state, and sets subject through the ref parameter.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Indexes are used positionally below, so the order of these keys must not change.
            string[] popisBod = new string[]{
                                        "[%KS Portál%]",
                                        "[%Žádost o odměny%]",
                                        "[%Stornování požadavku%]",
                                        "[%Žádám o schválení%]",
                                        "[%Žádám o schválení odměn%]",
                                        "[%Schválení požadavku%]",
                                        "[%Zamítnutí požadavku%]",
                                        "[%Vaše žádost o odměny%]",
                                        "[%byla schválena%]",
                                        "[%byla zamítnuta%]",
                                        "[%_Diskuse%]",
                                        "[%Žádost o opravu%]",
                                        "[%prosím opravit%]",
                                        };

            // Every entry except index 2 is passed through ReadGlobalResource.ZmenaTextu. Index 2
            // keeps its text exactly as written.
            for (int i = 0; i < popisBod.Length; i++)
            {
                if (i != 2)
                    popisBod[i] = ReadGlobalResource.ZmenaTextu(popisBod[i]);
            }

            // The subject is entry 0 and entry 1 joined by ": ".
            subject = popisBod[0] + @": " + popisBod[1];

            string pozadavek = popisBod[1];
            TMailBody body = new TMailBody(pozadavek, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);

            string udalost = "";
            // udalost stays empty throughout, so every Udalost built from it ends with a single
            // space.
            string obdobi_mail = poz.TeloPozadavku.obdobi.ToString("MM-yyyy");

            body.Pozadavek = pozadavek + @": " + obdobi_mail;
            // This test stands apart from the chain below. Any branch of that chain, including the
            // final else, can overwrite the Udalost and Detail set here.
            if (poz.ProcesStav.stav.Contains("novy") || poz.ProcesStav.stav.Contains("opraven"))
            {
                body.Udalost = popisBod[3] + " " + udalost;
                body.Detail = popisBod[4] + " " + obdobi_mail + @".";
            }
            // The first matching substring wins. A state containing both "storno" and "schvalen"
            // takes the storno texts.
            if (poz.ProcesStav.stav.Contains("storno"))
            {
                body.Udalost = popisBod[2] + " " + udalost;
                body.Detail = popisBod[4] + " " + obdobi_mail + @".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                body.Udalost = popisBod[5] + " " + udalost;
                body.Detail = popisBod[7] + " " + obdobi_mail + " " + popisBod[8] + @".";
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                body.Udalost = popisBod[6] + " " + udalost;
                body.Detail = popisBod[7] + " " + obdobi_mail + " " + popisBod[9] + @".";
            }
            else if (poz.ProcesStav.stav.Contains("opravit"))
            {
                body.Udalost = popisBod[11] + " " + udalost;
                body.Detail = popisBod[7] + " " + obdobi_mail + " " + popisBod[12] + @".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                // For a discussion, the detail is the reason stored on the workfl_proc row
                // identified by ProcesStav.id, or empty when there is none.
                body.Udalost = popisBod[10];
                string poznamkaDiskuse = SqlPrikaz.ExecuteScalarString(
                    @"select duvod from workfl_proc where id=" +
                        poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(poznamkaDiskuse))
                    poznamkaDiskuse = "";

                body.Detail = poznamkaDiskuse;
            }
            else
            {
                body.Udalost = "";
            }

            // A discussion gets "!" as its note. Every other state uses the trimmed reason of the
            // same workfl_proc row.
            if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                body.Poznamka = "!";
            }
            else
            {
                string poznamka = SqlPrikaz.ExecuteScalarString(
                    "select duvod from workfl_proc where id=" +
                    poz.ProcesStav.id.ToString(),
                    "").Trim();
                if (string.IsNullOrEmpty(poznamka))
                    poznamka = "";
                body.Poznamka = poznamka;
            }

            return body;
        }

        /// <summary>
        /// Builds the request description from "odměny" and the month-year text of the period. The
        /// period must have a value, because .Value is read.
        /// </summary>
        internal static string BuildPozadavekText(DateTime? obdobi)
        {
            return @"odměny " + obdobi.Value.ToString("MM-yyyy");
        }

        /// <summary>
        /// Returns an empty string when RetrieveObdobi finds no period for the request.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            var obdobi = RetrieveObdobi(id_poz);
            return obdobi != null ? BuildPozadavekText(obdobi.Value) : "";
        }

        /// <summary>
        /// Removes the request through the base class and then its prtl_porizovak employee rows.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
            prtl_porizovak.Delete(poz_id);
        }

        /// <summary>
        /// Action method named in PropertiesAkce. It loads the employee rows of the request and
        /// passes them, the period and a fixed label to ZapisDoRucni2.
        /// </summary>
        public void zapsat_rucni2(object sender, Str_pozadavek poz)
        {
            prtl_porizovak porizovak = new prtl_porizovak("prtl");
            DataTable tb = porizovak.GetPorizZam(poz.Hlavicka.id_poz);
            porizovak.ZapisDoRucni2(tb, poz.TeloPozadavku.obdobi, "Požadavek odměny");
        }

        /// <summary>
        /// Puts an exe action whose name equals the method above first in the list, followed by the
        /// inherited actions.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce akce = new Str_workfl_akce();
                akce.Typ = Workfl_akce_typy.exe;
                akce.Akce = "zapsat_rucni2";
                List<Str_workfl_akce> seznam = new List<Str_workfl_akce>() { akce };
                seznam.AddRange(base.PropertiesAkce);
                return seznam;
            }
        }

        /// <summary>
        /// Lists employment relations visible under the chosen row rights, with the number of
        /// requests each relation appears in for the period. The _speciality step may then append
        /// further relations. A default period is replaced by Globals.AktObdobi.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetPomery(decimal os_cislo_nadriz, string co, DateTime datum, DateTime obdobi)
        {
            BraneVio.WriteLine("Pozadavekodmeny GetPomery start");
            if (obdobi == default(DateTime))
                obdobi = Globals.AktObdobi;

            #region prac_pom podřízených kdo zadaly pož. na odměny

            // Collects the relations named in prtl_porizovak for non-archived requests whose body
            // period equals obdobi, skipping process rows with sys_stav 's'. DISTINCT applies to
            // the whole tuple, so one request can count once per different sys_stav it has.
            string sql = @"SELECT DISTINCT P.id_poz, P.os_cislo, P.cislo_pom, R.sys_stav 
  from workfl_hl H, workfl_body B, prtl_porizovak P, workfl_proc R
  where H.id_poz = B.id_poz 
  and B.id_poz = P.id_poz 
  and B.obdobi = @obdobi 
and R.id_poz=H.id_poz
  and(B.archiv is null or B.archiv <> 'a')
  and(R.archiv is null or R.archiv <> 'a')
  and R.sys_stav<>'s'";
            var pp = new ParametryPrikazu()
            {
                new VelmeZo("obdobi", obdobi, DbType.Date)
            };
            DataTable tadu = new DataTable();
            tadu.Columns.Add("os_cislo", typeof(decimal));
            tadu.Columns.Add("cislo_pom", typeof(short));
            tadu.Columns.Add("id_poz", typeof(int));
            tadu.Columns.Add("sys_stav", typeof(string));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pp))
            {
                while (dr.Read())
                {
                    DataRow r = tadu.Rows.Add();
                    r["id_poz"] = dr.GetDbInt32(0);
                    r["os_cislo"] = dr.GetDbDecimal(1);
                    r["cislo_pom"] = dr.GetDbInt16(2);
                    r["sys_stav"] = dr.GetDbString(3);
                }
                dr.Close();
            }

            #endregion

            RadkovePrava radPrava = null;

            DateTime posledniDeljakt = datum.PosledniDen();

            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("cele_jmeno", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("druh_pomeru", typeof(string));
            dt.Columns.Add("nastup", typeof(DateTime));
            dt.Columns.Add("vystup", typeof(DateTime));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("poz_v_procesu", typeof(short));
            dt.Columns.Add("poz_schvalenych", typeof(short));
            dt.Columns.Add("pocty", typeof(string));

            // Rights selection: the current user's own list uses the loaded global rights. With
            // STANDARD or VICE_ICO rights, the current user's rights as of now are used. Otherwise
            // the supervisor's rights on datum are used.
            if (os_cislo_nadriz == Globals.OsCisloAktUser)
            {
                radPrava = Globals.RadkovePrava;
            }
            else if ((Globals.RadkovePrava.TypPrav == RadpravaTyp.STANDARD ||
                      Globals.RadkovePrava.TypPrav == RadpravaTyp.VICE_ICO))
            {
                radPrava = new RadkovePrava(Globals.OsCisloAktUser, DateTime.Now);
            }
            else
            {
                radPrava = new RadkovePrava(os_cislo_nadriz, datum);
            }

            string sqldotaz =
                @"select a.os_cislo, b.cislo_pom, a.prijmeni, a.jmeno, b.datum_nastupu, b.datum_ukonc,b.prac_str, b.druh_pom  from pracovnici a, prac_pom b  where a.os_cislo=b.os_cislo ";
            // "aktivni" or "p" keeps relations running on datum, "ukonc" or "u" keeps those ended
            // before datum, and any other value applies no date filter.
            if (co == "aktivni" || co == "p")
            {
                sqldotaz = sqldotaz + " and b.datum_nastupu<=" + SqlPrikaz.DateTimeToString(datum) +
                           " and (b.datum_ukonc is null OR b.datum_ukonc>=" + SqlPrikaz.DateTimeToString(datum) + ")";
            }
            else if (co == "ukonc" || co == "u")
            {
                sqldotaz = sqldotaz + " and b.datum_ukonc<" + SqlPrikaz.DateTimeToString(datum);
            }
            sqldotaz += " order by a.prijmeni, a.os_cislo, b.cislo_pom";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqldotaz, null))
            {
                while (dr.Read())
                {
                    decimal os_cislo = dr.GetDecimal(0, 0);
                    short cislo_pom = dr.GetInt16(1, -1);
                    // Only relations that the row rights allow are added; the others are skipped
                    // entirely.
                    if (radPrava.OsCislo(os_cislo, cislo_pom))
                    {
                        var dr2 = dt.Rows.Add();
                        dr2["os_cislo"] = os_cislo;
                        dr2["cislo_pom"] = cislo_pom;
                        dr2["prijmeni"] = dr.GetString(2, "").Trim();
                        dr2["jmeno"] = dr.GetString(3, "").Trim();
                        dr2["cele_jmeno"] = dr.GetString(2, "").Trim() + " " + dr.GetString(3, "").Trim();
                        DateTime? nastupdat = GetNullOrData.GetDateTime(dr, 4);
                        DateTime? vystupdat = GetNullOrData.GetDateTime(dr, 5);
                        if (nastupdat == null)
                        {
                            dr2["nastup"] = DBNull.Value;
                        }
                        else
                        {
                            dr2["nastup"] = nastupdat;
                        }
                        if (vystupdat == null)
                        {
                            dr2["vystup"] = DBNull.Value;
                        }
                        else
                        {
                            dr2["vystup"] = vystupdat;
                        }
                        dr2["prac_str"] = dr.GetString(6, "").Trim();
                        dr2["druh_pomeru"] = dr.GetString(7, "").Trim();
                        // A relation is "a" when it started by the last day returned by
                        // PosledniDen for datum and has not ended before datum. A null start date
                        // makes the lifted comparison false, giving "n".
                        if ((nastupdat <= posledniDeljakt) && (vystupdat >= datum || vystupdat == null))
                        {
                            dr2["stav"] = "a";
                        }
                        else
                        {
                            dr2["stav"] = "n";
                        }
                        #region počet požadavků

                        short vsechny = 0;
                        short schvalene = 0;
                        // Request rows with sys_stav "o" count as approved and all others as in
                        // process. Two approved and one other give "2/ 1" in "pocty".
                        foreach (DataRow x in tadu.AsEnumerable().Where(x => x.Field<decimal>("os_cislo") == os_cislo && x.Field<short>("cislo_pom") == cislo_pom))
                        {
                            if (x["sys_stav"].ToString() == "o")
                            {
                                schvalene++;
                            }
                            else
                            {
                                vsechny++;
                            }
                        }
                        dr2["poz_v_procesu"] = vsechny;
                        dr2["poz_schvalenych"] = schvalene;
                        dr2["pocty"] = schvalene.ToString() + "/ " + vsechny.ToString();

                        #endregion
                    }
                }
                dr.Close();
            }

            // Runs after the rights-filtered list is complete, so its duplicate check sees every
            // row added above.
            _speciality(ref dt, co, datum);

            BraneVio.WriteLine("Pozadavekodmeny GetPomery end");

            return dt;
        }

        /// <summary>
        /// Runs only for the customer code checked by Zakaznik.IsCurrent. It appends relations with
        /// druh_pom '4' or '6' without any rights check. Their request count columns stay null.
        /// </summary>
        private static void _speciality(ref DataTable table, string co, DateTime datum)
        {
            if (Zakaznik.IsCurrent("WELNODEX"))
            {
                DateTime posledniDeljakt = datum.PosledniDen();

                string sqldotaz =
                    @"select a.os_cislo, b.cislo_pom, a.prijmeni, a.jmeno, b.datum_nastupu, b.datum_ukonc,b.prac_str, b.druh_pom  from pracovnici a, prac_pom b 
 where a.os_cislo=b.os_cislo 
 and b.druh_pom in('4', '6') ";
                // Only the short codes "p" and "u" filter by date here. "aktivni" and "ukonc" add
                // every matching relation regardless of dates.
                if (co == "p")
                {
                    sqldotaz = sqldotaz + " and b.datum_nastupu<=" + SqlPrikaz.DateTimeToString(datum) +
                               " and (b.datum_ukonc is null OR b.datum_ukonc>=" + SqlPrikaz.DateTimeToString(datum) + ")";
                }
                else if (co == "u")
                {
                    sqldotaz = sqldotaz + " and b.datum_ukonc<" + SqlPrikaz.DateTimeToString(datum);
                }
                sqldotaz += " order by a.prijmeni, a.os_cislo, b.cislo_pom";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sqldotaz, null))
                {
                    while (dr.Read())
                    {
                        decimal os_cislo = dr.GetDecimal(0, 0);
                        short cislo_pom = dr.GetInt16(1, -1);
                        // A relation already in the table, matched by os_cislo and cislo_pom
                        // through a DataTable.Select filter string, is not added twice.
                        if (table.Select("os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString()).Length == 0)
                        {
                            var dr2 = table.Rows.Add();
                            dr2["os_cislo"] = os_cislo;
                            dr2["cislo_pom"] = cislo_pom;
                            dr2["prijmeni"] = dr.GetString(2, "").Trim();
                            dr2["jmeno"] = dr.GetString(3, "").Trim();
                            dr2["cele_jmeno"] = dr.GetString(2, "").Trim() + " " + dr.GetString(3, "").Trim();
                            DateTime? nastupdat = GetNullOrData.GetDateTime(dr, 4);
                            DateTime? vystupdat = GetNullOrData.GetDateTime(dr, 5);
                            if (nastupdat == null)
                            {
                                dr2["nastup"] = DBNull.Value;
                            }
                            else
                            {
                                dr2["nastup"] = nastupdat;
                            }
                            if (vystupdat == null)
                            {
                                dr2["vystup"] = DBNull.Value;
                            }
                            else
                            {
                                dr2["vystup"] = vystupdat;
                            }
                            dr2["prac_str"] = dr.GetString(6, "").Trim();
                            dr2["druh_pomeru"] = dr.GetString(7, "").Trim();
                            if ((nastupdat <= posledniDeljakt) && (vystupdat >= datum || vystupdat == null))
                            {
                                dr2["stav"] = "a";
                            }
                            else
                            {
                                dr2["stav"] = "n";
                            }
                        }
                    }
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// These wrappers create a fresh prtl_porizovak("prtl") per call and return its result
        /// unchanged.
        /// </summary>
        public static DataTable GetPorizZam(int id_poz, decimal os_cislo, short cislo_pom)
        {
            prtl_porizovak prtl_porizovak = new prtl_porizovak("prtl");
            return prtl_porizovak.GetPorizZam(id_poz, os_cislo, cislo_pom);
        }

        public static DataTable GetPorizZam(int id_poz)
        {
            prtl_porizovak prtl_porizovak = new prtl_porizovak("prtl");
            return prtl_porizovak.GetPorizZam(id_poz);
        }

        public static DataTable GetPorizZamOprava(int id_poz, decimal os_cislo, short cislo_pom)
        {
            prtl_porizovak prtl_porizovak = new prtl_porizovak("prtl");
            return prtl_porizovak.GetPorizZamOprava(id_poz, os_cislo, cislo_pom);
        }

        public static DataTable GetPorizZamOprava(int id_poz)
        {
            prtl_porizovak prtl_porizovak = new prtl_porizovak("prtl");
            return prtl_porizovak.GetPorizZamOprava(id_poz);
        }

        public static DataTable GetPorizZam()
        {
            prtl_porizovak prtl_porizovak = new prtl_porizovak("prtl");
            return prtl_porizovak.GetPorizZam();
        }

        /// <summary>
        /// Builds a report of employee rows from all 'odmeny' requests for the period ad_obdobi. It
        /// gives one output row per employee row that passes the global row rights, along with the
        /// requester, the request state and up to two approvers.
        /// </summary>
        public static DataTable GetOdmeny(DateTime ad_obdobi)
        {
            DataTable ld_tab = new DataTable();
            ld_tab.Columns.Add("os_cislo", typeof(decimal));
            ld_tab.Columns.Add("cislo_pom", typeof(decimal));
            ld_tab.Columns.Add("jmeno_cele", typeof(string));
            ld_tab.Columns.Add("kod", typeof(string));
            ld_tab.Columns.Add("dny", typeof(decimal));
            ld_tab.Columns.Add("hodiny", typeof(decimal));
            ld_tab.Columns.Add("sazba", typeof(decimal));
            ld_tab.Columns.Add("castka", typeof(decimal));
            ld_tab.Columns.Add("prac_str", typeof(string));
            ld_tab.Columns.Add("dat_vytvoreni", typeof(DateTime));
            ld_tab.Columns.Add("dat_schvaleni1", typeof(DateTime));
            ld_tab.Columns.Add("os_cislo_schvaleni1", typeof(string));
            ld_tab.Columns.Add("dat_schvaleni2", typeof(DateTime));
            ld_tab.Columns.Add("os_cislo_schvaleni2", typeof(string));
            ld_tab.Columns.Add("stav", typeof(string));
            ld_tab.Columns.Add("zadavatel", typeof(string));
            ld_tab.Columns.Add("id_poz", typeof(int));
            ld_tab.Columns.Add("poznamka", typeof(string));

            var jmena = new Dictionary<decimal, string>();
            var polozky = new Dictionary<short, string>();

            // The empty strings and the MinValue–MaxValue date range are passed as-is. The type
            // filter "odmeny" and ad_obdobi, given for both period bounds, are the arguments that
            // narrow the list.
            PozadavekSeznam poz = new PozadavekSeznam();

            DataTable pozTab = poz.Retrieve(0, "", "odmeny", "vse", DateTime.MinValue, DateTime.MaxValue, ad_obdobi, ad_obdobi, "", "", "");
            for (int iPoz = 0; iPoz < pozTab.Rows.Count; iPoz++)
            {
                int id_poz = Convert.ToInt32(pozTab.Rows[iPoz]["id_poz"]);
                decimal os_cislo_hlavicka = Convert.ToDecimal(pozTab.Rows[iPoz]["os_cislo"]);
                DateTime pozDatum = Convert.ToDateTime(pozTab.Rows[iPoz]["datum"]);
                string stav = Convert.ToString(pozTab.Rows[iPoz]["stav"]);
                prtl_porizovak poriz = new prtl_porizovak("prtl");
                DataTable porizTab = poriz.GetPorizZam(id_poz);
                string osCslo_schvaleni1 = string.Empty;
                DateTime schvaleni1 = default(DateTime);
                string osCslo_schvaleni2 = string.Empty;
                DateTime schvaleni2 = default(DateTime);
                DataTable porizSchval = workfl_proc.Retrieve(id_poz);
                // The process row with poradi 2 gives the first approver and poradi 3 the second;
                // rows with other values are ignored. If several rows share an order, the last one
                // read wins.
                for (int iSchvaleni = 0; iSchvaleni < porizSchval.Rows.Count; iSchvaleni++)
                {
                    int poradi = Convert.ToInt16(porizSchval.Rows[iSchvaleni]["poradi"]);
                    if (poradi > 1)
                    {
                        if (poradi == 2)     //prvni schvalovatel
                        {
                            osCslo_schvaleni1 = _getJmeno(ref jmena, Convert.ToDecimal(porizSchval.Rows[iSchvaleni]["resitel"]));
                            schvaleni1 = Convert.ToDateTime(porizSchval.Rows[iSchvaleni]["datum"]);
                        }
                        else if (poradi == 3)
                        {
                            osCslo_schvaleni2 = _getJmeno(ref jmena, Convert.ToDecimal(porizSchval.Rows[iSchvaleni]["resitel"]));
                            schvaleni2 = Convert.ToDateTime(porizSchval.Rows[iSchvaleni]["datum"]);
                        }
                    }
                }
                // The same reason text is copied to every employee row of this request.
                string duvod = workfl_body.GetDuvod(id_poz);
                for (int iPorizZam = 0; iPorizZam < porizTab.Rows.Count; iPorizZam++)
                {
                    decimal os_cislo = Convert.ToDecimal(porizTab.Rows[iPorizZam]["os_cislo"]);
                    if (Globals.RadkovePrava.OsCislo(os_cislo))
                    {
                        var dr2 = ld_tab.Rows.Add();
                        dr2["id_poz"] = id_poz;
                        dr2["zadavatel"] = _getJmeno(ref jmena, os_cislo_hlavicka);
                        dr2["stav"] = stav;
                        dr2["dat_vytvoreni"] = pozDatum;
                        // An approval date still at default(DateTime) means no approval was found,
                        // so the cell is left as DBNull.
                        if (schvaleni1 > default(DateTime))
                        {
                            dr2["dat_schvaleni1"] = schvaleni1;
                        }
                        if (!string.IsNullOrEmpty(osCslo_schvaleni1))
                        {
                            dr2["os_cislo_schvaleni1"] = osCslo_schvaleni1;
                        }
                        if (schvaleni2 > default(DateTime))
                        {
                            dr2["dat_schvaleni2"] = schvaleni2;
                        }
                        if (!string.IsNullOrEmpty(osCslo_schvaleni2))
                        {
                            dr2["os_cislo_schvaleni2"] = osCslo_schvaleni2;
                        }
                        dr2["os_cislo"] = os_cislo;
                        dr2["cislo_pom"] = porizTab.Rows[iPorizZam]["cislo_pom"];
                        dr2["jmeno_cele"] = porizTab.Rows[iPorizZam]["jmeno"];
                        // The item code is shown as the text from CisMzdPol.CisloNazev, cached per
                        // code in polozky.
                        dr2["kod"] = _getPolozka(ref polozky, Convert.ToInt16(porizTab.Rows[iPorizZam]["kod"]));
                        dr2["dny"] = porizTab.Rows[iPorizZam]["dny"];
                        dr2["hodiny"] = porizTab.Rows[iPorizZam]["hodiny"];
                        dr2["sazba"] = porizTab.Rows[iPorizZam]["sazba"];
                        dr2["castka"] = porizTab.Rows[iPorizZam]["castka"];
                        dr2["prac_str"] = porizTab.Rows[iPorizZam]["prac_str"];
                        dr2["poznamka"] = duvod;
                    }
                }
            }
            jmena.Clear();
            polozky.Clear();
            return ld_tab;
        }

        /// <summary>
        /// Chooses row rights for an issuer and period. The loaded global rights are reused only
        /// for the current user when obdobi equals their load date. Otherwise new rights are built.
        /// </summary>
        internal static RadkovePrava GetRadPrava(decimal adc_os_cis_vydavatele, DateTime obdobi)
        {
            RadkovePrava ll_prava = null;
            if (adc_os_cis_vydavatele == Globals.OsCisloAktUser
                && obdobi == Globals.RadkovePrava.Nacteno.Date)
                ll_prava = Globals.RadkovePrava;
            else
            {
                DateTime lddt_dat = obdobi;

                DateTime ld_nastupDat;
                DateTime? ld_vystupDat;
                Pracovnik.GetDatumNastupVystup(adc_os_cis_vydavatele, out ld_nastupDat, out ld_vystupDat);
                // When the issuer started between obdobi and its PosledniDen, the start date
                // replaces obdobi. Someone starting on the tenth of that month gets rights from
                // the tenth onward.
                if (ld_nastupDat <= obdobi.PosledniDen() && ld_nastupDat >= obdobi)
                    lddt_dat = ld_nastupDat;

                string ls_typ_rad_prav = Parametry.ParametrCti("TypRadPrav");
                // If that date is not its own PosledniDen and parameter TypRadPrav is not "4", the
                // rights cover the range from the date to PosledniDen. Otherwise they are built
                // for the single date.
                if (lddt_dat != lddt_dat.PosledniDen() && ls_typ_rad_prav != "4")
                    ll_prava = new RadkovePrava(adc_os_cis_vydavatele,
                        new DateTime?[] { lddt_dat, lddt_dat.PosledniDen() });
                else
                    ll_prava = new RadkovePrava(adc_os_cis_vydavatele, lddt_dat);
            }
            return ll_prava;
        }

        /// <summary>
        /// Caches surname-and-name text per personal number in jmena, so each number is looked up
        /// through Pracovnik.PrijmeniJmeno only while its cached value is null or empty.
        /// </summary>
        private static string _getJmeno(ref Dictionary<decimal, string> jmena, decimal os_cislo)
        {
            string jmeno = jmena.FirstOrDefault(dc => dc.Key == os_cislo).Value;
            if (string.IsNullOrEmpty(jmeno))
            {
                jmeno = Pracovnik.PrijmeniJmeno(os_cislo);
                jmena.Add(os_cislo, jmeno);
            }
            return jmeno;
        }

        /// <summary>
        /// Same caching for item names, keyed by item code, using CisMzdPol.CisloNazev.
        /// </summary>
        private static string _getPolozka(ref Dictionary<short, string> polozky, short kod)
        {
            string polozka = polozky.FirstOrDefault(kd => kd.Key == kod).Value;
            if (string.IsNullOrEmpty(polozka))
            {
                polozka = CisMzdPol.CisloNazev(kod);
                polozky.Add(kod, polozka);
            }
            return polozka;
        }

        /// <summary>
        /// Returns 332 when PravaAkce.PravaNaCitlivePozadavky is true, and otherwise the inherited
        /// value.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky)
                {
                    return 332;
                }
                return base.IdPravaProhlizeni;
            }
        }

        /// <summary>
        /// Returns false for a request whose sys_stav is "s". Otherwise it returns true only when
        /// budgety_pohyby has no row with this guid and rezervace 0.
        /// </summary>
        internal static bool PovolenoPokracovat(string guid, int id_pozadavku)
        {
            if (GetSystav(id_pozadavku) == "s")
                return false;

            var pp = new ParametryPrikazu { new VelmeZo("guid", DbType.String, guid) };
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from budgety_pohyby where guid=@guid and rezervace=0 ", ref pp) == 0;
        }
    }
}
