/*
 * Builds DataTables for employee reports. KarierniPostup has static methods that each take a
 * personal number, run one parameterised query through SqlPrikaz.ExecuteReader and copy the reader
 * into a table whose columns are declared in code. The position and pay history methods also merge
 * back-to-back periods, add a duration text, and keep only the newest rows. DefSestavy_si012 and
 * DefSestavy_si013 derive from SestavaParent: each DataBind collects employees allowed by
 * Globals.RadkovePrava, aggregates them, and writes rows into the inherited Table using the column
 * names that its GetSloupce lists.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Sestavy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Manazer
{
    /// <summary>
    /// Holds only static query methods with no shared state, so each call opens and disposes its
    /// own reader.
    /// </summary>
    public class KarierniPostup
    {
        /// <summary>
        /// Left joins make an unknown os_cislo return an empty table. An employee with several
        /// vzdelani rows, or several jaz_znal rows for language 1, gets one row per combination.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static System.Data.DataTable Career_vzdelani(decimal os_cislo)
        {
            AlriDor.Data.ParametryPrikazu parPrikazu = new AlriDor.Data.ParametryPrikazu();
            parPrikazu.Add(new AlriDor.Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            string sql = "select vzd_stupen = v.stupen + ' - ' +sv.vyznam, " +
                " obor = v.obor, " +
                " v.tit, p.titul_za, " +
                " aj_uroven = jz.stupen, " +
                " datum_nastupu = p.datum_nastupu " +
                " from pracovnici p " +
                " left join vzdelani v on v.os_cislo = p.os_cislo " +
                " left join st_vzdel sv on sv.stupen = v.stupen " +
                " left join obory o on v.obor = o.obor " +
                " left outer join jaz_znal jz on p.os_cislo = jz.os_cislo and jz.jazyk = 1 " +
                " where p.os_cislo = @os_cislo";
            // Reader columns map by position: 0 level text, 1 field code, 2 and 3 the two title
            // parts that are merged into tituly, 4 language level code, 5 start date.
            DataTable tab = new DataTable();
            tab.Columns.Add("vzd_stupen", typeof(string));
            tab.Columns.Add("obor", typeof(string));
            tab.Columns.Add("tituly", typeof(string));
            tab.Columns.Add("aj_uroven", typeof(string));
            tab.Columns.Add("datum_nastupu", typeof(DateTime));
            using (IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parPrikazu))
            {
                while (dr.Read())
                {
                    DataRow row = tab.NewRow();
                    row["vzd_stupen"] = AlriDor.Data.GetNullOrData.GetString(dr, 0, "");
                    // A non-null field code is shown as the code, " - ", and the name returned by
                    // CisVzdelani.OborNazev. NULL gives an empty string instead of DBNull.
                    row["obor"] = dr[1] != System.DBNull.Value ? AlriDor.Data.GetNullOrData.GetString(dr, 1) + " - " + CisVzdelani.OborNazev(AlriDor.Data.GetNullOrData.GetString(dr, 1, "")) : "";
                    // Titles are joined with one space: tit "Ing." and titul_za "Ph.D." give "Ing.
                    // Ph.D.". A lone tit keeps its trailing space, and a lone titul_za has no
                    // leading one.
                    string p1 = (dr[2] != System.DBNull.Value) ? (dr[2].ToString().Trim() + " ") : "";
                    string p2 = (dr[3] != System.DBNull.Value) ? (dr[3].ToString().Trim()) : "";
                    row["tituly"] = p1 + p2;
                    // The language level code is followed by the name from
                    // CisJazyku.StupenZnalostiNazev. Without a language record the cell is an
                    // empty string.
                    row["aj_uroven"] = (dr[4] != System.DBNull.Value) ? AlriDor.Data.GetNullOrData.GetDbString(dr, 4)?.ToString() + " - " + CisJazyku.StupenZnalostiNazev((string)AlriDor.Data.GetNullOrData.GetDbString(dr, 4)) : "";
                    // A missing start date is stored as DateTime.MinValue, so the DateTime column
                    // never holds DBNull from this line.
                    row["datum_nastupu"] = AlriDor.Data.GetNullOrData.GetDateTime(dr, 5, System.DateTime.MinValue);
                    tab.Rows.Add(row);
                }
                dr.Close();
            }
            return tab;
        }

        /// <summary>
        /// Inner joins drop periods whose position or cost centre has no match. The query orders
        /// rows by platnost_od ascending, and the merge loop below depends on that order.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static System.Data.DataTable Career_postup(decimal os_cislo)
        {
            AlriDor.Data.ParametryPrikazu parPrikazu = new AlriDor.Data.ParametryPrikazu();
            parPrikazu.Add(new AlriDor.Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            string sql = "select pp.platnost_od, pp.platnost_do, /*pp.cislo_pom,*/ pm.id_pracmist, prac_misto = pm.naz_pracmist, s.nazev " +
                " from prac_postup pp, prac_mist pm, stred s " +
                " where pp.os_cislo = @os_cislo and pm.id_pracmist = pp.id_pracmist " +
                " and s.str = pp.prac_str " +
                " order by pp.platnost_od ";
            DataTable tab = new DataTable();
            tab.Columns.Add("platnost_od", typeof(DateTime));
            tab.Columns.Add("platnost_do", typeof(DateTime));
            tab.Columns.Add("cislo_pom", typeof(int));
            tab.Columns.Add("prac_misto", typeof(string));
            tab.Columns.Add("str_nazev", typeof(string));
            tab.Columns.Add("profese", typeof(string));
            tab.Columns.Add("doba", typeof(string));
            DataView tabDataView;
            int? iCisPom;
            PracMistAtrib PracMistAttr;

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parPrikazu))
            {
                while (dr.Read())
                {
                    DataRow row = tab.NewRow();
                    // Assumes every period has a start date, because .Value is taken on the result
                    // with no default.
                    DateTime platnostOd = GetNullOrData.GetDateTime(dr, 0).Value;
                    row["platnost_od"] = platnostOd;
                    // An open-ended period gets the current date and time as its end, so its
                    // duration runs up to now.
                    row["platnost_do"] = GetNullOrData.GetDateTime(dr, 1, System.DateTime.Now);
                    // Reader column 2 is pm.id_pracmist, because pp.cislo_pom is commented out of
                    // the select list. A NULL id leaves profese as DBNull.
                    iCisPom = AlriDor.Data.GetNullOrData.GetDbInt32(dr, 2) as int?;
                    if (iCisPom.HasValue)
                    {
                        // One PracMistAtrib is built per period for this single id and attribute
                        // 2, valid as of the period start. Its value becomes profese.
                        PracMistAttr = new PracMistAtrib(new List<int>() { iCisPom.Value }, new List<short>() { 2 }, dPlatDatum: platnostOd);
                        row["profese"] = PracMistAttr.HodnotaAtributu(iCisPom.Value, 2);
                    }
                    row["prac_misto"] = GetNullOrData.GetDbString(dr, 3);
                    row["str_nazev"] = GetNullOrData.GetDbString(dr, 4);
                    // doba starts empty so that rows skipped by the duration step below still hold
                    // a string.
                    row["doba"] = "";
                    tab.Rows.Add(row);
                }
                dr.Close();
                // Merges neighbouring periods, which are in ascending start order. previousRow is
                // the last row kept. A row is folded into it when profese, position and centre
                // match and the next period starts the day after the previous one ends. Example:
                // first to last of one month, then the first of the next month onward, become one
                // row covering both.
                if (tab.Rows.Count > 0)
                {
                    DataRow previousRow = tab.Rows[0];
                    for (int i = 1; i < tab.Rows.Count; i++)
                    {
                        DataRow currentRow = tab.Rows[i];
                        // object.Equals is used, so two DBNull profese values count as equal, and
                        // string values must match exactly.
                        if (previousRow["profese"].Equals(currentRow["profese"]) && previousRow["prac_misto"].Equals(currentRow["prac_misto"]) && previousRow["str_nazev"].Equals(currentRow["str_nazev"]))
                        {
                            DateTime previousPlatnostDo = (DateTime)previousRow["platnost_do"];
                            previousPlatnostDo = previousPlatnostDo.AddDays(1);
                            // tyto okresy NA SEBE NAVAZUJÍ
                            if (previousPlatnostDo.Equals((DateTime)currentRow["platnost_od"]))
                            { // SPOJI SE V JEDEN ZÁZNAM
                                previousRow["platnost_do"] = currentRow["platnost_do"];
                                // The row was added and never accepted, so Delete removes it from
                                // Rows at once and the next row moves into index i.
                                currentRow.Delete();
                                i--;// aby v dalším cyklu došlo k porovnání pokračujícího okresu s tím prvním.
                            } else
                            { // Nespojí se
                                previousRow = currentRow;
                            }
                        }
                        else
                        {
                            previousRow = currentRow;
                        }
                    }
                    // Runs over the merged rows only, because deleted rows are already gone from
                    // the collection.
                    foreach (DataRow row in tab.Rows)
                    {
                        DateTime platnostOd = (DateTime)row["platnost_od"];
                        DateTime platnostDo = (DateTime)row["platnost_do"];
                        // An end date on the last day of its month is moved to the first day of
                        // the next month before the month count. For example, an end on the 30th
                        // of a 30-day month becomes the 1st of the following month.
                        if (DateTime.DaysInMonth(platnostDo.Year, platnostDo.Month).Equals(platnostDo.Day))
                        {
                            platnostDo = platnostDo.AddDays(1);
                        }
                        // doba is filled when the start is before the adjusted end or lies in the
                        // past. A future period whose start is not before its end keeps the empty
                        // text.
                        if (platnostOd < platnostDo || platnostOd < DateTime.Now)
                        {
                            row["doba"] = F_DateTime.ToStringRokyMesice(F_DateTime.MonthsAfter(platnostOd, platnostDo));
                        }
                    }
                }
            }
            // The view sorts the merged rows newest first. ToTable makes a sorted copy from which
            // the first five rows are taken.
            tabDataView = tab.AsDataView();
            tabDataView.Sort = "platnost_od desc";
            // CopyToDataTable throws on an empty sequence, so an employee without periods gets the
            // empty, unsorted table with its columns.
            if (tab.Rows != null && tab.Rows.Count > 0)
            {
                // stringový popis posledních 5 ks pracovních pomérů
                tab = tabDataView.ToTable().Rows.Cast<DataRow>().Take(5).CopyToDataTable();
            }
            return tab;
        }

        /// <summary>
        /// Pay history per period, merged, given durations and cut to the newest three rows in the
        /// same way as Career_postup, but from prac_postup alone.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static System.Data.DataTable Career_odmena(decimal os_cislo)
        {
            ParametryPrikazu parPrikazu = new ParametryPrikazu();
            parPrikazu.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            // rocni is computed in SQL as twelve times tarif plus os_hodn: tarif 20000 and os_hodn
            // 3000 give 276000. If either part is NULL, the sum is NULL and is read as 0 below.
            string sql = "select pp.platnost_od, pp.platnost_do, pp.tarif, pp.os_hodn, rocni = (pp.tarif + pp.os_hodn)*12," +
                "pp.hod_uvazek " +
                " from prac_postup pp " +
                " where os_cislo = @os_cislo order by pp.platnost_od";
            DataTable tab = new DataTable();
            tab.Columns.Add("platnost_od", typeof(DateTime));
            tab.Columns.Add("platnost_do", typeof(DateTime));
            tab.Columns.Add("tarif", typeof(decimal));
            tab.Columns.Add("os_hodn", typeof(decimal));
            tab.Columns.Add("rocni", typeof(decimal));
            tab.Columns.Add("uvazek", typeof(decimal));
            tab.Columns.Add("doba", typeof(string));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parPrikazu))
            {
                while (dr.Read())
                {
                    DataRow row = tab.NewRow();
                    // Unlike Career_postup, a missing start becomes DateTime.MinValue instead of
                    // failing.
                    row["platnost_od"] = GetNullOrData.GetDateTime(dr, 0, DateTime.MinValue);
                    row["platnost_do"] = GetNullOrData.GetDateTime(dr, 1, DateTime.Now);
                    // NULL amounts and workload become 0, so a NULL and a zero value compare as
                    // equal during the merge.
                    row["tarif"] = GetNullOrData.GetDecimal(dr, 2, 0);
                    row["os_hodn"] = GetNullOrData.GetDecimal(dr, 3, 0);
                    row["rocni"] = GetNullOrData.GetDecimal(dr, 4, 0);
                    row["uvazek"] = GetNullOrData.GetDecimal(dr, 5, 0);
                    row["doba"] = "";
                    tab.Rows.Add(row);
                }
                dr.Close();
                if (tab.Rows.Count > 0)
                {
                    DataRow previousRow = tab.Rows[0];
                    for (int i = 1; i < tab.Rows.Count; i++)
                    {
                        DataRow currentRow = tab.Rows[i];
                        // rocni is not compared, because for non-null inputs it follows from tarif
                        // and os_hodn, which are compared.
                        if (previousRow["tarif"].Equals(currentRow["tarif"]) && previousRow["os_hodn"].Equals(currentRow["os_hodn"]) && previousRow["uvazek"].Equals(currentRow["uvazek"]))
                        {
                            DateTime previousPlatnostDo = (DateTime)previousRow["platnost_do"];
                            previousPlatnostDo = previousPlatnostDo.AddDays(1);
                            // tyto okresy NA SEBE NAVAZUJÍ
                            if (previousPlatnostDo.Equals((DateTime)currentRow["platnost_od"]))
                            { // SPOJI SE V JEDEN ZÁZNAM
                                previousRow["platnost_do"] = currentRow["platnost_do"];
                                // Same removal as in Career_postup: the added row leaves Rows
                                // immediately, so the index is stepped back.
                                currentRow.Delete();
                                i--;// aby v dalším cyklu došlo k porovnání pokračujícího okresu s tím prvním.
                            } else
                            { // Nespojí se
                                previousRow = currentRow;
                            }
                        }
                        else
                        {
                            previousRow = currentRow;
                        }
                    }
                    foreach (DataRow row in tab.Rows)
                    {
                        DateTime platnostOd = (DateTime)row["platnost_od"];
                        DateTime platnostDo = (DateTime)row["platnost_do"];
                        if (DateTime.DaysInMonth(platnostDo.Year, platnostDo.Month).Equals(platnostDo.Day))
                        {
                            platnostDo = platnostDo.AddDays(1);
                        }
                        if (platnostOd < platnostDo || platnostOd < DateTime.Now)
                        {
                            row["doba"] = F_DateTime.ToStringRokyMesice(F_DateTime.MonthsAfter(platnostOd, platnostDo));
                        }
                    }
                }
            }
            DataView tabDataView = tab.AsDataView();
            tabDataView.Sort = "platnost_od desc";
            // Each ToTable call builds a new sorted copy. The count check only keeps
            // CopyToDataTable away from an empty sequence.
            if (tabDataView.ToTable().Rows != null && tabDataView.ToTable().Rows.Count > 0)
            {
                // stringový popis posledních 3 ks pracovních pomérů
                tab = tabDataView.ToTable().Rows.Cast<DataRow>().Take(3).CopyToDataTable();
            }
            return tab;
        }

        /// <summary>
        /// Reads finished evaluation items (sta_edt = 2) newest period first, and folds them into
        /// one row per action plan name, keeping at most three names.
        /// </summary>
        public static System.Data.DataTable Career_hodnoceni(decimal os_cislo)
        {
            AlriDor.Data.ParametryPrikazu parPrikazu = new AlriDor.Data.ParametryPrikazu();
            parPrikazu.Add(new AlriDor.Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            string sql = " select hap.nazev,hh.obdobi_od,hh.obdobi_do, hs.pozadavek, ss.popis_stupne " +
                " from hz_hod_hla hh, hz_hod_slo hs, hz_cis_stupne_slo ss, hz_akce_plan hap " +
                " where hh.os_cislo = @os_cislo " +
                " and hs.idp = hh.id " +
                " and hh.id_ha = hap.id " +
                " and hs.hodnoceni = ss.id_stupne_slo " +
                " and hs.sta_edt = 2 " +
                " order by hh.obdobi_od desc ";
            DataTable tab = new DataTable();
            tab.Columns.Add("rok", typeof(int));
            tab.Columns.Add("nazev", typeof(string));
            tab.Columns.Add("Tstupen", typeof(string));
            tab.Columns.Add("Pstupen", typeof(string));
            using (IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parPrikazu))
            {
                while (dr.Read())
                {
                    // The casts assume name, period start, requirement and grade text are all
                    // present in every row.
                    string nazev = (string)AlriDor.Data.GetNullOrData.GetDbString(dr, 0);
                    DateTime obdobi_od = (DateTime)AlriDor.Data.GetNullOrData.GetDbDateTime(dr, 1);
                    int rok         = obdobi_od.Year;
                    int pozadavek   = (int)AlriDor.Data.GetNullOrData.GetDbInt32(dr, 3);
                    var popis_stupne = (string)AlriDor.Data.GetNullOrData.GetDbString(dr, 4);
                    // Looks up an existing row by name through a DataTable.Select filter, with
                    // nazev rendered by SqlPrikaz.ValueToString. No match gives an empty array.
                    var rowFind = tab.Select("nazev = " + AlriDor.Data.SqlPrikaz.ValueToString(nazev));
                    DataRow rowNew;
                    if (rowFind == null || rowFind.GetLength(0) == 0)
                    {
                        // Rows.Add with no values appends a row with default cells, which are then
                        // set below.
                        rowNew = tab.Rows.Add();
                    }
                    else
                    {
                        rowNew = rowFind[0];
                    }
                    // For a repeated name, rok is rewritten by each later row. With the descending
                    // order, the last write comes from the earliest period of that name.
                    rowNew["rok"] = rok;
                    rowNew["nazev"] = nazev;
                    // Requirement 1 sets Pstupen and 2 sets Tstupen, each overwritten by later
                    // rows of the same name. Any other value sets only rok and nazev.
                    switch (pozadavek)
                    {
                        case 1:
                            rowNew["Pstupen"] = popis_stupne;
                            break;
                        case 2:
                            rowNew["Tstupen"] = popis_stupne;
                            break;
                    }
                }
                // The first three rows are kept in the order their names first appeared, which
                // follows the descending obdobi_od.
                if (tab.Rows != null && tab.Rows.Count > 0)
                {
                    // stringový popis posledních 3 ks hodnocení
                    tab = tab.Rows.Cast<DataRow>().Take(3).CopyToDataTable();
                }
                return tab;
            }
        }
    }
}

