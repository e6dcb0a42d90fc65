/*
 * Reads and writes dated column values kept per employee in timer_data, where timer_sez gives each
 * table and column pair an id. The date-based Get walks an employee's rows in plati_od order to
 * find the value in force on a date and the day before it next changes. The id-based Get loads one
 * stored row and derives a missing end date in a similar way. Insert resolves the column id
 * through GetIdSloupce, which creates the timer_sez row when absent, then adds a row marked
 * provedeno 'n', optionally deleting rows for the same column from the new start date on.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Data;
using System.Text;

namespace AlriDor.Funkce
{
    //Objekt k obsluze timer_data a timer_sez.
    public class TimerData
    {

        //Vrati aktualni hodnotu sloupce.
        //Vstupy:
        //  aOsCislo: os Cislo zamestnance
        //  aTabulka: jmeno tabulky
        //  aSloupec: jmeno sloupce
        //  aDatum: datum, k jehoz platnosti se dotazujeme
        //  aProvedeno: defaultne false, pokud true=hledaji se provedene zmeny (provedeno = 'a'), jinak neprovedene
        //Vystupy
        //  aData: getnuty data
        public static bool Get(decimal aOsCislo, short? aCisloPom, string aTabulka, string aSloupec, DateTime aDatum, out TimerData_Data aData, bool aProvedeno = false)
        {
            bool a = false;
            aData = default(TimerData_Data);
            // Rows are filtered by employee, table, column and the provedeno flag ('a' or 'n'),
            // then ordered by plati_od so validity can be followed forwards.
            string b = "SELECT plati_od, plati_do, hodnota FROM timer_data, timer_sez WHERE timer_data.id = timer_sez.id AND os_cislo = " + aOsCislo.ToString() + " AND tabulka = " + SqlPrikaz.StringToDbString(aTabulka) + " AND polozka = " + SqlPrikaz.StringToDbString(aSloupec) + " AND provedeno = " + (aProvedeno ? "'a'" : "'n'");
            string c, d;
            DateTime datum_od;
            if (aCisloPom.HasValue)
            {
                b = b + " AND cislo_pom = " + ((short?)aCisloPom).ToString();
            }
            b += " ORDER BY plati_od ASC";
            c = null;
            d = null;
            datum_od = DateTime.MinValue;
            // The key fields are filled even when false is returned.
            aData.OsCislo = aOsCislo;
            aData.CisloPom = aCisloPom;
            aData.Tabulka = aTabulka;
            aData.Sloupec = aSloupec;
            using (IDataReader r = SqlPrikaz.ExecuteReader(b, null))
            {
                while (r.Read())
                {
                    // A NULL plati_od fails this cast.
                    datum_od = (DateTime)GetNullOrData.GetDateTime(r, "plati_od");
                    GetNullOrData.GetDateTime(r, "plati_do");
                    d = GetNullOrData.GetString(r, "hodnota", true);
                    // If the earliest row already starts after aDatum, nothing was in force on
                    // that date and false is returned.
                    if (!a && datum_od > aDatum)
                    {
                        break;
                    }
                    // Each row starting on or before aDatum replaces the previous one, so the
                    // latest such row gives Hodnota and PlatnostOd.
                    if (!(datum_od > aDatum))
                    {
                        a = true;
                        aData.PlatnostOd = datum_od;
                        aData.Hodnota = d;
                    }
                    // Each later row moves PlatnostDo to the day before it, and the loop stops at
                    // the first later row whose value differs from the row before it. Example: A
                    // from month 1, A again from month 3, B from month 5, asked about month 2:
                    // Hodnota A; PlatnostDo is first the end of month 2, then the end of month 4
                    // when B stops the loop. With no later row PlatnostDo stays null.
                    if (datum_od > aDatum)
                    {
                        aData.PlatnostDo = datum_od.AddDays(-1.0);
                        if (d != c)
                        {
                            break;
                        }
                    }
                    // c holds the previous row's value for the comparison above.
                    c = d;
                }
                return a;
            }
        }

        //Vrati ulozena data.
        //Vstupy:
        //  aIdBudZmeny: ID ulozeneho zaznamu v timer_data
        //Vystupy
        //  aData: Data z ulozeneho zaznamu
        public static bool Get(int aIdBudZmeny, out TimerData_Data aData)
        {
            bool a = false;
            aData = default(TimerData_Data);
            // Looks up one stored change by id_budzmeny together with its timer_sez table and
            // column names.
            string b = "SELECT os_cislo, cislo_pom, tabulka, polozka, hodnota, plati_od, plati_do, timer_data.id FROM timer_data, timer_sez WHERE id_budzmeny = " + aIdBudZmeny.ToString() + " AND timer_data.id = timer_sez.id";
            using (IDataReader r = SqlPrikaz.ExecuteReader(b, null))
            {
                if (r.Read())
                {
                    a = true;
                    aData.OsCislo = GetNullOrData.GetDecimal(r, "os_cislo", decimal.Zero);
                    aData.CisloPom = GetNullOrData.GetInt16(r, "cislo_pom");
                    aData.Tabulka = GetNullOrData.GetString(r, "tabulka", true);
                    aData.Sloupec = GetNullOrData.GetString(r, "polozka", true);
                    aData.Hodnota = GetNullOrData.GetString(r, "hodnota", true);
                    // A NULL plati_od throws here through .Value.
                    aData.PlatnostOd = GetNullOrData.GetDateTime(r, "plati_od").Value;
                    aData.PlatnostDo = GetNullOrData.GetDateTime(r, "plati_do");
                    int a2 = GetNullOrData.GetInt32(r, "id", -1);
                    // With no stored plati_do, the end comes from the earliest later row of the
                    // same column id and employee, and of cislo_pom when set, that holds a
                    // different value, minus one day; if none exists PlatnostDo stays null.
                    if (!aData.PlatnostDo.HasValue)
                    {
                        string b2 = "SELECT plati_od FROM timer_data  WHERE 1 = 1 AND os_cislo = " + aData.OsCislo.ToString() + " AND id = " + a2.ToString() + " AND hodnota <> " + SqlPrikaz.ValueToString(aData.Hodnota) + " AND plati_od > " + SqlPrikaz.ValueToString(aData.PlatnostOd);
                        if (aData.CisloPom.HasValue)
                        {
                            b2 = b2 + " AND cislo_pom = " + ((short?)aData.CisloPom).ToString();
                        }
                        b2 += " ORDER BY plati_od ASC";
                        // The query is ordered ascending, so its first row is the earliest such
                        // start.
                        DateTime? vlPlatDo = SqlPrikaz.ExecuteScalarDateTime(b2);
                        if (vlPlatDo.HasValue)
                        {
                            vlPlatDo = vlPlatDo.Value.AddDays(-1.0);
                        }
                        aData.PlatnostDo = vlPlatDo;
                    }
                }
                return a;
            }
        }

        public static int GetIdSloupce(string tabulka, string sloupec)
        {
            // Finds the timer_sez id for the table and column pair.
            int? id = SqlPrikaz.ExecuteScalarInt32("select id from timer_sez where tabulka=" + SqlPrikaz.ValueToString(tabulka) + " and polozka=" + SqlPrikaz.ValueToString(sloupec));
            if (!id.HasValue) //neexistuje - je potreba zalozit
            {
                ParametryPrikazu param = new ParametryPrikazu
                {
                    new VelmeZo("t", tabulka),
                    new VelmeZo("s", sloupec)
                };
                // When absent, a row is inserted with archiv 'a'; the {0} slot is left for
                // InsertWithSerial, which is given the table and its id column, and its result
                // becomes the id.
                id = SqlPrikaz.InsertWithSerial("insert into timer_sez (id,tabulka,polozka,archiv) values ({0},@t,@s,'a')", "timer_sez", "id", true, param);
            }
            return id.Value;
        }

        public static int Insert(decimal aOsCislo, short? aCisloPom, string aTabulka, string aSloupec, object aHodnota, DateTime aPlatiOd, bool smazNasledujici = false)
        {
            TimerData_Data aData = new TimerData_Data();
            aData.OsCislo = aOsCislo;
            aData.CisloPom = aCisloPom;
            aData.Tabulka = aTabulka;
            aData.Sloupec = aSloupec;
            // ValueToString returns an SQL literal, so a quoted result has its outer quotes
            // stripped, e.g. 'abc' becomes abc and '' becomes an empty string; unquoted literals
            // such as numbers stay as they are.
            aData.Hodnota = SqlPrikaz.ValueToString(aHodnota);
            if (aData.Hodnota == "''")
            {
                aData.Hodnota = "";
            }
            else
            {
                if (aData.Hodnota.StartsWith("'") && aData.Hodnota.EndsWith("'"))
                {
                    aData.Hodnota = aData.Hodnota.Substring(1, aData.Hodnota.Length - 2);
                }
            }
            aData.PlatnostOd = aPlatiOd;
            return Insert(aData, smazNasledujici);
        }

        public static int Insert(TimerData_Data aData, bool smazNasledujici = false)
        {
            DateTime zmena;
            string id_zmeny;
            // Changes starting a month or more after Globals.AktObdobi get id_zmeny M and zmena
            // moved to the first day of their own month; e.g. if AktObdobi is the 1st of a month,
            // a start on the 15th of the next month gets zmena on the 1st of that month. Earlier
            // starts get U and keep their own date.
            if (aData.PlatnostOd >= Globals.AktObdobi.AddMonths(1))
            {
                zmena = aData.PlatnostOd.PrvniDen();
                id_zmeny = "M";
            }
            else
            {
                zmena = aData.PlatnostOd;
                id_zmeny = "U";
            }
            int id = GetIdSloupce(aData.Tabulka, aData.Sloupec);
            // Deletes rows of this column and employee starting on or after the new start date
            // before the insert, so the new value replaces them; cislo_pom narrows the delete only
            // when set.
            if (smazNasledujici)
            {
                ParametryPrikazu param = new ParametryPrikazu
                {
                    new VelmeZo("id", DbType.Int32, id),
                    new VelmeZo("os_cislo", DbType.Decimal, aData.OsCislo),
                    new VelmeZo("plati_od", DbType.DateTime, aData.PlatnostOd)
                };
                string where = "DELETE FROM timer_data WHERE id=@id and plati_od>=@plati_od and os_cislo=@os_cislo";
                if (aData.CisloPom.HasValue)
                {
                    where += " and cislo_pom=@cislo_pom";
                    param.Add(new VelmeZo("cislo_pom", DbType.Int16, aData.CisloPom));
                }
                SqlPrikaz.ExecuteNonQuery(where, ref param, true);
            }
            // klic holds the key as text, e.g. os_cislo=123 and cislo_pom=2.
            string klic = "os_cislo=" + aData.OsCislo.ToString();
            if (aData.CisloPom.HasValue)
            {
                klic = klic + " and cislo_pom=" + ((short?)aData.CisloPom).ToString();
            }
            string zap = "INSERT INTO timer_data (id_budzmeny,id,os_cislo,cislo_pom,klic,hodnota,plati_od,zmena,pridano,provedeno,id_zmeny,uzivatel)VALUES ({0},@id,@os_cislo,@cislo_pom,@klic,@hodnota,@plati_od,@zmena,@pridano,@provedeno,@id_zmeny,@uzivatel)";
            // provedeno 'n' is the state the date-based Get reads by default; pridano is the
            // current time as text.
            ParametryPrikazu param2 = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, id),
                new VelmeZo("os_cislo", DbType.Decimal, aData.OsCislo),
                new VelmeZo("cislo_pom", DbType.Int16, aData.CisloPom),
                new VelmeZo("klic", DbType.String, klic),
                new VelmeZo("hodnota", DbType.String, aData.Hodnota),
                new VelmeZo("plati_od", DbType.DateTime, aData.PlatnostOd),
                new VelmeZo("zmena", DbType.DateTime, zmena),
                new VelmeZo("pridano", DbType.String, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                new VelmeZo("provedeno", DbType.String, "n"),
                new VelmeZo("id_zmeny", DbType.String, id_zmeny),
                new VelmeZo("uzivatel", DbType.String, Globals.User)
            };
            // Returns the int InsertWithSerial gives for the id_budzmeny column.
            return SqlPrikaz.InsertWithSerial(zap, "timer_data", "id_budzmeny", true, param2);
        }
    }

    //Data jednoho zaznamu timer_data.
    public struct TimerData_Data
    {
        public decimal OsCislo { get; set; }
        public short? CisloPom { get; set; }
        public string Tabulka { get; set; }
        public string Sloupec { get; set; }
        public string Hodnota { get; set; }
        public DateTime PlatnostOd { get; set; }
        /// <summary>
        /// Null when no end could be found.
        /// </summary>
        public DateTime? PlatnostDo { get; set; }
        public bool Provedeno { get; set; }
    }
}
