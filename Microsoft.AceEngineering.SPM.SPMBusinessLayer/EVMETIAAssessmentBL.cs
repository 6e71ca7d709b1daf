/*
 * Static pass-through for the assessment screens: each method forwards to the method of the same
 * name on EVMETIAAssessmentDL and returns its result unchanged, keeping no state between calls.
 */
using System;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Data;
using System.IO;
namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class EVMETIAAssessmentBL
    {
        public static ApplicationCDE GetApplicationInfoByAppID(int appId)
        {
            return EVMETIAAssessmentDL.GetApplicationInfoByAppID(appId);
        }

        public static ThresholdCDE GetQuestionMaxAnswerWt()
        {
            return EVMETIAAssessmentDL.GetQuestionMaxAnswerWt();
        }

        /// <summary>
        /// The string goes to the data layer as given, so whichever procedure name the caller
        /// passes decides what the DataSet holds.
        /// </summary>
        public static DataSet dsLoadDataSet(string strStoredProc)
        {
            return EVMETIAAssessmentDL.dsLoadDataSet(strStoredProc);
        }

        public static DataSet dsLoadAssessmentDataSet(string strProc, int appID)
        {

            return EVMETIAAssessmentDL.dsLoadAssessmentDataSet(strProc, appID);
        }

        public static int GetValidateScoreExist(int appID)
        {
            return EVMETIAAssessmentDL.GetValidateScoreExist(appID);
        }

        /// <summary>
        /// The MemoryStream is passed on without being read, rewound or disposed here, so its
        /// position is whatever the caller left it at.
        /// </summary>
        public static void AddResponses(Guid strID, MemoryStream xmlStream, int intAppID, Boolean blLocked, string loginName)
        {
            EVMETIAAssessmentDL.AddResponses(strID,xmlStream,intAppID,blLocked,loginName);
        }

        public static int RestictUpdatesToContacts(int appID,string alias)
        {
            return EVMETIAAssessmentDL.RestictUpdatesToContacts(appID,alias);
        }


        /// <summary>
        /// Unlike AddResponses, the task dates arrive as a string rather than a stream.
        /// </summary>
        public static void UpdateApplicationTaskDates(string xmlStream, int intAppID, string loginName)
        {
            EVMETIAAssessmentDL.UpdateApplicationTaskDates(xmlStream,intAppID,loginName);
        }
    }
}
