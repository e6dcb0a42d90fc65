/*
 * Holds four item-group definitions: three for the DataWrite base and one for DataRead.
 * RodinniPrislusnici and RodinniPrislusniciSlevy validate single items in ItemCheck.
 * RodinniPrislusniciSlevy also runs a row-level RowCheck after the base one. That check queries
 * rod_prisl_slevy so the rows for one id_rod_prisl have no overlapping validity ranges.
 * SkupinyStredisek only declares its columns. SluzCestyCiselnikStravovaniZahranicni reads its rows
 * from SlcCisZemi.Select and renames two columns when they are requested.
 */
using AlriDor.PriveNor.Pickslist;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace AlriDor.PriveNor.DataGroups
{
    public class RodinniPrislusnici : DataWrite
    {
        #region Constructors

        public RodinniPrislusnici(APIType aAPIType)
            : base(aAPIType)
        {
        }
        #endregion Constructors

        #region Properties

        public override System.String ItemGroup
        {
            get
            {
                return "RodinniPrislusnici";
            }
        }
        #endregion Properties


        public override List<string> InitialValues
        {
            get
            {
                // Each row of this group starts from this one initial value, narok_pd = 'n'.
                return new System.Collections.Generic.List<System.String>() { "narok_pd='n'" };
            }
        }

        public override List<string> KeyColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { };
            }
        }

        public override List<string> NoUpdateColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "os_cislo", "id_rod_prisl" };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "id_rod_prisl" };
            }
        }

        /// <summary>
        /// Built fresh on every read. RodneCislo becomes mandatory only while
        /// Globals.RAActive("DANOVKA") returns true; otherwise the list is empty.
        /// </summary>
        public override List<string> MandatoryItems
        {
            get
            {
                List<string> mIt = new List<string>();
                if (Globals.RAActive("DANOVKA"))
                {
                    mIt.Add("RodneCislo");
                }
                return mIt;
            }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "psc")
            {
                var check = new Psc();
                check.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "st_prisl")
            {
                var check = new StPrisl(StPrisl.CodeType.NumericCode);
                check.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "narok_pd")
            {
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "a", "n" });
                check.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "sleva_sp")
            {
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "a", "n" });
                check.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "vyrizovana_od")
            {
                // The value is read with DateTime.MinValue passed as the fallback. MinValue has
                // Day 1, so an item that falls back to it passes this first-day check.
                DateTime dt = Data.GetNullOrData.GetDateTime(aItem.DbValue, DateTime.MinValue);
                if (dt.Day != 1)
                {
                    throw new ItemException(aItem, @"Nesprávně vyplněný údaj. Údaj musí být vyplněn prvním dnem období.", ErrCode.DataException);
                }
            }
            else if (aItem.DbColumn == "vyrizovana_do")
            {
                DateTime dt = Data.GetNullOrData.GetDateTime(aItem.DbValue, DateTime.MinValue);
                // A date is the last day of its month exactly when the next day is day 1. For
                // example, the 30th of a 30-day month plus one day gives day 1 and passes, while
                // the 15th gives the 16th and fails.
                if (dt.AddDays(1).Day != 1)
                {
                    throw new ItemException(aItem, @"Nesprávně vyplněný údaj. Údaj musí být vyplněn posledním dnem období.", ErrCode.DataException);
                }
            }
        }
    }

    public class RodinniPrislusniciSlevy : DataWrite
    {
        #region Constructors

        public RodinniPrislusniciSlevy(APIType aAPIType)
            : base(aAPIType)
        {
            // Stored again here beside the value passed to the base constructor.
            this._APIType = aAPIType;
        }
        #endregion Constructors

        #region Fields

        private APIType _APIType;
        #endregion Fields

        #region Properties

        public override System.String ItemGroup
        {
            get
            {
                return "RodinniPrislusniciSlevy";
            }
        }
        #endregion Properties


        public override List<string> InitialValues
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() {};
            }
        }

        public override List<string> KeyColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() {};
            }
        }

        public override List<string> NoUpdateColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "id_rod_prisl"};
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() {};
            }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "sleva")
            {
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "a", "n", "z" });
                check.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "id_rod_prisl")
            {
                // Looks up rod_prisl by the given id, using 0 when the value cannot be read, and
                // rejects the item if no row there carries that id.
                int idRodPrisl = Data.GetNullOrData.GetInt32(aItem.DbValue, 0);
                if (Data.SqlPrikaz.ExecuteScalarInt16($"SELECT count(id_rod_prisl) FROM rod_prisl WHERE id_rod_prisl = {idRodPrisl}", 0) == 0)
                {
                    throw new ItemException(aItem, "Ve struktuře s rodinnými příslušníky neexistuje referenční hodnota '" + aItem.ItemName + "'.", ErrCode.DataException);
                }
            }
        }

        /// <summary>
        /// The base checks run first. This method then adds three rules for the whole row: a
        /// missing order field when sleva is a or z, a reversed date range, and an overlap with
        /// other ranges of the same id_rod_prisl.
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {
            base.RowCheck(aRow);

            SearchCondition pSearchCondition = SearchCondition;
 
            // Unlike the other fields, id_rod_prisl is taken by DbColumn alone, without the group,
            // table and search condition.
            int id_rod_prisl = (int)Data.GetNullOrData.GetInt32(aRow.GetItemByDbColumn("id_rod_prisl")?.DbValue);
            DateTime? sleva_od = Data.GetNullOrData.GetDateTime((aRow.GetItem(ItemGroup, Table, "sleva_od", pSearchCondition))?.DbValue);
            DateTime? sleva_do = Data.GetNullOrData.GetDateTime((aRow.GetItem(ItemGroup, Table, "sleva_do", pSearchCondition))?.DbValue);
            string sleva = Data.GetNullOrData.GetString((aRow.GetItem(ItemGroup, Table, "sleva", pSearchCondition))?.DbValue);
            short? poradi = Data.GetNullOrData.GetInt16((aRow.GetItem(ItemGroup, Table, "poradi", pSearchCondition))?.DbValue);

            if (sleva == "a" || sleva == "z")
            {
                // The order is required only when sleva_do is open or later than the fixed cutoff
                // in the code, and only when Zakaznik.IsSR() is false.
                if (!poradi.HasValue && (sleva_do == null || sleva_do > new DateTime(2015, 1, 1)) && !Zakaznik.IsSR())
                {
                    throw new RowException(aRow.RowNumber, "Nevyplněné pořadí dítěte. Pořadí dítěte je povinný údaj pro řádky, na které je zadaná sleva spadající do roku 2015.", ErrCode.DataException);
                }
            }

            // Both dates are nullable, so when either is missing the lifted comparison is false
            // and the check passes.
            if (sleva_od > sleva_do)
            {
                throw new RowException(aRow.RowNumber, "Chybné datum platnosti bonusů. Chybně zadané rozmezí - platnost od je větší než platnost do!", ErrCode.DataException);
            }

            // This is the usual interval-overlap test, with a null bound on a stored row treated
            // as open. For example, a stored range of days 1–10 and a new range of days 5–15 meet
            // both conditions (10 >= 5 and 1 <= 15), so the count is 1 and the row is rejected.
            string sql = $"SELECT COUNT(id_rod_prisl) FROM rod_prisl_slevy WHERE id_rod_prisl = {id_rod_prisl}" +
                " AND (sleva_do >= " + Data.SqlPrikaz.ValueToString(sleva_od) + " OR sleva_do IS NULL) AND (sleva_od <= " + Data.SqlPrikaz.ValueToString(sleva_do) + " OR sleva_od IS NULL)";

            // On update, the row being changed would match itself. The search condition is negated
            // to leave it out of the overlap count.
            if (Operation == OperationType.Update)
            {
                sql += " AND NOT (" + pSearchCondition.SQlWhereClauseWithoutParams + ")";
            }
            if (Data.SqlPrikaz.ExecuteScalarInt16(sql, 0) > 0)
            {
                throw new RowException(aRow.RowNumber, "Chybné datum platnosti bonusů. Chybně zadané rozmezí - platnost se překrývá s jinou platností!", ErrCode.DataException);
            }
        }
    }

    /// <summary>
    /// Declares columns only: skup_str is the key and is also excluded from updates. There is no
    /// serial column and no item check.
    /// </summary>
    public class SkupinyStredisek : DataWrite
    {
        #region Constructors

        public SkupinyStredisek(APIType aAPIType)
            : base(aAPIType)
        {
        }
        #endregion Constructors

        #region Properties

        public override System.Collections.Generic.List<System.String> InitialValues
        {
            get
            {
                return new System.Collections.Generic.List<System.String>();
            }
        }
        public override System.String ItemGroup
        {
            get
            {
                return "SkupinyStredisek";
            }
        }

        public override System.Collections.Generic.List<System.String> KeyColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "skup_str" };
            }
        }

        public override System.Collections.Generic.List<string> NoUpdateColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "skup_str" };
            }
        }

        public override System.Collections.Generic.List<System.String> SerialColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { };
            }
        }
        #endregion Properties
    }

    class SluzCestyCiselnikStravovaniZahranicni : DataRead
    {
        #region Fields

        private APIType _APIType;
        #endregion Fields

        #region Constructors

        public SluzCestyCiselnikStravovaniZahranicni(APIType aAPIType)
            : base(aAPIType)
        {
            _APIType = aAPIType;
        }
        #endregion Constructors

        #region Properties

        public override System.String ItemGroup
        {
            get
            {
                return "SluzCestyCiselnikStravovaniZahranicni";
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// The aIgnoreSQLSearchCondition flag is not used here; the whole result of
        /// SlcCisZemi.Select is returned.
        /// </summary>
        protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            System.Data.DataTable dt = AlriDor.Sluzebky.SlcCisZemi.Select();
            // The renames happen in place on the returned table, and only for columns present
            // among ReadItems. A column that is not requested keeps its lower-case database name.
            if (ReadItems.FindIndex(a => a.DbColumn == "zeme") > -1) {
                dt.Columns["zeme"].ColumnName = "Zeme";
            }
            if (ReadItems.FindIndex(a => a.DbColumn == "zeme_display") > -1)
            {
                dt.Columns["zeme_display"].ColumnName = "ZemeDisplay";
            }

            
            return dt;
            
        }
        #endregion Methods
    }
}
