/*
 * Validates rows bound for the vyrobak table and writes them. It can then rebuild summary records
 * in the odmeny table from that table. InitialSettings reads the current period and the vyrobak_*
 * extension parameters. The check methods fill in missing relation numbers, cost centres and
 * codes, and collect shared state: the batch number, the set of cost centres and, in one-row mode,
 * the employee and relation. PreInsertData, PostInsertData and DeleteData read that shared state.
 * They only see correct values once the checks have run for the same data. PreInsertData clears
 * rows from earlier imports, and VyrobakOdmeny rebuilds the odmeny summaries when vyrobak_sumace
 * is "k".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using BelvaRiaRow = AlriDor.PriveNor.InputData.DataRow;

namespace AlriDor.PriveNor.DataGroups
{
  /// <summary>
  /// Writer for the DataVyroby item group. It allows deletes, forbids updates, and lets one delete
  /// remove several rows.
  /// </summary>
  public class DataVyroby : DataWrite
  {
    /// <summary>
    /// Kept so that StartRowCheck can build DataParser instances for items that the input lacks.
    /// </summary>
    private readonly APIType _APIType;

    /// <summary>
    /// Distinct cost centres collected by RowCheck when vyrobak_davky is "s". Strediska reads it,
    /// and PreInsertData uses it to scope the delete.
    /// </summary>
    private List<string> _strediskaList = new List<string>();
    private string _strediska = string.Empty; //seznam středisek ve formatu pro SQL

    /// <summary>
    /// Batch number. RowCheck sets it in batch mode and DeleteSearchConditionCheck sets it during a
    /// delete. Otherwise it stays 0, and 0 is what the Davka property returns.
    /// </summary>
    private short _davka;
    private DateTime _obdobi;
    private string _pracStr;
    private string _druhKat;
    /// <summary>
    /// Lower-cased value of vyrobak_sumace, or null when the parameter is absent. Only the value
    /// "k" switches on the odmeny rebuild.
    /// </summary>
    private string _rp_SumaceOdmeny = string.Empty;
    /// <summary>
    /// Lower-cased value of vyrobak_davky. "s" means import per cost centre, "a" means import per
    /// batch, and any other value means neither.
    /// </summary>
    private string _rp_VyrobakDavky = string.Empty;

    private bool _isKontrolaKodu;
    private bool _isPoStrediscich;
    private bool _isDavky;
    private bool _isKonverzeStred;
    /// <summary>
    /// True when the RowMode option equals "OneRow". In that mode _osCislo and _cisloPom identify
    /// the single affected relation for the odmeny steps.
    /// </summary>
    private bool _isOneRowMode;
    /// <summary>
    /// Left at 0 outside one-row mode. VyrobakOdmeny reads 0 as every relation.
    /// </summary>
    private decimal _osCislo;
    private short _cisloPom;

    public DataVyroby(APIType aAPIType) : base(aAPIType)
    {
      _APIType = aAPIType;

      CanBeDelete = true;
      CanBeUpdate = false;
      DeleteOnlyOneRow = false;

      // RowMode is the only option accepted for inserts and deletes.
      AllowedOptionsForInsertData = new List<string>() { "RowMode" };
      AllowedOptionsForDeleteData = new List<string>() { "RowMode" };
    }

    public override List<string> InitialValues
    {
      get
      {
        return new List<string>() { "obdobi" };
      }
    }

    public override string ItemGroup
    {
      get
      {
        return "DataVyroby";
      }
    }

    public override List<string> KeyColumns
    {
      get
      {
        return new List<string>();
      }
    }

    public override List<string> NoUpdateColumns
    {
      get
      {
        return new List<string>();
      }
    }

    public override List<string> SerialColumns
    {
      get
      {
        return new List<string>();
      }
    }

    public override List<string> MandatoryItems
    {
      get
      {
        // Kod is required, and ItemCheck rejects it when its value is empty.
        return new List<string>() { "Kod" };
      }
    }

    /// <summary>
    /// Fills a missing Obdobi item with the current period.
    /// </summary>
    public override void AddingInitialValue(BelvaRiaRow aRow, ref Item aItem)
    {
      if (aItem.ItemName == "Obdobi")
      {
        aItem.DbValue = Globals.AktObdobi;
      }
    }

    /// <summary>
    /// Builds the quoted SQL list for an IN clause the first time it is read, then returns the
    /// cached text. For example, the list A, B'C becomes 'A','B''C'. An empty list yields an empty
    /// string.
    /// </summary>
    private string Strediska
    {
      get
      {
        if (string.IsNullOrEmpty(_strediska) && _strediskaList.Count > 0)
        {
          _strediska = "'" + string.Join("','", _strediskaList.Select(s => s.Replace("'", "''"))) + "'";
        }
        return _strediska;
      }
    }

    private short Davka
    {
      get
      {
        return _davka;
      }
    }

    protected override void InitialSettings()
    {
      // Drops the cached "AktObdobi" entry before the current period is copied into _obdobi.
      CacheInfo.RemoveItemFromCache("AktObdobi");
      _obdobi = Globals.AktObdobi;
      _rp_SumaceOdmeny = Parametr_cti.Get("vyrobak_sumace")?.ToLower();
      // The fallback to an empty string keeps the comparisons below from meeting a null.
      _rp_VyrobakDavky = Parametr_cti.Get("vyrobak_davky")?.ToLower() ?? string.Empty;
      _isPoStrediscich = _rp_VyrobakDavky == "s";
      _isDavky = _rp_VyrobakDavky == "a";
      // With vyrobak_k_str set to "a", ItemCheck passes every Stred value through
      // _KonverzeStrediska.
      _isKonverzeStred = Parametr_cti.Get("vyrobak_k_str").ToLower() == "a";
      _isKontrolaKodu = Parametr_cti.Get("vyrobak_kontkod").ToLower() == "a";

      if ((Operation == OperationType.Insert) || (Operation == OperationType.Delete))
      {
        // The RowMode option is read only for insert and delete. In every other operation
        // _isOneRowMode stays false.
        RowMode aOption = (RowMode)this.Options.GetOption("RowMode", false);
        _isOneRowMode = aOption?.GetValue<string>() == "OneRow";
      }
    }

    /// <summary>
    /// Prepares each row before item checks. It guarantees a CisloPom item and resolves it to a
    /// valid relation. It loads the work cost centre and category kind of that relation, and adds a
    /// Stred item when the row has none.
    /// </summary>
    protected override void StartRowCheck(BelvaRiaRow aRow)
    {
      var parser = new DataParser(_APIType, AreNotPseudoItems);

      var itemCisloPom = aRow.GetItem("CisloPom");
      if (itemCisloPom == null)
      {
        // A missing CisloPom item is created with -1, the marker for "not given", and placed first
        // in the row.
        itemCisloPom = parser.GetItemByDbColumn("DataVyroby", "cislo_pom", -1, aRow.RowNumber);
        aRow.Items.Insert(0, itemCisloPom);
      }
      else if (itemCisloPom.DbValue == null)
      {
        itemCisloPom.DbValue = -1;
      }

      short cisloPom = GetNullOrData.GetInt16(itemCisloPom.DbValue, -1);
      // OsCislo must be present with a value, because .Value is taken directly.
      decimal osCislo = GetNullOrData.GetDecimal(aRow.GetRequiredItem("OsCislo").DbValue).Value;

      if (cisloPom == -1)
      {
        // Looks up the employee's relation that is valid in the current period. For example,
        // CisloPom -1 for an employee with valid relation 2 becomes 2. If no relation is found,
        // the row is rejected.
        if (Prac_pom.Platny_Pomer(osCislo, _obdobi, out cisloPom, out _, out _))
        {
          itemCisloPom.DbValue = cisloPom;
        }
        else
        {
          throw new RowException(aRow.RowNumber, String.Format("Nelze nalézt platný poměr pro os. číslo {0}.", osCislo), ErrCode.DataException);
        }
      }

      // When the query finds no row, _pracStr and _druhKat keep whatever the previous row left in
      // them.
      using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT z.os_cislo, ppv.cislo_pom, z.jmeno, z.prijmeni, ppv.prac_str, k.druh_kat FROM pracovnici z, prac_pom ppv, p_kateg k WHERE z.os_cislo = ppv.os_cislo" +
                                                   string.Format(" AND ppv.os_cislo = {0}", osCislo) +
                                                   string.Format(" AND ppv.cislo_pom = {0}", cisloPom), null))
      {
        if (r.Read())
        {
          // _pracStr becomes the default Stred value here and again in ItemCheck.
          _pracStr = GetNullOrData.GetString(r, "prac_str");
          // ItemCheck uses a kind of "t" to switch code 531 to 532.
          _druhKat = GetNullOrData.GetString(r, "druh_kat");
        }
      }

      var itemStred = aRow.GetItem("Stred");
      if (itemStred == null)
      {
        var parserStred = new DataParser(_APIType, AreNotPseudoItems);
        // The added Stred item carries the work cost centre as its value.
        itemStred = parserStred.GetItemByItemName(ItemGroup, "Stred", _pracStr, aRow.RowNumber);
        aRow.Items.Add(itemStred);
      }
    }

    protected override void StartDataCheck(InputData aInputData)
    {
      // In one-row insert mode the input may hold only one row, so _osCislo and _cisloPom describe
      // exactly that row.
      if ((Operation == OperationType.Insert) && _isOneRowMode && (aInputData.Rows.Count > 1))
      {
        throw new DataException(ItemGroup, "Je nastaven režim pro vkládání jednoho záznamu, proto nemohou data obsahovat více záznamů.", ErrCode.DataException);
      }
    }

    protected override void RowCheck(BelvaRiaRow aRow)
    {
      if (_isOneRowMode)
      {
        // Stores the single row's relation for PostInsertData and the odmeny rebuild.
        _osCislo = aRow.GetItemValue<decimal>("OsCislo");
        _cisloPom = aRow.GetItemValue<short>("CisloPom");
      }

      if (_isDavky)
      {
        short davka = aRow.GetItemValue<short>("Davka");
        if (davka < 1)
        {
          throw new RowException(aRow.RowNumber, "Číslo dávky není vyplněno.", ErrCode.DataException);
        }

        // The first row fixes the batch, and every later row must match it. For example, rows with
        // batches 5, 5 and 6 fail on the third row.
        if ((aRow.RowNumber > 1) && (_davka != davka))
        {
          throw new RowException(aRow.RowNumber, "Ve vstupních datech mohou výt pouze záznamy pro jedno číslo dávky.", ErrCode.DataException);
        }
        _davka = davka;
      }

      if (_isPoStrediscich)
      {
        string stred = aRow.GetItemValue<string>("Stred");
        if (string.IsNullOrEmpty(stred))
        {
          throw new RowException(aRow.RowNumber, "Středisko není vyplněno.", ErrCode.DataException);
        }

        // Each cost centre is kept once, so the IN list built by Strediska has no repeats.
        if (!_strediskaList.Contains(stred))
        {
          _strediskaList.Add(stred);
        }
      }
    }

    protected override void ItemCheck(BelvaRiaRow aRow, Item aItem)
    {
      if (aItem.ItemName == "Obdobi")
      {
        var obdobi = GetNullOrData.GetDateTime(aItem.DbValue);
        if (obdobi.HasValue)
        {
          // A period must be the first day of a month. A date on the 15th, for instance, is
          // rejected.
          if (obdobi.Value.Day != 1)
          {
            throw new ItemException(aItem, "Musí být zadán první den období.", ErrCode.DataException);
          }
        }
      }

      if (aItem.ItemName == "OsCislo")
      {
        var osCislo = GetNullOrData.GetDecimal(aItem.DbValue);
        short? cisloPom = aRow.GetItemValue<short?>("CisloPom");

        // The relation is validated only when CisloPom already has a value.
        if (cisloPom.HasValue)
        {
          var pomer = new Pickslist.PracovniPomer();
          pomer.CheckValidity(aRow, osCislo, cisloPom);
        }
      }
      else if (aItem.ItemName == "CisloPom")
      {
        short cisloPom = GetNullOrData.GetInt16(aItem.DbValue, -1);
        decimal osCislo = aRow.GetItemValue<decimal>("OsCislo");

        // Resolves -1 to the relation valid in the period, in the same way as StartRowCheck.
        if (cisloPom == -1)
        {
          if (Prac_pom.Platny_Pomer(osCislo, _obdobi, out cisloPom, out _, out _))
          {
            aItem.DbValue = cisloPom;
          }
          else
          {
            throw new ItemException(aItem, String.Format("Nelze nalézt platný poměr pro os. číslo {0}.", osCislo), ErrCode.DataException);
          }
        }
      }

      if (aItem.ItemName == "Stred")
      {
        // The cost centre is validated first. Only an empty value is then replaced by the
        // relation's work cost centre.
        var itemStred = new PracStr();
        itemStred.CheckValidity(aItem);

        string stred = GetNullOrData.GetString(aItem.DbValue, true);
        if (string.IsNullOrEmpty(stred))
        {
          stred = _pracStr;
          aItem.DbValue = stred;
        }

        if (_isKonverzeStred)
        {
          aItem.DbValue = _KonverzeStrediska(stred);
        }
      }

      if (aItem.ItemName == "Kod")
      {
        // For one customer code, the value is forced to 100 whatever the input says.
        if (Zakaznik.IsCurrent("CYDATRO"))
        {
          aItem.DbValue = 100;
        }

        int? kod = GetNullOrData.GetInt16(aItem.DbValue);
        if (kod == null)
        {
          throw new ItemException(aItem, "Hodnota musí být vyplněna.", ErrCode.DataException);
        }
        else
        {
          // Code 100 is replaced by the base wage code that UrciKodZaklMzdy derives from the
          // employee's attendance structure for the period. OsCislo and CisloPom must both be set,
          // or .Value throws.
          if (kod == 100)
          {
            decimal? osCislo = aRow.GetItemValue<decimal?>("OsCislo");
            short? cisloPom = aRow.GetItemValue<short?>("CisloPom");
            StrZam strZam = new StrZam();
            DochazkaFunkce D = new DochazkaFunkce();
            D.NaplnStrukturuStrZam(_obdobi, osCislo.Value, cisloPom.Value, ref strZam);
            kod = UrciKodZaklMzdy.Get(ref strZam);
          }
          else if (kod == 531)
          {
            // Pokud se jedná o výkon, ale zaměstnanec je v pp (tj. zkrácený úvazek jako u ŘPP), tak se místo 531 zapíše 532
            if ((Zakaznik.IsCurrent("BELDEDOR") || Zakaznik.IsCurrent("IXNOVEX")) && _druhKat=="t")
            {
              kod = 532;
            }
          }

          // Writes back the code after any replacement, so the stored value may differ from the
          // input.
          aItem.DbValue = kod;
        }

        // The final code is checked against the wage code list only when vyrobak_kontkod is "a".
        if (_isKontrolaKodu)
        {
          var pololozkyMzdove = new MzdovePolozky();
          pololozkyMzdove.CheckValidity(aItem);
        }
      }

      // Matched by the database column, so the check applies whatever item name the batch item
      // carries.
      if (aItem.DbColumn == "davka")
      {
        int? davka = aRow.GetItemValue<int?>(aItem.ItemName);
        if (_isDavky)
        {
          if (!davka.HasValue)
          {
            throw new ItemException(aItem, "Není zadáno číslo dávky.", ErrCode.DataException);
          }
          else if ((davka.Value < 0) && (davka.Value > 32000))
          {
            throw new ItemException(aItem, "Zadané číslo dávky je mimo povolený rozsah 1 - 32000.", ErrCode.DataException);
          }
        }
        else
        {
          // Outside batch mode, any batch number is rejected, and the message shows the current
          // vyrobak_davky value.
          if (davka.HasValue)
          {
            throw new ItemException(aItem, "Nastavení rozšiřujícího parametru 'vyrobak_davky' na hodnotu '" + _rp_VyrobakDavky + "' neumožňuje přenos čísla dávky.", ErrCode.DataException);
          }
        }
      }
    }

    /// <summary>
    /// Checks a delete's search condition and captures what DeleteData needs. In one-row mode it
    /// takes the relation, and in batch mode it takes the batch number. Every other mode is
    /// refused.
    /// </summary>
    protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
    {
      if (_isOneRowMode)
      {
        // The condition may match at most one vyrobak row. When it matches none, no exception is
        // raised and no fields are set.
        DataTable table = SqlPrikaz.ExecuteCommand("SELECT obdobi, os_cislo, cislo_pom FROM vyrobak WHERE 1 = 1 AND " + aSearchCondition.SQlWhereClauseWithoutParams);
        if (table.Rows.Count > 1)
        {
          throw new DataException(ItemGroup, "V režimu přenosu jednoho řádku může vyhledávací podmínka smazat pouze jeden záznam.", ErrCode.DataException);
        }
        else if (table.Rows.Count == 1)
        {
          // A null period becomes DateTime.MinValue, so it also fails the current-period test.
          if (GetNullOrData.GetDateTime(table.Rows[0]["obdobi"], DateTime.MinValue) != _obdobi)
          {
            throw new DataException(ItemGroup, "Pomocí vyhledávací podmínky může být smazán pouze záznam aktuálního období.", ErrCode.DataException);
          }
          // Saved so DeleteData can limit the odmeny delete to this relation.
          _osCislo = GetNullOrData.GetDecimal(table.Rows[0]["os_cislo"], 0M);
          _cisloPom = GetNullOrData.GetInt16(table.Rows[0]["cislo_pom"], 0);
          return;
        }
      }
      else if (_isDavky)
      {
        // Batch deletes need a DataVyroby item mapped to the davka column in webapi_items.
        string itemName = SqlPrikaz.ExecuteScalarString("SELECT db_c FROM webapi_items WHERE skupina_udaju = 'DataVyroby' AND db_c = 'davka'");
        if (string.IsNullOrEmpty(itemName))
        {
          throw new DataException(ItemGroup, "V datové struktuře není uvedena položka pro číslo dávky.", ErrCode.DataException);
        }

        // Grouping returns one row per distinct batch and period pair. A condition that hits
        // batches 3 and 4 gives two rows and is refused.
        DataTable table = SqlPrikaz.ExecuteCommand("SELECT davka, obdobi FROM vyrobak WHERE " + aSearchCondition.SQlWhereClauseWithoutParams + " GROUP BY davka, obdobi");

        if (table.Rows.Count > 1)
        {
          throw new Exception("Chybné zadání vyhledávací podmínky. Operací DELETE mohou být smazána data pouze jedné dávky a jednoho období.");
        }
        else if (table.Rows.Count == 1)
        {
          short? davka = GetNullOrData.GetInt16(table.Rows[0]["davka"]);
          if (!davka.HasValue)
          {
            throw new DataException(ItemGroup, "Pro vyhledávací podmínku nebylo možné určit číslo mazané dávky.", ErrCode.DataException);
          }
          if (GetNullOrData.GetDateTime(table.Rows[0]["obdobi"], DateTime.MinValue) != _obdobi)
          {
            throw new DataException(ItemGroup, "Pomocí vyhledávací podmínky může být smazán pouze záznam aktuálního období.", ErrCode.DataException);
          }
          // DeleteData and VyrobakOdmeny use this batch to scope their work.
          _davka = davka.Value;
          return;
        }
      }
      else
      {
        // This branch also covers per-cost-centre mode, so deletes are refused there too.
        throw new DataException(ItemGroup, "Mazání je povoleno pouze pro přenos do výrobáku po dávkách.", ErrCode.DataException);
      }
    }

    /// <summary>
    /// Before a bulk insert, it removes rows left by earlier imports for the same scope, so the new
    /// data replaces them. Only rows with vytvoril NULL are removed. One-row mode deletes nothing.
    /// </summary>
    protected override void PreInsertData(InputData aData)
    {
      if (_isOneRowMode)
      {
        return;
      }

      if (_isPoStrediscich)
      {
        // Removes current-period rows of all employees whose home cost centre is among those
        // collected by RowCheck.
        string sqlCommand = "DELETE FROM vyrobak WHERE os_cislo IN (SELECT os_cislo FROM pracovnici WHERE kmen_str IN (" + Strediska + ")) AND obdobi = " + SqlPrikaz.ValueToString(_obdobi) + " AND vytvoril IS NULL";
        try
        {
          SqlPrikaz.ExecuteNonQuery(sqlCommand, true);
        }
        catch (Exception aEx)
        {
          throw new DataException(ItemGroup, "Při DELETE z tabulky vyrobak došlo k chybě. " + aEx.Message + ".", ErrCode.DataException);
        }
      }
      else
      {
        // Removes current-period rows of the batch and rows with no batch. Outside batch mode
        // Davka is 0, so only rows with batch 0 or no batch go.
        string sqlCommand = "DELETE FROM vyrobak WHERE obdobi = " + SqlPrikaz.ValueToString(_obdobi) + $" AND (davka = {Davka} OR davka IS NULL) AND vytvoril IS NULL";
        try
        {
          SqlPrikaz.ExecuteNonQuery(sqlCommand, true);
        }
        catch (Exception aEx)
        {
          throw new DataException(ItemGroup, "Při 2. DELETE z tabulky vyrobak došlo k chybě. " + aEx.Message + ".", ErrCode.DataException);
        }
      }
    }

    protected override void PostInsertData()
    {
      // Outside one-row mode _osCislo and _cisloPom are 0, which VyrobakOdmeny reads as every
      // relation. Strediska is non-empty only in per-cost-centre mode.
      if (_rp_SumaceOdmeny == "k")
      {
        string aError = string.Empty;
        if (!VyrobakOdmeny(_osCislo, _cisloPom, "Import do výrobáku", Davka, Strediska, ref aError))
        {
          throw new DataException(ItemGroup, "Při zápisu odměn došlo k chybě. " + aError + ".", ErrCode.DataException);
        }
      }
    }

    protected override int DeleteData(SearchCondition aSearchCondition)
    {
      // The odmeny summaries are touched only when the base delete removed at least one vyrobak
      // row.
      int deletedCount = base.DeleteData(aSearchCondition);
      if (deletedCount > 0)
      {
        if (_rp_SumaceOdmeny == "k")
        {
          // Removes odmeny rows that vyrobak produced for the current period and batch, with
          // vyp_castka -3.
          string deleteCommand = $"DELETE FROM odmeny WHERE vyp_castka = -3 AND datum = {SqlPrikaz.ValueToString(_obdobi)} AND davka = {Davka} and vytvoril = 'vyrobak'";

          if (_isOneRowMode)
          {
            deleteCommand += $" AND os_cislo = {_osCislo} AND cislo_pom = {_cisloPom}";
          }

          SqlPrikaz.ExecuteNonQuery(deleteCommand, true);

          string aError = string.Empty;
          // new decimal() is 0, so the rebuild runs for every relation within the batch or cost
          // centre scope.
          if (!VyrobakOdmeny(new decimal(), 0, "Import do výrobáku", Davka, Strediska, ref aError))
          {
            throw new DataException(ItemGroup, "Při zápisu odměn došlo k chybě. " + aError + ".", ErrCode.DataException);
          }
        }
      }
      return deletedCount;
    }

    private string _KonverzeStrediska(string aStredisko)
    {
      // Single quotes are doubled because the value is placed inside SQL string literals.
      string stredisko = aStredisko?.Replace("'", "''");
      return SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('VYROBAK_STR', '" + stredisko + "', 0, '" + stredisko + "')");
    }

    // procedura uklada do tabulky odmeny souhrnne zaznamy z vyrobaku: kod, hodiny nebo castku a vyp_castku -3 (pri prenosu z doch. systemu -1)
    public bool VyrobakOdmeny(decimal? aOsCislo, short? aCisloPom, string aAgenda, short? aDavka, string aStred, ref string aError)
    {
      // Drops the cached "AktObdobi" entry, as InitialSettings does.
      CacheInfo.RemoveItemFromCache("AktObdobi");

      // aOsCislo = 0 znamena zpracovani vsech pracovnich pomeru
      if (!aOsCislo.HasValue)
      {
        // A null employee becomes 0 with relation 0, which the SQL below reads as every relation.
        aOsCislo = 0;
        aCisloPom = 0;
      }

        // parametr kodstravneho muze mit format "kod" nebo "kod|kod"
        string bTmp = Parametr_cti.Get("kodstravneho", DateTime.Today, 0);
        if (string.IsNullOrEmpty(bTmp))
        {
          // v pripade prazdneho parametru se pouzije "n"
          bTmp = "n";
        }       

        // Up to two meal-allowance codes are parsed. For example, "12|34" gives codes 12 and 34,
        // while "12" gives only 12. "n", unparsable parts and more than two parts leave 0, and 0
        // never matches because the code must be above 0.
        string[] args = bTmp.Split('|');
        short k_stravneho = 0;
        short kod_startravneho = 0;
        if (args.Count() == 1)
        {
          // mame zadano pevne kod 
          short.TryParse(args[0], out k_stravneho);
        }
        else if (args.Count() == 2)
        {
          // mame zadano jako cislo|cislo 
          short.TryParse(args[0], out k_stravneho);   // prvni argument vzdy
          short.TryParse(args[1], out kod_startravneho);      // druhy argument muze byt i prazdny
        }

        bTmp = Parametr_cti.Get("cenastravenky", DateTime.Today, 0);
        // The voucher price has the same form: the first part is paired with the first code and
        // the second part with the second code.
        args = bTmp.Split('|');
        decimal? c_stravenky = 0;
        decimal? kod_c_stravenky = 0;
        if (args.Count() == 1)
        {
          // mame zadano pevne cislo             
          c_stravenky = F_String.StrDecNum(args[0]);
        }
        else if (args.Count() == 2)
        {
          // mame zadano jako cislo|cislo 
          c_stravenky = F_String.StrDecNum(args[0]);      // prvni argument vzdy
          kod_c_stravenky = F_String.StrDecNum(args[1]);  // druhy argument muze byt i prazdny
        }

        #region Smazani ODMEN
        //z tabulky odmeny se smazou vyrobakove zaznamy (aOsCislo = 0 pro celou sumaci, u segmentace je aOsCislo > 0)
        string deleteCommand;
        // Transfer mode "v" marks the records as coming from the attendance system with vyp_castka
        // -1. Any other mode marks them as vyrobak with -3. Both the delete and the insert use
        // these markers.
        string strPrenos = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prtl_parametry WHERE nazev = 'ZpůsobPrenosu'", "n");

        short vypCastka;
        string vytvoril;
        if (strPrenos == "v") 
        {
          vytvoril = "Doch. systém";
          vypCastka = -1;
        }
        else
        {
          vytvoril = "vyrobak"; 
          vypCastka = -3;
        };

        ParametryPrikazu parmList;
        // With a cost centre list, the delete covers all odmeny records of employees in those home
        // cost centres. Otherwise it is scoped by relation and batch.
        if (!string.IsNullOrEmpty(aStred))
        {
          deleteCommand = "DELETE FROM odmeny WHERE vyp_castka = @vyp_castka AND datum = @datum AND vytvoril = @vytvoril AND os_cislo IN (SELECT os_cislo FROM pracovnici WHERE kmen_str IN (" + aStred + "))";
          // The delete narrows to one relation only when a positive employee number is given.
          if (aOsCislo > 0 && aCisloPom.HasValue)
          {
            deleteCommand += String.Format(" AND os_cislo = {0} AND cislo_pom = {1}", aOsCislo, aCisloPom);
          };
          
          // In attendance-system mode, only records whose codes appear in vyrobak for the period
          // are removed.
          if (strPrenos == "v") 
          {
            deleteCommand += " AND kod IN (SELECT kod FROM vyrobak WHERE datum = " + SqlPrikaz.ValueToString(_obdobi) + ")";
          };

          parmList = new ParametryPrikazu();
          parmList.Add(new VelmeZo("vyp_castka", DbType.Int16, vypCastka));
          parmList.Add(new VelmeZo("datum", DbType.DateTime, _obdobi));
          parmList.Add(new VelmeZo("vytvoril", DbType.String, vytvoril));
          try
          {
            SqlPrikaz.ExecuteNonQuery(deleteCommand, ref parmList, true);
          }
          catch (Exception ex)
          {
            aError = "Při DELETE z tabulky 'odmeny' došlo k chybě:  " + ex.Message + ".";
            return false;
          };
        }
        else
        {
          // When both @os_cislo and @cislo_pom are 0, the first OR branch is true and every
          // relation qualifies. Otherwise only the given relation does. Records without a batch
          // are removed along with the batch's records.
          deleteCommand = "DELETE FROM odmeny WHERE vyp_castka = @vyp_castka AND datum = @datum AND ((0 = @os_cislo AND 0 = @cislo_pom) OR (os_cislo = @os_cislo AND cislo_pom = @cislo_pom))  AND (davka = @davka OR davka IS NULL)  AND vytvoril = @vytvoril ";
          if (strPrenos == "v")
          {
            deleteCommand += String.Format(" AND kod IN (SELECT kod FROM vyrobak WHERE datum = {0})", SqlPrikaz.ValueToString(_obdobi));
          };

          parmList = new ParametryPrikazu();
          parmList.Add(new VelmeZo("vyp_castka", DbType.Int16, vypCastka));
          parmList.Add(new VelmeZo("datum", DbType.DateTime, _obdobi));
          parmList.Add(new VelmeZo("os_cislo", DbType.Decimal, aOsCislo));
          parmList.Add(new VelmeZo("cislo_pom", DbType.Int16, aCisloPom));
          parmList.Add(new VelmeZo("davka", DbType.Int16, aDavka));
          parmList.Add(new VelmeZo("vytvoril", DbType.String, vytvoril));
          try
          {
            SqlPrikaz.ExecuteNonQuery(deleteCommand, ref parmList, true);
          }
          catch (Exception ex)
          {
            aError = "Při DELETE 2 z tabulky 'odmeny' došlo k chybě: " + ex.Message + ".";
            return false;
          };
        }
        #endregion

        #region ukladani ODMEN

        // sestaveni dotazu pro vyrobak
        deleteCommand = "SELECT V.os_cislo, V.cislo_pom, V.kod, V.datum_od, V.datum_do, sum(V.hodiny) AS hodiny, sum(V.castka) AS castka, sum(V.dny) AS dny, P.prac_str, V.davka FROM vyrobak V, prac_pom P WHERE V.obdobi = @obdobi AND ((0 = @os_cislo AND 0 = @cislo_pom) OR (V.os_cislo = @os_cislo AND V.cislo_pom = @cislo_pom)) AND P.os_cislo = V.os_cislo AND P.cislo_pom = V.cislo_pom";

        // The SELECT sums hours, amount and days per relation, code, date range, work cost centre
        // and batch. It uses the same cost centre or batch scope as the delete above.
        if (!string.IsNullOrEmpty(aStred))
        {
          deleteCommand += " AND P.os_cislo IN (SELECT os_cislo from pracovnici WHERE kmen_str IN (" + aStred + "))";
        }
        else
        {
          deleteCommand += " AND (V.davka = @davka OR V.davka IS NULL)";
        }

        deleteCommand += " GROUP BY V.os_cislo, V.cislo_pom, V.kod, V.datum_od, V.datum_do, P.prac_str, V.davka";

        parmList = new ParametryPrikazu();
        parmList.Add(new VelmeZo("obdobi", DbType.DateTime, _obdobi));
        parmList.Add(new VelmeZo("os_cislo", DbType.Decimal, aOsCislo));
        parmList.Add(new VelmeZo("cislo_pom", DbType.Int16, aCisloPom));
        parmList.Add(new VelmeZo("davka", DbType.Int16, aDavka));

        // Each group read here produces exactly one odmeny record.
        using (var queryOdmeny = SqlPrikaz.ExecuteReader(deleteCommand, parmList))
        {
          while (queryOdmeny.Read())
          {
            decimal c_oo = GetNullOrData.GetDecimal(queryOdmeny, "os_cislo", 0M);
            short _cislopom = GetNullOrData.GetInt16(queryOdmeny, "cislo_pom", -1);
            short? vyc_znak = GetNullOrData.GetInt16(queryOdmeny, "kod");
            DateTime? c_od = GetNullOrData.GetDateTime(queryOdmeny, "datum_od");
            DateTime? c_do = GetNullOrData.GetDateTime(queryOdmeny, "datum_do");
            decimal? hodiny = GetNullOrData.GetDecimal(queryOdmeny, "hodiny");
            decimal? castka = GetNullOrData.GetDecimal(queryOdmeny, "castka");
            decimal? dny = GetNullOrData.GetDecimal(queryOdmeny, "dny");
            string strediskoPraci = GetNullOrData.GetString(queryOdmeny, "prac_str");
            int? davka = GetNullOrData.GetInt16(queryOdmeny, "davka");

            castka = TCastka.Round(castka);
            // Days are rounded to one decimal with midpoints away from zero, so 2.25 becomes 2.3.
            dny = dny.HasValue ? System.Math.Round(dny.Value, 1, MidpointRounding.AwayFromZero) : (decimal?)null;
            decimal? hodnota = null;
            int? pocitadlo = 0;

            // The counter takes whole days, or whole hours when days are 0. For example, 2.3 days
            // gives 2. When days are null, the first branch is taken and the counter stays 0 even
            // if hours are set.
            if (dny != 0M)
            {
              pocitadlo = dny == null ? 0 : Decimal.ToInt32(dny.Value);
            }
            else if (hodiny != 0M)
            {
              pocitadlo = hodiny == null ? 0 : decimal.ToInt32(hodiny.Value);
            }

            // u kodu stravneho se castka vypocita jako cena stravenky * pocet dnu (hodin)
            if (pocitadlo != 0)
            {
              // For a meal-allowance code, the amount becomes the voucher price times the counter,
              // and the price is stored as the rate. For example, code 12 with price 80 and 3 days
              // gives 240.
              if ((k_stravneho == vyc_znak) && (vyc_znak > 0))
              {
                castka = c_stravenky * pocitadlo;
                hodnota = c_stravenky;
              }
              else if ((kod_startravneho == vyc_znak) && (vyc_znak > 0))
              {
                castka = kod_c_stravenky * pocitadlo;
                hodnota = kod_c_stravenky;
              }
            }
            // c_dokladu is left as the {0} placeholder and the text goes to InsertWithSerial
            // together with the table and column names. tarif receives the voucher price and
            // odprac_hod the summed hours.
            string cancelCommand = "INSERT INTO odmeny (c_dokladu, os_cislo, cislo_pom, prac_str, kod, tarif, odprac_hod, prem_cast, vyp_castka, castka, vznik, dat_do, dny, davka, datum, vytvoril) VALUES ({0}, "
            + $"{c_oo}, {_cislopom}, {SqlPrikaz.ValueToString(strediskoPraci)}, {SqlPrikaz.ValueToString(vyc_znak)}, " + SqlPrikaz.ValueToString(hodnota) + ", "
            + SqlPrikaz.ValueToString(hodiny) + ", NULL, " + SqlPrikaz.ValueToString(vypCastka) + ", " + SqlPrikaz.ValueToString(castka) + ", "
            + SqlPrikaz.ValueToString(c_od) + ", " + SqlPrikaz.ValueToString(c_do) + ", " + SqlPrikaz.ValueToString(dny) + ", " + SqlPrikaz.ValueToString(davka) + ", " + SqlPrikaz.ValueToString(_obdobi) + ", " + SqlPrikaz.ValueToString(vytvoril) + ")";
            try
            {
              SqlPrikaz.InsertWithSerial(cancelCommand, "odmeny", "c_dokladu", true, null);
            }
            catch (Exception ex)
            {
              aError = "Při ukládání dat do tabulky 'odmeny' nastala chyba: " + ex.Message + ".";
              return false;
            };
            // Called once for each inserted record, with the agenda text, employee, relation and
            // period.
            Organizer.Zapis("z", aAgenda, c_oo, _cislopom, _obdobi);
          };
        };
      // Reached only when every delete and insert succeeded. Every failure path returns false and
      // sets aError.
      return true;
        #endregion

    }
  }
}
