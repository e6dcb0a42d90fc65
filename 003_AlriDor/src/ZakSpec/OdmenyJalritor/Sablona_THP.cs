/*
 * Defines the "THP" reward template for the JALRITOR customer. It is set up like Sklad, but adds
 * its own editable 322 item and leaves out the OSOH pořádek, Saturday-reward, night, 260 and 262
 * items that Sklad adds. Constructors build the items first and then the header groups.
 * DoplneniPocatecnichDat adds only the 259 supplement and activity tariffs, with no automatic
 * deduction. Supplement codes from pichacky are mapped through a code-to-item list handed to
 * AktualizacePodleKoduZPichacek. PotvrzenaDoMezd passes six amount columns of confirmed rows on by
 * name.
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
    public class Sablona_THP : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Passes "THP" twice to the base with the place id and period, and builds the items before
        /// the header groups.
        /// </summary>
        public Sablona_THP(int? id_mista, DateTime? obdobi)
            : base("THP", "THP", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// Same setup as the other constructor, without a place or period.
        /// </summary>
        public Sablona_THP()
            : base("THP", "THP")
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }

        protected override void _polozky()
        {
            // Base items come first, and the items below follow in the order written.
            base._polozky();

            //11 - Zákl.mzda
            Polozky.Add(new PolozkaZaklMzda(this));

            //Osobni ohodnoceni
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            //Priplatky
            Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null });
            //Prispevek OPO
            Polozky.Add(new PolozkaOPOPT(this));
            //254 - Priplatek - Svátek
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            //255 - Priplatek pro SO a NE
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));

            //Aktivita
            Polozky.AddRange(new PolozkyAktivitaPT(this));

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

            // Editable amount written to payroll code 322. The odmenynabidkove column is also
            // selected by name in PotvrzenaDoMezd, so the two names must match.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "odmenynabidkove",
                Popisek = new VlastnostPopisek("322 - Odměny nabídkové odd"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(322),
                Typ = TypPolozkyEnum.EDITOVATELNA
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
            // Five groups replace any earlier ones. Unlike Sklad, no odmenysobota group is
            // created.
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
        /// After the base fill, only supplement 259 and the activity tariffs are filled in. This
        /// template writes no automatic OSOH deduction.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

            //Doplneni priplatku
            var pms = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                        new VelmeZo("datum", DbType.Date, Obdobi),
                    };
            // The validity filter treats a null plati_od or plati_do as open. Without GROUP BY,
            // the SUM returns one row even when nothing matches, and its null sum reads as 0. So
            // priplatekdoprava is set to 0 rather than left as the base fill had it.
            string sql = "select sum(castka)from priplatky where kod=259 " +
                " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                " and (plati_od<=@datum or plati_od is null) " +
                " and (plati_do>=@datum or plati_do is null) ";

            using (var dr = SqlPrikaz.ExecuteReader(sql, pms))
            {
                if (dr.Read())
                {
                    decimal castka = GetNullOrData.GetDecimal(dr, 0, 0);
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                }
            }

            //Doplnění aktivit
            _aktualizaceTarifuAktivita(os_cislo, cislo_pom);
        }

        /// <summary>
        /// Only the base update runs; THP adds no night-shift step.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }

        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);

            // These are the same code-to-item pairs that Sklad maps in its if/else chain, given
            // here as a list to AktualizacePodleKoduZPichacek.
            var kody = new List<Tuple<int, string>>()
            {
                new Tuple<int, string>(217, "priplateksvatek"),
                new Tuple<int, string>(215, "prescassvateksobota"),
                new Tuple<int, string>(219, "priplateksvateksobota"),
                new Tuple<int, string>(222, "priplateksone"),
                new Tuple<int, string>(772, "prispevekopo")
            };
            AktualizacePodleKoduZPichacek(os_cislo, cislo_pom, kody);
        }
        
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // Reads only confirmed rows for the given position and period. Compared with Sklad, it
            // omits osohporadek, odmenysobotacastka and beznemoc and adds odmenynabidkove. The
            // index given to each reader call must match that column's place in this select list.
            var sql = "select os_cislo, cislo_pom, prac_str, osohfinal, aktivitacastka, inventury, mimorodmenacelkem, odmenynabidkove, garancedopocet from " + TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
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
                    decimal? aktivitacastka = GetNullOrData.GetDecimal(dr, 4);
                    decimal? inventury = GetNullOrData.GetDecimal(dr, 5);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(dr, 6);
                    decimal? odmenynabidkove = GetNullOrData.GetDecimal(dr, 7);
                    decimal? garancedopocet = GetNullOrData.GetDecimal(dr, 8);

                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "aktivitacastka", aktivitacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenynabidkove", odmenynabidkove);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);
                }
            }
        }
    }
}
