/*
 * A single bulletin_stats record ties a bulletin (id_bull) and an employee (os_cislo) to the dates
 * it was shown and read. Save inserts or updates depending on whether id is set, and Delete
 * removes the row by id.
 */
using System;
using System.Data;

using AlriDor.Data;

namespace AlriDor.Bulletin
{
    public class Stat
    {
        public int? id { get; set; }
        public int? id_bull { get; set; }
        public decimal? os_cislo { get; set; }
        public DateTime? zobrazeno { get; set; }
        public DateTime? precteno { get; set; }

        /// <summary>
        /// With no id, the row is inserted through InsertWithSerial, whose result becomes id; the
        /// id value itself appears as the {0} placeholder. Otherwise the two dates are updated.
        /// Either way the current id is returned.
        /// </summary>
        public int Save()
        {
            var param = new ParametryPrikazu
                        {
                            new VelmeZo("id", DbType.Int32, id),
                            new VelmeZo("bull", DbType.Int32, id_bull),
                            new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                            new VelmeZo("zobrazeno", DbType.Date, zobrazeno),
                            new VelmeZo("precteno", DbType.Date, precteno)
                        };

            if (!id.HasValue)
            {
                const string qr =
                    "INSERT INTO bulletin_stats(id, id_bull, os_cislo, zobrazeno, precteno) " +
                    "VALUES({0}, @bull, @os_cislo, @zobrazeno, @precteno)";
                id = SqlPrikaz.InsertWithSerial(qr, "bulletin_stats", "id", ref param);
            }
            else
                SqlPrikaz.ExecuteNonQuery("UPDATE bulletin_stats SET zobrazeno = @zobrazeno, precteno = @precteno " +
                                          "WHERE id = @id AND id_bull = @bull AND os_cislo = @os_cislo", ref param);

            return id.Value;
        }
        /// <summary>
        /// Deletes by id alone and returns the result of ExecuteNonQuery.
        /// </summary>
        public int Delete()
        {
            var param = new ParametryPrikazu
                        {
                            new VelmeZo("id", DbType.Int32, id)
                        };
            return SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin_stats WHERE id = @id", ref param);
        }
    }
}
