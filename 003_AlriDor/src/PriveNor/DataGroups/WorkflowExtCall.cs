/*
 * Accepts a hash code and a user email and hands them to the workflow external-call status update
 * in Pozadavky.WorkflExtCall. ItemCheck first requires that the hash code exists in the
 * workfl_ext_call table. Updates are switched off, and the key, serial, initial-value and
 * no-update column lists are empty, so InsertData is this group's write path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using Newtonsoft.Json.Linq;

namespace AlriDor.PriveNor.DataGroups
{
	internal class WorkflowExtCall : DataWrite
	{

		public WorkflowExtCall(APIType aAPIType) : base(aAPIType)
		{
			CanBeUpdate = false;
		}

		public override string ItemGroup => nameof(WorkflowExtCall);
		
		public override List<string> KeyColumns => new List<string>();
		public override List<string> SerialColumns => new List<string>();
		public override List<string> InitialValues => new List<string>();
		public override List<string> NoUpdateColumns => new List<string>();
		public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem) => throw new NotImplementedException();
		
		protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
		{
			if (aItem.ItemName == "HashCode")
			{
				string vHashCode = aItem.GetValue<string>(string.Empty);
				// Single quotes are doubled so the value stays inside the SQL string literal. A
				// missing or empty hash code finds no rows, so the count is 0 and the item is
				// rejected.
				if (SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(hash_code) FROM workfl_ext_call WHERE hash_code = '{vHashCode?.Replace("'", "''")}'", (short)0) == 0)
				{
					throw new ItemException(aItem, $"Byl předán neplatný HashCode '{vHashCode}'.", ErrCode.DataException);
				}
			}
			
		}
		
		protected override int InsertData(InputData.DataRow aRow)
		{
			string vHashCode = aRow.GetItemValue<string>("HashCode", string.Empty, true);
			string vEmailUzivatele = aRow.GetItemValue<string>("EmailUzivatele", null, true);
			
			Pozadavky.WorkflExtCall vWorkflExtCall = new Pozadavky.WorkflExtCall();
			// The insert result is whatever count StavAktualizace returns for the hash code and
			// email.
			return vWorkflExtCall.StavAktualizace(vHashCode, vEmailUzivatele);
		}
	}
}
