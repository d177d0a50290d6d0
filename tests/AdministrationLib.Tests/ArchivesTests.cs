/*
 * Tests the archives catalog tree, rolls and files. Each test logs in as user 101 from the
 * constructor, then drives ArchivesCatalog, ArchivesRoll and ArchivesFile through their add,
 * update, delete and find methods. It checks the Administration_Archives rows and System_Log
 * entries read back with Query and Scalar. The search methods take an optional SQL fragment
 * starting with " And ", which is applied beside their own field filters. Several checks expect
 * IDs to be handed out 1, 2, 3 in insert order.
 */
using System.Data;
using AdministrationLib.Archives;
using Xunit;

namespace AdministrationLib.Tests
{
    public class ArchivesTests : Database
    {
        public ArchivesTests()
        {
            Login("101");
        }

        /// <summary>
        /// Registers a roll whose roll number is "R-" plus archivesNum and asserts that one row was
        /// added. It returns MAX(ID), so it relies on IDs growing with each insert.
        /// </summary>
        private static long AddRoll(string rollType, string archivesNum, string title, string rollDate)
        {
            Assert.Equal(1, new ArchivesRoll().add(rollType, "R-" + archivesNum, archivesNum, title, "budget", "1", "paper", "inner", rollDate,
                "101", "2026", "10 years", "shelf 1", "content", "remark", "Wang"));
            return (long)Scalar("SELECT MAX(ID) FROM Administration_Archives_Roll");
        }

        [Fact]
        public void CatalogTreeIsKept()
        {
            ArchivesCatalog catalog = new ArchivesCatalog();
            // The root is inserted directly as layer 1. Adding Finance under father 1 is then
            // expected to yield ArchivesID 2 and Layer 2, and Office gets ID 3.
            Execute("INSERT INTO Administration_Archives (ArchivesID, ArchivesName, FatherArchivesID, Layer, IsLeaf, AncestorID) VALUES (1, 'Root', 0, 1, 0, 1)");
            Assert.Equal(1, catalog.add("Finance", "1", "1", "money"));
            Assert.Equal(1, catalog.add("Office", "1", "1", null));
            DataTable added = Query("SELECT ArchivesID, Layer, FatherArchivesID, Summary FROM Administration_Archives WHERE ArchivesName='Finance'");
            Assert.Equal("2 2 1 money", string.Join(" ", added.Rows[0].ItemArray));

            Assert.Equal(new[] { "Finance", "Office", "Root" }, Column(catalog.Query(null), "ArchivesName"));
            Assert.Equal(new[] { "Office" }, Column(catalog.Query(" And A.Layer=2 And A.ArchivesID>2"), "ArchivesName"));
            Assert.Equal(1, catalog.find("3"));
            Assert.Equal(0, catalog.find("9"));

            // Renaming node 3 and deleting node 2 leaves Archive room and Root.
            Assert.Equal(1, catalog.update("Archive room", "3"));
            Assert.Equal(1, catalog.delete("2"));
            Assert.Equal(new[] { "Archive room", "Root" }, Column(catalog.Query(null), "ArchivesName"));
        }

        [Fact]
        public void RollIsRegisteredUpdatedAndDeleted()
        {
            // An empty roll date is expected to be stored as 1900-1-1, and RollID is numbered 1, 2
            // in the order the rolls are added.
            long id = AddRoll("2", "A-1", "Budget 2026", "");
            AddRoll("2", "A-2", "Plans", "2026-05-01");
            DataTable rolls = Query("SELECT RollID, RollType, RollTitle, RollDate, RollForm, RegisterPerson FROM Administration_Archives_Roll ORDER BY ID");
            Assert.Equal("1 2 Budget 2026 1900-1-1 paper Wang", string.Join(" ", rolls.Rows[0].ItemArray));
            Assert.Equal(2L, rolls.Rows[1]["RollID"]);

            // Null arguments leave RollDate and ArchivesNum as they were, while the single empty
            // string clears RollForm, hence the double space in the expected text.
            Assert.Equal(1, new ArchivesRoll().update(null, null, "Budget 2027", null, null, null, null, "", null, null, null, null, null, null, id.ToString()));
            DataTable updated = Query("SELECT RollTitle, RollForm, RollDate, ArchivesNum FROM Administration_Archives_Roll WHERE ID=" + id);
            Assert.Equal("Budget 2027  1900-1-1 A-1", string.Join(" ", updated.Rows[0].ItemArray));

            // A string ID and a long ID are both accepted. The first log row is a Delete, so
            // neither the adds nor the update are expected to be logged.
            Assert.Equal(1, new ArchivesRoll().delete("2"));
            Assert.Equal(1, new ArchivesRoll().delete(id));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Administration_Archives_Roll"));
            Assert.Equal("Administration_Archives_Roll Delete", string.Join(" ", Query("SELECT TableName, OperatorType FROM System_Log").Rows[0].ItemArray));
        }

