/*
 * Builds the rows of a job-position description report. The public Retrieve overloads find a
 * position id, either given directly or read from an employee's employment relation, fill a
 * RetrieveArgs and pass it to the inherited Retrieve(RetrieveArgs). DataBind, the override of the
 * base hook, reads those args. It loads the position's attributes valid on the date and writes
 * group/property/value rows into the inherited Table, whose columns GetSloupce declares. Besides
 * the stored attributes it can add a work-catalogue description, employee, name and number rows,
 * superior and subordinate rows, and signature data. It returns a sorted copy of Table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Systemizace;

namespace AlriDor.Sestavy {

	/// <summary>
	/// Report data source usable as a DataObject; every Select overload funnels into the same
	/// RetrieveArgs fields (IdPracmista, DatumOd, OAB1, OADec1, OsCislo).
	/// </summary>
	[DataObject]
	public class DefSestavy_pp005_64: SestavaParent {
		DataTable _table = new DataTable();

		public DefSestavy_pp005_64() { Nadpis = "[%Popis pracovního místa%]"; }

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Retrieve(decimal adc_os_cislo, short cislo_pomeru, decimal adc_dopln_os_cislo, int idPracmista, DateTime keDni, bool systemiz) {
			if (keDni == DateTime.MinValue) {
				keDni        = DateTime.Now.Date;
			}

			if (idPracmista > 0) {
				return Retrieve(idPracmista, adc_dopln_os_cislo, keDni, systemiz);
			}

			short cp = 0;
			string[] sloupce = new string[]{"id_pracmist"};
			RetrieveArgs args = new RetrieveArgs();
            args.OsCislo = adc_os_cislo;

			// A relation number of -1 means the relation valid on keDni is looked up, and its
			// number is used instead.
			if (cislo_pomeru == -1) {
				Prac_pom.Platny_Pomer(adc_os_cislo, keDni, out cp, out string cislo, out string zkratka);
			} else {
				cp = cislo_pomeru;
			}

			Prac_pom.GetPolozky(adc_os_cislo, cp, sloupce, out object[] hodnoty);
			if (hodnoty[0] == DBNull.Value) {
				throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Vybrané osobní číslo {0} nemá pro pracovní poměr {1} evidováno žádné pracovní místo.%]", adc_os_cislo, cp));
			}
			args.IdPracmista = Convert.ToInt32(hodnoty[0]);

			args.DatumOd = keDni;
			args.OAB1 = systemiz;
			// On this path OsCislo is set and OADec1 is left unset, so the employee row later
			// shows adc_os_cislo.
			return Retrieve(args);
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Retrieve(int idPracmista) {
			return Retrieve(idPracmista, -1, DateTime.Now.Date, true);
		}

		public DataTable Retrieve(int al_id, decimal dopln_os_cislo, DateTime ad_datum, bool systemiz) {
			RetrieveArgs args = new RetrieveArgs();
			args.IdPracmista = al_id;
			args.DatumOd = ad_datum;
			args.OAB1     = systemiz;
            args.OADec1 = dopln_os_cislo;
			return Retrieve(args);
		}

		/// <summary>
		/// Reads from the PracMisto attribute table dtb and appends to Table. Groups whose
		/// skupina_poradi is 0 are excluded by every Select below, so those groups never appear.
		/// </summary>
		protected override DataTable DataBind(RetrieveArgs args) {
			int  ai_id        = args.IdPracmista;
			DateTime ad_datum = args.DatumOd;
			int? pomocna;
			string skupina_nazev = "";

			PracMisto db = new PracMisto(ai_id, ad_datum);
			DataTable dtb = db.Atributy();

			// Drops attributes flagged with zuzena_sest -1. CopyToDataTable throws on an empty row
			// array, so the empty case clears dtb instead; this keeps the schema that later Select
			// calls need.
			DataRow[] radky = dtb.Select("zuzena_sest <> -1 OR zuzena_sest IS NULL");
			if (radky.Length == 0) {
				dtb.Clear();
			} else {
				dtb = radky.CopyToDataTable();
			}

			// Sorting by cislo puts attribute 3 at index 0 (trida) and 80 at index 1 (povolani).
			// The catalogue lookup runs only when exactly these two rows exist.
			DataRow[] dr_pridat = dtb.Select("cislo in (3, 80) AND ( skupina_poradi <> 0 OR skupina_poradi IS NULL )", "cislo Asc");
			string nazev, cislo;
			if (dr_pridat.Length == 2) {
				string trida   =    dr_pridat[0]["hodnota"].ToString();
				string povolani =    dr_pridat[1]["hodnota"].ToString();
				DataRow[] r2  = dtb.Select("cislo in (89) AND ( skupina_poradi <> 0 OR skupina_poradi IS NULL )", "hodnota Asc");
				List<string> al2     = new List<string>();
				short skupina = 1;
				// The values of attribute 89 are collected as an array. skupina ends as the group
				// of the last such row, or 1 when there are none.
				foreach (DataRow row in r2) {
					skupina = GetNullOrData.GetInt16(row["skupina"], 1);
					string hodnot = row["hodnota"].ToString();
					if (hodnot != null)
						al2.Add(hodnot);
				}
				string nalezeno = CisPracovniCinnost.PopisCinnosti(povolani, trida, al2.ToArray(), ad_datum);
				// A row is added only when the catalogue returns a description; literal
				// backslash-n sequences in it become HTML line breaks.
				if (nalezeno == null) {
					nalezeno = "([%Pro zadané povolání a třídu neexistuje popis v katalogu prací%])";
				} else {
					nalezeno = nalezeno.Replace("\\n", "<br/>");

					string names = PracMisto.NazevSkupinyAtributu(skupina);
					DataRow newRow = Table.Rows.Add();
					newRow["skupina"]           = skupina;
					newRow["skupina_poradi"]   = PracMisto.PoradiSkupinyAtributu(skupina);
					newRow["skupina_nazev"]    = names;
					newRow["vlastnost"]         = "[%Popis dle katalogu prací%]";
					newRow["hodnota"]           = nalezeno;
					newRow["cis_atributu"]      = 89;
				}
			}

			nazev = cislo = "";
			// Position number and name, trimmed; both stay empty if the id is not found.
			using (IDataReader dr = SqlPrikaz.ExecuteReader("select cis_pracmist, naz_pracmist " +
															" from prac_mist where id_pracmist = " + ai_id.ToString())) {
				if (dr.Read()) {
					cislo = dr[0].ToString().Trim();
					nazev = dr[1].ToString().Trim();
				}
				dr.Close();
			}


			// Attributes 7 to 10 are left out here because _vypracoval copies them into the
			// signature columns instead.
			DataRow[] dr_popis = dtb.Select("cislo not in(7,8,9,10) AND ( skupina_poradi <> 0 OR skupina_poradi IS NULL )", "skupina Asc, poradi_sestava ASC, cislo Asc");
			for (int i = 0; i < dr_popis.Length; i++) {
				pomocna = GetNullOrData.GetInt32(dr_popis[i]["id_nadrizeneho"]);
				// Only top-level attributes become rows; their children are folded into the
				// parent's value further down.
				if (!pomocna.HasValue) {
					int  al_id             = Convert.ToInt32(dr_popis[i]["id"]);
					int  skupina           = Convert.ToInt32(dr_popis[i]["skupina"]);
					int  id_skupiny, id_prav, id_akce, criteria_access;

					// Access is checked per attribute group. The attribute is skipped when the
					// group has no rights record or access is denied.
					if (PopisPM.IdPravaSkupinyAtributu((short)skupina, out id_skupiny, out id_prav, out id_akce, out criteria_access)) {
						if (PravaAkce.PristupPovolen(criteria_access)) {
							int   cislo_atrib      = Convert.ToInt32(dr_popis[i]["cislo"]);
							short opakovani        = Convert.ToInt16(dr_popis[i]["opakovani"]);
							string nazev_atrib     = dr_popis[i]["nazev"].ToString();
							string hodnota         = dr_popis[i]["hodnota_text"].ToString();
							// NUL characters in the text value become spaces. An empty text value
							// falls back to the plain hodnota column.
							if (!String.IsNullOrEmpty(hodnota)) {
								hodnota = hodnota.Replace('\0', ' ');
							}
							if (String.IsNullOrEmpty(hodnota))
								hodnota = dr_popis[i]["hodnota"].ToString();
							string ciselnik        = dr_popis[i]["ciselnik"] == DBNull.Value ? "" : dr_popis[i]["ciselnik"].ToString();
							object propojeno_s     = dr_popis[i]["propojeno_s"];
							short? propojeno_s_cis = propojeno_s == DBNull.Value ? (short?)null : Convert.ToInt16(propojeno_s);
							// Group order defaults to 99 when it is null.
							short  skp_poradi      = GetNullOrData.GetInt16(dr_popis[i]["skupina_poradi"], 99);
							skupina_nazev          = PracMisto.NazevSkupinyAtributu((short)skupina);

							// Header rows hang on index 0 of dr_popis. They are added only if that
							// first sorted row is itself top-level and its group is accessible.
							if (i == 0) {
								decimal lc_os_cislo;
								lc_os_cislo = 0;
								// OsCislo overrides OADec1. For example, OADec1 500 with OsCislo 0
								// yields 500, and OsCislo 120 yields 120. With neither set, name
								// and number stay empty.
								if (args.OADec1 > 0) {
									lc_os_cislo = args.OADec1;
								}
								if (args.OsCislo > 0) {
									lc_os_cislo = args.OsCislo;
								}
								string lca_jmeno = lc_os_cislo == 0 ? "" : Pracovnik.TitulJmenoPrijmeni(lc_os_cislo);
								DataRow dr       = Table.Rows.Add();
								// Group skupina-1 and order -1 make the employee rows sort before
								// everything else. The negative cis_atributu values -4..-1 fix
								// their order against the name and number rows.
								dr["skupina"]            = skupina-1;
								dr["skupina_poradi"]     = -1;
								dr["skupina_nazev"]      = "[%Zaměstnanec%]";
								dr["vlastnost"]          = "[%Jméno%]";
								dr["hodnota"]            = lca_jmeno;
								dr["cis_atributu"]       = -3;
								// Only the two employee rows receive the signature and validity
								// columns.
								_vypracoval(dr, ref dtb);
								dr = Table.Rows.Add();
								dr["skupina"]            = skupina-1;
								dr["skupina_poradi"]     = -1;
								dr["skupina_nazev"]      = "[%Zaměstnanec%]";
								dr["vlastnost"]          = "[%Osobní číslo%]";
								dr["hodnota"]            = lc_os_cislo == 0 ? "" : lc_os_cislo.ToString();
								dr["cis_atributu"]       = -4;
								_vypracoval(dr, ref dtb);




								dr = Table.Rows.Add();
								dr["skupina"]            = skupina;
								dr["skupina_poradi"]     = skp_poradi;
								dr["skupina_nazev"]      = skupina_nazev;
								dr["vlastnost"]          = "[%Název pracovního místa%]";
								dr["hodnota"]            = nazev;
								dr["cis_atributu"]       = -2;
								dr = Table.Rows.Add();
								dr["skupina"]            = skupina;
								dr["skupina_poradi"]     = skp_poradi;
								dr["skupina_nazev"]      = skupina_nazev;
								dr["vlastnost"]          = "[%Číslo pracovního místa%]";
								dr["hodnota"]            = cislo;
								dr["cis_atributu"]       = -1;


								// The superior and subordinate rows appear only when systemiz was
								// false.
								if (!args.OAB1) {
									ArrayList al = new ArrayList();
									// al receives the ids of superior positions; their full names
									// are joined with line breaks.
									NajdiNadrizenaMista.Get(ai_id, ad_datum, ref al);
									string txt    = "";
									for (int j = 0; j < al.Count; j++) {
										txt += PracMisto.CelyNazev(Convert.ToInt32(al[j]));
                                        if (j < al.Count - 1) {
											txt += "<br/>";
										}
									}

									// specialni vyjimky pro zakazniky
									if (Zakaznik.IsCurrent("JALRALIX")) {
										// For one customer code, the names of employees currently
										// holding each superior position are appended. This uses
										// today's date, not ad_datum.
										if (al.Count > 0) {
											txt += "<br/>";

											for (int j = 0; j < al.Count; j++) {
												List<StrPracPom> lspp = Prac_pom.GetPomeryPodleMista(Convert.ToInt32(al[j]), DateTime.Now.Date);
												for (int k = 0; k < lspp.Count; k++) {
                                                    txt += Pracovnik.TitulJmenoPrijmeni(lspp[k].OsCislo);
                                                    if (k < lspp.Count - 1) {
                                                        txt += "<br/>";
                                                    }
                                                }
                                            }
                                        }
									}

									// Group 1 is fixed here, and cis_atributu 999999 and 1000000
									// sort these two rows after the other attributes of that
									// group.
									dr = Table.Rows.Add();
									dr["skupina"]            = 1;
									dr["skupina_poradi"]     = skp_poradi;
									dr["skupina_nazev"]      = skupina_nazev;
									dr["vlastnost"]          = "[%Přímý nadřízený%]";
									dr["hodnota"]            = txt;
									dr["cis_atributu"]       = 999999;

									// volam specialni metodu pro sestavy bez sefa
									int[] ia_pp = NajdiPodrizeneMista.GetJenPrimePodrizene(ai_id, ad_datum);
									txt         = "";
									// Each direct subordinate's full name is separated by a line
									// break. For the same customer code, its current holders are
									// listed beneath it.
									foreach (int id in ia_pp) {
										if (txt.Length > 0) {
											txt += "<br/>";
										}
										txt += PracMisto.CelyNazev(id);
										if (Zakaznik.IsCurrent("JALRALIX")) {
											List<StrPracPom> lspp = Prac_pom.GetPomeryPodleMista(id, DateTime.Now.Date);
                                            if (lspp.Count > 0) {
												txt += "<br/>";
											}
											for (int k = 0; k < lspp.Count; k++) {
												txt += Pracovnik.TitulJmenoPrijmeni(lspp[k].OsCislo);
												if (k < lspp.Count - 1) {
													txt += "<br/>";
												}
											}
										}
									}

                                    dr = Table.Rows.Add();
                                    dr["skupina"] = 1;
                                    dr["skupina_poradi"] = skp_poradi;
                                    dr["skupina_nazev"] = skupina_nazev;
                                    dr["vlastnost"] = "[%Přímí podřízení%]";
                                    dr["hodnota"] = txt;
                                    dr["cis_atributu"] = 1000000;
                                }



								// specialni vyjimky pro zakazniky
								// doplnit z tabulky stupen vzdělání
								if (Zakaznik.GetCustomer() == "KRAJ_DRANEDOR" && lc_os_cislo > 0) {
									// The stored education level code is converted to text through
									// code list 1010.
									string stupen = SqlPrikaz.ExecuteScalarString("SELECT stupen FROM vzdelani WHERE os_cislo = " + lc_os_cislo);

									dr = Table.Rows.Add();
									dr["skupina"]            = 3;
									dr["skupina_poradi"]     = PracMisto.PoradiSkupinyAtributu(3);
									dr["skupina_nazev"]      = PracMisto.NazevSkupinyAtributu(3);
									dr["vlastnost"]          = "[%Stupeň vzdělání - dosažený%]";
									dr["hodnota"]            = PracMisto.AtrTextZCiselniku(1010, stupen);
									dr["cis_atributu"]       = 1010;
								}

							}


							// Each child attribute is appended as an indented line under its
							// parent, e.g. parent value "A" with child "Jazyk: EN" becomes
							// "A<br/>&nbsp&nbsp- Jazyk: EN".
							foreach (DataRow dchildr in dtb.Select("id_nadrizeneho=" + al_id.ToString(), "cislo Asc")) {
								hodnota += "<br/>&nbsp&nbsp- ";
								hodnota += dchildr["nazev"].ToString();
								hodnota += ": ";
								hodnota += dchildr["hodnota_text"].ToString();
							}

							// Ordinary attribute row. Only these rows carry poradi_sestava; the
							// added rows leave it null.
							DataRow row            = Table.Rows.Add();
							row["skupina"]         = skupina;
							row["skupina_poradi"]  = skp_poradi;
							row["skupina_nazev"]   = skupina_nazev;
							row["vlastnost"]       = nazev_atrib;
							row["hodnota"]         = hodnota;
							row["cis_atributu"]    = cislo_atrib;

							row["poradi_sestava"]  = dr_popis[i]["poradi_sestava"];


						}
					}
				}
			}

			// The sort places employee rows (order -1) first. ToTable on the view returns a new
			// table in that order.
			Table.DefaultView.Sort = "skupina_poradi ASC, skupina ASC, poradi_sestava ASC, cis_atributu ASC";
			return Table.DefaultView.ToTable();

		}


		/// <summary>
		/// Copies into newRow the text of the first attribute numbered 7, 8, 9 and 10, and the
		/// latest platnost_od in datastore. Each column is left untouched when no source row
		/// exists.
		/// </summary>
		private void _vypracoval(DataRow newRow, ref DataTable datastore) {
			DataRow[] drs2 = datastore.Select("cislo=7");
			if (drs2.Length != 0)
				newRow["vypracoval"] = drs2[0]["hodnota_text"];
			drs2 = datastore.Select("cislo=8");
			if (drs2.Length != 0)
				newRow["vypracoval_dne"] = drs2[0]["hodnota_text"];

			drs2 = datastore.Select("cislo=9");
			if (drs2.Length != 0)
				newRow["schvalil"] = drs2[0]["hodnota_text"];

			drs2 = datastore.Select("cislo=10");
			if (drs2.Length != 0)
				newRow["schvalil_dne"] = drs2[0]["hodnota_text"];

			drs2 = datastore.Select("platnost_od = MAX(platnost_od)");
			if (drs2.Length != 0)
				newRow["platnost_od"] = drs2[0]["platnost_od"];
		}

		/// <summary>
		/// Declares the output columns and their types. Names must match the column names DataBind
		/// writes, and the sort expression uses skupina_poradi, skupina, poradi_sestava and
		/// cis_atributu.
		/// </summary>
		public override SestavaSloupce GetSloupce() {
			return new SestavaSloupce()
			{
				new SestavaSloupec()
					{Nazev="skupina",         Hlavicka="Skupina",       Typ=typeof(Int32)   },
				new SestavaSloupec()
					{Nazev="skupina_nazev",   Hlavicka="Název skupiny", Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="vlastnost",       Hlavicka="Vlastnost",     Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="hodnota",         Hlavicka="Hodnota",       Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="cis_atributu",    Hlavicka="Čís. atributu", Typ=typeof(Int32)   },
				new SestavaSloupec()
					{Nazev="vypracoval",      Hlavicka="Vypracoval",    Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="vypracoval_dne",  Hlavicka="Vypracoval Dne",Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="schvalil",        Hlavicka="Schvalil",      Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="schvalil_dne",    Hlavicka="Schvalil Dne",  Typ=typeof(String)  },
				new SestavaSloupec()
					{Nazev="platnost_od",     Hlavicka="Platnost od",   Typ=typeof(DateTime)},
				new SestavaSloupec()
					{Nazev="skupina_poradi",  Hlavicka="Pořadí skupiny",Typ=typeof(Int16)   },
				new SestavaSloupec()
					{Nazev="poradi_sestava",  Hlavicka="Pořadí v sestavě",Typ=typeof(Int16) }
			};
		}
	}
}
