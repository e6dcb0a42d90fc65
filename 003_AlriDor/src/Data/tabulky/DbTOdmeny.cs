/*
 * Represents one row of the odmeny table and writes it to or removes it from the database through
 * SqlPrikaz. Insert first normalises amounts, hours and days in PreInsert. It then sends an INSERT
 * whose c_dokladu slot is a {0} placeholder to SqlPrikaz.InsertWithSerial, together with the table
 * and column names, so the c_dokladu property itself is not sent. Deletes match on os_cislo,
 * cislo_pom and datum, the three values the constructor requires.
 */
using System;
using System.Data;
using System.Linq;

namespace AlriDor.Data.tabulky
{
    [Serializable()]
    public class DbTOdmeny
    {
        public decimal os_cislo { get; set; }
        public short cislo_pom { get; set; }
        public int kod { get; set; }
        public string prac_str { get; set; }
        public int c_dokladu { get; set; }
        public decimal? tarif { get; set; }
        public decimal? odprac_hod { get; set; }
        public decimal? prem_cast { get; set; }
        public int? vyp_castka { get; set; }
        public decimal? castka { get; set; }
        public DateTime? vznik { get; set; }
        public DateTime? dat_do { get; set; }
        public decimal? dny { get; set; }
        public DateTime datum { get; set; }
        public string vytvoril { get; set; }

        public DbTOdmeny(decimal aos_cislo, short acislo_pom, DateTime adatum)
        {
            this.os_cislo = aos_cislo;
            this.cislo_pom = acislo_pom;
            this.datum = adatum;
        }

        private void PreInsert()
        {
            this.prem_cast = TCastka.Round(prem_cast);
            this.castka = TCastka.Round(castka);

            if (this.odprac_hod.HasValue)
            {
                // Rounds via double with Math.Round's default to-even rule, so 7.456 hours becomes
                // 7.46.
                this.odprac_hod = (decimal)Math.Round((double)this.odprac_hod.Value, 2);
            }

            if (this.dny.HasValue)
            {
                // One decimal place for days; a midpoint such as 2.25 becomes 2.2 under the same
                // rule.
                this.dny = (decimal)Math.Round((double)this.dny.Value, 1);
            }

            // For kod 169 both dates are stored as null, whatever was set.
            if (this.kod == 169)
            {
                this.vznik = null;
                this.dat_do = null;
            }
        }

        public void Insert()
        {
            PreInsert();

string sqlPrikaz = @"insert into odmeny (c_dokladu, os_cislo, cislo_pom, kod, prac_str, tarif, odprac_hod, prem_cast, vyp_castka, castka, vznik, dat_do, dny, datum, vytvoril) values ({0}, @os_cislo, @cislo_pom, @kod, @prac_str, @tarif, @odprac_hod, @prem_cast, @vyp_castka, @castka, @vznik, @dat_do, @dny, @datum, @vytvoril )";

            // Each parameter carries an explicit DbType, so null nullable fields are accepted by
            // VelmeZo instead of throwing; vyp_castka, an int?, is sent as Decimal.
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
                ,new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
            	,new VelmeZo("kod", DbType.Int32, kod)
        		,new VelmeZo("prac_str", DbType.String, prac_str)
                ,new VelmeZo("tarif", DbType.Decimal, tarif)
                ,new VelmeZo("odprac_hod", DbType.Decimal, odprac_hod)
                ,new VelmeZo("prem_cast", DbType.Decimal, prem_cast)
                ,new VelmeZo("vyp_castka", DbType.Decimal, vyp_castka)
                ,new VelmeZo("castka", DbType.Decimal, castka)
                ,new VelmeZo("vznik", DbType.Date, vznik)
                ,new VelmeZo("dat_do", DbType.Date, dat_do)
                ,new VelmeZo("dny", DbType.Decimal, dny)
                ,new VelmeZo("datum", DbType.Date, datum)
                ,new VelmeZo("vytvoril", DbType.String, vytvoril)
            };

            SqlPrikaz.InsertWithSerial(sqlPrikaz, "odmeny", "c_dokladu", true, pars);
        }

        public void DbDelete(string podm = "")
        {
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum(datum)
            };

            string sqlPrikaz = @"delete from odmeny where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";

            if (!string.IsNullOrEmpty(podm))
            {
                // podm is appended as raw SQL text and can only narrow the delete; without it
                // every row for this os_cislo, cislo_pom and datum is removed.
                sqlPrikaz += " and " + podm;
            }

            SqlPrikaz.ExecuteNonQuery(sqlPrikaz, true, pars);
        }

        public void DbDeleteDochazkovaData()
        {
            // Removes only the rows of this key whose vyp_castka is -1.
            DbDelete("vyp_castka=-1");
        }
    }
}
