/*
 * Reads and writes contact records in Office_Contact on behalf of the user stored in the web
 * session's "UserID" entry. Query and GroupQuery build SELECT text from session values, a
 * configured visibility scope and caller fragments, then fill a DataTable through
 * COSystemLib.DataSource.Query. Delete and upInfo also send raw SQL, while add and update stage
 * values in the inherited Parameters list and pass them to submit. ID strings from callers go
 * through ToSqlIdList before they are placed in SQL. Query, GroupQuery, Delete and add read
 * HttpContext.Current.Session, so they need a request whose session has "UserID" set.
 */
namespace AdministrationLib.Public
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.OleDb;
	using System.Collections;
	using COSystemLib.Base;
	using COSystemLib;
	using System.Web;
	using COSystemLib.Ado;
	using System.Text;

	public class Contact:BusinessBase
	{
		#region // 构造函数

		/// <summary>
		/// 原型：public Contact()
		/// <para>说明：初始构造函数业务类，同时启用记录事件日志功能，表名：Office_Contact</para>
		/// </summary>
		public Contact() : base("Office_Contact")
		{
		}

		#endregion

		#region // 用户自定义的点击操作及功能函数部分

		/// <summary>
		/// Returns the contacts the session user may see. For inner contacts (IsInner=1), the name,
		/// department, job, phone and email come from the joined user row U; other contacts use
		/// their own columns. Condition is appended raw after the visibility filter, so it must
		/// begin with a connector such as "And" and may use the aliases A, U, DD, S, b, d, f and g.
		/// </summary>
		public DataTable Query(string Condition)
		{
			// The derived table U unions plain System_Users rows with one row per
			// System_UserDepartment assignment, where the assigned department and business replace
			// the user's own. Union removes only exact duplicates, so a user with an extra
			// assignment appears twice and can produce two rows for the same inner contact.
			string Sql = @"Select A.ID,U.DepartmentID,U.Business,
 A.CreateUserID,A.IsInner,A.IsPublic,A.Appellation,A.Company,A.Address,A.Zip,A.Fax,A.HttpAddress,A.Remark,U.EmployeePicPath,
Case 
 When A.IsInner=1 Then S.ParamValueName 
 When IsNull(A.IsInner,0)<>1 And A.Sex=0 Then '男' 
 When IsNull(A.IsInner,0)<>1 And A.Sex=1  Then '女' 
 End As SexName ,
Case 
 When A.IsInner=1 Then '公司' 
 Else '私人' 
 End As InnerName, 
Case When A.IsInner=1 Then U.UserName Else A.UserName End As UserName, 
Case When A.IsInner=1 Then DD.DepartmentName Else A.Department End As Department, 
Case When A.IsInner=1 Then DD.AncestorName Else A.Department End As AncestorName, 
Case When A.IsInner=1 Then f.paramvalueName Else A.Jobs End As Jobs, 
Case When A.IsInner=1 Then U.OfficePhone Else A.OfficePhone End As OfficePhone, 
Case When A.IsInner=1 Then U.HomePhone Else A.HomePhone End As HomePhone, 
Case When A.IsInner=1 Then U.MobilePhone Else A.MobilePhone End As MobilePhone, 
Case When A.IsInner=1 Then U.MobileCutty Else A.MobileCutty End As MobileCutty, 
Case When A.IsInner=1 Then U.OtherPhone Else A.OtherPhone End As OtherPhone, 
Case When A.IsInner=1 Then U.Email Else A.Email End As Email 
From Office_Contact A 
 Left Join (
	Select A.UserID,A.DepartmentID,A.UserName,A.OfficePhone,A.HomePhone,A.MobilePhone,A.MobileCutty,A.OtherPhone,A.Email,
		A.Sex,A.EmployeePicPath,A.post,A.isDifficulty,A.Business,A.SalaryLevel,A.OrderID,A.UserStatus,A.WorkDate
		from System_Users A
	Union 
	Select A.UserID,Case When UD.DepartmentID Is Null Then A.DepartmentID Else UD.DepartmentID End As DepartmentID ,A.UserName,A.OfficePhone,A.HomePhone,A.MobilePhone,A.MobileCutty,A.OtherPhone,A.Email,
		A.Sex,A.EmployeePicPath,A.post,A.isDifficulty,
		Case When UD.BusinessID Is Null Then A.Business Else UD.BusinessID End As Business
		,A.SalaryLevel,A.OrderID,A.UserStatus,A.WorkDate
		from System_Users A
		Left Join System_UserDepartment UD
		On A.UserID=UD.UserID
		Where UD.UserID Is Not Null 
)
 U On A.IsInner=1 And A.CreateUserID=U.UserID 
 Left Join System_Department DD On U.DepartmentID=DD.DepartmentID 
 left join system_paramvalue S on U.Sex = S.paramvalueID and S.paramtypeid = 6 
 left join system_paramvalue b on U.post = b.paramvalue and b.paramtypeid = 30 
 left join system_paramvalue d on U.isDifficulty = d.paramvalue and d.paramtypeid = 31 
 left join system_paramvalue f on U.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g on U.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
 Where 
 Exists(
 Select 1 From ( Select ID From Office_Contact Where Exists(
     Select 1 From System_Users AA  " ;
			// Limits the creators whose public contacts count to users whose IsDifficulty is -1, 1
			// or 2.
			Sql += @" Where 1=1 And AA.IsDifficulty IN(-1,1,2) ";
			string DepartmentID;
			// 下列构成通讯录范围
			string PermissionsCode=new SystemParamValue().getParamValue("10109015","1");
			switch(PermissionsCode)
			{
				case "1":
					DepartmentID=new SystemUserPermission().getDocDepartmentsID(HttpContext.Current.Session["UserID"].ToString());
					// When the department list is blank, no department filter is added, so every
					// creator that passes the IsDifficulty check counts.
					if(DepartmentID.Trim().Length>0)
						Sql+="  And AA.DepartmentID IN("+DepartmentID+") \n";
					break;
				case "2"://查看所属部门的通讯录
					// A missing or blank ManageDepartmentsID likewise adds no department
					// restriction.
					if(HttpContext.Current.Session["ManageDepartmentsID"]!=null&&HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length>0)
						Sql+="  And AA.DepartmentID IN("+HttpContext.Current.Session["ManageDepartmentsID"].ToString()+") \n";
					break;
				default:
					Sql += "  And Exists (Select 1 From System_Department Where Status=1 And AA.DepartmentID=DepartmentID ) \n";
					break;
			}
			// Closes the first branch: a contact qualifies here only if IsPublic=1 and its creator
			// passed the scope filter.
			Sql+=" And CreateUserID=AA.UserID   ) And IsPublic=1 \n ";
			// The second union branch adds every contact the session user created, public or not,
			// except rows whose UserName is 'admin'.
			Sql+=@"  Union 
  Select ID From Office_Contact Where CreateUserID ="+HttpContext.Current.Session["UserID"].ToString()+@" and UserName<>'admin'   
 ) A1 Where A.ID=A1.ID )
";
			if(Condition !=null )
			{
				Sql += Condition;
			}
			// Nulls in each sort key are replaced by high placeholder values, so rows missing a
			// key sort after rows that have a lower value for that key.
			Sql+=@"  Order By IsNull(DD.OrderStr,'99999999'),IsNull(b.orderId,999999),IsNull(f.OrderID,999999),IsNull(g.OrderID,999999),IsNull(U.OrderID,999999),IsNull(U.workDate,'9999-01-01') ";

			DataTable dt= new DataTable();
			COSystemLib.DataSource.Query(Sql,null,dt);
			return dt;
		}

		/// <summary>
		/// Lists contacts the session user created or that are public, with IsGroup set to 1 when
		/// the contact has a System_GroupList row for GroupID and 0 otherwise. Unlike Query,
		/// SexName here is derived only from A.Sex, and any value other than 0 or 1 gives an empty
		/// string.
		/// </summary>
		public DataTable GroupQuery(string GroupID)
		{
			string Sql =@"Select A.*,Case 
 When A.Sex=0 Then '男' 
 When A.Sex=1 Then '女' 
 Else '' 
 End As SexName ,Case 
 When A.IsInner=1 Then '公司' 
 Else '私人' 
 End As InnerName, 
Case When L.ContactID Is Not Null then 1 
Else 0 End As IsGroup 
From Office_Contact A 
Left Join System_GroupList L 
On A.ID=L.ContactID And L.GroupID="+ToSqlIdList(GroupID)+@" 
Where 
(
 A.CreateUserID IN("+HttpContext.Current.Session["UserID"].ToString()+@") 
 Or 
 A.IsPublic='1'  
 )
";
			DataTable dt= new DataTable();
			COSystemLib.DataSource.Query(Sql,null,dt);
			return dt;
		}

		/// <summary>
		/// 原型：long Delete(CID)
		/// <para>说明：执行业务数据删除操作，并返回本次操作所影响的记录数量</para>
		/// </summary>
		/// <param name="CID">主键编号[string]</param>
		/// <returns>操作所影响的记录数量[long]</returns>
		public long Delete(string CID)
		{
			// Normalizes CID so that each item is a number or Null. For example, "5,x" becomes
			// "5,Null", and Null never matches inside IN.
			CID=ToSqlIdList(CID);
			// The batch runs three steps in order: drop group memberships, count the deletable
			// rows, then delete them. The count runs before the delete, so it reports how many
			// rows are about to be removed. It also limits deletion to non-inner contacts created
			// by the session user.
			string Sql="Delete System_GroupList \n";
			Sql+=@"Where ContactID IN( 
	Select ID From Office_Contact 
		Where IsNull(IsInner,0)<>1 And CreateUserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
		And ID IN("+CID+@")
) 
 Select Count(ID) As DelNumber From Office_Contact 
		Where IsNull(IsInner,0)<>1 And CreateUserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
		And ID IN("+CID+@")
Delete Office_Contact 
 Where ID IN( 
	Select ID From Office_Contact 
		Where IsNull(IsInner,0)<>1 And CreateUserID="+HttpContext.Current.Session["UserID"].ToString()+@" 
		And ID IN("+CID+@")
) 

";
			DataTable dt=new DataTable();
			// Any failure, including a batch that returns no row, returns -100 instead of
			// throwing.
			try {
				COSystemLib.DataSource.Query(Sql,null,dt);
				return PublicFuction.CNullToInt64(dt.Rows [0] [0]);
			} catch {
				return -100;
			}
		}

		/// <summary>
		/// Inserts a private contact (IsInner "0") owned by the session user and returns submit's
		/// result.
		/// </summary>
		public int add(string UserName, string Sex, string Appellation, string Jobs, string Department, string MobilePhone, string MobileCutty,string OfficePhone, string HomePhone, string OtherPhone, string Fax, string Email, string Company, string Address, string Zip, string HttpAddress, string Remark, string IsPublic)
		{
			this.Parameters.addParameter("@UserName", UserName);
			this.Parameters.addParameter("@Sex", Sex);
			this.Parameters.addParameter("@Appellation", Appellation);
			this.Parameters.addParameter("@Jobs", Jobs);
			this.Parameters.addParameter("@Department", Department);
			this.Parameters.addParameter("@MobilePhone", MobilePhone);
			this.Parameters.addParameter("@MobileCutty", MobileCutty);
			this.Parameters.addParameter("@OfficePhone", OfficePhone);	
			this.Parameters.addParameter("@HomePhone", HomePhone);			
			this.Parameters.addParameter("@OtherPhone", OtherPhone);
			this.Parameters.addParameter("@Fax", Fax);
			this.Parameters.addParameter("@Email", Email);
			this.Parameters.addParameter("@Company", Company);
			this.Parameters.addParameter("@Address", Address);
			this.Parameters.addParameter("@Zip", Zip);
			this.Parameters.addParameter("@HttpAddress", HttpAddress);	
			this.Parameters.addParameter("@Remark", Remark);
			this.Parameters.addParameter("@IsPublic", IsPublic);
			this.Parameters.addParameter("@IsInner", "0");
			//用户校验的参数设置
			this.Parameters.addParameter("@CreateUserID", HttpContext.Current.Session["UserID"].ToString());
			// DateTime.Now.ToString() formats the date with the server's current culture, unlike
			// Group.add, which uses a fixed "yyyy-MM-dd HH:mm" pattern.
			this.Parameters.addParameter("@CreateDate", DateTime.Now.ToString());
			return this.submit(OperatorType.InsertOperator,LoggerType.Insert);			
		}

		/// <summary>
		/// Builds an UPDATE from a Hashtable that maps column names to values. Names are bracketed
		/// with any ']' doubled, non-blank values are quoted with any single quote doubled, and
		/// values that are blank after trimming become Null. For example, {Fax:"", Zip:"100"}
		/// yields [Fax]=Null and [Zip]='100', in the Hashtable's enumeration order.
		/// </summary>
		public int upInfo(Hashtable ht,string ID)
		{
			
			StringBuilder str=new StringBuilder();
			string strsql="Update Office_Contact Set ";
			IDictionaryEnumerator e =ht.GetEnumerator();
			while(e.MoveNext())
			{
				str.Append("\n ["+e.Key.ToString().Replace("]","]]")+"]=");
				if(!e.Value.ToString().Trim().Equals(""))
				{
					str.Append("'"+e.Value.ToString().Replace("'","''")+"',");
				}
				else
				{
					str.Append("Null,");
				}
			}
			if(!str.ToString().Equals(""))
			{
				// Cuts the trailing comma from the last assignment before the WHERE clause is
				// appended.
				strsql=strsql+str.ToString().Substring(0,str.ToString().Length-1)+" \n Where ID="+ToSqlIdList(ID);
			}
			else
			{
				// An empty Hashtable returns -100 without touching the database; otherwise the
				// method returns Execute's Code.
				return -100;
			}
			return COSystemLib.DataSource.Execute(strsql,null).Code;
		}

		/// <summary>
		/// UserName, Address, Zip, HttpAddress, Remark and IsPublic are always staged. The other
		/// fields are skipped when null, and there is no MobileCutty parameter. A null or empty
		/// Company is staged as null. The target row is selected by the ID condition.
		/// </summary>
		public int update(string UserName, string Sex, string Appellation, string Jobs, string Department, string MobilePhone, string OfficePhone, string HomePhone, string OtherPhone, string Fax, string Email, string Company, string Address, string Zip, string HttpAddress, string Remark, string IsPublic,string ID)
		{
			
			this.Parameters.addParameter("@UserName", UserName);

			if(Sex!=null)this.Parameters.addParameter("@Sex", Sex);
			if(Appellation!=null)this.Parameters.addParameter("@Appellation", Appellation);
			if(Jobs!=null)this.Parameters.addParameter("@Jobs", Jobs);
			if(Department!=null)this.Parameters.addParameter("@Department", Department);
			if(MobilePhone!=null)this.Parameters.addParameter("@MobilePhone", MobilePhone);
			if(OfficePhone!=null)this.Parameters.addParameter("@OfficePhone", OfficePhone);	
			if(HomePhone!=null)this.Parameters.addParameter("@HomePhone", HomePhone);			
			if(OtherPhone!=null)this.Parameters.addParameter("@OtherPhone", OtherPhone);
			if(Fax!=null)this.Parameters.addParameter("@Fax", Fax);
			if(Email!=null)this.Parameters.addParameter("@Email", Email);
			if(Company!=null&&!Company.Equals(""))
			{
				this.Parameters.addParameter("@Company", Company);
			}
			else
			{
				this.Parameters.addParameter("@Company", null);
			}
			this.Parameters.addParameter("@Address", Address);
			this.Parameters.addParameter("@Zip", Zip);
			this.Parameters.addParameter("@HttpAddress", HttpAddress);	
			this.Parameters.addParameter("@Remark", Remark);
			this.Parameters.addParameter("@IsPublic", IsPublic);
			this.Parameters.addConditions("AND","ID="+ToSqlIdList(ID));
			return this.submit(OperatorType.UpdateOperator,LoggerType.Insert);
		}

		/// <summary>
		/// Rewrites a comma-separated ID string so that each item is its parsed long value, or the
		/// literal Null if it does not parse. For example, " 7, 08 ,abc" becomes "7,8,Null". Null
		/// or blank input is returned unchanged.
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

		#endregion
	}
}
