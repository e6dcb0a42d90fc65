/*
 * Stores file attachments in the prilohy table. Each attachment is tied to an owner through an
 * owner kind and a link string "<column>=<id>", built from a fixed per-kind column map. With a
 * real owner id, the file bytes are first written compressed to info_blob, and the returned blob
 * id goes into the new prilohy row. For owner kind "workfl_hl" with id 0, attachments are kept in
 * a session list under Prilohy_InMem until SaveMem writes them under the real id and clears the
 * list. Retrieve appends that pending list to the database rows, and deletions remove blobs before
 * their rows. StrPrilohy mirrors one row plus the raw bytes.
 */
namespace AlriDor.Obecne
{

    [AuthorAttribute("XY", "2016-06-30")]

    [System.ComponentModel.DataObject]

    public class Prilohy
    {

        /// <summary>
        /// Info type number passed when attachment bytes are written to info_blob. Both Delete
        /// methods pass the same 59 as a literal, so all three must be kept in step.
        /// </summary>
        public const short Prilohy_id_info_blob = 59;

        /// <summary>
        /// Session key of the pending List&lt;StrPrilohy&gt;, shared by _saveInMem, both
        /// LoadFromMem overloads, DeleteFromMem and ResetMem.
        /// </summary>
        public const string Prilohy_InMem = "prilohy_in_mem";

        // vloží do DB přílohu; ve stru je i id_vlastnika, ale Vazba_vlastnika a blob se básni
        public static int Insert(StrPrilohy str)
        {
            // The stored file name is capped at 50 characters and keeps its extension. For
            // example, a 60-character name ending in ".pdf" keeps the first 46 characters of its
            // base name plus ".pdf", 50 in all. Nazev_soubor is read without a null check, so
            // callers must set it.
            if (str.Nazev_soubor.Length > 50)
            {
                // název v delší než 50 - tak ho oříznu
                string ext = System.IO.Path.GetExtension(str.Nazev_soubor);
                string filename = System.IO.Path.GetFileNameWithoutExtension(str.Nazev_soubor);
                // Any directory part of the name is lost in this branch, since only the bare base
                // name and the extension are put back together.
                filename = filename.Substring(0, 50 - ext.Length);

                str.Nazev_soubor = filename + ext;
            }
            // The display name may be null; a non-null one is cut to its first 64 characters.
            if(str.Nazev != null && str.Nazev.Length > 64)
            {
                str.Nazev = str.Nazev.Substring(0, 64);
            }

            // blob v info_blob - dat zvlast - zalezi na metode ukladani
            AlriDor.Data.ParametryPrikazu parms;

            // Id is not a parameter. The statement leaves it as the {0} placeholder and passes the
            // table "prilohy" and key column "id" to InsertWithSerial, whose int result this
            // method returns.
            parms = new AlriDor.Data.ParametryPrikazu()
            {
                new AlriDor.Data.VelmeZo("Pouziti", System.Data.DbType.Int16, str.Pouziti),
                new AlriDor.Data.VelmeZo("Vlastnik", System.Data.DbType.String, str.Vlastnik),
                new AlriDor.Data.VelmeZo("Vazba_vlastnik", System.Data.DbType.String, str.Vazba_vlastnik),
                new AlriDor.Data.VelmeZo("Vazba_vlastnik_dw", System.Data.DbType.String, str.Vazba_vlastnik_dw),
                new AlriDor.Data.VelmeZo("Id_vlastnik", System.Data.DbType.Int32, str.Id_vlastnik),
                new AlriDor.Data.VelmeZo("Id_info_blob", System.Data.DbType.Int32, str.Id_info_blob),
                new AlriDor.Data.VelmeZo("Nazev", System.Data.DbType.String, str.Nazev),
                new AlriDor.Data.VelmeZo("Datum_porizeni", System.Data.DbType.DateTime, str.Datum_porizeni),
                new AlriDor.Data.VelmeZo("Poridil", System.Data.DbType.String, str.Poridil),
                new AlriDor.Data.VelmeZo("Cesta_soubor", System.Data.DbType.String, str.Cesta_soubor),
                new AlriDor.Data.VelmeZo("Nazev_soubor", System.Data.DbType.String, str.Nazev_soubor),
                new AlriDor.Data.VelmeZo("Poznamka", System.Data.DbType.String, str.Poznamka)
            };

            return AlriDor.Data.SqlPrikaz.InsertWithSerial("insert into prilohy (id, pouziti, vlastnik, vazba_vlastnik, vazba_vlastnik_dw, id_vlastnik, id_info_blob, nazev, datum_porizeni, poridil, cesta_soubor, nazev_soubor, poznamka) " +
                                        " values({0},@Pouziti, @Vlastnik, @Vazba_vlastnik, @Vazba_vlastnik_dw, @Id_vlastnik, @Id_info_blob, @Nazev, @Datum_porizeni, @Poridil," +
                                        "@Cesta_soubor,@Nazev_soubor, @Poznamka)", "prilohy", "id", true, parms);
        }

