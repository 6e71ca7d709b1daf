using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    /// <summary>
    /// Lists and changes the links between score ranges and tasks.
    /// </summary>
    public class ScoreRangeTaskBL
    {
        /// <summary>
        /// Function to load the dataset based on the stored procedure
        /// </summary>
        /// <param name="strStoredProc">Stored  Procedure</param>
        /// <returns>Dataset containing the result of the query</returns>
        public static DataSet dsLoadDataSet(string strStoredProc)
        {
            return EVMETIAAssessmentDL.dsLoadDataSet(strStoredProc);
        }

        /// <summary>
        /// Method to get the enabled Tasks mapped to the score range for which the link
        /// has been enabled
        /// </summary>
        /// <param name="scoreRangeID">Score Range Id</param>
        /// <param name="dir">Sortexpression</param>
        /// <returns>List of tasks</returns>
        public static List<ScoreRangeTaskCDE> GetEnabledScoreRangeTask(int scoreRangeID, string dir)
        {
            // Both stay null when dir is empty, so the data layer gets no sort column or
            // direction.
            string Direction = null;
            string SubSortExpression = null;

            if (dir.Length > 0)
            {
                // Any dir containing "DESC" sorts descending; anything else non-empty sorts
                // ascending.
                if (dir.Contains("DESC"))
                {
                    Direction = "DESC";
                }
                else
                {
                    Direction = "ASC";
                }

                // Only TaskName and LifeCycleName can be sort columns; any other text falls back
                // to LifeCycleName, so the column name never comes from raw input.
                if (dir.Contains("TaskName"))
                {
                    SubSortExpression = "TaskName";
                }
                else
                {
                    SubSortExpression = "LifeCycleName";
                }
            }
            // True asks for the task links that are enabled for this score range.
            return ScoreRangeTaskDL.GetScoreRangeTask(scoreRangeID, SubSortExpression, Direction, true);
        }

        /// <summary>
        /// Method to get disabled Tasks in an application
        /// </summary>
        /// <param name="scoreRangeID"> Score Range Id</param>
        /// <param name="dir">Sortexpression</param>
        /// <returns>List of tasks</returns>
        public static List<ScoreRangeTaskCDE> GetDisabledScoreRangeTask(int scoreRangeID, string dir)
        {
            string Direction = null;
            string SubSortExpression = null;

            // Same parsing as the enabled list; keep the two in step if the sort columns change.
            if (dir.Length > 0)
            {
                if (dir.Contains("DESC"))
                {
                    Direction = "DESC";
                }
                else
                {
                    Direction = "ASC";
                }

                if (dir.Contains("TaskName"))
                {
                    SubSortExpression = "TaskName";
                }
                else
                {
                    SubSortExpression = "LifeCycleName";
                }
            }
            // False asks for the disabled task links for this score range.
            return ScoreRangeTaskDL.GetScoreRangeTask(scoreRangeID, SubSortExpression, Direction, false);
        }

        
        /// <summary>
        /// Method to delete a mapping for a score and task
        /// </summary>
        /// <param name="scoreID">Score Range ID</param>
        /// <param name="taskID">Task Id</param>
        public static void DeleteMapping(int scoreID, string taskID)
        {
            // Removes only the link between this score range and this task, not the task itself.
            ScoreRangeTaskDL.DeleteMapping(scoreID, taskID);
        }

        /// <summary>
        /// Method to create a new mapping for a score and a task
        /// </summary>
        /// <param name="scoreID">Score RangeId</param>
        /// <param name="taskID">Task Id</param>
        public static void CreateMapping(int scoreID, string taskID, string createdBy)
        {
            // createdBy records who created the link.
            ScoreRangeTaskDL.CreateMapping(scoreID, taskID, createdBy);
        }

        /// <summary>
        /// Has no body, so calling it changes nothing.
        /// </summary>
        public static void Delete(string TaskID)
        {
        }
    }
}
