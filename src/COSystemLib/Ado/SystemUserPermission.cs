/*
 * Looks up which departments a user belongs to, combining the home department in System_Users with
 * the extra departments in System_UserDepartment.
 */
using System.Collections.Generic;
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 用户权限
    /// </summary>
    public class SystemUserPermission : BusinessBase
    {
        public SystemUserPermission()
            : base("System_UserDepartment")
        {
        }

        /// <summary>
        /// 用户所属的部门：本部门及兼职部门，以逗号分隔
        /// </summary>
        public string getDocDepartmentsID(string userID)
        {
            ParameterList parameters = new ParameterList();
            parameters.addParameter("@UserID", userID);
            DataTable dt = new DataTable();
            // UNION drops duplicates, so a home department that is also listed as an extra one
            // appears once. Home 2 with extras 1 and 2 gives "1" and "2" once each, in the order
            // the database returns them.
            DataSource.Query(@"SELECT DepartmentID FROM System_Users WHERE UserID=@UserID
 UNION SELECT DepartmentID FROM System_UserDepartment WHERE UserID=@UserID", parameters, dt);
            List<string> ids = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                // NULL or empty department IDs are skipped, so an unknown user or one without
                // departments gives an empty string.
                if (PublicFuction.CNullToStr(row[0]) != "")
                {
                    ids.Add(row[0].ToString());
                }
            }
            return string.Join(",", ids);
        }
    }
}
