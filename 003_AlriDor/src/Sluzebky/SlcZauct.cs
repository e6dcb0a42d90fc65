/*
 * Recomputes, for one record al_ev_cislo, the domestic-currency copies of its amounts for
 * accounting. zauct_prepocti takes the rate date from its argument or from
 * sluz_cesty.zauct_kurz_dne. It then walks slc_nahrady, slc_zalohy and sluz_cesty_vyuct in turn,
 * converts foreign-currency amounts at that date, and writes a stored domestic column only where
 * the new value differs. From slc_nahrady it also sums cost plus VAT; when a row changed or the
 * stored total is NULL, it writes the rounded total to naklady. A rate error makes the result
 * false but the walk goes on, while an exception ends it with false.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Sluzebky;
using AlriDor.Funkce;

namespace AlriDor.Sluzebky
{
	public class SlcZauct
	{
		// Vraci false pokud nastala chyba a nelze provest prepocet, pokud je prepocet OK vraci true.
		public static bool zauct_prepocti(long al_ev_cislo, DateTime? ad_kurz_ke_dni, ref string as_error)
		{
			int ay = -1;
			string nahrada_ch;
			int ly_id;
			string ls_mena = Globals.KodMeny;
			decimal? nakl;
			decimal? nahr_dph;
			decimal lay_zaokr_nakl;
			KurzMeny lde_kurz_dne = new KurzMeny();
			KurzMeny lde_kurz_orig = new KurzMeny();
			MenaPrevod lnv_menaprevod = new MenaPrevod(true, false);
			decimal? nakl_tuz;
			decimal? dph_tuz;
			String ls_err0 = "Přepočet částek na tuzemskou měnu pro účetnictví skončil chybou: ";
			bool lb_ok = true;
			decimal lde_suma_nakladu = 0;
			DateTime? l_kurz_ke_dni;
			bool lb_update;
			bool lb_zmena = false;
			decimal? eval;
			// eval starts at ay, which is -1, as a marker. It stays -1 only if sluz_cesty has no
			// row for the record, and that is checked below to choose the table whose naklady is
			// updated.
			eval = ay;
			try
			{
				l_kurz_ke_dni = ad_kurz_ke_dni;
				using (IDataReader r = SqlPrikaz.ExecuteReader("select zauct_kurz_dne, naklady from sluz_cesty where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo)))
				{
					if (r.Read())
					{
						// A date passed in takes precedence over the stored zauct_kurz_dne.
						if (l_kurz_ke_dni == null)
						{
							l_kurz_ke_dni = GetNullOrData.GetDateTime(r, 0);
						}
						eval = GetNullOrData.GetDecimal(r, 1);
					}
				}
				// Without any rate date nothing is converted, and false is returned with a message
				// before any row is written.
				if (l_kurz_ke_dni == null)
				{
					as_error = ls_err0 + "Není určen datum, ke kterému se má vzít kurz pro přepočet částek do účetnictví!";
					return false;
				}

				using (IDataReader r = SqlPrikaz.ExecuteReader("select id, naklad, nahrada_mena, dph, nakl_tuz, dph_tuz from slc_nahrady where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo) + " order by nahrada_mena, id"))
				{
					while (r.Read())
					{
						ly_id = r.GetInt32(0);
						nakl = GetNullOrData.GetDecimal(r, 1).Value;
						nahrada_ch = r.GetString(2);
						nahr_dph = GetNullOrData.GetDecimal(r, 3);
						nakl_tuz = GetNullOrData.GetDecimal(r, 4, 0);
						dph_tuz = GetNullOrData.GetDecimal(r, 5, 0);
						if (nahr_dph == null)
						{
							nahr_dph = 0;
						}

						// For domestic-currency rows, the total uses cost plus VAT as read,
						// unrounded.
						lay_zaokr_nakl = nakl.Value + nahr_dph.Value;
						if (nahrada_ch != ls_mena)
						{
							// Both conversions share lde_kurz_dne and lde_kurz_orig, so they are
							// emptied first; this keeps an error from an earlier row from being
							// seen again.
							lde_kurz_dne.Empty();
							lde_kurz_orig.Empty();

							nakl = lnv_menaprevod.Prevod(nakl.Value, nahrada_ch, ls_mena, l_kurz_ke_dni.Value, ref lde_kurz_dne, ref lde_kurz_orig);
							nahr_dph = lnv_menaprevod.Prevod(nahr_dph.Value, nahrada_ch, ls_mena, l_kurz_ke_dni.Value, ref lde_kurz_dne, ref lde_kurz_orig);

							// The unrounded converted sum feeds the total before the parts are
							// rounded, so the total is rounded only once, at the end. Example:
							// converted parts of 10.004 and 0.004 add 10.008 to the total but are
							// stored as 10.00 and 0.00.
							lay_zaokr_nakl = nakl.Value + nahr_dph.Value;

							nakl = TCastka.Round(nakl.Value, 2);
							nahr_dph = TCastka.Round(nahr_dph.Value, 2);

							// A rate error sets false and replaces as_error, but the rounded
							// values are still written below; with several errors only the last
							// message remains.
							if (lde_kurz_dne.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_dne.is_error;
							}
							else if (lde_kurz_orig.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_orig.is_error;
							}
						}

						lde_suma_nakladu += lay_zaokr_nakl;

						lb_update = false;
						// A row is rewritten only when either domestic value differs from the
						// stored one, and lb_zmena records that some row changed.
						if (nakl != nakl_tuz)
						{
							lb_update = true;
						}
						if (nahr_dph != dph_tuz)
						{
							lb_update = true;
						}
						if (lb_update)
						{
							SqlPrikaz.ExecuteNonQuery("update slc_nahrady set nakl_tuz=" + SqlPrikaz.ValueToString(nakl) + ",dph_tuz=" + SqlPrikaz.ValueToString(nahr_dph) + " where id=" + SqlPrikaz.ValueToString(ly_id), true);
							lb_zmena = true;
						}
					}
                }
				// Aktualizuj tuzemske naklady
				if (lb_zmena || eval == null)
				{
					// Reached when some line changed or sluz_cesty.naklady was NULL; the summed
					// total is rounded to two places here.
					lde_suma_nakladu = TCastka.Round(lde_suma_nakladu, 2);
					var xx = (decimal)ay;
					// eval still at -1 means sluz_cesty had no row, so the total goes to
					// workfl_sluz_cesty instead; both updates match on ev_cislo only.
					if (eval == xx)
					{
						SqlPrikaz.ExecuteNonQuery("update workfl_sluz_cesty set naklady=" + SqlPrikaz.ValueToString(lde_suma_nakladu) + " where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo), true);
					}
					else
					{
						SqlPrikaz.ExecuteNonQuery("update sluz_cesty set naklady=" + SqlPrikaz.ValueToString(lde_suma_nakladu) + " where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo), true);
					}
				}

				// Advances follow the same pattern: converted and rounded only when the currency
				// is foreign, and written to castka_tuz only on change. They do not count toward
				// the naklady total.
				using (IDataReader r = SqlPrikaz.ExecuteReader("select id, castka, mena, castka_tuz from slc_zalohy where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo)))
				{
					while (r.Read())
					{
						ly_id = r.GetInt32(0);
						nakl = GetNullOrData.GetDecimal(r, 1).Value;
						nahrada_ch = r.GetString(2);
						nakl_tuz = GetNullOrData.GetDecimal(r, 3, 0);

						if (nahrada_ch != ls_mena)
						{
							lde_kurz_dne.Empty();
							lde_kurz_orig.Empty();

							nakl = TCastka.Round(lnv_menaprevod.Prevod(nakl.Value, nahrada_ch, ls_mena, l_kurz_ke_dni.Value, ref lde_kurz_dne, ref lde_kurz_orig), 2);

							if (lde_kurz_dne.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_dne.is_error;
							}
							else if (lde_kurz_orig.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_orig.is_error;
							}
						}
						if (nakl != nakl_tuz)
						{
							SqlPrikaz.ExecuteNonQuery("update slc_zalohy set castka_tuz=" + SqlPrikaz.ValueToString(nakl) + " where id=" + SqlPrikaz.ValueToString(ly_id), true);
						}
					}
				}

				// Settlement rows are keyed by radek within the record, so the update matches
				// radek and ev_cislo together.
				using (IDataReader r = SqlPrikaz.ExecuteReader("select radek, vyuct_castka, mena_na, vyuct_tuz from sluz_cesty_vyuct where ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo)))
				{
					while (r.Read())
					{
						ly_id = r.GetInt32(0);
						nakl = GetNullOrData.GetDecimal(r, 1).Value;
						nahrada_ch = r.GetString(2);
						nakl_tuz = GetNullOrData.GetDecimal(r, 3, 0);

						if (nahrada_ch != ls_mena)
						{
							lde_kurz_dne.Empty();
							lde_kurz_orig.Empty();

							nakl = TCastka.Round(lnv_menaprevod.Prevod(nakl.Value, nahrada_ch, ls_mena, l_kurz_ke_dni.Value, ref lde_kurz_dne, ref lde_kurz_orig), 2);

							if (lde_kurz_dne.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_dne.is_error;
							}
							else if (lde_kurz_orig.is_error.Length > 0)
							{
								lb_ok = false;
								as_error = ls_err0 + lde_kurz_orig.is_error;
							}
						}

						if (nakl != nakl_tuz)
						{
							SqlPrikaz.ExecuteNonQuery("update sluz_cesty_vyuct set vyuct_tuz=" + SqlPrikaz.ValueToString(nakl) + " where radek=" + SqlPrikaz.ValueToString(ly_id) + " and ev_cislo=" + SqlPrikaz.ValueToString(al_ev_cislo), true);
						}
					}
				}
			}
			catch (Exception lex_E)
			{
				lb_ok = false;
				// Any exception stops the remaining steps and returns false, and as_error gets the
				// exception type and message after the common prefix.
				as_error = ls_err0 + lex_E.GetType() + ": " + lex_E.Message;
			}
			return lb_ok;
		}
	}
}
