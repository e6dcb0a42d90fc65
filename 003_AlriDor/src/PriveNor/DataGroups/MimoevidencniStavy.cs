/*
 * Returns absence rows whose code is flagged ind_abs '3' in the code list and whose zpet_propl is
 * not 's', joined with employee and employment data. Each column is then renamed to the item name
 * registered for this group in webapi_items.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class MimoevidencniStavy : DataRead
	{
		private APIType _APIType;

		public MimoevidencniStavy( APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
		}

		public override string ItemGroup => "MimoevidencniStavy";

		protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
		{
			DataTable vTable;

			string query = @"SELECT z.os_cislo, ppv.cislo_pom, z.kmen_str, a.kod, a.dat_od, a.dat_do FROM pracovnici z, absence a, ciselnik c, prac_pom ppv WHERE a.kod = c.kod AND z.os_cislo = a.os_cislo AND c.ind_abs = '3' AND (a.zpet_propl <> 's' OR a.zpet_propl IS NULL) AND ppv.os_cislo = a.os_cislo AND ppv.cislo_pom = a.cislo_pom";
			vTable = SqlPrikaz.ExecuteCommand(query, true);

			foreach (DataColumn vColumn in vTable.Columns)
			{
				// Runs one lookup per column; a column without a registered item keeps its
				// database name.
				string polozka = SqlPrikaz.ExecuteScalarString("SELECT polozka FROM webapi_items WHERE skupina_udaju = " + "'" + ItemGroup + "'" + " AND db_c = " + "'" + vColumn.ColumnName + "'", String.Empty, true);
				if (!String.IsNullOrEmpty(polozka))
				{
					vColumn.ColumnName = polozka;
				}
			}

			return vTable;
		}
	}
}
