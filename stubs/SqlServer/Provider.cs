// Stands in for SQL Server: the ADO.NET provider classes (factory, connection, command, parameters,
// data adapter) that hand each T-SQL command to Engine, which runs it on a SQLite database file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbParameter CreateParameter() { return new SqlServerParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new SqlServerDataAdapter(); }
    }

    public class SqlServerException : DbException
    {
        public SqlServerException(string message) : base(message) { }
    }

    /// <summary>Connection string: "Data Source=path of the SQLite file".</summary>
    public class SqlServerConnection : DbConnection
    {
        internal SqliteConnection Sqlite;

        public override string ConnectionString { get; set; }
        /// <summary>
        /// This stub always returns an empty database name, whereas SqlConnection reports the
        /// current database.
        /// </summary>
        public override string Database { get { return ""; } }
        /// <summary>
        /// DataSource returns the whole connection string here, whereas SqlConnection gives only
        /// the server instance name.
        /// </summary>
        public override string DataSource { get { return ConnectionString; } }
        public override string ServerVersion { get { return "stand-in"; } }
        public override ConnectionState State { get { return Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; } }

        public override void Open()
        {
            Engine.RegisterFunctions();
            Sqlite = new SqliteConnection(ConnectionString);
            Sqlite.Open();
        }

        public override void Close()
        {
            if (Sqlite != null) Sqlite.Dispose();
            Sqlite = null;
        }

        /// <summary>
        /// Switching databases and beginning transactions both throw NotSupportedException here,
        /// unlike SqlConnection, which supports both.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        protected override DbCommand CreateDbCommand() { return new SqlServerCommand { Connection = this }; }
    }

    public class SqlServerCommand : DbCommand
    {
        private readonly SqlServerParameterCollection parameters = new SqlServerParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout starts at 0 and is never read here, whereas SqlCommand defaults to 30
        /// seconds and enforces it.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType starts at 0, not Text as in SqlCommand, and Run treats any value but
        /// StoredProcedure as text.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        private Engine Run()
        {
            Engine engine = new Engine(((SqlServerConnection)Connection).Sqlite);
            engine.Run(CommandText, CommandType == CommandType.StoredProcedure, parameters.List);
            return engine;
        }

        public override int ExecuteNonQuery() { return Run().RowsAffected; }

        public override object ExecuteScalar()
        {
            List<DataTable> results = Run().Results;
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            List<DataTable> results = Run().Results;
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
        }

        /// <summary>
        /// Cancel and Prepare do nothing here, while SqlCommand cancels a running command and
        /// prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqlServerParameter(); }
    }

    public class SqlServerParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public class SqlServerParameterCollection : DbParameterCollection
    {
        internal readonly List<DbParameter> List = new List<DbParameter>();

        public override int Count { get { return List.Count; } }
        public override object SyncRoot { get { return List; } }
        public override int Add(object value) { List.Add((DbParameter)value); return List.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { List.Clear(); }
        public override bool Contains(object value) { return List.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)List).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return List.GetEnumerator(); }
        public override int IndexOf(object value) { return List.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return List.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { List.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { List.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { List.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return List[index]; }
        protected override DbParameter GetParameter(string parameterName) { return List[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { List[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { List[IndexOf(parameterName)] = value; }
    }

    public class SqlServerDataAdapter : DbDataAdapter
    {
    }
}
