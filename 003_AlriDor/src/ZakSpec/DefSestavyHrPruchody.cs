/*
 * Builds a card-passage report and imports single passages, with the layout chosen by the static
 * WelnetixSK flag. In the default layout, DataBind yields one row per employee employment and
 * non-holiday day. Each such row carries the first and last passage time read from v_hr_pruchody
 * and is flagged bez_pruchodu when the day has none. In the WelnetixSK layout, SkSestava yields
 * one row per attendance time record in dch_casy with its code abbreviation. GetSloupce must
 * declare the same columns that DataBind and novyZaznam write. InsertWelneTix stores one passage
 * in hr_pruchody, ignoring repeated transaction ids. When the customer check passes, it may also
 * write an attendance time for the matched employee.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace AlriDor.ZakSpec
{
  public class DefSestavyHrPruchody : Sestavy.SestavaParent
  {

    /// <summary>
    /// Evaluated once when the type is initialised; the setter can switch the layout afterwards.
    /// </summary>
    public static bool WelnetixSK { get; set; } = Zakaznik.IsCurrent("BRILEVEX SR");

    public override Sestavy.SestavaSloupce GetSloupce()
    {
      var sloupce = new Sestavy.SestavaSloupce();

      sloupce.Add("os_cislo", typeof(decimal));
      sloupce.Add("cislo_pom", typeof(short));
      // The kod column is a string in the WelnetixSK layout, where it holds K.zkratka, but a short
      // in the other layout.
      if (WelnetixSK)
      {
        sloupce.Add("cas", typeof(DateTime));
        sloupce.Add("kod", typeof(string));
      }
      else
      {
        sloupce.Add("prichod", typeof(string));
        sloupce.Add("odchod", typeof(string));
        sloupce.Add("kod", typeof(short));
      }
      sloupce.Add("datum", typeof(DateTime));
      sloupce.Add("employeenumber", typeof(string));
      sloupce.Add("firstname", typeof(string));
      sloupce.Add("lastname", typeof(string));
      sloupce.Add("stred", typeof(string));
      sloupce.Add("prac_misto", typeof(string));
      sloupce.Add("podnik", typeof(string));
      sloupce.Add("bez_pruchodu", typeof(bool));

      return sloupce;
    }

    /// <summary>
    /// Both dates are truncated to the day; bez_prav goes into OAB1, which DataBind reads as a
    /// bypass of the row-rights check.
    /// </summary>
    public DataTable Retrieve(DateTime datum_od, DateTime datum_do, bool bez_prav = false)
    {
      Sestavy.RetrieveArgs all = new Sestavy.RetrieveArgs();
      all.DatumOd = datum_od.Date;
      all.DatumDo = datum_do.Date;
      all.OAB1 = bez_prav;
      return Retrieve(all);
    }

    protected override DataTable DataBind(Sestavy.RetrieveArgs args)
    {
      var dtPodniky = Obecne.ViceIco.PlatnePodniky2();
      var dzp = "";

      // Chooses the table alias used for the doch_karta condition: B (prac_pom) when attendance is
      // kept per employment, otherwise A (pracovnici).
      if (Dochazka.ParametryDochazky.PO_POMERECH)
      {
        dzp = "B";
      }
      else
      {
        dzp = "A";
      }

      if (WelnetixSK)
      {
        return SkSestava(dtPodniky, args.OAB1, dzp, args.DatumOd, args.DatumDo);
      }

      ParametryPrikazu par;
      par = new ParametryPrikazu();

      par.Add(new VelmeZo("dat_od", DbType.Date, args.DatumOd));
      par.Add(new VelmeZo("dat_do", DbType.Date, args.DatumDo));

      string sql_dt;
      // All passages in the range are read once and then filtered per employee in memory.
      sql_dt = "select RTRIM(employeenumber) as employeenumber, datum, cas from v_hr_pruchody where datum between @dat_od and @dat_do ";
      var dtDochpruchody = SqlPrikaz.ExecuteCommand(sql_dt, ref par);


      Table.DefaultView.Sort = "employeenumber, datum";

      // Employees and employments active at any point between the two dates, joined with the
      // workplace name, ordered by personal number.
      sql_dt = "select A.os_cislo, A.prijmeni, A.jmeno, A.evid_cislo, B.cislo_pom, B.prac_str, M.naz_pracmist, A.id_podniku from pracovnici A, prac_pom B, prac_mist M ";
      sql_dt += " where A.datum_nastupu<=@dat_do" + DochazkaFunkce.Dch_vse_podminka(" and " + dzp + ".doch_karta='a' ");
      sql_dt += " and (A.datum_vystupu>=@dat_od or A.datum_vystupu IS NULL) ";
      sql_dt += " and B.datum_nastupu<=@dat_do ";
      sql_dt += " and M.id_pracmist=B.id_pracmist ";
      sql_dt += " and (B.datum_ukonc>=@dat_od or B.datum_ukonc IS NULL) ";
      sql_dt += " and A.os_cislo=B.os_cislo ";
      sql_dt += " order by A.os_cislo";

      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql_dt, ref par))
      {
        while (dr.Read())
        {
          var os_cislo = GetNullOrData.GetDecimal(dr, 0).Value;
          // Rows are kept only when row rights allow the employee or the caller asked to bypass
          // them.
          if (Globals.RadkovePrava.OsCislo(os_cislo) || args.OAB1)
          {
            var lname = GetNullOrData.GetString(dr, 1, string.Empty).Trim();
            var fname = GetNullOrData.GetString(dr, 2, string.Empty).Trim();
            var emp_number = GetNullOrData.GetString(dr, 3, string.Empty).Trim();
            var cp = GetNullOrData.GetInt16(dr, 4, 0);
            var stred = GetNullOrData.GetString(dr, 5, string.Empty).Trim();
            var prac_misto = GetNullOrData.GetString(dr, 6, string.Empty).Trim();

            var id_podniku = GetNullOrData.GetInt32(dr, 7, 0);

            PracdnySvatky wc;
            // Builds the calendar for this employment and range; only days with Svatek false
            // produce report rows.
            wc = new PracdnySvatky(os_cislo, cp, args.DatumOd, args.DatumDo, false, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);

            foreach (var sp in wc.Get().Ddny.Where(aa => aa.Svatek == false))
            {
              // Passages for this employee and day sorted by time, which is stored as HH:mm:ss
              // text, so text order is time order; e.g. 06:58:10, 12:01:00 and 14:30:05 give
              // arrival 06:58:10 and departure 14:30:05, and a single passage gives the same value
              // for both.
              var dataRow = dtDochpruchody.Select("employeenumber='" + emp_number + "' and datum=#" + sp.Datum.ToString("yyyy-MM-dd") + "#", "cas");
              string prichod = null;
              string odchod = null;
              if (dataRow.Length > 0)
              {
                prichod = dataRow[0]["cas"].ToString().SafeTrim();
                odchod = dataRow[dataRow.Length - 1]["cas"].ToString().SafeTrim();
              }

              // Days without any passage still produce a row, with null times and bez_pruchodu
              // set.
              novyZaznam(dtPodniky, os_cislo, cp, sp.Datum, prichod, odchod, emp_number, fname, lname, stred, id_podniku, prac_misto);
            }
          }
        } // while(dr.Read()) 
      } // using dr

      return Table;
    }


    private DataTable SkSestava(DataTable dt_podniky, bool potlacit_prava, string doch_karta_tab, DateTime datumOd, DateTime datumDo)
    {
      ParametryPrikazu par;
      par = new ParametryPrikazu();

      // od and do bound the employment dates; dat_od and dat_do are the 17-character string forms
      // compared against H.cas, with the upper bound moved to the last minute of datumDo so
      // passages late that day are included.
      par.Add(new VelmeZoDatum("od", datumOd));
      par.Add(new VelmeZoDatum("do", datumDo));
      par.Add(new VelmeZoString("dat_od", datumOd.DateTimeToString17()));
      par.Add(new VelmeZoString("dat_do", datumDo.PosledniMinuta().DateTimeToString17()));

      string sql_dt;

      sql_dt = "select A.os_cislo, A.prijmeni, A.jmeno, A.evid_cislo, B.cislo_pom, B.prac_str, M.naz_pracmist, A.id_podniku, H.cas, K.zkratka ";
      sql_dt += " from pracovnici A, prac_pom B, prac_mist M, dch_casy H, dch_kody K ";
      sql_dt += " where A.datum_nastupu<=@do" + DochazkaFunkce.Dch_vse_podminka(" and " + doch_karta_tab + ".doch_karta='a' ");
      sql_dt += " and (A.datum_vystupu>=@od or A.datum_vystupu IS NULL) ";
      sql_dt += " and B.datum_nastupu<=@do ";
      sql_dt += " and M.id_pracmist=B.id_pracmist ";
      sql_dt += " and (B.datum_ukonc>=@od or B.datum_ukonc IS NULL) ";
      sql_dt += " and A.os_cislo=B.os_cislo ";
      sql_dt += " and H.os_cislo=A.os_cislo ";
      sql_dt += " and H.cislo_pom=B.cislo_pom ";
      sql_dt += " and H.cas between @dat_od and @dat_do ";
      sql_dt += " and H.kod=K.vyr_kod ";
      sql_dt += " order by A.os_cislo";

      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql_dt, par))
      {
        while (dr.Read())
        {
          var os_cislo = GetNullOrData.GetDecimal(dr, 0).Value;
          // The non-short-circuit | evaluates the rights check even when rights are suppressed.
          if (Globals.RadkovePrava.OsCislo(os_cislo) | potlacit_prava)
          {
            var id_podniku = GetNullOrData.GetInt32(dr, 7, 0);
            // Company name looked up by id among the valid companies; when none matches, podnik
            // stays DBNull.
            var podnik = dt_podniky.AsEnumerable().Where(aa => aa.Field<int>("id") == id_podniku).Select(aa => aa.Field<string>("nazev")).FirstOrDefault();

            var dr_table = Table.Rows.Add();

            dr_table["os_cislo"] = os_cislo;
            dr_table["lastname"] = GetNullOrData.GetString(dr, 1, string.Empty).Trim();
            dr_table["firstname"] = GetNullOrData.GetString(dr, 2, string.Empty).Trim();
            dr_table["employeenumber"] = GetNullOrData.GetString(dr, 3, string.Empty).Trim();
            dr_table["cislo_pom"] = GetNullOrData.GetInt16(dr, 4, 0);
            dr_table["stred"] = GetNullOrData.GetString(dr, 5, string.Empty).Trim();
            dr_table["prac_misto"] = GetNullOrData.GetString(dr, 6, string.Empty).Trim();
            // The report date is taken from the time of the record itself, and bez_pruchodu is not
            // set in this layout.
            var cas_pruchodu = (DateTime)GetNullOrData.GetDateTimeFromString17(dr, 8);
            dr_table["cas"] = cas_pruchodu;
            dr_table["datum"] = cas_pruchodu.Date;
            dr_table["kod"] = GetNullOrData.GetString(dr, 9, "");
            if (!string.IsNullOrEmpty(podnik))
            {
              dr_table["podnik"] = podnik;
            }
          }
        } // while(dr.Read()) 
      } // using dr

      return Table;
    }


    private void novyZaznam(DataTable dt_podniky, decimal os_cislo, short cp, DateTime datum, string prichod, string odchod, string emp_number, string fname, string lname, string stred, int id_podniku, string prac_misto)
    {
      // Employees without an employee number cannot be matched to passages, so no row is added.
      if (string.IsNullOrEmpty(emp_number.SafeTrim()))
      {
        return;
      }

      var podnik = dt_podniky.AsEnumerable().Where(aa => aa.Field<int>("id") == id_podniku).Select(aa => aa.Field<string>("nazev")).FirstOrDefault();

      DataRow dr = Table.Rows.Add();

      dr["os_cislo"] = os_cislo;
      dr["cislo_pom"] = cp;
      dr["datum"] = datum;


      if (prichod != null)
      {
        dr["prichod"] = prichod;
      }
      if (odchod != null)
      {
        dr["odchod"] = odchod;
      }

      // Set only when both times are missing or empty; otherwise the column stays DBNull rather
      // than false.
      if (string.IsNullOrEmpty(prichod) && string.IsNullOrEmpty(odchod))
      {
        dr["bez_pruchodu"] = true;
      }

      dr["employeenumber"] = emp_number;
      dr["firstname"] = fname;
      dr["lastname"] = lname;
      dr["stred"] = stred;

      if (!string.IsNullOrEmpty(podnik))
      {
        dr["podnik"] = podnik;
      }

      dr["prac_misto"] = prac_misto;
    }


    /// <summary>
    /// Stores one card passage. For the BRILEVEX SR customer it also writes an attendance time
    /// unless the day already has an absence entry.
    /// </summary>
    public static void InsertWelneTix(int txnid, DateTime pruchod, string employeenumber, string cardscanlocation, string firstname, string lastname, int cardnumber, int? kod, string kody_abs, List<int> kody_odchodu)
    {
      // Same customer check as WelnetixSK, but evaluated on each call.
      var klientJT = Zakaznik.IsCurrent("BRILEVEX SR");

      var dtythis = pruchod.Date;

      // The passage is stored as a separate date and HH:mm:ss text, the form DataBind later sorts
      // and reads back.
      var ts = pruchod.ToString("HH:mm:ss");

      ParametryPrikazu par;
      par = new ParametryPrikazu();

      par.Add(new VelmeZo("txnid", DbType.Int32, txnid));

      // A transaction id already present makes the call return without writing, so re-importing
      // the same passages adds nothing.
      if (SqlPrikaz.ExecuteScalar<int>("select  count(*) from v_hr_pruchody where txnid=@txnid", 0, ref par) > 0)
      {
        return;
      }

      // The kod column is written only when the customer check passes.
      var sql = "insert into hr_pruchody(txnid, datum, cas, employeenumber, cardscanlocation, firstname, lastname, cardnumber" + (klientJT ? ", kod" : string.Empty) + ") ";
      sql += " values (@txnid, @datum, @cas, @employeenumber, @cardscanlocation, @firstname, @lastname, @cardnumber" + (klientJT ? ", @kod" : string.Empty) + " )";

      par = new ParametryPrikazu();

      par.Add(new VelmeZo("txnid", DbType.Int32, txnid));
      par.Add(new VelmeZo("datum", DbType.Date, dtythis));
      par.Add(new VelmeZo("cas", DbType.String, ts));
      par.Add(new VelmeZo("employeenumber", DbType.String, employeenumber));
      par.Add(new VelmeZo("cardscanlocation", DbType.String, cardscanlocation));
      par.Add(new VelmeZo("firstname", DbType.String, firstname));
      par.Add(new VelmeZo("lastname", DbType.String, lastname));
      par.Add(new VelmeZo("cardnumber", DbType.Int32, cardnumber));
      if (klientJT)
      {
        par.Add(new VelmeZoInt32("kod", kod));
      }

      SqlPrikaz.ExecuteNonQuery(sql, false, par);

      if (klientJT)
      {
        par = new ParametryPrikazu();
        par.Add(new VelmeZo("empl_number", DbType.String, employeenumber));
        par.Add(new VelmeZo("datum", DbType.Date, dtythis));

        // Resolves the personal number from the employee number among people employed on that day;
        // the default 0 means no match.
        var os_cislo = SqlPrikaz.ExecuteScalar<decimal>("select os_cislo from pracovnici where evid_cislo=@empl_number and datum_nastupu<=@datum and (datum_vystupu is null or datum_vystupu>=@datum)", 0, ref par);

        if (os_cislo > 0)
        {
          // Seconds are dropped before the attendance time is built.
          pruchod = pruchod.RemoveSeconds();

          if (Prac_pom.Platny_Pomer_Den(os_cislo, dtythis, out short cp))
          {
            var parCasy = new ParametryPrikazu();
            parCasy.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            parCasy.Add(new VelmeZo("cislo_pom", DbType.Int16, cp));
            parCasy.Add(new VelmeZoString("cas_od", dtythis.DateTimeToString17()));
            parCasy.Add(new VelmeZoString("cas_do", dtythis.PosledniMinuta().DateTimeToString17()));

            // Keeps only tokens that parse as integers; e.g. " 5, x,12" becomes "5,12".
            var kodyAbs = string.Join(",", (kody_abs ?? string.Empty).Split(',').Select(aa => aa.Trim()).Where(aa => int.TryParse(aa, out _)));

            // Counts records of operation w with one of the given codes on that day.
            sql = "select count(*) from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @cas_od and @cas_do and operace='w' and kod in(" + kodyAbs + ")";

            var pocetVeDni = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref parCasy);

            // An attendance time is written only when the day has no such record.
            if (pocetVeDni == 0)
            {
              // kod must have a value here, since kod.Value throws otherwise. Codes not in
              // kody_odchodu get one second added; e.g. 07:59:42 becomes 07:59:00 and then
              // 07:59:01, while a code in kody_odchodu stays at 07:59:00.
              if (kody_odchodu.Contains(kod.Value) == false)
              {
                pruchod = pruchod.AddSeconds(1);
              }

              var strDch = new Dch_Casy.Str_Dch_Casy();
              strDch.Os_cislo = os_cislo;
              strDch.Cislo_pom = cp;
              strDch.Kod = kod.Value;
              strDch.Cas = pruchod;
              // Operation t is one of the operations DochWelnetix counts as an existing entry for
              // the day.
              strDch.Operace = "t";
              strDch.Prac_str = Prac_pom.Get_prac_str(os_cislo, cp, dtythis.PrvniDen());

              Dch_Casy.DbInsert(strDch, true, true);
            }
          } // Platny_Pomer
          else
          {
            // Throws after the hr_pruchody insert, so the passage itself remains stored.
            throw new Exception(string.Format("Os. číslo: {0}, nemá v období {1} platný poměr", os_cislo, dtythis.ToString("d")));
          }
        } // os_cislo
        else
        {
          throw new Exception("Pro employeenumber: " + employeenumber + ", nenalezono evid_cislo v tabulce pracovnici");
        }
      }
    }
  }
}
