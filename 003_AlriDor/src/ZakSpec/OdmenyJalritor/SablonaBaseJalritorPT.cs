/*
 * Base template for the JALRITOR customer. It fills and refreshes the columns of one template
 * table (TableName) for an employment, identified by os_cislo and cislo_pom, and a period
 * (Obdobi). The values come from contract tariffs, workplace attributes, pichacky amounts and
 * carried-over notes. Initial filling runs through DoplneniPocatecnichDat, while the protected
 * helpers each sum or look up one value and pass it to _updatePolozky under a column name.
 * UplatnitGaranci first checks GaranceUzUplatnena, then compares the guarantee with the sum from
 * CastkaProGaranci, inserts the top-up into pt_s_porizovani and stores it through GaranceUplSet.
 * Most methods read Obdobi.Value, and the guarantee code also reads OsCislo, CisloPom and IdPoz,
 * so these must be set first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Extensions;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Třída která je společná pro/základ jak pro šablony co se plní vstupy od uživatele - SablonaPT
    /// a taky pro pevné šablony v ramci kterých se reali aktualizují hodnty v polzkách podle stavu v pichačkách
    /// </summary>

    [SablonaPTCollection.OnlyPredekSablonyAttributePT]
    [SablonaPTCollection.BaseSablonaProZakaznikaAttributePT("JALRITOR")]


    public class SablonaBaseJalritorPT : SablonaPT
    {
        #region Konstantní hodnoty

        /// <summary>
        /// Reason text written on the inserted top-up entry; GaranceUzUplatnena searches
        /// pt_s_porizovani for this exact text to detect an earlier application, so changing it
        /// stops older entries from being found.
        /// </summary>
        public static string DuvodGarance = "Dorovnání mzdy skrze garanci";
        public static string GaranceUplatnenaText = "Ano";

        public static string HeaderOsohVypocteny = "OSOH vypočtený";
        public static string HeaderOsohKorekce  = "OSOH korekce";
        public static string HeaderOsohSrazky  = "OSOH srážky";
        public static string HeaderOsohDleSmlouvy = "OSOH dle pracovní smlouvy";

        #endregion

        #region Konstruktory

        /// <summary>
        /// Every constructor only forwards its arguments to SablonaPT; this class adds no state of
        /// its own.
        /// </summary>
        public SablonaBaseJalritorPT(string aNameId, DateTime obdobi, decimal os_cislo) : base(aNameId, obdobi, os_cislo)
        {
        }

        public SablonaBaseJalritorPT() : base()
        {
        }

        public SablonaBaseJalritorPT(string aNameId, int? id_mista, DateTime? obdobi) : base(aNameId, id_mista, obdobi)
        {
        }

        public SablonaBaseJalritorPT(string aNameId, string aPopisek) : base(aNameId, aPopisek)
        {
        }

        public SablonaBaseJalritorPT(string aNameId, string aPopisek, int? id_mista, DateTime? obdobi) : base(aNameId, aPopisek, id_mista, obdobi)
        {
        }


        #endregion

        #region Overridy

        /// <summary>
        /// Runs the base initial fill, then writes the two tariff amounts, copies permanent notes
        /// and fills report categories, in that order; Obdobi must be set because each step reads
        /// Obdobi.Value.
        /// </summary>
        public override void DoplneniPocatecnichDat(
        decimal os_cislo, 
        short cislo_pom, 
        int id_poz, 
        SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // The base fill runs first, so the updates below act on a template row that already
            // exists for this employment and period.
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

            //Základní mzda dle smlouvy
            decimal zaklad_mzda_podle_smlouvy_na_HV = 0;
            // The contract amount may stay null and is written as such into osohsmlouva; the
            // contract id filled by the same call is not used here.
            decimal? zaklad_mzda_podle_smlouvy_na_smlouvu = null;
            int? zaklad_mzda_podle_smlouvy_id_smlouvy = 0;
            // TarifOsohIdPM fills all three values by ref; the HV amount goes into zakladnimzda
            // and the contract amount into osohsmlouva.
            Funkce.TarifOsohIdPM(os_cislo, cislo_pom, this.Obdobi.Value, ref zaklad_mzda_podle_smlouvy_na_HV,
                ref zaklad_mzda_podle_smlouvy_na_smlouvu, ref zaklad_mzda_podle_smlouvy_id_smlouvy);
            _updatePolozky(os_cislo, cislo_pom, this.TableName, zaklad_mzda_podle_smlouvy_na_HV, "zakladnimzda");
            //Uložím základní mzdu podle smlouvy
            _updatePolozky(os_cislo, cislo_pom, this.TableName, zaklad_mzda_podle_smlouvy_na_smlouvu, "osohsmlouva");

            // The copy does something only for Inicializace, so a later refresh does not bring in
            // the previous month's notes again.
            this._copyTrvalePoznamkyDoNaslObdobi(os_cislo, cislo_pom, aktualizace_incicializace);

            this.AktualizaceKategoriiProSestavu(os_cislo, cislo_pom, aktualizace_incicializace);
        }

        /// <summary>
        /// Aktualizace kategorii pro sestavu
        /// </summary>
        public virtual void AktualizaceKategoriiProSestavu(decimal os_cislo,
            short cislo_pom,
            SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // Writes up to three category columns (kat_red, kat_zam, kat_pt), each taken from a
            // workplace attribute whose attribute number comes from the period settings.
            OdmenySettingsPT odmenySettings = new OdmenySettingsPT(this.Obdobi.Value);

            short cisVlReditel = odmenySettings.CisloVlastnostiKategoriReditelu;
            short cisVlZamestnanec = odmenySettings.CisloVlastnostiKategoriZamestnancu;
            short cisVlPtacove = odmenySettings.CisloVlastnostiPtackove;

            List<string> update = new List<string>();
            Data.ParametryPrikazu par = new Data.ParametryPrikazu();

            // An attribute number of zero or less counts as not configured, and that category is
            // skipped; an empty attribute value is skipped as well.
            if (cisVlReditel > 0)
            {
                string red = AlriDor.PracovniMista.PracMisto.AtributPM(os_cislo, cislo_pom, cisVlReditel, this.Obdobi.Value);
                if (!string.IsNullOrEmpty(red))
                {
                    update.Add("kat_red=@kat_reditel");
                    par.Add(new Data.VelmeZoString("kat_reditel", red));
                }
            }

            if (cisVlZamestnanec > 0)
            {
                string red = AlriDor.PracovniMista.PracMisto.AtributPM(os_cislo, cislo_pom, cisVlZamestnanec, this.Obdobi.Value);
                if (!string.IsNullOrEmpty(red))
                {
                    update.Add("kat_zam=@kat_zamestnanec");
                    par.Add(new Data.VelmeZoString("kat_zamestnanec", red));
                }
            }

            if (cisVlPtacove > 0)
            {
                string red = AlriDor.PracovniMista.PracMisto.AtributPM(os_cislo, cislo_pom, cisVlPtacove, this.Obdobi.Value);
                if (!string.IsNullOrEmpty(red))
                {
                    update.Add("kat_pt=@kat_pt");
                    par.Add(new Data.VelmeZoString("kat_pt", red));
                }
            }

            // The SET list holds only the categories that were found, so a column with no value
            // keeps its current content; when none is found, no SQL runs at all.
            if (update.Count > 0)
            {
                // With only the director attribute found, this builds "update <table> set
                // kat_red=@kat_reditel where os_cislo=@os_cislo and cislo_pom=@cislo_pom and
                // datum=<period>".
                string updateSql = "update " + this.TableName + " set " + string.Join(",", update) + " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=" + Data.SqlPrikaz.DateTimeToString(this.Obdobi);
                par.Add(new Data.VelmeZoOsCislo(os_cislo));
                par.Add(new Data.VelmeZoCisloPom(cislo_pom));

                Data.SqlPrikaz.ExecuteNonQuery(updateSql, true, par);
            }
        }

        #endregion

        #region Pomocné metody (soukromé)

        /// <summary>
        /// Converts a per-day rate into a monthly amount through _vypocetOPO_PodlePriplatku and
        /// writes that amount under the given column.
        /// </summary>
        protected void _updatePolozkyOPO(decimal os_cislo, Int16 cislo_pom, string sabl_table, decimal? sazba, string polozka)
        {
            decimal? sazba_over = this._vypocetOPO_PodlePriplatku(os_cislo, cislo_pom, sazba);          
            _updatePolozky(os_cislo, cislo_pom, sabl_table, sazba_over, polozka);
        }

        /// <summary>
        /// Multiplies the rate by the Prac count that PracdnySvatky returns for the span from
        /// Obdobi to Obdobi.PosledniDen().
        /// </summary>
        protected decimal? _vypocetOPO_PodlePriplatku(decimal os_cislo, Int16 cislo_pom, decimal? sazba)
        {
            // A missing rate gives null, and no day count is loaded.
            if (!sazba.HasValue)
                return null;
            AlriDor.Funkce.PracdnySvatky info = new AlriDor.Funkce.PracdnySvatky(os_cislo, cislo_pom, this.Obdobi.Value, this.Obdobi.Value.PosledniDen(), false);
            // A null Prac value counts as 0. For example, a Prac of 21 with a rate of 50 gives
            // 1050.
            return (decimal)info.Get().Prac.GetValueOrDefault() * sazba.Value;
        }

        /// <summary>
        /// Copies notes marked as permanent from the previous month into the current period,
        /// linking each one to the current template row.
        /// </summary>
        protected void _copyTrvalePoznamkyDoNaslObdobi(decimal os_cislo, Int16 cislo_pom, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // The copy runs only during initialization and is skipped during an update.
            if (aktualizace_incicializace == SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT.Inicializace)
            {
                // Joining with the template table for the current period supplies id_poz and faze
                // for the new note; if no template row exists yet, nothing is copied. Invalidated
                // notes (zneplatneno set) and non-permanent notes are excluded.
                string sql = "SELECT P.poznamka, P.trvala, P.datum_cas, P.resitel, P.uzivatel, P.mpt, S.id_poz, S.faze " +
                                 " FROM pt_s_poznamky P, " + this.TableName + " S where P.os_cislo=@os_cislo " +
                                 " and P.cislo_pom=@cislo_pom " +
                                 " and P.datum=" + Data.SqlPrikaz.DateTimeToString(this.Obdobi.Value.AddMonths(-1)) +
                                 " and P.os_cislo=S.os_cislo " +
                                 " and P.cislo_pom=S.cislo_pom " +
                                 " and S.datum= " + Data.SqlPrikaz.DateTimeToString(this.Obdobi.Value) +
                                 " and P.trvala=1 " +
                                 " and (P.zneplatneno is null or P.zneplatneno=0)";

                Data.ParametryPrikazu par = new Data.ParametryPrikazu() {
                    new Data.VelmeZoOsCislo(os_cislo),
                    new Data.VelmeZoCisloPom(cislo_pom)
                };

                // Each row becomes its own PoznamkaPT for the current period and is inserted at
                // once.
                using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, par))
                {

                    while (reader.Read())
                    {
                        // trvala counts as true when it is greater than 0, mpt only when it equals
                        // "a", and datum_cas is parsed from a 17-character string.
                        PoznamkaPT poz = new PoznamkaPT(os_cislo, cislo_pom, this.Obdobi.Value)
                        {
                            Poznamka = Data.GetNullOrData.GetString(reader, 0).SafeTrim(),
                            Trvala = Data.GetNullOrData.GetInt16(reader, 1, 0) > 0,
                            DatumCas = Data.GetNullOrData.GetDateTimeFromString17(reader, 2, default(DateTime)),
                            Resitel = Data.GetNullOrData.GetDecimal(reader, 3, 0),
                            Uzivatel = Data.GetNullOrData.GetString(reader, 4).SafeTrim(),
                            MPT = Data.GetNullOrData.GetString(reader, 5).SafeTrim() == "a",
                            IdPoz = Data.GetNullOrData.GetInt32(reader, 6, 0),
                            Faze = Data.GetNullOrData.GetInt16(reader, 7, 0)
                        };

                        poz.DbInsert();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Saturday tariff from the workplace attribute configured in the period settings
        /// and writes it to odmenysobotatarif.
        /// </summary>
        protected void _aktualizaceTarifuSobota(decimal os_cislo, Int16 cislo_pom)
        {
            OdmenySettingsPT settins = new OdmenySettingsPT(this.Obdobi.Value);
            Int16 cislo_atributu = settins.CisloVlastnostiTarifSobota;
            // StrDecNum turns the attribute text into a decimal; a null result is written as 0, so
            // the column is never left empty by this step.
            decimal? tarif = AlriDor.Funkce.F_String.StrDecNum(AlriDor.PracovniMista.PracMisto.AtributPM(os_cislo, cislo_pom, cislo_atributu, this.Obdobi.Value));
            _updatePolozky(os_cislo, cislo_pom, this.TableName, tarif ?? 0, "odmenysobotatarif");
        }

        /// <summary>
        /// Works the same way as the Saturday tariff, using the activity attribute and the
        /// aktivitatarif column.
        /// </summary>
        protected void _aktualizaceTarifuAktivita(decimal os_cislo, Int16 cislo_pom)
        {
            OdmenySettingsPT settins = new OdmenySettingsPT(this.Obdobi.Value);
            Int16 cislo_atributu = settins.CisloVlastnostiTarifAktivita;
            decimal? tarif = AlriDor.Funkce.F_String.StrDecNum(AlriDor.PracovniMista.PracMisto.AtributPM(os_cislo, cislo_pom, cislo_atributu, this.Obdobi.Value));
            _updatePolozky(os_cislo, cislo_pom, this.TableName, tarif ?? 0, "aktivitatarif");
        }

        #endregion

        /// <summary>
        /// Aktualizuje částky garance v šabloně
        /// </summary>
        public virtual void AktualizaceGarance()
        {
            // Both values come from Funkce.Garance and may be null; they are written as they are.
            decimal? castka;
            DateTime? garance_do;

            // Needs OsCislo, CisloPom and Obdobi to be set, since .Value is read on each of them.
            Funkce.Garance(OsCislo.Value, CisloPom.Value, Obdobi.Value, out castka, out garance_do);

            // Overwrites only the guarantee amount and end date in this employment's row for the
            // period; no other column changes.
            string sql = "update " + this.TableName + " set " +
                " garancecastka=@garancecastka, garancedatdo=@garancedatdo " +
                " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";

            Data.ParametryPrikazu par = new Data.ParametryPrikazu() {
                new Data.VelmeZo("garancecastka", System.Data.DbType.Decimal, castka),
                new Data.VelmeZo("garancedatdo", System.Data.DbType.Decimal, garance_do),
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, this.OsCislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, this.CisloPom),
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi),
                };

            Data.SqlPrikaz.ExecuteNonQuery(sql, true, par);
        }

        /// <summary>
        /// Aktualizuje hrubamzdafinal
        /// </summary>
        protected override void _aktualizaceHrubeMzdy(decimal os_cislo, Int16 cislo_pom)
        {
            // Gross wage is the pichacky total for codes whose ciselnik entry has zapoc_hruba = 1,
            // minus the total for codes with zapoc_hruba = -1; codes with any other flag are
            // ignored.
            Data.ParametryPrikazu par = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi.Value),
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
            };

            // ISNULL turns an empty sum into 0, so with no pichacky rows the result is 0 and not
            // null. For example, 30000 added and 2000 subtracted give 28000.
            Data.SqlPrikaz.ExecuteNonQuery("update " + TableName + " " +
                                           "set hrubamzdafinal = ( " +
                                           " (select ISNULL(sum(castka),0) from pichacky P, ciselnik C  " +
                                           " where P.os_cislo = @os_cislo and P.cislo_pom = @cislo_pom and P.datum = @datum " +
                                           " and P.kod = C.kod and P.datum = @datum " +
                                           " and C.zapoc_hruba = 1)" +
                                           " - " +
                                           " (select ISNULL(sum(castka),0) from pichacky P, ciselnik C  " +
                                           " where P.os_cislo = @os_cislo and P.cislo_pom = @cislo_pom and P.datum = @datum " +
                                           " and P.kod = C.kod and P.datum = @datum " +
                                           " and C.zapoc_hruba = -1 )) where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum", true, par);
        }

        /// <summary>
        /// Aktualizuje čisté mzdy
        /// </summary>
        protected override void _aktualizaceCisteMzdy(decimal os_cislo, Int16 cislo_pom)
        {
            // Uses the same pattern as the gross wage, driven by the zapoc_cista flag and writing
            // to cistamzda.
            Data.ParametryPrikazu par = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi.Value),
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
            };

            // Each subquery falls back to 0 on its own, so a net wage with only deductions comes
            // out negative.
            Data.SqlPrikaz.ExecuteNonQuery("update " + TableName + " " +
                                           "set cistamzda = ( " +
                                           " (select ISNULL(sum(castka),0) from pichacky P, ciselnik C where " +
                                           " P.os_cislo = @os_cislo and P.cislo_pom = @cislo_pom and P.datum = @datum" +
                                           " and P.kod = C.kod and P.datum = @datum " +
                                           " and C.zapoc_cista = 1)" +
                                           "- (select ISNULL(sum(castka),0) from pichacky P, ciselnik C where " +
                                           " P.os_cislo = @os_cislo and P.cislo_pom = @cislo_pom and P.datum = @datum" +
                                           "  and P.kod = C.kod  and P.datum = @datum " +
                                           " and C.zapoc_cista = -1)) where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum"
                                            , true, par);
        }

        protected override void _aktualizaceMzdyNaUcet(decimal os_cislo, Int16 cislo_pom)
        {
            Data.ParametryPrikazu par = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi.Value),
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
            };


            // Picks the pichacky amount tied to the payment marked as the default account
            // (vychozi_ucet = 'a'), matched on employee, code and document number.
            decimal castka = Data.SqlPrikaz.ExecuteScalar<decimal>("select P.castka " +
                                         " from platby L, pichacky P " +
                                         " where L.os_cislo = P.os_cislo " +
                                         "  and L.kod = P.kod and P.c_dokladu = L.c_dokladu " +
                                         " and L.os_cislo = @os_cislo " +
                                         " and P.cislo_pom=@cislo_pom " +
                                         " and P.datum = @datum " +
                                         " and L.vychozi_ucet = 'a'", 0, ref par);
            //Update tabulky
            _updatePolozky(os_cislo, cislo_pom, this.TableName, castka, "mzdanaucet");
        }


        /// <summary>
        /// Aktualizuje P.P.
        /// </summary>
        protected override void _aktualizacePP(decimal os_cislo, Int16 cislo_pom)
        {
            // The codes that count as pension contribution come from the period settings, so they
            // can differ from month to month.
            OdmenySettingsPT settings = new OdmenySettingsPT(Obdobi.Value);
            List<int> kody = settings.PPKody;

            //Spočítám pen. p.
            decimal? pp = Funkce.SumaPolozekZPichacek(os_cislo, cislo_pom, kody, Obdobi.Value);
            //Update tabulky
            _updatePolozky(os_cislo, cislo_pom, this.TableName, pp, "penzprip");
        }

        /// <summary>
        /// Sums the three listed codes from pichacky into priplateknoc.
        /// </summary>
        protected void _aktualizacePriplNocniSmena(decimal os_cislo, Int16 cislo_pom)
        {
            List<int> kody = new List<int>
            {
                261,
                264,
                268
            };
            //Spočítám
            decimal? pp = Funkce.SumaPolozekZPichacek(os_cislo, cislo_pom, kody, Obdobi.Value);
            //Update tabulky
            _updatePolozky(os_cislo, cislo_pom, this.TableName, pp, "priplateknoc");
        }


        /// <summary>
        /// Podle aktivních poměrů z jednotlivých pracovních míst
        /// </summary>
        /// <param name="obdobi">Porizovane obdobi</param>
        public override List<Tuple<Systemizace.StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            // Builds the list of employments to initialize from the workplaces that carry the
            // employee-template attribute in the given period, pairing each one with that
            // attribute's value.
            List<Tuple<Systemizace.StrPracPom, string>> pomery = new List<Tuple<Systemizace.StrPracPom, string>>();

            string vlastnost_hodnota = string.Empty;
            // Only the single attribute number from the period settings is requested, so each item
            // returned belongs to that attribute.
            PracovniMista.PracMistAtrib prmis_atrib = new PracovniMista.PracMistAtrib(null,
                new List<short> { new OdmenySettingsPT(obdobi).CisloVlastnostiProSablonuZamestnance },
                null,
                obdobi,
                null,
                false);

            List<PracovniMista.StrPracmistoVlastnost> atributy = prmis_atrib.AtributyList;
            // Copying into new objects and calling Distinct relies on the default equality of
            // StrPracmistoVlastnost to drop repeated workplace and value pairs.
            foreach (var item in atributy.Select(m =>
                new AlriDor.PracovniMista.StrPracmistoVlastnost()
                {
                    IdPracmist = m.IdPracmist,
                    CisPracmist = m.CisPracmist,
                    NazPracmist = m.NazPracmist,
                    Hodnota = m.Hodnota
                }
                )
                .Distinct()
                .ToList())
            {
                // Each workplace is queried on its own, so an employment found through two
                // workplaces appears twice, each time with that workplace's attribute value.
                vlastnost_hodnota = item.Hodnota;
                List<int> ids_prmis = new List<int>();
                ids_prmis.Add(item.IdPracmist);

                //Poměry ve vybraném období na mých...
                foreach (var pom in AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(ids_prmis, obdobi, true))
                {
                    DateTime den_nastup;
                    DateTime? den_ukonceni;

                    // Start and end dates are loaded per employment, separately from the query by
                    // workplace.
                    AlriDor.Funkce.Prac_pom.Get_datum_nastupu_ukonc(pom.OsCislo, pom.CisloPom, out den_nastup, out den_ukonceni);
                    // Keeps employments that overlap the period: they started by its last day and
                    // either have no end date or end on or after Obdobi. The explicit null check
                    // is needed because a comparison with null is false.
                    if (den_nastup <= obdobi.PosledniDen() && (den_ukonceni >= obdobi || !den_ukonceni.HasValue))
                    {
                        pomery.Add(Tuple.Create(pom, vlastnost_hodnota));

                    }
                }   
            }

            return pomery;
        }

        /// <summary>
        /// Applies the wage guarantee once per request and period. It returns false with a message
        /// when the guarantee was already applied or when wages already reach it; otherwise it
        /// inserts the top-up and returns true.
        /// </summary>
        public override bool UplatnitGaranci(int id_poz, out string mess, bool jalritor = false)
        {
            mess = string.Empty;
            // Refuses a second application while an active, non-superseded entry with DuvodGarance
            // exists.
            if (this.GaranceUzUplatnena())
            {
                mess = "Garance již byla uplatněna, pokud ji chcete změnit odstraňte záznam s důvodem '" + SablonaBaseJalritorPT.DuvodGarance + "' v položce Mimořádná odměna 340b";
                return false;
            }

            // The rows are ordered by potvrzeno, so the row with the lowest potvrzeno value is the
            // one read below.
            string sql = "select garancecastka, os_cislo, cislo_pom, faze, potvrzeno from " + this.TableName + " where id_poz=@id_poz and datum=@datum order by potvrzeno ";

            AlriDor.Data.ParametryPrikazu par = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("id_poz", System.Data.DbType.Int32, IdPoz),
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi)
            };

            decimal garance_puvodni = 0;
            decimal nav = 0;
            decimal snizeni = 0;
            decimal? castka_hrmz = null;
            short faze = 0;
            int potvrzeno = 0;

            // If no row matches, the original guarantee, faze and potvrzeno stay at 0 and the
            // ownership check is skipped.
            using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                if (reader.Read())
                {
                    garance_puvodni = Data.GetNullOrData.GetDecimal(reader, 0, 0);
                    decimal os_cislo2 = Data.GetNullOrData.GetDecimal(reader, 1, 0);
                    short cislo_pom2 = Data.GetNullOrData.GetInt16(reader, 2, -1);
                    faze = Data.GetNullOrData.GetInt16(reader, 3, 0);
                    potvrzeno = Data.GetNullOrData.GetInt32(reader, 4, 0);

                    // Throws when the row for this id_poz belongs to another employee or
                    // employment; a null cislo_pom is read as -1.
                    if ((os_cislo2 != this.OsCislo) || ((int?)cislo_pom2 != (int?)this.CisloPom))
                    {
                        throw new Exception("Garanci nelze aplikovat, osobní číslo nebo poměru neodpovídá id_požadavku");
                    }
                }
            }

            //Provedu kalkulace navýšení a snížení
            nav = 0;
            snizeni = 0;
            // CastkaProGaranci returns the current sum of guarantee items and sets the increase
            // and decrease from pending entries; a null sum fails the comparison below and leads
            // to the rejection message.
            castka_hrmz = this.CastkaProGaranci(potvrzeno, ref nav, ref snizeni);

            //Původní garance + nav - snižení
            if (castka_hrmz < (garance_puvodni + nav - snizeni))
            {
                // For a normal run the approval record is prepared first and the inserted entry
                // stays unconfirmed; with the jalritor flag the entry is inserted already
                // confirmed.
                if (!jalritor) this.ZaznamProSchvalovaniPrepare(this.IdPoz.Value, this.Obdobi.Value);

                // The entry is written as a manual pt_s_porizovani record on the garancedopocet
                // item, stamped with the current time and user.
                str_pt_s_porizovani pt_porr = new str_pt_s_porizovani();
                pt_porr.sablona = this.NameId;
                pt_porr.sablona_db_name = this.NameIdDb;
                pt_porr.os_cislo = this.OsCislo.Value;
                pt_porr.cislo_pom = this.CisloPom.Value;
                // Top-up = (original guarantee + increase - decrease) - current sum. For example,
                // (20000 + 1000 - 500) - 18000 = 2500.
                pt_porr.castka = (garance_puvodni + nav - snizeni) - castka_hrmz;
                pt_porr.datum = this.Obdobi.Value;
                pt_porr.duvod = DuvodGarance;
                pt_porr.id_poz = this.IdPoz.Value;
                pt_porr.faze = faze;
                pt_porr.polozka = "garancedopocet";
                // The entry is inserted as confirmed only when jalritor is true.
                pt_porr.potvrzeno = jalritor ? (short)1 : (short)0;
                pt_porr.datum_cas = DateTime.Now;
                pt_porr.user = Globals.User;
                pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.rucne, pt_porr);

                // The same top-up amount is also stored in the template's garancedopocet column.
                this.GaranceUplSet(pt_porr.castka);
            }
            else
            {
                // Reached when the current sum is at or above the target, or when it is null.
                mess = "Garanci nelze aplikovat, hrubá mzda je větší nebo rovna částce garance";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the sum of the template's guarantee columns for this request and period, and
        /// reports pending osohsrazky entries as the decrease and entries on the other guarantee
        /// items as the increase.
        /// </summary>
        protected virtual decimal? CastkaProGaranci(int potvrzeno,
            ref decimal navyseni,
            ref decimal snizeni)
        {
            // Fails early if IdPoz or Obdobi is not filled, before any SQL is built from them.
            this.TestNaplnenostiIdPozAObdobi();

            //Výčet pro garanci
            List<PolozkaPT> polozkyZapocetA1 = this.GetPolozkyZapocet1();
            // With no guarantee items defined, null is returned and the ref outputs stay as the
            // caller set them.
            if (polozkyZapocetA1.Count == 0)
                return null;

            string polzky_gar = string.Join(",", polozkyZapocetA1.Select(aa => aa.NameId));

            // Selects only the guarantee columns for the row with the given potvrzeno value.
            DataTable dta1 = Data.SqlPrikaz.ExecuteCommand("select " + polzky_gar + " from " + this.TableName +
                string.Format(" where id_poz={0} and datum={1} and potvrzeno={2}", IdPoz, Data.SqlPrikaz.DateTimeToString(Obdobi), potvrzeno));

            // A missing row is treated as an error and not as a zero sum.
            if (dta1.Rows.Count == 0)
            {
                throw new InvalidOperationException(string.Format("Sql příkaz nevrátil žádné řádky čtené podle {0} s hodnotou {1}", "IdPoz", IdPoz));
            }

            // Deductions are stored as positive numbers, so they are negated here to reduce the
            // row sum, and a null deduction becomes 0. For example, a base of 25000 and a
            // deduction of 1500 sum to 23500.
            if (dta1.Columns["osohsrazky"] != null && dta1.Rows[0]["osohsrazky"] != DBNull.Value)
                dta1.Rows[0]["osohsrazky"] = Convert.ToDecimal(dta1.Rows[0]["osohsrazky"]) * -1;
            else
                dta1.Rows[0]["osohsrazky"] = 0;

            // SumAllValuesInRow totals every selected column of the first row, including the
            // negated deduction.
            decimal suma = dta1.SumAllValuesInRow(0);

            //Navýšení
            Data.ParametryPrikazu par = new Data.ParametryPrikazu();
            // C# evaluates arguments left to right, so selectProGaranci replaces par before "ref
            // par" is passed; each query therefore runs with the parameters built for it.
            decimal snizeni1 = Data.SqlPrikaz.ExecuteScalar<decimal>(this.selectProGaranci(potvrzeno, polzky_gar, true, ref par), 0, ref par);
            decimal nav1 = Data.SqlPrikaz.ExecuteScalar<decimal>(this.selectProGaranci(potvrzeno, polzky_gar, false, ref par), 0, ref par);
            // The two totals are handed back through ref only after both queries succeed.
            navyseni = nav1;
            snizeni = snizeni1;

            return suma;
        }

        /// <summary>
        /// Builds a sum query over pt_s_porizovani for this request and period: the osohsrazky item
        /// alone when osoh is true, otherwise the listed guarantee items other than osohsrazky.
        /// </summary>
        private string selectProGaranci(int potvrzeno, string polozky_gar, bool osoh, ref Data.ParametryPrikazu par)
        {
            // A new parameter set replaces the caller's, so parameters from an earlier call do not
            // carry over.
            par = new Data.ParametryPrikazu() {
            new Data.VelmeZo("id_poz", System.Data.DbType.Int32, this.IdPoz),
            new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi)
            };

            // potvrzeno is an int and is formatted straight into the SQL; id_poz and datum are
            // bound as parameters.
            string snizeni1 = "SELECT SUM(P.castka) " +
                               " FROM pt_s_porizovani P " +
                               " WHERE P.id_poz = @id_poz " +
                               " AND P.zneplatneno = 0 " +
                               string.Format(" AND P.potvrzeno = {0} ", potvrzeno) +
                               " AND P.datum = @datum ";

            if (osoh)
            {
                snizeni1 += " AND P.polozka ='osohsrazky' ";
            }
            else
            {
                // The comma-separated item names are split back into an array and bound as the
                // single @polozky parameter.
                par.Add(new Data.VelmeZo("polozky", System.Data.DbType.String, polozky_gar.Split(',')));
                snizeni1 += " AND P.polozka IN (@polozky) " +
                            " AND P.polozka <>'osohsrazky' ";
            }
            // Only active entries whose reason has garance_no=1 and that no other entry points to
            // through id_nadriz count, so a superseded entry is left out.
            snizeni1 += " AND P.duvod IN (select duvod from pt_cis_duvodu where garance_no=1) " +
                        " AND NOT EXISTS(select * from pt_s_porizovani PP where PP.id_nadriz = P.id )";

            return snizeni1;
        }

        /// <summary>
        /// Do tabulky uloží položku štce guaranceDoPocet
        /// </summary>
        public virtual void GaranceUplSet(decimal? castka)
        {
            // Writes the amount into garancedopocet as a decimal; the final true argument is
            // passed on to _updatePolozky.
            _updatePolozky(OsCislo.Value, CisloPom.Value, TableName, castka, "garancedopocet", System.Data.DbType.Decimal, true);
        }

        /// <summary>
        /// TRUE pokud již byla garance uplatnněna
        /// </summary>
        protected virtual bool GaranceUzUplatnena()
        {
            // Counts active, non-superseded entries for this employment, period and request whose
            // reason is exactly DuvodGarance.
            string sql = "SELECT  count(*) " +
                         " FROM dbo.pt_s_porizovani P " +
                         " WHERE P.os_cislo=@os_cislo " +
                         " AND P.cislo_pom=@cislo_pom " +
                         " AND P.datum=@datum " +
                         " AND P.id_poz = @id_poz " +
                         " AND P.zneplatneno=0 " +
                         " AND P.duvod=@duvod " +
                         " AND NOT EXISTS(select * from pt_s_porizovani PP where PP.id_nadriz = P.id )";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu() {
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, this.OsCislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, this.CisloPom),
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi),
                new Data.VelmeZo("id_poz", System.Data.DbType.Int32, this.IdPoz),
                new Data.VelmeZo("duvod", System.Data.DbType.String, DuvodGarance) };

            int data = Data.SqlPrikaz.ExecuteScalar<int>(sql, 0, ref par);

            // Any count above zero means the guarantee is already applied.
            return (data > 0);
        }

        /// <summary>
        /// Aktualizuje
        /// </summary>
        protected virtual void AktualizacePodleKoduZPichacek(decimal os_cislo, Int16 cislo_pom, List<Tuple<int, string>> kod_polozka)
        {
            // Sums pichacky amounts per code for the employment and period, restricted to the
            // codes in kod_polozka.
            string sql = "select P.kod, sum(P.castka) " +
                         " from pichacky P " +
                         " where P.os_cislo=@os_cislo and P.cislo_pom=@cislo_pom " +
                         " and P.datum =@datum " +
                         " and P.kod in(" + string.Join(",", kod_polozka.Select(aa => aa.Item1)) + ") group by P.kod ";

            Data.ParametryPrikazu par = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi.Value),
                new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom)
            };


            using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (reader.Read())
                {
                    int kod = Data.GetNullOrData.GetInt32(reader, 0, 0);
                    decimal? castka = Data.GetNullOrData.GetDecimal(reader, 1);

                    // Maps each returned code back to its column; if a code is listed twice, the
                    // first pairing wins. Codes with no pichacky rows return nothing, so their
                    // columns are not updated.
                    string polozka = kod_polozka.Where(aa => aa.Item1 == kod).Select(aa => aa.Item2).FirstOrDefault();

                    // Only prispevekopo goes through the working-day calculation; every other
                    // column gets the summed amount as it is.
                    if (polozka == "prispevekopo")
                        this._updatePolozkyOPO(os_cislo, cislo_pom, TableName, castka, polozka);
                    else
                        this._updatePolozky(os_cislo, cislo_pom, TableName, castka, polozka);
                }
            }

        }

        /// <summary>
        /// Fixed pairs of pichacky codes and template columns, handed to
        /// AktualizacePodleKoduZPichacek.
        /// </summary>
        protected virtual void AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(decimal os_cislo, Int16 cislo_pom)
        {
            List<Tuple<int, string>> kod_polozka_prc = new List<Tuple<int, string>>()
            {
                Tuple.Create(217, "priplateksvatek"),
                Tuple.Create(215, "prescassvateksobota"),
                Tuple.Create(219, "priplateksvateksobota"),
                Tuple.Create(222, "priplateksone"),
            };

            this.AktualizacePodleKoduZPichacek(os_cislo, cislo_pom, kod_polozka_prc);
        }

        /// <summary>
        /// Získá hromadně parafu pro ID
        /// </summary>
        public void ParafaBulkOn(IEnumerable<int> ids)
        {
            // The check covers both an unset Obdobi and DateTime.MinValue, before any SQL runs.
            if (this.Obdobi == null || this.Obdobi == DateTime.MinValue)
            {
                throw new InvalidOperationException("Nenaplněná proměnná Obdobi");
            }

            // Only rows without an initial are changed, so rows already initialled by someone keep
            // their initial.
            string sql = "update " + this.TableName + " set parafa=@parafa, parafa_log=@cas, parafa_user=@user where id_poz in (@ids) and datum=@datum and parafa is null";

            // The initial belongs to the current user or to the person they stand in for; without
            // one the method throws and nothing is updated.
            string parafa = new ParafaPT(Globals.OsCisloAktUserNeboZastupovany).GetParafa();
            if (string.IsNullOrEmpty(parafa))
            {
                throw new Exception("Nelze získat parafu pro aktuálního uživatele");
            }

            // The time is stored as a 17-character string in parafa_log, together with the acting
            // user's name.
            Data.ParametryPrikazu par = new Data.ParametryPrikazu() {
                new Data.VelmeZo("parafa", System.Data.DbType.String, parafa),
                new Data.VelmeZo("ids", System.Data.DbType.Int32, ids),
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi),
                new Data.VelmeZo("cas", System.Data.DbType.String, AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now)),
                new Data.VelmeZoString("user", Globals.User)
            };

            Data.SqlPrikaz.ExecuteNonQuery(sql, true, par);
        }
        /// <summary>
        /// Odebere hromadně parafu pro ID
        /// </summary>
        public void ParafaBulkOff(IEnumerable<int> ids)
        {
            // Uses the same period check as ParafaBulkOn.
            if (this.Obdobi == null || this.Obdobi == DateTime.MinValue)
            {
                throw new InvalidOperationException("Nenaplněná proměnná Obdobi");
            }

            string parafa = new ParafaPT(Globals.OsCisloAktUserNeboZastupovany).GetParafa();
            if (string.IsNullOrEmpty(parafa))
            {
                throw new Exception("Nelze získat parafu pro aktuálního uživatele");
            }


            // Clears only rows whose initial matches the current user's, so rows initialled by
            // another person stay unchanged; the log time and user are updated on the cleared
            // rows.
            string sql = "update " + this.TableName + " set parafa=null, parafa_log = @cas, parafa_user=@user where id_poz in (@ids) and datum=@datum and parafa=@parafa";

            Data.ParametryPrikazu par = new Data.ParametryPrikazu() {
                new Data.VelmeZo("parafa", System.Data.DbType.String, parafa),
                new Data.VelmeZo("ids", System.Data.DbType.Int32, ids),
                new Data.VelmeZo("datum", System.Data.DbType.Date, this.Obdobi),
                new Data.VelmeZo("cas", System.Data.DbType.String, AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now)),
                new Data.VelmeZoString("user", Globals.User)
            };

            Data.SqlPrikaz.ExecuteNonQuery(sql, true, par);

        }
    }
}
