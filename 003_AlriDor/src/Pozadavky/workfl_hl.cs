/*
 * Manages the workfl_hl head row of each request, keyed by the same id_poz that workfl_body rows
 * carry. Insert draws a fresh random id_poz, resolves the workflow master and org unit, builds the
 * detail URL from that id and writes the row, and NaplnStrukturu reads it back. The set of
 * cancelled ids is loaded into one shared cache entry under a lock. StornovanePozadavky hands it
 * out as copies, IsStornovan checks it through IsStornovaneId, and any assignment to the property
 * drops it so the next read reloads it. Other members stamp the notification time, delete the row
 * and list child requests by id_nadriz.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.OrgStru;
using AlriDor.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.Caching;

namespace AlriDor.Pozadavky
{
    [Author("AB", "1.7.2009")]
    [DataObject()]
    public class workfl_hl
    {
        /// <summary>
        /// Request id used by GetOsCislo, IsStornovan and RetrievePodrizenyIds; it stays 0 with the
        /// parameterless constructor.
        /// </summary>
        private int _idpoz;
        /// <summary>
        /// One generator shared by all callers of _getRandOfIdPoz.
        /// </summary>
        private static readonly Random _getrandom = new Random();
        /// <summary>
        /// Random.Next excludes its upper bound, so new ids fall between 1,000,000,000 and
        /// 2,147,483,646.
        /// </summary>
        private static int MaxIdPoz = Int32.MaxValue;
        public static int MinIdPoz = 1000000000;
        /// <summary>
        /// Cache key of the cancelled-id set. _stornoLock makes only one caller at a time reload
        /// it.
        /// </summary>
        private const string _stornoKey = "workfl_hl_storno";
        private static readonly object _stornoLock = new object();

        public workfl_hl(int id_poz)
        {
            _idpoz = id_poz;
        }

        public workfl_hl() { }

        public decimal GetOsCislo()
        {
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", DbType.Int32, _idpoz)
            };
            // Returns os_cislo of the row, or 0m as the fallback passed to the scalar call.
            return SqlPrikaz.ExecuteScalar<decimal>("select os_cislo from workfl_hl where id_poz=@id_poz", 0m, ref param);
        }

        #region Insert
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static Int32 Insert(Str_workfl_hl str)
        {
#pragma warning disable CS0618
            string Druh_pom_J = null;
            // The employment kind is looked up only when cislo_pom is given; otherwise druh_pom_j
            // is stored as NULL.
            if (str.cislo_pom.HasValue)
            {
                Druh_pom_J = AlriDor.Funkce.Prac_pom.Get_druh_pom_j(str.os_cislo, str.cislo_pom.Value);
            }

            // A master built with id 0 and the request type supplies the IdMaster to store and the
            // KodOs used to find the org unit.
            var masterVstup = new WorkflowMaster(0, str.typ);

            int? idOrgStru = OrgStruktura.GetIdOs(masterVstup.KodOs);
            // GetIdOs signals "not found" with -1, which is stored as NULL instead.
            if (idOrgStru == -1) idOrgStru = null;

            // The id is written into str and used for the URL before the insert, so url_odkaz
            // points at this same request. The same id is then returned.
            str.id_poz = _getRandOfIdPoz();
            str.url = Pozadavek.BuildURLPozadavkuDetailExterni(str.id_poz);

            string sql = "insert into workfl_hl (id_poz, os_cislo, typ, agenda, id_master, id_org_stru, cislo_pom, url_odkaz, druh_pom_j, id_nadriz, ids) values(@id_poz, @os_cislo, @typ, @agenda, @id_master, @id_org_stru, @cislo_pom, @url_odkaz, @druh_pom_j, @id_nadriz, @ids)";
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", DbType.Int32, str.id_poz),
                new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo),
                new VelmeZo("typ", DbType.String, str.typ),
                new VelmeZo("agenda", DbType.String, str.agenda),
                new VelmeZo("id_master", DbType.Int32, masterVstup.IdMaster),
                new VelmeZo("id_org_stru", DbType.Int32, idOrgStru),
                new VelmeZo("cislo_pom", DbType.Int16, str.cislo_pom),
                new VelmeZo("url_odkaz", DbType.String, str.url),
                new VelmeZo("druh_pom_j", DbType.String, Druh_pom_J),
                new VelmeZo("id_nadriz", DbType.Int32, str.id_nadriz),
                new VelmeZo("ids", DbType.String, str.IdS)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, param);
            return str.id_poz;
        }
        #endregion

        #region UpdateMaster
        public static void UpdateDatumCasNotifikace(int id_poz, DateTime cas)
        {
            // The time is stored as text in the DateTimeToString17 form, which NaplnStrukturu
            // parses back with String17ToDateTime.
            SqlPrikaz.ExecuteNonQuery(
                "update workfl_hl set last_notif='" + F_DateTime.DateTimeToString17(cas) + "' where id_poz=" + id_poz.ToString(),
                false,
                null);
        }

        #endregion

        public Str_workfl_hl NaplnStrukturu(int id_poz)
        {
            Str_workfl_hl str = new Str_workfl_hl();
            // Reads the head row by id_poz; with no row, an empty Str_workfl_hl is returned.
            string sql = "SELECT os_cislo, typ, agenda, id_master, last_notif, id_org_stru, cislo_pom, url_odkaz, storno, id_nadriz, ids FROM workfl_hl WHERE id_poz=" + SqlPrikaz.ValueToString(id_poz);
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(sql, null))
            {
                if (reader.Read())
                {
                    str.id_poz = id_poz;
                    str.os_cislo = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    str.typ = GetNullOrData.GetString(reader, 1).Trim();
                    str.agenda = GetNullOrData.GetString(reader, 2).Trim();
                    str.id_master = GetNullOrData.GetInt32(reader, 3, 0);
                    string lastNotif = GetNullOrData.GetString(reader, 4, "").Trim();
                    // An empty or NULL last_notif leaves str.last_notif unset instead of parsing.
                    if (!string.IsNullOrEmpty(lastNotif)) { str.last_notif = F_DateTime.String17ToDateTime(lastNotif); }
                    // id_org_stru lands in id_os.
                    str.id_os = GetNullOrData.GetInt32(reader, 5);
                    str.cislo_pom = GetNullOrData.GetInt16(reader, 6);
                    str.url = GetNullOrData.GetString(reader, 7);
                    // Only a stored 1 counts as cancelled; NULL or any other value gives false.
                    str.storno = GetNullOrData.GetInt16(reader, 8) == 1;
                    str.id_nadriz = GetNullOrData.GetInt32(reader, 9);
                    str.IdS = GetNullOrData.GetString(reader, 10).SafeTrim();
                }
            }
            return str;
        }

        public static HashSet<int> StornovanePozadavky
        {
            get
            {
                // The first check runs without the lock, so cache hits never wait on a reload.
                var cached = CacheInfo.GetItemFromCache(_stornoKey) as HashSet<int>;
                if (cached == null)
                {
                    lock (_stornoLock)
                    {
                        // Double-check locking
                        cached = CacheInfo.GetItemFromCache(_stornoKey) as HashSet<int>;
                        if (cached == null)
                        {
                            // Loads every id with storno = 1, the same test NaplnStrukturu applies
                            // to the flag, and caches them with the arguments 10d and Normal
                            // priority.
                            var fromDb = SqlPrikaz.ExecuteScalarList<int>(
                                "SELECT id_poz FROM workfl_hl WHERE storno = 1",
                                0,
                                true);
                            cached = new HashSet<int>(fromDb);
                            CacheInfo.AddItemToCache(
                                _stornoKey,
                                cached,
                                10d,
                                CacheItemPriority.Normal
                            );
                        }
                    }
                }
                // Return a copy to prevent external modification
                return new HashSet<int>(cached);
            }
            set
            {
                // The assigned value is ignored; assigning only evicts the entry, so the next read
                // reloads the set from the database.
                CacheInfo.RemoveItemFromCache(_stornoKey);
            }
        }

        /// <summary>
        /// Vraci true pokud je pozadavek stornovany.
        /// True if <paramref name="id"/> is contained in <see cref="StornovanePozadavky"/>.
        /// </summary>
        private static bool IsStornovaneId(int id)
        {
            // Reads the cached set directly, skipping the copy the property makes. On a miss,
            // reading the property reloads it. If the entry is gone again by the second read, the
            // id counts as not cancelled.
            var cached = CacheInfo.GetItemFromCache(_stornoKey) as HashSet<int>;
            if (cached == null)
            {
                _ = StornovanePozadavky; // forces cache refresh
                cached = CacheInfo.GetItemFromCache(_stornoKey) as HashSet<int>;
            }
            return cached != null && cached.Contains(id);
        }

        public bool IsStornovan()
        {
            return IsStornovaneId(_idpoz);
        }

        public static void DeletePodlePozadavku(int id_poz)
        {
            // The row is read first so that the delete also matches its typ, os_cislo and
            // cislo_pom.
            var str_wf_hl = new workfl_hl().NaplnStrukturu(id_poz);
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                new VelmeZo("typ", System.Data.DbType.String, str_wf_hl.typ),
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, str_wf_hl.os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, str_wf_hl.cislo_pom)
            };
            SqlPrikaz.ExecuteNonQuery(
                "delete from workfl_hl  where id_poz=@id_poz and typ=@typ and os_cislo=@os_cislo and cislo_pom=@cislo_pom",
                true,
                param);
            return;
        }



        private static int _getRandOfIdPoz()
        {
            int result = 0;
            int pom = 0;
            const string v = "select id_poz from workfl_hl where id_poz=";
            // Draws until the id is unused. A hit returns the same number and forces another draw.
            // Because every draw is at least 1,000,000,000, a fallback of 0 from a miss can never
            // equal it and ends the loop.
            do
            {
                result = _getrandom.Next(MinIdPoz, MaxIdPoz);
                pom = SqlPrikaz.ExecuteScalarInt32(v + SqlPrikaz.ValueToString(result), 0);
            } while (result == pom);
            return result;
        }

        /// <summary>
        /// Retrieves all child request IDs (id_nadriz = this.id_poz).
        /// </summary>
        public List<int> RetrievePodrizenyIds()
        {
            // 0 means no request, so an empty list is returned without querying.
            if (_idpoz == 0)
                return new List<int>();
            var list = new List<int>();
            // Children are the rows whose id_nadriz equals this request's id_poz.
            string sql = $"select id_poz from workfl_hl where id_nadriz={_idpoz}";
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (reader.Read())
                {
                    list.Add(GetNullOrData.GetInt32(reader, 0, 0));
                }
            }
            return list;
        }
    }
}
