/*
 * Builds an employee list from prac_pom with the meanings of the employment type and premium type
 * joined in, optionally limited to relationships active or ended as of today. Retrieve passes the
 * choice in OAS0, and the inherited Retrieve calls DataBind. DataBind runs the query and keeps
 * only the rows the user's row rights allow. It adds the full name and the Mimoevidence flag
 * through further lookups and writes each value by name into Table, whose columns GetSloupce
 * declares.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    public class DefSestavy_mzd001 : SestavaParent
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(String vyber)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.OAS0 = vyber;
            return Retrieve(args);
        }

        /// <summary>
        /// Sestava Seznam pracovníků
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            AlriDor.Prava.RadkovePrava prava = Globals.RadkovePrava;

            string sql;
            string vyber;
            vyber = args.OAS0;

            // Ordinals below follow this list: 0 os_cislo up to 20 prum_dov, while
            // druh_pom_j_vyznam is read by name. Inserting a column shifts every later ordinal.
            sql = "SELECT p.os_cislo, p.cislo_pom, p.prac_str, p." +
                "druh_pom_j, p.trida, p.mzd_stup" +
                ", p.tarif, p.os_hodn, p.pripl_vedeni, " +
                "p.pripl_zvlastni, p.datum_nastupu, p.datum_ukonc, p.typ_mzdy" +
                ", p.zak_uvazek, p.hod_uvazek, p.prem_cast, p.premie_proc_ind, p.typ_premii, p.datum_plan_odch, c.vyznam," +
                " p.prum_dov, " +
                "d.vyznam AS druh_pom_j_vyznam" +
                " FROM prac_pom p" +
                " LEFT OUTER JOIN cis_druh_pom d ON p.druh_pom_j = d.uziv_druh " +
                "LEFT OUTER JOIN ciselnik c ON c.kod = p.typ_premii";


            // "aktivni" keeps relationships started by today and not ended before it, and "ukonc"
            // keeps those ended before today; any other value adds no WHERE, so every row is
            // listed.
            if (vyber == "aktivni")
            {
                // aktivní
                sql += " WHERE datum_nastupu <= @today";
                sql += " AND (datum_ukonc >= @today OR datum_ukonc IS NULL)";
            }
            else if (vyber == "ukonc")
            {
                // ukončil
                sql += " WHERE p.datum_ukonc < @today";
            }

            sql += " ORDER BY p.os_cislo, p.cislo_pom";

            var parametry = new ParametryPrikazu();
            // One parameter serves every @today reference and is added even when no condition uses
            // it.
            parametry.Add(new VelmeZo("today", System.Data.DbType.DateTime, DateTime.Today));

            string mMoznepresicatDoKc;
            // Read once per run; only the value "a" enables the tarif scaling below.
            mMoznepresicatDoKc = AlriDor.Funkce.Parametr_cti.Get("Dok_Krac_Castek");

            // The using block disposes the reader even if a row throws.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (reader.Read())
                {
                    Decimal OS_CISLO = reader.GetDecimal(0);
                    short CISLO_POM = AlriDor.Data.GetNullOrData.GetInt16(reader, 1, 0);
                    String PRAC_STR = AlriDor.Data.GetNullOrData.GetString(reader, 2, "").Trim();

                    if (prava.Pravo(OS_CISLO, CISLO_POM, PRAC_STR))
                    {
                        DataRow row = Table.Rows.Add();
                        row["os_cislo"] = OS_CISLO;
                        row["cislo_pom"] = CISLO_POM;
                        row["zamestnanec"] = AlriDor.Funkce.Pracovnik.CeleJmeno(OS_CISLO);
                        row["prac_str"] = PRAC_STR;
                        row["druh_pom"] = AlriDor.Data.GetNullOrData.GetDbString(reader, 3, true);
                        // A missing type meaning shows the error text from ZmenaTextu instead of
                        // an empty cell.
                        String druhPomJVyznam = AlriDor.Data.GetNullOrData.GetString(reader, "druh_pom_j_vyznam", true);
                        if(string.IsNullOrEmpty(druhPomJVyznam)){
                            row["druh_pom_vyznam"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%chyba - druh nenalezen%]");
                        }else{
                            row["druh_pom_vyznam"] = (object)druhPomJVyznam ?? DBNull.Value;
                        }

                        row["mes"] = Globals.RadkovePrava.Mimoevidence(OS_CISLO, CISLO_POM); ;
                        row["trida"] = AlriDor.Data.GetNullOrData.GetDbInt16(reader, 4);
                        row["stupen"] = AlriDor.Data.GetNullOrData.GetDbInt16(reader, 5); ;
                        row["os_hodn"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 7);

                        
                        row["prum_dov"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 20);
                        row["prem_cast"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 15);
                        row["premie_proc_ind"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 16);
                        row["typ_premii"] = AlriDor.Data.GetNullOrData.GetDbInt16(reader, 17);

                        row["vyznam"] = AlriDor.Data.GetNullOrData.GetDbString(reader, 19, true);


                        row["pripl_vedeni"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 8);
                        row["pripl_zvlastni"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, 9);
                        row["datum_nastupu"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 10);
                        row["datum_ukonc"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 11);
                        row["datum_plan_odch"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 18);

                        // A NULL typ_mzdy becomes 0, and the cell shows the number, " - " and the
                        // name from CisTypMzdy.Nazev.
                        Int16 typmzdy = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ_mzdy", 0);
                        row["typ_mzdy"] = typmzdy.ToString() + " - " + AlriDor.Ciselniky.CisTypMzdy.Nazev(typmzdy);


                        Decimal tarif = AlriDor.Data.GetNullOrData.GetDecimal(reader, 6, Decimal.Zero);
                        // delkaPevna holds zak_uvazek (ordinal 13) and kalUvazekCastka holds
                        // hod_uvazek (ordinal 14); a NULL in either becomes zero.
                        Decimal delkaPevna = AlriDor.Data.GetNullOrData.GetDecimal(reader, 13, Decimal.Zero);
                        Decimal kalUvazekCastka = AlriDor.Data.GetNullOrData.GetDecimal(reader, 14, Decimal.Zero);
                        // With the parameter "a", tarif is scaled by hod_uvazek over zak_uvazek
                        // when zak_uvazek is nonzero and at least hod_uvazek, e.g. tarif 30000,
                        // hod_uvazek 30 and zak_uvazek 40 give 22500. Otherwise, including when
                        // hod_uvazek exceeds zak_uvazek, tarif is shown unchanged.
                        row["tarif"] = (((mMoznepresicatDoKc == "a" ) && (delkaPevna >= kalUvazekCastka) && (delkaPevna != Decimal.Zero)) ? tarif * kalUvazekCastka / delkaPevna : tarif);



                    }

                }
                reader.Close();
                reader.Dispose();
            }

            return Table;
        }


        /// <summary>
        /// Declares every column DataBind writes by name; a name written there but missing here
        /// makes the DataRow indexer throw.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sloupce = new SestavaSloupce();
            sloupce
                .Add("os_cislo", "Osobní číslo", typeof(Decimal))
                .Add("cislo_pom", "Č.P.", typeof(short))
                .Add("zamestnanec", "Zaměstnanec", typeof(String))
                .Add("prac_str", "Prac. stř.", typeof(String))
                .Add("druh_pom", "Druh P.", typeof(String))
                .Add("druh_pom_vyznam", "Druh p. význam", typeof(String))
                .Add("mes", "MES", typeof(bool))
                .Add("trida", "Třída", typeof(short))
                .Add("stupen", "Stupeň", typeof(short))
             .Add("tarif", "Tarif", typeof(Decimal))
                .Add("prum_dov", "Půměr pro PPÚ", typeof(Decimal))
                .Add("os_hodn", "Osobní ohodnocení", typeof(Decimal))
                .Add("typ_premii", "Typ prémií", typeof(short))
                .Add("vyznam", "Význam", typeof(String))
                .Add("prem_cast", "Sazba prémií", typeof(Decimal))
                .Add("premie_proc_ind", "% prémií", typeof(Decimal))
                .Add("pripl_vedeni", "Přípl. vedení", typeof(Decimal))
             .Add("pripl_zvlastni", "Přípl. zvláštní", typeof(Decimal))
                .Add("datum_nastupu", "Datum nástupu", typeof(DateTime))
                .Add("datum_ukonc", "Datum ukonč.", typeof(DateTime))
                .Add("datum_plan_odch", "Datum plán. odch.", typeof(DateTime))
               .Add("typ_mzdy", typeof(String))

            ;

            return sloupce;
        }
    }
}
