using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// The register of vehicles for business trips (table slc_vozidla, keyed by the licence plate spz)
    /// and their reservations (blocks, table slc_voz_blok: a trip "C" with its ev_cislo, a loan "J").
    /// </summary>
    public class SlcVozidla
    {
        private const string _sloupce = "druh, nazev, os_cislo, phm, prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do";

        /// <summary>
        /// Whether the plate is registered; spaces and case do not matter, and spz becomes the plate
        /// as registered.
        /// </summary>
        public static bool Exists(ref string spz)
        {
            if (string.IsNullOrEmpty(spz)) return false;
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("spz", spz.Replace(" ", "").ToUpper()) };
            string nalezena = SqlPrikaz.ExecuteScalar<string>("select spz from slc_vozidla where upper(replace(spz, ' ', '')) = @spz", null, ref pars);
            if (nalezena == null) return false;
            spz = nalezena;
            return true;
        }

        /// <summary>
        /// Whether a vehicle with the plate or with the id of the outside fleet system is registered.
        /// </summary>
        public static bool Exists(string spz, int? ext_id)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("spz", spz), new VelmeZoInt32("ext_id", ext_id) };
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_vozidla where spz = @spz or ext_id = @ext_id", 0, ref pars) > 0;
        }

        public static void Insert(string spz, string druh, string nazev, decimal? os_cislo, string phm, decimal? prum_spotreba, decimal? spotreba_mesto,
            decimal? spotreba_mimo, string ph2, decimal? spotr_komb2, decimal? spotr_mesto2, decimal? spotr_mimo2, string pov_ruc, DateTime? pov_ruc_do,
            string hav_poj, DateTime? hav_poj_do)
        {
            ParametryPrikazu pars = _parametry(spz, druh, nazev, os_cislo, phm, prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do);
            SqlPrikaz.ExecuteNonQuery("insert into slc_vozidla (spz, " + _sloupce + ") values (@spz, @" + _sloupce.Replace(", ", ", @") + ")", true, pars);
        }

        /// <summary>
        /// Registers a vehicle taken over from the outside fleet system (ext_id, its person ids of the
        /// keeper and the user, and whether the car has a board unit).
        /// </summary>
        public static void InsertEx(string spz, int? ext_id, string druh, string nazev, decimal? os_cislo, int? ext_id_drzitel, int? ext_id_uzivatel, string phm,
            decimal? prum_spotreba, decimal? spotreba_mesto, decimal? spotreba_mimo, string ph2, decimal? spotr_komb2, decimal? spotr_mesto2, decimal? spotr_mimo2,
            string pov_ruc, DateTime? pov_ruc_do, string hav_poj, DateTime? hav_poj_do, bool radio)
        {
            ParametryPrikazu pars = _parametry(spz, druh, nazev, os_cislo, phm, prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do);
            pars.Add(new VelmeZoInt32("ext_id", ext_id));
            pars.Add(new VelmeZoInt32("ext_id_drzitel", ext_id_drzitel));
            pars.Add(new VelmeZoInt32("ext_id_uzivatel", ext_id_uzivatel));
            pars.Add(new VelmeZoString("radio", radio ? "a" : "n"));
            SqlPrikaz.ExecuteNonQuery("insert into slc_vozidla (spz, " + _sloupce + ", ext_id, ext_id_drzitel, ext_id_uzivatel, radio) values (@spz, @"
                + _sloupce.Replace(", ", ", @") + ", @ext_id, @ext_id_drzitel, @ext_id_uzivatel, @radio)", true, pars);
        }

        /// <summary>
        /// Rewrites the registered vehicle; radio is kept unless given.
        /// </summary>
        public static void Update(string spz, string druh, string nazev, decimal? os_cislo, string phm, decimal? prum_spotreba, decimal? spotreba_mesto,
            decimal? spotreba_mimo, string ph2, decimal? spotr_komb2, decimal? spotr_mesto2, decimal? spotr_mimo2, string pov_ruc, DateTime? pov_ruc_do,
            string hav_poj, DateTime? hav_poj_do, bool? radio = null)
        {
            ParametryPrikazu pars = _parametry(spz, druh, nazev, os_cislo, phm, prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do);
            string sql = "update slc_vozidla set " + string.Join(", ", _sloupce.Split(new[] { ", " }, StringSplitOptions.None).Select(s => s + " = @" + s));
            if (radio != null)
            {
                sql += ", radio = @radio";
                pars.Add(new VelmeZoString("radio", radio.Value ? "a" : "n"));
            }
            SqlPrikaz.ExecuteNonQuery(sql + " where spz = @spz", true, pars);
        }

        public static void Delete(string spz)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("spz", spz) };
            SqlPrikaz.ExecuteNonQuery("delete from slc_voz_blok where spz = @spz", true, pars);
            SqlPrikaz.ExecuteNonQuery("delete from slc_vozidla where spz = @spz", true, pars);
        }

        public static string Nazev(string spz)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("spz", spz) };
            return SqlPrikaz.ExecuteScalar<string>("select nazev from slc_vozidla where spz = @spz", "", ref pars) ?? "";
        }

        /// <summary>
        /// The name of the vehicle, after its plate ("1AB 2345 - Octavia") with sSpz.
        /// </summary>
        public static string NazevVozidla(string spz, bool sSpz)
        {
            string nazev = Nazev(spz);
            return sSpz ? (spz + " - " + nazev) : nazev;
        }

        /// <summary>
        /// The employee to whom the vehicle is handed over for private use on the day (today when
        /// null), or null.
        /// </summary>
        public static decimal? SoukromyUzivatel(string spz, DateTime? datum)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("spz", spz), new VelmeZoDatum((datum ?? DateTime.Today).Date) };
            return SqlPrikaz.ExecuteScalar<decimal?>("select os_cislo from slc_voz_prid where spz = @spz and souk = 'a' and dat_od <= @datum and (dat_do is null or dat_do >= @datum)", null, ref pars);
        }

        /// <summary>
        /// Vehicles to offer for a trip: of the kinds druhy (comma separated, all when empty) and in
        /// service on the trip's days; private ones (kinds ending in V) only of the employees os_cisla.
        /// jen_dostupna leaves out the vehicles reserved in the trip's time by anything but trip
        /// ev_cislo. Columns spz, nazev, cely_nazev.
        /// </summary>
        public static DataTable Select(string os_cisla, int ev_cislo, string druhy, bool jen_dostupna, DateTime? dat_od, string cas_od, DateTime? dat_do, string cas_do)
        {
            ParametryPrikazu pars = new ParametryPrikazu();
            string sql = "select V.spz, V.nazev, V.druh, V.os_cislo from slc_vozidla V where 1 = 1";
            if (dat_od != null)
            {
                sql += " and (V.dat_do is null or V.dat_do >= @den_od)";
                pars.Add(new VelmeZoDatum("den_od", dat_od.Value.Date));
            }
            List<string> kody = (druhy ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            if (kody.Count > 0)
            {
                sql += " and V.druh in (" + string.Join(", ", kody.Select((k, i) => "@druh" + i)) + ")";
                for (int i = 0; i < kody.Count; i++) pars.Add(new VelmeZoString("druh" + i, kody[i]));
            }
            List<decimal> osoby = (os_cisla ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToDecimal(s.Trim())).ToList();

            DataTable dt = new DataTable();
            dt.Columns.Add("spz", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            DateTime? od = _cas(dat_od, cas_od), @do = _cas(dat_do, cas_do) ?? od;
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql + " order by V.spz", pars))
            {
                while (rdr.Read())
                {
                    string spz = GetNullOrData.GetString(rdr, 0, "").Trim();
                    string druh = GetNullOrData.GetString(rdr, 2, "").Trim();
                    decimal? drzitel = GetNullOrData.GetDecimal(rdr, 3);
                    if (druh.EndsWith("V") && !(drzitel != null && osoby.Contains(drzitel.Value)))
                        continue;
                    dt.Rows.Add(spz, GetNullOrData.GetString(rdr, 1, "").Trim(), spz + " - " + GetNullOrData.GetString(rdr, 1, "").Trim());
                }
            }
            if (jen_dostupna && od != null)
            {
                foreach (DataRow row in dt.Rows.Cast<DataRow>().ToList())
                {
                    if (BlokaceExists((string)row["spz"], null, ev_cislo, 0m, od.Value, @do.Value, out _, out _, out _))
                        dt.Rows.Remove(row);
                }
            }
            return dt;
        }

        #region blokace
        /// <summary>
        /// Reserves the vehicle from od to do (open when null) for the current user; ev_cislo is the
        /// trip the block belongs to.
        /// </summary>
        public static void BlokaceInsert(string spz, DateTime dat_od, DateTime? dat_do, string typ, string poznamka, int? ev_cislo = null)
        {
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoString("spz", spz),
                new VelmeZo("dat_od", DbType.DateTime, dat_od),
                new VelmeZo("dat_do", DbType.DateTime, dat_do),
                new VelmeZoString("typ", typ),
                new VelmeZoString("poznamka", poznamka),
                new VelmeZoInt32("ev_cislo", ev_cislo),
                new VelmeZoOsCislo("vlozil", Globals.OsCisloAktUser),
            };
            SqlPrikaz.InsertWithSerial("insert into slc_voz_blok (id, spz, dat_od, dat_do, typ, poznamka, ev_cislo, vlozil) values ({0}, @spz, @dat_od, @dat_do, @typ, @poznamka, @ev_cislo, @vlozil)",
                "slc_voz_blok", "id", true, pars);
        }

        /// <summary>
        /// The blocks of the vehicle that meet the period (id, spz, dat_od, dat_do, typ, poznamka,
        /// ev_cislo, vlozil).
        /// </summary>
        public static DataTable BlokaceSelect(string spz, DateTime dat_od, DateTime dat_do)
        {
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoString("spz", spz),
                new VelmeZo("dat_od", DbType.DateTime, dat_od),
                new VelmeZo("dat_do", DbType.DateTime, dat_do),
            };
            return SqlPrikaz.ExecuteCommand("select id, spz, dat_od, dat_do, typ, poznamka, ev_cislo, vlozil from slc_voz_blok "
                + "where spz = @spz and dat_od <= @dat_do and (dat_do is null or dat_do >= @dat_od) order by dat_od", ref pars);
        }

        /// <summary>
        /// Whether another block of the vehicle (not the block id, not one of trip ev_cislo) meets the
        /// time from od to do; the first such block is handed out. The blocks are those of the car,
        /// whoever (os_cislo) asks.
        /// </summary>
        public static bool BlokaceExists(string spz, int? id, int ev_cislo, decimal os_cislo, DateTime dat_od, DateTime dat_do, out string spz2, out DateTime from, out DateTime to)
        {
            spz2 = null;
            from = DateTime.MinValue;
            to = DateTime.MaxValue;
            foreach (DataRow row in BlokaceSelect(spz, dat_od, dat_do).Rows)
            {
                if (id != null && Convert.ToInt32(row["id"]) == id) continue;
                if (ev_cislo > 0 && row["ev_cislo"] != DBNull.Value && Convert.ToInt32(row["ev_cislo"]) == ev_cislo) continue;
                spz2 = Convert.ToString(row["spz"]);
                from = Convert.ToDateTime(row["dat_od"]);
                to = row["dat_do"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(row["dat_do"]);
                return true;
            }
            return false;
        }

        public static void BlokaceDelete(int id)
        {
            SqlPrikaz.ExecuteNonQuery("delete from slc_voz_blok where id = @id", true, new ParametryPrikazu { new VelmeZoInt32("id", id) });
        }

        /// <summary>
        /// Removes the blocks of the business trip ev_cislo.
        /// </summary>
        public static void BlokaceDeleteByEvCisloSC(int ev_cislo)
        {
            SqlPrikaz.ExecuteNonQuery("delete from slc_voz_blok where ev_cislo = @ev_cislo", true, new ParametryPrikazu { new VelmeZoInt32("ev_cislo", ev_cislo) });
        }
        #endregion

        private static DateTime? _cas(DateTime? den, string cas)
        {
            if (den == null) return null;
            return string.IsNullOrEmpty(cas) ? den.Value.Date : den.Value.Date.Add(TimeSpan.Parse(cas));
        }

        private static ParametryPrikazu _parametry(string spz, string druh, string nazev, decimal? os_cislo, string phm, decimal? prum_spotreba, decimal? spotreba_mesto,
            decimal? spotreba_mimo, string ph2, decimal? spotr_komb2, decimal? spotr_mesto2, decimal? spotr_mimo2, string pov_ruc, DateTime? pov_ruc_do,
            string hav_poj, DateTime? hav_poj_do)
        {
            return new ParametryPrikazu
            {
                new VelmeZoString("spz", spz),
                new VelmeZoString("druh", druh),
                new VelmeZoString("nazev", nazev),
                new VelmeZoOsCislo("os_cislo", os_cislo),
                new VelmeZoString("phm", phm),
                new VelmeZoDecimal("prum_spotreba", prum_spotreba),
                new VelmeZoDecimal("spotreba_mesto", spotreba_mesto),
                new VelmeZoDecimal("spotreba_mimo", spotreba_mimo),
                new VelmeZoString("ph2", ph2),
                new VelmeZoDecimal("spotr_komb2", spotr_komb2),
                new VelmeZoDecimal("spotr_mesto2", spotr_mesto2),
                new VelmeZoDecimal("spotr_mimo2", spotr_mimo2),
                new VelmeZoString("pov_ruc", pov_ruc),
                new VelmeZoDatum("pov_ruc_do", pov_ruc_do),
                new VelmeZoString("hav_poj", hav_poj),
                new VelmeZoDatum("hav_poj_do", hav_poj_do),
            };
        }
    }
}
