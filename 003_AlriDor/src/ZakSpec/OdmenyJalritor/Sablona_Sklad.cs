/*
 * Defines the "Sklad" reward template for the JALRITOR customer. It builds the item list and the
 * second-level header groups, fills starting values from the priplatky table, refreshes
 * supplements from the pichacky table and passes confirmed amounts on to OdmenyZapisPrepare. Both
 * constructors call _polozky and then _secondHeader, so every instance gets the same items and
 * groups. DoplneniPocatecnichDat runs the base fill first, then maps supplement codes to items,
 * updates tariffs and, outside SR, rebuilds the automatic OSOH pořádek deduction. PotvrzenaDoMezd
 * reads back columns whose names match item NameIds, so renaming an item means changing its select
 * too.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class Sablona_Sklad : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Passes "Sklad" twice to the base together with the place id and period, then builds the
        /// items before the header groups.
        /// </summary>
        public Sablona_Sklad(int? id_mista, DateTime? obdobi)
            : base("Sklad", "Sklad", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// Same item and header setup as the other constructor, without a place or period.
        /// </summary>
        public Sablona_Sklad()
            : base("Sklad", "Sklad")
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }

        protected override void _polozky()
        {
            // Base items are added first, so every item below follows them, and each later Add
            // keeps the order written here.
            base._polozky();

            //11 - Zákl.mzda
            Polozky.Add(new PolozkaZaklMzda(this));

            //Osobni ohodnoceni
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            // Editable amount written to payroll code 176 as a rate. Its numeric check takes the
            // OSOH pořádek deduction amount from a new OdmenySettingsPT, the same setting that
            // DoplneniPocatecnichDat uses for the automatic deduction record. The osohporadek
            // column is also selected by name in PotvrzenaDoMezd.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "osohporadek",
                Popisek = new VlastnostPopisek("OSOH Pořádek"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(176, TypHodnotyZapisMzdyPTEnum.SAZBA),
                Typ = TypPolozkyEnum.EDITOVATELNA,
                NumericValidation = new NumericValidationPT(new OdmenySettingsPT().OsohPoradekSrazka),
                DuvodValidation = new DuvodValidationPT(false, true)
            });

            //Prispevek OPO
            Polozky.Add(new PolozkaOPOPT(this));

            //Priplatky

            //254 - Priplatek - Svátek
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            //255 - Priplatek pro SO a NE
            Polozky.Add(new PolozkaPriplatekSoNePT(this));

            //260 - Věrnostní
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "priplatekvernostni",
                Popisek = new VlastnostPopisek("260 - Věrnostní"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.priplatky,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });

            //262 - Příplatek - Odbornost
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "priplatekodbornost",
                Popisek = new VlastnostPopisek("262 - Odbornost"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.priplatky,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });
            // One item covers the night supplement for all three codes in its label. Unlike the
            // 260 and 262 items, the priplatky loader in DoplneniPocatecnichDat never fills it,
            // because those codes are not in its IN list.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "priplateknoc",
                Popisek = new VlastnostPopisek("261, 264, 268 - Příplatek - Noc"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.priplatky,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });
            Polozky.Add(new PolozkaPriplatekDopravaPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            //Aktivita
            Polozky.AddRange(new PolozkyAktivitaPT(this));

            //Odměny sobota
            Polozky.AddRange(new PolozkyOdmenySobotaPT(this));

            //Vlastni mzda 
            //335 - Inventury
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
            //Bezna nemoc
            //341 - Beznemoc
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "beznemoc",
                Popisek = new VlastnostPopisek("341 - Beznemoc"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                MzdyZapis = new MzdyZapisPT(341),
                Typ = TypPolozkyEnum.IMPORTOVANA
            });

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

        protected override void _secondHeader()
        {
            // A new collection replaces any earlier groups, so a repeated call does not duplicate
            // them. Items name their group through a matching SecondHeaderEnum value, as the 260,
            // 262 and night items do with priplatky.
            SecondHeaderSeznam = new SecondHeaderCollection();
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.osoh,
                Popisek = "175-Osobní ohodnocení",
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.priplatky,
                Popisek = "Příplatky",
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.aktivita,
                Popisek = "Aktivita",
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.odmenysobota,
                Popisek = "336-Odměny sobota",
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.mimorodmena,
                Popisek = "Mimořádná odměna",
            });
            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.garance,
                Popisek = "Garance mzdy",
            });
        }

        /// <summary>
        /// Runs the base fill first and then overwrites selected items for one employee and
        /// employment number with values valid on Obdobi. It then refreshes the activity and
        /// Saturday tariffs and, unless the customer is SR, replaces the automatic OSOH pořádek
        /// deduction.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

            var pms = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                        new VelmeZo("datum", DbType.Date, this.Obdobi),
                    };

            // A row counts when Obdobi lies between plati_od and plati_do, and a null bound counts
            // as open. Grouping by kod yields one summed row per code: two valid 260 rows of 500
            // and 300 arrive as one row of 800. A code with no valid row returns nothing, so its
            // item keeps whatever the base fill left.
            var sql = "select sum(castka), kod from priplatky where kod in(772,260,259, 262) " +
                " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                " and (plati_od<=@datum or plati_od is null) " +
                " and (plati_do>=@datum or plati_do is null) " +
                " group by kod ";

            using (var dr = SqlPrikaz.ExecuteReader(sql, pms))
            {
                while (dr.Read())
                {
                    // A null sum reads as 0 here.
                    decimal castka = GetNullOrData.GetDecimal(dr, 0, 0);
                    int kod = GetNullOrData.GetInt32(dr, 1, 0);
                    if (kod == 259)
                    {
                        _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                    }
                    else if (kod == 260)
                    {
                        _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekvernostni");
                    }
                    else if (kod == 772)
                    {
                        // Code 772 goes through the OPO-specific update rather than
                        // _updatePolozky.
                        _updatePolozkyOPO(os_cislo, cislo_pom, TableName, castka, "prispevekopo");
                    }
                    else if (kod == 262)
                    {
                        _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekodbornost");
                    }
                }
            }

            // Both tariff updates run for every employee, whether or not the loop above found any
            // priplatky row.
            _aktualizaceTarifuAktivita(os_cislo, cislo_pom);
            _aktualizaceTarifuSobota(os_cislo, cislo_pom);

            if (!Zakaznik.IsSR())
            {
                // The old automatic row is removed first, matched on the fixed duvod text for this
                // employee and period. This way, repeated fills leave a single automatic deduction
                // instead of adding one per call.
                var delSql = "delete from pt_s_porizovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum and duvod=@duvod";
                var delParams = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                    new VelmeZo("datum", DbType.Date, Obdobi),
                    new VelmeZo("duvod",DbType.String, OSOHPoradekAutomatickaSrazkaText)
                };
                SqlPrikaz.ExecuteNonQuery(delSql, ref delParams, true);

                // The new record is booked against item osohsrazky with the configured deduction
                // amount. It is already confirmed (potvrzeno 1) in phase 1, stamped with the
                // current time and user, and inserted with the import source. Obdobi.Value throws
                // if the period is null.
                var strPorizovani = new str_pt_s_porizovani();
                strPorizovani.sablona = base.NameId;
                strPorizovani.os_cislo = os_cislo;
                strPorizovani.cislo_pom = cislo_pom;
                strPorizovani.castka = new OdmenySettingsPT().OsohPoradekSrazka;
                strPorizovani.datum = Obdobi.Value;
                strPorizovani.duvod = OSOHPoradekAutomatickaSrazkaText;
                strPorizovani.id_poz = id_poz;
                strPorizovani.faze = 1;
                strPorizovani.polozka = "osohsrazky";
                strPorizovani.potvrzeno = 1;
                strPorizovani.datum_cas = DateTime.Now;
                strPorizovani.user = Globals.User;
                pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.import, strPorizovani);
            }
        }

        /// <summary>
        /// After the base update from time records, the night-shift supplement is refreshed.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
            _aktualizacePriplNocniSmena(os_cislo, cislo_pom);
        }
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);

            // Sums pichacky amounts per code for the exact day Obdobi and for only five codes.
            // Each code then maps to one item, as the branch comments below note.
            var sql = "select P.kod, sum(P.castka) " +
            " from pichacky P " +
            " where P.os_cislo=@os_cislo and P.cislo_pom=@cislo_pom " +
            " and P.datum =@datum " +
            " and P.kod in(215, 217, 219, 222, 772) group by P.kod ";
            var pms = new ParametryPrikazu()
                    {
                        new VelmeZo("datum", DbType.Date, Obdobi.Value),
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),                        
                    };
            using (var dr = SqlPrikaz.ExecuteReader(sql, pms))
            {
                while (dr.Read())
                {
                    int kod = GetNullOrData.GetInt32(dr, 0, 0);
                    // Read as nullable, so a null sum is passed on as null, not turned into 0 as
                    // in the priplatky loader.
                    decimal? castka = GetNullOrData.GetDecimal(dr, 1);
                    // The empty name stays only for a code that no branch handles, and the IN list
                    // keeps such codes out.
                    string polozka = "";
                    //prace o svatku ve vsedni den
                    if (kod == 217)
                    {
                        polozka = "priplateksvatek";
                    }
                    //prace o sobote
                    else if (kod == 215)
                    {
                        polozka = "prescassvateksobota";
                    }
                    //prace o svatku v sobotu
                    else if (kod == 219)
                    {
                        polozka = "priplateksvateksobota";
                    }
                    //NE
                    else if (kod == 222)
                    {
                        polozka = "priplateksone";
                    }
                    //Prispevek OPO
                    else if (kod == 772)
                    {
                        polozka = "prispevekopo";
                    }
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, polozka);
                }
            }
        }
        
        /// <summary>
        /// The same text serves as duvod both for deleting and for inserting the automatic
        /// deduction. If it changes, rows made with the old text would no longer be matched by the
        /// delete.
        /// </summary>
        public static string OSOHPoradekAutomatickaSrazkaText
        {
            get
            {
                return "pořádek-automatická srážka";
            }
        }

        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // Reads only confirmed rows of this template's table for the given position and
            // period. Each of the eight amount columns is passed by name, with its nullable value,
            // to OdmenyZapisPrepare. The index given to each reader call must match that column's
            // place in the select list.
            var sql = "select os_cislo, cislo_pom, prac_str, osohfinal, osohporadek, aktivitacastka, inventury, odmenysobotacastka, beznemoc, mimorodmenacelkem, garancedopocet from " + TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum";
            var pms = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("datum", DbType.Date, obdobi)
            };
            using (var dr = SqlPrikaz.ExecuteReader(sql, pms))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, 0);
                    // A null prac_str becomes an empty string before trimming.
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    decimal? osohfinal = GetNullOrData.GetDecimal(dr, 3);
                    decimal? osohporadek = GetNullOrData.GetDecimal(dr, 4);
                    decimal? aktivitacastka = GetNullOrData.GetDecimal(dr, 5);
                    decimal? inventury = GetNullOrData.GetDecimal(dr, 6);
                    decimal? odmenysobotacastka = GetNullOrData.GetDecimal(dr, 7);
                    decimal? beznemoc = GetNullOrData.GetDecimal(dr, 8);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(dr, 9);
                    decimal? garancedopocet = GetNullOrData.GetDecimal(dr, 10);

                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohporadek", osohporadek);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "aktivitacastka", aktivitacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenysobotacastka", odmenysobotacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "beznemoc", beznemoc);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);
                }
            }
        }
    }
}
