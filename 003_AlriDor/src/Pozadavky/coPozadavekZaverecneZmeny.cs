/*
 * Models an employee's obligations as Zavazek rows of the zav_zam table, held per employee in a
 * Zav_zam list. Load fills Items with every row for OsCislo and sets that number on each item it
 * creates. DbInsert passes each item to Zavazek.DbInsert, which adds it as a new row. Items are
 * meant to belong to the single employee the list was created for.
 */
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.Prava;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Třída pro správu závazků v k.s. Zaměstnanec
    /// </summary>
    public class Zavazek
    {
        public Zavazek()
        {
        }


        public Int32 Id { get; set; }
        public Decimal OsCislo { get; set; }  
        public String Druh { get; set; }
        public DateTime? DatumOd { get; set; }
        public DateTime? DatumDo { get; set; }
        public DateTime? Splneno { get; set; }
        public String CestaSoubor { get; set; }
        public String Poznamka { get; set; }
        public String NazevSoubor { get; set; }
        public Int32? IdBlob { get; set; }
        public String SdileneUloziste{ get; set; }
        public String InventarniCislo { get; set; }
        public String VyrobniCislo { get; set; }


        public bool Smazano { get; set; }

         
        /// <summary>
        /// Zapíše závazek do databáze
        /// </summary>
        public void DbInsert()
        {
            // Id is not sent. The new key comes from InsertWithSerial for the id_zavazku column,
            // which replaces the {0} placeholder.
            string sql = @"insert into zav_zam(id_zavazku, os_cislo, druh,dat_od,datum_do,splneno,cesta_soubor,poznamka,nazev_soubor,id_blob,sdilene_uloziste,inventarni_cislo, vyrobni_cislo) 
 values({0}, @os_cislo, @druh,@dat_od,@datum_do,@splneno,@cesta_soubor,@poznamka,@nazev_soubor,@id_blob,@sdilene_uloziste,@inventarni_cislo,@vyrobni_cislo)";

            var parametry = new ParametryPrikazu()
            {
                new VelmeZoString("druh",Druh),
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoDatum("dat_od",DatumOd),
                new VelmeZoDatum("datum_do",DatumDo),
                new VelmeZoDatum("splneno",Splneno),
                new VelmeZoString("cesta_soubor",CestaSoubor),
                new VelmeZoString("poznamka",Poznamka),
                new VelmeZoString("nazev_soubor",NazevSoubor),
                new VelmeZoInt32("id_blob",IdBlob),
                new VelmeZoString("sdilene_uloziste",SdileneUloziste),
                new VelmeZoString("inventarni_cislo",InventarniCislo),
                new VelmeZoString("vyrobni_cislo",VyrobniCislo),
            };
            SqlPrikaz.InsertWithSerial(sql, "zav_zam", "id_zavazku", ref parametry);
        }


    }

    /// <summary>
    /// Objekt pro záložku Závazky formuláře zaměstnanec
    /// </summary>
    public class Zav_zam
    {

        /// <summary>
        /// Seznam závazků načtených pro objekt Zav_zam
        /// </summary>
        public List<Zavazek> Items { get; internal set; }

        /// <summary>
        /// OsCislo (objekt Zav_zam). 
        /// Aby nebylo třeba všude zadávat při práci s Items, které jsou vždy jen z jednoho zaměstnance.
        /// </summary>
        public decimal OsCislo { get; internal set; }


        /// <summary>
        /// Starts with an empty list, so DbInsert on a fresh object writes nothing until items are
        /// added or Load runs.
        /// </summary>
        public Zav_zam(decimal os_cislo)
        {
            Items = new List<Zavazek>();
            OsCislo = os_cislo;
        }

        /// <summary>
        /// Načte závazky k objektu Zav_zam
        /// </summary>
        public void Load()
        {
            // Replaces the list instead of appending, so calling Load twice does not duplicate
            // items.
            Items = new List<Zavazek>();

            ParametryPrikazu vstupy = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo)
            };

            string sql = "SELECT id_zavazku, druh,dat_od,datum_do,splneno,cesta_soubor,poznamka,nazev_soubor,id_blob,sdilene_uloziste,inventarni_cislo, vyrobni_cislo " +
                "  from zav_zam where os_cislo=@os_cislo";

            // Parameters are passed by ref, matching the other SqlPrikaz calls.
            using (var reader = SqlPrikaz.ExecuteReader(sql, ref vstupy))
            {
                while(reader.Read())
                {
                    Zavazek z = new Zavazek();
                    z.OsCislo = OsCislo;
                    // Columns are read by position, so these indexes must follow the order of the
                    // SELECT list above.
                    z.Id = GetNullOrData.GetInt32(reader, 0, 0);
                    z.Druh = GetNullOrData.GetString(reader, 1, "").Trim();
                    // A null dat_od becomes DateTime.MinValue, while a null datum_do or splneno
                    // stays null.
                    z.DatumOd = GetNullOrData.GetDateTime(reader,2,DateTime.MinValue);
                    z.DatumDo = GetNullOrData.GetDateTime(reader, 3);
                    z.Splneno = GetNullOrData.GetDateTime(reader, 4);
                    // SafeTrim is used on strings that may be null. VyrobniCislo is read without
                    // trimming.
                    z.CestaSoubor = GetNullOrData.GetString(reader, 5).SafeTrim();
                    z.Poznamka = GetNullOrData.GetString(reader, 6).SafeTrim();
                    z.NazevSoubor = GetNullOrData.GetString(reader, 7).SafeTrim();
                    z.IdBlob = GetNullOrData.GetInt32(reader, 8);
                    z.SdileneUloziste = GetNullOrData.GetString(reader, 9).SafeTrim();
                    z.InventarniCislo = GetNullOrData.GetString(reader, 10).SafeTrim();
                    z.VyrobniCislo = GetNullOrData.GetString(reader, 11);

                    Items.Add(z);
                }
            }
            
        }

        /// <summary>
        /// Ukládá aktuální seznam závazků do databáze.
        /// </summary>
        public void DbInsert()
        {
            // Each item is inserted as a new row; no existing rows are updated or deleted here.
            Items.ForEach(aa => aa.DbInsert());
        }



    }
}
