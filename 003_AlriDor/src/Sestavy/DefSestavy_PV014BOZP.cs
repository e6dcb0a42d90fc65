/*
 * Builds a BOZP certificate report. It lists upcoming training events for certificate types of the
 * configured kind, limited to employees the current user may see. The parameterless Retrieve fills
 * RetrieveArgs from the active period and hands them to the inherited Retrieve. DataBind reads one
 * SQL result and adds one row per visible participant to the inherited Table. The column names it
 * writes match the Nazev values declared in GetSloupce.
 */
using System;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class DefSestavy_PV014BOZP : SestavaParent
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve()
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = Globals.AktObdobi;
            // DatumDo is derived from DatumOd by PosledniDen, so the pair spans from
            // Globals.AktObdobi onward.
            args.DatumDo = args.DatumOd.PosledniDen();
            return this.Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            Prava.RadkovePrava prava = Globals.RadkovePrava;
            // The certificate type comes from the TypOsvedBOZP parameter. It is trimmed and its
            // single quotes are doubled before it goes into the SQL literal, so O'K becomes
            // 'O''K'.
            string typOsvedBOZP = AlriDor.Parametry.ParametrCti("TypOsvedBOZP");
            // An event is listed when it starts after today, or when its termin_do is after today
            // and systyp_akce is 'PP'. Both comparisons use TDate.Today rather than the dates
            // carried in args.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT akce_ucast.os_cislo, akce_zahl.pro_co, sko_cisl.text_osve, sko_cisl.opakovat, akce_zahl.nazev,  akce_zahl.dat_od, akce_zahl.termin_do FROM akce_ucast, akce_zahl, sko_cisl WHERE ( akce_ucast.p_cislo = akce_zahl.p_cislo ) and ( akce_zahl.pro_co = sko_cisl.cislo ) and ( sko_cisl.typ = '" + typOsvedBOZP.Trim().Replace("'", "''") + "' ) and ( ( akce_zahl.dat_od > " + TDate.Today.ToDbString() + " ) OR ( akce_zahl.termin_do > " + TDate.Today.ToDbString() + " and systyp_akce = 'PP') )"))
            {
                while (reader.Read())
                {
                    decimal osCislo = reader.GetDecimal(0);
                    // Row-level rights filter: a participant whose personal number prava.OsCislo
                    // rejects is skipped and never reaches the table.
                    if (prava.OsCislo(osCislo))
                    {
                        DataRow row = Table.Rows.Add();
                        row["os_cislo"] = osCislo;
                        row["zamestnanec"] = Pracovnik.CeleJmeno(osCislo);
                        row["cislo_osvedceni"] = GetNullOrData.GetString(reader, 1);
                        row["nazev_osvedceni"] = GetNullOrData.GetStringPreklad(reader, 2);
                        // GetString yields DBNull.Value for a null column, and that value is
                        // stored unchanged. Only 'n' and 'a' are rewritten, to "Ne" and "Ano"; any
                        // other code passes through as read.
                        object opakovat = GetNullOrData.GetString(reader, 3);
                        if (opakovat != DBNull.Value)
                        {
                            if (opakovat.ToString() == "n")
                                opakovat = "Ne";
                            if (opakovat.ToString() == "a")
                                opakovat = "Ano";
                        }
                        row["opakovat"] = opakovat;
                        row["nazev_akce"] = GetNullOrData.GetString(reader, 4);
                        row["termin_akce"] = GetNullOrData.GetDbDateTime(reader, 5);
                        row["predbezny_termin"] = GetNullOrData.GetDbDateTime(reader, 6);
                    }
                }
                reader.Close();
            }
            return Table;
        }


        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
        {
            new SestavaSloupec {Nazev = "os_cislo", Hlavicka = "Osobní číslo", Typ = typeof(decimal)},
            new SestavaSloupec {Nazev = "zamestnanec", Hlavicka = "Zaměstnanec", Typ = typeof(string)},
            new SestavaSloupec {Nazev = "cislo_osvedceni", Hlavicka = "Č.O.", Typ = typeof(string)},
            new SestavaSloupec {Nazev = "nazev_osvedceni", Hlavicka = "N.O.", Typ = typeof(string)},
            new SestavaSloupec {Nazev = "opakovat", Hlavicka = "Opak.", Typ =typeof(string)},
            new SestavaSloupec {Nazev = "nazev_akce", Hlavicka = "Školící akce", Typ =typeof(string)},
            new SestavaSloupec {Nazev = "termin_akce", Hlavicka = "Termín akce", Typ =typeof(DateTime)},
                new SestavaSloupec {Nazev = "predbezny_termin", Hlavicka = "Předběžný termín",Typ= typeof(DateTime)}
        };
        }
    }
}
