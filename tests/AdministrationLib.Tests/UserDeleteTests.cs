/*
 * Tests UserDelete's hide, withdraw and restore paths on documents sent through
 * DocumentTests.Send. Received logs in as the given user and returns the titles of that user's
 * received list, newest first. It leaves that user logged in, so the next call runs as the same
 * user. Hides by a receiver stay per user, and a sender's withdrawal reaches only receivers who
 * have not read the document.
 */
using System.Collections;
using AdministrationLib.Document;
using Xunit;

namespace AdministrationLib.Tests
{
    public class UserDeleteTests : Database
    {
        private static string[] Received(string userID)
        {
            Login(userID);
            return Column(new Document.Document().queryMyReceive((string)null), "Title");
        }

        [Fact]
        public void AReceiverHidesDocumentsFromHisOwnList()
        {
            long a = DocumentTests.Send("A", "", "2");
            long b = DocumentTests.Send("B", "", "2");
            DocumentTests.Send("C", "", "2");
            DocumentTests.Send("D", "", "2");
            Login("201");
            // The comma list hides both documents and returns 2.
            Assert.Equal(2, new UserDelete().DelDocument(a + "," + b));
            Assert.Equal(new[] { "D", "C" }, Received("201"));
            // DelDocumentAll hides whatever a search Hashtable or a raw filter matches, in the
            // same two forms that queryMyReceive takes.
            Assert.Equal(1, new UserDelete().DelDocumentAll(new Hashtable { { "@Title", "C" } }));
            Assert.Equal(new[] { "D" }, Received("201"));
            Assert.Equal(1, new UserDelete().DelDocumentAll(" And A.Title='D'"));
            Assert.Empty(Received("201"));
            // User 202 still sees all four, because hiding affects only the user who did it.
            Assert.Equal(new[] { "D", "C", "B", "A" }, Received("202"));
        }

        [Fact]
        public void TheSenderWithdrawsHisOwnDocumentsFromUnreadReceivers()
        {
            long a = DocumentTests.Send("A", "", "2", timeMsg: "1");
            long b = DocumentTests.Send("B", "", "2", timeMsg: "1");
            Login("202");
            long id;
            // User 202 sends C to user 201, so C is not user 101's document.
            new Document.Document().Send(new Hashtable { { "Title", "C" }, { "Status", "1" } }, "201", "", "", "", out id);
            Login("201");
            new ReadLog().add("Office_Document", a.ToString());
            Login("101");
            Assert.Equal(1, new UserDelete().Del(a.ToString(), "Office_Document_Send"));
            // Withdrawing another user's document returns 0. In the filter below only B, which
            // user 101 sent, counts.
            Assert.Equal(0, new UserDelete().Del(id.ToString(), "Office_Document_Send"));
            Assert.Equal(1, new UserDelete().DelCondtion(" And A.ID IN(" + b + "," + id + ")", "Office_Document_Send"));

            Assert.Empty(new Document.Document().query(null).Rows);
            // User 201 read A before the withdrawal and keeps it, plus C from user 202. User 202
            // had read nothing and loses both.
            Assert.Equal(new[] { "A", "C" }, Received("201"));
            Assert.Empty(Received("202"));
            // Received left user 202 logged in, so this is user 202's sent list.
            Assert.Equal(new[] { "C" }, Column(new Document.Document().query(null), "Title"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM System_TimeMessage WHERE WorkID IN(" + a + "," + b + ")"));
        }

        [Fact]
        public void DeletesAreRestored()
        {
            long a = DocumentTests.Send("A", "", "2");
            Login("201");
            new UserDelete().DelDocument(a.ToString());
            new ReadLog().add("Office_Document", a.ToString());
            Login("202");
            new UserDelete().DelDocument(a.ToString());
            Login("201");
            // With one argument Del takes Office_UserDelete row IDs. Row 2 is user 202's hide, so
            // user 201 gets 0, and row 1 is user 201's own.
            Assert.Equal(0, new UserDelete().Del("2"));
            Assert.Equal(1, new UserDelete().Del("1"));
            Assert.Equal(new[] { "A" }, Received("201"));
            Assert.Empty(Received("202"));
            // This runs as user 202, whom Received logged in. It returns 2, brings A back for user
            // 202 and leaves no read-log rows, including the one user 201 wrote.
            Assert.Equal(2, new UserDelete().InitDoc(a.ToString()));
            Assert.Equal(new[] { "A" }, Received("202"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Office_ReadLog"));
        }
    }
}
