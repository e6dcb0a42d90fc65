/*
 * Lists agency workers (rows of pracovnici joined with prac_pom where id_agentury is set) for the
 * wage-payment group in parameter nepoc_vypl_str. A row is output only when the relation has a
 * BOSSNUM note and the row-rights check passes for that number. DataBind reads no arguments, so
 * the parameterless Retrieve and any other caller get the same result for the current Globals
 * state.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.Personal;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Sestava externistů podle firem
    /// </summary>
    [AuthorAttribute("MZ", "2015-10-21")]
    public class DefSestavy_Externiste : SestavaParent
    {
        [System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve()
        {
            // Passes default(RetrieveArgs); this report's DataBind reads nothing from its args.
            return this.Retrieve(default(RetrieveArgs));
        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "os_cislo", typeof(decimal) },
                { "zamestnanec", typeof(string) },
                
                { "kmen_str", typeof(string) },
                { "datum_nastupu", typeof(DateTime) },
                { "datum_vystupu", typeof(DateTime) },
                { "prac_agentura", typeof(string) },
                { "cis_pozadavku", typeof(string) },
                { "boss_number", typeof(string) },
                { "vykaz", typeof(string) },
            };
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            string PropertyWageDiv = Funkce.Parametr_cti.Get("nepoc_vypl_str", Globals.AktObdobi);
            // An empty parameter gives -1, so the query filters on z.vypl_str = -1; a non-numeric
            // value makes Convert.ToInt16 throw. Example: "3" gives the condition z.vypl_str = 3.
            short WageDiv = string.IsNullOrEmpty(PropertyWageDiv) ? (short)-1 : Convert.ToInt16(PropertyWageDiv);

            string sql = "SELECT z.os_cislo, z.kmen_str, z.datum_nastupu, z.datum_vystupu, z.id_agentury, p.cislo_pom, p.vykaz FROM pracovnici z, prac_pom p WHERE z.os_cislo = p.os_cislo AND z.id_agentury IS NOT NULL AND z.vypl_str = " + WageDiv;

            var rp = Globals.RadkovePrava;

            using (IDataReader rd = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (rd.Read())
                {
                    decimal os_cislo = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(rd, "os_cislo");
                    short cislo_pom = (short)AlriDor.Data.GetNullOrData.GetInt16(rd, "cislo_pom");

                    // The BOSSNUM note of this employment relation; a relation without it is
                    // skipped entirely, as the whole row build sits inside the non-empty check.
                    string result = AlriDor.Personal.Poznamky.Get(os_cislo, cislo_pom, "POMERY", "BOSSNUM");

                    decimal? boss_nummber = null;
                    if (!string.IsNullOrEmpty(result))
                    {
                        // A note that is not a number makes Convert.ToDecimal throw and stops the
                        // report.
                        boss_nummber = Convert.ToDecimal(result);
                        // The rights check is made on the boss number, not on the listed
                        // employee's os_cislo.
                        if (rp.OsCislo((decimal)boss_nummber, true))
                        {
                            string zamestnanec = Funkce.Pracovnik.CeleJmeno(os_cislo);
                            string kmenstr = AlriDor.Data.GetNullOrData.GetString(rd, "kmen_str");
                            DateTime nastup = (DateTime)AlriDor.Data.GetNullOrData.GetDbDateTime(rd, "datum_nastupu");
                            // Kept as the object GetDbDateTime returns and stored uncast, unlike
                            // datum_nastupu, which is cast to DateTime.
                            object vystup = AlriDor.Data.GetNullOrData.GetDbDateTime(rd, "datum_vystupu");

                            // id_agentury is read with -1 as its default and resolved to an agency
                            // name.
                            string prac_agentura = AlriDor.Funkce.Agenturnici.GetAgentura(AlriDor.Data.GetNullOrData.GetInt32(rd, "id_agentury", -1));

                            string vykaz = AlriDor.Data.GetNullOrData.GetString(rd, "vykaz");
                            if (!string.IsNullOrEmpty(vykaz))
                            {
                                // Only a non-empty vykaz code is replaced by its name from CisUniv
                                // list 25; an empty one is stored as it is.
                                vykaz = CisUniv.Nazev(25,vykaz);
                            }

                            string cisPozadavku = AlriDor.Personal.Poznamky.Get(os_cislo, cislo_pom, "POMERY", "Požadavek");


                            // Rows.Add() with no values creates and appends an empty row, which is
                            // then filled column by column.
                            DataRow newrow = this.Table.Rows.Add();

                            newrow["os_cislo"] = os_cislo;
                            newrow["kmen_str"] = kmenstr;
                            newrow["zamestnanec"] = zamestnanec;
                            newrow["datum_nastupu"] = nastup;
                            newrow["datum_vystupu"] = vystup;
                            newrow["prac_agentura"] = prac_agentura;
                            newrow["cis_pozadavku"] = cisPozadavku;
                            newrow["boss_number"] = boss_nummber;
                            newrow["vykaz"] = vykaz;

                        }
                    }
                }
                rd.Close();
            }
            
            return this.Table;
        }

    }
}
