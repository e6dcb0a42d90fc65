/*
 * Validates and writes rows of the prac_postup table, a dated history of job settings for one
 * employment identified by os_cislo and cislo_pom, where each record runs from platnost_od to
 * platnost_do. Row checks reject start dates outside the employment, dates inside months already
 * processed, and mid-month changes to restricted columns. For inserts they also fill in missing
 * columns from the record valid on the new start date and derive platnost_do. The write overrides
 * call the base write and then keep the neighbouring records, the prac_pom row, the archiv table
 * and pending changes in timer_data in line with the new history. Instance fields carry values
 * from a row's check step to its write step, so the check must run before the write; StartRowCheck
 * resets part of them for each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using AlriDor.BackgroundTasks;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Obecne;

namespace AlriDor.PriveNor.DataGroups
{
    using DataRow = InputData.DataRow;

    /// <summary>
    /// Zapisovaci trida pro tabulku 'prac_postup'.
    /// </summary>
    public class PracovniPostup: DataWrite
    {
        #region 0 Private fields.

        /// <summary>
        /// Kept from the constructor and handed to the DataParser built in _InsertDataCheck and to
        /// the Smena checker in ItemCheck. Items they create or validate therefore use the same API
        /// type as this writer.
        /// </summary>
        private readonly APIType _APIType;
        /// <summary>
        /// Set to true by ItemCheck when a smluv_pom_uv or hod_uvazek item is checked.
        /// _InsertOrUpdateEnd reads it so that an update starting exactly at the current period
        /// also starts the background leave recalculation, which inserts start in any case.
        /// </summary>
        private bool _zmenaUvazku = false;
        /// <summary>
        /// Reset to false by StartRowCheck for every row. PreItemCheck runs before each item of an
        /// inserted row and sets this flag once it finds existing prac_postup records for the
        /// employment. After that, the remaining items of the row skip the two lookup queries.
        /// </summary>
        private bool _recordExist = false;
        /// <summary>
        /// Start date of the record that precedes the one being inserted. _InsertDataCheck fills it
        /// with either the record covering the new start date or the latest record starting
        /// earlier, and StartRowCheck clears it. InsertData uses it to close that record the day
        /// before the new one begins; null means there is no predecessor and nothing is closed.
        /// </summary>
        private DateTime? _zacPredchoziho = null;
        /// <summary>
        /// Start and end dates of the record being deleted, captured by _DeleteDataCheck while the
        /// row still exists. _DeleteEnd runs after the base delete and can no longer read them from
        /// prac_postup. A null end means the deleted record was open-ended.
        /// </summary>
        private DateTime? _zacMazaneho = null;        
        private DateTime? _konMazaneho = null;        
        /// <summary>
        /// Employee and employment number of the deleted record, stored together with its dates.
        /// _DeleteEnd casts them back to non-nullable values only when _zacMazaneho is set, which
        /// happens in the same block.
        /// </summary>
        private decimal? _osCisloMazaneho = null;
        private short? _cisloPomMazaneho = null;
        /// <summary>
        /// True only when Zakaznik.IsCurrent matches the customer code checked in InitialSettings.
        /// It selects the looser of the two rules in _DeleteDataCheck, which then refuses only
        /// records that span the start of the current period.
        /// </summary>
        bool _povolEditHistorie = false;
        /// <summary>
        /// Database column names whose values really differ and must therefore be propagated.
        /// UpdateData fills it by comparing stored and incoming values before the base update; for
        /// inserts, _InsertOrUpdateEnd fills it by comparing the new record with its predecessor.
        /// StartRowCheck clears it for each row, and _InsertOrUpdateEnd uses it to choose which
        /// prac_pom columns and timer_data entries to write.
        /// </summary>
        private List<string> _list_modified_columns = new List<string>();
        private bool _rp_PM_povinne = true;
        #endregion 0 Private fields.

        #region 1 Constructors.
        /// <summary>
        /// Passes the API type to the DataWrite base, keeps its own copy in _APIType and sets
        /// CanBeDelete, since this group handles deletes through its DeleteData override.
        /// </summary>
        public PracovniPostup(APIType aAPIType): 
            base(aAPIType) 
        {
            _APIType = aAPIType;
            CanBeDelete = true;
        }
        #endregion 1 Constructors.

        #region 2 Padre class overrides
        #region 2.1.0 The values of overrides.
        /// <summary>
        /// Group name used when DataParser builds missing items in _InsertDataCheck. It is also
        /// passed to the Smena checker and given as the first argument of every DataException this
        /// class throws.
        /// </summary>
        public override string ItemGroup { get { return "PracovniPostup"; } }
        /// <summary>
        /// No initial values are supplied: the getter builds and returns a new empty list on each
        /// call.
        /// </summary>
        public override List<string> InitialValues
        {
            get
            {
                List<string> ovr = new List<string>();
                return ovr;
            }
        }
        /// <summary>
        /// Composite key of one history record: the employee, the employment and the start date.
        /// One employment can have several records that differ only in platnost_od, which is why
        /// nearly every query in this class filters on os_cislo and cislo_pom together.
        /// </summary>
        public override List<string> KeyColumns
        {
            get
            {
                return new List<string> { "os_cislo", "cislo_pom", "platnost_od" };
            }
        }
        /// <summary>
        /// The key columns plus platnost_do. The class sets platnost_do itself when records are
        /// inserted or deleted. The change detection in UpdateData and _InsertOrUpdateEnd leaves
        /// out the same columns, plus poznamka, from its comparisons.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string> { "os_cislo", "cislo_pom", "platnost_od", "platnost_do" };
            }
        }
        /// <summary>
        /// Empty: no column of prac_postup is declared as serial. This differs from timer_sez and
        /// timer_data, which this class fills through InsertWithSerial.
        /// </summary>
        public override List<string> SerialColumns
        {
            get { return new List<string> { }; }
        }
        #endregion 2.1.0 The values of overrides.

        #region 2.3.0 InitialSettings override method.
        /// <summary>
        /// Prepares settings used by the rest of the class. It drops the cached 'AktObdobi' entry
        /// and reads the customer-dependent flag used by the delete check. Globals.AktObdobi, the
        /// current period, is compared against in nearly every check and end handler below.
        /// </summary>
        protected override void InitialSettings()
        {
            Data.CacheInfo.RemoveItemFromCache("AktObdobi");
            _povolEditHistorie = Zakaznik.IsCurrent("SELSARO");
            _rp_PM_povinne = Funkce.Parametr_cti.Get("PM_povinne") == "a" ;
        }
        #endregion 2.3.0 InitialSettings override method.

        #region 2.4.0 StartRowCheck override method.
        /// <summary>
        /// Resets the per-row state first, because one instance processes many rows. A leftover
        /// _zacPredchoziho or column list from an earlier row would otherwise steer this row's end
        /// handling. It then runs the insert or update check; deletes are checked from DeleteData
        /// instead, and other operations get no start check.
        /// </summary>
        protected override void StartRowCheck(DataRow aRow)
        {
            _recordExist = false;
            _list_modified_columns.Clear();
            _zacPredchoziho = null;            
            if (Operation == OperationType.Insert)
                _InsertDataCheck(aRow);
            else
            if (Operation == OperationType.Update)
                _UpdateDataCheck(aRow);
        }
        #endregion 2.4.0 StartRowCheck override method.

        #region 2.5.0 RowCheck override method.
        protected override void RowCheck(DataRow aRow)
        {
            switch (Operation)
            {
                case OperationType.Insert:
                    break;
            }
        }
        #endregion 2.5.0 RowCheck override method.

        #region 2.6.0 ItemCheck override methods (base and descendant).

        /// <summary>
        /// Runs before each item check of an inserted row. It makes sure the row names an employee
        /// and an employment and that the employment exists in prac_pom before any item is
        /// validated. A missing value or a missing employment stops the row with a RowException;
        /// updates and deletes pass through untouched.
        /// </summary>
        protected override void PreItemCheck(DataRow aRow, Item aItem)
        {
            if (((Operation == OperationType.Insert) && (!_recordExist)))
            {
                // Zero is the fallback and also the 'not found' marker, so an os_cislo of 0 in the
                // input is treated the same as a missing one.
                decimal osCislo = aRow.GetItemValueByDbColumn<decimal>("os_cislo", decimal.Zero, true);
                if (osCislo == 0)
                    throw new RowException(aRow.RowNumber, "Ze vstupních dat se nepodařilo určit osobní číslo zaměstnance.", ErrCode.DataException);

                // -1 marks a missing employment number, so 0 is still accepted as a real
                // cislo_pom.
                short cisloPom = aRow.GetItemValueByDbColumn<short>("cislo_pom", -1, true);
                if (cisloPom == -1)
                    throw new RowException(aRow.RowNumber, "Ze vstupních dat se nepodařilo určit číslo pracovního poměru.", ErrCode.DataException);

                // An employment must exist before a history record can be created for it. The
                // count query returns 0 when no prac_pom row matches, and that rejects the row.
                if (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_pom" +
                                                                $" WHERE os_cislo = {osCislo}" +
                                                                $" AND cislo_pom = {cisloPom}", 0) == 0)
                    throw new RowException(aRow.RowNumber, $"Pracovní postup nelze vytvořit. Neexistuje odpovídající pracovní poměr! Os. číslo: {osCislo}, číslo pom.: {cisloPom}." , ErrCode.DataException);

                // Finding at least one existing record for the employment sets _recordExist, so
                // the checks above are not repeated for the remaining items of this row. When no
                // record exists yet, the flag stays false and the queries run again for each item.
                if (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_postup" +
                                               $" WHERE os_cislo = {osCislo}" +
                                               $" AND cislo_pom = {cisloPom}", 0) > 0)
                {
                    _recordExist = true;
                }
            }
        }

        /// <summary>
        /// Checks one item at a time. The two workload columns are matched by database column and
        /// the code-list items by item name. Each handled case returns at once, and items not
        /// listed here pass without checks.
        /// </summary>
        protected override void ItemCheck(DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "smluv_pom_uv")
            {   
                int max = 1;

                decimal? ldc_smluv_pom_uv = AlriDor.Data.GetNullOrData.GetDecimal(aItem.DbValue);
                // The contractual workload share must lie between 0 and max inclusive: 0.5 and 1
                // pass, while 1.2 or -0.1 raise an ItemException. A null value passes, because
                // lifted comparisons on a null decimal? yield false.
                if ((ldc_smluv_pom_uv < 0 ) || (ldc_smluv_pom_uv > max))
                    throw new ItemException(aItem, "Smluvní podíl úvazku musí být v rozmezí nula až jedna.", ErrCode.DataException);

                // Any checked workload share marks the row as a workload change for
                // _InsertOrUpdateEnd, even if the value is the same as the stored one.
                _zmenaUvazku = true;
                return;
            }

            // The hour workload has no range check here; it only marks the workload change in the
            // same way.
            if (aItem.DbColumn == "hod_uvazek")
            {
                _zmenaUvazku = true;
                return;
            }
            
            // Code-list items are validated by their checker class, which receives the item and
            // raises its own error when the value is not allowed.
            if (aItem.ItemName == "IdPracmist")
            {
                PracMist checker = new PracMist();
                checker.CheckValidity(aItem);
                return;
            }
            if (aItem.ItemName == "PracStr")
            {
                PracStr checker = new PracStr();
                checker.CheckValidity(aItem);
                return;
            }
            if (aItem.ItemName == "PracKateg")
            {
                PracKateg checker = new PracKateg();
                checker.CheckValidity(aItem);
                return;
            }
            if (aItem.ItemName == "TypMzdy")
            {
                TypMzdy checker = new TypMzdy();
                checker.CheckValidity(aItem);
                return;
            }
            if (aItem.ItemName == "Smena")
            {
                // Unlike the other checkers, the shift checker is built with this writer's full
                // context: API type, operation, group, table, the current row and the JSON search
                // criteria.
                Smena checker = new Smena(this._APIType, this.Operation, this.ItemGroup, this.Table, aRow, this._jsonSearchCriteria);
                checker.CheckValidity(aItem);
                return;
            }
            // The calendar type is validated first. When it came from the input, it is then used
            // to adjust the Smena item of the same row to the chosen calendar type.
            if (aItem.ItemName == "TypKal")
            {
                TypKal checker = new TypKal();
                checker.CheckValidity(aItem);
                // -1 is returned when the item holds no value. It matches neither calendar case
                // below, so the else branch runs.
                short typKal = aItem.GetValue<short>(-1);
                if (aItem.IsInputData)
                {
                    // For types 8 and 9, the shift column carries the number of the employee's
                    // individual calendar, looked up by os_cislo, cislo_pom and the type. It
                    // overwrites any Smena value that came from the input.
                    if (typKal == 8 || typKal == 9)
                    {   // Individuální kalendáře
                        decimal osCislo = aRow.GetItemValue<decimal>("OsCislo", 0M, true);
                        short cisloPom = aRow.GetItemValue<short>("CisloPom", -1, true);
                        short cisloKal = Funkce.IndividualniKalendar.GetCislo(osCislo, cisloPom, typKal);

                        // -1 from IndividualniKalendar.GetCislo means no calendar number was
                        // found. The message shows os_cislo with format F0, that is, without
                        // decimal places.
                        if (cisloKal == -1)
                            throw new RowException(aRow.RowNumber, $"Nebylo zjištěno číslo individuálního kalendáře (os. číslo = {osCislo.ToString("F0")}, číslo pom. = {cisloPom}, typ kalendáře = {typKal}).", ErrCode.DataException);

                        aRow.GetItem("Smena", false).DbValue = cisloKal;
                    }
                    else
                    {
                        // For other calendar types, a Smena value that did not come from the input
                        // is cleared, so a shift copied or derived earlier for this row is not
                        // stored with the new calendar type. A Smena given in the input is kept.
                        Item smena = aRow.GetItem("Smena", false);
                        if (!smena.IsInputData)
                        {
                            smena.DbValue = null;
                        }
                    }
                }
                return;
            }
        }
        #endregion 2.6.0 ItemCheck override methods (base and descendant).

        #region 2.7.0 InsertData override method.
        /// <summary>
        /// Inserts the row through the base class. When at least one row was written, it closes the
        /// preceding record and notifies Organizer of current-period changes. _InsertOrUpdateEnd is
        /// then called whatever the base returned.
        /// </summary>
        protected override int InsertData(DataRow aRow)
        {
            int li_ret = base.InsertData(aRow);
                        
            if (li_ret > 0)
            {
                // Key values are read back from the row items. The fallbacks MinValue, 0 and -1
                // are the same 'missing' markers that _InsertOrUpdateEnd checks for.
                DateTime pd_platnost_od = aRow.GetItemValueByDbColumn<DateTime>("platnost_od", DateTime.MinValue, true);
                decimal osCislo = aRow.GetItemValueByDbColumn<decimal>("os_cislo", 0, true);
                short cisloPom = aRow.GetItemValueByDbColumn<short>("cislo_pom", -1, true);

                // The predecessor found by _InsertDataCheck gets platnost_do set to the day before
                // the new start. For example, a record starting on the 1st followed by a new one
                // on the 10th now ends on the 9th. A null _zacPredchoziho, or one not earlier than
                // the new start, leaves the history untouched.
                if (_zacPredchoziho != null && _zacPredchoziho < pd_platnost_od)
                {
                    DateTime ld_konec = pd_platnost_od.AddDays(-1);
                    string ls_sqlcom = String.Format(
                          "UPDATE prac_postup set platnost_do = {0}", SqlPrikaz.ValueToString(ld_konec))
                        + String.Format(" WHERE os_cislo = {0} and cislo_pom = {1} and platnost_od = {2}", osCislo, cisloPom, SqlPrikaz.ValueToString(_zacPredchoziho));

                    SqlPrikaz.ExecuteCommand(ls_sqlcom);
                }

                // Only records starting within the month beginning at Globals.AktObdobi are
                // reported to Organizer.Zapis for the current period. That range runs from
                // AktObdobi up to, but not including, the same day one month later.
                if (pd_platnost_od >= Globals.AktObdobi && 
                    pd_platnost_od < Globals.AktObdobi.AddMonths(1))
                {
                    Organizer.Zapis("z", "Prac. postup", osCislo, cisloPom, Globals.AktObdobi);
                }
            }

            _InsertOrUpdateEnd(aRow);
            return li_ret;
        }
        #endregion 2.7.0 InsertData override method.

        #region 2.8.0 UpdateData override method.
        /// <summary>
        /// Detects which columns really change before calling the base update, because afterwards
        /// the stored values are already overwritten. The detected names go to
        /// _list_modified_columns, which _InsertOrUpdateEnd uses once the update has succeeded.
        /// </summary>
        protected override int UpdateData(DataRow aRow, SearchCondition aSearchCondition)
        {
            // Získám položky, které chce web service aktualizovat
            List<string> editColumns = (from x in aRow.Items.FindAll(x =>
                                             !new[] { "os_cislo", "cislo_pom", "platnost_od", "platnost_do", "poznamka" }.Contains(x.DbColumn))
                                        select x.DbColumn).ToList();
            // For each edited column, one query reads the stored value of the record selected by
            // this.SearchCondition and compares the row's new value with it. If no stored record
            // matches, nothing is added.
            if (Operation == OperationType.Update)
            {
                foreach (var editColumn in editColumns)
                {
                    using (var reader = SqlPrikaz.ExecuteReader("SELECT " + editColumn +
                        " FROM prac_postup WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams, null))
                    {
                        if (reader.Read())
                        {
                            switch (editColumn)
                            {
                                // The workplace unit code is compared as text with plain string
                                // inequality.
                                case "prac_str":
                                    string lsStare;
                                    string lsNove;

                                    lsNove = aRow.GetItemValueByDbColumn<string>(editColumn, null, true);
                                    lsStare = GetNullOrData.GetString(reader, editColumn, true);

                                    if (lsNove != lsStare) { _list_modified_columns.Add(editColumn); }
                                    break;
                                // DECIMAL
                                case "tarif":
                                case "os_hodn":
                                case "prem_cast":
                                case "hod_uvazek":
                                case "pripl_vedeni":
                                case "smluv_pom_uv":
                                case "pripl_zvlastni":
                                case "garance_castka":
                                    // Decimal columns are compared as nullable decimals. Stored 40
                                    // and new 37.5 adds the column; stored null and new null adds
                                    // nothing; stored null with new 0 counts as a change.
                                    decimal? lld_nove;
                                    decimal? lld_stare;

                                    lld_nove = aRow.GetItemValueByDbColumn<decimal?>(editColumn, null, true);
                                    lld_stare = GetNullOrData.GetDecimal(reader, editColumn);

                                    if (lld_nove != lld_stare)
                                    {
                                        if ((lld_nove != null || lld_stare != null))
                                        {
                                            _list_modified_columns.Add(editColumn);
                                        }
                                    }
                                    break;
                                // INT
                                default:
                                    // All remaining columns are compared as nullable integers, so
                                    // small-integer codes such as trida or typ_kal share this
                                    // path.
                                    int? lli_nove;
                                    int? lli_stare;

                                    lli_nove = aRow.GetItemValueByDbColumn<int?>(editColumn, null, true);
                                    lli_stare = GetNullOrData.GetInt32(reader, editColumn);

                                    if (lli_nove != lli_stare)
                                    {
                                        if (lli_nove != null || lli_stare != null)
                                        {
                                            _list_modified_columns.Add(editColumn);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // The base update runs only after the comparison loop, which needs the old values
            // still in the table.
            int returnResult = base.UpdateData(aRow, aSearchCondition);
                       
            if (returnResult > 0)
            {
                // The key is read back from the table rather than from the row, because an update
                // row may carry only the columns being changed. The same current-month rule as in
                // InsertData then decides whether Organizer is notified.
                using (var reader = SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom, platnost_od FROM prac_postup WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams))
                {                  
                    if (reader.Read())
                    {
                        DateTime pd_platnost_od = GetNullOrData.GetDateTime(reader, "platnost_od").Value;
                        decimal osCislo = GetNullOrData.GetDecimal(reader, "os_cislo").Value;
                        short cisloPom = GetNullOrData.GetInt16(reader, "cislo_pom").Value;

                        if (pd_platnost_od >= Globals.AktObdobi &&
                            pd_platnost_od < Globals.AktObdobi.AddMonths(1))
                        {
                            Organizer.Zapis("z", "Prac. postup", osCislo, cisloPom, Globals.AktObdobi);
                        }
                    }
                }
                // Unlike InsertData, this runs the propagation to prac_pom and timer_data only
                // when the base update changed at least one row.
                _InsertOrUpdateEnd(aRow);
            }
            return returnResult;
        }
        #endregion 2.8.0 UpdateData override method.

        #region 2.9.0 DeleteData override method
        /// <summary>
        /// The order is fixed. _DeleteDataCheck reads and validates the record and may throw before
        /// anything is removed; the base delete then removes it; finally _DeleteEnd adjusts the
        /// neighbouring records and pending changes from the values the check stored.
        /// </summary>
        protected override int DeleteData(SearchCondition aSearchCondition)
        {
            _DeleteDataCheck();
            int li_ret = base.DeleteData(aSearchCondition);
            _DeleteEnd();
            return li_ret;
        }
        #endregion 2.9.0 DeleteData override method
        #endregion 2 Padre class overrides

        #region 3 Private class methods.
        /// <summary>
        /// Validates the start date of an inserted record against its employment and existing
        /// history, then completes the row. When a record already covers the new start date, the
        /// new one splits it: each column missing from the input is copied from that record,
        /// platnost_do is derived, and the covering record becomes the predecessor. Otherwise only
        /// platnost_do and the predecessor are derived. If prac_pom has no row for the employment,
        /// none of this runs.
        /// </summary>
        private void _InsertDataCheck(DataRow aRow)
        {
            // Parser used to create items for columns absent from the input, so the base insert
            // stores a complete record.
            DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);

            DateTime ldt_datum;
            decimal osCislo;
            short cisloPom;

            // PlatnostOd, OsCislo and CisloPom are required items and their values are unwrapped
            // with .Value. The start date, employee and employment are therefore all known before
            // any query is built.
            Item item = aRow.GetRequiredItem("PlatnostOd", true);
            ldt_datum = GetNullOrData.GetDateTime(item.DbValue).Value;

            item = aRow.GetRequiredItem("OsCislo", true);
            osCislo = GetNullOrData.GetDecimal(item.DbValue).Value;

            item = aRow.GetRequiredItem("CisloPom", true);
            cisloPom = GetNullOrData.GetInt16(item.DbValue).Value;

            // The employment's start and end bound every valid platnost_od. If no prac_pom row
            // matches, Read returns false and the method ends without further checks or defaults.
            using (var reader = SqlPrikaz.ExecuteReader("SELECT datum_nastupu, datum_ukonc FROM prac_pom" +
                $" WHERE os_cislo = {osCislo} and cislo_pom = {cisloPom}"))
            {
                if (reader.Read())
                {
                    DateTime pd_datum_nastupu = GetNullOrData.GetDateTime(reader, "datum_nastupu").Value;
                    // A null end date means the employment is still open.
                    DateTime? pd_datum_ukonc = GetNullOrData.GetDateTime(reader, "datum_ukonc");

                    // Kontrola, zda platnost_od nezasahuje do období před prac. poměrem.
                    if ((ldt_datum < pd_datum_nastupu))
                    {
                        throw new RowException(aRow.RowNumber, "Nepovolený údaj. 'Platnost od' je menší než začátek pracovního poměru.", ErrCode.DataException);
                    }

                    // A start date that is neither the 1st of a month nor the hire date limits
                    // which input columns are allowed; _CheckAllowedDataDuringMonth enforces this.
                    _CheckAllowedDataDuringMonth(aRow, ldt_datum, pd_datum_nastupu);

                    // Kontrola, zda platnost_od nezasahuje do období po prac. poměru.
                    if ((ldt_datum > pd_datum_ukonc))
                    {
                        // With a null datum_ukonc the comparison is false, so an open employment
                        // never rejects a late start date.
                        throw new RowException( aRow.RowNumber, "Nepovolený údaj. 'Platnost od' je větší než konec pracovního poměru.", 
                            ErrCode.DataException);
                    }

                    // Kontrola, zda existuje předzaložení prac. poměru učiněné před aktuálním
                    // obdobím (pokud platnost postupu není historická).
                    DateTime ld_datum = SqlPrikaz.ExecuteScalarDateTime("SELECT min(datum) FROM pom_zal" +
                                                String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                String.Format(" AND cislo_pom = {0}", cisloPom), DateTime.MaxValue);

                    // Rejects a back-dated start that lies on or after the earliest pom_zal date
                    // of the employment and before the current period, that is, inside processed
                    // months. Starts before the fixed cut-off date in the condition, or before the
                    // earliest pom_zal date, pass. When the scalar yields its DateTime.MaxValue
                    // default, the middle test fails and nothing is rejected.
                    if ( (ldt_datum >= new DateTime(2000, 1, 1)) && (ldt_datum >= ld_datum) && 
                        (ldt_datum < Globals.AktObdobi) ) // Pro starší platnost postupu (zpětné zadání) nebude kontrola zabírat.
                    {
                        throw new RowException( aRow.RowNumber, "Nepovolený údaj. Nelze vložit záznam se zpětnou platností do časového období, které bylo" + 
                            " již zpracováno.", ErrCode.DataException);
                    }

                    // Pracovní postup platný ke dni "platnost_od"
                    string ls_postup_sqlcom = "SELECT platnost_od, platnost_do, prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, typ_mzdy, jkz, " +
                                                    "prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, poznamka, smluv_pom_uv, garance_castka FROM prac_postup" +
                                                    String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                    String.Format(" AND cislo_pom = {0}", cisloPom) +
                                                    " AND platnost_od <= " + SqlPrikaz.ValueToString(ldt_datum) +
                                                    " AND (platnost_do >= " + SqlPrikaz.ValueToString(ldt_datum) + " OR platnost_do IS NULL)";

                    // Selects the record valid on the new start date: one that started on or
                    // before that day and ends on or after it, or has no end.
                    using (var readPostup = SqlPrikaz.ExecuteReader(ls_postup_sqlcom))
                    {
                        // A covering record was found, so the new record splits it.
                        if (readPostup.Read())
                        {
                            DateTime? ld_plat_od = GetNullOrData.GetDateTime(readPostup, "platnost_od");
                            DateTime? ld_plat_do = GetNullOrData.GetDateTime(readPostup, "platnost_do");
                            string ls_prac_str = GetNullOrData.GetString(readPostup, "prac_str", true);
                            int? li_id_pracmist = GetNullOrData.GetInt32(readPostup, "id_pracmist");
                            short? ls_trida = GetNullOrData.GetInt16(readPostup, "trida");
                            short? ls_mzd_stup = GetNullOrData.GetInt16(readPostup, "mzd_stup");
                            decimal? ldc_tarif = GetNullOrData.GetDecimal(readPostup, "tarif");
                            decimal? ld_os_hodn = GetNullOrData.GetDecimal(readPostup, "os_hodn");
                            decimal? ldc_prem_cast = GetNullOrData.GetDecimal(readPostup, "prem_cast");
                            short? ls_typ_mzdy = GetNullOrData.GetInt16(readPostup, "typ_mzdy");
                            int? li_jkz = GetNullOrData.GetInt32(readPostup, "jkz");
                            short? ls_prac_kateg = GetNullOrData.GetInt16(readPostup, "prac_kateg");
                            short? ls_typ_kal = GetNullOrData.GetInt16(readPostup, "typ_kal");
                            short? ls_smena = GetNullOrData.GetInt16(readPostup, "smena");
                            decimal? ldc_hod_uvazek = GetNullOrData.GetDecimal(readPostup, "hod_uvazek");
                            decimal? ldc_pripl_vedeni = GetNullOrData.GetDecimal(readPostup, "pripl_vedeni");
                            decimal? ldc_pripl_zvlastni = GetNullOrData.GetDecimal(readPostup, "pripl_zvlastni");
                            string ls_poznamka = GetNullOrData.GetString(readPostup, "poznamka", true);
                            decimal? ldc_smluv_pom_uv = GetNullOrData.GetDecimal(readPostup, "smluv_pom_uv");
                            decimal? ldc_garance_castka = GetNullOrData.GetDecimal(readPostup, "garance_castka");

                            // A covering record that starts on the same day would have the same
                            // key, so the insert is rejected as a duplicate start date.
                            if ((ld_plat_od == ldt_datum))
                            {
                                throw new RowException( aRow.RowNumber, "Nepovolený údaj. Vyplnili jste 'Platnost od' hodnotou, která je v postupu vybraného zaměstnance už použita.", 
                                    ErrCode.DataException);
                            }

                            // When the covering record is open-ended, the new record ends the day
                            // before the next later start; a later record from the 20th gives an
                            // end on the 19th. Without a later record, the new record takes the
                            // employment end, which may itself be null. A closed covering record
                            // passes its own end date to the new record.
                            if (!ld_plat_do.HasValue)
                            {
                                ld_plat_do = SqlPrikaz.ExecuteScalarDateTime("SELECT min(platnost_od) FROM prac_postup" +
                                                                                                String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                                                                String.Format(" AND cislo_pom = {0}", cisloPom) +
                                                                                                " AND platnost_od > " + SqlPrikaz.ValueToString(ldt_datum));
                                if (ld_plat_do.HasValue)
                                {
                                    if (ld_plat_do > ldt_datum )
                                    {
                                        ld_plat_do = ld_plat_do.Value.AddDays(-1);
                                    }
                                }
                                if (!ld_plat_do.HasValue)
                                {
                                    ld_plat_do = pd_datum_ukonc;
                                }
                            }

                            // Reconciles platnost_do with the derived end. A missing item is
                            // created and an empty one is filled. A supplied date that differs
                            // from the derived one is rejected because it would break continuity
                            // with the following record, for example derived 19th against supplied
                            // 25th. When the derived end is null, any supplied date is kept.
                            item = aRow.GetItemByDbColumn("platnost_do", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "platnost_do", ld_plat_do, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }
                            else
                            {
                                DateTime? ld_platnost_do = aRow.GetItemValue<DateTime?>("platnost_do", null, true);

                                if (ld_platnost_do == null)
                                {
                                    item.DbValue = ld_plat_do;
                                }
                                else
                                {
                                    if ((ld_plat_do != null) && (ld_plat_do != ld_platnost_do))
                                    {
                                        throw new RowException(aRow.RowNumber, "Nepovolený údaj. Vyplnili jste 'Platnost do' hodnotou, která porušuje datumovou návaznost " +
                                            "následujícího postupu.", ErrCode.DataException);
                                    }
                                }
                            }

                            item = aRow.GetItemByDbColumn("prac_str", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "prac_str", ls_prac_str, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("id_pracmist", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "id_pracmist", li_id_pracmist, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("trida", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "trida", ls_trida, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("mzd_stup", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "mzd_stup", ls_mzd_stup, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("tarif", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "tarif", ldc_tarif, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("os_hodn", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "os_hodn", ld_os_hodn, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("prem_cast", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "prem_cast", ldc_prem_cast, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("typ_mzdy", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "typ_mzdy", ls_typ_mzdy, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("jkz", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "jkz", li_jkz, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("prac_kateg", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "prac_kateg", ls_prac_kateg, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }
                            
                            item = aRow.GetItemByDbColumn("typ_kal", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "typ_kal", ls_typ_kal, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            // The shift is copied only when the row has no typ_kal item. With a
                            // typ_kal item present, the smena item is still created but with a
                            // null value, so an old shift is not paired with a possibly different
                            // calendar type.
                            item = aRow.GetItemByDbColumn("smena", true);
                            if (item == null)
                            {
                                // Pokud je plněna položka 'typ_kal', směna se nepřebírá.
                                if ( (aRow.GetItemByDbColumn("typ_kal", true) != null )) ls_smena = null;
                                item = dataParser.GetItemByDbColumn(ItemGroup, "smena", ls_smena, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("hod_uvazek", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "hod_uvazek", ldc_hod_uvazek, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("pripl_vedeni", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "pripl_vedeni", ldc_pripl_vedeni, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("pripl_zvlastni", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "pripl_zvlastni", ldc_pripl_zvlastni, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }

                            item = aRow.GetItemByDbColumn("smluv_pom_uv", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemByDbColumn(ItemGroup, "smluv_pom_uv", ldc_smluv_pom_uv, aRow.RowNumber);
                                aRow.Items.Add(item);
                            }
                            // garance_castka is created through GetItemExtra with the table,
                            // column and DbType.Decimal given explicitly, unlike the other copied
                            // columns, which use GetItemByDbColumn.
                            item = aRow.GetItemByDbColumn("garance_castka", true);
                            if (item == null)
                            {
                                item = dataParser.GetItemExtra(ItemGroup, "garance_castka", "prac_postup", "garance_castka", DbType.Decimal, ldc_garance_castka,
                                    aRow.RowNumber);
                                item.ExistDescriptionOfItem = true; // Eliminuje dohledavání description pro popisek z tabulky
                                item.DbNull = true;
                                aRow.Items.Add(item);
                            }

                            // The note is copied from the covering record only when
                            // Zakaznik.IsCurrent matches the customer code checked here. For any
                            // other customer, a missing poznamka stays missing.
                            item = aRow.GetItemByDbColumn("poznamka", true);
                            if (item == null)
                            {
                                if (Zakaznik.IsCurrent("CALBEVO"))
                                {
                                    item = dataParser.GetItemByDbColumn(ItemGroup, "poznamka", ls_poznamka, aRow.RowNumber);
                                    aRow.Items.Add(item);
                                }
                            }

                            // The split record becomes the predecessor, so InsertData ends it on
                            // the day before the new start.
                            _zacPredchoziho = ld_plat_od.Value;                            
                        } 
                        else
                        {
                            // No record covers the new start date, so the new record falls before
                            // the first one, into a gap, or after the last closed one. Its end is
                            // derived from the next later start, or from the employment end when
                            // there is none.
                            DateTime? ld_plat_do = SqlPrikaz.ExecuteScalarDateTime("SELECT min(platnost_od) FROM prac_postup" +
                                                     String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                     String.Format(" AND cislo_pom = {0}", cisloPom) +
                                                     " AND platnost_od > " + SqlPrikaz.ValueToString(ldt_datum));

                            if (!ld_plat_do.HasValue)
                            {
                                ld_plat_do = pd_datum_ukonc;
                            }

                            // The derived date is moved back one day only when it lies after the
                            // new start. For example, a later record starting on the 1st of next
                            // month gives an end on the last day of this month. A null date skips
                            // the block and leaves platnost_do as supplied.
                            if (ld_plat_do > ldt_datum)
                            {
                                ld_plat_do = ld_plat_do.Value.AddDays(-1);

                                // Same reconciliation as in the covering case: create the item,
                                // fill an empty one, or reject a conflicting supplied platnost_do.
                                item = aRow.GetItemByDbColumn("platnost_do", true);
                                if (item == null)
                                {
                                    item = dataParser.GetItemByDbColumn(ItemGroup, "platnost_do", ld_plat_do, aRow.RowNumber);
                                    aRow.Items.Add(item);
                                }
                                else
                                {
                                    DateTime? ld_platnost_do = aRow.GetItemValueByDbColumn<DateTime?>("platnost_do", null, true);

                                    if (ld_platnost_do == null)
                                    {
                                        item.DbValue = ld_plat_do;

                                    }
                                    else
                                    {
                                        if ((ld_plat_do != null) && (ld_plat_do != ld_platnost_do))
                                        {
                                            throw new RowException(aRow.RowNumber, "Nepovolený údaj. Vyplnili jste 'Platnost do' hodnotou, která porušuje datumovou návaznost " +
                                                "následujícího postupu.", ErrCode.DataException);
                                        }
                                    }
                                }
                            }

                            // Začátek platnosti předchozího záznamu (nejvyšší 'platnost_od' menší než vkládaná).
                            string ls_sqlcom = "SELECT max(platnost_od) FROM prac_postup" +
                                                        String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                        String.Format(" AND cislo_pom = {0}", cisloPom) +
                                                        " AND platnost_od < " + SqlPrikaz.ValueToString(ldt_datum);

                            // The latest record starting before the new one becomes the
                            // predecessor. If there is none, the result is null and InsertData
                            // closes nothing.
                            _zacPredchoziho = SqlPrikaz.ExecuteScalarDateTime(ls_sqlcom);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads the key of the record selected by the update's search condition and rejects
        /// changes to records inside processed months. It then applies the mid-month column rule.
        /// If no record matches, nothing is checked.
        /// </summary>
        private void _UpdateDataCheck(DataRow aRow)
        {
            var sqlCommand = "SELECT os_cislo, cislo_pom, platnost_od FROM prac_postup WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams;
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sqlCommand);
                if (reader.Read())
                {
                    // The fallbacks 0 and -1 only cover null columns; the record itself is chosen
                    // by this.SearchCondition.
                    decimal osCislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    short cisloPom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    DateTime platnostOd = (DateTime) GetNullOrData.GetDateTime(reader, "platnost_od");
                    // Earliest pom_zal date of the employment, with DateTime.MinValue as the
                    // fallback. Unlike in the insert check, this fallback makes the lower-bound
                    // test always pass.
                    DateTime predchozi = SqlPrikaz.ExecuteScalarDateTime("SELECT min(datum) FROM pom_zal" +
                                                                   $" WHERE os_cislo = {osCislo}" +
                                                                   $" AND cislo_pom = {cisloPom}", DateTime.MinValue);
                    
                    // A record starting on or after that date and before the current period lies
                    // in closed months and may not be changed. A record from a month before
                    // AktObdobi is rejected, while one starting at AktObdobi is allowed.
                    if (platnostOd >= predchozi && platnostOd < Globals.AktObdobi)
                    {
                        throw new DataException(ItemGroup, 
                        "Nelze měnit záznam, který má platnost od " + platnostOd.ToShortDateString() + ", tento záznam časově spadá do období, které již bylo mzdovým systémem zpracováno a uzavřeno.",
                        ErrCode.DataException);
                    }

                    // The hire date is fetched only when the record starts after the 1st, because
                    // a record starting on the 1st always passes the mid-month rule.
                    if (platnostOd.Day > 1)
                    {
                        DateTime datumNastupu = SqlPrikaz.ExecuteScalarDateTime(
                            $"SELECT datum_nastupu FROM prac_pom WHERE os_cislo = {osCislo} and cislo_pom = {cisloPom}", DateTime.MinValue);

                        _CheckAllowedDataDuringMonth(aRow, platnostOd, datumNastupu);
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed explicitly, including when one of the checks
                // throws.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Validates the record selected for deletion and stores its key and dates in the *Mazaneho
        /// fields for _DeleteEnd. If no record matches, nothing is stored.
        /// </summary>
        private void _DeleteDataCheck()
        {
            string ls_sqlcom = "SELECT os_cislo, cislo_pom, platnost_od, platnost_do FROM prac_postup WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams;
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(ls_sqlcom);
                if (reader.Read())
                {
                    decimal osCislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    short cisloPom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);    

                    DateTime ld_plat_od = (DateTime)GetNullOrData.GetDateTime(reader, "platnost_od");
                    DateTime? ld_plat_do = GetNullOrData.GetDateTime(reader, "platnost_do");

                    // Earliest pom_zal date of the employment, used as the start of the processed
                    // range, with DateTime.MinValue as the fallback.
                    DateTime ld_datum = SqlPrikaz.ExecuteScalarDateTime("SELECT min(datum) FROM pom_zal" +
                                                        String.Format(" WHERE os_cislo = {0}", osCislo) +
                                                        String.Format(" AND cislo_pom = {0}", cisloPom), DateTime.MinValue);

                    // With history editing enabled, only a record that spans the start of the
                    // current period is refused: it starts before AktObdobi and ends on or after
                    // it, or has no end. A record lying wholly before AktObdobi may be deleted in
                    // this mode.
                    if (_povolEditHistorie)
                    {
                        if ((ld_plat_od < Globals.AktObdobi) && ((ld_plat_do >= Globals.AktObdobi) || (ld_plat_do == null)))
                        {
                            throw new DataException(ItemGroup,
                            "Nelze smazat záznam, který svou platností zasahuje do období aktálně zpracovávaného a zároveň do období předcházejícího",
                                ErrCode.DataException);
                        }
                    }
                    else
                    {
                        // Nelze smazat záznam s platností od období prvně zpracovávaného touto aplikací do období aktuálně zpracovávaného.
                        if ((ld_plat_od >= ld_datum) && (ld_plat_od < Globals.AktObdobi))
                        {
                            throw new DataException(ItemGroup,
                            "Nelze smazat záznam, který má platnost od období prvně zpracovávaného touto aplikací, do období aktálně zpracovávaného",
                                ErrCode.DataException);
                        }
                    }

                    // A record that is the only one for its employment cannot be deleted, so each
                    // employment keeps at least one history record through this path.
                    int ll_cis_zaz = SqlPrikaz.ExecuteScalarInt32($"SELECT count(*) FROM prac_postup WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}", 0);
                    if (ll_cis_zaz == 1)
                    {
                        throw new DataException(ItemGroup,
                        "Nelze smazat zvolený záznam, protože je jediný v agendě pracovního postupu zvoleného zaměstnance", 
                            ErrCode.DataException);
                    }

                    // Stored only after all checks have passed, so _DeleteEnd acts only on a
                    // delete that was allowed.
                    _zacMazaneho = ld_plat_od;
                    _konMazaneho = ld_plat_do;
                    _osCisloMazaneho = osCislo;
                    _cisloPomMazaneho = cisloPom;
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Kontroluje, zda je potřeba zakázat zadání nepovolených údajů do konkrétního záznamu, pokud byl zadán pracovní
        /// postup s jiným datem platnosti, než prvním dnem konkrétního kalendářního měsíce.
        /// </summary>
        /// <param name="aRow"></param>
        /// <param name="aPlatnostOd"></param>
        /// <param name="aDatumNastupu"></param>
        private void _CheckAllowedDataDuringMonth(DataRow aRow, DateTime aPlatnostOd, DateTime aDatumNastupu)
        {
            // Applies only when the start date is neither the 1st of a month nor the hire date.
            // Only the listed columns may then come from the input. A record from the 15th that
            // changes tarif and trida passes; one that also changes typ_kal fails, and the message
            // names the offending items. Items not marked as input data are ignored.
            if (aPlatnostOd.Day != 1 && aPlatnostOd != aDatumNastupu )
            {
                List<string> allowedColumns = new List<string> { "os_cislo", "cislo_pom", "platnost_od", "platnost_do", "id_pracmist", "prac_str", "jkz", "trida", 
                    "mzd_stup", "tarif", "os_hodn" };
                
                List<Item> unAllowedItems = aRow.Items.FindAll(x => x.IsInputData && !allowedColumns.Contains(x.DbColumn));
                if (unAllowedItems.Count > 0)
                {
                    // Item names, not database columns, are joined with commas for the error
                    // message.
                    string itemsText = string.Join(", ", unAllowedItems.Select(x => x.ItemName));

                    string message = "K datu, které není prvním dnem daného měsíce, lze měnit pouze: Prac. místo, Středisko, CZ-ISCO, Třídu, Stupeň, Tarif a příplatky.";
                    message += $" Datum zahájení prac. poměru: {aDatumNastupu.ToShortDateString()}, Platnost od prac. postupu: {aPlatnostOd}, Nepovolené položky: {itemsText}.";

                    throw new RowException(aRow.RowNumber, message, ErrCode.DataException);
                }
            }
        }
        
        /// <summary>
        /// Adjusts the history after a record is deleted. The previous record takes over the
        /// deleted end date, closing the gap. If the deleted record started after the current
        /// period, its pending changes in timer_data are removed or handled against the following
        /// record. If it started exactly at the current period, the prac_pom columns are restored
        /// from the previous record and archived, and the following record's values are queued as
        /// future changes.
        /// </summary>
        private void _DeleteEnd()
        {
            DateTime? ld_zacatek_predchozi;
            DateTime? ld_zacatek_nasl = null;
            DateTime ld_datum;
            DateTime ld_zmena;
            string ls_cas;
            string ls_pov_funkce;
            string ls_pridano;
            string ls_hodnota_nasl = null;
            string ls_puvodni = null;
            string ls_nove = null;
            int? li_nove = null;
            int? li_puvodni;
            decimal? ldc_nove;
            decimal? ldc_puvodni;
            int li_id;
            int li_id_budzmeny;
            bool lb_ZmenenaHodnota;
            string sqlCommand;
            string ls_SqlCommand = "PracovniPostup/_DeleteEnd";
            List<string> lv_columns = new List<string>();

            // Runs only for a delete whose check stored the deleted record; otherwise _zacMazaneho
            // is null and nothing changes.
            if (Operation == OperationType.Delete && _zacMazaneho != null)
            {
                decimal osCislo = (decimal)_osCisloMazaneho;
                short cisloPom = (short)_cisloPomMazaneho;
                
                // Start of the record just before the deleted one: the latest platnost_od lower
                // than the deleted start.
                sqlCommand = "SELECT max(platnost_od) FROM prac_postup" +
                                                $" WHERE os_cislo = {osCislo}" +
                                                $" AND cislo_pom = {cisloPom}" +
                                                " AND platnost_od < " + SqlPrikaz.ValueToString(_zacMazaneho);

                ld_zacatek_predchozi = SqlPrikaz.ExecuteScalarDateTime(sqlCommand);

                // With no previous record, the deleted one was the first. Nothing is extended and
                // the following start stays null.
                if (ld_zacatek_predchozi != null)
                {
                    // **********************************************
                    // ***Zápis konce platnosti do předchozího záznamu.
                    // **********************************************
                    string lsSqlCommand = "UPDATE prac_postup SET platnost_do = @id_kon_mazaneho" + 
                                                         " WHERE os_cislo = @os_cislo" +
                                                         " AND cislo_pom = @cislo_pom" +
                                                         " AND platnost_od = @ld_predchoziho";

                    // The previous record takes the deleted record's end; previous 1st to 9th and
                    // deleted 10th to 19th gives previous 1st to 19th. An open-ended deleted
                    // record leaves the previous one open-ended as well.
                    var lpc_parametryPrikazu = new ParametryPrikazu { 
                                                                new VelmeZo("id_kon_mazaneho", DbType.DateTime, _konMazaneho),
                                                                new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                new VelmeZo("ld_predchoziho", DbType.DateTime, ld_zacatek_predchozi)
                                                            };

                    SqlPrikaz.ExecuteNonQuery(lsSqlCommand, ref lpc_parametryPrikazu, true);

                    // Zjištění začátku následujícího záznamu
                    if (_konMazaneho == null)
                    {
                        ld_zacatek_nasl = null;
                    }
                    else
                    {
                        // The following record is the first one starting after the deleted end. It
                        // is searched for only when a previous record exists and the deleted one
                        // had an end date.
                        ld_zacatek_nasl = SqlPrikaz.ExecuteScalarDateTime("SELECT min(platnost_od) FROM prac_postup" +
                                                                                             $" WHERE os_cislo = {osCislo}" +
                                                                                             $" and cislo_pom = {cisloPom}" +
                                                                                             " AND platnost_od > " + SqlPrikaz.ValueToString(_konMazaneho));
                    }
                }
                
                // A record starting after the current period has its values queued in timer_data
                // as pending changes whose plati_od equals the record's start, so those entries
                // must be handled with it. The timer_sez subquery names the tracked prac_pom
                // columns.
                if (_zacMazaneho > Globals.AktObdobi)
                {
                    // *****************************************
                    // Úprava budoucích změn mazaného záznamu v tabulce timer_data
                    // *****************************************
                    if (ld_zacatek_nasl == null)
                    {
                        // Without a following record, every pending change at the deleted start
                        // for the listed columns is deleted, one DELETE per id_budzmeny read.
                        using ( IDataReader linr_cis_id = SqlPrikaz.ExecuteReader("SELECT id_budzmeny FROM timer_data" +
                                                                            $" WHERE os_cislo = {osCislo}" +
                                                                            $" AND cislo_pom = {cisloPom}" +
                                                                            $" AND plati_od = {SqlPrikaz.ValueToString(_zacMazaneho)}" +
                                                                            " AND id IN (SELECT id FROM timer_sez WHERE tabulka = 'prac_pom' AND polozka IN " +
                                                                            "('prac_str', 'id_pracmist', 'pov_funkce', 'trida', 'mzd_stup', 'tarif', 'os_hodn', 'prem_cast', 'typ_mzdy', 'jkz', " +
                                                                            "'prac_kateg', 'typ_kal', 'smena', 'hod_uvazek', 'pripl_vedeni', 'pripl_zvlastni', 'smluv_pom_uv', 'garance_castka'))", null))
                        {
                            while (linr_cis_id.Read())
                            {
                                li_id_budzmeny = GetNullOrData.GetInt32(linr_cis_id, "id_budzmeny", -1);

                                sqlCommand = "DELETE FROM timer_data" + 
                                                           " WHERE os_cislo = @os_cislo" +
                                                           " AND cislo_pom = @cislo_pom" +
                                                           " AND plati_od = @id_zac_mazaneho" +
                                                           " AND id_budzmeny = @ll_id_budzmeny";

                                var lpc_parametryPrikazu = new ParametryPrikazu { 
                                                                            new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                            new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                            new VelmeZo("id_zac_mazaneho", DbType.DateTime, _zacMazaneho),
                                                                            new VelmeZo("ll_id_budzmeny", DbType.Int32, li_id_budzmeny)
                                                                        };

                                SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);
                            }
                        }
                    }
                    else
                    {
                        // With a following record, each pending change at the deleted start is
                        // checked against the following start for the same timer_sez id. Depending
                        // on whether the max(hodnota) reader yields a row, the entry is either
                        // deleted or moved to the following start.
                        IDataReader linr_cis_id = SqlPrikaz.ExecuteReader("SELECT hodnota, id, id_budzmeny FROM timer_data" +
                                                                                            $" WHERE os_cislo = {osCislo}" +
                                                                                            $" AND cislo_pom = {cisloPom}" +
                                                                                            $" AND plati_od = {SqlPrikaz.ValueToString(_zacMazaneho)}" +
                                                                                            " AND id in (SELECT id FROM timer_sez WHERE tabulka = 'prac_pom' AND polozka IN " +
                                                                                            "('prac_str', 'id_pracmist', 'pov_funkce', 'trida', 'mzd_stup', 'tarif', 'os_hodn', 'prem_cast', 'typ_mzdy', 'jkz', " +
                                                                                            "'prac_kateg', 'typ_kal', 'smena', 'hod_uvazek', 'pripl_vedeni', 'pripl_zvlastni', 'smluv_pom_uv', 'garance_castka'))", 
                                                                                            null);
                        try
                        {
                            while (linr_cis_id.Read())
                            {
                                li_id = GetNullOrData.GetInt32(linr_cis_id, "id", -1);

                                sqlCommand = "SELECT max(hodnota) FROM timer_data" +
                                                                    $" WHERE os_cislo = {osCislo}" +
                                                                    $" AND cislo_pom = {cisloPom}" +
                                                                    $" AND plati_od = {SqlPrikaz.ValueToString(ld_zacatek_nasl)}" +
                                                                    $" AND id = {li_id}";

                                using (var reader = SqlPrikaz.ExecuteReader(sqlCommand))
                                {
                                    try
                                    {
                                        if (reader.Read())
                                        {
                                            sqlCommand = "DELETE FROM timer_data" + 
                                                                    " WHERE os_cislo = @os_cislo" +
                                                                    " AND cislo_pom = @cislo_pom" +
                                                                    " AND plati_od = @id_zac_mazaneho" +
                                                                    " AND id = @ll_id";

                                            var lpc_parametryPrikazu = new ParametryPrikazu { 
                                                                                        new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                                        new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                                        new VelmeZo("id_zac_mazaneho", DbType.DateTime, _zacMazaneho),
                                                                                        new VelmeZo("ll_id", DbType.Int32, li_id)
                                                                                    };

                                            SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);
                                        }
                                        else
                                        {
                                            // ********************************************************
                                            // ***Nastaví plati_od položky na začátek následujícího záznamu
                                            // ********************************************************

                                            sqlCommand = "UPDATE timer_data" +
                                                                " SET plati_od = @ld_zacatek_nasl," +
                                                                    " zmena = @ld_zacatek_nasl" +
                                                                " WHERE os_cislo = @os_cislo" +
                                                                " AND cislo_pom = @cislo_pom" +
                                                                " AND plati_od = @id_zac_mazaneho" +
                                                                " AND id = @ll_id" +
                                                                " AND id_budzmeny = @ll_id_budzmeny";

                                            var lpc_parametryPrikazu = new ParametryPrikazu {
                                                                                        new VelmeZo("ld_zacatek_nasl", DbType.DateTime, ld_zacatek_nasl),
                                                                                        new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                                        new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                                        new VelmeZo("id_zac_mazaneho", DbType.DateTime, _zacMazaneho),
                                                                                        new VelmeZo("ll_id", DbType.Int32, li_id),
                                                                                        new VelmeZo("ll_id_budzmeny", DbType.Int32, li_id)
                                                                                    };

                                            SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // Any failure inside is rethrown as a DataException that
                                        // names timer_data and carries the original message.
                                        throw new DataException(ItemGroup, "Při zaznamenávání rozdílů do tabulky 'timer_data' došlo při čtení k následující chybě: " + 
                                            exc.Message, ErrCode.DataException);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The outer reader is disposed in finally because it is not in a using
                            // block.
                            if (linr_cis_id != null) linr_cis_id.Dispose();
                        }
                    }
                }
                else if (_zacMazaneho == Globals.AktObdobi)
                {
                    // *****************************************
                    // Návrat hodnot pracovního poměru na hodnoty předchozího záznamu
                    // *****************************************
                    foreach (DataColumn column in SqlPrikaz.ExecuteCommand("SELECT * FROM prac_postup WHERE os_cislo = -1").Columns)
                    {
                        if (!new[] { "os_cislo", "cislo_pom", "platnost_od", "platnost_do" }.Contains(column.ColumnName))
                        {
                            lv_columns.Add(column.ColumnName);
                        }
                    }

                    // For each column, three queries are prepared: the previous record's value,
                    // the current value in prac_pom and, when a following record exists, its
                    // value. ls_sql_nasl stays empty otherwise.
                    foreach (var lditem in lv_columns)
                    {
                        string ls_sql_predchozi = "SELECT " + lditem + " FROM prac_postup" +
                                                        $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}" +
                                                        " AND platnost_od = " + SqlPrikaz.ValueToString(ld_zacatek_predchozi);
                        string ls_sql_pom = "SELECT " + lditem + " FROM prac_pom" +
                                                        $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}";
                        string ls_sql_nasl = string.Empty;
                        if (ld_zacatek_nasl != null)
                        {
                            ls_sql_nasl = "SELECT " + lditem + " FROM prac_postup" +
                                                        $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}" +
                                                        " AND platnost_od = " + SqlPrikaz.ValueToString(ld_zacatek_nasl);
                        }

                        switch (lditem)
                        {
                            // The workplace unit code is compared as text between the previous
                            // record and prac_pom. The following record's value is also read when
                            // one exists.
                            case "prac_str":
                                if (ld_zacatek_nasl != null)
                                {
                                    ls_hodnota_nasl = SqlPrikaz.ExecuteScalarString(ls_sql_nasl, true);
                                }
                                ls_puvodni = SqlPrikaz.ExecuteScalarString(ls_sql_pom, true);
                                ls_nove = SqlPrikaz.ExecuteScalarString(ls_sql_predchozi, true);
                                lb_ZmenenaHodnota = ls_nove != ls_puvodni;
                                break;
                            // DECIMAL
                            case "tarif":
                            case "os_hodn":
                            case "prem_cast":
                            case "hod_uvazek":
                            case "pripl_vedeni":
                            case "smluv_pom_uv":
                            case "pripl_zvlastni":
                            case "garance_castka":
                                // For decimal columns, equal values or two nulls mean no change.
                                // Otherwise both values are turned into text by ValueToString for
                                // the archive; 40 against 37.5 counts as a change.
                                if (ld_zacatek_nasl != null)
                                {
                                    ls_hodnota_nasl = SqlPrikaz.ExecuteScalarDecimal(ls_sql_nasl).ToString();
                                }
                                ldc_puvodni = SqlPrikaz.ExecuteScalarDecimal(ls_sql_pom);
                                ldc_nove = SqlPrikaz.ExecuteScalarDecimal(ls_sql_predchozi);

                                if (ldc_nove == ldc_puvodni || (ldc_nove == null && ldc_puvodni == null))
                                {
                                    lb_ZmenenaHodnota = false;
                                }
                                else
                                {
                                    ls_puvodni = SqlPrikaz.ValueToString(ldc_puvodni);
                                    ls_nove = SqlPrikaz.ValueToString(ldc_nove);
                                    lb_ZmenenaHodnota = true;
                                }
                                break;
                            // INT
                            default:
                                // All other columns are read as integers and compared the same
                                // way, with ToString giving the archive text.
                                if (ld_zacatek_nasl != null)
                                {
                                    ls_hodnota_nasl = SqlPrikaz.ExecuteScalarInt32(ls_sql_nasl).ToString();
                                }
                                li_puvodni = SqlPrikaz.ExecuteScalarInt32(ls_sql_pom);
                                li_nove = SqlPrikaz.ExecuteScalarInt32(ls_sql_predchozi);

                                if (li_nove == li_puvodni || (li_nove == null && li_puvodni == null))
                                {
                                    lb_ZmenenaHodnota = false;
                                }
                                else
                                {
                                    ls_puvodni = li_puvodni.ToString();
                                    ls_nove = li_nove.ToString();
                                    lb_ZmenenaHodnota = true;
                                }
                                break;
                        }

                        // A changed column is copied from the previous record into prac_pom
                        // through a subquery. If no row is updated, the delete handling stops with
                        // a DataException.
                        if (lb_ZmenenaHodnota)
                        {
                            sqlCommand = "UPDATE prac_pom SET " + lditem + " = (SELECT " + lditem + " FROM prac_postup" +
                                                                  $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}" +
                                                                  " AND platnost_od = " + SqlPrikaz.ValueToString(ld_zacatek_predchozi) + ")" +
                                                                  $" WHERE os_cislo = {osCislo} AND cislo_pom = {cisloPom}";

                            if (SqlPrikaz.ExecuteNonQuery(sqlCommand, false, null) > 0)
                            {
                                // The date and time of the change are taken once and written into
                                // the archiv row. datum also fills datum_zapisu, and the current
                                // period goes into v_obdobi.
                                ld_datum = DateTime.Today;
                                ls_cas = DateTime.Now.ToString("HH:mm:ss");

                                string ls_archiv = "INSERT INTO archiv(uzivatel, tabulka, os_cislo, cislo_pom, vyznam, stare, nove, datum, cas, v_obdobi, datum_zapisu)" +
                                    " VALUES(@uzivatel, 'prac_pom', @os_cislo, @cislo_pom, @vyznam, @stare, @nove, @datum, @cas, @v_obdobi, @datum_zapisu)";

                                var lpc_archiv = new ParametryPrikazu {
                                                                new VelmeZo("uzivatel", DbType.String, Globals.User),
                                                                new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                new VelmeZo("vyznam", DbType.String, lditem),
                                                                new VelmeZo("stare", DbType.String, ls_puvodni ?? string.Empty),
                                                                new VelmeZo("nove", DbType.String, ls_nove ?? string.Empty),
                                                                new VelmeZo("datum", DbType.DateTime, ld_datum),
                                                                new VelmeZo("cas", DbType.String, ls_cas),
                                                                new VelmeZo("v_obdobi", DbType.DateTime, Globals.AktObdobi),
                                                                new VelmeZo("datum_zapisu", DbType.DateTime, ld_datum)
                                                            };

                                SqlPrikaz.ExecuteNonQuery(ls_archiv, true, lpc_archiv);

                                // DBArch.Insert receives the same old and new texts, a where
                                // clause for the employment, and the tag ls_SqlCommand plus (1)
                                // marking this call.
                                Funkce.DBArch.Insert("prac_pom", lditem, ls_puvodni, ls_nove, $"os_cislo={osCislo} AND cislo_pom={cisloPom}",
                                    ls_SqlCommand + "(1)");

                                // A restored workplace id also restores pov_funkce in prac_pom,
                                // set to the cis_pracmist of that workplace in prac_mist.
                                if (lditem == "id_pracmist")
                                {
                                    ls_pov_funkce = SqlPrikaz.ExecuteScalarString($"SELECT cis_pracmist FROM prac_mist WHERE id_pracmist = {li_nove}", true);

                                    string ls_pomSqlCommand = "UPDATE prac_pom" +
                                                                    " SET pov_funkce=@pov_funkce" +
                                                                  " WHERE os_cislo=@os_cislo" +
                                                                    " AND cislo_pom=@cislo_pom";

                                    var lpc_parametry = new ParametryPrikazu {
                                                                   new VelmeZo("pov_funkce", DbType.String, ls_pov_funkce),
                                                                   new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                   new VelmeZo("cislo_pom", DbType.Int16, cisloPom)
                                                               };

                                    SqlPrikaz.ExecuteNonQuery(ls_pomSqlCommand, false, lpc_parametry);
                                }

                                // When a following record exists and its value differs from the
                                // restored one, that value is queued as a future change starting
                                // at the following start.
                                if (ld_zacatek_nasl != null && !(ls_nove.Trim() == ls_hodnota_nasl.Trim()) && (ls_nove != null || ls_hodnota_nasl != null))
                                {
                                    // Zápis hodnoty následujícího záznamu jako budoucí změny
                                    IDataReader lirr_id = SqlPrikaz.ExecuteReader("SELECT id FROM timer_sez WHERE tabulka = 'prac_pom' AND polozka = '" + lditem + "'");
                                    try
                                    {
                                        // An existing timer_sez id for the column is reused after
                                        // its pending change at the deleted start is removed.
                                        // Otherwise a new timer_sez row is created, with
                                        // InsertWithSerial filling the id placeholder {0}.
                                        if (lirr_id.Read())
                                        {
                                            li_id = GetNullOrData.GetInt32(lirr_id, "id").Value;

                                            sqlCommand = "DELETE FROM timer_data WHERE id = @id AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom" +
                                                                                   " AND plati_od = @ld_platnost";

                                            var lpc_parametryPrikazu = new ParametryPrikazu {
                                                                                        new VelmeZo("id", DbType.Int32, li_id),
                                                                                        new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                                        new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                                        new VelmeZo("ld_platnost", DbType.DateTime, _zacMazaneho.Value)
                                                                                    };

                                            SqlPrikaz.ExecuteNonQuery(sqlCommand, false, lpc_parametryPrikazu);
                                        }
                                        else
                                        {
                                            li_id = SqlPrikaz.InsertWithSerial("INSERT INTO timer_sez(id, tabulka, polozka, archiv) VALUES({0}, 'prac_pom', '" + lditem + "', 'a')",
                                                "timer_sez", "id", false, null);
                                        }

                                        // The zmena date is the following start when it falls on
                                        // the 1st, and otherwise the 1st of the next month. A
                                        // following start on the 15th gives zmena on the 1st of
                                        // the month after.
                                        if (ld_zacatek_nasl.Value.Day == 1)
                                        {
                                            ld_zmena = ld_zacatek_nasl.Value;
                                        }
                                        else
                                        {
                                            ld_zmena = new DateTime(ld_zacatek_nasl.Value.Year, ld_zacatek_nasl.Value.Month, 1).AddMonths(1);
                                        }

                                        // pridano is written as text: the date and the time joined
                                        // by a space.
                                        ls_pridano = DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss");

                                        // {0} in the statement is the id_budzmeny placeholder for
                                        // InsertWithSerial. provedeno and id_zmeny receive the
                                        // literals 'n' and 'M'.
                                        sqlCommand = "INSERT INTO timer_data (id_budzmeny, id, os_cislo, cislo_pom, hodnota, plati_od, zmena, uzivatel, provedeno, id_zmeny, pridano)" +
                                                     " VALUES ({0}, @id, @os_cislo, @cislo_pom, @hodnota, @plati_od, @zmena, @uzivatel, 'n', 'M', @pridano)";

                                        var lpc_timer = new ParametryPrikazu {
                                                                        new VelmeZo("id", DbType.Int32, li_id),
                                                                        new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                                                                        new VelmeZo("cislo_pom", DbType.Int16, cisloPom),
                                                                        new VelmeZo("hodnota", DbType.String, ls_hodnota_nasl),
                                                                        new VelmeZo("plati_od", DbType.DateTime, ld_zacatek_nasl),
                                                                        new VelmeZo("zmena", DbType.DateTime, ld_zmena),
                                                                        new VelmeZo("uzivatel", DbType.String, Globals.User),
                                                                        new VelmeZo("pridano", DbType.String, ls_pridano)
                                                                    };

                                        // A result of 0 from InsertWithSerial is treated as a
                                        // failed insert.
                                        if (SqlPrikaz.InsertWithSerial(sqlCommand, "timer_data", "id_budzmeny", false, lpc_timer) == 0)
                                        {
                                            throw new DataException(ItemGroup, "Nepodařilo se uložit data do tabulky timer_data", ErrCode.DataException);
                                        }
                                    }
                                    finally
                                    {
                                        if (lirr_id != null) lirr_id.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                throw new DataException(ItemGroup, "Nepodařilo se provést zápis změny do pracovního poměru, do položky '" + lditem + "'.", ErrCode.DataException);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Propagates an inserted or updated record. It identifies the record and, for inserts,
        /// works out which columns differ from the predecessor. It then either writes those columns
        /// into prac_pom at once with archive entries, or queues them in timer_data as future
        /// changes, and overwrites the same columns in later records. Finally it starts a
        /// background leave recalculation for records starting exactly at the current period.
        /// </summary>
        private void _InsertOrUpdateEnd(DataRow aRow)
        {
            DateTime? ld_cas_novy_platnost = null;
            DateTime? ld_zacatek_nasl;
            DateTime ld_datum;
            DateTime ld_zmena;
            string ls_zmena;
            string ls_hod_poc;
            string ls_nove = null;
            decimal? ldc_hodnota;
            string ls_stavajici;
            string ls_puvodni;
            string ls_temp = null;
            int? li_temp;
            string ls_SqlCommand="PracovniPostup/UpdateOrInsertEnd";
            string ls_sql;
            string sqlCommand;
            DateTime? ld_cas_datum_nastupu;
            List<string> lv_edit_columns;
            decimal? ldc_temp;
            decimal ld_os_cislo_updt = decimal.Zero;
            short ls_cis_pom_updt = -1;
            DateTime ld_platnost_od_updt = DateTime.MinValue;

            // For inserts the key comes from the row items; for updates it is read from the table,
            // because the update row may hold only the changed columns.
            if (Operation == OperationType.Insert)
            {
                ld_platnost_od_updt = aRow.GetItemValueByDbColumn<DateTime>("platnost_od", DateTime.MinValue, true);
                ld_os_cislo_updt = aRow.GetItemValueByDbColumn<decimal>("os_cislo", 0, true);
                ls_cis_pom_updt = aRow.GetItemValueByDbColumn<short>("cislo_pom", -1, true);
            }
            else if (Operation == OperationType.Update)
            {
                ls_sql = "SELECT os_cislo, cislo_pom, platnost_od FROM prac_postup WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams;

                using (var reader = SqlPrikaz.ExecuteReader(ls_sql))
                {
                    if (reader.Read())
                    {
                        ld_cas_novy_platnost = GetNullOrData.GetDateTime(reader, "platnost_od");
                        ld_platnost_od_updt = ld_cas_novy_platnost.Value;

                        ldc_temp = GetNullOrData.GetDecimal(reader, "os_cislo");
                        ld_os_cislo_updt = ldc_temp.Value;

                        ldc_temp = GetNullOrData.GetInt16(reader, "cislo_pom");
                        // cislo_pom is read as a short into the decimal? temporary and then cast
                        // back.
                        ls_cis_pom_updt = (short)ldc_temp;
                    }
                }
            }

            // Any missing key part, shown by the 0, -1 or MinValue markers, stops the row.
            if (ld_os_cislo_updt == decimal.Zero || ls_cis_pom_updt == -1 || ld_platnost_od_updt == DateTime.MinValue)
            {
                throw new RowException(aRow.RowNumber, "Nepodařilo se načíst údaje identifikující záznam.", ErrCode.DataException);
            }
           
            ls_sql = "SELECT datum_nastupu FROM prac_pom" +
                                        String.Format(" WHERE os_cislo = {0}", ld_os_cislo_updt) +
                                        String.Format(" AND cislo_pom = {0}", ls_cis_pom_updt);
            
            // Hire date of the employment. .Value requires the prac_pom row to exist, which
            // PreItemCheck verifies for inserts.
            ld_cas_datum_nastupu = SqlPrikaz.ExecuteScalarDateTime(ls_sql);
            DateTime ld_curr_datum_nastupu_updt = ld_cas_datum_nastupu.Value;

            // Columns the row carries, except the key, platnost_do and poznamka, which are not
            // propagated here.
            lv_edit_columns = (from x in aRow.Items.FindAll(x => !new[] { "os_cislo", "cislo_pom", "platnost_od", "platnost_do", "poznamka" }.Contains(x.DbColumn))
                               select x.DbColumn).ToList();

            // Při vložení se zjišťují položky odlišné od předchozího záznamu
            if (Operation == OperationType.Insert)
            {
                // Start of the record preceding the inserted one. An insert compares its stored
                // values with that record to find what actually changes.
                ls_sql = "SELECT max(platnost_od) FROM prac_postup" +
                                                $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                $" AND cislo_pom = {ls_cis_pom_updt}" +
                                                " AND platnost_od < " + SqlPrikaz.ValueToString(ld_platnost_od_updt);

                ld_cas_novy_platnost = SqlPrikaz.ExecuteScalarDateTime(ls_sql);

                foreach (var ls_mydata_col in lv_edit_columns)
                {
                    // With a predecessor, each edited column of the stored new record is compared
                    // with the predecessor's value. Without one, whether null or the fixed early
                    // sentinel date, all edited columns count as changed.
                    if (ld_cas_novy_platnost != null && ld_cas_novy_platnost != new DateTime(1900, 1, 1))
                    {
                        // The new record is read back from prac_postup, which works because the
                        // base insert has already run.
                        using (var lirr_prihlaska = SqlPrikaz.ExecuteReader("SELECT " + ls_mydata_col + " FROM prac_postup" +
                            $" WHERE os_cislo = {ld_os_cislo_updt}" +
                            $" AND cislo_pom = {ls_cis_pom_updt}" +
                            " AND platnost_od = " + SqlPrikaz.ValueToString(ld_platnost_od_updt)))
                        {
                            if (lirr_prihlaska.Read())
                            {
                                using (var lirr_prihl = SqlPrikaz.ExecuteReader("SELECT " + ls_mydata_col + " FROM prac_postup" +
                                                                               $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                                               $" AND cislo_pom = {ls_cis_pom_updt}" +
                                                                               " AND platnost_od = " + SqlPrikaz.ValueToString(ld_cas_novy_platnost)))
                                {
                                    if (lirr_prihl.Read())
                                    {
                                        // Same type split as in UpdateData: text for prac_str,
                                        // decimals for the amount and workload columns, integers
                                        // for the rest.
                                        switch (ls_mydata_col)
                                        {
                                            case "prac_str":
                                                ls_stavajici = GetNullOrData.GetString(lirr_prihlaska, ls_mydata_col, true);
                                                ls_nove = GetNullOrData.GetString(lirr_prihl, ls_mydata_col, true);

                                                if (ls_stavajici != ls_nove)
                                                {
                                                    _list_modified_columns.Add(ls_mydata_col);
                                                }
                                                break;

                                            // DECIMAL
                                            case "tarif":
                                            case "os_hodn":
                                            case "prem_cast":
                                            case "hod_uvazek":
                                            case "pripl_vedeni":
                                            case "smluv_pom_uv":
                                            case "pripl_zvlastni":
                                            case "garance_castka":
                                                ldc_temp = GetNullOrData.GetDecimal(lirr_prihlaska, ls_mydata_col);
                                                decimal? ldc_prep = GetNullOrData.GetDecimal(lirr_prihl, ls_mydata_col);

                                                if ((ldc_temp != ldc_prep))
                                                {
                                                    if ((ldc_temp != null || ldc_prep != null))
                                                    {
                                                        _list_modified_columns.Add(ls_mydata_col);
                                                    }
                                                }
                                                break;

                                            // INT
                                            default:
                                                li_temp = GetNullOrData.GetInt32(lirr_prihlaska, ls_mydata_col);
                                                int? li_prep = GetNullOrData.GetInt32(lirr_prihl, ls_mydata_col);

                                                if ((li_temp != li_prep))
                                                {
                                                    if (li_temp != null || li_prep != null)
                                                    {
                                                        _list_modified_columns.Add(ls_mydata_col);
                                                    }
                                                }
                                                break;

                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No predecessor, so every edited column is treated as modified.
                        _list_modified_columns = lv_edit_columns;
                    }
                }
            }

            // Propagation covers every update, but only those inserts starting at or after the
            // current period. Back-dated inserts change the history without touching prac_pom or
            // timer_data here.
            if (Operation == OperationType.Update || ((Operation == OperationType.Insert) && (ld_platnost_od_updt >= Globals.AktObdobi)))
            {
                if (_list_modified_columns.Count > 0)
                {
                    // Values are written straight into prac_pom when the record starts exactly at
                    // AktObdobi, or when it starts on the hire date and that date lies after
                    // AktObdobi. Other later starts go to the timer_data branch.
                    if (ld_platnost_od_updt == Globals.AktObdobi || (ld_platnost_od_updt == ld_curr_datum_nastupu_updt) && 
                        (ld_platnost_od_updt > Globals.AktObdobi))
                    {
                        // For each modified column, the current prac_pom value and the row's new
                        // value are read as text so the archive can show both.
                        foreach(var lditem in _list_modified_columns)
                        {
                            // ********************************************************
                            // Zjištění původní hodnoty v pracovním poměru
                            // ********************************************************
                            ls_sql = "SELECT "+ lditem + " FROM prac_pom" +
                                                              $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                              $" AND cislo_pom = {ls_cis_pom_updt}";
                            IDataReader lirr_cis_id = null;

                            try
                            {
                                lirr_cis_id = SqlPrikaz.ExecuteReader(ls_sql);

                                if (lirr_cis_id.Read())
                                {
                                    switch (lditem)
                                    {
                                        case "prac_str":
                                            ls_temp = GetNullOrData.GetString(lirr_cis_id, lditem, true);
                                            ls_nove = aRow.GetItemValueByDbColumn<string>(lditem, null, true);
                                            break;
                                        // DECIMAL
                                        case "tarif":
                                        case "os_hodn":
                                        case "prem_cast":
                                        case "hod_uvazek":
                                        case "pripl_vedeni":
                                        case "smluv_pom_uv":
                                        case "pripl_zvlastni":
                                        case "garance_castka":
                                            ldc_hodnota = GetNullOrData.GetDecimal(lirr_cis_id, lditem);
                                            // Decimals are converted with ValueToString and
                                            // integers with ToString, which gives an empty string
                                            // for a null int?.
                                            ls_temp = SqlPrikaz.ValueToString(ldc_hodnota);
                                            ldc_temp = aRow.GetItemValueByDbColumn<decimal?>(lditem, null, true);
                                            ls_nove = SqlPrikaz.ValueToString(ldc_temp);
                                            break;
                                        // INT
                                        default:
                                            li_temp = GetNullOrData.GetInt32(lirr_cis_id, lditem);
                                            ls_temp = li_temp.ToString();
                                            li_temp = aRow.GetItemValueByDbColumn<int?>(lditem, null, true);
                                            ls_nove = li_temp.ToString();
                                            break;
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // A read failure is rethrown as a RowException; the finally block
                                // closes and disposes the reader in either case.
                                throw new RowException(aRow.RowNumber, "Nepodařilo se zjistit původní hodnoty údajů v pracovním postupu. Zjištěná " + 
                                    "chyba: " + exc.Message, ErrCode.DataException);
                            }
                            finally
                            {
                                if (lirr_cis_id != null)
                                {
                                    if (!lirr_cis_id.IsClosed)
                                    {
                                        lirr_cis_id.Close();
                                    }
                                    lirr_cis_id.Dispose();
                                }
                            }

                            // prac_pom takes the column's value from the saved prac_postup record
                            // through a subquery, so the stored value is used rather than the
                            // row's text.
                            sqlCommand = "UPDATE prac_pom SET " + lditem + " = (SELECT " + lditem + " FROM prac_postup" +
                                                                              $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                                              $" AND cislo_pom = {ls_cis_pom_updt}" +
                                                                              " AND platnost_od = " + SqlPrikaz.ValueToString(ld_platnost_od_updt) + ")" +
                                                                              $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                                              $" AND cislo_pom = {ls_cis_pom_updt}";

                            if (SqlPrikaz.ExecuteNonQuery(sqlCommand, false, null) > 0)
                            {
                                // Each successful write is archived twice: as an archiv row with
                                // old and new text, and through DBArch.Insert tagged (2).
                                var datum = DateTime.Today;
                                var casZapisu = DateTime.Now.ToString("HH:mm:ss");
                                string lsl_query = "INSERT INTO archiv(uzivatel, tabulka, os_cislo, cislo_pom, vyznam, stare, nove, datum, cas, v_obdobi, datum_zapisu)" +
                                    " VALUES(@uzivatel, 'prac_pom', @os_cislo, @cislo_pom, @vyznam, @stare, @nove, @datum, @cas, @v_obdobi, @datum_zapisu)";

                                var lpc_archiv = new ParametryPrikazu {
                                                                new VelmeZo("uzivatel", DbType.String, Globals.User),
                                                                new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt),
                                                                new VelmeZo("vyznam", DbType.String, lditem),
                                                                new VelmeZo("stare", DbType.String, ls_temp ?? string.Empty),
                                                                new VelmeZo("nove", DbType.String, ls_nove ?? string.Empty),
                                                                new VelmeZo("datum", DbType.DateTime, datum),
                                                                new VelmeZo("cas", DbType.String, casZapisu),
                                                                new VelmeZo("v_obdobi", DbType.DateTime, Globals.AktObdobi),
                                                                new VelmeZo("datum_zapisu", DbType.DateTime, datum)
                                                            };

                                SqlPrikaz.ExecuteNonQuery(lsl_query, false, lpc_archiv);

                                Funkce.DBArch.Insert("prac_pom", lditem, ls_temp, ls_nove, $"os_cislo={ld_os_cislo_updt} AND cislo_pom={ls_cis_pom_updt}",
                                    $"{ls_SqlCommand}(2)");

                                // A new workplace id also sets pov_funkce in prac_pom to the
                                // workplace's cis_pracmist. The old pov_funkce is read first so
                                // this second change gets its own archiv row and a DBArch entry
                                // tagged (3).
                                if (lditem == "id_pracmist")
                                {
                                    int? li_id_pracmist = aRow.GetItemValueByDbColumn<int?>(lditem, null, true);

                                    ls_hod_poc = SqlPrikaz.ExecuteScalarString($"SELECT cis_pracmist FROM prac_mist WHERE id_pracmist = {li_id_pracmist}", true);

                                    ls_stavajici = SqlPrikaz.ExecuteScalarString("SELECT pov_funkce FROM prac_pom" +
                                        $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                        $" AND cislo_pom = {ls_cis_pom_updt}", true);

                                    string ls_pomSqlCommand = "UPDATE prac_pom" +
                                                                                 " SET pov_funkce = @pov_funkce" +
                                                                               " WHERE os_cislo = @os_cislo" +
                                                                                 " AND cislo_pom = @cislo_pom";

                                    var lpc_parametry = new ParametryPrikazu {
                                                                       new VelmeZo("pov_funkce", DbType.String, ls_hod_poc),
                                                                       new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                       new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt)
                                                                   };

                                    SqlPrikaz.ExecuteNonQuery(ls_pomSqlCommand, false, lpc_parametry);

                                    var lpc_archiv_pov = new ParametryPrikazu {
                                                                new VelmeZo("uzivatel", DbType.String, Globals.User),
                                                                new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt),
                                                                new VelmeZo("vyznam", DbType.String, "pov_funkce"),
                                                                new VelmeZo("stare", DbType.String, ls_stavajici ?? string.Empty),
                                                                new VelmeZo("nove", DbType.String, ls_hod_poc ?? string.Empty),
                                                                new VelmeZo("datum", DbType.DateTime, datum),
                                                                new VelmeZo("cas", DbType.String, casZapisu),
                                                                new VelmeZo("v_obdobi", DbType.DateTime, Globals.AktObdobi),
                                                                new VelmeZo("datum_zapisu", DbType.DateTime, datum)
                                                            };

                                    // The same archiv INSERT statement is reused with the
                                    // pov_funkce parameters.
                                    SqlPrikaz.ExecuteNonQuery(lsl_query, true, lpc_archiv_pov);

                                    Funkce.DBArch.Insert("prac_pom", "pov_funkce", ls_stavajici, ls_hod_poc, $"os_cislo={ld_os_cislo_updt}" +
                                        $" AND cislo_pom={ls_cis_pom_updt}", ls_SqlCommand + "(3)");
                                }
                            }
                            else
                            {
                                throw new RowException(aRow.RowNumber, "Nepodařilo se provést zápis změny položky '" + lditem + "' do pracovního poměru.", ErrCode.DataException);
                            }
                        }
                    }
                    else if (ld_platnost_od_updt > Globals.AktObdobi)
                    {   
                        // Future start: each modified column is queued in timer_data. ld_datum,
                        // computed by DateTimeExtensions.PosledniDen from the start date, is the
                        // upper bound for removing pending pov_funkce changes below.
                        ld_datum = DateTimeExtensions.PosledniDen(ld_platnost_od_updt);

                        // Uložení nové hodnot do timer_data
                        foreach (var lditem in _list_modified_columns)
                        {
                            // The new value is turned into text, and a null value stays null.
                            switch (lditem)
                            {
                                case "prac_str":
                                    ls_nove = aRow.GetItemValueByDbColumn<string>(lditem, null, true);
                                    break;
                                // DECIMAL
                                case "tarif":
                                case "os_hodn":
                                case "prem_cast":
                                case "hod_uvazek":
                                case "pripl_vedeni":
                                case "smluv_pom_uv":
                                case "pripl_zvlastni":
                                case "garance_castka":
                                    ldc_temp = aRow.GetItemValueByDbColumn<decimal?>(lditem, null, true);
                                    ls_nove = ldc_temp != null ? ldc_temp.ToString() : null;
                                    break;
                                default:
                                    li_temp = aRow.GetItemValueByDbColumn<int?>(lditem, null, true);
                                    ls_nove = li_temp != null ? ((int)li_temp).ToString() : null;
                                    break;
                            }

                            // For a workplace change, pending pov_funkce changes from the start
                            // date up to ld_datum are deleted, provided pov_funkce has a timer_sez
                            // id.
                            if (lditem == "id_pracmist")
                            {
                                li_temp = SqlPrikaz.ExecuteScalarInt32("SELECT id FROM timer_sez WHERE tabulka = 'prac_pom' AND polozka = 'pov_funkce'", 0);

                                if ((li_temp > 0))
                                {
                                    // Smazání budoucích změn pov. funkce v měsíci platnosti
                                    sqlCommand = "DELETE FROM timer_data WHERE id = @id" +
                                                                           " AND os_cislo = @os_cislo" +
                                                                           " AND cislo_pom = @cislo_pom" +
                                                                           " AND plati_od >= @ld_platnost" +
                                                                           " AND plati_od <= @ld_konec_platnosti";

                                    var lpc_parametryPrikazu = new ParametryPrikazu { 
                                                                                    new VelmeZo("id", DbType.Int32, li_temp),
                                                                                    new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                                    new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt),
                                                                                    new VelmeZo("ld_platnost", DbType.DateTime, ld_platnost_od_updt),
                                                                                    new VelmeZo("ld_konec_platnosti", DbType.DateTime, ld_datum)
                                                                                };

                                    SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);

                                }
                            }
                            
                            // A column without a timer_sez entry gets a new one. For an existing
                            // entry, any pending change at the same start is deleted first, so
                            // repeating an update replaces its change instead of adding a second
                            // one.
                            li_temp = SqlPrikaz.ExecuteScalarInt32("SELECT id FROM timer_sez" +
                                                            " WHERE tabulka = 'prac_pom' AND polozka = '" + lditem + "'", 0);
                            
                            var lpc_parametryPrikazu1 = new ParametryPrikazu();

                            if (li_temp == 0)
                            {
                                sqlCommand = "INSERT INTO timer_sez (id, tabulka, polozka, archiv) VALUES ({0}, 'prac_pom', @polozka, 'a')";
                                lpc_parametryPrikazu1.Add(new VelmeZo("polozka", DbType.String, lditem));
                                li_temp = SqlPrikaz.InsertWithSerial(sqlCommand, "timer_sez", "id", ref lpc_parametryPrikazu1, true);
                            }
                            else
                            {
                                sqlCommand = "DELETE FROM timer_data WHERE id = @id AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom" +
                                                                       " AND plati_od = @ld_platnost";

                                var lpc_parametryPrikazu = new ParametryPrikazu { 
                                                                                new VelmeZo("id", DbType.Int32, li_temp),
                                                                                new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                                new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt),
                                                                                new VelmeZo("ld_platnost", DbType.DateTime, ld_platnost_od_updt)
                                                                            };

                                SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);
                            }

                            // Same zmena rule as in _DeleteEnd: a start on the 1st is used as it
                            // is, while a start on the 10th gives the 1st of the next month.
                            if (ld_platnost_od_updt.Day == 1)
                            {
                                ld_zmena = ld_platnost_od_updt;
                            }
                            else
                            {
                                ld_zmena = new DateTime(ld_platnost_od_updt.Year, ld_platnost_od_updt.Month, 1);
                                ld_zmena = ld_zmena.AddMonths(1);
                            }

                            var linr_cas = DateTime.Now;
                            ls_zmena = linr_cas.ToString("yyyy-MM-dd HH:mm:ss");

                            // {{0}} in the interpolated string produces a literal {0}, the
                            // placeholder that InsertWithSerial fills with the new id_budzmeny.
                            // The other values are embedded as SQL text through ValueToString.
                            sqlCommand = "INSERT INTO timer_data (id_budzmeny, id, os_cislo, cislo_pom, hodnota, plati_od, zmena, uzivatel, provedeno, id_zmeny, pridano)" +
                                     $" VALUES ({{0}}, {li_temp}, {ld_os_cislo_updt}, {ls_cis_pom_updt}, {SqlPrikaz.ValueToString(ls_nove)}," +
                                     $" {SqlPrikaz.ValueToString(ld_platnost_od_updt)}, {SqlPrikaz.ValueToString(ld_zmena)}," +
                                     $" {SqlPrikaz.ValueToString(Globals.User)}, 'n','M', '{ls_zmena}')";

                            try
                            {
                                if (SqlPrikaz.InsertWithSerial(sqlCommand, "timer_data", "id_budzmeny", true, null) == 0)
                                {
                                    throw new RowException(aRow.RowNumber, "Nepodařilo se provést zápis budoucí změny pro agendu pracovního poměru.", ErrCode.DataException);
                                }
                            }
                            catch (Exception exc)
                            {
                                // The catch also catches the RowException thrown just above, so
                                // every failure surfaces with the message marked (1) plus the
                                // original text.
                                throw new RowException(aRow.RowNumber, "Nepodařilo se provést zápis budoucí změny pro agendu pracovního poměru. (1) Zjištěná chyba: " + exc.Message + ".", ErrCode.DataException);
                            }
                        }
                    }

                    // For records starting at or after the current period with changed columns,
                    // the later history is aligned. When a later record exists, its pending
                    // changes for those columns from its start onward are deleted. The columns in
                    // every record starting at or after it are then overwritten with this row's
                    // values.
                    if ((Operation == OperationType.Insert || Operation == OperationType.Update) && ld_platnost_od_updt >= Globals.AktObdobi && _list_modified_columns.Count > 0)
                    {
                            // **********************************************
                            // *** Zjištění začátku dalšího záznamu
                            // **********************************************

                            {
                                // The next record is the first one starting after this one;
                                // nothing happens when there is none.
                                ld_zacatek_nasl = SqlPrikaz.ExecuteScalarDateTime("SELECT min(platnost_od) FROM prac_postup" +
                                                                                $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                                                $" and cislo_pom = {ls_cis_pom_updt}" +
                                                                                " AND platnost_od > " + SqlPrikaz.ValueToString(ld_platnost_od_updt));

                                if (ld_zacatek_nasl != null && ld_zacatek_nasl > ld_platnost_od_updt)
                                {
                                    foreach (var lditem in _list_modified_columns)
                                    {
                                        li_temp = SqlPrikaz.ExecuteScalarInt32("SELECT id FROM timer_sez" +
                                                                          " WHERE tabulka = 'prac_pom' AND polozka = '" + lditem + "'", 0);

                                        // Pending changes exist only for columns that have a
                                        // timer_sez id; columns without one go straight to the
                                        // overwrite.
                                        if ((li_temp > 0))
                                        {
                                            // Mazání budoucí zmeny.
                                            sqlCommand = "DELETE FROM timer_data" +
                                                                                    " WHERE os_cislo = @os_cislo" +
                                                                                    " and cislo_pom = @cislo_pom" +
                                                                                    " and plati_od >= @ld_zacatek_nasl" +
                                                                                    " and id = @ll_budoucizmena_id";

                                            var lpc_parametryPrikazu = new ParametryPrikazu {
                                                                                        new VelmeZo("os_cislo", DbType.Decimal, ld_os_cislo_updt),
                                                                                        new VelmeZo("cislo_pom", DbType.Int16, ls_cis_pom_updt),
                                                                                        new VelmeZo("ld_zacatek_nasl", DbType.DateTime, ld_zacatek_nasl),
                                                                                        new VelmeZo("ll_budoucizmena_id", DbType.Int32, li_temp)
                                                                                    };

                                            SqlPrikaz.ExecuteNonQuery(sqlCommand, ref lpc_parametryPrikazu, true);
                                        }

                                        switch (lditem)
                                        {
                                            case "prac_str":
                                                // ls_puvodni is built as the SQL text of the new
                                                // value: ValueToString for text and decimals, plain
                                                // ToString for integers.
                                                ls_puvodni = SqlPrikaz.ValueToString(aRow.GetItemValueByDbColumn<string>(lditem, null, true));
                                                break;
                                            // DECIMAL
                                            case "tarif":
                                            case "os_hodn":
                                            case "prem_cast":
                                            case "hod_uvazek":
                                            case "pripl_vedeni":
                                            case "smluv_pom_uv":
                                            case "pripl_zvlastni":
                                            case "garance_castka":
                                                ldc_temp = aRow.GetItemValueByDbColumn<decimal?>(lditem, null, true);
                                                ls_puvodni = SqlPrikaz.ValueToString(ldc_temp != null ? ldc_temp.ToString() : null);
                                                break;
                                            // INT
                                            default:
                                                li_temp = aRow.GetItemValueByDbColumn<int?>(lditem, null, true);
                                                ls_puvodni = li_temp != null ? ((int)li_temp).ToString() : null;
                                                break;
                                        }
                                        
                                        // Overwrites the column in every record starting at or
                                        // after the next start. A tarif changed in a record from
                                        // the 1st also replaces the tarif of all records that
                                        // follow it.
                                        SqlPrikaz.ExecuteNonQuery("UPDATE prac_postup SET " + lditem + " = " + ls_puvodni +
                                                                    $" WHERE os_cislo = {ld_os_cislo_updt}" +
                                                                    $" AND cislo_pom = {ls_cis_pom_updt}" +
                                                                    " AND platnost_od >= " + SqlPrikaz.ValueToString(ld_zacatek_nasl), true, null);
                                    }
                                }
                            }
                    }
                }
            }
            
            // A record starting exactly at the current period triggers a background leave
            // recalculation for the employment on every insert. On an update, it does so only when
            // a workload column was checked.
            if (Operation == OperationType.Insert || Operation == OperationType.Update)
            {
                if (ld_platnost_od_updt == Globals.AktObdobi)
                {
                    if (Operation == OperationType.Insert || _zmenaUvazku)
                    {
                        // Přepočet dovolené na pozadí
                        int id_podniku = SqlPrikaz.ExecuteScalarInt32($"SELECT id_podniku FROM pracovnici WHERE os_cislo = {ld_os_cislo_updt}", 0);

                        // The task is started with a command string naming PrepocetDovolene,
                        // os_cislo and cislo_pom, together with the id_podniku read from
                        // pracovnici, which falls back to 0 when there is no match.
                        var backgroundTasks = new BackgroundTasks.BackgroundTasks();
                        var response = backgroundTasks.RunTask($"/BTNAME PrepocetDovolene /OS_CISLO {ld_os_cislo_updt} /CISLO_POM {ls_cis_pom_updt}", id_podniku);

                        // Only a task that reports ProcessedError with a message is logged, as a
                        // warning in the Windows Application event log under a fixed source, which
                        // is created first if it does not exist. No exception is thrown, so a
                        // failed recalculation does not stop the write.
                        if (response.Status == BGTaskStatus.ProcessedError && !string.IsNullOrEmpty(response.Message))
                        {
                            string source = "AlriDor: DataAPI";
                            if (!EventLog.SourceExists(source))
                            {
                                EventLog.CreateEventSource(source, "Application");
                            }
                            EventLog.WriteEntry(source, response.Message, EventLogEntryType.Warning);
                        }
                    }
                }
            }
        }

        private void _Update() { }

        private void _Insert() { }

        #endregion
    }
}
