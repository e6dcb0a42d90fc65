/*
 * Returns a translated description for a calendar type number, passing each fixed text in [% %]
 * markers through ReadGlobalResource.ZmenaTextu. Only the numbers 1, 2 and 4 to 9 have a text.
 */
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
	public class CisTypKal
	{
		public static string Nazev(short cislo)
		{
			switch (cislo)
			{
				case 1: return ReadGlobalResource.ZmenaTextu("[%Běžný kalendář(volné soboty, neděle, svátky)%]");
				case 2: return ReadGlobalResource.ZmenaTextu("[%Ad 1, ale svátky se proplácejí tarifem%]");
				case 4: return ReadGlobalResource.ZmenaTextu("[%Zaměstnanci, kteří mají stanoven pouze měsíční časový rozvrh%]");
				case 5: return ReadGlobalResource.ZmenaTextu("[%Kalendář s využitřím týdenního rozvrhu%]");
				case 6: return ReadGlobalResource.ZmenaTextu("[%Běžný kalendář, nevyužívá se automatický dopočet%]");
				case 7: return ReadGlobalResource.ZmenaTextu("[%Kalendář s využitím cyklického rozvrhu%]");
				case 8: return ReadGlobalResource.ZmenaTextu("[%Konta pracovní doby%]");
				case 9: return ReadGlobalResource.ZmenaTextu("[%Individuální kalendář%]");
				// 3 and any other number not listed give an empty string.
				default: return "";
			}
		}
	}
}
