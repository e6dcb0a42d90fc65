/*
 * Loads, saves and deletes bulletins stored in the bulletin table, with their addressee rows
 * (bulletin_adr), per-person view and read records (bulletin_stats) and a body blob, and builds a
 * per-recipient report from them. GetBulletins builds one SQL query from optional filters. Its
 * joins return one row per addressee and stat combination, so it groups the rows by id back into
 * one Bulletin carrying Adresats and Stats lists. Save writes the body blob through SaveHTML
 * first, then inserts or updates the bulletin row, then replaces the addressees through
 * SaveAdresats. If saving the addressees fails, the whole bulletin is deleted. GetBulletinSestava
 * crosses bulletins with a cached employee list and keeps the resulting table in the session under
 * a key built from the filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.InfoBlob;
using AlriDor.Obecne;
using static AlriDor.Bulletin.Bulletin;
using static AlriDor.InfoBlob.InfoBlob;

namespace AlriDor.Bulletin {
    public class Bulletin {
        public int? id { get; set; }
        public DateTime? datum_od { get; set; }
        public DateTime? datum_do { get; set; }
        public short? publikovat { get; set; }
        /// <summary>
        /// Only a stored value of exactly 1 reads as true, so 0, other numbers and null all read as
        /// unpublished; setting it writes 1 or 0.
        /// </summary>
        public bool Publikovano { get => publikovat == 1; set => publikovat = (short)(value ? 1 : 0); }
        public string nadpis { get; set; }
        public string telo { get; set; }
        public int? id_telo { get; set; }
        public int? id_dok_agenda { get; set; }
        public int? id_image { get; set; }
        public string ImageUrl {  get; set; }
        public short? typ_org_j { get; set; }
        public string org_j { get; set; }
        public decimal? os_cislo { get; set; }
        public int? stat_id { get; set; }
        public DateTime? zobrazeno { get; set; }
        public DateTime? precteno { get; set; }
        public List<Adresat> Adresats { get; set; }
        /// <summary>
        /// Groups addressees by type, highest type first, and prints each group as the type name of
        /// its first member followed by its units. For example, two units A and B of one type give
        /// "&lt;type name&gt; A, B". Any exception, such as a null Adresats list, makes it return
        /// the error text instead.
        /// </summary>
        public string s_Adresats {
            get {
                try {
                    return String.Join(", ", Adresats
                    .GroupBy(a => (short)a.typ_org_j)
                    .OrderByDescending(g => g.Key)
                    .Select(g => g.FirstOrDefault()?.nazev_typ + " "
                    + String.Join(", ", g.Select(y => y.org_j)))
                    ); ;
                } catch {
                    return "Chyba";
                }
            }
        }
        public List<Stat> Stats { get; set; }
        public string Html { get; set; }
        public string typ { get; set; }
        public string tlacitko { get; set; }
        /// <summary>
        /// pripona and encoding are filled only by LoadHtmlByte; SaveHTML only writes Html into the
        /// blob while pripona is still empty.
        /// </summary>
        public string pripona { get; private set; }
        public System.Text.Encoding encoding { get; private set; }

        /// <summary>
        /// Passes vcetneStats true and no date, user or publish filters; returns null when no row
        /// matches, including bulletins that GetBulletins filters out by typ or by a missing agenda
        /// document.
        /// </summary>
        public static Bulletin GetBulletin(int id) {
            return GetBulletins(id, null, null, null, true).FirstOrDefault();
        }
        public static List<Bulletin> GetBulletins(int? id, DateTime? k_datu, decimal? os_cislo, bool? publikovane, bool vcetneStats = false, bool neprecteno = false, DateTime? dat_od = null, DateTime? dat_do = null, int? id_dok_agenda = null, bool bez_generovanych = false, string searchText = null, string datZpusob = "int") {
            // Unread filtering is per person, so it is silently ignored when no os_cislo is given.
            neprecteno = os_cislo.HasValue && neprecteno;
            // The stats table is joined either to return stats or to test precteno for the unread
            // filter.
            bool joinStats = vcetneStats || neprecteno;
            searchText = searchText?.Trim();

            // Addressee columns are always selected, so a bulletin comes back once per addressee
            // row, or once with null addressee columns if it has none.
            string sqlSearch = @"SELECT b.id, b.datum_od, b.datum_do, b.publikovat, b.nadpis, b.telo, b.id_telo, b.id_image, b.tlacitko, b.id_dok_agenda, a.typ_org_j, a.org_j";
            // With neprecteno alone the stats join is made but its columns are not selected, so
            // Stats stays empty.
            sqlSearch += vcetneStats ? ", s.id AS stat_id, s.os_cislo, s.zobrazeno, s.precteno " : " ";
            sqlSearch += @"FROM bulletin b ";
            sqlSearch += @"LEFT OUTER JOIN bulletin_adr a ON a.id_bull = b.id ";
            sqlSearch += joinStats ? @"LEFT OUTER JOIN bulletin_stats s ON s.id_bull = b.id " : "";
            // This condition goes into the join's ON clause, not WHERE, so a bulletin the person
            // never opened still returns with null stat columns; that is what lets "s.precteno IS
            // NULL" below match it.
            sqlSearch += joinStats && os_cislo.HasValue ? @"AND s.os_cislo = @os_cislo " : "";
            sqlSearch += @"LEFT OUTER JOIN dok_agenda da ON da.id = b.id_dok_agenda ";
            // A bulletin tied to an agenda document is returned only while that dok_agenda row
            // still exists.
            sqlSearch += @"WHERE (b.id_dok_agenda IS NULL OR da.id IS NOT NULL) ";
            sqlSearch += neprecteno ? @"AND s.precteno IS NULL " : "";
            sqlSearch += @"AND (b.typ IS NULL OR b.typ = 1) ";
            sqlSearch += id != null ? @"AND b.id = @id " : "";
            // Keeps bulletins active on k_datu; a null datum_do counts as open-ended.
            sqlSearch += k_datu != null ? @"AND b.datum_od <= @k_datu AND ( b.datum_do >= @k_datu OR b.datum_do IS NULL ) " : "";
            sqlSearch += os_cislo != null ? @"AND " + Adresat.GetSQLCondicion(os_cislo.Value, "a") + " " : "";
            // A null publikovane applies no filter; false also matches rows whose publikovat is
            // null.
            sqlSearch += publikovane != null ? publikovane.Value ? @"AND b.publikovat = 1 " : @"AND ( b.publikovat <> 1 OR b.publikovat IS NULL ) " : "";
            // "int" keeps bulletins whose period overlaps [dat_od, dat_do]; any other value keeps
            // only those starting inside it. A bulletin from 1.1. to 31.1. with the range
            // 15.1.–20.1. matches under "int" (31.1. >= 15.1. and 1.1. <= 20.1.) but not
            // otherwise, because 1.1. < 15.1.
            if (datZpusob == "int") {
                sqlSearch += dat_od != null ? @"AND (b.datum_do >= @dat_od OR b.datum_do IS NULL) " : "";
                sqlSearch += dat_do != null ? @"AND b.datum_od <= @dat_do " : "";
            } else {
                sqlSearch += dat_od != null ? @"AND b.datum_od >= @dat_od " : "";
                sqlSearch += dat_do != null ? @"AND b.datum_od <= @dat_do " : "";
            }
            // bez_generovanych takes precedence over id_dok_agenda; when it is set, the
            // id_dok_agenda argument is ignored.
            sqlSearch += bez_generovanych ? @"AND b.id_dok_agenda IS NULL " : id_dok_agenda != null ? @"AND b.id_dok_agenda = @id_dok_agenda " : ""; ;
            // Upper-casing both sides makes this a case-insensitive substring match; the parameter
            // added below is wrapped in % wildcards.
            sqlSearch += !String.IsNullOrEmpty(searchText) ? "AND UPPER(b.nadpis) LIKE @searchText " : "";
            // These four parameters are always passed, whether or not the SQL built above refers
            // to them; the date and search parameters below are added only when their conditions
            // were appended.
            var vstupParam = new ParametryPrikazu {
                new VelmeZo("id", id, 0, System.Data.DbType.Int32),
                new VelmeZo("os_cislo", os_cislo, 0, System.Data.DbType.Decimal),
                new VelmeZo("k_datu", k_datu, DateTime.Now.Date, System.Data.DbType.Date),
                new VelmeZo("id_dok_agenda", System.Data.DbType.Int32, id_dok_agenda),
            };
            if (dat_do != null) vstupParam.Add(new VelmeZo("dat_do", dat_do, System.Data.DbType.Date));
            if (dat_od != null) vstupParam.Add(new VelmeZo("dat_od", dat_od, System.Data.DbType.Date));
            if (!String.IsNullOrEmpty(searchText)) vstupParam.Add(new VelmeZo("searchText", (object)("%" + searchText.ToUpper() + "%"), System.Data.DbType.String));

            DataTable tableSearch = SqlPrikaz.ExecuteCommand(sqlSearch, true, ref vstupParam);
            // Each group is one bulletin; groups are ordered by newest datum_od, then by higher
            // id. Bulletin columns repeat on every row of a group, so they are taken from the
            // first row.
            return tableSearch.ToList<Bulletin>()
                .GroupBy(r => r.id)
                .OrderByDescending(g => g.FirstOrDefault()?.datum_od)
                .ThenByDescending(g => g.Key)
                .Select(g => new Bulletin {
                    id = g.Key,
                    datum_od = g.FirstOrDefault()?.datum_od,
                    datum_do = g.FirstOrDefault()?.datum_do,
                    publikovat = g.FirstOrDefault()?.publikovat ?? 0,
                    nadpis = g.FirstOrDefault()?.nadpis,
                    telo = g.FirstOrDefault()?.telo,
                    id_telo = g.FirstOrDefault()?.id_telo,
                    id_image = g.FirstOrDefault()?.id_image,
                    id_dok_agenda = g.FirstOrDefault()?.id_dok_agenda,
                    tlacitko = g.FirstOrDefault()?.tlacitko ?? ReadGlobalResource.ZmenaTextu("[%Dokument zkontrolován%]"),
                    ImageUrl = Globals.IsWebApp() ? InfoBlob.InfoBlob.GetBlobHtmlUrl(new InfoBlob.InfoBlob.BlobResourceParameters() { id = g.FirstOrDefault()?.id_image, typ=InfoBlob.InfoBlob.BlobResourceType.Image }) : "",
                    Adresats = g.ToList().FindAll(x => x.typ_org_j != null)
                        .Select(x => new { t = x.typ_org_j, o = x.org_j }).Distinct()
                        .Select(x => new Adresat((Adresat.TypOrgJ)x.t, x.o))
                        .OrderByDescending(x => x.typ_org_j).ToList(),
                    Stats = vcetneStats ? g.ToList().FindAll(y => y.stat_id != null)
                        .Select(x => new { i = x.stat_id, ib = x.id, oc = (decimal)x.os_cislo, pr = x.precteno, z = x.zobrazeno })
                        .Distinct().Select(x => new Stat { id = x.i, id_bull = x.ib, os_cislo = x.oc, precteno = x.pr, zobrazeno = x.z })
                        .ToList() : new List<Stat>()
                }).ToList();
        }
        /// <summary>
        /// Returns the bulletin id, or -1 if it is still null after saving.
        /// </summary>
        public int Save() {
            // The blob is written before the bulletin row so that the id_telo stored below is the
            // new or updated blob id.
            SaveHTML();
            // A missing datum_od is saved as today, and nadpis, telo and tlacitko are cut to their
            // first 120, 500 and 120 characters.
            var vstupParam = new ParametryPrikazu{
                new VelmeZo("id", DbType.Int32, id),
                new VelmeZo("datum_od", DbType.Date, datum_od??DateTime.Now.Date),
                new VelmeZo("datum_do", DbType.Date, datum_do),
                new VelmeZo("publikovat", DbType.Int16, publikovat),
                new VelmeZo("nadpis", DbType.String, nadpis?.Left(120)),
                new VelmeZo("telo", DbType.String, telo?.Left(500)),
                new VelmeZo("id_telo", DbType.Int32, id_telo),
                new VelmeZo("id_image", DbType.Int32, id_image),
                new VelmeZo("id_dok_agenda", DbType.Int32, id_dok_agenda),
                new VelmeZo("tlacitko", DbType.String, tlacitko?.Left(120))
            };
            if (id == null) {
                // The {0} placeholder is filled with the generated id, and the returned value
                // becomes this.id, which SaveAdresats needs.
                id = (int)SqlPrikaz.InsertWithSerial(@"INSERT INTO bulletin(id, datum_od, datum_do, publikovat, nadpis, telo, id_telo, id_image, tlacitko, id_dok_agenda) VALUES({0}, @datum_od, @datum_do, @publikovat, @nadpis, @telo, @id_telo, @id_image, @tlacitko, @id_dok_agenda)", "bulletin", "id", ref vstupParam);
            } else {
                SqlPrikaz.ExecuteNonQuery(@"UPDATE bulletin SET datum_od = @datum_od, datum_do = @datum_do, publikovat = @publikovat, nadpis = @nadpis, telo = @telo, id_telo = @id_telo, id_image = @id_image, tlacitko = @tlacitko, id_dok_agenda = @id_dok_agenda WHERE id = @id", ref vstupParam);
            }

            // Addressees are written last because their rows reference the bulletin id.
            SaveAdresats();
            return id ?? -1;
        }      
        /// <summary>
        /// An attachment cached under the bulletin id is unzipped and takes priority over Html. Its
        /// extension also comes from the cache and defaults to "pdf". Otherwise Html is stored as
        /// UTF-16 with that code page recorded, but only when pripona is empty. Both cache entries
        /// are removed afterwards in every case, so a later save cannot reuse them.
        /// </summary>
        public int? SaveHTML() {
            int? oldBlob = id_telo;
            byte[] attach = ((byte[])Data.CacheInfo.GetItemFromCache("BullAttach_" + id))?.UnZip(Telerik.Windows.Zip.CompressionMethod.Deflate);
            string pripona = Data.CacheInfo.GetItemFromCache("BullAttachPripona_" + id)?.ToString() ?? "pdf";
            if (attach != null) {
                Data.SqlPrikaz.SaveByteToInfoBlob(ref oldBlob, os_cislo, null, 86, null, null, attach, true, null, 1, pripona);
            }else if (String.IsNullOrEmpty(this.pripona) && !String.IsNullOrEmpty(Html)) {
                Data.SqlPrikaz.SaveByteToInfoBlob(ref oldBlob, os_cislo, null, 86, null, null, String.IsNullOrEmpty(Html) ? null : System.Text.Encoding.Unicode.GetBytes(Html), true, System.Text.Encoding.Unicode.CodePage, 1, "html");
            }
            id_telo = oldBlob;
            Data.CacheInfo.RemoveItemFromCache("BullAttach_" + id);
            Data.CacheInfo.RemoveItemFromCache("BullAttachPripona_" + id);
            return id_telo;
        }
        /// <summary>
        /// Decodes with UTF-16, matching how SaveHTML stores Html. A missing blob gives an empty
        /// string, and a null id_telo leaves the current Html untouched.
        /// </summary>
        public string LoadHtml() {
            if (this.id_telo != null) {
                this.Html = System.Text.Encoding.Unicode.GetString(Data.SqlPrikaz.LoadByteFromInfoBlob(this.id_telo.Value) ?? new byte[] { });
            }

            return Html;
        }
        /// <summary>
        /// Prefers the generated agenda document, but only when the current user is among the
        /// addressees' personal numbers; otherwise it falls back to the body blob. It sets pripona
        /// and encoding for the caller and returns an empty array rather than null.
        /// </summary>
        public byte[] LoadHtmlByte() {
            byte[] result = null;
            if (id_dok_agenda != null) {
                if (BulletinExtensions.GetOsCisla(Adresats).Contains(Globals.OsCisloAktUser)) {
                    string p = "pdf";
                    bool priznak = true;
                    // p and priznak are passed by ref, so GetDokument may change the extension,
                    // which is then kept in pripona.
                    result = Dokument.DokumentyVystavene.GetDokument((int)id_dok_agenda, out _, ref p, ref priznak);
                    pripona = p;
                }
            }
            if (result == null) {
                if (this.id_telo != null) {
                    InfoBlob.InfoBlob.Read((int)this.id_telo, out InfoBlob.InfoBlob.InfoBlobRadek infoBlob);
                    if (infoBlob != null) {
                        result = infoBlob.informace;
                        // Keeps only the text after the last dot, so "report.pdf" gives "pdf".
                        pripona = string.IsNullOrEmpty(infoBlob.pripona) ? null : infoBlob.pripona.Split('.').ToList().LastOrDefault();
                        if (infoBlob.kodovani != null) {
                            // Uses the code page stored with the blob, such as the UTF-16 one
                            // SaveHTML records for Html, and falls back to UTF-8 when none was
                            // stored.
                            encoding = System.Text.Encoding.GetEncoding((int)infoBlob.kodovani);
                        } else {
                            encoding = System.Text.Encoding.UTF8;
                        }
                    } else {
                        result = new byte[] { };
                    }
                }

            }
            return result ?? new byte[] { };
        }

        /// <summary>
        /// Replaces the addressees: all existing rows for this bulletin are deleted, then each
        /// current addressee is inserted. A null list just leaves the bulletin with none.
        /// </summary>
        public void SaveAdresats() {
            var vstupParam = new ParametryPrikazu {
                     new VelmeZo("id_bull", DbType.Int32, this.id),
                };
            try {
                SqlPrikaz.ExecuteNonQuery(@"DELETE FROM bulletin_adr WHERE id_bull = @id_bull", ref vstupParam);
                if (this.Adresats != null) {
                    foreach (Adresat adresat in this.Adresats) {
                        string sql_adresat = @"INSERT INTO bulletin_adr(id, id_bull, typ_org_j, org_j) VALUES({0}, @id_bull, @typ_org_j, @org_j)";
                        // A fresh parameter set is built for each insert, so parameters are not
                        // carried over between rows.
                        vstupParam = new ParametryPrikazu {
                        new VelmeZo("id_bull", DbType.Int32, this.id),
                        new VelmeZo("typ_org_j", DbType.Int16, (short)adresat.typ_org_j),
                        new VelmeZo("org_j", DbType.String, adresat.org_j),
                    };
                        SqlPrikaz.InsertWithSerial(sql_adresat, "bulletin_adr", "id", ref vstupParam);
                    }
                }
            } catch (Exception ex) {
                // On any failure the error is logged, the whole bulletin with its blobs, stats and
                // addressees is deleted, and the exception is rethrown to the caller, such as
                // Save.
                NoticeException nex = new NoticeException($"Chyba při ukládání adresátů bulletinu. Z bespečnostních důvodů bude smazán celý bulletin '{id} - {nadpis}'.", ex);
                nex.LogProcess();
                Delete();
                throw nex;
            }
        }
        /// <summary>
        /// Reads the raw addressee rows straight from the table, without the grouping or sorting
        /// GetBulletins applies.
        /// </summary>
        public List<Adresat> GetAdresats() {
            var sqlParam = new ParametryPrikazu {
                    new VelmeZo("id", DbType.Int32,this.id)
                };
            return SqlPrikaz.ExecuteCommand(@"SELECT * FROM bulletin_adr WHERE id_bull = @id", true, ref sqlParam).ToList<Adresat>();
        }
        public static List<Adresat> GetAdresats(int id) {
            var sqlParam = new ParametryPrikazu {
                    new VelmeZo("id", DbType.Int32,id)
                };
            return SqlPrikaz.ExecuteCommand(@"SELECT * FROM bulletin_adr WHERE id_bull = @id", true, ref sqlParam).ToList<Adresat>();
        }
        /// <summary>
        /// The count adds one for each blob deletion requested plus the rows removed from the three
        /// tables. Child tables are cleared before the bulletin row, and the same parameter set
        /// serves all three deletes. Kind 86 is the blob kind SaveHTML writes the body under.
        /// </summary>
        public int Delete() {
            int count = 0;
            if (id_telo != null) {
                count++;
                InfoBlob.InfoBlob.Delete(86, (int)id_telo);
            }
            if (id_image != null) {
                count++;
                InfoBlob.InfoBlob.Delete(87, (int)id_image);
            }
            var sqlParam = new ParametryPrikazu {
                    new VelmeZo("id", DbType.Int32, this.id)
                };
            count += SqlPrikaz.ExecuteNonQuery(@"DELETE FROM bulletin_adr WHERE id_bull = @id", ref sqlParam);
            count += SqlPrikaz.ExecuteNonQuery(@"DELETE FROM bulletin_stats WHERE id_bull = @id", ref sqlParam);
            count += SqlPrikaz.ExecuteNonQuery(@"DELETE FROM bulletin WHERE id = @id", ref sqlParam);
            // The source-invalidation notification is sent only when something was actually
            // removed and the id is known.
            if (count > 0) {
                if (id != null)
                    AlriDor.Zpravy.Notifikace.ZneplatneniZdrojInfo(91, id.ToString());
            }
            return count;
        }
        public static int DeleteBulletin(int id) {
            // The bulletin is reloaded first so Delete sees its blob ids. It returns 0 when
            // GetBulletins does not find it, for example because of its typ or agenda filters.
            return Bulletin.GetBulletins(id, null, null, null)?.FirstOrDefault()?.Delete() ?? 0;
        }
        #region Sestava
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetBulletinSestava(DateTime dat_od, DateTime dat_do) {
            return GetBulletinSestava(dat_od, dat_do, "int");
        }
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetBulletinSestava(DateTime dat_od, DateTime dat_do , string zpusobDatum = "int") {
            // Filtr-klíč
            string keyCache = "GetBulletinSestava_";
            // The global filter flags are part of the key, so changing either of them prevents
            // reuse of a table built under the old setting.
            keyCache += Globals.JenPrimiPodrizeni.ToString() + '_';//[%Jen přímí podřízení /si svázaní/%]
            keyCache += Globals.VyjmoutMimoevStav.ToString() + '_';//[%Vyjmout pracovníky mimo evidenční stav%]
            keyCache += dat_od.ToShortDateString() + '_';
            keyCache += dat_do.ToShortDateString() + '_';
            keyCache += zpusobDatum;

            // Cache
            if (SessionInfo.GetVariable("GetBulletinSestava_table") is ValueTuple<string, DataTable> cache) {
                if (cache.Item1 == keyCache) {
                    return cache.Item2;
                }
            }

            // Tvorba dle filtru
            List<Bulletin> bulletins = GetBulletins(null, null, null, null, true, false, dat_od, dat_do, datZpusob: zpusobDatum);
            List<ItemZamSestava> zamestanci = getZamestanaciCache();
            DataTable table = CreateBulletinTable();
            foreach (Bulletin item in bulletins) {
                // Indexes each bulletin's stats by personal number; stats without one are ignored.
                Dictionary<decimal, List<Stat>> stavyDic = item.Stats.Where(x => x.os_cislo != null)
                    .GroupBy(x => (decimal)x.os_cislo).ToDictionary(g => g.Key, g => g.ToList());
                // Recipients are the employees matching the addressees, limited to the publication
                // period only for bulletins without an agenda document. They are joined with
                // everyone who has a stat row, de-duplicated by ItemZamSestavaComparer, then
                // reduced to people the current user may see by row rights.
                BulletinExtensions.GetZamestnanci(
                        item.Adresats
                        ,item.id_dok_agenda == null ? item.datum_od : null
                        ,item.id_dok_agenda == null ? item.datum_do : null, zamestanci)
                    .Union(
                        getZamestanaciSest(stavyDic.Keys, zamestanci),
                        new ItemZamSestavaComparer()
                    )
                    .ToList()
                    .FindAll(o => Globals.RadkovePrava.OsCislo(o.os_cislo))
                    .ForEach(osoba => {
                        DataRow row = table.NewRow();
                        row["id"] = item.id;
                        row["nazevDokumentu"] = item.nadpis;
                        row["publ_od"] = item.datum_od ?? (object)DBNull.Value;
                        row["publ_do"] = item.datum_do ?? (object)DBNull.Value;
                        row["osCislo"] = osoba.os_cislo;
                        row["jmeno_adresata"] = osoba.prijmeni + " " + osoba.jmeno;
                        row["datum_nastupu"] = osoba.k_datum_nastupu ?? (object)DBNull.Value;
                        row["datum_vystupu"] = osoba.datum_vystupu ?? (object)DBNull.Value;
                        row["posledni_prihl"] = osoba.posledni_prihl ?? (object)DBNull.Value;
                        row["kmen_str"] = osoba.kmen_str ?? (object)DBNull.Value;
                        row["k_divize"] = osoba.k_cis_divize ?? (object)DBNull.Value;
                        row["k_skup_str"] = osoba.k_skup_str ?? (object)DBNull.Value;
                        // People without stats leave both dates as DBNull. Min skips null values,
                        // so it gives the earliest view and confirmation, or null when none exist.
                        if (stavyDic.TryGetValue(osoba.os_cislo, out List<Stat> s)) {
                            row["dat_zobr"] = s.Min(x => x.zobrazeno) ?? (object)DBNull.Value;
                            row["dat_potvr"] = s.Min(x => x.precteno) ?? (object)DBNull.Value;
                        }
                        // je_dok is true when the bulletin has a body blob or a generated
                        // document; je_vystaveny_dok is true only for a generated document.
                        row["je_dok"] = item.id_telo != null || item.id_dok_agenda != null;
                        row["je_vystaveny_dok"] = item.id_dok_agenda != null;
                        table.Rows.Add(row);
                    });
            }

            SessionInfo.SetVariable("GetBulletinSestava_table", (keyCache, table));
            return table;
        }

        /// <summary>
        /// Column names and types must match the keys written in GetBulletinSestava; a mismatched
        /// name or type would make those row assignments fail.
        /// </summary>
        private static DataTable CreateBulletinTable() {
            return new DataTable() {
                Columns = {
                    {"id", typeof(int)},
                    {"osCislo", typeof(decimal)},
                    {"nazevDokumentu", typeof(string)},
                    {"publ_od", typeof(DateTime)},
                    {"publ_do", typeof(DateTime)},
                    {"jmeno_adresata", typeof(string)},
                    {"datum_nastupu", typeof(DateTime)},
                    {"datum_vystupu", typeof(DateTime)},
                    {"posledni_prihl", typeof(DateTime)},
                    {"kmen_str", typeof(string)},
                    {"k_divize", typeof(int)},
                    {"k_skup_str", typeof(int)},
                    {"dat_zobr", typeof(DateTime)},
                    {"dat_potvr", typeof(DateTime)},
                    {"je_dok", typeof(bool)},
                    {"je_vystaveny_dok", typeof(bool)}
                }
            };
        }
        /// <summary>
        /// A null os_cisla returns all cached employees. Otherwise only the given personal numbers
        /// are kept before the GetZamestnanci extension processes them.
        /// </summary>
        public static IEnumerable<ItemZamSestava> getZamestanaciSest(IEnumerable<decimal> os_cisla, List<ItemZamSestava> cache = null) {
            cache = cache ?? getZamestanaciCache();

            if (os_cisla == null)
                return cache.GetZamestnanci();

            return cache.Where(c => new HashSet<decimal>(os_cisla)
                .Contains(c.os_cislo))
                .GetZamestnanci();
        }
        /// <summary>
        /// Returns the shared employee list, loading it and caching it with a lifetime argument of
        /// 10 when it is absent. The query gives one row per employment relation, adds each
        /// person's latest login from the log archive matched by personal number as text, and takes
        /// k_ and p_ columns from the home and employment centres.
        /// </summary>
        public static List<ItemZamSestava> getZamestanaciCache() {
            if (!(CacheInfo.GetItemFromCache("cacheZamForBulletinSest") is List<ItemZamSestava> cache)) {
                cache = SqlPrikaz.ExecuteCommand(@"SELECT z.os_cislo, z.jmeno, z.prijmeni, z.titul, z.titul_za, pp.posledni_prihl, z.datum_nastupu AS k_datum_nastupu, p.datum_nastupu AS p_datum_nastupu, z.datum_vystupu, p.datum_ukonc, p.id_pracmist, z.kmen_str, p.prac_str, ks.cis_divize AS k_cis_divize, ps.cis_divize AS p_cis_divize, ks.skup_str AS k_skup_str, ps.skup_str AS p_skup_str, ks.pobocka AS k_pobocka, ps.pobocka AS p_pobocka, z.id_podniku FROM pracovnici z LEFT OUTER JOIN prac_pom p ON p.os_cislo = z.os_cislo LEFT OUTER JOIN stred ks ON ks.str = z.kmen_str LEFT OUTER JOIN stred ps ON ps.str = p.prac_str LEFT OUTER JOIN ( SELECT p.hodnota AS os_cislo, MAX(a.dat_prihlaseni) AS posledni_prihl FROM logarch a INNER JOIN logarch_prop p ON a.session_id = p.session_id AND p.polozka = 'Os_Cislo' GROUP BY p.hodnota) pp ON CAST(z.os_cislo AS VARCHAR) = pp.os_cislo ", true)
                .ToList<ItemZamSestava>();

                CacheInfo.AddItemToCache("cacheZamForBulletinSest",cache,10);
            };

            return cache;
        }
        /// <summary>
        /// One employee-and-employment row for the report; the k_ fields describe the home centre
        /// and the p_ fields the employment's centre.
        /// </summary>
        public class ItemZamSestava {
            public decimal os_cislo { get; set; }
            public short? cislo_pom { get; set; }
            public string jmeno {  get; set; }
            public string prijmeni {  get; set; }
            public string titul {  get; set; }
            public string titul_za {  get; set; }
            public int? id_pracmist { get; set; }
            public string kmen_str { get; set; }
            public string prac_str { get; set; }
            public int? k_cis_divize { get; set; }
            public int? p_cis_divize { get; set; }
            public int? k_skup_str { get; set; }
            public int? p_skup_str { get; set; }
            public int? k_pobocka { get; set; }
            public int? p_pobocka { get; set; }
            public int? id_podniku { get; set; }
            public DateTime? k_datum_nastupu { get; set; }
            public DateTime? p_datum_nastupu { get; set; }
            public DateTime? datum_vystupu { get; set; }            
            public DateTime? datum_ukonc { get; set; }
            public DateTime? posledni_prihl { get; set; }
            /// <summary>
            /// Builds a new one-item list on every read, wrapping id_pracmist.
            /// </summary>
            public List<int?> id_mista => new List<int?> { id_pracmist };
            public List<int?> id_je { get; set; }
            public List<int?> id_str { get; set; }
            public List<int?> id_str_podniku { get; set; }
            public List<string> VPDivize { get; set; }
            public List<string> VPSkupina { get; set; }
            public List<string> VPUsek { get; set; }
            public List<string> VPUtvar { get; set; }
        }
        /// <summary>
        /// Two items are equal when both personal number and employment number match; a null on
        /// either side never counts as equal, and the hash is built from the same two fields.
        /// </summary>
        public class ItemZamSestavaComparer : IEqualityComparer<ItemZamSestava> {

            public bool Equals(ItemZamSestava x, ItemZamSestava y) {
                if (x == null || y == null) {
                    return false;
                }

                return x.os_cislo == y.os_cislo && x.cislo_pom == y.cislo_pom;
            }

            public int GetHashCode(ItemZamSestava obj) {
                if (obj == null) {
                    return 0;
                }

                return HashCode.Combine(obj.os_cislo, obj.cislo_pom);
            }
        }
        #endregion
    }
}
