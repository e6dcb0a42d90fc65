/*
 * Drives an annual tax settlement request through the workflow. Form values are held as one typed
 * DataTable row whose schema comes from GetDataTable. Retrieve loads that row from workfl_hodnoty
 * and workfl_body, or prefills it from the employee record for a new request. Insert and Update
 * write a new workfl_body version and then call _Save, which replaces every stored value of the
 * request. The zapsat action reads the row back through Retrieve, recomputes the settlement and
 * writes it to nap_predch_zam and rzdane. Static helpers supply relative pick lists, status checks
 * and the notification mail body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;

namespace AlriDor.Pozadavky
{
  /// <summary>
  /// A scheme for controlling the complete process of filing a request for annual settlement.
  /// </summary>
  [Author("AB", "31.10.2018")]
  [System.ComponentModel.DataObject]
  public class Pozadavekzroczuct : PozadavekZpracovaniAbstract
  {
    public Pozadavekzroczuct() { }
    /// <summary>
    /// Binds the instance to an existing request id through the base constructor.
    /// </summary>
    public Pozadavekzroczuct(int id_poz) : base(id_poz) { }

    /// <summary>
    /// Builds the request label from a resource placeholder followed by the stored H_obd_rok value,
    /// so the label shows the settlement year.
    /// </summary>
    public override string BuildPozadavekText(int id_poz)
    {
      return "[%Žádost o roční zúčtování%] " + workfl_hodnoty.GetString(id_poz, "H_obd_rok");
    }

    /// <summary>
    /// Keeps the base rows and adds two: the Form1 item with Visible and allowed values true/false,
    /// and the Overeni item with Mode and allowed values Edit/ReadOnly.
    /// </summary>
    protected override DataTable PropertiesUNFillImplicit(DataTable table)
    {
      base.PropertiesUNFillImplicit(table);
      //nastavení čitelnosti vstupních hodnot
      DataRow row = table.Rows.Add();
      row["polozka"] = "Form1";
      row["vlastnost"] = "Visible";
      row["hodnoty"] = "true/false";
      //nastavení editovatelnosti vstupních hodnot
      row = table.Rows.Add();
      row["polozka"] = "Overeni";
      row["vlastnost"] = "Mode";
      row["hodnoty"] = "Edit/ReadOnly";
      return table;
    }

    /// <summary>
    /// The request has a single processing phase.
    /// </summary>
    public override int pocFazi() { return 1; }

    /// <summary>
    /// The schema shared by Retrieve (typed loading) and _Save (typed saving); every key saved by
    /// _Save must be one of these column names. Column 0 must stay H_obd_rok, because Retrieve
    /// tests column index 0 to decide whether stored values exist.
    /// </summary>
    public static DataTable GetDataTable()
    {
      DataTable table = new DataTable("zroczuct");
      #region add colums
      table.Columns.Add("H_obd_rok", typeof(int));
      table.Columns.Add("H_nazev_pl", typeof(string));
      table.Columns.Add("H_prijmeni_pop", typeof(string));
      table.Columns.Add("H_jmeno_pop", typeof(string));
      table.Columns.Add("H_rc_pop", typeof(string));
      table.Columns.Add("H_datNar_pop", typeof(DateTime));
      // Four iterations of five columns each, giving P1_mes through P4_bonus; zapsat reads the
      // same four blocks.
      for (int i = 1; i <= 4; i++)
      {
        table.Columns.Add("P" + i.ToString() + "_mes", typeof(string));
        table.Columns.Add("P" + i.ToString() + "_nazev", typeof(string));
        table.Columns.Add("P" + i.ToString() + "_prijmy", typeof(decimal));
        table.Columns.Add("P" + i.ToString() + "_dan", typeof(decimal));
        table.Columns.Add("P" + i.ToString() + "_bonus", typeof(decimal));
      }
      table.Columns.Add("M_id", typeof(int));
      table.Columns.Add("M_jmeno", typeof(string));
      table.Columns.Add("M_prijmeni", typeof(string));
      table.Columns.Add("M_rc", typeof(string));
      table.Columns.Add("M_mes", typeof(string));
      table.Columns.Add("M_ztp", typeof(string));
      table.Columns.Add("M_ztp_mes", typeof(string));
      table.Columns.Add("D1_id", typeof(int));
      table.Columns.Add("D1_jmeno", typeof(string));
      table.Columns.Add("D1_prijmeni", typeof(string));
      table.Columns.Add("D1_rc", typeof(string));
      table.Columns.Add("D1_castka", typeof(decimal));
      table.Columns.Add("D1_mesice", typeof(string));
      table.Columns.Add("D2_id", typeof(int));
      table.Columns.Add("D2_jmeno", typeof(string));
      table.Columns.Add("D2_prijmeni", typeof(string));
      table.Columns.Add("D2_rc", typeof(string));
      table.Columns.Add("D2_castka", typeof(decimal));
      table.Columns.Add("D2_mesice", typeof(string));
      // The N_ columns come in pairs: an _x text column and a _c decimal amount, which zapsat
      // reads as the deduction value.
      table.Columns.Add("N_dar_x", typeof(string));
      table.Columns.Add("N_dar_c", typeof(decimal));
      table.Columns.Add("N_uroky_x", typeof(string));
      table.Columns.Add("N_uroky_c", typeof(decimal));
      table.Columns.Add("N_penz_x", typeof(string));
      table.Columns.Add("N_penz_c", typeof(decimal));
      table.Columns.Add("N_dopln_x", typeof(string));
      table.Columns.Add("N_dopln_c", typeof(decimal));
      table.Columns.Add("N_penz2_x", typeof(string));
      table.Columns.Add("N_penz2_c", typeof(decimal));
      table.Columns.Add("N_zivp_x", typeof(string));
      table.Columns.Add("N_zivp_c", typeof(decimal));
      table.Columns.Add("N_dip_x", typeof(string));
      table.Columns.Add("N_dip_c", typeof(decimal));
      table.Columns.Add("N_pece_x", typeof(string));
      table.Columns.Add("N_pece_c", typeof(decimal));
      table.Columns.Add("N_odbp_x", typeof(string));
      table.Columns.Add("N_odbp_c", typeof(decimal));
      table.Columns.Add("N_zkouska_x", typeof(string));
      table.Columns.Add("N_zkouska_c", typeof(decimal));
      table.Columns.Add("U1_id", typeof(int));
      table.Columns.Add("U1_jmeno", typeof(string));
      table.Columns.Add("U1_prijmeni", typeof(string));
      table.Columns.Add("U1_rc", typeof(string));
      table.Columns.Add("U1_adresa", typeof(string));
      table.Columns.Add("U2_id", typeof(int));
      table.Columns.Add("U2_jmeno", typeof(string));
      table.Columns.Add("U2_prijmeni", typeof(string));
      table.Columns.Add("U2_rc", typeof(string));
      table.Columns.Add("U2_adresa", typeof(string));
      table.Columns.Add("U_byt_pred2021", typeof(string));
      table.Columns.Add("U_byt_po2021", typeof(string));
      table.Columns.Add("U_byt_adresa", typeof(string));
      table.Columns.Add("H_dod_priz", typeof(string));
      table.Columns.Add("P_zad_kod", typeof(string));
      table.Columns.Add("P_d_zadosti", typeof(DateTime));
      table.Columns.Add("P_over_kod", typeof(string));
      table.Columns.Add("P_d_over", typeof(DateTime));
      table.Columns.Add("H_zaznamy", typeof(string));
      table.Columns.Add("E_castka", typeof(decimal));
      #endregion
      return table;
    }

    /// <summary>
    /// Returns the year before the later of the active period's year and today's year. With an
    /// active year of 2025 and a current year of 2024 the result is 2024; with both years 2024 the
    /// result is 2023.
    /// </summary>
    private static int PredchoziRok()
    {
      return Globals.AktObdobi.Year > DateTime.Today.Year ? (Globals.AktObdobi.Year - 1) : (DateTime.Today.Year - 1);
    }

    /// <summary>
    /// Returns a table with exactly one row. Id 0 means a new request, prefilled from the issuer's
    /// employee data for the previous year. Any other id is loaded column by column from stored
    /// values, reading each column according to its declared type.
    /// </summary>
    public static DataTable Retrieve(int id_pozadavku)
    {
      DataTable table = GetDataTable();
      DataRow row = table.NewRow();

      // defaultní nastavení
      for (int i = 0; i < table.Columns.Count; i++)
      {
        // Gives any bool column a false default before loading.
        if (table.Columns[i].DataType == typeof(Boolean))
          row[i] = false;
      }

      // For a new request, the subject employee comes from VydavatelProNovyPoz.
      if (id_pozadavku == 0)
      {
        decimal osc_vydavatel = VydavatelProNovyPoz();
        Predvypln(row, osc_vydavatel, PredchoziRok());
      }
      else
      {
        #region "Načtení informací z DB a naplnění datové tabulky"
        // informace o podnámětu k požadavku
        var p1 = new ParametryPrikazu { new VelmeZo("id_poz", id_pozadavku) };
        // The note comes from the non-archived body row only, because Update archives every older
        // version. It is trimmed at the end and kept out of the value loop below.
        string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", p1,
          "").TrimEnd();
        row["H_zaznamy"] = duvod;

        for (int i = 0; i < table.Columns.Count; i++)
        {
          // H_zaznamy is never stored in workfl_hodnoty (see _Save), so it must not be overwritten
          // here.
          if (table.Columns[i].ColumnName == "H_zaznamy") continue;

          if (table.Columns[i].DataType == typeof(String))
          {
            row[i] = workfl_hodnoty.GetDbString(id_pozadavku, table.Columns[i].ColumnName);
          }
          else if (table.Columns[i].DataType == typeof(int))
          {
            row[i] = workfl_hodnoty.GetDbInt32(id_pozadavku, table.Columns[i].ColumnName);
          }
          else if (table.Columns[i].DataType == typeof(bool))
          {
            // Booleans are stored as text; only "1" reads as true.
            row[i] = (workfl_hodnoty.GetString(id_pozadavku, table.Columns[i].ColumnName) == "1");
          }
          else if (table.Columns[i].DataType == typeof(DateTime))
          {
            string presData = workfl_hodnoty.GetString(id_pozadavku, table.Columns[i].ColumnName);
            // A stored date that contains '*' is loaded as 1900-01-01 instead of being parsed.
            if (presData?.Contains('*') == true)
              row[i] = Convert.ToDateTime("1900-01-01");
            else
              row[i] = workfl_hodnoty.GetDbDateTime(id_pozadavku, table.Columns[i].ColumnName);
          }
          else if (table.Columns[i].DataType == typeof(Decimal))
          {
            row[i] = workfl_hodnoty.GetDbDecimal(id_pozadavku, table.Columns[i].ColumnName);
          }

          // An empty year in column 0 means no values were saved. The loop then stops whichever
          // way the checks below go, leaving the remaining columns unset.
          if (i == 0 && row[i].Equals(DBNull.Value))
          {
            workfl_hl hl = new workfl_hl();
            decimal os_cislo = hl.NaplnStrukturu(id_pozadavku).os_cislo;
            // Prefill happens only when the request belongs to the current user or to the person
            // the user represents, and when the body year equals PredchoziRok.
            if (Globals.OsCisloAktUserNeboZastupovany != os_cislo) break;
            workfl_body wb = new workfl_body();
            int doba = wb.NaplnStrukturu(id_pozadavku).doba;
            if (doba != PredchoziRok()) break;
            Predvypln(row, os_cislo, doba);
            break;
          }
        }
        #endregion
        // oříznutí RČ
        string rc = (GetNullOrData.GetString(row["H_rc_pop"], "", true));
        // A 9-character birth number ending in "000" is blanked, matching what Predvypln does for
        // new requests.
        if (!string.IsNullOrEmpty(rc) && rc.Length == 9 && rc.EndsWith("000"))
          row["H_rc_pop"] = "";
      }

      // The row is added only after all fields are set, so callers always get exactly one row.
      table.Rows.Add(row);
      return table;
    }

    /// <summary>
    /// Fills the year, the employer name for the employee's company and the name fields from
    /// pracovnici. If no employee row exists, only the year and employer are set.
    /// </summary>
    private static void Predvypln(DataRow row, decimal osc, int rok)
    {
      row["H_obd_rok"] = rok;
      int id_podnik = Pracovnik.IdPodniku(osc);
      row["H_nazev_pl"] = CisPodniky.Nazev(id_podnik);
      const string sql = @"SELECT prijmeni, jmeno, rodne_cislo, tr_ulice, tr_cislo, misto_trv, psc_trv FROM pracovnici WHERE os_cislo = @osc";
      var p1 = new ParametryPrikazu { new VelmeZo("osc", osc) };
      using (var dr = SqlPrikaz.ExecuteReader(sql, ref p1))
        if (dr.Read())
        {
          row["H_prijmeni_pop"] = GetNullOrData.GetString(dr, "prijmeni", true);
          row["H_jmeno_pop"] = GetNullOrData.GetString(dr, "jmeno", true);
          row["H_rc_pop"] = GetNullOrData.GetString(dr, "rodne_cislo", true);
          string rc = GetNullOrData.GetString(row["H_rc_pop"], "", true);
          // A 9-character birth number ending in "000" gets the birth date derived from the number
          // with a "0" appended. A DateTime.MinValue result becomes DBNull, any exception leaves
          // the date unset, and the number itself is blanked either way.
          if (rc.Length == 9 && rc.EndsWith("000"))
          {
            try
            {
              row["H_datNar_pop"] = Funkce.F_RodneCislo.DatumNarozeni(rc + "0");
              if ((DateTime)row["H_datNar_pop"] == DateTime.MinValue) row["H_datNar_pop"] = DBNull.Value;
            }
            catch (Exception) { }
            row["H_rc_pop"] = "";

          }

        }
    }

    /// <summary>
    /// Creates a new request in one transaction: the header (which yields id_poz and the default
    /// state), body version 1, the form values and the first process step. Any failure rolls all of
    /// them back and rethrows.
    /// </summary>
    public static void Insert(ref int id_poz, decimal os_cislo, decimal adresat, string novy_stav, string duvod, Dictionary<string, string> values)
    {
      var s_rok = "";
      if (values.ContainsKey("H_obd_rok"))
        s_rok = values["H_obd_rok"];
      // A missing or empty year falls back to PredchoziRok. A non-numeric year makes int.Parse
      // throw inside the transaction, which rolls it back.
      if (string.IsNullOrEmpty(s_rok)) s_rok = PredchoziRok().ToString();
      if (os_cislo == 0)
        os_cislo = VydavatelProNovyPoz();

      var date_od = Globals.AktObdobi;
      // The body gets a deadline 15 days from today and the active period as its period.
      var date_do = DateTime.Today.AddDays(15);
      var H_zaznamy = "";
      if (values.ContainsKey("H_zaznamy"))
        H_zaznamy = values["H_zaznamy"];
      // The note is cut to its first 999 characters before being written to workfl_body.
      if (H_zaznamy.Length > 999)
      {
        H_zaznamy = H_zaznamy.Substring(0, 999);
      }


      using (SqlPrikaz.CreateConnectionWithTrans())
      {
        try
        {
          string typ = "";
          int? id_master = null;
          // zapsání do hlavičky
          id_poz = Workfl_hl_insert("zroczuct", "workfl_hodnoty", ref typ, ref id_master);

          // zapsání do těla
          if (string.IsNullOrEmpty(novy_stav)) novy_stav = typ;

          // InsertWithSerial fills placeholder {0} with a new id for workfl_body.id. Values are
          // put into the SQL text through SqlPrikaz.ValueToString.
          SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, doba, duvod, vyridit_do, obdobi, datum, zapsal) values({0},"
            + id_poz + ",1," + int.Parse(s_rok) + "," + SqlPrikaz.ValueToString(H_zaznamy)
            + "," + SqlPrikaz.ValueToString(date_do)
            + "," + SqlPrikaz.ValueToString(date_od)
            + "," + SqlPrikaz.ValueToString(DateTime.Today.Date)
            + "," + SqlPrikaz.ValueToString(Globals.OsCisloAktUser)
            + ")",
            "workfl_body", "id");
          // Values are written only after the header exists, because _Save needs the id_poz it
          // returned.
          _Save(id_poz, values);

          // zapsání do procesu
          WorkflowProces.KrokProcesu(id_poz, novy_stav, adresat, duvod);

          SqlPrikaz.Commit();
        }
        catch
        {
          SqlPrikaz.Rollback();
          throw;
        }
      }
    }

    /// <summary>
    /// Adds a new body version and rewrites all form values. The dictionary must contain H_obd_rok
    /// and H_zaznamy.
    /// </summary>
    public static void Update(int id_poz, Dictionary<string, string> values)
    {
      // An empty dictionary or a blank year means the form data did not arrive, so nothing is
      // written.
      if (values.Count == 0 || String.IsNullOrWhiteSpace(values["H_obd_rok"]))
        throw new NoticeException("Nepodařilo se získat data z formuláře, změny nebudou uloženy!");

      int rok = int.Parse(values["H_obd_rok"]);
      var date_od = Globals.AktObdobi;
      var date_do = DateTime.Today.AddDays(15);
      var H_zaznamy = values["H_zaznamy"];
      if (H_zaznamy.Length > 999)
        H_zaznamy = H_zaznamy.Substring(0, 999);
      using (SqlPrikaz.CreateConnectionWithTrans())
      {
        int verze = 0;
        try
        {
          // zapsání do těla
          verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz, 0);
          // The new version is one above the highest existing one. With versions 1 and 2 stored,
          // the new row is version 3, and the update below archives 1 and 2.
          verze++;
          long id_body = SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, doba, duvod, vyridit_do, obdobi, datum, zapsal) values({0},"
            + id_poz + "," + verze + "," + rok + "," + SqlPrikaz.ValueToString(H_zaznamy)
            + "," + SqlPrikaz.ValueToString(date_do)
            + "," + SqlPrikaz.ValueToString(date_od)
            + "," + SqlPrikaz.ValueToString(DateTime.Today.Date)
            + "," + SqlPrikaz.ValueToString(Globals.OsCisloAktUser)
            + ")",
            "workfl_body", "id");

          // Marks every older version of the request as archived, so only the new row is read as
          // current by Retrieve and ExistujeNestornovanyProRok.
          SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' "
            + " where id_poz=" + SqlPrikaz.ValueToString(id_poz)
            + " and id<>" + SqlPrikaz.ValueToString(id_body) + " and verze<" + SqlPrikaz.ValueToString(verze));

          // Saves the values inside the same transaction, so a parse error in _Save also drops the
          // new version.
          _Save(id_poz, values);

          SqlPrikaz.Commit();
        }
        catch
        {
          SqlPrikaz.Rollback();
          throw;
        }
      }
    }

    /// <summary>
    /// Deletes all stored values of the request and then saves each non-empty dictionary entry,
    /// converted by the type of the matching GetDataTable column. An empty value is therefore
    /// removed, not kept. A key that is not a schema column, or text that cannot be converted,
    /// stops the save with an exception.
    /// </summary>
    private static void _Save(int id_poz, Dictionary<string, string> values)
    {
      DataTable hlavicka = GetDataTable();
      bool presunZHistorie = false;
      SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz", presunZHistorie,
        new ParametryPrikazu { new VelmeZo("id_poz", id_poz) });
      for (int i = 0; i < values.Count; i++)
      {
        if (values.ElementAt(i).Key == "H_zaznamy") continue; // H_zaznamy se neukládá do hodnot - je už v body

        // Skipping empty values means a cleared form field ends up with no stored row at all.
        if (string.IsNullOrEmpty(values.ElementAt(i).Value))
          continue;
        string TCol = values.ElementAt(i).Key;
        string TVal = values.ElementAt(i).Value;
        if (hlavicka.Columns[TCol].DataType == typeof(int))
          workfl_hodnoty.Save(id_poz, TCol, Int32.Parse(TVal), presunZHistorie);
        else if (hlavicka.Columns[TCol].DataType == typeof(bool))
          workfl_hodnoty.Save(id_poz, TCol, TVal, presunZHistorie);
        else if (hlavicka.Columns[TCol].DataType == typeof(DateTime))
          workfl_hodnoty.Save(id_poz, TCol, Convert.ToDateTime(TVal), presunZHistorie);
        else if (hlavicka.Columns[TCol].DataType == typeof(Decimal))
          workfl_hodnoty.Save(id_poz, TCol, Convert.ToDecimal(TVal), presunZHistorie);
        else
          workfl_hodnoty.Save(id_poz, TCol, TVal, presunZHistorie);
      }
    }

    public override List<Str_workfl_akce> PropertiesAkce
    {
      get
      {
        List<Str_workfl_akce> res = new List<Str_workfl_akce>();
        // Puts the "zapsat" action ahead of the inherited actions; its name matches the zapsat
        // method below.
        res.Add(new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "zapsat" });
        res.AddRange(base.PropertiesAkce);

        return res;
      }
    }

    /// <summary>
    /// Vytvoří záznam v tabulce nap_predch_zam a nastaví ručně-letmo slevy RZ
    /// </summary>
    /// <param name="sender">Object</param>
    /// <param name="poz">Struktura s dat pro aktuální požadavek</param>
    public void zapsat(object sender, Str_pozadavek poz)
    {
      ParametryPrikazu parametry;

      // The employee number and form row come from the request. Retrieve supplies the same typed
      // row the form uses.
      decimal os = poz.Hlavicka.os_cislo;
      var hodnoty = Retrieve(poz.Hlavicka.id_poz);
      if (hodnoty.Rows.Count == 0) return;
      var row = hodnoty.Rows[0];

      int rok = (int)row["H_obd_rok"];

      // Runs only when the form year is one before the year of the employer's period returned for
      // the issuer. For any other year nothing is written.
      var now = Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(Vydavatel, 1);
      if (rok != now.Year - 1)
        return;

      //SOL
      #region Přepsání dat v nap_predch_zam
      parametry = new ParametryPrikazu
      {
        new VelmeZo("rok", rok),
        new VelmeZo("osc", os),
      };
      // All earlier-employer rows for this year and employee are deleted before being rebuilt, so
      // running the action again does not duplicate them.
      SqlPrikaz.ExecuteNonQuery("DELETE FROM nap_predch_zam WHERE rok=@rok and os_cislo=@osc", ref parametry, true);
      decimal prijmy_celkem = 0;
      decimal dan_celkem = 0;
      decimal bonus_celkem = 0;
      // Only blocks with a non-empty employer name are written and added to the totals. An empty
      // amount counts as 0.
      for (int i = 1; i <= 4; i++)
      {
        string nazev = GetNullOrData.GetString(row["P" + i + "_nazev"], "", true);
        decimal prijmy = GetNullOrData.GetDecimal(row["P" + i + "_prijmy"], 0);
        decimal dan = GetNullOrData.GetDecimal(row["P" + i + "_dan"], 0);
        decimal bonus = GetNullOrData.GetDecimal(row["P" + i + "_bonus"], 0);
        if (!string.IsNullOrEmpty(nazev))
        {
          parametry = new ParametryPrikazu
            {
              new VelmeZo("rok", rok),
              new VelmeZo("osc", os),
            };
          // The row number is the current maximum plus one, and 0 stands in when no row exists
          // yet. The first insert therefore gets 1 and the next gets 2.
          int id_row = 1 + SqlPrikaz.ExecuteScalar<int>(
            "(select max(id_zazn) from nap_predch_zam where rok = @rok and os_cislo = @osc)", 0, ref parametry);
          // The employer name is cut to its first 50 characters before insert.
          if (nazev.Length > 50)
            nazev = nazev.Left(50);
          parametry = new ParametryPrikazu
            {
              new VelmeZo("rok", rok),
              new VelmeZo("osc", os),
              new VelmeZo("id_zazn", id_row),
              new VelmeZo("firma", nazev),
              new VelmeZo("prijmy", prijmy),
              new VelmeZo("dan", dan),
              new VelmeZo("bonus", bonus),
            };
          SqlPrikaz.ExecuteNonQuery(@"INSERT INTO nap_predch_zam (rok, os_cislo, id_zazn, firma, prijmy, dan, bonus) VALUES (@rok, @osc, @id_zazn, @firma, @prijmy, @dan, @bonus)", ref parametry, true);
          prijmy_celkem += prijmy;
          dan_celkem += dan;
          bonus_celkem += bonus;
        }
      }
      //RZDane
      decimal exe = GetNullOrData.GetDecimal(row["E_castka"], 0);
      decimal exe_zdan = 0;
      // Month counts come from the range text through MesiceRozsah. Spouse ZTP months count only
      // when M_ztp starts with "X".
      int manz_mesicu = new MesiceRozsah(GetNullOrData.GetString(row["M_mes"], "", true)).PocetMesicu();
      int manz_ztp_mesicu = 0;
      if (GetNullOrData.GetString(row["M_ztp"], "", true).StartsWith("X"))
        manz_ztp_mesicu = new MesiceRozsah(GetNullOrData.GetString(row["M_ztp_mes"], "", true)).PocetMesicu();
      // Computed in integer arithmetic before the cast. With 12 spouse months and no ZTP months
      // the result is 12*24840/12 = 24840; 12 plus 12 months gives 49680.
      exe_zdan = (decimal)((manz_mesicu + manz_ztp_mesicu) * 24840 / 12);

      decimal rz_prijmy = 0;
      decimal rz_pojist = 0;
      decimal rz_dan = 0;
      decimal rz_sleva = 0;
      decimal rz_bonus = 0;
      decimal odp_zakl = 0;
      decimal odp_cinv = 0;
      decimal odp_pinv = 0;
      decimal odp_ztpp = 0;
      decimal odp_stud = 0;
      decimal odp_deti = 0;

      // Reads the payroll totals already in rzdane. With no row, every amount stays 0.
      string sql = @"select prijmy, pojist, odp_zakl, odp_cinv, odp_pinv, odp_ztpp, odp_stud, dan, sleva, bonus, odp_deti from rzdane where os_cislo=@osc and rok=@rok";
      parametry = new ParametryPrikazu
      {
        new VelmeZo("osc", os),
        new VelmeZo("rok", rok),
      };
      using (var dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
        if (dr.Read())
        {
          rz_prijmy = GetNullOrData.GetDecimal(dr, 0, 0);
          rz_pojist = GetNullOrData.GetDecimal(dr, 1, 0);
          odp_zakl = GetNullOrData.GetDecimal(dr, 2, 0);
          odp_cinv = GetNullOrData.GetDecimal(dr, 3, 0);
          odp_pinv = GetNullOrData.GetDecimal(dr, 4, 0);
          odp_ztpp = GetNullOrData.GetDecimal(dr, 5, 0);
          odp_stud = GetNullOrData.GetDecimal(dr, 6, 0);
          rz_dan = GetNullOrData.GetDecimal(dr, 7, 0);
          rz_sleva = GetNullOrData.GetDecimal(dr, 8, 0);
          rz_bonus = GetNullOrData.GetDecimal(dr, 9, 0);
          odp_deti = GetNullOrData.GetDecimal(dr, 10, 0);
        }

      // Income, tax and bonus from previous employers are added to the payroll totals before the
      // base is computed.
      rz_prijmy += prijmy_celkem;
      rz_dan += dan_celkem;
      rz_bonus += bonus_celkem;

      decimal rz_zaklad_dane;
      // From 2021 the base is income alone; earlier years add pojist.
      if (rok >= 2021)
        rz_zaklad_dane = rz_prijmy;
      else
        rz_zaklad_dane = rz_prijmy + rz_pojist;

      decimal H_dar_castka = GetNullOrData.GetDecimal(row["N_dar_c"], 0);
      decimal odp_dar = 0;
      // A gift counts when it is at least 1000 or above 2% of the base. With a base of 20000, a
      // gift of 500 exceeds 400 and counts.
      if (H_dar_castka >= 1000 || H_dar_castka > rz_zaklad_dane * 2 / 100)
        odp_dar = H_dar_castka;
      // The gift is capped at 30% of the base for 2020 through 2026 and at 15% otherwise, with the
      // cap passed through TCastka.Dolu. With a base of 400000, a gift of 150000 is capped to 30%
      // of it, 120000.
      if (rok >= 2020 && rok <= 2026)
      {
        if (odp_dar > rz_zaklad_dane * 30 / 100)
          odp_dar = TCastka.Dolu(rz_zaklad_dane * 30 / 100);
      }
      else
      {
        if (odp_dar > rz_zaklad_dane * 15 / 100)
          odp_dar = TCastka.Dolu(rz_zaklad_dane * 15 / 100);
      }

      decimal H_uroky_castka = GetNullOrData.GetDecimal(row["N_uroky_c"], 0);
      decimal odp_uroky = H_uroky_castka;
      // The interest cap is 300000 when U_byt_pred2021 is "X" or the year is 2020 or earlier,
      // otherwise 150000.
      if (GetNullOrData.GetString(row["U_byt_pred2021"], "", true) == "X" || rok <= 2020)
      {
        if (odp_uroky > 300000)
          odp_uroky = 300000;
      }
      else
      {
        if (odp_uroky > 150000)
          odp_uroky = 150000;
      }

      decimal odp_penz = GetNullOrData.GetDecimal(row["N_penz_c"], 0);
      decimal odp_dopln = GetNullOrData.GetDecimal(row["N_dopln_c"], 0);
      decimal odp_penz2 = GetNullOrData.GetDecimal(row["N_penz2_c"], 0);
      decimal odp_zivp = GetNullOrData.GetDecimal(row["N_zivp_c"], 0);
      decimal odp_dip = GetNullOrData.GetDecimal(row["N_dip_c"], 0);
      decimal odp_pece = GetNullOrData.GetDecimal(row["N_pece_c"], 0);

      //čl. 6 § 15 odst. 2 o dani z příjmů (ručně letmo spočítat ostatní posloupnost výpočtu)
      decimal zdan_odpoctu = odp_dar + odp_uroky + odp_penz + odp_dopln + odp_penz2 + odp_zivp + odp_dip + odp_pece;

      // § 35b odst. 7
      decimal zaklad_upraveny = rz_zaklad_dane - zdan_odpoctu;
      // A base at or below zero becomes 0. A positive base is passed through TCastka.Truncate at
      // hundreds, so 456789 becomes 456700 when truncation drops the fraction.
      if (zaklad_upraveny <= 0)
        zaklad_upraveny = 0;
      else
      {
        zaklad_upraveny = ((TCastka.Truncate(zaklad_upraveny/100, 0)) * 100);
      }

      decimal zaklad_1 = 1676052;
      decimal dan_new = 0;

      // Up to 1676052 the tax is 15%; above it, the excess is taxed at 23%. With a base of 2000000
      // the sum is 251407.8 + 74508.04 = 325915.84, then TCastka.Nahoru with 0 places. Below the
      // limit, 456700 gives 68505 with no rounding step.
      if (zaklad_upraveny > zaklad_1)
      {
        decimal zaklad_pom_1 = zaklad_1;
        decimal zaklad_pom = (zaklad_upraveny - zaklad_1);
        dan_new = TCastka.Nahoru(zaklad_pom_1 / 100 * 15 + zaklad_pom / 100 * 23, 0);
      }
      else
        dan_new = (zaklad_upraveny / 100) * 15;

      #region sleva na dani
      // Total credits: the payroll credits plus the spouse amount exe_zdan and E_castka.
      decimal sleva_celkem = odp_zakl + exe_zdan + odp_cinv + odp_pinv + odp_ztpp + odp_stud + exe;
      #endregion

      // sleva1 is the smallest bonus kept, and sleva2 is the income below which no bonus is
      // granted (used below).
      int sleva1 = 100;
      int sleva2 = 124800;

      // Tax after credits never goes below 0.
      decimal dan_po_slevach = dan_new - sleva_celkem;
      if (dan_po_slevach < 0)
        dan_po_slevach = 0;

      // Two differences against withheld tax. The first uses tax after credits and is used when
      // there are no child credits. The second subtracts the payroll credit rz_sleva and feeds the
      // child-credit branch.
      decimal dan_rozdil_po_slevach = rz_dan - dan_po_slevach;
      decimal dan_rozdil = rz_dan - rz_sleva;

      decimal? odp_deti_sleva = null;
      decimal? odp_deti_bonus = null;

      decimal dan_po_zvyhodneni;
      decimal dan_rozdil_po_zvyhodneni;
      decimal? bonus_rozdil;
      decimal kompenzace;
      // Without child credits there is no child split or bonus, and the compensation equals the
      // tax difference after credits.
      if (odp_deti <= 0)
      {
        odp_deti_sleva = null;
        odp_deti_bonus = null;

        dan_po_zvyhodneni = dan_po_slevach;

        dan_rozdil_po_zvyhodneni = dan_rozdil_po_slevach;

        bonus_rozdil = null;
        kompenzace = dan_rozdil_po_zvyhodneni;
      }
      else
      {
        //zvýhodnění na dítě se nejprve odečte od daně - a dostaneme daňový bonus
        //daň po uplatnění daňového zvýhodnění může dosáhnout maximálně výše 0 Kč.
        if (odp_deti > dan_po_slevach)
        {
          // The child credit first reduces the tax to zero and the rest becomes a bonus. With tax
          // 10000 and a child credit of 15000, the credit used is 10000 and the bonus is 5000.
          odp_deti_sleva = dan_po_slevach;
          decimal daňové_zvýhodnění = odp_deti;
          odp_deti_bonus = daňové_zvýhodnění - dan_po_slevach;
        }
        else
        {
          // When the tax covers the child credit in full, the whole credit is used and no bonus
          // arises.
          odp_deti_sleva = odp_deti;
          odp_deti_bonus = 0;
        }

        // Total income below 124800 removes the bonus entirely (null). Otherwise a bonus below 100
        // becomes 0.
        if (rz_prijmy < sleva2)
          odp_deti_bonus = null;
        else
        {
          if (odp_deti_bonus < sleva1)
            odp_deti_bonus = 0;
        }
        // Tax after child credits; it is 0 whenever a bonus arose.
        dan_po_zvyhodneni = dan_po_slevach - odp_deti_sleva.Value;

        dan_rozdil_po_zvyhodneni = dan_rozdil - dan_po_zvyhodneni;

        if (odp_deti_bonus == null)
        {
          bonus_rozdil = null;
          kompenzace = dan_rozdil_po_zvyhodneni;
        }
        else
        {
          // The compensation adds the bonus difference: bonus due minus bonus already paid.
          bonus_rozdil = odp_deti_bonus - rz_bonus;
          kompenzace = dan_rozdil_po_zvyhodneni + (bonus_rozdil.Value);
        }
      }

      // Any result of 50 or less, negatives included, is stored as 0.
      if (kompenzace <= 50)
        kompenzace = 0;

      int? manz_id = null;
      int? dite1_id = null;
      int? dite2_id = null;
      // Relative ids from the form are kept only when RodPrisl.Exist confirms them for this
      // employee. Otherwise the relative is looked up by birth number and name. A blank first name
      // leaves the id null.
      if (!string.IsNullOrEmpty(GetNullOrData.GetString(row["M_jmeno"])))
      {
        manz_id = GetNullOrData.GetInt32(row["M_id"]);
        if (!manz_id.HasValue || !RodPrisl.Exist(manz_id.Value, os))
        {
          var rc = GetNullOrData.GetString(row["M_rc"]);
          var jmeno = GetNullOrData.GetString(row["M_jmeno"]);
          manz_id = RodPrisl.NajdiManzelaManzelku(os, rc, null, jmeno);
        }
      }
      if (!string.IsNullOrEmpty(GetNullOrData.GetString(row["D1_jmeno"])))
      {
        dite1_id = GetNullOrData.GetInt32(row["D1_id"]);
        if (!dite1_id.HasValue || !RodPrisl.Exist(dite1_id.Value, os))
        {
          var rc = GetNullOrData.GetString(row["D1_rc"]);
          var jmeno = GetNullOrData.GetString(row["D1_jmeno"]);
          dite1_id = RodPrisl.NajdiDite(os, rc, null, jmeno);
        }
      }
      if (!string.IsNullOrEmpty(GetNullOrData.GetString(row["D2_jmeno"])))
      {
        dite2_id = GetNullOrData.GetInt32(row["D2_id"]);
        if (!dite2_id.HasValue || !RodPrisl.Exist(dite2_id.Value, os))
        {
          var rc = GetNullOrData.GetString(row["D2_rc"]);
          var jmeno = GetNullOrData.GetString(row["D2_jmeno"]);
          dite2_id = RodPrisl.NajdiDite(os, rc, null, jmeno);
        }
      }

      #endregion

      // Nullable values (relative ids, child credit, child bonus, bonus difference) are passed as
      // typed parameters, so a null value reaches the database as NULL.
      parametry = new ParametryPrikazu
      {
        new VelmeZo("mprijmy", DbType.Decimal ,prijmy_celkem),
        new VelmeZo("mdan", DbType.Decimal ,dan_celkem),
        new VelmeZo("mbonus", DbType.Decimal ,bonus_celkem),

        new VelmeZo("odp_exekuce", DbType.Decimal ,exe),

        new VelmeZo("odp_manzel", DbType.Decimal ,exe_zdan),
        new VelmeZo("manz_mes", DbType.Int16 ,manz_mesicu),
        new VelmeZo("manz_mes_ztpp", DbType.Int16 ,manz_ztp_mesicu),
        new VelmeZo("manz_id", DbType.Int32 ,manz_id),
        new VelmeZo("dite1_id", DbType.Int32 ,dite1_id),
        new VelmeZo("dite2_id", DbType.Int32 ,dite2_id),

        new VelmeZo("odp_dar", DbType.Decimal ,odp_dar),
        new VelmeZo("odp_dar_neupr", DbType.Decimal ,H_dar_castka),

        new VelmeZo("odp_uroky_skut", DbType.Decimal ,odp_uroky),
        new VelmeZo("odp_uroky_neupr", DbType.Decimal ,H_uroky_castka),

        new VelmeZo("odp_penz", DbType.Decimal ,odp_penz),
        new VelmeZo("odp_dopln", DbType.Decimal ,odp_dopln),
        new VelmeZo("odp_penz2", DbType.Decimal ,odp_penz2),
        new VelmeZo("odp_zivp", DbType.Decimal ,odp_zivp),
        new VelmeZo("odp_dip", DbType.Decimal ,odp_dip),
        new VelmeZo("odp_pece", DbType.Decimal ,odp_pece),

        new VelmeZo("nezdan_celkem", DbType.Decimal ,zdan_odpoctu),

        new VelmeZo("zaklad_upraveny", DbType.Decimal ,zaklad_upraveny),
        new VelmeZo("dan_new", DbType.Decimal ,dan_new),

        new VelmeZo("sleva_celkem", DbType.Decimal ,sleva_celkem),
        new VelmeZo("deti_sleva", DbType.Decimal ,odp_deti_sleva),
        new VelmeZo("deti_bonus", DbType.Decimal ,odp_deti_bonus),
        new VelmeZo("dan_po_slevach", DbType.Decimal , dan_po_slevach),
        new VelmeZo("dan_po_zvyhodneni", DbType.Decimal , dan_po_zvyhodneni),

        new VelmeZo("dan_rozdil_po_slevach", DbType.Decimal ,dan_rozdil_po_slevach),
        new VelmeZo("dan_rozdil_po_zvyhodneni", DbType.Decimal ,dan_rozdil_po_zvyhodneni),
        new VelmeZo("bonus_rozdil", DbType.Decimal, bonus_rozdil),

        new VelmeZo("kompenzace", DbType.Decimal, kompenzace),
        new VelmeZo("poradi_datum", DateTime.Today),
        new VelmeZo("zmenil", Globals.User),

        new VelmeZo("osc", os),
        new VelmeZo("rok", rok)
      };
      // Only the row whose datum is still NULL is updated, and provest is set to 'a', which
      // MaJizNavedenoVrzdane checks. Several parameter names differ from their columns:
      // odp_exekuce goes to prip_zkouska, odp_dip to odp_zkouska, and odp_dopln to odp_ucel_spor.
      SqlPrikaz.ExecuteNonQuery(@"UPDATE rzdane SET provest='a', mprijmy=@mprijmy, mdan=@mdan, mbonus=@mbonus,
        prip_zkouska=@odp_exekuce, odp_manzel=@odp_manzel, manz_mes=@manz_mes, manz_mes_ztpp=@manz_mes_ztpp,
        manz_id=@manz_id, dite1_id=@dite1_id, dite2_id=@dite2_id,
        odp_dar=@odp_dar, odp_dar_neupr=@odp_dar_neupr, odp_uroky_skut=@odp_uroky_skut, odp_uroky_neupr=@odp_uroky_neupr,
        odp_penz_skut=@odp_penz, odp_ucel_spor=@odp_dopln, odp_odbp_skut=@odp_penz2, odp_zivp_skut=@odp_zivp, odp_zkouska=@odp_dip, odp_pece=@odp_pece,
        nezdan_celkem=@nezdan_celkem, zdan_mzda=@zaklad_upraveny, dan_skut=@dan_new,
        sleva_celkem=@sleva_celkem, sleva_skut=@deti_sleva, bonus_skut=@deti_bonus,
        dan_skut_sleva1=@dan_po_slevach, dan_skut_sleva=@dan_po_zvyhodneni,
        dan_rozdil1=@dan_rozdil_po_slevach, dan_rozdil=@dan_rozdil_po_zvyhodneni,
        bonus_rozdil=@bonus_rozdil, kompenzace=@kompenzace, zmenil=@zmenil
        WHERE os_cislo=@osc and rok=@rok and datum is NULL", true, parametry);
    }

    /// <summary>
    /// Checks whether payroll plus previous-employer income exceeds twelve times the sol_dan_prijmy
    /// parameter valid on 1 January of the year.
    /// </summary>
    public static bool PrijmyNadSolDanPrijmy(decimal osc, int rok)
    {
      decimal prijmy;
      prijmy = 0;

      // Only the first selected column, prijmy + mprijmy, is read. With no row the income stays 0.
      string sql = @"select prijmy + mprijmy, prijmy + mprijmy + pojist + mpojist, odp_zakl, odp_cinv, odp_pinv, odp_ztpp, odp_stud from rzdane where os_cislo=@osc and rok=@rok";

      ParametryPrikazu parametry = new ParametryPrikazu
        {
          new VelmeZo("osc", osc),
          new VelmeZo("rok", rok)
        };
      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
        if (dr.Read())
        {
          prijmy = GetNullOrData.GetDecimal(dr, 0, 0);
        }

      return (prijmy > 12 * Funkce.Parametr_cti.GetInt32("sol_dan_prijmy", new DateTime(rok, 1, 1)));
    }

    /// <summary>
    /// Returns the execution date stored in rzdane, or null when there is no row or the date is
    /// empty.
    /// </summary>
    public static DateTime? DatumProvedeniRZ(decimal osc, int rok)
    {
      DateTime? datumProvedeni = null;

      string sql = @"select datum from rzdane where os_cislo=@osc and rok=@rok";

      ParametryPrikazu parametry = new ParametryPrikazu {
        new VelmeZo("osc", osc),
        new VelmeZo("rok", rok)
      };

      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
        if (dr.Read())
        {
          datumProvedeni = GetNullOrData.GetDateTime(dr, 0);
        }

      return datumProvedeni;
    }

    /// <summary>
    /// Returns the highest request id of type zroczuct for the employee and year, or 0 when none
    /// qualifies. A request qualifies when its body is not archived, its process row is not
    /// archived, its state is not 'diskuse' and its system state is not 's'.
    /// </summary>
    public static int ExistujeNestornovanyProRok(decimal os_cislo, int rok)
    {
      var parametry = new ParametryPrikazu {
        new VelmeZo("osc", os_cislo),
        new VelmeZo("rok", rok)
      };
      return SqlPrikaz.ExecuteScalar<int>(
        "select max(h.id_poz) " +
        "from workfl_hl h, workfl_body b, workfl_proc p " +
        "where h.id_poz=b.id_poz and p.id_poz=h.id_poz " +
        "and h.typ='zroczuct' and h.os_cislo=@osc " +
        "and (b.archiv is null or b.archiv<>'a') and b.doba=@rok " +
        " and (p.archiv is null or p.archiv<>'a') and p.stav<>'diskuse'" +
          " and (p.sys_stav is null or p.sys_stav<>'s')", 0, ref parametry);
    }

    /// <summary>
    /// True once zapsat has set provest='a' on any rzdane row for the employee and year.
    /// </summary>
    public static bool MaJizNavedenoVrzdane(decimal os_cislo, int rok)
    {
      var parametry = new ParametryPrikazu {
        new VelmeZo("osc", os_cislo), 
        new VelmeZo("rok", rok)
      };
      return SqlPrikaz.ExecuteScalar<int>(
        "select count(*) from rzdane where os_cislo=@osc and rok=@rok and provest='a'"
        , 0, ref parametry) > 0;
    }

    /// <summary>
    /// Prefers the stored H_obd_rok value and falls back to the doba year of the body row.
    /// </summary>
    public static int Rok(int id_poz)
    {
      int? rok = workfl_hodnoty.GetInt32N(id_poz, "H_obd_rok");
      if (!rok.HasValue)
      {
        workfl_hl hlavicka = new workfl_hl();
        hlavicka.NaplnStrukturu(id_poz);
        workfl_body telo = new workfl_body();
        rok = telo.NaplnStrukturu(id_poz).doba;
      }
      return rok.Value;
    }

    /// <summary>
    /// Builds a spouse pick list with a blank row first (null id and empty texts), followed by
    /// spouses ordered from the most recent marriage.
    /// </summary>
    public static DataTable GetManzelky(decimal osc, DateTime keDni)
    {
      DataTable dt = new DataTable("manzelky");
      dt.Columns.Add("id_rod_prisl", typeof(int));
      dt.Columns.Add("cele_jmeno", typeof(string));
      dt.Columns.Add("jmeno", typeof(string));
      dt.Columns.Add("prijmeni", typeof(string));
      dt.Columns.Add("rc", typeof(string));
      dt.Columns.Add("ulice", typeof(string));
      dt.Columns.Add("c_pop", typeof(string));
      dt.Columns.Add("obec", typeof(string));
      dt.Columns.Add("psc", typeof(string));
      DataRow newrow = dt.NewRow();
      newrow["id_rod_prisl"] = DBNull.Value;
      newrow["jmeno"] = "";
      newrow["prijmeni"] = "";
      newrow["rc"] = "";
      newrow["cele_jmeno"] = "";
      newrow["ulice"] = "";
      newrow["c_pop"] = "";
      newrow["obec"] = "";
      newrow["psc"] = "";
      dt.Rows.Add(newrow);

      const string sql = @"SELECT jmeno, prijmeni, rodne_cislo, ulice_trv, misto_trv, psc_trv, dat_snatku, id_rod_prisl " +
        "FROM rod_prisl   " +
        " WHERE os_cislo = @osc AND vztah IN ('manžel','manželka') " +
        " ORDER BY dat_snatku DESC";
      var p1 = new ParametryPrikazu { new VelmeZo("osc", osc) };
      using (var dr = SqlPrikaz.ExecuteReader(sql, ref p1))
        while (dr.Read())
        {
          newrow = dt.NewRow();
          newrow["jmeno"] = GetNullOrData.GetString(dr, 0, "", true);
          newrow["prijmeni"] = GetNullOrData.GetString(dr, 1, "", true);
          newrow["rc"] = GetNullOrData.GetString(dr, 2, "", true);
          // The display name is prefixed with two HTML non-breaking-space entities, so it is meant
          // for HTML output.
          newrow["cele_jmeno"] = "&nbsp;&nbsp;" + newrow["jmeno"] + " " + newrow["prijmeni"] + " " + newrow["rc"];
          string ulice = GetNullOrData.GetString(dr, 3, "", true);
          string mesto = GetNullOrData.GetString(dr, 4, "", true);
          string psc = GetNullOrData.GetString(dr, 5, "", true);
          string cislo_pop = "";
          // When both street and town are empty, the employee's permanent address is used, but
          // only if all four requested fields come back.
          if (String.IsNullOrEmpty(ulice) && String.IsNullOrEmpty(mesto))
          {
            object[] arr;
            if (4 == Funkce.Pracovnik.GetPolozky(osc,
              new string[] { "tr_ulice", "tr_cislo", "misto_trv", "psc_trv" }, out arr))
            {
              ulice = GetNullOrData.GetString(arr[0], "", true);
              cislo_pop = GetNullOrData.GetString(arr[1], "", true);
              mesto = GetNullOrData.GetString(arr[2], "", true);
              psc = GetNullOrData.GetString(arr[3], "", true);
            }
          }
          else
          {
            // Splits a trailing run of digits, spaces and slashes off the street as the house
            // number. "Lipová 12/3" becomes "Lipová" and " 12/3". A street with no number gives an
            // empty match at its end, so nothing changes; a street made only of such characters
            // matches at index 0 and is not split.
            Regex rgx = new Regex(@"[0-9 /]*$");
            Match m = rgx.Match(ulice);
            if (m.Index > 0)
            {
              cislo_pop = ulice.Substring(m.Index);
              ulice = ulice.Substring(0, m.Index);
            }

          }
          newrow["ulice"] = ulice;
          newrow["c_pop"] = cislo_pop;
          newrow["obec"] = mesto;
          newrow["psc"] = psc;
          // The id is read directly with GetInt32, so a NULL id_rod_prisl would throw.
          newrow["id_rod_prisl"] = dr.GetInt32(7);
          dt.Rows.Add(newrow);
        }
      return dt;
    }
    /// <summary>
    /// Builds a child pick list with a blank row first. It includes only children under three for
    /// some part of the year of keDni, and records those months as pipe-separated numbers.
    /// </summary>
    public static DataTable GetDeti(decimal osc, DateTime keDni)
    {
      DataTable dt = new DataTable("deti");
      dt.Columns.Add("id_rod_prisl", typeof(int));
      dt.Columns.Add("cele_jmeno", typeof(string));
      dt.Columns.Add("jmeno", typeof(string));
      dt.Columns.Add("prijmeni", typeof(string));
      dt.Columns.Add("rc", typeof(string));
      dt.Columns.Add("mesice", typeof(string));
      DataRow newrow = dt.NewRow();
      newrow["id_rod_prisl"] = DBNull.Value;
      newrow["jmeno"] = "";
      newrow["prijmeni"] = "";
      newrow["rc"] = "";
      newrow["cele_jmeno"] = "";
      newrow["mesice"] = "";
      dt.Rows.Add(newrow);

      // Year bounds come only from keDni's year.
      DateTime obZacRoku = new DateTime(keDni.Year, 1, 1);
      DateTime obKonRoku = new DateTime(keDni.Year, 12, 31);

      const string sql = @"SELECT jmeno, prijmeni, rodne_cislo, datum_narozeni, id_rod_prisl" +
        " FROM rod_prisl   " +
        " WHERE os_cislo = @osc AND vztah IN ('syn','dcera','dítě','vnuk','vnučka','v péči')" +
        " ORDER BY rodne_cislo DESC";
      var p1 = new ParametryPrikazu { new VelmeZo("osc", osc) };
      using (var dr = SqlPrikaz.ExecuteReader(sql, ref p1))
        while (dr.Read())
        {
          // A missing birth date is derived from the birth number.
          string rc = GetNullOrData.GetString(dr, 2, "", true);
          DateTime? datNarozeni = GetNullOrData.GetDateTime(dr, 3);
          if (datNarozeni == null)
            datNarozeni = F_RodneCislo.DatumNarozeni(rc);
          // The third birthday marks the end of the counted months. A child whose third birthday
          // falls on or before 1 January is skipped.
          DateTime pomDate = datNarozeni.Value.AddYears(3);

          if (obZacRoku >= pomDate)
            continue;

          // Children born after 31 December of the year are skipped.
          if (datNarozeni != null)
            if (datNarozeni.Value > obKonRoku)
              continue;
          string plny_text = "";
          // A month counts when its first day is on or after the birth date and before the third
          // birthday. Born 10 May 2021 in year 2024 gives "1|2|3|4|5"; born 15 March 2024 gives
          // "4|5|6|7|8|9|10|11|12".
          for (int i = 1; i <= 12; i++)
          {
            DateTime pomDate1 = new DateTime(obZacRoku.Year, i, 1);
            if (pomDate1 >= datNarozeni && pomDate1 < pomDate)
            {
              if (plny_text.Length > 0)
                plny_text += "|";
              plny_text += i.ToString();
            }
          }
          newrow = dt.NewRow();
          newrow["jmeno"] = GetNullOrData.GetString(dr, 0, "", true);
          newrow["prijmeni"] = GetNullOrData.GetString(dr, 1, "", true);
          newrow["rc"] = rc;
          newrow["cele_jmeno"] = "&nbsp;&nbsp;" + newrow["jmeno"] + " " + newrow["prijmeni"] + " " + newrow["rc"];
          newrow["mesice"] = plny_text;
          newrow["id_rod_prisl"] = dr.GetInt32(4);
          dt.Rows.Add(newrow);
        }
      return dt;
    }
    /// <summary>
    /// Lists every relative whose relation is not one of the child relations, with the same blank
    /// first row and columns as GetManzelky.
    /// </summary>
    public static DataTable GetRodprislNeDeti(decimal osc, DateTime keDni)
    {
      DataTable dt = new DataTable("manzelky");
      dt.Columns.Add("id_rod_prisl", typeof(int));
      dt.Columns.Add("cele_jmeno", typeof(string));
      dt.Columns.Add("jmeno", typeof(string));
      dt.Columns.Add("prijmeni", typeof(string));
      dt.Columns.Add("rc", typeof(string));
      dt.Columns.Add("ulice", typeof(string));
      dt.Columns.Add("c_pop", typeof(string));
      dt.Columns.Add("obec", typeof(string));
      dt.Columns.Add("psc", typeof(string));
      DataRow newrow = dt.NewRow();
      newrow["id_rod_prisl"] = DBNull.Value;
      newrow["jmeno"] = "";
      newrow["prijmeni"] = "";
      newrow["rc"] = "";
      newrow["cele_jmeno"] = "";
      newrow["ulice"] = "";
      newrow["c_pop"] = "";
      newrow["obec"] = "";
      newrow["psc"] = "";
      dt.Rows.Add(newrow);

      const string sql = @"SELECT jmeno, prijmeni, rodne_cislo, ulice_trv, misto_trv, psc_trv, dat_snatku, id_rod_prisl " +
        "FROM rod_prisl   " +
        " WHERE os_cislo = @osc AND vztah NOT IN ('syn','dcera','dítě','vnuk','vnučka','v péči')" +
        " ORDER BY dat_snatku DESC";
      var p1 = new ParametryPrikazu { new VelmeZo("osc", osc) };
      using (var dr = SqlPrikaz.ExecuteReader(sql, ref p1))
        while (dr.Read())
        {
          newrow = dt.NewRow();
          newrow["jmeno"] = GetNullOrData.GetString(dr, 0, "", true);
          newrow["prijmeni"] = GetNullOrData.GetString(dr, 1, "", true);
          newrow["rc"] = GetNullOrData.GetString(dr, 2, "", true);
          newrow["cele_jmeno"] = "&nbsp;&nbsp;" + newrow["jmeno"] + " " + newrow["prijmeni"] + " " + newrow["rc"];
          string ulice = GetNullOrData.GetString(dr, 3, "", true);
          // Only an empty street falls back to the employee's "ulice_trv" value. Town and postcode
          // always come from the relative's row.
          if (String.IsNullOrEmpty(ulice))
            if (1 == Funkce.Pracovnik.GetPolozky(osc,
              new string[] { "ulice_trv" }, out object[] arr))
              ulice = GetNullOrData.GetString(arr[0], "", true);
          string cislo_pop = "";
          // The house-number split here runs for every row, including the fallback street.
          Regex rgx = new Regex(@"[0-9 /]*$");
          Match m = rgx.Match(ulice);
          if (m.Index > 0)
          {
            cislo_pop = ulice.Substring(m.Index);
            ulice = ulice.Substring(0, m.Index);
          }

          newrow["ulice"] = ulice;
          newrow["c_pop"] = cislo_pop;
          newrow["obec"] = GetNullOrData.GetString(dr, 4, "", true);
          newrow["psc"] = GetNullOrData.GetString(dr, 5, "", true);
          newrow["id_rod_prisl"] = dr.GetInt32(7);
          dt.Rows.Add(newrow);
        }
      return dt;
    }

    /// <summary>
    /// Fills the notification mail for the request's current state: subject, event text, reason and
    /// note. Texts in [% %] pass through ReadGlobalResource.ZmenaTextu.
    /// </summary>
    protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
    {
      TMailBody tmailbody = new TMailBody(ReadGlobalResource.ZmenaTextu("[%Žádost o roční zúčtování%]"), poz.Hlavicka.os_cislo);

      // Two phases are read from the workflow master: the last phase describes the event, and the
      // phase being processed names the step in a call-to-action mail.
      WorkflowMaster workflowMaster = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ);
      workfl_faze faze = new workfl_faze(workflowMaster.IdMaster, workflowMaster.FazePosl);
      workfl_faze faze1 = new workfl_faze(workflowMaster.IdMaster, workflowMaster.FazeZprac);

      subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%Žádost o roční zúčtování%]");
      tmailbody.Pozadavek = ReadGlobalResource.ZmenaTextu("[%Žádost o roční zúčtování%]") + " (ID " + poz.Hlavicka.id_poz + ")";
      // A discussion state overrides both the subject suffix and the event text.
      if (poz.ProcesStav.stav == "diskuse")
      {
        subject += ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
        tmailbody.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
      }
      else
      {
        // A mail to the addressee asks for the next step and names the processing phase. Other
        // variants report the new state text.
        if (var == VariantaMailu.VyzvaAdresatovi)
        {
          subject += ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + faze1.Popis;
        }
        else
        {
          subject += ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
        }
        tmailbody.Udalost = faze.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
      }
      string detail = "";
      tmailbody.Detail = detail;


      var p1 = new ParametryPrikazu { new VelmeZo("id_proc", poz.ProcesStav.id) };
      // The reason comes from the process row of the current state, and an empty result becomes
      // "".
      string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=@id_proc", p1, "");
      if (string.IsNullOrEmpty(duvod))
      {
        duvod = "";
      }

      tmailbody.Duvod = duvod;
      tmailbody.PoznamkaT = ReadGlobalResource.ZmenaTextu("[%Poznámka%]");

      var p2 = new ParametryPrikazu { new VelmeZo("id_body", poz.TeloPozadavku.id) };
      // The note comes from the body's popis and is set only when it is non-empty after trimming.
      string poznamka = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=@id_body", p2, "").Trim();

      if (!String.IsNullOrEmpty(poznamka))
      {
        tmailbody.Poznamka = poznamka;
      }

      return tmailbody;
    }

    /// <summary>
    /// Returns the same fixed identifier for every request of this type.
    /// </summary>
    public override int? IdPravaProhlizeni => 328;
  }
}
