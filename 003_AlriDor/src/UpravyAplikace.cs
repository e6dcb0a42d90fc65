/*
 * Reads the list of application changes from an XML resource embedded in the assembly and returns
 * them as a table for display, newest first. Entries limited to certain customers are shown only
 * to the current customer or group. The body text is trimmed and its line breaks turned into HTML
 * breaks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using AlriDor.Funkce;
using AlriDor.Data;
using System.Text.RegularExpressions;

namespace AlriDor
{
   /// <summary>
   /// Za práci s úpravami aplikace podle seznamu v matičním projektu
   /// </summary>
   [Author("AB","2009-06-04")]
   [DataObject]
   public class UpravyAplikace
   {
      ///<summary>
      ///Jména souborů k načtení
      ///</summary>
      public string EmbeddedFilePath
      { get { return "AlriDor.Resources.UpravyAplikace.xml"; } }

      
      /// <summary>
      /// Provede načtení seznamu úprav aplikace
      /// </summary>
      /// <returns>DataTable s úpravami</returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable SeznamUprav()
      {
         string customer = Zakaznik.GetCustomer();
         string group = Zakaznik.GetGroup();

         var s = new DataTable();
         s.Columns.Add("cas",typeof(DateTime));
         s.Columns.Add("hlavicka",typeof(string));
         s.Columns.Add("obsah",typeof(string));

         // Entries are ordered by the Cas attribute, parsed with the current culture, so a missing
         // or unparsable Cas throws.
         var upravy = AlriDor.Funkce.EmbeddedFile.GetXDocument(EmbeddedFilePath, null).Descendants("Uprava").OrderByDescending(uprava => DateTime.Parse(uprava.Attribute("Cas").Value));
         foreach (var uprava in upravy)
         {
            if (uprava.Element("Zakaznici") != null)
            {
               var zakaznici = uprava.Element("Zakaznici").Value.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
               // An entry is skipped only when its semicolon-separated list has at least one name
               // and neither the customer nor the group is among them; a missing element or a list
               // like ";;" shows the entry to everyone.
               if ((zakaznici.Length>0)&&(!zakaznici.Contains(customer))&&(!zakaznici.Contains(group)))
               {
                  continue;
               }
            }

            var row = s.Rows.Add();
            row["cas"] = DateTime.Parse(uprava.Attribute("Cas").Value);
            row["hlavicka"] = uprava.Element("Hlavicka") != null ? uprava.Element("Hlavicka").Value.Trim() : string.Empty;
            var obsah = uprava.Element("Obsah") != null ? uprava.Element("Obsah").Value.Trim() : string.Empty;
            // Each newline and the spaces after it become one "<br/>", so "a\n   b" becomes
            // "a<br/>b".
            obsah = Regex.Replace(obsah, @"\n *", "<br/>");
            row["obsah"] = obsah;
         }
         return s;
      }
   }
}
