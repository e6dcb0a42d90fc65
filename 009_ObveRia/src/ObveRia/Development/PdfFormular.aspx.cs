/*
 * Reads the first uploaded PDF into a byte array and asks PDF.GetSignFieldKeys for its keys, one
 * per line. The list is shown in seznamPoli, HTML-encoded with CRLF turned into <br />. The same
 * text is then sent back as a file in the default encoding.
 */
using AlriDor;
using AlriDor.Dokument;
using Microsoft.VisualBasic;
using System.IO;
using System.Text;
using System.Web;

namespace ObveRia.Development
{
    public partial class PdfFormular : TPageZam
    {
        protected override void Page_Load(object sender, System.EventArgs e)
        {
            base.Page_Load(sender, e);
            if (!IsPostBack)
            {
            }
        }

        protected void SaveButton_Click(object sender, System.EventArgs e)
        {
            using (Stream inputStream = RAU_soubor.UploadedFiles[0].InputStream)
            {
                byte[] pdfData = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    inputStream.CopyTo(ms);
                    pdfData = ms.ToArray();
                }
                inputStream.Close();

                StringBuilder sb = new StringBuilder();
                // Only a lowercase .pdf is replaced: report.pdf becomes report_formulare.txt,
                // while REPORT.PDF keeps its own name.
                string nazev_file = RAU_soubor.UploadedFiles[0].FileName.Replace(".pdf", "_formulare.txt");

                //vezmu klice VL
                foreach (string s in PDF.GetSignFieldKeys(pdfData))
                {
                    sb.AppendLine(s);
                }

                //zobrazim seznam VL
                seznamPoli.Text = HttpUtility.HtmlEncode(sb.ToString()).Replace("\r\n", "<br />");

                //odešlu
                Attachment.Send(Page, nazev_file, Encoding.Default.GetBytes(sb.ToString()));
            }
        }
    }
}
