/*
 * Builds and fills insr_osoba DataTables with a second column layout, and converts between their
 * rows and InsrOsoba objects. GetData_InsrOsoba reads rows matching a caller-supplied SQL
 * fragment. The two SetDataInsrOsoba overloads create detached rows from person data, and
 * GetInsrOsobaData turns a fully filled row back into an object.
 */
using AlriDor;
using AlriDor.Data;
using System.Data;

namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// Obsahuje funkce pro praci s DataTable v2, ktera obsahuje udaje o insolvenci osob.
    /// </summary>
    public class InsrDataTableV2
    {
        /// <summary>
        /// Only rc, spis_znacka, datum_zmeny, stav_konkurzu and relevance_vysl are filled from the
        /// database. os_cislo and operace stay DBNull until a caller sets them.
        /// </summary>
        public DataTable GetEmptyTable_InsrOsoba() { return new DataTable("insr_osoba")
            {
                Columns =
                {
                    { "rc", typeof(string) },
                    { "spis_znacka", typeof(string) },
                    { "datum_zmeny", typeof(System.DateTime) },
                    { "stav_konkurzu", typeof(string) },
                    { "relevance_vysl", typeof(string) },
                    { "os_cislo", typeof(decimal) },
                    { "operace", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Nacte z Databaze data do DataTable.
        /// </summary>
        /// <param name="aCondition">podminka vyhledavani (filtr, where...)</param>
        public DataTable GetData_InsrOsoba(string aCondition)
        {
            DataTable result = GetEmptyTable_InsrOsoba();
            // The key here is (spis_znacka, rc), unlike the (spis_znacka, id_osoby) key in InsrDB.
            // A duplicate pair in the result set makes Rows.Add throw.
            result.PrimaryKey = new DataColumn[] { result.Columns["spis_znacka"], result.Columns["rc"] };

            // aCondition is appended after "WHERE 1 = 1 ", so it must begin with AND, for example
            // " AND rc = '...'". An empty string reads the whole table.
            string CommandText = "SELECT rc, spis_znacka, datum_zmeny, stav_konkurzu, relevance_vysl FROM insr_osoba" +
                                 " WHERE 1 = 1 " + aCondition;

            // cteni DB
            using (IDataReader reader = SqlPrikaz.ExecuteReader(CommandText))
            { 
                while (reader.Read())
                {
                    string rc = GetNullOrData.GetString(reader, "rc");
                    string spis_znacka = GetNullOrData.GetString(reader, "spis_znacka");
                    string stav_konkurzu = GetNullOrData.GetString(reader, "stav_konkurzu");
                    string relevance_vysl = GetNullOrData.GetString(reader, "relevance_vysl");
                    object datum_zmeny = GetNullOrData.GetDbDateTime(reader, "datum_zmeny");

                    DataRow row = result.NewRow();
                    row["rc"] = rc == null ? rc : rc.Trim();
                    // spis_znacka and stav_konkurzu turn null into an empty string; rc and
                    // relevance_vysl keep null and are only trimmed when present.
                    row["spis_znacka"] = spis_znacka?.Trim() ?? string.Empty;
                    row["datum_zmeny"] = datum_zmeny;
                    row["stav_konkurzu"] = stav_konkurzu?.Trim() ?? string.Empty;
                    row["relevance_vysl"] = relevance_vysl == null ? relevance_vysl : relevance_vysl.Trim();

                    result.Rows.Add(row);
                }
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Vklada dane hodnoty do sablony DataRow
        /// </summary>
        /// <param name="aTable">DataTable, ze ktere se vytvori DataRow</param>
        /// <param name="aInsrOsoba">Udaje o osobe</param>
        public DataRow SetDataInsrOsoba(DataTable aTable, InsrOsoba aInsrOsoba)
        {
            // NewRow only applies the table's schema; the row is not added, so the caller must
            // call Rows.Add. datum_zmeny, os_cislo and operace are left unset.
            DataRow result = aTable.NewRow();
            result["rc"] = aInsrOsoba.rc;
            result["spis_znacka"] = aInsrOsoba.spisZnacka;
            result["stav_konkurzu"] = aInsrOsoba.stavKonkurzu;
            result["relevance_vysl"] = aInsrOsoba.relevanceVysl;

            return result;
        }

        /// <summary>
        /// Vklada dane hodnoty do sablony DataRow
        /// </summary>
        public DataRow SetDataInsrOsoba(DataTable aTable, string aRC, string aSpisZnacka, string aStavKonkurzu, string aRelevanceVysl)
        {
            InsrOsoba insrOsoba = new InsrOsoba
            {
                rc = aRC,
                spisZnacka = aSpisZnacka,
                stavKonkurzu = aStavKonkurzu,
                relevanceVysl = aRelevanceVysl
            };
            return SetDataInsrOsoba(aTable, insrOsoba);
        }

        public InsrOsoba GetInsrOsobaData(DataRow row)
        {
            // The direct casts require rc, spis_znacka, stav_konkurzu, relevance_vysl, datum_zmeny
            // and operace to all hold values. A DBNull, such as operace on a row read by
            // GetData_InsrOsoba, makes the cast throw InvalidCastException.
            InsrOsoba insrOsoba = new InsrOsoba
            {
                rc = (string)row["rc"],
                spisZnacka = (string)row["spis_znacka"],
                stavKonkurzu = (string)row["stav_konkurzu"],
                relevanceVysl = (string)row["relevance_vysl"],
                datumZmeny = (System.DateTime)row["datum_zmeny"],
                operace = (string)row["operace"]
            };
            return insrOsoba;
        }
    }
}
