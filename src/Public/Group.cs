/*
 * Manages contact groups in System_Group and their memberships in System_GroupList for the
 * session's "UserID". Query and MyGroup list the user's own groups. SetGroupAgent and
 * SetGroupAgentUsers replace a group's membership with a given ID list in one SQL batch. Delete,
 * update and add maintain the group rows themselves. Delete, update and both membership methods
 * act only on groups whose CreateUserID matches the session user.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using COSystemLib.Base;
using COSystemLib;
using COSystemLib.Ado;
using System.Web;

namespace AdministrationLib.Public
{
	public class Group:BusinessBase
	{
		/// <summary>
		/// 原型：Group()
		/// <para>说明：构造函数类，初始参数，并且对数据库表进行映射</para>
		/// </summary>
		public Group():base("System_Group")
		{			
		}
		
		//显示组别信息
		public System.Data.DataTable Query(string Condition)
		{
			// GroupNum counts membership rows through a left join, so a group without members
			// still appears, with 0. Condition is inserted before Group By, so it must begin with
			// a connector such as "And" and use the aliases A or B.
			string Sql = @"Select A.ID,A.[Name],Count(B.ID) As GroupNum From System_Group A 
Left Join System_GroupList B 
 ON A.ID=B.GroupID 
 Where  
 A.CreateUserID IN("+HttpContext.Current.Session["UserID"].ToString()+@") 
 
";
			if(Condition !=null )
			{
				Sql += Condition;
			}
			Sql+=" Group By A.ID,A.[Name] \n";
			DataTable dt= new DataTable();
			COSystemLib.DataSource.Query(Sql,null,dt);
			return dt;
		}

		public System.Data.DataTable MyGroup(string Condition)
		{
			// Same ownership filter as Query, without the counts, ordered by group ID.
			string Sql = @"Select A.ID,A.[Name] From System_Group A 
 Where  
 A.CreateUserID IN("+HttpContext.Current.Session["UserID"].ToString()+@") 
 
";
			if(Condition !=null )
			{
				Sql += Condition;
			}
			Sql+=" Order By A.ID  \n";
			DataTable dt= new DataTable();
			COSystemLib.DataSource.Query(Sql,null,dt);
			return dt;
		}
		/// <summary>
		/// Replaces a group's members with the IDs in CID, keeping only IDs that exist as
		/// System_Users.UserID. It returns the resulting member count.
		/// </summary>
		public long SetGroupAgentUsers(string CID,string GroupID)
		{
			string[] ids=CID.Split(',');
			string Sql=string.Empty;//先删除不是当前用户组的联系人,然后插入
			if((!CID.Trim().Equals("")) && (ids.Length>0))
			{
				// @GroupID is set only if the group belongs to @UserID. Otherwise it stays null:
				// the delete matches nothing, the insert is blocked by "@GroupID Is Not Null", and
				// the count is 0. Existing members in the new list are left in place. For example,
				// if a group holds 3 and 4 and CID is "4,5", member 3 is removed, 5 is added, and
				// the method returns 2.
				Sql=Sql+@"Declare @GroupID bigint 
Select @GroupID=ID From System_Group Where ID="+ToSqlIdList(GroupID)+" And CreateUserID=@UserID \n"+@"Create Table #Temp1(
ID bigint
)
Insert Into #Temp1
Select UserID From System_Users 
Where  UserID IN("+ToSqlIdList(CID)+@")
Delete System_GroupList 
Where GroupID=@GroupID 
And ContactID Not IN(
	Select ID From #Temp1
)

Insert Into System_GroupList(GroupID,ContactID)
Select @GroupID,A.ID From #Temp1 A
Left Join System_GroupList L On L.GroupID=@GroupID And A.ID=L.ContactID
Where L.ID Is Null And @GroupID Is Not Null

Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID
Drop Table #Temp1

";
			}
			else//传回来的ID不存在时,执行清空操作
			{
				// A blank CID clears every membership of an owned group, so the returned count is
				// 0.
				Sql=Sql+@"Declare @GroupID bigint 
Select @GroupID=ID From System_Group Where ID="+ToSqlIdList(GroupID)+@" And CreateUserID=@UserID 
Delete System_GroupList Where  GroupID=@GroupID 
Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID

";
			}
			DataTable dt= new DataTable();
			ParameterList pList=new ParameterList();
			// @UserID is the only bound parameter; the group and member IDs are embedded after
			// ToSqlIdList.
			pList.addParameter("@UserID",HttpContext.Current.Session["UserID"].ToString());
			COSystemLib.DataSource.Query(Sql,pList,dt);
			return PublicFuction.CNullToInt64(dt.Rows[0][0]);
		}

		/// <summary>
		/// Same flow as SetGroupAgentUsers, except that members are checked against Office_Contact
		/// IDs instead of System_Users.
		/// </summary>
		public long SetGroupAgent(string CID,string GroupID)
		{
			string[] ids=CID.Split(',');
			string Sql=string.Empty;//先删除不是当前用户组的联系人,然后插入
			if((!CID.Trim().Equals("")) && (ids.Length>0))
			{
				Sql=Sql+@"Declare @GroupID bigint 
Select @GroupID=ID From System_Group Where ID="+ToSqlIdList(GroupID)+" And CreateUserID=@UserID \n"+@"Create Table #Temp1(
ID bigint
)
Insert Into #Temp1
Select ID From Office_Contact 
Where  ID IN("+ToSqlIdList(CID)+@")
Delete System_GroupList 
Where GroupID=@GroupID 
And ContactID Not IN(
	Select ID From #Temp1
)

Insert Into System_GroupList(GroupID,ContactID)
Select @GroupID,A.ID From #Temp1 A
Left Join System_GroupList L On L.GroupID=@GroupID And A.ID=L.ContactID
Where L.ID Is Null And @GroupID Is Not Null

Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID
Drop Table #Temp1

";
			}
			else//传回来的ID不存在时,执行清空操作
			{
				Sql=Sql+@"Declare @GroupID bigint 
Select @GroupID=ID From System_Group Where ID="+ToSqlIdList(GroupID)+@" And CreateUserID=@UserID 
Delete System_GroupList Where  GroupID=@GroupID 
Select Count(ContactID) As GroupNum From System_GroupList Where GroupID=@GroupID

";
			}
			DataTable dt= new DataTable();
			ParameterList pList=new ParameterList();
			pList.addParameter("@UserID",HttpContext.Current.Session["UserID"].ToString());
			COSystemLib.DataSource.Query(Sql,pList,dt);
			return PublicFuction.CNullToInt64(dt.Rows[0][0]);
		}

		public int Delete(string CID)
		{
			CID=ToSqlIdList(CID);
			// Memberships are removed before their groups. Both deletes are limited to groups the
			// session user created.
			string Sql=@" Delete System_GroupList Where GroupID In (
 Select ID From System_Group Where ID IN("+CID+@") And CreateUserID IN("+HttpContext.Current.Session["UserID"].ToString()+@") 
) 
Delete System_Group Where ID IN("+CID+@") And CreateUserID IN("+HttpContext.Current.Session["UserID"].ToString()+@") 

";
			return COSystemLib.DataSource.Execute(Sql,null).Code;
		}

		public int update(string GroupName,string TableName,string IsPublic,string ID)
		{
			this.Parameters.addParameter("@Name",GroupName);
			this.Parameters.addParameter("@TableName",TableName);
			this.Parameters.addParameter("@IsPublic",IsPublic);
			this.Parameters.addConditions("AND", "ID="+ToSqlIdList(ID));
			// The session UserID also passes through ToSqlIdList, so a non-numeric value becomes
			// Null and the update matches no row.
			this.Parameters.addConditions("AND", "CreateUserID="+ToSqlIdList(HttpContext.Current.Session["UserID"].ToString()));
			return this.submit(OperatorType.UpdateOperator,LoggerType.Insert);
		}

		public int add(string GroupName,string TableName,string IsPublic)
		{
			this.Parameters.addParameter("@Name",GroupName);
			this.Parameters.addParameter("@TableName",TableName);
			this.Parameters.addParameter("@IsPublic",IsPublic);
			this.Parameters.addParameter("@CreateUserID", HttpContext.Current.Session["UserID"].ToString());
			this.Parameters.addParameter("@CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
			// On a positive submit result, returns getMaxBusinessId converted by CNullToInt;
			// otherwise returns submit's result unchanged.
			int result = this.submit(OperatorType.InsertOperator,LoggerType.Insert);
			if(result > 0)
				return PublicFuction.CNullToInt(this.getMaxBusinessId()); 
			else
				return result;
		}

		/// <summary>
		/// Identical to Contact.ToSqlIdList: parsable items become canonical longs, others become
		/// Null, and null or blank input is returned unchanged.
		/// </summary>
		private static string ToSqlIdList(string IDs)
		{
			if(IDs==null||IDs.Trim().Length==0)
				return IDs;
			string[] items=IDs.Split(',');
			for(int i=0;i<items.Length;i++)
			{
				long value;
				items[i]=long.TryParse(items[i].Trim(),out value)?value.ToString():"Null";
			}
			return string.Join(",",items);
		}
	}
}
