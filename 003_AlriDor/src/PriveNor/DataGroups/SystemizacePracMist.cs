/*
 * Builds the list of work positions from the systemisation valid today instead of from a plain SQL
 * read. PreGetData widens the read items, GetData walks the tree into an in-memory table, and
 * PostGetData narrows the result by the employee numbers in the EvidStavZam option. Each position
 * of item type 1 becomes a row carrying its direct superior. Validity dates, an a/n flag from
 * attribute 60 and the holding employees are added only when requested or searched on. A position
 * held by several employees yields one row per employee.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Systemizace;
using AlriDor.PracovniMista;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Výpis pracovních míst se systemizace
    /// </summary>
    internal class SystemizacePracMist : DataRead
    {
        private int _typUzivatele;

        public SystemizacePracMist(APIType aAPIType) : base(aAPIType)
        {
            // Only the EvidStavZam option is accepted for reads; PostGetData uses it to filter by
            // employee number.
            AllowedOptionsForGetData = new List<string>
            {
                "EvidStavZam"
            };
        }

        public override string ItemGroup => "SystemizacePracovnichMist";

        /// <summary>
        /// Vytvoreni sloupcu podle ocekavaneho vyhledavani
        /// </summary>
        /// <returns>DataTable s definicí sloupcu</returns>
        private DataTable VytvoritDataTableStruktura()
        {
            // The table always gets this fixed column set, whatever items were requested; columns
            // that are never filled stay DBNull.
            DataTable dt = new DataTable(ItemGroup);

            dt.Columns.Add("IdPracmist", typeof(Int32));
            dt.Columns.Add("CisPracmist", typeof(string));
            dt.Columns.Add("NazevPracmist", typeof(string));
            dt.Columns.Add("IdNadrizeny", typeof(Int32));
            dt.Columns.Add("CisNadrizeny", typeof(string));
            dt.Columns.Add("NazevNadrizeny", typeof(string));
            dt.Columns.Add("IdSystemizace", typeof(Int32));
            dt.Columns.Add("VedouciFunkce", typeof(string));
            dt.Columns.Add("ZamOsCislo", typeof(decimal));
            dt.Columns.Add("ZamCisloPom", typeof(Int16));
            dt.Columns.Add("DatumOd", typeof(DateTime));
            dt.Columns.Add("DatumDo", typeof(DateTime));
            return dt;
        }

        /// <summary>
        /// Prace s datumy
        /// </summary>
        /// <param name="dt">DataTable s temporaldata</param>
        /// <param name="systemizaceDatumOd">Datum od systémizace</param>
        /// <param name="systemizaceDatumDo">Datum do systémizace</param>
        /// <param name="mistoZaznam">Záznam místa v systemizaci</param>
        /// <param name="nadrizenyZaznam">Záznam nadřízeného</param>
        private void ZpracovatDatumy(ref DataTable dt, DateTime? systemizaceDatumOd, DateTime? systemizaceDatumDo,
            MistoVSystemizaci mistoZaznam, MistoVSystemizaci nadrizenyZaznam)
        {
            // A null start becomes MinValue, so it is lifted to the bounding start whenever that
            // is set. A null end stays null and means open-ended.
            DateTime? datumOd = GetNullOrData.GetDateTime(mistoZaznam.Data["datum_od"], DateTime.MinValue);
            DateTime? datumDo = GetNullOrData.GetDateTime(mistoZaznam.Data["datum_do"]);

            // A superior's dates take precedence over the systemisation's, and the two are never
            // combined. For example, an open-ended position from 1 Jan under a superior valid 1
            // Mar to 30 Jun becomes 1 Mar to 30 Jun.
            if (nadrizenyZaznam != null)
            {
                DateTime? nadrizenyDatumOd = GetNullOrData.GetDateTime(nadrizenyZaznam.Data["datum_od"], DateTime.MinValue);
                DateTime? nadrizenyDatumDo = GetNullOrData.GetDateTime(nadrizenyZaznam.Data["datum_do"]);

                // Omezení na základě nadřízeného
                if (datumOd < nadrizenyDatumOd)
                    datumOd = nadrizenyDatumOd;

                // A null bounding end leaves the position's end as it is. Otherwise the earlier of
                // the two ends wins, and an open end takes the bounding one.
                if (nadrizenyDatumDo != null)
                {
                    if (datumDo == null || datumDo > nadrizenyDatumDo)
                        datumDo = nadrizenyDatumDo;
                }
            }
            else // Nastaveni podle systemizace
            {
                // If the systemisation start is null, the lifted comparison is false and the start
                // stays unchanged.
                if (datumOd < systemizaceDatumOd)
                    datumOd = systemizaceDatumOd;

                if (systemizaceDatumDo != null)
                {
                    if (datumDo == null || datumDo > systemizaceDatumDo)
                        datumDo = systemizaceDatumDo;
                }
            }

            // The clipped dates go back into the node's Data rather than into a return value, and
            // GetData reads them from there when it builds the row.
            mistoZaznam.Data["datum_od"] = datumOd;
            mistoZaznam.Data["datum_do"] = datumDo;
        }

        #region OVERRIDED METHODS

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = VytvoritDataTableStruktura();

            // One date, today, drives the systemisation choice, the tree, the attribute lookup and
            // the employee list, so they all refer to the same day.
            DateTime den = DateTime.Today;

            // Each flag is set when its items are read or searched on. The costlier lookups below
            // run only when their flag is set.
            bool hasVedouciFunkce = ReadItems.Exists(x => x.ItemName == "VedouciFunkce") || SearchCondition.ItemList.Exists(x => x.ItemName == "VedouciFunkce");
            bool hasZamDetails = ReadItems.Exists(x => x.ItemName == "ZamOsCislo" || x.ItemName == "ZamCisloPom") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZamOsCislo" || x.ItemName == "ZamCisloPom");
            bool hasDatumOdDo = ReadItems.Exists(x => x.ItemName == "DatumOd" || x.ItemName == "DatumDo") || SearchCondition.ItemList.Exists(x => x.ItemName == "DatumOd" || x.ItemName == "DatumDo");

            // Nalezeni platne systemizace 
            SystemizacePodniku systemizace = new SystemizacePodniku();
            int idSystemizace = SystemizacePodniku.IdPlatneSystemizace(den);

            // Nacteni systemizace partu
            SystemizacniStrom strom = systemizace.SystemizaceStrom(idSystemizace, den, new StavStromu() { Zamestnanci = false });

            // Nacteni platnosti systemizace
            DateTime? systemizaceDatumOd = null;
            DateTime? systemizaceDatumDo = null;

            // Temporal tabulka strom sama o sobě neřeší platnost MS na celé systemizaci, proto je potřeba ji zjisti zde
            if (hasDatumOdDo)
            {
                // The systemisation's own bounds are fetched only when dates are needed. With no
                // matching row both stay null and no clipping by the systemisation happens.
                using (var rd = SqlPrikaz.ExecuteReader("SELECT datum_od, datum_do FROM systemiz_podnik WHERE id_systemizace = " + idSystemizace.ToString()))
                {
                    if (rd.Read())
                    {
                        systemizaceDatumOd = GetNullOrData.GetDateTime(rd, "datum_od").Value;
                        systemizaceDatumDo = GetNullOrData.GetDateTime(rd, "datum_do");
                    }
                    rd.Close();
                }
            }

            // A null tree or an empty node list returns the table with its columns and no rows.
            var nodes = strom?.Nodes;
            if (nodes != null && nodes.Count > 0) // Maximum je 1 root uzel v celozavodniTemporal, koren v nodes nehledam!
            {
                var mista = nodes[0].AllChildren.ToMista();
                foreach (var mistoZaznam in mista)
                {
                    // Musim cist pouze pracmisto == 1! Vnitropodnikove prace neresim!
                    if ((short)mistoZaznam.Data["typ_polozky"] != 1)
                        continue;

                    // Promenne

                    // Nadrizeny
                    int idPracmistNadrizeny = 0;
                    string cisPracmistNadrizeny = null;
                    string nazevPracmistNadrizeny = null;

                    // Misto
                    int idPracmist;
                    string cisPracmist, nazevPracmist;
                    DataRow dr;

                    // Napred zpracovani datumu
                    var nadrizeny = mistoZaznam.PrimoNadrizene();
                    // Without a direct superior the id stays 0 and the number and name stay null,
                    // so that row gets IdNadrizeny 0.
                    if (nadrizeny != null)
                    {
                        idPracmistNadrizeny = GetNullOrData.GetInt32(nadrizeny.Data["id_pracmist"]).Value;
                        cisPracmistNadrizeny = GetNullOrData.GetString(nadrizeny.Data["cis_pracmist"], true);
                        nazevPracmistNadrizeny = PracMisto.NazevPM(idPracmistNadrizeny)?.Trim();
                    }

                    if (hasDatumOdDo)
                    {
                        // Dates must be clipped before the row is filled, because the row reads
                        // them back from mistoZaznam.Data.
                        ZpracovatDatumy(ref dt, systemizaceDatumOd, systemizaceDatumDo, mistoZaznam, nadrizeny);
                    }

                    // Naplnění DataTable
                    idPracmist = GetNullOrData.GetInt32(mistoZaznam.Data["id_pracmist"]).Value;
                    cisPracmist = GetNullOrData.GetString(mistoZaznam.Data["cis_pracmist"], true);
                    nazevPracmist = PracMisto.NazevPM(idPracmist)?.Trim();

                    dr = dt.NewRow();

                    dr["IdPracmist"] = idPracmist;
                    dr["CisPracmist"] = cisPracmist;
                    dr["NazevPracmist"] = nazevPracmist;
                    dr["IdNadrizeny"] = idPracmistNadrizeny;
                    dr["CisNadrizeny"] = cisPracmistNadrizeny;
                    dr["NazevNadrizeny"] = nazevPracmistNadrizeny;
                    dr["IdSystemizace"] = idSystemizace;

                    if (hasDatumOdDo)
                    {
                        // A date that is still null after clipping is stored as DBNull.
                        dr["DatumOd"] = mistoZaznam.Data["datum_od"] ?? DBNull.Value;
                        dr["DatumDo"] = mistoZaznam.Data["datum_do"] ?? DBNull.Value;
                    }

                    if(hasVedouciFunkce)
                    {
                        // Attribute 60 of the position for today is trimmed and lower-cased. "a"
                        // or "ano" gives "a"; anything else, including a missing value, gives "n".
                        string vedouciFunkce = PracMisto.AtributPM(idPracmist, 60, den)?.Trim()?.ToLower();
                        vedouciFunkce = (vedouciFunkce == "a" || vedouciFunkce == "ano") ? "a" : "n";
                        dr["VedouciFunkce"] = vedouciFunkce;
                    }

                    if (hasZamDetails)
                    {
                        // With no employees, ZamOsCislo and ZamCisloPom stay DBNull in the row.
                        List<StrPracPom> zamestnanci = Funkce.Prac_pom.GetPomeryPodleMista(idPracmist, den);

                        for (int i = 0; i < zamestnanci.Count; i++)
                        {
                            StrPracPom z = zamestnanci[i];

                            // The first employee fills the row being built. Each further employee
                            // gets a full column copy of that row with its own numbers. Three
                            // employees therefore give three rows.
                            if (i == 0)
                            {
                                dr["ZamOsCislo"] = z.OsCislo;
                                dr["ZamCisloPom"] = z.CisloPom;
                            }
                            else // Kopie radku, pokud je zaměstnanců víc
                            {
                                DataRow copyRow = dr.Table.NewRow();

                                for (int j = 0; j < dr.Table.Columns.Count; j++)
                                {
                                    copyRow[j] = dr[j];
                                }

                                copyRow["ZamOsCislo"] = z.OsCislo;
                                copyRow["ZamCisloPom"] = z.CisloPom;

                                // Copies are added straight away, so they come ahead of the
                                // original row in the table.
                                dt.Rows.Add(copyRow);
                            }
                        }
                    }

                    // The original row is added after its copies; this line adds it for every
                    // position, whether or not it has employees.
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        protected override void PreGetData()
        {
            // If the EvidStavZam option is present and ZamOsCislo is not already read, it is
            // added. That way GetData fills employee details and PostGetData has a column to
            // filter on.
            if (!ReadItems.Exists(x => x.ItemName == "ZamOsCislo") && Options.GetOption("EvidStavZam", false) != null)
            {
                AddReadItems("ZamOsCislo", true);
            }

            // Searching on ZamOsCislo or ZamCisloPom also adds that item to the read items.
            if (SearchCondition.ItemList.Exists(x => x.ItemName == "ZamOsCislo"))
            {
                AddReadItems("ZamOsCislo", true);
            }

            if (SearchCondition.ItemList.Exists(x => x.ItemName == "ZamCisloPom"))
            {
                AddReadItems("ZamCisloPom", true);
            }
        }

        protected override void PostGetData(ref DataTable aData)
        {
            if (ReadItems.Exists(x => x.ItemName == "ZamOsCislo"))
            {
                string sqlWhere = string.Empty;
                EvidStavZam evidStavZam = (EvidStavZam)Options.GetOption("EvidStavZam", false);
                // Filtering runs only when the option carries at least one employee number;
                // otherwise every row is returned.
                if (evidStavZam != null && evidStavZam.PersonalNumbers.Count > 0)
                {
                    // The numbers become an IN clause on ZamOsCislo, applied in memory with
                    // DataTable.Select. Rows with a DBNull ZamOsCislo, such as vacant positions,
                    // do not match and drop out.
                    sqlWhere = SqlPrikaz.GetINclause("ZamOsCislo", evidStavZam.PersonalNumbers.ConvertAll(x => (object)x), true);

                    DataRow[] drs = aData.Select(sqlWhere);
                    // With no match, an empty clone with the same columns is returned, because
                    // CopyToDataTable throws on an empty sequence.
                    aData = (drs != null && drs.Length > 0) ? drs.CopyToDataTable() : aData.Clone();
                }

            }
        }

        #endregion
    }
}
