/*
 * Tests comments, read logs and related users for documents and notices. The user set by Login is
 * the one recorded on comments and reads. The names and departments asserted belong to users and
 * departments present before each test. DocumentTests.Send creates the document that the read
 * tests use. Each ID list is compared in the order its query returns.
 */
using System.Data;
using AdministrationLib.Document;
using Xunit;

namespace AdministrationLib.Tests
{
    public class CommentReadRelateTests : Database
    {
        [Fact]
        public void CommentsAreAddedFoundUpdatedAndDeleted()
        {
            Login("201");
            Comment comment = new Comment();
            // Comments take the logged-in user, so comment 1 belongs to 201 (Li, Finance) and
            // comment 2 to 101 (Office).
            Assert.Equal(1, comment.add("Office_Document", 5, "first"));
            Login("101");
            comment.add("Office_Document", 5, "second");
            comment.add("Office_Comment", 5, "other");
            Assert.Equal("first Li", string.Join(" ", comment.Find(1).Rows[0]["Content"], comment.Find(1).Rows[0]["UserName"]));
            // Only comments on Office_Document 5 are listed, newest first.
            DataTable list = comment.FindList("Office_Document", 5);
            Assert.Equal(new[] { "second", "first" }, Column(list, "Content"));
            Assert.Equal(new[] { "Office", "Finance" }, Column(list, "DepartmentName"));

            Assert.Equal(1, comment.Update(1, "first, edited"));
            Assert.Equal(1, comment.Update(2, "second, edited", "101"));
            Assert.Equal(new[] { "second, edited", "first, edited" }, Column(comment.FindList("Office_Document", 5), "Content"));
            Assert.Equal(1, comment.Delete(1));
            // Every add, update and delete writes one Office_Comment log row, in call order.
            Assert.Equal(new[] { "Add", "Add", "Add", "Update", "Update", "Delete" }, Column(Query("SELECT OperatorType FROM System_Log WHERE TableName='Office_Comment' ORDER BY ID"), "OperatorType"));
            // Delete1 removes the remaining comment of Office_Document 5, leaving only the one on
            // another table.
            Assert.Equal(1, comment.Delete1("Office_Document", 5));
            Assert.Equal(new[] { "other" }, Column(Query("SELECT Content FROM Office_Comment"), "Content"));
        }

        [Fact]
        public void AReadIsRecordedOncePerUserWithTheDocumentsComments()
        {
            long id = DocumentTests.Send("Plan", "201", "");
            new Comment().add("Office_Document", id, "one");
            new Comment().add("Office_Comment", id, "not of a document");
            Login("201");
            // A read records the document and each of its comments not yet recorded for the
            // reader. The first read logs document 1 and comment 1, the second adds comment 3 and
            // the third adds nothing. Comment 2 is skipped because its table is Office_Comment.
            new ReadLog().add("Office_Document", id.ToString());
            new Comment().add("Office_Document", id, "two");
            new ReadLog().add("Office_Document", id.ToString());
            new ReadLog().add("Office_Document", id.ToString());
            Assert.Equal(new[] { "Office_Document 1", "Office_Comment 1", "Office_Comment 3" },
                Column(Query("SELECT DataTable+' '+Convert(varchar(20),CID) AS R FROM Office_ReadLog WHERE ReadUserID=201 ORDER BY ID"), "R"));
        }

        [Fact]
        public void ReadersAndRecipientsAreListed()
        {
            AddUser("203", "Sun", "1");
            AddUser("204", "Zhou", "1");
            // User 204 is given an empty Account and is expected in none of the lists below.
            Execute("UPDATE System_Users SET Account='' WHERE UserID=204");
            Execute("INSERT INTO System_RoleUser (RoleID, UserID) VALUES (9, 203)");
            long id = DocumentTests.Send("Plan", "101", "2");
            // Role 9 adds user 203 as a recipient besides those of the send call.
            new RelateUser().add("9", "Office_Document_C", id.ToString(), "3", "9");
            Login("201");
            new ReadLog().add("Office_Document", id.ToString());
            Login("203");
            new ReadLog().add("Office_Document", id.ToString());

            ReadLog log = new ReadLog();
            // Readers are listed with the newest read first. Type 1 gives readers, type 2 gives
            // recipients who have not read, and null gives all four, with ReadDate filled for
            // readers.
            Assert.Equal(new[] { "Sun", "Li" }, Column(log.queryReadLog(" And A.DataTable='Office_Document'"), "ReadUserName"));
            Assert.Equal(new[] { "101", "203", "201", "202" }, Column(log.queryLog(id.ToString(), "Office_Document", null), "UserID"));
            Assert.Equal(new[] { "203", "201" }, Column(log.queryLog(id.ToString(), "Office_Document", "1"), "UserID"));
            Assert.Equal(new[] { "101", "202" }, Column(log.queryLog(id.ToString(), "Office_Document", "2"), "UserID"));
            Assert.False(string.IsNullOrEmpty(log.queryLog(id.ToString(), "Office_Document", "1").Rows[0]["ReadDate"].ToString()));

            new RelateUser().add("10", "Notice", "1", "0", "0");
            // A type 0 entry stands for everyone, so the notice reaches the same four users.
            Assert.Equal(4, log.queryLog("1", "Notice", null).Rows.Count);
            // Deleting read-log row 1 removes Li's read and leaves Sun's.
            Assert.Equal(1, log.delete("1"));
            Assert.Equal(new[] { "Sun" }, Column(log.queryReadLog(null), "ReadUserName"));
        }

