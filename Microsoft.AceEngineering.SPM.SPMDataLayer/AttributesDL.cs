/*
 * Reads and updates attribute records through stored procedures, using the "SPMSQL" connection
 * string for every call. GetAttributes first turns a sort expression into "ASC" or "DESC" with
 * GiveMeDir, then passes that and the active flag to the query. It copies each returned row into a
 * PropertyCDE. UpdateAttribute sends a single status change and reads nothing back. No state is
 * kept between calls.
 */
namespace Microsoft.AceEngineering.SPM.SPMDataLayer
{
    using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;

    public class AttributesDL
    {
        /// <summary>
        /// Column 0 is read as the name and column 1 as the ID, so the procedure's column order
        /// matters. No rows gives an empty list, not null.
        /// </summary>
        public static List<PropertyCDE> GetAttributes(bool active, string dir)
        {
            SqlDataReader dr = null;
            List<PropertyCDE> properties = new List<PropertyCDE>();
            PropertyCDE property = null;

            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@Active", SqlDbType.Bit), new SqlParameter("@dir", SqlDbType.VarChar, 20) };
                _params[0].Value = active;
                // Only the direction word reaches the procedure, not the caller's full sort
                // expression.
                _params[1].Value = GiveMeDir(dir);
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, "SPM_spProperties", _params);
                while (dr.Read())
                {
                    property = new PropertyCDE();

                    property.AttributeID = dr[1].ToString();
                    property.AttributeName = dr[0].ToString();
                    properties.Add(property);
                    property = null;
                }
            }
            finally
            {
                // The reader is closed even when mapping a row throws. The null test covers
                // ExecuteReader itself failing.
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return properties;
        }

        public static void UpdateAttribute(string attributeID, string modifiedBy, bool active)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@AttributeID", SqlDbType.VarChar, 200), new SqlParameter("@user", SqlDbType.VarChar, 50), new SqlParameter("@Active", SqlDbType.Bit) };
            _params[0].Value = attributeID;
            _params[1].Value = modifiedBy;
            _params[2].Value = active;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateAttributesStatus", _params);
        }

        /// <summary>
        /// The test is case-sensitive: "Name DESC" gives "DESC", but "Name desc" or "Name" give
        /// "ASC". A null sortExp throws NullReferenceException.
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
