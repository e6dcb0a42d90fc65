/*
 * Keeps per-session working copies of an employee's personal-data lists (work history, family
 * members, foreign insurance, languages, education, contacts) and the single pension record in
 * SessionInfo, and loads their starting values. Each Save and Delete method reads the object
 * stored under its string key, such as "prubeh", "rod_prisl" or "zahr_poj", changes it and writes
 * it back under the same key. New list entries get ids from GetMinId. The Init methods return data
 * for a request from the Get methods when PozId is above zero, and otherwise build it from the
 * personnel tables for the current or represented employee.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Adds or replaces one work-history entry in the "prubeh" session list, creating the list
        /// if the session has none. An entry is replaced only when original_id is given and an
        /// entry with that id exists. The replacement keeps that id and position. Otherwise the
        /// entry is appended with a fresh id from GetMinId, including when original_id is given but
        /// not found.
        /// </summary>
        public static void SavePrubeh(String naz_org, String pozice, DateTime? datum_nastupu,
            DateTime? datum_ukonc, Int32? obor, String duvod, Int32? pocet_podriz, String popis, Int32? original_id)
        {

            // DateTime.MinValue is treated as "no date", so a form field that returns MinValue for
            // an empty date is stored as null.
            if (datum_nastupu == DateTime.MinValue) datum_nastupu = null;
            if (datum_ukonc == DateTime.MinValue) datum_ukonc = null;
            List<StrPrubehZam> prubehlist = SessionInfo.GetVariable("prubeh") as List<StrPrubehZam>;
            if (prubehlist==null)
            {
                prubehlist = new List<StrPrubehZam>();
            }
            var d = new StrPrubehZam();
            int pos = -1;
            // Linear search for the first entry with the same id; pos stays -1 when there is no
            // match.
            if(original_id != null)
            {
                for(int i= 0; i< prubehlist.Count; i++)
                {
                    if (prubehlist[i].id == original_id)
                    {
                        pos = i;
                        break;
                    }
                }
            }
            if(pos > -1)
            {
                d.id = original_id.Value;
            }
            else
            {
                d.id = GetMinId(prubehlist);
            }
            // Text fields pass through SafeTrim and Left with limits of 100, 100, 3 and 200 for
            // organisation, position, reason and description.
            d.naz_org = naz_org.SafeTrim().Left(100);
            d.pozice = pozice.SafeTrim().Left(100);
            d.datum_nastupu = datum_nastupu;
            d.datum_ukonc = datum_ukonc;
            d.duvod = duvod.SafeTrim().Left(3);
            d.obor = obor;
            d.pocet_podriz = pocet_podriz;
            d.popis = popis.SafeTrim().Left(200);
            if (pos > -1)
            {
                prubehlist[pos] = d;
            }
            else
            {
                prubehlist.Add(d);
            }
            // The list is written back even when it was read from the session, so a newly created
            // list is stored under the key too.
            SessionInfo.SetVariable("prubeh", prubehlist);
        }

        /// <summary>
        /// Overload for callers without an id: it passes null as original_id, so every call appends
        /// a new entry. The non-nullable dates convert to DateTime? and MinValue still becomes
        /// null. The order of duvod and obor differs from the full overload.
        /// </summary>
        public static void SavePrubeh(String naz_org, String pozice, DateTime datum_nastupu,
           DateTime datum_ukonc, String duvod, Int32? obor, Int32? pocet_podriz, String popis)

        {
            SavePrubeh(naz_org, pozice, datum_nastupu,
             datum_ukonc, obor, duvod, pocet_podriz, popis, null);
        }

        /// <summary>
        /// Adds or replaces a family-member entry in the "rod_prisl" session list, using the same
        /// find-by-original-id, keep-id-or-GetMinId logic as SavePrubeh. Unlike SavePrubeh, values
        /// are stored as passed, without trimming or length limits.
        /// </summary>
        public static void SaveRodPrisl(String vztah, String jmeno,
            String prijmeni, String rodne_jmeno, String rodne_cislo, DateTime? datum_narozeni,
            String ulice_trv, String misto_trv, String psc_trv, Boolean? spol_vyziv,
            DateTime? spol_vyziv_od, DateTime? spol_vyziv_do, Int32? original_id_rod_prisl)
        {
            List<StrRodPrisl> list = SessionInfo.GetVariable("rod_prisl") as List<StrRodPrisl>;
            if(list == null)
            {
                list = new List<StrRodPrisl>();
            }
            StrRodPrisl d = new StrRodPrisl();
            int pos = -1;
            // A null original id skips the search, so pos stays -1 and the entry is appended.
            if(original_id_rod_prisl!=null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].id_rod_prisl == original_id_rod_prisl)
                    {
                        pos = i;
                        break;
                    }
                }
            }
            if(pos> -1)
            {
                d.id_rod_prisl = original_id_rod_prisl;
            }
            else
            {
                d.id_rod_prisl = GetMinId(list);
            }

            d.vztah = vztah;
            d.jmeno = jmeno;
            d.prijmeni = prijmeni;
            d.rodne_cislo = rodne_cislo;
            d.ulice_trv = ulice_trv;
            d.misto_trv = misto_trv;
            d.psc_trv = psc_trv;
            d.rodne_jmeno = rodne_jmeno;
            d.datum_narozeni = datum_narozeni;
            d.spol_vyziv = spol_vyziv;
            d.spol_vyziv_od = spol_vyziv_od;
            d.spol_vyziv_do = spol_vyziv_do;
            if (pos > -1)
            {
                list[pos] = d;
            }
            else
            {
                list.Add(d);
            }
            SessionInfo.SetVariable("rod_prisl", list);
        }
        /// <summary>
        /// Adds or replaces a foreign-insurance entry in the "zahr_poj" session list. Entries have
        /// no id and are matched by country code: the first entry whose stat equals original_stat
        /// is replaced. A null or empty original_stat, or one with no match, appends a new entry.
        /// The list can therefore hold several entries with the same stat.
        /// </summary>
        public static void SaveZahrPoj(String stat, String instituce, String cislo_poj,
          DateTime? datum_od, DateTime? datum_do, String original_stat)
        {
            List<StrZahrPoj> list = SessionInfo.GetVariable("zahr_poj") as List<StrZahrPoj>;
            if (list == null)
            {
                list = new List<StrZahrPoj>();
            }
            var d = new StrZahrPoj();
            int pos = -1;
            if (!String.IsNullOrEmpty(original_stat))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].stat == original_stat)
                    {
                        pos = i;
                        break;
                    }
                }
            }
            d.stat = stat;
            d.instituce = instituce;
            d.cislo_poj = cislo_poj;
            d.datum_od = datum_od;
            d.datum_do = datum_do;
            if (pos > -1)
            {
                list[pos] = d;
            }
            else
            {
                list.Add(d);
            }
            SessionInfo.SetVariable("zahr_poj", list);
        }
        /// <summary>
        /// Passes an empty original_stat, so this overload always appends.
        /// </summary>
        public static void SaveZahrPoj(String stat, String instituce, String cislo_poj,
          DateTime? datum_od, DateTime? datum_do)
        {
            SaveZahrPoj(stat, instituce, cislo_poj,
            datum_od, datum_do, "");
        }
        /// <summary>
        /// Stores the single pension record under "duchod" rather than a list. If the session
        /// already holds one, that object is taken and all five fields are overwritten. Otherwise a
        /// new StrDuchod is filled.
        /// </summary>
        public static void SaveDuchod(Boolean duchod, String druh_duchodu, String platce_duchodu, Decimal? duchod_kc,
            DateTime? duchod_od)
        {
            Object obj = SessionInfo.GetVariable("duchod");
            var d = new StrDuchod();
            if(obj!=null)
            {
                d = (StrDuchod)obj;
            }
          
            d.duchod = duchod;
            d.druh_duchodu = druh_duchodu;
            d.platce_duchodu = platce_duchodu;
            d.duchod_kc = duchod_kc;
            d.duchod_od = duchod_od;
            SessionInfo.SetVariable("duchod", d);
        }
        /// <summary>
        /// vrati minimální id, pokud původní id_rod_prisl je null
        /// </summary>
        public static int GetMinId(List<StrRodPrisl> list)
        {
            int id = 0;
            foreach (StrRodPrisl d in list)
            {
                if (d.id_rod_prisl < id)
                {
                    id = d.id_rod_prisl.Value;
                }
            }
            return id - 1;
        }
        /// <summary>
        /// Same rule for language entries: the result is one below the smallest negative
        /// id_jaz_znal, or -1 if there is none; null ids are skipped.
        /// </summary>
        public static int GetMinId(List<StrJazyky> list)
        {
            int id = 0;
            foreach (StrJazyky d in list)
            {
                if (d.id_jaz_znal < id)
                {
                    id = d.id_jaz_znal.Value;
                }
            }
            return id - 1;
        }
        /// <summary>
        /// Same rule for education entries keyed by id_vzdelani, e.g. ids {3, -1} give -2.
        /// </summary>
        public static int GetMinId(List<StrVzdelani> list)
        {
            int id = 0;
            foreach (StrVzdelani d in list)
            {
                if (d.id_vzdelani < id)
                {
                    id = d.id_vzdelani.Value;
                }
            }
            return id - 1;
        }
        /// <summary>
        /// Same rule for work-history entries. Here id is a plain int, so every entry takes part;
        /// ids {10, -4} give -5.
        /// </summary>
        public static int GetMinId(List<StrPrubehZam> list)
        {
            int id = 0;
            foreach (StrPrubehZam d in list)
            {
                if (d.id < id)
                {
                    id = d.id;
                }
            }
            return id - 1;
        }
        /// <summary>
        /// This overload passes null as the original id to the full SaveRodPrisl, so the
        /// id_rod_prisl argument does not select an entry and each call appends a new one with a
        /// GetMinId id.
        /// </summary>
        public static void SaveRodPrisl(int id_rod_prisl, String vztah, String jmeno,
            String prijmeni, String rodne_jmeno, String rodne_cislo, DateTime? datum_narozeni,
            String ulice_trv, String misto_trv, String psc_trv, Boolean? spol_vyziv,
            DateTime? spol_vyziv_od, DateTime? spol_vyziv_do)
        {
            SaveRodPrisl(vztah, jmeno,
            prijmeni, rodne_jmeno, rodne_cislo, datum_narozeni,
            ulice_trv, misto_trv, psc_trv, spol_vyziv,
             spol_vyziv_od, spol_vyziv_do, null);
        }

        /// <summary>
        /// Marks education entries as deleted by setting smazano rather than removing them. Unlike
        /// the other delete methods it has no break, so every entry with that id is flagged. A
        /// missing list leaves the session unchanged.
        /// </summary>
        public static void DeleteVzdelani(Int32 original_id_vzdelani)
        {
            List<StrVzdelani> list = SessionInfo.GetVariable("vzdelani") as List<StrVzdelani>;
            if(list == null)
            {
                return;
            }
            for(int i = 0; i < list.Count; i++)
            {
                if(list[i].id_vzdelani == original_id_vzdelani)
                {
                    // The element is read into a local, flagged and stored back at the same index,
                    // which keeps the change in the list even if the element type is a value type.
                    var v = list[i];
                    v.smazano = true;
                    list[i] = v;
                }
            }
            SessionInfo.SetVariable("vzdelani", list);
        }
        /// <summary>
        /// Removes the first language entry with the given id from the "jazyky" list outright, with
        /// no deleted flag. The break avoids continuing the loop after RemoveAt has shifted the
        /// indexes.
        /// </summary>
        public static void DeleteJazyk(Int32 original_id_jaz_znal)
        {
            List<StrJazyky> list = SessionInfo.GetVariable("jazyky") as List<StrJazyky>;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id_jaz_znal == original_id_jaz_znal)
                {
                   
                    list.RemoveAt(i);
                    break;
                }
            }
            SessionInfo.SetVariable("jazyky", list);
        }
        /// <summary>
        /// Removes the first contact in "kontakty" whose tel_kam equals original_tel_kam. Matching
        /// uses only that argument, so with two contacts of the same kind only the first is
        /// removed.
        /// </summary>
        public static void DeleteKontakt(String tel_kam, String tel_cislo, String original_tel_kam)
        {
            List<Ciselniky.StrKontakt> list = SessionInfo.GetVariable("kontakty") as List<Ciselniky.StrKontakt>;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].tel_kam == original_tel_kam)
                {
                    list.RemoveAt(i);
                    break;
                }
            }
            SessionInfo.SetVariable("kontakty", list);
        }

        /// <summary>
        /// Flags the first work-history entry with the given id as deleted (smazano) and keeps it
        /// in the list.
        /// </summary>
        public static void DeletePrubeh(Int32 original_id)
        {
            List<StrPrubehZam> list = SessionInfo.GetVariable("prubeh") as List<StrPrubehZam>;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id == original_id)
                {
                    var v = list[i];
                    v.smazano = true;
                    list[i] = v;
                    break;
                }
            }
            SessionInfo.SetVariable("prubeh", list);
        }
        /// <summary>
        /// Flags the first family-member entry with the given id as deleted, using the same
        /// read-modify-store pattern as DeletePrubeh.
        /// </summary>
        public static void DeleteRodPrisl(Int32 original_id_rod_prisl)
        {
            List<StrRodPrisl> list = SessionInfo.GetVariable("rod_prisl") as List<StrRodPrisl>;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id_rod_prisl == original_id_rod_prisl)
                {
                    var v = list[i];
                    v.smazano = true;
                    list[i] = v;
                    break;
                }
            }
            SessionInfo.SetVariable("rod_prisl", list);
        }
        /// <summary>
        /// Removes the first foreign-insurance entry with the given country code from the
        /// "zahr_poj" list.
        /// </summary>
        public static void DeleteZahrPoj(String original_stat)
        {
            List<StrZahrPoj> list = SessionInfo.GetVariable("zahr_poj") as List<StrZahrPoj>;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].stat == original_stat)
                {
                    list.RemoveAt(i);
                    break;
                }
            }
            SessionInfo.SetVariable("zahr_poj", list);
        }
        #region GET
        /// <summary>
        /// načte kontakty podle id_poz
        /// </summary>
        public static List<Ciselniky.StrKontakt> GetKontakty(Int32 id_poz, Boolean puvodni)
        {
            // puvodni chooses the key "kontakty_p" instead of "kontakty". The same key is used
            // both as the session key and as the klic value in workfl_zazn.
            String klic = puvodni ? "kontakty_p" : "kontakty";
            // Only id_poz 0 reads the session. The result is null when nothing is stored there.
            // Any other value, negative included, queries the database.
            if (id_poz == 0)
            {
                return SessionInfo.GetVariable(klic) as List<Ciselniky.StrKontakt>;
            }
            else
            {
                List<Ciselniky.StrKontakt> list = new List<Ciselniky.StrKontakt>();
                // Each workfl_zazn row for the request and key holds one contact: string1 is the
                // contact kind (tel_kam) and string2 the number (tel_cislo), matching how
                // InsertKontakty writes them.
                String sql = "select string1, string2 " +
                             " from workfl_zazn " +
                             " where id_poz=@id_poz and klic=@klic";
                ParametryPrikazu param = new ParametryPrikazu();
                param.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                param.Add(new VelmeZo("klic", System.Data.DbType.String, klic));
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref param))
                {
                    while (dr.Read())
                    {
                        Ciselniky.StrKontakt kontakt = new Ciselniky.StrKontakt();
                        kontakt.tel_kam = GetNullOrData.GetString(dr, 0, true);
                        kontakt.tel_cislo = GetNullOrData.GetString(dr, 1, true);
                        list.Add(kontakt);
                    }
                    dr.Close();
                }
                return list;
            }
        }
        /// <summary>
        /// Shorthand for the current contacts, using the "kontakty" key.
        /// </summary>
        public static List<Ciselniky.StrKontakt> GetKontakty(Int32 id_poz)
        {
            return GetKontakty(id_poz, false);
        }
        /// <summary>
        /// Writes one contact as a workfl_zazn row under the given request and key, storing tel_kam
        /// in string1 and tel_cislo in string2 so GetKontakty can read it back. The id value is
        /// left as the {0} slot and the statement goes to InsertWithSerial with table workfl_zazn
        /// and column id.
        /// </summary>
        public static void InsertKontakty(Int32 id_poz, String klic, String tel_kam, String tel_cislo)
        {
            String sql = "insert into workfl_zazn( id, id_poz, klic, string1, string2) " +
                   "values ({0},@id_poz, @klic,@tel_kam,@tel_cislo)";
            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            param.Add(new VelmeZo("klic", System.Data.DbType.String, klic));
            param.Add(new VelmeZo("tel_kam", System.Data.DbType.String, tel_kam));
            param.Add(new VelmeZo("tel_cislo", System.Data.DbType.String, tel_cislo));
            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id",
                 false, param);
        }


        /// <summary>
        /// For a saved request (PozId &gt; 0) the education list comes from GetVzdelani. Otherwise
        /// it is built from the employee's education table for
        /// Globals.OsCisloAktUserNeboZastupovany.
        /// </summary>
        public static List<StrVzdelani> InitVzdelani(Int32 PozId, Boolean puvodni)
        {
            List<StrVzdelani> a = new List<StrVzdelani>();
            if (PozId > 0)
            {
                return GetVzdelani(PozId, puvodni);
            }

            //načtení z tabulky vzdelani
            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.Vzdelani(Globals.OsCisloAktUserNeboZastupovany, false);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrVzdelani d = new StrVzdelani();
                d.stupen = GetNullOrData.GetString(dt.Rows[i]["stupen"]);
                d.obor = GetNullOrData.GetString(dt.Rows[i]["obor"]);
                // ved_kval is true only for the text "a" after trimming, in any letter case. Null,
                // empty and any other value give false.
                String d1 = GetNullOrData.GetString(dt.Rows[i]["ved_kval"]);
                if (d1 == null) d1 = "";
                d.ved_kval = d1.Trim().ToLower() == "a" ? true : false;
                d.druh_zkousky = GetNullOrData.GetString(dt.Rows[i]["druh_zkousky"]);
                d.rok_ukonc = GetNullOrData.GetInt32(dt.Rows[i]["rok_ukonc"]);
                d.titul = GetNullOrData.GetString(dt.Rows[i]["titul"]);
                d.skola = GetNullOrData.GetString(dt.Rows[i]["skola"]);
                d.zamereni = GetNullOrData.GetString(dt.Rows[i]["zamereni"]);
                d.id_vzdelani = GetNullOrData.GetInt32(dt.Rows[i]["id_vzdelani"]);
                d.kod_oboru_trex = GetNullOrData.GetString(dt.Rows[i]["kod_oboru_trex"]);
                a.Add(d);
            }
            return a;
        }

        /// <summary>
        /// For a saved request the languages come from GetJazyky. Otherwise they are read from the
        /// employee's language table, copying language, level, exam type and id.
        /// </summary>
        public static List<StrJazyky> InitJazyky(Int32 PozId, Boolean puvodni)
        {
            List<StrJazyky> a = new List<StrJazyky>();
            Decimal cislo = new Decimal();
            if (PozId > 0)
            {
                return GetJazyky(PozId, puvodni);
            }
            cislo = Globals.OsCisloAktUserNeboZastupovany;
            //načtení z tabulky pers_jazyky
            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.JazykoveZnalosti(cislo, false);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrJazyky d = new StrJazyky();
                d.jazyk = GetNullOrData.GetString(dt.Rows[i]["jazyk"]);
                d.stupen = GetNullOrData.GetString(dt.Rows[i]["stupen"]);
                d.druh_zkousky = GetNullOrData.GetString(dt.Rows[i]["druh_zkousky"]);
                d.id_jaz_znal = GetNullOrData.GetInt32(dt.Rows[i]["id_jaz_znal"]);
                a.Add(d);
            }
            return a;
        }
        /// <summary>
        /// For a saved request the contacts come from GetKontakty. Otherwise they are read from the
        /// employee's contact table.
        /// </summary>
        public static List<Ciselniky.StrKontakt> InitKontakty(Int32 PozId, Boolean puvodni)
        {
            List<Ciselniky.StrKontakt> a = new List<Ciselniky.StrKontakt>();
            if (PozId > 0)
            {
                return GetKontakty(PozId, puvodni);
            }

            //načtení z tabulky pers_kontakty
            Personal.Zamestnanec obj = new Personal.Zamestnanec(Globals.OsCisloAktUserNeboZastupovany);
            DataTable dt = obj.Kontakty(null);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Ciselniky.StrKontakt d = new Ciselniky.StrKontakt();
                d.tel_kam = GetNullOrData.GetString(dt.Rows[i]["kam"], true);
                d.tel_cislo = GetNullOrData.GetString(dt.Rows[i]["kontakt"], true);
                // Rows whose kind or number is empty or just "-" are skipped, so only complete
                // contacts reach the list.
                if (!(String.IsNullOrEmpty(d.tel_cislo)
                    || d.tel_cislo == "-"
                    || String.IsNullOrEmpty(d.tel_kam)
                    || d.tel_kam == "-"
                        ))
                {
                    a.Add(d);
                }
            }
            return a;
        }
        /// <summary>
        /// For a saved request the work history comes from GetPrubehZam. Otherwise it is read for
        /// Globals.OsCisloNeboZastupovany, a different employee-number property from the one the
        /// other Init methods use.
        /// </summary>
        public static List<StrPrubehZam> InitPrubeh(Int32 PozId, Boolean puvodni)
        {
            List<StrPrubehZam> a = new List<StrPrubehZam>();
            if (PozId > 0)
            {
                return GetPrubehZam(PozId, puvodni);
            }

            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.PrubehZamestnani(Globals.OsCisloNeboZastupovany, false);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrPrubehZam d = new StrPrubehZam();
                d.naz_org = GetNullOrData.GetString(dt.Rows[i]["naz_org"]);
                d.pozice = GetNullOrData.GetString(dt.Rows[i]["pozice"]);
                d.datum_nastupu = GetNullOrData.GetDateTime(dt.Rows[i]["datum_nastupu"]);
                d.datum_ukonc = GetNullOrData.GetDateTime(dt.Rows[i]["datum_ukonc"]);
                d.duvod = GetNullOrData.GetString(dt.Rows[i]["duvod"]);
                d.pozice = GetNullOrData.GetString(dt.Rows[i]["pozice"]);
                // Value is taken directly, so a row with a null id throws
                // InvalidOperationException instead of producing an entry.
                d.id = GetNullOrData.GetInt32(dt.Rows[i]["id"]).Value;
                d.obor = GetNullOrData.GetInt32(dt.Rows[i]["obor"]);
                d.pocet_podriz = GetNullOrData.GetInt32(dt.Rows[i]["pocet_podriz"]);
                d.popis = GetNullOrData.GetString(dt.Rows[i]["popis"]);
                a.Add(d);
            }
            return a;
        }
        /// <summary>
        /// For a saved request the family members come from GetRodPrisl. Otherwise they are read
        /// from the employee's family-member table.
        /// </summary>
        public static List<StrRodPrisl> InitRodPrisl(Int32 PozId, Boolean puvodni)
        {
            List<StrRodPrisl> a = new List<StrRodPrisl>();
            if (PozId > 0)
            {
                return GetRodPrisl(PozId, puvodni);
            }

            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.RodinniPrislusnici(Globals.OsCisloAktUserNeboZastupovany, false, true);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrRodPrisl d = new StrRodPrisl();
                d.id_rod_prisl = GetNullOrData.GetInt32(dt.Rows[i]["id_rod_prisl"]);
                d.vztah = GetNullOrData.GetString(dt.Rows[i]["vztah"]);
                d.jmeno = GetNullOrData.GetString(dt.Rows[i]["jmeno"]);
                d.prijmeni = GetNullOrData.GetString(dt.Rows[i]["prijmeni"]);
                d.rodne_cislo = GetNullOrData.GetString(dt.Rows[i]["rodne_cislo"]);
                d.datum_narozeni = GetNullOrData.GetDateTime(dt.Rows[i]["datum_narozeni"]);
                // A missing birth date is derived from the birth number with
                // F_RodneCislo.DatumNarozeni. It is filled only when a birth number is present.
                if (d.datum_narozeni == null && !String.IsNullOrEmpty(d.rodne_cislo))
                {
                    d.datum_narozeni = Funkce.F_RodneCislo.DatumNarozeni(d.rodne_cislo);
                }
                d.ulice_trv = GetNullOrData.GetString(dt.Rows[i]["ulice_trv"]);
                d.misto_trv = GetNullOrData.GetString(dt.Rows[i]["misto_trv"]);
                d.psc_trv = GetNullOrData.GetString(dt.Rows[i]["psc_trv"]);
                d.rodne_jmeno = GetNullOrData.GetString(dt.Rows[i]["rodne_jmeno"]);
                // The shared-support flag is set only when the column is not DBNull; otherwise it
                // keeps the default of a new StrRodPrisl.
                if (dt.Rows[i]["spol_vyziv"] != DBNull.Value)
                {
                    d.spol_vyziv = GetNullOrData.GetBool(dt.Rows[i]["spol_vyziv"]);
                }
                d.spol_vyziv_od = GetNullOrData.GetDateTime(dt.Rows[i]["spol_vyziv_od"]);
                d.spol_vyziv_do = GetNullOrData.GetDateTime(dt.Rows[i]["spol_vyziv_do"]);
                a.Add(d);
            }
            return a;
        }
        /// <summary>
        /// Returns the pension record for a saved request via GetDuchod. Otherwise it reads the
        /// employee's pension table and fills the record from the first row only. An empty table
        /// yields an unfilled StrDuchod.
        /// </summary>
        public static StrDuchod InitDuchod(Int32 PozId)
        {
            StrDuchod d = new StrDuchod();
            Decimal cislo = new Decimal();
            if (PozId > 0)
            {
                return GetDuchod(PozId);
            }
            cislo = Globals.OsCisloAktUserNeboZastupovany;
            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.Duchod(cislo, false);
            if (dt.Rows.Count > 0)
            {
                // The cast requires a non-null value, so a null duchod column throws here.
                d.duchod = (Boolean)GetNullOrData.GetBool(dt.Rows[0]["duchod"]);
                d.druh_duchodu = GetNullOrData.GetString(dt.Rows[0]["druh_duchodu"]);
                d.platce_duchodu = GetNullOrData.GetString(dt.Rows[0]["platce_duchodu"]);
                d.duchod_kc = GetNullOrData.GetDecimal(dt.Rows[0]["duchod_kc"]);
                d.duchod_od = GetNullOrData.GetDateTime(dt.Rows[0]["duchod_od"]);
            }
            return d;
        }
        /// <summary>
        /// Returns the reduced-work-capacity record via GetZps for a saved request. Otherwise it
        /// fills the record from the first row of the employee's table, and an empty table returns
        /// a default StrZps.
        /// </summary>
        public static StrZps InitZps(Int32 PozId)
        {
            StrZps d = new StrZps();
            Decimal cislo = new Decimal();
            if (PozId > 0)
            {
                return GetZps(PozId);
            }
            cislo = Globals.OsCisloAktUserNeboZastupovany;
            //načtení ze zam_zps
            Personal.Zamestnanec obj = new Personal.Zamestnanec();
            DataTable dt = obj.Zps(cislo, false);
            if (dt.Rows.Count > 0)
            {
                // Value on a null zps column throws InvalidOperationException.
                d.zps = GetNullOrData.GetBool(dt.Rows[0]["zps"]).Value;
                d.zps_od = GetNullOrData.GetDateTime(dt.Rows[0]["zps_od"]);
                d.zps_do = GetNullOrData.GetDateTime(dt.Rows[0]["zps_do"]);
                // zps_vymer is not read from the table and is set to an empty string whenever a
                // row exists.
                d.zps_vymer = "";
            }
            return d;
        }
        #endregion
    }
}
