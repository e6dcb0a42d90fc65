/*
 * Holds one notification definition in memory and moves it between the zpr_notif row, its
 * addressee rows and a display table. A new object starts with Id 0. Save inserts it through
 * Notifikace.Insert and, once a positive id comes back, writes each Adresati entry with type 0 and
 * each Vlastnici entry with type 1. An already stored object (non-zero Id) gets only an UPDATE of
 * its own columns, after its body text has been written to info_blob. Kontrola is the overridable
 * check that performs that first save, AddToDataRow flattens the object into table rows, and
 * IsInInterval and GetZpravy are static helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Společný předek notifikací (řádek zpr_notif s adresáty v zpr_notif_adr). Potomek Notif_...
    /// určuje Typ a přepisuje Kontrolu; Notifikace.getNewNotif je vytváří podle typu.
    /// </summary>
    public abstract class Notif
    {
        /// <summary>
        /// Save writes this only after a successful insert. Every save path branches on whether it
        /// is still 0.
        /// </summary>
        internal int _id;
        /// <summary>
        /// Within this class it is only read by AddToDataRow, where it fills the sql_blob column or
        /// DBNull.
        /// </summary>
        internal int? _sql_id_blobu;
        /// <summary>
        /// Passed by ref to SaveTextToInfoBlob in the update path, so it holds the id of the blob
        /// the body was stored in, and the UPDATE writes that id into the telo column.
        /// </summary>
        internal int? _telo_id_blobu;

        /// <summary>
        /// The defaults give a fresh object a period type of 0, a start time of now and empty,
        /// non-null lists. Later code still guards these members with ?? because the public setters
        /// can assign null.
        /// </summary>
        protected Notif()
        {
            Perioda_typ = new TypPeriody(0);
            Spustit = DateTime.Now;
            Sql_prikaz = new List<string>();
            Adresati = new List<Adresat>();
            Vlastnici = new List<Adresat>();
        }

        #region vlastnosti
        /// <summary>
        /// ID notifikace v zpr_notif; 0 = dosud neuložená.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// Typ notifikace (sloupec typ).
        /// </summary>
        public abstract short Typ { get; }

        /// <summary>
        /// Defaults to the runtime class name, so each descendant reports its own name unless it
        /// overrides this. AddToDataRow writes it to nazev_typu.
        /// </summary>
        public virtual string NazevTypu { get { return GetType().Name; } }

        /// <summary>
        /// Zda lze tuto notif nabízet při založení nové.
        /// </summary>
        public virtual bool Nabizet { get { return false; } }

        public string Nazev { get; set; }
        public short Typ_podminky { get; set; }
        /// <summary>
        /// The update path stores this as a 17-character string via DateTimeToString17, not as a
        /// date column.
        /// </summary>
        public DateTime Spustit { get; set; }
        public short Perioda { get; set; }
        /// <summary>
        /// Only its Hodnota goes to the database or the table, and 0 is used when the property is
        /// null.
        /// </summary>
        public TypPeriody Perioda_typ { get; set; }
        public short Svatky { get; set; }
        /// <summary>
        /// Joined with ";" into one text for both the insert and the sql_prikaz column of
        /// AddToDataRow, so an entry that itself contains ";" cannot be told apart afterwards.
        /// </summary>
        public List<string> Sql_prikaz { get; set; }
        public string Predmet { get; set; }
        public string Telo { get; set; }
        public DateTime? Datum_od { get; set; }
        public DateTime? Datum_do { get; set; }
        /// <summary>
        /// Only the time of day matters: IsInInterval compares TimeOfDay, and Save stores just a
        /// six-character time string via TimeToString6.
        /// </summary>
        public DateTime? Cas_od { get; set; }
        public DateTime? Cas_do { get; set; }
        public short Grupa { get; set; }
        public short Priorita { get; set; }
        public short Storno { get; set; }
        public short Aktivni { get; set; }
        public decimal? Os_Cislo { get; set; }
        public string ZdrojInfo { get; set; }
        public List<Adresat> Adresati { get; set; }
        public List<Adresat> Vlastnici { get; set; }
        #endregion

        /// <summary>
        /// Zda notifikace platí teď: datum v Datum_od..Datum_do a denní čas v Cas_od..Cas_do
        /// (chybějící mez neomezuje).
        /// </summary>
        public static bool IsInInterval(Notif n)
        {
            DateTime now = DateTime.Now;
            // Dates and times are checked independently. For example, with Datum_do yesterday the
            // result is false at any hour, and with Cas_od 08:00 and Cas_do 16:00 it is false at
            // 17:30 on any allowed day.
            if (n.Datum_od.HasValue && now.Date < n.Datum_od.Value.Date)
                return false;
            if (n.Datum_do.HasValue && now.Date > n.Datum_do.Value.Date)
                return false;
            if (n.Cas_od.HasValue && now.TimeOfDay < n.Cas_od.Value.TimeOfDay)
                return false;
            if (n.Cas_do.HasValue && now.TimeOfDay > n.Cas_do.Value.TimeOfDay)
                return false;
            return true;
        }

        /// <summary>
        /// Zprávy s danými ID i s tělem a přílohami, v pořadí ID.
        /// </summary>
        public static List<Zprava> GetZpravy(List<int> ids)
        {
            List<Zprava> list = new List<Zprava>();
            // A null list yields an empty result. Each id is queried on its own, with body and
            // attachments, so the result follows the order of ids, an unknown id adds nothing and
            // a repeated id adds its message twice.
            foreach (int id in ids ?? new List<int>())
                list.AddRange(Zpravy.ZpravyList(id, null, null, null, null, null, null, null, null, true, true));
            return list;
        }

        /// <summary>
        /// Základní kontrola: neuloženou notifikaci (Id 0) zapíše do databáze a vrátí v ir její ID,
        /// při chybě -1.
        /// </summary>
        public virtual void Kontrola(ref int ir)
        {
            // A notification that is already stored is left alone and ir keeps whatever the caller
            // passed in.
            if (Id != 0)
                return;
            string err = null;
            Save(ref err);
            // Any error text turns the result into -1, and otherwise ir gets the id that Save
            // assigned.
            ir = string.IsNullOrEmpty(err) ? Id : -1;
        }

        /// <summary>
        /// Uloží notifikaci: novou vloží i s adresáty a vlastníky, uloženou aktualizuje. Chyby
        /// přidává do errorMessage.
        /// </summary>
        public int Save(ref string errorMessage)
        {
            if (Id == 0)
            {
                // Both the insert and the update paths fall back to a period type of 0 when
                // Perioda_typ is null.
                string sql = Sql_prikaz == null ? null : string.Join(";", Sql_prikaz);
                int id = Notifikace.Insert(Typ, Nazev, Typ_podminky, Spustit, Perioda, (Perioda_typ ?? new TypPeriody(0)).Hodnota, Svatky,
                    sql, 0, Predmet, Telo, Datum_od, Datum_do, F_DateTime.TimeToString6(Cas_od), F_DateTime.TimeToString6(Cas_do),
                    Grupa, Priorita, Storno, Aktivni, Os_Cislo, ZdrojInfo, ref errorMessage);
                // When the insert yields no positive id, no addressees are written and Id stays 0.
                // Any reason is left in errorMessage.
                if (id <= 0)
                    return Id;
                _id = id;
                // Errors from individual addressee inserts accumulate in errorMessage but do not
                // stop the remaining ones.
                foreach (Adresat a in Adresati ?? new List<Adresat>())
                    _insertAdresat(a, 0, ref errorMessage);
                foreach (Adresat a in Vlastnici ?? new List<Adresat>())
                    _insertAdresat(a, 1, ref errorMessage);
                return Id;
            }

            // The body is trimmed before storing, and an empty body is stored as null.
            string telo = string.IsNullOrEmpty(Telo) ? null : Telo.Trim();
            SqlPrikaz.SaveTextToInfoBlob(ref _telo_id_blobu, null, null, 52, null, null, telo, true, 65001, 1, null, true);
            // Only these columns are updated. Typ, Typ_podminky, Sql_prikaz, Os_Cislo, ZdrojInfo
            // and the addressee rows keep their stored values.
            ParametryPrikazu par = new ParametryPrikazu() {
                { "id", Id, DbType.Int32 },
                { "nazev", Nazev, DbType.String },
                { "spustit", F_DateTime.DateTimeToString17(Spustit), DbType.String },
                { "perioda", Perioda, DbType.Int16 },
                { "perioda_typ", (Perioda_typ ?? new TypPeriody(0)).Hodnota, DbType.Int16 },
                { "svatky", Svatky, DbType.Int16 },
                { "datum_od", Datum_od, DbType.DateTime },
                { "datum_do", Datum_do, DbType.DateTime },
                { "cas_od", F_DateTime.TimeToString6(Cas_od), DbType.String },
                { "cas_do", F_DateTime.TimeToString6(Cas_do), DbType.String },
                { "predmet", Predmet, DbType.String },
                { "telo", _telo_id_blobu, DbType.Int32 },
                { "grupa", Grupa, DbType.Int16 },
                { "priorita", Priorita, DbType.Int16 },
                { "storno", Storno, DbType.Int16 },
                { "aktivni", Aktivni, DbType.Int16 }
            };
            try
            {
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET nazev = @nazev, spustit = @spustit, perioda = @perioda, perioda_typ = @perioda_typ, " +
                    "svatky = @svatky, datum_od = @datum_od, datum_do = @datum_do, cas_od = @cas_od, cas_do = @cas_do, predmet = @predmet, " +
                    "telo = @telo, grupa = @grupa, priorita = @priorita, storno = @storno, aktivni = @aktivni WHERE id = @id", ref par, false);
            }
            catch (Exception ex)
            {
                // A failed UPDATE is appended to the message and logged rather than thrown, and
                // the unchanged Id is still returned.
                errorMessage += ex.Message;
                OLENotifikace.PutToLog(ex, true);
            }
            return Id;
        }

        private void _insertAdresat(Adresat a, short typ, ref string errorMessage)
        {
            // The second argument is 0 for Adresati and 1 for Vlastnici. Each missing code object
            // is passed as null rather than as a default value.
            Notifikace.InsertAdresa(Id, typ, a.Oj_typ == null ? (short?)null : a.Oj_typ.Hodnota, a.Oj, a.Sql,
                a.Vztah == null ? (short?)null : a.Vztah.Hodnota, a.Cil == null ? (short?)null : a.Cil.Hodnota, a.Adres, ref errorMessage);
        }

        /// <summary>
        /// Přidá do tabulky (připravené Notifikace.AddSloupce) řádek za každého adresáta, bez
        /// adresátů jeden řádek.
        /// </summary>
        public void AddToDataRow(ref DataTable table)
        {
            // The list is copied so that adding the null placeholder never changes the object's
            // own lists.
            List<Adresat> adresati = new List<Adresat>(Adresati ?? new List<Adresat>());
            adresati.AddRange(Vlastnici ?? new List<Adresat>());
            // The single null entry makes a notification with no addressees still produce one row,
            // in which the addressee columns keep their defaults. For example, two Adresati and
            // one Vlastnik give three rows that repeat the same notification columns.
            if (adresati.Count == 0)
                adresati.Add(null);
            foreach (Adresat a in adresati)
            {
                DataRow row = table.NewRow();
                row["id"] = Id;
                row["typ"] = Typ;
                row["nazev"] = (object)Nazev ?? DBNull.Value;
                row["nazev_typu"] = NazevTypu;
                row["typ_podminky"] = Typ_podminky;
                row["spustit"] = Spustit;
                row["perioda"] = Perioda;
                row["perioda_typ"] = (Perioda_typ ?? new TypPeriody(0)).Hodnota;
                row["svatky"] = Svatky;
                row["sql_prikaz"] = Sql_prikaz == null ? (object)DBNull.Value : string.Join(";", Sql_prikaz);
                row["sql_blob"] = (object)_sql_id_blobu ?? DBNull.Value;
                row["predmet"] = (object)Predmet ?? DBNull.Value;
                row["telo"] = (object)Telo ?? DBNull.Value;
                row["telo_blob"] = (object)_telo_id_blobu ?? DBNull.Value;
                row["datum_od"] = (object)Datum_od ?? DBNull.Value;
                row["datum_do"] = (object)Datum_do ?? DBNull.Value;
                row["cas_od"] = (object)Cas_od ?? DBNull.Value;
                row["cas_do"] = (object)Cas_do ?? DBNull.Value;
                row["grupa"] = Grupa;
                row["priorita"] = Priorita;
                row["storno"] = Storno;
                row["aktivni"] = Aktivni;
                if (a != null)
                {
                    row["typ_adr"] = a.Typ;
                    // These three columns are set only when the code object exists, so otherwise
                    // they keep the table's default value rather than DBNull.
                    if (a.Oj_typ != null) row["oj_typ"] = a.Oj_typ.Hodnota;
                    row["oj"] = (object)a.Oj ?? DBNull.Value;
                    row["sql_adr"] = (object)a.Sql ?? DBNull.Value;
                    if (a.Vztah != null) row["vztah"] = a.Vztah.Hodnota;
                    if (a.Cil != null) row["cil"] = a.Cil.Hodnota;
                    row["adresa"] = (object)a.Adres ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
        }
    }
}
