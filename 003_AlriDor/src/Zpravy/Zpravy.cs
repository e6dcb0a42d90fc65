/*
 * Reads and writes the message queue: the zpravy rows, their attachments in zpr_prilohy, and the
 * bodies and attachment contents in info_blob. ZpravyList builds one filtered SELECT, maps each
 * row into a Zprava, and only after the reader is closed loads bodies and attachments on request.
 * The Insert overloads validate and normalise the time window, store the body as an encoded blob,
 * and insert the row with a serial id. The mail overload fans a MailMessage out into one row per
 * recipient, each with its own attachment blobs. UpdateOdeslano, Delete and the InsertPriloha
 * variants then act on those message ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Funkce;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Fronta zpráv (tabulka zpravy, přílohy v zpr_prilohy, těla a obsahy příloh v info_blob).
    /// Zprávy zapisuje portál i notifikace, odesílá je aplikační server.
    /// </summary>
    public class Zpravy
    {
        // Použití info_blob pro tělo zprávy (jako Zprava.Save) a pro obsah přílohy.
        private const short POUZITI_TELO = 45;
        /// <summary>
        /// This is the blob usage given to attachment content that is saved from bytes in
        /// InsertPriloha.
        /// </summary>
        private const short POUZITI_PRILOHA = 46;

        /// <summary>
        /// Only the public constructor fills this, so after the protected constructor ListZprav
        /// returns null.
        /// </summary>
        private List<Zprava> _list;

        protected Zpravy()
        {
        }

        /// <summary>
        /// Načte zprávy podle zadaných kritérií (viz ZpravyList).
        /// </summary>
        public Zpravy(int? aId, int? aReId, int? aNotifikaceId, string aTypy, string aStavy, string aPokus, short? aStorno,
            string aAdresa, decimal? aOdesilatel, short? aGrupa, short? aOdeslano, bool aVcetneTela, bool aVcetnePriloh, DateTime? aOdKdy)
        {
            // The arguments are rearranged into ZpravyList's order, in which the body and
            // attachment flags come before aGrupa, aOdeslano and aOdKdy.
            _list = ZpravyList(aId, aReId, aNotifikaceId, aTypy, aStavy, aPokus, aStorno, aAdresa, aOdesilatel, aVcetneTela, aVcetnePriloh, aGrupa, aOdeslano, aOdKdy);
        }

        public List<Zprava> ListZprav
        {
            get { return _list; }
        }

        #region výběr
        /// <summary>
        /// Seznam zpráv. Null kritérium neomezuje.
        /// </summary>
        /// <param name="aTypy">Typy zpráv, např. "1, 2".</param>
        /// <param name="aStavy">Stavy zpráv, např. "1,2,3,4,5".</param>
        /// <param name="aPokus">Podmínka na zbývající pokusy, např. ">0".</param>
        /// <param name="aOdeslano">Kladné = jen odeslané, záporné = jen neodeslané, 0 = všechny.</param>
        /// <param name="aOdKdy">Jen zprávy platné v tento den (datum_od..datum_do), jako je vybírá ASZpravy.GetZpravyId.</param>
        public static List<Zprava> ZpravyList(int? aId, int? aReId, int? aNotifikaceId, string aTypy, string aStavy, string aPokus, short? aStorno,
            string aAdresa = null, decimal? aOdesilatel = null, bool aVcetneTela = false, bool aVcetnePriloh = false, short? aGrupa = null,
            short? aOdeslano = null, DateTime? aOdKdy = null)
        {
            ParametryPrikazu par = new ParametryPrikazu();
            // "WHERE 1 = 1" lets every filter simply append " AND ...". The pocet_priloh subquery
            // lets attachments be fetched later only for messages that actually have some.
            string sql = "SELECT z.id, z.re_id, z.notif_id, z.typ, z.odesilatel, z.adresa, z.predmet, z.telo, z.kodovani, z.datum_od, z.datum_do, " +
                "z.cas_od, z.cas_do, z.priorita, z.grupa, z.stav, z.pokus, z.storno, z.vlozeno, z.nedoruceno, z.odeslano, z.doruceno, z.crypto, " +
                "z.cert_name, z.chyba, z.info, z.heslo, z.id_pozadavku, (SELECT COUNT(*) FROM zpr_prilohy p WHERE p.id_zpravy = z.id) AS pocet_priloh " +
                "FROM zpravy z WHERE 1 = 1";
            if (aId != null) { sql += " AND z.id = @id"; par.Add("id", aId.Value); }
            if (aReId != null) { sql += " AND z.re_id = @re_id"; par.Add("re_id", aReId.Value); }
            if (aNotifikaceId != null) { sql += " AND z.notif_id = @notif_id"; par.Add("notif_id", aNotifikaceId.Value); }
            // These two filters are put directly into the SQL text, but _inList keeps only runs of
            // digits.
            sql += _inList("z.typ", aTypy);
            sql += _inList("z.stav", aStavy);
            if (!string.IsNullOrEmpty(aPokus))
            {
                // The operator and the number are checked by the pattern and then put into the SQL
                // literally. For example, ">0" becomes " AND z.pokus > 0", while any text the
                // pattern rejects throws ArgumentException before a query runs.
                Match m = Regex.Match(aPokus.Trim(), @"^(<=|>=|<>|=|<|>)\s*(\d+)$");
                if (!m.Success)
                    throw new ArgumentException("Neplatná podmínka pro počet pokusů.", "aPokus");
                sql += " AND z.pokus " + m.Groups[1].Value + " " + m.Groups[2].Value;
            }
            if (aStorno != null) { sql += " AND z.storno = @storno"; par.Add("storno", aStorno.Value); }
            if (aAdresa != null) { sql += " AND z.adresa = @adresa"; par.Add("adresa", aAdresa); }
            if (aOdesilatel != null) { sql += " AND z.odesilatel = @odesilatel"; par.Add("odesilatel", aOdesilatel.Value); }
            if (aGrupa != null) { sql += " AND z.grupa = @grupa"; par.Add("grupa", aGrupa.Value); }
            // A null aOdeslano compares false both ways, so it adds no condition, just like 0.
            if (aOdeslano > 0) sql += " AND z.odeslano IS NOT NULL";
            if (aOdeslano < 0) sql += " AND z.odeslano IS NULL";
            // Both bounds use the date part only, and a missing bound passes. For example, a
            // message with datum_od today and no datum_do is included for aOdKdy today at any
            // hour.
            if (aOdKdy != null) { sql += " AND (z.datum_od <= @den_od OR z.datum_od IS NULL) AND (z.datum_do >= @den_do OR z.datum_do IS NULL)"; par.Add("den_od", aOdKdy.Value.Date); par.Add("den_do", aOdKdy.Value.Date); }
            // Higher priority comes first, and within one priority older (lower) ids come first.
            sql += " ORDER BY z.priorita DESC, z.id";

            List<Zprava> list = new List<Zprava>();
            using (IDataReader r = SqlPrikaz.ExecuteReader(sql, ref par))
            {
                while (r.Read())
                {
                    Zprava z = new Zprava();
                    // A missing id reads as 0, while re_id and notif_id stay null when empty.
                    z._id = GetNullOrData.GetInt32(r, "id", 0);
                    z._re_id = GetNullOrData.GetInt32(r, "re_id");
                    z._notif_id = GetNullOrData.GetInt32(r, "notif_id");
                    z.Typ = (Zprava.TypZpravy)GetNullOrData.GetInt16(r, "typ", 0);
                    z.Odesilatel = GetNullOrData.GetDecimal(r, "odesilatel");
                    z.Adresa = GetNullOrData.GetString(r, "adresa", true);
                    z.Predmet = GetNullOrData.GetString(r, "predmet", true);
                    z._telo_id_blobu = GetNullOrData.GetInt32(r, "telo");
                    // The stored encoding name is turned back into an Encoding, and unknown or
                    // empty names fall back to UTF-8.
                    z._kodovani = _encoding(GetNullOrData.GetString(r, "kodovani", true));
                    z.Datum_od = GetNullOrData.GetDateTime(r, "datum_od");
                    z.Datum_do = GetNullOrData.GetDateTime(r, "datum_do");
                    // Times are stored as six-character strings, which are read back into DateTime
                    // values.
                    z.Cas_od = GetNullOrData.GetDateTimeFromString6(r, "cas_od");
                    z.Cas_do = GetNullOrData.GetDateTimeFromString6(r, "cas_do");
                    z.Priorita = GetNullOrData.GetInt16(r, "priorita", 0);
                    z.Grupa = GetNullOrData.GetInt16(r, "grupa", 0);
                    z._stav = GetNullOrData.GetInt16(r, "stav", 0);
                    z._pokus = GetNullOrData.GetInt16(r, "pokus", 0);
                    z.Storno = GetNullOrData.GetInt16(r, "storno", 0) != 0;
                    // These timestamps are stored as 17-character strings.
                    z._vlozeno = GetNullOrData.GetDateTimeFromString17(r[ "vlozeno"]);
                    z._nedoruceno = GetNullOrData.GetDateTimeFromString17(r["nedoruceno"]);
                    z._odeslano = GetNullOrData.GetDateTimeFromString17(r["odeslano"]);
                    z._doruceno = GetNullOrData.GetDateTimeFromString17(r["doruceno"]);
                    z.Crypto_type = GetNullOrData.GetInt16(r, "crypto", 0);
                    z.Certifikat = GetNullOrData.GetString(r, "cert_name", true);
                    z._chyba = GetNullOrData.GetString(r, "chyba", true);
                    z.Info = GetNullOrData.GetString(r, "info", true);
                    z.Priloha_Heslo = GetNullOrData.GetString(r, "heslo", true);
                    z.IdPozadavku = GetNullOrData.GetInt32(r, "id_pozadavku");
                    z._pocet_priloh = (short)GetNullOrData.GetInt32(r, "pocet_priloh", 0);
                    list.Add(z);
                }
            }
            // Bodies and attachments are loaded in a second pass, after the reader has been
            // disposed, so that no further command runs while it is still open.
            foreach (Zprava z in list)
            {
                if (aVcetneTela && z._telo_id_blobu != null)
                    z.Telo = SqlPrikaz.LoadByteFromInfoBlob(z._telo_id_blobu.Value);
                // Attachments are queried only when the counted pocet_priloh was positive.
                if (aVcetnePriloh && z.Pocet_priloh > 0)
                    z.Prilohy = _prilohy(z.Id);
            }
            return list;
        }

        private static List<Priloha> _prilohy(int idZpravy)
        {
            List<Priloha> list = new List<Priloha>();
            ParametryPrikazu par = new ParametryPrikazu() { { "id", idZpravy } };
            // The typ column holds the name that InsertPriloha stored, and it is passed to Priloha
            // along with the blob id.
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT poradi, id_blob, typ FROM zpr_prilohy WHERE id_zpravy = @id ORDER BY poradi", ref par))
            {
                while (r.Read())
                {
                    Priloha p = new Priloha(GetNullOrData.GetInt32(r, "id_blob", 0), GetNullOrData.GetString(r, "typ", true));
                    p._id_zpravy = idZpravy;
                    p._poradi = GetNullOrData.GetInt16(r, "poradi");
                    list.Add(p);
                }
            }
            return list;
        }

        // Seznam čísel ("1, 2;3") jako podmínka IN; jiný text než čísla se nepřipouští.
        private static string _inList(string sloupec, string cisla)
        {
            if (string.IsNullOrEmpty(cisla))
                return "";
            // Only runs of digits, with an optional minus sign, are kept. "1, 2;3" gives " AND
            // z.typ IN (1, 2, 3)", while text without any digits adds no condition at all rather
            // than an empty set.
            List<string> hodnoty = Regex.Matches(cisla, @"-?\d+").Cast<Match>().Select(m => m.Value).ToList();
            return hodnoty.Count == 0 ? "" : " AND " + sloupec + " IN (" + string.Join(", ", hodnoty) + ")";
        }
        #endregion

        #region zápis
        /// <summary>
        /// Vloží zprávu do fronty. Vrací ID zprávy, při chybě -1 a důvod přidá do err_msg.
        /// </summary>
        /// <param name="stav">Počet pokusů o odeslání.</param>
        /// <param name="nazev_kod">Kódování těla (např. "UTF8").</param>
        /// <param name="info">Informace ke zprávě (sloupec info).</param>
        /// <param name="heslo_prilohy">Heslo, kterým jsou chráněny přílohy.</param>
        public static int Insert(decimal? id_notif, Zprava.TypZpravy typ, string adresa, decimal? os_cislo, string predmet, string text_zpravy,
            DateTime? datum_od, DateTime? datum_do, string cas_od, string cas_do, short? priorita, short? grupa, short? stav, string nazev_kod,
            string rozsireni_aplikace, string rozsireni_komponenta, string info, string heslo_prilohy, int? id_pozadavku, ref string err_msg)
        {
            try
            {
                // IsTime also rewrites the value to hhmmss, so "8:30" is stored as "083000". A bad
                // value returns -1 before anything is written.
                if (!IsTime(ref cas_od))
                {
                    err_msg += "Cas_od není v platném formátu hh:mm:ss nebo hhmmss";
                    return -1;
                }
                if (!IsTime(ref cas_do))
                {
                    err_msg += "Cas_do není v platném formátu hh:mm:ss nebo hhmmss";
                    return -1;
                }
                Encoding enc = _encoding(nazev_kod);
                int? id_telo = null;
                // The body blob is written before the message row. A null text leaves telo null,
                // and the blob records the encoding's code page.
                if (text_zpravy != null)
                    SqlPrikaz.SaveByteToInfoBlob(ref id_telo, null, null, POUZITI_TELO, null, null, enc.GetBytes(text_zpravy), true, enc.CodePage, 1, null, false);

                // The {0} slot for the id is left in the text for InsertWithSerial, which is given
                // the table name and the key column. A new row always gets stav 1, storno 0 and
                // crypto 0, and the stav argument goes into pokus.
                string sql = "INSERT INTO zpravy (id, notif_id, typ, odesilatel, adresa, predmet, telo, kodovani, datum_od, datum_do, cas_od, cas_do, " +
                    "priorita, grupa, stav, pokus, storno, vlozeno, crypto, info, heslo, id_pozadavku) VALUES ({0}, @notif_id, @typ, @odesilatel, @adresa, " +
                    "@predmet, @telo, @kodovani, @datum_od, @datum_do, @cas_od, @cas_do, @priorita, @grupa, 1, @pokus, 0, @vlozeno, 0, @info, @heslo, @id_pozadavku)";
                ParametryPrikazu par = new ParametryPrikazu() {
                    { "notif_id", id_notif == null ? (int?)null : (int)id_notif.Value, DbType.Int32 },
                    { "typ", (short)typ, DbType.Int16 },
                    { "odesilatel", os_cislo, DbType.Decimal },
                    { "adresa", _left(adresa, 80), DbType.String },
                    { "predmet", _left(predmet, 80), DbType.String },
                    { "telo", id_telo, DbType.Int32 },
                    { "kodovani", enc.WebName, DbType.String },
                    { "datum_od", datum_od, DbType.DateTime },
                    { "datum_do", datum_do, DbType.DateTime },
                    { "cas_od", cas_od, DbType.String },
                    { "cas_do", cas_do, DbType.String },
                    { "priorita", priorita ?? 0, DbType.Int16 },
                    { "grupa", grupa ?? 0, DbType.Int16 },
                    { "pokus", stav ?? 0, DbType.Int16 },
                    { "vlozeno", F_DateTime.DateTimeToString17(DateTime.Now), DbType.String },
                    { "info", info, DbType.String },
                    { "heslo", heslo_prilohy, DbType.String },
                    { "id_pozadavku", id_pozadavku, DbType.Int32 }
                };
                // The new serial id is returned.
                return SqlPrikaz.InsertWithSerial(sql, "zpravy", "id", ref par, false);
            }
            catch (Exception ex)
            {
                err_msg += ex.Message;
                OLENotifikace.PutToLog(ex, true);
                return -1;
            }
        }

        /// <summary>
        /// Vloží zprávu do fronty (bez ID požadavku); rozsireni_uzivatel se ukládá jako info,
        /// rozsireni_zapis jako heslo příloh.
        /// </summary>
        public static int Insert(decimal? id_notif, Zprava.TypZpravy typ, string adresa, decimal? os_cislo, string predmet, string text_zpravy,
            DateTime? datum_od, DateTime? datum_do, string cas_od, string cas_do, short? priorita, short? grupa, short? stav, string nazev_kod,
            string rozsireni_aplikace, string rozsireni_komponenta, string rozsireni_uzivatel, string rozsireni_zapis, ref string err_msg)
        {
            // The same call is made with rozsireni_uzivatel as info, rozsireni_zapis as the
            // attachment password and no request id.
            return Insert(id_notif, typ, adresa, os_cislo, predmet, text_zpravy, datum_od, datum_do, cas_od, cas_do, priorita, grupa, stav, nazev_kod,
                rozsireni_aplikace, rozsireni_komponenta, rozsireni_uzivatel, rozsireni_zapis, null, ref err_msg);
        }

        /// <summary>
        /// Vloží zprávu s přílohami uloženými v info_blob. jsonPrilohy je pole objektů s názvem a
        /// ID blobu, např. [{"nazev": "a.pdf", "id": 12}]. Vrací true, když se vše zapsalo.
        /// </summary>
        public static bool InsertSPrilohami(decimal? id_notif, short typ, string adresa, decimal? os_cislo, string predmet, string text_zpravy,
            DateTime? datum_od, DateTime? datum_do, string cas_od, string cas_do, short? priorita, short? grupa, short? stav, string nazev_kod,
            string rozsireni_aplikace, string rozsireni_komponenta, string info, string heslo_prilohy, string jsonPrilohy, ref string err_msg)
        {
            // A local error variable lets the check below look only at errors from this insert and
            // not at text already in err_msg.
            string chyba = null;
            int id = Insert(id_notif, (Zprava.TypZpravy)typ, adresa, os_cislo, predmet, text_zpravy, datum_od, datum_do, cas_od, cas_do, priorita, grupa, stav,
                nazev_kod, rozsireni_aplikace, rozsireni_komponenta, info, heslo_prilohy, null, ref chyba);
            // Any error text counts as a failure even if an id was returned, and no attachments
            // are added in that case.
            if (id <= 0 || !string.IsNullOrEmpty(chyba))
            {
                err_msg += chyba;
                return false;
            }
            try
            {
                // Attachments are appended in array order, so their poradi goes 1, 2, and so on.
                // If an element fails, the message row and the attachments before it remain, and
                // the method returns false.
                foreach (Newtonsoft.Json.Linq.JToken p in Newtonsoft.Json.Linq.JArray.Parse(jsonPrilohy))
                    InsertPriloha(id, (int)p["id"], (string)p["nazev"]);
            }
            catch (Exception ex)
            {
                err_msg += ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zapíše email do fronty, jednu zprávu za každého adresáta (To, Cc, Bcc), i s přílohami.
        /// jenZaznam = email odesílá volající sám: zpráva má 0 pokusů, aplikační server ji tedy
        /// neodešle, a výsledek zapíše UpdateOdeslano. Jinak ji odešle aplikační server.
        /// </summary>
        public static List<int> Insert(TMailMessage mail, ref string chyba, bool jenZaznam)
        {
            List<int> ids = new List<int>();
            System.Net.Mail.MailMessage msg = mail.Message;
            // Without a body encoding UTF-8 is used, both to read an alternate view and to encode
            // the stored body.
            Encoding enc = msg.BodyEncoding ?? Encoding.UTF8;
            string telo = msg.Body;
            // When Body is empty, the text of the first alternate view is stored instead.
            if (string.IsNullOrEmpty(telo) && msg.AlternateViews.Count > 0)
                telo = new StreamReader(msg.AlternateViews[0].ContentStream, enc).ReadToEnd();
            decimal? odesilatel = null;
            // A sender number is recorded only with an open database connection and a non-zero
            // OsCislo.
            if (Globals.IsDbConected && Globals.OsCislo != 0)
                odesilatel = Globals.OsCislo;
            // Recipients are taken as To, then CC, then Bcc. For example, two To and one Cc give
            // three rows, each with its own copies of every attachment.
            foreach (System.Net.Mail.MailAddress adr in msg.To.Concat(msg.CC).Concat(msg.Bcc))
            {
                string err = null;
                // The message is valid from today with no time window, priority 0 and group 0.
                // Upres_zdroje goes into info, and a request id is passed only when it is
                // positive.
                int id = Insert(null, Zprava.TypZpravy.Email, adr.Address, odesilatel, msg.Subject, telo, DateTime.Today, null, null, null,
                    0, 0, (short)(jenZaznam ? 0 : 3), enc.WebName, null, null, mail.Upres_zdroje, null, mail.IdPoz > 0 ? mail.IdPoz : (int?)null, ref err);
                // A failed recipient is skipped and its error collected, while the loop goes on
                // with the remaining recipients.
                if (!string.IsNullOrEmpty(err) || id <= 0)
                {
                    chyba += err;
                    continue;
                }
                ids.Add(id);
                foreach (System.Net.Mail.Attachment a in msg.Attachments)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The same attachment stream is read once for each recipient, so it is
                        // rewound before every copy.
                        a.ContentStream.Position = 0;
                        a.ContentStream.CopyTo(ms);
                        InsertPriloha(id, ms.ToArray(), a.Name, out int? _);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Zapíše výsledek odeslání zpráv zapsaných přes Insert(TMailMessage, ..., true).
        /// </summary>
        public static void UpdateOdeslano(List<int> ids, bool odeslan, string chyba)
        {
            // A null or empty list does nothing.
            if (ids == null || ids.Count == 0)
                return;
            foreach (int id in ids)
            {
                ParametryPrikazu par = new ParametryPrikazu() {
                    { "id", id },
                    { "cas", F_DateTime.DateTimeToString17(DateTime.Now), DbType.String },
                    { "chyba", string.IsNullOrEmpty(chyba) ? null : _left(chyba, 248), DbType.String }
                };
                // Only one of two fixed column names is chosen: odeslano on success, otherwise
                // nedoruceno. The stav is set to 0 and the error is cut to 248 characters, with
                // empty text stored as null.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpravy SET " + (odeslan ? "odeslano" : "nedoruceno") + " = @cas, stav = 0, chyba = @chyba WHERE id = @id", ref par, false);
            }
        }

        /// <summary>
        /// Smaže zprávu i s jejími přílohami.
        /// </summary>
        public static void Delete(int id)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "id", id } };
            // Attachment rows are removed before the message row. The blobs they point to are not
            // touched here.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM zpr_prilohy WHERE id_zpravy = @id", ref par, false);
            par = new ParametryPrikazu() { { "id", id } };
            SqlPrikaz.ExecuteNonQuery("DELETE FROM zpravy WHERE id = @id", ref par, false);
        }

        /// <summary>
        /// Připojí ke zprávě přílohu uloženou v info_blob. Vrací pořadí přílohy.
        /// </summary>
        public static int InsertPriloha(int idZpravy, int idBlobu, string nazev)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "id", idZpravy } };
            // The next order number is the highest existing one plus 1, and 0 stands in when there
            // is none. So the first attachment gets 1, and with 1 and 2 present the next gets 3.
            int poradi = SqlPrikaz.ExecuteScalarInt32("SELECT MAX(poradi) FROM zpr_prilohy WHERE id_zpravy = @id", par, 0) + 1;
            par = new ParametryPrikazu() {
                { "id", idZpravy }, { "poradi", (short)poradi }, { "id_blob", idBlobu }, { "typ", nazev, DbType.String }
            };
            SqlPrikaz.ExecuteNonQuery("INSERT INTO zpr_prilohy (id_zpravy, poradi, id_blob, typ) VALUES (@id, @poradi, @id_blob, @typ)", ref par, false);
            return poradi;
        }

        /// <summary>
        /// Připojí ke zprávě přílohu uloženou v info_blob; kopie = příloha dostane vlastní kopii
        /// blobu. V noveIdBlobu vrací ID použitého blobu.
        /// </summary>
        public static int InsertPriloha(int idZpravy, int idBlobu, string nazev, bool kopie, out int? noveIdBlobu)
        {
            noveIdBlobu = idBlobu;
            // A copy reads the blob's bytes and stores them as a new blob through the byte
            // overload, which replaces noveIdBlobu. Otherwise the original id is reused and
            // returned.
            if (kopie)
                return InsertPriloha(idZpravy, SqlPrikaz.LoadByteFromInfoBlob(idBlobu), nazev, out noveIdBlobu);
            return InsertPriloha(idZpravy, idBlobu, nazev);
        }

        /// <summary>
        /// Uloží obsah přílohy do info_blob a připojí ji ke zprávě. Vrací pořadí přílohy.
        /// </summary>
        public static int InsertPriloha(int idZpravy, byte[] obsah, string nazev, out int? idBlobu)
        {
            idBlobu = null;
            // The extension of the name is stored with the content, and a null name gives an empty
            // extension. The resulting blob id is then linked with the next poradi.
            SqlPrikaz.SaveByteToInfoBlob(ref idBlobu, null, null, POUZITI_PRILOHA, null, null, obsah, false, null, 1, Path.GetExtension(nazev ?? ""), false);
            return InsertPriloha(idZpravy, idBlobu.Value, nazev);
        }
        #endregion

        #region pomocné
        /// <summary>
        /// Kontrola času; null je platný (bez omezení). Přijímá hh:mm:ss, hh:mm, hhmmss a hhmm a
        /// vrací jej jako hhmmss.
        /// </summary>
        public static bool IsTime(ref string cas)
        {
            if (cas == null)
                return true;
            // The hour takes one or two digits, and the colons and seconds are optional. So "7:05"
            // becomes "070500", "123456" stays "123456", and "123" is read as 1:23 and becomes
            // "012300".
            Match m = Regex.Match(cas.Trim(), @"^(\d{1,2}):?(\d{2})(:?(\d{2}))?$");
            if (!m.Success)
                return false;
            int h = int.Parse(m.Groups[1].Value), min = int.Parse(m.Groups[2].Value);
            int s = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            // Values out of range, such as "25:00" or "12:60", are rejected and cas is left
            // unchanged.
            if (h > 23 || min > 59 || s > 59)
                return false;
            cas = string.Format("{0:D2}{1:D2}{2:D2}", h, min, s);
            return true;
        }

        /// <summary>
        /// Kontrola emailové adresy; adresu vrací oříznutou.
        /// </summary>
        public static bool IsEmailAdres(ref string email)
        {
            // Null, empty and whitespace-only input is rejected without trimming.
            if (string.IsNullOrWhiteSpace(email))
                return false;
            email = email.Trim();
            return Regex.IsMatch(email, @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
        }

        /// <summary>
        /// Pracovní email zaměstnance (telefony, druh "E-mail do práce"); null, když není.
        /// </summary>
        public static string FindEmail(decimal os_cislo)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo } };
            // The contact kind is matched case-insensitively by its prefix. When there is no row
            // the default null makes IsEmailAdres fail, so the method returns null.
            string email = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = @os_cislo AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'", par, null);
            return IsEmailAdres(ref email) ? email : null;
        }

        private static Encoding _encoding(string nazev)
        {
            // Null, empty, "UTF8", "utf-8" and "Utf8" all map to UTF-8 without a lookup.
            if (string.IsNullOrEmpty(nazev) || nazev.Replace("-", "").ToUpperInvariant() == "UTF8")
                return Encoding.UTF8;
            try
            {
                return Encoding.GetEncoding(nazev);
            }
            catch (ArgumentException)
            {
                // An unknown encoding name falls back to UTF-8 instead of failing the read or the
                // insert.
                return Encoding.UTF8;
            }
        }

        private static string _left(string text, int delka)
        {
            // Null passes through unchanged. For example, a 100-character subject cut to 80 keeps
            // its first 80 characters.
            return (text != null && text.Length > delka) ? text.Substring(0, delka) : text;
        }
        #endregion
    }
}
