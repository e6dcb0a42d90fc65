/*
 * Works with absences whose code has ind_abs '3' in the ciselnik table, which the comments call
 * being outside the records (mimo evidenci). An instance loads all such absences overlapping one
 * date window once and answers per-employee questions from that cache, while the static members
 * query the absence table on every call. Both paths hand the absences of one employee to
 * _zpracujVsechnyDnyVMimoevidenci, which joins their intervals and decides whether they cover a
 * whole window. Other members count such days, list them clipped to a term, strip them from
 * summary tables or a working-time fund, and build an SQL join giving the share of an employee's
 * relations with such absences.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;


namespace AlriDor.Funkce
{
  public class Dny_Mimo
  {
    /// <summary>
    /// Window given to the loading constructor; with the parameterless constructor both stay at
    /// DateTime.MinValue and _list stays empty.
    /// </summary>
    DateTime _ad_od;
    DateTime _ad_do;
    /// <summary>
    /// Cache filled once by the loading constructor, holding rows for all employees in the database
    /// order by dat_od, dat_do.
    /// </summary>
    List<StrAbsence> _list = new List<StrAbsence>();
    public Dny_Mimo()
    {
    }

    public Dny_Mimo(DateTime ad_od, DateTime ad_do)
    {
      _ad_od = ad_od;
      _ad_do = ad_do;
      // Selects absences with an ind_abs '3' code that overlap [ad_od, ad_do] inclusively, a null
      // end counting as open, and leaves out rows whose zpet_propl is 's'; a null zpet_propl is
      // kept explicitly because the <> test alone is not true for null in SQL.
      string sql = "SELECT a.os_cislo, a.cislo_pom, a.dat_od, a.dat_do, a.kod " +
            "FROM absence a, ciselnik b " +
            "WHERE a.kod=b.kod AND b.ind_abs='3' " +
            "AND (a.dat_do IS NULL OR a.dat_do>=@dat_od) " +
            "AND (a.dat_od IS NULL OR a.dat_od<=@dat_do ) " +
            "AND (a.zpet_propl<>'s' OR a.zpet_propl IS NULL) " +
            "ORDER BY dat_od, dat_do";

      ParametryPrikazu parametryPrikazu = new ParametryPrikazu()
      {
        new VelmeZo("dat_od", DbType.Date, ad_od),
        new VelmeZo("dat_do", DbType.Date, ad_do)
      };

      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, parametryPrikazu))
      {
        while (dr.Read())
        {
          StrAbsence str = new StrAbsence();
          // Null columns get fallbacks: Os_cislo 0, Cislo_pom -1, Dat_od DateTime.MinValue and Kod
          // 0, while a null Dat_do stays null and means open-ended.
          str.Os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
          str.Cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);
          str.Dat_od = GetNullOrData.GetDateTime(dr, 2, new DateTime());
          str.Dat_do = GetNullOrData.GetDateTime(dr, 3);
          str.Kod = GetNullOrData.GetInt32(dr, 4,0);
          _list.Add(str);
        }
      }

    }

    public class StrAbsence
    {
      public decimal Os_cislo { get; set; }
      public short Cislo_pom { get; set; }
      public DateTime Dat_od { get; set; }
      public DateTime? Dat_do { get; set; }
      public int Kod { get; set; }
    }

    /// <summary>
    /// Answers from the cached list for the constructor's window; with ai_CPom null all relations
    /// of the employee are pooled, so absences on different relations can together cover the
    /// window.
    /// </summary>
    public bool VsechnyDnyVMimoevidenci(Decimal adc_oscis, int? ai_CPom)
    {
       List<StrAbsence> ls = _list.Where(aa => aa.Os_cislo == adc_oscis).OrderBy(aa => aa.Dat_od).ThenBy(aa => aa.Dat_do).ToList();
      if (ai_CPom != null)
      {
        ls = ls.Where(aa => aa.Cislo_pom == ai_CPom).OrderBy(aa => aa.Dat_od).ThenBy(aa => aa.Dat_do).ToList();
      }
      return _zpracujVsechnyDnyVMimoevidenci(ls, adc_oscis, ai_CPom, _ad_od, _ad_do);


    }

    /// <summary>
    /// Returns the cached absences of one relation in load order, or an empty list when none match.
    /// </summary>
    public List<StrAbsence> GetZam(decimal os_cislo, short cislo_pom)
    {
      return _list.Where(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom).ToList();
    }

    /// <summary>
    /// Builds in l1 a list of absence intervals that do not overlap: each absence is trimmed
    /// against the intervals already kept and added only if something remains. Intervals touching
    /// l1[0] day to day are then joined into it, and the result is true only when one interval is
    /// left that covers [_ad_od, _ad_do]. Example: days 1–10 are added whole; days 5–20 start
    /// inside them, so the start moves to 11 and (11, 20) is added; the join step sees 10 + 1 = 11
    /// and makes (1, 20), which covers a window of days 2–15, giving true. Empty input gives false.
    /// </summary>
    static bool _zpracujVsechnyDnyVMimoevidenci(List<Dny_Mimo.StrAbsence> ls, decimal adc_oscis, int? ai_CPom, DateTime _ad_od, DateTime _ad_do)
    {

      int i; // index do hlidaneho seznamu
      bool vse_mimo = false; // vychozi stav, ze neleci mimo evidenci
      //seznam intervalu bez mimoevidence
      List<Tuple<DateTime?, DateTime?>> l1 = new List<Tuple<DateTime?, DateTime?>>();
      DateTime dat_od;
      DateTime? dat_do;
      foreach (Dny_Mimo.StrAbsence aa in ls) // pro kazde razitko
      {
        // Item1 of every kept tuple comes from this non-nullable dat_od, so the Item1 == null
        // tests below never succeed; a null Item2 or dat_do means open-ended.
        dat_od = aa.Dat_od; // datum omezeni od
        dat_do = aa.Dat_do; // datum omezeni do

        i = 0;
        while (i < l1.Count) // projit seznam
        {
          // A kept closed interval lying strictly inside the new one is dropped; continue keeps i
          // because RemoveAt shifts the next interval into slot i.
          if (l1[i].Item1 != null && dat_od < l1[i].Item1 && l1[i].Item2 != null
            && (dat_do == null || dat_do > l1[i].Item2))
          {
            l1.RemoveAt(i); // interval je cely pokryty, smazeme
            continue;
          }
          // The new start lies inside a kept interval, so the start moves to the day after it
          // ends; if that interval is open-ended nothing new remains and the break skips adding.
          if ((l1[i].Item1 == null || l1[i].Item1 <= dat_od) && (l1[i].Item2 == null || l1[i].Item2 >= dat_od))
          {
            if (l1[i].Item2 == null)
            {
              break;
            }
            dat_od = l1[i].Item2.Value.AddDays(1);
          }

          // Same for the new end, which moves to the day before the kept interval starts; when
          // dat_do is null the lifted >= comparison is false, so this branch then needs a kept
          // interval whose Item2 is null too.
          if ((l1[i].Item1 == null || dat_do == null || l1[i].Item1 <= dat_do) && (l1[i].Item2 == null || l1[i].Item2 >= dat_do))
          {
            if (l1[i].Item1 == null)
            {
              break;
            }
            dat_do = l1[i].Item1.Value.AddDays(-1);
          }
          // Start past end means the absence is fully covered, e.g. days 5–8 against a kept 3–10
          // become start 11, end 2.
          if (dat_do != null && dat_od > dat_do)
          {
            break;
          }
          i++;
        }
        // i reaches l1.Count only when the scan ended without a break, so only then is the trimmed
        // interval added.
        if (i > l1.Count - 1)
        {
          Tuple<DateTime?, DateTime?> t = new Tuple<DateTime?, DateTime?>(dat_od, dat_do);
          l1.Add(t);
          i = (l1.Count - 1);
        }
      }

      // Only intervals exactly one day apart from l1[0] are folded into it, compared by date
      // equality, so the values are expected to carry no time part.
      i = 1;
      while (i < l1.Count)
      {

        // l1[i] starts the day after l1[0] ends, so l1[0] is extended to l1[i]'s end; continue
        // keeps i since the next interval shifts into slot i.
        if (l1[0].Item2 != null && l1[0].Item2.Value.AddDays(1) == l1[i].Item1)
        {

          Tuple<DateTime?, DateTime?> t = new Tuple<DateTime?, DateTime?>(l1[0].Item1, l1[i].Item2);
          l1[0] = t;
          l1.RemoveAt(i);
          continue;
        }
        // Mirror case for an interval that ends the day before l1[0] starts.
        if (l1[0].Item1 != null && l1[0].Item1.Value.AddDays(-1) == l1[i].Item2)
        {
          Tuple<DateTime?, DateTime?> t = new Tuple<DateTime?, DateTime?>(l1[i].Item2, l1[0].Item2);
          l1[0] = t;
          l1.RemoveAt(i);
          continue;
        }
        i++;
      }

      vse_mimo = false;
      // True needs exactly one remaining interval whose ends reach or pass both window ends, a
      // null end counting as open.
      if (l1.Count == 1 && (l1[0].Item1 == null || l1[0].Item1 <= _ad_od) && (l1[0].Item2 == null || l1[0].Item2 >= _ad_do)) vse_mimo = true;

      return vse_mimo;

    }



    
    #region metody beze zmeny pro ostatni volani
    public static int Get(Decimal adc_oscis, int ai_pomer, DateTime ad_term_od,
       DateTime ad_term_do)
    {
      DateTime? ldt_x;
      DateTime? ldt_y;
      decimal ldc_pocet = 0;

      ParametryPrikazu parametryPrikazu = new ParametryPrikazu()
      {
        new VelmeZo("os_cislo", DbType.Decimal, adc_oscis),
        new VelmeZo("cislo_pom", DbType.Int16, ai_pomer),
        new VelmeZo("term_od", DbType.Date, ad_term_od),
        new VelmeZo("term_do", DbType.Date, ad_term_do)
      };

      using (IDataReader r = SqlPrikaz.ExecuteReader("select absence.dat_od,absence.dat_do " +
          " from absence, ciselnik " +
          " where absence.os_cislo = @os_cislo and (absence.zpet_propl <> 's' or absence.zpet_propl is NULL) " +
          " and absence.cislo_pom = @cislo_pom and ciselnik.kod = absence.kod " +
          " and ciselnik.ind_abs = '3' " +
          " and absence.dat_od <= @term_do and (absence.dat_do is NULL or absence.dat_do >= @term_od)", parametryPrikazu))
      {
        while (r.Read())
        {
          ldt_x = GetNullOrData.GetDateTime(r, 0);
          ldt_y = GetNullOrData.GetDateTime(r, 1);
          // A start before the term is pulled up to ad_term_od; an open or later end is pulled
          // down to ad_term_do.
          if (F_DateTime.DaysAfter(ldt_x.Value, ad_term_od) > 0)
            ldt_x = ad_term_od;
          if (ldt_y == null || F_DateTime.DaysAfter(ad_term_do, ldt_y.Value) > 0)
            ldt_y = ad_term_do;
          ldc_pocet += F_DateTime.DaysAfter(ldt_x.Value, ldt_y.Value) + 1;
        }

        r.Close();
      }
      // The decimal total is cast to int for the return value.
      return (int)ldc_pocet;
    }

    /// <summary>
    /// Je do zadeného období definováán pro zadaného zamestnance mimo evidenci.
    /// </summary>
    /// <param name="adc_oscis">Osobní číslo zaměstnance</param>
    /// <param name="ai_CPom">Pracovní poměr zaměstancne</param>
    /// <param name="ad_od">Datum odkdy</param>
    /// <param name="ad_do">Datum dokdy</param>
    /// <returns>True - pokud je mimo evidenci do celého období</returns>
    public static bool VsechnyDnyVMimoevidenci(Decimal adc_oscis, int? ai_CPom, DateTime ad_od, DateTime ad_do)
    {

      bool vse_mimo = false; // vychozi stav, ze neleci mimo evidenci
      // Same filter as the loading constructor but for one employee; the cislo_pom condition is
      // appended only when ai_CPom is given, while the parameter is always passed, possibly with a
      // null value.
      string query = "select a.dat_od, a.dat_do, a.cislo_pom from absence a, ciselnik b where a.os_cislo=@os_cislo and (a.zpet_propl<>'s' or a.zpet_propl is null) " +
                     "and a.kod=b.kod and b.ind_abs='3'";
      if (ai_CPom != null)
      {
        query += " and a.cislo_pom=@cislo_pom ";
      }
      query += " and (a.dat_do is null or a.dat_do>=@dat_od)";
      query += " and (a.dat_od is null or a.dat_od<=@dat_do )";
      // Sorted by start then end, the same order the instance path builds with OrderBy and ThenBy
      // before calling the interval routine.
      query += " order by dat_od, dat_do";

      ParametryPrikazu parametryPrikazu = new ParametryPrikazu()
      {
        new VelmeZo("os_cislo", DbType.Decimal, adc_oscis),
        new VelmeZo("cislo_pom", DbType.Int16, ai_CPom),
        new VelmeZo("dat_od", DbType.Date, ad_od),
        new VelmeZo("dat_do", DbType.Date, ad_do)
      };

      //seznam intervalu bez mimoevidence
      List<StrAbsence> ls = new List<StrAbsence>();
      using (IDataReader r = SqlPrikaz.ExecuteReader(query, parametryPrikazu))
      {

        while (r.Read())
        {
          StrAbsence aa = new StrAbsence();
          // Os_cislo comes from the argument because the query does not return it; Cislo_pom -1
          // and Dat_od DateTime.MinValue replace nulls.
          aa.Os_cislo = adc_oscis;
          aa.Cislo_pom = GetNullOrData.GetInt16(r, 2, -1);
          aa.Dat_od = GetNullOrData.GetDateTime(r, 0, new DateTime());
          aa.Dat_do = GetNullOrData.GetDateTime(r, 1);
          ls.Add(aa);
        }
      }
      vse_mimo = _zpracujVsechnyDnyVMimoevidenci(ls,adc_oscis, ai_CPom, ad_od,  ad_do);
      return vse_mimo;


    }


    /// <summary>
    /// Only the relation that Prac_pom.Platny_Pomer_Den reports for the first day of the term is
    /// counted.
    /// </summary>
    public static int Get(Decimal adc_oscis, DateTime ad_term_od,
   DateTime ad_term_do)
    {
      short pomer;
      Prac_pom.Platny_Pomer_Den(adc_oscis, ad_term_od, out pomer);
      return Get(adc_oscis, pomer, ad_term_od, ad_term_do);
    }

    /// <summary>
    /// Returns true as soon as one relation active somewhere in the term has zero ind_abs '3'
    /// absence days in it as counted by Get; false when the employee has no such relation or each
    /// one has at least one day.
    /// </summary>
    public static bool AlesponJedenPomerBezMimo(decimal adc_oscis, DateTime ad_term_od, DateTime ad_term_do)
    {
      bool ret = false;
      ParametryPrikazu parametryPrikazu = new ParametryPrikazu()
      {
        new VelmeZo("os_cislo", DbType.Decimal, adc_oscis),
        new VelmeZo("term_od", DbType.Date, ad_term_od),
        new VelmeZo("term_do", DbType.Date, ad_term_do)
      };
      using (IDataReader r = SqlPrikaz.ExecuteReader("select cislo_pom from prac_pom " +
           "where os_cislo=@os_cislo and datum_nastupu<=@term_do " +
            "and (datum_ukonc>=@term_od or datum_ukonc is null)", parametryPrikazu))
      {
        while (r.Read())
        {
          // A null cislo_pom becomes -1, which Get then uses as the relation number.
          short poms = GetNullOrData.GetInt16(r, 0, -1);
          if (Get(adc_oscis, poms, ad_term_od, ad_term_do) == 0)
          {
            ret = true;
            break;
          }
        }
        if (!r.IsClosed) r.Close();

      }
      return ret;
    }

    /// <summary>
    /// Lists the absences Get counts, one row each with os_cislo, cislo_pom, kod and dates clipped
    /// to the term, so datum_do is always filled.
    /// </summary>
    public DataTable GetTable(decimal adc_oscis, int ai_pomer, DateTime ad_term_od, DateTime ad_term_do)
    {
      DateTime ldt_x = new DateTime(); ;
      DateTime? ldt_y = null;
      DataTable dtable = new DataTable();
      dtable.Columns.Add("os_cislo", typeof(decimal));
      dtable.Columns.Add("cislo_pom", typeof(short));
      dtable.Columns.Add("kod", typeof(short));
      dtable.Columns.Add("datum_od", typeof(DateTime));
      dtable.Columns.Add("datum_do", typeof(DateTime));
      ParametryPrikazu parametryPrikazu = new ParametryPrikazu()
      {
        new VelmeZo("os_cislo", DbType.Decimal, adc_oscis),
        new VelmeZo("cislo_pom", DbType.Int16, ai_pomer),
        new VelmeZo("term_od", DbType.Date, ad_term_od),
        new VelmeZo("term_do", DbType.Date, ad_term_do)
      };
      using (IDataReader r = SqlPrikaz.ExecuteReader("select ciselnik.kod,absence.dat_od,absence.dat_do " +
           " from absence, ciselnik " +
           " where absence.os_cislo = @os_cislo and (absence.zpet_propl <> 's' or absence.zpet_propl is NULL) " +
           " and absence.cislo_pom = @cislo_pom and ciselnik.kod = absence.kod " +
           " and ciselnik.ind_abs = '3' " +
           " and absence.dat_od <= @term_do and (absence.dat_do is NULL or absence.dat_do >= @term_od)"
           , parametryPrikazu))
      {
        while (r.Read())
        {
          DataRow dr = dtable.Rows.Add();
          dr["os_cislo"] = adc_oscis;
          dr["cislo_pom"] = ai_pomer;
          dr["kod"] = GetNullOrData.GetDbInt16(r, 0);
          ldt_x =GetNullOrData.GetDateTime(r, 1,new DateTime());
          ldt_y =GetNullOrData.GetDateTime(r, 2);

          // Example: an absence from day 25 with no end, against a term of days 1–31, gives
          // datum_od day 25 and datum_do day 31.
          if (ldt_x < ad_term_od)
            ldt_x = ad_term_od;
          if (ldt_y == null || ldt_y > ad_term_do)
            ldt_y = ad_term_do;
          dr["datum_od"] = ldt_x;
          dr["datum_do"] = ldt_y.Value;
        }
        r.Close();
      }
      return dtable;
    }

    /// <summary>
    /// Builds the ind_abs '3' periods of the relation for the term with GetTable and strips them
    /// through the other overload.
    /// </summary>
    public void SumaceBezMimoevidence(Decimal os_cislo, short cislo_pom, DateTime obd, DateTime posl, ref DataTable sumace, ref TDataSet detail)
    {
      DataTable tb_mimo = GetTable(os_cislo, cislo_pom, obd, posl);
      SumaceBezMimoevidence(os_cislo, cislo_pom, obd, posl, ref sumace, ref detail, ref tb_mimo);
    }


    /// <summary>
    /// Deletes every row dated inside any period of mimo, inclusive at both ends: from sumace by
    /// column den, and from the prescas and abs_odprac tables of detailSumace by column datum, so
    /// both tables must exist there. mimo needs DateTime datum_od and datum_do columns as GetTable
    /// makes them.
    /// </summary>
    public void SumaceBezMimoevidence(Decimal os_cislo, short cislo_pom, DateTime obd, DateTime posl, ref DataTable sumace, ref TDataSet detailSumace, ref DataTable mimo)
    {
      for (int i = 0; i < mimo.Rows.Count; i++)
      {
        DataRow dr = mimo.Rows[i];
        DateTime lddt_od = (DateTime)dr["datum_od"];
        DateTime lddt_do = (DateTime)dr["datum_do"];

        // Dates are written in the sortable "s" format between # signs, the date literal form
        // DataTable.Select filter expressions accept.
        DataRow[] lady = sumace.Select("den<=#" + lddt_do.ToString("s") + "# and den>=#" + lddt_od.ToString("s") + "#");
        // Select returns an array, so rows can be removed from the table while walking it.
        int ii = lady.Length;
        while (ii > 0)
        {
          ii--;
          sumace.Rows.Remove(lady[ii]);
        }
        DataTable pre = detailSumace.Tables["prescas"];
        lady = pre.Select("datum<=#" + lddt_do.ToString("s") + "# and datum>=#" + lddt_od.ToString("s") + "#");
        ii = lady.Length;
        while (ii > 0)
        {
          ii--;
          pre.Rows.Remove(lady[ii]);
        }
        DataTable abs = detailSumace.Tables["abs_odprac"];
        lady = abs.Select("datum<=#" + lddt_do.ToString("s") + "# and datum>=#" + lddt_od.ToString("s") + "#");
        ii = lady.Length;
        while (ii > 0)
        {
          ii--;
          abs.Rows.Remove(lady[ii]);
        }
      }
    }



    /// <summary>
    /// Odecita Fond v době mimo evidenci
    /// </summary>
    /// <param name="typ_kal">null pro srazu hodinovou</param>
    /// <param name="smena">null - normalni neprerusovany tyden</param>
    /// <param name="zak_uvazek">null pro spoc. deni (prumer z tydenn. uv)</param>
    /// <param name="tb_mimo">seznam dat v mimoevidenci</param>
    public StrPracdnySvatky
      OdectiFondVMimoevidenci(short? typ_kal, short? smena, decimal? zak_uvazek, decimal? hod_uvazek, ref StrPracdnySvatky strFond, ref DataTable tb_mimo)
    {

      // Starts from a reset value and adds the fund PracdnySvatky computes for each period of
      // tb_mimo with the same calendar, shift and workload settings; the result is strFond minus
      // that total, and strFond is not assigned here.
      StrPracdnySvatky str;
      StrPracdnySvatky.Reset(out str);
      for (int i = 0; i < tb_mimo.Rows.Count; i++)
      {
        DataRow dr = tb_mimo.Rows[i];
        DateTime datum_od = (DateTime)dr["datum_od"];
        DateTime datum_do = (DateTime)dr["datum_do"];
        PracdnySvatky ps = new PracdnySvatky(datum_od, datum_do, typ_kal, smena, zak_uvazek, hod_uvazek);
        str = ps.Vypocet() + str;
      }
      return strFond - str;

    }
#endregion
  

    /// <summary>
    /// True only for the SQLCLIENT and ODBC platforms, matched after upper-casing;
    /// getMesSqlLeftOuterJoin returns an empty fragment otherwise.
    /// </summary>
    public static bool IsDbMesEnabled
    {
      get
      {
        return
          AlriDor.Data.DbPlatforma.GetPlatformaString().ToUpper() ==
            "SQLCLIENT" ||
          AlriDor.Data.DbPlatforma.GetPlatformaString().ToUpper() == "ODBC";
      }
    }

    /// <summary>
    /// Returns a LEFT OUTER JOIN clause for an outer query, giving per employee the column
    /// {column_name} as the share of active relations with an ind_abs '3' absence overlapping
    /// k_datu to datum_do, and {column_name}_p as their count. Arguments are SQL text: k_datu and
    /// datum_do are date expressions, os_cislo and cislo_pom are outer-query expressions to join
    /// on. Example: two active relations, one with such an absence, give mes 0.5 and mes_p 1.
    /// </summary>
    public static string getMesSqlLeftOuterJoin(string table_name, string column_name, string k_datu, string datum_do, bool zal, string os_cislo, string cislo_pom)
    {
      // Empty arguments fall back to alias mimo, column mes, today's date formatted by
      // SqlPrikaz.DateTimeToString, and a one-day range ending on k_datu.
      table_name = string.IsNullOrEmpty(table_name) ? "mimo" : table_name;
      column_name = string.IsNullOrEmpty(column_name) ? "mes" : column_name;
      // With cislo_pom given, the subquery is also grouped per relation, so the share is 0 or 1
      // for that relation.
      bool cislo_pom_zadane = !string.IsNullOrEmpty(cislo_pom);
      k_datu = string.IsNullOrEmpty(k_datu) ? SqlPrikaz.DateTimeToString(DateTime.Now.Date) : k_datu;
      datum_do = string.IsNullOrEmpty(datum_do) ? k_datu : datum_do;

      string expr;

      // zal switches to the prac_zal and pom_zal tables limited to datum = k_datu, otherwise
      // pracovnici and prac_pom are used; multiplying by 1.0 keeps the division from being integer
      // division.
      if (IsDbMesEnabled)
        expr =
          "LEFT OUTER JOIN (SELECT p_{table_name}.os_cislo AS {column_name}_os_cislo" +
          (cislo_pom_zadane ? ", p_{table_name}.cislo_pom AS {column_name}_cislo_pom" : "") +
          ", (COUNT(DISTINCT(ac_{table_name}.cislo_pom)) * 1.0) / COUNT(DISTINCT(p_{table_name}.cislo_pom)) AS {column_name}, " +
          "COUNT(DISTINCT(ac_{table_name}.cislo_pom)) AS {column_name}_p FROM " +
          (zal ? "prac_zal z_{table_name} " : "pracovnici z_{table_name} ") + "INNER JOIN " +
          (zal ? "pom_zal p_{table_name} ON p_{table_name}.os_cislo = z_{table_name}.os_cislo AND z_{table_name}.datum = {k_datu} " : "prac_pom p_{table_name} ON p_{table_name}.os_cislo = z_{table_name}.os_cislo ") +
          "AND p_{table_name}.datum_nastupu <= {datum_do} AND (p_{table_name}.datum_ukonc IS NULL OR p_{table_name}.datum_ukonc >= {k_datu}) " +
          "LEFT OUTER JOIN (SELECT a_{table_name}.os_cislo, a_{table_name}.cislo_pom FROM absence a_{table_name} INNER JOIN ciselnik c_{table_name} " +
          "ON c_{table_name}.kod = a_{table_name}.kod AND c_{table_name}.ind_abs = '3' WHERE (a_{table_name}.dat_do IS NULL OR " +
          "a_{table_name}.dat_do >= {k_datu}) AND (a_{table_name}.dat_od IS NULL OR a_{table_name}.dat_od <= {datum_do}) " +
          "AND (a_{table_name}.zpet_propl <> 's' OR a_{table_name}.zpet_propl IS NULL) GROUP BY a_{table_name}.os_cislo, " +
          "a_{table_name}.cislo_pom) AS ac_{table_name} ON ac_{table_name}.os_cislo = p_{table_name}.os_cislo AND " +
          "ac_{table_name}.cislo_pom = p_{table_name}.cislo_pom WHERE " +
          (zal ? "z_{table_name}.datum = {k_datu} AND " : "") + "z_{table_name}.datum_nastupu <= {datum_do} AND (z_{table_name}.datum_vystupu " +
          "IS NULL OR z_{table_name}.datum_vystupu >= {k_datu}) GROUP BY p_{table_name}.os_cislo" + (cislo_pom_zadane ? ", p_{table_name}.cislo_pom" : "") +
          ") AS {table_name} ON {table_name}.{column_name}_os_cislo = {os_cislo} " +
          (cislo_pom_zadane ? "AND {table_name}.{column_name}_cislo_pom = {cislo_pom} " : "");
      else
        expr = "";


      // Placeholders are replaced as plain text, so each argument appears in the SQL exactly as
      // passed.
      expr = expr
      .Replace("{table_name}", table_name)
      .Replace("{column_name}", column_name)
      .Replace("{k_datu}", k_datu)
      .Replace("{datum_do}", datum_do)
      .Replace("{os_cislo}", os_cislo)
      .Replace("{cislo_pom}", cislo_pom);

      return expr;
    }


  }
}
