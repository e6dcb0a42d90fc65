/*
 * Builds a one-row table holding a computed report for one OsCislo, CisloPom and period, taken
 * from JsonOptions values rather than from a search condition. GetData refuses any search
 * condition and reads the three options. It runs the DochazkaD4 calculation steps in a fixed
 * sequence, copies their results into a ResultD4 object and stores that object in the Data column.
 * The period runs from the Obdobi date to the date PosledniDen returns for it.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;

namespace AlriDor.PriveNor.DataGroups
{
    public class Dochazka2024 : DataRead
    {
        public Dochazka2024(APIType aAPIType) : base(aAPIType)
        {
            // Only these option names are accepted for GetData, and the search-condition error
            // message lists the same names.
            AllowedOptionsForGetData = new List<string>
            {
                "OsCislo",
                "CisloPom",
                "Obdobi"
            };
        }

        public override string ItemGroup => "Dochazka2024";

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="aIgnoreSQLSearchCondition">nepoužito</param>
        /// <returns></returns>
        /// <exception cref="DataException"></exception>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // příprava tabulky s daty:
            //  OsCislo   - u pozitivních výkazů
            //  CisloPom  - u pozitivních výkazů
            //  Obdobi    - u pozitivních výkazů
            //  Data      - samotný výkaz, serializovaný struct ResultD4:
            //      Data          - DataPoDnech.Dny
            //      Sumy          - DataPoDnech.Sumy
            //      Rekapitulace  - Rekapitulace
            //      Chyby         - GetChyby


            if (IsSearchCondition)
            {
                // The message is built from AllowedOptionsForGetData, so it stays in step with the
                // list set in the constructor.
                throw new DataException(ItemGroup, "Pro tuto skupinu údajů nelze zadat vyhledávací podmínku. Vyhledávané údaje musí být předány v parametru JsonOptions: " + string.Join(", ", AllowedOptionsForGetData) + ".", ErrCode.DataException);
            }

            // Data is typed object so that the whole ResultD4 instance can sit in one cell instead
            // of being split into columns.
            DataTable lReturn = new DataTable(ItemGroup)
            {
                Columns =
                {
                    { "OsCislo", typeof(decimal) },
                    { "CisloPom", typeof(decimal) },
                    { "Obdobi", typeof(DateTime) },
                    { "Data", typeof(object) },
                }
            };

            // A missing OsCislo or CisloPom falls back to -1, and that value is passed on
            // unchanged to DochazkaD4.
            decimal lOsCislo = Options.GetOptionValue<decimal>("OsCislo", -1M);
            short lCisloPom = Options.GetOptionValue<short>("CisloPom", -1);
            DateTime lObdobiOd = Options.GetOptionValue<DateTime>("Obdobi", DateTime.MinValue, true);
            // The end date comes from the start date, so a caller supplies only Obdobi.
            DateTime lObdobiDo = lObdobiOd.PosledniDen();

            // postup zpracování kopíruje volání RekapZiskejData (včetně nevyužitých částí):
            DochazkaD4 lDochazkaD4 = new DochazkaD4(lOsCislo, lCisloPom, lObdobiOd, lObdobiDo);
            // ResultD4 is created before the calculation runs, but its fields are assigned only
            // after every step below has finished.
            ResultD4 lResultD4 = new ResultD4(lDochazkaD4);
            lDochazkaD4.LoadParametrsZamData(true, false);
            lDochazkaD4.PrestavkyDoIntervaluProZobrazeni = true;   // tj. že se do datasetu budou načítat nulové záznamy z tabulky DOCHADKA_PRESTAVKY
            lDochazkaD4.Prepare();
            lDochazkaD4.DataPoDnechFill();
            lDochazkaD4.PrescasySumyVypocet();
            lDochazkaD4.SvatkySumyVypocet();
            lDochazkaD4.CreateRekapitulaci();
            lDochazkaD4.CreateRekapitulaciPriplatku();
            // GetAndSaveMeziVypocty runs only when AutGenerovaniOdpracDobySettings.Aplikovat is
            // set and DchCistyVykazD4 finds no record for this person between DatOd and DatDo. In
            // every other case ZpracOdpracDobuAPrescasy runs instead, so exactly one of the two
            // runs.
            if (lDochazkaD4.AutGenerovaniOdpracDobySettings.Aplikovat && !new DchCistyVykazD4(lDochazkaD4.OsCislo, lDochazkaD4.CisloPom).AnyExists(lDochazkaD4.DatOd, lDochazkaD4.DatDo))
            {
                lDochazkaD4.GetAndSaveMeziVypocty();
            }
            else
            {
                List<Dch_SumaceD4> lDchSumE = null;
                lDochazkaD4.ZpracOdpracDobuAPrescasy(ref lDchSumE);
            }
            lResultD4.Data = lDochazkaD4.DataPoDnech.Dny;
            lResultD4.Sumy = lDochazkaD4.DataPoDnech.Sumy;
            lResultD4.Rekapitulace = lDochazkaD4.Rekapitulace;
            lResultD4.RekapitulacePriplatku = lDochazkaD4.RekapitulacePriplatku;
            lResultD4.Chyby = lDochazkaD4.GetChyby();


            // The row takes its values from DochazkaD4, not from the raw options, and Obdobi is
            // stored as DatOd.
            DataRow drD4 = lReturn.NewRow();
            drD4["OsCislo"] = lDochazkaD4.OsCislo;
            drD4["CisloPom"] = lDochazkaD4.CisloPom;
            drD4["Obdobi"] = lDochazkaD4.DatOd;
            drD4["Data"] = lResultD4;
            lReturn.Rows.Add(drD4);

            return lReturn;

        }
    }
}
