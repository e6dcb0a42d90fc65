/*
 * Reads the current employee's practical-experience records from praktic_zkus into a DataTable for
 * data binding, one row per record. The experience code becomes a display name through
 * CisUniv.Nazev, and an empty place falls back to the employee's company name from the CisPodniky
 * list.
 */
namespace AlriDor.Personal
{
    using System;
    using System.Data;
    using System.Linq;
    using Ciselniky;
    using Data;
    using Obecne;

    [System.ComponentModel.DataObject]
    public class PraktickeZkusenosti
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public System.Data.DataTable AktZamestnanec()
        {
            System.Data.DataTable dt;

            dt = new System.Data.DataTable();

            dt.Columns.Add("zkusenost", typeof(string));             //název zkušenosti
            dt.Columns.Add("pocet_let", typeof(decimal));            //záznam, jak dlouho 
            dt.Columns.Add("ziskano_kde", typeof(string));           //kde získána
            dt.Columns.Add("ziskano_od", typeof(DateTime));          //kdy získána od
            dt.Columns.Add("ziskano_do", typeof(DateTime));          //kdy získána do

            // Only rows of Globals.OsCislo whose prepinac is null are read, and the column order
            // here must match reader indexes 0 to 4 below.
            string sel = "select zkusenost, pocet_let, ziskano_kde, ziskano_od, ziskano_do from praktic_zkus where os_cislo = " + Globals.OsCislo +
                         " and prepinac is null";

            using (System.Data.IDataReader rd = SqlPrikaz.ExecuteReader(sel))
            {
                // The company list is loaded once, before the loop, not per row.
                var PodnikoveUdaje = CisPodniky.VsechnyPodniky(false);

                while (rd.Read())
                {
                    DataRow dr = dt.Rows.Add();

                    string zkusenost = GetNullOrData.GetString(rd, 0);
                    dr["zkusenost"] = CisUniv.Nazev(49, zkusenost);

                    dr["pocet_let"] = GetNullOrData.GetDbDecimal(rd, 1);

                    string kde = GetNullOrData.GetString(rd, 2);
                    // A null or empty place becomes the name of the company whose id_podniku
                    // matches the one ViceIco returns for the employee.
                    kde = !String.IsNullOrEmpty(kde) ? kde : PodnikoveUdaje.FirstOrDefault(x => x.id_podniku == ViceIco.GetIdPodnikuZamestnance(Globals.OsCislo, 1.0)).nazev;
                    dr["ziskano_kde"] = (object)kde ?? DBNull.Value;

                    dr["ziskano_od"] = GetNullOrData.GetDbDateTime(rd, 3);
                    dr["ziskano_do"] = GetNullOrData.GetDbDateTime(rd, 4);
                }

                rd.Close();
            }

            return dt;
        }
    }
}
