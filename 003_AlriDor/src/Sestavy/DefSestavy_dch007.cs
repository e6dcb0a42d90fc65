/*
 * For one period, lists each employment relation from Dch_Uzaverka.PomeryProUzaverku that passes
 * the row-rights check and whose home or work středisko is in the chosen list. Each listed
 * relation gets three flags from GetSumaci: any non-empty chyba, varovani or varovani2. Periods
 * before Globals.AktObdobi are read from the archive tables filtered by datum. Rows are collected
 * in Table and returned as a sorted copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Prava;
using AlriDor.Ciselniky;

namespace AlriDor.Sestavy
{
    [AuthorAttribute("PH", "2014-09-08")]
    [DataObject]
    public class DefSestavy_dch007 : SestavaParent
    {
        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, string stred, string co)
        {
            var args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.KmenStr = stred;
            // co decides which středisko is tested against the list: "prac_str" means the work
            // středisko, anything else the home (kmen) one.
            args.OAS0 = co;
            return this.Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            if (string.IsNullOrEmpty(args.KmenStr))
            {
                // An empty selection returns a new table with no columns, not this.Table.
                return new DataTable();
            }

            // Items are split but not trimmed and are compared with the value wrapped in single
            // quotes, so the list must look like "'100','200'"; with a space after the comma, the
            // second item never matches.
            List<string> lstKmenStr = args.KmenStr.Split(',').ToList();




            string tabPrac = "prac_pom";
            string tabOsd = "pracovnici";

            if (args.DatumOd < Globals.AktObdobi)
            {
                tabOsd = "prac_zal";
                tabPrac = "pom_zal";
            }

            string prijmeni = "";
            string jmeno = "";
            string prac = "";
            string kmen = "";

            // One dataset is passed by ref to every GetSumaci call in the loop.
            TDataSet ds = new TDataSet();

            DateTime do_date = args.DatumOd.PosledniDenMinuta();

            foreach (AlriDor.Funkce.OSC_POMER item in AlriDor.Dochazka.Dch_Uzaverka.PomeryProUzaverku(null, args.DatumOd))
            {
                if (Globals.RadkovePrava.OsCislo(item.Os_cislo))
                {
                    bool findProblem = false;
                    string osdsql = $"select A.jmeno, A.prijmeni, A.kmen_str, B.prac_str, A.os_cislo  from {tabOsd} A, {tabPrac} B  where A.os_cislo=B.os_cislo  and A.os_cislo={AlriDor.Data.SqlPrikaz.ValueToString(item.Os_cislo)} and B.cislo_pom={AlriDor.Data.SqlPrikaz.ValueToString(item.Cislo_pom)}";
                    if (args.DatumOd < Globals.AktObdobi)
                    {
                        // Archive tables hold one row per period, so past periods also need the
                        // datum condition.
                        osdsql += $" and B.datum={AlriDor.Data.SqlPrikaz.ValueToString(args.DatumOd)}";
                    }
                    using (IDataReader rdOsd = AlriDor.Data.SqlPrikaz.ExecuteReader(osdsql))
                    {
                        if (rdOsd.Read())
                        {
                            // Read by ordinal, following the select order: 0 jmeno, 1 prijmeni, 2
                            // kmen_str, 3 prac_str, 4 os_cislo.
                            decimal os_cislo = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(rdOsd, 4);
                            jmeno = AlriDor.Data.GetNullOrData.GetString(rdOsd, 0).Trim();
                            prijmeni = AlriDor.Data.GetNullOrData.GetString(rdOsd, 1).Trim();
                            kmen = AlriDor.Data.GetNullOrData.GetString(rdOsd, 2).Trim();
                            prac = AlriDor.Data.GetNullOrData.GetString(rdOsd, 3).Trim();
                            rdOsd.Close();
                            if (args.OAS0 == "prac_str")
                            {
                                if (!lstKmenStr.Contains("'" + prac + "'"))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (!lstKmenStr.Contains("'" + kmen + "'"))
                                {
                                    continue;
                                }
                            }
                        }
                    }



                    TDataTable ProblemTable = AlriDor.Dochazka.Dochazka.GetSumaci(args.DatumOd, do_date, item.Os_cislo, item.Cislo_pom.Value, false, ref ds);
                    // Each flag is true when at least one row of the summary has the named column
                    // non-empty.
                    findProblem = ProblemTable.AsEnumerable().Count(aa => !string.IsNullOrEmpty(aa.Field<string>("chyba"))) > 0;
                    bool findProblemPM = ProblemTable.AsEnumerable().Count(aa => !string.IsNullOrEmpty(aa.Field<string>("varovani"))) > 0;
                    bool findProblemFondAbsence = ProblemTable.AsEnumerable().Count(aa => !string.IsNullOrEmpty(aa.Field<string>("varovani2"))) > 0;


                    DataRow newRow = this.Table.Rows.Add();

                    newRow["os_cislo"] = item.Os_cislo;
                    newRow["cislo_pom"] = item.Cislo_pom;
                    newRow["prijmeni"] = prijmeni;
                    newRow["jmeno"] = jmeno;
                    newRow["kmen_str"] = kmen;
                    newRow["prac_str"] = prac;

                    newRow["parovani"] = findProblem;
                    newRow["dvacet_hodin"] = findProblemPM;
                    newRow["abs_prac_fond"] = findProblemFondAbsence;

                }
            }
            this.Table.DefaultView.Sort = "os_cislo, cislo_pom";
            // Returns a new table in os_cislo, cislo_pom order; this.Table itself keeps the
            // insertion order.
            return this.Table.DefaultView.ToTable();

        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(int) },
                { "jmeno", typeof(string) },
                { "prijmeni", typeof(string) },
                { "prac_str", typeof(string) },
                { "kmen_str", typeof(string) },
                { "parovani", typeof(bool) },
                { "dvacet_hodin", typeof(bool) },
                { "abs_prac_fond", typeof(bool) }
            };
        }
    }
}
