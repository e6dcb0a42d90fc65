/*
 * Defines a bonus request template that computes each employee's bonus as a percentage of the
 * tariff, links each row to the employee's direct superior and funds a budget per superior group
 * with the summed bonuses. PomeryProInicializaci lists the employment relations to initialize, and
 * DoplneniPocatecnichDat fills tarif, premiezad and the superior columns one relation at a time.
 * InicializaceEnd reads the superior columns written there, grouping rows by superior, workplace
 * and prac_str to create or find a budget and store its id in premiesch_b_id. getDataEnd hides
 * rows without a superior, GetSoucty reports budget balances per superior through the helper
 * result classes, and PotvrzenaDoMezd sends an approved premiesch amount to payroll. The rate
 * comes from a portal parameter read in the parameterized constructor and reaches every row
 * through SazbaPremie.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using AlriDor.Pozadavky;
using AlriDor.Systemizace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Registers the template under the customer abbreviation that both constructors also assign to
    /// ZakaznikZkratka, so the two strings must match.
    /// </summary>
    [SablonaPTCollection.BaseSablonaProZakaznikaAttributePT("CZ FENNERO")]
    public class Sablona_PremOdmValdeRa : SablonaPT
    {
        #region construktor
        /// <summary>
        /// Bonus rate in percent. It stays 0 when the parameterless constructor is used, and
        /// DoplneniPocatecnichDat throws while it is 0.
        /// </summary>
        private decimal _sazbaPrem;

        public Sablona_PremOdmValdeRa(int? id_mista, DateTime? obdobi) : base("PremOdmValdeRa", "Odměňování", id_mista, obdobi)
        {
            _polozky();
            ZakaznikZkratka = "CZ FENNERO";

            // When StrDecNum yields null, the rate falls back to 0. Example: a parameter value of
            // 10 means 10 percent of the tariff.
            _sazbaPrem = F_String.StrDecNum(Parametry.ParametrCti("SazbaPrémie")) ?? 0.0m;
        }

        /// <summary>
        /// Procentní hodnota ze setu
        /// </summary>
        public decimal SazbaPremie
        {
            get { return _sazbaPrem; }
        }

        /// <summary>
        /// Database identifier of this template, separate from the "PremOdmValdeRa" name passed to
        /// the base constructor.
        /// </summary>
        public override string NameIdDb
        {
            get { return "prem_odmeny"; }
        }

        /// <summary>
        /// Builds the same columns but never reads the portal parameter, so SazbaPremie is 0 on
        /// instances created this way.
        /// </summary>
        public Sablona_PremOdmValdeRa() : base("PremOdmValdeRa", "Odměňování")
        {
            _polozky();
            ZakaznikZkratka = "CZ FENNERO";
        }
        #endregion

        /// <summary>
        /// Calls the base list first, so the inherited columns come before the ones added here in
        /// Polozky.
        /// </summary>
        protected override void _polozky()
        {
            base._polozky();
            // tarif and premiezad are read-only amounts filled by DoplneniPocatecnichDat.
            // premiezad is the value InicializaceEnd sums into the superior's budget.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "tarif",
                Popisek = new VlastnostPopisek("Tarif"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });

            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiezad",
                Popisek = new VlastnostPopisek("Prémie"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            });

            // The only editable amount is the approved bonus. It passes 301 to both BudgetyPT and
            // MzdyZapisPT and is validated numerically against the budget whose id sits in the
            // hidden premiesch_b_id column.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiesch",
                Popisek = new VlastnostPopisek("Schválená"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                Budgety = new BudgetyPT(301),
                MzdyZapis = new MzdyZapisPT(301),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                NumericValidation = new NumericValidationPT("premiesch_b_id", 0)
            });

            // Hidden budget columns. InicializaceEnd writes premiesch_b_id and GetSoucty groups by
            // it, while PotvrzenaDoMezd reads premiesch_b_guid for the reservation.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiesch_b_id",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(0),
                ObsahHodnoty = ObsahHodnotyPTEnum.BUDGET_ID,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "premiesch_b_guid",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(0),
                ObsahHodnoty = ObsahHodnotyPTEnum.BUDGET_GUID,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });

            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "nepriznano",
                Popisek = new VlastnostPopisek("Nepřiznáno"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI
            });

            // Free-text reason column, 200 wide, checked by DuvodValidationPT with the flags
            // exactly as given.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "poznamka_pt",
                Popisek = new VlastnostPopisek("Zdůvodnění snížení"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(200),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationPT(false,false,true)
            });
            // Superior columns written by DoplneniPocatecnichDat. The number and name are visible;
            // cislo_pom and id_pm stay hidden but still form part of the grouping key in
            // InicializaceEnd.
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci_os_cislo",
                Popisek = new VlastnostPopisek("Vedoucí os. číslo"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });

            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci_cislo_pom",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci_id_pm",
                Popisek = new VlastnostPopisek(""),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });
            Polozky.Add(new PolozkaPT(this)
            {
                NameId = "vedouci_jmeno",
                Popisek = new VlastnostPopisek("Vedoucí jméno"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO
            });
        }
        /// <summary>
        /// Fills one employment relation. It reads the tariff and the two workload values for the
        /// period, derives tarif and premiezad, and writes both. It then looks up the direct
        /// superior and stores that superior's identity on the same row.
        /// </summary>
        public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            decimal tarif = 0.0m;
            decimal premie = 0.0m;

            object[] hodnoty = new object[] {};
            Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "tarif", "zak_uvazek", "hod_uvazek" }, Obdobi.Value, out hodnoty, null);
            tarif = (decimal)hodnoty[0].SafeDecimal();
            decimal zak_uvazek = (decimal)hodnoty[1].SafeDecimal();
            decimal hod_uvazek = (decimal)hodnoty[2].SafeDecimal();

            // Checked after the payroll read but before any write, so a missing rate leaves this
            // relation's row untouched and throws.
            if (SazbaPremie == 0)
                throw new Exception("Portálový parametr 'SazbaPrémie' není nastaven na platnou hodnotu větší než nula. Nelze pokračovat");

            // Reduced workload case. tarif is scaled by hod_uvazek / zak_uvazek and rounded to
            // whole units before the bonus is taken, so the stored tarif is the scaled one.
            // Example: tarif 30000, zak_uvazek 40, hod_uvazek 30 and rate 7.5 give tarif 22500 and
            // premie truncate(1687.5) = 1687.
            if (zak_uvazek > hod_uvazek)
            {
                if(zak_uvazek > 0)
                {
                    // Math.Round without a mode uses banker's rounding. For example, 22500.5
                    // becomes 22500 and 22501.5 becomes 22502.
                    tarif = Math.Round(tarif * (hod_uvazek / zak_uvazek), 0);
                    premie = Math.Truncate(tarif * SazbaPremie / 100);
                }
                else
                {
                    // Reached only when zak_uvazek is not positive yet still larger than
                    // hod_uvazek. premie is 0 and tarif keeps its unscaled value.
                    premie = 0;
                }
            }
            else
            {
                // Full workload: Math.Truncate drops the fraction toward zero. Example: 25555 at
                // 10 percent gives 2555.5 and stores 2555.
                premie = Math.Truncate(tarif * SazbaPremie / 100);
            }

            // Both amounts are written before the superior lookup, so they persist even when no
            // superior is found.
            _updatePolozky(os_cislo, cislo_pom, TableName, tarif, "tarif");
            _updatePolozky(os_cislo, cislo_pom, TableName, premie, "premiezad");

            List<int> id_pms = new List<int>();

            var so = new StrukturaOrganizace();

            OSC_POMER osc = new OSC_POMER();
            osc.Os_cislo = os_cislo;
            osc.Cislo_pom = cislo_pom;

            // NajdiPrimeNadrizene returns the direct superiors and, through id_pms, their
            // workplace ids. Only the first entry of each list is used below.
            var os = so.NajdiPrimeNadrizene(osc, null, Obdobi.Value, out id_pms, false, true, true);
            // If either list is empty, the superior columns stay null. getDataEnd then removes the
            // row from returned data, and the InicializaceEnd query skips it.
            if(os.Count>0 && id_pms.Count>0)
            {
                string sql = "update " + TableName + " set vedouci_jmeno=@vedouci_jmeno, vedouci_os_cislo=@vedouci_os_cislo, " +
                    "vedouci_cislo_pom=@vedouci_cislo_pom, vedouci_id_pm=@vedouci_id_pm  where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";
                // The name is cut to 100 characters before trimming. The target row is matched by
                // employee number, relation and period date.
                ParametryPrikazu pr = new ParametryPrikazu
                {
                    new VelmeZoString("vedouci_jmeno", Pracovnik.CeleJmeno(os.Select(aa=>aa.Os_cislo).First()).Left(100).SafeTrim()),
                    new VelmeZoOsCislo("vedouci_os_cislo", os.Select(aa=>aa.Os_cislo).First()),
                    new VelmeZoCisloPom("vedouci_cislo_pom", os.Select(aa=>aa.Cislo_pom).First()),
                    new VelmeZoInt32("vedouci_id_pm", id_pms[0]),
                    new VelmeZoOsCislo("os_cislo",os_cislo),
                    new VelmeZoCisloPom("cislo_pom",cislo_pom),
                    new VelmeZoDatum("datum", Obdobi.Value),
                };
                SqlPrikaz.ExecuteNonQuery(sql, true, pr);
            }
        }

        /// <summary>
        /// After the base completion, this walks each distinct group of superior number, relation,
        /// workplace and prac_str for the period. For each group it ensures a budget exists, books
        /// the summed premiezad as a movement and links every row of the group to the budget id.
        /// </summary>
        public override void InicializaceEnd()
        {
            base.InicializaceEnd();

            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZoDatum("datum", Obdobi.Value));

            // The joins with stred and prac_mist are inner joins. Rows whose prac_str has no stred
            // record, or whose vedouci_id_pm has no workplace, get no budget.
            string sql = "select distinct A.vedouci_os_cislo, A.vedouci_cislo_pom, A.vedouci_id_pm, A.prac_str, S.nazev, P.cis_pracmist from " + 
                TableName + " A, stred S, prac_mist P " +
                " where A.datum=@datum and A.prac_str=S.str and P.id_pracmist=A.vedouci_id_pm " +
                " and vedouci_os_cislo is not null";

            using(var dr = SqlPrikaz.ExecuteReader(sql, p))
            {
                while (dr.Read())
                {
                    // The fallback values apply only to NULL columns; vedouci_os_cislo cannot be
                    // NULL here because of the query filter.
                    decimal v_os_cislo = GetNullOrData.GetDecimal(dr, 0, 0.0m);
                    short v_cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);
                    int v_id_pm = GetNullOrData.GetInt32(dr, 2, 0);
                    string prac_str = GetNullOrData.GetString(dr, 3, "").Trim();
                    string nazev_str = GetNullOrData.GetString(dr, 4, "").Trim();
                    string cis_pm_ved = GetNullOrData.GetString(dr, 5, "").Trim();

                    var nb = this._kodNazevBudgetu(cis_pm_ved,prac_str,nazev_str);
                    
                    string kod_budgetu = nb.Item1;
                    string nazev_budgetu = nb.Item2;

                    var pr = new ParametryPrikazu
                    {
                        new VelmeZoOsCislo ("v_os_cislo", v_os_cislo),
                        new VelmeZoCisloPom("v_cislo_pom", v_cislo_pom),
                        new VelmeZoInt32("vedouci_id_pm",v_id_pm),
                        new VelmeZoString("prac_str", prac_str),
                        new VelmeZoDatum("datum",Obdobi.Value)
                    };

                    // Sums premiezad over the same group key as the outer row, with 0.0m passed as
                    // the fallback. pr is passed by ref and later reused for the update.
                    var sum_premie = SqlPrikaz.ExecuteScalar<decimal>("select sum(A.premiezad) from " + TableName +
                        "  A  where A.vedouci_os_cislo=@v_os_cislo and A.vedouci_cislo_pom=@v_cislo_pom" +
                        " and A.vedouci_id_pm=@vedouci_id_pm and A.prac_str=@prac_str " +
                        " and A.datum=@datum ",0.0m, ref pr);

                    // Loads the values of attribute 118 on the superior's workplace. Checking the
                    // budget code among them tells whether the budget was already created on an
                    // earlier run.
                    var pm = new PracMistAtrib(new List<int> { v_id_pm }, new List<short> { 118 }, null, Obdobi, null, false);
                    var lback = pm.AtributyList;
                    var lst = lback.Select(m => m.Hodnota).ToList();
                    int id_budgetu = 0;
                    // For a new code, this creates a budget valid from the period for 20 years,
                    // passing "118" and "301" among its arguments. It then records the code on the
                    // workplace so the next run resolves it instead. A non-empty r throws after
                    // the budget has already been created.
                    if (lst != null && !lst.Contains(kod_budgetu))
                    {
                        id_budgetu = Pozadavekbudget.ZalozBudget(kod_budgetu, nazev_budgetu, Obdobi.Value, Obdobi.Value.AddYears(20),
                            10, "118", ViceIco.GetIdPodnikuZamestnance(v_os_cislo), 1, null, null, 2, "301");
                        
                        var r = string.Empty;
                        
                        AtributyPM.Insert(v_id_pm, 118, kod_budgetu, Obdobi.Value, null, ref r);

                        if (!string.IsNullOrEmpty(r))
                            throw new Exception("Chyba při ukládání atributu k pracovnímu místu vedoucího. " + r);
                    }
                    else
                    {
                        // For an existing code, the budget id is resolved from the code for the
                        // period.
                        id_budgetu = Pozadavekbudget.GetIdBudgetuZKodu(kod_budgetu, Obdobi.Value);
                    }

                    // Deleting the "Vygenerováno" movements before saving the new one keeps
                    // repeated initializations from booking the sum twice. When the sum is 0 or
                    // less, any earlier generated movement stays in place.
                    if (sum_premie > 0)
                    {
                        Pozadavekbudget.DeletePohybPodlePopisu(id_budgetu, 1, Obdobi.Value , "Vygenerováno");

                        Pozadavekbudget.UlozPohyb(Guid.NewGuid().ToString(), 0, id_budgetu,
                            1, null, 0, null, sum_premie, DateTime.Now.Date, Obdobi.Value , null, null, "Vygenerováno");
                    }

                    // pr already holds the group key from the sum query, so adding the id lets one
                    // update set premiesch_b_id on every row of the group.
                    pr.Add(new VelmeZoInt32("premiesch_b_id", id_budgetu));
                    SqlPrikaz.ExecuteNonQuery("update " + TableName + " " +
                        " set premiesch_b_id=@premiesch_b_id " + " where vedouci_os_cislo=@v_os_cislo " +
                        " and vedouci_cislo_pom=@v_cislo_pom and vedouci_id_pm=@vedouci_id_pm and prac_str=@prac_str and datum=@datum",ref pr,true);

                }
            }

        }
        /// <summary>
        /// Builds the budget code and name from the superior's workplace number, prac_str and stred
        /// name. Example: "PM0042" and "4100" give the code "PM0042 4100" (11 characters, within
        /// Left(15)), and the name "Sklad" gives "BG_PM0042 Sklad". The code serves as the lookup
        /// key on later runs, so its format must stay stable.
        /// </summary>
        private (string,string) _kodNazevBudgetu(string cis_pm_ved,string prac_str,string nazev_str)
        {
            string kod_budgetu = (cis_pm_ved + " " + prac_str).Left(15);
            string nazev_bududgetu = "BG_" + cis_pm_ved + " " + nazev_str;

            return (kod_budgetu, nazev_bududgetu);
        }

        /// <summary>
        /// Adds no checks: it returns a new ValidacePozadavku without reading obdobi or data.
        /// </summary>
        public override ValidacePozadavku Validace(DateTime obdobi, List<Tuple<int, int, string>> data)
        {
            ValidacePozadavku v = new ValidacePozadavku();

            return v;
        }

        /// <summary>
        /// Reads a confirmed row of request id_poz for the period and passes its approved bonus to
        /// payroll. It also records the budget reservation identified by premiesch_b_guid.
        /// </summary>
        public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            string sql = "select os_cislo, cislo_pom, prac_str, premiesch, premiesch_b_guid from " + TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";

            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZo("id_poz",DbType.Int32, id_poz),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, p))
            {
                if (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0.0m);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, (short) 0);
                    string prac_str = GetNullOrData.GetString(dr, 2, "").Trim();
                    decimal? premieSch = GetNullOrData.GetDecimal(dr, 3);
                    string premieSchBguid = GetNullOrData.GetString(dr, 4, "");
                    
                    // A NULL or zero approved amount sends nothing to payroll and records no
                    // reservation.
                    if (premieSch.HasValue && premieSch != 0.0m)
                    {
                        OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiesch", premieSch);
                        Pozadavekbudget.zapisRezervaci(null, premieSchBguid);
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public override void AplikujVazbuNaBudgety(int id_poz, string polozka)
        {
            base.AplikujVazbuNaBudgety(id_poz, polozka);
        }
        /// <summary>
        /// Builds one summary line per distinct superior number, name and budget id in the period
        /// data. Each line combines budget balances from Pozadavekbudget with totals taken from the
        /// data table.
        /// </summary>
        public override object GetSoucty(System.Data.DataTable aTable = null)
        {
            ResultSumaCastekValdeRaContainerPT containerResult;
            
            try
            {
                containerResult = new ResultSumaCastekValdeRaContainerPT();
                var data = GetData(Obdobi.Value);

                // Anonymous types compare by value, so Distinct merges rows with equal superior,
                // name and budget id. Field<int> throws on a NULL premiesch_b_id, so every row
                // needs that id set.
                foreach (var key in data.AsEnumerable().Select(row => new { VedouciOsCislo = row.Field<decimal>("vedouci_os_cislo"), VedouciJmeno = row.Field<string>("vedouci_jmeno"), VedouciIdBudgetu = row.Field<int>("premiesch_b_id") }).Distinct())
                {
                    decimal zustatkem = 0.0m;
                    decimal prebytek = 0.0m;
                    decimal rezerv = 0.0m;
                    
                    // najde se pro budget jeho zůstatek, prebytek, rezervace
                    Pozadavekbudget.getZustatekARezervace(key.VedouciIdBudgetu, ref zustatkem, ref prebytek, ref rezerv);
                    
                    // pohyby
                    DataTable t = Pozadavekbudget.GetPohyby(key.VedouciIdBudgetu, Obdobi.Value);
                    // Outgoing transfers are movements with smer_pohybu -1 and druh_pohybu 110;
                    // incoming ones have smer_pohybu 1 and druh_pohybu 10. Each set is summed over
                    // castka.
                    decimal sumaPryc = t.AsEnumerable().Where(aa => aa.Field<Int16>("smer_pohybu") == -1 && aa.Field<Int16>("druh_pohybu") == 110).Sum(aa => aa.Field<decimal>("castka"));
                    decimal sumaSem = t.AsEnumerable().Where(aa => aa.Field<Int16>("smer_pohybu") == 1 && aa.Field<Int16>("druh_pohybu") == 10).Sum(aa => aa.Field<decimal>("castka"));

                    // These two totals are taken over every row of data. Sum over decimal? skips
                    // NULLs and returns 0 when all values are NULL.
                    decimal? premieSchvalenaSum = data.AsEnumerable().Sum(aa => aa.Field<decimal?>("premiesch"));
                    decimal premieNeSchvalenaSum = data.AsEnumerable().Sum(aa => aa.Field<decimal>("nepriznano"));
                    
                    ResultSumaCastekValdeRaPT result;
                    // PremieZadana takes the budget remainder filled in by getZustatekARezervace.
                    result = new ResultSumaCastekValdeRaPT()
                    {
                        VedouciOsCislo = key.VedouciOsCislo,
                        VedouciJmeno = key.VedouciJmeno,

                        PremieZadana = zustatkem,
                        PremieSchvalena = premieSchvalenaSum ??0.0m,
                        PremieNeSchvalena = premieNeSchvalenaSum,
                        PrevedenoSem = sumaSem,
                        PrevedenoPryc = sumaPryc,
                    };
                    containerResult.Data.Add(result);
                }
                return containerResult;
            }
            catch (Exception e)
            {
                // Wraps any failure with a message, logs it and rethrows the wrapper, so callers
                // still reach the original exception as the inner one.
                Exception ess = new Exception("Při zjišťování součtů v budgetech došlo k chybě ",e);
                ExceptionUtility.LogProcess(ess);
                throw ess;
            }
          
        }
        protected override DataTable getDataEnd(DataTable table)
        {
            // Removes rows without a superior. ToList copies the matches first, because removing
            // from Rows while enumerating it would throw.
            foreach (DataRow item in table.AsEnumerable().Where(aa=>aa.Field<decimal?>("vedouci_os_cislo")==null).ToList())
            {
                table.Rows.Remove(item);
            }

            return table;
        }

        /// <summary>
        /// Lists the employment relations active in the month of obdobi, each paired with the
        /// NameId of the first template in a new SablonaPTCollection. If that collection is empty,
        /// the result is empty.
        /// </summary>
        public override List<System.Tuple<StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            var result = new List<System.Tuple<StrPracPom, string>>();

            string sablona_KOD = string.Empty;
            SablonaPTCollection sps = new SablonaPTCollection();
            if(sps.Count>0)
            {
                sablona_KOD = sps[0].NameId;

                var pr = new ParametryPrikazu
                {
                    new VelmeZoDatum("od", obdobi),
                    new VelmeZoDatum("do",obdobi.PosledniDen())
                };
                // A relation counts as active if it started by obdobi.PosledniDen() and ended on
                // or after obdobi or has no end. It also needs druh_pom '1', a workplace, typ_mzdy
                // 0 or 7, and doplnkova_1 NULL or any value other than 'n'.
                using (var dr = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom, id_pracmist from prac_pom" +
                    " where druh_pom='1' " +
                    " and datum_nastupu<=@do " +
                    " and (datum_ukonc>=@od or datum_ukonc is null) " +
                    " and id_pracmist is not null and typ_mzdy in(0,7) " +
                    " and (doplnkova_1<>'n' or doplnkova_1 is null)", pr))
                {
                    while(dr.Read())
                    {
                        StrPracPom pom = new StrPracPom();
                        pom.OsCislo = GetNullOrData.GetDecimal(dr, 0, 0.0m);
                        pom.CisloPom = GetNullOrData.GetInt16(dr, 1, 0);
                        pom.IdPracmista = GetNullOrData.GetInt32(dr, 2, 0);

                        result.Add(Tuple.Create(pom, sablona_KOD));
                    }
                }
            }

            return result;
        }
    }

    #region pomocne tridy

    /// <summary>
    /// Result container shown in a window rather than a panel. GetSoucty fills Data with
    /// ResultSumaCastekValdeRaPT items.
    /// </summary>
    public class ResultSumaCastekValdeRaContainerPT : SablonaPTCollection.ResultSumaCastekBasePT
    {
        public ResultSumaCastekValdeRaContainerPT()
        {
            PanelVisible = false;
            WindowVisible = true;
            Data = new List<object>();
        }
    }

    /// <summary>
    /// One summary line per superior budget. The nullable amounts count as 0 in UpravenyNarok.
    /// </summary>
    public class ResultSumaCastekValdeRaPT
    {
        public decimal? VedouciOsCislo { get; set; }
        public string VedouciJmeno { get; set; }
        /// <summary>
        /// Display label that joins the number and name with a space; a null number leaves a
        /// leading space.
        /// </summary>
        public string Vedouci { get { return string.Format("{0} {1}", VedouciOsCislo, VedouciJmeno); } }

        public decimal PremieZadana { get; set; }
        public decimal? PremieSchvalena { get; set; }
        public decimal? PremieNeSchvalena { get; set; }
        public decimal? PrevedenoSem { get; set; }
        public decimal? PrevedenoPryc { get; set; }
        /// <summary>
        /// Adjusted entitlement: the remainder minus transfers out, plus transfers in, minus the
        /// approved amount. Example: 10000 - 2000 + 500 - 6000 = 2500.
        /// </summary>
        public decimal UpravenyNarok { get { return PremieZadana - (PrevedenoPryc ?? 0.0m) + (PrevedenoSem ?? 0.0m) - (PremieSchvalena ?? 0.0m); } }
    }
    #endregion pomocne tridy
}
