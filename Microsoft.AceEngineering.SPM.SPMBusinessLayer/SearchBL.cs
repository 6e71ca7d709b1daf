/*
 * Serves the application search page: GetAppList fetches one page of matches, GetAppListCount
 * counts all matches for the same attribute, name, threshold and organization filters, and the
 * remaining methods load the lists behind the filter choices.
 */
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Collections;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class SearchBL
    {
        /// <summary>
        /// startIndex and noOfrows pick the page; the same four filter values must reach
        /// GetAppListCount for the page count to match.
        /// </summary>
        public static List<SearchDataListCDE> GetAppList(string attributes, string appName, int threshold, int orgid,
            int startIndex, int noOfrows, string sortExp, string sort)
        {
            return SearchDL.GetAppSearchList(attributes, appName, threshold, orgid, startIndex, noOfrows, sortExp);
        }
        public static int GetAppListCount(string attributes, string appName, int threshold, int orgid, string sortExp)
        {
            return SearchDL.GetAppSearchListCount(attributes, appName, threshold, orgid);
        }
        public static List<AssesmentCDE> GetAssesmentReport(int AppID)
        {
            return SearchDL.GetAssesment(AppID);
        }
        public static ArrayList GetAttributes()
        {
            return SearchDL.GetAttributes();
        }
        public static ArrayList GetThresholdScores()
        {
            return SearchDL.GetScoreThresholds();
        }
        public static ArrayList GetOrganizationsDDL()
        {
            return SearchDL.GetOrganizations();
        }
    }
}
