/*
 * Builds and stores the configuration of an org-chart schema and renders chart node data from it.
 * LoadNastaveni assembles a str_schema_komplet from the schema header, its chosen rows and roles,
 * and the remaining available rows (GetAllRadky) and roles (GetAllRoles), caching the result per
 * schema id; SaveNastaveni writes it back and drops that cache entry. GetPristupneStromy picks the
 * schemas valid on a date whose roles match the current user. RenderNodeData and
 * RenderPracMistVlastnosti turn a position's direct subordinates into chart nodes, filling each
 * chosen row through GetTextRadku.
 */
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using Telerik.Web.UI;

namespace AlriDor.Systemizace
{
	[Author("XY", "2015-04-29")]
	public class RadOrgChartLoad
	{
		/// <summary>
		/// Jméno session proměnné ve které se uchovávají načtený nastavení v cache
		/// </summary>
		public static string OrgChartDef = "OrgChartDef";

		/// <summary>
		/// Jméno session proměnné ve které se uchovává aktivní schéma
		/// </summary>
		public static string schema_session_key = "schema_key";

		/// <summary>
		/// Načíte všechny nastavení z databáze
		/// </summary>
		/// <param name="id_schema"></param>
		/// <returns></returns>
		public static str_schema_komplet LoadNastaveni(int id_schema)
		{
			str_schema_komplet retVal = new str_schema_komplet();

			// The cache key is the prefix plus the schema id, e.g. schema 5 gives "OrgChartDef.5";
			// SaveNastaveni removes an entry built the same way.
			object cache_obj = CacheInfo.GetItemFromCache(OrgChartDef + "." + id_schema.ToString());
			if (cache_obj == null)
			{
				retVal.schema = Sys_schemata.RetriveStruct(id_schema);
				retVal.radky_vybrane = Schemata_radky.Retrieve(id_schema);

				// Available rows are every row from GetAllRadky whose polozka code is not already
				// selected; the comparison uses the code only, not the description.
				List<Str_schemata_radky> vsechny = RadOrgChartLoad.GetAllRadky();
				retVal.radky_nevybrane = new List<Str_schemata_radky>();
				foreach (Str_schemata_radky it in vsechny)
				{
					if (!retVal.radky_vybrane.Exists(it2 => it2.polozka == it.polozka))
					{
						retVal.radky_nevybrane.Add(it);
					}
				}

				retVal.role_vybrane = Prv_role_schema.Retrieve(id_schema);
				// Roles are split the same way by role_id, so a role already stored for the schema
				// never appears among the unselected ones.
				var vsechny_role = RadOrgChartLoad.GetAllRoles();
				List<Str_prv_role_schema> nevybrane = new List<Str_prv_role_schema>();
				foreach (var role_nova in vsechny_role)
				{
					if (!retVal.role_vybrane.Exists(it2 => it2.role_id == role_nova.role_id))
					{
						nevybrane.Add(role_nova);
					}
				}
				retVal.role_nevybrane = nevybrane;

				// The whole structure, including both unselected lists, is stored, so later calls
				// for this id skip every database read until SaveNastaveni removes the entry.
				CacheInfo.AddItemToCache(OrgChartDef + "." + id_schema.ToString(), retVal);
			}
			else
			{
				// The cached object is cast back with as, so an entry of any other type under this
				// key yields null.
				retVal = cache_obj as str_schema_komplet;
			}

			return retVal;
		}

		private void _develop()
		{
		}

