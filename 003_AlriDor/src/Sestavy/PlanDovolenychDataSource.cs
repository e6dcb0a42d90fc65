/*
 * Builds a monthly vacation plan grid for a web page: one row per employee and employment
 * relation, with 31 day columns that hold image paths showing recorded or requested vacation.
 * DataBind first paints vacation workflow records into rows. It then reads employees whose
 * relations overlap the month at the chosen centres, completing or adding rows. Finally it drops
 * rows left without a centre or without vacation entitlement and sorts by employee number. Both
 * passes match rows on employee and relation number, or on a row whose relation is null, so they
 * share the rows of the base Table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Web;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class PlanDovolenychDataSource : SestavaParent
    {
        /// <summary>
        /// Entry point for a data source control. It packs the month start and the centre filter
        /// into RetrieveArgs and goes through the base Retrieve, which creates an empty Table
        /// before DataBind runs.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, string stred)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.OAS1 = stred;
            return Retrieve(args);
        }

        /// <summary>
        /// Builds the day image path from the workflow state and the half-day flag; state "o" with
        /// half-day "d" gives "~/Images/dovolena_zapsana_pul.png", and any other state adds no
        /// state word. If the mapped file does not exist on the server, the empty-day image is
        /// used, which needs a current HTTP request.
        /// </summary>
        private static string _imgName(string stav, string pul_den)
        {
            string s = "~/Images/dovolena_";
            if (stav == "o")
            {
                s += "zapsana";
            }
            else if (stav == "n" || stav == "r")
            {
                s += "zadost";
            }
            if ((pul_den == "a") || (pul_den == "d")) s += "_pul";
            s += ".png";
            if (!File.Exists(HttpContext.Current.Server.MapPath(s)))
            {
                s = "~/Images/empty_day.png";
            }
            return s;
        }

        /// <summary>
        /// Turns a comma-separated centre list into quoted SQL literals. Items may be
        /// single-quoted, with a doubled quote inside standing for one quote, and whitespace
        /// outside quotes is dropped. For example, "A1, 'B 2','C''D'" yields 'A1','B 2','C''D'.
        /// Every item is escaped again, and an empty input gives one empty literal.
        /// </summary>
        private static string _seznamHodnot(string seznam)
        {
            List<string> polozky = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool uvnitr = false;
            for (int i = 0; i < seznam.Length; i++)
            {
                char c = seznam[i];
                if (c == '\'')
                {
                    if (uvnitr && i + 1 < seznam.Length && seznam[i + 1] == '\'')
                    {
                        sb.Append('\'');
                        i++;
                    }
                    else
                    {
                        // A lone quote opens or closes a quoted item, and a comma inside quotes
                        // stays part of the item.
                        uvnitr = !uvnitr;
                    }
                }
                else if (c == ',' && !uvnitr)
                {
                    polozky.Add(sb.ToString());
                    sb.Clear();
                }
                else if (uvnitr || !char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            polozky.Add(sb.ToString());
            return string.Join(",", polozky.Select(p => "'" + p.Replace("'", "''") + "'"));
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // When the absence_svatky parameter is "a", vacation is also drawn on holiday days.
            bool poriz_ve_svatek = Parametry.ParametrCti("absence_svatky") == "a";

            DateTime obdobi = args.DatumOd;
            string stred = args.OAS1;
            DateTime datum_do = obdobi.PosledniDen();
            bool prava = true;
            // Row-level permission checks apply unless the PlanDovolenePrava parameter is exactly
            // "n".
            if (Parametry.ParametrCti("PlanDovolenePrava") == "n") prava = false;

            // This must run before the employee query, because it creates rows that the loop below
            // then completes with name, centre and relation kind.
            _naplnPlanovanouDovolenou(prava, poriz_ve_svatek, obdobi, datum_do, stred);

            // Selects relations that overlap the month: they started by its last day and either
            // ended on or after its first day or have no end. The centre filter is added only when
            // one was given.
            using (IDataReader r = SqlPrikaz.ExecuteReader(
                "select pracovnici.os_cislo, prac_pom.cislo_pom, prijmeni, jmeno, kmen_str, druh_pom " +
                " from pracovnici, prac_pom " +
                " where pracovnici.os_cislo=prac_pom.os_cislo "
                 + (!string.IsNullOrEmpty(stred) ? " and prac_pom.prac_str in(" + _seznamHodnot(stred) + ")" : "") +
                " and prac_pom.datum_nastupu<=" + SqlPrikaz.ValueToString(datum_do) +
                " and (prac_pom.datum_ukonc>=" + SqlPrikaz.ValueToString(obdobi) + " or prac_pom.datum_ukonc IS NULL)"
                ))
            {
                while (r.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(r, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(r, 1, 0);
                    if (!prava || Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        // A matching row may come from the vacation pass, possibly one whose
                        // relation is null; the first match is completed instead of adding a
                        // duplicate.
                        DataRow[] dr = Table.Select("os_cislo=" + os_cislo + " and (cislo_pom=" + cislo_pom + " or cislo_pom is null)");
                        if (dr.Length != 0)
                        {
                            //zaznam uz existuje z prichoziho SELECTu
                            dr[0]["jmeno"] = GetNullOrData.GetString(r, 2, "").Trim() + " " + GetNullOrData.GetString(r, 3, "").Trim();
                            dr[0]["stred"] = GetNullOrData.GetString(r, 4, "");
                            dr[0]["druh_pom"] = GetNullOrData.GetString(r, 5, "").Trim();
                        }
                        else
                        {
                            DataRow d = Table.Rows.Add();
                            d["os_cislo"] = os_cislo;
                            d["cislo_pom"] = cislo_pom;
                            d["jmeno"] = GetNullOrData.GetString(r, 2, "").Trim() + " " + GetNullOrData.GetString(r, 3, "").Trim();
                            d["stred"] = GetNullOrData.GetString(r, 4, "");
                            d["druh_pom"] = GetNullOrData.GetString(r, 5, "").Trim();

                            // New rows start with all 31 days set to the empty-day image, and days
                            // beyond the month's length keep it.
                            for (int i = 1; i <= 31; i++)
                            {
                                d["d_" + i] = "~/Images/empty_day.png";
                            }
                        }
                    }
                }
            }

            //smazu veci, ktere nemaji nic spolecneho s filtrem hledani
            foreach (DataRow r in Table.Select("stred is null")) r.Delete();

            //smazu veci, ktere nejsou na dovolenou kvuli jejich druhu pomeru
            int trc = Table.Rows.Count;
            // Rows without a centre, which are vacation-pass rows the employee query never
            // completed, were dropped just above. Here rows whose relation kind carries no
            // entitlement are removed unless DovInfo reports ExtDov "a". After RemoveAt, i and trc
            // step back so that the row shifting into position i is still checked.
            for (int i = 0; i < trc; i++)
            {
                decimal os_cislo = Convert.ToDecimal(Table.Rows[i]["os_cislo"]);
                short cislo_pom = Convert.ToInt16(Table.Rows[i]["cislo_pom"]);
                if (!Dovolena.JeNarokNaDovolPodleDruhuPomeru(Table.Rows[i]["druh_pom"].SafeString()))
                {
                    if (new Dovolena(os_cislo, cislo_pom, obdobi).DovInfo().ExtDov != "a")
                    {
                        Table.Rows.RemoveAt(i);
                        trc--;
                        i--;
                    }
                }

            }

            Table.DefaultView.Sort = "os_cislo";
            // ToTable makes a new sorted table; assigning it back keeps the base Table pointing at
            // what is returned.
            Table = Table.DefaultView.ToTable();

            return Table;
        }

        private void _naplnPlanovanouDovolenou(bool prava, bool poriz_ve_svatek, DateTime obdobi, DateTime datum_do, string stred)
        {
            // Reads unarchived 'dovol' workflow items that are not in 'diskuse' and whose sys_stav
            // is not 's'. Their span must touch the month: starting in it, ending in it, or
            // covering it. Items referenced by id_vazba from an unarchived 'stabs' item with
            // sys_stav 'o' are left out. A record with a NULL end passes only through the first
            // condition, so its start day always lies in the month.
            using (IDataReader r = SqlPrikaz.ExecuteReader(
                    "select workfl_body.datum_od, workfl_body.datum_do, workfl_body.pul_den, workfl_proc.sys_stav,"
                    + " workfl_hl.os_cislo, workfl_hl.cislo_pom"
                    + "   from workfl_hl, workfl_body, workfl_proc"
                    + "  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz"
                    + " and workfl_hl.id_poz=workfl_proc.id_poz and typ='dovol' and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                    + " and workfl_proc.stav<>'diskuse' "
                    + " and workfl_proc.sys_stav<>'s' "
                    + " and ((datum_od between " + SqlPrikaz.ValueToString(obdobi) + " and " + SqlPrikaz.ValueToString(datum_do) + " ) "
                    + " OR (datum_do between " + SqlPrikaz.ValueToString(obdobi) + " and " + SqlPrikaz.ValueToString(datum_do) + " ) "
                    + " OR (datum_od < " + SqlPrikaz.ValueToString(obdobi) + " and datum_do > " + SqlPrikaz.ValueToString(datum_do) + " )) "
                    + " and datum_od IS NOT NULL"
                    + " and workfl_hl.id_poz NOT IN "
                    + " ("
                    + " select workfl_body.id_vazba "
                    + " from workfl_hl, workfl_body, workfl_proc"
                    + "  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz"
                    + " and workfl_hl.id_poz=workfl_proc.id_poz and typ='stabs' and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                    + " and workfl_proc.sys_stav='o' "
                    + " ) "
                    + " order by workfl_hl.os_cislo, workfl_hl.cislo_pom"))
            {
                while (r.Read())
                {
                    DateTime datum_od = GetNullOrData.GetDateTime(r, 0, DateTime.MinValue);
                    DateTime? datum_do1 = GetNullOrData.GetDateTime(r, 1);
                    string pul_den = GetNullOrData.GetString(r, 2, "").Trim();
                    string stav = GetNullOrData.GetString(r, 3, "").Trim();
                    decimal os_cislo = GetNullOrData.GetDecimal(r, 4, 0);
                    short? cislo_pom = GetNullOrData.GetInt16(r, 5);

                    short cp = -1;
                    // Without a relation number, the relation valid on the start day is used; if
                    // that gives -1, the record is skipped below.
                    if (cislo_pom == null)
                    {
                        Prac_pom.Platny_Pomer_Den(os_cislo, datum_od, out cp);
                    }
                    else
                    {
                        cp = (Int16)cislo_pom;
                    }
                    // The permission check receives the relation number as read from the item,
                    // which may be null, while rows are keyed by the resolved cp.
                    if (cp != -1 && (!prava || Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom, false)))
                    {
                        //hledam jestli ROW s timhle os_cislem uz existuje - pokud ano, tak ho dam do naseho DATAROW promenne a dalej se rovnou leze doplnit pole pro dny
                        DataRow row = null;

                        // Uses the same matching rule as the employee pass, so one person's items
                        // for one relation accumulate in a single row.
                        DataRow[] dr = Table.Select("os_cislo=" + os_cislo + " and (cislo_pom=" + cp + " or cislo_pom is null)");
                        if (dr.Length != 0)
                        {
                            //zaznam uz existuje z prichoziho SELECTu
                            row = dr[0];
                        }
                        else
                        {
                            //vytvorim novy ROW
                            row = Table.Rows.Add();
                            row["os_cislo"] = os_cislo;
                            row["cislo_pom"] = cp;

                            for (int i = 1; i <= 31; i++)
                            {
                                row["d_" + i] = "~/Images/empty_day.png";
                            }
                        }

                        //time to fill the data for this row!!!
                        if (datum_do1 != null)
                        {
                            //pokud je napsane i datum_do, tak nejdriv zjistim svatky a pak teprve zapisu dovolenou
                            StrPracdnySvatky dd = new StrPracdnySvatky();
                            // If the working-day calendar cannot be built for this span, only this
                            // item is skipped and the report carries on.
                            try
                            {
                                dd = PracdnySvatky.Get(os_cislo, cp, datum_od, ((DateTime)datum_do1));
                            }
                            catch (AlriDor.Exceptions.PracdnySvatkyException)
                            {
                                continue;
                            }

                            DateTime ld_pom = datum_od;
                            // Walks every day of the item but paints only days inside the month;
                            // an item running from late in the previous month to the 3rd paints
                            // d_1 to d_3.
                            while (ld_pom <= datum_do1)
                            {
                                if (ld_pom >= obdobi && ld_pom <= datum_do)
                                {
                                    // A day missing from the calendar falls back to a new
                                    // StrDelkySmen instead of failing.
                                    StrDelkySmen x = dd.Ddny.FirstOrDefault(aa => aa.Datum == ld_pom)
                                                ?? new StrDelkySmen();

                                    decimal? delka = x.Delka;
                                    // Days with a null or zero shift length are not painted, and
                                    // holidays are painted only when poriz_ve_svatek is on. A
                                    // later item on the same day overwrites the earlier image.
                                    if (delka != 0 && delka != null)
                                    {
                                        if (!x.Svatek || poriz_ve_svatek)
                                        {
                                            row["d_" + ld_pom.Day] = _imgName(stav, pul_den);
                                        }
                                    }
                                }
                                ld_pom = ld_pom.AddDays(1);
                            }
                        }
                        else
                        {
                            // Without an end date only the start day is marked, with no calendar
                            // check.
                            row["d_" + datum_od.Day] = _imgName(stav, pul_den);
                        }
                    }
                }
            }
        }

        public override SestavaSloupce GetSloupce()
        {
            // Five key and text columns, followed by d_1 to d_31, each a string holding an
            // app-relative image path keyed by day of month.
            SestavaSloupce sloupce = new SestavaSloupce();

            sloupce.Add("os_cislo", "Osobní číslo", typeof(decimal));
            sloupce.Add("cislo_pom", "Číslo poměru", typeof(short));
            sloupce.Add("jmeno", "Jméno", typeof(string));
            sloupce.Add("stred", "Středisko", typeof(string));
            sloupce.Add("druh_pom", "Druh poměru", typeof(string));

            for (int x = 1; x <= 31; x++)
            {
                sloupce.Add("d_" + x, "d_" + x, typeof(string));
            }

            return sloupce;
        }
    }
}
