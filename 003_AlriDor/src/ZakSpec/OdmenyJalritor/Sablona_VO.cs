/*
 * Builds the "VO" template for the customer abbreviated JALRITOR. It creates an ordered list of
 * item definitions (Polozky), the second-level header groups those items point to, and the data
 * steps for the template's table. Construction fills the items, then the header groups, then sets
 * the customer abbreviation. DoplneniPocatecnichDat and _aktualizacePriplatku run the base steps
 * first and then write template-specific amounts into columns named by NameId. PotvrzenaDoMezd
 * reads a confirmed row from TableName and passes each amount column, by name, to
 * OdmenyZapisPrepare. It writes either premiekorekce or premie, never both.
 */
using AlriDor.Data;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Web.UI;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Specialises SablonaBaseJalritorPT. The NameId strings used here are the same strings used as
    /// column names in PotvrzenaDoMezd's query, for example "premie", "inventury" and
    /// "garancedopocet".
    /// </summary>
    public class Sablona_VO : SablonaBaseJalritorPT
    {

        /// <summary>
        /// Passes "VO" twice, plus the place id and period, to the base. Either argument may be
        /// null, and the base decides what that means.
        /// </summary>
        public Sablona_VO
            (
            int? id_mista
            , DateTime? obdobi
            ) : base("VO", "VO", id_mista, obdobi)
        {
            // The item list is built first and the header groups second. Both are this class's
            // overrides, called while the instance is being constructed.
            _polozky();
            _secondHeader();
            // Set after both lists are built; the overrides shown here do not read it.
            ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Without a place or period, this constructor performs the same three setup steps as the
        /// other one.
        /// </summary>
        public Sablona_VO() : base("VO", "VO")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Appends to the list that the base call fills. The order of the Add and AddRange calls is
        /// the order of items in Polozky, so a new item goes where it is inserted here. Each
        /// AddRange adds a whole group of items defined in another class.
        /// </summary>
        protected override void _polozky()
        {
            // zakladni spolecne
            base._polozky();
            // The first template-specific item, directly after the shared base items.
            Polozky.Add(new PolozkaZaklMzda(this));
            // osoh
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            // The OSOH items follow the contract item. PotvrzenaDoMezd later reads only the
            // osohfinal column from this area.
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            // OPO
            Polozky.Add(new PolozkaOPOPT(this));

            // priplatky
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            // Allowance items are added in this order.
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekDopravaPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            // premevo
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpredkorekci",
                Popisek = new VlastnostPopisek("Obrat před korekcí"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // The items from "obratpredkorekci" to the correction item are grouped under
            // SecondHeaderEnum.premievo. VlastnostEditable(true) keeps these imported amounts
            // editable unless a stored app or PPM value of false overrides it.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "pohledavky",
                Popisek = new VlastnostPopisek("Pohledávky"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "prodejniobjednavky",
                Popisek = new VlastnostPopisek("Prodejní objednávky"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vyvozy",
                Popisek = new VlastnostPopisek("Vývozy"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // The only item in the premievo group with a DuvodValidation attached.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpokorekci",
                Popisek = new VlastnostPopisek("Obrat po korekci"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
                DuvodValidation = new DuvodValidationObatPoKorekciPT()
            });
            // "premie" uses VlastnostEditable() with a default of false, so it is never editable.
            // It is typed SUMACNI rather than IMPORTOVANA, and its MzdyZapisPT carries code 330
            // with SAZBA.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premievo,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                Typ = TypPolozkyEnum.SUMACNI
            });
            // The correction item uses the same group and the same code 330 as "premie".
            // PotvrzenaDoMezd writes only one of the two.
            Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.premievo, 330));
            // odmeny sobota
            Polozky.AddRange(new PolozkyOdmenySobotaPT(this));

            // mimorodma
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
            // Code 334 goes with the target rewards item. Like "inventury" (code 335, no value
            // type passed to MzdyZapisPT), it is assigned no SecondHeader, and it carries its own
            // DuvodValidation.
            Polozky.Add(new PolozkaPT(this)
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

            // mzdy bez odmen
            Polozky.AddRange(new PolozkyMimoOdmenyPT(this));
            // garance dopocet
            Polozky.Add(new PolozkaGaranceDopocetPT(this));
            // hruba castka
            Polozky.AddRange(new PolozkyHrubaCistaNaUcetMzdaPT(this));
            // garance
            Polozky.AddRange(new PolozkyGarancePT(this));
            // penze v pripraveni
            Polozky.Add(new PolozkaPenzPripPT(this));
            // poznamky
            Polozky.Add(new PolozkaPoznamkaPT(this));
            // Second note item; the grouping and parafa item groups are appended after it as the
            // last items.
            Polozky.Add(new PolozkaPoznamkaMPT(this));
            // katgrupovani
            Polozky.AddRange(new PolozkyKatGrupovaniPT(this));
            // parafa
            Polozky.AddRange(new PolozkyParafaPT(this));
        }

        /// <summary>
        /// Replaces the header list with a new collection rather than extending it, so any list set
        /// earlier is dropped and a repeated call adds no duplicates. The order of the Add calls is
        /// the order of the groups.
        /// </summary>
        protected override void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection();
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.osoh, Popisek = "175-Osobní ohodnocení" });
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.priplatky, Popisek = "Příplatky" });
            // premievo is the key assigned to the items from "obratpredkorekci" through
            // PolozkaPremieKorekce.
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.premievo, Popisek = "Prémie VO" });
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.odmenysobota, Popisek = "336-Odměny sobota" });
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.mimorodmena, Popisek = "Mimořádná odměna" });
            SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.garance, Popisek = "Garance mzdy" });
        }

        /// <summary>
        /// Runs the base initialisation first. It then sums the code 259 rows in priplatky for this
        /// person and relationship that are valid on the period, stores the sum in
        /// "priplatekdoprava", and finally updates the Saturday tariffs.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);
            // The date parameter comes from the template's Obdobi, not from an argument, so the
            // period used is the one the template holds.
            ParametryPrikazu Params = new ParametryPrikazu
                    {
                         new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
                        ,new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
                        ,new VelmeZo("datum", DbType.Date, Obdobi)
                    };
            // A row counts when its validity range covers the date, with a null end counting as
            // open. For example, plati_od null and plati_do after the date is included; plati_do
            // before the date is excluded.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(@"select sum(castka) from priplatky where kod = 259 " +
                         " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                         " and (plati_od<=@datum or plati_od is null) " +
                         " and (plati_do>=@datum or plati_do is null)", Params))
            {
                // SUM without GROUP BY returns exactly one row, so this body runs once per call.
                while (dr.Read())
                {
                    decimal castka = (decimal)GetNullOrData.GetDecimal(dr, 0);
                    // The target is identified by TableName and the column name
                    // "priplatekdoprava", together with the person and relationship numbers.
                    _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                }
            }
            // priplatek za svatek sobota
            _aktualizaceTarifuSobota(os_cislo, cislo_pom);
        }

        /// <summary>
        /// Adds nothing to the base behaviour; it only delegates.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }

        /// <summary>
        /// The base allowances are updated first, then the template's own codes in aktPrip.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            //zakladni spolecne priplatky
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            // Each pair maps a code to the NameId it fills, for example 222 to "priplateksone".
            // Adding a pair here is how another code gets copied into a column.
            List<Tuple<int, string>> aktPrip = new List<Tuple<int, string>>
            {
                new Tuple<int,string>(217, "priplateksvatek")
                ,new Tuple<int,string>(215,"prescassvateksobota")
                ,new Tuple<int,string>(219,"priplateksvateksobota")
                ,new Tuple<int,string>(222,"priplateksone")
                ,new Tuple<int,string>(772,"prispevekopo")
            };
            // All pairs are handed over in one call, together with the person and relationship
            // numbers.
            AktualizacePodleKoduZPichacek(os_cislo, cislo_pom, aktPrip);
        }

        /// <summary>
        /// Reads the confirmed row of TableName for the request and date, then calls
        /// OdmenyZapisPrepare once per amount column, passing that column's name.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // The column order here fixes the reader indexes used below, from 0 (os_cislo) to 10
            // (garancedopocet). Adding a column means updating both the query and the indexes.
            string q = "select os_cislo, cislo_pom, prac_str" +
    ", osohfinal, premie, inventury, odmenysobotacastka, ciloveodmeny, mimorodmenacelkem, premiekorekce, garancedopocet " +
    " from " + TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
            // Only rows with potvrzeno=1 that match this request id and date are selected.
            ParametryPrikazu Params = new ParametryPrikazu
                    {
                         new VelmeZo("id_poz", DbType.Int32, id_poz)
                        ,new VelmeZo("datum", DbType.Date, obdobi)
                    };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(q, Params))
            {
                // Uses if rather than while, so only the first matching row is processed.
                if (dr.Read())
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(dr, 0);
                    short cislo_pom = (short)GetNullOrData.GetInt16(dr, 1);
                    string prac_str = GetNullOrData.GetString(dr, 2).Trim();
                    // Each amount stays nullable and is passed on exactly as read.
                    decimal? osohfinal = GetNullOrData.GetDecimal(dr, 3);
                    decimal? premie = GetNullOrData.GetDecimal(dr, 4);
                    decimal? inventury = GetNullOrData.GetDecimal(dr, 5);
                    decimal? odmenysobotacastka = GetNullOrData.GetDecimal(dr, 6);
                    decimal? ciloveodmeny = GetNullOrData.GetDecimal(dr, 7);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(dr, 8);
                    decimal? premiekorekce = GetNullOrData.GetDecimal(dr, 9);
                    decimal? garancedopocet = GetNullOrData.GetDecimal(dr, 10);
                    //hodnoty s fixni sazbou, jen castka
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);

                    //korekce premie ma prednost pred premii
                    if (premiekorekce != null && premiekorekce != 0)
                    {
                        // Example: premiekorekce 4000 and premie 5000 writes only premiekorekce
                        // 4000. premiekorekce 0 or null with premie 5000 writes premie 5000. If
                        // both are null or 0, neither is written.
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", premiekorekce);
                    }
                    else if (premie != null && premie != 0)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                    }
                    // The remaining amounts are passed on even when they are null or zero; how
                    // those are treated is left to OdmenyZapisPrepare.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenysobotacastka", odmenysobotacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "ciloveodmeny", ciloveodmeny);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);
                }
            }
        }

        
    }
}
