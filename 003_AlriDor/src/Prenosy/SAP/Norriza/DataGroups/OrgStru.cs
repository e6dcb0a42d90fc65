/*
 * Builds the OrgStru table of links between objects, where each row ties an Id to a linked "O"
 * object with the same Binding text. Rows from SystemizaceStredisek.GetDataExternal come first,
 * linking each Kod to its KodNadriz as "O" rows with no dates. Then the systemization valid today
 * is walked from its first root node, and each item of type 1 becomes an "S" row linking the
 * position number to the StrediskoPM attribute read for today.
 */
using System;
using System.Data;
using System.Web;
using AlriDor.Systemizace;

namespace AlriDor.Prenosy.SAP.Norriza.DataGroups
{
    public class OrgStru : ExportData
    {
        public override string GroupName { get { return "OrgStru"; } }

        public override DataTable GetData()
        {
            var dt = new DataTable(GroupName);
            dt.Columns.Add("Id", typeof(string));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("DateFrom", typeof(DateTime));
            dt.Columns.Add("DateTo", typeof(DateTime));
            dt.Columns.Add("TypeOfLinkedObject", typeof(string));
            dt.Columns.Add("IdOfLinkedObject", typeof(string));
            dt.Columns.Add("Binding", typeof(string));

            var systemizaceStr = new AlriDor.PriveNor.DataGroups.SystemizaceStredisek(AlriDor.PriveNor.APIType.CyviLor);

            foreach (System.Data.DataRow row in systemizaceStr.GetDataExternal().Rows)
            {
                DataRow newRow = dt.NewRow();
                newRow["Id"] = row["Kod"];
                newRow["Type"] = "O";
                // Both dates stay null for "O" rows; only "S" rows carry a DateFrom.
                newRow["DateFrom"] = DBNull.Value;
                newRow["DateTo"] = DBNull.Value;
                newRow["TypeOfLinkedObject"] = "O";
                newRow["IdOfLinkedObject"] = row["KodNadriz"];
                newRow["Binding"] = "Patří k";
                dt.Rows.Add(newRow);
            }

            DateTime dMen = DateTime.Today;
            AlriDor.Systemizace.SystemizacePodniku systemiz = new Systemizace.SystemizacePodniku();
            var idPlatne = Systemizace.SystemizacePodniku.IdPlatneSystemizace(dMen);
            AlriDor.Systemizace.SystemizacniStrom strom = systemiz.SystemizaceStrom(idPlatne, dMen, new Systemizace.StavStromu { Zamestnanci = false});
            // This overload is called without a second argument, and its result may be null: a
            // null turns into DBNull in DateFrom below.
            var sysOd = Data.SqlPrikaz.ExecuteScalarDateTime(string.Format("SELECT datum_od FROM systemiz_podnik WHERE id_systemizace = {0}", idPlatne));
            var nl = strom?.Nodes;
            if (nl != null && nl.Count > 0)
            {
                // Same tree, same filter and same CisloPM call as in ObjectList, so the "S" Ids
                // here match the "S" Ids emitted there.
                foreach (var mSystemiz in nl[0].AllChildren.ToMista())
                {
                    if ((short)mSystemiz.Data["typ_polozky"] == 1) // 1 - pracovní místa
                    {
                        int id_pracovniho_mista = (int)mSystemiz.Data["id_pracmist"];
                        // Read for the same day used to choose the systemization, so the link uses
                        // the attribute value in force on the day the tree represents.
                        var id_strediska = PracovniMista.PracMisto.AtributPM(id_pracovniho_mista, PracovniMista.AtrPM.StrediskoPM, dMen);
                        string cisloPracMista = PracovniMista.PracMisto.CisloPM(id_pracovniho_mista);
                        DataRow newRow = dt.NewRow();
                        newRow["Id"] = cisloPracMista;
                        newRow["Type"] = "S";
                        newRow["DateFrom"] = sysOd ?? (object)DBNull.Value;
                        newRow["DateTo"] = DBNull.Value;
                        newRow["TypeOfLinkedObject"] = "O";
                        newRow["IdOfLinkedObject"] = id_strediska; 
                        newRow["Binding"] = "Patří k";
                        dt.Rows.Add(newRow);
                    }
                }
            }

            return dt;
        }

    }
}
