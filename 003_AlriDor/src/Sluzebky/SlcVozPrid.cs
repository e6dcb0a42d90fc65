/*
 * Reads and writes rows of the slc_voz_prid table, each of which ties a vehicle registration to an
 * employee number for a date range. An instance is keyed by Os_cislo and, optionally, Spz.
 * _dbSelect fills the other properties from the first row that is active on a given day, and the
 * public methods build on it. GetPridelene returns the loaded Spz, PrideleniExists tests for a row
 * and then clears the loaded details, Vratit closes an open assignment, and Pridelit inserts a new
 * one unless the same employee, vehicle and start date already exist. _dbSelect can fill in Spz
 * and a zero Os_cislo, so later calls on the same instance use those values as filters.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// Evidence přidělených vozidel
    /// </summary>
    public class SlcVozPrid
    {
        /// <summary>
        /// EČ vozidla
        /// </summary>
        public string Spz { get; set; } = string.Empty;

        /// <summary>
        /// Pracovní poměr (EČ zaměstnance, kterému je vozidlo přiděleno)
        /// </summary>
        public decimal Os_cislo { get; set; }

        /// <summary>
        /// Datum přidělení od
        /// </summary>
        public DateTime? DatOd { get; set; }

        /// <summary>
        /// Datum přidělení do
        /// </summary>
        public DateTime? DatDo { get; set; }

        /// <summary>
        /// Soukromé?
        /// </summary>
        public bool? Souk { get; set; }

        /// <summary>
        /// Číslo smlouvy
        /// </summary>
        public string Cis_smlouvy { get; set; } = string.Empty;

        /// <summary>
        /// Počáteční stav tachometru
        /// </summary>
        public decimal? Tach_km_poc { get; set; }

        /// <param name="os_cislo">EČ zaměstnance, kterému je vozidlo přiděleno</param>
        /// <param name="spz">Evidenční číslo přidělovaného voidla</param>
        public SlcVozPrid(decimal os_cislo, string spz)
        {
            this.Os_cislo = os_cislo;
            this.Spz = spz;
        }

        /// <param name="os_cislo">EČ zaměstnance</param>		
        public SlcVozPrid(decimal os_cislo)
        {
            // Spz stays empty, so lookups through this instance match any vehicle of the employee
            // until _dbSelect fills Spz from a found row.
            this.Os_cislo = os_cislo;
        }
        /// <summary>
        /// Vrátí SPZ přidělené takovému zaměstantnci k danému datu, kdy toto zaměstnanec obdrže od firmy automobil
        /// </summary>
        /// <param name="ke_dni">Datum</param>
        /// <returns>Přidělený SPZ</returns>
        public string GetPridelene(DateTime ke_dni)
        {
            // If no row is active on ke_dni, _dbSelect changes nothing and the earlier Spz is
            // returned, which is empty for an instance built from the employee number alone.
            this._dbSelect(ke_dni);
            return this.Spz;
        }


		/// <summary>
		/// Stores the given values on the instance and inserts them, with Spz and Os_cislo taken
		/// from the constructor; a repeated call with the same employee, vehicle and start date
		/// inserts nothing and raises no error.
		/// </summary>
		public void Pridelit(DateTime dat_od, DateTime? dat_do, bool souk, string cis_smlouvy, decimal? tach_km_poc)
        {
            this.DatOd = dat_od;
            this.DatDo = dat_do;
            this.Souk = souk;
            this.Cis_smlouvy = cis_smlouvy;
            this.Tach_km_poc = tach_km_poc;
            this._dbInsert();
        }

        public bool PrideleniExists(DateTime ke_dni)
        {
            this._dbSelect(ke_dni);
			// DatOd is set from any found row, and a null column becomes default(DateTime) rather
			// than null. A non-null DatOd therefore means a row matched, since the constructors
			// leave it null.
			bool exists = this.DatOd != null;
			// _reset clears only the loaded details; Spz and Os_cislo keep whatever _dbSelect
			// filled in, which Vratit relies on to address the row it closes.
			this._reset();
			return exists;
		}

        public void Vratit(DateTime dat_do)
        {
            // The existence check uses the return date as its key day, so the assignment must
            // already have started by dat_do and must not have ended before it; otherwise the call
            // does nothing.
            if (PrideleniExists(dat_do) == false) return;
			this.DatDo = dat_do;
            this._dbKonec();
        }

        private void _reset()
        {
            this.DatOd = null;
            this.DatDo = null;
            this.Souk = null;
            this.Cis_smlouvy = string.Empty;
            this.Tach_km_poc = null;
        }

        #region Db

        private void _dbKonec()
        {
            // Vratit always sets DatDo before calling, so this guard only fires if that order
            // changes.
            if (this.DatDo == null)
            {
                throw new InvalidOperationException("Datum vrácení vozidla musí být zadáno.");
            }
            // Only the open row (dat_do is null) for this employee and vehicle is closed; an
            // assignment that already has an end date is left untouched.
            string sql_cmd = @"
                        update slc_voz_prid 
                        set dat_do = @dat_do
                        where os_cislo = @os_cislo
                        and spz = @spz 
                        and dat_do is null
                        ";
            ParametryPrikazu prms =
                new ParametryPrikazu
                {
                    new VelmeZoOsCislo("os_cislo", this.Os_cislo),
                    new VelmeZoString("spz", this.Spz),
                    new VelmeZoDatum("dat_do", this.DatDo),
                };
            SqlPrikaz.ExecuteNonQuery(sql_cmd, true, prms);
        }

        private void _dbSelect(DateTime ke_dni)
        {
            string sql_cmd = " select dat_od, dat_do, souk, cis_smlouvy, tach_km_poc, spz, os_cislo " +
                                " from slc_voz_prid " +
                                "  where ";

            // An Os_cislo of zero means any employee, so the query then finds whoever holds the
            // vehicle on that day, and the employee number is read back below.
            if (this.Os_cislo != 0)
            {
                sql_cmd += "os_cislo = @os_cislo and ";
            }

            // A row is active when it started on or before the day and either has no end or ends
            // on or after it; for example, a row running from day 1 to day 31 matches day 31 but
            // not day 32.
            sql_cmd += 
                        " dat_od <= @dat_od " +
                        " and (dat_do is null or dat_do >= @dat_od)";

            if (!string.IsNullOrEmpty(this.Spz))
            {
                sql_cmd += " and spz = @spz ";
            }

            ParametryPrikazu prms =
                new ParametryPrikazu
                {
                    new VelmeZoOsCislo("os_cislo", this.Os_cislo),
                    new VelmeZoString("spz", this.Spz),
                    new VelmeZoDatum("dat_od", ke_dni),
                };
            using (System.Data.IDataReader dr =
                    SqlPrikaz.ExecuteReader(sql_cmd, prms))
            {
                // Only the first row is read; when no row matches, the properties keep their
                // previous values.
                if (dr.Read())
                {
                    this.DatOd = GetNullOrData.GetDateTime(dr, 0, default(DateTime));
                    this.DatDo = GetNullOrData.GetDateTime(dr, 1);
                    // The souk column holds "a" for a private assignment; any other value, null
                    // included, reads as false.
                    this.Souk = (GetNullOrData.GetString(dr, 2, "").Trim() == "a") ? true : false;
                    this.Cis_smlouvy = GetNullOrData.GetString(dr, 3).SafeTrim();
                    this.Tach_km_poc = GetNullOrData.GetDecimal(dr, 4);
                    this.Spz = GetNullOrData.GetString(dr, 5).SafeTrim();
                    // The employee number is taken from the row only when the instance was looking
                    // up a vehicle for any employee.
                    if (this.Os_cislo == 0)
                    {
                        this.Os_cislo = GetNullOrData.GetDecimal(dr, 6, 0);
                    }
                }
            }
        }

        private void _dbInsert()
        {
            // Duplicate guard: an assignment is identified by employee, vehicle and start date
            // together.
            string sql_cmd = @"select count(*) from slc_voz_prid where os_cislo=@os_cislo and spz=@spz and dat_od=@dat_od";
            ParametryPrikazu prms =
                new ParametryPrikazu
                {
                    new VelmeZoOsCislo("os_cislo", this.Os_cislo),
                    new VelmeZoString("spz", this.Spz),
                    new VelmeZoDatum("dat_od", this.DatOd),
                };
            if (SqlPrikaz.ExecuteScalar<int>(sql_cmd, 0, ref prms) > 0) { return; }

            sql_cmd = @"
                        insert into slc_voz_prid(os_cislo, spz, dat_od, dat_do, souk, cis_smlouvy, tach_km_poc)
                        values (@os_cislo, @spz, @dat_od, @dat_do, @souk, @cis_smlouvy, @tach_km_poc) 
                        ";
            // souk is stored as "a" only when Souk is true; false and null both store null, which
            // _dbSelect reads back as false.
            string souk = null;
            if (this.Souk != null)
            {
                if (this.Souk.Value)
                {
                    souk = "a";
                }
            }
            prms =
                new ParametryPrikazu
                {
                    new VelmeZoOsCislo("os_cislo", this.Os_cislo),
                    new VelmeZoString("spz", this.Spz),
                    new VelmeZoDatum("dat_od", this.DatOd),
                    new VelmeZoDatum("dat_do", this.DatDo),
                    new VelmeZoString("souk", souk),
                    new VelmeZoString("cis_smlouvy", this.Cis_smlouvy),
                    new VelmeZoDecimal("tach_km_poc", this.Tach_km_poc),
                };
            SqlPrikaz.ExecuteNonQuery(sql_cmd, true, prms);
        }
        #endregion
    }
}
