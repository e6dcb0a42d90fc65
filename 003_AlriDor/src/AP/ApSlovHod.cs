/*
 * Provides the table shape and database access for written evaluations attached to a process
 * (adap_proc_hod), with each text kept in info_blob under usage 33. Select reads the process
 * superior and lists the evaluations with their authors' names. It shows a text only to its author
 * or to the superior, and it appends an editable placeholder row with id EMPTY_ID unless an entry
 * titled "ZÁVĚR" exists. Update turns a save of that placeholder into Insert, which stores the
 * blob first and then inserts the row. Delete removes the row and then its blob.
 */
using System;
using System.ComponentModel;
using AlriDor.Obecne;
// --------------------------
using AlriDor.Data;
using System.Data;
using AlriDor.Funkce;

namespace AlriDor.AP
{
    /// <summary>
    /// Zajišťuje předávanáí slovního hodnocení průběhu hodnoceného procesu mezi DataTabulkou a její reprezentací na webu.
    /// </summary>
    [System.Serializable()]
    public class DataTableApSlovHod : DataTable
    {
        /// <summary>
        /// Zajišťuje datovou strukturu a názvy polí v DataTabulce pro adap_pro_hod.
        /// </summary>
        public DataTableApSlovHod()
        {
            // These columns match what Select fills. osc_hodnotitel_display and text are filled by
            // Select, the text being loaded from info_blob by id_blob, while Insert and Update
            // store only the other columns in adap_proc_hod.
            Columns.Add("id_hod", typeof(int)).Caption = "id_hod";
            Columns.Add("id_proc", typeof(int)).Caption = "id_proc";
            Columns.Add("id_blob", typeof(int)).Caption = "id_blob";
            Columns.Add("titulek", typeof(string)).Caption = "Titulek";
            Columns.Add("datum", typeof(DateTime)).Caption = "Datum";
            Columns.Add("osc_hodnotitel", typeof(decimal)).Caption = "Hodnotitel";
            //Pomocna zmenna, co zobrazi misto hodnotitele jeho jmeno
            Columns.Add("osc_hodnotitel_display", typeof(string));
            Columns.Add("text", typeof(string)).Caption = "text";
        }

