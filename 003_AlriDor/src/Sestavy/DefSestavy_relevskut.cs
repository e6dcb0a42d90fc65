/*
 * Lists review workflow requests of type 'relev' whose point dates fall in a date range, one row
 * per joined workflow point and process record, with the person, their job position and the areas
 * marked as findings. Retrieve packs the range into RetrieveArgs. DataBind then reads the
 * non-archived records, looks up each person's position valid at the range start and reads the
 * values stored under keys "2" to "7". GetSloupce declares the column keys that DataBind writes.
 */
using System;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;

namespace AlriDor.Sestavy
{
    [ AuthorAttribute( "XY", "2013-06-20" ), DataObject( true) ]
    public class DefSestavy_relevskut : SestavaParent
    {
  
        /// <summary>
        /// The end of the range is passed through PosledniDen before it is used as the upper bound.
        /// </summary>
        [ DataObjectMethod(DataObjectMethodType.Select) ]
        public DataTable Retrieve(DateTime datum_od, DateTime datum_do)
        {
            RetrieveArgs args = new RetrieveArgs();

            args.DatumOd = datum_od;
            args.DatumDo = datum_do.PosledniDen();

            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The three workflow tables are joined on id_poz; rows whose archive flag is 'a' are
            // skipped in both the point and process tables, and the range is applied to the point
            // date b.datum.
            using (IDataReader rd =
                SqlPrikaz.ExecuteReader(
                    $"select a.id_poz, a.os_cislo, c.datum, c.stav, b.datum  from workfl_hl a, workfl_body b, workfl_proc c  where a.typ='relev'  and a.id_poz=b.id_poz  and c.id_poz=b.id_poz  and (b.archiv IS NULL OR b.archiv<>'a')  and (c.archiv IS NULL OR c.archiv<>'a')  and b.datum between {args.DatumOd.ValueToString()} and {args.DatumDo.ValueToString()} and a.id_poz=c.id_poz "))
            {
                while (rd.Read())
                {
                    DataRow newRow = Table.Rows.Add();

                    // Ordinal 2 is the process date c.datum, stored as datum_zmeny, and ordinal 4
                    // is the point date b.datum, stored as datum.
                    int id_poz = rd.GetInt32(0, 0);
                    decimal os_cislo = rd.GetDecimal(1, 0);
                    DateTime datum_zmeny = rd.GetDateTime(2, default(DateTime));
                    string stav = rd.GetString(3, "").Trim();
                    DateTime datum = rd.GetDateTime(4, default(DateTime));

                    // Pracoviště

                    int id_pracmist = 0;
                    string prm_nazev = "";

                    // The position is taken from the relationship valid at the range start, not at
                    // the row's own date; with no position id above 0 the name stays empty.
                    var poradi = Prac_pom.Platny_Pomer(os_cislo, args.DatumOd);
                    Prac_pom.GetPolozky(os_cislo, poradi, new string[] {"id_pracmist"}, out object[] pole);

                    if (pole.Length > 0)
                        id_pracmist = Convert.ToInt32(pole[0]);
                    
                    if (id_pracmist > 0)
                    {
                        prm_nazev = PracovniMista.PracMisto.CelyNazev(id_pracmist);
                    }

                    // Nový řádek

                    newRow["id_poz"] = id_poz;
                    newRow["os_cislo"] = os_cislo;
                    newRow["jmeno"] = Pracovnik.PrijmeniJmeno(os_cislo);
                    newRow["prac_misto"] = prm_nazev;
                    newRow["stav"] = stav;
                    newRow["datum"] = datum;
                    newRow["datum_zmeny"] = datum_zmeny;

                    // Findings
                    newRow["finding"] = "n";
                    newRow["oblast2"] = false;
                    newRow["oblast3"] = false;
                    newRow["oblast4"] = false;
                    newRow["oblast5"] = false;
                    newRow["oblast6"] = false;
                    newRow["oblast7"] = false;

                    bool finding = false;

                    // Finding 2
                    if (workfl_hodnoty.GetString(id_poz, "2") == "a")
                    {
                        finding = true;
                        newRow["oblast2"] = true;
                    }

                    // Finding 3
                    if (workfl_hodnoty.GetString(id_poz, "3") == "a")
                    {
                        finding = true;
                        newRow["oblast3"] = true;
                    }

                    // Finding 4
                    if (workfl_hodnoty.GetString(id_poz, "4") == "a")
                    {
                        finding = true;
                        newRow["oblast4"] = true;
                    }

                    // Finding 5
                    if (workfl_hodnoty.GetString(id_poz, "5") == "a")
                    {
                        finding = true;
                        newRow["oblast5"] = true;
                    }

                    // Finding 6
                    if (workfl_hodnoty.GetString(id_poz, "6") == "a")
                    {
                        finding = true;
                        newRow["oblast6"] = true;
                    }

                    // Finding 7
                    if (workfl_hodnoty.GetString(id_poz, "7") == "a")
                    {
                        finding = true;
                        newRow["oblast7"] = true;
                    }

                    if (finding)
                    {
                        newRow["finding"] = "a";
                    }
                }

                rd.Close();
            }

            return Table;
        }

        /// <summary>
        /// The 'datum_zmeny' column is declared as string, while DataBind puts a DateTime into it.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce ss =
                new SestavaSloupce()
                {
                    { "id_poz", typeof(decimal) },
                    { "os_cislo", typeof(decimal) },
                    { "jmeno", typeof(string) },
                    { "datum", typeof(DateTime) },
                    { "prac_misto", typeof(string) },
                    { "finding", typeof(string) },
                    { "oblast2", typeof(bool) },
                    { "oblast3", typeof(bool) },
                    { "oblast4", typeof(bool) },
                    { "oblast5", typeof(bool) },
                    { "oblast6", typeof(bool) },
                    { "oblast7", typeof(bool) },
                    { "stav", typeof(string) },
                    { "datum_zmeny", typeof(string) }
                };
            return ss;
        }
    }
}
