/*
 * Builds a table of the employees whose personal record, employment relation and work position are
 * all valid today, and attaches to each the value of position attribute 45 that is valid today.
 * One query reads everything and left-joins the attribute and its blob text onto the position.
 * Rows are kept only when Globals.RadkovePrava.OsCislo accepts them, and the signed-in user's own
 * number is dropped. When the value read is null, the code walks up the id_predka chain with one
 * extra query per level until a value turns up or the chain stops.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using AlriDor.Data;


namespace AlriDor.Personal
{
    /// <summary>
    /// Implementuje přístup k datům aplikace "Další kompetence"
    /// </summary>
    [System.ComponentModel.DataObject]
    public class DalsiKompetence
    {
        // Vrací seznam zaměstnanců
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable SeznamZam()
        {
            string dnes;
            DataTable dt_zam;

            // Today's date is formatted once and spliced into every validity condition, so all
            // records are judged against the same day.
            dnes = SqlPrikaz.DateTimeToString(DateTime.Today);

            // Each date range treats a NULL bound as open. The attribute conditions sit in the
            // LEFT JOIN's ON clause rather than in WHERE, so a position without a valid attribute
            // 45 still gives a row, with NULL attribute columns.
            string sql_prikaz = "SELECT z.os_cislo, z.titul, z.jmeno, z.prijmeni, p.cislo_pom, p.prac_str, m.id_pracmist, m.cis_pracmist, a.id, a.hodnota, b.popis, m.id_predka, a.platnost_od, a.platnost_do, m.naz_pracmist "
                                       + "FROM pracovnici z, prac_pom p, prac_mist m "
                                       + "LEFT OUTER JOIN prac_mist_atrib a ON m.id_pracmist = a.id_pracmist AND (a.cis_atributu = 45 AND (a.platnost_od <= " + dnes + " OR a.platnost_od IS NULL) AND (a.platnost_do >= " + dnes + " OR a.platnost_do IS NULL)) "
                                       + "LEFT OUTER JOIN prac_mist_atrblob b ON a.id = b.id "
                                       + "WHERE z.os_cislo = p.os_cislo AND p.id_pracmist = m.id_pracmist "
                                       + "AND (z.datum_nastupu <= " + dnes + " OR z.datum_nastupu IS NULL) AND (z.datum_vystupu >= " + dnes + " OR z.datum_vystupu IS NULL) "
                                       + "AND (p.datum_nastupu <= " + dnes + " OR p.datum_nastupu IS NULL) AND (p.datum_ukonc >= " + dnes + " OR p.datum_ukonc IS NULL) "
                                       + "AND (m.datum_od <= " + dnes + " OR m.datum_od IS NULL) AND (m.datum_do >= " + dnes + " OR m.datum_do IS NULL) "
                                       + "ORDER BY z.prijmeni, p.cislo_pom";

            // Output columns do not mirror the query one to one: jmeno holds a composed display
            // name and naz_pracmist joins position number and name.
            dt_zam = new DataTable("prac_mist");
            dt_zam.Columns.Add("os_cislo", typeof(decimal));
            dt_zam.Columns.Add("jmeno", typeof(string));
            dt_zam.Columns.Add("pomer", typeof(int));
            dt_zam.Columns.Add("id_pracmist", typeof(int));
            dt_zam.Columns.Add("prac_mist", typeof(string));
            dt_zam.Columns.Add("naz_pracmist", typeof(string));

            dt_zam.Columns.Add("id_atrib", typeof(int));
            dt_zam.Columns.Add("hodnota", typeof(string));
            dt_zam.Columns.Add("popis", typeof(string));
            dt_zam.Columns.Add("platnost_od", typeof(DateTime));
            dt_zam.Columns.Add("platnost_do", typeof(DateTime));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql_prikaz))
            {
                while (dr.Read())
                {
                    // Column 0 is os_cislo, read with 0 as the fallback value.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short? pomer = GetNullOrData.GetInt16(dr, 4);
                    // Keeps a row only when the row-level rights accept this personal number and
                    // relation, and when it is not the current user's own number.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, pomer, false) && Globals.OsCisloAktUser != os_cislo)
                    {
                        DataRow dr_zam = dt_zam.NewRow();
                        dr_zam["os_cislo"] = os_cislo;
                        // Column 3 is the surname and column 2 the first name, so the composed
                        // name reads surname, first name, then the title after a comma. For
                        // example, Novák, Jan and Ing. give "Novák Jan, Ing.".
                        string jmeno = GetNullOrData.GetString(dr, 3, string.Empty, true);
                        string prijmeni = GetNullOrData.GetString(dr, 2, string.Empty, true);
                        string titul = GetNullOrData.GetString(dr, 1, string.Empty, true);
                        string nazev = string.Empty;
                        if (jmeno != string.Empty)
                            nazev = jmeno;
                        if (prijmeni != string.Empty)
                            nazev += " " + prijmeni;
                        if (titul != string.Empty)
                            nazev += ", " + titul;
                        dr_zam["jmeno"] = nazev;
                        // pomer stays DBNull when the relation number is NULL.
                        if (pomer != null)
                            dr_zam["pomer"] = pomer;
                        dr_zam["id_pracmist"] = GetNullOrData.GetDbInt32(dr, 6);
                        dr_zam["prac_mist"] = GetNullOrData.GetString(dr, 7, string.Empty, true);
                        dr_zam["id_atrib"] = GetNullOrData.GetDbInt32(dr, 8);
                        // popis starts with the position's own attribute text and is overwritten
                        // inside the ancestor walk each time an ancestor row is found.
                        dr_zam["popis"] = GetNullOrData.GetDbBlobString(dr, 10, true);
                        dr_zam["platnost_od"] = GetNullOrData.GetDbDateTime(dr, 12);
                        dr_zam["platnost_do"] = GetNullOrData.GetDbDateTime(dr, 13);
                        // Position number and name joined by a dash; 120 and Sklad give "120 -
                        // Sklad".
                        dr_zam["naz_pracmist"] = GetNullOrData.GetString(dr, 7, string.Empty, true) + " - " + GetNullOrData.GetString(dr, 14, string.Empty, true);

                        string hodnota = GetNullOrData.GetString(dr, 9, null, true);
                        int? id_predka = GetNullOrData.GetInt32(dr, 11);
                        // Stops when a non-null value is found, when a position has no parent
                        // (null or 0), or when the parent has no matching attribute row (the break
                        // below). Example: position 30 has no value and parent 20; 20 has no value
                        // and parent 10; 10 holds the value. That takes the main row plus two
                        // extra queries.
                        while (id_predka != null && id_predka != 0 && hodnota == null)
                        {
                            // This query uses an inner join to prac_mist_atrib, so a parent
                            // without a valid attribute 45 returns no row. This reader is closed
                            // by hand in both branches.
                            IDataReader dr1 = SqlPrikaz.ExecuteReader("SELECT m.id_predka, a.hodnota, b.popis "
                                                                           + "FROM prac_mist m, prac_mist_atrib a LEFT OUTER JOIN prac_mist_atrblob b ON a.id = b.id "
                                                                           + "WHERE m.id_pracmist = a.id_pracmist AND m.id_pracmist = " + id_predka + " AND a.cis_atributu = 45 "
                                                                           + "AND (a.platnost_od <= " + dnes + " OR a.platnost_od IS NULL) "
                                                                           + "AND (a.platnost_do >= " + dnes + " OR a.platnost_do IS NULL)");
                            if (dr1.Read())
                            {
                                hodnota = GetNullOrData.GetString(dr1, 1, null, true);
                                // The parent's own id_predka becomes the next level to query.
                                id_predka = GetNullOrData.GetInt32(dr1, 0);
                                dr_zam["popis"] = GetNullOrData.GetDbBlobString(dr1, 2, true);
                                dr1.Close();
                                dr1.Dispose();
                            }
                            else
                            {
                                dr1.Close();
                                dr1.Dispose();
                                break;

                            }
                        }
                        // Null when neither the position nor any ancestor reached supplied a
                        // value.
                        dr_zam["hodnota"] = hodnota;
                        dt_zam.Rows.Add(dr_zam);
                    }
                }
                dr.Close();
            }
            return dt_zam;
        }
    }
}