        /// <summary>
        /// This is the serialization constructor that DataTable's ISerializable support needs to
        /// rebuild a [Serializable] table; it only passes the data on to the base class.
        /// </summary>
        protected DataTableApSlovHod(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Zajišťuje tisk polí šablon slovního hodnocení.
    /// </summary>
    [DataObject]
    public static class ApSlovHod
    {
        /// <summary>
        /// Id of the placeholder row that Select appends. Update compares against it to choose
        /// between inserting a new evaluation and updating an existing one.
        /// </summary>
        public static int EMPTY_ID = -1;

        /// <summary>
        /// Select veškerých záznamů konkrétní sady slovního hodnocení.
        /// </summary>
        /// <param name="id_proc"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTableApSlovHod Select(int id_proc)
        {
            // Holds the process superior's personal number and stays 0 when no process row is
            // found.
            decimal os_cislo = 0;

            // An id of 0 gives an empty table, without even the placeholder row.
            if (id_proc == 0) return new DataTableApSlovHod();


            const string SqlSelectS =
             "SELECT os_cislo, osc_nadrizeny, osc_garant, osc_garant2 from adap_proc WHERE id_proc=@id_proc";

            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "id_proc", DbType.Int32, id_proc);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(SqlSelectS, ref parameters))
            {
                if (reader.Read())
                {
                    decimal os_cislo_hodnocen = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                    // Of the values read here only osc_nadrizeny is used later, and it gives read
                    // access to every text of this process.
                    os_cislo = (decimal)GetNullOrData.GetDecimal(reader, "osc_nadrizeny");
                    decimal osc_garant = (decimal)GetNullOrData.GetDecimal(reader, "osc_garant");
                    decimal osc_garant2 = (decimal)GetNullOrData.GetDecimal(reader, "osc_garant2");
                }
            }

            // This is set when any stored evaluation has the title "ZÁVĚR". It then suppresses the
            // placeholder row, so no further evaluation can be added through it.
            bool je_zaver = false;


            DataTableApSlovHod dt = new DataTableApSlovHod();

            const string SQL_SELECT =
                "SELECT id_hod, id_proc, id_blob, titulek, datum, osc_hodnotitel "
                + "FROM adap_proc_hod "
                + "WHERE id_proc=@id_proc "
                + "ORDER BY id_hod";

            parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "id_proc", System.Data.DbType.Int32, id_proc);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(SQL_SELECT, ref parameters))
            {
                while (reader.Read())
                {
                    DataRow drNew = dt.NewRow();
                    drNew["id_hod"] = GetNullOrData.GetDbInt32(reader, "id_hod");
                    drNew["id_proc"] = id_proc;

                    // A null id_blob becomes 0 here, and that 0 is what ExecuteScalarBlobString
                    // receives when the text is loaded.
                    int id_blob = GetNullOrData.GetInt32(reader, "id_blob", 0);
                    drNew["id_blob"] = id_blob;

                    drNew["titulek"] = GetNullOrData.GetDbString(reader, "titulek", true);
                    // The match is exact and case-sensitive, so "Závěr" does not count as the
                    // closing entry.
                    if (drNew["titulek"].ToString() == "ZÁVĚR")
                    {
                        je_zaver = true;
                    }

                    drNew["datum"] = GetNullOrData.GetDbDateTime(reader, "datum");
                    decimal hodnotitel = (decimal)GetNullOrData.GetDecimal(reader, "osc_hodnotitel");
                    // The text is read from the blob only when the current or represented user is
                    // this row's evaluator or the process superior. Every other user gets a fixed
                    // notice in the text column instead, and the blob is not read for them.
                    drNew["osc_hodnotitel"] = hodnotitel;
                    //Pomocna zmenna, co zobrazi misto hodnotitele jeho jmeno
                    drNew["osc_hodnotitel_display"] = AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno(hodnotitel);
                    //ZOBRAZIT TEXT JENOM KDYZ JSEM HODNOTITEL DANEHO HODNOCENI NEBO JEHO NAZRIZENY
                    if (Globals.OsCisloAktUserNeboZastupovany == hodnotitel || Globals.OsCisloAktUserNeboZastupovany == os_cislo)
                        drNew["text"] = SqlPrikaz.ExecuteScalarBlobString(id_blob);
                    else
                        drNew["text"] = "(NEMÁTE OPRÁVNĚNÍ VIDĚT TOTO HODNOCENÍ.)";

                    dt.Rows.Add(drNew);

                }
                reader.Close();
            }
            //Pridani prazdneho ID na konec tabulky, aby se dal vkladat novy radek
            if (!je_zaver)
            {
                // The placeholder row has id EMPTY_ID, no blob, today's date, the current user as
                // evaluator and prompt text. Saving it through Update inserts a new evaluation.
                DataRow drNew = dt.NewRow();
                drNew["id_hod"] = EMPTY_ID;
                drNew["id_proc"] = id_proc;
                drNew["id_blob"] = 0;
                drNew["titulek"] = "[zadej titulek]";
                drNew["datum"] = DateTime.Today;
                drNew["osc_hodnotitel"] = Globals.OsCisloAktUserNeboZastupovany;
                //Pomocna zmenna, co zobrazi misto hodnotitele jeho jmeno
                drNew["osc_hodnotitel_display"] = AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno(Globals.OsCisloAktUserNeboZastupovany);
                drNew["text"] = "[sem napiš text hodnocení]";
                dt.Rows.Add(drNew);
            }

