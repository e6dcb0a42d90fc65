/*
 * Backs the pages where the current employee rates training events they took part in.
 * SeznamAkciKHodnoceni lists the events that may be rated; SelectPodrobneHodnoceniAkce builds a
 * questionnaire for one event from the active questions and any answers already stored in
 * sko_hodnoceni. Detailed answers are written with DeletePodrobneHodnoceniAkce and
 * InsertPodrobneHodnoceni, and PrumerneHodnoceniAkce averages them into akce_ucast.hodnoc_lektora,
 * the column UpdateCelkoveHodnoceni writes directly and the list reads back as stupen.
 * StupniceHodnoceni supplies the rating scale. Reads and writes are scoped to Globals.OsCislo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.ComponentModel;
using AlriDor.Data;
using System.Web.Configuration;
using AlriDor.Vzdelavani;

namespace AlriDor.Personal
{
    [DataObject()]
    public class VzdelavaciAkce
    {
        #region Databáze dat pro zvolenou pracovní činnost

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamAkciKHodnoceni(bool jenNevyhodnocene)
        {
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCislo),
                new VelmeZo("today", DbType.DateTime, DateTime.Today)
            };

            string sel = "SELECT z.p_cislo, z.nazev, z.dat_od, z.dat_do, z.lektor, z.cislo_akce, z.systyp_akce, "
                       + "u.hodnoc_lektora, z.pro_co, z.nadriz_p_cislo, uj.hodnoc_lektora AS uj_hodnoc_lektora "
                       + "FROM akce_zahl z "
                       + "INNER JOIN akce_ucast u ON u.p_cislo = z.p_cislo "
                       + "LEFT OUTER JOIN akce_ucast uj ON uj.p_cislo = z.nadriz_p_cislo AND uj.os_cislo = u.os_cislo "
                       + "WHERE z.dat_od <= @today AND u.os_cislo = @os_cislo";
             // The AkciHodnotí setting decides which participation results may rate: "prihlaseni"
             // adds no filter, "splnili" allows only 'A', and any other value, null included,
             // allows 'A' and 'N'.
             var akciHodnotí = Parametry.ParametrCti("AkciHodnotí");
            if (akciHodnotí != "prihlaseni")
            {
                sel += " AND u.vyhodnoc_ucast IN(@vyhodnoceni)";
                param.Add(new VelmeZo("vyhodnoceni", DbType.String, new List<string>(akciHodnotí == "splnili" ? new[] { "A" } : new[] { "A", "N" })));
            }
            // Keeps only events not yet rated, neither on the employee's own participation nor on
            // their participation in the parent event (the uj join, NULL when there is no such
            // row).
            if (jenNevyhodnocene)
            {
                sel += " AND ( u.hodnoc_lektora IS NULL AND uj.hodnoc_lektora IS NULL )";
            }
            sel += " ORDER BY z.dat_od DESC, z.p_cislo DESC";

            DataTable table = new DataTable("zvdel_akce");

            table.Columns.Add("p_cislo", typeof(int));
            table.Columns.Add("nazev", typeof(string));
            table.Columns.Add("dat_od", typeof(DateTime));
            table.Columns.Add("dat_do", typeof(DateTime));
            table.Columns.Add("lektor", typeof(string));
            table.Columns.Add("cislo_akce", typeof(string));
            table.Columns.Add("stupen", typeof(decimal));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sel, ref param))
            {
                while (reader.Read())
                {
                    // Column 6 of the select list is what SkoliciAkce.Zobrazovat decides on; rows
                    // it rejects are skipped before any other check.
                    string pro_co = GetNullOrData.GetString(reader, 6);
                    if (SkoliciAkce.Zobrazovat(pro_co))
                    {
                        string cislo = GetNullOrData.GetString(reader, 8);
                        // When column 8 holds a value and the lookup of vyzva_k_hodnoc for it
                        // gives null, the event is skipped.
                        if ((cislo != null) &&
                            SqlPrikaz.ExecuteScalar<string>("select vyzva_k_hodnoc from sko_cisl where cislo = " + SqlPrikaz.ValueToString(cislo), (string)null) == null)
                        {
                            continue;
                        }

                        // The row is created before the date checks below; every continue discards
                        // it, because it is only added at the end of the loop body.
                        DataRow row = table.NewRow();

                        int pCislo = GetNullOrData.GetInt32(reader, 0, -1);
                        // A child event is listed under its parent's number (column 9) when it has
                        // one, otherwise under its own p_cislo, or -1 if that is NULL.
                        row["p_cislo"] = GetNullOrData.GetInt32(reader, 9) ?? pCislo;
                        row["nazev"] = GetNullOrData.GetString(reader, 1, string.Empty).Trim();
                        row["dat_od"] = GetNullOrData.GetDbDateTime(reader, 2);

                        DateTime dat_do = GetNullOrData.GetDateTime(reader, 3, DateTime.MinValue);
                        if (dat_do != DateTime.MinValue)
                        {
                            row["dat_do"] = dat_do;
                        }

                        // For "HA" events their own dates do not matter: the employee must be
                        // enrolled in a child event (nadriz_p_cislo = this event) with a result
                        // other than 'O' or 'X', and the first such child read must have neither
                        // start nor end after today; with no such child the event is skipped.
                        if (pro_co == "HA")
                        {
                            using (IDataReader rdr = SqlPrikaz.ExecuteReader(
                                "select z.p_cislo, z.dat_od, z.dat_do from akce_zahl z, akce_ucast u where z.nadriz_p_cislo = "
                                + pCislo + " and z.p_cislo = u.p_cislo and u.os_cislo = " + Globals.OsCislo
                                + " and (u.vyhodnoc_ucast is null or u.vyhodnoc_ucast not in ('O', 'X'))"))
                            {
                                if (rdr.Read())
                                {
                                    GetNullOrData.GetInt32(rdr, 0, -1);
                                    if ((GetNullOrData.GetDateTime(rdr, 1, DateTime.MinValue) > DateTime.Today) ||
                                        (GetNullOrData.GetDateTime(rdr, 2, DateTime.MinValue) > DateTime.Today))
                                    {
                                        continue;
                                    }
                                }
                                else continue;
                            }
                        }
                        else
                        {
                            // Other events are skipped while they end after today; a missing end
                            // date reads as DateTime.MinValue and does not skip the event.
                            if (dat_do > DateTime.Today) continue;
                        }

                        int? cislo_lek = GetNullOrData.GetInt32(reader, 4);
                        if (cislo_lek != null)
                        {
                            row["lektor"] = SqlPrikaz.ExecuteScalar<string>("select lektor from lektori where cislo_lek = " + cislo_lek, string.Empty).Trim();
                        }
                        row["cislo_akce"] = GetNullOrData.GetString(reader, 5, string.Empty).Trim();
                        object stupen = GetNullOrData.GetDbDecimal(reader, 10);
                        // The shown rating prefers the parent-event participation's hodnoc_lektora
                        // (column 10) and falls back to the event's own (column 7), so a rating
                        // stored on the parent wins.
                        row["stupen"] = stupen != DBNull.Value ? stupen : (object)GetNullOrData.GetDbDecimal(reader, 7);

                        table.Rows.Add(row);
                    }
                }

                reader.Close();
            }
            return table;
        }
        #endregion

        #region Výběr podrobného hodnocení akce

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SelectPodrobneHodnoceniAkce(int p_cislo)
        {
            DataTable table = new DataTable("hodnoceni");

            table.Columns.Add("akce", typeof(int));
            table.Columns.Add("cislo_otazky", typeof(int));
            table.Columns.Add("otazka", typeof(string));
            table.Columns.Add("hodnoceni_visible", typeof(bool));
            table.Columns.Add("poznamka_visible", typeof(bool));
            table.Columns.Add("hodnoceni", typeof(decimal));
            table.Columns.Add("poznamka", typeof(string));

            using (IDataReader reader = SqlPrikaz.ExecuteReader("select cislo, vyznam, poradi, zobrazovat from sko_otazky where pouzivano = 1 order by poradi"))
            {
                while (reader.Read())
                {
                    DataRow row = table.NewRow();

                    row["akce"] = p_cislo;
                    string cislo_otazky = GetNullOrData.GetString(reader, "cislo", string.Empty).Trim();
                    row["cislo_otazky"] = cislo_otazky; ;
                    row["otazka"] = GetNullOrData.GetString(reader, "vyznam", string.Empty).Trim();
                    // zobrazovat picks which inputs a question shows: 0 rating only, 1 (also used
                    // when NULL) rating and note, 2 note only; any other value hides both.
                    int zobrazovat = GetNullOrData.GetInt32(reader, "zobrazovat", 1);
                    row["hodnoceni_visible"] = zobrazovat == 0 || zobrazovat == 1;
                    row["poznamka_visible"] = zobrazovat == 1 || zobrazovat == 2;

                    // One lookup per question for the employee's stored answer; if several rows
                    // match, only the first is used.
                    using (IDataReader rdr = SqlPrikaz.ExecuteReader("select hodnoceni, poznamka from sko_hodnoceni where os_cislo = " + Globals.OsCislo
                        + " and p_cislo = " + p_cislo + " and otazka = " + SqlPrikaz.ValueToString(cislo_otazky)))
                    {
                        if (rdr.Read())
                        {
                            decimal hod = GetNullOrData.GetDecimal(rdr, 0, 0);
                            // A stored rating of 0, like a NULL one, leaves hodnoceni empty, so 0
                            // is never shown as an answer.
                            if (hod != 0)
                            {
                                row["hodnoceni"] = hod;
                            }
                            string poznamka = GetNullOrData.GetString(rdr, 1);
                            if (poznamka != null)
                            {
                                row["poznamka"] = poznamka.Trim();
                            }
                        }
                    }

                    table.Rows.Add(row);
                }

                reader.Close();
            }
            return table;
        }

        public void InsertPodrobneHodnoceni(int akce, string otazka, decimal? hodnoceni, string poznamka)
        {
            // A null question aborts with ChybaException before anything is written; the value is
            // trimmed to match the trimmed numbers that SelectPodrobneHodnoceniAkce looks up.
            if (otazka == null)
                throw new AlriDor.Exceptions.ChybaException("Položka 'Otázka' musí být vyplněna.");
            otazka = otazka.Trim();
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", Globals.OsCislo),
                new VelmeZo("akce", akce),
                new VelmeZo("otazka", otazka, DbType.String),
                new VelmeZo("hodnoceni", hodnoceni, DbType.Decimal),
                new VelmeZo("poznamka", poznamka, DbType.String)
            };
            SqlPrikaz.ExecuteNonQuery(
                "INSERT INTO sko_hodnoceni (os_cislo, p_cislo, otazka, hodnoceni, poznamka) VALUES (@os_cislo, @akce, @otazka, @hodnoceni, @poznamka)",
                ref param, true);
        }

        public void DeletePodrobneHodnoceniAkce(int akce)
        {
            // Removes every stored answer of the employee for the event, so inserts that follow
            // replace the questionnaire instead of adding to it.
            SqlPrikaz.ExecuteNonQuery("delete from sko_hodnoceni where os_cislo = " + Globals.OsCislo.ToString()
                + " and p_cislo = " + akce, true);
        }

        public void PrumerneHodnoceniAkce(int akce)
        {
            // Ratings of 99 are left out of the average: answers 1, 3 and 99 give 2. If no rating
            // remains, SQL AVG yields NULL and hodnoc_lektora is set to NULL. It reads
            // sko_hodnoceni, so only answers inserted before it runs count.
            SqlPrikaz.ExecuteNonQuery("update akce_ucast set hodnoc_lektora = (select avg(hodnoceni) from sko_hodnoceni where "
                + "os_cislo = " + Globals.OsCislo.ToString() + " and p_cislo = " + akce + " and hodnoceni <> 99) where os_cislo = "
                + Globals.OsCislo.ToString() + " and p_cislo = " + akce, true);
        }
        #endregion

        #region Uložení celkového hodnocení akce

        [DataObjectMethod(DataObjectMethodType.Update)]
        public void UpdateCelkoveHodnoceni(int original_p_cislo, decimal? stupen)
        {
            // Writes the overall rating straight to the employee's participation, replacing any
            // average set by PrumerneHodnoceniAkce.
            SqlPrikaz.ExecuteNonQuery("update akce_ucast set hodnoc_lektora = " + SqlPrikaz.ValueToString(stupen)
                + " where os_cislo = " + Globals.OsCislo.ToString() + " and p_cislo = " + original_p_cislo.ToString(), true);
        }

        public enum TypHodnoceni
        {
            None = 0,
            JednoducheCiselnik = 1,
            JednohucheRucni = 2,
            PodrobneRucni = 3,
            PodrobneCiselnik = 4
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public Dictionary<string, string> StupniceHodnoceni()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT univ_cisel.cislo, univ_cisel.vyznam FROM univ_cisel where univ_cisel.id = 101 order by univ_cisel.cislo"))
            {
                while (reader.Read())
                {
                    string cislo = GetNullOrData.GetString(reader, 0, string.Empty).Trim();
                    string vyznam = GetNullOrData.GetStringPreklad(reader, 1, string.Empty).Trim();
                    // Keys are trimmed codes; the label is the code alone when the translated
                    // meaning is blank, otherwise code and meaning joined, so cislo "3" with
                    // vyznam "good" gives "3 - good". A duplicate code keeps its first label.
                    string text = string.IsNullOrWhiteSpace(vyznam) ? cislo : cislo + " - " + vyznam;

                    if (!result.ContainsKey(cislo))
                    {
                        result.Add(cislo, text);
                    }
                }//while

                reader.Close();
            }//using
            // When the table yields no entries, a plain 1 to 5 scale is returned so the result is
            // never empty.
            if (result.Count == 0)
            {
                result.Add("1", "1");
                result.Add("2", "2");
                result.Add("3", "3");
                result.Add("4", "4");
                result.Add("5", "5");
            }//if
            return result;
        }
        #endregion
    }
}