        // Přidáno 11.7.2017 
        // pretizena metoda vraci id_blobu
        public static int? Insert(string vlastnik, int id_vlastnik, string nazev, string nazev_soubor, ref byte[] data, out int? id_blob, string poznamka = null)
        {
            // The result stays null unless a row is inserted. Three paths return null: the pending
            // in-memory path, an id of 0 with any other owner kind, and a blob write that yields
            // no positive id.
            int? result = null;
            id_blob = null;
            StrPrilohy str = new StrPrilohy();
            str.Pouziti = 0;
            str.Vlastnik = vlastnik;
            str.Id_vlastnik = id_vlastnik;
            str.Nazev = nazev;
            // Only the date part of the current time is stored, and the user from Globals.User is
            // recorded as Poridil.
            str.Datum_porizeni = System.DateTime.Now.Date;
            str.Poridil = Globals.User;
            str.Nazev_soubor = nazev_soubor;
            str.Poznamka = poznamka;

            // Owner "workfl_hl" with id 0 is treated as pending. The attachment and its bytes go
            // into the session list, and SaveMem writes them to the database later.
            if (id_vlastnik == 0 && vlastnik == "workfl_hl")
            {
                // ukladam do paměti;
                str.Data = data;
                _saveInMem(str);

            }
            else if (id_vlastnik != 0)
            {
                
                // The link string is built before the blob write, so an owner kind missing from
                // _getUniqueColumnsForTable throws before anything is stored. For example,
                // ("workfl_hl", 125) gives "id_poz=125".
                string vazba_vlastnik = _createVlastnikString(vlastnik, id_vlastnik);
                decimal id_tisk = 0; // toto se takhle vubec nepouziva
                // id_blob enters as null (set above) and is read back afterwards as the new blob's
                // id. The bytes are written with the compressed flag set.
                AlriDor.Data.SqlPrikaz.SaveByteToInfoBlob(ref id_blob,
                                                               id_tisk,
                                                               Pouziti: 0,
                                                               InfoTypeCislo: Prilohy_id_info_blob,
                                                               DatumCas: null,
                                                               soubor_vytvoren: null,
                                                               data: data,
                                                               data_komprimovana: true);
                int i_blob_nova = id_blob ?? 0;

                // Without a positive blob id no prilohy row is inserted and the method returns
                // null.
                if (i_blob_nova > 0)
                {
                    // vlastni ulozeni do db
                    str.Vazba_vlastnik = vazba_vlastnik;
                    str.Vazba_vlastnik_dw = vazba_vlastnik;
                    str.Id_vlastnik = id_vlastnik;
                    str.Id_info_blob = (int)id_blob;

                    // Going through the first overload applies its 50- and 64-character
                    // truncation.
                    result = Prilohy.Insert(str);

                }
            }

            return result;
        }

        /// <summary>
        /// Appends to the session list, starting a new list when the key holds nothing. It then
        /// writes the list back under Prilohy_InMem so that a newly created list gets stored.
        /// </summary>
        private static void _saveInMem(StrPrilohy pr)
        {

            System.Collections.Generic.List<StrPrilohy> c = new System.Collections.Generic.List<StrPrilohy>();

            object cs = Obecne.SessionInfo.GetVariable(Prilohy_InMem);
            if(cs == null)
            {
                // nemám kam uložit – tak ji prostě přidám
                c.Add(pr);
            }
            else
            {
                // Anything other than a List<StrPrilohy> under the key makes this cast throw
                // InvalidCastException.
                c = (System.Collections.Generic.List<StrPrilohy>)cs;
                c.Add(pr);
            }

            Obecne.SessionInfo.SetVariable(Prilohy_InMem, c);

        }

