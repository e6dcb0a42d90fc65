/*
 * Parses an SQL statement typed by the user so that table and column names can be offered at a
 * caret position. The SQLVeta constructor loads every table name from the database catalog and
 * finds the select, from and where keywords. It records the tables and aliases of each FROM list,
 * loads the columns of those tables, and maps SELECT-list items to their tables. A balanced
 * bracketed part after the first " in " is parsed as its own SQLVeta and kept in IN. Naseptat then
 * works out which clause the caret is in from the stored keyword positions, and filters the loaded
 * names by the word being typed.
 */
using AlriDor;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DbIntellisense
{
    /// <summary>
    /// Kind of name expected at the caret; Naseptat picks one from the last keyword before the
    /// caret, and NIC means no keyword precedes it.
    /// </summary>
    public enum CoZadavame
    {
        NIC,
        SELECT,
        TABULKU,
        SLOUPEC,
        PODMINKU
    }

    /// <summary>
    /// Pairs a keyword position in the lowercased text with the kind of name expected after it, so
    /// all keywords can be sorted into one ordered layout.
    /// </summary>
    struct Rozvrzeni
    {
        public int Position;
        public CoZadavame Co;
    }

    public class SQLVeta
    {
        /// <summary>
        /// Set when the lowercased statement contains the word anywhere, even inside another word.
        /// </summary>
        public bool SELECT;
        public bool FROM;
        public bool WHERE;
        /// <summary>
        /// Nested statement parsed from the first bracketed part after " in "; it stays null when
        /// there is no " in " or the brackets after it don't balance.
        /// </summary>
        public SQLVeta IN;
        string sqlPrikaz;

        /// <summary>
        /// Table names from every FROM list, in order of appearance; a table listed twice appears
        /// twice.
        /// </summary>
        public List<string> TABULKA = new List<string>();
        /// <summary>
        /// Maps an alias to its table name; a later FROM item with the same alias replaces the
        /// earlier mapping.
        /// </summary>
        public Dictionary<string, string> TABULKA_ALIAS = new Dictionary<string, string>();
        /// <summary>
        /// Maps a table name to the distinct columns the SELECT lists take from it.
        /// </summary>
        public Dictionary<string, List<string>> SLOUPEC = new Dictionary<string, List<string>>();


        /// <summary>
        /// Start offsets of each keyword in the lowercased text; Naseptat compares them with the
        /// caret offset.
        /// </summary>
        List<int> indexOfSelect = new List<int>();
        List<int> indexOfFrom = new List<int>();
        List<int> indexOfWhere = new List<int>();
        List<int> indexOfIn = new List<int>();

        /// <summary>
        /// All table names in the database, and the columns of only those tables named in a FROM
        /// list.
        /// </summary>
        public List<string> _dostupneTabulky = new List<string>();
        public Dictionary<string, List<string>> _dostupneSloupce = new Dictionary<string, List<string>>();

        public SQLVeta(string sql, string dbName, string connectionString,string provider)
        {
            // The unchanged statement is kept for Naseptat, which slices it at the caret; the
            // parsing below uses a lowercased copy.
            sqlPrikaz = sql;


            // The Database built from the connection string and provider is stored in Globals.Db
            // before any of the catalog queries below run through SqlPrikaz.
            Globals.Db = DatabaseFactory.CreateDatabase(System.String.Empty, connectionString, provider);

            string strDostupneTabulky = "";

            //načtení tabulek - queries per DB provider
            if (provider == "System.Data.SqlClient")
                strDostupneTabulky = string.Format("SELECT DISTINCT TABLE_NAME FROM {0}.INFORMATION_SCHEMA.COLUMNS order by TABLE_NAME asc", dbName);
            else
                strDostupneTabulky = "SELECT DISTINCT table_name FROM USER_TAB_COLUMNS ORDER BY table_name asc";


            // Each row gives one table name; the SqlClient query qualifies INFORMATION_SCHEMA with
            // dbName, other providers read the USER_TAB_COLUMNS view of the current user.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(strDostupneTabulky, null))
            {
                while (reader.Read())
                {
                    _dostupneTabulky.Add(GetNullOrData.GetString(reader, 0, true));
                }
            }



            string sqlText = sql.ToLower();

            if (string.IsNullOrEmpty(sqlText))
            {
                SELECT = false;
                FROM = false;
                WHERE = false;
            }


            // Contains matches the lowercased text anywhere, so these flags say only that the word
            // occurs somewhere in the statement.
            SELECT = sqlText.Contains("select");
            FROM = sqlText.Contains("from");
            WHERE = sqlText.Contains("where");

            //Provede se dotaz na IN expression. Jestiže má věta IN klauzuli (tak to celé zanoří/rekurzuje
            indexOfIn = getIndexes(sqlText, " in ");
            if (indexOfIn.Count != 0)
            {
                // Brackets are searched only after the first " in ". The statement counts as
                // balanced when the number of "(" and ")" found from the first opening bracket
                // onward is equal.
                List<int> indexOfOpeningBracket = getIndexes(sqlText, "(", indexOfIn[0]);

                if (indexOfOpeningBracket.Count > 0)
                {
                    List<int> indexOfClosingBracket = getIndexes(sqlText, ")", indexOfOpeningBracket[0]);
                    if (indexOfOpeningBracket.Count == indexOfClosingBracket.Count)
                    {
                        // Takes the span from the first opening bracket to the last closing one,
                        // brackets included: in "y in (select y from u)" it is "(select y from
                        // u)".
                        string s = sqlText.Substring(
                            indexOfOpeningBracket[0],
                            indexOfClosingBracket[indexOfClosingBracket.Count - 1] - indexOfOpeningBracket[0] + 1);

                        // Removing the subquery keeps its select, from and where from being found
                        // again in the outer text below.
                        sqlText = sqlText.Replace(s, "").TrimStart('(').TrimEnd(')');

                        s = s.TrimStart('(').TrimEnd(')');
                        // The subquery text without its outer brackets is parsed recursively with
                        // the same connection, so it loads its own tables and columns.
                        SQLVeta select = new SQLVeta(s, dbName, connectionString,provider);

                        this.IN = select;
                    }
                }
            }




            indexOfSelect = getIndexes(sqlText, "select");
            indexOfFrom = getIndexes(sqlText, "from");
            indexOfWhere = getIndexes(sqlText, "where");

            // The n-th from is paired with the n-th where; the FROM list runs up to that where, or
            // to the end of the text when there are fewer where keywords.
            for (int i = 0; i < indexOfFrom.Count; i++)
            {
                int from = indexOfFrom[i];
                int where = -1;
                string fromString = null;

                if (i < indexOfWhere.Count)
                {
                    where = indexOfWhere[i];
                    fromString = sqlText.Substring(from + "from".Length, where - (from + "from".Length)).Trim();
                }
                else
                {
                    fromString = sqlText.Substring(from + "from".Length).Trim();
                }



                // Each comma-separated item is a table, optionally followed by an alias.
                string[] aFrom = fromString.Split(',');
                foreach (string item in aFrom)
                {
                    string aliasTable = null;
                    string nameTable = null;

                    string itemTrimmed = item.Trim();

                    if (itemTrimmed.Contains(' '))
                    {
                        string[] splitted = itemTrimmed.Split(' ');

                        // The alias is the last space-separated word and the name the first, so "t
                        // as a" gives alias "a" for table "t".
                        aliasTable = splitted[splitted.Length - 1]?.Trim();
                        nameTable = splitted[0]?.Trim();

                        if (TABULKA_ALIAS.ContainsKey(aliasTable))
                        {
                            TABULKA_ALIAS[aliasTable] = nameTable;
                        }
                        else
                        {
                            TABULKA_ALIAS.Add(aliasTable, nameTable);
                        }

                    }
                    else
                    {
                        //neobsahuje aliasy, první preference == nazev, druha = nazev akorat z dal = null
                        nameTable = itemTrimmed.Trim();
                    }

                    TABULKA.Add(nameTable);

                    //načteme sloupce z tabulky
                    //query per DB provider

                    string nameTableLiteral = nameTable.Replace("'", "''");

                    if (provider == "System.Data.SqlClient")
                        strDostupneTabulky = string.Format("SELECT COLUMN_NAME FROM {0}.INFORMATION_SCHEMA.COLUMNS where TABLE_NAME IN('{1}') order by COLUMN_NAME asc", dbName, nameTableLiteral);
                    else
                        strDostupneTabulky = string.Format("SELECT column_name FROM USER_TAB_COLUMNS WHERE table_name IN('{0}')", nameTableLiteral);

                    // Each row adds one column name to the list of this table; a table already
                    // present gets the new rows appended to its list.
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(strDostupneTabulky, null))
                    {
                        while (reader.Read())
                        {
                            string tableName = GetNullOrData.GetString(reader, 0, true);

                            if (_dostupneSloupce.ContainsKey(nameTable))
                            {
                                if (_dostupneSloupce[nameTable] == null)
                                {
                                    _dostupneSloupce[nameTable] = new List<string>();
                                }
                                _dostupneSloupce[nameTable].Add(tableName);
                            }
                            else
                            {
                                _dostupneSloupce.Add(nameTable, new List<string>() { tableName });
                            }

                        }
                    }

                }

            }



            // The n-th select is paired with the n-th from; a select with no matching from leaves
            // selectString null and is skipped.
            for (int i = 0; i < indexOfSelect.Count; i++)
            {
                int select = indexOfSelect[i];
                int from = -1;
                string selectString = null;

                if (i < indexOfFrom.Count)
                {
                    from = indexOfFrom[i];
                    selectString = sqlText.Substring(select + "select".Length, from - (select + "select".Length)).Trim();
                }


                if (selectString != null)
                {
                    string[] aSelect = selectString.Split(',');

                    foreach (string item in aSelect)
                    {
                        string itemTrimmed = item.Trim();
                        string itemWithoutAlias = itemTrimmed;
                        string tableName = null;
                        string tableNameOrAlias = null;

                        // In "a.x alias" the part before the first space, "a.x", is the column
                        // reference.
                        if (itemTrimmed.Contains(' '))
                        {
                            string[] itemWithAlias = itemTrimmed.Split(' ');
                            itemWithoutAlias = itemWithAlias[0];
                        }

                        //sloupec nemá alias, stanoví se zde FULL table name, při bodově syntaxi

                        if (!string.IsNullOrWhiteSpace(itemTrimmed) && itemWithoutAlias.Contains('.'))
                        {
                            // "a.x" splits into alias or table "a" and column "x"; the column is
                            // the last dot-separated part.
                            string[] tableNamePlusColumnName = itemWithoutAlias.Split('.');
                            tableNameOrAlias = tableNamePlusColumnName[0];
                            itemWithoutAlias = tableNamePlusColumnName[tableNamePlusColumnName.Length - 1];
                        }

                        //pokud je tabulka nalezena pomocí aliasu
                        if (tableNameOrAlias != null && TABULKA_ALIAS.ContainsKey(tableNameOrAlias))
                        {
                            tableName = TABULKA_ALIAS[tableNameOrAlias];
                        }

                        // Without a known alias, every loaded column list is searched for the
                        // whole trimmed item; when several tables hold it, the last one enumerated
                        // wins because the loop never stops early.
                        if (tableName == null)
                        {
                            foreach (KeyValuePair<string, List<string>> item2 in _dostupneSloupce)
                            {
                                if (item2.Value.Contains(itemTrimmed))
                                {
                                    //nalezl se sloupec v daču tabulky
                                    tableName = item2.Key;
                                }
                            }
                        }


                        // Items whose table can't be found are not recorded; a column already
                        // listed for a table is not added again.
                        if (tableName != null)
                        {
                            if (SLOUPEC.ContainsKey(tableName))
                            {
                                if (SLOUPEC[tableName] == null)
                                {
                                    SLOUPEC[tableName] = new List<string>();
                                }

                                if (!SLOUPEC[tableName].Contains(itemWithoutAlias))
                                {
                                    SLOUPEC[tableName].Add(itemWithoutAlias);
                                }
                            }
                            else
                            {
                                SLOUPEC.Add(tableName, new List<string>() { itemWithoutAlias });
                            }
                        }
                    }

                }

            }

        }


        //získá veškeré IDEXOVÁNÍ SUBSTRINGŮ v určitém stringu
        private List<int> getIndexes(string lowerSQL, string pattern, int index = -1)
        {
            // Start offsets of every match of pattern, each search starting one past the last hit,
            // so overlapping matches count. getIndexes("select a from b", "from") finds 9,
            // searches again from 10, and returns [9].
            List<int> ind = new List<int>();
            while (true)
            {
                // With the default -1 the first search starts at 0; with a given index it starts
                // just after it.
                index = lowerSQL.IndexOf(pattern, index + 1);
                if (index == -1)
                {
                    break;
                }

                ind.Add(index);
            }

            return ind;

        }

        /// <summary>
        /// Returns the names that fit at carretCursor, a character offset into the statement given
        /// to the constructor.
        /// </summary>
        public List<string> Naseptat(int carretCursor)
        {
            //přepokládanáOcekavanaSlova
            string sqlTextToComplete;
            string[] sqlItems;

            //věta In
            if (IN != null && carretCursor > indexOfIn[0])
            {
                int indexOpeningBracket = sqlPrikaz.IndexOf('(', indexOfIn[0]);
                // Cursor offsets after the first " in " go to the subquery, shifted to count from
                // just after its "(": with " in " at 23, "(" at 27 and cursor 35, the subquery
                // gets 7.
                return IN.Naseptat(carretCursor - indexOpeningBracket - 1);
            }

            sqlTextToComplete = sqlPrikaz.Substring(0, carretCursor);
            // The word being typed is the last piece after splitting on space, dot and comma:
            // "select a.na" gives "na", and "select a." gives an empty piece.
            sqlItems = sqlTextToComplete.Split(new char[] { ' ', '.', ',' });
            string lastChunk = sqlItems[sqlItems.Length - 1].ToLower();
            lastChunk = lastChunk.TrimStart(new char[] { ' ', '.', ',' });

            CoZadavame cozadavame = CoZadavame.NIC;

            List<Rozvrzeni> rozvrzeni = new List<Rozvrzeni>();


            foreach (int pos in indexOfSelect)
            {
                Rozvrzeni r = new Rozvrzeni() { Position = pos, Co = CoZadavame.SLOUPEC };
                rozvrzeni.Add(r);
            }

            foreach (int pos in indexOfFrom)
            {
                Rozvrzeni r = new Rozvrzeni() { Position = pos, Co = CoZadavame.TABULKU };
                rozvrzeni.Add(r);
            }

            foreach (int pos in indexOfWhere)
            {
                Rozvrzeni r = new Rozvrzeni() { Position = pos, Co = CoZadavame.PODMINKU };
                rozvrzeni.Add(r);
            }

            // Sorting by position lets the loop below keep the kind of the last keyword at or
            // before the caret; in "select x from t" a caret at 15 gives TABULKU.
            rozvrzeni.Sort(delegate (Rozvrzeni x, Rozvrzeni y)
            {
                return x.Position.CompareTo(y.Position);
            });

            foreach (Rozvrzeni item in rozvrzeni)
            {
                if (item.Position > carretCursor)
                {
                    break;
                }

                cozadavame = item.Co;
            }


            List<string> priMoznosti = new List<string>();

            switch (cozadavame)
            {
                // Before any keyword, the only suggestion is the keyword SELECT.
                case CoZadavame.NIC:
                    priMoznosti.Add("SELECT");
                    break;
                case CoZadavame.TABULKU:
                    // Table names are lowercased before the prefix test, since lastChunk is
                    // lowercase.
                    priMoznosti = _dostupneTabulky.FindAll(x => x.ToLower().StartsWith(lastChunk));
                    break;
                // A condition after WHERE is written with the same columns as the SELECT list.
                case CoZadavame.SLOUPEC:
                case CoZadavame.PODMINKU:
                    string textBeforeLastChunk = null;

                    if (!string.IsNullOrWhiteSpace(lastChunk))
                    {
                        // All occurrences of the typed word are removed so the text can be checked
                        // for a dot directly before it.
                        textBeforeLastChunk = sqlTextToComplete?.Replace(lastChunk, "")?.Trim();
                    }
                    else
                    {
                        textBeforeLastChunk = sqlTextToComplete?.Trim();
                    }

                    string preCharacter = null;
                    if ((textBeforeLastChunk?.EndsWith(".")) == true)
                    {
                        // The piece before the typed word is the alias in front of the dot:
                        // "select a.na" gives "a".
                        preCharacter = sqlItems[sqlItems.Length - 2]?.ToLower();
                    }

                    if (!string.IsNullOrWhiteSpace(preCharacter))
                    {
                        //pokud je nalezena tabulka pomoci aliasu.
                        if (TABULKA_ALIAS.ContainsKey(preCharacter))
                        {
                            preCharacter = TABULKA_ALIAS[preCharacter];
                            // The alias is mapped to its table, and only that table's columns
                            // starting with the typed word are returned.
                            priMoznosti = _dostupneSloupce[preCharacter].FindAll(x => x.ToLower().StartsWith(lastChunk));
                        }
                        else
                        {
                            //pokud nebyla nalezena tabulka pomocí aliasu - hod prazdnej seznam
                            priMoznosti = new List<string>();
                        }
                    }
                    else
                    {

                        //v tabulce prvnim bezny dostupny sloupce
                        foreach (KeyValuePair<string, List<string>> kvp in _dostupneSloupce)
                        {
                            // Without a dotted prefix, matching columns of every loaded table are
                            // merged; an empty typed word matches all of them.
                            priMoznosti.AddRange(_dostupneSloupce[kvp.Key].FindAll(x => x.ToLower().StartsWith(lastChunk)));
                        }
                    }



                    break;
                default:
                    break;
            }

            // An empty list means nothing fits, including a dotted prefix that is not a known
            // alias.
            return priMoznosti;


        }

    }
}
