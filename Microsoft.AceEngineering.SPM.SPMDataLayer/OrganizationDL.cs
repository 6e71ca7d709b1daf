/*
 * Reads and changes organization records through stored procedures on the SPMSQL connection.
 * GetChildOrgs and GetOrgByOrgID copy result rows into OrganizationCDE objects. UpdateOrgByOrgID
 * and DeleteOrgByOrgID only send parameters and return nothing. Each method builds its own
 * SqlHelper call, so the methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    public class OrganizationDL
    {
        /// <summary>
        /// Retreive all child organisations for ut-most parent
        /// </summary>
        /// <param name="parentID">Id</param>
        /// <returns>Child organisation details</returns>
        public static List<OrganizationCDE> GetChildOrgs(int parentID)
        {
            SqlDataReader dr = null;
            List<OrganizationCDE> oOrgCDEList = null;
            OrganizationCDE oOrgCDE = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] sqlParameters = new SqlParameter[1]
                    {
                        new SqlParameter("@parentID", SqlDbType.Int)
                    };
                sqlParameters[0].Value = parentID;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "APM_spSelectChildOrganizations", sqlParameters);
                // The list is created only after the procedure has run. A call that returns
                // normally therefore always returns a list, which is empty when no child rows come
                // back. A failing call throws instead of returning null.
                oOrgCDEList = new List<OrganizationCDE>();
                while (dr.Read())
                {
                    oOrgCDE = new OrganizationCDE();
                    // Columns are read by position: 0 is the ID, 1 the name and 2 the child count.
                    // The direct casts and GetString throw if a column is NULL or is not a SQL int
                    // or string.
                    oOrgCDE.OrgID = (int)dr.GetValue(0);
                    oOrgCDE.OrgName = dr.GetString(1);
                    oOrgCDE.ChildCount = (int)dr.GetValue(2);
                    oOrgCDEList.Add(oOrgCDE);
                    oOrgCDE = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return oOrgCDEList;
        }

        public static OrganizationCDE GetOrgByOrgID(int orgID)
        {
            SqlDataReader dr = null;
            OrganizationCDE oOrgCDE = new OrganizationCDE();
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] sqlParameters = new SqlParameter[1]
                    {
                        new SqlParameter("@OrgID", SqlDbType.Int)
                    };

                sqlParameters[0].Value = orgID;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetOrgByOrgID", sqlParameters);
                // When no organization matches, the empty object is returned.
                if (dr.Read())
                {
                    // Columns are read by name and converted through ToString and int.Parse. A
                    // NULL OrgID or OrgUseage becomes an empty string, and int.Parse then throws
                    // FormatException. ChildCount is filled from OrgUseage. Only the first row is
                    // read.
                    oOrgCDE.OrgID = int.Parse(dr["OrgID"].ToString());
                    oOrgCDE.OrgName = dr["OrgName"].ToString();
                    oOrgCDE.ChildCount = int.Parse(dr["OrgUseage"].ToString());
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return oOrgCDE;
        }

        /// <summary>
        /// update Organisation
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="orgName"></param>
        /// <param name="parentOrgID"></param>
        /// <param name="modifiedBy"></param>
        public static void UpdateOrgByOrgID(int orgID, string orgName, int parentOrgID, string modifiedBy)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            // The two VarChar parameters have a size of 50, which limits how much of orgName and
            // modifiedBy is sent to the server.
            SqlParameter[] arParms = new SqlParameter[4]
                {
                    new SqlParameter("@OrgID", SqlDbType.Int), 
                    new SqlParameter("@OrgName", SqlDbType.VarChar, 50), 
                    new SqlParameter("@ParentOrgID", SqlDbType.Int), 
                    new SqlParameter("@ModifiedBy", SqlDbType.VarChar, 50)
                };
            arParms[0].Value = orgID;
            // If orgName or modifiedBy is null, the parameter value stays null. ADO.NET then asks
            // for the parameter's default, so the procedure uses its own declared default for it.
            arParms[1].Value = orgName;
            arParms[2].Value = parentOrgID;
            arParms[3].Value = modifiedBy;
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spUpdateOrgByOrgID", arParms);
        }

        public static void DeleteOrgByOrgID(int orgID)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] arParms = new SqlParameter[1]
                {
                    new SqlParameter("@OrgID", SqlDbType.Int)
                };
            arParms[0].Value = orgID;
            // The return value of ExecuteNonQuery is dropped, so the caller cannot tell how many
            // rows the procedure changed.
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spDeleteOrgByOrgID", arParms);
        }
    }
}
