/*
 * Conversions that accept null and DBNull: those become an empty string, and the numeric
 * conversions then give 0.
 */
using System;

namespace COSystemLib
{
    /// <summary>
    /// 公用转换函数
    /// </summary>
    public static class PublicFuction
    {
        public static string CNullToStr(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public static int CNullToInt(object value)
        {
            int result;
            // Text that does not parse, such as "12a" or "", gives 0, the same as null.
            return int.TryParse(CNullToStr(value), out result) ? result : 0;
        }

        public static long CNullToInt64(object value)
        {
            long result;
            return long.TryParse(CNullToStr(value), out result) ? result : 0;
        }

        public static string CDateToStr(DateTime value)
        {
            // Uses a 24-hour clock, so 3 pm is written as 15:00:00.
            return value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string CStrToSqlStr(string value)
        {
            // Doubles each single quote for use inside a SQL literal, so O'Neil becomes O''Neil.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