            return dt;
        }

        /// <summary>
        /// Insert slovního hodnocení. 
        /// </summary>
        /// <param name="id_hod"></param>
        /// <param name="id_proc"></param>
        /// <param name="titulek"></param>
        /// <param name="datum"></param>
        /// <param name="osc_hodnotitel"></param>
        /// <param name="text"></param>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(out int id_hod, int id_proc, string titulek, DateTime? datum, decimal? osc_hodnotitel, string text)
        {
            //Save Info Blob
            int? info_id_blob = 0;
            // The text is saved first under usage 33 and attributed to Globals.OsCislo.
            // info_id_blob starts at 0 and is passed by ref, and the value the call leaves in it
            // is stored as id_blob.
            SqlPrikaz.SaveTextToInfoBlob(ref info_id_blob, Globals.OsCislo, null, 33, null, null, text, false, null, null, null);

            // id_hod is not a parameter; the statement keeps a {0} slot in the VALUES list for it.
            const string SqlInsert = "INSERT INTO adap_proc_hod(id_hod, id_proc, id_blob, titulek, datum, osc_hodnotitel)" +
                "VALUES({0}, @id_proc, @id_blob, @titulek, @datum, @osc_hodnotitel)";

            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "id_proc", System.Data.DbType.Int32, id_proc);
            SqlPrikaz.AddInParametr(parameters, "id_blob", System.Data.DbType.Int32, info_id_blob);
            SqlPrikaz.AddInParametr(parameters, "titulek", System.Data.DbType.String, titulek);
            SqlPrikaz.AddInParametr(parameters, "datum", System.Data.DbType.DateTime, datum);
            SqlPrikaz.AddInParametr(parameters, "osc_hodnotitel", System.Data.DbType.Decimal, osc_hodnotitel);

            // InsertWithSerial receives the table name and the key column name. Its return value
            // becomes id_hod, which Update then passes back to its own caller by ref.
            id_hod = SqlPrikaz.InsertWithSerial(SqlInsert, "adap_proc_hod", "id_hod", ref parameters, true);
        }

        /// <summary>
        /// Update slovního hodnocení.
        /// </summary>
        /// <param name="original_id_hod"></param>
        /// <param name="id_proc"></param>
        /// <param name="id_blob"></param>
        /// <param name="titulek"></param>
        /// <param name="datum"></param>
        /// <param name="original_osc_hodnotitel"></param>
        /// <param name="osc_hodnotitel"></param>
        /// <param name="text"></param>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(ref int original_id_hod, int id_proc, int? id_blob, string titulek, DateTime? datum, decimal? original_osc_hodnotitel, decimal? osc_hodnotitel, string text)
        {
            // A placeholder row has no database row yet, so it is inserted instead of updated.
            // original_id_hod is replaced with the new id through the out parameter.
            if (original_id_hod == EMPTY_ID)
            {
                Insert(out original_id_hod, id_proc, titulek, datum, osc_hodnotitel, text);
                return;
            }

            //Save Info blob
            SqlPrikaz.SaveTextToInfoBlob(ref id_blob, Globals.OsCislo, null, 33, null, null, text, false, null, null, null);

            // The text has just been saved to the blob, with id_blob passed by ref, and the
            // resulting id_blob is stored here together with the title, date and evaluator.
            // id_proc is never changed.
            const string SqlUpdate = "UPDATE adap_proc_hod SET id_blob = @id_blob "
                     + ", titulek = @titulek "
                     + ", datum = @datum "
                     + ", osc_hodnotitel = @osc_hodnotitel "
                     + " WHERE id_hod = @original_id_hod ";

            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "original_id_hod", System.Data.DbType.Int32, original_id_hod);

            SqlPrikaz.AddInParametr(parameters, "id_blob", System.Data.DbType.Int32, id_blob);
            SqlPrikaz.AddInParametr(parameters, "titulek", System.Data.DbType.String, titulek);
            SqlPrikaz.AddInParametr(parameters, "datum", System.Data.DbType.DateTime, datum);
            SqlPrikaz.AddInParametr(parameters, "osc_hodnotitel", System.Data.DbType.Decimal, osc_hodnotitel);

            SqlPrikaz.ExecuteNonQuery(SqlUpdate, ref parameters, true);
        }

        /// <summary>
        /// Delete slovního hodnocení.
        /// </summary>
        /// <param name="original_id_hod"></param>
        /// <param name="id_blob"></param>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_id_hod, int id_blob)
        {
            //Delete hodnoceni z db
            const string SqlDeleteHod = "DELETE FROM adap_proc_hod WHERE id_hod = @original_id_hod";

            // The evaluation row is deleted before its blob. The blob delete is limited to usage
            // 33, the same usage that Insert and Update save under.
            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "original_id_hod", System.Data.DbType.Int32, original_id_hod);

            SqlPrikaz.ExecuteNonQuery(SqlDeleteHod, ref parameters, true);

            //Delete hodnoceni z blobu
            const string SqlDeleteBlob = "DELETE FROM info_blob WHERE id_blob = @id_blob and pouziti=33";

            parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "id_blob", System.Data.DbType.Int32, id_blob);

            SqlPrikaz.ExecuteNonQuery(SqlDeleteBlob, ref parameters, true);
        }
    }
}
