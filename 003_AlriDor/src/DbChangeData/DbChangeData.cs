/*
 * Reads change records from the dbarch table, builds their WHERE clause from a SearchCriteria
 * tree, and can rewrite or drop rows according to DataProcessSetting. GetData fetches the rows
 * through _GetRawData, which calls _GetSqlClause; that method calls itself for each
 * OrSearchCriteria child. GetData then passes the rows to _ModifyData when a setting is given. For
 * timer_data rows, _GetIdBudZmeny reads an id_budzmeny value from the Podminka text, and
 * Funkce.TimerData.Get resolves it to a target table and column. _ReplaceTimerData changes the row
 * in place, while GetChangeDataFromTimerData builds a new record. Static helpers record the
 * processing state of each application in dbarch_process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;



namespace AlriDor.DbChangeData
{
    /// <summary>
    /// Třída pro práci s daty zaznamenanými v dbarch.
    /// </summary>
    public class DbChangeData
    {
        #region Run time reference
        /// <summary>
        /// Every SQL fragment ends with this newline, so the generated query spans several lines;
        /// it does not change what the query means.
        /// </summary>
        private readonly string _nl = Environment.NewLine;
        private string _DbArchProcessAppName = String.Empty;

        #endregion Run time reference
        #region Constructors
        /// <summary>
        /// Autoimatický konstruktor třídy.
        /// </summary>
        public DbChangeData() { }
        /// <summary>
        /// Konstruktor, kostruktor nastaví název aplikace, která pracuje s daty dbarch.
        /// </summary>
        /// <param name="aDbArchProcessAppName"></param>
        public DbChangeData(string aDbArchProcessAppName)
        {
            // The parameterless constructor leaves this name as String.Empty.
            _DbArchProcessAppName = aDbArchProcessAppName;
        }
        #endregion Constructors
        #region Private methods
        /// <summary>
        /// Vrátí surová data.
        /// </summary>
        /// <param name="aSearchCriteria"></param>
        /// <returns></returns>
        private List<ChangeData> _GetRawData(SearchCriteria aSearchCriteria)
        {
            // The LEFT OUTER JOIN keeps dbarch rows that have no dbarch_process entry. It does not
            // filter on aplikace, so a dbarch row comes back once for each dbarch_process row that
            // matches its id.
            string sql = "SELECT a.id, a.druh_zmeny, a.tabulka, a.sloupec, a.old_hodnota, a.new_hodnota, a.podminka, a.datum_zmeny, a.cas_zmeny, a.os_cislo, a.cislo_pom, ap.zpracovano" + _nl +
                         " FROM dbarch a" + _nl +
                         " LEFT OUTER JOIN dbarch_process ap ON ap.id_dbarch = a.id" + _nl +
                         " WHERE a.zapis = 0" + _nl;
            // _GetSqlClause wraps its result in parentheses, so OR conditions inside the criteria
            // stay grouped under this AND.
            sql += " AND " + _GetSqlClause(aSearchCriteria);
            List<ChangeData> data = new List<ChangeData>();
            // The using block disposes the reader after the loop, even when reading a row throws.
            using (var r = SqlPrikaz.ExecuteReader(sql))
            {
                while (r.Read())
                {
                    ChangeData d = new ChangeData();
                    // Calling .Value expects id to be non-null in every row.
                    d.IdDbArch = GetNullOrData.GetInt32(r, "id").Value;
                    // Convert.ToChar(string) accepts only a one-character string and throws
                    // FormatException otherwise. The character is then cast to KindOfChange
                    // through its character code.
                    d.DruhZmeny = (KindOfChange)Convert.ToChar(GetNullOrData.GetString(r, "druh_zmeny", true));
                    d.Tabulka = GetNullOrData.GetString(r, "tabulka", true);
                    d.Sloupec = GetNullOrData.GetString(r, "sloupec", true);
                    d.OldHodnota = GetNullOrData.GetString(r, "old_hodnota", true);
                    d.NewHodnota = GetNullOrData.GetString(r, "new_hodnota", true);
                    d.Podminka = GetNullOrData.GetString(r, "podminka", true);
                    // Only the date part of datum_zmeny is used; the time of day comes from the
                    // separate cas_zmeny column.
                    DateTime datumZmeny = GetNullOrData.GetDateTime(r, "datum_zmeny").Value;
                    string casZmeny = GetNullOrData.GetString(r, "cas_zmeny", "00:00:00");
                    // For example, datum_zmeny 2017-03-10 with cas_zmeny "14:05:00" gives
                    // "2017-03-10 14:05:00", and DateTime.Parse reads it with the current culture.
                    // When the time is missing, the default is "00:00:00", which gives midnight.
                    d.DatumZmeny = DateTime.Parse(datumZmeny.Date.ToString("yyyy-MM-dd") + " " + casZmeny);
                    d.OsCislo = GetNullOrData.GetDecimal(r, "os_cislo");
                    d.CisloPom = GetNullOrData.GetInt16(r, "cislo_pom");
                    // Comes from the joined dbarch_process row when one exists.
                    d.DbArchProcess = GetNullOrData.GetString(r, "zpracovano", true);
                    data.Add(d);
                }
            }
            return data;
        }
        /// <summary>
        /// Vrátí začátek textu pro klauzuli where.
        /// </summary>
        /// <param name="aSearchCriteria">Vyhledávací kritéria</param>
        /// <param name="aParentKindOfChange">Název tabulky z nadřazené SearchCriteria, 
        /// potřebujeme to kvůli tomu, že kritéria typu OrSearchCriteria mají and uveden jen u nadřazeného objektu.</param>
        /// <returns></returns>
        private string _GetSqlClause(SearchCriteria aSearchCriteria, string[] aParentKindOfChange = null)
        {
            // Builds one predicate from all the criteria that are set. Each condition is added as
            // " AND ...", the first AND is stripped, and the whole result is wrapped in
            // parentheses.
            SearchCriteria sc = aSearchCriteria;
            // The i and d flags come from this criteria's own DruhZmeny, or from the parent's
            // DruhZmeny when this criteria has none. For example, {"U","I"} gives i=true and
            // d=false. With no own list and a parent list of {"D"}, d is true.
            bool i = sc.DruhZmeny != null ? sc.DruhZmeny.Contains("I") : aParentKindOfChange != null ? aParentKindOfChange.Contains("I") : false;
            bool d = sc.DruhZmeny != null ? sc.DruhZmeny.Contains("D") : aParentKindOfChange != null ? aParentKindOfChange.Contains("D") : false;

            string sqlWhere = String.Empty;
            if (sc.Id.HasValue)
            {
                sqlWhere += " AND a.id = " + sc.Id.ToString() + _nl;
            }
            if (sc.ZmenyOd.HasValue)
            {
                // Both bounds are inclusive and compare only the datum_zmeny column.
                sqlWhere += " AND a.datum_zmeny >= " + SqlPrikaz.DateTimeToString(sc.ZmenyOd) + _nl;
            }
            if (sc.ZmenyDo.HasValue)
            {
                sqlWhere += " AND a.datum_zmeny <= " + SqlPrikaz.DateTimeToString(sc.ZmenyDo) + _nl;
            }
            if (sc.DruhZmeny != null)
            {
                // SqlPrikaz.WhereInClausule puts the list into the {0} placeholder of the IN
                // expression.
                sqlWhere += " AND " + SqlPrikaz.WhereInClausule("a.druh_zmeny IN({0})", sc.DruhZmeny.ToList()) + _nl;
            }
            if (sc.OsCislo.HasValue)
            {
                sqlWhere += " AND a.os_cislo = " + sc.OsCislo.ToString() + _nl;
            }
            if (sc.CisloPom.HasValue)
            {
                sqlWhere += " AND a.cislo_pom = " + sc.CisloPom.ToString() + _nl;
            }
            // A null array and an empty array both mean that no table filter is applied.
            if (sc.Tabulka != null && sc.Tabulka.Length > 0)
            {
                sqlWhere += " AND " + SqlPrikaz.WhereInClausule("a.tabulka IN({0})", sc.Tabulka.ToList()) + _nl;
            }
            if (sc.Sloupec != null && sc.Sloupec.Length > 0)
            {
                sqlWhere += " AND (";
                // When insert or delete kinds are selected, rows stored without a column also
                // pass. For example, Sloupec {"plat"} with DruhZmeny {"I","U"} gives "(a.sloupec
                // IS NULL OR a.sloupec = '' OR a.sloupec IN(...))".
                if (i || d) sqlWhere += "a.sloupec IS NULL OR a.sloupec = '' OR ";
                sqlWhere += SqlPrikaz.WhereInClausule("a.sloupec IN({0})", sc.Sloupec.ToList());
                sqlWhere += ")" + _nl;
            }
            if (sc.VlastniPodminka != null)
            {
                // VlastniPodminka is inserted as raw SQL, so it must be a valid expression that
                // uses the alias a.
                sqlWhere += " AND " + sc.VlastniPodminka + _nl;
            }
            // Speciálne podmínky pro tabulky a sloupce, naplní se podle parenta.
            if (sc.TabulkaSeSloupci != null)
            {
                // Each entry becomes "(a.tabulka = X AND (sloupec empty OR sloupec IN(...))) OR".
                // The entries are then joined into one OR group, so each table is matched only
                // with its own columns. Sloupce must be set for every entry, because ToList is
                // called on it.
                string filterTabulka = string.Empty;
                foreach (TableAndColumns t in sc.TabulkaSeSloupci)
                {
                    filterTabulka += "(a.tabulka = " + SqlPrikaz.ValueToString(t.Tabulka);
                    filterTabulka += " AND (a.sloupec IS NULL OR a.sloupec = '' OR " + SqlPrikaz.WhereInClausule("a.sloupec IN({0})", t.Sloupce.ToList()) + ")";
                    filterTabulka += ") OR";
                }
                if (!string.IsNullOrEmpty(filterTabulka))
                {
                    // Removes the three characters " OR" left after the last entry.
                    filterTabulka = filterTabulka.Substring(0, filterTabulka.Length - 3);
                    sqlWhere += " AND (" + filterTabulka + ")" + _nl;
                }
            }
            // Each child returns its own parenthesized group, and the children are joined with OR.
            // The parent's IN filter on druh_zmeny still applies to all of them through the outer
            // AND.
            if (sc.OrSearchCriteria != null)
            {
                string orWhere = string.Empty;
                foreach (SearchCriteria sc1 in sc.OrSearchCriteria)
                {
                    if (!string.IsNullOrEmpty(orWhere)) orWhere += " OR ";
                    // The parent's DruhZmeny is passed down only to set the i and d flags for the
                    // child's column rule; it does not add a SQL condition to the child.
                    orWhere += _GetSqlClause(sc1, sc.DruhZmeny);
                }
                if (!string.IsNullOrEmpty(orWhere))
                {
                    sqlWhere += " AND (" + orWhere + ")" + _nl;
                }
            }
            if (!String.IsNullOrEmpty(sqlWhere))
            {
                // Removes the five characters " AND " from the first fragment. For example, " AND
                // a.id = 5" becomes "(a.id = 5)" after the wrapping below.
                if (sqlWhere.IndexOf(" AND ") == 0) sqlWhere = sqlWhere.Substring(5);
                sqlWhere = "(" + sqlWhere + ")" + _nl;
            }
            return sqlWhere;
        }
        /// <summary>
        /// Vstupní data - kriteria.
        /// </summary>
        /// <returns></returns>
        private string _GetSqlClause(List<SearchCriteria> aSearchCriteriaList)
        {
            // Each group is already in parentheses, so joining groups with AND keeps their inner
            // OR conditions separate. No AND is added while the result is still empty.
            string sqlWhere = String.Empty;
            foreach (var sc in aSearchCriteriaList)
            {
                if (!String.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " AND ";
                }
                sqlWhere += _GetSqlClause(sc);
            }
            return sqlWhere;
        }
        /// <summary>
        /// Modifikuje data podle DataProcessSetting.
        /// upravuje pouze timer_data, pokud je DataProcessSetting.ReplaceTimerData = true.
        /// </summary>
        /// <param name="aData">Zdrojová data</param>
        /// <param name="aDataProcessSetting">Parametry pro úpravu dat</param>
        /// <returns></returns>
        private List<ChangeData> _ModifyData(List<ChangeData> aData, DataProcessSetting aDataProcessSetting)
        {
            // Returns a new list; rows that are kept are the same objects as in aData.
            var dataOut = new List<ChangeData>();
            var dataProcessSetting = aDataProcessSetting;
            // A null setting means both flags are false, so every row passes through unchanged.
            if (dataProcessSetting == null) dataProcessSetting = new DataProcessSetting();
            foreach (ChangeData d in aData)
            {
                // A timer_data row is replaced by the object that _ReplaceTimerData returns, which
                // is the same instance after its fields are changed.
                if (dataProcessSetting.ReplaceTimerData && d.Tabulka == "timer_data")
                {
                    ChangeData d1 = _ReplaceTimerData(d);
                    dataOut.Add(d1);
                }
                else
                {
                    // With SetDismissDateToValidFrom set, prac_pom rows are dropped when they are
                    // inserts or when they change datum_ukonc.
                    if (dataProcessSetting.SetDismissDateToValidFrom && d.Tabulka == "prac_pom" && (d.DruhZmeny == KindOfChange.Insert || d.Sloupec == "datum_ukonc"))
                    {
                        continue;
                    }
                    else
                    {
                        dataOut.Add(d);
                    }
                }
            }
            return dataOut;
        }
        /// <summary>
        /// Úprava údajů timer_data
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ChangeData _ReplaceTimerData(ChangeData aData)
        {
            // Rows that are not timer_data, delete rows, rows with no id_budzmeny, and rows whose
            // lookup fails all come back unchanged.
            if (aData.Tabulka == "timer_data")
            {
                if (aData.DruhZmeny == KindOfChange.Delete)
                {
                    return aData;
                }
                int? idBudZmeny = _GetIdBudZmeny(aData.Podminka);
                if (idBudZmeny.HasValue)
                {
                    TimerData_Data td;
                    // On a successful lookup, the same object becomes an Update of the resolved
                    // table and column. IdDbArch, OldHodnota, OsCislo, CisloPom and Podminka keep
                    // their timer_data values.
                    if (Funkce.TimerData.Get(idBudZmeny.Value, out td))
                    {
                        aData.DruhZmeny = KindOfChange.Update;
                        aData.Tabulka = td.Tabulka;
                        aData.Sloupec = td.Sloupec;
                        aData.PlatnostOd = td.PlatnostOd;
                        aData.PlatnostDo = td.PlatnostDo;
                        aData.NewHodnota = td.Hodnota;
                    }
                }
            }
            return aData;
        }
        /// <summary>
        /// Úprava údajů v zaznamechtře prac_pom týkajících se datu ukončení.
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ChangeData _ModifyContract(ChangeData aData)
        {
            if (aData.Tabulka == "prac_pom" && aData.DruhZmeny != KindOfChange.Insert)
            {
                if (aData.Sloupec == "datum_ukonc")
                {
                }
            }
            return aData;
        }
        /// <summary>
        /// Zpracuje se String Podminka a z pole id_budzmeny vrátí id_budzmeny,
        /// pokud id_budzmeny chybi, tak se vrací null.
        /// </summary>
        /// <param name="aString"></param>
        /// <returns></returns>
        private int? _GetIdBudZmeny(string aString)
        {
            // Podminka must not be null. The text is split on single spaces, and the first token
            // that contains id_budzmeny is used.
            int? bz = null;
            string[] s = aString.Split(' ');
            string bzString = s.Where(x => x.Contains("id_budzmeny")).FirstOrDefault();
            if (!String.IsNullOrWhiteSpace(bzString))
            {
                bzString = bzString.Replace("id_budzmeny=", "");
                // For example, "id_budzmeny=42 AND x=1" yields the token "id_budzmeny=42", which
                // gives 42. Any other text left around the number makes Convert.ToInt32 throw.
                bz = Convert.ToInt32(bzString);
            }
            return bz;
        }

        #endregion Private methods
        #region Public methods
        public void Test()
        {
            SearchCriteria sc = new SearchCriteria();
            DataProcessSetting dps = new DataProcessSetting();
            sc.ZmenyOd = new DateTime(2017, 3, 10);
            this.GetData(sc, dps);
        }
        /// <summary>
        /// Vrátí protokol o změnách v dbarch podle vstupních kritérií SearchCriteria.
        /// </summary>
        /// <param name="aSearchCriteria">Kritérium pro vyhledání dat</param>
        /// <param name="aProcessSetting">Parametry pro zpracování dat</param>
        /// <returns></returns>
        public List<ChangeData> GetData(SearchCriteria aSearchCriteria, DataProcessSetting aProcessSetting = null)
        {
            List<ChangeData> data = new List<ChangeData>();
            data = _GetRawData(aSearchCriteria);
            // Without a setting, the raw rows are returned with no timer_data replacement and no
            // filtering.
            if (aProcessSetting != null)
            {
                data = _ModifyData(data, aProcessSetting);
            }
            return data;
        }
        /// <summary>
        /// Z dat timer_data vrátí odpovídající změnu v jiné tabulce.
        /// </summary>
        /// <param name="aData">ChangeData z DbArch pro tabulku timer_data</param>
        /// <param name="aSearchCriteria">Vyhledávací kriteria pro údaje z timer_data</param>
        /// <returns></returns>
        public ChangeData GetChangeDataFromTimerData(ChangeData aData, TableAndColumns aSearchCriteria)
        {
            // Unlike _ReplaceTimerData, this leaves aData untouched and builds a new record. It
            // returns null for rows that are not timer_data, for deletes, when no id is found,
            // when the lookup fails, and when the result does not match the criteria.
            ChangeData data = null;
            if (aData.Tabulka == "timer_data")
            {
                if (aData.DruhZmeny == KindOfChange.Delete)
                {
                    return null;
                }
                int? id_budzmena = _GetIdBudZmeny(aData.Podminka);
                if (id_budzmena.HasValue)
                {
                    TimerData_Data td;
                    if (Funkce.TimerData.Get(id_budzmena.Value, out td))
                    {
                        if (aSearchCriteria != null)
                        {
                            if (td.Tabulka != aSearchCriteria.Tabulka) return null;
                            // When criteria are given, the resolved table must equal Tabulka and
                            // the resolved column must be in Sloupce; Sloupce must not be null.
                            if (!aSearchCriteria.Sloupce.Contains(td.Sloupec)) return null;
                        }
                        data = new ChangeData();
                        data.IdDbArch = aData.IdDbArch;
                        data.DruhZmeny = KindOfChange.Update;
                        data.Tabulka = td.Tabulka;
                        data.Sloupec = td.Sloupec;
                        data.OsCislo = aData.OsCislo;
                        data.CisloPom = aData.CisloPom;
                        data.PlatnostOd = td.PlatnostOd;
                        data.PlatnostDo = td.PlatnostDo;
                        data.NewHodnota = td.Hodnota;
                        // DatumZmeny is copied, so when the resolved PlatnostOd is
                        // DateTime.MinValue, the PlatnostOd getter falls back to the time of the
                        // change.
                        data.DatumZmeny = aData.DatumZmeny;

                        // Vrátí OldHodnota pro pracovní poměry.
                        if (data.Tabulka == "prac_pom")
                        {
                            // OldHodnota stays null unless both OsCislo and CisloPom are present.
                            if (data.OsCislo.HasValue && data.CisloPom.HasValue)
                            {
                                object[] obj = new Object[1];
                                // Reads the column's value as it stood the day before the new
                                // validity begins. For example, PlatnostOd 2017-03-10 is queried
                                // as of 2017-03-09. The out parameter replaces the array created
                                // above.
                                Prac_pom.GetPolozky(data.OsCislo.Value, data.CisloPom.Value, new string[] { data.Sloupec }, data.PlatnostOd.AddDays(-1), out obj);
                                // The value is used only when exactly one item comes back and it
                                // is neither null nor DBNull; it is then trimmed.
                                if (obj.Length == 1)
                                {
                                    if (obj[0] != null)
                                    {
                                        if ((obj[0]) != DBNull.Value)
                                        {
                                            data.OldHodnota = Convert.ToString(obj[0])?.Trim();
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Z dat timer_data vrátí odpovídající změnu v jiné tabulce.
        /// </summary>
        /// <param name="aData">ChangeData z DbArch pro tabulku timer_data</param>
        /// <returns></returns>
        public ChangeData GetChangeDataFromTimerData(ChangeData aData)
        {
            // With no criteria, every resolved table and column is accepted.
            return GetChangeDataFromTimerData(aData, null);
        }
        /// <summary>
        /// Uloží id dbarch do dbarch_process, pokud neexistuje v databáze, jinak provede update.
        /// </summary>
        /// <param name="aId"></param>
        /// <param name="aZpracovano"></param>
        /// <param name="aAplikace">Jméno aplikace</param>
        public static void SaveIdToDbArchProcess(int aId, string aZpracovano, string aAplikace)
        {
            // The row is identified by the pair of id_dbarch and aplikace. The same id can have a
            // separate processing state for each application.
            short sc = (short)SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM dbarch_process WHERE id_dbarch = " + aId.ToString() + " AND aplikace = " + SqlPrikaz.ValueToString(aAplikace));
            string sql = "";
            if (sc == 0)
            {
                sql = "INSERT INTO dbarch_process(id_dbarch, zpracovano, aplikace) VALUES(" + aId.ToString() + ", " + SqlPrikaz.ValueToString(aZpracovano) + ", " + SqlPrikaz.ValueToString(aAplikace) + ")";
            }
            else
            {
                // Updates zpracovano on every row that matches the pair.
                sql = "UPDATE dbarch_process SET zpracovano = " + SqlPrikaz.ValueToString(aZpracovano) + " WHERE id_dbarch = " + aId.ToString() + " AND aplikace = " + SqlPrikaz.ValueToString(aAplikace);
            }
            SqlPrikaz.ExecuteNonQuery(sql, true);
        }
        /// <summary>
        /// Z vyrazu ve tvaru 'id_pracmist=2' extrahuje cislo id_wp, pokud existuje.
        /// </summary>
        /// <param name="aCondition">Vypoctene pole podminka</param>
        /// <returns></returns>
        public static int? GetIdWpFromCondition(string aCondition)
        {
            // Unlike _GetIdBudZmeny, this checks every token, so the last id_pracmist= token wins.
            // For example, "id_pracmist=2" gives 2, and text with no such token gives null.
            int? id = null;
            string[] ss = aCondition.Split(' ');
            foreach (string s in ss)
            {
                if (s.Contains("id_pracmist="))
                {
                    string pracmistString = s.Replace("id_pracmist=", "");
                    id = Convert.ToInt32(pracmistString);
                }
            }
            return id;
        }

        #endregion Public methods
    }
    #region Class ChangeData
    /// <summary>
    /// Zaznam dbarch.
    /// </summary>
    [Serializable]
    public class ChangeData
    {
        #region Private members
        /// <summary>
        /// DateTime.MinValue means that no validity start has been set.
        /// </summary>
        private DateTime _PlatnostOd = DateTime.MinValue;
        private DateTime _DatumZmeny = DateTime.MinValue;
        private string _DbArchProcessAppName = String.Empty;
        private string _DbArchProcess = string.Empty;
        #endregion Private members
        #region Constructors
        public ChangeData() { }
        #endregion Constructors
        #region Properties
        public int IdDbArch { get; set; }
        public KindOfChange DruhZmeny { get; set; }
        public decimal? OsCislo { get; set; }
        public Int16? CisloPom { get; set; }
        public string Tabulka { get; set; }
        public string Sloupec { get; set; }
        public string OldHodnota { get; set; }
        public string NewHodnota { get; set; }
        public string Podminka { get; set; }
        public DateTime DatumZmeny { get; set; }
        /// <summary>
        /// Pokud je pole prázdné, vrací se DatumZmeny
        /// </summary>
        public DateTime PlatnostOd
        {
            get
            {
                // Assigning DateTime.MinValue switches the property back to returning DatumZmeny.
                if (_PlatnostOd == DateTime.MinValue)
                {
                    return DatumZmeny;
                }
                else
                {
                    return _PlatnostOd;
                }
            }
            set { _PlatnostOd = value; }
        }
        public DateTime? PlatnostDo { get; set; }
        /// <summary>
        /// Holds the zpracovano value read from dbarch_process.
        /// </summary>
        public string DbArchProcess { get; set; }
        #endregion Properties
        #region Methods
        #endregion Methods
    }
    #endregion Class ChangeData
    #region Class SearchCriteria
    /// <summary>
    /// Kritéria pro výběr záznamů v dbarch.
    /// </summary>
    public class SearchCriteria
    {
        #region Members
        #endregion Members
        #region Constructors
        public SearchCriteria() { }
        #endregion Constructors
        #region Properties
        /// <summary>
        /// Every property is null by default. Each property that is set adds one condition, ANDed
        /// with the others, in _GetSqlClause.
        /// </summary>
        public int? Id { get; set; }
        public DateTime? ZmenyOd { get; set; }
        public DateTime? ZmenyDo { get; set; }
        public string VlastniPodminka { get; set; }
        public string[] DruhZmeny { get; set; }
        public decimal? OsCislo { get; set; }
        public Int16? CisloPom { get; set; }
        public string[] Tabulka { get; set; }
        public string[] Sloupec { get; set; }
        /// <summary>
        /// Each entry limits one table to its own columns. All entries together form a single OR
        /// group.
        /// </summary>
        public List<TableAndColumns> TabulkaSeSloupci { get; set; }
        public int[] VylouceneZaznamy { get; set; }
        /// <summary>
        /// Children are ORed together. Each child uses this object's DruhZmeny, unless it has its
        /// own, to decide whether rows with no column are also allowed.
        /// </summary>
        public List<SearchCriteria> OrSearchCriteria { get; set; }
        #endregion Properties
    }
    #endregion Class SearchCriteria
    #region Class TableAndColumns
    /// <summary>
    /// Pro tvorbu SearchCriteria, kde je potřeba omezit různé tabulky nebo různé sloupce.
    /// </summary>
    public class TableAndColumns
    {
        /// <summary>
        /// Used in SearchCriteria.TabulkaSeSloupci, and as the filter in
        /// GetChangeDataFromTimerData.
        /// </summary>
        public string Tabulka;
        public string[] Sloupce;
        public TableAndColumns(string aTabulka, string[] aSloupce)
        {
            Tabulka = aTabulka;
            Sloupce = aSloupce;
        }
    }
    #endregion Class TableAndColumns
}
