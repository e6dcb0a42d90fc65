/*
 * Loads the state definitions of one workflow and answers questions about them: state
 * descriptions, system states, actions and validations for a given state and phase. The
 * constructor resolves the workflow master id and keeps its states, which the instance methods
 * then search by state code and phase. The special state "diskuse" skips that lookup. Static
 * members work directly on the database. Insert writes a state with its e-mail notes and
 * conditions and then drops the workflow's cache entry. JeAkceNastavena tests whether an action is
 * set, and GetMaxFazi reads and caches the highest phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AlriDor.Data;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Security;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// InfoBlob
    /// užití SaveTextToInfoBlob
    /// typ 39 = email parametry zprávy
    /// retez je v [klic1=hodnota1][klic2=hodnota2]
    /// </summary>
    [Author("XY", "2011-12-23")]
    public class WorkflowStavy
    {
        /// <summary>
        /// States of the workflow given by _id_master, loaded once in the constructor and searched
        /// in list order by the lookup methods.
        /// </summary>
        private List<Str_workfl_stavy> _str_stavy;
        private int _id_master;
        /// <summary>
        /// Highest faze among the loaded states. It starts at zero, so a list with no states or
        /// only negative phases gives 0.
        /// </summary>
        private int _maxFaze;

        public WorkflowStavy(int id, bool id_je_master = false)
        {
            workfl_stavy ws = null;

            // By default id is a request id whose workfl_hl record supplies the master id. With
            // id_je_master set, the id is used directly as the master id.
            if (!id_je_master)
            {
                workfl_hl wh = new workfl_hl();
                Str_workfl_hl sh = wh.NaplnStrukturu(id);
                _id_master = sh.id_master;
            }
            else
            {
                _id_master = id;
            }

            ws = new workfl_stavy(_id_master);
            _str_stavy = ws.Stavy;

            foreach (Str_workfl_stavy s in _str_stavy)
            {
                if (s.faze > _maxFaze) 
                    _maxFaze = s.faze;
            }
        }

        public int MaxFaze { get { return _maxFaze; } }

        /// <summary>
        /// Vrátí text stavu
        /// </summary>
        /// <param name="stav"></param>
        /// <param name="faze"></param>
        /// <returns></returns>
        public string GetStavText(string stav, int faze)
        {
            stav = InputChecker.Text(stav, 16, "stav");

            // A null or empty state throws instead of returning a text.
            if (string.IsNullOrEmpty(stav))
            {
                throw new Exception("U požadavku s id master " + _id_master.ToString() + " byl ve funkci zjištěn prázdná hodnota parametru 'stav'");
            }

            if (_str_stavy == null)
            {
                throw new Exception("U workflow s id " + _id_master.ToString() + "nejsou definovány stavy");
            }

            stav = stav.Trim();

            //speciálně pro status diskuse - je to vždy jen v jedné fázi a nelze ošetřit v tabulce workfl_stavy
            if (stav == "diskuse")
            {
                return stav;
            }

            // Lookup runs in two passes: first an exact match on state and phase, then the first
            // row with the same state in any phase. For example, stav "schv" asked for in phase 3
            // but defined only in phase 2 returns the popis of phase 2.
            foreach (Str_workfl_stavy s in _str_stavy)
            {
                if (s.stav == stav & s.faze == faze)
                {
                    return s.popis;
                }
            }

            // v případě, že v požadavku je záznam v jiné fázi a nelze tedy načíst záznam ve workfl_stavy
            foreach (Str_workfl_stavy s in _str_stavy)
            {
                if (s.stav == stav)
                {
                    return s.popis;
                }
            }

            // With no match at all, a readable placeholder text is returned instead of an
            // exception.
            return "nenalezen text - " +  stav;
        }

        /// <summary>
        /// Vrátí systémový stav
        /// </summary>
        /// <param name="stav"></param>
        /// <param name="faze"></param>
        /// <returns></returns>
        public string GetStavSys(string stav, int faze)
        {
            // Unlike GetStavText, the state is not passed through InputChecker, and only an exact
            // state and phase match counts, with no fallback to other phases.
            if (string.IsNullOrEmpty(stav))
            {
                throw new Exception("U požadavku s id master " + _id_master.ToString() + " byl ve funkci zjištěn prázdná hodnota parametru 'stav'");
            }

            if (_str_stavy == null)
            {
                throw new Exception("U workflow s id " + _id_master.ToString() + "nejsou definovány stavy");
            }

            stav = stav.Trim();

            // u diskuse se nezadává systémový stav
            if (stav == "diskuse")
            {
                return "";
            }

            foreach (Str_workfl_stavy s in _str_stavy)
            {
                if (s.stav == stav & s.faze == faze)
                {
                    return s.sys_stav;
                }
            }

            // An unmatched state or phase yields an empty system state, the same as the discussion
            // state.
            return "";
        }

        public List<Str_workfl_akce> GetAkce(ref Str_pozadavek apoz, string stav, int faze)
        {
            // The actions are read from the request's process state, not from the loaded list, and
            // are parsed by WorkflowAkce.ParsujAkce. When none are set, an empty list comes back.
            if (!string.IsNullOrEmpty(apoz.ProcesStav.akce))
            {
                return WorkflowAkce.ParsujAkce(apoz.ProcesStav.akce);
            }
            else
            {
                return new List<Str_workfl_akce>();
            }
        }

        /// <summary>
        /// Vrací true, pokud ve stavu je nastavena akce
        /// </summary>
        /// <param name="id_master"></param>
        /// <param name="akce"></param>
        /// <returns></returns>
        public static bool JeAkceNastavena(int id_master, string akce)
        {
            if (id_master == 0)
            {
                throw new ArgumentOutOfRangeException("id_master");
            }

            if (string.IsNullOrEmpty(akce))
            {
                throw new ArgumentNullException("akce");
            }

            // LIKE with % on both sides matches the action as a substring of the akce column. A
            // short name therefore also matches longer ones that contain it, and % or _ inside
            // akce act as wildcards.
            string sql = "select count(*) from workfl_stavy where id_master=@id_master and akce like @akce";
            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZo("id_master", System.Data.DbType.Int32, id_master),
                new VelmeZo("akce", System.Data.DbType.String, "%" + akce + "%")
            };

            // Returns true when at least one state row of the workflow matches.
            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param) > 0;
        }

        /// <summary>
        /// Provede validaci
        /// </summary>
        /// <param name="stav"></param>
        /// <param name="faze"></param>
        public List<Str_workfl_akce> GetValidace(string stav, int faze)
        {
            // Validation rules are derived from the states loaded in the constructor.
            return WorkflowValidace.GetValidace(_str_stavy, stav, faze);
        }

        public static void Insert(List<Str_workfl_stavy> str)
        {
            // States are inserted one at a time in list order, each through the single-state
            // overload.
            foreach (Str_workfl_stavy s in str)
                Insert(s);
        }

        public static void Insert(Str_workfl_stavy s)
        {
            // Stays 0 when there are no e-mail notes, which stores NULL in id_email_pozn below.
            int? id_blobu_return = 0;

            if (s.email_pozn != null && s.email_pozn.Count > 0)
            {
                string text = "";
                for (int i = 0; i < s.email_pozn.Count; i++)
                {
                    Str_workfl_email_pozn kv = s.email_pozn[i];
                    kv.Key = InputChecker.Text(s.email_pozn[i].Key, "s.email_pozn[i].Key");
                    kv.Value = InputChecker.Text(s.email_pozn[i].Value, "s.email_pozn[i].Value");
                    // Notes are packed in order as "[key=value]" pairs. For example, keys a and b
                    // with values 1 and 2 give "[a=1][b=2]".
                    text += "[" + kv.Key + "=" + kv.Value + "]";
                }
                decimal? id_blobu = null;
                short? dbOrg = null;
                short typ = 39;
                DateTime? datum1 = null;
                DateTime? datum2 = null;
                string retez = text;
                bool komprimovat = true;
                int? info_id = null;
                short? subTyp = null;
                string paramString = null;
                bool obsahujeJson = true;

                // The packed text goes to InfoBlob as type 39, compressed and with a null blob id,
                // and the returned id is kept for the state row.
                SqlPrikaz.SaveTextToInfoBlob(ref id_blobu_return, id_blobu, dbOrg, typ, datum1, datum2, retez, komprimovat, info_id, subTyp, paramString, obsahujeJson);
            }

            string now = F_DateTime.DateTimeToString17(DateTime.Now);
            // {0} is the id slot, passed with the table and key column names to InsertWithSerial.
            // Its return value becomes the new row id used by the conditions below.
            string sql = @"insert into workfl_stavy (id, id_master, faze, stav, sys_stav, sys_stav2, sys_stav_as, pristup, popis, zprava, validace, akce, adresat, next_faze, oznam, id_email_pozn, cas, zapsal) 
                            values ({0},@id_master, @faze, @stav, @sys_stav, @sys_stav2, @sys_stav_as, @pristup, @popis, @zprava, @validace, @akce, @adresat, @next_faze, @oznam, @id_blobu, @cas, @os_cislo_akt_user)";

            // The boolean flags sys_stav2 and sys_stav_as are stored as "a" when set and as NULL
            // otherwise.
            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZo("id_master", DbType.Int32, s.id_master),
                new VelmeZo("faze", DbType.Int32, s.faze),
                new VelmeZo("stav", DbType.String, s.stav),
                new VelmeZo("sys_stav", DbType.String, s.sys_stav),
                new VelmeZo("sys_stav2", DbType.String, s.sys_stav2 ? "a" : null),
                new VelmeZo("sys_stav_as", DbType.String, s.sys_stav_as ? "a" : null),
                new VelmeZo("pristup", DbType.String, s.pristup),
                new VelmeZo("popis", DbType.String, s.popis),
                new VelmeZo("zprava", DbType.String, s.zprava),
                new VelmeZo("validace", DbType.String, s.validace),
                new VelmeZo("akce", DbType.String, s.akce),
                new VelmeZo("adresat", DbType.String, s.adresat),
                new VelmeZo("next_faze", DbType.Int32, s.next_faze),
                new VelmeZo("oznam", DbType.String, s.oznam),
                new VelmeZo("id_blobu", DbType.Int32, id_blobu_return > 0 ? id_blobu_return : null),
                new VelmeZo("cas", DbType.String, now),
                new VelmeZo("os_cislo_akt_user", DbType.String, Globals.OsCisloAktUser)
            };

            int id = SqlPrikaz.InsertWithSerial(sql, "workfl_stavy", "id", true, param);

            if (s.podminky != null)
            {
                // Before it is inserted, each condition is tied to the new state row, its workflow
                // and its phase, so the state row must be written first.
                foreach (Str_workfl_stavy_podm sp in s.podminky)
                {
                    sp.id_master = s.id_master;
                    sp.faze = s.faze;
                    sp.id_stavy = id;
                    workfl_stavy_podm.Insert(sp);
                }
            }

            // Dropping the cache entry for this workflow's states lets later readers load the new
            // row. The maxFaze value used by GetMaxFazi is cached under a different key.
            CacheInfo.RemoveItemFromCache("workfl_stavy." + s.id_master.ToString());
        }

        /// <summary>
        /// Vrací max fázi pro daný workflow
        /// </summary>
        /// <param name="id_master"></param>
        /// <returns></returns>
        public static short GetMaxFazi(int id_master)
        {
            // Zero means no workflow and returns 0 without touching the cache or the database.
            if (id_master == 0)
            {
                return 0;
            }

            // The value is cached per workflow, e.g. under key "workfl_stavy.maxFaze_12" for
            // id_master 12. It is read from workfl_faze rather than workfl_stavy, so it can differ
            // from the instance MaxFaze.
            object maxFaze = CacheInfo.GetItemFromCache("workfl_stavy.maxFaze_" + id_master.ToString());
            if (maxFaze != null)
            {
                return (Int16)maxFaze;
            }

            short faze = SqlPrikaz.ExecuteScalarInt16("select max(faze) from workfl_faze where id_master=" + id_master.ToString(), 0);
            CacheInfo.AddItemToCache("workfl_stavy.maxFaze_" + id_master.ToString(), faze);

            return faze;
        }

        internal List<Str_workfl_akce> GetAkce(int? faze, string stav)
        {
            // The akce of the first state matching both phase and state is used, and a blank akce
            // means no actions.
            string akce = _str_stavy.FirstOrDefault(aa => aa.faze == faze & aa.stav == stav).akce;

            if (!string.IsNullOrEmpty(akce))
            {
                return WorkflowAkce.ParsujAkce(akce);
            }
            return new List<Str_workfl_akce>();
        }
    }
}
