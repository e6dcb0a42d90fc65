/*
 * Backs a bonus request that is edited as a grid. Employees eligible in a period get one column
 * per allowed pay code and value kind. Edits live in the session as a list of Str_porizovak
 * entries, and Insert or Update write that list to prtl_porizovak beside a new workflow body
 * version. RetrieveData and SeznamZam load the session list through NactiDoSession and GetData
 * when it is absent, and GetPovolPolozky decides which columns each employee may edit. Amounts
 * tied to a budget create or refresh GUID-keyed budget reservations as they are entered, and a
 * static cleanup repairs reservations left by ended sessions.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using AlriDor.Prava;
using AlriDor.Obecne;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Data;
using System.Collections.Generic;
using AlriDor.Extensions;
using AlriDor.Diagnostics;
using AlriDor.Odmenysl;
namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Represents one request, with IdPoz 0 for one not yet saved, and every step around it:
    /// building the editing grid, keeping unsaved edits in the session, saving them, mail texts,
    /// workflow actions and conditions, and budget balances. Types named Pozadavekodmenysl followed
    /// by a number are looked up by name as further variants.
    /// </summary>
    [Serializable]
    public class Pozadavekodmenysl : PozadavekZpracovaniAbstract, Pozadavekodmenysl.IPozadavekodmenysl
    {
        /// <summary>
        /// Prefix of the session key under which the edited rows live. The request id is appended,
        /// so a new request uses "odmeny_radkove0" and request 57 uses "odmeny_radkove57".
        /// SeznamZam, RetrieveData, VlozDoSession, _saveData and sumy_v_pozadavku_podle_budgetu all
        /// build the key the same way.
        /// </summary>
        public static string SessionConstanta = "odmeny_radkove";
        #region Tridy

        /// <summary>
        /// Wraps the balance list returned by GetZustatkyBudgetu. The constructor sets Data to an
        /// empty list, so Count, which mirrors Data.Count, starts at 0.
        /// </summary>
        public class ResultBudgety
        {
            public ResultBudgety()
            {
                Data = new List<ZustatekBudgetu>();
            }

            public int Count
            {
                get
                {
                    return Data.Count;
                }
            }

            public List<ZustatekBudgetu> Data { get; set; }
        }

        /// <summary>
        /// One budget balance row. GetZustatkyBudgetu derives Zustatek as ZustZacatek minus Cerpano
        /// minus Rezervovano. VPozadavku holds the current request's amounts on that budget and is
        /// not subtracted from the balance.
        /// </summary>
        public class ZustatekBudgetu
        {
            public int Id { get; set; }
            public string Kod { get; set; }
            public string Nazev { get; set; }
            public decimal ZustZacatek { get; set; }
            public decimal Cerpano { get; set; }
            public decimal Rezervovano { get; set; }
            public decimal Zustatek { get; set; }
            public decimal VPozadavku { get; set; }
        }
        /// <summary>
        /// Describes one extra read-only column shown beside the bonus values. The list comes from
        /// ExtraPolozky and drives the SELECT list, the FROM and join parts of the SQL, the
        /// DataTable column and the value read back from the reader.
        /// </summary>
        public class OdmenySlExtraPolozka
        {
            /// <summary>
            /// Název pro zobrazní v uživatelském rozhraní
            /// </summary>
            public string Nazev { get; set; }

            /// <summary>
            /// Název tabulky v databázi odkud se načítá hodnota -> používá se jen ve výsleku ale už vůbec ne na formulářích kde lze v definovat rozshlasu (tabulky ve from části)
            /// </summary>
            public string TableName { get; set; }
            /// <summary>
            /// Alias tabulky v databázi odkud se načítá hodnota -> používá se jen ve výsleku ale už vůbec ne na formulářích kde lze v definovat rozshlasu (tabulky ve from části)
            /// </summary>
            public string TableAlias { get; set; }

            /// <summary>
            /// Optional alias, used both in the SQL through DbName and as the DataTable column name
            /// through DTCollname.
            /// </summary>
            public string ColumnAllias { get; set; }
            /// <summary>
            /// Název databázové tabulky ze které se načítá + aliace pokud je (používá se pro výsledky)
            /// </summary>
            public string DbName
            {
                get
                {
                    // With TableAlias "HZ", CollName "cil" and ColumnAllias "id_vazby" this yields
                    // "HZ.cil as id_vazby". Without an alias, TableAlias "B" and CollName
                    // "os_hodn" give "B.os_hodn".
                    return TableAlias + "." + CollName + (!string.IsNullOrEmpty(ColumnAllias) ? " as " + ColumnAllias : "");
                }
            }

            /// <summary>
            /// Název sloupce v tabulce
            /// </summary>
            public string CollName { get; set; }

            /// <summary>
            /// Název sloupce v grid datatabulce tak jak je přidán do dynamicky generovaného grid view
            /// </summary>
            public string DTCollname
            {
                get
                {
                    // Matches the name the SELECT gives the column: the alias if one is set,
                    // otherwise the plain column name. So "cil" aliased as "id_vazby" is looked up
                    // as "id_vazby".
                    if (string.IsNullOrEmpty(ColumnAllias))
                    {
                        return CollName;
                    }
                    else
                    {
                        return ColumnAllias;
                    }
                }
            }

            /// <summary>
            /// Typ hodnoty v datatabulce je potřeba pro Upravu datatable mergování a pak třeba jestli je přidat v grid view
            /// </summary>
            public Type Typ { get; set; }

            /// <summary>
            /// Šířka sloupce v GridView
            /// </summary>
            public int Sirka { get; set; }

            /// <summary>
            /// Hodnota může obsatvovat za specifických okolností jděte třeba do přidání položky do pozadavku
            /// </summary>
            public Object Value { get; set; }

            /// <summary>
            /// Definice na prepojení (vazbu na další tabulku) pokud je potřeba přepojit extra sloupec na jinou než výchozí hlavní tabulku (použije se v editačním formuláři)
            /// </summary>
            public string DbVazba { get; set; }

            /// <summary>
            /// True/False Kontroluje se pokud null potom neřeší se jako default je true
            /// </summary>
            private bool? _visible = null;
            /// <summary>
            /// Unset means visible; only an explicit false hides the column, as for the id column
            /// added in ExtraPolozky.
            /// </summary>
            public bool Visible
            {
                get { return _visible == null || (bool)_visible; }
                set { _visible = value; }
            }
        }

        /// <summary>
        /// One pay code available for the period. Its flags tell _generateColumns which value
        /// columns to create (days, hours, rate, amount) and whether the code is tied to budgets.
        /// GetPovolPolozky builds these from the rows of prtl_porizovak.Kody.
        /// </summary>
        public class StrPolozka
        {
            public short Kod { get; set; }
            public bool Dny { get; set; }
            public bool Hodiny { get; set; }
            public bool Sazba { get; set; }
            public bool Castka { get; set; }
            public bool Budget { get; set; }
            public string CelyNazev { get; set; }
        }

        #endregion
        /// <summary>
        /// Members exposed on an instance made by GenerujInstanciPozadavkuPodleTypu, so callers can
        /// drive any numbered variant without knowing its class.
        /// </summary>
        public interface IPozadavekodmenysl
        {
            string Prizn();
            bool BudgetyEnabled();
            void ZakazEditaceSet(bool prepinac);
            System.Data.DataTable GetPovolPolozky(DateTime obdobi, ref List<StrPolozka> polozky);
            void Insert(ref int id_poz, DateTime? datum, string duvod);
            void Update(string duvod, DateTime? dat_poz_vyrizeni);
            System.Data.DataTable RetrieveData(bool prepinac);
            void VlozDoSessionHrom(int kod, string co, string hodnota, string filter);
            void VlozDoSession(decimal os_cislo, short cp, int kod, string co, string hodnota, string poznamka, int? id_budgetu, string guid);
             
            System.Data.DataTable RetrieveKodSPoznamkou(int kod, string co);

            System.Data.DataTable Retrieve(int id_pozadavku);
            string GetPopisek(bool zkraceny);
        }

        /// <summary>
        /// Table prefix handed to prtl_porizovak: "prtl" without an index, and "p3rtl" for index 3.
        /// SpecHodnoceniPhoenix and ExtraPolozky compare against "p1rtl", so index 1 is what
        /// selects their special behavior.
        /// </summary>
        public virtual string Prizn()
        {
            short? index = GetIndex();
            if (index != null)
                return string.Format("p{0}rtl", index);
            else
                return "prtl";
        }
        
        /// <summary>
        /// Budget handling is on only while the BUDGETY module is active; RetrieveData checks this
        /// before filling default budgets.
        /// </summary>
        public virtual bool BudgetyEnabled()
        {
            return Globals.RAActive("BUDGETY");
        }

        /// <summary>
        /// Probes types by name, starting at AlriDor.Pozadavky.Pozadavekodmenysl5, and stops at the
        /// first missing number. The loop ends one past the last type found, so the decrement gives
        /// the highest variant: with 5, 6 and 7 present it stops at 8 and returns 7, and with none
        /// present it checks and returns 4. A plain type name is searched only in the calling
        /// assembly and mscorlib. Throws if that variant lacks a PozadavekTyp enum value or id.
        /// </summary>
        public static short GetMaxIndexVarianty()
        {
            short cnt = 5;
            Type typ = Type.GetType(string.Format("AlriDor.Pozadavky.Pozadavekodmenysl{0}", cnt));
            while (typ != null)
            {
                cnt++;
                typ = Type.GetType(string.Format("AlriDor.Pozadavky.Pozadavekodmenysl{0}", cnt));
            }

            cnt--;

            if (PozadavkyTypy.SysStringToEnum(string.Format("odmenysl{0}", cnt)) == PozadavekTyp.nespecifikovano)
            {
                throw new System.Exception(string.Format("Zapomněl jsi definovat enum do PozadavekTyp pro variantu sloupcových odměn č. {0}, předpokládaná hodnota 'odmenysl{1}'", cnt, cnt));
            }

            if (PozadavkyTypy.SysStringToId(string.Format("odmenysl{0}", cnt)) == 0)
            {
                throw new System.Exception(string.Format("Zapomněl jsi definovat  'PozadavekTyp.SysStringToId' do variantu pro sloupcové odměny č. {0}", cnt));
            }

            return cnt;
        }

        /// <summary>
        /// Workflow type string: "odmenysl" for the base variant and "odmenysl3" for index 3.
        /// Insert passes it to Workfl_hl_insert.
        /// </summary>
        public virtual string GetTypPozadavku
        {
            get
            {
                return "odmenysl" + (GetIndex() == null ? "" : GetIndex().ToString());
            }
        }

        /// <summary>
        /// Získání popisku požadavku
        /// </summary>
        public virtual string GetPopisek(bool zkraceny)
        {
            return _getPopisek(zkraceny, GetIndex());
        }

        /// <summary>
        /// Indexed variants read their label from the parameter OdměnySlExtra{index}Popisek, so
        /// index 2 reads "OdměnySlExtra2Popisek". The base variant returns a fixed text in the
        /// [%...%] form that the mail builder passes through ReadGlobalResource.ZmenaTextu.
        /// </summary>
        protected static string _getPopisek(bool zkraceny, short? index)
        {
            if (index != null)
            {
                return Parametry.ParametrCti(string.Format("OdměnySlExtra{0}Popisek", index));
            }
            else
            {
                return "[%Odměny sloupcově%]";
            }
        }

        /// <summary>
        /// Session key for the list of extra employees (List&lt;Str_workfl_zazn_tab&gt;). It is
        /// also the klic value by which _generujSql picks those employees from workfl_zazn once the
        /// request is saved.
        /// </summary>
        public const String ExtraZamString = "ExtraZam";

        /// <summary>
        /// Může být požadavek expirovatelný
        /// </summary>
        public override bool Expirovatelny
        {
            // Expiry is enabled; ReferencniDatumSetting below makes the planned expiry count from
            // the request's creation date.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Od kdy se odvíjí plánovaný expirační datum
        /// </summary>
        public override ReferencniDatumProcesuSettingEnum ReferencniDatumSetting
        {
            get
            {
                return ReferencniDatumProcesuSettingEnum.DatumZalozeniPozadavku;
            }
        }


        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            get { return true; }
        }

        /// <summary>
        /// True only when parameter odmeny_sobe is exactly "a". It is passed to
        /// PovoleneOsCisloProZadani, where false keeps the current user and the issuer out of the
        /// lists.
        /// </summary>
        public static bool OdmenySobePovoleno
        {
            get
            {
                return Parametry.ParametrCti("odmeny_sobe") == "a";
            }
        }

        public override (string, List<VelmeZo>) SqlPrikazProZamVPozadavku()
        {
            //parameter id_poz
            return ("select APR.os_cislo AS os_cislo,  PR.cislo_pom AS cislo_pom,  APR.prijmeni AS prijmeni,  APR.jmeno AS jmeno, APR.kmen_str AS kmen_str  from workfl_hl H, workfl_body B, workfl_proc P, pracovnici APR, prtl_porizovak PR where H.id_poz=B.id_poz  and H.id_poz=P.id_poz  and APR.os_cislo=PR.os_cislo  and PR.id_poz=H.id_poz  and (B.archiv<>'a' OR B.archiv IS NULL) and (P.archiv<>'a' OR P.archiv IS NULL) and (P.stav<>'diskuse' or P.stav IS NULL)  and H.typ='odmenysl'  and H.id_poz = @id_poz", null);
        }

        /// <summary>
        /// Period of the request. A saved request reads it from its workfl_body row; a new one uses
        /// the company period of the issuer returned by VydavatelProNovyPoz. Each get repeats the
        /// lookup.
        /// </summary>
        public DateTime Obdobi
        {
            get
            {
                if (IdPoz > 0)
                {
                    workfl_body _workfl_body = new workfl_body();
                    Str_workfl_body _str_workfl_body = _workfl_body.NaplnStrukturu(IdPoz);
                    return _str_workfl_body.obdobi;
                }
                else
                {
                    return ViceIco.ObdobiPodnikuPodleZamestnance(VydavatelProNovyPoz(), 1);
                }
            }
        }

        /// <summary>
        /// Switches loading to the hz_h2wf evaluation rows in _generujSqlPhoenix, the special write
        /// in zapsat and the id_vazby filter in _zpracZam. It needs both the customer check and
        /// Prizn "p1rtl", that is, variant index 1.
        /// </summary>
        public bool SpecHodnoceniPhoenix
        {
            get
            {
                return Zakaznik.IsCurrent("PHOENIX GROUP") && Prizn() == "p1rtl";
            }
        }

        /// <summary>
        /// Builds a one-code view for editing a single value kind (castka, dny, hodiny or sazba)
        /// together with notes. There is one row per employee from SeznamZam, holding that code's
        /// stored value and note from the session list; a budget code of kind castka also gets
        /// budget columns. Returns the bare schema when kod is 0 or the kind is empty.
        /// </summary>
        public DataTable RetrieveKodSPoznamkou(int kod, string typ_hodnoty)
        {
            DataTable retVal = new DataTable();
            retVal.Columns.Add("os_cislo", typeof(decimal));
            retVal.Columns.Add("cislo_pom", typeof(short));
            retVal.Columns.Add("prijmeni", typeof(string));
            retVal.Columns.Add("jmeno", typeof(string));
            retVal.Columns.Add("prac_str", typeof(string));
            retVal.Columns.Add("hodnota", typeof(decimal));
            retVal.Columns.Add("poznamka", typeof(string));
            retVal.Columns.Add("povolene_sloupce", typeof(string));
            retVal.Columns.Add("kody_ceho", typeof(string));
            retVal.Columns.Add("budget", typeof(string));
            if (kod == 0 || string.IsNullOrEmpty(typ_hodnoty))
            {
                return retVal;
            }

            prtl_porizovak BPrt = new prtl_porizovak(Prizn());
            DataTable kody = BPrt.Kody(IdPoz, false);
            // True only when exactly one budget-flagged row of prtl_porizovak.Kody has this code;
            // only then are budget columns added at the end.
            bool specifikaceBudgetu = kody.AsEnumerable().Where(aa => aa.Field<bool>("budget")).Count(aa => aa.Field<int>("kod") == kod) == 1;
            List<OSC_POMER> lst_pomery = new List<OSC_POMER>();

            List<Str_porizovak> lst_porizovak = new List<Str_porizovak>();
            DataTable seznamZamestnancu = SeznamZam(ref lst_porizovak);
            for (int i = 0; i < seznamZamestnancu.Rows.Count; i++)
            {
                DataRow row = retVal.Rows.Add();
                decimal os_cislo = Convert.ToDecimal(seznamZamestnancu.Rows[i]["os_cislo"]);
                short cislo_pom = Convert.ToInt16(seznamZamestnancu.Rows[i]["cislo_pom"]);
                row["os_cislo"] = os_cislo;
                row["cislo_pom"] = cislo_pom;
                // The display text "prijmeni jmeno" goes into jmeno; the prijmeni column of this
                // table is left empty.
                row["jmeno"] = seznamZamestnancu.Rows[i]["prijmeni"]?.ToString() + " " + seznamZamestnancu.Rows[i]["jmeno"]?.ToString();
                row["prac_str"] = seznamZamestnancu.Rows[i]["prac_str"];
                row["povolene_sloupce"] = seznamZamestnancu.Rows[i]["povolene_sloupce"];
                // Marks the only editable cell of the row: kod 12 with kind "castka" gives
                // ",12_castka,", the same comma-wrapped form GetPovolPolozky uses.
                row["kody_ceho"] = string.Format(",{0}_{1},", kod, typ_hodnoty);
                lst_pomery.Add(new OSC_POMER() { Os_cislo = os_cislo, Cislo_pom = cislo_pom });
                // The Os_cislo comparison separates a real session entry from the value
                // FirstOrDefault returns when nothing matches.
                Str_porizovak str_row = lst_porizovak.FirstOrDefault(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom);
                if (str_row.Os_cislo == os_cislo)
                {
                    //Jsou tam, takže se neselektuju z pracovnici
                    Str_porizovak_polozky str_radek = str_row.Items.FirstOrDefault(bb => bb.Kod == kod);
                    if (str_radek != null && str_radek.Kod == kod)
                    {
                        // Only the field matching typ_hodnoty is copied, and a null field leaves
                        // hodnota as DBNull. The budget text "id-name" is attached only to
                        // amounts, so budget 7 gives "7-" followed by its name.
                        if (typ_hodnoty == "castka")
                        {
                            if (str_radek.Castka != null)
                            {
                                row["hodnota"] = str_radek.Castka;
                                if (str_radek.IdBudgetu != null)
                                {
                                    row["budget"] = string.Format("{0}-{1}", str_radek.IdBudgetu, str_radek.NazevBudgetu);
                                }
                            }
                        }
                        else if (typ_hodnoty == "dny")
                        {
                            if (str_radek.Dny != null)
                            {
                                row["hodnota"] = str_radek.Dny;
                            }
                        }
                        else if (typ_hodnoty == "hodiny")
                        {
                            if (str_radek.Hodiny != null)
                            {
                                row["hodnota"] = str_radek.Hodiny;
                            }
                        }
                        else if (typ_hodnoty == "sazba")
                        {
                            if (str_radek.Sazba != null)
                            {
                                row["hodnota"] = str_radek.Sazba;
                            }
                        }
                        if (!string.IsNullOrEmpty(str_radek.Poznamka))
                        {
                            row["poznamka"] = str_radek.Poznamka;
                        }
                    }
                }
            }

            if (specifikaceBudgetu && lst_pomery.Count > 0 && typ_hodnoty == "castka")
            {
                // kod_do_nazvu_sloupce is false here, so the budget columns are named budget,
                // budget_count and budgety_all, without the code prefix the grid uses.
                _doplnBudgetInfo(ref retVal, lst_pomery, new List<int>() { kod }, Obdobi, false);
            }
            return retVal;
        }
        #region Konstruktory

        public Pozadavekodmenysl()
            : base()
        { }
        public Pozadavekodmenysl(int id_poz)
            : base(id_poz)
        { }
        #endregion


        #region Zapis
        /// <summary>
        /// Workflow action registered as "zapsat" in PropertiesAkce. It reads the employees stored
        /// for the request and passes them, with the request period, to the write routine of
        /// prtl_porizovak, using the evaluation variant when SpecHodnoceniPhoenix is on.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            prtl_porizovak _prtl_porizovak = new prtl_porizovak(Prizn());

            DataTable _str_porizovak = _prtl_porizovak.GetPorizZam(poz.Hlavicka.id_poz);
            if (SpecHodnoceniPhoenix)
            {
                _prtl_porizovak.ZapisDoRucni2PhoenixHodn(_str_porizovak, poz.TeloPozadavku.obdobi);
            }
            else
            {
                _prtl_porizovak.ZapisDoRucni2(_str_porizovak, poz.TeloPozadavku.obdobi, "Požadavek odměny sloupcově");
            }
        }
        /// <summary>
        /// Workflow action registered as "zrusit_rezervace": removes the budget reservations
        /// recorded for the request.
        /// </summary>
        public void zrusit_rezervace(object sender, Str_pozadavek poz)
        {
            Pozadavekbudget.smazRezervace(poz.Hlavicka.id_poz);
        }
        #endregion


        #region HromadnaOprava
        /// <summary>
        /// Applies one value to a filtered set of employees. The filter is a
        /// System.Linq.Dynamic.Core expression evaluated on the employee rows from SeznamZam. Each
        /// match gets the value through VlozDoSession, so reservations and session storage follow
        /// the single-cell path. An empty filter keeps every employee.
        /// </summary>
        public void VlozDoSessionHrom(int kod, string co, string hodnota, string filter)
        {
            decimal? hodnotaDec = F_String.StrDecNum(hodnota);
            List<StrPolozka> polozky = new List<StrPolozka>();
            DataTable table = this.GetPovolPolozky(Globals.AktObdobi, ref polozky);

            List<Str_porizovak> poriz = new List<Str_porizovak>();
            DataTable table_orig = this.SeznamZam(ref poriz);
            // Computed column holding "prijmeni jmeno", so a filter written against the grid's
            // jmeno column, which shows the full name, can be evaluated; the Replace below points
            // jmeno at it.
            table_orig.Columns.Add("cele_jmeno", typeof(string), "prijmeni + ' ' + jmeno");
            filter = filter.Replace("jmeno", "cele_jmeno");
            if (!string.IsNullOrEmpty(filter))
            {
                var filtered = table_orig.AsEnumerable().AsQueryable().Where(filter);
                if (filtered.Count() > 0)
                {
                    table_orig = filtered.CopyToDataTable();
                }
                else
                {
                    //filtrace pozadavku nic nenašla, generuje se prázdná datatable
                    table_orig.Clear();
                }
            }

            foreach (DataRow row in table_orig.Rows)
            {
                decimal os_cislo = Convert.ToDecimal(row["os_cislo"]);
                short cislo_pom = Convert.ToInt16(row["cislo_pom"]);

                // Allowed columns are checked per employee: the value is stored only when
                // kody_ceho contains kod_co, such as "12_castka" inside ",12_dny,12_castka,".
                DataRow[] rows = table.Select(string.Format(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom)));
                if (rows.Length != 0 && rows[0]["kody_ceho"].ToString().IndexOf(kod.ToString() + "_" + co) > -1)
                {
                    // Note, budget and guid go in empty; _vlozHodnotu overwrites those fields only
                    // with non-empty input, so the item's existing ones stay.
                    this.VlozDoSession(os_cislo, cislo_pom, kod, co, hodnota, string.Empty, null, string.Empty);
                }
            }
        }
        #endregion

        #region Naplneni Radkove
        /// <summary>
        /// Returns the employees whose employment overlaps the request period, who pass the
        /// issuer's row rights at the reference date and who are allowed by
        /// PovoleneOsCisloProZadani, each with its allowed columns. As a side effect it makes sure
        /// the session list is loaded and returns it through poriz.
        /// </summary>
        public DataTable SeznamZam(ref List<Str_porizovak> poriz)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(int));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("povolene_sloupce", typeof(string));
            

            foreach (OdmenySlExtraPolozka item in ExtraPolozky)
            {
                // Extra columns join the schema under CollName, matching the names they carry in
                // the SELECT.
                dt.Columns.Add(item.CollName, item.Typ);
            }
            DateTime dOd = new DateTime();
            DateTime dDo = new DateTime();
            decimal osCislo = 0;
            // For a saved request the issuer and period come from the header and body, and the
            // rights date is the first workflow state change. For a new request the issuer is
            // VydavatelProNovyPoz and both dates are the company period.
            if (IdPoz > 0)
            {
                workfl_hl _workfl_hl = new workfl_hl();
                Str_workfl_hl _str_workfl_hl = _workfl_hl.NaplnStrukturu(IdPoz);

                workfl_body _workfl_body = new workfl_body();
                Str_workfl_body _str_workfl_body = _workfl_body.NaplnStrukturu(IdPoz);
                osCislo = _str_workfl_hl.os_cislo;
                dOd = _str_workfl_body.obdobi;
                dDo = _datum1ZmenyStavu(IdPoz);
            }
            else
            {
                osCislo = VydavatelProNovyPoz();
                dOd = ViceIco.ObdobiPodnikuPodleZamestnance(osCislo, 1);
                dDo = dOd;
            }

            RadkovePrava prv = Pozadavekodmeny.GetRadPrava(osCislo, dDo);
            DateTime posledniDen_dOd = dOd.PosledniDen();
            // The session list is reloaded from the database when it is missing, and also when a
            // saved request finds an empty list under its key. A new request keeps an empty list
            // as it is.
            object roDb = SessionInfo.GetVariable(SessionConstanta + IdPoz.ToString());
            if (roDb != null)
            {
                poriz = (List<Str_porizovak>)roDb;
                if (IdPoz > 0 && poriz.Count == 0)
                {
                    this.NactiDoSession(ref prv, dOd, IdPoz, osCislo, ref poriz);
                }
            }
            else
            {
                this.NactiDoSession(ref prv, dOd, IdPoz, osCislo, ref poriz);
            }

            List<StrPolozka> polozky = new List<StrPolozka>();
            // Allowed code columns per employee; they are looked up below by os_cislo and
            // cislo_pom to fill povolene_sloupce.
            DataTable povol_polozky = GetPovolPolozky(dOd, ref polozky);

            // Extra columns join the SELECT list. Tables other than pracovnici and prac_pom are
            // added to FROM, and their DbVazba conditions are joined with " and ". For example, an
            // entry on p_kateg with DbVazba "B.prac_kateg=p_kateg.cis_kat" adds ",p_kateg" and "
            // and B.prac_kateg=p_kateg.cis_kat".
            string extraColumns = string.Join(",", ExtraPolozky.Select(aa => aa.DbName).ToList());
            string extraColumnsTable = string.Join(",", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.TableName).ToList());
            string extraColumnsTableOn = string.Join(" and ", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.DbVazba).ToList());
            if (extraColumns != string.Empty)
            {
                extraColumns = "," + extraColumns;
            }


            // Employment must start by the period's last day (@posl) and end on or after the
            // period date (@obdobi), or be open. So anyone employed at some point in the month is
            // listed, ordered by surname.
            string prikaz = "select " +
                             "A.os_cislo, " +
                             "B.cislo_pom, " +
                             "A.jmeno, " +
                             "A.prijmeni, " +
                             "B.prac_str " +
                             extraColumns +
                             " from pracovnici A, prac_pom B" +
                             (string.IsNullOrEmpty(extraColumnsTable) ? "" : "," + extraColumnsTable) +
                             " where A.os_cislo=B.os_cislo " +
                             " and B.datum_nastupu<=@posl " +
                             " and (B.datum_ukonc>=@obdobi or datum_ukonc is null)" +
                             (string.IsNullOrEmpty(extraColumnsTableOn) ? "" : " and " + extraColumnsTableOn) +
                             " order by A.prijmeni ";

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("posl", DbType.Date, posledniDen_dOd));
            parametry.Add(new VelmeZo("obdobi", DbType.Date, dOd));
            List<OSC_POMER> pomery = new List<OSC_POMER>();
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, parametry))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
                    // Rows that fail the rights check or the self-exclusion are left out entirely.
                    if (prv.Pravo(os_cislo, cislo_pom, string.Empty) && PovoleneOsCisloProZadani(os_cislo, osCislo, OdmenySobePovoleno))
                    {
                        DataRow row = dt.Rows.Add();
                        row["os_cislo"] = os_cislo;
                        row["cislo_pom"] = cislo_pom;
                        row["jmeno"] = GetNullOrData.GetString(reader, 2, "").Trim();
                        row["prijmeni"] = GetNullOrData.GetString(reader, 3, "").Trim();
                        row["prac_str"] = GetNullOrData.GetString(reader, 4, "").Trim();
                        DataRow[] rows = povol_polozky.Select(string.Format(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom)));
                        if (rows.Length != 0)
                        {
                            row["povolene_sloupce"] = rows[0]["kody_ceho"];
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Reads one value per extra item from consecutive reader columns starting at
        /// itemindexStart, using the nullable type that matches Typ; a Typ other than decimal,
        /// string, int or Int64 gets null. The items passed in are changed in place and returned in
        /// a new list, so callers give it fresh objects from ExtraPolozky. GetData starts at column
        /// 15, right after its fixed columns.
        /// </summary>
        public static List<OdmenySlExtraPolozka> NactiValuesExtraPolozek(List<OdmenySlExtraPolozka> extra, IDataReader reader, int itemindexStart)
        {
            List<OdmenySlExtraPolozka> retVal = new List<OdmenySlExtraPolozka>();
            for (int i = 0; i < extra.Count; i++)
            {
                OdmenySlExtraPolozka item = extra[i];
                retVal.Add(item);
                object nactenaHodnota = null;
                if (item.Typ == typeof(decimal))
                {
                    nactenaHodnota = GetNullOrData.GetValue<decimal?>(reader, itemindexStart);
                }
                else if (item.Typ == typeof(string))
                {
                    nactenaHodnota = GetNullOrData.GetValue<string>(reader, itemindexStart);
                }
                else if (item.Typ == typeof(int))
                {
                    nactenaHodnota = GetNullOrData.GetValue<int?>(reader, itemindexStart);
                }
                else if (item.Typ == typeof(Int64))
                {
                    nactenaHodnota = GetNullOrData.GetValue<Int64?>(reader, itemindexStart);
                }
                item.Value = nactenaHodnota;
                itemindexStart++;
            }

            return retVal;
        }

        /// <summary>
        /// Extra values for one employment relationship, used for extra employees who are outside
        /// the main query. Returns an empty list when no extra columns are defined or no row is
        /// found.
        /// </summary>
        private List<OdmenySlExtraPolozka> _nactiValuesExtraPolozek(decimal os_cislo, short cislo_pom)
        {
            List<OdmenySlExtraPolozka> retVal = new List<OdmenySlExtraPolozka>();
            string extraColumns = string.Join(",", ExtraPolozky.Select(aa => aa.DbName).ToList());
            if (extraColumns.Length > 0)
            {
                string extraColumnsTable = string.Join(",", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.TableName).ToList());
                string extraColumnsTableOn = string.Join(" and ", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.DbVazba).ToList());

                List<OdmenySlExtraPolozka> extra = new List<OdmenySlExtraPolozka>();
                extra.AddRange(ExtraPolozky);
                string prikaz = "select " +
                                 extraColumns +
                                 " from pracovnici A, prac_pom B  " +
                                 (string.IsNullOrEmpty(extraColumnsTable) ? "" : ", " + extraColumnsTable) +
                                 " where A.os_cislo=B.os_cislo " +
                                 " and A.os_cislo=@os_cislo " +
                                 " and B.cislo_pom=@cislo_pom " +
                                 (string.IsNullOrEmpty(extraColumnsTableOn) ? "" : "and " + extraColumnsTableOn);

                ParametryPrikazu parametry = new ParametryPrikazu();
                parametry.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                parametry.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
                using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, ref parametry))
                {
                    if (reader.Read())
                    {
                        retVal = NactiValuesExtraPolozek(extra, reader, 0);
                    }
                }
            }
            return retVal;
        }
        #endregion
        #region Session Data
        /// <summary>
        /// Discards whatever is stored under the request's key, rebuilds the list from the database
        /// through GetData and stores it. The caller gets the same list through ast_poriz.
        /// </summary>
        public void NactiDoSession(ref RadkovePrava prv, DateTime obdobi, int id_pozadavku, decimal os_cislo_vydavatele, ref List<Str_porizovak> ast_poriz)
        {
            SessionInfo.RemoveVariable(SessionConstanta + id_pozadavku.ToString());

            ast_poriz = new List<Str_porizovak>();
            GetData(ref prv, obdobi, id_pozadavku, os_cislo_vydavatele, ref ast_poriz);

            SessionInfo.SetVariable(SessionConstanta + id_pozadavku.ToString(), ast_poriz);
        }
        #endregion

        #region Pozpracovani datatable id_pozadavku pokud je 0 bere se v potaz jen ne nějakou cut down verzi jen pro zobrazení
        /// <summary>
        /// Adds the stored values of one extra employee of a saved request to ast_poriz. With
        /// id_vazby set it reuses an existing entry for the same employee and binding; otherwise it
        /// builds a fresh entry and appends it only if the query returned at least one row. For
        /// id_pozadavku 0 nothing is read or added.
        /// </summary>
        private static void _zpracZam(decimal os_cislo, short cislo_pom, string prac_str, int id_pozadavku, ref List<Str_porizovak> ast_poriz, int? id_vazby, bool specPhoenix)
        {
            Str_porizovak Porizovak = new Str_porizovak();

            int index_Porizovak = -1;
            if (id_vazby != null)
            {
                index_Porizovak = ast_poriz.FindIndex(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom && aa.Id_vazby == id_vazby);
                if (index_Porizovak > -1)
                {
                    Porizovak = ast_poriz[index_Porizovak];
                }
            }
            if (index_Porizovak == -1)
            {
                Porizovak.Os_cislo = os_cislo;
                Porizovak.Cislo_pom = cislo_pom;
                Porizovak.Prac_str = prac_str;
                Porizovak.Id_vazby = id_vazby;
                Porizovak.Items = new List<Str_porizovak_polozky>();
            }
            string whereClause = string.Empty;
            // In the special evaluation mode the codes belong to the evaluation binding, so only
            // rows with that id_vazby are loaded.
            if (specPhoenix && id_vazby != null) //kody se liší podle pozadavku a nikoliv podle zamestnance
            {
                whereClause = string.Format(" and P.id_vazby={0}", id_vazby);
            }

            if (id_pozadavku > 0)
            {
                bool existuje = false;
                ParametryPrikazu parametry = new ParametryPrikazu();
                parametry.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                parametry.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
                parametry.Add(new VelmeZo("id_pozadavku", DbType.Int32, id_pozadavku));
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select P.kod, P.dny, P.hodiny, P.sazba, P.castka, P.poznamka, P.id_budgetu, P.guid, B.nazev_budgetu, id_vazby " +
                                                                                    " from prtl_porizovak P left outer join budgety B on P.id_budgetu=B.id_budgetu " +
                                                                                    " where P.os_cislo=@os_cislo " +
                                                                                    " and P.cislo_pom=@cislo_pom " +
                                                                                    " and P.id_poz=@id_pozadavku "+ whereClause +
                                                                                    " order by kod", parametry))
                {
                    while (reader.Read())
                    {
                        existuje = true;
                        short kod = GetNullOrData.GetInt16(reader, 0, 0);
                        // Values are read with 0 as the default. A kind that is zero is not
                        // stored, and a row whose four values are all zero is skipped without
                        // adding an item.
                        decimal? dny = GetNullOrData.GetDecimal(reader, 1, 0);
                        decimal? hodiny = GetNullOrData.GetDecimal(reader, 2, 0);
                        decimal? sazba = GetNullOrData.GetDecimal(reader, 3, 0);
                        decimal? castka = GetNullOrData.GetDecimal(reader, 4, 0);
                        string poznamka = GetNullOrData.GetString(reader, 5, "").Trim();
                        int? id_budgetu = GetNullOrData.GetInt32(reader, 6);
                        string guid = GetNullOrData.GetString(reader, 7);
                        string nazev_budgetu = GetNullOrData.GetString(reader, 8, "").Trim();
                        Str_porizovak_polozky item = new Str_porizovak_polozky();
                        if (dny != 0)
                        {
                            _vlozHodnotu(id_pozadavku, false, ref item, kod, "dny", dny.ToString(), Porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                        }
                        if (hodiny != 0)
                        {
                            _vlozHodnotu(id_pozadavku, false, ref item, kod, "hodiny", hodiny.ToString(), Porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                        }
                        if (sazba != 0)
                        {
                            _vlozHodnotu(id_pozadavku, false, ref item, kod, "sazba", sazba.ToString(), Porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                        }
                        if (castka != 0)
                        {
                            _vlozHodnotu(id_pozadavku, false, ref item, kod, "castka", castka.ToString(), Porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                        }
                        if (dny == 0 && hodiny == 0 && sazba == 0 && castka == 0)
                        {
                            continue;
                        }
                        Porizovak.Items.Add(item);
                    }
                    if (existuje)
                    {
                        if (index_Porizovak == -1)
                        {
                            ast_poriz.Add(Porizovak);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a one-row summary of the request: header, current body and current
        /// non-discussion process step. Names are resolved, and the state text comes from
        /// WorkflowStavy for the stored phase. The table is empty when no such row exists.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            BraneVio.WriteLine("Pozadavekodmenysl Retrieve start");
            WorkflowStavy workflStav = new WorkflowStavy(id_pozadavku, false);
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("typ_popisek", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("obdobi", typeof(string));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            //workfl_proc_data
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            string prikaz = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,obdobi "
                                  +" from workfl_hl, workfl_body, workfl_proc "
                                  +" where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz "
                                  +" and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse' "
                                  +" and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                                +" and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            IDataReader reader = null;
            try
            {
                // Reader columns by position: 5 and 6 are the body date and reason, 7 to 9 the
                // process state, date and author, 10 the due date, 11 the phase and 12 the period.
                // The author fills vyriz_uzivatel and the process date fills vyriz_datum.
                reader = SqlPrikaz.ExecuteReader(prikaz);
                if (reader.Read())
                {
                    DataRow row = dt.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(reader, 0);
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 1, 0);
                    row["os_cislo"] = os_cislo;
                    row["jmeno"] = Pracovnik.CeleJmeno(os_cislo);
                    string typ = GetNullOrData.GetString(reader, 2, "").Trim();
                    row["typ"] = typ;
                    row["typ_popisek"] = GetPopisek(true);
                    row["agenda"] = GetNullOrData.GetString(reader, 3, "").Trim();
                    row["verze"] = GetNullOrData.GetDbInt32(reader, 4);
                    row["datum"] = GetNullOrData.GetDbDateTime(reader, 5);
                    row["duvod"] = GetNullOrData.GetString(reader, 6, "").Trim();
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(reader, 10);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(reader, 8);
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(reader, 9).Value);
                    int pageIndex = GetNullOrData.GetInt32(reader, 11, 0);
                    row["faze"] = pageIndex;
                    row["stav"] = workflStav.GetStavText(GetNullOrData.GetString(reader, 7), pageIndex);
                    
                    row["obdobi"] = GetNullOrData.GetDbDateTime(reader, 12);
                }
            }
            finally
            {
                // The reader is not in a using block, so finally closes and disposes it.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            BraneVio.WriteLine("Pozadavekodmenysl Retrieve end");
            return dt;
        }

        /// <summary>
        /// Short text made of "odměny " and the period as MM-yyyy; obdobi must have a value.
        /// </summary>
        internal static string BuildPozadavekText(DateTime? obdobi)
        {            
            return "odměny " + obdobi.Value.ToString("MM-yyyy");
        }

        /// <summary>
        /// Returns an empty string when the request has no stored period.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            DateTime? obdobi = RetrieveObdobi(id_poz);
            if (obdobi.HasValue)
            {
              return BuildPozadavekText(obdobi.Value);
            }            
            return "";
        }

        /// <summary>
        /// Builds the mail body for a state change. Every text except index 2 is run through
        /// ReadGlobalResource.ZmenaTextu, and the subject joins the first two. The state name,
        /// compared without diacritics, picks which texts form Udalost and Detail. For a discussion
        /// the detail is the reason of the current process row and the note is "!"; otherwise the
        /// note is that reason, trimmed.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] stavTexts = new string[] { "[%KS Portál%]", "[%Žádost o odměny%]", "[%Stornování požadavku%]", "[%Žádám o schválení%]",
            "[%Žádám o schválení odměn%]", "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše žádost o odměny%]", "[%byla schválena%]", "[%byla zamítnuta%]","[%_Diskuse%]", "[%Žádost o opravu%]", "[%prosím opravit%]" };
            for (int i = 0; i < stavTexts.Length; i++)
            {
                if (i != 2)
                {
                    stavTexts[i] = ReadGlobalResource.ZmenaTextu(stavTexts[i]);
                }
            }
            subject = stavTexts[0] + ": " + stavTexts[1]; //KS Portál: Žádost o odměny
            string pozadavek = stavTexts[1];
            TMailBody retVal = new TMailBody(pozadavek, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);
            string od = "";

            DateTime datumObdobi = poz.TeloPozadavku.obdobi;
            string obdobiText = datumObdobi.ToString("MM-yyyy");
            retVal.Pozadavek = pozadavek + ": " + obdobiText;
            if (poz.ProcesStav.stav.RemoveDiacritics().Contains("novy") ||
                poz.ProcesStav.stav.RemoveDiacritics().Contains("opraven"))
            {
                retVal.Udalost = stavTexts[3] + " "+ od;
                retVal.Detail = stavTexts[4] + " " + obdobiText + ".";
            }
            if (poz.ProcesStav.stav.RemoveDiacritics().Contains("storno"))
            {
                retVal.Udalost = stavTexts[2] + " " + od;
                retVal.Detail = stavTexts[4] + " " + obdobiText + ".";
            }
            else if (poz.ProcesStav.stav.RemoveDiacritics().Contains("schvaleny"))
            {
                retVal.Udalost = stavTexts[5] + " " + od;               
                retVal.Detail = stavTexts[7] + " " + obdobiText + " " + stavTexts[8] + ".";
            }
            else if (poz.ProcesStav.stav.RemoveDiacritics().Contains("zamitnut"))
            {
                retVal.Udalost = stavTexts[5] + " " + od;                
                retVal.Detail = stavTexts[7] + " " + obdobiText + " " + stavTexts[9] + ".";
            }
            else if (poz.ProcesStav.stav.RemoveDiacritics().Contains("opravit"))
            {
                retVal.Udalost = stavTexts[11] + " " + od;                
                retVal.Detail = stavTexts[7] + " " + obdobiText + " " + stavTexts[12] + ".";
            }
            else if (poz.ProcesStav.stav.RemoveDiacritics().Contains("diskuse"))
            {
                retVal.Udalost = stavTexts[10];
                // Reason text of the process row that triggered the mail, read by its id; an empty
                // result becomes an empty string.
                string diskuse = (SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), ""));
                if (string.IsNullOrEmpty(diskuse))
                {
                    diskuse = "";
                }
                retVal.Detail =  diskuse;
            }
            else
            {
                retVal.Udalost = "";
            }
            if (poz.ProcesStav.stav == "diskuse")
            {
                retVal.Poznamka = "!";
            }
            else
            {
                string poznamka = (SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "")).Trim();
                if (string.IsNullOrEmpty(poznamka))
                {
                    poznamka = "";
                }
                retVal.Poznamka = poznamka;
            }
            return retVal;
        }
        #endregion

        #region Pripojeni HL a body
        /// <summary>
        /// Builds the main editing grid. It works out the period and the rights date, makes sure
        /// the session list is loaded, gets the allowed codes and creates the columns. It then adds
        /// a row for each session entry and each extra employee in the session, fills default
        /// budgets and returns a copy sorted by name. jenSHodnotami drops rows that carry no value.
        /// </summary>
        public DataTable RetrieveData(bool jenSHodnotami)
        {
            DateTime obd= new DateTime();
            DateTime dOd = new DateTime();
            DataTable retVal = new DataTable();
            decimal osCislo = 0;
            if (IdPoz > 0)
            {
                workfl_hl _workfl_hl = new workfl_hl();
                Str_workfl_hl _str_workfl_hl = _workfl_hl.NaplnStrukturu(IdPoz);


                workfl_body _workfl_body = new workfl_body();
                Str_workfl_body _str_workfl_body = _workfl_body.NaplnStrukturu(IdPoz);
                osCislo = _str_workfl_hl.os_cislo;
                obd = _str_workfl_body.obdobi;
                dOd = _datum1ZmenyStavu(IdPoz);
            }
            else
            {
                osCislo = VydavatelProNovyPoz();
                obd = ViceIco.ObdobiPodnikuPodleZamestnance(osCislo, 1);
                dOd = obd;
            }

            // Rights are checked no later than the period's last day: if the first state change
            // falls after that day, the last day is used instead.
            if (dOd > obd.PosledniDen())
            {
                dOd = obd.PosledniDen();
            }

            // Cache of codes that carry user info, passed to _vloz for the info columns. This call
            // passes true, while GetPovolPolozky passes false.
            OdmenyslCache cache = OdmenyslCache.GetCache(true);

            RadkovePrava prv = Pozadavekodmeny.GetRadPrava(osCislo, dOd);
            DateTime posledniDen_obd = obd.PosledniDen();

            List<Str_porizovak> poriz = new List<Str_porizovak>();
            object roDb = SessionInfo.GetVariable(SessionConstanta + IdPoz.ToString());
            if (roDb != null)
            {
                poriz = (List<Str_porizovak>)roDb;
                if (IdPoz > 0 && poriz.Count == 0)
                {
                    this.NactiDoSession(ref prv, obd, IdPoz, osCislo, ref poriz);
                }
            }
            else
            {
                this.NactiDoSession(ref prv, obd, IdPoz, osCislo, ref poriz);
            }

            List<StrPolozka> polozky = new List<StrPolozka>();
            DataTable povol_polozky = GetPovolPolozky(obd, ref polozky);

            // The columns must exist before _vloz writes cells named kod_kind.
            _generateColumns(polozky, retVal);

            foreach (Str_porizovak roo in poriz)
            {

                // Each session entry becomes one grid row; entries for the same employee with
                // different id_vazby become separate rows.
                _vloz(cache, obd, retVal, povol_polozky, ref poriz, roo.Os_cislo, roo.Cislo_pom, roo.Prijmeni, roo.Jmeno, roo.Prac_str, roo.Id_vazby, roo.ExtraPolozky, jenSHodnotami);
            }

            // Extra employees from the session are outside the main query, so their extra values
            // are read one by one, and they get no binding id.
            object roo_2 = SessionInfo.GetVariable(ExtraZamString);
            if (roo_2 != null)
            {
                foreach (Str_workfl_zazn_tab row in (List<Str_workfl_zazn_tab>)roo_2)
                {
                    Str_workfl_zazn_tab row_2 = row;
                    string prac_str = Prac_pom.Get_prac_str((decimal)row_2.decimal1, (short)row_2.celcislo1);
                    string prefix = string.Empty;
                    string jmeno = string.Empty;
                    string prijmeni = string.Empty;
                    string suffix = string.Empty;
                    Pracovnik.TitulJmenoPrijmeni(row_2.decimal1 ?? 0, ref prefix, ref jmeno, ref prijmeni, ref suffix);
                    string jmeno_prac = Pracovnik.PrijmeniJmeno(row_2.decimal1 ?? 0);
                    List<OdmenySlExtraPolozka> extra = _nactiValuesExtraPolozek((decimal)row_2.decimal1, (short)row_2.celcislo1);
                    _vloz(cache, obd, retVal, povol_polozky, ref poriz, (decimal)row_2.decimal1, (short)row_2.celcislo1, prefix, jmeno, prac_str, null, extra, jenSHodnotami);
                }
            }

            // GetPovolPolozky budget columns are those whose name contains "_budget", such as
            // 12_budget, 12_budget_count and 12_budgety_all. Any of them still empty in the grid
            // gets the employee's offered value, so a new amount starts with the first offered
            // budget.
            if (BudgetyEnabled())
            {
                List<string> budgetSloupce = new List<string>();
                foreach (DataColumn column in povol_polozky.Columns)
                {
                    if (column.ColumnName.Contains("_budget"))
                    {
                        budgetSloupce.Add(column.ColumnName);
                    }
                }
                foreach (DataRow radek in retVal.Rows)
                {
                    decimal os_cislo = Convert.ToDecimal(radek["os_cislo"]);
                    short cislo_pom = Convert.ToInt16(radek["cislo_pom"]);
                    DataRow[] povolene = povol_polozky.Select(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom));
                    foreach (string sloupec in budgetSloupce)
                    {
                        if (retVal.Columns.Contains(sloupec) && radek[sloupec] == DBNull.Value)
                        {
                            radek[sloupec] = povolene[0][sloupec];
                        }
                    }
                }
            }

            // Sorting through DefaultView and ToTable returns a new table ordered by the "prijmeni
            // jmeno" text.
            retVal.DefaultView.Sort = "jmeno";
            return retVal.DefaultView.ToTable();
        }

        /// <summary>
        /// Memo lookup of budget names. A hit in lst is returned; otherwise the name is fetched
        /// with Pozadavekbudget.getNazevBudgetu and appended. An empty name counts as a miss and is
        /// fetched again.
        /// </summary>
        private static string budget_name_cache(List<Tuple<int, string>> lst, int id)
        {
            string retVal = lst.Where(aa => aa.Item1 == id).Select(aa => aa.Item2).FirstOrDefault();
            if (string.IsNullOrEmpty(retVal))
            {
                retVal = Pozadavekbudget.getNazevBudgetu(id);
                lst.Add(new Tuple<int, string>(id, retVal));
            }
            return retVal;
        }

        /// <summary>
        /// SQL for GetData. Every employment active in the period is left-joined to the request's
        /// stored items, so an employee yields one row per stored code, or one row with a null
        /// code; the literal 1 marks these rows. For a saved request, a union adds extra employees
        /// from workfl_zazn under klic ExtraZam, marked 2. The column order must match what GetData
        /// reads, with extras from index 15; "order by 4" sorts by surname.
        /// </summary>
        private string _generujSql(int id_pozadavku, DateTime obdobi, DateTime posl, out ParametryPrikazu par)
        {
            if (SpecHodnoceniPhoenix)
            {
                return _generujSqlPhoenix(id_pozadavku, obdobi, posl, out par);
            }
            string extraColumns = string.Join(",", ExtraPolozky.Select(aa => aa.DbName).ToList());
            string extraColumnsTable = string.Join(",", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.TableName).ToList());
            string extraColumnsTableOn = string.Join(" and ", ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.DbVazba).ToList());
            if (extraColumns != string.Empty)
            {
                extraColumns = "," + extraColumns;
            }

            string prikaz = "select A.os_cislo, B.cislo_pom, A.jmeno, A.prijmeni, B.prac_str, 1, P.kod, P.dny, P.hodiny, P.sazba, P.castka, P.id_vazby, P.id_budgetu, P.guid, P.poznamka  " +
                            extraColumns +
                            " from pracovnici A, " + (string.IsNullOrEmpty(extraColumnsTable) ? "" : extraColumnsTable + ",") +
                            " prac_pom B  left outer join prtl_porizovak P on P.os_cislo=B.os_cislo and P.cislo_pom=B.cislo_pom and P.id_poz=@id_poz " +
                            " where A.os_cislo=B.os_cislo " +
                            " and B.datum_nastupu<=@posl " +
                            " and (B.datum_ukonc>=@obdobi or datum_ukonc is null)" +
                            (string.IsNullOrEmpty(extraColumnsTableOn) ? "" : " and " + extraColumnsTableOn);

            par = new ParametryPrikazu();
            par.Add(new VelmeZo("posl", DbType.Date, posl));
            par.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
            par.Add(new VelmeZo("id_poz", DbType.Int32, id_pozadavku));
            if (id_pozadavku > 0)
            {
                par.Add(new VelmeZo("klic", DbType.String, ExtraZamString));
                // The count(*)=0 condition limits this part to extra employees who have no stored
                // item for the request.
                prikaz = prikaz + " union all select C.decimal1 as os_cislo, C.celcislo1 as cislo_pom, A.jmeno, A.prijmeni, B.prac_str, 2, P.kod, P.dny, P.hodiny, P.sazba, P.castka, P.id_vazby, P.id_budgetu, P.guid, P.poznamka " +
                            extraColumns +
                            " from workfl_zazn C, pracovnici A, " + (string.IsNullOrEmpty(extraColumnsTable) ? "" : extraColumnsTable + ",") +
                            " prac_pom B  left outer join prtl_porizovak P on P.os_cislo=B.os_cislo and P.cislo_pom=B.cislo_pom and P.id_poz=@id_poz " +
                            " where C.id_poz=@id_poz and A.os_cislo=C.decimal1 " +
                            " and B.os_cislo=A.os_cislo " +
                            " and B.cislo_pom=C.celcislo1 " +
                            " and C.klic=@klic and (select count(*) from prtl_porizovak P where P.os_cislo = B.os_cislo and P.cislo_pom = B.cislo_pom and P.id_poz = @id_poz)=0 " +
                            (string.IsNullOrEmpty(extraColumnsTableOn) ? "" : " and " + extraColumnsTableOn);
            }
            prikaz += " order by 4 ";
            return prikaz;
        }

        /// <summary>
        /// Evaluation variant: rows come from hz_h2wf entries for exactly this period, for
        /// employees active in it, and each goal is joined to stored items through id_vazby.
        /// Columns 11 and 15 both carry HZ.cil. The text, hodnoceni, mcastka and vcastka columns
        /// that follow line up with the extra items ExtraPolozky gives for Prizn "p1rtl".
        /// </summary>
        private string _generujSqlPhoenix(int id_pozadavku, DateTime obdobi, DateTime posl, out ParametryPrikazu par)
        {
            par = new ParametryPrikazu();
            par.Add(new VelmeZo("posl", DbType.Date, posl));
            par.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
            par.Add(new VelmeZo("id_poz", DbType.Int32, id_pozadavku));
            return "select A.os_cislo, B.cislo_pom, A.jmeno, A.prijmeni, B.prac_str, 1, HZ.kod, P.dny, P.hodiny, P.sazba, P.castka, " +
                   " HZ.cil, P.id_budgetu, P.guid, P.poznamka ,HZ.cil as id_vazby,HZ.text,HZ.hodnoceni,HZ.mcastka,HZ.vcastka, HZ.obdobi " +
                   " from  pracovnici A, prac_pom B, hz_h2wf HZ " +
                   " left outer join prtl_porizovak P on HZ.os_cislo = P.os_cislo " +
                   " and HZ.cislo_pom = P.cislo_pom " +
                   " and P.id_poz = @id_poz " +
                   " and HZ.cil = P.id_vazby and HZ.id_workflow = P.id_poz " +
                   " where A.os_cislo = B.os_cislo " +
                   " and B.datum_nastupu <= @posl " +
                   " and(B.datum_ukonc >= @obdobi or B.datum_ukonc is null) " +
                   " and HZ.os_cislo = B.os_cislo and HZ.cislo_pom = B.cislo_pom " +
                   " and HZ.obdobi = @obdobi";
        }

        /// <summary>
        /// Loads the request into a list grouped by employee, relationship and id_vazby. The first
        /// row of a group creates the entry with its extra values, and each row with a code and at
        /// least one non-zero value adds an item. Extra employees from the session are merged
        /// afterwards through _zpracZam. Returns the number of entries.
        /// </summary>
        public int GetData(ref RadkovePrava prv, DateTime obdobi, int id_pozadavku, decimal os_cislo_vydavatele, ref List<Str_porizovak> ast_poriz)
        {
            Dictionary<int, string> nazvyBudgetu = new Dictionary<int, string>();
            ast_poriz = new List<Str_porizovak>();
            ParametryPrikazu parametry;
            string prikaz = _generujSql(id_pozadavku, obdobi, obdobi.PosledniDen(), out parametry);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, parametry))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
                    string jmeno = GetNullOrData.GetString(reader, 2, true);
                    string prijmeni = GetNullOrData.GetString(reader, 3, true);
                    string prac_str = GetNullOrData.GetString(reader, 4, true);
                    short zdroj = GetNullOrData.GetInt16(reader, 5, 0);
                    int? kod = GetNullOrData.GetInt32(reader, 6);
                    decimal? dny = GetNullOrData.GetDecimal(reader, 7);
                    decimal? hodiny = GetNullOrData.GetDecimal(reader, 8);
                    decimal? sazba = GetNullOrData.GetDecimal(reader, 9);
                    decimal? castka = GetNullOrData.GetDecimal(reader, 10);
                    int? id_vazby = GetNullOrData.GetInt32(reader, 11);
                    int? id_budgetu = GetNullOrData.GetInt32(reader, 12);
                    string guid = GetNullOrData.GetString(reader, 13);
                    string poznamka = GetNullOrData.GetString(reader, 14);
                    string nazev_budgetu = string.Empty;
                    // Budget names are cached for the duration of this call; an empty name is not
                    // cached.
                    if (id_budgetu.HasValue)
                    {
                        string nazev = string.Empty;
                        if (nazvyBudgetu.TryGetValue(id_budgetu.Value, out nazev))
                        {
                            nazev_budgetu = nazev;
                        }
                        else
                        {
                            nazev_budgetu = Pozadavekbudget.getNazevBudgetu(id_budgetu.Value).SafeTrim();
                            if (!string.IsNullOrEmpty(nazev_budgetu))
                            {
                                nazvyBudgetu.Add(id_budgetu.Value, nazev_budgetu);
                            }
                        }
                    }

                    // A row is kept when the issuer has rights on the employee, when it comes from
                    // the extra-employee part of the union (zdroj 2), or when it already holds a
                    // stored value, so an employee with stored values stays listed even without
                    // rights. The self-exclusion check applies in every case.
                    if (prv.Pravo(os_cislo, cislo_pom, string.Empty) || zdroj == 2 || dny.HasValue || hodiny.HasValue || castka.HasValue || sazba.HasValue)
                    {
                        if (PovoleneOsCisloProZadani(os_cislo, os_cislo_vydavatele, OdmenySobePovoleno))
                        {
                            Str_porizovak porizovak;
                            // The binding id is part of the key, so one employee can have several
                            // entries, one per evaluation goal.
                            int index = ast_poriz.FindIndex(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom && aa.Id_vazby == id_vazby);
                            if (index > -1)
                            {
                                porizovak = ast_poriz[index];
                            }
                            else
                            {
                                List<OdmenySlExtraPolozka> extra = new List<OdmenySlExtraPolozka>();
                                extra.AddRange(ExtraPolozky);
                                // Extra values are taken only from the first row of a group, read
                                // from column 15 on.
                                List<OdmenySlExtraPolozka> extraHodnoty = NactiValuesExtraPolozek(extra, reader, 15);
                                if (SpecHodnoceniPhoenix && id_pozadavku == 0)
                                {
                                    // For a new evaluation request, the binding id is taken from
                                    // the extra item aliased id_vazby.
                                    id_vazby = Convert.ToInt32(extraHodnoty.FirstOrDefault(aa => aa.ColumnAllias == "id_vazby").Value);
                                }
                                porizovak = new Str_porizovak();
                                porizovak.Os_cislo = os_cislo;
                                porizovak.Prijmeni = prijmeni;
                                porizovak.Jmeno = jmeno;
                                porizovak.Cislo_pom = cislo_pom;
                                porizovak.Prac_str = prac_str;
                                porizovak.Id_vazby = id_vazby;
                                porizovak.Items = new List<Str_porizovak_polozky>();
                                porizovak.ExtraPolozky = new List<OdmenySlExtraPolozka>();
                                porizovak.ExtraPolozky.AddRange(extraHodnoty);
                                ast_poriz.Add(porizovak);
                            }

                            if (kod.HasValue)
                            {
                                Str_porizovak_polozky polozka = new Str_porizovak_polozky();
                                // Each non-zero kind is written into the same item;
                                // GetValueOrDefault treats null as zero. The item is kept only if
                                // at least one kind is non-zero.
                                if (dny.GetValueOrDefault() != 0)
                                {
                                    _vlozHodnotu(id_pozadavku, false, ref polozka, kod.Value, "dny", dny.ToString(), porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                                }
                                if (hodiny.GetValueOrDefault() != 0)
                                {
                                    _vlozHodnotu(id_pozadavku, false, ref polozka, kod.Value, "hodiny", hodiny.ToString(), porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                                }
                                if (sazba.GetValueOrDefault() != 0)
                                {
                                    _vlozHodnotu(id_pozadavku, false, ref polozka, kod.Value, "sazba", sazba.ToString(), porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                                }
                                if (castka.GetValueOrDefault() != 0)
                                {
                                    _vlozHodnotu(id_pozadavku, false, ref polozka, kod.Value, "castka", castka.ToString(), porizovak, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                                }
                                if (dny.GetValueOrDefault() != 0 || hodiny.GetValueOrDefault() != 0 || sazba.GetValueOrDefault() != 0 || castka.GetValueOrDefault() != 0)
                                {
                                    porizovak.Items.Add(polozka);
                                }
                            }
                        }
                    }
                }

                // Extra employees in the session are merged after the reader loop, so their stored
                // values land in the same list.
                object extraZam = SessionInfo.GetVariable(ExtraZamString);
                if (extraZam != null)
                {
                    foreach (Str_workfl_zazn_tab item in (List<Str_workfl_zazn_tab>)extraZam)
                    {
                        Str_workfl_zazn_tab zaznam = item;
                        string prac_str = Prac_pom.Get_prac_str((decimal)zaznam.decimal1, (short)zaznam.celcislo1);
                        _zpracZam((decimal)zaznam.decimal1, (short)zaznam.celcislo1, prac_str, id_pozadavku, ref ast_poriz, null, SpecHodnoceniPhoenix);
                    }
                }
            }
            return ast_poriz.Count;
        }

        /// <summary>
        /// When bonuses for oneself are not allowed, refuses the current user, the current user or
        /// the person they stand in for, and the issuer. When they are allowed, every number
        /// passes.
        /// </summary>
        public static bool PovoleneOsCisloProZadani(decimal os_cislo, decimal? os_cislo_vydavatele, bool odmeny_sobe)
        {
            if (!odmeny_sobe)
            {
                if (os_cislo == Globals.OsCisloAktUser || os_cislo == Globals.OsCisloAktUserNeboZastupovany)
                {
                    return false;
                }
                if (os_cislo == os_cislo_vydavatele)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same check with no issuer to compare against.
        /// </summary>
        public static bool PovoleneOsCisloProZadani(decimal os_cislo, bool odmeny_sobe)
        {
            return PovoleneOsCisloProZadani(os_cislo, null, odmeny_sobe);
        }

        /// <summary>
        /// Adds one grid row: identity, binding, extra values, allowed columns and the summed
        /// values of the entry's items, plus totals in the -1 columns. For codes in the cache that
        /// the employee may use, it also writes the info text, count and icon URL. No row is added
        /// when only direct subordinates are shown and the employee is not one.
        /// </summary>
        private void _vloz(OdmenyslCache cache, DateTime obdobi, DataTable table, DataTable povol_polozky, ref List<Str_porizovak> poriz, decimal os_cislo, short cislo_pom, string prijmeni, string jmeno, string prac_str, int? id_vazby, List<OdmenySlExtraPolozka> extra_pol, bool jenEdit)
        {
            if (Globals.JenPrimiPodrizeni && !Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, string.Empty, true))
            {
                return;
            }
            DataRow row = table.Rows.Add();
            row["os_cislo"] = os_cislo;
            row["cislo_pom"] = cislo_pom;
            row["jmeno"] = prijmeni + " " + jmeno;
            row["prac_str"] = prac_str;
            if (id_vazby.HasValue)
            {
                row["id_vazby"] = id_vazby;
            }
            if (extra_pol != null)
            {
                foreach (OdmenySlExtraPolozka item in extra_pol)
                {
                    if (item.Value != null)
                    {
                        // Only non-null values are written, under DTCollname, which matches the
                        // column names from _generateColumns.
                        row[item.DTCollname] = item.Value;
                    }
                }
            }
            DataRow[] rows = povol_polozky.Select(string.Format(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom)));
            if (rows.Length != 0)
            {
                row["povolene_sloupce"] = rows[0]["kody_ceho"];
            }

            decimal sumaDny = 0;
            decimal sumaHodiny = 0;
            decimal sumaSazba = 0;
            decimal sumaCastka = 0;
            bool maHodnotu = false;
            // The entry is matched by employee, relationship and id_vazby, the same key GetData
            // and VlozDoSession use.
            int index = poriz.FindIndex(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom && aa.Id_vazby == id_vazby);
            if (index > -1 && poriz[index].Items != null)
            {
                for (int i = 0; i < poriz[index].Items.Where(aa => aa.IdVazby == id_vazby).OrderBy(aa => aa.Kod).ToList().Count; i++)
                {
                    Str_porizovak_polozky polozka = poriz[index].Items[i];
                    short kod = (short)polozka.Kod;
                    decimal? dny = polozka.Dny;
                    decimal? hodiny = polozka.Hodiny;
                    decimal? sazba = polozka.Sazba;
                    decimal? castka = polozka.Castka;
                    // Values add onto the cell, so two items with code 12 holding 2 and 3 days
                    // give 12_dny = 5. Zero or null values are skipped.
                    _vlozHodnotu(row, kod, "dny", dny, id_vazby);
                    _vlozHodnotu(row, kod, "hodiny", hodiny, id_vazby);
                    _vlozHodnotu(row, kod, "sazba", sazba, id_vazby);
                    _vlozHodnotu(row, kod, "castka", castka, id_vazby);
                    if (!string.IsNullOrEmpty(polozka.Poznamka))
                    {
                        _vlozHodnotu(row, kod, "pozn", polozka.Poznamka);
                    }
                    if (polozka.IdBudgetu.HasValue)
                    {
                        _vlozHodnotu(row, kod, "budget", polozka.IdBudgetu.ToString() + "-" + polozka.NazevBudgetu);
                    }
                    if (dny.HasValue && dny != 0)
                    {
                        sumaDny += dny.Value;
                        maHodnotu = true;
                    }
                    if (hodiny.HasValue && hodiny != 0)
                    {
                        sumaHodiny += hodiny.Value;
                        maHodnotu = true;
                    }
                    if (sazba.HasValue && sazba != 0)
                    {
                        sumaSazba += sazba.Value;
                        maHodnotu = true;
                    }
                    if (castka.HasValue && castka != 0)
                    {
                        sumaCastka += castka.Value;
                        maHodnotu = true;
                    }
                }
            }
            // With jenEdit, the row is dropped when no item had a non-zero value.
            if (jenEdit && !maHodnotu)
            {
                table.Rows.Remove(row);
            }
            // Totals go to -1_dny, -1_hodiny and -1_castka; amounts of 1000 and 500 give -1_castka
            // 1500.
            _vlozHodnotu(row, -1, "dny", sumaDny, null);
            _vlozHodnotu(row, -1, "hodiny", sumaHodiny, null);
            _vlozHodnotu(row, -1, "castka", sumaCastka, null);

            foreach (int kodCache in cache.Kody.Select(a => a.Kod))
            {
                short kod = (short)kodCache;
                DataRow[] povolene = povol_polozky.Select(string.Format("os_cislo={0} and cislo_pom={1} ", os_cislo, cislo_pom));
                // kody is comma-wrapped, such as ",12,15,", and is searched for ",12,", so code 1
                // does not match 12.
                if (povolene.Length != 0 && povolene[0]["kody"].SafeString().Contains(string.Format(",{0},", kod)))
                {
                    string url = string.Empty;
                    if (cache.Kody.Exists(aa => aa.Kod == kod))
                    {
                        PorizPolozkaInformovatUserInfo info = new PorizPolozkaInformovatUserInfo();
                        if (cache.GetUserInfo(os_cislo, obdobi, kod, IdPoz, ref info))
                        {
                            if (info.InfoExists)
                            {
                                // A blocked code gets the stop icon and any other code with info
                                // gets the warning icon. The text and count are written whenever
                                // GetUserInfo succeeds, apart from the empty and zero skips in
                                // _vlozHodnotu.
                                if (info.ZablokovanoProEditaci)
                                {
                                    url = "~\\images\\stop-icon-16x16.png";
                                }
                                else
                                {
                                    url = "~\\images\\warning.png";
                                }
                            }
                            _vlozHodnotu(row, kod, "info_text", info.Text);
                            _vlozHodnotu(row, kod, "info_pocet", info.Pocet, null);
                            _vlozHodnotu(row, kod, "info_text_url", url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores one edited cell in the session list. co may carry a binding id after "|", so
        /// "castka|42" means kind castka for id_vazby 42. The entry and its item for the code are
        /// found or created, _vlozHodnotu updates the item and any reservation, and the list is
        /// saved back under the request's key.
        /// </summary>
        public void VlozDoSession(decimal os_cislo, short cp, int kod, string co, string hodnota, string poznamka, int? id_budgetu, string guid)
        {
            int? id_vazby = null;
            if (co.Contains("|"))
            {
                string[] casti = co.Split('|');
                co = casti[0];
                id_vazby = Convert.ToInt32(casti[1]);
            }
            List<Str_porizovak> poriz;
            object roDb = SessionInfo.GetVariable(SessionConstanta + IdPoz.ToString());
            if (roDb == null)
            {
                poriz = new List<Str_porizovak>();
            }
            else
            {
                poriz = (List<Str_porizovak>)roDb;
            }
            int index = poriz.FindIndex(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cp && aa.Id_vazby == id_vazby);
            string nazev_budgetu = string.Empty;
            // A budget name is looked up only for ids above 0.
            if (id_budgetu > 0)
            {
                nazev_budgetu = Pozadavekbudget.getNazevBudgetu(id_budgetu.Value);
            }
            if (index < 0)
            {
                Str_porizovak radek = new Str_porizovak();
                radek.Os_cislo = os_cislo;
                radek.Cislo_pom = cp;
                radek.Prac_str = Prac_pom.Get_prac_str(radek.Os_cislo, radek.Cislo_pom);
                radek.Items = new List<Str_porizovak_polozky>();
                Str_porizovak_polozky polozka = new Str_porizovak_polozky();
                // A new entry takes its workplace from Prac_pom and starts with a single item for
                // the code.
                _vlozHodnotu(IdPoz, true, ref polozka, kod, co, hodnota, radek, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                radek.Items.Add(polozka);
                poriz.Add(radek);
            }
            else
            {
                Str_porizovak radek = poriz[index];
                int indexPolozky = radek.Items.FindIndex(aa => aa.Kod == kod && aa.IdVazby == id_vazby);
                if (indexPolozky < 0)
                {
                    Str_porizovak_polozky polozka = new Str_porizovak_polozky();
                    _vlozHodnotu(IdPoz, true, ref polozka, kod, co, hodnota, radek, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                    radek.Items.Add(polozka);
                }
                else
                {
                    Str_porizovak_polozky polozka = radek.Items[indexPolozky];
                    _vlozHodnotu(IdPoz, true, ref polozka, kod, co, hodnota, radek, poznamka, id_budgetu, nazev_budgetu, guid, id_vazby);
                    // The item and the entry are written back into their lists after the change.
                    radek.Items[indexPolozky] = polozka;
                }
                poriz[index] = radek;
            }
            SessionInfo.SetVariable(SessionConstanta + IdPoz.ToString(), poriz);
        }

        /// <summary>
        /// Sets one value kind on a session item and keeps the budget reservation in step. An empty
        /// or unparsable value sets that kind to null, and "poznamka" only sets the note and code.
        /// Budget, guid, note and budget name are overwritten only by non-empty input. When the
        /// item has both a budget and an amount, a missing guid gets a new GUID and reservation; an
        /// existing guid gets its reservation refreshed if Pozadavekodmeny.PovolenoPokracovat
        /// allows it.
        /// </summary>
        private static void _vlozHodnotu(int? id_pozadavku, bool newVal, ref Str_porizovak_polozky pol, int kod, string co, string hodnota, Str_porizovak poriz, string poznamka, int? id_budgetu, string nazev_budgetu, string guid, int? id_vazby)
        {
            decimal hodnotaDec = 0;
            bool prazdna = false;
            if (string.IsNullOrEmpty(hodnota))
            {
                prazdna = true;
            }
            if (co == "poznamka")
            {
                pol.Poznamka = !prazdna ? hodnota : null;
                pol.Kod = kod;
                return;
            }
            decimal? prevod = F_String.StrDecNum(hodnota);
            if (!prevod.HasValue)
            {
                prazdna = true;
            }
            else
            {
                hodnotaDec = prevod.Value;
            }
            pol.Kod = kod;
            pol.Prac_str = poriz.Prac_str;
            if (id_budgetu.HasValue)
            {
                pol.IdBudgetu = id_budgetu;
            }
            if (!string.IsNullOrEmpty(guid))
            {
                pol.Guid = guid;
            }
            if (!string.IsNullOrEmpty(nazev_budgetu))
            {
                pol.NazevBudgetu = nazev_budgetu;
            }
            if (!string.IsNullOrEmpty(poznamka))
            {
                pol.Poznamka = poznamka;
            }
            pol.IdVazby = id_vazby;
            if (co == "dny")
            {
                if (prazdna)
                    pol.Dny = null;
                else
                    pol.Dny = hodnotaDec;
            }
            else if (co == "hodiny")
            {
                if (prazdna)
                    pol.Hodiny = null;
                else
                    pol.Hodiny = hodnotaDec;
            }
            else if (co == "sazba")
            {
                if (prazdna)
                    pol.Sazba = null;
                else
                    pol.Sazba = hodnotaDec;
            }
            else if (co == "castka")
            {
                if (prazdna)
                    pol.Castka = null;
                else
                    pol.Castka = hodnotaDec;
                // An amount on an item that already has a guid and a budget refreshes that
                // reservation and returns. Changing 1500 to 2000 on budget 7 updates the
                // reservation under the same guid.
                if (!string.IsNullOrEmpty(pol.Guid) && pol.IdBudgetu.HasValue)
                {
                    if (Pozadavekodmeny.PovolenoPokracovat(pol.Guid, id_pozadavku.Value))
                    {
                        Pozadavekbudget.vytvorRezervaci(pol.Guid, 1, pol.IdBudgetu.Value, 101, null, id_pozadavku, pol.Castka ?? 0, DateTime.Now.Date, Globals.AktObdobi, poriz.Os_cislo, poriz.Cislo_pom, string.Empty, SessionInfo.GetSessionId());
                    }
                    return;
                }
            }
            else if (co == "id_budgetu")
            {
                if (prazdna)
                {
                    pol.IdBudgetu = null;
                }
                else
                {
                    pol.IdBudgetu = (int)hodnotaDec;
                    pol.NazevBudgetu = Pozadavekbudget.getNazevBudgetu(pol.IdBudgetu.Value);
                }
            }

            // Reached for a first amount, after a budget change, or after another kind changes.
            // With budget 7 and amount 1500 but no guid, a new GUID is created, 1500 is reserved
            // under it, and the GUID stays on the item so later edits update that reservation.
            if (pol.IdBudgetu.HasValue && pol.Castka.HasValue)
            {
                if (string.IsNullOrEmpty(pol.Guid))
                {
                    Guid novyGuid = Guid.NewGuid();
                    Pozadavekbudget.vytvorRezervaci(novyGuid.ToString(), 1, pol.IdBudgetu.Value, 101, null, id_pozadavku, pol.Castka ?? 0, DateTime.Now.Date, Globals.AktObdobi, poriz.Os_cislo, poriz.Cislo_pom, string.Empty, SessionInfo.GetSessionId());
                    pol.Guid = novyGuid.ToString();
                    return;
                }
                if (Pozadavekodmeny.PovolenoPokracovat(pol.Guid, id_pozadavku.Value))
                {
                    Pozadavekbudget.vytvorRezervaci(pol.Guid, 1, pol.IdBudgetu.Value, 101, null, id_pozadavku, pol.Castka ?? 0, DateTime.Now.Date, Globals.AktObdobi, poriz.Os_cislo, poriz.Cislo_pom, string.Empty, SessionInfo.GetSessionId());
                }
            }
        }

        /// <summary>
        /// Adds a numeric value onto the grid cell kod_co, such as "12_dny", ignoring null and
        /// zero. With a binding id, the value is written only into a row whose id_vazby has the
        /// same text. The column must exist, or the DataRow indexer throws.
        /// </summary>
        private static void _vlozHodnotu(DataRow row, short kod, string co, decimal? hodnota, int? id_vazby)
        {
            if (hodnota == 0 || !hodnota.HasValue)
            {
                return;
            }
            if (id_vazby.HasValue && row["id_vazby"].SafeString() != id_vazby.SafeString())
            {
                return;
            }
            decimal puvodni = 0;
            if (row[kod.ToString() + "_" + co] != DBNull.Value)
            {
                puvodni = Convert.ToDecimal(row[kod.ToString() + "_" + co]);
            }
            row[kod.ToString() + "_" + co] = hodnota + puvodni;
        }

        /// <summary>
        /// Text counterpart: overwrites the cell kod_co and ignores empty text.
        /// </summary>
        private static void _vlozHodnotu(DataRow row, short kod, string co, string hodnota)
        {
            if (string.IsNullOrEmpty(hodnota))
            {
                return;
            }
            row[kod.ToString() + "_" + co] = hodnota;
        }

        /// <summary>
        /// Budgets already stored in prtl_porizovak for this request, grouped by employee,
        /// relationship and code, with each budget id listed once. A null budget id is read as 0.
        /// </summary>
        private List<Pozadavekbudget.BudgetyProKod> _pouziteBudgety()
        {
            List<Pozadavekbudget.BudgetyProKod> retVal = new List<Pozadavekbudget.BudgetyProKod>();
            string prikaz = "SELECT DISTINCT os_cislo, cislo_pom, kod, id_budgetu from prtl_porizovak where id_poz=@id_poz";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_poz", DbType.Int32, IdPoz));
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, parametry))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
                    int kod = GetNullOrData.GetInt32(reader, 2, 0);
                    int id_budgetu = GetNullOrData.GetInt32(reader, 3, 0);
                    int index = retVal.FindIndex(aa => aa.os_cislo == os_cislo && aa.cis_pom == cislo_pom && aa.kod == kod);
                    if (index > -1)
                    {
                        if (!retVal[index].budgety.Contains(id_budgetu))
                        {
                            retVal[index].budgety.Add(id_budgetu);
                        }
                    }
                    else
                    {
                        retVal.Add(new Pozadavekbudget.BudgetyProKod(kod, new List<int>() { id_budgetu }, os_cislo, cislo_pom));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Creates the grid schema in a fixed order: identity columns, then extra columns. Each
        /// accessible code then gets its value columns, note and info columns, plus budget columns
        /// when a budget list exists for it, followed by povolene_sloupce and the totals. Budgets
        /// used in the stored request are merged into the offered list, so their columns exist even
        /// if a budget is no longer offered.
        /// </summary>
        private void _generateColumns(List<StrPolozka> all_kody, DataTable tb)
        {
            tb.Columns.Add("os_cislo", typeof(decimal));
            tb.Columns.Add("cislo_pom", typeof(short));
            tb.Columns.Add("jmeno", typeof(string));
            tb.Columns.Add("prac_str", typeof(string));
            List<Pozadavekbudget.BudgetyProKod> ids = new List<Pozadavekbudget.BudgetyProKod>();
            if (Globals.RAActive("BUDGETY"))
            {
                ids = Pozadavekbudget.getBudgetyProKody(all_kody.Select(aa => (int)aa.Kod).Distinct().ToList());
                if (IdPoz > 0)
                {
                    if (ids == null)
                    {
                        ids = new List<Pozadavekbudget.BudgetyProKod>();
                    }
                    _pouziteBudgety().ForEach(aa =>
                    {
                        // The merge key is employee, relationship and code: an unknown key adds a
                        // clone, and a known one gains the budget ids it lacks.
                        int index = ids.FindIndex(bb => bb.os_cislo == aa.os_cislo && bb.cis_pom == aa.cis_pom && aa.kod == bb.kod);
                        if (index == -1)
                        {
                            ids.Add(aa.Clone());
                            return;
                        }
                        aa.budgety.ForEach(bb =>
                        {
                            if (!ids[index].budgety.Contains(bb))
                            {
                                ids[index].budgety.Add(bb);
                            }
                        });
                    });
                }
            }
            if (ids == null)
            {
                ids = new List<Pozadavekbudget.BudgetyProKod>();
            }
            foreach (OdmenySlExtraPolozka item in ExtraPolozky)
            {
                tb.Columns.Add(item.DTCollname, item.Typ);
            }
            foreach (StrPolozka p in all_kody)
            {
                if (p.Dny)
                {
                    _generateColumn(tb, p.Kod, "dny");
                }
                if (p.Hodiny)
                {
                    _generateColumn(tb, p.Kod, "hodiny");
                }
                if (p.Sazba)
                {
                    _generateColumn(tb, p.Kod, "sazba");
                }
                if (p.Castka)
                {
                    _generateColumn(tb, p.Kod, "castka");
                }
                tb.Columns.Add(p.Kod.ToString() + "_pozn", typeof(string));
                tb.Columns.Add(p.Kod.ToString() + "_info_text", typeof(string));
                tb.Columns.Add(p.Kod.ToString() + "_info_pocet", typeof(int));
                tb.Columns.Add(p.Kod.ToString() + "_info_text_url", typeof(string));
                if (ids.Exists(aa => aa.kod == p.Kod && aa.budgety != null))
                {
                    tb.Columns.Add(p.Kod.ToString() + "_budget", typeof(string));
                    tb.Columns.Add(p.Kod.ToString() + "_budget_count", typeof(short));
                    tb.Columns.Add(p.Kod.ToString() + "_budgety_all", typeof(string));
                }
            }
            tb.Columns.Add("povolene_sloupce", typeof(string));
            _generateColumn(tb, -1, "dny");
            _generateColumn(tb, -1, "hodiny");
            _generateColumn(tb, -1, "castka");
        }

        /// <summary>
        /// Decimal value column named kod_kind, such as 12_castka, or -1_castka for the totals.
        /// </summary>
        private static void _generateColumn(DataTable table, int kod, string co)
        {
            table.Columns.Add(kod.ToString() + "_" + co, typeof(decimal));
        }

        /// <summary>
        /// Deleting a request also removes its stored items and clears the OdmenyslCache.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
            prtl_porizovak.Delete(poz_id);
            OdmenyslCache.ClearCache();
        }

        /// <summary>
        /// Saves edits to a request that already exists. The current body row is archived and a new
        /// one is inserted with the version raised by one, the new reason and due date, and the
        /// same period; then _saveData rewrites the items from the session. The {0} in the insert
        /// text is left for InsertWithSerial, which receives the table and key column names.
        /// </summary>
        public void Update(string duvod, DateTime? vyridit_do)
        {
            workfl_hl _workfl_hl = new workfl_hl();
            _workfl_hl.NaplnStrukturu(IdPoz);
            workfl_body _workfl_body = new workfl_body();
            Str_workfl_body _str_workfl_body = _workfl_body.NaplnStrukturu(IdPoz);
            if (duvod != null)
            {
                duvod = duvod.Left(999);
            }
            string prikaz = "update workfl_body set archiv='a' where id_poz=@id_pozadavku and id=@id";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_pozadavku", DbType.Int32, IdPoz));
            parametry.Add(new VelmeZo("id", DbType.Int32, _str_workfl_body.id));
            SqlPrikaz.ExecuteNonQuery(prikaz, true, parametry);

            int verze = ++_str_workfl_body.verze;
            string prikazInsert = "insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do, obdobi, datum, zapsal) values({0}, @id_pozadavku, @verze, @duvod, @vyridit_do, @obdobi, @today, @OsCisloAktUser)";
            parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_pozadavku", DbType.Int32, IdPoz));
            parametry.Add(new VelmeZo("verze", DbType.Int32, verze));
            parametry.Add(new VelmeZo("duvod", DbType.String, duvod));
            parametry.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
            parametry.Add(new VelmeZo("obdobi", DbType.Date, _str_workfl_body.obdobi));
            parametry.Add(new VelmeZo("today", DbType.Date, DateTime.Today.Date));
            parametry.Add(new VelmeZo("OsCisloAktUser", DbType.Decimal, Globals.OsCisloAktUser));
            SqlPrikaz.InsertWithSerial(prikazInsert, "workfl_body", "id", true, parametry);
            _saveData(false);
            OdmenyslCache.ClearCache();
        }

        /// <summary>
        /// Creates a request for the issuer from VydavatelProNovyPoz, in that issuer's company
        /// period.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public void Insert(ref int id_pozadavku, DateTime? vyridit_do, string duvod)
        {
            decimal vydavatel = VydavatelProNovyPoz();
            DateTime obdobi = ViceIco.ObdobiPodnikuPodleZamestnance(vydavatel, 1);
            Insert(ref id_pozadavku, vydavatel, obdobi, vyridit_do, duvod);
        }

        /// <summary>
        /// Creates the request inside one transaction: header, body version 1, items from the
        /// session, then the first workflow step. Any failure rolls back and rethrows. IdPoz is set
        /// right after the header insert because _saveData writes the items under it.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public void Insert(ref int id_pozadavku, decimal adcResitel, DateTime aObdobi, DateTime? vyridit_do, string duvod)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string stav = "";
                    int? faze = null;
                    id_pozadavku = Workfl_hl_insert(GetTypPozadavku, adcResitel, null, "workfl_body", ref stav, ref faze, null, null);
                    IdPoz = id_pozadavku;
                    if (duvod != null)
                    {
                        duvod = duvod.Left(999);
                    }
                    string prikaz = "insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do, obdobi, datum, zapsal) values({0}, @id_pozadavku, 1, @duvod, @vyridit_do, @obdobi, @today, @OsCisloAktUser)";
                    ParametryPrikazu parametry = new ParametryPrikazu();
                    parametry.Add(new VelmeZo("id_pozadavku", DbType.Int32, id_pozadavku));
                    parametry.Add(new VelmeZo("duvod", DbType.String, duvod));
                    parametry.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                    parametry.Add(new VelmeZo("obdobi", DbType.Date, aObdobi));
                    parametry.Add(new VelmeZo("today", DbType.Date, DateTime.Today.Date));
                    parametry.Add(new VelmeZo("OsCisloAktUser", DbType.Decimal, Globals.OsCisloAktUser));
                    SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", true, parametry);
                    _saveData(true);
                    // The first workflow step uses the state filled in by Workfl_hl_insert.
                    WorkflowProces.KrokProcesu(id_pozadavku, stav, 0, null, "");
                    SqlPrikaz.Commit();
                    OdmenyslCache.ClearCache();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the session list into prtl_porizovak. A new request's edits were kept under key 0,
        /// an existing one's under IdPoz. If the list exists, stored items are first removed
        /// through Delete on a fresh instance, then each entry is inserted. The key is cleared in
        /// any case, and extra employees in the session are written to workfl_zazn with this IdPoz,
        /// then removed from the session.
        /// </summary>
        private void _saveData(bool insert)
        {
            int idSession = 0;
            if (!insert)
            {
                idSession = IdPoz;
            }
            object roDb = SessionInfo.GetVariable(SessionConstanta + idSession.ToString());
            if (roDb != null)
            {
                List<Str_porizovak> poriz = (List<Str_porizovak>)roDb;
                new Pozadavekodmenysl().Delete(IdPoz);
                prtl_porizovak _prtl_porizovak = new prtl_porizovak(Prizn());
                foreach (Str_porizovak radek in poriz)
                {
                    _prtl_porizovak.Insert(IdPoz, radek);
                }
            }
            SessionInfo.RemoveVariable(SessionConstanta + idSession.ToString());
            object extraZam = SessionInfo.GetVariable(ExtraZamString);
            if (extraZam != null)
            {
                List<Str_workfl_zazn_tab> zaznamy = (List<Str_workfl_zazn_tab>)extraZam;
                for (int i = 0; i < zaznamy.Count; i++)
                {
                    Str_workfl_zazn_tab zaznam = zaznamy[i];
                    zaznam.id_poz = IdPoz;
                    workfl_zazn.Insert(zaznam);
                }
                SessionInfo.RemoveVariable(ExtraZamString);
            }
        }

        public override int pocFazi()
        {
            return 0;
        }

        /// <summary>
        /// Decides, for each employment relationship read, which codes and value columns are
        /// allowed in the period. Position data can be overridden by a position change dated in the
        /// month, and each code row is tested with VyhovujeVyrazu. Codes blocked by the cache keep
        /// their code but lose their columns, and budget codes get budget columns. all_pristupne
        /// gets each allowed code once and is also placed in the first row.
        /// </summary>
        public DataTable GetPovolPolozky(DateTime obdobi, ref List<StrPolozka> all_pristupne)
        {
            all_pristupne = new List<StrPolozka>();
            DataTable retVal = new DataTable();
            retVal.Columns.Add("os_cislo", typeof(decimal));
            retVal.Columns.Add("cislo_pom", typeof(short));
            retVal.Columns.Add("kody", typeof(object));
            retVal.Columns.Add("kody_ceho", typeof(object));
            retVal.Columns.Add("all_pristupne", typeof(object));
            retVal.DefaultView.Sort = "os_cislo,cislo_pom";
            OdmenyslCache cache = OdmenyslCache.GetCache(false);
            List<string> sloupcePostupu = new List<string>();
            sloupcePostupu.Add("prac_str");
            sloupcePostupu.Add("tarif");
            sloupcePostupu.Add("trida");
            sloupcePostupu.Add("prac_kateg");
            // The change window runs from the second day of the month to its last day.
            DateTime pocatek = obdobi.PrvniDen().AddDays(1);
            DateTime posl = pocatek.PosledniDen();
            prtl_porizovak _prtl_porizovak = new prtl_porizovak(Prizn());
            DataTable kody = _prtl_porizovak.Kody(IdPoz, false);
            // Codes flagged as budget codes; employment pairs are collected for the budget lookup
            // only when at least one such code exists.
            List<int> budget_kody = kody.AsEnumerable().Where(aa => aa.Field<bool>("budget")).Select(aa => aa.Field<int>("kod")).ToList();
            List<OSC_POMER> lst_pomery = new List<OSC_POMER>();
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("pocatek", DbType.Date, pocatek));
            parametry.Add(new VelmeZo("posl", DbType.Date, posl));
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, B.cislo_pom,B.druh_pom, B.druh_pom_j, B.zak_uvazek, B.hod_uvazek, B.prac_str, B.trida, B.tarif, B.prac_kateg, B.vykaz, " +
                                                                 "(select count(*) from prac_postup PP where PP.os_cislo=B.os_cislo and PP.cislo_pom=B.cislo_pom and PP.platnost_od between @pocatek and @posl) " +
                                                                 " from pracovnici A, prac_pom B " +
                                                                 " where A.os_cislo=B.os_cislo ", ref parametry))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, -1);
                    if (budget_kody.Count > 0)
                    {
                        lst_pomery.Add(new OSC_POMER() { Os_cislo = os_cislo, Cislo_pom = cislo_pom });
                    }
                    string druh_pom = GetNullOrData.GetString(reader, 2, "").Trim();
                    string druh_pom_j = GetNullOrData.GetString(reader, 3, "").Trim();
                    decimal zak_uvazek = GetNullOrData.GetDecimal(reader, 4, 0);
                    decimal hod_uvazek = GetNullOrData.GetDecimal(reader, 5, 0);
                    string prac_str = GetNullOrData.GetString(reader, 6, "").Trim();
                    short? trida = GetNullOrData.GetInt16(reader, 7);
                    decimal tarif = GetNullOrData.GetDecimal(reader, 8, 0);
                    int prac_kateg = GetNullOrData.GetInt32(reader, 9, 0);
                    string vykaz = GetNullOrData.GetString(reader, 10, "").SafeTrim();
                    // Only when a position change falls in the window are prac_str, tarif, trida
                    // and prac_kateg replaced by values from Prac_postup.
                    if (GetNullOrData.GetInt32(reader, 11, 0) > 0)
                    {
                        DataTable postup = Prac_postup.Get(os_cislo, cislo_pom, obdobi, false);
                        for (int x = 0; x < sloupcePostupu.Count; x++)
                        {
                            object hodnota;
                            if (Prac_postup.GetValue(postup, sloupcePostupu[x], out hodnota) && hodnota != null && hodnota != DBNull.Value)
                            {
                                if (sloupcePostupu[x] == "prac_str")
                                {
                                    prac_str = Convert.ToString(hodnota).SafeTrim();
                                }
                                else if (sloupcePostupu[x] == "tarif")
                                {
                                    tarif = Convert.ToDecimal(hodnota);
                                }
                                else if (sloupcePostupu[x] == "trida")
                                {
                                    trida = Convert.ToInt16(hodnota);
                                }
                                else if (sloupcePostupu[x] == "prac_kateg")
                                {
                                    prac_kateg = Convert.ToInt32(hodnota);
                                }
                            }
                        }
                    }
                    string kody_ceho = "";
                    List<short> povoleneKody = new List<short>();
                    for (int z = 0; z < kody.Rows.Count; z++)
                    {
                        short kod = Convert.ToInt16(kody.Rows[z]["kod"]);
                        string vyraz = Convert.ToString(kody.Rows[z]["vyraz"]);
                        if (_prtl_porizovak.VyhovujeVyrazu(kod, vyraz, druh_pom_j, prac_str, prac_kateg, vykaz))
                        {
                            povoleneKody.Add(kod);
                            StrPolozka pol = new StrPolozka()
                            {
                                Kod = kod,
                                Dny = (bool)kody.Rows[z]["dny"],
                                Hodiny = (bool)kody.Rows[z]["hodiny"],
                                Sazba = (bool)kody.Rows[z]["sazba"],
                                Castka = (bool)kody.Rows[z]["castka"],
                                CelyNazev = kody.Rows[z]["cely_nazev"].ToString(),
                                Budget = (bool)kody.Rows[z]["budget"]
                            };
                            if (!all_pristupne.Exists(aa => aa.Kod == pol.Kod))
                            {
                                all_pristupne.Add(pol);
                            }
                            string sloupce = string.Empty;
                            bool zablokovano = false;
                            if (cache.Kody.Exists(aa => aa.Kod == pol.Kod))
                            {
                                PorizPolozkaInformovatUserInfo info = new PorizPolozkaInformovatUserInfo();
                                if (cache.GetUserInfo(os_cislo, obdobi, kod, IdPoz, ref info) && info.ZablokovanoProEditaci)
                                {
                                    zablokovano = true;
                                }
                            }
                            if (!zablokovano)
                            {
                                if (pol.Dny)
                                {
                                    sloupce = sloupce + "," + pol.Kod.ToString() + "_dny";
                                }
                                if (pol.Hodiny)
                                {
                                    sloupce = sloupce + "," + pol.Kod.ToString() + "_hodiny";
                                }
                                if (pol.Sazba)
                                {
                                    sloupce = sloupce + "," + pol.Kod.ToString() + "_sazba";
                                }
                                if (pol.Castka)
                                {
                                    sloupce = sloupce + "," + pol.Kod.ToString() + "_castka";
                                }
                            }
                            kody_ceho += sloupce;
                        }
                    }
                    DataRow row = retVal.Rows.Add();
                    row["os_cislo"] = os_cislo;
                    row["cislo_pom"] = cislo_pom;
                    // Example: code 12 with days and amount, and code 15 with amount but blocked,
                    // give kody ",12,15," and kody_ceho ",12_dny,12_castka,". With no allowed
                    // column, kody_ceho stays DBNull.
                    row["kody"] = "," + string.Join(",", povoleneKody) + ",";
                    if (kody_ceho.Length > 0)
                    {
                        kody_ceho += ",";
                        row["kody_ceho"] = kody_ceho;
                    }
                }
                if (retVal.Rows.Count > 0)
                {
                    retVal.Rows[0]["all_pristupne"] = all_pristupne;
                }
            }
            // Here the budget columns carry the code prefix, as in 12_budget.
            if (lst_pomery.Count > 0 && budget_kody.Count > 0)
            {
                _doplnBudgetInfo(ref retVal, lst_pomery, budget_kody, obdobi, true);
            }
            return retVal;
        }

        /// <summary>
        /// Adds budget columns per employee and budget code, creating each column on first use.
        /// budget_count holds the number of offered budgets. With none, the code's amount column is
        /// removed from kody_ceho. Otherwise the first budget becomes the default and budgety_all
        /// lists them all as "id-name" joined by "|", so budgets 3 and 8 give "3-name|8-name".
        /// </summary>
        private void _doplnBudgetInfo(ref DataTable table, List<OSC_POMER> lst_pomery, List<int> budget_kody, DateTime obdobi, bool kod_do_nazvu_sloupce)
        {
            List<Tuple<int, string>> nazvyBudgetu = new List<Tuple<int, string>>();
            foreach (Pozadavekbudget.BudgetyProKod item in Pozadavekbudget.getIdBudgetuProZamestnance(lst_pomery, budget_kody, obdobi))
            {
                DataRow[] rows = table.Select(string.Format("os_cislo={0} and cislo_pom={1}", item.os_cislo, item.cis_pom));
                if (rows.Length != 0)
                {
                    string prefix = kod_do_nazvu_sloupce ? item.kod.ToString() + "_" : "";
                    if (!table.Columns.Contains(prefix + "budget_count"))
                    {
                        table.Columns.Add(prefix + "budget_count", typeof(int));
                    }
                    if (!table.Columns.Contains(prefix + "budget"))
                    {
                        table.Columns.Add(prefix + "budget", typeof(string));
                    }
                    if (!table.Columns.Contains(prefix + "budgety_all"))
                    {
                        table.Columns.Add(prefix + "budgety_all", typeof(string));
                    }
                    rows[0][prefix + "budget_count"] = 0;
                    if (item.budgety != null)
                    {
                        rows[0][prefix + "budget_count"] = item.budgety.Count;
                    }
                    if (item.budgety == null || item.budgety.Count == 0)
                    {
                        // Splitting ",12_dny,12_castka," keeps the empty ends, so removing
                        // 12_castka and joining gives ",12_dny," with the outer commas intact.
                        List<string> kody_ceho = rows[0]["kody_ceho"].SafeString("").Split(',').ToList();
                        kody_ceho.Remove(item.kod.ToString() + "_castka");
                        rows[0]["kody_ceho"] = string.Join(",", kody_ceho.ToArray());
                    }
                    else
                    {
                        if (rows[0][prefix + "budget"] == DBNull.Value)
                        {
                            rows[0][prefix + "budget"] = item.budgety[0].ToString() + "-" + budget_name_cache(nazvyBudgetu, item.budgety[0]);
                        }
                        string budgety_all = rows[0][prefix + "budgety_all"].SafeString("");
                        for (int i = 0; i < item.budgety.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(budgety_all))
                            {
                                budgety_all += "|";
                            }
                            budgety_all = budgety_all + item.budgety[i].ToString() + "-" + budget_name_cache(nazvyBudgetu, item.budgety[i]);
                        }
                        rows[0][prefix + "budgety_all"] = budgety_all;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Registers the executable actions zapsat and zrusit_rezervace ahead of the base class
        /// actions.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce str_akce = new Str_workfl_akce();
                str_akce.Typ = Workfl_akce_typy.exe;
                List<Str_workfl_akce> retVal = new List<Str_workfl_akce>();

                str_akce.Akce = "zapsat";
                retVal.Add(str_akce);

                str_akce.Akce = "zrusit_rezervace";
                retVal.Add(str_akce);

                retVal.AddRange(base.PropertiesAkce);
                return retVal;
            }
        }

        /// <summary>
        /// Adds two configurable form properties to the base list: whether employees may be
        /// inserted on Form1, and whether the note shows in the overview.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);

            DataRow row = table.Rows.Add();
            row["polozka"] = "Form1";
            row["vlastnost"] = "Vložení zaměstnance";
            row["hodnoty"] = "true/false";

            row = table.Rows.Add();
            row["polozka"] = "Poznámka v přehledu";
            row["vlastnost"] = "Visible";
            row["hodnoty"] = "true/false";

            return table;
        }

        /// <summary>
        /// When PravaNaCitlivePozadavky is on, viewing needs a fixed right id instead of the base
        /// one.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky)
                {
                    return 331;
                }
                return base.IdPravaProhlizeni;
            }
        }
        #region WorkflowPodminka
        /// <summary>
        /// Workflow condition: true when any stored item of the request has an amount above the
        /// given value. Items with a null amount do not satisfy the SQL comparison.
        /// </summary>
        [WFProperty]
        public bool CastkaVetsiNez(decimal castka)
        {
            return _vyhodnotCastku(castka, ">");
        }
        [WFProperty]
        public bool CastkaMensiNez(decimal castka)
        {
            return _vyhodnotCastku(castka, "<");
        }
        /// <summary>
        /// The operator comes only from the two callers, &gt; or &lt;, and the matching item count
        /// is compared with 0.
        /// </summary>
        private bool _vyhodnotCastku(decimal castka, string oper)
        {
            string q = "select count(*) from prtl_porizovak where id_poz=@pozId and castka" + oper + "@castka ";
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("castka", DbType.Decimal, castka));
            par.Add(new VelmeZo("pozId", DbType.Int32, IdPoz));
            return SqlPrikaz.ExecuteScalar<Int32>(q, 0, ref par) > 0;
        }
        #endregion
        /// <summary>
        /// Date of the request's earliest process row, ordered by date and time. The default
        /// DateTime is returned when there is none.
        /// </summary>
        private static DateTime _datum1ZmenyStavu(int id_poz)
        {
            string q = "select datum, cas from workfl_proc where id_poz=@id_poz order by datum, cas";
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
            return SqlPrikaz.ExecuteScalar<DateTime>(q, new DateTime(), ref par);


        }
        #region Extra prvky v sloupcovych odměnách

        /// <summary>
        /// Extra columns for the current customer, built anew on each get so values read into them
        /// do not carry over between callers. One customer gets goal evaluation columns from
        /// hz_h2wf in variant p1rtl, and prac_pom columns in other variants. Other customers get
        /// prac_pom columns or a category name joined from p_kateg, and any remaining customer gets
        /// none.
        /// </summary>
        public List<OdmenySlExtraPolozka> ExtraPolozky
        {
            get
            {
                List<OdmenySlExtraPolozka> retVal = new List<OdmenySlExtraPolozka>();
                if (Zakaznik.IsCurrent("PHOENIX GROUP"))
                {
                    if (Prizn() == "p1rtl")
                    {
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Id cíle", TableAlias = "HZ", TableName = "hz_h2wf", CollName = "cil", Typ = typeof(int),ColumnAllias="id_vazby", Sirka = 80, Visible = false });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Hodnocení - cíl", TableAlias = "HZ", TableName = "hz_h2wf", CollName = "text", Typ = typeof(string), Sirka = 120 });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Hodnocení cíle", TableAlias = "HZ", TableName = "hz_h2wf", CollName = "hodnoceni", Typ = typeof(int), Sirka = 80 });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Hodnocení - max. odměna", TableAlias = "HZ", TableName = "hz_h2wf", CollName = "mcastka", Typ = typeof(decimal), Sirka = 80 });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Hodnocení - vypočtená částka", TableAlias = "HZ", TableName = "hz_h2wf", CollName = "vcastka", Typ = typeof(decimal), Sirka = 80 });
                    }
                    else
                    {
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Osobní příplatek", TableAlias = "B", TableName = "prac_pom", CollName = "os_hodn", Typ = typeof(decimal), Sirka = 80 });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Typ prémií", TableAlias = "B", TableName = "prac_pom", CollName = "typ_premii", Typ = typeof(int), Sirka = 80 });
                        retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Částka prémií", TableAlias = "B", TableName = "prac_pom", CollName = "prem_cast", Typ = typeof(decimal), Sirka = 80 });
                    }
                    
                }
                else if (Zakaznik.IsCurrent("JALNETO_GROUP"))
                {
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Osobní příplatek", TableAlias = "B", TableName = "prac_pom",  CollName = "os_hodn", Typ = typeof(decimal), Sirka = 80 });
                }
                else if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                {
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Pracovní kategorie", TableAlias = "p_kateg", TableName = "p_kateg", DbVazba = "B.prac_kateg=p_kateg.cis_kat", CollName = "naz_kat", Typ = typeof(string), Sirka = 80 });
                }
                else if (Zakaznik.IsCurrent("LANVIVEL"))
                {
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Tarif", TableAlias = "B", TableName = "prac_pom", CollName = "tarif", Typ = typeof(decimal), Sirka = 80 });
                }
                else if (Zakaznik.IsCurrent("GALNODEX"))
                {
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Tarif", TableAlias = "B", TableName = "prac_pom", CollName = "tarif", Typ = typeof(decimal), Sirka = 80 });
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Osobní příplatek", TableAlias = "B", TableName = "prac_pom", CollName = "os_hodn", Typ = typeof(decimal), Sirka = 80 });
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Typ prémií", TableAlias = "B", TableName = "prac_pom", CollName = "typ_premii", Typ = typeof(int), Sirka = 80 });
                    retVal.Add(new OdmenySlExtraPolozka() { Nazev = "Částka prémií", TableAlias = "B", TableName = "prac_pom", CollName = "prem_cast", Typ = typeof(decimal), Sirka = 80 });
                }
                return retVal;

            }
        }
        #endregion

        #region Generovani instance pozadavku
        /// <summary>
        /// Creates a variant by type name from assembly "Zdroje": typ "odmenysl3" gives
        /// AlriDor.Pozadavky.Pozadavekodmenysl3, built through its constructor that takes the
        /// request id.
        /// </summary>
        public static IPozadavekodmenysl GenerujInstanciPozadavkuPodleTypu(string typ, int id_poz)
        {
            System.Reflection.Assembly gAssembly = System.Reflection.Assembly.Load("Zdroje");
            string fullPathKlass = "AlriDor.Pozadavky.Pozadavek" + typ;
            return (IPozadavekodmenysl)Activator.CreateInstance(gAssembly.GetType(fullPathKlass), new object[] { id_poz });
        }
        #endregion
        /// <summary>
        /// The editing lock is kept per request in the session under "ZakazEditace_" plus IdPoz;
        /// ZakazEditaceGet treats a missing value as unlocked.
        /// </summary>
        public void ZakazEditaceSet(bool val)
        {
            SessionInfo.SetVariable("ZakazEditace_" + IdPoz.ToString(), val);
        }

        public bool ZakazEditaceGet()
        {
            object val = SessionInfo.GetVariable("ZakazEditace_" + IdPoz.ToString());
            return val == null ? false : Convert.ToBoolean(val);
        }

        /// <summary>
        /// True for index 5 or lower while the ODMENY_SLOUPCOVE module is active, and for any index
        /// when the current customer is one of the two checked by name.
        /// </summary>
        public static bool SloupcoveOdmenyExtraTypy(int index)
        {
            if ((index <= 5 && Globals.RAActive("ODMENY_SLOUPCOVE")) || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the number from the type string through ParseIndex and applies the index check;
        /// when there is no number, the result is false.
        /// </summary>
        public static bool SloupcoveOdmenyExtraTypy(string typ)
        {
            string index = ParseIndex(typ);
            if (!string.IsNullOrEmpty(index))
            {
                return SloupcoveOdmenyExtraTypy(Convert.ToInt16(index));
            }
            return false;
        }   
    
    
        /// <summary>
        /// Balances of budgets with a pay code, for the request's period, or for the current user's
        /// company period when id_poz is 0. Start is zust_zacatek plus prijmy, while spent and
        /// reserved are absolute values. For example, 10000 plus 2000 with expenses of -3000 and
        /// reservations of -1500 give 12000 - 3000 - 1500 = 7500. VPozadavku adds the session
        /// amounts on each budget.
        /// </summary>
        public static ResultBudgety GetZustatkyBudgetu(int id_poz,bool procerpani)
        {
            ResultBudgety retVal = new ResultBudgety();
            retVal.Data = new List<ZustatekBudgetu>();

            DateTime obdobi;
            if (id_poz > 0)
            {
                obdobi = RetrieveObdobi(id_poz).Value;
            }
            else
            {
                obdobi = ViceIco.ObdobiPodnikuPodleZamestnance(Globals.OsCisloAktUserNeboZastupovany, 1);
            }

            var pouzite_v_pozadavku = sumy_v_pozadavku_podle_budgetu(id_poz);

            DataTable dt = Pozadavekbudget.NactiBudgety(obdobi, obdobi.PosledniDen(), true,procerpani);
            foreach (DataRow item in dt.Rows)
            {
                if (item["kod_mzdpol"] != DBNull.Value)
                {
                    ZustatekBudgetu budget = new ZustatekBudgetu();
                    budget.Kod = item["kod_mzdpol"].ToString();
                    budget.Nazev = item["nazev_budgetu"].ToString();
                    budget.Id = Convert.ToInt32(item["id_budgetu"]);
                    budget.ZustZacatek = item["zust_zacatek"].SafeDecimal(0) + item["prijmy"].SafeDecimal(0); //Když se bude s kreditem rezervovat tak se to vyresi na za jedno
                    budget.Cerpano = Math.Abs(item["vydaje"].SafeDecimal(0));
                    budget.Rezervovano = Math.Abs(item["rezervVyd"].SafeDecimal(0));
                    budget.VPozadavku = pouzite_v_pozadavku.Where(aa=>aa.Item1==budget.Id).Sum(aa=>aa.Item2);
                    budget.Zustatek = budget.ZustZacatek - budget.Cerpano - budget.Rezervovano;
                    
                    retVal.Data.Add(budget);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Načtení položek v požadavku ke každému budgetu
        /// Item1 -> id_budgetu, Item2-> suma za požadavky
        /// </summary>
        private static List<Tuple<int, decimal>> sumy_v_pozadavku_podle_budgetu(int id_pozadavku)
        {
            // Items need both a budget and an amount to count. Tuples cannot change, so a running
            // total is replaced by a new tuple: 1000 and 500 on budget 7 give (7, 1500). Expects
            // the session list under the request's key.
            var retVal = new List<Tuple<int, decimal>>();
            var odmenaRadkove = (List<Str_porizovak>)SessionInfo.GetVariable(SessionConstanta + id_pozadavku.ToString());
            foreach (Str_porizovak radek in odmenaRadkove)
            {
                foreach (Str_porizovak_polozky item in radek.Items.Where(aa=>aa.IdBudgetu.HasValue && aa.Castka.HasValue))
                {
                    int index = retVal.FindIndex(aa => aa.Item1 == item.IdBudgetu);
                    if (index > -1)
                    {
                        Tuple<int,decimal> update = new Tuple<int, decimal>(retVal[index].Item1, retVal[index].Item2 + item.Castka.Value);
                        retVal[index] = update;
                    }
                    else
                    {
                        retVal.Add(new Tuple<int, decimal>(item.IdBudgetu.Value, item.Castka.Value));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// data jsou uložena v sessione pokud je server restartován, nebo se odhlásí uživatelé a pokud na to nepamatují tak hodnota kterou měli rezervovánu lze rezervovat znova a pokud je to ta poslední pak je dobrá
        /// </summary>
        public static void UpravaZtracenychRezervaci()
        {
            // First, reservation moves written since the current period whose guid no stored item
            // uses are deleted if their session is no longer in Globals.SessionList. Then, for
            // live unarchived processes, reservations whose amount differs from the stored item
            // are set to the stored amount, again only for ended sessions. Errors are logged and
            // not rethrown.
            List<Tuple<string, string>> retVal = new List<Tuple<string, string>>();
            try
            {
                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZo("datum", DbType.Date, Globals.AktObdobi));
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select guid, id_session from budgety_pohyby " +
                                                                                   " where guid not in (select guid from prtl_porizovak where guid is not null and guid<>'') " +
                                                                                   " and guid is not null and guid<>'' " +
                                                                                   " and id_session is not null " +
                                                                                   " and agenda=1 " +
                                                                                   " and rezervace=1 " +
                                                                                   " and datum_zapisu>=@datum ", ref par))
                {
                    while (reader.Read())
                    {
                        string guid = GetNullOrData.GetString(reader, 0).Trim();
                        Tuple<string, string> item = Tuple.Create(GetNullOrData.GetString(reader, 1).Trim(), guid);
                        retVal.Add(item);
                    }
                }

                foreach (var item in retVal)
                {
                    par = new ParametryPrikazu();
                    par.Add(new VelmeZo("guid", DbType.String, item.Item2));
                    par.Add(new VelmeZo("id_session", DbType.String, item.Item1));
                    if (!Globals.SessionList.ContainsKey(item.Item1))
                        SqlPrikaz.ExecuteNonQuery("delete from budgety_pohyby where guid=@guid and id_session=@id_session", true, par);
                }

                string query_2 = @"select P.guid, P.id_session, ZZ.castka 
                                                    from budgety_pohyby P, prtl_porizovak ZZ, workfl_proc R 
                                                    where ZZ.guid=P.guid 
                                                    and R.id_poz=P.id_pozadavku 
                                                    and ZZ.id_poz=P.id_pozadavku 
                                                    and P.guid is not null and P.guid <> '' and P.id_session is not null 
                                                    and P.castka<>(select Z.castka from prtl_porizovak Z where Z.guid=P.guid) 
                                                    and P.castka<>0 
                                                    and P.agenda=1 
                                                    and rezervace=1 
                                                    and P.datum_zapisu>=@datum 
                                                    and (R.archiv IS NULL or R.archiv = '')
                                                    and R.sys_stav<>'s'";
                par = new ParametryPrikazu();
                par.Add(new VelmeZo("datum", DbType.String, Globals.AktObdobi));
                using (IDataReader reader = SqlPrikaz.ExecuteReader(query_2, ref par))
                {
                    while (reader.Read())
                    {
                        string guid = GetNullOrData.GetString(reader, 0).Trim();
                        string id_session = GetNullOrData.GetString(reader, 1).Trim();
                        decimal castka = GetNullOrData.GetDecimal(reader, 2, 0);
                        if (!Globals.SessionList.ContainsKey(id_session))
                        {
                            par = new ParametryPrikazu();
                            par.Add(new VelmeZo("castka", DbType.Decimal, castka));
                            par.Add(new VelmeZo("guid", DbType.String, guid));
                            par.Add(new VelmeZo("id_session", DbType.String, id_session));
                            SqlPrikaz.ExecuteNonQuery("update budgety_pohyby set castka=@castka where guid=@guid and id_session=@id_session", true, par);
                        }
                    }
                }
            }
            catch (Exception excd)
            {
                ExceptionUtility.LogProcess(excd, DateTime.Now);
            }
        }
        /// <summary>
        /// Runs the cleanup for each configured connection string whose name does not contain
        /// "hidden_". Globals.Db is switched to that database and the cached current period is
        /// removed, so the previous database's value is not reused. An error on one database is
        /// logged and the loop moves on.
        /// </summary>
        public static void UpravaZtracenychRezervaciPrepare()
        {
            foreach (ConnectionStringSettings item in ConfigurationManager.ConnectionStrings)
            {
                if (!item.Name.Contains("hidden_"))
                {
                    try
                    {
                        Globals.Db = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(item.Name, item.ConnectionString, item.ProviderName);
                        Globals.RemoveStaticVar(GlobalsKeySessions.AktObdobi.Key);
                        UpravaZtracenychRezervaci();
                    }
                    catch (Exception excd)
                    {
                        ExceptionUtility.LogProcess(excd, DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Employment relationships assigned to an evaluator in hz_h2wf for the given date; a
        /// missing relationship number reads as -1.
        /// </summary>
        private List<OSC_POMER> _getPomeryProHodnoceni(decimal adcHodnotitel, DateTime aObdobi)
        {
            List<OSC_POMER> retVal = new List<OSC_POMER>();
            string prikaz = "select os_cislo, cislo_pom from hz_h2wf where os_cislo_resitele=@resitel and datum=@obdobi";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("resitel", DbType.Decimal, adcHodnotitel));
            parametry.Add(new VelmeZo("obdobi", DbType.Date, aObdobi));
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, parametry))
            {
                while (reader.Read())
                {
                    retVal.Add(new OSC_POMER()
                    {
                        Os_cislo = GetNullOrData.GetDecimal(reader, 0, 0),
                        Cislo_pom = GetNullOrData.GetInt16(reader, 1, -1)
                    });
                }
            }
            return retVal;
        }
    }
}
