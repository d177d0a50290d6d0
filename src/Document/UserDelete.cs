/*
 * Records per-user hidden documents in Office_UserDelete rather than deleting Office_Document
 * rows, and undoes those records. Each insert writes the session user's ID, the current time and a
 * TableName label. DelDocumentAll and DelCondtion skip any document that has an
 * Office_Document_Send entry from any user, and Del and DelCondtion call DelDocWake when given
 * that label. InitDoc wipes the hidden and read records of documents for all users, and
 * Del(string) lets a user remove their own entries.
 */
using System;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using System.Data;
using System.Text;
using System.Web;

namespace AdministrationLib.Document
{
	///<summary>
	///用户删除的文件
	///</summary>
	public class UserDelete : BusinessBase 
	{
		#region 构造器
		/// <summary>
		/// Binds the base class to Office_UserDelete.
		/// </summary>
		public UserDelete():base("Office_UserDelete")
		{
		}
		#endregion

		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SqlStr(string Value)
		{
			return Value==null?Value:Value.Replace("'","''");
		}

		/// <summary>
		/// 只保留数字和逗号
		/// </summary>
		private static string SqlIDs(string Value)
		{
			if(Value==null)
				return Value;
			StringBuilder IDs=new StringBuilder();
			foreach(char c in Value)
			{
				// Keeps only digits and commas, e.g. "1, 2;3" becomes "1,23".
				if((c>='0'&&c<='9')||c==',')
					IDs.Append(c);
			}
			return IDs.ToString();
		}

		/// <summary>
		/// 批量删除记录
		/// </summary>
		/// <param name="Conditon">记录标识</param>
		/// <returns></returns>
		public int DelDocumentAll(string Conditon)
		{
			// Hides for the session user every document with a Status other than null or 0 that is
			// linked to them in an Office_Document_% table, either directly (type 1) or through
			// their department (type 2). It skips documents they already hid and those with any
			// Office_Document_Send entry.
			string SQL=@"Declare @UserID Bigint 
  Set @UserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
Insert Into Office_UserDelete(TableName,CID,UserID,ActionDate) 
Select 'Office_Document',ID,"+HttpContext.Current.Session["UserID"].ToString()+@",GetDate() 
From Office_Document A
Where A.ID IN(
Select RelateID From Office_RelateUser
  Where 
	    TableName like 'Office_Document_%' 
	    And 
	    (
		    (TypeID=1 And CID=@UserID)
  		Or 
	    	(TypeID=2 And CID IN(Select DepartmentID From System_Users Where UserID=@UserID))
	    )
  )
And A.ID Not IN (
  Select CID From Office_UserDelete Where TableName='Office_Document' And  UserID=@UserID 
  Union 
  Select CID From Office_UserDelete Where TableName='Office_Document_Send' 
) 
And IsNull(A.Status,0) Not IN (0)
";
			// Conditon follows the last filter on alias A, so it must start with "And" and may
			// refer to A's columns.
			if(Conditon!=null)
			{
			    SQL+=Conditon;
			}
			//取得查询的结果
			return DataSource.Execute(SQL,null).Code;
		}

        /// <summary>
        /// 批量删除记录
        /// </summary>
        /// <param name="ht">自定条件</param>
        /// <returns>删除结果</returns>
        public int DelDocumentAll(Hashtable ht)
        {
            // A fresh ReturnCode supplies the result code when anything in the try block throws,
            // including a null table value or a missing session UserID.
            ReturnCode rc = new ReturnCode();
            try
            {
                ParameterList Parames = new ParameterList();
                IDictionaryEnumerator it = ht.GetEnumerator();
                while (it.MoveNext())
                {
                    // Each table key becomes a VarChar(2000) parameter of that name, so keys must
                    // carry the parameter names the stored procedure expects.
                    Parames.addParameter(it.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, PublicFuction.CStrToSqlStr(it.Value.ToString()));
                }
                Parames.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                // The search procedure runs with @IsDel set to 1 and the session user, and its
                // result code is returned.
                Parames.addParameter("@IsDel", System.Data.SqlDbType.BigInt, 0, "1");
                return DataSource.RunProc("Office_Document_Search", Parames).Code;
            }
            catch
            {
                return rc.Code;
            }
        }

