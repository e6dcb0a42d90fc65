/*
 * Lists conflict workflow requests whose body date falls in a period, enriched with employee name,
 * workplace, status text, stored values and the first direct superior. Retrieve stretches the end
 * date with PosledniDen and passes the range to the inherited Retrieve. DataBind reads the joined
 * workflow rows and, for each one, runs further lookups through Prac_pom, PracMisto, Pracovnik,
 * workfl_hodnoty and StrukturaOrganizace. GetSloupce defines the thirteen columns DataBind writes.
 */
using System;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Data;
using AlriDor.PracovniMista;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    [Author("AB", "2014-06-24")]
    public class DefSestavy_konflikty : SestavaParent
    {
        #region public methods

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(DateTime datum_od, DateTime datum_do)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datum_od;
            args.DatumDo = datum_do.PosledniDen();
            return Retrieve(args);
        }

        #endregion

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // org and ws are built once per call and reused for every row.
            StrukturaOrganizace org = new StrukturaOrganizace();
            WorkflowCollection ws = new WorkflowCollection(InitParam.Stavy);
            // Archived body and process rows are excluded. The join yields one reader row per
            // non-archived body and process pair, and each becomes its own Table row with no
            // merging by id_poz.
            using (var dr = SqlPrikaz.ExecuteReader("select a.id_poz, a.os_cislo, c.datum, c.stav, b.datum, d.kmen_str, c.faze " +
                                                         " from workfl_hl a, workfl_body b, workfl_proc c, pracovnici d " +
                                                         " where a.typ='konflikt' " +
                                                         " and a.id_poz=b.id_poz " +
                                                         " and c.id_poz=b.id_poz " +
                                                         " and (b.archiv IS NULL OR b.archiv<>'a') " +
                                                         " and (c.archiv IS NULL OR c.archiv<>'a') " +
                                                         " and b.datum between " + SqlPrikaz.ValueToString(args.DatumOd) + " and " + SqlPrikaz.ValueToString(args.DatumDo) +
                                                         " and a.id_poz=c.id_poz " +
                                                         " and a.os_cislo=d.os_cislo "))
            {
                while (dr.Read())
                {
                    int id_poz = GetNullOrData.GetInt32(dr, 0, 0);
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0);
                    string stav = GetNullOrData.GetString(dr, 3, "").Trim();
                    DateTime datum_zmeny = GetNullOrData.GetDateTime(dr, 4, default(DateTime));
                    string kmen_str = GetNullOrData.GetString(dr, 5, "").Trim();
                    int faze = GetNullOrData.GetInt16(dr, 6, 0);

                    // Request details are stored as key/value pairs in workfl_hodnoty and are
                    // fetched one key at a time by id_poz.
                    string event_type = workfl_hodnoty.GetString(id_poz, "event_type");
                    string sub_po = workfl_hodnoty.GetString(id_poz, "sub_po");
                    string popis = workfl_hodnoty.GetString(id_poz, "description");
                    string poznamka = workfl_hodnoty.GetString(id_poz, "poznamka");

                    int id_pracmist = 0;
                    string pracmist = "";
                    // The workplace comes from the employment valid on the period start, not on
                    // the change date. If GetPolozky returns no value, or an id of 0 or less,
                    // prac_misto stays empty.
                    short cislo_pom = Prac_pom.Platny_Pomer(os_cislo, args.DatumOd);
                    object[] vrat;
                    Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "id_pracmist" }, out vrat);
                    if (vrat.Length > 0)
                        id_pracmist = Convert.ToInt32(vrat[0]);
                    if (id_pracmist > 0)
                        pracmist = PracMisto.CelyNazev(id_pracmist);

                    DataRow dr_table = Table.Rows.Add();
                    dr_table["id_poz"] = id_poz;
                    dr_table["os_cislo"] = os_cislo;
                    dr_table["jmeno"] = Pracovnik.PrijmeniJmeno(os_cislo);
                    dr_table["prac_misto"] = pracmist;
                    // Status text depends on workflow type, phase and raw state, resolved through
                    // the collection built from InitParam.Stavy.
                    dr_table["stav"] = ws.GetStavText("konflikt", faze, stav);
                    dr_table["datum"] = datum_zmeny;
                    dr_table["kmen_str"] = kmen_str;
                    // event_type is stored raw and translated for the row by
                    // Pozadavekkonflikt.ConvertEventType.
                    dr_table["typ"] = Pozadavekkonflikt.ConvertEventType(event_type);
                    dr_table["sub_po"] = sub_po;
                    dr_table["popis"] = popis;
                    dr_table["poznamka"] = poznamka;

                    // Only the first direct superior returned is used. With none, nadriz and
                    // nadriz_pm stay DBNull; nadriz_pm also stays DBNull when the superior has no
                    // positive workplace id.
                    var lspo = org.NajdiPrimeNadrizene(new OSC_POMER() { Os_cislo = os_cislo });
                    int id_pracmist_nadriz = 0;
                    if (lspo.Count > 0)
                    {
                        // cislo_pom and vrat are reused for the superior, again taking the
                        // employment valid on the period start.
                        cislo_pom = Prac_pom.Platny_Pomer(lspo[0].Os_cislo, args.DatumOd);
                        Prac_pom.GetPolozky(lspo[0].Os_cislo, cislo_pom, new string[] { "id_pracmist" }, out vrat);
                        if (vrat.Length > 0)
                            id_pracmist_nadriz = Convert.ToInt32(vrat[0]);
                        if (id_pracmist_nadriz > 0)
                            dr_table["nadriz_pm"] = PracMisto.CelyNazev(id_pracmist_nadriz);

                        dr_table["nadriz"] = Pracovnik.CeleJmeno(lspo[0].Os_cislo);
                    }
                }

                dr.Close();
            }

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            // Column names here must match the strings DataBind assigns, or the row indexer fails.
            SestavaSloupce ss = new SestavaSloupce();

            ss.Add("id_poz", typeof(decimal));
            ss.Add("os_cislo", typeof(decimal));
            ss.Add("jmeno", typeof(string));
            ss.Add("datum", typeof(DateTime));
            ss.Add("prac_misto", typeof(string));
            ss.Add("kmen_str", typeof(string));
            ss.Add("nadriz", typeof(string));
            ss.Add("nadriz_pm", typeof(string));
            ss.Add("typ", typeof(string));
            ss.Add("sub_po", typeof(string));
            ss.Add("popis", typeof(string));
            ss.Add("poznamka", typeof(string));
            ss.Add("stav", typeof(string));

            return ss;
        }
    }
}
