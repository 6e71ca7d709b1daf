/*
 * Runs the parameterless SPM_spGetActiveWorkflow procedure on the "SPMSQL" connection string and
 * returns its full result as a DataSet.
 */
namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    using System.Data;
    using System.Configuration;
    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;

    public class WorkflowDL
    {
        public static DataSet dsActiveWorkflow()
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            return SqlHelper.ExecuteDataset(strConnection, CommandType.StoredProcedure, "SPM_spGetActiveWorkflow");
        }
    }
}
