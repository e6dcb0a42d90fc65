/*
 * Maps a table and column to a sequence name and works with that sequence on whichever database
 * Globals.DbPlatformaString names. Supported are SQL Server, Informix and Oracle, or over ODBC
 * either Informix or PostgreSQL as reported by DbPlatforma.GetPlatformaODBC. SequenceExists checks
 * the platform catalog and caches its answer per table and column in CacheInfo. NextVal runs it
 * first and then calls GetSequenceNextValue with the name it found, once per requested number.
 * SequenceExists and GetSequenceNextValue report query failures through their error strings and
 * BraneVio.WriteLine, while CurVal has no try and throws for unsupported platforms.
 */
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using System;

namespace AlriDor.Data
{
    public class Sequence
    {
        /// <summary>
        /// Název sekvence.
        /// </summary>
        /// <param name="as_tabName"></param>
        /// <param name="as_colName"></param>
        /// <returns></returns>
        public static string GetSequenceName(string as_tabName, string as_colName)
        {
            // Null and empty strings both raise ArgumentNullException; SequenceExists calls this
            // outside its try, so the exception reaches its caller.
            if (string.IsNullOrEmpty(as_tabName))
            {
                throw new ArgumentNullException(nameof(as_tabName));
            }

            if (string.IsNullOrEmpty(as_colName))
            {
                throw new ArgumentNullException(nameof(as_colName));
            }

            // Both parts are trimmed and lower-cased before joining, e.g. table ' Odmeny' and
            // column 'C_Dokladu' give 'seq_odmeny_c_dokladu', which is then passed through
            // Left(30).
            return ("seq_" + as_tabName.ToLower().Trim() + "_" + as_colName.ToLower().Trim()).Left(30);
        }

        /// <summary>
        /// Určení existence sekvence, zároveň vrátí název sekvence, pokud existuje.
        /// </summary>
        /// <param name="as_TabName"></param>
        /// <param name="as_ColName"></param>
        /// <param name="aSequenceName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool SequenceExists(string as_TabName, string as_ColName, out string aSequenceName, out string error)
        {
            // Stays 0 when the query fails, which makes the result false below.
            int vysledek = 0;
            string sqlPrikaz = "";
            error = "";

            // Computed before the cache lookup so the out name is filled on a cache hit too.
            aSequenceName = GetSequenceName(as_TabName, as_ColName);

            // The key uses the names as passed, not lower-cased, so 'Odmeny' and 'odmeny' are
            // cached separately; a cached false is returned just like a cached true, without
            // querying again.
            object overCache = CacheInfo.GetItemFromCache("SEQEXISTS_" + as_TabName + "_" + as_ColName);

            if (overCache != null)
            {
                return (bool)overCache;
            }

            try
            {
                // Compared as is here, whereas GetSequenceNextValue and CurVal upper-case the
                // platform string first.
                string dbPlatforma = Globals.DbPlatformaString;

                switch (dbPlatforma)
                {
                    case "SQLCLIENT":
                        // Each branch builds a COUNT(*) catalog query for the name, so any count
                        // above zero means the sequence exists.
                        sqlPrikaz = "SELECT COUNT(*) FROM sys.sequences WHERE name = '" + aSequenceName + "'";
                        break;
                    case "INFORMIX":
                        // In the Informix catalog a sequence is a systables row with tabtype 'Q'.
                        sqlPrikaz = "SELECT COUNT(*) FROM systables WHERE tabtype = 'Q' AND tabname = '" + aSequenceName + "'";
                        break;
                    case "ODBC":
                        // ODBC spojení lze použít pro Informix nebo Postgre SQL.
                        // Varianta, kterou používá Informix, s Postgre SQL nefunguje, proto se pro Postgre SQL použije view information_schema.sequences.
                        ODBC_PLATFORMA odbcPlatforma = DbPlatforma.GetPlatformaODBC();

                        // This throw is inside the try, so it ends as error text and a cached
                        // false, not as an exception to the caller.
                        if (odbcPlatforma == ODBC_PLATFORMA.NEURCENA_PLATFORMA)
                        {
                            throw (new Exception("Nelze určit ODBC platformu pro zjištění existence sekvence " + aSequenceName + ". " +
                                "Do web.configu v sekci appSettings prosím doplnit klíč: 'OdbcDbPlatforma' s hodnotou 'Informix' nebo 'PostgreSql'"));
                        }
                        else
                        {
                            if (odbcPlatforma == ODBC_PLATFORMA.POSTGRESQL)
                            {
                                sqlPrikaz = "SELECT COUNT(*) FROM information_schema.sequences WHERE sequence_name = '" + aSequenceName + "'";
                            }
                            else
                            {
                                if (odbcPlatforma == ODBC_PLATFORMA.INFORMIX)
                                {
                                    sqlPrikaz = "SELECT COUNT(*) FROM systables WHERE tabtype = 'Q' AND tabname = '" + aSequenceName + "'";
                                }
                            }
                        }
                        break;
                    case "ORACLECLIENT":
                        // Limited to sequences owned by the session's current schema, so a
                        // same-named sequence in another schema does not count.
                        sqlPrikaz = "SELECT COUNT(*) FROM all_sequences WHERE sequence_name = '" + aSequenceName + "' " +
                                    "AND sequence_owner = SYS_CONTEXT('USERENV','CURRENT_SCHEMA')";
                        break;
                    default:
                        // The false is cached, so later calls for the same pair return false
                        // straight from the cache, with an empty error and no log line.
                        CacheInfo.AddItemToCache("SEQEXISTS_" + as_TabName + "_" + as_ColName, false);
                        error = "Databázová platforma nepodporuje použití sekvencí.";
                        BraneVio.WriteLine("Chyba při zjišťování existence sekvence pro tabulku " + as_TabName + " a sloupec " + as_ColName + ": " + error);
                        return false;
                }

                vysledek = SqlPrikaz.ExecuteScalar<int>(sqlPrikaz);
            }
            catch (Exception ex)
            {
                // After the catch, execution continues below with vysledek still 0, so false is
                // cached again and returned.
                CacheInfo.AddItemToCache("SEQEXISTS_" + as_TabName + "_" + as_ColName, false);
                error = "Chyba při zjišťování existence sekvence pro tabulku " + as_TabName + " a sloupec " + as_ColName + ": " + ex.Message;
                BraneVio.WriteLine(error);
            }

            bool ret = (vysledek > 0);

            CacheInfo.AddItemToCache("SEQEXISTS_" + as_TabName + "_" + as_ColName, ret);

            return ret;
        }

