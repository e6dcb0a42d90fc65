/*
 * Defines two bonus-sheet templates on top of SablonaBaseJalritorPT, one for the OZ group and one
 * for the ORR_ROR group, both tagged with customer abbreviation JALRITOR. Each constructor fills
 * the column list in _polozky and then the header groups in _secondHeader. Columns find their
 * group through a SecondHeaderEnum key. DoplneniPocatecnichDat loads the transport surcharge for
 * an employee, and _aktualizacePriplatku adds the holiday and weekend surcharges. PotvrzenaDoMezd
 * reads a confirmed sheet row and passes selected amounts, one per name, to OdmenyZapisPrepare.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Bonus sheet for the "OZ" group. The constructors build the columns and then the header
    /// groups, and mark the sheet with the customer abbreviation "JALRITOR".
    /// </summary>
    public class Sablona_OZ : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Passes "OZ" as both the identifiers given to the base constructor. It then calls the two
        /// virtual builders, columns first and header groups second, before setting the customer
        /// tag.
        /// </summary>
        public Sablona_OZ(int? id_mista, DateTime? obdobi) : base("OZ", "OZ", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Does the same setup as the other constructor but without a place or period. This leaves
        /// whatever defaults the base constructor gives for id_mista and Obdobi.
        /// </summary>
        public Sablona_OZ() : base("OZ", "OZ")
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }


        /// <summary>
        /// Builds the OZ column set in display order by appending to Polozky after the base
        /// columns. The order is salary, personal rating, surcharges, the OZ bonus block,
        /// extraordinary and guarantee items, and notes and grouping at the end. Each column whose
        /// SecondHeader is SecondHeaderEnum.premieoz falls in the "Prémie OZ" group defined in
        /// _secondHeader, so a key added here needs a matching header there.
        /// </summary>
        protected override void _polozky()
        {
            // Runs first so the base columns come before every column added here.
            base._polozky();

            // Groups the personal-rating items in one block: contract, deductions, calculated,
            // correction and final. The osohfinal value read in PotvrzenaDoMezd belongs to this
            // block.
            this.Polozky.Add(new PolozkaZaklMzda(this));
            this.Polozky.Add(new PolozkaOSOHSmlouvaPT(this) { });
            this.Polozky.Add(new PolozkaOSOHSrazkyPT(this) { });
            this.Polozky.Add(new PolozkaOSOHVypoctenyPT(this) { });
            this.Polozky.Add(new PolozkaOSOHKorekcePT(this) { });
            this.Polozky.Add(new PolozkaOSOHFinalPT(this) { });

            this.Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null }); // Důvod, aby se příplatek dopravy nezobrazoval pod 175 - Osobní ohodnocení
            this.Polozky.Add(new PolozkaPriplatekSvatekPT(this) { });
            this.Polozky.Add(new PolozkaPriplatekSoNePT(this) { });
            this.Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this) { });
            this.Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this) { });

            // The first five OZ bonus columns, from obratpredkorekci to prodejniobjednavky, are
            // all editable IMPORTOVANA amounts in the premieoz group. None of them has a
            // MzdyZapis, so these columns carry no payroll code of their own.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpredkorekci",
                Popisek = new VlastnostPopisek("Obrat před korekcí"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "zakazkyis",
                Popisek = new VlastnostPopisek("Zakazky IS"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "pohledavky",
                Popisek = new VlastnostPopisek("Pohledávky"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vyvozy",
                Popisek = new VlastnostPopisek("Vývozy"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "prodejniobjednavky",
                Popisek = new VlastnostPopisek("Prodejní objednávky"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            // Uses the same import settings as the columns above, but adds
            // DuvodValidationObatPoKorekciPT, the validation that is also attached to the ORR_ROR
            // variant of this column.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpokorekci",
                Popisek = new VlastnostPopisek("Obrat po korekci"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.IMPORTOVANA,
                DuvodValidation = new DuvodValidationObatPoKorekciPT(),
            });

            // A SUMACNI column with payroll code 330 and TypHodnotyZapisMzdyPTEnum.SAZBA. Its
            // value is one of the two candidates for the bonus entry chosen in PotvrzenaDoMezd.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(),  // Příčina, aby se prémie nezobrazovala vedle 'Premie prodej'; když je editable, tak se nevytiskne
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                Typ = TypPolozkyEnum.SUMACNI,
            });

            // Takes the group key and the same code 330 as the premie column, so the correction
            // and the bonus point at one payroll code. PotvrzenaDoMezd writes at most one of the
            // two.
            this.Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.premieoz, 330));

            // The number in the caption matches the MzdyZapisPT code 335. If the code changes, the
            // caption should change with it.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "inventury",
                Popisek = new VlastnostPopisek("335 - Inventury"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(335),
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            // Code 334 with its own validation class. This column and inventury are present in the
            // OZ sheet, but the OZ PotvrzenaDoMezd does not select them.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "ciloveodmeny",
                Popisek = new VlastnostPopisek("Cílové odměny"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.premieoz,
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(334),
                Typ = TypPolozkyEnum.IMPORTOVANA,
                DuvodValidation = new DuvodValidationCiloveOdmenyPT(),
            });

            // Adds the extraordinary-bonus block, the guarantee top-up and the gross, net and
            // to-account wage block. The values mimorodmenacelkem and garancedopocet read later
            // come from this area.
            this.Polozky.AddRange(new PolozkyMimoOdmenyPT(this) { });
            this.Polozky.Add(new PolozkaGaranceDopocetPT(this) { });
            this.Polozky.AddRange(new PolozkyHrubaCistaNaUcetMzdaPT(this) { });
            this.Polozky.AddRange(new PolozkyGarancePT(this) { });

            // Pension contribution, two note columns, category grouping and sign-off columns close
            // the list.
            this.Polozky.Add(new PolozkaPenzPripPT(this));
            this.Polozky.Add(new PolozkaPoznamkaPT(this));
            this.Polozky.Add(new PolozkaPoznamkaMPT(this));
            this.Polozky.AddRange(new PolozkyKatGrupovaniPT(this) { });
            this.Polozky.AddRange(new PolozkyParafaPT(this) { });
        }

        /// <summary>
        /// Defines the captions for the group keys used by the columns. The order of the Add calls
        /// gives the order of the groups.
        /// </summary>
        protected override void _secondHeader()
        {
            // Assigns a new collection instead of appending, so a second call replaces the groups
            // rather than duplicating them.
            this.SecondHeaderSeznam = new SecondHeaderCollection();
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.osoh,
                Popisek = "175-Osobní ohodnocení",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.priplatky,
                Popisek = "Příplatky",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.premieoz,
                Popisek = "Prémie OZ",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.mimorodmena,
                Popisek = "Mimořádná odměna",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.garance,
                Popisek = "Garance mzdy",
            });
        }


        /// <summary>
        /// Lets the base fill its starting data first, then reads the sum of surcharge code 259 for
        /// the employee and stores it under "priplatekdoprava".
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

            // Binds datum to this.Obdobi, so the surcharge validity is checked against the sheet
            // period and not the current date.
            ParametryPrikazu cmdParams = new ParametryPrikazu {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("datum", DbType.Date, this.Obdobi)
            };

            // Adds up castka over every code 259 row of this employment that is valid on the
            // period. A missing plati_od or plati_do counts as open-ended. For example, a row with
            // no end date and a start before the period is counted. The query has no GROUP BY, so
            // SQL returns exactly one aggregate row even when no rows match, and in that case the
            // sum is NULL.
            using (IDataReader dread = SqlPrikaz.ExecuteReader("select sum(castka)from priplatky where kod=259 " +
                            " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                            " and (plati_od<=@datum or plati_od is null) " +
                            " and (plati_do>=@datum or plati_do is null) ", cmdParams))
            {
                // Because of the single aggregate row, this branch runs for every employee,
                // including those with no code 259 surcharge.
                if (dread.Read())
                {
                    // A NULL sum falls back to the 0 argument, so an employee without the
                    // surcharge gets 0 written, not a skipped update.
                    decimal priplatekdoprava = GetNullOrData.GetDecimal(dread, 0, 0);
                    this._updatePolozky(os_cislo, cislo_pom, this.TableName, priplatekdoprava, "priplatekdoprava");
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base behavior and only delegates to it.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }


        /// <summary>
        /// Runs the base surcharge update first, then the holiday, Saturday/Sunday,
        /// holiday-Saturday and holiday-Saturday overtime surcharges that match the four surcharge
        /// columns added in _polozky.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            this.AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(os_cislo, cislo_pom);
        }


        /// <summary>
        /// Reads the confirmed row of this sheet table for a position and period, then passes
        /// personal rating, one bonus value, extraordinary bonus and guarantee top-up to
        /// OdmenyZapisPrepare under their column names.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // The table name is joined into the SQL text from TableName, while id_poz and datum go
            // in as parameters. Rows with potvrzeno other than 1 are ignored.
            string cmdTxt_select = @"select os_cislo, cislo_pom, prac_str, osohfinal, premie, premiekorekce, mimorodmenacelkem, garancedopocet 
                                        from " + this.TableName + " " +
            @"where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
            ParametryPrikazu cmdParams_selectings = new ParametryPrikazu {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("datum", DbType.Date, obdobi)
            };
            // Only the first returned row is handled because of the single Read inside the if. Any
            // further confirmed rows for the same id_poz and datum are not processed.
            using (IDataReader dread_select = SqlPrikaz.ExecuteReader(cmdTxt_select, cmdParams_selectings))
            {
                // When no confirmed row exists, nothing is passed on at all.
                if (dread_select.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dread_select, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dread_select, 1, 0);
                    string prac_str = GetNullOrData.GetString(dread_select, 2, "").Trim();
                    decimal? osohfinal = GetNullOrData.GetDecimal(dread_select, 3);
                    decimal? premie = GetNullOrData.GetDecimal(dread_select, 4);
                    decimal? premiekorekce = GetNullOrData.GetDecimal(dread_select, 5);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(dread_select, 6);
                    decimal? garancedopocet = GetNullOrData.GetDecimal(dread_select, 7);

                    // osohfinal, mimorodmenacelkem and garancedopocet are passed even when NULL.
                    // How a NULL is handled is up to OdmenyZapisPrepare.
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);
                    // A non-zero correction wins over the bonus. For example, premiekorekce 0 with
                    // premie 5000 passes "premie" 5000, and premiekorekce 4000 with premie 5000
                    // passes only "premiekorekce" 4000. If both are NULL or 0, neither is passed.
                    if (premiekorekce != null && premiekorekce != 0) this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", premiekorekce);
                    else if (premie != null && premie != 0) this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                    // These two calls run whatever happened in the bonus choice above.
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);
                }
            }
        }


    }


    /// <summary>
    /// Bonus sheet for the ORR_ROR group, shown in captions as "OŘR-ROŘ". It mirrors Sablona_OZ but
    /// has a smaller bonus block under SecondHeaderEnum.premieror.
    /// </summary>
    public class Sablona_ORR_ROR : SablonaBaseJalritorPT
    {
        /// <summary>
        /// Gives the base "ORR_ROR" as the identifier and "OŘR-ROŘ" as the second argument. The
        /// columns are built before the header groups, as in Sablona_OZ.
        /// </summary>
        public Sablona_ORR_ROR(int? id_mista, DateTime? obdobi) : base("ORR_ROR", "OŘR-ROŘ", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }
        /// <summary>
        /// Same setup as the constructor above, without a place or period.
        /// </summary>
        public Sablona_ORR_ROR() : base("ORR_ROR", "OŘR-ROŘ")
        {
            _polozky();
            _secondHeader();
            this.ZakaznikZkratka = "JALRITOR";
        }


        /// <summary>
        /// Builds the ORR_ROR column list. It matches the OZ list except for the bonus block, which
        /// keeps only obratpokorekci, premie, the correction, ciloveodmeny and inventury.
        /// </summary>
        protected override void _polozky()
        {
            base._polozky();

            this.Polozky.Add(new PolozkaZaklMzda(this));
            this.Polozky.Add(new PolozkaOSOHSmlouvaPT(this) { });
            this.Polozky.Add(new PolozkaOSOHSrazkyPT(this) { });
            this.Polozky.Add(new PolozkaOSOHVypoctenyPT(this) { });
            this.Polozky.Add(new PolozkaOSOHKorekcePT(this) { });
            this.Polozky.Add(new PolozkaOSOHFinalPT(this) { });

            this.Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null }); // Důvod, aby se příplatek dopravy nezobrazoval pod 175 - Osobní ohodnocení
            this.Polozky.Add(new PolozkaPriplatekSvatekPT(this) { });
            this.Polozky.Add(new PolozkaPriplatekSoNePT(this) { });
            this.Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this) { });
            this.Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this) { });

            // Unlike the OZ version, this column is EDITOVATELNA rather than IMPORTOVANA, though
            // it keeps the same validation.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "obratpokorekci",
                Popisek = new VlastnostPopisek("Obrat po korekci"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.premieror,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationObatPoKorekciPT(),
            });


            // Same code 330 and SAZBA setting as in Sablona_OZ, but placed under the premieror
            // group.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premie",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(),  // Příčina, aby se prémie nezobrazovala vedle 'Premie prodej'; když je editable, tak se nevytiskne
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(330, TypHodnotyZapisMzdyPTEnum.SAZBA),
                SecondHeader = SecondHeaderEnum.premieror,
                Typ = TypPolozkyEnum.SUMACNI,
            });


            // Shares group premieror and code 330 with the premie column above. PotvrzenaDoMezd
            // writes at most one of the two.
            this.Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.premieror, 330));


            // This column sets no SecondHeader, unlike the OZ version, which puts it under
            // premieoz. PotvrzenaDoMezd of this class passes it on.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "ciloveodmeny",
                Popisek = new VlastnostPopisek("Cílové odměny"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(334),
                Typ = TypPolozkyEnum.IMPORTOVANA,
                DuvodValidation = new DuvodValidationCiloveOdmenyPT(),
            });


            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "inventury",
                Popisek = new VlastnostPopisek("335 - Inventury"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                MzdyZapis = new MzdyZapisPT(335),
                Typ = TypPolozkyEnum.IMPORTOVANA,
            });

            // From here on, the list matches the tail of the OZ list, so both sheets share the
            // same extraordinary, guarantee, wage, note and grouping columns.
            this.Polozky.AddRange(new PolozkyMimoOdmenyPT(this) { });
            this.Polozky.Add(new PolozkaGaranceDopocetPT(this) { });
            this.Polozky.AddRange(new PolozkyHrubaCistaNaUcetMzdaPT(this) { });
            this.Polozky.AddRange(new PolozkyGarancePT(this) { });

            this.Polozky.Add(new PolozkaPenzPripPT(this));
            this.Polozky.Add(new PolozkaPoznamkaPT(this));
            this.Polozky.Add(new PolozkaPoznamkaMPT(this));
            this.Polozky.AddRange(new PolozkyKatGrupovaniPT(this) { });
            this.Polozky.AddRange(new PolozkyParafaPT(this) { });
        }

        /// <summary>
        /// Same groups as the OZ sheet, except that the bonus group uses key premieror with the
        /// caption "Prémie".
        /// </summary>
        protected override void _secondHeader()
        {
            this.SecondHeaderSeznam = new SecondHeaderCollection();
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.osoh,
                Popisek = "175-Osobní ohodnocení",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.priplatky,
                Popisek = "Příplatky",
            });
            // This key must match the SecondHeader of the obratpokorekci, premie and correction
            // columns so that they show under this caption.
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.premieror,
                Popisek = "Prémie",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.mimorodmena,
                Popisek = "Mimořádná odměna",
            });
            this.SecondHeaderSeznam.Add(new SecondHeader()
            {
                Key = SecondHeaderEnum.garance,
                Popisek = "Garance mzdy",
            });
        }


        /// <summary>
        /// Fills base data first, then loads the code 259 surcharge sum as in Sablona_OZ, but with
        /// a grouped query that changes the empty case.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

            ParametryPrikazu cmdParams = new ParametryPrikazu {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("datum", DbType.Date, this.Obdobi)
            };

            // The GROUP BY kod on a single filtered code gives at most one row. When no surcharge
            // row matches, no group exists and no row is returned.
            using (IDataReader dread = SqlPrikaz.ExecuteReader("select sum(castka) from priplatky where kod=259 " +
                                                " and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                                                " and (plati_od<=@datum or plati_od is null) " +
                                                " and (plati_do>=@datum or plati_do is null) " +
                                                " group by kod ", cmdParams))
            {
                // With no matching surcharge, the loop body never runs, so "priplatekdoprava" is
                // left as it was rather than set to 0 as the OZ sheet does.
                while (dread.Read())
                {
                    decimal priplatekdoprava = GetNullOrData.GetDecimal(dread, 0, 0);
                    this._updatePolozky(os_cislo, cislo_pom, this.TableName, priplatekdoprava, "priplatekdoprava");
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base behavior and only delegates to it.
        /// </summary>
        public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            base.AktualizacePodlePichacek(os_cislo, cislo_pom);
        }


        /// <summary>
        /// Same order as in Sablona_OZ: the base surcharges first, then the four holiday and
        /// weekend surcharges.
        /// </summary>
        protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
            base._aktualizacePriplatku(os_cislo, cislo_pom);
            this.AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(os_cislo, cislo_pom);
        }


        /// <summary>
        /// Works like the OZ version, but also selects inventury and ciloveodmeny and passes them
        /// on. That makes six names at most per confirmed row.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // The column order in the select sets the reader indexes 0 to 9 used below. Adding a
            // column in the middle shifts every later index.
            string cmdTxt_select = @"select os_cislo, cislo_pom, prac_str, osohfinal, premie, premiekorekce, inventury, ciloveodmeny, mimorodmenacelkem, garancedopocet 
                                        from " + this.TableName + " " +
            @"where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
            ParametryPrikazu cmdParams_selectings = new ParametryPrikazu {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("datum", DbType.Date, obdobi)
            };
            using (IDataReader dread_select = SqlPrikaz.ExecuteReader(cmdTxt_select, cmdParams_selectings))
            {
                // Only the first confirmed row for the position and period is processed, and
                // nothing is written if there is none.
                if (dread_select.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dread_select, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dread_select, 1, 0);
                    string prac_str = GetNullOrData.GetString(dread_select, 2, "").Trim();
                    decimal? osohfinal = GetNullOrData.GetDecimal(dread_select, 3);
                    decimal? premie = GetNullOrData.GetDecimal(dread_select, 4);
                    decimal? premiekorekce = GetNullOrData.GetDecimal(dread_select, 5);
                    decimal? inventury = GetNullOrData.GetDecimal(dread_select, 6);
                    decimal? ciloveodmeny = GetNullOrData.GetDecimal(dread_select, 7);
                    decimal? mimorodmenacelkem = GetNullOrData.GetDecimal(dread_select, 8);
                    decimal? garancedopocet = GetNullOrData.GetDecimal(dread_select, 9);

                    // osohfinal is passed unconditionally. The bonus choice below follows the same
                    // rule as in Sablona_OZ.
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", osohfinal);
                    // A non-zero premiekorekce suppresses premie. With both NULL or 0, no bonus
                    // value is passed.
                    if (premiekorekce != null && premiekorekce != 0) this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", premiekorekce);
                    else if (premie != null && premie != 0) this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", premie);
                    // Unlike the bonus pair, inventury, ciloveodmeny, mimorodmenacelkem and
                    // garancedopocet are passed on without any null or zero check here.
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", inventury);
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "ciloveodmeny", ciloveodmeny);
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", mimorodmenacelkem);
                    this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", garancedopocet);

                }
            }
        }
    }


}
