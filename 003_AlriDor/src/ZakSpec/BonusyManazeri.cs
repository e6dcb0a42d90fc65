/*
 * Builds and saves a per-employee manager bonus grid. GetDataBonusy reads employment relations in
 * the given cost centres whose employee has a category-4 pom_zal record in a yearly window. It
 * keeps only rows that pass row rights and the relation that is valid in the period. It then fills
 * the table from GetTableBonus with base wage, maximum bonus, the entered bonus and its EUR value,
 * superiors and the PLE text. Every per-row lookup uses one key date derived from GetStopDate, and
 * Update and UpdatePLE write at the date they are given, so an edit must pass back the row's datum
 * to replace the shown values. GetDictMzdy separately sums pom_zal tariffs per relation over the
 * same window.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;

using Telerik.Web.UI;


namespace AlriDor.ZakSpec
{
    /// <summary>
    /// Has no fields; each call reads the current period, the logged-in user and row rights from
    /// Globals, so results depend on the session.
    /// </summary>
    public class BonusyManazeri
    {
        /// <summary>
        /// Column names here are the keys GetDataBonusy writes; bonus, bonus_eur and bonus_proc
        /// hold DBNull when no bonus is stored, while the other columns always get a value.
        /// </summary>
        private DataTable GetTableBonus()
        {
            DataTable table = new DataTable
            {
                Columns =
            {
                {"os_cislo", typeof(decimal)},
                {"cislo_pom", typeof(Int16)},
                {"datum", typeof(DateTime)},
                {"zamestnanec", typeof(string)},
                {"prac_str", typeof(string)},
                {"zakl_mzda", typeof(decimal)},
                {"bonus_max", typeof(decimal)},
                {"bonus", typeof(decimal)},
                {"bonus_proc", typeof(decimal)},
                {"bonus_eur", typeof(decimal)},
                {"nadrizeny", typeof(string)},
                {"vykon_vedouci", typeof(string)},
                {"rozdil", typeof(decimal)}
            }
            };

            return table;
        }

        public DataTable GetDataBonusy(string aStrediska)
        {
            String lSQL = "";

            var table = GetTableBonus();

            // Key date for every lookup and for the row's datum column; GetStopDate returns its
            // fallback value when the parameter is empty, and that value is then passed through
            // PrvniDen.
            var lDatOsv = GetStopDate().PrvniDen();
            var lObdobi = Globals.AktObdobi;
            // Yearly window runs from 1 April of the previous year to 1 March of the period's
            // year; for a period in year Y, pom_zal dates between 1 April of Y-1 and 1 March of Y
            // qualify.
            var lDatRokOd = new DateTime(Globals.AktObdobi.Year - 1, 4, 1);
            var lDatRokDo = new DateTime(Globals.AktObdobi.Year, 3, 1);

            // An empty centre list, or a zero percentage (parameter missing or unparsable),
            // returns the empty but fully typed table.
            if (string.IsNullOrEmpty(aStrediska))
                return table;
            var lStrediska = StrediskaDoSql(aStrediska);

            var lBonus = GetProcBonus();
            if (lBonus == 0)
                return table;

            var lStrOrganizace = new StrukturaOrganizace();

            // Selects relations in the chosen centres that overlap the window, for employees with
            // at least one pom_zal record in the window having category 4, druh_pom '1' and a null
            // premie_proc_ind; ordered by os_cislo.
            lSQL =
                $"SELECT p.os_cislo, p.cislo_pom, p.prac_str, z.jmeno, z.prijmeni, z.titul " +
                $"FROM prac_pom p, pracovnici z WHERE " +
                $"z.os_cislo IN ( " +
                $"SELECT DISTINCT os_cislo FROM pom_zal pz WHERE " +
                $"pz.os_cislo = z.os_cislo AND " +
                $"pz.prac_kateg = 4 AND " +
                $"pz.druh_pom = '1' AND " +
                $"pz.datum >= {SqlPrikaz.DateTimeToString(lDatRokOd)} AND " +
                $"pz.datum <= {SqlPrikaz.DateTimeToString(lDatRokDo)} AND " +
                $"pz.datum_nastupu <= {SqlPrikaz.DateTimeToString(lDatRokDo)} AND " +
                $"(pz.datum_ukonc >= {SqlPrikaz.DateTimeToString(lDatRokOd)} OR pz.datum_ukonc IS NULL) AND " +
                $"pz.premie_proc_ind IS NULL) AND " +
                $"p.os_cislo = z.os_cislo AND " +
                $"p.prac_str IN ({lStrediska}) AND " +
                $"p.datum_nastupu <= {SqlPrikaz.DateTimeToString(lDatRokDo)} AND " +
                $"(p.datum_ukonc >= {SqlPrikaz.DateTimeToString(lDatRokOd)} OR p.datum_ukonc IS NULL) " +
                $"ORDER BY p.os_cislo";

            IDataReader lRdr = null;
            try
            {
                var lPrava = Globals.RadkovePrava;
                lRdr = SqlPrikaz.ExecuteReader(lSQL);
                while (lRdr.Read())
                {
                    var lOsCislo = (decimal)GetNullOrData.GetDecimal(lRdr, "os_cislo");
                    var lCisloPom = GetNullOrData.GetInt16(lRdr, "cislo_pom").Value;

                    // The logged-in user gets no row for themselves, and relations without
                    // row-level rights are dropped.
                    if (lOsCislo == Globals.OsCisloAktUser)
                        continue;

                    if (!lPrava.OsCislo(lOsCislo, lCisloPom))
                        continue;
                    String lStrediskoPZ = GetNullOrData.GetString(lRdr, "prac_str");
                    String lJmenoZam = GetNullOrData.GetString(lRdr, "jmeno");
                    String lPrijmeniZam = GetNullOrData.GetString(lRdr, "prijmeni");
                    String lTitul = GetNullOrData.GetString(lRdr, "titul");
                    var lZamestnanec = lPrijmeniZam.Trim() + " " + lJmenoZam.Trim();
                    if (!string.IsNullOrEmpty(lTitul))
                        lZamestnanec += ", " + lTitul;

                    String lStrediskoDB = "";
                    Int16 lPomerDB = -1;
                    string lString = "";
                    // Platny_Pomer returns the relation valid in the current period; any other
                    // relation of the employee is skipped.
                    Prac_pom.Platny_Pomer(lOsCislo, lObdobi, out lPomerDB, out lString, out lStrediskoDB);

                    if (lPomerDB != lCisloPom)
                        continue;

                    var lBonusDB = GetBonus(lOsCislo, lCisloPom, lDatOsv);
                    var lMzdaBonusy = GetMzdaVypocet(lOsCislo, lCisloPom, lDatOsv);

                    var lDatum = lDatOsv;

                    decimal? lBonusProc = null;
                    // Maximum bonus is base wage times the percentage, rounded to whole units half
                    // away from zero: a wage of 12345 at 10 % gives 1234.5, which rounds to 1235.
                    var lBonusMax = Math.Round(lMzdaBonusy * lBonus / 100, MidpointRounding.AwayFromZero);

                    // Share of the maximum actually given, to two decimals, computed only when a
                    // bonus is stored and the maximum is positive, so there is no division by
                    // zero: 6000 of 7500 gives 80.00.
                    if (lBonusDB.HasValue && lBonusMax > 0)
                    {
                        lBonusProc = lBonusDB.Value / lBonusMax * 100;
                        lBonusProc = Math.Round(lBonusProc.Value, 2);
                    }

                    decimal? lBonusEUR = null;
                    if (lBonusDB.HasValue)
                    {
                        // Converts the stored CZK amount to EUR for the current period.
                        lBonusEUR = TCastka.MenaPrevod(lBonusDB.Value, "CZK", "EUR", Globals.AktObdobi);
                    }

                    // Direct superiors are looked up by employee number alone, sorted, and joined
                    // with commas into one text.
                    var lNadriz = lStrOrganizace.NajdiPrimeNadrizene(new OSC_POMER {Os_cislo = lOsCislo});
                    lNadriz.Sort();
                    var lNadrizeny = "";
                    foreach (var lStOrg in lNadriz)
                    {
                        var lJmeno = Pracovnik.OsCisloCeleJmeno(lStOrg.Os_cislo);
                        if (lNadrizeny.Length > 0)
                            lNadrizeny += ", ";
                        lNadrizeny += lJmeno;
                    }

                    var lVykonVedouci = GetPLE(lOsCislo, lCisloPom, lDatum);

                    // Difference is the whole maximum when no bonus is stored, otherwise maximum
                    // minus bonus: 7500 - 6000 = 1500.
                    var lRozdil = lBonusMax;
                    if (lBonusDB.HasValue)
                        lRozdil = lBonusMax - lBonusDB.Value;

                    var r = table.Rows.Add();
                    r["os_cislo"] = lOsCislo;
                    r["cislo_pom"] = lCisloPom;
                    r["datum"] = lDatum;
                    r["zamestnanec"] = lZamestnanec;
                    r["prac_str"] = lStrediskoPZ;
                    r["zakl_mzda"] = lMzdaBonusy;
                    r["bonus_max"] = lBonusMax;
                    r["bonus"] = (lBonusDB.HasValue) ? (object)lBonusDB : DBNull.Value;
                    r["bonus_eur"] = (lBonusEUR.HasValue) ? (object)lBonusEUR : DBNull.Value;
                    r["bonus_proc"] = (lBonusProc.HasValue) ? (object)lBonusProc : DBNull.Value;
                    r["nadrizeny"] = lNadrizeny;
                    r["vykon_vedouci"] = lVykonVedouci;
                    r["rozdil"] = lRozdil;
                }
            }
            finally
            {
                // The reader is closed and disposed here even when a lookup inside the loop
                // throws.
                if (lRdr != null)
                {
                    if (!lRdr.IsClosed)
                        lRdr.Close();
                    lRdr.Dispose();
                }
            }

            return table;
        }

        /// <summary>
        /// Turns a comma-separated centre list into SQL string literals. Each item is trimmed, and
        /// one pair of surrounding quotes is removed with its doubled quotes undone. Every quote is
        /// then doubled and the item is re-quoted. For example, A1, 'B2', O'X becomes 'A1', 'B2',
        /// 'O''X'.
        /// </summary>
        private static string StrediskaDoSql(string aStrediska)
        {
            var lHodnoty = new List<string>();
            foreach (var lPolozka in aStrediska.Split(','))
            {
                var lHodnota = lPolozka.Trim();
                if (lHodnota.Length >= 2 && lHodnota[0] == '\'' && lHodnota[lHodnota.Length - 1] == '\'')
                    lHodnota = lHodnota.Substring(1, lHodnota.Length - 2).Replace("''", "'");
                lHodnoty.Add("'" + lHodnota.Replace("'", "''") + "'");
            }
            return string.Join(", ", lHodnoty);
        }

        /// <summary>
        /// Base wage is the prac_pom_po item bonus_mng_mzda at the key date. When no row exists the
        /// default text 0 is returned, so the wage and the maximum bonus become 0. The text is
        /// parsed by Convert.ToDecimal under the current culture.
        /// </summary>
        private decimal GetMzdaVypocet(decimal aOsCislo, Int16 aCisloPom, DateTime aDatum)
        {
            var lText = SqlPrikaz.ExecuteScalarString(
                "SELECT hodnota FROM prac_pom_po WHERE datum_od = " + SqlPrikaz.DateTimeToString(aDatum) +
                " AND os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom +
                @" AND polozka = 'bonus_mng_mzda'", "0");
            var lHodnota = Convert.ToDecimal(lText);
            return lHodnota;
        }

        /// <summary>
        /// Stored bonus is the odmeny amount with code 324 at the key date; it is null when no row
        /// exists or the amount is DBNull, which GetDataBonusy treats as no bonus entered.
        /// </summary>
        private decimal? GetBonus(decimal aOsCislo, Int16 aCisloPom, DateTime aDatum)
        {
            decimal? lCastka = null;
            var lScalar = SqlPrikaz.ExecuteScalar(
                "SELECT castka FROM odmeny WHERE os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom +
                " AND kod = 324 AND datum = " + SqlPrikaz.DateTimeToString(aDatum), null);
            if ((lScalar != DBNull.Value) && (lScalar != null))
                lCastka = Convert.ToDecimal(lScalar);
            return lCastka;
        }

        /// <summary>
        /// PLE text is the prac_pom_po item bonus_mng_ple at the key date, and is empty when
        /// missing; UpdatePLE writes the same item.
        /// </summary>
        private string GetPLE(decimal aOsCislo, Int16 aCisloPom, DateTime aDatum)
        {
            var lText = SqlPrikaz.ExecuteScalarString(
                "SELECT hodnota FROM prac_pom_po WHERE os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom +
                " AND datum_od = " + SqlPrikaz.DateTimeToString(aDatum) +
                @" AND polozka = 'bonus_mng_ple'", "");
            return lText;
        }

        /// <summary>
        /// Percentage comes from parameter proc_bonus_mng for the current period. Dots are replaced
        /// by commas before Decimal.TryParse, which uses the current culture. A failed parse leaves
        /// 0, which makes GetDataBonusy return an empty table.
        /// </summary>
        public static decimal GetProcBonus()
        {
            var lParamText = Parametr_cti.Get("proc_bonus_mng", Globals.AktObdobi);
            lParamText = lParamText.Replace('.', ',');

            Decimal lProc = 0;
            Decimal.TryParse(lParamText, out lProc);
            return lProc;
        }

        /// <summary>
        /// Stop date is parameter DatDo_valor_mng for the current period; an empty value gives 1
        /// January 1900, and an unparsable value makes Convert.ToDateTime throw.
        /// </summary>
        public static DateTime GetStopDate()
        {
            DateTime lDate = new DateTime(1900, 1, 1);
            var lParamText = Parametr_cti.Get("DatDo_valor_mng", Globals.AktObdobi);
            if (!string.IsNullOrEmpty(lParamText))
                lDate = Convert.ToDateTime(lParamText);

            return lDate;
        }

        /// <summary>
        /// Replaces the code-324 bonus of one relation at the given date. Existing rows are deleted
        /// first, and a new row is inserted only when a bonus is given, so null simply clears it.
        /// The {0} in the VALUES list is left for InsertWithSerial, which is called with table
        /// odmeny and column c_dokladu. The centre text is trimmed and its quotes doubled.
        /// </summary>
        public void Update(decimal aOsCislo, Int16 aCisloPom, string aPracStr, DateTime aDatum, decimal? aBonus,
            decimal aZaklMzda)
        {
            SqlPrikaz.ExecuteScalar(
                "DELETE FROM odmeny WHERE os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom +
                " AND datum = " + SqlPrikaz.DateTimeToString(aDatum) + " AND kod = 324", null);

            if (aBonus.HasValue)
            {
                SqlPrikaz.InsertWithSerial(
                    "INSERT INTO odmeny(os_cislo, cislo_pom, prac_str, datum, c_dokladu, kod, castka) " +
                    "VALUES(" + aOsCislo + ", " + aCisloPom + ", '" + aPracStr.Trim().Replace("'", "''") + "'," +
                    SqlPrikaz.DateTimeToString(aDatum) + ", {0}, 324, " + SqlPrikaz.DecimalToDbString(aBonus) + ")",
                    "odmeny", "c_dokladu", true);
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert order for the bonus_mng_ple item; an empty or null text
        /// only deletes.
        /// </summary>
        public void UpdatePLE(decimal aOs_cislo, Int16 aCislo_pom, DateTime aDatum, string aVykonVedouci)
        {
            SqlPrikaz.ExecuteScalar(
                "DELETE FROM prac_pom_po WHERE os_cislo = " + aOs_cislo + " AND cislo_pom = " + aCislo_pom +
                @" AND polozka = 'bonus_mng_ple'" + " AND datum_od = " + SqlPrikaz.DateTimeToString(aDatum), null);

            if (!string.IsNullOrEmpty(aVykonVedouci))
            {
                SqlPrikaz.ExecuteScalar(
                    "INSERT INTO prac_pom_po(os_cislo, cislo_pom, polozka, hodnota, datum_od) VALUES(" + aOs_cislo +
                    ", " + aCislo_pom +
                    @", 'bonus_mng_ple', '" + aVykonVedouci.Replace("'", "''") + "', " + SqlPrikaz.DateTimeToString(aDatum) + ")", null);
            }
        }

        /// <summary>
        /// Slovnik zakladni mzdy ze zalohy prac. pomeru
        /// </summary>
        public Dictionary<string, decimal> GetDictMzdy()
        {
            // Keys are os_cislo and cislo_pom joined by an underscore, e.g. 1234_1; values are
            // summed tariffs.
            var lDict = new Dictionary<string, decimal>();

            var lDatRokOd = new DateTime(Globals.AktObdobi.Year - 1, 4, 1);
            var lDatRokDo = new DateTime(Globals.AktObdobi.Year, 3, 1);

            // Reads category-4 pom_zal records dated within the same window that GetDataBonusy
            // uses.
            var lSQLText =
                $"SELECT os_cislo, cislo_pom, datum, tarif, datum_nastupu, datum_ukonc FROM pom_zal " +
                $"WHERE prac_kateg = '4' AND " +
                $"datum >= {SqlPrikaz.DateTimeToString(lDatRokOd)} AND " +
                $"datum <= {SqlPrikaz.DateTimeToString(lDatRokDo)}";

			IDataReader lRdr = null;
			try
			{
				var lPrava = Globals.RadkovePrava;
				lRdr = SqlPrikaz.ExecuteReader(lSQLText);
				while (lRdr.Read())
				{
					var lOsCislo = (decimal)GetNullOrData.GetDecimal(lRdr, "os_cislo");
                    var lCisloPom = GetNullOrData.GetInt16(lRdr, "cislo_pom").Value;

					if (!lPrava.OsCislo(lOsCislo, lCisloPom))
						continue;

					if (lOsCislo == Globals.OsCisloAktUser)
						continue;

					// Column index 3 is tarif in the select list.
					var lTarif = (decimal)GetNullOrData.GetCastka(lRdr, 3);
					var lDatum = GetNullOrData.GetDateTime(lRdr, "datum").Value;
					// A record is left out of the sum when Dny_Mimo reports any days for the
					// relation from the record date to its month's last day: three records of
					// 40000, one of them in such a month, give 80000.
					var lHPDO = Dny_Mimo.Get(lOsCislo, lCisloPom, lDatum, lDatum.PosledniDen());
					if (lHPDO > 0)
						continue;

					var lKey = lOsCislo + "_" + lCisloPom;
					// Adds to an existing key or creates it, so several monthly records of one
					// relation sum into one entry.
					if (lDict.ContainsKey(lKey))
						lDict[lKey] += lTarif;
					else
						lDict.Add(lKey, lTarif);
				}
			}
			finally
			{
				if (lRdr != null)
				{
					if (!lRdr.IsClosed)
						lRdr.Close();
					lRdr.Dispose();
				}
			}

			return lDict;
		}
	}
}
