/*
 * Keeps free-text comments attached to any record in Office_Comment, identified by the owning
 * table's name and that record's numeric id. Lookups join the author's user and department names.
 * Writes go through the inherited Parameters and submit, and all writes except Delete1 are logged
 * as business operations.
 */
using System;
using System.Linq;
using COSystemLib;
using System.Data;
using COSystemLib.Base;
using System.Web;
using COSystemLib.Ado;
namespace AdministrationLib.Document
{
    public class Comment : BusinessBase
    {
        #region "构造函数"
        public Comment()
            : base("Office_Comment")
        {

        }
        #endregion

        #region "公开方法"
        public DataTable Find(long ID)
        {
            string sql = @"select a.*,b.UserName from Office_Comment a 
 left join System_Users b on a.CreateUserID=b.UserID 
 where a.ID=" + ID;
            DataTable dtTable = new DataTable();
            DataSource.Query(sql, null, dtTable);
            return dtTable;
        }

        public DataTable FindList(string TableName,long CID)
        {
            // Comments for one record come back newest first, ordered by ID descending; a null
            // TableName is compared as an empty string.
            string sql = @"select a.*,b.UserName,C.DepartmentName,C.AncestorName from Office_Comment a 
 left join System_Users b on a.CreateUserID=b.UserID 
 left join System_Department C on b.DepartmentID=C.DepartmentID 
 where A.TableName='"+(TableName ?? "").Replace("'", "''")+"' And a.CID=" + CID +" order by a.ID Desc ";
            DataTable dtTable = new DataTable();
            DataSource.Query(sql, null, dtTable);
            return dtTable;
        }

        public int add(string TableName,long CID,string Content)
        {
            Parameters.addParameter("@TableName", TableName);
            Parameters.addParameter("@CID", CID.ToString());
            Parameters.addParameter("@Content", Content);
            // The author comes from the session's UserID, so this needs a live HTTP request whose
            // session holds that key; otherwise ToString throws.
            Parameters.addParameter("@CreateUserID", HttpContext.Current.Session["UserID"].ToString());
            // CreateDate uses DateTime.ToString, so its format follows the current culture, unlike
            // the CDateToStr format the archive classes use.
            Parameters.addParameter("@CreateDate", System.DateTime.Now.ToString());
            return submit(OperatorType.Add, LoggerType.BusinessLog);
        }

        public int Delete(long ID)
        {
            Parameters.addConditions("AND", "Id=" + ID);

            return submit(OperatorType.Delete, LoggerType.BusinessLog);
        }

        /// <summary>
        /// Deletes every comment of one record, matched on both TableName and CID, without a
        /// business log entry.
        /// </summary>
        public int Delete1(string TableName, long CID)
        {
            Parameters.addConditions("AND", "TableName='" + (TableName ?? "").Replace("'", "''") + "'");
            Parameters.addConditions("AND", "CID=" + CID);

            return submit(OperatorType.Delete);
        }

        public int Update(long ID, string Content)
        {
            Parameters.addParameter("@Content", Content);
            Parameters.addConditions("AND", "ID=" + ID);
            return submit(OperatorType.Update, LoggerType.BusinessLog);
        }

        /// <summary>
        /// Besides the text, this overload reassigns the author to UserID and resets CreateDate to
        /// the current time.
        /// </summary>
        public int Update(long ID, string Content, string UserID)
        { 
            Parameters.addParameter("@Content", Content);
            Parameters.addParameter("@CreateUserID", UserID);
            Parameters.addParameter("@CreateDate", System.DateTime.Now.ToString());
            Parameters.addConditions("AND", "ID=" + ID);
            return submit(OperatorType.Update, LoggerType.BusinessLog);
        }

        #endregion
    }
}
