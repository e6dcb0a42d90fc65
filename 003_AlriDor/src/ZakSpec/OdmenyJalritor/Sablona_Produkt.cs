/*
 * Builds the "Produkt" variant of SablonaBaseJalritorPT. Each constructor fills Polozky with the
 * column items, then builds SecondHeaderSeznam with the header groups those items use, then sets
 * ZakaznikZkratka. DoplneniPocatecnichDat adds to the base's initial fill: it sums kod 259 rows
 * from the priplatky table for one person at Obdobi and writes the sum into the priplatekdoprava
 * column of TableName. PotvrzenaDoMezd reads a confirmed row for an id_poz and date and passes
 * chosen amounts, one column name at a time, to OdmenyZapisPrepare. The other overrides defer to
 * the base class, and one of them runs a further surcharge update afterwards.
 */
using AlriDor;
using AlriDor.Data;
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// The item list matches Sablona_Projekt except for the first department item (fakturace here)
    /// and the header key and label produktoveodd / "Produkt odd.".
    /// </summary>
    public class Sablona_Produkt : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Both constructors run the same three steps. This one also hands id_mista and obdobi to
        /// the base, while the other uses the base's two-argument constructor.
        /// </summary>
        public Sablona_Produkt(int? id_mista, DateTime? obdobi) : base("Produkt", "Produkt", id_mista, obdobi)
        {
            // Items are added before the header list exists. _secondHeader then assigns a new
            // SecondHeaderSeznam, so anything put in it earlier does not survive.
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        public Sablona_Produkt() : base("Produkt", "Produkt")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// The base items are added first, so they come before the ones added here. The order of
        /// the Add and AddRange calls below is the order of the items in Polozky.
        /// </summary>
        protected override void _polozky()
        {
            base._polozky();
            Polozky.Add(new PolozkaZaklMzda(this));
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            // The object initializer runs after the constructor, so SecondHeader = null replaces
            // whatever header the item set for itself.
            Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null });
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            #region fakturace
            // An editable amount grouped under produktoveodd. Unlike premie, inventury and
            // ciloveodmeny, it is given no MzdyZapis.
            Polozky.Add(new PolozkaPT(this) // polozka 
            {
                NameId = "fakturace",
                Popisek = new VlastnostPopisek("Fakturace"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.produktoveodd,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            #endregion
            #region premie
            // SUMACNI, with the default VlastnostEditable instead of true, and written under code
            // 330 as SAZBA. PotvrzenaDoMezd passes it on only when premiekorekce is null or zero.
            Polozky.Add(new PolozkaPT(this) // polozka 
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                SecondHeader = SecondHeaderEnum.produktoveodd,
                Typ = TypPolozkyEnum.SUMACNI,
            });
            #endregion
            #region premiekorekce
            // Uses the same header key and the same code 330 as premie, so the correction sits in
            // the same group as the value it replaces.
            Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.produktoveodd, 330));
            #endregion
            #region inventury
            // No SecondHeader is set here, so the item keeps whatever PolozkaPT gives it by
            // default. It is IMPORTOVANA and written under code 335.
            Polozky.Add(new PolozkaPT(this) // polozka 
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
            #endregion
            #region ciloveodmeny
            // Same shape as inventury, but written under code 334 and checked by
            // DuvodValidationCiloveOdmenyPT.
            Polozky.Add(new PolozkaPT(this) // polozka 
            {
                NameId = "ciloveodmeny",
                Popisek = new VlastnostPopisek("Cílové odměny"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(334),
                Typ = TypPolozkyEnum.IMPORTOVANA,
                DuvodValidation = new DuvodValidationCiloveOdmenyPT()
            });
            #endregion
            // Appends every item the collection yields and keeps its internal order.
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
        /// Assigns a new collection on each call, then adds the entries in this order. Each Key is
        /// a value that items refer to through SecondHeader.
        /// </summary>
        protected override void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection();

            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.osoh,
                Popisek = "175-Osobní ohodnocení"
            });

            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.priplatky,
                Popisek = "Příplatky"
            });

            #region produktové
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.produktoveodd,
                Popisek = "Produktové odd."
            });
            #endregion
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.mimorodmena,
                Popisek = "Mimořádná odměna"
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.garance,
                Popisek = "Garance mzdy"
            });
        }

        /// <summary>
        /// Runs the base fill first and then sets priplatekdoprava. The date comes from the
        /// instance's Obdobi, not from a parameter. id_poz and aktualizace_incicializace are used
        /// only by the base.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);
            ParametryPrikazu parametry;
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZo("datum", System.Data.DbType.Date, Obdobi)
            };

            // Picks kod 259 rows for this os_cislo and cislo_pom whose validity covers the date. A
            // null plati_od or plati_do leaves that side open. Because of group by kod, no match
            // gives an empty result instead of one null sum, so the update is skipped. Example:
            // valid rows of 100 and 50 give 150.
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(@"select sum(castka) from priplatky where kod=259 "
                                                                        + " and os_cislo=@os_cislo and cislo_pom=@cislo_pom "
                                                                        + " and (plati_od<=@datum or plati_od is null) "
                                                                        + " and (plati_do>=@datum or plati_do is null) "
                                                                        + " group by kod "
                                                                        , parametry))
            {
                if (dr.Read())
                {
                    // A null sum reads as 0.
                    decimal castka = GetNullOrData.GetDecimal(dr, 0, 0);
                    // Writes the sum into the priplatekdoprava column of TableName for this
                    // person.
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                }
            }
        }

        /// <summary>
        /// Only delegates to the base and adds nothing of its own.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);

        }

        /// <summary>
        /// The base update runs first, then the further surcharge update runs for the same os_cislo
        /// and cislo_pom.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(os_cislo, cislo_pom);
        }
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // The table name is joined in from base.TableName, while id_poz and datum are bound as
            // parameters. Only rows with potvrzeno=1 and datum equal to obdobi match.
            string txtDotaz = @"select os_cislo, cislo_pom, prac_str, "
                              + @"osohfinal, premie, premiekorekce, inventury, ciloveodmeny, mimorodmenacelkem, garancedopocet "
                              + @"from " + base.TableName + " "
                              + @"where id_poz=@id_poz and potvrzeno=1 "
                              + @"and datum=@datum ";
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi)
            };
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(txtDotaz, parametry))
            {
                // The reader is advanced once, so the values of a single returned row are used. If
                // no row comes back, nothing is passed on.
                if (dr.Read())
                {
                    // Null key fields fall back to 0, 0 and an empty string, and prac_str is
                    // trimmed.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = Conversions.ToShort(GetNullOrData.GetInt16(dr, 1, 0));
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    // The amounts stay nullable, so a null column reaches OdmenyZapisPrepare as
                    // null.
                    decimal? osohFinal = GetNullOrData.GetDecimal(dr, 3);
                    decimal? premie = GetNullOrData.GetDecimal(dr, 4);
                    decimal? premieKorekce = GetNullOrData.GetDecimal(dr, 5);
                    decimal? inventury = GetNullOrData.GetDecimal(dr, 6);
                    decimal? ciloveOdmeny = GetNullOrData.GetDecimal(dr, 7);
                    decimal? mimorodmena = GetNullOrData.GetDecimal(dr, 8);
                    decimal? garance = GetNullOrData.GetDecimal(dr, 9);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohFinal);
                    // A set, nonzero premiekorekce replaces premie. Example: premie 2000 with
                    // premiekorekce 1500 passes only 1500. premiekorekce 0 or null with premie
                    // 2000 passes 2000. If both are zero or null, neither is passed.
                    if (premieKorekce.HasValue && premieKorekce.Value != 0)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", premieKorekce);
                    }
                    else
                    {
                        if (premie.HasValue && premie.Value != 0)
                        {
                            OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                        }
                    }

                    // These four, like osohfinal above, are passed on without a check, even when
                    // null. Each call names the column its value came from.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "ciloveodmeny", ciloveOdmeny);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmena);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garance);
                }
            }
        }
    }
}
