/*
 * Builds an editable bonus report for the current period and saves what a manager enters into it.
 * DataBind takes each code 380 bonus with tarif 50 on the current period's date as the fixed half.
 * It adds the matching code 381 amount as the variable half and, for two customer codes, the
 * stored rating and maximum. Update, UpdatePLE and GetOdmenaVar write back or derive the variable
 * half and the rating, keyed by the same person, relationship and date. GetCiselnikHodnoceni
 * supplies the rating list, and GetStopDate gives a per-customer cut-off date.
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
  public class DefSestavy_VykonOdmenyTHPVar_alvebex : SestavaParent
  {

    public override SestavaSloupce GetSloupce()
    {
      SestavaSloupce ss = new SestavaSloupce()
      {
        { "os_cislo", "Os. číslo", typeof(decimal) },
        { "cislo_pom", "Číslo pom.", typeof(short) },
        { "datum", "Datum", typeof(DateTime) },
        { "zamestnanec", "Zaměstnanec", typeof(string) },
        { "prac_str", "Pracovní středislo", typeof(string) },
        { "odmena_100", "Odměna 100%", typeof(decimal) },
        { "odmena_50", "Odměna fix. 50%", typeof(decimal) },
        { "odmena_var_max", "Odměna var. max%", typeof(decimal) },
        { "odmena_var", "Odměna var. 50%", typeof(decimal) },
        { "odmena_celk", "Odměna celkem", typeof(decimal) },
        { "odmena_celk_proc", "Odměna celkem %", typeof(decimal) },
        { "nadrizeny", "Nadřízený", typeof(string) },
        { "rozdil", "Rozdíl", typeof(decimal) },
        { "vykon_vedouci", "Performance leadership evaluation", typeof(string) }
      };
      return ss;
    }

    protected override DataTable DataBind(RetrieveArgs args)
    {
      string sql = "";

      Globals.RadkovePrava.GetPristupnaOscisla();
      DateTime datum = Globals.AktObdobi;
      string prac_str = args.OAS0;

      StrukturaOrganizace struk = new StrukturaOrganizace();
      if (string.IsNullOrEmpty(prac_str))
      {
        return Table;
      }

      // Výkon vykonného vedouciho 380, 50, Odměna 100%, Odměna fix. 50%
      sql = "SELECT o.os_cislo, o.cislo_pom, o.datum, z.jmeno, z.prijmeni, z.titul, p.prac_str, o.castka, o.tarif";
      sql += " FROM odmeny o, pracovnici z, prac_pom p";
      sql += " WHERE o.os_cislo = z.os_cislo";
      sql += " AND o.os_cislo = p.os_cislo";
      sql += " AND o.cislo_pom = p.cislo_pom";
      sql += " AND p.prac_str IN (" + SeznamHodnot(prac_str) + ")";
      sql += " AND o.kod = 380";
      sql += " AND o.tarif = 50";
      sql += " AND o.datum = " + SqlPrikaz.DateTimeToString(datum);
      sql += " ORDER BY o.os_cislo";

      IDataReader rd = null;
      try
      {
        RadkovePrava rp = Globals.RadkovePrava;
        rd = SqlPrikaz.ExecuteReader(sql);
        while (rd.Read())
        {
          decimal os_cislo = rd.GetDecimal("os_cislo", 0);
          if (os_cislo == Globals.OsCisloAktUser)
            continue;

          short cislo_pom = rd.GetInt16("cislo_pom").Value;
          if (!rp.OsCislo(os_cislo, cislo_pom))
            continue;

          DateTime datum_platnosti = rd.GetDateTime("datum").Value;
          string prstr = rd.GetString("prac_str");
          string jmeno = rd.GetString("jmeno");
          string prijmeni = rd.GetString("prijmeni");
          string titul = rd.GetString("titul");

          string zamestnanec = prijmeni.Trim() + " " + jmeno.Trim();
          if (!string.IsNullOrEmpty(titul))
            zamestnanec += ", " + titul;

          // Ordinal 7 is o.castka, the code 380 amount, so the variable named tarif holds that
          // amount, not the o.tarif column.
          decimal tarif = (decimal)rd.GetCastka(7);

          // The variable half is the code 381, tarif 50 amount on the same date; when there is
          // none it becomes DBNull and the cell shows empty.
          object odmena_var = SqlPrikaz.ExecuteScalar("SELECT castka FROM odmeny WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cislo_pom + " AND datum = " + SqlPrikaz.DateTimeToString(datum_platnosti) + " AND kod = 381 AND tarif = 50");
          if (odmena_var == null)
            odmena_var = DBNull.Value;

          // Example: a fixed amount of 4000 gives a 100 % bonus of 8000. A variable amount of 2000
          // makes the total 6000, which is 75 %, with a difference of 2000. With no variable
          // amount the total is 4000, or 50 %.
          decimal navyseni_maximum = tarif * 2;
          decimal odmena_celk = odmena_var == DBNull.Value ? tarif : tarif + (decimal)odmena_var;
          decimal odmena_celk_proc = (odmena_celk / navyseni_maximum) * 100;

          List<OSC_POMER> list_nadrizeny = struk.NajdiPrimeNadrizene(new OSC_POMER() { Os_cislo = os_cislo, });
          // Superiors are ordered by their element type's default comparison before their names
          // are joined with commas.
          list_nadrizeny.Sort();
          string sNadrizeny = "";
          foreach (var item in list_nadrizeny)
          {
            string nazev = Pracovnik.OsCisloCeleJmeno(item.Os_cislo);
            if (sNadrizeny.Length > 0)
              sNadrizeny += ", ";
            sNadrizeny += nazev.ToString();
          }

          string vykon_vedouci = "";
          decimal odmena_max = 0;
          // Only these two customer codes get a rating and a variable maximum; for others the
          // rating stays empty and the maximum 0.
          if (Zakaznik.IsCurrent("ALVEBEX") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
          {
            vykon_vedouci = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prac_pom_po WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cislo_pom + " AND datum_od = " + SqlPrikaz.DateTimeToString(datum_platnosti) + " AND polozka = 'vo_thp_ple'", "", true);
            // pokud je výkon vedoucího a není odměna, zjistí se, jestli už není 0%
            if (!string.IsNullOrEmpty(vykon_vedouci) && (odmena_var == null || odmena_var == DBNull.Value))
            {
              // Only a rating whose percentage in cis_hod_vo_thp is exactly 0 shows the variable
              // cell as 0; the total and percent were already computed and don't change.
              if (SqlPrikaz.ExecuteScalarDecimal("SELECT procento FROM cis_hod_vo_thp WHERE cislo = '" + vykon_vedouci.Replace("'", "''") + "'", -1) == 0)
                odmena_var = 0;
            }
            // The maximum comes from the stored 'vo_thp_var' text. StrDecNum parses it, and an
            // empty or unparseable value ends up as 0.
            odmena_max = F_String.StrDecNum(SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prac_pom_po WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cislo_pom + " AND datum_od = " + SqlPrikaz.DateTimeToString(datum_platnosti) + " AND polozka = 'vo_thp_var'", "", true)).GetValueOrDefault();
          }

          DataRow newRow = Table.Rows.Add();

          newRow["os_cislo"] = os_cislo;
          newRow["cislo_pom"] = cislo_pom;
          newRow["datum"] = datum_platnosti;
          newRow["zamestnanec"] = zamestnanec;
          newRow["prac_str"] = prstr;

          newRow["odmena_100"] = navyseni_maximum;
          newRow["odmena_50"] = tarif;
          newRow["odmena_var_max"] = odmena_max;
          newRow["odmena_var"] = odmena_var;
          newRow["nadrizeny"] = sNadrizeny;

          newRow["odmena_celk"] = odmena_celk;
          newRow["odmena_celk_proc"] = odmena_celk_proc;

          newRow["rozdil"] = navyseni_maximum - odmena_celk;
          newRow["vykon_vedouci"] = vykon_vedouci;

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
    /// Turns a comma-separated list into a SQL IN list. Quoted items are unquoted and re-escaped,
    /// invariant-culture numbers pass bare, and other items are quoted with their quotes doubled.
    /// For example "7, 'K'" becomes "7, 'K'" and "ab" becomes "'ab'".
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

    [DataObjectMethod(DataObjectMethodType.Select)]
    public DataTable Retrieve(string aStred)
    {
      RetrieveArgs args = new RetrieveArgs();

      args.OAS0 = aStred;

      return Retrieve(args);
    }

    /// <summary>
    /// Returns the rating code list with a blank first row, so a picker can show no choice. The
    /// table is loaded once and then served from the cache under 'cis_vykon_vedouci', so every
    /// caller gets the same instance.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public DataTable GetCiselnikHodnoceni()
    {
      DataTable table = CacheInfo.GetItemFromCache("cis_vykon_vedouci") as DataTable;
      if (table == null)
      {
        // cis_hod_vo_thp
        table = SqlPrikaz.ExecuteCommand("SELECT cislo, vyznam FROM cis_hod_vo_thp", true);
        DataRow newRow = table.NewRow();
        newRow.ItemArray = new string[] { "", "" };
        table.Rows.InsertAt(newRow, 0);

        CacheInfo.AddItemToCache("cis_vykon_vedouci", table);
      }
      return table;
    }

    /// <summary>
    /// Replaces the code 381, tarif 50 variable bonus for one relationship and date. It deletes the
    /// old row, returns an error text if any row is left, and inserts a new one only for a value
    /// above 0. Null or 0 therefore just clears it. '{0}' marks where c_dokladu goes, and
    /// InsertWithSerial is handed the table and column names alongside.
    /// </summary>
    public string Update(decimal aOs_cislo, short aCislo_pom, string aPrac_str, DateTime aDatum, decimal? aOdmena_var)
    {
      string chyba = "";
          string where = " WHERE os_cislo = " + aOs_cislo + " AND cislo_pom = " + aCislo_pom + " AND datum = " + aDatum.DateTimeToString() + " AND kod = 381 AND tarif = 50";
          SqlPrikaz.ExecuteNonQuery("DELETE FROM odmeny" + where);
          int? iPocet = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM odmeny" + where);
          if (iPocet > 0)
          {
            chyba = "CHYBA! Záznam se nepodařilo změnit!";
            return chyba;
          }

          if (aOdmena_var != null && aOdmena_var > 0)
          {
            SqlPrikaz.InsertWithSerial("INSERT INTO odmeny(os_cislo, cislo_pom, datum, prac_str, c_dokladu, kod, tarif, castka) " +
                                     "VALUES(" +
                                     aOs_cislo + ", " +
                                     aCislo_pom + ", " +
                                     aDatum.DateTimeToString() + ", " +
                                     "'" + (aPrac_str ?? "").Replace("'", "''") + "', " +
                                     "{0}, " + // c_dokladu
                                     "381" + ", " +
                                     "50" + ", " + // tarif
                                     aOdmena_var +
                                     ")", "odmeny", "c_dokladu"
                                    );
          }
      return chyba;
    }

    /// <summary>
    /// Replaces the stored rating ('vo_thp_ple') for one relationship and date; an empty rating
    /// only deletes it, and a failed delete returns the error text.
    /// </summary>
    public string UpdatePLE(decimal aOs_cislo, short aCislo_pom, DateTime aDatum, string aVykonVedouci)
    {
      string chyba = "";
      string where = " WHERE os_cislo = " + aOs_cislo + " AND cislo_pom = " + aCislo_pom + " AND polozka = 'vo_thp_ple' AND datum_od = " + aDatum.DateTimeToString();
      SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_pom_po" + where);
      int? iPocet = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prac_pom_po" + where);
      if (iPocet > 0)
      {
        chyba = "CHYBA! Záznam se nepodařilo změnit!";
        return chyba;
      }

      if (!string.IsNullOrEmpty(aVykonVedouci))
      {
        SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_pom_po(os_cislo, cislo_pom, polozka, hodnota, datum_od) " +
                                 "VALUES(" +
                                 aOs_cislo + ", " +
                                 aCislo_pom + ", " +
                                 "'vo_thp_ple', " +
                                 "'" + aVykonVedouci.Replace("'", "''") + "', " +
                                 aDatum.DateTimeToString() +
                                 ")"
                                );
      }
      return chyba;
    }

    /// <summary>
    /// Derives the variable bonus from the fixed one and the rating's percentage, rounding to a
    /// whole number with Decimal.Round's default to-even rule. Example: 4000 at 50 gives 2000, and
    /// 4001 at 50 gives 2000.5, which rounds to 2000. A null fixed amount gives null, and so does a
    /// percentage that isn't above -1.
    /// </summary>
    public decimal? GetOdmenaVar(decimal? aOdmenaFix, string aPLE)
    {
      decimal? ret = null;
      if (aOdmenaFix != null)
      {
        decimal procento = SqlPrikaz.ExecuteScalarDecimal("SELECT procento FROM cis_hod_vo_thp WHERE cislo = '" + (aPLE ?? "").Replace("'", "''") + "'", -1);
        if (procento > -1)
          ret = Decimal.Round(aOdmenaFix.Value * procento / 100);
      }
      return ret;
    }

    /// <summary>
    /// For two customer codes the date comes from the 'DatDo_vykon_thp' parameter, or the 1900
    /// fallback when it is empty. Another code gets the 20th of the first month of the current
    /// period's year, or of the seventh month once today's month is past the first. Every other
    /// customer gets DateTime's default value.
    /// </summary>
    public static DateTime GetStopDate()
    {
      DateTime date = new DateTime();
      DateTime date1 = DateTime.Today;
      DateTime date2 = Globals.AktObdobi;

      if (Zakaznik.IsCurrent("ALVEBEX") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
      {
        date = new DateTime(1900, 1, 1);

        //zjištění období a získání hodnoty
        string hodnota = Parametr_cti.Get("DatDo_vykon_thp", Globals.AktObdobi, 0);
        if (!string.IsNullOrEmpty(hodnota))
        {
          date = Convert.ToDateTime(hodnota);
        }
      }
      else if (Zakaznik.IsCurrent("ALVEVAN_EVBELIO_SRO"))
      {
        date = new DateTime(date2.Year, 1, 20);

        if (date1.Month > 1)
        {
          date = new DateTime(date2.Year, 7, 20);
        }
      }

      return date;
    }
  }

}
