/*
 * Reads, updates and deletes organizations through OrganizationDL; GetChildOrgs fetches the
 * organizations under one parent ID, and dsLoadDataSet reuses the assessment data layer's loader.
 */
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Data;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class OrganizationBL
    {        
     
        public static List<OrganizationCDE> GetChildOrgs(int parentID)
        {
            return OrganizationDL.GetChildOrgs(parentID);
        }

        /// <summary>
        /// Calls EVMETIAAssessmentDL.dsLoadDataSet, the same method behind
        /// EVMETIAAssessmentBL.dsLoadDataSet, so both return the same kind of DataSet for the same
        /// string.
        /// </summary>
        public static DataSet dsLoadDataSet(string strStoredProc)
        {
            return EVMETIAAssessmentDL.dsLoadDataSet(strStoredProc);
        }

        public static OrganizationCDE GetOrgByOrgID(int orgID)
        {
            return OrganizationDL.GetOrgByOrgID(orgID);
        }

        public static void UpdateOrgByOrgID(int orgID, string orgName, int parentOrgID, string modifiedBy)
        {
            OrganizationDL.UpdateOrgByOrgID(orgID,orgName,parentOrgID,modifiedBy);
        }

        public static void DeleteOrgByOrgID(int orgID)
        {
            OrganizationDL.DeleteOrgByOrgID(orgID);
        }
    }
}
