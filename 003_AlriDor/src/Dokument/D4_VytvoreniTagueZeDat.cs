using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls;
using DORDEREN.Classes;
using static DORDEREN.Util;
using static DORDEREN.Classes.DAL;
using AlriDor.Funkce;
using DORDEREN.Interface;
using DORDEREN.Classes.Data;
using DORDEREN.Email.Preference;
using AlriDor.Dochazka.D4;
using AlriDor.Section;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Callback that receives generated document bytes together with the data row they were built
    /// from.
    /// </summary>
    public delegate void UlozDokumentDelegate(byte[] data, DataRow row);
}
