/*
 * Maps work-calendar type numbers and schedule numbers to display names and builds DataTables for
 * selection lists. Calendar names come from a fixed switch, and SeznamTypKalendare builds its rows
 * from NazevKalendare and CelyNazevKalendare. Schedule names for the plain shift calendars are
 * fixed. The monthly, weekly and cyclic types read cis_roz and naz_roz from mes_fondy, tyd_rozvrhy
 * and cykl_rozvrhy. The class keeps no state, so its methods can be called in any order.
 */
using AlriDor.Data;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlriDor.Ciselniky
{
    [DataObject]
    public static class CisPracRozvrh
    {
        #region Rozvrh

        /// <summary>
        /// Has labels only for the calendar types with a case below.
        /// KalendarRozvrhy.c03_RozpisPohyblivaModifikace and any other number fall to the default
        /// and give an empty string, which CelyNazevKalendare checks for.
        /// </summary>
        public static string NazevKalendare(Int16 cisKal)
        {
            switch (cisKal)
            {
                case (Int16)KalendarRozvrhy.c01_BeznyKalendar: return ReadGlobalResource.ZmenaTextu("[%Běžný kalendář%]");
                case (Int16)KalendarRozvrhy.c02_BKomplMzdaSvatek: return ReadGlobalResource.ZmenaTextu("[%Ad 1, ale svátky se proplácejí tarifem%]");
                case (Int16)KalendarRozvrhy.c04_RozpisPevnaModifikace: return ReadGlobalResource.ZmenaTextu("[%Zaměstnanci, kteří mají stanoven pouze měsíční časový rozvrh%]");
                case (Int16)KalendarRozvrhy.c05_TydenniRozvrh: return ReadGlobalResource.ZmenaTextu("[%Kalendář s využitím týdenního rozvrhu%]");
                case (Int16)KalendarRozvrhy.c06_BeznyKalendarNeni: return ReadGlobalResource.ZmenaTextu("[%Běžný kalendář, nevyužívá se automatický dopočet%]");
                case (Int16)KalendarRozvrhy.c07_CyklickyRozvrh: return ReadGlobalResource.ZmenaTextu("[%Kalendář s využitím cyklického rozvrhu%]");
                case (Int16)KalendarRozvrhy.c08_KontaPracDoby: return ReadGlobalResource.ZmenaTextu("[%Konta pracovní doby%]");
                case (Int16)KalendarRozvrhy.c09_IndividualniKalendar: return ReadGlobalResource.ZmenaTextu("[%Individuální kalendář%]");
                default: return string.Empty;
            }
        }

        public static string CelyNazevKalendare(Int16 cisKal)
        {
            string nazev = NazevKalendare(cisKal);
            // Example: cisKal 5 gives "5 - " followed by the weekly-calendar label. A number with
            // no label gives only its digits, with no separator.
            return nazev.Length > 0 ? cisKal.ToString() + " - " + nazev : cisKal.ToString();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamTypKalendare(bool pridatPrazdnyRadek)
        {
            // Passing null makes the other overload fall back to its full default list of calendar
            // numbers.
            return SeznamTypKalendare(pridatPrazdnyRadek, null);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamTypKalendare(bool pridatPrazdnyRadek, string typy)
        {
            DataTable dt = new DataTable();
            // Only these numbers can become rows. Anything else in typy is dropped even when it
            // parses.
            List<Int16> listCislaKalendaru = new List<Int16>() { 1, 2, 4, 5, 6, 7, 8, 9 };

            // A null or empty typy becomes "1,2,4,5,6,7,8,9". Only digit runs are matched, so any
            // separator works: "5;7 x9" yields rows 5, 7 and 9 in that order. A repeated number
            // yields a repeated row.
            typy = string.IsNullOrEmpty(typy) ? string.Join(",", listCislaKalendaru) : typy;
            Regex re = new Regex("\\d+");
            MatchCollection mc = re.Matches(typy);

            dt.Columns.Add("cislo", typeof(Int16));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            // The blank row is added before the loop so it heads the list. All three of its
            // columns are DBNull.
            if (pridatPrazdnyRadek) dt.Rows.Add();

            foreach (Match m in mc)
            {
                Int16 kalendar = 0;
                // A digit run too large for Int16, such as "70000", fails TryParse and is skipped
                // instead of throwing.
                if (Int16.TryParse(m.Value, out kalendar) && listCislaKalendaru.Contains(kalendar))
                {
                    DataRow dr = dt.Rows.Add();
                    dr["cislo"] = kalendar;
                    dr["nazev"] = NazevKalendare(kalendar);
                    dr["cely_nazev"] = CelyNazevKalendare(kalendar);
                }
            }

            return dt;
        }

        /// <summary>
        /// For the three plain calendar types the schedule number picks a fixed label. For c03 the
        /// label is built from the number, so 2 gives "2. směna". The c04, c05 and c07 types look
        /// up naz_roz, and any other type gives an empty string.
        /// </summary>
        public static string NazevRozvrhu(Int16 cisKal, Int16 cisRozvrhu)
        {
            switch (cisKal)
            {
                case (Int16)KalendarRozvrhy.c01_BeznyKalendar:
                case (Int16)KalendarRozvrhy.c02_BKomplMzdaSvatek:
                case (Int16)KalendarRozvrhy.c06_BeznyKalendarNeni:
                    switch (cisRozvrhu)
                    {
                        case (Int16)TypRozvrhu.Jednosmenny: return "jednosměnný";
                        case (Int16)TypRozvrhu.DvouSmenny: return "dvousměnný";
                        case (Int16)TypRozvrhu.TriSmenny: return "třísměnný";
                        case (Int16)TypRozvrhu.Nepretrzity: return "nepřetržitý";
                        default: return "";
                    }
                case (Int16)KalendarRozvrhy.c03_RozpisPohyblivaModifikace:
                    return cisRozvrhu.ToString() + ". směna";
                case (Int16)KalendarRozvrhy.c04_RozpisPevnaModifikace:
                    // Each lookup uses the same table that Rozvrhy lists for that calendar type,
                    // so names shown in lists and single lookups come from one source.
                    return SqlPrikaz.ExecuteScalarString("SELECT naz_roz FROM mes_fondy WHERE cis_roz = " + cisRozvrhu.ToString());
                case (Int16)KalendarRozvrhy.c05_TydenniRozvrh:
                    return SqlPrikaz.ExecuteScalarString("SELECT naz_roz FROM tyd_rozvrhy WHERE cis_roz = " + cisRozvrhu.ToString());
                case (Int16)KalendarRozvrhy.c07_CyklickyRozvrh:
                    return SqlPrikaz.ExecuteScalarString("SELECT naz_roz FROM cykl_rozvrhy WHERE cis_roz = " + cisRozvrhu.ToString());
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The column names depend on the calendar type. Plain types return cislo, nazev and
        /// cely_nazev, table-backed types return cis_roz, naz_roz and cely_nazev, and an unknown
        /// type returns a table with no columns. Callers must bind by type.
        /// </summary>
        public static DataTable Rozvrhy(Int16 cisKal)
        {
            string sqlSelect = "";

            switch (cisKal)
            {
                case (Int16)KalendarRozvrhy.c01_BeznyKalendar:
                case (Int16)KalendarRozvrhy.c02_BKomplMzdaSvatek:
                case (Int16)KalendarRozvrhy.c06_BeznyKalendarNeni:
                    return new List<item>()
                    {
                        new item() { cislo = 1, nazev = ReadGlobalResource.ZmenaTextu("[%jednosměnný%]"), cely_nazev = "1 - " + ReadGlobalResource.ZmenaTextu("[%jednosměnný%]") },
                        new item() { cislo = 2, nazev = ReadGlobalResource.ZmenaTextu("[%dvousměnný%]"), cely_nazev = "2 - " + ReadGlobalResource.ZmenaTextu("[%dvousměnný%]") },
                        new item() { cislo = 3, nazev = ReadGlobalResource.ZmenaTextu("[%třísměnný%]"), cely_nazev = "3 - " + ReadGlobalResource.ZmenaTextu("[%třísměnný%]") },
                        new item() { cislo = 4, nazev = ReadGlobalResource.ZmenaTextu("[%nepřetržitý%]"), cely_nazev = "4 - " + ReadGlobalResource.ZmenaTextu("[%nepřetržitý%]") }
                    }.ToDataTable();
                case (Int16)KalendarRozvrhy.c04_RozpisPevnaModifikace:
                    sqlSelect = "SELECT DISTINCT cis_roz, naz_roz FROM mes_fondy";
                    break;
                case (Int16)KalendarRozvrhy.c05_TydenniRozvrh:
                    sqlSelect = "SELECT DISTINCT cis_roz, naz_roz FROM tyd_rozvrhy";
                    break;
                case (Int16)KalendarRozvrhy.c07_CyklickyRozvrh:
                    sqlSelect = "SELECT DISTINCT cis_roz, naz_roz FROM cykl_rozvrhy";
                    break;
                default: return new DataTable();
            }

            // Rows are sorted numerically by cis_roz. DISTINCT covers both columns, so one cis_roz
            // stored with two different names gives two rows. cely_nazev for 3 and "A" is "3 - A".
            return (from items in SqlPrikaz.ExecuteCommand(sqlSelect).AsEnumerable().OrderBy(r => (GetNullOrData.GetInt16(r["cis_roz"])))
                    select new
                    {
                        cis_roz = GetNullOrData.GetInt16(items["cis_roz"]),
                        naz_roz = GetNullOrData.GetString(items["naz_roz"], true),
                        cely_nazev = GetNullOrData.GetInt16(items["cis_roz"]).ToString() + " - " + GetNullOrData.GetString(items["naz_roz"], true)
                    }).ToDataTable();
        }

        /// <summary>
        /// Row shape for the fixed four-item schedule list, which is converted with ToDataTable.
        /// </summary>
        private class item
        {
            public Int16 cislo { get; set; }

            public string nazev { get; set; }

            public string cely_nazev { get; set; }
        }
        #endregion Rozvrh
    }
}
