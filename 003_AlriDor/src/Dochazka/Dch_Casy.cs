/*
 * Reads, writes and deletes attendance records in dch_casy, mostly reading through the v_dch_casy
 * view, keyed by person number os_cislo and relation cislo_pom. Readers build SQL and hand it to
 * _nactiList, which turns rows into Str_Dch_Casy, moves coinciding untimed rows apart and sorts
 * them. The list-returning Get can also add w_dch_extdata rows and absences, and DataTable callers
 * get that list copied into a table built by CreateTDataTable. Inserts and updates first run
 * PreDbUpdate and, like several deletes, end with ZmenaVCase, which rebuilds the affected month.
 * An instance only keeps one preloaded list and the person numbers it covers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Diagnostics;
using AlriDor.Obecne;
using AlriDor.ZakSpec;
using AlriDor.Pozadavky;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Frekventovaný zápis / čtení / mazání dat v dch_casy
    /// </summary>
    public class Dch_Casy : ICloneable
    {
        #region Konstrukce
        /// <summary>
        /// Leaves ReturnedData and NactenaOscisla null. Union and Clone read both lists, so an
        /// instance made this way must have them assigned before either is called.
        /// </summary>
        public Dch_Casy()
        {
        }

        /// <summary>
        /// Přednačte docházku daného záznamu a drží si do atributu objektu.
        /// Umožní několikrát pohodlně fultrovat přednačtená data.
        /// </summary>        
        /// <param name="os_cisla"></param>        
        /// <param name="cislo_pom"></param>
        /// <param name="kody"></param>
        /// <param name="davka"></param>
        /// <param name="cas_od"></param>
        /// <param name="cas_do"></param>
        public Dch_Casy(List<decimal> os_cisla, short? cislo_pom, List<short> kody, string davka, DateTime cas_od, DateTime cas_do, string operace = null)
            : this()
        {
            // Goes through the list-returning Get with its defaults. Records marked Deleted are
            // left out, and absences are included, plus w_dch_extdata rows when that source is
            // enabled. Get throws when cislo_pom is given together with more than one person
            // number.
            this.ReturnedData = Dch_Casy.Get(os_cisla, cislo_pom, kody, davka, cas_od, cas_do, operace);
            // Keeps the caller's list object itself. An empty list still makes the query read
            // every person, while NactenaOscisla then holds no numbers.
            this.NactenaOscisla = os_cisla;
        }
        /// <summary>
        /// Rozšíří aktuální seznam načtené docházky
        /// o nově načtenou docházku daného výběru.
        /// </summary>
        /// <param name="os_cisla"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="kody"></param>
        /// <param name="davka"></param>
        /// <param name="cas_od"></param>
        /// <param name="cas_do"></param>
        public void Union(List<decimal> os_cisla, short? cislo_pom, List<short> kody, string davka, DateTime cas_od, DateTime cas_do, string operace = null)
        {
            // Enumerable.Union uses the struct's default equality, which compares every field. A
            // record loaded by both selections therefore appears once, but copies that differ in
            // any field both stay, such as one whose Cas was shifted by a second in _nactiList.
            // New rows go after the existing ones and the result is not re-sorted.
            this.ReturnedData = this.ReturnedData.Union(Dch_Casy.Get(os_cisla, cislo_pom, kody, davka, cas_od, cas_do, operace)).ToList();
            // Person numbers are merged the same way, so each number appears once however often it
            // was loaded.
            this.NactenaOscisla = this.NactenaOscisla.Union(os_cisla).ToList();
        }
        #endregion
        #region Vlastnosti
        /// <summary>
        /// Value that DbDelete(long) requires in info_blob.pouziti before it removes the photo blob
        /// linked to a record through id_foto. Blobs with any other pouziti value are kept.
        /// </summary>
        public const int id_foto_pouziti = 64;
        /// <summary>
        /// 1.Atribut
        /// </summary>
        public List<Str_Dch_Casy> ReturnedData { get; set; }
        /// <summary>
        /// 2.Atribut
        /// </summary>
        public List<decimal> NactenaOscisla { get; set; }
        #endregion
        #region Enumy, struktury, zdědění
        /// <summary>
        /// One attendance record as passed between readers, DataTables and SQL parameters. Each
        /// reader fills its own subset: _nactiList sets every field except N_pole1,
        /// PrestavkaRucniUrceniUPruchodu, ExtTerminal, IdFoto and the HrPruchody fields, and
        /// GetDoplnkoveUdaje fills only a few. Being a struct, it is copied on assignment and on
        /// List.Add, so changing a list element means reading it, modifying it and writing it back.
        /// </summary>
        [Serializable]
        public struct Str_Dch_Casy
        {
            public long Id;
            public decimal Os_cislo;
            public short Cislo_pom;
            public int Kod;
            public string Zkratka;
            public string Prac_str;
            public DateTime Cas;
            /// <summary>
            /// Duration text as stored in the doba column; null or empty marks an untimed point
            /// record. DobaHod and DobaMin are derived from it when reading, and many queries here
            /// pick interval points by doba being null or ''.
            /// </summary>
            public string Doba;
            public int? DobaHod;
            public int? DobaMin;
            public string C_pole1;
            public string C_pole2;
            public int N_pole1;
            public decimal? Sazba; //původně víceméně náhodně int16
            public decimal? Castka; //původně víceméně náhodně int32
            /// <summary>
            /// Insert and update send this only when it is "a" or "n", through
            /// OnlyEnumerationElseNull; any other value is written as NULL.
            /// </summary>
            public string PrestavkaRucniUrceniUPruchodu;            
            public string Uzivatel;
            public DateTime Cas_zmeny;
            public string Operace;
            public int? IdPozadavku;
            public string ExtTerminal;
            public string Poznamka;
            /// <summary>
            /// Filled only by GetDoplnkoveUdaje and changed through UpdateIdFoto; the insert and
            /// update statements do not contain it.
            /// </summary>
            public int? IdFoto;
            /// <summary>
            /// Sent to hr_pruchody_id by DbInsert only; DbUpdate leaves that column as stored.
            /// </summary>
            public int? HrPruchodyId;
            public DateTime? HrPruchodyCas;
            /// <summary>
            /// Read from the status column by _nactiList through ParseDchCasyStatus. Insert and
            /// update do not write it; SetStatus changes it by id.
            /// </summary>
            public Dch_Casy.Status Status;

            public override string ToString()
            {
                // Prints a subset of fields for tracing. Null strings print as empty, and a null
                // Castka or IdPozadavku prints as "null". Zkratka, Uzivatel, Sazba, Poznamka,
                // Status and the photo and terminal fields are not shown.
                return string.Format(
                    "Id={0}, Os_cislo={1}, Cislo_pom={2}, Kod={3}, Prac_str={4}, Cas={5}, Doba={6}, C_pole1={7}, C_pole2={8}, N_pole1={9}, Castka={10}, ",
                    Id, Os_cislo, Cislo_pom, Kod, Prac_str ?? "", Cas.ToString(), Doba ?? "", C_pole1 ?? "", C_pole2 ?? "", N_pole1, Castka.SafeString("null"))
                     + "Operace=" + Operace + ", IdPozadavku=" + IdPozadavku.SafeString("null");
            }
        }

        /// <summary>
        /// Queries treat a record as live when its status is NULL or differs from
        /// ToDBHodnota(Deleted). Mapping to and from the column goes through DchCasyExtensions.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Odpovídá NULL hodnotě v DB
            /// </summary>
            None = 0,

            /// <summary>
            /// Smazaný záznam. Odpovídá 'D' hodnotě v DB.
            /// </summary>
            Deleted = 1,
        }
        #endregion
        #region Metody 
        #region Čtení záznamů

        #region Doplňkové údaje
        /// <summary>
        /// Načte doplňkové údaje k záznamu dle id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="edit"></param>
        /// <returns></returns>
        public static Str_Dch_Casy GetDoplnkoveUdaje(int id, bool edit)
        {
            // Starts from a default struct, so when no row has the id every field stays at its
            // default, with Kod 0 and strings null. Id itself is never assigned here, even when
            // the row is found.
            Str_Dch_Casy pstr_Dch_Casy = new Str_Dch_Casy();

            // Column order must match the reader indices 0 to 7 used below. poznamka is wrapped in
            // the SqlPrikaz trim fragments.
            string msql = "select uzivatel, operace, cas_zmeny, " + SqlPrikaz.TrimStart + "poznamka" + SqlPrikaz.TrimEnd + ",kod, id_foto, cas, doba from dch_casy " +
                            "where id=" + SqlPrikaz.ValueToString(id);

            using (IDataReader reader = SqlPrikaz.ExecuteReader(msql))
            {
                if (reader.Read())
                {
                    pstr_Dch_Casy.Uzivatel = GetNullOrData.GetString(reader, 0);
                    // A NULL operace becomes an empty string before trimming, so callers can
                    // compare it without a null check.
                    pstr_Dch_Casy.Operace = GetNullOrData.GetString(reader, 1, "").Trim();
                    pstr_Dch_Casy.Cas_zmeny = F_DateTime.String15ToDateTime(GetNullOrData.GetString(reader, 2));
                    pstr_Dch_Casy.Poznamka = GetNullOrData.GetString(reader, 3);
                    // For display the note's newlines become HTML line breaks. In edit mode the
                    // raw text is kept, so it can be edited and saved without markup.
                    if (!edit && !string.IsNullOrEmpty(pstr_Dch_Casy.Poznamka))
                    {
                        pstr_Dch_Casy.Poznamka = pstr_Dch_Casy.Poznamka.Replace("\n", "<br />");
                    }
                    // A NULL kod falls back to 0 and a NULL doba to an empty string.
                    pstr_Dch_Casy.Kod = GetNullOrData.GetInt32(reader, 4, 0);
                    pstr_Dch_Casy.IdFoto = GetNullOrData.GetInt32(reader, 5);
                    pstr_Dch_Casy.Cas = F_DateTime.String17ToDateTime(GetNullOrData.GetString(reader, 6, ""));
                    pstr_Dch_Casy.Doba = GetNullOrData.GetString(reader, 7, "").Trim();
                    reader.Close();
                }
            } 
            return pstr_Dch_Casy;
        }
        #endregion
        #region Jen záznamy (Get)
        /// <summary>
        /// NEJČASTĚJŠÍ TVAR SELECTŮ během dne.
        /// Pro načtení docházky podle os. čísla a data (období).
        /// </summary>               
        /// <param name="os_cislo"></param>        
        /// <param name="cislo_pom"></param>
        /// <param name="denod"></param>
        /// <param name="dendo"></param>
        /// <param name="davka"></param>
        /// <returns></returns>
        public static TDataTable Get(decimal os_cislo, short cislo_pom, DateTime denod, DateTime dendo, string davka)
        {
            // Adds one day to dendo, so the BETWEEN upper bound is the midnight after the last
            // requested day. For example, 1.3. to 31.3. queries up to 1.4. 00:00, covering all of
            // 31.3. No code filter is passed.
            return Get(new List<decimal> { os_cislo }, (short?)cislo_pom, null, denod, dendo.AddDays(1), davka);
        }

        /// <summary>
        /// NEJČASTĚJŠÍ TVAR SELECTŮ během dne.
        /// Pro načtení docházky podle os. čísla a data (období).
        /// </summary>               
        /// <param name="os_cisla"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="kody"></param>
        /// <param name="cas_od"></param>
        /// <param name="cas_do"></param>
        /// <param name="davka"></param>
        /// <returns></returns>
        public static TDataTable Get(List<decimal> os_cisla, short? cislo_pom, List<short> kody, DateTime cas_od, DateTime cas_do, string davka)
        {  
            // Rows enter the table in list order, where absences sit after the sorted attendance
            // rows. Only DefaultView is ordered by cas, so code reading Rows directly sees list
            // order.
            TDataTable dt = _nactiTabulku(Get(os_cisla, cislo_pom, kody, davka, cas_od, cas_do));
            dt.DefaultView.Sort = "cas ASC";

            BraneVio.WriteLine("Get end", "Dch_Casy");

            return dt;
        }

        /// <summary>
        /// NEJČASTĚJŠÍ TVAR SELECTŮ během dne. Vrací listy.
        /// Pro načtení docházky podle os. čísla a data (období).
        /// </summary>        
        /// <param name="os_cisla"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="kody"></param>
        /// <param name="davka"></param>
        /// <param name="cas_od"></param>
        /// <param name="cas_do"></param>
        /// <param name="operace"></param>
        /// <param name="bez_smazanych"></param>
        /// <returns></returns>
        public static List<Str_Dch_Casy> Get(List<decimal> os_cisla, short? cislo_pom, List<short> kody, string davka, DateTime cas_od, DateTime cas_do, string operace = null, bool bez_smazanych = true)
        {
            // Only one person's relation can be filtered. With cislo_pom set, os_cisla must be
            // non-null and hold at most one number; otherwise this throws before any query runs.
            if (cislo_pom != null && os_cisla.Count > 1)
            {
                throw new Exception("Funkce nepodporuje tuto kombinaci parametrů. (dotaz na více osobních zároveň s paramertem cislo_pom)");
            }

            // An empty list is treated like null, meaning no person filter, so the query covers
            // every employee in the time range.
            os_cisla = os_cisla == null ? null : os_cisla.Count > 0 ? os_cisla : null;
            // The relation filter survives only with exactly one number; when os_cisla was empty
            // or null, cislo_pom is dropped.
            cislo_pom = (os_cisla != null && os_cisla.Count <= 1) ? cislo_pom : null;
            // Distinct().ToList() makes a new list, so adding the departure code below never
            // changes the caller's list. An empty list means no code filter.
            kody = kody == null ? null : kody.Count > 0 ? kody.Distinct().ToList() : null;

            // Whenever codes are filtered, records with Globals.DchKody.KodOdchod are returned
            // too. For example, asking for code 5 queries kod IN (5, KodOdchod).
            if (kody != null && !kody.Contains((short)Globals.DchKody.KodOdchod))
            {
                kody.Add((short)Globals.DchKody.KodOdchod);
            }

            BraneVio.WriteLine("Get start", "Dch_Casy");

            string od = F_DateTime.DateTimeToString15(cas_od);
            string @do = F_DateTime.DateTimeToString15(cas_do);
            // Column order here fixes the reader indices in _nactiList, from 0 for id up to 17 for
            // status. The inner join with dch_kody supplies zkratka and drops records whose code
            // has no dch_kody row.
            string msql = "SELECT c.id, c.os_cislo, c.cislo_pom, c.kod, c.prac_str, c.cas, c.doba"
                + ",  c.operace, c.uzivatel, c.cas_zmeny, k.zkratka, " + SqlPrikaz.TrimStart + " c.poznamka" + SqlPrikaz.TrimEnd + ", c.c_pole1, c.c_pole2, c.sazba, c.castka, c.id_poz, c.status"
                        + " FROM v_dch_casy c "
                        + " INNER JOIN dch_kody k ON k.vyr_kod = c.kod "
                        + " WHERE c.cas BETWEEN '" + od + "' AND '" + @do + "' ";

            if (os_cisla != null)
            {
                msql += " AND c.os_cislo IN ( " + string.Join(",", os_cisla) + " )";
            }

            if (cislo_pom != null)
            {
                msql += " AND c.cislo_pom = " + cislo_pom;
            }

            if (kody != null)
            {
                msql += " AND c.kod IN ( " + string.Join(",", kody) + " )";
            }

            if (davka != null)
            {
                // davka filters on c_pole1; null means no filter.
                msql += " AND c.c_pole1=" + SqlPrikaz.ValueToString(davka);
            }

            if (!string.IsNullOrEmpty(operace))
            {
                // operace is a comma-separated list such as "a,w" or "'a','w'", which
                // _seznamHodnot turns into SQL literals.
                msql += " AND c.operace IN (" + _seznamHodnot(operace) + ")";
            }

            if (bez_smazanych)
            {
                // By default records marked Deleted are excluded, while a NULL status counts as
                // live.
                msql += " AND (c.status IS NULL OR c.status <> '" + DchCasyExtensions.ToDBHodnota(Status.Deleted) + "')";
            }

            // Decides whether external w_dch_extdata rows are merged. With zero or several person
            // numbers it stays true and ldc_oscislo stays 0, which is the value DchExtData then
            // receives.
            bool lb_domnozit = true;
            decimal ldc_oscislo = 0;
            if (os_cisla != null && os_cisla.Count == 1)
            {
                // For one person, external rows are merged only when cislo_pom equals the relation
                // valid in cas_od's month. A null cislo_pom compares unequal to that int, so
                // external rows are skipped. For example, cislo_pom 2 merges when Platny_Pomer
                // returns 2, and 1 does not.
                ldc_oscislo = os_cisla[0];
                int aktPom = Prac_pom.Platny_Pomer(ldc_oscislo, new DateTime(cas_od.Year, cas_od.Month, 1));
                lb_domnozit = (cislo_pom == aktPom);
            }

            msql += " order by c.os_cislo, c.cislo_pom, c.cas";

            // cas_od is passed as the lower limit that _nactiList checks row by row.
            List<Str_Dch_Casy> list = _nactiList(msql, cas_od);

            // External rows carry cislo_pom -1 from their query. After the re-sort they therefore
            // come before the same person's regular records, whose relation is 0 or higher.
            if (ParametryDochazky.W_DCH_EXTDATA_EXITS() && lb_domnozit)
            {
                List<Str_Dch_Casy> listDchExtData = DchExtData(cas_od, cas_do, ldc_oscislo);
                if (listDchExtData != null && listDchExtData.Count > 0)
                {
                    list.AddRange(listDchExtData);
                    // Same three-level order as in _nactiList: person, then relation, then time.
                    // List.Sort is not stable, so records equal on all three keys have no fixed
                    // order.
                    list.Sort(delegate (Str_Dch_Casy x, Str_Dch_Casy y)
                    {
                        if (x.Os_cislo.CompareTo(y.Os_cislo) == 0)
                        {
                            if (x.Cislo_pom.CompareTo(y.Cislo_pom) == 0)
                            {
                                return x.Cas.CompareTo(y.Cas);
                            }
                            else
                            {
                                return x.Cislo_pom.CompareTo(y.Cislo_pom);
                            }
                        }
                        else
                        {
                            return x.Os_cislo.CompareTo(y.Os_cislo);
                        }

                    });
                }
            }

            // Absences come from PorizeniDen for whole days, cas_od.Date to cas_do.Date, using the
            // person and relation filters already normalised above.
            var nacteneAbsence = PorizeniDen.TableToList(
                PorizeniDen.NacistAbsence(os_cisla, cislo_pom, cas_od.Date, cas_do.Date, "", true, ""));

            // Absences are appended after sorting, so the returned list is ordered only up to the
            // first absence row.
            list.AddRange(nacteneAbsence);

            BraneVio.WriteLine("Get end", "Dch_Casy");

            return list;
        }

        /// <summary>
        /// Převede seznam hodnot oddělených čárkou (případně v apostrofech) na seznam SQL literálů.
        /// </summary>
        private static string _seznamHodnot(string hodnoty)
        {
            // Example: " a , 'w'" splits into " a " and " 'w'". Each part is trimmed, stripped of
            // apostrophes and trimmed again to a and w, then quoted by ValueToString and joined
            // with commas. A value cannot itself contain a comma.
            return string.Join(",", hodnoty.Split(',')
                .Select(h => h.Trim().Trim('\'').Trim())
                .Select(h => SqlPrikaz.ValueToString(h)));
        }

        /// <summary>
        /// ID selekt pro převzetí - POKUD TO NEBUDE POŘÁD RYCHLÉ UMOŽNIT FILTR PODLE VÚ.
        /// Pro načtení docházky podle os. čísla a data (období) 
        /// Umožní vše v tabulce dch_casy filtrovat pro os. číslo, na vstupu nezadávat pomocný poměr)        
        /// </summary>               
        /// <param name="os_cislo"></param>        
        /// <param name="cislo_pom"></param>
        /// <param name="kod"></param>
        /// <param name="cas_od"></param>
        /// <param name="cas_do"></param>
        /// <param name="bez_smazanych"></param>
        /// <returns></returns>
        public static List<Str_Dch_Casy> Get(decimal os_cislo, short cislo_pom, int kod, DateTime cas_od, DateTime cas_do, bool bez_smazanych = true)
        {
            // Narrow lookup for one person, relation and code. Its bounds use DateTimeToString17
            // rather than the DateTimeToString15 of the other Get. No departure code is added, and
            // neither absences nor external rows are merged.
            string od = F_DateTime.DateTimeToString17(cas_od);
            string @do = F_DateTime.DateTimeToString17(cas_do);
            string msql = "SELECT A.id, A.os_cislo, A.cislo_pom, A.kod, A.prac_str, A.cas, A.doba" +
                          ",  A.operace, A.uzivatel, A.cas_zmeny, B.zkratka, " + SqlPrikaz.TrimStart + " A.poznamka" + SqlPrikaz.TrimEnd + ", A.c_pole1, A.c_pole2, A.sazba, A.castka, A.id_poz, A.status" +
                         " FROM v_dch_casy A, dch_kody B " +
                         " WHERE A.cas BETWEEN '" + od + "' AND '" + @do + "' " +
                         " and A.kod=" + SqlPrikaz.ValueToString(kod) +
                         " and A.kod=B.vyr_kod " +
                         " and A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                         " and A.cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom);

            if (bez_smazanych)
            {
                msql += " AND (A.status IS NULL OR A.status <> '" + DchCasyExtensions.ToDBHodnota(Status.Deleted) + "')";
            }

            // Uses the same column list as the list Get, so _nactiList reads it with the same
            // indices.
            return _nactiList(msql, cas_od);
        }

        #region Kontrola existence čehokoliv.

        /// <summary>
        /// Targeted pre-smennost.
        /// </summary>
        internal static bool ExistsAny(decimal os_cislo, short cislo_pom, DateTime date)
        {
            // Reads dch_casy itself, not the view, and counts live records from date to
            // date.PosledniMinuta(). Both bounds are parameters in the 17 form.
            string query = "select count(*) from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @cas_od and @cas_do "
                                + "and (status IS NULL OR status <> '" + DchCasyExtensions.ToDBHodnota(Status.Deleted) + "')";

            var prms = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("cas_od", F_DateTime.DateTimeToString17(date)),
                new VelmeZoString("cas_do", F_DateTime.DateTimeToString17(date.PosledniMinuta())),
            };

            int cnt = SqlPrikaz.ExecuteScalar<int>(query, ref prms);
            // True for any count above zero, whether the matching records are untimed points or
            // timed durations.
            return cnt > 0;
        }
        #endregion
        #region Extdata

        /// <summary>
        /// Načtení záznamů z tabulky w_dch_extdata za sensem definovaný časový úsek.
        /// (Tato funkce musí být schopna načíst měsíc N u zaměstnance, i když zpřístupnění pro
        /// zaměstnance je definováno již k měsíci N+1.)
        /// </summary>
        /// <param name="ld_den_od"></param>
        /// <param name="ld_den_do"></param>
        /// <param name="os_cislo"></param>
        /// <returns></returns>
        public static List<Str_Dch_Casy> DchExtData(DateTime ld_den_od, DateTime ld_den_do, decimal os_cislo)
        {
            // Nastavení definované oblasti.
            if (ld_den_od.AddMonths(2).Month == ld_den_do.Month)
            {
                // When the end's month number is two after the start's, the window becomes the
                // whole middle month. For example, with 15.1. to 3.3., 15.1. plus two months is
                // March, so od becomes 1.2. and do becomes the last day of February. Only month
                // numbers are compared, not years.
                ld_den_od = new DateTime(ld_den_od.AddMonths(1).Year, ld_den_od.AddMonths(1).Month, 1); // První den v měsíci.
                ld_den_do = ld_den_od.PosledniDen();
            }

            List<Str_Dch_Casy> list = new List<Str_Dch_Casy>() { };
            // dtd1 and dtd2 keep the window for the final filter before ld_den_od is moved to the
            // first of its month.
            DateTime dtd1 = ld_den_od;
            DateTime dtd2 = ld_den_do;

            // The query and the cache entry always cover the single calendar month of ld_den_od,
            // from its first day to PosledniDenMinuta of that month. FindAll then cuts the result
            // back to dtd1..dtd2.
            if (ld_den_od.Date.Day != 1)
            {
                ld_den_od = new DateTime(ld_den_od.Year, ld_den_od.Month, 1);
            }

            ld_den_do = ld_den_od.PosledniDenMinuta();

            // Čtení dat a vložení do Cache.
            object oList = CacheInfo.GetItemFromCache("w_dch_extdata_" + os_cislo.ToString() + "_" + ld_den_od.Date.ToString("MMyyyy"));
            // The cache key is the person number plus the month as MMyyyy, so each person and
            // month is queried only once while the entry lives.
            if (oList is null)
            {
                string od = F_DateTime.DateTimeToString15(ld_den_od);
                string @do = F_DateTime.DateTimeToString15(ld_den_do);

                // Číst dodatečně do cache zaposnamenaná data zaměstnance z mimodochádkové aplikace.
                list = _nactiList(
                    "select id, os_cislo, -1 as cislo_pom, kod, prac_str, cas, doba" +
                    ",  operace, uzivatel, cas_zmeny, zkratka, poznamka" +
                    ",  (select c_pole1 from dch_casy where 1=-1) as c_pole1" + // Aby se vyplnila správná struktura záznamu.
                    ",  (select c_pole2 from dch_casy where 1=-1) as c_pole2" + // Aby se vyplnila správná struktura záznamu.
                    ",  (select sazba from dch_casy where 1=-1) as sazba" + // Aby se vyplnila správná struktura záznamu.
                    ",  (select sazba from dch_casy where 1=-1) as castka" + // Aby se vyplnila správná struktura záznamu.
                    ",  0 as id_poz" +
                    " from w_dch_extdata " +
                        " where os_cislo = " + os_cislo.ToString() + " AND " +
                        " cas between '" + od + "' and '" + @do + "' " +
                    " order by 2, 3, 6 ", ld_den_od);
                // Even an empty list is stored, and the null check above refetches only on a real
                // cache miss, so months without external rows are not queried again. The external
                // query returns cislo_pom -1, id_poz 0 and typed NULLs for the columns only
                // dch_casy has, so _nactiList can read its usual positions.
                CacheInfo.AddItemToCache("w_dch_extdata_" + os_cislo.ToString() + "_" + ld_den_od.Date.ToString("MMyyyy"), list, 1d, System.Web.Caching.CacheItemPriority.Normal);
            }
            else
            {
                // The cached list object is shared between calls. FindAll below returns a new
                // list, so the AddRange in Get never grows the cached one.
                list = (List<Str_Dch_Casy>)oList;
            }

            // Both ends are inclusive.
            return list.FindAll(xx => xx.Cas <= dtd2 && xx.Cas >= dtd1);
        }
        #endregion
        #region Tabulky DataTable

        /// <summary>
        /// Vrátí tabulku docházky zúžené podle pracovního střediska.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="denod"></param>
        /// <param name="dendo"></param>
        /// <param name="prac_str"></param>
        /// <returns></returns>
        public static DataTable GetProStred(decimal os_cislo, short cislo_pom, DateTime denod, DateTime dendo, string prac_str)
        {
            // Builds the per-day summary set with Dochazka.GetSumaci and filters its odprac table;
            // the returned table is a detached copy.
            BraneVio.WriteLine("GetProStred start", "Dch_Casy");

            string od = F_DateTime.DateTimeToString15(denod);
            string @do = F_DateTime.DateTimeToString15(dendo.AddDays(1));
            TDataSet ldst_pracDoba = new TDataSet();
            TDataTable ldt_dt_tmp = Dochazka.GetSumaci(denod, dendo, os_cislo, cislo_pom, true, ref ldst_pracDoba);
            DataTable ldt_dt = ldst_pracDoba.Tables["odprac"];
            // prac_str is inserted verbatim into a DataTable filter expression, so it must already
            // be a comma list of quoted literals such as 'A1','B2'.
            string ls = "prac_str in(" + prac_str + ")";
            DataRow[] ldr_arr = ldt_dt.Select(ls);
            if (ldr_arr != null && ldr_arr.Length != 0)
            {
                // CopyToDataTable throws on an empty sequence, hence the separate branch that
                // returns Clone(): same columns, no rows.
                return ldr_arr.CopyToDataTable<DataRow>();
            }
            else
            {
                return ldt_dt.Clone();
            }
        }

        /// <summary>
        /// Vrací seznam os. čísel zaměstnanců pro které dle vložených č. polí existují data za období.
        /// </summary>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <param name="c_pole1"></param>
        /// <returns></returns>
        public static List<OSC_POMER> GetOsCislaProC_pole1(DateTime dat_od, DateTime dat_do, string c_pole1)
        {
            // The end date gets one extra day, as in the single-person Get. No status filter is
            // applied, so pairs whose only records are marked Deleted are returned too. c_pole1
            // must be non-null because it is trimmed before binding.
            string od = F_DateTime.DateTimeToString15(dat_od);
            string @do = F_DateTime.DateTimeToString15(dat_do.AddDays(1));
            List<OSC_POMER> result = new List<OSC_POMER>();
            var pp = new ParametryPrikazu
            {
                new VelmeZoString("c_pole1", c_pole1.Trim()),
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select distinct os_cislo, cislo_pom " +
                " from v_dch_casy where c_pole1=@c_pole1 and cas between '" + od + "' and '" + @do + "' ", pp))
            {
                while (reader.Read())
                {
                    // A NULL os_cislo or cislo_pom becomes 0, and DISTINCT makes each pair appear
                    // once.
                    decimal loc = GetNullOrData.GetDecimal(reader, 0, 0m);
                    short lop = GetNullOrData.GetInt16(reader, 1, 0);
                    OSC_POMER point = new OSC_POMER();
                    point.Os_cislo = loc;
                    point.Cislo_pom = lop;
                    result.Add(point);
                }
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Vrací seznam os. čísel dle zadaného pracovního střediska.
        /// </summary>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <param name="stred"></param>
        /// <returns></returns>
        public static List<OSC_POMER> GetOsCislaProStred(DateTime dat_od, DateTime dat_do, string stred)
        {
            string od = F_DateTime.DateTimeToString15(dat_od);
            string @do = F_DateTime.DateTimeToString15(dat_do.AddDays(1));
            List<OSC_POMER> result = new List<OSC_POMER>();
            string msql = "select distinct os_cislo, cislo_pom "
                + " from dch_casy where cas between '" + od + "' and '" + @do + "' ";
            // The literal "all" skips the centre filter, and stred must be non-null. This method
            // reads dch_casy directly.
            if (!stred.Equals("all"))
            {
                msql += " and prac_str=" + SqlPrikaz.ValueToString(stred);
            }

            using (IDataReader reader = SqlPrikaz.ExecuteReader(msql))
            {
                while (reader.Read())
                {
                    decimal loc = GetNullOrData.GetDecimal(reader, 0, 0m);
                    short lop = GetNullOrData.GetInt16(reader, 1, 0);
                    OSC_POMER point = new OSC_POMER();
                    point.Os_cislo = loc;
                    point.Cislo_pom = lop;
                    result.Add(point);
                }
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return result;
        }
        #endregion
        #endregion
        #region PRUCHODY A POZNAMKA

        /// <summary>
        /// Pohyby v docházce s poznánkou v daném období.
        /// </summary>
        /// <param name="os_cislo">os.číslo</param>
        /// <param name="cislo_pom">poměr</param>
        /// <param name="dat_od">startovní datum</param>
        /// <param name="dat_do">konec intervalu</param>
        /// <returns></returns>
        public static List<PruchodSPoznamkou> GetPruchodySPoznamkou(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            List<PruchodSPoznamkou> lstReturn = new List<PruchodSPoznamkou>();

            // Selects only records with a non-empty poznamka, in any status, ordered by time.
            // Records whose code has no dch_kody entry are dropped by the join condition.
            string sql = $@"select C.kod, K.nazev, K.zkratka, C.cas, C.poznamka 
 from dch_casy C, dch_kody K where os_cislo=@os_cislo and cislo_pom=@cislo_pom 
 and K.vyr_kod=C.kod 
 and cas between @cas_od and @cas_do 
 and poznamka is not null and poznamka<>'' 
 order by C.cas";

            // The start is the beginning of dat_od's day and the end is PosledniMinuta of dat_do,
            // both in the 17 form.
            var lpe = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("cas_od", F_DateTime.DateTimeToString17(dat_od.Date)),
                new VelmeZoString("cas_do", F_DateTime.DateTimeToString17(dat_do.PosledniMinuta())),
           };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, lpe))
            {
                while (reader.Read())
                {
                    PruchodSPoznamkou ldto = new PruchodSPoznamkou();
                    ldto.Kod = GetNullOrData.GetInt16(reader, 0, 0);
                    ldto.NazevKodu = GetNullOrData.GetString(reader, 1).SafeTrim();
                    ldto.Zkratka = GetNullOrData.GetString(reader, 2).SafeTrim();
                    ldto.Cas = F_DateTime.String17ToDateTime(GetNullOrData.GetString(reader, 3));
                    ldto.Poznamka = GetNullOrData.GetString(reader, 4).SafeTrim();
                    
                    
                    lstReturn.Add(ldto);
                }

            }

            return lstReturn;
        }

        /// <summary>
        /// Viz. přetížení pro Datum od a do.
        /// </summary>
        /// <param name="os_cislo">os.číslo</param>
        /// <param name="cislo_pom">poměr</param>
        /// <param name="obd">měsíc datum</param>
        /// <returns></returns>
        public static List<PruchodSPoznamkou> GetPruchodySPoznamkou(decimal os_cislo, short cislo_pom, DateTime obd)
        {
            // The start passed on is the first day of obd's month.
            return GetPruchodySPoznamkou(os_cislo, cislo_pom, obd.PrvniDen(), obd.PosledniMinuta());
        }

        #endregion
        #region LDD

        /// <summary>
        /// Potomek Get LD, coby novější moderní. Využití v objednávkovém systému.
        /// Čte z dch_casy, záznamy v intervalu za všechny pomocné poměry daného osobního čisla, které se vztahují k dané lince.         
        /// </summary>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <param name="davka"></param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Get(DateTime dat_od, DateTime dat_do, string davka)
        {
            // Starts with an empty table, so the result has the full schema even when no person
            // matches.
            DataTable result = CreateTDataTable();
            //prochazet všechny osobní čísla pro které jsou v intervalu záznamy cpole1.
            List<OSC_POMER> OSC = GetOsCislaProC_pole1(dat_od, dat_do, davka);
            // Each person and relation pair with records where c_pole1 = davka is loaded
            // separately through Get. That Get adds one day to dat_do, merges absences that davka
            // does not filter, and may merge external rows; ImportRow then copies each row into
            // the combined table.
            foreach (OSC_POMER point in OSC)
            {
                DataTable dt = Get(point.Os_cislo, point.Cislo_pom.Value, dat_od, dat_do, davka);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    result.ImportRow(dt.Rows[i]);
                }

            }
            return result;
        }
        #endregion
        #region Čtení zaměstnanců

        /// <summary>
        /// Načte do DataTable docházkové záznamy pro daný pracovní poměr, v zadaném období.
        /// </summary>
        /// <param name="os_cislo">Osobní číslo</param>
        /// <param name="cislo_pom">Číslo pomocného pracovního poměru</param>
        /// <param name="denod">Datum od</param>
        /// <param name="dendo">Datum do</param>
        /// <returns>DataTable s docházkovými záznamy</returns>
        public static TDataTable Get(decimal os_cislo, short cislo_pom, DateTime denod, DateTime dendo)
        {
            // A null davka means no c_pole1 filter.
            string davka = null;
            return Get(os_cislo, cislo_pom, denod, dendo, davka);
        }
        /// <summary>
        /// Načte do DataTable docházkové záznamy pro zadaného zaměstnance, v zadaném období.
        /// </summary>
        /// <param name="denod">Datum od</param>
        /// <param name="dendo">Datum do</param>
        /// <returns>DataTable s docházkovými záznamy</returns>
        public static TDataTable Get(DateTime denod, DateTime dendo)
        {
            throw new Exception("Get se musí upravit.");
        }

        private static TDataTable _nactiTabulku(List<Str_Dch_Casy> list)
        {          
            // An empty list still yields a table with every column from CreateTDataTable.
            TDataTable result = CreateTDataTable();
            foreach (Str_Dch_Casy point in list)
            {
                InsertRowToTDataTable(point, ref result);
            }
            return result;
        }
        private static List<Str_Dch_Casy> _nactiList(string sql, DateTime dtOd)
        {
            // Parameter object used for the absence and departure code checks below.
            ParametryDochazky lpar = new ParametryDochazky();
            List<Str_Dch_Casy> list = new List<Str_Dch_Casy>();
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                bool lb_ano = false;
                // Str_Dch_Casy is a struct, so list.Add stores a copy. Reusing one variable is
                // fine because every field read here is reassigned for each row.
                Str_Dch_Casy point;
                point = default(Str_Dch_Casy);
                while (reader.Read())
                {
                    int code = GetNullOrData.GetInt16(reader, 3, 0);
                    // cas is read with GetString and no null fallback, so every selected record
                    // must have a cas.
                    DateTime dt = F_DateTime.String17ToDateTime(reader.GetString(5));
                    // Rows arrive ordered by person, relation and time, and the first row earlier
                    // than dtOd ends the read. A non-absence code there is dropped, while an
                    // absence code is kept as the final row through lb_ano, so an absence that
                    // began before the period can still appear.
                    if (dt < dtOd)
                    {

                        if (!lpar.IsKodAbs(code))
                        {
                            break;
                        }
                        else
                        {
                            lb_ano = true;
                        }
                    }

                    point.Kod = code;
                    point.Id = GetNullOrData.GetInt32(reader, 0, 0);
                    // os_cislo is converted through long, so any fractional part is cut off; for
                    // example, 12.7 becomes 12.
                    point.Os_cislo = (decimal)(long)reader.GetDecimal(1);
                    point.Cislo_pom = GetNullOrData.GetInt16(reader, 2, 0);
                    point.Prac_str = GetNullOrData.GetString(reader, 4);
                    if (point.Prac_str != null)
                    {
                        point.Prac_str = point.Prac_str.Trim();
                    }
                    point.Cas = dt;


                    // Doba is trimmed. A non-empty value is turned into minutes by Cas_na_min.Get
                    // and split into hours and minutes, so Cas_na_min.Get must yield a value for
                    // it. An empty Doba leaves both parts null, which marks the row as untimed for
                    // the grouping below.
                    point.Doba = GetNullOrData.GetString(reader, 6, "").Trim();
                    if (!string.IsNullOrEmpty(point.Doba))
                    {
                        int ld = Cas_na_min.Get(point.Doba).Value;
                        point.DobaHod = Cas_na_min.GetHod(ld);
                        point.DobaMin = Cas_na_min.GetMin(ld);
                    }
                    else
                    {
                        point.DobaHod = null;
                        point.DobaMin = null;
                    }

                    // operace, uzivatel and cas_zmeny are read without null fallbacks, so those
                    // columns must be filled.
                    point.Operace = reader.GetString(7);
                    point.Uzivatel = reader.GetString(8);
                    point.Cas_zmeny = F_DateTime.String15ToDateTime(reader.GetString(9));
                    point.Zkratka = GetNullOrData.GetString(reader, 10);
                    point.Poznamka = GetNullOrData.GetString(reader, 11);
                    point.C_pole1 = GetNullOrData.GetString(reader, 12);
                    point.C_pole2 = GetNullOrData.GetString(reader, 13);
                    point.Sazba = GetNullOrData.GetDecimal(reader, 14);
                    point.Castka = GetNullOrData.GetDecimal(reader, 15);
                    point.IdPozadavku = GetNullOrData.GetInt32(reader, 16);
                    // The status text is parsed into the Status enum through ParseDchCasyStatus.
                    point.Status = GetNullOrData.GetString(reader, 17).ParseDchCasyStatus();

                    list.Add(point);
                    // Stops right after keeping the earlier absence row, so at most one such row
                    // is added.
                    if (lb_ano)
                    {
                        break;
                    }
                }
            }

            // Separates untimed records that share a person, relation and exact time. Each group
            // of two or more supplies its time, and within it every record whose code is not a
            // departure moves one second later while departures stay. For example, with a
            // departure and another untimed code both at 8:00:00, the other becomes 8:00:01, so
            // after sorting the departure comes first.
            if (list.Count() > 0)
            {
                List<DateTime> date_lst = list.Where(aa => aa.DobaHod == null && aa.DobaMin == null).GroupBy(aa => new { aa.Os_cislo, aa.Cislo_pom, aa.Cas }).Where(grp => grp.Count() > 1).Select(grp => grp.First().Cas).ToList();
                foreach (DateTime dt in date_lst)
                {
                    List<Str_Dch_Casy> rr = list.Where(aa => aa.Cas == dt && aa.DobaHod == null && aa.DobaMin == null).ToList();
                    int loi;
                    for (loi = 0; loi < rr.Count; loi++)                    
                    {
                        int index;
                        Str_Dch_Casy prac;
                        if (!lpar.IsKodOdchod(rr[loi].Kod))
                        {

                            Str_Dch_Casy r = rr[loi];
                            // The element is found by Id, and the one-second shift is added to
                            // that element's own time before it is written back at the same index.
                            index = list.FindIndex(aa => aa.Id == rr[loi].Id);
                            prac = list[index];
                            r.Cas = prac.Cas.AddSeconds(1);
                            list[index] = r;
                        }


                    }
                }

            }

            // Final order is person, relation, time. List.Sort is not stable, so records still
            // equal on all three keys have no fixed order, for example two non-departures shifted
            // to the same second.
            list.Sort(delegate (Str_Dch_Casy x, Str_Dch_Casy y)
            {
                if (x.Os_cislo.CompareTo(y.Os_cislo) == 0)
                {
                    if (x.Cislo_pom.CompareTo(y.Cislo_pom) == 0)
                    {
                        return x.Cas.CompareTo(y.Cas);
                    }
                    else
                    {
                        return x.Cislo_pom.CompareTo(y.Cislo_pom);
                    }
                }
                else
                {
                    return x.Os_cislo.CompareTo(y.Os_cislo);
                }
            });
            return list;
        }


        /// <summary>
        /// Plní řádek z datové struktury.
        /// </summary>
        public static void InsertRowToTDataTable(Str_Dch_Casy str, ref TDataTable table)
        {            
            // The row is added to the table first and then filled in place by StrToDataRow.
            DataRow drow = table.Rows.Add();
            StrToDataRow(ref str, ref drow);
        }

        /// <summary>
        /// Plní datarow z datové struktury Str_Dch_Casy.
        /// </summary>
        public static void StrToDataRow(ref Str_Dch_Casy str, ref DataRow row)
        {
            // Every column named here must exist in the table, as CreateTDataTable provides.
            // kodprst, n_pole1 and n_pole2 are not set here and keep their defaults.
            row["id"] = str.Id;
            row["os_cislo"] = str.Os_cislo;
            row["cislo_pom"] = str.Cislo_pom;
            row["kod"] = str.Kod;
            row["zkratka"] = str.Zkratka;
            // Nullable and reference fields are written as DBNull.Value when null, which
            // DataRowToStr and DbInsert(StrZam, …) test for.
            if (str.Prac_str == null)
            {
                row["prac_str"] = DBNull.Value;
            }
            else
            {
                row["prac_str"] = str.Prac_str;
            }
            row["cas"] = str.Cas;
            /* Do tabulky se posílají zvlášť hodiny a minuty od toho, kam se to načetlo ve formě data */
            row["hod"] = str.Cas.Hour;
            row["min"] = str.Cas.Minute;
            // The duration is recomputed from the Doba text, not copied from DobaHod and DobaMin.
            // It is split so that doba_hod * 60 + doba_min gives back the minutes that
            // DataRowToStr rebuilds; for example, 90 minutes gives 1 and 30.
            if (!string.IsNullOrEmpty(str.Doba))
            {
                int ld = Cas_na_min.Get(str.Doba).Value;
                row["doba_hod"] = Cas_na_min.GetHod(ld);
                row["doba_min"] = Cas_na_min.GetMin(ld);
            }
            else
            {
                row["doba_hod"] = DBNull.Value;
                row["doba_min"] = DBNull.Value;
            }
            row["operace"] = str.Operace;
            row["uzivatel"] = str.Uzivatel;
            row["cas_zmeny"] = str.Cas_zmeny;
            if (str.Poznamka == null)
            {
                row["poznamka"] = DBNull.Value;
            }
            else
            {
                row["poznamka"] = str.Poznamka;
            }
            if (str.C_pole1 == null)
            {
                row["c_pole1"] = DBNull.Value;
            }
            else
            {
                row["c_pole1"] = str.C_pole1;
            }
            if (str.C_pole2 == null)
            {
                row["c_pole2"] = DBNull.Value;
            }
            else
            {
                row["c_pole2"] = str.C_pole2;
            }
            if (str.Sazba == null)
            {
                row["sazba"] = DBNull.Value;
            }
            else
            {
                row["sazba"] = str.Sazba;
            }
            if (str.Castka == null)
            {
                row["castka"] = DBNull.Value;
            }
            else
            {
                row["castka"] = str.Castka;
            }

            if (str.IdPozadavku == null)
            {
                row["id_pozadavku"] = DBNull.Value;
            }
            else
            {
                row["id_pozadavku"] = str.IdPozadavku;
            }

            // Stored as the Status enum value itself, matching the column type declared in
            // CreateTDataTable.
            row["status"] = str.Status;
        }

        /// <summary>
        /// Naplní datovou strukturu z datové struktury.
        /// </summary>
        public static void DataRowToStr(ref DataRow row, ref Str_Dch_Casy str)
        {
            // The table must use CreateTDataTable's types, because these casts unbox exactly. id
            // and os_cislo must hold long, cislo_pom short and kod int, and zkratka, cas and
            // operace must not be DBNull.
            str.Id = (long)row["id"];
            str.Os_cislo = (decimal)(long)row["os_cislo"];
            str.Cislo_pom = (short)row["cislo_pom"];
            str.Kod = (int)row["kod"];
            str.Zkratka = (string)row["zkratka"];            
            str.Prac_str = row["prac_str"] == DBNull.Value ? null : (string)row["prac_str"];
            str.Cas = (DateTime)row["cas"];
            // Doba is rebuilt only when at least one part is present, with a missing part counting
            // as 0; for example, doba_hod 1 with doba_min DBNull gives 60 minutes. When both are
            // DBNull, Doba, DobaHod and DobaMin keep the values str already had.
            if (!(row["doba_hod"] == DBNull.Value) || !(row["doba_min"] == DBNull.Value))
            {
                int ll_hod = 0;
                int ll_min = 0;
                if (!(row["doba_hod"] == DBNull.Value))
                {
                    ll_hod = Convert.ToInt32(row["doba_hod"]);
                }
                if (!(row["doba_min"] == DBNull.Value))
                {
                    ll_min = Convert.ToInt32(row["doba_min"]);
                }
                str.Doba = Cas_na_min.GetCas(ll_hod * 60 + ll_min);
                if (!string.IsNullOrEmpty(str.Doba))
                {
                    int ld = Cas_na_min.Get(str.Doba).Value;
                    str.DobaHod = Cas_na_min.GetHod(ld);
                    str.DobaMin = Cas_na_min.GetMin(ld);
                }
                else
                {
                    str.DobaHod = null;
                    str.DobaMin = null;
                }
            }
            // Only the fields assigned in this method come from the row. C_pole1, C_pole2, Sazba,
            // Castka, IdPozadavku and Status keep str's previous values, which are defaults when
            // called from DbInsert(DataRow).
            str.Operace = (string)row["operace"];
            str.Uzivatel = row["uzivatel"] == DBNull.Value ? null : (string)row["uzivatel"];            
            // A DBNull cas_zmeny becomes DateTime's default value.
            str.Cas_zmeny = row["cas_zmeny"] != DBNull.Value ? (DateTime)row["cas_zmeny"] : new DateTime();
            str.Poznamka = row["poznamka"] == DBNull.Value ? null : (string)row["poznamka"];
        }

        /// <summary>
        /// Vrátí prázdnou TDataTable docházky.
        /// </summary>
        public static TDataTable CreateTDataTable()
        {
            // Names and types are parallel lists, and entry n of one belongs to entry n of the
            // other, so columns must be added or removed in pairs. os_cislo is typed long here
            // while the struct holds a decimal.
            ArrayList lar_names = new ArrayList();
            ArrayList lar_types = new ArrayList();

            lar_names.Add("id");
            lar_types.Add(typeof(long));
            lar_names.Add("os_cislo");
            lar_types.Add(typeof(long));
            lar_names.Add("cislo_pom");
            lar_types.Add(typeof(short));
            lar_names.Add("kod");
            lar_types.Add(typeof(int));
            lar_names.Add("zkratka");
            lar_types.Add(typeof(string));
            lar_names.Add("prac_str");
            lar_types.Add(typeof(string));
            lar_names.Add("cas");
            lar_types.Add(typeof(DateTime));
            lar_names.Add("hod");
            lar_types.Add(typeof(int));
            lar_names.Add("min");
            lar_types.Add(typeof(int));
            lar_names.Add("doba_hod");
            lar_types.Add(typeof(int));
            lar_names.Add("doba_min");
            lar_types.Add(typeof(int));
            lar_names.Add("kodprst");
            lar_types.Add(typeof(string));
            lar_names.Add("c_pole1");
            lar_types.Add(typeof(string));
            lar_names.Add("c_pole2");
            lar_types.Add(typeof(string));
            lar_names.Add("n_pole1");
            lar_types.Add(typeof(long));
            lar_names.Add("n_pole2");
            lar_types.Add(typeof(long));
            lar_names.Add("operace");
            lar_types.Add(typeof(string));
            lar_names.Add("uzivatel");
            lar_types.Add(typeof(string));
            lar_names.Add("cas_zmeny");
            lar_types.Add(typeof(DateTime));
            lar_names.Add("poznamka");
            lar_types.Add(typeof(string));
            lar_names.Add("sazba");
            lar_types.Add(typeof(decimal));
            lar_names.Add("castka");
            lar_types.Add(typeof(decimal));

            lar_names.Add("id_pozadavku");
            lar_types.Add(typeof(int));
            lar_names.Add("status");
            lar_types.Add(typeof(Status));


            return new TDataTable(lar_names, lar_types);
        }
        #endregion
        #region Zápis záznamů - druhy zápisu a čištění

        #region Obecně ZÁPIS ZÁZNAMŮ
        /// <summary>
        /// Provede insert záznamu do dch_casy. Vrací nově zapisované id záznamu.
        /// </summary>
        /// <param name="str">Datová struktura co se mají zapsat</param>
        /// <param name="dbarch"></param>
        /// <returns></returns>
        public static int DbInsert(Str_Dch_Casy str, bool dbarch = true, bool aplikujZmenuVcase = true)
        {
            // Code 0 is refused before any database work or regeneration.
            if (str.Kod == 0)
            {
                throw new InvalidOperationException("Nelze do dch_casy insertovat kód 0");
            }

            // Must run before the parameters are built. It can fill Prac_str, sets Uzivatel unless
            // it is "import", always sets Cas_zmeny and cuts Poznamka to 999 characters. It may
            // throw NoticeException, and then nothing is inserted.
            PreDbUpdate(ref str);
            // The {0} slot for id is left to SqlPrikaz.InsertWithSerial, which gets the table and
            // key column names; its result is returned as the new id. status and id_foto are not
            // part of this insert.
            string msql = "insert into dch_casy (id, os_cislo, cislo_pom, kod, prac_str,cas,doba,operace, uzivatel, cas_zmeny, poznamka, c_pole1, c_pole2, n_pole1, sazba, castka, id_poz, prestavka_rucni, ext_terminal, hr_pruchody_id)" +
                                " values({0},@os_cislo, @cislo_pom, @kod, @prac_str,@cas,@doba,@operace, @uzivatel, @cas_zmeny, @poznamka, @c_pole1, @c_pole2, @n_pole1, @sazba, @castka, @id_poz, @prestavka_rucni, @ext_terminal, @hr_pruchody_id)";

            var pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("os_cislo", DbType.Decimal, str.Os_cislo));
            pp.Add(new VelmeZo("cislo_pom", DbType.Int16, str.Cislo_pom));
            pp.Add(new VelmeZo("kod", DbType.Int32, str.Kod));
            pp.Add(new VelmeZo("prac_str", DbType.String, str.Prac_str));
            pp.Add(new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(str.Cas)));
            // A Doba that is null, empty or blank after trimming is stored as NULL, not as ''.
            pp.Add(new VelmeZo("doba", DbType.String, (str.Doba.SafeTrim() == "") ? null : str.Doba.SafeTrim()));
            pp.Add(new VelmeZo("operace", DbType.String, str.Operace));
            pp.Add(new VelmeZo("uzivatel", DbType.String, str.Uzivatel));
            pp.Add(new VelmeZo("cas_zmeny", DbType.String, F_DateTime.DateTimeToString15(str.Cas_zmeny)));
            pp.Add(new VelmeZo("poznamka", DbType.String, str.Poznamka));
            pp.Add(new VelmeZo("c_pole1", DbType.String, str.C_pole1));
            pp.Add(new VelmeZo("c_pole2", DbType.String, str.C_pole2));
            pp.Add(new VelmeZo("n_pole1", DbType.Int32, str.N_pole1));
            pp.Add(new VelmeZo("sazba", DbType.Decimal, str.Sazba));
            pp.Add(new VelmeZo("castka", DbType.Decimal, str.Castka));
            pp.Add(new VelmeZo("prestavka_rucni", DbType.String, str.PrestavkaRucniUrceniUPruchodu.OnlyEnumerationElseNull("a", "n")));
            pp.Add(new VelmeZo("ext_terminal", DbType.String, str.ExtTerminal));
            pp.Add(new VelmeZo("id_poz", DbType.Int32, str.IdPozadavku));
            pp.Add(new VelmeZo("hr_pruchody_id", DbType.Int32, str.HrPruchodyId));

            // dbarch is passed through unchanged to InsertWithSerial.
            int nove_id = SqlPrikaz.InsertWithSerial(msql, "dch_casy", "id", dbarch, pp);

            // Callers inserting many rows can pass false and call ZmenaVCase once themselves;
            // otherwise every insert rebuilds the record's month.
            if (aplikujZmenuVcase)
            {
                Dch_Casy.ZmenaVCase(str.Os_cislo, str.Cislo_pom, str.Cas, true);
            }

            return nove_id;
        }

        /// <summary>
        /// Zajišťuje přegenerování pro zadaného zaměstnance pro zadaný měsíc
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="datum"></param>
        /// <param name="zmenaJednotliva">Pokud ZmenaVCase je volán jen jednou, tak je true, jinak false</param>
        public static void ZmenaVCase(decimal os_cislo, short cislo_pom, DateTime datum, bool zmenaJednotliva = true)
        {

            // Steps run in this order: Pozadavekdochazka.TestAndCreate for the month start,
            // optional removal of split overtime, regeneration by the Organizer, and finally
            // InsertujDchKodySuma for the month start.
            DateTime prvni = datum.PrvniDen();
            Pozadavekdochazka.TestAndCreate(os_cislo, cislo_pom, datum.PrvniDen(), 0);

            if (ParametryDochazky.PROMAZAVAT_ROZDELENE_PRESCASY)
            {
                /*Promazáváme rozdělené přesčasy v dochazce */
                Prescasy.OdstranPrescasy(os_cislo, cislo_pom, prvni);
            }

            // The single variant receives the exact datum, the bulk variant the first day of the
            // month.
            if (zmenaJednotliva)
            {
                Organizer.DochazkaZmenaVCaseJednotliva(os_cislo, cislo_pom, datum);
            }
            else
            {
                Organizer.DochazkaZmenaVCasechHromadna(os_cislo, cislo_pom, prvni);
            }
            
            Dochazka.InsertujDchKodySuma(os_cislo, cislo_pom, prvni);
        }

        /// <summary>
        /// Zajišťuje přegenerování pro zadaného zaměstnance pro zadaný měsíc
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        /// <param name="zmenaJednotliva">Pokud ZmenaVCase je volán jen jednou, tak je true, jinak false</param>
        public static void ZmenaVCase(decimal os_cislo, DateTime obdobi, bool zmenaJednotliva = true)
        {
            // Resolves the relation valid for obdobi with Prac_pom.Platny_Pomer and passes it on
            // unchanged.
            var pom = Prac_pom.Platny_Pomer(os_cislo, obdobi);
            ZmenaVCase(os_cislo, pom, obdobi, zmenaJednotliva);
        }

        public static void DbInsert(System.Data.DataRow row)
        {
            // Starts from a default struct, so anything DataRowToStr does not read is inserted
            // with its default value.
            Str_Dch_Casy str;
            str = default(Str_Dch_Casy);
            Dch_Casy.DataRowToStr(ref row, ref str);
            DbInsert(str);
        }

        public static void DbInsert(TDataTable table)
        {
            // Each row is inserted separately, and each insert runs ZmenaVCase for its month.
            for (int loi = 0; loi < table.Rows.Count; loi++)
            {
                DbInsert(table.Rows[loi]);
            }
        }

        /// <summary>
        /// Zapisuje do tabulky dch - pro vyjímky časů jako je svátek, neplacené volno s procenty atd. Při kopírování pro jednotlivé dny.
        /// </summary>
        public static void DbInsert(StrZam zam, TDataTable table, bool vlozitJenPokudNeniR)
        {
            // Inserts the table's rows one by one. When vlozitJenPokudNeniR is false, cnt stays 0
            // and every row is inserted. Otherwise the number of records already on that day with
            // operace r or w decides: 0 inserts the row, 1 inserts a reduced or unchanged row
            // unless that record's code is excluded, 2 may move or skip it, and more than 2 skips
            // it. doba and cas can be changed in place in the caller's table.
            for (int li = 0; li < table.Rows.Count; li++)
            {
                int cnt = 0;
                decimal OS_CISLO = 0;
                short CISLO_POM = 0;
                int lie_doba_celkem = 0;
                int doba_hod = 0;
                int doba_min = 0;
                DateTime cas;
                cas = default(DateTime);
                DateTime den;
                den = default(DateTime);
                DateTime ld_do;
                ld_do = default(DateTime);
                if (vlozitJenPokudNeniR)
                {
                    lie_doba_celkem = 0;
                    OS_CISLO = Convert.ToDecimal(table.Rows[li]["os_cislo"]);
                    CISLO_POM = Convert.ToInt16(table.Rows[li]["cislo_pom"]);
                    cas = Convert.ToDateTime(table.Rows[li]["cas"].ToString());
                    den = new DateTime(cas.Year, cas.Month, cas.Day);

                    // Duration of the row to insert; it stays 0 when both parts are DBNull.
                    if (!(table.Rows[li]["doba_hod"] == System.DBNull.Value) || !(table.Rows[li]["doba_min"] == System.DBNull.Value))
                    {
                        if (!(table.Rows[li]["doba_hod"] == System.DBNull.Value))
                        {
                            doba_hod = Convert.ToInt32(table.Rows[li]["doba_hod"]);
                        }
                        if (!(table.Rows[li]["doba_min"] == System.DBNull.Value))
                        {
                            doba_min = Convert.ToInt32(table.Rows[li]["doba_min"]);
                        }
                        lie_doba_celkem = doba_hod * 60;
                        lie_doba_celkem = lie_doba_celkem + doba_min * 60;
                    }
                    ld_do = den.NasledujiciDen();
                    // Counts records from the start of the row's day to the start of the next day,
                    // both ends inclusive, with operace r or w, for the same person and relation.
                    string msql = "select count(*) from v_dch_casy where os_cislo=" + OS_CISLO.ToString() + " and cislo_pom=" + CISLO_POM.ToString() +
                                            " and cas between '" + F_DateTime.DateTimeToString15(den) + "' " +
                                            " and '" + F_DateTime.DateTimeToString15(ld_do) + "' " +
                                            " and operace in('r', 'w')";

                    cnt = (int)SqlPrikaz.ExecuteScalarInt32(msql);
                    // Without GenCastDne, any existing r or w record on the day means the row is
                    // skipped. With it, the count selects one of the branches below.
                    if (!zam.ParametryDochazky.GenCastDne && cnt > 0)
                    {
                        continue; /*Vždy jen jeden záznam zda máme už záznam, pokud ne vkládáme*/
                    }
                }
                // cnt is 0 either when the check is off or when no r or w record exists. Counts
                // above 2 match no branch, so the row is not inserted.
                if (cnt == 0)
                {
                    DbInsert(table.Rows[li]);
                }
                else if (cnt == 1) /*Existují záznamy*/
                {                
                    int kod = 0;
                    int doba = 0;
                    string msql = "select kod,doba from v_dch_casy where os_cislo=" + OS_CISLO.ToString() + " and cislo_pom=" + CISLO_POM.ToString() +
                                             " and cas between '" + F_DateTime.DateTimeToString15(den) + "' " +
                                             " and '" + F_DateTime.DateTimeToString15(ld_do) + "' " +
                                             " and operace in('r', 'w')";
                
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(msql))
                    {
                        if (reader.Read())
                        {
                            kod = GetNullOrData.GetInt32(reader, 0, 0);
                            string lc_doba = GetNullOrData.GetString(reader, 1);                            
                            if (!string.IsNullOrEmpty(lc_doba))
                            {
                                doba = Cas_na_min.Get(lc_doba).Value;
                            }                        
                        }
                        if (!reader.IsClosed)
                        {
                            reader.Close();
                        }
                    }             
                    // The insert goes ahead unless the existing code is the work code with zpusob
                    // "i", or any code with zpusob "c"; in those cases nothing is inserted for
                    // this row.
                    if (!(Globals.DchKody.KodPrac == kod && CisDchKody.GetZpusob(kod) == "i") && !(CisDchKody.GetZpusob(kod) == "c"))
                    {
                        if (lie_doba_celkem > 0 && doba > 0)
                        {
                            // Only the difference between the row's duration and the existing one
                            // is inserted, and equal durations mean the row is skipped. Zero hour
                            // or minute parts become DBNull before the insert.
                            int llo_min = lie_doba_celkem - doba;
                            if (llo_min == 0)
                            {
                                continue; /* už je v docházce jen čas načtený za jiný zdroj a je už v docházce*/
                            }
                            int hod = 0;
                            int min = 0;
                            Cas_na_min.GetCas(llo_min, out hod, out min);
                            if (hod != 0)
                            {
                                table.Rows[li]["doba_hod"] = hod;
                            }
                            else
                            {
                                table.Rows[li]["doba_hod"] = DBNull.Value;
                            }
                            if (min != 0)
                            {
                                table.Rows[li]["doba_min"] = min;
                            }
                            else
                            {
                                table.Rows[li]["doba_min"] = DBNull.Value;
                            }
                        }
                        Dch_Casy.DbInsert(table.Rows[li]);
                    }
                }
                else if (cnt == 2)
                {
                    //Funguje to tak, že se mění důležitější intervalový kod typu svátek tím co je zap v docházce jako prac. doba
                    short loc_cislo_pom = 0;
                    DateTime ld_cas;
                    ld_cas = default(DateTime);
                    // Reads every record of the day, with any operace, in time order and keeps the
                    // time and code of the last one; the first row only advances the counter.
                    int lastKod = 0;
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select cas,kod from v_dch_casy where os_cislo=" + OS_CISLO.ToString() + " and cislo_pom=" + CISLO_POM.ToString() +
                                                " and cas between '" + F_DateTime.DateTimeToString15(den) + "' " +
                                                " and '" + F_DateTime.DateTimeToString15(ld_do) + "' order by cas"))
                    {
                        while (reader.Read())
                        {
                            loc_cislo_pom++;
                            if (loc_cislo_pom == 1)
                            {
                                GetNullOrData.GetInt16(reader, 1, 0);
                            }
                            else
                            {
                                ld_cas = F_DateTime.String15ToDateTime(GetNullOrData.GetString(reader, 0));
                                lastKod = GetNullOrData.GetInt16(reader, 1, 0);
                            }
                        }
                    }
                    // A work-code row earlier than that last time is moved to it. If the table
                    // already holds exactly two operace 'a' rows at the new time, the row is
                    // skipped.
                    if ((DateTime)table.Rows[li]["cas"] < ld_cas && (int)table.Rows[li]["kod"] == Globals.DchKody.KodPrac)
                    {
                        table.Rows[li]["cas"] = ld_cas;
                        // The DataTable filter compares against a #...# date literal formatted to
                        // the second.
                        if (table.Select("cas=#" + ((DateTime)table.Rows[li]["cas"]).ToString("yyyy-MM-dd HH:mm:ss") + "# AND operace='a'").Length == 2)
                        {
                            continue;
                        } 
                    }                    
                    // A row equal in code and time to the last existing record is not inserted
                    // again.
                    if (lastKod == (int)table.Rows[li]["kod"] && ld_cas == (DateTime)table.Rows[li]["cas"])
                    {
                        continue;
                        /* Pro odchod domů C nesmazává v případě, kdy už se dostal do predchozího svatku*/
                    }                    
                    Dch_Casy.DbInsert(table.Rows[li]);
                }
            }
        }

        #endregion
        #region MAZÁNÍ
        /// <summary>
        /// Mazání dát z tabulky dch_casy na základě id
        /// </summary>
        /// <param name="id"></param>
        public static void DbDelete(long id)
        {
            // Linked photo blobs are deleted first, because both subqueries look up id_foto
            // through v_dch_casy by this id, which fails once the record is gone. info_blob rows
            // are limited to pouziti = id_foto_pouziti; info_blob2 rows are not.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id in (select id_foto from v_dch_casy where id=" + id.ToString() + ") AND pouziti = " + id_foto_pouziti.ToString());
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob2 WHERE id in(select id_foto from v_dch_casy where id = " + id.ToString() + ")");

            var podminka = "";
            var new_parms = default(ParametryPrikazu);
            string msql;
            // When the record exists, the delete matches its id plus the values just read;
            // otherwise it falls back to deleting by id alone. Neither path triggers ZmenaVCase.
            if (_upravPodminkuPodleId((int)id, ref podminka, ref new_parms))
            {
                msql = "delete from dch_casy where " + podminka;
                SqlPrikaz.ExecuteNonQuery(msql, true, new_parms);
            }
            else
            {
                msql = "delete from dch_casy where id=" + id.ToString();
                SqlPrikaz.ExecuteNonQuery(msql);
            }
        }


        /// <summary>
        /// Reads the record by id and builds a parameterised condition on id, os_cislo, cislo_pom,
        /// kod, cas and operace. c_pole1, c_pole2 and id_poz are added only when they hold values.
        /// Returns false, with an empty condition and null parameters, when no row has the id.
        /// </summary>
        private static bool _upravPodminkuPodleId(int id, ref string podminka, ref ParametryPrikazu new_par)
        {
            podminka = "";
            new_par = null;
            decimal os_cislo = 0;
            short cislo_pom = 0;
            int kod = 0;
            DateTime cas = DateTime.MinValue;
            string operace = null;
            string c_pole1 = null; string c_pole2 = null; int? id_poz = null;

            var pp = new ParametryPrikazu() { new VelmeZoInt32("id", id) };
            bool existuje = true;
            using (var reader = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom, kod, cas, operace, c_pole1, c_pole2, id_poz from dch_casy where id=@id", pp))
            {
                if (reader.Read())
                {
                    os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    // A NULL cislo_pom is read as -1.
                    cislo_pom = GetNullOrData.GetInt16(reader, 1, -1);
                    kod = GetNullOrData.GetInt32(reader, 2, 0);
                    cas = F_DateTime.String17ToDateTime(GetNullOrData.GetString(reader, 3, ""));
                    operace = GetNullOrData.GetString(reader, 4);
                    c_pole1 = GetNullOrData.GetString(reader, 5);
                    c_pole2 = GetNullOrData.GetString(reader, 6);
                    id_poz = GetNullOrData.GetInt32(reader, 7);
                }
                else
                {
                    existuje = false;
                }
            }

            if (existuje)
            {
                podminka = " id=@id and os_cislo=@os_cislo and cislo_pom=@cislo_pom and kod=@kod and cas=@cas and operace=@operace  ";                
                new_par = new ParametryPrikazu() { 
                    new VelmeZoInt32("id", id)
                    , new VelmeZoOsCislo("os_cislo", os_cislo)
                    , new VelmeZoCisloPom(cislo_pom)
                    , new VelmeZoInt32("kod", kod)
                    , new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(cas))
                    , new VelmeZo("operace", DbType.String, operace)
                };

                if (!string.IsNullOrEmpty(c_pole1))
                {
                    podminka += " and c_pole1=@c_pole1";
                    new_par.Add(new VelmeZoString("c_pole1", c_pole1));
                }

                if (!string.IsNullOrEmpty(c_pole2))
                {
                    podminka += " and c_pole2=@c_pole2";
                    new_par.Add(new VelmeZoString("c_pole2", c_pole2));
                }

                if (id_poz != null)
                {
                    podminka += " and id_poz=@id_poz";
                    new_par.Add(new VelmeZoInt32("id_poz", id_poz));
                }
            }
            return existuje;
        }

        /// <summary>
        /// Mazání docházkových záznamů pro jeden den, u daného zaměstnance
        /// </summary>
        /// <param name="adc_os_cislo">Osobní číslo</param>
        /// <param name="ash_cislo_pom">Číslo pomocného pracovního poměru</param>
        /// <param name="adt_den">Datum, ze kterého se vymažou záznamy</param>
        public static void DbDelete(decimal adc_os_cislo, short? ash_cislo_pom, DateTime adt_den)
        {
            // Covers the day from 00:00:00 to 23:59:59. Records with operace 'w' are kept, and
            // without cislo_pom every relation of the person is affected. No regeneration follows.
            DateTime ldt_od = adt_den.Date;
            DateTime ldt_do; ldt_do = ldt_od.AddHours(23); ldt_do = ldt_do.AddMinutes(59); ldt_do = ldt_do.AddSeconds(59);
            string msql = "delete from dch_casy where operace<>'w'" +
            " and os_cislo=" + adc_os_cislo.ToString() +
            " and cas between '" + F_DateTime.DateTimeToString17(ldt_od) + "' " +
            " and '" + F_DateTime.DateTimeToString17(ldt_do) + "'";
            if (ash_cislo_pom != null)
            {
                msql += " and cislo_pom=" + SqlPrikaz.ValueToString(ash_cislo_pom);
            }
            SqlPrikaz.ExecuteNonQuery(msql);
        }

        /// <summary>
        /// Mazání nepoužívaného záznamu o hlavním odchodu.
        /// Používá se v zápise do dch_casy pro ruční plánování.
        /// Nemaže se vždy! Podmínky viz implementace.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="datum_od"></param>
        /// <param name="datum_do"></param>
        public static void DbDeleteHO(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do, int? kod = null)
        {
            // With a standby code nothing is deleted. With no code or a work code, records whose
            // c_pole1 is 'gho' in the date range are deleted unless marked Deleted. Any other code
            // also deletes nothing.
            if (kod != null && new ParametryDochazky().IsKodPohot(kod.Value))
            {
                // Pohotovost pořád vyžaduje hlavní odchod s c_pole == 'gho'.
                return;
            }

            if (kod == null || new ParametryDochazky().IsKodPrac(kod.Value))
            {
                // Pro práci tu je také explicitní provázání hlavní odchod a práce pomocí id_poz.

                var msql = @"delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @od and @do and c_pole1='gho'
and (status is null or status<>'D')";
                // The range runs from midnight of datum_od to PosledniMinuta of datum_do's date.
                var pp = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(os_cislo),
                    new VelmeZoCisloPom(cislo_pom),
                    new VelmeZo("od", DbType.String, F_DateTime.DateTimeToString17(datum_od.Date)),
                    new VelmeZo("do", DbType.String, F_DateTime.DateTimeToString17(datum_do.Date.PosledniMinuta())),
                };
                SqlPrikaz.ExecuteNonQuery(msql, true, pp);
            }
        }

        /// <summary>
        /// Mazání docházkových záznamů pro jeden den, u daného zaměstnance
        /// </summary>
        public static void DbDelete(StrZam zam, decimal os_cislo, DateTime aod, DateTime ado, string prizn, long id_poz, short? cislo_pom = null)
        {
            string msql = "";
            // Without GenCastDne, every record of the person in the range is deleted; with it,
            // only records tied to id_poz.
            if (!zam.ParametryDochazky.GenCastDne)
            {
                msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() +
                " and cas between '" + F_DateTime.DateTimeToString15(aod) + "' " +
                " and '" + F_DateTime.DateTimeToString15(ado.PosledniMinuta()) + "'";

                if (cislo_pom != null)
                {
                    msql += " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom);
                }
            }
            else
            {
                msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() +
                " and cas between '" + F_DateTime.DateTimeToString15(aod) + "' " +
                " and '" + F_DateTime.DateTimeToString15(ado.PosledniMinuta()) + "'"+
                " and id_poz=" + SqlPrikaz.ValueToString(id_poz);
                if (cislo_pom != null)
                {
                    msql += " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom);
                }
            }
            SqlPrikaz.ExecuteNonQuery(msql);

            // Regenerates with the given relation, or with the one valid at aod when none was
            // given.
            if (cislo_pom != null)
            {
                Dch_Casy.ZmenaVCase(os_cislo, cislo_pom.Value, aod, true);
            }
            else
            {
                Dch_Casy.ZmenaVCase(os_cislo, aod, true);
            }
        }

        /// <summary>
        /// Mazat v dch_casy dané os.číslo, mesíc, operace JEN A.
        /// Neměním jako DbDelete(adc,-,-,-,-,-), protože by se muselo i pamatovat cislo_pom, které se
        /// většinou načítá před operací "r".
        /// </summary>
        public static void DbDelete(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado, bool jenA)
        {
            // Request id 0 selects the non-request branch with vcetneW false. jenA true then
            // deletes only operace 'a', and false deletes everything except 'w'.
            DbDelete(0, os_cislo, cislo_pom, aod, ado, jenA, false);
        }

        /// <summary>
        /// Maže podobně jako DbDelete, ale maže také nenavazující záznamy na začátku a konci intervalu.
        /// </summary>
        public static void DbDeleteZPozadavku(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado)
        {
            // The start is found by walking back from aod over non-departure points; one second is
            // then added, so the record at that start time is kept.
            DateTime ldt_odx = ZacatekProMazani(os_cislo, cislo_pom, aod, ado);
            ldt_odx = ldt_odx.AddSeconds(1);
            DateTime ldt_dny = aod.Date;            
            DateTime ldt_dox = KonecProMazani(os_cislo, cislo_pom, aod, ado);
            // Deletes operace 'a' records that are either untimed points between the adjusted
            // start and end, or timed duration records dated exactly at aod's midnight. Example:
            // with aod 8:00, untimed records at 7:00 and 7:30 directly before it, and a departure
            // at 6:00, the start is 7:00:01, so 7:30 is deleted and 7:00 is kept. No regeneration
            // follows.
            string msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
                        " and (((cas between '" + F_DateTime.DateTimeToString17(ldt_odx) + "' and '" + F_DateTime.DateTimeToString17(ldt_dox) + "') " +
                            " and (doba is null or doba=''))  or ((doba is not null and doba<>'') and (cas= '" + F_DateTime.DateTimeToString17(ldt_dny) + "')))" +
                        " and operace='a'";
            SqlPrikaz.ExecuteNonQuery(msql);
        }
        /// <summary>
        /// Marks a record instead of deleting it; no regeneration follows.
        /// </summary>
        public static void SetStatus(long id, Status status)
        {
            string query = "UPDATE dch_casy SET status = @status WHERE id = @id";
            var prms = new ParametryPrikazu
            {
                new VelmeZo("status", DbType.String, status.ToDBHodnota()),
                new VelmeZo("id", DbType.Int32, id),
            };

            SqlPrikaz.ExecuteNonQuery(query, ref prms, true);
        }

        public static int? GetIdKonceHO(decimal os_cislo, short cislo_pom, DateTime cas)
        {
            var pp = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("cas", F_DateTime.DateTimeToString17(cas)),
            };

            // Looks for a record with kod 2 and c_pole1 'gho' at exactly cas for this person and
            // relation.
            return SqlPrikaz.ExecuteScalar<int?>("select id, cas from v_dch_casy where os_cislo = @os_cislo and cislo_pom = @cislo_pom and kod = 2 and cas=@cas and c_pole1 = 'gho'", ref pp);
        }

        /// <summary>
        /// Walks untimed records at or before aod, newest first, keeping each time until the first
        /// departure code. Returns the earliest time in that run of non-departures, or aod when the
        /// newest record is a departure or none exists.
        /// </summary>
        public static DateTime ZacatekProMazani(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado)
        {
            DateTime ldt_odx = aod;
            ParametryDochazky lpar = new ParametryDochazky();
            string msql = "select kod, cas from v_dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
                     " and cas<='" + F_DateTime.DateTimeToString15(aod) + "' and (doba is null or doba='') order by cas desc";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(msql))
            {
                DateTime ldt = default(DateTime); ;
                while (reader.Read())
                {
                    int code = GetNullOrData.GetInt32(reader, 0, 0);
                    DateTime dt = GetNullOrData.GetDateTimeFromString17(reader, 1, default(DateTime));

                    if (lpar.IsKodOdchod(code))
                    {
                        break;
                    }                                        
                    ldt = dt;
                }
                if (ldt != default(DateTime))
                {
                    ldt_odx = ldt;
                }
                else
                {
                    ldt_odx = aod;
                }
            }
            return ldt_odx;
        }

        /// <summary>
        /// Mirror of ZacatekProMazani. It walks untimed records at or after ado in time order,
        /// continues only while they are departures, and returns the last of them. For example,
        /// with ado 16:00, departures at 16:05 and 16:10 and another code at 17:00, it returns
        /// 16:10; if the first record is not a departure, ado is returned.
        /// </summary>
        public static DateTime KonecProMazani(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado)
        {
            DateTime ldt_dox = ado;
            ParametryDochazky lpar = new ParametryDochazky();
            string msql = "select kod, cas from v_dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
                        " and cas>='" + F_DateTime.DateTimeToString15(ado) + "' and (doba is null or doba='') order by cas";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(msql))
            {
                DateTime ldt = default(DateTime); ;                
                while (reader.Read())
                {
                    int code = GetNullOrData.GetInt32(reader, 0, 0);
                    DateTime dt = GetNullOrData.GetDateTimeFromString17(reader, 1, default(DateTime));

                    if (!lpar.IsKodOdchod(code))
                    {
                        break;
                    }
                    
                    ldt = dt;
                }
                if (ldt != default(DateTime))
                {
                    ldt_dox = ldt;
                }
                else
                {
                    ldt_dox = ado;
                }
            }
            return ldt_dox;
        }

        public static void DbDelete(int id_pozadavku, decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado, bool jenA = false, bool vcetneW = false)
        {
            // A positive request id delegates to DbDeleteZPozadavku, which ignores jenA and
            // vcetneW and does not regenerate.
            if (id_pozadavku > 0)
            {
                Dch_Casy.DbDeleteZPozadavku(os_cislo, cislo_pom, aod, ado);
            }
            else
            {
                string lcPosledniMinuta = "";
                DateTime adox;
                adox = ado.PosledniMinuta();
                string msql = "";
                string c_pr = "";

                // Operation filter: jenA alone gives 'a'; jenA with vcetneW gives 'a' and 'w';
                // vcetneW alone gives 'w', 'r' and 'a'; neither gives everything except 'w'.
                if (jenA && vcetneW == false)
                {
                    c_pr = " and operace='a' ";
                }
                else if (jenA == true && vcetneW)
                {
                    c_pr = " and operace IN('a', 'w')";
                }
                else if (jenA == false && vcetneW)
                {
                    c_pr = " and operace IN ('w', 'r', 'a') ";
                }
                else if (jenA == false && vcetneW == false)
                {
                    c_pr = " and operace<>'w'";
                }
                // Records at aod that continue a shift started before aod are kept through id not
                // in. Records from the day after ado that close a shift started inside the range
                // are deleted too, through or id in. The operation filter applies to both parts.
                List<long> id_zazn_s_hrpromennou_od = GetIdsProNavazujiciSmenu(os_cislo, cislo_pom, aod);
                List<long> id_zazn_s_hrpromennou_do = GetIdsProNavazujiciSmenu(os_cislo, cislo_pom, ado.AddDays(1));
                if (id_zazn_s_hrpromennou_od.Count > 0)
                {
                    lcPosledniMinuta = string.Join(",", id_zazn_s_hrpromennou_od.ToArray());
                }

                // -1 keeps the NOT IN list non-empty when nothing continues.
                if (string.IsNullOrEmpty(lcPosledniMinuta))
                {
                    lcPosledniMinuta = "-1";
                }
                string in_do = "";
                if (id_zazn_s_hrpromennou_do.Count > 0)
                {
                    // This parenthesis closes the group opened before cas between. The final
                    // condition reads: person and relation and ((range and not continuing) or
                    // following ids) and operation.
                    in_do = " or id in(" + string.Join(",", id_zazn_s_hrpromennou_do.ToArray()) + "))";
                }
                else
                {
                    in_do = ")";
                }

                msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
                        " and ((cas between '" + F_DateTime.DateTimeToString17(aod) + "' and '" + F_DateTime.DateTimeToString17(adox) + "' and id not in(" + lcPosledniMinuta + ")) " +
                        in_do + " " + c_pr;

                SqlPrikaz.ExecuteNonQuery(msql);
                // Only aod's month is regenerated.
                Dch_Casy.ZmenaVCase(os_cislo, cislo_pom, aod, true);
            }

        }

        public static void DbDeleteStejnouMinutu(decimal os_cislo, short cislo_pom, DateTime cas, int? id_pozadavku = null)
        {
            var pp = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("cas", F_DateTime.DateTimeToString15(cas)),
            };

            string msql = "delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom ";
            if (id_pozadavku != null)
            {
                msql += " and id_poz=@id_poz";
                pp.Add(new VelmeZoInt32("id_poz", id_pozadavku));
            }            
            // Compares the first 15 characters of the stored cas with the 15 form of cas, so every
            // record whose cas starts with that prefix is deleted, optionally only for one
            // request.
            msql += " and " + SqlFunkce.Left("cas", 15) + "=@cas ";
            SqlPrikaz.ExecuteNonQuery(msql, true, pp);           
        }

        /// <summary>
        /// Finds the newest untimed record strictly before cas, in any status. Returns true and
        /// fills the outputs when one exists; otherwise all three stay null.
        /// </summary>
        public static bool PosledniIntervalovyPredCasem(decimal os_cislo,
                short cislo_pom,
                DateTime cas,
                out int? id_zazn, out int? kod_zazn, out DateTime? cas_zazn)
        {
            id_zazn = null;
            kod_zazn = null;
            cas_zazn = null;

            string msql = "select kod, id, cas from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas < @cas and (doba is null or doba='') order by cas desc";
            var prms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(cas)),
            };

            using (var reader = SqlPrikaz.ExecuteReader(msql, prms))
            {
                if (reader.Read())
                {
                    // A NULL kod or id is read as 0.
                    kod_zazn = (int?)GetNullOrData.GetInt16(reader, 0, 0);
                    id_zazn = GetNullOrData.GetInt32(reader, 1, 0);
                    cas_zazn = GetNullOrData.GetDateTimeFromString17(reader, 2, default(DateTime));
                }
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return kod_zazn != null;

        }

        /// <summary>
        /// Returns ids of records from datum onward that continue the interval open before datum.
        /// Nothing is returned when there is no earlier record, or when the last one is a departure
        /// not placed at PosledniMinuta of its day. A departure exactly at that last minute still
        /// lets the search run.
        /// </summary>
        public static List<long> GetIdsProNavazujiciSmenu(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            List<long> ret = new List<long>();
            int? id_posl, kod_posl;
            DateTime? cas_posl;

            if (PosledniIntervalovyPredCasem(os_cislo, cislo_pom, datum, out id_posl, out kod_posl, out cas_posl))
            {
                if (!(kod_posl == Globals.DchKody.KodOdchod && cas_posl.Value != cas_posl.Value.PosledniMinuta()))
                {
                    ret = IdsProPredchazejiciSmenu(os_cislo, cislo_pom, datum, kod_posl.Value, id_posl.Value, cas_posl.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects records from cas onward in time order. Departures are always taken. Another
        /// code is taken only if it comes less than a minute after the previously taken record, and
        /// the first one a minute or more later ends the scan.
        /// </summary>
        public static List<long> IdsProPredchazejiciSmenu(decimal os_cislo, short cislo_pom, DateTime cas, int kod_posl, int id_posl, DateTime cas_posl)
        {
            List<long> ids = new List<long>();

            string msql = "select kod, id, cas from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas >= @cas and (doba is null or doba='') order by cas asc";
            var prms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(cas)),
            };

            using (var reader = SqlPrikaz.ExecuteReader(msql, prms))
            {
                int kod = 0;
                long id = 0;
                DateTime cas_test = new DateTime();
                DateTime last_cas = cas_posl;
                while (reader.Read())
                {
                    kod = GetNullOrData.GetInt16(reader, 0, 0);
                    id = GetNullOrData.GetInt64(reader, 1, 0);
                    cas_test = GetNullOrData.GetDateTimeFromString15(reader, 2, default(DateTime));
                    if (kod != Globals.DchKody.KodOdchod) //jen deje odchody budem pouzivať
                    {
                        // Example: with cas_posl 22:00 on the previous day and records at 6:00
                        // (departure), 6:00 (other code) and 14:00 (other code), the scan takes
                        // both 6:00 records and stops at 14:00. A non-departure at 0:00 would stop
                        // it at once, being two hours after 22:00.
                        if ((cas_test - last_cas).TotalMinutes >= 1)
                        {
                            break;
                        }
                    }
                    ids.Add(id);
                    last_cas = cas_test;
                }
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return ids;
        }

        #endregion
        #region ZÁPIS
        /// <summary>
        /// Provede update dat v docházce
        /// </summary>
        /// <param name="str"></param>        
        public static void DbUpdate(Str_Dch_Casy str)
        {
            // Code 0 is refused before anything runs.
            if (str.Kod == 0)
            {
                throw new InvalidOperationException("Kód docházky nesmí být 0 při aktualizaci záznamu v docházce.");
            }

            PreDbUpdate(ref str);
            // Updates by id. os_cislo, cislo_pom, id_poz, n_pole1, status, id_foto and
            // hr_pruchody_id are not in the SET list and stay as stored.
            string msql = "update dch_casy set kod=@kod, prac_str=@prac_str, cas=@cas, operace=@operace, uzivatel=@uzivatel, doba=@doba, c_pole1=@c_pole1, c_pole2=@c_pole2, sazba=@sazba, castka=@castka, cas_zmeny=@cas_zmeny, poznamka=@poznamka, prestavka_rucni=@prestavka_rucni, ext_terminal=@ext_terminal where id=@id";
            ParametryPrikazu pp;
            ParametryPrikazu pp1 = new ParametryPrikazu();
            // kod is bound as Int16 here while DbInsert binds it as Int32, so codes must fit in a
            // short.
            pp1.Add(new VelmeZo("kod", DbType.Int16, (short)str.Kod));
            pp1.Add(new VelmeZo("prac_str", DbType.String, str.Prac_str));
            pp1.Add(new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(str.Cas)));
            pp1.Add(new VelmeZo("operace", DbType.String, str.Operace));
            pp1.Add(new VelmeZo("uzivatel", DbType.String, str.Uzivatel));
            pp1.Add(new VelmeZo("doba", DbType.String, (str.Doba.SafeTrim() == "") ? null : str.Doba.SafeTrim()));
            pp1.Add(new VelmeZo("c_pole1", DbType.String, str.C_pole1));
            pp1.Add(new VelmeZo("c_pole2", DbType.String, str.C_pole2));
            pp1.Add(new VelmeZo("sazba", DbType.Decimal, str.Sazba));
            pp1.Add(new VelmeZo("castka", DbType.Decimal, str.Castka));
            pp1.Add(new VelmeZo("cas_zmeny", DbType.String, F_DateTime.DateTimeToString15(str.Cas_zmeny)));
            pp1.Add(new VelmeZo("poznamka", DbType.String, str.Poznamka));
            pp1.Add(new VelmeZo("prestavka_rucni", DbType.String, str.PrestavkaRucniUrceniUPruchodu.OnlyEnumerationElseNull("a", "n")));
            pp1.Add(new VelmeZoString("ext_terminal", str.ExtTerminal));
            pp1.Add(new VelmeZo("id", DbType.Int32, str.Id));
            pp = pp1;
            SqlPrikaz.ExecuteNonQuery(msql, true, pp);

            // Regenerates the month of the record's new Cas for the person and relation given in
            // str.
            Dch_Casy.ZmenaVCase(str.Os_cislo, str.Cislo_pom, str.Cas, true);
        }

        /// <summary>
        /// Runs right before insert or update. It fills Prac_str only when empty, following the
        /// rules below, then stamps the user and change time and limits the note. Its
        /// NoticeExceptions abort the write before any SQL runs.
        /// </summary>
        public static void PreDbUpdate(ref Str_Dch_Casy str)
        {
            var dch_param = new ParametryDochazky();

            if (string.IsNullOrEmpty(str.Prac_str))
            {
                // Prac_str je u některých zákazníků stále NOT NULL i když by podle logiky neměla.
                if (ParametryDochazky.ZDROJ_OJ == "VYR_ZAKAZKY" && !dch_param.IsKodAbs(str.Kod))
                {
                    // With ZDROJ_OJ set to VYR_ZAKAZKY and a non-absence code, one customer's
                    // records with the configured ZapisSCKod code take Prac_pom.Get_rez_zakazka,
                    // throwing when it is empty. Otherwise Vyr_zakazky.ImplicitniPlatnyProjekt
                    // supplies the value.
                    string prac_str = string.Empty;
                    if (str.Kod.ToString() == Parametry.ParametrCti("ZapisSCKod") && Zakaznik.IsCurrent("JALRALIX PRAHA"))
                    {
                        prac_str = Prac_pom.Get_rez_zakazka(str.Os_cislo, str.Cislo_pom);
                        if (string.IsNullOrEmpty(prac_str))
                        {
                            throw new NoticeException($"Nelze uložit záznam o služební cestě do docházky, zaměstnanec s os. číslem: {str.Os_cislo} a číslem poměru: {str.Cislo_pom} nemá v prac. poměru vyplněnu režijní zakázku.");
                        }
                    }
                    else
                    {
                        prac_str = Vyr_zakazky.ImplicitniPlatnyProjekt(str.Os_cislo, str.Cas.Date);
                    }

                    // If no project was found, one customer gets the relation's Get_prac_str
                    // value. Everyone else needs Get_rez_zakazka, and a NoticeException is thrown
                    // when it is empty.
                    if (!string.IsNullOrEmpty(prac_str))
                    {
                        str.Prac_str = prac_str;
                    }
                    else
                    {
                        if (Zakaznik.IsCurrent("JALRALIX INVEST"))
                        {
                            str.Prac_str = Prac_pom.Get_prac_str(str.Os_cislo, str.Cislo_pom);
                        }
                        else
                        {
                            prac_str = Prac_pom.Get_rez_zakazka(str.Os_cislo, str.Cislo_pom);
                            if (string.IsNullOrEmpty(prac_str))
                            {
                                throw new NoticeException($"Nelze uložit záznam do docházky, zaměstnanec s os. číslem: {str.Os_cislo} a číslem poměru: {str.Cislo_pom} nemá v prac. poměru vyplněnu režijní zakázku.");
                            }
                            str.Prac_str = prac_str;
                        }
                    }
                }
                else
                {
                    Prac_pom lpp = new Prac_pom();
                    // Otherwise, a 'w' record dated after the last minute of Globals.AktObdobi's
                    // month, with ZDROJ_OJ other than VYR_ZAKAZKY, keeps Prac_str null. In all
                    // other cases one customer takes Get_rez_zakazka for the month's first day,
                    // throwing when it is empty, and the rest take Get_prac_str.
                    if (str.Operace == "w" && str.Cas > Globals.AktObdobi.PosledniDenMinuta() && ParametryDochazky.ZDROJ_OJ != "VYR_ZAKAZKY")
                    {
                        str.Prac_str = null;
                    }
                    else
                    {
                        if (Zakaznik.IsCurrent("JALRALIX PRAHA"))
                        {
                            str.Prac_str = Prac_pom.Get_rez_zakazka(str.Os_cislo, str.Cislo_pom, str.Cas.Date.PrvniDen());
                            if (string.IsNullOrEmpty(str.Prac_str))
                            {
                                throw new NoticeException($"Nelze uložit absenci do docházky, zaměstnanec s os. číslem: {str.Os_cislo} a číslem poměru: {str.Cislo_pom} nemá v prac. poměru vyplněnu režijní zakázku.");
                            }
                        }
                        else
                        {
                            str.Prac_str = Prac_pom.Get_prac_str(str.Os_cislo, str.Cislo_pom);
                        }
                    }
                }
            }

            // Every user name except the literal "import" is replaced by Globals.User, so callers
            // cannot set another user name.
            if (str.Uzivatel != "import")
            {
                str.Uzivatel = Globals.User;
            }

            // The change time is always set to now, overwriting any value the caller set.
            str.Cas_zmeny = DateTime.Now;

            if (str.Poznamka != null)
            {
                // Notes longer than 999 characters are cut to the first 999.
                str.Poznamka = str.Poznamka.Left(999);
            }
        }

        /// <summary>
        /// Vrací v reference den a čas max kode a vrací kod
        /// Reference je omezena jen na jednotky záznamy bez časového rozsahu
        /// </summary>
        public int GetMaxKodCas(decimal os_cislo, short cislo_pom, DateTime den, ref DateTime cas)
        {
            // Looks at untimed records from the first day of den's month up to the start of the
            // following day and returns the newest one's code, writing its time to cas. With no
            // such record it returns 0 and cas is the default. The person number comes from
            // Globals.OsCisloAktUser and cislo_pom from the argument.
            int ret = 0;
            cas = default(DateTime);
            DateTime kdy_od = new DateTime(den.Year, den.Month, 1, 0, 0, 0);
            DateTime kdy_do = den.NasledujiciDen();
            string msql = "select kod, cas from v_dch_casy where os_cislo=" + Globals.OsCisloAktUser.ToString() + " and cislo_pom=" +  cislo_pom.ToString() +
                        " and cas between '" + F_DateTime.DateTimeToString15(kdy_od) + "' and '" + F_DateTime.DateTimeToString15(kdy_do) + "' " +
                        " and (doba is null or doba='') " + " order by cas Desc";
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(msql);
                if (reader.Read())
                {
                    ret = GetNullOrData.GetInt32(reader, 0, 0);
                    cas = F_DateTime.String15ToDateTime(GetNullOrData.GetString(reader, 1));
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// UKLÁDÁNÍ CELÉHO DNE nebo čísti dle časových rozsahu Dne
        /// </summary>
        public static void DbInsert(decimal os_cislo, DateTime dateTime, List<StrKalendarDen> dny, string priznak)
        {
            // Inserts with no request id and the relation valid at dateTime.
            DbInsert(os_cislo, dateTime, dny, priznak, null, null);
        }

        public static void DbInsert(decimal os_cislo, DateTime dateTime, List<StrKalendarDen> dny, string priznak, int? id_pozadavku, short? cislo_pom = null)
        {
            // A missing relation is looked up with Platny_Pomer for dateTime.
            if (cislo_pom == null)
            {
                cislo_pom = Prac_pom.Platny_Pomer(os_cislo, dateTime);
            }

            // Each StrKalendarDen becomes its own record at the same dateTime, and each insert
            // runs ZmenaVCase.
            for (int i = 0; i < dny.Count; i++)
            {
                Str_Dch_Casy str = default(Str_Dch_Casy);
                str.Os_cislo = os_cislo;
                str.Cislo_pom = cislo_pom.Value;
                str.Kod = dny[i].Kod;
                // Doba comes from the text when present, otherwise from a non-zero decimal Hodiny
                // through DobaDecNaDobaString. With neither, the record is untimed.
                if (!string.IsNullOrEmpty(dny[i].Doba))
                {
                    str.Doba = dny[i].Doba;
                }
                else if (dny[i].Hodiny != 0m)
                {
                    str.Doba = F_DateTime.DobaDecNaDobaString(dny[i].Hodiny);
                }
                str.Cas = dateTime;
                str.Operace = priznak;
                // Planned ('w') work-code records get the relation's Prac_str for the first day of
                // the month before PreDbUpdate would pick one.
                if (priznak == "w" && string.IsNullOrEmpty(str.Prac_str) && new ParametryDochazky().IsKodPrac(str.Kod))
                    {
                    str.Prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom.Value, str.Cas.Date.PrvniDen());
                }

                str.IdPozadavku = id_pozadavku;

                // str is a fresh default for each day entry, so C_pole1 is always empty at this
                // point and planned records always get default c_pole1 and c_pole2 from
                // DochazkaFunkce.
                if (priznak == "w")
                {
                    if (str.C_pole1 == null || str.C_pole1 == "")
                    {
                        //Provede se jen pokud není vyplněno - u ruč.plánovaní se nevolá
                        DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(str.Os_cislo, str.Cislo_pom, str.Cas, ref str.C_pole1, ref str.C_pole2);
                    }
                }


                Dch_Casy.DbInsert(str);
            }
        }

        /// <summary>
        /// Maže podle os.čísla a data v dch_casy
        /// </summary>
        public static void DbDelete(decimal os_cislo, DateTime datum, short kod, string doba, string prizn)
        {
            // Deletes planned ('w') records of the person at exactly datum with that doba. A null
            // doba is bound as '' and so matches an empty doba, not NULL. A kod of 0 or less means
            // any code, and all relations are affected.
            string msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() +
                        " and cas = '" + F_DateTime.DateTimeToString17(datum) + "' " +
                        " and operace='w' " +
                        " and doba=@doba ";
            if (kod > 0)
            {
                msql += " and kod=" + kod.ToString();
            }
            var pp = new ParametryPrikazu
            {
                new VelmeZoString("doba", doba ?? ""),
            };
            SqlPrikaz.ExecuteNonQuery(msql, true, pp);

            // Regenerates with the relation valid at datum.
            Dch_Casy.ZmenaVCase(os_cislo, datum, true);
        }
        /// <summary>
        /// Maže podle os.čísla a data v dch_casy
        /// </summary>
        public static void DbDelete(decimal os_cislo, DateTime datum, short kod, short? cislo_pom = null)
        {
            string msql = "";
            // Without cislo_pom, all relations of the person at that exact time and code are
            // deleted.
            if (cislo_pom == null)
            {
                msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() +
                    " and cas = '" + F_DateTime.DateTimeToString17(datum) + "' " +
                      " and kod=" + kod.ToString();
            }
            else
            {
                msql = "delete from dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" +  SqlPrikaz.ValueToString(cislo_pom) +
                   " and cas = '" + F_DateTime.DateTimeToString17(datum) + "' " +
                     " and kod=" + kod.ToString();
            }

            SqlPrikaz.ExecuteNonQuery(msql);

            if (cislo_pom != null)
            {
                Dch_Casy.ZmenaVCase(os_cislo, cislo_pom.Value, datum, true);
            }
            else
            {
                Dch_Casy.ZmenaVCase(os_cislo, datum, true);
            }

        }

        public static void DbInsertZPozadavku(int id_pozadavku, decimal os_cislo, DateTime ldt_den, List<StrKalendarDen> dny, Funkce.StrDelkySmen smena)
        {
            // A relation of -1 or less from Platny_Pomer means none is valid, and nothing is
            // written.
            short lsh_cislo_pom = Prac_pom.Platny_Pomer(os_cislo, ldt_den);
            if (lsh_cislo_pom > -1)
            {
                Dch_Casy.DbInsertZPozadavku(id_pozadavku, os_cislo, lsh_cislo_pom, ldt_den, dny, smena);
            }
        }

        /// <summary>
        /// Metoda volaná při změně času směny - směna je side a před nebo po časování se směny.
        /// </summary>
        public static void UpravCas(decimal os_cislo, short cislo_pom, long id, int kod, DateTime ld_odchod_upr)
        {
            // Moves one record to ld_odchod_upr only if id, person, relation and code all match;
            // no regeneration follows.
            string lcs_odchod_upr = F_DateTime.DateTimeToString17(ld_odchod_upr);
            SqlPrikaz.ExecuteNonQuery("update dch_casy set cas=" + SqlPrikaz.ValueToString(lcs_odchod_upr) + " " +
                " where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                      " and id=" + SqlPrikaz.ValueToString(id) + " and kod=" + SqlPrikaz.ValueToString(kod));
        }

        public static void UpdateIdFoto(int id_foto, int id_dch_casy)
        {
            // Links a stored photo to a record; DbDelete(long) later removes the photo through
            // this column.
            string query = "update dch_casy set id_foto=@id_foto where id=@id_dch_casy";
            var prms = new ParametryPrikazu
            {
                new VelmeZo("id_foto", DbType.Int32, id_foto),
                new VelmeZo("id_dch_casy", DbType.Int32, id_dch_casy),
            };
            SqlPrikaz.ExecuteNonQuery(query, true, prms);
        }

        /// <summary>
        /// Ukladání celého dne nebo čísti dle časových rozsahu Dne - Ručního a harmonogramového plánování.
        /// </summary>
        public static void DbInsertZPozadavku(int id_pozadavku, decimal os_cislo, short? cislo_pom, DateTime ldt_den, List<StrKalendarDen> dny, Funkce.StrDelkySmen smena)
        {
            short? lsh_cislo_pom = null;
            // A given relation above -1 is used as is; otherwise the one valid on ldt_den is used.
            lsh_cislo_pom = cislo_pom != null && cislo_pom > -1 ? Convert.ToInt16(cislo_pom) : Prac_pom.Platny_Pomer(os_cislo, ldt_den);

            if (lsh_cislo_pom > -1)
            {
                

                // For one customer, the day entries are inserted directly as planned records, and
                // that call resolves the relation again from ldt_den.
                if (Zakaznik.IsCurrent("TELREVIA"))
                {
                    Dch_Casy.DbInsert(os_cislo, ldt_den, dny, "w", id_pozadavku);
                    return;
                }

                TDataSet tds_tmp = new TDataSet();
                // Summary for the day, of which only the first row's fond, odprac and absence are
                // used. With no rows or a NULL fond, nothing is written.
                TDataTable dt = Dochazka.GetSumaci(ldt_den, ldt_den.NasledujiciDen(), os_cislo, lsh_cislo_pom.Value, true, ref tds_tmp);
                if (dt.Rows.Count > 0 && !(dt.Rows[0]["fond"] == DBNull.Value))
                {
                    decimal fond = Convert.ToDecimal(dt.Rows[0]["fond"]);
                    decimal prac = Convert.ToDecimal(dt.Rows[0]["odprac"]);
                    decimal absence = Convert.ToDecimal(dt.Rows[0]["absence"]);

                    decimal absencePrac = prac + absence;
                    decimal plan = 0;
                    // plan sums Hodiny and is multiplied by 60 before the comparisons; for
                    // example, entries of 6 and 2 give 480.
                    for (int loi = 0; loi < dny.Count; loi++)
                    {
                        plan = plan + dny[loi].Hodiny;
                    }
                    plan = plan * 60;
                    DateTime spuste = ldt_den;
                    DateTime ukonci = ldt_den.PosledniMinuta();
                    // The deletion window is the whole day unless the shift has a positive start
                    // and length. Then it runs from smena.Datum plus Zacatek minutes for Delka
                    // hours; for example, Zacatek 360 and Delka 8 give 6:00 to 14:00.
                    if (smena.Zacatek != null && smena.Zacatek.Value > 0)
                    {
                        if (smena.Delka != null && smena.Delka.Value > 0)
                        {
                            spuste = smena.Datum.AddMinutes(smena.Zacatek.Value);
                            ukonci = smena.Datum.AddMinutes(smena.Zacatek.Value).AddHours((double)smena.Delka.Value);
                        }
                    }

                    // A plan that reaches the fond replaces the window. With a positive
                    // id_pozadavku, DbDelete goes to DbDeleteZPozadavku, so the two false flags
                    // have no effect there.
                    if (plan >= fond)
                    {
                        /*Zde se kompletně naplní den*/
                        DbDelete(id_pozadavku, os_cislo, lsh_cislo_pom.Value, spuste, ukonci, false, false);
                        DbInsert(os_cislo, ldt_den, dny, "w", id_pozadavku, lsh_cislo_pom);
                    }
                    else
                    {
                        // If existing work and absence plus the plan exceed the fond, the window
                        // is cleared and the plan inserted. Any earlier work or absence is then
                        // re-added by automatic completion for that day. Otherwise the plan is
                        // only added.
                        if (absencePrac + plan > fond)
                        {
                            DbDelete(id_pozadavku, os_cislo, lsh_cislo_pom.Value, spuste, ukonci, false, false);
                            DbInsert(os_cislo, ldt_den, dny, "w", id_pozadavku, lsh_cislo_pom);
                            if (absencePrac > 0)
                            {
                                /*Jsou tam absence či práce dle harmonogramu. Potřebuji je doplnit*/
                                StrZam zam = new StrZam();
                                DochazkaFunkce ldf_funkce = new DochazkaFunkce();
                                ldf_funkce.NaplnStrukturuStrZam(ldt_den.Date, os_cislo, lsh_cislo_pom.Value, ref zam);
                                Dochazka.AutDoplneniUlozit(zam, ldt_den, ldt_den, Dochazka.AutDoplneniNacist(zam, ldt_den, ldt_den), true, "w");
                            }
                        }
                        else
                        {
                            DbInsert(os_cislo, ldt_den, dny, "w", id_pozadavku, lsh_cislo_pom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every record of the request for the person across all relations, then reruns
        /// automatic completion on each affected day.
        /// </summary>
        public static void DbDelete(decimal os_cislo, int id_pozadavku)
        {
            var pp = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("id_poz", DbType.Int32, id_pozadavku),
            };

            List<DateTime> datumy = new List<DateTime>();
            // Dates must be collected before the delete, since they are read from the records
            // being removed. With DochazkaD4, no dates are gathered and no completion runs.
            if (!ParametryDochazky.DochazkaD4)
            {
                using (var reader = SqlPrikaz.ExecuteReader("select distinct cas from v_dch_casy where os_cislo=@os_cislo and id_poz=@id_poz " +
                                                         " and cas is not null", ref pp))
                {
                    while (reader.Read())
                    {
                        DateTime cas = F_DateTime.String17ToDateTime(reader.GetString(0)).Date;
                        if (!datumy.Contains(cas))
                        {
                            datumy.Add(cas);
                        }
                    }
                    reader.Close();
                }
            }

            SqlPrikaz.ExecuteNonQuery("delete from dch_casy " +
                                        " where os_cislo=@os_cislo " +
                                        " and id_poz=@id_poz ", ref pp, true);

            if (!ParametryDochazky.DochazkaD4)
            {
                if (datumy.Count > 0)
                {
                    DochazkaFunkce ldf_funkce = new DochazkaFunkce();
                    StrZam zam = new StrZam();
                    // Relation and employee data come from the first date and are reused for all
                    // dates; AutGenNe turns the completion off.
                    short lsh_cislo_pom = Prac_pom.Platny_Pomer(os_cislo, datumy[0]);
                    ldf_funkce.NaplnStrukturuStrZam(datumy[0], os_cislo, lsh_cislo_pom, ref zam);
                    if (!zam.ParametryDochazky.AutGenNe)
                    {
                        foreach (DateTime datum in datumy)
                        {
                            var dt = Dochazka.AutDoplneniNacist(zam, datum, datum);
                            Dochazka.AutDoplneniUlozit(zam, datum, datum, dt, true, "w");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a departure at the same minute with seconds set to 0, so 8:15:37 becomes
        /// 8:15:00. Only person, relation and operace are copied; PreDbUpdate supplies the rest and
        /// the new id is returned.
        /// </summary>
        public static int InsertKonecIntervalu(Dch_Casy.Str_Dch_Casy str_insert)
        {
            //Vložím konec intervalu
            DateTime cas_KI = new DateTime(
                str_insert.Cas.Year,
                str_insert.Cas.Month,
                str_insert.Cas.Day,
                str_insert.Cas.Hour,
                str_insert.Cas.Minute,
                0);

            return Dch_Casy.DbInsert(new Dch_Casy.Str_Dch_Casy
                     {
                         Kod = Globals.DchKody.KodOdchod,
                         Cas = cas_KI,
                         Os_cislo = str_insert.Os_cislo,
                         Cislo_pom = str_insert.Cislo_pom,
                         Operace = str_insert.Operace
                     });
        }

        /// <summary>
        /// Deletes only the request's planned ('w') records, across all relations, without
        /// automatic completion or regeneration.
        /// </summary>
        public static void DbDeleteBezDoplneni(decimal os_cislo, int id_pozadavku)
        {
            string msql = "delete from dch_casy " +
                        " where os_cislo=@os_cislo " +
                        " and id_poz=@id_poz " +
                        " and operace='w' ";

            var pp = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("id_poz", DbType.Int32, id_pozadavku),
            };

            SqlPrikaz.ExecuteNonQuery(msql, true, pp);
        }
        #endregion
        #endregion

        #region Ostatní metody

        /// <summary>
        /// Ukazuje, zda v daném dni existuje ručně zadaná služební cesta (bez vazby na požadavek).
        /// </summary>
        public static bool RucniSluzCestaExist(decimal os_cislo, short cislo_pom, DateTime den)
        {
            // The code comes from the ZapisSCKod parameter; if it does not parse as an int, the
            // answer is false without a query. Only records with no request link (id_poz null)
            // count, in any status.
            string kodSluzCesty = Parametry.ParametrCti("ZapisSCKod");
            int kod;
            bool existuje = false;
            if (int.TryParse(kodSluzCesty, out kod))
            {
                string msql = "select count(*) from v_dch_casy where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
                            " and cas between '" + F_DateTime.DateTimeToString17(den) + "' and '" + F_DateTime.DateTimeToString17(den.PosledniMinuta()) + "'" +
                            " and kod=" + SqlPrikaz.ValueToString(kod) + " and id_poz is null ";
                return SqlPrikaz.ExecuteScalarInt32(msql) > 0;
            }
            return existuje;
        }

        /// <summary>
        /// Builds new lists, so later changes to either object's lists do not affect the other.
        /// Each struct is rebuilt from the fields named in the initializer, and any other field is
        /// default in the copy. Both lists must be non-null.
        /// </summary>
        public object Clone()
        {
            return new Dch_Casy
            {
                NactenaOscisla = new List<decimal>(NactenaOscisla),
                ReturnedData = ReturnedData.Select(x => new Str_Dch_Casy
                {
                    Id = x.Id,
                    Os_cislo = x.Os_cislo,
                    Cislo_pom = x.Cislo_pom,
                    Kod = x.Kod,
                    Zkratka = x.Zkratka,
                    Prac_str = x.Prac_str,
                    Cas = x.Cas,
                    Doba = x.Doba,
                    DobaHod = x.DobaHod,
                    DobaMin = x.DobaMin,
                    C_pole1 = x.C_pole1,
                    C_pole2 = x.C_pole2,
                    N_pole1 = x.N_pole1,
                    Sazba = x.Sazba,
                    Castka = x.Castka,
                    Uzivatel = x.Uzivatel,
                    Cas_zmeny = x.Cas_zmeny,
                    Operace = x.Operace,
                    IdPozadavku = x.IdPozadavku,
                    Poznamka = x.Poznamka,
                    IdFoto = x.IdFoto,
                }).ToList(),
            };
        }

        /// <summary>
        /// Ukazuje, zda poslední nesmazaný záznam do daného času je absence nebo služební cesta.
        /// </summary>
        internal static bool OtevrenyIntervalAbsSluzCestyExist(decimal os_cislo, short cislo_pom, DateTime cas)
        {
            // Looks only at the newest live record at or before cas, timed or untimed, and returns
            // true when its code is an absence or business-trip code per ParametryDochazky. For
            // example, with an absence at 7:00 and a departure at 9:00, cas 10:00 gives false and
            // cas 8:00 gives true.
            var dch_param = new ParametryDochazky();
            string query = "select kod from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas <= @cas "
                                + "and (status IS NULL OR status <> '" + DchCasyExtensions.ToDBHodnota(Status.Deleted) + "') order by cas desc";

            var prms = new ParametryPrikazu
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("cas", F_DateTime.DateTimeToString17(cas)),
            };

            bool existuje = false;
            using (IDataReader reader = SqlPrikaz.ExecuteReader(query, ref prms))
            {
                if (reader.Read())
                {
                    int kod = GetNullOrData.GetInt32(reader, 0, 0);
                    if (dch_param.IsKodAbs(kod) || dch_param.IsKodSluzCesty(kod))
                    {
                        existuje = true;
                    }
                }
            }
            return existuje;
        }
        #endregion
        #endregion
        #endregion
    }
}
