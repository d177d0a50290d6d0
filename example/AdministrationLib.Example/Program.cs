/*
 * Runs the document workflow end to end against a new database, doing the web host's part. It
 * builds the tables from schema.sql and seeds two departments and three users. It then calls Login
 * before each group of calls, because none of the document calls takes a user argument and the
 * user comes from the session that Login installs. User 101 sends, user 201 lists, reads and
 * comments, and user 101 lists sent documents with their counts, all tied together by the ID that
 * Send returns.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using AdministrationLib.Document;
using COSystemLib;
using COSystemLib.Base;

namespace AdministrationLib.Example
{
    /// <summary>
    /// Does the web host's part: a fresh database, a login, a document sent, received, read, commented.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // File.Delete does nothing when the file is absent, so the first run needs no existing
            // file.
            File.Delete("administration-example.db");
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            // GO separates batches for SQL tools and is not a T-SQL statement. The script is
            // therefore cut at each line holding only GO, with Multiline making ^ and $ match at
            // line ends, and each piece is sent as its own command.
            foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                DataSource.Execute(batch);
            }
            // Department IDs 1 and 2 seeded here are the ones AddUser and the Send call below
            // refer to.
            Execute("INSERT INTO System_Department (DepartmentID, DepartmentName, Status) VALUES (@ID, @Name, 1)", "@ID", "1", "@Name", "Office");
            Execute("INSERT INTO System_Department (DepartmentID, DepartmentName, Status) VALUES (@ID, @Name, 1)", "@ID", "2", "@Name", "Finance");
            AddUser("101", "Wang", "1");
            AddUser("201", "Li", "2");
            AddUser("202", "Zhao", "2");

            Login("101");
            Hashtable fields = new Hashtable { { "DocCode", "2026-001" }, { "Title", "Budget notice" }, { "Content", "Please read." },
                { "SendDate", DateTime.Now.ToString("yyyy-MM-dd") }, { "Status", "1" }, { "TimeMsg", "1" } };
            long id;
            // The only non-empty string argument, "2", is the Finance department's ID, which is
            // also the department of users 201 and 202. Send returns the new document's ID through
            // id, and the read log and comment below refer to it.
            ReturnCode rc = new Document.Document().Send(fields, "", "2", "", "", out id);
            Console.WriteLine("Wang sends a document to Finance: Send -> Code " + rc.Code + ", ID " + id);

            Login("201");
            // The cast fixes the argument's type as string, selecting the string overload of
            // queryMyReceive.
            DataTable received = new Document.Document().queryMyReceive((string)null);
            Console.WriteLine("Li's received documents (queryMyReceive): " + received.Rows.Count);
            foreach (DataRow row in received.Rows)
            {
                Console.WriteLine("  ID " + row["ID"] + " \"" + row["Title"] + "\" from " + row["SendUserName"]);
            }
            // ReadLog.add is given the ID as text, while Comment.add below is given the long
            // itself.
            Console.WriteLine("Li reads it: ReadLog.add -> " + new ReadLog().add("Office_Document", id.ToString()));
            Console.WriteLine("Li comments: Comment.add -> " + new Comment().add("Office_Document", id, "Noted."));

            Login("101");
            DataTable sent = new Document.Document().query(null);
            Console.WriteLine("Wang's sent documents (query): " + sent.Rows.Count);
            foreach (DataRow row in sent.Rows)
            {
                Console.WriteLine("  ID " + row["ID"] + " \"" + row["Title"] + "\" ReadNum " + row["ReadNum"] + " CommentNum " + row["CommentNum"]);
            }
        }

        /// <summary>
        /// Account gets the same value as UserName, and every user is created with UserStatus 1.
        /// </summary>
        private static void AddUser(string userID, string name, string departmentID)
        {
            Execute("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID, UserStatus) VALUES (@UserID, @UserName, @UserName, @DepartmentID, 1)",
                "@UserID", userID, "@UserName", name, "@DepartmentID", departmentID);
        }

        private static void Execute(string sql, params string[] namesAndValues)
        {
            ParameterList parameters = new ParameterList();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters.addParameter(namesAndValues[i], namesAndValues[i + 1]);
            }
            DataSource.Execute(sql, parameters);
        }

        private static void Login(string userID)
        {
            // A bare context for a localhost request, whose response is written to a discarded
            // StringWriter, is enough to carry a session.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // Each Login attaches a new in-process session with a 20-minute timeout, so it starts
            // empty and holds only UserID.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = userID;
            // Code that reads HttpContext.Current, such as the logging overload of
            // BusinessBase.submit, sees this user until the next Login.
            HttpContext.Current = context;
        }
    }
}
