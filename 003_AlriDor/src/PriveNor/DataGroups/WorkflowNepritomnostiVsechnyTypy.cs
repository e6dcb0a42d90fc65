/*
 * Read-only group that lists requests of all absence types; row loading is left to the base
 * DataRead. PreGetData shapes the result only by adding SQL conditions.
 */
using System.Collections.Generic;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
	public class WorkflowNepritomnostiVsechnyTypy : DataRead
	{
		private APIType _APIType;
		
		public WorkflowNepritomnostiVsechnyTypy(APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
			
			AllowedOptionsForGetData = new List<string>()
			{
				"PozadavkyPlatnyZaznam"
			};
		}
		
		public override string ItemGroup => nameof(WorkflowNepritomnostiVsechnyTypy);

		protected override void PreGetData()
		{
			// The base preparation runs first, and the conditions below are added after it.
			base.PreGetData();
			
			// Excludes every request whose id_poz is the id_vazba of an open workflow point ('o')
			// of type 'stabs' that is not in state 'diskuse'. Both the point and its process must
			// be unarchived, where NULL and '' both mean not archived.
			Options.AddSQLCondition("id_poz not in( select workfl_body.id_vazba "+
									"from workfl_hl, workfl_body, workfl_proc "+
									"where workfl_hl.id_poz=workfl_body.id_poz "+
									"and workfl_proc.id_poz=workfl_hl.id_poz "+
									"and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') "+
									"and (workfl_body.archiv IS NULL or workfl_body.archiv='') "+
									"and typ = 'stabs' "+
									"and stav<>'diskuse' "+
									"and sys_stav='o')");
			
			
			
			PozadavkyPlatnyZaznam vOptionPozadavkyPlatnyZaznam = (PozadavkyPlatnyZaznam)Options.GetOption("PozadavkyPlatnyZaznam", false);
			// The archive filter applies only when the option is present and true. NULL counts as
			// not archived, so such rows stay in the result.
			if ((vOptionPozadavkyPlatnyZaznam != null) && (vOptionPozadavkyPlatnyZaznam.GetValue<bool>()))
			{
				Options.AddSQLCondition("(archiv<>'a' OR archiv IS NULL)");
			}
		}
	}
}