        /// <summary>
        /// Určení existence sekvence.
        /// </summary>
        /// <param name="as_TabName"></param>
        /// <param name="as_ColName"></param>
        /// <returns></returns>
        public static bool SequenceExists(string as_TabName, string as_ColName)
        {
            // Drops the name and the error text; a false here can mean either a missing sequence
            // or a failed query.
            string aSequenceName;
            string error;

            return SequenceExists(as_TabName, as_ColName, out aSequenceName, out error);
        }

        /// <summary>
        /// Vrátí další hodnotu sekvence tabulky a sloupce.
        /// </summary>
        /// <param name="as_tabName"></param>
        /// <param name="as_colName"></param>
        /// <param name="seqName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static int GetSequenceNextValue(string as_tabName, string as_colName, string seqName, ref string error)
        {
            error = "";

            string sqlPrikaz = "";
            int vystup = 0;

            // A non-empty seqName overrides the derived name; NextVal passes the name returned by
            // SequenceExists.
            string aSequenceName = seqName;

            if (string.IsNullOrEmpty(aSequenceName))
            {
                aSequenceName = GetSequenceName(as_tabName, as_colName);
            }

            string dbPlatforma = Globals.DbPlatformaString.ToUpper();

            switch (dbPlatforma)
            {
                case "SQLCLIENT":
                    // Expects the sequence in the dbo schema.
                    sqlPrikaz = "SELECT NEXT VALUE FOR dbo." + aSequenceName;
                    break;
                case "INFORMIX":
                    // Selecting from the single systables row with tabid 1 yields exactly one
                    // NEXTVAL.
                    sqlPrikaz = "SELECT " + aSequenceName + ".NEXTVAL FROM systables WHERE tabid = 1";
                    break;
                case "ODBC":
                    // ODBC spojení lze použít pro Informix nebo Postgre SQL,
                    ODBC_PLATFORMA odbcPlatforma = DbPlatforma.GetPlatformaODBC();

                    if (odbcPlatforma == ODBC_PLATFORMA.NEURCENA_PLATFORMA)
                    {
                        // Unlike in SequenceExists, this throw is outside any try and reaches the
                        // caller.
                        throw (new Exception("Nelze určit ODBC platformu pro získání další hodnoty sekvence " + aSequenceName + ". " +
                            "Do web.configu v sekci appSettings prosím doplnit klíč: 'OdbcDbPlatforma' s hodnotou 'Informix' nebo 'PostgreSql'"));
                    }
                    else
                    {
                        if (odbcPlatforma == ODBC_PLATFORMA.POSTGRESQL)
                        {
                            sqlPrikaz = "SELECT nextval('" + aSequenceName + "')";
                        }
                        else
                        {
                            if (odbcPlatforma == ODBC_PLATFORMA.INFORMIX)
                            {
                                sqlPrikaz = "SELECT " + aSequenceName + ".NEXTVAL FROM systables WHERE tabid = 1";
                            }
                        }
                    }
                    break;
                case "ORACLECLIENT":
                    sqlPrikaz = "SELECT " + aSequenceName + ".NEXTVAL FROM dual";
                    break;
                default:
                    error = "Databázová platforma nepodporuje použití sekvencí.";
                    BraneVio.WriteLine(error);
                    // -1 marks an unsupported platform, while a failed query below returns 0; in
                    // both cases the error text is what callers should check.
                    return -1;
            }

            try
            {
                // On exception vystup stays 0 and error is set, which NextVal uses to stop its
                // loop.
                vystup = SqlPrikaz.ExecuteScalarInt32(sqlPrikaz, 0);
            }
            catch (Exception ex)
            {
                error = "Chyba při získání další hodnoty sekvence " + aSequenceName + ": " + ex.Message;
                BraneVio.WriteLine(error);
            }

            return vystup;
        }

