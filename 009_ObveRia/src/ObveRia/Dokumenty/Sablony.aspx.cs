/*
 * A template page: a grid lists document templates, and each row can download its stored template,
 * upload a replacement, or download an empty template with its fields in a chosen export format.
 * The upload event keeps the file stream and extension in instance fields, and the save button
 * reads them later in the same request. Every download goes through Attachment.Send with a name
 * built from the returned file name and extension.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Dokument;
using AlriDor.WebControls;
using Telerik.Web.UI;
using ObveRia.Zdroje;

namespace ObveRia.Dokumenty
{
    public partial class Sablony : TPage
    {
        #region ctor
        public Sablony()
        {
            IdPrava = 347;
        }
        #endregion

        #region events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Supplies the template list whenever the grid binds or rebinds, including after
        /// TRB_uloz_Click calls Rebind.
        /// </summary>
        protected void TRG_Sablony_NeedDataSource(Object sender, GridNeedDataSourceEventArgs e)
        {
            TRG_Sablony.DataSource = DokumentyVystavene.Sablony();
        }

        protected void TRG_Sablony_ItemCommand(object sender, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                // A non-numeric argument is ignored. GetSablona returns the bytes and fills in the
                // name and extension used for the download, e.g. "smlouva" and "docx" give
                // "smlouva.docx".
                case "sablona":
                    {
                        int ID_dokvys;
                        if (int.TryParse(e.CommandArgument.ToString(), out ID_dokvys))
                        {
                            string soubor; string pripona;

                            var zaloha = DokumentyVystavene.GetSablona(ID_dokvys, out soubor, out pripona);                                
                            Attachment.Send(Page, soubor + "." + pripona, zaloha);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region upload
        /// <summary>
        /// A new page instance starts with both fields null, so a save works only when
        /// RAU_FileUploaded ran earlier in the same postback.
        /// </summary>
        System.IO.Stream file;
        string ext;
        protected void RAU_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            file = e.File.InputStream;
            // Extension is lowercased with dots removed, e.g. ".DOCX" becomes "docx"; null if
            // GetExtension returns null.
            ext = e.File.GetExtension()?.ToLower().Replace(".", "");
        }

        protected void TRB_uloz_Click(object sender, EventArgs e)
        {
            int id_dokvys;
            if (int.TryParse(((TRadButton)sender).CommandArgument, out id_dokvys))
            {
                if (file != null)
                {
                    byte[] data = new byte[file.Length];
                    file.Read(data, 0, (int)file.Length);

                    // The extension is parsed case-insensitively as an editor_word member name,
                    // and its value is narrowed to short. An extension that names no member makes
                    // Enum.Parse throw.
                    DokumentyVystavene.UlozitSablonu(id_dokvys, data, Convert.ToInt16((int)Enum.Parse(typeof(DokumentyVystavene.editor_word), ext, true)));
                    TRG_Sablony.Rebind();
                }
            }
        }
        #endregion

        #region podpole
        protected void R_pripony_DataBinding(object sender, EventArgs e)
        {
            // Reads the "id" data key of the grid row that contains this repeater, then binds one
            // item per export format name, each paired with that id.
            var id_dokvys = (int)((GridEditableItem)((GridDataItem)((Repeater)sender).BindingContainer)).GetDataKeyValue("id");
                
            ((Repeater)sender).DataSource = Enum.GetNames(typeof(DokumentyVystavene.zname_exportni_formaty)).ToList().Select(c => new bg<string, int>(c, id_dokvys));
        }

        protected void TRB_pripona_Click(object sender, EventArgs e)
        {
            // The button carries the format in CommandName and the template id in CommandArgument.
            var exppro = ((TRadButton)sender).CommandName;
            int id_dokvys;
            if (int.TryParse(((TRadButton)sender).CommandArgument, out id_dokvys))
            {
                string soubor = "";

                // exppro is passed by ref, so the extension in the download name is whatever the
                // call leaves in it.
                var zaloha = DokumentyVystavene.GetPrazdnaSablonaSPoli(id_dokvys, ref soubor, ref exppro, 3);
                Attachment.Send(Page, soubor + "." + exppro, zaloha);
            }
        }
        #endregion
    }
}
