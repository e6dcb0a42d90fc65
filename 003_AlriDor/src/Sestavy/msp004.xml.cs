/*
 * Builds a short payroll statistic for a date range. Entries from pichacky are summed per code,
 * with the code's meaning from ciselnik, optionally restricted to one center, one division or one
 * center group. The SQL groups per code and per employee contract so each row can be checked
 * against row rights in C#, and the permitted rows are then merged into one Table row per code.
 * When args.OAB1 is set, dalsi_sumacni_udaje appends starred summary rows for insurance and tax
 * bases, gross and net pay, pension contributions and head counts. The two public Retrieve
 * overloads only fill RetrieveArgs for data-bound callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Ciselniky;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Výkaz "Zkrácená mzdová statistika"
    /// </summary>
    [System.ComponentModel.DataObject]
    public class DefSestavy_msp004 : SestavaParent
    {
        public DefSestavy_msp004()
        {
            Nadpis = "Zkrácená mzdová statistika za období {od_do}";
        }

        /// <summary>
        /// Fills only the date range and the OAB1 flag from dalsi, leaving every filter empty, then
        /// passes args to Retrieve(RetrieveArgs).
        /// </summary>
        [System.ComponentModel.DataObjectMethod
            (System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime DatOd, DateTime DatDo, bool dalsi)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = DatOd;
            args.DatumDo = DatDo;
            args.OAB1 = dalsi;
            return Retrieve(args);
        }

        //str = str_prac pokud co= 's', 'divize' pokud co=d, 'skup_stred' pokud co ='k'
        [System.ComponentModel.DataObjectMethod
            (System.ComponentModel.DataObjectMethodType.Select)]
            public DataTable Retrieve(DateTime DatOd, DateTime DatDo, string str, string co)
        {
            // co picks the filter: "s" puts str into PracStr, while "d" and "k" parse str as a
            // division or group number. Any other co sets no filter, so the whole range is
            // reported. Convert.ToInt32 throws a FormatException for non-numeric text.
            RetrieveArgs args = new RetrieveArgs();

            args.DatumOd = DatOd;
            args.DatumDo = DatDo;

            if (co == "s")
            {
                args.PracStr = str;
            }
            else if (co == "d")
            { 
                args.Divize = Convert.ToInt32(str);
            }
            else if (co == "k")
            { 
                args.SkupStred = Convert.ToInt32(str);
            }
            return Retrieve(args);
        }


        [System.ComponentModel.DataObjectMethod
            (System.ComponentModel.DataObjectMethodType.Select)]
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // These column names must match the names declared in GetSloupce.
            const string columnKod = "kod";
            const string columnVyznam = "vyznam";
            const string columnPocet = "pocet";
            const string columnDny = "dny";
            const string columnHodiny = "hodiny";
            const string columnCastka = "castka";

            // PracStr passes through Security.InputChecker.Stredisko before it can reach the
            // query.
            args.PracStr = Security.InputChecker.Stredisko(args.PracStr, "args.Prac_str");
            string sqlStr = "";
            // Positions of os_cislo and cislo_pom in the select lists below. All four query
            // variants share the same select list, so these indexes hold for each of them.
            const int osCislo = 7;
            const int ceCislo = 8;

            DateTime ldOd = args.DatumOd;
            DateTime ldDo = args.DatumDo;
            ParametryPrikazu parametry = new ParametryPrikazu();

            //filtr na pras_str str nebo divize nebo skup_stred
            if (!string.IsNullOrEmpty(args.PracStr))
            {
                // Grouping by prac_str, os_cislo and cislo_pom as well as the code gives one row
                // per code and employee contract. This lets the loop below apply row rights before
                // merging by code. between makes both date bounds inclusive.
                sqlStr = @"select pichacky.kod, ciselnik.vyznam, count(*), sum(dny), sum(hodiny), sum(castka), pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               " from pichacky, ciselnik " +
                               " where pichacky.datum between " + SqlPrikaz.DateTimeToString(ldOd) +
                               " and " + SqlPrikaz.DateTimeToString(ldDo) +
                               " and pichacky.kod=ciselnik.kod " +
                               " and pichacky.prac_str=@prac_str " +
                               " group by pichacky.kod, ciselnik.vyznam, pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               "  order by pichacky.kod ";
                // Only this variant adds a named parameter; the others run with the empty
                // parameter collection.
                parametry.Add(new VelmeZo("prac_str", DbType.String, args.PracStr));
            }
            else if (args.Divize != null)
            {
                sqlStr = @"select pichacky.kod, ciselnik.vyznam, count(*), sum(dny), sum(hodiny), sum(castka), pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               " from pichacky, ciselnik, stred " +
                               " where pichacky.datum between " + SqlPrikaz.DateTimeToString(ldOd) +
                               " and " + SqlPrikaz.DateTimeToString(ldDo) +
                               " and pichacky.kod=ciselnik.kod " +
                               " and pichacky.prac_str=stred.str " +
                               " and stred.cis_divize=" + args.Divize.ToString() +
                               " group by pichacky.kod, ciselnik.vyznam, pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               "  order by pichacky.kod ";
             }
             else if (args.SkupStred != null)
             {
                sqlStr = @"select pichacky.kod, ciselnik.vyznam, count(*), sum(dny), sum(hodiny), sum(castka), pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               " from pichacky, ciselnik, stred " +
                               " where pichacky.datum between " + SqlPrikaz.DateTimeToString(ldOd) +
                               " and " + SqlPrikaz.DateTimeToString(ldDo) +
                               " and pichacky.kod=ciselnik.kod " +
                               " and pichacky.prac_str=stred.str " +
                               " and stred.skup_str=" + args.SkupStred.ToString() +
                               " group by pichacky.kod, ciselnik.vyznam, pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               "  order by pichacky.kod ";
             }
             else // nebyl vybrán ani jeden paramter
             {
                sqlStr = @"select pichacky.kod, ciselnik.vyznam, count(*), sum(dny), sum(hodiny), sum(castka), pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               " from pichacky, ciselnik " +
                               " where pichacky.datum between " + SqlPrikaz.DateTimeToString(ldOd) +
                               " and " + SqlPrikaz.DateTimeToString(ldDo) +
                               " and pichacky.kod=ciselnik.kod " +
                               " group by pichacky.kod, ciselnik.vyznam, pichacky.prac_str, pichacky.os_cislo, pichacky.cislo_pom " +
                               " order by pichacky.kod ";
             }
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlStr, parametry))
            {
                // Row rights are read once and used for every row.
                AlriDor.Prava.RadkovePrava rp = AlriDor.Globals.RadkovePrava;
                while (dr.Read())
                {
                    // A null employee number or contract number is read as 0 before the rights
                    // check.
                    decimal decimalOsCislo = GetNullOrData.GetDecimal(dr, osCislo, 0);
                    short shortCislopom = GetNullOrData.GetInt16(dr, ceCislo, 0);

                    // Rows for employees that row rights do not allow are skipped and add nothing
                    // to the totals.
                    if (rp.OsCislo(decimalOsCislo, shortCislopom))
                    {
                        // .Value needs a non-null code, which the equality join with ciselnik on
                        // kod provides.
                        Int32 kod = GetNullOrData.GetInt32(dr, 0).Value;
                        // Looks up the row already built for this code. The filter text has the
                        // form kod=120, since kod is an int.
                        DataRow[] rows = Table.Select(columnKod + '=' + kod);
                        Int32 pocet = GetNullOrData.GetInt32(dr, 2,0);
                        string text = GetNullOrData.GetString(dr, 1,"");
                        decimal dny = GetNullOrData.GetDecimal(dr, 3, 0);
                        decimal hodiny = GetNullOrData.GetDecimal(dr, 4, 0);
                        decimal castka = GetNullOrData.GetCastka(dr, 5, 0);

                        // The first permitted row of a code creates its Table row, and later rows
                        // add to it. For example, two contracts with code 120, counts 2 and 3 and
                        // hours 16 and 24, give pocet 5 and hodiny 40.
                        if (rows.Length == 0)
                        {
                            DataRow newRow = Table.Rows.Add();
                            newRow[columnKod] = kod;
                            newRow[columnVyznam] = text;
                            newRow[columnPocet] = pocet;
                            newRow[columnDny] = dny;
                            newRow[columnHodiny] = hodiny;
                            newRow[columnCastka] = castka;
                        }
                        else
                        {
                            // The running totals are read back from the existing row and converted
                            // before the new values are added.
                            int oldPocet = Convert.ToInt32(rows[0][columnPocet]);
                            decimal oldDny = Convert.ToDecimal(rows[0][columnDny]);
                            decimal oldHodiny = Convert.ToDecimal(rows[0][columnHodiny]);
                            decimal oldCastka = Convert.ToDecimal(rows[0][columnCastka]);

                            rows[0][columnPocet] = oldPocet + pocet;
                            rows[0][columnDny] = oldDny + dny;
                            rows[0][columnHodiny] = oldHodiny + hodiny;
                            rows[0][columnCastka] = oldCastka + castka;
                        }
                    }
                }
            }
            // Summary rows come after all code rows, and only when OAB1 is true.
            if (args.OAB1) { dalsi_sumacni_udaje(Table, ldOd, ldDo); }
            return Table;
        }

         /// <summary>
         /// Appends summary rows whose vyznam starts with "* " and whose kod stays null, each
         /// filled from its own query or count. Every money total passes through the row-rights
         /// check per os_cislo.
         /// </summary>
         private void dalsi_sumacni_udaje(DataTable table, DateTime ld_od, DateTime ld_do)
        {
            decimal ldec_soc_zakl = 0;//telegram.soc_zakl
            decimal ldec_zdr_zakl = 0;//telegram.zdrav_zakl
            decimal ldec_dan_zakl = 0;//telegram.dan_zakl
            decimal ldec_pom;
            string ls_sql;
            DataRow row;
            long cislo_hlavni, cislo_vedlejs, cislo_sloty, cislo_sitove, cislo_fakt;

             // telegram rows dated within the range supply the social insurance, health insurance
             // and tax bases.
             ls_sql =  " select os_cislo, soc_zakl, zdrav_zakl, dan_zakl " +
                " from telegram where datum BETWEEN @dat_od AND @dat_do ";

             ParametryPrikazu parametry = new ParametryPrikazu();
             parametry.Add(new VelmeZo("dat_od", System.Data.DbType.Date, ld_od));
             parametry.Add(new VelmeZo("dat_do", System.Data.DbType.Date, ld_do));
             
             using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql, parametry))
             {
               while (dr.Read())
               {
                   decimal cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                   // This check uses os_cislo alone, without a contract number.
                   if (AlriDor.Globals.RadkovePrava.OsCislo(cislo))
                   {
                       ldec_soc_zakl += GetNullOrData.GetDecimal(dr, 1, 0);
                       ldec_zdr_zakl += GetNullOrData.GetDecimal(dr, 2, 0);
                       ldec_dan_zakl += GetNullOrData.GetDecimal(dr, 3, 0);
                   }
               }
             }


             row = Table.Rows.Add();
             row["vyznam"] = "* Základ sociálního pojištění";
             row["castka"] = ldec_soc_zakl;
             row = Table.Rows.Add();
             row["vyznam"] = "* Základ zdravotního pojištění";
             row["castka"] = ldec_zdr_zakl;
             row = Table.Rows.Add();
             row["vyznam"] = "* Daňový základ";
             row["castka"] = ldec_dan_zakl;

             // Gross pay sums amounts of codes flagged zapoc_hruba = 1, grouped per employee so
             // NactiCastku can check row rights for each.
             ls_sql = " SELECT pichacky.os_cislo, sum(pichacky.castka) " +
                 " FROM pichacky, ciselnik WHERE pichacky.kod = ciselnik.kod  AND " +  " ciselnik.zapoc_hruba = 1 AND " +
                 " pichacky.datum BETWEEN @dat_od AND @dat_do group by pichacky.os_cislo";
             // The same parametry collection, holding dat_od and dat_do, is reused for every
             // NactiCastku call.
             ldec_pom = NactiCastku( ls_sql, parametry);

             row = Table.Rows.Add();
             row["vyznam"] = "* Hrubá mzda";
             row["castka"] = ldec_pom;


             ldec_pom = 0;

             // Net pay is the total for codes with positive zapoc_cista minus the total for codes
             // with negative zapoc_cista; for example, 30000 and 7000 give 23000.
             ls_sql = " SELECT pichacky.os_cislo, sum(pichacky.castka) " +
                 " FROM pichacky, ciselnik WHERE pichacky.kod = ciselnik.kod AND " +
                  " ciselnik.zapoc_cista > 0 AND " +
                 " pichacky.datum BETWEEN @dat_od AND @dat_do group by pichacky.os_cislo";

             ldec_pom = NactiCastku(ls_sql, parametry);

             ls_sql = " SELECT pichacky.os_cislo,sum(pichacky.castka) " +
                 " FROM pichacky,ciselnik WHERE pichacky.kod = ciselnik.kod AND " +
                 " ciselnik.zapoc_cista < 0 AND " +
                 " pichacky.datum BETWEEN @dat_od AND @dat_do group by pichacky.os_cislo";

             decimal ldec_pom2 = NactiCastku(ls_sql, parametry);
                         
             row = Table.Rows.Add();
             row["vyznam"] = "* Čistá mzda";
             row["castka"] = ldec_pom - ldec_pom2;

             // Pension contribution codes are fetched for the start date. With no codes, no query
             // runs and the row shows 0.
             List<int> kody = F_PenzPripKody.Get(ld_od);
             ldec_pom = 0;
             if (kody.Count > 0)
             {
                 // kody joins the shared parametry only here, after the queries that do not use
                 // it.
                 parametry.Add(new VelmeZo("kody", DbType.Int32, kody));
                 ls_sql = " SELECT pichacky.os_cislo, sum(castka) " +
                "FROM pichacky " +
                " WHERE datum BETWEEN @dat_od AND @dat_do " +
                " AND kod IN(@kody) " +
                " group by pichacky.os_cislo";
                 ldec_pom = NactiCastku(ls_sql,parametry);
             }
             row = Table.Rows.Add();
             row["vyznam"] = "* Příspěvek na penzijní připojištění";
             row["castka"] = ldec_pom;

             // Head counts are summed over all companies from ViceIco.GetPodnikyPristupnych, each
             // counted for ld_od only, so the end date plays no part.
             cislo_hlavni = 0; cislo_vedlejs = 0; cislo_sloty = 0; cislo_sitove = 0; cislo_fakt = 0;

            List<int> podnikyPristupnychSeznam = AlriDor.Obecne.ViceIco.GetPodnikyPristupnych();

             for (int pi_podnik = 0; pi_podnik < podnikyPristupnychSeznam.Count; pi_podnik++)
             {
                 cislo_hlavni += AlriDor.Funkce.StavVypoctuMezd.PocetVeStavu(podnikyPristupnychSeznam[pi_podnik], ld_od);
                 cislo_vedlejs += AlriDor.Funkce.StavVypoctuMezd.PocetvMimoEvidenci(podnikyPristupnychSeznam[pi_podnik], ld_od);
                 cislo_sloty += AlriDor.Funkce.StavVypoctuMezd.PocetSpoctenychVyplat(podnikyPristupnychSeznam[pi_podnik], ld_od);
                 cislo_sitove += AlriDor.Funkce.StavVypoctuMezd.PocetVyplListku(podnikyPristupnychSeznam[pi_podnik], ld_od);
                 cislo_fakt += AlriDor.Funkce.StavVypoctuMezd.PocetVyplListkuVystup(podnikyPristupnychSeznam[pi_podnik], ld_od);
             }

             row = Table.Rows.Add();
             row["vyznam"] = "* Počet zaměstnanců ve stavu";
             row["pocet"] = cislo_hlavni;
             row = Table.Rows.Add();
             row["vyznam"] = "* Počet zaměstnanců v mimoev. stavu";
             row["pocet"] = cislo_vedlejs;
             row = Table.Rows.Add();
             row["vyznam"] = "* Počet spočtených výplat";
             row["pocet"] = cislo_sloty;
             row = Table.Rows.Add();
             row["vyznam"] = "* Počet výplatních lístků";
             row["pocet"] = cislo_sitove;
             row = Table.Rows.Add();
             row["vyznam"] = "* Počet výplatních lístků po výstupu";
             row["pocet"] = cislo_fakt;
        }

        /// <summary>
        /// Runs a query whose first column is os_cislo and whose second is an amount, and adds up
        /// the amounts of employees allowed by row rights. Null values count as 0, and a query with
        /// no rows gives 0. par is passed by ref to ExecuteReader.
        /// </summary>
        private decimal NactiCastku(string sql, ParametryPrikazu par)
        {
            decimal castka;
            castka = 0;
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref par))
            {
                while (dr.Read())
                {
                    decimal cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    if (AlriDor.Globals.RadkovePrava.OsCislo(cislo))
                    {
                        castka += GetNullOrData.GetDecimal(dr, 1, 0);
                    }
                }
            }
            return castka;
        }


        /// <summary>
        /// These column names must match those that DataBind and dalsi_sumacni_udaje write into.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
        {
            new SestavaSloupec { Nazev = "kod",    Hlavicka = "Kód",    Typ = typeof(int)     },
            new SestavaSloupec { Nazev = "vyznam", Hlavicka = "Význam", Typ = typeof(string)  },
            new SestavaSloupec { Nazev = "pocet",  Hlavicka = "Počet",  Typ = typeof(int)     },
            new SestavaSloupec { Nazev = "dny",    Hlavicka = "Dny",    Typ = typeof(decimal) },
            new SestavaSloupec { Nazev = "hodiny", Hlavicka = "Hodiny", Typ = typeof(decimal) },
            new SestavaSloupec { Nazev = "castka", Hlavicka = "Částka", Typ = typeof(decimal) }
		};
        }
    }
}
