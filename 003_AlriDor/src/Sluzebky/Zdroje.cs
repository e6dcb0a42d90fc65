/*
 * Loads dated rate tables from the database and picks the row in force on a given day, with meal
 * deductions chosen by an hour band, for domestic and per-country foreign use. It also merges a
 * PDF with attached receipt files into one protected PDF, and serves filtered views of a cached
 * table of expense kinds. SazbyStravneTuzemsko keeps one loaded list and may share it through
 * CacheInfo under a fixed key. SazbyStravneZahranici loads one country at a time on first request.
 * Every SlcCisCn query reads the same cached DataTable and filters a copy of it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.IO;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.InfoBlob;
using AlriDor.Sluzebky;
using Telerik.Web.UI;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// Domestic rates. Rows loaded from slc_cis_strav_t are held newest first, and GetItem answers
    /// from them, reloading when a requested date falls outside the covered range.
    /// </summary>
    public class SazbyStravneTuzemsko
    {
        /// <summary>
        /// Together with _platnost_do, this marks the date range the loaded list is known to cover.
        /// Load can move it earlier to the start date of the oldest row it kept.
        /// </summary>
        private DateTime _platnost_od;
        private DateTime _platnost_do;
        private bool _cachovani;
        private bool _modul_sluzcesty;

        /// <summary>
        /// When caching is on and the cache holds a list, this field refers to that cached list
        /// object. Load then clears and refills that same object.
        /// </summary>
        List<SazbyStravnehoTuzemskoItem> _sazby_tuzemsko = new List<SazbyStravnehoTuzemskoItem>();

        public SazbyStravneTuzemsko(DateTime platnost_od, DateTime platnost_do, bool useCachovani)
        {
            Modul_SLUZCESTY = Zakaznik.HasModul(AppModul.SluzebniCesty);
            _cachovani = useCachovani;

            // With caching on, the cached range is used if it already contains the requested
            // range. Otherwise the requested range replaces it and the table is reloaded.
            if (_cachovani)
            {
                //nacteni
                LoadCache(out _platnost_od, out _platnost_do);

                // On an empty cache, LoadCache returns MaxValue and MinValue. Any requested range
                // then fails this check, so the first use always runs Load.
                if (platnost_od < _platnost_od || platnost_do > _platnost_do)
                {
                    _platnost_od = platnost_od;
                    _platnost_do = platnost_do;
                    Load();
                }
            }
            else
            {
                _platnost_od = platnost_od;
                _platnost_do = platnost_do;
                Load();
            }


           

                   
        }
        
        /// <summary>
        /// Caching is on by default for this overload.
        /// </summary>
        public SazbyStravneTuzemsko(DateTime platnost_od, DateTime platnost_do)
            : this(platnost_od, platnost_do, true)
        {
            
        }

        //seskaci sazby in stravu
        public static int PasmoPodleHodin(decimal hod)
        {
            // Maps hours to a band: more than 18 gives 3, more than 12 gives 2, and 5 or more
            // gives 1. Anything less, including negative values, gives 0. For example, exactly 12
            // gives 1, exactly 18 gives 2, and 4.9 gives 0.
            int result = 0;

            if (hod > 18) //18-mene
            {
                result = 3;
            }
            else if (hod > 12) //12-18
            {
                result = 2;
            }
            else if (hod >= 5) //5-12
            {
                result = 1;
            }

            return result;
        }

        //vrati plati od do pro datum
        public SazbyStravnehoTuzemskoItem GetItem(DateTime datum)
        {
            // Returns null without the module, so every caller that goes through GetItem falls
            // back to zero.
            if (!Modul_SLUZCESTY)
                return null;


            // A date outside the covered range widens that range on the matching side and reloads
            // the whole list. Load reads from the newest row down anyway, so only widening the
            // start changes which rows are kept.
            if(datum < _platnost_od)
            {
                _platnost_od = datum;
                Load();
            }
            else if (datum > _platnost_do)
            {
                _platnost_do = datum;
                Load();
            }
            
                
            // Picks the row with the latest start date on or before the date. It returns null if
            // every loaded row starts later.
            return _sazby_tuzemsko.Where(aa => aa.platnost_od <= datum).OrderByDescending(aa => aa.platnost_od).FirstOrDefault();
        }


        //spocita sazbu v datumu a za pocet hodin
        public virtual decimal GetSazba(DateTime datum, decimal hod)
        {
            if (!Modul_SLUZCESTY)
                return 0;

            // The band calculation is left to the item. With no item in force, the result is 0.
            return GetItem(datum)?.SazbaPodleHodin(hod) ?? 0;
        }
        //spocita maximalni sazbu v datumu a za pocet hodin
        public virtual decimal GetSazbaMax(DateTime datum, decimal hod)
        {
            if (!Modul_SLUZCESTY)
                return 0;

            return GetItem(datum)?.SazbaMaxPodleHodin(hod) ?? 0;
        }

        //kraceni snidan v danych hodinach
        public void KraceniSOVDlePoctuHodin(DateTime datum, decimal hod, out int snidane, out int obed, out int vecere)
        {
            snidane = 0;
            obed = 0;
            vecere = 0;

            // The band from PasmoPodleHodin chooses which three deduction columns of the row in
            // force are returned. Band 0 or a missing row leaves all three outputs at 0.
            int pasmo = PasmoPodleHodin(hod);
            SazbyStravnehoTuzemskoItem item = GetItem(datum);
            if (item == null)
                return;

            if (pasmo == 3)
            {
                snidane = item.kraceni3s;
                obed = item.kraceni3;
                vecere = item.kraceni3v;
            }
            else if (pasmo == 2)
            {
                snidane = item.kraceni2s;
                obed = item.kraceni2;
                vecere = item.kraceni2v;
            }
            else if (pasmo == 1)
            {
                snidane = item.kraceni1s;
                obed = item.kraceni1;
                vecere = item.kraceni1v;
            }
        }
        /// <summary>
        /// The key is fixed, so every caching instance reads and overwrites the same cache entry.
        /// The suffixes _od and _do store its range.
        /// </summary>
        private string _cache_klic
        {
            get { return "sazby_stravneho_tuz"; }
        }
        public bool Modul_SLUZCESTY { get; set; }

        /// <summary>
        /// Both out values must be assigned on every path. The cached list and its two dates are
        /// expected to have been stored together by Load.
        /// </summary>
        private void LoadCache(out DateTime platnost_od, out DateTime platnost_do)
        {
            object op = CacheInfo.GetItemFromCache(_cache_klic);
            if (op != null)
            {
                _sazby_tuzemsko = (List<SazbyStravnehoTuzemskoItem>)op;
                platnost_od = (DateTime)CacheInfo.GetItemFromCache(_cache_klic + "_od");
                platnost_do = (DateTime)CacheInfo.GetItemFromCache(_cache_klic + "_do");
            }
            else
            {
                platnost_od = DateTime.MaxValue;
                platnost_do = DateTime.MinValue;
            }

        }
        /// <summary>
        /// Rows arrive newest first. Each row is kept until the first row that starts before
        /// _platnost_od, which is also kept because it is the one in force at the range start. For
        /// rows starting on days 30, 20 and 10 with a start of day 15, the rows for 30, 20 and 10
        /// are kept, _platnost_od becomes 10 and reading stops. If no row starts before the start
        /// date, all rows are kept.
        /// </summary>
        private void Load()
        {
            _sazby_tuzemsko.Clear();

            // The descending order is required by the early break below. Without it, rows newer
            // than the one in force could be skipped.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select plati_od,  sazba1_min, sazba1_max, sazba1, kraceni1s, kraceni1, kraceni1v,   sazba2_min, sazba2_max, sazba2, kraceni2s, kraceni2, kraceni2v,  sazba3_min, sazba3_max, sazba3, kraceni3s, kraceni3, kraceni3v  from slc_cis_strav_t  order by plati_od desc", null))
            {
                while (dr.Read())
                {
                    SazbyStravnehoTuzemskoItem it = new SazbyStravnehoTuzemskoItem();
                    it.platnost_od = (System.DateTime)GetNullOrData.GetDateTime(dr, 0);
                    it.sazba1_min = (decimal)GetNullOrData.GetDecimal(dr, 1);
                    it.sazba1_max = (decimal)GetNullOrData.GetDecimal(dr, 2);
                    it.sazba1 = (decimal)GetNullOrData.GetDecimal(dr, 3);
                    it.kraceni1s = GetNullOrData.GetInt32(dr, 4, 0);
                    it.kraceni1 = GetNullOrData.GetInt32(dr, 5, 0);
                    it.kraceni1v = GetNullOrData.GetInt32(dr, 6, 0);

                    it.sazba2_min = (decimal)GetNullOrData.GetDecimal(dr, 7);
                    it.sazba2_max = (decimal)GetNullOrData.GetDecimal(dr, 8);
                    it.sazba2 = (decimal)GetNullOrData.GetDecimal(dr, 9);
                    it.kraceni2s = GetNullOrData.GetInt32(dr, 10, 0);
                    it.kraceni2 = GetNullOrData.GetInt32(dr, 11, 0);
                    it.kraceni2v = GetNullOrData.GetInt32(dr, 12, 0);

                    it.sazba3_min = (decimal)GetNullOrData.GetDecimal(dr, 13);
                    it.sazba3_max = (decimal)GetNullOrData.GetDecimal(dr, 14);
                    it.sazba3 = (decimal)GetNullOrData.GetDecimal(dr, 15);
                    it.kraceni3s = GetNullOrData.GetInt32(dr, 16, 0);
                    it.kraceni3 = GetNullOrData.GetInt32(dr, 17, 0);
                    it.kraceni3v = GetNullOrData.GetInt32(dr, 18, 0);
                    _sazby_tuzemsko.Add(it);

                    // Lowering _platnost_od here means later GetItem calls for dates down to that
                    // row's start do not trigger another reload.
                    if (it.platnost_od < _platnost_od)
                    {
                        _platnost_od = it.platnost_od;
                        break;
                    }

                   

                }
            }

            // The list and the range, including any lowered start, are written back together so
            // that LoadCache can restore a consistent state.
            if (_cachovani)
            {
                CacheInfo.AddItemToCache(_cache_klic, _sazby_tuzemsko);
                CacheInfo.AddItemToCache(_cache_klic + "_od", _platnost_od);
                CacheInfo.AddItemToCache(_cache_klic + "_do", _platnost_do);
            }
        }
    }

    /// <summary>
    /// Foreign rates, held per country. Rows can be narrowed by id_podniku and by typ, where 0 and
    /// "0" act as the generic values.
    /// </summary>
    public class SazbyStravneZahranici
    {
        private DateTime _platnost_od;
        private DateTime _platnost_do;

        private bool _modul_sluzcesty;

        List<SazbyStravnehoZahraniciItem> _sazby_zahranici = new List<SazbyStravnehoZahraniciItem>();

        /// <summary>
        /// Nothing is loaded here. Each country is read by Load on its first GetItem call.
        /// </summary>
        public SazbyStravneZahranici(DateTime platnost_od, DateTime platnost_do)
        {
            
            _platnost_od = platnost_od;
            _platnost_do = platnost_do;

            Modul_SLUZCESTY = Zakaznik.HasModul(AppModul.SluzebniCesty);

        }

        public bool Modul_SLUZCESTY { get; set; }

        /// <summary>
        /// For the IsSR branch, the bands are more than 12, more than 6 and more than 0. Otherwise,
        /// under 1 hour is 0, more than 18 is 3 and more than 12 is 2. Band 1 then depends on the
        /// flag: with the flag true it needs more than 5 hours, and with it false it needs 1 hour
        /// or more. For example, 4 hours gives 0 with the flag true and 1 with the flag false.
        /// </summary>
        public static int PasmoPodleHodin(decimal hod, bool ab_naroknatuzstr)
        {
            // [0,1,2,3]
            int result = 0;

            
            if (Zakaznik.IsSR())
            {
                //SR
                if (hod > 12) //12-mene
                {
                    result = 3;
                }
                else if (hod > 6) //6-12
                {
                    result = 2;
                }
                else if (hod > 0) //0-6
                {
                    result = 1;
                }
            }
            else
            {
                //CZ
                if (hod < 1) // jeste jsem neodjela pro narok 0
                {
                    result = 0;
                }
                else if (hod > 18) //18-mene
                {
                    result = 3;
                }
                else if (hod > 12) //12-18
                {
                    result = 2;
                }
                else if (hod > 5 && ab_naroknatuzstr != false) //5-12
                {
                    result = 1;
                }
                else if (hod >= 1 && ab_naroknatuzstr == false) //1-12
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }

        //kraceni snidan v danych hodinach
        public void KraceniSOVDlePoctuHodin(DateTime datum, decimal hod, out int snidane, out int obed, out int vecere)
        {
            snidane = 0;
            obed = 0;
            vecere = 0;

            // The flag is passed as false, so in the non-IsSR branch any stay from 1 to 12 hours
            // uses the band 1 deductions.
            int pasmo = PasmoPodleHodin(hod, false);

            if (pasmo == 3)
            {
                // Deductions come from date-dependent parameters, not from the loaded rows, one
                // parameter per band and meal.
                snidane = Parametr_cti.GetInt32("strav_krac_z3s", datum);
                obed = Parametr_cti.GetInt32("strav_krac_z3o", datum);
                vecere = Parametr_cti.GetInt32("strav_krac_z3v", datum);
            }
            else if (pasmo == 2)
            {
                snidane = Parametr_cti.GetInt32("strav_krac_z2s", datum);
                obed = Parametr_cti.GetInt32("strav_krac_z2o", datum);
                vecere = Parametr_cti.GetInt32("strav_krac_z2v", datum);
            }
            else if (pasmo == 1)
            {
                snidane = Parametr_cti.GetInt32("strav_krac_z1s", datum);
                obed = Parametr_cti.GetInt32("strav_krac_z1o", datum);
                vecere = Parametr_cti.GetInt32("strav_krac_z1v", datum);
            }
        }

        //vrati plati od do pro datum
        public SazbyStravnehoZahraniciItem GetItem(DateTime datum, string zeme, int id_podniku, string typ_tabulky)
        {
            // Unlike the domestic GetItem, this returns an empty item rather than null when the
            // module is off.
            if (!Modul_SLUZCESTY)
                return new SazbyStravnehoZahraniciItem();


            // A country is loaded only when no row for it is held yet. Rows for other countries
            // stay in the same list.
            if (_sazby_zahranici.Exists(aa => aa.zeme == zeme) == false)
            {
                Load(zeme);
            }

            //datum, typ, id_podniku

            var ss = _sazby_zahranici.Where(aa => aa.platnost_od <= datum && aa.zeme == zeme && (aa.id_podniku == 0 || aa.id_podniku == id_podniku) && (aa.typ == "0" || aa.typ == typ_tabulky)).OrderByDescending(aa => aa.platnost_od).ThenByDescending(aa => aa.typ == typ_tabulky).ThenByDescending(aa => aa.id_podniku == id_podniku).FirstOrDefault();
            // Candidates are rows started by the date, for this country, and either generic or
            // matching in id_podniku and typ. The newest start date wins first, and an exact typ
            // match then beats "0", then an exact id_podniku match beats 0. A newer generic row
            // therefore wins over an older specific one.
            return ss;
        }

        //spocita sazbu v datumu a za pocet hodin
        public virtual decimal GetSazba(DateTime datum, string zeme, decimal hod, out string mena, bool ab_naroknatuzstr, int id_podniku, string typ_tabulky)
        {
            if (!Modul_SLUZCESTY)
            {
                mena = "";
                return 0;
            }

            SazbyStravnehoZahraniciItem item = GetItem(datum, zeme, id_podniku, typ_tabulky);
            
            // With no matching item, mena becomes null, while the module-off path above returns an
            // empty string.
            mena = item?.mena;
            return item?.SazbaPodleHodin(hod, ab_naroknatuzstr) ?? 0;
            
        }

        /// <summary>
        /// Same lookup as GetSazba, but the item computes its maximum amount for the band.
        /// </summary>
        public virtual decimal GetSazbaMax(DateTime datum, string zeme, decimal hod, out string mena, bool ab_naroknatuzstr, int id_podniku, string typ_tabulky)
        {
            if (!Modul_SLUZCESTY)
            {
                mena = "";
                return 0;
            }

            SazbyStravnehoZahraniciItem item = GetItem(datum, zeme, id_podniku, typ_tabulky);
            
            mena = item?.mena;
            return item?.SazbaMaxPodleHodin(hod, ab_naroknatuzstr) ?? 0;
        }

        private void Load(string zeme)
        {
            // Rows are read newest first within each typ and id_podniku, which the keep rule below
            // relies on.
            string sql = "select plati_od, zeme, sazbazak, sazba, mena, kapesne, id_podniku, typ  FROM slc_cis_strav_z  where zeme = @zeme  order by plati_od desc, typ desc, id_podniku desc ";

            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("zeme", System.Data.DbType.String, zeme));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, p))
            {
                while (dr.Read())
                {
                    SazbyStravnehoZahraniciItem it = new SazbyStravnehoZahraniciItem();
                    it.platnost_od = (System.DateTime)GetNullOrData.GetDateTime(dr, 0);
                    it.zeme = GetNullOrData.GetString(dr, 1);
                    it.sazbazak = (decimal)GetNullOrData.GetDecimal(dr, 2);
                    it.sazba = (decimal)GetNullOrData.GetDecimal(dr, 3);
                    it.mena = GetNullOrData.GetString(dr, 4);
                    it.kapesne = GetNullOrData.GetDecimal(dr, 5);
                    it.id_podniku = GetNullOrData.GetInt32(dr, 6, 0);
                    it.typ = GetNullOrData.GetString(dr, 7);

                    // For each typ and id_podniku pair, all rows after _platnost_od are kept, plus
                    // the newest row on or before it; older ones are dropped. With rows on days
                    // 30, 20, 10 and 5 and a start of day 15, rows 30, 20 and 10 are kept and 5 is
                    // skipped. This date is never widened, so dates before the oldest kept row of
                    // a pair match nothing from that pair.
                    if (it.platnost_od > _platnost_od || _sazby_zahranici.Exists(aa => aa.platnost_od <= _platnost_od && aa.zeme == zeme && aa.typ == it.typ && aa.id_podniku == it.id_podniku)  == false)
                    {
                        _sazby_zahranici.Add(it);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one PDF from a source PDF and the receipt files stored as blobs against a record's
    /// rows.
    /// </summary>
    public class SC2PDF
    {
        public SC2PDF()
        {

        }

        /// <summary>
        /// Output order is inFile first, then each row's blobid1 followed by its blobid2. Any
        /// unreadable, missing or unsupported file throws before SaveAs, so outFile is written only
        /// when everything loaded.
        /// </summary>
        public void PridejScanyDokladu(string inFile, string outFile, int ev_cislo, string userPWD)
        {
            List<AlriDor.Dokument.PDF> files = new List<AlriDor.Dokument.PDF>();
            AlriDor.Dokument.PDF outDoc;

            //out file
            AlriDor.Dokument.PDF pdfcesta = new AlriDor.Dokument.PDF(inFile, userPWD);

            // userPWD is also used to open the input, so a protected input needs the same password
            // the output gets.
            if (!pdfcesta.IsLoaded)
                throw new Exception("Soubor " + inFile + " je pravděpodobně poškozen. ");

            files.Add(pdfcesta);

            DataTableSlcNahrady dtnahrady = SlcNahrady.Select(ev_cislo, 0);
            for (int a = 0; a < dtnahrady.Rows.Count; a++)
            {
                // b takes only the values 1 and 2, which selects the columns blobid1 and blobid2
                // with their name columns blobid1n and blobid2n.
                for (int b = 1; b < 3; b++)
                {
                    // The is int test skips DBNull and any non-int value. A blob id of 0 or less
                    // is also ignored.
                    if (dtnahrady.Rows[a]["blobid" + b.ToString()] is int)
                    {
                        int blobID = (int)dtnahrady.Rows[a]["blobid" + b.ToString()];
                        string nazev = (string)dtnahrady.Rows[a]["blobid" + b.ToString() + "n"];
                        if (blobID > 0)
                        {
                            byte[] data = InfoBlob.InfoBlob.Read(blobID);
                            if (data == null)
                                throw new Exception("Doklad " + nazev + " nebyl nalezen v databázi.");

                            //zjistim typ souboru
                            string ext = Path.GetExtension(nazev).ToUpper();
                            // The file type is decided only by the extension of the stored name,
                            // compared in upper case, so .pdf and .PDF are treated alike.
                            if (ext.Equals(".PDF"))
                            {
                                //vytvorim a testuji
                                AlriDor.Dokument.PDF pdf = new AlriDor.Dokument.PDF(data);
                                if (!pdf.IsLoaded)
                                    throw new Exception("Doklad " + nazev + " je pravděpodobně poškozen. ");

                                files.Add(pdf);
                            }
                            else if (ext.Equals(".BMP") || ext.Equals(".JPG") || ext.Equals(".JPEG")
                                || ext.Equals(".PNG") || ext.Equals(".GIF") || ext.Equals(".TIF") || ext.Equals(".TIFF"))
                            {
                                //jiny typ
                                if (AlriDor.Dokument.PDF.TryCreateFromImage(data, true, out var pdf) == false)
                                    throw new Exception("Doklad " + nazev + " je pravděpodobně poškozen. ");

                                files.Add(pdf);
                            }
                            else
                            {
                                throw new Exception("Doklad " + nazev + " nepodporovaný typ souboru, soubor nebyl vložen.");
                            }
                        }
                    }
                }
            }

            //spojim vsechny soubory
            outDoc = AlriDor.Dokument.PDF.MergePdfDocuments(files);
            // A blank or whitespace password leaves the merged document without one.
            if (!String.IsNullOrWhiteSpace(userPWD))
            {
                outDoc.SetPassword(userPWD); //pokud je string prazdny, nenastavit                
            }
            outDoc.SaveAs(outFile);
        }
    }

    /// <summary>
    /// Expense kinds from slc_cis_cn, cached once under the key SlcCisCn. The public methods filter
    /// or look up rows in that cached table.
    /// </summary>
    [System.ComponentModel.DataObject]    
    public class SlcCisCn
    {        
        //cache
        private static DataTable GetDataFromCache()
        {
            DataTable dt;

            object op = CacheInfo.GetItemFromCache("SlcCisCn");
            // The loaded table is cached even when it is empty, so the module check in Load
            // applies only at the first load.
            if (op == null)
            {
                //nacteni
                dt = Load();

                //pridani do cache
                CacheInfo.AddItemToCache("SlcCisCn", dt);
            }
            else
            {
                //z cache
                dt = (DataTable)op;
            }

            return dt;
        }

        //nacteni tabulky
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        private static DataTable Load()
        {
            DataRow dr;
            DataTable tab = new DataTable();

            tab.Columns.Add("druh", typeof(string));
            tab.Columns.Add("nazev", typeof(string));
            tab.Columns.Add("jvn", typeof(string));
            tab.Columns.Add("dphkod", typeof(string));
            tab.Columns.Add("agenda", typeof(string));
            tab.Columns.Add("aplikace", typeof(string));

            // The table has its six columns in all cases, but rows are read only with either of
            // these two modules. Otherwise an empty table is cached.
            if (Zakaznik.HasModul(AppModul.SluzebniCesty) || Zakaznik.HasModul(AppModul.Vydaje))
            {
                using (IDataReader dbread = SqlPrikaz.ExecuteReader("SELECT druh, nazev, jvn, dphkod, agenda, aplikace FROM slc_cis_cn ORDER BY nazev", null))
                {
                    while (dbread.Read())
                    {
                        dr = tab.NewRow();

                        dr["druh"] = GetNullOrData.GetDbString(dbread, 0);
                        dr["nazev"] = GetNullOrData.GetDbString(dbread, 1);
                        // A null jvn becomes "n", so lookups on jvn = 'a' treat missing values as
                        // no.
                        dr["jvn"] = GetNullOrData.GetString(dbread, 2, "n");
                        dr["dphkod"] = GetNullOrData.GetDbString(dbread, 3);
                        dr["agenda"] = GetNullOrData.GetDbString(dbread, 4);
                        dr["aplikace"] = GetNullOrData.GetDbString(dbread, 5);

                        tab.Rows.Add(dr);
                    }
                    dbread.Close();
                }
            }

            return tab;
        }

        //prida zaznam
        private static void AddEmptyRow(ref DataTable table)
        {
            DataRow dr = table.NewRow();

            dr["druh"] = null;
            dr["nazev"] = null;
            dr["jvn"] = null;
            dr["dphkod"] = null;
            dr["agenda"] = null;
            dr["aplikace"] = null;

            // The blank row is inserted at index 0, so it precedes every filtered row.
            table.Rows.InsertAt(dr, 0);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable SelectCN()
        {
            // The filter works on a copy, so translations and the blank row never reach the cached
            // table.
            DataTable cache = GetDataFromCache();
            DataRow[] dr = cache.Select("(agenda = 'a' OR agenda = 'c') AND (aplikace = 'a' OR aplikace = 'p')");

            // CopyToDataTable throws on an empty sequence, so when nothing matches, Clone gives an
            // empty table with the same columns.
            DataTable table = dr.Any() ? dr.CopyToDataTable() : cache.Clone();

            //preklady pouze ve webove aplikaci
            if (Globals.PrekladDat && Globals.IsWebApp())
                Slovnik.GetPreklad(ref table, "nazev");

            //ticket #21508
            AddEmptyRow(ref table);

            return table;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable SelectCNBezAutGen()
        {
            DataTable cache = GetDataFromCache();
            // Same as SelectCN, but the four codes returned by AutGenNahrady and vyb are excluded.
            // This literal list has to be kept in line with AutGenNahrady.
            DataRow[] dr = cache.Select("(agenda = 'a' OR agenda = 'c') AND (aplikace = 'a' OR aplikace = 'p') AND druh not in ('0st', '0kp', '0jz', '0jp', 'vyb')");

            DataTable table = dr.Any() ? dr.CopyToDataTable() : cache.Clone();

            //preklady pouze ve webove aplikaci
            if (Globals.PrekladDat && Globals.IsWebApp())
                Slovnik.GetPreklad(ref table, "nazev");

            //ticket #21508
            AddEmptyRow(ref table);

            return table;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable SelectBV()
        {
            DataTable cache = GetDataFromCache();
            // Uses agenda v where SelectCN uses c. Both include a.
            DataRow[] dr = cache.Select("(agenda = 'a' OR agenda = 'v') AND (aplikace = 'a' OR aplikace = 'p')");

            DataTable table = dr.Any() ? dr.CopyToDataTable() : cache.Clone();

            //preklady pouze ve webove aplikaci
            if (Globals.PrekladDat && Globals.IsWebApp())
                Slovnik.GetPreklad(ref table, "nazev");

            //ticket #21508
            AddEmptyRow(ref table);

            return table;
        }

        /// <summary>
        /// druh goes through InputChecker before being placed inside the filter string. The method
        /// returns the translated name of the first match, or the code itself when no row matches.
        /// </summary>
        public static string Nazev(string druh)
        {
            //kontrola
            druh = InputChecker.Text(druh, 3, "druh");

            DataRow[] dr = GetDataFromCache().Select("druh = '" + druh + "'");
            if (dr.Any())
                return Slovnik.GetPreklad((string)dr[0]["nazev"]);
            else
                return druh;
        }

        public static bool JinaCiVyssiNahrada(string druh)
        {
            //kontrola
            druh = InputChecker.Text(druh, 3, "druh");

            // True only for a row with this code whose jvn is 'a'. An unknown code gives false.
            DataRow[] dr = GetDataFromCache().Select("druh = '" + druh + "' AND jvn = 'a'");
            if (dr.Any())
                return true;
            else
                return false;
        }

        /// <summary>
        /// These four codes must match AutGenNahrady and the exclusion in SelectCNBezAutGen.
        /// </summary>
        public static bool AutGenNahrada(string druh)
        {
            return druh == "0st" || druh == "0kp" || druh == "0jz" || druh == "0jp";
        }

        public static string[] AutGenNahrady()
        {
            //0st|0kp|0jz
            return new string[] { "0st", "0kp", "0jz", "0jp" };
        }

        public static string DPHKod(string druh)
        {
            //kontrola
            druh = InputChecker.Text(druh, 3, "druh");

            DataRow[] dr = GetDataFromCache().Select("druh = '" + druh + "'");
            if (dr.Any())
            {
                // A null dphkod also comes back as an empty string, the same as an unknown code.
                return GetNullOrData.GetString(dr[0]["dphkod"], string.Empty, true);
            }
            else
            {
                //nemelo by se nikdy stat, ale kdyby
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills three index-aligned lists, one entry per cached row in cache order. It requires
        /// only the SluzebniCesty module, so with just Vydaje the lists stay empty even though the
        /// cache has rows.
        /// </summary>
        public static void NastaveniNahrad(out List<string> druhy, out List<string> jvn, out List<string> dpkkod)
        {
            druhy = new List<string>();
            jvn = new List<string>();
            dpkkod = new List<string>();

            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                DataTable tab = SlcCisCn.GetDataFromCache();

                foreach (DataRow dr in tab.Rows)
                {
                    druhy.Add((string)dr["druh"]);
                    jvn.Add(GetNullOrData.GetString(dr["jvn"], "n", true));
                    dpkkod.Add(GetNullOrData.GetString(dr["dphkod"], string.Empty, true));
                }
            }
        }
    }
}
