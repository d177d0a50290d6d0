/*
 * Reads HumanResource_ChangeDetail. GetLastDepartmentChange returns the latest ChangeDate of any
 * change recorded for the user, since the query filters only on UserID, or a fixed early date when
 * there is none.
 */
using System;
using System.Data;
using System.Globalization;
using COSystemLib;
using COSystemLib.Base;

namespace HumanResourceLib.HumanInfo
{
    /// <summary>
    /// 人事异动明细
    /// </summary>
    public class ChangeDetail : BusinessBase
    {
        public ChangeDetail()
            : base("HumanResource_ChangeDetail")
        {
        }

        /// <summary>
        /// 用户最近一次部门异动的日期，没有时为 1900-01-01
        /// </summary>
        public DateTime GetLastDepartmentChange(string userID)
        {
            ParameterList parameters = new ParameterList();
            parameters.addParameter("@UserID", userID);
            DataTable dt = new DataTable();
            DataSource.Query("SELECT MAX(ChangeDate) FROM HumanResource_ChangeDetail WHERE UserID=@UserID", parameters, dt);
            // MAX over no matching rows still returns one row holding NULL, so the empty-string
            // test is what catches a user with no changes.
            if (dt.Rows.Count == 0 || PublicFuction.CNullToStr(dt.Rows[0][0]) == "")
            {
                return new DateTime(1900, 1, 1);
            }
            // The invariant culture makes a ChangeDate returned as text parse the same way
            // whatever the machine's culture settings are.
            return Convert.ToDateTime(dt.Rows[0][0], CultureInfo.InvariantCulture);
        }
    }
}
