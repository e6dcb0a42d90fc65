/*
 * Stores and loads one computed attendance summary in the dch_vypocet table, keyed by OsCislo,
 * CisloPom and the Obdobi date. Each TimeSpan total is written as whole minutes and read back as
 * minutes. The key properties must be set before calling Retrieve, Delete or Save, since each of
 * them filters on all three. Save replaces the stored row by deleting the matching key and then
 * inserting the current values.
 */
using System;
using AlriDor.Funkce;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Dochazka.D4
{
    public class dch_vypocet
    {
        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
        /// <summary>
        /// Durations are persisted in whole minutes, so any sub-minute part is lost on a round trip
        /// through Insert and Retrieve.
        /// </summary>
        public TimeSpan Odprac { get; set; }
        public TimeSpan Absence { get; set; }
        public TimeSpan Odpoledni { get; set; }
        public TimeSpan Nocni { get; set; }
        public TimeSpan Pohotovost { get; set; }
        public TimeSpan Rozdil { get; set; }
        public TimeSpan Prevedeno { get; set; }
        public DateTime Obdobi { get; set; }

        public void Insert()
        {
            ParametryPrikazu plist = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, OsCislo),
                new VelmeZo("cislo_pom", DbType.Int16, CisloPom),
                new VelmeZo("odprac", DbType.Int32, Math.Truncate(Odprac.TotalMinutes)),
                new VelmeZo("absence", DbType.Int32, Math.Truncate(Absence.TotalMinutes)),
                new VelmeZo("odpoledni", DbType.Int32, Math.Truncate(Odpoledni.TotalMinutes)),
                new VelmeZo("nocni", DbType.Int32, Math.Truncate(Nocni.TotalMinutes)),
                new VelmeZo("pohotovost", DbType.Int32, Math.Truncate(Pohotovost.TotalMinutes)),
                new VelmeZo("rozdil", DbType.Int32, Math.Truncate(Rozdil.TotalMinutes)),
                new VelmeZo("prevedeno", DbType.Int32, Math.Truncate(Prevedeno.TotalMinutes)),
                new VelmeZo("obdobi", DbType.Date, Obdobi),
                new VelmeZo("cas_vypoctu", DbType.String, F_DateTime.DateTimeToString15(DateTime.Now))
            };
            SqlPrikaz.ExecuteNonQuery("insert into dch_vypocet (os_cislo, cislo_pom, odprac, absence, odpoledni, nocni, pohotovost, rozdil, prevedeno, obdobi, cas_vypoctu) " +
            " values(@os_cislo, @cislo_pom, @odprac, @absence, @odpoledni, @nocni, @pohotovost, @rozdil, @prevedeno, @obdobi, @cas_vypoctu)", true, plist);

        }

        public void Retrieve()
        {
            // Totals are reset first so that when no row matches, the object holds zero durations
            // rather than values left from an earlier load.
            Odprac=new TimeSpan();
            Absence=new TimeSpan();
            Odpoledni = new TimeSpan();
            Nocni = new TimeSpan();
            Pohotovost = new TimeSpan();
            Rozdil = new TimeSpan();
            Prevedeno = new TimeSpan();
            ParametryPrikazu plist = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, OsCislo),
                new VelmeZo("cislo_pom", DbType.Int16, CisloPom),
                new VelmeZo("obdobi", DbType.Date, Obdobi)
            };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select odprac, absence, odpoledni, nocni, pohotovost, rozdil, prevedeno, obdobi, cas_vypoctu " +
                " from dch_vypocet where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@obdobi "
                , plist))
            {              
                // Only the first matching row is used. If nothing matches, the zeroed totals stay.
                if (rdr.Read())
                {
                    // Stored minutes become durations again, for example 450 becomes 7 hours 30
                    // minutes.
                    Odprac = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 0));
                    Absence = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 1));
                    Odpoledni = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 2));
                    Nocni = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 3));
                    Pohotovost = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 4));
                    Rozdil = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 5));
                    Prevedeno = TimeSpan.FromMinutes((int)GetNullOrData.GetInt32(rdr, 6));
                }
            }
        }

        public void Delete()
        {
            string sqlCommand = "delete from dch_vypocet where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@obdobi";
            ParametryPrikazu plist = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, OsCislo),
                new VelmeZo("cislo_pom", DbType.Int16, CisloPom),
                new VelmeZo("obdobi", DbType.Date, Obdobi)
            };
            SqlPrikaz.ExecuteNonQuery(sqlCommand, true, plist);
        }

        public void Save()
        {
            // Delete must run before Insert. In the reverse order the delete would also remove the
            // freshly inserted row.
            Delete();
            Insert();
        }

    }
}
