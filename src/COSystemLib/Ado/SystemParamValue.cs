/*
 * Reads values from System_ParamValue: getParamValue returns the value of the row with the lowest
 * OrderID for one parameter type, or the caller's default.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统参数值
    /// </summary>
    public class SystemParamValue : BusinessBase
    {
        public SystemParamValue()
            : base("System_ParamValue")
        {
        }

        /// <summary>
        /// 取该类参数按 OrderID 排序的第一个值，没有时返回默认值
        /// </summary>
        public string getParamValue(string paramTypeID, string defaultValue)
        {
            ParameterList parameters = new ParameterList();
            parameters.addParameter("@ParamTypeID", paramTypeID);
            DataTable dt = new DataTable();
            DataSource.Query("SELECT TOP 1 ParamValue FROM System_ParamValue WHERE ParamTypeID=@ParamTypeID ORDER BY OrderID", parameters, dt);
            // The default is used only when the type has no rows at all; a row whose ParamValue is
            // NULL gives an empty string instead.
            return dt.Rows.Count > 0 ? PublicFuction.CNullToStr(dt.Rows[0][0]) : defaultValue;
        }
    }
}
