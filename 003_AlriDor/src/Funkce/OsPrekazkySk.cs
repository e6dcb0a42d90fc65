/*
 * Computes, for each personal-obstacle code, an employee's yearly entitlement and usage for one
 * employment and reference date, and returns them as DataTable rows or as a list of
 * OsPrekazkySkStr. The static Get reads the distinct codes in that category from cis_pojmy and
 * adds one row per code. It fills each row first with _spocistNarok, which sets the entitlement in
 * days and hours, and then with _spocistCerpani, which sets hours used, requests and the remaining
 * balance and reads narok_hod back from the same row. The loading constructors store their
 * parameters and call _nacist, which runs Get and maps the table into Items for the GetInfo
 * lookups. The PB proxy overloads run the same Get and return the table serialized into a string.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using CD = AlriDor.Ciselniky.CisDchKody;

namespace AlriDor.Funkce
{
    public class OsPrekazkySk
    {
        #region Parametry
        /// <summary>
        /// With CisloPom, selects the single prac_pom employment record that every query in this
        /// class is filtered by.
        /// </summary>
        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
        /// <summary>
        /// Reference date: its year bounds the request range and the proration, and it splits usage
        /// into earlier hours and hours booked on this exact day.
        /// </summary>
        public DateTime Obdobi { get; set; }
        /// <summary>
        /// Pokud true, započítá se i aktuální čerpání
        /// </summary>
        public bool VcetneAkt { get; set; }
        /// <summary>
        /// Pokud true, započítá se v čerpaní i žádanky
        /// </summary>
        public bool VcetnePozadavku { get; set; }
        /// <summary>
        /// Pokud není null, žádanka s tímto id se nezapočítá (používá se při úpravě žádanky)
        /// </summary>
        public int? IdPozNezapocitavat { get; set; }
        #endregion

        /// <summary>
        /// Filled by _nacist; stays empty when the three-argument constructor is used, since that
        /// one does not load.
        /// </summary>
        public List<OsPrekazkySkStr> Items = new List<OsPrekazkySkStr>();

        /// <summary>
        /// The properties are assigned before _nacist because _nacist reads them rather than the
        /// arguments.
        /// </summary>
        public OsPrekazkySk(decimal aos_cislo, short acislo_pom, DateTime aobdobi, bool avcetneAktCerpani, bool avcetne_pozadavku, int? id_poz_nezapocitat)
        {
            OsCislo = aos_cislo;
            CisloPom = acislo_pom;
            Obdobi = aobdobi;
            VcetneAkt = avcetneAktCerpani;
            VcetnePozadavku = avcetne_pozadavku;
            IdPozNezapocitavat = id_poz_nezapocitat;

            _nacist();
        }

        /// <summary>
        /// Chains to the six-argument constructor with no excluded request, which already loads
        /// Items; this body then calls _nacist once more, replacing Items with a freshly loaded
        /// list.
        /// </summary>
        public OsPrekazkySk(decimal aos_cislo, short acislo_pom, DateTime aobdobi, bool avcetneAktCerpani, bool avcetne_pozadavku) : this(aos_cislo, acislo_pom, aobdobi, avcetneAktCerpani, avcetne_pozadavku, null)
        {
            _nacist();
        }

        /// <summary>
        /// Only stores the key values; VcetneAkt, VcetnePozadavku and IdPozNezapocitavat keep their
        /// defaults and Items stays empty.
        /// </summary>
        public OsPrekazkySk(decimal aos_cislo, short acislo_pom, DateTime aobdobi)
        {
            OsCislo = aos_cislo;
            CisloPom = acislo_pom;
            Obdobi = aobdobi;
        }

        public List<OsPrekazkySkStr> GetInfo()
        {
            return Items;
        }

        /// <summary>
        /// Returns a default-valued item when nothing is loaded, but null when Items has rows and
        /// none of them has this kod.
        /// </summary>
        public OsPrekazkySkStr GetInfo(int kod)
        {
            if (Items.Count == 0)
            {
                return new OsPrekazkySkStr();
            }
            return Items.Where(aa => aa.kod == kod).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetInfo(int), but kod is an attendance code that is first translated with
        /// CisDchKody.GetMzdovyKod1, because Items rows carry the payroll codes read from
        /// cis_pojmy.
        /// </summary>
        public OsPrekazkySkStr GetInfoPodleDchKodu(int kod)
        {
            if (Items.Count == 0)
            {
                return new OsPrekazkySkStr();
            }
            int mzd_kod = CisDchKody.GetMzdovyKod1(kod);
            return Items.Where(aa => aa.kod == mzd_kod).FirstOrDefault();
        }

        /// <summary>
        /// Builds a new table with the instance parameters and replaces Items with its rows
        /// converted to OsPrekazkySkStr.
        /// </summary>
        private void _nacist()
        {
            DataTable table = new DataTable();
            Get(OsCislo, CisloPom, Obdobi, VcetneAkt, VcetnePozadavku, IdPozNezapocitavat, table);
            Items = table.ToList<OsPrekazkySkStr>();
        }

        /// <summary>
        /// Adds the result columns to the caller's table, so a table that already has any of these
        /// column names makes DataTable throw; returns table.Rows.Count, which equals the number of
        /// codes read when the table starts empty.
        /// </summary>
        public static int Get(decimal os_cislo, short cislo_pom, DateTime obdobi, bool vcetneAktCerpani, bool vcetnePozadavku, int? mimoPozadavku, DataTable table)
        {
            table.Columns.Add("kod", typeof(int));
            table.Columns.Add("narok_dny", typeof(decimal));
            table.Columns.Add("narok_hod", typeof(decimal));
            table.Columns.Add("cerpano_min_hod", typeof(decimal));
            table.Columns.Add("cerpano_akt_hod", typeof(decimal));
            table.Columns.Add("zustatek_hod", typeof(decimal));
            table.Columns.Add("zustatek_dny", typeof(decimal));
            table.Columns.Add("hod_uvazek", typeof(decimal));
            table.Columns.Add("pozadavky_zazadano", typeof(decimal));
            table.Columns.Add("pozadavky_schvaleno", typeof(decimal));


            // One row per distinct code in this category; if none match, the table keeps only its
            // columns and 0 is returned.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select distinct kod from cis_pojmy where nazev = 'Osobné prekážky v práci'", null))
            {
                while (rdr.Read())
                {
                    int kod = GetNullOrData.GetInt32(rdr, 0, 0);
                    DataRow row = table.Rows.Add();
                    row["kod"] = kod;

                    // Entitlement must be computed first, because _spocistCerpani subtracts usage
                    // from the narok_hod value this call writes into the row.
                    _spocistNarok(row, kod, os_cislo, cislo_pom, obdobi);
                    _spocistCerpani(row, kod, os_cislo, cislo_pom, obdobi, vcetneAktCerpani, vcetnePozadavku, mimoPozadavku);
                }
            }

            return table.Rows.Count;
        }

        //PROXY
        [PBProxyMethod()]
        public static void Get(decimal os_cislo, short cislo_pom, DateTime obdobi, bool vcetneAktCerpani, bool vcetnePozadavku, int? idPozNezapocitavat, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            // Only the serialized string leaves the method, so the table is disposed right after
            // serialization.
            DataTable tab = new DataTable();
            Get(os_cislo, cislo_pom, obdobi, vcetneAktCerpani, vcetnePozadavku, idPozNezapocitavat, tab);

            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(tab, null);
            tab.Dispose();
            GC.SuppressFinalize(tab);
        }

        //PROXY
        [PBProxyMethod()]
        public static void Get(decimal os_cislo, short cislo_pom, DateTime obdobi, bool vcetneAktCerpani, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            DataTable tab = new DataTable();
            // This overload never counts requests and excludes no request id.
            Get(os_cislo, cislo_pom, obdobi, vcetneAktCerpani, false, null, tab);

            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(tab, null);
            tab.Dispose();
            GC.SuppressFinalize(tab);
        }

        /// <summary>
        /// Writes usage, request hours and the remaining balance into row, relying on narok_hod
        /// already set by _spocistNarok.
        /// </summary>
        private static void _spocistCerpani(DataRow row, int kod, decimal os_cislo, short cislo_pom, DateTime obdobi, bool vcetneAktCerpani, bool vcetnePozadavku, int? mimoPozadavku)
        {
            decimal min_hodiny;
            decimal akt_hodiny;
            min_hodiny = 0;
            akt_hodiny = 0;


            // Earlier usage runs from the first day of obdobi's year to the same day one month
            // before obdobi; in January there is no earlier month, so min_hodiny stays 0.
            if (obdobi.Month > 1)
            {
                DateTime zac = new DateTime(obdobi.Year, 1, 1);
                DateTime min = obdobi.AddMonths(-1);

                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZo("kod", DbType.Int32, kod));
                par.Add(new VelmeZo("zac", DbType.Date, zac));
                par.Add(new VelmeZo("minuly", DbType.Date, min));
                par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                par.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));

                using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT sum(pichacky.hodiny)  " +
                  " FROM pichacky " +
                  " WHERE pichacky.kod=@kod " +
                  " AND pichacky.datum BETWEEN @zac AND @minuly " +
                  "  AND pichacky.os_cislo = @os_cislo  " +
                  "  AND pichacky.cislo_pom = @cislo_pom ", par))
                {
                    if (rdr.Read())
                    {
                        min_hodiny = GetNullOrData.GetDecimal(rdr, 0, 0);
                    }
                }
            }
            // Current usage counts only pichacky rows dated exactly on obdobi, and only when
            // vcetneAktCerpani is set; otherwise akt_hodiny stays 0.
            if (vcetneAktCerpani)
            {
                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZo("kod", DbType.Int32, kod));
                par.Add(new VelmeZo("datum", DbType.Date, obdobi));
                par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                par.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));

                using (IDataReader rdr = SqlPrikaz.ExecuteReader("select sum(hodiny) from pichacky where kod=@kod and os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and datum=@datum", par))
                {
                    if (rdr.Read())
                    {
                        akt_hodiny = GetNullOrData.GetDecimal(rdr, 0, 0);
                    }
                }
            }
            row["cerpano_min_hod"] = min_hodiny;
            row["cerpano_akt_hod"] = akt_hodiny;

            decimal pozadavky_zazadano = 0;
            decimal pozadavky_schvaleno = 0;
            // Only the first attendance code mapped from the payroll kod is queried, over obdobi
            // to the last day of its year, with mimoPozadavku passed on so that one request can be
            // left out; a kod with no mapped attendance code counts 0 requested and 0 approved.
            if (vcetnePozadavku)
            {
                int? dch_kod;
                dch_kod = null;

                List<int> dch_kody = CisDchKody.GetDochKodyZeMzdoveho(kod);
                if (dch_kody.Count > 0)
                {
                    dch_kod = dch_kody[0];
                }

                if (dch_kod != null)
                {
                    pozadavky_zazadano = Pozadavky.Pozadavekabsence.Zazadano(os_cislo, cislo_pom, obdobi, obdobi.PosledniDenRoku(), Convert.ToInt32(dch_kod), mimoPozadavku);
                    pozadavky_schvaleno = Pozadavky.Pozadavekabsence.Schvaleno(os_cislo, cislo_pom, obdobi, obdobi.PosledniDenRoku(), Convert.ToInt32(dch_kod), mimoPozadavku);
                }
            }
            row["pozadavky_zazadano"] = pozadavky_zazadano;
            row["pozadavky_schvaleno"] = pozadavky_schvaleno;

            // Requested and approved hours both reduce the balance: narok_hod 56, 16 earlier, 8
            // current, 4 requested and 8 approved leaves 20.
            row["zustatek_hod"] = row["narok_hod"].SafeDecimal(0) - min_hodiny - akt_hodiny - pozadavky_zazadano - pozadavky_schvaleno;
            // The day balance is written only when hod_uvazek is nonzero, which avoids dividing by
            // zero; with hod_uvazek 8 and 21 remaining hours, 2.625 rounds to 2.6.
            if (row["hod_uvazek"].SafeDecimal(0) != 0)
            {
                row["zustatek_dny"] = Math.Round(row["zustatek_hod"].SafeDecimal(0) / row["hod_uvazek"].SafeDecimal(0), 1);
            }
        }

        /// <summary>
        /// Returns the distinct vyr_kod values of dch_kody entries whose payroll code columns match
        /// a code in the obstacle category of cis_pojmy; the list may be empty.
        /// </summary>
        public static List<int> GetKodyOsPrekazek()
        {
            List<int> a = new List<int>();
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select distinct D.vyr_kod " +
" from cis_pojmy P, dch_kody D " +
" where (P.kod=D.mzd_kod1 OR P.kod=D.mzd_kod2 OR P.kod=D.mzd_kod2) " +
" and P.nazev = 'Osobné prekážky v práci' ", null))
            {
                while (rdr.Read())
                {
                    int kod = GetNullOrData.GetInt32(rdr, 0, 0);
                    a.Add(kod);
                }
            }

            return a;
        }

        /// <summary>
        /// Sets narok_dny and narok_hod: a base of 7 days, or 14 for code 572 when the osamely flag
        /// is "a", optionally prorated, then multiplied by hours derived from the employment's
        /// load.
        /// </summary>
        private static void _spocistNarok(DataRow row, int kod, decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            ParametryPrikazu parOs = new ParametryPrikazu();
            parOs.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            string osamely = SqlPrikaz.ExecuteScalar("SELECT osamely FROM pracovnici WHERE os_cislo = @os_cislo", parOs).SafeString("");
            // The flag is trimmed before the comparison so that a padded value still matches "a".
            osamely = osamely.SafeTrim();

            int narokdnu;
            if (kod == 572 && osamely == "a")
            {
                narokdnu = 14;
            }
            else
            {
                narokdnu = 7;
            }

            decimal? zakluv;
            decimal? reslegluv;
            decimal? sppomocuv;
            decimal? hoduv;
            zakluv = null;
            reslegluv = null;
            sppomocuv = null;
            hoduv = null;

            ParametryPrikazu parPom = new ParametryPrikazu();
            parPom.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            parPom.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));

            // If no prac_pom row exists, all three values stay null and the exception below is
            // thrown.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT legislat_uvazek, zak_uvazek, smluv_pom_uv FROM prac_pom WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom", parPom))
            {
                if (rdr.Read())
                {
                    reslegluv = GetNullOrData.GetDecimal(rdr, "legislat_uvazek");
                    zakluv = GetNullOrData.GetDecimal(rdr, "zak_uvazek");
                    sppomocuv = GetNullOrData.GetDecimal(rdr, "smluv_pom_uv");
                }
            }
            // legislat_uvazek takes precedence over zak_uvazek, and either is multiplied by
            // smluv_pom_uv; a null smluv_pom_uv gives a null hoduv, so narok_hod becomes 0 through
            // GetValueOrDefault.
            if (reslegluv != null)
            {
                hoduv = reslegluv * sppomocuv;
            }
            else if (reslegluv == null && zakluv != null)
            {
                hoduv = zakluv * sppomocuv;
            }
            else
            {
                throw new Exception("Nelze zjistit úvazek pro výpočet nároku na osobné prekážky v práci.");
            }

            var hoduvPod = Prac_pom.Get_hod_uvazek(os_cislo, cislo_pom, obdobi).SafeDecimal(0);

            // When parameter os_prek_krac is "a" for obdobi, the entitlement is cut for an
            // employment lasting only part of the year, measured from its start date to its end
            // date or, if it has none, to the last day of the year.
            if (Funkce.Parametr_cti.Get("os_prek_krac", obdobi, 0) == "a")
            {
                DateTime od;
                DateTime? _do;
                Prac_pom.Get_datum_nastupu_ukonc(os_cislo, cislo_pom, obdobi, out od, out _do);

                DateTime docasny_do = default;
                // A start after the year's end sets the entitlement to 0; docasny_do keeps its
                // default, so the checks below still run but cannot raise it above 0.
                if (od > new DateTime(obdobi.Year, 12, 31))
                {
                    narokdnu = 0;
                }
                else if (!_do.HasValue)
                {
                    docasny_do = new DateTime(obdobi.Year, 12, 31);
                }
                else
                {
                    docasny_do = _do.Value;
                }

                // Ceiling keeps partial days: base 7 gives 3 days for up to 4 months and 5 days
                // (14/3 = 4.67) for up to 8 months, while base 14 gives 5 and 10.
                if (od.AddMonths(8) >= docasny_do)
                {
                    if (od.AddMonths(4) >= docasny_do)
                    {
                        //nejvýše 4 měsíce trvání v roce - 1/3 nároku
                        narokdnu = (int)Math.Ceiling((decimal)narokdnu / 3);
                    }
                    else
                    {
                        //nejvýše 8 měsíců trvání v roce - 2/3 nároku
                        narokdnu = (int)Math.Ceiling(((decimal)2 * (decimal)narokdnu) / 3);
                    }
                }
            }

            row["narok_dny"] = narokdnu;
            // 7 days with hoduv 8 gives narok_hod 56.
            row["narok_hod"] = (decimal)narokdnu * hoduv.GetValueOrDefault();
        }
    }
}
