/*
 * Tests sending, editing and listing documents together with ReadLog, Comment and UserDelete. Each
 * test sends documents as user 101 through Send, which UserDeleteTests also uses. It then switches
 * users with Login to read, comment or hide them. Finally it checks the rows in Office_Document,
 * Office_RelateUser and System_TimeMessage, or the lists the queries return. Recipients are chief
 * and minor users and departments, and a department reaches only its active users. What a list
 * holds therefore depends on who is logged in when each query runs.
 */
using System.Collections;
using System.Data;
using AdministrationLib.Document;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    public class DocumentTests : Database
    {
        /// <summary>User 101 sends a document; returns its ID.</summary>
        internal static long Send(string title, string chiefUsers, string chiefDepartments, string sendDate = "2026-12-01", string timeMsg = "0")
        {
            // After the fields, Send takes chief users, chief departments, minor users and minor
            // departments. Send leaves the minor ones empty. FileID 7 and ClassID 1 match rows
            // that some tests insert.
            Login("101");
            Hashtable fields = new Hashtable { { "DocCode", "D-" + title }, { "Title", title }, { "Content", "text" }, { "SendOrg", "Office" },
                { "ClassID", "1" }, { "FileID", "7" }, { "SendDate", sendDate }, { "Status", "1" }, { "TimeMsg", timeMsg }, { "ValidData", "" } };
            long id;
            ReturnCode rc = new Document.Document().Send(fields, chiefUsers, chiefDepartments, "", "", out id);
            Assert.True(rc.Code >= 0, rc.Message);
            return id;
        }

        /// <summary>
        /// Each row reads RID, TableName, TypeID and CID. TypeID 1 marks a user and 2 a department,
        /// and the _C and _M suffixes separate chief from minor recipients.
        /// </summary>
        private static string Recipients(long id)
        {
            return string.Join(";", Column(Query("SELECT Convert(varchar(20),RID)+' '+TableName+' '+Convert(varchar(20),TypeID)+' '+Convert(varchar(20),CID) AS R FROM Office_RelateUser WHERE RelateID=" + id + " ORDER BY ID"), "R"));
        }

        [Fact]
        public void SendStoresTheDocumentItsRecipientsAndReminders()
        {
            // Two file rows with FileID 7 give the new document a FileNum of 2.
            Execute("INSERT INTO System_File (FileID) VALUES (7)");
            Execute("INSERT INTO System_File (FileID) VALUES (7)");
            // User 203 is in department 2 but disabled, so the department reaches only users 201
            // and 202.
            AddUser("203", "Sun", "2");
            Execute("UPDATE System_Users SET UserStatus=0 WHERE UserID=203");
            Login("101");
            Hashtable fields = new Hashtable { { "Title", "Plan" }, { "FileID", "7" }, { "Status", "1" }, { "TimeMsg", "1" }, { "SendOrg", "" } };
            long id;
            new Document.Document().Send(fields, "101", "2", "202", "", out id);
            Assert.Equal(1L, id);
            DataTable doc = Query("SELECT Title, CreateUserID, FileNum, ChiefRelateUser, MinorRelateUser, SendOrg FROM Office_Document");
            Assert.Equal("Plan 101 2 1 2 ", string.Join(" ", doc.Rows[0].ItemArray));
            // Chief rows share RID 1 and the minor row has RID 2; ChiefRelateUser and
            // MinorRelateUser hold those RIDs. The trailing space in the document row above is the
            // empty SendOrg.
            Assert.Equal("1 Office_Document_C 1 101;1 Office_Document_C 2 2;2 Office_Document_M 1 202", Recipients(id));
            // TimeMsg 1 gives each recipient user one reminder. That covers user 101, department
            // 2's active members, and user 202 only once, though it is both a minor user and a
            // department member.
            Assert.Equal(new[] { "101", "201", "202" }, Column(Query("SELECT ToUserID FROM System_TimeMessage WHERE WorkID=1 AND TypeID='10052010' ORDER BY ToUserID"), "ToUserID"));

            // RIDs continue across documents, so this one gets 3. With no minor recipients
            // MinorRelateUser is 0, and TimeMsg 0 adds no reminders, so the count stays 3.
            Assert.Equal(2L, Send("Second", "201", ""));
            Assert.Equal("3 Office_Document_C 1 201", Recipients(2));
            Assert.Equal(0L, Scalar("SELECT MinorRelateUser FROM Office_Document WHERE ID=2"));
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM System_TimeMessage"));
        }

        [Fact]
        public void EditReplacesFieldsAndRecipientsKeepsTheRidsAndClearsDeletes()
        {
            long id = Send("Plan", "201", "");
            Login("201");
            // User 201 hides the document first, so the test can check that Edit clears the hide
            // rows.
            new UserDelete().DelDocument(id.ToString());
            Login("101");
            Hashtable fields = new Hashtable { { "Title", "Plan B" }, { "Status", "1" }, { "TimeMsg", "1" } };
            // Chief and minor users swap. Chief user 202 keeps RID 1 and minor user 201 takes RID
            // 2, since the first send used only RID 1.
            Assert.True(new Document.Document().Edit(fields, "202", "", "201", "", id).Code >= 0);
            Assert.Equal("Plan B", Scalar("SELECT Title FROM Office_Document"));
            Assert.Equal("1 Office_Document_C 1 202;2 Office_Document_M 1 201", Recipients(id));
            Assert.Equal("1 2", string.Join(" ", Query("SELECT ChiefRelateUser, MinorRelateUser FROM Office_Document").Rows[0].ItemArray));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Office_UserDelete"));
            // The original send had TimeMsg 0, so these reminders come only from Edit.
            Assert.Equal(new[] { "201", "202" }, Column(Query("SELECT ToUserID FROM System_TimeMessage ORDER BY ToUserID"), "ToUserID"));
        }

        [Fact]
        public void SentListCountsReadsAndCommentsAndHidesWithdrawn()
        {
            // This parameter row names class 1 Notice, which appears as ClassName in the lists.
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName) VALUES ('10052001', '1', 'Notice')");
            long first = Send("First", "", "2");
            long second = Send("Second", "", "2");
            Login("201");
            new Comment().add("Office_Document", first, "ok");
            new ReadLog().add("Office_Document", first.ToString());
            Login("202");
            new ReadLog().add("Office_Document", first.ToString());
            Login("101");
            new Comment().add("Office_Document", first, "thanks");
            // The sender withdraws the second document, so only the first stays in the sent list.
            new UserDelete().Del(second.ToString(), "Office_Document_Send");

            DataTable sent = new Document.Document().query(null);
            Assert.Single(sent.Rows);
            // ReadNum counts the readers 201 and 202. CommentNum counts the comments from user 201
            // and from the sender.
            Assert.Equal("First 2 2 2 Notice", string.Join(" ", sent.Rows[0]["Title"], sent.Rows[0]["ReadNum"], sent.Rows[0]["CommentNum"],
                sent.Rows[0]["NotCommentReadNum"], sent.Rows[0]["ClassName"]));
            Login("201");
            // query lists only the logged-in user's own sent documents, so user 201 gets none.
            Assert.Empty(new Document.Document().query(null).Rows);
        }

        [Fact]
        public void ReceivedListHasWhatWasSentToMeOrMyDepartments()
        {
            long toMe = Send("To me", "201", "");
            long toFinance = Send("To Finance", "", "2");
            long toOffice = Send("To Office", "", "1");
            Send("To Zhao", "202", "");
            long draft = Send("Draft", "201", "");
            // Status 0 keeps the draft out of receivers' lists.
            Execute("UPDATE Office_Document SET Status=0 WHERE ID=" + draft);
            long hidden = Send("Hidden", "201", "");
            Login("201");
            new UserDelete().DelDocument(hidden.ToString());
            new Comment().add("Office_Document", toMe, "seen");
            new ReadLog().add("Office_Document", toMe.ToString());

            // The list is newest ID first. It leaves out the Office document, the one sent only to
            // user 202, the draft and the one user 201 hid.
            DataTable received = new Document.Document().queryMyReceive((string)null);
            Assert.Equal(new[] { toFinance.ToString(), toMe.ToString() }, Column(received, "ID"));
            // Row 1 is toMe, with one read and one comment, both by user 201.
            Assert.Equal("1 1 1 0 Wang", string.Join(" ", received.Rows[1]["ReadNum"], received.Rows[1]["MyReadNum"], received.Rows[1]["CommentNum"],
                received.Rows[1]["NotCommentReadNum"], received.Rows[1]["SendUserName"]));

            // An extra department link brings the Office document in. The filter is raw SQL
            // appended to the query with A as the document alias, and A.ID>1 drops toMe.
            Execute("INSERT INTO System_UserDepartment (UserID, DepartmentID) VALUES (201, 1)");
            Assert.Equal(new[] { toOffice.ToString(), toFinance.ToString() }, Column(new Document.Document().queryMyReceive(" And A.SendOrg='Office' And A.ID>1"), "ID"));
        }

        [Fact]
        public void ReceivedListLeavesOutWhatMyNewDepartmentGotBeforeIJoined()
        {
            // Old and Mine carry an earlier send date and Recent a later one. User 201's move into
            // department 2 is dated between them.
            long old = Send("Old", "", "2", "2026-01-10");
            long mine = Send("Mine", "201", "", "2026-01-10");
            long recent = Send("Recent", "", "2", "2026-06-10");
            Execute("INSERT INTO HumanResource_ChangeDetail (UserID, DepartmentID, ChangeDate) VALUES (201, 2, '2026-03-01')");
            Login("201");
            // Old reached department 2 before user 201 joined it, so all three overloads leave it
            // out. Mine was sent to user 201 directly and stays.
            Assert.Equal(new[] { recent.ToString(), mine.ToString() }, Column(new Document.Document().queryMyReceive((string)null), "ID"));
            Assert.Equal(new[] { recent.ToString(), mine.ToString() }, Column(new Document.Document().queryMyReceive(new Hashtable()), "ID"));
            Assert.Equal(new[] { recent.ToString(), mine.ToString() }, Column(new Document.Document().HomeMyReceive(null, 0), "ID"));

            // With this parameter row present, the join date no longer filters and Old comes back.
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValue, OrderID) VALUES ('10052002', '0', 1)");
            Assert.Equal(new[] { recent.ToString(), mine.ToString(), old.ToString() }, Column(new Document.Document().queryMyReceive((string)null), "ID"));
        }

        [Fact]
        public void HomeListHasTheNewestReceived()
        {
            Send("One", "201", "");
            Send("Two", "", "2");
            Send("Three", "201", "");
            Send("Other", "202", "");
            Login("201");
            // The second argument caps the rows, newest first. With 0 there is no cap, so the
            // filtered call returns all three documents addressed to user 201.
            Assert.Equal(new[] { "Three", "Two" }, Column(new Document.Document().HomeMyReceive(null, 2), "Title"));
            Assert.Equal(3, new Document.Document().HomeMyReceive(" And A.Title<>''", 0).Rows.Count);
        }

        [Fact]
        public void SearchNarrowsTheReceivedDocuments()
        {
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName) VALUES ('10052001', '1', 'Notice')");
            Send("Budget", "201", "");
            Send("Plans", "", "2");
            Send("Budget other", "202", "");
            Send("O'Neil's memo", "201", "");
            Login("201");
            // Keys carry an @ prefix. Title and SendOrg match part of a value: udg in Budget and
            // ffic in Office. "Budget other" went only to user 202.
            DataTable found = new Document.Document().queryMyReceive(new Hashtable { { "@Title", "udg" }, { "@SendOrg", "ffic" }, { "@ClassID", "1" } });
            Assert.Equal(new[] { "Budget" }, Column(found, "Title"));
            Assert.Equal("Notice 0 Wang", string.Join(" ", found.Rows[0]["ClassName"], found.Rows[0]["CommentNum"], found.Rows[0]["SendUserName"]));
            Assert.Equal(new[] { "Plans" }, Column(new Document.Document().HomeMyReceive(new Hashtable { { "@DocCode", "D-Pl" } }), "Title"));
            // A value containing apostrophes still finds its document.
            Assert.Equal(new[] { "O'Neil's memo" }, Column(new Document.Document().queryMyReceive(new Hashtable { { "@Title", "O'Neil" } }), "Title"));
            // An unknown key yields no rows in either overload, rather than the whole list.
            Assert.Empty(new Document.Document().queryMyReceive(new Hashtable { { "@Nothing", "x" } }).Rows);
            Assert.Empty(new Document.Document().HomeMyReceive(new Hashtable { { "@Nothing", "x" } }).Rows);
        }

        [Fact]
        public void HitsCountsAndCancelsTheReadersReminders()
        {
            long id = Send("Plan", "201,202", "", timeMsg: "1");
            Login("201");
            // Every call counts, so two calls make Hits 2. Only the reader's reminder gets IsWake
            // and IsRead set, and user 202's stays null, read as 0.
            new Document.Document().Hits(id);
            new Document.Document().Hits(id);
            Assert.Equal(2L, Scalar("SELECT Hits FROM Office_Document"));
            Assert.Equal("201 1 1;202 0 0", string.Join(";", Column(Query("SELECT Convert(varchar(20),ToUserID)+' '+Convert(varchar(20),IsNull(IsWake,0))+' '+Convert(varchar(20),IsNull(IsRead,0)) AS R FROM System_TimeMessage ORDER BY ToUserID"), "R")));
        }

        [Fact]
        public void DocumentIsKept()
        {
            long id = Send("Plan", "201", "");
            // The file row is added after sending, so SetFileNum(7) has to recount it into
            // FileNum.
            Execute("INSERT INTO System_File (FileID) VALUES (7)");
            Document.Document document = new Document.Document();
            document.SetFileNum(7);
            Assert.Equal(1L, Scalar("SELECT FileNum FROM Office_Document"));
            Execute("UPDATE Office_Document SET ValidData='2027-01-01'");
            // Nulls keep columns, so Content stays text. The empty string clears ValidData, and
            // the second-to-last argument sets Status to 2.
            Assert.Equal(1, document.update(null, "Plan B", null, null, null, null, null, null, null, null, null, "", "2", id.ToString()));
            Assert.Equal("Plan B  2 text", string.Join(" ", Query("SELECT Title, ValidData, Status, Content FROM Office_Document").Rows[0].ItemArray));
            Assert.Equal("Office_Document Log", string.Join(" ", Query("SELECT TableName, LoggerType FROM System_Log").Rows[0].ItemArray));
            Assert.Equal(1, document.delete(id.ToString()));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Office_Document"));
        }
    }
}
