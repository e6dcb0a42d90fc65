/*
 * Builds an editable report of the planned salary raise for one group of staff on the chosen work
 * centres, and saves the variable part that a manager enters. DataBind reads the staff rows, and
 * for each person works out half of the configured raise as the fixed part. It adds any variable
 * part stored in prac_pom_po under 'valor_thp_var' for the validity date, then fills one Table row
 * per person. Update writes that variable part back under the same date, so the next Retrieve
 * shows it. GetStopDate supplies the date that both the validity date and the absence check depend
 * on.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System.Linq;

namespace AlriDor.Sestavy
{
  public class DefSestavy_ValorizaceMzdyTHP_alvebex : SestavaParent
  {

    /// <summary>
    /// Declares the report's columns as key, caption and type; DataBind fills rows by these keys,
    /// so a renamed key here must be renamed there too.
    /// </summary>
    public override SestavaSloupce GetSloupce()
    {
      SestavaSloupce ss = new SestavaSloupce()
      {
        { "os_cislo", "Os. číslo", typeof(decimal) },
        { "cislo_pom", "Číslo pom.", typeof(short) },
        { "datum", "Datum", typeof(DateTime) },
        { "zamestnanec", "Zaměstnanec", typeof(string) },
        { "prac_str", "Pracovní středislo", typeof(string) },
        { "trida", "Třída", typeof(decimal) },
        { "tarif", "Tarif", typeof(decimal) },
        { "navyseni_vyp", "Navýšení výpočet", typeof(decimal) },
        { "navyseni_fix", "Navýšení fix.", typeof(decimal) },
        { "navyseni_var", "Navýšení var.", typeof(decimal) },
        { "navyseni_celk", "Navýšení celkem", typeof(decimal) },
        { "navyseni_celk_proc", "Navýšení celkem %", typeof(decimal) },
        { "tarif_val", "Tarif po valorizaci", typeof(decimal) },
        { "nadrizeny", "Nadřízený", typeof(string) },
        { "rozdil", "Rozdíl", typeof(decimal) }
      };
      return ss;
    }

    protected override DataTable DataBind(RetrieveArgs args)
    {
      string sql = "";

      Globals.RadkovePrava.GetPristupnaOscisla();
      DateTime datum = Globals.AktObdobi;
      DateTime datum_platnosti = new DateTime(DateTime.Today.Year, 4, 1);

      // The validity date is the first day of the stop date's month, so a stop date in the middle
      // of a month gives the 1st of that month; with no parameter set it is the 1st of the 1900
      // fallback month.
      DateTime datum_do = GetStopDate();
      datum_platnosti = new DateTime(datum_do.Year, datum_do.Month, 1);
      string prac_str = args.OAS0;

      StrukturaOrganizace struk = new StrukturaOrganizace();
      // With no work centre chosen the table comes back without rows rather than listing everyone.
      if (string.IsNullOrEmpty(prac_str))
      {
        return Table;
      }

      decimal procento;
      // Dots are turned into commas before parsing with the current culture, so under a
      // comma-decimal culture 4.5 and 4,5 read the same; if the parameter can't be parsed, no rows
      // are produced.
      if (!decimal.TryParse(Parametr_cti.Get("proc_valor_thp").Replace('.', ','), out procento))
      {
        return Table;
      }

      // Selects staff in category 3 with relationship kind '1' on the chosen centres who are still
      // employed in the current period and started before the validity date, ordered by personal
      // number.
      sql = "SELECT p.os_cislo, p.cislo_pom, p.prac_str, p.tarif, z.jmeno, z.prijmeni, z.titul";
      sql += " FROM prac_pom p, pracovnici z";
      sql += " WHERE p.os_cislo = z.os_cislo";
      sql += " AND p.prac_kateg = 3";
      sql += " AND p.druh_pom = '1'";
      sql += " AND p.prac_str IN (" + SeznamHodnot(prac_str) + ")";
      sql += " AND (p.datum_ukonc >= " + SqlPrikaz.DateTimeToString(datum) + " OR p.datum_ukonc IS NULL)";
      // nástup před datem platnosti
      sql += " AND p.datum_nastupu < " + SqlPrikaz.DateTimeToString(datum_platnosti);
      sql += " ORDER BY p.os_cislo";

      IDataReader rd = null;
      try
      {
        RadkovePrava rp = Globals.RadkovePrava;
        rd = SqlPrikaz.ExecuteReader(sql);
        while (rd.Read())
        {
          decimal os_cislo = rd.GetDecimal("os_cislo", 0);
          // The logged-in user never sees their own row, and rows outside the user's row-level
          // rights are dropped too.
          if (os_cislo == Globals.OsCisloAktUser)
            continue;

          short cislo_pom = rd.GetInt16("cislo_pom").Value;
          if (!rp.OsCislo(os_cislo, cislo_pom))
            continue;

          // For this one customer code, anyone with days counted by Dny_Mimo between the validity
          // date and the stop date is left out.
          if (Zakaznik.IsCurrent("ALVEBEX") && Dny_Mimo.Get(os_cislo, cislo_pom, datum_platnosti, datum_do) > 0)
            continue;

          string prstr = rd.GetString("prac_str");
          string jmeno = rd.GetString("jmeno");
          string prijmeni = rd.GetString("prijmeni");
          string titul = rd.GetString("titul");

          string zamestnanec = prijmeni.Trim() + " " + jmeno.Trim();
          if (!string.IsNullOrEmpty(titul))
            zamestnanec += ", " + titul;

          // Ordinal 3 is p.tarif in the SELECT above, so reordering its columns would break this
          // read.
          decimal tarif = (decimal)rd.GetCastka(3);

          // Despite its name, val_fix holds the stored variable part ('valor_thp_var') for this
          // relationship and validity date; an empty result leaves val_var as DBNull so the cell
          // shows empty.
          string val_fix = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prac_pom_po WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cislo_pom + " AND datum_od = " + SqlPrikaz.DateTimeToString(datum_platnosti) + " AND polozka = 'valor_thp_var'", "");
          object val_var = DBNull.Value;
          if (!string.IsNullOrEmpty(val_fix))
            val_var = Convert.ToDecimal(val_fix);

          // Example: tarif 30000 and procento 4 give 30000*4/100/2 = 600 as the fixed part, so the
          // full raise is 1200. With a stored variable part of 300 the total is 900, which is 75
          // %, the new tarif is 30900 and the difference is 300. With no variable part the total
          // is 600, or 50 %.
          decimal navyseni_vyp = Math.Round(tarif * procento / 100 / 2, MidpointRounding.AwayFromZero);
          decimal navyseni_fix = navyseni_vyp;
          decimal navyseni_celk = val_var == DBNull.Value ? navyseni_fix : navyseni_fix + (decimal)val_var;
          decimal tarif_val = tarif + navyseni_celk;
          decimal navyseni_maximum = navyseni_fix * 2;
          decimal navyseni_celk_proc = (navyseni_celk / navyseni_maximum) * 100;

          // Direct superiors are listed by personal number and joined with commas into one text
          // cell.
          List<OSC_POMER> list_nadrizeny = struk.NajdiPrimeNadrizene(new OSC_POMER() { Os_cislo = os_cislo, });
          list_nadrizeny = list_nadrizeny.OrderBy(x => x.Os_cislo).ToList();
          string sNadrizeny = "";
          foreach (var item in list_nadrizeny)
          {
            string nazev = Pracovnik.OsCisloCeleJmeno(item.Os_cislo);
            if (sNadrizeny.Length > 0)
              sNadrizeny += ", ";
            sNadrizeny += nazev.ToString();
          }

          DataRow newRow = Table.Rows.Add();

          newRow["os_cislo"] = os_cislo;
          newRow["cislo_pom"] = cislo_pom;
          newRow["zamestnanec"] = zamestnanec;
          newRow["prac_str"] = prstr;
          newRow["tarif"] = tarif;
          newRow["datum"] = datum_platnosti;

          // The 'navyseni_vyp' column shows the full doubled raise, not the fixed half.
          newRow["navyseni_vyp"] = navyseni_maximum;
          newRow["navyseni_fix"] = navyseni_fix;
          newRow["navyseni_var"] = val_var;
          newRow["nadrizeny"] = sNadrizeny;

          newRow["navyseni_celk"] = navyseni_celk;
          newRow["navyseni_celk_proc"] = navyseni_celk_proc;
          newRow["tarif_val"] = tarif_val;

          newRow["rozdil"] = navyseni_maximum - navyseni_celk;
        }
      }
      finally
      {
        // The reader is closed and disposed whether the loop ends normally or throws.
        if (rd != null)
        {
          if (!rd.IsClosed)
            rd.Close();

          rd.Dispose();
        }
      }

      return Table;
    }

    /// <summary>
    /// Turns a comma-separated list into a SQL IN list. Items quoted in single quotes are unquoted
    /// and their doubled quotes undone. Plain invariant-culture numbers pass bare, and everything
    /// else is quoted with quotes doubled. Example: "10, 'A''B', x" becomes "10, 'A''B', 'x'".
    /// Splitting happens before any quote handling, so every comma starts a new item.
    /// </summary>
    private static string SeznamHodnot(string seznam)
    {
      var polozky = new List<string>();
      foreach (string cast in seznam.Split(','))
      {
        string hodnota = cast.Trim();
        if (hodnota.Length >= 2 && hodnota[0] == '\'' && hodnota[hodnota.Length - 1] == '\'')
          hodnota = hodnota.Substring(1, hodnota.Length - 2).Replace("''", "'");
        else if (decimal.TryParse(hodnota, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
        {
          polozky.Add(hodnota);
          continue;
        }
        polozky.Add("'" + hodnota.Replace("'", "''") + "'");
      }
      return string.Join(", ", polozky);
    }

    /// <summary>
    /// Entry point for a data source control; the single argument becomes the work-centre list that
    /// DataBind reads from OAS0.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public DataTable Retrieve(string aStred)
    {
      RetrieveArgs args = new RetrieveArgs();

      args.OAS0 = aStred;

      return Retrieve(args);
    }

    /// <summary>
    /// Replaces both stored parts for one relationship and validity date: it deletes them, then
    /// checks that none are left and returns an error text if any remain. Only when a variable part
    /// is given does it insert the variable and fixed values. A null variable part therefore just
    /// clears the stored values. On an exception it rolls back and rethrows; an empty string means
    /// success.
    /// </summary>
    public string Update(decimal aOs_cislo, short aCislo_pom, string aPrac_str, DateTime aDatum, decimal aNavyseni_fix, decimal? aNavyseni_var)
    {
      string chyba = "";
      using (var sqlCon = SqlPrikaz.CreateConnectionWithTrans())
      {
        try
        {
          string where = " WHERE os_cislo = " + aOs_cislo + " AND cislo_pom = " + aCislo_pom + " AND polozka IN('valor_thp_fix', 'valor_thp_var') AND datum_od = " + aDatum.DateTimeToString();
          SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_pom_po" + where);
          int? iPocet = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prac_pom_po" + where);
          if (iPocet > 0)
          {
            chyba = "CHYBA! Záznam se nepodařilo změnit!";
            return chyba;
          }

          if (aNavyseni_var != null)
          {
            SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_pom_po(os_cislo, cislo_pom, polozka, hodnota, datum_od) " +
                                     "VALUES(" +
                                     aOs_cislo + ", " +
                                     aCislo_pom + ", " +
                                     "'valor_thp_var', " +
                                     aNavyseni_var + ", " +
                                     aDatum.DateTimeToString() +
                                     ")"
                                    );
            SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_pom_po(os_cislo, cislo_pom, polozka, hodnota, datum_od) " +
                                     "VALUES(" +
                                     aOs_cislo + ", " +
                                     aCislo_pom + ", " +
                                     "'valor_thp_fix', " +
                                     aNavyseni_fix + ", " +
                                     aDatum.DateTimeToString() +
                                     ")"
                                    );
          }
        }
        // transakce
        catch
        {
          SqlPrikaz.Rollback();
          throw;
        }
      }
      return chyba;
    }

    /// <summary>
    /// Reads the parameter for the current period and converts it with the current culture. When it
    /// is empty the 1900 date is returned, and a text that can't be converted throws.
    /// </summary>
    public static DateTime GetStopDate()
    {
      DateTime date = new DateTime();
      date = new DateTime(1900, 1, 1);

      //zjištění období a získání hodnoty
      string hodnota = Parametr_cti.Get("DatDo_valor_thp", Globals.AktObdobi, 0);
      if (!string.IsNullOrEmpty(hodnota))
      {
        date = Convert.ToDateTime(hodnota);
      }

      return date;
    }
  }

}
