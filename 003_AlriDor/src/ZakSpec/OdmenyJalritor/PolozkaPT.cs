/*
 * Defines PolozkaPT, one item of a SablonaPT template: its display settings, value kind,
 * validation rules and write settings, plus fixed groups of such items. NumericValidationValidate
 * turns the item's NumericValidationPT into concrete bounds in a NumericValidationResPT. A bound
 * can be a fixed value, a column read from a pt_s_ table for the template's IdPoz, or, for the
 * maximum, a budget balance located through GetBudgetID. NumericValidationPT exposes its fixed
 * bounds only when its Stat matches the Zakaznik.IsSR() result captured at construction. The
 * collection classes fill themselves in their constructors, and every item they create is bound to
 * the template passed in.
 */
using AlriDor.Data;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// One configurable item of a template. The owning SablonaPT supplies the identifiers (IdPoz,
    /// OsCislo, CisloPom, Obdobi, table names) that the database lookups below need, so Sablona
    /// must be set before NumericValidationValidate or GetBudgetID is called.
    /// </summary>
    public class PolozkaPT
    {
        /// <summary>
        /// Sets defaults that object initializers and subclasses may overwrite: width 0, shown
        /// (Zobrazitelna true), no text length limit, a Stat of BOTH and a fresh Zapocet1. Popisek,
        /// Visible and Editable are left null here, so whoever creates the item must set them
        /// before code that dereferences them, such as FindByAppPopisek.
        /// </summary>
        public PolozkaPT(SablonaPT sablona)
        {
            this.MaxTextLength = null;
            this.Zobrazitelna = true;
            this.Width = new VlastnostWidth(0);
            this.Stat = new Stat(StatEnumPT.BOTH);
            this.Sablona = sablona;
            this.Zapocet1 = new VlastnostZapocet1();
        }

		#region PROPERTIES


		/// <summary>
		/// Identifier of the item. It is matched by PolozkyPTCollection.Find, used to build the
		/// parameter name in KodVParametru, and included in the GetBudgetID error message.
		/// </summary>
		public string NameId
        {
            get;
            set;
        }

        public VlastnostPopisek Popisek { get; set; }

        public VlastnostVisible Visible { get; set; }

        public VlastnostEditable Editable { get; set; }
        
        public VlastnostWidth Width { get; set; }

        public int? MaxTextLength { get; set; }
        
        /// <summary>
        /// Kind of value the item holds. GetDataType and GetFormatString both branch on it.
        /// </summary>
        public ObsahHodnotyPTEnum ObsahHodnoty { get; set; }

        public string DbName { get; set; }

        public bool Zobrazitelna { get; set; }

        public Color? ForeGroundColor { get; set; }

        public Color BackGroundColor { get; set; }

        public SecondHeaderEnum? SecondHeader { get; set; }

        public MzdyZapisPT MzdyZapis { get; set; }

        public TypPolozkyEnum Typ { get; set; }

        public DuvodValidationPT DuvodValidation { get; set; }

        public NumericValidationPT NumericValidation { get; set; }

        public VlastnostZapocet1 Zapocet1 { get; set; }

        /// <summary>
        /// Set only on the parafa items below, whose Typ is NESPECIFIKOVANO.
        /// </summary>
        public bool MimoPoradi { get; set; }

        /// <summary>
        /// Reads an int parameter whose name is "WF_kod_" followed by NameId. For example, NameId
        /// "aktivitacastka" reads "WF_kod_aktivitacastka". The result is nullable, so callers must
        /// handle null.
        /// </summary>
        public int? KodVParametru()
        {
            return Parametry.ParametrCti<int>("WF_kod_" + NameId);
        } 

        /// <summary>
        /// Builds the effective min and max for a numeric item. With no NumericValidation it
        /// returns a result with both bounds null and Budgeterie false. The maximum comes from
        /// exactly one source, in this priority: budget column, then max-value column, then the
        /// fixed MaxValue. The minimum is chosen independently, from the min-value column or else
        /// the fixed MinValue.
        /// </summary>
        public NumericValidationResPT NumericValidationValidate()
        {
            NumericValidationResPT result = new NumericValidationResPT();
      
            if (NumericValidation == null)
                return result;

            // The budget branch takes precedence over MaxValueColumn and the fixed MaxValue, which
            // are then ignored for the maximum. It depends on GetBudgetID returning a value.
            if (NumericValidation?.IdBudgetuColumnName != null)
            {
                decimal hruba = 0, jistota = 0, rezervace = 0;

                AlriDor.Pozadavky.Pozadavekbudget.getZustatekARezervace(
                    GetBudgetID().Value,
                    ref hruba,
                    ref jistota,
                    ref rezervace);

                // The allowed maximum is the gross amount less the secured amount; the reservation
                // value is fetched but not used here. For example, hruba 10000 and jistota 2500
                // give MaxValue 7500.
                result.MaxValue = hruba - jistota;
                // Marks the bound as budget-derived, so consumers of the result can tell it apart
                // from fixed or column bounds.
                result.Budgeterie = true;
            }
            else if (NumericValidation?.MaxValueColumn != null)
            {
                ParametryPrikazu parametry = new ParametryPrikazu
                {
                    new VelmeZoInt32("id_poz", Sablona.IdPoz)
                };

                // The column name and table suffix are concatenated into the SQL text, and only
                // id_poz is bound as a parameter. ExecuteScalar returns the first column of the
                // first row, so with several rows the bound comes from the first row in potvrzeno
                // order.
                string dotaz = " select " + NumericValidation?.MaxValueColumn + " from pt_s_" + Sablona.NameIdDb + " where id_poz=@id_poz order by potvrzeno";

                result.MaxValue = SqlPrikaz.ExecuteScalar<decimal>(dotaz, ref parametry);
            }
            else
            {
                // Goes through the MaxValue getter, which yields null unless the validation's Stat
                // matches the current country setting.
                result.MaxValue = NumericValidation.MaxValue;
            }

            if (NumericValidation?.MinValueColumn != null)
            {
                ParametryPrikazu parametry = new ParametryPrikazu
                {
                    new VelmeZoInt32("id_poz", Sablona.IdPoz)
                };

                // Same lookup as for the maximum, against the min-value column of the same pt_s_
                // table and row ordering.
                string dotaz = " select " + NumericValidation?.MinValueColumn + " from pt_s_" + Sablona.NameIdDb + " where id_poz=@id_poz order by potvrzeno";

                result.MinValue = SqlPrikaz.ExecuteScalar<decimal>(dotaz, ref parametry);
            }
            else
            {
                // Also filtered by Stat, so it can be null even when a minimum was configured.
                result.MinValue = NumericValidation.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Finds the budget id for the template's person, relationship number (cislo_pom) and
        /// period. It returns null without querying when budgets are disabled globally. It reads
        /// the column named by NumericValidation.IdBudgetuColumnName from Sablona.TableName and
        /// takes the first row ordered by potvrzeno. If there is no row, or the value is null, it
        /// throws InvalidOperationException naming the item, the person, the relationship and the
        /// period.
        /// </summary>
        public int? GetBudgetID()
        {
            int? result = null;

            if (!SablonaPT.BudgetyEnabled)
            {
                return result;
            }

            string dotaz =
                " select " + NumericValidation?.IdBudgetuColumnName + ", potvrzeno " +
                " from " + Sablona.TableName +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom" +
                " and datum=@datum " +
                " order by potvrzeno";

            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoInt32("os_cislo", Sablona.OsCislo),
                new VelmeZoInt32("cislo_pom", Sablona.CisloPom),
                new VelmeZoDatum("datum", Sablona.Obdobi)
            };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(dotaz, parametry))
            {
                // Only the first row is read. Later rows, such as ones with a higher potvrzeno,
                // are ignored.
                if (dr.Read())
                {
                    result = GetNullOrData.GetInt32(dr, 0);
                }
            }

            if (result == null)
            {
                // The period is printed in short date format. A null Sablona or Obdobi falls back
                // to default(DateTime) here instead of throwing.
                throw new InvalidOperationException(String.Format("Nenalezono id budgetu pro položku. {0}, os. číslo: {1}, číslo poměru: {2} a obdobi: {3}", NameId, Sablona.OsCislo, Sablona.CisloPom, (Sablona?.Obdobi).GetValueOrDefault().ToString("d")));
            }

            return result;
        }

        public Stat Stat { get; set; }

        public BudgetyPT Budgety { get; set; }

        public SablonaPT Sablona { get; set; }

        #endregion
        #region METHODS
        /// <summary>
        /// Maps ObsahHodnoty to a CLR type: CASTKA and HODINY give decimal, DATE and DATETIME give
        /// DateTime, TEXT gives string, GARANCE gives Boolean. Any other value returns null, so
        /// callers must handle a null type.
        /// </summary>
        public Type GetDataType()
        {
            if (this.ObsahHodnoty == ObsahHodnotyPTEnum.CASTKA ||
                this.ObsahHodnoty == ObsahHodnotyPTEnum.HODINY)
            {
                return typeof(decimal);
            }
            else if (this.ObsahHodnoty == ObsahHodnotyPTEnum.DATE)
            {
                return typeof(DateTime);
            }
            else if (this.ObsahHodnoty == ObsahHodnotyPTEnum.DATETIME)
            {
                return typeof(DateTime);
            }
            else if (this.ObsahHodnoty == ObsahHodnotyPTEnum.TEXT)
            {
                return typeof(string);
            }
            else if (this.ObsahHodnoty == ObsahHodnotyPTEnum.GARANCE)
            {
                return typeof(Boolean);
            }
            return null;
        }
        /// <summary>
        /// Returns a composite format string for string.Format. HODINY uses two fixed decimals, so
        /// 7.5 becomes "7.50" with the current culture's separator. CASTKA uses the shared
        /// Globals.CastkaFormat, and every other kind gets an empty string.
        /// </summary>
        public string GetFormatString()
        {
            if (this.ObsahHodnoty == ObsahHodnotyPTEnum.HODINY)
            {
                return "{0:F2}";
            }
            else if (this.ObsahHodnoty == ObsahHodnotyPTEnum.CASTKA)
            {
                return "{0:" + Globals.CastkaFormat + "}";
            }
            return "";
        }

        /// <summary>
        /// Passes this item and the optional workplace id to PolozkaPTEditace.CreateFromPolozkaPT.
        /// </summary>
        public PolozkaPTEditace CreatePolozkaPTEditace(int? id_pracmist)
        {
            return PolozkaPTEditace.CreateFromPolozkaPT(id_pracmist, this);            
        }


        #endregion

    }

    /// <summary>
    /// List of items with lookups by NameId and by application label.
    /// </summary>
    public class PolozkyPTCollection: List<PolozkaPT>
    {
        /// <summary>
        /// This method hides the List&lt;T&gt;.Find name for string arguments. It compares NameId
        /// with ordinal, case-sensitive string equality and returns the first match, or null when
        /// none matches.
        /// </summary>
        public PolozkaPT Find(string anameid)
        {
            return base.Find(x => x.NameId == anameid);
        }
        public PolozkaPT FindByAppPopisek(string popisek)
        {
            // Calling Find with a lambda resolves to List<T>.Find(Predicate), because the string
            // overload is not applicable. Every item needs a non-null Popisek, or this throws
            // NullReferenceException. It returns the first match or null.
            return this.Find(x => x.Popisek.GetApp() == popisek);
        }
    }

    public class SecondHeaderCollection : List<SecondHeader>
    {
        public SecondHeader Find(string key)
        {
            // Compares the enum member name produced by Key.ToString(). For example,
            // SecondHeaderEnum.aktivita matches only the exact, case-sensitive key "aktivita".
            return base.Find(x => x.Key.ToString() == key);
        }
    }
    public class SecondHeader
    {
        public SecondHeaderEnum Key { get; set; }
        public string Popisek { get; set; }
    }    

    /// <summary>
    /// Flags for the reason (duvod) validation of an item: whether it is required, edited by key,
    /// and hidden.
    /// </summary>
    public class DuvodValidationPT
    {
        public DuvodValidationPT(bool required, bool editByKey, bool hidden)
        {
            this.Required = required;
            this.EditByKey = editByKey;
            this.Hidden = hidden;
        }

        /// <summary>
        /// Hidden defaults to false.
        /// </summary>
        public DuvodValidationPT(bool required, bool editByKey)
            : this(required, editByKey, false)
        {
        }


        public bool Required { get; set; }

        public bool Hidden { get; set; }

        public bool EditByKey { get; set; }
    }

    /// <summary>
    /// The subclasses below only fix the (required, editByKey) pair. This one and the 340a,
    /// ObatPoKorekci, PremiePoKorekci and CiloveOdmeny variants use (true, true).
    /// </summary>
    public class DuvodValidationOsohSrazkaPT : DuvodValidationPT
    {
        public DuvodValidationOsohSrazkaPT()
            :base(true, true)
        {      
        }
    }

    public class DuvodValidationAktivitaHodinyPT : DuvodValidationPT
    {
        /// <summary>
        /// Not required, edited by key. The next five classes use the same (false, true) pair.
        /// </summary>
        public DuvodValidationAktivitaHodinyPT()
             :base(false, true)
        {
        }
    }
    public class DuvodValidationOdmenySobotaHodinyPT : DuvodValidationPT
    {
        public DuvodValidationOdmenySobotaHodinyPT()
        : base(false, true)
        {
        }
    }

    public class DuvodValidationPohledavkyvsMinobdPT : DuvodValidationPT
    {
        public DuvodValidationPohledavkyvsMinobdPT()
        : base(false, true)
        {
        }
    }
    public class DuvodValidationOdpocetNad5PT : DuvodValidationPT
    {
        public DuvodValidationOdpocetNad5PT()
        : base(false, true)
        {
        }
    }
    public class DuvodValidationOdpocetZakazekPT : DuvodValidationPT
    {
        public DuvodValidationOdpocetZakazekPT()
        : base(false, true)
        {
        }
    }
    public class DuvodValidationCisloPozadavkuPT : DuvodValidationPT
    {
        public DuvodValidationCisloPozadavkuPT()
        : base(false, true)
        {
        }
    }
    public class DuvodValidationMimorOdmena340aPT : DuvodValidationPT
    {
        public DuvodValidationMimorOdmena340aPT()
            :base(true, true)
        {
        }
    }
    public class DuvodValidationMimorOdmena340bPT : DuvodValidationPT
    {
        /// <summary>
        /// The only variant here that is required but not edited by key.
        /// </summary>
        public DuvodValidationMimorOdmena340bPT()
            : base(true, false)
        {
        }
    }
    public class DuvodValidationObatPoKorekciPT : DuvodValidationPT
    {
        public DuvodValidationObatPoKorekciPT()
            :base(true, true)
        {
        }
    }

    public class DuvodValidationPremiePoKorekciPT : DuvodValidationPT
    {
        public DuvodValidationPremiePoKorekciPT()
            : base(true, true)
        {
        }
    }
    public class DuvodValidationCiloveOdmenyPT : DuvodValidationPT
    {
        public DuvodValidationCiloveOdmenyPT()
            : base(true, true)
        {
        }
    }
    /// <summary>
    /// Numeric limits for an item. They are either fixed min/max values scoped to a country Stat,
    /// names of columns to read the limits from, or a budget id column. NumericValidationValidate
    /// chooses among these.
    /// </summary>
    public class NumericValidationPT
    {
        private StatEnumPT _stat;
        private decimal? _minVal;
        private decimal? _maxVal;

        /// <summary>
        /// Captured once from Zakaznik.IsSR() in the constructors that take a stat. All other
        /// constructors leave it false, so an SK-scoped bound is never returned from them.
        /// </summary>
        private bool _isSr;

        private string _polozka_s_min_value;
        private string _polozka_s_max_value;

        public string IdBudgetuColumnName { get; internal set; }

        public NumericValidationPT()
        {
            this.MinValue = null;
            this.MaxValue = null;
            this.IdBudgetuColumnName = null;
        }

        /// <summary>
        /// Only this constructor and the (stat, max) one record the SR check; the others keep _isSr
        /// false.
        /// </summary>
        public NumericValidationPT(StatEnumPT stat, decimal? min, decimal? max) : this()
        {
            this.MinValue = min;
            this.MaxValue = max;
            this._stat = stat;
            _isSr = Zakaznik.IsSR();
        }

        public NumericValidationPT(decimal? min, decimal? max) : this()
        {
            this.MinValue = min;
            this.MaxValue = max;
        }

        public NumericValidationPT(StatEnumPT stat, decimal? max) : this()
        {
            this.MinValue = null;
            this.MaxValue = max;
            this._stat = stat;
            _isSr = Zakaznik.IsSR();
        }

        public NumericValidationPT(decimal? max) : this()
        {
            this.MinValue = null;
            this.MaxValue = max;
        }

        /// <summary>
        /// Column names are stored as given, and the fixed MinValue and MaxValue stay null.
        /// MinValueColumn and MaxValueColumn then drive the SQL lookups in
        /// NumericValidationValidate.
        /// </summary>
        public NumericValidationPT(string polozka_s_min_value, string polozka_s_max_value) : this()
        {
            _polozka_s_min_value = polozka_s_min_value;
            _polozka_s_max_value = polozka_s_max_value;
        }

        /// <summary>
        /// Does not chain to this(), but all fields start null or false anyway. A non-null
        /// IdBudgetuColumnName sends NumericValidationValidate into the budget branch.
        /// </summary>
        public NumericValidationPT(string aIdBudgetColumn)
        {
            IdBudgetuColumnName = aIdBudgetColumn;
        }
        /// <summary>
        /// Budget maximum combined with a fixed minimum. The minimum is still subject to the Stat
        /// filter in the MinValue getter.
        /// </summary>
        public NumericValidationPT(string aIdBudgetColumn, decimal? min)
        {
            IdBudgetuColumnName = aIdBudgetColumn;
            MinValue = min;
        }

        public StatEnumPT Stat
        {
            get { return _stat; }
            set
            {
                this._stat = value;
            }
        }

        /// <summary>
        /// The setter always stores the value, but the getter returns it only for Stat BOTH, for SK
        /// when _isSr is true, or for CZ when it is false. For example, Stat SK with _isSr false
        /// yields null.
        /// </summary>
        public decimal? MaxValue
        {
            get
            {
                if (Stat == StatEnumPT.BOTH ||
                    (_isSr && Stat == StatEnumPT.SK) ||
                    (!_isSr && Stat == StatEnumPT.CZ))
                {
                    return _maxVal;
                }
                return null;
            }
            set
            {
                _maxVal = value;
            }
        }
        /// <summary>
        /// Uses the same country filter as MaxValue.
        /// </summary>
        public decimal? MinValue
        {
            get
            {
                if (Stat == StatEnumPT.BOTH ||
                    (_isSr && Stat == StatEnumPT.SK) ||
                    (!_isSr && Stat == StatEnumPT.CZ))
                {
                    return _minVal;
                }
                return null;

            }
            set
            {
                _minVal = value;
            }
        }

        public string MaxValueColumn
        {
            get
            {
                return _polozka_s_max_value; 
            }
        }

        public string MinValueColumn
        {
            get
            {
                return _polozka_s_min_value;
            }
        }
    }

    /// <summary>
    /// Resolved bounds returned by NumericValidationValidate. A bound stays null when no source
    /// supplied one. Budgeterie is true only when the maximum came from a budget.
    /// </summary>
    public class NumericValidationResPT
    {
        public NumericValidationResPT()
        {
            this.MaxValue = null;
            this.MinValue = null;
            this.Budgeterie = false;
        }

        public decimal? MaxValue { get; set; }
        public decimal? MinValue { get; set; }
        public bool Budgeterie { get; set; }
    }

    /// <summary>
    /// Holds a country scope that defaults to BOTH. PolozkaPT's constructor sets it to BOTH
    /// explicitly.
    /// </summary>
    public class Stat
    {
        private StatEnumPT _stat;

        public Stat()
        {
            _stat = StatEnumPT.BOTH;
        }

        public Stat(StatEnumPT stat)
        {
            _stat = stat;
        }
    }

    /// <summary>
    /// Wraps a code given at construction. It can be changed only within the assembly.
    /// </summary>
    public class BudgetyPT
    {
        public int MzdKod { get; internal set; }

        public BudgetyPT(int kod)
        {
            MzdKod = kod;
        }
    }

    /// <summary>
    /// Settings for writing an item's value out under a code. The int constructors set Kod. The
    /// bool constructor leaves Kod null and sets PodleKoduPolozky instead.
    /// </summary>
    public class MzdyZapisPT
    {
        public int? Kod { get; set; }

        public TypHodnotyZapisMzdyPTEnum TypHodnoty { get; set; }

        public MzdyZapisPT()
        {
        }

        /// <summary>
        /// TypHodnoty defaults to CASTKA when only a code is given.
        /// </summary>
        public MzdyZapisPT(int kod)
        {
            this.Kod = kod;
            this.TypHodnoty = TypHodnotyZapisMzdyPTEnum.CASTKA;
        }

        public MzdyZapisPT(int kod, TypHodnotyZapisMzdyPTEnum typ)
        {
            this.Kod = kod;
            this.TypHodnoty = typ;
        }

        public bool PodleKoduPolozky { get; internal set; }

        public MzdyZapisPT(bool podle_kodu_polozky, TypHodnotyZapisMzdyPTEnum typ)
        {
            this.PodleKoduPolozky = podle_kodu_polozky;
            this.TypHodnoty = typ;
        }
    }


    /// <summary>
    /// Predefined item "zakladnimzda": an amount with Typ NATAZENOZMEZD and default Editable and
    /// Width. The base constructor already stores the template, so the later Sablona assignment
    /// only repeats it.
    /// </summary>
    public class PolozkaZaklMzda: PolozkaPT
    {
        public PolozkaZaklMzda(SablonaPT s) : base(s)
        {
            this.NameId = "zakladnimzda";
            this.Popisek = new VlastnostPopisek("Základní mzda");
            this.Editable = new VlastnostEditable();
            this.Visible = new VlastnostVisible(true);
            this.Width = new VlastnostWidth();
            this.ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            this.Typ = TypPolozkyEnum.NATAZENOZMEZD;
            this.Sablona = s;
        }
    }

    /// <summary>
    /// Three items in list order, all under the aktivita second header. They are an editable hours
    /// input with hours validation and reason rules, a tariff amount of type NATAZENOZMEZD, and a
    /// SUMACNI result amount written under code 333.
    /// </summary>
    public class PolozkyAktivitaPT : PolozkyPTCollection
    {
        public PolozkyAktivitaPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "aktivitahodiny",
                Popisek = new VlastnostPopisek("Aktivita"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.HODINY,
                SecondHeader = SecondHeaderEnum.aktivita,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                NumericValidation = new HodinyValidationPT(),
                DuvodValidation = new DuvodValidationAktivitaHodinyPT()

            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "aktivitatarif",
                Popisek = new VlastnostPopisek("Aktivita tarif"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.aktivita,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "aktivitacastka",
                Popisek = new VlastnostPopisek("Aktivita výsledek"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.aktivita,
                MzdyZapis = new MzdyZapisPT(333),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );
        }
    }

    /// <summary>
    /// Plain list with no extra lookups, unlike PolozkyPTCollection. The groups derived from it
    /// have only the List&lt;T&gt;.Find(Predicate) search.
    /// </summary>
    public class PolozkyCollectionPT : List<PolozkaPT>
    {
	}

	/// <summary>
	/// Items under the garance header, all of type NATAZENOZMEZD: an editable amount and two dates.
	/// </summary>
	public class PolozkyGarancePT : PolozkyCollectionPT
    {
        public PolozkyGarancePT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "garancecastka",
                Popisek = new VlastnostPopisek("Garance částka"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.garance,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "datum_nastupu",
                Popisek = new VlastnostPopisek("Datum nástupu"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.DATE,
                SecondHeader = SecondHeaderEnum.garance,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "garancedatdo",
                Popisek = new VlastnostPopisek("Garance datum do"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.DATE,
                SecondHeader = SecondHeaderEnum.garance,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            }
            );
        }
    }

    /// <summary>
    /// Four SUMACNI items. Only hrubamzdacelkem sets ObsahHodnoty (CASTKA). The other three keep
    /// the enum default, so their data type and format follow whatever GetDataType and
    /// GetFormatString give for that default.
    /// </summary>
    public class PolozkyHrubaCistaNaUcetMzdaPT : PolozkyCollectionPT
    {
        public PolozkyHrubaCistaNaUcetMzdaPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "hrubamzdacelkem",
                Popisek = new VlastnostPopisek("Součet hrubé mzdy"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                Typ = TypPolozkyEnum.SUMACNI
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "hrubamzdafinal",
                Popisek = new VlastnostPopisek("Finální součet hrubé mzdy dle docházky"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "cistamzda",
                Popisek = new VlastnostPopisek("Čistá mzda"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "mzdanaucet",
                Popisek = new VlastnostPopisek("Mzda na účet"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );
        }
    }

    /// <summary>
    /// Three text items, each with Visible false and Zobrazitelna false.
    /// </summary>
    public class PolozkyKatGrupovaniPT : PolozkyCollectionPT
    {
        public PolozkyKatGrupovaniPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "kat_red",
                Popisek = new VlastnostPopisek("Kategorie ředitelů"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
                Zobrazitelna = false
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "kat_zam",
                Popisek = new VlastnostPopisek("Kategorie zaměstnanců"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
                Zobrazitelna = false
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "kat_pt",
                Popisek = new VlastnostPopisek("Jan/Petr Novotný"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(false),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.SUMACNI,
                Zobrazitelna = false
            }
            );
        }
    }

    /// <summary>
    /// Two editable amount inputs, 340a and 340b, differ only in their reason validation: both are
    /// required, but only 340a is edited by key. A SUMACNI total is written under code 340.
    /// </summary>
    public class PolozkyMimoOdmenyPT : PolozkyCollectionPT
    {
        public PolozkyMimoOdmenyPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "mimorodmena340a",
                Popisek = new VlastnostPopisek("340a"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.mimorodmena,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationMimorOdmena340aPT()
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "mimorodmena340b",
                Popisek = new VlastnostPopisek("340b"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.mimorodmena,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                DuvodValidation = new DuvodValidationMimorOdmena340bPT()
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "mimorodmenacelkem",
                Popisek = new VlastnostPopisek("Výsledná částka"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.mimorodmena,
                MzdyZapis = new MzdyZapisPT(340),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );
        }
    }

    /// <summary>
    /// Follows the same pattern as the aktivita group: an editable hours input with hours
    /// validation, a NATAZENOZMEZD tariff, and a SUMACNI amount written under code 336. The amount
    /// item leaves ObsahHodnoty at the enum default.
    /// </summary>
    public class PolozkyOdmenySobotaPT : PolozkyPTCollection
    {
        public PolozkyOdmenySobotaPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "odmenysobotahodiny",
                Popisek = new VlastnostPopisek("Odměny sobota hodiny"),
                Editable = new VlastnostEditable(true),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.HODINY,
                SecondHeader = SecondHeaderEnum.odmenysobota,
                Typ = TypPolozkyEnum.EDITOVATELNA,
                NumericValidation = new HodinyValidationPT(),
                DuvodValidation = new DuvodValidationOdmenySobotaHodinyPT()
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "odmenysobotatarif",
                Popisek = new VlastnostPopisek("Tarif"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
                SecondHeader = SecondHeaderEnum.odmenysobota,
                Typ = TypPolozkyEnum.NATAZENOZMEZD
            }
            );
            this.Add(new PolozkaPT(s)
            {
                NameId = "odmenysobotacastka",
                Popisek = new VlastnostPopisek("Částka"),
                Editable = new VlastnostEditable(),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                SecondHeader = SecondHeaderEnum.odmenysobota,
                MzdyZapis = new MzdyZapisPT(336),
                Typ = TypPolozkyEnum.SUMACNI
            }
            );
        }
    }

    /// <summary>
    /// Three non-editable, visible items with MimoPoradi set: a text value, a datetime log and a
    /// user text, all of type NESPECIFIKOVANO.
    /// </summary>
    public class PolozkyParafaPT : PolozkyCollectionPT
    {
        public PolozkyParafaPT(SablonaPT s)
        {
            this.Add(new PolozkaPT(s)
            {
                NameId = "parafa",
                Popisek = new VlastnostPopisek("Parafa"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO,
                MimoPoradi = true
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "parafa_log",
                Popisek = new VlastnostPopisek("Parafa log"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.DATETIME,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO,
                MimoPoradi = true
            }
            );

            this.Add(new PolozkaPT(s)
            {
                NameId = "parafa_user",
                Popisek = new VlastnostPopisek("Parafa uživatel"),
                Editable = new VlastnostEditable(false),
                Visible = new VlastnostVisible(true),
                Width = new VlastnostWidth(),
                ObsahHodnoty = ObsahHodnotyPTEnum.TEXT,
                Typ = TypPolozkyEnum.NESPECIFIKOVANO,
                MimoPoradi = true
            }
            );
        }
    }
}
