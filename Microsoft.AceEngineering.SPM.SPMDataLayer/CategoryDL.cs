/*
 * Wraps stored procedures for question categories and the staging assessment, using the "SPMSQL"
 * connection string on every call. Two methods create or publish the staging assessment and pass
 * no parameters. GetCategory and the update and delete methods read or change category rows.
 * AssessmentPublished and AssessmentPublishable each read one integer from their procedure.
 * Nothing is cached, so each call goes to the database.
 */
namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
    using System.Configuration;
    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;

    public class CategoryDL
    {
        /// <summary>
        /// Runs the procedure with no parameters and reads no result. Whatever it changes is
        /// decided inside the procedure.
        /// </summary>
        public static void PublishStagingAssessment()
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "APM_spPublishStagingAssessment");
        }

        public static void CreateStagingAssessment()
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "APM_spCreateStagingAssessment");
        }

        public static List<CategoryCDE> GetCategory(string dir)
        {
            SqlDataReader dr = null;
            List<CategoryCDE> categories = new List<CategoryCDE>();
            CategoryCDE category = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@dir", SqlDbType.VarChar, 10) };
                _params[0].Value = GiveMeDir(dir);
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "APM_spgetStagingCategoryWSort", _params);
                while (dr.Read())
                {
                    category = new CategoryCDE();
                    // GetValue on a NULL column returns DBNull, whose ToString is "", so a missing
                    // ID or name becomes an empty string rather than null.
                    category.QuestionCategoryID = dr.GetValue(0).ToString();
                    category.CategoryName = dr.GetValue(1).ToString();
                    categories.Add(category);
                    category = null;
                }
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return categories;
        }

        public static void UpdateCategory(string questionCategoryID, string categoryName, string createdBy)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@QuestionCategoryID", SqlDbType.VarChar, 200), new SqlParameter("@CategoryName", SqlDbType.VarChar, 50), new SqlParameter("@CreatedBy", SqlDbType.VarChar, 50) };
            _params[0].Value = questionCategoryID;
            _params[1].Value = categoryName;
            _params[2].Value = createdBy;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateCategories", _params);
        }

        /// <summary>
        /// Only the category ID is passed. How dependent rows are treated is up to the procedure.
        /// </summary>
        public static void DeleteCategory(string questionCategoryID)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@QuestionCategoryID", SqlDbType.VarChar, 200) };
            _params[0].Value = questionCategoryID;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spDeleteCategories", _params);
        }

        /// <summary>
        /// Reads the first column of the first row and parses it as an int. If no row comes back,
        /// indexing the reader throws InvalidOperationException. A NULL value becomes "", and
        /// int.Parse then throws FormatException.
        /// </summary>
        public static int AssessmentPublished()
        {
            SqlDataReader dr = null;
            int assPublished = 0;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spAssessmentPublished");
                dr.Read();
                assPublished = int.Parse(dr[0].ToString());
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return assPublished;
        }

        /// <summary>
        /// Follows the same single-value read as AssessmentPublished, with the same exceptions on
        /// an empty result or NULL, against a different procedure.
        /// </summary>
        public static int AssessmentPublishable()
        {
            SqlDataReader dr = null;
            int assPublishable = 0;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spAssessmentPublishable");
                dr.Read();
                assPublishable = int.Parse(dr[0].ToString());
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return assPublishable;
        }

        /// <summary>
        /// Identical to the other GiveMeDir helpers: a case-sensitive "DESC" substring gives
        /// "DESC", and anything else gives "ASC".
        /// </summary>
        private static string GiveMeDir(string sortExp)
        {
            if (sortExp.Contains("DESC"))
            {
                return "DESC";
            }
            return "ASC";
        }
    }
}
