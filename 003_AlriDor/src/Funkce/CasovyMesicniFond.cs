/*
 * Computes a monthly time fund for one schedule, chosen by calendar type aTypKal and, where
 * needed, a schedule or shift number aSmena. Types 1, 2, 3 and 6 take day counts from aMesice and
 * derive hours from the two uvazek values, while types 4, 5, 7, 8 and 9 read their own tables and
 * walk the month day by day. Each branch fills the counts Prac and Svat, their hour sums Prhod and
 * Svhod, the totals Cdny and Fond and, in most branches, a Ddny list of StrDelkySmen entries. When
 * the "prisl_noc_smeny" parameter is "e", the walking branches read one day past the month end so
 * a shift can run over midnight, but they count only days within the month. Bad input ends in a
 * PracdnySvatkyException.
 */
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Funkce {

   /// <summary>
   /// Holds no state; Get is the entry point and _vyphod is the arithmetic shared by the branches
   /// that take their day counts from aMesice.
   /// </summary>
   public class CasovyMesicniFond {

      /// <summary>
      /// Turns day counts into totals, so Prac and Svat must be set before the call. Cdny = Prac +
      /// Svat, Fond = Cdny * aZakUvazek, and each hour sum is its day count times aHodUvazek. For
      /// example, Prac 20, Svat 1, aZakUvazek 8 and aHodUvazek 8 give Cdny 21, Fond 168, Prhod 160
      /// and Svhod 8. A null uvazek makes the matching products null through lifted nullable
      /// arithmetic.
      /// </summary>
      private static void _vyphod(decimal? aZakUvazek, decimal? aHodUvazek, ref StrCasovyMesicniFond aret) {
         aret.Cdny = aret.PracdnySvatky.Prac + aret.PracdnySvatky.Svat;
         aret.Fond = aret.Cdny * aZakUvazek;
         aret.PracdnySvatky.Prhod = aret.PracdnySvatky.Prac * aHodUvazek;
         aret.PracdnySvatky.Svhod = aret.PracdnySvatky.Svat * aHodUvazek;
      }

      public static StrCasovyMesicniFond Get(
            short? aTypKal, short? aSmena, decimal? aZakUvazek, decimal? aHodUvazek,
            StrMesice aMesice) {

         StrCasovyMesicniFond ret;

         // Used only by type 5, where it is multiplied by aZakUvazek and compared with the summed
         // weekly hours.
         int denFondControl = 5;

         ret.PracdnySvatky = new StrPracdnySvatky();
         ret.PracdnySvatky.Prac = 0;
         ret.PracdnySvatky.Svat = 0;
         ret.PracdnySvatky.Prhod = 0;
         ret.PracdnySvatky.Svhod = 0;
         ret.Fond = 0;
         ret.PracdnySvatky.ChText = "";
         ret.PracdnySvatky.ChHodn = "";
         decimal dec = 0;
         // Because ret is an out argument, its state after this call comes from Reset. The
         // branches that call Ddny.Add without assigning Ddny first depend on the list Reset
         // leaves there.
         StrCasovyMesicniFond.Reset(out ret);
         // When true, types 4, 5, 7, 8 and 9 extend their range to the day after the month end.
         // They also pass that extended end to Rozpadni.
         Boolean bPrislNocSm = Parametr_cti.Get("prisl_noc_smeny") == "e";

         // A null calendar type skips the switch and throws in the final else.
         if (aTypKal.HasValue) {

            switch (aTypKal) {

               // Takes both day counts straight from aMesice, so its hours are pure multiples of
               // the uvazek values. Its Ddny list comes from Ddny.Get over the whole month with
               // the flag set to true.
               case 1:

                  ret.PracdnySvatky.Prac = aMesice.DnyPrac;
                  ret.PracdnySvatky.Svat = aMesice.Svatky;

                  _vyphod(aZakUvazek, aHodUvazek, ref ret);

                  // The month runs from the first day to the first day plus DnyCelkem - 1, so
                  // DnyCelkem 30 in April ends on April 30. A null DnyCelkem makes .Value throw
                  // InvalidOperationException.
                  DateTime rdt1 = new DateTime(Convert.ToInt32(aMesice.Rok), Convert.ToInt32(aMesice.Mesic), 1);
                  DateTime rdt2 = rdt1.AddDays(aMesice.DnyCelkem.Value - 1);
                  Ddny.Get(rdt1, rdt2, aHodUvazek, true, out List<StrDelkySmen> delkySmen);
                  ret.PracdnySvatky.Ddny = delkySmen;
                  break;

               // Folds holidays into working days, so DnyPrac 21 and Svatky 1 give Prac 22. Svat
               // is left as Reset set it.
               case 2:
                  ret.PracdnySvatky.Prac = (short)(aMesice.DnyPrac + aMesice.Svatky);

                  _vyphod(aZakUvazek, aHodUvazek, ref ret);

                  DateTime QQdt1 = new DateTime(Convert.ToInt32(aMesice.Rok), (int)aMesice.Mesic, 1);
                  DateTime QQdt2 = QQdt1.AddDays(aMesice.DnyCelkem.Value - 1);
                  // Same month range as type 1, but Ddny.Get is called with the flag set to false.
                  Ddny.Get(QQdt1, QQdt2, aHodUvazek, false, out List<StrDelkySmen> delkySmenQQ);
                  ret.PracdnySvatky.Ddny = delkySmenQQ;
                  break;

               // Picks Prac from Dny1 to Dny4 by shift number and leaves Svat unset. This branch
               // builds no Ddny list.
               case 3:
                  if (aSmena.HasValue) {
                     switch (aSmena) {
                        case 1:
                           ret.PracdnySvatky.Prac = aMesice.Dny1;
                           break;
                        case 2:
                           ret.PracdnySvatky.Prac = aMesice.Dny2;
                           break;
                        case 3:
                           ret.PracdnySvatky.Prac = aMesice.Dny3;
                           break;
                        case 4:
                           ret.PracdnySvatky.Prac = aMesice.Dny4;
                           break;
                        default:
                           ret.PracdnySvatky.ChText = "Pro kalendář:3 chybné číslo směny: ";
                           ret.PracdnySvatky.ChHodn = aSmena.ToString();
                           // A shift number outside 1 to 4 throws before _vyphod runs, so no
                           // totals are computed.
                           throw new PracdnySvatkyException("Pro kalendář:3 chybné číslo směny: " + aSmena.ToString());
                     }
                     _vyphod(aZakUvazek, aHodUvazek, ref ret);
                  } else {
                     ret.PracdnySvatky.ChText = "Pro kalendář:3 chybné číslo směny: ";
                     ret.PracdnySvatky.ChHodn = aSmena.ToString();
                     throw new PracdnySvatkyException("Pro kalendář:3 chybné číslo směny: " + aSmena.ToString());
                  }
                  break;

               // Reads one mes_fondy row for the schedule, year and month. Its day count becomes
               // Prac, its hours become Fond directly, and potlac_gen_svat controls holiday
               // detection in the daily pass.
               case 4:

                  decimal HodN = 0;
                  short Den;
                  bool NeniPotlac;
                  string s;
                  ret.PracdnySvatky.Svat = 0;

                  s = "select dny, hodiny, potlac_gen_svat    " +
                      "from mes_fondy    " +
                      "where cis_roz = " + aSmena.ToString() +
                              " and rok = " + aMesice.Rok.ToString() +
                              " and mesic = " + aMesice.Mesic.ToString();
                  // Only the first returned row is used; missing rows are handled by the else
                  // branch.
                  using (IDataReader rd = SqlPrikaz.ExecuteReader(s, null)) {
                     object[] myData = new object[3];
                     if (rd.Read()) {
                        int dataCount = rd.GetValues(myData);
                        // GetValues reports how many of the three slots it filled; fewer than
                        // three is treated as an error.
                        if (dataCount < 3) {
                           throw new PracdnySvatkyException("Ve funkci CasovyMesicniFond.Get v case 4 se načetlo v selectu jen " + dataCount.ToString());
                        }
                        ret.PracdnySvatky.Prac = Convert.ToInt16(myData[0]);
                        ret.Fond = Convert.ToDecimal(myData[1]);
                        // When NeniPotlac ends up true, the daily pass ignores the kalendar
                        // holiday flag and counts every day as a working day.
                        if (myData[2] == null) {
                           NeniPotlac = false;
                        } else {
                           NeniPotlac = Convert.ToInt16(myData[2]) == 1 ? true : false;    // polozka potlac_gen_svat 0 - nula, 1 - jednicka
                        }
                     } else {
                        ret.PracdnySvatky.ChText = "Pro kalendář:4 chybné číslo směny: ";
                        ret.PracdnySvatky.ChHodn = aSmena.ToString();
                        throw new PracdnySvatkyException(ret.PracdnySvatky.ChText + ret.PracdnySvatky.ChHodn);
                     }
                     rd.Close();
                  }

                  // With "dny_mes_rozvrhu" set to "a", the counts read from mes_fondy are zeroed
                  // and rebuilt day by day from mes_fondy_dny. Fond is then recomputed from the
                  // hour sums for every row, so the mes_fondy hours survive only if no daily rows
                  // come back.
                  if (Parametr_cti.Get("dny_mes_rozvrhu") == "a") {
                     ret.PracdnySvatky.Svat = 0;
                     ret.PracdnySvatky.Svhod = 0;
                     ret.PracdnySvatky.Prac = 0;
                     ret.PracdnySvatky.Prhod = 0;

                     DateTime posledniDenMesice = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, 1).PosledniDen();
                     DateTime dtDo = posledniDenMesice;
                     // Takes daily rows for days 1 to 31 whose smena is R, O or N.
                     s = " select den, pocet_hodin, zac_sm, smena, rok, mesic " +
                         " from mes_fondy_dny " +
                         " where cis_roz = " + aSmena.ToString() +
                             " and rok = " + aMesice.Rok.ToString() +
                             " and mesic = " + aMesice.Mesic.ToString() +
                             "  and den >= 1 and den <= 31 and smena in ('R','O','N')";

                     // Adds day 1 of the following month through a union. It uses dtDo.Year and
                     // dtDo.Month, so a December run correctly reads January of the next year.
                     if (bPrislNocSm) {
                        dtDo = posledniDenMesice.AddDays(1);
                        s +=
                            " union " +
                            " select den, pocet_hodin, zac_sm, smena, rok, mesic " +
                            " from mes_fondy_dny " +
                            " where cis_roz = " + aSmena.ToString() +
                                " and rok = " + dtDo.Year.ToString() +
                                " and mesic = " + dtDo.Month.ToString() +
                                "  and den = 1 and smena in ('R','O','N')";
                     }

                     using (IDataReader rd = SqlPrikaz.ExecuteReader(s, null)) {
                        // The array has four slots while the query returns six columns, so
                        // GetValues copies only den, pocet_hodin, zac_sm and smena. The year and
                        // month are read separately through GetNullOrData.
                        object[] myData = new object[4];
                        while (rd.Read()) {
                           rd.GetValues(myData);
                           Den = Convert.ToInt16(myData[0]);
                           HodN = Convert.ToDecimal(myData[1]);
                           string tmpZacSmena;
                           if (myData[2] == null || myData[2].ToString() == "") {
                              tmpZacSmena = "";
                           } else {
                              tmpZacSmena = (string)myData[2];
                           }
                           string dbSmena = string.Empty;
                           if (myData[3] == null || myData[3].ToString() == "") {
                              dbSmena = "";
                           } else {
                              dbSmena = myData[3].ToString();
                           }

                           // Builds the date from the row's own rok and mesic, so the extra row
                           // from the union gets its next-month date.
                           DateTime dt = new DateTime(GetNullOrData.GetInt32(rd, 4, 0), GetNullOrData.GetInt32(rd, 5, 0), Den);
                           // Asks the kalendar table for each row's date separately, one scalar
                           // query per day.
                           string sFest = (string)SqlPrikaz.ExecuteScalar("select svatek from kalendar where datum = '" + Globals.Db.SetDateTime(dt) + "'", null);
                           string CheckedFest;
                           if (NeniPotlac == false) {
                              CheckedFest = sFest;
                           } else {
                              CheckedFest = "n";
                           }
                           // The extra next-month day is never counted. It only goes into Ddny so
                           // its shift can be split by Rozpadni.
                           if (dt <= posledniDenMesice) {
                              if (CheckedFest.Trim() == "a") {
                                 ret.PracdnySvatky.Svat++;
                                 ret.PracdnySvatky.Svhod += HodN;
                              } else {
                                 ret.PracdnySvatky.Prac++;
                                 ret.PracdnySvatky.Prhod += HodN;
                              }
                           }
                           // Totals are refreshed after every row, so their final values are those
                           // after the last row.
                           ret.Cdny = ret.PracdnySvatky.Prac + ret.PracdnySvatky.Svat;
                           ret.Fond = ret.PracdnySvatky.Prhod + ret.PracdnySvatky.Svhod;

                           StrDelkySmen rozp = new StrDelkySmen();

                           rozp.Datum = dt;
                           // Cas_na_min converts the start text; an empty start comes from the
                           // blank default set above.
                           rozp.Zacatek = (short?)Cas_na_min.Get(tmpZacSmena);
                           rozp.Delka = HodN;
                           rozp.Svatek = CheckedFest == "a";
                           rozp.Smena = dbSmena;
                           rozp.KalZacatek = null;
                           rozp.Rozpis = null;
                           // Receives the extended end date so a shift running past midnight can
                           // be split against the correct limit.
                           rozp.Rozpadni(bPrislNocSm, dtDo);
                           ret.PracdnySvatky.Ddny.Add(rozp);
                        }
                        rd.Close();
                     }
                  } else {
                     // Without the daily pass, the mes_fondy values stand. Prhod equals Fond when
                     // the two uvazek values are equal, otherwise Prac times aHodUvazek, so Prac
                     // 20 and aHodUvazek 7.5 give 150. Two null uvazek values compare equal here
                     // and take the Fond path.
                     ret.Cdny = ret.PracdnySvatky.Prac;
                     ret.PracdnySvatky.Svhod = 0;
                     if (aZakUvazek == aHodUvazek) {
                        ret.PracdnySvatky.Prhod = ret.Fond;
                     } else {
                        ret.PracdnySvatky.Prhod = ret.PracdnySvatky.Prac * aHodUvazek;
                     }
                  }
                  break;

               // Weekly schedule from tyd_rozvrhy: seven hour columns and seven start columns,
               // ordered Monday to Sunday. Every date of the month is walked and its weekday's
               // hours applied.
               case 5:

                  decimal[] hod = new decimal[7];
                  short?[] cas = new short?[7];

                  ret.PracdnySvatky.Prac = 0;
                  // Svat is preset from aMesice only to decide whether the holiday recount below
                  // runs. The recount zeroes it again before counting.
                  ret.PracdnySvatky.Svat = aMesice.Svatky;
                  ret.PracdnySvatky.Prhod = 0;
                  ret.PracdnySvatky.Svhod = 0;

                  dec = 0;
                  DateTime dt1 = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, 1);
                  DateTime dt2 = dt1.AddDays(aMesice.DnyCelkem.Value - 1);
                  DateTime dtD = dt2;
                  // osetrit prisl noci smeny
                  if (bPrislNocSm) {
                     dtD = dtD.AddDays(1);
                  }

                  s = "select po_hod, ut_hod, st_hod, ct_hod, pa_hod, so_hod, ne_hod," +
                       "     po_zac, ut_zac, st_zac, ct_zac, pa_zac, so_zac, ne_zac " +
                       "     from tyd_rozvrhy where cis_roz =" + aSmena.ToString();

                  using (IDataReader rd = SqlPrikaz.ExecuteReader(s, null)) {
                     object[] myData = new object[14];

                     if (rd.Read()) {
                        rd.GetValues(myData);

                        if (myData[0] != null) hod[0] = Convert.ToDecimal(myData[0]);
                        if (myData[1] != null) hod[1] = Convert.ToDecimal(myData[1]);
                        if (myData[2] != null) hod[2] = Convert.ToDecimal(myData[2]);
                        if (myData[3] != null) hod[3] = Convert.ToDecimal(myData[3]);
                        if (myData[4] != null) hod[4] = Convert.ToDecimal(myData[4]);
                        if (myData[5] != null) hod[5] = Convert.ToDecimal(myData[5]);
                        if (myData[6] != null) hod[6] = Convert.ToDecimal(myData[6]);

                        // A missing start time becomes the marker -1.
                        if (myData[7] == DBNull.Value || myData[7] == null) myData[7] = (short)-1;
                        if (myData[8] == DBNull.Value || myData[8] == null) myData[8] = (short)-1;
                        if (myData[9] == DBNull.Value || myData[9] == null) myData[9] = (short)-1;
                        if (myData[10] == DBNull.Value || myData[10] == null) myData[10] = (short)-1;
                        if (myData[11] == DBNull.Value || myData[11] == null) myData[11] = (short)-1;
                        if (myData[12] == DBNull.Value || myData[12] == null) myData[12] = (short)-1;
                        if (myData[13] == DBNull.Value || myData[13] == null) myData[13] = (short)-1;

                        // A blank start becomes the same -1 marker, so the conversion step below
                        // only has to test for -1.
                        for (int data = 7; data < 14; data++) {
                           if (myData[data].ToString().Trim() == "") {
                              myData[data] = (short)-1;
                           }
                        }

                        // Only real start times are converted to minutes; days marked -1 keep a
                        // null start in cas.
                        if (myData[7] != null && myData[7].ToString().Trim() != "-1")
                           cas[0] = (short)Cas_na_min.Get((string)myData[7]);
                        if (myData[8] != null && myData[8].ToString().Trim() != "-1")
                           cas[1] = (short)Cas_na_min.Get((string)myData[8]);
                        if (myData[9] != null && myData[9].ToString().Trim() != "-1")
                           cas[2] = (short)Cas_na_min.Get((string)myData[9]);
                        if (myData[10] != null && myData[10].ToString().Trim() != "-1")
                           cas[3] = (short)Cas_na_min.Get((string)myData[10]);
                        if (myData[11] != null && myData[11].ToString().Trim() != "-1")
                           cas[4] = (short)Cas_na_min.Get((string)myData[11]);
                        if (myData[12] != null && myData[12].ToString().Trim() != "-1")
                           cas[5] = (short)Cas_na_min.Get((string)myData[12]);
                        if (myData[13] != null && myData[13].ToString().Trim() != "-1")
                           cas[6] = (short)Cas_na_min.Get((string)myData[13]);

                        Int16 i;

                        // dec is the total weekly hours, which the Fond scaling at the end of this
                        // branch compares against.
                        dec = 0;
                        for (i = 0; i < 7; i++) {
                           dec = dec + hod[i];
                        }

                        // DayOfWeek counts Sunday as 0 through Saturday as 6. Subtracting one and
                        // wrapping -1 to 6 maps Monday to 0 and Sunday to 6, matching the po to ne
                        // column order. For example, a month starting on a Sunday gives 0 - 1 =
                        // -1, which becomes 6.
                        i = (short)((int)dt1.DayOfWeek);
                        i--;
                        if (i < 0) {
                           i = 6;
                        }

                        DateTime dt;
                        // Only weekdays with positive hours produce entries. Counts stop at dt2,
                        // but the extra day up to dtD still gets a Ddny entry.
                        for (dt = dt1; dt <= dtD; dt = dt.AddDays(1)) {
                           if (hod[i] > 0) {
                              if (dt <= dt2) {
                                 ret.PracdnySvatky.Prhod += hod[i];
                                 ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac + 1);
                              }

                              StrDelkySmen delka = new StrDelkySmen();
                              delka.Datum = dt;
                              delka.Zacatek = cas[i];
                              delka.Delka = hod[i];
                              delka.Svatek = false;
                              delka.Smena = string.Empty;
                              delka.KalZacatek = null;
                              delka.Rozpis = null;
                              delka.Rozpadni(bPrislNocSm, dtD);
                              ret.PracdnySvatky.Ddny.Add(delka);
                           }

                           // Wraps the weekday index from Sunday back to Monday.
                           if (i == 6) {
                              i = -1;
                           }
                           i++;
                        }

                        // Recounts holidays from kalendar rows with svatek 'a' between the first
                        // day and dtD. Only holidays falling on a weekday with scheduled hours are
                        // counted.
                        if (ret.PracdnySvatky.Svat.GetValueOrDefault() > 0) {
                           ret.PracdnySvatky.Svat = 0;
                           s = "select datum from kalendar where (datum between " + SqlPrikaz.DateTimeToString(dt1) + " and " + SqlPrikaz.DateTimeToString(dtD) + ") and svatek = 'a'";
                           using (IDataReader rd2 = SqlPrikaz.ExecuteReader(s, null)) {
                              while (rd2.Read()) {
                                 DateTime svatek = (DateTime)GetNullOrData.GetDateTime(rd2, 0);
                                 i = (short)((int)svatek.DayOfWeek);
                                 i--;
                                 if (i < 0) {
                                    i = 6;
                                 }
                                 if (hod[i] > 0) {
                                    if (svatek <= dtD) {
                                       ret.PracdnySvatky.Svhod += hod[i];
                                       ret.PracdnySvatky.Svat = (short?)(ret.PracdnySvatky.Svat + 1);
                                    }
                                    // Marks only the first Ddny entry with the holiday's date. The
                                    // entry is copied out, changed and written back, so the change
                                    // holds even if StrDelkySmen is a value type.
                                    for (short j = (short)ret.PracdnySvatky.Ddny.Count, k = 0; k < j; k++) {
                                       if (ret.PracdnySvatky.Ddny[k].Datum == svatek) {
                                          StrDelkySmen pom = ret.PracdnySvatky.Ddny[k];
                                          pom.Svatek = true;
                                          ret.PracdnySvatky.Ddny[k] = pom;
                                          break;
                                       }
                                    }
                                 }
                              }
                              // Holiday days were already counted as working days in the walk
                              // above, so they are moved out of Prac and Prhod. For example, 22
                              // days and 176 h with one 8 h holiday become Prac 21, Prhod 168,
                              // Svat 1 and Svhod 8.
                              ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac - ret.PracdnySvatky.Svat);
                              ret.PracdnySvatky.Prhod -= ret.PracdnySvatky.Svhod;
                              rd2.Close();
                           }
                        }
                        ret.Cdny = ret.PracdnySvatky.Prac + ret.PracdnySvatky.Svat;
                        ret.Fond = ret.PracdnySvatky.Prhod + ret.PracdnySvatky.Svhod;

                        // Scales Fond when five times aZakUvazek differs from the weekly total.
                        // For example, aZakUvazek 8 gives 40; with dec 37.5, a Fond of 150 becomes
                        // 150 * 40 / 37.5 = 160. A weekly total of 0 with a non-zero aZakUvazek
                        // divides by zero and throws, and a null aZakUvazek makes Fond null.
                        if (denFondControl * aZakUvazek != dec) {
                           ret.Fond = ret.Fond * (denFondControl * aZakUvazek / dec);
                        }
                     } else {
                        // No tyd_rozvrhy row for the schedule number throws.
                        ret.PracdnySvatky.ChText = "Pro kalendář 5 neexistuje číslo rozvrhu: ";
                        ret.PracdnySvatky.ChHodn = aSmena.ToString();
                        throw new PracdnySvatkyException(ret.PracdnySvatky.ChText + ret.PracdnySvatky.ChHodn);
                     }
                     rd.Close();
                  }
                  break;

               // Computes the same way as type 1: counts from aMesice, _vyphod, and Ddny.Get with
               // the flag set to true.
               case 6:

                  ret.PracdnySvatky.Prac = aMesice.DnyPrac;
                  ret.PracdnySvatky.Svat = aMesice.Svatky;

                  _vyphod(aZakUvazek, aHodUvazek, ref ret);

                  DateTime PotPopdt1;
                  DateTime PotPopdt2;
                  PotPopdt1 = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic, 1);
                  PotPopdt2 = PotPopdt1.AddDays(aMesice.DnyCelkem.Value - 1);

                  Ddny.Get(PotPopdt1, PotPopdt2, aHodUvazek, true, out List<StrDelkySmen> PotPopdelkySmen);
                  ret.PracdnySvatky.Ddny = PotPopdelkySmen;
                  break;

               // Cyclic schedule: cykl_rozvrhy gives the cycle, its start date datOd and a svatky
               // column, and dny_cyklu gives the hours and start of each cycle day. Each date of
               // the month is then mapped to a cycle position.
               case 7:

                  DateTime aktDatum = new DateTime(1900, 1, 1);
                  List<decimal?> hodinovkyPom = new List<decimal?>();
                  int svatekV = 0;

                  DateTime poc = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, 1);

                  List<short?> cyklusDny = new List<short?>();

                  // When "gen_svat_vikend" is empty it counts as "n". Only "a" lets the schedule's
                  // svatky column switch on general holiday detection.
                  string nGSvVik = Parametr_cti.Get("gen_svat_vikend", Globals.AktObdobi);
                  nGSvVik = string.IsNullOrEmpty(nGSvVik) ? "n" : nGSvVik.Trim();

                  s = "select cykl_rozvrhy.cyklus, dat_od, svatky  from cykl_rozvrhy, cykly " +
                      "where cykl_rozvrhy.cyklus = cykly.cyklus and cis_roz = " + aSmena.ToString();
                  using (IDataReader rd = SqlPrikaz.ExecuteReader(s, null)) {
                     if (rd.Read()) {
                        short NChCyklu = GetNullOrData.GetInt16(rd, 0, 0);
                        DateTime datOd = (DateTime)GetNullOrData.GetDateTime(rd, 1);
                        string potlacGS = "n";
                        if (nGSvVik == "a") {
                           potlacGS = GetNullOrData.GetString(rd, 2, true);
                        }


                        // Both lists are used from index 1 and are preset with 0 hours and a -1
                        // start for 730 slots.
                        for (short i = 0; i < 730; i++) {
                           hodinovkyPom.Add(0);
                           cyklusDny.Add((short)-1);
                        }

                        int NpocetDnuVCyklu = 0;
                        int specDen = 0;
                        short i1 = 1;

                        // Rows are stored in den order starting at slot 1. The hour slot stops
                        // advancing at 730, so any further rows overwrite that slot.
                        s = "select hodiny, den, zac from dny_cyklu where cyklus = " + NChCyklu + " order by den";
                        using (IDataReader rd2 = SqlPrikaz.ExecuteReader(s, null)) {
                           while (rd2.Read()) {
                              hodinovkyPom[i1] = GetNullOrData.GetDecimal(rd2, 0);
                              ret.Cdny = GetNullOrData.GetInt16(rd2, 1);
                              string zacatek = GetNullOrData.GetString(rd2, 2).SafeTrim();
                              NpocetDnuVCyklu++;
                              if (i1 < 730) {
                                 i1++;
                              }
                              if (!string.IsNullOrEmpty(zacatek)) {
                                 cyklusDny[NpocetDnuVCyklu] = (short)Cas_na_min.Get(zacatek);
                              }
                           }
                           rd2.Close();
                        }

                        // Gives the 1-based cycle position of the month's first day. C# % keeps
                        // the sign of the dividend, so a negative offset is shifted by the cycle
                        // length. For a 4-day cycle, an offset of 9 gives 9 % 4 = 1, position 2;
                        // an offset of -2 gives -2 + 4 + 1 = 3.
                        specDen = (int)(F_DateTime.DaysAfter(datOd, poc) % NpocetDnuVCyklu);
                        if (specDen >= 0) {
                           specDen++;
                        } else {
                           specDen = specDen + NpocetDnuVCyklu + 1;
                        }
                        i1 = (short)specDen;

                        DateTime poMesDt1 = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, 1);
                        DateTime pom = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, (int)aMesice.DnyCelkem.Value);
                        // osetrit prisl noci smeny
                        dtD = pom;
                        if (bPrislNocSm) {
                           dtD = dtD.AddDays(1);
                        }

                        // Days before datOd are skipped but still advance the cycle position, so
                        // the position stays aligned with the calendar.
                        for (DateTime i = poMesDt1; i <= dtD; i = i.AddDays(1)) {
                           if (i >= datOd) {
                              // aktDatum is the last day that passed this test and starts at
                              // 1900-01-01, so the first working day always passes. The extra day
                              // after the month end also passes when the previous counted day lies
                              // within the month.
                              if (hodinovkyPom[i1].GetValueOrDefault() > 0 && aktDatum <= pom) {
                                 ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac + 1);
                                 ret.PracdnySvatky.Prhod = ret.PracdnySvatky.Prhod + hodinovkyPom[i1];
                                 aktDatum = i;
                                 svatekV = 0;

                                 // Looks up a cykl_svatky row for each counted day. A match moves
                                 // that day's count and hours from Prac and Prhod to Svat and
                                 // Svhod.
                                 s = "select count(*) from cykl_svatky where cis_roz = " + aSmena.ToString() +
                                        " and svatek =" + SqlPrikaz.DateTimeToString(aktDatum);
                                 object o = SqlPrikaz.ExecuteScalar(s);
                                 svatekV = o == DBNull.Value ? 0 : Convert.ToInt32(o);

                                 if (svatekV > 0) {
                                    ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac - 1);
                                    ret.PracdnySvatky.Prhod = ret.PracdnySvatky.Prhod - hodinovkyPom[i1];
                                    ret.PracdnySvatky.Svat = (short?)(ret.PracdnySvatky.Svat + 1);
                                    ret.PracdnySvatky.Svhod = ret.PracdnySvatky.Svhod + hodinovkyPom[i1];
                                 } else if (potlacGS == "a" && PlanovaciKalendar.IsSvatekVcetneVikendoveho(aktDatum)) {
                                    ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac - 1);
                                    ret.PracdnySvatky.Prhod = ret.PracdnySvatky.Prhod - hodinovkyPom[i1];
                                    ret.PracdnySvatky.Svat = (short?)(ret.PracdnySvatky.Svat + 1);
                                    ret.PracdnySvatky.Svhod = ret.PracdnySvatky.Svhod + hodinovkyPom[i1];
                                    svatekV = 1;
                                 }
                              }
                              if (hodinovkyPom[i1] > 0) {
                                 StrDelkySmen delka = new StrDelkySmen();
                                 delka.Datum = aktDatum;
                                 delka.Zacatek = cyklusDny[(int)i1];
                                 delka.Delka = hodinovkyPom[i1];
                                 delka.Svatek = svatekV > 0 ? true : false;
                                 delka.Smena = string.Empty;
                                 delka.KalZacatek = null;
                                 delka.Rozpis = null;
                                 delka.Rozpadni(bPrislNocSm, dtD);
                                 if (bPrislNocSm) {
                                    // A shift whose computed start falls after the month end is
                                    // kept out of Ddny, and the day counted for it above is
                                    // reversed. The break then ends the walk.
                                    if (delka.PocatekKonec.Interval.Start.Date > pom) {
                                       if (delka.Svatek) {
                                          ret.PracdnySvatky.Svat = (short?)(ret.PracdnySvatky.Svat - 1);
                                          ret.PracdnySvatky.Svhod = ret.PracdnySvatky.Svhod - delka.Delka;
                                          break;
                                       } else {
                                          ret.PracdnySvatky.Prac = (short?)(ret.PracdnySvatky.Prac - 1);
                                          ret.PracdnySvatky.Prhod = ret.PracdnySvatky.Prhod - delka.Delka;
                                          break;
                                       }
                                    } else {
                                       ret.PracdnySvatky.Ddny.Add(delka);
                                    }
                                 } else {
                                    ret.PracdnySvatky.Ddny.Add(delka);
                                 }
                              }
                           }
                           // Wraps the cycle position from the last cycle day back to 1.
                           if (i1 == NpocetDnuVCyklu) {
                              i1 = 1;
                           } else {
                              i1++;
                           }
                        }
                        ret.Cdny = ret.PracdnySvatky.Prac + ret.PracdnySvatky.Svat;
                        ret.Fond = ret.PracdnySvatky.Prhod + ret.PracdnySvatky.Svhod;
                     } else {
                        ret.PracdnySvatky.ChText = "Číslo rozvrhu neexistuje: ";
                        ret.PracdnySvatky.ChHodn = aSmena.ToString();
                        throw new PracdnySvatkyException(ret.PracdnySvatky.ChText + ret.PracdnySvatky.ChHodn);
                     }
                     rd.Close();
                  }
                  break;

               // Individual calendars: reads day rows for the schedule and calendar type through a
               // parameterised query covering the month plus the optional extra day. Only rows
               // with positive hours are used.
               case 8:
               case 9:

                  decimal? hoursInTheDay = 0;
                  short? transition;
                  DateTime myDate = new DateTime((int)aMesice.Rok.Value, (int)aMesice.Mesic.Value, 1);
                  DateTime posledniDen = myDate.PosledniDen();
                  dtD = posledniDen;
                  // osetrit prisl noci smeny
                  if (bPrislNocSm) {
                     dtD = posledniDen.AddDays(1);
                  }

                  s = @"select pocet_hodin, zac_sm, kal_den, smena, svatky from indiv_kal_dny, indiv_kal 
                           where indiv_kal.typ = @typ_kal and indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu 
                           and indiv_kal.cis_rozvrhu = @smena
                           and indiv_kal_dny.kal_den >= @d_od and indiv_kal_dny.kal_den <= @d_do";
                  ParametryPrikazu param = new ParametryPrikazu() {
                     new VelmeZo("typ_kal", DbType.Int16, aTypKal),
                     new VelmeZo("smena", DbType.Int16, aSmena),
                     new VelmeZo("d_od", DbType.Date, myDate),
                     new VelmeZo("d_do", DbType.Date, dtD)
                  };
                  using (IDataReader rd = SqlPrikaz.ExecuteReader(s, ref param)) {
                     while (rd.Read()) {
                        hoursInTheDay = GetNullOrData.GetDecimal(rd, 0);
                        string zacSmena = GetNullOrData.GetString(rd, 1);
                        if (string.IsNullOrEmpty(zacSmena)) {
                           transition = default(short?);
                        } else {
                           transition = (short?)Cas_na_min.Get(zacSmena.Trim());
                        }
                        DateTime dt = (DateTime)GetNullOrData.GetDateTime(rd, 2);
                        string checkedFestival = GetNullOrData.GetString(rd, 4, "n").Trim();

                        if (hoursInTheDay.HasValue) {
                           if (hoursInTheDay > 0) {
                              StrPlanovaciKalendar fest = new StrPlanovaciKalendar();

                              // Only type 9 asks PlanovaciKalendar for holiday info, either always
                              // ("a") or only for rows whose svatky column is "a" when
                              // "Kalendar9svatek" is "p". Otherwise fest keeps its freshly
                              // constructed state.
                              if (aTypKal == 9) {
                                 if (Parametry.ParametrCti("Kalendar9svatek") == "a" ||
                                      (checkedFestival == "a" && Parametry.ParametrCti("Kalendar9svatek") == "p")) {
                                    fest = PlanovaciKalendar.GetDenInfo(dt);
                                 }
                              }
                              // Days after the month end are not counted but are still added to
                              // Ddny below.
                              if (dt <= posledniDen) {
                                 if (fest.Svatek) {
                                    ret.PracdnySvatky.Svat++;
                                    ret.PracdnySvatky.Svhod += hoursInTheDay;
                                 } else {
                                    ret.PracdnySvatky.Prac++;
                                    ret.PracdnySvatky.Prhod += hoursInTheDay;
                                 }
                              }

                              StrDelkySmen delka = new StrDelkySmen();

                              delka.Datum = dt;
                              delka.KalZacatek = null;
                              delka.Zacatek = (short?)transition;
                              delka.Delka = hoursInTheDay;
                              delka.Svatek = fest.Svatek;
                              delka.Smena = GetNullOrData.GetString(rd, 3).SafeTrim();
                              delka.Rozpadni(bPrislNocSm, dtD);
                              ret.PracdnySvatky.Ddny.Add(delka);
                           }
                        }
                     }
                     rd.Close();
                  }
                  // Totals come only from the counted days within the month.
                  ret.Cdny = ret.PracdnySvatky.Prac + ret.PracdnySvatky.Svat;
                  ret.Fond = ret.PracdnySvatky.Prhod + ret.PracdnySvatky.Svhod;
                  break;

               // Calendar types outside 1 to 9 throw with the type in the message.
               default:
                  ret.PracdnySvatky.ChText = "Chybné číslo kalendáře: ";
                  ret.PracdnySvatky.ChHodn = aTypKal.ToString();
                  throw new PracdnySvatkyException(ret.PracdnySvatky.ChText + (ret.PracdnySvatky.ChHodn == null ? " null" : ret.PracdnySvatky.ChHodn));

            }
         } else {
            ret.PracdnySvatky.ChText = "Chybné číslo kalendáře: ";
            ret.PracdnySvatky.ChHodn = aTypKal.ToString();
            throw new PracdnySvatkyException(ret.PracdnySvatky.ChText + (ret.PracdnySvatky.ChHodn == null ? " null" : ret.PracdnySvatky.ChHodn));
         }
         // Reached only when the chosen branch did not throw.
         return ret;
      }
   }

}
