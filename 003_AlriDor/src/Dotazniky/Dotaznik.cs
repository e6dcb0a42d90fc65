/*
 * Reads, saves and deletes questionnaires and templates kept in the bulletin table, together with
 * their recipients (bulletin_adr) and per-person read and answer records (bulletin_stats).
 * GetBulletins runs one joined query that gives one row per recipient and stats pair, drops
 * questionnaires the given person has already answered, and folds the remaining rows back into one
 * object per id. The question body and the answers are stored as InfoBlob records: the body as
 * UTF-16 JSON, and the answers encrypted. For anonymous answers, hashOsCis stands in for the
 * personal number, and the read filter in GetBulletins matches the same hash.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Dotazniky
{
    public class Dotaznik
    {
        public int? id
        {
            get; set;
        }

        public DateTime? datum_od
        {
            get; set;
        }

        public DateTime? datum_do
        {
            get; set;
        }

        public short? publikovat
        {
            get; set;
        }

        public string os_cis_hash
        {
            get; set;
        }

        public string nadpis
        {
            get; set;
        }

        public string telo
        {
            get; set;
        }

        public int? id_telo
        {
            get; set;
        }

        public int? id_image
        {
            get; set;
        }

        public string ImageUrl
        {
            get; set;
        }

        public short? typ_org_j
        {
            get; set;
        }

        public string org_j
        {
            get; set;
        }

        public decimal? os_cislo
        {
            get;
            set;
        }

        public int? stat_id
        {
            get;
            set;
        }

        public DateTime? zobrazeno
        {
            get;
            set;
        }

        public DateTime? precteno
        {
            get;
            set;
        }

        public List<Adresat> Adresats
        {
            get; set;
        }

        public int typ
        {
            get; set;
        }

        /// <summary>
        /// Groups recipients by unit type, highest type first, and prints each type's name followed
        /// by its units. For example, units A and B of type 2 and C of type 1 give "&lt;type 2
        /// name&gt; A, B, &lt;type 1 name&gt; C". Any exception, such as a null Adresats, yields
        /// "Chyba".
        /// </summary>
        public string s_Adresats
        {
            get
            {
                try
                {
                    return string.Join(", ", Adresats.GroupBy(a => (short)a.typ_org_j).OrderByDescending(g => g.Key).Select(g => g.FirstOrDefault()?.nazev_typ + " " + string.Join(", ", g.Select(y => y.org_j))));
                }
                catch
                {
                    return "Chyba";
                }
            }
        }

        public List<Stat> Stats
        {
            get; set;
        }

        public bool anonymni;

        public string Html
        {
            get; set;
        }

        /// <summary>
        /// Without a stats request, the id and personal number are replaced by their hash, and
        /// hashOsCis clears zp_osCis through ref when both are set. The recipient SQL filter
        /// therefore applies only when no id is given. sablony true selects typ 12 (and turns stats
        /// off), false selects typ 2, and null selects both.
        /// </summary>
        public static List<Dotaznik> GetBulletins(int? id, DateTime? k_datu, decimal? os_cis, bool? publikovane, bool vcetneStats = false, bool precteno = false, bool? sablony = false)
        {
            var bulletin = new List<Dotaznik>();
            vcetneStats = sablony.HasValue && sablony.Value ? false : vcetneStats;
            decimal? zp_osCis;
            string osCisHash = null;
            zp_osCis = os_cis;
            if (!vcetneStats)
            {
                osCisHash = hashOsCis(ref zp_osCis, id);
            }
            string sql = "SELECT b.id, b.datum_od, b.datum_do, b.publikovat, b.nadpis, b.telo, b.id_telo, b.id_image, a.typ_org_j, a.org_j"
                + (vcetneStats ? ", s.id AS stat_id, s.os_cislo, s.zobrazeno, s.precteno " : ", s.os_cis_hash, s.os_cislo ")
                + "FROM bulletin b "
                + "LEFT OUTER JOIN bulletin_adr a ON a.id_bull = b.id "
                + "LEFT OUTER JOIN bulletin_stats s ON s.id_bull = b.id "
                + "WHERE 1=1 "
                + (!id.HasValue ? "" : "AND b.id = @id ")
                + (!k_datu.HasValue ? "" : "AND b.datum_od <= @k_datu AND ( b.datum_do >= @k_datu OR b.datum_do IS NULL ) ")
                + (zp_osCis.HasValue ? "AND " + Adresat.GetSQLCondicion(zp_osCis.Value, "a") + " " : "")
                + (sablony.HasValue ? (sablony.Value ? " AND b.typ='12'" : " AND b.typ='2'") : " AND (b.typ='12' OR b.typ='2')")
                ;

            ParametryPrikazu parametry =
            [
                new VelmeZo("id", id, 0, DbType.Int32),
                new VelmeZo("os_cislo", zp_osCis, null, DbType.Decimal),
                new VelmeZo("k_datu", k_datu, DateTime.Now.Date, DbType.DateTime),
                new VelmeZo("hash", osCisHash, null, DbType.String)
            ];
            // The left joins return one row per recipient and stats pair, so a questionnaire can
            // appear many times here.
            var data = SqlPrikaz.ExecuteCommand(sql, true, ref parametry).ToList<Dotaznik>();

            List<Dotaznik> filteredData = new List<Dotaznik>();

            var vynechane = new List<int>();

            // A questionnaire is skipped when any of its rows shows an answer by this person. That
            // is either an anonymous row whose hash equals this person's hash, or a named row with
            // their number and no hash. This matches the two forms that SaveOdpovedi writes.
            foreach (var dotaznik in data)
            {
                zp_osCis = os_cis;
                if ((dotaznik.os_cis_hash == hashOsCis(ref zp_osCis, dotaznik.id)
                     && dotaznik.os_cislo == null)
                    || (dotaznik.os_cislo == os_cis
                        && dotaznik.os_cis_hash == null
                        && os_cis != null))
                {
                    vynechane.Add(dotaznik.id.Value);
                }
            }

            foreach (var dotaznik in data)
            {
                if (!vynechane.Contains(dotaznik.id.Value))
                {
                    filteredData.Add(dotaznik);
                }
            }

            // When Globals.Zastupovany is above zero, no rows are grouped and an empty list is
            // returned.
            if (Globals.Zastupovany <= 0)
            {
                // Groups are ordered newest datum_od first, then by id descending. Scalar fields
                // come from the group's first row, because they repeat on every joined row.
                bulletin = filteredData
                    .GroupBy(r => r.id) //Group data by id
                    .OrderByDescending(g => g.FirstOrDefault()?.datum_od)
                    .ThenByDescending(g => g.Key)
                    .Select(g =>
                    {
                        var b = new Dotaznik();

                        b.id = g.Key;
                        b.datum_od = g.FirstOrDefault()?.datum_od;
                        b.datum_do = g.FirstOrDefault()?.datum_do;
                        b.publikovat = g.FirstOrDefault()?.publikovat ?? 0;
                        b.nadpis = g.FirstOrDefault()?.nadpis;
                        b.telo = g.FirstOrDefault()?.telo;
                        b.id_telo = g.FirstOrDefault()?.id_telo;
                        b.id_image = g.FirstOrDefault()?.id_image;
                        b.ImageUrl = InfoBlob.InfoBlob.GetBlobHtmlUrl(new InfoBlob.InfoBlob.BlobResourceParameters { id = g.FirstOrDefault()?.id_image, typ = InfoBlob.InfoBlob.BlobResourceType.Image, MaxHeight = 107 });

                        // The (type, unit) pairs are made distinct because the stats join repeats
                        // each recipient once per stats row.
                        b.Adresats = g.ToList().FindAll(y => y.typ_org_j.HasValue).Select(x =>
                            new
                            {
                                t = x.typ_org_j,
                                o = x.org_j
                            }).Distinct().Select(x => new Adresat((Adresat.TypOrgJ)x.t.Value, x.o)).OrderByDescending(x => x.typ_org_j).ToList();

                        // stat_id is selected only when vcetneStats is true, so Stats stays empty
                        // otherwise. Anonymous-type equality removes the duplicates that the
                        // recipient join creates.
                        b.Stats = g.ToList().FindAll(y => y.stat_id.HasValue).Select(x =>
                            new
                            {
                                i = x.stat_id,
                                ib = x.id,
                                oc = x.os_cislo,
                                hoc = x.os_cis_hash,
                                z = x.zobrazeno,
                                pr = x.precteno
                            }).Distinct().Select(x => new Stat { id = x.i, id_bull = x.ib, os_cislo = x.oc, os_cis_hash = x.hoc, zobrazeno = x.z, precteno = x.pr }).ToList();

                        return b;
                    })
                    .ToList();
            }

            return bulletin;
        }

        /// <summary>
        /// Returns the ids of typ 2 questionnaires that are valid on k_datu, or of all typ 2 when
        /// k_datu is null. The id column must read back as int, or the cast fails.
        /// </summary>
        public static List<int> GetBullIDs(DateTime? k_datu)
        {
            string sql = "select id from bulletin where typ = '2' "
                + (!k_datu.HasValue ? "" : "AND datum_od <= @k_datu AND ( datum_do >= @k_datu OR datum_do IS NULL ) ")
                + " AND typ='2'";

            ParametryPrikazu parametry =
            [
                new VelmeZo("k_datu", k_datu, DateTime.Now.Date, DbType.DateTime)
            ];
            DataTable data = SqlPrikaz.ExecuteCommand(sql, true, ref parametry);
            List<int> bullIDs = new List<int>();
            foreach (DataRow dataRow in data.Rows)
            {
                bullIDs.Add((int)dataRow[0]);
            }

            return bullIDs;
        }

        public bool Publikovano = true;

        /// <summary>
        /// Inserts when id is null and stores the new serial in id, otherwise updates by id. A
        /// missing datum_od is saved as today. Returns the id, or -1 if it is still null.
        /// </summary>
        public int Save()
        {
            ParametryPrikazu parametry =
            [
                new VelmeZo("id", System.Data.DbType.Int32, this.id),
                new VelmeZo("datum_od", DbType.DateTime, this.datum_od ?? DateTime.Now.Date),
                new VelmeZo("datum_do", DbType.DateTime, this.datum_do),
                new VelmeZo("publikovat", DbType.Int16, this.publikovat),
                new VelmeZo("nadpis", DbType.String, this.nadpis),
                new VelmeZo("telo", DbType.String, this.telo),
                new VelmeZo("id_telo", DbType.Int32, this.id_telo),
                new VelmeZo("id_image", DbType.Int32, this.id_image),
                new VelmeZo("typ", DbType.Int16, this.typ)
            ];
            if (this.id == null)
            {
                string sql = "INSERT INTO bulletin(id, datum_od, datum_do, publikovat, nadpis, telo, id_telo, id_image,typ) VALUES({0}, @datum_od, @datum_do, @publikovat, @nadpis, @telo, @id_telo, @id_image, @typ)";
                id = SqlPrikaz.InsertWithSerial(sql, "bulletin", "id", ref parametry);
            }
            else
            {
                SqlPrikaz.ExecuteNonQuery("UPDATE bulletin SET datum_od = @datum_od, datum_do = @datum_do, publikovat = @publikovat, nadpis = @nadpis, telo = @telo, id_telo = @id_telo, id_image = @id_image, typ=@typ WHERE id = @id", ref parametry);
            }

            return id ?? -1;
        }

        /// <summary>
        /// Writes the JSON as UTF-16 bytes to a blob of kind 86. An empty or null string stores no
        /// data. id_telo is passed by ref so that a new blob id is kept on the object. LoadJson
        /// must decode with the same encoding.
        /// </summary>
        public int? SaveJson(string json)
        {
            int? id_b = this.id_telo;
            Data.SqlPrikaz.SaveByteToInfoBlob(ref id_b, this.os_cislo, null, 86, null, null, string.IsNullOrEmpty(json) ? null : Encoding.Unicode.GetBytes(json), true, Encoding.Unicode.CodePage, 1, "json", true);
            this.id_telo = id_b;
            return id_b;
        }

        /// <summary>
        /// Removes every read and answer record of the questionnaire, for all respondents.
        /// </summary>
        public static void PromazOdpovedi(int id)
        {
            SqlPrikaz.ExecuteNonQuery("delete from bulletin_stats where id_bull=" + id.ToString());
        }

        /// <summary>
        /// Html is changed only when a body blob exists. Otherwise the previous value, possibly
        /// null, is returned.
        /// </summary>
        public string LoadJson()
        {
            if (this.id_telo != null)
            {
                this.Html = Encoding.Unicode.GetString(Data.SqlPrikaz.LoadByteFromInfoBlob((int)this.id_telo) ?? []);
            }
            return this.Html;
        }

        public byte[] LoadHtmlByte()
        {
            byte[] bd = [];
            if (this.id_telo != null)
            {
                bd = Data.SqlPrikaz.LoadByteFromInfoBlob((int)this.id_telo) ?? [];
            }
            return bd;
        }

        /// <summary>
        /// The answer blob was encrypted by SaveOdpovedi, so it is decrypted here. A missing blob
        /// becomes an empty array before decryption.
        /// </summary>
        public static string LoadOdpovedi(int id_odpov)
        {
            return HashAndCrypto.DecryptToString(Data.SqlPrikaz.LoadByteFromInfoBlob(id_odpov) ?? []);
        }

        public static int SaveOdpovedi(string json, int id, bool anonym)
        {
            return SaveOdpovedi(json, id, Globals.OsCislo, anonym);
        }

        /// <summary>
        /// For an anonymous answer, the answer blob is stored without the personal number.
        /// </summary>
        public static int SaveOdpovedi(string aJson, int aId, decimal aOsCislo, bool aAnonymni)
        {
            int? bulletinid;
            bulletinid = null;
            decimal? osCislo = aOsCislo;
            string hashOC = null;

            if (aAnonymni)
            {
                osCislo = null;
            }

            Data.SqlPrikaz.SaveByteToInfoBlob(ref bulletinid, osCislo, null, 86, null, null, string.IsNullOrEmpty(aJson) ? null : HashAndCrypto.EncryptToByte(aJson), true, Encoding.Unicode.CodePage, 1, "json", true);

            // The number is restored only to be hashed. hashOsCis then nulls osCislo, so an
            // anonymous stats row carries only the hash and a named one only the number.
            osCislo = aOsCislo;
            if (aAnonymni)
            {
                hashOC = hashOsCis(ref osCislo, aId);
            }

            ParametryPrikazu parametry =
            [
                new VelmeZo("id", System.Data.DbType.Int32, aId),
                new VelmeZo("today", System.Data.DbType.DateTime, DateTime.Now),
                new VelmeZo("osCislo", System.Data.DbType.Decimal, osCislo),
                new VelmeZo("hash", System.Data.DbType.String, hashOC)
            ];
            // First marks an existing unread stats row as answered. With a null @hash the hash
            // comparison matches nothing in SQL, so named answers match on os_cislo alone.
            int i = Data.SqlPrikaz.ExecuteNonQuery("UPDATE bulletin_stats SET precteno=@today, id_odpovedi=" + bulletinid.ToString() +
                                  " WHERE id_bull IN (@id) AND precteno IS NULL AND (os_cislo=@osCislo OR os_cis_hash=@hash)", ref parametry, true);
            if (i > 0)
            {
                return i;
            }

            // If no row was updated, a new stats row is created with shown and read both set to
            // now. Returns the update count or the insert result, or -1 when both are zero or
            // less.
            i = Data.SqlPrikaz.InsertWithSerial("INSERT INTO bulletin_stats(id, id_bull, os_cislo, zobrazeno, precteno,id_odpovedi, os_cis_hash) VALUES({0}, @id, @osCislo, @today, @today," + bulletinid.ToString() + ", @hash)",
                                                "bulletin_stats", "id", ref parametry, true);
            if (i > 0)
            {
                return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the literal "null" when either value is missing, and leaves os_cis untouched in
        /// that case. Otherwise it hashes id + number + id + a fixed suffix with SHA-256, keeps the
        /// first 32 characters and clears os_cis through ref. For example, id 5 and number 1234
        /// hash "512345" followed by the suffix.
        /// </summary>
        public static string hashOsCis(ref decimal? os_cis, int? id)
        {
            if (os_cis == null || id == null)
            {
                return "null";
            }

            string os_cisstr = os_cis != null ? os_cis.ToString() : "";
            string idstr = id != null ? id.ToString() : "";

            string vysledek = HashAndCrypto.GetHash(idstr + os_cisstr + idstr + "HASH_SALT_PLACEHOLDER", HashAndCrypto.HashType.SHA256);
            os_cis = null;

            return vysledek.Substring(0, 32);
        }

        /// <summary>
        /// Replaces the recipient list: every stored recipient is deleted before the current
        /// Adresats are inserted.
        /// </summary>
        public void SaveAdresats()
        {
            ParametryPrikazu parametry =
            [
                new VelmeZo("id_bull", System.Data.DbType.Int32, this.id)
            ];
            SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin_adr WHERE id_bull = @id_bull", ref parametry);

            this.PridejAdresaty();
        }

        public void PridejAdresaty()
        {
            if (this.Adresats != null)
            {
                foreach (Adresat adresat in this.Adresats)
                {
                    // A failed insert for one recipient is swallowed, and the loop continues with
                    // the next.
                    try
                    {
                        ParametryPrikazu parametry =
                        [
                            new VelmeZo("id_bull", System.Data.DbType.Int32, this.id),
                            new VelmeZo("typ_org_j", System.Data.DbType.Int16, (short)adresat.typ_org_j),
                            new VelmeZo("org_j", System.Data.DbType.String, adresat.org_j)
                        ];
                        SqlPrikaz.InsertWithSerial("INSERT INTO bulletin_adr(id, id_bull, typ_org_j, org_j) VALUES({0}, @id_bull, @typ_org_j, @org_j)", "bulletin_adr", "id", ref parametry);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public List<Adresat> GetAdresats()
        {
            ParametryPrikazu parametry =
            [
                new VelmeZo("id", System.Data.DbType.Int32, this.id)
            ];
            return SqlPrikaz.ExecuteCommand("SELECT * FROM bulletin_adr WHERE id_bull = @id", true, ref parametry).ToList<Adresat>();
        }

        /// <summary>
        /// Returns the number of blobs removed (body kind 86, image kind 87) plus all deleted rows.
        /// Recipient and stats rows are removed before the bulletin row.
        /// </summary>
        public int Delete()
        {
            int cnt = 0;

            if (this.id_telo != null)
            {
                cnt++;
                InfoBlob.InfoBlob.Delete(86, (int)this.id_telo);
            }

            if (this.id_image != null)
            {
                cnt++;
                InfoBlob.InfoBlob.Delete(87, (int)this.id_image);
            }

            ParametryPrikazu parametry =
            [
                new VelmeZo("id", System.Data.DbType.Int32, this.id)
            ];
            cnt += SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin_adr WHERE id_bull = @id", ref parametry);
            cnt += SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin_stats WHERE id_bull = @id", ref parametry);
            cnt += SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin WHERE id = @id", ref parametry);

            return cnt;
        }

        /// <summary>
        /// Looks the questionnaire up with default filters, so only typ 2 is found, and nothing is
        /// found while Globals.Zastupovany is above zero. Returns 0 when nothing is found.
        /// </summary>
        public static int DeleteBulletin(int id)
        {
            Dotaznik ln = Dotaznik.GetBulletins(id, null, null, null).FirstOrDefault();

            if (ln != null)
            {
                return ln.Delete();
            }

            return 0;
        }
    }
}
