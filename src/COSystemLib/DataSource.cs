/*
 * Runs every SQL text or stored procedure through Run, which opens a new connection for each call
 * and binds the ParameterList items. It then either executes the command or fills the caller's
 * DataTable. The outcome comes back as a ReturnCode: rows affected or filled in Code, or Code -100
 * with the message when the provider throws a DbException; other exceptions reach the caller.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 数据访问：连接取自配置文件中名为 ConnectionString 的连接串，其 providerName 决定 ADO.NET 提供程序
    /// </summary>
    public static class DataSource
    {
        // 连接串与提供程序在第一次访问时读取一次
        private static readonly ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["ConnectionString"];
        /// <summary>
        /// An entry without providerName uses SqlClient. With no entry named ConnectionString,
        /// settings is null, and the first use of DataSource throws a TypeInitializationException.
        /// </summary>
        private static readonly DbProviderFactory factory = DbProviderFactories.GetFactory(
            string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName);

        public static ReturnCode Query(string sql, ParameterList parameters, DataTable table)
        {
            return Run(sql, CommandType.Text, parameters, table);
        }

        public static ReturnCode Query(string sql, DataTable table)
        {
            return Run(sql, CommandType.Text, null, table);
        }

        public static ReturnCode Execute(string sql)
        {
            return Run(sql, CommandType.Text, null, null);
        }

        public static ReturnCode Execute(string sql, ParameterList parameters)
        {
            return Run(sql, CommandType.Text, parameters, null);
        }

        public static ReturnCode RunProc(string name, ParameterList parameters, DataTable table)
        {
            return Run(name, CommandType.StoredProcedure, parameters, table);
        }

        public static ReturnCode RunProc(string name, ParameterList parameters)
        {
            return Run(name, CommandType.StoredProcedure, parameters, null);
        }

        private static ReturnCode Run(string text, CommandType type, ParameterList parameters, DataTable table)
        {
            ReturnCode rc = new ReturnCode();
            try
            {
                using (DbConnection connection = factory.CreateConnection())
                {
                    connection.ConnectionString = settings.ConnectionString;
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = text;
                        command.CommandType = type;
                        if (parameters != null)
                        {
                            foreach (ParameterList.Parameter item in parameters.Items)
                            {
                                DbParameter parameter = command.CreateParameter();
                                parameter.ParameterName = item.Name;
                                if (item.Type.HasValue)
                                {
                                    // Only BigInt maps to Int64; any other SqlDbType is bound as
                                    // AnsiString, so (SqlDbType.Int, 4, "5") goes to the database
                                    // as the text "5".
                                    parameter.DbType = item.Type == SqlDbType.BigInt ? DbType.Int64 : DbType.AnsiString;
                                }
                                if (item.Size > 0)
                                {
                                    parameter.Size = item.Size;
                                }
                                // A null value is sent as DBNull, giving SQL NULL.
                                parameter.Value = (object)item.Value ?? DBNull.Value;
                                command.Parameters.Add(parameter);
                            }
                        }
                        if (table == null)
                        {
                            // ADO.NET providers return the affected rows for INSERT, UPDATE and
                            // DELETE, and -1 for other statement types.
                            rc.Code = command.ExecuteNonQuery();
                        }
                        else
                        {
                            DbDataAdapter adapter = factory.CreateDataAdapter();
                            adapter.SelectCommand = command;
                            // Fill returns the number of rows it added to the table.
                            rc.Code = adapter.Fill(table);
                        }
                    }
                }
            }
            catch (DbException ex)
            {
                // -100 cannot be a row count, so callers tell failure from success by the sign of
                // Code; Message is set only here.
                rc.Code = -100;
                rc.Message = ex.Message;
            }
            return rc;
        }
    }
}
