/*
 * Maps wage type numbers 0, 1, 2, 6 and 7 to translated names. It also builds a fixed list of
 * exactly those types for data-bound controls.
 */
using System.ComponentModel;
using System.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
	[DataObject]
	public static class CisTypMzdy
	{
		public static string Nazev(short cislo)
		{
			switch (cislo)
			{
				case 0: return ReadGlobalResource.ZmenaTextu("[%Měsíční mzda%]");
				case 1: return ReadGlobalResource.ZmenaTextu("[%Hodinová mzda%]");
				case 2: return ReadGlobalResource.ZmenaTextu("[%Podílová mzda dělnická%]");
				case 6: return ReadGlobalResource.ZmenaTextu("[%Smluvní mzda hodinová%]");
				case 7: return ReadGlobalResource.ZmenaTextu("[%Smluvní mzda měsíční%]");
				default: return "";
			}
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable Seznam(bool pridatPrazdnyRadek)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("cislo", typeof(short));
			seznam.Columns.Add("nazev", typeof(string));

			if (pridatPrazdnyRadek)
				seznam.Rows.Add();

			// Rows are filled through Nazev, so the list and single lookups always show the same
			// texts. The list order is 0, 1, 2, 6, 7 after the optional blank row.
			DataRow nmz = seznam.Rows.Add();
			nmz["cislo"] = 0;
			nmz["nazev"] = Nazev(0);

			DataRow hmz = seznam.Rows.Add();
			hmz["cislo"] = 1;
			hmz["nazev"] = Nazev(1);

			DataRow pdmz = seznam.Rows.Add();
			pdmz["cislo"] = 2;
			pdmz["nazev"] = Nazev(2);

			DataRow sh = seznam.Rows.Add();
			sh["cislo"] = 6;
			sh["nazev"] = Nazev(6);

			DataRow sm = seznam.Rows.Add();
			sm["cislo"] = 7;
			sm["nazev"] = Nazev(7);

			return seznam;
		}
	}
}
