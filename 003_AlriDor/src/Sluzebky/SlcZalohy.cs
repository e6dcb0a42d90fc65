/*
 * Static data-object methods read and write advance rows for one ev_cislo, in a form a bound grid
 * can use as its data source. Each method that takes tabulka, except Find, first reduces it to one
 * of two fixed tables: workfl_slc_zalohy for the two workflow names and slc_zalohy for anything
 * else, so only those names reach the SQL text. Select fills DataTableSlcZalohy and pads it with
 * blank rows whose id is 0. Update treats original_id 0 as a new row and calls Insert, and treats
 * a stored row whose amount and currency were cleared as a Delete. The count helpers read
 * slc_zalohy first and fall back to workfl_slc_zalohy, while the sum picks its table by whether
 * sluz_cesty has the record.
 */
using System;
using AlriDor.Data;
using System.ComponentModel;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Sluzebky;

namespace AlriDor.Sluzebky {
	/// <summary>
	/// Zde je uveden pomocny trida pro sluzebni cesty
	/// </summary>
	[DataObject]
	public class SlcZalohy {

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTableSlcZalohy Select(string tabulka, int ev_cislo, int pocetPrazdnychRadku)
		{
			// id 0 means no id filter, so every row of the record is loaded.
			return Select(tabulka, ev_cislo, pocetPrazdnychRadku, 0);
		}
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTableSlcZalohy Select(string tabulka, int ev_cislo, int pocetPrazdnychRadku, int id)
		{
			// Both workflow names map to workfl_slc_zalohy; every other value, null included, maps
			// to slc_zalohy.
			if (tabulka == "workfl_sluz_cesty" || tabulka == "workfl_slc_zalohy")
			{
				tabulka = "workfl_slc_zalohy";
			}
			else
			{
				tabulka = "slc_zalohy";
			}

			DataTableSlcZalohy dt = new DataTableSlcZalohy();
			// With ev_cislo of 0 or less the database is not queried, and the result holds only
			// the blank rows added below.
			if (ev_cislo > 0) {
				ParametryPrikazu p = new ParametryPrikazu();
				p.Add(new VelmeZo("ev_cislo", ev_cislo));
				string sql = "select id,druh,castka,mena,poz_dne,poz_osc,schv_dne,schv_osc,vypl_dne,vypl_osc,vypl_jak,vypl_doklad,cis_bk,zauct_dne from "+tabulka+" where ev_cislo=@ev_cislo";
				// A positive id narrows the result to that single row; the @id parameter is added
				// only in that case.
				if (id > 0)
				{
					sql += " and id=@id";
					p.Add(new VelmeZo("id", id));
				}
				using (IDataReader r = SqlPrikaz.ExecuteReader(sql, ref p))
				{
					while (r.Read())
					{
						DataRow dr = dt.NewRow();
						dr["id"] = GetNullOrData.GetDbInt32(r, "id");
						// ev_cislo is not in the select list, so it is copied from the argument.
						dr["ev_cislo"] = ev_cislo;
						string druh = GetNullOrData.GetString(r, "druh", true);
						dr["druh"] = druh;
						dr["druh_display"] = SlcCisCn.Nazev(druh);
						dr["castka"] = GetNullOrData.GetDbDecimal(r, "castka");
						dr["mena"] = GetNullOrData.GetDbString(r, "mena", true);
						dr["poz_dne"] = GetNullOrData.GetDbDateTime(r, "poz_dne");
						decimal poz_osc = GetNullOrData.GetDecimal(r, "poz_osc", 0);
						dr["poz_osc"] = poz_osc;
						// A zero person number stands for none: the display text stays empty and
						// no name lookup runs. The same rule applies to schv_osc and vypl_osc.
						dr["poz_osc_display"] = poz_osc == 0 ? "" : Pracovnik.TitulPrijmeniJmeno(poz_osc);
						dr["schv_dne"] = GetNullOrData.GetDbDateTime(r, "schv_dne");
						decimal schv_osc = GetNullOrData.GetDecimal(r, "schv_osc", 0);
						dr["schv_osc"] = schv_osc;
						dr["schv_osc_display"] = schv_osc == 0 ? "" : Pracovnik.TitulPrijmeniJmeno(schv_osc);
						dr["vypl_dne"] = GetNullOrData.GetDbDateTime(r, "vypl_dne");
						decimal vypl_osc = GetNullOrData.GetDecimal(r, "vypl_osc", 0);
						dr["vypl_osc"] = vypl_osc;
						dr["vypl_osc_display"] = vypl_osc == 0 ? "" : Pracovnik.TitulPrijmeniJmeno(vypl_osc);
						string vypl_jak = GetNullOrData.GetString(r, "vypl_jak", true);
						dr["vypl_jak"] = vypl_jak;
						dr["vypl_jak_display"] = SlcCisZpusPlat.Nazev(vypl_jak);
						dr["vypl_doklad"] = GetNullOrData.GetDbString(r, "vypl_doklad", true);
						dr["cis_bk"] = GetNullOrData.GetDbString(r, "cis_bk", true);
						dr["zauct_dne"] = GetNullOrData.GetDbDateTime(r, "zauct_dne");
						dt.Rows.Add(dr);
					}
					r.Close();
				}
			}
			// Padding rows get id 0 and ev_cislo, and all their other columns stay DBNull. Update
			// later inserts them because their original_id is 0. Example: pocetPrazdnychRadku 2
			// with three stored rows returns five rows.
			if (pocetPrazdnychRadku > 0)
			{
				while (pocetPrazdnychRadku-- > 0)
				{
					DataRow dr = dt.NewRow();
					dr["id"] = 0;
					dr["ev_cislo"] = ev_cislo;
					dt.Rows.Add(dr);
				}
			}

			return dt;
		}

