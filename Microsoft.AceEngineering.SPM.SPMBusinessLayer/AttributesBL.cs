/*
 * Enables, disables and lists attributes through AttributesDL, turning each pair of methods into
 * one data-layer call with a fixed flag: true for enabled, false for disabled.
 */
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;


namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class AttributesBL
    {
        public static List<PropertyCDE> GetEnableAttributes(string dir)
        {
            return AttributesDL.GetAttributes(true,dir);
        }
        public static List<PropertyCDE> GetDisableAttributes(string dir)
        {
            return AttributesDL.GetAttributes(false,dir);
        }
        /// <summary>
        /// The attribute ID stays a string here; no parsing happens before the data layer receives
        /// it.
        /// </summary>
        public static void DisableAttribute(string attributeID, string modifiedBy)
        {
            AttributesDL.UpdateAttribute(attributeID, modifiedBy, false);
        }
        public static void EnableAttribute(string attributeID, string modifiedBy)
        {
            AttributesDL.UpdateAttribute(attributeID, modifiedBy, true);
        }
    }
}
