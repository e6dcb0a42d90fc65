/*
 * Builds the ObjectList table of exportable objects from two sources. First, the systemization
 * valid today is loaded as a tree without employees, and every item of type 1 under the first root
 * node becomes an "S" row keyed by its position number, named from the position and dated from the
 * systemization start. Then each row returned by SystemizaceStredisek.GetDataExternal becomes an
 * "O" row keyed by Kod and named by Nazev. DateTo is never filled on any row, and neither is
 * ObjectAbbreviation.
 */
using System;
using System.Data;
using System.Web;
using AlriDor.Systemizace;

namespace AlriDor.Prenosy.SAP.Norriza.DataGroups
{
    class ObjectList : ExportData
    {
        public override string GroupName { get { return "ObjectList"; } }

        public override DataTable GetData()
        {
            DataTable dtNorriza = new DataTable(GroupName);

            dtNorriza.Columns.Add("Id", typeof(string));
            dtNorriza.Columns.Add("Type", typeof(string));
            dtNorriza.Columns.Add("DateFrom", typeof(DateTime));
            dtNorriza.Columns.Add("DateTo", typeof(DateTime));
            dtNorriza.Columns.Add("ObjectAbbreviation", typeof(string));
            dtNorriza.Columns.Add("Name", typeof(string));

            DateTime dMen = DateTime.Today;
            AlriDor.Systemizace.SystemizacePodniku systemiz = new Systemizace.SystemizacePodniku();
            var idPlatne = Systemizace.SystemizacePodniku.IdPlatneSystemizace(dMen);
            AlriDor.Systemizace.SystemizacniStrom strom = systemiz.SystemizaceStrom(idPlatne, dMen, new Systemizace.StavStromu { Zamestnanci = false });
            // The null-conditional means a missing tree yields no "S" rows instead of an
            // exception; only nl[0] is walked, so any further root nodes are ignored.
            var nl = strom?.Nodes;
            if (nl != null && nl.Count > 0)
            {
                // Start date of the valid systemization, read once and shared by every "S" row,
                // with DateTime.MinValue passed as the second argument.
                DateTime sysOd = Data.SqlPrikaz.ExecuteScalarDateTime(string.Format("SELECT datum_od FROM systemiz_podnik WHERE id_systemizace = {0}", idPlatne), DateTime.MinValue);
                foreach (var mSystemiz in nl[0].AllChildren.ToMista())
                {
                    // The cast unboxes, so the column must hold a boxed short or an
                    // InvalidCastException is thrown.
                    if ((short)mSystemiz.Data["typ_polozky"] == 1) // 1 - pracovní místa
                    {
                        int id_pracovniho_mista = (int)mSystemiz.Data["id_pracmist"];
                        string pracNazev = PracovniMista.PracMisto.NazevPM(id_pracovniho_mista);
                        string cisloPracMista = PracovniMista.PracMisto.CisloPM(id_pracovniho_mista);
                        DataRow wRow = dtNorriza.NewRow();
                        wRow["Id"] = cisloPracMista;
                        wRow["Type"] = "S";
                        wRow["Name"] = pracNazev?.Trim();
                        wRow["DateFrom"] = sysOd;
                        wRow["ObjectAbbreviation"] = DBNull.Value;
                        dtNorriza.Rows.Add(wRow);
                    }
                }
            }

            var systemizaceStr = new AlriDor.PriveNor.DataGroups.SystemizaceStredisek(AlriDor.PriveNor.APIType.CyviLor);

            foreach (System.Data.DataRow row in systemizaceStr.GetDataExternal().Rows)
            {
                DataRow wRow = dtNorriza.NewRow();
                wRow["Id"] = row["Kod"];
                // "O" rows get no DateFrom, so it stays DBNull, unlike the "S" rows.
                wRow["Type"] = "O";
                wRow["Name"] = row["Nazev"];
                wRow["ObjectAbbreviation"] = DBNull.Value;
                dtNorriza.Rows.Add(wRow);
            }
            return dtNorriza;
        }
    }
}
