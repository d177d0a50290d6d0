/*
 * Reads and writes the per-user read records stored in Office_ReadLog. queryReadLog lists raw
 * records with the reader's name. queryLog matches everyone assigned to a record through
 * Office_RelateUser against their first read, so callers can see who has or has not read it. add
 * records the session user as a reader of a record and of its comments, and delete removes a
 * record by Id. Statements are built as text, and SqlStr and SqlIDs clean the table names and ids
 * taken from parameters.
 */
using System;
using COSystemLib;
using COSystemLib.Base;
using System.Data;
using System.Text;
using System.Web;

namespace AdministrationLib.Document
{
	///<summary>
	///文件阅读记录
	///</summary>
	public class ReadLog : BusinessBase 
	{
		#region 构造器
		/// <summary>
		/// Binds the base class to the Office_ReadLog table, which the inherited Parameters and
		/// submit used by delete act on.
		/// </summary>
		public ReadLog():base("Office_ReadLog")
		{
		}
		#endregion

		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SqlStr(string Value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
			// O'Neil becomes O''Neil; null passes through unchanged.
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
				// Drops every character other than digits and commas, so "12, 3a4" becomes
				// "12,34"; an input with no digits yields an empty string, not null.
				if((c>='0'&&c<='9')||c==',')
					IDs.Append(c);
			}
			return IDs.ToString();
		}

		/// <summary>
		/// 查询数据
		/// </summary>
		/// <param name="Condition">查询条件</param>
		/// <returns>Office_ReadLog数据表</returns>
		public  DataTable queryReadLog(string Condition)
		{//命令行。
			string SQL=@"Select A.*,U.UserName As ReadUserName From Office_ReadLog A 
 Left Join System_Users U On A.ReadUserID=U.UserID 
 Where 1=1 
";
			// Condition is appended as-is after "Where 1=1", so it must start with its own "And",
			// or be null to get all rows.
			if(Condition!=null)
			{
			  SQL+=Condition;
			}
			// Order By is added after the caller's condition, so Condition must not carry its own
			// ordering.
			SQL+=" Order By A.ID Desc \n";
			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			return dt;
		}

        /// <summary>
        /// Lists every active user with an account who is assigned to record RelateID of TableName,
        /// with the time of their first read. Flag "1" keeps only readers, "2" only non-readers,
        /// and any other value keeps everyone.
        /// </summary>
        public DataTable queryLog(string RelateID,string TableName,string Flag)
		{ 
			// The inner union resolves Office_RelateUser rows by TypeID: 0 matches every user, 1
			// the user whose UserID is CID, 2 users whose DepartmentID is CID, and 3 users holding
			// role CID; Union drops duplicates. Subquery B self-joins Office_ReadLog on lower IDs
			// and keeps rows with no match, leaving each user's earliest read of this record.
			// TableName is matched by prefix in the union but exactly in B.
			string  SQL=@" 
Declare @RelateID bigint ,@TableName varchar(20) 
Set @RelateID="+SqlIDs(RelateID)+@" 
Set @TableName='"+SqlStr(TableName)+@"' 
Select A.*,D.DepartmentName,D.AncestorName,B.* From ( 
Select U.UserID,U.UserName,U.DepartmentID From Office_RelateUser A  
Left Join System_Users U On  1=1 
Where 1=1  
And A.RelateID = @RelateID And A.TypeID=0 
And A.TableName like ''+@TableName+'%' 
 union 
Select U.UserID,U.UserName,U.DepartmentID From Office_RelateUser A 
Left Join System_Users U On  A.CID=U.UserID 
Where 1=1  
And A.RelateID = @RelateID And A.TypeID=1  
And A.TableName like ''+@TableName+'%' 
 Union  
Select U.UserID,U.UserName ,U.DepartmentID From Office_RelateUser A 
Left Join System_Users U On  A.CID=U.DepartmentID   
Where 1=1  
And A.RelateID = @RelateID And A.TypeID=2 
 And A.TableName like ''+@TableName+'%' 
And U.ID Is NOT NULL 
 Union  
Select U.UserID,U.UserName ,U.DepartmentID From Office_RelateUser A 
Left Join System_RoleUser R On A.CID=R.RoleID 
Left Join System_Users U On  R.UserID=U.UserID  
Where 1=1  
And A.RelateID = @RelateID And A.TypeID=3
 And A.TableName like ''+@TableName+'%' 
And U.ID Is NOT NULL 
) A 
Left Join ( 
Select A.ReadUserID,A.ReadDate From Office_ReadLog A  
Left Join Office_ReadLog B On  
A.DataTable=B.DataTable And A.CID=B.CID  
And A.ReadUserID=B.ReadUserID And A.ID>B.ID 
Where  
A.CID = @RelateID 
And A.DataTable = @TableName 
And B.ID Is Null 
) B On A.UserID=B.ReadUserID 
Left Join System_Users U On  A.UserID =U.UserID 
Left Join System_Department D On  A.DepartmentID =D.DepartmentID 
 left join system_paramvalue e on U.post = e.paramvalue and e.paramtypeid = '30' 
 left join system_paramvalue f on U.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g on U.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
 Where 1=1 And A.UserID IN(Select UserID From System_Users Where Len(IsNull(Account,''))>0 And UserStatus=1 ) 
";		
			// B.ReadUserID is null exactly when the left join found no read, which is what the two
			// filters test.
			switch(Flag)
			{
				case "1":
				SQL+=" And B.ReadUserID Is Not Null";
					break;
				case "2":
				SQL+=" And B.ReadUserID Is Null";
					break;
			}
			SQL+=" Order By D.OrderStr,e.orderId,f.OrderID,g.OrderID,U.OrderID,U.workDate,A.UserID \n";
			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			return dt;
		}

		/// <summary>
		/// 根据主表名和主表ID插入阅读记录
		/// </summary>
		/// <param name="DataTable">主表名</param>
		/// <param name="CID">主表ID</param>
		/// <returns>执行状态</returns>
		public long add(string DataTable,string CID)
		{
			// Inserts a read row for the session user on CID in DataTable only when none exists.
			// It then adds a read row for every Office_Comment with TableName Office_Document and
			// this CID that the user has not read, whatever DataTable is. Both statements run in
			// one batch, and a missing Session UserID throws on ToString before anything runs.
			string SQL=@"Declare @UserID bigint 
Set @UserID="+HttpContext.Current.Session["UserID"].ToString()+@"
IF Not exists ( Select * From Office_ReadLog 
 Where DataTable='"+SqlStr(DataTable)+@" ' And CID="+SqlIDs(CID)+@" And ReadUserID=@UserID )
 Begin
	Insert Into Office_ReadLog(DataTable,CID,ReadUserID,ReadDate)
 Values('"+SqlStr(DataTable)+@"',"+SqlIDs(CID)+@",@UserID,GetDate())
 End
	Insert Into Office_ReadLog(DataTable,CID,ReadUserID,ReadDate)
Select 'Office_Comment', ID,@UserID,GetDate() From Office_Comment Where TableName='Office_Document' And CID="+SqlIDs(CID)+@" 
And  ID Not IN(Select CID From Office_ReadLog Where DataTable='Office_Comment' And ReadUserID=@UserID ) 
";
			//取得执行状态
		    return DataSource.Execute(SQL,null).Code;
		}

		///<summary>
		///删除函数
		///</summary>
		///<returns>int数字</returns>
		public int delete(string Id)
		{
			//设置查询条件
			this.Parameters.addConditions("AND","Id="+SqlIDs(Id)); 		   
			//返回删除结果
			return submit(COSystemLib.BusinessBase.OperatorType.Delete); 
		}
	}
}
