/*
 * Stores pomucky units as rows of univ_cisel marked with id 10. Reads are filtered to id = 10, and
 * new rows get id=10 as an initial value. Cislo and Jednotka are listed as non-pseudo items, and
 * cislo cannot be updated. ItemCheck rejects a Cislo that already exists among the id 10 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PomuckyJednotky : DataWrite
    {
        public PomuckyJednotky(APIType aAPIType) : base(aAPIType)
        {
            SetTable("univ_cisel");
        }

        public override List<string> KeyColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> SerialColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> InitialValues
        {
            get { return new List<string> { "id=10" }; }
        }
        public override string ItemGroup
        {
            get { return "PomuckyJednotky"; }
        }

        public override List<string> NoUpdateColumns
        {
            get { return new List<string> { "cislo" }; }
        }


        public override List<string> AreNotPseudoItems
        {
            get { return new List<string> { "Cislo", "Jednotka" }; }
        }

        protected override void PreGetData()
        {
            this.Options.AddSQLCondition("id = 10");
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Cislo")
            {
                // The id = 10 filter limits the duplicate test to unit rows, so equal numbers in
                // other parts of univ_cisel do not count.
                string sqlCheckInsert = "SELECT count(id) FROM univ_cisel WHERE id = 10 AND cislo = @cislo";
                ParametryPrikazu pars = new ParametryPrikazu() { new VelmeZo("cislo", DbType.String, aItem.GetValue<string>("")) };
                int pocet;
                // The count comes back as text and is trimmed and parsed. A null or unparsable
                // result is treated as no duplicate.
                if (int.TryParse(SqlPrikaz.ExecuteScalarString(sqlCheckInsert, pars)?.Trim(), out pocet) && pocet > 0)
                {
                    throw new ItemException(aItem, "Číslo jednotky již existuje.", ErrCode.DataException);
                }
            }
        }
    }
}
