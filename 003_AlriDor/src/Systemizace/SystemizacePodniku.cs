/*
 * Builds the systemization tree of MistoVSystemizaci nodes for one systemization on a date.
 * PolozkySystemizace loads every systemizace row valid on the date into a sorted DataTable, and
 * SystStrom and SystMisto recurse over it: a tree node's children are that tree's rows with
 * id_nadrizeny 0, a position's children are rows of the same tree placed under it, and a tree-type
 * child opens a nested SystStrom. DoplnUzel decorates each node according to the static StavStr,
 * adding names and employee leaf nodes from _zamestnanci. The public SystemizaceStrom overloads
 * set StavStr before building, so it is shared by all instances and the last call wins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.PracovniMista;

namespace AlriDor.Systemizace
{
    /// <summary>
    /// Marks the class and its Select methods for discovery by data source controls such as
    /// ObjectDataSource.
    /// </summary>
    [DataObject]
    public class SystemizacePodniku
    {
        /// <summary>
        /// Shared by every instance and read by DoplnUzel, so one of the SystemizaceStrom overloads
        /// must set it before any node is filled.
        /// </summary>
        public static StavStromu StavStr;
        /// <summary>
        /// Both dictionaries are filled on first use and then kept for the lifetime of the
        /// instance.
        /// </summary>
        private Dictionary<int, string> _nazvy;
        private Dictionary<int, List<zamestananec_misto>> _zam;

        private Dictionary<int, string> NazvyMist
        {
            get
            {
                // Loaded once per instance; later lookups reuse the same name map.
                if (_nazvy == null)
                    _nazvy = PracMisto.CelyNazev((Int16) enTypPracMista.NazvaneMisto,
                        (Int16) enTypPracMista.NeNazvaneMisto);
                return _nazvy;
            }
        }

        /// <summary>
        ///     vrací datatable
        /// </summary>
        /// <param name="idSystemizace">ID zvolené systemizace.</param>
        /// <param name="datum">datum pro které systemizace platí</param>
        /// <returns>položky systemizace platné k datu</returns>
        private DataTable PolozkySystemizace(int idSystemizace, DateTime datum)
        {
            // The outer join brings cis_pracmist only for rows with typ_polozky = 1; every other
            // row gets null there.
            const string qs = "SELECT s.id_stromu, s.id_pracmist, " +
                              "s.id_nadrizeny, s.typ_polozky, " +
                              "s.poradi, p.cis_pracmist, s.datum_od, s.datum_do FROM systemizace s " +
                              "LEFT OUTER JOIN prac_mist p ON p.id_pracmist = s.id_pracmist AND s.typ_polozky = 1 " +
                              "WHERE s.id_systemizace = @id_systemizace AND (s.datum_od <= @datum OR s.datum_od iS NULL) AND (s.datum_do >= @datum OR s.datum_do iS NULL) " +
                              "ORDER BY s.poradi";
            var pars = new ParametryPrikazu
            {
                new VelmeZo("id_systemizace", DbType.Int32, idSystemizace),
                new VelmeZo("datum", DbType.DateTime, datum)
            };
            // The columns are typed so that the (Int32) and (Int16) casts in SystStrom, SystMisto
            // and DoplnUzel unbox correctly.
            var tab = new DataTable();
            tab.Columns.Add("id_stromu", typeof(Int32));
            tab.Columns.Add("id_pracmist", typeof(Int32));
            tab.Columns.Add("id_nadrizeny", typeof(Int32));
            tab.Columns.Add("typ_polozky", typeof(Int16));
            tab.Columns.Add("poradi", typeof(Int16));
            tab.Columns.Add("cis_pracmist", typeof(string));
            tab.Columns.Add("datum_od", typeof(DateTime));
            tab.Columns.Add("datum_do", typeof(DateTime));
            using (var reader = SqlPrikaz.ExecuteReader(qs, ref pars))
            {
                while (reader.Read())
                {
                    // Rows.Add() with no arguments appends an empty row, which is then filled
                    // column by column.
                    var row = tab.Rows.Add();
                    row["id_stromu"] = GetNullOrData.GetDbInt32(reader, "id_stromu");
                    row["id_pracmist"] = GetNullOrData.GetDbInt32(reader, "id_pracmist");
                    row["id_nadrizeny"] = GetNullOrData.GetDbInt32(reader, "id_nadrizeny");
                    row["typ_polozky"] = GetNullOrData.GetDbInt16(reader, "typ_polozky");
                    row["poradi"] = GetNullOrData.GetDbInt16(reader, "poradi");
                    row["datum_od"] = GetNullOrData.GetDbDateTime(reader, "datum_od");
                    row["datum_do"] = GetNullOrData.GetDbDateTime(reader, "datum_do");
                    row["cis_pracmist"] = GetNullOrData.GetDbString(reader, "cis_pracmist", true);
                }
                reader.Close();
            }

            // Re-sorts into a new table, with ties on poradi broken by lower typ_polozky and then
            // cis_pracmist. Select with only a filter returns rows in table order, so children are
            // attached in this order.
            tab = new DataView(tab) {Sort = "poradi ASC, typ_polozky ASC, cis_pracmist ASC"}.ToTable();
            return tab;
        }

        /// <summary>
        ///     Rekurzivní funkce. Vrací strom sytemizace.
        /// </summary>
        /// <param name="tree">Podkladový datový strom.</param>
        /// <param name="datum">datum pro kontrolu zadaného</param>
        /// <param name="table">Datatabulka obsahující celou strukturu pro konkrétní systemizaci a daný systemizační strom.</param>
        /// <param name="idStromu">ID stromu pro který je strom nadřízenosti vytvářen.</param>
        /// <param name="hlavni">Určuje zda je tato funkce vyvolána poprvé.</param>
        /// <returns>uzel stromu</returns>
        private MistoVSystemizaci SystStrom(NVTree tree, DateTime datum, DataTable table, int idStromu, bool hlavni)
        {
            // The base tree has no row of its own, so for the first call a root is made with
            // id_stromu 0, the tree id in id_pracmist, type PracStrom and poradi 0; nested trees
            // use their own row, and [0] throws when it is missing.
            MistoVSystemizaci node = null;
            if (hlavni)
                node = new MistoVSystemizaci(new NVNodeData
                    {
                        {"id_stromu", 0},
                        {"id_pracmist", idStromu},
                        {"typ_polozky", (Int16)enTypPolozkyPS.PracStrom},
                        {"poradi", (Int16)0}
                    });
            else
                node = new MistoVSystemizaci(
                    table.Select("id_pracmist = " + idStromu + "and typ_polozky = " + (int)enTypPolozkyPS.PracStrom)[0]);

            // Runs before the loop, so employee leaves come ahead of child positions in Children.
            DoplnUzel(ref node, datum);
            // Top-level items of this tree are its rows with no superior (id_nadrizeny 0).
            var polozky = table.Select("id_stromu = " + idStromu + " and id_nadrizeny = " + 0);
            foreach (var pozice in polozky)
            {
                MistoVSystemizaci system = null;

                // For a tree-type row, id_pracmist is the nested tree id and is passed on as
                // idStromu.
                var idPracPoz = (Int32) pozice["id_pracmist"];
                if ((Int16) pozice["typ_polozky"] == (int)enTypPolozkyPS.PracPoz)
                    system = SystMisto(tree, datum, table, idStromu, idPracPoz);
                else
                    system = SystStrom(tree, datum, table, idPracPoz, false);

                // The recursion ends only if the rows contain no cycle; a tree or position that
                // reaches itself would recurse until the stack overflows.
                node.Children.Add(system);
            }
            return node;
        }

        /// <summary>
        ///     Rekurzivní funkce. Vrací pracovní místa nadřízenosti.
        /// </summary>
        /// <param name="tree">Podkladový datový strom.</param>
        /// <param name="datum">datum pro které systemizace platí</param>
        /// <param name="table">Datatabulka obsahující celou strukturu pro konkrétní systemizaci a daný systemizační strom.</param>
        /// <param name="idStromu">ID stromu pro který je strom nadřízenosti vytvářen.</param>
        /// <param name="idPracMist">ID pracovní pozice na daném stromě.</param>
        /// <returns>uzel pracovního místa</returns>
        private MistoVSystemizaci SystMisto(NVTree tree, DateTime datum, DataTable table, int idStromu, int idPracMist)
        {
            // Indexing [0] throws when the position has no PracPoz row in this tree.
            var node = new MistoVSystemizaci(
                table.Select("id_stromu = " + idStromu + " and id_pracmist = " + idPracMist + "and typ_polozky = " + (int)enTypPolozkyPS.PracPoz)[0]);
            DoplnUzel(ref node, datum);
            // Children are rows of the same tree whose superior is this position.
            var polozky = table.Select("id_stromu = " + idStromu + " and id_nadrizeny = " + idPracMist);
            foreach (var pozice in polozky)
            {
                MistoVSystemizaci poz = null;

                var idPracPoz = (Int32) pozice["id_pracmist"];
                if ((Int16) pozice["typ_polozky"] == (int)enTypPolozkyPS.PracPoz)
                    poz = SystMisto(tree, datum, table, idStromu, idPracPoz);
                else
                    poz = SystStrom(tree, datum, table, idPracPoz, false);

                node.Children.Add(poz);
            }
            return node;
        }

        /// <summary>
        ///     Vrací zaměstnance s pracovními poměry k jednotlivým pracovním místům.
        ///     Pokud je zaktivován pracovní postup, bere pracovní místa z pracovních postupů.
        /// </summary>
        /// <param name="datum">datum pro které systemizace platí</param>
        /// <returns>zaměstnanci podle id pracovního místa</returns>
        private Dictionary<int, List<zamestananec_misto>> _zamestnanci(DateTime datum)
        {
            var query = "";
            // Built once per instance, so later calls with a different datum still get the first
            // result.
            if (_zam == null)
            {
                // When the month of datum falls before Globals.AktObdobi, the archive tables
                // prac_zal and pom_zal are read, filtered by their datum column; @prvni is bound
                // to the same value as @datum.
                if (new DateTime(datum.Year, datum.Month, 1) < Globals.AktObdobi)
                    query = " SELECT DISTINCT z.prijmeni, z.jmeno, z.os_cislo, p.cislo_pom, p.id_pracmist " +
                            " FROM prac_zal z " +
                            "   INNER JOIN pom_zal p ON z.os_cislo = p.os_cislo " +
                            " WHERE p.datum_nastupu <= @datum AND (p.datum_ukonc >= @datum or p.datum_ukonc iS NULL) AND z.datum = @prvni and p.datum = @prvni " +
                            " ORDER BY z.prijmeni, z.jmeno";
                else if (Prac_postup.JeAktivovan)
                    query = " SELECT DISTINCT z.prijmeni, z.jmeno, z.os_cislo, p.cislo_pom, s.id_pracmist " +
                            " FROM pracovnici z " +
                            "   INNER JOIN prac_pom p ON z.os_cislo = p.os_cislo " +
                            "   INNER JOIN prac_postup s ON z.os_cislo = s.os_cislo AND p.cislo_pom = s.cislo_pom " +
                            " WHERE p.datum_nastupu <= @datum AND (p.datum_ukonc >= @datum or p.datum_ukonc iS NULL) " +
                            " AND s.platnost_od <= @datum AND (s.platnost_do >= @datum or s.platnost_do iS NULL) " +
                            " ORDER BY 1, 2";
                else
                    query =
                        " SELECT DISTINCT z.prijmeni, z.jmeno, z.os_cislo, p.cislo_pom, p.id_pracmist " +
                        " FROM pracovnici z INNER JOIN prac_pom p ON z.os_cislo = p.os_cislo " +
                        " WHERE p.datum_nastupu <= @datum AND (p.datum_ukonc >= @datum OR p.datum_ukonc iS NULL) " +
                        " ORDER BY 1, 2";
                var pars = new ParametryPrikazu
                {
                    new VelmeZo("datum", DbType.DateTime, datum),
                    new VelmeZo("prvni", DbType.DateTime, datum)
                };
                var zamesnanci = SqlPrikaz.ExecuteCommand(query, true, false, ref pars).ToList<zamestananec_misto>();
                _zam = new Dictionary<int, List<zamestananec_misto>>();
                // Groups people by id_pracmist and keeps the query's surname and first-name order
                // inside each group.
                foreach (var z in zamesnanci)
                    if (_zam.ContainsKey(z.id_pracmist))
                    {
                        var pom = _zam[z.id_pracmist];
                        pom.Add(z);
                        _zam[z.id_pracmist] = pom;
                    }
                    else
                    {
                        _zam.Add(z.id_pracmist, new List<zamestananec_misto> {z});
                    }
            }
            return _zam;
        }

        /// <summary>
        /// Position nodes get their full name when CelyNazevMista is set and the name is known, and
        /// one child per employee when Zamestnanci is set; tree nodes get naz_stromu from
        /// system_stromy only when CelyNazevMista is set.
        /// </summary>
        private void DoplnUzel(ref MistoVSystemizaci node, DateTime datum)
        {
            if ((Int16) node.Data["typ_polozky"] == (int)enTypPolozkyPS.PracPoz)
            {
                var id = (Int32) node.Data["id_pracmist"];
                if ((StavStr.CelyNazevMista) && NazvyMist.ContainsKey(id))
                {
                    var nazev = NazvyMist[id];
                    node.Data.Add("nazev", nazev);
                }
                if (StavStr.Zamestnanci)
                {
                    var lide = _zamestnanci(datum);

                    if (lide.ContainsKey(id))
                        foreach (var zaname in lide[id])
                        {
                            // The label is the personal number, " - ", the surname, a space and
                            // the first name.
                            var dve = zaname.os_cislo.ToString() + " - " + zaname.prijmeni + " " + zaname.jmeno;
                            var mis = new MistoVSystemizaci();
                            mis.Data.Add("nazev", dve);
                            // The Zamestananec type keeps these leaves out of the PracPoz and
                            // PracStrom filters in MistoVSystemizaci and out of the recursion.
                            mis.Data.Add("typ_polozky", (Int16)enTypPolozkyPS.Zamestananec);
                            mis.Data.Add("os_cislo", zaname.os_cislo);
                            mis.Data.Add("cislo_pom", zaname.cislo_pom);
                            node.Children.Add(mis);
                        }
                }
            }
            else if (StavStr.CelyNazevMista)
            {
                var id = (Int32) node.Data["id_pracmist"];
                var nazev =
                    SqlPrikaz.ExecuteScalarString("select naz_stromu from system_stromy where id_stromu = " + id);
                node.Data.Add("nazev", nazev);
            }
        }

        /// <summary>
        /// Receives one result row of the _zamestnanci queries; the property names match the
        /// selected columns.
        /// </summary>
        internal class zamestananec_misto
        {
            public Int32 id_pracmist { get; set; }
            public decimal os_cislo { get; set; }
            public Int16 cislo_pom { get; set; }
            public string prijmeni { get; set; }
            public string jmeno { get; set; }
        }

        /// <summary>
        /// Returns 0 when no live systemization (navrh = 0) covers aDatum.
        /// </summary>
        public static int IdPlatneSystemizace(DateTime aDatum)
        {
            var retI = SqlPrikaz.ExecuteScalarInt32(" SELECT id_systemizace FROM systemiz_podnik " +
                                                    " WHERE navrh = 0 " +
                                                    " AND (datum_od IS NULL OR datum_od <= " +
                                                    SqlPrikaz.DateTimeToString(aDatum) + ") " +
                                                    " AND (datum_do IS NULL OR datum_do >= " + SqlPrikaz.DateTimeToString(aDatum) + ")", 0);

            return retI;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamSystemizaci()
        {
            // Lists only systemizations with portal = 1.
            const string qs = "SELECT * FROM systemiz_podnik WHERE portal = 1";

            var tab = new DataTable();
            tab.Columns.Add("id", typeof(Int32));
            tab.Columns.Add("popis", typeof(String));
            tab.Columns.Add("datum_od", typeof(DateTime));
            tab.Columns.Add("datum_do", typeof(DateTime));
            tab.Columns.Add("navrh", typeof(String));
            using (var reader = SqlPrikaz.ExecuteReader(qs))
            {
                while (reader.Read())
                {
                    var row = tab.NewRow();
                    row["id"] = reader["id_systemizace"];
                    row["popis"] = reader["popis"];
                    // IsDBNull uses ordinals 2 to 4, so this depends on systemiz_podnik's columns
                    // being ordered so that datum_od, datum_do and navrh sit at those positions.
                    if (!reader.IsDBNull(2)) row["datum_od"] = GetNullOrData.GetDateTime(reader, "datum_od", DateTime.MinValue);
                    if (!reader.IsDBNull(3)) row["datum_do"] = GetNullOrData.GetDateTime(reader, "datum_do", DateTime.MaxValue);
                    // Ostrá versions are labelled as live and every other value as a draft, using
                    // bracketed resource placeholders.
                    if (GetNullOrData.GetInt16(reader, 4) == (int)enVerzeSystemizacePod.Ostrá)
                        row["navrh"] = "[%ostrá systemizace%]";
                    else
                        row["navrh"] = "[%návrh%]";
                    tab.Rows.Add(row);
                }
                reader.Close();
            }

            return tab;
        }
        ///<summary>
        /// Sestaví celý strom systemizace.
        /// </summary>
        /// <param name="kDatu">datum pro které systemizace platí</param>
        /// <param name="par">parametr o jaký strom se jedná</param>
        /// <returns>strom systemizace</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public SystemizacniStrom SystemizaceStrom(DateTime kDatu, StavStromu par)
        {
            // When no systemization is valid, idSys is 0 and the next overload returns null.
            var idSys = IdPlatneSystemizace(kDatu);
            return SystemizaceStrom(idSys, kDatu, par);
        }

        ///<summary>
        /// Sestaví celý strom systemizace.
        /// </summary>
        /// <param name="idSystemizace">ID zvolené systemizace.</param>
        /// <param name="datum">datum pro které systemizace platí</param>
        /// <param name="par">parametr o jaký strom se jedná</param>
        /// <returns>strom systemizace</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public SystemizacniStrom SystemizaceStrom(int idSystemizace, DateTime datum, StavStromu par)
        {
            // StavStr is set even when the method then returns null.
            StavStr = par; // nastavení stavu, jak chci strom s nadřízeností
            var tree = new SystemizacniStrom();
            if (idSystemizace == 0)
                return null;

            //Z databáze vytáhnutí DataTable obsahujcí celou strukturu pro konkrétní systemizaci
            var polozkySystemizace = PolozkySystemizace(idSystemizace, datum);
            // Picks the systemization's base tree (zakladni); with none, 0 is used, and the root
            // then gathers rows whose id_stromu is 0.
            var idStromu = SqlPrikaz.ExecuteScalarInt32("select id_stromu from system_stromy where id_systemizace = " +
                                                        idSystemizace +
                                                        " and zakladni = " + (int)enStromPM.Zakladni, 0);

            var mistoVSystemizaci = SystStrom(tree, datum, polozkySystemizace, idStromu, true);
            tree.Nodes.Add(mistoVSystemizaci);
            return tree;
        }
        
        /// <summary>
        /// Sestaví chlívek v systemizaci.
        /// </summary>
        /// <param name="idSystemizace">ID zvolené systemizace.</param>
        /// <param name="idPracMista">ID požadovaného místa standardní pracovní pozice</param>
        /// <param name="datum">datum pro které systemizace platí</param>
        /// <param name="par">parametr o jaký strom se jedná</param>
        /// <returns>strom s místem a jeho podřízenými</returns>
        public SystemizacniStrom SystemizaceStrom(int idSystemizace, int idPracMista, DateTime datum, StavStromu par)
        {
            StavStr = par; // nastavení stavu, jak chci strom s nadřízeností
            var tree = new SystemizacniStrom();
            if (idSystemizace == 0)
                return null; // pokud není platna systemizace

            //Z databáze vytáhnutí DataTable obsahujcí celou strukturu pro konkrétní systemizaci
            var polozkySystemizace = PolozkySystemizace(idSystemizace, datum);
            // exituje misto v konkrétní systemizaci?
            var misto = polozkySystemizace.Select("id_pracmist = " + idPracMista + " and typ_polozky=1"); 
            // An unknown position gives an empty tree, not null, unlike a missing systemization.
            if (misto.Length < 1)
                return tree; // misto v systemizaci neexistuje

            // A position can sit in several trees, and each one gets its own top-level node: a
            // stand-alone tree node named by DoplnUzel but lacking id_stromu and poradi, holding
            // the position's subtree.
            foreach (var rMisto in misto)
            {
                var idStromu = Convert.ToInt32(rMisto["id_stromu"]);
                //udelam fejkový uzle
                var mistoVSystemizaci = new MistoVSystemizaci();
                mistoVSystemizaci.Data.Add("id_pracmist", idStromu);
                mistoVSystemizaci.Data.Add("typ_polozky", (Int16) enTypPolozkyPS.PracStrom);
                DoplnUzel(ref mistoVSystemizaci, datum);
                tree.Nodes.Add(mistoVSystemizaci);

                // SystMisto only descends, so this tree holds the position and its subordinates
                // but none of its superiors.
                var poz = SystMisto(tree, datum, polozkySystemizace, idStromu, idPracMista);
                mistoVSystemizaci.Children.Add(poz);
            }

            return tree;
        }
    }
    /// <summary>
    /// jaký si chci nahrát stav stromu:
    /// zda s celým názvem, nebo se zaměstnanci
    /// </summary>
    public class StavStromu
    {
        public bool Zamestnanci;
        public bool CelyNazevMista = true;

        /// <summary>
        /// By default the tree gets full position names and no employees.
        /// </summary>
        public StavStromu()
        {
            Zamestnanci = false;
            CelyNazevMista = true;
        }
        public StavStromu(bool zamestnanci, bool nazevMista)
        {
            Zamestnanci = zamestnanci;
            CelyNazevMista = nazevMista;
        }
    }
}
