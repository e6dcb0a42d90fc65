/*
 * Reads an XML file and makes one record per Stravnik element found under Firma elements, with its
 * ID and four numeric values parsed through F_String.StrDecNum. The list is turned into a
 * DataTable, and the serialized result is returned through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.ZakSpec
{
    public class StravaSnemovna
    {
        [PBProxyMethod]
        public static void LoadData(string fileName, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            // DTDs are skipped and no external resources are resolved while the file is loaded.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XDocument xmlDoc;
            using (var reader = XmlReader.Create(fileName, settings))
            {
                xmlDoc = XDocument.Load(reader);
            }

            // XML names are case-sensitive, so the elements must be named exactly
            // "Objednano_obedu" and "Objednano_veceri". A Stravnik without the ID attribute or
            // without any of the four elements makes the load throw.
            List<Stravnik> stravnici = xmlDoc.Descendants("Firma").Descendants("Stravnik")
                .Select(d => new Stravnik()
                {
                    OsCislo = (decimal)d.Attribute("ID"),
                    Cena = F_String.StrDecNum(d.Element("Cena").Value).Value,
                    Doplnkovy_Prodej = F_String.StrDecNum(d.Element("Doplnkovy_Prodej").Value).Value,
                     Objednano_Obedu = F_String.StrDecNum(d.Element("Objednano_obedu").Value).Value,
                    Objednano_Veceri = F_String.StrDecNum(d.Element("Objednano_veceri").Value).Value
                }).ToList();
            // The incoming value of anv_data is ignored and overwritten.
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(stravnici.ToDataTable(), null);

        }

        /// <summary>
        /// One diner record, collected into a list that is passed to ToDataTable.
        /// </summary>
        private class Stravnik
        {
            public decimal OsCislo { get; set; }
            public decimal Cena { get; set; }

            public decimal Doplnkovy_Prodej
            {
                get;
                set;
            }

            public decimal Objednano_Obedu
            {
                get;
                set;
            }

            public decimal Objednano_Veceri { get; set; }
        }
    }
}
