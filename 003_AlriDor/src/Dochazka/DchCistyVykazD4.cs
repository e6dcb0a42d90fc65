/*
 * Holds one interval of an employee's record, keyed by OsCislo and CisloPom and carrying either a
 * Kod or a Prizn flag, and reads and writes such rows in an active table or its twin table
 * ZalTable. Rows are built from IntervaloveD4 intervals and written one at a time by DbInsert or
 * together through the SQL that CreateInsert returns, and the Retrieve overloads read them back.
 * The stable hash HC supports an update pattern: RetrieveNezmeneneHC finds stored hashes that
 * still match, and DeleteNotExist removes the rest. MoveRowsHere and _moveRows copy a company's
 * rows for a period range between the two tables and then delete them from the source.
 * Per-employee methods filter on OsCislo and CisloPom, so those must be set through the keyed
 * constructor first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// The virtual TableName picks the default table for every instance query; DchCistyVykazZalD4
    /// overrides it to ZalTable.
    /// </summary>
    public class DchCistyVykazD4
    {
        /// <summary>
        /// _moveRows accepts only these two table names as source or destination.
        /// </summary>
        public const string ActiveTable = "dch_cisty_vykaz";
        public const string ZalTable = "dch_cisty_vykaz_z";

        public virtual string TableName => ActiveTable;

        public DchCistyVykazD4(decimal os_cislo, short cislo_pom)
        {
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
        }
        /// <summary>
        /// Used where only company-wide methods are needed, as _moveRows does, because
        /// DeleteProPodnik does not read OsCislo or CisloPom.
        /// </summary>
        public DchCistyVykazD4() { }

        /// <summary>
        /// OsCislo and CisloPom are not set here and stay 0. i.DenPrislSmeny.Value throws
        /// InvalidOperationException when that nullable date has no value.
        /// </summary>
        public DchCistyVykazD4(IntervaloveD4 i, TimeRange tmr, DchCistyVykazTyp prizn)
        {
            Interval = tmr;
            DenPrislSmeny = i.DenPrislSmeny.Value;
            PracStr = i.PracStr;
            CPole1 = i.CPole1;
            CPole2 = i.CPole2;
            NPole1 = i.NPole1;
            N_pole2 = i.NPole2;
            IdPoz = i.IdPozadavku;

            // For the seven flag types the row carries Prizn and no Kod; any other type keeps
            // Prizn at its default and takes Kod from i.KodStart. DbInsert and CreateInsert repeat
            // this same list, so all three must change together.
            if (prizn == DchCistyVykazTyp.pnocni || prizn == DchCistyVykazTyp.podpoledni || prizn == DchCistyVykazTyp.psvatek || prizn == DchCistyVykazTyp.prestavka || prizn == DchCistyVykazTyp.odprinter || prizn == DchCistyVykazTyp.psobota || prizn==DchCistyVykazTyp.pnedele)
            {
                Prizn = prizn;
                Kod = null;
            }
            else
            {
                Kod = i.KodStart;
            }
        }

        public decimal OsCislo { get; internal set; }
        public short CisloPom { get; internal set; }
        public int? Kod { get; set; }
        public DchCistyVykazTyp Prizn { get; set; }
        /// <summary>
        /// Derived from Interval on every read, so Interval must be set before Cas, HC or DbInsert
        /// is used.
        /// </summary>
        public TimeSpan Cas => Interval.Duration;
        public string PracStr { get; set; }
        public TimeRange Interval { get; set; }
        public DateTime DenPrislSmeny { get; set; }
        public string CPole1 { get; set; }
        public string CPole2 { get; set; }
        public int? NPole1 { get; set; }
        public int? NPole2 { get; set; }
        public int? N_pole2 { get; set; }
        public int? IdPoz { get; set; }

        /// <summary>
        /// A null Kod is looked up as code 0.
        /// </summary>
        public string ExtTerminal => CisDchKody.GetExtTerminal(Kod ?? 0);

        /// <summary>
        /// The hash covers the row content but not OsCislo or CisloPom, so the hc queries below
        /// always filter on those columns as well. A change to any hashed field gives a new value,
        /// and the stored hc then no longer matches.
        /// </summary>
        public int HC
        {
            get
            {
                return HashAndCrypto.StableHashInt(Kod, Prizn, Cas, PracStr, Interval, DenPrislSmeny, CPole1, CPole2,NPole1,NPole2,IdPoz,ExtTerminal);
            }
        }


        /// <summary>
        /// Deletes this employee's rows whose datum lies in the inclusive range adOd to adDo. A
        /// non-empty aTable replaces TableName.
        /// </summary>
        public virtual void DbDelete(DateTime adOd, DateTime adDo, string aTable = "")
        {
            string usetabulku = TableName;
            if (!string.IsNullOrEmpty(aTable))
            {
                usetabulku = aTable;
            }

            string sql = @"delete from " + usetabulku + @" where os_cislo=@os_cislo
              and cislo_pom=@cislo_pom and datum between @ad_od and @ad_do ";


            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZo("ad_od", DbType.Date, adOd),
                new VelmeZo("ad_do", DbType.Date, adDo)
            };

            SqlPrikaz.ExecuteNonQuery(sql, DochazkaD4.ArchivujGenerovaneZaznamy, pars);
        }

        /// <summary>
        /// True when at least one row of this employee has a datum in the inclusive range.
        /// </summary>
        public bool AnyExists(DateTime adod, DateTime addo)
        {

            string sql = @"select count(*) from " + this.TableName + @"
							where os_cislo=@os_cislo
							and cislo_pom=@cislo_pom
							and datum between @adod and @addo ";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZo("adod", DbType.Date, adod),
                new VelmeZo("addo", DbType.Date, addo)
            };


            return SqlPrikaz.ExecuteScalar<int>(sql, ref pars) > 0;
        }

        public bool AnyExistsProPodnik(DateTime obdobi, int id_podniku)
        {
            return AnyExistsProPodnik(obdobi, obdobi, id_podniku);
        }

        /// <summary>
        /// Filters on obdobi and not on datum, and it covers every employee whose pracovnici row
        /// has this id_podniku, with no cislo_pom filter. DbInsert fills obdobi from
        /// DenPrislSmeny.PrvniDen().
        /// </summary>
        public bool AnyExistsProPodnik(DateTime obdobi_od, DateTime obdobi_do, int id_podniku)
        {
            string sql = @"select count(*) from " + this.TableName + @"
							where os_cislo in(select A.os_cislo from pracovnici A where A.id_podniku=@id_podniku)
							and obdobi between @obdobi_od and @obdobi_do ";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoDatum("obdobi_od", obdobi_od),
                new VelmeZoDatum("obdobi_do", obdobi_do),
                new VelmeZoIdPodniku(id_podniku)
            };


            return SqlPrikaz.ExecuteScalar<int>(sql, ref pars) > 0;
        }


        /// <summary>
        /// Nothing is written for an interval of zero or negative length. For example 08:00 to
        /// 08:00 gives 0 minutes and returns at once.
        /// </summary>
        public virtual void DbInsert(string aTable = "")
        {
            if (this == null) return;
            if (this.Cas.TotalMinutes <= 0) return;

            // Locals hold what is written, so a flagged row stores its Prizn name with a NULL kod
            // and leaves the object's own Kod unchanged.
            string prizn = null;
            int? kod = Kod;
            if (Prizn == DchCistyVykazTyp.pnocni || Prizn == DchCistyVykazTyp.podpoledni || Prizn == DchCistyVykazTyp.psvatek
                || Prizn == DchCistyVykazTyp.prestavka || Prizn == DchCistyVykazTyp.odprinter || Prizn == DchCistyVykazTyp.psobota
                || Prizn == DchCistyVykazTyp.pnedele)
            {
                prizn = Prizn.ToString();
                kod = null;
            }

            // Zero is stored as NULL. This changes the object itself, and the HC computed below
            // already uses the nulled values.
            if (NPole1 == 0) NPole1 = null;
            if (NPole2 == 0) NPole2 = null;


            string tab = TableName;
            if (!String.IsNullOrEmpty(aTable))
            {
                tab = aTable;
            }

            // The insert has no column list, so the parameter order below must match the table's
            // column order exactly.
            string sql = @"insert into " + tab + @" values (
						@os_cislo, @cislo_pom, @kod, @prizn,
						@prac_str, @cas_od, @cas_do, @doba,
						@c_pole1, @c_pole2, @n_pole1, @n_pole2,
						@id_poz, @ext_terminal, @datum,
						@obdobi, @hc) ";



            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom), 
                new VelmeZo("kod", DbType.Int32, kod),
                new VelmeZo("prizn", DbType.String, prizn),
                new VelmeZo("prac_str", DbType.String, PracStr),
                new VelmeZo("cas_od", DbType.String, Interval.Start.DateTimeToString15()),
                new VelmeZo("cas_do", DbType.String, Interval.End.DateTimeToString15()),
                new VelmeZo("doba", DbType.Int32, (int)Math.Truncate(Cas.TotalMinutes)),
                new VelmeZo("c_pole1", DbType.String, CPole1),
                new VelmeZo("c_pole2", DbType.String, CPole2),
                new VelmeZo("n_pole1", DbType.Int32, NPole1),
                new VelmeZo("n_pole2", DbType.Int32, NPole2),
                new VelmeZo("n_pole1", DbType.Int32, NPole1),
                new VelmeZo("id_poz", DbType.Int32, IdPoz),
                new VelmeZo("ext_terminal", DbType.String, ExtTerminal.EmptyStringToNull()),
                new VelmeZoDatum(DenPrislSmeny),
                new VelmeZoDatum("obdobi", DenPrislSmeny.PrvniDen()),
                new VelmeZoInt32("hc", HC)
            };

            SqlPrikaz.ExecuteNonQuery(sql, DochazkaD4.ArchivujGenerovaneZaznamy, pars);
        }

        public (string sql, ParametryPrikazu) CreateInsert(List<DchCistyVykazD4> data, string table)
        {
            string sql = string.Empty;
            ParametryPrikazu pars=new ParametryPrikazu();

            StringBuilder sb=new StringBuilder();

            int index = 0;

            // For a null element, aa?.Cas yields null, the comparison is false and the element is
            // skipped. index counts only the rows actually written, so parameter suffixes run 0,
            // 1, 2 with no gaps.
            data.Where(aa => aa?.Cas.TotalMinutes > 0).ToList().ForEach(prvek =>
            {
                // The header is written only once, before the first row that is kept.
                if (index == 0)
                {
                    sb.Append(@"insert into " + table + @" ( os_cislo, cislo_pom, kod, prizn,
						prac_str, cas_od, cas_do, doba,
						c_pole1, c_pole2, n_pole1, n_pole2,
						id_poz, ext_terminal, datum, obdobi, hc)");
                    sb.Append(" values ");
                }

                string prizn = null;
                if (prvek.Prizn == DchCistyVykazTyp.pnocni || prvek.Prizn == DchCistyVykazTyp.podpoledni || prvek.Prizn == DchCistyVykazTyp.psvatek
                    || prvek.Prizn == DchCistyVykazTyp.prestavka || prvek.Prizn == DchCistyVykazTyp.odprinter || prvek.Prizn == DchCistyVykazTyp.psobota
                    || prvek.Prizn == DchCistyVykazTyp.pnedele)
                {
                    prizn = prvek.Prizn.ToString();
                    // Unlike DbInsert, this clears Kod on the caller's object. HC is evaluated
                    // later in the same row, so the hash sees Kod as null.
                    prvek.Kod = null;
                }

                // Each row ends with a comma, and the comma after the last row is removed once the
                // loop is done.
                sb.Append($" ({prvek.OsCislo}, " +
                          $"{prvek.CisloPom}, " +
                          $"{(prvek.Kod == null ? "NULL" : $"{prvek.Kod}")}, " +
                          $"@prizn_{index}, " +
                          $"@prac_str_{index}, " +
                          $"'{prvek.Interval.Start.DateTimeToString15()}', " +
                          $"'{prvek.Interval.End.DateTimeToString15()}', " +
                          $"{(int)Math.Truncate(prvek.Cas.TotalMinutes)}, " +
                          $"@c_pole1_{index}, " +
                          $"@c_pole2_{index}, " +
                          $"{(prvek.NPole1 == null ? "null" : $"{prvek.NPole1}")}, " +
                          $"{(prvek.NPole2 == null ? "null" : $"{prvek.NPole2}")}, " +
                          $"{(prvek.IdPoz == null ? "null" : $"{prvek.IdPoz}")}, " +
                          $"@ext_terminal_{index}, " +
                          $"{SqlPrikaz.DateTimeToString(prvek.DenPrislSmeny)}, " +
                          $"{SqlPrikaz.DateTimeToString(prvek.DenPrislSmeny.PrvniDen())}, " +
                          $"{prvek.HC}),"
                );



                pars.Add(new VelmeZoString("prizn_" + index, prizn));
                pars.Add(new VelmeZoString("prac_str_" + index, prvek.PracStr));
                pars.Add(new VelmeZoString("c_pole1_" + index, prvek.CPole1));
                pars.Add(new VelmeZoString("c_pole2_" + index, prvek.CPole2));
                pars.Add(new VelmeZoString("ext_terminal_" + index, prvek.ExtTerminal.EmptyStringToNull()));

                index++;
                return;

            });

            // Removes the comma that follows the last row.
            sb.Remove(sb.Length-1, 1);
            sql = sb.ToString();

            return (sql, pars);
        }

        /// <summary>
        /// Reads a single day with no Prizn filter, which returns only rows that have a kod.
        /// </summary>
        public List<DchCistyVykazD4> Retrieve(DateTime datum)
        {
            return Retrieve(datum, datum, string.Empty, false);
        }

        /// <summary>
        /// Matches rows whose datum falls in either of the two date ranges, using only the date
        /// parts of the interval ends. With prizn given, only rows with that prizn are returned;
        /// without it, only rows that have a kod.
        /// </summary>
        public List<DchCistyVykazD4> Retrieve(TimeInterval inter1, TimeInterval inter2, string prizn = null, string table = "")
        {
            List<DchCistyVykazD4> ln = new List<DchCistyVykazD4>();

            // Only kod, prac_str, times, datum and prizn are read. CPole1, CPole2, NPole1, NPole2
            // and IdPoz stay unset on the returned objects, so their HC is computed from fewer
            // fields than the one stored.
            string sql = @"select kod, prac_str, cas_od, cas_do, doba, datum, prizn  from " + (string.IsNullOrEmpty(table)?TableName:table) + @" 
						 where os_cislo = @os_cislo
						 and cislo_pom = @cislo_pom
						 and (datum between @int1_od and @int1_do 
                             OR datum between @int2_od and @int2_do
                         ) and doba is not null ";
			if (!string.IsNullOrEmpty(prizn))
			{
                sql += " and prizn=@prizn ";
            }
			else
			{
                sql += " and kod is not null ";
            }
			sql += @" and cas_od is not null and cas_do is not null 
						 order by cas_od";

            // The prizn parameter is always added, even when the SQL does not use it.
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom), 
                new VelmeZoDatum("int1_od", inter1.Start.Date),
                new VelmeZoDatum("int1_do", inter1.End.Date),
                new VelmeZoDatum("int2_od", inter2.Start.Date),
                new VelmeZoDatum("int2_do", inter2.End.Date), 
                new VelmeZo("prizn", DbType.String,prizn)
            };


            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (rdr.Read())
                {
                    // A prizn text that does not parse as a DchCistyVykazTyp name, including an
                    // empty one, leaves the row as nespecifikovano.
                    DchCistyVykazTyp? typ = DchCistyVykazTyp.nespecifikovano;

                    DchCistyVykazTyp tmptyp;
                    if (Enum.TryParse(((string)GetNullOrData.GetString(rdr, 6)).SafeString(),out tmptyp))
                    {
                        typ = tmptyp;
                    }

                    ln.Add(new DchCistyVykazD4(OsCislo, CisloPom)
                    {
                        Kod = GetNullOrData.GetInt32(rdr, 0),
                        PracStr = ((string)GetNullOrData.GetString(rdr, 1)).SafeString(),
                        DenPrislSmeny = (DateTime)GetNullOrData.GetDateTime(rdr, 5),
                        Interval = new TimeRange(GetNullOrData.GetDateTimeFromString15(rdr, 2), GetNullOrData.GetDateTimeFromString15(rdr, 3)),
                        Prizn = (DchCistyVykazTyp)typ
                    });
                }
            }

            return ln;
        }


        /// <summary>
        /// all_zaznamy set to true drops the prizn, kod and time-not-null filters and keeps only
        /// the doba is not null filter. DbPlatforma.NoLockUse is inserted directly after the table
        /// name.
        /// </summary>
        public List<DchCistyVykazD4> Retrieve(DateTime datum_od, DateTime datum_do, string prizn = null, bool all_zaznamy = false, string table = "")
        {
            List<DchCistyVykazD4> ln = new List<DchCistyVykazD4>();

            string sql = @"select kod, prac_str, cas_od, cas_do, doba, datum, prizn  from " + (string.IsNullOrEmpty(table)?TableName:table) + @" "+DbPlatforma.NoLockUse+@"
						 where os_cislo = @os_cislo
						 and cislo_pom = @cislo_pom
						 and datum between @datum_od and @datum_do
						 and doba is not null ";
			if (!all_zaznamy)
			{
				if (!string.IsNullOrEmpty(prizn)) 
				{
					sql += " and prizn=@prizn ";
				}
				else
				{
					sql += " and kod is not null ";
				}
				sql += @" and cas_od is not null and cas_do is not null ";
			}
			sql += @" order by cas_od";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo), 
                new VelmeZoCisloPom(CisloPom), 
                new VelmeZoDatum("datum_od", datum_od), 
                new VelmeZoDatum("datum_do", datum_do), 
                new VelmeZo("prizn", DbType.String,prizn)
            };


            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (rdr.Read())
                {

                    DchCistyVykazTyp? typ=DchCistyVykazTyp.nespecifikovano;
                    DchCistyVykazTyp tmptyp;
                    if (Enum.TryParse(((string)GetNullOrData.GetString(rdr, 6)).SafeString(), out tmptyp))
                    {
                        typ = tmptyp;
                    }

                    ln.Add(new DchCistyVykazD4(OsCislo, CisloPom)
                    {
                        Kod = GetNullOrData.GetInt32(rdr, 0),
                        PracStr = ((string)GetNullOrData.GetString(rdr, 1)).SafeString(),
                        DenPrislSmeny = (DateTime)GetNullOrData.GetDateTime(rdr, 5),
                        Interval = new TimeRange(GetNullOrData.GetDateTimeFromString15(rdr, 2), GetNullOrData.GetDateTimeFromString15(rdr, 3)),
                        Prizn = (DchCistyVykazTyp)typ
                    });
                }
            }

            return ln;
        }

        /// <summary>
        /// The base direction moves rows from ZalTable back into ActiveTable, and
        /// DchCistyVykazZalD4 overrides this to move them the other way.
        /// </summary>
        public virtual void MoveRowsHere(int id_podniku, DateTime obdobi_od, DateTime obdobi_do)
        {
            _moveRows(ZalTable, ActiveTable, id_podniku, obdobi_od, obdobi_do);
        }

        public virtual void MoveRowsHere(int id_podniku, DateTime obdobi)
        {
            MoveRowsHere(id_podniku, obdobi, obdobi);
        }

        /// <summary>
        /// Both names are checked against the two constants, so only those can reach the SQL text
        /// built later. The steps run in a fixed order: an optional clearing of the target, the
        /// copy, then the delete from the source. Deletes go through a new instance of the class
        /// whose TableName matches the table. Any failure is rethrown as an Exception that names
        /// both tables and carries the original as its inner exception.
        /// </summary>
        protected void _moveRows(string source_table, string dest_table, int id_podniku, DateTime obdobi_od, DateTime obdobi_do, bool pred_zapisem_promazat_v_cili = false)
        {
            if (source_table != ActiveTable && source_table != ZalTable) throw new ArgumentException("Neplatný argument: source_table hodnota: " + source_table);
            if (dest_table != ActiveTable && dest_table != ZalTable) throw new ArgumentException("Neplatný argument: dest_table hodnota: " + dest_table);
            if (dest_table == source_table) throw new ArgumentException("Hodnota argumentu source_table se rovná hodnotě argumentu dest_table, hodnota: " + dest_table);

            try
            {
                if (pred_zapisem_promazat_v_cili)
                {
                    if (dest_table == DchCistyVykazD4.ActiveTable)
                    {
                        DchCistyVykazD4 dcv = new DchCistyVykazD4();
                        dcv.DeleteProPodnik(id_podniku, obdobi_od, obdobi_do);
                    }
                    else if (dest_table == DchCistyVykazD4.ZalTable)
                    {
                        DchCistyVykazZalD4 dchcvz = new DchCistyVykazZalD4();
                        dchcvz.DeleteProPodnik(id_podniku, obdobi_od, obdobi_do);
                    }
                }

                //Presuny zaznamu
                _insertFromSelectProPodnik(source_table, dest_table, id_podniku, obdobi_od, obdobi_do);

                //Mazani zaznamu v puvodni tabulce
                if (source_table == DchCistyVykazD4.ActiveTable)
                {
                    DchCistyVykazD4 dcv = new DchCistyVykazD4();
                    dcv.DeleteProPodnik(id_podniku, obdobi_od, obdobi_do);
                }
                else if (source_table == DchCistyVykazD4.ZalTable)
                {
                    DchCistyVykazZalD4 dchcvz = new DchCistyVykazZalD4();
                    dchcvz.DeleteProPodnik(id_podniku, obdobi_od, obdobi_do);
                }
            }
            catch (Exception ex)
            {

                throw new Exception("Při přemísťování záznamů z " + source_table + " do " + dest_table + " došlo k chybě", ex);
            }
        }

        /// <summary>
        /// select * relies on both tables having the same columns in the same order. The period
        /// range is inclusive and covers every employee of the company.
        /// </summary>
        private void _insertFromSelectProPodnik(string source_table, string dest_table, int id_podniku, DateTime obdobi_od, DateTime obdobi_do)
        {
            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoDatum("obdobi_od", obdobi_od));
            pars.Add(new VelmeZoDatum("obdobi_do", obdobi_do));
            int result = SqlPrikaz.ExecuteNonQuery(
                string.Format("insert into {0} select * from {1} B where B.obdobi between @obdobi_od and @obdobi_do and B.os_cislo in (select os_cislo from pracovnici where id_podniku={2}) ",
                dest_table, source_table, id_podniku), false, pars);
        }

        /// <summary>
        /// Deletes from this instance's TableName, so the class of the instance chooses the table.
        /// id_podniku is formatted into the text as a number, and the dates are bound as
        /// parameters.
        /// </summary>
        public void DeleteProPodnik(int id_podniku, DateTime obdobi_od, DateTime obdobi_do)
        {
            ParametryPrikazu pars = new ParametryPrikazu();

            pars.Add(new VelmeZoDatum("obdobi_od", obdobi_od));
            pars.Add(new VelmeZoDatum("obdobi_do", obdobi_do));

            int result = SqlPrikaz.ExecuteNonQuery(
                string.Format("delete from {0} where obdobi between @obdobi_od and @obdobi_do and os_cislo in(select B.os_cislo from pracovnici B where B.id_podniku={1})",

                TableName, id_podniku), false, pars);
        }

        public void DeleteProPodnik(int id_podniku, DateTime obdobi)
        {
            DeleteProPodnik(id_podniku, obdobi, obdobi);
        }

        /// <summary>
        /// Returns the stored hc values for this employee in the datum range that also appear among
        /// the hashes of cv, meaning rows whose content has not changed. When cv is empty, the hc
        /// filter is left out and every hash in the range is returned.
        /// </summary>
        public List<int> RetrieveNezmeneneHC(DateTime datOd, DateTime datDo, List<DchCistyVykazD4> cv, string table = "")
        {
            List<int> ln = new List<int>();
            if (string.IsNullOrEmpty(table)) table = ActiveTable;

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoOsCislo(OsCislo));
            pars.Add(new VelmeZoCisloPom(CisloPom));
            pars.Add(new VelmeZoDatum("dat_od", datOd));
            pars.Add(new VelmeZoDatum("dat_do", datDo));

            string sql = @"select hc from " + table + @" 
							where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @dat_od and @dat_do";
            if (cv.Count > 0)
            {
                sql += " and hc in(@hcs) ";
                pars.Add(new VelmeZoInt32("hcs", cv.Select(aa => aa.HC).ToList()));
            }

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (rdr.Read())
                {
                    ln.Add(GetNullOrData.GetInt32(rdr, 0, 0));
                }

            }



            return ln;
        }

        /// <summary>
        /// Deletes this employee's rows in the range whose hc is null or not in ln. For ln = [5, 7]
        /// the condition is "and (hc not in(5,7) or hc is null)". An empty ln adds no condition, so
        /// every row in the range is deleted. Given the result of RetrieveNezmeneneHC, this keeps
        /// only the rows that did not change.
        /// </summary>
        internal void DeleteNotExist(DateTime datOd, DateTime datDo, List<int> ln, string table = "")
        {
            if (string.IsNullOrEmpty(table)) table = ActiveTable;

            string hcs = string.Join(",", ln);
            string notin = string.Empty;
            if (!string.IsNullOrEmpty(hcs)) notin = $"hc not in({hcs}) or";

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoOsCislo(OsCislo));
            pars.Add(new VelmeZoCisloPom(CisloPom));
            pars.Add(new VelmeZoDatum("datOd", datOd));
            pars.Add(new VelmeZoDatum("datDo", datDo));


            string sql = @"delete from " + table + @" 
							where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @datOd and @datDo";
            if (!string.IsNullOrEmpty(notin)) sql += @" and ("+notin+" hc is null)";

            SqlPrikaz.ExecuteNonQuery(sql, DochazkaD4.ArchivujGenerovaneZaznamy, pars);




        }
    }
}
