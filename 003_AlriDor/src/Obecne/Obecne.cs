/*
 * Resolves which company (id_podniku) a user or employee belongs to, builds SQL filters that limit
 * queries to that company, lists the valid companies and finds each company's current open period,
 * keeping results in the application cache or the session. Load puts the current user's company id
 * and the all-companies access flag into Globals.ViceIcoInfo, and Podminka reads them, so Load
 * must run before filters are built. WarningMessages collects login warnings about password expiry
 * and overdue travel requests for a data-bound control. Unbox converts database values with DBNull
 * read as 0 or null, and StrPrac_Pom holds one employment relationship with derived weekly hours
 * and agreement-type flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using AlriDor.Data;
using System.Web;
using System.Web.UI;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using AlriDor.Prava;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;

// ReSharper disable once CheckNamespace
namespace AlriDor.Obecne
{
    [AuthorAttribute("AB", "2010-12-21")]
    public class ViceIco
    {

        /// <summary>
        /// The all-companies access setting (default false) is kept only when RuznaObdobi finds
        /// that every valid company shares one open period; if the periods differ, the user is
        /// limited to their own company. The changed info object is written back to
        /// Globals.ViceIcoInfo at the end.
        /// </summary>
        public static void Load()
        {
            int us = GetIdPodnikuZamestnance(Globals.OsCisloAktUser);
            var ico = Globals.ViceIcoInfo;
            ico.IdPodnikuAktZamestnance = us;

            bool pp = AppConfiguration.GetAppSetting("PristupNaVsechnyPodniky", false);
            if (pp) pp = !RuznaObdobi();

            ico.PristupNaVsechnyPodniky = pp;
            Globals.ViceIcoInfo = ico;
        }


        /// <summary>
        /// Returns the name on the company's owner or headquarters record in osoby (type 'vl' or
        /// 'sh'). Ids of 0 or below return an empty string, and so does a company with no matching
        /// row.
        /// </summary>
        public static string GetNazevPodniku(int idPodniku)
        {
            if (idPodniku <= 0) return "";
            string sql = "SELECT o.nazev " +
                               "FROM osoby o " +
                               "INNER JOIN osoby_typ t ON o.id_osoby = t.id_osoby AND t.typ IN ('vl', 'sh')" +
                               "WHERE o.id_podniku = " + SqlPrikaz.ValueToString(idPodniku);
            return SqlPrikaz.ExecuteScalarString(sql, "");
        }

        /// <summary>
        /// Non-positive personal numbers give -1. For the current user the id already stored in
        /// ViceIcoInfo is reused unless it is still 0; otherwise pracovnici is queried, and -1
        /// means no row.
        /// </summary>
        public static int GetIdPodnikuZamestnance(decimal adc_OsCislo)
        {
            if (adc_OsCislo <= 0) return -1;
            if (Globals.OsCisloAktUser == adc_OsCislo && Globals.ViceIcoInfo.IdPodnikuAktZamestnance != 0)
                return Globals.ViceIcoInfo.IdPodnikuAktZamestnance;

            return SqlPrikaz.ExecuteScalarInt32("select id_podniku from pracovnici where os_cislo = " + SqlPrikaz.ValueToString(adc_OsCislo), -1);
        }

        /// <summary>
        /// Row type for the cached employee-to-company list; its property names match the columns
        /// selected in the cached query.
        /// </summary>
        public class radek_cace_id_podniku
        {
            public decimal os_cislo { get; set; }
            public int id_podniku { get; set; }
        }

        /// <summary>
        /// A minutes value below 1 skips the cache and calls the single-employee query. Otherwise
        /// one list of every employee with a company is stored under a single key for the given
        /// minutes and searched in memory. The lifetime is set only by the call that fills the
        /// cache, so later calls with other minutes do not change it.
        /// </summary>
        public static int GetIdPodnikuZamestnance(decimal adc_OsCislo, double minutes)
        {
            if (minutes < 1) return GetIdPodnikuZamestnance(adc_OsCislo);

            const string cache_key = "IdPodnikuZamestnance_cache";
            object results = CacheInfo.GetItemFromCache(cache_key);
            if (results == null)
            {
                results = SqlPrikaz.ExecuteCommand("SELECT os_cislo, id_podniku FROM pracovnici WHERE id_podniku IS NOT NULL").ToList<radek_cace_id_podniku>();
                CacheInfo.AddItemToCache(cache_key, results, minutes);
            }
            // Projecting to int? makes FirstOrDefault return null when nothing matches, rather
            // than 0, so an unknown employee yields -1.
            return ((List<radek_cace_id_podniku>)results).AsEnumerable().Where(podniky => podniky.os_cislo == adc_OsCislo).Select(podniky => (int?)podniky.id_podniku).FirstOrDefault() ?? -1;

        }

        /// <summary>
        /// Removes entries by key prefix, so per-company period entries such as "ObdobiPodniku_5"
        /// are dropped together with the two list caches.
        /// </summary>
        public static void ClearCacheInfo()
        {
            CacheInfo.RemoveItemStartWithFromCache("IdPodnikuZamestnance_cache");
            CacheInfo.RemoveItemStartWithFromCache("platne_podniky");
            CacheInfo.RemoveItemStartWithFromCache("ObdobiPodniku_");
        }

        /// <summary>
        /// Returns a WHERE fragment. Users with all-companies access get "1=1" and external users
        /// get "0=0"; both are always true, so nothing is filtered. Otherwise the stored company id
        /// is compared, for example as_tabulka " p " with company 12 gives "p.id_podniku = 12".
        /// </summary>
        public string Podminka(string as_tabulka)
        {
            var ico = Globals.ViceIcoInfo;
            if (ico.PristupNaVsechnyPodniky)
                return "1=1";
            if (Globals.IsExternalUser)
                return "0=0";
            string sto_ret;
            if (string.IsNullOrWhiteSpace(as_tabulka))
                sto_ret = "id_podniku = " + ico.IdPodnikuAktZamestnance;
            else
            {
                as_tabulka = as_tabulka.Trim();
                sto_ret = as_tabulka + ".id_podniku = " + ico.IdPodnikuAktZamestnance;
            }
            return sto_ret;
        }

        /// <summary>
        /// Same decisions as the literal version, but the company id goes into pars through AddPar.
        /// pars gains a parameter only when a restricting condition is returned.
        /// </summary>
        public string Podminka(string as_tabulka, ref ParametryPrikazu pars)
        {
            var ico = Globals.ViceIcoInfo;
            if (ico.PristupNaVsechnyPodniky)
                return "1=1";
            if (Globals.IsExternalUser)
                return "0=0";
            string sto_ret;
            if (string.IsNullOrWhiteSpace(as_tabulka))
                sto_ret = "id_podniku = " + SqlPrikaz.AddPar(ico.IdPodnikuAktZamestnance, ref pars);
            else
            {
                as_tabulka = as_tabulka.Trim();
                sto_ret = as_tabulka + ".id_podniku = " + SqlPrikaz.AddPar(ico.IdPodnikuAktZamestnance, ref pars);
            }
            return sto_ret;
        }

        /// <summary>
        /// Filters on an unqualified id_podniku column.
        /// </summary>
        public string Podminka()
        {
            return Podminka("");
        }

        /// <summary>
        /// Builds a nazev and id_podniku table from ViceIcoInfo.OsCislaVPodnicich for a company
        /// picker.
        /// </summary>
        public DataTable GetPodnikyProZam()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("id_podniku", typeof(int));

            // When the list is not set, it is seeded with one entry: company id 0, named with the
            // user's personal number as text. IdPodnikuAktZamestnance is also reset to 0, so
            // GetIdPodnikuZamestnance will query the database again for the current user.
            if (Globals.ViceIcoInfo.OsCislaVPodnicich == null)
            {
                List<StrOsCisloPodnik> list_os_cisla_akt_podniky = new List<StrOsCisloPodnik>();
                StrOsCisloPodnik pom = new StrOsCisloPodnik();
                pom.IdPodniku = 0;
                pom.NazevPodniku = Globals.OsCisloAktUser.ToString();
                pom.OsCislo = Globals.OsCisloAktUser;
                list_os_cisla_akt_podniky.Add(pom);
                var tt2 = Globals.ViceIcoInfo;
                tt2.OsCislaVPodnicich = list_os_cisla_akt_podniky;
                tt2.IdPodnikuAktZamestnance = (int)pom.IdPodniku;
                Globals.ViceIcoInfo = tt2;
            }

            foreach (var it in Globals.ViceIcoInfo.OsCislaVPodnicich)
            {
                DataRow dr = dt.Rows.Add();
                dr["nazev"] = it.NazevPodniku;
                dr["id_podniku"] = it.IdPodniku;
            }

            return dt;
        }

        /// <summary>
        /// The open period is the first day of the earliest (rok, mesic) row in mesice with vyplaty
        /// = 0 for the company. For example, unpaid months 11 and 12 of one year give day 1 of
        /// month 11. If the company has no such row, the company with the lowest id in mesice is
        /// used instead. If that also fails, ChybaException is thrown. With cache &gt; 0 the result
        /// is read from and stored under "ObdobiPodniku_" plus the requested id, even when the
        /// fallback company supplied it.
        /// </summary>
        public static DateTime ObdobiPodniku(int idPodniku, int cache = 0)
        {
            DateTime? fd = null;

            if (cache > 0)
            {
                fd = CacheInfo.GetItemFromCache("ObdobiPodniku_" + idPodniku) as DateTime?;
                if (fd.HasValue) return fd.Value;
            }

            const string sql = "SELECT rok, mesic FROM mesice WHERE vyplaty = 0 AND id_podniku = {1} ORDER BY rok, mesic";
            bool ok = false;
            int rok = 1900, mesic = 1;
            using (var dr = SqlPrikaz.ExecuteReader(String.Format(sql, "@1", SqlPrikaz.ValueToString(idPodniku))))
            {
                // Only the first row is read; because of the ORDER BY it is the earliest open
                // month.
                if (dr.Read())
                {
                    rok = Convert.ToInt32(dr["rok"]);
                    mesic = Convert.ToInt32(dr["mesic"]);
                    ok = true;
                }
                dr.Close();
            }

            if (ok)
            {
                fd = new DateTime(rok, mesic, 1);
            }
            else
            {
                int okj01 = SqlPrikaz.ExecuteScalar("select min(id_podniku) from mesice", -1);

                using (var dr = SqlPrikaz.ExecuteReader(String.Format(sql, "@1", SqlPrikaz.ValueToString(okj01))))
                {
                    if (dr.Read())
                    {
                        rok = Convert.ToInt32(dr["rok"]);
                        mesic = Convert.ToInt32(dr["mesic"]);
                        ok = true;
                    }
                    dr.Close();
                }

                if (ok)
                    fd = new DateTime(rok, mesic, 1);
            }

            if (fd.HasValue)
            {
                if (cache > 0)
                    CacheInfo.AddItemToCache("ObdobiPodniku_" + idPodniku, fd.Value);
                return fd.Value;
            }

            throw new ChybaException("Chyba v datech. Pro podnik ID " + idPodniku + " nelze zjistit aktuální období.");
        }

        /// <summary>
        /// Ids only, in the same id order as PodnikyPlatneIdNazev.
        /// </summary>
        public static int[] PlatnePodniky()
        {
            return PodnikyPlatneIdNazev().Select(it => it.Item1).ToArray();
        }

        /// <summary>
        /// Valid companies are owner or headquarters records with a positive id and an ICO whose
        /// type has no end period, or one ending today or later. The list is cached under
        /// "platne_podniky" with no explicit lifetime, and every caller gets the same list
        /// instance. DISTINCT works on the (id, name) pair, so one id with two names appears twice.
        /// </summary>
        public static List<Tuple<int, string>> PodnikyPlatneIdNazev()
        {
            List<Tuple<int, string>> lt = new List<Tuple<int, string>>();
            object lt_object = CacheInfo.GetItemFromCache("platne_podniky");
            if (lt_object == null)
            {
                const string sql = "SELECT distinct osoby.id_podniku, osoby.nazev FROM osoby, osoby_typ" +
                               " WHERE ( osoby.id_osoby = osoby_typ.id_osoby ) and ( osoby_typ.typ in ('vl', 'sh') ) and osoby.id_podniku > 0 and osoby.ico is not null and (osoby_typ.obd_ukonc is null or osoby_typ.obd_ukonc >= @datum) ORDER BY osoby.id_podniku";

                ParametryPrikazu pars = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(pars, "datum", DbType.Date, DateTime.Today.Date);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pars))
                {
                    while (dr.Read())
                    {
                        // A null id is read as -1, and such rows are skipped.
                        int podnik = GetNullOrData.GetInt32(dr, 0, -1);
                        string nazev = GetNullOrData.GetString(dr, 1);

                        if (podnik != -1)
                        {
                            var il = new Tuple<int, string>(podnik, nazev);
                            lt.Add(il);
                        }

                    }
                    dr.Close();
                }
                CacheInfo.AddItemToCache("platne_podniky", lt);
            }
            else
                lt = (List<Tuple<int, string>>)lt_object;
            return lt;
        }

        /// <summary>
        /// Adds cely_nazev as id and name joined by a space, for example 3 and "Alfa" give "3
        /// Alfa".
        /// </summary>
        public static DataTable PlatnePodniky2()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));

            var neco = PodnikyPlatneIdNazev();
            foreach (var it in neco)
            {
                string s = $"{it.Item1} {it.Item2}";
                var dr = dt.Rows.Add();
                dr["id"] = it.Item1;
                dr["nazev"] = it.Item2;
                dr["cely_nazev"] = s;
            }

            return dt;
        }

        /// <summary>
        /// The intermediate DataTable is disposed once the list is built.
        /// </summary>
        public static List<PodnikInfo2> PlatnePodnikyInfo2()
        {
            using (var pp = PlatnePodniky2())
            {
                return pp.AsEnumerable().Select(aa => new PodnikInfo2 { Id = aa.Field<int>("id"), Nazev = aa.Field<string>("nazev")}).ToList();
            }
        }

        /// <summary>
        /// Returns true as soon as any valid company's open period differs from the first
        /// company's; zero or one company gives false. ObdobiPodniku is called without cache, so
        /// each company is queried, and any company without a determinable period throws.
        /// </summary>
        public static bool RuznaObdobi()
        {
            DateTime dt = DateTime.MinValue;
            var ovj_ids = PlatnePodniky();
            for (int i = 0; i < ovj_ids.Length; i++)
            {
                var dtv = ObdobiPodniku(ovj_ids[i]);
                if (i == 0)
                    dt = dtv;
                else
                {
                    if (dt != dtv) return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Computed once per session and stored under "prist_podniky"; ClearCacheInfo does not
        /// remove it. In multi-company mode the result is the distinct companies of employees,
        /// limited by row rights unless the rights type is VSICHNI. Otherwise it is the single
        /// company of the current or represented user, which can be -1.
        /// </summary>
        public static List<int> GetPodnikyPristupnych()
        {
            List<int> podniky = new List<int>();

            const string cache_id = "prist_podniky";
            var obj = SessionInfo.GetVariable(cache_id);
            if (obj == null)
            {
                if(Globals.IsViceIco)
                {
                    string sql = $"select distinct id_podniku from pracovnici where id_podniku is not null";
                    if (Globals.RadkovePrava.TypPrav != RadpravaTyp.VSICHNI)
                        sql += " and " + Globals.RadkovePrava.GetPristupnaOsCislaProWhere("pracovnici", "os_cislo");

                    using (var dr = SqlPrikaz.ExecuteReader(sql))
                    {
                        while (dr.Read())
                        {
                            var id_podniku = GetNullOrData.GetInt32(dr, 0, 0);
                            podniky.Add(id_podniku);
                        }
                        if (!dr.IsClosed) dr.Close();
                    }
                }
                else
                {
                    podniky.Add(GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany));
                }
                
                SessionInfo.SetVariable(cache_id, podniky);
            }
            else
            {
                podniky = (List<int>)obj;
            }
            return podniky;
        }

        /// <summary>
        /// The int cache value serves both as the minutes for the employee list cache (default 1)
        /// and as the switch for the period cache. An employee without a company yields -1, which
        /// normally matches no mesice rows and so uses the fallback company.
        /// </summary>
        public static DateTime ObdobiPodnikuPodleZamestnance(decimal os_cislo, int cache = 1)
        {
            var idPodniku = GetIdPodnikuZamestnance(os_cislo, cache);
            return ObdobiPodniku(idPodniku, cache);
        }
    }

    public class PodnikInfo2
    {
        public int Id { get; set; }
        public string Nazev { get; set; }
    }

    /// <summary>
    /// DataObject lets an ObjectDataSource bind to this class; GetAllMessages is its select method.
    /// Messages accumulate in a per-instance list.
    /// </summary>
    [DataObject]
    public class WarningMessages
    {
        private List<string> _messages = new List<string>();

        /// <summary>
        /// Runs only when both settings are positive. Age in days is today minus heslo_od, rounded
        /// by Convert.ToInt32; a missing user row or null date counts as age 0. Example: expiration
        /// 90, warning 10, age 85 gives 85 &gt; 80 and "expires in 5 days". An age past expiration
        /// gives a negative count.
        /// </summary>
        private void WarningBeforePasswordExpiration()
        {
            int passwordExpiration = AppConfiguration.GetAppSetting("PasswordExpiration", 0);
            int warningBeforePasswordExpiration = AppConfiguration.GetAppSetting("WarningBeforePasswordExpiration", 0);
            if (passwordExpiration > 0 && warningBeforePasswordExpiration > 0)
            {
                DateTime passwordCreateDate = DateTime.Today;
                ParametryPrikazu pars = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(pars, "login", DbType.String, Globals.User);
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select heslo_od from prtl_users where login = @login", pars))
                {
                    if (dr.Read() && !dr.IsDBNull(0))
                        passwordCreateDate = Convert.ToDateTime(dr[0]);
                    dr.Close();
                }
                TimeSpan daysFromCreate = DateTime.Today - passwordCreateDate;
                int days = Convert.ToInt32(daysFromCreate.TotalDays);
                if (days > passwordExpiration - warningBeforePasswordExpiration)
                {
                    int daysToExpire = passwordExpiration - days;
                    string message = string.Format("Platnost vašeho hesla vyprší za {0} dnů. Změňte jej před vypršením platnosti.", daysToExpire);
                    _messages.Add(message);
                }
            }
        }

        /// <summary>
        /// Counts the current or represented user's travel workflows (typ 'sluzc') in state 'r'
        /// addressed to them, unarchived, with a point whose datum_do is more than 7 days ago.
        /// Workflows referenced by id_vazba from an active 'stabs' workflow in state 'o', outside
        /// discussion, are excluded. The count runs over joined rows, so a workflow with several
        /// such points is counted more than once.
        /// </summary>
        private void SluzCestyWarnings()
        {
            DateTime dtTyden = DateTime.Today.AddDays(-7);
            int failCount = (int)SqlPrikaz.ExecuteScalarInt32("Select count(h.id_poz) from workfl_hl h, workfl_proc p, workfl_body b" +
                " where h.id_poz=p.id_poz and h.id_poz=b.id_poz" +
                " and h.os_cislo=" + Globals.OsCisloAktUserNeboZastupovany +
                " and h.typ='sluzc' and (p.archiv is null or p.archiv='')" +
                " and p.sys_stav='r' and p.adresat='[oc=" + Globals.OsCisloAktUserNeboZastupovany + "]' and (b.archiv is null or b.archiv='') and b.datum_do<" + SqlPrikaz.ValueToString(dtTyden) +
                " and h.id_poz not in (select workfl_body.id_vazba " +
                                      " from workfl_hl, workfl_body, workfl_proc " +
                                      " where workfl_hl.id_poz=workfl_body.id_poz " +
                                      " and workfl_proc.id_poz=workfl_hl.id_poz " +
                                      " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                                      " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                                      " and workfl_hl.typ = 'stabs'" +
                                      " and workfl_proc.stav<>'diskuse' and workfl_proc.sys_stav='o')");

            if (failCount > 0)
            {
                // The [% %] text is passed through ZmenaTextu before the count is inserted.
                string message = string.Format(ReadGlobalResource.ZmenaTextu("[%Máte {0} služebních cest starších než týden, které jsou vám adresovány%]. [%Proveďte doplnění údajů a změnu stavu%]."), failCount);
                _messages.Add(message);
            }
        }
        #region Data Methods

        /// <summary>
        /// Clearing first stops repeated calls from accumulating messages. The returned list is the
        /// instance's own list, not a copy.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<string> GetAllMessages()
        {
            _messages.Clear();
            WarningBeforePasswordExpiration();
            SluzCestyWarnings();
            return _messages;
        }

        #endregion

        /// <summary>
        /// Adds two fixed sample messages without clearing; a later GetAllMessages call removes
        /// them.
        /// </summary>
        public void TestovaciZpravy()
        {
            string message;

            message = string.Format("Platnost vašeho hesla vyprší za 1 dnů. Změňte jej před vypršením platnosti.");
            _messages.Add(message);

            message = string.Format("Máte 5 služebních cest starších než týden, které jsou vám adresovány. Proveďte doplnění údajů a změnu stavu");
            _messages.Add(message);

        }

    }

    /// <summary>
    /// Only DBNull.Value is treated specially. A plain null goes to Convert, which returns 0, so
    /// the nullable variants return 0 rather than null for it. Text that is not numeric or a value
    /// out of range makes Convert throw.
    /// </summary>
    public class Unbox
    {

        public static int ToInt32(object obj)
        {
            if (obj == DBNull.Value)
                return 0;
            return Convert.ToInt32(obj);
        }

        public static int? ToInt32Nullable(object obj)
        {
            if (obj == DBNull.Value)
                return null;
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// The range check is Int16, so a value such as 40000 throws even though the result is
        /// widened to int.
        /// </summary>
        public static int ToInt16(object obj)
        {
            if (obj == DBNull.Value)
                return 0;
            return Convert.ToInt16(obj);
        }

        public static short? ToInt16Nullable(object obj)
        {
            if (obj == DBNull.Value)
                return null;
            return Convert.ToInt16(obj);
        }

        public static long ToInt64(object obj)
        {
            if (obj == DBNull.Value)
                return 0;
            return Convert.ToInt64(obj);
        }

        public static long? ToInt64Nullable(object obj)
        {
            if (obj == DBNull.Value)
                return null;
            return Convert.ToInt64(obj);
        }

    }

    /// <summary>
    /// One employment relationship of an employee (personal number plus Cislo_pom).
    /// </summary>
    public class StrPrac_Pom
    {
        /// <summary>
        /// Set only through the constructor or internal code.
        /// </summary>
        public DochazkaD4 Dochazka { get; internal set; }

        public StrPrac_Pom() { }
        public StrPrac_Pom(DochazkaD4 doch) { Dochazka = doch; }
        public decimal Os_cislo { get; set; }
        public short Cislo_pom { get; set; }
        public string Prac_str { get; set; }
        public decimal? Hod_uvazek { get; set; }
        public decimal? Zak_uvazek { get; set; }
        public decimal? LegislativniUvazek { get; set; }
        /// <summary>
        /// Weekly hours are five times the daily hours, using LegislativniUvazek if set, otherwise
        /// Zak_uvazek, otherwise 0. Example: 8 gives 40.
        /// </summary>
        public decimal TydenniStanovenyUvazek
        {
            get
            {
                if (LegislativniUvazek.HasValue)
                    return LegislativniUvazek.Value * 5;
                else if (Zak_uvazek.HasValue)
                    return Zak_uvazek.Value * 5;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Half of the weekly hours, for example 40 gives 20.
        /// </summary>
        public decimal TydenniStanovenyUvazekDPC => TydenniStanovenyUvazek / 2;
        public short? Typ_kal { get; set; }
        public short? Smena { get; set; }
        public int? PracKateg { get; set; }
        public string RozpKateg { get; set; }
        public int? TypMzdy { get; set; }
        public string DruhPom { get; set; }
        public DateTime? Datum_nastupu { get; set; }
        public DateTime? Datum_ukonc { get; set; }
        public int? IdPracmist { get; set; }
        public decimal? Tarif { get; set; }
        public decimal? OsHodn { get; set; }
        public short? PPDTypKal { get; set; }
        public int? PPDSmena { get; set; }
        /// <summary>
        /// DruhPom codes "4" and "6" mark DPP and "5" and "7" mark DPC; any other code is neither.
        /// </summary>
        public bool Dohoda => DPC || DPP;
        public bool DPP => DruhPom == "4" || DruhPom == "6";
        public bool DPC => DruhPom == "5" || DruhPom == "7";
        public decimal SmluvniPodilUvazku { get; set; }
        /// <summary>
        /// Anything below 1 counts as shortened, including the default 0 of an object whose share
        /// was never set.
        /// </summary>
        public bool ZkracenyUvazek => SmluvniPodilUvazku < 1;
        public string DuvodUkonceni { get; set; }
        public DateTime? ZkDoba { get; set; }
        /// <summary>
        /// Uses the passed attendance object, not the Dochazka property. It returns false when the
        /// clean report from the database is used and shortened-contract periods are not closed.
        /// Otherwise it needs a shortened contract, the employee's weekly-overtime parameter and
        /// the weekly processing mode in the overtime settings.
        /// </summary>
        public bool ZkracenyUvazekZpracovavatTydne(DochazkaD4 d)
        {
            if ((d.UseDbCistyVykaz && !d.UzavreneObdobiZkracenUvazky))
                return false;

            return ZkracenyUvazek
                && d.Zamestnanec.ParametryDochazky.PrescasyZkraceneUvazkyTydne
                && d.VypocetNadFondHodinSettings.ZpusobZpracZkraceneUvazky == VypocetNadFondHodinZkraceneUvazky.ZKRACENE_UVAZKY_TYDENNE;
        }
    }





}