		/// <summary>
		/// Všechny existujici řádky, které je možno přidat ke schématu.
		/// </summary>
		/// <returns></returns>
		public static List<Str_schemata_radky> GetAllRadky()
		{
			List<Str_schemata_radky> retVal = new List<Str_schemata_radky>();
			DataTable pracMistaAtributy = PracMista.GetAtributy();

			foreach (DataRow it in pracMistaAtributy.Rows)
			{
				// The attribute code from the first column is parsed as an integer and padded to
				// six digits, e.g. " 57" becomes "000057", so codes compare as fixed-width
				// strings; a non-numeric value throws.
				string pt = int.Parse(it.ItemArray[0].ToString().Trim()).ToString("D6");
				// Attributes 1 and 57 collapse into a single combined row "000010", added only
				// once even when both attributes exist; GetTextRadku fills it from both
				// attributes.
				if (pt == "000001" || pt == "000057")
				{
					if (!retVal.OfType<Str_schemata_radky>().Any(x => x.polozka == "000010"))
					{
						retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000010", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Systemizované číslo%];[%Středisko%]") });

					}
				}
				else if (pt == "000010")
				{
					// Attribute 10 is listed under the key "000001", keeping the attribute's own
					// description.
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000001", polozka_popis = it.ItemArray[1].ToString().Trim() });
				}
				else if (pt == "000003")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000003", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Tarifní třída%]")});
				}
				else if (pt == "000040")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000040", polozka_popis = it.ItemArray[1].ToString().Trim() });
				}
				else if (pt == "000015")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000015", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Požadovaný stupeň vzdělání%]") });
				}
				else if (pt == "000073")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000073", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Požadavek na ŘP skupiny B%]") });
				}
				else if (pt == "000063")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000063", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Požadavek na jazykové znalosti a jejich úroveň%]") });
				}
				else if (pt == "000070")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000070", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Cizojazyčný název funkce%]") });
				}
				else if (pt == "000081")
				{
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000081", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Město výkonu práce%]") });
				}
				else
				{
					// Any attribute without a special case becomes a row keyed by its padded code
					// and described by the second column.
					retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = pt, polozka_popis = it.ItemArray[1].ToString().Trim() });
				}
			}

			// Číslo a název pracovního místa
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000020", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Číslo a název pracovního místa%]") });
			// Doplnek v pripade ze zadny Atribut / Propojenny atribut nexistuje
			if (!retVal.OfType<Str_schemata_radky>().Any(x => x.polozka == "000073"))
			{
				// Rows "000073" and "000063" are added here only when the attribute table did not
				// already produce them, so each appears once either way.
				retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000073", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Požadavek na ŘP skupiny B%]") });
			}
			if (!retVal.OfType<Str_schemata_radky>().Any(x => x.polozka == "000063"))
			{
				retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000063", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Požadavek na jazykové znalosti a jejich úroveň%]") });
			}
			// Ostatni pevne radky
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "000100", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Nadřízený%]") });
			// Codes from "100000" up are person rows; GetTextRadku with a personal number answers
			// them, not the position overload.
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100000", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Příjmení jméno%]") });
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100001", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Telefon%]") });
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100002", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Email%]") });
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100003", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Aktivní%]") });
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100004", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Mobil do práce%]") });
			retVal.Add(new Str_schemata_radky { c_radku = 1, polozka = "100005", polozka_popis = ReadGlobalResource.ZmenaTextu("[%Seniorita%]") });

			return retVal;
		}

		/// <summary>
		/// Nacte prazdne nastaveni
		/// </summary>
		/// <returns></returns>
		public static str_schema_komplet LoadNastaveni()
		{
			// An empty configuration for a new schema: nothing selected, so every available row
			// and role is offered as unselected; nothing is read from or written to the cache.
			str_schema_komplet retVal = new str_schema_komplet
			{
				schema = new str_schema(),
				radky_vybrane = new List<Str_schemata_radky>(),
				radky_nevybrane = GetAllRadky(),
				role_vybrane = new List<Str_prv_role_schema>()
			};

			retVal.role_nevybrane = GetAllRoles();
			return retVal;
		}

		/// <summary>
		/// Bundles one schema header with its selected and unselected rows and roles; it is what
		/// LoadNastaveni caches and SaveNastaveni persists.
		/// </summary>
		public class str_schema_komplet
		{
			/// <summary>
			/// Toto je struktura sys_schemata
			/// </summary>
			public str_schema schema { get; set; }

			/// <summary>
			/// V tomto seznamu jsou obsazeny vybrane radky.
			/// </summary>
			public List<Str_schemata_radky> radky_vybrane { get; set; }

			/// <summary>
			/// v tomto seznamu jsou radky. ktere mohou byt pouzity, ale zatim nejsou pouzite.
			/// </summary>
			public List<Str_schemata_radky> radky_nevybrane { get; set; }

			/// <summary>
			/// V tomto seznamu jsou obsazeny role ktere byli vybrany.
			/// </summary>
			public List<Str_prv_role_schema> role_vybrane { get; set; }

			/// <summary>
			/// v tomto seznamu jsou role. ktere mohou byt pouzity, ale zatim nejsou pouzite.
			/// </summary>
			public List<Str_prv_role_schema> role_nevybrane { get; set; }
		}

		/// <summary>
		/// Všechny přijmutelne role.
		/// </summary>
		/// <returns></returns>
		public static List<Str_prv_role_schema> GetAllRoles()
		{
			// Builds candidate roles carrying only role_id and the roleName text; id, id_schema,
			// user and timestamp stay at their defaults until saved.
			List<Str_prv_role_schema> retVal = new List<Str_prv_role_schema>();
			DataTable dt = PravaAkce.GetAllRoles();
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				Str_prv_role_schema new_role = new Str_prv_role_schema();
				new_role.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
				new_role.popisek_role = Convert.ToString(dt.Rows[i]["roleName"]);
				retVal.Add(new_role);
			}
			return retVal;
		}

		/// <summary>
		/// Uloží nastavení do databáze
		/// </summary>
		/// <param name="schema"></param>
		public static void SaveNastaveni(str_schema_komplet schema)
		{
			// An existing schema is saved by updating its header and deleting all its stored rows
			// and roles, which are then reinserted in full below, so removed selections disappear.
			if (schema.schema.id > 0)
			{
				Sys_schemata.Update(schema.schema);
				Schemata_radky.Delete(schema.schema.id);
				Prv_role_schema.Delete(schema.schema.id);
			}

			//vloz nove nastaveni
			int id_schemata = schema.schema.id;
			// Id 0 marks a new schema; Insert returns the generated id, which the selected rows
			// and roles then take.
			if (schema.schema.id == 0)
			{
				id_schemata = Sys_schemata.Insert(schema.schema);
			}

			// Every selected row and role is re-stamped with the schema id before insert, so items
			// copied from another schema or fresh from GetAllRoles get the right owner.
			foreach (Str_schemata_radky it in schema.radky_vybrane)
			{
				it.id_schema = id_schemata;
			}

			foreach (Str_prv_role_schema it in schema.role_vybrane)
			{
				it.id_schema = id_schemata;
			}

			Schemata_radky.Insert(schema.radky_vybrane);
			Prv_role_schema.Insert(schema.role_vybrane);

			// Drops the cached configuration so the next LoadNastaveni for this schema reads the
			// saved state from the database.
			CacheInfo.RemoveItemFromCache(OrgChartDef + "." + schema.schema.id.ToString());
		}

		/// <summary>
		/// Vrati text pro radek specifikace systemizace
		/// </summary>
		/// <param name="os_cislo"></param>
		/// <param name="cislo_pom"></param>
		/// <param name="ad_datum"></param>
		/// <param name="cislo"></param>
		/// <returns></returns>
		public static string GetTextRadku(decimal os_cislo, short cislo_pom, DateTime ad_datum, string cislo)
		{
			string retVal = "";
			// Resolves the person rows "100000"–"100005" for one employee; any other code returns
			// an empty string.
			if (cislo == "100000")
			{
				retVal = Pracovnik.OsCisloCeleJmeno(os_cislo);
			}
			else if (cislo == "100001")
			{
				retVal = Pracovnik.GetTelefonDoPrace(os_cislo);
			}
			else if (cislo == "100002")
			{
				retVal = Pracovnik.GetEmailDoPrace(os_cislo);
			}
			else if (cislo == "100003")
			{
				// "Ne" when Dny_Mimo.Get reports a value above zero for the single day ad_datum,
				// otherwise "Ano".
				retVal = Dny_Mimo.Get(os_cislo, ad_datum, ad_datum) > 0 ? "Ne" : "Ano";
			}
			else if (cislo == "100004")
			{
				retVal = Pracovnik.GetMobil(os_cislo, null);
			}
			else if (cislo == "100005")
			{
				retVal = Pracovnik.GetSenioritu(os_cislo, cislo_pom, ad_datum);
			}
			return retVal;
		}

		/// <summary>
		/// Vrati text pro radek specifikace systemizace
		/// </summary>
		/// <param name="misto"></param>
		/// <param name="ad_datum"></param>
		/// <param name="cislo"></param>
		/// <returns></returns>
		public static string GetTextRadku(PracMisto misto, DateTime ad_datum, string cislo, int idPM, int? idSchema)
		{
			string retVal = "";
			// Parsed before any branch, so cislo must be numeric even for codes that return early;
			// the default branch uses this value as the attribute number, e.g. "000042" reads
			// attribute 42.
			int real_value = int.Parse(cislo);

			if (cislo == "000010")
			{
				// Joins attribute 57 and attribute 1 with no separator, e.g. "123" and "A1" give
				// "123A1"; a missing part contributes nothing.
				string csn = PracMisto.AtributPM(idPM, 57, ad_datum);
				string stredisko = PracMisto.AtributPM(idPM, 1, ad_datum);
				retVal = (string.IsNullOrEmpty(csn) ? string.Empty : csn);
				retVal += (string.IsNullOrEmpty(stredisko) ? string.Empty : stredisko);
				return retVal;
			}
			if (cislo == "000020")
			{
				return PracMisto.CelyNazev(misto.Id);
			}
			if (cislo == "000003")
			{
				string tt = PracMisto.AtributPM(idPM, 3, ad_datum);
				retVal = (string.IsNullOrEmpty(tt) ? string.Empty : tt);
			}
			else if (cislo == "000015")
			{
				string svzd = PracMisto.AtributPM(idPM, 15, ad_datum);
				retVal = (string.IsNullOrEmpty(svzd) ? string.Empty : svzd);
			}
			else if (cislo == "000063")
			{
				// Each linked property with non-empty text contributes "text:linked text " with a
				// trailing space.
				var vlast = misto.VlastnostiAtributuPropojene(63);
				StringBuilder vlastnostiTexty = new StringBuilder();
				foreach (var it in vlast)
				{
					if (!string.IsNullOrEmpty(it.Vlastnost.HodnotaText))
					{
						vlastnostiTexty.Append(it.Vlastnost.HodnotaText + ":" + it.Propojena1.HodnotaText + " ");
					}
				}
				retVal = vlastnostiTexty.ToString();

			}
			else if (cislo == "000070")
			{
				string malovyKlic = "";
				string pj = PracMisto.AtributPM(idPM, 70, ad_datum);
				retVal = (string.IsNullOrEmpty(pj) ? string.Empty : pj);
				if (!string.IsNullOrEmpty(pj))
				{
					// A non-empty value is looked up in univ_cisel list 45 and shown as "value -
					// meaning".
					malovyKlic = Data.SqlPrikaz.ExecuteScalarString("SELECT vyznam FROM univ_cisel WHERE id = 45 AND cislo = " + int.Parse(pj.Trim())).Trim();
					retVal = retVal + " - " + malovyKlic;
				}
			}
			else if (cislo == "000044")
			{
				StringBuilder osvedceni = new StringBuilder();
				List<StrPracmistoVlastnost> osv = misto.VlastnostiAtributu(26);
				for (int i = 0; i < osv.Count; i++)
				{
					// Each value of attribute 26 is looked up in sko_cisl type 3; only non-empty
					// texts are collected, comma-separated.
					string text_osve = Data.SqlPrikaz.ExecuteScalarStringPreklad("select text_osve from sko_cisl where typ='3' and cislo=" + long.Parse(osv[i].Hodnota.ToString().Trim()), "").Trim();
					if (!string.IsNullOrEmpty(text_osve))
					{
						osvedceni = osvedceni.Append(text_osve + ",");
					}
				}
				// Removes the last comma, so texts "A" and "B" give "A,B"; with no texts the
				// result stays empty.
				if (osvedceni.Length > 0)
				{
					osvedceni = osvedceni.Remove(osvedceni.Length - 1, 1);
				}
				retVal = osvedceni.ToString();
			}
			else if (cislo == "000073")
			{
				var vlastProp = misto.VlastnostiAtributuPropojene(73);
				StringBuilder sb = new StringBuilder();
				foreach (var item in vlastProp)
				{
					if (!string.IsNullOrEmpty(item.Vlastnost.HodnotaText))
					{ sb.Append("ŘP skup. B:praxe " + item.Propojena1.HodnotaText.Trim() + " let,"); }
				}
				// Entries read like "ŘP skup. B:praxe 3 let" and are joined by commas; the final
				// comma is cut.
				if (sb.Length > 0) { sb.Remove(sb.Length - 1, 1); }
				retVal = sb.ToString();
			}
			else if (cislo == "000081")
			{
				var vlastnost = misto.VlastnostiAtributu(81);
				// Only the first value of attribute 81 is used, as a parameter for the building
				// lookup; with no value the row stays empty.
				if (vlastnost.Count > 0 && !string.IsNullOrEmpty(vlastnost[0].Hodnota))
				{
					string query = "SELECT nazev_obce FROM cis_budov WHERE kod_budovy = @cislo ";
					ParametryPrikazu parametr = new ParametryPrikazu();
					parametr.Add(new VelmeZo("cislo", DbType.String, vlastnost[0].Hodnota.Trim()));
					retVal = SqlPrikaz.ExecuteScalarString(query, parametr);
				}
			}
			else if (cislo == "000100")
			{
				retVal = NajdiNadrizenaMista.NadrizenyJmeno(misto.Id, ad_datum, true);
			}
			else if (cislo == "000040")
			{
				string ou = PracMisto.AtributPM(idPM, 40, ad_datum);
				if (!string.IsNullOrEmpty(ou))
				{
					retVal = SqlPrikaz.ExecuteScalarString($"SELECT nazev FROM org_utvar WHERE cislo = {int.Parse(ou)}").SafeTrim();
				}
			}
			else
			{
				retVal = PracMisto.AtributPM(idPM, real_value, ad_datum);
			}

			// Null from any lookup is normalized, so callers always get a string.
			if (string.IsNullOrEmpty(retVal))
			{
				retVal = "";
			}
			return retVal;
		}

		/// <summary>
		/// Načte seznam systemizací na dané datum. které jou vhodné pro uživatele přihlášeného na této instanci systému.
		/// </summary>
		/// <returns></returns>
		public static List<str_schema> GetPristupneStromy()
		{
			return RadOrgChartLoad.GetPristupneStromy(DateTime.Now.Date);
		}

		/// <summary>
		/// Načte seznam systemizací platných dané datum a které jsou vhodné pro uživatele přihlášeného na této instanci systému.
		/// </summary>
		/// <param name="datum"></param>
		/// <returns></returns>
		public static List<str_schema> GetPristupneStromy(DateTime datum)
		{
			BraneVio.WriteLine("AlriDor.systemizace", "GetPristupneStromy start");
			List<str_schema> retVal = new List<str_schema>();
			// Role ids of the current user; a user with no roles gets an empty list.
			int[] user_roly = PravaAkce.GetUserRoleIDs(Globals.User);
			foreach (str_schema it in Sys_schemata.RetriveStruct())
			{
				// A null start or end date counts as open, so a schema with neither date is valid
				// on any date.
				if ((it.datum_od <= datum || it.datum_od == null) && (it.datum_do >= datum || it.datum_do == null))
				{
					// Goes through LoadNastaveni, so each candidate schema's roles come from the
					// cache after the first load.
					RadOrgChartLoad.str_schema_komplet detailni_schema = RadOrgChartLoad.LoadNastaveni(it.id);
					bool je_priste = false;
					foreach (int it2 in user_roly)
					{
						// The schema is accessible as soon as any one user role is among its
						// selected roles.
						if (detailni_schema.role_vybrane.FindIndex(rox => rox.role_id == it2) > -1)
						{
							je_priste = true;
							break;
						}
					}
					if (je_priste)
					{
						retVal.Add(it);
					}
				}
			}
			BraneVio.WriteLine("AlriDor.systemizace", "GetPristupneStromy end");
			return retVal;
		}

		/// <summary>
		/// Najde vychozi pracovni misto pri prvotnim otevirani systemizace
		/// </summary>
		/// <param name="_str_schema"></param>
		/// <param name="obdobi"></param>
		/// <returns></returns>
		public static int GetVychoziPM(RadOrgChartLoad.str_schema_komplet _str_schema, DateTime obdobi)
		{
			BraneVio.WriteLine("AlriDor.systemizace", "GetVychoziPM start");
			// Starts from the position held on obdobi by the current user, or by the person they
			// stand in for.
			int id_pracovniho_mista = Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, obdobi);
			// Without the schema's prava flag the chart opens at the topmost position above that
			// one; a result of zero or less keeps the user's own position.
			if (!_str_schema.schema.prava)
			{
				int id_nejvyssiho_mista = (int)NajdiNadrizenaMista.NejvyssikMistu(id_pracovniho_mista, obdobi);
				if (id_nejvyssiho_mista > 0)
				{
					id_pracovniho_mista = id_nejvyssiho_mista;
				}
			}
			BraneVio.WriteLine("AlriDor.systemizace", "GetVychoziPM end");
			return id_pracovniho_mista;
		}

		/// <summary>
		/// Najde pracovní místa, které vstoupi do schematu Diagramu. Pouzivana v metode diagram item Databinding
		/// </summary>
		/// <param name="id_mista">ID  pracovního místa od kter ybyli nalezeny</param>
		/// <param name="id_stromu">ID schemata orgchart</param>
		/// <param name="datum">vybrany datum</param>
		/// <param name="pm_vse"> bool zda zobrazovat vse</param>
		/// <returns>Seznam uzlů diagramu</returns>
		public static List<OrgChartNodeData>  RenderNodeData(int id_mista, int id_stromu, DateTime datum, bool pm_vse)
		{
			List<OrgChartNodeData> retVal = new List<OrgChartNodeData>();
			// Only direct subordinates are turned into nodes; deeper levels come from later calls
			// with a subordinate's id.
			int[] podrizeneOdId = NajdiPodrizeneMista.GetJenPrimePodrizene(id_mista, datum);
			for (int i = 0; i < podrizeneOdId.Length; i++)
			{
				// Unless pm_vse is set, positions with no employment relations on the date are
				// skipped.
				if(pm_vse || Prac_pom.GetPomeryPodleMista(podrizeneOdId[i], datum).Count != 0)
				{
					OrgChartNodeData selectedRow = new OrgChartNodeData();
					// Node fields come from the schema's row selection; the node id is the
					// position id as text.
					List<OrgChartRenderedFieldData> rendered_pm_vlastnosti = RenderPracMistVlastnosti(podrizeneOdId[i], id_stromu, datum, false);
					selectedRow.RenderedFieldsData.AddRange(rendered_pm_vlastnosti);
					selectedRow.Id = podrizeneOdId[i].ToString();
					retVal.Add(selectedRow);
				}
			}
			return retVal;
		}


		/// <summary>
		/// Načtě vlastnosti pracovniho místa vybrané v daném schématu
		/// </summary>
		/// <param name="id_mista">ID pracovniho místa, jehož vlastnosti se budou načítat</param>
		/// <param name="id_stromu">ID schemata</param>
		/// <param name="datum">Zvolene datum</param>
		/// <returns>List vlastnosti v RadOrgChartu</returns>
		public static List<OrgChartRenderedFieldData>  RenderPracMistVlastnosti(int id_mista, int id_stromu, DateTime datum, Boolean expandUp)
		{
			List<OrgChartRenderedFieldData> retVal = new List<OrgChartRenderedFieldData>();
			RadOrgChartLoad.str_schema_komplet _str_schema = RadOrgChartLoad.LoadNastaveni(id_stromu);
			PracMisto misto = new PracMisto(id_mista, datum);
			// Only selected rows of type "p" are rendered, in their stored order.
			foreach (Str_schemata_radky it in _str_schema.radky_vybrane.Where(pom => pom.typ == "p").ToList())
			{
				OrgChartRenderedFieldData _novy_value = new OrgChartRenderedFieldData();
				string radek_nazev = "";
				string radek_text = RadOrgChartLoad.GetTextRadku(misto, datum, it.polozka, id_mista, id_stromu);
				// Schema 1 uses fixed short labels per code; other schemas show each row's full
				// description.
				if (id_stromu == 1)
				{
					if (it.polozka == "000010")
					{
						radek_nazev = "Sys. č.;střed";
					}
					else if (it.polozka == "000015")
					{
						radek_nazev = "Vzd.";
					}
					else if (it.polozka == "000040")
					{
						radek_nazev = "Org. Jednotka";
					}
					else if (it.polozka == "000044")
					{
						radek_nazev = "Osv.";
					}
					else if (it.polozka == "000063")
					{
						radek_nazev = "Jazyk";
					}
					else if (it.polozka == "000073")
					{
						radek_nazev = "Řidič. Pr. skup B";
					}
					else if (it.polozka == "000081")
					{
						radek_nazev = "Město";
					}
					else if (it.polozka == "000100")
					{
						radek_nazev = "Nadřízený";
					}
					else if (it.polozka != "000020" && it.polozka != "100002" && it.polozka != "000100")
					{
						// Other codes are cut to their first 8 characters; "000020" and "100002"
						// get an empty label.
						radek_nazev = it.polozka_popis.Left(8);
					}
				}
				else
				{
					radek_nazev = it.polozka_popis;
				}
				_novy_value.Label = radek_nazev;
				_novy_value.Text = radek_text;
				retVal.Add(_novy_value);
			}

			bool isExpandable = false;
			// A trailing "expandable" field, "true" or "false", tells whether the position has
			// direct subordinates.
			if (NajdiPodrizeneMista.GetJenPrimePodrizene(id_mista, datum).Count() > 0)
				isExpandable = true;
				retVal.Add(new OrgChartRenderedFieldData() {Label = "expandable", Text = isExpandable.ToString().ToLower()});

			return retVal;
		}
	}
}
