/*
 * Manages doctor examination slots and employee sign-ups stored in lekar_terminy and
 * lekar_prihlaseni. GenerujTerminy expands the weekly schedule in lekar_prdoba into dated slots
 * through GenerujCasoveUseky and inserts only those not already stored. NabidkaTerminu and
 * SeznamPrihlasenych read slots and sign-ups into DataTables for display. Sign-up and sign-off
 * never delete rows: Prihlasit and Odhlasit each append a record of type 'P' or 'O'. The newest
 * record (highest id) per employee and slot decides whether that employee counts as signed up, and
 * PocetPrihlasenych, JePrihlasenNaTermin and the listing queries all use this rule. Capacity,
 * blocking and deletion checks rely on that count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data;

using System.ComponentModel;
using System.Data.SqlClient;

using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.LekarskaEvidence
{
    [System.ComponentModel.DataObject]
    public class RezervaceProhlidek
    {
        #region GENEROVÁNÍ PROHLÍDEK

        /// <summary>
        /// Returns -1 for an empty doctor list or if any day failed to parse. Otherwise it returns
        /// the number of newly inserted slots. aLekar is a semicolon-separated list of numeric
        /// doctor ids.
        /// </summary>
        public int GenerujTerminy(DateTime aOd, DateTime aDo, string aLekar)
        {
            if (aLekar.IsNullOrEmpty()) return -1;

            int _chyba = 0;
            int _pocet = 0;

            List<GenerovanyTermin> _term = new List<GenerovanyTermin>();

            DataTable _harmonogram = new DataTable();
            DataTable _vstupniData = new DataTable();

            // The whole schedule table is loaded once and filtered in memory for each doctor and
            // day.
            _harmonogram = SqlPrikaz.ExecuteCommand("SELECT id, lekar, den, cas_od, cas_do, pauza_od, pauza_do, misto, interval, kapacita FROM lekar_prdoba");

            TimeSpan _rozsah = aDo - aOd;
            // The range includes both ends. Only whole days count, so aOd 1 March and aDo 3 March
            // give 3 days.
            int _poctDni = _rozsah.Days + 1;
            string[] _arrLekari = aLekar.Split(';');

            int[] _pocet2;
            _pocet2 = new int[_arrLekari.Length];

            for (int i = 0; i < _arrLekari.Length; i++)
            {
                // int.Parse sits outside the try block, so a non-numeric id throws out of the
                // method instead of setting -1.
                int lekar = int.Parse(_arrLekari[i]);

                // One object is reused for every day of this doctor. All its fields used for slot
                // generation are overwritten before each call.
                PracovniDen _denne = new PracovniDen();

                for (int j = 0; j < _poctDni; j++)
                {
                    DateTime _datum = aOd.AddDays(j);
                    // DayOfWeek gives Sunday as 0 and Saturday as 6, and the den column is matched
                    // against these values.
                    int _denTydne = (int)_datum.DayOfWeek;
                    DataRow[] _drs = _harmonogram.Select(String.Format("lekar = {0} AND den = {1}", lekar, _denTydne));

                    // Days with no schedule row are skipped. If there are several matching rows,
                    // only the first is used.
                    if (_drs.Length != 0)
                    {
                        try
                        {
                            DataRow _dr = _drs[0];

                            _denne.Lekar = lekar;
                            _denne.DenTydne = _denTydne;
                            _denne.Kapacita = Convert.ToInt32(_dr["kapacita"]);
                            _denne.Interval = Convert.ToInt32(_dr["interval"]);
                            // Times are stored as four digits such as "0730", which becomes 07:30
                            // on that date.
                            _denne.CasOd = _datum.Add(TimeSpan.ParseExact(((string)_dr["cas_od"]).Trim(), "hhmm", System.Globalization.CultureInfo.CurrentCulture));
                            _denne.CasDo = _datum.Add(TimeSpan.ParseExact(((string)_dr["cas_do"]).Trim(), "hhmm", System.Globalization.CultureInfo.CurrentCulture));
                            _denne.PauzaOd = _datum.Add(TimeSpan.ParseExact(((string)_dr["pauza_od"]).Trim(), "hhmm", System.Globalization.CultureInfo.CurrentCulture));
                            _denne.PauzaDo = _datum.Add(TimeSpan.ParseExact(((string)_dr["pauza_do"]).Trim(), "hhmm", System.Globalization.CultureInfo.CurrentCulture));
                            _denne.Misto = (string)_dr["misto"];

                            // A day whose start is not before its end produces no slots.
                            if (_denne.CasOd < _denne.CasDo) GenerujCasoveUseky(_denne, ref _term);
                        }
                        catch (FormatException)
                        {
                            // A parse failure marks the result as -1 but does not stop processing.
                            // Slots from other days are still inserted.
                            _chyba = -1;
                        }
                        catch (Exception ex)
                        {
                            string s = ex.Message + " Upřesnění: " + ex.InnerException;
                            _chyba = -1;
                        }
                    }
                }
            }

            // The {0} placeholder is left for InsertWithSerial, which is given the table name and
            // the id key column.
            string _cmd = "INSERT INTO lekar_terminy (id, lekar, termin, cas_od, cas_do, misto, kapacita, stav, datum) VALUES ({0}, @lekar, @termin, @cas_od, @cas_do, @misto, @kapacita, @stav, @datum)";

            _term.ToDataTable();

            foreach (var gt in _term)
            {
                int lekar = gt.Lekar;
                DateTime den = gt.Datum;

                // The duplicate check matches doctor, day, start, end and place. Running the
                // generation twice over the same range therefore inserts nothing new.
                string CmdSelect = "SELECT Count(id) FROM lekar_terminy WHERE lekar = " + lekar + " and termin = " + SqlPrikaz.DateTimeToString(den);
                CmdSelect += " and cas_od = @cas_od and cas_do = @cas_do and misto = @misto";

                ParametryPrikazu prm = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(prm, "lekar", DbType.Int32, gt.Lekar);
                SqlPrikaz.AddInParametr(prm, "termin", DbType.DateTime, gt.Datum);
                // Times are stored as "HH:mm:ss" strings, for example "07:20:00".
                SqlPrikaz.AddInParametr(prm, "cas_od", DbType.String, gt.CasOd.ToString("HH:mm:ss").Substring(0, 8));
                SqlPrikaz.AddInParametr(prm, "cas_do", DbType.String, gt.CasDo.ToString("HH:mm:ss").Substring(0, 8));
                SqlPrikaz.AddInParametr(prm, "misto", DbType.String, gt.Misto.Trim());
                SqlPrikaz.AddInParametr(prm, "kapacita", DbType.Int32, gt.Kapacita);
                // New slots start in state 'P', which NabidkaTerminu treats as open for sign-up.
                SqlPrikaz.AddInParametr(prm, "stav", DbType.String, "P");
                SqlPrikaz.AddInParametr(prm, "datum", DbType.DateTime, DateTime.Today);

                int _countTerminExist = SqlPrikaz.ExecuteScalar<int>(CmdSelect, 0, ref prm);
                // Slots that already exist are skipped and do not count toward the returned
                // number.
                if (_countTerminExist > 0) continue;

                int _res = SqlPrikaz.InsertWithSerial(_cmd, "lekar_terminy", "id", ref prm, true);
                if (_res > 0) _pocet++;
            }

            // An error of -1 takes priority over the count, even when some slots were inserted.
            if (_chyba == 0) _chyba = _pocet;

            return _chyba;
        }

        public class PracovniDen
        {
            public DateTime Datumm { get; set; }
            public int DenTydne { get; set; }
            public int Lekar { get; set; }
            public DateTime CasOd { get; set; }
            public DateTime CasDo { get; set; }
            public DateTime PauzaOd { get; set; }
            public DateTime PauzaDo { get; set; }
            public int Interval { get; set; }
            public int Kapacita { get; set; }
            public string Misto { get; set; }
        }

        public class GenerovanyTermin
        {
            public DateTime Datum { get; set; }
            public int DenTydne { get; set; }
            public int Lekar { get; set; }
            public DateTime CasOd { get; set; }
            public DateTime CasDo { get; set; }
            public int Kapacita { get; set; }
            public string Misto { get; set; }
        }

        /// <summary>
        /// Cuts one working day into consecutive slots of Interval minutes that fit before CasDo
        /// and avoid the pause. For example, 07:00–10:00 with a pause from 08:30 to 09:00 and a
        /// 20-minute interval gives slots from 07:00 to 08:20 in steps, skips 08:20 and 08:40,
        /// jumps to 09:00, and continues up to 09:40–10:00.
        /// </summary>
        private static void GenerujCasoveUseky(PracovniDen aDataDne, ref List<GenerovanyTermin> aGenerovaneTerminy)
        {
            DateTime _odCasoveHodnoty = aDataDne.CasOd;

            while (_odCasoveHodnoty.AddMinutes(aDataDne.Interval) <= aDataDne.CasDo)
            {
                // A slot is added only if it ends by the pause start or begins at or after the
                // pause end.
                if (_odCasoveHodnoty.AddMinutes(aDataDne.Interval) <= aDataDne.PauzaOd || _odCasoveHodnoty >= aDataDne.PauzaDo)
                {
                    GenerovanyTermin _terminItem = new GenerovanyTermin();

                    // Datum holds the day's working start, meaning the date plus CasOd, and not
                    // midnight.
                    _terminItem.Datum = aDataDne.CasOd;
                    _terminItem.Lekar = aDataDne.Lekar;
                    _terminItem.Kapacita = aDataDne.Kapacita;
                    _terminItem.Misto = aDataDne.Misto;
                    _terminItem.DenTydne = aDataDne.DenTydne;

                    _terminItem.CasOd = _odCasoveHodnoty;
                    _terminItem.CasDo = _odCasoveHodnoty.AddMinutes(aDataDne.Interval);

                    aGenerovaneTerminy.Add(_terminItem);

                    aGenerovaneTerminy.ToDataTable();
                }

                // A start that falls strictly inside the pause jumps straight to PauzaDo.
                // Otherwise the start moves on by one interval.
                if (_odCasoveHodnoty > aDataDne.PauzaOd && _odCasoveHodnoty < aDataDne.PauzaDo) _odCasoveHodnoty = aDataDne.PauzaDo;
                else _odCasoveHodnoty = _odCasoveHodnoty.AddMinutes(aDataDne.Interval);
            }
        }

        #endregion

        #region PŘIHLÁŠENÍ POLOŽKY NABÍDKY TERMÍNŮ

        [System.ComponentModel.DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable NabidkaTerminu(string aStav, bool aManazer, bool aSestava, DateTime aRefDatumOd)
        {

            DataTable _nt = new DataTable();
            _nt.Columns.Add("id", typeof(int));
            _nt.Columns.Add("idterminu", typeof(int));
            _nt.Columns.Add("lekar_id", typeof(int));
            _nt.Columns.Add("lekar", typeof(string));
            _nt.Columns.Add("termin", typeof(DateTime));
            _nt.Columns.Add("cas", typeof(string));
            _nt.Columns.Add("misto", typeof(string));
            _nt.Columns.Add("kapacita", typeof(int));
            _nt.Columns.Add("stav_ter", typeof(string));
            _nt.Columns.Add("povolen", typeof(bool));
            _nt.Columns.Add("stav_zam", typeof(string));
            _nt.Columns.Add("prihlasen", typeof(bool));
            _nt.Columns.Add("prihlasenych", typeof(int));
            _nt.Columns.Add("pr_os_cislo", typeof(decimal));
            _nt.Columns.Add("pr_jmeno", typeof(string));
            _nt.Columns.Add("pr_prijmeni", typeof(string));
            _nt.Columns.Add("pr_kmen_str", typeof(string));
            _nt.Columns.Add("poznamka", typeof(string));

            string _znacka = "";
            int _idtime = 0;

            aStav = aStav.Trim();

            List<string> _stavy = new List<string> { "A", "B", "P", };
            if (!_stavy.Contains(aStav))
            {
                return _nt;
            }

            DateTime dd = DateTime.Today;

            if (aManazer && aSestava) dd = DateTime.MinValue;
            // For a manager report the lower bound becomes aRefDatumOd. In every other case it
            // stays today.
            if (aManazer && aSestava) dd = aRefDatumOd;

            string CmdSelect = "SELECT t.id, t.lekar, l.nazev, t.termin, t.cas_od, t.cas_do, t.misto, t.kapacita, t.stav, t.poznamka ";
            CmdSelect += "FROM lekar_terminy t, lekar l ";
            CmdSelect += "WHERE t.lekar = l.cislo and t.termin >= " + SqlPrikaz.DateTimeToString(dd) + " ";
            CmdSelect += (aStav != "A") ? "and t.stav = '" + aStav + "'" : "";

            using (IDataReader _reader = SqlPrikaz.ExecuteReader(CmdSelect, null))
            {
                while (_reader.Read())
                {
                    DataRow _dr0 = _nt.NewRow();

                    int terminId = GetNullOrData.GetInt32(_reader, "id", 0);
                    _dr0["id"] = terminId;
                    _dr0["idterminu"] = terminId;
                    _dr0["lekar_id"] = GetNullOrData.GetDbInt32(_reader, "lekar");
                    _dr0["lekar"] = GetNullOrData.GetDbString(_reader, "nazev");
                    _dr0["termin"] = GetNullOrData.GetDbDateTime(_reader, "termin");

                    DateTime _casOdDb = (GetNullOrData.GetDbString(_reader, "cas_od") == DBNull.Value) ? DateTime.MinValue : DateTime.Parse((string)GetNullOrData.GetDbString(_reader, "cas_od"));
                    DateTime _casDoDb = (GetNullOrData.GetDbString(_reader, "cas_do") == DBNull.Value) ? DateTime.MinValue : DateTime.Parse((string)GetNullOrData.GetDbString(_reader, "cas_do"));
                    _dr0["cas"] = _casOdDb.ToString("HH:mm") + "-" + _casDoDb.ToString("HH:mm");

                    _dr0["misto"] = GetNullOrData.GetDbString(_reader, "misto");
                    _dr0["kapacita"] = GetNullOrData.GetDbInt32(_reader, "kapacita");
                    _dr0["stav_ter"] = GetNullOrData.GetDbString(_reader, "stav");
                    // Only slots in state 'P' are marked as open for sign-up.
                    _dr0["povolen"] = (GetNullOrData.GetString(_reader, "stav", "").Trim() == "P");

                    // The check uses the logged-in employee from Globals.OsCislo. The ref outputs
                    // are overwritten for each row and are not used here.
                    bool _prihlasen = JePrihlasenNaTermin(Globals.OsCislo, terminId, ref _znacka, ref _idtime);
                    _dr0["stav_zam"] = _prihlasen ? "P" : "N";
                    _dr0["prihlasen"] = _prihlasen;
                    _dr0["prihlasenych"] = PocetPrihlasenych(terminId);
                    _dr0["poznamka"] = GetNullOrData.GetDbString(_reader, "poznamka");

                    bool _add = true;

                    if (!aManazer)
                    {
                        if (_prihlasen)
                        {
                            // For an employee who is signed up, id and note are taken from the
                            // first sign-up row the query returns for this slot.
                            using (IDataReader _reader2 = SqlPrikaz.ExecuteReader("SELECT l.id,l.poznamka FROM lekar_prihlaseni l WHERE l.id_terminu = " + SqlPrikaz.ValueToString(terminId), null))
                            {
                                if (_reader2.Read())
                                {
                                    _dr0["id"] = GetNullOrData.GetDbInt32(_reader2, "id");
                                    _dr0["poznamka"] = GetNullOrData.GetDbString(_reader2, "poznamka");
                                }
                            }
                        }
                    }

                    if (aSestava)
                    {
                        // The subquery keeps only each employee's newest record for the slot, and
                        // the outer condition requires it to be 'P'. Employees who signed off are
                        // left out.
                        using (IDataReader _reader2 = SqlPrikaz.ExecuteReader("SELECT l.os_cislo, p.jmeno, p.prijmeni, p.kmen_str FROM lekar_prihlaseni l JOIN pracovnici p ON l.os_cislo = p.os_cislo WHERE l.id_terminu = " + SqlPrikaz.ValueToString(terminId) + " AND l.typ = 'P'" + "AND l.id = (SELECT MAX(id) FROM lekar_prihlaseni k WHERE k.id_terminu = " + SqlPrikaz.ValueToString(terminId) + " AND k.os_cislo = l.os_cislo)", null))
                        {
                            while (_reader2.Read())
                            {
                                DataRow _dr = _nt.NewRow();

                                // Copies the values of the base row so each employee row keeps the
                                // slot data.
                                _dr.ItemArray = _dr0.ItemArray.Clone() as object[];

                                _dr["pr_os_cislo"] = GetNullOrData.GetDbDecimal(_reader2, "os_cislo");
                                _dr["pr_jmeno"] = GetNullOrData.GetDbString(_reader2, "jmeno");
                                _dr["pr_prijmeni"] = GetNullOrData.GetDbString(_reader2, "prijmeni");
                                _dr["pr_kmen_str"] = GetNullOrData.GetDbString(_reader2, "kmen_str");

                                _nt.Rows.Add(_dr);
                                _add = false;
                            }

                        }
                    }

                    // The base row is added only when no employee row was added, so a slot with no
                    // sign-ups still appears once.
                    if (_add)
                    {
                        _nt.Rows.Add(_dr0);
                    }
                }
                _reader.Close();
            }

            return _nt;
        }

        [System.ComponentModel.DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable SeznamPrihlasenych(int aIDTerminu)
        {
            DataTable _spz = new DataTable();
            _spz.Columns.Add("idterminu", typeof(int));
            _spz.Columns.Add("termin", typeof(DateTime));
            _spz.Columns.Add("cas", typeof(string));
            _spz.Columns.Add("misto", typeof(string));
            _spz.Columns.Add("zamestnanec", typeof(string));
            _spz.Columns.Add("stredisko", typeof(string));
            _spz.Columns.Add("poznamka", typeof(string));

            string CmdSelect = "SELECT t.id,t.termin,t.cas_od,t.cas_do,t.misto,p.typ,p.os_cislo,p.poznamka,z.jmeno,z.prijmeni,z.kmen_str ";
            CmdSelect += "FROM lekar_terminy t, lekar_prihlaseni p,pracovnici z ";
            CmdSelect += "WHERE p.os_cislo = z.os_cislo AND t.id = p.id_terminu  AND p.typ = 'P' AND p.id in (SELECT Max(id) FROM lekar_prihlaseni p WHERE p.id_terminu = " + aIDTerminu.ToString() + " GROUP BY p.os_cislo)";


            using (IDataReader _reader = SqlPrikaz.ExecuteReader(CmdSelect, null))
            {
                while (_reader.Read())
                {
                    DataRow _dr0 = _spz.NewRow();

                    _dr0["idterminu"] = GetNullOrData.GetInt32(_reader, "id") ?? (object)DBNull.Value;
                    _dr0["termin"] = GetNullOrData.GetDbDateTime(_reader, "termin");

                    DateTime _casOdDb = (GetNullOrData.GetDbString(_reader, "cas_od") == DBNull.Value) ? DateTime.MinValue : DateTime.Parse((string)GetNullOrData.GetDbString(_reader, "cas_od"));
                    DateTime _casDoDb = (GetNullOrData.GetDbString(_reader, "cas_do") == DBNull.Value) ? DateTime.MinValue : DateTime.Parse((string)GetNullOrData.GetDbString(_reader, "cas_do"));
                    _dr0["cas"] = _casOdDb.ToString("HH:mm") + "-" + _casDoDb.ToString("HH:mm");

                    _dr0["misto"] = GetNullOrData.GetDbString(_reader, "misto");
                    // Combines personal number, first name and surname, separated by spaces.
                    _dr0["zamestnanec"] = GetNullOrData.GetDecimal(_reader, "os_cislo").ToString() + " " + GetNullOrData.GetDbString(_reader, "jmeno")?.ToString() + " " + GetNullOrData.GetDbString(_reader, "prijmeni")?.ToString();

                    _dr0["stredisko"] = GetNullOrData.GetDbString(_reader, "kmen_str");
                    _dr0["poznamka"] = GetNullOrData.GetDbString(_reader, "poznamka");

                    _spz.Rows.Add(_dr0);
                }
                _reader.Close();
            }
            return _spz;
        }
        #endregion

        #region AKCE
        #region PŘIHLÁŠENÍ NA TERMÍN

        /// <summary>
        /// Signs an employee up for a slot. It returns 0 if they are already signed up there, -2 if
        /// they are signed up with the same doctor for a slot dated from one month before this slot
        /// onward, -1 if the slot is full, and 1 after inserting a 'P' record. aReturnString
        /// describes the conflicting sign-up. aReturnId receives the existing record id in the
        /// first case, and otherwise the conflicting slot id or 0.
        /// </summary>
        public static int Prihlasit(int aIDTerminu, decimal aOsCislo, decimal aPrihlasil, ref string aReturnString, ref int aReturnId)
        {
            aReturnString = "";
            int _idterminu = 0;
            int _lekar = 0;

            short _kapacita = 0;
            if (JePrihlasenNaTermin(aOsCislo, aIDTerminu, ref aReturnString, ref aReturnId))
            {
                return 0; // již je přihlášen na tomto termínu
            }

            using (IDataReader _reader = SqlPrikaz.ExecuteReader("select kapacita, lekar from lekar_terminy where id = " + aIDTerminu.ToString(), null))
            {
                if (_reader.Read())
                {
                    // If the slot does not exist, capacity stays 0 and the doctor stays 0.
                    // JePrihlasen then returns 0, and the capacity check returns -1.
                    _kapacita = GetNullOrData.GetInt16(_reader, "kapacita", 0);
                    _lekar = GetNullOrData.GetInt32(_reader, "lekar", 0);
                }
            }

            // Example: for a slot on 15 May, any current sign-up with the same doctor for a slot
            // dated 15 April or later blocks this one.
            _idterminu = JePrihlasen(aOsCislo, aIDTerminu, _lekar, ref aReturnString);

            aReturnId = _idterminu;

            if (_idterminu > 0)
            {
                using (IDataReader _reader = SqlPrikaz.ExecuteReader("SELECT lp.termin, lp.cas_od, lp.cas_do FROM lekar_terminy lp WHERE lp.id = " + _idterminu.ToString(), null))
                {
                    if (_reader.Read())
                    {
                        DateTime _datum = GetNullOrData.GetDateTime(_reader, "termin", DateTime.MinValue);
                        string casOd = GetNullOrData.GetString(_reader, "cas_od", "");
                        string casDo = GetNullOrData.GetString(_reader, "cas_do", "");

                        aReturnString = "Id: " + _idterminu.ToString() + " Datum: " + _datum.ToString("dd-MM-yyyy") + " Čas: " + casOd + "-" + casDo;
                    }
                }
                return -2; // je již přihlášen na jiném termínu
            }

            short _jeserad = SqlPrikaz.ExecuteScalarInt16("select max(por_prihlaseni) from akce_ucast where p_cislo = " + aIDTerminu.ToString(), 0);

            // The count includes only employees whose newest record is 'P', so employees who
            // signed off free their places.
            if (PocetPrihlasenych(aIDTerminu) >= _kapacita) return -1; //kapacita překročena

            int _countPrihlaseni = SqlPrikaz.InsertWithSerial("INSERT INTO lekar_prihlaseni( id,id_terminu,os_cislo,prihlasil,typ,datum ) VALUES( {0}, " + SqlPrikaz.ValueToString(aIDTerminu) + ", " + SqlPrikaz.ValueToString(aOsCislo) + ", " + SqlPrikaz.ValueToString(aPrihlasil) + ", 'P', " + SqlPrikaz.ValueToString(DateTime.Now) + " )", "lekar_prihlaseni", "id", true, null);
            return 1;
        }

        /// <summary>
        /// Signs off by appending an 'O' record. This becomes the newest record and so cancels the
        /// sign-up in every count. It always returns 1.
        /// </summary>
        public static int Odhlasit(int aIDTerminu, decimal aOsCislo, decimal aOdhlasil)
        {
            int _countPrihlaseni = SqlPrikaz.InsertWithSerial("INSERT INTO lekar_prihlaseni( id,id_terminu,os_cislo,prihlasil,typ,datum ) VALUES( {0}, " + SqlPrikaz.ValueToString(aIDTerminu) + ", " + SqlPrikaz.ValueToString(aOsCislo) + ", " + SqlPrikaz.ValueToString(aOdhlasil) + ", 'O', " + SqlPrikaz.ValueToString(DateTime.Now) + " )", "lekar_prihlaseni", "id", true, null);

            return 1;
        }

        #endregion

        #region PUBLIKACE TERMÍNŮ

        /// <summary>
        /// Marks the slot as published (state 'P'). A database error is rethrown with a Czech
        /// message, and the original exception is kept as the inner exception.
        /// </summary>
        public static bool TerminPublikovat(int aIDTerminu)
        {

            string CmdSelect = "UPDATE lekar_terminy SET stav = 'P' WHERE id = " + SqlPrikaz.ValueToString(aIDTerminu);

            try
            {
                SqlPrikaz.ExecuteNonQuery(CmdSelect, true, null);
            }
            catch (SqlException sx)
            {
                throw new Exception("Vyskytla se SQL chyba", sx);
            }

            return true;
        }

        public static string TerminVymazat(int aIDTerminu)
        {
            return TerminVymazat(new List<int>() { aIDTerminu });
        }

        /// <summary>
        /// Deletes only slots with nobody signed up and reports the rest. For ids 5 and 7, where 7
        /// has a sign-up, slot 5 is deleted and the message lists 5 as deleted and 7 as kept. It
        /// returns an empty string for an empty list.
        /// </summary>
        public static string TerminVymazat(List<int> aIDTerminu)
        {
            string s = "";
            string strExe = "";
            string strNotExe = "";
            foreach (int _id in aIDTerminu)
            {
                if (PocetPrihlasenych(_id) == 0) strExe += "," + SqlPrikaz.ValueToString(_id);
                else strNotExe += "," + SqlPrikaz.ValueToString(_id);
            }
            // Right drops the leading comma, so ",5,6" becomes "5,6".
            if (strNotExe.Length > 1) strNotExe = strNotExe.Right(strNotExe.Length - 1);
            if (strExe.Length > 1) strExe = strExe.Right(strExe.Length - 1);

            if (strExe != "")
            {
                SqlPrikaz.ExecuteNonQuery("DELETE lekar_terminy WHERE id in (" + strExe + ")", true, null);
                s = "Byly smazány následující termíny: " + strExe + ".";
            }
            if (strNotExe != "") s = s + "Termíny: " + strNotExe + " nelze smazat z důvodu přihlášených zaměstnanců: ";

            return s;
        }

        /// <summary>
        /// Sets the slot to state 'B' only when nobody is signed up. It returns an empty string on
        /// success, or a message when it refuses.
        /// </summary>
        public static string TerminBlokovat(int aIDTerminu, decimal aOsCislo)
        {
            string _film = "";

            if (PocetPrihlasenych(aIDTerminu) == 0)
            {
                SqlPrikaz.ExecuteNonQuery("UPDATE lekar_terminy SET stav = 'B' WHERE id = " + SqlPrikaz.ValueToString(aIDTerminu), true, null);
            }
            else
            {
                _film = "Termín není možné blokovat protože jsou zde přihlášení zaměstnanci";
            }
            return _film;
        }

        #endregion

        #region POMOCNÉ FUNKCE

        /// <summary>
        /// True when the employee's newest record for this slot has type 'P'. aReturnID then
        /// receives that record's id. aReturnString describes the record with its creation time and
        /// the slot times, and is left empty when no such record exists.
        /// </summary>
        private static bool JePrihlasenNaTermin(decimal aOsCislo, int aIDTerminu, ref string aReturnString, ref int aReturnID)
        {
            bool _vratPrihlasen = false;

            aReturnString = "";

            string CmdSelect = "";

            CmdSelect += "SELECT lp.id,lp.typ,lp.datum,lt.cas_od,lt.cas_do FROM lekar_prihlaseni lp ";
            CmdSelect += "INNER JOIN lekar_terminy lt ON lt.id = lp.id_terminu ";
            CmdSelect += "WHERE id_terminu = " + aIDTerminu.ToString() + " AND os_cislo = " + aOsCislo.ToString() + " ";
            CmdSelect += "AND lp.id = (SELECT MAX(id) FROM lekar_prihlaseni WHERE os_cislo = " + aOsCislo.ToString() + " AND id_terminu = " + aIDTerminu.ToString() + ") AND typ = 'P'";

            string _typ = "";

            using (IDataReader _reader = SqlPrikaz.ExecuteReader(CmdSelect, null))
            {
                if (_reader.Read())
                {
                    _typ = GetNullOrData.GetString(_reader, "typ", "");

                    aReturnString = "Id: " + aIDTerminu.ToString() + " Datum: " + GetNullOrData.GetDateTime(_reader, "datum", DateTime.MinValue).ToString() + " Čas: " + GetNullOrData.GetString(_reader, "cas_od", "") + " - " + GetNullOrData.GetString(_reader, "cas_do", "");

                    if (_typ == "P")
                    {
                        aReturnID = GetNullOrData.GetInt32(_reader, "id", 0);
                        _vratPrihlasen = true;
                    }
                    else _vratPrihlasen = false;
                }
                else _vratPrihlasen = false;
            }

            return _vratPrihlasen;
        }

        /// <summary>
        /// Returns the highest slot id of the same doctor where the employee's newest record is 'P'
        /// and the slot date is no earlier than one month before this slot. It returns 0 when there
        /// is none or when this slot does not exist.
        /// </summary>
        private static int JePrihlasen(decimal aOsCislo, int aIdTerminu, int aLekar, ref string aReturnString)
        {
            DateTime _refDatum = SqlPrikaz.ExecuteScalarDateTime("select termin from lekar_terminy where id = " + aIdTerminu.ToString(), DateTime.MinValue);
            if (_refDatum == DateTime.MinValue) return 0;

            int _result = SqlPrikaz.ExecuteScalarInt32(
                "" +
                "SELECT Max(lp.id_terminu) FROM lekar_prihlaseni lp " +
                "INNER JOIN(SELECT MAX(id) AS max_id, id_terminu FROM lekar_prihlaseni WHERE os_cislo = " + aOsCislo.ToString() + " " + "GROUP BY id_terminu ) latest ON lp.id = latest.max_id " +
                "INNER JOIN lekar_terminy lt ON lp.id_terminu = lt.id WHERE lp.typ = 'P' AND lt.termin >= " + SqlPrikaz.ValueToString(_refDatum.AddMonths(-1)) + " " +
                "AND lekar = " + aLekar.ToString() + " ",
                0);

            return _result;
        }

        /// <summary>
        /// True when the employee has any sign-up or sign-off record created within the inclusive
        /// date range.
        /// </summary>
        private static bool JePrihlasen(decimal aOsCislo, DateTime aDatumOd, DateTime aDatumDo)
        {

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from lekar_prihlaseni where os_cislo = " + aOsCislo.ToString() + " and datum >= " + SqlPrikaz.ValueToString(aDatumOd) + " and datum <= " + SqlPrikaz.ValueToString(aDatumDo), 0) > 0) return true;
            else return false;
        }

        [System.ComponentModel.DataObjectMethod(DataObjectMethodType.Select, false)]
        public static int PocetPrihlasenych(int aIDTerminu)
        {
            int _result = SqlPrikaz.ExecuteScalarInt32(
                "" +
                "SELECT Count(*) FROM lekar_prihlaseni lp " +
                "INNER JOIN(SELECT MAX(id) AS max_id, os_cislo FROM lekar_prihlaseni WHERE id_terminu = " + aIDTerminu.ToString() + " GROUP BY os_cislo) latest ON lp.id = latest.max_id " +
                "WHERE lp.typ = 'P'",
                0);

            return _result;
        }



        #endregion

        #endregion        
    }
}

/*  DOKUMENTACE - LEKÁRSKÁ PROHLÍDKA

v tabulce lekar jsou zaevidovány smluví lékaři (SZ KHS)
PŘIHLÁŠENÉ        hodnota typ v lekar_prihlaseni = 'P'
ODHLÁŠENÉ         hodnota typ v lekar_prihlaseni = 'O'

*/
