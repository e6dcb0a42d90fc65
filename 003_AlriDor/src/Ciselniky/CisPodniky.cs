/*
 * Reads company data from person records of type 'vl' or 'sh' that are linked by id_podniku. Nazev
 * returns the trimmed name. Adresa fills a str_adresa with street, house number, place and
 * postcode. VsechnyPodniky lists companies with their ico, ico_ext, name, type and end period,
 * optionally keeping only those not yet ended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
    public class CisPodniky
    {
        #region Zakladni info
        public int id_podniku { get; set; }
        public string nazev { get; set; }
        public string cely_nazev { get; set; }
        #endregion

        public static string Nazev(int id_podniku)
        {
            return SqlPrikaz.ExecuteScalarString(@"select nazev from osoby, osoby_typ  where osoby.id_osoby = osoby_typ.id_osoby and (osoby_typ.typ = 'vl' or osoby_typ.typ = 'sh') and id_podniku="
                + id_podniku.ToString(), String.Empty).Trim();
        }

        /// <summary>
        /// When no row matches, the new str_adresa is returned with no field assigned here. When a
        /// row matches, each column is read with "" passed as the default.
        /// </summary>
        public static str_adresa Adresa(int id_podniku)
        {
            var sqlSelect = @"select sam_ulice,cislo_domu,misto,psc from osoby, osoby_typ  where osoby.id_osoby = osoby_typ.id_osoby and (osoby_typ.typ = 'vl' or osoby_typ.typ = 'sh') and id_podniku="
                + id_podniku.ToString();

            str_adresa adresa = new str_adresa();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlSelect))
            {
                if (dr.Read())
                {
                    adresa.ulice = GetNullOrData.GetString(dr, "sam_ulice", "",true);
                    adresa.cislo_domu = GetNullOrData.GetString(dr, "cislo_domu", "",true);
                    adresa.misto = GetNullOrData.GetString(dr, "misto", "",true);
                    adresa.psc = GetNullOrData.GetString(dr, "psc", "",true);
                }
                dr.Close();
            }
            return adresa;
        }

        /// <summary>
        /// With ab_jen_neukonc true, only records whose obd_ukonc is null or later than the date
        /// PrvniDen returns for today are kept. Otherwise a fixed early cut-off lets ended records
        /// through as well.
        /// </summary>
        public static List<str_podnik> VsechnyPodniky(bool ab_jen_neukonc)
        {
            DateTime dtKontrDo = DateTimeExtensions.PrvniDen(DateTime.Now.Date);
            if (!ab_jen_neukonc)
            {
                dtKontrDo = new DateTime(1980, 1, 1);
            }

            var lst = new List<str_podnik>();
            // DISTINCT also covers typ and obd_ukonc, so a company with both a 'vl' and an 'sh'
            // record appears twice, and ordering by typ descending puts its 'vl' entry first. Rows
            // also need a positive id_podniku and a non-null ico.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT distinct osoby.ico, osoby.ico_ext, osoby.nazev, osoby.id_podniku, osoby_typ.obd_ukonc, osoby_typ.typ  FROM osoby,   osoby_typ   WHERE ( osoby.id_osoby = osoby_typ.id_osoby ) and   osoby_typ.typ in ('vl', 'sh')  and osoby.id_podniku > 0 and osoby.ico is not null  and (osoby_typ.obd_ukonc is null or osoby_typ.obd_ukonc>"
                + SqlPrikaz.ValueToString(dtKontrDo) + ")"
                + "  ORDER BY osoby.id_podniku asc, osoby_typ.typ desc "
            ))
            {
                while (dr.Read())
                {
                    str_podnik podnik = new str_podnik();
                    podnik.ico = GetNullOrData.GetString(dr, 0, "").Trim();
                    podnik.ico_ext = GetNullOrData.GetString(dr, 1, "").Trim();
                    podnik.nazev = GetNullOrData.GetString(dr, 2, "").Trim();
                    // A null id_podniku would be read as 0, although the query already excludes
                    // ids at or below zero.
                    podnik.id_podniku = GetNullOrData.GetInt32(dr, 3, 0);
                    podnik.obd_ukonc = GetNullOrData.GetDateTime(dr, 4);
                    podnik.typ = GetNullOrData.GetString(dr, 5, "").Trim();
                    lst.Add(podnik);
                }
            }
            return lst;
        }
    }
}
