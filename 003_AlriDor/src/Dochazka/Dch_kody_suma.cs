/*
 * Reads, sums, deletes and writes rows of the dch_kody_suma table through SqlPrikaz. An instance
 * holds the rows returned by Retrieve in RawData, together with the personal numbers they were
 * requested for. Union widens both with a further query, and Clone gives an independent copy of
 * the pair. The static methods need no instance: two return sums of delka and castka, Delete
 * removes rows, and Insert adds a row or, when a row with the same key exists, adds the new length
 * and amount to it.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Extensions;
using Itenso.TimePeriod;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using System.Linq;
using System.Web.Services;
using System.Web;
using System.Web.Services.Protocols;
using System.Web.UI.WebControls;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Třída reprezentující DB tabulku dch_kody_suma
    /// </summary>
    [AuthorAttribute("AB", "2014-11-14")]
    public class Dch_kody_suma : ICloneable
    {
        /// <summary>
        /// One row of dch_kody_suma with the columns Retrieve selects; Clone copies each field, and
        /// since they are values or immutable strings the copy shares nothing that can change.
        /// </summary>
        public struct Str_dch_kody_suma : ICloneable
        {
            public decimal os_cislo;
            public short cislo_pom;
            public short kod;
            public string prac_str;
            public string c_pole1;
            public string c_pole2;
            public int delka;
            public decimal? castka;
            public DateTime datum;
            public DateTime obdobi;
            public object Clone()
            {
                return new Str_dch_kody_suma()
                {
                os_cislo = this.os_cislo,
                cislo_pom = this.cislo_pom,
                kod = this.kod,
                prac_str = this.prac_str,
                c_pole1 = this.c_pole1,
                c_pole2 = this.c_pole2,
                delka = this.delka,
                castka = this.castka,
                datum = this.datum,
                obdobi = this.obdobi,
                };
            }
        }
        /// <summary>
        /// datový zdroj <code>Collection (Generic) (List)<code/> záznamů z tabulky dch_kody_suma
        /// </summary>
        public List<Str_dch_kody_suma> RawData { get; private set; }
        /// <summary>
        /// Načtené osobní číslo
        /// </summary>
        public List<decimal> NactenaOsobniCisla { get; private set; }

        /// <summary>
        /// prázdný konstruktor
        /// </summary>
        public Dch_kody_suma()
        {
        }
        /// <summary>
        ///  Konstruktor - načte z DB podle zadaných parametrů
        /// </summary>
        public Dch_kody_suma(List<decimal> os_cisla, string kody, DateTime obdobi_od, DateTime obdobi_do)
        {
            this.RawData = Retrieve(os_cisla, kody, obdobi_od, obdobi_do);
            // NactenaOsobniCisla is the caller's own list, not a copy, until Union replaces it
            // with a new one.
            NactenaOsobniCisla = os_cisla;
        }
        /// <summary>
        /// Metoda pro doationální načtení z databáze
        /// </summary>
        public void Union(List<decimal> os_cisla, string kody, DateTime obdobi_od, DateTime obdobi_do)
        {
            // Requires an instance built by the loading constructor, because the empty constructor
            // leaves both lists null. Enumerable.Union drops duplicates, and default struct
            // equality compares every field, so a row loaded by two overlapping queries is kept
            // once.
            this.RawData = this.RawData.Union(Retrieve(os_cisla, kody, obdobi_od, obdobi_do)).ToList();
            NactenaOsobniCisla = NactenaOsobniCisla.Union(os_cisla).ToList();
        }
        /// <summary>
        /// metoda vracející <code>Collection (Generic) (List)<code/> z tabulky dch_kody_suma dle zadaných parametrů
        /// </summary>
        /// <param name="os_cisla">Osobní čísla</param>
        /// <param name="kody">Kódy oddělené čárkou</param>
        /// <param name="obdobi_od">Období od</param>
        /// <param name="obdobi_do">Období do</param>
        /// <returns></returns>
        public static List<Str_dch_kody_suma> Retrieve(List<decimal> os_cisla, string kody, DateTime obdobi_od, DateTime obdobi_do)
        {
            List<short> kod = kody != null ? kody.SplitToList<short>(',') : null;
            List<Str_dch_kody_suma> rows = new List<Str_dch_kody_suma>();
            // With a null list, or one of 1000 or more numbers, the os_cislo IN clause is left
            // out; a null kody leaves out the kod filter, so all codes match.
            string cmd_str =
                    "SELECT os_cislo, cislo_pom, kod, prac_str, c_pole1, c_pole2, delka, castka, datum, obdobi FROM dch_kody_suma " +
                    "WHERE 1=1 " + ((os_cisla?.Count() ?? 1000) >= 1000 ? "" : "AND os_cislo IN (@os_cisla) ") + (kod == null ? "" : "AND kod IN (@kody) ") + "AND obdobi >= @obdobi_od AND obdobi <= @obdobi_do";
            ParametryPrikazu pars;
            ParametryPrikazu p1 = new ParametryPrikazu();
            p1.Add(new VelmeZo("os_cisla", System.Data.DbType.Decimal, (os_cisla?.Count() ?? 1000) >= 1000 ? null : os_cisla));
            p1.Add(new VelmeZo("kody", System.Data.DbType.Int16, kody.SplitToList<short>(',')));
            // Both bounds go through PrvniDen().Date and the SQL comparison is inclusive at both
            // ends.
            p1.Add(new VelmeZo("obdobi_od", System.Data.DbType.DateTime, obdobi_od.PrvniDen().Date));
            p1.Add(new VelmeZo("obdobi_do", System.Data.DbType.DateTime, obdobi_do.PrvniDen().Date));
            pars = p1;
            rows = SqlPrikaz.ExecuteCommand(cmd_str, true, ref pars, null).ToList<Str_dch_kody_suma>();
            // A null list counts as 0 here, so nothing is removed and every person's rows come
            // back. Example: with 1500 numbers the query returns all people in the period and
            // FindAll keeps only listed ones; with 20 numbers the SQL has already filtered.
            rows = (os_cisla?.Count() ?? 0) >= 1000 ? rows.FindAll(x => { return os_cisla.Contains(x.os_cislo); }) : rows;
            return rows;
        }
        /// <summary>
        /// Modifikovaná verze selectu, jen pro docházku
        /// </summary>
        public static List<Dch_kody_suma.Str_dch_kody_suma> RetrieveProStred(string prac_str, DateTime obdobi)
        {
            // Unlike Retrieve, this matches one exact obdobi and one prac_str and returns one
            // summed row per os_cislo and cislo_pom, ordered by os_cislo; only those four fields
            // are filled.
            List<Dch_kody_suma.Str_dch_kody_suma> rows = new List<Dch_kody_suma.Str_dch_kody_suma>();
            ParametryPrikazu cmd_parametry = new ParametryPrikazu()
            {
                new VelmeZo("obdobi", DbType.Date, obdobi),
                new VelmeZo("prac_str", DbType.String, prac_str)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom, sum(delka), sum(castka) "
                + " from dch_kody_suma " +
                " where obdobi=@obdobi" +
                " and prac_str=@prac_str" +
                " group by os_cislo, cislo_pom order by os_cislo ", cmd_parametry))
            {
                while (reader.Read())
                {
                    Str_dch_kody_suma str = new Str_dch_kody_suma();
                    // A null os_cislo becomes 0 and a null cislo_pom -1; a group whose delka
                    // values are all NULL sums to NULL and is read as 0.
                    str.os_cislo = GetNullOrData.GetDecimal(reader, 0, Decimal.Zero);
                    str.cislo_pom = (short)GetNullOrData.GetInt16(reader, 1, (short)-1);
                    str.delka = GetNullOrData.GetInt32(reader, 2, 0);
                    str.castka = GetNullOrData.GetDecimal(reader, 3);
                    rows.Add(str);
                }
                reader.Close();
            }
            return rows;
        }
        /// <summary>
        /// Values go into the SQL text through SqlPrikaz.ValueToString instead of parameters, and
        /// the bounds are used as given, without the PrvniDen step Retrieve applies.
        /// </summary>
        public static Dch_kody_suma.Str_dch_kody_suma RetriveProOsCislo(decimal os_cislo, short cislo_pom, string kody,
            DateTime obdobi_od, DateTime obdobi_do)
        {
            Str_dch_kody_suma str = new Str_dch_kody_suma();
            string cmd_str = "SELECT sum(delka), sum(castka) "
                + " FROM dch_kody_suma " +
                " WHERE obdobi >= " + SqlPrikaz.ValueToString(obdobi_od) + " AND obdobi <= " + SqlPrikaz.ValueToString(obdobi_do);
            // The codes are parsed to short and joined again, so the IN list holds only parsed
            // numbers; a null or empty kody sums all codes.
            cmd_str += string.IsNullOrEmpty(kody) ? "" : " AND kod IN (" + string.Join(",", kody.SplitToList<short>(',')) + ")";
            cmd_str += " AND os_cislo = " + SqlPrikaz.ValueToString(os_cislo) +
                " AND cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmd_str, null))
            {
                // An aggregate without GROUP BY returns one row even when nothing matches, so the
                // result then carries the given os_cislo and cislo_pom with delka 0.
                if (reader.Read())
                {
                    str.os_cislo = os_cislo;
                    str.cislo_pom = cislo_pom;
                    str.delka = GetNullOrData.GetInt32(reader, 0, 0);
                    str.castka = GetNullOrData.GetDecimal(reader, 1);
                }
                reader.Close();
            }
            return str;
        }
        /// <summary>
        /// metoda mazání záznamů z tabulky dch_kody_suma dle zadaných parametrů
        /// </summary>
        /// <param name="os_cislo">Osobní číslo</param>
        /// <param name="cislo_pom">Číslo pomoucné</param>
        /// <param name="obdobi">Období</param>
        public static void Delete(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Removes every row of the person and relationship whose obdobi equals the value
            // exactly, whatever its kod or datum.
            string cmd_str =
                "delete from dch_kody_suma where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                " and obdobi=" + SqlPrikaz.ValueToString(obdobi);
            SqlPrikaz.ExecuteNonQuery(cmd_str, true, null);
        }
        /// <summary>
        /// Vložení záznamu, existující stejný záznam se jen aktualizuje
        /// </summary>
        /// <param name="str"></param>
        public static void Insert(Str_dch_kody_suma str)
        {
            // str is a copy of the caller's struct, so these changes stay local to this call; when
            // c_pole1 is empty both c_pole values are replaced by the defaults for that person,
            // relationship and period.
            str.c_pole1 = str.c_pole1.EmptyStringToNull();
            str.c_pole2 = str.c_pole2.EmptyStringToNull();
            if (str.c_pole1 == null)
                DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(str.os_cislo, str.cislo_pom, str.obdobi, ref str.c_pole1, ref str.c_pole2);

            // A row counts as the same when os_cislo, cislo_pom, kod, prac_str, both c_pole values
            // and datum match; obdobi is not part of this key, and only the first match is read.
            string cmd_str =
                  "select id, castka from dch_kody_suma" +
                  " where os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                  " and kod=@kod and prac_str=@prac_str and c_pole1=@c_pole1 " +
                  " and c_pole2=@c_pole2 and datum=@datum";
            ParametryPrikazu cmd_parametry = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, str.cislo_pom),
                new VelmeZo("kod", DbType.Int32, str.kod),
                new VelmeZo("prac_str", DbType.String, str.prac_str),
                new VelmeZo("c_pole1", DbType.String, str.c_pole1),
                new VelmeZo("c_pole2", DbType.String, str.c_pole2),
                new VelmeZo("datum", DbType.Date, str.datum)
            };
            decimal castka = new decimal();
            int id_exist = 0;
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmd_str, cmd_parametry))
            {
                if (reader.Read())
                {
                    id_exist = GetNullOrData.GetInt32(reader, 0, 0);
                    castka = GetNullOrData.GetDecimal(reader, 1, Decimal.Zero);
                }
                if (!reader.IsClosed)
                    reader.Close();
            }

            string cmd_str_2 = string.Empty;

            // pokud existuje ten stejny zaznam, tak se jen aktualizuje !!!
            if (id_exist > 0)
            {
                // dotaz se modifikuje jen v par pozicich
                // cas v minutach
                cmd_str_2 = "update dch_kody_suma set delka=delka + " + str.delka;
                // castka
                if (str.castka != 0 && str.castka != null)
                {
                    // An existing NULL castka is read as zero, and in SQL NULL plus a number is
                    // NULL, so a zero or missing stored amount is overwritten rather than added
                    // to. Example: stored delka 60 and castka NULL, plus delka 30 and castka 100,
                    // gives delka 90 and castka 100.
                    if (castka != Decimal.Zero)
                    {
                        cmd_str_2 += ", castka=castka + @castka";
                    }
                    else
                    {
                        cmd_str_2 += ", castka=@castka";
                    }
                }
                cmd_str_2 += " where id = @id ";
                //parametry dotazu
                cmd_parametry = new ParametryPrikazu();
                cmd_parametry.Add(new VelmeZo("id", DbType.Int32, id_exist));
                // The parameter is added under the same condition as the clause above, so a zero
                // or null new amount leaves the stored castka as it is.
                if (str.castka != 0 && str.castka != null)
                    cmd_parametry.Add(new VelmeZo("castka", DbType.Decimal, str.castka));
                SqlPrikaz.ExecuteNonQuery(cmd_str_2, false, cmd_parametry);
                return;
            }

            // insert dotazu
            cmd_parametry = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, str.cislo_pom),
                new VelmeZo("kod", DbType.Int32, str.kod),
                new VelmeZo("delka", DbType.Int32, str.delka),
                new VelmeZo("castka", DbType.Decimal, str.castka),
                new VelmeZo("prac_str", DbType.String, str.prac_str),
                new VelmeZo("c_pole1", DbType.String, str.c_pole1),
                new VelmeZo("c_pole2", DbType.String, str.c_pole2),
                new VelmeZo("datum", DbType.Date, str.datum),
                new VelmeZo("obdobi", DbType.Date, str.obdobi)
            };
            // The {0} slot for id is left in the text; InsertWithSerial is given the table name
            // and the id column for it.
            cmd_str_2 = "insert into dch_kody_suma (id, os_cislo, cislo_pom, kod, prac_str, c_pole1, c_pole2, delka, castka, datum, obdobi) "
                + " values ({0}, @os_cislo, @cislo_pom, @kod, @prac_str, @c_pole1, @c_pole2, @delka, @castka, @datum, @obdobi)";
            SqlPrikaz.InsertWithSerial(cmd_str_2, "dch_kody_suma", "id", false, cmd_parametry);
        }

        /// <summary>
        /// Needs both lists loaded; the copy gets new lists, so changing it leaves this instance
        /// alone.
        /// </summary>
        public object Clone()
        {
            return new Dch_kody_suma()
            {
                RawData = this.RawData.Select(x => (Str_dch_kody_suma)x.Clone()).ToList(),
                NactenaOsobniCisla = new List<decimal>(this.NactenaOsobniCisla),
            };
        }
    }
}
