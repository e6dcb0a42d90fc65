using System;
using Telerik.Web.UI;
using AlriDor;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Text;
using System.Globalization;
using Data;
using System.Xml.Serialization;
using CSSZ;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Extensions;
using AlriDor.Funkce;
using ObveRia.Libs.DavkaMetodyVol21a;
using System.Linq;
using AlriDor.Obecne;
using ObveRia.Controls;
using System.Security.Cryptography.X509Certificates;

namespace ObveRia.Zamestnanec
{
    public partial class EPodani : TPageZam
    {
        public EPodani()
        {
            IdPrava = 393;
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);

            if (!IsPostBack)
            {
                if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    Testovaci.Visible = true;
                    Testovaci.Checked = true;
                    CSSZ.Cssz cssz_global = new CSSZ.Cssz(false, id_podniku);
                    Label3.Text = "(Jen pro KS) Platnost CSSZ šifrovacího certifikátu je do " + cssz_global.GetCSSZCert().NotAfter.ToString("dd-MM-yyyy");
                }
                Eneshopenka.Visible = Globals.RAActive("EPODANI_CSSZ") || Globals.RAActive("EPODANI_CSSZ_NESCHOPENKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR");
                Testovaci_CheckedChanged(sender, e);
                CertifikatBylNahran();
            }
        }



        #region Odeslání standardního ePodání

        protected void Submit_Click(object sender, EventArgs e)
        {
            string serialNumber = null;
            Error1.Visible = false;

            if (!String.IsNullOrEmpty(TB_cislo.Text)) serialNumber = TB_cislo.Text.Trim();

            if (ImportXML.UploadedFiles.Count == 0)
            {
                setErrorText("[%Nebyl nahrán žádný soubor pro odeslání%]");
                return;
            }

            //Povinně vyžadujeme potvrzení kvůli GDPR
            if (!Testovaci.Checked && RadWindow1.Visible == false)
            {
                RadWindow1.Visible = true;
                return;
            }
            RadWindow1.Visible = false;

            try
            {
                //Řeší chybové hlášky
                foreach (UploadedFile file in ImportXML.UploadedFiles)
                {
                    try
                    {
                        PosliEpodani(file, serialNumber);
                    }
                    catch (Exception exception)
                    {
                        throw new Exception("Chyba při odesílání souboru " + file.FileName + ": " + exception.Message);
                    }
                }

                TRadGrid1.Rebind();
                ImportXML.UploadedFiles.Clear();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Samotný proces odeslání.
        /// </summary>
        /// <param name="file"></param>
        protected void PosliEpodani(UploadedFile file, string serialNumber)
        {
            string originalFileName = file.FileName;

            StreamReader streamReader = new StreamReader(file.InputStream, System.Text.Encoding.UTF8);
            var xmlString = streamReader.ReadToEnd();

            //Pokus o konverzi souborů v jiném kódování
            var plainText = System.Web.HttpUtility.UrlDecode(xmlString);
            if (plainText.ToUpper().Contains("WINDOWS-1250"))
            {
                if (file.InputStream.CanSeek) file.InputStream.Position = 0;
                streamReader = new StreamReader(file.InputStream, Encoding.GetEncoding("windows-1250"));
                xmlString = streamReader.ReadToEnd();
                plainText = System.Web.HttpUtility.UrlDecode(xmlString);
                plainText = plainText.Replace("windows-1250", "UTF-8");
                plainText = plainText.Replace("WINDOWS-1250", "UTF-8");
            }

            int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);
            var eType = CSSZ.Cssz.eType(plainText, id_podniku); //Validuje se, že se jedná o ePodání Epodani_DEADI nebo neschopenka Neschopenka_DZDPN


            if (eType.ToUpper().Contains("ELDP"))
                plainText = upravProELDP(plainText); //Úprava XML ke správnému odeslání - Kontakní osoba v HTML XML kódování


            CSSZ.Cssz cssz = new CSSZ.Cssz(Testovaci.Checked, id_podniku);
            cssz.SendNewSubmission(id_podniku, eType, plainText, serialNumber, originalFileName);
        }


        #endregion



        //Libs - general
        public static String RemoveDiacritism(string Text)
        {
            String s = Text.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < s.Length; i++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(s[i]) != UnicodeCategory.NonSpacingMark)
                    sb.Append(s[i]);
            }

            return (sb.ToString().Normalize(NormalizationForm.FormC));
        }



        //Úprava ePodání ELDP
        private string upravProELDP(string xml)
        {

            int contrVal = (xml.IndexOf("cod=\"") + 5);
            string prependVal = xml.Substring(0, contrVal);
            string appendVal = xml.Substring(contrVal + 3);

            if (appendVal.Contains("cod=\""))
            {
                appendVal = upravProELDP(appendVal); //rekurzivní hledání pod kódem
            }

            string replaceValue = xml.Substring(contrVal, 3);
            replaceValue = replaceValue.Replace(" ", "+");

            string xmlCode = prependVal + replaceValue + appendVal;

            return xmlCode;
        }


        protected void setErrorText(string text)
        {
            Error1.Text = text;
            Error1.Visible = true;
        }


        /// <summary>
        /// Ruční zažádání o uložení Odpovědi od ČSSZ.
        /// </summary>
        protected void Poll_Click(object sender, EventArgs e)
        {
            int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);

            Window_xml.Visible = false;

            CSSZ.Cssz cssz = new CSSZ.Cssz(Testovaci.Checked, id_podniku);

            DateTime dat_od = TRadGrid1.Datum.SelectedObdobiOd.Value;
            DateTime dat_do = TRadGrid1.Datum.SelectedObdobiDo.Value;

            cssz.PollTransactions(dat_od, dat_do);
            TRadGrid1.Rebind();
        }


        protected void TRadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            DateTime dat_od = TRadGrid1.Datum.SelectedObdobiOd.Value;
            DateTime dat_do = TRadGrid1.Datum.SelectedObdobiDo.Value;

            DataTable dt = getPodaniSamostatne(dat_od, dat_do);

            TRadGrid1.DataSource = dt;
        }


        public DataTable getPodaniSamostatne(DateTime dat_od, DateTime dat_do)
        {
            int testovaci = 0;
            if (Testovaci.Checked) testovaci = 1;

            string cmd = "select * from epodani where datum >= @dat_od AND datum <= @dat_do AND testovaci = " + testovaci.ToString();

            if (!Neaktivni.Checked) cmd += " AND aktivni = 1";

            cmd += " order by datum desc";

            ParametryPrikazu le = new ParametryPrikazu();
            le.Add(new VelmeZo("dat_od", dat_od, DbType.DateTime));
            le.Add(new VelmeZo("dat_do", dat_do, DbType.DateTime));

            DataTable dt_odpoved = SqlPrikaz.ExecuteCommand(cmd, true, ref le);

            DataTable dt = new DataTable();
            dt.Columns.Add("id_podani", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("etype", typeof(string));
            dt.Columns.Add("aktivni", typeof(string));
            dt.Columns.Add("text", typeof(string));
            dt.Columns.Add("soubor", typeof(string));

            foreach (DataRow row in dt_odpoved.Rows)
            {
                DataRow dr = dt.NewRow();
                dr["id_podani"] = row["id_podani"];
                dr["datum"] = row["datum"];
                dr["typ"] = row["typ"];
                dr["etype"] = row["etype"];
                dr["aktivni"] = "[%ne%]";
                if (int.Parse(row["aktivni"].ToString().Trim()) == 1) dr["aktivni"] = "[%ano%]";

                if (!(row["etype"].ToString().ToUpper().Contains("DZDPN")))
                    dr["text"] = CSSZ.Cssz.AktualniStav(dr["id_podani"].ToString());
                else
                    dr["text"] = CSSZ.Cssz.AktualniStavNeschopenka(dr["id_podani"].ToString());


                dr["soubor"] = row["soubor"];
                dt.Rows.Add(dr);
            }
            return dt;
        }

        protected void TRadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                var Value = DataBinder.Eval(e.Item.DataItem, "aktivni");
                LinkButton lbUzavrit = ((GridEditableItem)e.Item)["uzavrit"].FindControlRecursive<LinkButton>().FirstOrDefault();
                lbUzavrit.Visible = false;
                if (Value != DBNull.Value)
                {
                    if (Value.ToString() == "[%ano%]")
                    {
                        lbUzavrit.Visible = true;
                    }
                }


                var etype = DataBinder.Eval(e.Item.DataItem, "typ").ToString().Trim();
                if (!(etype.Contains("DZDPN")))
                {
                    //Stažení zprávy má jen neschopenka
                    var stazeni = ((ImageButton)((GridEditableItem)e.Item)["stahnout_zprava"].Controls[0]);
                    if (stazeni != null)
                        stazeni.Visible = false;
                }


                //Zobrazí XML v poli nebo PDF jako název
                LinkButton button = ((GridEditableItem)e.Item)["nahled"].FindControlRecursive<LinkButton>().FirstOrDefault();
                GridDataItem dataItem = (GridDataItem)e.Item;
                string originalFileName = ((GridEditableItem)dataItem).GetDataKeyValue("soubor") as string;
                button.Text = originalFileName is var x && x != null ? x : "XML";

            }
        }


        //Zobrazení Odeslaného a odpovědi v XML.
        protected void TRadGrid1_ItemCommand(object sender, GridCommandEventArgs e)
        {
            Window_xml.Visible = false;

            GridDataItem dataItem;
            try
            {
                dataItem = (GridDataItem)e.Item;
            }
            catch
            {
                return;
            }

            if (dataItem == null) return;

            string id = ((GridEditableItem)dataItem).GetDataKeyValue("id_podani") as string;

            if (id == null) return;

            if (e.CommandName == "uzavrit")
            {
                string cmd = "update epodani SET aktivni = 0 where id_podani = @id";
                ParametryPrikazu le = new ParametryPrikazu();
                le.Add(new VelmeZo("id", id.ToString(), DbType.String));
                SqlPrikaz.ExecuteCommand(cmd, true, ref le);
                TRadGrid1.Rebind();
            }


            if (e.CommandName == "view_xml")
            {
                string sqlSelect = "select id_info_blob from epodani where id_podani = @id";
                var id_blob = NactiIdBlob(sqlSelect, id);
                if (id_blob != null)
                {
                    Window_xml.Visible = true;

                    //Textové soubory
                    byte[] bytes_attach = SqlPrikaz.LoadByteFromInfoBlob((int)id_blob);
                    Word w = new Word(bytes_attach, "txt"); //FileExtension
                    var textXML = w.SaveTo("html");
                    Xml_text.Text = System.Text.Encoding.UTF8.GetString(textXML);
                }
            }



            if (e.CommandName == "view_resp")
            {
                //Odpověď
                string etype = ((GridEditableItem)dataItem).GetDataKeyValue("etype") as string ?? "";
                string sqlSelect = "select id_info_blob from epodani_stavy where typ_zpravy = 'response.decoded' AND  id_podani = @id order by datum desc, cas desc";
                var id_blob = NactiIdBlob(sqlSelect, id);

                //Pokud chyba, pak ukáže chybu
                if (id_blob == null)
                {
                    sqlSelect = "select id_info_blob from epodani_stavy where typ_zpravy = 'error' AND  id_podani = @id order by datum desc, cas desc";
                    id_blob = NactiIdBlob(sqlSelect, id);
                }

                if (id_blob == null)
                {
                    sqlSelect = "select id_info_blob from epodani_stavy where typ_zpravy = 'resp' AND  id_podani = @id order by datum desc, cas desc";
                    id_blob = NactiIdBlob(sqlSelect, id);
                }

                //Pokud neukáže cokoliv co má id_info_blob
                if (id_blob == null)
                {
                    sqlSelect = "select id_info_blob from epodani_stavy where id_podani = @id order by datum desc, cas desc";
                    id_blob = NactiIdBlob(sqlSelect, id);
                }

                if (id_blob != null)
                {
                    Window_xml.Visible = true;

                    //Textové soubory
                    byte[] bytes_attach = SqlPrikaz.LoadByteFromInfoBlob((int)id_blob);
                    Word w = new Word(bytes_attach, "txt"); //FileExtension
                    var textXML = w.SaveTo("html");
                    Xml_text.Text = CSSZ.Cssz.RemoveAllNamespaces(System.Text.Encoding.UTF8.GetString(textXML));
                }
            }

            if (e.CommandName == "download")
            {
                int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);
                string jmeno = DateTime.Now.ToString("dd_MM_yyyy") + ".xml";
                Attachment.Send(this.Page, jmeno, Encoding.UTF8.GetBytes(CSSZ.Cssz.GetNeschopenkuXML(id, id_podniku)));
            }

        }


        //Načte id_info_blob z prvního řádku výsledku dotazu s parametrem @id.
        private int? NactiIdBlob(string sqlSelect, string id)
        {
            ParametryPrikazu le = new ParametryPrikazu();
            le.Add(new VelmeZo("id", id, DbType.String));
            DataTable dt = SqlPrikaz.ExecuteCommand(sqlSelect, true, ref le);

            if (dt == null || dt.Rows.Count == 0 || dt.Rows[0]["id_info_blob"] == DBNull.Value) return null;

            return Convert.ToInt32(dt.Rows[0]["id_info_blob"]);
        }


        protected void Neaktivni_CheckedChanged(object sender, EventArgs e)
        {
            TRadGrid1.Rebind();
        }


        protected void Testovaci_CheckedChanged(object sender, EventArgs e)
        {
            if (Testovaci.Checked)
            {
                string name = "orange";
                System.Drawing.Color color = System.Drawing.Color.FromName(name);
                Zaslani_cap.InnerText = "[%Zaslání testovacího ePodání%]";
                TRadGrid1.MasterTableView.Caption = "[%Testovací ePodání%]";

                Table_zaslani.Border = 2;
                Table_zaslani.BorderColor = name;

                Table_eneschopenka.Border = 2;
                Table_eneschopenka.BorderColor = name;

            }
            else
            {
                Zaslani_cap.InnerText = "[%Zaslání nového ePodání%]";
                TRadGrid1.MasterTableView.Caption = "[%ePodání%]";

                Table_zaslani.Border = 0;
                Table_eneschopenka.Border = 0;
            }

            if (!String.IsNullOrEmpty(Label3.Text)) Label3.Visible = Testovaci.Checked;

            TRadGrid1.Rebind();
        }

        protected void SubEl_SelectedIndexChanged(object sender, DropDownListEventArgs e)
        {

        }

        protected void TRB_neschopenka_Click(object sender, EventArgs e)
        {
            string serialNumber = null;
            if (TRDP_Od.SelectedDate != null && TRDP_Do.SelectedDate != null)
            {
                serialNumber = TB_cislo.Text.Trim();
            }
            else
            {
                return;
            }

            int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);

            CSSZ.Cssz cssz = new CSSZ.Cssz(Testovaci.Checked, id_podniku);
            cssz.ENeschopenkaSend(serialNumber, (DateTime)TRDP_Od.SelectedDate, (DateTime)TRDP_Do.SelectedDate);

            TRadGrid1.Rebind();
        }


        #region CSSZ certifikáty

        protected void TRB_Nahrat_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(TB_cislo.Text.Trim())) return;
            int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);
            Cssz.NahrajCertifikat(id_podniku, TB_cislo.Text.Trim());
            CertifikatBylNahran();
            Error1.Visible = false;
            Page.Response.Redirect(Page.Request.Url.ToString(), true);
        }

        protected void TRB_Zmenit_Click(object sender, EventArgs e)
        {
            TRB_Nahrat.Visible = true;
            TRB_Zmenit.Visible = false;
            TB_cislo.Enabled = true;
            Label1.Visible = false;
            TB_cislo.Text = "";
        }

        protected void CertifikatBylNahran()
        {
            string sn = Parametr_cti.Get("CSSZ_CERT_SN");
            if (!String.IsNullOrEmpty(sn))
            {
                TRB_Nahrat.Visible = false;
                TRB_Zmenit.Visible = true;
                TB_cislo.Enabled = false;
                Label1.Visible = true;
                TB_cislo.Text = sn.Trim();
            }
            else
            {
                TRB_Nahrat.Visible = true;
                TRB_Zmenit.Visible = false;
                TB_cislo.Enabled = true;
                Label1.Visible = false;
            }
        }
        #endregion

        protected void TRadButton3_Click(object sender, EventArgs e)
        {
            RadWindow1.Visible = false;
        }

        //Zkusí zobrazit v labelu jaký je typ podání určeného souboru.
        protected void ZobrazEType(object sender, EventArgs e)
        {

            try
            {
                int id_podniku = ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUserNeboZastupovany);

                RadAsyncUpload upload = ImportXML;
                UploadedFile file = upload.UploadedFiles[0];
                StreamReader streamReader = new StreamReader(file.InputStream);
                var xmlString = streamReader.ReadToEnd();

                var plainText = System.Web.HttpUtility.UrlDecode(xmlString);
                var eType = CSSZ.Cssz.eType(plainText, id_podniku); //Validuje se, že se jedná o ePodání Epodani_DEADI nebo neschopenka Neschopenka_DZDPN

                Label_etype.Text = "[%Typ souboru%]: " + eType;
                Label_etype.Visible = true;
            }
            catch
            {
            }
        }
    }
}