namespace AlriDor.Manazer
{
    /// <summary>
    /// Education report: employees active today, grouped by their highest education level, with
    /// head counts and average ages overall and per category kind.
    /// </summary>
    public class DefSestavy_si012 : SestavaParent
    {
        /// <summary>
        /// One employee as used by DataBind. druhKateg and maxStupenVzdel are trimmed codes, and
        /// both are "" when no value was found.
        /// </summary>
        private struct ZamVekVzdel
        {
            public decimal osCislo;
            public int vek;
            public string druhKateg;
            public string maxStupenVzdel;
        }

        /// <summary>
        /// Collects the employees still active today that the row rights allow. The person is
        /// checked first, then the relationship Prac_pom.Platny_Pomer finds valid today. Anyone
        /// without such a relationship is left out.
        /// </summary>
        private List<ZamVekVzdel> VzdelaniZam()
        {
            RadkovePrava rPrava = Globals.RadkovePrava;
            List<ZamVekVzdel> result = new List<ZamVekVzdel>();
            // Exit date must be after today or NULL, so someone whose exit date is today is
            // excluded.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, rodne_cislo from pracovnici where datum_vystupu > " + ((TDate)TDate.Today).ToDbString() + " or datum_vystupu is null"))
            {
                while (reader.Read())
                {
                    decimal osCislo = reader.GetDecimal(0);
                    if (rPrava.OsCislo(osCislo))
                    {
                        string rc = GetNullOrData.GetString(reader, 1);
                        short cisPom;
                        string pPomer;
                        string kmenStr;
                        if (Prac_pom.Platny_Pomer(osCislo, System.DateTime.Today, out cisPom, out pPomer, out kmenStr))
                        {
                            if (rPrava.OsCislo(osCislo, cisPom, false))
                            {
                                // Age is computed from rodne_cislo as of today by
                                // F_RodneCislo.Vek.
                                int vek = F_RodneCislo.Vek(rc, (DateTime)TDate.Today);
                                // Two extra queries run per employee: the category kind of the
                                // current relationship, and max(stupen) over the education rows,
                                // i.e. the greatest code in the database's ordering of that
                                // column. Each returns "" when nothing is found.
                                string druhKateg = SqlPrikaz.ExecuteScalarString(@"SELECT p_kateg.druh_kat FROM p_kateg, prac_pom WHERE prac_pom.os_cislo = " + osCislo.ToString() + " AND prac_pom.cislo_pom = " + cisPom.ToString() + " AND prac_pom.prac_kateg = p_kateg.cis_kat", "").Trim();
                                string maxStupenVzdel = SqlPrikaz.ExecuteScalarString("select max(stupen) from vzdelani where os_cislo = " + osCislo.ToString(), "").Trim();
                                result.Add(new ZamVekVzdel()
                                {
                                    osCislo = osCislo,
                                    vek = vek,
                                    druhKateg = druhKateg,
                                    maxStupenVzdel = maxStupenVzdel
                                });
                            }
                        }
                    }
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Parameterless entry for data binding. It passes a fresh RetrieveArgs to the inherited
        /// Retrieve, and this DataBind ignores its args.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public System.Data.DataTable Retrieve()
        {
            return Retrieve(new RetrieveArgs());
        }

        protected override System.Data.DataTable DataBind(RetrieveArgs args)
        {
            var vek_vzdelani = VzdelaniZam();
            // distinct applies to the stupen and vyznam pair, so a stupen listed with two meanings
            // yields two rows counting the same employees.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select distinct stupen, vyznam from st_vzdel order by stupen"))
            {
                while (reader.Read())
                {
                    // Trimmed so it matches the trimmed maxStupenVzdel. Levels with no matching
                    // employee produce no row, and employees whose level is missing from st_vzdel
                    // appear in no row here.
                    string stupen = GetNullOrData.GetString(reader, 0, "").Trim();
                    string vyznam = GetNullOrData.GetString(reader, 1, "").Trim();
                    var seznamZam = vek_vzdelani.FindAll(z => z.maxStupenVzdel == stupen);
                    if (seznamZam.Count > 0)
                    {
                        int zamPocet = 0;
                        int zamVekSuma = 0;
                        int thpPocet = 0;
                        int thpVekSuma = 0;
                        int delPocet = 0;
                        int delVekSuma = 0;
                        int ostPocet = 0;
                        int ostVekSuma = 0;
                        foreach (var z in seznamZam)
                        {
                            zamPocet += 1;
                            zamVekSuma += z.vek;
                            // Kind "t" counts as thp and "d" as del. Every other value, ""
                            // included, goes to ost, so the three group counts add up to
                            // zam_pocet.
                            switch (z.druhKateg)
                            {
                                case "t":
                                    thpPocet += 1;
                                    thpVekSuma += z.vek;
                                    break;
                                case "d":
                                    delPocet += 1;
                                    delVekSuma += z.vek;
                                    break;
                                default:
                                    ostPocet += 1;
                                    ostVekSuma += z.vek;
                                    break;
                            }
                        }
                        var row = Table.NewRow();
                        row["stup_vzdel"] = stupen + " - " + vyznam;
                        row["zam_pocet"] = zamPocet;
                        // Averages use decimal division: ages 30, 41 and 50 give 121 / 3 =
                        // 40.333…. A group with no members gets 0 instead of dividing by zero.
                        row["zam_vek"] = zamPocet > 0 ? (decimal)zamVekSuma / (decimal)zamPocet : 0;
                        row["thp_pocet"] = thpPocet;
                        row["thp_vek"] = thpPocet > 0 ? (decimal)thpVekSuma / (decimal)thpPocet : 0;
                        row["del_pocet"] = delPocet;
                        row["del_vek"] = delPocet > 0 ? (decimal)delVekSuma / (decimal)delPocet : 0;
                        row["ost_pocet"] = ostPocet;
                        row["ost_vek"] = ostPocet > 0 ? (decimal)ostVekSuma / (decimal)ostPocet : 0;
                        Table.Rows.Add(row);
                    }
                }
                reader.Close();
            }
            // Employees with no education record get a separate row after the levels, marked with
            // the fixed label text.
            var bez = vek_vzdelani.FindAll(z => z.maxStupenVzdel == "");
            if (bez.Count > 0)
            {
                int zamPocet = 0;
                int zamVekSuma = 0;
                int thpPocet = 0;
                int thpVekSuma = 0;
                int delPocet = 0;
                int delVekSuma = 0;
                int ostPocet = 0;
                int ostVekSuma = 0;
                foreach (var z in bez)
                {
                    zamPocet += 1;
                    zamVekSuma += z.vek;
                    // This switch has an explicit "o" case and no default, so kinds other than t,
                    // d and o add only to zam_pocet. Here the group counts can sum to less than
                    // the total.
                    switch (z.druhKateg)
                    {
                        case "t":
                            thpPocet += 1;
                            thpVekSuma += z.vek;
                            break;
                        case "d":
                            delPocet += 1;
                            delVekSuma += z.vek;
                            break;
                        case "o":
                            ostPocet += 1;
                            ostVekSuma += z.vek;
                            break;
                    }
                }
                {
                    var row = Table.NewRow();
                    row["stup_vzdel"] = "[%Nevyplněno%]";
                    row["zam_pocet"] = zamPocet;
                    row["zam_vek"] = zamPocet > 0 ? (decimal)zamVekSuma / (decimal)zamPocet : 0;
                    row["thp_pocet"] = thpPocet;
                    row["thp_vek"] = thpPocet > 0 ? (decimal)thpVekSuma / (decimal)thpPocet : 0;
                    row["del_pocet"] = delPocet;
                    row["del_vek"] = delPocet > 0 ? (decimal)delVekSuma / (decimal)delPocet : 0;
                    row["ost_pocet"] = ostPocet;
                    row["ost_vek"] = ostPocet > 0 ? (decimal)ostVekSuma / (decimal)ostPocet : 0;
                    Table.Rows.Add(row);
                }
            }

            return Table;
        }

        /// <summary>
        /// Declares the output columns. Names must match the keys DataBind writes; counts are int
        /// and averages decimal.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sl = new SestavaSloupce();
            sl.Add("stup_vzdel", typeof(string));
            sl.Add("zam_pocet", typeof(int));
            sl.Add("zam_vek", typeof(decimal));
            sl.Add("thp_pocet", typeof(int));
            sl.Add("thp_vek", typeof(decimal));
            sl.Add("del_pocet", typeof(int));
            sl.Add("del_vek", typeof(decimal));
            sl.Add("ost_pocet", typeof(int));
            sl.Add("ost_vek", typeof(decimal));
            return sl;
        }
    }
}

namespace AlriDor.Manazer
{
    /// <summary>
    /// Turnover report: for each work category, employees active in a month range with their hires,
    /// exits and both, as counts and shares of the category, followed by a total row.
    /// </summary>
    public class DefSestavy_si013 : SestavaParent
    {
        /// <summary>
        /// Maps binding parameters to RetrieveArgs. OAB1 keeps only employees with no days out of
        /// state, OAB2 keeps only relationships of type "1", and OAS0 and OAS1 are comma-separated
        /// company ids and centre codes.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(string dat_od, string dat_do, bool bez_mimo_stavu, bool jen_hlavni_pomery, string podniky, string strediska)
        {
            RetrieveArgs args = new RetrieveArgs()
            {
                OdObdobi = dat_od,
                DoObdobi = dat_do,
                OAB1 = bez_mimo_stavu,
                OAB2 = jen_hlavni_pomery,
                OAS0 = podniky,
                OAS1 = strediska
            };
            return Retrieve(args);
        }

