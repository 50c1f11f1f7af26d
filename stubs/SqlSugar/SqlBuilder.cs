// Part of the SqlSugar stand-in (see SqlSugar.cs): translates the query expressions into SQLite SQL.
// Whatever does not depend on the row (captured variables, constants, lists) is evaluated here and sent as a parameter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    internal class SqlBuilder
    {
        private readonly string _alias;

        public SqlBuilder(EntityInfo root, string alias)
        {
            Root = root;
            _alias = alias;
        }

        public EntityInfo Root { get; }
        public List<string> Wheres { get; } = new List<string>();
        public List<string> Orders { get; } = new List<string>();
        public List<string> Groups { get; } = new List<string>();
        public List<SugarParameter> Pars { get; } = new List<SugarParameter>();
        /// <summary>
        /// 左连接导航表（Select 投影可读导航成员）
        /// </summary>
        public bool JoinNavs { get; set; }

        /// <summary>
        /// SELECT 语句；forCount 时不带排序
        /// </summary>
        public string Select(bool forCount)
        {
            var columns = Root.Columns.Select(c => $"{_alias}.[{c.Name}]").ToList();
            string from = $"[{Root.TableName}] {_alias}";
            if (JoinNavs)
            {
                for (int i = 0; i < Root.Navs.Count; i++)
                {
                    var nav = Root.Navs[i];
                    columns.AddRange(nav.Child.Columns.Select(c => $"n{i}.[{c.Name}]"));
                    from += $" LEFT JOIN [{nav.Child.TableName}] n{i} ON n{i}.[{nav.Child.Key.Name}] = {_alias}.[{nav.RootKey.Name}]";
                }
            }
            string sql = $"SELECT {(forCount ? "1" : string.Join(", ", columns))} FROM {from}";
            if (Wheres.Count > 0)
                sql += " WHERE " + string.Join(" AND ", Wheres);
            if (Groups.Count > 0)
                sql += " GROUP BY " + string.Join(", ", Groups);
            if (!forCount && Orders.Count > 0)
                sql += " ORDER BY " + string.Join(", ", Orders);
            return sql;
        }

        public object Materialize(object[] row)
        {
            int index = 0;
            return Root.Materialize(row, ref index, JoinNavs);
        }

        /// <summary>
        /// 翻译一个 lambda；selector 不为空时 lambda 的参数是投影类型，其成员换成投影前的表达式
        /// </summary>
        public string Translate(LambdaExpression lambda, LambdaExpression selector) => Visit(lambda.Body, Projection(selector));

        /// <summary>
        /// new { a, b } 翻译为多个列（GroupBy）
        /// </summary>
        public List<string> TranslateList(LambdaExpression lambda, LambdaExpression selector)
        {
            var body = StripConvert(lambda.Body);
            var map = Projection(selector);
            if (body is NewExpression n)
                return n.Arguments.Select(a => Visit(a, map)).ToList();
            return new List<string> { Visit(body, map) };
        }

        private static Dictionary<string, Expression> Projection(LambdaExpression selector)
        {
            var map = new Dictionary<string, Expression>();
            if (selector?.Body is NewExpression n && n.Members != null)
                for (int i = 0; i < n.Members.Count; i++)
                    map[n.Members[i].Name] = n.Arguments[i];
            else if (selector?.Body is MemberInitExpression mi)
                foreach (MemberAssignment a in mi.Bindings)
                    map[a.Member.Name] = a.Expression;
            return map;
        }

        private string Visit(Expression e, Dictionary<string, Expression> map)
        {
            if (!HasParameter(e))
                return Parameter(Evaluate(e));
            switch (e)
            {
                case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked:
                    return Visit(u.Operand, map);
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return $"(NOT {Visit(u.Operand, map)})";
                case BinaryExpression b:
                    return Binary(b, map);
                case MemberExpression m:
                    return Member(m, map);
                case MethodCallExpression c:
                    return Call(c, map);
            }
            // Only conversions, NOT, members, the operators that Binary handles and the calls that
            // Call handles are translated, and any other node throws NotSupportedException here;
            // SqlSugar translates many more kinds of expression, such as conditionals and
            // StartsWith.
            throw new NotSupportedException("SqlSugar stand-in: " + e);
        }

        private string Binary(BinaryExpression b, Dictionary<string, Expression> map)
        {
            // Only AND, OR, == and != are handled here, so comparisons such as < or > throw;
            // SqlSugar translates them.
            switch (b.NodeType)
            {
                case ExpressionType.AndAlso:
                    return $"({Visit(b.Left, map)} AND {Visit(b.Right, map)})";
                case ExpressionType.OrElse:
                    return $"({Visit(b.Left, map)} OR {Visit(b.Right, map)})";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    bool eq = b.NodeType == ExpressionType.Equal;
                    var left = StripConvert(b.Left);
                    var right = StripConvert(b.Right);
                    if (!HasParameter(right) && Evaluate(right) == null)
                        return $"({Visit(left, map)} {(eq ? "IS NULL" : "IS NOT NULL")})";
                    if (!HasParameter(left) && Evaluate(left) == null)
                        return $"({Visit(right, map)} {(eq ? "IS NULL" : "IS NOT NULL")})";
                    return $"({Visit(left, map)} {(eq ? "=" : "<>")} {Visit(right, map)})";
            }
            throw new NotSupportedException("SqlSugar stand-in: " + b);
        }

        private string Member(MemberExpression m, Dictionary<string, Expression> map)
        {
            if (m.Expression is ParameterExpression p)
            {
                if (p.Type != Root.Type)
                    return Visit(map[m.Member.Name], map);
                var column = Root.Columns.FirstOrDefault(c => c.Property.Name == m.Member.Name)
                    ?? throw new NotSupportedException("SqlSugar stand-in: no column " + m.Member.Name);
                return _alias == null ? $"[{column.Name}]" : $"{_alias}.[{column.Name}]";
            }
            // 导航成员 o.FapInfo.FapInfo
            if (m.Expression is MemberExpression parent && parent.Expression is ParameterExpression && JoinNavs)
            {
                int i = Root.Navs.FindIndex(n => n.Property.Name == parent.Member.Name);
                if (i >= 0)
                    return $"n{i}.[{Root.Navs[i].Child.Columns.First(c => c.Property.Name == m.Member.Name).Name}]";
            }
            throw new NotSupportedException("SqlSugar stand-in: " + m);
        }

        private string Call(MethodCallExpression c, Dictionary<string, Expression> map)
        {
            // o.Name.Contains(s) => LIKE
            if (c.Method.DeclaringType == typeof(string) && c.Method.Name == nameof(string.Contains))
                return $"({Visit(c.Object, map)} LIKE '%' || {Visit(c.Arguments[0], map)} || '%')";
            if (c.Method.DeclaringType == typeof(string) && c.Method.Name == nameof(string.IsNullOrEmpty))
            {
                string s = Visit(c.Arguments[0], map);
                return $"({s} IS NULL OR {s} = '')";
            }
            // list.Contains(o.Guid) => IN
            if (c.Method.Name == "Contains")
            {
                var source = c.Object ?? c.Arguments[0];
                var item = c.Object == null ? c.Arguments[1] : c.Arguments[0];
                if (!HasParameter(source) && Evaluate(source) is IEnumerable list)
                {
                    var values = list.Cast<object>().Select(Parameter).ToList();
                    return values.Count == 0 ? "(1 = 0)" : $"({Visit(item, map)} IN ({string.Join(", ", values)}))";
                }
            }
            // o.CreateDate.ToString("yyyy-MM-dd HH:mm:ss") => strftime
            if (c.Method.Name == nameof(ToString) && c.Object?.Type == typeof(DateTime) && c.Arguments.Count == 1)
            {
                string format = ((string)Evaluate(c.Arguments[0])).Replace("yyyy", "%Y").Replace("MM", "%m").Replace("dd", "%d")
                    .Replace("HH", "%H").Replace("mm", "%M").Replace("ss", "%S");
                return $"strftime({Parameter(format)}, {Visit(c.Object, map)})";
            }
            throw new NotSupportedException("SqlSugar stand-in: " + c);
        }

        private string Parameter(object value)
        {
            string name = "@p" + Pars.Count;
            if (value is DateTime d)
                value = d.ToString("yyyy-MM-dd HH:mm:ss.fff");
            Pars.Add(new SugarParameter(name, value));
            return name;
        }

        private static Expression StripConvert(Expression e)
        {
            while (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                e = u.Operand;
            return e;
        }

        private static object Evaluate(Expression e)
        {
            if (e is ConstantExpression k)
                return k.Value;
            return Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
        }

        private static bool HasParameter(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private class ParameterFinder : ExpressionVisitor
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
