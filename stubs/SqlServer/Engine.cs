// Stands in for SQL Server: runs a T-SQL command, parsed with ScriptDom, statement by statement on
// SQLite. Variables, IF/ELSE, BEGIN...END, transactions, CREATE TABLE and CREATE PROCEDURE are carried
// out here; every other statement is rendered to SQLite's dialect by Renderer and run there.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class Variable
    {
        public string Kind;
        public object Value;
    }

    internal class Engine
    {
        private readonly SqliteConnection db;
        internal readonly Dictionary<string, Variable> Variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<DataTable> Results = new List<DataTable>();
        internal int RowsAffected = -1;
        private bool noCount;
        private static bool registered;
        private const string ProceduresTable = "CREATE TABLE IF NOT EXISTS __procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Body TEXT)";

        internal Engine(SqliteConnection db)
        {
            this.db = db;
        }

        internal static void RegisterFunctions()
        {
            if (!registered)
            {
                SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
                registered = true;
            }
        }

        internal void Run(string text, bool procedure, List<DbParameter> parameters)
        {
            if (procedure)
            {
                RunProcedure(text, parameters);
                return;
            }
            foreach (DbParameter parameter in parameters)
            {
                string kind = KindOf(parameter.DbType);
                Variables[Name(parameter.ParameterName)] = new Variable { Kind = kind, Value = ToKind(kind, parameter.Value) };
            }
            foreach (TSqlBatch batch in Parse(text).Batches)
            {
                RunAll(batch.Statements);
            }
        }

        private void RunProcedure(string name, List<DbParameter> parameters)
        {
            Exec(ProceduresTable);
            object body;
            using (SqliteCommand command = new SqliteCommand("SELECT Body FROM __procedures WHERE Name=@name", db))
            {
                command.Parameters.AddWithValue("@name", name);
                body = command.ExecuteScalar();
            }
            if (body == null || body == DBNull.Value)
            {
                throw new SqlServerException("Could not find stored procedure '" + name + "'.");
            }
            CreateProcedureStatement procedure = (CreateProcedureStatement)Parse((string)body).Batches[0].Statements[0];
            HashSet<string> missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ProcedureParameter declared in procedure.Parameters)
            {
                Declare(declared.VariableName.Value, declared.DataType, declared.Value);
                if (declared.Value == null)
                {
                    missing.Add(declared.VariableName.Value);
                }
            }
            foreach (DbParameter given in parameters)
            {
                Variable variable;
                if (!Variables.TryGetValue(Name(given.ParameterName), out variable))
                {
                    throw new SqlServerException(Name(given.ParameterName) + " is not a parameter for procedure " + name + ".");
                }
                variable.Value = ToKind(variable.Kind, given.Value);
                missing.Remove(Name(given.ParameterName));
            }
            if (missing.Count > 0)
            {
                throw new SqlServerException("Procedure or function '" + name + "' expects parameter '" + missing.First() + "', which was not supplied.");
            }
            RunAll(procedure.StatementList.Statements);
        }

        private void RunAll(IList<TSqlStatement> statements)
        {
            foreach (TSqlStatement statement in statements)
            {
                RunStatement(statement);
            }
        }

        private void RunStatement(TSqlStatement statement)
        {
            if (statement is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement element in ((DeclareVariableStatement)statement).Declarations)
                {
                    Declare(element.VariableName.Value, element.DataType, element.Value);
                }
            }
            else if (statement is SetVariableStatement)
            {
                SetVariableStatement set = (SetVariableStatement)statement;
                Assign(set.Variable.Name, Evaluate(set.Expression));
            }
            else if (statement is IfStatement)
            {
                IfStatement test = (IfStatement)statement;
                object truth = Scalar(new Renderer(this).Wrap("SELECT CASE WHEN ", test.Predicate, " THEN 1 ELSE 0 END"));
                if (Convert.ToInt64(truth) == 1)
                {
                    RunStatement(test.ThenStatement);
                }
                else if (test.ElseStatement != null)
                {
                    RunStatement(test.ElseStatement);
                }
            }
            else if (statement is BeginEndBlockStatement)
            {
                RunAll(((BeginEndBlockStatement)statement).StatementList.Statements);
            }
            else if (statement is BeginTransactionStatement)
            {
                // A nested BEGIN TRANSACTION reaches SQLite as a second BEGIN, which SQLite
                // rejects, while SQL Server nests it and raises @@TRANCOUNT.
                Exec("BEGIN");
            }
            else if (statement is CommitTransactionStatement)
            {
                Exec("COMMIT");
            }
            else if (statement is RollbackTransactionStatement)
            {
                Exec("ROLLBACK");
            }
            else if (statement is PredicateSetStatement)
            {
                PredicateSetStatement set = (PredicateSetStatement)statement;
                // Only NOCOUNT is acted on. Other SET options such as ANSI_NULLS are ignored here,
                // while SQL Server applies them.
                if ((set.Options & SetOptions.NoCount) != 0)
                {
                    noCount = set.IsOn;
                }
            }
            else if (statement is CreateTableStatement)
            {
                Exec(CreateTable((CreateTableStatement)statement));
            }
            else if (statement is CreateProcedureStatement)
            {
                CreateProcedureStatement procedure = (CreateProcedureStatement)statement;
                Exec(ProceduresTable);
                using (SqliteCommand command = new SqliteCommand("INSERT OR REPLACE INTO __procedures (Name, Body) VALUES (@name, @body)", db))
                {
                    command.Parameters.AddWithValue("@name", procedure.ProcedureReference.Name.BaseIdentifier.Value);
                    command.Parameters.AddWithValue("@body", Renderer.Text(procedure));
                    command.ExecuteNonQuery();
                }
            }
            else if (statement is SelectStatement && ((SelectStatement)statement).QueryExpression is QuerySpecification
                && ((QuerySpecification)((SelectStatement)statement).QueryExpression).SelectElements[0] is SelectSetVariable)
            {
                QuerySpecification query = (QuerySpecification)((SelectStatement)statement).QueryExpression;
                DataTable table = Query(new Renderer(this).Render(query));
                if (table.Rows.Count > 0)
                {
                    DataRow last = table.Rows[table.Rows.Count - 1];
                    for (int i = 0; i < query.SelectElements.Count; i++)
                    {
                        Assign(((SelectSetVariable)query.SelectElements[i]).Variable.Name, last[i]);
                    }
                }
            }
            else if (statement is SelectStatement)
            {
                Results.Add(Query(new Renderer(this).Render(statement)));
            }
            else
            {
                int count = Exec(new Renderer(this).Render(statement));
                if (!noCount && (statement is InsertStatement || statement is UpdateStatement || statement is DeleteStatement))
                {
                    RowsAffected = Math.Max(RowsAffected, 0) + count;
                }
            }
        }

        private void Declare(string name, DataTypeReference type, ScalarExpression initial)
        {
            string kind = SqliteType(type);
            // Declared lengths are dropped, so a varchar(5) variable keeps a longer string whole,
            // where SQL Server cuts it to 5 characters.
            Variables[name] = new Variable { Kind = kind, Value = initial == null ? null : ToKind(kind, Evaluate(initial)) };
        }

        private object Evaluate(ScalarExpression expression)
        {
            return Scalar(new Renderer(this).Wrap("SELECT ", expression, ""));
        }

        private void Assign(string name, object value)
        {
            Variable variable = Lookup(name);
            variable.Value = ToKind(variable.Kind, value);
        }

        private Variable Lookup(string name)
        {
            Variable variable;
            if (!Variables.TryGetValue(name, out variable))
            {
                throw new SqlServerException("Must declare the scalar variable \"" + name + "\".");
            }
            return variable;
        }

        private SqliteCommand Command(Renderer.Sql sql)
        {
            SqliteCommand command = new SqliteCommand(sql.Text, db);
            foreach (string name in sql.Used)
            {
                command.Parameters.AddWithValue(name, Lookup(name).Value ?? DBNull.Value);
            }
            return command;
        }

        private int Exec(string sql)
        {
            return Exec(new Renderer.Sql { Text = sql });
        }

        private int Exec(Renderer.Sql sql)
        {
            using (SqliteCommand command = Command(sql))
            {
                return command.ExecuteNonQuery();
            }
        }

        private object Scalar(Renderer.Sql sql)
        {
            using (SqliteCommand command = Command(sql))
            {
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private DataTable Query(Renderer.Sql sql)
        {
            DataTable table = new DataTable();
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand command = Command(sql))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = reader.GetValue(i);
                    }
                    rows.Add(values);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    for (int n = 1; table.Columns.Contains(name); n++)
                    {
                        name = reader.GetName(i) + n;
                    }
                    // SQLite types each value, not each column: a column of mixed values is kept as object
                    List<Type> types = rows.Select(r => r[i]).Where(v => v != DBNull.Value).Select(v => v.GetType()).Distinct().ToList();
                    // A result with no rows gets string columns, and mixed values give object,
                    // while SQL Server types each column from the query whatever the rows hold.
                    table.Columns.Add(name, types.Count == 0 ? typeof(string) : types.Count == 1 ? types[0] : typeof(object));
                }
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        private static string CreateTable(CreateTableStatement create)
        {
            string name = create.SchemaObjectName.BaseIdentifier.Value;
            // Only names, types and IDENTITY survive: NOT NULL, DEFAULT, PRIMARY KEY and other
            // constraints are dropped and not enforced, unlike SQL Server. An IDENTITY column also
            // becomes the primary key.
            IEnumerable<string> columns = create.Definition.ColumnDefinitions.Select(column => "\"" + column.ColumnIdentifier.Value + "\" "
                + (column.IdentityOptions != null ? "INTEGER PRIMARY KEY AUTOINCREMENT" : SqliteType(column.DataType) == "TEXT" ? "TEXT COLLATE RTRIM" : SqliteType(column.DataType)));
            return "CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE \"" + name + "\" (" + string.Join(", ", columns) + ")";
        }

        internal static string SqliteType(DataTypeReference type)
        {
            SqlDataTypeReference sqlType = type as SqlDataTypeReference;
            switch (sqlType == null ? SqlDataTypeOption.None : sqlType.SqlDataTypeOption)
            {
                case SqlDataTypeOption.BigInt:
                case SqlDataTypeOption.Int:
                case SqlDataTypeOption.SmallInt:
                case SqlDataTypeOption.TinyInt:
                case SqlDataTypeOption.Bit:
                    return "INTEGER";
                case SqlDataTypeOption.Decimal:
                case SqlDataTypeOption.Numeric:
                case SqlDataTypeOption.Float:
                case SqlDataTypeOption.Real:
                case SqlDataTypeOption.Money:
                    return "REAL";
                default:
                    return "TEXT";
            }
        }

        private static string KindOf(DbType type)
        {
            switch (type)
            {
                case DbType.Int64:
                case DbType.Int32:
                case DbType.Int16:
                case DbType.Byte:
                case DbType.Boolean:
                    return "INTEGER";
                case DbType.Double:
                case DbType.Decimal:
                case DbType.Single:
                    return "REAL";
                default:
                    return "TEXT";
            }
        }

        private static object ToKind(string kind, object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            try
            {
                switch (kind)
                {
                    case "INTEGER":
                        // A string with a fraction such as '1.5' is parsed as a decimal and
                        // rounded to 2 (halves go to even), where SQL Server fails to convert it
                        // to an integer type.
                        return Convert.ToInt64(value is string ? decimal.Parse(((string)value).Trim(), CultureInfo.InvariantCulture) : value);
                    case "REAL":
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    default:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new SqlServerException("Conversion failed when converting the value '" + value + "' to " + kind + ".");
            }
        }

        private static string Name(string parameterName)
        {
            return parameterName.StartsWith("@") ? parameterName : "@" + parameterName;
        }

        private static TSqlScript Parse(string text)
        {
            IList<ParseError> errors;
            TSqlScript script = (TSqlScript)new TSql150Parser(true).Parse(new StringReader(text), out errors);
            if (errors.Count > 0)
            {
                throw new SqlServerException(string.Join("; ", errors.Select(e => "Line " + e.Line + ": " + e.Message)));
            }
            return script;
        }
    }

    /// <summary>DATEDIFF(datepart, start, end) for the day parts, on dates kept as text.</summary>
    [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class DateDiffFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            DateTime start, end;
            if (!DateTime.TryParse(Convert.ToString(args[1], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                || !DateTime.TryParse(Convert.ToString(args[2], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
            {
                // Text that is not a date gives NULL here, where SQL Server raises a conversion
                // error. Only day dateparts are accepted, while SQL Server also takes year, month,
                // hour and others.
                return null;
            }
            switch (Convert.ToString(args[0]).ToLowerInvariant())
            {
                case "d":
                case "dd":
                case "day":
                    return (long)(end.Date - start.Date).TotalDays;
                default:
                    throw new SqlServerException("DATEDIFF: datepart " + args[0] + " is not supported here.");
            }
        }
    }
}
