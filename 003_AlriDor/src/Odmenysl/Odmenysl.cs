/*
 * Keeps an in-memory list of entries from "odmenysl" workflow requests so that callers can tell
 * whether a code was already entered for the same period on other requests, and either warn or
 * block. The constructor reads the tracked codes from poriz_kody, then each valid enterprise with
 * the period ViceIco reports for it, and finally the matching request rows for the span between
 * the earliest and latest of those periods. That order matters because the row query needs both
 * the codes and the bounds. Lookups resolve the employee's enterprise and period, then count or
 * sum cached rows of other requests into PorizPolozkaInformovatUserInfo, whose Text picks a
 * message by the code's informovat letter. One instance is shared through CacheInfo by GetCache,
 * and RefreshData reloads either all rows or those of one request.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Funkce;


namespace AlriDor.Odmenysl
{
    public class OdmenyslCache
    {
        /// <summary>
        /// Key under which GetCache and ClearCache keep the single shared instance in CacheInfo.
        /// </summary>
        private static string _cache_key = "OdmenySlCache";

        /// <summary>
        /// Values of one entry; a field stays null when the matching KodVybrany flag is off,
        /// because _loadFromDb reads only the flagged columns.
        /// </summary>
        public class KodHodnoty
        {
            public decimal? Dny { get; set; }
            public decimal? Hodiny { get; set; }
            public decimal? Castka { get; set; }
            public decimal? Sazba { get; set; }

            /// <summary>
            /// Null fields print as "null"; days use N1 and the rest N2, so separators follow the
            /// current culture.
            /// </summary>
            public override string ToString()
            {
                return "Dny=" + (Dny == null ? "null" : Dny.Value.ToString("N1")) + 
                    ",Hodiny=" + (Hodiny == null ? "null" : Hodiny.Value.ToString("N2")) +
                    ",Castka=" + (Castka == null ? "null" : Castka.Value.ToString("N2")) +
                    ",Sazba=" + (Sazba == null ? "null" : Sazba.Value.ToString("N2"));
            }

            /// <summary>
            /// Null and zero are treated alike; Dny is not checked, so an entry with only days set
            /// still counts as empty.
            /// </summary>
            public bool IsEmpty()
            {
                if ((Hodiny == null || Hodiny.Value == 0M)
                    && (Castka == null || Castka.Value == 0M)
                    && (Sazba == null || Sazba.Value == 0M))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// One tracked code; each bool says whether that value column is read for the code, and
        /// Informovat holds the letter p, c or z that selects the check in GetUserInfo and
        /// PovolenoZadat.
        /// </summary>
        public class KodVybrany
        {
            public int Kod { get; set; }
            public bool Dny { get; set; }
            public bool Hodiny { get; set; }
            public bool Castka { get; set; }
            public bool Sazba { get; set; }
            public string Informovat { get; set; }
        }

        /// <summary>
        /// One cached entry row, tied to its request (PozId), employee, employment relation,
        /// enterprise and period.
        /// </summary>
        public class KodZ
        {
            public KodZ()
            {
                Hodnoty = new KodHodnoty();
            }

            public int PozId { get; set; }
            public decimal OsCislo { get; set; }
            public Int16 CisloPom { get; set; }
            public int IdPodniku { get; set; }
            public int Kod { get; set; }
            /// <summary>
            /// Created in the constructor, so Hodnoty is never null on instances built here.
            /// </summary>
            public KodHodnoty Hodnoty { get; internal set; }
            public DateTime Obdobi { get; set; }

            public override string ToString()
            {
                return string.Format("PozId={0},", PozId) +
                    string.Format("OsCislo={0},", OsCislo) +
                    string.Format("CisloPom={0},", CisloPom) +
                    string.Format("IdPodniku={0},", IdPodniku) +
                    string.Format("Kod={0}", Kod);
            }
        }

        /// <summary>
        /// ObdobiOd starts at MaxValue and ObdobiDo at MinValue as sentinels; _initPodnikyObdobi
        /// narrows them, and _loadFromDb loads nothing while either is still a sentinel.
        /// </summary>
        public DateTime ObdobiOd { get; internal set; }
        public DateTime ObdobiDo { get; internal set; }
        public List<KodVybrany> Kody { get; internal set; }
        public List<Tuple<int, DateTime>> PodnikyObdobi { get; internal set; }
        public List<KodZ> Data { get; internal set; }

        public OdmenyslCache()
        {
            Kody = new List<KodVybrany>();
            PodnikyObdobi = new List<Tuple<int, DateTime>>();
            ObdobiOd = DateTime.MaxValue;
            ObdobiDo = DateTime.MinValue;
            List<KodZ> a = new List<KodZ>();
            Data = a;
            // All collections exist before loading, so a disabled cache is simply empty and
            // PovolenoZadat then allows every code; Convert.ToBoolean throws FormatException if
            // the setting is not a boolean string.
            var disable = false;
            if (System.Configuration.ConfigurationManager.AppSettings["DisableOdmenyslCache"] != null)
                disable = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["DisableOdmenyslCache"]);
            if (!disable)
                _init();
        }

        /// <summary>
        /// Only codes with informovat p, c or z whose vyraz contains "prtl" are tracked; a value
        /// column counts as flagged only when its trimmed text is exactly "1", so null or any other
        /// text means off.
        /// </summary>
        private void _initKody()
        {
            Kody.Clear();
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select " +
                "  kod" +
                ", informovat" +
                ", dny" +
                ", hodiny" +
                ", castka" +
                ", sazba " +
                "  from poriz_kody " +
                "  where informovat in('p', 'c', 'z') " +
                "  and vyraz like '%prtl%' order by kod", (ParametryPrikazu)null))
            {
                while (dr.Read())
                {
                    KodVybrany item = new KodVybrany
                    {
                        Kod = GetNullOrData.GetInt32(dr, 0, 0),
                        Informovat = GetNullOrData.GetString(dr, 1, "").Trim(),
                        Dny = GetNullOrData.GetString(dr, 2, "").Trim() == "1",
                        Hodiny = GetNullOrData.GetString(dr, 3, "").Trim() == "1",
                        Castka = GetNullOrData.GetString(dr, 4, "").Trim() == "1",
                        Sazba = GetNullOrData.GetString(dr, 5, "").Trim() == "1",
                    };
                    Kody.Add(item);
                }
            }
        }

        /// <summary>
        /// Each enterprise adds one pair and may widen the bounds; for example, periods January and
        /// March give ObdobiOd January and ObdobiDo March.
        /// </summary>
        private void _initPodnikyObdobi()
        {
            PodnikyObdobi.Clear();
            foreach (int podnik in ViceIco.PlatnePodniky())
            {
                DateTime obdobi = ViceIco.ObdobiPodniku(podnik, 0);
                Tuple<int, DateTime> item = Tuple.Create<int, DateTime>(podnik, obdobi);
                PodnikyObdobi.Add(item);
                if (obdobi < ObdobiOd)
                    ObdobiOd = obdobi;
                if (obdobi > ObdobiDo)
                    ObdobiDo = obdobi;
            }
        }

        /// <summary>
        /// _loadFromDb filters by the codes from _initKody and the bounds from _initPodnikyObdobi,
        /// so both must run first.
        /// </summary>
        private void _init()
        {
            _initKody();
            _initPodnikyObdobi();
            RefreshData();
        }

        private void _loadFromDb(int? id_pozadavku = null)
        {
            if (ObdobiOd == DateTime.MaxValue || ObdobiDo == DateTime.MinValue)
                return;

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("obdobi_od", ObdobiOd));
            pars.Add(new VelmeZo("obdobi_do", ObdobiDo));
            pars.Add(new VelmeZo("kody", (from aa in Kody select aa.Kod).ToList<int>()));

            // Selects entries on requests of the six odmenysl types whose body and process rows
            // are not archived, whose process is not in state "s", whose period lies within the
            // bounds and whose code is tracked; pracovnici supplies the enterprise id.
            string strel =
                  "select P.os_cislo, P.cislo_pom, P.kod, P.dny, P.hodiny, P.castka, P.sazba, H.id_poz, B.obdobi, A.id_podniku " +
                  " from prtl_porizovak P" +
                  ", workfl_hl H" +
                  ", workfl_body B" +
                  ", pracovnici A" +
                  ", workfl_proc R " +
                  "  where H.typ IN ('odmenysl', 'odmenysl1', 'odmenysl2', 'odmenysl3', 'odmenysl4', 'odmenysl5') " +
                  "  and H.id_poz = B.id_poz " +
                  "  and P.id_poz = H.id_poz " +
                  "  and (B.archiv <> 'a' OR B.archiv IS NULL) " +
                  "  and B.obdobi >= @obdobi_od and B.obdobi<=@obdobi_do " +
                  "  and P.kod in (@kody)" +
                  "  and R.id_poz=H.id_poz " +
                  "  and (R.archiv<>'a' OR R.archiv IS NULL) " +
                  "  and R.sys_stav<>'s' " +
                  "  and A.os_cislo=P.os_cislo ";
            // A null id fails the lifted comparison, so only a positive id narrows the query to
            // one request; otherwise every matching row loads.
            if (id_pozadavku > 0)
            {
                strel += "  and H.id_poz=@id_pozadavku";
                pars.Add(new VelmeZo("id_pozadavku", System.Data.DbType.Int32, id_pozadavku));
            }
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strel, pars))
            {
                while (dr.Read())
                {
                    KodZ item = new KodZ
                    {
                        OsCislo = GetNullOrData.GetDecimal(dr, 0, 0M),
                        CisloPom = GetNullOrData.GetInt16(dr, 1, -1),
                        Kod = GetNullOrData.GetInt32(dr, 2, 0),
                    };
                    // The flags of the matching tracked code decide which value columns are read;
                    // unflagged values stay null.
                    KodVybrany kod_vybr = Kody.Where(aa => aa.Kod == item.Kod).FirstOrDefault();

                    if (kod_vybr.Dny)
                        item.Hodnoty.Dny = GetNullOrData.GetDecimal(dr, 3);
                    if (kod_vybr.Hodiny)
                        item.Hodnoty.Hodiny = GetNullOrData.GetDecimal(dr, 4);
                    if (kod_vybr.Castka)
                        item.Hodnoty.Castka = GetNullOrData.GetDecimal(dr, 5);
                    if (kod_vybr.Sazba)
                        item.Hodnoty.Sazba = GetNullOrData.GetDecimal(dr, 6);

                    item.PozId = GetNullOrData.GetInt32(dr, 7, 0);
                    item.Obdobi = GetNullOrData.GetDateTime(dr, 8, default(DateTime));
                    item.IdPodniku = GetNullOrData.GetInt32(dr, 9, 0);

                    Data.Add(item);
                }
            }
        }

        /// <summary>
        /// Untracked codes are always allowed, and only a "z" code can return false. The count
        /// matches code and the employee's enterprise period only, so any cached row with that code
        /// in that period gives false with info.Pocet set to the count. Other letters return true
        /// with empty info.
        /// </summary>
        public bool PovolenoZadat(decimal os_cislo, Int16 cislo_pom, int kod, ref PorizPolozkaInformovatUserInfo info)
        {
            info = new PorizPolozkaInformovatUserInfo();

            if (!Kody.Exists(aa => aa.Kod == kod))
                return true;
            DateTime obdobi = getObdobiZamce(os_cislo);
            KodVybrany kod_vybr = Kody.Where(aa => aa.Kod == kod).First();

            if (kod_vybr.Informovat == "z")
            {
                int countData = Data.Where(aa => aa.Kod == kod && aa.Obdobi == obdobi).Count();
                if (countData > 0)
                {
                    info = new PorizPolozkaInformovatUserInfo(kod, kod_vybr.Informovat);
                    info.Pocet = countData;
                    return false;
                }
            }
            return true;
        }

        public bool GetUserInfo(decimal os_cislo, int kod, int id_poz, ref PorizPolozkaInformovatUserInfo info)
        {
            // The period comes from the employee's enterprise before delegating.
            DateTime obdobi = getObdobiZamce(os_cislo);
            return GetUserInfo(os_cislo, obdobi, kod, id_poz, ref info);
        }

        /// <summary>
        /// First throws when kod is not in Kody. For "p" and "z" it counts rows of the same
        /// employee, code and period on other requests; the result is true when the filled info has
        /// Pocet above zero.
        /// </summary>
        public bool GetUserInfo(decimal os_cislo, DateTime obdobi, int kod, int id_poz, ref PorizPolozkaInformovatUserInfo info)
        {
            info = new PorizPolozkaInformovatUserInfo();
            KodVybrany kod_vybr = Kody.Where(aa => aa.Kod == kod).First();

            if (kod_vybr.Informovat == "p")
            {
                int pocet = Data.Where(aa => aa.Kod == kod && aa.Obdobi == obdobi && aa.PozId != id_poz && aa.OsCislo==os_cislo).Count();
                if (pocet > 0)
                {
                    info = new PorizPolozkaInformovatUserInfo(kod, kod_vybr.Informovat);
                    info = new PorizPolozkaInformovatUserInfo(kod, kod_vybr.Informovat);
                    info.Pocet = pocet;
                }
            }
            else if (kod_vybr.Informovat == "c")
            {
                // The filter fixes employee and code, so groups differ only by CisloPom, and First
                // takes one of them. Sum skips null values; for example, two other requests with
                // Hodiny 3 and 5 give Pocet 2 and HodinySuma 8.
                IEnumerable<PorizPolozkaInformovatUserInfo> items =
                    from s in Data
                    where s.Kod == kod && s.Obdobi == obdobi && s.PozId != id_poz && s.OsCislo==os_cislo
                    group s by new { s.OsCislo, s.CisloPom, s.Kod } into g
                    select new PorizPolozkaInformovatUserInfo()
                    {
                        Pocet = g.Count(),
                        HodinySuma = g.Where(a => a != null).Sum(a => a.Hodnoty.Hodiny),
                        DnySuma = g.Where(a => a != null).Sum(a => a.Hodnoty.Dny),
                        CastkaSuma = g.Where(a => a != null).Sum(a => a.Hodnoty.Castka),
                        SazbaSuma = g.Where(a => a != null).Sum(a => a.Hodnoty.Sazba),
                        Kod = kod,
                        Informovat = kod_vybr.Informovat
                    };
                // No matching row returns false at once with info left empty.
                if (items.Count() == 0)
                    return false;
                info = new PorizPolozkaInformovatUserInfo(kod, kod_vybr.Informovat);
                info = items.First();
            }
            else if (kod_vybr.Informovat == "z")
            {
                int countData = Data.Where(aa => aa.Kod == kod && aa.Obdobi == obdobi && aa.PozId != id_poz && aa.OsCislo==os_cislo).Count();
                if (countData > 0)
                {
                    info = new PorizPolozkaInformovatUserInfo(kod, kod_vybr.Informovat);
                    info.Pocet = countData;
                }
            }
            return info.Pocet > 0;
        }

        /// <summary>
        /// Uses the enterprise of the employee's first cached row; a zero or missing value falls
        /// back to ViceIco.
        /// </summary>
        private int getIdPodnikuZamce(decimal os_cislo)
        {
            int def = Data.Where(aa => aa.OsCislo == os_cislo).Select(aa => aa.IdPodniku).FirstOrDefault();
            if (def > 0)
                return def;
            return ViceIco.GetIdPodnikuZamestnance(os_cislo);
        }

        /// <summary>
        /// An enterprise missing from PodnikyObdobi yields default(DateTime), which only matches
        /// rows whose period is also default.
        /// </summary>
        private DateTime getObdobiZamce(decimal os_cislo)
        {
            int id_p = getIdPodnikuZamce(os_cislo);
            return PodnikyObdobi.Where(aa => aa.Item1 == id_p).Select(aa => aa.Item2).FirstOrDefault();
        }

        /// <summary>
        /// With an id, only that request's rows are dropped before reloading; for example,
        /// RefreshData(42) removes rows with PozId 42 and queries request 42 alone. Without an id
        /// the whole list is rebuilt.
        /// </summary>
        public void RefreshData(int? id_pozadavku = null)
        {
            if (id_pozadavku != null)
                Data.RemoveAll(aa => aa.PozId == id_pozadavku);
            else
                Data.Clear();
            _loadFromDb(id_pozadavku);
        }

        /// <summary>
        /// Rows whose four values all equal zero are skipped; lifted == makes null unequal to 0, so
        /// a row with any null value is still counted.
        /// </summary>
        public int GetCount(decimal os_cislo, Int16 cislo_pom, int id_poz, int kod, DateTime obdobi)
        {
            return Data.Where(
                aa => aa.OsCislo == os_cislo
                && aa.CisloPom == cislo_pom
                &&  aa.Kod==kod
                && aa.PozId !=id_poz
                && !(aa.Hodnoty.Dny == 0 && aa.Hodnoty.Hodiny == 0 && aa.Hodnoty.Castka == 0 && aa.Hodnoty.Sazba == 0)).Count();
        }

        /// <summary>
        /// Uses the same filter as GetCount; each sum stays null until a row supplies that value.
        /// For example, Hodiny 2.5 and null give 2.5, while Castka null in both rows stays null.
        /// </summary>
        public Tuple<int, KodHodnoty> GetCountSums(decimal os_cislo, Int16 cislo_pom, int id_poz, int kod, DateTime obdobi)
        {
            int count = 0;
            KodHodnoty hodnoty = new KodHodnoty();
            foreach (KodZ item in Data.Where(aa => aa.OsCislo == os_cislo
                && aa.CisloPom == cislo_pom
                && aa.Kod == kod
                && aa.PozId != id_poz
                && !(aa.Hodnoty.Dny == 0 && aa.Hodnoty.Hodiny == 0 && aa.Hodnoty.Castka == 0 && aa.Hodnoty.Sazba == 0)))
            {
                count++;
                if (item.Hodnoty.Dny != null)
                    hodnoty.Dny = (hodnoty.Dny ?? 0M) + item.Hodnoty.Dny;
                if (item.Hodnoty.Hodiny != null)
                    hodnoty.Hodiny = (hodnoty.Hodiny ?? 0M) + item.Hodnoty.Hodiny;
                if (item.Hodnoty.Castka != null)
                    hodnoty.Castka = (hodnoty.Castka ?? 0M) + item.Hodnoty.Castka;
                if (item.Hodnoty.Sazba != null)
                    hodnoty.Sazba = (hodnoty.Sazba ?? 0M) + item.Hodnoty.Sazba;
            }
            return Tuple.Create(count, hodnoty);
        }

        /// <summary>
        /// A forced refresh builds a new instance, which reloads from the database, and replaces
        /// the stored one; otherwise the stored instance is reused and one is built only on a miss.
        /// </summary>
        public static OdmenyslCache GetCache(bool aForceRefresh = false)
        {
            OdmenyslCache item = null;
            if (aForceRefresh)
            {
                item = new OdmenyslCache();
                CacheInfo.AddItemToCache(_cache_key, item);
                return item;
            }

            item = CacheInfo.GetItemFromCache(_cache_key) as OdmenyslCache;
            if (item == null)
            {
                item = new OdmenyslCache();
                CacheInfo.AddItemToCache(_cache_key, item);
            }
            return item;
        }

        /// <summary>
        /// The next GetCache call builds and loads a fresh instance.
        /// </summary>
        public static void ClearCache()
        {
            CacheInfo.RemoveItemFromCache(_cache_key);
        }
    }

    /// <summary>
    /// Result of a check; Pocet above zero means matching entries on other requests were found.
    /// </summary>
    public class PorizPolozkaInformovatUserInfo
    {
        public PorizPolozkaInformovatUserInfo()
        {
        }

        public PorizPolozkaInformovatUserInfo(int kod, string informovat)
        {
            Kod = kod;
            Informovat = informovat;
        }

        public int Kod { get; set; }
        public int Pocet { get; set; }
        public decimal? DnySuma { get; set; }
        public decimal? HodinySuma { get; set; }
        public decimal? CastkaSuma { get; set; }
        public decimal? SazbaSuma { get; set; }
        /// <summary>
        /// Empty when Pocet is zero or the letter is not p, c or z; InfoExists and
        /// ZablokovanoProEditaci both depend on it.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.Pocet > 0)
                {
                    if (this.Informovat == "p")
                        return MessagePocetJinychPozadavku();
                    if (this.Informovat == "c")
                        return MessagePocetJinychPozadavkuACelkoveHodnoty();
                    if (this.Informovat == "z")
                        return MessageZakazDuplicitnihoPorizovani();
                }
                return string.Empty;
            }
        }
        public string Informovat { get; set; }
        public bool InfoExists
        {
            get { return this.Text.Length > 0; }
        }
        /// <summary>
        /// Only a "z" code with a message blocks editing.
        /// </summary>
        public bool ZablokovanoProEditaci
        {
            get
            {
                return this.Informovat == "z" && this.InfoExists;
            }
        }

        public string MessageZakazDuplicitnihoPorizovani()
        {
            return
                WebControlHelperProxy.ZmenaTextu("[%Položka již byla zadána {0} krát%]. ", this.Pocet.ToString())
                + WebControlHelperProxy.ZmenaTextu("[%Nelze pokračovat%].");
        }

        /// <summary>
        /// Amount and rate use N0 when the currency code is CZK and N2 otherwise; a null sum adds
        /// nothing to the text.
        /// </summary>
        public string MessagePocetJinychPozadavkuACelkoveHodnoty()
        {
            return WebControlHelperProxy.ZmenaTextu("[%Položka již byla zadána {0} krát%]. ", this.Pocet.ToString())
                +
                WebControlHelperProxy.ZmenaTextu("[%Sumy za ostatní požadavky%]:") + (this.CastkaSuma == null 
                    ? null 
                    : (this.CastkaSuma.Value).ToString(Globals.KodMeny == "CZK" ? "N0" : "N2")) +
                " " + TCastka.SymbolMeny +
                "," +
                WebControlHelperProxy.ZmenaTextu("[%hodiny%] " + (this.HodinySuma == null ? null : (this.HodinySuma.Value).ToString("N2"))) +
                ", " +
                WebControlHelperProxy.ZmenaTextu("[%dny%] " + (this.DnySuma == null ? null : (this.DnySuma.Value).ToString("N1"))) +
                WebControlHelperProxy.ZmenaTextu(" [%a%] ") +
                WebControlHelperProxy.ZmenaTextu("[%sazba%] " + (this.SazbaSuma == null ? null : (this.SazbaSuma.Value).ToString(Globals.KodMeny == "CZK" ? "N0" : "N2")));
        }

        public string MessagePocetJinychPozadavku()
        {
            return WebControlHelperProxy.ZmenaTextu("[%Položka již byla zadána {0} krát%].", this.Pocet.ToString());
        }
    }
}
