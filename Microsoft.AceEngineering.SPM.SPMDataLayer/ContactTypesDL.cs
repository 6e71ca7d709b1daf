/*
 * Reads and maintains contact types through stored procedures on the "SPMSQL" connection string.
 * GetContactTypes runs whichever procedure the caller names and maps its rows into ContactTypeCDE
 * objects. The insert, update and status methods each send one parameterised command and read
 * nothing back. No state is shared between the methods apart from the private GiveMeDir helper.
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

    public class ContactTypesDL
    {
        public static List<ContactTypeCDE> GetContactTypes(string dir, string stProcedure)
        {
            SqlDataReader dr = null;
            List<ContactTypeCDE> contactTypes = new List<ContactTypeCDE>();
            ContactTypeCDE contactType = null;
            try
            {
                string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
                SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@dir", SqlDbType.VarChar, 10) };
                _params[0].Value = GiveMeDir(dir);
                dr = SqlHelper.ExecuteReader(strConnection, CommandType.StoredProcedure, stProcedure, _params);
                while (dr.Read())
                {
                    contactType = new ContactTypeCDE();
                    // A NULL column becomes "" through DBNull.ToString rather than null.
                    contactType.ContactTypeID = dr.GetValue(0).ToString();
                    contactType.ContactType = dr.GetValue(1).ToString();
                    contactTypes.Add(contactType);
                    contactType = null;
                }
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return contactTypes;
        }

        /// <summary>
        /// The status is sent as a bit, so true becomes 1 and false becomes 0.
        /// </summary>
        public static void ChangeContactTypeStatus(string contactTypeID, bool status)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@ContactTypeID", SqlDbType.VarChar, 250), new SqlParameter("@active", SqlDbType.Bit) };
            _params[0].Value = contactTypeID;
            _params[1].Value = status;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateContactTypeStatus", _params);
        }

        public static void InsertContactType(string contactType, string createdBy)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@ContactType", SqlDbType.VarChar, 50), new SqlParameter("@CreatedBy", SqlDbType.VarChar, 50) };
            _params[0].Value = contactType;
            _params[1].Value = createdBy;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spInsertContactType", _params);
        }

        public static void UpdateContactType(string contactTypeID, string contactType, string createdBy)
        {
            string strConnection = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
            SqlParameter[] _params = new SqlParameter[] { new SqlParameter("@ContactTypeID", SqlDbType.VarChar, 50), new SqlParameter("@ContactType", SqlDbType.VarChar, 50), new SqlParameter("@CreatedBy", SqlDbType.VarChar, 50), new SqlParameter("@Active", SqlDbType.VarChar, 50) };
            _params[0].Value = contactTypeID;
            _params[1].Value = contactType;
            _params[2].Value = createdBy;
            _params[3].Value = true;
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, "SPM_spUpdateContactType", _params);
        }

        /// <summary>
        /// Case-sensitive: "Type DESC" gives "DESC", while "Type desc" gives "ASC". A null argument
        /// throws.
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