        [Fact]
        public void RelatedUsersAreAddedNamedAndDeleted()
        {
            Execute("INSERT INTO System_Roles (RoleID, RoleName) VALUES (9, 'Managers')");
            Execute("INSERT INTO Register_TrainingClass (ID, TrainingClassName) VALUES (4, 'Safety')");
            RelateUser relate = new RelateUser();
            // getMaxID gives 1 while the table is empty and 2 once RID 1 exists.
            Assert.Equal(1, relate.getMaxID());
            Assert.Equal(100, relate.add("1", "Notice", "5", "1", "201,202"));
            // A repeated ID adds no row, whether inside "1,2,1" (Code 2) or as user 201 again. RID
            // 1 therefore ends with 2 users, 2 departments, role 9, class 4 and the everyone
            // entry, which is 7 rows.
            Assert.Equal(2, relate.add("Notice", "5", "2", "1,2,1").Code);
            relate.add("Notice", "5", "1", "201");
            relate.add("Notice", "5", "3", "9");
            relate.add("Notice", "5", "51", "4");
            relate.add("Notice", "5", "0", "0");
            Assert.Equal(7L, Scalar("SELECT COUNT(*) FROM Office_RelateUser WHERE RID=1"));
            Assert.Equal(2, relate.getMaxID());

            string names;
            Assert.Equal("201,202", relate.getRelateID("1", "Notice", "1"));
            Assert.Equal("1,2", relate.getRelateID("1", "Notice", "2", out names));
            Assert.Equal("Office,Finance", names);
            Assert.Equal(new[] { "所有人", "Li", "Zhao", "Office", "Finance", "Managers", "Safety" }, Column(relate.getRelateName("1", null, "5", "Notice"), "RelateName"));
            Assert.Equal(new[] { "所有人", "Li", "Zhao", "Office", "Finance", "Managers", "所有人" }, Column(relate.Query(" And A.RelateID=5", "Notice"), "RelateName"));
            Execute("UPDATE System_Users SET MobilePhone='' WHERE UserID=202");
            // The table argument Not is expected to match the Notice rows, and 202 drops out once
            // its MobilePhone is blank.
            Assert.Equal(new[] { "101", "201" }, Column(new RelateUser().getRelateUserMobile("5", "Not"), "UserID"));

            // Starting from 7 rows, removing 202's row, row 1 and row 4 leaves 4 for delRelateID.
            // Del(2) finds nothing because row 2 was 202's.
            Assert.Equal(1, relate.DelCID("5", "Notice", "1", "202"));
            Assert.Equal(1, relate.delete("1"));
            Assert.Equal(0, relate.Del(2).Code);
            Assert.Equal(1, relate.Del(4).Code);
            relate.add("2", "Other", "6", "1", "101");
            Assert.Equal(4, relate.delRelateID("5", "Notice"));
            // With only a relate ID, the rows of every table are removed.
            Assert.Equal(1, relate.delRelateID("6"));
            relate.add("3", "Other", "7", "1", "101");
            Assert.Equal(1, relate.delRID("3"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Office_RelateUser"));
            Execute("INSERT INTO System_RoleUser (RoleID, UserID) VALUES (9, 201)");
            // Once 201 is in role 9, the role entry resolves to 201's mobile.
            relate.add("Notice", "8", "3", "9");
            Assert.Equal(new[] { "201" }, Column(relate.getRelateUserMobile("8", "Notice"), "UserID"));
        }
    }
}
