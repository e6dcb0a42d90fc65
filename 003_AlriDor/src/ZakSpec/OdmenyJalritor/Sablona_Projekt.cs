/*
 * Builds the "Projekt" variant of SablonaBaseJalritorPT. Both constructors first add the column
 * items to Polozky, then create SecondHeaderSeznam with the groups the items point at, and finally
 * set ZakaznikZkratka. DoplneniPocatecnichDat extends the base's initial fill with the kod 259 sum
 * from priplatky, valid at Obdobi, stored as priplatekdoprava. PotvrzenaDoMezd loads a confirmed
 * row for an id_poz and date and forwards its amounts, named by column, to OdmenyZapisPrepare. The
 * remaining overrides call the base, and one follows it with an extra surcharge update.
 */
using AlriDor;
using AlriDor.Data;
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Mirrors Sablona_Produkt except for obratpokorekci as the first department item and the
    /// projektoveodd header labelled "Projekt odd.".
    /// </summary>
    public class Sablona_Projekt : SablonaBaseJalritorPT
    {
        /// <summary>
        /// The same three steps as the parameterless constructor. Here id_mista and obdobi are also
        /// given to the base.
        /// </summary>
        public Sablona_Projekt(int? id_mista, DateTime? obdobi) : base("Projekt", "Projekt", id_mista, obdobi)
        {
            // Items are added first. _secondHeader afterwards replaces SecondHeaderSeznam with a
            // fresh collection.
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        public Sablona_Projekt() : base("Projekt", "Projekt")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// Calling the base first puts its items ahead of these. The call order below sets the item
        /// order in Polozky.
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
            // The initializer runs after the item's constructor, so setting SecondHeader to null
            // overrides any header the item chose for itself.
            Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null });
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            #region obratpokorekci
            // An editable amount under projektoveodd, with no MzdyZapis, unlike premie, inventury
            // and ciloveodmeny.
            Polozky.Add(new PolozkaPT(this) // polozka 
            {
                NameId = "obratpokorekci",
                Popisek = new VlastnostPopisek("Obrat po korekci"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.projektoveodd,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false, true)
            });
            #endregion
            #region premie
            // SUMACNI with a default VlastnostEditable, written under code 330 as SAZBA. It is
            // forwarded in PotvrzenaDoMezd only if premiekorekce is null or zero.
            Polozky.Add(new PolozkaPT(this) // polozka 
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                SecondHeader = SecondHeaderEnum.projektoveodd,
                Typ = TypPolozkyEnum.SUMACNI,
            });
            #endregion
            #region premiekorekce
            // Shares header key projektoveodd and code 330 with premie, keeping the correction
            // next to the value it overrides.
            Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.projektoveodd, 330));
            #endregion
            #region inventury
            // No SecondHeader is set, so the default from PolozkaPT applies. It is IMPORTOVANA,
            // under code 335.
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
            // Like inventury, but under code 334 and with DuvodValidationCiloveOdmenyPT as its
            // check.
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
            // Every item of the collection is appended in the collection's own order.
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
        /// Each call builds a new collection and adds the entries in the order shown. The Key
        /// values are the ones items reference through SecondHeader.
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

            #region projektové
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.projektoveodd,
                Popisek = "Projekt odd."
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
        /// The base fill runs first, then priplatekdoprava is set. The date is the instance's
        /// Obdobi, and id_poz and aktualizace_incicializace only reach the base.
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

            // Sums kod 259 rows for this os_cislo and cislo_pom whose plati_od and plati_do span
            // the date, where null means unbounded. With group by kod, no match returns no row, so
            // nothing is updated. Example: rows of 200 and 30 in range yield 230.
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(@"select sum(castka) from priplatky where kod=259 "
                                                                        + " and os_cislo=@os_cislo and cislo_pom=@cislo_pom "
                                                                        + " and (plati_od<=@datum or plati_od is null) "
                                                                        + " and (plati_do>=@datum or plati_do is null) "
                                                                        + " group by kod "
                                                                        , parametry))
            {
                if (dr.Read())
                {
                    // A null sum becomes 0.
                    decimal castka = GetNullOrData.GetDecimal(dr, 0, 0);
                    // Stores the sum in the priplatekdoprava column of TableName for this person.
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                }
            }
        }

        /// <summary>
        /// Passes straight through to the base.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);

        }

        /// <summary>
        /// Runs the base update, then the extra surcharge update for the same person.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(os_cislo, cislo_pom);
        }
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // base.TableName is concatenated into the text, and id_poz and datum are parameters.
            // Only rows with potvrzeno=1 and datum equal to obdobi are selected.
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
                // A single Read means one returned row is used. If there are no rows, no value is
                // forwarded.
                if (dr.Read())
                {
                    // os_cislo and cislo_pom default to 0 and prac_str to an empty string, which
                    // is then trimmed.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = Conversions.ToShort(GetNullOrData.GetInt16(dr, 1, 0));
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    // The amounts are read as nullable, so null columns are forwarded as null.
                    decimal? osohFinal = GetNullOrData.GetDecimal(dr, 3);
                    decimal? premie = GetNullOrData.GetDecimal(dr, 4);
                    decimal? premieKorekce = GetNullOrData.GetDecimal(dr, 5);
                    decimal? inventury = GetNullOrData.GetDecimal(dr, 6);
                    decimal? ciloveOdmeny = GetNullOrData.GetDecimal(dr, 7);
                    decimal? mimorodmena = GetNullOrData.GetDecimal(dr, 8);
                    decimal? garance = GetNullOrData.GetDecimal(dr, 9);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohFinal);
                    // A nonzero premiekorekce wins over premie. Example: premie 900 and
                    // premiekorekce 700 forward 700. premiekorekce null with premie 900 forwards
                    // 900. Zero or null in both forwards nothing.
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

                    // Forwarded without a check, null included, as osohfinal is. The string names
                    // the source column.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "ciloveodmeny", ciloveOdmeny);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmena);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garance);
                }
            }
        }
    }
}
