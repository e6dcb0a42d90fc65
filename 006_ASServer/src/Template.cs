/*
 * Stores and loads notification templates in zpr_sablony, one row per notification code Kod, which
 * also serves as Typ. Load reads the row for a code and pulls the template text from its blob into
 * Data. Save inserts a new row, or updates the existing row for Kod; in both cases it serializes a
 * KSAS_Template to XML and writes it into a new info blob. The update also copies Nazev and the
 * reference date index into cis_notifikaci. TemplateSetting loads and deserializes that XML for
 * the current code on first use and caches it. Prepare and Process are empty, so this class sends
 * nothing itself.
 */
using System;
using System.Data;
using System.IO;


namespace ASServer
{
    public class Template : Notification
    {


        /// <summary>
        /// Typ šablony
        /// </summary>
        public enum TypSablony
        {
            Sestava = 0,
            Detail = 1
        };

        /// <summary>
        /// Null until TemplateSetting is first read. Nothing here resets it, so a later Save does
        /// not refresh the cached value.
        /// </summary>
        private AlriDor.AS.ASClasses.KSAS_Template _templateSetting;


        #region Database
        /// <summary>
        /// Načtení dat šablon z databáze
        /// </summary>
        /// <param name="aTemplateCode"></param>
        public void Load(int aTemplateCode)
        {
            // Only the first matching row is read. With no row, the properties keep their previous
            // values and no exception is thrown.
            string
                sqlPrikaz = "SELECT id, id_notif, sablona, popis, formou_emailu, prijemci_vztah" +
                    $" FROM zpr_sablony WHERE id_notif = {aTemplateCode}";
            IDataReader reader = null;
            try
            {
                reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sqlPrikaz);
                if (reader.Read())
                {
                    Id = AlriDor.Data.GetNullOrData.GetInt16(reader, "id", -1);
                    Kod = aTemplateCode;
                    Nazev = AlriDor.Data.GetNullOrData.GetString(reader, "popis", "", true);

                    int blobInfo = AlriDor.Data.GetNullOrData.GetInt32(reader, "sablona", -1);
                    bool formouEmailu = AlriDor.Data.GetNullOrData.GetString(reader, "formou_emailu", "0") == "1";
                    // A null sablona yields -1, so no blob is read. If Data is still null, the
                    // exception reports blob id -1.
                    if (blobInfo > 0)
                    {
                        Data = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(blobInfo);
                    }
                    if (Data == null)
                    {
                        throw (new Exception($"Nepodařilo se načíst data šablony z blobu! ID blobu = {blobInfo}."));
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed even when the blob exception is thrown.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }
        }

        void _Insert(AlriDor.AS.ASClasses.KSAS_Template aData)
        {
            int? idBloku = null;
            string prepareTmplData = AlriDor.AS.ASClasses.ASTemplate.SerializeToXml<AlriDor.AS.ASClasses.KSAS_Template>(aData).ToString();
            // The XML is saved into a new info blob valid from now to DateTime.MaxValue with code
            // page 65001 (UTF-8). The new blob id comes back through idBloku.
            AlriDor.Data.SqlPrikaz.SaveTextToInfoBlob(ref idBloku, null, null, 64, DateTime.Now, DateTime.MaxValue, prepareTmplData, true, 65001,
                0, "txt", true);
            // {0} receives the new serial id. The row stores id_podniku 0, -1 for sql_data and
            // var_data, formou_emailu 1, and -1 as sablona when no blob id was obtained.
            AlriDor.Data.SqlPrikaz.InsertWithSerial("INSERT INTO zpr_sablony (id, id_notif, id_podniku, sablona, sql_data, var_data, popis, formou_emailu, prijemci_vztah)" +
                " VALUES ({0}," + ((int)Kod).ToString() + ", " + " 0," + idBloku.GetValueOrDefault(-1).ToString() + ", " + (-1).ToString() + "," + (-1).ToString() + "," + AlriDor.Data.SqlPrikaz.ValueToString(Nazev) + "," + AlriDor.Data.SqlPrikaz.ValueToString(1) + "," +
                 aData.RecipientsRelationship.ToString() + ")", "zpr_sablony", "id", false);
        }

        void _Update(AlriDor.AS.ASClasses.KSAS_Template aData)
        {
            int? idBloku = null;
            string prepareTmplData = AlriDor.AS.ASClasses.ASTemplate.SerializeToXml<AlriDor.AS.ASClasses.KSAS_Template>(aData).ToString();
            AlriDor.Data.SqlPrikaz.SaveTextToInfoBlob(ref idBloku, null, null, 64, DateTime.Now, DateTime.MaxValue, prepareTmplData, true, 65001,
                0, "txt", true);
            // A new blob is written on every update. If none was created, the method returns with
            // the table unchanged.
            if (!idBloku.HasValue)
            {
                return;
            }
            string command = "UPDATE zpr_sablony SET sablona = @idBlob, prijemci_vztah = @prijemciVztah WHERE id_notif = @idNotif";
            var prms = new AlriDor.Data.ParametryPrikazu
            {
                new AlriDor.Data.VelmeZo("idBlob", idBloku, DbType.Int32),
                new AlriDor.Data.VelmeZo("idNotif", this.Kod, DbType.Int16),
                new AlriDor.Data.VelmeZo("prijemciVztah", aData.RecipientsRelationship, DbType.Int32),
            };
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(command, ref prms, false);
            using IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader($"SELECT id FROM zpr_sablony WHERE id_notif = {Kod}");
            while (dataReader.Read())
            {
                int idnotif = AlriDor.Data.GetNullOrData.GetInt16(dataReader, "id", -1);
                if (idnotif != -1)
                {
                    var prmsNotifikace = new AlriDor.Data.ParametryPrikazu {
                                new AlriDor.Data.VelmeZo("nazev", Nazev, DbType.String),
                                new AlriDor.Data.VelmeZo("referenceDateIndex", aData.ReferenceDateIndex, DbType.String)
                                   };
                    AlriDor.Data.SqlPrikaz.ExecuteNonQuery(@$"UPDATE cis_notifikaci SET nazev = @nazev, specifikum_3 = @referenceDateIndex WHERE kod = {Kod}",
                               ref prmsNotifikace, false);
                }
            }

        }

        /// <summary>
        /// Uložit šablonu do databáze
        /// </summary>
        /// <param name="aData"></param>
        public void Save(AlriDor.AS.ASClasses.KSAS_Template aData)
        {
            // The count of existing rows for Kod decides between insert and update.
            if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(id_notif) FROM zpr_sablony WHERE id_notif = {Kod}") == 0)
            {
                _Insert(aData);
                return;
            }
            _Update(aData);
        }

        #endregion

        #region Vlastnosti
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N099SablonovaciSystem;
        public override string NazevTypu => String.Empty;

        /// <summary>
        /// Typ is Kod cast to short.
        /// </summary>
        public override short Typ => (short)Kod;

        /// <summary>
        /// Id záznamu dat v databázi
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Data šablony
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Kód šablony, dle databáze "cis_notifikaci"
        /// </summary>
        public int Kod { get => _kod; set => _kod = value; }
        #endregion

        #region Metody statické

        /// <summary>
        /// The document is exported as XAML into memory and the bytes are decoded as UTF-8.
        /// </summary>
        public static string ExportDocument(Telerik.WinForms.Documents.Model.RadDocument aRadDocument)
        {
            string result = null;
            using (MemoryStream stream = new MemoryStream())
            {
                Telerik.WinForms.Documents.FormatProviders.Xaml.XamlFormatProvider xamlFormatProvider = new Telerik.WinForms.Documents.FormatProviders.Xaml.XamlFormatProvider();
                xamlFormatProvider.Export(aRadDocument, stream);
                result = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
            return result;
        }
        #endregion // Metody statické

        #region Abstract Methods
        public override void Prepare()
        {
        }

        public override void Process()
        {
        }

        public AlriDor.AS.ASClasses.KSAS_Template TemplateSetting
        {
            get
            {
                if (_templateSetting == null)
                {
                    // A separate Template instance does the loading, so this instance's Id, Data
                    // and Nazev stay untouched. Load's exception for a missing blob surfaces here.
                    Template tplTemplate = new Template();
                    tplTemplate.Load(_kod);
                    _templateSetting = AlriDor.AS.ASClasses.ASTemplate.DeserializeFromXml<AlriDor.AS.ASClasses.KSAS_Template>(tplTemplate.Data);
                }
                return _templateSetting;
            }
        }
        #endregion
    }
}
