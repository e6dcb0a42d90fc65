/*
 * Parses a T-SQL script into a ScriptDom fragment tree once, lets callers chain edits on that
 * tree, and turns it back into SQL text. Each public edit method builds a private visitor, runs it
 * over the held fragment with Accept, and returns the same instance. Calls such as
 * InjectWhere(...).AddNoLockHints().ToSql() therefore work on one shared tree in call order. Parse
 * failures surface as InvalidOperationException from the constructor, from Normalize, or during a
 * WHERE injection, rather than as partial trees. ToSql renders through one generator set up at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

public class SqlDom
{
    /// <summary>
    /// The parsed tree that every edit changes in place; only Normalize swaps it for a new one.
    /// </summary>
    private TSqlFragment _fragment;
    private readonly SqlScriptGenerator _generator;

    public SqlDom(string sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
        {
            throw new ArgumentException("SQL cannot be empty.", nameof(sql));
        }

        _fragment = ParseSql(sql);
        // Shared by ToSql and Normalize, so every rendering uses uppercase keywords and omits
        // statement semicolons.
        _generator = new Sql150ScriptGenerator(new SqlScriptGeneratorOptions
        {
            KeywordCasing = KeywordCasing.Uppercase,
            IncludeSemicolons = false
        });
    }

    /// <summary>
    /// Branches on the platform string. When DbPlatformaString equals SQLCLIENT, ignoring case,
    /// each named table gets a NOLOCK hint. For any other value the method strips NOLOCK and
    /// READUNCOMMITTED hints instead.
    /// </summary>
    public SqlDom AddNoLockHints()
    {
        if (string.Equals(AlriDor.Globals.DbPlatformaString, "SQLCLIENT", StringComparison.OrdinalIgnoreCase))
        {
            var visitor = new NoLockTableHintVisitor();
            _fragment.Accept(visitor);
        }
        else
        {
            var visitor = new RemoveNoLockTableHintVisitor();
            _fragment.Accept(visitor);
        }

        return this;
    }

    /// <summary>
    /// Strips NOLOCK and READUNCOMMITTED whatever the platform, using the same visitor as the
    /// non-SQLCLIENT branch of AddNoLockHints.
    /// </summary>
    public SqlDom RemoveExistingNoLockHints()
    {
        var visitor = new RemoveNoLockTableHintVisitor();
        _fragment.Accept(visitor);
        return this;
    }

    public SqlDom AddReadCommittedHints()
    {
        var visitor = new AddReadCommittedTableHintVisitor();
        _fragment.Accept(visitor);
        return this;
    }

    /// <summary>
    /// A null or blank condition returns at once without parsing; otherwise a condition that fails
    /// to parse throws InvalidOperationException while the visitor runs.
    /// </summary>
    public SqlDom InjectWhere(string condition)
    {
        if (string.IsNullOrWhiteSpace(condition))
        {
            return this;
        }

        var visitor = new InjectWhereVisitor(condition);
        _fragment.Accept(visitor);
        return this;
    }

    public SqlDom ReplaceTableNames(IDictionary<string, string> tableNameMap)
    {
        if (tableNameMap == null || tableNameMap.Count == 0)
        {
            return this;
        }

        // The map is copied into a case-insensitive dictionary, so key Orders matches a table
        // written as orders. A caller's map with keys that differ only in case makes this copy
        // throw ArgumentException.
        var visitor = new ReplaceTableNamesVisitor(new Dictionary<string, string>(tableNameMap, StringComparer.OrdinalIgnoreCase));
        _fragment.Accept(visitor);
        return this;
    }

    public SqlDom RemoveTableHints()
    {
        var visitor = new RemoveAllTableHintsVisitor();
        _fragment.Accept(visitor);
        return this;
    }

    /// <summary>
    /// Round-trips the tree through text: renders it with the configured generator and parses the
    /// result again. Later edits then see a tree built by the parser from the emitted SQL, not the
    /// hand-built nodes the visitors added.
    /// </summary>
    public SqlDom Normalize()
    {
        string script = ToSql();
        _fragment = ParseSql(script);
        return this;
    }

    public string ToSql()
    {
        _generator.GenerateScript(_fragment, out string sql);
        return sql;
    }

    private static TSqlFragment ParseSql(string sql)
    {
        // With initial quoted identifiers off, double-quoted text is read as a string literal
        // rather than as an identifier.
        TSql150Parser parser = new TSql150Parser(false);
        TSqlFragment fragment;
        IList<ParseError> errors;
        using (var reader = new StringReader(sql))
        {
            fragment = parser.Parse(reader, out errors);
        }

        // Only the first error's message is reported, and any error discards the fragment the
        // parser returned.
        if (errors != null && errors.Any())
        {
            throw new InvalidOperationException("SQL parse error: " + errors.First().Message);
        }

        return fragment;
    }

    /// <summary>
    /// Wraps the condition as SELECT 1 WHERE condition so the parser sees a whole statement. It
    /// then steps through script, first batch, first statement, query specification and WHERE
    /// clause to lift out just the boolean expression. For input a = 1 the result is the comparison
    /// node a = 1.
    /// </summary>
    private static BooleanExpression ParseConditionExpression(string condition)
    {
        string sql = "SELECT 1 WHERE " + condition;
        TSqlFragment fragment;
        using (var reader = new StringReader(sql))
        {
            TSql160Parser parser = new TSql160Parser(false);
            fragment = parser.Parse(reader, out IList<ParseError> errors);
            if (errors != null && errors.Any())
            {
                throw new InvalidOperationException("Condition parse error: " + errors.First().Message);
            }
        }

        TSqlScript script = (TSqlScript)fragment;
        SelectStatement select = (SelectStatement)script.Batches.First().Statements.First();
        QuerySpecification query = (QuerySpecification)select.QueryExpression;
        return query.WhereClause.SearchCondition;
    }

    private sealed class NoLockTableHintVisitor : TSqlFragmentVisitor
    {
        public override void Visit(NamedTableReference node)
        {
            if (node == null)
            {
                base.Visit(node);
                return;
            }

            AddNoLock(node.TableHints);
            base.Visit(node);
        }

        private static void AddNoLock(IList<TableHint> hints)
        {
            // A table that already carries NOLOCK or READUNCOMMITTED is left alone, so repeated
            // calls never add a second hint.
            if (hints.Any(h => h.HintKind == TableHintKind.NoLock || h.HintKind == TableHintKind.ReadUncommitted))
            {
                return;
            }

            hints.Add(new TableHint { HintKind = TableHintKind.NoLock });
        }
    }

    private sealed class RemoveNoLockTableHintVisitor : TSqlFragmentVisitor
    {
        public override void Visit(NamedTableReference node)
        {
            if (node != null)
            {
                RemoveNoLock(node.TableHints);
            }

            base.Visit(node);
        }

        private static void RemoveNoLock(IList<TableHint> hints)
        {
            if (hints == null || hints.Count == 0)
            {
                return;
            }

            // Walks backwards so that RemoveAt does not shift the next unvisited hint into the
            // current index, where it would be skipped.
            for (int i = hints.Count - 1; i >= 0; i--)
            {
                TableHintKind kind = hints[i].HintKind;
                if (kind == TableHintKind.NoLock || kind == TableHintKind.ReadUncommitted)
                {
                    hints.RemoveAt(i);
                }
            }
        }
    }

    private sealed class AddReadCommittedTableHintVisitor : TSqlFragmentVisitor
    {
        public override void Visit(NamedTableReference node)
        {
            if (node == null)
            {
                base.Visit(node);
                return;
            }

            AddReadCommitted(node.TableHints);
            base.Visit(node);
        }

        /// <summary>
        /// Swaps dirty-read hints for READCOMMITTED. For WITH (NOLOCK, INDEX(ix)) the list becomes
        /// INDEX(ix), READCOMMITTED. An existing READCOMMITTED is kept and not added twice.
        /// </summary>
        private static void AddReadCommitted(IList<TableHint> hints)
        {
            if (hints == null)
            {
                return;
            }

            for (int i = hints.Count - 1; i >= 0; i--)
            {
                TableHintKind kind = hints[i].HintKind;
                if (kind == TableHintKind.NoLock || kind == TableHintKind.ReadUncommitted)
                {
                    hints.RemoveAt(i);
                }
            }

            if (hints.Any(h => h.HintKind == TableHintKind.ReadCommitted))
            {
                return;
            }

            hints.Add(new TableHint { HintKind = TableHintKind.ReadCommitted });
        }
    }

    private sealed class InjectWhereVisitor : TSqlFragmentVisitor
    {
        private readonly string _condition;

        public InjectWhereVisitor(string condition)
        {
            _condition = condition;
        }

        /// <summary>
        /// Runs for every query specification in the tree, including subqueries and each branch of
        /// a UNION. The condition is parsed afresh each time, so no two queries share one
        /// expression node.
        /// </summary>
        public override void Visit(QuerySpecification node)
        {
            if (string.IsNullOrWhiteSpace(_condition))
            {
                base.Visit(node);
                return;
            }

            BooleanExpression condition = ParseConditionExpression(_condition);
            // Without a WHERE, the condition becomes the whole clause. With one, both sides are
            // put in parentheses before the AND so an existing OR keeps its grouping: WHERE a = 1
            // OR b = 2 plus c = 3 becomes WHERE (a = 1 OR b = 2) AND (c = 3).
            if (node.WhereClause == null)
            {
                node.WhereClause = new WhereClause { SearchCondition = condition };
            }
            else
            {
                node.WhereClause.SearchCondition = new BooleanBinaryExpression
                {
                    FirstExpression = new BooleanParenthesisExpression { Expression = node.WhereClause.SearchCondition },
                    SecondExpression = new BooleanParenthesisExpression { Expression = condition },
                    BinaryExpressionType = BooleanBinaryExpressionType.And,
                };
            }

            base.Visit(node);
        }
    }

    private sealed class ReplaceTableNamesVisitor : TSqlFragmentVisitor
    {
        private readonly IDictionary<string, string> _map;

        public ReplaceTableNamesVisitor(IDictionary<string, string> map)
        {
            _map = map;
        }

        public override void Visit(NamedTableReference node)
        {
            if (node == null)
            {
                base.Visit(node);
                return;
            }

            SchemaObjectName schemaObject = node.SchemaObject;
            if (schemaObject == null || schemaObject.Identifiers.Count == 0)
            {
                base.Visit(node);
                return;
            }

            // Only the final part of the name is looked up, so dbo.Orders and db.dbo.Orders both
            // match key Orders.
            string originalName = schemaObject.Identifiers.Last().Value;
            if (_map.TryGetValue(originalName, out string newName))
            {
                // Builds a new name that keeps the leading database and schema parts and replaces
                // only the last one. With Orders mapped to Orders_Archive, dbo.Orders becomes
                // dbo.Orders_Archive. The new part is emitted unquoted even if the original was
                // bracketed.
                var replacement = new SchemaObjectName();
                for (int i = 0; i < schemaObject.Identifiers.Count - 1; i++)
                {
                    replacement.Identifiers.Add(schemaObject.Identifiers[i]);
                }

                replacement.Identifiers.Add(new Identifier
                {
                    Value = newName,
                    QuoteType = QuoteType.NotQuoted
                });

                node.SchemaObject = replacement;
            }

            base.Visit(node);
        }
    }

    private sealed class RemoveAllTableHintsVisitor : TSqlFragmentVisitor
    {
        public override void Visit(NamedTableReference node)
        {
            if (node != null && node.TableHints != null)
            {
                // Clears every hint on every named table, NOLOCK, INDEX and any other kind alike.
                node.TableHints.Clear();
            }

            base.Visit(node);
        }
    }
}
