/*
 * Supplies lookup lists and search results for finding applications, all read through stored
 * procedures on the SPMSQL connection. GetAttributes, GetScoreThresholds and GetOrganizations turn
 * rows into ListItem entries; the latter two put a "No Selection" item with value -1 first.
 * GetAppSearchList and GetAppSearchListCount take the same filters, turn -1 and empty values into
 * null parameters, and return one page of matches and a count. GetAssesment returns the category,
 * question and answer rows of one application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    public class SearchDL
    {
        /// <summary>
        /// Returns the sttributes data
        /// </summary>
        public static ArrayList GetAttributes()
        {
            ArrayList attributesList = new ArrayList();
            ListItem attribute = null;
            SqlDataReader dr = null;

            try
            {
                string connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetAttributes");

                while (dr.Read())
                {
                    // Each item shows column 0 as its text and carries column 1 as its value.
                    // ToString turns a numeric value into text, because ListItem.Value holds a
                    // string. GetString throws if column 0 is NULL.
                    attribute = new ListItem();
                    attribute.Text = dr.GetString(0);
                    attribute.Value = dr.GetValue(1).ToString();

                    attributesList.Add(attribute);
                    attribute = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return attributesList;
        }

        /// <summary>
        /// Gets the list of applications matching the criteria.
        /// </summary>
        /// <param name="attributes">Selected attributes as a ; seperated list</param>
        /// <param name="appName">name of application to do a like search</param>
        /// <param name="thresholdScoreID">Score Threshold ID</param>
        /// <param name="orgID">Organization ID</param>
        /// <param name="noOfrows">No of rows to retreive</param>
        /// <param name="sortExp">sort expression</param>
        /// <param name="startIndex">Start index</param>
        /// <returns>Ilist objects of retreived rows</returns>
        public static List<SearchDataListCDE> GetAppSearchList(string attributes, string appName, int thresholdScoreID, int orgID, int startIndex, int noOfrows, string sortExp)
        {
            SqlDataReader dr = null;
            // The list is created before the query, so a search with no matching rows returns an
            // empty list.
            List<SearchDataListCDE> oSCDEList = new List<SearchDataListCDE>();
            SearchDataListCDE oSCDE = null;

            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] sqlParameters = new SqlParameter[]
                    {
                        new SqlParameter("@AttributeFilter", SqlDbType.VarChar), 
                        new SqlParameter("@AppName", SqlDbType.VarChar), 
                        new SqlParameter("@ScoreThresholdID", SqlDbType.Int), 
                        new SqlParameter("@OrgID", SqlDbType.Int), 
                        new SqlParameter("@sortExp", SqlDbType.VarChar), 
                        new SqlParameter("@startRowIndex", SqlDbType.Int), 
                        new SqlParameter("@maximumRows", SqlDbType.Int)
                    };

                // An empty or null attribute list becomes a null value, which ADO.NET treats as a
                // request for the parameter's default. The procedure then uses its own default for
                // @AttributeFilter. A non-empty list is passed through unchanged.
                if (string.IsNullOrEmpty(attributes))
                    sqlParameters[0].Value = null;
                else
                    sqlParameters[0].Value = attributes;

                // appName goes in as given. A null appName also falls back to the procedure's
                // default, while an empty string is sent as an empty VarChar.
                sqlParameters[1].Value = appName;

                // -1 is the value of the "No Selection" items that GetScoreThresholds and
                // GetOrganizations insert, so choosing that item gives a null parameter. Example:
                // with thresholdScoreID -1 and orgID 7, only @OrgID gets a value, 7, and
                // @ScoreThresholdID falls back to its default.
                if (thresholdScoreID != -1)
                    sqlParameters[2].Value = thresholdScoreID;
                else
                    sqlParameters[2].Value = null;

                if (orgID != -1)
                    sqlParameters[3].Value = orgID;
                else
                    sqlParameters[3].Value = null;

                // Sorting and paging are passed to the procedure as given: sortExp, startIndex and
                // noOfrows are not range-checked here.
                sqlParameters[4].Value = sortExp;
                sqlParameters[5].Value = startIndex;
                sqlParameters[6].Value = noOfrows;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spSearch", sqlParameters);
                while (dr.Read())
                {
                    oSCDE = new SearchDataListCDE();
                    // Columns 0, 1 and 3 are cast straight to string and column 4 to int. A NULL
                    // or a value of another SQL type, such as a date in column 1, throws
                    // InvalidCastException. Columns 2, 5 and 6 go through ToString, so NULL
                    // becomes an empty string and numbers become text.
                    oSCDE.AppName = (string)dr.GetValue(0);
                    oSCDE.StartDate = (string)dr.GetValue(1);
                    oSCDE.Score = dr.GetValue(2).ToString();
                    oSCDE.AppVersion = (string)dr.GetValue(3);
                    oSCDE.AppID = (int)dr.GetValue(4);
                    oSCDE.AppRisk = dr.GetValue(5).ToString();
                    oSCDE.OrgName = dr.GetValue(6).ToString();
                    oSCDEList.Add(oSCDE);
                    oSCDE = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return oSCDEList;
        }

        /// <summary>
        /// Gets the count of rows in Applications Table.
        /// </summary>
        /// <param name="attributes">Selected attributes as a ; seperated list</param>
        /// <param name="appName">name of application to do a like search</param>
        /// <param name="thresholdID">Score Threshold ID</param>
        /// <param name="orgID">Organization ID</param>
        /// <returns>count</returns>
        public static int GetAppSearchListCount(string attributes, string appName, int thresholdID, int orgID)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] sqlParameters = new SqlParameter[4]
                {
                    new SqlParameter("@AttributeFilter", SqlDbType.VarChar), 
                    new SqlParameter("@AppName", SqlDbType.VarChar), 
                    new SqlParameter("@ScoreThresholdID", SqlDbType.Int), 
                    new SqlParameter("@OrgID", SqlDbType.Int)
                };

            // The filters are mapped exactly as in GetAppSearchList, so both procedures get the
            // same arguments for the same choices. A change to one mapping has to be made in both
            // methods.
            if (string.IsNullOrEmpty(attributes))
                sqlParameters[0].Value = null;
            else
                sqlParameters[0].Value = attributes;

            sqlParameters[1].Value = appName;

            if (thresholdID != -1)
                sqlParameters[2].Value = thresholdID;
            else
                sqlParameters[2].Value = null;

            if (orgID != -1)
                sqlParameters[3].Value = orgID;
            else
                sqlParameters[3].Value = null;

            // The first value from ExecuteScalar is unboxed to int. This throws if the value is
            // NULL, is not a SQL int, or is missing because no row came back.
            return (int)SqlHelper.ExecuteScalar(connectionString, CommandType.StoredProcedure, "SPM_spSearchCount", sqlParameters);
        }

        /// <summary>
        /// Gets the assesment report data
        /// </summary>
        /// <param name="AppID"></param>
        /// <returns></returns>
        public static List<AssesmentCDE> GetAssesment(int AppID)
        {
            SqlDataReader dr = null;
            List<AssesmentCDE> rptAssesmentDetailsColl = new List<AssesmentCDE>();
            AssesmentCDE assesmentTemp = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] sqlParameters = new SqlParameter[1]
                    {
                        new SqlParameter("@AppID", SqlDbType.Int)
                    };
                sqlParameters[0].Value = AppID;

                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetAssesmentReport", sqlParameters);
                while (dr.Read())
                {
                    assesmentTemp = new AssesmentCDE();
                    // Column 0 must be a SQL int. A bigint column would fail the cast to int
                    // before the widening to long.
                    assesmentTemp.SortOrder = (int)dr.GetValue(0);
                    // Comparing the type name treats a NULL answer as an empty string. The
                    // category in column 1 and the question in column 2 have no such test, so they
                    // throw InvalidCastException when NULL.
                    if (dr.GetValue(3).GetType().ToString() == "System.DBNull")
                    {
                        assesmentTemp.Answer = string.Empty;
                    }
                    else
                    {
                        assesmentTemp.Answer = (string)dr.GetValue(3);
                    }
                    assesmentTemp.Category = (string)dr.GetValue(1);
                    assesmentTemp.Question = (string)dr.GetValue(2);
                    rptAssesmentDetailsColl.Add(assesmentTemp);
                    assesmentTemp = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            return rptAssesmentDetailsColl;
        }

        /// <summary>
        /// fetch score threshold mst
        /// </summary>
        /// <returns></returns>
        public static System.Collections.ArrayList GetScoreThresholds()
        {
            SqlDataReader dr = null;

            ArrayList thresholdList = new ArrayList();
            ListItem threshold = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetScoreThreshold");

                while (dr.Read())
                {
                    threshold = new ListItem();
                    // Here column 1 is the text and column 0 the value, the reverse of
                    // GetAttributes.
                    threshold.Text = dr.GetString(1);
                    threshold.Value = dr.GetValue(0).ToString();

                    thresholdList.Add(threshold);
                    threshold = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }
            // The "No Selection" item is built after the reader is closed and inserted at index 0.
            // It is therefore first in the list even when the procedure returns no rows. Its value
            // -1 is what the search methods read as no threshold filter.
            threshold = new ListItem();
            threshold.Text = "No Selection";
            threshold.Value = "-1";


            thresholdList.Insert(0, threshold);
            return thresholdList;
        }

        /// <summary>
        /// Get all Organizations
        /// </summary>
        /// <returns></returns>
        public static System.Collections.ArrayList GetOrganizations()
        {
            SqlDataReader dr = null;

            ArrayList orgsList = new ArrayList();
            ListItem org = null;
            try
            {
                String connectionString = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "SPM_spGetFlatOrgListAll");

                while (dr.Read())
                {
                    org = new ListItem();
                    // The text comes from column 1 and the value from column 0, as in
                    // GetScoreThresholds. GetString throws if a name is NULL.
                    org.Text = dr.GetString(1);
                    org.Value = dr.GetValue(0).ToString();

                    orgsList.Add(org);
                    org = null;
                }
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }

            // As with thresholds, the -1 item leads the list, so choosing it sends no organization
            // value to the search.
            org = new ListItem();
            org.Text = "No Selection";
            org.Value = "-1";

            orgsList.Insert(0, org);
            return orgsList;

        }
    }
}
