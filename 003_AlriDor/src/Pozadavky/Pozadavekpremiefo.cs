/*
 * Implements the "premiefo" workflow request on top of PozadavekZpracovaniAbstract, tied to rows
 * of the premie table through premie.id_pozadavku. Insert writes a workfl_hl header, a version-1
 * workfl_body row and the premie links in one transaction, then runs the first process step before
 * committing. Retrieve reads the header, body and process rows back into a one-row DataTable. Suma
 * and MoznoOtevrit work from the linked premie rows, and the mail builder picks its texts from the
 * current workfl_proc stav. The public handlers named in PropertiesAkce pass this request's id_poz
 * to FondOdmen or Premie.Premie.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Premie;
using Telerik.Web.UI;

namespace AlriDor.Pozadavky;

[System.ComponentModel.DataObject()]
public class Pozadavekpremiefo : PozadavekZpracovaniAbstract
{
    /// <summary>
    /// Created anew by each Retrieve call and used there to turn the process stav and faze into
    /// display text; it stays null until Retrieve runs.
    /// </summary>
    private WorkflowStavy _stav;

    public Pozadavekpremiefo()
    {
    }

    public Pozadavekpremiefo(int id_poz)
        : base(id_poz)
    {
    }

    public override bool Expirovatelny => true;

    public override bool ZamecUvedenJindeNezWorkfl_hl => true;

    public override ValueTuple<string, List<VelmeZo>> SqlPrikazProZamVPozadavku()
    {
        return new ValueTuple<string, List<VelmeZo>>(@"select APR.os_cislo AS os_cislo,  PR.cislo_pom AS cislo_pom,  APR.prijmeni AS prijmeni,  APR.jmeno AS jmeno, APR.kmen_str AS kmen_str  from workfl_hl H, workfl_body B, workfl_proc P, pracovnici APR, premie PR  where H.id_poz=B.id_poz  and H.id_poz=P.id_poz  and APR.os_cislo=PR.os_cislo  and PR.id_pozadavku=H.id_poz  and (B.archiv<>'a' OR B.archiv IS NULL) and (P.archiv<>'a' OR P.archiv IS NULL) and (P.stav<>'diskuse' or P.stav IS NULL)  and H.typ='premiefo'  and H.id_poz = @id_poz", null);
    }

    /// <summary>
    /// When PravaAkce.PravaNaCitlivePozadavky is true, the viewing right id is fixed at 342;
    /// otherwise the base class value is used.
    /// </summary>
    public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 342 : base.IdPravaProhlizeni;

    [WFProperty()] public decimal Suma
    {
        get
        {
            var prikaz = "SELECT SUM(castka) FROM premie WHERE id_pozadavku = @id_poz";
            var pp = new ParametryPrikazu {new VelmeZo("id_poz", DbType.Int32, IdPoz)};
            // The sum is negated. For example, castka rows of -1500 and -500 sum to -2000, so Suma
            // returns 2000. 0m is the default handed to ExecuteScalar.
            return -SqlPrikaz.ExecuteScalar(prikaz, 0m, ref pp);
        }
    }

    [WFProperty()]
    public bool MoznoOtevrit
    {
        get
        {
            // Loads the premie rows of this request only, then asks Prostredky for the sources
            // named by their non-null id_zdroj values.
            var premie = FondOdmen.GetPremie(null, null, new List<int> { IdPoz }, null, null, null, null, null, null, null, null, false);
            // For each source, the result is false if its Zustatek is below the negated sum of
            // this request's rows on that source with uzavreno 0 and a non-null castka. For
            // example, Zustatek 1000 against castka -300 and -900 gives 1000 < 1200, so false.
            foreach (var rozp in Premie.Premie.Prostredky(premie.Where(l => l.id_zdroj.HasValue).Select(l => l.id_zdroj.Value).ToList(), null, null, null, null, null, false, null, null, false, null, null, null, null, 0))
                if (rozp.Zustatek < -premie.Where(o => o.id_zdroj == rozp.Id && o.uzavreno == 0 && o.castka != null).Sum(o => o.castka.Value))
                    return false;
            return true;
        }
    }

    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
    public DataTable Retrieve(int id_pozadavku, out DateTime obdobi)
    {
        _stav = new WorkflowStavy(id_pozadavku);
        //inicializace tabulky pro prijmeni kvuli pripadu kdy nenajde zadny radek
        DataTable tableprij = new DataTable();
        // The default period is set first, so obdobi stays Globals.AktObdobi when id_pozadavku is
        // 0 or no row is found.
        obdobi = Globals.AktObdobi;
        tableprij.Columns.Add("id_poz", typeof(int));
        tableprij.Columns.Add("os_cislo", typeof(decimal));
        tableprij.Columns.Add("jmeno", typeof(string));
        tableprij.Columns.Add("typ", typeof(string));
        tableprij.Columns.Add("agenda", typeof(string));
        tableprij.Columns.Add("verze", typeof(string));
        tableprij.Columns.Add("vyridit_do", typeof(DateTime));
        tableprij.Columns.Add("datum", typeof(DateTime));
        tableprij.Columns.Add("obdobi", typeof(DateTime));
        tableprij.Columns.Add("faze", typeof(int));
        tableprij.Columns.Add("stav", typeof(string));
        tableprij.Columns.Add("vyriz_uzivatel", typeof(string));
        tableprij.Columns.Add("vyriz_datum", typeof(DateTime));
        // With id 0 the method returns the empty table with all columns defined.
        if (id_pozadavku != 0)
        {
            string prikaz = @"SELECT h.id_poz, h.os_cislo, h.typ, h.agenda, b.verze,  b.datum,  p.stav, p.datum, p.zapsal, b.vyridit_do, p.faze, b.obdobi  FROM workfl_hl h INNER JOIN workfl_body b ON h.id_poz = b.id_poz AND (b.archiv <> 'a' OR b.archiv IS NULL) INNER JOIN workfl_proc p ON h.id_poz = p.id_poz AND (p.archiv <> 'a' OR p.archiv IS NULL) WHERE h.id_poz = @id_poz";
            ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_pozadavku) };
            using (var dbread = SqlPrikaz.ExecuteReader(prikaz, ref pp))
            {

                // Only the first joined row is used, even if several non-archived body or process
                // rows would match.
                if (dbread.Read())
                {
                    decimal os_cislo1 = GetNullOrData.GetDecimal(dbread, 1, 0);
                    DataRow row = tableprij.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetInt32(dbread, 0, 0);
                    row["os_cislo"] = os_cislo1;
                    row["jmeno"] = Pracovnik.PrijmeniJmeno(os_cislo1);
                    var typ = GetNullOrData.GetString(dbread, 2, "", true);
                    row["typ"] = typ;
                    row["agenda"] = GetNullOrData.GetDbString(dbread, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(dbread, 4);
                    row["datum"] = GetNullOrData.GetDbDateTime(dbread, 5);
                    // Read by column name, falling back to the current period when the value is
                    // null.
                    obdobi = GetNullOrData.GetDateTime(dbread, "obdobi", Globals.AktObdobi);
                    row["obdobi"] = obdobi;
                    int faze = GetNullOrData.GetInt32(dbread, 10, 0);
                    row["faze"] = faze;
                    row["stav"] = _stav.GetStavText(GetNullOrData.GetString(dbread, 6), faze);
                    // Indexes 7 and 8 are p.datum and p.zapsal, so the vyriz_ columns show when
                    // the process row was written and by whom. The "datum" column holds b.datum.
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dbread, 7);
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dbread, 8).Value);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(dbread, 9);
                }
            }
        }
        return tableprij;
    }

    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
    public static void Insert(ref int id_poz, DateTime vyridit_do, DateTime obdobi,
        List<int> ids_prem, decimal? schval)
    {
        // Every step below shares one transaction. Any exception rolls everything back and is
        // rethrown, so no header is left without its body or premie links.
        using (SqlPrikaz.CreateConnectionWithTrans())
        {
            try
            {
                string radek = "";
                int? respond = null;
                // Without schval, the header is inserted through the overload that takes no
                // approver number. Both overloads fill radek, which is later handed to
                // KrokProcesu.
                if (schval == null)
                {
                    id_poz = Workfl_hl_insert("premiefo", "premie", ref radek, ref respond);
                }
                else
                {
                    id_poz = Workfl_hl_insert("premiefo", (decimal)schval, "premie", ref radek, ref respond);
                }

                // The id slot is left as {0}. The InsertWithSerial call below is given table
                // workfl_body and column id for it.
                string prikaz = @"INSERT INTO workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @datum_od, @datum_do, @vyridit_do, @obdobi, @datum, @zapsal)";
                ParametryPrikazu pp2 = new ParametryPrikazu {
                            new VelmeZo("id_poz", DbType.Int32, id_poz),
                            new VelmeZo("verze", DbType.Int16, 1),
                            new VelmeZo("datum_od", DbType.DateTime, obdobi.PrvniDen()),
                            new VelmeZo("datum_do", DbType.DateTime, obdobi.PosledniDen()),
                            new VelmeZo("vyridit_do", DbType.DateTime, vyridit_do),
                            new VelmeZo("obdobi", DbType.DateTime, obdobi.PrvniDen()),
                            new VelmeZo("datum", DbType.DateTime, DateTime.Now.Date),
                            new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser)};
                SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", ref pp2, true);

                // Links every premie row in ids_prem to the new request. The whole list goes in as
                // the single ids_prem parameter of the IN clause.
                string updatePremie = @"UPDATE premie SET id_pozadavku = @id_poz WHERE id IN (@ids_prem)";
                var pp = new ParametryPrikazu { new VelmeZo ("id_poz", DbType.Int32, id_poz), new VelmeZo("ids_prem", DbType.Int32, ids_prem) };
                SqlPrikaz.ExecuteNonQuery(updatePremie, ref pp, true);

                // Drops the cached entry keyed on premie id_pozadavku, since the update above
                // changed that column.
                CacheInfo.RemoveItemFromCache("DB_premie_id_pozadavku_kod_org_j");
                // The first process step runs inside the same transaction, so if it fails the
                // header, body and links are rolled back with it.
                WorkflowProces.KrokProcesu(id_poz, radek);
                SqlPrikaz.Commit();
            }
            catch
            {
                SqlPrikaz.Rollback();
                throw;
            }
        }
    }

    public static string BuildPozadavekText(int poz_id, DateTime obdobi)
    {
        // Only the month and year of obdobi matter; poz_id is ignored. Month 3 gives "Prémie 3/"
        // followed by the year.
        return "Prémie " + obdobi.Month + "/" + obdobi.Year;
    }

    protected override DataTable PropertiesUNFillImplicit(DataTable table)
    {
        // Base rows come first, then a SeznamOdmen row whose Mode may be Edit, ReadOnly or Hidden.
        base.PropertiesUNFillImplicit(table);
        DataRow newRow4 = table.Rows.Add();
        newRow4["polozka"] = "SeznamOdmen";
        newRow4["vlastnost"] = "Mode";
        newRow4["hodnoty"] = "Edit/ReadOnly/Hidden";
        return table;
    }

    protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
    {
        // Bracketed tokens are translated by ZmenaTextu. The code below reads them by index, so
        // inserting or reordering entries shifts every text used.
        string[] jazyk = new string[] {
            "[%KS Portál%]",
            "[%Žádost o odměnu%] " + BuildPozadavekText(poz.Hlavicka.id_poz, poz.TeloPozadavku.obdobi),
            "[%Půl dne%]",
            "[%Žádám o schválení%]",
            "[%Žádám o schválení odměn v termínu%]",
            "[%Schválení požadavku%]",
            "[%Zamítnutí požadavku%]",
            "[%Vaše žádost o prémie v termínu%]",
            "[%byla schválena%]",
            "[%byla zamítnuta%]",
            "[%_Diskuse%]",
            "[%Žádost o opravu%]",
            "[%prosím opravit%]",
            "[%Stornování požadavku%]"};
        for (int i = 0; i < jazyk.Length; i++)
            jazyk[i] = ReadGlobalResource.ZmenaTextu(jazyk[i]);
        subject = jazyk[0] + ": " + jazyk[1];
        string pozadavek = jazyk[1];
        TMailBody body = new TMailBody(pozadavek, poz.Hlavicka.os_cislo);
        string datum;
        // With datum_do set the date is a range. Otherwise it is the single datum_od, with a
        // half-day note when pul_den is "a" or "d". datum_od.Value assumes datum_od is present.
        if (poz.TeloPozadavku.datum_do != null)
            datum = poz.TeloPozadavku.datum_od.Value.ToString("d") + "-" + poz.TeloPozadavku.datum_do.Value.ToString("d") + ".";
        else
        {
            datum = poz.TeloPozadavku.datum_od.Value.ToString("d");
            if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                datum += " (" + jazyk[2] + ").";
        }
        body.Pozadavek = pozadavek + ": " + datum;
        // States are checked in order. Any stav containing "storno" takes the cancel texts, and
        // that branch reuses the approval-request detail text.
        if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav == "opraveny")
        {
            body.Udalost = jazyk[3];
            body.Detail = jazyk[4] + " " + datum + ".";
        }
        else if (poz.ProcesStav.stav.Contains("storno"))
        {
            body.Udalost = jazyk[13];
            body.Detail = jazyk[4] + " " + datum + ".";
        }
        else if (poz.ProcesStav.stav == "schvaleny")
        {
            body.Udalost = jazyk[5];
            body.Detail = jazyk[7] + " " + datum + " " + jazyk[8] + ".";
        }
        else if (poz.ProcesStav.stav == "zamitnuty")
        {
            body.Udalost = jazyk[5];
            body.Detail = jazyk[7] + " " + datum + " " + jazyk[9] + ".";
        }
        else if (poz.ProcesStav.stav == "opravit")
        {
            body.Udalost = jazyk[11];
            body.Detail = jazyk[7] + " " + datum + " " + jazyk[12] + ".";
        }
        else if (poz.ProcesStav.stav == "diskuse")
        {
            // For diskuse, the detail is the duvod of this very workfl_proc row, with null or
            // empty turned into "".
            body.Udalost = jazyk[10];
            var ppProc = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, poz.ProcesStav.id) };
            string duvod = SqlPrikaz.ExecuteScalar("select duvod from workfl_proc where id=@id", "", ref ppProc);
            if (string.IsNullOrEmpty(duvod))
                duvod = "";
            body.Detail = duvod;
        }
        else
            body.Udalost = "";
        // A discussion mail gets "!" as its note. Every other state takes the duvod of the
        // non-archived workfl_body row of the request.
        if (poz.ProcesStav.stav == "diskuse")
        {
            body.Poznamka = "!";
        }
        else
        {
            var ppBody = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, poz.ProcesStav.id_poz) };
            string duvod = SqlPrikaz.ExecuteScalar("select duvod from workfl_body where id_poz=@id_poz and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "", ref ppBody);
            if (string.IsNullOrEmpty(duvod))
                duvod = "";
            body.Poznamka = duvod;
        }
        return body;
    }

    public override void Delete(long poz_id)
    {
        // Base deletion runs first, then the linked premie rows are removed using the id cast to
        // int.
        base.Delete(poz_id);
        Premie.Premie.Delete((int)poz_id);
    }

    public override List<Str_workfl_akce> PropertiesAkce
    {
        get
        {
            // The five request-specific actions come before the actions inherited from the base
            // class.
            List<Str_workfl_akce> result = new List<Str_workfl_akce>();
            result.AddRange(new List<Str_workfl_akce> {
                new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "SchvalitZapsat" },
                new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "Smazat" },
                new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "SmazatZMezd" },
                new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "Otevrit" },
                new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "Uzavrit" },
            });
            result.AddRange(base.PropertiesAkce);
            return result;
        }
    }

    public void SchvalitZapsat(object sender, Str_pozadavek poz)
    {
        using (SqlPrikaz.CreateConnectionWithTrans())
        {
            try
            {
                // Writes only this request's rows through ZapisDoMezd inside its own transaction,
                // rolling back on any failure.
                FondOdmen.ZapisDoMezd(null, [poz.Hlavicka.id_poz]);
                SqlPrikaz.Commit();
            }
            catch
            {
                SqlPrikaz.Rollback();
                throw;
            }
        }
    }

    public void Smazat(object sender, Str_pozadavek poz)
    {
        // Deletes the premie rows and then calls SmazatZMezd, without a transaction around the two
        // calls.
        Premie.Premie.Delete(poz.Hlavicka.id_poz);
        FondOdmen.SmazatZMezd(null, [poz.Hlavicka.id_poz]);
    }

    public void SmazatZMezd(object sender, Str_pozadavek poz)
    {
        // Unlike Smazat, this only calls SmazatZMezd and leaves the premie rows in place.
        FondOdmen.SmazatZMezd(null, [poz.Hlavicka.id_poz]);
    }

    public void Otevrit(object sender, Str_pozadavek poz)
    {
        FondOdmen.OtevritOdmeny(null, [poz.Hlavicka.id_poz]);
    }

    public void Uzavrit(object sender, Str_pozadavek poz)
    {
        FondOdmen.UzavritOdmeny(null, [poz.Hlavicka.id_poz]);
    }

    public override int pocFazi()
    {
        // This request type has a single workflow phase.
        return 1;
    }
}
