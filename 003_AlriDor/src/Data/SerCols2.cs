/*
 * Hands out serial numbers from the serial_cols2 table, whose rows hold a table name, a column
 * name and a reserved number nextval2. NextVal asks CurVal for the current value: the highest
 * nextval2 for the pair or, when there is none, the largest value already in the real column. It
 * adds al_Nums and tries to insert that number, and a failing insert leads to another attempt, up
 * to 16 in all. Serial_Reset removes all rows of a pair, which makes the next CurVal fall back to
 * the real column's maximum.
 */
using System;
using AlriDor.Diagnostics;

namespace AlriDor.Data
{
    /// <summary>
    /// Třídy pro získání dalších serial hodnot.
    /// Slouží pro snadné vygenerování nového serial pomocí tabulky serial_cols2.
    /// </summary>
    public class SerCols2
    {
        public static bool Serial_Reset(string as_TabName, string as_ColName, bool dbarch = true)
        {
            // Names are not null-checked here; any failure of the DELETE is swallowed and reported
            // only as false.
            as_TabName = as_TabName.Trim().ToLower();
            as_ColName = as_ColName.Trim().ToLower();

            var ret = false;
            try
            {
                SqlPrikaz.ExecuteNonQuery(" DELETE FROM serial_cols2 "
                  + "  WHERE tabname = " + SqlPrikaz.ValueToString(as_TabName)
                  + "  AND colname = " + SqlPrikaz.ValueToString(as_ColName), dbarch);
                ret = true;
            }
            catch (Exception) { }

            return ret;
        }

        public static int NextVal(string as_TabName, string as_ColName, int al_Nums, bool dbarch = true)
        {
            int acval;
            //
            // Opakovaně se zjistí poslední použité číslo a zkusí se vložit další do serial_cols2.
            // Úspěšný INSERT číslo rezervuje; při chybě se jde na další pokus.
            //

            int iPocetPokusu = 0;
            bool lb_OK = false;
            bool lb_deleteFromSerial = false;
            bool vycistit_serial = false;

            if (string.IsNullOrEmpty(as_TabName))
            {
                return -1;
            }
            as_TabName = as_TabName.Trim().ToLower();

            if (string.IsNullOrEmpty(as_ColName))
            {
                return -1;
            }
            as_ColName = as_ColName.Trim().ToLower();

            do
            {
                // For example, a highest nextval2 of 40 with al_Nums 1 tries 41; with no usable
                // serial_cols2 rows and a column maximum of 57 it tries 58.
                acval = CurVal(as_TabName, as_ColName, ref lb_deleteFromSerial) + al_Nums;

                string sqlPrikaz = " INSERT INTO serial_cols2 (tabname, colname, nextval2) "
                  + " VALUES (" + SqlPrikaz.ValueToString(as_TabName) + ", " + SqlPrikaz.ValueToString(as_ColName) + ", " + SqlPrikaz.ValueToString(acval) + ")";

                lb_OK = false;
                try
                {
                    SqlPrikaz.ExecuteNonQuery(sqlPrikaz, dbarch);
                    lb_OK = true;

                    // Pokud hodnota v tabulce již existuje, serial_cols2 se vyčistí a zkusí se to znovu.
                    int maxVal = SqlPrikaz.ExecuteScalar<int>("select count(" + as_ColName + ") FROM " + as_TabName + " WHERE " + as_ColName + " = " + acval.ToString());
                    if (maxVal > 0)
                    {
                        if (vycistit_serial == false) // aby se to nezacyklilo pokud je v tabulce stale nejake vetsi cislo..
                        {
                            // The flag limits the reset to once per call. After it the next round
                            // starts from the column maximum, and a later hit keeps lb_OK true and
                            // returns the value.
                            vycistit_serial = true;
                            Serial_Reset(as_TabName, as_ColName, dbarch);
                            lb_OK = false;
                        }
                    }
                }
                catch (Exception) { }

                if (lb_OK == true)
                {
                    // Rows below the new number are removed only when the pair already had rows,
                    // leaving the newly inserted row as the pair's highest.
                    if (lb_deleteFromSerial == true)
                    {
                        SqlPrikaz.ExecuteNonQuery(" DELETE FROM serial_cols2 "
                          + " WHERE tabname = " + SqlPrikaz.ValueToString(as_TabName)
                          + " AND colname = " + SqlPrikaz.ValueToString(as_ColName)
                          + " AND nextval2 < " + SqlPrikaz.ValueToString(acval), dbarch);
                    }

                    return acval;
                }

                iPocetPokusu++;

                of_RandSleep();
            } while (iPocetPokusu <= 15);

            // After 16 failed attempts the pair is reset, and a number computed from the column
            // maximum is returned without an inserted row.
            Serial_Reset(as_TabName, as_ColName, dbarch);
            acval = CurVal(as_TabName, as_ColName, ref lb_deleteFromSerial) + al_Nums;

            return acval;
        }

        private static int CurVal(string as_TabName, string as_ColName, ref bool ab_deleteFromSerial)
        {
            int ic_val = 0;
            int icount = 0;

            if (string.IsNullOrEmpty(as_TabName))
            {
                return -1;
            }
            as_TabName = as_TabName.Trim().ToLower();

            if (string.IsNullOrEmpty(as_ColName))
            {
                return -1;
            }
            as_ColName = as_ColName.Trim().ToLower();

            bool bfind = false;

            using (System.Data.IDataReader rtab = SqlPrikaz.ExecuteReader(
                "SELECT max(nextval2), count(*) FROM serial_cols2 WHERE tabname =" + SqlPrikaz.ValueToString(as_TabName) +
                " AND colname = " + SqlPrikaz.ValueToString(as_ColName)))
            {
                if (rtab.Read())
                {
                    ic_val = GetNullOrData.GetInt32(rtab, 0, -1);
                    icount = GetNullOrData.GetInt32(rtab, 1, -1);
                    bfind = true;
                }

                if (!rtab.IsClosed)
                {
                    rtab.Close();
                }
            }

            // No row, or a max below 1, means serial_cols2 has nothing usable. The real column's
            // maximum is then used, and icount is zeroed so NextVal deletes nothing afterwards.
            if (bfind == false || ic_val < 1)
            {
                icount = 0;
                ic_val = SelectMax(as_TabName, as_ColName);
            }

            ab_deleteFromSerial = (icount > 0);

            return ic_val;
        }

        private static int SelectMax(string tabulka, string sloupec)
        {
            int iResult = 0;

            string sqlPrikaz = "select max(" + sloupec + ") from " + tabulka;
            object pom = SqlPrikaz.ExecuteScalar(sqlPrikaz);

            // An empty table gives DBNull from max, so counting starts at 0 and the first serial
            // equals al_Nums.
            if (pom != DBNull.Value)
            {
                iResult = Convert.ToInt32(pom);
            }

            return iResult;
        }

        public static void of_RandSleep()
        {
            Random rnd = new Random(300);
            int sleeptime = rnd.Next(200, 500);
        }
    }
}