        /// <summary>
        /// One counted employee: category number, and whether the entry or exit date falls inside
        /// the report range.
        /// </summary>
        private struct strucZam
        {
            public decimal osCislo;
            public short cisKat;
            public bool nastup;
            public bool vystup;

            public strucZam(decimal osCislo, short cisKat, bool nastup, bool vystup)
            {
                this.osCislo = osCislo;
                this.cisKat = cisKat;
                this.nastup = nastup;
                this.vystup = vystup;
            }
        }

        protected override System.Data.DataTable DataBind(RetrieveArgs args)
        {
            RadkovePrava rPrava = Globals.RadkovePrava;

            // Both bounds are parsed from month-year text. datDo is then replaced by PosledniDen()
            // of its parsed value.
            DateTime datOd = F_DateTime.ZTextuMesicARok(args.OdObdobi);
            DateTime datDo = F_DateTime.ZTextuMesicARok(args.DoObdobi);
            datDo = datDo.PosledniDen();

            List<strucZam> vsechnyZam = new List<strucZam>();
            // Seznam podniků
            var lPodniky = new List<int>();
            // Seznam stredisek
            var lStrediska = new List<string>();
            // Selects people whose employment overlaps the range: entry on or before its end, and
            // exit on or after its start or NULL.
            string sqlVsechnyZam = "SELECT z.os_cislo, z.datum_nastupu, z.datum_vystupu FROM pracovnici z WHERE z.datum_nastupu <= @dat_do AND (z.datum_vystupu >= @dat_od OR z.datum_vystupu IS NULL)";
            if (!string.IsNullOrEmpty(args.OAS0))
            {   // Podnik      
                // Pieces that do not parse as int are dropped. If none parse, the IN clause is
                // still added, with an empty list.
                string[] aPodniky = args.OAS0.Split(',');
                int id_podniku;
                foreach (string podnik in aPodniky)
                {
                    if (int.TryParse(podnik, out id_podniku))
                    {
                        lPodniky.Add(id_podniku);
                    }
                }
                sqlVsechnyZam += " AND z.id_podniku IN (@podniky)";
            }
            if (!string.IsNullOrEmpty(args.OAS1))
            {   // Středisko      
                string[] aStrediska = args.OAS1.Split(',');
                foreach (string str in aStrediska)
                {
                    // Centre codes are trimmed and apostrophes are removed before they go into the
                    // list parameter.
                    lStrediska.Add(str.Trim().Replace("'", ""));
                }
                sqlVsechnyZam += " AND z.kmen_str IN (@strediska)";
            }
            ParametryPrikazu parPrikazu = new ParametryPrikazu();
            parPrikazu.Add(new VelmeZo("dat_od", System.Data.DbType.DateTime, datOd));
            parPrikazu.Add(new VelmeZo("dat_do", System.Data.DbType.DateTime, datDo));
            // Both list parameters are always added, even when their IN clause was not appended.
            parPrikazu.Add(new VelmeZo("podniky", System.Data.DbType.Int32, lPodniky));
            parPrikazu.Add(new VelmeZo("strediska", System.Data.DbType.String, lStrediska));
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlVsechnyZam, ref parPrikazu))
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        decimal osCislo = reader.GetDecimal(0);
                        if (rPrava.OsCislo(osCislo))
                        {
                            short cisPom;
                            string typPom, kmenStr;
                            // The relationship, and so the category, is the one
                            // Prac_pom.Platny_Pomer finds for today, not for the report range.
                            // Only people with a relationship valid today pass.
                            if (Prac_pom.Platny_Pomer(osCislo, System.DateTime.Today, out cisPom, out typPom, out kmenStr))
                            {				// VYBEREME JEN HLAVNÍ
                                if (!args.OAB2 || typPom == "1")
                                {
                                    if (rPrava.OsCislo(osCislo, cisPom, false))
                                    {
                                        // dny mimo stav v daném období
                                        if (!args.OAB1 || Dny_Mimo.Get(osCislo, cisPom, datOd, datDo) <= 0)
                                        {
                                            // Category of that relationship. Int16.MinValue marks
                                            // a relationship that was not found, and such
                                            // employees are skipped.
                                            short cisKat = SqlPrikaz.ExecuteScalarInt16("select prac_kateg from prac_pom where os_cislo = " + osCislo.ToString() + " and cislo_pom = " + cisPom.ToString(), System.Int16.MinValue);
                                            if (cisKat != System.Int16.MinValue)
                                            {		// pracovní poměr nalezen
                                                // A missing entry date becomes MinValue and a
                                                // missing exit becomes MaxValue, so neither can fall
                                                // inside the range. Both bounds are inclusive: an
                                                // entry in the middle of a three-month range sets
                                                // nastup.
                                                DateTime datNast = GetNullOrData.GetDateTime(reader, 1, System.DateTime.MinValue);
                                                DateTime datVyst = GetNullOrData.GetDateTime(reader, 2, System.DateTime.MaxValue);
                                                bool nastupi = (datNast >= datOd && datNast <= datDo);
                                                bool vystupi = (datVyst >= datOd && datVyst <= datDo);
                                                vsechnyZam.Add(new strucZam(osCislo, cisKat, nastupi, vystupi));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                reader.Close();
            }
            int soucetZam = 0;
            int soucetNast = 0;
            int soucetVyst = 0;
            int soucetNastVyst = 0;
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select cis_kat, naz_kat from p_kateg order by cis_kat"))
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {

                        short cisKat = GetNullOrData.GetInt16(reader, 0, 0);
                        // Category 7 is skipped for one customer checked through
                        // Zakaznik.IsCurrent. Its employees are then missing from the totals as
                        // well.
                        if (!((cisKat == 7) && (Zakaznik.IsCurrent("MESTO DORVETRO"))))
                        {
                            // Employees whose category has no p_kateg row are counted in no row
                            // and in no total.
                            int pocetZam = vsechnyZam.Count(z => z.cisKat == cisKat);
                            soucetZam += pocetZam;
                            int pocetNastupu = vsechnyZam.Count(z => z.cisKat == cisKat && z.nastup);
                            soucetNast += pocetNastupu;
                            int pocetVystupu = vsechnyZam.Count(z => z.cisKat == cisKat && z.vystup);
                            soucetVyst += pocetVystupu;
                            int pocetNastupuVystupu = vsechnyZam.Count(z => z.cisKat == cisKat && z.nastup && z.vystup);
                            soucetNastVyst += pocetNastupuVystupu;
                            var row = Table.NewRow();
                            row["prac_kateg"] = cisKat + " - " + GetNullOrData.GetString(reader, 1, "");
                            row["zam_pocet"] = pocetZam;
                            row["nastupy_pocet"] = pocetNastupu;
                            // Shares are fractions, not percentages: 3 hires out of 12 employees
                            // give 0.25. An empty category gets 0.
                            row["nastupy_proc"] = pocetZam == 0 ? 0 : (decimal)pocetNastupu / (decimal)pocetZam;
                            row["vystupy_pocet"] = pocetVystupu;
                            row["vystupy_proc"] = pocetZam == 0 ? 0 : (decimal)pocetVystupu / (decimal)pocetZam;
                            row["nast_vyst_pocet"] = pocetNastupuVystupu;
                            row["nast_vyst_proc"] = pocetZam == 0 ? 0 : (decimal)pocetNastupuVystupu / (decimal)pocetZam;
                            Table.Rows.Add(row);
                        }
                    }
                }
                reader.Close();
                // The total row sums only the category rows written above, and its shares are
                // computed from those sums.
                var rowSoucet = Table.NewRow();
                rowSoucet["prac_kateg"] = "Celkem";
                rowSoucet["zam_pocet"] = soucetZam;
                rowSoucet["nastupy_pocet"] = soucetNast;
                rowSoucet["nastupy_proc"] = soucetZam == 0 ? 0 : (decimal)soucetNast / (decimal)soucetZam;
                rowSoucet["vystupy_pocet"] = soucetVyst;
                rowSoucet["vystupy_proc"] = soucetZam == 0 ? 0 : (decimal)soucetVyst / (decimal)soucetZam;
                rowSoucet["nast_vyst_pocet"] = soucetNastVyst;
                rowSoucet["nast_vyst_proc"] = soucetZam == 0 ? 0 : (decimal)soucetNastVyst / (decimal)soucetZam;
                Table.Rows.Add(rowSoucet);
            }
            return Table;
        }

        /// <summary>
        /// Declares the output columns DataBind writes: counts as int and shares as decimal
        /// fractions.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sl = new SestavaSloupce();
            sl.Add("prac_kateg", typeof(string));
            sl.Add("zam_pocet", typeof(int));
            sl.Add("nastupy_pocet", typeof(int));
            sl.Add("nastupy_proc", typeof(decimal));
            sl.Add("vystupy_pocet", typeof(int));
            sl.Add("vystupy_proc", typeof(decimal));
            sl.Add("nast_vyst_pocet", typeof(int));
            sl.Add("nast_vyst_proc", typeof(decimal));
            return sl;
        }
    }
}
