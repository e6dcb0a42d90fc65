using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Data;
using AlriDor.LekarskaEvidence;

namespace ObveRia.Zamestnanec
{
    public partial class LekFormProLekare23 : System.Web.UI.Page
    {
        private decimal _osCislo;
        private short? _cisloPom;
        private Int32 _idPracMist;
        private bool _vzdTel;
        private bool _vzdNec;
        private string _vybLek;
        private string _flags;
        private DateTime _referencniDatum;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                TIB_logo.ImageUrl = Zakaznik.GetLogoUrl(true);
            }

            _osCislo = Convert.ToDecimal(Session["lek_os_cislo"]);
            _cisloPom = Convert.ToInt16(Session["lek_cislo_pom"]);
            _vzdTel = Convert.ToBoolean(Session["lek_vzd_tel"]);
            _vzdNec = Convert.ToBoolean(Session["lek_vzd_nec"]);
            _vybLek = Convert.ToString(Session["lek_vyb_lek"]);
            _flags = Convert.ToString(Session["lek_flags"]);
            _referencniDatum = Convert.ToDateTime(Session["lek_referencni_datum"]);

            if (_osCislo > 0)
            {
                odsHlavicka.SelectParameters["aOsCislo"].DefaultValue = _osCislo.ToString();
                odsHlavicka.SelectParameters["aCisloPom"].DefaultValue = _cisloPom.ToString();
                odsHlavicka.SelectParameters["aVzdTel"].DefaultValue = _vzdTel.ToString();
                odsHlavicka.SelectParameters["aVzdNec"].DefaultValue = _vzdNec.ToString();
                odsHlavicka.SelectParameters["aVybLek"].DefaultValue = _vybLek;
                odsHlavicka.SelectParameters["aFlags"].DefaultValue = _flags;
                odsHlavicka.SelectParameters["aReferencniDatum"].DefaultValue = _referencniDatum.ToString();

                rHlavicka.DataSource = odsHlavicka;
                rHlavicka.DataBind();

                rPaticka.DataSource = odsHlavicka;
                rPaticka.DataBind();
            }
        }

        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);

            string nazevCol = "";
            string kategRizika = "";
            if (TRadGrid1.Columns.Count > 1) nazevCol = TRadGrid1.Columns[1].UniqueName;
            if (nazevCol != "" && TRadGrid1.Items.Count > 0) kategRizika = (TRadGrid1.Items[0] as GridEditableItem)[nazevCol].Text;

            if (rHlavicka.Items.Count > 0)
            {
                Label lVyslKategRizika = (Label)rHlavicka.Items[0].FindControl("lVyslKategRizikaD");
                lVyslKategRizika.Text = kategRizika;
            }

            AlriDor.WebControls.WebControlHelper.ProjdiControls(this, string.Empty, new AlriDor.WebControls.WebControlHelper.ControlManipulationDelegate(AlriDor.WebControls.WebControlHelper.ZmenaTextu));
        }

        protected void TRadGrid1_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            if (_osCislo == 0) return;

            DateTime referencniDatum = Convert.ToDateTime(odsHlavicka.SelectParameters["aReferencniDatum"].DefaultValue);

            AlriDor.LekarskaEvidence.LekProhlidky lekProhlidky = new AlriDor.LekarskaEvidence.LekProhlidky();
            TRadGrid1.DataSource = AlriDor.LekarskaEvidence.LekProhlidky.FormProLekareTelo(_osCislo, _cisloPom, _idPracMist, _flags, referencniDatum);
        }

        protected void rHlavicka_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            _idPracMist = (Int32)DataBinder.Eval(e.Item.DataItem, "id_pracmist");
        }

    }
}
