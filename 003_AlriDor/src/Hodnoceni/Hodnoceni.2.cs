/*
 * Builds the DataTables behind a rating form's competence and goal sections and writes edited
 * competence scores and notes back to hz_hod_pol. Kompetence reads the items of one rating and
 * fills display fields according to ParamsH switches. It also collects three weighted averages and
 * writes them into every row once the reader is closed. The instance Cisel_Hodnoty filters a
 * per-rating buffer that the static overload fills. Both Kompetence and that filter keep their
 * last result in a shared field, keyed by a table name built from the arguments and the current
 * user. Update_Kompetence writes each edit to the item's two rows, sta_edt 1 and 2. TypyCilu lists
 * goal types and adds a fallback row when none are found.
 */
using System;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;


namespace AlriDor.Hodnoceni
{
	public partial class Hodnoceni
	{
		#region Methods

		/// <param name="Id">Идентификатор</param>
		[global::System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Data.DataTable Kompetence(int Id, int? typ_kompetenci, short sta_edt)
		{
			// The cache key is built from Id, the type or "null", sta_edt and the current user.
			// For example, Id 42, no type, sta_edt 2 and user 7 give "hz_hod_pol_42_null_2_7_".
			// When the cached table has that name it is returned as is, with no new query, so
			// database changes since then stay unseen until the key changes.
			String zalKompetenceTableName = "hz_hod_pol_" + Id.ToString() + "_" + (!typ_kompetenci.HasValue ? "null" : typ_kompetenci.ToString()) + "_" + sta_edt.ToString() + "_" + Globals.OsCisloAktUser.ToString() + "_";
			if(zalKompetence != null && zalKompetence.TableName == zalKompetenceTableName)
			{
				return zalKompetence;
			}
			ParamsH p0 = new ParamsH();
			// VP collects hodn_obd, VPO collects hodn_poz and VPJ collects hodn_join, each
			// weighted by the row's vaha.
			Mathematics.VazenyPrumer VP = new Mathematics.VazenyPrumer();
			Mathematics.VazenyPrumer VPO = new Mathematics.VazenyPrumer();
			Mathematics.VazenyPrumer VPJ = new Mathematics.VazenyPrumer();
			// This sums the weights of all rows, whether or not a row has a score.
			int SumaVah = 0;
			// The query anchors on h rows with sta_edt 2. ps is the sta_edt 1 row of the same
			// item, left-joined so items without it still appear. kompeten_stupne turns level ids
			// into poradi_stupne, which the averages use. Later reads use positions 5, 14, 15 and
			// 16, which are b.informace, bp.informace, bpj.informace and k.popis, so reordering
			// the select list breaks them.
			String prikaz = "SELECT h.idp, h.pc, h.pozadavek, h.sta_edt, k.vyznam, b.informace, k.max_uroven, h.body_obd, h.body_poz, h.poznamka, " +
				"ps.body_obd AS body_join, ps.poznamka AS poznamka_join, st.poradi_stupne AS hodn_obd, stj.poradi_stupne AS hodn_join, " +
				"bp.informace AS pozn_blob, bpj.informace AS pozn_blob_join, k.popis, sto.poradi_stupne AS hodn_poz, h.vaha, " +
				"bp2.kodovani AS bp2kod, bp2.komprese AS bp2kom, " +
				"bpj2.kodovani AS bpj2kod, bpj2.komprese AS bpj2kom, hl.id_ha " +
				"FROM ( kompetence k LEFT OUTER JOIN " +
					"info_blob b ON k.id_blobu = b.id AND (b.pouziti = 11)), " +
					"hz_hod_pol h LEFT OUTER JOIN " +
					"hz_hod_pol ps ON h.idp = ps.idp AND h.pozadavek = ps.pozadavek AND ( ps.sta_edt = 1" +
							" ) LEFT OUTER JOIN " +
					"kompeten_stupne st ON h.body_obd = st.id_stupne_komp LEFT OUTER JOIN " +
					"kompeten_stupne stj ON ps.body_obd = stj.id_stupne_komp LEFT OUTER JOIN " +
					"kompeten_stupne sto ON h.body_poz = sto.id_stupne_komp LEFT OUTER JOIN " +
					"info_blob bp ON h.id_poznamky = bp.id AND (bp.pouziti = 6) LEFT OUTER JOIN " +
					"info_blob2 bp2 ON bp.id = bp2.id LEFT OUTER JOIN " +
					"info_blob bpj ON ps.id_poznamky = bpj.id AND (bpj.pouziti = 6) LEFT OUTER JOIN " +
					"info_blob2 bpj2 ON bpj.id = bpj2.id INNER JOIN " +
					"hz_hod_hla hl ON hl.id = h.idp WHERE h.pozadavek = k.cislo" +
				(typ_kompetenci == null ? "" : " AND k.typ_kompetenci = " + typ_kompetenci.ToString()) +
				" AND h.idp = " + Id.ToString() +
				" AND h.sta_edt = 2";
			// One customer code orders items by vyznam; every other code orders them by pc.
			prikaz += Zakaznik.IsCurrent("CSI") ? " ORDER BY k.vyznam" : " ORDER BY h.pc";

			// The table name is the cache key, so the check before the query can match this table
			// on a later call.
			System.Data.DataTable ret = new System.Data.DataTable(zalKompetenceTableName);
			ret.Columns.Add("idp", typeof(int));
			ret.Columns.Add("pc", typeof(int));
			ret.Columns.Add("pozadavek", typeof(string));
			ret.Columns.Add("sta_edt", typeof(short));
			ret.Columns.Add("vyznam", typeof(string));
			ret.Columns.Add("popis", typeof(string));
			ret.Columns.Add("vaha", typeof(int));
			ret.Columns.Add("max_uroven", typeof(decimal));
			ret.Columns.Add("body_obd", typeof(short));
			ret.Columns.Add("body_poz", typeof(short));
			ret.Columns.Add("poznamka", typeof(string));
			ret.Columns.Add("body_join", typeof(short));
			ret.Columns.Add("hodn_obd", typeof(short));
			ret.Columns.Add("hodn_poz", typeof(short));
			ret.Columns.Add("hodn_join", typeof(short));
			ret.Columns.Add("poznamka_join", typeof(string));
			ret.Columns.Add("prumer", typeof(decimal));
			ret.Columns.Add("prumer_join", typeof(decimal));
			ret.Columns.Add("prumer_poz", typeof(decimal));
			ret.Columns.Add("soucet_vah", typeof(Int64));
			ret.Columns.Add("soucet_vah_obd", typeof(Int64));
			ret.Columns.Add("soucet_vah_join", typeof(Int64));
			System.Data.IDataReader idr = null;
			try
			{
				for(idr = AlriDor.Data.SqlPrikaz.ExecuteReader(prikaz); idr.Read(); )
				{
					System.Data.DataRow dr = ret.NewRow();
					dr["idp"] = AlriDor.Data.GetNullOrData.GetDbInt32(idr, "idp");
					dr["pc"] = AlriDor.Data.GetNullOrData.GetDbInt32(idr, "pc");
					dr["pozadavek"] = AlriDor.Data.GetNullOrData.GetString(idr, "pozadavek", String.Empty);
					// sta_edt is copied from the argument, because the query itself always reads
					// sta_edt 2 rows.
					dr["sta_edt"] = sta_edt;
					dr["vyznam"] = AlriDor.Data.GetNullOrData.GetStringPreklad( idr, "vyznam", String.Empty);
					String popis1 = AlriDor.Funkce.F_String.FormatHtml(AlriDor.Data.GetNullOrData.GetString(idr, 16, true));
					String popis0 = AlriDor.Funkce.F_String.FormatHtml(AlriDor.Data.GetNullOrData.GetBlobString(idr, 5, true));
					// With "0" the blob text wins when both texts are non-null, since it is
					// assigned second. "1" uses only k.popis and "2" uses only the blob. Any other
					// value leaves popis as DBNull.
					switch(p0["komp_popis_v"])
					{
						case ("0"):
							if(popis1 != null) dr["popis"] = popis1;
							if(popis0 != null) dr["popis"] = popis0;
							break;
						case ("1"):
							dr["popis"] = popis1;
							break;
						case ("2"):
							dr["popis"] = popis0;
							break;
					}
					// vaha is read with 1 given as the fallback, and the same weight feeds all
					// three averages and SumaVah.
					Int32? vaha = (int)AlriDor.Data.GetNullOrData.GetInt16(idr, idr.GetOrdinal("vaha"), 1);
					if(vaha.HasValue) dr["vaha"] = (int)vaha;
					SumaVah += vaha == null ? 0 : (int)vaha;
					dr["max_uroven"] = AlriDor.Data.GetNullOrData.GetDecimal(idr, idr.GetOrdinal("max_uroven"));
					// Requested points are read only when komp_poz_v is "1". Otherwise VPO gets
					// nothing and prumer_poz becomes 0 in the second pass.
					if(p0["komp_poz_v"] == "1")
					{
						dr["body_poz"] = AlriDor.Data.GetNullOrData.GetDbInt16(idr, "body_poz");
						Int16? hodn_poz = AlriDor.Data.GetNullOrData.GetInt16(idr, "hodn_poz");
						if(hodn_poz.HasValue) dr["hodn_poz"] = hodn_poz;
						VPO.Add(vaha,hodn_poz);
					}
					dr["body_obd"] = AlriDor.Data.GetNullOrData.GetDbInt16(idr, "body_obd");
					Int16? hodn_obd = AlriDor.Data.GetNullOrData.GetInt16(idr, "hodn_obd");
					if(hodn_obd.HasValue)
						dr["hodn_obd"] = hodn_obd;
					VP.Add(vaha, hodn_obd);
					dr["body_join"] = AlriDor.Data.GetNullOrData.GetDbInt16(idr, "body_join");
					Int16? hodn_join = AlriDor.Data.GetNullOrData.GetInt16(idr, "hodn_join");
					if(hodn_join.HasValue)
						dr["hodn_join"] = hodn_join;
					VPJ.Add(vaha, hodn_join);
					int id_ha = AlriDor.Data.GetNullOrData.GetInt32(idr, "id_ha", 0);
					// Mode "1" takes the plain text columns. Mode "2" decodes the blob notes using
					// the compression and encoding columns from info_blob2. Any other value leaves
					// both notes unset.
					switch(p0["komp_poznamka_v"])
					{
						case ("1"):
							dr["poznamka"] = AlriDor.Data.GetNullOrData.GetDbString(idr, "poznamka", true);
							dr["poznamka_join"] = AlriDor.Data.GetNullOrData.GetDbString(idr, "poznamka_join", true);
							break;
						case ("2"):
							dr["poznamka"] = AlriDor.Data.GetNullOrData.GetDbBlobString(idr, 14, true, AlriDor.Data.GetNullOrData.GetInt16(idr, "bp2kom"), AlriDor.Data.GetNullOrData.GetInt32(idr, "bp2kod"));
							// Because && binds tighter than ||, the test is (first code group and
							// id_ha <= 16) or (second group and id_ha <= 7). For example, id_ha 10
							// passes for the first group but not the second. Matching rows first
							// try GetBlobMischMaschToString with a list of code pages, and fall
							// back to the normal decode when that gives null.
							if((Zakaznik.IsCurrent("VELLAFEN_A") || Zakaznik.IsCurrent("VELLAFEN_AA") || Zakaznik.IsCurrent("VELLAFEN_AB") || Zakaznik.IsCurrent("VELLAFEN_M")) && id_ha <= 16 || (Zakaznik.IsCurrent("VELLAFEN_A_SK") || Zakaznik.IsCurrent("VELLAFEN_AZ_SK") || Zakaznik.IsCurrent("VELLAFEN_M_SK")) && id_ha <= 7)
							{
								byte[] bah = AlriDor.Data.GetNullOrData.GetBlob(idr, 15, (Int32?)(short?)AlriDor.Data.GetNullOrData.GetInt16(idr, "bpj2kom"));
								String bj = null;
								AlriDor.Data.GetNullOrData.GetBlobMischMaschToString(
									bah, ref bj,
									new[] { 1200, 65001, 1250 }, 7);
								if(bj == null)
								{
									dr["poznamka_join"] = AlriDor.Data.GetNullOrData.GetDbBlobString(idr, 15, true, AlriDor.Data.GetNullOrData.GetInt16(idr, "bpj2kom"), AlriDor.Data.GetNullOrData.GetInt32(idr, "bpj2kod"));
								}
								else
								{
									dr["poznamka_join"] = bj;
								}
							}
							else
							{
								dr["poznamka_join"] = AlriDor.Data.GetNullOrData.GetDbBlobString(idr, 15, true, AlriDor.Data.GetNullOrData.GetInt16(idr, "bpj2kom"), AlriDor.Data.GetNullOrData.GetInt32(idr, "bpj2kod"));
							}
							// For one customer code, an empty blob note is replaced by the
							// plain-text column of the same side, for both notes.
							if(Zakaznik.IsCurrent("CSI"))
							{
								String s1 = AlriDor.Data.GetNullOrData.GetString(dr["poznamka"], true);
								String s2 = AlriDor.Data.GetNullOrData.GetString(idr, "poznamka", "", true);
								if(String.IsNullOrEmpty(s1) && !String.IsNullOrEmpty(s2))
									dr["poznamka"] = s2;
								String s3 = AlriDor.Data.GetNullOrData.GetString(dr["poznamka_join"], true);
								String s4 = AlriDor.Data.GetNullOrData.GetString(idr, "poznamka_join", "", true);
								if(String.IsNullOrEmpty(s3) && !String.IsNullOrEmpty(s4))
									dr["poznamka_join"] = s4;
							}
							break;
						default:
							break;
					}
					// The query always treats sta_edt 2 as the main side. When the caller asks for
					// sta_edt 1, notes, points and levels are swapped so the obd columns show the
					// requested side.
					if(sta_edt == 1)
					{
						object O = dr["poznamka"];
						dr["poznamka"] = dr["poznamka_join"];
						dr["poznamka_join"] = O;
						O = dr["body_obd"];
						dr["body_obd"] = dr["body_join"];
						dr["body_join"] = O;
						O = dr["hodn_obd"];
						dr["hodn_obd"] = dr["hodn_join"];
						dr["hodn_join"] = O;
					}
					ret.Rows.Add(dr);
				}
			}
			finally
			{
				// The reader is closed even when a row throws. In that case zalKompetence is not
				// updated, because the assignment after the loop is not reached.
				if(idr != null)
				{
					if(!idr.IsClosed) idr.Close();
					idr.Dispose();
				}
			}
			// The averages are complete only after every row has been read, so a second pass gives
			// each row the same totals. For example, weights 1 and 3 make soucet_vah 4 on both
			// rows. For sta_edt 1 the averages are swapped to match the swapped columns.
			foreach(System.Data.DataRow dr in ret.Rows)
			{
				if(sta_edt == 1)
				{
					dr["prumer"] = VPJ.Value == null ? 0.0d : (double)VPJ.Value;
					dr["prumer_join"] = VP.Value == null ? 0.0d : (double)VP.Value;
					dr["soucet_vah_obd"] = VPJ.SumaVah;
					dr["soucet_vah_join"] = VP.SumaVah;
				}
				else
				{
					dr["prumer"] = VP.Value == null ? 0.0d : (double)VP.Value;
					dr["prumer_join"] = VPJ.Value == null ? 0.0d : (double)VPJ.Value;
					dr["soucet_vah_obd"] = VP.SumaVah;
					dr["soucet_vah_join"] = VPJ.SumaVah;
				}
				dr["prumer_poz"] = VPO.Value == null ? 0.0d : (double)VPO.Value;
				dr["soucet_vah"] = SumaVah;
			}
			// The same instance is returned to later calls with the same key, so changes a caller
			// makes to it are seen by those calls.
			zalKompetence = ret;
			return ret;
		}

		/// <summary>
		/// This overload always queries and does not cache. It returns one row per item, per
		/// sta_edt and per level of the scale version recorded in hz_hist_verzi for the rating's
		/// action. Rows are ordered by item, sta_edt and level, highest level first. Position 10 in
		/// the reader is b.informace, the level definition from hz_kost.
		/// </summary>
		public static System.Data.DataTable Cisel_Hodnoty(int Id, string retTableName = "cisel_kompetence")
		{
			System.Data.DataTable result = new System.Data.DataTable(retTableName);
			result.Columns.Add("kompetence", typeof(string));
			result.Columns.Add("kompetence_vyznam", typeof(string));
			result.Columns.Add("kompetence_popis", typeof(string));
			result.Columns.Add("typ_kompetenci", typeof(short));
			result.Columns.Add("nazev_typu", typeof(string));
			result.Columns.Add("sta_edt", typeof(string));
			result.Columns.Add("cislo", typeof(int));
			result.Columns.Add("poradi", typeof(int));
			result.Columns.Add("vyznam", typeof(string));
			result.Columns.Add("id_blob", typeof(int));
			result.Columns.Add("popis", typeof(string));

			String prikaz = "SELECT p.pozadavek, k.vyznam, k.popis, k.typ_kompetenci, typy.nazev_typu, p.sta_edt, stu.id_stupne_komp, stu.poradi_stupne, stu.popis_stupne, kost.id_definice, b.informace " +
						"FROM hz_hod_hla h " +
						"INNER JOIN hz_hod_pol p ON h.id = p.idp " +
						"INNER JOIN kompetence k ON p.pozadavek = k.cislo " +
						"LEFT OUTER JOIN kompetence_typy typy ON typy.typ_kompetenci = k.typ_kompetenci " +
						"INNER JOIN hz_hist_verzi his ON h.id_ha = his.id_akce AND k.typ_kompetenci = his.typ_kompetenci " +
						"INNER JOIN kompeten_stupne stu ON his.verze_stupnu = stu.verze_stupnu " +
						"LEFT OUTER JOIN hz_kost kost ON stu.id_stupne_komp = kost.id_stupne AND p.pozadavek = kost.id_kompetence " +
						"LEFT OUTER JOIN info_blob b ON kost.id_definice = b.id AND (b.pouziti = 9) " +
						"WHERE h.id = " + Id.ToString() + " ORDER BY p.pozadavek, p.sta_edt, stu.poradi_stupne DESC";


			System.Data.IDataReader rd = null;
			try
			{
				for(rd = AlriDor.Data.SqlPrikaz.ExecuteReader(prikaz); rd.Read(); )
				{
					System.Data.DataRow rw = result.NewRow();
					rw["kompetence"] = AlriDor.Data.GetNullOrData.GetString(rd, "pozadavek", String.Empty);
					rw["kompetence_vyznam"] = AlriDor.Data.GetNullOrData.GetString(rd, "vyznam", String.Empty);
					rw["kompetence_popis"] = AlriDor.Data.GetNullOrData.GetString(rd, "popis", String.Empty);
					rw["typ_kompetenci"] = AlriDor.Data.GetNullOrData.GetDbInt16(rd, "typ_kompetenci");
					rw["nazev_typu"] = AlriDor.Data.GetNullOrData.GetString(rd, "nazev_typu", String.Empty);
					rw["sta_edt"] = AlriDor.Data.GetNullOrData.GetDbInt32(rd, "sta_edt");
					rw["cislo"] = AlriDor.Data.GetNullOrData.GetDbInt32(rd, "id_stupne_komp");
					Int16 poradi = AlriDor.Data.GetNullOrData.GetInt16(rd, "poradi_stupne", 0);
					rw["poradi"] = poradi;
					// When the translated level name is empty, the order number is used instead,
					// so poradi 3 shows as "3".
					String vyznam = AlriDor.Data.GetNullOrData.GetStringPreklad(rd, "popis_stupne", String.Empty);
					if(vyznam == String.Empty)
						rw["vyznam"] = poradi.ToString();
					else
						rw["vyznam"] = vyznam;
					rw["id_blob"] = AlriDor.Data.GetNullOrData.GetDbInt32(rd, "id_definice");
					String popis = AlriDor.Data.GetNullOrData.GetBlobString(rd, 10, true);
					popis = popis == null ? String.Empty : popis;
					// A null definition becomes empty, then is trimmed and translated.
					rw["popis"] = Obecne.Slovnik.GetPreklad(popis.Trim());
					result.Rows.Add(rw);
				}
			}
			finally
			{
				if(rd != null)
				{
					if(!rd.IsClosed) rd.Close();
					rd.Dispose();
				}
			}
			return result;
		}
		
		/// <param name="Id">Идентификатор</param>
		[global::System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public System.Data.DataTable Cisel_Hodnoty(int Id, int typ_kompetenci, string kompetence, short sta_edt)
		{
			// A null kompetence becomes "" so that both the key and the filter below can use it.
			kompetence = kompetence == null ? "" : kompetence.Trim();
			String zalCiselKompTableName = "ver_cisel_" + Id.ToString() + "_" + kompetence + "_" + sta_edt.ToString() + "_" + Globals.OsCisloAktUser.ToString();
			if(zalCiselKomp != null && zalCiselKomp.TableName == zalCiselKompTableName)
			{
				return zalCiselKomp;
			}

			// The buffer holds every item of the rating for the current user and is filled once.
			// Later calls for other items or sides filter it without a new query.
			String zalCiselBuffTableName = "buff_name_" + Id.ToString() + "_" + Globals.OsCisloAktUser.ToString();
			if(((zalCiselBuff == null) ? "" : zalCiselBuff.TableName) != zalCiselBuffTableName)
			{
				zalCiselBuff = Cisel_Hodnoty(Id, zalCiselBuffTableName);
			}

			System.Data.DataTable result = new System.Data.DataTable(zalCiselKompTableName);

			if(zalCiselBuff.Rows.Count != 0)
			{
				global::System.Data.DataRow[] x = zalCiselBuff.Select("kompetence = " + AlriDor.Data.SqlPrikaz.ValueToString(kompetence) +
					"AND sta_edt = " + sta_edt.ToString());
				if(x.Length != 0)
				{
					// CopyToDataTable is reached only when rows matched. Removing the columns
					// leaves cislo, poradi, vyznam and popis.
					result = System.Data.DataTableExtensions.CopyToDataTable(x);
					result.Columns.Remove("kompetence");
					result.Columns.Remove("kompetence_vyznam");
					result.Columns.Remove("kompetence_popis");
					result.Columns.Remove("typ_kompetenci");
					result.Columns.Remove("nazev_typu");
					result.Columns.Remove("sta_edt");
					result.Columns.Remove("id_blob");
				}
			}

			// An empty table is cached too. The name is set again because a copied table does not
			// carry the key name, and the cache check needs it.
			zalCiselKomp = result;
			zalCiselKomp.TableName = zalCiselKompTableName;
			return result;
		}

		[global::System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
		public void Update_Kompetence(int? body_poz, int? body_obd, string poznamka, int? body_join, string poznamka_join,
							int original_idp, short original_sta_edt, string original_pozadavek, object original_body_obd, object original_body_join,
							object original_poznamka, object original_poznamka_join)
		{
			ParamsH p0 = new ParamsH();
			// Text checks run only when notes are plain text. In blob mode the notes go to
			// SaveTextToInfoBlob without these checks.
			if(p0["komp_poznamka_v"] != "2")
			{
				AlriDor.Security.InputChecker.Text(poznamka, "Poznámka");
				AlriDor.Security.InputChecker.Text(poznamka_join, "Poznámka");
			}
			if (Zakaznik.IsCurrent("CSI"))
			{
				Int16? pbodOld = GetNullOrData.GetInt16(original_body_obd);
				String porOld = GetNullOrData.GetString(original_poznamka, true);
				String por = GetNullOrData.GetString(poznamka, true);
				// For one customer code, on the sta_edt 2 row, a changed level with an unchanged
				// note makes the note become the default definition of the new level from hz_kost.
				if (original_sta_edt == 2 && body_obd != null && (int?)pbodOld != body_obd && por == porOld)
				{
					//načtu poznámku z defaultu
					poznamka = Data.SqlPrikaz.ExecuteScalarBlobString(
						"SELECT b.informace FROM hz_kost k "
						+ "INNER JOIN info_blob b ON b.id = k.id_definice AND b.pouziti = 9 WHERE k.id_kompetence = "
							+ SqlPrikaz.ValueToString(original_pozadavek) + " AND k.id_stupne = " + Data.SqlPrikaz.ValueToString(body_obd));
				}
				// Any change of level for that customer code deletes the service rating of this
				// rating id.
				if ((int?)pbodOld != body_obd)
				{
					Hodnoceni.SluzebniHodnoceni.Delete(original_idp);
				}
			}

			int? id_poznamky = null, id_poznamky_join = null;
			String body_poz_str = body_poz != null ? body_poz.ToString() : "null",
					body_obd_str = body_obd != null ? body_obd.ToString() : "null",
					body_join_str = body_join != null ? body_join.ToString() : "null";
			if(p0["komp_poznamka_v"] == "2")
			{
				// In blob mode the note ids of this row and of its counterpart with the other
				// sta_edt are read first. SaveTextToInfoBlob then updates or creates the blobs and
				// returns the ids through ref, and the UPDATEs below store those ids.
				id_poznamky = Data.SqlPrikaz.ExecuteScalarInt32(
						"SELECT id_poznamky FROM hz_hod_pol WHERE " +
							"( idp = " + original_idp.ToString() + " ) AND " +
							"(sta_edt = " + original_sta_edt.ToString() + ") AND " +
							"( pozadavek = " + Data.SqlPrikaz.ValueToString(original_pozadavek) + " )"
					);
				id_poznamky_join = Data.SqlPrikaz.ExecuteScalarInt32(
						"SELECT id_poznamky FROM hz_hod_pol WHERE " +
							"( idp = " + original_idp.ToString() + " ) AND " +
							"(sta_edt = " + (original_sta_edt == 1 ? 2 : 1).ToString() + ") AND " +
							"( pozadavek = " + Data.SqlPrikaz.ValueToString(original_pozadavek) + " )"
					);
				Data.SqlPrikaz.SaveTextToInfoBlob(
					ref id_poznamky,
					Globals.OsCislo, Globals.OsCisloPomer.CisloPom, (Int16)6,
					null, null, poznamka, true, null, null, null, true);
				Data.SqlPrikaz.SaveTextToInfoBlob(
					ref id_poznamky_join,
					Globals.OsCislo, Globals.OsCisloPomer.CisloPom, (Int16)6,
					null, null, poznamka_join, true, null, null, null, true);
			}
			else
			{
				// Plain-text notes are cut to 250 characters, for example a 300-character note
				// keeps its first 250.
				if(poznamka != null) poznamka = poznamka.Length > 250 ? poznamka.Left(250) : poznamka;
				if(poznamka_join != null) poznamka_join = poznamka_join.Length > 250 ? poznamka_join.Left(250) : poznamka_join;
			}
			// The first UPDATE targets the row with original_sta_edt and writes body_obd and
			// poznamka to it.
			String prikaz = "UPDATE hz_hod_pol SET body_obd = " + body_obd_str;
			// "0" leaves body_poz untouched; any other value writes it. The same body_poz goes to
			// both rows.
			switch(p0["komp_poz_v"])
			{
				case ("0"):
					break;
				default:
					prikaz = prikaz + ", body_poz = " + body_poz_str;
					break;
			}

			switch(p0["komp_poznamka_v"])
			{
				case ("1"):
					prikaz = prikaz + ", poznamka = " + (poznamka == null ? "null" : Data.SqlPrikaz.ValueToString(poznamka));
					break;
				case ("2"):
					prikaz = prikaz + ", id_poznamky = " + (id_poznamky == null ? "null" : id_poznamky.ToString());
					break;
			}
			prikaz = prikaz + " WHERE " +
				"( idp = " + original_idp.ToString() + " ) AND " +
				"(sta_edt = " + original_sta_edt.ToString() + ") AND " +
				"( pozadavek = " + Data.SqlPrikaz.ValueToString(original_pozadavek) + " )";
			Data.SqlPrikaz.ExecuteNonQuery(prikaz, true);
			// The second UPDATE targets the counterpart row and writes body_join and poznamka_join
			// to it. original_sta_edt 1 maps to 2, and any other value maps to 1.
			prikaz = "UPDATE hz_hod_pol SET body_obd = " + (body_join == null ? "null" : body_join_str);
			switch(p0["komp_poz_v"])
			{
				case ("0"):
					break;
				default:
					prikaz = prikaz + ", body_poz = " + body_poz_str;
					break;
			}

			switch(p0["komp_poznamka_v"])
			{
				case ("1"):
					prikaz = prikaz + ", poznamka = " + (poznamka_join == null ? "null" : Data.SqlPrikaz.ValueToString(poznamka_join));
					break;
				case ("2"):
					prikaz = prikaz + ", id_poznamky = " + (id_poznamky_join == null ? "null" : id_poznamky_join.ToString());
					break;
			}
			prikaz = prikaz + " WHERE " +
				"( idp = " + original_idp.ToString() + " ) AND " +
				"(sta_edt = " + (original_sta_edt == 1 ? 2 : 1).ToString() + ") AND " +
				"( pozadavek = " + Data.SqlPrikaz.ValueToString(original_pozadavek) + " )";
			Data.SqlPrikaz.ExecuteNonQuery(prikaz, true);
		}

		#endregion Methods 

		#region Methods Cile
		/// <summary>
		/// Reads the goal types of a rating's sta_edt 2 goals, optionally limited to one druh.
		/// </summary>
		public static System.Data.DataTable TypyCilu(int Id, int? Druh, short sta_edt)
		{
			ParamsH p0 = new ParamsH();
			String prikaz = "SELECT k.typ_cilu, typy.nazev_typu, typy.skupina AS skupina_typu, typy.vaha AS vaha_typu " +
			"FROM hz_hod_cil c " +
			"LEFT OUTER JOIN hod_krit k ON k.cislo = c.cil " +
			"LEFT OUTER JOIN cile_typy typy ON typy.typ_cilu = k.typ_cilu " +
			"WHERE c.idp = " + Id.ToString() + " AND c.sta_edt = 2";
			if(Druh != null)
				prikaz += " AND c.druh = " + Druh.ToString();
			// A per-action setting chooses which goals count. With "0" only goals that have a
			// catalogue cil count; otherwise only goals with free text count.
			if(p0["cile_cil_dddw", GetIdHa(Id)] == "0")
				prikaz += " AND c.cil IS NOT NULL";
			else
				prikaz += " AND c.text IS NOT NULL";
			prikaz += " ORDER BY k.typ_cilu";
			// ToTable with distinct set to true keeps one row per typ_cilu, nazev_typu and
			// vaha_typu combination and drops skupina_typu.
			System.Data.DataTable cislotab = AlriDor.Data.SqlPrikaz.ExecuteCommand(prikaz, true).DefaultView.ToTable(true, new String[] { "typ_cilu", "nazev_typu", "vaha_typu" });
			// When no goals are found, one row with type 0 named "Cíle" is added, so callers
			// always get at least one group.
			if(cislotab.Rows.Count == 0)
			{
				System.Data.DataRow dr = cislotab.NewRow();
				dr["typ_cilu"] = 0;
				dr["nazev_typu"] = "Cíle";
				cislotab.Rows.Add(dr);
			}
			return cislotab;
		}

		[global::System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Data.DataTable Cile(int Id, int? Druh, short sta_edt)
		{
			// Passes null as the fourth argument of the four-argument Cile overload.
			return Cile(Id, Druh, sta_edt, null);
		}
		#endregion
	}


}
