/*
 * Loads and saves application assessment data through stored procedures on the "SPMSQL" connection
 * string. Single-row readers return null or -1 when no row comes back, while
 * RestictUpdatesToContacts expects a row and throws without one. Two DataSet loaders run a
 * caller-named procedure, one without parameters and one with @AppID. AddResponses streams XML
 * responses to the database, and UpdateApplicationTaskDates passes XML as a string. Each method
 * opens its own command and keeps no state.
 */
namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.IO;
    using System.Xml;

    public class EVMETIAAssessmentDL
    {
        /// <summary>
        /// Returns null when no row matches. The return sits inside the try, so the finally still
        /// closes the reader after the fields have been copied.
        /// </summary>
        public static ApplicationCDE GetApplicationInfoByAppID(int appId)
        {
            SqlDataReader dr = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@AppID", SqlDbType.Int) };
                _params[0].Value = appId;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spgetAppInfoByID", _params);
                ApplicationCDE _appCDE = null;
                if (dr.Read())
                {
                    _appCDE = new ApplicationCDE();
                    // Columns are read by name. "AssesmentData" must match the result set's
                    // spelling exactly, or the indexer throws IndexOutOfRangeException.
                    _appCDE.ApplicationID = int.Parse(dr["ApplicationID"].ToString());
                    _appCDE.ApplicationName = dr["ApplicationName"].ToString();
                    _appCDE.Version = dr["Version"].ToString();
                    _appCDE.Locked = dr["Locked"].ToString();
                    _appCDE.AssessmentData = dr["AssesmentData"].ToString();
                }
                return _appCDE;
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row. A NULL in either column makes int.Parse
        /// throw FormatException.
        /// </summary>
        public static ThresholdCDE GetQuestionMaxAnswerWt()
        {
            SqlDataReader dr = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spGetQuestionMaxAnswerWt");
                ThresholdCDE _threshold = null;
                if (dr.Read())
                {
                    _threshold = new ThresholdCDE();
                    _threshold.MaxTotal = int.Parse(dr["MaxTotal"].ToString());
                    _threshold.MaxThreshold = int.Parse(dr["MaxThreshold"].ToString());
                }
                return _threshold;
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Any parameterless procedure can be passed in. The whole result, with one table per
        /// result set, is loaded into memory.
        /// </summary>
        public static DataSet dsLoadDataSet(string strStoredProc)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            return SqlHelper.ExecuteDataset(strConnection, CommandType.StoredProcedure, strStoredProc);
        }

        public static DataSet dsLoadAssessmentDataSet(string strProc, int appID)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@AppID", SqlDbType.Int) };
            _params[0].Value = appID;
            return SqlHelper.ExecuteDataset(strConnection, CommandType.StoredProcedure, strProc, _params);
        }

        /// <summary>
        /// -1 means no row came back, so callers can tell that apart from a real count of 0.
        /// </summary>
        public static int GetValidateScoreExist(int appID)
        {
            SqlDataReader dr = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@AppID", SqlDbType.Int) };
                _params[0].Value = appID;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spValidateScoreExists", _params);
                if (dr.Read())
                {
                    return int.Parse(dr[0].ToString());
                }
                else
                {
                    return -1;
                }
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// The stream is read from its current position, so callers must rewind it to the XML's
        /// start before calling.
        /// </summary>
        public static void AddResponses(Guid strID, MemoryStream xmlStream, int intAppID, bool blLocked, string loginName)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] 
            { 
                new SqlParameter("@ID", SqlDbType.UniqueIdentifier), 
                new SqlParameter("@AssessmentData", SqlDbType.Xml), 
                new SqlParameter("@AppID", SqlDbType.Int), 
                new SqlParameter("@Locked", SqlDbType.Bit), 
                new SqlParameter("@CreatedBy", SqlDbType.VarChar, 50), 
                new SqlParameter("@CreatedDate", SqlDbType.DateTime)
             };
            _params[0].Value = strID;
            XmlTextReader xmlReader = new XmlTextReader(xmlStream);
            // With no resolver, external entities and DTD references in the XML are not fetched
            // while it is read.
            xmlReader.XmlResolver = null;
            _params[1].Value = new SqlXml(xmlReader);
            _params[2].Value = intAppID;
            _params[3].Value = blLocked;
            _params[4].Value = loginName;
            // Only the local calendar date is stored. A call at 14:35 records 00:00 of the same
            // day.
            _params[5].Value = DateTime.Now.Date;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spaddResponses", _params);
        }

        /// <summary>
        /// Reads the first column of the first row as an int. An empty result makes the indexer
        /// throw InvalidOperationException instead of returning a default.
        /// </summary>
        public static int RestictUpdatesToContacts(int appID, string Alias)
        {
            SqlDataReader dr = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@AppID", SqlDbType.Int), new SqlParameter("@UserName", SqlDbType.VarChar, 50) };
                _params[0].Value = appID;
                _params[1].Value = Alias;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spContactUser", _params);
                dr.Read();
                return int.Parse(dr[0].ToString());
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// The XML is passed as a plain string to an Xml-typed parameter, so it is checked as XML
        /// by the server rather than here.
        /// </summary>
        public static void UpdateApplicationTaskDates(string xmlStream, int intAppID, string loginName)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@XmlDocument", SqlDbType.Xml), new SqlParameter("@AppID", SqlDbType.Int), new SqlParameter("@alias", SqlDbType.VarChar, 50) };
            _params[0].Value = xmlStream;
            _params[1].Value = intAppID;
            _params[2].Value = loginName;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateApplicationTaskDates", _params);
        }
    }
}
