/*
 * Wraps an ISoSS result file held as UTF-8 XML bytes. The constructor inspects the root element
 * and records a one-letter kind: "I" for a creation result, "U" for a change result, or empty for
 * anything else. GetResult then deserializes the bytes into the matching generated type and wraps
 * it in the DavkaZamestnanec…Vysledek class from ISOSS_Vysledek.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using AlriDor.Funkce;
using System.Xml.Serialization;
using AlriDor.Data;

namespace AlriDor.Prenosy.ISoSS
{
   public class ISoSS_Result
   {
      private byte[] _ResFileData;
      private string _Type;
      
      /// <summary>
      /// The XML is parsed right here to find the kind, so malformed input throws from the
      /// constructor rather than from GetResult.
      /// </summary>
      public ISoSS_Result(byte[] aData)
      {
         _ResFileData = aData;
         _Type = _GetResultType(aData);
      }


      /// <summary>
      /// Returns null when the root element matched neither kind. Otherwise the caller must cast
      /// the object to DavkaZamestnanecZalozeniVysledek or DavkaZamestnanecZmenaVysledek.
      /// </summary>
      public object GetResult()
      {
         object result = null;
         string vysledek = string.Empty;

         if (_Type == "I")
         {
            using (StreamReader sr = new StreamReader(new MemoryStream(_ResFileData), Encoding.UTF8))
            {
               StringReader stringReader = new StringReader(sr.ReadToEnd());
               XmlSerializer ser = new XmlSerializer(typeof(ZamestnanecZalozeniVysledekType));
               ZamestnanecZalozeniVysledekType data = (ZamestnanecZalozeniVysledekType)ser.Deserialize(stringReader);
               result = new DavkaZamestnanecZalozeniVysledek(data);
            }
         }
         else if (_Type == "U")
         {
            using (StreamReader sr = new StreamReader(new MemoryStream(_ResFileData), Encoding.UTF8))
            {
               StringReader stringReader = new StringReader(sr.ReadToEnd());
               XmlSerializer ser = new XmlSerializer(typeof(ZamestnanecZmenaVysledekType));
               ZamestnanecZmenaVysledekType data = (ZamestnanecZmenaVysledekType)ser.Deserialize(stringReader);
               result = new DavkaZamestnanecZmenaVysledek(data);
            }
         }

         return result;
      }

      private void _SaveErrResult(DavkaZamestnanecZalozeniVysledek aResult)
      {
         List<ZamestnanecZalozeniVysledek> data = aResult.ZamestnanecZalozeniVysledek;
         if (data == null)
            return;

         // Only batches whose status, after trimming, is "8" go further. DavkaIdExterni must then
         // be numeric, or Convert.ToInt32 throws.
         if (aResult.DavkaStatus.Trim() != "8")
            return;

         int id = Convert.ToInt32(aResult.DavkaIdExterni);

         foreach (ZamestnanecZalozeniVysledek zam in data)
         {
            int osCislo = zam.Cislo;
            string priznak = zam.Typ;
            string text = zam.Text;
         }
      }
      
      /// <summary>
      /// Matching uses LocalName, so a namespace prefix on the root does not matter. With
      /// XmlResolver set to null, external DTDs or entities are not fetched while loading.
      /// </summary>
      private string _GetResultType(byte[] aData)
      {
         string typ = "";
         string xml = Encoding.UTF8.GetString(aData);

         XmlDocument doc = new XmlDocument();
         doc.XmlResolver = null;
         doc.LoadXml(xml);

         string element = doc.DocumentElement?.LocalName;
         if (element == "ZamestnanecZmenaVysledek")
            typ = "U";
         else if (element == "ZamestnanecZalozeniVysledek")
            typ = "I";

         return typ;
      }
   }
}
