/*
 * Lists unfilled workplaces for the current period. For each workplace valid in the month, it
 * counts the employment relationships assigned to it and compares that count with the required
 * headcount stored as a workplace attribute. A row is produced only when the required count is
 * higher and the user's row rights allow the workplace's cost centre. When the flag passed to
 * Retrieve is set, only workplaces with a matching systemizace record for the month are
 * considered.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PracovniMista;
using AlriDor.Funkce;
using System.Linq;
using System.Text;


namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_per008 : SestavaParent
    {
        /// <summary>
        /// This is a data-source select entry. It puts the flag into OAB1 and Globals.AktObdobi
        /// into DatumOd, then hands these args to base.Retrieve.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(bool jensystemizovana)
        {
            var args = new RetrieveArgs();
            args.OAB1 = jensystemizovana;
            args.DatumOd = Globals.AktObdobi;
            return base.Retrieve(args);
        }
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // parametry
            int poradi = 0;
            int? skutecnyPocet = 0;
            int parsedPocet;
            string strMisto = "";
            string strCisMist1 = "";
            string strCisMist2 = "";
            string strOj = "";
            string strOj1 = "";
            CisOrgUtvar.VsechnyOj();

            // vytvoření proměnné, která určují období
            DateTime datOd = args.DatumOd;
            // datOd and datDo are bound as the @prvni and @posl parameters, which cover the whole
            // month.
            DateTime datDo = datOd.PosledniDen();

            // chci jen volná místa
            var sqlPrikaz =
                      @"
                SELECT 
                    pom.id_pracmist, 
                    pom.naz_pracmist, 
                    pom.cis_pracmist, 
                    COUNT(p.id_pracmist) AS skut_pocet
                FROM (
                    SELECT DISTINCT 
                        m.id_pracmist, 
                        m.naz_pracmist, 
                        m.cis_pracmist
                    FROM prac_mist m
                    " + (args.OAB1 ? @"
                    INNER JOIN systemizace s ON m.id_pracmist = s.id_pracmist
                        AND (s.datum_od <= @posl OR s.datum_od IS NULL)
                        AND (s.datum_do >= @prvni OR s.datum_do IS NULL)
                    " : "") + @"
                    WHERE (m.datum_od <= @posl OR m.datum_od IS NULL)
                        AND (m.datum_do >= @prvni OR m.datum_do IS NULL)
                        AND m.cis_pracmist NOT LIKE '-%'
                ) AS pom
                LEFT OUTER JOIN prac_pom p ON pom.id_pracmist = p.id_pracmist
                    AND p.datum_nastupu <= @posl
                    AND (p.datum_ukonc IS NULL OR p.datum_ukonc >= @prvni)
                GROUP BY pom.id_pracmist, pom.naz_pracmist, pom.cis_pracmist;
            ";
            //Standardizace pomocí metody k odstranění přebytečných mezer, tabulátorů a nadbytečných znaků nového řádku.
            sqlPrikaz = sqlPrikaz.MinifySql();
            // definice DB Param
            var pars = new ParametryPrikazu
            {
                new VelmeZo("prvni", DbType.Date, datOd),
                new VelmeZo("posl", DbType.Date, datDo)
            };

            // atributy pracovního místa, které budeme načítat
            const short atrStredisko = 1;
            // Only these three attribute codes are preloaded, and HodnotaAtributu is asked for
            // nothing else.
            const short atrPozadovanyPocet = 4;
            const short atrOddeleni = 40;
            List<short> CisAtrPrac = new List<short>();
            CisAtrPrac.Add(atrStredisko);          //Středisko
            CisAtrPrac.Add(atrPozadovanyPocet);    //Požadovaný počet zaměstnanců
            CisAtrPrac.Add(atrOddeleni);           //Oddělení

            // The PracMistAtrib instance is created once before the loop and then queried by
            // workplace id for each row.
            var pracMisto = new PracMistAtrib(null, CisAtrPrac);
            var prava = Globals.RadkovePrava;
            // In the query, workplaces and optional systemizace records are kept when their date
            // range overlaps the month, with null meaning open-ended, and numbers starting with
            // '-' are excluded. The LEFT JOIN keeps workplaces with nobody assigned, and because
            // COUNT(p.id_pracmist) ignores unmatched rows, they get 0.
            using (IDataReader dtr = SqlPrikaz.ExecuteReader(sqlPrikaz, ref pars))
            {
                while (dtr.Read())
                {
                    // načtení číselných hodnot
                    poradi = dtr.GetInt32(0);
                    // načtení textových hodnot
                    strMisto = dtr.GetString(1);
                    strCisMist1 = dtr.GetString(2);
                    // Despite its name, poradi holds the workplace id from column 0. The
                    // cost-centre attribute read here decides, through
                    // Globals.RadkovePrava.Stredisko, whether the workplace is considered at all.
                    strCisMist2 = pracMisto.HodnotaAtributu(poradi, atrStredisko);

                    // ověření práv uživatele ke středisku
                    if (prava.Stredisko(strCisMist2))
                    {
                        // strOj is reset for each workplace so that an empty department attribute
                        // does not carry over the previous row's value.
                        strOj = "";

                        // kontrola, zda je požadovaný počet větší než skutečný
                        // pokud ne, místo se zde vůbec neobjeví
                        parsedPocet = ObjectExtensions.TryParse<int>(pracMisto.HodnotaAtributu(poradi, atrPozadovanyPocet));
                        // skut_pocet is read by column name with 0 as the fallback.
                        skutecnyPocet = GetNullOrData.GetInt32(dtr, "skut_pocet", 0);
                        // Only shortfalls are listed. For example, a required count of 5 with 3
                        // assigned gives a row with chybejici_pocet of 2, while a required count
                        // of 3 with 3 or more assigned gives no row.
                        if (parsedPocet > skutecnyPocet)
                        {
                            strOj1 = pracMisto.HodnotaAtributu(poradi, atrOddeleni);
                            // A missing or empty department attribute leaves oj as an empty
                            // string.
                            if (!string.IsNullOrEmpty(strOj1))
                            {
                                strOj = strOj1.Trim();
                            }

                            var dr = this.Table.Rows.Add();
                            dr["cis_pracmist"] = strCisMist1.Trim();
                            dr["prac_misto"] = strMisto.Trim();
                            dr["pozadovany_pocet"] = parsedPocet;   //požadovaný počet
                            dr["skutecny_pocet"] = skutecnyPocet;   //skutečný počet
                            dr["chybejici_pocet"] = parsedPocet - skutecnyPocet;   //chybějící počet
                            // prac_smlouva is always written as an empty string, so its column is
                            // always blank.
                            dr["prac_smlouva"] = "";
                            dr["oj"] = strOj;
                        }
                    }
                }
            }

            return this.Table;
        }

        /// <summary>
        /// oj is listed first, so the organisational unit is the first column.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                new SestavaSloupec
                {
                    Nazev = "oj",
                    Hlavicka = "Org. jednotka",
                    Typ = typeof(string)
                },
                new SestavaSloupec
                {
                    Nazev = "cis_pracmist",
                    Hlavicka = "Číslo místa",
                    Typ = typeof(string)
                },
                new SestavaSloupec
                {
                    Nazev = "prac_misto",
                    Hlavicka = "Prac. místo",
                    Typ = typeof(string)
                },
                new SestavaSloupec
                {
                    Nazev = "pozadovany_pocet",
                    Hlavicka = "Plán. počet",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "skutecny_pocet",
                    Hlavicka = "Skut. počet",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "chybejici_pocet",
                    Hlavicka = "Chybějící počet",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "prac_smlouva",
                    Hlavicka = "Druh smlouvy",
                    Typ = typeof(string)
                }
            };
        }


    }
}
