/*
 * Manages score ranges through ScoreRangeDL; GetAllScoreData returns one page of rows while
 * GetCountScoreData gives the total a pager needs, and the write methods forward names, values and
 * user names unchanged.
 */
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class ScoreRangeBL
    {

        public static List<ScoreCDE> GetAllScoreData(string sortexp, int startIndex, int noOfrows)
        {
            return ScoreRangeDL.GetScoreData(sortexp, startIndex, noOfrows);
        }
        public static int GetCountScoreData()
        {
            return ScoreRangeDL.GetScoreCountData();
        }

        public static void SaveNewScoreRange(string scoreName, int thValue, string createdBy)
        {
            ScoreRangeDL.AddNewScoreRange(scoreName, thValue, createdBy );
        }
        /// <summary>
        /// The ID is an int here but DeleteScoreRange takes it as a string, so callers convert it
        /// differently for update and delete.
        /// </summary>
        public static void SaveScoreRangeChanges(string scoreName, int ScoreID, string createdBy)
        {
            ScoreRangeDL.UpdateScoreRange(scoreName,ScoreID, createdBy);
        }

        public static void DeleteScoreRange(string scoreID)
        {
            ScoreRangeDL.DeleteScoreRange(scoreID);
        }
        public static int[] GetQuestionMaxAnswerWts() 
        {
            return (ScoreRangeDL.GetQuestionMaxAnswerWts());
        }
    }
}
