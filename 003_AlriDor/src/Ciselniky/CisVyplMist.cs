/*
 * Returns the univ_cisel list with id 52 as a code and meaning table. It keeps the table in the
 * application cache under one key, so only the first call reads the database. Every later call
 * gets the same cached instance, which callers must not modify.
 */
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
	public class CisVyplMist : CisBaseDb
	{
		private const string _cacheKey = "CisVyplMist";
		public override string SelectNazev
		{
			get { return "SELECT vyznam FROM univ_cisel WHERE cislo = '@cislo' and id=52"; }
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool pridatPrazdnyRadek)
		{
			// A miss reads the rows and stores the new table. A hit reuses the stored object as it
			// is.
			object cahedSeznam = CacheInfo.GetItemFromCache(_cacheKey);

			DataTable seznam = new DataTable();
			if (cahedSeznam == null)
			{
				seznam.Columns.Add("cislo", typeof(string));
				seznam.Columns.Add("vyznam", typeof(string));
				string sql = "SELECT cislo, vyznam FROM univ_cisel where id=52";

				using (var dr = SqlPrikaz.ExecuteReader(sql))
					while (dr.Read())
					{
						DataRow row = seznam.NewRow();
						row["cislo"] = GetNullOrData.GetDbString(dr, "cislo", true);

						// A null meaning is stored as DBNull through StringOrDbNull.
						row["vyznam"] = GetNullOrData.GetString(dr, 1).StringOrDbNull();
						seznam.Rows.Add(row);
					}
				CacheInfo.AddItemToCache(_cacheKey, seznam);
			}
			else
			{
				seznam = (DataTable)cahedSeznam;
			}

			if (pridatPrazdnyRadek)
			{
				// The cached table is copied before the blank row is inserted, so the shared
				// cached instance never gains a blank row.
				seznam = seznam.Copy();
				var emptyRow = seznam.NewRow();
				if (pridatPrazdnyRadek)
					seznam.Rows.InsertAt(emptyRow, 0);
			}

			return seznam;
		}
	}
}