        [Fact]
        public void RollsAreFoundByRollAndByFileConditions()
        {
            Execute("INSERT INTO Administration_Archives (ArchivesID, ArchivesName, Layer) VALUES (2, 'Finance', 1)");
            AddRoll("2", "A-1", "Budget 2026", "");
            AddRoll("2", "A-2", "Plans", "");
            AddRoll("3", "B-1", "Budget 2025", "");
            long attachment;
            // The file goes into roll 1 (Budget 2026, type 2), so file-based searches reach only
            // that roll.
            new ArchivesFile().add("1", "1", "F-7", "Salary table", "Finance office", "", "", null, "", "salary", "Wang", out attachment);

            ArchivesRoll roll = new ArchivesRoll();
            // Roll type 2 with the title fragment Budget excludes Budget 2025, which is type 3. In
            // the next call the empty strings add no filter, while R-A-2 and RollID>1 pick Plans.
            Assert.Equal(new[] { "Budget 2026" }, Column(roll.findByRollCondition(null, "2", null, "Budget"), "RollTitle"));
            Assert.Equal(new[] { "Plans" }, Column(roll.findByRollCondition(" And a.RollID>1", "", "R-A-2", ""), "RollTitle"));
            DataTable found = roll.findRoll(" And A.RollType='2'");
            Assert.Equal(new[] { "Finance", "Finance" }, Column(found, "ArchivesName"));
            // The file number, title, department and the keyword fragment "sal" all match the
            // salary file. With roll type 3, the same file number finds nothing.
            Assert.Equal(new[] { "Budget 2026" }, Column(roll.findByFileCondition(null, "2", "F-7", "Salary", "Finance office", "sal"), "RollTitle"));
            Assert.Empty(roll.findByFileCondition(null, "3", "F-7", null, null, null).Rows);
        }

        [Fact]
        public void FileIsRegisteredInARollUpdatedAndDeleted()
        {
            // Because FileID 4 already exists, passing an accessory ("3") is expected to create
            // attachment 5, the next FileID.
            Execute("INSERT INTO System_File (FileID) VALUES (4)");
            long attachment;
            Assert.Equal(1L, new ArchivesFile().add("1", "1", "F-1", "Salary", "Wang", "", "", "3", "", "pay", "Wang", out attachment));
            Assert.Equal(5L, attachment);
            Assert.Equal(2L, new ArchivesFile().add("1", "2", "F-2", "Plans", "Li", "2026-01-02", "7", null, "2", null, "Li", out attachment));
            DataTable files = Query("SELECT FileID, RollID, FileDate, FilePageAmount, FileCounts, FileAccessory FROM Administration_Archives_File ORDER BY ID");
            // The blank date, page amount and count are expected to read back as 1900-1-1, 0 and
            // 0, with FileAccessory holding 5. Each add writes one log row.
            Assert.Equal("1 1 1900-1-1 0 0 5", string.Join(" ", files.Rows[0].ItemArray));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM System_Log WHERE TableName='Administration_Archives_File'"));

            // Only the title changes, while FilePageAmount stays 0 and PageIndex reads empty.
            Assert.Equal(1, new ArchivesFile().update(null, null, "Salary 2026", null, null, "", null, null, null, "1"));
            Assert.Equal("Salary 2026 0 ", string.Join(" ", Query("SELECT FileTitle, FilePageAmount, PageIndex FROM Administration_Archives_File WHERE ID=1").Rows[0].ItemArray));
            Assert.Equal(1, new ArchivesFile().delete("1"));
            Assert.Equal("Plans", Scalar("SELECT FileTitle FROM Administration_Archives_File"));
        }

        [Fact]
        public void FilesAreFoundInARoll()
        {
            AddRoll("2", "A-1", "Budget 2026", "");
            AddRoll("3", "B-1", "Plans", "");
            long attachment;
            new ArchivesFile().add("1", "1", "F-1", "Salary table", "Finance", "", "", null, "", "pay", "Wang", out attachment);
            new ArchivesFile().add("1", "2", "F-2", "Bonus table", "Office", "", "", null, "", "bonus", "Wang", out attachment);
            new ArchivesFile().add("2", "1", "F-3", "Salary plan", "Finance", "", "", null, "", "pay", "Wang", out attachment);

            ArchivesFile file = new ArchivesFile();
            // The filters match fragments. F, Salary, Fin and pay together pick only Salary table,
            // and "table" alone picks both roll-1 files. An empty roll ID with RollType='3'
            // reaches Salary plan in roll 2.
            Assert.Equal(new[] { "Salary table" }, Column(file.findByRollId("1", "F", "Salary", "Fin", "pay"), "FileTitle"));
            Assert.Equal(2, file.findByRollId("1", null, "table", null, null).Rows.Count);
            Assert.Equal(new[] { "Salary plan" }, Column(file.findByRollId("", null, "Salary", null, null, " And R.RollType='3'"), "FileTitle"));
        }
    }
}