		[DataObjectMethod(DataObjectMethodType.Insert)]
		public static void Insert(string tabulka, int ev_cislo, out int id, string druh, decimal? castka, string mena, DateTime? poz_dne, decimal? poz_osc, DateTime? schv_dne, decimal? schv_osc, DateTime? vypl_dne, decimal? vypl_osc, string vypl_jak, string vypl_doklad, string cis_bk)
		{
			// A row with neither an amount nor a currency is not stored and reports id 0. A row
			// with only one of the two still goes on.
			if (castka == null && string.IsNullOrEmpty(mena))
			{
				id = 0; // Nechceme ukladat prazdne radky
				return;
			}

			if (tabulka == "workfl_sluz_cesty" || tabulka == "workfl_slc_zalohy")
			{
				tabulka = "workfl_slc_zalohy";
			}
			else
			{
				tabulka = "slc_zalohy";
			}

			string sql = "INSERT INTO " + tabulka + " (id, ev_cislo, druh, castka, mena, poz_dne, poz_osc, schv_dne, schv_osc, vypl_dne, vypl_osc, vypl_jak, vypl_doklad, cis_bk) VALUES({0}, @ev_cislo, @druh, @castka, @mena, @poz_dne, @poz_osc, @schv_dne, @schv_osc, @vypl_dne, @vypl_osc, @vypl_jak, @vypl_doklad, @cis_bk)";
			// A zero in any person field is stored as NULL, the same 0-means-none rule that Select
			// uses when reading.
			if (poz_osc == decimal.Zero)
			{
				poz_osc = null;
			}
			if (schv_osc == decimal.Zero)
			{
				schv_osc = null;
			}
			if (vypl_osc == decimal.Zero)
			{
				vypl_osc = null;
			}
			// When no requester was given, or it was zero, the current user (or the one being
			// represented) becomes the requester. poz_dne is then set to today, replacing any
			// poz_dne passed in.
			if (poz_osc == null)
			{
				poz_osc = Globals.OsCisloAktUserNeboZastupovany;
				poz_dne = DateTime.Today; // zadatel = aktualni uzivatel 
			}

			ParametryPrikazu p = new ParametryPrikazu();
			p.Add(new VelmeZo("ev_cislo", DbType.Int32, ev_cislo));
			p.Add(new VelmeZo("druh", DbType.String, druh));
			p.Add(new VelmeZo("castka", DbType.Decimal, castka));
			p.Add(new VelmeZo("mena", DbType.String, mena));
			p.Add(new VelmeZo("poz_dne", DbType.DateTime, poz_dne));
			p.Add(new VelmeZo("poz_osc", DbType.Decimal, poz_osc));
			p.Add(new VelmeZo("schv_dne", DbType.DateTime, schv_dne));
			p.Add(new VelmeZo("schv_osc", DbType.Decimal, schv_osc));
			p.Add(new VelmeZo("vypl_dne", DbType.DateTime, vypl_dne));
			p.Add(new VelmeZo("vypl_osc", DbType.Decimal, vypl_osc));
			p.Add(new VelmeZo("vypl_jak", DbType.String, vypl_jak));
			p.Add(new VelmeZo("vypl_doklad", DbType.String, vypl_doklad));
			p.Add(new VelmeZo("cis_bk", DbType.String, cis_bk));
			try
			{
				// The id value in the SQL stays as the {0} placeholder. The call gets both table
				// names with their id columns, and its result becomes the new id.
				id = SqlPrikaz.InsertWithSerial(sql, "slc_zalohy", "id", "workfl_slc_zalohy", "id", ref p, true);
			}
			catch (DBArchException ex)
			{
				// A DBArchException is logged and not rethrown; the id it carries in SerialID is
				// returned instead.
				ExceptionUtility.LogProcess(ex);
				id = ex.SerialID;
			}
		}

		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(string tabulka, int original_id, int id, int ev_cislo, string druh, decimal? castka, string mena, DateTime? poz_dne, decimal? poz_osc, DateTime? schv_dne, decimal? schv_osc, DateTime? vypl_dne, decimal? vypl_osc, string vypl_jak, string vypl_doklad, string cis_bk)
		{
			if (tabulka == "workfl_sluz_cesty" || tabulka == "workfl_slc_zalohy")
			{
				tabulka = "workfl_slc_zalohy";
			}
			else
			{
				tabulka = "slc_zalohy";
			}
			// original_id 0 marks a padding row from Select. It is inserted only when an amount is
			// given, so a row with just a currency is dropped here even though Insert would accept
			// it.
			if (original_id == 0)
			{
				if (castka != null)
				{
					Insert(tabulka, ev_cislo, out id, druh, castka, mena, poz_dne, poz_osc, schv_dne, schv_osc, vypl_dne, vypl_osc, vypl_jak, vypl_doklad, cis_bk);
				}
			}
			else
			{
				// Clearing both amount and currency of a stored row deletes it. A negative
				// original_id never deletes; it goes on to the UPDATE.
				if (original_id > 0 && castka == null && string.IsNullOrEmpty(mena))
				{
					Delete(tabulka, original_id, ev_cislo);
				}
				else
				{
					// The row is found by original_id together with ev_cislo.
					string sql = "UPDATE " + tabulka + " SET druh = @druh , castka = @castka , mena = @mena , poz_dne = @poz_dne , poz_osc = @poz_osc , schv_dne = @schv_dne , schv_osc = @schv_osc ,  vypl_dne = @vypl_dne , vypl_osc = @vypl_osc , vypl_jak = @vypl_jak , vypl_doklad = @vypl_doklad , cis_bk = @cis_bk  WHERE id=@id and ev_cislo=@ev_cislo";
					// Zero person numbers become NULL as in Insert, but unlike Insert a missing
					// requester is not filled in with the current user.
					if (poz_osc == decimal.Zero)
					{
						poz_osc = null;
					}
					if (schv_osc == decimal.Zero)
					{
						schv_osc = null;
					}
					if (vypl_osc == decimal.Zero)
					{
						vypl_osc = null;
					}
					ParametryPrikazu p = new ParametryPrikazu();
					p.Add(new VelmeZo("id", original_id));
					p.Add(new VelmeZo("ev_cislo", ev_cislo));
					p.Add(new VelmeZo("druh", DbType.String, druh));
					p.Add(new VelmeZo("castka", DbType.Decimal, castka));
					p.Add(new VelmeZo("mena", DbType.String, mena));
					p.Add(new VelmeZo("poz_dne", DbType.DateTime, poz_dne));
					p.Add(new VelmeZo("poz_osc", DbType.Decimal, poz_osc));
					p.Add(new VelmeZo("schv_dne", DbType.DateTime, schv_dne));
					p.Add(new VelmeZo("schv_osc", DbType.Decimal, schv_osc));
					p.Add(new VelmeZo("vypl_dne", DbType.DateTime, vypl_dne));
					p.Add(new VelmeZo("vypl_osc", DbType.Decimal, vypl_osc));
					p.Add(new VelmeZo("vypl_jak", DbType.String, vypl_jak));
					p.Add(new VelmeZo("vypl_doklad", DbType.String, vypl_doklad));
					p.Add(new VelmeZo("cis_bk", DbType.String, cis_bk));
					SqlPrikaz.ExecuteNonQuery(sql, ref p, true);
				}
			}
		}

