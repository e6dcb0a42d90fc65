/*
 * Produces the verification request list in a short or a full form. Retrieve stores the full-form
 * flag in args.OAB1 and stretches the end date with PosledniDen. DataBind first builds one Table
 * row per non-archived body and process pair of each 'overovani' request. Only when OAB1 is true
 * does it make a second pass over the finished Table, copying the detailed answers from
 * workfl_hodnoty. GetSloupce always declares the detail columns, so in the short form they remain
 * DBNull.
 */
using AlriDor.PracovniMista;
using System;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.Extensions;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    [Author("AB", "2014-06-24")]
    [System.ComponentModel.DataObject]
    public class DefSestavy_overovani_zkr : SestavaParent
    {
        #region public methods

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(DateTime datum_od, DateTime datum_do, bool plna_verze)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datum_od;
            args.DatumDo = datum_do.PosledniDen();
            // OAB1 carries the plna_verze flag through the generic argument object; DataBind reads
            // it both for the plna column and to decide on the detail pass.
            args.OAB1 = plna_verze;           
            return Retrieve(args);
        }          

        #endregion

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Built once per call: ws turns phase and raw state into status text, and wp finds the
            // first phase of each request.
            WorkflowCollection ws = new WorkflowCollection(InitParam.Stavy);
            workfl_proc wp = new workfl_proc();

            // Unlike the key/value pivot in the other verification report, this query joins
            // process rows. A request with several non-archived process rows therefore appears
            // once per pair.
            using (var dr = SqlPrikaz.ExecuteReader("select a.id_poz, c.datum, c.stav, b.datum, c.zapsal, b.vyridit_do, c.faze " +
                                                    " from workfl_hl a, workfl_body b, workfl_proc c " +
                                                    " where a.typ='overovani' " +
                                                    " and a.id_poz=b.id_poz " +
                                                    " and c.id_poz=b.id_poz " +
                                                    " and (b.archiv IS NULL OR b.archiv<>'a') " +
                                                    " and (c.archiv IS NULL OR c.archiv<>'a') " +
                                                    " and b.datum between " + SqlPrikaz.ValueToString(args.DatumOd) + " and " + SqlPrikaz.ValueToString(args.DatumDo) +
                                                    " and a.id_poz=c.id_poz "))
            {
                while (dr.Read())
                {
                    // Only id_poz identifies the request here; all further request data is looked
                    // up by it.
                    int id_poz = GetNullOrData.GetInt32(dr, 0, 0);
                    // The employee number is not a query column. It is read from the request's
                    // stored os_cislo value, and Convert.ToDecimal throws if that text is not a
                    // number.
                    decimal os_cislo = Convert.ToDecimal(workfl_hodnoty.GetString(id_poz, "os_cislo"));
                    string kmen_str = Pracovnik.KmenStr(os_cislo);
                    // swp supplies the date shown in the datum column, which is the date of the
                    // request's first phase; datum_zmeny holds this process row's own date.
                    Str_workfl_proc swp = wp.GetPrvniFazi(id_poz);
                    DateTime datum_zmeny = GetNullOrData.GetDateTime(dr, 1, default(DateTime));
                    string stav = GetNullOrData.GetString(dr, 2, "").Trim();
                    DateTime datum = GetNullOrData.GetDateTime(dr, 3, default(DateTime));
                    decimal zapsal = GetNullOrData.GetDecimal(dr, 4, 0);
                    DateTime? vyridit_do = GetNullOrData.GetDateTime(dr, 5);
                    // faze and stav together select the status text below.
                    int faze = GetNullOrData.GetInt32(dr, 6, 0);            
                   
                    int id_pracmist = 0;
                    string pracmist = "";
                    // The workplace is taken from the employment valid on the period start. With
                    // no returned value or a non-positive id, prac_misto stays empty.
                    short cislo_pom = Prac_pom.Platny_Pomer(os_cislo, args.DatumOd);
                    object[] vrat;
                    Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "id_pracmist" }, out vrat);
                    if (vrat.Length > 0)
                        id_pracmist = Convert.ToInt32(vrat[0]);
                    if (id_pracmist > 0)
                        pracmist = PracMisto.CelyNazev(id_pracmist);

                    DataRow dr_table = Table.Rows.Add();
                    dr_table["id_poz"] = id_poz;
                    dr_table["os_cislo"] = os_cislo;
                    dr_table["jmeno"] = Pracovnik.PrijmeniJmeno(os_cislo);
                    dr_table["prac_misto"] = pracmist;
                    dr_table["stav"] = ws.GetStavText("overovani", faze, stav);
                    dr_table["datum"] = swp.datum;
                    dr_table["kmen_str"] = kmen_str;
                    dr_table["datum_zmeny"] = datum_zmeny;
                    // Without a deadline, vyresit_do stays DBNull rather than holding a default
                    // date.
                    if (vyridit_do.HasValue)
                        dr_table["vyresit_do"] = vyridit_do;
                    // zapsal is read as a number and stored as the result of
                    // Pracovnik.PrijmeniJmeno.
                    dr_table["zapsal"] = Pracovnik.PrijmeniJmeno(zapsal);
                    // Every row carries the same flag value, so the requested form can be seen
                    // from the data alone.
                    dr_table["plna"] = args.OAB1;
                }

                dr.Close();
            }

            // The detail pass runs after the reader is closed and walks all rows built above; rows
            // sharing an id_poz receive identical values.
            if (args.OAB1)
            {
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    DataRow drt = Table.Rows[i];
                    // id_poz is read back from the decimal column and converted to int for the
                    // workfl_hodnoty lookups.
                    int id_poz = Convert.ToInt32(Table.Rows[i]["id_poz"]);

                    drt["spolecnost_1"] = workfl_hodnoty.GetString(id_poz, "spolecnost_1");
                    // Date keys use GetDbDateTime and text keys use GetString, matching the
                    // DateTime and string column types.
                    drt["kontakt_dne_1"] = workfl_hodnoty.GetDbDateTime(id_poz, "kontakt_dne_1");
                    drt["reference_1"] = workfl_hodnoty.GetString(id_poz, "reference_1");

                    drt["spolecnost_1b"] = workfl_hodnoty.GetString(id_poz, "spolecnost_1b");
                    drt["kontakt_dne_1b"] = workfl_hodnoty.GetDbDateTime(id_poz, "kontakt_dne_1b");
                    drt["reference_1b"] = workfl_hodnoty.GetString(id_poz, "reference_1b");

                    drt["datum_2"] = workfl_hodnoty.GetDbDateTime(id_poz, "datum_2");
                    drt["vysledek_2"] = workfl_hodnoty.GetString(id_poz, "vysledek_2");

                    drt["vysledek_3"] = workfl_hodnoty.GetString(id_poz, "vysledek_3");

                    drt["datum_4"] = workfl_hodnoty.GetDbDateTime(id_poz, "datum_4");
                    drt["nalezen_4"] = workfl_hodnoty.GetString(id_poz, "nalezen_4");
                    drt["informace_4"] = workfl_hodnoty.GetString(id_poz, "informace_4");

                    drt["insolvence_datum_5"] = workfl_hodnoty.GetDbDateTime(id_poz, "insolvence_datum_5");
                    drt["insolvence_5"] = workfl_hodnoty.GetString(id_poz, "insolvence_5");
                    drt["insolvence_detail_5"] = workfl_hodnoty.GetString(id_poz, "insolvence_detail_5");

                    drt["exekuce_datum_5"] = workfl_hodnoty.GetDbDateTime(id_poz, "exekuce_datum_5");
                    drt["exekuce_5"] = workfl_hodnoty.GetString(id_poz, "exekuce_5");
                    drt["exekuce_detail_5"] = workfl_hodnoty.GetString(id_poz, "exekuce_detail_5");

                    drt["datum_6"] = workfl_hodnoty.GetDbDateTime(id_poz, "datum_6");
                    drt["detail_6"] = workfl_hodnoty.GetString(id_poz, "detail_6");

                    drt["obchod_datum_7"] = workfl_hodnoty.GetDbDateTime(id_poz, "obchod_datum_7");
                    drt["obchod_7"] = workfl_hodnoty.GetString(id_poz, "obchod_7");
                    drt["obchod_detail_7"] = workfl_hodnoty.GetString(id_poz, "obchod_detail_7");
                    drt["obchod_konflikt_7"] = workfl_hodnoty.GetString(id_poz, "obchod_konflikt_7");

                    drt["zivnost_datum_7"] = workfl_hodnoty.GetDbDateTime(id_poz, "zivnost_datum_7");
                    drt["zivnost_7"] = workfl_hodnoty.GetString(id_poz, "zivnost_7");
                    drt["zivnost_detail_7"] = workfl_hodnoty.GetString(id_poz, "zivnost_detail_7");
                    drt["zivnost_konflikt_7"] = workfl_hodnoty.GetString(id_poz, "zivnost_konflikt_7");

                    drt["fr_9"] = workfl_hodnoty.GetString(id_poz, "fr_9");
                    drt["fr_datum_9"] = workfl_hodnoty.GetDbDateTime(id_poz, "fr_datum_9");
                    drt["fr_riziko_9"] = workfl_hodnoty.GetString(id_poz, "fr_riziko_9");
                    drt["fr_riz_podr_9"] = workfl_hodnoty.GetString(id_poz, "fr_riz_podr_9");
                }
            }

            return Table;
        }
        
        /// <summary>
        /// Declares the short-form columns first, then every detail column, which is filled only in
        /// the full form; each name must match a string written in DataBind.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce ss = new SestavaSloupce();

            ss.Add("id_poz", typeof(decimal));
            ss.Add("os_cislo", typeof(decimal));
            ss.Add("jmeno", typeof(string));
            ss.Add("datum", typeof(DateTime));
            ss.Add("prac_misto", typeof(string));
            ss.Add("kmen_str", typeof(string));
            ss.Add("stav", typeof(string));
            ss.Add("datum_zmeny", typeof(DateTime));
            ss.Add("vyresit_do", typeof(DateTime));
            ss.Add("zapsal", typeof(string));
            ss.Add("plna", typeof(bool));
            ss.Add("spolecnost_1", typeof(string));
            ss.Add("kontakt_dne_1", typeof(DateTime));
            ss.Add("reference_1", typeof(string));
            ss.Add("spolecnost_1b", typeof(string));
            ss.Add("kontakt_dne_1b", typeof(DateTime));
            ss.Add("reference_1b", typeof(string));
            ss.Add("datum_2", typeof(DateTime));
            ss.Add("vysledek_2", typeof(string));
            ss.Add("vysledek_3", typeof(string));
            ss.Add("datum_4", typeof(DateTime));
            ss.Add("nalezen_4", typeof(string));
            ss.Add("informace_4", typeof(string));
            ss.Add("insolvence_datum_5", typeof(DateTime));
            ss.Add("insolvence_5", typeof(string));
            ss.Add("insolvence_detail_5", typeof(string));
            ss.Add("exekuce_datum_5", typeof(DateTime));
            ss.Add("exekuce_5", typeof(string));
            ss.Add("exekuce_detail_5", typeof(string));
            ss.Add("datum_6", typeof(DateTime));
            ss.Add("detail_6", typeof(string));
            ss.Add("obchod_datum_7", typeof(DateTime));
            ss.Add("obchod_7", typeof(string));
            ss.Add("obchod_detail_7", typeof(string));
            ss.Add("obchod_konflikt_7", typeof(string));
            ss.Add("zivnost_datum_7", typeof(DateTime));
            ss.Add("zivnost_7", typeof(string));
            ss.Add("zivnost_detail_7", typeof(string));
            ss.Add("zivnost_konflikt_7", typeof(string));
            ss.Add("fr_9", typeof(string));
            ss.Add("fr_datum_9", typeof(DateTime));
            ss.Add("fr_riziko_9", typeof(string));
            ss.Add("fr_riz_podr_9", typeof(string));

            return ss;
        }
    }
}
