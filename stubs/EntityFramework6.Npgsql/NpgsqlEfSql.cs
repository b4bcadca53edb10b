// Stands in for an EF6 PostgreSQL provider: PostgreSQL text for EF6 command trees.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using K = System.Data.Entity.Core.Common.CommandTrees.DbExpressionKind;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Queries (Project/Limit/Sort/Filter over Scan, GroupBy aggregates, IsEmpty/Case), inserts with RETURNING
    /// and deletes become SQL; any other shape throws NotSupportedException. Values become typed parameters.
    /// </summary>
    internal sealed class NpgsqlEfSql
    {
        private static readonly Dictionary<PrimitiveTypeKind, NpgsqlDbType> DbTypes = new Dictionary<PrimitiveTypeKind, NpgsqlDbType>
        {
            [PrimitiveTypeKind.String] = NpgsqlDbType.Text, [PrimitiveTypeKind.Guid] = NpgsqlDbType.Uuid,
            [PrimitiveTypeKind.DateTime] = NpgsqlDbType.TimestampTz, [PrimitiveTypeKind.Int32] = NpgsqlDbType.Integer,
            [PrimitiveTypeKind.Int64] = NpgsqlDbType.Bigint, [PrimitiveTypeKind.Boolean] = NpgsqlDbType.Boolean,
        };
        private static readonly Dictionary<K, string> Ops = new Dictionary<K, string>
        {
            [K.Equals] = "=", [K.NotEquals] = "<>", [K.LessThan] = "<", [K.LessThanOrEquals] = "<=", [K.GreaterThan] = ">", [K.GreaterThanOrEquals] = ">=",
        };

        private readonly NpgsqlCommand _cmd = new NpgsqlCommand();
        private readonly Dictionary<string, string> _alias = new Dictionary<string, string>();
        private int _aliasCount;

        public static NpgsqlCommand Build(DbCommandTree tree)
        {
            var g = new NpgsqlEfSql();
            switch (tree)
            {
                case DbQueryCommandTree q:
                    foreach (var p in q.Parameters) g.Add(p.Key, p.Value, null);
                    g._cmd.CommandText = g.Select(q.Query);
                    break;
                case DbInsertCommandTree i:
                    var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                    g._cmd.CommandText = $"INSERT INTO {Table(i.Target.Expression)} " + (sets.Count == 0 ? "DEFAULT VALUES" :
                        $"({Join(sets.Select(s => Column(s.Property)))}) VALUES ({Join(sets.Select(s => g.Sql(s.Value)))})");
                    if (i.Returning is DbNewInstanceExpression r) // EF reads these by store name: no aliases
                        g._cmd.CommandText += " RETURNING " + Join(r.Arguments.Select(Column));
                    else if (i.Returning != null) throw Unsupported(i.Returning.ExpressionKind);
                    break;
                case DbDeleteCommandTree d:
                    g._alias[d.Target.VariableName] = "t";
                    g._cmd.CommandText = $"DELETE FROM {Table(d.Target.Expression)} AS \"t\" WHERE {g.Sql(d.Predicate)}";
                    break;
                // Update trees land here too, so changing a tracked entity and calling SaveChanges
                // throws; Npgsql's provider writes UPDATE statements for them.
                default: throw Unsupported(tree.CommandTreeKind);
            }
            return g._cmd;
        }

        /// <summary>Npgsql takes only UTC DateTimes for timestamptz: Local is converted, Unspecified is taken as UTC.</summary>
        public static object ToDb(object value) => value is DateTime d
            ? d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc)
            : value ?? DBNull.Value;

        // Peels Project, then Limit/Sort/Filter while they can share one SELECT; what is left is its FROM.
        private string Select(DbExpression e)
        {
            DbExpression projection = null, limit = null;
            IList<DbSortClause> order = null;
            var where = new List<DbExpression>();
            var vars = new List<string>();
            if (e is DbProjectExpression p) { projection = p.Projection; vars.Add(p.Input.VariableName); e = p.Input.Expression; }
            for (var peel = true; peel;)
            {
                switch (e)
                {
                    case DbLimitExpression l when limit == null && order == null && where.Count == 0: limit = l.Limit; e = l.Argument; break;
                    case DbSortExpression s when order == null: order = s.SortOrder; vars.Add(s.Input.VariableName); e = s.Input.Expression; break;
                    case DbFilterExpression f: where.Add(f.Predicate); vars.Add(f.Input.VariableName); e = f.Input.Expression; break;
                    default: peel = false; break;
                }
            }
            var alias = "t" + _aliasCount++;
            var from = Source(e, alias);
            foreach (var v in vars) _alias[v] = alias;
            var sql = "SELECT " + (projection == null || projection is DbVariableReferenceExpression ? "*"
                : projection is DbNewInstanceExpression n && n.ResultType.EdmType is RowType row ? Columns(n.Arguments.Select(Sql), row)
                : throw Unsupported(projection.ExpressionKind)) + " FROM " + from;
            if (where.Count > 0) sql += " WHERE " + string.Join(" AND ", where.Select(Sql));
            if (order != null) sql += " ORDER BY " + Join(order.Select(o => Sql(o.Expression) + (o.Ascending ? "" : " DESC")));
            return limit == null ? sql : sql + " LIMIT " + Sql(limit);
        }

        /// <summary>
        /// Joins, applies, Skip and set operations reach the last arm and throw, so LINQ Join,
        /// Include, Skip or Union fail here, while the real provider translates them.
        /// </summary>
        private string Source(DbExpression e, string alias)
        {
            var sql = e switch
            {
                DbScanExpression => Table(e),
                DbProjectExpression or DbFilterExpression or DbSortExpression or DbLimitExpression => $"({Select(e)})",
                DbGroupByExpression g => $"({GroupBy(g)})",
                // a one-element collection, such as the single-row table under Any(): {1}
                DbNewInstanceExpression n when n.ResultType.EdmType is CollectionType && n.Arguments.Count == 1 => $"(SELECT {Sql(n.Arguments[0])} AS \"X\")",
                _ => throw Unsupported(e.ExpressionKind),
            };
            return sql + " AS " + Quote(alias);
        }

        private string GroupBy(DbGroupByExpression g)
        {
            var alias = "t" + _aliasCount++;
            var from = Source(g.Input.Expression, alias);
            _alias[g.Input.VariableName] = _alias[g.Input.GroupVariableName] = alias;
            var keys = g.Keys.Select(Sql).ToList();
            var row = (RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType;
            return $"SELECT {Columns(keys.Concat(g.Aggregates.Select(Aggregate)), row)} FROM {from}" + (keys.Count > 0 ? " GROUP BY " + Join(keys) : "");
        }

        private string Aggregate(DbAggregate a)
        {
            var name = (a as DbFunctionAggregate)?.Function.Name.ToUpperInvariant();
            if (a.Arguments.Count != 1 || name is not ("COUNT" or "BIGCOUNT" or "MAX" or "MIN" or "SUM" or "AVG")) throw Unsupported("Aggregate " + name);
            var sql = $"{(name == "BIGCOUNT" ? "COUNT" : name)}({(((DbFunctionAggregate)a).Distinct ? "DISTINCT " : "")}{Sql(a.Arguments[0])})";
            return name == "COUNT" ? $"CAST({sql} AS int4)" : sql; // Count() is Int32, COUNT gives int8
        }

        /// <summary>
        /// Arithmetic, LIKE, casts, IN lists and canonical function calls, such as string, date and
        /// math methods in LINQ, reach the last arm and throw; the real provider turns them into
        /// SQL.
        /// </summary>
        private string Sql(DbExpression e) => e switch
        {
            DbPropertyExpression { Instance: DbVariableReferenceExpression v } p when _alias.TryGetValue(v.VariableName, out var a) => $"{Quote(a)}.{Quote(p.Property.Name)}",
            DbComparisonExpression c => $"({Sql(c.Left)} {Ops[c.ExpressionKind]} {Sql(c.Right)})",
            DbAndExpression a => $"({Sql(a.Left)} AND {Sql(a.Right)})",
            DbOrExpression o => $"({Sql(o.Left)} OR {Sql(o.Right)})",
            DbNotExpression n => $"(NOT {Sql(n.Argument)})",
            DbIsNullExpression n => $"({Sql(n.Argument)} IS NULL)",
            DbIsEmptyExpression x => $"(NOT EXISTS ({Select(x.Argument)}))",
            DbCaseExpression k => "(CASE" + string.Concat(k.When.Select((w, i) => $" WHEN {Sql(w)} THEN {Sql(k.Then[i])}")) + $" ELSE {Sql(k.Else)} END)",
            DbNullExpression => "NULL",
            DbParameterReferenceExpression r => "@" + r.ParameterName,
            DbConstantExpression { Value: bool b } => b ? "TRUE" : "FALSE",
            DbConstantExpression { Value: int or long } k => Convert.ToString(k.Value, System.Globalization.CultureInfo.InvariantCulture),
            DbConstantExpression k => "@" + Add("c" + _cmd.Parameters.Count, k.ResultType, k.Value),
            _ => throw Unsupported(e.ExpressionKind),
        };

        private string Add(string name, TypeUsage type, object value)
        {
            var p = new NpgsqlParameter { ParameterName = name, Value = ToDb(value) };
            if (type.EdmType is PrimitiveType t && DbTypes.TryGetValue(t.PrimitiveTypeKind, out var dbType)) p.NpgsqlDbType = dbType;
            _cmd.Parameters.Add(p);
            return name;
        }

        private static string Table(DbExpression e)
        {
            var set = (e as DbScanExpression)?.Target ?? throw Unsupported(e.ExpressionKind);
            return (set.Schema == null ? "" : Quote(set.Schema) + ".") + Quote(set.Table ?? set.Name);
        }

        private static string Column(DbExpression e) => e is DbPropertyExpression p ? Quote(p.Property.Name) : throw Unsupported(e.ExpressionKind);
        private static string Columns(IEnumerable<string> values, RowType row) => Join(values.Select((v, i) => $"{v} AS {Quote(row.Properties[i].Name)}"));
        private static string Join(IEnumerable<string> parts) => string.Join(", ", parts);
        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        private static NotSupportedException Unsupported(object what) => new NotSupportedException($"{what} is not supported by this EF6 provider stand-in.");
    }
}
