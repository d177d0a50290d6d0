/*
 * Rebuilds the test database and the web session for every test. xUnit makes a new instance per
 * test, so the constructor re-runs the schema script and seeds the departments and users each
 * time. The static helpers wrap DataSource calls and fail the test on a negative return code.
 * Login installs a new HttpContext whose session carries UserID, which is how tests choose the
 * acting user. All tests share one database file and the static HttpContext.Current, so the
 * assembly attribute turns off parallel runs.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using COSystemLib.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdministrationLib.Tests
{
    /// <summary>
    /// Each test starts on a fresh database made from sql/schema.sql, with two departments
    /// (1 Office, 2 Finance) and three active users (101 in Office, 201 and 202 in Finance).
    /// </summary>
    public abstract class Database
    {
        protected Database()
        {
            // Drops any context a previous test left, so each test starts with no logged-in user.
            HttpContext.Current = null;
            File.Delete("administration-tests.db");
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            // Splits the script on lines holding only GO, as SQL Server scripts do. The batch text
            // becomes the failure message, and codes down to -1 pass here, unlike Execute's check
            // of >= 0.
            foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                Assert.True(DataSource.Execute(batch).Code >= -1, batch);
            }
            AddDepartment("1", "Office");
            AddDepartment("2", "Finance");
            AddUser("101", "Wang", "1");
            AddUser("201", "Li", "2");
            AddUser("202", "Zhao", "2");
        }

        protected static void AddDepartment(string id, string name)
        {
            // The ID doubles as OrderStr, and Status 1 marks the department as active; tests set
            // it to 0 to disable one.
            Execute("INSERT INTO System_Department (DepartmentID, DepartmentName, OrderStr, Status) VALUES (@ID, @Name, @ID, 1)", "@ID", id, "@Name", name);
        }

        protected static void AddUser(string userID, string name, string departmentID)
        {
            // Account repeats the name, and MobilePhone is 139 plus the ID, so user 202 gets
            // 139202, which ContactTests checks on an inner contact.
            Execute("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID, MobilePhone, IsDifficulty, UserStatus) VALUES (@UserID, @UserName, @UserName, @DepartmentID, @Mobile, 1, 1)",
                "@UserID", userID, "@UserName", name, "@DepartmentID", departmentID, "@Mobile", "139" + userID);
        }

        /// <summary>
        /// namesAndValues alternates name and value, so an odd count throws at namesAndValues[i +
        /// 1].
        /// </summary>
        protected static int Execute(string sql, params string[] namesAndValues)
        {
            ParameterList parameters = new ParameterList();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters.addParameter(namesAndValues[i], namesAndValues[i + 1]);
            }
            ReturnCode rc = DataSource.Execute(sql, parameters);
            Assert.True(rc.Code >= 0, rc.Message);
            return rc.Code;
        }

        protected static DataTable Query(string sql)
        {
            DataTable table = new DataTable();
            ReturnCode rc = DataSource.Query(sql, table);
            Assert.True(rc.Code >= 0, rc.Message);
            return table;
        }

        /// <summary>
        /// Throws if the query returns no rows. The cell stays boxed, so tests compare it with long
        /// literals such as 0L; an Int32 cell would not equal them.
        /// </summary>
        protected static object Scalar(string sql)
        {
            return Query(sql).Rows[0][0];
        }

        protected static string[] Column(DataTable table, string name)
        {
            // Converts each cell with PublicFuction.CNullToStr in row order, so tests compare IDs
            // and counts as strings.
            string[] values = new string[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = PublicFuction.CNullToStr(table.Rows[i][name]);
            }
            return values;
        }

        protected static void Login(string userID)
        {
            // Each call builds a new context and an empty in-process session, so values set before
            // it, such as ManageDepartmentsID, are lost.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("tests", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = userID;
            HttpContext.Current = context;
        }
    }
}
