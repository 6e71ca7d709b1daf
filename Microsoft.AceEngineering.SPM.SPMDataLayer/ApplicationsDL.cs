/*
 * Stores and reads application records through SQL Server stored procedures, using the "SPMSQL"
 * connection string and SqlHelper on every call. The write methods map an ApplicationCDE onto a
 * fixed parameter array, along with a caller-built attribute string and contacts XML, and run a
 * non-query; InsertApplication also reads the procedure's return value back as the new ID. The
 * read methods open a SqlDataReader and turn each row into ListItem, ApplicationCDE,
 * ApplicationContactCDE or PropertyCDE objects. Every reader is closed in a finally block. The
 * methods share no state, so they can be called in any order.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.AceEngineering.SPM.SPMDataLayer 
{
	/// <summary>
	/// Stateless holder of static methods; each method builds its own parameters and passes the
	/// connection string to SqlHelper rather than sharing a connection.
	/// </summary>
	public class ApplicationsDL
	{
		#region EnterApplication Stored Procedure
		public static void EnterApplication(ApplicationCDE app,string attributeList,string contactsListXML)
		{
			String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;

			SqlParameter[] succParams = new SqlParameter[10];
			succParams[0] = new SqlParameter("@ApplicationName", SqlDbType.VarChar,50);
			succParams[0].Value = app.ApplicationName;
			succParams[1] = new SqlParameter("@version", SqlDbType.VarChar,50);
			succParams[1].Value = app.Version;
			succParams[2] = new SqlParameter("@Description", SqlDbType.VarChar,1000);
			succParams[2].Value = app.Description;
			succParams[3] = new SqlParameter("@StartDate", SqlDbType.DateTime);
			// The entity's dates are strings (the readers fill them with ToString), so the value
			// is converted to a date when the command runs, and text that cannot be read as a date
			// fails at that point.
			succParams[3].Value = app.StartDate;
			succParams[4] = new SqlParameter("@CompletionDate", SqlDbType.DateTime);
			succParams[4].Value = app.CompletionDate;
			succParams[5] = new SqlParameter("@OrganizationName", SqlDbType.VarChar,50);
			succParams[5].Value = app.OrganizationName;
			succParams[6] = new SqlParameter("@Active", SqlDbType.Bit);
			succParams[6].Value = app.Active;
			succParams[7] = new SqlParameter("@CreatedBy", SqlDbType.VarChar,50);
			succParams[7].Value = app.CreatedBy;
			// No size is given, so ADO.NET sizes this parameter from the length of the attribute
			// string.
			succParams[8] = new SqlParameter("@attribute", SqlDbType.VarChar);
			succParams[8].Value = attributeList;
			// The contacts XML is passed as a string and is only parsed as XML by SQL Server.
			succParams[9] = new SqlParameter("@contacts",SqlDbType.Xml);
			succParams[9].Value = contactsListXML;
			SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spInsertApplicationData", succParams);
		}
		#endregion

		#region Application Search Stored Procedure
		//Search Functionality
		public static ApplicationCDE GetData(string name, int appID)
		{
			// The number of result columns decides the mode: two columns fill ApplicationNameList
			// with a pick list, and more than two fill the detail fields from the first row.
			ArrayList alData = null;
			ListItem applicationName = null;
			SqlDataReader dr = null;
			ApplicationCDE appDetails = new ApplicationCDE();
			try
			{
				String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
	
				SqlParameter[] succParams = new SqlParameter[2];
				succParams[0] = new SqlParameter("@ApplicationName", SqlDbType.VarChar, 50);
				succParams[0].Value = name;
				succParams[1] = new SqlParameter("@ApplicationID", SqlDbType.Int);
				succParams[1].Value = appID;
				
				dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure,  "SPM_spSelectApplicationData", succParams);
				// Column 0 is read as the name and column 1 as the ID, so a row ("Portal", 12)
				// gives the text "Portal(12)" with the value "12".
				if (dr.FieldCount == 2)
				{				
					alData = new ArrayList();
					while (dr.Read()) 
					{ 
						applicationName = new ListItem();
						applicationName.Text = dr.GetString(0)+ "(" +dr.GetValue(1).ToString()+ ")";
						applicationName.Value = dr.GetValue(1).ToString();
						alData.Add(applicationName);
						applicationName=null;
					}
					appDetails.ApplicationNameList = alData;
					// This early return still runs the finally block, so the reader is closed.
					return appDetails;
				}
				else if (dr.FieldCount>2)
				{
					// Only the first row is mapped. If there are no rows, the caller gets a
					// default ApplicationCDE.
					if (dr.Read()) 
					{ 
						appDetails.ApplicationName = dr["ApplicationName"].ToString();
						appDetails.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
						appDetails.Version = dr["Version"].ToString();
						appDetails.Description = dr["Description"].ToString();
						appDetails.StartDate = dr["StartDate"].ToString();
						appDetails.CompletionDate = dr["CompletionDate"].ToString();
                        // A NULL column becomes DBNull, and its ToString is empty, so a missing
                        // actual completion date is stored as String.Empty.
                        if (dr["ActualCompletedDate"].ToString() != String.Empty)
                        {
                            appDetails.ActualCompletedDate = dr["ActualCompletedDate"].ToString();
                        }
                        else
                        {
                            appDetails.ActualCompletedDate = String.Empty;
                        }
						// A NULL OrganizationID turns into an empty string, and int.Parse then
						// throws a FormatException.
						appDetails.OrgID = int.Parse(dr["OrganizationID"].ToString());
						if(dr["Milestone"].ToString() == String.Empty)
							appDetails.Milestone = String.Empty;
						else
							appDetails.Milestone = dr["Milestone"].ToString();
						// Active is left at its default when the column is NULL; otherwise the
						// cast requires the column to arrive as a bool (SQL bit).
						if(dr["Active"].ToString() != String.Empty)
							appDetails.Active = (bool)dr["Active"];
					}
				}
			}			
			finally
			{
				// Closing here frees the reader even when mapping throws partway through.
				if(dr!=null && !dr.IsClosed) 
					dr.Close();
			}
			// Fewer than two columns, or an empty detail result, returns a new ApplicationCDE with
			// none of these fields set.
			return appDetails;
		}
		#endregion
		#region Search Data for similarity stored procedure
		/// <summary>
		/// Always treats the result as a two-column name/ID list, with no column-count check. When
		/// there are no matches it returns an empty list, not null.
		/// </summary>
		public static ArrayList GetSearchApplicationData(string name, int appID)
		{
			ArrayList alData = new ArrayList();
			ListItem applicationName = null;
			SqlDataReader dr = null;
			try
			{
				String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;

				SqlParameter[] succParams = new SqlParameter[2];
				succParams[0] = new SqlParameter("@ApplicationName", SqlDbType.VarChar,50);
				succParams[0].Value = name;
				succParams[1] = new SqlParameter("@ApplicationID", SqlDbType.Int);
				succParams[1].Value = appID;
				
				dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure,  "SPM_spSelectSearchApplicationData", succParams);
                while (dr.Read())
                {
                    applicationName = new ListItem();
                    // Same "name(id)" text format as GetData's list mode, so both can feed the
                    // same kind of list control.
                    applicationName.Text = dr.GetString(0) + "(" + dr.GetValue(1).ToString() + ")";
                    applicationName.Value = dr.GetValue(1).ToString();
                    alData.Add(applicationName);
                    applicationName = null;
                }
			}			
			finally
			{
				if(dr!=null && !dr.IsClosed) 
					dr.Close();
			}
			return alData;
		}
		#endregion
		#region Application Edit Stored Procedure
		/// <summary>
		/// Sends the full record, so fields the caller left unset are sent as they stand along with
		/// the changed ones.
		/// </summary>
		public static void UpdateApplication(ApplicationCDE app,string attributes,string contactsListXML)
		{
			String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;

			SqlParameter[] succParams = new SqlParameter[13];
			succParams[0] = new SqlParameter("@applicationID", SqlDbType.Int);
			succParams[0].Value = app.ApplicationID;
			succParams[1] = new SqlParameter("@ApplicationName", SqlDbType.VarChar,50);
			succParams[1].Value = app.ApplicationName;
			succParams[2] = new SqlParameter("@version", SqlDbType.VarChar,50);
			succParams[2].Value = app.Version;
			succParams[3] = new SqlParameter("@description", SqlDbType.VarChar,1000);
			succParams[3].Value = app.Description;
			succParams[4] = new SqlParameter("@startDate", SqlDbType.DateTime);
			succParams[4].Value = app.StartDate;
			succParams[5] = new SqlParameter("@completionDate", SqlDbType.DateTime);
			succParams[5].Value = app.CompletionDate;
			succParams[6] = new SqlParameter("@actualCompletedDate", SqlDbType.DateTime);
			// A null Value (unlike DBNull.Value) makes ADO.NET send no value at all, so an empty
			// actual completion date falls back to the procedure's default for
			// @actualCompletedDate.
			if(string.IsNullOrEmpty(app.ActualCompletedDate))
				succParams[6].Value = null;
			else
				succParams[6].Value = app.ActualCompletedDate;
			succParams[7] = new SqlParameter("@orgID", SqlDbType.Int);
			// Here the organization is sent by ID, while EnterApplication sends it by name.
			succParams[7].Value = app.OrgID; 
			succParams[8] = new SqlParameter("@active", SqlDbType.Bit);
			succParams[8].Value = app.Active;
			succParams[9] = new SqlParameter("@modifiedBy", SqlDbType.VarChar,50);
			succParams[9].Value = app.ModifiedBy;
			succParams[10] = new SqlParameter("@attribute", SqlDbType.VarChar);
			succParams[10].Value = attributes;
			succParams[11] = new SqlParameter("@contacts",SqlDbType.Xml);
			succParams[11].Value = contactsListXML;
            // Receives the same ApplicationID as @applicationID.
            succParams[12] = new SqlParameter("@appNameID", SqlDbType.Int);
            succParams[12].Value = app.ApplicationID;

			SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateApplicationData", succParams);
		}
		#endregion
        #region Application Edit Select By ID
        /// <summary>
        /// Fills the edit form from the first row. Unlike GetData, it also reads ContactAlias and
        /// OrgName, copies ActualCompletedDate and Milestone without the empty checks, and leaves
        /// Active unread.
        /// </summary>
        public static ApplicationCDE GetApplicationDataByID(int appID)
        {
            SqlDataReader dr = null;
            ApplicationCDE appDetails = new ApplicationCDE();
            try
            {
                String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;

                SqlParameter[] applicationParams = new SqlParameter[1];
                applicationParams[0] = new SqlParameter("@ApplicationID", SqlDbType.Int);
                applicationParams[0].Value = appID;

                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spSelectApplicationDataByID", applicationParams);
                if (dr.Read())
                {
                    appDetails.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
                    appDetails.ApplicationName = dr["ApplicationName"].ToString();
                    // Throws a FormatException if OrganizationID is NULL, because the empty string
                    // cannot be parsed.
                    appDetails.OrgID = int.Parse(dr["OrganizationID"].ToString());
                    appDetails.Version = dr["Version"].ToString();
                    appDetails.Description = dr["Description"].ToString();
                    appDetails.StartDate = dr["StartDate"].ToString();
                    appDetails.CompletionDate = dr["CompletionDate"].ToString();
                    appDetails.ActualCompletedDate = dr["ActualCompletedDate"].ToString();
                    appDetails.ContactAlias = dr["ContactAlias"].ToString();
                    appDetails.Milestone = dr["Milestone"].ToString();
                    appDetails.OrganizationName = dr["OrgName"].ToString();
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }
            return appDetails;
        }
		#endregion	
		#region Application Edit Select Contacts
		/// <summary>
		/// Builds one ApplicationContactCDE per row. With no rows it returns an empty list.
		/// </summary>
		public static List<ApplicationContactCDE> GetContactsByAppID(int appID)
		{
			List<ApplicationContactCDE> contacts = new List<ApplicationContactCDE>();
			SqlDataReader dr = null;
			ApplicationContactCDE cont = null;
			try
			{
				String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
				
				SqlParameter[] applicationParams = new SqlParameter[1];
				applicationParams[0] = new SqlParameter("@AppID", SqlDbType.Int);
				applicationParams[0].Value = appID;
				
				dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spSelectApplicationContacts", applicationParams);
				while (dr.Read()) 
				{ 

					cont = new ApplicationContactCDE();
					cont.Alias = dr["ContactAlias"].ToString();
					cont.ContactTypeID = dr["ContactTypeID"].ToString();
					cont.ContactTypeName = dr["ContactTypeName"].ToString();
					// A bit column's ToString is "True" or "False", which bool.Parse accepts; a
					// NULL gives an empty string, which makes bool.Parse throw.
					cont.Active = bool.Parse(dr["active"].ToString());
					cont.Email = dr["ContactEmail"].ToString();
					cont.Name = dr["ContactName"].ToString();
					contacts.Add(cont);
					cont = null;
				}
			}
			finally
			{
				if(dr!=null && !dr.IsClosed) 
					dr.Close();
			}
			return contacts;
		}
		#endregion
		/// <summary>
		///Stored Procedure for Inserting Application and return the application ID
		///</summary>
		/// 
		#region Application Start SP
		public static string InsertApplication(ApplicationCDE app,string attributeList,string contactsListXML)
		{
			// The first ten parameters mirror EnterApplication, except the organization goes as
			// the integer @OrgID; the last slot collects the procedure's RETURN value.
			String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;

			SqlParameter[] succParams = new SqlParameter[11];
			succParams[0] = new SqlParameter("@ApplicationName", SqlDbType.VarChar,50);
			succParams[0].Value = app.ApplicationName;
			succParams[0].Direction=ParameterDirection.Input;			
			succParams[1] = new SqlParameter("@version", SqlDbType.VarChar,50);
			// Calling ToString here throws a NullReferenceException when Version is null, whereas
			// EnterApplication passes the null through.
			succParams[1].Value = app.Version.ToString();				
			succParams[1].Direction=ParameterDirection.Input;	
			succParams[2] = new SqlParameter("@Description", SqlDbType.VarChar,1000);
			succParams[2].Value = app.Description;	
			succParams[2].Direction=ParameterDirection.Input;				
			succParams[3] = new SqlParameter("@StartDate", SqlDbType.DateTime);
			succParams[3].Value = app.StartDate;		
			succParams[3].Direction=ParameterDirection.Input;	
			succParams[4] = new SqlParameter("@CompletionDate", SqlDbType.DateTime);
			succParams[4].Value = app.CompletionDate;	
			succParams[4].Direction=ParameterDirection.Input;	
			succParams[5] = new SqlParameter("@OrgID", SqlDbType.Int);	
			succParams[5].Value = app.OrgID ; 
			succParams[5].Direction=ParameterDirection.Input;	
			succParams[6] = new SqlParameter("@Active", SqlDbType.Bit);	
			succParams[6].Value = app.Active;	
			succParams[6].Direction=ParameterDirection.Input;	
			succParams[7] = new SqlParameter("@CreatedBy", SqlDbType.VarChar,50);	
			succParams[7].Value = app.CreatedBy;
			succParams[7].Direction=ParameterDirection.Input;	
			succParams[8] = new SqlParameter("@attribute", SqlDbType.VarChar);
			succParams[8].Value = attributeList;
			succParams[8].Direction=ParameterDirection.Input;	
			succParams[9] = new SqlParameter("@contacts",SqlDbType.Xml);
			succParams[9].Value = contactsListXML;
			succParams[9].Direction=ParameterDirection.Input;	
			// With ReturnValue direction the parameter name is not matched against the procedure,
			// and the slot receives whatever the procedure RETURNs once ExecuteNonQuery completes.
			succParams[10] = new SqlParameter("@appID", SqlDbType.Int);
			succParams[10].Direction=ParameterDirection.ReturnValue;
			
			SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spInsertApplicationData", succParams);

			// A procedure ending in RETURN 42 makes this method return "42". If nothing is
			// returned, the value depends on the procedure.
			return succParams[10].Value.ToString();
		}
		#endregion
		#region Select Application selected Attributes List

		/// <summary>
		/// Stored Procedure to get the selected Application attributes
		/// </summary>
		/// 
		public static List<PropertyCDE> GetSelectedAttributeData(int appID)
		{
			// Reads the attribute rows selected for one application, each with its ID, name and
			// active flag.
			String strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
			SqlDataReader dr = null;
			List<PropertyCDE> attributeList = new List<PropertyCDE>();
			// This first instance is never added, because each row creates a new PropertyCDE
			// before it goes into the list.
			PropertyCDE property = new PropertyCDE();
			try
			{
				SqlParameter[] succParams = new SqlParameter[1];
				succParams[0] = new SqlParameter("@appID", SqlDbType.Int,50);
				succParams[0].Value = appID;
	
				dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure,"SPM_spSelectApplicationAttribute",succParams);
				while (dr.Read()) 
				{ 
					property = new PropertyCDE();
					property.AttributeID = dr["AttributeID"].ToString();
                    property.AttributeName = dr["attributeName"].ToString();
                    // Same rule as the contact flag: "True" or "False" parses, while a NULL value
                    // throws a FormatException.
                    property.Active = bool.Parse(dr["active"].ToString());
                    attributeList.Add(property);
				}
			}
			finally
			{
				if(dr!=null && !dr.IsClosed) 
					dr.Close();
			}
			// Returns an empty list when the application has no selected attributes.
			return attributeList;
		}
		#endregion
    }
}
