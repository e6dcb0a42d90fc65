/*
 * Builds an absence analysis report from attendance records. DataBind reads absence entries in a
 * month range and filters them by sex, which it derives from the birth number. It labels each
 * entry with an incapacity category and computes calendar days and working days for it. The
 * eleven-argument Retrieve can then fold those detail rows into a five-row summary by category.
 * KodyAbsenci, Strediska and MuziZeny supply option lists for the report filters, and GetSloupce
 * describes the detail columns. The category labels written in DataBind must match the ones
 * Retrieve sums, and the sex strings from MuziZeny must match the ones DataBind compares.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Sestavy;

namespace AlriDor.Sestavy
{
    //---------------------------------------------------
    // Akce  : Analýza absencí  
    //----------------------------------------------------
    [DataObject(true)]
    public class DefSestavy_MS008A : SestavaParent
    {

        public DefSestavy_MS008A()
        {
            // Report title kept on the parent class.
            this.Nadpis = "Analýza absencí";
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve()
        {
            // Passes a RetrieveArgs with no fields set, so no period, centre or filters are given.
            return Retrieve(new RetrieveArgs());
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve(string DatOd, string DatDo)
        {
            // Fills only the period. KmenStr stays unset, and DataBind returns the table without
            // reading rows when KmenStr is null or empty.
            RetrieveArgs args = new RetrieveArgs();

            args.OdObdobi = DatOd;
            args.DoObdobi = DatDo;

            return Retrieve(args);
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve(string DatOd, string DatDo, string str, string Ocr, string Och, string JenSoucty, string PoDivizich, string CasovyFond, string CelkovyPocet, string Pohlavi, string Souctovat)
        {
            // Copies the filter values into args. Here OAS6 carries the sex filter ("MUŽI" or
            // "ŽENY") that DataBind reads, and OAS7 carries the summing switch checked below.
            RetrieveArgs args = new RetrieveArgs();

            args.OdObdobi = DatOd;
            args.DoObdobi = DatDo;

            args.KmenStr = str;
            args.OAS0 = Ocr;
            args.OAS1 = Och;
            args.OAS2 = JenSoucty;
            args.OAS3 = PoDivizich;
            args.OAS4 = CasovyFond;
            args.OAS5 = CelkovyPocet;
            args.OAS6 = Pohlavi;
            args.OAS7 = Souctovat;

            DataTable DT = Retrieve(args);

            // Souctovat must be non-null because Trim is called on it. Only the exact value "n"
            // after trimming returns the detail rows unchanged. Any other value, including an
            // empty string, produces the summary.
            if (Souctovat.Trim() == "n")
            {
                return DT;
            }


            // Index 0 to 3 stands for the categories OŠ, PÚ, OÚ and PN, in that order. The same
            // order is used for the summary rows below.
            decimal[] poc_dnu = new decimal[4];
            short[] prac_dny = new short[4];


            // Each detail row must carry nazev_nesch as string, poc_dnu as decimal and prac_dny as
            // short, because the casts below are unboxing conversions. A row with another stored
            // type or DBNull throws InvalidCastException.
            foreach (DataRow row in DT.Rows)
            {
                string nesch = (string)row["nazev_nesch"];
                decimal poc_d = (decimal)row["poc_dnu"];
                short prac_d = (short)row["prac_dny"];

                // Adds the row into the bucket for its label. For example, two PN rows with
                // poc_dnu 3 and 5 leave poc_dnu[3] at 8. A label other than the four listed is not
                // counted in any bucket.
                switch(nesch)
                {
                    case "OŠ":  poc_dnu[0] += poc_d; prac_dny[0] += prac_d; break;
                    case "PÚ":  poc_dnu[1] += poc_d; prac_dny[1] += prac_d; break;
                    case "OÚ":  poc_dnu[2] += poc_d; prac_dny[2] += prac_d; break;
                    case "PN":  poc_dnu[3] += poc_d; prac_dny[3] += prac_d; break;
                }


            }

            if (poc_dnu[0].Equals(null)) poc_dnu[0] = 0;
            if (poc_dnu[1].Equals(null)) poc_dnu[1] = 0;
            if (poc_dnu[2].Equals(null)) poc_dnu[2] = 0;
            if (poc_dnu[3].Equals(null)) poc_dnu[3] = 0;

            // All five summary columns are string-typed, so the decimal and short totals are
            // stored as their text form.
            DataTable table = new DataTable
            {
                Columns =
                {
                    { "popis", typeof(string) },
                    { "nove_pripady", typeof(string) },
                    { "poc_dnu", typeof(string) },
                    { "prac_dny", typeof(string) },
                    {"prac_dny_proc",typeof(string)},
                }
            };

            DataRow row1 = table.Rows.Add();
            row1["popis"] = "OŠ - oš.člena rodiny";
            // nove_pripady and prac_dny_proc hold fixed literal texts in every summary row. Only
            // poc_dnu and prac_dny come from the detail data.
            row1["nove_pripady"] = "1";
            row1["poc_dnu"] = poc_dnu[0];
            row1["prac_dny"] = prac_dny[0];
            row1["prac_dny_proc"] = "1.1";

            DataRow row2 = table.Rows.Add();
            row2["popis"] = "PÚ - pracovní úrazy :";
            row2["nove_pripady"] = "2";
            row2["poc_dnu"] = poc_dnu[1];
            row2["prac_dny"] = prac_dny[1];
            row2["prac_dny_proc"] = "2.2";

            DataRow row3 = table.Rows.Add();
            row3["popis"] = "OÚ - ostatní úrazy :";
            row3["nove_pripady"] = "3";
            row3["poc_dnu"] = poc_dnu[2];
            row3["prac_dny"] = prac_dny[2];
            row3["prac_dny_proc"] = "3.3";

            DataRow row4 = table.Rows.Add();
            row4["popis"] = "PN - pracovní neschopnost :";
            row4["nove_pripady"] = "4";
            row4["poc_dnu"] = poc_dnu[3];
            row4["prac_dny"] = prac_dny[3];
            row4["prac_dny_proc"] = "4.4";


            DataRow row5 = table.Rows.Add();
            row5["popis"] = "     Součet :";
            row5["nove_pripady"] = "10";
            // The total row adds the four buckets. For example, OŠ 2, PÚ 0, OÚ 1 and PN 8 give 11.
            row5["poc_dnu"] = poc_dnu[0] + poc_dnu[1] + poc_dnu[2] + poc_dnu[3];
            // Adding shorts yields an int, so this total cannot overflow short even when the
            // individual buckets are near their limit.
            row5["prac_dny"] = prac_dny[0] + prac_dny[1] + prac_dny[2] + prac_dny[3];
            row5["prac_dny_proc"] = "11,0";

            return table;
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable KodyAbsenci()
        {

            // Produces the absence-code option list as code plus display text "code-meaning".
            DataTable table = new DataTable();

            table.Columns.Add("kod", typeof(int));
            table.Columns.Add("popis", typeof(string));

            // First pass: the 500–599 codes from the code list, in code order.
            IDataReader dr = SqlPrikaz.ExecuteReader(
                "select kod, vyznam " +
                " from ciselnik " +
                " where kod >= 500 and kod < 600 order by kod", null);

            DataRow row;

            while (dr.Read())
            {

                int res_kod = dr.GetInt16(0);

                string res_vyznam = dr.GetString(1).Trim();

                // Counts absence rows that already use this code. A code with a non-zero count is
                // skipped here; such codes can only enter the list through the second query.
                int? jeObd =
                SqlPrikaz.ExecuteScalarInt32(
                    "select count(*) from absence where kod = " + res_kod.ToString());


                if (jeObd.HasValue && jeObd != 0) continue;


                // Unlike the previous call, this one reads .Value directly. A null scalar would
                // therefore throw InvalidOperationException instead of being treated as zero.
                jeObd =
                SqlPrikaz.ExecuteScalarInt32(
                    "select count(*) from pichacky where kod = " + res_kod.ToString()).Value;

                // A 5xx code is listed if it occurs in attendance entries, or if it is 508 or 509
                // even with no entries.
                if (jeObd > 0 || res_kod == 508 || res_kod == 509 || (res_kod == 508 && res_kod == 508))
                {
                    row = table.Rows.Add();

                    row["kod"] = res_kod;
                    row["popis"] = res_kod.ToString() + "-" + res_vyznam;
                }

            }
            dr.Close();


            // Second pass: distinct 800–852 codes that actually occur in absence rows, minus the
            // listed exclusions, joined to the code list for their meaning. These rows follow all
            // 5xx rows.
            dr = SqlPrikaz.ExecuteReader("select distinct(absence.kod),ciselnik.vyznam " +

             "from ciselnik, absence " +

              " where ciselnik.kod = absence.kod " +

              " and absence.kod >= 800 and absence.kod < 853" +
              " and not absence.kod in (811,812,813,814,823,824,842," +
              "833,834,835,844,831,832,836,837,838,839,840) order by absence.kod", null);

            while (dr.Read())
            {
                row = table.Rows.Add();

                int res_kod = dr.GetInt16(0);

                string res_vyznam = dr.GetString(1).Trim();


                row["kod"] = res_kod;
                row["popis"] = res_kod.ToString() + "-" + res_vyznam;

            }
            dr.Close();

            // The "all codes" entry with kod 0 is appended last, and only when at least one real
            // code was found. An empty result stays empty.
            if (table.Rows.Count > 0)
            {
                row = table.Rows.Add();
                row["kod"] = 0;
                row["popis"] = "[%Všechny kódy%]";
            }

            return table;
        }


        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Strediska(DateTime platiOd, DateTime platiDo)
      {
        // Cost-centre option list for the period from platiOd to platiDo.
        DataTable table = new DataTable();
        table.Columns.Add("str", typeof(string));
        table.Columns.Add("cely_nazev", typeof(string));

        // A centre qualifies when its validity overlaps the period: it starts on or before platiDo
        // and ends on or after platiOd. A NULL bound counts as open-ended. DISTINCT collapses
        // repeated centre and name pairs.
        IDataReader dr = SqlPrikaz.ExecuteReader("select distinct str, nazev " +

          "from stred, pracovnici, absence " +

         " where (stred.plati_od <= " + SqlPrikaz.DateTimeToString(platiDo) + " or stred.plati_od IS NULL) and " +
         "(stred.plati_do >= " + SqlPrikaz.DateTimeToString(platiOd) + " or stred.plati_do IS NULL) and " +
         " pracovnici.kmen_str=stred.str " +

         " order by 1", null);

        while (dr.Read())
        {
          DataRow row = table.Rows.Add();

          String res_str = dr.GetString(0).Trim();
          String res_nazev = dr.GetString(1).Trim();

          row["str"] = res_str;
          // Display text is "code-name" after trimming both parts, for example "120-Sklad".
          row["cely_nazev"] = res_str + "-" + res_nazev;
        }
        dr.Close();

        return table;
      }

      [DataObjectMethod(DataObjectMethodType.Select, false)]
      public DataTable MuziZeny()
      {
        // Sex filter options. These two strings must match exactly the values DataBind compares
        // against OAS6.
        DataTable table = new DataTable
        {
          Columns =
          {
            { "muzi_zeny", typeof(string) },
          }
        };

        DataRow row1 = table.Rows.Add();
        row1["muzi_zeny"] = "MUŽI";

        DataRow row2 = table.Rows.Add();
        row2["muzi_zeny"] = "ŽENY";

        return table;
      }

      [DataObjectMethod(DataObjectMethodType.Select, false)]
      public DataTable Soucty()
      {
        // Five rows with the same columns as the summary table, each row filling just one column
        // with a fixed text.
        DataTable table = new DataTable
        {
          Columns =
           {
             { "popis", typeof(string) },
             { "nove_pripady", typeof(string) },
             { "poc_dnu", typeof(string) },
             { "prac_dny", typeof(string) },
             {"prac_dny_proc",typeof(string)},
           }
        };

        DataRow row1 = table.Rows.Add();
        row1["popis"] = "První řádek";

        DataRow row2 = table.Rows.Add();
        row2["nove_pripady"] = "6";

        DataRow row3 = table.Rows.Add();
        row3["poc_dnu"] = "7";

        DataRow row4 = table.Rows.Add();
        row4["prac_dny"] = "8";

        DataRow row5 = table.Rows.Add();
        row5["prac_dny_proc"] = "9";

        return table;
      }

      [DataObjectMethod(DataObjectMethodType.Select, false)]
      protected override DataTable DataBind(RetrieveArgs args)
      {
        // Without a home cost centre no query runs, and the table is returned as it is.
        if (String.IsNullOrEmpty(args.KmenStr)) return this.Table;

        string sql = "";

        // A null sex filter is treated as an empty string.
        string muziZeny = "";
        if (args.OAS6 != null)
        {
          muziZeny = args.OAS6;
        }


        // kod_akce starts empty, so the first branch below is taken, and where_akce gets an IN
        // list built from kod_akce.
        string kod_akce = "";
        string where_akce = ""; // where sestavy kódu akce se zadaným kódem  

       
        if (kod_akce == "")
        {
          if (kod_akce.IndexOf("508") > 0)
          {
            kod_akce = kod_akce + ",823,824,835,838";
          }

          if (kod_akce.IndexOf("509") > 0)
          {
            kod_akce = kod_akce + ",813,814,834,837";
          }

          if (kod_akce.IndexOf("511") > 0)
          {
            kod_akce = kod_akce + ",811,812,833,836";
          }

          if (kod_akce.IndexOf("512") > 0)
          {
            kod_akce = kod_akce + ",842,844";
          }
          where_akce = "and pichacky.kod in ( " + kod_akce + " )";
        }
        else
        {
          where_akce = "and (( pichacky.kod > 501 and pichacky.kod < 600 ) or ( pichacky.kod >= 811 and pichacky.kod < 853 )) ";
        }


        // The period comes from month-and-year texts. The end is moved to the last day of its
        // month by PosledniDen, so the full final month is included.
        DateTime DatumOd = F_DateTime.ZTextuMesicARok(args.OdObdobi);
        DateTime DatumDo = F_DateTime.ZTextuMesicARok(args.DoObdobi).PosledniDen();

        if (args.OdObdobi != null && args.DoObdobi != null)
        {
          sql = "select pichacky.os_cislo, pichacky.cislo_pom, pracovnici.prijmeni, pracovnici.jmeno, " +
            " pichacky.dat_do, pichacky.dat_od, pichacky.dny, pichacky.hodiny, pichacky.datum, ciselnik.vyznam, ciselnik.kod, " +
            " pichacky.kod, pracovnici.rodne_cislo, prac_pom.prac_str, prac_pom.prac_kateg, prac_pom.vykaz, prac_pom.typ_kal, prac_pom.hod_uvazek, prac_pom.datum_ukonc, funk.nazev, stred.skup_str " +

            " from pichacky, pracovnici, ciselnik, prac_pom, funk " +
           " where pichacky.os_cislo = pracovnici.os_cislo" + where_akce + " and pichacky.kod = ciselnik.kod  " +
                   " and (pichacky.datum >= " + SqlPrikaz.DateTimeToString(DatumOd) + " ) " +
                   " and pichacky.datum <= " + SqlPrikaz.DateTimeToString(DatumDo) +
             " order by pracovnici.os_cislo";
        }
        else
        {
          sql = "select pichacky.os_cislo, pichacky.cislo_pom, pracovnici.prijmeni, pracovnici.jmeno, " +
             " pichacky.dat_do, pichacky.dat_od, pichacky.dny, pichacky.hodiny, pichacky.datum, ciselnik.vyznam, ciselnik.kod, " +
             " pichacky.kod, pracovnici.rodne_cislo, prac_pom.prac_str, prac_pom.prac_kateg, prac_pom.vykaz, prac_pom.typ_kal, prac_pom.hod_uvazek, prac_pom.datum_ukonc, funk.nazev, stred.skup_str " +
            " from pichacky, pracovnici, ciselnik, prac_pom, funk " +
            " where pichacky.os_cislo = pracovnici.os_cislo" + where_akce + " and pichacky.kod = ciselnik.kod  " +
            " and (pichacky.datum >= " + SqlPrikaz.DateTimeToString(DatumOd) + " ) " +
                    " and pichacky.datum <= " + SqlPrikaz.DateTimeToString(DatumDo) +
              " order by pracovnici.os_cislo";
        }

        // Separate counters give men and women their own running sequence. For example, man,
        // woman, man get porad_c 1, 1, 2.
        int poradove_cislo_muzi = 0;
        int poradove_cislo_zeny = 0;
        int poradove_cislo = 0;
        IDataReader dr = SqlPrikaz.ExecuteReader(sql, null);
        while (dr.Read())
        {

          object obj = GetNullOrData.GetDbString(dr, 4);

          string pohlavi;

          // Sex is decided by F_RodneCislo.Zena on the value read into obj. With an empty filter
          // both branches continue, so no row is added for any record.
          if (F_RodneCislo.Zena(obj.ToString()))
          {
            if (muziZeny.Trim() == "MUŽI" || muziZeny.Trim() == "")
            {
              continue;
            }
            pohlavi = "ŽENY";
            poradove_cislo_zeny = poradove_cislo_zeny + 1;
            poradove_cislo = poradove_cislo_zeny;
          }
          else
          {
            if (muziZeny.Trim() == "ŽENY" || muziZeny.Trim() == "")
            {
              continue;
            }
            pohlavi = "MUŽI";
            poradove_cislo_muzi = poradove_cislo_muzi + 1;
            poradove_cislo = poradove_cislo_muzi;
          }

          DataRow row = Table.Rows.Add();

          row["rodne_cislo"] = obj.ToString();
          row["pohlavi"] = pohlavi;
          row["porad_c"] = poradove_cislo;

          // Read after the row is added, so id is the 1-based position of the row in Table.
          row["id"] = Table.Rows.Count;

          string str_jme = "";
          // The display name is three reader columns joined by single spaces.
          str_jme = str_jme + GetNullOrData.GetDbString(dr, 0) + " ";
          str_jme = str_jme + GetNullOrData.GetDbString(dr, 1) + " ";
          str_jme = str_jme + GetNullOrData.GetDbString(dr, 2);
          row["str_jme"] = str_jme;


          // data
          obj = GetNullOrData.GetDbDecimal(dr, 3);
          decimal os_cislo = (decimal)obj;
          row["os_cislo"] = os_cislo;

          row["kmen_str"] = GetNullOrData.GetDbString(dr, 5);

          row["kod_nesch"] = GetNullOrData.GetDbInt16(dr, 6);

          obj = GetNullOrData.GetDbInt16(dr, 7);
          short kod_nesch = (short)obj;

          // Maps the code to the category label that Retrieve sums: 508 gives PÚ, 509 gives OÚ and
          // 511 gives PN. Every other code falls into OŠ.
          switch (kod_nesch)
          {
            case 508:
              row["nazev_nesch"] = "PÚ";
              break;
            case 509:
              row["nazev_nesch"] = "OÚ";
              break;
            case 511:
              row["nazev_nesch"] = "PN";
              break;
            default:
              row["nazev_nesch"] = "OŠ";
              break;
          }

          // vypocet sloupce datum_od 

          obj = GetNullOrData.GetDbDateTime(dr, 8);
          // A NULL start date becomes DateTime's default value (year 1). The comparisons further
          // on use that value to test for "not set".
          DateTime dat_od = (obj != DBNull.Value ? (DateTime)obj : new DateTime());
          row["d_od"] = dat_od;

          // vypocet sloupce datum_do 

          obj = GetNullOrData.GetDbDateTime(dr, 9);
          DateTime dat_do = (obj != DBNull.Value ? (DateTime)obj : new DateTime());
          // An open-ended absence is treated as lasting to the end of the report period. In that
          // case d_do is left unset in the row, while dat_do still carries the period end into the
          // day count.
          if (dat_do == new DateTime())
          {
            dat_do = DatumDo;
          }
          else
          {
            row["d_do"] = dat_do;
          }


          // načtení poč.hodin, když si tam uživatel něco dal
          obj = GetNullOrData.GetDbDecimal(dr, 11);
          // Entered hours default to zero when NULL.
          decimal obj_pocHodin = obj != DBNull.Value ? (decimal)obj : 0.00m;



          // načtení pracovního poměru

          obj = GetNullOrData.GetDbInt16(dr, 13);
          short pomer = (short)obj;
          row["pomer"] = pomer;

          // datum vystupu
          obj = GetNullOrData.GetDbDateTime(dr, 14);       // datum_ukonc
          DateTime dat_vyst = (obj != DBNull.Value ? (DateTime)obj : new DateTime());
          row["dat_vyst"] = dat_vyst;


          // vypocet sloupce pocet dnu

          decimal poc_dnu = 0.00m;

          decimal poc_dnu_calc = 0.00m;


          obj = GetNullOrData.GetDbDecimal(dr, 10);
          decimal dny_spl = (decimal)obj;

          // A 508 entry with negative days skips the calendar calculation, and the negative value
          // is used as both day count and working days.
          if (kod_nesch == 508 && dny_spl < 0)
          {
            poc_dnu = dny_spl;
            poc_dnu_calc = dny_spl;
          }
          else
          {
            // =============================
            // oš, úrazy, PN
            IDataReader datProm = SqlPrikaz.ExecuteReader(

                           " SELECT typ_kal, smena, zak_uvazek, hod_uvazek " +
                           " FROM prac_pom " +
                           " WHERE os_cislo = " + os_cislo + " and cislo_pom = " + pomer, null);

            datProm.Read();

            obj = GetNullOrData.GetDbInt16(datProm, 0);
            short typ_kal = (short)obj;

            obj = GetNullOrData.GetDbInt16(datProm, 1);
            short smena = (short)obj;

            obj = GetNullOrData.GetDbDecimal(datProm, 2);
            decimal zak_uvaz = (decimal)obj;

            obj = GetNullOrData.GetDbDecimal(datProm, 3);
            decimal hod_uvaz = (decimal)obj;


            // When the entered hours reach the daily contract hours, one more day is added to the
            // end. For example, hod_uvaz 8 and 8 entered hours extend dat_do by a day. A zero
            // hod_uvaz never extends it.
            if (obj_pocHodin >= hod_uvaz && hod_uvaz > 0)
            {
              dat_do = dat_do.AddDays(1);
              obj_pocHodin = 0;

            }

            DateTime dd = dat_od;

            //Kontrolovat začátek a konec. když je to mimo období z filtru, nastavit.

            if (F_DateTime.DaysAfter(dd, DatumOd) > 0) dd = DatumOd;

            DateTime dp = dat_do;

            // The end is passed as the day after dp, so dp falls inside the counted span.
            poc_dnu = F_DateTime.DaysAfter(dd, dp.AddDays(1));


            poc_dnu_calc = 0;

            DateTime prd;
            prd = new DateTime();

            var sv = new StrPracdnySvatky();

            // Working days and holidays are counted over dd to dp when the employee has no leaving
            // date or left after dp. Otherwise they are counted only when the leaving date is
            // after dd. The same range is used in both cases. If neither holds, prac_dny stays 0.
            if (dat_vyst == prd || dat_vyst > dp)
            {

              sv = PracdnySvatky.Get(dd, dp,
                 typ_kal,
                 smena,
                 zak_uvaz,
                 hod_uvaz);
              // Working days and holidays from PracdnySvatky.Get are added together into the
              // working-day figure.
              poc_dnu_calc = poc_dnu_calc + (decimal)sv.Prac + (decimal)sv.Svat;
            }
            else
            {
              if (dat_vyst > dd)
              {
                sv = PracdnySvatky.Get(
                 dd, dp,
                 typ_kal,
                 smena,
                 zak_uvaz,
                 hod_uvaz);
                poc_dnu_calc = poc_dnu_calc + (decimal)sv.Prac + (decimal)sv.Svat;
              }
            }

            datProm.Close();
          }

          // Calendar days go to poc_dnu and working days to prac_dny. These two columns, together
          // with nazev_nesch, are the ones the summing Retrieve reads back.
          row["poc_dnu"] = poc_dnu;


          // vypocet sloupce pocet hodin

          row["poc_hod"] = GetNullOrData.GetDbDecimal(dr, 11);

          // vypocet sloupce pracovni dny

          row["prac_dny"] = poc_dnu_calc;


          // vypocet sloupce novy

          row["c_novy"] = 222;


          // vypocet sloupce mladistvy

          row["mladistvy"] = 333;

          //vypocet sloupce zobr

          row["zobr"] = 444;

          //vypocet sloupce celkem prac dny

          row["celk_pr_dny"] = 555;
          row["ind_o1"] = "aaa";

        }
        dr.Close();

        // vratim tabulku 

        return this.Table;
      }


      public override SestavaSloupce GetSloupce()
      {

        // Column metadata for the detail table: a name, a header text and a type for each column.
        SestavaSloupce sloupce = new SestavaSloupce();

        // A single SestavaSloupec instance is reassigned and passed to Add for every column.
        SestavaSloupec sl = new SestavaSloupec();


        sl.Nazev = "id";
        sl.Hlavicka = "Id";
        sl.Typ = typeof(int);
        sloupce.Add(sl);

        sl.Nazev = "porad_c";
        sl.Hlavicka = "Poř.číslo";
        sl.Typ = typeof(int);
        sloupce.Add(sl);

        sl.Nazev = "str_jme";
        sl.Hlavicka = "Příjmení,jméno,titul";
        sl.Typ = typeof(string);
        sloupce.Add(sl);

        sl.Nazev = "os_cislo";
        sl.Hlavicka = "Os.číslo";
        sl.Typ = typeof(decimal);
        sloupce.Add(sl);

        sl.Nazev = "rodne_cislo";
        sl.Hlavicka = "Rodné číslo";
        sl.Typ = typeof(string);
        sloupce.Add(sl);

        sl.Nazev = "kmen_str";
        sl.Hlavicka = "Kmen.středisko";
        sl.Typ = typeof(string);
        sloupce.Add(sl);

        sl.Nazev = "pomer";
        sl.Hlavicka = "Pr.poměr";
        sl.Typ = typeof(int);
        sloupce.Add(sl);

        sl.Nazev = "kod_nesch";
        sl.Hlavicka = "Kód neschopnosti";
        sl.Typ = typeof(int);
        sloupce.Add(sl);

        // nazev_nesch carries the category label (OŠ, PÚ, OÚ, PN) that the summing Retrieve
        // switches on. kod_nesch above carries the numeric code.
        sl.Nazev = "nazev_nesch";
        sl.Hlavicka = "Kód neschopnosti";
        sl.Typ = typeof(string);
        sloupce.Add(sl);

        sl.Nazev = "d_od";
        sl.Hlavicka = "Datum od";
        sl.Typ = typeof(DateTime);
        sloupce.Add(sl);

        sl.Nazev = "d_do";
        sl.Hlavicka = "Datum do";
        sl.Typ = typeof(DateTime);
        sloupce.Add(sl);

        sl.Nazev = "poc_dnu";
        sl.Hlavicka = "Počet dnů";
        sl.Typ = typeof(decimal);
        sloupce.Add(sl);

        sl.Nazev = "poc_hod";
        sl.Hlavicka = "Počet hodin";
        sl.Typ = typeof(decimal);
        sloupce.Add(sl);

        // prac_dny and the columns that follow are declared short.
        sl.Nazev = "prac_dny";
        sl.Hlavicka = "Pracovní dny";
        sl.Typ = typeof(short);
        sloupce.Add(sl);

        sl.Nazev = "c_novy";
        sl.Hlavicka = "Nový";
        sl.Typ = typeof(short);
        sloupce.Add(sl);

        sl.Nazev = "mladistvy";
        sl.Hlavicka = "Mladiství";
        sl.Typ = typeof(short);
        sloupce.Add(sl);

        sl.Nazev = "zobr";
        sl.Hlavicka = "Zobrazení";
        sl.Typ = typeof(short);
        sloupce.Add(sl);

        sl.Nazev = "celk_pr_dny";
        sl.Hlavicka = "Celkem pr.dny";
        sl.Typ = typeof(short);
        sloupce.Add(sl);

        sl.Nazev = "dat_vyst";
        sl.Hlavicka = "Datum výstupu";
        sl.Typ = typeof(DateTime);
        sloupce.Add(sl);

        sl.Nazev = "ind_o1";
        sl.Hlavicka = "Indikace";
        sl.Typ = typeof(string);
        sloupce.Add(sl);

        // pohlavi holds the same "MUŽI" or "ŽENY" strings that MuziZeny offers as filter values.
        sl.Nazev = "pohlavi";
        sl.Hlavicka = "Pohlaví";
        sl.Typ = typeof(string);
        sloupce.Add(sl);


        return sloupce;
      }
    }
}
