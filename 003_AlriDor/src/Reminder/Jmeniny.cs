/*
 * Builds, for a date range, a map from each date to the name-day names of current employees and
 * the personal numbers (os_cislo) of the employees who have those names. Employees are read from
 * the database, their names are split up, and each name is tagged with a nationality. Each
 * nationality group is then matched against its own name-day calendar, which is loaded from an
 * embedded JSON resource and filtered to the range. Matches are merged per date. NormalizeJmeniny
 * then drops the nationality suffix unless the name falls on different dates in the Czech and
 * Slovak calendars; that set of conflicting names is computed once, lazily, from both full
 * calendars.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Reminder
{
  public class Jmeniny
  {
    /// <summary>
    /// Names found in both the "cz" and "sk" calendars with differing date sets. They are computed
    /// on first use and shared by all calls.
    /// </summary>
    private static readonly Lazy<HashSet<string>> _conflictingJmeniny = new Lazy<HashSet<string>>(GetConflictingJmeniny);

    /// <summary>
    /// Calendar day as "MM-dd". The text is fixed-width and zero-padded, so comparing it as a
    /// string gives calendar order.
    /// </summary>
    public string datum { get; set; }

    /// <summary>
    /// Names celebrated on that day, as written in the calendar file.
    /// </summary>
    public List<string> jmena { get; set; }

    public static Dictionary<DateTime, Dictionary<string, IEnumerable<decimal>>> GetJmeniny(
      DateTime d_od,
      DateTime d_do,
      List<decimal> os_cisla,
      bool radPrava = false)
    {
      // Selects employees whose employment overlaps the range; a missing start or end date counts
      // as open-ended.
      string cmdText = $"SELECT z.os_cislo, z.jmeno, narodnost, st_prisl, stat_nar FROM {"pracovnici"} z WHERE ( z.datum_nastupu <= @dt_do OR z.datum_nastupu IS NULL ) AND ( z.datum_vystupu >= @dt_od OR z.datum_vystupu IS NULL ) ";
      ParametryPrikazu parameters = new ParametryPrikazu()
      {
        new VelmeZo("dt_od", DbType.Date, (object) d_od),
        new VelmeZo("dt_do", DbType.Date, (object) d_do)
      };
      Dictionary<DateTime, Dictionary<string, IEnumerable<decimal>>> ret = new Dictionary<DateTime, Dictionary<string, IEnumerable<decimal>>>();
      // Each row's jmeno is split on commas, spaces and no-break spaces. Each part is trimmed and
      // lowercased, so one employee yields one entry per name, and Distinct drops repeats.
      SqlPrikaz.ExecuteCommand(cmdText, true, radPrava, ref parameters).ToList(new
      {
        os_cislo = Decimal.Zero,
        jmeno = "",
        narodnost = "",
        st_prisl = "",
        stat_nar = ""
      }).SelectMany(x => from p in ((IEnumerable<string>) x.jmeno.Split(new char[3]
      {
        ',',
        ' ',
        '\u00A0'
      }, StringSplitOptions.RemoveEmptyEntries)).ToList<string>()
                        select p.Trim().ToLower() into l
                        where !string.IsNullOrEmpty(l)
                        select l into p
                        select new
                        {
                          os_cislo = x.os_cislo,
                          jmeno = p,
                          narodnost = getNarodnost(x.narodnost, x.st_prisl, x.stat_nar)
                        }).Distinct().GroupBy(g => g.narodnost).ForEach(n =>
      {
        List<Jmeniny> calendarFromJson = getCalendarFromJson(n.Key, d_od, d_do);
        // Maps each lowercase name to the personal numbers of its holders. For "ua" the list is
        // left empty, so those names are reported without anyone attached.
        Dictionary<string, IEnumerable<decimal>> jmena = n.GroupBy(g => g.jmeno).ToDictionary(x => x.Key, x => n.Key == "ua"? new List<decimal>() : x.Select(g => g.os_cislo));
        // Calendar names are compared in lowercase but keep the calendar's casing. The lookup
        // below lowercases them again to find the holders.
        calendarFromJson.ForEach(k => k.jmena = k.jmena.Where(j => jmena.ContainsKey(j.ToLower())).ToList());
        // Days with no matching employee are dropped. Keys become "Name (cz)" style. A duplicate
        // datum in the JSON, or a name repeated within one day, makes ToDictionary throw.
        Dictionary<string, Dictionary<string, IEnumerable<decimal>>> dictionary = ((IEnumerable<Jmeniny>) ((IEnumerable<Jmeniny>) calendarFromJson.Where(x => x.jmena.Count > 0).OrderBy(x => x.datum).ToList<Jmeniny>()).ToList<Jmeniny>()).ToDictionary(x => x.datum, x => x.jmena.ToDictionary(j => $"{j} ({n.Key})", j => jmena[j.ToLower()]));
        // Walks every real date, so a range spanning two years gives the same "MM-dd" entry to
        // each year's date.
        for (DateTime index = d_od.Date; index <= d_do.Date; index = index.AddDays(1.0))
        {
          if (dictionary.ContainsKey(index.ToString("MM-dd")))
          {
            // Another nationality group may already have filled this date, so personal numbers are
            // unioned per name instead of replacing the day.
            if (ret.ContainsKey(index))
            {
              foreach (KeyValuePair<string, IEnumerable<decimal>> jmeno in dictionary[index.ToString("MM-dd")])
              {
                if (ret[index].ContainsKey(jmeno.Key))
                  ret[index][jmeno.Key] = ret[index][jmeno.Key].Union<decimal>(jmeno.Value).Distinct<decimal>();
                else
                  ret[index][jmeno.Key] = jmeno.Value;
              }
            }
            else
              ret[index] = dictionary[index.ToString("MM-dd")];
          }
          // Names listed for "02-29" are also shown on February 28 when that date passes
          // JePosledniVMesici.
          if (index.Day == 28 && index.Month == 2 && index.JePosledniVMesici() && dictionary.ContainsKey("02-29"))
          {
            if (ret.ContainsKey(index))
            {
              foreach (KeyValuePair<string, IEnumerable<decimal>> keyValuePair in dictionary["02-29"])
              {
                if (ret[index].ContainsKey(keyValuePair.Key))
                  ret[index][keyValuePair.Key] = ret[index][keyValuePair.Key].Union<decimal>(keyValuePair.Value).Distinct<decimal>();
                else
                  ret[index][keyValuePair.Key] = keyValuePair.Value;
              }
            }
            else
              ret[index] = dictionary["02-29"];
          }
        }
      });
      // The result of Zakaznik.IsSR() decides which nationality's conflicting names keep their
      // suffix.
      NormalizeJmeniny(ret, Zakaznik.IsSR());
      return ret;
    }

    private static HashSet<string> GetConflictingJmeniny()
    {
      var czDates = GetCalendarNameDates("cz");
      var skDates = GetCalendarNameDates("sk");

      var conflicts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      foreach (var name in czDates.Keys)
      {
        if (skDates.TryGetValue(name, out var skSet) &&
            !czDates[name].SetEquals(skSet))
        {
          conflicts.Add(name);
        }
      }

      return conflicts;
    }

    private static Dictionary<string, HashSet<string>> GetCalendarNameDates(string narodnost)
    {
      // 2024 is a leap year and covers the whole year, so the full calendar is loaded, including
      // "02-29".
      var dOd = new DateTime(2024, 1, 1);
      var dDo = new DateTime(2024, 12, 31);

      var jmeniny = getCalendarFromJson(narodnost, dOd, dDo);

      // Maps each trimmed name, case-insensitively, to every "MM-dd" on which it appears.
      var map = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

      foreach (var j in jmeniny)
      {
        foreach (var name in j.jmena)
        {
          var key = name.Trim();

          if (!map.TryGetValue(key, out var set))
          {
            set = new HashSet<string>();
            map.Add(key, set);
          }

          set.Add(j.datum);
        }
      }

      return map;
    }


    private static void NormalizeJmeniny(
  Dictionary<DateTime, Dictionary<string, IEnumerable<decimal>>> ret,
  bool isSR)
    {
      var conflicts = _conflictingJmeniny.Value;

      var dates = ret.Keys.ToList();

      foreach (var dt in dates)
      {
        var day = ret[dt];

        var grouped = day
          .Select(x =>
          {
            // Only " (cz)" and " (sk)" are recognised. Any other key, such as one ending " (ua)",
            // is kept whole as its own base name.
            bool hasCz = x.Key.EndsWith(" (cz)", StringComparison.OrdinalIgnoreCase);
            bool hasSk = x.Key.EndsWith(" (sk)", StringComparison.OrdinalIgnoreCase);

            string baseName = (hasCz || hasSk)
              ? x.Key.Substring(0, x.Key.Length - 5)
              : x.Key;

            return new
            {
              BaseName = baseName,
              IsCz = hasCz,
              IsSk = hasSk,
              OsobniCisla = x.Value
            };
          })
          .GroupBy(x => x.BaseName, StringComparer.OrdinalIgnoreCase);

        var normalized = new Dictionary<string, IEnumerable<decimal>>(StringComparer.OrdinalIgnoreCase);

        foreach (var g in grouped)
        {
          bool hasCz = g.Any(x => x.IsCz);
          bool hasSk = g.Any(x => x.IsSk);

          string key;

          // Example: "jan (cz)" → [5] and "jan (sk)" → [7] on the same day become "jan" → [5, 7].
          if (hasCz && hasSk)
          {
            key = g.Key;
          }
          else if (hasCz)
          {
            // A Czech-only name keeps " (cz)" for an SR customer when the two calendars disagree
            // about it. Otherwise the suffix is dropped.
            if (isSR && conflicts.Contains(g.Key))
              key = g.Key + " (cz)";
            else
              key = g.Key;
          }
          else if (hasSk)
          {
            // The mirror rule: a Slovak-only conflicting name keeps " (sk)" when the customer is
            // not SR.
            if (!isSR && conflicts.Contains(g.Key))
              key = g.Key + " (sk)";
            else
              key = g.Key;
          }
          else
          {
            key = g.Key;
          }

          // Personal numbers from all suffixed variants are merged, de-duplicated and sorted
          // ascending.
          var osobniCisla = g
            .SelectMany(x => x.OsobniCisla)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

          // A key built with a suffix could equal a key produced by another group, so values are
          // unioned instead of overwritten.
          if (normalized.ContainsKey(key))
          {
            normalized[key] = normalized[key]
              .Union(osobniCisla)
              .Distinct()
              .OrderBy(x => x)
              .ToList();
          }
          else
          {
            normalized.Add(key, osobniCisla);
          }
        }

        ret[dt] = normalized;
      }
    }

    private static string getNarodnost(string narodnost, string st_prisl, string stat_nar)
    {
      // A filled narodnost field decides alone: "3" maps to "sk" and every other value to "cz".
      // st_prisl and stat_nar are consulted only when it is empty or null.
      if (!string.IsNullOrEmpty(narodnost))
        return narodnost == "3" ? "sk" : "cz";

      return (st_prisl == "703" || stat_nar?.ToLower() == "sk") ? "sk" : "cz";
    }

    private static List<Jmeniny> getCalendarFromJson(string narodnost, DateTime d_od, DateTime d_do)
    {
      string dayOd = d_od.ToString("MM-dd");
      // When d_do is February 28 and passes JePosledniVMesici, the upper bound becomes "02-29", so
      // that day's names are included.
      string dayDo = (d_do.Day == 28 && d_do.Month == 2 && d_do.JePosledniVMesici()) ? "02-29" : d_do.ToString("MM-dd");

      // Any nationality other than "ua" or "sk" uses jmeniny3.json.
      var resource = narodnost == "ua"
        ? "AlriDor.Reminder.jmeniny_ua.json"
        : (narodnost == "sk" ? "AlriDor.Reminder.jmeniny_sk.json" : "AlriDor.Reminder.jmeniny3.json");

      string jsonText = string.Empty;
      using (var stream = EmbeddedFile.GetStream(resource))
      using (var reader = new System.IO.StreamReader(stream))
        jsonText = reader.ReadToEnd();

      IEnumerable<Jmeniny> jmeniny;

      if (_obsahujeVsechnyDnyRoku(d_od, d_do))
      {
        jmeniny = JsonConvert.DeserializeObject<List<Jmeniny>>(jsonText);
      }
      else if (dayOd.CompareTo(dayDo) > 0)
      {
        jmeniny = JsonConvert.DeserializeObject<List<Jmeniny>>(jsonText).Where(x =>
          // datum je vcetne od..do
          (x.datum.CompareTo(dayOd) >= 0 && x.datum.CompareTo("12-31") <= 0) ||
          (x.datum.CompareTo("01-01") >= 0 && x.datum.CompareTo(dayDo) <= 0));
      }
      else
      {
        // Inclusive range within a single calendar year.
        jmeniny = JsonConvert.DeserializeObject<List<Jmeniny>>(jsonText).Where(x =>
          // datum je vcetne od..do
          x.datum.CompareTo(dayOd) >= 0 && x.datum.CompareTo(dayDo) <= 0);
      }

      return jmeniny.ToList();
    }

    private static bool _obsahujeVsechnyDnyRoku(DateTime d_od, DateTime d_do)
    {
      // normalizace
      d_od = d_od.Date;
      d_do = d_do.Date;

      // Inclusive count, so a range from 2023-01-01 to 2023-12-31 gives 365.
      int pocetDni_DoOd = (d_do - d_od).Days + 1;

      bool obsahujeUnor29 = false;

      for (int rok = d_od.Year; rok <= d_do.Year; rok++)
      {
        if (DateTime.IsLeapYear(rok))
        {
          var unor29 = new DateTime(rok, 2, 29);
          if (unor29 >= d_od && unor29 <= d_do)
          {
            obsahujeUnor29 = true;
            break;
          }
        }
      }

      // A full year needs 366 days when a February 29 lies inside the range. Example: 2024-01-01
      // to 2024-12-30 has 365 days but includes 2024-02-29, so it returns false.
      return pocetDni_DoOd >= (obsahujeUnor29 ? 366 : 365);
    }
  }
}
