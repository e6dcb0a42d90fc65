// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadWindow / RadWindowManager (alerts through plain
// window.alert / window.confirm), RadAsyncUpload (a file input read from Request.Files), RadBinaryImage (bytes
// served as a data URI), RadLabel, RadMultiSelect (a multiple select posting its values), RadSlider,
// RadColorPicker, LayoutColumn, RadScheduler and RadHtmlChart (containers of their settings; no drawing engine).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadWindow : RadWebControl
    {
        public RadWindow() : base(HtmlTextWriterTag.Div) { }
        public string Title { get { return (string)ViewState["Title"] ?? ""; } set { ViewState["Title"] = value; } }
        public string NavigateUrl { get { return (string)ViewState["NavigateUrl"] ?? ""; } set { ViewState["NavigateUrl"] = value; } }
        public bool VisibleOnPageLoad { get { return (bool)(ViewState["VisibleOnPageLoad"] ?? false); } set { ViewState["VisibleOnPageLoad"] = value; } }
        public bool Modal { get; set; }
        public string OnClientClose { get; set; }
        public string OnClientShow { get; set; }
        public string OnClientResizeEnd { get; set; }
        public string OnClientAutoSizeEnd { get; set; }
        public ITemplate ContentTemplate { get; set; }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            ContentTemplate?.InstantiateIn(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!VisibleOnPageLoad) Style[HtmlTextWriterStyle.Display] = "none";
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.H3);
                writer.WriteEncodedText(Title);
                writer.RenderEndTag();
            }
            if (!string.IsNullOrEmpty(NavigateUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(NavigateUrl));
                writer.AddAttribute(HtmlTextWriterAttribute.Name, ClientID + "_frame");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }

    public class RadWindowManager : RadWindow
    {
        public List<RadWindow> Windows { get; } = new List<RadWindow>();

        private static string Js(string s) { return HttpUtility.JavaScriptStringEncode(s ?? ""); }

        private void Startup(string script)
        {
            if (Page != null) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "radwm" + Guid.NewGuid().ToString("N"), script, true);
        }

        /// <summary>
        /// Width, height and title are ignored, and the browser's own alert box is shown. Telerik's
        /// manager opens its own dialog window, sized and titled by these arguments.
        /// </summary>
        public void RadAlert(string text, int? width, int? height, string title, string callBackFn)
        {
            Startup("window.alert('" + Js(text) + "');" + (string.IsNullOrEmpty(callBackFn) ? "" : "if(window['" + Js(callBackFn) + "'])window['" + Js(callBackFn) + "']();"));
        }

        /// <summary>
        /// Width, height, title and callerObj are ignored, and the browser's confirm box is used.
        /// Telerik's manager shows its own dialog window for the confirmation.
        /// </summary>
        public void RadConfirm(string text, string callBackFn, int? width, int? height, Control callerObj, string title)
        {
            Startup("(function(r){if(window['" + Js(callBackFn) + "'])window['" + Js(callBackFn) + "'](r);})(window.confirm('" + Js(text) + "'));");
        }
    }

    public class AsyncUploadStrings
    {
        public string Select { get; set; } = "Select";
        public string Remove { get; set; } = "Remove";
        public string Cancel { get; set; } = "Cancel";
        public string DropZone { get; set; } = "Drop files here";
    }

    /// <summary>A file posted through a RadAsyncUpload.</summary>
    public class UploadedFile
    {
        private readonly HttpPostedFile _file;
        internal UploadedFile(HttpPostedFile file) { _file = file; }
        public string FileName { get { return _file.FileName; } }
        public string ContentType { get { return _file.ContentType; } }
        public long ContentLength { get { return _file.ContentLength; } }
        public Stream InputStream { get { return _file.InputStream; } }
        public string GetName() { return Path.GetFileName(_file.FileName); }
        public string GetExtension() { return Path.GetExtension(_file.FileName); }
        public string GetNameWithoutExtension() { return Path.GetFileNameWithoutExtension(_file.FileName); }
        public void SaveAs(string fileName) { _file.SaveAs(fileName); }
        public void SaveAs(string fileName, bool overwrite) { if (overwrite || !File.Exists(fileName)) _file.SaveAs(fileName); }
    }

    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file) { File = file; IsValid = true; }
        public UploadedFile File { get; private set; }
        public bool IsValid { get; set; }
    }

    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class RadAsyncUpload : RadWebControl, IPostBackDataHandler
    {
        public RadAsyncUpload() : base(HtmlTextWriterTag.Input) { }
        public AsyncUploadStrings Localization { get; } = new AsyncUploadStrings();
        public string[] AllowedFileExtensions { get; set; } = new string[0];
        /// <summary>
        /// Not enforced in this stub, so a single file input is rendered whatever the count.
        /// Telerik's upload uses it to limit how many file inputs the user can add.
        /// </summary>
        public int MaxFileInputsCount { get; set; }
        public bool MultipleFileSelection { get; set; }
        /// <summary>
        /// Not checked in this stub, so files of any size are accepted. Telerik's upload rejects
        /// files larger than this many bytes, with 0 meaning no limit.
        /// </summary>
        public long MaxFileSize { get; set; }
        public string TargetFolder { get; set; }
        /// <summary>
        /// Unused here, because files are read straight from the posted form. Telerik's upload
        /// sends each file ahead of the postback into this folder.
        /// </summary>
        public string TemporaryFolder { get; set; }

        public List<UploadedFile> UploadedFiles
        {
            get
            {
                var files = Context?.Request.Files;
                if (files == null) return new List<UploadedFile>();
                return files.AllKeys.Select((k, i) => new { k, f = files[i] })
                    .Where(x => x.k == UniqueID && x.f != null && x.f.ContentLength > 0 && Allowed(x.f.FileName))
                    .Select(x => new UploadedFile(x.f)).ToList();
            }
        }

        private bool Allowed(string name)
        {
            return AllowedFileExtensions.Length == 0 || AllowedFileExtensions.Any(e => name.EndsWith(e.StartsWith(".") ? e : "." + e, StringComparison.OrdinalIgnoreCase));
        }

        public event FileUploadedEventHandler FileUploaded;

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection) { return UploadedFiles.Count > 0; }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            foreach (var f in UploadedFiles)
            {
                var args = new FileUploadedEventArgs(f);
                FileUploaded?.Invoke(this, args);
                if (args.IsValid && !string.IsNullOrEmpty(TargetFolder))
                    f.SaveAs(Path.Combine(Context.Server.MapPath(TargetFolder), f.GetName()), true);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page?.RegisterRequiresPostBack(this);
            if (Page?.Form != null) Page.Form.Enctype = "multipart/form-data";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (MultipleFileSelection) writer.AddAttribute("multiple", "multiple");
            if (AllowedFileExtensions.Length > 0) writer.AddAttribute("accept", string.Join(",", AllowedFileExtensions.Select(x => x.StartsWith(".") ? x : "." + x)));
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>An image whose bytes are set on the server and sent inline.</summary>
    public class RadBinaryImage : System.Web.UI.WebControls.Image
    {
        public byte[] DataValue { get; set; }
        /// <summary>
        /// Ignored in this stub, so the bytes are sent unchanged at their own size. Telerik's
        /// binary image applies this mode together with the control's width and height.
        /// </summary>
        public BinaryImageResizeMode ResizeMode { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (DataValue != null && DataValue.Length > 0)
            {
                using (var ms = new MemoryStream(DataValue))
                using (var img = System.Drawing.Image.FromStream(ms))
                {
                    string mime = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().FirstOrDefault(c => c.FormatID == img.RawFormat.Guid)?.MimeType ?? "image/png";
                    ImageUrl = "data:" + mime + ";base64," + Convert.ToBase64String(DataValue);
                }
            }
        }
    }

    public class RadLabel : Label { }

    public enum RadMultiSelectTagMode { Multiple, Single }

    public enum RadMultiSelectFilter { None, StartsWith, EndsWith, Contains }

    public enum ClientDataSourceHttpMethod { Get, Post, Put, Delete }

    public enum ClientDataSourceDataType { JSON, JSONP, XML }

    public class ClientDataSourceRequest
    {
        public string Url { get; set; }
        public string ContentType { get; set; }
        public ClientDataSourceHttpMethod RequestType { get; set; }
        public ClientDataSourceDataType DataType { get; set; }
    }

    public class ClientDataSourceWebServiceSettings { public ClientDataSourceRequest Select { get; } = new ClientDataSourceRequest(); }

    public class ClientDataSourceSchema { public string DataName { get; set; } }

    public class ClientDataSourceClientEvents
    {
        public string OnCustomParameter { get; set; }
        public string OnRequestStart { get; set; }
    }

    /// <summary>Where a client-side control fetches its data; kept as settings and written out as data- attributes.</summary>
    public class WebServiceClientDataSource
    {
        public bool AutoSync { get; set; }
        public ClientDataSourceWebServiceSettings WebServiceSettings { get; } = new ClientDataSourceWebServiceSettings();
        public ClientDataSourceSchema Schema { get; } = new ClientDataSourceSchema();
        public ClientDataSourceClientEvents ClientEvents { get; } = new ClientDataSourceClientEvents();
    }

    public class MultiSelectClientEvents
    {
        public string OnDataBound { get; set; }
        public string OnChange { get; set; }
        public string OnLoad { get; set; }
    }

    public class MultiSelectMessagesSettings
    {
        public string SingleTag { get; set; }
        public string NoData { get; set; }
        public string Clear { get; set; }
    }

    /// <summary>A multiple select: the chosen values post back as Value (string[]).</summary>
    public class RadMultiSelect : RadDataBoundControl, IPostBackDataHandler
    {
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string Placeholder { get; set; }
        public bool AutoClose { get; set; } = true;
        public RadMultiSelectTagMode TagMode { get; set; }
        public RadMultiSelectFilter Filter { get; set; }
        public string NoDataTemplate { get; set; }
        public WebServiceClientDataSource WebServiceClientDataSource { get; } = new WebServiceClientDataSource();
        public MultiSelectClientEvents ClientEvents { get; } = new MultiSelectClientEvents();
        public MultiSelectMessagesSettings MessagesSettings { get; } = new MultiSelectMessagesSettings();

        private List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public object Value
        {
            get { return ViewState["Value"]; }
            set { ViewState["Value"] = value is IEnumerable<object> e && !(value is string[]) ? e.Select(Convert.ToString).ToArray() : value; }
        }

        public event EventHandler Change;

        protected override void PerformDataBinding(System.Collections.IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;
            _items = data.Cast<object>().Select(r => new KeyValuePair<string, string>(
                Convert.ToString(DataBinder.GetPropertyValue(r, DataValueField)), Convert.ToString(DataBinder.GetPropertyValue(r, DataTextField)))).ToList();
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string[] posted = postCollection.GetValues(UniqueID) ?? new string[0];
            string[] old = Value as string[] ?? new string[0];
            Value = posted;
            return !old.SequenceEqual(posted);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { Change?.Invoke(this, EventArgs.Empty); }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); Page?.RegisterRequiresPostBack(this); }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
            if (!string.IsNullOrEmpty(Placeholder)) writer.AddAttribute("data-placeholder", Placeholder);
            var sel = WebServiceClientDataSource.WebServiceSettings.Select;
            if (!string.IsNullOrEmpty(sel.Url)) writer.AddAttribute("data-source-url", sel.Url);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var chosen = (Value as IEnumerable<object>)?.Select(Convert.ToString).ToList() ?? new List<string>();
            var all = _items.Concat(chosen.Where(v => !_items.Any(i => i.Key == v)).Select(v => new KeyValuePair<string, string>(v, v)));
            foreach (var i in all)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.Key);
                if (chosen.Contains(i.Key)) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(i.Value ?? "");
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>A range input posting its value.</summary>
    public class RadSlider : RadWebControl
    {
        public string DragText { get; set; } = "Drag";
        public string DecreaseText { get; set; } = "Decrease";
        public string IncreaseText { get; set; } = "Increase";
        /// <summary>
        /// A plain property, kept neither in view state nor read from the post. A value moved in
        /// the browser therefore never reaches the server here. Telerik's slider posts the new
        /// position back into Value.
        /// </summary>
        public decimal Value { get; set; }
        public decimal MinimumValue { get; set; }
        public decimal MaximumValue { get; set; } = 100;
    }

    public class ColorPickerStrings { public string ApplyButtonText { get; set; } = "Apply"; }

    public class RadColorPicker : RadWebControl
    {
        public ColorPickerStrings Localization { get; } = new ColorPickerStrings();
        /// <summary>
        /// A plain property that is not read from the post, so a colour picked in the browser does
        /// not reach the server here. Telerik's picker posts the chosen colour back into
        /// SelectedColor.
        /// </summary>
        public System.Drawing.Color SelectedColor { get; set; }
    }

    /// <summary>A column of a responsive layout: a plain div holding its content.</summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public partial class LayoutColumn : WebControl
    {
        public LayoutColumn() : base(HtmlTextWriterTag.Div) { }
        /// <summary>
        /// Only stored: it adds no width or class to the rendered div. Telerik's layout column
        /// sizes itself by this span.
        /// </summary>
        public int Span { get; set; }
    }

    /// <summary>Texts of the scheduler's own user interface.</summary>
    public class SchedulerStrings
    {
        public string HeaderToday { get; set; } = "today";
        public string HeaderDay { get; set; } = "Day";
        public string HeaderWeek { get; set; } = "Week";
        public string HeaderMonth { get; set; } = "Month";
        public string AllDay { get; set; } = "all day";
        public string Save { get; set; } = "Save";
        public string Cancel { get; set; } = "Cancel";
    }

    public partial class RadScheduler : RadDataBoundControl
    {
        public SchedulerStrings Localization { get; } = new SchedulerStrings();
        public DateTime SelectedDate { get; set; } = DateTime.Today;
    }

    public class SeriesBase
    {
        public string Name { get; set; }
        public string DataFieldY { get; set; }
    }

    public class SeriesCollection : List<SeriesBase> { }
}

namespace Telerik.Web.UI.HtmlChart.PlotArea
{
    public class AxisTitleAppearance { public string Text { get; set; } }

    public class Axis { public AxisTitleAppearance TitleAppearance { get; } = new AxisTitleAppearance(); }
}

namespace Telerik.Web.UI
{
    public class PlotArea
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
        public HtmlChart.PlotArea.Axis XAxis { get; } = new HtmlChart.PlotArea.Axis();
        public HtmlChart.PlotArea.Axis YAxis { get; } = new HtmlChart.PlotArea.Axis();
    }

    public class RadHtmlChart : RadDataBoundControl
    {
        public PlotArea PlotArea { get; } = new PlotArea();
    }
}
