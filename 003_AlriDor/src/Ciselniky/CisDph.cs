/*
 * Reads VAT codes and rates from table dph. Select gives a dated list for binding, Sazba looks up
 * one rate, DPH computes the tax contained in a gross amount, and KodyAsazby fills paired code and
 * rate lists for reports. DPH depends on Sazba, so an empty or unknown code leads to zero tax.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using AlriDor.Data;
using AlriDor.Obecne;


namespace AlriDor.Ciselniky {
   /// <summary>
   /// Ciselnik DPH
   /// </summary>
   [DataObject]
   public class CisDPH {
      /// <summary>
      /// all (datum plneho platneni)
      /// </summary>
      /// <param name="datum"></param>
      /// <returns></returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public static DataTable Select(DateTime datum) {
         // The first row is left blank apart from kod, so a bound list starts with an empty choice
         // before the database rows.
         DataTable dt = new DataTable();
         dt.Columns.Add("kod", typeof(string));
         dt.Columns.Add("nazev", typeof(string));
         dt.Columns.Add("cely_nazev", typeof(string));
         dt.Columns.Add("sazba", typeof(decimal));
         DataRow dnew = dt.NewRow();
         dnew["kod"] = null;
         dt.Rows.Add(dnew);
         // Only codes valid on datum are listed: plati_od is on or before it, and plati_do is
         // empty or on or after it.
         string name = "select kod,nazev,sazba from dph " +
                       "where plati_od<=@dat and (plati_do is null or plati_do>=@dat)";
         name = SqlPrikaz.AddInParametr(name, "dat", DbType.DateTime, datum);
         using (IDataReader dr = SqlPrikaz.ExecuteReader(name)) {
            while (dr.Read()) {
               dnew = dt.NewRow();
               dnew["kod"] = GetNullOrData.GetString(dr, "kod", true);
               dnew["nazev"] = GetNullOrData.GetString(dr, "nazev", true);
               // cely_nazev joins the values already stored in the row, so kod "21" with nazev
               // "základní" gives "21 - základní".
               dnew["cely_nazev"] = dnew["kod"] + " - " + dnew["nazev"];
               dnew["sazba"] = GetNullOrData.GetDecimal(dr, "sazba");
               dt.Rows.Add(dnew);
            }
            dr.Close();
         }
         return dt;
      }

      /// <summary>
      /// sazba
      /// </summary>
      /// <param name="kod"></param>
      /// <returns></returns>
      public static decimal Sazba(string kod) {
         // A null or empty code means a rate of 0, and no query is run.
         if (string.IsNullOrEmpty(kod)) {
            return 0;
         }
         string name = SqlPrikaz.AddInParametr("select sazba from dph where kod=@kod", "kod", DbType.String, kod);
         // 0 is passed as the fallback value for the scalar query.
         return SqlPrikaz.ExecuteScalarDecimal(name, 0);
      }

      /// <summary>
      /// dph FU - $Castka*$Sazba/(100+$Sazba)
      /// </summary>
      /// <param name="kod"></param>
      /// <param name="castka"></param>
      /// <param name="zjednoduseny"></param>
      /// <returns></returns>
      public static decimal DPH(string kod, decimal? castka, bool zjednoduseny = false) {
         // The tax is castka * sazba / (100 + sazba), rounded to 2 places. For example, castka 121
         // at sazba 21 gives 21.00. With zjednoduseny the coefficient is rounded to 4 places
         // first: 21/121 = 0.17355 becomes 0.1736, and 121 * 0.1736 = 21.0056 rounds to 21.01.
         decimal decRetVal;
         decimal decSazba = Sazba(kod);
         // A rate of zero or less, or a null amount, gives 0.
         if (decSazba > 0 && castka != null) {
            if (zjednoduseny) {
               decRetVal = castka.Value * TMath.Round(decSazba / (100 + decSazba), 4);
            } else {
               decRetVal = castka.Value * (decSazba / (100 + decSazba));
            }
            decRetVal = TMath.Round(decRetVal, 2);
         } else {
            decRetVal = 0;
         }
         return decRetVal;
      }


      /// <summary>
      /// Vrati kody+sazby DPH pro report, pouze pro integrovany SC modul, bez SC modulu se vraci prazdne sady
      /// </summary>
      /// <param name="kody">kody DPH pro report</param>
      /// <param name="dphsazby">sazby DPH jako string pro report</param>
      public static void KodyAsazby(out List<string> kody, out List<string> dphsazby) {
         // Both lists are always created, so callers get empty lists, not null, when the module is
         // absent.
         kody = new List<string>();
         dphsazby = new List<string>();
         if (Zakaznik.HasModul(AppModul.SluzebniCesty)) {
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT kod, sazba from dph order by kod")) {
               while (dr.Read()) {
                  kody.Add(GetNullOrData.GetString(dr, 0, true));
                  // Each rate is formatted with two decimals and a dot, whatever the culture, so
                  // 21 becomes "21.00" and a NULL rate becomes "0.00". The two lists stay aligned
                  // by index.
                  dphsazby.Add(GetNullOrData.GetDecimal(dr, 1, 0).ToString("0.00", CultureInfo.InvariantCulture));
               }
               dr.Close();
            }
         }
      }
   }
}
