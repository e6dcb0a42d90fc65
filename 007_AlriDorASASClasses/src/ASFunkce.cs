using System;
using System.Linq;
using System.Xml;
using System.Reflection;
using AlriDor.PriveNor;
using AlriDor.Zpravy;
using System.IO;
using AlriDor.Funkce;

namespace AlriDor.AS.ASClasses
{
/// <summary>
/// Application extensions checked by feature code; Template is the template system of task 99.
/// </summary>
public enum ERAzakAplikace
{
	Template = 99
}

public class ASFunkce
{
	/// <summary>
	/// testuje pro aktuální zákazníka, zda je funkce povolena (musi byt uvedena ve
	/// zdrojích UvolneneFunkcionality.xml). funkce je dohledávana podla id.
	/// </summary>
	/// <param name="configIdName">id testované funkce</param>
	/// <returns>vrácí true, pokud je funkce povolena (je uvedena v definici)</returns>
	public static bool IsEnabled(string configIdName)
	{
		bool aPovolen = false;

		// The BLANKYT_VZOR customer always gets false here, before modules or the resource list
		// are checked.
		if (Zakaznik.IsCurrent("BLANKYT_VZOR"))
			return aPovolen;

		// An available module with an active NOTIF_ right enables the function without reading the
		// resource list.
		if (SpolecnaCast.modulyKDispozici.Contains<string>(configIdName) &&
		Globals.RAActive("NOTIF_" + configIdName))
			return true;

		XmlDocument sablonaXml = new XmlDocument();
		// Every resource whose name ends in UvolneneFunkcionality.xml is loaded into the same
		// document, so the last one found wins.
		foreach (String resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
		{
			if (resourceName.EndsWith("UvolneneFunkcionality.xml"))
			{
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				if (stream != null)
					sablonaXml.Load(stream);
			}
		}
		// If no matching resource exists, DocumentElement is null and the next line throws.
		XmlNode elReport = sablonaXml.DocumentElement;

		// The id is inserted into the XPath unescaped, so an id with an apostrophe breaks the
		// query.
		if (elReport.SelectNodes("//Funkce[@ID='" + configIdName + "']").Count == 0)
			return false;

		// A deny entry for the current customer wins over any allow entry.
		var denyNodes = elReport.SelectNodes("//Funkce[@ID='" + configIdName + "']/Deny/Zakaznik");
		if (denyNodes.Count != 0)
		{
			if (denyNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(res => res))
				return false;
		}
		var allowNodes = elReport.SelectNodes("//Funkce[@ID='" + configIdName + "']/Allow/Zakaznik");
		// A function listed with no allow entries is enabled for every customer not denied.
		if (allowNodes.Count == 0)
			return true;

		return allowNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(res => res);
	}


	/// <summary>
	/// Release check of an application extension by its feature code.
	/// </summary>
	public static bool MaUvolnene(ERAzakAplikace aRozsireni)
	{
		return MaUvolnene((int)aRozsireni);
	}


	/// <summary>
	/// testuje pro aktuální zákazníka a datovou strukturu zda je funkce povolena.
	/// funkce je dohledávana podla id. 
	/// </summary>
	/// <param name="aKod"></param>
	/// <returns></returns>
	public static bool MaUvolnene(int aKod)
		{
		bool aPovolen = false;

		//14.10.2015 - vyjme kody 6, 11 pro konec nových zaměstnanců z funkcionality
		if (aKod == 6 || aKod == 11)
			return false;

		// A definite answer from the rights or the resource list overrides the fixed table below;
		// null means the code is not decided there.
		bool? povoleno = IsEnabled(aKod);
		if (povoleno.HasValue)
			return povoleno.Value;

		// The sample customer enables most codes below, but not codes 7, 8, 9, 73 or 76.
		bool jeVzor = Zakaznik.IsCurrent("BLANKYT_VZOR");
		switch (aKod)
			{
			//1 - dostupne linie
			case 1: aPovolen = true;
				break;
			//2 - funguje exekvace
			case 2: aPovolen = true;
				break;
			//3 - hodnoceni skoleni
			case 3: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_hodnoceniskoleni"));
				break;
			//4 - lze pouzit NUPP
			case 4: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_ukoncenipracovnichpomeru"));
				break;
			//5 – lze pouzit kompletní přenos do ZL
			case 5: aPovolen = jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_prenosuchazecuzlmc");
				break;
			//6 - konec nových zaměstnanců 14.10.2015 - vyjimkou z funkcionality
			case 6: aPovolen = false;
				break;
			//7 - import zalohy na nemocenske
			case 7: aPovolen = Zakaznik.HasModulAplikacnihoServeru("notif_importaxnaklmezd");
				break;
			//8 - import prikazu
			case 8: aPovolen = Zakaznik.HasModulAplikacnihoServeru("notif_importaxprikazy");
				break;					//9 - import zamestnancu
			case 9: aPovolen = Zakaznik.HasModulAplikacnihoServeru("notif_importaxzamestnanci");
				break;
			//11 - change module Organizacni struktura / Pozice
			case 11:
				aPovolen = false;
				break;
			//13 – lze pouzit export pro SABU(JIINE)
			case 13: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_prenosdoattis"));
				break;
			//14 – lze pouzit export pro SAP
			case 14: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_prenosdosap"));
				break;
			//18 – owner má možnost udělat si oznámení o výstupu zaměstnance
			case 18: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_vystupzamestnance"));
				break;
			//19 – oznamení o konci zkušební doby
			case 19: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_koncizkusebnidoba"));
				break;
			//34 - konec vzdelavaciho akt
			case 34: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_koncivzdelavaciakt"));
				break;
			//36 konec LP (29.1.2015)
			case 36: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_koncilp"));
				break;
			//63 1.7.2015 feedback pro roleowner a owner
			case 63: aPovolen = (jeVzor);
				break;
			//64 4.9.2015 export do PROJEKT-t
			case 64: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_prenosdoaxprojt"));
				break;
			//65 konec zkusebni doby podrizeneho
			case 65: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_koncizkudpodr"));
				break;
			//66 nastup noveho podrizeneho
			case 66: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_nastupnovehopodrizeneho"));
				break;
			//67 konec U
			case 67: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_koncidobaurcita"));
				break;
			//69 - Výpis zdravotní (ISZR)
			case 69: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_vypiszisr"));
				break;
			//70 - aktuální kurzy ČNB
			case 70: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_aktualKurzy"));
				break;
			//71 - import Dochazky
			case 71: aPovolen = (jeVzor || Zakaznik.HasModulAplikacnihoServeru("notif_importDochazky"));
				break;
			//72 - Fungují eNotifIce
			case 72: aPovolen = false;
				break;
			//73 - KS WEB API
			case 73: aPovolen = (Zakaznik.HasModulAplikacnihoServeru("notif_CyviLor"));
				break;
			//Kalendar s AS
			case 76: aPovolen = (Parametry.ParametrCti("KalendarASSync") == "a");
				break;
			//99 – genericka funkcionalita
			case 99:
				aPovolen = ((jeVzor ||
							 Zakaznik.HasModulAplikacnihoServeru("notif_genericka")
							 || Globals.RAActive("AS_SABLONOVACISYSTEM")));
				break;
			default: aPovolen = false; break;
			};
		return aPovolen;
		}
	/// <summary>
	/// Returns true or false when rights or the resource list decide the code, and null when the
	/// code is not listed, no allow entry matches, or an error occurs.
	/// </summary>
	public static bool? IsEnabled(int aFunkceId)
	{
		try
		{
			//Změna logiky při odkliku Globals.RAActive 09.07.2021
			if (SpolecnaCast.modulyIntKDispozici.Contains(aFunkceId))
			{
				int i = 0;
				// Assumes modulyIntKDispozici and modulyKDispozici have the same order, so index i
				// links a code to its module name.
				foreach (int item in SpolecnaCast.modulyIntKDispozici)
				{
					if (item == aFunkceId)
					{
						// The right is NOTIF_ plus the uppercase module name, except ISIR, which
						// is checked without a prefix.
						string modul = "NOTIF_" + SpolecnaCast.modulyKDispozici[i].ToUpper();
						if (SpolecnaCast.modulyKDispozici[i] == "ISIR")
							modul = "ISIR";
						// Code 73 is enabled by any of three WEBAPI rights or by an activated
						// connector, and is otherwise false without reading the resource list.
						if (aFunkceId == 73)
						{
							if (Globals.RAActive("WEBAPI") == true)
								return true;
							if (Globals.RAActive("WEBAPI_READER") == true)
								return true;
							if (Globals.RAActive("WEBAPI_WRITER") == true)
								return true;
							if (new Connectors().IsActivated == true)
								return true;
							return false;
						}
							
						else if (Globals.RAActive(modul) == true)
							return true;
						else
							break;
					}
					i++;
				}
			}
			XmlDocument sablonaXml = new XmlDocument();
			foreach (String resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				if (resourceName.EndsWith("UvolneneFunkcionality.xml"))
				{
					Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
					if (stream != null)
						sablonaXml.Load(stream);
				}
			}
			XmlNode elReport = sablonaXml.DocumentElement;

			if (elReport.SelectNodes("//Funkce[@KOD='" + aFunkceId.ToString() + "']").Count == 0)
				return null;

			var denyNodes = elReport.SelectNodes("//Funkce[@KOD='" + aFunkceId.ToString() + "']/Deny/Zakaznik");
			if (denyNodes.Count != 0)
			{
				if (denyNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(result => result))
					return false;
			}
			var allowNodes = elReport.SelectNodes("//Funkce[@KOD='" + aFunkceId.ToString() + "']/Allow/Zakaznik");
			if (allowNodes.Count == 0)
				return true;

			if (allowNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(result => result))
				return true;

			// Unlike the string overload, allow entries that do not match give null, so MaUvolnene
			// falls back to its fixed table.
			return null;
		}
		catch (Exception ex)
		{
			new AsServerException(ex);
			return null;
		}
	}
}
}