        /// <summary>
        /// Vrátí další hodnotu sekvence tabulky a sloupce (při al_Nums > 1 sekvenci posune o al_Nums a vrátí první hodnotu).
        /// </summary>
        /// <param name="as_TabName"></param>
        /// <param name="as_ColName"></param>
        /// <param name="al_Nums"></param>
        /// <returns></returns>
        public static int NextVal(string as_TabName, string as_ColName, int al_Nums = 1)
        {
            // -1 is returned for empty names, a missing sequence, a failing first fetch or an
            // al_Nums below 1.
            int inext = -1;

            if (string.IsNullOrEmpty(as_TabName))
            {
                return inext;
            }
            // Lower-casing here keeps the SequenceExists cache key the same for callers using
            // different casing.
            as_TabName = as_TabName.Trim().ToLower();

            if (string.IsNullOrEmpty(as_ColName))
            {
                return inext;
            }
            as_ColName = as_ColName.Trim().ToLower();

            string error = "";
            string aSequenceName;

            if (SequenceExists(as_TabName, as_ColName, out aSequenceName, out error))
            {
                // Advances the sequence al_Nums times and returns only the first value, reserving
                // a block. For example, al_Nums 3 with a sequence last at 10 and step 1 gives
                // fetches of 11, 12 and 13, and NextVal returns 11.
                for (int i = 0; i < al_Nums; i++)
                {
                    int icur = GetSequenceNextValue(as_TabName, as_ColName, aSequenceName, ref error);

                    // A failure on the first fetch leaves inext at -1; a failure later keeps the
                    // first value, but fewer than al_Nums numbers were consumed.
                    if (!string.IsNullOrEmpty(error))
                    {
                        break;
                    }

                    if (i == 0)
                    {
                        inext = icur;
                    }
                }
            }

            return inext;
        }

        /// <summary>
        /// Aktuální hodnota sekvence.
        /// </summary>
        /// <param name="as_TabName"></param>
        /// <param name="as_ColName"></param>
        /// <returns></returns>
        public static int CurVal(string as_TabName, string as_ColName)
        {
            // Unlike NextVal, this does not check that the sequence exists, and an unsupported
            // platform throws instead of returning -1.
            string sqlPrikaz = "";

            if (string.IsNullOrEmpty(as_TabName))
            {
                return -1;
            }
            as_TabName = as_TabName.Trim().ToLower();

            if (string.IsNullOrEmpty(as_ColName))
            {
                return -1;
            }
            as_ColName = as_ColName.Trim().ToLower();

            string aSequenceName = GetSequenceName(as_TabName, as_ColName);

            string dbPlatforma = Globals.DbPlatformaString.ToUpper();

            switch (dbPlatforma)
            {
                case "SQLCLIENT":
                    // SQL Server reads current_value from the catalog, so no earlier NEXT VALUE is
                    // needed; on Oracle and PostgreSQL, CURRVAL and currval require a NEXTVAL
                    // earlier in the same session.
                    sqlPrikaz = "SELECT current_value FROM sys.sequences WHERE name = '" + aSequenceName + "' AND SCHEMA_NAME(schema_id) = 'dbo'";
                    break;
                case "INFORMIX":
                    sqlPrikaz = "SELECT " + aSequenceName + ".CURRVAL FROM systables WHERE tabid = 1";
                    break;
                case "ODBC":
                    // ODBC spojení lze použít pro Informix nebo Postgre SQL,
                    ODBC_PLATFORMA odbcPlatforma = DbPlatforma.GetPlatformaODBC();

                    if (odbcPlatforma == ODBC_PLATFORMA.NEURCENA_PLATFORMA)
                    {
                        throw (new Exception("Nelze určit ODBC platformu pro získání další hodnoty sekvence " + aSequenceName + ". " +
                            "Do web.configu v sekci appSettings prosím doplnit klíč: 'OdbcDbPlatforma' s hodnotou 'Informix' nebo 'PostgreSql'"));
                    }
                    else
                    {
                        if (odbcPlatforma == ODBC_PLATFORMA.POSTGRESQL)
                        {
                            sqlPrikaz = "SELECT currval('" + aSequenceName + "')";
                        }
                        else
                        {
                            if (odbcPlatforma == ODBC_PLATFORMA.INFORMIX)
                            {
                                sqlPrikaz = "SELECT " + aSequenceName + ".CURRVAL FROM systables WHERE tabid = 1";
                            }
                        }
                    }
                    break;
                case "ORACLECLIENT":
                    sqlPrikaz = "SELECT " + aSequenceName + ".CURRVAL AS current_value FROM dual";
                    break;
                default:
                    throw (new Exception("Databázová platforma nepodporuje použití sekvencí."));
            }

            // No try here, so a failure of this call reaches the caller.
            return SqlPrikaz.ExecuteScalarInt32(sqlPrikaz, 0);
        }
    }
}
