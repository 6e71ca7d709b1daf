/*
 * Reads and maintains score ranges through stored procedures on the SPMSQL connection.
 * GetScoreData returns the rows that SPM_spGetScoreRanges produces for a sort expression, start
 * index and row count. GetScoreCountData returns a single count through ExecuteScalar. The add,
 * update and delete methods only send parameters. GetQuestionMaxAnswerWts returns the MaxTotal and
 * MaxThreshold values of one result row as a two-element array.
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
    public class ScoreRangeDL
    {
        public static List<ScoreCDE> GetScoreData(string sortExp, int startIndex, int noOfrows)
        {
            SqlDataReader dr = null;
            List<ScoreCDE> oScoreCDEList = null;
            ScoreCDE oScoreCDE = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                // These VarChar parameters have no size, so ADO.NET takes each size from the value
                // as it is sent.
                SqlParameter[] sqlParameters = new SqlParameter[3]
                    {
                        new SqlParameter("@sortExp", SqlDbType.VarChar), 
                        new SqlParameter("@startRowIndex", SqlDbType.Int), 
                        new SqlParameter("@maximumRows", SqlDbType.Int)
                    };
                sqlParameters[0].Value = sortExp;
                sqlParameters[1].Value = startIndex;
                sqlParameters[2].Value = noOfrows;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetScoreRanges", sqlParameters);
                oScoreCDEList = new List<ScoreCDE>();
                while (dr.Read())
                {
                    oScoreCDE = new ScoreCDE();
                    // Column 1 is skipped: 0 is the name, 2 the range text and 3 the ID. The
                    // direct casts throw InvalidCastException if a column is NULL or of another
                    // SQL type, for example an int in column 2.
                    oScoreCDE.ScoreName = (string)dr.GetValue(0);
                    oScoreCDE.ScoreRangeValue = (string)dr.GetValue(2);
                    oScoreCDE.ScoreID = (int)dr.GetValue(3);
                    oScoreCDEList.Add(oScoreCDE);
                    oScoreCDE = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }
            return oScoreCDEList;
        }

        public static int GetScoreCountData()
        {
            String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            // ExecuteScalar returns the first column of the first row. Unboxing it to int throws
            // if that value is NULL or not a SQL int, and throws NullReferenceException if the
            // procedure returns no row.
            return (int)SqlHelper.ExecuteScalar(connectionString, CommandType.StoredProcedure, "SPM_spGetScoreCount");
        }

        /// <summary>
        /// AddNewScoreRange
        /// </summary>
        /// <param name="scoreName"></param>
        /// <param name="thValue"></param>
        /// <param name="createdBy"></param>
        public static void AddNewScoreRange(String scoreName, int thValue, string createdBy)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] sqlParameters = new SqlParameter[3]
                {
                    new SqlParameter("@scoreName", SqlDbType.VarChar), 
                    new SqlParameter("@thValue", SqlDbType.Int), 
                    new SqlParameter("@createdBy", SqlDbType.VarChar)
                };
            sqlParameters[0].Value = scoreName;
            sqlParameters[1].Value = thValue;
            sqlParameters[2].Value = createdBy;

            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spInsertScoreRange", sqlParameters);
        }

        public static void UpdateScoreRange(string scoreName, int scoreID, string createdBy)
        {
            SqlParameter[] arParms = new SqlParameter[3]
                {
                    new SqlParameter("@scoreName", SqlDbType.VarChar), 
                    new SqlParameter("@scoreID", SqlDbType.Int), 
                    new SqlParameter("@createdBy", SqlDbType.VarChar)
                };
            arParms[0].Value = scoreName;
            arParms[1].Value = scoreID;
            arParms[2].Value = createdBy;
            string connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spUpdateScoreRange", arParms);
        }

        public static void DeleteScoreRange(string scoreID)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] arParms = new SqlParameter[1]
                {
                    new SqlParameter("@scoreRangeID", SqlDbType.VarChar)
                };
            // The ID arrives as a string and is sent as VarChar, so no number check is made before
            // the call.
            arParms[0].Value = scoreID;
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "SPM_spDeleteScoreRanges", arParms);
        }

        public static int[] GetQuestionMaxAnswerWts()
        {
            int[] retVal = new int[2];
            SqlDataReader dr = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetQuestionMaxAnswerWt");
                // The result of Read is not checked. With no row, the named lookups below throw
                // InvalidOperationException. Only the first row is used.
                dr.Read();
                // Example: a row with MaxTotal 40 and MaxThreshold 25 gives {40, 25}. Index 0
                // holds the total and index 1 the threshold. A NULL value becomes an empty string,
                // and int.Parse then throws FormatException.
                retVal[0] = int.Parse(dr["MaxTotal"].ToString());
                retVal[1] = int.Parse(dr["MaxThreshold"].ToString());
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return retVal;
        }
    }
}
