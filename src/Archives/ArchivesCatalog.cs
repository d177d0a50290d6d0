/*
 * Maintains the tree of archive categories stored in Administration_Archives, where each row has
 * an id, a parent id and a layer one deeper than its parent. Query returns rows ordered by
 * ancestor, then id. add first asks the database for the next id and layer, then submits the
 * insert. delete and update select their row by archivesId. Values placed directly into SQL text
 * pass through EscapeSql, while names and summaries travel as parameters.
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
    ///		档案分类
    /// </summary>
    public class ArchivesCatalog : BusinessBase
    {
        #region "构造函数"
        public ArchivesCatalog()
            : base("Administration_Archives")
        {
        }
        #endregion

        #region "公开方法"

        /// <summary>
        /// Condition is appended straight after Where 1=1, so it must begin with AND or OR; null
        /// leaves every row. Ordering by AncestorID keeps each branch together.
        /// </summary>
        public System.Data.DataTable Query(string Condition)
        {
            string sql = "Select * from Administration_Archives A Where 1=1 \n";
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += " Order By A.AncestorID,A.ArchivesID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据档案室Id查找档案室
        /// </summary>
        /// <param name="archivesId"></param>
        /// <returns></returns>
        public int find(string archivesId)
        {
            // A null archivesId adds no filter, so the select covers the whole table.
            string sql = "SELECT * FROM " + TableName + " WHERE 1=1";
            if (archivesId != null)
            {
                sql = sql + " AND archivesId = '" + EscapeSql(archivesId) + "' ";
            }
            return submit(sql, OperatorType.SelectAll);
        }

        /// <summary>
        ///	增加档案室
        /// </summary>
        /// <returns></returns>
        public int add(string archivesName, string fatherArchivesID, string isLeaf, string summary)
        {

            // One batch returns the next id and the child layer: with MAX(archivesId)=7 and a
            // parent at layer 2 it yields archivesId 8, layer 3, and an empty table yields id 1.
            // If no row matches fatherArchivesID, @layer stays NULL and the layer cell reads back
            // as an empty string.
            string sql = @" DECLARE @archivesId  bigint 
 DECLARE @layer  int 
 SELECT @archivesId = ISNULL(MAX(archivesId),0)+1 FROM " + this.TableName + @"
 SELECT @layer = layer + 1 FROM " + this.TableName + @" WHERE archivesId = '" + EscapeSql(fatherArchivesID) + @"'
 SELECT archivesId = @archivesId ,layer = @layer";
            DataTable dt = new DataTable();
            ReturnCode code = DataSource.Query(sql, null, dt);
            int returnValue = code.Code;
            // The insert runs only when the lookup reported a positive code; otherwise that code
            // is returned unchanged.
            if (returnValue > 0)
            {
                 
                string archivesId = dt.Rows[0]["archivesId"].ToString();
                string layer = dt.Rows[0]["layer"].ToString();
               

                Parameters.addParameter("@archivesId", archivesId);
                Parameters.addParameter("@archivesName", archivesName);
                Parameters.addParameter("@fatherArchivesID", fatherArchivesID);
                Parameters.addParameter("@layer", layer);
                Parameters.addParameter("@isLeaf", isLeaf);
                if (summary != null)
                {
                    Parameters.addParameter("@summary", summary);
                }

                returnValue = submit(OperatorType.Add);
            }
            return returnValue;
        }

        /// <summary>
        /// 根据档案室类型Id删除档案室
        /// </summary>
        /// <param name="archivesId"></param>
        /// <returns></returns>
        public int delete(string archivesId)
        {
            Parameters.addConditions("AND", "archivesId='" + EscapeSql(archivesId) + "'");
            return submit(OperatorType.Delete);
        }

        /// <summary>
        ///	修改档案室名称
        /// </summary>
        /// <param name="archivesName"></param>
        /// <param name="archivesId"></param>
        /// <returns></returns>
        public int update(string archivesName, string archivesId)
        {
            Parameters.addParameter("@archivesName", archivesName);
            Parameters.addConditions("AND", "archivesId='" + EscapeSql(archivesId) + "'");
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// Doubles each single quote so a value such as O'Neil stays one literal, O''Neil; null
        /// becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        #endregion
    }

}
