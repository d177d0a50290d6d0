/*
 * Stores and searches the individual documents held in archive rolls, in table
 * Administration_Archives_File. The two findByRollId overloads build a SQL string from optional
 * filters and skip any that are null or empty; the second also joins the roll table so a caller's
 * raw condition can test roll columns. add reserves an id of MAX(FileID) plus one through
 * getMaxBusinessId and an attachment id from SystemFile, then submits the collected parameters
 * with a business log entry. delete and update pick their row by the Id column, not FileID.
 */
using System;
using System.Linq;
using COSystemLib;
using System.Data;
using COSystemLib.Base;
using COSystemLib.Ado;
namespace AdministrationLib.Archives
{
    /// <summary>
    ///		档案文件
    /// </summary>
    public class ArchivesFile : BusinessBase
    {
        #region "构造函数"
        public ArchivesFile()
            : base("Administration_Archives_File")
        {
        }

        /// <summary>
        /// rollId must match exactly, while the other four filters are substring LIKE tests;
        /// EscapeSql only doubles quotes, so a % or _ in the input still acts as a wildcard.
        /// Results come back in database order.
        /// </summary>
        public DataTable findByRollId(string rollId, string fileNum, string fileTitle, string fileDuty, string fileKeyWords)
        {
            string sql = " select a.* from " + TableName + " a  where 1=1 \n";
            if (rollId != null && rollId != "")
            {
                sql = sql + " and a.rollId = '" + EscapeSql(rollId) + "'  \n";
            }
            if (fileNum != null && fileNum != "")
            {
                sql = sql + " and a.fileNum  like '%" + EscapeSql(fileNum) + "%'  \n";
            }
            if (fileTitle != null && fileTitle != "")
            {
                sql = sql + " and a.fileTitle like '%" + EscapeSql(fileTitle) + "%'  \n";
            }
            if (fileDuty != null && fileDuty != "")
            {
                sql = sql + " and a.fileDuty  like '%" + EscapeSql(fileDuty) + "%'  \n";
            }
            if (fileKeyWords != null && fileKeyWords != "")
            {
                sql = sql + " and a.fileKeyWords like '%" + EscapeSql(fileKeyWords) + "%'  \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Same filters as the overload above, plus a left join to Administration_Archives_Roll
        /// under alias R, which matters only to Condition because just a.* is selected. Condition
        /// goes last and must start with AND or OR.
        /// </summary>
        public DataTable findByRollId(string rollId, string fileNum, string fileTitle, string fileDuty, string fileKeyWords, string Condition)
        {
            string sql = @" select a.* from Administration_Archives_File a 
Left Join Administration_Archives_Roll R On A.RollID=R.RollID where 1=1 
";
            if (rollId != null && rollId != "")
            {
                sql = sql + " and a.rollId = '" + EscapeSql(rollId) + "'  \n";
            }
            if (fileNum != null && fileNum != "")
            {
                sql = sql + " and a.fileNum  like '%" + EscapeSql(fileNum) + "%'  \n";
            }
            if (fileTitle != null && fileTitle != "")
            {
                sql = sql + " and a.fileTitle like '%" + EscapeSql(fileTitle) + "%'  \n";
            }
            if (fileDuty != null && fileDuty != "")
            {
                sql = sql + " and a.fileDuty  like '%" + EscapeSql(fileDuty) + "%'  \n";
            }
            if (fileKeyWords != null && fileKeyWords != "")
            {
                sql = sql + " and a.fileKeyWords like '%" + EscapeSql(fileKeyWords) + "%'  \n";
            }
            if (Condition != null)
                sql += Condition;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        #endregion

        #region "内部方法"

        /// <summary>
        ///	获取最大的业务编码
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            // ISNULL turns an empty table into 0, so the first file gets id 1.
            string sql = " SELECT ISNULL(MAX(FileID),0) AS MaxID FROM " + this.TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            // Falls back to the base implementation only when the query yields no row at all.
            if (!((dt == null) || (dt.Rows.Count <= 0)))
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            else
                return base.getMaxBusinessId();

        }

        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        #endregion

        #region "公开方法"
        /// <summary>
        ///	增加记录
        /// </summary>
        /// <returns></returns>
        public long add(string rollId, string fileSequence, string fileNum, string fileTitle,
            string fileDuty, string fileDate, string filePageAmount, string PageIndex,string fileCounts, string fileKeyWords,
            string registerPerson,out long outFileId)
        {
            // The id is MAX(FileID)+1, read before the insert; with 41 as the highest FileID the
            // new file gets 42.
            long fileID = getMaxBusinessId() + 1;


            // The attachment id is fetched before the insert and stored in fileAccessory;
            // outFileId stays -1 unless the insert succeeds.
            long attachFileID = new SystemFile().getFileId(); //原附件编号               
            outFileId = -1;


            Parameters.addParameter("@fileId", PublicFuction.CNullToStr(fileID));
            Parameters.addParameter("@rollId", rollId);
            // Each optional field is added only when it is not null, so a null value leaves that
            // column out of the insert.
            if (fileSequence != null)
            {
                Parameters.addParameter("@fileSequence", fileSequence);
            }
            if (fileNum != null)
            {
                Parameters.addParameter("@fileNum", fileNum);
            }
            if (fileTitle != null)
            {
                Parameters.addParameter("@fileTitle", fileTitle);
            }
           
            if (fileDuty != null)
            {
                Parameters.addParameter("@fileDuty", fileDuty);
            }

            if (fileDate != null)
            {
                // An empty date string is replaced with 1900-1-1 so the column still receives a
                // date; null still omits it.
                fileDate = fileDate.Equals("") ? "1900-1-1" : fileDate;
                Parameters.addParameter("@fileDate", fileDate);
            }
            if (filePageAmount != null)
            {
                // An empty page amount becomes 0; fileCounts below follows the same rule.
                filePageAmount = filePageAmount.Equals("") ? "0" : filePageAmount;
                Parameters.addParameter("@filePageAmount", filePageAmount);
            }

            if (PageIndex != null)
            {
                Parameters.addParameter("@PageIndex", PageIndex);
            }

            if (fileCounts != null)
            {
                fileCounts = fileCounts.Equals("") ? "0" : fileCounts;
                Parameters.addParameter("@fileCounts", fileCounts);
            }

            if (fileKeyWords != null)
            {
                Parameters.addParameter("@fileKeyWords", fileKeyWords);
            }
            Parameters.addParameter("@registerPerson", registerPerson);
            Parameters.addParameter("@registerDateTime", PublicFuction.CDateToStr(System.DateTime.Now));
            Parameters.addParameter("@fileAccessory", PublicFuction.CNullToStr(attachFileID));             

            //记录业务日志
            long returnValue = submit(OperatorType.Add, LoggerType.BusinessLog);

            // On success the method returns the new file id rather than submit's result and hands
            // back the attachment id; a negative submit result is returned as it is.
            if (returnValue >= 0)
            {
                outFileId = attachFileID;
                returnValue = fileID;
            }
            
            return returnValue;
        }

        /// <summary>
        ///	删除记录
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(string Id)
        {
            // Selects the row by the Id column, not by the FileID value that add assigns.
            Parameters.addConditions("AND", "Id='" + EscapeSql(Id) + "'");

            return submit(OperatorType.Delete);
             
        }

        /// <summary>
        ///	修改记录
        /// </summary>     
        /// <returns></returns>
        public int update(string fileSequence, string fileNum, string fileTitle,
            string fileDuty, string fileDate, string filePageAmount, string PageIndex,string fileCounts,
            string fileKeyWords,string Id)
        {
            // Same null and empty-string rules as add, so a null argument leaves that column
            // unchanged.
            if (fileSequence != null)
            {
                Parameters.addParameter("@fileSequence", fileSequence);
            }
            if (fileNum != null)
            {
                Parameters.addParameter("@fileNum", fileNum);
            }
            if (fileTitle != null)
            {
                Parameters.addParameter("@fileTitle", fileTitle);
            }

            if (fileDuty != null)
            {
                Parameters.addParameter("@fileDuty", fileDuty);
            }
            if (fileDate != null)
            {
                fileDate = fileDate.Equals("") ? "1900-1-1" : fileDate;
                Parameters.addParameter("@fileDate", fileDate);
            }
            if (filePageAmount != null)
            {
                filePageAmount = filePageAmount.Equals("") ? "0" : filePageAmount;
                Parameters.addParameter("@filePageAmount", filePageAmount);
            }

            // PageIndex is the one field always sent: a null argument is passed as null instead of
            // being left out.
            if (PageIndex != null)
            {
                Parameters.addParameter("@PageIndex", PageIndex);
            }
            else
            {
                Parameters.addParameter("@PageIndex", null);
            }

            if (fileCounts != null)
            {
                fileCounts = fileCounts.Equals("") ? "0" : fileCounts;
                Parameters.addParameter("@fileCounts", fileCounts);
            }

            if (fileKeyWords != null)
            {
                Parameters.addParameter("@fileKeyWords", fileKeyWords);
            }
            // Rows are chosen by Id, and the change is submitted with a business log entry.
            Parameters.addConditions("AND", "Id='" + EscapeSql(Id) + "'");
            return submit(OperatorType.Update, LoggerType.BusinessLog);
        }

        #endregion

    }
}
