/*
 * A label that can convert line breaks in its text to HTML before rendering; TextSK is only
 * stored.
 */
using System.ComponentModel;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Funkce;

namespace AlriDor.WebControls
{
    public class TLabel : Label
    {
        bool _formatHtml = false;
        string _textSK;


        [Description("Přeformátuje specielní znaky (konce odstavce) do html značek <br>")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool FormatHtml
        {
            get { return _formatHtml; }
            set { _formatHtml = value; }
        }


        [Description("Nastavení slovenského textu pro SK DB, bez ohledu na jazyk zvolený uživatelem")]
        [Category("Misc")]
        public string TextSK
        {
            get { return _textSK; }
            set { _textSK = value; }
        }


        protected override void OnPreRender(EventArgs e)
        {
            // Rewrites Text itself through F_String.FormatHtml before the base PreRender, so the
            // stored Text changes, not just the output.
            if (_formatHtml)
                Text = F_String.FormatHtml(Text);

            base.OnPreRender(e);
        }
    }
}
