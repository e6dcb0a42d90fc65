/*
 * Builds the data for a per-employment reward template registered under "LOM", checks edits made
 * to it, and passes confirmed amounts on. DoplneniPocatecnichDat fills each row's computed columns
 * from employment data and the work centre's rates. It also writes a comma-wrapped list of direct
 * superiors into "vedouci". Validace and GetSoucty both depend on that column: Validace drops rows
 * the current user is not listed in, and GetSoucty groups rows by it into ResultSumaCastekLomPT
 * totals. PotvrzenaDoMezd hands a non-zero confirmed castka to OdmenyZapisPrepare, and
 * PomeryProInicializaci chooses which employments get rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Systemizace;
using static AlriDor.ZakSpec.OdmenyJalritor.SablonaPTCollection;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// The key "LOM" here is also assigned to ZakaznikZkratka in both constructors, so the two
    /// values must be kept equal.
    /// </summary>
    [BaseSablonaProZakaznikaAttributePT("LOM")]
    public class Sablona_PremOdmenyLom:SablonaPT
    {
        /// <summary>
        /// Both constructors run the same steps: build the items, set the customer key and edit
        /// window height, then subscribe the change handler. A change to one constructor should be
        /// copied to the other.
        /// </summary>
        public Sablona_PremOdmenyLom() : base("PremOdmenyLom", "Odměňování")
        {
            _polozky();
            ZakaznikZkratka = "LOM";
            EditWindowHeight = 300;
            _bindEvents();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but id_mista and obdobi are passed on to
        /// the base.
        /// </summary>
        public Sablona_PremOdmenyLom(int? id_mista, DateTime? obdobi) :
            base("PremOdmenyLom", "Odměňování", id_mista, obdobi)
        {
            _polozky();
            ZakaznikZkratka = "LOM";
            EditWindowHeight = 300;
            _bindEvents();
        }

        /// <summary>
        /// Attaches the handler once per instance; calling this a second time would make the
        /// handler run twice for each change.
        /// </summary>
        private void _bindEvents()
        {
            ChangeValueEvent += Sablona_PremOdmenyLom_ChangeValueEvent;
        }

        /// <summary>
        /// When the poznamka_prep item of row id_poz is invalidated, a template created for that
        /// row writes null into the item, so a stale text is not left behind.
        /// </summary>
        private void Sablona_PremOdmenyLom_ChangeValueEvent(object sender, int id_poz, SablonaPT sablona, PolozkaPT polozka, bool zneplatneno)
        {
            if (polozka.NameId == "poznamka_prep" & zneplatneno)
            {
                Create(id_poz).UpdatePolozky(null, polozka.NameId, DbType.String, false);
            }
        }

        /// <summary>
        /// Same table name as the literal "prem_odmeny" written into the sablona field of the
        /// default pt_s_porizovani record in DoplneniPocatecnichDat.
        /// </summary>
        public override string NameIdDb { get => "prem_odmeny"; }

        /// <summary>
        /// After the base items, adds this template's columns in display order. Each NameId must
        /// match a column name, because DoplneniPocatecnichDat, Validace, GetSoucty and
        /// PotvrzenaDoMezd look columns up by these strings. Items that are not editable are filled
        /// by code rather than by the user.
        /// </summary>
        protected override void _polozky()
        {
            base._polozky();

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "max_castka",
                Popisek = new VlastnostPopisek("Maximum"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "narok",
                Popisek = new VlastnostPopisek("Nárok"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });

            // castka is the only amount the user types. Its numeric validation names "max_castka"
            // as a string, so renaming that item breaks the limit. PotvrzenaDoMezd reads this
            // column, and on initialisation it is seeded with the narok value.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "castka",
                Popisek = new VlastnostPopisek("Částka"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                MzdyZapis = new MzdyZapisPT(314, TypHodnotyZapisMzdyPTEnum.CASTKA),
                NumericValidation = new NumericValidationPT(null, "max_castka"),
                DuvodValidation = new DuvodValidationPT(false, false, true)
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "odchylka",
                Popisek = new VlastnostPopisek("Odchylka"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            // Limited to 60 characters. Validace demands this text whenever castka is below a
            // positive narok, and the change handler clears it when the item is invalidated.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "poznamka_prep",
                Popisek = new VlastnostPopisek("Zdůvodnění snížení"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(200),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                MaxTextLength = 60,
                DuvodValidation = new DuvodValidationPT(false, false, true)
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "osoh_info",
                Popisek = new VlastnostPopisek("Info"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "skut_procento",
                Popisek = new VlastnostPopisek("Skutečné %"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.PROCENTO,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "bez_naroku",
                Popisek = new VlastnostPopisek("Bez nároku"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            // Hidden list of superior numbers stored as ",a,b,". The leading and trailing commas
            // let Validace test for ",12," without also matching a list that contains "112".
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci_jmeno",
                Popisek = new VlastnostPopisek("Přímý vedoucí"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(200),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "resitel_jmeno",
                Popisek = new VlastnostPopisek("Řešitel"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(200),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });

            // Hidden column holding the rounded (tarif + os_hodn) * smluv_pom_uv that
            // DoplneniPocatecnichDat writes.
            this.Polozky.Add(new PolozkaPT(this)
            {
                NameId = "tarif_osoh",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
            });
        }

        /// <summary>
        /// Runs the base transition first, then refreshes via AktualizaceJmenaResitele(false), the
        /// same call made after initialisation ends.
        /// </summary>
        protected override void OnNepotvrzenoToPotvrzeno(object sender, int args)
        {
            base.OnNepotvrzenoToPotvrzeno(sender, args);
            this.AktualizaceJmenaResitele(false);
        }

        /// <summary>
        /// Sets OsCislo and CisloPom, loads employment values and the work centre's rates, and
        /// derives max_castka and narok. On initialisation only, it replaces the default castka
        /// record. It then writes bez_naroku and the superior columns.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            this.OsCislo = os_cislo;
            this.CisloPom = cislo_pom;

            ParametryPrikazu sqlPar = new ParametryPrikazu() {
                new VelmeZo("os_cislo",DbType.Decimal,os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZoDatum(Obdobi),
            };

            // Fallbacks for missing values: smluv_pom_uv defaults to 1, and with druh_pom left at
            // "" the calculation block is skipped, so both amounts stay 0.
            string mimoevidence = string.Empty;
            decimal tarif = 0;
            decimal os_hodn = 0;
            DateTime datum_nastupu = DateTime.Now;
            DateTime? datum_nastupu_nova = null;
            DateTime? datum_ukonce = null;
            string PRAC_STR = string.Empty;
            string druh_pom = "";
            decimal smluv_pom_uv = 1;

            object[] hodnoty = new object[8];
            // The results in hodnoty follow the order of this name array, so index 5 (zk_doba)
            // becomes datum_nastupu_nova. Adding a name means changing the array size and every
            // index below.
            Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] {
                       "tarif",
                       "os_hodn",
                       "datum_nastupu",
                       "datum_ukonc",
                       "prac_str",
                       "zk_doba",
                       "druh_pom",
                       "smluv_pom_uv"
                    }, Obdobi.Value, out hodnoty);

            tarif = (decimal)hodnoty[0].SafeDecimal();
            os_hodn = (decimal)hodnoty[1].SafeDecimal();
            datum_nastupu = Convert.ToDateTime(hodnoty[2]);

            if (hodnoty[3] != null && hodnoty[3] != DBNull.Value)
                datum_ukonce = Convert.ToDateTime(hodnoty[3]);

            if (hodnoty[4] != null && hodnoty[4] != DBNull.Value)

                PRAC_STR = Convert.ToString(hodnoty[4]);

            if (hodnoty[5] != null && hodnoty[5] != DBNull.Value)
                datum_nastupu_nova = Convert.ToDateTime(hodnoty[5]);

            if (hodnoty[6] != null && hodnoty[6] != DBNull.Value)
                druh_pom = Convert.ToString(hodnoty[6]);

            if (hodnoty[7] != null && hodnoty[7] != DBNull.Value)
                smluv_pom_uv = Convert.ToDecimal(hodnoty[7]);

            ParametryPrikazu sqlPPrac = new ParametryPrikazu() {
                new VelmeZoPracStr("stred",PRAC_STR)
            };

            decimal cena_osoh = 0;
            decimal cena_osoh_max = 0;

            decimal CENA_NIZSI = 0;
            decimal CENA_VYSSI = 0;

            // If the work centre has no row, CENA_NIZSI and CENA_VYSSI stay 0, so max_castka and
            // narok are written as 0.
            using (var dr = SqlPrikaz.ExecuteReader("select cena_nizsi, cena_vyssi from stred where str=@stred", sqlPPrac))
            {
                if (dr.Read())
                {
                    CENA_NIZSI = GetNullOrData.GetDecimal(dr, 0, 0);
                    CENA_VYSSI = GetNullOrData.GetDecimal(dr, 1, 0);
                }
            }

            // Only druh_pom "1" can receive an amount. The checks run in order and the first match
            // sets the reason. A null datum_ukonce or datum_nastupu_nova makes its comparison
            // false, so an open-ended or probation-free employment skips that branch.
            if (druh_pom == "1")
            {
                if (Dny_Mimo.Get(os_cislo, cislo_pom, Obdobi.Value, Obdobi.Value.PosledniDen()) > 0)
                    mimoevidence = "Mimoevidence";
                else if (datum_nastupu > Obdobi)
                {
                    mimoevidence = "Nástup v průběhu měsíce";
                }
                else if (datum_ukonce < Obdobi.Value.PosledniDen())
                {
                    mimoevidence = "Výstup před koncem měsíce";
                }
                else if (datum_nastupu_nova >= Obdobi.Value)
                {
                    mimoevidence = "Zkušební doba";
                }

                // Amounts are computed only when no reason was found; otherwise both remain 0
                // while tarif_osoh is still written.
                if (string.IsNullOrEmpty(mimoevidence))
                {
                    // Example: tarif 20000, os_hodn 5000, CENA_VYSSI 20, CENA_NIZSI 10 and
                    // smluv_pom_uv 0.5 give max 25000 * 0.20 * 0.5 = 2500 and narok 1250.
                    // Math.Round on decimals rounds halves to even, so 2.5 becomes 2.
                    cena_osoh_max= (tarif + os_hodn) *(CENA_VYSSI/100)  * smluv_pom_uv;
                    cena_osoh = (tarif + os_hodn) *(CENA_NIZSI/100)  * smluv_pom_uv;
                    cena_osoh = Math.Round(cena_osoh, 0);
                    cena_osoh_max = Math.Round(cena_osoh_max, 0);
                }
            }

            // These three columns are written on both initialisation and update, whatever the
            // reason check found.
            _updatePolozky(os_cislo, cislo_pom, TableName, Math.Round((tarif + os_hodn) * smluv_pom_uv), "tarif_osoh");
            _updatePolozky(os_cislo, cislo_pom, TableName, cena_osoh_max, "max_castka");
            _updatePolozky(os_cislo, cislo_pom, TableName, cena_osoh, "narok");
            // pouze pri inicializaci...
            if (aktualizace_incicializace == InicializaceNeboAktualizaceSablonyPT.Inicializace)
            {
                // Deletes the earlier default castka record for this employment and period before
                // inserting a new one, so repeated initialisation does not add copies. The match
                // is on duvod 'Výchozí hodnota', so the duvod inserted below must keep exactly
                // that text.
                SqlPrikaz.ExecuteNonQuery($"delete from pt_s_porizovani where os_cislo={os_cislo} " +
                                                       $"and cislo_pom={cislo_pom} " +
                                                       $"and datum={SqlPrikaz.DateTimeToString(Obdobi.Value)}" +
                                                       $" and polozka='castka' and duvod='Výchozí hodnota'", true, null);

                // The seeded castka equals narok (cena_osoh) and is stored already confirmed
                // (potvrzeno 1) and deletable.
                pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.import, new str_pt_s_porizovani()
                {
                    os_cislo = os_cislo,
                    cislo_pom = cislo_pom,
                    datum = Obdobi.Value,
                    castka = cena_osoh,
                    datum_cas = DateTime.Now,
                    polozka = "castka",
                    potvrzeno = 1,
                    faze = 1,
                    delete_enabled = true,
                    id_poz = id_poz,
                    sablona = "prem_odmeny",
                    sablona_db_name = TableName,
                    duvod = "Výchozí hodnota",
                    user = Globals.User

                });
            }
            // bez_naroku is written only when a reason exists; an empty reason leaves whatever
            // value the column already holds.
            if (!string.IsNullOrEmpty(mimoevidence))
            {
                _updatePolozky(os_cislo, cislo_pom, TableName, mimoevidence,
                    "bez_naroku", DbType.String, false);
            }

            List<int> AlreadyList = new List<int>();

            StrukturaOrganizace struktura = new StrukturaOrganizace();
            OSC_POMER p = new OSC_POMER();
            p.Os_cislo = os_cislo;
            p.Cislo_pom = cislo_pom;
            int? poz_v_organiz = null;
            // AlreadyList is replaced through the out parameter, so the list created above is not
            // the one used afterwards.
            var TestovaniPrimychVedoucich = struktura.NajdiPrimeNadrizene(p, poz_v_organiz, Obdobi.Value, out AlreadyList,
                false,true, true);
            if (TestovaniPrimychVedoucich.Count > 0)
            {
                // Example: superiors 101 and 205 give ",101,205,". vedouci_jmeno takes the name of
                // the first superior only. With no superiors found, both columns are left
                // unchanged.
                var vedouciOs = "," + string.Join(",", TestovaniPrimychVedoucich.Select(aa => aa.Os_cislo)) + ",";
                _updatePolozky(os_cislo, cislo_pom, TableName, vedouciOs, "vedouci", DbType.String, false);
                _updatePolozky(os_cislo, cislo_pom, TableName, Pracovnik.CeleJmeno(TestovaniPrimychVedoucich[0].Os_cislo), "vedouci_jmeno", DbType.String, false);
            }
        }

        public override void OnInicializaceWfASablonyOneEnd()
        {
            this.AktualizaceJmenaResitele(false);
        }

        /// <summary>
        /// data holds tuples whose Item1 is an id_poz. Two checks run: one on the sum of the user's
        /// own rows, and one per requested row on a missing reason text.
        /// </summary>
        public override ValidacePozadavku Validace(DateTime obdobi, List<Tuple<int, int, string>> data)
        {
            ValidacePozadavku vp = new ValidacePozadavku();

            var EditovanaData = GetData(obdobi);
            // The copy is taken before rows are removed, so the second check sees every row, not
            // just those of the current user.
            var dataCopy = EditovanaData.Copy();

            // vymazat navic zaznamy, ktere nepatri prihlasenemu - radky je mozne editovat pouze vedoucim...
            var radkyKVymazani = EditovanaData.AsEnumerable().Where(aa => aa.Field<string>("vedouci") == null ||
                 !aa.Field<string>("vedouci").Contains("," + Globals.OsCisloAktUserNeboZastupovany.ToString() + ",")).ToList();

            // The rows to remove were first collected with ToList, because removing rows while
            // enumerating the table itself would fail.
            foreach (var radek in radkyKVymazani)
            {
                EditovanaData.Rows.Remove(radek);
            }

            // Totals are computed over the remaining rows only, and the first group's values are
            // read. Rows with different vedouci strings, such as ",5," and ",5,7,", form separate
            // groups.
            var vysledek = (ResultSumaCastekLomPT)((ResultSumaCastekLomContainerPT)(GetSoucty(EditovanaData))).Data[0];
            // A positive Rozdil means SumaCastek exceeds SumaNaroku, for example 6000 against
            // 5000. It becomes an error only if a requested row has castka above 0.
            if (vysledek.Rozdil > 0)
            {
                List<int> pozadavkyOID = data.Select(aa => aa.Item1).ToList();

                if (EditovanaData.AsEnumerable().Where(aa => aa.Field<decimal?>("castka") > 0 && pozadavkyOID.Contains(aa.Field<int>("id_poz"))).Count() > 0)
                    vp.AddErrorMessage($"Suma čerpání: {vysledek.SumaCastek} což je více než suma nároků: {vysledek.SumaNaroku}, rozdíl: {vysledek.Rozdil}, nelze pokračovat");
            }

            // odchylka nesmi byt zaporna bez vyplneneho duvodu
            data.ForEach(aa =>
            {
                // A null castka or narok makes the lifted comparisons false, so such rows never
                // trigger this. The message is added once for each matching tuple, so the same
                // text can appear more than once.
                if (dataCopy.AsEnumerable().Where(bb => bb.Field<int>("id_poz") == aa.Item1 &&
                      bb.Field<decimal?>("castka") < bb.Field<decimal?>("narok") &&
                      bb.Field<decimal?>("narok") > 0 &&
                      string.IsNullOrEmpty(bb.Field<string>("poznamka_prep"))
                    ).ToList().Count > 0)
                    vp.AddErrorMessage($"Částka je menší než nárok a není vyplněna poznámka, nelze pokračovat");
            });

            return vp;
        }

        /// <summary>
        /// Falls back to GetData(Obdobi.Value) when no table is passed, then groups the rows that
        /// have a vedouci value by that exact string.
        /// </summary>
        public override object GetSoucty(DataTable aTable = null)
        {
            // Turns a vedouci key into its first number and that person's name. For example
            // ",101,205," gives 101 and the name of 101. An empty key gives (null, ""). When the
            // first entry does not parse, TryParse leaves 0 and no name is looked up.
            Func<string, (decimal? oscislo, string jmeno)> f_oc_jmeno = klic =>
            {
                string julmeno = string.Empty;
                string value = string.Empty;
                if (string.IsNullOrEmpty(klic))
                {
                    return (null, julmeno);
                }
                var values = klic.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length > 0)
                {
                    value = values[0];
                }
                decimal oscislo = 0;
                if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out oscislo))
                {
                    if (oscislo > 0)
                        julmeno = Pracovnik.CeleJmeno(oscislo);
                }
                return (oscislo, julmeno);
            };

            if (aTable == null)
            {
                aTable = GetData(Obdobi.Value);
            }
            var container = new ResultSumaCastekLomContainerPT();

            // Use LINQ to perform the grouping
            var grouped = aTable.AsEnumerable()
                .Where(ss => ss.Field<string>("vedouci") != null)
                .GroupBy(row => row.Field<string>("vedouci")) // Group by the vedouci column's value
                .Select(g => new ResultSumaCastekLomPT
                {
                    VedouciOsCislo = f_oc_jmeno(g.Key).oscislo,
                    Vedouci = f_oc_jmeno(g.Key).jmeno,
                    SumaNaroku = g.Sum(row => row.Field<decimal>("narok")),
                    SumaCastek = g.Sum(row => row.Field<decimal>("castka"))
                }).ToList();

            // Each group becomes one ResultSumaCastekLomPT in the container, in the order GroupBy
            // first meets each key.
            container.Data.AddRange(grouped);

            return container;

        }

        /// <summary>
        /// Reads the confirmed row for id_poz and obdobi and uses only the first row returned. A
        /// null or zero castka is skipped; any other value is passed to OdmenyZapisPrepare under
        /// item "castka".
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            string sqlQuery = @"select os_cislo, cislo_pom, prac_str, castka from " + TableName + @" where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";

            ParametryPrikazu para = new ParametryPrikazu() {
                new VelmeZo("id_poz",DbType.Int32,id_poz),
                new VelmeZo("datum",DbType.Date,obdobi)
            };

            using (var dr = SqlPrikaz.ExecuteReader(sqlQuery, para))
            {
                if (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, 0);
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    decimal? castka = GetNullOrData.GetDecimal(dr, 3);
                    if (castka != null)
                    {
                        if (castka != 0)
                        {
                            OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "castka", castka);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns employments with druh_pom '1' and a work place that overlap the period from
        /// obdobi to its last day. An employment starting on the last day qualifies; one that ended
        /// the day before obdobi does not. Each entry is paired with the NameId of the first
        /// template in a new SablonaPTCollection; if that collection is empty, the list comes back
        /// empty.
        /// </summary>
        public override List<System.Tuple<StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            List<System.Tuple<StrPracPom, string>> retValue = new List<Tuple<StrPracPom, string>>();

            string _PT_SablonaOdmenyName = string.Empty;

            SablonaPTCollection spc = new SablonaPTCollection();
            if (spc.Count > 0)
            {
                _PT_SablonaOdmenyName = spc[0].NameId;

                ParametryPrikazu sqlP = new ParametryPrikazu() {
                    new VelmeZoDatum("od",obdobi),
                    new VelmeZoDatum("do",obdobi.PosledniDen()),
                };

                // pokud neni druh pomer 1 - neinicializujeme

                using (var dr = SqlPrikaz.ExecuteReader(@"select os_cislo, cislo_pom, id_pracmist from prac_pom where druh_pom='1' " +
                    " and datum_nastupu<=@do " +
                    " and (datum_ukonc>=@od or datum_ukonc is null) " +
                    " and id_pracmist is not null", sqlP))
                {
                    while (dr.Read())
                    {
                        retValue.Add(new Tuple<StrPracPom, string>(new StrPracPom()
                        {
                            OsCislo = GetNullOrData.GetDecimal(dr, 0, 0),
                            CisloPom = GetNullOrData.GetInt16(dr, 1, 0),
                            IdPracmista = GetNullOrData.GetInt32(dr, 2, 0),
                        }, _PT_SablonaOdmenyName));
                    }
                }
            }
            return retValue;
        }

    }

    /// <summary>
    /// Result container filled by GetSoucty; Validace casts its Data items back to
    /// ResultSumaCastekLomPT. It is shown in a window, not a panel.
    /// </summary>
    public class ResultSumaCastekLomContainerPT : ResultSumaCastekBasePT
    {
        public ResultSumaCastekLomContainerPT()
        {
            PanelVisible =false;
            WindowVisible = true;
            Data = new List<Object>();

        }

    }
    /// <summary>
    /// Totals for one vedouci group, as built by GetSoucty.
    /// </summary>
    public class ResultSumaCastekLomPT
    {
        public decimal? VedouciOsCislo { get; set; }
        public string Vedouci { get; set; }
        /// <summary>
        /// The number and name joined by a space; a null VedouciOsCislo leaves a leading space.
        /// </summary>
        public string VedouciCele { get =>
                $@"{VedouciOsCislo?.ToString()} {Vedouci}";
        }
        public decimal SumaNaroku { get; set; }
        public decimal SumaCastek { get; set; }
        /// <summary>
        /// Positive when more is drawn than allowed: SumaCastek 6000 and SumaNaroku 5000 give 1000.
        /// </summary>
        public decimal Rozdil => SumaCastek - SumaNaroku;

    }
}
