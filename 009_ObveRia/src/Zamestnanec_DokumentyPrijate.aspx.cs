/*
 * Lists the current employee's received documents in a Telerik grid, filtered by a document type
 * kept in ViewState, and lets the user download, preview or add a document. Download and preview
 * both go through getFile, which takes the file bytes from a database blob when the row has a blob
 * id and otherwise from a shared-storage path. On failure getFile shows an alert and returns null.
 * Preview loads the PDF viewer and opens its window for that one request only, because Page_Load
 * hides the window again on every load. Insert reads the first uploaded file and the edit-form
 * values and passes them to DokumentyPrijate.InsertPrijatyDokument.
 */
using System;
using System.Linq;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;

using AlriDor.Dokument;
using AlriDor.Extensions;
using System.Collections;
using ObveRia.Dokumenty;
using ObveRia.WebServices;
using System.IO;

public partial class Zamestnanec_DokumentyPrijate : TPageZam
{
    public Zamestnanec_DokumentyPrijate()
        : base()
    {
        this.IdPrava = 69;
        this.ContentHorizontalAlign = HorizontalAlign.Left;
        this.HelpURL = "Dokumenty_p%C5%99ijat%C3%A9_%28KS_port%C3%A1l%29";
    }



    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        // Reset on every load. The document window then shows only in the request where the
        // preview command turns it on, since postback events such as ItemCommand run after
        // Page_Load.
        RW_Dokument.VisibleOnPageLoad = false;
    }

    protected void RadGrid2_ItemCommand(object source, GridCommandEventArgs e)
    {
        // Both commands name the file from the row's nazev_souboru data key, which getFile returns
        // through its out parameter.
        if (e.CommandName == "DownloadAttachment")
        {
            GridDataItem dataItem = (GridDataItem)e.Item;
            String downloadFile;
            byte[] file = getFile(dataItem, out downloadFile);
            KeySystem.Send_OpenStream(this.Page, downloadFile, file);
        }

        else if (e.CommandName == "preview" )
        {
            GridDataItem dataItem = (GridDataItem)e.Item;
            String downloadFile;
            byte[] file = getFile(dataItem, out downloadFile);   
            RW_Dokument.VisibleOnPageLoad = true;
            PV_viewer.File = new PdfViewerController.FileContext
            {
                blob = file,
                nazev = downloadFile,
                typ = downloadFile?.Split('.').ToList().Last(),
                signaturesReadOnly = true
            };
        }
    }

    private byte[] getFile(GridDataItem dataItem, out String fileName)
    {
        object idObj = dataItem.GetDataKeyValue("nazev_souboru");
        // Stays empty when the row has neither a blob id nor a storage path, so the caller gets
        // zero bytes rather than null.
        byte[] file = new byte[0];
        fileName = (string)dataItem.GetDataKeyValue("nazev_souboru");
        // The "as int?" yields null when the key value is not a boxed int, for example DBNull.
        // That sends the row to the storage-path branch.
        int? idBlob = dataItem.GetDataKeyValue("id_blob") as int?;
        string reposLocation = (string)dataItem.GetDataKeyValue("uloziste");
        // The blob id takes priority, and the storage path is tried only when there is no blob id.
        if (idBlob != null)
        {
            //nactení file do datablobu                    
            file = SqlPrikaz.LoadByteFromInfoBlob(idBlob.Value);
            if (file == null)
            {
                MessageBox.Alert(this.Page, "Obsah dokumentu nenalezen v databázi");
                return null;
            }
        }
        else if (reposLocation != "")
        //pokud se nepodařilo najit blob, je možné, že se jedná o soubory nahrané na sdílené úložiště
        {
            try
            {
                file = File.ReadAllBytes(reposLocation);
            }
            catch (Exception exc)
            {
                // The wrapper keeps the read error as its inner exception. The HtmlEncode
                // extension returns the alert text plus an id, and both are passed to the alert.
                Exception newExc = new Exception(
                        String.Format("Dokument se nepodařilo načíst ze sdíleného úložiště: '{0}'", reposLocation), exc);
                string timestampId;
                var alert = newExc.HtmlEncode(false, out timestampId);
                MessageBox.Alert(this.Page, alert, timestampId);
                return null;
            }
        }

        return file;
    }


    protected void RadGrid2_ItemCreated(object sender, GridItemEventArgs e)
    {
        // Runs only for the insert form while a row is being inserted, not for the edit form of an
        // existing row.
        if (e.Item is GridEditFormInsertItem && e.Item.OwnerTableView.IsItemInserted)
        {
            GridEditFormInsertItem editItem = e.Item as GridEditFormInsertItem;
            //label k upozorneni na typy souboru
            TableCell editCell = (TableCell)editItem.EditManager.GetColumnEditor("dokument").ContainerControl;
            Label noDocLabel = new Label();
            noDocLabel.Text = "[%Vyberte soubory%] ( bmp, jpg, png, txt, doc, docx, xls, xlsx, ods, odt, pdf, xml, csv )";
            editCell.Controls.Add(noDocLabel);

        }
    }


    protected void RadGrid2_ItemDataBound(object sender, GridItemEventArgs e)
    {
        if (e.Item.IsInEditMode)
        {
            if (e.Item is GridEditableItem)
            {
                GridEditableItem item = e.Item as GridEditableItem;
                RadAsyncUpload RAU_dokument = item["dokument"].Controls[0] as RadAsyncUpload;
                // Every item in edit mode gets its upload temporary folder set. This assumes the
                // upload is the first control in the "dokument" cell.
                RAU_dokument.TemporaryFolder = "~/Temp";
            }
        }
    }

    /// <summary>
    /// Kept in ViewState so the chosen type filter survives postbacks for this page.
    /// </summary>
    string selectedType
    {
        set { this.ViewState["selectedType"] = value; }
        get { return this.ViewState["selectedType"] as string; }
    }

    protected void RadGrid2_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        string type = selectedType;
        // An empty string becomes null, so the data source gets null when no type is selected.
        type = string.IsNullOrEmpty(type) ? null : type;
        RadGrid2.DataSource = AlriDor.Personal.DokumentyPrijate.DokumentyPrijateZamestnanec(type);
    }
    protected void RDDL_TypDoc_SelectedIndexChanged(object sender, DropDownListEventArgs e)
    {
        // Store the value first; Rebind then raises NeedDataSource, which reads the new value.
        selectedType = e.Value;
        RadGrid2.Rebind();
    }

    protected void RDDL_TypDoc_Load(object sender, EventArgs e)
    {
        (sender as RadDropDownList).SelectedValue = selectedType;
    }

    protected void RadGrid2_InsertCommand(object sender, GridCommandEventArgs e)
    {
        GridEditableItem editedItem = (GridEditableItem)e.Item;
        Hashtable newValues = new Hashtable();
        // Fills the hashtable with the form values keyed by column name. The vystavil, poznamka
        // and date values below are read from it.
        editedItem.ExtractValues(newValues);
        try
        {
            RadAsyncUpload upload = editedItem["dokument"].Controls[0] as RadAsyncUpload;
            // Only the first uploaded file is used. With no file, nothing is inserted and no
            // message is shown.
            if (upload != null && upload.UploadedFiles.Count > 0)
            {
                var file = upload.UploadedFiles[0];
                byte[] myData = new byte[file.ContentLength];
                var fileName = file.FileName;
                using (var fileStream = file.InputStream)
                {
                    // Copies the whole upload into the buffer sized from ContentLength with a
                    // single Read call.
                    fileStream.Read(myData, 0, (int)file.ContentLength);
                }
                var rddl = editedItem["typ_dokumentu"].FindControl("TRCB_item") as TRadComboBox;
                var typ = rddl.SelectedValue;
                var vystavil = newValues["vystavil"]?.ToString();
                var poznamka = newValues["poznamka"]?.ToString();
                DateTime? datumVyst = null;
                DateTime? datumPrij = null;
                DateTime buffer;
                // A missing or unparseable date is stored as null instead of stopping the insert.
                // Parsing follows the current culture of DateTime.TryParse.
                if (newValues["datum_vystaveni"] != null && DateTime.TryParse(newValues["datum_vystaveni"].ToString(), out buffer))
                {
                    datumVyst = buffer;
                }
                if (newValues["datum_prijeti"] != null && DateTime.TryParse(newValues["datum_prijeti"].ToString(), out buffer))
                {
                    datumPrij = buffer;
                }
                string nazevSouboru = fileName;
                byte[] obsah = myData;
                int? idPrijate;
                DokumentyPrijate.InsertPrijatyDokument(typ, vystavil, datumVyst, poznamka, datumPrij, nazevSouboru, obsah, out idPrijate);
                // Rebinding reloads the grid so the new document appears.
                RadGrid2.Rebind();
            }
        }
        catch (Exception exc)
        {
            //hlaska pro ostatní exceptiony
            MessageBox.Alert(this.Page, "Při vkládání souboru nastala chyba: " + exc.Message);
        }
    }


    protected void ODS_typy_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
    }
}