		[DataObjectMethod(DataObjectMethodType.Delete)]
		public static void Delete(string tabulka, int original_id, int ev_cislo)
		{
			if (tabulka == "workfl_sluz_cesty" || tabulka == "workfl_slc_zalohy")
			{
				tabulka = "workfl_slc_zalohy";
			}
			else
			{
				tabulka = "slc_zalohy";
			}

			ParametryPrikazu p = new ParametryPrikazu();
			p.Add(new VelmeZo("id", original_id));
			p.Add(new VelmeZo("ev_cislo", ev_cislo));
			// Both id and ev_cislo must match, so an id that belongs to another record deletes
			// nothing.
			SqlPrikaz.ExecuteNonQuery("DELETE FROM " + tabulka + " WHERE id=@id and ev_cislo=@ev_cislo", ref p, true);
		}

		[DataObjectMethod(DataObjectMethodType.Delete)]
		public static void DeleteAll(string tabulka, int ev_cislo, bool i_vyplacene)
		{
			if (tabulka == "workfl_sluz_cesty" || tabulka == "workfl_slc_zalohy")
			{
				tabulka = "workfl_slc_zalohy";
			}
			else
			{
				tabulka = "slc_zalohy";
			}
			string sql = "DELETE FROM " + tabulka + " WHERE ev_cislo = @ev_cislo";
			// Unless i_vyplacene is true, rows that have a payout date are kept and only unpaid
			// advances are removed.
			if (!i_vyplacene)
			{
				sql += " and vypl_dne is null";
			}
			ParametryPrikazu p = new ParametryPrikazu();
			p.Add(new VelmeZo("ev_cislo", ev_cislo));
			SqlPrikaz.ExecuteNonQuery(sql, ref p, true);
		}

