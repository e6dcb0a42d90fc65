/*
 * Reads cost centres from the stred table and returns either single values or TDataTables for
 * data-bound select controls. Static helpers look up one value by the str code. Instance select
 * methods filter stred by validity dates (a NULL plati_od or plati_do means open-ended), type,
 * company and, in some methods, row rights from Globals.RadkovePrava. They collect codes and names
 * into parallel ArrayLists, and _vlozZaznamy then turns these into rows. The instance field _delka
 * keeps the longest code seen. It is used to right-align codes in cely_nazev, and since it only
 * grows, it carries over between calls on the same instance.
 */
using System;
using System.Data;
using AlriDor.Data;
using System.Collections;
using System.ComponentModel;
using AlriDor;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky
{

    [DataObject]
    public class CisStredisko
    {
        /// <summary>
        /// Length of the longest trimmed code read so far by any select method of this instance. It
        /// sets the width codes are padded to in cely_nazev.
        /// </summary>
        private int _delka;
        private bool _RadPrava;
        /// <summary>
        /// When true, VsechnaStrediska skips centres the current user has no row rights to. It
        /// starts as false.
        /// </summary>
        public bool RadkovePrava //=false
        {
            get
            {
                return _RadPrava;
            }
            set
            {
                _RadPrava = value;
            }
        }
        public string str { get; set; }
        public string nazev { get; set; }
        public string cely_nazev { get; set; }
        public static string Nazev(string cislo)
        {
            // A null or blank code returns an empty string without touching the database.
            if (cislo == null || cislo.Trim().Length == 0) return string.Empty;

            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("cislo", cislo.Trim()),
            };

            string strNazev = SqlPrikaz.ExecuteScalar<string>("SELECT nazev FROM stred WHERE str = @cislo", ref parametry);
            // A code with no stred row, or with a NULL name, gives an empty string.
            if (strNazev == null) return string.Empty;
            return strNazev.Trim();
        }

        /// <summary>
        /// For example, "100" whose name is "Sklad" gives "100 - Sklad". An unknown code comes back
        /// unchanged, and null comes back as null because Nazev returns an empty string for it.
        /// </summary>
        public static string CelyNazev(string cislo)
        {
            var str = cislo;
            var nazev =  Nazev(cislo);
            if (nazev.Length > 0) str = str + " - " + nazev;
            return str;
        }

        /// <summary>
        /// Reverse lookup: finds the code whose name equals the trimmed input. A blank input or no
        /// match gives an empty string.
        /// </summary>
        public static string GetStrZNazvu(string nazev)
        {
            if (nazev == null || nazev.Trim().Length == 0) return string.Empty;
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("nazev", nazev.Trim()),
            };
            string str = SqlPrikaz.ExecuteScalar<string>("SELECT str FROM stred WHERE nazev = @nazev", ref parametry);
            if (str == null) return string.Empty;
            return str.Trim();
        }

        /// <summary>
        /// vráti seznam všech středisek platných v zaslaném období
        /// </summary>
        /// <param name="datumOd"></param>
        /// <param name="datumDo"></param>
        /// <param name="ab_prazdny">true=na první pozici bude prázdný záznam</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaStrediska(DateTime datumOd, DateTime datumDo, bool ab_prazdny, int? id_podniku = null)
        {
            // Delegates to the three-argument overload, which has no blank-row flag.
            TDataTable tabulka = VsechnaStrediska(datumOd, datumDo, id_podniku);
            if (ab_prazdny == true)
            {
                // The blank row is inserted at index 0 after loading, so it comes before all data
                // rows.
                DataRow azaznam = tabulka.NewRow();
                tabulka.Rows.InsertAt(azaznam, 0);
            }
            return tabulka;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaStrediska(DateTime datumOd, DateTime datumDo, int? id_podniku = null)
        {
            // Column names and their types are built as two parallel lists. Order matters, because
            // the nth name pairs with the nth type.
            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("typ");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            coll.Add("cis_divize");
            type.Add(typeof(int));
            coll.Add("skup_str");
            type.Add(typeof(int));
            coll.Add("podnik");
            type.Add(typeof(int));

            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            ArrayList saveskupstr = new ArrayList();
            ArrayList savecisdivize = new ArrayList();
            ArrayList podniky = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);
            // A centre is included when its validity interval overlaps the range datumOd to
            // datumDo. For example, plati_od 2020-01-01 with the range 2019-06-01 to 2019-12-31
            // fails plati_od<=datumDo, so that centre is excluded. Dates are written into the SQL
            // as literals, and id_podniku is appended only when it has a value.
            string s = "SELECT str, nazev, typ,cis_divize, skup_str, id_podniku FROM stred "
                        + " WHERE (plati_od<=" + SqlPrikaz.DateTimeToString(datumDo) + " OR plati_od IS NULL) "
                        + " AND (plati_do>=" + SqlPrikaz.DateTimeToString(datumOd) + " OR plati_do IS NULL)"
                        + (id_podniku == null ? "" : " AND id_podniku=" + id_podniku.ToString()) + " ORDER BY str";

            using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s))
            {
                while (data.Read())
                {
                    string strCislo = data.GetString(0).Trim();
                    string strNazev = GetNullOrData.GetString(data, 1, string.Empty).Trim();
                    // The rights check receives the trimmed code here. The Pristupna methods check
                    // the untrimmed code instead.
                    if (RadkovePrava)
                    {
                        if (!Globals.RadkovePrava.Stredisko(strCislo))
                            continue;
                    }
                    // Tracks the widest code so that _vlozZaznamy can right-align every code to
                    // the same width.
                    int delka = strCislo.Length;
                    if (delka > _delka)
                        _delka = delka;
                    savenazev.Add(strNazev.Trim());
                    savecislo.Add(strCislo.Trim());
                    // Columns 3 to 5 are read as possibly-null integers into separate lists kept
                    // in step with the codes.
                    savecisdivize.Add(GetNullOrData.GetDbInt32(data, 3));
                    saveskupstr.Add(GetNullOrData.GetDbInt32(data, 4));
                    podniky.Add(GetNullOrData.GetDbInt32(data, 5));
                }
                data.Close();
            }
            // Rows are built only after the whole result is read, because the final _delka is not
            // known until then.
            _vlozZaznamy(savecislo, savenazev, saveskupstr, savecisdivize, podniky, ref tabulka);
            return tabulka;
        }

        /// <summary>
        /// A call with just two dates binds here rather than to the overload with an optional
        /// id_podniku, because C# prefers the candidate that needs no default arguments.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaStrediska(DateTime datumOd, DateTime datumDo)
        {
            return VsechnaStrediska(datumOd, datumDo, null);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaStrediskaAll(DateTime datum, bool ab_prazdny, int? id_podniku = null)
        {
            // Uses a fixed range from 1900 to 2100 in place of datum, so the company filter is the
            // only restriction left.
            TDataTable tabulka = VsechnaStrediska(new DateTime(1900, 1, 1), new DateTime(2100, 1, 1), id_podniku);
            if (ab_prazdny == true)
            {
                DataRow azaznam = tabulka.NewRow();
                tabulka.Rows.InsertAt(azaznam, 0);
            }
            return tabulka;
        }

        public static int Get_skup_stred(string stred)
        {
            // The code is quoted into the SQL through SqlPrikaz.ValueToString.
            return SqlPrikaz.ExecuteScalarInt32("select skup_str from stred where str=" + SqlPrikaz.ValueToString(stred), 0);
        }

        /// <summary>
        /// All five lists must be the same length. The loop runs over nazvy.Count and indexes the
        /// others in step.
        /// </summary>
        private void _vlozZaznamy(ArrayList cisla, ArrayList nazvy, ArrayList skup_str, ArrayList cis_divize, ArrayList podniky, ref TDataTable tabulka)
        {
            DataRow aZaznam;
            for (int i = 0; i < nazvy.Count; i++)
            {
                aZaznam = tabulka.Rows.Add();
                aZaznam["str"] = cisla[i];
                aZaznam["nazev"] = nazvy[i];
                // Left-pads the code with ten spaces, then keeps the last _delka characters. With
                // _delka 4, code "12" becomes "          12" (length 12), Substring(8) gives "
                // 12", and cely_nazev becomes "  12-name".
                string aCisloOkomentovane = "          " + cisla[i].ToString();
                int aDelka = aCisloOkomentovane.Length;
                aCisloOkomentovane = aCisloOkomentovane.Substring(aDelka - _delka);
                aZaznam["cely_nazev"] = aCisloOkomentovane + "-" + nazvy[i].ToString();
                aZaznam["cis_divize"] = cis_divize[i];
                aZaznam["skup_str"] = skup_str[i];
                aZaznam["podnik"] = podniky[i];
            }
        }

        /// <summary>
        /// Short form for the three-column tables. It fills str, nazev and the aligned cely_nazev
        /// only.
        /// </summary>
        private void _vlozZaznamy(ArrayList cisla, ArrayList nazvy, ref TDataTable tabulka)
        {
            for (int i = 0; i < nazvy.Count; i++)
            {
                var aZaznam = tabulka.Rows.Add();
                aZaznam["str"] = cisla[i];
                aZaznam["nazev"] = nazvy[i];
                string aCisloOkomentovane = "          " + cisla[i].ToString();
                int aDelka = aCisloOkomentovane.Length;
                aCisloOkomentovane = aCisloOkomentovane.Substring(aDelka - _delka);
                aZaznam["cely_nazev"] = aCisloOkomentovane + "-" + nazvy[i].ToString();
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable PristupnaPracStrediska(DateTime datum)
        {
            // The one-argument form always asks for a leading blank row.
            return PristupnaPracStrediska(datum, true);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public TDataTable PristupnaPracStrediska(System.DateTime datum, bool ab_prazdny)
        {
            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);

            // Selects production centres (typ 'P' or NULL) valid on the single given date, ordered
            // by code.
            string s = "select str, nazev from stred  where (typ='P' or typ is null) and (plati_od<=" + SqlPrikaz.DateTimeToString(datum) + " or plati_od is null)  and (plati_do>=" + SqlPrikaz.DateTimeToString(datum) + " or plati_do is null) order by str";
            using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s))
            {
                while (data.Read())
                {
                    string aCislo = data.GetString(0);
                    string aNazev = data.GetString(1).Trim();
                    // Centres the current user has no row rights to are skipped before they affect
                    // _delka.
                    if (!Globals.RadkovePrava.Stredisko(aCislo))
                        continue;
                    aCislo = aCislo.Trim();
                    int aDelka = aCislo.Length;
                    if (aDelka > this._delka)
                        _delka = aDelka;
                    savenazev.Add(aNazev.Trim());
                    savecislo.Add(aCislo.Trim());
                }
                data.Close();
            }
            if (ab_prazdny == true)
            {
                // The blank row is added before _vlozZaznamy runs, so it ends up first without
                // using InsertAt.
                tabulka.Rows.Add();
            }
            _vlozZaznamy(savecislo, savenazev, ref tabulka);
            return tabulka;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public TDataTable PristupnaKmenStrediska(System.DateTime datum, bool ab_prazdny)
        {
            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);

            // Same as PristupnaPracStrediska, except the type filter is 'K' or NULL.
            string s = "select str, nazev from stred  where (typ='K' or typ is null) and (plati_od<=" + SqlPrikaz.DateTimeToString(datum) + " or plati_od is null)  and (plati_do>=" + SqlPrikaz.DateTimeToString(datum) + " or plati_do is null) order by str";
            using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s))
            {
                while (data.Read())
                {
                    string aCislo = data.GetString(0);
                    string aNazev = data.GetString(1).Trim();
                    if (!Globals.RadkovePrava.Stredisko(aCislo))
                        continue;
                    aCislo = aCislo.Trim();
                    int aDelka = aCislo.Length;
                    if (aDelka > this._delka)
                        _delka = aDelka;
                    savenazev.Add(aNazev.Trim());
                    savecislo.Add(aCislo.Trim());
                }
                data.Close();
            }
            if (ab_prazdny == true)
            {
                tabulka.Rows.Add();
            }
            _vlozZaznamy(savecislo, savenazev, ref tabulka);
            return tabulka;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaPracStrediska(DateTime datum, bool ab_prazdny)
        {
            return VsechnaPracStrediska(datum, ab_prazdny, null);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaPracStrediska(DateTime datum, bool ab_prazdny, int? id_podniku)
        {

            // An unset date (DateTime.MinValue) is replaced by today's date.
            datum = datum == default(DateTime) ? DateTime.Now.Date : datum;

            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);

            string s = "select str, nazev from stred  where (typ='P' or typ is null) and (plati_od<=@datum or plati_od is null)  and (plati_do>=@datum or plati_do is null)";
            // For the DALRANIA customer, centres of division 1 are left out. Rows with a NULL
            // cis_divize are kept.
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                s += " and (stred.cis_divize<>1 or stred.cis_divize is null)";
            }
            if (id_podniku.HasValue)
            {
                s += " and id_podniku=@id_podniku";
            }
            s += " order by str";
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("datum", System.Data.DbType.Date, datum));
            // Both parameters are always added, including id_podniku when it is null and the SQL
            // does not reference it.
            p.Add(new VelmeZo("id_podniku", System.Data.DbType.Int32, id_podniku));

            // Unlike PristupnaPracStrediska, this method applies no row-rights filter.
            using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s, p))
            {
                while (data.Read())
                {
                    string aCislo = data.GetString(0);
                    string aNazev = data.GetString(1).Trim();
                    aCislo = aCislo.Trim();
                    int aDelka = aCislo.Length;
                    if (aDelka > this._delka)
                        _delka = aDelka;
                    savenazev.Add(aNazev.Trim());
                    savecislo.Add(aCislo.Trim());
                }
                data.Close();
            }
            if (ab_prazdny == true)
            {
                tabulka.Rows.Add();
            }
            _vlozZaznamy(savecislo, savenazev, ref tabulka);
            return tabulka;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaPracStrediskaProOsCislo(DateTime datum, decimal? os_cislo, bool ab_prazdny)
        {

            datum = datum == default(DateTime) ? DateTime.Now.Date : datum;

            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);

            // With no personal number, no query runs. The table then holds only the blank row if
            // one was requested, or no rows at all.
            if (os_cislo.HasValue)
            {
                // Restricts to the company returned by Pracovnik.IdPodniku for the given personal
                // number, and to production centres valid on datum.
                string s = "select str, nazev from stred  where (typ='P' or typ is null) and (plati_od<=" + SqlPrikaz.DateTimeToString(datum) + " or plati_od is null)  and (plati_do>=" + SqlPrikaz.DateTimeToString(datum) + " or plati_do is null) " +
                    " and id_podniku=" + Pracovnik.IdPodniku(os_cislo.Value).ToString() + " order by str";
                using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s))
                {
                    while (data.Read())
                    {
                        string aCislo = data.GetString(0);
                        string aNazev = data.GetString(1).Trim();
                        aCislo = aCislo.Trim();
                        int aDelka = aCislo.Length;
                        if (aDelka > this._delka)
                            _delka = aDelka;
                        savenazev.Add(aNazev.Trim());
                        savecislo.Add(aCislo.Trim());
                    }
                    data.Close();
                }
            }
            if (ab_prazdny == true)
            {
                tabulka.Rows.Add();
            }
            _vlozZaznamy(savecislo, savenazev, ref tabulka);
            return tabulka;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable StrediskaProSluzebniCesty(DateTime datum, decimal? os_cislo, bool ab_prazdny)
        {
            ArrayList coll = new ArrayList();
            ArrayList type = new ArrayList();
            coll.Add("str");
            type.Add(typeof(string));
            coll.Add("nazev");
            type.Add(typeof(string));
            coll.Add("cely_nazev");
            type.Add(typeof(string));
            ArrayList savenazev = new ArrayList();
            ArrayList savecislo = new ArrayList();
            TDataTable tabulka = new TDataTable(coll, type);

            if (os_cislo.HasValue)
            {
                // For DALRANIA, only typ 'N' centres are listed. Other customers get typ 'P' or
                // NULL. Unlike VsechnaPracStrediska, a default datum is not replaced here.
                string s = "select str, nazev from stred  where " + (Zakaznik.IsCurrent("DALRANIA") ? "typ='N'" : "(typ='P' or typ is null)") + " and (plati_od<=" + SqlPrikaz.DateTimeToString(datum) + " or plati_od is null) " +
                    " and (plati_do>=" + SqlPrikaz.DateTimeToString(datum) + " or plati_do is null) " +
                    " and id_podniku=" + Pracovnik.IdPodniku(os_cislo.Value).ToString() + " order by str";
                using (System.Data.IDataReader data = SqlPrikaz.ExecuteReader(s))
                {
                    while (data.Read())
                    {
                        string aCislo = data.GetString(0);
                        string aNazev = data.GetString(1).Trim();
                        aCislo = aCislo.Trim();
                        int aDelka = aCislo.Length;
                        if (aDelka > this._delka)
                            _delka = aDelka;
                        savenazev.Add(aNazev.Trim());
                        savecislo.Add(aCislo.Trim());
                    }
                    data.Close();
                }
            }
            if (ab_prazdny == true)
            {
                tabulka.Rows.Add();
            }
            _vlozZaznamy(savecislo, savenazev, ref tabulka);
            return tabulka;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public TDataTable VsechnaPracStrediskaProPodnik(DateTime datum, bool ab_prazdny)
        {
            // Uses the current user's personal number from Globals, so the list is limited to that
            // user's company.
            return VsechnaPracStrediskaProOsCislo(datum, Globals.OsCisloAktUser, ab_prazdny);
        }

        public System.Data.DataTable PristupnaStredSeZamest(System.DateTime datumOd, System.DateTime datumDo)
        {
            System.Data.DataTable res;
            // Starts from all centres valid in the range, with no company filter and no blank row.
            res = VsechnaStrediska(datumOd, datumDo);
            // Clone copies only the schema, so hl starts empty but with the same columns as res.
            System.Data.DataTable hl = res.Clone();

            for (int i = 0; i < res.Rows.Count; i++)
            {
                System.Data.DataRow zal = res.Rows[i];
                string str = zal["str"].ToString();
                if (Globals.RadkovePrava.Stredisko(str))
                {
                    // Runs one count query per permitted centre. A centre is kept only when at
                    // least one prac_pom row has it as prac_str.
                    int? pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from prac_pom where prac_str=" + SqlPrikaz.ValueToString(str));
                    if (pocet > 0)
                        hl.Rows.Add(zal.ItemArray);
                }
            }
            return hl;
        }

        // staticky metody
        /// <summary>
        /// vrací true pokud existuje středisko
        /// </summary>
        /// <param name="stred"></param>
        /// <returns></returns>
        public static bool Exists(string stred)
        {
            // True when at least one stred row has this code.
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from stred where str=" +
                SqlPrikaz.ValueToString(stred), 0) > 0;
        }

        public static int? CisDivize(string stred)
        {
            return SqlPrikaz.ExecuteScalarInt32("select cis_divize from stred where str=" +
                SqlPrikaz.ValueToString(stred));
        }

        internal static void GetProjektZakazku(decimal os_cislo, short cislo_pom, DateTime datum, bool jenSeZapnutymGenerovanim,
                    out string projekt, out string zakazka)
        {
            // Both outputs stay null unless a matching row is read.
            projekt = null;
            zakazka = null;

            // The employee's centre is resolved for the employment cislo_pom on datum.PrvniDen().
            var stred = Prac_pom.Get_prac_str(os_cislo, cislo_pom, datum.PrvniDen());
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                 new VelmeZo("stred", System.Data.DbType.String, stred)
            };
            // The left joins keep the centre row even when it has no project or order, so either
            // output can be null on its own.
            var sql = @"select P.cislo, Z.cislo from stred S 
  left outer join cis_projekty P on P.id = S.id_projektu 
  left outer join cis_zakazky Z on Z.id = S.id_zakazky
