/*
 * Builds a bulk-absence list for employees of the given centres over a date range, and can write
 * that absence into attendance records. Retrieve returns nothing unless both dates are set. It
 * gathers candidates through _retrieveSeznam and, only when asked to save, passes the same list to
 * _ulozit. _retrieveSeznam reads the employments valid in the range and drops those with days
 * reported by Dny_Mimo or no row right. It computes each one's working days and records overlaps,
 * vacation overdraw and partial employment in chyba. _ulozit skips flagged rows, replaces each
 * working day's records with an arrival and a departure, then recalculates the affected months.
 */
using ExpressionEvaluator;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlriDor.Sestavy
{
    public class DefSestavyHromAbs
    {
        /// <summary>
        /// One candidate employment: identity and contract data from the query, flags that exclude
        /// it from saving, the shift start used when a day has none, the computed working days in
        /// pr, and the accumulated warning text in chyba.
        /// </summary>
        public class str_ha
        {
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public string prac_str { get; set; }
            public short? pr_kat { get; set; }
            public string druh_pom { get; set; }
            public string prac_misto { get; set; }
            public DateTime datum_nastupu { get; set; }
            public DateTime? zk_doba { get; set; }
            public DateTime? datum_ukonc { get; set; }
            public string zamestnanec { get; set; }
            public short typ_kal { get; set; }
            public short? smena { get; set; }
            public decimal zak_uvazek { get; set; }
            public decimal hod_uvazek { get; set; }
            public bool prekryv_dochazka { get; set; }
            public bool prekryv_pozadavky { get; set; }
            public bool mimo_pomer { get; set; }
            public int model_pd { get; set; }
            public TimeSpan zacatek_sm { get; set; }
            public StrPracdnySvatky pr { get; set; }
            public string chyba { get; set; }
        }


        /// <summary>
        /// str holds the centre codes, matched against p.prac_str when co is "prac_str" and against
        /// z.kmen_str otherwise; ukladat decides whether the list is also written to attendance
        /// under code dch_kod.
        /// </summary>
        public List<str_ha> Retrieve(List<string> str, DateTime? datum_od, DateTime? datum_do, int dch_kod, bool ukladat, string co)
        {
            if (datum_od == null || datum_do == null)
                return new List<str_ha>();

            ParametryDochazky par = new ParametryDochazky();
            // The vacation balance is checked only for a nonzero code that the attendance
            // parameters recognise as a vacation code.
            bool dovol = (par.IsKodDovol(dch_kod) && dch_kod != 0);

            List<str_ha> data=_retrieveSeznam(str, datum_od.Value, datum_do.Value, dovol, co);

            if (ukladat)
                _ulozit(ref data, datum_od.Value, datum_do.Value, dch_kod);

            return data;
            
        }

        private void _ulozit(ref List<str_ha> data, DateTime datum_od, DateTime datum_do, int dch_kod)
        {
            // Truncating to midnight makes the day loop and the comparison with each day's Datum
            // work on whole dates.
            datum_od=datum_od.Date;
            datum_do = datum_do.Date;
            int kod_odchod = Globals.DchKody.KodOdchod;
            // Both ends are reduced with PrvniDen, and the loop below adds one month at a time
            // from obdobi_od to obdobi_do, recalculating each month it reaches.
            DateTime obdobi_od = datum_od.PrvniDen();
            DateTime obdobi_do = datum_do.PrvniDen();
             // Employments with an attendance overlap, a request overlap or days outside the
             // employment are never written; rows whose chyba holds only a vacation overdraw still
             // are.
             var x1 = data.Where(aa => !aa.prekryv_pozadavky && !aa.prekryv_dochazka && !aa.mimo_pomer).ToList();

             x1.ForEach(aa =>
             {
                 bool b_uzaver = false;

                 for (DateTime den = datum_od; den <= datum_do; den = den.AddDays(1))
                 {
                     // A day missing from the computed schedule becomes an empty entry, whose
                     // Delka fails the test below, so nothing is written for it.
                     Funkce.StrDelkySmen dny = aa.pr.Ddny.FirstOrDefault(bb => bb.Datum == den) ?? new StrDelkySmen();

                     // Only days with a positive length that are not holidays get records.
                     if (dny.Delka > 0 && !dny.Svatek)
                     {
                         // A missing or -1 start falls back to the shift start of the employment's
                         // model.
                         if (dny.Zacatek == null || dny.Zacatek == -1)
                             dny.Zacatek = (short)aa.zacatek_sm.TotalMinutes;

                         // Example: Zacatek 360 and Delka 8 give an arrival at 06:00 and a
                         // departure at 14:00 on that day.
                         DateTime zacatek=den.AddMinutes(dny.Zacatek.GetValueOrDefault());
                         DateTime konec=zacatek.AddHours((double)dny.Delka.Value);

                        // Before inserting, records of codes 115, 1152 and 2 for this employment
                        // on that calendar day are deleted, from midnight through the
                        // PosledniMinuta of the date.
                        SqlPrikaz.ExecuteNonQuery(string.Format("delete from dch_casy where os_cislo={0} and cislo_pom={1} and kod in(115, 1152, 2) ", aa.os_cislo, aa.cislo_pom) +
                            @" and cas between '"+AlriDor.Funkce.F_DateTime.DateTimeToString17(zacatek.Date) +
                            @"' and '"+AlriDor.Funkce.F_DateTime.DateTimeToString17(zacatek.Date.PosledniMinuta())+"'", true, null);

                         Dch_Casy.Str_Dch_Casy sc = new Dch_Casy.Str_Dch_Casy()
                         {
                             Os_cislo = aa.os_cislo,
                             Cislo_pom = aa.cislo_pom,
                             Kod = dch_kod,
                             Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(aa.os_cislo, aa.cislo_pom, den),
                             Cas = zacatek,
                             Operace = "r"
                         };

                         // The arrival carries the chosen absence code and the workplace valid on
                         // that day.
                         Dch_Casy.DbInsert(sc, true, true);

                         // The same object is reused for the departure; only the code, the
                         // workplace (cleared) and the time change.
                         sc.Kod = kod_odchod;
                         sc.Prac_str = null;
                         sc.Cas = konec;
                         Dch_Casy.DbInsert(sc, true, true);
                         
                         
                         // Marks that at least one day was written, which triggers the monthly
                         // recalculation.
                         b_uzaver = true;
                     }
                 }

                 // Employments with nothing written are not recalculated.
                 if (b_uzaver)
                 {
                     for (DateTime d = obdobi_od; d <= obdobi_do; d = d.AddMonths(1))
                     {
                         // Each month is reloaded, prepared, filled per day and has its
                         // intermediate results saved, in this sequence, so its summaries take in
                         // the new records.
                         DochazkaD4 d4 = new DochazkaD4(aa.os_cislo, aa.cislo_pom, d);
                         d4.LoadParametrsZamData(true, false);
                         d4.Prepare();
                         d4.DataPoDnechFill();
                         d4.GetAndSaveMeziVypocty();
                     }
                 }
             });

            
        }

        private List<str_ha> _retrieveSeznam(List<string> str, DateTime datum_od, DateTime datum_do, bool dovol, string co)
        {
            List<str_ha> result = new List<str_ha>();

            string table = "";

            // The doch_karta filter applies to the employment row pp when attendance is kept per
            // employment, and otherwise to the employee row z.
            if (ParametryDochazky.PO_POMERECH)
                table = "pp";
            else
                table = "z";

            // Models come from the current attendance period of the signed-in user; def_model and
            // its shift start serve employments that have no model of their own.
            List<Str_DchModelPd> li = CisDchModelyPd.DbSelect(Dch_Uzaverka.GetAktObdobi(Globals.OsCisloAktUser),null, false);
            int def_model = li.FirstOrDefault(aa => aa.def_model == 1).id;

            Str_DchModelPd prac = li.FirstOrDefault(aa => aa.def_model == 1);
            TimeSpan prac_zac_sm = TimeSpan.FromMinutes(prac.zac_smeny.GetValueOrDefault());


            // The model column is read from the employment row or the employee row, by the same
            // switch as table.
            string prac_model_pd = (ParametryDochazky.PO_POMERECH ? "p" : "z") + ".model_pd";

            Dovolena dov = new Dovolena();


            // Counts clean-timesheet entries of this employment inside the range that are not
            // linked to a request and whose code has identifier 521 in any of its three ident
            // columns; a nonzero count becomes prekryv_dochazka.
            string sql_cista_absence = @" (   select count(*) from v_dch_cisty_vykaz C " + DbPlatforma.NoLockUse +
                    @", dch_kody D " + DbPlatforma.NoLockUse +
                   @"       where C.kod=D.vyr_kod and C.os_cislo=p.os_cislo and C.cislo_pom=p.cislo_pom and C.datum between @datum_od and @datum_do
        and C.id_poz is null
        and (D.ident=521 or D.ident2=521 or D.ident3=521)
   ) ";

            // Counts workflow requests of type dovol or absence that are neither cancelled nor
            // archived and whose span overlaps the range, ignoring titles 115 and 1152; a nonzero
            // count becomes prekryv_pozadavky.
            string sql_wk_ab = @" (   select count(*) from workfl_body B " + DbPlatforma.NoLockUse +
                ", workfl_hl H "+ DbPlatforma.NoLockUse+ @"
       where B.id_poz = H.id_poz
       and H.os_cislo=p.os_cislo
       and H.cislo_pom=p.cislo_pom
       and (H.typ = 'dovol' OR H.typ='absence')
       and H.storno is null
       and (B.archiv is null or archiv <> 'a')
       and B.datum_od <= @datum_do
       and B.datum_do >= @datum_od
       and ((B.titul<>'115' and B.titul<>'1152') OR B.titul is null )
  ) ";

            // An employment for which dny.GetZam returns any entry is left out of the list
            // entirely.
            Dny_Mimo dny = new Dny_Mimo(datum_od, datum_do);
            RadkovePrava prava = Globals.RadkovePrava;


            // Columns 17 and 18 are the two counts and column 19 is the model; p supplies the
            // employment, pp (the same employment) the workplace, and z the name and home centre;
            // each employment must overlap the range.
            string sql1 = "SELECT z.os_cislo, p.cislo_pom, p.prac_str, p.prac_kateg, p.druh_pom_j, cis_druh_pom.vyznam, p.datum_nastupu, p.datum_ukonc, "+
                " p.zk_doba, z.prijmeni, z.jmeno, r.cis_pracmist, r.naz_pracmist, p.typ_kal, p.smena, p.hod_uvazek, p.zak_uvazek," + 
                sql_cista_absence +","+ sql_wk_ab 
                +","+ prac_model_pd +" FROM " + 
                " prac_pom p " + DbPlatforma.NoLockUse +
                " left outer join cis_druh_pom "+ DbPlatforma.NoLockUse + " on p.druh_pom_j=cis_druh_pom.uziv_druh, prac_pom pp " +
                " left outer join prac_mist r " + DbPlatforma.NoLockUse + " on pp.id_pracmist = r.id_pracmist, pracovnici z " +
                " WHERE p.os_cislo=z.os_cislo and pp.os_cislo=z.os_cislo "+
                " and pp.cislo_pom=p.cislo_pom " + 
                " and p.datum_nastupu <= @datum_do "+
                " and (p.datum_ukonc >= @datum_od OR p.datum_ukonc IS NULL) and "+
                (co=="prac_str" ? "p.prac_str" : "z.kmen_str") +
                " in(@str) " + DochazkaFunkce.Dch_vse_podminka(" and "+ table + ".doch_karta='a' ") + " ORDER BY z.os_cislo, p.cislo_pom";

            // The whole str list is bound as the single parameter used in IN(@str).
            ParametryPrikazu prms = new ParametryPrikazu() {
                new VelmeZoDatum("datum_od", datum_od),
                new VelmeZoDatum("datum_do", datum_do),
                new VelmeZo("str", System.Data.DbType.String, str)
            };

            using (var dr = SqlPrikaz.ExecuteReader(sql1, ref prms))
            {
                while (dr.Read())
                {
                    str_ha it = new str_ha();

                    it.os_cislo=GetNullOrData.GetDecimal(dr, 0, decimal.Zero);
                    it.cislo_pom=GetNullOrData.GetInt16(dr, 1, 0);

                    if (dny.GetZam(it.os_cislo, it.cislo_pom).Count <= 0)
                    {

                        it.prac_str = GetNullOrData.GetString(dr, 2, "").Trim();

                        // Rows the current user has no row right for are skipped.
                        if (prava.Pravo(it.os_cislo, it.cislo_pom, it.prac_str))
                        {

                            it.pr_kat = GetNullOrData.GetInt16(dr, 3);
                            

                            string u = GetNullOrData.GetString(dr, 4, "").Trim();
                            string d = GetNullOrData.GetString(dr, 5, "").Trim();

                            // druh_pom stays null when the type has no description, and otherwise
                            // joins u and d with " - ".
                            if (!string.IsNullOrEmpty(d))
                                it.druh_pom = u + " - " + d;

                            it.datum_nastupu = GetNullOrData.GetDateTime(dr, 6, default(DateTime));

                            it.datum_ukonc = GetNullOrData.GetDateTime(dr, 7);
                            it.zk_doba = GetNullOrData.GetDateTime(dr, 8);
                            it.zamestnanec = GetNullOrData.GetString(dr, 9, "").Trim() + " " + GetNullOrData.GetString(dr, 10, "").Trim();

                            string u1 = GetNullOrData.GetString(dr, 12, "").Trim();
                            // prac_misto is set only when the workplace has a name, as its number
                            // and name separated by a space.
                            if (!string.IsNullOrEmpty(u1))
                                it.prac_misto = GetNullOrData.GetString(dr, 11, "").Trim() + " " + u1;

                            it.typ_kal = GetNullOrData.GetInt16(dr, 13, 0);
                            it.smena = GetNullOrData.GetInt16(dr, 14);

                            it.hod_uvazek = GetNullOrData.GetDecimal(dr, 15, decimal.Zero);
                            it.zak_uvazek = GetNullOrData.GetDecimal(dr, 16, decimal.Zero);

                            it.prekryv_dochazka = GetNullOrData.GetInt32(dr, 17, 0) > 0;
                            it.prekryv_pozadavky = GetNullOrData.GetInt32(dr, 18, 0) > 0;

                            // An employment without its own model uses the default model and its
                            // shift start.
                            int? model = GetNullOrData.GetInt32(dr, 19);
                            if (model != null)
                            {
                                it.model_pd = model.Value;
                                it.zacatek_sm = TimeSpan.FromMinutes(li.FirstOrDefault(aa => aa.id == it.model_pd).zac_smeny.GetValueOrDefault());
                            }
                            else
                            {
                                it.model_pd = def_model;
                                it.zacatek_sm = prac_zac_sm;
                            }


                            // Working days, holidays and hours for the range come from the
                            // calendar type, shift and workload; _ulozit later walks its Ddny.
                            it.pr = new PracdnySvatky(datum_od, datum_do, it.typ_kal, it.smena, it.zak_uvazek, it.hod_uvazek).Get();

                            if (dovol)
                            {
                                dov.NastavCloveka(it.os_cislo, it.cislo_pom);

                                StrDovolena dovolena = dov.DovInfo(true);

                                // Example: a remaining balance of 16 against Prhod 24 gives
                                // "přečerpání dovolené o 8".
                                if (dovolena.Zustatek < it.pr.Prhod)
                                    it.chyba = String.Format("přečerpání dovolené o {0}", it.pr.Prhod - dovolena.Zustatek);
                            }

                            // Messages are joined with a comma, and the out-of-employment check
                            // runs only when there is no overlap.
                            if (it.prekryv_dochazka || it.prekryv_pozadavky)
                                it.chyba = (!String.IsNullOrEmpty(it.chyba) ? it.chyba + ", " : "") + "překryv nepřítomnosti";
                            else
                                if (it.datum_nastupu > datum_od || it.datum_ukonc < datum_do)
                                {
                                    // An employment starting after datum_od or ending before
                                    // datum_do sets mimo_pomer; a null end date makes the second
                                    // comparison false, so open-ended employment counts as
                                    // lasting.
                                    it.mimo_pomer = true;
                                    it.chyba = (!String.IsNullOrEmpty(it.chyba) ? it.chyba + ", " : "") + " mimo poměr ";
                                }

                            // Flagged rows are still returned, so the list shows them with their
                            // message.
                            result.Add(it);
                        }
                    }
                }
            }
            return result;
        }



    }
}
