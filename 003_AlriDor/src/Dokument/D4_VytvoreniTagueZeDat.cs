/*
 * Declares UlozDokumentDelegate, a callback receiving a byte array together with a DataRow.
 */
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls;
using AlriDor.Funkce;
using AlriDor.Dochazka.D4;

namespace AlriDor.Dokument
{
    public delegate void UlozDokumentDelegate(byte[] data, DataRow row);
}