where S.str=@stred ";
            // With the flag set, a centre without generovat_rezii = 1 returns no row, and both
            // outputs stay null.
            if (jenSeZapnutymGenerovanim)
                sql += " and generovat_rezii = 1";

            using (var q = SqlPrikaz.ExecuteReader(sql, parametry))
            {
                if (q.Read())
                {
                    projekt = GetNullOrData.GetString(q, 0).SafeTrim();
                    zakazka = GetNullOrData.GetString(q, 1).SafeTrim();
                }
            }
        }

        public static bool generovat_rezii(string str, out string projekt, out string projekt_nazev, out string zakazka, out string zakazka_nazev)
        {
            // The outputs default to empty strings, not null, when there is no row or no linked
            // project or order.
            projekt = "";
            zakazka = "";
            zakazka_nazev = ""; projekt_nazev = "";
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("str", System.Data.DbType.String, str));
            int? generovat, id_projektu, id_zakazky;
            generovat = null; id_projektu = null; id_zakazky = null;
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader("select generovat_rezii, id_projektu, id_zakazky from stred where str=@str", ref p))
            {
                if (dr.Read())
                {
                    generovat = GetNullOrData.GetInt32(dr, 0);
                    id_projektu = GetNullOrData.GetInt32(dr, 1);
                    id_zakazky = GetNullOrData.GetInt32(dr, 2);
                }
            }
            // Project and order numbers and names are filled only when the centre links to them.
            if (id_projektu.HasValue)
                CisProjekty.CisloNazev(id_projektu.Value, out projekt, out projekt_nazev);
            if (id_zakazky.HasValue)
                CisZakazky.CisloNazev(id_zakazky.Value, out zakazka, out zakazka_nazev);
            // True only when generovat_rezii is 1. A NULL value or a missing centre gives false.
            return generovat == 1;
        }

        /// <summary>
        /// Returns only the flag and discards the project and order details.
        /// </summary>
        public static bool generovat_rezii(string str)
        {
            string p, n, z, zn;
            return generovat_rezii(str, out p, out n, out z, out zn);
        }
    }
}
