/*
 * Reads and writes signed minute amounts in the prtl_prescasy table for one worker, identified by
 * os_cislo and cislo_pom. The numeric co column separates the record kinds: the Prescasy methods
 * use co 1, the OdprSv methods use co 3, and the Narizene methods use co 4 and 5. The public
 * insert and update overloads turn a sign, hours, minutes and optional days into one signed minute
 * count. They then hand it to _insertPrikaz, _updatePrikaz or InsertOdprSv, which run
 * parameterized SQL through Data.SqlPrikaz. The select methods go through Retrieve, which splits
 * each stored count back into display columns, and the summing helpers add up its minuty_celk
 * column.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Stateless static class; every method opens its own command through Data.SqlPrikaz, so calls
    /// need no particular order. The DataObject attributes let designer-bound data sources find the
    /// select, insert and update methods.
    /// </summary>
    [Author("AB", "2010-01-26")]
    [DataObject()]
    public class Prtl_prescasy
    {
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, int delka, string prac_str, DateTime datum, DateTime obdobi, int? davka)
        {
            // A zero length produces no row at all. Callers can pass an unchanged form value
            // without creating empty records.
            if (delka != 0)
            {
                _insertPrikaz(os_cislo, cislo_pom, datum, delka, prac_str, obdobi, 1,davka);
            }
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, int delka, string prac_str, DateTime datum, DateTime obdobi, int? davka, int co)
        {
            // Same zero skip as the overload above, but the caller chooses the record kind through
            // co instead of the fixed 1.
            if (delka != 0)
            {
                _insertPrikaz(os_cislo, cislo_pom, datum, delka, prac_str, obdobi, co,davka);
            }
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, int delka, string prac_str, DateTime datum, DateTime obdobi)
        {
            // Forwards with a null batch number, so the davka parameter is written as null.
            InsertPrescasy(os_cislo, cislo_pom, delka, prac_str, datum, obdobi, null);
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, int delka, string prac_str, DateTime datum, DateTime obdobi, int co)
        {
            // Forwards with a null batch and the caller's co; zero lengths are still skipped by
            // the target overload.
            InsertPrescasy(os_cislo, cislo_pom, delka, prac_str, datum, obdobi, null, co);
        }


        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, DateTime datum, string prac_str, string znamenko, DateTime cas, DateTime obdobi)
        {

            // Only the hour and minute of cas are used; its date part is ignored.
            int hodiny = cas.Hour;
            int minuty = cas.Minute;
            int delka = (hodiny * 60) + minuty;
            // Any sign string other than "-" counts as positive. Unlike the overloads above, a
            // zero result is still inserted.
            if (znamenko == "-")
            {
                delka *= -1;
            }
            _insertPrikaz(os_cislo, cislo_pom, datum, delka, prac_str, obdobi, 1,null);
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void InsertPrescasy(Decimal os_cislo, short cislo_pom, DateTime datum, string znamenko, string prac_str, DateTime cas, decimal dny, DateTime obdobi)
        {
            int hodiny = cas.Hour;
            int minuty = cas.Minute;
            int delka = (hodiny * 60) + minuty;
            // Days may be fractional: 0.5 days adds 720 minutes. Convert.ToInt32 rounds any
            // fractional minute to the nearest even integer.
            if (dny != 0)
            {
                delka += Convert.ToInt32((decimal)dny * 24 * 60);
            }
            // The sign is applied after the days are added, so it covers the whole amount. For
            // example, 02:30 with 1 day and "-" gives 150 + 1440 = 1590, stored as -1590.
            if (znamenko == "-")
            {
                delka *= -1;
            }
            _insertPrikaz(os_cislo, cislo_pom, datum, delka, prac_str, obdobi, 1,null);
        }

        /// <summary>
        /// Single insert path for all the public InsertPrescasy overloads. The {0} slot in the id
        /// position is left for InsertWithSerial, which is told the table and key column, so that
        /// the new id can be produced there.
        /// </summary>
        private static void _insertPrikaz(Decimal os_cislo, short cislo_pom, DateTime datum, int delka, string prac_str, DateTime obdobi, int co, int? davka)
        {
            string qry = "insert into prtl_prescasy (id,os_cislo, cislo_pom, delka, prac_str, datum, obdobi, co, davka) " +
                          "values ({0},@os_cislo, @cislo_pom, @delka, @prac_str, @datum, @obdobi, @co, @davka)";
            // The named parameters match the @ placeholders in qry by name. davka may be null,
            // which leaves that column empty.
            ParametryPrikazu pp = new ParametryPrikazu
                                    {     new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZo("delka", DbType.Int32, delka)
                                        , new VelmeZoDatum(datum)
                                        , new VelmeZoPracStr(prac_str)
                                        , new VelmeZoDatum("obdobi", obdobi)
                                        , new VelmeZo("co", DbType.Int32, co)
                                        , new VelmeZo("davka", DbType.Int32, davka)
                                    };
            Data.SqlPrikaz.InsertWithSerial(qry, "prtl_prescasy", "id", true, pp);
        }


        #region MetodyUpdate

        /// <summary>
        /// Edits a co 1 row in place. The original_ parameters identify the row and are not
        /// changed.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdatePrescasy(DateTime datum, string znamenko, string prac_str, int? dny, DateTime cas, Decimal original_os_cislo, short original_cislo_pom, long original_id)
        {
            int hodiny = cas.Hour;
            int minuty = cas.Minute;
            int delka = (hodiny * 60) + minuty;
            // The day count is made positive first, so only znamenko decides the sign. For
            // example, dny -2 with 01:00 and "+" gives 60 + 2880 = 2940.
            if (dny != null)
            {
                dny = Math.Abs(Convert.ToInt32(dny));
                delka += Convert.ToInt32(dny) * 24 * 60;
            }
            if (znamenko == "-")
            {
                delka *= -1;
            }
            // The long id is narrowed to int to match the Int32 id parameter used by
            // _updatePrikaz.
            _updatePrikaz(original_os_cislo, original_cislo_pom, datum, delka, prac_str, (int)original_id, 1);
        }

        /// <summary>
        /// Same conversion as UpdatePrescasy, but it targets co 3 rows. Note that the order of the
        /// prac_str and znamenko parameters is swapped relative to that method.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateOdprSv(DateTime datum, string prac_str, string znamenko, int? dny, DateTime cas, Decimal original_os_cislo, short original_cislo_pom, long original_id)
        {
            int hodiny = cas.Hour;
            int minuty = cas.Minute;
            int delka = (hodiny * 60) + minuty;
            if (dny != null)
            {
                dny = Math.Abs(Convert.ToInt32(dny));
                delka += Convert.ToInt32(dny) * 24 * 60;
            }
            if (znamenko == "-")
            {
                delka *= -1;
            }
            // Passing co 3 means this call can only change rows of that kind; an id that belongs
            // to another kind updates nothing.
            _updatePrikaz(original_os_cislo, original_cislo_pom, datum, delka, prac_str, (int)original_id, 3);
        }

        /// <summary>
        /// Only datum, prac_str and delka change. os_cislo, cislo_pom and co stay fixed because all
        /// of them are part of the WHERE clause together with id.
        /// </summary>
        private static void _updatePrikaz(Decimal os_cislo, short cislo_pom, DateTime datum, int delka, string prac_str, int id, int co)
        {
            string qry = "update prtl_prescasy set " +
                         " datum=@datum, prac_str=@prac_str, delka=@delka where os_cislo=@os_cislo and " +
                         "cislo_pom=@cislo_pom and id=@id and co=@co";

            ParametryPrikazu pp = new ParametryPrikazu
                                    {  
                                          new VelmeZoDatum(datum)
                                        , new VelmeZoPracStr(prac_str)
                                        , new VelmeZo("delka", DbType.Int32, delka)
                                        , new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZo("id", DbType.Int32, id)
                                        , new VelmeZo("co", DbType.Int32, co)
                                    };
            Data.SqlPrikaz.ExecuteNonQuery(qry, true, pp);
        }
        #endregion
        #region MetodyDelete

        /// <summary>
        /// Deletes one row by id, but only if it also matches the worker, the employment relation
        /// and the kind co. Otherwise nothing is removed.
        /// </summary>
        private static void _deletePrikaz(Decimal os_cislo, short cislo_pom, int id, int co)
        {
            string qry = "delete from prtl_prescasy  where " +
                            "os_cislo=@os_cislo and cislo_pom=@cislo_pom and co=@co and id=@id";
            ParametryPrikazu pp = new ParametryPrikazu
                                    {
                                          new VelmeZo("id", DbType.Int32, id)
                                        , new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZo("co", DbType.Int32, co)
                                    };
            Data.SqlPrikaz.ExecuteNonQuery(qry, true, pp);
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void DeletePrescasy(decimal original_os_cislo, short original_cislo_pom, long original_id)
        {
            // Removes a single co 1 record chosen by its id.
            _deletePrikaz(original_os_cislo, original_cislo_pom, (int)original_id, 1);
        }

        /// <summary>
        /// Clears all co 4 and 5 records of the worker on one datum, whatever their period.
        /// </summary>
        public static void DbDeleteNarizenyPrescasVeDni(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            ParametryPrikazu pp = new ParametryPrikazu
                                    {     new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZoDatum(datum)
                                    };

            // The co list is written into the SQL literally, so only these two kinds are deleted.
            Data.SqlPrikaz.ExecuteNonQuery("delete from prtl_prescasy where os_cislo=@os_cislo and cislo_pom=@cislo_pom  and datum=@datum and co in(4,5)", true, pp);
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void DeleteOdprSv(decimal original_os_cislo, short original_cislo_pom, long original_id)
        {
            // Removes a single co 3 record chosen by its id.
            _deletePrikaz(original_os_cislo, original_cislo_pom, (int)original_id, 3);
        }

        /// <summary>
        /// This overload removes every co 3 record of the worker in the given period, not just one
        /// row.
        /// </summary>
        public static void DeleteOdprSv(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            ParametryPrikazu pp = new ParametryPrikazu
                                    {     new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZoDatum("obdobi", obdobi)
                                    };

            Data.SqlPrikaz.ExecuteNonQuery("delete from prtl_prescasy where obdobi=@obdobi and os_cislo=@os_cislo and cislo_pom=@cislo_pom and co=3", true, pp);
        }
        #endregion
        #region MetodySelect
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable RetrievePrescasy(DateTime obdobi)
        {
            // Uses the worker and employment relation currently held in Globals.OsCisloPomer.
            return RetrievePrescasy(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, obdobi);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable RetrieveNarizenePrescasy(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Returns co 4 and 5 rows together for the given period.
            return Retrieve(os_cislo, cislo_pom, obdobi, "4,5", true);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable RetrieveOdprSv(DateTime obdobi)
        {
            // Co 3 rows for the worker currently held in Globals.OsCisloPomer.
            return RetrieveOdprSv(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, obdobi);
        }

        /// <summary>
        /// co is inserted into the SQL IN list as text, so it must be a comma-separated list of
        /// numbers; the callers pass fixed literals such as "1" or "4,5". The result is one row per
        /// stored record, with the signed minute total in minuty_celk and display parts in the
        /// other columns.
        /// </summary>
        private static DataTable Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi, string co, bool rozsahObdobi = false)
        {
            DataTable resultTable = new DataTable();
            // The index comments record each column's position; the reader columns below are read
            // by their own indexes, not these.
            resultTable.Columns.Add("id", typeof(long));//0
            resultTable.Columns.Add("os_cislo", typeof(decimal));// 1
            resultTable.Columns.Add("cislo_pom", typeof(short));//2 
            resultTable.Columns.Add("delka", typeof(decimal));//3
            resultTable.Columns.Add("minuty", typeof(int));//4
            resultTable.Columns.Add("minuty_celk", typeof(int));//5
            resultTable.Columns.Add("cas", typeof(DateTime));//6
            resultTable.Columns.Add("dny", typeof(int));//7
            resultTable.Columns.Add("datum", typeof(DateTime));//8 
            resultTable.Columns.Add("obdobi", typeof(DateTime));//9 
            resultTable.Columns.Add("jmeno", typeof(string));//10
            resultTable.Columns.Add("znamenko", typeof(string));// 11
            resultTable.Columns.Add("prac_str", typeof(string));// 12
            resultTable.Columns.Add("co", typeof(short));// 13
            
            // The inner join with pracovnici supplies the surname and first name. A record whose
            // os_cislo has no worker row is therefore left out of the result.
            string qry = @"
                SELECT prtl_prescasy.delka, prtl_prescasy.datum, prijmeni, jmeno, id, prtl_prescasy.prac_str, prtl_prescasy.obdobi, prtl_prescasy.co
                FROM prtl_prescasy " + Data.DbPlatforma.NoLockUse + ", pracovnici " + Data.DbPlatforma.NoLockUse + @" 
                WHERE prtl_prescasy.os_cislo=@os_cislo AND cislo_pom=@cislo_pom
                    AND prtl_prescasy.os_cislo=pracovnici.os_cislo 
                    AND prtl_prescasy.co IN (" + co + @")";


            ParametryPrikazu pp = new ParametryPrikazu
                                    {   new VelmeZoOsCislo(os_cislo)
                                        ,new VelmeZoCisloPom(cislo_pom)
                                        ,new VelmeZoDatum("obdobi", obdobi)
                                    };
            // The period filter is always applied, so each call returns a single obdobi.
            qry += " AND prtl_prescasy.obdobi=@obdobi";
                IDataReader myReader = null;
            try
            {
                myReader = Data.SqlPrikaz.ExecuteReader(qry,pp);
                while (myReader.Read())
                {
                    // The sign is stored separately as "+" or "-" so that the time parts shown can
                    // stay positive.
                    string prs_cislo = "+";
                    int pu_minuty;
                    // A database null is read as 0, which gives a row with sign "+" and zero
                    // amounts.
                    int delka = Convert.ToInt32(Decimal.Round(Data.GetNullOrData.GetInt32(myReader, 0, 0), 0));
                    if (delka < 0)
                    {
                        prs_cislo = "-";
                    }
                    // The first out value is then handled as hours: it is split into days at 24
                    // and used as the hour of cas. The second out value is used as the minute of
                    // cas.
                    Funkce.Cas_na_min.GetCas(delka, out pu_minuty, out int pu_minuty_celk);
                    pu_minuty = Math.Abs(pu_minuty);
                    DataRow newRow = resultTable.Rows.Add();
                    newRow["os_cislo"] = os_cislo;
                    newRow["cislo_pom"] = cislo_pom;
                    // delka receives the hour count before the day split, and minuty_celk keeps
                    // the raw signed minutes that the summing helpers add up.
                    newRow["delka"] = pu_minuty;
                    newRow["minuty"] = pu_minuty_celk;
                    newRow["minuty_celk"] = delka;
                    int? pu_dny = null;
                    // Hours of 24 or more become whole days plus a remainder. For example, 26
                    // gives dny 1 and hour 2 in cas. Below 24, dny stays DBNull.
                    if (Math.Abs(pu_minuty) >= 24)
                    {
                        pu_dny = pu_minuty / 24;
                        pu_minuty = pu_minuty % 24;
                    }
                    // cas carries today's date only as a container for the hour and minute; its
                    // date part has no meaning.
                    newRow["cas"] = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Math.Abs(pu_minuty), pu_minuty_celk, 0);
                    if (pu_dny != null)
                    {
                        newRow["dny"] = Math.Abs(pu_dny.Value);
                    }
                    newRow["datum"] = Data.GetNullOrData.GetDateTime(myReader, 1);
                    // The full name is the surname, a space, then the first name.
                    newRow["jmeno"] = Data.GetNullOrData.GetString(myReader, 2) + " " + Data.GetNullOrData.GetString(myReader, 3);
                    newRow["id"] = Data.GetNullOrData.GetInt32(myReader, 4);
                    newRow["znamenko"] = prs_cislo;
                    newRow["prac_str"] = Data.GetNullOrData.GetString(myReader, 5, true);
                    newRow["obdobi"] = Data.GetNullOrData.GetDateTime(myReader, 6);
                    newRow["co"] = Data.GetNullOrData.GetInt16(myReader, 7);
                }
            }
            finally
            {
                // Runs even when the read fails, so the reader is closed and disposed on every
                // path.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader.Dispose();
                }
            }
            return resultTable;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable RetrievePrescasy(decimal os_cislo, short cislo_pom, DateTime obdobi, bool konsolidace = false)
        {
            // Reads only co 1 rows.
            DataTable dt= Retrieve(os_cislo, cislo_pom, obdobi, "1");
            if (konsolidace)
            {
                // The table is passed by ref, so the helper may hand back a different table that
                // is merged on minuty_celk.
                DochazkaFunkce.KonsolidujKladneZaporne(ref dt, "minuty_celk");
            }
            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable RetrieveOdprSv(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Reads only co 3 rows for the given period.
            return Retrieve(os_cislo, cislo_pom, obdobi, "3");
            
        }

        #endregion


        /// <summary>
        /// Adds up the signed minuty_celk of all co 1 rows in the period. For example, +120 and -30
        /// give 90. With no rows the result is 0.
        /// </summary>
        public static Decimal GetSumaPresc(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            Decimal suma = 0;
            DataTable dt = Prtl_prescasy.RetrievePrescasy(os_cislo, cislo_pom, obdobi);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                if (dr["minuty_celk"] != DBNull.Value)
                {
                    suma += Convert.ToDecimal(dr["minuty_celk"]);
                }
            }
            return suma;
        }

        /// <summary>
        /// Like GetSumaPresc, but a row counts only if PlanovaciKalendar reports its datum as a
        /// holiday, with weekend holidays included.
        /// </summary>
        public static Decimal GetSumaPrescVeSvatek(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            Decimal suma = 0;
            DataTable dt = Prtl_prescasy.RetrievePrescasy(os_cislo, cislo_pom, obdobi);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                DateTime den = Convert.ToDateTime(dr["datum"]);
                // A calendar is built for each row from that row's own date.
                PlanovaciKalendar kalendar = new PlanovaciKalendar(den);
                if ((kalendar.JeSvatekVcetneVikendoveho(den)) && (dr["minuty_celk"] != DBNull.Value))
                {
                    suma += Convert.ToDecimal(dr["minuty_celk"]);
                }
            }
            return suma;
        }


        /// <summary>
        /// metoda vrací rozdíl aktuálního odpracováno a normy za aktuální měsíc do zadaného data
        /// </summary>
        public static int RozdilKeDni(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            // The range starts on the first day of datum's month. For example, the 17th gives the
            // 1st through the 17th of the same month.
            DateTime odkdy = new DateTime(datum.Year, datum.Month, 1);

          TDataSet _resultDataSet = new TDataSet();
            TDataTable dt = Dochazka.GetSumaci(odkdy, datum, os_cislo, cislo_pom, false, ref _resultDataSet);
            int odprac_nem_a_pres = 0;
            // Only the rozdil column of the summary rows is used; null values are skipped and the
            // rest are added as whole numbers.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["rozdil"] != DBNull.Value)
                {
                    int odprac_nem = Convert.ToInt32(dt.Rows[i]["rozdil"]);
                    odprac_nem_a_pres = odprac_nem_a_pres + odprac_nem;
                }
            }
            return odprac_nem_a_pres;
        }

        /// <summary>
        /// Bulk delete of one kind co for a whole period of the worker; the period value is bound
        /// as obdobi.
        /// </summary>
        private static void Delete(Decimal os_cislo, short cislo_pom, DateTime nasl_obdobi, int co)
        {
            ParametryPrikazu pp = new ParametryPrikazu
                                    {   new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZoDatum("obdobi", nasl_obdobi)
                                        , new VelmeZo("co", DbType.Int32, co)
                                    };
            Data.SqlPrikaz.ExecuteNonQuery("delete from prtl_prescasy  " +
                                           "where os_cislo=@os_cislo and cislo_pom=@cislo_pom and " +
                                           "obdobi=@obdobi and co=@co", true, pp);
        }

        public static void DeletePrescasy(Decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Removes all co 1 records of the period.
            Delete(os_cislo, cislo_pom, obdobi, 1);
        }

        public static void InsertOdprSv(Decimal os_cislo, short cislo_pom, DateTime datum, string prac_str, string znamenko, DateTime cas, decimal dny, DateTime obdobi)
        {

            int hodiny = cas.Hour;
            int minuty = cas.Minute;
            int delka = (hodiny * 60) + minuty;
            // Converts the inputs exactly as the eight-argument InsertPrescasy does, including
            // fractional days and the sign applied last.
            if (dny != 0)
            {
                delka += Convert.ToInt32((decimal)dny * 24 * 60);
            }
            if (znamenko == "-")
            {
                delka *= -1;
            }
            // A zero result is still passed on and inserted.
            InsertOdprSv(os_cislo, cislo_pom, datum, prac_str, delka, obdobi);
        }

        /// <summary>
        /// Writes a co 3 row with the kind fixed in the SQL text and no davka column. Unlike the
        /// InsertPrescasy overloads, a zero length is not skipped.
        /// </summary>
        public static void InsertOdprSv(Decimal os_cislo, short cislo_pom, DateTime datum, string prac_str, int delka, DateTime obdobi)
        {
            string qry = "insert into prtl_prescasy (id,os_cislo, cislo_pom, delka, datum, prac_str, obdobi, co) " +
                          "values ({0},@os_cislo, @cislo_pom, @delka, @datum, @prac_str, @obdobi, 3)";

            ParametryPrikazu pp = new ParametryPrikazu
                                    {   new VelmeZoOsCislo(os_cislo)
                                        , new VelmeZoCisloPom(cislo_pom)
                                        , new VelmeZo("delka", DbType.Int32, delka)
                                        , new VelmeZoDatum(datum)
                                        , new VelmeZoPracStr(prac_str)
                                        , new VelmeZoDatum("obdobi", obdobi)
                                    };
            // As in _insertPrikaz, InsertWithSerial is given the table and the id column for the
            // {0} slot.
            Data.SqlPrikaz.InsertWithSerial(qry, "prtl_prescasy", "id", true, pp);
        }
    }
}
