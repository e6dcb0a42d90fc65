/*
 * Stores byte blobs under string keys in a database and keeps recent results in an in-memory cache
 * made of three parallel lists (key, content, expiry ticks). The database side uses the key table
 * info_blob_klice, which maps each key to a blob id. olf_Load trims and validates the key, tries
 * the cache through olf_GetFromBuffer, and on a miss reads the blob id and content, then caches
 * the result even when it is null. olf_save first loads the current value and then either does
 * nothing, deletes, or writes. olf_delete removes the blob row and the key row in one transaction.
 * olf_arraystokey turns paired item/value arrays into a sorted item=value description and rejects
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Data;

namespace AlriDor.Obecne
{
    public class InfoBlobStrings
    {
        /// <summary>
        /// Cache lifetime in milliseconds, so 10000 gives ten seconds; each store or cache hit
        /// moves an entry's expiry this far past the current time.
        /// </summary>
        public const int il_BufferTimeout = 10000;
        public const long il_MaxKeyDescLength = 250L;
        /// <summary>
        /// Limit on the trimmed key length checked by olf_Load and olf_delete; a 33-character key
        /// throws ArgumentException in olf_Load and Exception in olf_delete.
        /// </summary>
        public const long il_MaxKeyLength = 32L;
        /// <summary>
        /// These lists run in parallel: the same index in sas_Klic, sablob_Obsah and sal_PlatiDo
        /// describes one entry. Entries are only appended and never removed, which keeps the three
        /// lists aligned.
        /// </summary>
        protected List<string> sas_Klic;
        protected List<byte[]> sablob_Obsah;
        /// <summary>
        /// Expiry time in DateTime.Now ticks; an entry whose value is positive and not later than
        /// the current time counts as expired.
        /// </summary>
        protected List<long> sal_PlatiDo;
        protected long sl_IsReady;

        // <summary>
        // Vyhledá klíč v bufferu a vrátí jeho index, pokud klíč není nalezen, vrací 0.
        //
        // Pokud je doba mimo platnost, vyprázdní se i pole s klíčem i pole obsahem,
        // aby se prostor uvolnil pro garbage collector
        // </summary>
        public int olf_GetFromBuffer(string aKey)
        {
            //uklizeni
            long actualDateTime = 0;
            int count = 0;
            int index = 0;
            actualDateTime = DateTime.Now.Ticks;
            count = sal_PlatiDo.Count;
            for (index = 0; index < count; index++)
            {
                // An expired slot keeps its position but loses its key and content, so the search
                // below no longer matches it and the blob can be collected. Its expiry tick is
                // left unchanged.
                if (sal_PlatiDo[index] > 0 && sal_PlatiDo[index] <= actualDateTime)
                {
                    sas_Klic[index] = null;
                    sablob_Obsah[index] = null;
                }
            }

            //vyhledani nalezene
            for (index = 0; index < count; index++)
            {
                if (sas_Klic[index] == aKey)
                {
                    // A hit slides the expiry window: a hit at tick T sets the expiry to T +
                    // 100,000,000 ticks (10 s), so keys that are read often stay cached.
                    sal_PlatiDo[index] = actualDateTime + new System.TimeSpan(0, 0, 0, 0, il_BufferTimeout).Ticks;
                    return index;
                }
            }
            return 0;
        }
        /// <summary>
        /// Adds or overwrites the cache entry for aKey and restarts its ten-second lifetime. A null
        /// aBlob is stored like any other value, so a key known to be missing is cached as null.
        /// </summary>
        public void olf_SetToBuffer(string aKey, byte[] aBlob)
        {
            int index = 0;
            // Keys are matched by exact string equality. A slot whose key was nulled on expiry is
            // not reused, so a key that comes back after expiring gets a new slot at the end.
            index = sas_Klic.FindIndex(aa => aa == aKey);
            int i = 0;
            if(index > -1)
            {
                i = index;
            }
            else
            {
                i = sas_Klic.Count;
                sas_Klic.Add(aKey);
                sablob_Obsah.Add(null);
                sal_PlatiDo.Add(0);
            }
            sablob_Obsah[i] = aBlob;
            sal_PlatiDo[i] = DateTime.Now.Ticks + new System.TimeSpan(0, 0, 0, 0, il_BufferTimeout).Ticks;
        }
        public static string is_ArrayDelimiter = 4.ToString();
        private static System.Text.Encoding ie_Encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Pairs each item with the value at the same index, writing null as [NULL] and blank as
        /// [EMPTY]. It sorts the item=value strings, joins them with &amp;&amp; and throws on
        /// duplicates or when no item or value holds data. The method returns string.Empty.
        /// </summary>
        public string olf_arraystokey(string[] aas_item, string[] aas_value, string as_key, string as_keydescription)
        {
            string ls_item;
            string ls_keydescription;
            string ls_value;
            int j;
            int ll_count;
            bool lb_codeevaluation_null;
            bool lb_neprohozeny;

            lb_codeevaluation_null = true;

            List<string> lsa_temp = new List<string>();
            as_key = string.Empty;
            as_keydescription = string.Empty;

            ll_count = aas_item.Length;
            // Only a value array longer than the item array is rejected here; a shorter one throws
            // IndexOutOfRangeException when the loop reaches the missing index.
            if (aas_value.Length > ll_count)
            {
                throw new System.Exception("Počet hodnot neodpovídá počtu položek");
            }
            for (j = 0; j < ll_count; j++)
            {
                // Items are trimmed, but non-blank values are kept untrimmed; for example item " a
                // " with value " b" becomes "a= b".
                if (aas_item[j] == null)
                {
                    ls_item = "[NULL]";
                }
                else if (aas_item[j].Trim() == "")
                {
                    ls_item = "[EMPTY]";
                }
                else
                {
                    ls_item = aas_item[j].Trim();
                    // The flag stays true only if every item and every value is null or blank,
                    // which leads to the "no data" exception after sorting.
                    lb_codeevaluation_null = false;
                }
                if (aas_value[j] == null)
                {
                    ls_value = "[NULL]";
                }
                else if (aas_value[j].Trim() == "")
                {
                    ls_value = "[EMPTY]";
                }
                else
                {
                    ls_value = aas_value[j];
                    lb_codeevaluation_null = false;
                }
                lsa_temp.Add(ls_item + "=" + ls_value);
            }

            //bubbleSort
            ll_count = lsa_temp.Count;
            // Bubble sort: full passes repeat until one pass makes no swap. Entries end up ordered
            // by string.CompareTo, so the same pairs in any input order give the same description.
            do
            {
                lb_neprohozeny = false;
                for (j = 1; j < ll_count; j++)
                {
                    if (lsa_temp[j - 1].CompareTo(lsa_temp[j]) > 0)
                    {
                        lsa_temp.Swap(j, j - 1);
                        lb_neprohozeny = true;
                    }
                }
            }
            while (lb_neprohozeny);

            //složení klíče
            for (j = 0; j < ll_count; j++)
            {
                if (!string.IsNullOrEmpty(as_keydescription))
                {
                    as_keydescription += "&&";
                }
                as_keydescription += lsa_temp[j];
                if (j > 0)
                {
                    // After sorting, identical item=value pairs sit next to each other, so
                    // comparing neighbours finds every duplicate; for example (a,1),(b,2),(a,1)
                    // sorts to a=1, a=1, b=2 and throws.
                    if (lsa_temp[j - 1] == lsa_temp[j])
                    {
                        throw new System.Exception("Klíč obsahuje duplicitní hodnoty");
                    }
                }
            }
            // An all-empty input still builds the full description before this check throws.
            if (lb_codeevaluation_null)
            {
                throw new System.Exception("Klíč neobsahuje žádné údaje!");
            }
            as_key = as_key.Left(32);
            as_keydescription = as_keydescription.Left(32);
            return string.Empty;
        }

        /// <summary>
        /// Loads the stored blob through olf_Load, which also validates the key and may answer from
        /// cache. Outcomes: nothing when both blobs are null, deletion when only the new one is
        /// null, nothing when both are the same array instance (reference equality), otherwise a
        /// write.
        /// </summary>
        public string olf_save(string aKey, string aKeyDescription, byte[] aBlob_data)
        {
            string ls_retval;
            byte[] lal_blob = null;

            ls_retval = olf_Load(aKey, ref lal_blob);

            if (aBlob_data == null & lal_blob == null)
            {
                ls_retval = string.Empty;
            }
            else if (aBlob_data == null)
            {
                ls_retval = olf_delete(aKey);
            }
            else if (lal_blob != null && lal_blob == aBlob_data)
            {
                ls_retval = string.Empty;
            }
            else
            {
                int? ll_ID;
                ParametryPrikazu clsParametry = new ParametryPrikazu();
                clsParametry.Add(new VelmeZo("as_Key", DbType.String, aKey));
                // A result of 0 counts as no key row yet. A key row with the description and the
                // current ll_ID is then inserted before SaveByteToInfoBlob, which receives ll_ID
                // by ref.
                ll_ID = SqlPrikaz.ExecuteScalar<int>("SELECT id_blobu FROM info_blob_klice WHERE klic = @as_Key", 0, ref clsParametry);
                if (ll_ID == 0)
                {
                    clsParametry = new ParametryPrikazu();
                    clsParametry.Add(new VelmeZo("as_Key", DbType.String, aKey));
                    clsParametry.Add(new VelmeZo("as_KeyDescription", DbType.String, aKeyDescription));
                    clsParametry.Add(new VelmeZo("ll_ID", DbType.Int32, ll_ID));
                    SqlPrikaz.ExecuteNonQuery("INSERT INTO info_blob_klice(klic, popis_klice, id_blobu) VALUES(@as_Key, @as_KeyDescription, @ll_ID)", ref clsParametry, true);
                }

                decimal? ld_retval = null;
                bool lb_blob_je_novy = true;
                SqlPrikaz.SaveByteToInfoBlob(ref ll_ID, ld_retval, null, (short)il_InfoBlobPouziti, null, null, aBlob_data, lb_blob_je_novy, null, null, null, false);
                //zneplatneni stravni uložené v bufferu
                olf_SetToBuffer(aKey, aBlob_data);
            }
            return ls_retval;
        }

        /// <summary>
        /// Uses the cache when olf_GetFromBuffer returns an index above 0. Otherwise it looks up
        /// the blob id, where 0 means no row and gives null, and loads the content. Both return
        /// paths give an empty string, and failures surface as exceptions.
        /// </summary>
        public string olf_Load(string aKey, ref byte[] ablob)
        {
            aKey = aKey.SafeTrim();
            if (string.IsNullOrEmpty(aKey))
            {
                throw new ArgumentException("Není definován klíč pro práci s blob hodnotou. Název parametruaKey");
            }
            // Length is checked after trimming, so surrounding spaces do not count toward the
            // 32-character limit.
            if (aKey.Length > il_MaxKeyLength)
            {
                throw new ArgumentException(string.Format("Klíč je příliš dlouhý. Maximální povolená délka je {0} " + " znaků.", il_MaxKeyLength));
            }

            int index = olf_GetFromBuffer(aKey);
            //viz komentář u datového typu: nepoužitá hodnota je nastavena na 0
            if (index > 0)
            {
                ablob = sablob_Obsah[index];
                return "";
            }

            ParametryPrikazu clsParametry = new ParametryPrikazu()
            {
                new VelmeZo("as_Key", DbType.String, aKey)
            };
            int clIDBlobu = SqlPrikaz.ExecuteScalar<int>("SELECT id_blobu FROM info_blob_klice WHERE klic = @as_Key", 0, ref clsParametry);
            if (clIDBlobu == 0)
            {
                ablob = null;
            }
            else
            {
                ablob = SqlPrikaz.LoadByteFromInfoBlob(clIDBlobu);
            }

            // The result is cached even when it is null for an unknown key, so repeated lookups
            // within ten seconds can skip the database.
            olf_SetToBuffer(aKey, ablob);
            return string.Empty;
        }

        /// <summary>
        /// Usage code that olf_save passes with each blob and that olf_delete requires in its
        /// DELETE on info_blob, so both must stay in step.
        /// </summary>
        long il_InfoBlobPouziti = 84;
        /// <summary>
        /// Validates the key the same way as olf_Load but throws System.Exception. Only when a blob
        /// id is found are the blob row and the key row deleted in one transaction; any failure
        /// rolls back and rethrows.
        /// </summary>
        public string olf_delete(string aKey)
        {
            long ll_ID = 0;
            byte[] lal_blob = null;

            aKey = aKey.SafeTrim();
            if (string.IsNullOrEmpty(aKey))
            {
                throw new System.Exception("Není definován klíč pro práci s blob hodnotou.");
            }
            if (aKey.Length > il_MaxKeyLength)
            {
                throw new System.Exception(string.Format("Klíč je příliš dlouhý. Maximální povolená délka je {0} " + " znaků.", il_MaxKeyLength));
            }
            var clsCommand = new ParametryPrikazu();
            clsCommand.Add(new VelmeZo("as_key", DbType.String, aKey));

            ll_ID = SqlPrikaz.ExecuteScalar<int>("SELECT id_blobu FROM info_blob_klice WHERE klic = @as_key", 0, ref clsCommand);
            if (ll_ID > 0)
            {
                using (SqlPrikaz.CreateConnectionWithTrans())
                {
                    try
                    {
                        clsCommand = new ParametryPrikazu();
                        clsCommand.Add(new VelmeZo("ll_ID", DbType.Int32, ll_ID));
                        clsCommand.Add(new VelmeZo("il_InfoBlobPouziti", DbType.Int32, il_InfoBlobPouziti));
                        // The blob row goes first and the key row second, both inside the same
                        // try, so Rollback undoes both if either statement fails.
                        SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id = @ll_ID AND pouziti = @il_InfoBlobPouziti", true, clsCommand);

                        clsCommand = new ParametryPrikazu();
                        clsCommand.Add(new VelmeZo("as_Key", DbType.String, aKey));
                        SqlPrikaz.ExecuteNonQuery(@" DELETE FROM info_blob_klice WHERE klic = @as_Key", ref clsCommand, true);

                        SqlPrikaz.Commit();
                    }
                    catch
                    {
                        SqlPrikaz.Rollback();
                        throw;
                    }
                }
            }

            // The cache entry is overwritten with null whether or not a row existed, so a
            // following olf_Load can return null from the cache without a query.
            olf_SetToBuffer(aKey, lal_blob);
            return string.Empty;
        }
    }
}
