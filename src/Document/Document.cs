/*
 * Stores, lists and notifies on office documents kept in Office_Document. It builds T-SQL batches
 * as strings and runs them through DataSource. The current user id is read from Session["UserID"]
 * each time, so these methods need a web request that has a session. Documents reach a reader
 * through Office_RelateUser rows: TypeID 1 links one user and TypeID 2 links a department, grouped
 * by a shared RID into a chief set and a minor set. Send and Edit write the document and its
 * groups in one transaction and may then call SendTimeMessage, whose reminder rows Hits later
 * marks as read.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
///<summary>
///类 Document 。
///</summary>
namespace AdministrationLib.Document
{
    public class Document : BusinessBase
    {
        /// <summary>
        /// Passes the table name Office_Document to the BusinessBase constructor; delete and update
        /// below then work through the inherited Parameters and submit.
        /// </summary>
        public Document()
            : base("Office_Document")
        {

        }

        /// <summary>
        /// Raises the hit counter by one, and IsNull makes a NULL counter become 1. When a user is
        /// logged in, the same batch also closes that user's reminder rows for this document: the
        /// rows SendTimeMessage inserts with TypeID 10052010 and WorkID set to the document id.
        /// </summary>
        public void Hits(long ID)
        {
            string SQL = " Update Office_Document Set Hits=IsNull(Hits,0)+1 Where ID=" + ID;
            // With no UserID in the session, only the counter update runs.
            if (System.Web.HttpContext.Current.Session["UserID"] != null)
            {
                // Only rows where IsWake or IsRead is still 0 or NULL are touched, so a second
                // view appends no second remark.
                SQL += @" 
 Update System_TimeMessage 
 Set IsWake=1,IsRead=1,Remark=IsNull(Remark,'')+'浏览发文后取消提醒' 
 Where ToUserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"  
And TypeID='10052010' And WorkID=" + ID + @" And (IsNull(IsWake,0)=0 Or IsNull(IsRead,0)=0  )   
";
            }
            DataSource.Execute(SQL);
        }
        /// <summary>
        /// Counts the System_File rows that share FileID and writes that count into FileNum of
        /// every document carrying that FileID. With no files the count is 0, and the IsNull keeps
        /// it 0.
        /// </summary>
        public void SetFileNum(long FileID)
        {
            System.Text.StringBuilder SBSQL = new System.Text.StringBuilder();
            SBSQL.Append(@"Declare @FileNum int ,@FileID bigint 
Select @FileID=" + FileID + @" 
 Select @FileNum=Count(*) From System_File Where FileID =@FileID
 " +
@" Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where FileID=@FileID 
");
            DataSource.Execute(SBSQL.ToString());
        }

          /// <summary>
          /// Lists the documents received by the session user. Num above 0 adds a TOP clause; for
          /// example Num=5 gives "Select  Top 5  A.*", while 0 or less returns every row. A
          /// document counts as received when it has a chief or minor link to the user, or to the
          /// user's main department or any extra department. It is dropped if the user deleted it,
          /// or if the sender deleted it and the user never read it. Rows with Status 0 or NULL are
          /// also dropped.
          /// </summary>
          public DataTable HomeMyReceive(string Condition, int Num)
        {
            string SQLTop = Num > 0 ? " Top " + Num.ToString() + " " : "";
            // MyReadNum comes from a left join, so it is NULL for documents this user has never
            // read.
            string SQL =
            @" Declare @UserID bigint,@DepartmentID bigint 
Set @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"
Select " + SQLTop + @" A.*,U.UserName As SendUserName,
MR.MyReadNum, 
P.ParamValueName As ClassName 
From Office_Document A 
Left Join System_ParamValue P On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
Left Join System_Users U On A.CreateUserID=U.UserID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS MyReadNum From Office_ReadLog 
Where DataTable='Office_Document' And ReadUserID=@UserID 
Group by CID  
) MR On A.ID=MR.CID 
Where
 A.ID IN(
Select RelateID From Office_RelateUser
Where 
	TableName in ('Office_Document_C','Office_Document_M') 
	And 
	(
		(TypeID=1 And CID=@UserID)
		Or 
		(TypeID=2 And CID IN(Select DepartmentID From System_Users Where UserID=@UserID  Union select DepartmentID from System_UserDepartment where UserID=@UserID))
	)
)
And A.ID Not IN (
     Select CID From Office_UserDelete Where TableName='Office_Document' And  UserID=@UserID 
 Union 
     Select CID From Office_UserDelete Where TableName='Office_Document_Send' And CID Not IN(Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID  ) 
) 
And IsNull(A.Status,0) Not IN (0)

";

            // Condition is appended as raw SQL after the last Where term, so it must start with
            // "And". Null adds nothing.
            if (Condition != null)
            {
                SQL = SQL + Condition;
            }
            // When system parameter 10052002 (default "1") equals "1", documents sent to the
            // user's main department before the user's last department change are hidden.
            if (new COSystemLib.Ado.SystemParamValue().getParamValue("10052002", "1").Equals("1"))
            {
                DateTime minDate = new HumanResourceLib.HumanInfo.ChangeDetail().GetLastDepartmentChange(System.Web.HttpContext.Current.Session["UserID"].ToString());
                // A date whose year is 1900 or earlier, or 9999 or later, adds no filter.
                if ((minDate.Year > 1900) && (minDate.Year < 9999))
                {
                    // Only TypeID 2 links to the main department in System_Users are checked here,
                    // not extra departments. DateDiff(d, SendDate, minDate)>0 hides a document
                    // sent one day or more before the change, while a document sent on the change
                    // day gives 0 and is kept.
                    SQL = SQL + @" And A.ID Not IN( 
     Select A.ID From Office_Document A Where A.ID IN( Select RelateID From Office_RelateUser Where TypeID=2 And CID IN(Select DepartmentID From System_Users Where UserID=@UserID) )      And  DateDiff(d,A.SendDate,'" + minDate.ToString("yyyy-MM-dd") + @"')>0 ";
                    // Closes the Not IN opened above; the date filter and Condition must both come
                    // before the Order By.
                    SQL = SQL + @") 
";
                }
            }

            // Newest ids come first. Order By has to be the last clause, so nothing may be
            // appended after it.
            SQL = SQL + @" Order By A.ID Desc ";

            DataTable MyTable = new DataTable();
            DataSource.Query(SQL, MyTable);
            return MyTable;
        }

        public DataTable HomeMyReceive(Hashtable ht)
        {
            DataTable MyTable = new DataTable();
            try
            {
                ParameterList pList = new ParameterList();
                IDictionaryEnumerator IDE = ht.GetEnumerator();
                while (IDE.MoveNext())
                {
                    // Values are passed as they are here, while queryMyReceive(Hashtable) first
                    // runs them through PublicFuction.CStrToSqlStr.
                    pList.addParameter(IDE.Key.ToString(), SqlDbType.VarChar, 2000, IDE.Value.ToString());
                }
                pList.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("Office_Document_HomeSearch", pList, MyTable);
                return MyTable;
            }
            catch
            {
                // Any failure returns the empty or partly filled table, so a caller cannot tell an
                // error apart from no results.
                return MyTable;
            }
        }

        //查询 转发接受数据 Office_Document
        public DataTable queryMyReceive(Hashtable ht)
        {
            DataTable MyTable = new DataTable();
            try
            {
                ParameterList pList = new ParameterList();
                IDictionaryEnumerator IDE = ht.GetEnumerator();
                while (IDE.MoveNext())
                {
                    pList.addParameter(IDE.Key.ToString(), SqlDbType.VarChar, 2000, PublicFuction.CStrToSqlStr(IDE.Value.ToString()));
                }
                pList.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("Office_Document_Search", pList, MyTable);
                return MyTable;
            }
            catch
            {
                return MyTable;
            }
        }

        /// <summary>
        /// Full received list with the same recipient, deletion and Status rules as HomeMyReceive.
        /// It adds ReadNum over all readers, CommentNum, and NotCommentReadNum, which counts the
        /// document's comments that have no Office_Comment read log for this user. It also adds the
        /// sender's department names. ReadNum has no IsNull, so it is NULL when nobody has read the
        /// document, while both comment counts default to 0.
        /// </summary>
        public DataTable queryMyReceive(string Condition)
        {
            string SQL = @" Declare @UserID bigint,@DepartmentID bigint 
Set @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"
Select A.*,U.UserName As SendUserName,
R.ReadNum as ReadNum,MR.MyReadNum,IsNull(DC.CommentNum,0) As CommentNum,IsNull(DCR.NotCommentReadNum,0) As NotCommentReadNum, 
P.ParamValueName As ClassName,D.DepartmentName SendDepartmentName,D.AncestorName As SendAncestorName 
From Office_Document A 
Left Join System_ParamValue P On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
Left Join System_Users U On A.CreateUserID=U.UserID 
Left Join System_Department D On U.DepartmentID=D.DepartmentID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS ReadNum From Office_ReadLog 
     Where DataTable='Office_Document' 
     Group by CID  
) R On A.ID=R.CID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS MyReadNum From Office_ReadLog 
     Where DataTable='Office_Document' And ReadUserID=@UserID 
     Group by CID  
) MR On A.ID=MR.CID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS CommentNum From Office_Comment 
     Where TableName='Office_Document'  
     Group by CID  
) DC On A.ID=DC.CID 
Left Join (
	Select A.CID,Count(*) As NotCommentReadNum From Office_Comment A		
	Left Join (
		Select * From Office_Readlog
			Where DataTable='Office_Comment' And ReadUserID=@UserID
		) B On A.ID=B.CID
	Where A.TableName='Office_Document'  
		And B.ID Is Null
		Group by A.CID
) DCR On A.ID=DCR.CID
Where
 A.ID IN(
     Select RelateID From Office_RelateUser
     Where TableName in ('Office_Document_C','Office_Document_M') 
         And (
	    	(TypeID=1 And CID=@UserID)
	        Or 
	    	(TypeID=2 And CID IN(Select DepartmentID From System_Users Where UserID=@UserID Union select DepartmentID from System_UserDepartment where UserID=@UserID ))
	        )
     )
 And A.ID Not IN (
     Select CID From Office_UserDelete Where TableName='Office_Document' And  UserID=@UserID 
     Union 
     Select CID From Office_UserDelete Where TableName='Office_Document_Send' And CID Not IN(Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID  ) 
 ) 
And IsNull(A.Status,0) Not IN (0)

";
            if (Condition != null)
            {
                SQL += Condition;
            }
            // Same department-change rule as HomeMyReceive, written as a correlated Not Exists on
            // A.ID=AA.ID instead of Not IN.
            if ((new COSystemLib.Ado.SystemParamValue().getParamValue("10052002", "1")).Equals("1"))
            {
                DateTime minDate = new HumanResourceLib.HumanInfo.ChangeDetail().GetLastDepartmentChange(System.Web.HttpContext.Current.Session["UserID"].ToString());
                if ((minDate.Year > 1900) && (minDate.Year < 9999))
                {


                    // Only the user's main department in System_Users is matched; a document sent
                    // to it one day or more before minDate is excluded.
                    SQL = SQL + @" And Not Exists ( 
     Select 1 From Office_Document AA Where Exists(
		    Select 1 From Office_RelateUser Where TypeID=2 
							And Exists( 
									Select 1 From System_Users 
									Where UserID=@UserID And DepartmentID=Office_RelateUser.CID 
  						)
					And AA.ID=RelateID
				)  
         And  DateDiff(d,AA.SendDate,'" + minDate.ToString("yyyy-MM-dd") + "')>0 "
                        +
"         And A.ID=AA.ID\n";

                    SQL = SQL + @") 
";
                }
            }
            // Sorts by SendDate and breaks ties by id, both newest first.
            SQL = SQL + @" Order By A.SendDate Desc,A.ID Desc ";

            DataTable MyTable = new DataTable();
            DataSource.Query(SQL, MyTable);
            return MyTable;
        }

        //查询发布的公文
        public DataTable query(string Condition)
        {
            string SQL = @"Declare @UserID bigint 
 Set @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString()
            +  @" 
 Select A.*,
IsNull(R.ReadNum,0) as ReadNum, IsNull(DC.CommentNum,0) CommentNum, 
 IsNull(DCR.NotCommentReadNum,0) As NotCommentReadNum,P.ParamValueName As ClassName 
From Office_Document A 
Left Join ( 
Select CID,IsNull(Count(*),0) AS ReadNum From Office_ReadLog 
Where DataTable='Office_Document' 
Group by CID  
) R On A.ID=R.CID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS CommentNum From Office_Comment 
Where TableName='Office_Document'  
Group by CID  
) DC On A.ID=DC.CID 
Left Join System_ParamValue P On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001' 
 Left Join ( 
	Select A.CID,Count(*) As NotCommentReadNum From Office_Comment A	 
		Where A.TableName='Office_Document'  
			And Not Exists( 
				Select 1 From Office_Readlog  
					Where DataTable='Office_Comment' And ReadUserID=@UserID  
						And CID=A.ID 
				)			 
			Group by A.CID 
	) DCR On A.ID=DCR.CID 
Where A.CreateUserID=@UserID
And Not Exists (
  Select 1 From Office_UserDelete Where TableName='Office_Document_Send' And A.ID =CID 
) 
";
            if (Condition != null)
            {
                SQL += Condition;
            }
            SQL = SQL + @" Order By A.ID Desc ";

            DataTable MyTable = new DataTable();
            DataSource.Query(SQL, MyTable);
            return MyTable;
        }

        /// <summary>
        /// Inserts a new document, its chief and minor recipient groups and its file count in one
        /// transaction, then returns the new id through ID. ht is changed by the call: CreateUserID
        /// and CreateDate are added with Hashtable.Add, which throws if either key is already
        /// present.
        /// </summary>
        public ReturnCode Send(Hashtable ht, string Cuserid, string Cdepartmentid, string Muserid, string Mdepartmentid, out long ID)
        {
            ID = 0;
            ht.Add("CreateUserID", System.Web.HttpContext.Current.Session["UserID"].ToString());
            ht.Add("CreateDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            #region 解析相关人员
            // Single quotes are removed and the text is split on commas; for example "3,'7',"
            // gives "3", "7" and "". Null becomes a single empty entry, and empty entries are
            // skipped when rows are written.
            string[] Cuserids = (Cuserid == null ? "" : Cuserid.Replace("'", "")).Split(',');
            string[] Cdepartmentids = (Cdepartmentid == null ? "" : Cdepartmentid.Replace("'", "")).Split(',');
            string[] Muserids = (Muserid == null ? "" : Muserid.Replace("'", "")).Split(',');
            string[] Mdepartmentids = (Mdepartmentid == null ? "" : Mdepartmentid.Replace("'", "")).Split(',');
            #endregion

            #region 组合SQL语句
            System.Text.StringBuilder SBfield = new System.Text.StringBuilder();
            System.Text.StringBuilder SBValues = new System.Text.StringBuilder();
            System.Text.StringBuilder SBSQL = new System.Text.StringBuilder();
            SBSQL.Append(
@"Begin Transaction 
Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Insert Into Office_Document
(");
            // Each key becomes a bracketed column name with "]" doubled, and each value becomes a
            // quoted literal passed through CStrToSqlStr. An empty string is written as NULL.
            IDictionaryEnumerator IDE = ht.GetEnumerator();
            while (IDE.MoveNext())
            {
                SBfield.Append("[" + PublicFuction.CStrToSqlStr(IDE.Key.ToString()).Replace("]", "]]") + "],");
                if (!IDE.Value.ToString().Equals(""))
                {
                    SBValues.Append("'" + PublicFuction.CStrToSqlStr(IDE.Value.ToString()) + "',");
                }
                else
                {
                    SBValues.Append("NULL,");
                }
            }
            // Substring drops the trailing comma from both the column list and the value list.
            if (!SBfield.ToString().Equals(""))
            {
                SBSQL.Append(SBfield.ToString().Substring(0, SBfield.ToString().Length - 1) + @"
)Values(
" + SBValues.ToString().Substring(0, SBValues.ToString().Length - 1) + ")" +
@"
");
            }
            // SCOPE_IDENTITY gives the id of the row just inserted. Every chief row shares one new
            // RID, the largest RID plus one; for example, if the largest RID is 40, the chief
            // group is 41.
            SBSQL.Append(
@"Select @ID=SCOPE_IDENTITY() 
Select @RID_C=IsNull(Max(RID),0)+1 From Office_RelateUser 
");
            #region 生成相关人员数据
            for (int i = 0; i < Cuserids.Length; i++)
            {
                if (!Cuserids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'1','" + Cuserids[i] + "') \n");
                }
            }
            for (int i = 0; i < Cdepartmentids.Length; i++)
            {
                if (!Cdepartmentids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'2','" + Cdepartmentids[i] + "') \n");
                }
            }

            // Computed after the chief inserts, so with chief rows at 41 the minor group becomes
            // 42. With no chief rows it also becomes 41, but the chief id is then reset to 0
            // below.
            SBSQL.Append(
@"Select @RID_M=IsNull(Max(RID),0)+1 From Office_RelateUser 
");
            for (int i = 0; i < Muserids.Length; i++)
            {
                if (!Muserids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'1','" + Muserids[i] + "') \n");
                }
            }
            for (int i = 0; i < Mdepartmentids.Length; i++)
            {
                if (!Mdepartmentids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'2','" + Mdepartmentids[i] + "') \n");
                }
            }
            #endregion
            // FileNum is the number of System_File rows that share the new document's FileID.
            SBSQL.Append(@"Declare @FileNum int 
 Select @FileNum=Count(*) From System_File Where FileID IN(Select FileID From Office_Document Where ID=@ID ) 
 " +
@" Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where ID=@ID 
");
            // A group that received no rows is stored as 0 rather than as an unused RID.
            SBSQL.Append(
@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
"
);
            // If the document row exists, its group ids are saved and @ID is returned. Otherwise
            // any relate rows are removed and 0 is returned.
            SBSQL.Append(
@"IF Exists(Select ID From Office_Document Where ID=@ID )
Begin 
Update Office_Document 
Set ChiefRelateUser=@RID_C,MinorRelateUser=@RID_M 
Where ID=@ID 
End 
Else
Begin
Delete Office_RelateUser Where RelateID=@ID And TableName in ('Office_Document_C','Office_Document_M') 
Delete Office_Document Where ID=@ID 
Set @ID=0 
 End
Select @ID 
");
            SBSQL.Append(@"Commit Transaction");
            #endregion

            DataTable tempTable = new DataTable();
            ReturnCode rc = DataSource.Query(SBSQL.ToString(), tempTable);
            // With no result row, ID stays 0.
            if (tempTable.Rows.Count > 0)
            {
                //返回修改后的发文ID
                ID = PublicFuction.CNullToInt64(tempTable.Rows[0][0]);
                // Reminders are sent only when both TimeMsg and Status are "1". This runs as a
                // separate call after the transaction has committed.
                if (ht["TimeMsg"] != null && ht["TimeMsg"].ToString().Equals("1") && ht["Status"] != null && ht["Status"].ToString().Equals("1"))
                    SendTimeMessage(ID);
            }
            
            return rc;
        }

        /// <summary>
        /// Rewrites an existing document and its recipient groups in one transaction. Each group
        /// keeps its stored RID, or gets the largest RID plus one when the stored value is 0 or
        /// NULL. All rows of that RID are deleted and the lists are inserted again, so an empty
        /// list clears that group.
        /// </summary>
        public ReturnCode Edit(Hashtable ht, string Cuserid, string Cdepartmentid, string Muserid, string Mdepartmentid, long ID)
        {
            #region 解析相关人员
            string[] Cuserids = (Cuserid == null ? "" : Cuserid.Replace("'", "")).Split(',');
            string[] Cdepartmentids = (Cdepartmentid == null ? "" : Cdepartmentid.Replace("'", "")).Split(',');
            string[] Muserids = (Muserid == null ? "" : Muserid.Replace("'", "")).Split(',');
            string[] Mdepartmentids = (Mdepartmentid == null ? "" : Mdepartmentid.Replace("'", "")).Split(',');
            #endregion

            #region 组合SQL语句
            System.Text.StringBuilder SBfield = new System.Text.StringBuilder();
            System.Text.StringBuilder SBSQL = new System.Text.StringBuilder();
            SBSQL.Append(
@"Begin Transaction 
Declare @ID bigint,@RID_C bigint ,@RID_M bigint 
Select @ID=ID,@RID_C=ChiefRelateUser,@RID_M=MinorRelateUser From Office_Document Where ID=" + ID.ToString() + @" 
IF (IsNull(@RID_C,0)=0) Select @RID_C=IsNull(Max(RID),0)+1 From Office_RelateUser 
Delete Office_RelateUser Where RID=@RID_C 
");
            #region 生成相关人员数据
            for (int i = 0; i < Cuserids.Length; i++)
            {
                if (!Cuserids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'1','" + Cuserids[i] + "') \n");
                }
            }
            for (int i = 0; i < Cdepartmentids.Length; i++)
            {
                if (!Cdepartmentids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_C,'Office_Document_C',@ID,'2','" + Cdepartmentids[i] + "') \n");
                }
            }
            // If the chief group was just allocated and filled, the largest RID has grown, so the
            // minor group gets the next number.
            SBSQL.Append(
@"IF (IsNull(@RID_M,0)=0) Select @RID_M=IsNull(Max(RID),0)+1 From Office_RelateUser 
Delete Office_RelateUser Where RID=@RID_M 
");
            for (int i = 0; i < Muserids.Length; i++)
            {
                if (!Muserids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'1','" + Muserids[i] + "') \n");
                }
            }
            for (int i = 0; i < Mdepartmentids.Length; i++)
            {
                if (!Mdepartmentids[i].Trim().Equals(""))
                {
                    SBSQL.Append("Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)values(@RID_M,'Office_Document_M',@ID,'2','" + Mdepartmentids[i] + "') \n");
                }
            }
            #endregion

            // Each key becomes a bracketed column with "]" doubled. A blank or whitespace value is
            // set to Null, and any other value is quoted with its single quotes doubled.
            SBSQL.Append(@"Update Office_Document Set ");
            IDictionaryEnumerator IDE = ht.GetEnumerator();
            while (IDE.MoveNext())
            {
                SBfield.Append(@"
 [" + IDE.Key.ToString().Replace("]", "]]") + @"]=");
                if (!IDE.Value.ToString().Trim().Equals(""))
                {
                    SBfield.Append(@"'" + IDE.Value.ToString().Replace("'", "''") + @"',");
                }
                else
                {
                    SBfield.Append("Null,");
                }
            }
            // The trailing comma is dropped and the update is limited to the given ID.
            if (!SBfield.ToString().Equals(""))
            {
                SBSQL.Append(SBfield.ToString().Substring(0, SBfield.ToString().Length - 1) + @" 
 Where ID=" + ID + @" 
");
            }

            SBSQL.Append(
@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
"
);
            SBSQL.Append(
@"IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_C' And RelateID IN(@ID) ) Set @RID_C=0 
IF Not Exists(Select RID From Office_RelateUser Where TableName='Office_Document_M' And RelateID IN(@ID) ) Set @RID_M=0 
"
);

            // The group ids are saved, and @ID is selected, only when neither RID is also used by
            // another document's rows. The result row signals that this step ran.
            SBSQL.Append(
@"IF Not Exists(Select RID From Office_RelateUser Where RID=@RID_C And RelateID Not IN(@ID) UNION Select RID From Office_RelateUser Where RID=@RID_M And RelateID Not IN(@ID)  )
Begin 
Update Office_Document 
Set ChiefRelateUser=@RID_C,MinorRelateUser=@RID_M 
Where ID=@ID 
Select @ID 
End 
"
);
            // After the file count is refreshed, Office_UserDelete rows for this document are
            // removed, so recipients who had deleted it see it again.
            SBSQL.Append(@"Declare @FileNum int 
 Select @FileNum=Count(*) From System_File Where FileID IN(Select FileID From Office_Document Where ID=@ID ) 
 " +
@" Update Office_Document 
Set FileNum=IsNull(@FileNum,0) 
Where ID=@ID 
Delete Office_UserDelete Where TableName='Office_Document' And CID=@ID 
");
            SBSQL.Append(@"Commit Transaction");
            #endregion

            DataTable tempTable = new DataTable();
            ReturnCode rc = DataSource.Query(SBSQL.ToString(), tempTable);
            // A row comes back only when the group ids were saved above. Only then are reminders
            // considered, under the same TimeMsg and Status rule as Send.
            if (tempTable.Rows.Count > 0)
            {
                if (ht["TimeMsg"] != null && ht["TimeMsg"].ToString().Equals("1") && ht["Status"] != null && ht["Status"].ToString().Equals("1"))
                    SendTimeMessage(ID);
            }
            
            return rc;
        }
        /// <summary>
        /// 公文发送信息提醒
        /// </summary>
        /// <param name="ID">公文编号</param>
        public ReturnCode SendTimeMessage(long ID)
        {
            string SQL =
@"Declare @ID Bigint,@Title varchar(2000)
Select @ID=ID,@Title=Title From Office_Document Where ID=" + ID
+ @" 
Insert Into System_TimeMessage (ToUserID,SendUserID,[Content],Location,TypeID,WorkID,BusinessDateTime) 
 Select A.UserID," + System.Web.HttpContext.Current.Session["UserID"].ToString() + @",'您有新的公文《'+@Title+'》请即时查看',
'javascript:window.open(IPATH+''/OfficeManagement/RoutinelyManager/Document/DocumentView.aspx?ID='+Convert(varchar(20),@ID)+''');',
10052010,@ID,GetDate() From (Select UserID From System_Users Where UserID IN(Select CID From Office_RelateUser Where RelateID=@ID And TypeID=1 And TableName like 'Office_Document%') And UserStatus IN(1) And Len(Account)>0 
Union 
Select UserID From System_Users Where DepartmentID IN(Select CID From Office_RelateUser Where RelateID=@ID And TypeID=2 And TableName like 'Office_Document%') And UserStatus IN(1) And Len(Account)>0 
) A 
";
            return DataSource.Execute(SQL);
        }

        //根据删除条件 删除公文
        public int delete(string Id)
        {
            long DocumentID;
            long.TryParse(Id, out DocumentID);
            this.Parameters.addConditions("AND", "Id=" + DocumentID);
            return this.submit(BusinessBase.OperatorType.Delete);
        }

        //公文 修改
        public int update(string DocCode, string Title, string Content, string ClassID, string FileID, string ChiefRelateUser, string ChiefRelateUserName, string MinorRelateUser, string MinorRelateUserName, string SendOrg, string SendDate, string ValidData, string Status, string Id)
        {
            if (DocCode != null)
                this.Parameters.addParameter("@DocCode", DocCode);
            if (Title != null)
                this.Parameters.addParameter("@Title", Title);
            if (Content != null)
                this.Parameters.addParameter("@Content", Content);
            if (ClassID != null)
                this.Parameters.addParameter("@ClassID", ClassID);
            if (FileID != null)
                this.Parameters.addParameter("@FileID", FileID);
            if (ChiefRelateUser != null)
                this.Parameters.addParameter("@ChiefRelateUser", ChiefRelateUser);
            if (ChiefRelateUserName != null)
                this.Parameters.addParameter("@ChiefRelateUserName", ChiefRelateUserName);
            if (MinorRelateUser != null)
                this.Parameters.addParameter("@MinorRelateUser", MinorRelateUser);
            if (MinorRelateUserName != null)
                this.Parameters.addParameter("@MinorRelateUserName", MinorRelateUserName);
            if (SendOrg != null)
                this.Parameters.addParameter("@SendOrg", SendOrg);
            if (SendDate != null)
                this.Parameters.addParameter("@SendDate", SendDate);
            if (ValidData != null && !ValidData.Equals(""))
                this.Parameters.addParameter("@ValidData", ValidData);
            else
            {
              this.Parameters.addParameter("@ValidData", null);
            }
            if (Status != null)
                this.Parameters.addParameter("@Status", Status);
            long DocumentID;
            long.TryParse(Id, out DocumentID);
            this.Parameters.addConditions("AND", "Id=" + DocumentID);
            return this.submit(BusinessBase.OperatorType.Update, BusinessBase.LoggerType.Log);
        }
    }
}
