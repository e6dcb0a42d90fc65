/*
 * Configures the "KS" template for the JALRITOR customer. It builds an ordered list of amount
 * items with six header groups, fills starting values from the database, and passes confirmed
 * values on through OdmenyZapisPrepare. Both constructors run the base constructor, then _polozky
 * and _secondHeader, and set ZakaznikZkratka last. DoplneniPocatecnichDat runs the base fill, sums
 * priplatky code 259 into priplatekdoprava, and then calls _aktualizaceTarifuSobota,
 * _aktualizaceDispeceri and _aktualizacePausalniKompenzOdecet in that order. _aktualizacePriplatku
 * adds pichacky sums for four codes to their items, and PotvrzenaDoMezd reads confirmed rows of
 * TableName and writes six of their columns.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Data;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Template registered under code "KS". Every item is constructed with this instance, and all
    /// the SQL below reads or writes the table named by TableName.
    /// </summary>
    public class Sablona_KS : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Items and header groups are built right after the base constructor, so Polozky and
        /// SecondHeaderSeznam are filled before any data method is called on the instance.
        /// </summary>
        public Sablona_KS(int? id_mista, DateTime? obdobi) : base("KS", "Koupelnová studia", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Same setup without a place or period. The methods below read Obdobi.Value, so Obdobi
        /// must have a value before they run, or the Value access throws InvalidOperationException.
        /// </summary>
        public Sablona_KS() : base("KS", "Koupelnová studia")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Base items are added first, then the KS-specific ones, then the shared PT collections,
        /// all appended to Polozky in the order written.
        /// </summary>
        protected override void _polozky()
        {
            // Bounds used only by the NumericValidationPT of odecetzakazkypresppm. A value from
            // -100000 to 100000 is allowed there.
            int OSMIN = -100000, OSMAX = 100000;
            // Must run before the Add calls below so that the base items come ahead of the KS
            // items in Polozky.
            base._polozky();
            Polozky.Add(new PolozkaZaklMzda(this));
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekDopravaPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            // Among the custom items, only inventury and premie carry a MzdyZapisPT, with 335 and
            // 332. The label shows the same 335.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "inventury",
                Popisek = new VlastnostPopisek("335 - Inventury"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(335),
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // From here on, items are tagged SecondHeaderEnum.premieks, which _secondHeader labels
            // "Prémie KS". Inventury above has no SecondHeader set.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vynos",
                Popisek = new VlastnostPopisek("Výnos"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "podporasortimentu",
                Popisek = new VlastnostPopisek("Podpora sortimentu"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "doprodej",
                Popisek = new VlastnostPopisek("Doprodej"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vyprodej",
                Popisek = new VlastnostPopisek("Výprodej"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "motivaceprodobjednavky",
                Popisek = new VlastnostPopisek("Motivace - prodejní objednávky"),
                Editable = new VlastnostEditable(true),
                Width = new VlastnostWidth(),
                Visible = new VlastnostVisible(true),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // The only custom item that is both hidden and not editable. It is still typed
            // IMPORTOVANA like its neighbours.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "motivacenadzasob",
                Popisek = new VlastnostPopisek("Motivace - nadzásob"),
                Editable = new VlastnostEditable(false),
                Width = new VlastnostWidth(),
                Visible = new VlastnostVisible(false),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // Of the EDITOVATELNA items that follow, all but dispeceriodecet carry
            // DuvodValidationPT(false, true).
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiekolektivnivks",
                Popisek = new VlastnostPopisek("Kolektivní prémie VKS"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiezakazkyarchitekti",
                Popisek = new VlastnostPopisek("Prémie VKS ze zakázek - architekti"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "developerskeakcenarok",
                Popisek = new VlastnostPopisek("Developerské akce - nárok"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "devakceuplodlozenych",
                Popisek = new VlastnostPopisek("Developerské akce - uplatněné z odložených"),
                Editable = new VlastnostEditable(true),
                Width = new VlastnostWidth(),
                Visible = new VlastnostVisible(true),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "devakceodlozzustatek",
                Popisek = new VlastnostPopisek("Developerské akce odloženo - zůstatek"),
                Editable = new VlastnostEditable(true),
                Width = new VlastnostWidth(),
                Visible = new VlastnostVisible(true),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            // Uses the parameterless VlastnostEditable instead of an explicit true or false, and
            // has no DuvodValidationPT, unlike the other editable items.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "dispeceriodecet",
                Popisek = new VlastnostPopisek("Odečet dispečeři"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vizualizacenarokcelkem",
                Popisek = new VlastnostPopisek("Vizualizace nárok Celkem"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            // The only item with a NumericValidationPT. Its range is bounded by OSMIN and OSMAX
            // from the top of this method.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "odecetzakazkypresppm",
                Popisek = new VlastnostPopisek("Odečet za zakázky přes PPM"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true),
                NumericValidation = new NumericValidationPT(OSMIN, OSMAX)
            });
            // An imported item placed between editable ones. Typ is set per item, not per position
            // in the list.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "prodejoutlet",
                Popisek = new VlastnostPopisek("Prodej z Outletu"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "objektoverabaty",
                Popisek = new VlastnostPopisek("Objektové rabaty"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieks,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            // First of three SUMACNI items. They close the premieks group, and premie is the last
            // of them.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiekompenzpausal",
                Popisek = new VlastnostPopisek("Prémie před odečtem kompenzačního paušálního odpočtu"),
                Editable = new VlastnostEditable(),
                Width = new VlastnostWidth(),
                Visible = new VlastnostVisible(true),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.SUMACNI,
                SecondHeader = SecondHeaderEnum.premieks
            });
            // Its value is written by _aktualizacePausalniKompenzOdecet during
            // DoplneniPocatecnichDat, from OdmenySettingsPT for the period.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "pausalnikompenzodecet",
                Popisek = new VlastnostPopisek("Paušální kompenzační odpočet"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.SUMACNI,
                SecondHeader = SecondHeaderEnum.premieks
            });
            // Not editable. PotvrzenaDoMezd passes its column on only when it holds a nonzero
            // value.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.SUMACNI,
                SecondHeader = SecondHeaderEnum.premieks,
                MzdyZapis = new MzdyZapisPT(332)
            });
            // Shared collections are appended with AddRange and single items with Add. Their order
            // here continues the order of Polozky.
            Polozky.AddRange(new PolozkyOdmenySobotaPT(this));
            Polozky.AddRange(new PolozkyMimoOdmenyPT(this));
            Polozky.Add(new PolozkaGaranceDopocetPT(this));
            Polozky.AddRange(new PolozkyHrubaCistaNaUcetMzdaPT(this));
            Polozky.AddRange(new PolozkyGarancePT(this));
            Polozky.Add(new PolozkaPenzPripPT(this));
            Polozky.Add(new PolozkaPoznamkaPT(this));
            Polozky.Add(new PolozkaPoznamkaMPT(this));
            Polozky.AddRange(new PolozkyKatGrupovaniPT(this));
            Polozky.AddRange(new PolozkyParafaPT(this));
        }
        /// <summary>
        /// Assigns a fresh SecondHeaderCollection on each call, so calling it again replaces the
        /// six groups instead of adding duplicates.
        /// </summary>
        protected override void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection();
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.osoh, Popisek = "175-Osobní ohodnocení" });
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.priplatky, Popisek = "Příplatky" });
            // The group that the custom items from vynos to premie are tagged with.
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.premieks, Popisek = "Prémie KS" });
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.odmenysobota, Popisek = "336-Odměny sobota" });
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.mimorodmena, Popisek = "Mimořádná odměna" });
            SecondHeaderSeznam.Add(new SecondHeader() { Key = SecondHeaderEnum.garance, Popisek = "Garance mzdy" });
        }
        /// <summary>
        /// Base filling runs first. The KS steps below then overwrite or add item values for the
        /// same person and relation.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);
            // Obdobi doubles as the reference date for checking validity of the priplatky rows.
            var parametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("datum", DbType.Date, Obdobi)
            };
            // Sums amounts of code 259 valid on Obdobi, with a null plati_od or plati_do treated
            // as open-ended. Grouping by the single code gives at most one row: rows of 500 and
            // 300 become one row of 800. With no matching row, priplatekdoprava is not updated
            // here.
            using (var reader = SqlPrikaz.ExecuteReader("select sum(castka), kod from priplatky where kod=259 " +
                " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                " and (plati_od<=@datum or plati_od is null) " +
                " and (plati_do>=@datum or plati_do is null) " +
                " group by kod", parametry))
            {
                while (reader.Read())
                {
                    // A null sum is read as zero, so an existing but empty group writes 0.
                    decimal castka = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                }
            }
            // These three updates run after the priplatky step, in this fixed order, each through
            // its own query.
            _aktualizaceTarifuSobota(os_cislo, cislo_pom);
            _aktualizaceDispeceri(os_cislo, cislo_pom);
            _aktualizacePausalniKompenzOdecet(os_cislo, cislo_pom);
        }
        /// <summary>
        /// Recomputes sazba_disp for the whole period from the stred table. os_cislo and cislo_pom
        /// are accepted but not used in the queries.
        /// </summary>
        private void _aktualizaceDispeceri(decimal os_cislo, short cislo_pom)
        {
            var parametry = new ParametryPrikazu
            {
                new VelmeZo("datum", DbType.Date, Obdobi)
            };
            // Clears sazba_disp on every row of the period first. A centre that no longer has a
            // usable priznaky then keeps null instead of an old rate.
            SqlPrikaz.ExecuteNonQuery("update " + TableName + " set sazba_disp=null where datum=@datum", true, parametry);
            // Selects centres whose validity overlaps the period. A null plati_od or plati_do
            // counts as open, so a centre ending on the first day of the period still qualifies.
            var sql = "select str, priznaky from stred where priznaky is not null and (plati_do>=@od or plati_do is null)" +
                " and (plati_od<=@do or plati_od is null) ";
            // The window runs from Obdobi to the value PosledniDen() returns for it. Both use
            // Obdobi.Value, which needs a set period.
            parametry = new ParametryPrikazu
            {
                new VelmeZo("od", DbType.Date, Obdobi),
                new VelmeZo("do", DbType.Date, Obdobi.Value.PosledniDen())
            };
            using (var reader = SqlPrikaz.ExecuteReader(sql, parametry))
            {
                while (reader.Read())
                {
                    // Both columns are trimmed before use. The kmen_str match in the update
                    // therefore uses the trimmed centre string.
                    string kmen_str = GetNullOrData.GetString(reader, 0).SafeTrim();
                    string priznaky = GetNullOrData.GetString(reader, 1).SafeTrim();
                    // Blank or missing priznaky leaves that centre's rows at the null set above.
                    if(!string.IsNullOrEmpty(priznaky))
                    {
                        // Only priznaky that StrDecNum turns into a number become a rate.
                        // Otherwise the row is skipped.
                        decimal? sazba = F_String.StrDecNum(priznaky);
                        if (sazba.HasValue)
                        {
                            var parametry_up = new ParametryPrikazu
                            {
                                new VelmeZo("kmen_str", DbType.String, kmen_str),
                                new VelmeZo("datum", DbType.Date, Obdobi),
                                new VelmeZo("sazba", DbType.Decimal, sazba)
                            };
                            // Writes the rate to every row of the period with this kmen_str. If
                            // centres repeat, a later row overwrites an earlier one.
                            SqlPrikaz.ExecuteNonQuery("update " + TableName + " set sazba_disp=@sazba where datum=@datum and" +
                                " kmen_str=@kmen_str", true, parametry_up);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the flat compensation value from the period settings into pausalnikompenzodecet
        /// for this person and relation.
        /// </summary>
        private void _aktualizacePausalniKompenzOdecet(decimal os_cislo, short cislo_pom)
        {
            var opt = new OdmenySettingsPT(Obdobi.Value);
            // An unset setting becomes 0 through GetValueOrDefault, so the item is always written,
            // with 0 when nothing is configured.
            var cislo = opt.Pausalnikompenzodecet.GetValueOrDefault();
            _updatePolozky(os_cislo, cislo_pom, TableName, cislo, "pausalnikompenzodecet");
        }
        /// <summary>
        /// Adds nothing beyond the base implementation.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }
        /// <summary>
        /// Base allowance handling runs first. This then writes four extra items from pichacky for
        /// the period date.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            // The IN list limits kod to 215, 217, 219 and 222. Grouping gives one summed row per
            // code that has records on that date.
            var SQLtext = "select P.kod, sum(P.castka) " +
                " from pichacky P " +
                " where P.os_cislo=@os_cislo and P.cislo_pom=@cislo_pom " +
                " and P.datum =@datum " +
                " and P.kod in(215, 217, 219, 222) " +
                "group by P.kod ";
            var parametry = new ParametryPrikazu {
                new VelmeZo("datum", DbType.Date, Obdobi.Value),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom) };
            // A code with no pichacky rows returns no row, so its item is not updated by this
            // method.
            using (var reader = SqlPrikaz.ExecuteReader(SQLtext, parametry))
            {
                while (reader.Read())
                {
                    // A null sum becomes zero. For example, two code 217 rows of 100 and 150 give
                    // 250, written to priplateksvatek.
                    int kod = GetNullOrData.GetInt32(reader, 0, 0);
                    decimal castka = GetNullOrData.GetDecimal(reader, 1, decimal.Zero);
                    // The query only returns the four listed codes, so one of the assignments
                    // below always sets name_id before _updatePolozky.
                    var name_id = "";
                    if (kod == 217) name_id = "priplateksvatek";
                    if (kod == 215) name_id = "prescassvateksobota";
                    if (kod == 219) name_id = "priplateksvateksobota";
                    if (kod == 222) name_id = "priplateksone";
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, name_id);
                }
            }
        }
        /// <summary>
        /// Reads the confirmed rows (potvrzeno=1) for one id_poz and date, and hands each selected
        /// column to OdmenyZapisPrepare one value at a time.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // Column order sets the reader indexes used below: 0 is os_cislo and 9 is
            // garancedopocet.
            string sql = "select os_cislo, cislo_pom, prac_str, osohfinal, inventury, premie, " +
                "odmenysobotacastka, mimorodmenacelkem, id_poz, garancedopocet from " + TableName +
                " where id_poz=@id_poz and potvrzeno=1 " +
                " and datum=@datum ";
            var parametry = new ParametryPrikazu
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("datum", DbType.Date, obdobi)
            };
            // Each confirmed row produces up to six OdmenyZapisPrepare calls, one per value
            // column.
            using (var reader = SqlPrikaz.ExecuteReader(sql, parametry))
            {
                while (reader.Read())
                {
                    // Key columns fall back to zero and an empty prac_str when null. Amount
                    // columns are read as nullable values.
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
                    string prac_str = GetNullOrData.GetString(reader, 2, "").Trim();
                    decimal? osohfinal = GetNullOrData.GetDecimal(reader, 3);
                    decimal? inventury = GetNullOrData.GetDecimal(reader, 4);
                    decimal? premie = GetNullOrData.GetDecimal(reader, 5);
                    decimal? odmenysobotacastka = GetNullOrData.GetDecimal(reader, 6);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(reader, 7);
                    // Index 8 (id_poz) is not read. The id_poz parameter is passed on instead.
                    decimal? garancedopocet = GetNullOrData.GetDecimal(reader, 9);
                    // osohfinal, inventury, odmenysobotacastka, mimorodmenacelkem and
                    // garancedopocet are passed on even when null or zero.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);
                    // HasValue is needed because a lifted != with a null operand is true. Without
                    // it, a null premie would pass this test.
                    if(premie.HasValue && premie != 0.00M)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                    }
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenysobotacastka", odmenysobotacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);
                }
            }
        }
    }
}
