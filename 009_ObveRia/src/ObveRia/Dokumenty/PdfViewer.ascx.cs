/*
 * A user control that hosts the client-side Syncfusion PDF viewer and points it at the
 * "~/api/PdfViewer" web API. Server-side properties reach the browser through three channels:
 * toolbar flags through ViewState, the file descriptor as JSON with its blob removed plus
 * alignment and auto-append through hidden fields, and size and CSS through the panel. When the
 * control sits inside a RadWindow, OnPreRender attaches default client handlers so the viewer can
 * react when the window is shown or resized.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Extensions;
using AlriDor.WebControls;
using Newtonsoft.Json;
using Telerik.Web.UI;
using static ObveRia.WebServices.PdfViewerController;

namespace ObveRia.Dokumenty
{
    public partial class PdfViewer : System.Web.UI.UserControl
    {
        /// <summary>
        /// Stored in HF_pdfalign as its short value: None 0, Left 1, Right 2, Center 3.
        /// </summary>
        public enum HorizontalniPozice
        {
            None,
            Left,
            Right,
            Center
        }

        /// <summary>
        /// Resolved to an absolute path against the application root, e.g. "/app/api/PdfViewer"
        /// when the site runs under "/app".
        /// </summary>
        protected String WebApiPath = VirtualPathUtility.ToAbsolute("~/api/PdfViewer");

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            TRegisteredScripts.AddCssStyleToPage(Page, "~/Syncfusion/ej2/pdfviewer/min/styles/bootstrap5.min.css", true);
            TRegisteredScripts.AddScriptToPage(Page, "~/Syncfusion/ej2/pdfviewer/min/scripts/ej2-pdfviewer.min.js", "ej2-pdfviewer.js", true);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handlers are set only where the window has none, so a handler set by the hosting page
        /// wins. Resize-end and autosize-end share one handler.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ParentRadWindow != null)
            {
                if (string.IsNullOrEmpty(ParentRadWindow.OnClientShow))
                    ParentRadWindow.OnClientShow = "pdfParentWindowShow";
                if (string.IsNullOrEmpty(ParentRadWindow.OnClientResizeEnd))
                    ParentRadWindow.OnClientResizeEnd = "pdfParentWindowShowResizeEnd";
                if (string.IsNullOrEmpty(ParentRadWindow.OnClientAutoSizeEnd))
                    ParentRadWindow.OnClientAutoSizeEnd = "pdfParentWindowShowResizeEnd";
            }
        }

        /// <summary>
        /// Each flag is keyed by the control ID so two viewers on a page keep separate values. The
        /// fallback given to TryParse matches DefaultValue: download and print default to on, the
        /// other tools default to off.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(true)]
        public bool EnableDownload
        {
            get => ViewState[ID + "_EnableDownload"].TryParse(true);
            set => ViewState[ID + "_EnableDownload"] = value;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(true)]
        public bool EnablePrint
        {
            get => ViewState[ID + "_EnablePrint"].TryParse(true);
            set => ViewState[ID + "_EnablePrint"] = value;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(false)]
        public bool EnableOpen
        {
            get => ViewState[ID + "_EnableOpen"].TryParse(false);
            set => ViewState[ID + "_EnableOpen"] = value;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(false)]
        public bool EnableAnnotationEditTool
        {
            get => ViewState[ID + "_EnableAnnotationEditTool"].TryParse(false);
            set => ViewState[ID + "_EnableAnnotationEditTool"] = value;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(false)]
        public bool EnableUndoRedoTool
        {
            get => ViewState[ID + "_EnableUndoRedoTool"].TryParse(false);
            set => ViewState[ID + "_EnableUndoRedoTool"] = value;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(false)]
        public bool EnableFormDesignerEditTool
        {
            get => ViewState[ID + "_EnableFormDesignerEditTool"].TryParse(false);
            set => ViewState[ID + "_EnableFormDesignerEditTool"] = value;
        }

        /// <summary>
        /// The getter returns the full object kept through SessionFileContext. The setter writes
        /// only a copy with blob set to null into the hidden field, so the file bytes are not
        /// serialized into the page.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), Category("Data"), Browsable(true), Description("Informace o souboru"), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public FileContext File
        {
            get
            {
                return SessionFileContext;
            }
            set
            {
                HF_pdfcontext.Value = JsonConvert.SerializeObject(new FileContext
                {
                    id_blob = value.id_blob,
                    nazev = value.nazev,
                    typ = value.typ,
                    path = value.path,
                    blob = null
                });
                SessionFileContext = value;
            }
        }

        /// <summary>
        /// Lets client script find the viewer's panel element.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(true), NotifyParentProperty(true)]
        public string ViewerClientID
        {
            get => P_PdfViewer.ClientID;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(true), NotifyParentProperty(true)]
        public bool AutoApppend
        {
            // An empty or unparsable hidden value counts as true, and the setter writes "True" or
            // "False".
            get
            {
                if (HF_autoAppend.Value.TryParse(out bool outval, true))
                {
                    return outval;
                }
                return true;
            }
            set
            {
                HF_autoAppend.Value = value.ToString();
            }
        }

        /// <summary>
        /// Height and Width are delegated to the panel, so they persist as the panel's own values
        /// do.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), Category("Data"), Browsable(true), NotifyParentProperty(true)]
        public Unit Height
        {
            get
            {
                return P_PdfViewer.Height;
            }
            set
            {
                P_PdfViewer.Height = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Category("Data"), Browsable(true), NotifyParentProperty(true)]
        public Unit Width
        {
            get
            {
                return P_PdfViewer.Width;
            }
            set
            {
                P_PdfViewer.Width = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(true), NotifyParentProperty(true)]
        public HorizontalniPozice ParentWindowPozice
        {
            // The hidden value is parsed as a short and cast. For example, "3" gives Center, and
            // an empty field gives None.
            get
            {
                if (HF_pdfalign.Value.TryParse(out short outval, true))
                {
                    return (HorizontalniPozice)outval;
                }
                return HorizontalniPozice.None;
            }
            set
            {
                HF_pdfalign.Value = ((short)value).ToString();
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(true), NotifyParentProperty(true)]
        public string CssClass
        {
            get
            {
                return P_PdfViewer.CssClass;
            }
            set
            {
                P_PdfViewer.CssClass = value;
            }
        }

        /// <summary>
        /// Looks up the enclosing RadWindow on each access. OnPreRender treats null as not hosted
        /// in a window.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(true), NotifyParentProperty(true)]
        public RadWindow ParentRadWindow
        {
            get => this.FindParentControl<RadWindow>();
        }
    }
}
