/*
 * Static access to the wage-item list in table ciselnik. It gives the name, the "code - name"
 * text, cis_alg and zaokr for one code. It also builds a code and name table, optionally filtered
 * by an agenda keyword or a ready WHERE clause, and checks whether a code exists. GetCiselnik
 * relies on podminka to turn the agenda into the SQL tail appended after the table name.
 */
using System;
using System.Linq;
using System.Text;
using AlriDor.Data;
using System.Data;

namespace AlriDor.Ciselniky {
   /// <summary>
   /// MzdPol
   /// </summary>
   public class CisMzdPol {
      /// <summary>
      /// nazev
      /// </summary>
      /// <param name="kod"></param>
      /// <returns></returns>
      public static string Nazev(Int16 kod) {
         // The Int16 code is concatenated into the SQL text, and string.Empty is passed as the
         // fallback.
         return SqlPrikaz.ExecuteScalarString("select vyznam from ciselnik where kod = " + kod, string.Empty);
      }

      /// <summary>
      /// cislo + " " +nazev
      /// </summary>
      /// <param name="kod"></param>
      /// <returns></returns>
      public static string CisloNazev(Int16 kod) {
         string ret = Nazev(kod);
         // With no name only the number is returned, so 120 gives "120"; otherwise the result is
         // "120 - name".
         if (ret == string.Empty) {
            return kod.ToString();
         } else {
            return kod + " - " + ret;
         }
      }

      /// <summary>
      /// cis_alg
      /// </summary>
      /// <param name="kod"></param>
      /// <returns></returns>
      public static int? GetCisAlg(Int16 kod) {
         Int16? cis_alg = SqlPrikaz.ExecuteScalarInt16("select cis_alg from ciselnik where kod = " + kod);
         // Widens Int16? to int?, keeping null as null.
         return cis_alg == null ? null : (int?) cis_alg;
      }

      /// <summary>
      /// zaokr
      /// </summary>
      /// <param name="kod"></param>
      /// <returns></returns>
      public static string GetZaokrouhleni(Int16 kod) {
         ParametryPrikazu cmdPar = new ParametryPrikazu {
            new VelmeZoInt32("kod", kod)
         };

         // Parameterised lookup, with "" passed as the default.
         return SqlPrikaz.ExecuteScalar<string>("select zaokr from ciselnik where kod = @kod", "", ref cmdPar);
      }

      /// <summary>
      /// Ciselnik vsech MzdPol vsech type v knime, vyuziti: prikazem.setciselnik() = CisMzdPol.GetCiselnik();
      /// </summary>
      /// <returns></returns>
      public static DataTable GetCiselnik() {
         // An empty agenda adds no condition, so every row is listed.
         return GetCiselnik("");
      }

      /// <summary>
      /// Kat
      /// </summary>
      /// <param name="agenda"></param>
      /// <returns></returns>
      public static DataTable GetCiselnik(string agenda) {
         DataTable dt = new DataTable();
         dt.Columns.Add("kod", typeof(int));
         dt.Columns.Add("nazev", typeof(string));
         dt.Columns.Add("cely_nazev", typeof(string));
         // The podminka result is appended directly after "ciselnik", so it must be empty or start
         // with a space.
         using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT kod, vyznam FROM ciselnik" + podminka(agenda))) {
            while (dr.Read()) {
               DataRow nr = dt.NewRow();
               int kod = GetNullOrData.GetInt32(dr, "kod", 0);
               nr["kod"] = kod;
               string nazev = GetNullOrData.GetString(dr, "vyznam", true);
               // A null name is stored as DBNull.
               nr["nazev"] = (object) nazev ?? DBNull.Value;
               // cely_nazev uses a single space, unlike the " - " in CisloNazev: kod 120 named "X"
               // gives "120 X", and with no name it gives "120".
               nr["cely_nazev"] = kod + (string.IsNullOrEmpty(nazev) ? "" : " " + nazev);
               dt.Rows.Add(nr);
            }
         }
         return dt;
      }

      /// <summary>
      /// podminka pro ciselnik
      /// </summary>
      /// <param name="agenda"></param>
      /// <returns></returns>
      static private string podminka(string agenda) {
         if (string.IsNullOrEmpty(agenda)) {
            return string.Empty;
         }

         // Any agenda containing "where", in any letter case, is taken as a ready SQL clause and
         // returned unchanged, including its own leading space.
         if (agenda.ToLower().Contains("where")) {
            return agenda;
         }

         // The known keywords match in any letter case, and unknown text falls through to default
         // and is appended as it is.
         switch (agenda.ToLower()) {
            case "priplatky":
               // The OR groups after the first parenthesised group are not limited by its kod
               // ranges, so each later group selects rows on its own.
               return " WHERE ((kod > 169 AND kod < 900 OR kod BETWEEN 2800 AND 2900 OR kod BETWEEN 3000 AND 8999) " +
                      " AND  cis_alg is not NULL AND (" +
                      " cis_alg BETWEEN 10 AND 14 OR cis_alg BETWEEN 6000 AND 6999 OR cis_alg BETWEEN 61 AND 69 " +
                      "OR cis_alg BETWEEN 98 AND 99 OR cis_alg IN (-80, -40, 16, 31, 32, 33, 40, 50, 53, 55, 56, 57, " +
                      "58, 59, 81, 83, 84, 85, 87, 88, 89))) OR (kod < 100 AND cis_alg IN (-80, 16, 81)) OR ((kod = 171 OR kod = 175) AND cis_alg = 81) OR ((kod > 900 AND kod < 1000 OR kod BETWEEN 9000 AND 9999) AND cis_alg = 85) " +
                      "OR (cis_alg BETWEEN 44 AND 49) OR (cis_alg BETWEEN 90 AND 95) OR (cis_alg BETWEEN -16 AND -11) OR (cis_alg BETWEEN -24 AND -21) OR (cis_alg BETWEEN -299 AND -210)";
            case "prac_pom_typ_premie":
               return " WHERE kod BETWEEN 300 AND 399";
            default:
               return agenda;
         }
      }

      /// <summary>
      /// Datova polozka existuje v číselníku polozek mzdy
      /// </summary>
      /// <param name="kod">číslo položky mzdy</param>
      /// <returns></returns>
      public static bool Exists(int kod) {
         // Code 100 counts as existing without a query.
         if (kod == 100) {
            return true;
         }
         // Existence means a count above 0, and 0 is the fallback if the count cannot be read.
         return (SqlPrikaz.ExecuteScalarInt32("select count(*) from ciselnik where kod=" + SqlPrikaz.ValueToString(kod), 0) > 0);
      }
   }
}