        /// <summary>
        /// Never returns null. With nothing stored it returns a new empty list; otherwise it
        /// returns the session object cast to the list type.
        /// </summary>
        public static System.Collections.Generic.List<StrPrilohy> LoadFromMem()
        {
            System.Collections.Generic.List<StrPrilohy> result = new System.Collections.Generic.List<StrPrilohy>();
            
            object cs = Obecne.SessionInfo.GetVariable(Prilohy_InMem);
            if (cs != null)
            {
                result = (System.Collections.Generic.List<StrPrilohy>)cs;

            }

            return result;
        }


        /// <summary>
        /// Finds a pending attachment by exact, case-sensitive file name. Names are not truncated
        /// on this path, so the name given to Insert matches. With no list or no match it returns a
        /// new StrPrilohy with default fields, not null.
        /// </summary>
        public static StrPrilohy LoadFromMem(string nazev)
        {
            System.Collections.Generic.List<StrPrilohy> pomoc = new System.Collections.Generic.List<StrPrilohy>();

            object cs = Obecne.SessionInfo.GetVariable(Prilohy_InMem);
            if (cs != null)
            {
                pomoc = (System.Collections.Generic.List<StrPrilohy>)cs;
                // FindIndex stops at the first match, so with duplicate file names only the
                // earliest added item is found. DeleteFromMem removes items the same way.
                int index = pomoc.FindIndex(aa => aa.Nazev_soubor == nazev);
                if(index > -1)
                {
                    return pomoc[index];
                }
            }
            return new StrPrilohy();
            
        }

        public static void DeleteFromMem(string nazev)
        {
            System.Collections.Generic.List<StrPrilohy> pomoc = new System.Collections.Generic.List<StrPrilohy>();

            object cs = Obecne.SessionInfo.GetVariable(Prilohy_InMem);
            if (cs != null)
            {
                pomoc = (System.Collections.Generic.List<StrPrilohy>)cs;
                int index = pomoc.FindIndex(aa => aa.Nazev_soubor == nazev);
                if (index > -1)
                {
                    pomoc.RemoveAt(index);
                }

                // The list is written back even when no item matched.
                Obecne.SessionInfo.SetVariable(Prilohy_InMem, pomoc);
            }

        }

        /// <summary>
        /// Flushes every pending item through the owner-based Insert overload, using the given
        /// owner id and each item's own owner kind. Insert results are not checked, and ResetMem
        /// clears the list afterwards in any case. With id_vlastnik 0, "workfl_hl" items are
        /// therefore not written to the database.
        /// </summary>
        public static void SaveMem(int id_vlastnik)
        {
            System.Collections.Generic.List<StrPrilohy> pr = LoadFromMem();
            if (pr != null)
            {
                foreach (StrPrilohy item in pr)
                {
                    byte[] data = item.Data;
                    int? id_blob;
                    Insert(item.Vlastnik, id_vlastnik, item.Nazev, item.Nazev_soubor, ref data, out id_blob, null);
                }
                ResetMem();
            }
        }

        /// <summary>
        /// Takes an already built link string such as "id_poz=125", whereas Retrieve builds it from
        /// the id. Blob ids are read first, and each positive one goes to SaveByteToInfoBlob with
        /// only the id and type 59. The rows are deleted last, because after that their blob ids
        /// could no longer be read.
        /// </summary>
        public static void Delete(string vlastnik, string vazba_vlastnik)
        {
            AlriDor.Data.ParametryPrikazu parms = new AlriDor.Data.ParametryPrikazu();
            parms.Add(new AlriDor.Data.VelmeZo("vlastnik", System.Data.DbType.String, vlastnik));
            parms.Add(new AlriDor.Data.VelmeZo("vazba_vlastnik", System.Data.DbType.String, vazba_vlastnik));

            System.Collections.Generic.List<int> idBlobs = AlriDor.Data.SqlPrikaz.ExecuteScalarList<int>("select id_info_blob from prilohy where vlastnik=@vlastnik and vazba_vlastnik=@vazba_vlastnik", 0, ref parms);
            foreach (int idBlob in idBlobs)
            {
                if (idBlob > 0)
                {
                    // a smaznu z infoblob
                    int? idb = idBlob;
                    AlriDor.Data.SqlPrikaz.SaveByteToInfoBlob(ref idb,
                                                                    InfoTypeCislo: 59);
                }
            }

            // The same parameter list serves both the select and this delete.
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from prilohy where vlastnik=@vlastnik and vazba_vlastnik=@vazba_vlastnik", ref parms);
        }

