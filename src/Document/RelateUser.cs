/*
 * Maintains Office_RelateUser, where each row links a record (RelateID in TableName) to an
 * audience entry of type TypeID whose target id is CID. Rows added together for one record share a
 * group number RID. Readers turn those rows into comma-joined CID lists, display names, or the
 * mobile numbers of the users they cover. Writers insert rows either one at a time through the
 * base class or as one transaction that reuses or allocates the RID, and the delete methods remove
 * rows by RID, by record, by single CID or by ID.
 */
using System;
using COSystemLib;
using COSystemLib.Base;
using System.Data;
using System.Text;

namespace AdministrationLib.Document
{
	///<summary>
	///记录相关人员
	///</summary>
	public class RelateUser : BusinessBase
	{
		#region 构造器
		/// <summary>
		/// Binds the base class to Office_RelateUser; inherited Parameters and submit act on that
		/// table.
		/// </summary>
		public RelateUser():base("Office_RelateUser")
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
				// Keeps only digits and commas, e.g. "7;8" becomes "78", which then reads as one
				// id.
				if((c>='0'&&c<='9')||c==',')
					IDs.Append(c);
			}
			return IDs.ToString();
		}

		public string getRelateID(string RID,string TableName,string TypeID)
		{
			// TableName is matched exactly here; RID and TypeID filters are added only when
			// non-empty, so with both empty every row for that table name is returned.
			string SQL="Select * from Office_RelateUser Where TableName='"+SqlStr(TableName)+@"'";
			if(!(RID is null ||  RID.Equals("")))
				SQL+=@" And RID="+SqlIDs(RID);
			if(!(TypeID is null ||  TypeID.Equals("")))
				SQL+=@" And TypeID="+SqlIDs(TypeID);

			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			

			// Joins CIDs in row order with commas and no trailing comma, e.g. rows 5, 7, 9 give
			// "5,7,9"; no rows give "".
			StringBuilder CIDs=new StringBuilder();
			for(int i=0;i<dt.Rows.Count;i++)
			{
				CIDs.Append(dt.Rows[i]["CID"].ToString());
				if(i<dt.Rows.Count-1)
					CIDs.Append(",");
			}
			return CIDs.ToString();
		}

		/// <summary>
		/// Like the three-argument overload, but it also returns display names aligned with the
		/// CIDs: TypeID "1" looks names up in System_Users and "2" in System_Department.
		/// </summary>
		public string getRelateID(string RID,string TableName,string TypeID,out string RelateName)
		{
			string SQL=string.Empty;
			switch(TypeID)
			{
				case "1":
					SQL+=@" Select A.*,U.UserName As RelateName from Office_RelateUser A 
Left Join System_Users U on A.CID=U.UserID 
";
					break;
				case "2":
					SQL+=@" Select A.*,D.DepartmentName As RelateName from Office_RelateUser A 
Left Join System_Department D on A.CID=D.DepartmentID 
";
					break;
			}
			SQL+=@" Where A.TableName='"+SqlStr(TableName)+@"'";
			if(!(RID is null ||  RID.Equals("")))
				SQL+=@" And A.RID="+SqlIDs(RID);
			if(!(TypeID is null ||  TypeID.Equals("")))
				SQL+=@" And A.TypeID="+SqlIDs(TypeID);

			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			StringBuilder CIDs=new StringBuilder();
			StringBuilder RelateNames=new StringBuilder();
			// Both builders get a comma in the same places, so the nth name matches the nth id. A
			// CID with no matching user or department contributes an empty name, e.g. "Ann,,Bob".
			for(int i=0;i<dt.Rows.Count;i++)
			{
				CIDs.Append(dt.Rows[i]["CID"].ToString());
				RelateNames.Append(dt.Rows[i]["RelateName"].ToString());
				if(i<dt.Rows.Count-1)
				{
					CIDs.Append(",");
					RelateNames.Append(",");
				}
			}
			RelateName=RelateNames.ToString();
			return CIDs.ToString();
		}

		/// <summary>
		/// Returns UserID and MobilePhone for active users with a non-empty phone who are covered
		/// by record RelateID in any table whose name starts with TableName.
		/// </summary>
		public DataTable getRelateUserMobile(string RelateID,string TableName)
		{
			// Type 0 rows select every user when any of them has CID 0, and types 1, 2 and 3
			// expand CID as a user, a department and a role. The Union of the four lists removes
			// duplicates before the outer filter.
			string SQL=@"Select UserID,MobilePhone From System_Users A
Where MobilePhone<>'' And UserStatus='1' And A.UserID IN(
      Select UserID From System_Users Where 0 IN(
          Select CID From Office_RelateUser Where RelateID="+SqlIDs(RelateID)+" And TypeID=0 And TableName like '"+SqlStr(TableName)+@"%'
      ) 
      UNION
      Select UserID From System_Users Where UserID IN(
          Select CID From Office_RelateUser Where RelateID="+SqlIDs(RelateID)+" And TypeID=1 And TableName like '"+SqlStr(TableName)+@"%'
      ) 
      UNION 
      Select UserID From System_Users Where DepartmentID IN(
          Select CID From Office_RelateUser Where RelateID="+SqlIDs(RelateID)+" And TypeID=2 And TableName like '"+SqlStr(TableName)+@"%'
      ) 
      UNION 
      Select UserID From System_RoleUser Where RoleID IN(
          Select CID From Office_RelateUser Where RelateID="+SqlIDs(RelateID)+" And TypeID=3 And TableName like '"+SqlStr(TableName)+@"%'
      ) 
)
";
			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			return dt;
		}

		/// <summary>
		/// Lists rows, optionally for one exact TableName, with a RelateName chosen by TypeID;
		/// types outside 1 to 4 fall back to a fixed label. Condition is appended raw after the
		/// TableName filter and must begin with "And".
		/// </summary>
		public DataTable Query(string Condition, string TableName)
		{//命令行。
            StringBuilder SQL = new StringBuilder();
            SQL.Append(@"Select A.*,
Case 
When A.TypeID=1 Then U.UserName
When A.TypeID=2 Then D.DepartmentName
When A.TypeID=3 Then R.RoleName
When A.TypeID=4 Then P.ParamValueName
Else '所有人'
End As RelateName
from Office_RelateUser A
Left Join System_Users U On A.TypeID=1 And CID=U.UserID
Left Join System_Department D On A.TypeID=2 And CID=D.DepartmentID
Left Join System_Roles R On A.TypeID=3 And A.CID=R.RoleID
Left Join System_ParamValue P On A.TypeID=4 And P.ParamTypeID=30 And A.CID=P.ParamValue
Where 1=1 
");
			
            if (TableName != null) SQL.Append(" And A.TableName='" + SqlStr(TableName) + "' \n");
            if (Condition != null) SQL.Append(Condition);
            SQL.Append(" Order By A.TypeID,A.ID");
            DataTable dt = new DataTable();//创建数据表对象
			DataSource.Query(SQL.ToString(),null,dt);
			return dt;
		}


		/// <summary>
		/// Names rows like Query, but type 4 is not looked up and type 51 names a training class.
		/// The RID, TypeID and RelateID filters are applied only when non-empty.
		/// </summary>
		public DataTable getRelateName(string RID,string TypeID,string RelateID,string TableName)
		{
			string SQL=@"Select A.*,
Case 
When A.TypeID=1 Then U.UserName
When A.TypeID=2 Then D.DepartmentName
When A.TypeID=3 Then R.RoleName
When A.TypeID=51 Then t.TrainingClassName 
Else '所有人'
End As RelateName
from Office_RelateUser A
Left Join System_Users U On A.TypeID=1 And CID=U.UserID
Left Join System_Department D On A.TypeID=2 And CID=D.DepartmentID
Left Join System_Roles R On A.TypeID=3 And A.CID=R.RoleID
left Join Register_TrainingClass T on A.TypeID=51 and A.CID=T.ID
Where  TableName='"+SqlStr(TableName)+@"' 
";
			if(!(RID is null ||  RID.Equals("")))
				SQL+=@" And A.RID="+SqlIDs(RID);
			if(!(TypeID is null ||  TypeID.Equals("")))
				SQL+=@" And A.TypeID="+SqlIDs(TypeID);
			if(!(RelateID is null ||  RelateID.Equals("")))
				SQL+=@" And A.RelateID="+SqlIDs(RelateID);
			SQL+=@"
 Order By A.TypeID,A.CID 
";
			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			return dt;
		}

		public long getMaxID()
		{
			// Next free RID is the current maximum plus one, e.g. maximum 41 gives 42; on an empty
			// table IsNull turns the missing maximum into 0, giving 1.
			string SQL = "Select isNull(Max(RID),0)+1 from Office_RelateUser ";

			DataTable dt=new DataTable();//创建数据表对象
			DataSource.Query(SQL,null,dt);
			if(!(dt.Rows==null||dt.Rows.Count<=0))
				return PublicFuction.CNullToInt64(dt.Rows[0][0]);
			else
				return 1;
		}

		///<summary>
		///添加部门成员
		///</summary>
		///<returns></returns>
		public long add(string RID,string TableName,string RelateID,string TypeID,string CID)
		{
            // Inserts one row per comma-separated CID through the base class, all with the given
            // RID. A failed submit stops the loop with -100 and leaves rows already inserted in
            // place; 100 means all succeeded.
            try
            {
                // Quotes are stripped before splitting, so "3,'4'" becomes ids 3 and 4; a null CID
                // throws here and is caught, giving -100.
                string[] CIDs = CID.Replace("'", "").Split(',');
                for (int i = 0; i < CIDs.Length; i++)
                {

                    // Parameters are added again for every CID, with @CID taking the current
                    // piece; a null TableName, RelateID or TypeID is simply not set.
                    Parameters.addParameter("@RID", RID);
                    if (TableName != null)
                        Parameters.addParameter("@TableName", TableName);
                    if (RelateID != null)
                        Parameters.addParameter("@RelateID", RelateID);
                    if (TypeID != null)
                        Parameters.addParameter("@TypeID", TypeID);
                    if (CID != null)
                        Parameters.addParameter("@CID", CIDs[i]);
                    //返回新增结果
                    if (submit(COSystemLib.BusinessBase.OperatorType.Insert, COSystemLib.BusinessBase.LoggerType.Task) < 0)
                        return -100;
                }
                return 100;
            }
            catch
            {
                return -100;
            }
        }
        /// <summary>
        /// Builds one transaction that finds the record's RID or allocates a new one, then inserts
        /// each CID not already linked with the same TableName, RelateID and TypeID, so repeating a
        /// call adds no duplicates. Unlike the other add, a null CID throws here, since there is no
        /// try block.
        /// </summary>
        public ReturnCode add(string TableName, string RelateID, string TypeID, string CID)
        {
            StringBuilder SQL = new StringBuilder();

            // Single quotes are removed from the ids and doubled in the other values, since all of
            // them are placed inside quoted literals.
            string[] CIDs = CID.Replace("'", "").Split(',');
            TableName = SqlStr(TableName);
            RelateID = SqlStr(RelateID);
            TypeID = SqlStr(TypeID);

            // When the record already has rows, Select @RID=RID takes the RID of one of them;
            // otherwise the maximum RID plus one is used, as in getMaxID.
            SQL.Append(@"Begin Transaction 
Declare @RID bigint 
Set @RID=1 
IF Not Exists(Select * From Office_RelateUser Where TableName='" + TableName + @"' And RelateID='" + RelateID + @"') 
  Begin 
      Select @RID=IsNull(Max(RID),0)+1 From Office_RelateUser 
  End 
Else 
  Begin 
      Select @RID=RID From Office_RelateUser  Where TableName='" + TableName + @"' And RelateID='" + RelateID + @"' 
  End 
");
            for (int i = 0; i < CIDs.Length; i++)
            {
                // Empty pieces from inputs such as "3,,4," are skipped, so they produce no rows.
                if (CIDs[i] != "")
                {
                    SQL.Append("IF Not Exists(Select * From Office_RelateUser Where TableName='" + TableName + "' And RelateID='" + RelateID + "' And TypeID='" + TypeID + "' And CID='" + CIDs[i] + @"' ) 
  Begin 
      Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID) 
          Values(@RID,'" + TableName + @"','" + RelateID + @"','" + TypeID + @"','" + CIDs[i] + @"') 
  End 
");
                }
            }
            // Commit closes the transaction opened above; the whole script goes to Execute as one
            // batch and its ReturnCode is returned.
            SQL.Append(@"Commit Transaction");
			//取得执行状态
			return DataSource.Execute(SQL.ToString(),null);
		}

		///<summary>
		///删除部门成员
		///</summary>
		///<returns></returns>
		public int delRID(string RID)
		{
			//设置查询条件
			this.Parameters.addConditions("AND","RID="+SqlIDs(RID)); 		   
			//返回删除结果
			return submit(COSystemLib.BusinessBase.OperatorType.Delete,COSystemLib.BusinessBase.LoggerType.Task); 
		}

		///<summary>
		///删除部门成员
		///</summary>
		///<returns></returns>
		public int DelCID(string RelateID,string TableName,string TypeID,string CID)
		{
			//设置查询条件
			this.Parameters.addConditions("AND","RelateID="+SqlIDs(RelateID)); 	
			// TypeID and CID are compared as quoted strings, while RelateID is stripped to digits
			// and commas.
			this.Parameters.addConditions("AND","TableName='"+SqlStr(TableName)+"'"); 
			this.Parameters.addConditions("AND","TypeID='"+SqlStr(TypeID)+"'"); 
			this.Parameters.addConditions("AND","CID='"+SqlStr(CID)+"'"); 
			//返回删除结果
			return submit(COSystemLib.BusinessBase.OperatorType.Delete,COSystemLib.BusinessBase.LoggerType.Task); 
		}

		///<summary>
		///删除部门成员
		///</summary>
		///<returns></returns>
		public int delRelateID(string RelateID,string TableName)
		{
			//设置查询条件
			this.Parameters.addConditions("AND","RelateID="+SqlIDs(RelateID)); 		
			this.Parameters.addConditions("AND","TableName='"+SqlStr(TableName)+"'"); 	   
			//返回删除结果
			return submit(COSystemLib.BusinessBase.OperatorType.Delete,COSystemLib.BusinessBase.LoggerType.Task); 
		}
		///<summary>
		///删除部门成员
		///</summary>
		///<returns></returns>
		public int delRelateID(string RelateID)
		{
			//设置查询条件
			this.Parameters.addConditions("AND","RelateID="+SqlIDs(RelateID)); 		   
			//返回删除结果
			return submit(COSystemLib.BusinessBase.OperatorType.Delete,COSystemLib.BusinessBase.LoggerType.Task); 
		}
		///<summary>
		///删除部门成员
		///</summary>
		///<returns></returns>
		public ReturnCode Del(long ID)
		{
			// ID is a long, so the text added here holds only digits and an optional minus sign.
			string SQL="Delete Office_RelateUser Where ID="+ID;
			//取得执行状态
			return DataSource.Execute(SQL,null);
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
