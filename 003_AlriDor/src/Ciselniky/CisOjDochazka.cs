/*
 * Supplies the organisational units offered in attendance entry. When ParametryDochazky.ZDROJ_OJ
 * is "VYR_ZAKAZKY", the units are projects built here into rows of str, nazev, cely_nazev and
 * vybrano; otherwise CisStredisko supplies them. In the vybrano column, -1 marks the empty row, 0
 * the current employee's own unit, 1 the projects marked vybrano, and 2 the rest. The current
 * employee comes from Globals.OsCisloPomer.
 */
using System;
using System.Data;
using AlriDor.Dochazka;
using AlriDor.Funkce;
using AlriDor.ZakSpec;

namespace AlriDor.Ciselniky {
   [Author("AB", "2012-05-22")]

   /// <summary>
   /// CisOjDochazka
   /// </summary>
   public class CisOjDochazka {

      /// <summary>
      /// SPP nebo Střední
      /// </summary>
      public static string PopisekOJ(bool vcetneDvojtecky) {
         // The label is "SPP" or "[%Středisko%]", with a colon appended when requested.
         string add = "";
         if (vcetneDvojtecky) {
            add = ":";
         }
         if (ParametryDochazky.ZDROJ_OJ == "VYR_ZAKAZKY") {
            return "SPP" + add;
         }
         return "[%Středisko%]" + add;
      }

      /// <summary>
      /// Vsechny OJ pro dochazku (pouze SPP a EPP; mzdovka bez SKY - SPP; mzdovka se SKY - KOK)
      /// </summary>
      /// <param name="datum"></param>
      /// <param name="id_podniku"></param>
      /// <param name="ab_prazdny"></param>
      /// <returns></returns>
      public static DataTable VsechanaOJ(DateTime datum, int id_podniku, bool ab_prazdny) {
         // A default DateTime means no date was given, so today's date is used instead.
         if (datum == new DateTime()) {
            datum = DateTime.Now.Date;
         }
         if (ParametryDochazky.ZDROJ_OJ == "VYR_ZAKAZKY") {
            DataTable dtOJ = new DataTable();
            dtOJ.Columns.Add("str", typeof(string));
            dtOJ.Columns.Add("nazev", typeof(string));
            dtOJ.Columns.Add("cely_nazev", typeof(string));
            dtOJ.Columns.Add("vybrano", typeof(int));
            if (ab_prazdny) {
               dtOJ.Rows.Add()["vybrano"] = -1;
            }
            // The employee's own unit is added only together with the empty row, that is only when
            // ab_prazdny is set.
            if (ab_prazdny) {
               // For one customer identifier the unit is the employee's project for the first day
               // of datum's month; for every other customer it is the employee's prac_str cost
               // centre.
               if (Zakaznik.IsCurrent("RALSAFEN")) {
                  string rezZakazka = Prac_pom.Get_rez_zakazka(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, new DateTime(datum.Year, datum.Month, 1));
                  if (!string.IsNullOrEmpty(rezZakazka)) {
                     string nazevProjektuRez = Vyr_zakazky.NazevProjektu(rezZakazka);
                     DataRow drOJRezZakazka = dtOJ.Rows.Add();
                     drOJRezZakazka["str"] = rezZakazka;
                     drOJRezZakazka["nazev"] = nazevProjektuRez;
                     drOJRezZakazka["cely_nazev"] = rezZakazka.Trim() + " " + nazevProjektuRez.Trim();
                     drOJRezZakazka["vybrano"] = 0;
                  }
               } else {
                  string prac_str = Prac_pom.Get_prac_str(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom);
                  if (!string.IsNullOrEmpty(prac_str)) {
                     string nazevStred = CisStredisko.Nazev(prac_str);
                     DataRow drOJinak = dtOJ.Rows.Add();
                     drOJinak["str"] = prac_str;
                     drOJinak["nazev"] = nazevStred;
                     drOJinak["cely_nazev"] = prac_str.Trim() + " " + nazevStred.Trim();
                     drOJinak["vybrano"] = 0;
                  }
               }
            }

            // Each project is offered only if DochazkaFunkce.CanBeChosen accepts its code.
            var tprojekty = Vyr_zakazky.GetProjekty(datum, true);
            for (int i = 0; i < tprojekty.Rows.Count; i++) {
               string projekt = tprojekty.Rows[i]["projekt"].ToString();
               if (DochazkaFunkce.CanBeChosen(projekt)) {
                  string nazev_p = tprojekty.Rows[i]["nazev_p"].ToString();
                  if (string.IsNullOrEmpty(projekt)) {
                     projekt = "";
                  }
                  if (string.IsNullOrEmpty(nazev_p)) {
                     nazev_p = "";
                  }
                     DataRow dro = dtOJ.Rows.Add();
                     dro["str"] = projekt;
                     dro["nazev"] = nazev_p;
                     dro["cely_nazev"] = projekt.Trim() + " " + nazev_p.Trim();
                     // Projects marked vybrano rank ahead of the others, just after the employee's
                     // own unit.
                     if (Convert.ToBoolean(tprojekty.Rows[i]["vybrano"])) {
                        dro["vybrano"] = 1;
                     } else {
                        dro["vybrano"] = 2;
                     }
               }
            }
            // Rows sort by rank and then by code, so ranks 2 "B", 1 "C", -1 "" and 0 "A" come out
            // as "", A, C, B. ToTable builds a new table in that order.
            dtOJ.DefaultView.Sort = "vybrano Asc, str Asc";
            return dtOJ.DefaultView.ToTable();
         }
         //return stredisko
         CisStredisko cisstr = new CisStredisko();
         // The cost-centre path passes the same date and company number, with true as the second
         // argument.
         return cisstr.VsechnaPracStrediska(datum, true, id_podniku);
      }
   }
}
