/*
 * Supplies a code list for organisational units. SelectNazev gives the name query, keyed by
 * @cislo. VsechnyOj loads every row of org_utvar into a new DataTable with string and date
 * columns, and null database values stay DBNull instead of being converted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
    public class CisOrgUtvar : CisBaseDb
    {
        public override string SelectNazev
        {
            get { return @"SELECT nazev FROM org_utvar WHERE cislo = @cislo"; }
        }

        /// <summary>
        /// The columns are created before reading, so an empty org_utvar still yields a table with
        /// all six columns and no rows; rows arrive sorted by cislo, the first selected column.
        /// </summary>
        public static DataTable VsechnyOj()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("zkratka", typeof(string));
            dt.Columns.Add("kmen_str", typeof(string));
            dt.Columns.Add("platnost_od", typeof(DateTime));
            dt.Columns.Add("platnost_do", typeof(DateTime));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select cislo, nazev, zkratka, kmen_str, uroven, platnost_od, platnost_do from org_utvar order by 1"))
            {
                while (dr.Read())
                {
                    string cislo = GetNullOrData.GetString(dr, "cislo",true);
                    string nazev = GetNullOrData.GetString(dr, 1, true);
                    string zkratka = GetNullOrData.GetString(dr, 2, true);
                    string kmen_str = GetNullOrData.GetString(dr, 3, true);
                    Nullable<short> uroven = GetNullOrData.GetInt16(dr, 4);
                    Nullable<DateTime> platnost_od = GetNullOrData.GetDateTime(dr, 5);
                    Nullable<DateTime> platnost_do = GetNullOrData.GetDateTime(dr, 6);

                    // Rows.Add() with no values creates a row of DBNull cells, so any field
                    // skipped below, such as a null name or a missing validity date, remains
                    // DBNull.
                    var row = dt.Rows.Add();
                    row["cislo"] = cislo;
                    if (nazev != null) row["nazev"] = nazev;
                    if (zkratka != null) row["zkratka"] = zkratka;
                    if (kmen_str != null) row["kmen_str"] = kmen_str;
                    if (platnost_od.HasValue) row["platnost_od"] = platnost_od;
                    if (platnost_do.HasValue) row["platnost_do"] = platnost_do;
                }
                dr.Close();
            }
            return dt;
        }
    }
}
