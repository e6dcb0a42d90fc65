/*
 * List option of states 0 to 3 whose PersonalNumbers turns the chosen states into a WHERE clause
 * on pracovnici and returns the matching os_cislo values. Each employee row is read once, so
 * matching several chosen states gives no duplicates. Dates are compared with DateTime.Today as it
 * is at the first read, and the result is then cached on the instance.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.Options
{
    public class EvidStavZam : OptionEmployees
    {
        /// <summary>
        /// Null until the first PersonalNumbers read; later reads return this same list, even if
        /// JsonValue has changed since.
        /// </summary>
        private List<decimal> _personalNumbers;
        public override List<object> AllowedValues
        {
            get
            {
                // GetListValues rejects any other number, so each parsed state selects exactly one
                // of the four branches below.
                return new List<object>
                {
                    0, 1, 2, 3
                };
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.Number;
            }
        }

        public override bool IsListOfValues
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return "EvidStavZam";
            }
        }

        public override List<decimal> PersonalNumbers
        {
            get
            {
                string selectStatement = @"SELECT z.os_cislo FROM pracovnici z WHERE";
                // Lze zadat více parametrů najednou -> filtrují se pracovníci, kteří vyhovují některému ze zadaných stavů.
                if (_personalNumbers == null)
                {
                    _personalNumbers = new List<decimal>();
                    // The list holds at least one valid state, because splitting any non-null text
                    // yields an element, so at least one branch runs and the WHERE keyword never
                    // ends the statement.
                    var lStates = GetListValues<int>();

                    var whereStatement = "";
                    // State 0 needs both the entry and the exit date on or before today; an exit
                    // date equal to today also satisfies state 1.
                    if (lStates.Contains(0))
                    {
                        // Pracovníci, co již nepracují.
                        if (whereStatement.Length > 0)
                        {
                            whereStatement += " OR";
                        }

                        whereStatement +=
                            " (z.datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Today) + " AND z.datum_vystupu <= " + SqlPrikaz.ValueToString(DateTime.Today) + ")";
                    }

                    if (lStates.Contains(1))
                    {
                        // Pracovníci v evidenci.
                        if (whereStatement.Length > 0)
                        {
                            whereStatement += " OR";
                        }

                        whereStatement +=
                            " (z.datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Today) + " AND (z.datum_vystupu >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR z.datum_vystupu IS NULL))";
                    }

                    // State 2 is state 1 minus employees with an absence covering today whose
                    // ciselnik row has ind_abs '3' and whose zpet_propl is not 's'; the subquery
                    // is correlated on os_cislo.
                    if (lStates.Contains(2))
                    {
                        // Od nástupu

                        if (whereStatement.Length > 0)
                        {
                            whereStatement += " OR";
                        }
                        whereStatement += " (z.datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Today) + " AND (z.datum_vystupu >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR z.datum_vystupu IS NULL)) AND z.os_cislo NOT IN ( SELECT a.os_cislo FROM absence a, ciselnik c WHERE a.kod = c.kod AND z.os_cislo = a.os_cislo AND c.ind_abs = '3' AND (a.zpet_propl <> 's' OR a.zpet_propl IS Null) AND a.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Today) + " AND (a.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR a.dat_do IS NULL))";
                    }

                    // State 3 is the same absence subquery without the employment test. Its clause
                    // is not parenthesized, so combining relies on AND binding tighter than OR:
                    // states 2 and 3 give (state 2 test AND NOT IN) OR IN.
                    if (lStates.Contains(3))
                    {
                        // Pracovníci na MD.
                        if (whereStatement.Length > 0)
                        {
                            whereStatement += " OR";
                        }

                        whereStatement += " z.os_cislo IN ( SELECT a.os_cislo FROM absence a, ciselnik c WHERE a.kod = c.kod AND z.os_cislo = a.os_cislo AND c.ind_abs = '3' AND (a.zpet_propl <> 's' OR a.zpet_propl IS Null) AND a.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Today) + " AND (a.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR a.dat_do IS NULL))";
                    }

                    if (whereStatement.Length > 0)
                    {
                        selectStatement += whereStatement;
                    }

                    // The finally block closes and disposes the reader even when ExecuteReader or
                    // a read throws; a reader that was never opened stays null and is skipped.
                    IDataReader reader = null;
                    try
                    {
                        reader = SqlPrikaz.ExecuteReader(selectStatement);
                        while (reader.Read())
                        {
                            var lPersonalNumber = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                            _personalNumbers.Add(lPersonalNumber);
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
                // Runs on every read, so the returned list always holds at least one element: a
                // single 0 when the query found no rows.
                if (_personalNumbers.Count == 0)
                {
                    _personalNumbers.Add(0);
                }
                return _personalNumbers;
            }
        }
    }
}
