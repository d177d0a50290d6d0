/*
 * Handles archive rolls, the folders that group files, in table Administration_Archives_Roll.
 * Three search methods build SQL text from an optional raw condition and optional filters, and
 * each orders by rollNum then archivesNum. findByRollCondition joins users and departments,
 * findRoll joins the category table to add its names, and findByFileCondition searches rolls
 * through the files they contain. add takes MAX(RollID)+1 from getMaxBusinessId as the new roll id
 * and submits optional fields only when given. update and the two delete overloads choose rows by
 * Id, rollId or id.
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
    ///		档案卷库
    /// </summary>
    public class ArchivesRoll : BusinessBase
    {
        #region "构造函数"
        public ArchivesRoll()
            : base("Administration_Archives_Roll")
        {
        }

        /// <summary>
        /// 按条件查找档案
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="rollType"></param>
        /// <param name="rollNum"></param>
        /// <param name="rollTitle"></param>
        /// <returns></returns>
        public DataTable findByRollCondition(string condition, string rollType, string rollNum, string rollTitle)
        {
            // Only a.* is returned, so the joins to system_users and System_Department serve only
            // the caller's condition; rollPerson is compared as text with the user id, hence the
            // convert to varchar(20).
            string sql = @" select a.* from Administration_Archives_Roll a  
 Left Join system_users b on a.rollPerson=convert(varchar(20),b.userId) 
 left join System_Department dd on a.DepartmentID=dd.DepartmentID 
  Where 1=1 
";
            // condition is appended before the other filters and must begin with AND or OR; null
            // skips it.
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // rollType and rollNum must match exactly, while rollTitle is a substring LIKE test;
            // null or empty arguments add no filter.
            if (rollType != null && rollType != "")
            {
                sql = sql + " and a.rollType = '" + EscapeSql(rollType) + "'  \n";
            }
            if (rollNum != null && rollNum != "")
            {
                sql = sql + " and a.rollNum = '" + EscapeSql(rollNum) + "'  \n";
            }
            if (rollTitle != null && rollTitle != "")
            {
                sql = sql + " and a.rollTitle like '%" + EscapeSql(rollTitle) + "%'  \n";
            }
            sql +=@" Order By A.rollNum,A.archivesNum 
 ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查找档案
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable findRoll(string Condition)
        {
            // The join matches RollType against the category id rendered as text, adding that
            // category's ArchivesName and AncestorName to each roll row; a roll with no matching
            // category gets nulls there.
            string sql = @" select a.*,C.ArchivesName,C.AncestorName from Administration_Archives_Roll a  
 Left Join Administration_Archives C On A.RollType=Convert(varchar(20),C.ArchivesID) 
 Where 1=1 ";
            if (Condition != null)
            {
                sql = sql + Condition + "\n";
            }
            sql += @" Order By A.rollNum,A.archivesNum 
 ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据类型查询卷夹数据
        /// </summary>
        /// <param name="rollType"></param>
        /// <returns></returns>
        public DataTable findByFileCondition(string condition, string rollType, string fileNum, string fileTitle, string fileDuty, string fileKeyWords)
        {
            // distinct collapses a roll that matches several files into one row. A roll with no
            // files still appears while no file filter is set, but any filter on b drops it, since
            // its b columns are null.
            string sql = @"  select distinct a.* from Administration_Archives_Roll a   left join "
            + "Administration_Archives_File b on a.rollId=b.rollId  Where 1=1 \n";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }

            if (rollType != null && rollType != "")
            {
                sql = sql + " and a.rollType = '" + EscapeSql(rollType) + "'  \n";
            }
            // fileNum and fileDuty are exact matches here, unlike the LIKE tests
            // ArchivesFile.findByRollId uses for the same columns.
            if (fileNum != null && fileNum != "")
            {
                sql = sql + " and b.fileNum = '" + EscapeSql(fileNum) + "'  \n";
            }
            if (fileTitle != null && fileTitle != "")
            {
                sql = sql + " and b.fileTitle like '%" + EscapeSql(fileTitle) + "%'  \n";
            }
            if (fileDuty != null && fileDuty != "")
            {
                sql = sql + " and b.fileDuty = '" + EscapeSql(fileDuty) + "'  \n";
            }
            if (fileKeyWords != null && fileKeyWords != "")
            {
                sql = sql + " and b.fileKeyWords like '%" + EscapeSql(fileKeyWords) + "%'  \n";
            }
            sql += @" Order By A.rollNum,A.archivesNum 
 ";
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
            // An empty table gives 0, so the first roll receives id 1; the base implementation is
            // used only when no row comes back.
            string sql = " SELECT ISNULL(MAX(RollID),0) AS MaxID FROM " + this.TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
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
        public int add(string rollType, string rollNum,string archivesNum, string rollTitle, string rollKeywords,
            string departmentId, string RollForm, string rollSecret, string rollDate, string rollPerson,
            string rollYear, string rollStoreTerm, string rollPisition, string rollContent, string rollRemark,
            string registerPerson 
            )
        {
            // With 12 as the highest RollID the new roll gets 13. Unlike ArchivesFile.add, this
            // method returns the result of submit, not the new id.
            long rollID = getMaxBusinessId() + 1;
            Parameters.addParameter("@rollId", PublicFuction.CNullToStr(rollID));
            // rollType is added even when null; every other optional field below is added only
            // when it is not null.
            Parameters.addParameter("@rollType", rollType);
            if (rollNum != null)
            {
                Parameters.addParameter("@rollNum", rollNum);
            }
            if (archivesNum != null)
            {
                Parameters.addParameter("@archivesNum", archivesNum);
            }
            if (rollTitle != null)
            {
                Parameters.addParameter("@rollTitle", rollTitle);
            }
            if (rollKeywords != null)
            {
                Parameters.addParameter("@rollKeywords", rollKeywords);
            }
            if (departmentId != null)
            {
                Parameters.addParameter("@departmentId", departmentId);
            }
            if (RollForm != null)
            {
                Parameters.addParameter("@RollForm", RollForm);
            }
            if (rollSecret != null)
            {
                Parameters.addParameter("@rollSecret", rollSecret);
            }
            if (rollDate != null)
            {
                // An empty date becomes 1900-1-1; null leaves the column out of the insert.
                rollDate = rollDate.Equals("") ? "1900-1-1" : rollDate;
                Parameters.addParameter("@rollDate", rollDate);
            }
            if (rollPerson != null)
            {
                Parameters.addParameter("@rollPerson", rollPerson);
            }
            if (rollYear != null)
            {
                Parameters.addParameter("@rollYear", rollYear);
            }
            if (rollStoreTerm != null)
            {
                Parameters.addParameter("@rollStoreTerm", rollStoreTerm);
            }
            if (rollPisition != null)
            {
                Parameters.addParameter("@rollPisition", rollPisition);
            }
            if (rollContent != null)
            {
                Parameters.addParameter("@rollContent", rollContent);
            }
            if (rollRemark != null)
            {
                Parameters.addParameter("@rollRemark", rollRemark);
            }
            // The register time is taken at the moment of the call and formatted by
            // PublicFuction.CDateToStr.
            Parameters.addParameter("@registerPerson", registerPerson);
            Parameters.addParameter("@registerDateTime", PublicFuction.CDateToStr(System.DateTime.Now));
            return submit(OperatorType.Add);
        }

        /// <summary>
        ///	删除记录
        /// </summary>
        /// <param name="rollId"></param>
        /// <returns></returns>
        public int delete(string rollId)
        {
            // Matches the rollId column as quoted text, with quotes in the argument doubled.
            Parameters.addConditions("AND", "rollId='" + EscapeSql(rollId) + "'");

            return submit(OperatorType.Delete);

        }

        /// <summary>
        ///	删除记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int delete(long id)
        {
            // This overload matches the numeric id column without quoting and, unlike the string
            // overload, submits the delete with a business log entry.
            Parameters.addConditions("AND", "id=" + id);

            return submit(OperatorType.Delete, LoggerType.BusinessLog);

        }

        /// <summary>
        ///	修改记录
        /// </summary>     
        /// <returns></returns>
        public int update(string rollNum, string archivesNum, string rollTitle, string rollKeywords,
            string departmentId, string RollForm, string rollSecret, string rollDate, string rollPerson,
            string rollYear, string rollStoreTerm, string rollPisition, string rollContent, string rollRemark,string Id)
        {
             
            // rollType and registerPerson are not parameters, so update cannot change a roll's
            // category or registrar; any other field passed as null is left unchanged.
            if (rollNum != null)
            {
                Parameters.addParameter("@rollNum", rollNum);
            }
            if (archivesNum != null)
            {
                Parameters.addParameter("@archivesNum", archivesNum);
            }
            if (rollTitle != null)
            {
                Parameters.addParameter("@rollTitle", rollTitle);
            }
            if (rollKeywords != null)
            {
                Parameters.addParameter("@rollKeywords", rollKeywords);
            }
            if (departmentId != null)
            {
                Parameters.addParameter("@departmentId", departmentId);
            }
            // RollForm is always sent: a null argument is passed as null rather than skipped, so
            // it can clear the stored value.
            if (RollForm != null)
            {
                Parameters.addParameter("@RollForm", RollForm);
            }
            else
            {
                Parameters.addParameter("@RollForm", null); 
            }
            if (rollSecret != null)
            {
                Parameters.addParameter("@rollSecret", rollSecret);
            }
            if (rollDate != null)
            {
                // An empty date maps to 1900-1-1, as in add.
                rollDate = rollDate.Equals("")?"1900-1-1":rollDate;
                Parameters.addParameter("@rollDate", rollDate);
            }
            if (rollPerson != null)
            {
                Parameters.addParameter("@rollPerson", rollPerson);
            }
            if (rollYear != null)
            {
                Parameters.addParameter("@rollYear", rollYear);
            }
            if (rollStoreTerm != null)
            {
                Parameters.addParameter("@rollStoreTerm", rollStoreTerm);
            }
            if (rollPisition != null)
            {
                Parameters.addParameter("@rollPisition", rollPisition);
            }
            if (rollContent != null)
            {
                Parameters.addParameter("@rollContent", rollContent);
            }
            if (rollRemark != null)
            {
                Parameters.addParameter("@rollRemark", rollRemark);
            }
            // The row is chosen by Id; unlike delete(long), this update is submitted without a
            // business log type.
            Parameters.addConditions("AND", "Id='" + EscapeSql(Id) + "'");

            return submit(OperatorType.Update);
        }

        #endregion

    }
}
