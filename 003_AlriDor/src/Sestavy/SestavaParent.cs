/*
 * Base class for reports bound through data source controls. Retrieve builds an empty Table from
 * the subclass's GetSloupce, lets the subclass fill it in DataBind, then calls the RetrieveEnd
 * hook. The same column list feeds header lookup and the column-description tables.
 * GetCisloSestavy derives the report number that keys per-user settings such as rows per page and
 * sort order. SestavaSloupce is the column list, and its Add overloads return the list for
 * chaining.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Rodicovsky detailni model tridy pro nami vytvarene sestavy
    /// </summary>
    [DataObject]
    public abstract class SestavaParent
    {
        private DataTable _table;

        protected abstract DataTable DataBind(RetrieveArgs args);

        [DataObjectMethod(DataObjectMethodType.Select)]
        public abstract SestavaSloupce GetSloupce();

        /// <summary>
        /// Placeholder title used until a subclass sets Nadpis.
        /// </summary>
        protected string _nadpis = "Nadpis nespecifikován";

        public SestavaParent()
        {
        }

        public virtual string Nazev
        {
            get
            {
                return "";
            }
        }

        public virtual string Nadpis
        {
            get
            {
                return _nadpis;
            }
            set
            {
                _nadpis = value;
            }
        }

        /// <summary>
        /// Set by RetrieveStart before each DataBind. A subclass may replace it with another table,
        /// and later calls such as GetSummary then work on that table.
        /// </summary>
        public DataTable Table
        {
            get { return _table; }
            set { _table = value; }
        }

        /// <summary>
        /// The order matters, because DataBind relies on Table already having the report's columns.
        /// </summary>
        protected DataTable Retrieve(RetrieveArgs args)
        {
            RetrieveStart();
            DataTable t = DataBind(args);
            RetrieveEnd();
            return t;
        }

        protected virtual void RetrieveStart()
        {
            Table = CreateTable();
        }

        protected virtual void RetrieveEnd()
        {
        }

        protected virtual void Sort()
        {
            // The stored sort string for this report number is applied to the default view only
            // when it is non-empty; Table itself is not reordered.
            string poradi = Prtl_sestavy_trid.GetSortRetez(GetCisloSestavy());
            if (!string.IsNullOrEmpty(poradi))
            {
                Table.DefaultView.Sort = poradi;
            }
        }

        /// <summary>
        /// GetSloupce is rebuilt on every call. An unknown name returns a new, empty SestavaSloupec
        /// instead of null, so GetSloupecNazev can read Hlavicka from it without a null check.
        /// </summary>
        public virtual SestavaSloupec GetSloupec(string nazev)
        {
            foreach (SestavaSloupec r in GetSloupce())
            {
                if (r.Nazev == nazev)
                {
                    return r;
                }
            }

            return new SestavaSloupec();
        }

        public virtual string GetSloupecNazev(string nazev)
        {
            return GetSloupec(nazev).Hlavicka;
        }

        public virtual short RadkuNaStranku()
        {
            string cislo = GetCisloSestavy();

            // Rows per page are stored per report number and current user, and a missing or zero
            // value falls back to 20.
            short? vysl = (short?)SqlPrikaz.ExecuteScalarInt32("select radku_str from prtl_sestavy_trid where cislo='" + (cislo ?? "").Replace("'", "''") + "' and uzivatel='" + (Globals.User ?? "").Replace("'", "''") + "'");
            if (!vysl.HasValue || vysl == 0)
                vysl = 20;

            return (short)vysl;
        }

        protected DataTable CreateTable()
        {
            SestavaSloupce sloupce = GetSloupce();

            DataTable vysledek = new DataTable();

            foreach (SestavaSloupec s in sloupce)
            {
                // A column with an Expression becomes a computed DataColumn whose value is derived
                // from other columns.
                if (string.IsNullOrEmpty(s.Expression))
                {
                    vysledek.Columns.Add(s.Nazev, s.Typ);
                }
                else
                {
                    vysledek.Columns.Add(s.Nazev, s.Typ, s.Expression);
                }
            }

            return vysledek;
        }

        /// <summary>
        /// Je dost mozne, ze se budou vyskytovat sestavy, ktere budou volany v cyklu
        /// Vypocet vsech mozymych hodnot vyuzitim tohoto cyklu je celkem nakladne
        /// Proto se casty, resp. mozne pouzitelny vypocet nahraje predem do tabulky
        /// SestavaSloupce a pri cyklu se smycka hleda.
        /// </summary>
        public static SestavaSloupec NajdiSloupecVListu(ref List<SestavaSloupec> list, string nazev)
        {
            SestavaSloupec ss = new SestavaSloupec();
            // If no name matches, ss still holds the last list item, and that item is returned;
            // only an empty list yields a new SestavaSloupec.
            for (int i = 0; i < list.Count; i++)
            {
                ss = list[i];
                if (ss.Nazev == nazev)
                {
                    return ss;
                }
            }

            return ss;
        }

        /// <returns>Datovy objekt, ktery obsahuje popis sloupcu sestavy + jeden prazdny radek</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public virtual DataTable GetSloupceSPrazdnymRadkem()
        {
            DataTable nastaveni = new DataTable();
            nastaveni.Columns.Add("nazev", typeof(string));
            nastaveni.Columns.Add("hlavicka", typeof(string));

            var list = GetSloupce();
            for (int i = 0; i < list.Count; i++)
            {
                DataRow dr = nastaveni.Rows.Add();
                // On the first pass a second row is added, so the first row stays empty and the
                // table has one more row than there are columns; 3 columns give 4 rows.
                if (i == 0)
                {
                    dr = nastaveni.Rows.Add();
                }
                SestavaSloupec ss = list[i];

                dr["nazev"] = ss.Nazev;
                dr["hlavicka"] = ss.Hlavicka;
            }

            return nastaveni;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public virtual DataTable GetDummy()
        {
            // Same two-column shape as GetSloupceSPrazdnymRadkem, but with no rows.
            return new DataTable
            {
                Columns =
                {
                    {"nazev", typeof(string)},
                    {"hlavicka", typeof(string)}
                }
            };
        }

        public virtual string GetCisloSestavy()
        {
            // ToString defaults to the full type name, so the number is its last six characters; a
            // nested class ending in DefSestavy_per001 gives "per001". A name shorter than six
            // characters makes Substring throw.
            string nazev = ToString();
            return nazev.Substring(nazev.Length - 6);
        }

        public virtual DataRow GetSummary()
        {
            // Null means the report has no summary row, and subclasses override this to supply
            // one.
            return null;
        }
    }

    public class SestavaSloupce : List<SestavaSloupec>
    {
        /// <summary>
        /// Each overload appends one column and returns the list itself, so calls can be chained.
        /// </summary>
        public SestavaSloupce Add(string nazev, Type typ)
        {
            SestavaSloupec nw = new SestavaSloupec();
            nw.Nazev = nazev;
            nw.Typ = typ;
            base.Add(nw);
            return this;
        }

        public SestavaSloupce Add(string nazev, string hlavicka, Type typ)
        {
            SestavaSloupec nw = new SestavaSloupec();
            nw.Nazev = nazev;
            nw.Hlavicka = hlavicka;
            nw.Typ = typ;
            base.Add(nw);
            return this;
        }

        public SestavaSloupce Add(string nazev, string hlavicka, Type typ, SestavaSloupec.Zarovnat zarovnani)
        {
            SestavaSloupec nw = new SestavaSloupec();
            nw.Nazev = nazev;
            nw.Hlavicka = hlavicka;
            nw.Typ = typ;
            nw.Zarovnani = zarovnani;
            base.Add(nw);
            return this;
        }

        public SestavaSloupce Add(string nazev, Type typ, string expression)
        {
            SestavaSloupec nw = new SestavaSloupec();
            nw.Nazev = nazev;
            nw.Typ = typ;
            nw.Expression = expression;
            base.Add(nw);
            return this;
        }
    }
}
