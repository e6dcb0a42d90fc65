using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        #region dch_plan

        /// <summary>
        /// Planned records (dch_plan) from od up to do (without a bound when null), of the given employments and codes
        /// (all when null): "os_cislo_cislo_pom" -> short date -> records of the day. Served from the cache when it
        /// holds every asked employment.
        /// </summary>
        public static Hashtable GetZaznamyDchPlan(DateTime? od, DateTime? @do, List<os_c_key> os_cisla, List<dch_kod> kody = null)
        {
            return GetZaznamyDchPlan(od, @do, os_cisla, kody, true);
        }

        public static Hashtable GetZaznamyDchPlan(DateTime? od, DateTime? @do, List<os_c_key> os_cisla, bool pouzitCache)
        {
            return GetZaznamyDchPlan(od, @do, os_cisla, null, pouzitCache);
        }

        /// <summary>With pouzeKody only the records of the given codes, else the records of every code.</summary>
        public static Hashtable GetZaznamyDchPlan(DateTime? od, DateTime? @do, List<os_c_key> os_cisla, List<dch_kod> kody, bool pouzitCache, bool pouzeKody)
        {
            return GetZaznamyDchPlan(od, @do, os_cisla, pouzeKody ? kody : null, pouzitCache);
        }

        private static Hashtable GetZaznamyDchPlan(DateTime? od, DateTime? @do, List<os_c_key> os_cisla, List<dch_kod> kody, bool pouzitCache)
        {
            string klic = "PlanovaniSmen_HashZaznamySmen_" + od?.ToString17() + "_" + @do?.ToString17();
            var cache = pouzitCache && kody == null && os_cisla != null ? CacheInfo.GetItemFromCache(klic) as Hashtable : null;
            if (cache != null && os_cisla.All(x => cache.ContainsKey(x.os_c + "_" + x.c_p)))
            {
                var vyber = new Hashtable();
                os_cisla.ForEach(x => vyber[x.os_c + "_" + x.c_p] = cache[x.os_c + "_" + x.c_p]);
                return vyber;
            }

            var ret = _nactiDchPlan(od, @do, os_cisla?.Select(x => x.os_c).Distinct().ToList(), kody);
            if (os_cisla != null)
            {
                foreach (string k in ret.Keys.Cast<string>().ToList())
                    if (!os_cisla.Exists(x => k == x.os_c + "_" + x.c_p)) ret.Remove(k);
                // An employment without records is cached as empty, so the cache can answer for it too.
                os_cisla.ForEach(x => { if (!ret.ContainsKey(x.os_c + "_" + x.c_p)) ret[x.os_c + "_" + x.c_p] = new Hashtable(); });
            }
            if (pouzitCache && kody == null && os_cisla != null)
            {
                var ulozit = cache ?? new Hashtable();
                foreach (string k in ret.Keys) ulozit[k] = ret[k];
                CacheInfo.AddItemToCache(klic, ulozit, cacheTimeout, System.Web.Caching.CacheItemPriority.Normal);
            }
            return ret;
        }

        /// <summary>
        /// Planned records of the employees (all employments) for the calendar, by "os_cislo_cislo_pom".
        /// </summary>
        public static Dictionary<string, Hashtable> GetZaznamyDchPlanProKalendar(DateTime od, DateTime @do, List<decimal> os_cisla)
        {
            var ht = _nactiDchPlan(od, @do, os_cisla, null);
            return ht.Keys.Cast<string>().ToDictionary(k => k, k => (Hashtable)ht[k]);
        }

        private static Hashtable _nactiDchPlan(DateTime? od, DateTime? @do, List<decimal> os_cisla, List<dch_kod> kody)
        {
            List<dch_kod> vsechny = GetDochKody("all");
            var pp = new ParametryPrikazu();
            string sql = "SELECT id, os_cislo, cislo_pom, kod, cas, cas_do, doba, id_poz, uvazek, prestavky FROM dch_plan WHERE 1 = 1";
            if (od != null) { sql += " AND cas >= @od"; pp.Add(new VelmeZo("od", DbType.String, od.Value.ToString17())); }
            if (@do != null) { sql += " AND cas < @do"; pp.Add(new VelmeZo("do", DbType.String, @do.Value.ToString17())); }
            if (os_cisla != null) sql += " AND os_cislo IN (" + (os_cisla.Count == 0 ? "NULL" : string.Join(",", os_cisla.Select(x => SqlPrikaz.ValueToString(x)))) + ")";
            sql += " ORDER BY os_cislo, cislo_pom, cas";

            var zaznamy = new Dictionary<string, List<dch_zaznam>>();
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pp))
            {
                while (dr.Read())
                {
                    short k = GetNullOrData.GetInt16(dr, "kod", (short)0);
                    dch_kod kod = vsechny.FirstOrDefault(x => x.kod == k);
                    if (kod == null || (kody != null && !kody.Exists(x => x.kod == k))) continue;
                    DateTime cas = GetNullOrData.GetDateTimeFromString17(dr, "cas", DateTime.MinValue);
                    if (cas == DateTime.MinValue) continue;
                    DateTime? cas_do = GetNullOrData.GetDateTimeFromString17(dr, "cas_do", DateTime.MinValue);
                    string doba = GetNullOrData.GetString(dr, "doba", "");
                    double min = kod.zpusob == "i" && cas_do > cas ? (cas_do.Value - cas).TotalMinutes
                        : TimeSpan.TryParse(doba, out TimeSpan ts) ? ts.TotalMinutes : 0;
                    var z = new dch_zaznam(kod, cas, min)
                    {
                        id = GetNullOrData.GetInt32(dr, "id", 0),
                        uv = GetNullOrData.GetInt32(dr, "uvazek"),
                        pr = GetNullOrData.GetInt16(dr, "prestavky", (short)0),
                        idProv = GetNullOrData.GetInt32(dr, "id_poz"),
                        typ = 0,
                    };
                    z.SetUpInterval();
                    string klic = GetNullOrData.GetDecimal(dr, "os_cislo", 0) + "_" + GetNullOrData.GetInt16(dr, "cislo_pom", (short)0);
                    if (!zaznamy.ContainsKey(klic)) zaznamy[klic] = new List<dch_zaznam>();
                    zaznamy[klic].Add(z);
                }
            }

            List<dch_kod> prestavky = GetDochKody("break"), smeny = GetDochKody("work&&plan");
            var ret = new Hashtable();
            foreach (var z in zaznamy) ret[z.Key] = SmenaListToHash(z.Value, prestavky, smeny);
            return ret;
        }

        /// <summary>
        /// Puts the records of a planned entry (its records repeated on each of its days) into the plans of the
        /// employments, as if they were stored, so the checks see them.
        /// </summary>
        private static void insertZaznamFullToHashTable(dch_zaznam_full zaznam, List<os_c_key> os_cisla, ref Hashtable zaznamyHT)
        {
            if (zaznam.zaznam == null || zaznam.d_datumy == null) return;
            foreach (os_c_key oc in os_cisla)
            {
                string klic = oc.os_c + "_" + oc.c_p;
                var dny = zaznamyHT[klic] as Hashtable ?? new Hashtable();
                foreach (DateTime den in zaznam.d_datumy.Select(x => x.ToDateTime()).Where(x => x.HasValue).Select(x => x.Value))
                {
                    var list = dny[den.ToShortDateString()] as List<dch_zaznam> ?? new List<dch_zaznam>();
                    foreach (dch_zaznam z in zaznam.zaznam)
                    {
                        var kopie = (dch_zaznam)z.Clone();
                        if (kopie.hod_od != null) kopie.hod_od = den.Date.Add(kopie.hod_od.Value.TimeOfDay);
                        if (kopie.hod_do != null) kopie.hod_do = den.Date.Add(kopie.hod_do.Value.TimeOfDay).AddDays(kopie.hod_do.Value.TimeOfDay <= (kopie.hod_od?.TimeOfDay ?? TimeSpan.Zero) && kopie.zp == "i" ? 1 : 0);
                        kopie.SetUpInterval();
                        list.Add(kopie);
                    }
                    dny[den.ToShortDateString()] = list;
                }
                zaznamyHT[klic] = dny;
            }
        }

        /// <summary>
        /// Deletes the stored records of the entry from dch_plan; returns how many rows went.
        /// </summary>
        public static int Delete(dch_zaznam_full zaznam)
        {
            int ret = 0;
            foreach (dch_zaznam record in zaznam.zaznam ?? new List<dch_zaznam>())
            {
                var pp = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, record.id) };
                ret += SqlPrikaz.ExecuteNonQuery("DELETE FROM dch_plan WHERE id = @id", ref pp, true);
                if (record.hod_od != null)
                    UpdateProcess(record.hod_od.Value.PrvniDen(), zaznam.os_cislo, zaznam.cislo_pom, record.pl == 1 ? DchPlanProces.delete_week : DchPlanProces.delete_all);
            }
            ClearOsCisloFromCache(zaznam.os_cislo, zaznam.cislo_pom);
            return ret;
        }

        /// <summary>
        /// Hours of the records with the codes planned from obdobi on ("c" a day of the contract, "p" half of it,
        /// otherwise the planned length).
        /// </summary>
        private static decimal _naplanovanoHodin(Hashtable empl, List<dch_kod> kody, DateTime obdobi, decimal hodUvazek)
        {
            return SmenaHashToList(empl).FindAll(z => z.hod_od >= obdobi && kody.Exists(k => k.kod == z.kod))
                .Sum(z => z.zp == "c" ? hodUvazek / 5 : z.zp == "p" ? hodUvazek / 10 : (decimal)z.uv.GetValueOrDefault() / 60);
        }

        /// <summary>
        /// Does the planned leave (with the plan of the employment, empl) fit into the remaining leave? remainHodin is
        /// the remainder in hours, doneHodin the planned hours and neplacVolnoHodin what goes over.
        /// </summary>
        private static bool _zkondtrolujZustatekDovolene(PlanSmen item, Hashtable empl, List<dch_kod> dchDov, List<dch_kod> all_kody,
            out decimal remainHodin, out decimal doneHodin, out decimal neplacVolnoHodin, out string text)
        {
            Dovolena dov = new Dovolena(item.os_cislo, item.cislo_pom, Globals.AktObdobi);
            StrDovolena info = dov.DovInfo();
            remainHodin = dov.Jednotka == Dovolena.Jednotky.Den ? info.Zustatek * item.hod_uvazek / 5 : info.Zustatek;
            doneHodin = _naplanovanoHodin(empl, dchDov, Globals.AktObdobi.PrvniDen(), item.hod_uvazek);
            neplacVolnoHodin = Math.Max(0, doneHodin - remainHodin);
            text = "";
            return neplacVolnoHodin == 0;
        }

        /// <summary>
        /// Does the planned benefit leave fit into each benefit leave's remainder after requests? On the first one that
        /// does not, remain is its remainder, done what goes over, jedn its unit and text its name.
        /// </summary>
        private static bool _zkondtrolujZustatekBenefVolen(PlanSmen item, Hashtable empl, DateTime obdobi, List<dch_kod> dchVol, List<dch_kod> all_kody,
            out decimal remain, out BenefitniVolno.Jednotky jedn, out string text, out decimal done)
        {
            remain = 0; done = 0; jedn = BenefitniVolno.Jednotky.Hodina; text = "";
            foreach (var bv in new BenefitniVolno(item.os_cislo, item.cislo_pom, obdobi).BenefitniVolnaInfo(true))
            {
                var kody = dchVol.FindAll(k => k.mzd_kod == bv.Kod);
                if (kody.Count == 0) continue;
                decimal naplanovano = bv.Jednotka == BenefitniVolno.Jednotky.Den
                    ? SmenaHashToList(empl).FindAll(z => z.hod_od >= obdobi && kody.Exists(k => k.kod == z.kod)).Sum(z => z.zp == "p" ? 0.5m : 1m)
                    : _naplanovanoHodin(empl, kody, obdobi, item.hod_uvazek);
                if (naplanovano > bv.Pozadavky_Zustatek)
                {
                    remain = bv.Pozadavky_Zustatek;
                    done = naplanovano - bv.Pozadavky_Zustatek;
                    jedn = bv.Jednotka;
                    text = bv.Nazev;
                    return false;
                }
            }
            return true;
        }

        #endregion dch_plan
    }
}
