/*
 * Tests the shared data layer. BusinessBase submits inserts, updates and deletes built from its
 * parameters and conditions, and can log them. getMaxBusinessId reads the largest ID.
 * SystemParamValue, SystemUserPermission and ChangeDetail read single values with fallbacks. A
 * failing statement run through DataSource comes back as a ReturnCode.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;
using HumanResourceLib.HumanInfo;
using Xunit;

namespace AdministrationLib.Tests
{
    public class BaseTests : Database
    {
        [Fact]
        public void SubmitInsertsUpdatesAndDeletesTheRowsTheConditionsPickAndLogs()
        {
            Login("101");
            BusinessBase groups = new BusinessBase("System_Group");
            groups.Parameters.addParameter("@Name", "First");
            // A null parameter value is expected to be stored as DBNull.
            groups.Parameters.addParameter("@IsPublic", null);
            Assert.Equal(1, groups.submit(BusinessBase.OperatorType.Add));
            groups.Parameters.addParameter("@Name", "Second");
            // Add and Insert both insert a row. Only calls that name a LoggerType write to
            // System_Log, so the two-row log holds just this Insert and the Delete.
            Assert.Equal(1, groups.submit(BusinessBase.OperatorType.Insert, BusinessBase.LoggerType.BusinessLog));

            groups.Parameters.addParameter("@Name", "Renamed");
            // The condition limits the update to ID 2, so First keeps its name.
            groups.Parameters.addConditions("AND", "ID=2");
            Assert.Equal(1, groups.submit(BusinessBase.OperatorType.Update));
            Assert.Equal("First,Renamed", string.Join(",", Column(Query("SELECT Name FROM System_Group ORDER BY ID"), "Name")));
            Assert.Equal(DBNull.Value, Scalar("SELECT IsPublic FROM System_Group WHERE ID=1"));

            groups.Parameters.addConditions("AND", "Name='First'");
            Assert.Equal(1, groups.submit(BusinessBase.OperatorType.Delete, BusinessBase.LoggerType.Task));
            Assert.Equal("Renamed", Scalar("SELECT Name FROM System_Group"));

            DataTable log = Query("SELECT TableName, OperatorType, LoggerType, UserID FROM System_Log ORDER BY ID");
            Assert.Equal(2, log.Rows.Count);
            Assert.Equal("System_Group Insert BusinessLog 101", string.Join(" ", log.Rows[0].ItemArray));
            Assert.Equal("System_Group Delete Task 101", string.Join(" ", log.Rows[1].ItemArray));
            // Given a statement and SelectAll, submit returns the number of rows selected, here
            // the two users of department 2.
            Assert.Equal(2, groups.submit("SELECT * FROM System_Users WHERE DepartmentID=2", BusinessBase.OperatorType.SelectAll));
        }

        [Fact]
        public void GetMaxBusinessIdIsTheLargestIdOrZero()
        {
            // An empty table gives 0.
            Assert.Equal(0, new BusinessBase("Office_Contact").getMaxBusinessId());
            Assert.Equal(3, new BusinessBase("System_Users").getMaxBusinessId());
        }

        [Fact]
        public void ParamValueIsTheFirstStoredByOrderOrTheDefault()
        {
            Assert.Equal("1", new SystemParamValue().getParamValue("10052002", "1"));
            // The row with the lowest OrderID wins, even though it was inserted last.
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValue, OrderID) VALUES ('10052002', 'late', 2)");
            Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValue, OrderID) VALUES ('10052002', '0', 1)");
            Assert.Equal("0", new SystemParamValue().getParamValue("10052002", "1"));
        }

        [Fact]
        public void DocDepartmentsAreTheUsersOwnAndExtraDepartments()
        {
            Execute("INSERT INTO System_UserDepartment (UserID, DepartmentID) VALUES (201, 1)");
            // User 201's own department and the extra one are joined in ascending order, and an
            // unknown user gives "".
            Assert.Equal("1,2", new SystemUserPermission().getDocDepartmentsID("201"));
            Assert.Equal("", new SystemUserPermission().getDocDepartmentsID("999"));
        }

        [Fact]
        public void LastDepartmentChangeIsTheLatestOr1900()
        {
            Assert.Equal(new DateTime(1900, 1, 1), new ChangeDetail().GetLastDepartmentChange("201"));
            Execute("INSERT INTO HumanResource_ChangeDetail (UserID, DepartmentID, ChangeDate) VALUES (201, 2, '2026-03-01')");
            // The latest ChangeDate wins, not the last row inserted.
            Execute("INSERT INTO HumanResource_ChangeDetail (UserID, DepartmentID, ChangeDate) VALUES (201, 1, '2025-01-01')");
            Assert.Equal(new DateTime(2026, 3, 1), new ChangeDetail().GetLastDepartmentChange("201"));
        }

        [Fact]
        public void AFailingStatementGivesCodeMinus100AndTheError()
        {
            // The error comes back as code -100 with the database message instead of being thrown.
            ReturnCode rc = DataSource.Execute("INSERT INTO No_Such_Table (ID) VALUES (1)");
            Assert.Equal(-100, rc.Code);
            Assert.Contains("No_Such_Table", rc.Message);
        }
    }
}
