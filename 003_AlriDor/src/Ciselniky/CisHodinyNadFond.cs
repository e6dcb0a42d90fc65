/*
 * Defines a fixed set of numbered options, each with a text passed through Preloz, and resolves
 * one number to its text by scanning that set. The table is rebuilt on every call. Option 9 is
 * present only when ParametryDochazky.DochazkaD4 is set, so otherwise Nazev returns "" for 9.
 */
using System;
using System.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using System.Linq;

namespace AlriDor.Ciselniky {
   public class CisHodinyNadFond : CisBase {


      public override string Nazev(string cislo) {
         // cislo goes through Convert.ToInt32: null gives 0 and matches the first option,
         // non-numeric text throws FormatException, and an unmatched number yields "".
         DataRow dr = Retrieve().AsEnumerable().FirstOrDefault(aa => aa.Field<int>("hodnota") == Convert.ToInt32(cislo));
         return dr?.Field<string>("text") ?? "";
      }

      public DataTable Retrieve() {
         DataTable dt = new DataTable();
         dt.Columns.Add("hodnota", typeof(int));
         dt.Columns.Add("text", typeof(string));
         // The row order is the display order, not numeric order: 31 sits between 3 and 4, and 7
         // is not used.
         DataRow dr = dt.Rows.Add();
         dr["hodnota"] = 0;
         dr["text"] = "ořezávat".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 1;
         dr["text"] = "výběr hodin na přesčas, zbytek převést".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 2;
         dr["text"] = "výběr hodin na přesčas, zbytek ignorovat".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 3;
         dr["text"] = "vše přesčas".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 31;
         dr["text"] = "vše přesčas, doplnit z převedených, převod záporných".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 4;
         dr["text"] = "vše převést".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 5;
         dr["text"] = "převádět, výběrem a na konci vyr. obd. proplácet".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 6;
         dr["text"] = "převádět, výběrem proplácet a na konci vyr. obd. ořezat".Preloz();
         dr = dt.Rows.Add();
         dr["hodnota"] = 8;
         dr["text"] = "převádět, základ propl. v akt měsíci, výběrem a po stanovených měsících proplácet příplatek".Preloz();
         // This option is the only one that depends on a setting.
         if (ParametryDochazky.DochazkaD4) {
            dr = dt.Rows.Add();
            dr["hodnota"] = 9;
            dr["text"] = "dle limitu".Preloz();
         }
         dr = dt.Rows.Add();
         dr["hodnota"] = 10;
         dr["text"] = "bez přesčasu".Preloz();

         return dt;
      }
   }
}
