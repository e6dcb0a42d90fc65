/*
 * Builds a shift schedule table in code instead of the base query. It takes the employments
 * (os_cislo, cislo_pom) from prac_pom, filtered by the search condition if one is given. For each
 * employment, Funkce.PracdnySvatky returns the days between the DatumOd and DatumDo options, and
 * each day becomes one row with its length, start and holiday flag. The search condition may only
 * narrow the employments, and both date options are required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using DataRow = AlriDor.PriveNor.InputData.DataRow;

namespace AlriDor.PriveNor.DataGroups
{
    public class RozvrhySmen : DataRead
    {
        private APIType _APIType;

        public RozvrhySmen(APIType aAPIType) : base(aAPIType)
        {
            this._APIType = aAPIType;
            // Only the two date options are accepted for reading this group.
            base.AllowedOptionsForGetData = new List<string>() { "DatumOd", "DatumDo" };
        }

        public override string ItemGroup => "RozvrhySmen";

        protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // The table is named after the item group and built by hand, so its column types are
            // set here: Zacatek is Int16 and stays DBNull when a day has no start, and Svatek
            // holds "a" or "n".
            System.Data.DataTable dT = new System.Data.DataTable(this.ItemGroup);
            dT.Columns.Add("OsCislo", typeof(decimal));
            dT.Columns.Add("CisloPom", typeof(Int16));
            dT.Columns.Add("Datum", typeof(DateTime));
            dT.Columns.Add("Delka", typeof(decimal));
            dT.Columns.Add("Zacatek", typeof(Int16));
            dT.Columns.Add("Svatek", typeof(string));

            //Parmetr musí být Options + pokud je tam SQLcondition, pak by mel omezit os.cisla zamestnance a pomocne smeny, presneji rozvrhy smen
            if (SearchCondition.ItemList.FirstOrDefault(aa => aa.ItemName == "Datum") != null)
            {
                throw new Exception("Ve vyhledávací podmínce pro operaci SELECT nesmí být datum. Použijte OPTION DatumOd a DatumDo");
            }
            if (SearchCondition.ItemList.FirstOrDefault(aa => aa.ItemName == "Delka") != null)
            {
                throw new Exception("Ve vyhledávací podmínce pro operaci SELECT nesmí být 'Delka'");
            }
            if (SearchCondition.ItemList.FirstOrDefault(aa => aa.ItemName == "Zacatek") != null)
            {
                throw new Exception("Ve vyhledávací podmínce pro operaci SELECT nesmí být 'Zacatek'");
            }
            if (SearchCondition.ItemList.FirstOrDefault(aa => aa.ItemName == "Svatek") != null)
            {
                throw new Exception("Ve vyhledávací podmínce pro operaci SELECT nesmí být 'Svatek'");
            }

            Options.DatumOd datumOdOption = (Options.DatumOd)Options.GetOption("DatumOd", false);
            Options.DatumDo datumDoOption = (Options.DatumDo)Options.GetOption("DatumDo", false);
            // Both bounds are required, because PracdnySvatky is called with an explicit range for
            // every employment.
            if (datumOdOption == null || datumDoOption == null)
            {
                throw new Exception("Ve vyhledávací podmínce pro operaci SELECT musí být uvedeny OPTION DatumOd a DatumDo");
            }

            string cmd = "select os_cislo, cislo_pom from prac_pom ";
            // The where clause is taken without parameters and put straight after prac_pom, so any
            // condition columns must exist in that table.
            if (!string.IsNullOrEmpty(SearchCondition.SQlWhereClauseWithoutParams))
            {
                cmd += " where " + SearchCondition.SQlWhereClauseWithoutParams;
            }

            // The sort makes the output come out grouped by employee and then by employment
            // number.
            cmd += " order by os_cislo, cislo_pom ";

            // zde ziskam seznam pracovnich pomeru serazeny podle os. cisla a cisla pomeru
            List<Tuple<decimal, Int16>> aStrPracresaSvatku = new List<Tuple<decimal, Int16>>();
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    // A null os_cislo or cislo_pom is read as 0.
                    Tuple<decimal, Int16> aRec = Tuple.Create(
                        AlriDor.Data.GetNullOrData.GetDecimal(dr, 0, 0),
                        AlriDor.Data.GetNullOrData.GetInt16(dr, 1, 0));
                    aStrPracresaSvatku.Add(aRec);
                }
            }

            DateTime paDatumOd = datumOdOption.GetValue<DateTime>();
            DateTime paDatumDo = datumDoOption.GetValue<DateTime>();
            // PracdnySvatky is called once per employment, so the run time grows with the number
            // of employments times the length of the range.
            foreach (Tuple<decimal, short> aPracovniSvatekRow in aStrPracresaSvatku)
            {
                Funkce.StrPracdnySvatky ppPracAneSv = Funkce.PracdnySvatky.Get(aPracovniSvatekRow.Item1,
                    aPracovniSvatekRow.Item2, paDatumOd, paDatumDo);
                // An employment for which PracdnySvatky returns no day list adds no rows.
                if (ppPracAneSv.Ddny != null)
                {
                    for (int i = 0; i < ppPracAneSv.Ddny.Count; i++)
                    {
                        System.Data.DataRow dataRow = dT.Rows.Add();
                        dataRow["OsCislo"] = aPracovniSvatekRow.Item1;
                        dataRow["CisloPom"] = aPracovniSvatekRow.Item2;
                        dataRow["Datum"] = ppPracAneSv.Ddny[i].Datum;
                        // A day with no length gets 0.
                        dataRow["Delka"] = ppPracAneSv.Ddny[i].Delka ?? 0;
                        if (ppPracAneSv.Ddny[i].Zacatek != null)
                        {
                            dataRow["Zacatek"] = ppPracAneSv.Ddny[i].Zacatek;
                        }
                        dataRow["Svatek"] = ppPracAneSv.Ddny[i].Svatek ? "a" : "n";
                    }
                }
            }
            // If no employment matches, the result is an empty table that still has all six
            // columns.
            return dT;
        }
    }
}
