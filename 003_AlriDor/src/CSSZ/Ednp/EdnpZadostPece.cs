/*
 * Handles the care periods of one request detail in ednp_zadost_pece. Select returns them in an
 * untyped table sorted by start date. Insert stores one period only when both dates are given, and
 * Delete removes all periods of a detail at once.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.CSSZ.Ednp
{
	public class EdnpZadostPece
	{
		public static DataTable Select(int id_zadost_detail)
		{
			DataTable _data = new DataTable();
			_data.Columns.Add("id", typeof(int));
			_data.Columns.Add("id_zadost_detail", typeof(int));
			_data.Columns.Add("pece_od", typeof(DateTime));
			_data.Columns.Add("pece_do", typeof(DateTime));
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("id_zadost_detail", id_zadost_detail, DbType.Int32));
			
			// The query does not return id_zadost_detail. The column is filled from the argument,
			// and rows come back in pece_od order.
			using (IDataReader _reader = SqlPrikaz.ExecuteReader("SELECT id, pece_od, pece_do FROM ednp_zadost_pece WHERE id_zadost_detail = @id_zadost_detail ORDER BY pece_od", ref _params))
			{
				while (_reader.Read())
				{
					DataRow _row = _data.NewRow();
					
					_row["id"] = GetNullOrData.GetDbInt32(_reader, "id");
					_row["id_zadost_detail"] = id_zadost_detail;
					_row["pece_od"] = GetNullOrData.GetDbDateTime(_reader, "pece_od");
					_row["pece_do"] = GetNullOrData.GetDbDateTime(_reader, "pece_do");
					
					_data.Rows.Add(_row);
				}
				
				_reader.Close();
			}
			
			return _data;
		}
		
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static void Insert(out int id, int id_zadost_detail, DateTime? pece_od, DateTime? pece_do)
		{
			// A period with either end missing is skipped without touching the database, and id 0
			// tells the caller that nothing was stored.
			if (!pece_od.HasValue || !pece_do.HasValue)
			{
				id = 0;
				
				return;
			}
			
			// As in EdnpZadost.Insert, the {0} slot takes the new serial id that InsertWithSerial
			// returns.
			const string strCommand = "INSERT INTO ednp_zadost_pece(id, id_zadost_detail, pece_od, pece_do)VALUES({0}, @id_zadost_detail, @pece_od, @pece_do)";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			
			_params.Add(new VelmeZo("id_zadost_detail", id_zadost_detail, DbType.Int32));
			_params.Add(new VelmeZo("pece_od", pece_od, DbType.DateTime));
			_params.Add(new VelmeZo("pece_do", pece_do, DbType.DateTime));
			
			id = SqlPrikaz.InsertWithSerial(strCommand, "ednp_zadost_pece", "id", true, _params);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
		public static void Delete(int id_zadost_detail)
		{
			// Despite the Delete role, this removes every period of the given detail, not a single
			// period.
			const string strCommand = "DELETE FROM ednp_zadost_pece WHERE id_zadost_detail = @id_zadost_detail";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			
			_params.Add(new VelmeZo("id_zadost_detail", id_zadost_detail, DbType.Int32));
			
			SqlPrikaz.ExecuteNonQuery(strCommand, true, _params);
		}
	}
}
