/*
 * Defines two payroll reward templates for the SablonaPT framework, each tied to one customer key
 * by an attribute. Each constructor builds the template's columns and its second-level header
 * groups. DoplneniPocatecnichDat fills the computed columns for one employment from the prac_pom
 * and pichacky tables. PomeryProInicializaci chooses which employments get a row for a period, and
 * PotvrzenaDoMezd passes the confirmed final amount to OdmenyZapisPrepare. The first template
 * derives a maximum bonus from summed pay codes and an individual percentage. The second scales a
 * bonus rate by the share of scheduled hours actually worked, and its Validace rejects approval
 * when a row carries an info text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using AlriDor.Systemizace;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// The string in this attribute and the ZakaznikZkratka set in both constructors are the same
    /// value, so change them together.
    /// </summary>
    [SablonaPTCollection.BaseSablonaProZakaznikaAttributePT("BRIVONIA_GROUP")]
    public class Sablona_prem_odmeny : SablonaPT
    {
        /// <summary>
        /// Takes the workplace and period for a concrete instance. DoplneniPocatecnichDat binds its
        /// date parameter from Obdobi, so filling data depends on the period given here. Both
        /// constructors run the same steps: build the columns, build the header groups, then set
        /// the customer key.
        /// </summary>
        public Sablona_prem_odmeny(int? id_mista, DateTime? obdobi)
            : base("prem_odmeny", "Odměňování", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "BRIVONIA_GROUP";
        }

        /// <summary>
        /// The parameterless form passes only the template id and group caption to the base class.
        /// It builds the same columns and header groups as the other constructor.
        /// </summary>
        public Sablona_prem_odmeny()
            : base("prem_odmeny", "Odměňování")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "BRIVONIA_GROUP";
        }

        /// <summary>
        /// Builds the column list. The order of Polozky follows the order of the Add calls below,
        /// with the base columns first.
        /// </summary>
        protected override void _polozky()
        {
            // Upper bound given to NumericValidationPT for each of the three editable percentage
            // components.
            const int max_val = 100;

            // Runs first so that the inherited columns come before the columns this template adds.
            base._polozky();

            // Individual bonus percentage, written by DoplneniPocatecnichDat from premie_proc_ind
            // of the employment and shown under the aktivita group.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_procento",
                                        Popisek = new VlastnostPopisek("% prémie"),
                                        SecondHeader = SecondHeaderEnum.aktivita,
                                        Editable = new VlastnostEditable(),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            // Maximum bonus amount, written by DoplneniPocatecnichDat as the summed pay-code
            // amount times premie_procento / 100.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_max",
                                        Popisek = new VlastnostPopisek("Částka"),
                                        SecondHeader = SecondHeaderEnum.aktivita,
                                        Editable = new VlastnostEditable(),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            // The three percentage components in the mimorodmena group are built with an explicit
            // VlastnostEditable(true) and the max_val validator. The two columns above use the
            // parameterless VlastnostEditable.
            this.Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_bozp",
                                        Popisek = new VlastnostPopisek("BOZP"),
                                        SecondHeader = SecondHeaderEnum.mimorodmena,
                                        Editable = new VlastnostEditable(true),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                                        Typ = TypPolozkyEnum.EDITOVATELNA,
                                        NumericValidation = new NumericValidationPT(max_val)
                                    });

            this.Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_osoh",
                                        Popisek = new VlastnostPopisek("OSOH"),
                                        SecondHeader = SecondHeaderEnum.mimorodmena,
                                        Editable = new VlastnostEditable(true),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                                        Typ = TypPolozkyEnum.EDITOVATELNA,
                                        NumericValidation = new NumericValidationPT(max_val)
                                    });

            this.Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_hosp",
                                        Popisek = new VlastnostPopisek("Hospodářský výsledek"),
                                        SecondHeader = SecondHeaderEnum.mimorodmena,
                                        Editable = new VlastnostEditable(true),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                                        Typ = TypPolozkyEnum.EDITOVATELNA,
                                        NumericValidation = new NumericValidationPT(max_val)
                                    });

            // Result column with no header group. It is explicitly not editable and is the only
            // column of this template with a MzdyZapis target. PotvrzenaDoMezd reads premie_celk
            // by name in its SQL and in the OdmenyZapisPrepare call, so renaming NameId means
            // changing both places.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "premie_celk",
                                        Popisek = new VlastnostPopisek("Výsledná prémie"),
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.SUMACNI,
                                        MzdyZapis = new MzdyZapisPT(331)
                                    });
        }

        /// <summary>
        /// Supplies the captions for the two SecondHeaderEnum keys the columns above use, aktivita
        /// and mimorodmena.
        /// </summary>
        protected override void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection()
            {
                { new SecondHeader() { Key = SecondHeaderEnum.aktivita, Popisek = "Maximální částka" } },
                { new SecondHeader() { Key = SecondHeaderEnum.mimorodmena, Popisek = "Složky prémie v %" } }
            };
        }

        /// <summary>
        /// Sets premie_procento and premie_max for one employment through _updatePolozky. The rest
        /// of the template row is left as it is. id_poz and aktualizace_incicializace are not read
        /// here.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // Returns at most one row, for the employment key. The subquery sums castka of the
            // pichacky records with codes 111, 169 and 175 dated at the period, and
            // premie_proc_ind comes from the employment row itself. When no pichacky records
            // match, the sum is SQL NULL.
            string select = @"select (select sum(castka) from pichacky P where P.os_cislo=R.os_cislo and P.cislo_pom=R.cislo_pom and P.kod in(111,169,175) and P.datum=@datum), premie_proc_ind from prac_pom R where os_cislo=@os_cislo and cislo_pom=@cislo_pom ";

            // The single-argument VelmeZoDatum built from Obdobi is the only parameter left to
            // bind @datum in the query.
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZoDatum(Obdobi)
            };
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(select, pars))
            {
                // When prac_pom has no row for this os_cislo and cislo_pom, nothing is updated.
                if (dr.Read())
                {
                    decimal mzdove_zvyhodneni;
                    decimal premie_procento;

                    // NULL reads as 0. A missing sum or a missing percentage therefore gives a
                    // premie_max of 0, not an error.
                    mzdove_zvyhodneni = GetNullOrData.GetDecimal(dr, 0, 0m);
                    premie_procento = GetNullOrData.GetDecimal(dr, 1, 0m);

                    _updatePolozky(os_cislo, cislo_pom, TableName, premie_procento, "premie_procento");
                    // Example: a sum of 20000 at 15 % gives 20000 * 0.15 = 3000, which is then
                    // rounded by TCastka.Round. The amount uses the percentage read here, not the
                    // value just stored.
                    _updatePolozky(os_cislo, cislo_pom, TableName, TCastka.Round(mzdove_zvyhodneni * (premie_procento / 100)), "premie_max");
                }
            }


        }


        /// <summary>
        /// Pays out a confirmed request. It reads rows that have potvrzeno=1 for the request id and
        /// date, then passes premie_celk with the employment key and the trimmed workplace code to
        /// OdmenyZapisPrepare.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // The table name is added by concatenation because a parameter cannot name a table.
            // The filter values are bound as parameters.
            string _cmd = "select os_cislo, cislo_pom, prac_str, premie_celk from " + this.TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi)
            };
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(_cmd, pars))
            {
                if (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0m);
                    short cp = GetNullOrData.GetInt16(dr, 1, (short)0);
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    // This overload has no default, so a NULL column stays null and can be told
                    // apart from a stored zero.
                    decimal? hodnota = GetNullOrData.GetDecimal(dr, 3);

                    // Null and zero both skip the write, so a zero bonus creates no wage entry.
                    if (hodnota != null && hodnota != 0m)
                    {
                        OdmenyZapisPrepare(os_cislo, cp, prac_str, id_poz, obdobi, "premie_celk", hodnota);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the employments that need a template row for the period. Each one is paired with a
        /// template NameId.
        /// </summary>
        public override List<Tuple<StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            List<Tuple<StrPracPom, string>> list = new List<Tuple<StrPracPom, string>>();

            string ident_nazev = string.Empty;
            // Comma-separated workplace codes read from the application parameters. When the value
            // is null or empty, the empty list is returned and no employment is initialised.
            string STRedisko = Parametry.ParametrCti("StředProPožadavek");

            if (string.IsNullOrEmpty(STRedisko))
            {
                return list;
            }

            // Every tuple gets the NameId of the first template in a newly built collection. When
            // the collection is empty, no employments are returned even if codes are configured.
            SablonaPTCollection col = new SablonaPTCollection();

            if (col.Count > 0)
            {
                ident_nazev = col[0].NameId;
                // An employment qualifies when it starts on or before the last day of the period
                // and ends on or after obdobi or has no end, so it overlaps that range. Rows
                // without id_pracmist are excluded.
                string cmd = "select os_cislo, cislo_pom, id_pracmist from prac_pom where prac_str in(@stred) and datum_nastupu<=@do and (datum_ukonc>=@od or datum_ukonc is null) and id_pracmist is not null";

                // RemoveEmptyEntries drops empty pieces, so "A,,B" gives two codes. Split does not
                // trim, so the second piece of "A, B" keeps its leading space.
                var pars = new ParametryPrikazu
                {
                    new VelmeZoDatum("od", obdobi),
                    new VelmeZoDatum("do", obdobi.PosledniDen()),
                    new VelmeZo("stred", System.Data.DbType.String, STRedisko.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries).ToArray())
                };

                using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(cmd, pars)) 
                {
                    while (dr.Read())
                    {
                        StrPracPom pm = new StrPracPom();

                        // The 0 fallbacks only apply to NULL columns. The query already excludes a
                        // NULL id_pracmist.
                        pm.OsCislo = GetNullOrData.GetDecimal(dr, 0, 0m);
                        pm.CisloPom = GetNullOrData.GetInt16(dr, 1, (short)0);
                        pm.IdPracmista = GetNullOrData.GetInt32(dr, 2, 0);

                        list.Add(Tuple.Create<StrPracPom, string>(pm, ident_nazev));
                    }
                }
            }

            return list;
        }
    }

    // kpi odměny
    [SablonaPTCollection.BaseSablonaProZakaznikaAttributePT("PHOENIX GROUP")]
    public class Sablona_kpi : SablonaPT
    {
        /// <summary>
        /// Same construction steps as the first template, plus a fixed EditWindowHeight of 300. The
        /// customer key string must match the attribute on the class.
        /// </summary>
        public Sablona_kpi(int? id_mista, DateTime? obdobi)
            : base("kpi", "Odměňování", id_mista, obdobi)
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "PHOENIX GROUP";
            EditWindowHeight = 300;
        }

        /// <summary>
        /// Parameterless form. Without a period, Obdobi.Value in DoplneniPocatecnichDat will throw,
        /// so only the other constructor suits data filling.
        /// </summary>
        public Sablona_kpi()
            : base("kpi", "Odměňování")
        {
            _polozky();
            _secondHeader();
            ZakaznikZkratka = "PHOENIX GROUP";
            EditWindowHeight = 300;
        }

        /// <summary>
        /// Uses the database name prem_odmeny, the same id the first template passes to its base
        /// constructor, instead of its own kpi id.
        /// </summary>
        public override string NameIdDb { get { return "prem_odmeny"; } }

        /// <summary>
        /// Builds the KPI columns after the base columns. They are grouped under osoh for the
        /// source data and aktivita for the reward.
        /// </summary>
        protected override void _polozky()
        {
            base._polozky();

            // Read-only start date with no header group. DoplneniPocatecnichDat copies it from
            // prac_pom.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "datum_nastupu",
                                        Popisek = new VlastnostPopisek("Datum nástupu"),
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.DATE,
                                        Typ = TypPolozkyEnum.NESPECIFIKOVANO
                                    });

            // The osoh group holds read-only values that DoplneniPocatecnichDat writes in a single
            // update: contract hours, worked hours, the month's working fund, the bonus rate, the
            // entitlement percentage and the maximum amount.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "hod_uvazek",
                                        Popisek = new VlastnostPopisek("Hod. úvazek"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.HODINY,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "odpracovano",
                                        Popisek = new VlastnostPopisek("Odpracováno"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.HODINY,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "mes_fond",
                                        Popisek = new VlastnostPopisek("Měsíční fond"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.HODINY,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "sazba_prem",
                                        Popisek = new VlastnostPopisek("Sazba prémii"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.NATAZENOZMEZD
                                    });

            // narok_procento and narok_castka have type SUMACNI rather than NATAZENOZMEZD, but
            // they are set by the same update as the columns above. narok_castka equals sazba_prem
            // * narok_procento / 100, rounded.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "narok_procento",
                                        Popisek = new VlastnostPopisek("Nárok %"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                                        Typ = TypPolozkyEnum.SUMACNI
                                    });

            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "narok_castka",
                                        Popisek = new VlastnostPopisek("Max. částka"),
                                        SecondHeader = SecondHeaderEnum.osoh,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.SUMACNI
                                    });

            // The two user-entered reward components under aktivita. Unlike the first template,
            // they have no numeric validator.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "odmena_produktivita",
                                        Popisek = new VlastnostPopisek("Odměna produktivita"),
                                        SecondHeader = SecondHeaderEnum.aktivita,
                                        Editable = new VlastnostEditable(true),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.EDITOVATELNA
                                    });

            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "odmena_chybovost",
                                        Popisek = new VlastnostPopisek("Odměna chybovost"),
                                        SecondHeader = SecondHeaderEnum.aktivita,
                                        Editable = new VlastnostEditable(true),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.EDITOVATELNA
                                    });

            // Total reward and the only column here with a MzdyZapis target, set up with
            // TypHodnotyZapisMzdyPTEnum.CASTKA. PotvrzenaDoMezd reads odmena_celkem by name.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "odmena_celkem",
                                        Popisek = new VlastnostPopisek("Odměna celkem"),
                                        SecondHeader = SecondHeaderEnum.aktivita,
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                                        Typ = TypPolozkyEnum.SUMACNI,
                                        MzdyZapis = new MzdyZapisPT(true, TypHodnotyZapisMzdyPTEnum.CASTKA)
                                    });

            // Info text shown in red. Validace blocks approval when any row of a request has a
            // non-empty value here.
            Polozky.Add(new PolozkaPT(this)
                                    {
                                        NameId = "osoh_info",
                                        Popisek = new VlastnostPopisek("Info"),
                                        Editable = new VlastnostEditable(false),
                                        Visible = new VlastnostVisible(true),
                                        Width = new VlastnostWidth(),
                                        ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                                        Typ = TypPolozkyEnum.SUMACNI,
                                        ForeGroundColor = System.Drawing.Color.Red
                                    });


            // A note column labelled "Poznámka" with a length argument of 100, then the
            // PolozkaJmenoResitelePT column. Both are appended last.
            Polozky.Add(new PolozkaPoznamkaPrepisovatelnaPT(this, "Poznámka", 100));

            Polozky.Add(new PolozkaJmenoResitelePT(this));
        }

        /// <summary>
        /// Captions for the aktivita and osoh groups used by the columns above.
        /// </summary>
        protected override void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection()
            {
                { new SecondHeader() { Key = SecondHeaderEnum.aktivita, Popisek = "Odměna" } },
                { new SecondHeader() { Key = SecondHeaderEnum.osoh, Popisek = "Podklad z poměru a výpočtu mezd" } }
            };
        }

        /// <summary>
        /// Recomputes the osoh columns for one employment and writes them with one update
        /// statement. It also copies datum_nastupu and prac_str from prac_pom.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // odpracovano nets the attendance hours for the period. Records whose cis_pojmy name
            // is 'Kpi odpracováno' add hours, 'Kpi neOdpracováno' subtract hours, and all others
            // count 0. COALESCE turns an empty set into 0. Example: 160 worked and 8 not worked
            // gives 152.
            string select = @"
                select R.hod_uvazek,
                       R.prem_cast,
                       COALESCE((select sum(case when c.nazev = 'Kpi odpracováno' then P.hodiny
                                                 when c.nazev = 'Kpi neOdpracováno' then - P.hodiny
                                                 else 0 end)
                                 from pichacky P
                                 join cis_pojmy c on c.kod = P.kod
                                 where P.os_cislo = R.os_cislo
                                   and P.cislo_pom = R.cislo_pom
                                   and P.datum = @datum), 0) as odpracovano,
                        R.datum_nastupu,
                        R.prac_str
                from prac_pom R
                where R.os_cislo = @os_cislo
                  and R.cislo_pom = @cislo_pom";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZoDatum(Obdobi)
            };
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(select, pars))
            {
                // When prac_pom has no row for the key, the template row is not updated.
                if (dr.Read())
                {
                    // Column 0 is R.hod_uvazek, held in hod_fond and written back to hod_uvazek.
                    // mes_fond receives prac_doby instead.
                    decimal hod_fond = GetNullOrData.GetDecimal(dr, 0, 0m);
                    decimal sazba_prem = GetNullOrData.GetDecimal(dr, 1, 0m);
                    decimal odpracovano = GetNullOrData.GetDecimal(dr, 2, 0m);
                    DateTime datum_nastupu = GetNullOrData.GetDateTime(dr, 3, default(DateTime));
                    string prac_str = GetNullOrData.GetString(dr, 4, string.Empty);

                    // Working-time fund for the whole period, from Obdobi to its last day.
                    // Obdobi.Value throws InvalidOperationException when the instance was built
                    // without a period.
                    decimal prac_doby = AlriDor.Funkce.PracdnySvatky.Get(os_cislo, cislo_pom, Obdobi.Value, Obdobi.Value.PosledniDen()).HodinyCelkem;
                    // Share of the fund that was worked, in percent rounded to two decimals. A
                    // zero fund gives 0 instead of a division by zero. Example: 152 of 168 hours
                    // gives 90.48.
                    decimal nova_fond = (prac_doby > 0 ? Math.Round((odpracovano / prac_doby * 100), 2) : 0);

                    // Entitlement amount. Example: a rate of 5000 at 90.48 % gives 5000 * 0.9048 =
                    // 4524, then TCastka.Round.
                    var hodnota = TCastka.Round(sazba_prem * (nova_fond / 100));

                    // An UPDATE changes nothing when no row exists for the employment and date, so
                    // the template row must already be there. The table name is concatenated and
                    // the values are bound as parameters.
                    string update = "update " + this.TableName + 
                                     " set  hod_uvazek=@hod_uvazek, odpracovano=@odpracovano, mes_fond=@mes_fond, sazba_prem=@sazba_prem, narok_procento=@narok_procento, narok_castka=@narok_castka, datum_nastupu=@datum_nastupu, prac_str=@prac_str where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";

                    var pair = new ParametryPrikazu
                    {
                        new VelmeZoDatum("datum_nastupu", datum_nastupu),
                        new VelmeZoDecimal("hod_uvazek", hod_fond),
                        new VelmeZoDecimal("odpracovano", odpracovano),
                        new VelmeZoDecimal("mes_fond", prac_doby),
                        new VelmeZoDecimal("sazba_prem", sazba_prem),
                        new VelmeZoDecimal("narok_procento", nova_fond),
                        new VelmeZoDecimal("narok_castka", hodnota),
                        new VelmeZoOsCislo("os_cislo", os_cislo),
                        new VelmeZoCisloPom("cislo_pom", cislo_pom),
                        new VelmeZoString("prac_str", prac_str),
                        new VelmeZoDatum("datum", Obdobi.Value)
                    };

                    SqlPrikaz.ExecuteNonQuery(update, true, pair);
                }
            }
        }

        /// <summary>
        /// Same flow as the first template's confirmation. odmena_celkem is both the column read
        /// and the item name passed to OdmenyZapisPrepare, and null or zero totals are skipped.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            string cmd = "select os_cislo, cislo_pom, prac_str, odmena_celkem from " + this.TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi)
            };

            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader( cmd, pars))
            {
                if (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0m);
                    short cp = GetNullOrData.GetInt16(dr, 1, (short)0);
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    decimal? hodnota = GetNullOrData.GetDecimal(dr, 3);

                    if (hodnota != null && hodnota != 0m)
                    {
                        OdmenyZapisPrepare(os_cislo, cp, prac_str, id_poz, obdobi, "odmena_celkem", hodnota);
                    }
                }
            }
        }

        public override List<Tuple<StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            List<Tuple<StrPracPom, string>> list = new List<Tuple<StrPracPom, string>>();

            string ident_nazev = string.Empty;

            var typy = new List<int>();

            // Required comma-separated list of premium type codes. A missing or empty value stops
            // initialisation with an exception.
            string typIndValues = Parametry.ParametrCti<string>("OdměnyKódProWF");

            if (string.IsNullOrEmpty(typIndValues))
            {
                throw new Exception("Není nastaven parametr OdměnyKódProWF, nelze inicializovat šablonu odměn a prémií.");
            }

            // Pieces that fail to parse become 0 and are then dropped together with real zeros, so
            // "4,x,0,7" gives [4, 7]. int.TryParse allows surrounding white space, so "4, 7" also
            // works.
            typy = typIndValues.Split(',').Select(x => int.TryParse(x, out int a) ? a : 0).Where(x => x != 0).ToList();

            // As in the first template, each tuple is tagged with the NameId of the first template
            // in a new collection. An empty collection yields an empty list.
            SablonaPTCollection col = new SablonaPTCollection();

            if (col.Count > 0)
            {
                ident_nazev = col[0].NameId;
                // Same period-overlap and id_pracmist filter as the first template, but
                // employments are chosen by typ_premii instead of workplace.
                string cmd = "select os_cislo, cislo_pom, id_pracmist from prac_pom where typ_premii in(@typ_premii) and datum_nastupu<=@do and (datum_ukonc>=@od or datum_ukonc is null) and id_pracmist is not null";

                var pars = new ParametryPrikazu
                {
                    new VelmeZoDatum("od", obdobi),
                    new VelmeZoDatum("do", obdobi.PosledniDen()),
                    new VelmeZo("typ_premii", System.Data.DbType.Int32, typy)
                };

                using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(cmd, pars))
                {
                    while (dr.Read())
                    {
                        StrPracPom pm = new StrPracPom();

                        pm.OsCislo = GetNullOrData.GetDecimal(dr, 0, 0m);
                        pm.CisloPom = GetNullOrData.GetInt16(dr, 1, (short)0);
                        pm.IdPracmista = GetNullOrData.GetInt32(dr, 2, 0);
                        

                        list.Add(Tuple.Create<StrPracPom, string>(pm, ident_nazev));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Checks the requests being approved against the stored rows of the period. Each data item
        /// is matched through Item1 against id_poz, and Item2 and Item3 are not read. A row with
        /// non-empty osoh_info adds the error.
        /// </summary>
        public override ValidacePozadavku Validace(DateTime obdobi, List<Tuple<int, int, string>> data)
        {
            var validace = new ValidacePozadavku();
            var dt = GetData(obdobi);

            foreach (var t in data)
            {
                // The ?? fallback never applies, because ToList does not return null. Each data
                // item that has flagged rows adds its own copy of the message.
                var lstDant = dt.AsEnumerable().Where(bb => bb.Field<int>("id_poz") == t.Item1 && !string.IsNullOrEmpty(bb.Field<string>("osoh_info"))).ToList() ?? new List<DataRow>();
                if (lstDant.Count > 0)
                {
                    validace.AddErrorMessage("Mezi schvalovanými požadavky jsou záznamy s větší než maximální částkou , nelze pokračovat");
                }
            }

            // When no row is flagged, the returned ValidacePozadavku has no message added.
            return validace;
        }
    }
}
