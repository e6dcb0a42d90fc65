/*
 * Finds the current customer's record in an embedded XML register by Globals.ICO and, when it is
 * set, Globals.ICO_EXT, and answers licensing and settings questions from that record. LoadCurrent
 * merges the record with its chain of ancestor records, linked from predek to id, and caches the
 * merged result under the CustomerInfo key. Most members read that data through GetProperty; the
 * validity and module checks take a date string from it and treat a parseable date not before
 * today as active. The remaining helpers choose a logo under ~/Images or read the name,
 * legislation and organisation type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.Dochazka;

namespace AlriDor
{
	public class Zakaznik
	{
		/// <summary>
		/// Manifest resource name of the customer register that EmbeddedFile.GetXDocument loads.
		/// </summary>
		static readonly string _embeddedFilePath = "AlriDor.Resources.Zakaznici.xml";

		/// <summary>
		/// Merged view of one register record. Properties maps element names to values, and
		/// StringDictionary stores keys in lower case, so lookups ignore case. Parents lists the
		/// ancestor ids, nearest first.
		/// </summary>
		class CurrentCustomer
        {
			public StringDictionary Properties = new StringDictionary();
			public List<string> Parents = new List<string>();
		}

		static CurrentCustomer LoadCurrent()
		{
			string ico = Globals.ICO;
			string ico_ext = Globals.ICO_EXT;
			// Without ICO there is no customer, so callers get null or false.
			if (string.IsNullOrEmpty(ico)) return null;

			var result = new CurrentCustomer();
			var cachedInfo = CacheInfo.GetItemFromCache("CustomerInfo") as CurrentCustomer;
			// The cached entry is reused when its ico equals Globals.ICO; ico_ext is not part of
			// this comparison.
			if (cachedInfo != null && cachedInfo.Properties["ico"] == ico)
            {
				return cachedInfo;
            } 

			var doc = EmbeddedFile.GetXDocument(_embeddedFilePath);
			IEnumerable<XElement> items;
			
			// Without ico_ext, only records with no ico_ext or an empty one match; with it, the
			// record's ico_ext must equal it exactly.
			if (string.IsNullOrEmpty(ico_ext))
			{
				items = doc.Descendants("zakaznik").Where(row => row.Element("ico").Value == ico
					&& (row.Element("ico_ext") == null || string.IsNullOrEmpty(row.Element("ico_ext").Value)));
            }
			else
            {
				items = doc.Descendants("zakaznik").Where(row => row.Element("ico").Value == ico
					&& (row.Element("ico_ext") != null && row.Element("ico_ext").Value == ico_ext));
			}
			if (items == null) return null;

			XElement current = null;
			// With several matches the last one is used; in develop mode an exception is thrown
			// instead, and its message depends on whether that last record has child elements.
			if (items.Count() > 1) // nekdo udelal chybu
			{
				current = items.Last();
				if (Globals.IsDevelopMode)
                {
                    if (current.HasElements)
                    {
                        throw new Exception("V registru zákazníků je více záznamů se stejným ičo! U grupy nesmí být vyplněno položka ičo ale ičo skupiny!");
                    }
                    else
                    {
                        throw new Exception("V registru zákazníků je více záznamů se stejným ičo!");
                    }
				}
            }
			else if (items.Count() == 1)
			{
				current = items.First();
			}

			// A failed lookup is not cached, so the next call parses the register again.
			if (current == null) return null;

            StringDictionary dict = new StringDictionary();
			// Duplicate child element names, compared without case, make Add throw
			// ArgumentException.
			foreach (var r in current.Elements())
			{
				dict.Add(r.Name.LocalName, r.Value);
			}

			result.Properties = dict;

			// nacteni parent elementu a prepsani hodnot staroby
			var idPredka = current.Element("predek").Value;
            // Walks up the ancestor chain until predek is blank or no record has that id. Each id
            // tried is added to Parents, even one that has no record.
            while (!string.IsNullOrWhiteSpace(idPredka))
            {
				result.Parents.Add(idPredka);
				var parent = doc.Descendants("zakaznik").Where(row => row.Element("id").Value == idPredka).FirstOrDefault();
				if (parent == null) break;

				// pokud hodnota neni vyplnena nahradi se hodnota ve vysledku
				foreach (var item in parent.Elements())
				{
					var key = item.Name.LocalName;
					var value = item.Value;

					// Nearer records win, because a value is replaced only while it is blank: once
					// the nearest ancestor fills an empty skupina, further ancestors cannot change
					// it. Keys the merged record lacks are added.
					if (dict.ContainsKey(key))
					{

						if (string.IsNullOrWhiteSpace(dict[key]))
                        {
							dict[key] = value;
						}
					}
					else
                    {
						dict.Add(key, value);
                    }
				}

				idPredka = parent.Element("predek").Value;
			}

			// The same object is returned to every later caller whose ico matches.
			CacheInfo.AddItemToCache("CustomerInfo", result);
			return result;
		}

		/// <summary>
		/// Vrati hodnotu pozadovanou vlastnosti pro aktualniho zakaznika
		/// </summary>
		public static string GetProperty(string name)
        {
			var current = LoadCurrent();
			if (current == null) return null;

			// StringDictionary returns null for a missing key, just as the no-customer case above
			// returns null.
			return current.Properties[name];
		}

		/// <summary>
		/// Kontrola jestli je zakaznik platici
		/// </summary>
		/// <param name="result">Vysledek vrací VALUE pokud ICO nalezeno a neni expirovan a modul portal je OK jinak hodnoty STATUS nebo EXCEPTION</param>
		/// <returns>Vraci true pokud je vse OK jinak vraci false</returns>
		public static bool IsValid(out string result)
		{
			// The checks run in order, and the first failure sets result to a user message and
			// returns false. An expiry date equal to today still counts as valid, and a date the
			// current culture cannot parse fails.
			if (string.IsNullOrWhiteSpace(Globals.ICO))
			{
				result = "Neznámá firma (nezjištěno IČO vlastní osoby)";
				return false;
			}

			if (GetProperty("ico") == null)
			{
				result = string.Format("Neznámá firma ({0})", Globals.ICO);
				return false;
			}

			var modulWebKXML = GetProperty("modul_webk");
			if (modulWebKXML == null) //webK už nemáme zakoupen
			{
				result = "Nemáte zakoupen modul KS Portál.";
				return false;
			}

			DateTime modulExpirationDate;
			if (DateTime.TryParse(modulWebKXML, out modulExpirationDate))
			{
				if (modulExpirationDate.Date < DateTime.Today)
				{
					result = "Vypršela platnost modulu KS Portál.";
					return false;
				}
				else
				{
					result = "OK";
					return true;
				}
			}

			result = "Platnost modulu KS Portál se nepovedlo převést na datum.";
			return false;
		}

		/// <summary>
		/// Kontrola jestli je zakaznik platici
		/// Expirace portalu se pouze poznaci do Globals.IsZakaznikExpired
		/// </summary>
		/// <param name="result">Vysledek vrací OK pokud ICO nalezeno a modul portal je zakoupen jinak popis chyby</param>
		/// <returns>Vraci true pokud je vse OK jinak vraci false</returns>
		public static bool IsValidWithoutCheckingOfExpiring(out string result)
		{
			// Runs the same checks as IsValid but does not refuse an expired module. It returns
			// true and only records expiry in Globals.IsZakaznikExpired, leaving that flag
			// unchanged when the date does not parse.
			bool docasnaPromennaProValce = false;

			if (string.IsNullOrWhiteSpace(Globals.ICO))
			{
				result = "Neznámá firma (nezjištěno IČO vlastní osoby)";
				docasnaPromennaProValce = false;
				return docasnaPromennaProValce;
			}

			if (GetProperty("ico") == null)
			{
				result = string.Format("Neznámá firma ({0})", Globals.ICO);
				docasnaPromennaProValce = false;
				return docasnaPromennaProValce;
			}

			var modulWebKXML = GetProperty("modul_webk");

			if (modulWebKXML == null) //webK už nemáme zakoupen
			{
				result = "Nemáte zakoupen modul KS Portál.";
				docasnaPromennaProValce = false;
				return docasnaPromennaProValce;
			}

			result = "OK";
			docasnaPromennaProValce = true;

			DateTime modulExpirationDate;
			if (DateTime.TryParse(modulWebKXML, out modulExpirationDate))
			{
				if (modulExpirationDate.Date < DateTime.Today)
				{
					Globals.IsZakaznikExpired = true;
				}
				else
				{
					Globals.IsZakaznikExpired = false;
				}
			}

			return docasnaPromennaProValce;
		}


		public static string GetCustomer()
		{
			return GetProperty("id");
		}

		public static string GetGroup()
		{
			return GetProperty("skupina");
		}

		/// <summary>
		/// True when customer equals the merged record's id or any ancestor id, compared with
		/// case-sensitive string equality.
		/// </summary>
		public static bool IsCurrent(string customer)
        {
			var current = LoadCurrent();
			if(current != null)
            {
				if (current.Properties["id"] == customer) return true;
				if (current.Parents.Contains(customer)) return true;
			}
			return false;
        }

		/// <summary>
		/// Each module reads its own property holding an expiry date. ZastupRole uses a fixed
		/// far-future constant. The attendance modules use one only when
		/// DochazkaFunkce.VariantaDochazky() matches: D4 and D1 need that exact variant, and
		/// Dochazka needs any variant. A module without a case keeps null and returns false.
		/// </summary>
		public static bool HasModul(AppModul modul)
        {
			string expiryDateText = null;
			switch(modul)
            {
				case AppModul.Portal:
					expiryDateText = GetProperty("modul_webk");
					break;
				case AppModul.Urad:
					expiryDateText = GetProperty("modul_urad");
					break;
				case AppModul.SocialniProgram:
					expiryDateText = GetProperty("modul_soci");
					break;
				case AppModul.SluzebniCesty:
					expiryDateText = GetProperty("modul_sluzcesty");
					break;
				case AppModul.AdaptacniProces:
					expiryDateText = GetProperty("modul_apro");
					break;
				case AppModul.ZastupRole:
					expiryDateText = "2222-02-02";
					break;
				case AppModul.Vydaje:
					expiryDateText = GetProperty("modul_vydaje");
					break;
				case AppModul.VybRiz:
					expiryDateText = GetProperty("modul_vybr");
					break;
				case AppModul.Pomucky:
					expiryDateText = GetProperty("modul_pomu");
					break;
			    case AppModul.PopisyPracovnichMist:
				    expiryDateText = GetProperty("modul_popm");
				    break;
				case AppModul.AsVyplatniListky:
					expiryDateText = GetProperty("notif_vyplatnilistky");
					break;
				case AppModul.AsHodnoceniZamestnancu:
					expiryDateText = GetProperty("notif_hodnocenizamestnancu");
					break;
				case AppModul.AsVyhodnoceniSkoleni:
				    expiryDateText = GetProperty("notif_hodnoceniskoleni");
				    break;
				case AppModul.AsUkonceniPracovnichPomeru:
					expiryDateText = GetProperty("notif_ukoncenipracovnichpomeru");
					break;
				case AppModul.AsPrenosUchazecuZlmc:
					expiryDateText = GetProperty("notif_prenosuchazecuzlmc");
					break;
				case AppModul.AsSestavaNovychUchazecu:
					expiryDateText = GetProperty("notif_sestavanoviuchazeci");
					break;
				case AppModul.AsImportMezdDoAx:
					expiryDateText = GetProperty("notif_importaxnaklmezd");
					break;
				case AppModul.AsImportPlatebDoAx:
					expiryDateText = GetProperty("notif_importaxprikazy");
					break;
				case AppModul.AsImportZamestnancuDoAx:
					expiryDateText = GetProperty("notif_importaxzamestnanci");
					break;
				case AppModul.AsUchazeciProdlouzeniSouhlasu:
				    expiryDateText = GetProperty("notif_uchazprodsouhl");
				    break;
				case AppModul.AsNoviUchazeciWeb:
				    expiryDateText = GetProperty("notif_noviuchazweb");
				    break;
				case AppModul.AsPrenosDoAttis:
					expiryDateText = GetProperty("notif_prenosdoattis");
					break;
				case AppModul.AsPrenosDoSap:
					expiryDateText = GetProperty("notif_prenosdosap");
					break;
				case AppModul.AsVystupZamestnance:
					expiryDateText = GetProperty("notif_vystupzamestnance");
					break;
				case AppModul.AsKonciZkusebniDoba:
					expiryDateText = GetProperty("notif_koncizkusebnidoba");
					break;
				case AppModul.AsKonciOsvedceniVzdelavaciAktivity:
					expiryDateText = GetProperty("notif_koncivzdelavaciakt");
					break;
				case AppModul.AsKonciOsvedceniLekarskeProhlidky:
					expiryDateText = GetProperty("notif_koncilp");
					break;
				case AppModul.AsNevyrizeneWorkflowPozadavkyVTerminu:
					expiryDateText = GetProperty("notif_nevyrwfpozadvterm");
					break;
				case AppModul.AsPrenosDoAx2:
					expiryDateText = GetProperty("notif_prenosdoaxprojt");
					break;
				case AppModul.AsKonciZkusebniDobaPodrizeneho:
					expiryDateText = GetProperty("notif_koncizkudpodr");
					break;
				case AppModul.AsNastupNovehoPodrizeneho:
                    expiryDateText = GetProperty("notif_nastupnovehopodrizeneho");
                    break;
                case AppModul.AsKonciDobaUrcita:
                    expiryDateText = GetProperty("notif_koncidobaurcita");
                    break;
                case AppModul.AsSablonovaciSystem:
					expiryDateText = GetProperty("notif_genericka");
					break;
				case AppModul.AsCyviLor:
					expiryDateText = GetProperty("notif_CyviLor");
					break;
				case AppModul.HodnoceniZamestnancu:
					expiryDateText = GetProperty("modul_hodn");
					break;
				case AppModul.Dochazka_D4:
					if (DochazkaFunkce.VariantaDochazky().GetValueOrDefault() == AppModul.Dochazka_D4)
                    {
						expiryDateText = "2100-01-01";
                    }
					break;
				case AppModul.Dochazka_D1:
					if (DochazkaFunkce.VariantaDochazky().GetValueOrDefault() == AppModul.Dochazka_D1)
					{
						expiryDateText = "2100-01-01";
					}
					break;
				case AppModul.Dochazka:
					if (DochazkaFunkce.VariantaDochazky().HasValue)
					{
						expiryDateText = "2100-01-01";
					}
					break;
			}
			if (string.IsNullOrEmpty(expiryDateText)) return false;

			DateTime modulExpirationDate;
			// The expiry day itself still counts as active; text that does not parse gives false.
			if (DateTime.TryParse(expiryDateText, out modulExpirationDate) && modulExpirationDate.Date >= DateTime.Today)
			{
				return true;
			}
			return false;
		}
        
		public static bool HasModul(string modulName)
        {
			AppModul modul;
			// The name must match in case exactly; Enum.TryParse also accepts numeric strings.
			if (Enum.TryParse<AppModul>(modulName, false, out modul))
			{
                return HasModul(modul);
            }
			return false;
        }

		/// <summary>
		/// Funkce vrací, zda nějaký modul aplikačního serveru je platný.
		/// </summary>
		public static bool HasModulAplikacnihoServeru(string modulName)
		{
			string expiryDateText;
			// Any exception from the lookup counts as a missing property, so the method returns
			// false instead of throwing.
			try
			{
				expiryDateText = GetProperty(modulName);
			}
			catch // Třeba už není nastaven zákazník...
			{
				expiryDateText = null;
			}
			
			if (string.IsNullOrEmpty(expiryDateText)) return false;

			DateTime modulExpirationDate;
			if (DateTime.TryParse(expiryDateText, out modulExpirationDate) && modulExpirationDate.Date >= DateTime.Today)
				return true;
			
			return false;
		}

		/// <summary>
		/// Navrati nazev zakaznika
		/// </summary>
		public static string GetNazev()
        {
			// The name is read from ZjistiParMzdy, not from the customer register.
			return Funkce.ZjistiParMzdy.Get("nazev");
		}

		/// <summary>
		/// Získá Url aktuálního loga
		/// </summary>
		public static string GetLogoUrl(bool checkICO)
		{
			var path = HttpContext.Current.Server.MapPath("~/Images/");
			// The query string is built from the day and month, so the URL changes between days
			// and a browser cache keyed by URL fetches the image again.
			var suffix = "?d=" + DateTime.Now.ToString("dM");

			if(checkICO)
            {
				// In multi-ICO mode, the ICO of the current employee's company from CisPodniky is
				// used. If no company id matches, ico stays null and the file checked is
				// logo_.png. A missing company logo falls through to the shared files without
				// trying Globals.ICO.
				if (Globals.IsViceIco)
				{
					int idPodniku = Globals.ViceIcoInfo.IdPodnikuAktZamestnance;
					List<str_podnik> lis_podniky = CisPodniky.VsechnyPodniky(true);
					string ico = null;

					foreach (str_podnik podnik in lis_podniky)
					{
						if (podnik.id_podniku == idPodniku)
						{
							ico = podnik.ico;
							break;
						}
					}

					if (System.IO.File.Exists(path + "logo_" + ico + ".png"))
					{
						return "~/Images/logo_" + ico + ".png" + suffix;
					}
				}
				else if (System.IO.File.Exists(path + "logo_" + Globals.ICO + ".png"))
				{
					return "~/Images/logo_" + Globals.ICO + ".png" + suffix;
				}
			}

			// Fallback order: logo.png, then logo_ks.png, then null.
			if (System.IO.File.Exists(path + "logo.png"))
			{
				return "~/Images/logo.png" + suffix;
			}

			if (System.IO.File.Exists(path + "logo_ks.png"))
			{
				return "~/Images/logo_ks.png" + suffix;
			}

			return null;
		}

		/// <summary>
		/// Vrati se kde je firma platici
		/// </summary>
		public static string Legislativa()
		{
            String l = null;
            l = Zakaznik.GetProperty("legislativa");
            // A missing or empty legislativa property defaults to "cr".
            if (!String.IsNullOrEmpty(l)) return l;
			
            return "cr"; //vychozi ceska legislativa
		}

		public static bool IsSR()
		{
			// Exact, case-sensitive comparison with "sr".
			return Legislativa().Equals("sr");
		}

		/// <summary>
		/// Čte, zda je zákazník rozpočtová či nerozpočtová firma (definováno 6.3.2012 podle firem)
		/// </summary>
		public static bool IsRozpoctovka
        {
			get
            {
				// Read from Parametr_cti rather than the customer register; only the exact value
				// "r" counts.
				return Parametr_cti.Get("typ_org") == "r";
			}
		}

	}
}
