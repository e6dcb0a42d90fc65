/*
 * Reads, writes and deletes workplace injury records in the uraz_form table and shapes them for
 * display. Each read builds a SELECT text by appending one condition per non-null filter, runs it
 * through SqlPrikaz.ExecuteReader, and maps every row into a StrukturaUrazu object or a DataRow.
 * While mapping, it trims strings and turns decimal hour.minute values such as 14.35 into times.
 * Long texts are stored as ids, and each one is fetched by its own info_blob query while the main
 * reader is still open. The list-returning UrazyZamestnance overloads all call UrazyZamestnancu,
 * while page data sources use the nine-argument UrazZamestnance, which requires a personal number.
 * Insert and update convert times back to the decimal form, and two fixed code lists supply injury
 * kinds and body parts whose numeric prefixes the readers split into single digits.
 */
using AlriDor.Security;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.LekarskaEvidence
{
    /// <summary>
    /// The DataObject attribute lets ASP.NET design-time data source tools, such as
    /// ObjectDataSource, discover this class. Its static methods tagged with DataObjectMethod then
    /// appear as Select, Insert or Delete choices, so renaming or re-signing them can break page
    /// bindings that refer to them by name.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class Uraz
    {
        /// <summary>
        /// Holds the single injury record an instance works on. ZdrojToString and PricinaToString
        /// read their zdrojobs and pricinaobs lists from it, so those lists must be filled before
        /// either method is called.
        /// </summary>
        public StrukturaUrazu Zaznam;

        /// <summary>
        /// Creates an empty record with a fresh StrukturaUrazu, for building a new injury entry in
        /// code before handing it to InsertUrazuZamestnance.
        /// </summary>
        public Uraz()
        {
            Zaznam = new AlriDor.LekarskaEvidence.StrukturaUrazu();
        }

        /// <summary>
        /// Loads one stored injury by its ident, with the source and cause lists and the blob texts
        /// included, because the int overload of UrazyZamestnance passes true for both flags.
        /// </summary>
        public Uraz(int Ident)
        {
            // Takes the first element of the returned list. An ident that matches no record yields
            // an empty list, so the [0] index throws ArgumentOutOfRangeException and no instance
            // is created.
            Zaznam = AlriDor.LekarskaEvidence.Uraz.UrazyZamestnance(Ident)[0];
        }

        /// <summary>
        /// Přiřadí z databáze záznamy tabulky uraz_form do seznamu.
        /// </summary>
        /// <param name="aNactiZdrojePriciny">Pokud False, nepřiřadí se seznamy zdrojů a příčin</param>
        /// <param name="aNactiBloby">Pokud false, nepřiřazují se obsahy blobů</param>
        /// <returns>Seznam tříd Struktura Uraz s vyplněnými položkami z databáze.</returns>
        public static List<StrukturaUrazu> UrazyZamestnance(bool aNactiZdrojePriciny, bool aNactiBloby)
        {
            // Passes null for all seven filters, so no WHERE clause is added and every stored
            // record is read. Only the two flags decide how much extra work is done per row.
            return UrazyZamestnancu(null, null, null, null, null, null, null, aNactiZdrojePriciny, aNactiBloby);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(int Ident)
        {
            // Filters by ident. An int argument binds to this overload and not to the decimal
            // personal-number overload, so passing an int variable holding a personal number would
            // search idents instead.
            return UrazyZamestnancu(Ident, null, null, null, null, null, null, true, true);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(int Ident, bool aNactiZdrojePriciny, bool aNactiBloby)
        {
            // Same ident filter as the one-argument form, but the caller decides whether sources,
            // causes and blob texts are loaded. Turning the blobs off saves five extra queries for
            // each returned row.
            return UrazyZamestnancu(Ident, null, null, null, null, null, null, aNactiZdrojePriciny, aNactiBloby);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(string Cislo_Urazu)
        {
            // Filters by injury number. The value goes to the third positional argument of
            // UrazyZamestnancu, and both flags are true.
            return UrazyZamestnancu(null, null, Cislo_Urazu, null, null, null, null, true, true);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(string Cislo_Urazu, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // Injury-number filter with caller-chosen loading. Passing false for NactiBloby leaves
            // the text fields unset in each result.
            return UrazyZamestnancu(null, null, Cislo_Urazu, null, null, null, null, NactiZdrojePriciny, NactiBloby);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(decimal Os_Cislo)
        {
            // Filters by the injured employee's personal number. A decimal literal or decimal
            // variable is needed to reach this overload, because an int binds to the ident
            // overload.
            return UrazyZamestnancu(null, null, null, Os_Cislo, null, null, null, true, true);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(decimal Os_Cislo, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // Personal-number filter with caller-chosen loading of sources, causes and blob texts.
            return UrazyZamestnancu(null, null, null, Os_Cislo, null, null, null, NactiZdrojePriciny, NactiBloby);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(DateTime DatumOd, DateTime DatumDo)
        {
            // Date-range filter. UrazyZamestnancu uses >= for the start and <= for the end, so
            // records dated exactly on either bound are included.
            return UrazyZamestnancu(null, null, null, null, null, DatumOd, DatumDo, true, true);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(DateTime DatumOd, DateTime DatumDo, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // Date-range filter with caller-chosen loading. Both bounds are required by the
            // signature, while UrazyZamestnancu itself accepts either bound alone.
            return UrazyZamestnancu(null, null, null, null, null, DatumOd, DatumDo, NactiZdrojePriciny, NactiBloby);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(decimal Os_Cislo, DateTime DatumOd, DateTime DatumDo)
        {
            // Combines a personal number with an inclusive date range. The conditions are joined
            // with AND, so a record must satisfy all three.
            return UrazyZamestnancu(null, null, null, Os_Cislo, null, DatumOd, DatumDo, true, true);
        }

        public static List<StrukturaUrazu> UrazyZamestnance(decimal Os_Cislo, DateTime DatumOd, DateTime DatumDo, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // Personal number plus date range, with caller-chosen loading of lists and texts.
            return UrazyZamestnancu(null, null, null, Os_Cislo, null, DatumOd, DatumDo, NactiZdrojePriciny, NactiBloby);
        }
        /// <summary>
        /// Přiřadí z databáze záznamy tabulky uraz_form (a tabulky pracovnici) do seznamu.
        /// </summary>
        /// <param name="Ident">Ident hledaného závodního úrazu. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="Evid_Cis">Evidenční číslo hledaného závodního úrazu. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="Cislo_Urazu">Číslo hledaného závodního úrazu. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="Os_Cislo">Os. číslo postiženého zaměstnance. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="Stredisko">Trojmístné středisko hledaných závodních úrazů. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="DatumOd">Dolní větě časového rozmezí hledaných závodních úrazů. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="DatumDo">Horní větě časového rozmezí hledaných závodních úrazů. Hodnota null znamená, že není kladen požadavek.</param>
        /// <param name="NactiZdrojePriciny">Pokud True, přiřadí se seznamy zdrojů a příčin</param>
        /// <param name="NactiBloby">Pokud True, Načtou se obsahy odkazovaných blobů </param>
        /// <returns>Seznam tříd Struktura Uraz s vyplněnými položkami z databáze.</returns>

        public static List<StrukturaUrazu> UrazyZamestnancu(int? Ident, int? Evid_Cis, string Cislo_Urazu, decimal? Os_Cislo, string Stredisko, DateTime? DatumOd, DateTime? DatumDo, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // Collects one StrukturaUrazu per row read. When nothing matches, the list is returned
            // empty and not null.
            List<StrukturaUrazu> UrazyList = new List<StrukturaUrazu>();
            // Starts as null so the finally block can tell whether ExecuteReader got as far as
            // returning a reader before it tries to close it.
            IDataReader DataReader = null;
            // Replaces the centre filter with whatever InputChecker.Stredisko returns. The WHERE
            // clause therefore tests the checked value, not the raw argument.
            Stredisko = InputChecker.Stredisko(Stredisko, "Středisko");
            Cislo_Urazu = InputChecker.Text(Stredisko, 11, "Číslo úrazu");

            // Reads 43 columns from uraz_form aliased u and pracovnici aliased p. The pracovnici
            // side supplies the permanent address columns ulice_trv, psc_trv and misto_trv. Both
            // tables have an os_cislo column, so it is prefixed u. here to be unambiguous.
            string Prikaz = "SELECT ident, evid_cis, cislo_urazu, u.os_cislo, stred, misto, pravid_prac, kvalif, datum, hodina, zac_smeny,"
                + " poc_osob, druh_uraz, pracoviste_nazev, pracoviste_ulice, pracoviste_misto, pracoviste_psc, pracoviste_okec, sest_1,"
                + " sest_2, sest_3, sest_4, sest_5, sest_6, sest_7, sest_8, sest_9, sest_10, sedm_1, sedm_2, sedm_3, sedm_4, sedm_5,"
                + " sedm_6, sedm_7, cinn, dr_pr, dr_zran, popis, predpis, p.ulice_trv, psc_trv, misto_trv FROM uraz_form u, pracovnici p";
           
            // A WHERE clause is added only when at least one filter is non-null. This check must
            // list every filter parameter, or a filter that was given on its own would never be
            // applied.
            if (Ident != null || Evid_Cis != null || Cislo_Urazu != null || Os_Cislo != null || Stredisko != null || DatumOd != null || DatumDo != null)
            {
                // The WHERE clause opens with the join of the two tables on os_cislo. Like every
                // filter below, it ends with " AND", and the dangling one is trimmed once all
                // filters are appended.
                Prikaz += " WHERE u.os_cislo = p.os_cislo AND";
                if (Ident != null)
                {
                    // The nullable int is written into the SQL as plain digits through ToString.
                    // This is only reached when it has a value, so an empty string is never
                    // inserted.
                    Prikaz += " ident = " + Ident.ToString() + " AND";
                }

                if (Evid_Cis != null)
                {
                    Prikaz += " evid_cis = " + Evid_Cis.ToString() + " AND";
                }

                if (Cislo_Urazu != null)
                {
                    // The injury number is turned into an SQL string literal by
                    // SqlPrikaz.StringToDbString before it is appended.
                    Prikaz += " cislo_urazu = " + AlriDor.Data.SqlPrikaz.StringToDbString(Cislo_Urazu) + " AND";
                }

                if (Os_Cislo != null)
                {
                    // Uses the u. prefix because pracovnici also has os_cislo. An unqualified name
                    // would be ambiguous in this two-table query.
                    Prikaz += " u.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(Os_Cislo) + " AND";
                }
                if (Stredisko != null)
                {
                    Prikaz += " stred = " + AlriDor.Data.SqlPrikaz.StringToDbString(Stredisko) + " AND";
                }

                if (DatumOd != null)
                {
                    // Inclusive lower bound on datum, formatted for SQL by
                    // SqlPrikaz.DateTimeToString.
                    Prikaz += " datum >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(DatumOd) + " AND";
                }

                if (DatumDo != null)
                {
                    // Inclusive upper bound on datum. With both bounds set to the same day, only
                    // records whose stored datum equals that exact value match.
                    Prikaz += " datum <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(DatumDo) + " AND";
                }
                // Cuts the last four characters, which are the trailing " AND". For example, "...
                // p.os_cislo AND ident = 7 AND" becomes "... p.os_cislo AND ident = 7". This works
                // because every appended piece ends with that same four-character suffix.
                Prikaz = Prikaz.Substring(0, Prikaz.Length - 4);
            }
            // Records are always returned in ascending evid_cis order, whether or not a WHERE
            // clause was added.
            Prikaz += " ORDER BY evid_cis";

            // The try/finally ensures the reader is closed even when mapping a row throws. No
            // catch is present, so exceptions from this method reach the caller.
            try
            {
                DataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(Prikaz);
                // Each pass maps exactly one result row into a new StrukturaUrazu, so the list
                // keeps the evid_cis order of the query.
                while (DataReader.Read())
                {
                    StrukturaUrazu SUraz = new StrukturaUrazu();

                    // GetNullOrData returns the given default for a database NULL, so a missing
                    // ident or evid_cis becomes 0 and not an exception.
                    SUraz.ident = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("ident"), 0);
                    SUraz.evid_cis = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("evid_cis"), 0);
                    // String columns default to empty for NULL and are then trimmed, which removes
                    // padding from fixed-width character columns before the values reach the page.
                    SUraz.cislo_urazu = Data.GetNullOrData.GetString(DataReader, "cislo_urazu", string.Empty).Trim();
                    SUraz.os_cislo = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("os_cislo"), 0);
                    SUraz.stred = Data.GetNullOrData.GetString(DataReader, "stred", string.Empty).Trim();
                    SUraz.misto = Data.GetNullOrData.GetString(DataReader, "misto", string.Empty).Trim();
                    // These three locals hold the employee's permanent address parts from
                    // pracovnici, combined below into one delivery line.
                    string adresa = "";
                    string psc = "";
                    string mesto = "";
                    adresa = Data.GetNullOrData.GetString(DataReader, "ulice_trv", string.Empty).Trim();
                    psc = Data.GetNullOrData.GetString(DataReader, "psc_trv", string.Empty).Trim();
                    mesto = Data.GetNullOrData.GetString(DataReader, "misto_trv", string.Empty).Trim();
                    // The delivery address always has the shape "street, postcode town". Parts
                    // "A", "B" and "C" give "A, B C". With all three empty, the result is ", "
                    // followed by a single space, not an empty string.
                    SUraz.adresa_doruceni = adresa + ", " + psc + " " + mesto;
                    SUraz.pravid_prac = Data.GetNullOrData.GetString(DataReader, "pravid_prac", string.Empty).Trim();
                    SUraz.kvalif = Data.GetNullOrData.GetString(DataReader, "kvalif", string.Empty).Trim();
                    //Hodnota pole datum a hodnota zac_smeny.day může být nastavena nekorektně na 30.12.1899.
                    //V tabulce Uraz_Form není očekávaný formát, neboť obsahuje celou hodnotu datum i hodnotu zac_smeny
                    //Proto je nutné načíst hodnotu datum a její komponenty d,m,y a hodnotu zac_smeny  rozdělit na složky datum a cas zvlášť
                        DateTime? _DatumUdalosti = Data.GetNullOrData.GetDateTime(DataReader, "datum");
                        // hodina is stored as a decimal in hour.minute form, for example 14.35 for
                        // 14:35. NULL is read as 0, which means midnight.
                        decimal Uraz_Hodina = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("hodina"), 0);
                        // zac_smeny uses the same hour.minute decimal form, for example 6.30 for
                        // 6:30.
                        decimal Uraz_ZacSmeny = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("zac_smeny"), 0);

                    // This hodina value is placed on a fixed base date and carries only the time
                    // of day. The datum field below holds the combined date and time.
                    SUraz.hodina = DecimalToDateTime(Data.GetNullOrData.GetDecimal(DataReader, "hodina", 0), new DateTime(1900, 01, 01));
                    // When the stored date is NULL, datum and zac_smeny are not assigned here and
                    // keep whatever value StrukturaUrazu starts with.
                    if(_DatumUdalosti.HasValue)
                    {
                        // Adds the whole hours and then the two decimal digits as minutes to the
                        // event date. For hodina 14.35: Floor gives 14 hours, and (14.35 − 14) ×
                        // 100 = 35 minutes, so the result is the event day at 14:35.
                        SUraz.datum = _DatumUdalosti.Value.AddHours((double)Math.Floor(Uraz_Hodina)).AddMinutes((double)Math.Floor((Uraz_Hodina - Math.Floor(Uraz_Hodina)) * 100)); 
                        // The shift start is placed on the same day as the event. zac_smeny 6.30
                        // gives 6 hours plus 30 minutes, so 6:30 on the event date.
                        SUraz.zac_smeny = _DatumUdalosti.Value.AddHours((double)Math.Floor(Uraz_ZacSmeny)).AddMinutes((double)Math.Floor((Uraz_ZacSmeny - Math.Floor(Uraz_ZacSmeny)) * 100));
                    }
                  
                    // Number of people involved. A NULL becomes 0.
                    SUraz.poc_osob = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("poc_osob"), 0);
                    SUraz.druh_uraz = Data.GetNullOrData.GetString(DataReader, "druh_uraz", string.Empty).Trim();
                    SUraz.pracoviste_nazev = Data.GetNullOrData.GetString(DataReader, "pracoviste_nazev", string.Empty).Trim();
                    SUraz.pracoviste_ulice = Data.GetNullOrData.GetString(DataReader, "pracoviste_ulice", string.Empty).Trim();
                    SUraz.pracoviste_misto = Data.GetNullOrData.GetString(DataReader, "pracoviste_misto", string.Empty).Trim();
                    SUraz.pracoviste_psc = Data.GetNullOrData.GetString(DataReader, "pracoviste_psc", string.Empty).Trim();
                    SUraz.pracoviste_okec = Data.GetNullOrData.GetString(DataReader, "pracoviste_okec", string.Empty).Trim();
                    //Celkem lze očekávat 11 odlišně naplněných záznamů zdrojů
                    if (NactiZdrojePriciny)
                    {
                        // Both lists are created only when the flag is set. Otherwise zdrojobs and
                        // pricinaobs are left unset, and ZdrojToString or PricinaToString need
                        // them filled.
                        SUraz.zdrojobs = new List<ZdrojeUrazu>();
                        // Checks columns sest_1 through sest_10 in turn. A column counts as marked
                        // only when its trimmed value is exactly lowercase "a".
                        for (int ZdrIndex = 1; ZdrIndex <= 10; ZdrIndex++)
                        {
                            if ("a" == Data.GetNullOrData.GetString(DataReader, "sest_" + ZdrIndex.ToString(), string.Empty).Trim())
                            {
                                SUraz.zdrojobs.Add(new ZdrojeUrazu());
                            }
                        }
                        // Cause columns sedm_1 to sedm_7. Each one marked "a" adds a UrazPricina
                        // carrying its number, so marks on 2 and 5 give two entries with indexes 2
                        // and 5.
                        SUraz.pricinaobs = new List<UrazPricina>();
                        for (int PricIndex = 1; PricIndex <= 7; PricIndex++)
                        {
                            if ("a" == Data.GetNullOrData.GetString(DataReader, "sedm_" + PricIndex.ToString(), string.Empty).Trim())
                            {
                                SUraz.pricinaobs.Add(new UrazPricina(PricIndex, true));
                            }
                        }
                    }
                    // Each long text is stored in info_blob and referenced by an id column in
                    // uraz_form. This block runs five extra queries per record while the main
                    // reader is still open.
                    if (NactiBloby)
                    {
                        // A NULL id is read as 0, and the lookup then runs with id = 0. What
                        // ExecuteScalarBlobString returns when no row matches is decided by that
                        // helper.
                        SUraz.cinn = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("cinn"), 0).ToString());
                        SUraz.dr_pr = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_pr"), 0).ToString());
                        SUraz.dr_zran = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_zran"), 0).ToString());
                        SUraz.popis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("popis"), 0).ToString());
                        SUraz.predpis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("predpis"), 0).ToString());
                    }
                    // The record is added only after all its fields, lists and texts are set, so
                    // callers never see a half-filled entry.
                    UrazyList.Add(SUraz);
                }
            }
            finally
            {
                // Closes and disposes the reader only if it was opened. Without this, a failed row
                // mapping would leave the query's resources held.
                if (DataReader != null)
                {
                    DataReader.Close();
                    DataReader.Dispose();
                }
            }
            // Returns the list in evid_cis order. It is empty when no row matched.
            return UrazyList;
        }

        /// <summary>
        /// Získá obsahy datových polí dat z uraz_form pro zadané parametry
        /// </summary>
        public static List<StrukturaUrazu> UrazyZamestnancuClass(int? aIdent, int? aEvidCis, string aCisloUrazu, decimal? aOsCislo, string aStredisko, DateTime? aDatumOd, DateTime? aDatumDo, bool aNactiZdrojePriciny, bool aNactiBloby)
        {
            // Accumulates fully decorated records. Rows whose personal number is below 1 are
            // skipped and never added.
            List<StrukturaUrazu> UrazyList = new List<StrukturaUrazu>();

            IDataReader DataReader = null;
            // The checked centre value returned by InputChecker.Stredisko replaces the argument
            // and is what the filter uses.
            aStredisko = InputChecker.Stredisko(aStredisko, "Středisko");
            aCisloUrazu = InputChecker.Text(aStredisko, 11, "Číslo úrazu");

            // Joins uraz_form, pracovnici and cis_st_prisl. The fixed WHERE ties each injury to
            // its employee, and that employee's citizenship code to its text in the cesky column.
            // Columns are qualified with a table name where both sides share the name.
            string Prikaz = "SELECT ident, evid_cis, cislo_urazu, uraz_form.os_cislo, stred, misto, pravid_prac, kvalif, datum, hodina, poc_hodin, zac_smeny,"
                + " poc_osob, druh_uraz, datum_smeny, pracoviste_nazev, pracoviste_ulice, pracoviste_misto, pracoviste_psc, pracoviste_ico, pracoviste_okec,"
                + " pracoviste_cz_nace, sest_1, sest_2, sest_3, sest_4, sest_5, sest_6, sest_7, sest_8, sest_9, sest_10, sest_11, sedm_1, sedm_2, sedm_3, sedm_4, sedm_5,"
                + " sedm_6, sedm_7, cinn, dr_pr, dr_zran, popis, predpis, opatreni, vyjadreni,  navyk_latky, navyk_latky_k, cast_tela, datum_vystaveni, trvani_dpn_od,"
                + " trvani_dpn_do, datum_umrti, svedek1, svedek2, svedek3, prac_zaraz, zastupce_z, zastupce_oo, zastupce_org,"
                + " jmeno, prijmeni, rodne_cislo, ulice_trv, misto_trv, psc_trv, datum_nastupu, st_prisl, datum_vystupu, cis_st_prisl.cesky FROM uraz_form, pracovnici, cis_st_prisl"
                + " WHERE uraz_form.os_cislo = pracovnici.os_cislo AND cis_st_prisl.kod_ciselny = pracovnici.st_prisl";
            // The join conditions are always present, so filters here extend an existing WHERE
            // clause instead of creating one.
            if (aIdent != null || aEvidCis != null || aCisloUrazu != null || aOsCislo != null || aStredisko != null || aDatumOd != null || aDatumDo != null)
            {
                // This single " AND" links the fixed join conditions to the first filter. Each
                // filter then ends with its own " AND", trimmed afterwards.
                Prikaz += " AND";
                if (aIdent != null)
                {
                    Prikaz += " ident = " + aIdent.ToString() + " AND";
                }

                if (aEvidCis != null)
                {
                    Prikaz += " evid_cis = " + aEvidCis.ToString() + " AND";
                }

                if (aCisloUrazu != null)
                {
                    Prikaz += " cislo_urazu = " + AlriDor.Data.SqlPrikaz.StringToDbString(aCisloUrazu) + " AND";
                }

                if (aOsCislo != null)
                {
                    // Qualified with uraz_form because pracovnici, which is joined here, also has
                    // an os_cislo column.
                    Prikaz += " uraz_form.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(aOsCislo) + " AND";
                }

                if (aStredisko != null)
                {
                    Prikaz += " stred = " + AlriDor.Data.SqlPrikaz.StringToDbString(aStredisko) + " AND";
                }

                if (aDatumOd != null)
                {
                    Prikaz += " datum >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(aDatumOd) + " AND";
                }

                if (aDatumDo != null)
                {
                    Prikaz += " datum <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(aDatumDo) + " AND";
                }

                // Removes the final four characters " AND". For example, "... AND stred = 'X' AND"
                // becomes "... AND stred = 'X'".
                Prikaz = Prikaz.Substring(0, Prikaz.Length - 4);
            }

            Prikaz += " ORDER BY evid_cis";

            try
            {
                // Opens the reader on the composed SELECT. The blob lookups further down issue
                // separate queries while this reader stays open.
                DataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(Prikaz);
                
                while (DataReader.Read())
                {
                    
                    StrukturaUrazu SUraz = new StrukturaUrazu();
                    // The personal number is read first because it decides whether the row is used
                    // at all. It is also passed to several helper calls below.
                    decimal cislo;

                    cislo = 0;
                    cislo = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("os_cislo"), 0);

                    // Rows whose personal number is NULL (read as 0) or below 1 are skipped
                    // completely and add nothing to the list.
                    if (cislo >= 1)
                    {

                        SUraz.ident = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("ident"), 0);
                        SUraz.evid_cis = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("evid_cis"), 0);
                        SUraz.cislo_urazu = Data.GetNullOrData.GetString(DataReader, "cislo_urazu", string.Empty).Trim();
                        SUraz.os_cislo = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("os_cislo"), 0);
                        SUraz.stred = Data.GetNullOrData.GetString(DataReader, "stred", string.Empty).Trim();
                        SUraz.misto = Data.GetNullOrData.GetString(DataReader, "misto", string.Empty).Trim();
                        string adresa = "";
                        string psc = "";
                        string mesto = "";
                        adresa = Data.GetNullOrData.GetString(DataReader, "ulice_trv", string.Empty).Trim();
                        psc = Data.GetNullOrData.GetString(DataReader, "psc_trv", string.Empty).Trim();
                        mesto = Data.GetNullOrData.GetString(DataReader, "misto_trv", string.Empty).Trim();
                        SUraz.adresa_doruceni = adresa + ", " + psc + " " + mesto;
                        SUraz.pravid_prac = Data.GetNullOrData.GetString(DataReader, "pravid_prac", string.Empty).Trim();
                        SUraz.kvalif = Data.GetNullOrData.GetString(DataReader, "kvalif", string.Empty).Trim();
                        // Starts at DateTime.MinValue, so a NULL event date still gives a usable
                        // value for the time arithmetic and for the employment-length comparison
                        // below.
                        DateTime DatumUdalosti = DateTime.MinValue;
                        var UrazDatum = Data.GetNullOrData.GetDbDateTime(DataReader, "datum");
                        // GetDbDateTime returns an object, and both a null reference and DBNull
                        // are checked before the unboxing cast. A NULL date keeps MinValue.
                        if (UrazDatum != null && UrazDatum != DBNull.Value)
                        {
                            DatumUdalosti = (DateTime)UrazDatum;
                        }
                        // This assignment holds only the bare date. It is replaced below once the
                        // hour of the injury has been added.
                        SUraz.datum = DatumUdalosti;
                        decimal UrazHodina = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("hodina"), 0);
                        SUraz.poc_hodin = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("poc_hodin"), 0);
                        decimal UrazZacSmeny = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("zac_smeny"), 0);
                        // The hodina field gets only the time of day, placed on a fixed base date.
                        // For 9.05, the result is 09:05 on that base date.
                        SUraz.hodina = DecimalToDateTime(Data.GetNullOrData.GetDecimal(DataReader, "hodina", 0), new DateTime(1900, 01, 01));
                        // Combines the event date with the decimal hour. For 9.05: 9 hours, then
                        // (9.05 − 9) × 100 = 5 minutes. When the date was NULL, the result is
                        // MinValue plus that time.
                        SUraz.datum = DatumUdalosti.AddHours((double)Math.Floor(UrazHodina)).AddMinutes((double)Math.Floor((UrazHodina - Math.Floor(UrazHodina)) * 100));
                        // The shift start is placed on the same event date, using the same
                        // hour.minute arithmetic.
                        SUraz.zac_smeny = DatumUdalosti.AddHours((double)Math.Floor(UrazZacSmeny)).AddMinutes((double)Math.Floor((UrazZacSmeny - Math.Floor(UrazZacSmeny)) * 100));
                        SUraz.poc_osob = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("poc_osob"), 0);
                        SUraz.druh_uraz = Data.GetNullOrData.GetString(DataReader, "druh_uraz", string.Empty).Trim();
                        SUraz.pracoviste_nazev = Data.GetNullOrData.GetString(DataReader, "pracoviste_nazev", string.Empty).Trim();
                        SUraz.pracoviste_ulice = Data.GetNullOrData.GetString(DataReader, "pracoviste_ulice", string.Empty).Trim();
                        SUraz.pracoviste_misto = Data.GetNullOrData.GetString(DataReader, "pracoviste_misto", string.Empty).Trim();
                        SUraz.pracoviste_psc = Data.GetNullOrData.GetString(DataReader, "pracoviste_psc", string.Empty).Trim();
                        SUraz.pracoviste_ico = Data.GetNullOrData.GetString(DataReader, "pracoviste_ico", string.Empty).Trim();
                        SUraz.pracoviste_okec = Data.GetNullOrData.GetString(DataReader, "pracoviste_okec", string.Empty).Trim();
                        // Keeps the raw body-part text. Its first two characters are split into
                        // single digits further down.
                        string zran = Data.GetNullOrData.GetString(DataReader, "cast_tela", string.Empty).Trim();
                        SUraz.cast_tela = zran;
                        // Stays empty unless the blob texts are loaded. An empty value makes the
                        // injury-type digit split further down fall back to "000".
                        string drzran = "";
                        // Loads seven info_blob texts per record, two more than UrazyZamestnancu:
                        // opatreni and vyjadreni. Each text is fetched by its own query using the
                        // id stored in the row.
                        if (aNactiBloby)
                        {

                            SUraz.cinn = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("cinn"), 0).ToString());
                            SUraz.dr_pr = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_pr"), 0).ToString());
                            // The injury-type text is also kept in the local drzran, because its
                            // first three characters become the digit fields dr_zran_d1 to
                            // dr_zran_d3.
                            drzran = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_zran"), 0).ToString());
                            SUraz.dr_zran = drzran;
                            SUraz.popis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("popis"), 0).ToString());
                            SUraz.predpis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("predpis"), 0).ToString());
                            SUraz.opatreni = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("opatreni"), 0).ToString());
                            SUraz.vyjadreni = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("vyjadreni"), 0).ToString());
                        }
                        SUraz.navyk_latky = Data.GetNullOrData.GetString(DataReader, "navyk_latky", string.Empty).Trim();
                        SUraz.navyk_latky_k = Data.GetNullOrData.GetString(DataReader, "navyk_latky_k", string.Empty).Trim();
                        SUraz.pracoviste_cz_nace = Data.GetNullOrData.GetString(DataReader, "pracoviste_cz_nace", string.Empty).Trim();
                        // Builds a comma-separated list of the source numbers marked "a", so the
                        // page can show them in one field.
                        string sest = "";
                        // The first test assigns with = while the rest append with +=. Because
                        // sest starts empty, both give the same result.
                        if (Data.GetNullOrData.GetString(DataReader, "sest_1", string.Empty).Trim() == "a")
                        {
                            sest = "1,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_2", string.Empty).Trim() == "a")
                        {
                            sest += "2,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_3", string.Empty).Trim() == "a")
                        {
                            sest += "3,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_4", string.Empty).Trim() == "a")
                        {
                            sest += "4,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_5", string.Empty).Trim() == "a")
                        {
                            sest += "5,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_6", string.Empty).Trim() == "a")
                        {
                            sest += "6,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_7", string.Empty).Trim() == "a")
                        {
                            sest += "7,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_8", string.Empty).Trim() == "a")
                        {
                            sest += "8,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_9", string.Empty).Trim() == "a")
                        {
                            sest += "9,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_10", string.Empty).Trim() == "a")
                        {
                            sest += "10,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sest_11", string.Empty).Trim() == "a")
                        {
                            sest += "11,";
                        }
                        // Drops the trailing comma. Marks on 2 and 5 build "2,5," which becomes
                        // "2,5". With no marks, sest stays empty and the test fails.
                        if (sest.Length > 1)
                        {
                            sest = sest.Substring(0, sest.Length - 1);
                        }
                        SUraz.sest = sest;
                        // The raw per-column flags are stored too, so pages can bind a checkbox to
                        // each of the eleven sources.
                        SUraz.sest_1 = Data.GetNullOrData.GetString(DataReader, "sest_1", string.Empty).Trim();
                        SUraz.sest_2 = Data.GetNullOrData.GetString(DataReader, "sest_2", string.Empty).Trim();
                        SUraz.sest_3 = Data.GetNullOrData.GetString(DataReader, "sest_3", string.Empty).Trim();
                        SUraz.sest_4 = Data.GetNullOrData.GetString(DataReader, "sest_4", string.Empty).Trim();
                        SUraz.sest_5 = Data.GetNullOrData.GetString(DataReader, "sest_5", string.Empty).Trim();
                        SUraz.sest_6 = Data.GetNullOrData.GetString(DataReader, "sest_6", string.Empty).Trim();
                        SUraz.sest_7 = Data.GetNullOrData.GetString(DataReader, "sest_7", string.Empty).Trim();
                        SUraz.sest_8 = Data.GetNullOrData.GetString(DataReader, "sest_8", string.Empty).Trim();
                        SUraz.sest_9 = Data.GetNullOrData.GetString(DataReader, "sest_9", string.Empty).Trim();
                        SUraz.sest_10 = Data.GetNullOrData.GetString(DataReader, "sest_10", string.Empty).Trim();
                        SUraz.sest_11 = Data.GetNullOrData.GetString(DataReader, "sest_11", string.Empty).Trim();
                        // Same comma-list technique for the seven cause columns. For example,
                        // marks on 1 and 7 give "1,7".
                        string sedm = "";
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_1", string.Empty).Trim() == "a")
                        {
                            sedm = "1,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_2", string.Empty).Trim() == "a")
                        {
                            sedm += "2,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_3", string.Empty).Trim() == "a")
                        {
                            sedm += "3,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_4", string.Empty).Trim() == "a")
                        {
                            sedm += "4,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_5", string.Empty).Trim() == "a")
                        {
                            sedm += "5,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_6", string.Empty).Trim() == "a")
                        {
                            sedm += "6,";
                        }
                        if (Data.GetNullOrData.GetString(DataReader, "sedm_7", string.Empty).Trim() == "a")
                        {
                            sedm += "7,";
                        }
                        // Removes the trailing comma when at least one cause was marked. With no
                        // marks, the list stays empty.
                        if (sedm.Length > 1)
                        {
                            sedm = sedm.Substring(0, sedm.Length - 1);
                        }
                        SUraz.sedm = sedm;
                        SUraz.sedm_1 = Data.GetNullOrData.GetString(DataReader, "sedm_1", string.Empty).Trim();
                        SUraz.sedm_2 = Data.GetNullOrData.GetString(DataReader, "sedm_2", string.Empty).Trim();
                        SUraz.sedm_3 = Data.GetNullOrData.GetString(DataReader, "sedm_3", string.Empty).Trim();
                        SUraz.sedm_4 = Data.GetNullOrData.GetString(DataReader, "sedm_4", string.Empty).Trim();
                        SUraz.sedm_5 = Data.GetNullOrData.GetString(DataReader, "sedm_5", string.Empty).Trim();
                        SUraz.sedm_6 = Data.GetNullOrData.GetString(DataReader, "sedm_6", string.Empty).Trim();
                        SUraz.sedm_7 = Data.GetNullOrData.GetString(DataReader, "sedm_7", string.Empty).Trim();
                        // MinValue defaults keep the day arithmetic defined when the sick-leave
                        // dates are NULL. The nullable values read below are what get stored.
                        DateTime UrazPrvOd = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_od", DateTime.MinValue);
                        DateTime UrazPrvDo = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_do", DateTime.MinValue);
                        // Stored as nullable values, so a missing start or end date stays empty on
                        // the record and is not shown as MinValue.
                        SUraz.trvani_dpn_od = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_od");
                        SUraz.trvani_dpn_do = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_do");
                        // Sick-leave length in whole calendar days. From the 3rd to the 17th of
                        // the same month gives 14. When the end is not after the start, including
                        // the case where both are missing, the result is 0.
                        if (UrazPrvDo > UrazPrvOd)
                        {
                            SUraz.trvani_dpn_kd = (UrazPrvDo - UrazPrvOd).Days;
                        }
                        else
                        {
                            SUraz.trvani_dpn_kd = 0;
                        }
                        SUraz.datum_umrti = Data.GetNullOrData.GetDateTime(DataReader, "datum_umrti");
                        // Unlike datum_umrti above, a missing issue date becomes DateTime.MinValue
                        // and not an empty value.
                        SUraz.datum_vystaveni = Data.GetNullOrData.GetDateTime(DataReader, "datum_vystaveni", DateTime.MinValue);
                        // First name and surname joined by one space. When both are empty, the
                        // result is a single space.
                        SUraz.postizeny = Data.GetNullOrData.GetString(DataReader, "jmeno", string.Empty).Trim() + " " + Data.GetNullOrData.GetString(DataReader, "prijmeni", string.Empty).Trim();
                        // The birth date is looked up from the personal number through
                        // Funkce.Pracovnik, not from this row, and formatted as day.month.year
                        // with two-digit day and month.
                        SUraz.datum_narozeni = Funkce.Pracovnik.DatumNarozeni(cislo).Date.ToString("dd.MM.yyyy");
                        SUraz.svedek1 = Data.GetNullOrData.GetString(DataReader, "svedek1", string.Empty).Trim();
                        SUraz.svedek2 = Data.GetNullOrData.GetString(DataReader, "svedek2", string.Empty).Trim();
                        SUraz.svedek3 = Data.GetNullOrData.GetString(DataReader, "svedek3", string.Empty).Trim();
                        SUraz.zastupce_z = Data.GetNullOrData.GetString(DataReader, "zastupce_z", string.Empty).Trim();
                        SUraz.zastupce_oo = Data.GetNullOrData.GetString(DataReader, "zastupce_oo", string.Empty).Trim();
                        SUraz.zastupce_org = Data.GetNullOrData.GetString(DataReader, "zastupce_org", string.Empty).Trim();
                        SUraz.prac_zaraz = Data.GetNullOrData.GetString(DataReader, "prac_zaraz", string.Empty).Trim();
                        var rc = Data.GetNullOrData.GetString(DataReader, "rodne_cislo", string.Empty).Trim();
                        // F_RodneCislo.Zena decides from the birth number. It gives "z" when it
                        // returns true; every other case, including an empty birth number, gives
                        // "m".
                        if (Funkce.F_RodneCislo.Zena(Data.GetNullOrData.GetString(DataReader, "rodne_cislo", string.Empty).Trim()))
                        {
                            SUraz.pohlavi = "z";
                        }
                        else
                        {
                            SUraz.pohlavi = "m";
                        }
                        
                        // Combines the citizenship code with its text from cis_st_prisl as "code -
                        // text", for example "X - Y".
                        SUraz.st_prisl = Data.GetNullOrData.GetString(DataReader, "st_prisl", string.Empty).Trim() + " - " + Data.GetNullOrData.GetString(DataReader, "cesky", string.Empty).Trim();
                        // The prijmeni field receives the full string built by
                        // Pracovnik.TitulJmenoPrijmeni for this personal number, not the surname
                        // column alone.
                        SUraz.prijmeni = AlriDor.Funkce.Pracovnik.TitulJmenoPrijmeni(cislo);
                        //Výpočet roků odpracovaných u firmy od začátku pracovního poměru  ---------------------------------------------------
                        DateTime ZacPomer = Data.GetNullOrData.GetDateTime(DataReader, "datum_nastupu", DateTime.MinValue);
                        // A missing end-of-employment date reads as MinValue, which the next test
                        // treats as still employed.
                        DateTime KonPomer = Data.GetNullOrData.GetDateTime(DataReader, "datum_vystupu", DateTime.MinValue);
                        int Roky = 0;
                        int Mesice = 0;
                        // The end point is capped at the event date. Employment length is measured
                        // up to the injury, whether the person later left or is still employed.
                        if ((KonPomer == DateTime.MinValue) || (KonPomer > DatumUdalosti))
                        {
                            KonPomer = DatumUdalosti;
                        }
                        // Length is computed only when employment started before the injury.
                        // Otherwise both years and months stay 0.
                        if ((ZacPomer < DatumUdalosti) && (ZacPomer < KonPomer))
                        {
                            // Approximates with 365-day years and 30-day months. For 800 days: 800
                            // / 365 = 2 years with remainder 70, and 70 / 30 = 2 months.
                            Roky = Math.DivRem((KonPomer - ZacPomer).Days, 365, out Mesice);
                            Mesice = Mesice / 30;
                        }
                        SUraz.zam_roky = Roky;
                        SUraz.zam_mesice = Mesice;

                        int cs = 0;
                        var x = "";

                        // Takes the first three characters of the injury-type text, such as "012"
                        // from "012-Otevřené rány", the form DruhZraneni lists. Texts shorter than
                        // three characters fall back to "000".
                        if (drzran != null && drzran.Length > 2)
                        {
                            x = drzran.Substring(0, 3);
                        }
                        else
                        {
                            x = "000";
                        }
                        // The digits are split only when the three characters parse as an integer.
                        // A prefix such as "ab1" leaves dr_zran_d1 to dr_zran_d3 unset.
                        // Int32.TryParse also accepts a leading sign or whitespace, so "-12"
                        // passes.
                        if (Int32.TryParse(x, out cs))
                        {
                            // Each index 0 to 2 is routed to its own field, so "012" gives d1 "0",
                            // d2 "1" and d3 "2" for boxes printed one digit each.
                            for (int i = 0; i < 3; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                        {
                                            SUraz.dr_zran_d1 = "&nbsp";
                                        }
                                        else
                                        {
                                            SUraz.dr_zran_d1 = x.Substring(i, 1);
                                        }
                                        break;
                                    case 1:
                                        if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                        {
                                            SUraz.dr_zran_d2 = "&nbsp";
                                        }
                                        else
                                        {
                                            SUraz.dr_zran_d2 = x.Substring(i, 1);
                                        }
                                        break;
                                    case 2:
                                        if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                        {
                                            SUraz.dr_zran_d3 = "&nbsp";
                                        }
                                        else
                                        {
                                            SUraz.dr_zran_d3 = x.Substring(i, 1);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        int czt = 0;
                        var t = "";

                        // The body-part code is the first two characters. "13-Oko" gives "13", and
                        // a value shorter than two characters, including an empty one, becomes
                        // "00".
                        t = zran;
                        if(zran != null)
                        {
                            if(zran.Length > 1)
                            {
                                t = zran.Substring(0, 2);
                            }
                            else { t = "00"; }
                        }
                        // Splits the two-digit code only when it parses as an integer. "13" gives
                        // cast_tela_d1 "1" and cast_tela_d2 "3", and a non-numeric prefix leaves
                        // both unset.
                        if (Int32.TryParse(t, out czt))
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        if (t.Substring(i, 1) == "" || t.Substring(i, 1) == null)
                                        {
                                            SUraz.cast_tela_d1 = "&nbsp";
                                        }
                                        else
                                        {
                                            SUraz.cast_tela_d1 = t.Substring(i, 1);
                                        }
                                        break;
                                    case 1:
                                        if (t.Substring(i, 1) == "" || t.Substring(i, 1) == null)
                                        {
                                            SUraz.cast_tela_d2 = "&nbsp";
                                        }
                                        else
                                        {
                                            SUraz.cast_tela_d2 = t.Substring(i, 1);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        short stav_pp;
                        string datum_pp;
                        string datum_upp;

                        datum_pp = "";
                        datum_upp = "";
                        // Prac_pom.Platny_Pomer is asked about this employee's employment on the
                        // event date. Of its three outputs, only datum_pp is used below.
                        AlriDor.Funkce.Prac_pom.Platny_Pomer(cislo, DatumUdalosti, out stav_pp, out datum_pp, out datum_upp);
                        // A trimmed datum_pp of exactly "1" gives druh_vztahu "p". Any other
                        // value, including empty, gives "d".
                        if (datum_pp.Trim() == "1")
                        {
                            SUraz.druh_vztahu = "p";
                        }
                        else
                        {
                            SUraz.druh_vztahu = "d";
                        }
                        // A constant HTML non-breaking-space marker, stored so page templates can
                        // bind it like any other field.
                        SUraz.nbsp = "&nbsp";

                        //Celkem lze očekávat 11 odlišně naplněných záznamů zdrojů
                        if (aNactiZdrojePriciny)
                        {
                            // Same source and cause list building as in UrazyZamestnancu. Each
                            // column marked "a" adds one entry, and causes carry their number from
                            // 1 to 7.
                            SUraz.zdrojobs = new List<ZdrojeUrazu>();
                            for (int ZdrIndex = 1; ZdrIndex <= 10; ZdrIndex++)
                            {
                                if ("a" == Data.GetNullOrData.GetString(DataReader, "sest_" + ZdrIndex.ToString(), string.Empty).Trim())
                                {
                                    SUraz.zdrojobs.Add(new ZdrojeUrazu());
                                }
                            }
                            SUraz.pricinaobs = new List<UrazPricina>();
                            for (int PricIndex = 1; PricIndex <= 7; PricIndex++)
                            {
                                if ("a" == Data.GetNullOrData.GetString(DataReader, "sedm_" + PricIndex.ToString(), string.Empty).Trim())
                                {
                                    SUraz.pricinaobs.Add(new UrazPricina(PricIndex, true));
                                }
                            }
                        }
                        if (aNactiBloby)
                        {
                            SUraz.cinn = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("cinn"), 0).ToString());
                            SUraz.dr_pr = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_pr"), 0).ToString());
                            drzran = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_zran"), 0).ToString());
                            SUraz.dr_zran = drzran;
                            SUraz.popis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("popis"), 0).ToString());
                            SUraz.predpis = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("predpis"), 0).ToString());
                            SUraz.opatreni = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("opatreni"), 0).ToString());
                            SUraz.vyjadreni = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("vyjadreni"), 0).ToString());
                        }
                        // Added only for rows that passed the personal-number test. Skipped rows
                        // leave no trace in the list.
                        UrazyList.Add(SUraz);
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message + ex.InnerException?.Message;
            }
            finally
            {
                // Closes and disposes the reader whenever it was opened, including when row
                // mapping was interrupted.
                if (DataReader != null)
                {
                    DataReader.Close();
                    DataReader.Dispose();
                }
            }

            // The list is in evid_cis order and contains only rows whose personal number is at
            // least 1.
            return UrazyList;
        }

        public static DataTable UrazyZamestnancuClass(int? aIdent, int? aEvidCis, string aCisloUrazu, decimal? aOsCislo, string aStredisko, DateTime? aDatumOd, DateTime? aDatumDo, bool aNactiZdrojePriciny, bool aNactiBloby, string aPoznamka)
        {
            // Starts as a table with no columns. It is replaced by the result of each
            // UrazZamestnance call made in the loop below.
            DataTable UrazyTable = new DataTable();
            List<StrukturaUrazu> UrazyList = new List<StrukturaUrazu>();
            IDataReader DataReader = null;
            aStredisko = InputChecker.Stredisko(aStredisko, "Středisko");
            aCisloUrazu = InputChecker.Text(aStredisko, 11, "Číslo úrazu");
            // Reads only uraz_form, with no join, so the os_cislo filter below can stay
            // unqualified.
            string Prikaz = "SELECT ident, evid_cis, cislo_urazu, os_cislo, stred, misto, pravid_prac, kvalif, datum, hodina, zac_smeny,"
               + " poc_osob, druh_uraz, pracoviste_nazev, pracoviste_ulice, pracoviste_misto, pracoviste_psc, pracoviste_okec, sest_1,"
               + " sest_2, sest_3, sest_4, sest_5, sest_6, sest_7, sest_8, sest_9, sest_10, sedm_1, sedm_2, sedm_3, sedm_4, sedm_5,"
               + " sedm_6, sedm_7, cinn, dr_pr, dr_zran, popis, predpis FROM uraz_form";

            // Here the WHERE is added bare, only when a filter is set. Each filter ends with "
            // AND", and the suffix is trimmed as in the other readers.
            if (aIdent != null || aEvidCis != null || aCisloUrazu != null || aOsCislo != null || aStredisko != null || aDatumOd != null || aDatumDo != null)
            {
                Prikaz += " WHERE";
                if (aIdent != null)
                {
                    Prikaz += " ident = " + aIdent.ToString() + " AND";
                }

                if (aEvidCis != null)
                {
                    Prikaz += " evid_cis = " + aEvidCis.ToString() + " AND";
                }

                if (aCisloUrazu != null)
                {
                    Prikaz += " cislo_urazu = " + AlriDor.Data.SqlPrikaz.StringToDbString(aCisloUrazu) + " AND";
                }

                if (aOsCislo != null)
                {
                    Prikaz += " os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(aOsCislo) + " AND";
                }

                if (aStredisko != null)
                {
                    Prikaz += " stred = " + AlriDor.Data.SqlPrikaz.StringToDbString(aStredisko) + " AND";
                }

                if (aDatumOd != null)
                {
                    Prikaz += " datum >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(aDatumOd) + " AND";
                }

                if (aDatumDo != null)
                {
                    Prikaz += " datum <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(aDatumDo) + " AND";
                }

                // Cuts the final " AND" of four characters, so "WHERE ident = 3 AND" becomes
                // "WHERE ident = 3".
                Prikaz = Prikaz.Substring(0, Prikaz.Length - 4);
            }

            Prikaz += " ORDER BY evid_cis";

            try
            {
                // The keys of each matching record are read from this reader and passed on to
                // UrazZamestnance.
                DataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(Prikaz);

                while (DataReader.Read())
                {
                    int ident;
                    int evid_cis;
                    string cislo_urazu;
                    decimal os_cislo;
                    string stred;

                    // The key values of the current row are read with NULL defaults of 0 or empty,
                    // then trimmed where they are strings.
                    ident = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("ident"), 0);
                    evid_cis = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("evid_cis"), 0);
                    cislo_urazu = Data.GetNullOrData.GetString(DataReader, "cislo_urazu", string.Empty).Trim();
                    os_cislo = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("os_cislo"), 0);
                    stred = Data.GetNullOrData.GetString(DataReader, "stred", string.Empty).Trim();
                    // Calls UrazZamestnance with this row's keys and the caller's date range. The
                    // returned table is assigned to UrazyTable, replacing the previous value.
                    UrazyTable = UrazZamestnance(ident, evid_cis, cislo_urazu, os_cislo, stred, aDatumOd, aDatumDo, aNactiZdrojePriciny, aNactiBloby);
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message + ex.InnerException?.Message;
            }
            finally
            {
                // Closes and disposes the outer reader only if ExecuteReader returned one.
                if (DataReader != null)
                {
                    DataReader.Close();
                    DataReader.Dispose();
                }
            }

            // Returns the table from the most recent UrazZamestnance call. If no row matched, it
            // is the initial table with no columns.
            return UrazyTable;
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        static public DataTable UrazyZamestnancu()
        {
            DataTable UrazyTable = new DataTable();
            // Uses the list reader with no filters and both flags on, then converts the list
            // through the ToDataTable extension, so every record with a personal number of at
            // least 1 is included.
            return UrazyZamestnancuClass(null, null, null, null, null, null, null, true, true).ToDataTable();
        }

        /// <summary>
        /// Převede seznam dat tabulky uraz_form do DataTable pro datové zdory v HTML stránkách.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UrazyZamestnance()
        {
            // Filters by AlriDor.Globals.OsCislo, so a page bound to this method shows the
            // injuries of the employee held in that global, with full texts loaded.
            return AlriDor.LekarskaEvidence.Uraz.UrazZamestnance(null, null, null, AlriDor.Globals.OsCislo, null, null, null, true, true);
        }

        /// <summary>
        /// Převede seznam dat tabulky uraz_form do DataTable pro datové zdory v HTML stránkách.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UrazZamestnance(int? Ident)
        {
            // Ident filter combined with the global personal number. An ident belonging to another
            // employee therefore returns an empty table.
            return UrazZamestnance(Ident, null, null, AlriDor.Globals.OsCislo, null, null, null, true, true);
        }

        /// <summary>
        /// Převede seznam dat tabulky uraz_form do DataTable pro datové zdory v HTML stránkách.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UrazZamestnance(int? aIdent, decimal aOsCislo)
        {
            // Same as the ident overload but with the personal number passed in, for pages that
            // show someone other than the employee held in Globals.OsCislo.
            return UrazZamestnance(aIdent, null, null, aOsCislo, null, null, null, true, true);
        }

        /// <summary>
        /// Převede seznam dat tabulky uraz_form do DataTable pro datové zdroje v HTML stránkách použitím aktuální známé cesty odkaz ze složky hlavní Uraz/Default.aspx.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UrazZamestnance(int? Ident, int? Evid_Cis, string Cislo_Urazu, decimal? aOsCislo, string Stredisko, DateTime? DatumOd, DateTime? DatumDo, bool NactiZdrojePriciny, bool NactiBloby)
        {
            // The schema is built before any query, so even the early return for a missing
            // personal number hands back a table with all columns defined.
            DataTable UrazyTable = new DataTable();
            UrazyTable.Columns.Add(new DataColumn("ident", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("evid_cis", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("cislo_urazu", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("os_cislo", typeof(decimal)));
            UrazyTable.Columns.Add(new DataColumn("jmeno", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("prijmeni", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pohlavi", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("datum_narozeni", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("ulice", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("cislo", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("psc", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("obec", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("adresa_doruceni", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("stred", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("misto", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pravid_prac", typeof(string)));
            // A boolean copy of pravid_prac for checkbox binding. It is true only when the stored
            // flag is "a".
            UrazyTable.Columns.Add(new DataColumn("pravid_prac_bool", typeof(bool)));
            UrazyTable.Columns.Add(new DataColumn("kvalif", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("zam_roky", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("zam_mesice", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("datum", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("hodina", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("poc_hodin", typeof(decimal)));
            UrazyTable.Columns.Add(new DataColumn("zac_smeny", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("poc_osob", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("druh_uraz", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("datum_smeny", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("cast_tela", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("navyk_latky", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("navyk_latky_k", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_nazev", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_ulice", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_misto", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_psc", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_ico", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_okec", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("pracoviste_cz_nace", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_1", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_2", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_3", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_4", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_5", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_6", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_7", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_8", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_9", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_10", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sest_11", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_1", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_2", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_3", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_4", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_5", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_6", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("sedm_7", typeof(string)));
            // Each info_blob text has a matching _id column, so the page can show the text and
            // also send the id back to the insert or update methods.
            UrazyTable.Columns.Add(new DataColumn("cinn_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("cinn", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("dr_pr_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("dr_pr", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("dr_zran_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("dr_zran", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("popis_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("popis", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("predpis_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("predpis", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("opatreni_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("opatreni", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("vyjadreni_id", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("vyjadreni", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("trvani_dpn_od", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("trvani_dpn_do", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("trvani_dpn_kd", typeof(int)));
            UrazyTable.Columns.Add(new DataColumn("datum_umrti", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("datum_vystaveni", typeof(DateTime)));
            UrazyTable.Columns.Add(new DataColumn("postizeny", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("svedek1", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("svedek2", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("svedek3", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("zastupce_z", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("zastupce_oo", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("zastupce_org", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("prac_zaraz", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("st_prisl", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("dr_zran_d1", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("dr_zran_d2", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("dr_zran_d3", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("cast_tela_d1", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("cast_tela_d2", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("druh_vztahu", typeof(string)));
            UrazyTable.Columns.Add(new DataColumn("nbsp", typeof(string)));

            // The personal number is mandatory here. A null or 0 value leaves vazba at 0 and
            // triggers the early return.
            decimal vazba = 0;
            if (aOsCislo != null)
            { vazba = (vazba = (Decimal)aOsCislo); }
            // Returns the empty but fully defined table without touching the database when no
            // personal number was supplied.
            if (vazba == 0)
                return UrazyTable;

            
            List<StrukturaUrazu> UrazyList = new List<StrukturaUrazu>();
            IDataReader DataReader = null;
            Stredisko = InputChecker.Stredisko(Stredisko, "Středisko");
            Cislo_Urazu = InputChecker.Text(Stredisko, 11, "Číslo úrazu");
            // The WHERE always starts with the personal-number condition and the joins to
            // pracovnici and cis_st_prisl, so the remaining filters can be appended with a leading
            // " AND" and nothing needs trimming.
            string Prikaz = "SELECT ident, evid_cis, cislo_urazu, uraz_form.os_cislo, stred, misto, pravid_prac, kvalif, datum, hodina, poc_hodin, zac_smeny,"
                + " poc_osob, druh_uraz, datum_smeny, pracoviste_nazev, pracoviste_ulice, pracoviste_misto, pracoviste_psc, pracoviste_ico, pracoviste_okec,"
                + " pracoviste_cz_nace, sest_1, sest_2, sest_3, sest_4, sest_5, sest_6, sest_7, sest_8, sest_9, sest_10, sest_11, sedm_1, sedm_2, sedm_3, sedm_4, sedm_5,"
                + " sedm_6, sedm_7, cinn, dr_pr, dr_zran, popis, predpis, opatreni, vyjadreni,  navyk_latky, navyk_latky_k, cast_tela, datum_vystaveni, trvani_dpn_od,"
                + " trvani_dpn_do, datum_umrti, svedek1, svedek2, svedek3, prac_zaraz, zastupce_z, zastupce_oo, zastupce_org,"
                + " jmeno, prijmeni, rodne_cislo, ulice_trv, misto_trv, psc_trv, datum_nastupu, st_prisl, datum_vystupu, cis_st_prisl.cesky FROM uraz_form, pracovnici, cis_st_prisl"
                + " WHERE uraz_form.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(vazba) + " AND uraz_form.os_cislo = pracovnici.os_cislo AND cis_st_prisl.kod_ciselny = pracovnici.st_prisl";
            // Extra filters are added one by one with a leading " AND". The personal number is
            // already in the fixed WHERE and is not repeated here.
            if (Ident != null || Evid_Cis != null || Cislo_Urazu != null || Stredisko != null || DatumOd != null || DatumDo != null)
            {
                if (Ident != null)
                {
                    Prikaz += " AND ident = " + Ident.ToString();
                }
                if (Evid_Cis != null)
                {
                    Prikaz += " AND evid_cis = " + Evid_Cis.ToString();
                }
                if (Cislo_Urazu != null)
                {
                    Prikaz += " AND cislo_urazu = " + AlriDor.Data.SqlPrikaz.StringToDbString(Cislo_Urazu);
                }
                if (Stredisko != null)
                {
                    Prikaz += " AND stred = " + AlriDor.Data.SqlPrikaz.StringToDbString(Stredisko);
                }

                if (DatumOd != null)
                {
                    Prikaz += " AND datum >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(DatumOd);
                }

                if (DatumDo != null)
                {
                    Prikaz += " AND datum <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(DatumDo);
                }
            }
            // Ascending evid_cis order, as in the other readers.
            Prikaz += " ORDER BY evid_cis";

            try
            {
                DataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(Prikaz);
                while (DataReader.Read())
                {
                    // NewRow gives a row with all the columns defined above. Columns not assigned
                    // in this loop stay DBNull.
                    System.Data.DataRow UrazRow = UrazyTable.NewRow();

                    UrazRow["ident"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("ident"), 0);
                    UrazRow["evid_cis"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("evid_cis"), 0);
                    UrazRow["cislo_urazu"] = Data.GetNullOrData.GetString(DataReader, "cislo_urazu", string.Empty).Trim();
                    UrazRow["os_cislo"] = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("os_cislo"), 0);

                    string adresa = "";
                    string psc = "";
                    string mesto = "";
                    adresa = Data.GetNullOrData.GetString(DataReader, "ulice_trv", string.Empty).Trim();
                    psc = Data.GetNullOrData.GetString(DataReader, "psc_trv", string.Empty).Trim();
                    mesto = Data.GetNullOrData.GetString(DataReader, "misto_trv", string.Empty).Trim();
                    // The delivery address is "street, postcode town", built the same way as in
                    // the list readers. With empty parts it becomes ", " plus a space.
                    UrazRow["adresa_doruceni"] = adresa + ", " + psc + " " + mesto;

                    UrazRow["stred"] = Data.GetNullOrData.GetString(DataReader, "stred", string.Empty).Trim();
                    UrazRow["misto"] = Data.GetNullOrData.GetString(DataReader, "misto", string.Empty).Trim();
                    // The trimmed flag is read once into foo and is used to derive the boolean
                    // column just below.
                    var foo = Data.GetNullOrData.GetString(DataReader, "pravid_prac", string.Empty).Trim();
                    UrazRow["pravid_prac"] = Data.GetNullOrData.GetString(DataReader, "pravid_prac", string.Empty).Trim();
                    if (foo != null)
                    {
                        // Only lowercase "a" gives true. Any other value, including empty, gives
                        // false.
                        if (foo == "a") UrazRow["pravid_prac_bool"] = true;
                        else UrazRow["pravid_prac_bool"] = false;
                    }
                    UrazRow["kvalif"] = Data.GetNullOrData.GetString(DataReader, "kvalif", string.Empty).Trim();
                    // A NULL event date stays DateTime.MinValue. This value is used both for the
                    // datum column and for the employment-length and employment-check calculations
                    // below.
                    DateTime DatumUdalosti = DateTime.MinValue;
                    var UrazDatum = Data.GetNullOrData.GetDbDateTime(DataReader, "datum");
                    if (UrazDatum != null && UrazDatum != DBNull.Value)
                    {
                        DatumUdalosti = (DateTime)UrazDatum;
                    }
                    UrazRow["datum"] = DatumUdalosti;
                    // Unlike the list readers, hodina here is placed on a fixed base date and not
                    // on the event date, so the column carries only the time of day.
                    UrazRow["hodina"] = DecimalToDateTime(Data.GetNullOrData.GetDecimal(DataReader, "hodina", 0), new DateTime(1900, 01, 01));
                    UrazRow["poc_hodin"] = Data.GetNullOrData.GetDecimal(DataReader, DataReader.GetOrdinal("poc_hodin"), 0);
                    var UrazDatumSmeny = Data.GetNullOrData.GetDbDateTime(DataReader, "datum_smeny");
                    if (UrazDatumSmeny != null && UrazDatumSmeny != DBNull.Value)
                    {
                        DateTime test = Convert.ToDateTime(UrazDatumSmeny);
                    }
                    // datum_smeny keeps DBNull when the column is NULL, because GetDbDateTime
                    // returns the raw database value.
                    UrazRow["datum_smeny"] = Data.GetNullOrData.GetDbDateTime(DataReader, "datum_smeny");
                    DecimalToDateTime(Data.GetNullOrData.GetDecimal(DataReader, "zac_smeny", 0), new DateTime(1900, 01, 01));
                    // The shift start also goes onto the fixed base date. For 6.30, the column
                    // holds 06:30 on that date.
                    UrazRow["zac_smeny"] = DecimalToDateTime(Data.GetNullOrData.GetDecimal(DataReader, "zac_smeny", 0), new DateTime(1900, 01, 01));
                    UrazRow["poc_osob"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("poc_osob"), 0);
                    UrazRow["druh_uraz"] = Data.GetNullOrData.GetString(DataReader, "druh_uraz", string.Empty).Trim();
                    string zran = Data.GetNullOrData.GetString(DataReader, "cast_tela", string.Empty).Trim();
                    UrazRow["cast_tela"] = zran;
                    UrazRow["navyk_latky"] = Data.GetNullOrData.GetString(DataReader, "navyk_latky", string.Empty).Trim();
                    UrazRow["navyk_latky_k"] = Data.GetNullOrData.GetString(DataReader, "navyk_latky_k", string.Empty).Trim();
                    UrazRow["pracoviste_nazev"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_nazev", string.Empty).Trim();
                    UrazRow["pracoviste_ulice"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_ulice", string.Empty).Trim();
                    UrazRow["pracoviste_misto"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_misto", string.Empty).Trim();
                    UrazRow["pracoviste_psc"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_psc", string.Empty).Trim();
                    UrazRow["pracoviste_ico"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_ico", string.Empty).Trim();
                    UrazRow["pracoviste_okec"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_okec", string.Empty).Trim();
                    UrazRow["pracoviste_cz_nace"] = Data.GetNullOrData.GetString(DataReader, "pracoviste_cz_nace", string.Empty).Trim();
                    string sest = "";
                    if (Data.GetNullOrData.GetString(DataReader, "sest_1", string.Empty).Trim() == "a")
                    {
                        sest = "1,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_2", string.Empty).Trim() == "a")
                    {
                        sest += "2,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_3", string.Empty).Trim() == "a")
                    {
                        sest += "3,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_4", string.Empty).Trim() == "a")
                    {
                        sest += "4,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_5", string.Empty).Trim() == "a")
                    {
                        sest += "5,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_6", string.Empty).Trim() == "a")
                    {
                        sest += "6,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_7", string.Empty).Trim() == "a")
                    {
                        sest += "7,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_8", string.Empty).Trim() == "a")
                    {
                        sest += "8,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_9", string.Empty).Trim() == "a")
                    {
                        sest += "9,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_10", string.Empty).Trim() == "a")
                    {
                        sest += "11,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sest_11", string.Empty).Trim() == "a")
                    {
                        sest += "10,";
                    }
                    if (sest.Length > 1)
                    {
                        sest = sest.Substring(0, sest.Length - 1);
                    }
                    UrazRow["sest"] = sest;
                    UrazRow["sest_1"] = Data.GetNullOrData.GetString(DataReader, "sest_1", string.Empty).Trim();
                    UrazRow["sest_2"] = Data.GetNullOrData.GetString(DataReader, "sest_2", string.Empty).Trim();
                    UrazRow["sest_3"] = Data.GetNullOrData.GetString(DataReader, "sest_3", string.Empty).Trim();
                    UrazRow["sest_4"] = Data.GetNullOrData.GetString(DataReader, "sest_4", string.Empty).Trim();
                    UrazRow["sest_5"] = Data.GetNullOrData.GetString(DataReader, "sest_5", string.Empty).Trim();
                    UrazRow["sest_6"] = Data.GetNullOrData.GetString(DataReader, "sest_6", string.Empty).Trim();
                    UrazRow["sest_7"] = Data.GetNullOrData.GetString(DataReader, "sest_7", string.Empty).Trim();
                    UrazRow["sest_8"] = Data.GetNullOrData.GetString(DataReader, "sest_8", string.Empty).Trim();
                    UrazRow["sest_9"] = Data.GetNullOrData.GetString(DataReader, "sest_9", string.Empty).Trim();
                    UrazRow["sest_10"] = Data.GetNullOrData.GetString(DataReader, "sest_11", string.Empty).Trim();
                    UrazRow["sest_11"] = Data.GetNullOrData.GetString(DataReader, "sest_10", string.Empty).Trim();
                    // Comma list of cause numbers marked "a", for example "2,4" for marks on
                    // sedm_2 and sedm_4.
                    string sedm = "";
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_1", string.Empty).Trim() == "a")
                    {
                        sedm = "1,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_2", string.Empty).Trim() == "a")
                    {
                        sedm += "2,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_3", string.Empty).Trim() == "a")
                    {
                        sedm += "3,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_4", string.Empty).Trim() == "a")
                    {
                        sedm += "4,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_5", string.Empty).Trim() == "a")
                    {
                        sedm += "5,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_6", string.Empty).Trim() == "a")
                    {
                        sedm += "6,";
                    }
                    if (Data.GetNullOrData.GetString(DataReader, "sedm_7", string.Empty).Trim() == "a")
                    {
                        sedm += "7,";
                    }
                    // Drops the trailing comma. With no marks, the string stays empty.
                    if (sedm.Length > 1)
                    {
                        sedm = sedm.Substring(0, sedm.Length - 1);
                    }
                    // DataRow column lookup by name ignores case when no exact match exists, so
                    // "Sedm" resolves to the sedm column defined in the schema.
                    UrazRow["Sedm"] = sedm;
                    UrazRow["sedm_1"] = Data.GetNullOrData.GetString(DataReader, "sedm_1", string.Empty).Trim();
                    UrazRow["sedm_2"] = Data.GetNullOrData.GetString(DataReader, "sedm_2", string.Empty).Trim();
                    UrazRow["sedm_3"] = Data.GetNullOrData.GetString(DataReader, "sedm_3", string.Empty).Trim();
                    UrazRow["sedm_4"] = Data.GetNullOrData.GetString(DataReader, "sedm_4", string.Empty).Trim();
                    UrazRow["sedm_5"] = Data.GetNullOrData.GetString(DataReader, "sedm_5", string.Empty).Trim();
                    UrazRow["sedm_6"] = Data.GetNullOrData.GetString(DataReader, "sedm_6", string.Empty).Trim();
                    UrazRow["sedm_7"] = Data.GetNullOrData.GetString(DataReader, "sedm_7", string.Empty).Trim();
                    // Stores each info_blob id next to its text. A NULL id becomes 0, and the text
                    // is still looked up with id = 0.
                    UrazRow["cinn_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("cinn"), 0);
                    UrazRow["cinn"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("cinn"), 0).ToString());
                    UrazRow["dr_pr_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_pr"), 0);
                    UrazRow["dr_pr"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_pr"), 0).ToString());
                    UrazRow["dr_zran_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_zran"), 0);
                    // The injury-type text is kept in drzran for the three-digit split further
                    // down.
                    string drzran = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("dr_zran"), 0).ToString());
                    UrazRow["dr_zran"] = drzran;
                    UrazRow["popis_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("popis"), 0);
                    UrazRow["popis"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("popis"), 0).ToString());
                    UrazRow["predpis_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("predpis"), 0);
                    UrazRow["predpis"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("predpis"), 0).ToString());
                    UrazRow["opatreni_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("opatreni"), 0);
                    UrazRow["opatreni"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("opatreni"), 0).ToString());
                    UrazRow["vyjadreni_id"] = Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("vyjadreni"), 0);
                    UrazRow["vyjadreni"] = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE id = " + Data.GetNullOrData.GetInt32(DataReader, DataReader.GetOrdinal("vyjadreni"), 0).ToString());
                    // MinValue defaults keep the day difference defined when either sick-leave
                    // date is NULL.
                    DateTime UrazPrvOd = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_od", DateTime.MinValue);
                    DateTime UrazPrvDo = Data.GetNullOrData.GetDateTime(DataReader, "trvani_dpn_do", DateTime.MinValue);
                    // The stored dates go in as raw database values, so NULL stays DBNull in the
                    // row.
                    UrazRow["trvani_dpn_od"] = Data.GetNullOrData.GetDbDateTime(DataReader, "trvani_dpn_od");
                    UrazRow["trvani_dpn_do"] = Data.GetNullOrData.GetDbDateTime(DataReader, "trvani_dpn_do");
                    if (UrazPrvDo > UrazPrvOd)
                    {
                        // Whole days between start and end. A start on the 1st and an end on the
                        // 11th gives 10.
                        UrazRow["trvani_dpn_kd"] = (UrazPrvDo - UrazPrvOd).Days;
                    }
                    else
                    {
                        UrazRow["trvani_dpn_kd"] = 0;
                    }
                    UrazRow["datum_umrti"] = Data.GetNullOrData.GetDbDateTime(DataReader, "datum_umrti");
                    // Unlike the list reader, a NULL issue date stays DBNull here instead of
                    // becoming MinValue.
                    UrazRow["datum_vystaveni"] = Data.GetNullOrData.GetDbDateTime(DataReader, "datum_vystaveni");
                    UrazRow["postizeny"] = Data.GetNullOrData.GetString(DataReader, "jmeno", string.Empty).Trim() + " " + Data.GetNullOrData.GetString(DataReader, "prijmeni", string.Empty).Trim();
                    // The birth date comes from the personal number passed in, not from this row,
                    // and is formatted as day.month.year.
                    UrazRow["datum_narozeni"] = Funkce.Pracovnik.DatumNarozeni(vazba).Date.ToString("dd.MM.yyyy");
                    UrazRow["svedek1"] = Data.GetNullOrData.GetString(DataReader, "svedek1", string.Empty).Trim();
                    UrazRow["svedek2"] = Data.GetNullOrData.GetString(DataReader, "svedek2", string.Empty).Trim();
                    UrazRow["svedek3"] = Data.GetNullOrData.GetString(DataReader, "svedek3", string.Empty).Trim();
                    UrazRow["zastupce_z"] = Data.GetNullOrData.GetString(DataReader, "zastupce_z", string.Empty).Trim();
                    UrazRow["zastupce_oo"] = Data.GetNullOrData.GetString(DataReader, "zastupce_oo", string.Empty).Trim();
                    UrazRow["zastupce_org"] = Data.GetNullOrData.GetString(DataReader, "zastupce_org", string.Empty).Trim();
                    UrazRow["prac_zaraz"] = Data.GetNullOrData.GetString(DataReader, "prac_zaraz", string.Empty).Trim();
                    var rc = Data.GetNullOrData.GetString(DataReader, "rodne_cislo", string.Empty).Trim();
                    // "z" when F_RodneCislo.Zena returns true for the trimmed birth number,
                    // otherwise "m".
                    if (Funkce.F_RodneCislo.Zena(Data.GetNullOrData.GetString(DataReader, "rodne_cislo", string.Empty).Trim()))
                    {
                        UrazRow["pohlavi"] = "z";
                    }
                    else
                    {
                        UrazRow["pohlavi"] = "m";
                    }
                    UrazRow["st_prisl"] = Data.GetNullOrData.GetString(DataReader, "st_prisl", string.Empty).Trim()+" - "+Data.GetNullOrData.GetString(DataReader, "cesky", string.Empty).Trim();
                    // The prijmeni column receives the full string from TitulJmenoPrijmeni for the
                    // personal number, not the stored surname alone.
                    UrazRow["prijmeni"] = AlriDor.Funkce.Pracovnik.TitulJmenoPrijmeni(vazba);
                    //Výpočet roků odpracovaných u firmy od začátku pracovního poměru  ---------------------------------------------------
                    DateTime ZacPomer = Data.GetNullOrData.GetDateTime(DataReader, "datum_nastupu", DateTime.MinValue);
                    DateTime KonPomer = Data.GetNullOrData.GetDateTime(DataReader, "datum_vystupu", DateTime.MinValue);

                    int Roky = 0;
                    int Mesice = 0;
                    // The end of employment is capped at the event date. A missing end date counts
                    // as still employed up to the injury.
                    if ((KonPomer == DateTime.MinValue) || (KonPomer > DatumUdalosti))
                    {
                        KonPomer = DatumUdalosti;
                    }
                    if ((ZacPomer < DatumUdalosti) && (ZacPomer < KonPomer))
                    {
                        // Approximate split using 365-day years and 30-day months. For 400 days: 1
                        // year with remainder 35, and 35 / 30 = 1 month.
                        Roky = Math.DivRem((KonPomer - ZacPomer).Days, 365, out Mesice);
                        Mesice = Mesice / 30;
                    }
                    UrazRow["zam_roky"] = Roky;
                    UrazRow["zam_mesice"] = Mesice;

                    int cs = 0;
                    var x = "";

                    // Takes the first three characters of the injury-type text as its numeric
                    // code. A shorter or missing text gives "000".
                    if (drzran != null && drzran.Length > 2)
                    {
                        x = drzran.Substring(0, 3);
                    }
                    else
                    {
                        x = "000";
                    }
                    // The digits are split only when the code parses as an integer. "030" gives d1
                    // "0", d2 "3" and d3 "0".
                    if (Int32.TryParse(x, out cs))
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                    {
                                        UrazRow["dr_zran_d1"] = "&nbsp";
                                    }
                                    else
                                    {
                                        UrazRow["dr_zran_d1"] = x.Substring(i, 1);
                                    }
                                    break;
                                case 1:
                                    if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                    {
                                        UrazRow["dr_zran_d2"] = "&nbsp";
                                    }
                                    else
                                    {
                                        UrazRow["dr_zran_d2"] = x.Substring(i, 1);
                                    }
                                    break;
                                case 2:
                                    if (x.Substring(i, 1) == "" || x.Substring(i, 1) == null)
                                    {
                                        UrazRow["dr_zran_d3"] = "&nbsp";
                                    }
                                    else
                                    {
                                        UrazRow["dr_zran_d3"] = x.Substring(i, 1);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    int czt = 0;
                    var t = "";
                    
                    // The two-character body-part prefix, or "00" when the text is shorter than
                    // two characters.
                    t = zran;
                    if (zran != null)
                    {
                        if (zran.Length > 1)
                        {
                            t = zran.Substring(0, 2);
                        }
                        else { t = "00"; }
                    }
                    // A parsable prefix such as "62" gives cast_tela_d1 "6" and cast_tela_d2 "2".
                    // A non-numeric prefix leaves both DBNull.
                    if (Int32.TryParse(t, out czt))
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    if (t.Substring(i, 1) == "" || t.Substring(i, 1) == null)
                                    {
                                        UrazRow["cast_tela_d1"] = "&nbsp";
                                    }
                                    else
                                    {
                                        UrazRow["cast_tela_d1"] = t.Substring(i, 1);
                                    }
                                    break;
                                case 1:
                                    if (t.Substring(i, 1) == "" || t.Substring(i, 1) == null)
                                    {
                                        UrazRow["cast_tela_d2"] = "&nbsp";
                                    }
                                    else
                                    {
                                        UrazRow["cast_tela_d2"] = t.Substring(i, 1);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    short stav_pp;
                    string datum_pp;
                    string datum_upp;

                    datum_pp = "";
                    datum_upp = "";
                    // Asks Prac_pom.Platny_Pomer about the employee on the event date. Only
                    // datum_pp decides druh_vztahu: "1" gives "p", anything else gives "d".
                    AlriDor.Funkce.Prac_pom.Platny_Pomer(vazba, DatumUdalosti, out stav_pp, out datum_pp, out datum_upp);
                    if (datum_pp.Trim() == "1")
                    {
                        UrazRow["druh_vztahu"] = "p";
                    }
                    else
                    {
                        UrazRow["druh_vztahu"] = "d";
                    }
                    UrazRow["nbsp"] = "&nbsp";

                    // The row joins the table only after every computed column is set, so a
                    // failure mid-row leaves no partial row behind.
                    UrazyTable.Rows.Add(UrazRow);
                }
            }
            finally
            {
                if (DataReader != null)
                {
                    DataReader.Close();
                    DataReader.Dispose();
                }
            }

            // Returns every matching record for this personal number in evid_cis order. It is
            // empty but fully defined when nothing matched.
            return UrazyTable;
        }

        /// <summary>
        /// Vkládá nové záznamy uraz_form
        /// </summary>
        /// <param name="OsCislo">Osobní číslo úrazu - nepřebírá se s formuláře</param>
        /// <param name="PolozkyUrazu">Formulář podnikového úrazu</param>
        /// <param name="ZdrojeUrazu">Zdroje úrazu</param>
        /// <param name="PricinyUrazu">Příčiny úrazu</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static int InsertUrazuZamestnance(decimal? OsCislo, StrukturaUrazu PolozkyUrazu, UrazZdroje ZdrojeUrazu, UrazPriciny PricinyUrazu)
        {
            // Converts the shift-start time to the stored hour.minute decimal. 6:45 becomes 6 +
            // 45/100 = 6.45, and a null time stays null.
            decimal? HodinaUrazu_Decimal = null;
            if (PolozkyUrazu.zac_smeny != null)
            {
                // Minute is cast to decimal before the division. Integer division would turn
                // 45/100 into 0 and drop the minutes.
                HodinaUrazu_Decimal = PolozkyUrazu.zac_smeny.Value.Hour + PolozkyUrazu.zac_smeny.Value.Minute / (decimal)100;
            }
            decimal? CasUrazu_Decimal = null;
            // CasUrazu_Decimal holds the injury time from hodina. It is written to the hodina
            // column, while HodinaUrazu_Decimal above goes to zac_smeny.
            if (PolozkyUrazu.hodina != null)
            {
                // 14:35 becomes 14.35. DecimalToDateTime and the readers reverse this by treating
                // the two decimal digits as minutes.
                CasUrazu_Decimal = PolozkyUrazu.hodina.Value.Hour + PolozkyUrazu.hodina.Value.Minute / (decimal)100;
            }
            InputChecker.Text(PolozkyUrazu.misto, 50, "misto");
            InputChecker.Text(PolozkyUrazu.cislo_urazu, 0, "");
            InputChecker.Text(PolozkyUrazu.stred, 0, "");
            InputChecker.Text(PolozkyUrazu.misto, 0, "");
            InputChecker.Text(PolozkyUrazu.pravid_prac, 0, "");
            InputChecker.Text(PolozkyUrazu.kvalif, 0, "");
            InputChecker.Text(PolozkyUrazu.pracoviste_nazev, 0, "");
            InputChecker.Text(PolozkyUrazu.pracoviste_ulice, 0, "");
            InputChecker.Text(PolozkyUrazu.pracoviste_misto, 0, "");
            InputChecker.Text(PolozkyUrazu.pracoviste_psc, 0, "");
            InputChecker.Text(PolozkyUrazu.svedek1, 0, "");
            InputChecker.Text(PolozkyUrazu.svedek2, 0, "");
            InputChecker.Text(PolozkyUrazu.svedek3, 0, "");
            InputChecker.Text(PolozkyUrazu.zastupce_z, 0, "");
            InputChecker.Text(PolozkyUrazu.zastupce_oo, 0, "");
            InputChecker.Text(PolozkyUrazu.zastupce_org, 0, "");
            InputChecker.Text(PolozkyUrazu.prac_zaraz, 0, "");
            InputChecker.Text(PolozkyUrazu.zm_datum_vyst, 0, "");
            InputChecker.Text(PolozkyUrazu.zm_zastupce_org, 0, "");
            InputChecker.Text(PolozkyUrazu.zm_prac_zaraz, 0, "");

            // The value list must follow the column list position by position. {0} is left in the
            // ident slot, and every other value is rendered for SQL by SqlPrikaz.ValueToString,
            // including nulls for empty optional fields.
            string Prikaz = "INSERT INTO uraz_form (ident,os_cislo,evid_cis,cislo_urazu,stred,misto,pravid_prac,kvalif,datum,hodina,poc_hodin,zac_smeny,poc_osob,druh_uraz,"
                + "sest_1,sest_2,sest_3,sest_4,sest_5,sest_6,sest_7,sest_8,sest_9,sest_10,sest_11,sedm_1,sedm_2,sedm_3,sedm_4,sedm_5,sedm_6,sedm_7,cinn,dr_pr,dr_zran"
                + ",popis,predpis,pracoviste_nazev,pracoviste_ulice,pracoviste_misto,pracoviste_psc,pracoviste_okec,pracoviste_ico,pracoviste_cz_nace"
                + ",trvani_dpn_od,trvani_dpn_do,datum_umrti,cast_tela,navyk_latky,navyk_latky_k,opatreni,vyjadreni,zm_hospit,zm_trv_dpn_od,zm_trv_dpn_do,zm_datum_umrti,zm_jine"
                + ",datum_vystaveni,svedek1,svedek2,svedek3,zastupce_z,zastupce_oo,zastupce_org,prac_zaraz"
                + ",zm_datum_vyst, zm_zastupce_org, zm_prac_zaraz, cis_on, datum_smeny) VALUES( {0}, "
                + AlriDor.Data.SqlPrikaz.ValueToString(OsCislo) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.evid_cis) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cislo_urazu) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.stred) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.misto) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pravid_prac) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.kvalif) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(CasUrazu_Decimal) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.poc_hodin) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(HodinaUrazu_Decimal) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.poc_osob) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.druh_uraz) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest1) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest2) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest3) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest4) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest5) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest6) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest7) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest8) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest9) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest10) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest11) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm1) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm2) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm3) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm4) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm5) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm6) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm7) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cinn_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.dr_pr_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.dr_zran_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.popis_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.predpis_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_nazev) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_ulice) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_misto) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_psc) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_okec) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_ico) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_cz_nace) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.trvani_dpn_od) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.trvani_dpn_do) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_umrti) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cast_tela) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.navyk_latky) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.navyk_latky_k) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.opatreni_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.vyjadreni_id) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_hospit) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_trv_dpn_od) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_trv_dpn_do) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_datum_smrti) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_jine) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_vystaveni) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek1) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek2) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek3) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_z) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_oo) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_org) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.prac_zaraz) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_datum_vyst) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_zastupce_org) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_prac_zaraz) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cis_on) + ", "
                + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_smeny)
                + " )";

            // InsertWithSerial gets the statement, the table name and the key column name. Its
            // integer result is returned as the ident of the new record.
            int novyIdent = Data.SqlPrikaz.InsertWithSerial(Prikaz, "uraz_form", "ident");
            return novyIdent;
        }

        /// <summary>
        /// Mění záznamy tabulky uraz_form
        /// </summary>
        /// <param name="PolozkyUrazu">Formulář podnikového úrazu</param>
        /// <param name="ZdrojeUrazu">Zdroje úrazu</param>
        /// <param name="PricinyUrazu">Příčiny úrazu</param>
        /// <returns>1 pokud se povedlo, zápis, 0 pokud ne, nebo pokud ident předaný v PolozkyUrazu neodpovídá žádnému identu v databázi</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static int UpdateUrazuZamestnance(StrukturaUrazu PolozkyUrazu, UrazZdroje ZdrojeUrazu, UrazPriciny PricinyUrazu, ref string errorMessage)
        {
            // Trims the injury number only when it is not null, so a null value reaches the
            // emptiness test below unchanged.
            PolozkyUrazu.cislo_urazu = PolozkyUrazu.cislo_urazu == null ? PolozkyUrazu.cislo_urazu : PolozkyUrazu.cislo_urazu.Trim();
            // Longer injury numbers are cut to their first 250 characters before the update is
            // built.
            PolozkyUrazu.cislo_urazu = PolozkyUrazu.cislo_urazu != null && PolozkyUrazu.cislo_urazu.Length > 250 ? PolozkyUrazu.cislo_urazu.Substring(0, 250) : PolozkyUrazu.cislo_urazu;
            // A missing or blank injury number stops the update before anything is written. The
            // caller gets 0 and the message in errorMessage.
            if (string.IsNullOrEmpty(PolozkyUrazu.cislo_urazu))
            {
                errorMessage = "[%Pole Číslo Úrazu musí být vyplněno%]";
                return 0;
            }
            // A null time becomes DateTime's default midnight, so a missing value is stored as 0
            // and not as NULL, unlike in InsertUrazuZamestnance.
            var zac_smeny = new DateTime();
            if (PolozkyUrazu.hodina != null)
            {
                zac_smeny = PolozkyUrazu.hodina.Value;
            }
            // The injury time from hodina becomes hour + minute/100. 8:20 gives 8.20, and it is
            // written to the hodina column.
            decimal HodinaUrazu_Decimal = zac_smeny.Hour + (decimal)zac_smeny.Minute / 100;
            // Reset before reading zac_smeny, so a null shift start gives 0 instead of repeating
            // the injury time.
            zac_smeny = new DateTime();
            if (PolozkyUrazu.zac_smeny != null)
            {
                zac_smeny = PolozkyUrazu.zac_smeny.Value;
            }
            // The shift start converted the same way. It is written to the zac_smeny column.
            decimal CasUrazu_Decimal = zac_smeny.Hour + (decimal)zac_smeny.Minute / 100;

            // Collects the labels of required fields that are blank. The update still runs
            // whatever ends up here, and the list is only reported afterwards.
            string aNevyplneno = "";
            var aMisto = PolozkyUrazu.misto;
            var aCinnost = PolozkyUrazu.cinn;
            var aDatum = AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum);
            var aCas = AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.hodina);
            var aDr_zran = PolozkyUrazu.dr_zran;
            var aCast_tela = PolozkyUrazu.cast_tela;
            var aPocet_exp = AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.poc_osob);
            // Each call appends the label when the value is blank, or the label followed by
            // "=NULL" when it is null. Empty fields are therefore reported by name.
            SeznamChybejicich(PolozkyUrazu.misto, " - místo úrazu", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.os_cislo, " - jméno a příjmení", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.cinn, " - činnost při které došlo k úrazu", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.datum, " - datum", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.hodina, " - hodina", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.poc_hodin, " - počet hodin", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.druh_uraz, " - druh zranění", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.cast_tela, " - část těla", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.poc_osob, " - počet osob", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.popis, " - popis úrazu", ref aNevyplneno);
            SeznamChybejicich(PolozkyUrazu.druh_uraz, " -druh úrazu", ref aNevyplneno);
            // For witnesses, sources and causes, the group counts as filled when the shared
            // accumulator ends up exactly "a" after all its calls. Otherwise one group label is
            // added.
            string stypPomoci = "";
            SeznamChybejicich(PolozkyUrazu.svedek1, "svedek", ref stypPomoci);
            SeznamChybejicich(PolozkyUrazu.svedek2, "svedek", ref stypPomoci);
            SeznamChybejicich(PolozkyUrazu.svedek3, "svedek", ref stypPomoci);
            // No witness name was accepted, so " - svědek" is added to the missing list.
            if (stypPomoci != "a") aNevyplneno = aNevyplneno + " - svědek";
            stypPomoci = "";
            SeznamChybejicich(ZdrojeUrazu.Sest1, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest2, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest3, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest4, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest5, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest6, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest7, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest8, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest9, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest10, "sest", ref stypPomoci);
            SeznamChybejicich(ZdrojeUrazu.Sest11, "sest", ref stypPomoci);
            // No source marked "a" was found, so " - zdroj úrazu" is added.
            if (stypPomoci != "a") aNevyplneno = aNevyplneno + " - zdroj úrazu";
            stypPomoci = "";
            SeznamChybejicich(PricinyUrazu.Sedm1, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm2, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm3, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm4, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm5, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm6, "sedm", ref stypPomoci);
            SeznamChybejicich(PricinyUrazu.Sedm7, "sedm", ref stypPomoci);
            // No cause marked "a" was found, so " - příčina úrazu" is added.
            if (stypPomoci != "a") aNevyplneno = aNevyplneno + " - příčina úrazu";

            // Rewrites every editable column of the record chosen by ident. ident and os_cislo are
            // not in the SET list, so they keep their stored values.
            var Prikaz = "UPDATE uraz_form SET evid_cis = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.evid_cis)
                + ", cislo_urazu = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cislo_urazu)
                + ", stred = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.stred)
                + ", misto = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.misto)
                + ", pravid_prac = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pravid_prac)
                + ", kvalif = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.kvalif)
                + ", datum = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum)
                + ", hodina = " + AlriDor.Data.SqlPrikaz.ValueToString(HodinaUrazu_Decimal)
                + ", poc_hodin = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.poc_hodin)
                + ", zac_smeny = " + AlriDor.Data.SqlPrikaz.ValueToString(CasUrazu_Decimal)
                + ", poc_osob = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.poc_osob)
                + ", druh_uraz = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.druh_uraz)
                + ", datum_smeny = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_smeny)
                + ", sest_1 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest1)
                + ", sest_2 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest2)
                + ", sest_3 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest3)
                + ", sest_4 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest4)
                + ", sest_5 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest5)
                + ", sest_6 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest6)
                + ", sest_7 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest7)
                + ", sest_8 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest8)
                + ", sest_9 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest9)
                + ", sest_10 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest10)
                + ", sest_11 = " + AlriDor.Data.SqlPrikaz.ValueToString(ZdrojeUrazu.Sest11)
                + ", sedm_1 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm1)
                + ", sedm_2 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm2)
                + ", sedm_3 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm3)
                + ", sedm_4 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm4)
                + ", sedm_5 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm5)
                + ", sedm_6 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm6)
                + ", sedm_7 = " + AlriDor.Data.SqlPrikaz.ValueToString(PricinyUrazu.Sedm7)
                + ", cinn = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cinn_id)
                + ", dr_pr = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.dr_pr_id)
                + ", dr_zran = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.dr_zran_id)
                + ", popis = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.popis_id)
                + ", predpis = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.predpis_id)
                + ", pracoviste_nazev = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_nazev)
                + ", pracoviste_ulice = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_ulice)
                + ", pracoviste_misto = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_misto)
                + ", pracoviste_psc = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_psc)
                + ", pracoviste_okec = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_okec)
                + ", pracoviste_ico = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_ico)
                + ", pracoviste_cz_nace = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.pracoviste_cz_nace)
                + ", trvani_dpn_od = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.trvani_dpn_od)
                + ", trvani_dpn_do = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.trvani_dpn_do)
                + ", datum_umrti = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_umrti)
                + ", cast_tela = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cast_tela)
                + ", navyk_latky = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.navyk_latky)
                + ", navyk_latky_k = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.navyk_latky_k)
                + ", opatreni = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.opatreni_id)
                + ", vyjadreni = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.vyjadreni_id)
                + ", zm_hospit = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_hospit)
                + ", zm_trv_dpn_od = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_trv_dpn_od)
                + ", zm_trv_dpn_do = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_trv_dpn_do)
                + ", zm_datum_umrti = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_datum_smrti)
                + ", zm_jine = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_jine)
                + ", datum_vystaveni = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.datum_vystaveni)
                + ", svedek1 = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek1)
                + ", svedek2 = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek2)
                + ", svedek3 = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.svedek3)
                + ", zastupce_z = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_z)
                + ", zastupce_oo = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_oo)
                + ", zastupce_org = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zastupce_org)
                + ", prac_zaraz = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.prac_zaraz)
                + ", zm_datum_vyst = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_datum_vyst)
                + ", zm_zastupce_org = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_zastupce_org)
                + ", zm_prac_zaraz = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.zm_prac_zaraz)
                + ", cis_on = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.cis_on)
                + " WHERE ident = " + AlriDor.Data.SqlPrikaz.ValueToString(PolozkyUrazu.ident);

            // The statement runs even when required fields were reported missing. Its result,
            // presumably the affected row count, becomes the return value.
            var Vysledek = AlriDor.Data.SqlPrikaz.ExecuteNonQuery(Prikaz);

            // The missing-field warning is set after the write, so a caller can get a successful
            // result together with a message listing the gaps.
            if (aNevyplneno != "")
            {
                errorMessage = "***Ve formuláři nejsou vyplněny všechny položky vyžadované zákonem: " + aNevyplneno;
            }

            return Vysledek;
        }

        /// <summary>
        /// Zruší daný úraz podle idnentifikátoru aIdent
        /// </summary>
        /// <param name="aIdent">identifikátor úrazu (ident)</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public static void DeleteUrazuZamestnance(int aIdent)
        {
            // The int ident is inserted as digits, so the statement always targets exactly one
            // ident value.
            string Prikaz = "DELETE FROM uraz_form WHERE ident = " + aIdent.ToString();
            // ExecuteScalar runs the DELETE. Its result is discarded, so the caller cannot tell
            // whether a row was removed.
            AlriDor.Data.SqlPrikaz.ExecuteScalar(Prikaz);

        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable DruhZraneni()
        {
            // Injury kinds as "three-digit code-text". The readers take the first three characters
            // of the stored injury-type text as that code.
            List<string> druh_zraneni = new List<string>();
            druh_zraneni.Add("000-Neznámý nebo neurčený druh zranění");
            druh_zraneni.Add("010-Rány a povrchová zranění");
            druh_zraneni.Add("011-Povrchové zranění");
            druh_zraneni.Add("012-Otevřené rány");
            druh_zraneni.Add("019-Jiné typy ran a povrchových zranění");
            druh_zraneni.Add("020-Zlomeniny kostí");
            druh_zraneni.Add("021-Zavřené zlomeniny");
            druh_zraneni.Add("022-Otevřené zlomeniny");
            druh_zraneni.Add("029-Jiné typy zlomenin kostí");
            druh_zraneni.Add("030-Vykloubení, vyvrtnutí, natažení");
            druh_zraneni.Add("031-Vykloubení nebo neúplné vykloubení");
            druh_zraneni.Add("032-Vyvrtnutí nebo natažení");
            druh_zraneni.Add("039-Jiné typy vykloubení, vyvrtnutí, natažení");
            druh_zraneni.Add("040-Traumatická amputace (ztráta části těla)");
            druh_zraneni.Add("050-Otřes mozku a vnitřní zranění");
            druh_zraneni.Add("051-Otřes mozku a vnitrolebeční zranění");
            druh_zraneni.Add("052-Vnitřní zranění");
            druh_zraneni.Add("059-Jiné typy otřesů mozku a vnitřních zranění");
            druh_zraneni.Add("060-Popáleniny, opařeniny a omrzliny");
            druh_zraneni.Add("061-Popáleniny a opařeniny (tepelné)");
            druh_zraneni.Add("062-Chemické popáleniny (poleptání)");
            druh_zraneni.Add("063-Omrzliny");
            druh_zraneni.Add("069-Jiné typy popálenin, opařenin a omrzlin");
            druh_zraneni.Add("070-Otravy a infekce");
            druh_zraneni.Add("071-Akutní otravy");
            druh_zraneni.Add("072-Akutní infekce");
            druh_zraneni.Add("079-Jiné typy otrav a infekcí");
            druh_zraneni.Add("080-Tonutí a dušení");
            druh_zraneni.Add("081-Dušení");
            druh_zraneni.Add("082-Tonutí bez smrtelných následků");
            druh_zraneni.Add("089-Jiné typy tonutí a dušení");
            druh_zraneni.Add("090-Účinky zvuku, vibrací a tlaku");
            druh_zraneni.Add("091-Akutní ztráta sluchu");
            druh_zraneni.Add("092-Působení tlaku (barotrauma)");
            druh_zraneni.Add("099-Jiné účinky zvuku, vibrací a tlaku");
            druh_zraneni.Add("100-Účinky extrémních teplot, světla a ozáření");
            druh_zraneni.Add("101-Úpal z tepla a slunečního záření");
            druh_zraneni.Add("102-Účinky ozáření (netepelné)");
            druh_zraneni.Add("103-Účinky snížené teploty");
            druh_zraneni.Add("109-Jiné účinky extrémních teplot, světla a ozáření");
            druh_zraneni.Add("110-Šok");
            druh_zraneni.Add("111-Šoky po agresích a hrozbách");
            druh_zraneni.Add("112-Traumatické šoky");
            druh_zraneni.Add("119-Jiné typy šoků");
            druh_zraneni.Add("120-Vícenásobné zranění");
            druh_zraneni.Add("999-Jiná specifická zranění nezahrnutá do jiných kategorií");
            // Wraps the fixed list in a one-column table so a drop-down can bind to druh_zraneni.
            DataTable dt = new DataTable();

            dt.Columns.Add("druh_zraneni", typeof(string));

            // One row per entry, in the order added.
            foreach (string item in druh_zraneni)
            {
                System.Data.DataRow druh_zraneniRadek = dt.NewRow();
                druh_zraneniRadek["druh_zraneni"] = item;
                dt.Rows.Add(druh_zraneniRadek);
            }
            return dt;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable ZranenaCast()
        {
            // Body parts as "two-digit code-text". The readers split the first two characters of
            // cast_tela into single digits.
            List<string> zranenaCast = new List<string>();
            zranenaCast.Add("00-Zraněná část těla nespecifikovaná");
            zranenaCast.Add("10-Hlava bez podrobnějšího rozlišení, dále nespecifikovaná");
            zranenaCast.Add("11-Hlava, mozek, lebeční nervy a cévy");
            zranenaCast.Add("12-Tvář");
            zranenaCast.Add("13-Oko");
            zranenaCast.Add("14-Ucho");
            zranenaCast.Add("15-Zuby");
            zranenaCast.Add("18-Hlava - více postižených oblastí");
            zranenaCast.Add("19-Hlava - jiné části výše neuvedené");
            zranenaCast.Add("20-Krk včetně páteře a krčních obratlů");
            zranenaCast.Add("21-Krk včetně páteře a krčních obratlů");
            zranenaCast.Add("29-Krk - jiné části dosud neuvedené");
            zranenaCast.Add("30-Záda včetně páteře a zádových obratlů");
            zranenaCast.Add("31-Záda včetně páteře a zádových obratlů");
            zranenaCast.Add("39-Záda - jiné části výše neuvedené");
            zranenaCast.Add("40-Trup a orgány bez podrobnějšího rozlišení");
            zranenaCast.Add("41-Hrudní koš, žebra včetně kloubů a lopatek");
            zranenaCast.Add("42-Oblast hrudníku včetně orgánů");
            zranenaCast.Add("43-Pánevní a břišní oblast včetně orgánů");
            zranenaCast.Add("48-Trup - více postižených oblastí");
            zranenaCast.Add("49-Trup - jiné části výše neuvedené");
            zranenaCast.Add("50-Horní končetiny bez podrobnějšího rozlišení");
            zranenaCast.Add("51-Rameno a ramenní klouby");
            zranenaCast.Add("53-Ruka od zápěstí dolů\t53-Ruka od zápěstí dolů");
            zranenaCast.Add("54-Prst");
            zranenaCast.Add("55-Zápěstí");
            zranenaCast.Add("58-Horní končetiny - více postižených oblastí");
            zranenaCast.Add("59-Horní končetiny - jiné části výše neuvedené");
            zranenaCast.Add("60-Dolní končetiny bez podrobnějšího rozlišení");
            zranenaCast.Add("61-Bedra, bederní klouby");
            zranenaCast.Add("62-Noha včetně kolena");
            zranenaCast.Add("63-Kotník");
            zranenaCast.Add("64-Noha od kotníku dolů");
            zranenaCast.Add("65-Prst na noze");
            zranenaCast.Add("68-Dolní končetiny - více postižených oblastí");
            zranenaCast.Add("69-Dolní končetiny - jiné části výše neuvedené");
            zranenaCast.Add("70-Celé tělo a více oblastí bez podrobnějšího rozlišení");
            zranenaCast.Add("71-Celé tělo (systémové účinky)");
            zranenaCast.Add("78-Tělo - více postižených oblastí");
            zranenaCast.Add("79-Tělo - jiná zraněná část těla výše neuvedená");

            DataTable dt = new DataTable();

            // One column, zranena_cast, is the binding name a page uses to show this list.
            dt.Columns.Add("zranena_cast", typeof(string));

            // Rows keep the order in which the codes were added.
            foreach (string item in zranenaCast)
            {
                System.Data.DataRow zranena_castRadek = dt.NewRow();
                zranena_castRadek["zranena_cast"] = item;
                dt.Rows.Add(zranena_castRadek);
            }
            return dt;
        }

        /// <summary>
        /// Pokud je Hodnota NULL nebo prázdný řetězec, vrací zpět parChybejici z důvodů rozpoznání právě kontrolovaného pole chybějících na formuláři.
        /// </summary>
        private static void SeznamChybejicich(object parHodnota, string parChybejici, ref string parHlaseni)
        {
            // Works on the trimmed string form of the value, so a field of spaces counts as blank.
            string vystup = "";
            // A null value always appends the label plus "=NULL" and returns, whichever kind of
            // label was passed.
            if (parHodnota == null)
            {
                parHlaseni = parHlaseni + parChybejici + "=NULL";
                return;
            }
            else
            {
                vystup = parHodnota.ToString().Trim();
            }
            switch (parChybejici)
            {
                // For source and cause flags, only a trimmed "a" marks the group as filled, by
                // setting the accumulator to exactly "a".
                case "sest":
                case "sedm":
                    if (vystup == "a")
                    {
                        parHlaseni = "a";
                        return;
                    }
                    break;
                // Any non-blank witness name sets the accumulator to "a". A blank name leaves it
                // as it was.
                case "svedek":
                    if (vystup != null && vystup != "")
                    {
                        parHlaseni = "a";
                        return;
                    }
                    else
                    {
                        break;
                    }
                default:
                    // For ordinary fields, a blank value appends the label. For " - datum", that
                    // gives " - datum" in the message.
                    if (vystup == null || vystup == "")
                    {
                        parHlaseni = parHlaseni + parChybejici;
                    }
                    break;
            }
        }

        /// <summary>
        /// Převádí klíč tabulky zdroje ve formátu na text odděležený konkantenací ";"
        /// </summary>
        public string ZdrojToString()
        {
            // Builds "first; second" from the entries of Zaznam.zdrojobs whose Vyplneno is true.
            // Zaznam.zdrojobs must have been filled by a loader with sources requested.
            string vystup = string.Empty;
            bool vyplneno = false;
            foreach (ZdrojeUrazu zdroj in Zaznam.zdrojobs)
            {
                if (zdroj.Vyplneno)
                {
                    vyplneno = true;
                    vystup += zdroj.Zdroj + "; ";
                }
            }

            // Drops the final "; " only when at least one entry was added. "A; B; " becomes "A;
            // B", and no entries give an empty string.
            if (vyplneno)
            {
                vystup = vystup.Substring(0, vystup.Length - 2);
            }
            return vystup;
        }

        /// <summary>
        /// Převádí klíč tabulky příčiny ve formátu na text odděležený konkantenací ";"
        /// </summary>
        public string PricinaToString()
        {
            // Same joining as ZdrojToString, applied to Zaznam.pricinaobs using each filled
            // entry's Pricina.
            string vystup = string.Empty;
            bool vyplneno = false;
            foreach (UrazPricina pricina in Zaznam.pricinaobs)
            {
                if (pricina.Vyplneno)
                {
                    vyplneno = true;
                    vystup += pricina.Pricina + "; ";
                }
            }

            // Removes the trailing "; " only when something was added, so an empty cause list
            // returns an empty string.
            if (vyplneno)
            {
                vystup = vystup.Substring(0, vystup.Length - 2);
            }
            return vystup;
        }

        /// <summary>
        /// Převádí desetinný časový zápis formátu Konstanty3 ['3' či '3.0', '3.1', '3.23','3.59' atp.] na časový zápis formátu DateTime
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime DecimalToDateTime(decimal aCas, DateTime aDatum)
        {
            // The integer part of aCas gives the hours and the two decimal digits give the
            // minutes: 3.23 becomes 03:23 on aDatum's date. A fraction of .60 or more, or a
            // negative value, makes the DateTime constructor throw.
            return new DateTime(aDatum.Year, aDatum.Month, aDatum.Day, (int)Decimal.Truncate(aCas), (int)((aCas - Decimal.Truncate(aCas)) * 100), 0);
        }

        /// <summary>
        /// Převádí desetinný časový zápis formátu Konstanty3 ['3' či '3.0', '3.1', '3.23','3.59' atp.] na časový zápis formátu DateTime s výchozím datem.
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime DecimalToDateTime(decimal Cas)
        {
            // Uses DateTime's default date, so the result carries only the time. 3.1 gives 03:10,
            // because the fraction .1 times 100 is 10 minutes.
            return DecimalToDateTime(Cas, new DateTime());
        }

        /// <summary>
        /// Převádí desetinný časový zápis formátu Konstanty3 ['3' či '3.0', '3.1', '3.23','3.59' atp.] na časový zápis formátu TimeSpan
        /// </summary>
        /// <returns>TimeSpan</returns>
        public static TimeSpan DecimalToTimeSpan(decimal Cas)
        {
            // Same hour.minute reading as a TimeSpan. 3.23 gives 3 h 23 min. The TimeSpan
            // constructor folds overflowing minutes, so 3.75 gives 4 h 15 min instead of throwing.
            return new TimeSpan((int)Decimal.Truncate(Cas), (int)((Cas - Decimal.Truncate(Cas)) * 100), 0);
        }
    }
}
