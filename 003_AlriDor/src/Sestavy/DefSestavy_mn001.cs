/*
 * Lists absences in the category whose code-list entry has ind_abs '3' that overlap a date period,
 * only for employments with druh_pom '1', and optionally only for given absence codes. DataBind
 * validates the code list, runs one joined query and keeps the rows the current user may see
 * unless rights are switched off. It then writes names, with the cost-centre and absence-code
 * texts resolved through lookup lists. Retrieve packs its parameters into the RetrieveArgs fields
 * OAS1, OAB1, DatumOd and DatumDo.
 */
using AlriDor.Ciselniky;
using AlriDor.Security;
using AlriDor.Data;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Sestavy
{
    public class DefSestavy_mn001 : SestavaParent
    {
        /// <summary>
        /// vypnoutPrava set to true skips the row-level rights check for every row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string druh_mimoevstavu, DateTime obdobi_od, DateTime obdobi_do, bool vypnoutPrava)
        {
            var args = new RetrieveArgs();
            args.OAS1 = druh_mimoevstavu;
            args.OAB1 = vypnoutPrava;
            args.DatumOd = obdobi_od;
            args.DatumDo = obdobi_do;

            return Retrieve(args);
        }
        
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The code list is concatenated into the IN clause as text, so it is validated as
            // comma-separated numbers first.
            args.OAS1 = InputChecker.CislaOddelenaCarkou(args.OAS1, "seznam položek");

            // Overlap test: an absence is kept when it starts on or before the period end and ends
            // on or after the period start, or has no end. For example, period 1–31 Jan and
            // absence 20 Dec–5 Jan pass both conditions. Absences marked zpet_propl 's' are
            // excluded.
            string qr =
                "SELECT pracovnici.os_cislo, prijmeni, jmeno, titul, kmen_str, absence.kod, dat_od, dat_do, prac_pom.cislo_pom " +
                 " FROM pracovnici, absence, ciselnik, prac_pom" +
                 " WHERE absence.kod = ciselnik.kod" +
                 " AND pracovnici.os_cislo = absence.os_cislo" +
                 " AND ciselnik.ind_abs = '3'" +

                 " AND ( absence.zpet_propl <> 's' OR absence.zpet_propl is Null )"+
                 " AND absence.dat_od <= " + SqlPrikaz.DateTimeToString(args.DatumDo) +
                 " AND ( absence.dat_do >= " + SqlPrikaz.DateTimeToString(args.DatumOd) +
                 " OR absence.dat_do is NULL)"+
                 " AND prac_pom.os_cislo = absence.os_cislo" +
                 " AND absence.cislo_pom = prac_pom.cislo_pom" +
                 " AND prac_pom.druh_pom = '1'";

            // A null list means no code filter.
            if (args.OAS1 != null)
            {
                qr += " AND absence.kod IN (" + args.OAS1 + ")";
            }

            var rp = Globals.RadkovePrava;
            using (IDataReader rd = SqlPrikaz.ExecuteReader(qr))
            {
                while (rd.Read())
                {
                    // Reader ordinals follow the select list: 0 os_cislo, 4 kmen_str, 5 kod, 8
                    // cislo_pom.
                    var  osCislo = (decimal)GetNullOrData.GetDecimal(rd, 0);
                    var  cislo_pom = (short)GetNullOrData.GetInt16(rd, 8);
                    var kmen_str = GetNullOrData.GetString(rd, 4);

                    // Rights are checked with employee, employment and cost centre before the row
                    // is added, so refused rows never enter Table.
                    if (args.OAB1 || rp.Pravo(osCislo, cislo_pom, kmen_str))
                    {
                        DataRow row = Table.Rows.Add();
                        row["os_cislo"]   = osCislo;
                        row["prijmeni"]   = GetNullOrData.GetDbString(rd, 1);
                        row["jmeno"]      = GetNullOrData.GetDbString(rd, 2);
                        row["titul"]      = GetNullOrData.GetDbString(rd, 3);
                        // A null cost centre leaves the cell DBNull; otherwise it shows the full
                        // centre name.
                        if (kmen_str != null)
                            row["kmen_str"] = CisStredisko.CelyNazev(kmen_str);

                        // A null code reads as 0 and leaves the kod cell empty; other codes become
                        // number-and-name text from CisMzdPol.
                        var kod = GetNullOrData.GetInt16(rd, 5, (short)0);
                        if (kod != 0)
                            row["kod"] = CisMzdPol.CisloNazev(kod);

                        row["dat_od"]     = GetNullOrData.GetDbDateTime(rd, 6);
                        row["dat_do"]     = GetNullOrData.GetDbDateTime(rd, 7);
                        row["cislo_pom"]  = cislo_pom;
                    }
                }

                rd.Close();
            }

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
                       {
                           {"os_cislo", typeof (decimal)}, 
                           {"prijmeni", typeof (string)}, 
                           {"jmeno", typeof (string)}, 
                           {"titul", typeof (string)},
                           {"kmen_str", typeof(string)},
                           {"kod", typeof(string)},
                           {"dat_od", typeof (DateTime)},
                           {"dat_do", typeof (DateTime)},
                           {"cislo_pom", typeof (short)}
                       };
        }
    }
}