        /// <summary>
        /// Ids of zero or below are ignored. With delete_data false only the row is deleted and its
        /// info_blob entry is not touched.
        /// </summary>
        public static void Delete(int id, bool delete_data = true)
        {
            if(id <= 0)
            {
                return;
            }

            if (delete_data)
            {
                AlriDor.Data.ParametryPrikazu parms = new AlriDor.Data.ParametryPrikazu()
                {
                    new AlriDor.Data.VelmeZoInt32("id", id)
                };
                int? id_blob = AlriDor.Data.SqlPrikaz.ExecuteScalar<int>("select id_info_blob from prilohy where id=@id", 0, ref parms);
                // id_blob is an int?, so a null result compares as false and skips the blob step.
                if (id_blob > 0)
                {
                    // a smaznu z infoblob
                    AlriDor.Data.SqlPrikaz.SaveByteToInfoBlob(ref id_blob,
                                                                    InfoTypeCislo: 59);
                }
            }

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from prilohy where id=@id", true, new AlriDor.Data.ParametryPrikazu()
                {
                    new AlriDor.Data.VelmeZoInt32("id", id)
                });
        }

        // Přidáno 14.7.2017 
        // vyhledání jedné či více příloh 
        [System.ComponentModel.DataObjectMethod((System.ComponentModel.DataObjectMethodType.Select))]
        public static System.Collections.Generic.List<StrPrilohy> Retrieve(string vlastnik, int id_vlastnik)
        {
            // Building the link string first means an unknown owner kind throws before any query
            // runs. Rows come back ordered by datum_porizeni, with text columns trimmed and Data
            // left unset.
            System.Collections.Generic.List<StrPrilohy> result = new System.Collections.Generic.List<StrPrilohy>();
            string vazba_vlastnik = _createVlastnikString(vlastnik, id_vlastnik);
            string sql = @"select id, pouziti, vlastnik, vazba_vlastnik, vazba_vlastnik_dw, id_vlastnik, id_info_blob, nazev, datum_porizeni, poridil, cesta_soubor, nazev_soubor, poznamka 
                                           from prilohy 
                                           where vlastnik=@vlastnik 
                                           and vazba_vlastnik=@vazba_vlastnik 
                                           order by datum_porizeni";

            AlriDor.Data.ParametryPrikazu parms = new AlriDor.Data.ParametryPrikazu();
            parms.Add(new AlriDor.Data.VelmeZo("vlastnik", System.Data.DbType.String, vlastnik));
            parms.Add(new AlriDor.Data.VelmeZo("vazba_vlastnik", System.Data.DbType.String, vazba_vlastnik));

            using (System.Data.IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, parms))
            {
                while (dr.Read())
                {
                    StrPrilohy p = new StrPrilohy();
                    p.Id = (int)AlriDor.Data.GetNullOrData.GetInt32(dr, 0);
                    p.Pouziti = (short)AlriDor.Data.GetNullOrData.GetInt16(dr, 1);
                    p.Vlastnik = AlriDor.Data.GetNullOrData.GetString(dr, 2).Trim();
                    p.Vazba_vlastnik = AlriDor.Data.GetNullOrData.GetString(dr, 3).Trim();
                    p.Vazba_vlastnik_dw = AlriDor.Data.GetNullOrData.GetString(dr, 4).Trim();
                    p.Id_vlastnik = (int)AlriDor.Data.GetNullOrData.GetInt32(dr, 5);
                    p.Id_info_blob = (int)AlriDor.Data.GetNullOrData.GetInt32(dr, 6);
                    p.Nazev = AlriDor.Data.GetNullOrData.GetString(dr, 7).Trim();
                    p.Datum_porizeni = AlriDor.Data.GetNullOrData.GetDateTime(dr, 8);
                    p.Poridil = AlriDor.Data.GetNullOrData.GetString(dr, 9).Trim();
                    p.Cesta_soubor = AlriDor.Data.GetNullOrData.GetString(dr, 10).Trim();
                    p.Nazev_soubor = AlriDor.Data.GetNullOrData.GetString(dr, 11).Trim();
                    p.Poznamka = AlriDor.Data.GetNullOrData.GetString(dr, 12).Trim();
                    result.Add(p);
                }

                // The reader is closed here if still open; the using block then disposes it.
                if (dr.IsClosed == false)
                {
                    dr.Close();
                }
            }

