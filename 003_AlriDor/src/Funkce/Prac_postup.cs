/*
 * Reads and rewrites the dated history rows in prac_postup for one employment relation (os_cislo
 * plus cislo_pom), each row holding pay and position values from platnost_od to platnost_do. The
 * Get overloads build parameterized SELECTs filtered by month or single day and copy the rows into
 * the table shaped by _createTable, and the GetValue family reads the first row of that table.
 * SynchroPomerPostup aligns that history with the current prac_pom row. It either rebuilds it
 * through _SynchroPostupPoVlozeniPPV, or splits or updates the row in force on Globals.AktObdobi
 * and copies changed columns into later rows. Its warnings collect in a static text that it clears
 * first and returns at the end.
 */
#pragma warning disable SYSLIB0014 // Obsolete

#region UsedNamespaces
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
#endregion

namespace AlriDor.Funkce
{
    /// <summary>
    /// Holds only static members and is used without creating instances, so the message text below
    /// is one value shared by every caller in the process.
    /// </summary>
    [AuthorAttribute("XY", "2010-08-11")]
    public class Prac_postup
    {
        #region Properties


        /// <summary>
        /// Raw message buffer. SynchroPomerPostup resets it to an empty string at its start, and
        /// the getter of _synchroPostupOznameni returns it unchanged.
        /// </summary>
        private static string _synchroPostupOznameniText { get; set; }
        /// <summary>
        /// Appending property: assigning a value adds it to the buffer instead of replacing it, so
        /// several warnings from one synchronization run end up together. Example: setting "A" and
        /// then "B" leaves "A\r\nB".
        /// </summary>
        private static string _synchroPostupOznameni
        {
            get  
            { 
                return _synchroPostupOznameniText;
            }
            set
            {
                // A line break is inserted only between messages, so the first message after a
                // reset starts without a leading CRLF.
                if (!string.IsNullOrEmpty(_synchroPostupOznameniText))
                {
                    _synchroPostupOznameniText += "\r\n";
                }
                // In C#, concatenating onto a null string yields just the value, so this also
                // works while the static buffer is still null before the first reset.
                _synchroPostupOznameniText += value;
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Tells whether prac_postup holds any row with a positive os_cislo. The answer is cached
        /// under the key "Prac_postup.JeAktivovan", so repeated reads within the cache lifetime
        /// skip the query.
        /// </summary>
        public static bool JeAktivovan
        {
            get
            {
                // A null result means nothing is cached under the key, which leads to a fresh
                // query; a stored value is a boxed bool.
                System.Object ao_cache = AlriDor.Data.CacheInfo.GetItemFromCache("Prac_postup.JeAktivovan");

                if(ao_cache==null)
                {
                    // A MAX over os_cislo greater than zero counts as activated. 0 is passed to
                    // ExecuteScalarDecimal as its default result, so with that default a table
                    // without rows reads as not activated.
                    bool lb_aktivovan = SqlPrikaz.ExecuteScalarDecimal("select max(os_cislo) from prac_postup", 0) > 0 ? true : false;
                    // The flag is stored with the start of tomorrow as its time argument and
                    // normal priority. A change to prac_postup during the day is not seen by this
                    // property while the entry stays cached.
                    AlriDor.Data.CacheInfo.AddItemToCache("Prac_postup.JeAktivovan",
                                                          lb_aktivovan,
                                                          System.DateTime.Today.AddDays(1),
                                                         System.Web.Caching.CacheItemPriority.Normal);
                    return lb_aktivovan;
                }
                // Unboxing cast, which works because this key is only ever filled with a bool,
                // just above.
                return (bool)ao_cache;

            }
        }
        /// <summary>
        /// Vrací záznamy o pracovním změnách z pracovního postupu
        /// </summary>
        /// <param name="os_cislo">Osobni číslo zaměstnance</param>
        /// <param name="cislo_pom">pořadové číslo pracovního poměru</param>
        /// <param name="obdobi">na jaké období se mají změny vrátit. Platné bude vždy od daného měsíce.
        /// Pokud nebude zadáno, vrátí se všechny změny</param>
        /// <returns></returns>
        public static DataTable Get(decimal os_cislo, short cislo_pom, DateTime? obdobi)
        {
            // Month mode: passes cele_obdobi = true, so a given obdobi selects every row
            // overlapping that calendar month, not only rows valid on that exact day.
            return Get(os_cislo, cislo_pom, obdobi, true);
        }
        /// <summary>
        /// Vrací záznamy o pracovním změnách z pracovního postupu
        /// </summary>
        /// <param name="os_cislo">Osobni číslo zaměstnance</param>
        /// <param name="cislo_pom">pořadové číslo pracovního poměru</param>
        /// <param name="datum">na jaké období se mají změny vrátit.
        /// Pokud nebude zadáno, vrátí se všechny změny</param>
        /// <returns></returns>
        ///<param name="cele_obdobi">Pokud je true, vrací prvky platné pro celý měsíc (Např. když je zadáno datum 15.3.2012, vrátí všechny prvky platné od 1.3.2012 do 31.3.2012.
        ///Pokud false, vrací prvky platné pro toto datum</param>
        public static DataTable Get(decimal os_cislo, short cislo_pom, DateTime? datum, bool cele_obdobi)
        {
            // Returns the rows of one relation in order of platnost_od. os_cislo and cislo_pom are
            // copied from the arguments because the query does not select them.
            DataTable table = _createTable();
            ParametryPrikazu par = new ParametryPrikazu();
            // The join with prac_pom only fetches datum_nastupu (column 17), which later clamps
            // each row's start date. The column positions in this list are the indexes read below,
            // so reordering it means changing every GetNullOrData call.
            string ls_prikaz = "SELECT PP.id_pracmist, PP.trida, PP.mzd_stup, PP.tarif, PP.os_hodn, PP.prem_cast, PP.pripl_vedeni, PP.pripl_zvlastni, PP.typ_mzdy, PP.prac_str, PP.jkz, PP.prac_kateg, PP.smena, PP.typ_kal, PP.hod_uvazek, PP.platnost_od, PP.platnost_do, R.datum_nastupu, PP.poznamka, PP.garance_castka" +
                                " FROM prac_postup PP, prac_pom R" +
                                " WHERE PP.os_cislo = " + SqlPrikaz.AddPar(os_cislo, ref par) +
                                " AND PP.cislo_pom = " + SqlPrikaz.AddPar(cislo_pom, ref par)+
                                " AND R.os_cislo=PP.os_cislo AND R.cislo_pom=PP.cislo_pom";
            // With no date, no validity filter is added and the whole history of the relation is
            // returned.
            if (datum.HasValue)
            {
                if (cele_obdobi)
                {
                    // Overlap test against the month of datum: a row qualifies when it starts no
                    // later than the month's last day and ends no earlier than its first day, or
                    // has no end. Example: for a date in mid-month, a row from the 10th to the
                    // 20th of that month qualifies, and a row that ended on the last day of the
                    // previous month does not.
                    var od = datum.Value.PrvniDen();
                    var doo = datum.Value.PosledniDen();
                    ls_prikaz += " AND PP.platnost_od <= " + SqlPrikaz.AddPar(doo, ref par) +
                                 " AND (PP.platnost_do >= " + SqlPrikaz.AddPar(od, ref par) +
                                 " OR PP.platnost_do IS NULL)";
                }
                else
                {
                    // Single-day test: the row must start on or before datum and end on or after
                    // it, or be open-ended. AddPar is called twice, giving two separate parameters
                    // with the same value.
                    ls_prikaz += " AND PP.platnost_od <= " + SqlPrikaz.AddPar(datum, ref par) +
                                 " AND (PP.platnost_do >= " + SqlPrikaz.AddPar(datum, ref par) +
                                 " OR PP.platnost_do IS NULL)";
                }
            }
            // Chronological order, so the first row of the result is the earliest record.
            ls_prikaz += " ORDER BY PP.platnost_od";
            // The using block disposes the reader even when a conversion below throws.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz, par))
            {
                while (dr.Read())
                {
                    // Rows.Add() with no values appends a row whose columns start as DBNull. Every
                    // column of _createTable is then filled below.
                    var d = table.Rows.Add();
                    d["os_cislo"] = os_cislo;
                    d["cislo_pom"] = cislo_pom;
                    d["id_pracmist"] = GetNullOrData.GetDbInt32(dr, 0);
                    d["trida"] = GetNullOrData.GetDbInt16(dr, 1);
                    d["mzd_stup"] = GetNullOrData.GetDbInt16(dr, 2);
                    // The five money columns pass 0 as the fallback for a NULL in the database,
                    // while most other columns go through the GetDb* readers.
                    d["tarif"] = GetNullOrData.GetDecimal(dr, 3, 0);
                    d["os_hodn"] = GetNullOrData.GetDecimal(dr, 4, 0);
                    d["prem_cast"] = GetNullOrData.GetDecimal(dr, 5, 0);
                    d["pripl_vedeni"] = GetNullOrData.GetDecimal(dr, 6, 0);
                    d["pripl_zvlastni"] = GetNullOrData.GetDecimal(dr, 7, 0);
                    d["typ_mzdy"] = GetNullOrData.GetDbInt16(dr, 8);
                    d["prac_str"] = GetNullOrData.GetDbString(dr, 9);
                    d["jkz"] = GetNullOrData.GetDbInt32(dr, 10);
                    d["prac_kateg"] = GetNullOrData.GetDbInt16(dr, 11);
                    d["smena"] = GetNullOrData.GetDbInt16(dr, 12);
                    d["typ_kal"] = GetNullOrData.GetDbInt16(dr, 13);
                    d["hod_uvazek"] = GetNullOrData.GetDbDecimal(dr, 14);
                    // platiOd is the first day of the month of datum_nastupu. A NULL datum_nastupu
                    // becomes default(DateTime) before PrvniDen is applied.
                    var platiOd = GetNullOrData.GetDateTime(dr, 17, default(DateTime)).PrvniDen();
                    var _tempDate = GetNullOrData.GetDateTime(dr, 15, default(DateTime));
                    // A row that starts before the month of entry is reported as starting on that
                    // month's first day; later rows keep their own start. Example: entry on the
                    // 20th of a month gives platiOd on the 1st of that month. A row starting three
                    // months earlier is then returned with platnost_od on that 1st, and a row
                    // starting the following month is unchanged. Only the returned table is
                    // altered, not the database.
                    if (_tempDate < platiOd)
                        _tempDate = platiOd;
                    d["platnost_od"] = _tempDate;
                    d["platnost_do"] = GetNullOrData.GetDbDateTime(dr, 16);
                    d["poznamka"] = GetNullOrData.GetDbString(dr, 18, true);
                    d["garance_castka"] = GetNullOrData.GetDbDecimal(dr, 19);
                }
                dr.Close();
            }
            // An empty table, not null, is returned when nothing matches.
            return table;
        }
        /// <summary>
        /// Vrací záznamy s pracovním pracovištěm
        /// </summary>
        /// <param name="id_pracmista">Id pracmista</param>
        /// <param name="obdobi">na jaké období se chrakteristiky mají vrátit</param>
        /// <returns></returns>
        public static DataTable Get(int id_pracmista, DateTime? obdobi, bool exact_date = false)
        {
            // Shorthand for the column-based overload with id_pracmist. exact_date chooses day
            // mode instead of the default month mode.
            return Get("id_pracmist", id_pracmista, obdobi, exact_date);
        }
        /// <summary>
        /// Vrací záznamy s určitým pracovním pracovištěm
        /// </summary>
        /// <param name="sloupec">sloupec id_pracmist</param>
        /// <param name="hodnota">hodnota id_pracmista</param>
        /// <param name="obdobi">na jaké období se chrakteristiky mají vrátit</param>
        /// <returns></returns>
        public static DataTable Get(string sloupec, object hodnota, DateTime? obdobi, bool exact_date = false)
        {
            // Returns the history rows of every relation whose given column equals hodnota or is
            // NULL, ordered by person, relation and start. The rows can be restricted to a month
            // or, with exact_date, to a single day on which both the history row and its relation
            // in prac_pom are valid.
            DataTable table = _createTable();
            ParametryPrikazu par = new ParametryPrikazu();
            // A column name cannot be sent as a parameter, so _nazevSloupce checks it before it is
            // pasted into the SQL text. A bad name throws ArgumentException before any query runs.
            string ls_sloupec = _nazevSloupce(sloupec);
            // exactDate keeps the caller's full date, because obdobi is truncated to the month's
            // first day a few lines below and day mode needs the original day.
            DateTime? exactDate = null;
            string sqlExactJoin = "";
            if (obdobi.HasValue)
            {
                exactDate = obdobi;
                // prac_pom is joined as B only in day mode with a date given. Month mode and
                // undated queries read prac_postup alone, and the B conditions are appended only
                // in the same case.
                if (exact_date)
                {
                    sqlExactJoin = ", prac_pom B ";
                }
            }
            // Truncation to the first of the month: a date on the 17th becomes the 1st of the same
            // month, and a null obdobi stays null.
            obdobi = obdobi.HasValue ? new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1) : obdobi;
            string ls_prikaz = "SELECT A.id_pracmist, A.trida, A.mzd_stup, A.tarif, A.os_hodn, A.prem_cast, A.pripl_vedeni, A.pripl_zvlastni, "+
                               " A.typ_mzdy, A.prac_str, A.jkz, A.prac_kateg, A.smena, A.typ_kal, A.hod_uvazek, A.platnost_od, A.platnost_do, A.os_cislo, A.cislo_pom"+
                               " from prac_postup A "+sqlExactJoin;
            // Both null and DBNull select rows whose column is empty via IS NULL, because an
            // equality comparison with NULL matches nothing in SQL.
            if (hodnota == null || hodnota == DBNull.Value)
            {
                ls_prikaz += " WHERE A." + ls_sloupec + " IS NULL";
            }
            else
            {
                ls_prikaz += " WHERE A." + ls_sloupec + " = " + SqlPrikaz.AddPar(hodnota, ref par);
            }
            if (obdobi.HasValue)
            {
                // Day mode: the history row must be valid on exactDate, with a NULL start or end
                // counting as open. Its relation must also have begun by that day and not ended
                // before it. exactDate is added four times, giving four parameters.
                if (exact_date)
                    ls_prikaz += " AND (A.platnost_od <= " + SqlPrikaz.AddPar(exactDate, ref par) + " OR A.platnost_od IS NULL)" + " AND (A.platnost_do >= " + SqlPrikaz.AddPar(exactDate, ref par) + " OR A.platnost_do IS NULL)"+
                                " AND A.os_cislo = B.os_cislo AND A.cislo_pom = B.cislo_pom AND B.datum_nastupu <= " + SqlPrikaz.AddPar(exactDate, ref par) + " AND (B.datum_ukonc >= " + SqlPrikaz.AddPar(exactDate, ref par) + " or B.datum_ukonc IS NULL)";
                else
                    ls_prikaz += " AND (A.platnost_od <= " + SqlPrikaz.AddPar(obdobi.Value.PosledniDen(), ref par) + " OR A.platnost_od IS NULL)" +
                                 " AND (A.platnost_do >= " + SqlPrikaz.AddPar(obdobi.Value, ref par) + " OR A.platnost_do IS NULL)";
            }
            // Rows of one relation stay together and in chronological order, which callers can
            // rely on when walking the table.
            ls_prikaz += " ORDER BY A.os_cislo, A.cislo_pom, A.platnost_od";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz, par))
            {
                while (dr.Read())
                {
                    // Only the selected columns are filled; poznamka and garance_castka stay
                    // DBNull in rows from this overload.
                    var d = table.Rows.Add();
                    d["id_pracmist"] = GetNullOrData.GetDbInt32(dr, 0);
                    d["trida"] = GetNullOrData.GetDbInt16(dr, 1);
                    d["mzd_stup"] = GetNullOrData.GetDbInt16(dr, 2);
                    d["tarif"] = GetNullOrData.GetDecimal(dr, 3, 0);
                    d["os_hodn"] = GetNullOrData.GetDecimal(dr, 4, 0);
                    d["prem_cast"] = GetNullOrData.GetDecimal(dr, 5, 0);
                    d["pripl_vedeni"] = GetNullOrData.GetDecimal(dr, 6, 0);
                    d["pripl_zvlastni"] = GetNullOrData.GetDecimal(dr, 7, 0);
                    d["typ_mzdy"] = GetNullOrData.GetDbInt16(dr, 8);
                    d["prac_str"] = GetNullOrData.GetDbString(dr, 9);
                    d["jkz"] = GetNullOrData.GetDbInt32(dr, 10);
                    d["prac_kateg"] = GetNullOrData.GetDbInt16(dr, 11);
                    d["smena"] = GetNullOrData.GetDbInt16(dr, 12);
                    d["typ_kal"] = GetNullOrData.GetDbInt16(dr, 13);
                    d["hod_uvazek"] = GetNullOrData.GetDbDecimal(dr, 14);
                    d["platnost_od"] = GetNullOrData.GetDbDateTime(dr, 15);
                    d["platnost_do"] = GetNullOrData.GetDbDateTime(dr, 16);
                    // Unlike the relation overload, identity comes from the query, because one
                    // call can return rows of many people.
                    d["os_cislo"] = GetNullOrData.GetDbDecimal(dr, 17);
                    d["cislo_pom"] = GetNullOrData.GetDbInt16(dr, 18);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Writes or removes one pending future change in timer_data. The change is keyed by the
        /// table/column pair registered in timer_sez, the person, the relation and the date.
        /// Returns an empty string on success and an error text when the insert fails.
        /// </summary>
        private static string _SynchronizaceBudZmen(string as_akce, decimal adc_os_cislo, short ai_cislo_pom, string as_tabulka, string as_sloupec, string as_hodnota, System.DateTime ad_datum)
        {
            int ll_id;
            string ls_oznameni = string.Empty;
            string ls_hodnota;
            string ls_datumcas;
            DateTime ld_provest;

            // Trimmed so that the lookup and the value comparison below match regardless of
            // padding. null stays null and is replaced by an empty string only in the lookup.
            as_tabulka = as_tabulka?.Trim();
            as_sloupec = as_sloupec?.Trim();
            as_hodnota = as_hodnota?.Trim();
            ParametryPrikazu parSez = new ParametryPrikazu();
            string ls_sez = "SELECT id FROM timer_sez WHERE tabulka = " + SqlPrikaz.AddPar(as_tabulka ?? string.Empty, ref parSez) + " AND polozka = " + SqlPrikaz.AddPar(as_sloupec ?? string.Empty, ref parSez);
            ll_id = 0;
            using (IDataReader drSez = SqlPrikaz.ExecuteReader(ls_sez, parSez))
            {
                // ll_id stays 0 when no row exists or its id is NULL, which triggers the
                // registration below.
                if (drSez.Read() && !drSez.IsDBNull(0))
                {
                    ll_id = Convert.ToInt32(drSez[0]);
                }
                drSez.Close();
            }

            // The first use of a table/column pair registers it in timer_sez with archiv = 'a'.
            // The {0} slot is left to InsertWithSerial, whose return value is taken as the new id.
            if (ll_id == 0)
            {
                string sqlPrikaz = "INSERT INTO timer_sez (id, tabulka, polozka, archiv ) VALUES ({0}, @as_tabulka, @as_sloupec, 'a' )";
                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZo("as_tabulka", DbType.String, as_tabulka));
                par.Add(new VelmeZo("as_sloupec", DbType.String, as_sloupec));
                ll_id = SqlPrikaz.InsertWithSerial(sqlPrikaz, "timer_sez", "id", ref par);

            }
            // Action "D" deletes the pending value for this key and "I" inserts or replaces it.
            // Any other code does nothing and returns an empty string.
            if (as_akce == "D")
            {
                SqlPrikaz.ExecuteNonQuery(string.Format("DELETE FROM timer_data WHERE id = {0} AND os_cislo = {1} and cislo_pom = {2} AND plati_od = {3}", ll_id, adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ad_datum)));
            }
            else if (as_akce == "I")
            {
                // Reads the value already pending for the same key. An equal value means there is
                // nothing to do, so repeated calls with the same data write nothing.
                ls_hodnota = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM timer_data" + string.Format(" WHERE id = {0} AND os_cislo = {1} AND cislo_pom = {2} AND plati_od = {3}", ll_id, adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ad_datum)), string.Empty, true);
                if (ls_hodnota != as_hodnota)
                {
                    // An existing non-empty value is removed first, so after the insert the key
                    // holds a single pending entry.
                    if (!string.IsNullOrEmpty(ls_hodnota))
                    {
                        SqlPrikaz.ExecuteNonQuery(string.Format("DELETE FROM timer_data WHERE id = {0} and os_cislo = {1} and cislo_pom = {2} and plati_od = {3}", ll_id, adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ad_datum)));
                    }

                    // The insert time is stored as text in the sortable form year-month-day
                    // hour:minute:second.
                    ls_datumcas = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // ld_provest is when the change takes effect: a date on the 1st is used as is,
                    // and any other day moves to the 1st of the following month. Example: the 15th
                    // of a month gives the 1st of the next month; for December, AddMonths carries
                    // over to January of the next year.
                    if (ad_datum.Day == 1)
                    {
                        ld_provest = ad_datum;
                    }
                    else
                    {
                        ld_provest = new DateTime(ad_datum.Year, ad_datum.Month, 1).AddMonths(1);
                    }

                    // provedeno starts as 'n' and the row is written under the fixed user name
                    // below. The {0} slot is filled by InsertWithSerial with the new id_budzmeny.
                    string sqlPrikaz = "INSERT INTO timer_data (id_budzmeny, id, os_cislo, cislo_pom, hodnota, plati_od, zmena, uzivatel, provedeno, id_zmeny, pridano) VALUES ({0}, @ll_id, @adc_os_cislo, @ai_cislo_pom, @as_hodnota, @ad_datum, @ld_provest, @dbUser, 'n', 'M', @ls_datumcas)";
                    string dbUser = "SYSTÉM";
                    ParametryPrikazu par = new ParametryPrikazu();
                    par.Add(new VelmeZo("ll_id", DbType.Int32, ll_id));
                    par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                    par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                    par.Add(new VelmeZo("as_hodnota", DbType.String, as_hodnota));
                    par.Add(new VelmeZo("ad_datum", DbType.DateTime, ad_datum));
                    par.Add(new VelmeZo("ld_provest", DbType.DateTime, ld_provest));
                    par.Add(new VelmeZo("dbUser", DbType.String, dbUser));
                    par.Add(new VelmeZo("ls_datumcas", DbType.String, ls_datumcas));
                    // A return value of zero or less counts as failure and becomes the message
                    // returned to the caller; no exception is thrown.
                    if (SqlPrikaz.InsertWithSerial(sqlPrikaz, "timer_data", "id_budzmeny", ref par) <= 0)
                    {
                        ls_oznameni = "Chyba! Nepodařilo se provést zápis budoucí změny!";
                    }
                }
            }
            return ls_oznameni;
        }

