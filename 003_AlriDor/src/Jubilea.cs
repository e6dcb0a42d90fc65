/*
 * Builds a list of people with a life or work anniversary in a given period, ranked by how round
 * those anniversaries are. GetJubilea runs one SQL query over people, their employments and
 * workplaces and groups the rows by os_cislo. Each group is reduced to one record by
 * GetHlavniPomer and turned into a Jubileum bound to the period p_od..p_do. Every age,
 * years-of-service, anniversary-weight and in-period check on Jubileum is computed on read from
 * the birth number, the start dates and that period. Only people whose birthday or work
 * anniversary falls inside the period are returned, highest total weight first, then by surname.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor
{
   [Author("JaNo", "2015-02-11")]
   [DataObject()]
   public class Jubilea
   {
      #region Dílčí třídy a obaly
      #region Jubilea Jubileum
      /// <summary>
      /// One person's record: the computed members all measure against the private period
      /// dat_od..dat_do, which is set only by the five-argument constructor; with the parameterless
      /// one the period stays at DateTime.MinValue.
      /// </summary>
      public class Jubileum
      {
         public Jubileum()
         { }

         public Jubileum(string p_rodne_cislo, DateTime? p_datum_1_nast, DateTime? p_datum_nastupu, DateTime p_od, DateTime p_do)
         {
            rodne_cislo = p_rodne_cislo;
            datum_1_nast = p_datum_1_nast;
            _datum_nastupu = p_datum_nastupu;
            dat_do = p_do;
            dat_od = p_od;
         }

         /// <summary>
         /// Read only when datum_1_nast is null, because the datum_nastupu getter prefers
         /// datum_1_nast.
         /// </summary>
         DateTime? _datum_nastupu;
         /// <summary>
         /// Caches filled on first read of ZivotniSeznam and PracovniSeznam; the period and dates
         /// they depend on are not changed after construction.
         /// </summary>
         List<(DateTime datum, int vek)> _zivotniSeznam;
         List<(DateTime datum, int prac_roky)> _pracovniSeznam;

         public decimal os_cislo { get; set; }
         public DateTime? datum_1_nast { get; set; }
         public DateTime? datum_nastupu
         {
            get
            {
               if (datum_1_nast.HasValue)
                  return datum_1_nast.Value;
               else
                  return _datum_nastupu;
            }
            set { _datum_nastupu = value; }
         }

         private string rodne_cislo { get; set; }
         private DateTime dat_do { get; set; }
         private DateTime dat_od { get; set; }

         public string jmeno { get; set; }
         public string prijmeni { get; set; }
         public string titul { get; set; }
         public string titul_za { get; set; }
         public DateTime? datum_narozeni
         {
            get
            {
               // Recomputed on every read from rodne_cislo through F_RodneCislo.DatumNarozeni; an
               // empty or null birth number yields null, and the day, month, age and birthday
               // members then yield null, zero, false or an empty list.
               return string.IsNullOrEmpty(rodne_cislo) ? (DateTime?) null : F_RodneCislo.DatumNarozeni(rodne_cislo);
            }
         }
         public short? den_narozeni
         {
            get
            {
               return datum_narozeni == null ? (short?)null : (short)datum_narozeni.Value.Day;
            }
         }
         public short? mes_narozeni
         {
            get
            {
               return datum_narozeni == null ? (short?)null : (short)datum_narozeni.Value.Month;
            }
         }
         public short? vek
         {
            get
            {
               // The age reached in the period: a birth month later than the month of dat_do is
               // taken to fall in the year of dat_od. For example, with 1 Dec 2024 to 31 Jan 2025,
               // a birth on 15 Dec 1975 gives 2024 - 1975 = 49 and a birth on 10 Jan 1975 gives
               // 2025 - 1975 = 50.
               return datum_narozeni == null ? null : (short?)(datum_narozeni.Value.Month > dat_do.Month ? (int)dat_od.Year - datum_narozeni.Value.Year : (int)dat_do.Year - datum_narozeni.Value.Year);
            }
         }
         public short? mes_nastupu
         {
            get
            {
               return datum_nastupu == null ? (short?)null : (short)datum_nastupu.Value.Month;
            }
         }
         public short? roky_zam
         {
            get
            {
               // Same year rule as vek, applied to datum_nastupu, so it counts completed service
               // years at the anniversary in the period.
               return datum_nastupu == null ? null : (short?)(datum_nastupu.Value.Month > dat_do.Month ? (int)(int)dat_od.Year - datum_nastupu.Value.Year : (int)dat_do.Year - datum_nastupu.Value.Year);
            }
         }
         public short jub_ziv
         {
            get
            {
               // Weight of the age: 50 gives 10, 45 gives 5, 47 gives 0; zero gives 0, and a null
               // age also ends in 0 because every comparison with null is false.
               return (short)(vek == 0 ? 0 : (vek % 10 == 0 ? 10 : (vek % 5 == 0 ? 5 : 0)));
            }
         }
         public short jub_prac
         {
            get
            {
               return (short)(roky_zam == 0 ? 0 : (roky_zam % 10 == 0 ? 10 : (roky_zam % 5 == 0 ? 5 : 0)));
            }
         }
         public short jub_celk
         {
            get
            {
               // Ranges from 0 to 20 and is the primary sort key in GetJubilea.
               return (short)(jub_ziv + jub_prac);
            }
         }
         public string cis_pracmist { get; set; }
         public string naz_pracmist { get; set; }

         public bool ziv_v_intervalu
         {
            get
            {

               if (datum_narozeni == null)
                  return false;

               try
               {
                  // The birthday moved into the year of dat_od, with 29 February becoming 28
                  // February in a non-leap year.
                  DateTime ref_datum = new DateTime(dat_od.Year, datum_narozeni.Value.Month == 2 && datum_narozeni.Value.Day == 29 && !DateTime.IsLeapYear(dat_od.Year) ? 2 : datum_narozeni.Value.Month, datum_narozeni.Value.Month == 2 && datum_narozeni.Value.Day == 29 && !DateTime.IsLeapYear(dat_od.Year) ? 28 : datum_narozeni.Value.Day);

                  // Chooses the year of the first birthday on or after dat_od: if it has already
                  // passed in dat_od's year, the next year is used. For example, dat_od 1 Dec
                  // 2024, dat_do 31 Jan 2025 and a birthday on 10 Jan give 2025.
                  int rok_vyroci = ref_datum >= dat_od ? dat_od.Year : dat_do.Year - dat_od.Year > 1 ? dat_od.Year + 1 : dat_do.Year;

                  // Rebuilds the birthday in that year, again shifting 29 February to 28 February
                  // when the year is not a leap year.
                  DateTime? dt_narozeni = datum_narozeni.Value.Day != 29 ? new DateTime(rok_vyroci, datum_narozeni.Value.Month, datum_narozeni.Value.Day) : (datum_narozeni.Value.Month == 2 && !DateTime.IsLeapYear(rok_vyroci) ? new DateTime(rok_vyroci, 2, 28) : new DateTime(rok_vyroci, datum_narozeni.Value.Month, datum_narozeni.Value.Day));

                  // Only that single occurrence is checked, inclusive at both ends.
                  return dt_narozeni != null ? ((DateTime)dt_narozeni) >= dat_od && ((DateTime)dt_narozeni) <= dat_do : false;
               }
               catch
               {
                  // Any exception from building the dates, such as a year outside the DateTime
                  // range, counts as not in the period.
                  return false;
               }
            }
         }

         /// <summary>
         /// Datumy všech narozenin osoby v zadaném intervalu s vypočtením věku, na který připadly
         /// </summary>
         public List<(DateTime datum, int vek)> ZivotniSeznam
         {
            get
            {
               // Only a computed list is cached; with no birth date a fresh empty list is returned
               // on every read.
               if (_zivotniSeznam != null)
                  return _zivotniSeznam;

               var vysledek = new List<(DateTime datum, int vek)>();

               if (datum_narozeni == null)
                  return vysledek;

               int rok_start = dat_od.Year;
               int rok_konec = dat_do.Year;
               int rok_narozeni = datum_narozeni.Value.Year;
               int den_narozeni = datum_narozeni.Value.Day;
               int mesic_narozeni = datum_narozeni.Value.Month;

               // Tries the birthday in every calendar year touched by the period, so a multi-year
               // period can yield several entries.
               for (int rok = rok_start; rok <= rok_konec; rok++)
               {
                  int day = den_narozeni;
                  int month = mesic_narozeni;
                  // Pokud je 29.2. a aktuální rok není přestupný, posuň na 28.2.
                  if (month == 2 && day == 29 && !DateTime.IsLeapYear(rok))
                  {
                     day = 28;
                  }

                  // Building the text in ISO form and parsing it with the invariant culture keeps
                  // the result independent of the machine's date format; an unparsable date is
                  // skipped.
                  if (DateTime.TryParse($"{rok}-{month:D2}-{day:D2}", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime narozeninyDatum))
                  {
                     // Do seznamu budeme ukládat jen ty datumy, které spadají do zadaného období
                     if (narozeninyDatum >= dat_od && narozeninyDatum <= dat_do)
                     {
                        // Age is the plain year difference, e.g. a birthday in 2025 for someone
                        // born in 1975 gives 50.
                        int vek = rok - rok_narozeni;
                        vysledek.Add((narozeninyDatum, vek));
                     }
                  }
               }
               _zivotniSeznam = vysledek;
               return vysledek;
            }
         }


         /// <summary>
         /// Same algorithm as ziv_v_intervalu, applied to the employment start date instead of the
         /// birth date.
         /// </summary>
         public bool prac_v_intervalu
         {
            get
            {

               if (datum_nastupu == null)
                  return false;

               try
               {
                  DateTime ref_datum = new DateTime(dat_od.Year, datum_nastupu.Value.Month == 2 && datum_nastupu.Value.Day == 29 && !DateTime.IsLeapYear(dat_od.Year) ? 2 : datum_nastupu.Value.Month, datum_nastupu.Value.Month == 2 && datum_nastupu.Value.Day == 29 && !DateTime.IsLeapYear(dat_od.Year) ? 28 : datum_nastupu.Value.Day);

                  int rok_vyroci = ref_datum >= dat_od ? dat_od.Year : dat_do.Year - dat_od.Year > 1 ? dat_od.Year + 1 : dat_do.Year;

                  DateTime? dt_narozeni = datum_nastupu.Value.Day != 29 ? new DateTime(rok_vyroci, datum_nastupu.Value.Month, datum_nastupu.Value.Day) : (datum_nastupu.Value.Month == 2 && !DateTime.IsLeapYear(rok_vyroci) ? new DateTime(rok_vyroci, 2, 28) : new DateTime(rok_vyroci, datum_nastupu.Value.Month, datum_nastupu.Value.Day));

                  return dt_narozeni != null ? ((DateTime)dt_narozeni) >= dat_od && ((DateTime)dt_narozeni) <= dat_do : false;
               }
               catch
               {
                  return false;
               }
            }
         }

         /// <summary>
         /// Mirrors ZivotniSeznam for employment start anniversaries, pairing each date with years
         /// of service as the calendar year minus the start year.
         /// </summary>
         public List<(DateTime datum, int prac_roky)> PracovniSeznam
         {
            get
            {
               if (_pracovniSeznam != null)
                  return _pracovniSeznam;

               var vysledek = new List<(DateTime datum, int prac_roky)>();

               if (datum_nastupu == null)
                  return vysledek;

               int rok_start = dat_od.Year;
               int rok_konec = dat_do.Year;
               int rok_narozeni = datum_nastupu.Value.Year;
               int den_narozeni = datum_nastupu.Value.Day;
               int mesic_narozeni = datum_nastupu.Value.Month;

               for (int rok = rok_start; rok <= rok_konec; rok++)
               {
                  int day = den_narozeni;
                  int month = mesic_narozeni;
                  // Pokud je 29.2. a aktuální rok není přestupný, posuň na 28.2.
                  if (month == 2 && day == 29 && !DateTime.IsLeapYear(rok))
                  {
                     day = 28;
                  }

                  if (DateTime.TryParse($"{rok}-{month:D2}-{day:D2}", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime narozeninyDatum))
                  {
                     // Do seznamu budeme ukládat jen ty datumy, které spadají do zadaného období
                     if (narozeninyDatum >= dat_od && narozeninyDatum <= dat_do)
                     {
                        int vek = rok - rok_narozeni;
                        vysledek.Add((narozeninyDatum, vek));
                     }
                  }
               }
               _pracovniSeznam = vysledek;
               return vysledek;
            }
         }
      }
      #endregion
      #endregion

      #region Stáhnutí dat
      [DataObjectMethod(DataObjectMethodType.Select)]
      public static List<Jubileum> GetJubilea(DateTime p_od, DateTime p_do, List<decimal> os_cisla, bool use_radprava = true)
      {
         var jubilea = new List<Jubileum>();

         // Selects people who started by p_do and left no earlier than p_od, with a null date
         // passing either test; each person can produce one row per employment begun by p_do, plus
         // its workplace.
         string sql = @"SELECT z.os_cislo, p.cislo_pom, z.prijmeni, z.jmeno, z.titul, z.titul_za, p.druh_pom, p.vychozi_pomer, z.rodne_cislo, z.datum_1_nast, z.datum_nastupu, p.datum_nastupu AS p_datum_nastupu, p.datum_ukonc AS p_datum_ukonc, m.cis_pracmist, m.naz_pracmist FROM pracovnici z LEFT OUTER JOIN prac_pom p ON z.os_cislo = p.os_cislo AND ( p.datum_nastupu <= @p_do OR p.datum_nastupu IS NULL ) LEFT OUTER JOIN prac_mist m ON p.id_pracmist = m.id_pracmist WHERE ( z.datum_nastupu <= @p_do OR z.datum_nastupu IS NULL ) AND ( z.datum_vystupu >= @p_od OR z.datum_vystupu IS NULL ) " +
                             (os_cisla == null ? "" : (os_cisla.Count() == 0 ? "" : "AND z.os_cislo IN ( @os_cisla ) ")) +
                             @"ORDER BY z.os_cislo"; ;

         // The os_cisla parameter is always passed, even when the query text does not use it.
         ParametryPrikazu listParam = new ParametryPrikazu() 
         { 
            new VelmeZo("p_od", System.Data.DbType.Date, p_od),
            new VelmeZo("p_do", System.Data.DbType.Date, p_do),
            new VelmeZo("os_cisla", System.Data.DbType.Decimal, os_cisla)
         };

         // The anonymous template sets the shape of each row; rows are grouped per person so that
         // GetHlavniPomer can pick one row for the period.
         jubilea = SqlPrikaz.ExecuteCommand(sql, true, use_radprava, ref listParam)
            .ToList(new { os_cislo = decimal.Zero, druh_pom = "", cislo_pom = (short?)null, prijmeni = "", jmeno = "", titul = "", titul_za = "", datum_narozeni = (DateTime?)null, datum_1_nast = (DateTime?)null, datum_nastupu = (DateTime?)null, p_datum_nastupu = (DateTime?)null, p_datum_ukonc = (DateTime?)null, rodne_cislo = "", vychozi_pomer= (short?)null, cis_pracmist = "", naz_pracmist = "" })
            .GroupBy(g => g.os_cislo)
            .Select(g => g.GetHlavniPomer(p_od,p_do))
            .Select(x => new Jubileum(x.rodne_cislo, x.datum_1_nast, x.p_datum_nastupu ?? x.datum_nastupu, p_od,p_do) { os_cislo = x.os_cislo, prijmeni = x.prijmeni, jmeno = x.jmeno, titul = x.titul + (string.IsNullOrEmpty(x.titul_za) ? "" : (string.IsNullOrEmpty(x.titul) ? "" : ", ") + x.titul_za), titul_za = x.titul_za, cis_pracmist = x.cis_pracmist, naz_pracmist = x.naz_pracmist })
            .Where(x => x.prac_v_intervalu || x.ziv_v_intervalu)
            .ToList();

         // Sorts by jub_celk descending so round anniversaries come first, with ties ordered by
         // surname ascending.
         jubilea.Sort((j1, j2) =>
         {
            if (j2.jub_celk.CompareTo(j1.jub_celk) != 0)
               return j2.jub_celk.CompareTo(j1.jub_celk);

            return j1.prijmeni.CompareTo(j2.prijmeni);
         });

         return jubilea;
      }
      #endregion
   }
}
