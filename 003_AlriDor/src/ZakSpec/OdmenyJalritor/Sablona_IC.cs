/*
 * Configures the "IC" reward template: each constructor fills Polozky and the header groups, then
 * sets ZakaznikZkratka. DoplneniPocatecnichDat first runs the base start-up, then reads allowance
 * sums for codes 259 and 772 from the priplatky table, valid on Obdobi, and writes them into
 * items. After that it refreshes the aktivita and sobota tariffs. _aktualizacePriplatku maps five
 * further codes to item names for AktualizacePodleKoduZPichacek. PotvrzenaDoMezd reads a confirmed
 * row for a position and date and hands chosen columns, one by one, to OdmenyZapisPrepare,
 * choosing between the two premium columns.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Template for code "IC", built on SablonaBaseJalritorPT; both constructors pass "IC" as the
    /// first two base arguments.
    /// </summary>
    public class Sablona_IC : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Template tied to a place and period; the item list is built before the header groups,
        /// and the customer abbreviation is set last.
        /// </summary>
        public Sablona_IC(int? id_mista, DateTime? obdobi) : base("IC", "IC", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// Same setup as the other constructor, without place or period.
        /// </summary>
        public Sablona_IC() : base("IC", "IC")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "JALRITOR";
        }

        /// <summary>
        /// Appends this template's items after those from base._polozky, in the order listed; later
        /// code finds items by their NameId strings, so renaming one breaks those lookups.
        /// </summary>
        protected override void _polozky()
        {
            // Used only as the second argument of the NumericValidationPT on premiekorekce, next
            // to the lower value 0.
            decimal zakladNoveho = 100000; //limit

            base._polozky();
            Polozky.Add(new PolozkaZaklMzda(this));
            Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
            Polozky.Add(new PolozkaOSOHSrazkyPT(this));
            Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
            Polozky.Add(new PolozkaOSOHKorekcePT(this));
            Polozky.Add(new PolozkaOSOHFinalPT(this));
            Polozky.Add(new PolozkaOPOPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekPT(this));
            Polozky.Add(new PolozkaPriplatekSoNePT(this));
            Polozky.Add(new PolozkaPriplatekDopravaPT(this));
            Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
            Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));
            Polozky.AddRange(new PolozkyAktivitaPT(this));
            Polozky.AddRange(new PolozkyOdmenySobotaPT(this));

            // Imported amount with its own MzdyZapisPT code 335; unlike the items below it sets no
            // SecondHeader.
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

            // The items from here to premiekorekce all carry SecondHeaderEnum.premieic, grouping
            // them under the "Prémie IC" header added in _secondHeader.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obrat",
                Popisek = new VlastnostPopisek("Obrat"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratks",
                Popisek = new VlastnostPopisek("Obrat KS"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpohledavky",
                Popisek = new VlastnostPopisek("Pohledávky do obratu"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            // First editable item of the group; being EDITOVATELNA it carries a DuvodValidation of
            // its own, as do odpocetnad5, odpocetzakazek and cislopozadavku.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "pohledavkyvsminobd",
                Popisek = new VlastnostPopisek("Pohledávky vs min. období"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPohledavkyvsMinobdPT()
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "prodejniobjednavky",
                Popisek = new VlastnostPopisek("Prodejní objednávky"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vyvozy",
                Popisek = new VlastnostPopisek("Vývozy"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.IMPORTOVANA
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "odpocetnad5",
                Popisek = new VlastnostPopisek("Odpočet nad 5 položek"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationOdpocetNad5PT()
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "odpocetzakazek",
                Popisek = new VlastnostPopisek("Odpočet zakázek"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationOdpocetZakazekPT()
            });
            // The only item here holding TEXT rather than CASTKA, so it stores a request number as
            // text, not an amount.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "cislopozadavku",
                Popisek = new VlastnostPopisek("Číslo požadavku"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationCisloPozadavkuPT()
            });
            // Summing item; VlastnostEditable is built without the true argument the editable
            // items pass.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratcelkem",
                Popisek = new VlastnostPopisek("Výsledný obrat"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                Typ = TypPolozkyEnum.SUMACNI
            });
            // Computed premium, also summing; it shares MzdyZapisPT code 330 with SAZBA with
            // premiekorekce, and PotvrzenaDoMezd passes on only one of the two.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie IC"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                Typ = TypPolozkyEnum.SUMACNI
            });
            // Hand-corrected premium; when non-zero it takes precedence over premie at
            // confirmation. Its numeric check gets 0 and zakladNoveho (100000), and
            // DuvodValidationPT is built with (true, true).
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiekorekce",
                Popisek = new VlastnostPopisek("Prémie IC po korekci"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieic,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(true, true),
                NumericValidation = new NumericValidationPT((decimal?)0.0M, zakladNoveho)
            });
            // Shared item groups and single items follow; AddRange shows that these Polozky types
            // are collections of items.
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
        /// Builds a new SecondHeaderSeznam on every call, so calling it again replaces the groups
        /// instead of adding duplicates. Seven keyed groups are added, and premieic is the key used
        /// by the items above.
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

            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.aktivita,
                Popisek = "Aktivita"
            });

            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.premieic,
                Popisek = "Prémie IC"
            });

            SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.odmenysobota,
                Popisek = "336-Odměny sobota"
            });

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
        /// Runs the base start-up first, then adds the transport allowance and the OPO contribution
        /// from priplatky, then the activity and Saturday tariffs.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);
            // The date parameter is this.Obdobi, the template's period, not an argument of this
            // method.
            ParametryPrikazu prms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZo("datum", System.Data.DbType.Date, this.Obdobi)
            };
            // Sums castka per code over rows whose validity range covers the date; a null plati_od
            // or plati_do counts as open. Example: code 259 rows of 300 and 200, both valid, give
            // one row of 500.
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(
                "select sum(castka), kod from priplatky where kod in (772,259) " +
                " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                " and (plati_od<=@datum or plati_od is null) " +
                " and (plati_do>=@datum or plati_do is null) " +
                " group by kod ",
                prms
                ))
            {
                // Grouping by kod leaves at most two rows, one for 259 and one for 772; a code
                // with no valid rows yields no row and no update.
                while (reader.Read())
                {
                    // A null sum is read as 0, and a null kod as 0, which matches neither branch.
                    decimal castka = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    int kod = GetNullOrData.GetInt32(reader, 1, 0);
                    // Code 259 goes to the general _updatePolozky; code 772 uses the separate
                    // _updatePolozkyOPO.
                    if (kod == 259)
                    {
                        _updatePolozky(os_cislo, cislo_pom, TableName, castka, "priplatekdoprava");
                    }
                    else if (kod == 772)
                    {
                        _updatePolozkyOPO(os_cislo, cislo_pom, TableName, castka, "prispevekopo");
                    }

                }
            }

            // The tariff refreshes run after the allowances, whether or not the query returned
            // rows.
            _aktualizaceTarifuAktivita(os_cislo, cislo_pom);
            _aktualizaceTarifuSobota(os_cislo, cislo_pom);
        }

        /// <summary>
        /// Only delegates to the base implementation.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }

        /// <summary>
        /// After the base allowance update, reads five codes through AktualizacePodleKoduZPichacek,
        /// each mapped to its item name.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            // Code 772 is also read into prispevekopo from priplatky in DoplneniPocatecnichDat, so
            // that item has two sources.
            List<Tuple<int, string>> seznamKodu = new List<Tuple<int, string>>()
            {   new Tuple<int, string>(217, "priplateksvatek"),
                new Tuple<int, string>(215, "prescassvateksobota"),
                new Tuple<int, string>(219, "priplateksvateksobota"),
                new Tuple<int, string>(222, "priplateksone"),
                new Tuple<int, string>(772, "prispevekopo")
            };
            AktualizacePodleKoduZPichacek(os_cislo, cislo_pom, seznamKodu);
        }
    
        /// <summary>
        /// Reads the confirmed row for id_poz and obdobi and passes its reward amounts on; with no
        /// matching row nothing happens.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // Filters on potvrzeno=1, so unconfirmed rows are skipped; the table name comes from
            // TableName, and the values are bound as parameters.
            string dotaz = $@"select os_cislo, cislo_pom, prac_str, osohvypocteny, aktivitacastka, inventury, odmenysobotacastka, premie, premiekorekce, mimorodmenacelkem, osohfinal, garancedopocet from {TableName} where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
            ParametryPrikazu prms = new ParametryPrikazu { new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz), new VelmeZo("datum", System.Data.DbType.Date, obdobi) };
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(dotaz, prms))
            {
                // A single Read is done, so only the first row returned is handled.
                if (reader.Read())
                {
                    // Key fields fall back to 0 or an empty string when null, and prac_str is
                    // trimmed; the amounts stay nullable so null passes through.
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    Int16 cislo_pom = GetNullOrData.GetInt16(reader, 1, (short)0);
                    string prac_str = GetNullOrData.GetString(reader, 2, "").Trim();
                    decimal? osohvypocteny = GetNullOrData.GetDecimal(reader, 3);
                    decimal? aktivitacastka = GetNullOrData.GetDecimal(reader, 4);
                    decimal? inventury = GetNullOrData.GetDecimal(reader, 5);
                    decimal? odmenysobota = GetNullOrData.GetDecimal(reader, 6);
                    decimal? premie = GetNullOrData.GetDecimal(reader, 7);
                    decimal? premiekorekce = GetNullOrData.GetDecimal(reader, 8);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(reader, 9);
                    decimal? osohFinal = GetNullOrData.GetDecimal(reader, 10);
                    decimal? garanceDopocet = GetNullOrData.GetDecimal(reader, 11);

                    // Each amount is passed with the column name it was read from, so the name and
                    // the value must stay paired.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohFinal);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "aktivitacastka", aktivitacastka);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenysobotacastka", odmenysobota);
                    // Only one premium is passed on: premiekorekce if non-null and non-zero, else
                    // premie if non-null and non-zero, else neither. Example: premie 4000 with
                    // premiekorekce 0 passes premie 4000; premiekorekce 3500 passes only 3500.
                    if (premiekorekce != null && premiekorekce != 0)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", premiekorekce);
                    }
                    else if (premie != null && premie != 0)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                    }
                    // These two, like the first four, are passed as read, null included, with no
                    // zero check.
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garanceDopocet);
                }
            }
        }
    }
}
