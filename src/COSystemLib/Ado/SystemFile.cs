/*
 * Works on the System_File attachment table; getFileId proposes the next file number as the
 * largest FileID plus one, which gives 1 when the table is empty.
 */
using System.Data;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统附件
    /// </summary>
    public class SystemFile : BusinessBase
    {
        public SystemFile()
            : base("System_File")
        {
        }

        /// <summary>
        /// 下一个可用的附件编号
        /// </summary>
        public long getFileId()
        {
            DataTable dt = new DataTable();
            DataSource.Query("SELECT ISNULL(MAX(FileID),0)+1 FROM System_File", dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 1;
        }
    }
}