		[DataObjectMethod(DataObjectMethodType.Delete)]
		public static void DeleteAll(int ev_cislo, bool i_vyplacene)
		{
			// Does nothing unless the customer has the SluzebniCesty module. Otherwise it clears
			// the record from both tables, using the same rule for paid rows in each.
			if (Zakaznik.HasModul(AppModul.SluzebniCesty))
			{
				SlcZalohy.DeleteAll("slc_zalohy", ev_cislo, i_vyplacene);

				SlcZalohy.DeleteAll("workfl_slc_zalohy", ev_cislo, i_vyplacene);
			}
		}

		/// <summary>
		/// Uses tabulka as given, without the normalization above, and matches amount, currency and
		/// druh exactly. Returns the id and outputs the payout date and method of the first
		/// matching row read, or returns 0 with both outputs null when nothing matches.
		/// </summary>
		public static int Find(string tabulka, int ev_cislo, decimal castka, string mena, string druh, out DateTime? vypl_dne, out string vypl_jak)
		{
			vypl_dne = null;
			vypl_jak = null;
			string sql = "select id, vypl_dne, vypl_jak from " + tabulka + " where ev_cislo=@ev_cislo and castka=@castka and mena=@mena";
			if (string.IsNullOrEmpty(druh))
			{
				// An empty or null druh matches rows whose druh is NULL or an empty string.
				sql += " and (druh is null or druh='')";
			}
			else
			{
				sql += " and druh=@druh";
			}
			int id = 0;
			ParametryPrikazu p = new ParametryPrikazu();
			p.Add(new VelmeZo("ev_cislo", ev_cislo));
			p.Add(new VelmeZo("castka", castka));
			p.Add(new VelmeZo("mena", mena));
			p.Add(new VelmeZo("druh", druh));
			using (IDataReader r = SqlPrikaz.ExecuteReader(sql, ref p))
			{
				if (r.Read())
				{
					id = r.GetInt32(0);
					vypl_dne = GetNullOrData.GetDateTime(r, 1);
					vypl_jak = GetNullOrData.GetString(r, 2);
				}
				r.Close();
			}
			return id;
		}

