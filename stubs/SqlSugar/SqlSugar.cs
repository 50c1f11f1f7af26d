// Stand-in for the SqlSugar ORM (NuGet SqlSugar, not served by the package registry here).
// Only the types and members that the program calls; the work is done in SQLite through Mono.Data.Sqlite,
// with every value sent as a parameter. Tables and columns come from the entity classes (table = class name,
// column = property name) and their SugarColumn/Navigate attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Only Sqlite exists in this stub; SqlSugar's DbType lists many databases, such as SqlServer
    /// and MySql.
    /// </summary>
    public enum DbType { Sqlite }
    public enum LanguageType { Default }
    /// <summary>
    /// Only OneToOne exists here; SqlSugar also has OneToMany and ManyToMany.
    /// </summary>
    public enum NavigateType { OneToOne }

    public class ConnectionConfig
    {
        public bool IsAutoCloseConnection { get; set; }
        public DbType DbType { get; set; }
        public string ConnectionString { get; set; }
        public LanguageType LanguageType { get; set; }
    }

    /// <summary>
    /// SQL参数（传给 Aop.OnLogExecuting）
    /// </summary>
    public class SugarParameter
    {
        public SugarParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; }
        public object Value { get; }
    }

    public class AopProvider
    {
        /// <summary>
        /// Only the before-execution hook exists in this stub; SqlSugar's Aop also has hooks such
        /// as OnLogExecuted and OnError.
        /// </summary>
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public class DbColumnInfo
    {
        /// <summary>
        /// Only the column name is filled here; SqlSugar's DbColumnInfo also carries details such
        /// as data type and length.
        /// </summary>
        public string DbColumnName { get; set; }
    }

    public class UpdateNavRootOptions
    {
        public string[] UpdateColumns { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumnAttribute : Attribute
    {
        /// <summary>
        /// SqlSugar's attribute has more options, such as ColumnName and IsIgnore. Without them,
        /// this stub makes every public read-write property without Navigate a column named after
        /// the property.
        /// </summary>
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool InsertServerTime { get; set; }
        public bool UpdateServerTime { get; set; }
        public bool IsOnlyIgnoreInsert { get; set; }
        public bool IsOnlyIgnoreUpdate { get; set; }
    }

    /// <summary>
    /// 导航属性：一对一时 ifSingleMasterTableByPrimaryKey 是主表中指向子表主键的属性名
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NavigateAttribute : Attribute
    {
        public NavigateAttribute(NavigateType navigatType, string ifSingleMasterTableByPrimaryKey)
        {
            NavigatType = navigatType;
            Name = ifSingleMasterTableByPrimaryKey;
        }
        internal NavigateType NavigatType { get; }
        internal string Name { get; }
    }

    public class SqlSugarClient
    {
        private readonly object _lock = new object();

        public SqlSugarClient(ConnectionConfig config, Action<SqlSugarClient> configAction)
        {
            Config = config;
            CodeFirst = new CodeFirstProvider(this);
            DbMaintenance = new DbMaintenanceProvider(this);
            configAction?.Invoke(this);
        }

        internal ConnectionConfig Config { get; }
        public AopProvider Aop { get; } = new AopProvider();
        public CodeFirstProvider CodeFirst { get; }
        public DbMaintenanceProvider DbMaintenance { get; }

        public SugarQueryable<T> Queryable<T>() => new SugarQueryable<T>(this, EntityInfo.Get(typeof(T)));
        public SugarUpdateable<T> Updateable<T>() where T : class, new() => new SugarUpdateable<T>(this);
        public NavTask<T, T> InsertNav<T>(List<T> rootObjects) where T : class, new() => new NavTask<T, T>(this, rootObjects, ENavKind.Insert, null);
        public NavTask<T, T> UpdateNav<T>(List<T> rootObjects) where T : class, new() => new NavTask<T, T>(this, rootObjects, ENavKind.Update, null);
        public NavTask<T, T> UpdateNav<T>(List<T> rootObjects, UpdateNavRootOptions rootOptions) where T : class, new() => new NavTask<T, T>(this, rootObjects, ENavKind.Update, rootOptions);
        public NavTask<T, T> DeleteNav<T>(List<T> rootObjects) where T : class, new() => new NavTask<T, T>(this, rootObjects, ENavKind.Delete, null);

        /// <summary>
        /// 打开连接执行 work（IsAutoCloseConnection：用完即关）；transaction 时整体提交或回滚
        /// </summary>
        internal R Run<R>(Func<SqliteConnection, SqliteTransaction, R> work, bool transaction = false)
        {
            // IsAutoCloseConnection is never read. Every Run opens and disposes its own connection
            // even when that flag is false, whereas SqlSugar keeps the connection open in that
            // case.
            lock (_lock)
            {
                using (var conn = new SqliteConnection(Config.ConnectionString))
                {
                    conn.Open();
                    if (!transaction)
                        return work(conn, null);
                    using (var tx = conn.BeginTransaction())
                    {
                        var r = work(conn, tx);
                        tx.Commit();
                        return r;
                    }
                }
            }
        }

        internal SqliteCommand Command(SqliteConnection conn, SqliteTransaction tx, string sql, List<SugarParameter> pars)
        {
            Aop.OnLogExecuting?.Invoke(sql, pars.ToArray());
            var cmd = new SqliteCommand(sql, conn, tx);
            foreach (var p in pars)
                cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
            return cmd;
        }

        internal int Execute(SqliteConnection conn, SqliteTransaction tx, string sql, List<SugarParameter> pars)
        {
            using (var cmd = Command(conn, tx, sql, pars))
                return cmd.ExecuteNonQuery();
        }

        internal object Scalar(SqliteConnection conn, SqliteTransaction tx, string sql, List<SugarParameter> pars)
        {
            using (var cmd = Command(conn, tx, sql, pars))
                return cmd.ExecuteScalar();
        }

        internal List<object[]> Rows(SqliteConnection conn, string sql, List<SugarParameter> pars)
        {
            var rows = new List<object[]>();
            using (var cmd = Command(conn, null, sql, pars))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient _db;
        internal CodeFirstProvider(SqlSugarClient db) { _db = db; }

        /// <summary>
        /// 建表；表已存在时补上实体新增的列
        /// </summary>
        public void InitTables<T, T2>()
        {
            InitTable(EntityInfo.Get(typeof(T)));
            InitTable(EntityInfo.Get(typeof(T2)));
        }

        private void InitTable(EntityInfo entity)
        {
            if (!_db.DbMaintenance.IsAnyTable(entity.TableName, false))
            {
                var defs = entity.Columns.Select(c => c.Definition(true));
                _db.Run((conn, tx) => _db.Execute(conn, tx, $"CREATE TABLE [{entity.TableName}] ({string.Join(", ", defs)})", new List<SugarParameter>()));
                return;
            }
            var have = _db.DbMaintenance.GetColumnInfosByTableName(entity.TableName, false).Select(c => c.DbColumnName.ToLowerInvariant()).ToList();
            foreach (var column in entity.Columns.Where(c => !have.Contains(c.Name.ToLowerInvariant())))
                _db.Run((conn, tx) => _db.Execute(conn, tx, $"ALTER TABLE [{entity.TableName}] ADD COLUMN {column.Definition(false)}", new List<SugarParameter>()));
        }
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient _db;
        internal DbMaintenanceProvider(SqlSugarClient db) { _db = db; }

        /// <summary>
        /// isCache is ignored, so each call queries sqlite_master; SqlSugar can answer from its
        /// cache when isCache is true.
        /// </summary>
        public bool IsAnyTable(string tableName, bool isCache = true)
        {
            var pars = new List<SugarParameter> { new SugarParameter("@name", tableName) };
            return _db.Run((conn, tx) => Convert.ToInt64(_db.Scalar(conn, tx, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND lower(name) = lower(@name)", pars))) > 0;
        }

        public List<DbColumnInfo> GetColumnInfosByTableName(string tableName, bool isCache = true)
        {
            var pars = new List<SugarParameter> { new SugarParameter("@name", tableName) };
            return _db.Run((conn, tx) => _db.Rows(conn, "SELECT name FROM pragma_table_info(@name)", pars))
                .Select(r => new DbColumnInfo { DbColumnName = Convert.ToString(r[0]) }).ToList();
        }
    }

    /// <summary>
    /// 查询：条件、分组、排序累加（不同于 LINQ 的替换）；Select 之后的条件和排序按投影成员翻译
    /// </summary>
    public class SugarQueryable<T>
    {
        private readonly SqlSugarClient _db;
        private readonly SqlBuilder _sql;
        private readonly LambdaExpression _selector;

        internal SugarQueryable(SqlSugarClient db, EntityInfo root) : this(db, new SqlBuilder(root, "t"), null) { }

        private SugarQueryable(SqlSugarClient db, SqlBuilder sql, LambdaExpression selector)
        {
            _db = db;
            _sql = sql;
            _selector = selector;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            _sql.Wheres.Add(_sql.Translate(expression, _selector));
            return this;
        }

        public SugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;

        /// <summary>
        /// A second Select throws here. The selector is only compiled and run in memory on rows
        /// that are already read, whereas SqlSugar turns the projection into the SQL column list.
        /// </summary>
        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            if (_selector != null)
                throw new NotSupportedException("Select after Select");
            _sql.JoinNavs = true;
            return new SugarQueryable<TResult>(_db, _sql, expression);
        }

        public SugarQueryable<T> OrderBy(Expression<Func<T, object>> expression)
        {
            _sql.Orders.Add(_sql.Translate(expression, _selector) + " ASC");
            return this;
        }

        public SugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression)
        {
            _sql.Orders.Add(_sql.Translate(expression, _selector) + " DESC");
            return this;
        }

        public SugarQueryable<T> GroupBy(Expression<Func<T, object>> expression)
        {
            _sql.Groups.AddRange(_sql.TranslateList(expression, _selector));
            return this;
        }

        public List<T> ToList() => Read(null, null);

        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            var count = _db.Run((conn, tx) => _db.Scalar(conn, tx, $"SELECT COUNT(*) FROM ({_sql.Select(true)})", _sql.Pars));
            totalNumber = Convert.ToInt32(count);
            var page = new List<SugarParameter> { new SugarParameter("@limit", Math.Max(pageSize, 0)), new SugarParameter("@offset", Math.Max(pageIndex - 1, 0) * Math.Max(pageSize, 0)) };
            return Read(" LIMIT @limit OFFSET @offset", page);
        }

        public T First() => Read(" LIMIT 1", null).FirstOrDefault();

        public bool Any(Expression<Func<T, bool>> expression)
        {
            Where(expression);
            return Convert.ToInt64(_db.Run((conn, tx) => _db.Scalar(conn, tx, $"SELECT EXISTS({_sql.Select(true)})", _sql.Pars))) != 0;
        }

        private List<T> Read(string limit, List<SugarParameter> limitPars)
        {
            var pars = _sql.Pars.Concat(limitPars ?? new List<SugarParameter>()).ToList();
            var rows = _db.Run((conn, tx) => _db.Rows(conn, _sql.Select(false) + limit, pars));
            var roots = rows.Select(_sql.Materialize);
            if (_selector == null)
                return roots.Cast<T>().ToList();
            var project = _selector.Compile();
            return roots.Select(r => (T)project.DynamicInvoke(r)).ToList();
        }
    }

    /// <summary>
    /// 按条件更新指定列
    /// </summary>
    public class SugarUpdateable<T>
    {
        private readonly SqlSugarClient _db;
        private readonly SqlBuilder _sql = new SqlBuilder(EntityInfo.Get(typeof(T)), null);
        private readonly List<string> _sets = new List<string>();

        internal SugarUpdateable(SqlSugarClient db) { _db = db; }

        public SugarUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            var init = columns.Body as MemberInitExpression ?? throw new NotSupportedException(columns.ToString());
            foreach (MemberAssignment a in init.Bindings)
                _sets.Add($"[{a.Member.Name}] = {_sql.Translate(Expression.Lambda(a.Expression, columns.Parameters), null)}");
            return this;
        }

        public SugarUpdateable<T> Where(Expression<Func<T, bool>> expression)
        {
            _sql.Wheres.Add(_sql.Translate(expression, null));
            return this;
        }

        public int ExecuteCommand()
        {
            string where = _sql.Wheres.Count > 0 ? " WHERE " + string.Join(" AND ", _sql.Wheres) : "";
            return _db.Run((conn, tx) => _db.Execute(conn, tx, $"UPDATE [{_sql.Root.TableName}] SET {string.Join(", ", _sets)}{where}", _sql.Pars));
        }
    }

    internal enum ENavKind { Insert, Update, Delete }

    /// <summary>
    /// 主表连同 Include 的一对一子表一起插入、更新或删除（一个事务）
    /// </summary>
    public class NavTask<Root, T>
    {
        private readonly SqlSugarClient _db;
        private readonly IList<Root> _roots;
        private readonly ENavKind _kind;
        private readonly UpdateNavRootOptions _options;
        private readonly List<NavInfo> _navs;

        internal NavTask(SqlSugarClient db, IList<Root> roots, ENavKind kind, UpdateNavRootOptions options, List<NavInfo> navs = null)
        {
            _db = db;
            _roots = roots;
            _kind = kind;
            _options = options;
            _navs = navs ?? new List<NavInfo>();
        }

        /// <summary>
        /// Only one level of one-to-one navigation can be included; there is no ThenInclude as
        /// SqlSugar offers.
        /// </summary>
        public NavTask<Root, TChild> Include<TChild>(Expression<Func<Root, TChild>> expression) where TChild : class, new()
        {
            var name = ((MemberExpression)expression.Body).Member.Name;
            var nav = EntityInfo.Get(typeof(Root)).Navs.First(n => n.Property.Name == name);
            return new NavTask<Root, TChild>(_db, _roots, _kind, _options, _navs.Concat(new[] { nav }).ToList());
        }

        public bool ExecuteCommand()
        {
            var root = EntityInfo.Get(typeof(Root));
            return _db.Run((conn, tx) =>
            {
                foreach (object item in _roots)
                {
                    if (_kind == ENavKind.Insert)
                        Insert(conn, tx, root, item);
                    else if (_kind == ENavKind.Update)
                        Update(conn, tx, root, item, _options?.UpdateColumns);
                    foreach (var nav in _navs)
                    {
                        var keyValue = nav.RootKey.Property.GetValue(item);
                        var child = nav.Property.GetValue(item);
                        if (_kind == ENavKind.Delete)
                        {
                            var pars = new List<SugarParameter> { new SugarParameter("@key", keyValue) };
                            _db.Execute(conn, tx, $"DELETE FROM [{nav.Child.TableName}] WHERE [{nav.Child.Key.Name}] = @key", pars);
                        }
                        else if (child != null)
                        {
                            // 一对一：子表主键取主表的导航字段值
                            nav.Child.Key.Property.SetValue(child, keyValue);
                            if (_kind == ENavKind.Insert || Update(conn, tx, nav.Child, child, null) == 0)
                                Insert(conn, tx, nav.Child, child);
                        }
                    }
                    if (_kind == ENavKind.Delete)
                    {
                        var pars = new List<SugarParameter> { new SugarParameter("@key", root.Key.Property.GetValue(item)) };
                        _db.Execute(conn, tx, $"DELETE FROM [{root.TableName}] WHERE [{root.Key.Name}] = @key", pars);
                    }
                }
                return true;
            }, true);
        }

        private void Insert(SqliteConnection conn, SqliteTransaction tx, EntityInfo entity, object item)
        {
            var pars = new List<SugarParameter>();
            var names = new List<string>();
            foreach (var c in entity.Columns)
            {
                if (c.Attr.IsOnlyIgnoreInsert)
                    continue;
                if (c.Attr.IsIdentity && Convert.ToInt64(c.Property.GetValue(item)) == 0)
                    continue;
                if (c.Attr.InsertServerTime)
                    c.SetNow(item);
                names.Add($"[{c.Name}]");
                pars.Add(new SugarParameter("@p" + pars.Count, c.ToDb(c.Property.GetValue(item))));
            }
            _db.Execute(conn, tx, $"INSERT INTO [{entity.TableName}] ({string.Join(", ", names)}) VALUES ({string.Join(", ", pars.Select(p => p.ParameterName))})", pars);
            if (entity.Key != null && entity.Key.Attr.IsIdentity && Convert.ToInt64(entity.Key.Property.GetValue(item)) == 0)
            {
                var id = _db.Scalar(conn, tx, "SELECT last_insert_rowid()", new List<SugarParameter>());
                entity.Key.Property.SetValue(item, Convert.ChangeType(id, entity.Key.Property.PropertyType));
            }
        }

        private int Update(SqliteConnection conn, SqliteTransaction tx, EntityInfo entity, object item, string[] only)
        {
            var pars = new List<SugarParameter>();
            var sets = new List<string>();
            foreach (var c in entity.Columns)
            {
                if (c == entity.Key || (only != null ? !only.Contains(c.Name) : c.Attr.IsOnlyIgnoreUpdate))
                    continue;
                if (c.Attr.UpdateServerTime && only == null)
                    c.SetNow(item);
                sets.Add($"[{c.Name}] = @p{pars.Count}");
                pars.Add(new SugarParameter("@p" + pars.Count, c.ToDb(c.Property.GetValue(item))));
            }
            pars.Add(new SugarParameter("@key", entity.Key.Property.GetValue(item)));
            return _db.Execute(conn, tx, $"UPDATE [{entity.TableName}] SET {string.Join(", ", sets)} WHERE [{entity.Key.Name}] = @key", pars);
        }
    }

    /// <summary>
    /// 实体与表的对应：表名 = 类名，列名 = 属性名，导航属性不是列
    /// </summary>
    internal class EntityInfo
    {
        private static readonly Dictionary<Type, EntityInfo> _cache = new Dictionary<Type, EntityInfo>();

        public Type Type;
        public string TableName;
        public List<ColumnInfo> Columns = new List<ColumnInfo>();
        public ColumnInfo Key;
        public List<NavInfo> Navs = new List<NavInfo>();

        public static EntityInfo Get(Type type)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(type, out var info))
                    return info;
                info = new EntityInfo { Type = type, TableName = type.Name };
                _cache[type] = info;
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
                {
                    if (p.GetCustomAttribute<NavigateAttribute>() != null)
                        continue;
                    var column = new ColumnInfo { Property = p, Name = p.Name, Attr = p.GetCustomAttribute<SugarColumnAttribute>() ?? new SugarColumnAttribute() };
                    info.Columns.Add(column);
                    if (column.Attr.IsPrimaryKey)
                        info.Key = column;
                }
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var nav = p.GetCustomAttribute<NavigateAttribute>();
                    if (nav != null)
                        info.Navs.Add(new NavInfo { Property = p, RootKey = info.Columns.First(c => c.Name == nav.Name), Child = Get(p.PropertyType) });
                }
                return info;
            }
        }

        /// <summary>
        /// 读出的一行（主表列，其后各导航表列）还原为实体；左连接无子行时给空子实体
        /// </summary>
        public object Materialize(object[] row, ref int index, bool withNavs)
        {
            var item = Activator.CreateInstance(Type);
            foreach (var c in Columns)
                c.Property.SetValue(item, c.FromDb(row[index++]));
            if (withNavs)
            {
                foreach (var nav in Navs)
                {
                    bool found = !(row[index] is DBNull);
                    var child = nav.Child.Materialize(row, ref index, false);
                    nav.Property.SetValue(item, found ? child : Activator.CreateInstance(nav.Child.Type));
                }
            }
            return item;
        }
    }

    internal class NavInfo
    {
        public PropertyInfo Property;
        public ColumnInfo RootKey;
        public EntityInfo Child;
    }

    internal class ColumnInfo
    {
        public PropertyInfo Property;
        public string Name;
        public SugarColumnAttribute Attr;

        private Type Kind => Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;

        public string Definition(bool create)
        {
            string type = Kind == typeof(int) || Kind == typeof(long) ? "INTEGER" : Kind == typeof(DateTime) ? "DATETIME" : "TEXT";
            string def = $"[{Name}] {type}";
            if (create && Attr.IsPrimaryKey)
                def += Attr.IsIdentity ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
            else if (create && !Attr.IsNullable)
                def += " NOT NULL";
            return def;
        }

        public void SetNow(object item)
        {
            Property.SetValue(item, Kind == typeof(DateTime) ? (object)DateTime.Now : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DateTime d)
                return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (Property.PropertyType == typeof(object))
                return value.ToString();
            return value;
        }

        public object FromDb(object value)
        {
            if (value == null || value is DBNull)
                return Property.PropertyType.IsValueType ? Activator.CreateInstance(Property.PropertyType) : null;
            if (Kind == typeof(DateTime))
                return value is DateTime d ? d : DateTime.Parse(Convert.ToString(value), CultureInfo.InvariantCulture);
            if (Property.PropertyType == typeof(object))
                return value;
            return Convert.ChangeType(value, Kind, CultureInfo.InvariantCulture);
        }
    }
}
