// This is a stand-in for the SqlSugar ORM, which the package registry does not serve. It implements
// only the members this project calls (see TELVOVIO.OpenCloudPrint.DataAccess/DbContext.cs), over System.Data.SQLite.
// Every value reaches SQLite as a bound parameter; only quoted table/column names are put in SQL text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    /// <summary>CRUD over the table of <typeparamref name="T"/>. Holds no state beyond the client.</summary>
    public class SimpleClient<T> where T : class, new()
    {
        private static readonly EntityInfo Info = EntityInfo.For(typeof(T));
        private readonly SqlSugarClient _db;

        public SimpleClient(SqlSugarClient context)
        {
            _db = context ?? throw new ArgumentNullException(nameof(context));
        }

        private static string SelectSql => "SELECT * FROM " + Info.TableSql;

        #region queries

        public List<T> GetList()
        {
            return _db.Query<T>(SelectSql, new List<SugarParameter>());
        }

        /// <summary>A null expression returns every row.</summary>
        public List<T> GetList(Expression<Func<T, bool>> whereExpression)
        {
            var ps = new List<SugarParameter>();
            var where = WhereBuilder.TryBuild(whereExpression, Info, ps);
            if (where != null) return _db.Query<T>(SelectSql + where, ps);
            // Not translatable to SQL: filter every row in memory with the expression itself.
            return GetList().Where(whereExpression.Compile()).ToList();
        }

        public List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel pageModel)
        {
            return GetPageList(whereExpression, pageModel, null, OrderByType.Asc);
        }

        /// <summary>
        /// Returns page <c>PageIndex</c> (1-based) and sets <c>pageModel.TotalCount</c> and
        /// <c>pageModel.PageCount</c>. A null orderByExpression leaves rows in database order.
        /// </summary>
        public List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel pageModel,
            Expression<Func<T, object>> orderByExpression, OrderByType orderByType)
        {
            if (pageModel == null) throw new ArgumentNullException(nameof(pageModel));
            if (pageModel.PageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageModel), "PageSize must be at least 1.");
            int size = pageModel.PageSize;
            long offset = (Math.Max(pageModel.PageIndex, 1) - 1L) * size;

            var ps = new List<SugarParameter>();
            var where = WhereBuilder.TryBuild(whereExpression, Info, ps);
            var order = OrderBySql(orderByExpression, orderByType);

            if (where != null && order != null)
            {
                SetCounts(pageModel, Convert.ToInt32(_db.Scalar("SELECT COUNT(*) FROM " + Info.TableSql + where, ps)));
                var pagePs = new List<SugarParameter>(ps)
                {
                    new SugarParameter("@pageSize", (long)size),
                    new SugarParameter("@pageOffset", offset),
                };
                return _db.Query<T>(SelectSql + where + order + " LIMIT @pageSize OFFSET @pageOffset", pagePs);
            }

            // Something is not translatable: do in memory what SQL could not.
            IEnumerable<T> rows = where != null
                ? _db.Query<T>(SelectSql + where + (order ?? ""), ps)
                : _db.Query<T>(SelectSql + (order ?? ""), new List<SugarParameter>()).Where(whereExpression.Compile());
            if (order == null)
            {
                var key = orderByExpression.Compile();
                rows = orderByType == OrderByType.Desc ? rows.OrderByDescending(key) : rows.OrderBy(key);
            }
            var all = rows.ToList();
            SetCounts(pageModel, all.Count);
            return all.Skip((int)Math.Min(offset, int.MaxValue)).Take(size).ToList();
        }

        /// <summary>The row whose primary key equals <paramref name="id"/>, or null when there is none.</summary>
        public T GetById(object id)
        {
            var key = Info.RequireSingleKey();
            var ps = new List<SugarParameter> { new SugarParameter("@id", SqlValue.ToDb(id)) };
            return _db.Query<T>(SelectSql + " WHERE " + key.Sql + " = @id", ps).FirstOrDefault();
        }

        #endregion

        #region deletes

        /// <summary>Deletes the row whose primary key equals <paramref name="id"/>; true if one was deleted.</summary>
        public bool Delete(object id)
        {
            var key = Info.RequireSingleKey();
            var ps = new List<SugarParameter> { new SugarParameter("@id", SqlValue.ToDb(id)) };
            return _db.Execute("DELETE FROM " + Info.TableSql + " WHERE " + key.Sql + " = @id", ps) > 0;
        }

        /// <summary>Deletes the row with the primary key of <paramref name="deleteObj"/>.</summary>
        public bool Delete(T deleteObj)
        {
            if (deleteObj == null) throw new ArgumentNullException(nameof(deleteObj));
            return _db.Execute(new[] { DeleteByKeyCommand(deleteObj) }) > 0;
        }

        /// <summary>Deletes the rows matching the expression; true if any was deleted.</summary>
        public bool Delete(Expression<Func<T, bool>> whereExpression)
        {
            // A null filter would delete the whole table; refuse rather than guess.
            if (whereExpression == null) throw new ArgumentNullException(nameof(whereExpression));
            var ps = new List<SugarParameter>();
            var where = WhereBuilder.TryBuild(whereExpression, Info, ps);
            if (where != null) return _db.Execute("DELETE FROM " + Info.TableSql + where, ps) > 0;
            // Not translatable: find the rows in memory, then delete them by primary key.
            Info.RequireKeys();
            var commands = GetList(whereExpression).Select(DeleteByKeyCommand).ToList();
            return _db.Execute(commands) > 0;
        }

        public Deleteable<T> AsDeleteable()
        {
            return new Deleteable<T>(_db, Info);
        }

        #endregion

        #region updates and inserts

        /// <summary>Updates every non-key, non-identity column of the row with the entity's primary key.</summary>
        public bool Update(T updateObj)
        {
            if (updateObj == null) throw new ArgumentNullException(nameof(updateObj));
            return _db.Execute(new[] { UpdateCommand(updateObj) }) > 0;
        }

        /// <summary>Updates each entity by its primary key, in one transaction; true if any row changed.</summary>
        public bool UpdateRange(List<T> updateObjs)
        {
            if (updateObjs == null) throw new ArgumentNullException(nameof(updateObjs));
            return _db.Execute(updateObjs.Select(UpdateCommand).ToList()) > 0;
        }

        /// <summary>Inserts the entity; identity columns are left to the database.</summary>
        public bool Insert(T insertObj)
        {
            if (insertObj == null) throw new ArgumentNullException(nameof(insertObj));
            return _db.Execute(new[] { InsertCommand(insertObj) }) > 0;
        }

        /// <summary>Inserts the entities in one transaction; true if any row was inserted.</summary>
        public bool InsertRange(List<T> insertObjs)
        {
            if (insertObjs == null) throw new ArgumentNullException(nameof(insertObjs));
            return _db.Execute(insertObjs.Select(InsertCommand).ToList()) > 0;
        }

        #endregion

        #region SQL building

        private static KeyValuePair<string, List<SugarParameter>> InsertCommand(T obj)
        {
            if (obj == null) throw new ArgumentException("The list holds a null entity.");
            var columns = Info.Columns.Where(c => !c.IsIdentity).ToList();
            var ps = columns.Select((c, i) => new SugarParameter("@v" + i, SqlValue.ToDb(c.Property.GetValue(obj)))).ToList();
            var sql = columns.Count == 0
                ? "INSERT INTO " + Info.TableSql + " DEFAULT VALUES"
                : "INSERT INTO " + Info.TableSql + " (" + string.Join(", ", columns.Select(c => c.Sql)) +
                  ") VALUES (" + string.Join(", ", ps.Select(p => p.ParameterName)) + ")";
            return new KeyValuePair<string, List<SugarParameter>>(sql, ps);
        }

        private static KeyValuePair<string, List<SugarParameter>> UpdateCommand(T obj)
        {
            if (obj == null) throw new ArgumentException("The list holds a null entity.");
            var keys = Info.RequireKeys();
            var set = Info.Columns.Where(c => !c.IsPrimaryKey && !c.IsIdentity).ToList();
            if (set.Count == 0) throw new InvalidOperationException(Info.TableName + ": no column to update.");
            var ps = new List<SugarParameter>();
            var assignments = set.Select(c => c.Sql + " = " + Add(ps, "@v", c.Property.GetValue(obj))).ToList();
            var sql = "UPDATE " + Info.TableSql + " SET " + string.Join(", ", assignments) + KeyWhere(obj, keys, ps);
            return new KeyValuePair<string, List<SugarParameter>>(sql, ps);
        }

        private static KeyValuePair<string, List<SugarParameter>> DeleteByKeyCommand(T obj)
        {
            var ps = new List<SugarParameter>();
            var sql = "DELETE FROM " + Info.TableSql + KeyWhere(obj, Info.RequireKeys(), ps);
            return new KeyValuePair<string, List<SugarParameter>>(sql, ps);
        }

        // "=" (not IS): an entity whose key is null matches no row.
        private static string KeyWhere(T obj, List<ColumnInfo> keys, List<SugarParameter> ps)
        {
            return " WHERE " + string.Join(" AND ", keys.Select(k => k.Sql + " = " + Add(ps, "@k", k.Property.GetValue(obj))));
        }

        private static string Add(List<SugarParameter> ps, string prefix, object value)
        {
            var p = new SugarParameter(prefix + ps.Count, SqlValue.ToDb(value));
            ps.Add(p);
            return p.ParameterName;
        }

        /// <summary>"" for no ordering, null when the expression is not one or more plain columns.</summary>
        private static string OrderBySql(Expression<Func<T, object>> orderBy, OrderByType type)
        {
            if (orderBy == null) return "";
            var body = orderBy.Body;
            var parts = body is NewExpression ne ? ne.Arguments.ToList() : new List<Expression> { body };
            var columns = parts.Select(e => WhereBuilder.ColumnOf(e, orderBy.Parameters[0], Info)).ToList();
            if (columns.Any(c => c == null)) return null;
            var dir = type == OrderByType.Desc ? " DESC" : " ASC";
            return " ORDER BY " + string.Join(", ", columns.Select(c => c.Sql + dir));
        }

        private static void SetCounts(PageModel page, int total)
        {
            page.TotalCount = total;
            page.PageCount = (int)((total + (long)page.PageSize - 1) / page.PageSize);
        }

        #endregion
    }

    /// <summary>Returned by <see cref="SimpleClient{T}.AsDeleteable"/>: deletes by a list of primary keys.</summary>
    public class Deleteable<T> where T : class, new()
    {
        private const int ChunkSize = 500; // stays well under SQLite's bound-parameter limit
        private readonly SqlSugarClient _db;
        private readonly EntityInfo _info;
        private readonly List<object> _ids = new List<object>();

        internal Deleteable(SqlSugarClient db, EntityInfo info)
        {
            _db = db;
            _info = info;
        }

        public Deleteable<T> In(params object[] primaryKeyValues)
        {
            if (primaryKeyValues != null) _ids.AddRange(primaryKeyValues);
            return this;
        }

        /// <summary>Rows deleted. With no ids (none given, or an empty array) nothing is deleted.</summary>
        public int ExecuteCommand()
        {
            if (_ids.Count == 0) return 0;
            var key = _info.RequireSingleKey();
            var commands = new List<KeyValuePair<string, List<SugarParameter>>>();
            for (int start = 0; start < _ids.Count; start += ChunkSize)
            {
                var ps = _ids.Skip(start).Take(ChunkSize)
                    .Select((id, i) => new SugarParameter("@id" + i, SqlValue.ToDb(id))).ToList();
                commands.Add(new KeyValuePair<string, List<SugarParameter>>(
                    "DELETE FROM " + _info.TableSql + " WHERE " + key.Sql + " IN (" + string.Join(", ", ps.Select(p => p.ParameterName)) + ")",
                    ps));
            }
            return _db.Execute(commands);
        }
    }

    /// <summary>
    /// Turns the simple forms of a filter into a parameterised WHERE: column == / != / &lt; / &gt; /
    /// &lt;= / &gt;= value or column, &amp;&amp;, ||, !, null checks, string Contains / StartsWith /
    /// Equals / IsNullOrEmpty, bool columns, and any part that does not use the row (evaluated
    /// once, bound as a parameter). Each piece it emits is 0 or 1, never NULL, so that ! and ||
    /// behave as in C# when columns are null. Anything else makes TryBuild return null and the
    /// caller filters in memory with the compiled expression.
    /// </summary>
    internal sealed class WhereBuilder
    {
        private sealed class UntranslatableException : Exception
        {
        }

        private readonly ParameterExpression _row;
        private readonly EntityInfo _info;
        private readonly List<SugarParameter> _ps;

        private WhereBuilder(ParameterExpression row, EntityInfo info, List<SugarParameter> ps)
        {
            _row = row;
            _info = info;
            _ps = ps;
        }

        /// <summary>" WHERE ..." (or "" for a null filter), adding its parameters; null if not translatable.</summary>
        public static string TryBuild<T>(Expression<Func<T, bool>> where, EntityInfo info, List<SugarParameter> ps)
        {
            if (where == null) return "";
            int mark = ps.Count;
            try
            {
                return " WHERE " + new WhereBuilder(where.Parameters[0], info, ps).Bool(where.Body);
            }
            catch (UntranslatableException)
            {
                ps.RemoveRange(mark, ps.Count - mark);
                return null;
            }
        }

        /// <summary>The column that <paramref name="e"/> reads (through harmless conversions), or null.</summary>
        public static ColumnInfo ColumnOf(Expression e, ParameterExpression row, EntityInfo info)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
            {
                var u = (UnaryExpression)e;
                if (!HarmlessConversion(u.Operand.Type, u.Type)) return null;
                e = u.Operand;
            }
            return e is MemberExpression m && m.Expression == row && m.Member is PropertyInfo ? info.Find(m.Member.Name) : null;
        }

        // Boxing, adding or removing Nullable, and enum <-> number do not change what is compared.
        private static bool HarmlessConversion(Type from, Type to)
        {
            if (to == typeof(object) || from == to) return true;
            var f = Nullable.GetUnderlyingType(from) ?? from;
            var t = Nullable.GetUnderlyingType(to) ?? to;
            return f == t || f.IsEnum || t.IsEnum;
        }

        private static Exception Untranslatable()
        {
            return new UntranslatableException();
        }

        private string Param(object value)
        {
            var p = new SugarParameter("@w" + _ps.Count, SqlValue.ToDb(value));
            _ps.Add(p);
            return p.ParameterName;
        }

        private string Bool(Expression e)
        {
            if (!UsesParameters(e)) return Param(Convert.ToBoolean(Evaluate(e)) ? 1L : 0L);
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                    var and = (BinaryExpression)e;
                    return "(" + Bool(and.Left) + " AND " + Bool(and.Right) + ")";
                case ExpressionType.OrElse:
                    var or = (BinaryExpression)e;
                    return "(" + Bool(or.Left) + " OR " + Bool(or.Right) + ")";
                case ExpressionType.Not when e.Type == typeof(bool):
                    return "(NOT " + Bool(((UnaryExpression)e).Operand) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return Compare((BinaryExpression)e);
                case ExpressionType.MemberAccess when e.Type == typeof(bool):
                    var flag = ColumnOf(e, _row, _info) ?? throw Untranslatable();
                    return "(" + flag.Sql + " IS 1)";
                case ExpressionType.Call:
                    return Call((MethodCallExpression)e);
                default:
                    throw Untranslatable();
            }
        }

        private static readonly Type[] OperatorTypes =
            { typeof(string), typeof(DateTime), typeof(DateTimeOffset), typeof(decimal), typeof(Guid) };

        private string Compare(BinaryExpression b)
        {
            if (b.Method != null && !OperatorTypes.Contains(b.Method.DeclaringType)) throw Untranslatable();
            // Without an operator method, == on a reference type (e.g. boxed to object) compares
            // references in C#, which SQL cannot mirror.
            if (b.Method == null && !b.Left.Type.IsValueType) throw Untranslatable();
            var left = Operand(b.Left, out bool leftIsColumn, out bool leftIsNull);
            var right = Operand(b.Right, out bool rightIsColumn, out bool rightIsNull);
            if (!leftIsColumn && !rightIsColumn) throw Untranslatable();
            bool anyNull = leftIsNull || rightIsNull;
            var column = leftIsColumn ? left : right;
            switch (b.NodeType)
            {
                case ExpressionType.Equal:
                    return anyNull ? "(" + column + " IS NULL)" : "(" + left + " IS " + right + ")";
                case ExpressionType.NotEqual:
                    return anyNull ? "(" + column + " IS NOT NULL)" : "(" + left + " IS NOT " + right + ")";
            }
            // C#'s lifted comparisons are false when either side is null; SQL's would be NULL.
            if (anyNull) return "0";
            string op;
            switch (b.NodeType)
            {
                case ExpressionType.LessThan: op = " < "; break;
                case ExpressionType.LessThanOrEqual: op = " <= "; break;
                case ExpressionType.GreaterThan: op = " > "; break;
                default: op = " >= "; break;
            }
            var guards = new List<string>();
            if (leftIsColumn) guards.Add(left + " IS NOT NULL");
            if (rightIsColumn) guards.Add(right + " IS NOT NULL");
            return "(" + string.Join(" AND ", guards) + " AND " + left + op + right + ")";
        }

        private string Operand(Expression e, out bool isColumn, out bool isNull)
        {
            var column = ColumnOf(e, _row, _info);
            isColumn = column != null;
            isNull = false;
            if (isColumn) return column.Sql;
            if (UsesParameters(e)) throw Untranslatable();
            var value = Evaluate(e);
            isNull = value == null;
            return isNull ? null : Param(value);
        }

        private string Call(MethodCallExpression m)
        {
            var method = m.Method;
            if (method.DeclaringType == typeof(string) && method.IsStatic && method.Name == nameof(string.IsNullOrEmpty) && m.Arguments.Count == 1)
            {
                var c = ColumnOf(m.Arguments[0], _row, _info) ?? throw Untranslatable();
                return "(" + c.Sql + " IS NULL OR length(" + c.Sql + ") = 0)";
            }
            if (method.IsStatic || m.Arguments.Count != 1 || UsesParameters(m.Arguments[0])) throw Untranslatable();
            var column = ColumnOf(m.Object, _row, _info) ?? throw Untranslatable();
            var argument = m.Arguments[0];
            if (method.Name == nameof(object.Equals) && method.GetParameters()[0].ParameterType == m.Object.Type)
            {
                var v = Evaluate(argument);
                return v == null ? "(" + column.Sql + " IS NULL)" : "(" + column.Sql + " IS " + Param(v) + ")";
            }
            if (method.DeclaringType != typeof(string) || method.GetParameters()[0].ParameterType != typeof(string))
                throw Untranslatable();
            var text = Evaluate(argument) as string ?? throw Untranslatable(); // C# would throw on null
            // instr/substr compare exactly (case-sensitive), like string.Contains; LIKE would not.
            switch (method.Name)
            {
                case nameof(string.Contains):
                    return "(" + column.Sql + " IS NOT NULL AND instr(" + column.Sql + ", " + Param(text) + ") > 0)";
                case nameof(string.StartsWith):
                    var p = Param(text);
                    return "(" + column.Sql + " IS NOT NULL AND substr(" + column.Sql + ", 1, length(" + p + ")) = " + p + ")";
                default:
                    throw Untranslatable();
            }
        }

        /// <summary>Value of a part that does not read the row, e.g. a constant or a captured variable.</summary>
        private static object Evaluate(Expression e)
        {
            try
            {
                switch (e)
                {
                    case ConstantExpression c:
                        return c.Value;
                    case MemberExpression m when m.Member is FieldInfo f:
                        return f.GetValue(m.Expression == null ? null : Evaluate(m.Expression));
                    case MemberExpression m when m.Member is PropertyInfo p && p.GetIndexParameters().Length == 0:
                        return p.GetValue(m.Expression == null ? null : Evaluate(m.Expression));
                    default:
                        return Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
                }
            }
            catch (Exception ex) when (!(ex is UntranslatableException))
            {
                // e.g. a null captured object behind a short-circuiting "x != null && ...": let the
                // in-memory filter evaluate the expression with C#'s own rules.
                throw Untranslatable();
            }
        }

        private static bool UsesParameters(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
