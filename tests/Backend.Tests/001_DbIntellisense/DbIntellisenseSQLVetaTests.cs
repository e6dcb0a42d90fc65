/*
 * Checks SQLVeta completion at the end of a query against the test schema: table names after from,
 * column names after where, each filtered by the typed prefix, and an empty list for an unknown
 * prefix.
 */
using System.Collections.Generic;
using DbIntellisense;
using Xunit;

namespace Backend.Tests.DbIntellisense
{
    /// <summary>SQLVeta.Naseptat against the schema database (PostgreSQL over ODBC, user_tab_columns view).</summary>
    [Collection("Database")]
    public class SQLVetaTests
    {
        private static List<string> Naseptat(string sql)
        {
            string cs = TestDatabase.Mzdy();
            // The caret is put at the end of the text, so the last word typed is the prefix being
            // completed.
            return new SQLVeta(sql, "mzdy", cs, "System.Data.Odbc").Naseptat(sql.Length);
        }

        [Fact]
        public void Lists_tables_after_from_and_columns_after_where()
        {
            Assert.Equal(new[] { "tabulky" }, Naseptat("select * from tab"));
            Assert.Equal(new[] { "verze", "verze_zmena" }, Naseptat("select * from tabulky where ver"));
        }

        [Fact]
        public void An_unknown_prefix_lists_nothing()
        {
            Assert.Empty(Naseptat("select * from xyz"));
        }
    }
}
