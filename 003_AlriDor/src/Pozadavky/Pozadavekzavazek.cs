/*
 * Handles a workflow request whose body is a list of Zavazek records for one employee, read
 * through KohoOscDbHodnota and the koho_osc value. CreateBody seeds two session lists from that
 * employee's zav_zam rows: an editable list under ZaznZavazkyKlic and an unchanged snapshot under
 * ZaznZavazkyKlicP. SaveZavazekMem and DeleteZavazekMem change only the editable list. New items
 * get negative ids, and deletions only set a flag. SaveZazkyDoTela rewrites both keys' workfl_zazn
 * rows from session, and RetrieveZavazkyZPozadavku reads them back with the same column mapping.
 * The zapsat action then applies the stored list to zav_zam by id: it updates changed fields,
 * inserts items without a positive id and deletes rows the request no longer holds.
 */
namespace AlriDor.Pozadavky;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Security;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;

public class Pozadavekzavazek : PozadavekZpracovaniAbstract
{
    public Pozadavekzavazek()
    {
    }

    public override int? IdPravaProhlizeni
    {
        get
        {
            return 546;
        }
    }

    public override int? IdPravaEditace
    {
        get
        {
            return 547;
        }
    }

    public Pozadavekzavazek(int id_poz)
        : base(id_poz)
    {
    }

    /// <summary>
    /// Session and workfl_zazn key for the editable list, suffixed by GetIndex. For example, index
    /// 2 gives "zavazky2" and a null index gives "zavazky".
    /// </summary>
    public virtual string ZaznZavazkyKlic
    {
        get
        {
            return "zavazky" + (GetIndex() == null ? "" : GetIndex().ToString());
        }
    }

    /// <summary>
    /// Key of the snapshot list taken when the body was created. For example, "zavazky2_p" or
    /// "zavazky_p".
    /// </summary>
    public virtual string ZaznZavazkyKlicP
    {
        get
        {
            return ZaznZavazkyKlic + "_p";
        }
    }

    /// <summary>
    /// Built on the same base key. For example, index 2 gives "zavazky2_os_cislo".
    /// </summary>
    public virtual string OscisloZavazkyKlic
    {
        get
        {
            return ZaznZavazkyKlic + "_os_cislo";
        }
    }

    /// <summary>
    /// Puts an exe action named "zapsat" ahead of the inherited actions. The name matches the
    /// public zapsat method further down.
    /// </summary>
    public override List<Str_workfl_akce> PropertiesAkce
    {
        get
        {
            List<Str_workfl_akce> res = new List<Str_workfl_akce>{
                new Str_workfl_akce
                {
                    Typ = Workfl_akce_typy.exe,
                    Akce = "zapsat"
                }
            };

            // Base actions come after the local one, so "zapsat" stays first in the returned list.
            List<Str_workfl_akce> pd = base.PropertiesAkce;
            res.AddRange(pd);
            return res;
        }
    }

    /// <summary>
    /// Label text for the request list: the marked word followed by the employee number and full
    /// name. When no koho_osc value exists, 0 is passed.
    /// </summary>
    public override string BuildPozadavekText(int id_poz)
    {
        return "[%Závazek%] " + Pracovnik.OsCisloCeleJmeno(this.OsCisloPR(id_poz) ?? 0);
    }

    /// <summary>
    /// Both overloads return the koho_osc value of a request through KohoOscDbHodnota. This one
    /// takes an explicit id, and the override uses the current IdPoz.
    /// </summary>
    public decimal? OsCisloPR(int id_poz)
    {
        return KohoOscDbHodnota(id_poz);
    }

    public override decimal? OsCisloPR()
    {
        return KohoOscDbHodnota(IdPoz);
    }

