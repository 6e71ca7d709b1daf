using System;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Data;


namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class UsersBL
    {
        /// <summary>
        /// This method is used to Update or Insert a User
        /// </summary>
        public static void UpdateInsertUser(Guid userid, string name, string alias, string email, bool isAdmin, bool isActive, string modifiedBy)
        {
            // A single call covers both insert and update; the data layer decides which by userid.
            UsersDL.UpdateInsertUser(userid, name, alias, email, isAdmin, isActive, modifiedBy);
        }

        /// <summary>
        /// This method gets dataset based on matched User Name
        /// </summary>
        public static DataSet dsSearchUser(string name,int intSearchType)
        {
            // intSearchType is passed through unchanged; its values are given meaning only in the
            // data layer.
            return UsersDL.dsSearchUser(name, intSearchType);
        }

        /// <summary>
        /// The GUID comes in as a string and is not parsed or checked here.
        /// </summary>
        public static DataSet dsSearchUserByGuid(string strGUID)
        {
            return UsersDL.dsSearchUserByGuid(strGUID);
        }

        public static UserCDE GetUserByUserAlias(string alias)
        {
            return UsersDL.GetUserByUserAlias(alias);
        }


        /// <summary>
        /// this method gets the user detials based on a loginname
        /// </summary>
        public static UserCDE ValidateUser(string strUserAlias)
        {
            // Returns the user details for the alias; this layer adds no pass or fail check.
            return UsersDL.ValidateUser(strUserAlias);
        }

        public static bool GetUserAdmin(string strUserAlias)
        {
            // Looks up only the admin flag for the alias.
            return UsersDL.GetUserAdmin(strUserAlias);
        }
    }
}
