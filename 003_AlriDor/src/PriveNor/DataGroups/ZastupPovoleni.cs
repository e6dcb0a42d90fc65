/*
 * Manages substitution permissions stored in prtl_zastup. The group can read, insert and delete,
 * and works only with records whose indik is '1' or '3'. On insert, ItemCheck validates single
 * items against pick lists and the date format, and RowCheck decides from the combination of
 * people and workplaces which Indik to add. PreInsertRow then moves a start time in the past up to
 * the current time. Delete does not always remove the record: an active one is closed by setting
 * cas_do.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.PriveNor.Pickslist;
using Newtonsoft.Json.Linq;

namespace AlriDor.PriveNor.DataGroups
{
	public class ZastupPovoleni : DataWrite
	{
		private readonly APIType _APIType;

		public ZastupPovoleni(APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
			
			CanBeDelete = true;
		}

		#region Metody a vlastnosti property
		public override List<string> KeyColumns => new List<string>() { "id" };
		public override List<string> SerialColumns => new List<string>() { "id" };
		public override List<string> InitialValues => new List<string>();

		public override string ItemGroup => nameof(ZastupPovoleni);

		/// <summary>
		/// These columns are excluded from updates. cas_do and oznameni are not listed, so they can
		/// still be changed.
		/// </summary>
		public override List<string> NoUpdateColumns => new List<string>() { "id_prac_mista",
																			"id_pm_zastupce",
																			"zastupovany",
																			"zastupce",
																			"cas_od",
																			"role_id",
																			"uziti"
																			};

		public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem) => throw new NotImplementedException();

		protected override void PreGetData()
		{
			// Reads return only indik '1' or '3', the two values RowCheck assigns on insert.
			Options.AddSQLCondition("indik IN ('1', '3')");
		}

		protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
		{
			// Person numbers are checked against the Pracovnici pick list and workplace ids
			// against PracMist.
			if (aItem.ItemName == "Zastupovany" ||
				aItem.ItemName == "Zastupce")
			{
				AlriDor.PriveNor.Pickslist.Pracovnici vPickslist = new AlriDor.PriveNor.Pickslist.Pracovnici();
				vPickslist.CheckValidity(aItem);
			}
			else if (aItem.ItemName == "IdPmZastupovany" ||
					 aItem.ItemName == "IdPmZastupce")
			{
				PracMist vPickslist = new PracMist();
				vPickslist.CheckValidity(aItem);
			}
			else if (aItem.ItemName == "Uziti")
			{
				// Uziti accepts only "e", and Oznameni only "1", "2" or "3".
				SeznamHodnot vPickslist = new SeznamHodnot(new List<string>() { "e" });
				vPickslist.CheckValidity(aItem);
			}
			else if(aItem.ItemName == "Oznameni")
			{
				SeznamHodnot vPickslist = new SeznamHodnot(new List<string>() { "1", "2", "3" });
				vPickslist.CheckValidity(aItem);
			}
			else if (aItem.ItemName == "CasOd" ||
					 aItem.ItemName == "CasDo")
			{
				// An empty date is allowed. Any other value must parse with String17ToDateTime,
				// and a parse error becomes an ItemException that carries the original message.
				string vValue = aItem.GetValue<string>();
				if (!string.IsNullOrEmpty(vValue))
				{
					try
					{
						_ = F_DateTime.String17ToDateTime(vValue);
					}
					catch (Exception ex)
					{
						throw new ItemException(aItem, $"Hodnota položky neodpovídá platnému datumovému formátu. Detail chyby: {ex.Message}", ErrCode.DataException);
					}
				}
			}
		}

		protected override void RowCheck(InputData.DataRow aRow)
		{
			// The combination rules apply only to inserts.
			if (Operation == OperationType.Insert)
			{
				DataParser vDataParser = new DataParser(_APIType, AreNotPseudoItems);

				decimal? vPersonalNumberEmployeeOwner = aRow.GetItemValue<decimal?>("Zastupce", null, true);
				decimal? vPersonalNumberEmployeeTemporal = aRow.GetItemValue<decimal?>("Zastupovany", null, true);
				int? vOwnerWorkplaceId = aRow.GetItemValue<int?>("IdPmZastupce", null, true);
				int? vTemporalWorkplaceOwnerId = aRow.GetItemValue<int?>("IdPmZastupovany", null, true);
				string vErrTest = "Není zadán jednoznačný zástup. " +
								  "Musí být předány hodnoty položek 'Zastupovany, Zastupce' " +
								  "nebo 'IdPmZastupovany, IdPmZastupce' " +
								  "nebo 'IdPmZastupovany, Zastupce'.";

                // Two person numbers and no workplace ids give Indik "1". For example,
                // Zastupce=1234 and Zastupovany=5678 produce a person-to-person substitution.
                if (vPersonalNumberEmployeeOwner.HasValue && vPersonalNumberEmployeeTemporal.HasValue)
                {
                    if (vOwnerWorkplaceId.HasValue || vTemporalWorkplaceOwnerId.HasValue)
                    {
                        throw new RowException(aRow.RowNumber, vErrTest, ErrCode.DataException);
                    }
					
					// The Indik item is built by DataParser and appended to the row, so the insert
					// writes it like any supplied item.
					Item vItemIndikator = vDataParser.GetItemByItemName(ItemGroup, "Indik", "1", aRow.RowNumber);
					aRow.Items.Add(vItemIndikator);
                }
                else if (vOwnerWorkplaceId.HasValue && vTemporalWorkplaceOwnerId.HasValue)
                {
                    if (vPersonalNumberEmployeeOwner.HasValue || vPersonalNumberEmployeeTemporal.HasValue)
                    {
                        throw new RowException(aRow.RowNumber, vErrTest, ErrCode.DataException);
                    }
					
					Item vItemIndikator = vDataParser.GetItemByItemName(ItemGroup, "Indik", "3", aRow.RowNumber);
					aRow.Items.Add(vItemIndikator);
				}
				else if(vPersonalNumberEmployeeOwner.HasValue && vTemporalWorkplaceOwnerId.HasValue)
				{
					if (vPersonalNumberEmployeeTemporal.HasValue || vOwnerWorkplaceId.HasValue)
					{
						throw new RowException(aRow.RowNumber, vErrTest, ErrCode.DataException);
					}

					Item vItemIndikator = vDataParser.GetItemByItemName(ItemGroup, "Indik", "3", aRow.RowNumber);
					aRow.Items.Add(vItemIndikator);
				}
				else
				{
					throw new RowException(aRow.RowNumber, vErrTest, ErrCode.DataException);
				}
			}
			
		}
		/// <summary>
		/// Makes sure a CasOd item exists, creating it empty if the row lacks one. A start earlier
		/// than now is replaced with the current time, so for example a CasOd from yesterday is
		/// stored as the moment of insert.
		/// </summary>
		protected override void PreInsertRow(ref InputData.DataRow aRow)
		{
			DataParser vDataParser = new DataParser(_APIType, AreNotPseudoItems);

			// The current time is read once so that the comparison and the stored value agree.
			DateTime vDateTimeNow = DateTime.Now;
			Item itemCasOd = aRow.GetItem("CasOd", true);
			if (itemCasOd == null)
			{
				itemCasOd = vDataParser.GetItemByItemName(ItemGroup, "CasOd", null, aRow.RowNumber);
				aRow.Items.Add(itemCasOd);
			}
		
			if (F_DateTime.String17ToDateTime(itemCasOd.GetValue<string>()) < vDateTimeNow)
			{
				// set DateTime.Now
				itemCasOd.DbValue = F_DateTime.DateTimeToString17(vDateTimeNow);
			}
		}
		
		/// <summary>
		/// Ends a permission that is currently in effect. It selects records matching the search
		/// condition with indik '1' or '3', cas_od at or before now, and cas_do open or not yet
		/// passed. Only the first row returned is handled. With no such row, nothing changes and 0
		/// is returned.
		/// </summary>
		protected override int DeleteData(SearchCondition aSearchCondition)
		{
			int vPocetZmen = 0;
			DateTime vDateTimeNow = DateTime.Now;
			string vDateTimeNowString17 = vDateTimeNow.ToString17();

			using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT id, cas_od FROM prtl_zastup WHERE " +
															SearchCondition.SQlWhereClauseWithoutParams +
															" AND indik IN ('1', '3')" +
															" AND cas_od <= '" + vDateTimeNowString17 + "'" +
															" AND (cas_do >= '" + vDateTimeNowString17 + "' OR cas_do IS NULL)", (ParametryPrikazu)null))
			{
				if(dr.Read())
				{
					int iTemporalAllowedId = dr.GetInt32("id", 0);
					DateTime vDateTimeFrom = F_DateTime.String17ToDateTime(dr.GetString("cas_od"));
					// A start later than the captured time leads to a DELETE. Otherwise the record
					// is kept and closed by setting cas_do to now.
					if (vDateTimeFrom > vDateTimeNow)
					{
						// Delete
						vPocetZmen = SqlPrikaz.ExecuteNonQuery($"DELETE FROM prtl_zastup WHERE id = {iTemporalAllowedId}", true, (ParametryPrikazu)null);
					}
					else
					{
						// Update cas_do
						vPocetZmen = SqlPrikaz.ExecuteNonQuery($"UPDATE prtl_zastup SET cas_do = {SqlPrikaz.ValueToString(vDateTimeNowString17)} WHERE id = {iTemporalAllowedId}", true, (ParametryPrikazu)null);
					}
				}
			}
			
			// This is the row count of the single DELETE or UPDATE, or 0 when no record matched.
			return vPocetZmen;
		}
		#endregion Metody a vlastnosti property
	}
}
