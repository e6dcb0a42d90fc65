/*
 * Keeps binary payloads in the info_blob table, with their metadata (md5, pripona, kodovani,
 * komprese, sdil_uloz) in an info_blob2 row that shares the same id. Write hashes the raw bytes
 * and zips them when komprese is 1. Under certain conditions it stores the bytes as a file
 * ksinfoblob_<id>.dat in the Dok_SdileneUloz directory instead of the informace column. Read
 * reverses this: when sdil_uloz is "a" it reads that file, and in both cases it passes the bytes
 * through GetNullOrData.GetBlob with the komprese flag. The pouziti code of a row selects an
 * InfoBlobPopis entry, which drives ReadString, the search for unreferenced rows and the duplicate
 * repair. Blob links pack a BlobResourceParameters object into a Blob.aspx query string, and
 * DecodeBlobUrl unpacks it the same way in reverse.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using DocumentFormat.OpenXml.Spreadsheet;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Windows.Zip;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using static AlriDor.Extensions.StringExtensions;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Reflection;
using System.IO.Compression;
using System.Runtime.Remoting.Messaging;


namespace AlriDor.InfoBlob
{
    /// <summary>
    /// A static facade over info_blob and info_blob2 with nested row and descriptor types. The
    /// outer class keeps no state, so each call goes straight to the database, the Dok_SdileneUloz
    /// directory or both.
    /// </summary>
    public class InfoBlob
    {
        #region static metody
        /// <summary>
        /// načte BO Blob z DB podle id
        /// </summary>
        /// <param name="id">primární klíč z tabulky INFO_BLOB</param>
        /// <returns>objekt byte[] Blob nebo null pokud záznam s tímto ID neexistuje</returns>
        public static byte[] Read(int id)
        {
            // Delegates to the full Read overload, so file-stored rows and the komprese handling
            // are covered here as well. Only informace is returned, and an unknown id gives null.
            InfoBlobRadek item1;

            if (Read(id, out item1))
            {
                return item1.informace;
            }
            return null;
        }

        /// <summary>
        /// načte BO Blob z DB podle id,
        /// pokud má nastaveno sdil_uloz == 'a', nahrazuje informace z DB bloby z adresáře sdíleného uložiště, nastaveného v Dok_SdileneUloz
        /// </summary>
        /// <param name="id">primární klíč z tabulky INFO_BLOB</param>
        /// <param name="item">strukturu záznamu pro detailní popis, popřípadě null, pokud záznam s tímto ID neexistuje</param>
        /// <returns>true - načteno, false - záznam s tímto ID neexistuje</returns>
        public static bool Read(int id, out InfoBlobRadek item)
        {
            // Set first so the out parameter is null when no row matches; the return value at the
            // end is derived from it.
            item = null;
            string sql;

            // The LEFT OUTER JOIN lets a row without an info_blob2 record still load, with md5,
            // pripona, kodovani, komprese and sdil_uloz all coming back null.
            sql = "SELECT b.id, b.os_cislo, b.cislo_pom, b.pouziti, b.datum_od, b.datum_do, b.informace, " +
                        "b2.md5, b2.pripona, b2.kodovani, b2.komprese, b2.sdil_uloz " +
                    "FROM info_blob b LEFT OUTER JOIN info_blob2 b2 ON b.id = b2.id " +
                    "WHERE b.id = @id";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, id),
            };

            IDataReader readerBlob = null;
            try
            {
                readerBlob = SqlPrikaz.ExecuteReader(sql, ref pars);
                // Only the first row from the reader is used; if the id occurs more than once (the
                // case GetDuplicity looks for), the other rows are ignored.
                if (readerBlob.Read())
                {
                    // The casts to int, decimal and short assume id, os_cislo and pouziti are not
                    // NULL; casting a null nullable value throws InvalidOperationException.
                    item = new InfoBlobRadek((int)GetNullOrData.GetInt32(readerBlob, "id"));
                    item.os_cislo = (decimal)GetNullOrData.GetDecimal(readerBlob, "os_cislo");
                    item.cislo_pom = GetNullOrData.GetInt16(readerBlob, "cislo_pom");
                    item.pouziti = (short)GetNullOrData.GetInt16(readerBlob, "pouziti");
                    item.datum_od = GetNullOrData.GetDateTime(readerBlob, "datum_od");
                    item.datum_do = GetNullOrData.GetDateTime(readerBlob, "datum_do");
                    item.komprese = GetNullOrData.GetInt16(readerBlob, "komprese");
                    item.md5 = GetNullOrData.GetString(readerBlob, "md5");
                    item.pripona = GetNullOrData.GetString(readerBlob, "pripona");
                    item.kodovani = GetNullOrData.GetInt32(readerBlob, "kodovani");
                    item.sdil_uloz = GetNullOrData.GetString(readerBlob, "sdil_uloz");
                    // The informace column is read only when sdil_uloz is not "a"; null, which a
                    // missing info_blob2 row produces, counts as data held in the database.
                    if ((item.sdil_uloz == null) || (item.sdil_uloz != "a"))
                    {
                        // GetBlob receives the komprese flag. When that flag is 1, the row is
                        // marked dekompresovano, which tells later code that informace already
                        // holds the unpacked content and must not be unpacked again.
                        item.informace = GetNullOrData.GetBlob(readerBlob, "informace", item.komprese);
                        if ((item.komprese ?? 0) == 1)
                        {
                            item.dekompresovano = true;
                        }
                    }
                }
            }
            finally
            {
                #region Zavření
                // Closed and disposed in finally, so the reader is released even when a column
                // conversion throws part way through the row.
                if (readerBlob != null)
                {
                    if (!readerBlob.IsClosed)
                    {
                        readerBlob.Close();
                    }
                    readerBlob.Dispose();
                }
                #endregion
            }
            // File-stored rows are handled only after the reader is closed, so the file read does
            // not keep the database reader open.
            if ((item != null) && (item.sdil_uloz != null) && (item.sdil_uloz == "a"))
            {
                string path;
                path = Funkce.Parametr_cti.Get("Dok_SdileneUloz");
                // A row marked "a" with no directory configured is treated as an error rather than
                // returned with an empty payload.
                if ((path == null) || (path.Length == 0))
                {
                    throw new Exception("Soubor se nachází na sdíleném uložišti, ale to není nastaveno v rozšiřujícím parametru Dok_SdileneUloz");
                }
                // The file name is built from the id alone; for id 42 it is
                // <dir>\ksinfoblob_42.dat. Write and Delete use the same pattern, so all three
                // must change together.
                path = path + "\\ksinfoblob_" + id.ToString() + ".dat";
                if (!string.IsNullOrWhiteSpace(path))
                {
                    path = path.Trim();
                    item.informace = new byte[0];
                    try
                    {
                        // The file holds the bytes exactly as Write stored them, zipped when
                        // komprese was 1, so the same GetBlob step used for the column is applied
                        // here.
                        item.informace = File.ReadAllBytes(path);
                        item.informace = GetNullOrData.GetBlob(item.informace, item.komprese);
                        if ((item.komprese ?? 0) == 1)
                        {
                            item.dekompresovano = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any I/O failure is rethrown as a plain Exception with the original
                        // message appended; the original exception is not attached as
                        // InnerException.
                        throw new Exception("Nepodařilo se načíst soubor ze sdíleného uložiště. " + e.Message);
                    }
                }
            }
            // True exactly when a row with this id was found in info_blob, whatever its payload.
            return item != null;
        }

        /// <summary>
        /// načte BO Blob z DB podle id
        /// </summary>
        /// <param name="id">primární klíč z tabulky INFO_BLOB</param>
        /// <returns>pole se záznamy. 0 nebo 1 prvek</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<InfoBlobRadek> ReadItem(int id)
        {
            List<InfoBlobRadek> enumList;

            // Builds a list of zero or one item. The DataObjectMethod(Select) attribute lets
            // data-source controls bind to this method as their select operation.
            enumList = new List<InfoBlobRadek>();

            InfoBlobRadek item1;

            if (Read(id, out item1))
            {
                enumList.Add(item1);
            }
            return enumList;
        }

        /// <summary>
        /// načte textový Blob z DB podle id
        /// </summary>
        /// <param name="id">primární klíč z tabulky INFO_BLOB</param>
        /// <returns>textový řetězec</returns>
        public static string ReadString(int id)
        {
            InfoBlobRadek item1;
            // The bool result is ignored; a null item1 is what signals a missing row below.
            Read(id, out item1);

            if (item1 != null)
            {
                // Looks up the descriptor for the row's pouziti. FirstOrDefault gives null for
                // codes not in the catalogue; for example, 89 is skipped in GetPopisy, so such a
                // row is still decoded as text.
                InfoBlobPopis popis = getPopisy(new List<short> { item1.pouziti }).FirstOrDefault();
                // jedna se o zpetnou kompatibilitu, pokud neni nalezen popis, jedna se o text
                if ((popis == null) || (popis.typ == 1))
                {
                    // With no stored code page, SqlPrikaz.ByteArrayToString decides the
                    // conversion. Otherwise the stored number is used as a code page, for example
                    // 1250 for Encoding.GetEncoding(1250).
                    if (!item1.kodovani.HasValue)
                    {
                        return SqlPrikaz.ByteArrayToString(item1.informace);
                    }
                    else
                    {
                        Encoding enkoder = System.Text.Encoding.GetEncoding((int)item1.kodovani);
                        return enkoder.GetString(item1.informace);
                    }
                }
                else
                {
                    // Non-text blobs yield a size message instead of content. The custom format
                    // groups digits by three with literal spaces, so 1234567 ends in "1 234 567",
                    // and the unused leading groups still emit their spaces.
                    return "BLOB není text. Velikost: " + ((long)item1.informace.Length).ToString("### ### ### ### ### ### ### ##0") + " bytes";
                }
            }
            // An unknown id returns a formatted message rather than null or an exception, so
            // callers cannot tell this result apart from real content by type.
            return ReadGlobalResource.ZmenaTextu("BLOB {0} není v databázi", id);
        }

        public static void ReadToFile(int id, string outfilePath)
        {
            InfoBlobRadek blob;
            // Read prepares the bytes (file lookup, komprese handling) before they are written, so
            // the output file holds the content in the form Read returns, not the raw column
            // value.
            Read(id, out blob);
            try
            {
                System.IO.File.WriteAllBytes(outfilePath, blob.informace);
            }
            catch (Exception exc)
            {
                // Write failures are rethrown as a plain Exception carrying only the original
                // message text.
                throw new Exception("Data se nepodařilo zapsat do souboru, chyba " + exc.Message);
            }
        }

        /// <summary>
        /// uloží byte[] blob na DB
        /// </summary>        
        /// <param name="item">záznam s informacemi o blobu</param>
        public static void Write(ref InfoBlobRadek item)
        {
            int? id = null;
            // An id of 0 marks a new row. It is passed on as null, so the full overload skips the
            // existence check and inserts.
            if (item.id != 0)
            {
                id = item.id;
            }
            // Always passes deleteIfNull and dbarch as true, so an empty informace removes the
            // stored row instead of saving an empty one.
            Write(ref id, item.os_cislo, item.cislo_pom, item.pouziti, item.datum_od, item.datum_do, item.informace, true, item.kodovani, item.komprese, item.pripona, true);
            // Copies the id chosen by the full overload back into the row, which may be a newly
            // generated key.
            item.id = id.Value;
        }

        /// <summary>
        /// uloží byte[] blob na DB
        /// </summary>
        /// <param name="id">primární klíč. pokud je null nebo 0, vytvoří se nový záznam a id se nastaví</param>
        /// <param name="os_cislo">osobní číslo klienta volajícího si data </param>
        /// <param name="cislo_pom">číslo pomocné</param>
        /// <param name="pouziti">použití blob (viz popis co který blob znamená)</param>
        /// <param name="datum_od">datum od, kdy je platnost blobu</param>
        /// <param name="datum_do">datum do</param>
        /// <param name="bInformace">bytové pole obsahující info BLOB</param>
        /// <param name="deleteIfNull">je-li true a informace je prázdná, pak se záznam smaže realizací Delete</param>
        /// <param name="kodovani">pokud jde o znakový řetězec v nastavené kódové stránce (ISO-8859-1, Windows-1250 atd.), uvést, jde-li o jiná data, tak == null</param>
        /// <param name="komprese">pokud == 1, data se komprimují</param>
        /// <param name="pripona">pokud uvedeno, je nastavena přípona souboru</param>
        /// <param name="dbarch">parametr pro SqlPrikaz.ExecuteNonQuery při zápisu do info_blob2</param>
        public static void Write(ref int? id, decimal? os_cislo, short? cislo_pom, short pouziti, DateTime? datum_od, DateTime? datum_do, byte[] bInformace, bool deleteIfNull, int? kodovani, short? komprese, string pripona, bool dbarch = true)
        {
            // A missing os_cislo is stored as 0, never as NULL.
            os_cislo = os_cislo ?? Decimal.Zero;

            // je-li id nastaveno, ověříme, zda záznam v DB existuje
            ParametryPrikazu pars;
            // When an id is given, it is replaced by the result of this lookup. If no such row
            // exists, id becomes null and a new row with a fresh key is inserted below. For
            // example, id 500 with no row 500 returns a different id through the ref parameter.
            if (id.HasValue)
            {
                pars = new ParametryPrikazu
                    {
                        new VelmeZo("id", DbType.Int32, id),
                    };

                id = SqlPrikaz.ExecuteScalar<int?>("SELECT id FROM info_blob WHERE id = @id", null, ref pars);
            }

            // chce uzivatel smazat prazdny blob?
            if (deleteIfNull)
            {
                // With deleteIfNull, a null or empty payload deletes an existing row through
                // Delete, which also removes a stored file and the info_blob2 row. It then returns
                // with id set to null. For a new row, nothing is written at all.
                if ((bInformace == null) || (bInformace.Length == 0))
                {
                    if (id.HasValue)
                    {
                        Delete(pouziti, (int)id);
                        id = null;
                    }
                    return;
                }
            }

            // je contant blobu nullovy, nahradime prazdnym polem, jednak kvuli ostatnim funkcim nad polem, ale hlavne kvuli MS SQL, ktery do DB ulozi misto nuly prazdne pole, takze se s ni chova jako s daty, a je treba kontrolovat i pole na velikost,... misto jen nuly
            bInformace = bInformace == null ? new byte[]{} : bInformace;

            // hashovani
            string md5 = HashAndCrypto.GetHash(bInformace, HashAndCrypto.HashType.MD5);

            // komprese
            if (komprese == 1)
            {
                // Only the value 1 triggers zipping. Any other komprese value is stored in
                // info_blob2 as given, while the bytes stay unchanged.
                bInformace = bInformace.Zip();
            }

            // je-li zapnut prepinac, tak ulozi velky blob na sdileny adresar
            string sdil_uloz = "n";
            // Storing to the directory requires three things: Zakaznik.IsCurrent must match one of
            // the two codes, Dok_SdileneUloz must be non-empty, and pouziti must be 59 or 49. In
            // every other case sdil_uloz stays "n" and the bytes go into the column.
            string sdilUloz = Parametr_cti.Get("Dok_SdileneUloz");
            if (Zakaznik.IsCurrent("MELRETIA") || Zakaznik.IsCurrent("EVNODEX"))
            {
                if ((sdilUloz != null) && (sdilUloz.Length > 0))
                {
                    if ((pouziti == 59) || (pouziti == 49))
                    {
                        sdil_uloz = "a";
                        // The directory is checked before any database write, so a missing
                        // directory leaves both tables untouched.
                        if (!Directory.Exists(sdilUloz))
                        {
                            throw new Exception("Adresář " + sdilUloz + " určený rozšiřujícím parametrem Dok_SdileneUloz neexistuje, soubor nelze uložit!");
                        }
                    }
                }
            }

            // The id parameter is bound even for inserts. The insert text instead keeps a {0}
            // placeholder in the id position, which is handed to SqlPrikaz.InsertWithSerial
            // together with the table and key column names; it returns the new id.
            pars = new ParametryPrikazu
                {
                    new VelmeZo("id", DbType.Int32, id),
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                    new VelmeZo("pouziti", DbType.Int16, pouziti),
                    new VelmeZo("datum_od", DbType.DateTime, datum_od),
                    new VelmeZo("datum_do", DbType.DateTime, datum_do),
                };
            // informace is bound only for database storage. For file storage the column is left
            // out of both the INSERT and the UPDATE, so an existing value is not overwritten
            // there.
            if (sdil_uloz == "n")
            {
                pars.Add(new VelmeZo("informace", DbType.Binary, bInformace));
            }

            // Both null and 0 count as a new row. After the existence check above, an id that
            // names a missing row has already become null.
            bool novyZaznam = (id == null || id == 0);
            // The UPDATE branch matches on both id and pouziti, so pouziti cannot be changed
            // through this method; a mismatching pouziti updates no info_blob row, yet info_blob2
            // is still written below.
            if (novyZaznam)
            {
                //uložíme si jen ty parametry, které se vloží do db
                string sql = "INSERT INTO info_blob (id, os_cislo, cislo_pom, pouziti, datum_od, datum_do " + ((sdil_uloz == "n") ? ", informace" : string.Empty) + ") VALUES ({0}, @os_cislo, @cislo_pom, @pouziti, @datum_od, @datum_do" + ((sdil_uloz == "n") ? ", @informace" : string.Empty) + ")";

                //zápis a přirazení hodnoty
                id = SqlPrikaz.InsertWithSerial(sql, "info_blob", "id", ref pars);
            }
            else
            {
                // udpatujeme to, co se ma aktualizovat
                SqlPrikaz.ExecuteNonQuery("UPDATE info_blob SET os_cislo = @os_cislo, cislo_pom = @cislo_pom, pouziti = @pouziti, datum_od = @datum_od, datum_do = @datum_do" + ((sdil_uloz == "n") ? ", informace = @informace" : string.Empty) + " WHERE id = @id AND pouziti = @pouziti", ref pars);
            }

            // The file is written after the row exists, because a new row's file name needs the id
            // returned by the insert.
            if (sdil_uloz == "a")
            {
                try
                {
                    System.IO.File.WriteAllBytes(sdilUloz + "\\ksinfoblob_"+id+".dat", bInformace);
                }
                catch (Exception exc)
                {
                    // A failed file write is rethrown after the info_blob row has already been
                    // inserted or updated.
                    throw new Exception("Soubor se nepodařilo zapsat do sdíleného uložiště, chyba " + exc.Message);
                }
            }
          
            #region Vyhledání info_blob2 a jejich následný update či insert            
            // info_blob2 is written by a separate lookup followed by an insert or update, both
            // keyed by the same id as info_blob.
            pars = new ParametryPrikazu
                    {
                        new VelmeZo("id", DbType.Int32, id),
                        new VelmeZo("md5", DbType.String, md5),
                        new VelmeZo("pripona", DbType.String, pripona),
                        new VelmeZo("kodovani", DbType.Int32, kodovani),
                        new VelmeZo("komprese", DbType.Int16, komprese),
                        new VelmeZo("sdil_uloz", DbType.String, sdil_uloz),
                    };

            // Returns null when no metadata row exists yet, which selects the INSERT branch.
            var id2 = SqlPrikaz.ExecuteScalar<int?>("SELECT id FROM info_blob2 WHERE id = @id", ref pars);
            // id2 is added after the lookup. The UPDATE matches on it, and it equals id whenever
            // the metadata row exists.
            pars.Add(new VelmeZo("id2", DbType.Int32, id2));
            if (id2 == null)
            {
                string sql = "INSERT INTO info_blob2 ( id, md5, pripona, kodovani, komprese, sdil_uloz ) VALUES ( @id, @md5 ,@pripona, @kodovani, @komprese, @sdil_uloz )";
                // dbarch only chooses between two ExecuteNonQuery overloads; the extra true
                // argument is interpreted by SqlPrikaz.
                if (dbarch)
                {
                    SqlPrikaz.ExecuteNonQuery(sql, ref pars, true);
                }
                else
                {
                    SqlPrikaz.ExecuteNonQuery(sql, ref pars);
                }
            }
            else
            {
                string sql = "UPDATE info_blob2 SET md5 = @md5, pripona = @pripona, kodovani = @kodovani, komprese = @komprese, sdil_uloz = @sdil_uloz WHERE id = @id2";
                if (dbarch)
                {
                    SqlPrikaz.ExecuteNonQuery(sql, ref pars, true);
                }
                else
                {
                    SqlPrikaz.ExecuteNonQuery(sql, ref pars);
                }
            }

            // An existing row that now goes to the directory still holds its old column content,
            // because the UPDATE above leaves informace out. This statement clears it, so only the
            // file holds the data, as happens when MoveToSdilUloz rewrites a row.
            if (!novyZaznam && (sdil_uloz == "a"))
            {
                pars = new ParametryPrikazu
                    {
                        new VelmeZo("id", DbType.Int32, id),
                    };
                SqlPrikaz.ExecuteNonQuery("UPDATE info_blob SET informace = NULL WHERE id = @id", ref pars);
            }
            #endregion
        }

        /// <summary>
        /// přesune soubor uložený v DB na sdílený disk
        /// </summary>
        public static void MoveToSdilUloz(int id)
        {
            string sdilUloz;
            // Checks the parameter and the directory before reading, so a misconfiguration fails
            // before any data is touched.
            sdilUloz = Funkce.Parametr_cti.Get("Dok_SdileneUloz");
            if ((sdilUloz == null) || (sdilUloz.Length == 0))
            {
                throw new Exception("Není nastaven rozšiřující parametr Dok_SdileneUloz!");
            }

            if (!Directory.Exists(sdilUloz))
            {
                throw new Exception("Adresář " + sdilUloz + " určený rozšiřujícím parametrem Dok_SdileneUloz neexistuje!");
            }

            // Read returns the payload after the komprese handling, and Write(ref) reapplies
            // compression from item1.komprese. Write moves the bytes to the directory only under
            // its own Zakaznik and pouziti conditions; otherwise this call just rewrites the row
            // in the database.
            if (InfoBlob.Read(id, out InfoBlob.InfoBlobRadek item1))
            {
                // Empty payloads are skipped, because Write(ref) would delete such a row under its
                // deleteIfNull rule.
                if ((item1.informace != null) && (item1.informace.Length > 0))
                {
                    InfoBlob.Write(ref item1);
                }
            }
            else
            {
                // An id with no info_blob row is reported as an error rather than ignored.
                throw new Exception("Data se nepodařilo načíst!");
            }
        }

        public static void WriteFromFile(ref int? id, decimal? os_cislo, short? cislo_pom, short pouziti, DateTime? datum_od, DateTime? datum_do, string filePath)
        {
            byte[] bInformace;

            bInformace = new byte[0];
            try
            {
                // The whole file is loaded into memory; any read error is rethrown with only its
                // message.
                bInformace = System.IO.File.ReadAllBytes(filePath);
            }
            catch (Exception exc)
            {
                throw new Exception("Nepodařilo se načíst soubor. " + exc.Message);
            }

            string pripona;
            pripona = null;
            int tecka;
            // The extension is the text after the last dot, so "report.v2.pdf" gives "pdf". A dot
            // at position 0 or no dot at all leaves pripona null.
            tecka = filePath.LastIndexOf('.');
            if (tecka > 0)
            {
                pripona = filePath.Substring(tecka + 1);
            }
            // No code page and no compression are passed, and deleteIfNull is true, so an empty
            // file deletes the existing blob instead of storing zero bytes.
            Write(ref id, os_cislo, cislo_pom, pouziti, datum_od, datum_do, bInformace, true, null, null, pripona);
        }

        /// <summary>
        /// smaže informační blob z DB
        /// </summary>
        /// <param name="pouziti">použití blobu</param>
        /// <param name="id">primární klíč z tabulky INFO_BLOB</param>
        public static void Delete(short pouziti, Int32 id)
        {
            // zjistíme, zda se jedná o sdílené úložiště, pokud ano, smažeme soubor ze sdíleného místa
            string sdilUloz = SqlPrikaz.ExecuteScalarString("SELECT sdil_uloz FROM info_blob2 WHERE id = " + id.ToString(), "n");
            // The flag comes from info_blob2 with "n" as the default, so a row without metadata is
            // treated as database storage and no file is touched.
            if ((sdilUloz != null) && (sdilUloz.Length > 0) && (sdilUloz == "a"))
            {
                string path;
                path = Funkce.Parametr_cti.Get("Dok_SdileneUloz");
                if ((path == null) || (path.Length == 0))
                {
                    throw new Exception("Soubor se nachází na sdíleném uložišti, ale to není nastaveno v rozšiřujícím parametru Dok_SdileneUloz");
                }
                // Same file name pattern as Read and Write. File.Delete does not throw when the
                // file is already missing, so only real I/O errors reach the catch.
                path = path + "\\ksinfoblob_" + id.ToString() + ".dat";
                if (!string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Nepodařilo se smazat soubor ze sdíleného uložiště. " + e.Message);
                    }
                }
            }

            // The file is removed before the rows, so if the file delete throws, both rows remain.
            // The info_blob delete also requires a matching pouziti, while info_blob2 is deleted
            // by id alone.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id = " + id.ToString() + " AND pouziti = " + pouziti.ToString(), true, null);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob2 WHERE id = " + id.ToString(), true, null);
        }

        /// <summary>
        /// Collects every info_blob row whose id occurs more than once and compares it with the row
        /// before it, setting info_status as it goes. DejDuplicity, DejDuplicity_CSV and
        /// OpravDuplicity all consume its result.
        /// </summary>
        private static List<InfoBlobRadek> GetDuplicity()
        {
            #region Načtení z info_blob            
            var sql = "SELECT b.id, b.os_cislo, b.cislo_pom, b.pouziti, b.datum_od, b.datum_do, b.informace " +
                        "FROM info_blob b " +
                        "WHERE b.id IN (" +
                            "SELECT id " +
                            "FROM info_blob b3 " +
                            "GROUP BY b3.id " +
                            "HAVING COUNT(*) > 1" +
                        ") " +
                        "ORDER BY b.id";

            // Loads the metadata for the same duplicated ids once, instead of querying per row.
            var info_blob2 = SqlPrikaz.ExecuteToList<InfoBlobRadek>("SELECT b2.id, b2.md5, b2.pripona, b2.kodovani, b2.komprese " +
                                                                    "FROM info_blob2 b2 " +
                                                                    "WHERE b2.id IN (" +
                                                                            "SELECT id " +
                                                                            "FROM info_blob b3 " +
                                                                            "GROUP BY b3.id " +
                                                                            "HAVING COUNT(*) > 1" +
                                                                        ") " +
                                                                    "ORDER BY b2.id", false);
            // Builds a two-level lookup, id then md5, so each data row can find the info_blob2
            // record whose hash matches its own content.
            var info_blob2_dict = info_blob2.GroupBy(x => x.id)
                                            .ToDictionary(g => g.Key,
                                                g => g.GroupBy(y => y.md5)
                                                      .ToDictionary(x => x.Key, x => x.ToList()));
            #endregion

            #region Načtení dat a Tvorba výsledného seznamu
            List<InfoBlobRadek> enumList = new List<InfoBlobRadek>();

            IDataReader readerBlob = null;
            try
            {
                readerBlob = SqlPrikaz.ExecuteReader(sql);
                while (readerBlob.Read())
                {
                    int id;
                    id = (int)GetNullOrData.GetInt32(readerBlob, "id");

                    InfoBlobRadek wbr = new InfoBlobRadek(id);
                    wbr.os_cislo = (decimal)GetNullOrData.GetDecimal(readerBlob, "os_cislo");
                    wbr.cislo_pom = GetNullOrData.GetInt16(readerBlob, "cislo_pom");
                    wbr.pouziti = (short)GetNullOrData.GetInt16(readerBlob, "pouziti");
                    wbr.datum_od = GetNullOrData.GetDateTime(readerBlob, "datum_od");
                    wbr.datum_do = GetNullOrData.GetDateTime(readerBlob, "datum_do");
                    // Reads the raw column without the komprese flag, because the matching
                    // metadata row is not known yet.
                    wbr.informace = GetNullOrData.GetBlob(readerBlob, "informace", null);
                    try
                    {
                        // Tries to unzip every payload. A failure is taken to mean the data was
                        // stored unpacked, and the bytes are kept as they are.
                        wbr.informace = wbr.informace.UnZip();
                        wbr.dekompresovano = true;
                    }
                    catch
                    {
                        // Není komprimováno. Není potřeba dělat nic zvláštního.
                    }

                    // The hash is taken from the unpacked bytes, which matches how Write hashes
                    // before zipping. A null payload gets an empty string, so it matches no md5
                    // key.
                    wbr.info_md5 = wbr.informace == null ? string.Empty : HashAndCrypto.GetHash(wbr.informace, HashAndCrypto.HashType.MD5);

                    Dictionary<string, List<InfoBlobRadek>> grpMd5;
                    // Metadata is copied only from an info_blob2 record whose md5 equals this
                    // row's content hash. Otherwise md5, pripona, kodovani and komprese stay null,
                    // and md5_shoda is false.
                    if (info_blob2_dict.TryGetValue(id, out grpMd5))
                    {
                        List<InfoBlobRadek> grpIdMd5;
                        if (grpMd5.TryGetValue(wbr.info_md5, out grpIdMd5))
                        {
                            wbr.md5 = grpIdMd5.FirstOrDefault()?.md5;
                            wbr.pripona = grpIdMd5.FirstOrDefault()?.pripona;
                            wbr.kodovani = grpIdMd5.FirstOrDefault()?.kodovani;
                            wbr.komprese = grpIdMd5.FirstOrDefault()?.komprese;
                        }
                    }

                    // Each row is compared only with the previous one, which the ORDER BY id keeps
                    // within the same id. The first row of a group keeps 0 until the next row sets
                    // both.
                    if (enumList.Count > 0)
                    {
                        InfoBlobRadek prevrec = enumList[enumList.Count - 1];
                        short infoStatus = 1;
                        // Trace for two rows with id 7: pouziti 13 and 14 with different hashes
                        // gives 1; the same pouziti with different content gives 3; the same
                        // pouziti, hash, os_cislo and cislo_pom gives 2; different pouziti but the
                        // same hash gives 3.
                        if (wbr.id == prevrec.id)
                        {
                            infoStatus = 1;
                            if (wbr.pouziti == prevrec.pouziti)
                            {
                                infoStatus = 3;
                                if ((wbr.info_md5 == prevrec.info_md5) && (wbr.os_cislo == prevrec.os_cislo))
                                {
                                    if (wbr.cislo_pom == prevrec.cislo_pom)
                                    {
                                        infoStatus = 2;
                                    }

                                    if ((infoStatus == 2) && (wbr.popis.tabulka_pole.Count() == 1))
                                    {
                                        infoStatus = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (wbr.info_md5 == prevrec.info_md5)
                                {
                                    infoStatus = 3;
                                }
                            }

                            // Both rows get the result. With three rows under one id, the middle
                            // row's status is overwritten by its comparison with the third.
                            wbr.info_status = infoStatus;
                            prevrec.info_status = infoStatus;
                        }
                    }

                    enumList.Add(wbr);
                }
            }
            finally
            {
                #region Zavření
                if (readerBlob != null)
                {
                    if (!readerBlob.IsClosed)
                    {
                        readerBlob.Close();
                    }
                    readerBlob.Dispose();
                }
                #endregion
            }
            return enumList;
            #endregion
        }



        /// <summary>
        /// vytvoří ručně CSV soubor
        /// </summary>
        static string ToCSV(List<InfoBlobRadek> aData)
        {
            // Despite the method name, fields are separated by tabs and each line ends with CRLF.
            // No quoting or escaping is applied to values.
            StringBuilder sb = new StringBuilder();

            int i = 0;
            // The header and each data line use the same reflection order of public instance
            // properties, so columns stay aligned. Private fields such as _zjisteny_typ are not
            // included.
            var props = typeof(InfoBlobRadek).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                sb.Append(prop.Name);
                sb.Append(i == props.Length - 1 ? "\r\n" : "\t");
                i++;
            }

            foreach (var item in aData)
            {
                i = 0;
                foreach (var prop in props)
                {
                    // Reading a property runs its getter, so lazy values like zjisteny_typ and
                    // zjistene_kodovani are computed here. A byte[] prints as its type name.
                    object value = prop.GetValue(item, null);
                    sb.Append(value == null ? "" : value.ToString());
                    sb.Append(i == props.Length - 1 ? "\r\n" : "\t");
                    i++;
                }
            }

            return sb.ToString();
        }
        #endregion static metody

        #region Hypertextové odkazy na info_blob
        /// <summary>
        /// Serialised to JSON as the payload of a Blob.aspx link. _hash holds the first five
        /// characters of the stored md5, so a blob rewritten with different content gets a
        /// different URL.
        /// </summary>
        public class BlobResourceParameters
        {
            public string SessionId { get; set; }
            public int? id { get; set; }
            public decimal? os_cislo { get; set; }
            public BlobResourceType typ { get; set; }
            public int? MaxHeight { get; set; }
            public int? MaxWidth { get; set; }
            public int? MinHeight { get; set; }
            public int? MinWidth { get; set; }
            public string _hash { get; set; }
        }
        /// <summary>
        /// Stored as short; the JSON form of typ carries the numeric value because no string enum
        /// converter is configured.
        /// </summary>
        public enum BlobResourceType : short
        {
            Image = 0,
            Text = 1
        }

        /// <summary>
        /// Vrátí url na příslušný blob
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string GetBlobUrl(BlobResourceParameters pars)
        {
            // A null argument is replaced with an empty object, so the method always returns a
            // URL.
            pars = pars ?? new BlobResourceParameters();
            if (pars.id != null)
            {
                var pars_md5 = new ParametryPrikazu
                {
                    new VelmeZo("id", DbType.Int32, pars.id),
                };
                // Left(5) is reached only when an info_blob2 md5 exists; otherwise _hash becomes
                // null and appears as such in the JSON.
                pars._hash = SqlPrikaz.ExecuteScalar<string>("SELECT md5 FROM info_blob2 WHERE id = @id", ref pars_md5)?.Left(5);
            }

            // Encoding chain: JSON, then HashAndCrypto.Code with mode true and 14, then zip to
            // Base64, then URL encoding. DecodeBlobUrl must undo these steps in reverse order.
            string url = System.Web.HttpUtility.UrlEncode(HashAndCrypto.Code(Newtonsoft.Json.JsonConvert.SerializeObject(pars), true, 14).ZipToBase64());
            // Returns an application-relative "~/" path, which a server control or ResolveUrl
            // still has to map to the site root.
            return "~/Obecne/Blob.aspx?p=" + url;
        }
        /// <summary>
        /// Vrátí url na příslušný blob, platná pro html použití (pro konzistentní adresu je nutno odřezat SessionId)
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string GetBlobHtmlUrl(BlobResourceParameters pars)
        {
            // Same null handling and hash lookup as GetBlobUrl, so both methods produce the same p
            // value for the same input.
            pars = pars ?? new BlobResourceParameters();
            if (pars.id != null)
            {
                var pars_md5 = new ParametryPrikazu
                {
                    new VelmeZo("id", DbType.Int32, pars.id),
                };
                pars._hash = SqlPrikaz.ExecuteScalar<string>("SELECT md5 FROM info_blob2 WHERE id = @id", ref pars_md5)?.Left(5);
            }

            string url = System.Web.HttpUtility.UrlEncode(HashAndCrypto.Code(Newtonsoft.Json.JsonConvert.SerializeObject(pars), true, 14).ZipToBase64());
            // VirtualPathUtility.ToAbsolute turns "~/" into the application's virtual root, giving
            // a path that can be used directly in markup.
            return System.Web.VirtualPathUtility.ToAbsolute("~/") + "Obecne/Blob.aspx?p=" + url;
        }
        /// <summary>
        /// Dekóduje rozbalí parametry
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static InfoBlob.BlobResourceParameters DecodeBlobUrl(string pars)
        {
            try
            {
                // Reverses GetBlobUrl's chain: Base64 unzip, then Code with mode false and the
                // same 14, then JSON deserialisation. The caller passes the p value after URL
                // decoding.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<InfoBlob.BlobResourceParameters>(HashAndCrypto.Code(pars.UnZipFromBase64(), false, 14));
            }
            catch (Exception)
            {
                // Any failure in unzipping, decoding or deserialising returns null, so callers
                // must treat null as an invalid link.
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Popis jednotlivých typů blobů
        /// </summary>
        public class InfoBlobPopis
        {
            /// <summary>
            /// konstruktor
            /// </summary>            
            public InfoBlobPopis(short pouziti, List<string> tabulka, short typ, string autor, string popis)
                : base()
            {
                // Stores the values as given; the tabulka list is kept by reference.
                this.pouziti = pouziti;
                this.tabulka_pole = tabulka;
                this.typ = typ;
                this.popis = popis;
                this.autor = autor;
            }
            /// <summary>
            /// Leaves autor and popis null, which is how most catalogue entries are built.
            /// </summary>
            public InfoBlobPopis(short pouziti, List<string> tabulka, short typ)
                : this(pouziti, tabulka, typ, null, null)
            {
            }
            /// <summary>
            /// The code stored in info_blob.pouziti; GetPopis finds an entry by linear search on
            /// this value.
            /// </summary>
            public short pouziti { get; set; }
            /// <summary>
            /// Each entry has the form "table.column" and is split on '.' by getZtracene and
            /// OpravDuplicity. An empty list means no known referencing column, and getZtracene
            /// skips such codes.
            /// </summary>
            public List<string> tabulka_pole { get; set; }
            /// <summary>
            /// 0 .. obecny typ (libovolný), 1 .. text
            /// </summary>
            public short typ { get; set; }
            public string autor { get; set; }
            public string popis { get; set; }

            /// <summary>
            /// Builds a new list on every call, so callers can filter or change it freely. The
            /// popis property of each row calls this on every access.
            /// </summary>
            public static List<InfoBlobPopis> GetPopisy()
            {                
                // typ 1 marks text for ReadString; typ 0 makes ReadString return a size message.
                // Codes that are not listed, such as 89, have no entry.
                var seznam = new List<InfoBlobPopis>()
                {
                    new InfoBlobPopis(0, new List<string>(), 1),
                    new InfoBlobPopis(1, new List<string>{"uraz_form.cinn"}, 1),
                    new InfoBlobPopis(2, new List<string>{"uraz_form.dr_pr"}, 1),
                    new InfoBlobPopis(3, new List<string>{"uraz_form.dr_zran"}, 1),
                    new InfoBlobPopis(4, new List<string>{"uraz_form.popis"}, 1),
                    new InfoBlobPopis(5, new List<string>{"uraz_form.predpis"}, 1),
                    new InfoBlobPopis(6, new List<string>{"hz_hod_pol.id_poznamky"}, 1),
                    new InfoBlobPopis(7, new List<string>{"hz_hod_cil.id_poznamky"}, 1),
                    new InfoBlobPopis(8, new List<string>{"hod_krit.id_blobu"}, 1),
                    new InfoBlobPopis(9, new List<string>{"hz_kost.id_definice"}, 1),
                    new InfoBlobPopis(10, new List<string>{"hz_hod_slo.id_blobu"}, 1),
                    new InfoBlobPopis(11, new List<string>{"kompetence.id_blobu"}, 1),
                    new InfoBlobPopis(12, new List<string>(), 0, null, "záloha databáze - script"),
                    new InfoBlobPopis(13, new List<string>{"dok_prijate.id_blob"}, 0),
                    new InfoBlobPopis(14, new List<string>{"sablony_vl.id"}, 0),
                    new InfoBlobPopis(15, new List<string>(), 0, null, "kopie sestav do účetnictví pro MVČR (bez VZA)"),
                    new InfoBlobPopis(16, new List<string>(), 0, null, "kopie sestav do účetnictví pro MVČR (včetně VZA)"),
                    new InfoBlobPopis(17, new List<string>(), 1),
                    new InfoBlobPopis(18, new List<string>{"cis_cinnosti.id_blobu"}, 1),
                    new InfoBlobPopis(19, new List<string>{"gs_polozky.kody"}, 1),
                    new InfoBlobPopis(20, new List<string>{"gs_hlavicky.id_sql"}, 1),
                    new InfoBlobPopis(21, new List<string>{"ku_osob_pripl.id_blob"}, 1),
                    new InfoBlobPopis(22, new List<string>{"dok_agenda.vazba_blob"}, 0),
                    new InfoBlobPopis(23, new List<string>{"dok_agenda.vazba_blob"}, 0),
                    new InfoBlobPopis(24, new List<string>{"uraz_form.zdroj_id"}, 1),
                    new InfoBlobPopis(25, new List<string>{"uraz_form.pricina_id"}, 1),
                    new InfoBlobPopis(26, new List<string>{"uraz_form.opatreni_tech_id"}, 1),
                    new InfoBlobPopis(27, new List<string>{"uraz_form.opatreni_org_id"}, 1),
                    new InfoBlobPopis(28, new List<string>{"uraz_form.opatreni_jine_id"}, 1),
                    new InfoBlobPopis(29, new List<string>{"uraz_form.vyjad_bozp_id"}, 1),
                    new InfoBlobPopis(30, new List<string>{"uraz_form.vyjad_odboru_id"}, 1),
                    new InfoBlobPopis(31, new List<string>{"uraz_form.kontrola_op_id"}, 1),
                    new InfoBlobPopis(32, new List<string>{"uraz_form.vyjad_zam_id"}, 1),
                    new InfoBlobPopis(33, new List<string>{"adap_proc_hod.id_blob"}, 1),
                    new InfoBlobPopis(34, new List<string>{"zav_zam.id_blob"}, 0),
                    new InfoBlobPopis(35, new List<string>{"akce_dokumenty.id_blob"}, 0),
                    new InfoBlobPopis(36, new List<string>(), 0),
                    new InfoBlobPopis(37, new List<string>{"prukazy.id_blob"}, 0),
                    new InfoBlobPopis(38, new List<string>{"hz_sab_slo.id_blobu"}, 1),
                    new InfoBlobPopis(39, new List<string>{"workfl_stavy.id_email_pozn"}, 1),
                    new InfoBlobPopis(40, new List<string>(), 1),
                    new InfoBlobPopis(41, new List<string>(), 1),
                    new InfoBlobPopis(42, new List<string>(), 1),
                    new InfoBlobPopis(43, new List<string>(), 1),
                    new InfoBlobPopis(44, new List<string>(), 1),
                    new InfoBlobPopis(45, new List<string>{"zpravy.telo"}, 1),
                    new InfoBlobPopis(46, new List<string>{"zpr_prilohy.id_blob"}, 0),
                    new InfoBlobPopis(47, new List<string>{"zpravy.sablona"}, 1),
                    new InfoBlobPopis(48, new List<string>(), 0),
                    new InfoBlobPopis(49, new List<string>{"slc_nahrady.blobid1", "slc_nahrady.blobid2" }, 0),                    
                    new InfoBlobPopis(50, new List<string>{"hz_hod_roz.id_blobu"}, 1),
                    new InfoBlobPopis(51, new List<string>(), 1),
                    new InfoBlobPopis(52, new List<string>(), 1),
                    new InfoBlobPopis(53, new List<string>(), 1),
                    new InfoBlobPopis(54, new List<string>{"prtl_user_setting.id_blobu"}, 1),
                    new InfoBlobPopis(55, new List<string>{"prtl_obj_setting.id_blobu"}, 1),
                    new InfoBlobPopis(56, new List<string>(), 0),
                    new InfoBlobPopis(57, new List<string>(), 0),
                    new InfoBlobPopis(58, new List<string>{"tabulky.vlastni_definice"}, 1),
                    new InfoBlobPopis(59, new List<string>{"prilohy.id_info_blob"}, 0),
                    new InfoBlobPopis(60, new List<string>{"hz_hod_cil.id_kroky"}, 1),
                    new InfoBlobPopis(61, new List<string>{"vdj_polozky.blobid1"}, 0),
                    new InfoBlobPopis(62, new List<string>{"isoss_prenos.id_blob"}, 0),
                    new InfoBlobPopis(63, new List<string>(), 0),
                    new InfoBlobPopis(64, new List<string>{"zpr_sablony.sablona"}, 1),
                    new InfoBlobPopis(65, new List<string>{"zpr_sablony.sql_data"}, 1),
                    new InfoBlobPopis(66, new List<string>{"zpr_sablony.var_data"}, 1),
                    new InfoBlobPopis(67, new List<string>{"kalendar_plan.description_id"}, 1),
                    new InfoBlobPopis(68, new List<string>{"u_dok_prijate.id_blob"}, 0),
                    new InfoBlobPopis(69, new List<string>{"vybriz_dok_prijate.id_blob"}, 0),
                    new InfoBlobPopis(70, new List<string>{"hz_sku_cil.id_poznamky"}, 1),
                    new InfoBlobPopis(71, new List<string>{"hz_sez_sku_cil.id_adresati"}, 1),
                    new InfoBlobPopis(72, new List<string>{"slc_vozidla.image_id"}, 0),
                    new InfoBlobPopis(73, new List<string>(), 1),
                    new InfoBlobPopis(74, new List<string>(), 1),
                    new InfoBlobPopis(75, new List<string>(), 1),
                    new InfoBlobPopis(76, new List<string>(), 1),
                    new InfoBlobPopis(77, new List<string>(), 1),
                    new InfoBlobPopis(78, new List<string>(), 1),
                    new InfoBlobPopis(79, new List<string>(), 1),
                    new InfoBlobPopis(80, new List<string>(), 1),
                    new InfoBlobPopis(81, new List<string>(), 1),
                    new InfoBlobPopis(82, new List<string>(), 1),
                    new InfoBlobPopis(83, new List<string>{"dch_casy.id_foto"}, 0),
                    new InfoBlobPopis(84, new List<string>{"info_blob_klice.id_blobu"}, 1),
                    new InfoBlobPopis(85, new List<string>(), 1),
                    new InfoBlobPopis(86, new List<string>{"bulletin.id_telo"}, 1),
                    new InfoBlobPopis(87, new List<string>{"bulletin.id_image"}, 0),
                    new InfoBlobPopis(88, new List<string>{"hz_sku_cil.id_ocek_vystup"}, 1),
                    new InfoBlobPopis(90, new List<string>(), 1),
                    new InfoBlobPopis(91, new List<string>(), 1),
                    new InfoBlobPopis(92, new List<string>(), 1),
                    new InfoBlobPopis(93, new List<string>(), 1),
                    new InfoBlobPopis(94, new List<string>(), 1),
                    new InfoBlobPopis(95, new List<string>(), 1),
                    new InfoBlobPopis(96, new List<string>(), 1),
                    new InfoBlobPopis(97, new List<string>(), 1),
                    new InfoBlobPopis(98, new List<string>(), 1),
                    new InfoBlobPopis(99, new List<string>(), 1),
                    new InfoBlobPopis(100, new List<string>{"vo_definice.id_blobu"}, 1),
                    new InfoBlobPopis(101, new List<string>(), 1),
                    new InfoBlobPopis(102, new List<string>(), 0),
                    new InfoBlobPopis(103, new List<string>(), 0),
                    new InfoBlobPopis(104, new List<string>(), 1),
                    new InfoBlobPopis(105, new List<string>(), 1),
                    new InfoBlobPopis(106, new List<string>{"workfl_faze.id_sablony"}, 1),
                    new InfoBlobPopis(107, new List<string>{"webapi_row_permiss.id_permission"}, 1, "XA", "Řádková práva pro KS webAPI; XML"),
                    new InfoBlobPopis(108, new List<string>(), 1),
                    new InfoBlobPopis(109, new List<string>{"epodani.id_info_blob","epodani_stavy.id_info_blob"}, 1, "XB", "xml se zpravou pro cssz"),
                    new InfoBlobPopis(110, new List<string>{"ednp_zadost_multi.id_info_blob"}, 0, "XC", "přílohy k žádosti eDNP"),
                    new InfoBlobPopis(111, new List<string>(), 1, "XD", "soubor s daty pro přenos do účetnictví"),
                    new InfoBlobPopis(112, new List<string>{"dch_par_dne.id_blobu"}, 1, "XE 17.2.2026", "poznámky zadané do měsíční sumace ke každému dni, primárně pro VELNEVIO"),
                    new InfoBlobPopis(113, new List<string>{"jmhz_prilohy.id_blobu"}, 1, "XF 23.3.2026", "JMHZ - elektronické přílohy pro jednotlivé formuláře"),
                    new InfoBlobPopis(114, new List<string>{"bank_sabl_hlavicka.id_blob_hlavicka"}, 1, "XE 9.9.2026", "šablony pro homebanking hromadný příkaz-hlavička"),
                    new InfoBlobPopis(115, new List<string>{"bank_sabl_hlavicka.id_blob_transakce"}, 1, "XE 9.9.2026", "šablony pro homebanking hromadný příkaz-transakce"),
                    new InfoBlobPopis(116, new List<string>{"bank_sabl_hlavicka.id_blob_transakce_s"}, 1, "XE 9.9.2026", "šablony pro homebanking hromadný příkaz-transakce spol. převody"),
                    new InfoBlobPopis(117, new List<string>{"bank_sabl_hlavicka.id_blob_paticka"}, 1, "XE 9.9.2026", "šablony pro homebanking hromadný příkaz-patička"),                    
                };
                return seznam;
            }
        }

        /// <summary>
        /// detail popisu
        /// </summary>
        public class InfoBlobRadek
        {
            /// <summary>
            /// Backing field for info_status; it stays 0 unless GetDuplicity assigns a value.
            /// </summary>
            private short _info_status;

            /// <summary>
            /// Only id is set; every other field keeps its default until the caller fills it.
            /// </summary>
            public InfoBlobRadek(int id)
            {
                this.id = id;
            }

            public int id { get; set; }
            // osobní číslo, pro vlastnictví, kontrolu, apod
            public decimal os_cislo { get; set; }
            // číselná pomocná hodnota
            public short? cislo_pom { get; set; }
            // kod zdroje fce blobu (viz InfoBlobPopis)
            public short pouziti { get; set; }
            // agendy (tabulka.pole), které na blob odkazují
            public string agenda
            {
                // Joins the referencing columns with ", " and cuts the final separator. The entry
                // for code 109 gives "epodani.id_info_blob, epodani_stavy.id_info_blob", and an
                // empty list gives null.
                get
                {
                    string agendaList = null;
                    if (popis.tabulka_pole != null)
                    {
                        foreach (string tabulka in popis.tabulka_pole)
                        {
                            agendaList = agendaList + tabulka + ", ";
                        }
                        if (popis.tabulka_pole.Count > 0)
                        {
                            agendaList = agendaList.Substring(0, agendaList.Length - 2);
                        }
                    }
                    return agendaList;
                }
            }
            // od kdy platno
            public DateTime? datum_od { get; set; }
            // do kdy platno
            public DateTime? datum_do { get; set; }
            // informace v binarni podobne
            public byte[] informace { get; set; }
            // kontrolni soucet dat
            public string md5 { get; set; }
            // skutecny md5 obsahu
            public string info_md5 { get; set; }
            // Příznak, zda je předpočítané md5 shodně s vlastním výpočtem
            public bool md5_shoda { get { return (!string.IsNullOrEmpty(md5) && md5 == info_md5); } }
            // pripona souboru
            public string pripona { get; set; }
            // jaky typ souboru je v blobu na zaklade analyzy obsahu
            private ByteArraySnifferExtensions.FileKind? _zjisteny_typ;
            /// <summary>
            /// Detects the file kind on the first read and caches it. With a null informace the
            /// cached value stays null, and Nullable.ToString then returns an empty string.
            /// </summary>
            public string zjisteny_typ
            {
                get
                {
                    if ((_zjisteny_typ == null) && (informace != null))
                    {
                        _zjisteny_typ = informace.DetectFileKind();
                    }
                    return _zjisteny_typ.ToString();
                }
            }
            /// <summary>
            /// Clears the cache so detection runs again; this is needed after informace has been
            /// replaced.
            /// </summary>
            public string ZjistiTyp()
            {
                _zjisteny_typ = null;
                return zjisteny_typ;
            }
            // kodova stranka
            public int? kodovani { get; set; }
            /// <summary>
            /// detekovaná kodová stránka dle detekce v <see cref="ByteArrayEncodingExtensions.DetectEncodingCodePage" />
            /// </summary> 
            private int? _zjistene_kodovani = -1;
            /// <summary>
            /// -1 means not yet detected. If detection returns null, the comparison null &lt; 0 is
            /// false, so null is cached and detection does not run again.
            /// </summary>
            public int? zjistene_kodovani
            {
                get
                {
                    if (_zjistene_kodovani < 0)
                    {
                        _zjistene_kodovani = informace.DetectEncodingCodePage();
                    }
                    return _zjistene_kodovani;
                }
            }
            /// <summary>
            /// Resets to the -1 marker, which forces the next read of zjistene_kodovani to detect
            /// again.
            /// </summary>
            public int? ZjistiKodovani()
            {
                _zjistene_kodovani = -1;
                return zjistene_kodovani;
            }
            // prizank zda jsou data komprimovana
            public short? komprese { get; set; }
            // příznak, zda jsou data již dekomprimováno, aby se to nedělalo v obraceném pořadí
            public bool dekompresovano { get; set; }
            // jedna-li se o soubor na sdíleném uložišti, nastavuje se příznak v info_blob2
            public string sdil_uloz { get; set; }
            // vraci detail typu blobu na zaklade pouziti
            public InfoBlobPopis popis
            {
                get
                {
                    return GetPopis(pouziti);
                }
            }
            /// <summary>
            /// status identických záznamů. <see cref="GetDuplicity"/>
            /// 0. neidentický
            /// 1. duplicita ID
            /// 2. duplicita ID a RECORD_KEY (vč. cislo_pom)
            /// 3. duplicita OBSAH (vč. ID == RECORD_KEY)
            /// </summary>
            public short info_status
            {
                get { return _info_status; }
                set { _info_status = value; }
            }

            /// <summary>
            /// The length is taken on first access and cached. A later change to informace is not
            /// reflected, while a null payload leaves the value null and it is checked again on the
            /// next read.
            /// </summary>
            public int? delka
            {
                get
                {
                    if (!_delka.HasValue)
                    {
                        _delka = informace?.Length;
                    }
                    return _delka;
                }
            }

            private string _text_informace;
            /// <summary>
            /// Decodes only non-empty content that passes both the IsBinary and IsText checks. It
            /// uses the detected code page, or UTF-8 when none is found. A result is cached; a null
            /// result is checked again on the next access.
            /// </summary>
            public string text_informace
            {
                get
                {
                    if ((_text_informace == null) 
                        && (informace != null)
                        && (informace.Length > 0)
                        && (!informace.IsBinary()) && (informace.IsText()))
                    {
                        int kodovani;
                        if (informace.TryGetEncoding(out kodovani))
                        {
                            _text_informace = Encoding.GetEncoding(kodovani).GetString(informace);
                        }
                        else
                        {
                            try
                            {
                                _text_informace = Encoding.UTF8.GetString(informace);
                            }
                            catch { }
                        }
                    }
                    return _text_informace;
                }
            }

            private int? _delka;

            /// <summary>
            /// Copies the stored fields only. info_md5, sdil_uloz, dekompresovano, info_status and
            /// the cached detection values of this instance are left unchanged.
            /// </summary>
            public void CopyFrom(InfoBlobRadek from)
            {
                this.id = from.id;
                this.os_cislo = from.os_cislo;
                this.cislo_pom = from.cislo_pom;
                this.pouziti = from.pouziti;
                this.datum_od = from.datum_od;
                this.datum_do = from.datum_do;
                this.informace = from.informace;
                this.md5 = from.md5;
                this.pripona = from.pripona;
                this.kodovani = from.kodovani;
                this.komprese = from.komprese;
            }

            /// <summary>
            /// vraci popis details dle pouziti
            /// </summary>
            public static InfoBlobPopis GetPopis(short pouziti)
            {
                // Returns null for a pouziti missing from the catalogue; callers that access popis
                // members then need a listed code.
                InfoBlobPopis popis = InfoBlobPopis.GetPopisy().FirstOrDefault(x => x.pouziti == pouziti);
                return popis;
            }

            /// <summary>
            /// Smaže dle id z infoblobu a infoblobu2
            /// </summary>
            public void Delete()
            {
                // Deletes info_blob2 first, then info_blob. Unlike the static Delete, it matches
                // on id alone and neither checks sdil_uloz nor removes a file from the directory.
                var pars = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, id) };
                SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob2 WHERE id = @id", ref pars, true);
                SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id = @id", ref pars, true);
            }
        }

        /// <summary>
        /// typOpravy 0 clears the references to duplicated ids, and 1 rewrites qualifying rows and
        /// points the references at the new key. Any other value does nothing and returns 0. The
        /// return value counts the rows processed.
        /// </summary>
        public static int OpravDuplicity(short typOpravy)
        {
            int returnValue = 0;

            var list = GetDuplicity();
            // GetDuplicity orders rows by id, so exID lets each id group be handled once, at its
            // first row.
            int exID = -1;
            if ((typOpravy == 0) || (typOpravy == 1))
            {
                // All deletes, rewrites and reference updates for every group run inside one
                // connection with a transaction.
                using (SqlPrikaz.CreateConnectionWithTrans())
                {
                    try
                    {
                        foreach (var radek in list)
                        {
                            if (exID != radek.id)
                            {
                                var data = list.FindAll(x => x.id == radek.id);
                                bool canBeSmazano = false;
                                // A group is processed only if every referencing table.column of
                                // every row can be queried. The first failing COUNT probe stops
                                // the check, and a group whose rows list no columns stays
                                // unprocessed.
                                foreach (var r in data)
                                {
                                    foreach (var pole in r.popis.tabulka_pole)
                                    {
                                        if (r.popis != null)
                                        {
                                            string table, column;
                                            table = pole.Split('.')[0];
                                            column = pole.Split('.')[1];
                                            try
                                            {
                                                SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(" + column + ") FROM " + table);
                                                canBeSmazano = true;
                                            }
                                            catch
                                            {
                                                canBeSmazano = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            canBeSmazano = false;
                                            break;
                                        }
                                    }
                                    if (!canBeSmazano)
                                    {
                                        break;
                                    }
                                }

                                if (canBeSmazano)
                                {
                                    foreach (var r in data)
                                    {
                                        // Mode 0 processes every row; mode 1 skips rows marked 3.
                                        if ((r.info_status != 3) || (typOpravy == 0))
                                        {
                                            int? key = new int?(r.id);
                                            // Called with a null payload and deleteIfNull true,
                                            // the same argument pattern under which Write removes
                                            // a row.
                                            SqlPrikaz.SaveByteToInfoBlob(ref key, null, null, r.pouziti, null, null, null, true, null, null, null);

                                            if (typOpravy == 1)
                                            {
                                                // In mode 1, rows marked 1, and rows marked 2 that
                                                // have a single referencing column, are saved again
                                                // with deleteIfNull false; key may then receive a
                                                // new id.
                                                if ((r.info_status == 1) || ((r.info_status == 2) && (r.popis.tabulka_pole.Count() == 1)))
                                                {
                                                    SqlPrikaz.SaveByteToInfoBlob(ref key, r.os_cislo, r.cislo_pom, r.pouziti, r.datum_od, r.datum_do, r.informace, false, null, null, null);
                                                }
                                            }

                                            foreach (var pole in r.popis.tabulka_pole)
                                            {
                                                string table, column, key_value;
                                                table = pole.Split('.')[0];
                                                column = pole.Split('.')[1];
                                                // References that pointed to the old id become NULL
                                                // in mode 0, or the value of key in mode 1.
                                                key_value = typOpravy == 0 ? "NULL" : SqlPrikaz.ValueToString(key);
                                                SqlPrikaz.ExecuteNonQuery("UPDATE " + table + " SET " + column + " = " + key_value + " WHERE " + column + " = " + SqlPrikaz.ValueToString(r.id), true);
                                            }

                                            returnValue++;

                                            // After the first row marked 2 with a single
                                            // referencing column, the group's remaining rows are
                                            // skipped, so the shared reference is pointed at one
                                            // rewritten row only.
                                            if ((r.info_status == 2) && (r.popis.tabulka_pole.Count() == 1))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Recorded after each row, so later rows of the same id are skipped by
                            // the check above.
                            exID = radek.id;
                        }
                    }
                    catch
                    {
                        // Any failure rolls back the transaction and rethrows the original
                        // exception.
                        SqlPrikaz.Rollback();
                        throw;
                    }
                    finally
                    {
                        SqlPrikaz.Commit();
                    }
                }
            }

            return returnValue;
        }

        #region ListToDataTable
        public static DataTable DejDuplicity()
        {
            // Same rows as GetDuplicity, turned into a DataTable by the ToDataTable extension for
            // grid binding.
            return GetDuplicity().ToDataTable();
        }
        #endregion

        public static string DejDuplicity_CSV()
        {
            // Tab-separated text of the duplicate rows, with a header line built from the property
            // names.
            return ToCSV(GetDuplicity());
        }

        #region ZtraceneRZones

        public static List<InfoBlobRadek> DejZtracene()
        {
            // Searches all catalogue codes that have referencing columns.
            return getZtracene(null);
        }

        public static void SmazZtracene()
        {
            // Each row is removed through InfoBlobRadek.Delete, which matches on id only and
            // leaves any file in the Dok_SdileneUloz directory in place.
            getZtracene(null).ForEach(x => { x.Delete(); });
        }

        #endregion

        #region Pomocné

        public static string Test()
        {
            // Returns a constant string and touches neither the database nor any files.
            return "Testík";
        }

        static List<InfoBlobPopis> getPopisy(List<short> pouziti = null)
        {
            // Null selects the whole catalogue; otherwise only entries whose code is in the list
            // are kept, and codes without an entry are ignored.
            if (pouziti != null)
            {
                return InfoBlobPopis.GetPopisy().FindAll(x => pouziti.Exists(e => e == x.pouziti));
            }
            else
            {
                return InfoBlobPopis.GetPopisy();
            }
        }

        static List<InfoBlobRadek> getZtracene(List<short> p_pouziti = null)
        {
            // Codes with no referencing columns are dropped, because there is nothing to check
            // them against.
            List<InfoBlobPopis> popisy = getPopisy(p_pouziti).FindAll(x => x.tabulka_pole.Count > 0);
            List<InfoBlobRadek> wList = new List<InfoBlobRadek>();
            foreach (var popis in popisy)
            {
                List<InfoBlobRadek> joinList = null;
                var pars = new ParametryPrikazu { new VelmeZo("pouziti", DbType.Int16, popis.pouziti) };
                foreach (var tabulka_pole in popis.tabulka_pole)
                {
                    string table, column;
                    table = tabulka_pole.Split('.')[0];
                    column = tabulka_pole.Split('.')[1];

                    string sql;
                    sql = String.Format("SELECT COUNT({1}) FROM {0}", table, column);
                    bool joinContinue = true;
                    try
                    {
                        // Probes whether the referencing table and column can be queried. If the
                        // probe fails, the join below is left out and every row with this pouziti
                        // counts as unreferenced for this column.
                        SqlPrikaz.ExecuteCommand(sql);
                    }
                    catch
                    {
                        joinContinue = false;
                    }

                    // The rows returned have this pouziti and no match in the referencing column.
                    // informace is not selected, so the rows carry metadata only and delka stays
                    // null.
                    sql = String.Format("SELECT b.id, b.os_cislo, b.cislo_pom, b.pouziti, b.datum_od, b.datum_do, " +
                        "b2.md5, b2.pripona, b2.kodovani, b2.komprese, b2.sdil_uloz " +
                        "FROM info_blob b LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id " +
                        ((joinContinue) ? "LEFT OUTER JOIN {0} j ON j.{1} = b.id " : "") +
                        "WHERE b.pouziti = @pouziti " +
                        ((joinContinue) ? "AND j.{1} IS NULL" : ""), table, column);
                    List<InfoBlobRadek> nextTabulkaList = SqlPrikaz.ExecuteCommand(sql, true, ref pars).ToList<InfoBlobRadek>();
                    if (joinList == null)
                    {
                        joinList = nextTabulkaList;
                    }
                    else
                    {
                        // Keeps the intersection across columns, so a row counts as unreferenced
                        // only when no listed column points at it. For code 49, a blob referenced
                        // by blobid2 but not by blobid1 is dropped here.
                        joinList = joinList.Where(x => nextTabulkaList.Any(y => y.id == x.id)).ToList();
                    }
                }
                // Rows from each code are appended. A row appears once per matching code, and in
                // practice a row has only one pouziti.
                wList.AddRange(joinList);
            }

            return wList;
        }
        #endregion
    }
}
