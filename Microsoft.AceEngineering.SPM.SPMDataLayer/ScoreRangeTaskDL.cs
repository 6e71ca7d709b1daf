/*
 * Reads, creates and removes links between a score range and its tasks through three stored
 * procedures on the SPMSQL connection string. Each method builds its own parameters and calls
 * SqlHelper, and no state is shared between methods, so calls need no fixed order. The read method
 * maps rows through a data reader that its finally block closes even when mapping a row throws.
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
    /// <summary>
    /// Data access for the mapping between score ranges and tasks.
    /// </summary>
    public class ScoreRangeTaskDL
    {
        /// <summary>
        /// Fields are read by column name, and ToString turns DBNull into an empty string, so NULL
        /// columns never throw here. An empty result set gives an empty list, not null.
        /// </summary>
        public static List<ScoreRangeTaskCDE> GetScoreRangeTask(int id, string sortExpr, string dir, bool active)
        {
            SqlDataReader dr = null;
            // The list is created before the query runs, so a failing procedure raises its
            // exception and returns no partial list.
            List<ScoreRangeTaskCDE> oScoreRangeTaskCDEList = new List<ScoreRangeTaskCDE>();
            ScoreRangeTaskCDE oScoreRangeTaskCDE = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                // The VarChar parameters have no size, so SqlClient sizes each one from its value.
                // The sort direction and expression are passed as given, and the procedure decides
                // how to apply them.
                SqlParameter[] sqlParameters = new SqlParameter[]
                    {
                        new SqlParameter("ScoreRangeID", SqlDbType.Int), 
                        new SqlParameter("@active", SqlDbType.Bit), 
                        new SqlParameter("@dir", SqlDbType.VarChar), 
                        new SqlParameter("@sortExpr", SqlDbType.VarChar)
                    };

                // Values are set by index, so they must follow the array's order: id, active, dir,
                // sortExpr.
                sqlParameters[0].Value = id;
                sqlParameters[1].Value = active;
                sqlParameters[2].Value = dir;
                sqlParameters[3].Value = sortExpr;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetScoreTaskMapping", sqlParameters);
                while (dr.Read())
                {
                    oScoreRangeTaskCDE = new ScoreRangeTaskCDE();
                    oScoreRangeTaskCDE.LifeCycleName = dr["LifeCycleName"].ToString();
                    // TaskID is kept as a string, matching the VarChar taskID that CreateMapping
                    // and DeleteMapping send.
                    oScoreRangeTaskCDE.TaskID = dr["TaskID"].ToString();
                    oScoreRangeTaskCDE.TaskName = dr["TaskName"].ToString();
                    oScoreRangeTaskCDEList.Add(oScoreRangeTaskCDE);
                    oScoreRangeTaskCDE = null;
                }
            }
            finally
            {
                // dr stays null if ExecuteReader throws, so the null check keeps the finally block
                // from replacing that exception with a NullReferenceException.
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }
            return oScoreRangeTaskCDEList;
        }

        /// <summary>
        /// Delete a Mapping
        /// </summary>
        /// <param name="scoreID"></param>
        /// <param name="taskID"></param>
        public static void DeleteMapping(int scoreID, string taskID)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] sqlParameters = new SqlParameter[2]
                {
                    new SqlParameter("@scoreRangeID", SqlDbType.Int), 
                    new SqlParameter("@taskID", SqlDbType.VarChar)
                };

            // Both methods send the same scoreRangeID and taskID pair, so the values passed to
            // CreateMapping are the ones DeleteMapping needs to target the same link.
            sqlParameters[0].Value = scoreID;
            sqlParameters[1].Value = taskID;

            // The delete goes through the procedure named SPM_spUpdateScoreTaskMapping, so the
            // removal is whatever that procedure does.
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spUpdateScoreTaskMapping", sqlParameters);
        }

        /// <summary>
        /// Create a Mapping
        /// </summary>
        /// <param name="scoreID"></param>
        /// <param name="taskID"></param>
        /// <param name="createdBy"></param>
        public static void CreateMapping(int scoreID, string taskID, string createdBy)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] sqlParameters = new SqlParameter[3]
                {
                    new SqlParameter("@scoreRangeID", SqlDbType.Int), 
                    new SqlParameter("@taskID", SqlDbType.VarChar), 
                    new SqlParameter("@createdBy", SqlDbType.VarChar)
                };

            sqlParameters[0].Value = scoreID;
            sqlParameters[1].Value = taskID;
            // createdBy has no declared length, so it is sent at full length, unlike the
            // 50-character fields in OrganizationDL. Any limit comes from the procedure.
            sqlParameters[2].Value = createdBy;

            // The affected-row count from ExecuteNonQuery is ignored, so a call that changes no
            // rows still completes without error.
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spCreateScoreTaskMapping", sqlParameters);
        }
    }
}
