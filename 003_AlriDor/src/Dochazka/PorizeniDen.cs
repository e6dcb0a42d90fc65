/*
 * Reads one employee's attendance, or everyone's, for a day or a date range into rows of one
 * shared DataTable shape, writes edits back, and checks entries before they are written. The read
 * path queries time stamps from v_dch_casy in time order and pairs each arrival with the departure
 * that follows it into one row, whose id holds both record ids as "arrivalId|departureId". It then
 * adds rows from an external source and absences expanded day by day, and fills the display
 * columns. Every other UpdateDen overload ends in one transactional UpdateDen, which turns the
 * edited hour and minute fields back into Dch_Casy records by the two halves of that id;
 * DeleteZaznam removes both halves. DataOK and PosledniIntevalovyPruchodOk are checks a caller
 * runs before writing.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Security;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Stateless static class. The DataObject and DataObjectMethod attributes expose it and its
    /// methods to design-time data-source tools such as ObjectDataSource, which pick an overload by
    /// its parameter names, so the names and counts of the parameters below are part of how callers
    /// bind to them.
    /// </summary>
    [DataObject]
    public class PorizeniDen
    {
        /// <summary>
        /// Nacte docasna data, do tabulky
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable NacistDen(decimal os_cislo, DateTime den)
        {
            BraneVio.WriteLine("PorizeniDen", "NacistDen(os_cislo, den) start");
            // The employment number is the one Prac_pom.Platny_Pomer gives for this person on the
            // day itself; the update overloads resolve it on the first day of the month instead.
            short cislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo, den);

            BraneVio.WriteLine("PorizeniDen", "NacistDen(os_cislo, den) end");
            return NacistDen(os_cislo, cislo_pom, den);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable NacistDen(decimal os_cislo, short cislo_pom, DateTime den)
        {
            // A zero person number or an unset day returns a table with no columns at all, not the
            // usual schema, so code that reads columns by name must not rely on them being
            // present.
            if (os_cislo == 0 || den == DateTime.MinValue)
            {
                return new DataTable();
            }
            // Single day: both ends of the range equal den, there is no c_pole1 filter, no
            // row-rights filtering and an empty extra condition.
            return NacistDen(os_cislo, cislo_pom, den, den, null, false, "");
        }

        /// <summary>
        /// Converts the rows to Str_Dch_Casy items in row order. id, os_cislo, cislo_pom, den and
        /// kod must be non-null in every row, because Convert throws on DBNull. doba is the only
        /// column checked for null before conversion.
        /// </summary>
        public static List<Dch_Casy.Str_Dch_Casy> TableToList(DataTable table)
        {
            List<Dch_Casy.Str_Dch_Casy> data = new List<Dch_Casy.Str_Dch_Casy>();
            foreach (DataRow row in table.Rows)
            {
                Dch_Casy.Str_Dch_Casy item = new Dch_Casy.Str_Dch_Casy();
                item.Id = Convert.ToInt64(row["id"]);
                item.Os_cislo = Convert.ToDecimal(row["os_cislo"]);
                item.Cislo_pom = Convert.ToInt16(row["cislo_pom"]);
                item.Cas = Convert.ToDateTime(row["den"]);
                if (row["doba"] != DBNull.Value)
                {
                    // doba is stored as minutes and turned back into its text form here; a null
                    // doba leaves Doba at its default.
                    item.Doba = Cas_na_min.GetCasString(row["doba"]);
                }

                item.Prac_str = row["prac_str"].SafeString();
                item.Kod = Convert.ToInt32(row["kod"]);
                item.Operace = Convert.ToString(row["operace"]);
                item.Zkratka = row["kod_nazev"].SafeString();
                data.Add(item);
            }
            return data;
        }

        /// <summary>
        /// Nacte absence, ktere ovlivnuji denní docházku a tudíž je nutné je zahrnout do tabulky pro záznam... 
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="den_od">Od</param>
        /// <param name="den_do">Do</param>        
        /// <returns></returns>
        public static DataTable NacistAbsence(decimal os_cislo, short cislo_pom, DateTime den_od, DateTime den_do, string c_pole1, bool vcetneJmena, string podminka)
        {
            // The single-person form always filters by employment number, because the cast makes
            // cislo_pom a non-null short?.
            return NacistAbsence(new List<decimal>() { os_cislo }, (short?)cislo_pom, den_od, den_do, c_pole1, vcetneJmena, podminka);
        }

        public static DataTable NacistAbsence(List<decimal> ast_os_cisla, short? cislo_pom, DateTime den_od, DateTime den_do, string c_pole1, bool vcetneJmena, string podminka)
        {
            // The schema table is built first so that both early returns still give the caller a
            // table with the columns it merges into.
            DataTable dt = _NacistDenCreateTable();
            // Nothing is loaded when ParametryDochazky.AbsenceNacist rejects the range or when
            // KodyAbsProNatazeniZMezd holds no codes.
            if (!ParametryDochazky.AbsenceNacist(den_od, den_do))
            {
                return dt;
            }
            if (ParametryDochazky.KodyAbsProNatazeniZMezd.Count == 0)
            {
                return dt;
            }

            // The person list and the code list are bound as parameters of the two IN clauses; the
            // dates are bound as DbType.Date.
            var pp = new ParametryPrikazu()
            {
                new VelmeZo("os_cisla",DbType.Decimal, ast_os_cisla),
                new VelmeZo("dat_od", DbType.Date, den_od),
                new VelmeZo("dat_do", DbType.Date, den_do),
                new VelmeZo("kody", DbType.Int32,ParametryDochazky.KodyAbsProNatazeniZMezd)                        
            };

            // An absence qualifies when it overlaps the range: it starts on or before dat_do and
            // either ends on or after dat_od or has no end date. Rows whose zpet_propl is 's' are
            // excluded, and a null zpet_propl is kept. Example: for the range 10th to 12th, an
            // absence from the 5th to the 11th qualifies, and one starting on the 13th does not.
            string command = "select B.prijmeni, B.jmeno, B.kmen_str, A.os_cislo, A.cislo_pom, A.kod, A.c_dokladu, A.zpet_propl, A.dat_od, A.dat_do, A.hodiny, A.hodiny_posl, C.vyznam " +
            " from absence A, pracovnici B, ciselnik C " +
            " where A.os_cislo=B.os_cislo " +
            " and  A.dat_od <= @dat_do and (A.dat_do>=@dat_od or A.dat_do is null) " +
            " and (A.zpet_propl <> 's' or A.zpet_propl IS NULL) " +
            " and A.os_cislo in (@os_cisla) ";

            // With a null cislo_pom, absences for every employment number of the listed people are
            // returned.
            if (cislo_pom != null)
            {
                command += " and A.cislo_pom=@cislo_pom ";
                pp.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
            }
            command += " and A.kod=C.kod and A.kod IN(@kody)";

            DataTable dtbb = SqlPrikaz.ExecuteCommand(command, true, false, ref pp);

            // cq serves only as a shape: its property names and types define the element type of
            // the list that ToList returns, and the rest of the method reads the absence fields
            // through that type.
            var cq = new { prijmeni = "", jmeno = "", kmen_str = "", os_cislo = decimal.Zero, cislo_pom = (short)0, kod = 0, c_dokladu = 0, dat_od = DateTime.MinValue, dat_do = (DateTime?)null, vyznam = "", hodiny = decimal.Zero, hodiny_posl = decimal.Zero, zpet_propl = "" };

            Dictionary<Tuple<decimal, short>, List<StrDelkySmen>> praceDnySvatky = new Dictionary<Tuple<decimal, short>, List<StrDelkySmen>>();
            var absence = dtbb.ToList(cq);

            // Working lengths per day are fetched once for all distinct people in the result,
            // sorted ascending, over the whole requested range, and come back keyed by person and
            // employment number.
            praceDnySvatky = PracdnySvatky.GetPracDnySvatky(absence.Select(x => x.os_cislo).ToList().Distinct().OrderBy(x => x).ToList()
                , den_od, den_do);

            foreach (var radek in absence)
            {
                short l_cislo_pom = radek.cislo_pom;
                decimal os = radek.os_cislo;
                string kmen_str = radek.kmen_str;
                int kod = radek.kod;
                string prijmeni = radek.prijmeni;
                string jmeno = radek.jmeno;
                DateTime dat_od = radek.dat_od;
                DateTime? dat_do = radek.dat_do;
                string vyznam = radek.vyznam;
                decimal hodiny = radek.hodiny;
                decimal hodiny_posl = radek.hodiny_posl;

                Tuple<decimal, short> t1 = new Tuple<decimal, short>(os, l_cislo_pom);
                // An absence whose person and employment pair has no entry in that dictionary
                // produces no rows at all.
                if (praceDnySvatky.ContainsKey(t1))
                {
                    //Odpracovany cas dle praveho pracovniho casu  pro zadany rozsah
                    Dictionary<DateTime, StrDelkySmen> dictOdpracDnySvatky = praceDnySvatky[t1].ToDictionary(x => x.Datum.Date, x => x);
                    // The absence's own span is clipped to the requested range, and an open-ended
                    // absence runs to den_do. Example: an absence from the 5th with no end, read
                    // for the 10th to the 12th, yields rows for the 10th, 11th and 12th.
                    DateTime den = dat_od;

                    // rozsah od do absence musí byt omezen na rozsah od do posledního plánu/periody!!!!!!!!!!!!!!!!!
                    if (den < den_od) //posunu se na zacatek rozsahu
                    {
                        den = den_od;
                    }
                    DateTime denDo = dat_do ?? den_do;
                    if (denDo > den_do)
                    {
                        denDo = den_do;
                    }

                    while (den <= denDo)
                    {
                        // One row per day; Rows.Add() appends an empty row that is then filled in
                        // place.
                        DataRow r = dt.Rows.Add();
                        r["jmeno"] = prijmeni + " " + jmeno;
                        r["pr"] = prijmeni;
                        r["jm"] = jmeno;
                        r["prac_str"] = kmen_str;
                        r["os_cislo"] = os;
                        r["cislo_pom"] = l_cislo_pom;
                        r["kod"] = kod;

                        decimal delkaHPP = 0;
                        StrDelkySmen delSmen;
                        // A day missing from the working-length data counts as zero hours, so the
                        // row still appears, with doba 0.
                        if (!dictOdpracDnySvatky.ContainsKey(den.Date))
                        {
                            delSmen = new StrDelkySmen() { Delka = 0, Datum = den.Date };
                        }
                        else
                        {
                            delSmen = dictOdpracDnySvatky[den.Date];
                        }
                        delkaHPP = delSmen.Delka ?? 0;
                        // Partial hours are subtracted only on days with planned time. The first
                        // day of the absence loses hodiny and the last day loses hodiny_posl. When
                        // the absence starts and ends on the same day, only hodiny is subtracted,
                        // because the first test wins. Example: 8 planned hours and hodiny 2 on
                        // the start day give 6 hours.
                        if (delkaHPP > 0)
                        {
                            if (den.Date == dat_od.Date) //začátek intervalu
                            {
                                delkaHPP -= hodiny;
                            }
                            else if (den.Date == (dat_do ?? new DateTime(2100, 1, 1)).Date) //konec intervalu
                            {
                                delkaHPP -= hodiny_posl;
                            }
                        }

                        // Hours become minutes for the display columns, and doba keeps whole
                        // minutes, truncating any fraction. Example: 7.5 hours gives 450 minutes,
                        // which GetHod and GetMin split into hod_doba and min_doba.
                        r["hod_doba"] = Cas_na_min.GetHod(delkaHPP * 60);
                        r["min_doba"] = Cas_na_min.GetMin(delkaHPP * 60);
                        r["doba"] = (int)(delkaHPP * 60);
                        r["den"] = den;
                        // Operace 'b' marks rows made here. The final pass in NacistDen keeps
                        // their kod_nazev, the code meaning from the ciselnik join, instead of
                        // looking the name up again.
                        r["operace"] = "b";
                        r["kod_nazev"] = vyznam;
                        // The day is part of the hashed text, so each expanded day of one absence
                        // gets its own id.
                        r["id"] = HashAndCrypto.GetUIntHashCode($"{radek.os_cislo}_{radek.cislo_pom}_{radek.kod}_{radek.c_dokladu}_{radek.dat_od.ToShortDateStringCZ()}_{radek.zpet_propl}_{den.ToString15()}");
                        den = den.AddDays(1);
                    } // end while (den <= denDo)                    
                }
            }
            return dt;
        }

        /// <summary>
        /// Schema shared by every table this class returns, except the column-less early exits.
        /// NacistDen merges the absence table into its own table, so both tables come from here and
        /// line up column by column. id is text because time-stamp rows keep two record ids joined
        /// as 'arrival|departure'.
        /// </summary>
        private static DataTable _NacistDenCreateTable()
        {
            return new DataTable()
            {
                Columns =
                {
                    {"id",typeof(string)},
                    {"os_cislo",typeof(decimal)},
                    {"cislo_pom",typeof(short)},
                    {"prac_str",typeof(string)},
                    {"prac_str_nazev",typeof(string)},
                    {"kod",typeof(decimal)},
                    {"kod_nazev",typeof(string)},
                    {"cas_od",typeof(DateTime)},
                    {"cas_do",typeof(DateTime)},
                    {"den",typeof(DateTime)},
                    {"hod_od",typeof(int)},
                    {"min_od",typeof(int)},                    
                    {"hod_do",typeof(int)},
                    {"min_do",typeof(int)},
                    {"hod_doba",typeof(int)},
                    {"min_doba",typeof(int)},
                    {"cas_doba", typeof(DateTime)},
                    {"doba",typeof(int)},
                    {"operace",typeof(string)},
                    {"id_poz",typeof(int)},
                    { "c_pole1",typeof(string)},
                    { "c_pole2",typeof(string)},
                    { "sazba",typeof(decimal)},
                    { "castka",typeof(decimal)},
                    { "poznamka",typeof(string)},
                    { "jmeno",typeof(string)},
                    { "jm",typeof(string)},
                    { "pr",typeof(string)},
                    { "kmen_str", typeof(string)},
                }
            };
        }

        /// <summary>
        /// Nacte docasna data, do tabulky
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable NacistDen(decimal os_cislo, short cislo_pom, DateTime den_od, DateTime den_do, string c_pole1, bool vcetneJmena, string podminka)
        {
            // The converted podminka is used for the extra SQL condition below and is also passed
            // on to NacistAbsence.
            podminka = HashAndCrypto.Code(podminka);
            // Only an unset start day short-circuits, and it returns a table with no columns.
            // os_cislo 0 is allowed here and means all people.
            if (den_od == DateTime.MinValue)
            {
                return new DataTable();
            }
            BraneVio.WriteLine("PorizeniDen", "NacistDen(os_cislo=" + os_cislo.ToString() + ", cislo_pom=" + cislo_pom.ToString() + ", den_od=" + den_od.ToString() + "," + den_do.ToString() + ") start");

            // lastrow is the row most recently opened by an arrival stamp; a later departure
            // closes that row instead of starting a new one.
            DataRow lastrow = null; //ulozi posledni radek

            DataTable dt = _NacistDenCreateTable();
            // The instance is needed for NazevZKodu in the final pass.
            var parametryDochazky = new ParametryDochazky();

            // The range ends at the last second of den_do, so every stamp on that day is included,
            // including departures stored at 23:59:59.
            DateTime cas_do = den_do.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            string command = "select B.prijmeni, B.jmeno, B.kmen_str, A.os_cislo, A.cislo_pom, A.id,A.kod, cas, A.doba, A.operace,A.prac_str, A.c_pole1, A.c_pole2, A.sazba, A.castka, id_poz, 1 " +
            "from v_dch_casy A, pracovnici B  where ";
            bool and = false;
            // With os_cislo above zero, the query is limited to that person and employment number.
            // With 0, no person filter is added and everyone in the time range is read.
            if (os_cislo > 0) //Pro Vse Os_cislo = 0
            {
                command += " A.os_cislo=" + os_cislo.ToString() + " and A.cislo_pom=" + cislo_pom.ToString();
                and = true;
            }

            if (and)
            {
                command += " and ";
            }

            // Times are compared as text in the DateTimeToString15 and DateTimeToString17 forms,
            // so stored cas values must sort as strings in time order for the range to be correct.
            command += " A.cas >= '" + F_DateTime.DateTimeToString15(den_od.Date) + "' and cas<= '" + F_DateTime.DateTimeToString17(cas_do) + "' ";
            command += " and A.os_cislo=B.os_cislo ";
            // Any non-null c_pole1, including an empty string, adds an equality filter; null means
            // no filter.
            if (c_pole1 != null)
            {
                command += " and A.c_pole1=" + SqlPrikaz.ValueToString(c_pole1);
            }
            if (!string.IsNullOrEmpty(podminka))
            {
                command += " and " + podminka;
            }

            // lpostpom is true when the requested employment number is the one valid on the first
            // day of den_od's month. External data is added below only in that case.
            short lcislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo, new DateTime(den_od.Year, den_od.Month, 1));
            bool lpostpom = cislo_pom == lcislo_pom;
            // Ordering by time is required, because the pairing below treats each departure as
            // closing the arrival read just before it.
            command += " order by cas";

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(command, null);
                while (reader.Read())
                {
                    // Columns are read by position in the select list, so the select list and
                    // these indices must change together. prac_str here is the person's home
                    // centre from pracovnici; prac_str_d below is the record's own centre.
                    decimal os = GetNullOrData.GetDecimal(reader, 3, 0);
                    string prac_str = GetNullOrData.GetString(reader, 2, "").Trim();
                    short l_cislo_pom = GetNullOrData.GetInt16(reader, 4, 0);

                    // When vcetneJmena is set, records the current user has no row rights for,
                    // checked by person, employment number and home centre, are skipped before any
                    // row is built.
                    if (vcetneJmena && !Globals.RadkovePrava.Pravo(os, l_cislo_pom, prac_str))
                    {
                        continue;
                    }

                    string prijmeni = GetNullOrData.GetString(reader, 0, "").Trim();
                    string jmeno = GetNullOrData.GetString(reader, 1, "").Trim();

                    int id = GetNullOrData.GetInt32(reader, 5, 0);
                    short kod = GetNullOrData.GetInt16(reader, 6, 0);
                    DateTime cas = GetNullOrData.GetDateTimeFromString17(reader, 7, DateTime.MinValue);
                    // The doba text becomes minutes, with 0 as the default, so a record without a
                    // duration takes the time-stamp path below.
                    int doba = Cas_na_min.Get(GetNullOrData.GetString(reader, 8, ""), 0);
                    string operace = GetNullOrData.GetString(reader, 9, "");
                    string prac_str_d = GetNullOrData.GetString(reader, 10, "").Trim();
                    string c_pole1_d = GetNullOrData.GetString(reader, 11);
                    string c_pole2 = GetNullOrData.GetString(reader, 12);
                    decimal? sazba = GetNullOrData.GetDecimal(reader, 13);
                    decimal? castka = GetNullOrData.GetDecimal(reader, 14);
                    int? id_poz = GetNullOrData.GetInt32(reader, 15);
                    int postpom = GetNullOrData.GetInt32(reader, 16, 0);

                    // A record with a nonzero duration is a self-contained row. Only the first
                    // half of its id is filled, giving 'id|'.
                    if (doba != 0)
                    {
                        DataRow row = dt.Rows.Add();
                        row["id"] = id + "|";
                        row["os_cislo"] = os;
                        if (postpom == 2)
                        {
                            row["cislo_pom"] = cislo_pom;
                        }
                        else
                        {
                            row["cislo_pom"] = l_cislo_pom;
                        }
                        row["kod"] = kod;
                        row["doba"] = doba;
                        int? hour = Cas_na_min.GetHod(doba);
                        int? min = Cas_na_min.GetMin(doba);
                        row["hod_doba"] = hour;
                        row["min_doba"] = min;

                        if (!hour.HasValue) hour = 0;
                        if (!min.HasValue) min = 0;

                        // cas_doba is set only when the absolute hour is at most 12 and the
                        // absolute minute at most 60, and otherwise stays null. It uses absolute
                        // values, so a negative duration shows here as a positive time, while
                        // doba, hod_doba and min_doba keep their sign.
                        if (Math.Abs(hour.Value) <= 12 && Math.Abs(min.Value) <= 60)
                            row["cas_doba"] = new DateTime(den_od.Year, den_od.Month, den_od.Day, hour == null ? 0 : Math.Abs(hour.Value), min == null ? 0 : Math.Abs(min.Value), 0);
                        row["operace"] = operace;
                        if (id_poz != null) { row["id_poz"] = id_poz; };
                        row["prac_str"] = prac_str_d;

                        row["kmen_str"] = prac_str;
                        row["jmeno"] = prijmeni + " " + jmeno;
                        row["pr"] = prijmeni;
                        row["jm"] = jmeno;
                        if (c_pole1_d != null)
                        {
                            row["c_pole1"] = c_pole1_d.Trim();
                        }
                        else
                        {
                            row["c_pole1"] = DBNull.Value;
                        }

                        if (c_pole2 != null)
                        {
                            row["c_pole2"] = c_pole2.Trim();
                        }
                        else
                        {
                            row["c_pole2"] = DBNull.Value;
                        }
                        if (sazba != null)
                        {
                            row["sazba"] = sazba;
                        }
                        else
                        {
                            row["sazba"] = DBNull.Value;
                        }
                        if (castka != null)
                        {
                            row["castka"] = castka;
                        }
                        else
                        {
                            row["castka"] = DBNull.Value;
                        }
                        // den comes from the record time. Duration rows have no cas_od or cas_do,
                        // so the final pass leaves this value.
                        row["den"] = cas.Date;
                    }
                    else
                    {
                        // The method's os_cislo and cislo_pom parameters are overwritten with each
                        // stamp's values. The external-data and absence calls after the loop
                        // therefore use the person and employment of the last stamp read, or the
                        // original arguments if no stamp was read.
                        os_cislo = os;
                        cislo_pom = l_cislo_pom;
                        DataRow row;
                        // Departure: a new row is started when no row is open or the last opened
                        // row already has cas_do; otherwise the open row is closed. Example:
                        // arrival id 10 at 07:00, then departure id 11 at 15:30, give one row with
                        // id '10|11'. A second departure, id 12, then gets its own row '|12' with
                        // only cas_do.
                        if (Globals.DchKody.KodOdchod == kod)
                        {
                            if (lastrow == null)//odchod a zadny novy nezacal kod
                            {
                                row = _vlozitRadek(dt, os_cislo, cislo_pom, prac_str_d, jmeno, prijmeni, prac_str);
                            }
                            else if (lastrow["cas_do"] != DBNull.Value) //odchod a predchozi kod byl odchod, nove radka
                            {
                                row = _vlozitRadek(dt, os_cislo, cislo_pom, prac_str_d, jmeno, prijmeni, prac_str);
                            }
                            else//odchod a predchozi kod je NE odchod, pouzi radku posledni
                            {
                                row = lastrow;
                            }
                            row["cas_do"] = cas;
                            // The id always splits into two parts, because every row on this path
                            // starts as '|' from _vlozitRadek and keeps the separator.
                            string[] idpole = row["id"].ToString().Split('|');
                            idpole[1] = id.ToString();
                            row["id"] = idpole[0] + "|" + idpole[1];
                            // A departure-only row has no kod yet, so it takes the departure code;
                            // a closed arrival row keeps the arrival's code.
                            if (row["kod"] == DBNull.Value)
                            {
                                row["kod"] = kod;
                            }
                            row["operace"] = operace;
                            if (id_poz != null) { row["id_poz"] = id_poz; };
                        }
                        else// prichod
                        {
                            // Any other code opens a new row even if the previous row is still
                            // open, and that earlier row then stays without cas_do.
                            row = _vlozitRadek(dt, os_cislo, cislo_pom, prac_str_d, jmeno, prijmeni, prac_str);

                            row["kod"] = kod;
                            row["cas_od"] = cas;
                            string[] idpole = row["id"].ToString().Split('|');
                            idpole[0] = id.ToString();
                            row["id"] = idpole[0] + "|" + idpole[1];
                            row["operace"] = operace;
                            if (id_poz != null) { row["id_poz"] = id_poz; };
                            if (c_pole1_d != null) row["c_pole1"] = c_pole1_d.Trim();
                            if (c_pole2 != null) row["c_pole2"] = c_pole2.Trim();
                            lastrow = row;
                        }
                    }
                } // while reader.read()
            } // try
            finally
            {
                // The reader is closed and disposed even when reading throws.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }

            // External records are added only when the external-data check passes and lpostpom
            // holds. They are stored under the current cislo_pom, which may have been replaced by
            // the last stamp's value above.
            if (ParametryDochazky.W_DCH_EXTDATA_EXITS() && lpostpom)
            {
                // doplneni dat z podrizeneho systemu
                var datax = Dch_Casy.DchExtData(den_od.Date, cas_do, os_cislo);
                if (datax != null && datax.Count > 0)
                {
                    foreach (Dch_Casy.Str_Dch_Casy item3 in datax)
                    {
                        DataRow row = dt.Rows.Add();

                        row["id"] = item3.Id + "|";
                        row["os_cislo"] = item3.Os_cislo;
                        row["cislo_pom"] = cislo_pom;
                        row["kod"] = item3.Kod;

                        // When Cas_na_min.Get returns null for the Doba text, doba and the split
                        // columns stay null, and cas_doba falls back to midnight of den_od because
                        // both parts default to 0.
                        int? doba2 = Cas_na_min.Get(item3.Doba);
                        int? hod2 = null;
                        int? min2 = null;
                        if (doba2 != null)
                        {
                            row["doba"] = doba2;
                            hod2 = Cas_na_min.GetHod(doba2);
                            min2 = Cas_na_min.GetMin(doba2);

                            row["hod_doba"] = hod2;
                            row["min_doba"] = min2;
                        }

                        if (!hod2.HasValue) hod2 = 0;
                        if (!min2.HasValue) min2 = 0;

                        if (Math.Abs(hod2.Value) <= 12 && Math.Abs(min2.Value) <= 60)
                            row["cas_doba"] = new DateTime(den_od.Year, den_od.Month, den_od.Day, hod2 == null ? 0 : Math.Abs(hod2.Value), min2 == null ? 0 : Math.Abs(min2.Value), 0);

                        row["operace"] = item3.Operace;
                        row["prac_str"] = item3.Prac_str;
                        row["den"] = item3.Cas.Date;
                    }
                }
            }

            // Absences for the same person, employment number and range are appended. Neither
            // table has a primary key, so Merge adds the absence rows instead of matching them to
            // existing rows.
            DataTable absence = NacistAbsence(os_cislo, cislo_pom, den_od, den_do, c_pole1, vcetneJmena, podminka);
            dt.Merge(absence);

            // The final pass covers every row, absences included. It fills the hour and minute
            // columns from cas_od and cas_do, sets den from the last of those two times that is
            // present, and looks up the code and centre names.
            foreach (DataRow row in dt.Rows)
            {
                DateTime cas = DateTime.MinValue;
                if (row["cas_od"] != DBNull.Value)
                {
                    cas = Convert.ToDateTime(row["cas_od"]);
                    row["hod_od"] = cas.Hour;
                    row["min_od"] = cas.Minute;
                }
                if (row["cas_do"] != DBNull.Value)
                {
                    cas = Convert.ToDateTime(row["cas_do"]);
                    // A departure stored at 23:59:59 is shown as 24:00, the form that UpdateDen
                    // turns back into 23:59:59 when hod_do is 24. In that case cas is moved to the
                    // next midnight.
                    if (cas.Hour == 23 && cas.Minute == 59 && cas.Second == 59)
                    {
                        DateTime d = new DateTime(cas.Year, cas.Month, cas.Day, 0, 0, 0);
                        cas = d.AddDays(1);
                        row["hod_do"] = 24;
                        row["min_do"] = 0;
                    }
                    else
                    {
                        row["hod_do"] = cas.Hour;
                        row["min_do"] = cas.Minute;
                    }
                }
                // den is replaced only when a time was present, so duration, external and absence
                // rows keep the den they were given.
                if (cas > DateTime.MinValue)
                {
                    row["den"] = cas.Date;
                }
                // Every row has a kod here. Duration and arrival rows set it, departure-only rows
                // take the departure code, and external and absence rows carry their own.
                int kod = Convert.ToInt32(row["kod"]);
                // Absence rows already hold the code meaning from the ciselnik join and keep it.
                if (row["operace"].SafeString() != "b")
                {
                    row["kod_nazev"] = parametryDochazky.NazevZKodu(kod);
                }

                if (row["prac_str"] != DBNull.Value)
                {
                    row["prac_str_nazev"] = CisStredisko.Nazev(Convert.ToString(row["prac_str"]));
                }
            }

            BraneVio.WriteLine("PorizeniDen", "NacistDen(os_cislo, cislo_pom, den) end");
            return dt;
        }

        /// <summary>
        /// Starts a row with id '|', so later Split('|') calls always find two parts. prac_str is
        /// the record's centre and kmen_str the person's home centre.
        /// </summary>
        private static DataRow _vlozitRadek(DataTable table, decimal os_cislo, short cislo_pom, string prac_str,
            string jmeno, string prijmeni, string kmen_str)
        {
            DataRow row = table.Rows.Add();
            row["os_cislo"] = os_cislo;
            row["cislo_pom"] = cislo_pom;
            row["id"] = "|";
            row["jmeno"] = prijmeni + " " + jmeno;
            row["pr"] = prijmeni;
            row["jm"] = jmeno;
            row["kmen_str"] = kmen_str;
            row["prac_str"] = prac_str;
            return row;
        }

        #region UpdateDen
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, DateTime den, int? kod, int? hod_od, int? min_od, int? hod_do, int? min_do, int? hod_doba, int? min_doba, string prac_str, string poznamka, string id, string original_id)
        {
            string c_pole1 = null;
            string c_pole2 = null;
            decimal? sazba = null;
            decimal? castka = null;
            string original_id_tmp = null;

            // The employment number is resolved as of the first day of den's month. c_pole1,
            // c_pole2, sazba and castka go through as null.
            short lcislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo, new DateTime(den.Year, den.Month, 1));

            UpdateDen(os_cislo, lcislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba, min_doba, prac_str,
                c_pole1, c_pole2, sazba, castka, original_id_tmp, id, original_id);
        }

        public static void UpdateDen(decimal os_cislo, short cislo_pom, int? hod_od, int? min_od, int? hod_do, int? min_do,
            int? hod_doba, int? min_doba, string c_pole1, string c_pole2, decimal? sazba, decimal? castka, string poznamka, string prac_str, int kod, DateTime den, string id)
        {
            // Only the parameter order differs; id is passed as both id and original_id.
            UpdateDen(os_cislo, cislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba
          , min_doba, prac_str, c_pole1, c_pole2, sazba, castka, poznamka, id, id);
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, short cislo_pom, DateTime den, int? kod, int? hod_od, int? min_od, int? hod_do,
            int? min_do, int? hod_doba, int? min_doba, string prac_str, string c_pole1, string c_pole2, decimal? sazba, decimal? castka, 
            string poznamka, string id, string original_id)
        {
            // Inputs go through InputChecker before the transaction opens and before any database
            // work.
            prac_str = InputChecker.Stredisko(prac_str, "prac_str");
            c_pole1 = InputChecker.Text(c_pole1, "c_pole1");
            c_pole2 = InputChecker.Text(c_pole2, "c_pole2");
            poznamka = InputChecker.Text(poznamka, "poznamka");

            // Everything below runs in one transaction. Any exception rolls it back and is
            // rethrown, so a failure part way through leaves no partial deletes or inserts.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    ParametryDochazky parametryDochazky = new ParametryDochazky();

                    // For this person and employment number, stamps from den up to
                    // den.NasledujiciDen() that have no duration and operace 't' get their seconds
                    // rewritten: 0 for departure codes and 1 otherwise. Example: an arrival at
                    // 08:15:37 becomes 08:15:01. Because NacistDen orders by cas, a departure and
                    // an arrival in the same minute then read departure first. The inserts below
                    // use the same convention.
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select id,cas, kod from v_dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString()
                        + " and cas between '" + F_DateTime.DateTimeToString17(den) + "' and '" + F_DateTime.DateTimeToString17(den.NasledujiciDen()) + "'"
                        + "  and (doba is null or doba='') "
                        + " and operace='t' order by cas ", null))
                    {
                        while (reader.Read())
                        {
                            int j = 0;
                            // pokud existuje k doplneni zaznam doplneny v robotu, doplnim ho
                            int id1 = GetNullOrData.GetInt32(reader, 0, 0);
                            DateTime cas = F_DateTime.String15ToDateTime(GetNullOrData.GetString(reader, 1));
                            int kod1 = GetNullOrData.GetInt32(reader, 2, 0);
                            if (parametryDochazky.IsKodOdchod(kod1))
                            {
                                j = 0;
                            }
                            else
                            {
                                j = 1;
                            }

                            cas = new DateTime(cas.Year, cas.Month, cas.Day, cas.Hour, cas.Minute, j);
                            SqlPrikaz.ExecuteNonQuery("update dch_casy set cas='" + F_DateTime.DateTimeToString17(cas) + "' where id=" + id1.ToString());
                        }
                    }
                    // With a null kod, only the seconds pass runs and no record is written.
                    if (kod != null)
                    {
                        string zpusob = CisDchKody.GetZpusob(kod.Value);

                        // For codes whose zpusob is 'c' or 'p', the entered duration is replaced
                        // by the day's planned working plus holiday hours, halved for 'p'. This is
                        // skipped when hod_doba is 9999, which the date-range overload sets for
                        // days without planned hours. Prhod and Svhod must both have values.
                        // Example: 8 planned hours with 'p' give 4 hours, so hod_doba is 4 and
                        // min_doba 0.
                        if (zpusob == "c" || zpusob == "p")
                        {
                            if (hod_doba.GetValueOrDefault() != 9999)
                            {
                                StrPracdnySvatky pracdny = PracdnySvatky.Get(os_cislo, cislo_pom, den, den, new DateTime(den.Year, den.Month, 1));
                                decimal delka = pracdny.Prhod.Value + pracdny.Svhod.Value;
                                if (zpusob == "p")
                                {
                                    delka /= 2;
                                }
                                int hod = 0, min = 0;
                                F_DateTime.DobaDecNaHodMin(delka, ref hod, ref min);
                                hod_doba = hod;
                                min_doba = min;
                            }
                        }

                        // A duration record is written when at least one of hod_doba and min_doba
                        // is set and they are not both zero; otherwise the arrival and departure
                        // path runs.
                        if ((hod_doba != null || min_doba != null) && !(hod_doba == 0 && min_doba == 0))//kod absence, odchod
                        {
                            if (hod_doba == null)
                            {
                                hod_doba = 0;
                            }
                            if (min_doba == null)
                            {
                                min_doba = 0;
                            }

                            // The sign comes from the hours only, and the minutes are added as
                            // they are. Example: -1 hour 30 minutes gives -90, and 0 hours -30
                            // minutes gives -30.
                            int minuty = hod_doba.Value * 60;

                            bool zaporna = false;
                            if (minuty < 0)
                            {
                                zaporna = true;
                            }

                            int nas = Math.Abs(minuty) + min_doba.Value;
                            if (zaporna)
                            {
                                nas *= (-1);
                            }

                            // Records written by this method carry operace 'r'; a duration
                            // record's Cas is midnight of den.
                            Dch_Casy.Str_Dch_Casy data = new Dch_Casy.Str_Dch_Casy();
                            data.Os_cislo = os_cislo;
                            data.Cislo_pom = cislo_pom;
                            data.Kod = kod.Value;
                            data.Operace = "r";
                            data.Prac_str = prac_str;
                            data.C_pole1 = c_pole1;
                            data.C_pole2 = c_pole2;
                            data.Poznamka = poznamka;
                            data.Sazba = sazba;
                            data.Castka = castka;
                            // 9999 stores a zero-length duration '00:00' instead of the computed
                            // minutes.
                            if (hod_doba.GetValueOrDefault() == 9999)
                            {
                                data.Doba = "00:00";
                            }
                            else
                            {
                                data.Doba = Cas_na_min.GetCas(nas);
                            }
                            data.Cas = new DateTime(den.Year, den.Month, den.Day);

                            // The existing records behind either half of id are deleted and one
                            // new duration record is inserted, so an edited duration row is
                            // replaced rather than updated in place. id must be non-null, because
                            // Split is called on it.
                            string[] ids = id.Split('|');
                            if (ids.Length != 0)
                            {
                                if (!string.IsNullOrEmpty(ids[0]))
                                {
                                    Dch_Casy.DbDelete(Convert.ToInt32(ids[0]));
                                }
                                if (ids.Length > 1 && !string.IsNullOrEmpty(ids[1]))
                                {
                                    Dch_Casy.DbDelete(Convert.ToInt32(ids[1]));
                                }
                            }
                            Dch_Casy.DbInsert(data);
                        }
                        else // kod prichodu a odchodu
                        {
                            // On this path, id must contain '|', because ids[1] is read below
                            // without a length check.
                            string[] ids = id.Split('|');
                            // An existing arrival is deleted when hod_od is cleared. Otherwise it
                            // is written at hh:mm:01 with the given kod, as an update when its id
                            // is above zero and as an insert when it is not.
                            if (!string.IsNullOrEmpty(ids[0]))
                            {
                                int idd = Convert.ToInt32(ids[0]);
                                if (hod_od == null)
                                {
                                    Dch_Casy.DbDelete(idd);
                                }
                                else
                                {
                                    if (min_od == null)
                                    {
                                        min_od = 0;
                                    }
                                    Dch_Casy.Str_Dch_Casy data = new Dch_Casy.Str_Dch_Casy();
                                    data.Os_cislo = os_cislo;
                                    data.Cislo_pom = cislo_pom;
                                    data.Kod = kod.Value;
                                    data.Operace = "r";
                                    data.Prac_str = prac_str;
                                    data.C_pole1 = c_pole1;
                                    data.C_pole2 = c_pole2;
                                    data.Poznamka = poznamka;
                                    data.Sazba = sazba;
                                    data.Castka = castka;
                                    data.Doba = "";
                                    // The seconds here are always 1, while a new arrival inserted
                                    // below takes 0 or 1 from IsKodOdchod.
                                    data.Cas = new DateTime(den.Year, den.Month, den.Day, hod_od.Value, min_od.Value, 1);
                                    if (idd > 0)
                                    {
                                        data.Id = idd;
                                        Dch_Casy.DbUpdate(data);
                                    }
                                    else
                                    {
                                        Dch_Casy.DbInsert(data);
                                    }
                                }
                            }
                            else if (kod != null && hod_od != null)
                            {
                                if (min_od == null)
                                {
                                    min_od = 0;
                                }
                                Dch_Casy.Str_Dch_Casy data = new Dch_Casy.Str_Dch_Casy();
                                data.Os_cislo = os_cislo;
                                data.Cislo_pom = cislo_pom;
                                data.Kod = kod.Value;
                                int j = 0;
                                if (!parametryDochazky.IsKodOdchod(data.Kod))
                                {
                                    j = 1;
                                }
                                data.Operace = "r";
                                data.Prac_str = prac_str;
                                data.C_pole1 = c_pole1;
                                data.C_pole2 = c_pole2;
                                data.Poznamka = poznamka;
                                data.Sazba = sazba;
                                data.Castka = castka;
                                data.Doba = "";
                                data.Cas = new DateTime(den.Year, den.Month, den.Day, hod_od.Value, min_od.Value, j);
                                Dch_Casy.DbInsert(data);
                            }

                            // The departure half works the same way, but it always writes the
                            // departure code and leaves sazba and castka unset.
                            if (!string.IsNullOrEmpty(ids[1]))
                            {
                                int idd = Convert.ToInt32(ids[1]);
                                if (hod_do == null)
                                {
                                    Dch_Casy.DbDelete(idd);
                                }
                                else
                                {
                                    if (min_do == null)
                                    {
                                        min_do = 0;
                                    }
                                    Dch_Casy.Str_Dch_Casy data = new Dch_Casy.Str_Dch_Casy();
                                    data.Os_cislo = os_cislo;
                                    data.Cislo_pom = cislo_pom;
                                    data.Kod = Globals.DchKody.KodOdchod;
                                    data.Operace = "r";
                                    data.Prac_str = prac_str;
                                    data.C_pole1 = c_pole1;
                                    data.C_pole2 = c_pole2;
                                    data.Poznamka = poznamka;
                                    data.Doba = "";
                                    // hod_do 24 is stored as 23:59:59 on den, which NacistDen
                                    // shows back as 24:00; other values are stored at hh:mm:00.
                                    // Example: 16:45 becomes 16:45:00.
                                    if (hod_do.GetValueOrDefault() == 24)
                                    {
                                        data.Cas = new DateTime(den.Year, den.Month, den.Day, 23, 59, 59);
                                    }
                                    else
                                    {
                                        data.Cas = new DateTime(den.Year, den.Month, den.Day, hod_do.Value, min_do.Value, 0);
                                    }
                                    if (idd > 0)
                                    {
                                        data.Id = idd;
                                        Dch_Casy.DbUpdate(data);
                                    }
                                    else
                                    {
                                        Dch_Casy.DbInsert(data);
                                    }
                                }
                            }
                            else if (hod_do != null)
                            {
                                if (min_do == null)
                                {
                                    min_do = 0;
                                }
                                Dch_Casy.Str_Dch_Casy data = new Dch_Casy.Str_Dch_Casy();
                                data.Os_cislo = os_cislo;
                                data.Cislo_pom = cislo_pom;
                                data.Kod = Globals.DchKody.KodOdchod;
                                data.Operace = "r";
                                data.Prac_str = prac_str;
                                data.C_pole1 = c_pole1;
                                data.C_pole2 = c_pole2;
                                data.Poznamka = poznamka;
                                data.Doba = "";
                                if (hod_do.GetValueOrDefault() == 24)
                                {
                                    data.Cas = new DateTime(den.Year, den.Month, den.Day, 23, 59, 59);
                                }
                                else
                                {
                                    data.Cas = new DateTime(den.Year, den.Month, den.Day, hod_do.Value, min_do.Value, 0);
                                }
                                if (hod_do == 0 )
                                {
                                    data.Cas = data.Cas.AddDays(0 );
                                }
                                Dch_Casy.DbInsert(data);
                            }
                        }

                        SqlPrikaz.Commit();
                    }
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, short cislo_pom, DateTime den, int? kod, int? hod_od, int? min_od, int? hod_do, int? min_do, int? hod_doba, int? min_doba, string prac_str, string c_pole1,
            decimal? sazba, decimal? castka, string poznamka, string id, string original_id)
        {
            // Same as the full overload, with c_pole2 passed as null.
            UpdateDen(os_cislo, cislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba, min_doba, prac_str, c_pole1, null, sazba, castka, poznamka, id, original_id);
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, short cislo_pom, DateTime den, DateTime datum_do, int? kod, int? hod_od, int? min_od, int? hod_do, int? min_do, int? hod_doba, int? min_doba, string prac_str, string c_pole1, string c_pole2,
           decimal? sazba, decimal? castka, string poznamka, string id, string original_id)
        {
            // Applies the same edit to each day from den to datum_do inclusive, each day in its
            // own call and transaction of the main overload. The time values are copied for each
            // day, so overrides made for one day do not carry into the next.
            ParametryDochazky parametryDochazky = new ParametryDochazky();
            for (DateTime d = den; d <= datum_do; d = d.AddDays(1))
            {
                int? hodDoba = hod_doba;
                int? hodOd = hod_od;
                int? minOd = min_od;
                int? hodDo = hod_do;
                int? minDo = min_do;
                // KodyAbs is a '|'-delimited text, and wrapping the code in pipes keeps a code
                // such as 1 from matching 12.
                if (kod != null && Globals.DchKody.KodyAbs.Contains("|" + kod.Value + "|"))
                {
                    StrPracdnySvatky pracdny = PracdnySvatky.Get(os_cislo, cislo_pom, d, d, new DateTime(d.Year, d.Month, 1));
                    // For absence codes allowed on free days, a day with no planned working or
                    // holiday hours gets its times cleared and hodDoba set to 9999. The main
                    // overload then skips the planned-hours calculation and writes a '00:00'
                    // duration.
                    if (ParametryDochazky.KodAbsenceProZapisVeVolnyDen(kod))
                    {
                        if ((pracdny.Svhod.SafeDecimal(0) + pracdny.Prhod.SafeDecimal(0)) == 0)
                        {
                            minDo = minOd = hodDo = hodOd = null;
                            hodDoba = 9999;
                        }
                    }
                    else
                    {
                        // Other absence codes skip the day unless the code is KodNS on a day with
                        // holiday hours. The day is skipped when absence_svatky is 'n' and the day
                        // has holiday hours. It is also skipped when the day has no planned hours,
                        // den does not match KalZacatek of the first Ddny entry, and some time
                        // value is nonzero. A null hod_od also satisfies hod_od != 0, and
                        // comparisons with a null Prhod or Svhod are false, so missing hours count
                        // as none.
                        if (!(Globals.DchKody.KodNS == kod && pracdny.Svhod > 0)
                            && ((Parametry.ParametrCti("absence_svatky") == "n" && pracdny.Svhod > 0)
                                || (!((pracdny.Prhod + pracdny.Svhod) > 0)
                                    && !(pracdny.Ddny.Count > 0 && pracdny.Ddny[0].KalZacatek.Value == den)//posledni den absence
                                    && (hod_od != 0 || (min_od != null && min_od != 0) || (hod_doba != null && hod_doba != 0) || (min_doba != null && min_doba != 0)))))
                        {
                            continue;
                        }
                    }
                }

                // min_doba is passed unchanged; only the start, end and duration hours can change
                // per day.
                UpdateDen(os_cislo, cislo_pom, d, kod, hodOd, minOd, hodDo, minDo, hodDoba, min_doba, prac_str, c_pole1, c_pole2, sazba, castka, poznamka, id, original_id);
            }
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(int kod, int? hod_od, int? min_od, int? hod_do, int? min_do, int? hod_doba, int? min_doba, string prac_str, string c_pole1, string c_pole2,
           decimal? sazba, decimal? castka, string original_id, DateTime den,
           decimal os_cislo, string jmeno,
           decimal original_os_cislo, short original_cislo_pom, DateTime original_den)
        {
            string poznamka = null;
            // Writes under the new os_cislo with original_cislo_pom, uses original_id for both ids
            // and passes no note.
            UpdateDen(os_cislo, original_cislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba,
                min_doba, prac_str, c_pole1, c_pole2, sazba, castka, poznamka, original_id, original_id);
        }

        //---------------------------- bez pole2
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(int kod, int? hod_od, int? min_od, int? hod_do, int? min_do, int? hod_doba, int? min_doba, string prac_str, string c_pole1,
            decimal? sazba, decimal? castka, string original_id, DateTime den,
            decimal os_cislo, string jmeno,
            decimal original_os_cislo, short original_cislo_pom, DateTime original_den)
        {
            string poznamka = null;
            // Same as the overload above, with c_pole2 passed as null.
            UpdateDen(os_cislo, original_cislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba,
                min_doba, prac_str, c_pole1, null, sazba, castka, poznamka, original_id, original_id);
        }
        //------------------------------- bez cisel

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, short cislo_pom, int kod, int? hod_od, int? min_od, int? hod_do, int? min_do,
            int? hod_doba, int? min_doba, string prac_str, string poznamka, string original_id, string id, DateTime den)
        {
            string c_pole1 = null;
            string c_pole2 = null;
            decimal? sazba = null;
            decimal? castka = null;
            // c_pole1, c_pole2, sazba and castka go through as null, and id is used as both id and
            // original_id.
            UpdateDen(os_cislo, cislo_pom, den, kod, hod_od, min_od, hod_do, min_do, hod_doba,
                min_doba, prac_str, c_pole1, c_pole2, sazba, castka, poznamka, id, id);
        }
        //-------------------------------

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDen(decimal os_cislo, short cislo_pom, DateTime? cas_od, DateTime? cas_do, DateTime? cas_doba, string prac_str, int kod, DateTime den, string id)
        {
            int? hod_od = null;
            int? min_od = null;
            int? hod_do = null;
            int? min_do = null;
            int? hod_doba = null;
            int? min_doba = null;

            // Only the hour and minute of each DateTime are used, so their date parts do not
            // matter. The note goes through as an empty string.
            if (cas_od != null)
            {
                hod_od = cas_od.Value.Hour;
                min_od = cas_od.Value.Minute;
            }
            if (cas_do != null)
            {
                hod_do = cas_do.Value.Hour;
                min_do = cas_do.Value.Minute;
            }
            if (cas_doba != null)
            {
                hod_doba = cas_doba.Value.Hour;
                min_doba = cas_doba.Value.Minute;
            }

            UpdateDen(os_cislo, cislo_pom, den, kod, hod_od, min_od, hod_do,
               min_do, hod_doba, min_doba, prac_str, null, null, null, null, string.Empty, id, id);
        }

        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteZaznam(decimal os_cislo, short cislo_pom, DateTime den, string id, string original_id)
        {
            // Deletes the arrival and departure records named by the two halves of id in one
            // transaction, then calls Dch_Casy.ZmenaVCase for the person and employment number
            // with den.PrvniDen(). An id without '|' throws on ids[1], and the transaction is
            // rolled back.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string[] ids = id.Split('|');
                    if (!string.IsNullOrEmpty(ids[0]))
                    {
                        Dch_Casy.DbDelete((int)Convert.ToInt32(ids[0]));
                    }
                    if (!string.IsNullOrEmpty(ids[1]))
                    {
                        Dch_Casy.DbDelete((int)Convert.ToInt32(ids[1]));
                    }
                    Dch_Casy.ZmenaVCase(os_cislo, cislo_pom, den.PrvniDen());
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public static void DeleteZaznam(decimal os_cislo, short cislo_pom, DateTime den, string id, string original_id,
            decimal original_os_cislo, short original_cislo_pom, DateTime original_den)
        {
            // Only the original_* values and original_id are used; the current values are ignored.
            DeleteZaznam(original_os_cislo, original_cislo_pom, original_den, original_id, original_id);
        }

        public static void DeleteZaznam(decimal os_cislo, short cislo_pom, DateTime den, string id, string original_id,
            string prac_str, int kod)
        {
            // prac_str, kod and original_id are ignored, and id is used for both.
            DeleteZaznam(os_cislo, cislo_pom, den, id, id);
        }
        #endregion UpdateDen

        /// <summary>
        /// Nacte temp data dochazky. Vrati pole casu za den
        /// </summary>
        public static List<StrPorizeniZazn> NacistDenList(decimal adc_os_cislo, short ai_cislo_pom, DateTime ad_den)
        {
            // Loads the day through the single-day NacistDen and converts each row. Every column
            // that may be null is copied only when present, so a missing value stays null in the
            // item.
            List<StrPorizeniZazn> data = new List<StrPorizeniZazn>();
            DataTable dt = NacistDen(adc_os_cislo, ai_cislo_pom, ad_den);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrPorizeniZazn item = new StrPorizeniZazn();
                // The id keeps its 'arrival|departure' text form, so it can be passed back
                // unchanged to UpdateDen and DeleteZaznam.
                item.Id = Convert.ToString(dt.Rows[i]["id"]);
                // The person and employment number come from Globals.OsCisloPomer, not from the
                // arguments or the row.
                item.Os_cislo = Globals.OsCisloPomer.OsCislo;
                item.Cislo_pom = Globals.OsCisloPomer.CisloPom;
                item.Prac_str = null;
                if (dt.Rows[i]["prac_str"] != DBNull.Value)
                {
                    item.Prac_str = Convert.ToString(dt.Rows[i]["prac_str"]);
                }

                // Den is always the requested day, even for rows whose den column differs.
                item.Den = ad_den;

                if (dt.Rows[i]["kod"] != DBNull.Value)
                {
                    item.Kod = Convert.ToInt32(dt.Rows[i]["kod"]);
                }

                item.Hod_od = null;
                if (dt.Rows[i]["hod_od"] != DBNull.Value)
                {
                    item.Hod_od = Convert.ToInt32(dt.Rows[i]["hod_od"]);
                }

                item.Min_od = null;
                if (dt.Rows[i]["min_od"] != DBNull.Value)
                {
                    item.Min_od = Convert.ToInt32(dt.Rows[i]["min_od"]);
                }

                // _cas builds a time on ad_den from the hour and minute. An end shown as 24:00
                // becomes midnight of the next day, because AddHours carries over.
                item.Cas_od = _cas(ad_den, item.Hod_od, item.Min_od);

                item.Hod_do = null;
                if (dt.Rows[i]["hod_do"] != DBNull.Value)
                {
                    item.Hod_do = Convert.ToInt32(dt.Rows[i]["hod_do"]);
                }

                item.Min_do = null;
                if (dt.Rows[i]["min_do"] != DBNull.Value)
                {
                    item.Min_do = Convert.ToInt32(dt.Rows[i]["min_do"]);
                }

                item.Cas_do = _cas(ad_den, item.Hod_do, item.Min_do);

                item.Hod_doba = null;
                if (dt.Rows[i]["hod_doba"] != DBNull.Value)
                {
                    item.Hod_doba = Convert.ToInt32(dt.Rows[i]["hod_doba"]);
                }

                item.Min_doba = null;
                if (dt.Rows[i]["min_doba"] != DBNull.Value)
                {
                    item.Min_doba = Convert.ToInt32(dt.Rows[i]["min_doba"]);
                }

                item.Cas_doba = _cas(ad_den, item.Hod_doba, item.Min_doba);

                item.C_pole1 = null;
                if (dt.Rows[i]["c_pole1"] != DBNull.Value)
                {
                    item.C_pole1 = Convert.ToString(dt.Rows[i]["c_pole1"]);
                }
                item.C_pole2 = null;
                if (dt.Rows[i]["c_pole2"] != DBNull.Value)
                {
                    item.C_pole2 = Convert.ToString(dt.Rows[i]["c_pole2"]);
                }

                item.Castka = null;
                if (dt.Rows[i]["castka"] != DBNull.Value)
                {
                    item.Castka = Convert.ToDecimal(dt.Rows[i]["castka"]);
                }
                item.Sazba = null;
                if (dt.Rows[i]["sazba"] != DBNull.Value)
                {
                    item.Sazba = Convert.ToDecimal(dt.Rows[i]["sazba"]);
                }

                data.Add(item);
            }
            return data;
        }

        public static bool DataOK(decimal os_cislo, short cislo_pom, DateTime den, DateTime dat_do, int kod, int? hod_od, int? min_od, int? hod_do,
            int? min_do, int? hod_doba, int? min_doba, string id, out string text)
        {
            BraneVio.WriteLine("PorizeniDen", "DataOK start");
            // Returns false with a message in text for the first problem found. Otherwise it
            // returns true with an empty text.
            text = "";
            string zpusob = CisDchKody.GetZpusob(kod);

            // Whole-day ('c') and half-day ('p') codes are checked against the day's other
            // entries. Any existing whole-day entry blocks, two half-day entries block, and one
            // half-day entry blocks a new whole-day one. Example: one existing 'p' and a new 'p'
            // pass, while one 'p' and a new 'c' fail.
            if (zpusob == "c" || zpusob == "p") // pocitaji se k dennimu limitu
            {
                DataTable dt = NacistDen(os_cislo, cislo_pom, den);
                int pocet_p = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string lid = Convert.ToString(dt.Rows[i]["id"]);
                    // The row being edited is excluded by comparing its id with the row ids from
                    // NacistDen, so id must be in the same text form.
                    if (id != lid)
                    {
                        string lzpusob = CisDchKody.GetZpusob(Convert.ToInt32(dt.Rows[i]["kod"]));
                        if (lzpusob == "c") // cela
                        {
                            text = "Nelze pokračovat,pro den " + den.ToString("dd.MM.yyyy") + " je již zadán kód celodenní nepřítomnosti";
                            return false;
                        }
                        else if (lzpusob == "p")
                        {
                            pocet_p++;
                        }
                    }
                }

                if (pocet_p >= 2)
                {
                    text = "Nelze pokračovat, pro den " + den.ToString("dd.MM.yyyy") + " již jsou zadány dva záznamy pro půldenní nepřítomnosti";
                    return false;
                }
                else if (pocet_p == 1 && zpusob == "c")
                {
                    text = "Nelze pokračovat, pro den " + den.ToString("dd.MM.yyyy") + " již je zadán záznam pro půldenní nepřítomnost. Nelze zadat celodenní";
                    return false;
                }
            }
            else
            {
                // Codes other than 'c' and 'p' get range checks on every time field, and then a
                // PPD check when the code is a PPD code.
                if (!_testHod(hod_od))
                {
                    text = "Nelze pokračovat. V položce \"Hod od\" je neplatná hodnota ";
                    return false;
                }
                if (!_testHod(hod_do))
                {
                    text = "Nelze pokračovat. V položce \"Hod do\" je neplatná hodnota ";
                    return false;
                }
                if (!_testMin(min_od))
                {
                    text = "Nelze pokračovat. V položce \"Min od\" je neplatná hodnota ";
                    return false;
                }
                if (!_testMin(min_do))
                {
                    text = "Nelze pokračovat. V položce \"Min do\" je neplatná hodnota ";
                    return false;
                }
                if (!_testHod(hod_doba))
                {
                    text = "Nelze pokračovat. V položce \"Doba hod\" je neplatná hodnota ";
                    return false;
                }
                if (!_testMin(min_doba))
                {
                    text = "Nelze pokračovat. V položce \"Doba min\" je neplatná hodnota ";
                    return false;
                }

                ParametryDochazky params1 = new ParametryDochazky();
                if (params1.IsKodPPD(kod))
                {
                    // Null times count as 0, and the span runs from den plus the start time to den
                    // plus the end time. Example: 8:30 to 12:00 gives den 08:30 to den 12:00.
                    TimeSpan ts = new TimeSpan(hod_od ?? 0, min_od ?? 0, 0);
                    TimeSpan ts1 = new TimeSpan(hod_do ?? 0, min_do ?? 0, 0);

                    TDateSpan dts = new TDateSpan((TDate)den.AddMinutes(ts.TotalMinutes), (TDate)den.AddMinutes(ts1.TotalMinutes));

                    text = Pozadavekabsence.ValidacePPD(os_cislo,cislo_pom,null, kod, dts);
                    // Any non-empty text from ValidacePPD is the failure message returned to the
                    // caller.
                    if(!String.IsNullOrEmpty(text))
                    {
                        return false;
                    }
                }
            }
            BraneVio.WriteLine("PorizeniDen", "DataOK end");
            return true;
        }

        public static bool PosledniIntevalovyPruchodOk(decimal os_cislo, short cislo_pom, int ai_kod, DateTime cas, out string text, out string opakovany_pruchod, out DateTime? ad_posl_pruchod)
        {

            // Checks that an interval code continues the sequence of earlier interval stamps: an
            // opening code must not follow another opening, and a closing code must follow an
            // opening. True is returned without a query when interval testing is off or the code's
            // zpusob is not 'i'.
            text = string.Empty;
            opakovany_pruchod = string.Empty;
            ad_posl_pruchod = null;

            if (!ParametryDochazky.TestujIntervalovyPruchod)
            {
                return true;
            }
            if (CisDchKody.GetZpusob(ai_kod) != "i")
            {
                return true;
            }

            ParametryDochazky parametryDochazky = new ParametryDochazky();
            bool kodkonce = parametryDochazky.IsKodOdchod(ai_kod);

            bool result = true;
            int kod = 0;
            bool konec = false;

            // With no earlier interval stamp, the out value stays default(DateTime), not null, and
            // the result is true.
            ad_posl_pruchod = new DateTime();

            // Only the latest interval stamp before cas matters: the query orders by time
            // descending and only the first row is read.
            string sra = "select A.kod, A.cas from v_dch_casy A, dch_kody B " +
                " where A.os_cislo= @os_cislo and A.cislo_pom= @cislo_pom and A.kod=B.vyr_kod " +
                " and A.cas<@cas " +
                " and B.zpusob='i' " +
                " order by A.cas Desc ";

            IDataReader reader = null;

            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            pp.Add(new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom));
            // cas is bound as text in the DateTimeToString17 form, since stored times are compared
            // as text.
            pp.Add(new VelmeZo("cas", System.Data.DbType.String, F_DateTime.DateTimeToString17(cas)));

            try
            {
                reader = SqlPrikaz.ExecuteReader(sra, ref pp);

                if (reader.Read())
                {
                    // A null kod reads as -1, which takes the branch for a missing opening stamp.
                    kod = GetNullOrData.GetInt32(reader, 0, -1);
                    ad_posl_pruchod = GetNullOrData.GetDateTimeFromString17(reader, 1, DateTime.MinValue);
                    konec = parametryDochazky.IsKodOdchod(kod);

                    // Example: a previous closing stamp followed by a new closing code fails with
                    // opakovany_pruchod 'konec', and a previous opening followed by a new opening
                    // fails with 'start'.
                    if (kod > 0)
                    {
                        if (kodkonce)
                        {
                            if (konec)
                            {
                                text = "[%Zadáváte kód pro ukončení intervalu, ale předchozím kódem je také kód, který ukončoval interval%].";
                                opakovany_pruchod = "konec";
                                result = false;
                            }
                        }
                        else
                        {
                            if (!konec)
                            {
                                text = "[%Zadáváte kód pro otevření intervalu, ale předchozím kódem je také kód, který interval otevíral%].";
                                opakovany_pruchod = "start";
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        if (kodkonce)
                        {
                            text = "[%Zadáváte kód pro ukončení intervalu, ale neexistuje žádný kód, který by interval otevíral%].";
                            opakovany_pruchod = "konec";
                            result = false;
                        }
                    }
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

            return result;
        }

        private static bool _testHod(int? hod)
        {
            // Accepts null and any hour from -24 to 24. Negative values must pass because
            // UpdateDen accepts negative durations. Example: 24 passes and 25 fails.
            if (hod != null && Math.Abs(hod.Value) > 24)
            {
                return false;
            }
            return true;
        }

        private static bool _testMin(int? min)
        {
            // Accepts null and any minute from -59 to 59. Example: 59 passes and 60 fails.
            if (min != null && Math.Abs(min.Value) > 59)
            {
                return false;
            }

            return true;
        }

        private static DateTime? _cas(DateTime ad_den, int? ai_hod, int? ai_min)
        {
            DateTime? data = null;
            // Returns null only when both parts are null; otherwise it returns midnight of ad_den
            // plus the parts that are given. Example: a null hour and 30 minutes give 00:30.
            if (ai_hod != null || ai_min != null)
            {
                data = new DateTime(ad_den.Year, ad_den.Month, ad_den.Day);
                if (ai_hod != null)
                {
                    data = data.Value.AddHours(ai_hod.Value);
                }
                if (ai_min != null)
                {
                    data = data.Value.AddMinutes(ai_min.Value);
                }
            }
            return data;
        }
    }
}
