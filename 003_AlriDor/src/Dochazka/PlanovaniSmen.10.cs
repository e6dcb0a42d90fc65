/*
 * Builds planning calendars for working time and/or home office, with one item per employee and
 * per requested code, for the range dat_od..dat_do. It loads employment rows, prac_postup rows
 * when enabled, and pom_zal snapshot rows in one UNION query, then turns each row into a validity
 * period. For each employment relationship, the periods of calendar type, shift and workloads are
 * merged per value and split with RozpadNaMikrointervaly into pieces. Days for each piece come
 * from the GetPracDnySvatky overload. They become dch_zaznam records, get breaks through
 * pridejPrestavkyDoZaznamu when configured, and are deduplicated per day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka {
  public static partial class PlanovaniSmen {

    /// <summary>
    /// Vytvoří plány pracovních doby, svátků a home office.
    /// </summary>
    /// <param name="os_cisla">Pokud je null, bere v potaz všechny pracovníky, jinak jenom předané</param>
    /// <param name="kod_prace">Kód, který se zapíše do plánu pro pracovní dobu. Pokud je null, data se nenačítají.</param>
    /// <param name="kod_homeoffice">Kód, který se zapíše do plánu pro home office. Pokud je null, data se nenačítají.</param>
    public static List<kalendarZamItem> GetPracDnySvatky(List<decimal> os_cisla, dch_kod kod_prace, dch_kod kod_homeoffice, DateTime dat_od, DateTime dat_do) {
      var ret = new List<kalendarZamItem>();
      // When both codes are null no calendar is requested, so an empty list is returned without
      // querying the database.
      if (kod_prace == null && kod_homeoffice == null) return ret;

      // PO_POMERECH decides whether model_pd is read from the relationship tables (prac_pom,
      // pom_zal) or from the employee table pracovnici in each SELECT.
      bool po_p = ParametryDochazky.PO_POMERECH;


      string query;

      // With Prac_postup active, calendar type, shift and hourly workload come from prac_postup
      // rows, and prac_pom rows only supply names, start/end dates, contract workload, home-office
      // settings and model. Otherwise prac_pom supplies everything. A pom_zal row is included only
      // when its datum lies in the range, and it becomes a one-day period (platnost_od =
      // platnost_do = datum). Every SELECT keeps only rows whose validity overlaps dat_od..dat_do.
      if (Funkce.Prac_postup.JeAktivovan)
        query = "SELECT 'pp' AS source, pp.os_cislo, pp.cislo_pom, NULL AS jmeno, NULL AS prijmeni, pp.platnost_od, pp.platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, pp.typ_kal, pp.smena, pp.hod_uvazek, NULL AS zak_uvazek, NULL AS homeof_typ_kal, NULL AS homeof_smena, NULL AS model_pd " +
          "FROM prac_postup pp " +
          "INNER JOIN prac_pom ppp ON ppp.os_cislo = pp.os_cislo AND ppp.cislo_pom = pp.cislo_pom " +
          "WHERE 1=1 " +
          (os_cisla == null ? "" : "AND pp.os_cislo IN (@os_cisla) ") +
          "AND pp.platnost_od <= @dat_do AND (pp.platnost_do >= @dat_od OR pp.platnost_do IS NULL) " +
          "UNION " +
          "SELECT 'p' AS source, p.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, NULL AS platnost_od, NULL AS platnost_do, p.datum_nastupu, p.datum_ukonc, NULL AS typ_kal, NULL AS smena, NULL AS hod_uvazek, p.zak_uvazek, p.homeof_typ_kal, p.homeof_smena, " + (po_p ? "p" : "z") + ".model_pd " +
          "FROM prac_pom p " +
          "INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo " +
          "WHERE 1=1 " +
          (os_cisla == null ? "" : "AND p.os_cislo IN (@os_cisla) ") +
          "AND p.datum_nastupu <= @dat_do AND (p.datum_ukonc >= @dat_od OR p.datum_ukonc IS NULL) " +
          "UNION " +
          "SELECT 'pz' AS source, pz.os_cislo, pz.cislo_pom, NULL AS jmeno, NULL AS prijmeni, pz.datum AS platnost_od, pz.datum AS platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, NULL AS typ_kal, NULL AS smena, NULL AS hod_uvazek, pz.zak_uvazek, pz.homeof_typ_kal, pz.homeof_smena, " + (po_p ? "pz" : "zz") + ".model_pd " +
          "FROM pom_zal pz " +
          (po_p ? "" : "INNER JOIN pracovnici zz ON zz.os_cislo = pz.os_cislo ") +
          "WHERE 1=1 " +
          (os_cisla == null ? "" : "AND pz.os_cislo IN (@os_cisla) ") +
          "AND pz.datum_nastupu <= @dat_do AND (pz.datum_ukonc >= @dat_od OR pz.datum_ukonc IS NULL) AND pz.datum >= @dat_od AND pz.datum <= @dat_do";
      else
        query = "SELECT 'p' AS source, p.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, NULL AS platnost_od, NULL AS platnost_do, p.datum_nastupu, p.datum_ukonc, p.typ_kal, p.smena, p.homeof_typ_kal, p.homeof_smena, p.hod_uvazek, p.zak_uvazek, " + (po_p ? "p" : "z") + ".model_pd " +
          "FROM prac_pom p " +
          "INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo " +
          "WHERE 1=1 " +
          (os_cisla == null ? "" : "AND p.os_cislo IN (@os_cisla) ") +
          "AND p.datum_nastupu <= @dat_do AND (p.datum_ukonc >= @dat_od OR p.datum_ukonc IS NULL) " +
          "UNION " +
          "SELECT 'pz' AS source, pz.os_cislo, pz.cislo_pom, NULL AS jmeno, NULL AS prijmeni, pz.datum AS platnost_od, pz.datum AS platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, pz.typ_kal, pz.smena, pz.homeof_typ_kal, pz.homeof_smena, pz.hod_uvazek, pz.zak_uvazek, " + (po_p ? "pz" : "zz") + ".model_pd " +
          "FROM pom_zal pz " +
          (po_p ? "" : "INNER JOIN pracovnici zz ON zz.os_cislo = pz.os_cislo ") +
          "WHERE 1=1 " +
          (os_cisla == null ? "" : "AND pz.os_cislo IN (@os_cisla) ") +
          "AND pz.datum_nastupu <= @dat_do AND (pz.datum_ukonc >= @dat_od OR pz.datum_ukonc IS NULL) AND pz.datum >= @dat_od AND pz.datum <= @dat_do";

      // os_cisla is always passed, even when null, because the query only references @os_cisla
      // when the list is given. Both dates are cut to the day to match the DbType.Date comparison.
      var param = new ParametryPrikazu() {
        new VelmeZo("os_cisla", System.Data.DbType.Decimal, os_cisla),
        new VelmeZo("dat_od", System.Data.DbType.Date,dat_od.Date),
        new VelmeZo("dat_do", System.Data.DbType.Date,dat_do.Date),
      };

      var tt = SqlPrikaz.ExecuteCommand(query, true, ref param).ToList<_itemTypKal>();
      //definice platnost_od a platnost_do
      tt.FindAll(i => !i.platnost_od.HasValue && !i.platnost_do.HasValue).ForEach(i => i.platnost_od = Globals.AktObdobi);

      // pokud se platnost_od rovna platnost_do, nastavit platnost_do na konec měsíce
      tt.FindAll(i => i.platnost_od.HasValue && i.platnost_od.Equals(i.platnost_do)).ForEach(i => i.platnost_do = i.platnost_od.Value.PosledniDen());

      // From here platnost_do is exclusive. A pom_zal snapshot on the 10th first spans the 10th to
      // month end and now ends at the 1st of the next month, which is why piece ends are later
      // reduced by one day.
      tt.FindAll(i => i.platnost_do.HasValue).ForEach(i => i.platnost_do = i.platnost_do.Value.AddDays(1));

      // Nested lookup os_cislo -> cislo_pom -> rows ordered by platnost_od. Employees without any
      // row in the range never appear, so they get no calendar item.
      var itemTypKal = tt.GroupBy(x => new { x.os_cislo, x.cislo_pom }).GroupBy(x => x.Key.os_cislo).ToDictionary(x => x.Key, x => x.ToDictionary(y => y.Key.cislo_pom, y =>
        y.ToList().OrderBy(o => o.platnost_od).ToList()
      ));

      // Break codes and work/plan codes are loaded once and passed to pridejPrestavkyDoZaznamu for
      // every generated record.
      var modelka = GetDochKody("break", 1, null, false, false);
      var work = GetDochKody("work&&plan", 1, 1, false, false);

      // nejdriv vytvorit zaznamy pro kod_prace, potom pro kod_homeoffice
      dch_kod item = kod_prace ?? kod_homeoffice;
      // At most two passes run, kod_prace first and then kod_homeoffice. The assignment at the
      // loop end yields null after the home-office pass or when kod_homeoffice is null. If both
      // arguments are the same object, only one pass runs, and it is treated as home office.
      while (item != null) {
        bool isHomeOffice = item == kod_homeoffice;
        foreach (var zam in itemTypKal.Keys) {
          kalendarZamItem it = new kalendarZamItem() { os_cislo = zam, kalendar = isHomeOffice ? "k_homeoffice" : "k_pracovni_doba" };
          var itmp = itemTypKal[zam].Values.SelectMany(v => v).ToList();
          // Only prac_pom rows carry names (the other sources select NULL), so the first non-empty
          // value across all relationships is used.
          it.prijmeni = itmp.FirstOrDefault(x => !string.IsNullOrEmpty(x.prijmeni))?.prijmeni;
          it.jmeno = itmp.FirstOrDefault(x => !string.IsNullOrEmpty(x.jmeno))?.jmeno;
          // Records are keyed by day and collected across all relationships of the employee, so
          // that identical times from different relationships can be collapsed below.
          var vety = new Dictionary<DateTime, List<dch_zaznam>>();
          foreach (var rel in itemTypKal[zam].Keys) {
            var drel = itemTypKal[zam][rel];

            // Only prac_pom rows carry datum_nastupu and datum_ukonc. The window od..dom is their
            // intersection with the requested range; a start on the 15th with dat_od on the 1st
            // gives od on the 15th. A window that ends up empty skips the relationship.
            DateTime? odm = drel.FirstOrDefault(x => x.datum_nastupu.HasValue)?.datum_nastupu?.Date;
            DateTime? domm = drel.FirstOrDefault(x => x.datum_ukonc.HasValue)?.datum_ukonc?.Date;
            DateTime od = odm.HasValue && odm.Value > dat_od.Date ? odm.Value : dat_od.Date;
            DateTime dom = domm.HasValue && domm.Value < dat_do.Date ? domm.Value : dat_do.Date;
            if (od > dom) continue;

            // For each attribute, rows sharing a value are grouped and their periods i are merged
            // with Sjednoceni, giving the spans where that value applies. In a home-office pass,
            // typ_kal and smena read the homeof_ columns.
            var itemPeriods = new {
              typ_kal = drel.Where(x => isHomeOffice ? x.homeof_typ_kal.HasValue : x.typ_kal.HasValue).GroupBy(x => isHomeOffice ? x.homeof_typ_kal.Value : x.typ_kal.Value).Select(g => Tuple.Create(g.Key, Sjednoceni(new TimePeriodCollection(g.Select(o => o.i))))).ToList(),
              smena = drel.Where(x => isHomeOffice ? x.homeof_smena.HasValue : x.smena.HasValue).GroupBy(x => isHomeOffice ? x.homeof_smena.Value : x.smena.Value).Select(g => Tuple.Create(g.Key, Sjednoceni(new TimePeriodCollection(g.Select(o => o.i))))).ToList(),
              hod_uvazek = drel.Where(x => x.hod_uvazek.HasValue).GroupBy(x => x.hod_uvazek.Value).Select(g => Tuple.Create(g.Key, Sjednoceni(new TimePeriodCollection(g.Select(o => o.i))))).ToList(),
              zak_uvazek = drel.Where(x => x.zak_uvazek.HasValue).GroupBy(x => x.zak_uvazek.Value).Select(g => Tuple.Create(g.Key, Sjednoceni(new TimePeriodCollection(g.Select(o => o.i))))).ToList(),
              model_pd = drel.Where(x => !string.IsNullOrEmpty(x.model_pd)).GroupBy(x => x.model_pd).Select(g => Tuple.Create(g.Key, Sjednoceni(new TimePeriodCollection(g.Select(o => o.i))))).ToList(),
            };
            // The spans of typ_kal, smena, hod_uvazek and zak_uvazek are split with
            // RozpadNaMikrointervaly. Only pieces touching od..dom are kept, sorted by start.
            var miniIntervaly = RozpadNaMikrointervaly(new TimePeriodCollection(itemPeriods.typ_kal.SelectMany(x => x.Item2).Union(itemPeriods.smena.SelectMany(x => x.Item2)).Union(itemPeriods.hod_uvazek.SelectMany(x => x.Item2)).Union(itemPeriods.zak_uvazek.SelectMany(x => x.Item2)))).Where(x => x.End.Date >= od && x.Start.Date <= dom).OrderBy(x => x.Start).ToList();

            foreach (var mi in miniIntervaly) {
              // Each attribute takes the first value whose span contains the piece start, with the
              // start inclusive and the end exclusive. A value with no covering span stays null.
              short? tk = itemPeriods.typ_kal.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start))?.Item1;
              int? sm = itemPeriods.smena.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start))?.Item1;
              decimal? hu = itemPeriods.hod_uvazek.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start))?.Item1;
              decimal? zu = itemPeriods.zak_uvazek.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start))?.Item1;
              string modpd = itemPeriods.model_pd.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start))?.Item1;

              // Each piece is clipped to the relationship window. Because End is exclusive, one
              // day is subtracted; a piece ending at midnight of the 21st covers days through the
              // 20th.
              DateTime od2 = mi.Start.Date < od ? od : mi.Start.Date;
              DateTime dom2 = (mi.End.AddDays(-1)).Date > dom ? dom : (mi.End.AddDays(-1)).Date;
              // Only calendar types 1 to 9 produce records. An exception inside a piece drops that
              // piece's remaining days, and processing continues with the next piece.
              if (tk != null && tk > 0 && tk <= 9)
                try {
                  // Returns the days of od2..dom2 for this type, shift and workloads. The shift
                  // model is chosen from the piece's first day and model_pd.
                  var dny = GetPracDnySvatky(od2, dom2, tk, (short?)sm, hu, zu);
                  var model = _getModel(od2, modpd);
                  foreach (var h in dny) {
                    if (h.Svatek && new List<short>() { 1, 2, 6 }.Contains(tk.Value)) continue; // pro typy kalendare 1, 2 a 6 svatky nenastavovat
                    DateTime dat = h.Datum.Date;
                    // The start is minutes after midnight: h.Zacatek unless it is null or -1,
                    // otherwise the model's Zac_smeny (360 gives 06:00). The length is Delka hours
                    // times 60 (7.5 gives 450 minutes). When Delka is null or 0, the length is the
                    // minutes from that start to Kon_smeny of the same day.
                    DateTime datod = dat.AddMinutes((h.Zacatek ?? -1) == -1 ? model.Zac_smeny : h.Zacatek.Value);
                    dch_zaznam zaznam = new dch_zaznam(item, datod, h.Delka == null || h.Delka == 0 ? (int)dat.AddMinutes(model.Kon_smeny).Subtract(datod).TotalMinutes : (short)(h.Delka.Value * 60));

                    //jeste aktualni muj cas granicni pro zapocitani do prestavek
                    if (DateTime.TryParse(Parametry.ParametrCti("plan_smen_gen_prest"), out var DatPrestavkaOd)) {
                      // plan_smen_gen_prest acts as a cut-off date. Breaks are added only to
                      // records starting on or after it, and never when the parameter does not
                      // parse as a date.
                      if (DatPrestavkaOd <= zaznam.hod_od.GetValueOrDefault().Date) {
                        List<dch_zaznam> zaz = new List<dch_zaznam>() { zaznam };

                        pridejPrestavkyDoZaznamu(zaznam, ref zaz, model, zam, rel, work, modelka, true, 1, null, 1);
                        // The list may be changed by pridejPrestavkyDoZaznamu. The record with the
                        // original code is taken back from it, and the original record is kept if
                        // none matches.
                        zaznam = zaz.FirstOrDefault(x => x.kod == zaznam.kod) ?? zaznam;
                      }
                    }

                    zaznam.SetUpInterval();
                    // kod temporarily holds the calendar type so that deduplication can prefer
                    // types other than 6. The requested code replaces it afterwards.
                    zaznam.kod = tk.Value;
                    DateTime key = h.Datum.Date;

                    if (!vety.TryGetValue(key, out var existu)) vety[key] = existu = new List<dch_zaznam>();

                    existu.Add(zaznam);
                  }
                } catch (Exception) { }
            }
          }

          // smazat duplicity se stejnym casem, prednost ma zaznam s kodem jinym nez 6
          foreach (var k in vety.Keys.ToList()) {
            // Records of one day with identical Start and End collapse into one. A type 6 and a
            // type 2 record at the same times keep the type 2 record; if all are type 6, the first
            // one stays.
            List<dch_zaznam> lis = vety[k].GroupBy(x => new { x.Start, x.End }).Select(g => {
              var skupina = g.ToList();
              return skupina.FirstOrDefault(e => e.kod != 6) ?? skupina.First();
            }).ToList();
            vety[k] = lis;
          }

          it.dch_Zaznamy = vety.SelectMany(x => x.Value).ToList();
          // The calendar type is replaced by the requested code. An employee with no generated day
          // still gets an item, with an empty list.
          it.dch_Zaznamy.ForEach(x => x.kod = isHomeOffice ? kod_homeoffice.kod : kod_prace.kod);

          ret.Add(it);
        }


        item = item == kod_homeoffice ? null : kod_homeoffice;
      }



      // All working-time items come before any home-office items, each pass in dictionary order of
      // employees.
      return ret;
    }
  }
}