            // Pending session attachments follow the database rows. They have Id and Id_info_blob
            // 0 and carry their bytes in Data.
            if (id_vlastnik == 0 && vlastnik == "workfl_hl")
            {
                // musim načíst data z paměti
                System.Collections.Generic.List<StrPrilohy> z_pameti = LoadFromMem();
                result.AddRange(z_pameti);
            }

            return result;
        }

        /// <summary>
        /// Maps an owner kind to the column whose value names the owner in the link string:
        /// workfl_hl to id_poz, hz_akce_plan and dod_prohl to id, uraz_form to ident, and
        /// workfl_proc to id_sablony. Matching is exact and case-sensitive. Null or empty throws
        /// ArgumentException and any other kind throws a plain Exception, so a new owner kind needs
        /// a branch here.
        /// </summary>
        private static string _getUniqueColumnsForTable(string vlastnik)
        {

            if (string.IsNullOrEmpty(vlastnik))
            {
                throw new System.ArgumentException("Prázdný argument 'vlastnik'");
            }
            if (vlastnik == "workfl_hl")
            {
                return "id_poz";
            }

            if (vlastnik == "hz_akce_plan")
            {
                return "id";
            }

            if (vlastnik == "dod_prohl")
            {
                return "id";
            }

            if (vlastnik == "uraz_form")
            {
                return "ident"; // sloupec z tabulky uraz_form
            }

            if (vlastnik == "workfl_proc")
            {
                return "id_sablony";
            }

            throw new System.Exception("Pro vlastnika " + vlastnik + " není definována unikátní sloupec ve funkci getUniqueColumnsForTable");

        }

        /// <summary>
        /// Joins the column and the id; for example, ("uraz_form", 42) gives "ident=42". Callers
        /// pass int ids, which widen to long.
        /// </summary>
        private static string _createVlastnikString(string vlastnik, long id_vlastnik)
        {
            string vlastnik_string = string.Empty;
            string sUniqueColumn = _getUniqueColumnsForTable(vlastnik);

            vlastnik_string = sUniqueColumn + "=" + id_vlastnik.ToString();
            return vlastnik_string;
        }

        /// <summary>
        /// Returns the same rows as Retrieve, pending session attachments included, converted
        /// through ToDataTable.
        /// </summary>
        public static System.Data.DataTable RetrieveDataTable(string vlastnik, int id_vlastnika)
        {
            return Retrieve(vlastnik, id_vlastnika).ToDataTable();
        }

        /// <summary>
        /// Drops the pending list; SaveMem calls this after flushing.
        /// </summary>
        public static void ResetMem()
        {
            Obecne.SessionInfo.RemoveVariable(Prilohy_InMem);
        }

        // Přidáno 30. 1. 2019 pro performance reportu úrazovost
        public static System.Collections.Generic.Dictionary<int, int> GetPoctyPriloh(string vlastnik, System.Collections.Generic.List<int> id_vlastnik)
        {
            // Counts attachments per owner id, filtering on the id_vlastnik column rather than the
            // link string. Ids without attachments get no entry, so callers must treat a missing
            // key as zero. An owner kind unknown to _getUniqueColumnsForTable throws at the lookup
            // below.
            System.Collections.Generic.Dictionary<int, int> dict = new System.Collections.Generic.Dictionary<int, int>();

            string sUniqueColumn = _getUniqueColumnsForTable(vlastnik);

            string sql = @"SELECT DISTINCT id_vlastnik, COUNT(*) AS pocet FROM prilohy WHERE vlastnik = @vlastnik AND id_vlastnik IN (@id_vlastnik) GROUP BY id_vlastnik";

            AlriDor.Data.ParametryPrikazu parms = new AlriDor.Data.ParametryPrikazu()
            {
                new AlriDor.Data.VelmeZo("vlastnik", System.Data.DbType.String, vlastnik),
                new AlriDor.Data.VelmeZo("id_vlastnik", System.Data.DbType.Int32, id_vlastnik)
            };
            using (System.Data.IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parms))
            {
                while (dr.Read())
                {
                    dict[(int)AlriDor.Data.GetNullOrData.GetInt32(dr, 0)] = (int)AlriDor.Data.GetNullOrData.GetInt32(dr, 1);
                }
            }
            return dict;
        }

        // Metoda k vygenerování URL do prohlížeče pro prílohy z DB
        public static string genDownloadUrl(System.Web.UI.Page page, object idBlobu, object nazevSouboru)
        {
            // Null or DBNull in either argument gives an empty string, so a data-bound row without
            // a blob gets no link.
            if (idBlobu == null || idBlobu.Equals(System.DBNull.Value) || nazevSouboru == null || nazevSouboru.Equals(System.DBNull.Value))
            {
                return "";
            }

            System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
            values.Add("blobid", idBlobu.ToString());
            // The file name is URL-encoded through HttpContext.Current, so a current HTTP context
            // is needed even when page is null. A name that is not a string makes the cast throw.
            values.Add("soubor_name", System.Web.HttpContext.Current.Server.UrlEncode((string)nazevSouboru));
            QueryStringCrypto crypto = new QueryStringCrypto();
            string path;
            // With a page, the app-relative path is resolved against it; without one, the internal
            // absolute base URL is prefixed.
            if (page != null)
            {
                path = page.ResolveUrl("~/Obecne/Prilohy.aspx");
            }
            else
            {
                path = Pozadavky.Pozadavek.UrlBaseInterni() + "/Obecne/Prilohy.aspx";
            }
            
            // The path and both values are handed to QueryStringCrypto.AddEncryptQuery, whose
            // result is the returned URL.
            path = crypto.AddEncryptQuery(path, values);
            return path;
        }

    }

    //Pomocná datová struktura pro možnost serializace datové tabulky KS_PRILOHY.dbo.prilohy
    public class StrPrilohy
    {
        //kompletní sada sloupců z dané datové tabulky - u datových sloupců odpovídající datový typ
        public int Id
        {
            get;
            set;
        }
        public short Pouziti
        {
            get;
            set;
        }
        public string Vlastnik
        {
            get;
            set;
        }
        /// <summary>
        /// Owner link string "column=id", such as "id_poz=125". Retrieve and the owner-based Delete
        /// match rows on it.
        /// </summary>
        public string Vazba_vlastnik
        {
            get;
            set;
        }
        public string Vazba_vlastnik_dw
        {
            get;
            set;
        }
        public int Id_vlastnik
        {
            get;
            set;
        }
        /// <summary>
        /// Zero for attachments still pending in the session.
        /// </summary>
        public int Id_info_blob
        {
            get;
            set;
			// vstup a výstup ukládaných a získávaných dat odkazující se na tabulku KS_INFO.dbo.info_blob.data
        }

        /// <summary>
        /// Raw file bytes. They are set only on the pending session path; Retrieve does not fill
        /// them from the database.
        /// </summary>
        public byte[] Data
        {
            get;
            set;
        }
        public string Nazev
        {
            get;
            set;
        }
        public System.DateTime? Datum_porizeni
        {
            get;
            set;
        }
        public string Poridil
        {
            get;
            set;
        }
        public string Cesta_soubor
        {
            get;
            set;
        }
        /// <summary>
        /// Lookup key for the pending-list methods. It is cut to 50 characters when written to the
        /// database.
        /// </summary>
        public string Nazev_soubor
        {
            get;
            set;
        }
        public string Poznamka
        {
            get;
            set;
        }
    }
}
