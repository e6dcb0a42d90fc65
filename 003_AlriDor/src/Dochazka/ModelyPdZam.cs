/*
 * Finds which working-time model applies to an employee and turns that model's catalogue row into
 * a ParDoch parameter structure. GetModelPd reads the model id from the employee table or the
 * employment-relationship table, depending on ParametryDochazky.PO_POMERECH; past periods are read
 * from the dated archive tables. DbSelect resolves that id, or the default model when none is
 * stored, into a single display row. ModelProZam and Model load the full model row, and
 * modelToStruct maps its columns onto ParDoch. DbUpdate and DbDelete write the model_pd column
 * back to the same table that GetModelPd reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
	{
	[DataObject()]
	public class ModelyPdZam
		{
		
		/// <summary>
		/// Combines GetModelPd and the string overload of DbSelect, so the result has at most one
		/// row.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable DbSelect(DateTime obdobi,decimal os_cislo, Int16 cislo_pom) 
			{
			// vraci model pracovni doby konkretniho zamestnance
			return DbSelect(GetModelPd( obdobi, os_cislo,cislo_pom),obdobi);
			}

		/// <summary>
		/// Returns the stored model_pd as a string. An employee without an assigned model reaches
		/// DbSelect as a value that is not a number, and DbSelect then falls back to the default
		/// model.
		/// </summary>
		public static string GetModelPd(  DateTime obdobi, decimal os_cislo, Int16 cislo_pom)
			{
			string model_pd = "";
			if (ParametryDochazky.PO_POMERECH)
				{
				// Periods before Globals.AktObdobi are read from the archive table row whose datum
				// equals obdobi; other periods are read from the current table.
				if (obdobi < Globals.AktObdobi)
					model_pd = "select model_pd from pom_zal where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() + " and datum=" + SqlPrikaz.ValueToString(obdobi);
				else
					model_pd = "select model_pd from prac_pom where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString();
				}
			else
				{
				if (obdobi < Globals.AktObdobi)
					model_pd = "select model_pd from prac_zal where os_cislo=" + os_cislo.ToString() + " and datum=" + SqlPrikaz.ValueToString(obdobi);
				else
					model_pd = "select model_pd from pracovnici where os_cislo=" + os_cislo.ToString();
				}
			return SqlPrikaz.ExecuteScalarString(model_pd);
			}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable DbSelect(string model_pd , DateTime obdobi)
			{
			DataTable tbl=new DataTable();
			tbl.Columns.Add("id", typeof(int));
			tbl.Columns.Add("cely_nazev", typeof(string));
			tbl.Columns.Add("def_model", typeof(bool));
			int id;
			if (!Int32.TryParse(model_pd, out id))
				{
				// If the catalogue has nothing for obdobi, the lookup is repeated for
				// Globals.AktObdobiDochazka. If that also finds nothing, the table stays empty.
				TDataTable model = CisDchModelyPd.Select(obdobi, null, true);
				if (model.Rows.Count == 0)
					model = CisDchModelyPd.Select(Globals.AktObdobiDochazka, null, true);
				if (model.Rows.Count > 0)
					{
					DataRow row = tbl.Rows.Add();
					row["id"] = model.Rows[0]["id"];
					row["cely_nazev"] = model.Rows[0]["cislo"].ToString().Trim() + "-" + model.Rows[0]["nazev"].ToString().Trim();
					row["def_model"] = true;					
					}
				}
			else
				{
				// Same two-step period fallback, but for the specific model id.
				TDataTable nazev = CisDchModelyPd.Select(obdobi, id, false);
				if (nazev.Rows.Count == 0)
					nazev = CisDchModelyPd.Select(Globals.AktObdobiDochazka, id, false);
				if (nazev.Rows.Count > 0)
					{
					DataRow row = tbl.Rows.Add();
					row["id"] = nazev.Rows[0]["id"];
					row["cely_nazev"] = nazev.Rows[0]["cislo"].ToString().Trim() + "-" + nazev.Rows[0]["nazev"].ToString().Trim();
					row["def_model"] = false;
					}
				}
			return tbl;
			}
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable DbSelect(decimal os_cislo, Int16 cislo_pom)
			{
				// Uses the later of the two current periods.
				DateTime obdobi = Globals.AktObdobi;
				if (Globals.AktObdobiDochazka > obdobi)
					obdobi=Globals.AktObdobiDochazka;
				return DbSelect(obdobi,os_cislo, cislo_pom);
			}


		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void DbUpdate(decimal os_cislo, Int16 cislo_pom, int id, int old_id)
			{
			// An id of 0 leaves the stored model unchanged, -1 writes null (no assigned model),
			// and any other value is stored as the model id.
			if (id != 0)
				{
				int? model = null;
				if (id != -1)
					model = id;
				ParametryPrikazu par = new ParametryPrikazu();
				par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
				par.Add(new VelmeZo("id", DbType.Int32, model));
				// The column that is written matches the table GetModelPd reads for the current
				// period.
				if (ParametryDochazky.PO_POMERECH)
					{
					par.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
					SqlPrikaz.ExecuteNonQuery("update prac_pom set model_pd=@id where os_cislo=@os_cislo and cislo_pom=@cislo_pom", true, par);
					}
				else
					SqlPrikaz.ExecuteNonQuery("update pracovnici set model_pd=@id where os_cislo=@os_cislo", true, par);
				}
			}
		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void DbUpdate(int id, int old_id)
			{
			DbUpdate(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, id, old_id);
			}
		[DataObjectMethod(DataObjectMethodType.Delete)]
		public static void DbDelete(decimal os_cislo, Int16 cislo_pom, int old_id)
			{
			ParametryPrikazu par = new ParametryPrikazu();
			par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
			if (ParametryDochazky.PO_POMERECH)
				{
				par.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
				SqlPrikaz.ExecuteNonQuery("update prac_pom set model_pd=null where os_cislo=@os_cislo and cislo_pom=@cislo_pom", true, par);
				}
			else
				SqlPrikaz.ExecuteNonQuery("update pracovnici set model_pd=null where os_cislo=@os_cislo", true, par);
			}
		[DataObjectMethod(DataObjectMethodType.Delete)]
		public static void DbDelete( int old_id)
			{
			DbDelete(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, old_id);
			}
		/// <summary>
		/// Returns the marker text when the default model applies, and an empty string otherwise.
		/// </summary>
		public static string ImplModelText(bool implicitni)
			{
			if (implicitni)
				return "[%Nebyl přiřazen použije se implicitní%]";
			return "";
			}
		/// <summary>
		/// Loads the full catalogue row of the employee's model for obd. If there is no display
		/// row, or its id is not positive, the result is a DataTable with no columns. This lookup
		/// does not repeat the AktObdobiDochazka fallback.
		/// </summary>
		public static DataTable ModelProZam(DateTime obd, decimal os_cislo, Int16 cislo_pom)
			{
			DataTable dt = DbSelect( obd, os_cislo, cislo_pom);
			DataTable model = new DataTable();
			if (dt.Rows.Count > 0)
					{
					int id = (int)dt.Rows[0]["id"];
					if (id > 0)
						model = CisDchModelyPd.Select(obd, id, false);
					}
			return model;
			}
		/// <summary>
		/// Same as ModelProZam, but starts from a model_pd value that is already known.
		/// </summary>
		public static DataTable Model(string model_pd, DateTime obd)
			{
			DataTable dt = DbSelect(model_pd, obd);
			DataTable model = new DataTable();
			if (dt.Rows.Count > 0)
				{
				int id = (int)dt.Rows[0]["id"];
				if (id > 0)
					model = CisDchModelyPd.Select(obd, id, false);
				}
			return model;
			}
		public static ParDoch ModelProZamStruct(decimal os_cislo, Int16 cislo_pom, DateTime obdobi)
			{
			return modelToStruct(ModelProZam( obdobi,  os_cislo,  cislo_pom));
			}
		public static ParDoch ModelStruct(string model_pd,  DateTime obdobi)
			{
			return modelToStruct(Model( model_pd,  obdobi));
			}
		/// <summary>
		/// An empty table gives a default-constructed ParDoch. Columns read with a direct cast,
		/// such as nocni_od or zac_smeny, must not be DBNull in a non-empty row, or the cast
		/// throws.
		/// </summary>
		private static ParDoch modelToStruct(DataTable model)
			{
			ParDoch doch = new ParDoch();
			if (model.Rows.Count > 0)
					{
					
					doch.Nocni_od = (short)model.Rows[0]["nocni_od"];
					doch.Odpol_od = (short)model.Rows[0]["odpol_od"];
					doch.Ranni_od = (short)model.Rows[0]["ranni_od"];
					doch.Prestavka.Delka = (short)model.Rows[0]["pres_delka"];
					doch.Prestavka.Delka1 = (short)model.Rows[0]["pres_delka1"];
					doch.Prestavka.Interval = (short)model.Rows[0]["pres_inter"];
					doch.Prestavka.Interval1 = (short)model.Rows[0]["pres_inter1"];
					doch.Prestavka.Indikace = (string)model.Rows[0]["pres_ic"];
					doch.Zac_smeny = (short)model.Rows[0]["zac_smeny"];
					if (model.Rows[0]["kon_smeny"] != DBNull.Value)
						doch.Kon_smeny = (short)model.Rows[0]["kon_smeny"];
					doch.NarokNaOdpoledniPripl = (bool)model.Rows[0]["nar_odpol"];
					doch.NarokNaNocniPripl =(bool)model.Rows[0]["nar_nocni"];
					doch.NarokNaPriplZaPraciVeSvatek = (NarokZaPraciVeSvatek)Enum.ToObject(typeof(NarokZaPraciVeSvatek),Convert.ToInt16(model.Rows[0]["nar_svat"]));
					// For one customer checked through Zakaznik.IsCurrent, the holiday entitlement
					// read from the model is always overridden with Ano.
					if (Zakaznik.IsCurrent("SYLAVO GROUP"))
						{
						doch.NarokNaPriplZaPraciVeSvatek = NarokZaPraciVeSvatek.Ano;
						}
					doch.NarokNaPriplZaSobotu =(bool)model.Rows[0]["nar_sobota"];
					doch.NarokNaPriplZaNedeli =(bool)model.Rows[0]["nar_nedele"];
					Int16 hod = 0, min = 0;
					if (model.Rows[0]["stravne1_po_hod"] != DBNull.Value)
						hod= (Int16)model.Rows[0]["stravne1_po_hod"];
					if(model.Rows[0]["stravne1_po_min"]!=DBNull.Value)
					min= (Int16)model.Rows[0]["stravne1_po_min"];
					// Meal allowance thresholds are stored as hours plus minutes and converted to
					// minutes: 4 h and 30 min gives 270. A null part counts as 0.
					doch.Stravne1Po =hod*60+min;
					hod = 0; min = 0;
					if (model.Rows[0]["stravne2_po_hod"] != DBNull.Value)
						hod = (Int16)model.Rows[0]["stravne2_po_hod"];
					if (model.Rows[0]["stravne2_po_min"] != DBNull.Value)
						min = (Int16)model.Rows[0]["stravne2_po_min"];
					doch.Stravne2Po = hod*60 + min;
					if (model.Rows[0]["kod_stravneho"] != DBNull.Value)
						doch.KodStravneho = Convert.ToInt32(model.Rows[0]["kod_stravneho"]);
					if (model.Rows[0]["cena_stravneho"] != DBNull.Value)
						doch.CenaStravneho =(Decimal)Convert.ToInt32(model.Rows[0]["cena_stravneho"]);

					// Maps the prescas code to an overtime mode. Code 0 truncates hours over the
					// fund and does not touch ParametryPrenosu. Codes 1 to 6, 31 and 8 process
					// those hours and set the mode both on doch and on ParametryPrenosu. Any other
					// code, such as 7, leaves the defaults in place.
					Int16 prescas= (Int16)model.Rows[0]["prescas"];
					if (prescas == 0)
						{
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.Orezavat;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.OriznoutHodinyNadFond;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.Orezavat;
						}
					if (prescas == 1)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekPrevest;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekPrevest;
						}

					if (prescas == 2)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekZahod;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekZahod;
						}
					if (prescas == 3)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescas;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescas;
						}
					if (prescas == 31)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych;
						}
					if (prescas == 4)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrevest;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrevest;
						}
					if (prescas == 5)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet;
						}
					if (prescas == 6)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit;
						}
					if (prescas == 8)
						{
						doch.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl;
						doch.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
						doch.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl;
						}
					doch.PrescasyPocetVyrovnavacichObdobi = 0;
					doch.Prescasy1mesicVyrovnavacihoObdobi = 0;
					if (model.Rows[0]["pr_poc_obd"] != DBNull.Value)
						doch.PrescasyPocetVyrovnavacichObdobi = Convert.ToInt32(model.Rows[0]["pr_poc_obd"]);
					if (model.Rows[0]["pr_mes_od"] != DBNull.Value)
						doch.Prescasy1mesicVyrovnavacihoObdobi= Convert.ToInt32(model.Rows[0]["pr_mes_od"]);

					doch.AutSvatek = Convert.ToBoolean(model.Rows[0]["aut_svatek"]);
					doch.FondExp = false;
					if (model.Rows[0]["fond_exp"] != DBNull.Value)
						doch.FondExp = Convert.ToBoolean(model.Rows[0]["fond_exp"]);
					doch.GenCastDne = false;
					if (model.Rows[0]["gen_cast_dne"] != DBNull.Value)
						doch.GenCastDne = Convert.ToBoolean(model.Rows[0]["gen_cast_dne"]);
					// If the NEDOPLNOVAT_POKUD_ALESPON_JEDEN_ZAZNAM parameter is off, GenCastDne
					// is forced to true, whatever the model says.
					if (!ParametryDochazky.NEDOPLNOVAT_POKUD_ALESPON_JEDEN_ZAZNAM)
						doch.GenCastDne = true;
					doch.AutGenNe = false;
					if (model.Rows[0]["aut_gen_ne"] != DBNull.Value)
						doch.AutGenNe = Convert.ToBoolean(model.Rows[0]["aut_gen_ne"]);
					doch.SchvalNe = false;
					if (model.Rows[0]["schval_ne"] != DBNull.Value)
						doch.SchvalNe = Convert.ToBoolean(model.Rows[0]["schval_ne"]);
					doch.GenKod = null;
					if (model.Rows[0]["gen_kod"] != DBNull.Value)
						doch.GenKod = Convert.ToInt32(model.Rows[0]["gen_kod"]);
					doch.Pf_jiny = 0;
					if (model.Rows[0]["pf_jiny"] != DBNull.Value)
						doch.Pf_jiny = Convert.ToInt16(model.Rows[0]["pf_jiny"]);
					doch.Pf_jednotka = string.Empty;
					if (model.Rows[0]["pf_jednotka"] != DBNull.Value)
						doch.Pf_jednotka = Convert.ToString(model.Rows[0]["pf_jednotka"]);
					doch.Pf_delka = null;
					if (model.Rows[0]["pf_delka"] != DBNull.Value)
						doch.Pf_delka = Convert.ToInt32(model.Rows[0]["pf_delka"]);
					doch.Pf_start_datum = null;
					if (model.Rows[0]["pf_start_datum"] != DBNull.Value)
						doch.Pf_start_datum = Convert.ToDateTime(model.Rows[0]["pf_start_datum"]);
					doch.Ppd_od = null;
					doch.Ppd_do = null;
					if (model.Rows[0]["ppd_od"] != DBNull.Value)
						doch.Ppd_od = Convert.ToInt16(model.Rows[0]["ppd_od"]);
					if (model.Rows[0]["ppd_do"] != DBNull.Value)
						doch.Ppd_do = Convert.ToInt16(model.Rows[0]["ppd_do"]);	
					doch.Slc_neorez=Convert.ToBoolean(model.Rows[0]["slc_neorez"]);

					if (model.Rows[0]["mim_premie"] != DBNull.Value)
						doch.KodMimoradneOdmenyMistoPrescasu = Convert.ToInt32(  model.Rows[0]["mim_premie"]);
					else
						doch.KodMimoradneOdmenyMistoPrescasu = null;

					if (model.Rows[0]["ext_terminal"] != DBNull.Value)
						doch.ExterniTerminal = Convert.ToString(model.Rows[0]["ext_terminal"]);
					else
						doch.ExterniTerminal =null;

					// A null nestruktur_data gives null, not an empty list.
					doch.NestrukturovanaData = ParseNestrukturData(model.Rows[0]["nestruktur_data"]);

					// These three values are assigned only when present; otherwise they keep their
					// ParDoch defaults.
					if (model.Rows[0]["gen_odpr_doby"] != DBNull.Value)
						doch.GenOdprDoby = Convert.ToInt32(model.Rows[0]["gen_odpr_doby"]);
					if (model.Rows[0]["prichod_zaokr"] != DBNull.Value)
						doch.PrichodZaokr = Convert.ToInt32(model.Rows[0]["prichod_zaokr"]);
					if (model.Rows[0]["odchod_zaokr"] != DBNull.Value)
						doch.OdchodZaokr = Convert.ToInt32(model.Rows[0]["odchod_zaokr"]);
					}
            
            return doch;
			}

		/// <summary>
		/// Převede nestrukturovaná data v textové délce 1000 na generickou strukturu.
		/// </summary>
		/// <param name="val">String v databázi jeho hodnota nestruktur_data v tabulce MOD_PD</param>
		/// <returns>Generickou list campů v podobě SKUPINA-NAZEV a VALUE.</returns>
		public static List<Tuple<string, string>> ParseNestrukturData(string val)
			{
			// Any failure in the split is rethrown as a plain Exception whose message ends with
			// the raw value; the original exception is not kept.
			List<Tuple<string, string>> nestruktur = null;
			try
				{
				nestruktur = val.SplitTwoDimensional<string, string>(new char[] { ';' }, new char[] { ':' });
				}
			catch
				{
				throw new Exception("Chyba při převodu nestrukturovaných dat modelu prac. doby na strukturu. Zkontrolujte formát nestrukturovaných dat. Odělovačem skupin je středník, odělovačem párů je dvojtečka."+ val);
				}
			return nestruktur;
			}
		/// <summary>
		/// Převede nestrukturovaná data v textové délce 1000 na generickou strukturu.
		/// </summary>
		/// <param name="val">DbValue v databázi jeho hodnota nestruktur_data v tabulce MOD_PD</param>
		/// <returns>Generickou list campů v podobě SKUPINA-NAZEV a VALUE.</returns>
		public static List<Tuple<string, string>> ParseNestrukturData(object val)
			{
			// Null and DBNull both give null before any parsing is attempted.
			if (val == null || val == DBNull.Value)
				return null;
			return ParseNestrukturData(Convert.ToString( val));
			}
		}
	}
