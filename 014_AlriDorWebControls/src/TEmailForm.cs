/*
 * Composite control with recipient, subject and body boxes and a send button. A click reads the
 * SMTP settings of the database named by DBName, sends one plain message, and writes either a
 * translated success text or the exception message into the result label.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Formulář pro odeslání zkušebního e-mailu přes SMTP nastavené v parametrech databáze (SMTPSetting).
    /// </summary>
    public class TEmailForm : CompositeControl
    {
        private TextBox _komu = new TextBox();
        private TextBox _predmet = new TextBox();
        private TextBox _text = new TextBox();
        private Button _odeslat = new Button();
        private Label _vysledek = new Label();

        /// <summary>
        /// Databáze, ze které se čte nastavení SMTP (prázdné = výchozí).
        /// </summary>
        public string DBName
        {
            get { return (string)ViewState["DBName"]; }
            set { ViewState["DBName"] = value; }
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps the same field instances from being added twice if child
            // controls are built again.
            Controls.Clear();
            _komu.ID = "komu";
            _predmet.ID = "predmet";
            _text.ID = "text";
            _text.TextMode = TextBoxMode.MultiLine;
            _text.Rows = 5;
            _odeslat.ID = "odeslat";
            _odeslat.Text = WebControlHelper.ZmenaTextu("[%Odeslat%]");
            _odeslat.Click += new EventHandler(_odeslat_Click);
            _vysledek.ID = "vysledek";
            Controls.Add(new LiteralControl(WebControlHelper.ZmenaTextu("[%Komu%]") + ": "));
            Controls.Add(_komu);
            Controls.Add(new LiteralControl("<br />" + WebControlHelper.ZmenaTextu("[%Předmět%]") + ": "));
            Controls.Add(_predmet);
            Controls.Add(new LiteralControl("<br />"));
            Controls.Add(_text);
            Controls.Add(new LiteralControl("<br />"));
            Controls.Add(_odeslat);
            Controls.Add(_vysledek);
        }

        private void _odeslat_Click(object sender, EventArgs e)
        {
            try
            {
                SMTPSetting smtp = new SMTPSetting(DBName);
                // An empty or missing SMTPPort falls back to port 25; a non-numeric one makes
                // Convert.ToInt32 throw, which the catch below reports.
                using (SmtpClient client = new SmtpClient(smtp.SMTPAdresa, string.IsNullOrEmpty(smtp.SMTPPort) ? 25 : Convert.ToInt32(smtp.SMTPPort)))
                using (MailMessage zprava = new MailMessage(smtp.Odesilatel, _komu.Text, _predmet.Text, _text.Text))
                {
                    client.EnableSsl = smtp.SMTPSSL;
                    // Credentials are set only when a user name is configured; otherwise the
                    // client sends without them.
                    if (!string.IsNullOrEmpty(smtp.SMTPUzivatel))
                        client.Credentials = new NetworkCredential(smtp.SMTPUzivatel, smtp.SMTPHeslo);
                    // One Encoding, looked up by the configured name, serves both body and
                    // subject; an unknown name throws and is reported like a send failure.
                    if (!string.IsNullOrEmpty(smtp.Kodovani))
                        zprava.BodyEncoding = zprava.SubjectEncoding = Encoding.GetEncoding(smtp.Kodovani);
                    client.Send(zprava);
                }
                _vysledek.Text = WebControlHelper.ZmenaTextu("[%Odesláno%]");
            }
            catch (Exception ex)
            {
                // Any failure, from reading the settings or an invalid address to the send itself,
                // ends here and shows the raw exception message instead of a translated text.
                _vysledek.Text = ex.Message;
            }
        }
    }
}
