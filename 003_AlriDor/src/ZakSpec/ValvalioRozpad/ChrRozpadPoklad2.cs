/*
 * Builds the weekly table for one employee and relation over seven days from the given start.
 * Attendance hours and approval state come from chr_podklad, split minutes from chr_rozpad, and a
 * derived row shows hours not yet split. GetData calls _getPodklad and _getRozpady, compares them
 * day by day, and returns rows in the order attendance, unsplit hours, splits, approval. Columns
 * D1 to D7 are filled by DayOfWeek from Monday to Sunday, not by offset from the start, so the
 * start must be a Monday for each column to match one queried day. Durations are kept as the
 * TimeOfDay of a DateTime based on ImplDate().
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace AlriDor.ZakSpec.ValvalioRozpad
{
    /// <summary>
    /// Podklad pro tabulku rozpadu
    /// </summary>
    public class ChrRozpadPoklad2
    {
        private decimal _os_cislo;
        private short _cislo_pom;
        /// <summary>
        /// Both week bounds go into an inclusive between in each query. _tyden_do is six days after
        /// _tyden_od.
        /// </summary>
        private DateTime _tyden_od;
        private DateTime _tyden_do;

        public ChrRozpadPoklad2(decimal os_cislo, short cislo_pom, DateTime zac_tydne)
        {
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            _tyden_od = zac_tydne;
            _tyden_do = zac_tydne.AddDays(6);
        }

        public List<ChrRozpadPokladItem2> GetData()
        {
            // Podklad je naplněn v následujicím pořadí: Docházka, Nevykázáno, Rozpady, Stav schválení

            var ret = new List<ChrRozpadPokladItem2>();

            var pod = _getPodklad();
            var hodiny = pod.Item1;
            hodiny.Text = WebControlHelperProxy.ZmenaTextu("[%Hodiny z docházky%]");

            var schvalni = pod.Item2;
            schvalni.Text = WebControlHelperProxy.ZmenaTextu("[%Stav schválení docházky%]");

            var rozpady = _getRozpady();

            var nesk_hod = new ChrRozpadPokladItem2();
            nesk_hod.TypZaznamu = ChrTypZaznamuProDen.NevykazaneHodiny;
            nesk_hod.Text = WebControlHelperProxy.ZmenaTextu("[%Nevykázané hodiny%]");

            Type type = typeof(ChrRozpadPokladItem2);
            // For each day i, reflection reads property D{i} from the attendance row and from
            // every split row. Only their time-of-day parts are used and summed.
            for (int i = 1; i <= 7; i++)
            {
                PropertyInfo datumPI = type.GetProperty($"D{i}");
                var fondProTentoDen = ((DateTime)datumPI.GetValue(hodiny)).TimeOfDay;
                TimeSpan rozpad = default(TimeSpan);
                foreach (ChrRozpadPokladItem2 r in rozpady)
                {
                    var rozpadProTentoDen = ((DateTime)datumPI.GetValue(r)).TimeOfDay;
                    rozpad += rozpadProTentoDen;
                }

                // Both totals are truncated to whole minutes before subtracting. Example:
                // attendance of 480 minutes and splits of 300 and 240 give -60, so D{i}Z gets "-"
                // and D{i} shows 1:00. With only the 300-minute split the difference is 180, and
                // D{i} shows 3:00 with no sign.
                int rozdil = (int)fondProTentoDen.TotalMinutes - (int)rozpad.TotalMinutes;
                if (rozdil < 0)
                {// Jsou rozpadané hodiny větší než práce v tento den.
                    type.GetProperty($"D{i}Z").SetValue(nesk_hod, "-");
                }
                // The sign goes only into D{i}Z, so D{i} always carries the absolute difference.
                datumPI.SetValue(nesk_hod, ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(Math.Abs(rozdil))));
            }

            ret.Add(hodiny);
            ret.Add(nesk_hod);

            ret.AddRange(rozpady);

            ret.Add(schvalni);

            return ret;
        }

        /// <summary>
        /// Merges split rows with equal dim1 to dim4 into one item and adds each row's minutes into
        /// its weekday column. Example: two Monday rows with the same dims and 90 and 30 minutes
        /// give one item with D1 at 2:00. Schvaleno and Potvrzeno come from the first row of a
        /// group, and later rows of that group do not change them.
        /// </summary>
        private List<ChrRozpadPokladItem2> _getRozpady()
        {
            var ret = new List<ChrRozpadPokladItem2>();

            string sql_rozpad = $"select dim1, dim2, dim3, dim4, minuty, datum, schvaleno, potvrzeno " +
            $" from chr_rozpad " +
            $" where os_cislo=@os_cislo " +
            $" and cislo_pom=@cislo_pom " +
            $" and datum between {SqlPrikaz.DateTimeToString(_tyden_od)} and {SqlPrikaz.DateTimeToString(_tyden_do)}";
            var par = new ParametryPrikazu {
                    new VelmeZoOsCislo(_os_cislo),
                    new VelmeZoCisloPom(_cislo_pom),
                    };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql_rozpad, par))
            {
                while (rdr.Read())
                {
                    string dim1 = GetNullOrData.GetString(rdr, 0).SafeTrim();
                    string dim2 = GetNullOrData.GetString(rdr, 1).SafeTrim();
                    string dim3 = GetNullOrData.GetString(rdr, 2).SafeTrim();
                    string dim4 = GetNullOrData.GetString(rdr, 3).SafeTrim();

                    int minuty = GetNullOrData.GetInt32(rdr, 4, 0);
                    DateTime datum = GetNullOrData.GetDateTime(rdr, 5, default(DateTime));
                    var schvaleno = GetNullOrData.GetString(rdr, 6).SafeTrim();
                    var potvrzeno = GetNullOrData.GetString(rdr, 7).SafeTrim();

                    ChrRozpadPokladItem2 i = null;
                    int f = ret.FindIndex(aa => aa.Dim1 == dim1 && aa.Dim2 == dim2 && aa.Dim3 == dim3 && aa.Dim4 == dim4);
                    if (f == -1)
                    {
                        i = new ChrRozpadPokladItem2();
                        // Every split item gets Id 1, whatever its dims.
                        i.Id = 1;
                        i.TypZaznamu = ChrTypZaznamuProDen.ProjektPrvek;
                        i.Dim1 = dim1;
                        i.Dim2 = dim2;
                        i.Dim3 = dim3;
                        i.Dim4 = dim4;
                        i.Schvaleno = schvaleno;
                        // Only the exact trimmed value "a" counts as confirmed.
                        i.Potvrzeno = potvrzeno == "a";
                        ret.Add(i);
                    }
                    else
                    {
                        i = ret[f];
                    }

                    if (datum.DayOfWeek == DayOfWeek.Monday)
                    {
                        // Adds to the time already stored for the day, which is how rows of the
                        // same group and weekday accumulate.
                        i.D1 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D1.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Tuesday)
                    {
                        i.D2 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D2.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Wednesday)
                    {
                        i.D3 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D3.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Thursday)
                    {
                        i.D4 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D4.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Friday)
                    {
                        i.D5 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D5.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Saturday)
                    {
                        i.D6 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D6.TimeOfDay);
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Sunday)
                    {
                        i.D7 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromMinutes(minuty) + i.D7.TimeOfDay);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the attendance row and the approval row for the week. A weekday value is
        /// assigned rather than added, so when several rows fall on the same weekday the last one
        /// read wins.
        /// </summary>
        private (ChrRozpadPokladItem2, ChrRozpadPokladItem2) _getPodklad()
        {
            // Podklad z tabulky chr_podklad - hodiny z docházky a stav schválení
            string sql_pod = $"select hodiny, datum, schvaleni " +
                $" from chr_podklad " +
                $" where os_cislo=@os_cislo" +
                $" and cislo_pom=@cislo_pom " +
                $" and datum between {SqlPrikaz.DateTimeToString(_tyden_od)} and {SqlPrikaz.DateTimeToString(_tyden_do)}";

            var par = new ParametryPrikazu {
                    new VelmeZoOsCislo(_os_cislo),
                    new VelmeZoCisloPom(_cislo_pom),
            };

            ChrRozpadPokladItem2 ret_doch = new ChrRozpadPokladItem2();
            ret_doch.TypZaznamu = ChrTypZaznamuProDen.HodinyZDochazky;

            ChrRozpadPokladItem2 ret_schv = new ChrRozpadPokladItem2();
            ret_schv.TypZaznamu = ChrTypZaznamuProDen.StavSchvaleni;

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql_pod, par))
            {
                while (rdr.Read())
                {
                    // Hours are decimal and are converted by FromHours, e.g. 7.5 becomes 7:30.
                    var hodiny = GetNullOrData.GetDecimal(rdr, 0, 0);
                    var datum = GetNullOrData.GetDateTime(rdr, 1, default(DateTime));
                    string schvaleno = GetNullOrData.GetString(rdr, 2).SafeTrim();
                    // Any non-empty schvaleni value counts as approved, whatever its content.
                    if (!string.IsNullOrEmpty(schvaleno))
                    {
                        schvaleno = ChrRozpadPokladItem2.Schvalene_text;
                    }
                    else
                    {
                        schvaleno = ChrRozpadPokladItem2.Neschvalene_text;
                    }

                    if (datum.DayOfWeek == DayOfWeek.Monday)
                    {
                        ret_doch.D1 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D1Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Tuesday)
                    {
                        ret_doch.D2 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D2Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Wednesday)
                    {
                        ret_doch.D3 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D3Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Thursday)
                    {
                        ret_doch.D4 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D4Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Friday)
                    {
                        ret_doch.D5 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D5Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Saturday)
                    {
                        ret_doch.D6 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D6Stav = schvaleno;
                    }
                    else if (datum.DayOfWeek == DayOfWeek.Sunday)
                    {
                        ret_doch.D7 = ChrRozpadPokladItem2.ImplDate().Add(TimeSpan.FromHours((double)hodiny));
                        ret_schv.D7Stav = schvaleno;
                    }
                }
            }
            return (ret_doch, ret_schv);
        }

        /// <summary>
        /// Zjistí počátek a konec týdne na základě předaného roku a týdne.
        /// </summary>
        /// <param name="year">Rok.</param>
        /// <param name="week">Uspořádané číslo týdne (1 až 53).</param>
        /// <returns>Datum počátku a konce týdne.</returns>
        private static (DateTime, DateTime) GetWeekRange(int year, int week)
        {
            // Under ISO 8601, 4 January always lies in week 1, so stepping back to its Monday
            // gives the start of week 1. (DayOfWeek + 6) % 7 counts days since Monday: Sunday (0)
            // gives 6 and Monday (1) gives 0. If 4 January is a Thursday (4), the result is 3, so
            // week 1 starts three days earlier. Week 3 then starts 14 days after that and ends 6
            // days later.
            DateTime start = new DateTime(year, 1, 4);
            DateTime no_week = start.AddDays(-(((int)start.DayOfWeek + 6) % 7));
            DateTime start_week = no_week.AddDays((week - 1) * 7);
            DateTime end_week = start_week.AddDays(6);
            return (start_week, end_week);
        }
    }

}
