/*
 * Page for assigning employees to a task and editing their rewards. Binding the task combo rebinds
 * the grid of people on the selected task and the data list with the task details. The data list's
 * ItemDataBound copies the task's partial flag and two amounts into view state, and the grid's
 * ItemDataBound uses them to cap each row's amount inputs. The row controls (toggle button,
 * numeric boxes and month picker) write each change through UkolyOdmeny using the row's data keys,
 * then rebind the list so its totals refresh. Two buttons first count and then pay out the rewards
 * for the current period.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.WebControls;

namespace ObveRia.ZakSpec.UkolyOdmeny
{
    public partial class ZamestnanciNaUkolech : TPage
    {
        public ZamestnanciNaUkolech()
        {
            this.IdPrava = 188; //Defaultní hodnota jinak bychom museli vždy zadávat v definici stránky
            this.EnableVisibleSeznamZam = true;
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            if (!IsPostBack)
            {
                DateTime obdobi = AlriDor.Globals.AktObdobi;
                // The confirm text names the current period by its month name in the current
                // culture, followed by the year. The [%...%] parts go through ZmenaTextu.
                string txt_obdobi = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetMonthName(obdobi.Month) + " " + obdobi.Year.ToString();
                TRadButton1.ConfirmText = AlriDor.WebControls.WebControlHelper.ZmenaTextu("[%Opravdu chcete vyplatit odměny?%]<br\\>([%za období%]: " + txt_obdobi + ")");
            }
        }

        protected void TRadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            // With no task selected the grid gets no data source.
            if (!string.IsNullOrEmpty(TRCB_ukoly.SelectedValue))
            {
                int id_ukolu = Convert.ToInt32(TRCB_ukoly.SelectedValue);
                TRadGrid1.DataSource = AlriDor.ZakSpec.UkolyOdmeny.OsobyNaUkol(id_ukolu);
            }
        }

        protected void TRCB_ukoly_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
        }

        protected void TRCB_ukoly_DataBound(object sender, EventArgs e)
        {
            // The grid is rebound before the details list, so both follow the task just bound into
            // the combo.
            TRadGrid1.Rebind();
            TDL_ukol.DataBind();
        }

        /// <summary>
        /// Switched on, the toggle assigns the row's employee to the selected task. Switched off,
        /// it removes the assignment by row id, unless a reward has already been paid out. In both
        /// cases the grid is rebound so the toggle shows the stored state.
        /// </summary>
        protected void RB_prihlasen_ToggleStateChanged(object sender, ButtonToggleStateChangedEventArgs e)
        {
            bool prihlaseni = Convert.ToBoolean(e.SelectedToggleState.Value);
            if (prihlaseni)
            {
                // The button sits inside a grid cell, so its grandparent is the row whose data
                // keys identify the employee.
                object value_os_cislo = ((GridDataItem)((RadButton)sender).Parent.Parent).GetDataKeyValue("os_cislo");
                object value_cislo_pom = ((GridDataItem)((RadButton)sender).Parent.Parent).GetDataKeyValue("cislo_pom");
                if (value_os_cislo != null && value_cislo_pom != null && !string.IsNullOrEmpty(TRCB_ukoly.SelectedValue))
                {
                    decimal os_cislo = (decimal)value_os_cislo;
                    short cislo_pom = (short)value_cislo_pom;
                    int id_ukolu = Convert.ToInt32(TRCB_ukoly.SelectedValue);
                    AlriDor.ZakSpec.UkolyOdmeny.PrihlasitKUkolu(id_ukolu, os_cislo, cislo_pom);                    
                }
            }
            else
            {
                object value_kc_vyplaceni = ((GridDataItem)((RadButton)sender).Parent.Parent).GetDataKeyValue("kc_vyplaceni");
                // A null or DBNull payout counts as 0, so only a positive amount paid blocks the
                // removal.
                decimal kc_vyplaceni = value_kc_vyplaceni == null || value_kc_vyplaceni == DBNull.Value ? 0 : Convert.ToDecimal(value_kc_vyplaceni);
                if (kc_vyplaceni > 0)
                {
                    MessageBox.Alert(this.Page, "Nelze zrušit zařazení, pokud již byla vyplacena odměna!");
                }
                else
                {
                    object value_id = ((GridDataItem)((RadButton)sender).Parent.Parent).GetDataKeyValue("id");
                    if (value_id != null)
                    {
                        int id = (int)value_id;
                        AlriDor.ZakSpec.UkolyOdmeny.OdhlasitKUkolu(id);
                    }
                }
            }
            TRadGrid1.Rebind();
        }

        /// <summary>
        /// Copies the task's partial flag and its amounts to divide and to pay from the details
        /// list into view state. An empty box counts as 0. The grid is then rebound so its caps use
        /// the new values.
        /// </summary>
        protected void TDL_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            if (e.Item != null)
            {
                cast = (bool)DataBinder.Eval(e.Item.DataItem, "ind_castec");
                RadNumericTextBox NTB_k_rozd = (RadNumericTextBox)e.Item.FindControl("NTB_k_rozdeleni");
                RadNumericTextBox NTB_k_vyp = (RadNumericTextBox)e.Item.FindControl("NTB_k_vyplaceni");
                k_rozdeleni = (NTB_k_rozd.Value ?? 0);
                k_vyplaceni = (NTB_k_vyp.Value ?? 0);
                TRadGrid1.Rebind();
            }
        }

        protected void TDL_ukol_ItemCreated(object sender, DataListItemEventArgs e)
        {
        }

        /// <summary>
        /// Backed by view state so the value lasts between postbacks. It reads false when nothing
        /// is stored.
        /// </summary>
        private bool cast
        {
            get
            {
                object j = this.ViewState["cast"];
                return ((j != null) && ((bool)j));
            }
            set { this.ViewState["cast"] = value; }
        }

        /// <summary>
        /// Amount still to divide, read from the details list. It reads 0.0 until it is set.
        /// </summary>
        private double k_rozdeleni
        {
            get
            {
                object j = this.ViewState["k_rozdeleni"];
                return ((j == null) ? 0.0 : (double)j);
            }
            set { this.ViewState["k_rozdeleni"] = value; }
        }

        /// <summary>
        /// Amount still to pay, read from the details list. It reads 0.0 until it is set.
        /// </summary>
        private double k_vyplaceni
        {
            get
            {
                object j = this.ViewState["k_vyplaceni"];
                return ((j == null) ? 0.0 : (double)j);
            }
            set { this.ViewState["k_vyplaceni"] = value; }
        }


        /// <summary>
        /// Sets each row's input limits. The reward box can be edited only when the person is
        /// assigned and the task is partial. Each maximum adds the box's current value to the
        /// remaining amount, so an amount already entered stays valid. For example, with 300 left
        /// to divide and 200 in the box, the maximum is 500.
        /// </summary>
        protected void TRadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                RadNumericTextBox RNTB_kc_odm = ((GridEditableItem)item)["kc_odm"].FindControl("RNTB_kc_odm") as RadNumericTextBox;
                RadNumericTextBox RNTB_kc_posledni = ((GridEditableItem)item)["kc_odm"].FindControl("RNTB_kc_posledni") as RadNumericTextBox;
                bool prihlasen = (bool)DataBinder.Eval(item.DataItem, "prihlasen");
                decimal zbyva_vyplatit = (decimal)DataBinder.Eval(item.DataItem, "zbyva_vyplatit");
                RNTB_kc_odm.Enabled = prihlasen && cast;
                if (cast)
                {
                    RNTB_kc_odm.MaxValue = k_rozdeleni + (RNTB_kc_odm.Value ?? 0);
                    // In partial mode the last-payout box is capped by the row's own remaining
                    // amount rather than the task total.
                    RNTB_kc_posledni.MaxValue = Convert.ToDouble(zbyva_vyplatit) + (RNTB_kc_posledni.Value ?? 0);
                }
                else
                {
                    RNTB_kc_posledni.MaxValue = k_vyplaceni + (RNTB_kc_posledni.Value ?? 0);
                }
                // A negative remaining amount can push the maximum below the minimum. The maximum
                // is then raised to the minimum so the range stays valid, for example min 0 and
                // max -50 becomes max 0.
                RNTB_kc_odm.MaxValue = RNTB_kc_odm.MaxValue < RNTB_kc_odm.MinValue ? RNTB_kc_odm.MinValue : RNTB_kc_odm.MaxValue;
                RNTB_kc_posledni.MaxValue = RNTB_kc_posledni.MaxValue < RNTB_kc_posledni.MinValue ? RNTB_kc_posledni.MinValue : RNTB_kc_posledni.MaxValue;
            }
        }

        /// <summary>
        /// Saves the new reward amount for the row's id, leaving the other values as null. An
        /// approved row (schvaleno not DBNull) gets a warning, but the change is still saved. The
        /// details list is rebound so its totals refresh.
        /// </summary>
        protected void RNTB_kc_odm_TextChanged(object sender, EventArgs e)
        {
            RadNumericTextBox RNTB =  sender as RadNumericTextBox;
            decimal? value = (decimal?)RNTB.DbValue;
            int id = (int)((GridDataItem)RNTB.Parent.Parent).GetDataKeyValue("id");
            object schvaleno = ((GridDataItem)RNTB.Parent.Parent).GetDataKeyValue("schvaleno");
            if (schvaleno != DBNull.Value)
            {
                MessageBox.Alert(this.Page, "Měníte již schválenou odměnu. Bude nutné ji znovu schválit.",
                    "Změna schválené odměny");    
            }            
            AlriDor.ZakSpec.UkolyOdmeny.UpdateOdmeny(id, value, null, null);
            TDL_ukol.DataBind();
        }

        protected void RNTB_kc_posledni_TextChanged(object sender, EventArgs e)
        {
            // Null values and values below krok (1) are stored as 0, for example 0.5 becomes 0.
            int krok = 1;
            RadNumericTextBox RNTB = sender as RadNumericTextBox;
            decimal? value = (decimal?)RNTB.DbValue;
            if ((value == null) || (value < krok)) value = 0;
            int id = (int)((GridDataItem)RNTB.Parent.Parent).GetDataKeyValue("id");            
            // The partial switch is read from the first item of the details list, so the list must
            // have been bound.
            RadButton cast = (RadButton)TDL_ukol.Items[0].FindControl("RB_cast");
            DateTime? obdobi = null;
            // Only a positive amount gets a payout period: the row's obd_vyplaty, or the current
            // period when that is DBNull.
            if ((value != null) && (value > 0))
            {
                object obdobi_value = ((GridDataItem)((RadNumericTextBox)sender).Parent.Parent).GetDataKeyValue("obd_vyplaty");
                obdobi = obdobi_value == DBNull.Value ? AlriDor.Globals.AktObdobi :  Convert.ToDateTime(obdobi_value);
            }
            object schvaleno = ((GridDataItem)RNTB.Parent.Parent).GetDataKeyValue("schvaleno");
            if (schvaleno != DBNull.Value)
            {
                MessageBox.Alert(this.Page, "Měníte již schválenou odměnu. Bude nutné ji znovu schválit.",
                    "Změna schválené odměny");
            }
            // In partial mode only the last payout and its period are saved. Otherwise the entered
            // amount is added to the amount already paid, and that sum is saved as the reward. For
            // example, 1000 paid plus 200 entered saves 1200.
            if (cast.Checked)
            {
                AlriDor.ZakSpec.UkolyOdmeny.UpdateOdmeny(id, null, value, obdobi);    
            }
            else
            {
                object value_kc_vyp = ((GridDataItem)RNTB.Parent.Parent).GetDataKeyValue("kc_vyplaceni");
                decimal kc_vyp = value_kc_vyp == DBNull.Value ? 0 : (decimal)value_kc_vyp;
                decimal kc_vyp_nova = kc_vyp + value.Value;
                AlriDor.ZakSpec.UkolyOdmeny.UpdateOdmeny(id, kc_vyp_nova, value, obdobi);
            }
            TDL_ukol.DataBind();
        }

        /// <summary>
        /// Saves the payout period picked in the row's month picker. It warns when the row was
        /// already approved.
        /// </summary>
        protected void TRadMonthYearPicker1_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            RadMonthYearPicker RMYP = sender as RadMonthYearPicker;
            int id = (int)((GridDataItem)RMYP.Parent.Parent).GetDataKeyValue("id");
            object schvaleno = ((GridDataItem)RMYP.Parent.Parent).GetDataKeyValue("schvaleno");
            if (schvaleno != DBNull.Value)
            {
                MessageBox.Alert(this.Page, "Měníte již schválenou odměnu. Bude nutné ji znovu schválit.",
                    "Změna schválené odměny");
            }            
            AlriDor.ZakSpec.UkolyOdmeny.UpdateOdmeny(id, null, null, RMYP.SelectedDate);
            TDL_ukol.DataBind();
        }

        /// <summary>
        /// Opens SestavaZadavaciList.aspx for the row's employee in an 825×768 popup. The popup
        /// hides the status bar, toolbar, address bar and menu bar, and the employee keys are
        /// passed in an encrypted query string.
        /// </summary>
        protected void RB_print_Click(object sender, System.EventArgs e)
        {
            RadButton RB = sender as RadButton;

            decimal os_cislo = (decimal)((GridDataItem)RB.Parent.Parent).GetDataKeyValue("os_cislo");
            short cislo_pom = (short)((GridDataItem)RB.Parent.Parent).GetDataKeyValue("cislo_pom");
                        
            string pageName = "SestavaZadavaciList.aspx";
            NameValueCollection query = new NameValueCollection();
            query.Add("os_cislo", os_cislo.ToString());
            query.Add("cislo_pom", cislo_pom.ToString());
            AlriDor.QueryStringCrypto qsCrypto = new AlriDor.QueryStringCrypto();
            pageName = qsCrypto.AddEncryptQuery(pageName, query);

            PopupParam popupParam = new PopupParam(this, "", pageName);
            popupParam.Status = false;
            popupParam.Toolbar = false;
            popupParam.Location = false;
            popupParam.Menubar = false;
            popupParam.Width = 825;
            popupParam.Height = 768;

            popupParam.Show();
        }

        /// <summary>
        /// On the first request the button is hidden from anyone who is not a super user.
        /// </summary>
        protected void TRadButton1_Load(object sender, EventArgs e)
        {
            AlriDor.WebControls.TRadButton trb = (AlriDor.WebControls.TRadButton)sender;
            if (!IsPostBack)
            {
                if (!AlriDor.Globals.SuperUser)
                {
                    trb.Visible = false;
                }
            }
        }

        /// <summary>
        /// Asks how many rewards can be paid for the current period, and gets an explanatory text
        /// back through the ref argument. Both are shown in a 500-wide confirm dialog.
        /// </summary>
        protected void TRadButton1_Click(object sender, EventArgs e)
        {
            string retval = "";
            int retcode = 0;
            retcode = AlriDor.ZakSpec.UkolyOdmeny.LzeVyplatitOdmeny(AlriDor.Globals.AktObdobi, ref retval);
            MessageBox.Confirm(this.Page, AlriDor.WebControls.WebControlHelper.ZmenaTextu(string.Format("[%Počet odměn k vyplacení%]: {0}",retcode)) +
                "<br\\><br\\>" + retval, AlriDor.WebControls.WebControlHelper.ZmenaTextu("[%Vyplacení odměn%]"), 500, null, "VyplatitOdm");
        }

        /// <summary>
        /// Pays out the rewards for the current period and shows the count with the returned text.
        /// It then rebinds the grid and the task combo so both reflect the payout.
        /// </summary>
        protected void TRadButton2_Click(object sender, EventArgs e)
        {
            string retval = "";
            int retcode = 0;
            retcode = AlriDor.ZakSpec.UkolyOdmeny.VyplatitOdmeny(AlriDor.Globals.AktObdobi, ref retval);
            MessageBox.Alert(this.Page, AlriDor.WebControls.WebControlHelper.ZmenaTextu(string.Format("[%Počet vyplacených odměn%]: {0}", retcode))
                + "<br\\><br\\>" + retval, AlriDor.WebControls.WebControlHelper.ZmenaTextu("[%Vyplacení odměn%]"));
            TRadGrid1.Rebind();
            TRCB_ukoly.DataBind();
        }


    }
}
