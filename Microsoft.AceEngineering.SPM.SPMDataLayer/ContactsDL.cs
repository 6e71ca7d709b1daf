/*
 * Looks up the contact names of one application by running the SPM_spSelectApplicationContacts
 * stored procedure on the SPMSQL connection string, and collects the first column of each row as a
 * string in an ArrayList.
 */
using System;
using System.Collections;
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

namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    public class ContactsDL
    {
        /// <summary>
        /// Retrieve the contact list for the provided application
        /// </summary>
        /// <param name="appID">Application ID</param>
        /// <returns>The contacts list</returns>
        public static ArrayList GetContactsData(int appID)
        {
            SqlDataReader dr = null;
            ArrayList userNames = new ArrayList();
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@appID",SqlDbType.Int,50)
                    };
                parameters[0].Value = appID;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spSelectApplicationContacts", parameters);
                while (dr.Read())
                {
                    // Only column 0 of each row is read. A NULL there becomes an empty string,
                    // because DBNull.ToString returns String.Empty.
                    userNames.Add(dr.GetValue(0).ToString());
                }
            }
            finally
            {
                // The reader is closed here even when the query or a row throws. The exception
                // still reaches the caller, as there is no catch.
                if (dr != null && !dr.IsClosed)
                    dr.Close();

            }
            return userNames;
        }

    }
}
