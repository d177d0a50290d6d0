/*
 * Collects named string parameters and raw WHERE fragments for one operation. BusinessBase turns
 * the names into column lists and the conditions into its WHERE clause, and DataSource binds Items
 * to the command.
 */
using System.Collections.Generic;
using System.Data;

namespace COSystemLib.Base
{
    /// <summary>
    /// 业务参数与条件列表
    /// </summary>
    public class ParameterList
    {
        internal class Parameter
        {
            public string Name;
            /// <summary>
            /// Set only by the four-argument overload; null leaves the parameter's DbType unset in
            /// DataSource.
            /// </summary>
            public SqlDbType? Type;
            /// <summary>
            /// 0 means unset, and DataSource then leaves the provider's default size.
            /// </summary>
            public int Size;
            public string Value;
        }

        internal readonly List<Parameter> Items = new List<Parameter>();
        internal readonly List<string> Conditions = new List<string>();

        public void addParameter(string name, string value)
        {
            Items.Add(new Parameter { Name = name, Value = value });
        }

        public void addParameter(string name, SqlDbType type, int size, string value)
        {
            Items.Add(new Parameter { Name = name, Type = type, Size = size, Value = value });
        }

        /// <summary>
        /// 增加条件，以 logic condition 的形式接到 WHERE 后
        /// </summary>
        public void addConditions(string logic, string condition)
        {
            // The text is used as given: addConditions("AND", "ID=@ID") stores "AND ID=@ID", which
            // BusinessBase appends after " WHERE 1=1".
            Conditions.Add(logic + " " + condition);
        }
    }

    /// <summary>
    /// 执行状态
    /// </summary>
    public class ReturnCode
    {
        /// <summary>
        /// Set by DataSource to the rows affected or filled, or to -100 when the database reports
        /// an error.
        /// </summary>
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
