/*
 * Builds piecewise linear payout curves from curve headers joined to their definition points and
 * caches the result as one DataTable. The table is built on first use. PrepocetKrivkou maps an
 * input value through a curve by taking the last point at or below the input, then adding slope
 * times distance to that point's Y.
 */
using AlriDor.Data;
using System;
using System.Data;

namespace AlriDor.Hodnoceni
{
    public class VyplatniKrivky
    {
        /// <summary>
        /// Cached curve table, filled by naplnVyplatniKrivky when the cache key is empty. Assigning
        /// it replaces the cached table.
        /// </summary>
        public DataTable bufferVyplatniKrivky
        {
            get
            {
                object cached = CacheInfo.GetItemFromCache("bufferVyplatniKrivky");

                if (cached == null)
                {
                    cached = naplnVyplatniKrivky();
                    CacheInfo.AddItemToCache("bufferVyplatniKrivky", cached);
                }
                return (DataTable)cached;
            }
            set
            {
                CacheInfo.AddItemToCache("bufferVyplatniKrivky", value);
            }
        }             

        public VyplatniKrivky()
        {

        }

        /// <summary>
        /// Produces, for each curve, one row per point with the X, Y (hodnotaQ) and slope
        /// (hodnotaK) of the segment that starts there.
        /// </summary>
        public DataTable naplnVyplatniKrivky()
        {
            string SqlCommand = " SELECT k.id,k.cislo,k.nazev,k.popis,k.typ,d.sx,d.sy,d.smernice";
            SqlCommand = SqlCommand + " FROM hz_cis_krivek k, hz_def_krivek d";
            SqlCommand = SqlCommand + " WHERE k.id = d.idp ";
            SqlCommand = SqlCommand + " ORDER BY k.typ,k.id,d.sx";

            DataTable dtZaloha = new DataTable();
            DataTable dt = new DataTable();

            dtZaloha = SqlPrikaz.ExecuteCommand(SqlCommand, true);

            dt.Columns.Add("idKrivky", typeof(Int32));
            dt.Columns.Add("hodnotaX", typeof(Int32));
            dt.Columns.Add("hodnotaK", typeof(Decimal));
            dt.Columns.Add("hodnotaQ", typeof(Int32));

            // Only curve ids 1 to 999 are looked up. Ids outside that range are not put in the
            // result.
            for (int cnt = 1; cnt < 1000; cnt++)
            {
                int predch = 0;
                int px = 0;
                int py = 0;
                DataRow[] dataRows = dtZaloha.Select("id = " + cnt.ToString());

                int pid = dataRows.Length;

                if (pid >= 1)
                {
                    // Walks the points from last to first, so px and py hold the following point.
                    // A missing slope is filled in on the source rows: the last point gets 0, and
                    // each earlier point gets (py - y) / (px - x), or -9998 when px is not greater
                    // than x. For example, (0,0) followed by (10,50) gives 5.
                    for (int i = pid - 1; i >= 0; i--)
                    {
                        predch++;
                        int x = GetNullOrData.GetInt32(dataRows[i]["sx"], 0);
                        int y = GetNullOrData.GetInt32(dataRows[i]["sy"], 0);

                        Decimal? smernice = GetNullOrData.GetDecimal(dataRows[i]["smernice"]);

                        if (predch == 1)
                        {
                            if (!smernice.HasValue)
                            {
                                dataRows[i]["smernice"] = 0;
                            }
                        }
                        else
                        {
                            Decimal kx = -9998;
                            if (((decimal)px - (decimal)x) > 0)
                            {
                                kx = (((decimal)py - (decimal)y) / ((decimal)px - (decimal)x));
                            }
                            if (!smernice.HasValue)
                            {
                                dataRows[i]["smernice"] = kx;
                            }
                        }
                        px = x;
                        py = y;
                    }

                    // Before a curve's first point, a row with X -999999, slope 0 and Y 0 is
                    // inserted. Inputs below the first point therefore evaluate to 0.
                    predch = 0;
                    foreach (DataRow dataRow in dataRows)
                    {
                        predch++;
                        if (predch == 1)
                        {
                            DataRow drq = dt.NewRow();

                            drq["idKrivky"] = cnt;
                            drq["hodnotaX"] = -999999;
                            drq["hodnotaK"] = 0;
                            drq["hodnotaQ"] = 0;
                            dt.Rows.Add(drq);
                        }
                        DataRow dr = dt.NewRow();


                        dr["idKrivky"] = cnt;
                        dr["hodnotaX"] = GetNullOrData.GetInt32(dataRow["sx"], 0);
                        dr["hodnotaK"] = GetNullOrData.GetDecimal(dataRow["smernice"]);
                        dr["hodnotaQ"] = GetNullOrData.GetInt32(dataRow["sy"], 0);
                        dt.Rows.Add(dr);
                    }
                }
            }
            return dt;
        }


        /// <summary>
        /// Selects the curve's rows whose X is at or below the input and uses the last one. The
        /// rows were added in the order of the curve's points. With the points above and input 4,
        /// the row is X 0, Q 0, K 5, giving (4 - 0) * 5 + 0 = 20. Curve numbers of 0 or below
        /// return 0.
        /// </summary>
        public Decimal PrepocetKrivkou(int parKrivka, double parVstup)
        {
            Decimal tmpVstup = Convert.ToDecimal(parVstup);
            DataRow[] dataRow = bufferVyplatniKrivky.Select("idKrivky = " + parKrivka.ToString() +
                                                             " and hodnotaX <= " + SqlPrikaz.ValueToString(tmpVstup));
            if (parKrivka > 0)
            {
                int X = GetNullOrData.GetInt32(dataRow[dataRow.Length - 1]["hodnotaX"], 0);
                int Q = GetNullOrData.GetInt32(dataRow[dataRow.Length - 1]["hodnotaQ"], 0);
                Decimal TQ = GetNullOrData.GetDecimal(dataRow[dataRow.Length - 1]["hodnotaK"], 0);
                return ((tmpVstup - X) * TQ + Q);
            }
            else
            {
                return 0;
            }
        }

    }         
}   
