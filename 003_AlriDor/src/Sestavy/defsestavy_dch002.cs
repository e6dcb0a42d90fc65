/*
 * Lists the employment relationships with an attendance card that overlap the current period,
 * showing names, centres, workloads, calendar, shift, dates and the working-time model. Retrieve
 * always uses Globals.AktObdobi as the month and passes the centre list and filter choice. The
 * inherited Retrieve calls DataBind, which builds the query and reads the model list once. It then
 * filters rows by the user's row rights and fills Table, using the columns that GetSloupce
 * declares. SeznamParametru turns the centre list into SQL parameters.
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
using AlriDor.Ciselniky;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class DefSestavy_dch002 : SestavaParent
    {
        public DefSestavy_dch002()
        {
            Nadpis = "Plánované směny pro období {obdobi}";
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(String stred, String co)
        {
            RetrieveArgs args = new RetrieveArgs();
            // The month comes from the current period, not from the caller.
            args.DatumOd = Globals.AktObdobi;
            args.KmenStr = stred;
            args.OAS0 = co;
            return Retrieve(args);
        }


        protected override DataTable DataBind(RetrieveArgs args)
        {
            DateTime md_Datum;
            DateTime md_Datum_kon;
            md_Datum = args.DatumOd;
            md_Datum_kon = md_Datum.PosledniDen();
            String ms_Filtr = args.OAS0;

            String mModelPD;

            // PO_POMERECH decides which table's model_pd column is selected and which table's
            // doch_karta flag is tested below.
            if (Dochazka.ParametryDochazky.PO_POMERECH)
            {
                mModelPD = "prac_pom";
            }
            else
            {
                mModelPD = "pracovnici";
            }



            // Column order here fixes the reader ordinals used below: 10 is prac_str, 11 is
            // model_pd and 12 is kmen_str.
            String ls_Sql = "select pracovnici.os_cislo,prac_pom.cislo_pom, prijmeni, jmeno," +
                " prac_pom.hod_uvazek, prac_pom.zak_uvazek,prac_pom.typ_kal,prac_pom.smena, prac_pom.datum_nastupu,prac_pom.datum_ukonc, prac_str," +  mModelPD + ".model_pd, kmen_str" +
                " from pracovnici " + Data.DbPlatforma.NoLockUse + ", prac_pom " + Data.DbPlatforma.NoLockUse + " where pracovnici.os_cislo=prac_pom.os_cislo ";
            var parametry = new ParametryPrikazu();
            // The filter applies only when a list was given: "kmen_str" filters the employee's
            // kmen_str, and any other value filters the relationship's prac_str.
            if (!string.IsNullOrEmpty(args.KmenStr))
            {
                string seznamStr = SeznamParametru(args.KmenStr, "str", parametry);
                if (ms_Filtr == "kmen_str")
                {
                    ls_Sql = ls_Sql + " and pracovnici.kmen_str in(" + seznamStr + ") ";
                }
                else
                {
                    ls_Sql = ls_Sql + " and prac_pom.prac_str in(" + seznamStr + ")";
                }
            }
            // The overlap test: started by the month end, and either ended on or after the month
            // start or not ended.
            ls_Sql = ls_Sql + " and prac_pom.datum_nastupu<=" + AlriDor.Data.SqlPrikaz.DateTimeToString(md_Datum_kon) + " and (prac_pom.datum_ukonc>=" +
                AlriDor.Data.SqlPrikaz.DateTimeToString(md_Datum) + " OR prac_pom.datum_ukonc IS NULL)";

            if (Dochazka.ParametryDochazky.PO_POMERECH )
            {
            ls_Sql = ls_Sql + Dochazka.DochazkaFunkce.Dch_vse_podminka(" and prac_pom.doch_karta='a'");
            }else
            {
            ls_Sql = ls_Sql + Dochazka.DochazkaFunkce.Dch_vse_podminka(" and pracovnici.doch_karta='a'");
            }

            IDataReader reader = null;
            try
            {
                // Read once before the loop; its first row serves as the fallback model for every
                // row that has no model of its own.
                TDataTable dtsch = CisDchModelyPd.Select(md_Datum, null, true);

                AlriDor.Prava.RadkovePrava prava = Globals.RadkovePrava;

                reader = SqlPrikaz.ExecuteReader(ls_Sql, ref parametry);
                while (reader.Read())
                {
                    Decimal OS_CISLO = reader.GetDecimal(0);
                    // The work centre defaults to empty and is trimmed before the rights check
                    // uses it.
                    String PRAC_STR = AlriDor.Data.GetNullOrData.GetString(reader, 10, "").Trim();
                    short CISLO_POM = AlriDor.Data.GetNullOrData.GetInt16(reader, 1, 0);

                    if (prava.Pravo(OS_CISLO, CISLO_POM, PRAC_STR))
                    {
                        DataRow mRadek = Table.Rows.Add();
                        mRadek["os_cislo"] = OS_CISLO;
                        mRadek["cislo_pom"] = CISLO_POM;
                        // Unlike the GetNullOrData calls, GetString and GetDecimal on ordinals 2
                        // to 5 throw when the value is NULL.
                        mRadek["prijmeni"] = reader.GetString(2);
                        mRadek["jmeno"] = reader.GetString(3);
                        mRadek["prac_str"] = PRAC_STR;
                        mRadek["hod_uvazek"] = reader.GetDecimal(4);
                        mRadek["zak_uvazek"] = reader.GetDecimal(5);
                        mRadek["typ_kal"] = AlriDor.Data.GetNullOrData.GetDbInt16(reader, 6);
                        mRadek["smena"] = AlriDor.Data.GetNullOrData.GetDbInt16(reader, 7);
                        mRadek["datum_nastupu"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 8);
                        mRadek["datum_ukonc"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, 9);

                        String pd_model = AlriDor.Data.GetNullOrData.GetString(reader, 11, "", true);

                        // pracovni doba z prac_pom, pokud je vyplnen nazev vezmeme nazev
                        if (string.IsNullOrEmpty(pd_model) && dtsch.Rows.Count > 0)
                        {
                            // Without its own model, a row shows the first listed model as
                            // number-name and gets pd_priraz "[i]". With its own model, pd_priraz
                            // stays empty. If there is no own model and the list is empty, both
                            // columns stay empty.
                            mRadek["model_pd"] = dtsch.Rows[0]["cislo"].ToString().Trim() + "-" + dtsch.Rows[0]["nazev"].ToString().Trim();
                            mRadek["pd_priraz"] = "[i]";
                        }
                        else if(!string.IsNullOrEmpty(pd_model))
                        {
                            // Convert.ToInt32 throws if model_pd holds non-numeric text.
                            mRadek["model_pd"] = CisDchModelyPd.CelyNazevModelu(Convert.ToInt32(pd_model));
                        }

                        mRadek["kmen_str"] = AlriDor.Data.GetNullOrData.GetString(reader, 12);
                    }
                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }


            return Table;
        }

        /// <summary>
        /// Declares every column DataBind writes by name; writing a name that is missing here makes
        /// the DataRow indexer throw.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {

            SestavaSloupce sloupce = new SestavaSloupce();
            sloupce
                .Add("os_cislo", "Os. číslo", typeof(Decimal))
                .Add("cislo_pom", "Č.P.", typeof(short))
                .Add("prijmeni", "Příjmení", typeof(String))
                .Add("jmeno", "Jméno", typeof(String))
                .Add("prac_str", "Prac. stř.", typeof(String))
                .Add("kmen_str", "Kmen. stř.", typeof(String))
                .Add("model_pd", "Model prac. doby", typeof(String))
                .Add("pd_priraz", "Přiřazení modelu prac. doby", typeof(String))
                .Add("typ_kal", "Typ kal.", typeof(int))
                .Add("smena", "Směna", typeof(String))
                .Add("hod_uvazek", "Hod.úvazek", typeof(Decimal))
                .Add("zak_uvazek", "Zák.úvazek", typeof(Decimal))
                .Add("datum_nastupu", "Dat. nástupu", typeof(DateTime))
                .Add("datum_ukonc", "Dat. ukončení", typeof(DateTime));
            return sloupce;
        }

        private static string SeznamParametru(string seznam, string prefix, ParametryPrikazu parametry)
        {
            var nazvy = new System.Collections.Generic.List<string>();
            int i = 0;
            while (i < seznam.Length)
            {
                char c = seznam[i];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                    continue;
                }
                var hodnota = new System.Text.StringBuilder();
                if (c == '\'')
                {
                    i++;
                    while (i < seznam.Length)
                    {
                        if (seznam[i] == '\'')
                        {
                            if (i + 1 < seznam.Length && seznam[i + 1] == '\'')
                            {
                                hodnota.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        hodnota.Append(seznam[i]);
                        i++;
                    }
                    while (i < seznam.Length && seznam[i] != ',')
                    {
                        i++;
                    }
                }
                else
                {
                    while (i < seznam.Length && seznam[i] != ',')
                    {
                        hodnota.Append(seznam[i]);
                        i++;
                    }
                }
                string nazev = prefix + nazvy.Count.ToString();
                string text = c == '\'' ? hodnota.ToString() : hodnota.ToString().Trim();
                parametry.Add(new VelmeZo(nazev, System.Data.DbType.String, text));
                nazvy.Add("@" + nazev);
            }
            return string.Join(",", nazvy);
        }

    }
}
