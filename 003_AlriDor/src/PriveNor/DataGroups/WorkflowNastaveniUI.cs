/*
 * Returns the workflow UI settings (page, control, property, value) for one request. GetData reads
 * the IdPozadavku and TypPozadavku options and requires both. It loads the settings list through
 * WorkflowMaster.Get_UN and flattens it into a six-column DataTable. Every output row repeats the
 * request id and workflow type, so rows from different calls can be told apart.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;

namespace AlriDor.PriveNor.DataGroups
{
	public class WorkflowNastaveniUI : DataRead
	{
		private APIType _APIType;
		
		public WorkflowNastaveniUI(APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
			
			// GetData accepts only these two options.
			AllowedOptionsForGetData = new List<string>()
			{
				"IdPozadavku",
				"TypPozadavku"
			};
		}
		
		public override string ItemGroup => nameof(WorkflowNastaveniUI);
		
		protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
		{
			int vIdPozadavku = 0;
			string vTypPozadavku = "";
			
			// A missing option returns null here, so the defaults 0 and "" remain and the checks
			// below reject them.
			PriveNor.Options.IdPozadavku vOptionIdPozadavku = (PriveNor.Options.IdPozadavku)Options.GetOption("IdPozadavku", false);
			if (vOptionIdPozadavku != null)
			{
				vIdPozadavku = vOptionIdPozadavku.GetValue<int>();
			}
			
			PriveNor.Options.TypPozadavku vOptionTypPozadavku = (PriveNor.Options.TypPozadavku)Options.GetOption("TypPozadavku", false);
			if (vOptionTypPozadavku != null)
			{
				vTypPozadavku = vOptionTypPozadavku.GetValue<string>();
			}
			
			// An id of 0 counts as not supplied, so the option cannot select request 0.
			if (vIdPozadavku == 0)
			{
				throw new DataAPIException("Zadejte prosím option 'IdPozadavku'", ErrCode.None);
			}
			
			if (string.IsNullOrEmpty(vTypPozadavku))
			{
				throw new DataAPIException("Zadejte prosím option 'TypPozadavku'", ErrCode.None);
			}
			
			
			WorkflowMaster vWF = new WorkflowMaster(vIdPozadavku, vTypPozadavku, null);
			List<Str_workfl_UI> vData = vWF.Get_UN();
			
			// The table is named after ItemGroup, which gives the result set its group name.
			DataTable vResult = new DataTable(ItemGroup);
			vResult.Columns.Add("IdPoz", typeof(int));
			vResult.Columns.Add("TypWorkflow", typeof(string));
			vResult.Columns.Add("Stranka", typeof(string));
			vResult.Columns.Add("NazevKontrolky", typeof(string));
			vResult.Columns.Add("Vlastnost", typeof(string));
			vResult.Columns.Add("Hodnota", typeof(string));
			
			foreach (var _workfl_ui in vData)
			{
				System.Data.DataRow vRowResult = vResult.Rows.Add();
				vRowResult["IdPoz"] = vIdPozadavku;
				vRowResult["TypWorkflow"] = vTypPozadavku;
				// Empty or null fields are skipped, so those cells keep the column default DBNull
				// rather than an empty string.
				if (!string.IsNullOrEmpty(_workfl_ui.PageName))
				{
					vRowResult["Stranka"] = _workfl_ui.PageName;
				}
				
				if (!string.IsNullOrEmpty(_workfl_ui.ControlName))
				{
					vRowResult["NazevKontrolky"] = _workfl_ui.ControlName;
				}
				
				if (!string.IsNullOrEmpty(_workfl_ui.PropertyName))
				{
					vRowResult["Vlastnost"] = _workfl_ui.PropertyName;
				}
				
				if (!string.IsNullOrEmpty(_workfl_ui.Value))
				{
					vRowResult["Hodnota"] = _workfl_ui.Value;
				}
			}
			
			return vResult;
		}
	}
}
