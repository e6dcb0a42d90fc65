public partial class Manazer_Pomucky_PomuckyVydej
{
	
	protected global::Telerik.Web.UI.RadCodeBlock RadScriptBlock1;
	
	protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
	
	protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;
	
	protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource2;
	
	protected global::System.Web.UI.WebControls.Label Label17;
	
	protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
	
	protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
	
	protected global::Telerik.Web.UI.RadPageView RPV_Zam;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_VydejZam;
	
	protected global::Telerik.Web.UI.RadPageView RPV_BezNaroku;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_BezNaroku;
	
	protected global::Telerik.Web.UI.RadPageView RPV_PM;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_HromadnyVydej;
	
	protected global::Telerik.Web.UI.RadWindow RadWindow1;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_Vydej;
	
	protected global::Telerik.Web.UI.RadTextBox RTB_poznamka;
	
	protected global::System.Web.UI.WebControls.Label Label_datum;
	
	protected global::AlriDor.WebControls.TRadDatePicker DatePicker;
	
	protected global::AlriDor.WebControls.TRadButton TRB_Vydej2;
	
	protected global::System.Web.UI.WebControls.Label Label_Error;
	
	protected global::Telerik.Web.UI.RadWindow RadWindow_EditAtrib;
	
	protected global::System.Web.UI.WebControls.HiddenField HF_SelectedID;
	
	protected global::System.Web.UI.WebControls.HiddenField HF_SelectedMn;
	
	protected global::System.Web.UI.WebControls.Table TableEdit;
	
	protected global::System.Web.UI.WebControls.Label ErrorZalozeni;
	
	protected global::Telerik.Web.UI.RadButton TRB_UlozitZmeny;
	
	protected global::System.Web.UI.WebControls.Label Label1;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_Vydane;
	
	protected global::Telerik.Web.UI.RadWindow RadWindow2;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_Vraceni;
	
	protected global::System.Web.UI.WebControls.Label Label3;
	
	protected global::System.Web.UI.WebControls.DropDownList DDL_Sklady;
	
	protected global::AlriDor.WebControls.TRadButton TRB_Vratit2;
	
	protected global::System.Web.UI.WebControls.Label ErrorVraceni;
	
	protected global::Telerik.Web.UI.RadWindow RadWindow3;
	
	protected global::AlriDor.WebControls.TRadGrid TRG_Prevod;
	
	protected global::System.Web.UI.WebControls.Label Label4;
	
	protected global::Telerik.Web.UI.RadAutoCompleteBox RadAutoCompleteBox1;
	
	protected global::AlriDor.WebControls.TRadButton TRB_Prevod2;
	
	protected global::System.Web.UI.WebControls.Label ErrorPrevod;
	
	protected global::Telerik.Web.UI.RadWindow RadWindow4;
	
	protected global::System.Web.UI.WebControls.Label Label_HromVydej;
	
	protected global::System.Web.UI.WebControls.Label Label2;
	
	protected global::System.Web.UI.WebControls.DropDownList DDL_Sklady2;
	
	protected global::System.Web.UI.WebControls.Label Label5;
	
	protected global::AlriDor.WebControls.TRadDatePicker TRDP_HromVydej;
	
	protected global::AlriDor.WebControls.TRadButton TRB_HromVydej;
	
	protected global::System.Web.UI.WebControls.HiddenField HF_pomucka;
	
	protected global::System.Web.UI.WebControls.HiddenField HF_misto;
}
