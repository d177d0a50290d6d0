// Stands in for SQL Server: renders a parsed T-SQL fragment in SQLite's dialect. The fragment's own
// tokens are copied, except where a construct differs (IsNull, Len, GetDate, Convert, DateDiff,
// SCOPE_IDENTITY, + between strings, alias = expr, Top, Delete without From, #temp names, variables).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    internal class Renderer : TSqlFragmentVisitor
    {
        internal class Sql
        {
            public string Text;
            public HashSet<string> Used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly Engine engine;
        private readonly Dictionary<int, List<KeyValuePair<TSqlFragment, Func<string>>>> replacements = new Dictionary<int, List<KeyValuePair<TSqlFragment, Func<string>>>>();
        private readonly HashSet<TSqlFragment> active = new HashSet<TSqlFragment>();
        private readonly Sql result = new Sql();
        private IList<TSqlParserToken> tokens;

        internal Renderer(Engine engine)
        {
            this.engine = engine;
        }

        internal Sql Render(TSqlFragment fragment)
        {
            return Wrap("", fragment, "");
        }

        internal Sql Wrap(string before, TSqlFragment fragment, string after)
        {
            tokens = fragment.ScriptTokenStream;
            fragment.Accept(this);
            result.Text = before + R(fragment) + after;
            return result;
        }

        /// <summary>The fragment's own text, as written.</summary>
        internal static string Text(TSqlFragment fragment)
        {
            StringBuilder text = new StringBuilder();
            for (int i = fragment.FirstTokenIndex; i <= fragment.LastTokenIndex; i++)
            {
                text.Append(fragment.ScriptTokenStream[i].Text);
            }
            return text.ToString();
        }

        private string R(TSqlFragment fragment)
        {
            return R(fragment.FirstTokenIndex, fragment.LastTokenIndex);
        }

        private string R(int from, int to)
        {
            StringBuilder text = new StringBuilder();
            int i = from;
            while (i <= to)
            {
                List<KeyValuePair<TSqlFragment, Func<string>>> found;
                KeyValuePair<TSqlFragment, Func<string>> replacement = default(KeyValuePair<TSqlFragment, Func<string>>);
                if (replacements.TryGetValue(i, out found))
                {
                    replacement = found.Where(r => !active.Contains(r.Key) && r.Key.LastTokenIndex <= to)
                        .OrderByDescending(r => r.Key.LastTokenIndex).FirstOrDefault();
                }
                if (replacement.Key != null)
                {
                    active.Add(replacement.Key);
                    text.Append(" " + replacement.Value() + " ");
                    active.Remove(replacement.Key);
                    i = replacement.Key.LastTokenIndex + 1;
                    continue;
                }
                text.Append(Token(tokens[i]));
                i++;
            }
            return text.ToString();
        }

        private string Token(TSqlParserToken token)
        {
            switch (token.TokenType)
            {
                case TSqlTokenType.Variable:
                    result.Used.Add(token.Text.ToLowerInvariant());
                    return token.Text.ToLowerInvariant();
                case TSqlTokenType.SingleLineComment:
                case TSqlTokenType.MultilineComment:
                    return " ";
                case TSqlTokenType.UnicodeStringLiteral:
                    return token.Text.Substring(1);
                default:
                    return token.Text.StartsWith("#") ? "\"" + token.Text + "\"" : token.Text;
            }
        }

        private void Add(TSqlFragment fragment, Func<string> replacement)
        {
            List<KeyValuePair<TSqlFragment, Func<string>>> list;
            if (!replacements.TryGetValue(fragment.FirstTokenIndex, out list))
            {
                replacements[fragment.FirstTokenIndex] = list = new List<KeyValuePair<TSqlFragment, Func<string>>>();
            }
            list.Add(new KeyValuePair<TSqlFragment, Func<string>>(fragment, replacement));
        }

        private bool IsString(ScalarExpression expression)
        {
            if (expression is StringLiteral)
                return true;
            if (expression is ConvertCall)
                return Engine.SqliteType(((ConvertCall)expression).DataType) == "TEXT";
            if (expression is CastCall)
                return Engine.SqliteType(((CastCall)expression).DataType) == "TEXT";
            if (expression is ParenthesisExpression)
                return IsString(((ParenthesisExpression)expression).Expression);
            if (expression is BinaryExpression && ((BinaryExpression)expression).BinaryExpressionType == BinaryExpressionType.Add)
                return IsString(((BinaryExpression)expression).FirstExpression) || IsString(((BinaryExpression)expression).SecondExpression);
            if (expression is FunctionCall && ((FunctionCall)expression).FunctionName.Value.Equals("IsNull", StringComparison.OrdinalIgnoreCase))
                return ((FunctionCall)expression).Parameters.Any(IsString);
            Variable variable;
            return expression is VariableReference && engine.Variables.TryGetValue(((VariableReference)expression).Name, out variable) && variable.Kind == "TEXT";
        }

        public override void Visit(FunctionCall node)
        {
            switch (node.FunctionName.Value.ToUpperInvariant())
            {
                case "ISNULL":
                    Add(node, () => "ifnull(" + string.Join(",", node.Parameters.Select(R)) + ")");
                    break;
                case "LEN":
                    Add(node, () => "length(rtrim(" + R(node.Parameters[0]) + "))");
                    break;
                case "GETDATE":
                    // GETDATE becomes local time as text to whole seconds, whereas SQL Server
                    // returns a datetime value with fractional seconds.
                    Add(node, () => "strftime('%Y-%m-%d %H:%M:%S','now','localtime')");
                    break;
                case "SCOPE_IDENTITY":
                    // Before any insert on the connection, SQLite's last_insert_rowid() gives 0,
                    // where SCOPE_IDENTITY gives NULL.
                    Add(node, () => "last_insert_rowid()");
                    break;
                case "DATEDIFF":
                    Add(node, () => "datediff('" + R(node.Parameters[0]).Trim() + "'," + R(node.Parameters[1]) + "," + R(node.Parameters[2]) + ")");
                    break;
            }
        }

        public override void Visit(ConvertCall node)
        {
            // Any CONVERT style argument is dropped here, while SQL Server uses it to format dates
            // and numbers.
            Add(node, () => "CAST(" + R(node.Parameter) + " AS " + Engine.SqliteType(node.DataType) + ")");
        }

        public override void Visit(BinaryExpression node)
        {
            // Only additions where IsString can tell that one side is text become ||, so two text
            // columns added together stay +, which SQLite evaluates as numbers while SQL Server
            // concatenates them.
            if (node.BinaryExpressionType == BinaryExpressionType.Add && (IsString(node.FirstExpression) || IsString(node.SecondExpression)))
            {
                Add(node, () => R(node.FirstExpression) + " || " + R(node.SecondExpression));
            }
        }

        public override void Visit(SelectScalarExpression node)
        {
            if (node.ColumnName != null && node.ColumnName.FirstTokenIndex < node.Expression.FirstTokenIndex)
            {
                Add(node, () => R(node.Expression) + " AS \"" + node.ColumnName.Value + "\"");
            }
        }

        public override void Visit(SelectSetVariable node)
        {
            Add(node, () => R(node.Expression));
        }

        public override void Visit(QuerySpecification node)
        {
            // TOP becomes LIMIT with the same expression, and PERCENT and WITH TIES are not
            // carried over, unlike in SQL Server.
            if (node.TopRowFilter != null)
            {
                Add(node.TopRowFilter, () => "");
                Add(node, () => R(node) + " LIMIT " + R(node.TopRowFilter.Expression));
            }
        }

        public override void Visit(DeleteSpecification node)
        {
            int next = node.FirstTokenIndex + 1;
            while (tokens[next].TokenType == TSqlTokenType.WhiteSpace)
            {
                next++;
            }
            if (tokens[next].TokenType != TSqlTokenType.From)
            {
                Add(node, () => "DELETE FROM " + R(node.FirstTokenIndex + 1, node.LastTokenIndex));
            }
        }
    }
}
