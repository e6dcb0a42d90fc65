/*
 * Models one note attached to an OsCislo, CisloPom and Obdobi and writes it to the pt_s_poznamky
 * table. Each write (insert or invalidation) first runs PreDbZmena, which needs IdPoz, builds
 * Sablona and trims the text. It then runs PostDbZmena, which recomputes a short note summary in
 * the template's table. That summary comes from reloading the notes for the same OsCislo, CisloPom
 * and Obdobi through PoznamkyPT, filtering them, and writing the last note's text with a count, so
 * Sablona must be set before AktualizaceSablony runs.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;


using System.Linq;
using System.Web;

namespace AlriDor.ZakSpec.OdmenyJalritor;

public class PoznamkaPT
{
    public int Id { get; set; }
    public decimal OsCislo { get; set; }
    public short CisloPom { get; set; }
    public DateTime Obdobi { get; set; }
    public string Poznamka { get; set; }

    public decimal Resitel { get; set; }
    public string ResitelJmeno { get; set; }
    public DateTime? DatumCas { get; internal set; }
    public string DatumCasS
    {
        // Formats as day.month.year with 24-hour time, or null while DatumCas is unset.
        get => DatumCas == null ? null : DatumCas.Value.ToString("dd.MM.yyyy HH:mm:ss");
    }

    public string Uzivatel { get; internal set; }
    /// <summary>
    /// When DatumCasS is null, the interpolation still yields the name followed by a trailing
    /// space.
    /// </summary>
    public string ResitelCely { get => $"{ResitelJmeno} {DatumCasS}"; }
    public string UzivatelDatumCas { get => $"{Uzivatel} {DatumCasS}"; }
    public int IdPoz { get; set; }
    public int Faze { get; set; }
    public bool Potvrzeno { get; set; }

    public bool Zneplatneno { get; set; }

    public DateTime? ZnDatumCas { get; internal set; }
    public string ZnDatumCasS
    {
        // Uses DateTimeToString17, which is not the dd.MM.yyyy format used by DatumCasS.
        get => ZnDatumCas == null ? null : F_DateTime.DateTimeToString17(ZnDatumCas.Value);
    }
    public decimal? ZnResitel { get; set; }
    public string ZnResitelJmeno { get; set; }
    public string ZnUzivatel { get; set; }
    public string ZneplatnenoCele
    {
        // Null unless both the invalidation time and the invalidating user are known.
        get => ZnDatumCas == null || ZnUzivatel == null ? null : $"{ZnUzivatel} {ZnDatumCasS}";
    }

    public bool MPT { get; set; }
    public SablonaPT Sablona { get; set; }

    /// <summary>
    /// Excluded from Json.NET serialization.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string __type { get; set; }
    public bool Trvala { get; set; }

    /// <summary>
    /// Maps Trvala to 1 or 0 for the integer trvala column.
    /// </summary>
    public int TrvalaDb { get => Trvala ? 1 : 0; }

    public PoznamkaPT()
    {
    }
    public PoznamkaPT(decimal os_cislo, short cislo_pom, DateTime obdobi) : this()
    {
        OsCislo = os_cislo;
        CisloPom = cislo_pom;
        Obdobi = obdobi;
    }

    public void PreDbZmena()
    {
        // An IdPoz of 0 is treated as unset, and SablonaPT.Create needs a real id.
        if (IdPoz == 0)
            throw new InvalidOperationException("Před změnou poznámky nebylo nastaveno id požadavku");

        Sablona = SablonaPT.Create(IdPoz);

        // Only non-MPT notes prepare the approval record; MPT notes skip this call.
        if (!MPT)
        {
            Sablona.ZaznamProSchvalovaniPrepare(IdPoz, Obdobi);
        }

        Poznamka = Poznamka.SafeTrim();

        // A null or empty note is left as is; any other note is limited with Left(150).
        if (!Poznamka.IsNullOrEmpty())
            Poznamka = Poznamka.Left(150);
    }
    public void PostDbZmena()
    {
        AktualizaceSablony();
    }
    public void DbInsert()
    {
        PreDbZmena();

        // Obdobi is inlined as a literal into the datum column, and the {0} slot is handed
        // unformatted to InsertWithSerial together with the table name and the id column.
        var sql = @"INSERT INTO pt_s_poznamky (id, os_cislo,cislo_pom, sablona, poznamka, trvala, datum_cas, resitel, uzivatel, mpt, id_poz, faze, potvrzeno, datum) VALUES ({0},@os_cislo, @cislo_pom, @sablona, @poznamka, @trvala, @datum_cas, @resitel, @uzivatel, @mpt, @id_poz, @faze, @potvrzeno," + SqlPrikaz.DateTimeToString(this.Obdobi) + ")";
        // The mpt column stores "a" or null, which is the value _load tests for. The resitel and
        // uzivatel values come from Globals, not from this instance.
        var @params = new ParametryPrikazu
        {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoString("sablona", Sablona.NameIdDb ),
                new VelmeZoString("poznamka", Poznamka),
                new VelmeZoString("datum_cas", F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZoOsCislo("resitel", Globals.OsCisloAktUserNeboZastupovany),
                new VelmeZoString("uzivatel", Globals.User),
                new VelmeZoString("mpt", MPT? "a" : null),
                new VelmeZoInt32("id_poz", IdPoz),
                new VelmeZoInt32("faze", this.Faze),
                new VelmeZoInt32("trvala", this.TrvalaDb),
                new VelmeZoInt16("potvrzeno", Potvrzeno ? (short)1 : (short)0)
        };

        SqlPrikaz.InsertWithSerial(sql, "pt_s_poznamky", "id", true, @params);
        // Runs after the insert so that the reload in AktualizacePolozkySablony includes the new
        // row.
        PostDbZmena();
    }

    /// <summary>
    /// Matches the row by id alone, but template preparation and the summary refresh use this
    /// instance's OsCislo, CisloPom, Obdobi and IdPoz, so those must describe the same note.
    /// </summary>
    public void Zneplatnit(int id)
    {
        PreDbZmena();

        var sql = @"update pt_s_poznamky set zneplatneno=1,zn_datum_cas=@zn_datum_cas,zn_resitel=@zn_resitel,zn_uzivatel=@zn_uzivatel where id=@id";
        var @params = new ParametryPrikazu
        {
                new VelmeZoString("zn_datum_cas", F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZoString("zn_resitel", Globals.OsCisloAktUserNeboZastupovany),
                new VelmeZoString("zn_uzivatel", Globals.User),
                new VelmeZoInt32("id", id)
        };

        SqlPrikaz.ExecuteNonQuery(sql, ref @params, true);
        PostDbZmena();
    }

    /// <summary>
    /// Uses this note's own Id and also requires matching os_cislo and cislo_pom; it throws before
    /// any database work when OsCislo or Id is 0.
    /// </summary>
    public void Zneplatnit()
    {
        if (OsCislo == 0)
            throw new InvalidOperationException("Os. číslo v poznámce nastaveno na nula, nelze zneplatňovat");


        if (Id == 0)
            throw new InvalidOperationException("Id poznámky nastaveno na nula, nelze zneplatňovat");

        PreDbZmena();

        var sql = @"update pt_s_poznamky set zneplatneno=1,zn_datum_cas=@zn_datum_cas,zn_resitel=@zn_resitel,zn_uzivatel=@zn_uzivatel where os_cislo=@os_cislo and cislo_pom=@cislo_pom and id=@id";
        var @params = new ParametryPrikazu
        {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoString("zn_datum_cas", F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZoString("zn_resitel", Globals.OsCisloAktUserNeboZastupovany),
                new VelmeZoString("zn_uzivatel", Globals.User),
                new VelmeZoInt32("id", Id)
        };

        SqlPrikaz.ExecuteNonQuery(sql, ref @params, true);
        // Get drops invalidated notes during the refresh, so the just-invalidated note no longer
        // counts in the summary.
        PostDbZmena();
    }

    /// <summary>
    /// An MPT note refreshes only the poznamkampt column, while any other note refreshes both
    /// columns.
    /// </summary>
    public void AktualizaceSablony()
    {
        if (MPT)
        {
            this.AktualizacePolozkySablony("poznamkampt");
        }
        else
        {
            this.AktualizacePolozkySablony("poznamkampt");
            this.AktualizacePolozkySablony("poznamkapt");
        }
    }

    private void AktualizacePolozkySablony(string polozka)
    {
        // For "poznamkampt", bezPtacka is false, so MPT notes stay in the list; for "poznamkapt"
        // they are removed. Invalidated notes are always removed, and unconfirmed ones are removed
        // when this note is Potvrzeno.
        bool mpt = polozka == "poznamkampt";
        int int_mpt = mpt ? 1 : 0;

        var list_pozn = new PoznamkyPT(this.OsCislo, this.CisloPom, this.Obdobi).Get(this.Potvrzeno, true, !mpt);

        int cnt = list_pozn?.Count() ?? 0;
        // Example: with three notes whose last text has 45 characters, the summary is its first 30
        // characters, then "...", then " (3)". A single 20-character note is stored unchanged.
        int cnt_lastrozn = list_pozn?.LastOrDefault()?.Poznamka?.Length ?? 0;

        var poznamka = list_pozn?.LastOrDefault()?.Poznamka.Left(30);
        if (cnt_lastrozn > 30)
            poznamka += "...";
        if (cnt > 1)
            poznamka += $" ({cnt})";
        // An empty list yields null through the ?. chain, and an empty text is turned into null
        // here, so in both cases the column is set to NULL.
        if (poznamka == "")
            poznamka = null;

        try
        {
            // The column name is built from mpt and the table name comes from Sablona. Rows are
            // matched on potvrzeno equal to 1 for poznamkampt and 0 for poznamkapt.
            var sql = @"update " + Sablona.TableName + " set poznamka" + (mpt ? "m" : "") + "pt=@poznamka where os_cislo=@os_cislo and cislo_pom=@cislo_pom and id_poz=@id_poz and potvrzeno=@potvrzeno";
            ParametryPrikazu @params = new ParametryPrikazu
            {
                    new VelmeZoOsCislo(OsCislo),
                    new VelmeZoCisloPom(CisloPom),
                    new VelmeZoString("poznamka", poznamka),
                    new VelmeZoInt32("id_poz", this.IdPoz),
                    new VelmeZoInt32("potvrzeno", int_mpt)
            };

            SqlPrikaz.ExecuteNonQuery(sql, true, @params);
        }
        catch (Exception ex)
        {
            // Rethrows any failure with the template, OsCislo and CisloPom in the message and
            // keeps the original as the inner exception.
            throw new Exception($"Při aktualizaci šablony {Sablona.NameId} pro os. číslo {OsCislo}, číslo poměru {CisloPom} poznámkou došlo k chybě", ex);
        }
    }
}
