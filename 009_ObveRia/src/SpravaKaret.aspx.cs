/*
 * Manages chip cards for employees. The grid shows whether each employee has an active portal card
 * record with a chip code. A row command stores the chosen employee in session and opens an entry
 * window, and text entered there is saved through InsertPrukaz. InsertPrukaz hashes the card value
 * and rejects it if another employee holds the same hash. It then updates the employee's record or
 * inserts a new one. Bulk import runs the same insert for each spreadsheet row.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.WebControls;
using AlriDor.Funkce;
using AlriDor.Dokument;
using System.IO;
using AlriDor.Obecne;

public partial class ZakSpec_SpravaKaret : TPage
{
    private decimal zvolene_os_cis;
    public ZakSpec_SpravaKaret()
    {
        IdPrava = 430;
    }
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        if (!IsPostBack)
        {

        }
    }
    protected string GetIcon(object dataItem)
    {
        // The nahrana column was added without a type, so it is a string column and the bool
        // stored there reads as "True" or "False".
        string data = (string)DataBinder.Eval(dataItem, "nahrana");

        if (data == "True")
        {
            return "<i class='fi fi-check-circle' style='color: green; font-size: 20px;'></i>";
        }
        else
        {
            return "<i class='fi fi-cross-circle' style='color: red; font-size: 20px;'></i>";
        }
    }
    protected void TRadGrid_karty_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        Seznamy seznamy = new Seznamy();
        DataTable tb = seznamy.Zamestnanci(null);
        tb.Columns.Add("nahrana");
        foreach (DataRow item in tb.Rows)
        {
            decimal os_cislo = decimal.Parse(item["os_cislo"].ToString().Trim());

            // One query per employee uses the same record filter as InsertPrukaz, plus a non-null
            // chip code.
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            string sel = "select * from prukazy where chip_code is not null and os_cislo = @os_cislo and cis_prukazu is null and system_pouziti = 1 and portal = 'p' and vazba_osve=0";
            DataTable tb_data = SqlPrikaz.ExecuteCommand(sel, ref param);

            item["nahrana"] = (tb_data.Rows.Count > 0);
        }

        TRadGrid_karty.DataSource = tb;
    }
    protected void TRadGrid_karty_ItemCommand(object sender, GridCommandEventArgs e)
    {
        if (e.Item is GridDataItem)
        {
            if (e.CommandName == "nahrat")
            {
                GridDataItem item = (GridDataItem)e.Item;
                decimal os_cislo = decimal.Parse(item["os_cislo"].Text.Trim());
                string jmeno = Pracovnik.CeleJmeno(os_cislo);
                // Session keeps the chosen employee across the entry window's postback, where
                // TB_Karta_TextChanged and InsertPrukaz read it back.
                Session["zvolene_os_cis"] = os_cislo;
                RW_NahratKartu.Visible = true;
                this.Label_zam.Text = jmeno;
            }
        }
    }
    protected void TB_Karta_TextChanged(object sender, EventArgs e)
    {
        string karta = this.TB_Karta.Text;

        // The unboxing cast needs a decimal stored by the row command; a value of 0 stops here.
        if ((decimal)Session["zvolene_os_cis"] == 0) return;
        try
        {
            InsertPrukaz(karta);
        }
        catch (Exception ex)
        {
            // Errors such as the duplicate-card message become an alert. The finally block closes
            // the window, clears the box and rebinds the grid in every case.
            MessageBox.Alert(this.Page, ex.Message);
        }
        finally
        {
            zvolene_os_cis = 0;
            RW_NahratKartu.Visible = false;
            this.TB_Karta.Text = "";
            this.TRadGrid_karty.Rebind();
        }
    }
    protected void InsertPrukaz(string prukaz, decimal? os_cislo = null)
    {
        // The import passes os_cislo explicitly; otherwise the session value is used.
        if (os_cislo == null) os_cislo = (decimal)Session["zvolene_os_cis"];

        // Only the hash of the card value is written and compared below.
        string hash = HashAndCrypto.GetHash(prukaz, HashAndCrypto.HashType.MD5, 20);

        ParametryPrikazu param = new ParametryPrikazu();
        SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
        SqlPrikaz.AddInParametr(param, "chip_code", DbType.String, hash);
        string selectAnother = "select * from prukazy where chip_code = @chip_code and os_cislo not like @os_cislo and cis_prukazu is null and system_pouziti = 1 and portal = 'p' and vazba_osve=0";
        DataTable tb_duplication = SqlPrikaz.ExecuteCommand(selectAnother, ref param);
        // A matching active record of another employee aborts with a localized message before
        // anything is written.
        if (tb_duplication.Rows.Count > 0) throw new Exception(ReadGlobalResource.ZmenaTextu("[%Tuto kartu má již naveden jiný zaměstnanec%]."));

        string update = "update prukazy set chip_code = @chip_code where os_cislo = @os_cislo and cis_prukazu is null and system_pouziti = 1 and portal = 'p' and vazba_osve=0";
        // A count of 0 means the employee has no matching record, so one is inserted with the same
        // fixed values as the filter.
        int data = SqlPrikaz.ExecuteNonQuery(update, true, param);

        if (data == 0)
        {
            string insert = "insert into prukazy(id,os_cislo,vazba_osve,portal,chip_code,system_pouziti) values({0},@os_cislo,0,'p',@chip_code,1)";
            // The {0} placeholder is left for InsertWithSerial, which receives table prukazy and
            // its id column.
            SqlPrikaz.InsertWithSerial(insert, "prukazy", "id", true, param);
        }
    }
    protected void TRB_Import_Click(object sender, EventArgs e)
    {
        this.RW_HromadnyImport.Visible = true;
    }

    protected void TRB_Importsouboru_Click(object sender, EventArgs e)
    {
        foreach (UploadedFile file in this.RAU_Import.UploadedFiles)
        {
            string fileName = file.FileName;
            Stream stream = file.InputStream;

            ImportKaret(stream, fileName);
        }

        // The window closes after all uploaded files have been processed.
        this.RW_HromadnyImport.Visible = false;
    }

    protected void ImportKaret(Stream stream, string fileName)
    {
        Excel ex = new Excel(stream, fileName);
        DataTable tb = ex.ToDataTable();

        // Column 0 holds os_cislo and column 1 the card value. A row that fails parsing, the
        // duplicate check or the write is skipped without notice.
        foreach (DataRow item in tb.Rows)
        {
            try
            {
                decimal os_cislo = decimal.Parse(item[0].ToString().Trim());
                string chip_code = item[1].ToString().Trim();
                InsertPrukaz(chip_code, os_cislo);
            }
            catch (Exception)
            {
                continue;
            }
        }
    }
}
