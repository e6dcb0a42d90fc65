/*
 * Reads, caches, edits and backs up attendance models kept in the live table dch_modely and in
 * per-period copies in dch_modely_zal. Every read goes through DbSelect(DateTime, int?, bool). It
 * uses the backup table when that table has rows dated the requested period and the live table
 * otherwise, and caches the resulting Str_DchModelPd list under a key built from CachePrefix.
 * _vlozRadky then spreads each record into a row of the table laid out by CreateTDataTable,
 * turning stored minute totals into hour and minute columns through Cas_na_min.GetCas. DbUpdate
 * and DbInsert run the other way, joining hour and minute arguments into minute totals before
 * writing the live table. Every write method, the backup writers included, ends by calling
 * CacheInfo.RemoveItemStartWithFromCache with CachePrefix, the start of every key the reads cache
 * under.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.Ciselniky
{
	/// <summary>
	/// Seznam dochazkových modelů pružné docházky
	/// </summary>

	public class CisDchModelyPd
	{
		/// <summary>
		/// Start of every cache key this class uses. DbSelect stores period row counts under
		/// CachePrefix + "_pocet_" + the period literal and model lists under CachePrefix + the
		/// WHERE text. The write methods clear the cache with this same value. It is a public,
		/// non-readonly static field, so all callers share one value.
		/// </summary>
		public static string CachePrefix = "dch_modely_";

		/// <summary>
		/// Vrací název includující i číslo modelu.
		/// </summary>
		/// <param name="id">ID modelu</param>
		/// <returns></returns>
		public static string CelyNazevModelu(int id)
		{
			// Looks the model up in the current attendance period, Globals.AktObdobiDochazka, so
			// the name comes from dch_modely_zal whenever that period already has backup rows.
			TDataTable tab = Select(Globals.AktObdobiDochazka, id, false);
			
			string vystup="";
			// An unknown id gives no rows and the method returns an empty string. Otherwise it
			// joins the trimmed number and name with a hyphen: cislo 12 and nazev "ABC " give
			// "12-ABC", the same form _vlozRadky writes into cely_nazev.
			if(tab.Rows.Count>0)
				vystup = tab.Rows[0]["cislo"].ToString().Trim() + "-" + tab.Rows[0]["nazev"].ToString().Trim();

			return vystup;
		}

		#region vyber dat

		/// <summary>
		/// Vyber celeho ciselniku.
		/// </summary>
		/// <returns></returns>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public static TDataTable Select()
		{
			// Whole list for the current attendance period. With id null and impl_model false, the
			// query keeps only the period condition, and only when the backup table is used.
			return Select(Globals.AktObdobiDochazka, null, false);
		}
	
		/// <summary>
		///  Select podle ID.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public static TDataTable Select(int id)
		{
			// Rows matching this id in the current attendance period, or none if the id is
			// unknown. The same cache key is used as for any other call with the same WHERE text.
			return Select(Globals.AktObdobiDochazka, id, false);
		}
		
		/// <summary>
		/// Select vyberu z ciselniku.
		/// </summary>
		/// <param name="obdobi"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public static TDataTable Select(DateTime obdobi, int? id, bool impl_model)
		{
			// Starts from an empty table with the CreateTDataTable columns and adds one row per
			// record, in the order DbSelect returns them. Those records may come from the cached
			// list instead of a fresh query.
			TDataTable mytable = CreateTDataTable();
			foreach (Str_DchModelPd rec in DbSelect(obdobi, id, impl_model))
				_vlozRadky(rec, mytable);
		
			return mytable;
		}

		/// <summary>
		/// Copies one Str_DchModelPd into a new row of tab. tab must have every column
		/// CreateTDataTable defines, because setting a DataRow column by a name the table lacks
		/// throws ArgumentException. Times stored as minute totals are split by Cas_na_min.GetCas
		/// into _hod and _min columns. Optional values are written only when present, so otherwise
		/// those columns keep the new row's default. The last step builds cely_nazev from the cislo
		/// and nazev just written.
		/// </summary>
		private static void _vlozRadky(Str_DchModelPd str, DataTable tab)
		{
			int hod, min;

            // Rows.Add with no values creates the row and attaches it to tab at once, so each
            // assignment below lands in a row already in the table.
            DataRow r = tab.Rows.Add();

			// The record's fields are copied as they stand; DbSelect has already replaced NULL id
			// and cislo with 0.
			r["id"] = str.id;
			r["cislo"] = str.cislo;
			r["nazev"] = str.nazev;

			// A missing shift start makes the hour and minute columns DBNull but sets the combined
			// zac_smeny to 0. A missing kon_smeny below leaves its combined column DBNull as well.
			// So a missing start and a start of 0 minutes give the same zac_smeny.
			if(str.zac_smeny!=null)
			{
				Cas_na_min.GetCas(str.zac_smeny.Value, out hod, out min);
				r["zac_smeny_hod"] = hod;
				r["zac_smeny_min"] = min;
				// The combined column is rebuilt from the parts. A start entered through DbUpdate
				// as 7 and 30 is stored as 450, and if GetCas gives back 7 and 30, this column
				// again holds 7*60+30 = 450.
				r["zac_smeny"] = hod*60 + min;
			}
			else
			{
				r["zac_smeny_hod"] = DBNull.Value;
				r["zac_smeny_min"] = DBNull.Value;
				r["zac_smeny"] = 0;
			}

			// An end time that is present gets parts and a rebuilt total, like the start. A
			// missing one leaves all three columns DBNull.
			if(str.kon_smeny != null)
			{
				Cas_na_min.GetCas(str.kon_smeny.Value, out hod, out min);
				r["kon_smeny_hod"] = hod;
				r["kon_smeny_min"] = min;
				r["kon_smeny"] = hod * 60 + min;
			}
			else
			{
				r["kon_smeny_hod"] = DBNull.Value; 
				r["kon_smeny_min"] = DBNull.Value;
				r["kon_smeny"] = DBNull.Value;
			}

			// Break lengths and intervals are read with a default of 0 in DbSelect, so here they
			// are always split and their totals always written.
			Cas_na_min.GetCas(str.pres_delka, out hod, out min);
			r["pres_delka_hod"] = hod;
			r["pres_delka_min"] = min;
			r["pres_delka"] = hod * 60 + min;

			Cas_na_min.GetCas(str.pres_delka1, out hod, out min);
			r["pres_delka1_hod"] = hod;
			r["pres_delka1_min"] = min;
			r["pres_delka1"] = hod * 60 + min;

			Cas_na_min.GetCas(str.pres_inter, out hod, out min);
			r["pres_inter_hod"] = hod;
			r["pres_inter_min"] = min;
			r["pres_inter"] = hod * 60 + min;

			Cas_na_min.GetCas(str.pres_inter1, out hod, out min);
			r["pres_inter1_hod"] = hod;
			r["pres_inter1_min"] = min;
			r["pres_inter1"] = hod * 60 + min;

			// pres_ic is copied unchanged; IndikaceVypoctuPrestavky below turns its values "i" and
			// "c" into display texts.
			r["pres_ic"] = str.pres_ic;

			// Unlike the shift and break times, ranni_od, odpol_od and nocni_od put the stored
			// value itself into the combined column and add the GetCas parts beside it.
			Cas_na_min.GetCas(str.ranni_od, out hod, out min);
			r["ranni_od"] = str.ranni_od;
			r["ranni_od_hod"] = hod;
			r["ranni_od_min"] = min;

			Cas_na_min.GetCas(str.odpol_od, out hod, out min);
			r["odpol_od"] = str.odpol_od;
			r["odpol_od_hod"] = hod;
			r["odpol_od_min"] = min;
            // The day strings are written only when non-empty, so an empty string and a missing
            // value both leave the column at the row default.
            if (!string.IsNullOrEmpty(str.odpol_dny))
                r["odpol_dny"] = str.odpol_dny;

            Cas_na_min.GetCas(str.nocni_od, out hod, out min);
            r["nocni_od"] = str.nocni_od;
            r["nocni_od_hod"] = hod;
            r["nocni_od_min"] = min;
            if (!string.IsNullOrEmpty(str.nocni_dny))
                r["nocni_dny"] = str.nocni_dny;

			// The two meal thresholds get only _hod and _min columns; CreateTDataTable defines no
			// combined stravne1_po or stravne2_po column. A missing value makes both parts DBNull.
			if(str.stravne1_po != null)
			{
				Cas_na_min.GetCas(str.stravne1_po.Value, out hod, out min);
				r["stravne1_po_hod"] = hod;
				r["stravne1_po_min"] = min;
			}
			else
			{
				r["stravne1_po_hod"] = DBNull.Value; 
				r["stravne1_po_min"] = DBNull.Value;
			}

			if(str.stravne2_po != null)
			{
				Cas_na_min.GetCas(str.stravne2_po.Value, out hod, out min);
				r["stravne2_po_hod"] = hod;
				r["stravne2_po_min"] = min;
			}
			else
			{
				r["stravne2_po_hod"] = DBNull.Value;
				r["stravne2_po_min"] = DBNull.Value;
			}

			// prislsmeny is copied as the number DbSelect read, with 0 standing in for NULL.
			r["prislsmeny"] = str.prislsmeny;
			// Numeric flags become booleans by comparing with 1, so 0, 2 or any other value gives
			// false.
			r["nar_odpol"] = str.nar_odpol == 1;
			// The two entitlement deduction times follow the ranni_od pattern: GetCas parts plus
			// the stored total as it is.
			Cas_na_min.GetCas(str.nar_odpol_odpr, out hod, out min);
			r["nar_odpol_odpr_hod"] = hod;
			r["nar_odpol_odpr_min"] = min;
			r["nar_odpol_odpr"] = str.nar_odpol_odpr;
			r["nar_nocni"] = str.nar_nocni == 1;
			Cas_na_min.GetCas(str.nar_nocni_odpr, out hod, out min);
			r["nar_nocni_odpr_hod"] = hod;
			r["nar_nocni_odpr_min"] = min;
			r["nar_nocni_odpr"] = str.nar_nocni_odpr;
			// nar_svat stays numeric; NarSvatekText maps its values 0 to 3 to texts.
			r["nar_svat"] = str.nar_svat;
			r["nar_sobota"] = str.nar_sobota == 1;
			r["nar_nedele"] = str.nar_nedele == 1;
			r["prescas"] = str.prescas;
            // aut_svatek is nullable, and GetValueOrDefault turns a missing value into 0 and so
            // into false. The same holds for fond_exp, gen_cast_dne, aut_gen_ne and schval_ne
            // below.
            var auto = str.aut_svatek.GetValueOrDefault() == 1;
            r["aut_svatek"] = auto;

            // The meal code and price pairs are each written only when present, so a model without
            // them keeps the row defaults.
            if (str.kod_stravneho != null)
                r["kod_stravneho"] = str.kod_stravneho;
            if (str.cena_stravneho != null)
                r["cena_stravneho"] = str.cena_stravneho;
            if (str.kod_strav_prisp != null)
                r["kod_strav_prisp"] = str.kod_strav_prisp;
            if (str.cena_strav_prisp != null)
                r["cena_strav_prisp"] = str.cena_strav_prisp;
			
			// The payout period fields are nullable and are written only when set.
			if(str.pr_poc_obd!=null)
				r["pr_poc_obd"] = str.pr_poc_obd;
			
			if(str.pr_mes_od!=null)
				r["pr_mes_od"] = str.pr_mes_od;

            var tmp = (str.fond_exp.GetValueOrDefault() == 1);
            r["fond_exp"] = tmp;
			var priznak = (str.gen_cast_dne.GetValueOrDefault() == 1);
			r["gen_cast_dne"] = priznak;
			r["aut_gen_ne"] = (str.aut_gen_ne.GetValueOrDefault() == 1);
			r["schval_ne"] = (str.schval_ne.GetValueOrDefault() == 1);

			// gen_kod comes from a two-argument GetInt32 read and is nullable. The lifted
			// comparison null > 0 is false, so null, zero and negative codes all leave the column
			// unset.
			if(str.gen_kod > 0)	// tento sloupec pripadne negenerovat, pokud je hodnota 0
				r["gen_kod"] = str.gen_kod;

			// The working-fund settings are copied only when present.
			if(null!=str.pf_jiny)
                r["pf_jiny"] = str.pf_jiny;
			if(null!=str.pf_jednotka)
                r["pf_jednotka"] = str.pf_jednotka;
			if(null!=str.pf_delka)
                r["pf_delka"] = str.pf_delka;
			if(null!=str.pf_start_datum)
                r["pf_start_datum"] = str.pf_start_datum;
			
			// pr_jednotka is written only when non-empty; Pr_jednotka below turns "m" and "t" into
			// display texts.
			if(!String.IsNullOrEmpty(str.pr_jednotka)) 
				r["pr_jednotka"] = str.pr_jednotka;

			if(null!=str.pr_start_datum)
				r["pr_start_datum"] = str.pr_start_datum;

			if(null!=str.pr_delka)
				r["pr_delka"] = str.pr_delka;

			// Both unpaid limits are nullable and are copied only when set.
			if(str.pr_nepl_limit != null)
				r["pr_nepl_limit"] = str.pr_nepl_limit;

			if(str.pr_nepl_limit_v != null)
				r["pr_nepl_limit_v"] = str.pr_nepl_limit_v;

			// Missing payout and short-week flags count as false through GetValueOrDefault, and
			// only a stored 1 counts as true.
			r["pr_odecet_propl"] = (str.pr_odecet_propl.GetValueOrDefault() == 1);
			r["pr_nabizet_vse"]  = (str.pr_nabizet_vse.GetValueOrDefault() == 1);
            r["zkr_uv_tyden"]  = (str.zkr_uv_tyden.GetValueOrDefault() == 1);

			// ppd_od and ppd_do follow the kon_smeny pattern: a null value gives DBNull in all
			// three columns, otherwise the parts and the rebuilt total are written.
			if(str.ppd_od!=null)
			{
				Cas_na_min.GetCas(str.ppd_od.Value, out hod, out min);
				r["ppd_od_hod"]=hod;
				r["ppd_od_min"]=min;
				r["ppd_od"]=hod*60+min;
			}
			else
			{
				r["ppd_od_hod"]=DBNull.Value;
				r["ppd_od_min"]=DBNull.Value;
				r["ppd_od"]=DBNull.Value;
			}
			// Same handling for the end of the ppd range.
			if(str.ppd_do!=null)
			{
				Cas_na_min.GetCas(str.ppd_do.Value, out hod, out min);
				r["ppd_do_hod"]=hod;
				r["ppd_do_min"]=min;
				r["ppd_do"]=hod*60+min;
			}
			else
			{
				r["ppd_do_hod"]=DBNull.Value;
				r["ppd_do_min"]=DBNull.Value;
				r["ppd_do"]=DBNull.Value;
			}

			// slc_neorez and riziko are Int16 in the record, but CreateTDataTable declares their
			// columns as Boolean.
			r["slc_neorez"]=str.slc_neorez;
			r["riziko"]=str.riziko;

            // mim_premie keeps its null through DbSelect and is written only when present.
            if (str.mim_premie != null)
				r["mim_premie"]=str.mim_premie;

            // ext_terminal and nestruktur_data are written only when non-empty.
            if (!String.IsNullOrEmpty(str.ext_terminal))
			    r["ext_terminal"] = str.ext_terminal;
            if (!String.IsNullOrEmpty(str.nestruktur_data))
                r["nestruktur_data"] = str.nestruktur_data;

			// nove
            if (str.gen_odpr_doby != null)
                r["gen_odpr_doby"] = str.gen_odpr_doby;

			// The rounding settings are nullable and are copied only when set.
			if(str.prichod_zaokr!=null)
				r["prichod_zaokr"]=str.prichod_zaokr;
			
			if(str.odchod_zaokr!=null)
				r["odchod_zaokr"]=str.odchod_zaokr;

            // def_model becomes true only for 1. DbSelect reads it with a default of 0, so a
            // missing value counts as not the default model. After this step, cely_nazev is built
            // from the row's own cislo and nazev values.
            var tmp2 = str.def_model == 1;
            r["def_model"] = tmp2;

			// cely nazev
			r["cely_nazev"] = r["cislo"].ToString().Trim() + "-" + r["nazev"].ToString().Trim();
		}

		/// <summary>
		/// Select podle obdobi a id, pripadne impl_model=true pro defaultni dchmodel
		/// </summary>
		/// <param name="obdobi"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static List<Str_DchModelPd> DbSelect(DateTime obdobi, int? id, bool impl_model)
		{
			// Returns the records for a period. The table is chosen by whether dch_modely_zal has
			// rows dated obdobi. id narrows the result to one model, and only when id is null does
			// impl_model narrow it to models with def_model=1. Both the period's row count and the
			// final list are cached, so a repeat call with the same WHERE text runs no SQL until a
			// write method clears by CachePrefix.
			List<Str_DchModelPd> list = new List<Str_DchModelPd>();

			string where = "";
			string tab = "";
			int pocet = 0;
			// The count key is CachePrefix + "_pocet_" + the period literal, so it has a doubled
			// underscore after the prefix. A cached count is reused without looking at the table
			// again.
			object pocetCache = CacheInfo.GetItemFromCache(CachePrefix + "_pocet_" + SqlPrikaz.ValueToString(obdobi));
			if (pocetCache != null)
			{
				pocet = Convert.ToInt32(pocetCache);
			}
			else
			{
				// The count is read through ExecuteScalarInt16 with 0 as the fallback. It is
				// cached even when it is 0, so a period without backups keeps reading the live
				// table until the cache is cleared.
				pocet = SqlPrikaz.ExecuteScalarInt16("select count(*) from dch_modely_zal where datum=" + SqlPrikaz.ValueToString(obdobi), 0);
				CacheInfo.AddItemToCache(CachePrefix + "_pocet_" + SqlPrikaz.ValueToString(obdobi), pocet);
			}

			// Example: for a period with backup rows, id 5 gives the WHERE text " datum=<period
			// literal> and  id=5" against dch_modely_zal; for a period without them, it gives "
			// id=5" against dch_modely.
			if(pocet>0)
			{
				// pouzij zalohovaci tabulku
				tab = "dch_modely_zal";
				where = " datum=" + SqlPrikaz.ValueToString(obdobi);
			}
			else
			{
				// pouzij skutecnou tabulku
				tab = "dch_modely";
			}

			// A non-null id takes precedence, and impl_model is then not looked at. With id null
			// and impl_model false on the live table, the WHERE text stays empty and the whole
			// table is read.
			if(id != null)
			{
				if(!String.IsNullOrEmpty(where)) where+=" and ";
				where = where + " id=" + SqlPrikaz.ValueToString(id);
			}
            else if (impl_model)
            {
                if (!String.IsNullOrEmpty(where))
                    where += " and ";
                where += " def_model=1";
            }

			// The list key is CachePrefix + the WHERE text, so live-table keys carry no period.
			// Every period without backups shares the bare CachePrefix key for its full list, and
			// " id=5" for one model. Backup-table keys differ because they contain the datum
			// condition.
			object polozka = CacheInfo.GetItemFromCache(CachePrefix + where);

			if(polozka!=null)
			{
				list = (List<Str_DchModelPd>)polozka;
			}
			else
			{
                // The column order of this SELECT fixes the ordinals read below. A column inserted
                // here shifts every later ordinal, so each reader call after it must change too.
                string sql = "select id,cislo,nazev,zac_smeny,kon_smeny,pres_delka,pres_inter,pres_ic,ranni_od,odpol_od,nocni_od,  prislsmeny, nar_odpol, nar_nocni, nar_svat, nar_sobota, nar_nedele, prescas, aut_svatek,stravne1_po, stravne2_po,  kod_stravneho, cena_stravneho, pr_poc_obd,pr_mes_od, pr_nepl_limit, pr_nepl_limit_v, pr_odecet_propl, pr_nabizet_vse, fond_exp, gen_cast_dne, aut_gen_ne,schval_ne, gen_kod, pf_jiny, pf_jednotka, pf_delka, pf_start_datum, def_model, pres_inter1, pr_jednotka,  pr_start_datum, pr_delka,nar_odpol_odpr, nar_nocni_odpr, kod_strav_prisp, cena_strav_prisp, ppd_od, ppd_do, slc_neorez, pres_delka1,  zkr_uv_tyden, riziko, mim_premie, odpol_dny, nocni_dny, ext_terminal, nestruktur_data, gen_odpr_doby, prichod_zaokr, odchod_zaokr  from " + tab;

				// The WHERE clause is added only when there is a condition, so the full live-table
				// read has none.
				if(!String.IsNullOrEmpty(where))
					sql = sql + " where " + where;

				// The using block disposes the reader even when a read throws; the explicit Close
				// runs only after the last row.
				using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
				{
					while (reader.Read())
					{
						// Each record starts from default(Str_DchModelPd) and is filled field by
						// field. Reads with a third argument put that value in place of NULL.
						// Two-argument numeric reads give nullable values, which _vlozRadky tests
						// before use.
						Str_DchModelPd record = default(Str_DchModelPd);

						// Ordinal 0 is id and ordinal 1 is cislo; both fall back to 0 for NULL,
						// and that 0 then reaches cely_nazev as "0-".
						record.id=GetNullOrData.GetInt32(reader, 0, 0);
						record.cislo=GetNullOrData.GetInt32(reader, 1, 0);
						record.nazev = GetNullOrData.GetString(reader, 2);
						record.zac_smeny = GetNullOrData.GetInt32(reader, 3);
						record.kon_smeny = GetNullOrData.GetInt32(reader, 4);
						record.pres_delka = GetNullOrData.GetInt32(reader, 5, 0);
						record.pres_inter = GetNullOrData.GetInt32(reader, 6, 0);
						record.pres_ic = GetNullOrData.GetString(reader, 7);
						record.ranni_od = GetNullOrData.GetInt32(reader, 8, 0);
						record.odpol_od = GetNullOrData.GetInt32(reader, 9, 0);
						record.nocni_od = GetNullOrData.GetInt32(reader, 10, 0);
						record.prislsmeny = GetNullOrData.GetInt32(reader, 11, 0);
						record.nar_odpol = GetNullOrData.GetInt16(reader, 12, 0);
						record.nar_nocni = GetNullOrData.GetInt16(reader, 13, 0);
						record.nar_svat = GetNullOrData.GetInt16(reader, 14, 0);
						record.nar_sobota = GetNullOrData.GetInt16(reader, 15, 0);
						record.nar_nedele = GetNullOrData.GetInt16(reader, 16, 0);
						record.prescas = GetNullOrData.GetInt32(reader, 17, 0);
						record.aut_svatek = GetNullOrData.GetInt32(reader, 18);
						record.stravne1_po = GetNullOrData.GetInt32(reader, 19);
						record.stravne2_po = GetNullOrData.GetInt32(reader, 20);
						record.kod_stravneho = GetNullOrData.GetInt32(reader, 21);
						record.cena_stravneho = GetNullOrData.GetDecimal(reader, 22);
						record.pr_poc_obd = GetNullOrData.GetInt16(reader, 23);
						record.pr_mes_od = GetNullOrData.GetInt16(reader, 24);
						record.pr_nepl_limit = GetNullOrData.GetInt32(reader, 25);
						record.pr_nepl_limit_v=GetNullOrData.GetInt32(reader, 26);
						record.pr_odecet_propl = GetNullOrData.GetInt32(reader, 27);
						record.pr_nabizet_vse = GetNullOrData.GetInt32(reader, 28);
						record.fond_exp = GetNullOrData.GetInt32(reader, 29);
						record.gen_cast_dne = GetNullOrData.GetInt32(reader, 30);
						record.aut_gen_ne = GetNullOrData.GetInt32(reader, 31);
						record.schval_ne = GetNullOrData.GetInt32(reader, 32);
						record.gen_kod = GetNullOrData.GetInt32(reader, 33);
						record.pf_jiny = GetNullOrData.GetInt16(reader, 34);
						record.pf_jednotka = GetNullOrData.GetString(reader, 35);
						record.pf_delka = GetNullOrData.GetInt32(reader, 36);
						record.pf_start_datum = GetNullOrData.GetDateTime(reader, 37);
						record.def_model = GetNullOrData.GetInt32(reader, 38, 0); // 0 je default
						record.pres_inter1 = GetNullOrData.GetInt32(reader, 39, 0);
						// pr_jednotka, the day strings and the terminal texts are read with the
						// extra true argument of GetString.
						record.pr_jednotka = GetNullOrData.GetString(reader, 40, true);
						record.pr_start_datum = GetNullOrData.GetDateTime(reader, 41);
						record.pr_delka = GetNullOrData.GetInt32(reader, 42, 0);
						record.nar_odpol_odpr = GetNullOrData.GetInt32(reader, 43, 0);
						record.nar_nocni_odpr = GetNullOrData.GetInt32(reader, 44, 0);
						record.kod_strav_prisp = GetNullOrData.GetInt32(reader, 45);
						record.cena_strav_prisp = GetNullOrData.GetDecimal(reader, 46);
						record.ppd_od = GetNullOrData.GetInt16(reader, 47);
						record.ppd_do = GetNullOrData.GetInt16(reader, 48);
						record.slc_neorez = GetNullOrData.GetInt16(reader, 49, 0);
						record.pres_delka1 = GetNullOrData.GetInt16(reader, 50, 0);
						record.zkr_uv_tyden = (int)GetNullOrData.GetInt16(reader, 51, 0);
						record.riziko = GetNullOrData.GetInt16(reader, 52, 0);
                        // mim_premie is read as a nullable Int16 and widened to int?, with null
                        // kept as null.
                        var tmp0 = GetNullOrData.GetInt16(reader, 53);
                        record.mim_premie = tmp0 == null ? (int?)null : (int)tmp0.Value;
						record.odpol_dny = GetNullOrData.GetString(reader, 54, true);
						record.nocni_dny = GetNullOrData.GetString(reader, 55, true);
						record.ext_terminal = GetNullOrData.GetString(reader, 56, true);
						record.nestruktur_data = GetNullOrData.GetString(reader, 57, true);
						record.gen_odpr_doby = GetNullOrData.GetInt32(reader, 58);
						record.prichod_zaokr = GetNullOrData.GetInt32(reader, 59);
						record.odchod_zaokr = GetNullOrData.GetInt32(reader, 60);
						list.Add(record);
						}
					// Reached after the last row; the using block still disposes the reader
					// afterwards.
					reader.Close();
				}
				
				// Even an empty list is cached, so a query that found nothing keeps returning the
				// empty list until a write method clears the cache.
				CacheInfo.AddItemToCache(CachePrefix + where, list);
			}

			return list;
		}

        /// <summary>
		/// Funkce zjistuje jestli je model pouzity v nejakem ciselniku.
		/// </summary>
		/// <param name="id">ID editovaneho modelu</param>
		/// <returns>true-je pouzit,false-neni pouzit</returns>
		public static bool JePouzit(int id)
		{
			// Checks four tables by model_pd and then the backup rows of dch_modely_zal by id,
			// returning true at the first non-zero count. Each check is one COUNT query, so an
			// unused model costs all five.
			int pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from prac_pom where model_pd=" + SqlPrikaz.ValueToString(id.ToString()), 0);
			if(pocet>0)
				return true;
			pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from pom_zal where model_pd=" + SqlPrikaz.ValueToString(id.ToString()), 0);
			if(pocet>0)
				return true;
			pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from pracovnici where model_pd=" + SqlPrikaz.ValueToString(id.ToString()), 0);
			if(pocet>0)
				return true;

			pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from prac_zal where model_pd=" + SqlPrikaz.ValueToString(id.ToString()), 0);
			if(pocet>0)
				return true;
            // A model that appears in any period backup counts as used even when no other table
            // points to it; DbDelete leaves such backup rows in place.
            pocet = SqlPrikaz.ExecuteScalarInt32("select count(*) from dch_modely_zal where id=" + SqlPrikaz.ValueToString(id), 0);
			if(pocet>0)
				return true;
			return false;
		}

		/// <summary>
		/// Vraci data datove tabulky pro comboboxy. Vraci z aktualniho obdobi
		/// </summary>
		/// <returns></returns>
		public static DataTable DbSelect(int id)
		{
			// Same rows as Select(int), returned as DataTable, from the current attendance period
			// and possibly from the cache.
			DataTable tab = CreateTDataTable();
			foreach (Str_DchModelPd rec in DbSelect(Globals.AktObdobiDochazka, id, false))
                _vlozRadky(rec, tab);

			return tab;
		}

		/// <summary>
		/// Vraci data datove tabulky pro comboboxy. Vraci z aktualniho obdobi
		/// </summary>
		/// <returns></returns>
		public static DataTable DbSelect()
		{
			// Every model of the current attendance period as a DataTable, built the same way as
			// Select().
			DataTable tab = CreateTDataTable();
			foreach (Str_DchModelPd rec in DbSelect(Globals.AktObdobiDochazka, null, false))
				_vlozRadky(rec, tab);


			return tab;
		}

		/// <summary>
		/// Vraci data datove tabulky pro comboboxy. Vrati model z pripadneho defaultniho modelu + jeden prazdny
		/// </summary>
		/// <param name="prazdny_radek"></param>
		/// <returns></returns>
		public static DataTable DbSelect(bool prazdny_radek)
		{
			// Starts from the full current list and puts one extra row at the top that stands for
			// the default model.
			DataTable tab = DbSelect();

			// The default model is looked up with impl_model true and Globals.AktObdobi as the
			// period, while the list above uses Globals.AktObdobiDochazka. If no row has
			// def_model=1, the result is empty and Rows[0] throws.
			TDataTable defaultni = Select(Globals.AktObdobi, null, true);

			// Only nazev, cely_nazev and id are set. Both names get " [i]" appended, so a default
			// cely_nazev "12-ABC" shows as "12-ABC [i]".
			DataRow newRow = tab.NewRow();
			newRow["nazev"] = defaultni.Rows[0]["nazev"] + " [i]";
			newRow["cely_nazev"] = defaultni.Rows[0]["cely_nazev"] + " [i]";
            // id -1 marks this inserted row, and InsertAt with position 0 places it before every
            // model row.
            newRow["id"] = -1;
			tab.Rows.InsertAt(newRow, 0);

			return tab;
		}

		#endregion

		#region update a insert

		/// <summary>
		/// Overwrites the live dch_modely row whose id is original_id. Hour and minute pairs are
		/// joined into minute totals, booleans become 0 or 1, and the statement runs with named
		/// parameters. dch_modely_zal is not touched, so periods that already have backups keep
		/// returning their stored values through DbSelect. As a DataObjectMethod, this method has
		/// its parameters matched by name to the fields of a data source control.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Update, false)]
		public static void DbUpdate(
			short cislo,
			string nazev,


			//pracovni doba
			short zac_smeny_hod,
			short zac_smeny_min,
			short kon_smeny_hod,
			short kon_smeny_min,
			short pres_delka_hod,
			short pres_delka_min,
			short pres_delka1_hod,
			short pres_delka1_min,
			short pres_inter_hod,
			short pres_inter_min,
			short pres_inter1_hod,
			short pres_inter1_min,
			string pres_ic,
			short ranni_od_hod,
			short ranni_od_min,
			short odpol_od_hod,
			short odpol_od_min,
			string odpol_dny,
			short nocni_od_hod,
			short nocni_od_min,
			string nocni_dny,

			short prislsmeny,


			//narok
			short nar_odpol,
			int nar_odpol_odpr_hod,
			int nar_odpol_odpr_min,
			short nar_nocni,
			int nar_nocni_odpr_hod,
			int nar_nocni_odpr_min,
			short nar_svat,
			short nar_sobota,
			short nar_nedele,
			short prescas,
			bool aut_svatek,

			short stravne1_po_hod,
			short stravne1_po_min,
			short stravne2_po_hod,
			short stravne2_po_min,
			int? kod_stravneho,
			decimal? cena_stravneho,
			int? kod_strav_prisp,
			decimal? cena_strav_prisp,

			//priprava na proplaceni
			short? pr_poc_obd,
			short? pr_mes_od,
			int? pr_nepl_limit,
			int? pr_nepl_limit_v,
            bool pr_odecet_propl, 
            bool pr_nabizet_vse,
            bool zkr_uv_tyden,


			//pracovni pomery
            short ?ppd_od_hod,
            short ?ppd_od_min,
            short ?ppd_do_hod,
            short ?ppd_do_min,
			string pr_jednotka,
			DateTime? pr_start_datum,
			int? pr_delka,

			//generovani
			bool fond_exp,
			bool gen_cast_dne,
			bool aut_gen_ne,
			bool schval_ne,
			int? gen_kod,

			//pracovni fond
			short? pf_jiny,
			string pf_jednotka,
			int? pf_delka,
			DateTime? pf_start_datum,

			//nove
			short slc_neorez,
            short riziko,
            int? mim_premie, 
            string ext_terminal, 
            string nestruktur_data,
            int? gen_odpr_doby,
			int? prichod_zaokr,
			int? odchod_zaokr,
			bool def_model, 
			int original_id
            )
		{
			// potrebne uravnat nazev pro db
			nazev = Security.InputChecker.Text(nazev, 20, "nazev");//obsahuje i kontrolu jestli neni nazev "kos"

			//prevod a vypocty casu
			int zac_smeny = zac_smeny_hod*60 + zac_smeny_min;
			// Each total is hours*60 + minutes: 7 and 30 give 450. Minutes above 59 simply carry,
			// so 7 and 90 give 510, the same as 8 and 30.
			int kon_smeny = kon_smeny_hod*60 + kon_smeny_min;
			int pres_delka = pres_delka_hod*60 + pres_delka_min;
			int pres_delka1 = pres_delka1_hod*60 + pres_delka1_min;
			int pres_inter = pres_inter_hod*60 + pres_inter_min;
			int pres_inter1 = pres_inter1_hod*60 + pres_inter1_min;
			int ranni_od = ranni_od_hod*60 + ranni_od_min;
			int odpol_od = odpol_od_hod*60 + odpol_od_min;
			int nar_odpol_odpr = nar_odpol_odpr_hod*60 + nar_odpol_odpr_min;
			int nar_nocni_odpr = nar_nocni_odpr_hod*60 + nar_nocni_odpr_min;
			int nocni_od = nocni_od_hod*60 + nocni_od_min;
			int stravne1_po = stravne1_po_hod*60 + stravne1_po_min;
			int stravne2_po = stravne2_po_hod*60 + stravne2_po_min;

			// ppd_od stays null only when both parts are null. Hours alone give hours*60 (8 gives
			// 480), minutes alone give the minutes (15 gives 15), and both give the sum (8 and 15
			// give 495).
			int? ppd_od = null;
			if(null!=ppd_od_hod)
				ppd_od = ppd_od_hod*60;
			if(null!=ppd_od_min)
				ppd_od = ppd_od==null?(int?)ppd_od_min:(ppd_od + (int)ppd_od_min);

			int? ppd_do = null;
			if(null!=ppd_do_hod)
				ppd_do = ppd_do_hod*60;
			if(null!=ppd_do_min)
				ppd_do = ppd_do==null?(int?)ppd_do_min:(ppd_do + (int)ppd_do_min);

			// A length of 0 is stored as NULL, and null stays null.
			if(pr_delka==0)
				pr_delka=null;

			// Making this model the default first clears the flag on every row of dch_modely, so
			// the update below leaves it as the only flagged model. With def_model false, other
			// rows keep their flag. The two statements are separate ExecuteNonQuery calls.
			if (def_model)
				SqlPrikaz.ExecuteNonQuery("update dch_modely set def_model=0");

			// Booleans are stored as 0 or 1, matching the == 1 tests in _vlozRadky, so a flag
			// saved true reads back true.
			short iDefaultni_model = (def_model ? (short)1 : (short)0);
			short aut_svatek1 = aut_svatek ? (short)1 : (short)0;
			short fond_exp1 = fond_exp ? (short)1 : (short)0;
			short gen_cast_dne1 = gen_cast_dne ? (short)1 : (short)0;
			short aut_gen_ne1 = aut_gen_ne ? (short)1 : (short)0;
			short schval_ne1 = schval_ne ? (short)1 : (short)0;
			int pr_odecet_propl1 = (int)(pr_odecet_propl ? 1 : 0);
			int pr_nabizet_vse1 = (int)(pr_nabizet_vse ? 1 : 0);
            int zkr_uv_tyden1 = (int)(zkr_uv_tyden ? 1 : 0);

			// Each @name here needs a VelmeZo entry with that name in the list below, including
			// id, which carries original_id.
			string sql = "update dch_modely set cislo=@cislo,nazev=@nazev,zac_smeny=@zac_smeny,kon_smeny=@kon_smeny,pres_delka=@pres_delka,pres_delka1=@pres_delka1,pres_inter=@pres_inter,pres_inter1=@pres_inter1,pres_ic=@pres_ic,ranni_od=@ranni_od,odpol_od=@odpol_od,nocni_od=@nocni_od,prislsmeny=@prislsmeny,nar_odpol=@nar_odpol,nar_odpol_odpr=@nar_odpol_odpr, odpol_dny=@odpol_dny,nar_nocni=@nar_nocni,nar_nocni_odpr=@nar_nocni_odpr, nocni_dny=@nocni_dny,nar_svat=@nar_svat,nar_sobota=@nar_sobota,nar_nedele=@nar_nedele,prescas=@prescas,aut_svatek=@aut_svatek,stravne1_po=@stravne1_po,stravne2_po=@stravne2_po,kod_stravneho=@kod_stravneho,cena_stravneho=@cena_stravneho,kod_strav_prisp=@kod_strav_prisp, cena_strav_prisp=@cena_strav_prisp, pr_poc_obd=@pr_poc_obd,pr_mes_od=@pr_mes_od,pr_jednotka=@pr_jednotka,pr_start_datum=@pr_start_datum,pr_delka=@pr_delka,pr_nepl_limit=@pr_nepl_limit,pr_nepl_limit_v=@pr_nepl_limit_v, pr_odecet_propl=@pr_odecet_propl, pr_nabizet_vse=@pr_nabizet_vse, zkr_uv_tyden=@zkr_uv_tyden, fond_exp=@fond_exp,ppd_od=@ppd_od,ppd_do=@ppd_do,aut_gen_ne=@aut_gen_ne,schval_ne=@schval_ne,def_model=@def_model,gen_cast_dne=@gen_cast_dne,gen_kod=@gen_kod,pf_jiny=@pf_jiny,pf_jednotka=@pf_jednotka,pf_delka=@pf_delka,pf_start_datum=@pf_start_datum,slc_neorez=@slc_neorez, riziko=@riziko, mim_premie=@mim_premie,ext_terminal=@ext_terminal, nestruktur_data=@nestruktur_data, gen_odpr_doby=@gen_odpr_doby, prichod_zaokr=@prichod_zaokr, odchod_zaokr=@odchod_zaokr  where id=@id";
			// Each VelmeZo pairs a parameter name from the statement with a DbType and the
			// converted value. ext_terminal and nestruktur_data go through Left with 15 and 20.
			SqlPrikaz.ExecuteNonQuery(sql, true, new ParametryPrikazu {
				new VelmeZo("cislo", DbType.Int32, cislo),
				new VelmeZo("nazev", DbType.String, nazev),
				new VelmeZo("zac_smeny", DbType.Int32, zac_smeny),
				new VelmeZo("kon_smeny", DbType.Int32, kon_smeny),
				new VelmeZo("pres_delka", DbType.Int32, pres_delka),
				new VelmeZo("pres_delka1", DbType.Int32, pres_delka1),
				new VelmeZo("pres_inter", DbType.Int32, pres_inter),
				new VelmeZo("pres_inter1", DbType.Int32, pres_inter1),
				new VelmeZo("pres_ic", DbType.String, pres_ic),
				new VelmeZo("ranni_od", DbType.Int32, ranni_od),
				new VelmeZo("odpol_od", DbType.Int32, odpol_od),
				new VelmeZo("nocni_od", DbType.Int32, nocni_od),
				new VelmeZo("prislsmeny", DbType.Int16, prislsmeny),
				new VelmeZo("nar_odpol", DbType.Int16, nar_odpol),
				new VelmeZo("nar_odpol_odpr", DbType.Int32, nar_odpol_odpr),
				new VelmeZo("odpol_dny", DbType.String, odpol_dny),
				new VelmeZo("nar_nocni", DbType.Int16, nar_nocni),
				new VelmeZo("nar_nocni_odpr", DbType.Int32, nar_nocni_odpr),
				new VelmeZo("nocni_dny", DbType.String, nocni_dny),
				new VelmeZo("nar_svat", DbType.Int16, nar_svat),
				new VelmeZo("nar_sobota", DbType.Int16, nar_sobota),
				new VelmeZo("nar_nedele", DbType.Int16, nar_nedele),
				new VelmeZo("prescas", DbType.Int16, prescas),
				new VelmeZo("aut_svatek", DbType.Int16, aut_svatek1),
				new VelmeZo("stravne1_po", DbType.Int32, stravne1_po),
				new VelmeZo("stravne2_po", DbType.Int32, stravne2_po),

                new VelmeZo("kod_stravneho", DbType.Int32, kod_stravneho),
				new VelmeZo("cena_stravneho", DbType.Decimal, cena_stravneho),
				new VelmeZo("kod_strav_prisp", DbType.Int16, kod_strav_prisp),
				new VelmeZo("cena_strav_prisp", DbType.Decimal, cena_strav_prisp),

				new VelmeZo("pr_poc_obd", DbType.Int16, pr_poc_obd),
				new VelmeZo("pr_mes_od", DbType.Int16, pr_mes_od),

				new VelmeZo("pr_jednotka", DbType.String, pr_jednotka),
				new VelmeZo("pr_start_datum", DbType.Date, pr_start_datum),
				new VelmeZo("pr_delka", DbType.Int32, pr_delka),
				new VelmeZo("pr_nepl_limit", DbType.Int32, pr_nepl_limit),
				new VelmeZo("pr_nepl_limit_v", DbType.Int32, pr_nepl_limit_v),
				new VelmeZo("pr_odecet_propl", DbType.Int32, pr_odecet_propl1),
                new VelmeZo("pr_nabizet_vse", DbType.Int32, pr_nabizet_vse1),
                new VelmeZo("zkr_uv_tyden", DbType.Int32, zkr_uv_tyden1),

				new VelmeZo("fond_exp", DbType.Int16, fond_exp1),
				new VelmeZo("aut_gen_ne", DbType.Int16, aut_gen_ne1),
				new VelmeZo("schval_ne", DbType.Int16, schval_ne1),
				new VelmeZo("def_model", DbType.Int16, iDefaultni_model),
				new VelmeZo("gen_cast_dne", DbType.Int16, gen_cast_dne1),

				new VelmeZo("gen_kod", DbType.Int32, gen_kod),

				new VelmeZo("pf_jiny", DbType.Int16, pf_jiny),
				new VelmeZo("pf_jednotka", DbType.String, pf_jednotka),
				new VelmeZo("pf_delka", DbType.Int32, pf_delka),
				new VelmeZo("pf_start_datum", DbType.Date, pf_start_datum),

				new VelmeZo("ppd_od", DbType.Int16, ppd_od),
				new VelmeZo("ppd_do", DbType.Int16, ppd_do),

                new VelmeZo("slc_neorez", DbType.Int16, slc_neorez),
                new VelmeZo("riziko", DbType.Int16, riziko),
                new VelmeZo("mim_premie", DbType.Int16, mim_premie),
                new VelmeZo("ext_terminal", DbType.String, ext_terminal.Left(15)),
                new VelmeZo("nestruktur_data", DbType.String, nestruktur_data.Left(20)),
                new VelmeZo("gen_odpr_doby", DbType.Int32, gen_odpr_doby),

				new VelmeZo("prichod_zaokr",DbType.Int32,prichod_zaokr),
				new VelmeZo("odchod_zaokr",DbType.Int32,odchod_zaokr),

				new VelmeZo("id",DbType.Int32,original_id)
				});

			// Clears by CachePrefix, the start shared by the cached lists and the cached period
			// counts that DbSelect relies on.
			CacheInfo.RemoveItemStartWithFromCache(CachePrefix);
		}

		/// <summary>
		/// Adds a model to the live dch_modely table with the same conversions as DbUpdate. Hour
		/// and minute pairs become minute totals, booleans become 0 or 1, and a zero pr_delka
		/// becomes NULL. When the new model is to be the default, the flag is first cleared on
		/// every existing row.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Insert, false)]
		public static void DbInsert(
			int id,
			short cislo,
			string nazev,

			//pracovni doba
			short zac_smeny_hod,
			short zac_smeny_min,
			short kon_smeny_hod,
			short kon_smeny_min,
			short pres_delka_hod,
			short pres_delka_min,
			short pres_delka1_hod,
			short pres_delka1_min,
			short pres_inter_hod,
			short pres_inter_min,
			short pres_inter1_hod,
			short pres_inter1_min,
			string pres_ic,
			short ranni_od_hod,
			short ranni_od_min,
			short odpol_od_hod,
			short odpol_od_min,
			string odpol_dny,
			short nocni_od_hod,
			short nocni_od_min,
			string nocni_dny,

			short prislsmeny,

			//narok
			short nar_odpol,
			int nar_odpol_odpr_hod,
			int nar_odpol_odpr_min,
			short nar_nocni,
			int nar_nocni_odpr_hod,
			int nar_nocni_odpr_min,
			short nar_svat,
			short nar_sobota,
			short nar_nedele,
			short prescas,
			bool aut_svatek,

			short stravne1_po_hod,
			short stravne1_po_min,
			short stravne2_po_hod,
			short stravne2_po_min,
			int? kod_stravneho,
			decimal? cena_stravneho,
			int? kod_strav_prisp,
			decimal? cena_strav_prisp,

			//priprava na proplaceni
			short? pr_poc_obd,
			short? pr_mes_od,
            int? pr_nepl_limit,
            int? pr_nepl_limit_v,
            bool pr_odecet_propl,
            bool pr_nabizet_vse,
            bool zkr_uv_tyden,

			//pracovni pomery
            short? ppd_od_hod,
            short? ppd_od_min,
            short? ppd_do_hod,
            short? ppd_do_min,
			string pr_jednotka,
			DateTime? pr_start_datum,
			int? pr_delka,

			//generovani
			bool fond_exp,
			bool gen_cast_dne,
			bool aut_gen_ne,
			bool schval_ne,
			int? gen_kod,

			//pracovni fond
			short? pf_jiny,
			string pf_jednotka,
			int? pf_delka,
			DateTime? pf_start_datum,

			//nove
			short slc_neorez,
            short riziko,
            int? mim_premie,
            string ext_terminal, 
            string nestruktur_data,
            int? gen_odpr_doby,
			int? prichod_zaokr,
			int? odchod_zaokr,
			bool def_model
			)
		{
			// potrebne uravnat nazev pro db
			nazev = Security.InputChecker.Text(nazev, 20, "nazev");//obsahuje i kontrolu jestli neni nazev "kos"

			//prevod a vypocty casu
			int zac_smeny = zac_smeny_hod*60 + zac_smeny_min;
			// Totals as in DbUpdate: 22 and 0 give 1320, 0 and 45 give 45.
			int kon_smeny = kon_smeny_hod*60 + kon_smeny_min;
			int pres_delka = pres_delka_hod*60 + pres_delka_min;
			int pres_delka1 = pres_delka1_hod*60 + pres_delka1_min;
			int pres_inter = pres_inter_hod*60 + pres_inter_min;
			int pres_inter1 = pres_inter1_hod*60 + pres_inter1_min;
			int ranni_od = ranni_od_hod*60 + ranni_od_min;
			int odpol_od = odpol_od_hod*60 + odpol_od_min;
			int nar_odpol_odpr = nar_odpol_odpr_hod*60 + nar_odpol_odpr_min;
			int nar_nocni_odpr = nar_nocni_odpr_hod*60 + nar_nocni_odpr_min;
			int nocni_od = nocni_od_hod*60 + nocni_od_min;
			int stravne1_po = stravne1_po_hod*60 + stravne1_po_min;
			int stravne2_po = stravne2_po_hod*60 + stravne2_po_min;

			// Nullable ppd parts are combined as in DbUpdate: the result stays null only when both
			// parts are null.
			int? ppd_od = null;
			if(null!=ppd_od_hod)
				ppd_od = ppd_od_hod*60;
			if(null!=ppd_od_min)
				ppd_od = ppd_od==null?(int?)ppd_od_min:(ppd_od + (int)ppd_od_min);

			int? ppd_do = null;
			if(null!=ppd_do_hod)
				ppd_do = ppd_do_hod*60;
			if(null!=ppd_do_min)
				ppd_do = ppd_do==null?(int?)ppd_do_min:(ppd_do + (int)ppd_do_min);

			// A length of 0 is stored as NULL.
			if(pr_delka==0)
				pr_delka=null;

			// Runs before the insert, so the flag is cleared on existing rows and then set only on
			// the new one.
			if (def_model)
				SqlPrikaz.ExecuteNonQuery("update dch_modely set def_model=0");

			short iDefaultni_model = (def_model ? (short)1 : (short)0);
			short aut_svatek1 = aut_svatek ? (short)1 : (short)0;
			short fond_exp1 = fond_exp ? (short)1 : (short)0;
			short gen_cast_dne1 = gen_cast_dne ? (short)1 : (short)0;
			short aut_gen_ne1 = aut_gen_ne ? (short)1 : (short)0;
			short schval_ne1 = schval_ne ? (short)1 : (short)0;
			int pr_odecet_propl1 = (int)(pr_odecet_propl ? 1 : 0);
			int pr_nabizet_vse1 = (int)(pr_nabizet_vse ? 1 : 0);
			int zkr_uv_tyden1 = (int)(zkr_uv_tyden ? 1 : 0);

            // The VALUES list starts with a {0} slot rather than an @id parameter.
            // InsertWithSerial receives this text together with the table name dch_modely and the
            // column name id, and the parameter list below has no id entry.
            string sql = "insert into dch_modely (id,cislo,nazev,zac_smeny,kon_smeny,pres_delka, pres_delka1, pres_inter, pres_inter1, pres_ic, ranni_od,odpol_od,nocni_od,  prislsmeny, nar_odpol,nar_odpol_odpr, odpol_dny, nar_nocni, nar_nocni_odpr, nocni_dny, nar_svat, nar_sobota, nar_nedele, prescas,aut_svatek,stravne1_po, stravne2_po,kod_stravneho,  cena_stravneho, kod_strav_prisp, cena_strav_prisp, pr_poc_obd,pr_mes_od, pr_jednotka, pr_start_datum, pr_delka, pr_nepl_limit, pr_nepl_limit_v, pr_odecet_propl, pr_nabizet_vse, zkr_uv_tyden, fond_exp, gen_cast_dne, aut_gen_ne, schval_ne,gen_kod,pf_jiny, pf_jednotka,  pf_delka, pf_start_datum, ppd_od, ppd_do,slc_neorez, riziko, mim_premie, ext_terminal, nestruktur_data, gen_odpr_doby, prichod_zaokr, odchod_zaokr, def_model)"
										+ "values ({0},@cislo,@nazev,@zac_smeny,@kon_smeny,@pres_delka,@pres_delka1, @pres_inter, @pres_inter1, @pres_ic, @ranni_od,@odpol_od,@nocni_od,  @prislsmeny, @nar_odpol,@nar_odpol_odpr, @odpol_dny, @nar_nocni, @nar_nocni_odpr, @nocni_dny, @nar_svat, @nar_sobota, @nar_nedele, @prescas,@aut_svatek,@stravne1_po, @stravne2_po,@kod_stravneho,  @cena_stravneho, @kod_strav_prisp, @cena_strav_prisp, @pr_poc_obd,@pr_mes_od, @pr_jednotka, @pr_start_datum, @pr_delka, @pr_nepl_limit, @pr_nepl_limit_v, @pr_odecet_propl, @pr_nabizet_vse, @zkr_uv_tyden, @fond_exp, @gen_cast_dne, @aut_gen_ne, @schval_ne,@gen_kod,@pf_jiny, @pf_jednotka,  @pf_delka, @pf_start_datum,@ppd_od, @ppd_do,@slc_neorez, @riziko, @mim_premie, @ext_terminal, @nestruktur_data, @gen_odpr_doby, @prichod_zaokr, @odchod_zaokr, @def_model)";
			// Apart from the id slot, each @name in the statement has a matching VelmeZo here.
			SqlPrikaz.InsertWithSerial(sql, "dch_modely", "id", true, new ParametryPrikazu {
				new VelmeZo("cislo", DbType.Int16, cislo),
				new VelmeZo("nazev", DbType.String, nazev),
				new VelmeZo("zac_smeny", DbType.Int32, zac_smeny),
				new VelmeZo("kon_smeny", DbType.Int32, kon_smeny),
				new VelmeZo("pres_delka", DbType.Int32, pres_delka),
				new VelmeZo("pres_delka1", DbType.Int32, pres_delka1),
				new VelmeZo("pres_inter", DbType.Int32, pres_inter),
				new VelmeZo("pres_inter1", DbType.Int32, pres_inter1),
				new VelmeZo("pres_ic", DbType.String, pres_ic),
				new VelmeZo("ranni_od", DbType.Int32, ranni_od),
				new VelmeZo("odpol_od", DbType.Int32, odpol_od),
				new VelmeZo("nocni_od", DbType.Int32, nocni_od),
				new VelmeZo("prislsmeny", DbType.Int16, prislsmeny),

				new VelmeZo("nar_odpol", DbType.Int16, nar_odpol),
				new VelmeZo("odpol_dny", DbType.String, odpol_dny),
				new VelmeZo("nar_odpol_odpr", DbType.Int32, nar_odpol_odpr),
				new VelmeZo("nar_nocni", DbType.Int16, nar_nocni),
				new VelmeZo("nocni_dny", DbType.String, nocni_dny),
				new VelmeZo("nar_nocni_odpr", DbType.Int32, nar_nocni_odpr),
				new VelmeZo("nar_svat", DbType.Int16, nar_svat),
				new VelmeZo("nar_sobota", DbType.Int16, nar_sobota),
				new VelmeZo("nar_nedele", DbType.Int16, nar_nedele),
				new VelmeZo("prescas", DbType.Int16, prescas),
				new VelmeZo("aut_svatek", DbType.Int16, aut_svatek1),

				new VelmeZo("stravne1_po", DbType.Int32, stravne1_po),
				new VelmeZo("stravne2_po", DbType.Int32, stravne2_po),

				new VelmeZo("kod_stravneho", DbType.Int16, kod_stravneho),
				new VelmeZo("cena_stravneho", DbType.Decimal, cena_stravneho),

				new VelmeZo("kod_strav_prisp", DbType.Int16, kod_strav_prisp),
				new VelmeZo("cena_strav_prisp", DbType.Decimal, cena_strav_prisp),

				new VelmeZo("pr_poc_obd", DbType.Int16, pr_poc_obd),
				new VelmeZo("pr_mes_od", DbType.Int16, pr_mes_od),

				new VelmeZo("pr_jednotka", DbType.String, pr_jednotka),
				new VelmeZo("pr_start_datum", DbType.Date, pr_start_datum),
				new VelmeZo("pr_delka", DbType.Int32, pr_delka),
				new VelmeZo("pr_nepl_limit", DbType.Int32, pr_nepl_limit),
				new VelmeZo("pr_nepl_limit_v", DbType.Int32, pr_nepl_limit_v),
				new VelmeZo("pr_odecet_propl", DbType.Int32, pr_odecet_propl1),
                new VelmeZo("pr_nabizet_vse", DbType.Int32, pr_nabizet_vse1),
                new VelmeZo("zkr_uv_tyden", DbType.Int32, zkr_uv_tyden1),

				new VelmeZo("fond_exp", DbType.Int16, fond_exp1),
				new VelmeZo("ppd_od", DbType.Int16, ppd_od),
				new VelmeZo("ppd_do", DbType.Int16, ppd_do),

				new VelmeZo("gen_cast_dne", DbType.Int16, gen_cast_dne1),
				new VelmeZo("aut_gen_ne", DbType.Int16, aut_gen_ne1),
				new VelmeZo("schval_ne", DbType.Int16, schval_ne1),

				new VelmeZo("gen_kod", DbType.Int32, gen_kod),

				new VelmeZo("pf_jiny", DbType.Int32, pf_jiny),
				new VelmeZo("pf_jednotka", DbType.String, pf_jednotka),
				new VelmeZo("pf_delka", DbType.Int32, pf_delka),
				new VelmeZo("pf_start_datum", DbType.Date, pf_start_datum),

				new VelmeZo("slc_neorez", DbType.Int16, slc_neorez),
                new VelmeZo("riziko", DbType.Int16, riziko),
                new VelmeZo("mim_premie", DbType.Int32, mim_premie),
                new VelmeZo("ext_terminal", DbType.String, ext_terminal.Left(15)),
                new VelmeZo("nestruktur_data", DbType.String, nestruktur_data.Left(20)),
                new VelmeZo("gen_odpr_doby", DbType.Int32, gen_odpr_doby),

				new VelmeZo("prichod_zaokr", DbType.Int32, prichod_zaokr),
				new VelmeZo("odchod_zaokr", DbType.Int32, odchod_zaokr),

				new VelmeZo("def_model", DbType.Int16, iDefaultni_model)
				});

			// Clears by CachePrefix so that later DbSelect calls do not reuse a list cached before
			// the insert.
			CacheInfo.RemoveItemStartWithFromCache(CachePrefix);
		}

		/// <summary>
		/// Deletes the live row with this id. Backup rows in dch_modely_zal stay, so periods with
		/// backups still list the model, and JePouzit still reports it as used.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Delete, false)]
		public static void DbDelete(int id)
		{
			SqlPrikaz.ExecuteNonQuery("delete from dch_modely where id=" + id.ToString());

			CacheInfo.RemoveItemStartWithFromCache(CachePrefix);
		}

		/// <summary>
		/// Deletes by original_id through DbDelete(int).
		/// </summary>
		public static void DbDelete(int id, int original_id)
		{
			DbDelete(original_id);
		}
		#endregion

		#region zalohy

		/// <summary>
		/// Removes every backup row dated datum. The cached count for that period is among the
		/// entries cleared by CachePrefix, so DbSelect then counts again and finds no backup rows
		/// for it.
		/// </summary>
		public static void DbDeleteZal(DateTime datum)
		{
			SqlPrikaz.ExecuteNonQuery("delete from dch_modely_zal where datum=" + SqlPrikaz.ValueToString(datum));

			CacheInfo.RemoveItemStartWithFromCache(CachePrefix);
		}

		/// <summary>
		/// Builds the empty table that _vlozRadky fills. Names and types are collected in two
		/// parallel lists and paired by position when passed to TDataTable. An entry added to one
		/// list must therefore go into the other at the same place, or every later column gets the
		/// wrong type.
		/// </summary>
		public static TDataTable CreateTDataTable()
		{
			// parametry vytvareneho sloupce
			ArrayList cNames = new ArrayList();
			// cTypes[i] is the type of the column named cNames[i].
			ArrayList cTypes = new ArrayList();

			cNames.Add("id");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("cislo");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("nazev");
			cTypes.Add(typeof (System.String));

			//pracovni doba
			cNames.Add("zac_smeny");
			// The combined time columns are Int16, while _vlozRadky assigns int totals such as
			// hod*60+min.
			cTypes.Add(typeof (System.Int16));

			cNames.Add("zac_smeny_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("zac_smeny_min");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("kon_smeny");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("kon_smeny_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("kon_smeny_min");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("cely_nazev");
			cTypes.Add(typeof (System.String));

			cNames.Add("pres_delka");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("pres_delka1");
			cTypes.Add(typeof (System.Int16));

            cNames.Add("pres_delka1_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_delka1_min");
            cTypes.Add(typeof(System.Int16));

			cNames.Add("pres_inter");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("pres_inter1");
			cTypes.Add(typeof (System.Int16));

            cNames.Add("pres_delka_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_delka_min");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_inter_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_inter_min");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_inter1_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("pres_inter1_min");
            cTypes.Add(typeof(System.Int16));

			cNames.Add("pres_ic");
			cTypes.Add(typeof (System.String));

			cNames.Add("ranni_od");
			cTypes.Add(typeof (System.Int16));

            cNames.Add("ranni_od_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("ranni_od_min");
            cTypes.Add(typeof(System.Int16));

			cNames.Add("odpol_od");
			cTypes.Add(typeof (System.Int16));

            cNames.Add("odpol_od_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("odpol_od_min");
            cTypes.Add(typeof(System.Int16));

			cNames.Add("odpol_dny");
			cTypes.Add(typeof (System.String));

			cNames.Add("nocni_od");
			cTypes.Add(typeof (System.Int16));

            cNames.Add("nocni_od_hod");
            cTypes.Add(typeof(System.Int16));

            cNames.Add("nocni_od_min");
            cTypes.Add(typeof(System.Int16));

			cNames.Add("nocni_dny");
			cTypes.Add(typeof (System.String));

			// Columns follow no fixed order; _vlozRadky sets them by name.
			cNames.Add("prislsmeny");
			cTypes.Add(typeof (System.Int16));

			//narok

			cNames.Add("nar_odpol");
			// Boolean columns receive the == 1 results from _vlozRadky, while nar_svat and prescas
			// stay Int16.
			cTypes.Add(typeof (System.Boolean));


			cNames.Add("nar_odpol_odpr");
			cTypes.Add(typeof (System.Int32));

            cNames.Add("nar_odpol_odpr_hod");
            cTypes.Add(typeof(System.Int32));

            cNames.Add("nar_odpol_odpr_min");
            cTypes.Add(typeof(System.Int32));

			cNames.Add("nar_nocni");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("nar_nocni_odpr");
			cTypes.Add(typeof (System.Int32));

            cNames.Add("nar_nocni_odpr_hod");
            cTypes.Add(typeof(System.Int32));

            cNames.Add("nar_nocni_odpr_min");
            cTypes.Add(typeof(System.Int32));

			cNames.Add("nar_svat");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("nar_sobota");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("nar_nedele");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("prescas");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("aut_svatek");
			cTypes.Add(typeof (System.Boolean));

			// Only the parts of the meal thresholds are columns; there is no combined meal column.
			cNames.Add("stravne1_po_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("stravne1_po_min");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("stravne2_po_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("stravne2_po_min");
			cTypes.Add(typeof (System.Int16));

			// The ppd columns get DBNull from _vlozRadky when the stored value is null.
			cNames.Add("ppd_od_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("ppd_od_min");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("ppd_od");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("ppd_do_hod");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("ppd_do_min");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("ppd_do");
			cTypes.Add(typeof (System.Int16));

			// Meal codes and prices are nullable in the record and left unset in rows where they
			// are missing.
			cNames.Add("kod_stravneho");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("cena_stravneho");
			cTypes.Add(typeof (System.Decimal));

			cNames.Add("kod_strav_prisp");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("cena_strav_prisp");
			cTypes.Add(typeof (System.Decimal));

			cNames.Add("pr_poc_obd");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("pr_mes_od");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("pr_jednotka");
			cTypes.Add(typeof (System.String));

			cNames.Add("pr_start_datum");
			cTypes.Add(typeof (System.DateTime));

			cNames.Add("pr_delka");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("pr_nepl_limit");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("pr_nepl_limit_v");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("pr_odecet_propl");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("pr_nabizet_vse");
            cTypes.Add(typeof(System.Boolean));

            cNames.Add("zkr_uv_tyden");
            cTypes.Add(typeof(System.Boolean));

			cNames.Add("fond_exp");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("gen_cast_dne");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("aut_gen_ne");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("schval_ne");
			cTypes.Add(typeof (System.Boolean));

			// gen_kod is filled only for codes above 0.
			cNames.Add("gen_kod");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("pf_jiny");
			cTypes.Add(typeof (System.Int16));

			cNames.Add("pf_jednotka");
			cTypes.Add(typeof (System.String));

			cNames.Add("pf_delka");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("pf_start_datum");
			cTypes.Add(typeof (System.DateTime));

			// slc_neorez and riziko are Boolean columns, though the record and the update
			// parameters carry them as Int16.
			cNames.Add("slc_neorez");
			cTypes.Add(typeof (System.Boolean));

			cNames.Add("riziko");
            cTypes.Add(typeof(System.Boolean));

            cNames.Add("mim_premie");
            cTypes.Add(typeof(System.Int32));

			cNames.Add("ext_terminal");
			cTypes.Add(typeof(System.String));

            cNames.Add("nestruktur_data");
            cTypes.Add(typeof(System.String));

            cNames.Add("gen_odpr_doby");
            cTypes.Add(typeof(System.Int32));

			cNames.Add("prichod_zaokr");
			cTypes.Add(typeof (System.Int32));

			cNames.Add("odchod_zaokr");
			cTypes.Add(typeof (System.Int32));

			// def_model is the last column; _vlozRadky writes true only for a stored 1.
			cNames.Add("def_model");
			cTypes.Add(typeof(System.Boolean));

			TDataTable table;

			// TDataTable receives the name and type lists in the order built above.
			table = new TDataTable(cNames, cTypes);

			//doplneni default hodinek
			for(int i=0;i<table.Rows.Count;i++)
			{
				// Puts 0 into empty meal threshold hour and minute cells of any row already
				// present in the table from the constructor.
				if(table.Rows[i]["stravne1_po_hod"]==DBNull.Value)
					table.Rows[i]["stravne1_po_hod"]=0;
				if(table.Rows[i]["stravne1_po_min"]==DBNull.Value)
					table.Rows[i]["stravne1_po_min"]=0;

				if(table.Rows[i]["stravne2_po_hod"]==DBNull.Value)
					table.Rows[i]["stravne2_po_hod"]=0;
				if(table.Rows[i]["stravne2_po_min"]==DBNull.Value)
					table.Rows[i]["stravne2_po_min"]=0;
			}

			return table;
		}

		/// <summary>
		/// Vraci slovni popis nastaveni modelu utraceneho nad fondem ( >7 hod. )
		/// </summary>
		/// <param name="cislo">Hodnota z db</param>
		/// <returns></returns>
		public static string HodinyNadFondText(short cislo)
		{
			// Delegates to CisHodinyNadFond.Nazev with the number converted to a string.
			return new Ciselniky.CisHodinyNadFond().Nazev(cislo.ToString());
		}

		/// <summary>
		/// Vraci slovni popis nastaveni modelu utraceneho nad fondem ( >7 hod. )
		/// </summary>
		/// <param name="obj">Hodnota z db</param>
		/// <returns></returns>
		public static string HodinyNadFondText(object obj)
		{
			// null and values that do not parse as short, such as DBNull, whose ToString is empty,
			// or any text, give an empty string.
			if(null==obj)
				return String.Empty;
			short tmpValue;

			// A value that parses, such as the string "2" or a boxed short 2, goes through the
			// short overload.
			if(short.TryParse(obj.ToString(),out tmpValue))
				return HodinyNadFondText(tmpValue);

			return String.Empty;
		}

		/// <summary>
		/// Vraci slovni popis nastaveni narokovosti svatku.
		/// </summary>
		/// <param name="cislo">Indikator z databaze</param>
		/// <returns>Slovni popis indikatoru</returns>
		public static string NarSvatekText(short cislo)
		{
			// Maps 0 to 3 to their bracketed texts; any other number gives an empty string.
			string text = "";

			if(cislo==0)
				text = "[%ne%]";
			else if(cislo==1)
				text = "[%ano%]";
			else if(cislo==2)
				text = "[%převádět, výběrem a na konci vyr. obd. proplácet%]";
			else if(cislo==3)
				text = "[%převádět, výběrem a po stanovených měsících proplácet%]";

			return text;
		}

		/// <summary>
		/// Vraci slovni popis nastaveni narokovosti svatku.
		/// </summary>
		/// <param name="obj">Indikator z databaze</param>
		/// <returns>Slovni popis indikatoru</returns>
		public static string NarSvatekText(object obj)
		{
			// Same null and parse rules as HodinyNadFondText(object): null and unparsable values
			// give an empty string.
			if(null == obj)
				return string.Empty;

			short tmpValue;

			if(short.TryParse(obj.ToString(), out tmpValue))
				return NarSvatekText(tmpValue);

			return String.Empty;
		}


		/// <summary>
		/// Vraci slovni popis nastaveni indikace ve vypoctech prestavek.
		/// </summary>
		/// <param name="co">Indikator z databaze</param>
		/// <returns>Popis indikatoru</returns>
		public static string IndikaceVypoctuPrestavky(string co)
		{
			// Only the single characters "i" and "c" are recognised. null, empty and longer
			// strings and any other character all give the same bracketed error text. The test is
			// case-sensitive, so "I" is rejected.
			if (string.IsNullOrEmpty(co))
				return "[%špatná hodnota%]";

			if (co.Length != 1)
				return "[%špatná hodnota%]";

			if (co == "i")
				return "[%interval%]";
			if (co == "c")
				return "[%přesný čas%]";

			return "[%špatná hodnota%]";
		}


		#region zalohy
		/// <summary>
		/// Insertuje zalohu dat z dch_modely
		/// </summary>
		/// <param name="id"></param>
		public static void DbInsertZaloha(int? id, DateTime obdobi)
		{
			// Copies the models of the current attendance period into dch_modely_zal under obdobi,
			// all of them when id is null. DbSelect reads the current period's backup when it has
			// one, so the copy can come from that backup instead of dch_modely.
			foreach (Str_DchModelPd record in DbSelect(Globals.AktObdobiDochazka, id, false))
				DbInsertZal(record, obdobi);
		}

		/// <summary>
		/// Insertuje zalohu dat z dch_modely
		/// </summary>
		/// <param name="list"></param>
		public static void DbInsertZaloha(List<Str_DchModelPd> list, DateTime obdobi)
		{
			// Writes each record of list as a backup dated obdobi, one INSERT per record; an empty
			// list writes nothing.
			foreach (Str_DchModelPd record in list)
				DbInsertZal(record, obdobi);
		}

		/// <summary>
		/// Inserts one record into dch_modely_zal with datum set to obdobi, passing the record's
		/// values as they are, nulls included. Nothing here removes an existing row for the same id
		/// and date.
		/// </summary>
		public static void DbInsertZal(Str_DchModelPd str, DateTime obdobi)
		{
	// pozor, pokud dojde ke zmene db pri nasledujicim insertu, je nutno aktualizovat metodu Zaloha (fce InsertCiselnik).
			string sql = "insert into dch_modely_zal (id,cislo,nazev,zac_smeny,kon_smeny,pres_delka,pres_delka1,pres_inter,pres_inter1, pres_ic, ranni_od,odpol_od,nocni_od,  prislsmeny, nar_odpol, odpol_dny, nar_nocni, nocni_dny, nar_svat, nar_sobota, nar_nedele, prescas,aut_svatek,stravne1_po, stravne2_po,kod_stravneho, cena_stravneho,kod_strav_prisp,cena_strav_prisp, pr_poc_obd,pr_mes_od, pr_jednotka, pr_start_datum, pr_delka,pr_nepl_limit,  pr_nepl_limit_v, pr_odecet_propl, pr_nabizet_vse, zkr_uv_tyden, fond_exp, gen_cast_dne, aut_gen_ne, schval_ne, gen_kod, pf_jiny,  pf_jednotka, pf_delka, pf_start_datum, ppd_od, ppd_do, def_model, slc_neorez, riziko, mim_premie, ext_terminal, nestruktur_data, gen_odpr_doby, prichod_zaokr, odchod_zaokr, datum) values (@id,@cislo,@nazev,@zac_smeny,@kon_smeny,@pres_delka,@pres_delka1,@pres_inter,@pres_inter1, @pres_ic, @ranni_od,@odpol_od,@nocni_od,  @prislsmeny, @nar_odpol, @odpol_dny, @nar_nocni, @nocni_dny, @nar_svat, @nar_sobota, @nar_nedele, @prescas,@aut_svatek,@stravne1_po, @stravne2_po,@kod_stravneho,  @cena_stravneho,@kod_strav_prisp,@cena_strav_prisp, @pr_poc_obd,@pr_mes_od, @pr_jednotka, @pr_start_datum, @pr_delka, @pr_nepl_limit,  @pr_nepl_limit_v, @pr_odecet_propl, @pr_nabizet_vse, @zkr_uv_tyden, @fond_exp, @gen_cast_dne, @aut_gen_ne, @schval_ne, @gen_kod, @pf_jiny,  @pf_jednotka, @pf_delka, @pf_start_datum,@ppd_od, @ppd_do, @def_model, @slc_neorez, @riziko, @mim_premie, @ext_terminal, @nestruktur_data, @gen_odpr_doby, @prichod_zaokr, @odchod_zaokr, @datum)";
			// Unlike DbUpdate and DbInsert, the values come straight from the record, so the times
			// are already minute totals and the flags already numbers. ext_terminal goes through
			// Left with 5 here.
			SqlPrikaz.ExecuteNonQuery(sql, true, new ParametryPrikazu {
				new VelmeZo("id", DbType.Int32, str.id),
				new VelmeZo("cislo", DbType.Int32, str.cislo),
				new VelmeZo("nazev", DbType.String, str.nazev),
				new VelmeZo("zac_smeny", DbType.Int32, str.zac_smeny),
				new VelmeZo("kon_smeny", DbType.Int32, str.kon_smeny),
				new VelmeZo("pres_delka",DbType.Int32, str.pres_delka),
				new VelmeZo("pres_delka1", DbType.Int32, str.pres_delka1),
				new VelmeZo("pres_inter",DbType.Int32, str.pres_inter),
				new VelmeZo("pres_inter1",DbType.Int32, str.pres_inter1),
				new VelmeZo("pres_ic", DbType.String, str.pres_ic),
				new VelmeZo("ranni_od",DbType.Int32, str.ranni_od),
				new VelmeZo("odpol_od",DbType.Int32, str.odpol_od),
				new VelmeZo("nocni_od",DbType.Int32, str.nocni_od),
				new VelmeZo("prislsmeny", DbType.Int16, str.prislsmeny),
				new VelmeZo("nar_odpol", DbType.Int16, str.nar_odpol),
				new VelmeZo("nar_odpol_odpr", DbType.Int32, str.nar_odpol_odpr),
				new VelmeZo("odpol_dny", DbType.String, str.odpol_dny),
				new VelmeZo("nar_nocni", DbType.Int16, str.nar_nocni),
				new VelmeZo("nar_nocni_odpr", DbType.Int32, str.nar_nocni_odpr),
				new VelmeZo("nocni_dny", DbType.String, str.nocni_dny),
				new VelmeZo("nar_svat", DbType.Int16, str.nar_svat),
				new VelmeZo("nar_sobota", DbType.Int16, str.nar_sobota),
				new VelmeZo("nar_nedele", DbType.Int16, str.nar_nedele),
				new VelmeZo("prescas", DbType.Int16, str.prescas),
				new VelmeZo("aut_svatek", DbType.Int16, str.aut_svatek),
				new VelmeZo("stravne1_po", DbType.Int32, str.stravne1_po),
				new VelmeZo("stravne2_po", DbType.Int32, str.stravne2_po),
				new VelmeZo("kod_stravneho", DbType.Int16, str.kod_stravneho),
				new VelmeZo("cena_stravneho", DbType.Decimal, str.cena_stravneho),
				new VelmeZo("kod_strav_prisp", DbType.Int16, str.kod_strav_prisp),
				new VelmeZo("cena_strav_prisp", DbType.Decimal, str.cena_strav_prisp),
				new VelmeZo("pr_poc_obd", DbType.Int16, str.pr_poc_obd),
				new VelmeZo("pr_mes_od", DbType.Int16, str.pr_mes_od),
				new VelmeZo("pr_jednotka", DbType.String, str.pr_jednotka),
				new VelmeZo("pr_start_datum", DbType.Date, str.pr_start_datum),
				new VelmeZo("pr_delka", DbType.Int32, str.pr_delka),
				new VelmeZo("pr_nepl_limit", DbType.Int32, str.pr_nepl_limit),
				new VelmeZo("pr_nepl_limit_v", DbType.Int32, str.pr_nepl_limit_v),
				new VelmeZo("pr_odecet_propl", DbType.Int32, str.pr_odecet_propl),
				new VelmeZo("pr_nabizet_vse", DbType.Int32, str.pr_nabizet_vse),
				new VelmeZo("zkr_uv_tyden", DbType.Int32, str.zkr_uv_tyden),
				new VelmeZo("fond_exp", DbType.Int16, str.fond_exp),
				new VelmeZo("gen_cast_dne", DbType.Int16, str.gen_cast_dne),
				new VelmeZo("aut_gen_ne", DbType.Int16, str.aut_gen_ne),
				new VelmeZo("schval_ne", DbType.Int16, str.schval_ne),
				new VelmeZo("gen_kod", DbType.Int32, str.gen_kod),
				new VelmeZo("pf_jiny", DbType.Int32, str.pf_jiny),
				new VelmeZo("pf_jednotka", DbType.String, str.pf_jednotka),
				new VelmeZo("pf_delka", DbType.Int32, str.pf_delka),
				new VelmeZo("pf_start_datum", DbType.Date, str.pf_start_datum),
				new VelmeZo("ppd_od", DbType.Int16, str.ppd_od),
				new VelmeZo("ppd_do", DbType.Int16, str.ppd_do),
				new VelmeZo("slc_neorez", DbType.Int16, str.slc_neorez),
				new VelmeZo("riziko", DbType.Int16, str.riziko),
				new VelmeZo("mim_premie", DbType.Int32, str.mim_premie),
				new VelmeZo("ext_terminal", DbType.String, str.ext_terminal.Left(5)),
				new VelmeZo("nestruktur_data", DbType.String, str.nestruktur_data.Left(20)),
				new VelmeZo("gen_odpr_doby", DbType.Int32, str.gen_odpr_doby),
				new VelmeZo("prichod_zaokr", DbType.Int32, str.prichod_zaokr),
				new VelmeZo("odchod_zaokr", DbType.Int32, str.odchod_zaokr),
				new VelmeZo("def_model", DbType.Int16, str.def_model),
				new VelmeZo("datum", DbType.Date, obdobi)
				});
			// Clears by CachePrefix, which covers the cached count for obdobi that DbSelect uses
			// to choose between the tables.
			CacheInfo.RemoveItemStartWithFromCache(CachePrefix);
		}


		/// <summary>
		/// Procedura vkladá data do historické tabulky z obdobi pokud neexistuje.
		/// </summary>
		public static void InsertStareZalohy()
		{
			// The current model list is read once and reused for every month filled below.
			List<Str_DchModelPd> list = DbSelect(Globals.AktObdobiDochazka, null, false);
			// The earliest period in dch_uzaverka bounds the loop, and a DateTime.MinValue result
			// ends the method without writing anything.
			DateTime min = (DateTime)SqlPrikaz.ExecuteScalarDateTime("select min(obdobi) from dch_uzaverka");
			if (min == DateTime.MinValue)
				return;
			// Steps back one month at a time from the month before the current attendance period
			// down to min, and fills only months that have no backup rows yet. With current period
			// M and min three months earlier, M-1, M-2 and M-3 are checked. If min is later than
			// M-1, the loop does not run.
			for (DateTime d = Globals.AktObdobiDochazka.AddMonths(-1); d >= min; d = d.AddMonths(-1))
			{
				// pokud u daneho ciselniku neexistuje mesicni zaloha, tak ji podle dochazkovych modelu vytvori
				if (SqlPrikaz.ExecuteScalarInt32("select count(*) from dch_modely_zal where datum=" + SqlPrikaz.ValueToString(d), 0) == 0)
					DbInsertZaloha(list, d);
			}
		}

		#endregion


		/// <summary>
		/// zjisti, zda je pouzito cislo modelu
		/// </summary>
		/// <param name="number"></param>
		/// <returns></returns>
		public static bool IsCisloUsed(int number)
		{
			// Counts only the live dch_modely table, so a number found only in backups is treated
			// as free.
			return (SqlPrikaz.ExecuteScalar<int>("select count(*) from dch_modely where cislo=" + number, 0) > 0);
		}

		/// <summary>
		/// zjisti, zda je zadany nazev pouzit
		/// </summary>
		/// <param name="nazev"></param>
		/// <returns></returns>
		public static bool IsNazevUsed(string nazev)
		{
			// Also counts only dch_modely; the name is inserted into the statement through
			// ValueToString.
			return (SqlPrikaz.ExecuteScalar<int>("select count(*) from dch_modely where nazev=" + SqlPrikaz.ValueToString(nazev), 0) > 0);
		}

		///<summary>Pr_jednotka - hodnota z databaze na zobrazovaci text</summary>
		public static string Pr_jednotka(object typ)
		{
			// null and DBNull give an empty string.
			if (typ == null || typ == DBNull.Value)
				return "";
			string result = Convert.ToString(typ).Trim();
			// The value is trimmed first, so "m " counts as "m". Only "m" and "t" go through
			// ZmenaTextu; any other unit gives the fixed text below.
			if (result == "m")
				return Obecne.ReadGlobalResource.ZmenaTextu("[%měsíc%]");
			else if (result == "t")
				return Obecne.ReadGlobalResource.ZmenaTextu("[%týden%]");
			else
				return "neznáma jednotka";

		}

		/// <summary>
		/// Zjistí jestli existuje pro obdobi zaloha
		/// </summary>
		/// <param name="obdobi"></param>
		/// <returns></returns>
		public static bool DchModelZalExists(DateTime obdobi)
		{
			// Runs the same count DbSelect uses to choose a table, but directly against the
			// database without the cache. It returns true for any backup row dated obdobi.
			return SqlPrikaz.ExecuteScalarInt16("select count(*) from dch_modely_zal where datum=" + SqlPrikaz.ValueToString(obdobi)) > 0;
		}
		#endregion


	}
}
