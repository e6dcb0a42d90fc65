/*
 * Stores time-stamped records for a person (os_cislo, cislo_pom) with a code, two parameters, a
 * Dochazka value and optional coordinates, and moves them between an active table and an archive
 * table. HrPruchody works on the active table. HrPruchodyZal overrides TableName so the inherited
 * DeleteProPodnik targets the archive, refuses single-row insert and delete, and reverses the
 * direction of MoveRowsHere. A move first copies the matching rows with an insert-select, then
 * deletes them from the source table. Rows match when datum_cas lies in the inclusive range and
 * os_cislo belongs to a worker of the given company.
 */
using System;


using AlriDor.Data;
using AlriDor.Funkce;
using static AlriDor.Dochazka.Dch_Casy;
using static AlriDor.ZakSpec.DochImportPruchodu.DochImportPruchodu;

namespace AlriDor.ZakSpec.DochImportPruchodu
{

    public class HrPruchody
    {

        public const string ActiveTable = "hr_pruchody";
        public const string ZalTable = "hr_pruchody_z";

        /// <summary>
        /// Virtual so that the SQL in DeleteProPodnik uses the table of the runtime type; here it
        /// is the active table.
        /// </summary>
        public virtual string TableName
        {
            get
            {
                return ActiveTable;
            }
        }

        #region DB-Properties

        public int Id { get; set; }
        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
        public DateTime DatumCas { get; set; }
        public string TypPruchodu { get; set; }
        public int DchKod { get; set; }
        public string Par1 { get; set; }
        public string Par2 { get; set; }
        public DochazkaNameOrUloha Dochazka { set; get; }
        public DateTime DatumCasZapisu { get; set; }
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public string ExtTerminal { get; set; }


        #endregion DB-Properties

        /// <summary>
        /// Operace is fixed to "a". Dochazka must be set, since ToString is called on it directly.
        /// </summary>
        public Str_Dch_Casy ConvertToStrDchCasy()
        {
            return new Str_Dch_Casy()
            {
                Os_cislo = OsCislo,
                Cislo_pom = CisloPom,
                Kod = DchKod,
                Cas = DatumCas,
                Operace = "a",
                C_pole2 = Dochazka.ToString()
            };

        }

        #region Info Static Methods

        public override string ToString()
        {

            return string.Format("Os_cislo={0}, Cislo_pom={1}, Typ_pruchodu={2} Dch_kod={3}, par1={4}, par2={5},  Cas={6} ", OsCislo, CisloPom, TypPruchodu, DchKod, Par1 ?? "", Par2 ?? "", DatumCas);
        }

        #endregion Info Static Methods

        #region Base Methodss

        /// <summary>
        /// The id column is not a parameter: the {0} slot, the table name and "id" are handed to
        /// SqlPrikaz.InsertWithSerial, and its result is returned. Both timestamps are stored as
        /// strings via DateTimeToString17. datum_cas_zapisu takes DateTime.Now, not the
        /// DatumCasZapisu property.
        /// </summary>
        public virtual int DbInsert()
        {
            string sql = @"insert into hr_pruchody (id, os_cislo, cislo_pom, datum_cas, typ_pruchodu, dch_kod, par1, par2, dochazka, datum_cas_zapisu, longitude, latitude, ext_terminal) " +
                        " values({0}, @os_cislo, @cislo_pom, @datum_cas, @typ_pruchodu, @dch_kod, @par1, @par2, @dochazka, @datum_cas_zapisu, @longitude, @latitude, @ext_terminal)";

            ParametryPrikazu kspars = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, OsCislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, CisloPom),
                new VelmeZo("datum_cas", System.Data.DbType.String, F_DateTime.DateTimeToString17(DatumCas)),
                new VelmeZo("typ_pruchodu", System.Data.DbType.String, TypPruchodu),
                new VelmeZo("dch_kod", System.Data.DbType.Int32, DchKod),
                new VelmeZo("par1", System.Data.DbType.String, Par1),
                new VelmeZo("par2", System.Data.DbType.String, Par2),
                new VelmeZo("dochazka", System.Data.DbType.String, Dochazka.ToString()),
                new VelmeZo("datum_cas_zapisu", System.Data.DbType.String, F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZo("longitude", System.Data.DbType.String, Longitude),
                new VelmeZo("latitude", System.Data.DbType.String, Latitude),
                new VelmeZo("ext_terminal", System.Data.DbType.String, ExtTerminal)
            };
            int i;
            i = SqlPrikaz.InsertWithSerial(sql, ActiveTable, "id", false, kspars);
            return i;
        }

        /// <summary>
        /// The table name is written literally in the SQL, so this overload deletes from the active
        /// table; the archive subclass overrides it to throw instead.
        /// </summary>
        public virtual void Delete(int id)
        {
            ParametryPrikazu kspars = new ParametryPrikazu()
            {
                new VelmeZoInt32("id",id)
            };

            SqlPrikaz.ExecuteNonQuery($"delete from hr_pruchody where id=@id", true, kspars);
        }

