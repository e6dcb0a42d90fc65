using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using System.Linq;
using AlriDor.Dokument;
using AlriDor.InfoBlob;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro čtení dat ze skupiny dat Vyveska.
    /// </summary>
    internal class Vyveska : DataRead
    {
        // APIType
        private readonly APIType _APIType;

        public Vyveska(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            // Doc2Pdf is the only option GetData accepts for this group. It allows documents in
            // other formats to be returned as PDF.
            AllowedOptionsForGetData = new List<string>() { "Doc2Pdf" };
        }

        /// <summary>
        /// Název skupiny dat.
        /// </summary>
        public override string ItemGroup => "Vyveska";

        /// <summary>
        /// Metoda provádí před vlastní zpracování metody GetData.
        /// Do vyhledávací podmínky se připojí povinná podmínka (db.bulletin.typ <> 2 OR db.bulletin.typ IS NULL) - type 2 = informační tabule.
        /// </summary>
        protected override void PreGetData()
        {
            // načtou se jen vývěsky, nikoliv informační tabule (typ = 2 je IT, ostatní hodnoty dají typy vývěsek)
            Options.AddSQLCondition("typ <> 2 OR typ IS NULL");
            // vytvoření parseru dat
            new DataParser(_APIType, AreNotPseudoItems);
            // čtou se vždy položky potřebné pro načtení informačních bloků
            AddReadItems("Id", true);
            // Id and the data and extension items are always read, because PostGetData looks up
            // the attachments by Id.
            AddReadItems("DataImg", true);
            AddReadItems("PriponaImg", true);
            AddReadItems("DataDok", true);
            AddReadItems("PriponaDok", true);
        }

        /// <summary>
        /// Metoda provádí po zpracování metody GetData.
        /// </summary>
        protected override void PostGetData(ref DataTable aData)
        {
            // Attachments are loaded only when the caller asked for these items or searches by
            // them. Items added internally in PreGetData do not count, because only input items
            // are checked.
            bool bIbDok = ReadItems.Exists(x => x.ItemName == "DataDok" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "DataDok");
            bool bIbDokPripona = ReadItems.Exists(x => x.ItemName == "PriponaDok" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "PriponaDok");
            bool bIbImg = ReadItems.Exists(x => x.ItemName == "DataImg" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "DataImg");
            bool bIbImgPripona = ReadItems.Exists(x => x.ItemName == "PriponaImg" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "PriponaImg");

            // Without any of the four items, no extra queries run and no blobs are loaded.
            if ((bIbDok) || (bIbDokPripona) || (bIbImg) || (bIbImgPripona))
            {
                // povoleno načtení v nearchivním formátu? (pro položku DataDok)
                bool bPovolitNeArchiv = false;
                // název volby
                string sDoc2PdfName = "Doc2Pdf";
                // načtení volby
                Doc2Pdf doc2Pdf = (Doc2Pdf)Options.GetOption(sDoc2PdfName, false);
                // A missing option leaves conversion off.
                if (doc2Pdf != null)
                {
                    // načtení hodnoty volby
                    bPovolitNeArchiv = doc2Pdf.GetValue<bool>();
                }

                // Every row makes its own query for image, body and document references, plus blob
                // reads. Cost grows with the number of rows returned.
                foreach (DataRow dataRow in aData.Rows)
                {
                    // Id
                    int iId = dataRow["Id"].GetInt32(0);

                    // načtení informačních bloků dokumentu (pouze tehdy, je-li o to zájem)
                    Data.ParametryPrikazu parametry = new Data.ParametryPrikazu
                    {
                        new Data.VelmeZo("id", DbType.Int32, iId)
                    };
                    // The left joins keep the notice row even when it has no image, body or agenda
                    // document. The second join to dok_agenda yields id_dok_sablona only when
                    // id_dokumenty is greater than 0.
                    using (IDataReader dataReader = Data.SqlPrikaz.ExecuteReader("SELECT b.id_image, im.pripona AS pripona_image, b.id_telo, t.pripona AS pripona_telo, b.id_dok_agenda, a.vazba_blob AS id_dok_blob, a.typ_souboru AS pripona_blob_dok, a2.id_dokumenty AS id_dok_sablona FROM bulletin b LEFT OUTER JOIN info_blob2 im ON b.id_image = im.id LEFT OUTER JOIN info_blob2 t ON b.id_telo = t.id LEFT OUTER JOIN dok_agenda a ON a.id = b.id_dok_agenda LEFT OUTER JOIN dok_agenda a2 ON a2.id = b.id_dok_agenda AND a2.id_dokumenty > 0" +
                        " WHERE b.id = @id", parametry))
                    {
                        // If the notice row is gone, the attachment columns keep whatever the main
                        // query returned.
                        if (dataReader.Read())
                        {
                            // id_image
                            int? iIdImage = dataReader.GetInt32("id_image");
                            // pripona_image
                            string sPriponaImage = dataReader.GetString("pripona_image", true);
                            // id_telo
                            int? iIdTelo = dataReader.GetInt32("id_telo");
                            // pripona_telo
                            string sPriponaTelo = dataReader.GetString("pripona_telo", true);
                            // id_dok_agenda
                            int? iIdDokAgenda = dataReader.GetInt32("id_dok_agenda");
                            // id_dok_blob
                            int? iIdDokBlob = dataReader.GetInt32("id_dok_blob");
                            // id_dok_sablona
                            int? iIdDokSablona = dataReader.GetInt32("id_dok_sablona");
                            // pripona_blob_dok
                            string sPriponaBlobDok = dataReader.GetString("pripona_blob_dok", true);

                            // InfoBlob DokS
                            if (bIbDok | bIbDokPripona)
                            {
                                // The document source is chosen in order: body blob, then agenda
                                // blob, then an issued document. Only the first source present is
                                // used.
                                byte[] dataBytes = null;

                                // načtení IB pro dataBytes
                                InfoBlob.InfoBlob.InfoBlobRadek ibr = null;
                                // This stays false unless a blob was read and its usage code
                                // matched. Without that match, no blob data is written.
                                bool ibrRead = false;

                                // pouziti = 86 - dokument pro informační tabuli
                                if (iIdTelo != null)
                                {
                                    if (bIbDok)
                                    {
                                        // A blob whose usage is not 86 is ignored, so an id that
                                        // points to another kind of blob returns no data.
                                        ibrRead = InfoBlob.InfoBlob.Read((int)iIdTelo, out ibr);
                                        // musí se nacházet v BlobVeciDB, použití 86 je zde dáno systémem příloh managera, pokud aplikace nebudou sdílet informační bloky, lze použití upravit
                                        // v opačném případě dojde k nekorektnímu vyhledání IB
                                        ibrRead = ibrRead && ibr.pouziti == 86;
                                    }
                                    else
                                    {
                                        // načítá se pouze přípona dokumentu
                                        sPriponaBlobDok = sPriponaTelo;
                                    }
                                }
                                // pouziti = 23 - dokumenty kompletní/mini
                                else if (iIdDokBlob != null & bIbDok)
                                {
                                    // An agenda blob counts only with usage 23. When just the
                                    // extension is wanted, this branch is skipped and
                                    // pripona_blob_dok from the join is used.
                                    ibrRead = InfoBlob.InfoBlob.Read((int)iIdDokBlob, out ibr);
                                    // musí se nacházet v BlobDB, použití 23 je zde dáno systémem příloh managera, viz poznámka výše
                                    ibrRead = ibrRead && ibr.pouziti == 23;
                                }
                                // pouziti = 71 - vystavený dokument
                                else if (iIdDokSablona != null)
                                {
                                    // dokument je v nearchivním formátu (.pdf, ...)
                                    sPriponaBlobDok = "pdf";
                                    // načtení dokumentu
                                    if (bIbDok)
                                    {
                                        // načtení dokumentu ve formátu PDF
                                        dataBytes = AlriDor.Dokument.DokumentyVystavene.GetDokument(iIdDokAgenda.Value, out string fileName, ref sPriponaBlobDok);

                                        // An issued document is always reported as PDF. A null
                                        // result from GetDokument leaves DataDok null.
                                        string blobText = dataBytes == null ? null : Convert.ToBase64String(dataBytes);
                                        dataRow["DataDok"] = blobText;
                                    }
                                }

                                // má se povolit načtení v nearchivním formátu?
                                if (bPovolitNeArchiv)
                                {
                                    // With conversion on, any extension other than html or pdf,
                                    // including null, is reported as pdf.
                                    string[] fileExt = new string[] { "html", "pdf" };
                                    // This check runs before a blob's own extension is applied
                                    // below, so that extension can replace the value again.
                                    if (!fileExt.Contains(sPriponaBlobDok?.ToLower()))
                                    {
                                        sPriponaBlobDok = "pdf";
                                    }
                                }

                                // InfoBlob
                                if (ibrRead && ibr != null)
                                {
                                    // jde o InfoBlob
                                    dataBytes = ibr.informace;
                                    // nastaví se přípona (.doc nebo .pdf), pokud je to nutné
                                    if (!string.IsNullOrEmpty(ibr.pripona))
                                    {
                                        // The blob's own extension takes priority over the joined
                                        // one, with the dots removed. For example, ".docx" becomes
                                        // "docx".
                                        sPriponaBlobDok = ibr.pripona?.Replace(".", "");
                                    }

                                    // načtení dokumentu
                                    if (bIbDok)
                                    {
                                        // provede se konverze na PDF?
                                        if (bPovolitNeArchiv)
                                        {
                                            // navíc někdy může dojít k tomu, že v informačním bloku se načte formát, který prohlížeč nezná
                                            // příklad: .msg (pro ten je potřeba mít nainstalovaný outlook)
                                            // v tomto případě se opět převede na PDF
                                            string[] fileExt = new string[] { "html", "pdf" };
                                            // Formats a browser may not display are converted. If
                                            // conversion fails, the whole read fails instead of
                                            // returning the original bytes.
                                            if (!fileExt.Contains(sPriponaBlobDok?.ToLower()))
                                            {
                                                // provede se převod do PDF
                                                if (PDF.TryCreateFromFile(dataBytes, sPriponaBlobDok, out byte[] buff))
                                                {
                                                    dataBytes = buff;

                                                    // nastaví se formát do PDF
                                                    sPriponaBlobDok = "pdf";
                                                }
                                                else
                                                {
                                                    // The error names the notice Id so the failing
                                                    // document can be found.
                                                    throw new DataException(ItemGroup, $"Pro Id '{iId}' se nepodařilo provést konverzi dokumentu v 'DataDok' na PDF." , ErrCode.DataException);
                                                }
                                            }
                                        }
                                        // DataDok is written only when DataDok was requested. A
                                        // request for the extension alone leaves the bytes
                                        // unloaded.
                                        string blobText = dataBytes == null ? null : Convert.ToBase64String(dataBytes);
                                        dataRow["DataDok"] = blobText;
                                    }
                                }

                                // pokud není dokument v databázi uložen, je formát NULL
                                dataRow["PriponaDok"] = sPriponaBlobDok?.Replace(".", "")?.ToUpper();
                            }

                            // InfoBlob Img
                            if (bIbImg | bIbImgPripona)
                            {
                                // The image is taken only from the info blob id_image. It must
                                // have usage 87, or nothing is filled in from the blob.
                                byte[] dataBytes = null;

                                // načtení IB pro dataBytes
                                InfoBlob.InfoBlob.InfoBlobRadek ibr = null;
                                bool ibrRead = false;

                                // pouziti = 87 obrázek
                                if (iIdImage != null)
                                {
                                    // With no id_image, PriponaImg keeps the joined extension,
                                    // which is then null.
                                    ibrRead = InfoBlob.InfoBlob.Read((int)iIdImage, out ibr);
                                }

                                // InfoBlob
                                if (ibrRead && ibr.pouziti == 87)
                                {
                                    // The bytes are copied only when DataImg itself was requested.
                                    // A request for PriponaImg alone returns just the extension.
                                    if (ReadItems.Exists(x => x.ItemName == "DataImg" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "DataImg"))
                                    {
                                        // jde o InfoBlob obrázku
                                        dataBytes = ibr.informace;

                                        string blobText = dataBytes == null ? null : Convert.ToBase64String(dataBytes);
                                        dataRow["DataImg"] = blobText;
                                    }

                                    // nastaví se přípona
                                    sPriponaImage = ibr.pripona;
                                }

                                // pokud není obrázek v databázi uložen, je jeho formát NULL
                                dataRow["PriponaImg"] = sPriponaImage?.Replace(".", "")?.ToUpper();
                            }
                        }
                    }
                }
            }
        }

    }
}
