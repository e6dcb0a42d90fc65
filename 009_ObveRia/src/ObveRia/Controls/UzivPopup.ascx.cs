/*
 * Backs a user popup that does several jobs: it uploads a new employee photo, lets the user pick
 * or default a rights profile, toggles per-user preferences, and sets the attendance
 * implementation code. An upload is stored as a temporary info_blob row (pouziti 105) for the
 * current employee. The save handler copies that row into fotografie and then deletes it; cancel
 * only deletes it. Most state is read from and written to Globals, the session and the database,
 * not kept in the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Data;
using AlriDor.WebControls;
using AlriDor;
using AlriDor.Obecne;
using AlriDor.Prava;
using System.Security.Cryptography;
using AlriDor.Personal;
using AlriDor.Uzivatele;
using System.Data;
using Telerik.Web.UI;
using System.Drawing;
using System.IO;

namespace ObveRia.Controls
{
    public partial class UzivPopup : System.Web.UI.UserControl
    {               
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The AjaxRequest handler has to be attached again on every load, because event
            // subscriptions are not kept between requests. The page must contain a RadAjaxManager
            // for this to work.
            RadAjaxManager man = RadAjaxManager.GetCurrent(Page);
            man.AjaxRequest += manager_AjaxRequest;

            // The thumbnail URL is rebuilt on every load, so the preview follows the current
            // temporary photo.
            _obnovVyberFotky("Thumbnail");            

            int foto_size = AlriDor.Parametry.PovinnyParametrCti<int>("FotoZamMaxVelikost");
            // The parameter is in megabytes (see telerikUpl_Load); a value of zero or less hides
            // the photo edit button.
            TRB_EditFoto.Visible = foto_size > 0;

            if (!this.IsPostBack)
            {
                ParametryPrikazu param = new ParametryPrikazu();
                param.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                int i_count = SqlPrikaz.ExecuteScalar<int>("select count(*) from info_blob where pouziti=105 and os_cislo=@os_cislo", 0, ref param);                
            }                                   
            
            // A temporary password hides everything except the photo area; otherwise the sections
            // are shown.
            if (Globals.DocasneHeslo)
            {
                uziv_nastaveni.Visible = false;                
                dl_role.Visible = false;
                uzivProfil.Visible = false;
                rb_zmena_hesla.Visible = false;
                tp_dochazka.Visible = false;
            }
            else
            {
                uziv_nastaveni.Visible = true;                
                dl_role.Visible = true;
                uzivProfil.Visible = true;
                rb_zmena_hesla.Visible = true;
                tp_dochazka.Visible = true;
            }

            // This block runs after the temporary-password block, so it decides uzivProfil and
            // dl_role in both cases. With the profile module on, the profile grid replaces the
            // role list, even when the password is temporary.
            if (UzivProfily.ModulProfily())
            {
                uzivProfil.Visible = true;
                dl_role.Visible = false;
            }
            else
            {
                uzivProfil.Visible = false;
                dl_role.Visible = true;
            }               
        }

        private void _obnovVyberFotky(string id)
        {
            System.Web.UI.WebControls.Image control = (System.Web.UI.WebControls.Image)WebControlHelper.FindControl(this, id);
            // Appending the current time makes every URL different, so a cached image is not
            // reused. For "Thumbnail" the query ends "&source=rozpracvyber&<time>"; for any other
            // id it ends "&<time>".
            control.ImageUrl = "~/Obecne/EmployeePhoto.aspx?os_cislo=" + Globals.OsCisloAktUser.ToString() + "&maxHeight=250&maxWidth=150" + (id == "Thumbnail" ? "&source=rozpracvyber&" : "&") + DateTime.Now.ToString();
        }

        protected void manager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // Acts on any AJAX request, but only when a file is waiting, and then only the first
            // one.
            if (telerikUpl.UploadedFiles.Count > 0)
            {
                try
                {
                    UploadedFile file = telerikUpl.UploadedFiles[0];
                    // The extension without its dot, for example "jpg" from ".jpg", is what is
                    // passed as the file name to the blob save.
                    String fileName = file.GetExtension().Replace(".", "");

                    Stream str = file.InputStream;

                    byte[] foto;
                    using (var ms = new System.IO.MemoryStream())
                    {
                        str.CopyTo(ms);
                        foto = ms.ToArray();
                    }

                    Decimal? blOs_cislo = Globals.OsCisloAktUser;
                    Int32? blId = 0;
                    short? blDruh = null;
                    short blPouziti = 105;
                    DateTime? blPlatnostOd = null;
                    DateTime? blPlatnostDo = null;
                    bool komprim = true;
                    int? blVelikost2 = null;
                    short? blVytvoril = null;

                    ParametryPrikazu param = new ParametryPrikazu();
                    param.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                    // The old temporary row is deleted first, so only the new upload remains with
                    // pouziti 105 for this employee.
                    SqlPrikaz.ExecuteNonQuery("delete from info_blob where pouziti=105 and os_cislo=@os_cislo", false, param);                    
                    SqlPrikaz.SaveByteToInfoBlob(ref blId, blOs_cislo, blDruh, blPouziti, blPlatnostOd, blPlatnostDo, foto, komprim, blVelikost2, blVytvoril, fileName, true);

                    // Removing the processed file keeps a later AJAX request in the same page from
                    // saving it again.
                    telerikUpl.UploadedFiles.RemoveAt(0);
                    _obnovVyberFotky("Thumbnail");
                }
                catch (Exception ex)
                {
                    string errorMessage = ReadGlobalResource.ZmenaTextu("[%Nepodařilo se uploadovat soubor%],[%chyba%]:");
                    // Any failure while reading or saving is rethrown with a localised message,
                    // keeping the original as the inner exception.
                    throw new Exception(errorMessage, ex);
                }
            }            
        }

        /// <summary>
        /// The three CheckedChanged handlers write the button state straight into the matching
        /// Globals flag.
        /// </summary>
        protected void rbtJenPrimePodrizene_CheckedChanged(object sender, EventArgs e)
        {
            RadButton rb = (RadButton) sender;
            Globals.JenPrimiPodrizeni = rb.Checked;
        }

        protected void rbtVyjmoutMimoevS_CheckedChanged(object sender, EventArgs e)
        {
            RadButton rb = (RadButton)sender;
            Globals.VyjmoutMimoevStav = rb.Checked;
        }

        protected void rbGenerujSlovnik_CheckedChanged(object sender, EventArgs e)
        {
            RadButton rb = (RadButton)sender;
            Globals.PrekladGenerovaniSlovniku = rb.Checked;
        }

        /// <summary>
        /// Builds a one-column "role" table from the current user's role names, one row per name.
        /// No roles give an empty table.
        /// </summary>
        public static DataTable GetRole()
        {
            string[] roleArray = PravaAkce.GetUserRoleNames(Globals.User);
            DataTable dt = new DataTable();
            dt.Columns.Add("role", typeof(string));
            foreach (string role in roleArray)
            {
                DataRow row = dt.Rows.Add();
                row["role"]=role;
            }
            return dt;
        }

        protected void BtnZvolit_Clicked(object sender, EventArgs e)
        {

            // A value of -1 stays when no grid row is selected.
            Int32 id_profilu=-1;
            Int32[] id_roles = new Int32[] { };
            Int32 druh_radkoveho_prav = -1;
            string uzivatel = Globals.User;
            String evid_udaj = null;

            Decimal osCislo = Globals.OsCisloAktUser;
            OsCisloZmena.Nastavit(Globals.OpenedMainWindow, osCislo);

            //zjistit ID profilu
            foreach (Telerik.Web.UI.GridDataItem item in this.TRadGrid_uziv_ucty.SelectedItems)
            {
                // With several rows selected, the last one wins.
                id_profilu = Convert.ToInt32(item["id"].Text.ToString());
                druh_radkoveho_prav = Convert.ToInt32(item["druh_rad_prav"].Text.ToString());
                evid_udaj = item.GetDataKeyValue("ev_udaj").ToString().Trim();
            }
         
            id_roles = UzivProfily.UzivRole(id_profilu);            

            if (!string.IsNullOrEmpty(evid_udaj))
            {
                // An empty evidence value leaves the previously stored one in place.
                UzivProfily.Evid_udaj = evid_udaj;
            }            

            if (id_roles.Length != 0)
            {
                // The row rights are rebuilt and the action rights for the chosen roles are cached
                // in the session before the profile is stored.
                Globals.CreateRadPrava(osCislo);
                Session["PravaAkce"] = PravaAkce.AkceProRole(id_roles);

                UzivProfily.NastavProfil(Convert.ToInt32(osCislo), druh_radkoveho_prav, id_roles, id_profilu);

                FailureLabel2.Text = "";
                // Reloads the same URL so the whole page renders with the new rights.
                Response.Redirect(Request.RawUrl);
            }
            else
            {
                FailureLabel2.Text = ReadGlobalResource.ZmenaTextu("[%Nebyl vybrán žádný profil%]!");
            }

        }

        protected void BtnVychozi_Clicked(object sender, EventArgs e)
        {
            Int32 id_profilu = 0;            
            String uzivatel = Globals.User; 

            foreach (Telerik.Web.UI.GridDataItem item in this.TRadGrid_uziv_ucty.SelectedItems)
            {
                id_profilu = Convert.ToInt32(item["id"].Text.ToString());               
            }

            // A value of 0 means no row was selected, so nothing is changed.
            if (id_profilu != 0)
            {
                // The grid is rebound only when the change succeeded, so the new default is shown.
                if (UzivProfily.NastavVychozi(id_profilu, uzivatel)) 
                {                    
                    this.TRadGrid_uziv_ucty.Rebind();
                }
            }

        }

        protected void BtnZrus_Clicked(object sender, EventArgs e)
        {         
            String uzivatel = Globals.User;

            if (UzivProfily.ZrusVychozi(uzivatel))
            {
                this.TRadGrid_uziv_ucty.Rebind();
            }

        }

        protected void TRadGrid_uziv_ucty_DataBound(Object sender, EventArgs e)
        {
            foreach (Telerik.Web.UI.GridDataItem item in this.TRadGrid_uziv_ucty.MasterTableView.Items)
            {
                // Compares the rendered cell text with the active profile id, for example "12"
                // against 12.ToString(), and highlights the matching row.
                if (item["ID"].Text == RadkovePrava.Profil_id.ToString())
                {
                        item.BackColor = System.Drawing.Color.LightGreen;
                        item.ForeColor = System.Drawing.Color.White;
                }
            }
        }



        protected void rbtJenPrimePodrizene_Load(object sender, EventArgs e)
        {
            // Set only on the first load, so a postback does not overwrite what the user just
            // clicked before CheckedChanged reads it.
            if (!IsPostBack)
            {
                RadButton rb = (RadButton)sender;
                rb.Checked = Globals.JenPrimiPodrizeni;
            }
        }

        protected void rbtVyjmoutMimoevS_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                RadButton rb = (RadButton)sender;
                rb.Checked = Globals.VyjmoutMimoevStav;
            }
        }

        protected void rbGenerujSlovnik_Load(object sender, EventArgs e)
        {          
            RadButton rb = (RadButton)sender;
            // Shown only to a superuser while data translation is on; a hidden button is never
            // initialised.
            rb.Visible = Globals.SuperUser && Globals.PrekladDat;
            if (!IsPostBack && rb.Visible)
            {                
                rb.Checked = Globals.PrekladGenerovaniSlovniku;
            }
        }

        protected void ddlKod_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {                                                
                string dchKod = AlriDor.Dochazka.ParametryDochazky.GetImplKod();
                RadComboBox ddl = (RadComboBox)sender;
                ddl.SelectedValue = dchKod;
                // Text is cleared first, so an empty code leaves the box blank. Otherwise the text
                // shows the code's full name.
                ddl.Text = String.Empty;
                if (!String.IsNullOrEmpty(dchKod))
                {
                    AlriDor.Ciselniky.CisDchKody kody = new AlriDor.Ciselniky.CisDchKody();
                    ddl.Text = kody.CelyNazev(dchKod);
                }                
            }
        }

        protected void ddlKod_SelectedIndexChanged(Object sender, EventArgs e)
        {
            RadComboBox ddl = (RadComboBox)sender;            
            AlriDor.Dochazka.ParametryDochazky.SetImplKod(ddl.SelectedValue);
        }

        protected void TRB_foto_save_Click(object sender, EventArgs e)
        {            
            string mode = String.Empty;                        
            ParametryPrikazu otvor_tzf_PA = new ParametryPrikazu();
            otvor_tzf_PA.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));            
            
            int tzf_count = SqlPrikaz.ExecuteScalar<int>("select count(*) from fotografie where os_cislo=@os_cislo", 0, ref otvor_tzf_PA);
            // Inserts the first photo or replaces an existing one. In both cases the value is
            // copied from the temporary info_blob row with a subquery.
            if (tzf_count == 0) mode = "insert into fotografie (os_cislo, foto) values(@os_cislo, (select informace from info_blob where os_cislo=@os_cislo and pouziti=105))";
            else mode = "update fotografie set foto=(select informace from info_blob where os_cislo=@os_cislo and pouziti=105) where os_cislo=@os_cislo";
            
            SqlPrikaz.ExecuteNonQuery(mode, true, otvor_tzf_PA);

            // Deleted only after the copy, because the statement above reads that row.
            _deleteTempFoto();
            
            _obnovVyberFotky("Thumbnail");
        }

        protected void rb_cancel_Click(object sender, EventArgs e)
        {
            _deleteTempFoto();
            _obnovVyberFotky("Thumbnail");
        }


        private void _deleteTempFoto()
        {
            ParametryPrikazu otvor_tzf_PA = new ParametryPrikazu();
            otvor_tzf_PA.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));

            SqlPrikaz.ExecuteNonQuery("delete from info_blob where os_cislo=@os_cislo and pouziti=105", false, otvor_tzf_PA);
        }

        protected void telerikUpl_Load(object sender, EventArgs e)
        {
            int foto_size = AlriDor.Parametry.PovinnyParametrCti<int>("FotoZamMaxVelikost");            
            
            RadAsyncUpload up = (RadAsyncUpload)sender;
            // Converts megabytes to bytes, so a parameter of 2 allows 2 × 1048576 = 2097152 bytes.
            up.MaxFileSize = foto_size * 1048576;
            // The [%…%] parts are translated by ZmenaTextu; the size is inserted as it is.
            up.Localization.Select = WebControlHelper.ZmenaTextu("jpg [%soubor%], [%max.%] " + foto_size.ToString() + "MB");
        }

        protected void rb_zmena_hesla_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Obecne/UzivNastaveni.aspx");
        }
    }
}
