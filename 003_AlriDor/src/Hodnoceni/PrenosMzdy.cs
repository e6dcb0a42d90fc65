using AlriDor;
using AlriDor.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Web;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Zip;

namespace AlriDor.Hodnoceni
{
    [Author("dev", "2017-01-23")]
    [DataObject]
    public partial class PrenosMzdy
    {
    }
}