		/// <summary>
		/// 回写删除单个记录的标识
		/// </summary>
		/// <param name="CID">记录标识ID</param>
		/// <returns></returns>
		public int DelDocument(string CID)
		{//文件回写命令行,写入删除记录表。
			// Hides the listed documents for the session user under the Office_Document label; ids
			// with no matching document insert nothing.
			string SQL=@"Insert Into Office_UserDelete(TableName,CID,UserID,ActionDate) 
Select 'Office_Document',ID,"+HttpContext.Current.Session["UserID"].ToString()+@",GetDate() 
From Office_Document 
Where ID IN("+SqlIDs(CID)+@") 
";
			//取得查询的结果
			return DataSource.Execute(SQL,null).Code;
		}

		/// <summary>
		/// 回写删除记录
		/// </summary>
		/// <param name="CID">记录标识</param>
		/// <param name="TableName">删除类别：权限名</param>
		/// <returns></returns>
		public int Del(string CID,string  TableName)
		{
			// Only documents the session user created are labelled, so other ids in CID are
			// ignored.
			string SQL=@"Insert Into Office_UserDelete(TableName,CID,UserID,ActionDate) 
Select '"+SqlStr(TableName)+@"',ID,"+HttpContext.Current.Session["UserID"].ToString()+@",GetDate() 
From Office_Document 
Where ID IN("+SqlIDs(CID)+@") 
And CreateUserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
";
			// For the sent label, DelDocWake runs before the insert, and its own outcome is not
			// checked.
			if(TableName.Equals("Office_Document_Send"))
			{
                DelDocWake(" And A.ID IN(" + SqlIDs(CID) + ")");
			}
			//取得查询的结果
			return DataSource.Execute(SQL,null).Code;
		}

        ///<summary>
        ///删除可能存在的醒目事件
        /// </summary>
        public void DelDocWake(string Condition)
        {
            // Deletes System_TimeMessage rows of type 10052010 whose IsWake is null or 0 and whose
            // WorkID is a document matched by Condition. Condition must start with "And" and use
            // alias A.
            string SQL = @" Delete System_TimeMessage Where TypeID IN('10052010') And IsNull(IsWake,0) IN(0) And WorkID IN(Select A.ID From Office_Document A Where 1=1
" + Condition + ")";
            DataSource.Execute(SQL, null);
        }

		/// <summary>
		/// 根据条件回写删除记录
		/// </summary>
		/// <param name="TableName">删除类别：权限名</param>
		/// <param name="Condition">条件</param>
		/// <returns></returns>
		public int DelCondtion(string Condition,string  TableName)
		{//清空删除文件。
			// Condition uses alias A, starts with "And" and narrows the session user's own
			// documents, and documents with any Office_Document_Send entry are excluded. The same
			// Condition text goes to DelDocWake, so it must be valid there too.
			string SQL=@"Insert Into Office_UserDelete(TableName,CID,UserID,ActionDate) 
Select '"+SqlStr(TableName)+@"',A.ID,"+HttpContext.Current.Session["UserID"].ToString()+@",GetDate() 
From Office_Document A 
Where A.CreateUserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
 And A.ID Not IN(
     Select CID From Office_UserDelete Where TableName='Office_Document_Send' 
) 
"+Condition+" ";
            if (TableName.Equals("Office_Document_Send"))
            {
                DelDocWake(Condition);
            }
			return DataSource.Execute(SQL,null).Code;
		}

        /// <summary>
        /// 删除回写：从设置表到文件主表
        /// </summary>
        /// <param name="CID"></param>
        public int InitDoc(string CID)
        {
            // Removes the Office_Document hidden entries and read records of the listed documents
            // for all users, in one batch.
            string SQL = @"Delete Office_UserDelete 
Where  
TableName='Office_Document' 
And CID IN(" + SqlIDs(CID) + @") 
Delete Office_ReadLog 
 Where 
DataTable='Office_Document' 
And CID IN(" + SqlIDs(CID) + @") 

";
            return DataSource.Execute(SQL, null).Code;
        }

		/// <summary>
		/// 恢复回写删除标识
		/// </summary>
		/// <param name="ID">回写表的主表ID</param>
		/// <returns></returns>
		public int Del(string ID)
		{
			// Deletes entries by their own ID, limited to the session user's, so another user's ID
			// removes nothing.
			string SQL=@" Delete Office_UserDelete Where ID IN("+SqlIDs(ID)+@") 
 And UserID="+HttpContext.Current.Session["UserID"].ToString()+@" ";
			//取得查询的结果
			return DataSource.Execute(SQL,null).Code;
		}
	}
}
