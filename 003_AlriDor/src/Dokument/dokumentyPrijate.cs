/*
 * Reads and writes records of received documents: rows of dok_prijate joined with the employee
 * (pracovnici) and the document type (dok_druhy_prijat), all limited to portal 'p'. The static
 * methods serve data-bound controls: type lists, document lists per employee, the stored bytes of
 * one blob, and inserts. An insert first cleans and cuts the text fields and splits the file
 * extension off the name. It then either stores new bytes through SqlPrikaz.SaveByteToInfoBlob or
 * reuses an existing info_blob id, and finally inserts the dok_prijate row that points at that
 * blob. Globals supplies the current employee and the user recorded as the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using System.ComponentModel;
using AlriDor.Obecne;
using System.Data;
using AlriDor.Funkce;

namespace AlriDor.Dokument
{
    [DataObject]
    public class DokumentyPrijate
    {
        public int id { get; set; }
        public decimal os_cislo { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public string titul { get; set; }
        public string titul_za { get; set; }
        /// <summary>
        /// Builds the format template at runtime, so the comma only appears when there is a title:
        /// with titul set the template is "{prijmeni} {jmeno}, {titul}{titul_za}", otherwise
        /// "{prijmeni} {jmeno}{titul_za}". titul_za is appended with no separator in both cases.
        /// </summary>
        public string cele_jmeno { get { return Funkce.Pracovnik.FormatJmeno(jmeno, prijmeni, titul, titul_za, null, "{prijmeni} {jmeno}" + (string.IsNullOrEmpty(titul) ? "" : ", {titul}") + "{titul_za}"); } }
        public string typ_dokumentu { get; set; }
        public string nazev_typu { get; set; }
        public DateTime? datum_prijeti { get; set; }
        public string prijal { get; set; }
        public DateTime? datum_vystaveni { get; set; }
        public string vystavil { get; set; }
        public string nazev_soubor { get; set; }
        public string poznamka { get; set; }
        public int? id_blob { get; set; }
        public string sdilene_uloziste { get; set; }
        /// <summary>
        /// A database blob takes precedence over shared storage. When neither id_blob nor
        /// sdilene_uloziste is set the source is null, not an empty string.
        /// </summary>
        public string zdroj { get { return id_blob.HasValue ? ReadGlobalResource.ZmenaTextu("[%Databáze%]") : (!string.IsNullOrEmpty(sdilene_uloziste) ? ReadGlobalResource.ZmenaTextu("[%Sdílené úložiště%]") : null); } }

        public static string NazevTypu(string idTypu)
        {
            // Empty or null ids return an empty string without touching the database.
            if (string.IsNullOrEmpty(idTypu))
                return string.Empty;

            // The id is inlined into the SQL, so single quotes are doubled to keep the literal
            // closed; an id of "a'b" becomes 'a''b'.
            return SqlPrikaz.ExecuteScalarString(
            "select nazev from dok_druhy_prijat where id_druhu = '" + idTypu.Replace("'", "''") + "'", string.Empty, true);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable TypyDokumentu()
        {
            // Passing null leaves out the vych_hodn_portal filter, so every type with a name is
            // listed.
            return TypyDokumentu(null);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable TypyDokumentu(short? vych_hodn_portal)
        {
            DataTable nTable = new DataTable();
            // The id and nazev columns give data-bound lists a value field and a display field.
            // Rows with a null nazev are excluded by the query.
            nTable.Columns.Add("id", typeof(string));
            nTable.Columns.Add("nazev", typeof(string));
            // The filter clause is only appended when a value is given. The parameter below is
            // added either way, and when the clause is absent it is simply not referenced.
            string sql = "SELECT id_druhu, nazev " +
                         "FROM dok_druhy_prijat " +
                         "WHERE nazev IS NOT NULL " +
                          (!vych_hodn_portal.HasValue ? "" : "AND vych_hodn_portal = @vych_hodn_portal ") +
                         "ORDER BY nazev";
            ParametryPrikazu Parametry = new ParametryPrikazu()
            {
                 new VelmeZo("vych_hodn_portal", DbType.Int16, vych_hodn_portal)
            };
            using (IDataReader nRead = SqlPrikaz.ExecuteReader(sql, Parametry))
            {
                while (nRead.Read())
                {
                    DataRow nRow = nTable.Rows.Add();
                    nRow["id"] = GetNullOrData.GetDbString(nRead, "id_druhu", true);
                    // The name is read through the translating getter, so the display text can
                    // differ from what is stored in the table.
                    nRow["nazev"] = GetNullOrData.GetDbStringPreklad(nRead, "nazev", true);
                }
                nRead.Close();
            }
            return nTable;
        }

        public static List<DokumentyPrijate> DokumentyPrijateZamestnanec(string docType)
        {
            // Limits the list to the single employee in Globals.OsCislo, optionally narrowed to
            // one document type.
            return Dokumenty(new List<decimal>() { Globals.OsCislo }, docType);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<DokumentyPrijate> Dokumenty(List<decimal> os_cisla, string docType)
        {
            // The inner join drops documents whose os_cislo has no row in pracovnici. The left
            // join keeps documents of an unknown type, with nazev_typu null. The column aliases
            // match the property names of this class.
            string sql = "select dp.id, dp.os_cislo, dp.typ_dokumentu, c.nazev as nazev_typu, dp.datum_prijeti, dp.prijal, dp.nazev_soubor, dp.poznamka, dp.id_blob, dp.sdilene_uloziste, dp.vystavil, dp.datum_vystaveni, " +
                         "z.jmeno, z.prijmeni, z.titul, z.titul_za " +
                         "from dok_prijate dp inner join pracovnici z on dp.os_cislo = z.os_cislo " +
                         "left outer join dok_druhy_prijat c on c.id_druhu = dp.typ_dokumentu " +
                         "where dp.portal = 'p'";
            // A null list means no employee filter, so documents of all employees are returned. An
            // empty docType likewise means all types.
            if (os_cisla != null)
            {
                sql += " and dp.os_cislo in (@os_cisla)";
            }
            if (!string.IsNullOrEmpty(docType))
            {
                sql += " and dp.typ_dokumentu = @typ_dokumentu";
            }
            // Sorting by employee and then by date received groups each person's documents in time
            // order.
            sql += " order by dp.os_cislo, dp.datum_prijeti";
            ParametryPrikazu Parametry = new ParametryPrikazu()
            {
                 new VelmeZo("os_cisla", DbType.Decimal, os_cisla),
                 new VelmeZo("typ_dokumentu", DbType.String, docType)
            };
            return SqlPrikaz.ExecuteToList<DokumentyPrijate>(sql, true, ref Parametry);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable BinaryDokument(int? id_blob)
        {
            // The columns are created before the null check, so a null id still returns a usable
            // empty table with the same schema.
            DataTable retVal = new DataTable();
            retVal.Columns.Add("id_blob", typeof(int));
            retVal.Columns.Add("blob", typeof(byte[]));

            if (id_blob == null)
                return retVal;
                
            // The id is formatted into the SQL by SqlPrikaz.ValueToString rather than passed as a
            // parameter. The left join keeps blobs that have no info_blob2 row.
            string sql = "SELECT b.id, b.informace, b2.komprese FROM info_blob b " +
                "LEFT OUTER JOIN info_blob2 b2 " +
                "ON b2.id = b.id " +
                "WHERE b.id = " + SqlPrikaz.ValueToString(id_blob);
            IDataReader nRead = null;
            try
            {
                nRead = SqlPrikaz.ExecuteReader(sql, null);
                while (nRead.Read())
                {
                    DataRow newRow = retVal.NewRow();
                    newRow["id_blob"] = GetNullOrData.GetDbInt32(nRead, "id");
                    // The bytes come from ordinal 1, which is b.informace in the select list. The
                    // komprese value from info_blob2 is passed to GetBlob along with them.
                    newRow["blob"] = GetNullOrData.GetBlob(nRead, 1, GetNullOrData.GetInt32(nRead, "komprese"));
                    retVal.Rows.Add(newRow);
                }
            }
            finally
            {
                // The finally block closes and disposes the reader even when a read or conversion
                // throws, so the connection is not left open.
                if (nRead != null)
                {
                    if (!nRead.IsClosed)
                    {
                        nRead.Close();
                    }
                    nRead.Dispose();
                }
            }
            return retVal;
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrijatyDokument(decimal os_cislo, short? cislo_pom, string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, byte[] data, out int? inserted_id)
        {
            // inserted_id stays null and nothing is written when data is null or empty, or when no
            // blob id comes back from storing the bytes.
            inserted_id = null;

            if (data != null && data.Length != 0)
            {
                // A missing receive date defaults to today with the time part dropped.
                if (!datum_prijeti.HasValue)
                    datum_prijeti = DateTime.Now.Date;

                typ_dokumentu = Security.InputChecker.Text(typ_dokumentu, 7, "typ_dokumentu");

                // vystavil and poznamka are cut to 50 characters before InputChecker sees them.
                if (vystavil != null && vystavil.Length > 50)
                    vystavil = vystavil.Substring(0, 50);
                vystavil = Security.InputChecker.Text(vystavil, "vystavil");

                if (poznamka != null && poznamka.Length > 50)
                    poznamka = poznamka.Substring(0, 50);
                poznamka = Security.InputChecker.Text(poznamka, "poznamka");

                string cast = "";

                // The extension is split off so that only the base name is cut to fit 100
                // characters. For example, " report.final.pdf " is trimmed and split at the last
                // dot into "report.final" and ".pdf", then rejoined unchanged. A 120-character
                // base with ".pdf" is cut to 96 characters, so the whole name is exactly 100.
                if (nazev_souboru != null)
                {
                    nazev_souboru = nazev_souboru.Trim();
                    int pos = nazev_souboru.LastIndexOf('.');
                    if (pos >= 0)
                    {
                        cast = nazev_souboru.Substring(pos).Trim();
                        nazev_souboru = nazev_souboru.Substring(0, pos).Trim();
                    }
                    if (nazev_souboru.Length + cast.Length > 100)
                    {
                        nazev_souboru = nazev_souboru.Substring(0, 100 - cast.Length);
                    }
                    nazev_souboru += cast;

                    // After rejoining, cast keeps only the extension without the dot ("pdf") for
                    // the blob store. A name ending in a bare dot yields an empty extension.
                    if (pos >= 0)
                    {
                        if (cast.Length == 1)
                            cast = "";
                        else cast = cast.Substring(1);
                    }
                }

                nazev_souboru = Security.InputChecker.Text(nazev_souboru, "nazev_souboru");

                // The receiver is the current user or the person they stand in for, stored as a
                // full name of at most 32 characters.
                string prijal = Pracovnik.CeleJmeno(Globals.OsCisloAktUserNeboZastupovany);
                if (prijal.Length > 32)
                    prijal = prijal.Substring(0, 32);

                int? id_blob = null;
                // Stores the bytes under usage code 13 together with the extension. id_blob is
                // filled through the ref argument, and the document row is only written when it
                // comes back set.
                SqlPrikaz.SaveByteToInfoBlob(ref id_blob, os_cislo, cislo_pom, (short)13, null, null, data, true, null, null, cast, true);
                
                if (id_blob != null)
                {
                    // The {0} slot is left for the new id. InsertWithSerial receives the table
                    // name dok_prijate and the key column id, and its result becomes inserted_id.
                    string sql = "INSERT INTO dok_prijate " +
                                 "( id, os_cislo, typ_dokumentu, datum_prijeti, prijal, datum_vystaveni, vystavil, nazev_soubor, poznamka, id_blob, portal ) " +
                                 "VALUES " +
                                 "( {0}, @os_cislo, @typ_dokumentu, @datum_prijeti, @prijal, @datum_vystaveni, @vystavil, @nazev_soubor, @poznamka, @id_blob, @portal )";
                                 
                    ParametryPrikazu Parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", os_cislo),
                        new VelmeZo("typ_dokumentu", typ_dokumentu, DbType.String),
                        new VelmeZo("datum_prijeti", datum_prijeti),
                        new VelmeZo("prijal", prijal, DbType.String),
                        new VelmeZo("datum_vystaveni", datum_vystaveni, DbType.DateTime),
                        new VelmeZo("vystavil", vystavil, DbType.String),
                        new VelmeZo("nazev_soubor", nazev_souboru, DbType.String),
                        new VelmeZo("poznamka", poznamka, DbType.String),
                        new VelmeZo("id_blob", id_blob, DbType.Int32),
                        new VelmeZo("portal", "p")
                    };
                    inserted_id = (int)SqlPrikaz.InsertWithSerial(sql, "dok_prijate", "id", ref Parametry, true);
                }
            }
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrijatyDokument(string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, byte[] data, out int? inserted_id)
        {
            // Uses the employee number and the cislo_pom value of Globals.OsCisloPomer, for
            // callers that do not pass an employee.
            InsertPrijatyDokument(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, typ_dokumentu, vystavil, datum_vystaveni, poznamka, datum_prijeti, nazev_souboru, data, out inserted_id);
        }

        /// <summary>
        /// Attaches the new record to bytes that are already stored. Ids of zero or below are
        /// ignored and inserted_id stays null. Field cleanup matches the other insert overload, so
        /// a change to one should be made in both.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertAndAttachToExistingInfoBlob(decimal os_cislo, short? cislo_pom, string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, int id_blob, out int? inserted_id)
        {
            inserted_id = null;

            if (id_blob > 0)
            {
                if (!datum_prijeti.HasValue)
                    datum_prijeti = DateTime.Now.Date;

                typ_dokumentu = Security.InputChecker.Text(typ_dokumentu, 7, "typ_dokumentu");

                if (vystavil != null && vystavil.Length > 50)
                    vystavil = vystavil.Substring(0, 50);
                vystavil = Security.InputChecker.Text(vystavil, "vystavil");

                if (poznamka != null && poznamka.Length > 50)
                    poznamka = poznamka.Substring(0, 50);
                poznamka = Security.InputChecker.Text(poznamka, "poznamka");

                string cast = "";

                if (nazev_souboru != null)
                {
                    nazev_souboru = nazev_souboru.Trim();
                    int pos = nazev_souboru.LastIndexOf('.');
                    if (pos >= 0)
                    {
                        cast = nazev_souboru.Substring(pos).Trim();
                        nazev_souboru = nazev_souboru.Substring(0, pos).Trim();
                    }
                    if (nazev_souboru.Length + cast.Length > 100)
                    {
                        nazev_souboru = nazev_souboru.Substring(0, 100 - cast.Length);
                    }
                    nazev_souboru += cast;

                    if (pos >= 0)
                    {
                        if (cast.Length == 1)
                            cast = "";
                        else cast = cast.Substring(1);
                    }
                }

                nazev_souboru = Security.InputChecker.Text(nazev_souboru, "nazev_souboru");

                // Same receiver rule as for new uploads: full name of the current or represented
                // user, at most 32 characters.
                string prijal = Pracovnik.CeleJmeno(Globals.OsCisloAktUserNeboZastupovany);
                if (prijal.Length > 32)
                    prijal = prijal.Substring(0, 32);

                string sql = "INSERT INTO dok_prijate " +
                             "( id, os_cislo, typ_dokumentu, datum_prijeti, prijal, datum_vystaveni, vystavil, nazev_soubor, poznamka, id_blob, portal ) " +
                             "VALUES " +
                             "( {0}, @os_cislo, @typ_dokumentu, @datum_prijeti, @prijal, @datum_vystaveni, @vystavil, @nazev_soubor, @poznamka, @id_blob, @portal )";
                                 
                ParametryPrikazu Parametry = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", os_cislo),
                    new VelmeZo("typ_dokumentu", typ_dokumentu, DbType.String),
                    new VelmeZo("datum_prijeti", datum_prijeti),
                    new VelmeZo("prijal", prijal, DbType.String),
                    new VelmeZo("datum_vystaveni", datum_vystaveni, DbType.DateTime),
                    new VelmeZo("vystavil", vystavil, DbType.String),
                    new VelmeZo("nazev_soubor", nazev_souboru, DbType.String),
                    new VelmeZo("poznamka", poznamka, DbType.String),
                    new VelmeZo("id_blob", id_blob, DbType.Int32),
                    new VelmeZo("portal", "p")
                };
                // The blob is then given usage code 13, the same code the other overload passes
                // when it stores new bytes. The pouziti<>13 condition skips rows that already
                // carry that code.
                inserted_id = (int)SqlPrikaz.InsertWithSerial(sql, "dok_prijate", "id", ref Parametry, true);

                // zapsani rezimu pouziti do tabulky info_blob
                SqlPrikaz.ExecuteNonQuery("update info_blob set pouziti=13 where id=@id_blob and pouziti<>13", true, new ParametryPrikazu()
                {
                    new VelmeZo("id_blob", id_blob, DbType.Int32)
                });
            }
        }
    }
}
