/*
 * Loads the time-transfer rows of one employee, employment and period from prtl_prescasy, filtered
 * by a comma-separated list of markers, then offsets positive lengths against negative ones.
 * Retrieve and Konsolidace rely on the values given to the four-argument constructor, and
 * RetrieveSkonsolidaci chains the two. Konsolidace changes the Delka of the passed items in place
 * and returns a new list without the zeroed rows.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka.D4 {
    public class Prtl_prescasyD4 {

        private decimal OsCislo { get; set; }
        private Int16 CisloPom { get; set; }
        private DateTime Obdobi { get; set; }
        private string Prizn { get; set; }

        public Prtl_prescasyD4(decimal os_cislo, Int16 cislo_pom, DateTime obd, string prizn) {
            this.OsCislo = os_cislo;
            this.CisloPom = cislo_pom;
            this.Obdobi = obd;
            this.Prizn = prizn;
        }
        public Prtl_prescasyD4() {}

        /// <summary>
        /// Stáhne nekonsolidované přesuny času za období pro zadané příznaky
        /// </summary>
        public List<PrtlPrescasyD4Res> Retrieve() {
            List<PrtlPrescasyD4Res> pr = new List<PrtlPrescasyD4Res>();

            ParametryPrikazu pp = new ParametryPrikazu() {
                new VelmeZo("os_cislo", DbType.Decimal, OsCislo),
                new VelmeZo("cislo_pom", DbType.Int16, CisloPom),
                new VelmeZo("obdobi", DbType.Date, Obdobi),
                new VelmeZo("co", DbType.String, Prizn)
            };

            // Each comma-separated marker, stripped of spaces and single quotes, becomes its own
            // parameter @co0, @co1 and so on for the IN list, so "'1', '2'" yields @co0='1' and
            // @co1='2'; a null or empty Prizn leaves the IN list empty.
            List<string> co_params = new List<string>();
            string[] co_hodnoty = (Prizn ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for(int ii = 0; ii < co_hodnoty.Length; ii++) {
                string hodnota = co_hodnoty[ii].Trim().Trim('\'').Trim();
                string nazev = "co" + ii.ToString();
                co_params.Add("@" + nazev);
                pp.Add(new VelmeZo(nazev, DbType.String, hodnota));
            }

            string sql = $@"
                SELECT delka, prac_str, datum, co, obdobi
                FROM prtl_prescasy {DbPlatforma.NoLockUse}
                WHERE os_cislo=@os_cislo and cislo_pom=@cislo_pom 
                    AND obdobi=@obdobi
                    AND co in ({string.Join(", ", co_params)})
                ORDER BY datum, prac_str ";

            // Rows arrive ordered by datum and prac_str, and that order decides which rows
            // Konsolidace consumes first.
            using(IDataReader dr = SqlPrikaz.ExecuteReader(sql, pp)) {
                while(dr.Read()) {
                    int delka = Convert.ToInt32(decimal.Round(dr.GetInt32(0,0), 0));
                    string prac_str = dr.GetString(1, true);
                    DateTime datum = dr.GetDateTime(2, new DateTime());
                    Int16 co = dr.GetInt16(3, 0);
                    // A null period becomes DateTime.MinValue.
                    DateTime obd = GetNullOrData.GetDateTime(dr, 4) ?? DateTime.MinValue;

                    pr.Add(new PrtlPrescasyD4Res() { Delka = delka, PracStr = prac_str, Datum = datum, Co = co, Obdobi = obd });
                }
            }
            return pr;
        }

        /// <summary>
        /// Konsoliduje přesuny času proti sobě
        /// </summary>
        public List<PrtlPrescasyD4Res> Konsolidace(List<PrtlPrescasyD4Res> pr) {
            // kc is the total of the non-negative lengths and ko the total of the negative ones;
            // the sign of their sum decides which side survives.
            int kc = pr.Where(x => x.Delka >= 0).Sum(x => x.Delka);
            int ko = pr.Where(x => x.Delka < 0).Sum(x => x.Delka);
            DateTime aktObdobi = this.Obdobi;

            // A positive balance keeps only the positive rows and takes the negative total out of
            // them, first from rows in the month of Obdobi, then from all rows in list order.
            // Example: +120 this month, +60 earlier and -150 give 120 dropping to 0 with -30 left,
            // then the +60 becomes +30.
            if((kc + ko) > 0) {
                int castka_k_zmene = ko;
                pr = pr.Where(aa => aa.Delka > 0).ToList();

                foreach(PrtlPrescasyD4Res vv in pr.Where(x => x.Datum.Month == aktObdobi.Month && x.Datum.Year == aktObdobi.Year).ToList()) {
                    if(vv.Delka >= Math.Abs(castka_k_zmene)) {
                        vv.Delka += castka_k_zmene;
                        castka_k_zmene = 0;
                    }
                    else {
                        castka_k_zmene += vv.Delka;
                        vv.Delka = 0;
                    }
                    if(castka_k_zmene == 0)
                        break;
                }
                // Rows already zeroed by the first pass fall into the else branch and add nothing.
                if(castka_k_zmene != 0) {
                    foreach(PrtlPrescasyD4Res vv in pr) {
                        if(vv.Delka >= Math.Abs(castka_k_zmene)) {
                            vv.Delka += castka_k_zmene;
                            castka_k_zmene = 0;
                        }
                        else {
                            castka_k_zmene += vv.Delka;
                            vv.Delka = 0;
                        }
                        if(castka_k_zmene == 0)
                            break;
                    }
                }
            }
            else {
                // A zero or negative balance keeps only the negative rows and uses the positive
                // total to shrink them in order. Example: -90, -40 and +100 give -90 going to 0
                // with 10 left, then the -40 becomes -30. With +50 and -50, the single row reaches
                // 0 and the result is empty.
                int castka_k_zmene = kc;
                pr = pr.Where(aa => aa.Delka < 0).ToList();
                foreach(PrtlPrescasyD4Res vv in pr) {
                    if(Math.Abs(vv.Delka) >= castka_k_zmene) {
                        vv.Delka += castka_k_zmene;
                        castka_k_zmene = 0;
                    }
                    else {
                        castka_k_zmene += vv.Delka;
                        vv.Delka = 0;
                    }
                    if(castka_k_zmene == 0)
                        break;
                }
            }
            // Drops the rows that were fully offset to zero.
            pr = pr.Where(aa => aa.Delka != 0).ToList();
            return pr;
        }

        /// <summary>
        /// Stáhne přesuny času za období a zkonsoliduje je
        /// </summary>
        public List<PrtlPrescasyD4Res> RetrieveSkonsolidaci() {
            List<PrtlPrescasyD4Res> pr = this.Retrieve();
            return this.Konsolidace(pr);
        }
    }
}