        /// <summary>
        /// Vloží do tabulky pracovního postupu záznam dle stavu v ppv para ppo. V postupu musejí být vloženy záznamy od doby platnosti ukončeného postupu
        /// </summary>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        private static void _SynchroPostupPoVlozeniPPV(decimal adc_os_cislo, short ai_cislo_pom)
        {
            // Rebuilds the tail of the history from prac_pom. Rows ending on or after the entry
            // date, or open-ended, are deleted, and one row spanning datum_nastupu to datum_ukonc
            // is inserted. A failed insert is only reported through the message text.
            int li_plny_uvazek = 1;

            // The order of these columns must match the INSERT column list below position by
            // position. The parameters are named after these columns and emitted in this order, so
            // datum_nastupu lands in platnost_od and datum_ukonc in platnost_do.
            string ls_prikaz = "SELECT os_cislo, cislo_pom, datum_nastupu, datum_ukonc, prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, typ_mzdy," +
                               " jkz, prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, smluv_pom_uv, garance_castka" +
                               " FROM prac_pom" +
                               string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom);

            ParametryPrikazu par = new ParametryPrikazu();
            // The row is read as a DataTable so that every column can be turned into a parameter
            // generically, with its DbType derived from the column's .NET type by ToDbType.
            DataTable dt = SqlPrikaz.ExecuteCommand(ls_prikaz);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var col = dt.Columns[i];
                    var val = dt.Rows[0][col];
                    var type = col.DataType.ToDbType();
                    par.Add(new VelmeZo(col.ColumnName, type, val));
                }
            }
            else
            {
                // No prac_pom row means there is nothing to copy, so the method throws before
                // touching prac_postup.
                throw new Exception(string.Format("Nebyly načteny údaje z pracovního poměru! Os. číslo = {0}, číslo pom. = {1}.", adc_os_cislo, ai_cislo_pom));
            }
            // A NULL datum_nastupu becomes DateTime.MinValue. The delete below then matches every
            // row of the relation, since any end date is on or after MinValue.
            DateTime ld_nastup = GetNullOrData.GetDateTime(dt.Rows[0]["datum_nastupu"]) ?? DateTime.MinValue;
            decimal? ldc_smluv_pom_uv = GetNullOrData.GetDecimal(dt.Rows[0]["smluv_pom_uv"]);
            decimal ldc_uvazek = GetNullOrData.GetDecimal(dt.Rows[0]["hod_uvazek"], 7.5m);
            if (ldc_smluv_pom_uv == null)
            {
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT zak_uvazek, legislat_uvazek FROM prac_pom" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom)))
                {
                    if (dr.Read())
                    {
                        decimal? ldc_zak_uv = GetNullOrData.GetDecimal(dr, "zak_uvazek");
                        decimal? ldc_leg_uv = GetNullOrData.GetDecimal(dr, "legislat_uvazek");
                        if (ldc_leg_uv == null)
                            ldc_leg_uv = ldc_zak_uv;
                        ldc_smluv_pom_uv = Math.Round(ldc_uvazek / ldc_leg_uv.Value, 4);
                        if (ldc_smluv_pom_uv > li_plny_uvazek)
                            ldc_smluv_pom_uv = li_plny_uvazek;
                    }
                    dr.Close();
                }
            }
            // Rows that ended before the entry date are kept. Everything from the entry date
            // onward, including the open-ended row, is removed before the fresh row is inserted.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_postup" +
                                        string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND (platnost_do >= {2} OR platnost_do IS NULL)", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_nastup)));
            // The VALUES list is generated from the parameter names (@os_cislo, @cislo_pom,
            // @datum_nastupu, ...), so the statement has exactly one value per selected column.
            if (SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_postup (os_cislo, cislo_pom, platnost_od, platnost_do, prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, typ_mzdy, jkz, prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, smluv_pom_uv, garance_castka)" +
                                        " VALUES (" + String.Join(", ", par.Select(x => "@" + x.NazevParametru).ToList()) + ")", ref par) == 0)
            {
                // Assigning appends to any earlier message, such as the warning set before this
                // method is called from SynchroPomerPostup.
                _synchroPostupOznameni = string.Format("Chyba! Nepodařilo se vložit záznam do pracovního postupu. Os. číslo = {0}, číslo pom. = {1}.", adc_os_cislo, ai_cislo_pom);
            }

        }
        /// <summary>
        /// Metoda za účelem synchronizace zajišťuje, aby odpovídající údaje v agendě pracovního postupu byly v souladu a aktualizované s pravou stranou pracovního poměru na zadané pořadové číslo. Předpokládá se, že hodnoty na straně PPV jsou správné.
        /// </summary>
        /// <param name="adc_os_cislo">Osobni číslo zaměstnance</param>
        /// <param name="ai_cislo_pom">pořadové číslo pracovního poměru</param>
        /// <param name="ai_varianta">Pokud je 1, vkládá pouze jeden záznam dle PPV s platností pro celý pracovní poměr.
        /// Pokud je 2, upraví aktuálně platný záznam pracovního postupu dle PPV a změny promítne do následujících záznamů.
        /// </param>
        /// <returns></returns>
        public static string SynchroPomerPostup(decimal adc_os_cislo, short ai_cislo_pom, short ai_varianta)
        {
            // Upper bound for the contract ratio computed below when prac_pom has none.
            int li_plny_uvazek = 1;

            // Clears messages from a previous call; after this, every warning is added through the
            // appending property.
            _synchroPostupOznameniText = string.Empty;
            string ls_fldList = string.Empty; 

            // Defaults used when prac_pom or prac_postup hold NULL: 7.5 for hod_uvazek, 0 for
            // tarif and typ_mzdy, 1 for typ_kal. Each value has an _old twin read from the chosen
            // history row, and the pairs are compared later to find changed columns.
            decimal ldc_tarif = 0, ldc_tarif_old = 0, ldc_uvazek = 7.5m, ldc_uvazek_old = 7.5m;
            decimal? ldc_os_hodn = null, ldc_prem_cast = null, ldc_pripl_vedeni = null, ldc_pripl_zvlastni = null, ldc_smluv_pom_uv = 0, ldc_garance_castka = null;
            decimal? ldc_os_hodn_old = null, ldc_prem_cast_old = null, ldc_pripl_vedeni_old = null, ldc_pripl_zvlastni_old = null, ldc_smluv_pom_uv_old = 0, ldc_garance_castka_old = null;
            long? ll_id_pracmist_new = null, ll_id_pracmist_old = null, ll_jkz = null, ll_jkz_old = null, ll_budoucizmena_id;
            int? li_trida = null, li_trida_old = null, li_stupen = null, li_stupen_old = null, li_kateg = null, li_kateg_old = null, li_smena = null, li_smena_na_mesic_old = null;
            int li_typ_mzdy_new = 0, li_typ_mzdy_old = 0, li_typ_kal_new = 1, li_typ_kal_old = 1;
            // Globals.AktObdobi is the boundary used throughout. History before it is kept and
            // split rather than overwritten, while a row starting on or after it may be updated in
            // place.
            DateTime ld_aktualitaod = Globals.AktObdobi;
            DateTime ld_ukonc_minus1 = ld_aktualitaod;
            DateTime ld_skutecnyNastup = DateTime.MinValue;
            DateTime? ld_skutecnyUkonc = null, ld_datum_akt_platneho, ld_platnost_do, ld_ukonc_akt = null, ld_zacatek_nasledujici, ld_datum_max = null;
            string ls_prac_str = string.Empty, ls_prac_str_old = string.Empty, ls_poznamka;

            // Same activation test as JeAktivovan, but read directly, and it throws instead of
            // returning false.
            if (SqlPrikaz.ExecuteScalarDecimal("SELECT max(os_cislo) FROM prac_postup", 0) <= 0)
            {
                throw new Exception("Pracovní postup není aktivován! Proto není možné vložit záznam do pracovního postupu.");
            }

            ls_poznamka = null;

            // Variant 1 rebuilds and returns at once. Any value other than 1 or 2 does nothing and
            // returns the empty message text.
            if (ai_varianta == 1)
            {
                _SynchroPostupPoVlozeniPPV(adc_os_cislo, ai_cislo_pom);
                return _synchroPostupOznameni;
            }
            else if (ai_varianta == 2) //vložení do položky ke dni vzniku prac. poměru nebo prvního v něm obsaženého postupu...
            {
                // The new values come from prac_pom, in the same query shape as in
                // _SynchroPostupPoVlozeniPPV but without the identity columns.
                string ls_prikaz = "SELECT datum_nastupu, datum_ukonc, prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, typ_mzdy," +
                                  " jkz, prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, smluv_pom_uv, garance_castka" +
                                  " FROM prac_pom" +
                                  string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz))
                {
                    if (dr.Read())
                    {
                        // A missing datum_nastupu is taken as DateTime.MinValue, so date
                        // comparisons with it treat the relation as started at the earliest
                        // possible date.
                        ld_skutecnyNastup = GetNullOrData.GetDateTime(dr, "datum_nastupu", DateTime.MinValue);
                        ld_skutecnyUkonc = GetNullOrData.GetDateTime(dr, "datum_ukonc");
                        ls_prac_str = GetNullOrData.GetString(dr, "prac_str", string.Empty, true);
                        ll_id_pracmist_new = GetNullOrData.GetInt32(dr, "id_pracmist");
                        li_trida = GetNullOrData.GetInt16(dr, "trida");
                        li_stupen = GetNullOrData.GetInt16(dr, "mzd_stup");
                        ldc_tarif = GetNullOrData.GetDecimal(dr, "tarif", 0);
                        ldc_os_hodn = GetNullOrData.GetDecimal(dr, "os_hodn");
                        ldc_prem_cast = GetNullOrData.GetDecimal(dr, "prem_cast");
                        li_typ_mzdy_new = GetNullOrData.GetInt16(dr, "typ_mzdy", 0);
                        ll_jkz = GetNullOrData.GetInt32(dr, "jkz");
                        li_kateg = GetNullOrData.GetInt16(dr, "prac_kateg");
                        li_typ_kal_new = GetNullOrData.GetInt16(dr, "typ_kal", 1);
                        li_smena = GetNullOrData.GetInt16(dr, "smena");
                        ldc_uvazek = GetNullOrData.GetDecimal(dr, "hod_uvazek", 7.5m);
                        ldc_pripl_vedeni = GetNullOrData.GetDecimal(dr, "pripl_vedeni");
                        ldc_pripl_zvlastni = GetNullOrData.GetDecimal(dr, "pripl_zvlastni");
                        ldc_smluv_pom_uv = GetNullOrData.GetDecimal(dr, "smluv_pom_uv");
                        ldc_garance_castka = GetNullOrData.GetDecimal(dr, "garance_castka");
                        // When prac_pom has no smluv_pom_uv, it is derived as hod_uvazek divided
                        // by legislat_uvazek (zak_uvazek if that is NULL), rounded to four
                        // decimals and capped at li_plny_uvazek. Example: 6 / 7.5 = 0.8 is kept,
                        // and 8 / 7.5 = 1.0667 is capped to 1.
                        if (ldc_smluv_pom_uv == null)
                        {
                            using (IDataReader dr2 = SqlPrikaz.ExecuteReader("SELECT zak_uvazek, legislat_uvazek FROM prac_pom" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom)))
                            {
                                if (dr2.Read())
                                {
                                    decimal? ldc_zak_uv = GetNullOrData.GetDecimal(dr2, "zak_uvazek");
                                    decimal? ldc_leg_uv = GetNullOrData.GetDecimal(dr2, "legislat_uvazek");
                                    if (ldc_leg_uv == null)
                                        ldc_leg_uv = ldc_zak_uv;
                                    ldc_smluv_pom_uv = Math.Round(ldc_uvazek / ldc_leg_uv.Value, 4);
                                    if (ldc_smluv_pom_uv > li_plny_uvazek)
                                        ldc_smluv_pom_uv = li_plny_uvazek;
                                }
                                dr2.Close();
                            }
                        }
                    }
                    else
                    {
                        // Without a prac_pom row there are no new values, so the method throws
                        // before any change to the history.
                        throw new Exception(string.Format("Nebyly načteny údaje z pracovního poměru! Os. číslo = {0}, číslo pom. = {1}.", adc_os_cislo, ai_cislo_pom));
                    }
                    dr.Close();
                }
                //najdeme aktuálně platný záznam pracovního postupu
                ls_prikaz = "SELECT MAX(platnost_od) FROM prac_postup" +
                            string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od <= {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(Globals.AktObdobi)) +
                            " AND (platnost_do IS NULL OR platnost_do >= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + ")";
                // Search step 1: the latest row that starts by AktObdobi and is still valid on it,
                // i.e. the row in force on the boundary day.
                ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);

                if (ld_datum_akt_platneho == null)
                {
                    // Search step 2, when no row covers AktObdobi: the earliest row starting on or
                    // after it, i.e. the first future row.
                    ls_prikaz = "SELECT MIN(platnost_od) FROM prac_postup" +
                                string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} and platnost_od >= {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(Globals.AktObdobi));
                    ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);

                    if (ld_datum_akt_platneho == null)
                    {
                        // Search step 3, when no row starts from AktObdobi on: the latest row
                        // starting on or after datum_nastupu. Given steps 1 and 2, such a row
                        // ended before AktObdobi.
                        ls_prikaz = "SELECT  MAX(platnost_od) FROM prac_postup" +
                                   string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od >= {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_skutecnyNastup));
                        ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                        if (ld_datum_akt_platneho == null)
                        {
                            // Search step 4: the latest row starting before datum_nastupu. If none
                            // is found either, the relation has no history rows at all and is
                            // rebuilt from prac_pom with a warning.
                            ls_prikaz = "SELECT MAX(platnost_od) FROM prac_postup" +
                                   string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od < {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_skutecnyNastup));
                            ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                            if (ld_datum_akt_platneho == null)
                            {
                                _synchroPostupOznameni ="Pozor! V daném pracovním postupu zvoleného zaměstnance se nepodařilo najít žádný záznam. Bude přidán jeden záznam s platností pro celý tento poměr.";
                                _SynchroPostupPoVlozeniPPV(adc_os_cislo, ai_cislo_pom);
                                return _synchroPostupOznameni;
                            }
                            ls_prikaz = "SELECT platnost_do from prac_postup" +
                                          string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od = {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                            ld_platnost_do = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);

                            // A row found only before the entry date is accepted when it has an
                            // end date, and then the history is rebuilt; an open-ended one is
                            // rejected with error (1).
                            if (ld_platnost_do == null)
                            {
                                throw new Exception("Není možno zapsat změny do agendy pracovního postupu. V pracovním postupu zvoleného zaměstnance jsou chybně časově zadané údaje(1)");
                            }
                            else //jistota je jistota...
                            {
                                _SynchroPostupPoVlozeniPPV(adc_os_cislo, ai_cislo_pom);
                                return _synchroPostupOznameni;
                            }
                        }
                        // Reads the end and note of the row found in step 3 before its end is
                        // moved.
                        ls_prikaz = "SELECT platnost_do, poznamka FROM prac_postup" +
                                      string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od = {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                        using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz))
                        {
                            if (dr.Read())
                            {
                                ld_platnost_do = GetNullOrData.GetDateTime(dr, "platnost_do");
                                ls_poznamka = GetNullOrData.GetString(dr, "poznamka", true);
                            }
                            dr.Close();
                        }
                        if (ld_skutecnyNastup <= ld_datum_akt_platneho)
                        {
                            // Extends the step-3 row to the relation's end. A NULL end reopens it
                            // and a later end date replaces its end, while an end on or before the
                            // row's start is rejected with error (2).
                            ls_prikaz = "UPDATE prac_postup SET platnost_do = @ld_ukonc WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom and platnost_od = @ld_datum_akt_platneho";

                            ParametryPrikazu par = new ParametryPrikazu();
                            par.Add(new VelmeZo("ld_ukonc", DbType.DateTime, ld_skutecnyUkonc));
                            par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                            par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                            par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                            if (ld_skutecnyUkonc == null)   //není známo datum ukončení - nezavisí od uzavřeného období
                            {
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                            }
                            else if (ld_skutecnyUkonc > ld_datum_akt_platneho) //je známo datum ukončení a je větší než stranou platímé období
                            {
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                            }
                            else    //hlášení a chyba. Datum známého ukončení je menší nebo rovno poslední známé informaci o hodnotách a je nutno hlásit chybu
                            {
                                throw new Exception("Není možno zapsat změny do agendy pracovního postupu. V pracovním postupu zvoleného zaměstnance jsou chybně časově zadané údaje(2)");
                            }

                        }
                        else //datum skutečného nástupu je větší než platnost záznamu
                        {
                            throw new Exception("Není možno zapsat změny do agendy pracovního postupu. V pracovním postupu zvoleného zaměstnance jsou chybně časově zadané údaje(3)");

                        }
                    }
                    else if (ld_skutecnyNastup > ld_aktualitaod) //nalezeno datum nejnižšího aktuálního
                    {
                        ls_prikaz = "UPDATE prac_postup SET platnost_od = @ld_nastup WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";

                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("ld_nastup", DbType.DateTime, ld_skutecnyNastup));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                        // After this update the row is found by its new start date, so the key
                        // used by every later query is switched to match right after the update.
                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);

                        //pro kompatibilitu naplnika aktuální datum
                        ld_datum_akt_platneho = ld_skutecnyNastup;
                    }
                    else//nástup nejpozději v aktuálním období - platnost od začátku aktuálního období
                    {
                        ls_prikaz = "UPDATE prac_postup SET platnost_od = @gd_prvni WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";

                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("gd_prvni", DbType.DateTime, ld_aktualitaod));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                        // Same re-keying as above, this time to AktObdobi.
                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);

                        //pro kompatibilitu naplnika aktuální datum
                        ld_datum_akt_platneho = ld_aktualitaod;
                    }
                }
                else  //je nalezeno platné datum
                {
                    // A row in force on AktObdobi that starts before the entry date has its start
                    // moved forward to datum_nastupu, and the key follows it.
                    if (ld_datum_akt_platneho < ld_skutecnyNastup)  //nastala chyba - má se změnit aktuální nastavení k platnosti
                    {
                        ls_prikaz = "UPDATE prac_postup SET platnost_od = @ld_nastup WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";

                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("ld_nastup", DbType.DateTime, ld_skutecnyNastup));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);

                        //pro kompatibilitu naplnika aktuální datum
                        ld_datum_akt_platneho = ld_skutecnyNastup;
                    }
                }
                //načteme hodnoty aktuálně platného záznamu pracovního postupu
                ls_prikaz = "SELECT prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, typ_mzdy," +
                            " jkz, prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, smluv_pom_uv, garance_castka" +
                             " FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od = {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                // Loads the values of the chosen row into the _old variables. If no row matches
                // the key, they keep the defaults from the declarations.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz))
                {
                    if (dr.Read())
                    {
                        ls_prac_str_old = GetNullOrData.GetString(dr, "prac_str", string.Empty, true);
                        ll_id_pracmist_old = GetNullOrData.GetInt32(dr, "id_pracmist");
                        li_trida_old = GetNullOrData.GetInt16(dr, "trida");
                        li_stupen_old = GetNullOrData.GetInt16(dr, "mzd_stup");
                        ldc_tarif_old = GetNullOrData.GetDecimal(dr, "tarif", 0);
                        ldc_os_hodn_old = GetNullOrData.GetDecimal(dr, "os_hodn");
                        ldc_prem_cast_old = GetNullOrData.GetDecimal(dr, "prem_cast");
                        li_typ_mzdy_old = GetNullOrData.GetInt16(dr, "typ_mzdy", 0);
                        ll_jkz_old = GetNullOrData.GetInt32(dr, "jkz");
                        li_kateg_old = GetNullOrData.GetInt16(dr, "prac_kateg");
                        li_typ_kal_old = GetNullOrData.GetInt16(dr, "typ_kal", 1);
                        li_smena_na_mesic_old = GetNullOrData.GetInt16(dr, "smena");
                        ldc_uvazek_old = GetNullOrData.GetDecimal(dr, "hod_uvazek", 7.5m);
                        ldc_pripl_vedeni_old = GetNullOrData.GetDecimal(dr, "pripl_vedeni");
                        ldc_pripl_zvlastni_old = GetNullOrData.GetDecimal(dr, "pripl_zvlastni");
                        ldc_smluv_pom_uv_old = GetNullOrData.GetDecimal(dr, "smluv_pom_uv");
                        ldc_garance_castka_old = GetNullOrData.GetDecimal(dr, "garance_castka");
                    }
                    dr.Close();
                }
                // ld_datum_max will hold the start of the next later row, the first row into which
                // changed columns are copied. It stays null when nothing needs copying.
                ld_datum_max = null;
                // The chosen row started before AktObdobi, so its past part is kept and only the
                // part from AktObdobi on is affected.
                if (ld_datum_akt_platneho < ld_aktualitaod)  //aktuální platnost je od minulosti
                {
                    // Relation ended before AktObdobi. With a NULL end date this comparison is
                    // false, so open relations always take the split branch.
                    if (ld_skutecnyUkonc < ld_aktualitaod)  //pracovní poměr skončil před aktuálním obdobím
                    {
                        // An end exactly on the day before AktObdobi is normal and silent. An
                        // earlier end date before the row's start throws error (4); otherwise it
                        // adds a warning that the date lies in a closed period. In the non-error
                        // cases the row's end is set to the relation's end and the method returns
                        // without splitting.
                        if (ld_skutecnyUkonc.Value.AddDays(1) != ld_aktualitaod)
                        {
                            if (ld_skutecnyUkonc < ld_datum_akt_platneho)
                            {
                                throw new Exception("Není možno zapsat změny do agendy pracovního postupu. V pracovním postupu zvoleného zaměstnance jsou chybně časově zadané údaje(4)");
                            }
                            _synchroPostupOznameni = string.Format("Pozor! Datum ukončení poměru byl zanesen do posledního platného záznamu pracovního postupu, ale tento datum je nižší než poslední den již uzavřeného období. Toto období však již nelze ovlivnit z hlediska výpočtu mezd. Os. číslo = {0}, číslo pom. = {1}.", adc_os_cislo, ai_cislo_pom);
                        }

                        ls_prikaz = "UPDATE prac_postup SET platnost_do = @ld_ukonc WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";

                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("ld_ukonc", DbType.DateTime, ld_skutecnyUkonc));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);

                        return _synchroPostupOznameni;
                    }
                    else
                    {
                        // The old row will end the day before AktObdobi. Example: AktObdobi on the
                        // 1st gives the last day of the previous month.
                        ld_zacatek_nasledujici = ld_aktualitaod.AddDays(-1); //update na minus jeden den tohoto období
                        // The old row's end and note are read before they are overwritten, because
                        // the new row inherits them.
                        ls_prikaz = "SELECT platnost_do, poznamka FROM prac_postup" +
                                      $" WHERE os_cislo = {adc_os_cislo} AND cislo_pom = {ai_cislo_pom} AND platnost_od = {SqlPrikaz.ValueToString(ld_datum_akt_platneho)}";
                        using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_prikaz))
                        {
                            if (dr.Read())
                            {
                                ld_ukonc_akt = GetNullOrData.GetDateTime(dr, "platnost_do");
                                ls_poznamka = GetNullOrData.GetString(dr, "poznamka", true);
                            }
                            dr.Close();
                        }

                        ls_prikaz = "UPDATE prac_postup SET platnost_do = @ld_minus1 WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";
                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("ld_minus1", DbType.DateTime, ld_zacatek_nasledujici));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));
                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                        // The inherited note is carried into the new row only under one customer
                        // setting checked by Zakaznik.IsCurrent; otherwise the new row gets no
                        // note.
                        if (!Zakaznik.IsCurrent("QUALATRO_KRAJ"))
                        {
                            ls_poznamka = null;
                        }
                        // The new row runs from AktObdobi to the old row's former end and carries
                        // the prac_pom values. Example: an open-ended row that started two months
                        // before AktObdobi becomes a row ending the day before AktObdobi, plus a
                        // new open-ended row from AktObdobi.
                        ls_prikaz = "INSERT INTO prac_postup (os_cislo, cislo_pom, platnost_od, platnost_do, prac_str, id_pracmist, trida, mzd_stup, tarif, os_hodn, prem_cast, " +
                                           "typ_mzdy, jkz, prac_kateg, typ_kal, smena, hod_uvazek, pripl_vedeni, pripl_zvlastni, poznamka, smluv_pom_uv, garance_castka) " +
                                           "VALUES (@adc_os_cislo, @ai_cislo_pom, @gd_prvni, @ld_max_platnost, @ls_prac_str, @ll_id_pracmist, @li_trida, @li_stupen, @ldc_tarif, @ldc_os_hodn, " +
                                           "@ldc_prem_cast, @li_typ_mzdy, @ll_jkz, @li_prac_kateg, @li_typ_kal, @li_smena, @ldc_uvazek, @ldc_vedeni, @ldc_zvlastni, @ls_poznamka, @ldc_smluv_pom_uv, " +
                                           "@ldc_garance_castka)";
                        par = new ParametryPrikazu();
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("gd_prvni", DbType.DateTime, ld_aktualitaod));
                        par.Add(new VelmeZo("ld_max_platnost", DbType.DateTime, ld_ukonc_akt));
                        par.Add(new VelmeZo("ls_prac_str", DbType.String, ls_prac_str?.Trim()));
                        par.Add(new VelmeZo("ll_id_pracmist", DbType.Int32, ll_id_pracmist_new));
                        par.Add(new VelmeZo("li_trida", DbType.Int16, li_trida));
                        par.Add(new VelmeZo("li_stupen", DbType.Int16, li_stupen));
                        par.Add(new VelmeZo("ldc_tarif", DbType.Decimal, ldc_tarif));
                        par.Add(new VelmeZo("ldc_os_hodn", DbType.Decimal, ldc_os_hodn));
                        par.Add(new VelmeZo("ldc_prem_cast", DbType.Decimal, ldc_prem_cast));
                        par.Add(new VelmeZo("li_typ_mzdy", DbType.Int16, li_typ_mzdy_new));
                        par.Add(new VelmeZo("ll_jkz", DbType.Int32, ll_jkz));
                        par.Add(new VelmeZo("li_prac_kateg", DbType.Int16, li_kateg));
                        par.Add(new VelmeZo("li_typ_kal", DbType.Int16, li_typ_kal_new));
                        par.Add(new VelmeZo("li_smena", DbType.Int16, li_smena));
                        par.Add(new VelmeZo("ldc_uvazek", DbType.Decimal, ldc_uvazek));
                        par.Add(new VelmeZo("ldc_vedeni", DbType.Decimal, ldc_pripl_vedeni));
                        par.Add(new VelmeZo("ldc_zvlastni", DbType.Decimal, ldc_pripl_zvlastni));
                        par.Add(new VelmeZo("ldc_smluv_pom_uv", DbType.Decimal, ldc_smluv_pom_uv));
                        par.Add(new VelmeZo("ldc_garance_castka", DbType.Decimal, ldc_garance_castka));
                        par.Add(new VelmeZo("ls_poznamka", DbType.String, ls_poznamka?.Trim()));
                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                        // The next row is looked up only when the new row ends after AktObdobi. A
                        // NULL end makes the comparison false, so ld_datum_max stays null and
                        // nothing is copied further.
                        if (ld_ukonc_akt > ld_aktualitaod)
                        {
                            ls_prikaz = "SELECT min(platnost_od) FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od > {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_ukonc_akt));
                            ld_datum_max = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                        }
                        // In the split case the copy threshold is AktObdobi, and the next row must
                        // start after it for copying to run.
                        ld_ukonc_minus1 = ld_aktualitaod;
                        //je nutno oosuodit změny
                        if (ls_prac_str != ls_prac_str_old)
                        {
                            // Collects the names of changed columns as a comma list such as
                            // "tarif,smena,"; in this split path nothing is archived, unlike the
                            // in-place update below. For nullable values, null against a number
                            // counts as a change, and two nulls do not.
                            ls_fldList += "prac_str,";
                        }
                        if (ll_id_pracmist_new != ll_id_pracmist_old)
                        {
                            ls_fldList += "id_pracmist,";
                        }
                        if (li_trida != li_trida_old)
                        {
                            ls_fldList += "trida,";
                        }
                        if (li_stupen != li_stupen_old)
                        {
                            ls_fldList += "mzd_stup,";
                        }
                        // tarif is compared as plain decimals that both fall back to 0, so NULL on
                        // one side and 0 on the other reads as unchanged.
                        if (ldc_tarif != ldc_tarif_old)
                        {
                            ls_fldList += "tarif,";
                        }
                        if (ldc_os_hodn != ldc_os_hodn_old)
                        {
                            ls_fldList += "os_hodn,";
                        }
                        if (ldc_prem_cast != ldc_prem_cast_old)
                        {
                            ls_fldList += "prem_cast,";
                        }
                        if (li_typ_mzdy_new != li_typ_mzdy_old)
                        {
                            ls_fldList += "typ_mzdy,";
                        }
                        if (ll_jkz != ll_jkz_old)
                        {
                            ls_fldList += "jkz,";
                        }
                        if (li_kateg != li_kateg_old)
                        {
                            ls_fldList += "prac_kateg,";
                        }
                        if (li_typ_kal_new != li_typ_kal_old)
                        {
                            ls_fldList += "typ_kal,";
                        }
                        if (li_smena != li_smena_na_mesic_old)
                        {
                            ls_fldList += "smena,";
                        }
                        if (ldc_uvazek_old != ldc_uvazek)
                        {
                            ls_fldList += "hod_uvazek,";
                        }
                        if (ldc_pripl_vedeni != ldc_pripl_vedeni_old)
                        {
                            ls_fldList += "pripl_vedeni,";
                        }
                        if (ldc_pripl_zvlastni != ldc_pripl_zvlastni_old)
                        {
                            ls_fldList += "pripl_zvlastni,";
                        }
                        if (ldc_smluv_pom_uv != ldc_smluv_pom_uv_old)
                        {
                            ls_fldList += "smluv_pom_uv,";
                        }
                        if (ldc_garance_castka != ldc_garance_castka_old)
                        {
                            ls_fldList += "garance_castka,";
                        }

                    }
                }
                else
                {
                    // The chosen row starts on or after AktObdobi, so it is overwritten in place
                    // with the prac_pom values; its dates and note are left alone.
                    ls_prikaz = "UPDATE prac_postup set prac_str = @ls_prac_str, id_pracmist = @ll_id_pracmist, trida = @li_trida, mzd_stup = @li_stupen, tarif = @ldc_tarif, os_hodn = @ldc_os_hodn, " +
                                   " prem_cast = @ldc_prem_cast, typ_mzdy = @li_typ_mzdy, jkz = @ll_jkz, prac_kateg = @li_prac_kateg, typ_kal = @li_typ_kal, smena = @li_smena, hod_uvazek = @ldc_uvazek, " +
                                   " pripl_vedeni = @ldc_vedeni, pripl_zvlastni = @ldc_zvlastni, smluv_pom_uv = @ldc_smluv_pom_uv, garance_castka = @ldc_garance_castka" +
                                   " WHERE os_cislo = @adc_os_cislo and cislo_pom = @ai_cislo_pom and platnost_od = @ld_datum_akt_platneho";

                    ParametryPrikazu par = new ParametryPrikazu();
                    par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                    par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                    par.Add(new VelmeZo("ls_prac_str", DbType.String, ls_prac_str?.Trim()));
                    par.Add(new VelmeZo("ll_id_pracmist", DbType.Int32, ll_id_pracmist_new));
                    par.Add(new VelmeZo("li_trida", DbType.Int16, li_trida));
                    par.Add(new VelmeZo("li_stupen", DbType.Int16, li_stupen));
                    par.Add(new VelmeZo("ldc_tarif", DbType.Decimal, ldc_tarif));
                    par.Add(new VelmeZo("ldc_os_hodn", DbType.Decimal, ldc_os_hodn));
                    par.Add(new VelmeZo("ldc_prem_cast", DbType.Decimal, ldc_prem_cast));
                    par.Add(new VelmeZo("li_typ_mzdy", DbType.Int16, li_typ_mzdy_new));
                    par.Add(new VelmeZo("ll_jkz", DbType.Int32, ll_jkz));
                    par.Add(new VelmeZo("li_prac_kateg", DbType.Int16, li_kateg));
                    par.Add(new VelmeZo("li_typ_kal", DbType.Int16, li_typ_kal_new));
                    par.Add(new VelmeZo("li_smena", DbType.Int16, li_smena));
                    par.Add(new VelmeZo("ldc_uvazek", DbType.Decimal, ldc_uvazek));
                    par.Add(new VelmeZo("ldc_vedeni", DbType.Decimal, ldc_pripl_vedeni));
                    par.Add(new VelmeZo("ldc_zvlastni", DbType.Decimal, ldc_pripl_zvlastni));
                    par.Add(new VelmeZo("ldc_smluv_pom_uv", DbType.Decimal, ldc_smluv_pom_uv));
                    par.Add(new VelmeZo("ldc_garance_castka", DbType.Decimal, ldc_garance_castka));
                    par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));

                    // When no row is updated, ld_datum_max stays null, so no archive entries and
                    // no copying into later rows follow; only a message is added.
                    if (SqlPrikaz.ExecuteNonQuery(ls_prikaz, false, par) == 0)
                    {
                        _synchroPostupOznameni = string.Format("Chyba! Nepodařilo se změnit údaje v pracovním postupu. Os. číslo = {0}, číslo pom. = {1}, platnost od = {2}.", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                    }
                    else
                    {
                        // Here the threshold is the row's own start, and ld_datum_max is the start
                        // of the next row, if there is one.
                        ld_ukonc_minus1 = ld_datum_akt_platneho.Value;
                        ls_prikaz = "SELECT min(platnost_od) FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_od > {2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                        ld_datum_max = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);

                        // ls_where identifies the updated row in each archive entry written by
                        // DBArch.Insert, together with the old value, the new value and the caller
                        // name.
                        string ls_where = string.Format("os_cislo={0} and cislo_pom={1} and platnost_od={2}", adc_os_cislo, ai_cislo_pom, SqlPrikaz.ValueToString(ld_datum_akt_platneho));
                        if (ls_prac_str != ls_prac_str_old)
                        {
                            DBArch.Insert("prac_postup", "prac_str", ls_prac_str_old, ls_prac_str, ls_where, "SynchroPomerPostup");
                            ls_fldList += "prac_str,";
                        }
                        if (ll_id_pracmist_new != ll_id_pracmist_old)
                        {
                            DBArch.Insert("prac_postup", "id_pracmist", ll_id_pracmist_old, ll_id_pracmist_new, ls_where, "SynchroPomerPostup");
                            ls_fldList += "id_pracmist,";
                        }
                        if (li_trida != li_trida_old)
                        {
                            DBArch.Insert("prac_postup", "trida", li_trida_old, li_trida, ls_where, "SynchroPomerPostup");
                            ls_fldList += "trida,";
                        }
                        if (li_stupen != li_stupen_old)
                        {
                            DBArch.Insert("prac_postup", "mzd_stup", li_stupen_old, li_stupen, ls_where, "SynchroPomerPostup");
                            ls_fldList += "mzd_stup,";
                        }
                        if (ldc_tarif != ldc_tarif_old)
                        {
                            // Decimals are archived as text from ToString, which follows the
                            // current culture; a null nullable decimal gives an empty string.
                            DBArch.Insert("prac_postup", "tarif", ldc_tarif_old.ToString(), ldc_tarif.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "tarif,";
                        }
                        if (ldc_os_hodn != ldc_os_hodn_old)
                        {
                            DBArch.Insert("prac_postup", "os_hodn", ldc_os_hodn_old.ToString(), ldc_os_hodn.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "os_hodn,";
                        }
                        if (ldc_prem_cast != ldc_prem_cast_old)
                        {
                            DBArch.Insert("prac_postup", "prem_cast", ldc_prem_cast_old.ToString(), ldc_prem_cast.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "prem_cast,";
                        }
                        if (li_typ_mzdy_new != li_typ_mzdy_old)
                        {
                            DBArch.Insert("prac_postup", "typ_mzdy", li_typ_mzdy_old, li_typ_mzdy_new, ls_where, "SynchroPomerPostup");
                            ls_fldList += "typ_mzdy,";
                        }
                        if (ll_jkz != ll_jkz_old)
                        {
                            DBArch.Insert("prac_postup", "jkz", ll_jkz_old, ll_jkz, ls_where, "SynchroPomerPostup");
                            ls_fldList += "jkz,";
                        }
                        if (li_kateg != li_kateg_old)
                        {
                            DBArch.Insert("prac_postup", "prac_kateg", li_kateg_old, li_kateg, ls_where, "SynchroPomerPostup");
                            ls_fldList += "prac_kateg,";
                        }
                        if (li_typ_kal_new != li_typ_kal_old)
                        {
                            DBArch.Insert("prac_postup", "typ_kal", li_typ_kal_old, li_typ_kal_new, ls_where, "SynchroPomerPostup");
                            ls_fldList += "typ_kal,";
                        }
                        if (li_smena != li_smena_na_mesic_old)
                        {
                            DBArch.Insert("prac_postup", "smena", li_smena_na_mesic_old, li_smena, ls_where, "SynchroPomerPostup");
                            ls_fldList += "smena,";
                        }
                        if (ldc_uvazek_old != ldc_uvazek)
                        {
                            DBArch.Insert("prac_postup", "hod_uvazek", ldc_uvazek_old.ToString(), ldc_uvazek.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "hod_uvazek,";
                        }
                        if (ldc_pripl_vedeni != ldc_pripl_vedeni_old)
                        {
                            DBArch.Insert("prac_postup", "pripl_vedeni", ldc_pripl_vedeni_old.ToString(), ldc_pripl_vedeni.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "pripl_vedeni,";
                        }
                        if (ldc_pripl_zvlastni != ldc_pripl_zvlastni_old)
                        {
                            DBArch.Insert("prac_postup", "pripl_zvlastni", ldc_pripl_zvlastni_old.ToString(), ldc_pripl_zvlastni.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "pripl_zvlastni,";
                        }
                        if (ldc_smluv_pom_uv != ldc_smluv_pom_uv_old)
                        {
                            DBArch.Insert("prac_postup", "smluv_pom_uv", ldc_smluv_pom_uv_old.ToString(), ldc_smluv_pom_uv.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "smluv_pom_uv,";
                        }
                        if (ldc_garance_castka != ldc_garance_castka_old)
                        {
                            DBArch.Insert("prac_postup", "garance_castka", ldc_garance_castka_old.ToString(), ldc_garance_castka.ToString(), ls_where, "SynchroPomerPostup");
                            ls_fldList += "garance_castka,";
                        }
                    }
                }
                // Final step on both paths: makes the end of the history agree with the relation's
                // end date.
                ld_datum_akt_platneho = null;
                // With no end date, one row must stay open. If no row has a NULL end, the latest
                // row is reopened.
                if (ld_skutecnyUkonc == null)
                {
                    ls_prikaz = "SELECT platnost_od FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_do IS NULL", adc_os_cislo, ai_cislo_pom);
                    ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                    if (ld_datum_akt_platneho == null)
                    {
                        ls_prikaz = "SELECT max(platnost_od) FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom);
                        ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                        if (ld_datum_akt_platneho != null)
                        {
                            ls_prikaz = "UPDATE prac_postup SET platnost_do = NULL WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";
                            ParametryPrikazu par = new ParametryPrikazu();
                            par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                            par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                            par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));
                            SqlPrikaz.ExecuteNonQuery(ls_prikaz, true, par);
                        }
                    }
                }
                else
                {
                    // With a known end date, the open-ended row is closed on it. If no row is
                    // open, the latest row's end is overwritten with it instead.
                    ls_prikaz = "SELECT platnost_od FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} AND platnost_do IS NULL", adc_os_cislo, ai_cislo_pom);
                    ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                    if (ld_datum_akt_platneho != null)
                    {
                        ls_prikaz = "UPDATE prac_postup SET platnost_do = @ld_ukonc WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom and platnost_od = @ld_datum_akt_platneho";
                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("ld_ukonc", DbType.DateTime, ld_skutecnyUkonc));
                        par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                        par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                        par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));
                        SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                    }
                    else
                    {
                        ld_datum_akt_platneho = null;
                        ls_prikaz = "SELECT MAX(platnost_od) FROM prac_postup" + string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}", adc_os_cislo, ai_cislo_pom);
                        ld_datum_akt_platneho = SqlPrikaz.ExecuteScalarDateTime(ls_prikaz);
                        if (ld_datum_akt_platneho != null)
                        {
                            ls_prikaz = "UPDATE prac_postup SET platnost_do = @ld_ukonc WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od = @ld_datum_akt_platneho";
                            ParametryPrikazu par = new ParametryPrikazu();
                            par.Add(new VelmeZo("ld_ukonc", DbType.DateTime, ld_skutecnyUkonc));
                            par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                            par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                            par.Add(new VelmeZo("ld_datum_akt_platneho", DbType.DateTime, ld_datum_akt_platneho));
                            SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                        }
                    }
                }

                // Copying into later rows happens only when a next row exists and starts after the
                // threshold. For each changed column, pending prac_pom changes in timer_data from
                // ld_datum_max on are dropped, and the new value is written into every row
                // starting on or after ld_datum_max. Example: if tarif changed on the current row
                // and the next row starts three months later, that row and all later ones get the
                // new tarif.
                if (ld_datum_max != null && ld_datum_max > ld_ukonc_minus1)
                {
                    // Removing the trailing comma keeps Split from producing an empty last entry.
                    // With no changes the list is empty, and Split returns a single empty name.
                    ls_fldList = ls_fldList.TrimEnd(',');
                    string[] fields = ls_fldList.Split(',');
                    foreach (string l_field in fields)
                    {
                        ll_budoucizmena_id = null;
                        // The name is pasted into the SQL text; it is one of the fixed column
                        // names appended above, or empty.
                        ls_prikaz = "SELECT id FROM timer_sez WHERE tabulka = 'prac_pom' AND polozka = '" + l_field + "'";
                        // The result is 0 when the column has no registered future changes, and
                        // then only the update below runs.
                        ll_budoucizmena_id = SqlPrikaz.ExecuteScalarInt32(ls_prikaz, 0);
                        ParametryPrikazu par = null;
                        if (ll_budoucizmena_id > 0)
                        {
                            // Although the parameter is named ld_zacatek_nasledujici, it carries
                            // ld_datum_max, the start of the next row.
                            ls_prikaz = "DELETE timer_data WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND plati_od >= @ld_zacatek_nasledujici AND id = @ll_budoucizmena_id";
                            par = new ParametryPrikazu();
                            par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                            par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                            par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                            par.Add(new VelmeZo("ll_budoucizmena_id", DbType.Int32, ll_budoucizmena_id));
                            SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                        }
                        // One case per collected column. Each case writes the new prac_pom value
                        // into all rows from ld_datum_max on, whatever those rows held before.
                        switch (l_field)
                        {
                            case "prac_str":
                                ls_prikaz = "UPDATE prac_postup SET prac_str = @ls_prac_str WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ls_prac_str", DbType.String, ls_prac_str));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "id_pracmist":
                                ls_prikaz = "UPDATE prac_postup SET id_pracmist = @ll_id_pracmist WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ll_id_pracmist", DbType.Int32, ll_id_pracmist_new));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);

                                break;
                            case "trida":
                                ls_prikaz = "UPDATE prac_postup SET trida = @li_trida WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_trida", DbType.Int16, li_trida));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "mzd_stup":
                                ls_prikaz = "UPDATE prac_postup SET mzd_stup = @li_stupen WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_stupen", DbType.Int16, li_stupen));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "tarif":
                                ls_prikaz = "UPDATE prac_postup SET tarif = @ldc_tarif WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_tarif", DbType.Decimal, ldc_tarif));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "os_hodn":
                                ls_prikaz = "update prac_postup SET os_hodn = @ldc_os_hodn WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_os_hodn", DbType.Decimal, ldc_os_hodn));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "prem_cast":
                                ls_prikaz = "UPDATE prac_postup SET prem_cast = @ldc_prem_cast WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_prem_cast", DbType.Decimal, ldc_prem_cast));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "typ_mzdy":
                                ls_prikaz = "UPDATE prac_postup SET typ_mzdy = @li_typ_mzdy WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_typ_mzdy", DbType.Int16, li_typ_mzdy_new));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "jkz":
                                ls_prikaz = "UPDATE prac_postup SET jkz = @ll_jkz WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ll_jkz", DbType.Int32, ll_jkz));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "prac_kateg":
                                ls_prikaz = "UPDATE prac_postup SET prac_kateg = @li_prac_kateg WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_prac_kateg", DbType.Int16, li_kateg));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "typ_kal":
                                ls_prikaz = "UPDATE prac_postup SET typ_kal = @li_typ_kal WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_typ_kal", DbType.Int16, li_typ_kal_new));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "smena":
                                ls_prikaz = "UPDATE prac_postup SET smena = @li_smena WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("li_smena", DbType.Int16, li_smena));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "hod_uvazek":
                                ls_prikaz = "UPDATE prac_postup SET hod_uvazek = @ldc_uvazek WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_uvazek", DbType.Decimal, ldc_uvazek));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "pripl_vedeni":
                                ls_prikaz = "UPDATE prac_postup SET pripl_vedeni = @ldc_vedeni WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_vedeni", DbType.Decimal, ldc_pripl_vedeni));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "pripl_zvlastni":
                                ls_prikaz = "UPDATE prac_postup SET pripl_zvlastni = @ldc_zvlastni WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_zvlastni", DbType.Decimal, ldc_pripl_zvlastni));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "smluv_pom_uv":
                                ls_prikaz = "UPDATE prac_postup SET smluv_pom_uv = @ldc_smluv_pom_uv WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_smluv_pom_uv", DbType.Decimal, ldc_smluv_pom_uv));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            case "garance_castka":
                                ls_prikaz = "UPDATE prac_postup SET garance_castka = @ldc_garance_castka WHERE os_cislo = @adc_os_cislo AND cislo_pom = @ai_cislo_pom AND platnost_od >= @ld_zacatek_nasledujici";
                                par = new ParametryPrikazu();
                                par.Add(new VelmeZo("ldc_garance_castka", DbType.Decimal, ldc_garance_castka));
                                par.Add(new VelmeZo("adc_os_cislo", DbType.Decimal, adc_os_cislo));
                                par.Add(new VelmeZo("ai_cislo_pom", DbType.Int16, ai_cislo_pom));
                                par.Add(new VelmeZo("ld_zacatek_nasledujici", DbType.DateTime, ld_datum_max));
                                SqlPrikaz.ExecuteNonQuery(ls_prikaz, ref par);
                                break;
                            // Names outside the list, including the empty name, change nothing
                            // here.
                            default:
                                break;
                        }
                    }
                }
            }
            // Returns the collected messages, or an empty string when the run produced none.
            return _synchroPostupOznameni;
        }
        #endregion Public methods

        #region Static methods

        /// <summary>
        /// Accepts a name only if, after trimming, it is non-empty and made only of letters, digits
        /// and underscores. char.IsLetterOrDigit also admits non-ASCII letters such as accented
        /// ones. Anything else, including null or a name with a space or a dot, throws
        /// ArgumentException.
        /// </summary>
        private static string _nazevSloupce(string sloupec)
        {
            string nazev = sloupec?.Trim();
            if (string.IsNullOrEmpty(nazev) || !nazev.All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                throw new ArgumentException("Neplatný název sloupce.", nameof(sloupec));
            }
            return nazev;
        }

        private static DataTable _createTable()
        {
            // Table shape shared by both Get variants. The readers fill these columns by name, so
            // renaming a column here means renaming it in every assignment.
            return new DataTable
                {
                    Columns ={
                            {"os_cislo",typeof (decimal)}, 
                            {"cislo_pom",typeof (short)}, 
                            {"id_pracmist",typeof (int)}, 
                            {"trida",typeof (short)}, 
                            {"mzd_stup",typeof (short)}, 
                            {"tarif",typeof (decimal)}, 
                            {"os_hodn",typeof (decimal)}, 
                            {"prem_cast",typeof (decimal)}, 
                            {"pripl_vedeni",typeof (decimal)}, 
                            {"pripl_zvlastni",typeof (decimal)}, 
                            {"typ_mzdy",typeof (short)}, 
                            {"prac_str",typeof (string)}, 
                            {"jkz",typeof (int)}, 
                            {"prac_kateg",typeof (short)}, 
                            {"smena",typeof (short)}, 
                            {"typ_kal",typeof (short)}, 
                            {"hod_uvazek",typeof (decimal)},
                            {"platnost_od",typeof(DateTime)},
                            {"platnost_do",typeof(DateTime)},
                            {"poznamka", typeof(string) },
                            {"garance_castka", typeof(decimal) }
                            }
                };
        }

        /// <summary>
        /// Vrací hodnotu buňky a indisáře, kde v tabulce se nachází
        /// </summary>
        /// <param name="table">tabulka</param>
        ///             ///<param name="column">název sloupce</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GetValue(DataTable table, string column, out object hodnota)
        {
            // Reads from the first row only and returns false, with hodnota null, when the column
            // is missing or the table is empty. A DBNull cell still returns true, with DBNull as
            // the value.
            hodnota = null;
            if (table.Columns.Contains(column) && table.Rows.Count > 0)
            {
                hodnota = table.Rows[0][column];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vrací hodnotu String a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        ///             ///<param name="column">název sloupce</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GetValueString(DataTable table, string column, out string hodnota)
        {
            object lo_value = null;

            // Defaults to an empty string rather than null when nothing is found; converting the
            // found object is left to GetNullOrData.GetString.
            hodnota = "";

            if (GetValue(table, column, out lo_value))
            {
                hodnota = GetNullOrData.GetString(lo_value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vrací hodnotu Int32 a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        ///             ///<param name="column">název sloupce</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GetValueInt32(DataTable table, string column, out int? hodnota)
        {
            object lo_value = null;

            // Returns true whenever the column exists in a non-empty table; converting the value,
            // DBNull included, is left to GetNullOrData.GetInt32.
            hodnota = null;

            if (GetValue(table, column, out lo_value))
            {
                hodnota = GetNullOrData.GetInt32(lo_value);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Vrací hodnotu Int16 a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        ///             ///<param name="column">název sloupce</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GetValueInt16(DataTable table, string column, out short? hodnota)
        {
            object lo_value = null;

            // Same pattern as GetValueInt32, with the Int16 reader for the short columns of
            // _createTable.
            hodnota = null;

            if (GetValue(table, column, out lo_value))
            {
                hodnota = GetNullOrData.GetInt16(lo_value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vrací hodnotu Decimal a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        ///             ///<param name="column">název sloupce</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GetValueDecimal(DataTable table, string column, out decimal? hodnota)
        {
            object lo_value = null;

            // Same pattern again, with the decimal reader used for the money and hod_uvazek
            // columns.
            hodnota = null;

            if (GetValue(table, column, out lo_value))
            {
                hodnota = GetNullOrData.GetDecimal(lo_value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vrací id pracoviště a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Id_pracmist(DataTable table, out int? hodnota)
        {
            // Each named accessor below fixes one column name of _createTable and uses the typed
            // reader matching its type. All of them read the first row only, which in a table from
            // the relation overload of Get is the row with the earliest platnost_od.
            return GetValueInt32(table, "id_pracmist", out hodnota);
        }

        /// <summary>
        /// Vrací třídu a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Trida(DataTable table, out short? hodnota)
        {
            return GetValueInt16(table, "trida", out hodnota);
        }

        /// <summary>
        /// Vrací mzdový stupeň a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Mzd_stup(DataTable table, out short? hodnota)
        {
            // Same Int16 reader as trida, since mzd_stup is also a short column.
            return GetValueInt16(table, "mzd_stup", out hodnota);
        }

        /// <summary>
        /// Vrací tarif a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Tarif(DataTable table, out decimal? hodnota)
        {
            // tarif is a decimal column, so a present value comes back through GetValueDecimal.
            return GetValueDecimal(table, "tarif", out hodnota);
        }

        /// <summary>
        /// Vrací osobní hodnocení a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Os_hodn(DataTable table, out decimal? hodnota)
        {
            return GetValueDecimal(table, "os_hodn", out hodnota);
        }

        /// <summary>
        /// Vrací prémií a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Prem_cast(DataTable table, out decimal? hodnota)
        {
            return GetValueDecimal(table, "prem_cast", out hodnota);
        }

        /// <summary>
        /// Vrací pravidelný příplatek vedoucího a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Pripl_vedeni(DataTable table, out decimal? hodnota)
        {
            return GetValueDecimal(table, "pripl_vedeni", out hodnota);
        }

        /// <summary>
        /// Vrací pravidelný zvláštní příplatek a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Pripl_zvlastni(DataTable table, out decimal? hodnota)
        {
            return GetValueDecimal(table, "pripl_zvlastni", out hodnota);
        }

        /// <summary>
        /// Vrací typ mzdy a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Typ_mzdy(DataTable table, out short? hodnota)
        {
            return GetValueInt16(table, "typ_mzdy", out hodnota);
        }

        /// <summary>
        /// Vrací pracovní pozici a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Prac_str(DataTable table, out string hodnota)
        {
            // Goes through GetValueString, so a missing column or an empty table gives an empty
            // string, not null.
            return GetValueString(table, "prac_str", out hodnota);
        }

        /// <summary>
        /// Vrací jednotkovou kalkulaci nákladů mzdy a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Jkz(DataTable table, out int? hodnota)
        {
            // jkz is an int column in _createTable, hence the Int32 reader.
            return GetValueInt32(table, "jkz", out hodnota);
        }

        /// <summary>
        /// Vrací kategorii práce a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Prac_kateg(DataTable table, out short? hodnota)
        {
            return GetValueInt16(table, "prac_kateg", out hodnota);
        }

        /// <summary>
        /// Vrací počet směn na měsíc a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Smena(DataTable table, out short? hodnota)
        {
            // smena is stored as short, so the Int16 reader is used.
            return GetValueInt16(table, "smena", out hodnota);
        }

        /// <summary>
        /// Vrací typ kalendáře a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Typ_kal(DataTable table, out short? hodnota)
        {
            return GetValueInt16(table, "typ_kal", out hodnota);
        }

        /// <summary>
        /// Vrací pracovní úvazek a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool Hod_uvazek(DataTable table, out decimal? hodnota)
        {
            // hod_uvazek is returned as decimal?; no 7.5 default is applied here, unlike in
            // SynchroPomerPostup.
            return GetValueDecimal(table, "hod_uvazek", out hodnota);
        }

        /// <summary>
        /// Vrací garantovanou částku a indisáře, kde v tabulce se nachází
        /// </summary>
        ///  /// <param name="table">tabulka</param>
        /// <param name="hodnota">hodnota</param>
        /// <returns>indikátor</returns>
        public static bool GaranceCastka(DataTable table, out decimal? hodnota)
        {
            // garance_castka is filled only by the relation overload of Get; tables from the
            // column overload leave it DBNull.
            return GetValueDecimal(table, "garance_castka", out hodnota);
        }

        #endregion Static methods

        /// <summary>
        /// Vrací datum platnosti zadané hodnoty. Funkce je nezávislá na správné logice v pracovním postupu (ve všech možných záznamech je stejná)
        /// </summary>
        /// <param name="os_cislo">os. číslo</param>
        /// <param name="cislo_pom">číslo pracovního poměru</param>
        /// <param name="datum">datum platnosti</param>
        /// <param name="sloupec_s_hodnotou">název sloupce, kde se nachází hodnota</param>
        /// <param name="as_hodnota">hodnota, která se má hledat</param>
        /// <returns>datum platnosti</returns>
        public static DateTime PlatnostHodnotyOd(decimal os_cislo, short cislo_pom, DateTime datum,
                                                 string sloupec_s_hodnotou, string as_hodnota)
        {
            string ls_sql;
            // Finds since when as_hodnota has held without a break. Rows starting on or before
            // datum are read newest first: each matching row moves the candidate start back, and
            // the first differing row ends the search. Example: rows starting in months 1, 4 and 7
            // with values x, y, y and datum in month 8 give the start in month 4. If no row
            // differs, including when there are no rows, DateTime.MinValue is returned.
            DateTime ld_return=DateTime.MinValue;

            // A null hodnota is compared as an empty string, which is also what a NULL column
            // value becomes, so searching for null finds rows with an empty or NULL column.
            if (as_hodnota == null)
                as_hodnota = "";
            else
                as_hodnota = as_hodnota.Trim();
            // The column name is checked by _nazevSloupce because it is concatenated into the
            // statement.
            ls_sql = "select platnost_od," + _nazevSloupce(sloupec_s_hodnotou) + " from prac_postup " +
                     " where os_cislo=@os_cislo " +
                     " and cislo_pom=@cislo_pom " +
                     " and platnost_od<=@datum " +
                     " order by platnost_od Desc";

            // datum is bound as DbType.Date, a date-only type, unlike the DateTime parameters used
            // elsewhere in this class.
            ParametryPrikazu par =new ParametryPrikazu
                {
                    new VelmeZo("os_cislo",DbType.Decimal,os_cislo),
                    new VelmeZo("cislo_pom",DbType.Int16,cislo_pom),
                    new VelmeZo("datum",DbType.Date,datum)
                };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql,par))
            {
                DateTime? ld_datum_last = null;
                while (dr.Read())
                {
                    // A NULL platnost_od reads as default(DateTime).
                    DateTime ld_datum_act = GetNullOrData.GetDateTime(dr, 0, default(DateTime));
                    // Values are compared as trimmed text from Convert.ToString, which follows the
                    // current culture. A decimal must therefore be given in that culture's format,
                    // e.g. with a decimal comma where that is the local separator.
                    string ls_found_value = dr[1] == DBNull.Value ? "" : Convert.ToString(dr[1]).Trim();
                    if (ls_found_value != as_hodnota)
                    {
                        ld_return = ld_datum_last.Value;
                        break;
                    }
                    else
                        ld_datum_last = ld_datum_act;
                }

            }
            return ld_return;
        }

        public static void FixMissingRowsInDB(decimal osCislo, short cisloPom)
        {
            // Repairs the two ends of a relation's history. The relation must exist in prac_pom,
            // otherwise an exception is thrown. The history is then checked for a row starting on
            // datum_nastupu and a row ending on datum_ukonc.
            if(SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_pom"+
                                        string.Format(" WHERE os_cislo = {0}",osCislo)+
                                        string.Format(" AND cislo_pom = {0}",cisloPom))==0)
            {
                throw new Exception(string.Format("Neexistuje odpovídající pracovní poměr! Os. číslo: {0}, číslo pom.: {1}.", osCislo, cisloPom));
            }
            string ls_prikaz = "SELECT datum_nastupu, datum_ukonc FROM prac_pom"+
                               string.Format(" WHERE os_cislo = {0} and cislo_pom = {1}",osCislo,cisloPom);
            int actualDatumNastupuCount=0;
            int actualDatumUkoncCount=0;
            using(var dr= SqlPrikaz.ExecuteReader(ls_prikaz))
            {
                if(dr.Read())
                {
                    // datum_nastupu is required here; a NULL makes .Value throw
                    // InvalidOperationException.
                    DateTime datumNastupu=GetNullOrData.GetDateTime(dr,"datum_nastupu").Value;
                    DateTime? datumUkonc=GetNullOrData.GetDateTime(dr,"datum_ukonc");
                    // Counts rows starting exactly on the entry date.
                    actualDatumNastupuCount=(int)SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_postup"+
                                                                     string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}",osCislo,cisloPom)+
                                                                     " AND platnost_od = "+SqlPrikaz.ValueToString(datumNastupu));
                    // The end count uses IS for a missing end date so that open-ended rows are
                    // counted, because = never matches NULL.
                    actualDatumUkoncCount=(int)SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_postup"+
                        string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1}",osCislo,cisloPom)+
                        " AND platnost_do "+(datumUkonc==null ? "is " : "= ")+SqlPrikaz.ValueToString(datumUkonc));
                    // Neither end is present: a full variant-2 synchronization adjusts or rebuilds
                    // the history.
                    if (actualDatumNastupuCount==0 && actualDatumUkoncCount == 0)
                    {
                        Prac_postup.SynchroPomerPostup(osCislo, cisloPom, 2);
                        return;
                    }
                    else if (actualDatumNastupuCount == 1 && actualDatumUkoncCount == 0)
                    {
                        // The start is present but no row has the matching end: the latest row
                        // gets the relation's end date, which may be NULL and then reopens it. Any
                        // other combination, e.g. both ends present or several rows on the start
                        // date, is left unchanged.
                        DateTime? maxDatumPlatiOd = SqlPrikaz.ExecuteScalarDateTime("SELECT MAX(platnost_od) FROM prac_postup"+
                                                                                        string.Format(" WHERE os_cislo = {0} AND cislo_pom = {1} ",osCislo,cisloPom)); 
                        if (maxDatumPlatiOd != null)
                        {
                            string ls_izmena = "UPDATE prac_postup SET platnost_do = @datumUkonc WHERE os_cislo = @osCislo AND cislo_pom = @cisloPom and platnost_od = @maxPlatiOd";
                            var par = new ParametryPrikazu();
                            par.Add(new VelmeZo("datumUkonc", DbType.DateTime, datumUkonc));
                            par.Add(new VelmeZo("osCislo", DbType.Decimal, osCislo));
                            par.Add(new VelmeZo("cisloPom", DbType.Int16, cisloPom));
                            par.Add(new VelmeZo("maxPlatiOd", DbType.DateTime, maxDatumPlatiOd));
                            SqlPrikaz.ExecuteNonQuery(ls_izmena, ref par);
                        }
                    }
                 }
            }  
        }

        /// <summary>
        /// Vrací datum platnosti zadané hodnoty. Funkce je nezávislá na správné logice v pracovním postupu (ve všech možných záznamech je stejná) - pouze od kterého datumu platnosti byla nalezena
        /// </summary>
        /// <param name="os_cislo">os. číslo</param>
        /// <param name="cislo_pom">číslo pracovního poměru</param>
        /// <param name="datum">datum platnosti</param>
        /// <param name="sloupec_s_hodnotou">název sloupce, kde se nachází hodnota</param>
        /// <param name="as_hodnota">hodnota, která se má hledat</param>
        /// <returns>datum platnosti</returns>
        public static DateTime? PlatnostHodnotyDo(decimal os_cislo, short cislo_pom, DateTime datum,
                                                 string sloupec_s_hodnotou, string as_hodnota)
        {
            string ls_sql;
            // Mirror of PlatnostHodnotyOd forward in time: rows ending on or after datum are read
            // in order of platnost_do. Each matching row moves the result to its end, and the
            // first differing row stops the scan. Example: rows ending in months 3, 6 and 9 with
            // values y, y, x and datum in month 2 give the end in month 6. Returns null when the
            // first row differs or no row qualifies.
            DateTime? ld_return;

            if (as_hodnota == null)
                as_hodnota = "";
            else
                as_hodnota = as_hodnota.Trim();
            // Open-ended rows have a NULL platnost_do, which fails the >= test, so they never take
            // part. A value that holds up to the open row yields the end of the last closed
            // matching row.
            ls_sql = "select platnost_do," + _nazevSloupce(sloupec_s_hodnotou) + " from prac_postup " +
                     " where os_cislo=@os_cislo " +
                     " and cislo_pom=@cislo_pom " +
                     " and platnost_do>=@datum " +
                     " order by platnost_do Asc";

            ParametryPrikazu par=new ParametryPrikazu
                {
                    new VelmeZo("os_cislo",DbType.Decimal,os_cislo), 
                    new VelmeZo("cislo_pom",DbType.Int16,cislo_pom),
                    new VelmeZo("datum",DbType.Date,datum)
                };
            ld_return = null;
            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql,par))
            {
                while (dr.Read())
                {
                    // A NULL platnost_do cannot occur here because of the >= filter, but the
                    // nullable reader keeps the result type matching ld_return.
                    DateTime? ld_datum_act = GetNullOrData.GetDateTime(dr, 0);
                    // Same text comparison as in PlatnostHodnotyOd: trimmed, culture-dependent,
                    // with NULL read as an empty string.
                    string ls_found_value = dr[1] == DBNull.Value ? "" : Convert.ToString(dr[1]).Trim();
                    if (ls_found_value != as_hodnota)
                    {
                        break;
                    }
                    else
                        ld_return = ld_datum_act;
                }

            }
            return ld_return;
        }
    }
}
