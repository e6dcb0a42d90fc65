/*
 * Builds a per-employment table of leave balances and working-time balances for one period and
 * binds it to TRG_DovolenaSalda. NeedDataSource builds one SQL query, picking current or archived
 * employment data by comparing the chosen period with Globals.AktObdobi. It then copies each row
 * the user may see into an untyped DataTable and adds leave figures from Dovolena. Hour values
 * pass through PrepocetDobyHod and minute values through PrepocetDobyMin, so every time column is
 * shown as an "h:mm" string.
 */
namespace ObveRia.ZakSpec
{
    using System;
    using System.Data;
    using AlriDor;
    using AlriDor.Data;
    using AlriDor.Funkce;
    using AlriDor.WebControls;
    using Telerik.Web.UI;
    
    public class DovolenaSalda : TPage
    {
        protected RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected TRadGrid TRG_DovolenaSalda;

        public DovolenaSalda()
        {
            IdPrava = 469; //Dovolená sald
        }

        protected override void OnLoad(EventArgs e)
        {            
        }

        protected void TRG_DovolenaSalda_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {            
            DateTime? obdobi = this.TRG_DovolenaSalda.Datum.SelectedObdobi;
            DateTime tObdobi = Globals.AktObdobi;

            if (!obdobi.HasValue) obdobi = tObdobi;            
            
            // ksvol is computed in SQL as narok + zust_min - cerpano; with no matching plac_volno
            // row the result is NULL, which the loop shows as 0:00.
            string cmd = "SELECT pom.os_cislo, pom.cislo_pom, zam.jmeno, zam.prijmeni, zam.kmen_str, pom.prac_str, dp.vyznam AS druh, oso.nazev AS agentura, pom.hod_uvazek, nar.zustatek AS flexi, vol.narok + vol.zust_min - vol.cerpano AS ksvol, zam.id_podniku" +
                ", nad_plny_fond, rozdil, pr_prevedeno, pr_proplaceno, odpr_svatek, pripl_svatek";

            if (obdobi >= tObdobi) 
                cmd += " FROM prac_pom pom";
            else 
                cmd += " FROM pom_zal pom";
            cmd += " INNER JOIN pracovnici zam ON zam.os_cislo = pom.os_cislo INNER JOIN cis_druh_pom dp ON pom.druh_pom = uziv_druh LEFT OUTER JOIN osoby oso ON zam.id_agentury = oso.id_osoby" +
                   " LEFT OUTER JOIN naroky nar ON nar.kod = 527 AND nar.os_cislo = pom.os_cislo AND nar.cislo_pom = pom.cislo_pom AND nar.datum = @obdobi" +
                   " LEFT OUTER JOIN plac_volno vol ON vol.os_cislo = pom.os_cislo AND vol.cislo_pom = pom.cislo_pom AND vol.datum = @obdobi" +
                   " LEFT OUTER JOIN dch_zpracovani dch ON dch.os_cislo = pom.os_cislo AND dch.cislo_pom = pom.cislo_pom AND dch.obdobi = @obdobi";

            if (obdobi < tObdobi) 
                cmd += " WHERE pom.datum = @obdobi";
            cmd += " ORDER BY pom.os_cislo, pom.cislo_pom";

            ParametryPrikazu parametryPrikazu = new ParametryPrikazu();
            // One parameter feeds every @obdobi occurrence in the query.
            SqlPrikaz.AddInParametr(parametryPrikazu, "obdobi", DbType.DateTime, obdobi);
            DataTable castecnosti = SqlPrikaz.ExecuteCommand(cmd, true, ref parametryPrikazu);
            DataTable hotDataTable = new DataTable();

            // Columns are added without a type, so each holds the formatted strings produced
            // below.
            hotDataTable.Columns.Add("os_cislo");
            hotDataTable.Columns.Add("cislo_pom");
            hotDataTable.Columns.Add("jmenoCele");
            hotDataTable.Columns.Add("id_podniku");
            hotDataTable.Columns.Add("kmen_str");
            hotDataTable.Columns.Add("prac_str");
            hotDataTable.Columns.Add("druh");
            hotDataTable.Columns.Add("agentura");
            hotDataTable.Columns.Add("hod_uvazek");
            hotDataTable.Columns.Add("akt_narok");
            hotDataTable.Columns.Add("min_zust");
            hotDataTable.Columns.Add("dov_celkem");
            hotDataTable.Columns.Add("dov_zust");
            hotDataTable.Columns.Add("flexi");
            hotDataTable.Columns.Add("ksvol");
            hotDataTable.Columns.Add("presuvazek");
            hotDataTable.Columns.Add("saldo_akt_mesic");
            hotDataTable.Columns.Add("saldo_kumul");
            hotDataTable.Columns.Add("saldo_prevedene");
            hotDataTable.Columns.Add("prescas_25");
            hotDataTable.Columns.Add("svatek");
            hotDataTable.Columns.Add("svatek_do_mezd");
            

            foreach (DataRow row in castecnosti.Rows) 
            {
                decimal os_cislo = decimal.Parse(row["os_cislo"].ToString().Trim());                
                // Rows that Globals.RadkovePrava.OsCislo rejects are dropped before any output row
                // is created.
                if (!Globals.RadkovePrava.OsCislo(os_cislo)) continue;

                short c_pom = short.Parse(row["cislo_pom"].ToString().Trim());
                DataRow out_row = hotDataTable.NewRow();
                out_row["os_cislo"] = os_cislo;
                out_row["cislo_pom"] = c_pom;
                out_row["jmenoCele"] = row["prijmeni"].ToString().Trim() + " " + row["jmeno"].ToString().Trim();
                out_row["id_podniku"] = row["id_podniku"];
                out_row["kmen_str"] = row["kmen_str"];
                out_row["prac_str"] = row["prac_str"];
                out_row["druh"] = row["druh"];
                out_row["agentura"] = row["agentura"];
                // Example: an hourly load of 7.5 becomes 450 minutes and is shown as "7:30".
                out_row["hod_uvazek"] = PrepocetDobyHod(decimal.Parse(row["hod_uvazek"].ToString().Trim()));

                //Dovolene
                Dovolena D = new Dovolena(os_cislo, c_pom);
                // The unit must be set before DovInfo so that the figures come back in hours,
                // which is what PrepocetDobyHod expects.
                D.Jednotka = Dovolena.Jednotky.Hodina;
                StrDovolena strDov = D.DovInfo();
                out_row["akt_narok"] = PrepocetDobyHod(strDov.NarokLetos);                
                out_row["min_zust"] = PrepocetDobyHod(strDov.ZbyvajiciZMinObdobi);
                // Total leave is this year's entitlement plus the remainder from the previous
                // period; for example, 160 + 24 gives 184, shown as "184:00".
                out_row["dov_celkem"] = PrepocetDobyHod(strDov.NarokLetos + strDov.ZbyvajiciZMinObdobi);
                out_row["dov_zust"] = PrepocetDobyHod(strDov.Zustatek);

                // A NULL flexi balance (no naroky row joined) is shown as 0:00 rather than left
                // empty.
                decimal? iTyden = row["flexi"].GetDecimal();
                if (iTyden!=null) out_row["flexi"] = PrepocetDobyHod((decimal)iTyden);
                else out_row["flexi"] = PrepocetDobyHod(0);

                decimal? iKs = row["ksvol"].GetDecimal();
                if (iKs != null) out_row["ksvol"] = PrepocetDobyHod((decimal)iKs);
                else out_row["ksvol"] = PrepocetDobyHod(0);

                //Saldo
                short? Plny = row["nad_plny_fond"].GetInt16();
                // The balance columns from dch_zpracovani are already in minutes. A missing
                // dch_zpracovani row gives NULLs, and each of them is shown as 0:00.
                if (Plny != null) out_row["presuvazek"] = PrepocetDobyMin((short)Plny);
                else out_row["presuvazek"] = PrepocetDobyMin(0);

                short? Saldo = row["rozdil"].GetInt16();
                if (Saldo==null) Saldo=0;
                out_row["saldo_akt_mesic"] = PrepocetDobyMin((short)Saldo);

                short? Prevedeno = row["pr_prevedeno"].GetInt16();
                if (Prevedeno == null) Prevedeno = 0;

                out_row["saldo_prevedene"] = PrepocetDobyMin((short)Prevedeno);
                // The cumulative balance is the transferred balance plus this month's difference,
                // added as int and narrowed back to short; for example, 120 + (-45) = 75, shown as
                // "1:15".
                out_row["saldo_kumul"] = PrepocetDobyMin((short)((int?)Prevedeno + (int?)Saldo));

                short? PPras25 = row["pr_proplaceno"].GetInt16();
                if (PPras25 != null) out_row["prescas_25"] = PrepocetDobyMin((short)PPras25);
                else out_row["prescas_25"] = PrepocetDobyMin(0);

                short? Svat = row["odpr_svatek"].GetInt16();
                if (Svat != null) out_row["svatek"] = PrepocetDobyMin((short)Svat);
                else out_row["svatek"] = PrepocetDobyMin(0);

                short? SvatMez = row["pripl_svatek"].GetInt16();
                if (SvatMez != null) out_row["svatek_do_mezd"] = PrepocetDobyMin((short)SvatMez);
                else out_row["svatek_do_mezd"] = PrepocetDobyMin(0);

                hotDataTable.Rows.Add(out_row);
            }
            TRG_DovolenaSalda.DataSource = hotDataTable;
        }

        /// <summary>
        /// Multiplies the hours by 60 and rounds with Convert.ToInt16, which rounds to nearest with
        /// ties to even; results outside the short range (about ±546 hours) throw
        /// OverflowException.
        /// </summary>
        private string PrepocetDobyHod(decimal hodiny)
        {
          short minuty = Convert.ToInt16(hodiny*60);
          return PrepocetDobyMin(minuty);
        }
        
        /// <summary>
        /// Formats the absolute value and prefixes the sign separately, widening to int before
        /// Math.Abs so that short.MinValue does not overflow. Hours are not wrapped at 24: 1500
        /// gives "25:00", and -90 gives "-1:30".
        /// </summary>
        private string PrepocetDobyMin(short minuty)
        {
            TimeSpan time = TimeSpan.FromMinutes(Math.Abs((int)minuty));
            return string.Format("{0}{1}:{2:D2}", minuty < 0 ? "-" : "", (int)time.TotalHours, time.Minutes);
        }
    }
}