		public static int GetPocet(int ev_cislo)
		{
			var pocet = 0;
			if (ev_cislo > 0)
			{
				ParametryPrikazu p = new ParametryPrikazu();
				p.Add(new VelmeZo("ev_cislo", ev_cislo));
				// Counts rows with a positive amount in slc_zalohy and looks at workfl_slc_zalohy
				// only when that count is 0, so the two tables are never added together. Example:
				// 2 rows in slc_zalohy and 3 in workfl_slc_zalohy return 2. Rows with zero or
				// negative amounts are not counted.
				pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_zalohy where ev_cislo=@ev_cislo and castka>0", 0, ref p);
				if (pocet == 0)
				{
					pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from workfl_slc_zalohy where ev_cislo=@ev_cislo and castka>0", 0, ref p);
				}
			}
			return pocet;
		}

		public static int GetPocetVyplacenych(int ev_cislo)
		{
			var pocet = 0;
			if (ev_cislo > 0)
			{
				ParametryPrikazu p = new ParametryPrikazu();
				p.Add(new VelmeZo("ev_cislo", ev_cislo));
				// Same fallback as GetPocet, but only rows that already have a payout date are
				// counted.
				pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_zalohy where ev_cislo=@ev_cislo and castka>0 and vypl_dne is not null", 0, ref p);
				if (pocet == 0)
				{
					pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from workfl_slc_zalohy where ev_cislo=@ev_cislo and castka>0 and vypl_dne is not null", 0, ref p);
				}
			}
			return pocet;
		}

		public static bool ZalohaZpVyplExist(int ev_cislo, string vypl_jak)
		{
			var pocet = 0;
			if (ev_cislo > 0)
			{
				ParametryPrikazu p = new ParametryPrikazu();
				p.Add(new VelmeZo("ev_cislo", ev_cislo));
				p.Add(new VelmeZo("vypl_jak", DbType.String, vypl_jak));
				// True when a positive advance with this payout method exists. The workflow table
				// is checked only when slc_zalohy has none.
				pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_zalohy where ev_cislo=@ev_cislo and castka>0 and vypl_jak=@vypl_jak", 0, ref p);
				if (pocet == 0)
				{
					pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from workfl_slc_zalohy where ev_cislo=@ev_cislo and castka>0 and vypl_jak=@vypl_jak", 0, ref p);
				}
			}
			return pocet > 0;
		}

		/// <summary>
		/// Vrati celkovou ceanu v tuzemske mene
		/// </summary>
		public static decimal GetSumaVtuzMene(int ev_cislo)
		{
			decimal suma = 0;
			if (ev_cislo > 0)
			{
				// The rate date comes from SlcFunkce.of_kurz_ke_dni for this record, so every
				// currency is converted at that one date.
				DateTime kurz_ke_dni = SlcFunkce.of_kurz_ke_dni(ev_cislo);

				ParametryPrikazu p = new ParametryPrikazu();
				p.Add(new VelmeZo("ev_cislo", ev_cislo));
				string tabulka = "slc_zalohy";
				// The table is chosen by whether sluz_cesty holds the record, not by where the
				// advances are stored. With no sluz_cesty row, the workflow table is summed.
				int pocetSluCest = SqlPrikaz.ExecuteScalar<int>("select count(*) from sluz_cesty where ev_cislo=@ev_cislo", 0, ref p);
				if (pocetSluCest == 0)
				{
					tabulka = "workfl_slc_zalohy";
				}
				// SQL sums the amounts per currency, so each currency is converted once. Example:
				// rows of 100 and 50 EUR plus 200 in the domestic currency give two groups; 150
				// EUR is converted at kurz_ke_dni and 200 is added as it is.
				using (IDataReader r = SqlPrikaz.ExecuteReader("select sum(castka), mena from " + tabulka + " where ev_cislo=@ev_cislo and castka>0 group by mena", ref p))
				{
					while (r.Read())
					{
						decimal castka = GetNullOrData.GetDecimal(r, 0, decimal.Zero);
						string mena = GetNullOrData.GetString(r, "mena", "", true);
						if (mena.Equals(Globals.KodMeny))
						{
							suma += castka;
						}
						else
						{
							suma += AlriDor.TCastka.MenaPrevod(castka, mena, Globals.KodMeny, kurz_ke_dni);
						}
					}
					r.Close();
				}
			}
			return suma;
		}
	}
}
