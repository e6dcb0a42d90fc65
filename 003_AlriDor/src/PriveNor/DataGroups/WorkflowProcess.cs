/*
 * Moves a request to a new workflow state through an update. The request id comes from the search
 * condition's id_poz item, and the row supplies the new stav and an optional duvod. RowCheck
 * validates the id and checks that the state is one of those StavyPozadavkuProTyp returns for the
 * request. UpdateData then passes the values to WorkflowProces.KrokProcesuTrans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Funkce;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Pozadavky;
using AlriDor.PriveNor;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
	public class WorkflowProcess : DataWrite
	{
		public WorkflowProcess(APIType aAPIType) : base(aAPIType)
		{
			AllowedOptionsForGetData = new List<string>()
			{
				"IdPozadavku"
			};
			IgnoreSearchCriteriaUpdate = true;
			CanBeUpdate = true;
		}

		public override List<string> KeyColumns => new List<string>() { "id_poz" };
		public override List<string> SerialColumns => new List<string>();
		public override List<string> InitialValues => new List<string>();

		public override string ItemGroup => nameof(WorkflowProcess);

		/// <summary>
		/// id_poz is the key and cannot be overwritten by an update.
		/// </summary>
		public override List<string> NoUpdateColumns => new List<string>() { "id_poz" };

		public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
		{
		}
		
		protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
		{
		}
		
		protected override void RowCheck(InputData.DataRow aRow)
		{
			// First() throws if the search condition has no id_poz item. A null value converts to
			// 0 and is rejected below.
			int vIdPoz = Convert.ToInt32(SearchCondition.ItemList.Where(aa => aa.DbColumn == "id_poz").First().ItemValue);
			
			if (vIdPoz == 0)
			{
				throw new RowException(aRow.RowNumber, $"Nepředáno id_požadavku", ErrCode.DataException);
			}
			
			string vStav = aRow.GetItemValueByDbColumn<string>("stav", string.Empty, true);
			if (string.IsNullOrEmpty(vStav))
			{
				throw new RowException(aRow.RowNumber, $"Nepředáno hodnota nového stavu", ErrCode.DataException);
			}
			
			DataTable vDTStavy =Pozadavky.WorkflowProces.StavyPozadavkuProTyp(vIdPoz);
			// The comparison is exact and case-sensitive. For example, with allowed values
			// {"a","b"}, a stav of "A" is rejected.
			if (vDTStavy.AsEnumerable().Where(aa => aa.Field<string>("Hodnota") == vStav).Count() == 0)
			{
				throw new RowException(aRow.RowNumber, $"Neplatná hodnota stavu", ErrCode.DataException);
			}
		}
		
		protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
		{
			string vStav = string.Empty;
			string vDuvod = string.Empty;
			
			Item vItem = SearchCondition.ItemList.Where(aa => aa.DbColumn == "id_poz").First();
			int vIdPozadavku = Convert.ToInt32(vItem.ItemValue);
			
			// stav and duvod are read from DbValue. A missing item leaves an empty string, which
			// is possible for duvod because RowCheck requires only stav.
			vItem = aRow.Items.Where(aa => aa.DbColumn == "stav").FirstOrDefault();
			if (vItem != null)
			{
				vStav = Convert.ToString(vItem.DbValue);
			}

			vItem = aRow.Items.Where(aa => aa.DbColumn == "duvod").FirstOrDefault();
			if (vItem != null)
			{
				vDuvod = Convert.ToString(vItem.DbValue);
			}			
			
			Pozadavky.WorkflowProces.KrokProcesuTrans(vIdPozadavku, vStav, vDuvod, 0);
			// Reports one changed row for each call, independent of what KrokProcesuTrans did.
			return 1;
		}
	}
}
