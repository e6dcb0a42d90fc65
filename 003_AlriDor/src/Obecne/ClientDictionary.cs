/*
 * Collects the interface texts a page needs and turns them into a client script that fills a
 * JavaScript Map with translations. The constructor always adds a shared set of texts and then,
 * when the page argument equals one of the listed page names, that page's own texts; at most one
 * page block can match because the names all differ. Render is then called on the filled list and
 * emits one Map entry per text, translated unless the current UI culture is cs-CZ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web;
using System.Security.Cryptography.X509Certificates;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Obecne
{
  /// <summary>
  /// Deriving from List&lt;string&gt; lets callers add further texts after construction; Render
  /// emits whatever the list holds at call time, in list order.
  /// </summary>
  public class ClientDictionary : List<string>
  {
    /// <summary>
    /// Přeloží všechny texty podle resouce.local a resource.en
    /// </summary>
    public string Render()
    {
      // The script first assigns a new Map to KSMaster.dict, so each rendered script replaces the
      // dictionary a previous one set.
      StringBuilder sb = new StringBuilder();
      sb.Append("KSMaster.dict=new Map();");
      foreach (string text in this)
      {
        string zmena = String.Empty;
        // The Czech text is both the key and the default value. Outside cs-CZ it is wrapped in [%
        // %] and passed to ZmenaTextu, and a null or empty result falls back to the original, so
        // an untranslated text still shows in Czech. If, under en-US, the lookup returned Save for
        // Uložit, the emitted line would be KSMaster.dict.set('Uložit', 'Save');
        string text_preklad_aplikace = text;
        //ne prekladat, pokud jsme v cs-CZ
        if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name != "cs-CZ")
        {
          text_preklad_aplikace = AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%" + text + "%]");
        }
        if (!string.IsNullOrEmpty(text_preklad_aplikace))
        {
          zmena = text_preklad_aplikace;
        }
        else
        {
          zmena = text;
        }
        // The key is always the untranslated text, so client code looks entries up by their Czech
        // wording.
        sb.Append("KSMaster.dict.set('" + text + "', '" + zmena + "');");
      }
      return sb.ToString();
    }

    /// <summary>
    /// page is compared by exact, case-sensitive string equality with names of the ASP. prefixed
    /// form; a null or unlisted page receives only the shared texts.
    /// </summary>
    public ClientDictionary(string page)
    {
      // Shared texts for every page: save, cancel, search, file upload and preview labels and
      // generic messages. Zrušit is listed twice; a repeated text only yields another set call for
      // the same key with the same value, and the Map keeps one entry per key.
      Add("Celkem za označené");
      Add("Data byla uložena");
      Add("Datum");
      Add("Data byla smazána");
      Add("Náhled");
      Add("Náhled souboru");
      Add("Nahrát");
      Add("Nahrát soubor");
      Add("Neplatné zadání");
      Add("Otevřít v nové kartě");
      Add("Poznámka");
      Add("roční");
      Add("Soubor");
      Add("Stáhnout");
      Add("Uložit");
      Add("Uživatel");
      Add("UŽIVATEL");
      Add("Výběr souboru");
      Add("Zrušit");
      Add("Hledat");
      Add("Chyba");
      Add("Ulož");
      Add("Zrušit");

		//ASP.obecne_spravanevyrizenychpozadavku_aspx
		if(page == "ASP.obecne_spravanevyrizenychpozadavku_aspx") {
		  // Texts for the page that lists unhandled requests and lets users invalidate their
		  // records, including the confirmation and missing-permission messages.
		  Add("Správa nevyřízených požadavků");
		  Add("Operace se nezdařila. Načtěte přehled znovu.");
		  Add("ID požadavku");
		  Add("Otevřít detail požadavku");
		  Add("Chybí oprávnění k detailu požadavku");
		  Add("Chybí");
		  Add("Adresát");
		  Add("Opravdu zneplatnit tento záznam? Může patřit i skutečně nevyřízenému požadavku.");
		  Add("Zneplatnit");
		  Add("Chybí oprávnění ke zneplatnění");
		  Add("Pouze pro kontrolu");
		  Add("Záznam byl zneplatněn.");
		  Add("Požadavek nenalezen");
		  Add("ID procesu");
		  Add("Osobní číslo");
		  Add("Typ požadavku");
		  Add("Stav kroku");
		  Add("Text kroku");
		  Add("Zpracováno");
		  Add("Archivace procesu");
		  Add("Akce");
		}

		//ASP.dochazka_d4_aspx
		if(page == "ASP.dochazka_d4_aspx") {
		  // Texts for the attendance page: passage editing, ordered overtime, absences,
		  // locked-period messages and the Ctrl+o and Ctrl+p shortcut hints. Nahrát and Nahrát
		  // soubor repeat shared texts and so produce identical duplicate entries.
		  Add("Absence");
		  Add("Automatické předvyplnění, lze ručně upravit");
		  Add("Automaticky předvyplněno");
		  Add("Čas");
		  Add("Čistý výkaz");
		  Add("Den");
		  Add("Docházku nelze editovat z důvodu stavu požadavku");
		  Add("Docházku nelze editovat z důvodu uzavřeného docházkového období");
		  Add("Editace nařízeného přesčasu");
		  Add("Editace průchodu");
		  Add("Fond");
		  Add("Konec");
		  Add("Kontrola");
		  Add("K proplacení");
		  Add("Maximální povolená hodnota");
		  Add("Mazání nařízeného přesčasu");
          Add("Mazání záznamu");
      Add("Mezisměnné volno");
		  Add("Mimoř. odměna");
		  Add("Mimořádná odměna");
		  Add("Model prac. doby");
		  Add("Nahrát");
          Add("Nahrát soubor");
          Add("Nař. přesčas");
		  Add("Nařízený přesčas");
          Add("Nařízený přes.");
          Add("Není co převádět, nelze pokračovat");
		  Add("Nesouhlasí půldenní výkaz");
		  Add("Noční");
		  Add("Odpolední");
		  Add("Odprac.");
		  Add("Odvedeno");
		  Add("Opakovaný průchod");
		  Add("Opravdu si přejete smazat záznam");
		  Add("Opravdu si přejete změnit stav požadavku?");
		  Add("Pohotovost");
		  Add("Poznámka");
		  Add("Poznámku nelze editovat z důvodu stavu požadavku");
		  Add("Prac. stř.");
		  Add("Práce přesčas");
		  Add("Práce ve svátek");
		  Add("Pro vložení odchodu pomocí klávesové zkratky Ctrl+o musí být vybrán aktuální měsíc a rok.");
		  Add("Pro vložení příchodu pomocí klávesové zkratky Ctrl+p musí být vybrán aktuální měsíc a rok.");
		  Add("Průchody");
		  Add("Průchod");
		  Add("Přestávka");
		  Add("Přečerpaný nařízený přesčas");
		  Add("Přečerpaný roční limit přesčasů");
		  Add("Převod nadúvazku do dalšího týdne");
		  Add("Převod z min. měsíce dočasně nedostupný");
		  Add("Převod z týdne");
		  Add("Prosím ručně editovat");
		  Add("Rozdělení přesčasů");
		  Add("Rozdíl");
		  Add("Ručně editováno");
		  Add("Splněny 3 směny práce v R3");
		  Add("Stravenky");
		  Add("Terminál");
		  Add("Vložení průchodu");
		  Add("Vykázáno více než 20 hodin");
		  Add("Začátek");
		  Add("Zadávaná hodnota");
		  Add("Zadáváte více než je maximální povolená hodnota");
		  Add("Změna stavu požadavku");
		  Add("Zůstatky volna k");
        }

		//ASP.zakspec_valvalio_rozpadhodinchr_aspx
		if(page == "ASP.zakspec_valvalio_rozpadhodinchr_aspx") {
		  // Texts for splitting weekly hours by project, SPP element, network diagram and
		  // operation, with the messages that block saving incomplete input.
		  Add("Není vybrán žádný týden, nelze pokračovat");
		  Add("Výběr týdne");
		  Add("Projekt");
		  Add("SPP Prvek");
		  Add("Síťový diagram");
		  Add("Operace");
		  Add("opravdu odstranit");
		  Add("Potvrzení");
		  Add("Nelze ukládat, nejsou vyplněny všechny dimenze");
		  Add("Nelze ukládat, nejsou vyplněny všechny hodnoty dní");
		}

		//ASP.zakspec_valvalio_rozpadmanager_aspx
		if(page == "ASP.zakspec_valvalio_rozpadmanager_aspx") {
		  // Texts for the manager's view of those hours: per-employee overview, detail per SPP
		  // element and the approve and reject actions.
		  Add("ID SPP Prvku");
		  Add("Název SPP");
		  Add("ID Síťového diagramu");
		  Add("ID Operace");
		  Add("Název operace");
		  Add("Pracoviště");
		  Add("Pracoviště/Nák. Středisko");
		  Add("Suma hodin");
		  Add("Detail výkazu na SPP prvek");
		  Add("Přehled vykázaných hodin do projektu po zaměstnancích");
		  Add("Není vybrán žádný projekt, nelze pokračovat");
		  Add("Není záznam ke schválení");
          Add("Schválit");
		  Add("Zamítnout");
		}

		//ASP.zamestnanec_pomuckynarokzam_aspx
		if(page == "ASP.zamestnanec_pomuckynarokzam_aspx") {
		  // Texts for an employee's own entitlement to aids: sizes, periods, issue dates and the
		  // history of issued and returned items. Nárok and Vydáno are each listed twice.
		  Add("Poměr");
		  Add("Pomůcka");
		  Add("Množství");
		  Add("Nárok");
		  Add("Perioda");
		  Add("Velikost");
		  Add("Potvrzeno");
		  Add("Vydáno");
		  Add("Nárok");
		  Add("Dat. výdeje");
		  Add("Další výdej");
		  Add("Potvrdit velikosti");
		  Add("Nárok na pomůcky");
		  Add("Historie vydaných pomůcek");
		  Add("Vydáno");
		  Add("Vráceno");
		  Add("Vracet");
		  Add("Stav");
		  Add("Opravdu si přejete potvrdit všechny velikosti?");
		  Add("Potvrzení velikostí");
		}

		//ASP.manazer_pomucky_pomuckysklady_aspx
		if(page == "ASP.manazer_pomucky_pomuckysklady_aspx") {
		  // Texts for managing aid warehouses, including the delete confirmation and the
		  // required-field message.
		  Add("Sklad");
		  Add("Nový sklad");
		  Add("Název");
		  Add("Práva");
		  Add("Opravdu si přejete smazat tento sklad?");
		  Add("Smazat sklad");
		  Add("Nejdříve uložte sklad");
		  Add("Došlo k chybě při zpracování požadavku");
		  Add("Povinné pole");
		}

		//ASP.manazer_pomucky_pomuckynarok_aspx
		if(page == "ASP.manazer_pomucky_pomuckynarok_aspx") {
		  // Texts for the manager's entitlement page: employee columns, entitlement editing and
		  // synchronization, and one error message per loading or synchronization step that can
		  // fail.
		  Add("Nárok na pomůcky");
		  Add("Os. číslo");
		  Add("Foto");
		  Add("Jméno");
		  Add("Poměr");
		  Add("Pracovní místo");
		  Add("ID");
		  Add("Pomůcka");
		  Add("Množství");
		  Add("Nárok");
		  Add("Perioda");
		  Add("Velikost");
		  Add("Potvrzeno");
		  Add("Dat. výdeje");
		  Add("Další výdej");
		  Add("Nový nárok");
		  Add("Smazat nárok");
		  Add("Opravdu si přejete smazat tento nárok?");
		  Add("Opravdu si přejete synchronizovat nároky?");
		  Add("Synchronizace");
		  Add("Synchronizovat");
		  Add("Došlo k chybě při zpracování požadavku");
		  Add("Došlo k chybě při inicializaci dat");
		  Add("Došlo k chybě při načítání názvu pracovního místa");
		  Add("Došlo k chybě při načítání jména pracovníka");
		  Add("Došlo k chybě při načtení základní periody pro pomůcku");
		  Add("Došlo k chybě při synchronizaci");
		}

		//ASP.manazer_pomucky_pomuckypredpoklad_aspx
		if(page == "ASP.manazer_pomucky_pomuckypredpoklad_aspx") {
		  // Texts for the forecast page that sets expected demand against stock per warehouse, aid
		  // and size.
		  Add("Středisko");
		  Add("Os. číslo");
		  Add("Příjmení a jméno");
		  Add("Pracovní místo");
		  Add("ID");
		  Add("Pomůcka");
		  Add("Velikost");
		  Add("Předpoklad");
		  Add("Na skladě");
		  Add("Nutno naskladnit");
		  Add("Celkem");
		  Add("Součet");
		  Add("Načíst");
		  Add("Hledat");
		  Add("Vyberte sklady");
		  Add("Položky");
		  Add("Vyberte zaměstnance");
		}

		//ASP.manazer_pomucky_pomuckysprava_aspx
		if(page == "ASP.manazer_pomucky_pomuckysprava_aspx") {
		  // Texts for maintaining the aid catalogue and its code lists of types, sizes, units and
		  // risks, including the gender and return-policy choices.
		  Add("ID");
		  Add("Název");
		  Add("Jednotka");
		  Add("Perioda");
		  Add("Vracet");
		  Add("Min. množství");
		  Add("Typ");
		  Add("Rizika");
		  Add("Amortizace");
		  Add("Atributy");
		  Add("Nová pomůcka");
		  Add("Nový typ");
		  Add("Velikost");
		  Add("Pohlaví");
		  Add("Nová velikost");
		  Add("Číselník jednotek");
		  Add("Nová jednotka");
		  Add("Číselník rizik");
		  Add("Riziko");
		  Add("Nové riziko");
		  Add("Číslo");
		  Add("Opravdu si přejete smazat tento záznam?");
		  Add("Smazat záznam");
		  Add("Nespecifikováno");
		  Add("Mužské");
		  Add("Ženské");
		  Add("Ano (pouze na původní sklad)");
		  Add("Ano (na jakýkoliv sklad)");
		  Add("Ne");
		  Add("Ano");
		  Add("Zadejte atributy oddělené čárkou");
		  Add("žádný");
		  Add("žádné");
		}

		//ASP.manazer_pomucky_pomuckyinventura_aspx
		if(page == "ASP.manazer_pomucky_pomuckyinventura_aspx") {
		  // Texts for the inventory page, the largest block: stock and price columns, transfers
		  // between warehouses with accept, return and delete, splitting, merging, invalidating
		  // and restoring items, and file import progress and errors.
		  Add("Rezervováno");
		  Add("Rezervované zaměstnancům");
		  Add("Plánované datum výdeje");
		  Add("Zobrazit seznam zaměstnanců, pro které je tato pomůcka rezervována");
		  Add("Aktuální cena");
		  Add("Atributy");
		  Add("Celkem");
		  Add("Celkem za skupinu");
		  Add("Cena");
		  Add("Cílový sklad");
		  Add("Číslo pom.");
		  Add("Dat. výdeje");
		  Add("Datum zneplatnění");
          Add("Došlo k chybě při importu souboru.");
          Add("Došlo k chybě při spojení pomůcek");
          Add("Editace v Inventuře");
          Add("Expedováno");
		  Add("ID na skladě");
		  Add("ID pomůcky");
		  Add("ID převodu");
		  Add("ID přij. sklad");
		  Add("ID sklad");
		  Add("ID zdroj. sklad");
          Add("Import byl dokončen.");
          Add("Import probíhá...");
          Add("Jednotka");
		  Add("Jméno");
		  Add("Množství");
          Add("Na skladě existuje shodná pomůcka. Přejete si je spojit?");
          Add("Nahrát soubory");
		  Add("Název");
          Add("Nelze rozdělit neplatnou položku.");
          Add("Nelze určit původní množství.");
          Add("Nelze zneplatnit neplatnou položku.");
          Add("Nepodporovaný typ souboru");
          Add("Neznámá chyba");
          Add("Nová pomůcka");
          Add("Nové množství musí být menší než původní množství.");
          Add("Obnovit");
		  Add("Obnovit pomůcku");
		  Add("Odebrat z příjmu");
		  Add("Opravdu si přejete převést pomůcky na jiný sklad?");
		  Add("Opravdu si přejete přijmout tento převod?");
		  Add("Opravdu si přejete smazat tento převod?");
		  Add("Opravdu si přejete smazat tento záznam?");
		  Add("Opravdu si přejete vrátit tento převod?");
		  Add("Os. číslo");
		  Add("Počet");
		  Add("Pohlaví");
		  Add("Pomůcka");
		  Add("pomůcka");
		  Add("Pomůcka byla přidána do seznamu k převodu.");
		  Add("Pomůcka je již v převodu");
		  Add("Pořizovací cena");
		  Add("Potvrdit příjem");
		  Add("Převést");
		  Add("Převést pomůcky");
		  Add("Přidat do převodu");
		  Add("Přij. sklad");
		  Add("Přijato");
		  Add("Přijmout převod");
		  Add("Rozdělit");
		  Add("Rozdělit pomůcku");
		  Add("Sklad");
		  Add("Skladem");
		  Add("Smazat převod");
		  Add("Smazat záznam");
		  Add("Spojit pomůcky");
		  Add("Tato pomůcka bude obnovena.");
		  Add("Tato pomůcka bude označena jako zneplatněná.");
		  Add("Tím rozdělíte pomůcku. Původní množství bude zmenšeno na zadanou hodnotu a zbylé množství bude vytvořeno jako nový záznam.");
		  Add("Velikost");
		  Add("Vrátit na původní sklad");
		  Add("Vrátit převod");
		  Add("Vyberte cílový sklad");
		  Add("Vyberte cílový sklad pro převod");
		  Add("Vyberte pomůcku");
		  Add("Vyberte sklad");
          Add("Vybrat soubory");
          Add("Vydal");
		  Add("Vydané zaměstnancům");
		  Add("Vydáno");
		  Add("Vymazat");
		  Add("Vyplňte sklad, pomůcku a platný počet.");
		  Add("Zadejte důvod převodu nebo bližší specifikaci...");
		  Add("Zadejte platné množství.");
		  Add("Zdroj. sklad");
		  Add("Zneplatnit");
		  Add("Zneplatnit pomůcku");
		  Add("Zobrazit i zneplatněné");
		  Add("Zobrazit seznam zaměstnanců, kterým je tato pomůcka vydána");
		  Add("Zrušit/Smazat převod");
		  Add("žádná");
		}
	}
  }
}
