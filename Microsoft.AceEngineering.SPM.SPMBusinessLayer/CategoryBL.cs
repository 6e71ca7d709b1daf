/*
 * Forwards category and staging-assessment work to CategoryDL; only the two status checks add
 * logic, turning the data layer's integer result into a bool.
 */
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class CategoryBL
    {
        public static void PublishStagingAssessment()
        {
            CategoryDL.PublishStagingAssessment();
        }

        public static void CreateStagingAssessment()
        {
            CategoryDL.CreateStagingAssessment();
        }

        public static List<CategoryCDE> GetCategory(string dir)
        {
            return CategoryDL.GetCategory(dir);
        }

        public static void DeleteCategory(string questionCategoryID)
        {
            CategoryDL.DeleteCategory(questionCategoryID);
        }

        public static void UpdateCategory(string questionCategoryID, string categoryName, string createdBy)
        {
            CategoryDL.UpdateCategory(questionCategoryID, categoryName, createdBy);
        }

        /// <summary>
        /// Returns true only when CategoryDL.AssessmentPublished returns exactly 0; 1, -1 or any
        /// other value gives false.
        /// </summary>
        public static bool IsAssessmentPublished()
        {
            if (CategoryDL.AssessmentPublished() == 0) 
                return true;
            return false;
        }

        /// <summary>
        /// Same mapping as IsAssessmentPublished: a result of 0 gives true and every other value
        /// gives false.
        /// </summary>
        public static bool IsAssessmentPublishable()
        {
            if (CategoryDL.AssessmentPublishable() == 0)
                return true;
            return false;
        }
    }
}
