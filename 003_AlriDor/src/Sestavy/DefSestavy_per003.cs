/*
 * Builds a pay report for one period with one row per employee and employment relationship,
 * showing grade data, the individual pay parts and a gross amount. DataBind picks the source table
 * by comparing the requested period with Globals.AktObdobi: earlier periods read pom_zal, and
 * later ones read prac_pom. For each row it runs a second query that sums the allowances. The
 * column names listed in GetSloupce are the keys that DataBind and GetSummary write into Table.
 * GetSummary only totals rows that are already in Table, so it gives useful totals only after
 * DataBind has filled it.
 */
using System;
using System.Data;
using System.Text;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    public class DefSestavy_per003 : SestavaParent
    {
        public DefSestavy_per003()
            : base()
        {
            this.Nadpis = "Přehled tarifů {obdobi}";
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // od is used three ways: it is compared with the current period, it is the lower bound
            // for the end date, and its month end is the upper bound for the start date.
            var od = TDate.ObdobiZTextu(args.Obdobi);
            var sql = new StringBuilder();
            sql.Append("select z.os_cislo, z.prijmeni, z.jmeno, z.titul,");
            sql.Append(" p.cislo_pom, p.id_pracmist, p.trida, p.mzd_stup, p.tarif,");
            sql.Append(" p.os_hodn, p.prem_cast");

            //--Zjistim z kterych tabulek budu brat udaje, pokud je to nejaktualnejsi obdobi, tak jsou data v tabulce PRAC_POM.
            if (od < new TDate(Globals.AktObdobi))
            {
                //Starsi obdobi jsou v tabulce POM_ZAL.
                sql.Append(" from pracovnici z, pom_zal p");
            }
            else
            {
                //--Aktualni obdobi
                sql.Append(" from pracovnici z, prac_pom p");
            }

            // Each employment row is joined to its employee through os_cislo, so a relationship
            // without an employee record does not appear.
            sql.Append(" where z.os_cislo = p.os_cislo");
            //Musí se ukázat ty, co jsou pro dané období v pracovním poměru:
            sql.Append(" and p.datum_nastupu <= " + TDate.EndOfMonth(od).ToDbString());
            // A relationship is included when it overlaps the month, and a null end date counts as
            // still running. For example, with od on 1 March, a relationship that ended on 15
            // March is kept, while one that starts on 1 April is dropped.
            sql.Append(" and (p.datum_ukonc >= " + od.ToDbString() + " or p.datum_ukonc is null)");

            // Archived rows are also limited to those whose datum equals od, so only rows stored
            // for the requested period are read.
            if (od < new TDate(Globals.AktObdobi))
            {
                //Staré období z tabulky POM_ZAL
                sql.Append(" and p.datum = " + od.ToDbString());
            }


            // Columns are read by ordinal in the same order as the select list, so changing the
            // select changes every index below.
            var cursor = SqlPrikaz.ExecuteReader(sql.ToString());
            while(cursor.Read())
            {
                var tRow = this.Table.NewRow();
                // os_cislo and cislo_pom are read without null checks because they are also the
                // keys for the allowance query further down.
                var os_cislo = cursor.GetDecimal(0);
                tRow["os_cislo"] = os_cislo;
                tRow["prijmeni"] = AlriDor.Data.GetNullOrData.GetDbString(cursor, 1);
                tRow["jmeno"] = AlriDor.Data.GetNullOrData.GetDbString(cursor, 2);
                tRow["titul"] = AlriDor.Data.GetNullOrData.GetDbString(cursor, 3);
                var cislopom = cursor.GetInt16(4);
                tRow["cislo_pom"] = cislopom;
                // When a row has no workplace id, prac_misto stays unset; otherwise it shows the
                // Cislo of the PracMisto loaded for that id.
                if (!cursor.IsDBNull(5))
                {
                    tRow["prac_misto"] = new AlriDor.PracovniMista.PracMisto(cursor.GetInt32(5)).Cislo;
                }

                tRow["trida"] = AlriDor.Data.GetNullOrData.GetDbInt16(cursor, 6);
                tRow["mzd_stup"] = AlriDor.Data.GetNullOrData.GetDbInt16(cursor, 7);
                var tarif = AlriDor.Data.GetNullOrData.GetDecimal(cursor, 8);
                tRow["tarif"] = tarif;
                // premie comes from ordinal 10 (prem_cast) and os_hodn from ordinal 9, which is
                // the reverse of their order in the select.
                var premie = AlriDor.Data.GetNullOrData.GetDecimal(cursor, 10);
                tRow["premie"] = premie;
                var osHodn = AlriDor.Data.GetNullOrData.GetDecimal(cursor, 9);
                tRow["os_hodn"] = osHodn;

                // One extra query runs for each row. It sums castka over this employee's
                // allowances for this relationship, joined to ciselnik, and leaves out cis_alg 10,
                // 81 and 85 and any entry whose zdaneni is -1.
                var priplTemp = SqlPrikaz.ExecuteScalar("select sum(castka) from priplatky,ciselnik "
                    + "where os_cislo = " + os_cislo.ToString()
                    + " and cislo_pom = " + cislopom.ToString()
                    + " and ciselnik.kod = priplatky.kod"
                    + " and ciselnik.cis_alg not in (10, 81, 85)"
                    + " and ciselnik.zdaneni <> -1");
                // SUM over no matching rows returns NULL, which is turned into 0 here, so hruba
                // always gets a number.
                decimal priplatky = (priplTemp == DBNull.Value ? 0 : (decimal)priplTemp);
                tRow["priplatky"] = priplatky;

                // For example, a tarif of 20000, os_hodn of 3000, premie of 2000 and priplatky of
                // 1500 give a hruba of 26500.
                tRow["hruba"] = tarif + osHodn + premie + priplatky;

                this.Table.Rows.Add(tRow);
            }
            // The reader is closed only after the loop finishes, and the same connection also runs
            // the scalar queries while it is open.
            cursor.Close();

            return this.Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "os_cislo", "Os. číslo", typeof(decimal) },
                { "prijmeni", "Příjmení", typeof(string) },
                { "jmeno", "Jméno", typeof(string) },
                { "titul", "Titul", typeof(string) },
                { "cislo_pom", "Č.P.", typeof(short) },
                { "prac_misto", "Prac. místo", typeof(string) },
                { "trida", "Třída", typeof(short) },
                { "mzd_stup", "Mzd. stupeň", typeof(short) },
                { "tarif", "Tarif", typeof(decimal)},
                { "premie", "Prémie", typeof(decimal) },
                { "os_hodn", "Os. hodn.", typeof(decimal) },
                { "priplatky", "Příplatky", typeof(decimal) },
                { "hruba", "Hrubá mzda", typeof(decimal) }
            };
        }

        /// <summary>
        /// The summary row comes from NewRow but is never added to Table. Only the five money
        /// columns are filled, and the identifying columns stay empty.
        /// </summary>
        public override DataRow GetSummary()
        {
            var row = this.Table.NewRow();
            DataColumn column;
            var total = 0.0m;

            // Each block resets total and sums one column, skipping nulls. For example, tarif
            // values of 20000, null and 15000 give 35000.
            column = this.Table.Columns["tarif"];
            total = 0.0m;
            foreach (DataRow r in this.Table.Rows)
            {
                if (!r.IsNull(column))
                {
                    total += (decimal)r[column];
                }
            }
            row[column] = total;

            column = this.Table.Columns["premie"];
            total = 0.0m;
            foreach (DataRow r in this.Table.Rows)
            {
                if (!r.IsNull(column))
                {
                    total += (decimal)r[column];
                }
            }
            row[column] = total;

            column = this.Table.Columns["os_hodn"];
            total = 0.0m;
            foreach (DataRow r in this.Table.Rows)
            {
                if (!r.IsNull(column))
                {
                    total += (decimal)r[column];
                }
            }
            row[column] = total;

            column = this.Table.Columns["priplatky"];
            total = 0.0m;
            foreach (DataRow r in this.Table.Rows)
            {
                if (!r.IsNull(column))
                {
                    total += (decimal)r[column];
                }
            }
            row[column] = total;

            // hruba is totalled from the stored row values and is not recomputed from the other
            // four totals.
            column = this.Table.Columns["hruba"];
            total = 0.0m;
            foreach (DataRow r in this.Table.Rows)
            {
                if (!r.IsNull(column))
                {
                    total += (decimal)r[column];
                }
            }
            row[column] = total;

            return row;
        }
    }
}