    /// <summary>
    /// Builds a detail table for one request. The table holds a single row when the joined query
    /// finds a match and no rows otherwise.
    /// </summary>
    public static DataTable Retrieve(int id_poz)
    {
        // Used only to turn the raw state code and phase into display text for the stav column.
        WorkflowStavy ws = new WorkflowStavy(id_poz, false);
        DataTable res = new DataTable();
        res.Columns.Add("id_poz", typeof(int));
        res.Columns.Add("os_cislo", typeof(decimal));
        res.Columns.Add("typ", typeof(string));
        res.Columns.Add("agenda", typeof(string));
        res.Columns.Add("verze", typeof(string));
        res.Columns.Add("duvod", typeof(string));
        res.Columns.Add("faze", typeof(int));
        res.Columns.Add("stav", typeof(string));
        res.Columns.Add("vyriz_uzivatel", typeof(string));
        res.Columns.Add("vyriz_datum", typeof(DateTime));
        res.Columns.Add("datum", typeof(DateTime));
        res.Columns.Add("vyridit_do", typeof(DateTime));
        res.Columns.Add("obdobi", typeof(DateTime));
        res.Columns.Add("sys_stav", typeof(string));
        res.Columns.Add("koho_osc", typeof(decimal));

        // Joins header, body, process and employee rows. Only body and process rows whose archiv
        // is not 'a' (or is null) count, and a header whose os_cislo has no pracovnici row yields
        // nothing.
        string sql = "select " + "workfl_hl.id_poz" +
            ",workfl_hl.os_cislo" + ", typ" + ", workfl_hl.agenda" + ", verze" +
            ", A.duvod" + ",  workfl_proc.stav" + ", workfl_proc.datum" +
            ", workfl_proc.zapsal" + ",vyridit_do" + ", faze" +
            ",  A.obdobi" + ",workfl_proc.sys_stav" + ", A.id " + " " +
            " from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
            " where (A.archiv<>'a' OR A.archiv IS NULL) and " + "workfl_hl.id_poz=A.id_poz " + " and " +
            " workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) " + "and workfl_hl.id_poz=@id_poz and "
            +
            "workfl_hl.os_cislo=B.os_cislo ";
        IDataReader dr = null;
        try
        {
            ParametryPrikazu pp = new ParametryPrikazu {
                new VelmeZoInt32("id_poz", id_poz)
            };
            dr = SqlPrikaz.ExecuteReader(sql, pp);
            // Only the first reader row is read. Further matching combinations of body and process
            // rows are ignored.
            if (dr.Read())
            {
                decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0);
                DataRow row = res.Rows.Add();
                // The state code is trimmed before lookup, so padded values from the database
                // still match.
                string stav = GetNullOrData.GetString(dr, 6, "").Trim();
                row["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                row["os_cislo"] = os_cislo;
                row["typ"] = GetNullOrData.GetDbString(dr, 2);
                row["agenda"] = GetNullOrData.GetDbString(dr, 3);
                row["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                row["duvod"] = GetNullOrData.GetDbString(dr, 5);
                row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 7);
                // The zapsal column holds a person number, which is stored here as that person's
                // surname and name.
                row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 8).Value);
                row["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 9);
                // A missing phase becomes 0. The same value feeds the faze column and the state
                // text lookup.
                int faze = GetNullOrData.GetInt32(dr, 10, 0);
                row["faze"] = faze;
                row["stav"] = ws.GetStavText(stav, faze);
                row["obdobi"] = GetNullOrData.GetDbDateTime(dr, 11);
                row["sys_stav"] = GetNullOrData.GetDbString(dr, 12);
                // koho_osc is not part of the query. It is read separately from workfl_hodnoty for
                // this request.
                row["koho_osc"] = workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
            }
        }
        catch (Exception exp)
        {
            // Any failure, including in the lookups above, is rethrown with a fixed message and
            // the original as inner exception.
            throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", exp);
        }
        return res;
    }

    /// <summary>
    /// Replaces the current body row with a new version inside one transaction: the existing row id
    /// is looked up, other body rows are archived, and a new row is inserted.
    /// </summary>
    public void Update(ref int id_poz, // out
        DateTime? vyridit_do, string duvod)
    {
        // The reason is checked by InputChecker and then cut to at most 999 characters. A null
        // result stays null through the ?. call.
        duvod = InputChecker.Text(duvod, nameof(duvod))
            ?.Left(999);

        // All statements below share this transaction. Commit happens only after the insert
        // succeeds.
        using (SqlPrikaz.CreateConnectionWithTrans())
        {
            try
            {
                // The period is the result of PrvniDen on today's date. The same value is used for
                // both obdobi and obdobi_do.
                DateTime obd = DateTime.Now
                    .Date
                    .PrvniDen();
                DateTime obdObdObd = obd;
                // The next version is the highest stored version plus one. For example, a highest
                // version of 3 gives 4, and 0 is passed to the call as its second argument.
                int verze = SqlPrikaz.ExecuteScalarInt32(
                                "select max(verze) from workfl_body where id_poz=" +
                                id_poz, 0)
                            + 1;
                int id =
                    SqlPrikaz.ExecuteScalarInt32(
                        $"select id from workfl_body where id_poz={id_poz} and (archiv is null or archiv<>'')")
                    .Value;
                ParametryPrikazu p = new ParametryPrikazu();
                p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                p.Add(new VelmeZo("id", DbType.Int32, id));
                // Every body row of the request other than the one found above gets archiv='a'.
                SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, p);
                // The {0} slot in the values list is left for InsertWithSerial, which is given the
                // table and its id column.
                string ins =
                    "insert into workfl_body (id, id_poz, verze, " +
                    " duvod, vyridit_do, obdobi, obdobi_do, " +
                    " datum, zapsal) " +
                    "values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";
                p = new ParametryPrikazu();
                p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                p.Add(new VelmeZo("verze", DbType.Int32, verze));
                p.Add(new VelmeZo("duvod", DbType.String, duvod));
                p.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                p.Add(new VelmeZo("obdobi", DbType.Date, obd));
                p.Add(new VelmeZo("obdobi_do", DbType.Date, obdObdObd));
                p.Add(new VelmeZo("dnes", DbType.Date, DateTime.Today.Date));
                // The row records the current user as its writer and today's date as its date.
                p.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                SqlPrikaz.InsertWithSerial(ins, "workfl_body", "id", true, p);
                SqlPrikaz.Commit();
            }
            catch
            {
                // Any error rolls back the archiving and the insert together before the exception
                // propagates.
                SqlPrikaz.Rollback();
                throw;
            }
        }
    }

    /// <summary>
    /// Type text made of "zavazek" and the index. For example, index 2 gives "zavazek2" and a null
    /// index gives "zavazek".
    /// </summary>
    public virtual string GetTypPozadavku
    {
        get
        {
            short? idmaster = GetIndex();
            return "zavazek" + (idmaster == null ? "" : idmaster.ToString());
        }
    }

    /// <summary>
    /// Creates the request class for a type name by reflection from the Zdroje assembly. For
    /// example, typ "zavazek" resolves "AlriDor.Pozadavky.Pozadavekzavazek".
    /// </summary>
    public static Pozadavekzavazek GenerujInstanciPozadavkuPodleTypu(string typ, int id_poz)
    {
        Assembly ass = Assembly.Load("Zdroje");
        string s = "AlriDor.Pozadavky.Pozadavek" + typ;
        // The found type must have a constructor taking the int id and must be this class or
        // derive from it, or the cast fails. An unknown name makes GetType return null and
        // CreateInstance throw.
        return (Pozadavekzavazek)Activator.CreateInstance(ass.GetType(s), id_poz);
    }

    /// <summary>
    /// Creates a new request: header first, then body, then the stored Zavazek rows, and finally
    /// Start, all inside one transaction. The new id is returned through the ref parameter.
    /// </summary>
    public void Insert(ref int id_poz, // out
        decimal? koho_osc, short? koho_cislo_pom, DateTime? vyridit_do, string duvod, decimal adresat,
        string novy_stav)
    {
        using (SqlPrikaz.CreateConnectionWithTrans())
        {
            try
            {
                // An empty or null state keeps whatever Stav already holds.
                if (!string.IsNullOrEmpty(novy_stav))
                {
                    Stav = novy_stav;
                }
                Adresat = adresat;
                Duvod = duvod;
                // CreateHlavicku assigns IdPoz. It is copied out at once so the caller gets the id
                // even if a later step throws.
                CreateHlavicku();
                id_poz = IdPoz;

                // Without an explicit employment relation number, the one valid today for koho_osc
                // is looked up. koho_osc must then have a value.
                if (koho_cislo_pom == null)
                {
                    short ucp;
                    Prac_pom.Platny_Pomer_Den(koho_osc.Value, DateTime.Now.Date, out ucp);
                    // Platny_Pomer_Den reports -1 when no valid relation exists on that day, and
                    // the whole insert is abandoned.
                    if (ucp == -1)
                    {
                        throw new Exception("Nelze zjistit platný poměr pro osobní číslo z nadřízeného požadavku.");
                    }
                    koho_cislo_pom = ucp;
                }

                // The reason is passed as the body note together with the due date.
                CreateBodyCommon(koho_osc.Value, koho_cislo_pom.Value,
                    poznamka: duvod, vyridit_do: vyridit_do);
                // Writes the session lists, under this instance's keys, into workfl_zazn for the
                // new IdPoz. Lists must already be in session or nothing is stored.
                SaveZazkyDoTela();
                Start();
            }
            catch
            {
                // Errors roll back the header and body writes, then rethrow.
                SqlPrikaz.Rollback();
                throw;
            }
        }
    }

    /// <summary>
    /// Builds the body and seeds the session from the employee's current obligations. The instance
    /// used is resolved from Typ, so its keys follow that type's index.
    /// </summary>
    public override void CreateBody()
    {
        this.CreateBodyCommon();
        // A second instance is built for the same IdPoz, and its keys and KohoOscDbHodnota are
        // used for seeding.
        var poz = GenerujInstanciPozadavkuPodleTypu(Typ.ToString(), IdPoz);
        // zjistit o kterého zaměstnance žádáme:
        decimal? os_cislo = poz.KohoOscDbHodnota(IdPoz);
        // PozId 0 makes InitZavazky load the employee's zav_zam rows rather than request rows. The
        // editable list and the snapshot therefore start out equal.
        var list = poz.InitZavazky(0, false, os_cislo);
        SessionInfo.SetVariable(poz.ZaznZavazkyKlic, list);
        list = poz.InitZavazky(0, true, os_cislo);
        SessionInfo.SetVariable(poz.ZaznZavazkyKlicP, list);
        // Persists both freshly seeded lists to workfl_zazn under this instance's keys.
        this.SaveZazkyDoTela();
    }

    /// <summary>
    /// Label for the list: a configured parameter text for indexed variants, and the fixed marked
    /// word otherwise.
    /// </summary>
    public virtual string GetPopisek(bool zkraceny)
    {
        return _getPopisek(zkraceny, this.GetIndex());
    }

    protected static string _getPopisek(bool zkraceny, short? index)
    {
        if (index != null)
        {
            // The parameter name contains the index. For example, index 3 reads
            // "ZávazekExtra3Popisek", and whatever that parameter holds is returned as is.
            string dalParametr = Parametry.ParametrCti($"ZávazekExtra{index}Popisek");
            return dalParametr;
        }

        return "[%Závazek%]";
    }

    /// <summary>
    /// Drops both session lists. GetZavazkyMem then returns empty lists until they are set again.
    /// </summary>
    public void ClearCache()
    {
        SessionInfo.RemoveVariable(ZaznZavazkyKlic);
        SessionInfo.RemoveVariable(ZaznZavazkyKlicP);
    }

    /// <summary>
    /// Fills the mail body and subject for a notification about this request. The text depends on
    /// whether the process is in discussion and on the mail variant.
    /// </summary>
    protected override TMailBody _createMailBodySetProperties(ref string subject,
        Str_pozadavek poz, VariantaMailu @var)
    {
        string Nadpis = "[%Závazky zaměstnance%]";
        TMailBody mb = new TMailBody(ReadGlobalResource.ZmenaTextu(Nadpis),
            poz.Hlavicka.os_cislo);

        WorkflowMaster wfMaster = new WorkflowMaster(poz.Hlavicka.id_poz,
            poz.Hlavicka.typ);
        // faze describes the last phase and fazeZprac the phase being processed. Only the
        // addressee call uses the latter.
        workfl_faze faze = new workfl_faze(wfMaster.IdMaster, wfMaster.FazePosl);
        workfl_faze fazeZprac = new workfl_faze(wfMaster.IdMaster, wfMaster.FazeZprac);

        subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: " + Nadpis);

        // Discussion state wins over the variant. The subject and event then carry only the
        // discussion marker.
        if (poz.ProcesStav.stav == "diskuse")
        {
            subject += $": {ReadGlobalResource.ZmenaTextu("[%Diskuse%]")}";
            mb.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
        }
        else if (@var == VariantaMailu.VyzvaAdresatovi)
        {
            subject +=
                $": {ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]")}: {fazeZprac.Popis}";
        }
        else
        {
            subject +=
                $": {ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]")}: {workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav)}";
        }

        // Outside discussion the event shows the last phase description and the state text,
        // separated by "/ ".
        if (poz.ProcesStav.stav != "diskuse")
        {
            mb.Udalost =
                $"{faze.Popis}/ {workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav)}";
        }

        // When the request has no koho_osc value, the detail stays empty.
        decimal? os_cislo1 = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
        string indetifikaceZam = "";
        if (os_cislo1 != null)
        {
            indetifikaceZam +=
                $"{ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]")} {Pracovnik.OsCisloPrijmeniJmeno(os_cislo1.Value)}";
        }

        mb.Detail = indetifikaceZam;

        // The reason comes from the process row whose id is the current process state, with "" as
        // the fallback.
        string duvod =
            SqlPrikaz.ExecuteScalarString(
                "select duvod from workfl_proc where id=" + poz.ProcesStav.id, "");
        if (string.IsNullOrEmpty(duvod))
            duvod = "";
        mb.Duvod = duvod;

        mb.PoznamkaT = ReadGlobalResource.ZmenaTextu("[%Poznámka%]");
        // The note is the trimmed popis of the body row.
        string poznamka =
            SqlPrikaz.ExecuteScalarString(
                "select popis from workfl_body where id=" + poz.TeloPozadavku.id, "").Trim();
        if (!string.IsNullOrEmpty(poznamka))
            mb.Poznamka = poznamka;
        // Adds ". " as a separator only when some note text is present.
        if (!string.IsNullOrEmpty(mb.Poznamka))
            mb.Poznamka += ". ";

        return mb;
    }

    /// <summary>
    /// Rewrites workfl_zazn for both keys from the session lists. Calling it twice leaves one copy
    /// of each row.
    /// </summary>
    public void SaveZazkyDoTela()
    {
        // Existing rows for both keys are removed first, so re-saving does not duplicate them.
        this.DeleteZavazkyTelo();
        ((SessionInfo.GetVariable(ZaznZavazkyKlic) as List<Zavazek> ?? new List<Zavazek>()).Where(aa => !aa.Smazano)).ForEach(
            delegate(Zavazek aa)
            {
                // Only unflagged items are stored under the main key. This overload stores null
                // for the file path, file name, blob id and shared-storage fields.
                InsertZavazek(ZaznZavazkyKlic, IdPoz, aa.Id, aa.Druh, aa.DatumOd, aa.DatumDo, aa.Splneno, aa.Poznamka,
                    aa.InventarniCislo, aa.VyrobniCislo);
            });
        (SessionInfo.GetVariable(ZaznZavazkyKlicP) as List<Zavazek> ?? new List<Zavazek>()).ForEach(
            delegate(Zavazek aa)
            {
                // The snapshot list is stored complete under the _p key, without filtering flagged
                // items.
                InsertZavazek(ZaznZavazkyKlicP, IdPoz, aa.Id, aa.Druh, aa.DatumOd, aa.DatumDo, aa.Splneno, aa.Poznamka,
                    aa.InventarniCislo, aa.VyrobniCislo);
            });
    }

    public override int pocFazi()
    {
        return 0;
    }

    /// <summary>
    /// Nalezne v databázi workfl_zazn žádosti, souvisejících s id_poz
    /// </summary>
    /// <param name="id_poz"></param>
    /// <returns>List Zavazek</returns>
    public List<Zavazek> RetrieveZavazkyZPozadavku(int id_poz, bool puvodni)
    {
        // Reads a request's stored Zavazek rows for either key. When id_poz is zero or negative
        // the returned list stays empty.
        List<Zavazek> res = new List<Zavazek>();
        // The same VydavatelProNovyPoz value becomes OsCislo of every record read.
        decimal vydavatel = VydavatelProNovyPoz();

        if (id_poz > 0)
        {
            // 1) zjistit klíč
            string a_klic =
                puvodni
                    ? ZaznZavazkyKlicP
                    : ZaznZavazkyKlic;
            // 2) zjistit data
            string sql = "SELECT " +
                         "   celcislo2" +
                         ",  string1" +
                         ", datum1" +
                         ", datum2" +
                         ", datum3" +
                         ", string10" +
                         ", string11" +
                         ", string2" +
                         ", celcislo1" +
                         ", string12" +
                         ", string3" +
                         ", string4" +
                         "" +
                         "  from workfl_zazn where id_poz=" + id_poz +
                         " and klic=@klic";
            // Only the key is bound as a parameter, and id_poz is an int concatenated into the
            // text.
            ParametryPrikazu pk = new ParametryPrikazu {
                new VelmeZoString("klic", a_klic)
            };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pk))
            {
                while (dr.Read())
                {
                    Zavazek r = new Zavazek();
                    r.OsCislo = vydavatel;

                    // Column mapping mirrors InsertZavazek: celcislo2 is the item id, string1 the
                    // kind, and datum1 to datum3 are the from, to and done dates.
                    r.Id = GetNullOrData.GetInt32(dr, 0, 0);
                    r.Druh = GetNullOrData.GetString(dr, 1, "").Trim();
                    // A null from-date becomes DateTime's default value rather than null.
                    r.DatumOd = GetNullOrData.GetDateTime(dr, 2, default(DateTime));
                    r.DatumDo = GetNullOrData.GetDateTime(dr, 3);
                    r.Splneno = GetNullOrData.GetDateTime(dr, 4);

                    // string10 to string12 and string2 to string4 hold path, note, file name,
                    // shared storage, inventory and serial numbers. celcislo1 holds the blob id.
                    r.CestaSoubor = GetNullOrData.GetString(dr, 5).SafeTrim();
                    r.Poznamka = GetNullOrData.GetString(dr, 6).SafeTrim();
                    r.NazevSoubor = GetNullOrData.GetString(dr, 7).SafeTrim();
                    r.IdBlob = GetNullOrData.GetInt32(dr, 8);
                    r.SdileneUloziste = GetNullOrData.GetString(dr, 9).SafeTrim();
                    r.InventarniCislo = GetNullOrData.GetString(dr, 10).SafeTrim();
                    r.VyrobniCislo = GetNullOrData.GetString(dr, 11);
                    res.Add(r);
                }
            }
        }
        else
        {
            Zav_zam z = new Zav_zam(VydavatelProNovyPoz());
            z.Load();
        }

        return res;
    }

    /// <summary>
    /// Stores one Zavazek as a workfl_zazn row under the given key. The item's own id goes into
    /// celcislo2 and the row id comes from InsertWithSerial.
    /// </summary>
    public void InsertZavazek(string klic, // specifický klíč požadavku (uložení pomocí klíče)
        int id_poz, int? id_zavazku, string druh, DateTime? datum_od, DateTime? datum_do,
        DateTime? splneno,
        string cesta_soubor,
        string poznamka, string nazev_soubor,
        int? id_blob, string sdilene_uloziste,
        string inventarni_cislo, string vyrobni_cislo)
    {
        string sqlInsert = "insert into workfl_zazn " +
                           "(id, " +
                           " id_poz, " +
                           " klic, " +
                           " string1, " +
                           " datum1," +
                           " datum2," +
                           " datum3," +
                           " string10," +
                           " string11," +
                           " string2," +
                           " celcislo1," +
                           " string12," +
                           " string3," +
                           " string4," +
                           " celcislo2" +
                           ") " +
                           "values({0}, " +
                           "@id_poz, " +
                           "@klic, " +
                           " @druh, " +
                           " @datum_od, " +
                           " @datum_do, " +
                           " @splneno, " +
                           " @cesta_soubor, " +
                           " @poznamka, " +
                           " @nazev_souboru, " +
                           " @id_blob, " +
                           " @sdilene_uloziste, " +
                           " @inventarni_cislo, " +
                           " @vyrobni_cislo, " +
                           " @id_zavazku " +
                           ")";
        // Every field is bound as a parameter, so null dates, numbers and strings are passed
        // through as they are.
        ParametryPrikazu pz = new ParametryPrikazu {
            new VelmeZoInt32("id_poz", id_poz),
            new VelmeZoString("klic", klic),
            new VelmeZoString("druh", druh),
            new VelmeZoDatum("datum_od", datum_od),
            new VelmeZoDatum("datum_do", datum_do),
            new VelmeZoDatum("splneno", splneno),
            new VelmeZoString("cesta_soubor", cesta_soubor),
            new VelmeZoString("poznamka", poznamka),
            new VelmeZoString("nazev_souboru", nazev_soubor),
            new VelmeZoInt32("id_blob", id_blob),
            new VelmeZoString("sdilene_uloziste", sdilene_uloziste),
            new VelmeZoString("inventarni_cislo", inventarni_cislo),
            new VelmeZoString("vyrobni_cislo", vyrobni_cislo),
            new VelmeZoInt32("id_zavazku", id_zavazku)
        };
        SqlPrikaz.InsertWithSerial(sqlInsert, "workfl_zazn", "id", true, pz);
    }

    /// <summary>
    /// Adds or replaces one item in the editable session list. Only memory changes; nothing reaches
    /// the database until SaveZazkyDoTela.
    /// </summary>
    public void SaveZavazekMem(
        string Druh, DateTime DatumOd, DateTime? DatumDo,
        DateTime? Splneno,
        string CestaSoubor,
        string Poznamka,
        string NazevSoubor, string InventarniCislo, string VyrobniCislo,
        int? original_Id)
    {
        List<Zavazek> seznam = SessionInfo.GetVariable(ZaznZavazkyKlic) as List<Zavazek>;
        // With no list in session yet, a new one is started and stored at the end.
        if (seznam == null) seznam = new List<Zavazek>();
        // A fresh object is built each time, so a replaced item loses any earlier Smazano flag.
        Zavazek z = new Zavazek();
        // najít index v seznamu, pokud není, tvořit nový ID
        int idx = -1;
        // Only the first item whose Id equals original_Id is targeted.
        if (original_Id != null)
        {
            for (int i = 0; i < seznam.Count; i++)
            {
                if (seznam[i].Id == original_Id)
                {
                    idx = i;
                    break;
                }
            }
        }

        if (idx > -1)
        {
            z.Id = original_Id.Value;
        }
        else
        {
            // Items that are new, or whose original_Id is not in the list, get an id below every
            // existing one. That id is never positive.
            z.Id = GetMinId(seznam);
        }

        z.Druh = Druh;
        z.DatumOd = DatumOd;
        z.DatumDo = DatumDo;
        z.Splneno = Splneno;
        z.CestaSoubor = CestaSoubor;

        z.Poznamka = Poznamka;
        z.NazevSoubor = NazevSoubor;
        z.InventarniCislo = InventarniCislo;
        z.VyrobniCislo = VyrobniCislo;

        if (idx > -1)
        {
            // The found item is swapped in place, keeping its position and id.
            seznam[idx] = z;
        }
        else
        {
            seznam.Add(z);
        }

        // The list is written back to session in both the add and the replace case.
        SessionInfo.SetVariable(ZaznZavazkyKlic, seznam);
    }

    /// <summary>
    /// Shorthand that always adds a new item.
    /// </summary>
    public void SaveZavazekMem(
        string Druh, DateTime DatumOd, DateTime? DatumDo,
        DateTime? Splneno,
        string CestaSoubor,
        string Poznamka,
        string NazevSoubor, string InventarniCislo, string VyrobniCislo)
    {
        SaveZavazekMem(Druh, DatumOd, DatumDo, Splneno, CestaSoubor, Poznamka, NazevSoubor, InventarniCislo, VyrobniCislo,
            null);
    }
    /// <summary>
    /// Same behaviour as the overload above: always adds a new item with a negative id.
    /// </summary>
    public void SaveZavazek(
        string Druh, DateTime DatumOd, DateTime? DatumDo,
        DateTime? Splneno,
        string CestaSoubor,
        string Poznamka,
        string NazevSoubor, string InventarniCislo, string VyrobniCislo)
    {
        SaveZavazekMem(Druh, DatumOd, DatumDo, Splneno, CestaSoubor, Poznamka, NazevSoubor, InventarniCislo, VyrobniCislo,
            null);
    }

    /// <summary>
    /// Returns one less than the smallest id, counting 0 as a floor. For example, ids 3, -1, -4
    /// give -5, while an empty list or only positive ids give -1.
    /// </summary>
    public static int GetMinId(List<Zavazek> list)
    {
        int minId = 0;
        foreach (Zavazek z in list)
        {
            if (z.Id < minId)
            {
                minId = z.Id;
            }
        }

        return minId - 1;
    }

    /// <summary>
    /// kompabilní stejnýma předkama
    /// </summary>
    /// <param name="klic"></param>
    /// <param name="id_poz"></param>
    /// <param name="id_zavazku"></param>
    /// <param name="druh"></param>
    /// <param name="datum_od"></param>
    /// <param name="datum_do"></param>
    /// <param name="poznamka"></param>
    /// <param name="inventarni_cislo"></param>
    /// <param name="vyrobni_cislo"></param>
    public void InsertZavazek(string klic, // specifický klíč požadavku (uložení pomocí klíče)
        int id_poz, int? id_zavazku, string druh, DateTime? datum_od, DateTime? datum_do, DateTime? splneno,
        string poznamka,
        string inventarni_cislo, string vyrobni_cislo)
    {
        // Passes null for path, file name, blob id and shared storage. SaveZazkyDoTela uses this
        // overload.
        InsertZavazek(klic, id_poz, id_zavazku, druh, datum_od, datum_do, splneno, null,
            poznamka, null, null, null, inventarni_cislo,
            vyrobni_cislo);
    }

    /// <summary>
    /// odstraní všechny závazky z těla workfl_zazn 
    /// </summary>
    public void DeleteZavazkyTelo()
    {
        // Removes only this request's rows under the two keys derived from the current index.
        // Other keys are untouched.
        ParametryPrikazu pp = new ParametryPrikazu {
            new VelmeZoInt32("id_poz", IdPoz),
            new VelmeZoString("klic", ZaznZavazkyKlic),
            new VelmeZoString("klic_p", ZaznZavazkyKlicP)
        };
        SqlPrikaz.ExecuteNonQuery(
            "delete from workfl_zazn where id_poz=@id_poz and klic in (@klic, @klic_p)",
            true, pp);
    }

    /// <summary>
    /// Applies the request's stored list to the employee's zav_zam rows: positive ids found there
    /// are updated, other items are inserted, and rows missing from the request are deleted.
    /// </summary>
    public void zapsat(object sender, Str_pozadavek poz)
    {
        // Current rows of the header's employee are what the request is compared against.
        Zav_zam z = new Zav_zam(poz.Hlavicka.os_cislo);
        z.Load();
        List<Zavazek> puvodni = z.Items;
        // Only the editable key is read. Items flagged as deleted were never stored there, so they
        // count as removed.
        List<Zavazek> chci = RetrieveZavazkyZPozadavku(poz.Hlavicka.id_poz, puvodni: false);
        // INSERT / UPDATE vždy pro každý záznam
        foreach (Zavazek o in chci)
        {
            // Items are matched by id. Negative ids from SaveZavazekMem never match a stored row.
            var update = puvodni.Where(aa => aa.Id == o.Id).FirstOrDefault();
            // A match with a positive id means update; everything else falls to the insert branch.
            if (update != null && update.Id > 0)
            {
                // The SET list grows one "column=@param" pair per changed field, each followed by
                // a comma.
                ParametryPrikazu pp = new ParametryPrikazu();
                string sqlUpdate = "";
                string sqlUpdatet = "";
                // jestliže se změnilo něco u atributU
                if (o.Druh.Trim() != update.Druh.Trim())
                {
                    // Kind is compared after trimming both sides, so padding differences alone do
                    // not trigger an update.
                    sqlUpdatet = "druh=@druh";
                    pp.Add(new VelmeZo("druh", DbType.String, o.Druh));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.CestaSoubor != update.CestaSoubor)
                {
                    sqlUpdatet = "cesta_soubor=@cesta_soubor";
                    pp.Add(new VelmeZo("cesta_soubor", DbType.String, o.CestaSoubor));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.Poznamka != update.Poznamka)
                {
                    sqlUpdatet = "poznamka=@poznamka";
                    pp.Add(new VelmeZo("poznamka", DbType.String, o.Poznamka));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.NazevSoubor != update.NazevSoubor)
                {
                    sqlUpdatet = "nazev_soubor=@nazev_soubor";
                    pp.Add(new VelmeZo("nazev_soubor", DbType.String, o.NazevSoubor));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.InventarniCislo != update.InventarniCislo)
                {
                    sqlUpdatet = "inventarni_cislo=@inventarni_cislo";
                    pp.Add(new VelmeZo("inventarni_cislo", DbType.String, o.InventarniCislo));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.VyrobniCislo != update.VyrobniCislo)
                {
                    sqlUpdatet = "vyrobni_cislo=@vyrobni_cislo";
                    pp.Add(new VelmeZo("vyrobni_cislo", DbType.String, o.VyrobniCislo));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.DatumOd != update.DatumOd)
                {
                    sqlUpdatet = "datum_od=@datum_od";
                    pp.Add(new VelmeZo("datum_od", DbType.Date, o.DatumOd));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.DatumDo != update.DatumDo)
                {
                    sqlUpdatet = "datum_do=@datum_do";
                    pp.Add(new VelmeZo("datum_do", DbType.Date, o.DatumDo));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                sqlUpdatet = "";
                if (o.Splneno != update.Splneno)
                {
                    sqlUpdatet = "splneno=@splneno";
                    pp.Add(new VelmeZo("splneno", DbType.Date, o.Splneno));
                }

                if (!string.IsNullOrEmpty(sqlUpdatet))
                {
                    sqlUpdate += sqlUpdatet + ",";
                }

                // Nothing changed leaves the SET list empty and no statement is run. For example,
                // a changed kind and done date give "druh=@druh,splneno=@splneno,".
                if (sqlUpdate.Length > 0)
                {
                    // The trailing comma is removed before the statement is built.
                    sqlUpdate = sqlUpdate.Substring(0, sqlUpdate.Length - 1);
                    pp.Add(new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo));
                    pp.Add(new VelmeZo("id_zavazku", DbType.Int32, update.Id));
                    // The row is addressed by the header's employee and the matched item id.
                    string s = $"update zav_zam set {sqlUpdate} where os_cislo=@os_cislo and id_zavazku=@id_zavazku";
                    SqlPrikaz.ExecuteNonQuery(s, true, pp);
                }
            }
            else
            {
                // New rows get their id from InsertWithSerial through the {0} slot. The item's
                // negative id is not stored.
                string sqlInsert =
                    "INSERT INTO zav_zam (id_zavazku, os_cislo, druh, dat_od, datum_do, splneno, poznamka, nazev_soubor, inventarni_cislo,vyrobni_cislo) VALUES ({0}, @os_cislo, @druh, @datum_od, @datum_do, @splneno, @poznamka, @nazev_soubor, @inventarni_cislo, @vyrobni_cislo)";
                ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                    new VelmeZo("druh", DbType.String, o.Druh),
                    new VelmeZo("poznamka", DbType.String, o.Poznamka),
                    new VelmeZo("nazev_soubor", DbType.String, o.NazevSoubor),
                    new VelmeZo("inventarni_cislo", DbType.String, o.InventarniCislo),
                    new VelmeZo("vyrobni_cislo", DbType.String, o.VyrobniCislo),
                    new VelmeZo("datum_od", DbType.Date, o.DatumOd),
                    new VelmeZo("datum_do", DbType.Date, o.DatumDo),
                    new VelmeZo("splneno", DbType.Date, o.Splneno)
                };
                SqlPrikaz.InsertWithSerial(sqlInsert, "zav_zam", "id_zavazku", true, pp);
            }
        }

        // DELETE pro každý negativní
        foreach (Zavazek o in puvodni)
        {
            // pokud není v nové množině tak odstrň
            if (chci.FindIndex(aa => aa.Id == o.Id) == -1)
            {
                // Runs for every current row whose id is absent from the request list.
                ParametryPrikazu pd = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                    new VelmeZo("id_zavazku", DbType.Int32, o.Id)
                };
                SqlPrikaz.ExecuteNonQuery("delete from zav_zam where os_cislo=@os_cislo and id_zavazku=@id_zavazku", true, pd);
            }
        }
    }

    /// <summary>
    /// Returns true when Zakaznik.IsCurrent matches either listed code or Globals.RAActive reports
    /// the listed value.
    /// </summary>
    internal static bool ExtraTypy(int i)
    {
        if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BOARDING"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks items as deleted instead of removing them, so the snapshot list and positions stay
    /// intact. Without a session list it does nothing.
    /// </summary>
    public void DeleteZavazekMem(int original_Id)
    {
        List<Zavazek> seznam = SessionInfo.GetVariable(ZaznZavazkyKlic) as List<Zavazek>;
        if (seznam == null) return;
        // The loop does not stop at the first hit, so every item with that id is flagged.
        for (int i = 0; i < seznam.Count; i++)
        {
            if (seznam[i].Id == original_Id)
            {
                Zavazek z = seznam[i];
                z.Smazano = true;
                seznam[i] = z;
            }
        }

        // The flagged list is stored back under the editable key.
        SessionInfo.SetVariable(ZaznZavazkyKlic, seznam);
    }

    /// <summary>
    /// Returns a session list using the keys of the instance resolved from Typ. For the editable
    /// list, flagged items are dropped; the snapshot is returned complete.
    /// </summary>
    public List<Zavazek> GetZavazkyMem(bool puvodni)
    {
        Pozadavekzavazek poz = GenerujInstanciPozadavkuPodleTypu(this.Typ.ToString(), IdPoz);

        // With nothing in session, the result is an empty list.
        return
            (SessionInfo.GetVariable(puvodni
                    ? poz.ZaznZavazkyKlicP
                    : poz.ZaznZavazkyKlic) as
                List<Zavazek> ?? new List<Zavazek>()).Where(
                    aa => aa.Smazano == false || puvodni == true).ToList() ??
            new List<Zavazek>();
    }

    /// <summary>
    /// Loads a list either from a stored request, when PozId is positive, or from the employee's
    /// zav_zam rows, which requires os_cislo to have a value.
    /// </summary>
    public List<Zavazek> InitZavazky(int PozId, bool puvodni, decimal? os_cislo)
    {
        if (PozId > 0)
        {
            return RetrieveZavazkyZPozadavku(PozId, puvodni);
        }
        else
        {
            // Zav_zam loads the rows of the given employee, and its Items are returned directly.
            Zav_zam z = new Zav_zam(os_cislo.Value);
            z.Load();
            return z.Items;
        }
    }
}
