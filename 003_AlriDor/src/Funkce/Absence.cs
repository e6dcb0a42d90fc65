/*
 * Holds the absence code lists used to classify rows of the absence table, together with static
 * queries over that table. Each code list is a pipe-delimited string such as |521|. The composite
 * properties join the fixed field lists with two codes that Parametr_cti reads for today's date,
 * so their content follows that parameter. Kody_MimEvi is instead loaded from ciselnik on first
 * use and kept in the instance. The static methods count absences, sum interruption days or hours,
 * and find an unbroken run of absences from a date; StringToArray turns a pipe list into the
 * short[] that Exist and AbsenceOdDo take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Dochazka;

namespace AlriDor.Funkce
{
    public class Absence
    {
        /// <summary>
        /// Kódy nahrad DPN
        /// </summary>
        public string Kody_DPN
        {
            get
            {
                // Every list keeps a pipe on each side of each code, so joining gives doubled
                // pipes such as |878||511| while each code still appears as |code|.
                return Kody_Nahrady + Kody_Nemocenske;
            }
        }

        /// <summary>
        /// Kódy nahrad DPN
        /// </summary>
        public string Kody_Nahrady
        {
            get
            {
                return _kody_NahradaNem + _kody_NahradaPu + _kody_NahradaNu + _kody_NahradaKar;
            }
        }

        /// <summary>
        /// Kódy nemocenských
        /// </summary>
        public string Kody_Nemocenske
        {
            get
            {
                // Builds on Kody_Nemoc, so each read queries Parametr_cti twice, there and in
                // Kody_Rodicak4; unlike Kody_Marod it takes no _kody_NahrZak codes.
                return Kody_Nemoc + _kody_PUraz + _kody_NUraz + _kody_Karantena + _kody_Osetrovacka
                    + _kody_Materska + _kody_Rodicak + Kody_Rodicak4;
            }
        }

        /// <summary>
        /// Kódy nemocí
        /// </summary>
        public string Kody_Nemoc
        {
            get
            {
                // The parameter code is appended with a closing pipe, e.g. a parameter value of
                // 900 gives |511|811|812|833|836|900|.
                return "|511|811|812|833|836|" + Kody_NZP + "|";
            }
        }

        /// <summary>
        /// Kód pro nemoc z povolání
        /// </summary>
        public int Kody_NZP
        {
            get
            {
                // Read on every access with today's date, so the value follows whatever the
                // parameter holds for the current day.
                return Parametr_cti.GetInt32("NEM_Z_POVOLANI", DateTime.Today);
            }
        }

        /// <summary>
        /// Kód rodičáku4
        /// </summary>
        public string Kody_Rodicak4
        {
            get
            {
                // Wrapped in pipes so it has the same shape as the fixed lists.
                int parametr = Parametr_cti.GetInt32("rod_dov_4rok", DateTime.Today);
                return "|" + parametr.ToString() + "|";
            }
        }

        /// <summary>
        /// Kódy pracovních úrazů
        /// </summary>
        public string Kody_PUraz
        {
            get
            {
                return _kody_PUraz;
            }
        }

        /// <summary>
        /// Kódy nepracovních úrazů
        /// </summary>
        public string Kody_NUraz
        {
            get
            {
                return _kody_NUraz;
            }
        }

        /// <summary>
        /// Kódy karantény
        /// </summary>
        public string Kody_Karantena
        {
            get
            {
                return _kody_Karantena;
            }
        }

        public string Kody_Osetrovacka
        {
            get
            {
                return _kody_Osetrovacka;
            }
        }

        /// <summary>
        /// Kódy náhrad
        /// </summary>
        public string Kody_NahrZak
        {
            get
            {
                return _kody_NahrZak;
            }
        }

        /// <summary>
        /// Kódy maroda (nemoci, úrazu, karantény, ošetřovačky a nahrad za plat)
        /// </summary>
        public string Kody_Marod
        {
            get
            {
                // Overlaps with Kody_Nahrady: _kody_NahrZak repeats the 861 to 868 codes of the
                // four _kody_Nahrada fields, without their 87x codes.
                return Kody_Nemoc + Kody_PUraz + Kody_NUraz + Kody_Karantena + Kody_Osetrovacka + Kody_NahrZak;
            }
        }

        /// <summary>
        /// Kódy materskej
        /// </summary>
        public string Kody_Materska
        {
            get
            {
                return _kody_Materska;
            }
        }

        /// <summary>
        /// Kódy rodičáku
        /// </summary>
        public string Kody_Rodicak
        {
            get
            {
                return _kody_Rodicak;
            }
        }

        /// <summary>
        /// Kódy dovolené
        /// </summary>
        public string Kody_Dovolena
        {
            get
            {
                return _kody_Dovolena;
            }
        }

        /// <summary>
        /// Kód Mimoř. dov., Služ. nepřít.
        /// </summary>
        public string Kody_MimEvi
        {
            get
            {
                // Loaded lazily: the query runs only while the cached field is empty or
                // whitespace, so if ciselnik has no row with ind_abs 3 it runs again on every
                // read.
                if (string.IsNullOrWhiteSpace(_kody_MimEvi))
                {
                    string sql = "SELECT kod FROM ciselnik WHERE ind_abs = '3'";
                    using (IDataReader r = SqlPrikaz.ExecuteReader(sql))
                    {
                        while (r.Read())
                        {
                            short kod = GetNullOrData.GetInt16(r, "kod", -1);
                            // Codes are joined by single pipes with none at the ends, e.g. rows
                            // 101 and 102 give 101|102, a different shape from the |code| lists of
                            // the other properties.
                            if (_kody_MimEvi.Length > 0)
                            {
                                _kody_MimEvi += "|";
                            }
                            if (kod != -1)
                            {
                                _kody_MimEvi += kod.ToString();
                            }
                        }
                    }
                }
                return _kody_MimEvi;
            }
        }


        /// <summary>
        /// Fixed code lists; each starts and ends with a pipe.
        /// </summary>
        private string _kody_NahradaNem = "|861|862|871|872|";
        private string _kody_NahradaPu = "|865|866|875|876|";
        private string _kody_NahradaNu = "|863|864|873|874|";
        private string _kody_NahradaKar = "|867|868|877|878|";

        private string _kody_PUraz = "|508|823|824|835|838|";
        private string _kody_NUraz = "|509|813|814|834|837|";
        private string _kody_Karantena = "|831|832|839|840|";
        private string _kody_Osetrovacka = "|512|842|843|844|841|";
        private string _kody_Materska = "|852|";
        private string _kody_Rodicak = "|510|";
        private string _kody_NahrZak = "|861|862|863|864|865|866|867|868|";
        private string _kody_Dovolena = "|521|";
        /// <summary>
        /// Cache for Kody_MimEvi; empty means not yet loaded.
        /// </summary>
        private string _kody_MimEvi = string.Empty;

        /// <summary>
        /// Secte dny preruseni (kod 842) se zacatkem v obdobi dat_od - dat_do
        /// </summary>
        /// <returns>pocet dnu prerusi OCR</returns>
        public static decimal NactiDnyPrerusOcr(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            // Sums only negative dny, so the result is zero or below; BETWEEN makes both dat_od
            // and dat_do inclusive, and rows with zpet_propl 's' are left out.
            string sql = "SELECT sum(dny) " +
                " FROM absence " +
                " WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) +
                "     AND cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom) +
                "     AND dat_od BETWEEN " + SqlPrikaz.ValueToString(dat_od) + " AND " + SqlPrikaz.ValueToString(dat_do) +
                "     AND kod = 842 " +
                "     AND dny < 0 " +
                "     AND (zpet_propl <> 's' or zpet_propl is null)";
            // SUM yields NULL when no row matches; zero is passed as the fallback for that case.
            return SqlPrikaz.ExecuteScalarDecimal(sql, decimal.Zero);
        }

        /// <summary>
        /// Odecita prerusi otcovske
        /// </summary>
        public static decimal NactiDnyPrerusOtcovska(DateTime dat_od, DateTime dat_do, int c_dokladu)
        {
            // Bound parameters carry the dates and the document number; c_dokladu is sent as a
            // decimal.
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("dat_od", DbType.Date, dat_od));
            parametry.Add(new VelmeZo("dat_do", DbType.Date, dat_do));
            parametry.Add(new VelmeZo("c_dokladu", DbType.Decimal, c_dokladu));

            // Sums hod_zam for one c_dokladu whose dat_zam falls inclusively in the range, with 0
            // as the fallback.
            return SqlPrikaz.ExecuteScalar<decimal>("select sum(hod_zam) from absence_otcovska where  dat_zam between @dat_od and @dat_do and c_dokladu=@c_dokladu", 0, ref parametry);
        }

        /// <summary>
        /// Existuje absence aKod?
        /// </summary>
        /// <param name="aKody">kody absenci, které se mají hladat</param>
        /// <param name="aOsCislo">osobni cislo. Pokud nevyplneno, na osobni cislo se nefiltruje</param>
        /// <param name="aDatabaze">Databaze, kde se hleda (pokud neni vyplnena, hleda se na aktualni databazi)</param>
        /// <param name="aTabulky">Dalsi tabulky pripojene do dotazu</param>
        /// <param name="aPodminka">Dalsi podminka</param>
        public static short Exist(short[] aKody, decimal? aOsCislo, short? aCisloPom, string aDatabaze, string aTabulky, string aPodminka)
        {
            // Builds a COUNT query by appending AND clauses to WHERE 1 = 1, so each filter is
            // optional.
            string sql = "SELECT COUNT(*) FROM ";
            if (!string.IsNullOrEmpty(aDatabaze))
            {
                // Prepended with no separator, so aDatabaze must already end with whatever
                // qualifier joins it to the table name.
                sql += aDatabaze.Trim();
            }
            sql += "absence ";
            if (!string.IsNullOrEmpty(aTabulky))
            {
                // Extra tables are joined by comma, so their join conditions must come through
                // aPodminka.
                sql = sql + "," + aTabulky.Trim() + " ";
            }
            sql += "WHERE 1 = 1 ";
            if (aOsCislo.HasValue)
            {
                sql = sql + "AND absence.os_cislo = " + aOsCislo.ToString() + " ";
            }
            if (aCisloPom.HasValue)
            {
                sql = sql + "AND absence.cislo_pom = " + ((short?)aCisloPom).ToString() + " ";
            }
            // An empty aKody adds no code filter, so absences of every code are counted.
            if (aKody.Length != 0)
            {
                string kody = string.Join<short>(",", aKody);
                sql = sql + "AND absence.kod IN(" + kody + ") ";
            }
            sql += "AND (absence.zpet_propl <> 's' or absence.zpet_propl IS NULL) ";
            if (!string.IsNullOrEmpty(aPodminka))
            {
                // Appended as it stands after AND, so it must be a complete SQL condition.
                sql = sql + "AND " + aPodminka.Trim();
            }

            return (short)SqlPrikaz.ExecuteScalarInt16(sql);
        }

        /// <summary>
        /// Pokud existuje absence od/do, pak naplni properties OD/DO hodnotami
        /// </summary>
        public static bool AbsenceOdDo(short[] aKody, decimal? aOsCislo, short? aCisloPom, DateTime aDatum, ref DateTime aDatumOd, ref DateTime aDatumDo, ref string aErr)
        {
            bool aRet = false;
            bool zamentnut = false;
            string kody = "";
            IDataReader r = null;

            // Both early returns give false and leave aDatumOd, aDatumDo and aErr untouched.
            if (aOsCislo == null) //Pokud je os_cislo prazdne, nemelo by to projit ani do toho mavat
            {
                return aRet;
            }

            if (aKody.Length == 0)
            {
                return aRet;
            }

            // e.g. {521, 511} becomes 521,511 for the IN lists below.
            kody = string.Join<short>(",", aKody);

            string sql = "";
            sql += "SELECT dat_od, dat_do, hodiny, hodiny_posl FROM absence WHERE ";
            sql = sql + "absence.os_cislo = " + aOsCislo.ToString() + " ";
            if (aCisloPom.HasValue)
            {
                sql = sql + "AND absence.cislo_pom = " + ((short?)aCisloPom).ToString() + " ";
            }
            sql = sql + "AND absence.kod IN(" + kody + ") ";
            sql = sql + "AND absence.dat_od >= " + SqlPrikaz.ValueToString(aDatum) + " ";
            sql += "AND (absence.zpet_propl <> 's' or absence.zpet_propl IS NULL) ";
            // The subselect repeats the outer filters to get the earliest matching dat_od.
            sql += "AND dat_od >= (SELECT MIN(dat_od) FROM absence WHERE ";
            sql = sql + "absence.os_cislo = " + aOsCislo.ToString() + " ";
            if (aCisloPom.HasValue)
            {
                sql = sql + "AND absence.cislo_pom = " + ((short?)aCisloPom).ToString() + " ";
            }
            sql = sql + "AND absence.kod IN(" + kody + ") ";
            sql = sql + "AND absence.dat_od >= " + SqlPrikaz.ValueToString(aDatum) + " ";
            sql += "AND (absence.zpet_propl <> 's' or absence.zpet_propl IS NULL)) ";
            // Ordering by cislo_pom first means that, with no aCisloPom given, rows of the lowest
            // cislo_pom are walked first.
            sql += "ORDER BY absence.cislo_pom,absence.dat_od";
            DateTime datOd = DateTime.MinValue;
            DateTime datDo = DateTime.MinValue;
            try
            {
                r = SqlPrikaz.ExecuteReader(sql);
                while (r.Read())
                {
                    // A flag set on the previous row stops the loop before this row is used, so
                    // the row that set it still counts.
                    if (zamentnut)
                    {
                        break;
                    }
                    object data = null;
                    DateTime aDat_od = DateTime.MinValue;
                    data = GetNullOrData.GetDbDateTime(r, "dat_od");
                    if ((data != null) && (data != DBNull.Value))
                    {
                        aDat_od = Convert.ToDateTime(data);
                    }
                    // The first row read fixes the start of the run.
                    if (datOd == DateTime.MinValue)
                    {
                        datOd = aDat_od;
                    }
                    DateTime aDat_do = DateTime.MinValue;
                    data = GetNullOrData.GetDbDateTime(r, "dat_do");
                    if ((data != null) && (data != DBNull.Value))
                    {
                        aDat_do = Convert.ToDateTime(data);
                    }
                    decimal aHodiny = GetNullOrData.GetDecimal(r, "hodiny", decimal.Zero);
                    decimal docfHodinyPosl = GetNullOrData.GetDecimal(r, "hodiny_posl", decimal.Zero);
                    // A positive hodiny_posl ends the run after this row, whose dat_do is still
                    // taken.
                    if (docfHodinyPosl > decimal.Zero)
                    {
                        zamentnut = true;
                    }
                    // From the second row on, a row extends the run only if it starts the day
                    // after the current end and has no positive hodiny; otherwise the end stays at
                    // the previous dat_do. Example: rows for days 1–5, 6–10 and 15–20 of a month:
                    // day 6 is 5 + 1, so the end moves to 10; day 15 is not 11, so the end stays
                    // 10 and the result is days 1–10.
                    if (datDo != DateTime.MinValue)
                    {
                        if (datDo.AddDays(1.0) != aDat_od)
                        {
                            zamentnut = true;
                            aDat_do = datDo;
                        }
                        else if (aHodiny > decimal.Zero)
                        {
                            zamentnut = true;
                            aDat_do = datDo;
                        }
                    }
                    datDo = aDat_do;
                }
                // True even when no row matched; both outputs are then DateTime.MinValue.
                aRet = true;
            }
            catch (Exception ex)
            {
                // On failure the message, plus any inner message, goes to aErr and false is
                // returned.
                aErr = ex.Message;
                if (ex.InnerException != null)
                {
                    aErr += ex.InnerException.Message;
                }
            }
            finally
            {
                // Written in finally, so even after an exception the caller gets the range found
                // up to that row.
                aDatumOd = datOd;
                aDatumDo = datDo;
                if (r != null)
                {
                    r.Close();
                    r.Dispose();
                }
            }
            return aRet;
        }

        public static short[] StringToArray(string aString)
        {
            List<short> ret = new List<short>();
            // Null input throws here.
            aString = aString.Trim();
            int nDelkaStr = aString.Length;
            string sValue = "";
            for (int i = 0; nDelkaStr > i; i++)
            {
                string znak = aString.Substring(i, 1);
                // Each run of digits becomes one value and any other character ends a run, e.g.
                // |521|511| gives {521, 511}, and -5 gives {5} because the sign is dropped.
                if (char.IsNumber(Convert.ToChar(znak)))
                {
                    sValue += znak;
                }
                else if (!string.IsNullOrEmpty(sValue))
                {
                    // A run above 32767 makes Convert.ToInt16 throw OverflowException.
                    ret.Add(Convert.ToInt16(sValue));
                    sValue = "";
                }
            }
            // Flushes a run that reaches the end of the string, e.g. 12a3 gives {12, 3}.
            if (!string.IsNullOrEmpty(sValue))
            {
                ret.Add(Convert.ToInt16(sValue));
            }
            return ret.ToArray();
        }
    }
}
