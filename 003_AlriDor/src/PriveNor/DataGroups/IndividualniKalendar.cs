/*
 * Reads and writes per-day rows of indiv_kal_dny, each linked through cis_rozvrhu to an indiv_kal
 * header found by OsCislo and CisloPom. RowCheck looks up that header, adds its id to the row as
 * the CisRozvrhu item and rejects a day that already exists under it. InsertData reuses that item:
 * it creates a header with a serial cis_rozvrhu when none was found, then inserts the day.
 * UpdateData and DeleteData first require the search condition to match exactly one day across the
 * joined tables, then act on it by cis_rozvrhu and kal_den.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    class IndividualniKalendar : DataWrite
    {
        private APIType _APIType;

        public IndividualniKalendar(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            IsPseudoItemGroup = true;
            CanBeDelete = true;
        }

        public override string ItemGroup => "IndividualniKalendar";
        public override List<string> KeyColumns => new List<string>() { };
        public override List<string> SerialColumns => new List<string>() { };
        public override List<string> InitialValues => new List<string>() { };
        public override List<string> NoUpdateColumns => new List<string>() { "os_cislo", "cislo_pom", "kal_den" };

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // The PocetHodin limits are inclusive at both ends: 1 and 24 pass, while 0.5 and 24.5
            // fail.
            int lMinPocetHodin = 1;
            int lMaxPocetHodin = 24;
            if (aItem.ItemName == "CisloPom")
            {
                decimal lOsCislo = aRow.GetItemValue<decimal>("OsCislo");
                // A missing CisloPom is validated as -1.
                short lCisloPom = aItem.GetValue<short>(-1);
                Pickslist.PracovniPomer lPickslist = new Pickslist.PracovniPomer();
                lPickslist.CheckValidity(aRow, lOsCislo, lCisloPom);
            }
            else if (aItem.ItemName == "ZacatekSmeny")
            {
                string lZacatekSmeny = aItem.GetValue<string>();
                // A null start time skips the check entirely.
                if (lZacatekSmeny != null)
                {
                    try
                    {
                        // Each failed test throws a plain Exception that the catch turns into one
                        // ItemException. A wrong length, a non-numeric part and an out-of-range
                        // part therefore all give the same message. For example, "0730" passes
                        // (hour 07, minute 30), "2400" fails on hour 24, "0760" fails on minute 60
                        // and "730" fails on length.
                        if (lZacatekSmeny.Length != 4)
                        {
                            throw new Exception();
                        }
                        Int16 lHodina = Convert.ToInt16(lZacatekSmeny.Substring(0, 2));
                        if (lHodina < 0 || lHodina > 23)
                        {
                            throw new Exception();
                        }
                        Int16 lMinuta = Convert.ToInt16(lZacatekSmeny.Substring(2, 2));
                        if (lMinuta < 0 || lMinuta > 59)
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        throw new ItemException(aItem, "Hodnota není ve formátu 'hhmm'.", ErrCode.DataException);
                    }

                }
            }
            else if (aItem.ItemName == "PocetHodin")
            {
                decimal? lPocetHodin = aItem.GetValue<decimal?>();
                // A null value passes the check.
                if (lPocetHodin != null && (lPocetHodin < lMinPocetHodin || lPocetHodin > lMaxPocetHodin))
                {
                    throw new ItemException(aItem, "Hodnota musí být v rozmezí 1 až 24.", ErrCode.DataException);
                }
            }
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // Columns are selected by the database names of the read items, and those items may
            // come from either table of the join.
            string lQColumns = string.Join(",", ReadItems.Select(x => x.DbColumn));
            string lCommand = "SELECT " + lQColumns + " FROM indiv_kal, indiv_kal_dny WHERE indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu";
            if (IsSearchCondition)
            {
                // The search condition is appended as parameterless SQL text after the join
                // condition.
                lCommand += " AND " + SearchCondition.SQlWhereClauseWithoutParams;
            }

            DataTable lDataTable = SqlPrikaz.ExecuteCommand(lCommand);
            // Result columns are renamed from database column names to item names.
            foreach (DataColumn col in lDataTable.Columns)
            {
                string lItemName = ReadItems.Where(x => x.DbColumn == col.ColumnName).FirstOrDefault().ItemName;
                col.ColumnName = lItemName;
            }

            return lDataTable;
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            base.RowCheck(aRow);

            decimal lOsCislo = aRow.GetItemValue<decimal>("OsCislo");
            short lCisloPom = aRow.GetItemValue<short>("CisloPom", -1);
            DateTime lDatum = aRow.GetItemValue<DateTime>("Den");

            // Finds the header for this person and relationship, looking up a missing CisloPom as
            // -1. The result is null when no header exists yet.
            short? lCisRozvrhu = SqlPrikaz.ExecuteScalarInt16(string.Format("SELECT cis_rozvrhu FROM indiv_kal WHERE os_cislo = {0} AND cislo_pom = {1}", lOsCislo, lCisloPom));
            DataParser lDataParser = new DataParser(_APIType, AreNotPseudoItems);
            // The found id, or null, is added to the row as the CisRozvrhu item, so InsertData can
            // reuse it without querying again.
            Item lCisRozvrhuItem = lDataParser.GetItemExtra(ItemGroup, "CisRozvrhu", "indiv_kal_dny", "cis_rozvrhu", DbType.Int16, lCisRozvrhu, aRow.RowNumber);
            aRow.Items.Add(lCisRozvrhuItem);

            // The duplicate-day check runs only when a header was found; without one the check is
            // skipped.
            if (lCisRozvrhu.HasValue && SqlPrikaz.ExecuteScalarInt32(string.Format("SELECT count(kal_den) FROM indiv_kal_dny WHERE cis_rozvrhu = {0} AND kal_den = {1}", lCisRozvrhu, SqlPrikaz.ValueToString(lDatum)), 0) > 0)
            {
                throw new RowException(aRow.RowNumber, string.Format("V databázi již existuje záznam s údaji: OsCislo = {0}, CisloPom = {1}, Den = {2}.", lOsCislo, lCisloPom, lDatum.ToString("yyyy-MM-dd")), ErrCode.DataException);
            }
        }

        protected override int InsertData(InputData.DataRow aRow)
        {
            decimal lOsCislo = aRow.GetItemValue<decimal>("OsCislo");
            short lCisloPom = aRow.GetItemValue<short>("CisloPom", -1);
            DateTime lDatum = aRow.GetItemValue<DateTime>("Den");
            string lSmena = aRow.GetItemValue<string>("Smena");
            decimal? lPocetHodin = aRow.GetItemValue<decimal?>("PocetHodin");
            string lZacatekSmeny = aRow.GetItemValue<string>("ZacatekSmeny");
            // Reads the CisRozvrhu item added in RowCheck; null means no header was found.
            short? lCisRozvrhu = aRow.GetItemValue<short?>("CisRozvrhu", null, false);

            if (!lCisRozvrhu.HasValue)
            {
                // cis_rozvrhu is not a parameter here. The command keeps a {0} placeholder,
                // InsertWithSerial receives the table and serial column names, and its result
                // becomes the new header id. typ is always 9.
                string lCommand = "INSERT INTO indiv_kal (cis_rozvrhu, os_cislo, cislo_pom, typ) VALUES ({0}, @os_cislo, @cislo_pom, @typ)";
                ParametryPrikazu lPars = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", lOsCislo, DbType.Decimal),
                    new VelmeZo("cislo_pom", lCisloPom, DbType.Int16),
                    new VelmeZo("typ", 9, DbType.Int16)
                };

                lCisRozvrhu = (short)SqlPrikaz.InsertWithSerial(lCommand, "indiv_kal", "cis_rozvrhu", ref lPars);
            }

            // The day row is inserted under the found or newly created header id.
            string lQDny = "INSERT INTO indiv_kal_dny (cis_rozvrhu, kal_den, smena, pocet_hodin, zac_sm) VALUES (@cis_rozvrhu, @kal_den, @smena, @pocet_hodin, @zac_sm)";
            ParametryPrikazu lParsDny = new ParametryPrikazu()
            {
                new VelmeZo("cis_rozvrhu", lCisRozvrhu, DbType.Int16),
                new VelmeZo("kal_den", lDatum, DbType.DateTime),
                new VelmeZo("smena", lSmena, DbType.String),
                new VelmeZo("pocet_hodin", lPocetHodin, DbType.Decimal),
                new VelmeZo("zac_sm", lZacatekSmeny, DbType.String)
            };

            // Returns what ExecuteNonQuery reports for the day insert alone; the header insert's
            // result is not added to it.
            return SqlPrikaz.ExecuteNonQuery(lQDny, ref lParsDny);
        }

        protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            short? lCisRozvrhu = null;
            DateTime? lKalDen = null;
            int lReturn = 0;

            // The lookup must match exactly one day: reading a second row raises an error before
            // anything is changed.
            using (IDataReader lDataReaderFind = SqlPrikaz.ExecuteReader("SELECT indiv_kal_dny.cis_rozvrhu, indiv_kal_dny.kal_den FROM indiv_kal, indiv_kal_dny WHERE indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu AND " + SearchCondition.SQlWhereClauseWithoutParams))
            {
                short lRowIndex = 1;
                while (lDataReaderFind.Read())
                {
                    if (lRowIndex > 1)
                    {
                        throw new DataException(ItemGroup, "Při operaci UPDATE může vyhledávací podmínka ovlivnit pouze jeden záznam. JsonSearchCriteria: " + SearchCondition.JsonSearchCondition + ".", ErrCode.DataException);
                    }
                    lCisRozvrhu = GetNullOrData.GetInt16(lDataReaderFind, "cis_rozvrhu");
                    lKalDen = GetNullOrData.GetDateTime(lDataReaderFind, "kal_den");
                    lRowIndex++;
                }
            }

            // With no match both values stay null and 0 is returned without any update.
            if (lCisRozvrhu.HasValue && lKalDen.HasValue)
            {
                // Only described, non-pseudo items become SET columns; if none remain, 0 is
                // returned.
                List<Item> lExistItems = aRow.Items.FindAll(x => x.ExistDescriptionOfItem && !x.Pseudo);

                if (lExistItems.Count == 0)
                {
                    return lReturn;
                }


                ParametryPrikazu lPars = new ParametryPrikazu();
                foreach (Item item in lExistItems)
                {
                    if (!item.Pseudo)
                    {
                        SqlPrikaz.AddInParametr(lPars, item.DbColumn, item.DbType, item.DbValue);
                    }
                }
                // Each item becomes col=@col with a parameter of the same name, e.g. items smena
                // and pocet_hodin give "SET smena=@smena, pocet_hodin=@pocet_hodin". The target
                // row is chosen by the found cis_rozvrhu and kal_den, not by the search condition
                // again.
                lReturn = SqlPrikaz.ExecuteNonQuery("UPDATE indiv_kal_dny SET " + string.Join(", ", lExistItems.Select(x => x.DbColumn + "=@" + x.DbColumn)) + string.Format(" WHERE cis_rozvrhu = {0} AND kal_den = {1}", lCisRozvrhu, SqlPrikaz.ValueToString(lKalDen)), ref lPars);
            }

            return lReturn;
        }

        protected override int DeleteData(SearchCondition aSearchCondition)
        {
            short? lCisRozvrhu = null;
            DateTime? lKalDen = null;
            int lReturn = 0;

            // The same single-match rule as in UpdateData applies here.
            using (IDataReader lDataReaderFind = SqlPrikaz.ExecuteReader("SELECT indiv_kal_dny.cis_rozvrhu, indiv_kal_dny.kal_den FROM indiv_kal, indiv_kal_dny WHERE indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu AND " + SearchCondition.SQlWhereClauseWithoutParams))
            {
                short lRowIndex = 1;
                while (lDataReaderFind.Read())
                {
                    if (lRowIndex > 1)
                    {
                        throw new DataException(ItemGroup, "Při operaci DELETE může vyhledávací podmínka smazat pouze jeden záznam. JsonSearchCriteria: " + SearchCondition.JsonSearchCondition + ".", ErrCode.DataException);
                    }
                    lCisRozvrhu = GetNullOrData.GetInt16(lDataReaderFind, "cis_rozvrhu");
                    lKalDen = GetNullOrData.GetDateTime(lDataReaderFind, "kal_den");
                    lRowIndex++;
                }
            }


            // No match returns 0; otherwise only the indiv_kal_dny row is deleted and the
            // indiv_kal header remains.
            if (lCisRozvrhu.HasValue && lKalDen.HasValue)
            {
                lReturn = SqlPrikaz.ExecuteNonQuery(string.Format("DELETE FROM indiv_kal_dny WHERE cis_rozvrhu = {0} AND kal_den = {1}", lCisRozvrhu, SqlPrikaz.ValueToString(lKalDen)));
            }

            return lReturn;
        }
    }
}
