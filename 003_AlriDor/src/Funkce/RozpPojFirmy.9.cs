/*
 * Exposes the company-range split to proxy callers. Both entry points refresh the current period
 * for the lower company id and store the id range on an instance. They then run the seven-argument
 * RozdelImpl overload, which hands back a DataTable by reference, and return that table serialized
 * in DataWindow style with explicit column types.
 */
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static AlriDor.Funkce.F_DataWindow;

namespace AlriDor.Funkce
{
    //Function integer uf_rozdel(long al_id_min_podnik,long al_id_max_podnik, DataStore a_dw,date ad_datum, string as_co, boolean ab_dlepk, boolean ab_dlezp)

    public partial class RozpPojFirmy
    {

		[PBProxyMethod]
		public bool RozdelImpl(
				int id_min_podnik
				, int id_max_podnik
				, int				ai_kod,
				DateTime		ad_datum,
				string			as_co,
				bool			ab_dlepk,
				bool			ab_dlezp,
				[PBProxyType(typeof(DataTable))] ref string anv_data,
				ref string as_err)
		{
			Globals.AktObdobi_Refresh(id_min_podnik);
			this.id_min_podnik = id_min_podnik;
			this.id_max_podnik = id_max_podnik;
			DataTable ndt_data = null;
			// The overload takes ndt_data by reference, and whatever table it leaves there is what
			// gets serialized below; as_err is passed straight through.
			bool result = RozdelImpl(ai_kod
				, ad_datum
				, as_co
				, ab_dlepk
				, ab_dlezp
				, ref ndt_data
				, ref as_err);
			anv_data = SerializeTableToDwDataStyleWithStructure(ndt_data, TypyExplicit);
			ndt_data.Dispose();
			GC.SuppressFinalize(ndt_data);
			return result;
		}

		/// <summary>
		/// Statická verze pro volání bez instance
		/// </summary>
		[PBProxyMethod]
		public static bool RozdelImplStatic(
					int id_min_podnik
					, int id_max_podnik
					, int			ai_kod,
					DateTime		ad_datum,
					string			as_co,
					bool			ab_dlepk,
					bool			ab_dlezp,
					[PBProxyType(typeof(DataTable))] ref string anv_data,
					ref string as_err)
		{
			Globals.AktObdobi_Refresh(id_min_podnik);
			// A fresh instance carries the id range, so the static path shares no fields with any
			// other instance.
			RozpPojFirmy ors = new RozpPojFirmy();
			ors.id_min_podnik = id_min_podnik;
			ors.id_max_podnik = id_max_podnik;
			DataTable ndt_data = null;
			bool result = ors.RozdelImpl(ai_kod
				, ad_datum
				, as_co
				, ab_dlepk
				, ab_dlezp
				, ref ndt_data
				, ref as_err);
			anv_data = SerializeTableToDwDataStyleWithStructure(ndt_data, TypyExplicit);
			ndt_data.Dispose();
			GC.SuppressFinalize(ndt_data);
			return result;
		}

		/// <summary>
		/// Explicitní typy pro serializaci dat do DataWindow
		/// </summary>
		public static Dictionary<string, string> TypyExplicit
		{
			get
			{
				// A new dictionary is built on every read, so a caller that changes it cannot
				// affect later serializations; zaklad and castka are given two decimal places.
				return new Dictionary<string, string>()
				{
					{ "zaklad", "Decimal(2)" },
					{ "castka", "Decimal(2)" },
				};
			}
		}

		[PBProxyMethod]
		public void Test()
        {
        }
    }
}
