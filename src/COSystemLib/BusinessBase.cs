/*
 * Builds INSERT, UPDATE or DELETE statements for one table from the parameters and conditions
 * gathered in Parameters. It runs them through DataSource and returns the row count, or -100 on a
 * database error. Each submit replaces Parameters with an empty list before running, so a caller
 * adds parameters and conditions afresh for every operation. The logging overload runs the
 * operation first and then writes a System_Log row with the session's UserID.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 业务基类：按参数对一张表增、改、删，并可记录业务日志
    /// </summary>
    public class BusinessBase
    {
        /// <summary>
        /// In submit, Add, Insert and InsertOperator build the same INSERT, Update and
        /// UpdateOperator build the same UPDATE, and SelectAll builds no statement.
        /// </summary>
        public enum OperatorType { Add, Insert, InsertOperator, Update, UpdateOperator, Delete, SelectAll }

        public enum LoggerType { BusinessLog, Log, Insert, Task }

        public BusinessBase(string tableName)
        {
            TableName = tableName;
            Parameters = new ParameterList();
        }

        public string TableName { get; private set; }

        public ParameterList Parameters { get; private set; }

        public int submit(OperatorType operatorType)
        {
            // The list is swapped out before the SQL runs, so the next operation starts empty even
            // when this one fails.
            ParameterList parameters = Parameters;
            Parameters = new ParameterList();
            StringBuilder sql = new StringBuilder();
            switch (operatorType)
            {
                case OperatorType.Add:
                case OperatorType.Insert:
                case OperatorType.InsertOperator:
                    StringBuilder values = new StringBuilder();
                    foreach (ParameterList.Parameter item in parameters.Items)
                    {
                        // A column name is the parameter name without its leading @. Parameters
                        // @Title and @Content give "INSERT INTO T ([Title],[Content]) VALUES
                        // (@Title,@Content)".
                        sql.Append(sql.Length == 0 ? "" : ",").Append("[" + item.Name.TrimStart('@') + "]");
                        values.Append(values.Length == 0 ? "" : ",").Append(item.Name);
                    }
                    sql.Insert(0, "INSERT INTO " + TableName + " (").Append(") VALUES (").Append(values).Append(")");
                    break;
                case OperatorType.Update:
                case OperatorType.UpdateOperator:
                    foreach (ParameterList.Parameter item in parameters.Items)
                    {
                        // Every parameter becomes a SET item, including one that only a condition
                        // uses. @ID bound for "AND ID=@ID" therefore also writes [ID]=@ID.
                        sql.Append(sql.Length == 0 ? "" : ",").Append("[" + item.Name.TrimStart('@') + "]=" + item.Name);
                    }
                    sql.Insert(0, "UPDATE " + TableName + " SET ");
                    sql.Append(Where(parameters));
                    break;
                case OperatorType.Delete:
                    // Without conditions the clause is just WHERE 1=1, which matches every row of
                    // the table.
                    sql.Append("DELETE FROM " + TableName).Append(Where(parameters));
                    break;
            }
            return DataSource.Execute(sql.ToString(), parameters).Code;
        }

        public int submit(OperatorType operatorType, LoggerType loggerType)
        {
            int result = submit(operatorType);
            // Only a failed run (-100) skips the log; an operation that touched zero rows is still
            // logged.
            if (result >= 0)
            {
                HttpContext context = HttpContext.Current;
                // Without a context or session the user is null, which DataSource stores as
                // DBNull.
                object userID = context == null || context.Session == null ? null : context.Session["UserID"];
                ParameterList log = new ParameterList();
                log.addParameter("@TableName", TableName);
                log.addParameter("@OperatorType", operatorType.ToString());
                log.addParameter("@LoggerType", loggerType.ToString());
                log.addParameter("@UserID", userID == null ? null : userID.ToString());
                log.addParameter("@LogDate", PublicFuction.CDateToStr(DateTime.Now));
                DataSource.Execute("INSERT INTO System_Log (TableName,OperatorType,LoggerType,UserID,LogDate) VALUES (@TableName,@OperatorType,@LoggerType,@UserID,@LogDate)", log);
            }
            return result;
        }

        /// <summary>
        /// Pending parameters are discarded, and sql runs without any bound parameters; the result
        /// is the number of rows filled.
        /// </summary>
        public int submit(string sql, OperatorType operatorType)
        {
            Parameters = new ParameterList();
            return DataSource.Query(sql, new DataTable()).Code;
        }

        /// <summary>
        ///	获取最大的业务编码
        /// </summary>
        public virtual long getMaxBusinessId()
        {
            DataTable dt = new DataTable();
            // ISNULL turns the NULL MAX of an empty table into 0.
            DataSource.Query("SELECT ISNULL(MAX(ID),0) FROM " + TableName, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
        }

        private static string Where(ParameterList parameters)
        {
            // The always-true 1=1 lets every condition begin with its own logic word such as AND
            // or OR.
            StringBuilder where = new StringBuilder(" WHERE 1=1");
            foreach (string condition in parameters.Conditions)
            {
                where.Append(" " + condition);
            }
            return where.ToString();
        }
    }
}
