/*
 * Scans a directory for PDF files. Each file whose name contains an underscore goes to
 * PdfCheck.CheckVl, which checks field bo1 against a value built from the part of the name before
 * the first underscore. One result is appended to textBox1 for each checked file. An empty
 * directory argument falls back to the eN_uloziste parameter, and files without an underscore are
 * skipped.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Funkce;
using System.IO;
using System.Data;
namespace ObveRia.Development
{
    public partial class QuavoTo : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                
            }
        }
        protected void TestVLs(string parPathDirectory)
        {
            DataTable dt = new DataTable();
            try
            {
                // Only an empty or whitespace-only argument triggers the fallback; a null argument
                // throws at Trim and lands in the catch.
                if (parPathDirectory.Trim() == "") { parPathDirectory = Parametr_cti.Get("eN_uloziste").Trim(); }

                string[] filePaths = Directory.GetFiles(@parPathDirectory, "*.PDF");
                foreach (string path_file in filePaths)
                {
                    string nazev_file = Path.GetFileName(path_file);
                    int id_dokl = nazev_file.IndexOf("_");
                    if (id_dokl != -1)
                    {
                        // For a file named 123_a.PDF the value is _1_123%>.
                        string value = "_1_" + nazev_file.Substring(0, id_dokl) + "%>";
                        
                        var pdf = new AlriDor.Funkce.PdfCheck();
                        
                        if (pdf.CheckVl(path_file, "bo1", value, "1") == true)
                        {
                            // A passing file adds a newline and ANO; a failing file adds a message
                            // with the full path and no leading newline.
                            textBox1.Text += "\nANO";
                        }
                        else
                        {
                            textBox1.Text += "!!!!!!!!!!!!!! Soubor " + path_file + " neprošel !!!!!!!!!!";
                        }
                        
                    }
                    else
                    {

                    }
                }



            }
            catch (Exception ex)
            {
                string msg_err = "Poslední chyba: " + ex.Message;
            }
        }
    }
}
