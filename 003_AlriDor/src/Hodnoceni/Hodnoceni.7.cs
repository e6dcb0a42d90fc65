/*
 * Writes and checks evaluation data. Goal rows go into hz_hod_cil and development rows into
 * hz_hod_roz, with optional long texts stored through SqlPrikaz.SaveTextToInfoBlob. Verbal
 * evaluation blobs in hz_hod_slo are updated, and the competencies, goals and verbal parts of an
 * evaluation are checked for completeness. id_ha and os_cislo are looked up from a cached copy of
 * hz_hod_hla. Most branches depend on string values read by key from a ParamsH instance, such as
 * "cile_poznamka_v" and "rozv_cislo_dddw". Inserts leave {0} in the id position for
 * SqlPrikaz.InsertWithSerial. Small serializable data classes follow at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Extensions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using Telerik.Web.UI;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {

        /// <summary>
        /// Insert method
        /// </summary>
        public static void Insert_cile(int idp, short druh, short sta_edt, int cil, string text, short vaha, System.Nullable<decimal> hodnota, System.Nullable<int> hodnoceni, System.Nullable<DateTime> termin, string poznamka, short zdroj, string kroky, String ocek_vystup)
        {
            // Dopl is read by key several times below, and each lookup returns a string that is
            // compared with codes such as "0" or "2".
            ParamsH Dopl = new ParamsH();
            // MaxBlb is the length limit for kroky and, when notes go to a blob, for poznamka;
            // other texts are cut at 250.
            Int16 MaxBlb = Convert.ToInt16(Parametry.ParametrCti("MaxBlobPoznamka"));
            // Each text is replaced by the value InputChecker.Text returns, so the later trimming
            // works on the checked strings.
            text = Security.InputChecker.Text(text, "Text");
            poznamka = Security.InputChecker.Text(poznamka, "Poznámka");
            ocek_vystup = Security.InputChecker.Text(ocek_vystup, "Očekávaný výstup");
            kroky = Security.InputChecker.Text(kroky, "Kroky vedoucí k dosažení");

            // Null becomes "", and otherwise the text is cut to 250 characters and trimmed, so a
            // 300-character text keeps its first 250 and may end up shorter after Trim.
            text = text == null ? "" : text.Substring(0, text.Length > 250 ? 250 : text.Length).Trim();
            ocek_vystup = ocek_vystup == null ? "" : ocek_vystup.Substring(0, ocek_vystup.Length > 250 ? 250 : ocek_vystup.Length).Trim();
            // kroky is cut to MaxBlb characters rather than 250 because it is saved through
            // SaveTextToInfoBlob in every case.
            kroky = kroky == null ? "" : kroky.Substring(0, kroky.Length > MaxBlb ? MaxBlb : kroky.Length).Trim();
            // The decimal built with scale 2 is 9999.99, so 12345.678 becomes 9999.99 and -20000
            // becomes -9999.99. Values inside the range are rounded to two places with banker's
            // rounding (12.345 becomes 12.34), and null stays null.
            hodnota = hodnota.HasValue ? (Math.Abs(hodnota.Value) > new Decimal(999999, 0, 0, false, 2) ? hodnota.Value > 0 ? new Decimal(999999, 0, 0, false, 2) : new Decimal(999999, 0, 0, true, 2) : Math.Round(hodnota.Value, 2, MidpointRounding.ToEven)) : new Decimal?();
            // If cile_poznamka_v is not "2", the note is stored inline and cut to 250 characters;
            // otherwise it goes to a blob and is cut to MaxBlb. A null note stays null because of
            // the ?. operator.
            poznamka = Dopl["cile_poznamka_v", null] != "2" ? poznamka?.Substring(0, poznamka.Length > 250 ? 250 : poznamka.Length).Trim() : poznamka?.Substring(0, poznamka.Length > MaxBlb ? MaxBlb : poznamka.Length).Trim();
            string Saint = (Dopl["cile_samohodnoceni", null]);
            // For druh 2, Saint is forced to "0", which later sets sta_edt to 2 and skips the
            // second, paired row.
            Saint = (druh == 2 ? "0" : Saint);
            
            // These parameter objects are built once and reused in several ParametryPrikazu lists
            // below.
            var idParam = new VelmeZo("idp", idp);
            var druhParam = new VelmeZo("druh", druh);
            var sta_edtParam = new VelmeZo("sta_edt", sta_edt);
            var cilParam = new VelmeZo("cil", cil);
            var textParam = new VelmeZo("text", text, null, DbType.String);

            // For the customer PELRONO, a non-zero cil is accepted only when its hod_krit.typ_cilu
            // is 0 or no row is found. The unboxing cast requires the scalar to be a boxed Int16.
            if (Zakaznik.IsCurrent("PELRONO") && cil != 0)
            {
                ParametryPrikazu parCil = new ParametryPrikazu() { cilParam };
                object typ_cilu = SqlPrikaz.ExecuteScalar("SELECT typ_cilu FROM hod_krit k WHERE k.cislo = @cil", ref parCil);
                Int16 typ_cilu_INT = 0;
                if (typ_cilu != null)
                {
                    typ_cilu_INT = (Int16)typ_cilu;
                }
                if (typ_cilu_INT != 0)
                {
                    throw new Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Nelze vložit jiný než individuální cíl%]"));
                }
            }

            var parametry = new ParametryPrikazu() { idParam, druhParam, sta_edtParam };
            // Counts the goals already stored for this idp, druh and sta_edt, for the limit check
            // below.
            int pc_existjici = SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM hz_hod_cil WHERE idp = @idp AND druh = @druh AND sta_edt = @sta_edt", 0, ref parametry);
            int cilCznt;
            // The limit applies only when cile_cil_pocet_max parses to a positive number. With a
            // maximum of 5 and 5 existing goals the insert is refused, while 0 or a non-numeric
            // value means no limit.
            if (Int32.TryParse(Dopl["cile_cil_pocet_max", null], out cilCznt) && cilCznt > 0 && cilCznt <= pc_existjici)
            {
                throw new Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Překročili jste maximální množství cílů%]"));
            }

            // When cile_cil_dddw for this evaluation's id_ha is "0", duplicates are matched by
            // cil; otherwise they are matched by text. This duplicate query does not filter on
            // sta_edt.
            string entryWhere = Dopl["cile_cil_dddw", GetIdHa(idp)] == "0" ? "cil = @cil" : "text = @text";
            parametry = new ParametryPrikazu() { idParam, druhParam, sta_edtParam, cilParam, textParam };
            // If a match exists, or if cil is 0 and text is empty, execution falls through to the
            // "already contained" exception at the end.
            if (SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM hz_hod_cil WHERE idp = @idp AND druh = @druh AND " + entryWhere, 0, ref parametry) == 0)
            {
                if (cil != 0 || text != "")
                {
                    // In text-matching mode the goal is stored with cil 0, so only its text
                    // identifies it.
                    if (Dopl["cile_cil_dddw", GetIdHa(idp)] != "0")
                    {
                        cil = 0;
                    }

                    //Zjistit maximální pořadové číslo PC existujícího cíle
                    string maxPC = "SELECT MAX(pc) FROM hz_hod_cil WHERE (idp = @idp) AND (druh = @druh)";
                    parametry = new ParametryPrikazu() { idParam, druhParam };
                    // The new pc is one above the highest pc for this idp and druh, so a MAX of 3
                    // gives pc 4. The 0 argument is the default passed to ExecuteScalar.
                    int novePC = SqlPrikaz.ExecuteScalar<int>(maxPC, 0, ref parametry) + 1;

                    var cilePcParam = new VelmeZo("pc", novePC);
                    Int32? p_id_poznamky = null;
                    // In blob mode, any id_poznamky already held by a row with the new pc is read
                    // first. Because pc was just computed as MAX+1, such a row normally does not
                    // exist, so the ref id usually starts as null.
                    if (Dopl["cile_poznamka_v", null] == "2")
                    {
                        parametry = new ParametryPrikazu() { idParam, druhParam, cilePcParam };
                        p_id_poznamky = SqlPrikaz.ExecuteScalar<Int32?>(
                            "SELECT id_poznamky FROM hz_hod_cil WHERE druh = @druh AND idp = @idp AND pc = @pc", null, ref parametry);
                        // p_id_poznamky is passed by ref, and its value after this call is what
                        // the blob-mode INSERT stores in id_poznamky.
                        SqlPrikaz.SaveTextToInfoBlob(
                            ref p_id_poznamky,
                            Globals.OsCislo,
                            Globals.OsCisloPomer.CisloPom,
                            7,
                            null,
                            null,
                            poznamka,
                            true,
                            null,
                            null);
                    }

                    // kroky are saved through SaveTextToInfoBlob in both note modes, and
                    // p_id_kroky after the call is written to the id_kroky column.
                    parametry = new ParametryPrikazu() { idParam, druhParam, cilePcParam };
                    Int32? p_id_kroky = SqlPrikaz.ExecuteScalar<Int32?>(
                        "SELECT id_kroky FROM hz_hod_cil WHERE druh = @druh AND idp = @idp AND pc = @pc", null, ref parametry);
                    SqlPrikaz.SaveTextToInfoBlob(
                        ref p_id_kroky,
                        Globals.OsCislo,
                        Globals.OsCisloPomer.CisloPom,
                        60,
                        null,
                        null,
                        kroky,
                        true,
                        null,
                        null);


                    // When self-evaluation is off, the single row is stored under sta_edt 2,
                    // whatever value was passed in.
                    if (Saint == "0")
                    {
                        sta_edt = 2;
                    }
                    string ins = "";
                    // The two INSERT variants differ only in the note column: the inline poznamka
                    // text, or id_poznamky pointing to the blob.
                    if (Dopl["cile_poznamka_v", null] != "2")
                    {
                        // The {0} in the id position is left for InsertWithSerial, which receives
                        // the table name and the id column. hodnoceni becomes the literal NULL
                        // when it has no value, and datum is today's date without a time.
                        ins = "INSERT INTO hz_hod_cil (id, idp, druh, pc, sta_edt, cil, text, vaha, hodnota, hodnoceni, termin, poznamka, zdroj, datum, id_kroky, ocek_vystup)"
                        + " VALUES ({0}, " + idp + ", " + druh + ", " + novePC + ", " + sta_edt + ", " + cil
                        + ", " + SqlPrikaz.ValueToString(text) + ", " + vaha + ", "
                        + SqlPrikaz.ValueToString(hodnota) + ", "
                        + (hodnoceni == null ? "NULL" : hodnoceni.ToString()) + ", "
                        + SqlPrikaz.ValueToString(termin) + ", "
                        + SqlPrikaz.ValueToString(poznamka) + ", " + zdroj + ", "
                        + SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", "
                        + SqlPrikaz.ValueToString(p_id_kroky) + ", "
                        + SqlPrikaz.ValueToString(ocek_vystup) + " )";
                    }
                    else
                    {
                        ins = "INSERT INTO hz_hod_cil (id, idp, druh, pc, sta_edt, cil, text, vaha, hodnota, hodnoceni, termin, id_poznamky, zdroj, datum, id_kroky, ocek_vystup)"
                        + " VALUES ({0}, " + idp + ", " + druh + ", " + novePC + ", " + sta_edt + ", " + cil
                        + ", " + SqlPrikaz.ValueToString(text) + ", " + vaha + ", "
                        + SqlPrikaz.ValueToString(hodnota) + ", "
                        + (hodnoceni == null ? "NULL" : hodnoceni.ToString()) + ", "
                        + SqlPrikaz.ValueToString(termin) + ", "
                        + SqlPrikaz.ValueToString(p_id_poznamky) + ", " + zdroj + ", "
                        + SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", "
                        + SqlPrikaz.ValueToString(p_id_kroky) + ", "
                        + SqlPrikaz.ValueToString(ocek_vystup) + " )";
                    }
                    SqlPrikaz.InsertWithSerial(ins, "hz_hod_cil", "id", true);

                    // With self-evaluation on, a paired row is added with the same pc and the
                    // other sta_edt: 1 becomes 2, and any other value becomes 1. The paired row
                    // has no hodnoceni and no note.
                    if (Saint != "0")
                    {
                        ins = "INSERT INTO hz_hod_cil (id, idp, druh, pc, sta_edt, cil, text, vaha, hodnota, termin, zdroj, datum, id_kroky, ocek_vystup)"
                        + " VALUES ({0}, " + idp + ", " + druh + ", " + novePC + ", " + (sta_edt == 1 ? 2 : 1) + ", " + cil 
                        + ", " + SqlPrikaz.ValueToString(text) + ", " + vaha + ", "
                        + SqlPrikaz.ValueToString(hodnota) + ", "
                        + SqlPrikaz.ValueToString(termin) + ", " + zdroj + ", "
                        + SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", "
                        + SqlPrikaz.ValueToString(p_id_kroky) + ", "
                        + SqlPrikaz.ValueToString(ocek_vystup) + " )";
                        SqlPrikaz.InsertWithSerial(ins, "hz_hod_cil", "id", true);
                    }
                    // Returns after a successful insert so that the duplicate exception below is
                    // not thrown.
                    return;
                }
            }
            // Reached both for duplicates and for an empty goal (cil 0 and text ""), so both cases
            // show the same message.
            throw new Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Cíl který jste se pokusili vložit je již v tabulce obsažen%]"));
        }

        /// <summary>
        /// Insert method
        /// </summary>
        public static void Insert_Vzdelavani(int idp, string kompetence, string cil, System.Nullable<System.DateTime> termin, string poznamka, string zpusob)
        {
            // Any validation or lock message produced by the full overload is discarded, so a
            // refused insert ends silently for callers of this overload.
            string error;
            Insert_Vzdelavani(idp, kompetence, cil, termin, poznamka, zpusob, out error);
        }


        /// <summary>
        /// Insert method
        /// </summary>
        public static void Insert_Vzdelavani(int idp, string kompetence, string cil, System.Nullable<System.DateTime> termin, string poznamka, string zpusob, out string error)
        {
            error = "";
            // An empty cil is turned into null, so the SQL below receives null rather than an
            // empty string.
            cil = string.IsNullOrEmpty(cil) ? null : cil;

            // The values InputChecker.Text returns are not assigned, so the original strings are
            // used below.
            Security.InputChecker.Text(kompetence, "Kompetence");
            Security.InputChecker.Text(cil, "Cíl");
            Security.InputChecker.Text(poznamka, "Poznámka");
            Security.InputChecker.Text(zpusob, "Způsob");

            // An empty note becomes null. A note made only of spaces passes this check and is
            // trimmed to "" instead.
            poznamka = poznamka == "" ? null : poznamka;
            poznamka = poznamka == null ? null : poznamka.Trim();
            kompetence = kompetence == null ? kompetence : kompetence.Trim();
            ParamsH Dopl = new ParamsH();
            // ano selects the validation mode: "0" needs an activity or a note, "1" needs a new
            // activity not already stored for idp, and "2" needs both an activity and a note.
            string ano = Dopl["rozv_cislo_dddw", null];
            DateTime? platny_od, neplatny_od;
            // The validity dates are used only for the pozadav_funk row inserted further down.
            getPlatnotPristiAkce(idp, out platny_od, out neplatny_od);

            string sel = "SELECT COUNT(*) FROM hz_hod_roz WHERE (idp = " + idp + ") AND (cil = " + SqlPrikaz.ValueToString(cil) + ")";

            // && binds tighter than ||, so this is three mode-specific conditions joined by OR.
            // Short-circuiting means the count query sel runs here only in mode "1" with a cil. A
            // mode other than "0", "1" or "2" inserts nothing and leaves error empty.
            if (ano == "0" && !(string.IsNullOrEmpty(cil) && string.IsNullOrEmpty(poznamka)) || (ano == "1" && !string.IsNullOrEmpty(cil) && SqlPrikaz.ExecuteScalarInt32(sel) == 0) || (ano == "2" && !string.IsNullOrEmpty(cil) && !string.IsNullOrEmpty(poznamka)))
            {
                // A locked action blocks the insert and adds a message instead.
                if (!VzdelavaniAkceZamknuto(idp, "hz_hod_hla"))
                {
                    // The new pc is MAX(pc)+1 over all rows for this idp; the 0 argument is passed
                    // as the default.
                    int max_pc = SqlPrikaz.ExecuteScalarInt32("SELECT MAX(pc) FROM hz_hod_roz WHERE idp = " + idp, 0) + 1;
                    string str_termin = (termin == null) ? "NULL" : SqlPrikaz.DateTimeToString(termin);
                    int? pom = null;
                    // In blob mode the note is saved as blob type 50 and its id goes to id_blobu.
                    // The first 250 characters are still written to poznamka in both modes.
                    if (Dopl["rozv_poznamka_v", null] == "2")
                    {
                        SqlPrikaz.SaveTextToInfoBlob(
                            ref pom,
                            Globals.OsCislo,
                            Globals.OsCisloPomer.CisloPom,
                            50,
                            null,
                            null,
                            poznamka,
                            true,
                            null,
                            null);
                    }
                    string ins;
                    if (Dopl["rozv_poznamka_v", null] != "2")
                    {
                        ins = "INSERT INTO hz_hod_roz (id, idp, pc, cil, termin, kompetence, poznamka, zpusob)"
                          + " VALUES ({0}, " + idp + ", " + max_pc + ", " + SqlPrikaz.ValueToString(cil) + ", "
                          + str_termin + ", " + SqlPrikaz.ValueToString(kompetence) + ", "
                          + SqlPrikaz.ValueToString(poznamka == null ? (string)null : poznamka.Left(250)) + ", " + SqlPrikaz.ValueToString(zpusob) + ")";
                    }
                    else
                    {
                        ins = "INSERT INTO hz_hod_roz (id, idp, pc, cil, termin, kompetence, poznamka, id_blobu, zpusob)"
                          + " VALUES ({0}, " + idp + ", " + max_pc + ", " + SqlPrikaz.ValueToString(cil) + ", "
                          + str_termin + ", " + SqlPrikaz.ValueToString(kompetence) + ", "
                          + SqlPrikaz.ValueToString(poznamka == null ? (string)null : poznamka.Left(250)) + ", " + SqlPrikaz.ValueToString(pom) + ", " + SqlPrikaz.ValueToString(zpusob) + ")";
                    }

                    // The value InsertWithSerial returns is kept in pom2 and written to
                    // id_ext_vazby of the pozadav_funk row.
                    int pom2 = SqlPrikaz.InsertWithSerial(ins, "hz_hod_roz", "id", true);


                    // When rozv_do_vzdelavani is "0" and an activity was chosen, a pozadav_funk
                    // row with druh 9 and new_ref 1 is also inserted. It uses the current
                    // Globals.OsCislo and the validity range read earlier.
                    if (Dopl["rozv_do_vzdelavani", null] == "0" && !string.IsNullOrEmpty(cil))
                    {
                        ins = "INSERT INTO pozadav_funk ( c_skol ,os_cislo ,druh ,termin ,id_ext_vazby, datum_od, datum_do, new_ref ) VALUES( "
     + SqlPrikaz.ValueToString(cil) + ", " + SqlPrikaz.ValueToString(Globals.OsCislo) + ", 9, " + str_termin + ", " + SqlPrikaz.ValueToString(pom2) + ", " + SqlPrikaz.ValueToString(platny_od) + ", " + SqlPrikaz.ValueToString(neplatny_od) + ", 1)";
                        SqlPrikaz.ExecuteNonQuery(ins);
                    }
                    return;
                }
                else
                {
                    // Nothing is written when the action is locked, and only this message is
                    // returned.
                    error += ReadGlobalResource.ZmenaTextu("[%Vzdělávací akce je zamknuta, nelze ji editovat%]");
                }
            }
            else if (ano == "0")
            {
                // In mode "0" the insert condition failed only when both cil and poznamka are
                // empty, so this check always adds the message here.
                if (string.IsNullOrEmpty(cil) && string.IsNullOrEmpty(poznamka))
                {
                    error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita nebo poznámka%]");
                }
            }
            else if (ano == "1")
            {
                // Mode "1" may run the count query sel up to twice more to decide which message to
                // add.
                if (string.IsNullOrEmpty(cil) || SqlPrikaz.ExecuteScalarInt32(sel) != 0)
                {
                    if (string.IsNullOrEmpty(cil))
                    {
                        error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita%]");
                    }
                    else if (SqlPrikaz.ExecuteScalarInt32(sel) != 0)
                    {
                        error += ReadGlobalResource.ZmenaTextu("[%Vybraná vzdělávací aktivita je již uložena%]");
                    }
                }
            }
            else if (ano == "2")
            {
                // Mode "2" reports a single combined message when either the activity or the note
                // is missing.
                if (string.IsNullOrEmpty(cil) || string.IsNullOrEmpty(poznamka))
                {
                    error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita a poznámka%]");
                }
            }
        }

        /// <summary>
        /// Update Slovní hodnocení method
        /// </summary>
        public static void Update_Slovni(int idp, string poznamka, string pozadavek, int sta_edt)
        {
            // The value InputChecker.Text returns is discarded, and pozadavek is used as given.
            Security.InputChecker.Text(pozadavek, "Požadavek");
            var pozadavekParam = new VelmeZo("pozadavek", pozadavek, null, DbType.String);
            var parametry = new ParametryPrikazu() { pozadavekParam };
            // Reads the blob id of the druh 1 verbal evaluation row for this idp, pozadavek and
            // sta_edt, or null if there is none.
            int? id_txt = SqlPrikaz.ExecuteScalar<int?>("SELECT id_blobu FROM hz_hod_slo WHERE ( idp = " + idp 
                + " ) AND ( pozadavek = @pozadavek) AND ( druh = 1 ) AND ( sta_edt = " + sta_edt + " )", null, ref parametry);
            // Work is done only when a blob already exists or new non-empty text was given, so an
            // empty note with no existing blob changes nothing.
            if (id_txt != null || !(string.Empty == poznamka || poznamka == null))
            {
                String oldPoznamka = null;
                if (id_txt != null)
                {
                    // The stored text is loaded only to compare it with the new one.
                    oldPoznamka = SqlPrikaz.ExecuteScalarBlobString((Int32)id_txt);
                }
                if (poznamka != null)
                {
                    // A note made only of spaces becomes null, which clears the stored text.
                    poznamka = (poznamka.Trim() == string.Empty ? null : poznamka.Trim());
                }
                // Trimmed texts are compared, so a change from "Dobrý " to "Dobrý" saves nothing.
                if (oldPoznamka?.Trim() != poznamka?.Trim())
                {
                    // The text is saved as blob type 10 through the by-ref id_txt. The UPDATE then
                    // writes the resulting id, or null, back to every matching hz_hod_slo row.
                    SqlPrikaz.SaveTextToInfoBlob(ref id_txt,
                                                 Globals.OsCislo,
                                                 Globals.OsCisloPomer.CisloPom,
                                                 10,
                                                 null,
                                                 null,
                                                 poznamka,
                                                 true);
                    parametry = new ParametryPrikazu() { pozadavekParam };
                    SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_slo SET id_blobu = " + (id_txt == null ? "null" : id_txt.ToString())
                           + " WHERE ( idp = " + idp + " ) AND ( pozadavek = @pozadavek) AND ( druh = 1 ) AND ( sta_edt = " + sta_edt + " )", true, parametry);
                }
            }
        }

        /// <summary>
        /// Kontrola jestli jsou ohodnocení cíle, kompetence a slovní hodnocení
        /// </summary>
        public static bool KontrolaVyplneniHodnoceni(int idp, Int16 sta_edt, ref List<Int16> oblasti, ref string message)
        {
            // A null or empty oblasti means all areas are checked: 1 is competencies, 2 is goals
            // and 4 is verbal evaluation. message is appended to, not reset, and oblasti is
            // replaced with the list of areas that failed.
            bool vse_ok = true;
            List<Int16> ustOblasti = new List<Int16>();
            if (oblasti == null || oblasti.Count == 0 || oblasti.Contains(1))
            {
                // Counts competency rows that have no body_obd value; a single such row marks area
                // 1 as incomplete.
                int kompNonCount = Kompetence(idp, null, sta_edt).Select("body_obd IS NULL").Count();
                if (kompNonCount > 0)
                {
                    vse_ok = false;
                    ustOblasti.Add(1);
                    message += ReadGlobalResource.ZmenaTextu("[%Nejsou ohodnoceny všechny kompetence%]. ");
                }
            }
            if (oblasti == null || oblasti.Count == 0 || oblasti.Contains(2))
            {
                // Counts druh 1 goal rows whose hodnoceni is null, skipping rows whose empty
                // column is true.
                int cile1Count = Cile(idp, 1, sta_edt).Select("hodnoceni IS NULL AND NOT empty").Count();
                if (cile1Count > 0)
                {
                    vse_ok = false;
                    ustOblasti.Add(2);
                    message += ReadGlobalResource.ZmenaTextu("[%Nejsou ohodnoceny všechny cíle%]. ");
                }
            }
            if (oblasti == null || oblasti.Count == 0 || oblasti.Contains(4))
            {
                // Rows whose poznamka is null or blank after TRIM count as unfilled verbal
                // evaluations.
                int slovniCount = Slovni(idp, sta_edt).Select("poznamka IS NULL OR TRIM(poznamka) = ''")?.Count() ?? 0;
                if (slovniCount > 0)
                {
                    vse_ok = false;
                    ustOblasti.Add(4);
                    message += ReadGlobalResource.ZmenaTextu("[%Nejsou vypněna všechna slovní hodnocení%]. ");
                }

            }
            // The caller's list is replaced with the failing areas, which is an empty list when
            // vse_ok is true.
            oblasti = ustOblasti;
            return vse_ok;
        }


        /// <summary>
        /// Reset DataTables buffers
        /// </summary>
        public static void ClearBuff()
        {
            // Sets each of these buffer fields to null, so any later reader of them finds them
            // empty.
            zalCile = null;
            zalCiselCelk = null;
            zalCiselCile = null;
            zalCiselKomp = null;
            zalKritCile = null;
            zalSkoleni = null;
            zalVzdelavani = null;
            zalCislSko = null;
            zalKompetence = null;
            zalCiselBuff = null;
            zalCiselTypSkol = null;
        }
        
        /// <summary>
        /// Get Íd_ha and os_cislo FROM hz_hod_hla of Id from hz_hod_hla
        /// </summary>
        public static int GetIdHaAndOscFromIdH(int id, ref decimal osCislo)
        {
            // The whole hz_hod_hla table is cached under one key as tuples of id, id_ha, os_cislo
            // and cislo_pom, with 5d as the cache argument.
            string cacheKey = "hz_hod_hla_id_idha_oscislo_cislopom";
            List<Tuple<int, int, decimal, Int16>> dataBuff = (List<Tuple<int, int, decimal, Int16>>)CacheInfo.GetItemFromCache(cacheKey);

            if (dataBuff == null)
            {
                string sel = "SELECT id, id_ha, os_cislo, cislo_pom FROM hz_hod_hla";
                dataBuff = new List<Tuple<int, int, decimal, Int16>>();

                // The reader is disposed by the using block once every row has been copied into
                // the list.
                using (IDataReader TabWorkDataRead = SqlPrikaz.ExecuteReader(sel, null))
                {
                    while (TabWorkDataRead.Read())
                    {
                        // GetNullOrData receives 0 as the default for each column.
                        dataBuff.Add(new Tuple<int, int, decimal, Int16>(GetNullOrData.GetInt32(TabWorkDataRead, "id", 0), 
                                                          GetNullOrData.GetInt32(TabWorkDataRead, "id_ha", 0),
                                                          GetNullOrData.GetDecimal(TabWorkDataRead, "os_cislo", 0),
                                                          GetNullOrData.GetInt16(TabWorkDataRead, "cislo_pom", 0)));
                    }
                }
                CacheInfo.AddItemToCache(cacheKey, dataBuff, 5d);
            }

            // The first tuple with a matching id is used. For an unknown id, both osCislo and the
            // returned id_ha are 0. cislo_pom is cached but not read here.
            Tuple<int, int, decimal, Int16> oneData = ((List<Tuple<int, int, decimal, Int16>>)dataBuff)
                .FindAll(x => x.Item1 == id).FirstOrDefault();
            osCislo = oneData?.Item3
                ?? 0;
            return oneData?.Item2
                ?? 0;
        }

        /// <summary>
        /// Get Íd_ha FROM hz_hod_hla of Id from hz_hod_hla
        /// </summary>
        public static int GetIdHa(int id)
        {
            // Calls the combined lookup and discards os_cislo, returning only id_ha.
            Decimal osCislo = 0;
            return GetIdHaAndOscFromIdH(id, ref osCislo);
        }


        #region classes HZ_CIS_STUPNE, HonoticiOtazka, SluzebniHodnoceni


        /// <summary>
        /// HodnoceniText mirrors Hodnoceni as text. The getter formats two decimals in the current
        /// culture, so 1.5 gives "1.50", and the setter stores null when the text does not parse as
        /// a decimal.
        /// </summary>
        [DataContract]
        public class hz_cis_stupne
        {
            [DataMember]
            public int Id { get; set; }
            [DataMember]
            public decimal? Hodnoceni { get; set; }
            [DataMember]
            public string HodnoceniText
            {
                get { return Hodnoceni.HasValue ? Hodnoceni.Value.ToString("0.00") : string.Empty; }
                set { decimal d; if (decimal.TryParse(value, out d)) Hodnoceni = d; else Hodnoceni = null; }
            }
            [DataMember]
            public string Vyznam { get; set; }
        }

        /// <summary>
        /// Rating question with the same HodnoceniText mapping as hz_cis_stupne: an unparsable
        /// value clears Hodnoceni, and a null Hodnoceni reads as an empty string.
        /// </summary>
        [DataContract]
        public class HonoticiOtazka
        {
            [DataMember]
            public int Id { get; set; }
            [DataMember]
            public int Idp { get; set; }
            [DataMember]
            public int? PCislo { get; set; }
            [DataMember]
            public string Otazka { get; set; }
            [DataMember]
            public string Vyznam { get; set; }
            [DataMember]
            public decimal? Hodnoceni { get; set; }
            [DataMember]
            public string HodnoceniText
            {
                get { return Hodnoceni.HasValue ? Hodnoceni.Value.ToString("0.00") : string.Empty; }
                set { decimal d; if (decimal.TryParse(value, out d)) Hodnoceni = d; else Hodnoceni = null; }
            }
            [DataMember]
            public string HodnoceniVyznam { get; set; }
            [DataMember]
            public string Poznamka { get; set; }
        }

        /// <summary>
        /// Plain holder for report items. The constructor stores the two list references it
        /// receives as they are.
        /// </summary>
        public class Sestava_item
        {
            public Sestava_item() { }
            public Sestava_item(string p_typ, string p_nazev, Int16 p_value, List<string> p_zalozky, List<string> p_viditelne)
            {
                typ = p_typ;
                nazev = p_nazev;
                value = p_value;
                zalozky = p_zalozky;
                viditelne = p_viditelne;
            }

            public string typ { get; set; }
            public string nazev { get; set; }
            public Int16 value { get; set; }
            public List<string> zalozky { get; set; }
            public List<string> viditelne { get; set; }
        }

        /// <summary>
        /// hodnoceni platovych treid pro sluzebni urednika
        /// </summary>
        public partial class SluzebniHodnoceni
        {
            /// <summary>
            /// Properties of one civil-servant salary evaluation, set by callers or through nacist.
            /// </summary>
            public int idp { get; set; }

            public Int16? hodnoceni { get; set; }

            public Int16? navrh { get; set; }

            public decimal os_hodn { get; set; }

            public decimal vypoc_pripl { get; set; }

            public decimal vypoc_koef { get; set; }

            public decimal? navrh_pripl { get; set; }

            public bool navrh_odb { get; set; }

            public string odb_duvod { get; set; }

            public int? odb_duvod_id { get; set; }

            public bool odb { get; set; }

            public DateTime? datum { get; set; }

            public DateTime hod_termin_od { get; set; }

            public SluzebniHodnoceni() { }

            /// <summary>
            /// Passes idp to nacist, while the parameterless constructor leaves every property at
            /// its default.
            /// </summary>
            public SluzebniHodnoceni(int idp)
            {
                nacist(idp);
            }
        }

        #endregion
    }
}
