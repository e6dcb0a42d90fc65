/*
 * Caches per-day calendar rows by month and calendar parameters, and sums them into working and
 * holiday day counts and hours. The range Get splits the range into calendar months and adds up
 * each month's result. The monthly Get searches _buffer and, on a miss, loads the whole month
 * through PracdnySvatky.Get before searching again. Reset empties the cache, so later calls reload
 * from the calendar.
 */
using System;
using System.Linq;
using AlriDor.Data;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky
{
    [Author("AB", "2.5.2013")]
    public class PlanovanyFond
    {
        /// <summary>
        /// Holds one row per calendar day, keyed by month start (obdobi) with typ_kal, smena, zu
        /// and hu. It lives as long as this instance.
        /// </summary>
        DataTable _buffer;

        public PlanovanyFond()
        {
            _buffer = new DataTable();
            _buffer.Columns.Add("obdobi", typeof(DateTime));

            _buffer.Columns.Add("datum", typeof(DateTime));
            _buffer.Columns.Add("typ_kal", typeof(int));
            _buffer.Columns.Add("smena", typeof(int));
            _buffer.Columns.Add("hu", typeof(decimal));
            _buffer.Columns.Add("zu", typeof(decimal));

            _buffer.Columns.Add("zacatek", typeof(int));
            _buffer.Columns.Add("delka", typeof(int));
            _buffer.Columns.Add("svatek", typeof(bool));

        }

        public void Reset()
        {
            _buffer.Clear();
        }

        public StrPracdnySvatky Get(DateTime aod, DateTime ado, Nullable<short> atypKal, Nullable<short> asmena, Nullable<decimal> azakUvazek, Nullable<decimal> ahodUvazek)
        {
            StrPracdnySvatky strPracdnySvatky = new StrPracdnySvatky();
            // Both ends are cut back to the first of their month so the loop visits every month
            // touched. For example, 15 January to 3 March visits 1 January, 1 February and 1
            // March. Each month is counted whole, because only aprvni decides which days are
            // selected.
            DateTime prvniden = new DateTime(aod.Year, aod.Month, 1);
            DateTime dod = new DateTime(ado.Year, ado.Month, 1);

            for (; prvniden <= dod; prvniden = prvniden.AddMonths(1))
            {
                StrPracdnySvatky spMesic = Get(aod, ado, prvniden, atypKal, asmena, azakUvazek, ahodUvazek);
                // Monthly results are added together with the + operator of StrPracdnySvatky.
                strPracdnySvatky += spMesic;
            }
            return strPracdnySvatky;
        }

        public StrPracdnySvatky Get(DateTime aod, DateTime ado, DateTime aprvni, Nullable<short> atypKal, Nullable<short> asmena, Nullable<decimal> azakUvazek, Nullable<decimal> ahodUvazek)
        {
            // A null shift is treated as 0 here and in _nacti_kalendar, so the filter matches the
            // rows that were stored.
            if (asmena == null)
            {
                asmena = 0;
            }
            StrPracdnySvatky strPracdnySvatky = new StrPracdnySvatky();

            // This filter must match exactly the values written by _nacti_kalendar. The month
            // start is written as an ISO date literal between # signs.
            DataRow[] drws = _buffer.Select("obdobi=#" + aprvni.Date.ToString("s") + "# and typ_kal=" + atypKal.ToString() +
                        " and smena=" + asmena.ToString() +
                        " and zu=" + azakUvazek.ToString() +
                        " and hu=" + ahodUvazek.ToString()
                        );
            // On a miss the month is loaded and searched again. If the calendar returns no days,
            // drws stays empty, the result is all zeros, and the next call reloads the month.
            if (drws.Length == 0)
            {
                _nacti_kalendar(aod, ado, aprvni, atypKal, asmena, azakUvazek, ahodUvazek);
                drws = _buffer.Select("obdobi=#" + aprvni.Date.ToString("s") + "# and typ_kal=" + atypKal.ToString() +
                        " and smena=" + asmena.ToString() +
                        " and zu=" + azakUvazek.ToString() +
                        " and hu=" + ahodUvazek.ToString()
                        );
            }


            short pracd = 0, svatd = 0;
            int pracdelka = 0, svatdelka = 0;

            foreach (var drw in drws)
            {
                bool bSvatek = false;
                // Days with a null delka are counted neither as working days nor as holidays.
                if (drw["delka"] != DBNull.Value)
                {
                    int delka = Convert.ToInt32(drw["delka"]);
                    if (drw["svatek"] != DBNull.Value)
                    {
                        bSvatek = Convert.ToBoolean(drw["svatek"]) ? true : false;
                    }
                    if (bSvatek)
                    {
                        svatdelka += delka;
                        svatd++;
                    }
                    else
                    {
                        pracdelka += delka;
                        pracd++;
                    }

                }



            }

            strPracdnySvatky.Prac = pracd;
            strPracdnySvatky.Svat = svatd;
            // Integer division truncates the summed minutes to whole hours. For example, 930 gives
            // 15, and 470 gives 7.
            strPracdnySvatky.Prhod = pracdelka / 60;
            strPracdnySvatky.Svhod = svatdelka / 60;

            return strPracdnySvatky;
        }

        void _nacti_kalendar(DateTime aod, DateTime ado, DateTime aprvni, Nullable<short> atypKal, Nullable<short> asmena, Nullable<decimal> azakUvazek, Nullable<decimal> ahodUvazek)
        {
            if (asmena == null)
            {
                asmena = 0;
            }

            // Always fetches the full month, from aprvni to its last day.
            StrPracdnySvatky retVal = PracdnySvatky.Get(aprvni, aprvni.PosledniDen(),
                                         atypKal, asmena, azakUvazek, ahodUvazek);


            for (int i = 0; i < retVal.Ddny.Count; i++)
            {
                DataRow drw = _buffer.Rows.Add();
                drw["obdobi"] = aprvni;
                drw["datum"] = retVal.Ddny[i].Datum;
                drw["typ_kal"] = atypKal;
                drw["smena"] = asmena;
                drw["hu"] = ahodUvazek;
                drw["zu"] = azakUvazek;

                // A null start is stored as 0.
                drw["zacatek"] = AlriDor.Data.GetNullOrData.GetInt32(retVal.Ddny[i].Zacatek, 0);
                drw["delka"] = AlriDor.Data.GetNullOrData.GetInt32((object)retVal.Ddny[i].Delka);
                drw["svatek"] = retVal.Ddny[i].Svatek ? true : false;

            }




        }
    }
}
