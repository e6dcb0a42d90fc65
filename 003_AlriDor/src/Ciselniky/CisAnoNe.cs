using System.Data;

namespace AlriDor.Ciselniky
{
    [AuthorAttribute("AB", "2013-03-26")]
    public class CisAnoNe
    {
        public static DataTable Seznam(bool pridatPrazdnyRadek)
        {
            // Fixed yes/no list whose values "a" and "n" match the flag codes stored in the
            // database. The texts come from global resources.
            DataTable oDataTable = new DataTable();
            oDataTable.Columns.Add("hodnota", typeof(string));
            oDataTable.Columns.Add("text", typeof(string));

            // The optional empty first row has null value and text, so it can serve as a "not
            // selected" choice.
            if (pridatPrazdnyRadek)
                oDataTable.Rows.Add();

            DataRow oRow = oDataTable.Rows.Add();
            oRow["hodnota"] = "a";
            oRow["text"] = Obecne.ReadGlobalResource.ZmenaTextu("[%ano%]");

            oRow = oDataTable.Rows.Add();
            oRow["hodnota"] = "n";
            oRow["text"] = Obecne.ReadGlobalResource.ZmenaTextu("[%ne%]");

            return oDataTable;
        }
    }
}
