/*
 * Holds one row of a weekly time-split grid. Four dimension strings identify the row, and seven
 * day properties carry worked time as the time of day of a DateTime, each with a sign prefix and a
 * stored state. D1S to D7S render those times as text. DbSaveRozpad turns them into minutes and
 * writes one chr_rozpad row per non-zero day, adding to any row with the same key and date. Saving
 * a week twice without DbDeleteRozpadTyden in between therefore adds the minutes again. The static
 * Potvrdit marks the week's unconfirmed rows as confirmed, clears their approval and notifies the
 * leader found for Dim1.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.ZakSpec.ValvalioRozpad
{
    public class ChrRozpadPokladItem2
    {
        /// <summary>
        /// The colon is escaped so it is written literally rather than replaced by the culture's
        /// time separator; HH is 24-hour and only a time of day is formatted, so values of a day or
        /// more cannot be shown.
        /// </summary>
        const string format = "HH\\:mm";

        /// <summary>
        /// Translated once when the type is initialised, through the same text-replacement helper
        /// used by SchvalenoText.
        /// </summary>
        public static string Neschvalene_text = AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%Neschválené%]");
        public static string Schvalene_text = AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%Schválené%]");

        /// <summary>
        /// Every day starts at the fixed date with a zero time, which _format shows as "00:00" and
        /// DbSaveRozpad skips as zero minutes.
        /// </summary>
        public ChrRozpadPokladItem2()
        {
            D1 = ImplDate();
            D2 = ImplDate();
            D3 = ImplDate();
            D4 = ImplDate();
            D5 = ImplDate();
            D6 = ImplDate();
            D7 = ImplDate();
        }

        public ChrTypZaznamuProDen TypZaznamu { get; set; }

        public int? Id { get; set; }

        public string Text { get; set; }

        public string Dim1 { get; set; }

        public string Dim2 { get; set; }

        public string Dim3 { get; set; }

        public string Dim4 { get; set; }

        /// <summary>
        /// Only the time of day counts; for example 07:30 stands for 450 minutes on the first day
        /// of the week.
        /// </summary>
        public DateTime D1 { get; set; }
        /// <summary>
        /// Prefix placed before the time in D1S; it is dropped when the time is zero.
        /// </summary>
        public string D1Z { get; set; }

        public string D1S
        {
            get
            {
                return _format(D1Z, D1);
            }
        }

        public DateTime D2 { get; set; }
        public string D2Z { get; set; }

        public string D2S
        {
            get
            {
                return _format(D2Z, D2);
            }
        }

        public DateTime D3 { get; set; }
        public string D3Z { get; set; }

        public string D3S
        {
            get
            {
                return _format(D3Z, D3);
            }
        }

        public DateTime D4 { get; set; }
        public string D4Z { get; set; }

        /// <summary>
        /// Only items whose Potvrzeno is false are processed, and datum is taken as the first day
        /// of the week.
        /// </summary>
        public static void Potvrdit(decimal os_cislo, short cislo_pom, DateTime datum, List<ChrRozpadPokladItem2> data)
        {
            foreach (var item in data.Where(aa => !aa.Potvrzeno))
            {
                item.Potvrdit(os_cislo, cislo_pom, datum);
            }
        }

        void Potvrdit(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            // Adding six days gives a seven-day inclusive range, used both by the between clause
            // and by the notification's TimeRange.
            DateTime datum_do = datum.AddDays(6);

            // The condition on potvrzeno leaves already confirmed rows untouched. The dates are
            // embedded as formatted literals, while person and dimension values are passed as
            // parameters.
            string sql = @"update chr_rozpad set potvrzeno='a', schvaleno=null 
    where os_cislo=@os_cislo and cislo_pom=@cislo_pom 
and dim1=@dim1 
and dim2=@dim2 
and dim3=@dim3 
and dim4=@dim4
and (potvrzeno is null or potvrzeno='') 
and datum between " + SqlPrikaz.DateTimeToString(datum) + " and " + SqlPrikaz.DateTimeToString(datum_do);

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("dim1", Dim1),
                new VelmeZoString("dim2", Dim2),
                new VelmeZoString("dim3", Dim3),
                new VelmeZoString("dim4", Dim4)
            };

            SqlPrikaz.ExecuteNonQuery(sql, true, par);

            // poslat notifikaci 
            var Vedouci = AlriDor.Ciselniky.CisProjekty.Vedouci(Dim1, datum, datum_do);
            // The last two characters of the leader value are cut off and the rest is parsed as a
            // personal number; Convert.ToDecimal throws if what remains is not numeric.
            decimal os_cislo_vedouciho = Convert.ToDecimal(AlriDor.Extensions.StringExtensions.Left(Vedouci, Vedouci.Length - 2));
            var recipient = new List<decimal>();
            recipient.Add(os_cislo_vedouciho);
            // The notification goes to that single recipient, with the current user or the user
            // they stand in for as sender, the confirmed state, the project Dim1 and the week
            // range.
            new ChrRozpad2Manager(Dim1, Globals.OsCisloAktUserNeboZastupovany).OdeslatNotifikaci(recipient, Globals.OsCisloAktUserNeboZastupovany, ChrRozpad2Manager.StavyRozpadHodinChr.potvrzeny, Dim1, new TimeRange(datum, datum_do));
        }

        public string D4S
        {
            get
            {
                return _format(D4Z, D4);
            }
        }

        public DateTime D5 { get; set; }
        public string D5Z { get; set; }

        public string D5S
        {
            get
            {
                return _format(D5Z, D5);
            }
        }

        public DateTime D6 { get; set; }
        public string D6Z { get; set; }

        public string D6S
        {
            get
            {
                return _format(D6Z, D6);
            }
        }

        public DateTime D7 { get; set; }
        public string D7Z { get; set; }

        public string D7S
        {
            get
            {
                return _format(D7Z, D7);
            }
        }

        /// <summary>
        /// stav v db pro den 1
        /// </summary>
        public string D1Stav { get; set; }

        /// <summary>
        /// stav v db pro den 2
        /// </summary>
        public string D2Stav { get; set; }

        /// <summary>
        /// stav v db pro den 3
        /// </summary>
        public string D3Stav { get; set; }

        /// <summary>
        /// stav v db pro den 4
        /// </summary>
        public string D4Stav { get; set; }

        /// <summary>
        /// stav v db pro den 5
        /// </summary>
        public string D5Stav { get; set; }

        /// <summary>
        /// stav v db pro den 6
        /// </summary>
        public string D6Stav { get; set; }

        /// <summary>
        /// stav v db pro den 7
        /// </summary>
        public string D7Stav { get; set; }

        public string Schvaleno { get; set; }

        /// <summary>
        /// The approval state wins over confirmation: "a" gives approved and "z" rejected. Only
        /// otherwise does a confirmed row read as awaiting approval, and any other case yields an
        /// empty string.
        /// </summary>
        public string SchvalenoText
        {
            get
            {
                if (Schvaleno == "a") return AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%Schváleno%]");
                if (Schvaleno == "z") return AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%Zamítnuto%]");
                if (Potvrzeno) return AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%Ke schválení%]");
                return string.Empty;
            }
        }

        public bool Potvrzeno { get; set; }

        /// <summary>
        /// For example, sign "+" with 08:15 gives "+08:15", while a midnight time gives "00:00"
        /// without the sign.
        /// </summary>
        string _format(string znamenko, DateTime dt)
        {
            if (dt.TimeOfDay == default(TimeSpan)) return "00:00";

            return znamenko + dt.ToString(format);
        }

        public void DbInsertRozpad(decimal os_cislo, short cislo_pom, DateTime datum, int minuty)
        {
            // Days with zero minutes write nothing, so no empty rows are created.
            if (minuty == 0) return;

            var sql = @"insert into chr_rozpad (os_cislo, cislo_pom, dim1, dim2, dim3, dim4, minuty, datum) 
 values (@os_cislo, @cislo_pom, @dim1, @dim2, @dim3, @dim4, @minuty, " + SqlPrikaz.ValueToString(datum) + ")";

            var par = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("dim1", Dim1),
                new VelmeZoString("dim2", Dim2),
                new VelmeZoString("dim3", Dim3),
                new VelmeZoString("dim4", Dim4),
                new VelmeZoInt32("minuty", minuty)
            };

            // Counts rows with the same person, employment number, four dimensions and date, which
            // decides between inserting a row and adding to the existing one.
            var existuje = SqlPrikaz.ExecuteScalar<int>("select count(*) from chr_rozpad where os_cislo=@os_cislo and cislo_pom=@cislo_pom and dim1=@dim1 and dim2=@dim2 and dim3=@dim3 and dim4=@dim4 and datum=" + SqlPrikaz.ValueToString(datum), 0, ref par);

            // An existing row has its minutes increased rather than replaced; for example, writing
            // 90 and then 30 leaves 120.
            if (existuje == 0)
                SqlPrikaz.ExecuteNonQuery(sql, true, par);
            else
                SqlPrikaz.ExecuteNonQuery("update chr_rozpad set minuty=minuty + " + minuty + " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and dim1=@dim1 and dim2=@dim2 and dim3=@dim3 and dim4=@dim4 and datum=" + SqlPrikaz.ValueToString(datum), ref par, true);
        }

        public void DbDeleteRozpad(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do)
        {
            // Removes only rows that carry this item's four dimensions, within the inclusive date
            // range.
            var sql = @"delete from chr_rozpad where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between " + SqlPrikaz.ValueToString(datum_od) + " and " + SqlPrikaz.ValueToString(datum_do) + "and dim1=@dim1 and dim2=@dim2 and dim3=@dim3 and dim4=@dim4";

            var par = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("dim1", Dim1),
                new VelmeZoString("dim2", Dim2),
                new VelmeZoString("dim3", Dim3),
                new VelmeZoString("dim4", Dim4)
            };

            SqlPrikaz.ExecuteNonQuery(sql, true, par);
        }

        public void DbDeleteRozpadTyden(decimal os_cislo, short cislo_pom, DateTime start_datum)
        {
            // Six days after the start covers seven days inclusively, the same span that
            // DbSaveRozpad writes.
            var to_datum = start_datum.AddDays(6);
            DbDeleteRozpad(os_cislo, cislo_pom, start_datum, to_datum);
        }

        public void DbSaveRozpad(decimal os_cislo, short cislo_pom, DateTime start_datum)
        {
            var t = typeof(ChrRozpadPokladItem2);

            for (int dny = 0; dny < 7; dny++)
            {
                var datum = start_datum.AddDays(dny);
                // Reads D1 to D7 by name through reflection, so these properties must keep their
                // names and stay DateTime; day index 0 maps to D1 and to start_datum itself.
                var cas = (DateTime)t.GetProperty(string.Format("D{0}", dny + 1)).GetValue(this);
                var ts = cas.TimeOfDay;
                // Fractions are truncated to whole minutes; for example, D3 at 07:30 writes 450
                // minutes dated start_datum plus two days.
                var minuty = (int)ts.TotalMinutes;
                DbInsertRozpad(os_cislo, cislo_pom, datum, minuty);
            }
        }

        /// <summary>
        /// The date part carries no meaning; only the TimeOfDay of the day values is ever read.
        /// </summary>
        public static DateTime ImplDate()
        {
            return new DateTime(2000, 1, 1);
        }
    }
}
