/*
 * Tests the Contact and Group classes against the database that Database rebuilds for each test.
 * Each test logs in as a seeded user, adds contacts through AddContact, and checks the results
 * with raw SQL and with the classes' own queries. Which contacts a user sees depends on that
 * user's departments, on a session value and on a parameter row changed partway through a test.
 * The order of the Login, Execute and query calls inside a test therefore decides what each
 * assertion sees.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using AdministrationLib.Public;
using Xunit;

namespace AdministrationLib.Tests
{
    public class ContactTests : Database
    {
        /// <summary>
        /// Logs in first, so the contact is created by userID. The second argument ends up as
        /// IsInner 0 and the last one as IsPublic. The new ID is read back as MAX(ID), which works
        /// because every test starts on a new database and adds rows one at a time. The (long) cast
        /// needs the cell to come back as a boxed Int64.
        /// </summary>
        private static long AddContact(string userID, string name, string isPublic)
        {
            Login(userID);
            Assert.Equal(1, new Contact().add(name, "0", "Mr", "Clerk", "Sales", "138", "", "010", "", "", "", "a@b.c", "ACME", "", "", "", "", isPublic));
            return (long)Scalar("SELECT MAX(ID) FROM Office_Contact");
        }

        /// <summary>
        /// Sorts in place with ordinal order, so "Mine" &lt; "Public of Li" &lt; "Zhao" whatever
        /// the culture. It is used where the test does not assert Query's row order.
        /// </summary>
        private static string[] Sorted(string[] values)
        {
            Array.Sort(values, StringComparer.Ordinal);
            return values;
        }

        [Fact]
        public void MyContactsAreKept()
        {
            long others = AddContact("201", "Other", "1");
            long mine = AddContact("101", "Zhang", "0");
            // Log row 2 is expected to belong to the second add, which user 101 made, and to be
            // typed Insert.
            Assert.Equal("Zhang 0 101 Insert", string.Join(" ", Query("SELECT A.UserName, A.IsInner, L.UserID, L.LoggerType FROM Office_Contact A, System_Log L WHERE A.ID=" + mine + " AND L.ID=2").Rows[0].ItemArray));
            Contact contact = new Contact();
            // Null arguments leave columns as they are, so Department stays Sales. The empty
            // string clears Company, and the second-to-last argument sets IsPublic to 1. The
            // double spaces in the expected row below are the cleared Company and Email.
            Assert.Equal(1, contact.update("Zhang San", null, null, null, null, null, null, null, null, null, null, "", null, null, null, null, "1", mine.ToString()));
            Assert.Equal(1, contact.upInfo(new Hashtable { { "Email", "" }, { "Zip", "100" } }, mine.ToString()));
            Assert.Equal("Zhang San  1  100 Sales", string.Join(" ", Query("SELECT UserName, Company, IsPublic, Email, Zip, Department FROM Office_Contact WHERE ID=" + mine).Rows[0].ItemArray));
            // An empty Hashtable is expected to return -100, not 0.
            Assert.Equal(-100, contact.upInfo(new Hashtable(), mine.ToString()));

            Execute("INSERT INTO System_GroupList (GroupID, ContactID) VALUES (1, " + mine + ")");
            // Only the logged-in user's own contact is removed, together with its System_GroupList
            // link. User 201's contact survives, yet the call still returns 1.
            Assert.Equal(1, contact.Delete(mine + "," + others));
            Assert.Equal(new[] { "Other" }, Column(Query("SELECT UserName FROM Office_Contact"), "UserName"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM System_GroupList"));
        }

        [Fact]
        public void TheAddressBookHasMineAndThePublicOnesInScope()
        {
            AddContact("201", "Public of Li", "1");
            AddContact("202", "Private of Zhao", "0");
            AddContact("101", "Mine", "0");
            // An inner, public contact created by user 202. The list shows it under user 202's
            // current name, not 'old name', along with that user's department and mobile number.
            Execute("INSERT INTO Office_Contact (UserName, IsInner, IsPublic, Jobs, CreateUserID) VALUES ('old name', 1, 1, 'old job', 202)");
            Login("101");
            // User 101 is only in department 1, so neither user 201's public contact nor the inner
            // one from department 2 is in scope.
            Assert.Equal(new[] { "Mine" }, Column(new Contact().Query(null), "UserName"));

            // The extra department link brings department 2 into scope, but user 202's private
            // contact still stays out.
            Execute("INSERT INTO System_UserDepartment (UserID, DepartmentID) VALUES (101, 2)");
            Assert.Equal(new[] { "Mine", "Public of Li", "Zhao" }, Sorted(Column(new Contact().Query(null), "UserName")));
            DataRow company = new Contact().Query(" And A.IsInner=1").Rows[0];
            Assert.Equal("Finance 139202 公司", string.Join(" ", company["Department"], company["MobilePhone"], company["InnerName"]));

            // Login comes before the session value because each Login replaces the whole session
            // and would drop ManageDepartmentsID.
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValue) VALUES ('10109015', '2')");
            Login("101");
            System.Web.HttpContext.Current.Session["ManageDepartmentsID"] = "1";
            Assert.Equal(new[] { "Mine" }, Column(new Contact().Query(null), "UserName"));
            // With the parameter at 3, disabling department 2 again limits the list to Mine.
            // Re-enabling it brings all three rows back.
            Execute("UPDATE System_ParamValue SET ParamValue='3'");
            Execute("UPDATE System_Department SET Status=0 WHERE DepartmentID=2");
            Assert.Equal(new[] { "Mine" }, Column(new Contact().Query(null), "UserName"));
            Execute("UPDATE System_Department SET Status=1");
            Assert.Equal(3, new Contact().Query(null).Rows.Count);
        }

        [Fact]
        public void GroupsAreKeptWithTheirMembers()
        {
            long pub = AddContact("201", "Public", "1");
            AddContact("201", "Private", "0");
            long mine = AddContact("101", "Mine", "0");
            // add returns 1 and then 2, and later calls pass those values back as group IDs.
            Group group = new Group();
            Assert.Equal(1, group.add("Friends", "Office_Contact", "0"));
            Assert.Equal(2, group.add("Work", "Office_Contact", "0"));
            Assert.Equal(1, group.update("Family", "Office_Contact", "1", "1"));
            // Contact 99 does not exist, so only 2 of the 3 IDs count. The next call leaves group
            // 1 holding just the user's own contact, as GroupQuery shows below.
            Assert.Equal(2L, group.SetGroupAgent(pub + "," + mine + ",99", "1"));
            Assert.Equal(1L, group.SetGroupAgent(mine.ToString(), "1"));
            // User 999 does not exist, so 2 count. The empty list that follows clears group 2's
            // users and returns 0.
            Assert.Equal(2L, group.SetGroupAgentUsers("201,202,999", "2"));
            Assert.Equal(0L, group.SetGroupAgentUsers("", "2"));
            Assert.Equal(1L, group.SetGroupAgent(pub.ToString(), "2"));

            // GroupNum counts each group's members: Family holds Mine and Work holds the public
            // contact.
            DataTable counted = group.Query(null);
            Assert.Equal("Family 1;Work 1", string.Join(";", Column(counted, "Name").Zip(Column(counted, "GroupNum"), (n, c) => n + " " + c)));
            Assert.Equal(new[] { "Family", "Work" }, Column(group.MyGroup(null), "Name"));
            // GroupQuery lists the contacts user 101 can see, leaving out user 201's private one.
            // IsGroup is 1 for members of group 1.
            DataTable contacts = new Contact().GroupQuery("1");
            Assert.Equal("Public 0;Mine 1", string.Join(";", Column(contacts, "UserName").Zip(Column(contacts, "IsGroup"), (n, g) => n + " " + g)));
            // As user 201, every call on user 101's groups returns 0. Group 1 is still there
            // afterwards for user 101 to delete.
            Login("201");
            Assert.Empty(group.MyGroup(null).Rows);
            Assert.Equal(0, group.Delete("1"));
            Assert.Equal(0L, group.SetGroupAgent(pub.ToString(), "1"));
            Assert.Equal(0L, group.SetGroupAgentUsers("", "1"));
            Assert.Equal(0, group.update("Mine", "Office_Contact", "0", "1"));
            Login("101");
            Assert.Equal(2, group.Delete("1"));
            Assert.Equal(new[] { "Work" }, Column(group.MyGroup(null), "Name"));
            Assert.Equal(4L, Scalar("SELECT COUNT(*) FROM System_Log WHERE TableName='System_Group'"));
        }
    }
}
