/*
 * Builds a report of reward workflow requests for one period. Retrieve packs the period and the
 * note flag into RetrieveArgs, and the inherited Retrieve calls DataBind, which fills the table
 * whose columns GetSloupce defines. DataBind collects the request types in use and builds one SQL
 * query joining workflow headers, steps, processes, entry rows and employee tables. It then adds a
 * row for each result the current user may see. GetSloupce and DataBind each take their extra
 * items from a request instance created for type "odmenysl", so the extra columns and the extra
 * values read for each row line up by CollName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.Model;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class SestavaWFOdmeny : SestavaParent
    {
        public System.Data.DataTable Retrieve(DateTime obdobi, bool vcetnePoznamky)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.OAB1 = vcetnePoznamky;
            return this.Retrieve(args);
        }

        public override SestavaSloupce GetSloupce()
        {
            // Column keys here must match the names DataBind writes into each row; some captions
            // repeat for the employee, the requester and the state text.
            SestavaSloupce table = new SestavaSloupce();
            table.Add("os_cislo", "Os. číslo", typeof(decimal));
            table.Add("cislo_pom", "Číslo poměru", typeof(short));
            table.Add("jmeno", "Jméno", typeof(string));
            table.Add("prijmeni", "Příjmení", typeof(string));
            table.Add("kod", "Kód", typeof(int));
            table.Add("castka", "Částka", typeof(decimal));
            table.Add("sazba", "Sazba", typeof(decimal));
            table.Add("hodiny", "Hodiny", typeof(decimal));
            table.Add("dny", "Dny", typeof(decimal));
            table.Add("stav", "Stav", typeof(string));
            table.Add("stred", "Střed.", typeof(string));
            table.Add("zadavatel", "Zadavatel", typeof(decimal));
            table.Add("zad_jmeno", "Jméno", typeof(string));
            table.Add("zad_prijmeni", "Příjmení", typeof(string));
            table.Add("cas_zmeny", "Čas změny", typeof(DateTime));
            table.Add("stav_text", "Stav", typeof(string));
            table.Add("id_pozadavku", "Id požadavku", typeof(int));
            table.Add("poznamka", "Poznámka", typeof(string));
            // A throwaway instance of type "odmenysl" with id 0 only supplies the extra item
            // definitions; each one adds a column named by CollName, with its own caption and
            // type.
            Pozadavekodmenysl pozodmena = (Pozadavekodmenysl)Pozadavekodmenysl.GenerujInstanciPozadavkuPodleTypu("odmenysl", 0);
            foreach (Pozadavekodmenysl.OdmenySlExtraPolozka polozka in pozodmena.ExtraPolozky)
                table.Add(polozka.CollName, polozka.Nazev, polozka.Typ);
            return table;
        }

        protected override System.Data.DataTable DataBind(RetrieveArgs args)
        {
            // Kept as a list of object because it is handed to GetINclause; OfType<string> turns
            // it back into strings for WorkflowCollection.
            List<object> Typy = new List<object>();

            // Variant types "odmenysl1" up to "odmenysl" plus the maximum index are included only
            // when TypyProZakaznika accepts them. For example, a maximum of 3 with only variant 2
            // accepted gives "odmenysl2", followed by the two fixed types below.
            int index_v = Pozadavekodmenysl.GetMaxIndexVarianty();
            for (int iDoch = 1; iDoch <= index_v; iDoch++)
            {
                string typx = "odmenysl" + iDoch.ToString();
                if (PozadavkyTypy.TypyProZakaznika(typx))
                    Typy.Add("odmenysl" + iDoch.ToString());
            }

            Typy.Add("odmeny");
            Typy.Add("odmenysl");

            string typySQL = SqlPrikaz.GetINclause("H.typ", Typy, true);
            // Built from the same type list, so that GetStavText can translate the phase and state
            // of any request type the query returns.
            WorkflowCollection StavOduvodneniCol = new WorkflowCollection(InitParam.Stavy, Typy.OfType<string>().ToList());

            Pozadavekodmenysl pozodmena = (Pozadavekodmenysl)Pozadavekodmenysl.GenerujInstanciPozadavkuPodleTypu("odmenysl", 0);
            // Extra DbName expressions are appended to the select list after the fixed columns,
            // with a leading comma only when there is at least one.
            string extra_query = string.Join(",", pozodmena.ExtraPolozky.Select(aa => (aa.DbName)).ToList());

            if (!string.IsNullOrEmpty(extra_query))
                extra_query = "," + extra_query;

            // Extras whose table is pracovnici or prac_pom are left out of the extra tables and
            // their join conditions, because those two tables already appear in the from list. The
            // remaining conditions are joined with "and" and appended to the where clause.
            string extra_tables = string.Join(",", pozodmena.ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.TableName).ToList());

            string extra_tables_cond = string.Join(" and ", pozodmena.ExtraPolozky.Where(bb => bb.TableName != "pracovnici" && bb.TableName != "prac_pom").Select(aa => aa.DbVazba).ToList());

            ParametryPrikazu Parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(Parametry, "obdobi", System.Data.DbType.Date, args.DatumOd);

            // Column positions matter because the reader below reads by index: 0 is the
            // requester's H.os_cislo, 1 the employee's P.os_cislo and 18 the type. With notes, the
            // note is 19 and extras start at 20; otherwise extras start at 19. Rows in state
            // 'diskuse' and archived steps or processes are excluded. The subquery drops requests
            // referenced by id_vazba from non-archived "stabs" workflow steps whose process has
            // sys_stav 'o'.
            string query = "select H.os_cislo, P.os_cislo, P.cislo_pom, P.kod, P.castka, P.sazba, P.hodiny, P.dny, C.stav,  A.jmeno, A.prijmeni, P.prac_str, C.datum, C.cas, AA.prijmeni, AA.jmeno, C.faze, H.id_poz, H.typ" + (args.OAB1 ? ", P.poznamka" : "") + extra_query
                + "  from workfl_hl H, workfl_body BB, workfl_proc C, prtl_porizovak P, pracovnici A, pracovnici AA, prac_pom B "
                + (string.IsNullOrEmpty(extra_tables) ? "" : "," + extra_tables)
                + "  where H.id_poz = BB.id_poz   and BB.id_poz = C.id_poz   and C.id_poz = P.id_poz   and " + typySQL
                + "  and(BB.archiv is null or BB.archiv = '')   and(C.archiv is null or C.archiv = '')"
                + "  and A.os_cislo=P.os_cislo   and AA.os_cislo=H.os_cislo   and BB.obdobi=@obdobi  and B.os_cislo=P.os_cislo and B.cislo_pom=P.cislo_pom "
                + "  and C.stav<>'diskuse' "
                + "  and H.id_poz NOT IN ( select workfl_body.id_vazba "
                + "  from workfl_hl H, workfl_body, workfl_proc P"
                + "  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and H.id_poz=workfl_body.id_poz "
                + "  and H.id_poz=P.id_poz and typ='stabs' and (P.archiv<>'a' OR P.archiv IS NULL) "
                + " and P.sys_stav='o' )"
                + (string.IsNullOrEmpty(extra_tables_cond) ? "" : " and " + extra_tables_cond);

            // Holds the extra item definitions that NactiValuesExtraPolozek fills with values for
            // each row.
            List<Pozadavekodmenysl.OdmenySlExtraPolozka> ExtraUdaje = new List<Pozadavekodmenysl.OdmenySlExtraPolozka>();
            ExtraUdaje.AddRange(pozodmena.ExtraPolozky);

            using (System.Data.IDataReader readerTypy = (System.Data.IDataReader)SqlPrikaz.ExecuteReader(query, Parametry))
            {
                while (readerTypy.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(readerTypy, 1, decimal.Zero);

                    decimal zadavatel = GetNullOrData.GetDecimal(readerTypy, 0, decimal.Zero);
                    short pomer = GetNullOrData.GetInt16(readerTypy, 2, (short)-1);
                    int cisloKodu = GetNullOrData.GetInt32(readerTypy, 3, 0);
                    decimal? castka = GetNullOrData.GetDecimal(readerTypy, 4);
                    decimal? sazba = GetNullOrData.GetDecimal(readerTypy, 5);
                    decimal? hodiny = GetNullOrData.GetDecimal(readerTypy, 6);
                    decimal? dny = GetNullOrData.GetDecimal(readerTypy, 7);
                    string stav = GetNullOrData.GetString(readerTypy, 8, "", true);
                    string jmeno = GetNullOrData.GetString(readerTypy, 9, "", true);
                    string prijmeni = GetNullOrData.GetString(readerTypy, 10, "", true);
                    string stred = GetNullOrData.GetString(readerTypy, 11, "", true);
                    DateTime datum = (DateTime)GetNullOrData.GetDateTime(readerTypy, 12);
                    string cas = GetNullOrData.GetString(readerTypy, 13, "").Trim();
                    string zad_prijmeni = GetNullOrData.GetString(readerTypy, 14, "", true);
                    string zad_jmeno = GetNullOrData.GetString(readerTypy, 15, "", true);
                    int fazeWF = GetNullOrData.GetInt32(readerTypy, 16, 0);
                    int id_wf = GetNullOrData.GetInt32(readerTypy, 17, 0);
                    string typ = GetNullOrData.GetString(readerTypy, 18, true);
                    string poznamka = "";
                    if (args.OAB1) // pokud s poznamkou.
                        poznamka = GetNullOrData.GetString(readerTypy, 19, true);

                    // Row-level rights are checked per employee number and relation number; rows
                    // the user may not see are read but not added.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, pomer))
                    {
                        System.Data.DataRow row = this.Table.Rows.Add(Array.Empty<object>());
                        row["os_cislo"] = (object)os_cislo;
                        row["cislo_pom"] = (object)pomer;
                        row["jmeno"] = (object)jmeno;
                        row["prijmeni"] = (object)prijmeni;
                        row["kod"] = (object)cisloKodu;
                        // Null amounts stay DBNull in the row, so the report shows an empty cell
                        // rather than zero.
                        if (castka != null)
                            row["castka"] = (object)castka;
                        if (sazba != null)
                            row["sazba"] = (object)sazba;
                        if (hodiny != null)
                            row["hodiny"] = (object)hodiny;
                        if (dny != null)
                            row["dny"] = (object)dny;

                        string stavTisk = StavOduvodneniCol.GetStavText(typ, fazeWF, stav);

                        row["stav"] = (object)stav;
                        row["stav_text"] = (object)stavTisk;
                        row["stred"] = (object)stred;
                        // The change time is rebuilt from the date part plus the trimmed time
                        // text, then parsed by String15ToDateTime. A time "08:30" gives the
                        // formatted date followed by " 08:30", while an empty time gives just the
                        // date.
                        row["cas_zmeny"] = (object)F_DateTime.String15ToDateTime(datum.ToString("yyyy-MM-dd") + (!string.IsNullOrEmpty(cas) ? " " + cas : ""));
                        row["zadavatel"] = (object)zadavatel;
                        row["zad_jmeno"] = (object)zad_jmeno;
                        row["zad_prijmeni"] = (object)zad_prijmeni;
                        row["id_pozadavku"] = (object)id_wf;
                        row["poznamka"] = (object)poznamka;

                        // The start index must match the select list: 20 when the note column was
                        // requested, 19 otherwise. Only extras with a non-null Value are written,
                        // so missing ones stay DBNull.
                        List<Pozadavekodmenysl.OdmenySlExtraPolozka> extraTemp = Pozadavekodmenysl.NactiValuesExtraPolozek(ExtraUdaje, readerTypy, args.OAB1 ? 20 : 19);
                        for (int a = 0; a < extraTemp.Count; a++)
                        {
                            if (extraTemp[a].Value != null)
                                row[extraTemp[a].CollName] = extraTemp[a].Value;
                        }
                    }
                }
                if (!readerTypy.IsClosed)
                    readerTypy.Close();
            }
            // Returns the inherited Table, holding every row added above.
            return this.Table;
        }
    }
}
