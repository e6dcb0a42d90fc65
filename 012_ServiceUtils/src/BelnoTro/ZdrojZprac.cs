/*
 * Static helpers that build SQL text, run it through SqlPrikaz and turn the result into simple
 * values. They answer questions about the absence table (what overlaps a day or a range), about
 * the systemizace and systemiz_podnik records valid today, the work positions in them and the
 * středisko attribute of a position and of its superior, and about pending timer_data entries.
 * Many methods append a condition written by the caller after WHERE, and companion methods parse
 * or rewrite such conditions by plain string splitting, so they expect lowercase keywords and
 * name=value pairs without inner spaces. Date literals come from SqlPrikaz.DateTimeToString,
 * quoted text goes through SqlText, and the current systemizace is looked up with DateTime.Today.
 * No fields are kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ServiceUtils;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using AlriDor.Systemizace;

namespace BelnoTro
{
    /// <summary>
    ///  Převzato z dřívějších projektů, dávat si jinam!!!
    /// </summary>
    public class ZdrojZprac
    {
        /// <summary>
        /// Zdvojí apostrofy, aby šel text bezpečně vložit do SQL řetězce.
        /// </summary>
        private static string SqlText(string aText)
        {
            // A null argument returns null through the ?. operator. Otherwise each apostrophe is
            // doubled, so "a'b" becomes "a''b" and can sit inside the single-quoted literals that
            // the queries below build.
            return aText?.Replace("'", "''");
        }

        /// <summary>
        /// Vrací nákladové středisko (ident pro přenos) skupiny, do které patří organizační jednotka.
        /// </summary>
        /// <param name="aOrgjednotka"></param>
        /// <returns></returns>
        public static string GetNakladoveStredisko(string aOrgjednotka)
        {
            string result = null;
            // Joins skup_stred to stred on skup_str and matches the trimmed argument against
            // b.str. ExecuteScalar gives the first column of the first row. A null argument throws
            // at Trim before any query runs.
            object hodnota = SqlPrikaz.ExecuteScalar("SELECT ident_prenos FROM skup_stred a, stred b WHERE b.str = '" + SqlText(aOrgjednotka.Trim()) + "' AND a.skup_str = b.skup_str");
            // When no row matches, hodnota is null and the method returns null rather than an
            // empty string. A found value is trimmed because the column may be padded.
            if (hodnota != null)
                result = ((string)hodnota).Trim();
            return result;
        }

        /// <summary>
        /// Zjistí, zda je zaměstnanec v daný den v nemoci
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aDatum"></param>
        /// <returns></returns>
        public static bool JeNemoc(decimal aOsCislo, DateTime aDatum)
        {
            // The codes to test come from the Kody_Marod property of a fresh Absence instance,
            // turned into an array by Absence.StringToArray.
            var marod = Absence.StringToArray(new Absence().Kody_Marod);
            // An absence covers the day when it started on or before it and either ends on or
            // after it or has no end. With a start of 1 March, no end date and aDatum 10 March,
            // the row matches.
            var podminkaPrekryvu = "absence.dat_od <= " + SqlPrikaz.DateTimeToString(aDatum) + " AND (absence.dat_do >= " + SqlPrikaz.DateTimeToString(aDatum) + " OR absence.dat_do IS NULL)";
            // Only the count from Absence.Exist is used: any positive count means at least one of
            // those codes covers the day.
            return Absence.Exist(marod, aOsCislo, null, "", "", podminkaPrekryvu) > 0;
        }


        /// <summary>
        /// Čerpá zaměstnanec řádnou dovolenou mezi mateřskou a rodičovskou dovolenou?
        /// </summary> 
        public static bool JeDovolenaPoMaterske(decimal aOsCislo, short? aCisloPom, DateTime aDatum)
        {
            bool je = false;

            DateTime? od = null;
            DateTime? do_ = null;

            // Looks back exactly two months. With aDatum 15 May the probe day is 15 March, and the
            // absence covering that day decides whether the second check runs.
            DateTime hledanyDen = aDatum.AddMonths(-2);
            short kod;
            // The bool result of GetAbsence is ignored. kod is 0 when nothing was found, and 0
            // never equals 852, so a missing absence simply makes the method return false.
            GetAbsence(aOsCislo, aCisloPom, hledanyDen, out kod, out od, out do_);
            if (kod == 852)
            {
                var absence = Absence.StringToArray(new Absence().Kody_Rodicak);
                // The second check needs an absence from the Kody_Rodicak list that starts
                // strictly after aDatum, not on the same day.
                string podminkaAbsence = "absence.dat_od > " + SqlPrikaz.DateTimeToString(aDatum);

                if (Absence.Exist(absence, aOsCislo, null, "", "", podminkaAbsence) > 0)
                {
                    // Every positive result is written to the audit log through MiroRix.InnerAudit
                    // before returning.
                    MiroRix.InnerAudit(0, "Zaměstnanec s os. č. " + aOsCislo.ToString() + " pravděpodobně čerpá řádnou dovolenou mezi MD a RD.");
                    je = true;
                }
            }

            // True only when both checks passed: code 852 on the probe day two months earlier, and
            // a later absence from the Kody_Rodicak list.
            return je;
        }

        /// <summary>
        /// All three out values are reset first, so callers get 0 and nulls when no row matches.
        /// </summary>
        private static bool GetAbsence(decimal aOsCislo, short? aCisloPom, DateTime aDatum, out short aKod, out DateTime? aOd, out DateTime? aDo)
        {
            aOd = null;
            aDo = null;
            aKod = 0;
            string sql = "SELECT kod, dat_od, dat_do FROM absence WHERE os_cislo = " + SqlPrikaz.ValueToString(aOsCislo) +
                            " AND dat_od <= " + SqlPrikaz.DateTimeToString(aDatum) +
                            " AND (dat_do >= " + SqlPrikaz.DateTimeToString(aDatum) + " OR dat_do IS NULL)" +
                            " AND (zpet_propl <> 's' or zpet_propl is null)";

            // With a null aCisloPom the search covers every employment relation of the person.
            if (aCisloPom != null)
                sql += " AND cislo_pom = " + SqlPrikaz.ValueToString(aCisloPom);

            // Only the first row is read. With no ORDER BY, when several absences cover the day,
            // the one returned depends on the database.
            using (IDataReader data = SqlPrikaz.ExecuteReader(sql))
            {
                if (data.Read())
                {
                    aOd = GetNullOrData.GetDateTime(data, "dat_od");
                    aDo = GetNullOrData.GetDateTime(data, "dat_do");
                    // A null kod is read as 0, so the method returns false even though a row was
                    // found.
                    aKod = GetNullOrData.GetInt16(data, "kod", 0);
                }
            }
            // The result is whether a non-zero code was found; callers may use aKod directly
            // instead.
            return aKod != 0;
        }

        /// <summary>
        /// Existuje jakákoliv absence v období od - do (parametry v polích nemoci) 
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aOd"></param>
        /// <param name="aDo"></param>
        /// <param name="aDatVyneti"></param>
        /// <param name="aDatNavratu"></param>
        /// <returns></returns>
        public static bool MimoStav(decimal aOsCislo, DateTime aOd, DateTime aDo, ref DateTime ? aDatVyneti, ref DateTime ? aDatNavratu)
        {
            // Collects absences whose ciselnik code has ind_abs = 3 and which overlap the range
            // from aOd to aDo. aDatVyneti ends as the earliest start and aDatNavratu as the latest
            // end, or null when any overlapping absence is open-ended.
            bool existujeAbsence = false; DateTime ? datOd, datDo;
            // Any value passed in through the ref parameters is discarded, so results never carry
            // over from an earlier call.
            aDatVyneti = null;

            object itemData;
            DateTime datumDo = new DateTime(1900, 1, 1);
            aDatNavratu= datumDo;

            // Overlap test: start on or before aDo and end on or after aOd or open. With aOd 1
            // April and aDo 30 April, an absence from 20 March to 5 April overlaps.
            using (IDataReader data = SqlPrikaz.ExecuteReader("SELECT dat_od, dat_do FROM absence, ciselnik" +
                                                " WHERE os_cislo = " + aOsCislo + " AND (dat_od <= " + SqlPrikaz.ValueToString(aDo) + " AND (dat_do >= " + SqlPrikaz.ValueToString(aOd) + " OR dat_do IS NULL))" +
                                                " AND absence.kod = ciselnik.kod AND (absence.zpet_propl <> 's' OR absence.zpet_propl IS NULL) AND ciselnik.ind_abs = 3" +
                                                " ORDER BY dat_od, dat_do"))
            {
                // Any single row makes the result true, whatever its dates.
                while (data.Read())
                {
                    existujeAbsence = true;

                    itemData = GetNullOrData.GetDbDateTime(data, "dat_od");
                    if (itemData != DBNull.Value)
                    {
                        datOd = (DateTime ?)itemData;
                        // Keeps the minimum start. The ORDER BY dat_od already brings the earliest
                        // start first, and the comparison keeps that minimum either way.
                        if (aDatVyneti == null)
                        {
                            aDatVyneti = datOd;
                        }
                        else if (aDatVyneti > datOd)
                        {
                            aDatVyneti = datOd;
                        }
                    }
                    itemData = GetNullOrData.GetDbDateTime(data, "dat_do");
                    if (itemData != DBNull.Value)
                    {
                        datDo = (DateTime ?)itemData;
                        // Once an open-ended row has set aDatNavratu to null, this null check
                        // stops later rows from replacing it. Rows (1.3–10.3), (5.3–open),
                        // (8.3–20.3) give a return date of 10.3, then null, and it stays null.
                        if (aDatNavratu != null)
                            if (aDatNavratu <datDo) aDatNavratu = datDo; 
                    }
                    else
                    {
                        // A null dat_do means the absence has no end, so no return date can be
                        // given.
                        aDatNavratu = null;
                    }
                }
            }

            // Still at the starting value means no row with an end date was read, for example no
            // rows at all. null is returned rather than 1900.
            if (aDatNavratu == datumDo)
                aDatNavratu = null;

            // Every call is audited with the outcome and the personal number, whether or not an
            // absence was found.
            MiroRix.InnerAudit(0, "Mimoevidenční stav: " + existujeAbsence.ToString() + ", os. číslo: " + aOsCislo.ToString());
            return existujeAbsence;
        }

        /// <summary>
        /// Existuje jakákoliv absence v  jednotlivý den (parametry v polích nemoci)
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aDate"></param>
        /// <returns></returns>
        public static bool MimoStav(decimal aOsCislo, DateTime aDate)
        {
            DateTime? dummy;
            dummy =  null;
            DateTime? dummy2 = null;
            // A one-day range: start and end are both aDate. The dates found are put in local
            // variables and discarded.
            return MimoStav(aOsCislo, aDate, aDate, ref dummy, ref dummy2);
        }



        /// <summary>
        /// Kod mimoevidenčního stavu - parametry v polích mimoevidence
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <param name="aDatVyneti"></param>
        /// <param name="aDatNavratu"></param>
        /// <returns></returns>
        public static bool MimoStav(string aPodminka, ref DateTime? aDatVyneti, ref DateTime? aDatNavratu)
        {
            // The caller's condition goes straight after WHERE. Unlike the other overloads there
            // is no filter on zpet_propl or on ciselnik.ind_abs here.
            bool existujeAbsence = false;
            object itemData;
            aDatVyneti = null;
            aDatNavratu = null;

            using (IDataReader data = SqlPrikaz.ExecuteReader("SELECT dat_od, dat_do FROM absence WHERE " + aPodminka))
            {
                // Each row overwrites both dates, so the dates of the last row read are returned.
                // With no ORDER BY that row depends on the database; with no rows both stay null
                // and the result is false.
                while (data.Read())
                {
                    itemData = GetNullOrData.GetDbDateTime(data, "dat_od");
                    aDatVyneti = (itemData == DBNull.Value) ? null : (DateTime?)itemData;

                    itemData = GetNullOrData.GetDbDateTime(data, "dat_do");
                    aDatNavratu = (itemData == DBNull.Value) ? null : (DateTime?)itemData;
                    existujeAbsence = true;
                }
            }
            return existujeAbsence;
        }


        /// <summary>
        /// Kod mimoevidenčního stavu - pomocí parametrů v polích mimoevidence
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <param name="aDate"></param>
        /// <param name="aKod"></param>
        /// <param name="aDatVyneti"></param>
        /// <param name="aDatNavratu"></param>
        /// <returns></returns>
        public static int MimoStav(decimal aOsCislo, short aCisloPom, DateTime aDate, ref int? aKod, ref DateTime? aDatVyneti, ref DateTime? aDatNavratu)
        {
            // Only the dates are reset here. aKod keeps the caller's value when no row matches, so
            // check the returned count before using it.
            aDatVyneti = null;
            aDatNavratu = null;
            object itemData;
            string date = SqlPrikaz.DateTimeToString(aDate);
            int count = 0;

            // Same filters as the range overload (ind_abs = 3, zpet_propl not 's'), but for one
            // day and one employment relation.
            using (IDataReader data = SqlPrikaz.ExecuteReader("SELECT absence.kod, absence.dat_od, absence.dat_do FROM absence, ciselnik" +
                                                             " WHERE absence.os_cislo = " + aOsCislo + " AND absence.cislo_pom = " + aCisloPom +
                                                             " AND (dat_od <= " + date + " AND (dat_do >= " + date + " OR dat_do IS NULL))" +
                                                             " AND absence.kod = ciselnik.kod AND (absence.zpet_propl <> 's' OR absence.zpet_propl IS NULL) AND ciselnik.ind_abs = 3"))
            {
                while (data.Read())
                {
                    // The return value is the number of matching absences. The out values describe
                    // only the last row read.
                    count++;
                    aKod = Convert.ToInt32(data["kod"]);
                    itemData = GetNullOrData.GetDbInt32(data, "kod");
                    itemData = GetNullOrData.GetDbDateTime(data, "dat_od");
                    aDatVyneti = (itemData == DBNull.Value) ? null : (DateTime?)itemData;

                    itemData = GetNullOrData.GetDbDateTime(data, "dat_do");
                    aDatNavratu = (itemData == DBNull.Value) ? null : (DateTime?)itemData;
                }
            }
            return count;
        }


        /// <summary>
        /// Zjistí, zda podmínka obsahuje kód mimoevidenčního stavu.
        /// </summary>
        /// <param name="aPodminka"></param>
        public static bool MimoevStavKod(string aPodminka)
        {
            bool obsahujeMimoevidenci = false;
            // The trailing space gives the IndexOf(" ", poz) below an end to find even when the
            // kod= term ends the string.
            aPodminka = aPodminka + " ";
            // Only a match after position 0 counts, so a condition that begins with kod= returns
            // false without a query.
            int poz = aPodminka.IndexOf("kod=");
            if (poz > 0)
            {
                // Takes the token from kod= up to the next space. From "os_cislo=5 and kod=120 and
                // x=1" it takes "kod=120", which works only when there are no spaces around the
                // equals sign.
                string mimostav = aPodminka.Substring(poz, aPodminka.IndexOf(" ", poz) - poz);
                // The token becomes part of a count over ciselnik rows with ind_abs = 3; any
                // non-zero count gives true.
                obsahujeMimoevidenci = (SqlPrikaz.ExecuteScalarInt16("SELECT count(kod) FROM ciselnik WHERE ind_abs = 3 AND " + mimostav) == 0 ? 0 : 1) != 0;
            }
            return obsahujeMimoevidenci;
        }


        /// <summary>
        /// Counts systemizace rows that match the caller's condition and belong to a non-proposal
        /// (navrh = 0) systemiz_podnik valid today. A null start or end counts as open.
        /// </summary>
        public static bool PlatnaSystemizace(string aPodminka)
        {
            bool result = false;
            string systemizaceaktualni = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string systemizaceaktualni2 = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            //musi mit datum_od nebo od default zadano true
            string slozenyDotaz = "SELECT count(id_systemizace) FROM systemizace WHERE " + aPodminka +
                                        " AND id_systemizace IN (SELECT id_systemizace FROM systemiz_podnik WHERE navrh = 0 AND ((datum_od <= " + systemizaceaktualni + " or datum_od is null) AND (datum_do >= " + systemizaceaktualni2 + " or datum_do is null)) )";
            // Any count above zero is enough; the value itself is not returned.
            if (Convert.ToInt16(SqlPrikaz.ExecuteScalar(slozenyDotaz)) > 0)
                result = true;
            return result;
        }






        /// <summary>
        /// The id is taken from an id_systemizace=nn term in the condition. Without such a term
        /// idsystemizace stays 0 and nothing is queried; a non-numeric value or "null" fails
        /// TryParse and returns false at once.
        /// </summary>
        public static bool PlatnostSystemizace(out DateTime? aDatOd, out DateTime? aDatDo, string aPodminka)
        {
            aDatOd = null;
            aDatDo = null;
            bool byloNalezeno = false;

            int idsystemizace = 0;
            string idsystemizace_s = string.Empty;
            if (ZdrojZprac.GetValueFromDbarchCondition(aPodminka, "id_systemizace", out idsystemizace_s))
            {
                idsystemizace = 0;
                if (!int.TryParse(idsystemizace_s, out idsystemizace))
                    return false;
            }

            if (idsystemizace > 0)
            {
                string sql = "SELECT datum_od, datum_do FROM systemiz_podnik WHERE id_systemizace = " + SqlPrikaz.IntToDbString(idsystemizace);

                using (IDataReader result = SqlPrikaz.ExecuteReader(sql))
                {
                    // When more than one systemiz_podnik row has the id, the dates of the last one
                    // read are returned.
                    while (result.Read())
                    {
                        aDatOd = GetNullOrData.GetDateTime(result, "datum_od");
                        aDatDo = GetNullOrData.GetDateTime(result, "datum_do");
                        byloNalezeno = true;
                    }
                }
            }
            return byloNalezeno;
        }

        /// <summary>
        /// Zjistí zda, existuje platná systemizace pro danou podmínku id_pracmist = nn
        /// </summary>
        /// <param name="id_pracmist">id pracovního místa</param>
        /// <returns></returns>
        public static bool PlatnaSystemizace(int id_pracmist)
        {
            bool result = false;
            string systemizaceaktualni = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            //musi mit datum_od nebo od default zadano true
            string slozenyDotaz = "SELECT count(id_systemizace) FROM systemizace WHERE id_pracmist = " + id_pracmist +
                                        " AND id_systemizace IN (SELECT id_systemizace FROM systemiz_podnik WHERE navrh = 0 AND ((datum_od <= " + systemizaceaktualni + " or datum_od is null) AND (datum_do >= " + systemizaceaktualni + " or datum_do is null)) )";
            if (Convert.ToInt16(SqlPrikaz.ExecuteScalar(slozenyDotaz)) > 0)
                result = true;
            return result;
        }



        /// <summary>
        /// Zjistí aktivní systemizaci pro dnešní datum
        /// </summary>
        /// <returns></returns>
        public static int? IdPlatneSystemizace()
        {
            int? id = null;
            string systemizaceaktualni = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // Returns the id from the first non-proposal systemiz_podnik row valid today. When
            // none is valid the scalar is null and so is the method's result. When several are
            // valid, the database decides which one comes first.
            object result = SqlPrikaz.ExecuteScalar("SELECT id_systemizace FROM systemiz_podnik WHERE navrh = 0 AND ((datum_od <= " + systemizaceaktualni + " OR datum_od IS NULL) AND (datum_do >= " + systemizaceaktualni + " OR datum_do IS NULL))");
            if (result != null)
                id = Convert.ToInt16(result);
            return id;
        }


        /// <summary>
        /// Získá Id aktivní systemizace platné v době, kdy platí dodaný aVyraz. Aby to fungovalo je třeba 
        /// v aVyraz zadat id_systemizace=idSystemizace.
        /// </summary>
        /// <param name="aVyraz"></param>
        /// <returns></returns>
        public static int? IdSystemizace(string aVyraz)
        {
            int? id = null;
            // Splits on single spaces and takes the first word that contains id_systemizace. "x=1
            // and id_systemizace=12" gives 12. Written as "id_systemizace = 12" the word has
            // nothing left to parse and int.Parse throws; with no such word the result is null.
            string[] radek = aVyraz.Split(' ');
            foreach (string slovo in radek)
                if (slovo.Contains("id_systemizace"))
                {
                    id = int.Parse(slovo.Replace("id_systemizace=", ""));
                    break;
                }
            return id;
        }


        /// <summary>
        ///  Id pracovního místa, které bylo v době zjišťování aktviní systemizace
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static int? IdPracMistFromSystemizace(string aPodminka, bool aJenAktivni)
        {
            int? id = null;
            // Without a valid systemizace today there is nothing to search, so null is returned
            // before any other query.
            int? idsystemizace = IdPlatneSystemizace();
            if (idsystemizace == null)
                return id;
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // The caller's condition is ANDed with the current systemizace id, which is put in
            // unquoted.
            string sql = "SELECT id_pracmist FROM systemizace WHERE " + aPodminka + " AND id_systemizace = " + idsystemizace;
            // aJenAktivni adds today's validity on the systemizace row itself, on top of the
            // validity already required of the systemizace.
            if (aJenAktivni)
                sql += " AND ((datum_od <= " + datum + " OR datum_od IS NULL) AND (datum_do >= " + datum + " OR datum_do IS NULL))";
            // Only the first id_pracmist found is returned; the others are ignored.
            object result = SqlPrikaz.ExecuteScalar(sql);
            if (result != null)
                id = Convert.ToInt16(result);
            return id;
        }


        /// <summary>
        /// Id pracovního místa, které bylo v době zjišťování aktviní systemizace
        /// </summary>
        /// <param name="aIdPracmist"></param>
        /// <returns></returns>
        public static int? IdPracMistFromSystemizace(int aIdPracmist, bool aJenAktivni)
        {
            int? id = null;
            int? idsystemizace = IdPlatneSystemizace();
            if (idsystemizace == null)
                return id;
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // The query selects the same id it filters on. The result is therefore either
            // aIdPracmist or null, which makes this a presence test in the current systemizace.
            string sql = "SELECT id_pracmist FROM systemizace WHERE id_pracmist = " + aIdPracmist + " AND id_systemizace = " + idsystemizace;
            if (aJenAktivni)
                sql += " AND ((datum_od <= " + datum + " OR datum_od IS NULL) AND (datum_do >= " + datum + " OR datum_do IS NULL))";
            object result = SqlPrikaz.ExecuteScalar(sql);
            if (result != null)
                id = Convert.ToInt16(result);
            return id;
        }

        /// <summary>
        /// Daný pomocný systemizační útvar je součásti aktivní Sytemizace.
        /// </summary>
        /// <param name="aIdPracMist"></param>
        /// <param name="aJenAktivni"></param>
        /// <returns></returns>
        public static bool IsPracMistFromSystemizace(int aIdPracMist, bool aJenAktivni)
        {
            bool je = true; 
            // True exactly when the lookup found the position.
            int? id = id = IdPracMistFromSystemizace(aIdPracMist, aJenAktivni);
            if (id == null)
                je = false;
            return je;
        }


        /// <summary>
        /// Vrací seznam pracovních míst nalezených v aktivní systemizaci pro dané datum
        /// </summary>
        /// <param name="aDate"></param>
        /// <returns></returns>
        public static List<int> ListPracMistFromSystemizace(DateTime aDate)
        {
            List<int> list = new List<int>();
            int? idsystemizace = IdPlatneSystemizace();
            // Throws when no systemizace is valid today. The systemizace is chosen for today,
            // while the validity filters below use aDate.
            if (idsystemizace == null)
                throw new wcfException("Nebyla nalezena platná systemizace");

            // Keeps rows of typ_polozky = 1 that are valid on aDate. Their id_stromu must be
            // either the id_pracmist of a typ_polozky = 4 row valid on aDate or a tree marked
            // zakladni = 1 for this systemizace, and their prac_mist row must also be valid on
            // aDate.
            string sql = "SELECT s.id_pracmist " +
            "FROM systemizace s, prac_mist pm " +
            "WHERE s.id_systemizace = " + idsystemizace + " " +
            "AND (s.datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR s.datum_od IS NULL) " +
            "AND (s.datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR s.datum_do IS NULL) " +
            "AND s.typ_polozky = 1 " +
            "AND ( s.id_stromu IN(SELECT id_pracmist FROM systemizace WHERE id_systemizace = " + idsystemizace + " AND typ_polozky = 4 AND (datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_od IS NULL) AND (datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_do IS NULL)) " +
                  "OR s.id_stromu IN(SELECT id_stromu FROM system_stromy WHERE zakladni = 1 AND id_systemizace = " + idsystemizace + ")) " +
            "AND s.id_pracmist = pm.id_pracmist " +
            "AND(pm.datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR pm.datum_od IS NULL) " +
            "AND(pm.datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR pm.datum_do IS NULL)";

            using (IDataReader data = SqlPrikaz.ExecuteReader(sql))
            {
                while (data.Read())
                {
                    // A null id_pracmist is added as -1 instead of being skipped.
                    int id = GetNullOrData.GetInt32(data, "id_pracmist", -1);
                    list.Add(id);
                }
            }
            return list;
        }

        /// <summary>
        /// Vrací seznam pracovních míst nalezených v aktivní systemizaci pro dané středisko.
        /// </summary>
        /// <param name="aStredisko"></param>
        /// <returns></returns>
        public static List<int> ListPracMistFromSystemizace_Stredisko(string aStredisko)
        {
            // Loads the attributes of today's positions with attribute number 1 requested, and
            // keeps entries whose lowercased value equals aStredisko. aStredisko itself is not
            // lowercased, so a mixed-case argument never matches.
            List<StrPracmistoVlastnost> atributy = new PracMistAtrib(ListPracMistFromSystemizace(DateTime.Today), new List<short> { 1 }, null, DateTime.Today, 2, false).AtributyList.FindAll(
                    x => x.Cislo == 1 && x.Hodnota.ToLower() == aStredisko
                );

            // Each matching attribute entry gives one id, in the order FindAll returned them.
            return atributy.Select(y => y.IdPracmist).ToList();
        }
        /// <summary>
        /// Zjistí zda alespoň na jedné pozici v systemizaci je středisko
        /// </summary>
        /// <param name="aStredisko"></param>
        /// <returns>true/false</returns>
        public static bool IsStredInSystemizace(string aStredisko)
        {
            var dnes = DateTime.Today;
			// Builds the tree of the systemizace valid today with Zamestnanci set to false in
			// StavStromu, then walks every position under the first root node.
			var systemizaceStrom = new SystemizacePodniku().SystemizaceStrom(SystemizacePodniku.IdPlatneSystemizace(dnes), dnes, new StavStromu { Zamestnanci = false });
            var uzly = systemizaceStrom.Nodes;

            // A missing or empty tree gives false without loading any position.
            if (uzly != null && uzly.Count > 0)
            {
                foreach (var idPracmist in uzly[0].AllChildren.ToMista().GetMista())
                {
				    // Each position is loaded from scratch with its attribute 1 values for today,
				    // so the cost grows with the size of the tree.
				    List<StrPracmistoVlastnost> atribut = new PracMisto(idPracmist, dnes).VlastnostiAtributu(1);

				    // Only the first attribute value is compared, after trimming both sides. The
				    // comparison is case-sensitive, and the method returns at the first match.
				    if (atribut != null && atribut.Count > 0)
					    if (atribut[0].Hodnota?.Trim() == aStredisko.Trim())
						    return true;
			    }
            }
            return false;
        }

        /// <summary>
        /// Zjistí kolikrát se vyskytuje středisko v systemizaci
        /// </summary>
        /// <param name="aStredisko"></param>
        ///<returns>Počet výskytů střediska</returns>
        public static short CountStredInSystemizace(string aStredisko)
        {
            short returnValue = 0;
            var dnes = DateTime.Today;
			var systemizaceStrom = new SystemizacePodniku().SystemizaceStrom(SystemizacePodniku.IdPlatneSystemizace(dnes), dnes, new StavStromu { Zamestnanci = false });
            var uzly = systemizaceStrom.Nodes;

            if (uzly != null && uzly.Count > 0)
            {
			    // Same walk and comparison as IsStredInSystemizace, but it counts every matching
			    // position instead of stopping at the first.
			    foreach (var idPracmist in uzly[0].AllChildren.ToMista().GetMista())
                {
				    List<StrPracmistoVlastnost> atribut = new PracMisto(idPracmist, dnes).VlastnostiAtributu(1);

				    if (atribut != null && atribut.Count > 0)
					    if (atribut[0].Hodnota?.Trim() == aStredisko.Trim())
						    returnValue++;
			    }
            }

			return returnValue;
        }
        /// <summary>
        /// Zjistí kolikrát se vyskytuje středisko v systemizaci
        /// </summary>
        /// <param name="aStredisko"></param>
        ///<returns>Počet výskytů střediska</returns>
        [Obsolete("Už nepoužívat. Nahražuje ji metoda 'IsStredInSystemizace'.")]
        public static short CountStredInSystemizace(string aStredisko, bool aJenAktivni)
        {
            short pocet = 0;
            // An empty or whitespace argument and a missing valid systemizace both give 0 before
            // any count query runs.
            if (string.IsNullOrWhiteSpace(aStredisko)) return pocet;
            int? id = id = IdPlatneSystemizace();
            if (id == null)
                return pocet;
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // Joins the attribute 1 rows that hold this exact value to the systemizace rows of the
            // current id. The attribute's own validity dates are not checked.
            string sql = "SELECT count(a.id_pracmist) " +
                            "FROM prac_mist_atrib a, systemizace b " +
                            "WHERE a.cis_atributu = 1 " +
                            "AND a.hodnota = '" + SqlText(aStredisko) + "' " +
                            "AND a.id_pracmist = b.id_pracmist " +
                            "AND b.id_systemizace = " + id;
            if (aJenAktivni)
                sql +=      " AND ((b.datum_od <= " + datum + " OR b.datum_od IS NULL) AND (b.datum_do >= " + datum + " OR b.datum_do IS NULL))";
            pocet = Convert.ToInt16(SqlPrikaz.ExecuteScalar(sql));

            return pocet;
        }

        /// <summary>
        /// Jakýkoliv nalezený prac. místo pro středisko 
        /// </summary>
        /// <param name="aStredisko"></param>
        /// <returns></returns>
        public static int? AnyPracMistFromStred(string aStredisko)
        {
            // Delegates with a subquery over attribute 1, using the trimmed and escaped středisko.
            // Validity on the systemizace row is required, and only the first position found is
            // returned.
            return IdPracMistFromSystemizace("id_pracmist IN ( SELECT id_pracmist FROM prac_mist_atrib WHERE cis_atributu = 1 AND hodnota = '" + SqlText(aStredisko.Trim()) + "')", true);
        }


        /// <summary>
        /// Vrací organizační jednotku požadovaného pracovního místa
        /// </summary>
        /// <param name="aSystNode"></param>
        /// <returns></returns>
        public static SystNode NadrizenaOrgJednotka(SystNode aSystNode)
        {
            // SystNode is a struct, so aSystNode is a copy: the assignments below change only this
            // call's copy, and the caller's value stays as it was. The empty result is returned
            // whenever nothing can be resolved.
            SystNode result = new SystNode(){ IdPracMist = null,Stredisko = "" };
            
            // Only an empty string counts as missing here. A SystNode left at its default has a
            // null Stredisko, which does not match "".
            if (aSystNode.Stredisko == "" && aSystNode.IdPracMist == null)
                return result;

            if(aSystNode.Stredisko == "")
                aSystNode.Stredisko = StrediskoFromPracMistAtrib((int)aSystNode.IdPracMist);

            // Pokud neni zadano pracovni misto, musim ho najit
            if (aSystNode.IdPracMist == null)
            {
                // A středisko without a position is resolved to any position that carries it in
                // the current systemizace.
                int? idPracMist = AnyPracMistFromStred(aSystNode.Stredisko);
                if (idPracMist == null)
                    return result;
                aSystNode.IdPracMist = (int)idPracMist;
                
            }

            string stredisko = aSystNode.Stredisko;
            int idVychozihoMista = (int)aSystNode.IdPracMist;

            // Najdu nadrizene pracovni misto
            Systemizace sys = new Systemizace();
            // Systemizace.IDNadrizPM provides the id of the superior position; the result so far
            // holds only that id.
            result.IdPracMist = sys.IDNadrizPM(idVychozihoMista);
            //Tohle spíše k bezpečnosti, kdyby se škrtlo v systemizaci (function IDNadrizPT)
            if (result.IdPracMist == null)
            {
                result.Stredisko = "";
                return result;
            }
            // The superior's středisko is read from its own attribute 1 for today.
            result.Stredisko = StrediskoFromPracMistAtrib((int)result.IdPracMist);
            // Pokud je střediska ve staré a nové systemizaci stejné, musíme pokračovat na dalším patru ve stromě
            if (result.Stredisko == stredisko)
            {
                // Recurses from the superior. The result passed on carries the superior's id and a
                // středisko equal to the start's. With A and its superior B both in S and B's
                // superior C in T, the call returns C with T.
                result = NadrizenaOrgJednotka(result);
            }
            // Pokud jsme doskočili až na vrchol (pracovní místo 33), je střediskem kořen.
            if (result.IdPracMist == 33)
            {
                result.Stredisko = "0000000";
            }
            return result;
        }

        /// <summary>
        /// Vrací organizační jednotku požadovaného pracovního místa
        /// </summary>
        /// <param name="aIdPracMist"></param>
        /// <returns></returns>
        public static string NadrizenaOrgJednotka(int aIdPracMist)
        {
            SystNode systNode;
            // Both fields are assigned before the struct is used, as C# requires for a local
            // struct that is never constructed.
            systNode.IdPracMist = aIdPracMist;
            systNode.Stredisko = "";
            systNode = NadrizenaOrgJednotka(systNode);
            // An empty string means no superior with a different středisko was found.
            return systNode.Stredisko;
        }

        /// <summary>
        /// Vrací číslo organizační jednotky střediska
        /// </summary>
        /// <param name="stredisko"></param>
        /// <returns></returns>
        public static string CisloOrgJednotky(string stredisko)
        {
            // Reads the first seven characters and checks from the most specific level down; a
            // code that fits no branch keeps "0000000".
            string result = "0000000";
            if (stredisko.Length < 7)
            {
                // A code shorter than seven characters returns an empty string instead of
                // throwing.
                return "";
            }
            else if (stredisko.Substring(6, 1) != "0")
            {
                // A non-zero seventh character gives characters 4 to 7: "1234567" gives "4567".
                result = stredisko.Substring(3, 4);
            }
            else if (stredisko.Substring(3,1) != "0")
            {
                // Seventh character zero and fourth non-zero gives characters 4 to 6: "1234560"
                // gives "456".
                result = stredisko.Substring(3, 3);
            }
            else if (stredisko.Substring(1, 2) != "00" && stredisko.Substring(3, 4) == "0000")
            {
                // Characters 2–3 are taken only when characters 4–7 are all zero: "1200000" gives
                // "20". "1200500" matches neither this branch nor the next and returns "0000000".
                result = stredisko.Substring(1, 2);
            }
            else if (stredisko.Substring(0, 1) != "0" && stredisko.Substring(1, 6) == "000000")
            {
                result = stredisko.Substring(0, 1);
                int i = 0;
                // A non-digit first character throws; digits 1 to 4 are returned as they are.
                if (int.TryParse(result, out i))
                {
                    if (i > 4)
                    {
                        if (i >= 9)
                        {
                            throw new wcfException("Nebylo určeno číslo úseku pro středisko: " + stredisko);
                        }
                        // Digits 5 to 8 are shifted down by four: "6000000" gives "2". A first
                        // digit of 9 throws before this line.
                        i -= 4;
                        result = i.ToString();
                    }
                }
                else
                {
                    throw new wcfException("Nebylo určeno číslo úseku pro středisko: " + stredisko);
                }
            }
            if (result == "")
            {
                throw new wcfException("Nebylo určeno číslo organizační jednotky pro středisko: " + stredisko);
            }
            return result;
        }



        public static bool JeKorenovaOrgJednotka(int aIdPracMist)
        {

            return false;
        }



        /// <summary>
        /// Vrací platnost záznamu [teď systemizace]
        /// </summary>
        /// <param name="aDatOd"></param>
        /// <param name="aDatDo"></param>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static bool PlatnostZaznamuSystemizace(out DateTime? aDatOd, out DateTime? aDatDo, string aPodminka)
        {
            aDatOd = null;
            aDatDo = null;
            bool byloNalezeno = false;
            // The caller's condition goes straight after WHERE. When several rows match, the dates
            // of the last one read are returned.
            string sql = "SELECT datum_od, datum_do FROM systemizace WHERE " + aPodminka;

            using (IDataReader result = SqlPrikaz.ExecuteReader(sql))
            {
                while (result.Read())
                {
                    aDatOd = GetNullOrData.GetDateTime(result, "datum_od");
                    aDatDo = GetNullOrData.GetDateTime(result, "datum_do");
                    byloNalezeno = true;
                }
            }
            return byloNalezeno;
        }

        /// <summary>
        /// Odstraní z podmínky povinné částkly o platnosti pracovního místa = zaznamu v tabulce systemizace
        /// </summary>
        public static string Podminka_OdstranPlatnost(string aPodminka)
        {
            string podminka = "";
            // The whole condition is lowercased first, values included. "is null" terms on
            // datum_od and datum_do are deleted, and any and/or in front of those columns is
            // dropped so that each comparison becomes its own token.
            string[] radek = aPodminka.ToLower().Replace("and datum_od is null", "").Replace("or datum_od is null", "").Replace("datum_od is null", "").Replace("and datum_do is null", "").Replace("or datum_do is null", "").Replace("datum_do is null", "")
                                              .Replace("and datum_od", "datum_od").Replace("or datum_od", "datum_od").Replace("and datum_do", "datum_do").Replace("or datum_do", "datum_do").Split(' ');

            foreach (string cast in radek)
            {
                // Tokens that contain datum_od or datum_do are removed. "id_pracmist=5 and
                // datum_od<=x" becomes "id_pracmist=5". A comparison written with spaces leaves
                // its operator and value behind as separate tokens.
                if (cast != "" && cast.IndexOf("datum_od") <= -1 && cast.IndexOf("datum_do") <= -1)
                {
                    podminka += cast + " ";
                }
            }
            // A leading connective left over after removal is cut off: "and " is four characters
            // and "or " is three.
            if (podminka.IndexOf("and") == 0)
                podminka = podminka.Substring(4);
            if (podminka.IndexOf("or") == 0)
                podminka = podminka.Substring(3);

            return podminka.Trim();
        }

        /// <summary>
        /// Zjistí, zda podmínka odkazuje na návrh systemizace, a ne na skutečnou systemizaci.
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static bool JeNavrhSystemizace(string aPodminka)
        {
            bool jeNavrh = false;
            string idsystemizace = string.Empty;
            // A term id_systemizace=null yields a null value, which the emptiness check below
            // turns into false.
            if (ZdrojZprac.GetValueFromDbarchCondition(aPodminka, "id_systemizace", out idsystemizace))
            {
                if (!string.IsNullOrEmpty(idsystemizace))
                {
                    string sql = "SELECT navrh FROM systemiz_podnik WHERE id_systemizace = " + idsystemizace;
                    // The id text from the condition is put into the query unquoted; only a navrh
                    // value of 1 counts as a proposal.
                    int? navrh = SqlPrikaz.ExecuteScalarInt32(sql, 0);
                    return (navrh == 1);
                }
            }
            return jeNavrh;
        }


        /// <summary>
        /// Patří ID_PML již do platné OJ
        /// </summary>
        /// <param name="idPracMist">ID_PML</param>
        /// <returns>True nebo false</returns>
        public static bool IsPMSoucastiPlatneOJ(int idPracMist)
        {
            bool returnValue = false;
            //pokud je prac. mito součásti aktuální systemizace a pracovní místo následně patří do nějaké aktivní organizační jednotky. 
            if (IsPracMistFromSystemizace(idPracMist, true) && StrediskoFromPracMistAtrib(idPracMist)!="")
            {
                returnValue = true;
            }
            return returnValue;
        }



        /// <summary>
        /// Vrací upravené sql, které vše vzorek podmínky id_systemizace=nn do aktuálního ID systemizace
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static string ZmenaPodminky_IDSystemizaceAktualni(string aPodminka)
        {
            string newSql = aPodminka;
            // "|" marks the end of the text, so IndexOfAny finds an end even when the id is the
            // last term. It is not copied into the result.
            aPodminka = aPodminka + "|";
            int poz = aPodminka.IndexOf("id_systemizace=");
            int konec = 0;
            if (poz >= 0)
            {
                // 15 is the length of "id_systemizace=", so poz now points at the first digit of
                // the id.
                poz = poz + 15;
                konec = aPodminka.IndexOfAny(new char[] { ' ', '|' }, poz);
                if (konec >= 0)
                {
                    int? idAktualni = IdPlatneSystemizace();
                    string idnesto = aPodminka.Substring(poz, konec - poz);
                    // Unchanged text is returned when no systemizace is valid or the id is already
                    // current. Only the first occurrence is rewritten.
                    if (idAktualni != null && idnesto != idAktualni.ToString())
                    {
                        // "a=7 and id_systemizace=3 and x=1" with current id 5 becomes "a=7 and
                        // id_systemizace=5" plus " and x=1", the rest copied from konec up to the
                        // "|".
                        newSql = aPodminka.Substring(0, poz) + idAktualni.ToString();
                        if (konec < aPodminka.Length - 1)
                            newSql = newSql + aPodminka.Substring(konec, aPodminka.Length - 1 - konec);
                    }
                }
            }
            return newSql;
        }

        /// <summary>
        /// Vrací upravené sql, které všem % id_stromu=nn do aktuálního % id stromu na platné systemizaci, pokud existuje
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static string ZmenaPodminky_IDStromuAktualni(string aPodminka)
        {
            string newSql = aPodminka;
            string noveSql = aPodminka;
            aPodminka = aPodminka + "|";
            int poz = aPodminka.IndexOf("id_stromu=");
            int konec = 0;
            if (poz >= 0)
            {
                konec = aPodminka.IndexOfAny(new char[] { ' ', '|' }, poz);
                if (konec >= 0)
                {
                    // The id_stromu term is replaced by 1=1, so the rest of the condition can be
                    // run without it to look up the tree id that now applies.
                    newSql = aPodminka.Substring(0, poz) + "1=1";
                    if (konec < aPodminka.Length - 1)
                    {
                        newSql = newSql + aPodminka.Substring(konec, aPodminka.Length - 1 - konec);
                        // "id_systemizace=5 and id_stromu=2 and typ_polozky=1" is queried as
                        // "id_systemizace=5 and 1=1 and typ_polozky=1". A first id_stromu of 9
                        // gives that text plus " and id_stromu=9"; when no row is found the
                        // original condition is returned.
                        int? idAktualni = SqlPrikaz.ExecuteScalarInt32("SELECT id_stromu FROM systemizace WHERE " + newSql);
                        if (idAktualni != null)
                            newSql = newSql + " and id_stromu=" + idAktualni.ToString();
                        else
                            newSql = noveSql;
                    }

                }
            }
            return newSql;
        }

        /// <summary>
        /// Vrací středisko pracovního místa
        /// </summary>
        /// <param name="aIdPracmist"></param>
        /// <returns></returns>
        public static string StrediskoFromPracMistAtrib(int aIdPracmist)
        {
            //return the current, but not future 
            return PracMisto.AtributPM(aIdPracmist, 1, DateTime.Today.Date);
        }


        /// <summary>
        /// Vrací čislo atributu podle podmínky
        /// </summary>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static string CisAtributuFromPracMistAtrib(string aPodminka)
        {
            string returnValue = "";
            // Only the first row's cis_atributu is returned. No row gives an empty string, and so
            // does a NULL value, since Convert.ToString turns DBNull into "".
            object result = SqlPrikaz.ExecuteScalar("SELECT cis_atributu FROM prac_mist_atrib WHERE " + aPodminka);
            if (result != null)
                returnValue = Convert.ToString(result);
            return returnValue;
        }

        /// <summary>
        /// Vrací platnost prac.mist. atributu podle podmínky
        /// </summary>
        /// <param name="aDatOd"></param>
        /// <param name="aDatDo"></param>
        /// <param name="aPodminka"></param>
        /// <returns></returns>
        public static bool PlatnostAtributu(out DateTime? aDatOd, out DateTime? aDatDo, string aPodminka)
        {
            aDatOd = null;
            aDatDo = null;
            bool nalezeno = false;
            string sql = "SELECT platnost_od, platnost_do FROM prac_mist_atrib WHERE " + aPodminka;
            // The caller's condition goes straight after WHERE. With several rows, the platnost_od
            // and platnost_do of the last one read are returned.
            using (IDataReader result = SqlPrikaz.ExecuteReader(sql))
            {
                while (result.Read())
                {
                    aDatOd = GetNullOrData.GetDateTime(result, "platnost_od");
                    aDatDo = GetNullOrData.GetDateTime(result, "platnost_do");
                    nalezeno = true;
                }
            }
            return nalezeno;
        }


        /// <summary>
        /// Odstraní z podmínky povinné částky o platnosti pracovního místa = zaznamu v tabulce systemizace
        /// </summary>
        public static string Podminka_OdstranPlatnost(string aPodminka, string[] aNezadouciPolozky)
        {
            string podminka = "";

            // Unlike the one-argument overload, the text is not lowercased: tokens are matched
            // case-sensitively as substrings against each unwanted item.
            string[] radek = aPodminka.Split(' ');
            bool nalezenaPolozka;
            for (int i = 0; i < radek.Length; i++)
            {
                string cast = radek[i];
                nalezenaPolozka = false;
                for (int j = 0; j < aNezadouciPolozky.Length; j++)
                {
                    if (cast.IndexOf(aNezadouciPolozky[j]) >= 0)
                    {
                        nalezenaPolozka = true;
                        break;
                    }
                }
                if (nalezenaPolozka)
                {
                    // Skips the run of and/or/is/null tokens after a removed token. When a
                    // different token is met, i is set back by one so the outer loop's i++ visits
                    // it. A run reaching the end leaves i at the last index.
                    for (int k = i + 1; k < radek.Length; k++)
                    {
                        i = k;
                        string cast2 = radek[k];
                        if (cast2 != "and" && cast2 != "or" && cast2 != "is" && cast2 != "null")
                        {
                            i = k - 1;
                            break;
                        }
                    }
                }
                else
                {
                    // Kept tokens are copied as they are. A connective in front of a removed token
                    // stays, which can leave a dangling "and" at the end.
                    podminka += cast + " ";
                }
            }
            podminka = podminka.Trim();
            radek = podminka.Split(' ');
            // "a=1 and datum_od<=x" becomes "a=1 and", so "1=1" is appended to keep the condition
            // valid.
            if (radek[radek.Length - 1] == "and")
            {
                podminka += " 1=1";
            }
            return podminka;
        }


        /// <summary>
        /// Datový zdroj, sloupeček stredisko, datamember ident, datasource uplne vse, takže:
        /// Vrátí název střediska z číselníku střediska.
        /// </summary>
        /// <param name="aStred"></param>
        /// <returns></returns>
        public static string DejNazevStrediska(string aStred)
        {
            // The name is trimmed. The "" argument to ExecuteScalarString supplies the value used
            // when no středisko matches.
            return ((string)SqlPrikaz.ExecuteScalarString("SELECT nazev FROM stred WHERE str = '" + SqlText(aStred) + "'", "")).Trim();
        }


        public static bool JeVCiselnikuStredisek(string aStred)
        {
            // A null count compares false with > 0 through lifted nullable comparison, so it
            // counts as not found.
            int? result = SqlPrikaz.ExecuteScalarInt16("SELECT count(str) FROM stred WHERE str = '" + SqlText(aStred) + "'");
            if (result > 0) return true;
            else return false;
        }

        public static bool JeVedouciMisto(int aIdPracmist)
        {
            // Attribute 60 is read for today. A missing value is false; otherwise only "ano" in
            // any letter case is true.
            string atribut = PracMisto.AtributPM(aIdPracmist, 60, DateTime.Today.Date);
            if (atribut == null) { return false; }

            if (atribut.ToLower() == "ano") { return true; }

            return false;
        }

        public static string GetNazevPM(int aIdPracMist)
        {
            return new AlriDor.PracovniMista.PracMisto(aIdPracMist).Nazev;
        }

        public static int GetPolozkyFromPracMist(int aIdPracMist, string[] aPolozky, out object[] aResult)
        {
            // The output array has one slot per requested column, so it exists with nulls in every
            // slot even when no row is found.
            aResult = new object[aPolozky.Length];
            string sql = "SELECT ";
            // Column names are joined with commas into the select list exactly as given.
            for (short i = 0; i < aPolozky.Length; i++)
            {
                sql += aPolozky[i];
                if (i < aPolozky.Length - 1) { sql += ","; }
            }
            sql = sql + " FROM prac_mist where id_pracmist=" + aIdPracMist;

            using (IDataReader result = SqlPrikaz.ExecuteReader(sql))
            {
                // GetValues fills the array in column order, with DBNull.Value for null columns.
                // No row returns 0 instead of the column count.
                if (result.Read()) { result.GetValues(aResult); }
                else { return 0; }
            }
            return aResult.Length;
        }


        /// <summary>
        /// Z daného WHERE vytáhne hodnotu pro jednu z položek. Zatím pouze provádí operaci rovná se, tedy = a AND
        /// </summary>
        /// <param name="aCondition">WHERE</param>
        /// <param name="aItem">Jméno sloupce</param>
        /// <param name="aValue">Vystup hodnota sloupce</param>
        /// <returns></returns>
        public static bool GetValueFromDbarchCondition(string aCondition, string aItem, out string aValue)
        {
            bool result = false;
            aValue = null;
            aItem = aItem.Trim();
            // Turns "is null" into "=null" and removes one space on each side of "=", then splits
            // on " and ". "id_pracmist = 7 and id_systemizace=3" gives "id_pracmist=7" and
            // "id_systemizace=3". Uppercase AND and OR do not split.
            string[] aPodminka = aCondition.Replace("is null", "=null").Replace(" =", "=").Replace("= ", "=").Split(new string[] { " and " }, StringSplitOptions.None);
            // Contains also matches longer names ending with the item, such as xid_systemizace=.
            // The exact-key test below rejects those, and only the first candidate is tried.
            string[] aNalezenaPolozka = Array.FindAll(aPodminka, x => x.Contains(aItem + "="));
            string idPodmPoz = aNalezenaPolozka.FirstOrDefault();
            if (string.IsNullOrEmpty(idPodmPoz))
                return result;
            idPodmPoz = idPodmPoz.Trim();
            string[] aKlic = idPodmPoz.Split('=');
            // The term must split into exactly two parts with the key equal to the item. Then "3"
            // is returned for id_systemizace.
            if (aKlic.Count() == 2 && aKlic[0] == aItem)
            {
                aValue = aKlic[1];
                aValue = aValue.Trim();
                // A null comparison gives true with a null value, so callers must check both the
                // result and the value.
                if (aValue == "null")
                    aValue = null;
                return true;
            }
            return result;
        }


        /// <summary>
        /// Ověří, zda je dané PM v databazi uložené - prac_mist
        /// </summary>
        /// <param name="aIdPracMist"></param>
        /// <returns></returns>
        public static bool IsPracMistoInDB(int aIdPracMist)
        {
            // Counts prac_mist rows with this id; the count alone decides the result.
            int? result = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prac_mist WHERE id_pracmist = " + aIdPracMist);
            if (result != 0)
                return true;
            return false;
        }

        #region Novinky

        // ****************************
        // *         NOVINKY          *
        // ****************************

        /// <summary>
        /// Zjišťuje, zda existuje pro daného pracovníka, jeho pracovní poměr a pro danou position 'aPolozka' změna 'aHodnota'.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <param name="aPolozka"></param>
        /// <returns></returns>
        public static string BudZmena_TimerData(decimal aOsCislo, short aCisloPom, string aPolozka)
        {
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string aktObd = SqlPrikaz.DateTimeToString(Globals.AktObdobi);
            // Looks for an unprocessed (provedeno = 'n') timer_data entry of this polozka with
            // plati_od after Globals.AktObdobi and no later than today. Ordering by plati_od makes
            // the scalar the hodnota of the earliest such entry.
            string result = SqlPrikaz.ExecuteScalarString("SELECT hodnota, plati_od FROM timer_data, timer_sez " +
                                                                    "WHERE os_cislo = " + SqlPrikaz.DecimalToDbString(aOsCislo) + " AND cislo_pom = " + SqlPrikaz.ShortToDbString(aCisloPom) +
                                                                    " AND timer_sez.id = timer_data.id AND timer_sez.polozka = '" + SqlText(aPolozka) + "' AND plati_od > " + aktObd +
                                                                    " AND plati_od <= " + datum + " and timer_data.provedeno = 'n'" +
                                                                    " ORDER BY plati_od");
            // No pending entry gives null; callers such as GetEmployee_TimerData treat null as no
            // coming change.
            if (result != null)
                result = result.Trim();

            return result;
        }




        /// <summary>
        /// Vrací seznam všech osobních čísel u kterých existuje změna v timer_data pro jejich hodnotu u dané polozky (aPolozka).
        /// </summary>
        /// <param name="aPolozka"></param>
        /// <param name="aHodnota"></param>
        /// <returns></returns>
        public static List<decimal> ListOsCislo_TimerData(string aPolozka, string aHodnota)
        {
            List<decimal> list = new List<decimal>();
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string aktObd = SqlPrikaz.DateTimeToString(Globals.AktObdobi);

            // Same date window as BudZmena_TimerData, but provedeno is not checked. The employment
            // must be active today, with an unknown start date counted as started and no end date
            // as still running.
            using (IDataReader data = SqlPrikaz.ExecuteReader(
                                                                "SELECT timer_data.os_cislo, timer_data.cislo_pom" +
                                                                    " FROM timer_data, timer_sez, prac_pom" +
                                                                    " WHERE timer_data.hodnota = '" + SqlText(aHodnota) + "' AND timer_sez.polozka = '" + SqlText(aPolozka) + "' AND timer_sez.id = timer_data.id AND plati_od > " + aktObd + " AND plati_od <= " + datum +
                                                                    " AND prac_pom.os_cislo = timer_data.os_cislo" +
                                                                    " AND prac_pom.cislo_pom = timer_data.cislo_pom" +
                                                                    " AND ((datum_nastupu <= " + datum + " OR datum_nastupu IS NULL) AND (datum_ukonc IS NULL OR datum_ukonc >= " + datum + "))"
                                                                        ))
            {
                while (data.Read())
                {
                    // One entry is added per row, so an os_cislo with several matching entries or
                    // employments appears more than once. cislo_pom is selected but not kept.
                    list.Add(Convert.ToDecimal(data["os_cislo"]));
                }
            }
            return list;
        }



        /// <summary>
        /// Vrací seznam všech osobních čísel u kterých existuje změna v timer_data pro jejich hodnotu u dané polozky (aPolozka).
        /// </summary>
        /// <param name="aPolozka"></param>
        /// <param name="aHodnota"></param>
        /// <returns></returns>
        public static DataTable GetEmployee_TimerData(string aPolozka, string aHodnota, bool prac_pom)
        {
            DataTable data = new DataTable();
            data.Columns.Add("os_cislo", typeof(decimal));
            data.Columns.Add("cislo_pom", typeof(short));
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string aktObd = SqlPrikaz.DateTimeToString(Globals.AktObdobi);

            IDataReader result = null;
            try
            {
                // With prac_pom true, aPolozka is used as a prac_pom column name, and employments
                // whose current value already equals aHodnota are included first.
                if (prac_pom)
                {
                    result = SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom FROM prac_pom WHERE " + aPolozka + " = '" + SqlText(aHodnota) + "'");
                    while (result.Read())
                    {
                        decimal osCislo = Convert.ToDecimal(result["os_cislo"]);
                        short cisloPom = Convert.ToInt16(result["cislo_pom"]);
                        // Such employments are left out when BudZmena_TimerData finds a pending
                        // change of that column, which costs one extra query per row read.
                        if (BudZmena_TimerData(osCislo, cisloPom, aPolozka) == null)
                        {
                            DataRow row = data.Rows.Add();
                            row["os_cislo"] = osCislo;
                            row["cislo_pom"] = cisloPom;
                        }
                    }
                    // The first reader is disposed before the variable is reused for the second
                    // query; the finally block disposes whichever reader is held last.
                    result.Dispose();
                }
                // Adds employments whose timer_data sets aPolozka to aHodnota in the window after
                // Globals.AktObdobi up to today, for employments active today.
                result = SqlPrikaz.ExecuteReader(
                                                    "SELECT timer_data.os_cislo, timer_data.cislo_pom" +
                                                                        " FROM timer_data, timer_sez, prac_pom" +
                                                                        " WHERE timer_data.hodnota = '" + SqlText(aHodnota) + "' AND timer_sez.polozka = '" + SqlText(aPolozka) + "' AND timer_sez.id = timer_data.id AND plati_od > " + aktObd + " AND plati_od <= " + datum +
                                                                        " AND prac_pom.os_cislo = timer_data.os_cislo" +
                                                                        " AND prac_pom.cislo_pom = timer_data.cislo_pom" +
                                                                        " AND ((datum_nastupu <= " + datum + " OR datum_nastupu IS NULL) AND (datum_ukonc IS NULL OR datum_ukonc >= " + datum + "))"
                                                )
                        ;
                while (result.Read())
                {
                    DataRow row = data.Rows.Add();
                    row["os_cislo"] = Convert.ToDecimal(result["os_cislo"]);
                    row["cislo_pom"] = Convert.ToDecimal(result["cislo_pom"]);
                }
            }
            finally
            {
                if (result != null)
                    result.Dispose();
            }
            return data;
        }



        /// <summary>
        /// Vrací požadovaný parametr pro jedno konkrétní prac_pom.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <returns></returns>
        public static string GetHodnotaFromPracPom(decimal aOsCislo, short aCisloPom, string sloupecek)
        {
            string result = null;
            // The column name is inserted unchanged into the select list. No row and a NULL value
            // both return null; any other value is converted to text and trimmed.
            object temp = SqlPrikaz.ExecuteScalar("SELECT " + sloupecek + " FROM prac_pom WHERE os_cislo = " + SqlPrikaz.DecimalToDbString(aOsCislo) + " AND cislo_pom = " + SqlPrikaz.ShortToDbString(aCisloPom));
            if (temp != null && temp != DBNull.Value)
            {
                result = Convert.ToString(temp);
                result = result.Trim();
            }
            return result;
        }

        /// <summary>
        /// Vrací požadovaný parametr pro jedno konkrétní timer_data.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <returns></returns>
        public static string GetHodnotaFromTimerData(decimal aOsCislo, short aCisloPom, string aSloupecek, DateTime aDate)
        {
            string result = null;
            // The polozka name is put into the IN list as one quoted, escaped value. The scalar is
            // the hodnota of the first row, trimmed below, or null.
            result = SqlPrikaz.ExecuteScalarString("SELECT timer_data.hodnota FROM timer_data, timer_sez " +
                                                                    "WHERE timer_data.os_cislo = " + SqlPrikaz.DecimalToDbString(aOsCislo) + " AND timer_data.cislo_pom = " + SqlPrikaz.ShortToDbString(aCisloPom) +
                                                                        " AND timer_data.plati_od >= " + SqlPrikaz.DateTimeToString(aDate) +
                                                                        " AND (timer_data.plati_do <= " + SqlPrikaz.DateTimeToString(aDate) + " OR timer_data.plati_do IS NULL)" +
                                                                        " AND timer_data.id = timer_sez.id AND timer_sez.polozka IN('" + SqlText(aSloupecek) + "')");
            if (result != null)
                result = result.Trim();

            return result;
        }


        /// <summary>
        /// Existuje v daném stavu pracovní poměr.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        public static bool IsPracPom(decimal aOsCislo, short aCisloPom)
        {
            // True when at least one prac_pom row has this personal number and employment number;
            // a null count compares false.
            return SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prac_pom" +
                                                                " WHERE os_cislo = " + SqlPrikaz.DecimalToDbString(aOsCislo) + " AND cislo_pom = " + SqlPrikaz.ShortToDbString(aCisloPom)) > 0;
        }

        /// <summary>
        /// Zjišťuje, zda pracovní poměr trvá v daném dni.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <param name="aDate"></param>
        /// <returns></returns>
        public static bool IsPracPom(decimal aOsCislo, short aCisloPom, DateTime aDate)
        {
            string aktDat = SqlPrikaz.DateTimeToString(aDate);
            // Unlike ListOsCislo_TimerData, datum_nastupu must be present and on or before aDate,
            // while a missing datum_ukonc still counts as ongoing.
            return SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prac_pom" +
                                                                " WHERE os_cislo = " + SqlPrikaz.DecimalToDbString(aOsCislo) + " AND cislo_pom = " + SqlPrikaz.ShortToDbString(aCisloPom) +
                                                                " AND (datum_nastupu <= " + aktDat + " AND (datum_ukonc IS NULL OR datum_ukonc >= " + aktDat + "))"
                                                    ) > 0;
        }


        #endregion

        /// <summary>
        /// A value type: each assignment and each call to NadrizenaOrgJednotka works on a copy, and
        /// the default value has a null Stredisko.
        /// </summary>
        public struct SystNode
        {
            public int? IdPracMist;
            /// <summary>
            /// NadrizenaOrgJednotka treats only an empty string as an unknown středisko, so set it
            /// to "" rather than leaving it null.
            /// </summary>
            public string Stredisko;
        }
    }
}
