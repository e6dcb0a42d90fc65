/*
 * Implements the personal-data change request on top of PozadavekZpracovaniAbstract. Request
 * contents are kept as generic rows in workfl_zazn, one row per record, told apart by a klic such
 * as "vzdelani", "jazyky" or "prubeh", with a "_p" suffix for the original values. The Get methods
 * map those generic columns back into Str structures and the Insert methods write them, so each
 * pair must agree on the column mapping. When id_poz is 0, the Get methods return the list held in
 * the session instead of reading the database. ZapisPrubehZam and ZapisDuchod apply a request to
 * the employee tables by comparing stored values and writing only the changed columns, while the
 * mail override builds notification text from the workflow state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Telerik.Web.UI;

using AlriDor.Personal;
using AlriDor.Obecne;
using AlriDor.Funkce;
using static AlriDor.Data.SqlPrikaz;
using static AlriDor.Data.GetNullOrData;
using AlriDor.Extensions;
using AlriDor.Data;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// zmena osobnich udaju
    /// </summary>
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Applies the employment-history rows of a request to prubeh_zam_cis for the request's
        /// os_cislo. Each item not flagged smazano is matched by id against the employee's current
        /// history. A match gets an UPDATE of only the columns whose values differ, and no match
        /// gets an INSERT. Items flagged smazano are deleted afterwards in a separate pass, so all
        /// updates and inserts run before any delete.
        /// </summary>
        public static void ZapisPrubehZam(Str_pozadavek poz)
        {
            Zamestnanec zam = new Zamestnanec();
            // Current history rows form the base for comparison; the item ids from the request are
            // looked up in this table by its id column.
            DataTable dt = zam.PrubehZamestnani(poz.Hlavicka.os_cislo, false);

            // Reads the request's rows stored under klic "prubeh", the edited values rather than
            // the "_p" originals.
            List<Pozadavekzmosudaju.StrPrubehZam> list = Pozadavekzmosudaju.GetPrubehZam(poz.Hlavicka.id_poz);

            foreach (var item in list)
            {
                if (!item.smazano)
                {
                    // A fresh parameter set is built per item, so an item's UPDATE carries only
                    // the parameters for that item's changed columns.
                    ParametryPrikazu pms = new ParametryPrikazu();
                    pms.Add(new VelmeZoOsCislo(poz.Hlavicka.os_cislo));

                    // The DataTable.Select filter is built from the integer id, so item.id 42
                    // gives "id=42". GetPrubehZam reads a missing id as 0, so such an item matches
                    // only an existing row with id 0 and is otherwise inserted.
                    var prm = dt.Select("id=" + item.id);
                    if (prm.Length > 0)
                    {
                        // Accumulates "column=@param," fragments for each changed field; the
                        // trailing comma is removed before the UPDATE is built.
                        string colupdate = "";

                        {//datum_nastupu 
                            // Each block below follows the same pattern: read the stored value,
                            // compare it with the request value, and add a SET fragment plus its
                            // parameter only when the two differ.
                            var b = GetNullOrData.GetDateTime(prm[0]["datum_nastupu"]);
                            string t = "";
                            if (b != item.datum_nastupu)
                            {
                                t = "datum_nastupu = @datum_nastupu";
                                pms.Add(new VelmeZoDatum("datum_nastupu", item.datum_nastupu));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //datum_ukonc 
                            var b =  GetNullOrData.GetDateTime(prm[0]["datum_ukonc"]);
                            string t = "";
                            if (b != item.datum_ukonc)
                            {
                                t = "datum_ukonc = @datum_ukonc";
                                pms.Add(new VelmeZoDatum("datum_ukonc", item.datum_ukonc));
                            }   
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //naz_org 
                            var b = GetNullOrData.GetString(prm[0]["naz_org"]);
                            string t = "";
                            // String fields are compared through the NullOrEmptyEquals extension
                            // with StringComparison.Ordinal rather than with !=.
                            if (!b.NullOrEmptyEquals(item.naz_org, true, StringComparison.Ordinal))
                            {
                                t = "naz_org=@naz_org";
                                pms.Add(new VelmeZoString("naz_org", item.naz_org));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //pozice 
                            var b = GetNullOrData.GetString(prm[0]["pozice"]);
                            string t = "";
                            if (!b.NullOrEmptyEquals(item.pozice, true, StringComparison.Ordinal))
                            {
                                t = "pozice=@pozice";
                                pms.Add(new VelmeZoString("pozice", item.pozice));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //duvod 
                            var b = GetNullOrData.GetString(prm[0]["duvod"]);
                            string t = "";
                            if (!b.NullOrEmptyEquals(item.duvod, true, StringComparison.Ordinal))
                            {
                                t = "duvod=@duvod";
                                pms.Add(new VelmeZoString("duvod", item.duvod));
                            }      
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //obor 
                            var b = GetNullOrData.GetInt32(prm[0]["obor"]);
                            string t = "";
                            // obor is compared as an integer against the request's obor.
                            if (b != item.obor)
                            {
                                t = "obor=@obor";
                                pms.Add(new VelmeZoString("obor", (object)item.obor));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        
                        { //pocet_podriz 
                            var b = GetNullOrData.GetInt32(prm[0]["pocet_podriz"]);
                            string t = "";
                            if (b != item.pocet_podriz)
                            {
                                // The request field pocet_podriz is written to the table column
                                // podriz; only the parameter keeps the pocet_podriz name.
                                t = "podriz=@pocet_podriz";
                                pms.Add(new VelmeZoString("pocet_podriz", (object)item.pocet_podriz));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }
                        { //popis 
                            var b = GetNullOrData.GetString(prm[0]["popis"]);
                            string t = "";
                            if (!b.NullOrEmptyEquals(item.popis, true, StringComparison.Ordinal))
                            {
                                t = "popis=@popis";
                                pms.Add(new VelmeZoString("popis", item.popis));
                            }
                            if (!string.IsNullOrEmpty(t))
                            {
                                colupdate += t + ",";
                            }
                        }


                        // When nothing changed, no statement runs for this row. For example, if
                        // only pozice and popis differ, colupdate is
                        // "pozice=@pozice,popis=@popis," and becomes "pozice=@pozice,popis=@popis"
                        // once the last character is cut.
                        if (colupdate.Length > 0)
                        {
                            colupdate = colupdate.Substring(0, colupdate.Length - 1);
                            // Key parameters are added after the SET parameters; the WHERE clause
                            // limits the update to this employee's row with this id.
                            pms.Add(new VelmeZoString("os_cislo", (object)poz.Hlavicka.os_cislo));
                            pms.Add(new VelmeZoInt32("id", item.id));
                            SqlPrikaz.ExecuteNonQuery("update prubeh_zam_cis set " + colupdate +
                                " where os_cislo=@os_cislo and id=@id"   
                                , true, pms);
                        }
                    }
                    else
                    {
                        // The {0} placeholder in the id position is handed to InsertWithSerial,
                        // together with the table name and the id column name.
                        string sqlinsert = "insert into prubeh_zam_cis (id, os_cislo,naz_org, pozice, podriz, obor, datum_nastupu, datum_ukonc, duvod, popis) values ({0}, @os_cislo, @naz_org, @pozice, @podriz, @obor, @datum_nastupu, @datum_ukonc, @duvod, @popis)";
                        ParametryPrikazu prm_prm = new ParametryPrikazu();
                        prm_prm.Add(new VelmeZoOsCislo(poz.Hlavicka.os_cislo));
                        prm_prm.Add(new VelmeZoString("naz_org", item.naz_org));
                        prm_prm.Add(new VelmeZoString("pozice", item.pozice));
                        prm_prm.Add(new VelmeZoInt32("podriz", item.pocet_podriz));
                        prm_prm.Add(new VelmeZoInt32("obor", item.obor));
                        prm_prm.Add(new VelmeZoDatum("datum_nastupu", item.datum_nastupu));
                        prm_prm.Add(new VelmeZoDatum("datum_ukonc", item.datum_ukonc));
                        prm_prm.Add(new VelmeZoString("duvod", item.duvod));
                        // On this insert path, popis is cut to its first 200 characters with
                        // Left(200).
                        prm_prm.Add(new VelmeZoString("popis", item.popis.Left(200)));
                        SqlPrikaz.InsertWithSerial(sqlinsert, "prubeh_zam_cis", "id", true, prm_prm);
                    }
                }
            }
            // Deletes run last, once per smazano item, keyed by os_cislo and the item id. An id
            // that does not exist in the table matches no row.
            list.Where(aa => aa.smazano == true).ToList().
                ForEach(p =>
                 {
                     SqlPrikaz.ExecuteNonQuery("delete from prubeh_zam_cis where os_cislo=@os_cislo and id=@id", true,
                      new ParametryPrikazu() {
                          new VelmeZoOsCislo(poz.Hlavicka.os_cislo),
                          new VelmeZoInt32("id", p.id)
                      }
                      );
                 });
        }
        /// <summary>
        /// Applies the pension fields of a request to the employee's pracovnici row, and does
        /// nothing when ShowDuchody is false. It reads the current values from Zamestnanec.Duchod
        /// and the requested ones from GetDuchod. It issues one UPDATE, and only when the pension
        /// type or the start date differ.
        /// </summary>
        public static void ZapisDuchod(Str_pozadavek poz)
        {
            if (!ShowDuchody)
            {
                return;
            }
            Zamestnanec zam = new Zamestnanec();
            DataTable dt = zam.Duchod(poz.Hlavicka.os_cislo, false);

            var po = Pozadavekzmosudaju.GetDuchod(poz.Hlavicka.id_poz);

            // Only the first row is compared, so the employee query must return at least one row;
            // an empty table makes Rows[0] throw.
            DataRow dr = dt.Rows[0];
            {//duchod
                var b = "";
                string t = GetNullOrData.GetString(dr["druh_duchodu"]) ?? "";
                string d = GetNullOrData.GetString(dr["platce_duchodu"]) ?? "";
                // The stored payer and type are compared as one concatenated string, payer first;
                // for example, payer "A" and type "B" give "AB".
                t = d + t;

                string f = "";
                // The request side is built the same way from trimmed parts, payer first, and a
                // null part contributes nothing.
                if (po.platce_duchodu != null)
                {
                    f = po.platce_duchodu.Trim();
                }
                if (po.druh_duchodu != null)
                {
                    f = f + po.druh_duchodu.Trim();
                }

                var p = new ParametryPrikazu();

                string q = "";
                if (!t.NullOrEmptyEquals(f,true, StringComparison.Ordinal))
                {
                    q = "druh_duchodu=@druh_duchodu";
                    // When the two differ, the concatenation of payer and type is written into the
                    // druh_duchodu column alone; platce_duchodu is not in the SET list.
                    p.Add(new VelmeZo("druh_duchodu", System.Data.DbType.String, f));
                }
                if (!string.IsNullOrEmpty(q))
                {
                    b += q + ",";
                }

                var s = GetNullOrData.GetDateTime(dr["duchod_od"]);
                q = "";
                if (s != po.duchod_od)
                {
                    q = "duchod_od = @duchod_od";
                    p.Add(new VelmeZo("duchod_od", System.Data.DbType.DateTime, po.duchod_od));
                }
                if (!string.IsNullOrEmpty(q))
                {
                    b += q + ",";
                }
                // With no changed field, the method returns here and no SQL is executed.
                if (b.Length > 0)
                {
                    b = b.Substring(0, b.Length - 1);
                }
                else
                {
                    return;
                }

                // os_cislo is passed as a Decimal parameter for the WHERE clause of the update on
                // pracovnici.
                p.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));

                SqlPrikaz.ExecuteNonQuery(
                    "update pracovnici set " + b +
                    " where os_cislo=@os_cislo"
                    , true, p);
            }
        }
        /// <summary>
        /// Reports the fixed value 1 to the base class for this request type.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }
        /// <summary>
        /// Builds the notification mail for the request's current workflow state. All texts come
        /// from the ls array after ZmenaTextu translation. The branch chosen by sys_stav and stav
        /// sets Udalost, Detail and the note fields, and every branch then shares a final lookup of
        /// Duvod from workfl_proc. Branch order matters: a stav containing "opraven" is caught by
        /// the first test before the sys_stav checks.
        /// </summary>
        protected override AlriDor.Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The branches refer to entries by the indexes in the trailing comments. Entries 5 to
            // 8 are empty and not referenced in this method, and inserting or removing an entry
            // shifts every later index.
            string[] ls = new string[] {
                "[%KS Portál%]", // 0
                "[%Žádost o změnu osobních údajů%]", //1
                "[%Žádost o schválení%]", //2
                "[%Žádám o schválení změny osobních údajů%]", // 3

                "[%Poznámka%]", // 4
                "", //5
                "", //6
                "", //7
                "", //8
                "[%Schválení požadavku%]",//9
                "[%Vaše žádost o změnu osobních údajů%]", // 10
                "[%byla schválena%]", // 11
                "[%Zamítnutí požadavku%]", // 12
                "[%byla zamítnuta%]", // 13
                "[%Diskuse%]",   // 14
                "[%Prosím opravit%]",   // 15
                "[%Žádost o opravu%]" };  // 16             

            for (int i = 0; i < ls.Length; i++)
            {
                // Each entry is translated in place, so from here on ls holds display text rather
                // than [%...%] tokens.
                ls[i] = ReadGlobalResource.ZmenaTextu(ls[i]);
            }

            // The subject is the same in every branch: the translated portal label, a colon, and
            // the request name.
            subject = ls[0] + ": " + ls[1];

            string pozadavek = ls[1];

            var m = new AlriDor.Email.TMailBody(pozadavek, poz.Hlavicka.os_cislo);
            m.Pozadavek = pozadavek;
            string s = "";

            // Starts empty, so only branches that find a non-empty duvod fill it.
            m.Poznamka = "";
            // A new request ("n") or one returned after correction asks the approver for approval
            // and shows the submitter's note.
            if (poz.ProcesStav.sys_stav == "n" || poz.ProcesStav.stav.Contains("opraven"))
            {
                m.Udalost = ls[2];
                s = ls[3] + ".";
                m.Detail = s;
                m.PoznamkaT = ls[4];

                {
                    var pr = new ParametryPrikazu();
                    pr.Add(new VelmeZo("id", System.Data.DbType.Decimal, poz.TeloPozadavku.id));
                    // The note comes from workfl_body by the id of the request body, is trimmed,
                    // and is shown only when non-empty.
                    var duvod = SqlPrikaz.ExecuteScalar<string>(
                        "select duvod from workfl_body where id=@id"
                        , "", ref pr).Trim();

                    if (!string.IsNullOrEmpty(duvod))
                    {
                        m.Poznamka = duvod;
                    }
                }
            }
            else if (poz.ProcesStav.sys_stav == "o")
            {
                // The "o" state gives the approved message, built from entries 10 and 11 joined by
                // a space.
                m.Udalost = ls[9];
                s = ls[10] + " " + ls[11];
                m.Detail = s;
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                // The "s" state gives the rejected message: entries 10 and 13 joined by a space
                // and ending with a full stop.
                m.Udalost = ls[12];
                s = ls[10];
                s = s + " " + ls[13]+ ".";
                m.Detail = s;
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                // In the discussion state, Detail is the duvod stored on the workflow process row
                // identified by ProcesStav.id. It becomes "" when that value is null or empty.
                var pr = new ParametryPrikazu();
                pr.Add(new VelmeZo("id", System.Data.DbType.Decimal, poz.ProcesStav.id));
                m.Udalost = ls[14];
                var duvod = SqlPrikaz.ExecuteScalar<string>(
                    "select duvod from workfl_proc where id=@id"
                    , "", ref pr);

                if (string.IsNullOrEmpty(duvod))
                {
                    duvod = "";
                }
                m.Detail = duvod;
            }

            else if (poz.ProcesStav.stav.Contains("opravit"))
            {
                {
                    // When correction is requested, the note lookup is the same as in the
                    // new-request branch. Detail is the request name followed by a full stop and
                    // the translated entry 15.
                    var pr = new ParametryPrikazu();
                    pr.Add(new VelmeZo("id", System.Data.DbType.Decimal, poz.TeloPozadavku.id));
                    m.Udalost = ls[16];
                    m.PoznamkaT = ls[4];
                    var duvod = SqlPrikaz.ExecuteScalar<string>(
                        "select duvod from workfl_body where id=@id"
                        , "", ref pr).Trim();

                    if (!string.IsNullOrEmpty(duvod))
                    {
                        m.Poznamka = duvod;
                    }

                    m.Detail = ls[1] + "." + ls[15];
                }
            }
            else
            {
                // For any other state, the event label is the state text from workfl_stavy for
                // this master, phase and state, wrapped in [%...%] and translated. Detail is s,
                // which is still "" on this path.
                string udalost = workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                m.Udalost = ReadGlobalResource.ZmenaTextu("[%" + udalost + "%]");
                m.Detail = s;
            }
            // Runs for every branch: the duvod of the workflow process row matching both id_poz
            // and id becomes m.Duvod when non-empty.
            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Decimal, poz.ProcesStav.id_poz));
            prm.Add(new VelmeZo("id", System.Data.DbType.Decimal, poz.ProcesStav.id));
            var duvod2 = SqlPrikaz.ExecuteScalar<string>(
                "select duvod from workfl_proc where id_poz=@id_poz and id=@id"
                , "", ref prm);


            if (!string.IsNullOrEmpty(duvod2))
            {
                m.Duvod = duvod2;
            }
            return m;
        }

        /// <summary>
        /// Returns the employee's surname and first name as given by Pracovnik.PrijmeniJmeno;
        /// unlike the other overloads, the result depends on the employee.
        /// </summary>
        public static string BuildPozadavekText(decimal os_cislo)
        {
            string prijmeni_jmeno = Pracovnik.PrijmeniJmeno(os_cislo);
            return prijmeni_jmeno;
        }
        /// <summary>
        /// Returns the raw "[%zm. os. údajů%]" token; it is not passed through ZmenaTextu here.
        /// </summary>
        public static string BuildPozadavekText()
        {
            return "[%zm. os. údajů%]";
        }
        /// <summary>
        /// Ignores id_poz and returns the same fixed token for every request.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            return BuildPozadavekText();
        }
        /// <summary>
        /// Base deletion runs first, then the request's rows in workfl_hodnoty and workfl_zazn are
        /// removed by id_poz.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
            string sql;
            sql = "delete from workfl_hodnoty where id_poz=" + poz_id;
            SqlPrikaz.ExecuteNonQuery(sql, true, null);

            sql = "delete from workfl_zazn where id_poz=" + poz_id;
            SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }
        /// <summary>
        /// Returns an empty table with the education columns; the names match the StrVzdelani
        /// fields filled in GetVzdelani, with ved_kval held as bool.
        /// </summary>
        public static DataTable CreateTableVzdelani()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id_vzdelani", typeof(int));
            dt.Columns.Add("stupen", typeof(string));
            dt.Columns.Add("obor", typeof(string));
            dt.Columns.Add("ved_kval", typeof(bool));
            dt.Columns.Add("druh_zkousky", typeof(string));
            dt.Columns.Add("rok_ukonc", typeof(int));
            dt.Columns.Add("titul", typeof(string));
            dt.Columns.Add("skola", typeof(string));
            dt.Columns.Add("zamereni", typeof(string));
            dt.Columns.Add("kod_oboru_trex", typeof(string));
            return dt;
        }

        /// <summary>
        /// Returns an empty language-knowledge table with the same four fields that GetJazyky
        /// fills.
        /// </summary>
        public static DataTable CreateTableJazyky()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("jazyk", typeof(string));
            dt.Columns.Add("stupen", typeof(string));
            dt.Columns.Add("druh_zkousky", typeof(string));
            dt.Columns.Add("id_jaz_znal", typeof(int));
            return dt;
        }
        /// <summary>
        /// Returns an empty employment-history table. Besides the fields GetPrubehZam fills, it has
        /// cislo_skupina, and it has no column for the smazano flag.
        /// </summary>
        public static DataTable CreateTablePrubehZam()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("naz_org", typeof(string));
            dt.Columns.Add("pozice", typeof(string));
            dt.Columns.Add("datum_nastupu", typeof(DateTime));
            dt.Columns.Add("datum_ukonc", typeof(DateTime));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("cislo_skupina", typeof(string));
            dt.Columns.Add("obor", typeof(string));
            dt.Columns.Add("pocet_podriz", typeof(int));
            dt.Columns.Add("popis", typeof(string));
            dt.Columns.Add("id", typeof(int));
            return dt;
        }
        /// <summary>
        /// Returns an empty schema for family members, including the spol_vyziv flags and the date
        /// range from spol_vyziv_od to spol_vyziv_do.
        /// </summary>
        public static DataTable CreateTableRodPrisl()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id_rod_prisl", typeof(int));
            dt.Columns.Add("vztah", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("rodne_cislo", typeof(string));
            dt.Columns.Add("ulice_trv", typeof(string));
            dt.Columns.Add("misto_trv", typeof(string));
            dt.Columns.Add("psc_trv", typeof(string));
            dt.Columns.Add("rodne_jmeno", typeof(string));
            dt.Columns.Add("datum_narozeni", typeof(DateTime));
            dt.Columns.Add("spol_vyziv", typeof(bool));
            dt.Columns.Add("spol_vyziv2", typeof(bool));
            dt.Columns.Add("spol_vyziv_text", typeof(string));
            dt.Columns.Add("spol_vyziv_od", typeof(DateTime));
            dt.Columns.Add("spol_vyziv_do", typeof(DateTime));
            return dt;
        }
        /// <summary>
        /// Returns an empty schema for foreign insurance records, with a datum_od to datum_do
        /// range.
        /// </summary>
        public static DataTable CreateTableZahrPoj()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("stat", typeof(string));
            dt.Columns.Add("instituce", typeof(string));
            dt.Columns.Add("cislo_poj", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            return dt;
        }
        /// <summary>
        /// Returns an empty pension table. Here druh_duchodu and platce_duchodu are separate
        /// columns, while ZapisDuchod writes them to pracovnici as one concatenated value.
        /// </summary>
        public static DataTable CreateTableDuchod()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("duchod", typeof(bool));
            dt.Columns.Add("druh_duchodu", typeof(string));
            dt.Columns.Add("platce_duchodu", typeof(string));
            dt.Columns.Add("duchod_kc", typeof(decimal));
            dt.Columns.Add("duchod_od", typeof(DateTime));
            return dt;
        }
        public static DataTable CreateTableKontakty()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("tel_kam", typeof(string));
            dt.Columns.Add("tel_cislo", typeof(string));
            return dt;
        }
        public static DataTable CreateTableZps()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("zps", typeof(bool));
            dt.Columns.Add("zps_od", typeof(DateTime));
            dt.Columns.Add("zps_do", typeof(DateTime));
            dt.Columns.Add("zmen_prac_sch", typeof(string));
            dt.Columns.Add("zps_vymer", typeof(string)); 
            return dt;
        }
        /// <summary>
        /// Reads the education records of a request. puvodni selects the "_p" key holding the
        /// original values instead of the edited ones. With id_poz 0, the list comes from the
        /// session under the same key, and the as cast yields null when nothing of that type is
        /// stored there.
        /// </summary>
        public static List<Pozadavekzmosudaju.StrVzdelani> GetVzdelani(int id_poz, bool puvodni)
        {
            string klic = "vzdelani";
            if (puvodni)
            {
                klic = "vzdelani_p";
            }
            if (id_poz == 0)
            {
                return SessionInfo.GetVariable(klic) as List<Pozadavekzmosudaju.StrVzdelani>;
            }
            List<Pozadavekzmosudaju.StrVzdelani> lst = new List<Pozadavekzmosudaju.StrVzdelani>();
            // Column 0 (id) is selected but not read. The reader indexes below must stay aligned
            // with this select list and with the columns InsertVzdelani writes.
            string sql = "select id, string1, string2, string3, string4, celcislo1, string10, string5, string6, celcislo2, string11, decimal1 " +
                " from workfl_zazn " +
                " where id_poz=@id_poz and klic=@klic";
            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            prm.Add(new VelmeZo("klic", System.Data.DbType.String, klic));
            using (var sqlreader = SqlPrikaz.ExecuteReader(sql, prm))
            {
                while (sqlreader.Read())
                {
                    Pozadavekzmosudaju.StrVzdelani st = new Pozadavekzmosudaju.StrVzdelani();
                    {
                        st.stupen = GetNullOrData.GetString(sqlreader, 1, true);
                        st.obor = GetNullOrData.GetString(sqlreader, 2, true);
                        string iv = GetNullOrData.GetString(sqlreader, 3, true);
                        if (iv == null)
                        {
                            iv = "";
                        }
                        // string3 holds "a" or "n". After trimming and lower-casing, only "a"
                        // gives true; null or anything else gives false.
                        st.ved_kval = iv.Trim().ToLower() == "a" ? true : false;
                        st.druh_zkousky = GetNullOrData.GetString(sqlreader, 4, true);
                        st.rok_ukonc = GetNullOrData.GetInt32(sqlreader, 5);
                        st.titul = GetNullOrData.GetString(sqlreader, 6, true);
                        st.skola = GetNullOrData.GetString(sqlreader, 7, true);
                        st.zamereni = GetNullOrData.GetString(sqlreader, 8, true);
                        st.id_vzdelani = GetNullOrData.GetInt32(sqlreader, 9);
                        st.kod_oboru_trex = GetNullOrData.GetString(sqlreader, 10, true);
                        // decimal1 carries the deleted flag: 1 means smazano, and a null read as 0
                        // means the record is kept.
                        st.smazano = GetNullOrData.GetDecimal(sqlreader, 11, 0) == 1;
                    }
                    lst.Add(st);
                }
                sqlreader.Close();
            }
            return lst;
        }
        /// <summary>
        /// Shorthand for the edited values under klic "vzdelani".
        /// </summary>
        public static List<Pozadavekzmosudaju.StrVzdelani> GetVzdelani(int id_poz)
        {
            return GetVzdelani(id_poz, false);
        }

        /// <summary>
        /// Stores one education record as a workfl_zazn row under the given klic. The mapping is
        /// the inverse of GetVzdelani: for example, stupen goes to string1, titul to string10 and
        /// id_vzdelani to celcislo2.
        /// </summary>
        public static void InsertVzdelani(int id_poz, string klic, string stupen, string obor, bool ved_kval,
                                             string druh_zkousky, int? rok_ukonc, string titul, string skola, string zamereni, int id_vzdelani, string kod_oboru_trex, bool smazano)
        {


            // ved_kval is stored as "a" for true and "n" for false, which GetVzdelani turns back
            // into a bool.
            string iv = "n";
            if (ved_kval)
            {
                iv = "a";
            }
            string sqlinsert = "insert into workfl_zazn " +
                " ( id, id_poz, klic, string1, string2, string3, string4, celcislo1, string10, string5, string6, celcislo2, string11, decimal1) " +
                " values ({0},@id_poz, @klic, @string1, @string2, @string3, @string4, @celcislo1, @string10, @string5, @string6, @celcislo2, @string11, @smazano)";
            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, (object)id_poz));
            prm.Add(new VelmeZo("klic", System.Data.DbType.String, (object)klic));
            prm.Add(new VelmeZo("string1", System.Data.DbType.String, (object)stupen));
            prm.Add(new VelmeZo("string2", System.Data.DbType.String, (object)obor));
            prm.Add(new VelmeZo("string3", System.Data.DbType.String, (object)iv));
            prm.Add(new VelmeZo("string4", System.Data.DbType.String, (object)druh_zkousky));
            prm.Add(new VelmeZo("celcislo1", System.Data.DbType.Int32, (object)rok_ukonc));
            prm.Add(new VelmeZo("string10", System.Data.DbType.String, (object)titul));
            prm.Add(new VelmeZo("string5", System.Data.DbType.String, (object)skola));
            prm.Add(new VelmeZo("string6", System.Data.DbType.String, (object)zamereni));
            prm.Add(new VelmeZo("celcislo2", System.Data.DbType.Int32, (object)id_vzdelani));
            prm.Add(new VelmeZo("string11", System.Data.DbType.String, (object)kod_oboru_trex));
            // The deleted flag is written as 1 or 0 into decimal1 through the smazano parameter.
            prm.Add(new VelmeZo("smazano", System.Data.DbType.Int32, (object)(smazano ? 1 : 0)));
            SqlPrikaz.InsertWithSerial(sqlinsert, "workfl_zazn", "id", true, prm);
        }

        /// <summary>
        /// Reads the language records of a request under klic "jazyky" or "jazyky_p". puvodni and
        /// id_poz 0 behave as in GetVzdelani, and these rows carry no deleted flag.
        /// </summary>
        public static List<Pozadavekzmosudaju.StrJazyky> GetJazyky(int id_poz, bool puvodni)
        {

            string klic = "jazyky";
            if (puvodni)
            {
                klic = "jazyky_p";
            }
            if (id_poz == 0)
            {
                return SessionInfo.GetVariable(klic) as List<Pozadavekzmosudaju.StrJazyky>;
            }
            List<Pozadavekzmosudaju.StrJazyky> lst = new List<Pozadavekzmosudaju.StrJazyky>();

            string sql = "select string1, string2, string3, celcislo1 " +
                " from workfl_zazn " +
                " where id_poz=@id_poz and klic=@klic";

            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            prm.Add(new VelmeZo("klic", System.Data.DbType.String, klic));

            using (var sqlreader = SqlPrikaz.ExecuteReader(sql, prm))
            {
                while (sqlreader.Read())
                {
                    Pozadavekzmosudaju.StrJazyky st = new Pozadavekzmosudaju.StrJazyky();
                    {
                        
                        st.jazyk = GetNullOrData.GetString(sqlreader, 0, true);
                        st.stupen = GetNullOrData.GetString(sqlreader, 1, true);
                        st.druh_zkousky = GetNullOrData.GetString(sqlreader, 2, true);
                        st.id_jaz_znal = GetNullOrData.GetInt32(sqlreader, 3);
                    }
                    lst.Add(st);
                }
                sqlreader.Close();
            }
            return lst;
        }
        public static List<Pozadavekzmosudaju.StrJazyky> GetJazyky(int id_poz)
        {
            return GetJazyky(id_poz, false);
        }
        /// <summary>
        /// Writes one language record; string1 to string3 and celcislo1 match the indexes GetJazyky
        /// reads, in the same order.
        /// </summary>
        public static void InsertJazyky(int id_poz, string klic, string jazyk, string stupen, string druh_zkousky, int id_jaz_znal)
        {
            string sqlinsert = "insert into workfl_zazn " +
                " ( id, id_poz, klic, string1, string2, string3, celcislo1) " +
                " values ({0},@id_poz, @klic, @string1, @string2, @string3, @celcislo1)";

            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, (object)id_poz));
            prm.Add(new VelmeZo("klic", System.Data.DbType.String, (object)klic));
            prm.Add(new VelmeZo("string1", System.Data.DbType.String, (object)jazyk));
            prm.Add(new VelmeZo("string2", System.Data.DbType.String, (object)stupen));
            prm.Add(new VelmeZo("string3", System.Data.DbType.String, (object)druh_zkousky));
            prm.Add(new VelmeZo("celcislo1", System.Data.DbType.Int32, (object)id_jaz_znal));
            SqlPrikaz.InsertWithSerial(sqlinsert, "workfl_zazn", "id", true, prm);
        }

        /// <summary>
        /// Reads the employment-history records of a request under klic "prubeh" or "prubeh_p",
        /// with the same session fallback for id_poz 0. ZapisPrubehZam relies on the id and smazano
        /// read here to choose between update, insert and delete.
        /// </summary>
        public static List<Pozadavekzmosudaju.StrPrubehZam> GetPrubehZam(int id_poz, bool puvodni)
        {
            string klic = "prubeh";
            if (puvodni)
            {
                klic = "prubeh_p";
            }
            if (id_poz == 0)
            {
                return SessionInfo.GetVariable(klic) as List<Pozadavekzmosudaju.StrPrubehZam>;
            }
            List<Pozadavekzmosudaju.StrPrubehZam> lst = new List<Pozadavekzmosudaju.StrPrubehZam>();
            // The trailing numbers count the columns so far. The mapping differs from education
            // rows: naz_org is string10, duvod is string1, the record id is celcislo1, obor is
            // celcislo2, pocet_podriz is decimal1, popis is string11 and the deleted flag is
            // castka1.
            string sql = "select string10, string2, datum1, datum2, string1, celcislo1, celcislo2, decimal1, " + // 8
                         "        string11, castka1 " + // 10
                         " from workfl_zazn " +
                         " where id_poz=@id_poz and klic=@klic";

            var prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            prm.Add(new VelmeZo("klic", System.Data.DbType.String, klic));

            using (var sqlreader = SqlPrikaz.ExecuteReader(sql, prm))
            {
                while (sqlreader.Read())
                {
                    Pozadavekzmosudaju.StrPrubehZam st = new Pozadavekzmosudaju.StrPrubehZam();
                    {

                        st.naz_org = GetNullOrData.GetString(sqlreader, 0, true);
                        st.pozice = GetNullOrData.GetString(sqlreader, 1, true);
                        st.datum_nastupu = GetNullOrData.GetDateTime(sqlreader, 2);
                        st.datum_ukonc = GetNullOrData.GetDateTime(sqlreader, 3);
                        st.duvod = GetNullOrData.GetString(sqlreader, 4, true);
                        // A null id reads as 0.
                        st.id = GetNullOrData.GetInt32(sqlreader, 5,0);
                        st.obor =  GetNullOrData.GetInt32(sqlreader, 6);
                        // pocet_podriz is stored as a decimal and cast to int?, so a fractional
                        // value is truncated.
                        st.pocet_podriz = (int?)GetNullOrData.GetDecimal(sqlreader, 7);
                        st.popis = GetNullOrData.GetString(sqlreader, 8, true);
                        // Here the deleted flag comes from castka1 rather than decimal1, and it
                        // counts only when it equals 1.
                        st.smazano = GetNullOrData.GetDecimal(sqlreader, 9,0) == 1;
                    }
                    lst.Add(st);
                    
                }
                sqlreader.Close();
            }
            return lst;
        }
        public static List<Pozadavekzmosudaju.StrPrubehZam> GetPrubehZam(int id_poz)
        {
            return GetPrubehZam(id_poz, false);
        }
    }
}
