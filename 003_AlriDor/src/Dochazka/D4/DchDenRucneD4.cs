using System;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Uložení a načítání dat pro doplňkové záznamy z docházek pro zb4 a kr4 - žádanek o Home Office.
    /// </summary>
    public class DchDenRucneD4
    {
        /// <summary>
        /// Os. číslo zaměstnance.
        /// </summary>
        public decimal OsCislo { get; set; }
        /// <summary>
        /// Číslo pomeru.
        /// </summary>
        public short CisloPom { get; set; } = -1;
        /// <summary>
        /// Datum, pro který se generuje.
        /// </summary>
        public DateTime Datum { get; set; }
        /// <summary>
        /// Ident dané funkce.
        /// </summary>
        public DchDenRucneIdentD4 Ident { get; set; }
        /// <summary>
        /// Doba v minutách.
        /// </summary>
        public TimeSpan Doba { get; set; }

        /// <summary>
        /// Konstruktor objektu pro předání os. čísla, čísla poměru a parametru indentifikace.
        /// </summary>
        /// <param name="os_cislo"><see cref="OsCislo"/></param>
        /// <param name="cislo_pom"><see cref="CisloPom"/></param>
        /// <param name="ident"><see cref="Ident"/></param>
        public DchDenRucneD4(decimal os_cislo, short cislo_pom, DchDenRucneIdentD4 ident)
        {
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
            Ident = ident;
        }

        /// <summary>
        /// Provádí insert do db.
        /// </summary>
        public void DbInsert(DateTime adDen, TimeSpan doba)
        {
            // Only DateTime.MinValue is rejected. Other out-of-range dates go through to the
            // database unchecked.
            if (adDen == DateTime.MinValue)
                throw new ArgumentException("adDen nesmí být DateTime.MinValue", "adDen");

            const string COMMAND = @"
                         INSERT INTO dch_den_rucni (os_cislo, cislo_pom, datum, ident, doba) 
                         VALUES (@os_cislo, @cislo_pom, @datum, @ident, @doba)
                        ";

            var par = this._vytvor_par();
            // The duration is stored as whole minutes. The cast drops the fraction, so 90.7
            // minutes is stored as 90.
            par.Add(new VelmeZoInt32("doba", (int)doba.TotalMinutes));
            par.Add(new VelmeZoDatum("datum", adDen));
            par.Add(new VelmeZoInt32("ident", (int)this.Ident));
            SqlPrikaz.ExecuteNonQuery(COMMAND, true, par);
        }

        /// <summary>
        /// Provádí insert do db.
        /// </summary>
        public void Insert(DateTime adDen, TimeSpan doba)
        {
            if (adDen == DateTime.MinValue)
                throw new ArgumentException("adDen nesmí být DateTime.MinValue", "adDen");

            // Delete always runs before the insert, so each relationship, day and ident keeps at
            // most one row.
            DbDelete(adDen, adDen);

            // A zero duration only clears the day. No zero row is ever written, so Retrieve
            // returns no entry for that day.
            if (doba == TimeSpan.Zero)
            {
                return;
            }

            DbInsert(adDen, doba);
        }

        /// <summary>
        /// Provádí příkaz pro uložení dat do db.
        /// </summary>
        public void DbReplace(DateTime adDen, TimeSpan doba)
        {
            if (adDen == DateTime.MinValue)
                throw new ArgumentException("adDen nesmí být DateTime.MinValue", "adDen");

            // Unlike Insert, this also writes a row when the duration is zero.
            DbDelete(adDen, adDen);
            DbInsert(adDen, doba);
        }

        /// <summary>
        /// Provádí příkaz pro smazání dat v db.
        /// </summary>
        public void DbDelete(DateTime adOd, DateTime adDo)
        {
            // BETWEEN includes both ends. Passing the same day as start and end removes just that
            // day for this ident.
            const string COMMAND = @"
            DELETE FROM dch_den_rucni 
            WHERE os_cislo=@os_cislo
            AND cislo_pom=@cislo_pom 
            AND datum BETWEEN @dat_od AND @dat_do
            AND ident=@ident";

            var par = this._vytvor_par();
            par.Add(new VelmeZoDatum("dat_od", adOd));
            par.Add(new VelmeZoDatum("dat_do", adDo));
            par.Add(new VelmeZoInt32("ident", (int)this.Ident));
            SqlPrikaz.ExecuteNonQuery(COMMAND, true, par);
        }
        /// <summary>
        /// Provádí update v db.
        /// </summary>
        public void DbUpdate()
        {
            // Rows are matched on Datum and Ident from this instance. If no row exists, nothing is
            // updated and no error is raised.
            const string COMMAND = @"
            UPDATE dch_den_rucni 
            SET doba=@doba
            WHERE os_cislo=@os_cislo
            AND cislo_pom=@cislo_pom 
            AND datum=@datum 
            AND ident=@ident";

            var par = this._vytvor_par();
            par.Add(new VelmeZoInt32("doba", (int)this.Doba.TotalMinutes));
            par.Add(new VelmeZoDatum("datum", this.Datum));
            par.Add(new VelmeZoInt32("ident", (int)this.Ident));
            SqlPrikaz.ExecuteNonQuery(COMMAND, true, par);
        }

        /// <summary>
        /// Načtení odpovídajícího záznamu ze serveru za dané období.
        /// </summary>
        /// <param name="adObdobi">Datum období.</param>
        /// <returns>Seznam načtených hodnot <see cref="DchDenRucneD4"/>.</returns>
        public List<DchDenRucneD4> Retrieve(DateTime adObdobi)
        {
            // Covers the whole month from the given date to its last day. Passing the 1st returns
            // the full month.
            return this.Retrieve(adObdobi, adObdobi.PosledniDen());
        }

        /// <summary>
        /// Načtení odpovídajícího záznamu ze serveru.
        /// </summary>
        /// <returns>Seznam načtených hodnot <see cref="DchDenRucneD4"/>.</returns>
        public List<DchDenRucneD4> Retrieve(DateTime adOd, DateTime adDo)
        {
            List<DchDenRucneD4> retval = new List<DchDenRucneD4>();

            const string COMMAND = @"
            SELECT datum, doba
            FROM dch_den_rucni 
            WHERE os_cislo=@os_cislo
            AND cislo_pom=@cislo_pom
            AND datum>=@ad_od
            AND datum<=@ad_do
            AND ident=@ident
            ORDER BY datum
                ";

            var param = this._vytvor_par();
            param.Add(new VelmeZoDatum("ad_od", adOd));
            param.Add(new VelmeZoDatum("ad_do", adDo));
            param.Add(new VelmeZoInt32("ident", (int)this.Ident));

            using (var dataReader = SqlPrikaz.ExecuteReader(COMMAND, param))
            {
                while (dataReader.Read())
                {
                    // Each loaded item copies the relationship and ident of this instance, so it
                    // can be saved back directly.
                    var pm = new DchDenRucneD4(this.OsCislo, this.CisloPom, this.Ident)
                    {
                        OsCislo = this.OsCislo,
                        CisloPom = this.CisloPom,
                        Datum = GetNullOrData.GetDateTime(dataReader, 0, default(DateTime)),
                        Doba = TimeSpan.FromMinutes(GetNullOrData.GetInt32(dataReader, 1, 0))
                    };
                    retval.Add(pm);
                }
            }

            return retval;
        }

        /// <summary>
        /// Načte stravenky PELBEREX (ident 2-5) pro daného zaměstnance za dané období.
        /// Používá se pro výpočet rozdílů stravenek.
        /// </summary>
        /// <param name="osCislo">Os. číslo zaměstnance.</param>
        /// <param name="cisloPom">Kód pracovního poměru.</param>
        /// <param name="datumOd">Datum od.</param>
        /// <param name="datumDo">Datum do.</param>
        /// <returns>List DchDenRucneD4.</returns>
        public static List<DchDenRucneD4> RetrieveStravnePelberex(decimal osCislo, short cisloPom, DateTime datumOd, DateTime datumDo)
        {
            List<DchDenRucneD4> retval = new List<DchDenRucneD4>();
            // The ident is needed only to build the parameters. The query filters on idents 2 to 5
            // itself.
            var sample = new DchDenRucneD4(osCislo, cisloPom, DchDenRucneIdentD4.StravnePelberexSR);
            var param = sample._vytvor_par();
            param.Add(new VelmeZoDatum("datum_od", datumOd));
            param.Add(new VelmeZoDatum("datum_do", datumDo));

            using (var dataReader = SqlPrikaz.ExecuteReader(@"
                SELECT datum, doba, ident
                FROM dch_den_rucni
                WHERE os_cislo=@os_cislo
                  AND cislo_pom=@cislo_pom
                  AND datum>=@datum_od
                  AND datum<=@datum_do
                  AND ident IN (2, 3, 4, 5)
                ORDER BY datum, ident", param))
            {
                while (dataReader.Read())
                {
                    // Each row keeps its own ident from the database, not the ident used for the
                    // parameters. A NULL ident reads as 0.
                    var itemIdent = (DchDenRucneIdentD4)GetNullOrData.GetInt32(dataReader, 2, 0);
                    var item = new DchDenRucneD4(osCislo, cisloPom, itemIdent)
                    {
                        Datum = GetNullOrData.GetDateTime(dataReader, 0, default(DateTime)),
                        Doba = TimeSpan.FromMinutes(GetNullOrData.GetInt32(dataReader, 1, 0))
                    };
                    retval.Add(item);
                }
            }

            return retval;
        }

        /// <summary>
        /// Vytvoří parametry pro příkaz.
        /// </summary>
        /// <returns>ParametryPrikazu.</returns>
        private ParametryPrikazu _vytvor_par()
        {
            // The checks reject the unset defaults: a personal number of 0 and a relationship
            // number of -1, the default of CisloPom. Every database method goes through here, so
            // no query runs for an incomplete record.
            if (this.OsCislo == 0)
                throw new InvalidOperationException("OsCislo nesmí být 0");
            if (this.CisloPom == -1)
                throw new InvalidOperationException("CisloPom nesmí být -1");
            return new ParametryPrikazu
            {
                new VelmeZoOsCislo(this.OsCislo),
                new VelmeZoCisloPom(this.CisloPom)
            };
        }
    }
}
