/*
 * Looks up, searches and saves application users through stored procedures on the "SPMSQL"
 * connection string. UpdateInsertUser writes one user row. The two search methods return raw
 * DataSets. GetUserByUserAlias, ValidateUser and GetUserAdmin each read one row into a UserCDE or
 * a bool, and handle an empty result differently. Each call uses its own command, and nothing is
 * cached.
 */
namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    using System;
    using System.Data;
    using System.Configuration;
    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;
    using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

    public class UsersDL
    {
        /// <summary>
        /// The array order puts email before alias, unlike the argument order. The assignments
        /// below follow the array, so _params[2] gets email and _params[3] gets alias.
        /// </summary>
        public static void UpdateInsertUser(Guid userid, string name, string alias, string email, bool isAdmin, bool isActive, string modifiedBy)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { 
                new SqlParameter("@UserID", SqlDbType.UniqueIdentifier), 
                new SqlParameter("@UserName", SqlDbType.VarChar, 100), 
                new SqlParameter("@UserEmail", SqlDbType.VarChar, 200), 
                new SqlParameter("@UserAlias", SqlDbType.VarChar, 50), 
                new SqlParameter("@IsAdmin", SqlDbType.Bit), new SqlParameter("@Active", SqlDbType.Bit), 
                new SqlParameter("@ModifiedBy", SqlDbType.VarChar, 50)
            };
            _params[0].Value = userid;
            _params[1].Value = name;
            _params[2].Value = email;
            _params[3].Value = alias;
            _params[4].Value = isAdmin;
            _params[5].Value = isActive;
            _params[6].Value = modifiedBy;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateUserByUserID", _params);
        }

        /// <summary>
        /// The search type integer is passed through unchanged. Its meaning is decided by the
        /// procedure.
        /// </summary>
        public static DataSet dsSearchUser(string name, int intSearchType)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@SearchName", SqlDbType.VarChar, 50), new SqlParameter("@SearchType", SqlDbType.Int) };
            _params[0].Value = name;
            _params[1].Value = intSearchType;
            return SqlHelper.ExecuteDataset(strConnection, CommandType.StoredProcedure, "SPM_spSearchUser", _params);
        }

        /// <summary>
        /// The GUID is sent as text, not as a UniqueIdentifier, so its format is not checked here.
        /// </summary>
        public static DataSet dsSearchUserByGuid(string strGUID)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@SearchGUID", SqlDbType.VarChar, 50) };
            _params[0].Value = strGUID;
            return SqlHelper.ExecuteDataset(strConnection, CommandType.StoredProcedure, "SPM_spSearchUserByGUID", _params);
        }

        /// <summary>
        /// No row makes the first indexer call throw InvalidOperationException, so unknown aliases
        /// surface as exceptions rather than an empty UserCDE.
        /// </summary>
        public static UserCDE GetUserByUserAlias(string alias)
        {
            SqlDataReader dr = null;
            UserCDE user = new UserCDE();
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                // No size is given, so the parameter size is taken from the value's length when
                // the command runs.
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@alias", SqlDbType.VarChar) };
                _params[0].Value = alias;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spGetUserbyUserAlias", _params);
                dr.Read();
                user.UserAlias = dr["UserAlias"].ToString();
                user.UserEmail = dr["UserEmail"].ToString();
                user.UserName = dr["UserName"].ToString();
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return user;
        }

        /// <summary>
        /// Never returns null. An unknown alias yields a UserCDE with that alias, Active false and
        /// Admin false, and Time left at its default.
        /// </summary>
        public static UserCDE ValidateUser(string strUserAlias)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            UserCDE _user = new UserCDE();
            SqlDataReader dr = null;
            try
            {
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@UserName", SqlDbType.VarChar, 50) };
                _params[0].Value = strUserAlias;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spValidateUser", _params);
                if (dr.Read())
                {
                    _user.UserAlias = dr["UserAlias"].ToString();
                    // A bit column's text is "True" or "False", which Convert.ToBoolean accepts.
                    // Text such as "1" would throw FormatException.
                    _user.Admin = Convert.ToBoolean(dr["IsAdmin"].ToString());
                    // Active is set to true whenever a row is returned, without reading any active
                    // column.
                    _user.Active = true;
                    _user.Time = DateTime.Now;
                }
                else
                {
                    _user.UserAlias = strUserAlias;
                    _user.Active = false;
                    _user.Admin = false;
                }
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return _user;
        }

        /// <summary>
        /// Defaults to false when the alias has no row. A NULL IsAdmin gives "", which makes
        /// bool.Parse throw FormatException.
        /// </summary>
        public static Boolean GetUserAdmin(string strUserAlias)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            Boolean blUserAdmn = false;
            SqlDataReader dr = null;
            try
            {
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@alias", SqlDbType.VarChar, 50) };
                _params[0].Value = strUserAlias;
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "APM_spGetUserAdmin", _params);
                if (dr.Read())
                {
                    blUserAdmn = bool.Parse(dr["IsAdmin"].ToString());
                }
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
            return blUserAdmn;
        }
    }
}
