/*
 * Lists the states a request can be moved to. It requires the IdPozadavku option, reads the state
 * table for the request through WorkflowProces.StavyPozadavkuProTyp, and copies hodnota, popis and
 * sys_stav into rows tagged with the request id. WorkflowProcess.RowCheck validates against the
 * same list, so a Hodnota returned here passes that check.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Pozadavky;

namespace AlriDor.PriveNor.DataGroups
{
	public class WorkflowVyberStavu : DataRead
	{
		private APIType _APIType;
		
		public WorkflowVyberStavu(APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
			
			AllowedOptionsForGetData = new List<string>()
			{
				"IdPozadavku"
			};
		}
		
		public override string ItemGroup => nameof(WorkflowVyberStavu);

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            int vIdPozadavku = 0;

			PriveNor.Options.IdPozadavku vOptionIdPozadavku = (PriveNor.Options.IdPozadavku)Options.GetOption("IdPozadavku", false);
			if (vOptionIdPozadavku != null)
			{
				vIdPozadavku = vOptionIdPozadavku.GetValue<int>();
			}
			
			// A missing option or an id of 0 stops the read before any query runs.
			if (vIdPozadavku == 0)
			{
				throw new DataAPIException("Zadejte prosím option 'IdPozadavku'", ErrCode.None);
			} 

			DataTable vDT = new DataTable(ItemGroup);
			vDT.Columns.Add("IdPoz", typeof(int));
			vDT.Columns.Add("Hodnota", typeof(string));
			vDT.Columns.Add("Popis", typeof(string));
			vDT.Columns.Add("SysStav", typeof(string));
			
			DataTable vDTStavy = Pozadavky.WorkflowProces.StavyPozadavkuProTyp(vIdPozadavku);
			// If no states are returned, the result is an empty table that still has all four
			// columns.
			foreach (System.Data.DataRow vRowStav in vDTStavy.Rows)
			{
				System.Data.DataRow vRow = vDT.Rows.Add();
				vRow["IdPoz"] = vIdPozadavku;
				vRow["Hodnota"] = vRowStav["hodnota"];
				vRow["Popis"] = vRowStav["popis"];
				vRow["SysStav"] = vRowStav["sys_stav"];
			}
			return vDT;
        }
    }
}