        #endregion Base Methodss

        #region Data Methods

        /// <summary>
        /// On the active table this pulls the matching rows back out of the archive.
        /// </summary>
        public virtual void MoveRowsHere(int id_podniku, DateTime cas_od, DateTime cas_do)
        {
            _moveRows(ZalTable, ActiveTable, id_podniku, cas_od, cas_do);
        }

        /// <summary>
        /// HrPruchodyZal does not override this overload, so it throws for both classes.
        /// </summary>
        public virtual void MoveRowsHere(int id_podniku, DateTime obdobi)
        {
            throw new InvalidOperationException("Nelze přesouvat záznamy z hr_pruchody_z do hr_pruchody");
        }

        /// <summary>
        /// Both names are checked against the two constants and must differ, because they are
        /// interpolated straight into SQL text.
        /// </summary>
        protected void _moveRows(string source_table, string dest_table, int id_podniku, DateTime cas_od, DateTime cas_do)
        {
            if (source_table != ActiveTable && source_table != ZalTable)
            {
                throw new ArgumentException("Neplatný argument: source_table hodnota: " + source_table);
            }

            if (dest_table != ActiveTable && dest_table != ZalTable)
            {
                throw new ArgumentException("Neplatný argument: dest_table hodnota: " + dest_table);
            }

            if (dest_table == source_table)
                throw new ArgumentException("Hodnota argumentu source_table se rovná hodnotě argumentu dest_table, hodnota: " + dest_table);

            try
            {
                _insertFromSelectProPodnik(source_table, dest_table, id_podniku, cas_od, cas_do);

                // A fresh instance of the source table's class is used so its TableName, rather
                // than this instance's, decides which table the delete hits.
                if (source_table == ActiveTable)
                {
                    new HrPruchody().DeleteProPodnik(id_podniku, cas_od, cas_do);
                }
                else if (source_table == ZalTable)
                {
                    new HrPruchodyZal().DeleteProPodnik(id_podniku, cas_od, cas_do);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the delete after the copy already ran, surfaces as
                // this exception with the original as InnerException.
                throw new Exception("Při přemísťování záznamů z " + source_table + " do " + dest_table + " došlo k chybě", ex);
            }
        }

        /// <summary>
        /// BETWEEN includes both ends. For example, with cas_od = 1 Jan 00:00 and cas_do = 31 Jan
        /// 23:59:59, a row stamped exactly at 31 Jan 23:59:59 is deleted. id_podniku is formatted
        /// into the SQL as an integer.
        /// </summary>
        public void DeleteProPodnik(int id_podniku, DateTime cas_od, DateTime cas_do)
        {
            ParametryPrikazu kspars = new ParametryPrikazu()
            {
                new VelmeZoDatum("cas_od", cas_od),
                new VelmeZoDatum("cas_do", cas_do)

            };

            SqlPrikaz.ExecuteNonQuery($"delete from {TableName} where datum_cas between @cas_od and @cas_do and os_cislo in(select B.os_cislo from pracovnici B where B.id_podniku={id_podniku})", false, kspars);
        }

        private void _insertFromSelectProPodnik(string source_table, string dest_table, int id_podniku, DateTime cas_od, DateTime cas_do)
        {
            ParametryPrikazu kspars = new ParametryPrikazu()
            {
                new VelmeZoDatum("cas_od", cas_od),
                new VelmeZoDatum("cas_do", cas_do)
            };

            // select * relies on both tables having the same columns in the same order.
            SqlPrikaz.ExecuteNonQuery($"insert into {dest_table} select * from {source_table} B where B.datum_cas between @cas_od and @cas_do and B.os_cislo in (select os_cislo from pracovnici where id_podniku={id_podniku}) ", false, kspars);
        }

        #endregion Data Methods

    }

    /// <summary>
    /// Works on the archive table: rows arrive only through MoveRowsHere, and single-row changes
    /// are blocked.
    /// </summary>
    public class HrPruchodyZal : HrPruchody
    {
        public override string TableName
        {
            get
            {
                return ZalTable;
            }
        }

        public override int DbInsert()
        {
            throw new InvalidOperationException("Nad tabulkou " + TableName + " nelze provádět Insert");
        }

        public override void Delete(int id)
        {
            throw new InvalidOperationException("Nad tabulkou " + TableName + " nelze provádět Delete");
        }


        /// <summary>
        /// Moves rows from the active table into the archive. The copy and the delete use the same
        /// company and range, so the deleted rows are the ones just copied.
        /// </summary>
        public override void MoveRowsHere(int id_podniku, DateTime cas_od, DateTime cas_do)
        {
            _moveRows(ActiveTable, ZalTable, id_podniku, cas_od, cas_do);
        }

    }
}
