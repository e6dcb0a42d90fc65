/*
 * Deletes rows of ednp_zadost_multi that belong to a request. The instance Delete removes one row
 * by request id and row id, and the static DeleteAll removes every row of a request, which
 * EdnpZadost.Delete calls before removing the header.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.Funkce;


namespace AlriDor.CSSZ.Ednp
{
	public class EdnpZadostMulti
	{
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
		public void Delete(int original_id_zadosti, int original_id)
		{
			// Both keys must match, so a row id alone is not enough to delete a row that belongs
			// to another request.
			const string strCommand = "DELETE FROM ednp_zadost_multi WHERE id_zadosti = @original_id_zadosti and id = @original_id";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("original_id_zadosti", original_id_zadosti, DbType.Int32));
			_params.Add(new VelmeZo("original_id", original_id, DbType.Int32));
			
			SqlPrikaz.ExecuteNonQuery(strCommand, true, _params);
		}
		
		public static void DeleteAll(int id_zadosti)
		{
			const string strCommand = "DELETE FROM ednp_zadost_multi WHERE id_zadosti = @id_zadosti";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("id_zadosti", id_zadosti, DbType.Int32));
			
			SqlPrikaz.ExecuteNonQuery(strCommand, true, _params);
		}
	}
}
