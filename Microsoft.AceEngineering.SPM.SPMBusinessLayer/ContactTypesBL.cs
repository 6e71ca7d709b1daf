using System;
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    /// <summary>
    /// Class representing the ContactType entity in the BAL Layer.
    /// </summary>
    public class ContactTypesBL
    {
        /// <summary>
        /// Method to get the enabled contact Types.
        /// </summary>
        /// <param name="dir">Sortexpression</param>
        /// <returns>List of ContactTypes.</returns>
        public static List<ContactTypeCDE> GetEnabledContactTypes(string dir)
        {
            // The stored procedure name picks which contact types come back; dir is passed through
            // unchanged as the sort expression.
            return ContactTypesDL.GetContactTypes(dir, "SPM_spGetActiveContactTypes");
        }

        /// <summary>
        /// Method to get the disabled Contact types
        /// </summary>
        /// <param name="dir">Sortexpression</param>
        /// <returns>List of ContactTypes.</returns>
        public static List<ContactTypeCDE> GetDisabledContactTypes(string dir)
        {
            // Same data-layer call as the enabled list, but the inactive-types procedure selects
            // the disabled ones instead.
            return ContactTypesDL.GetContactTypes(dir, "SPM_spGetInactiveContactTypes");
        }

        /// <summary>
        /// Enables the disabled contact type
        /// </summary>
        /// <param name="contactTypeID">Contact Type Id</param>
        public static void EnableContactType(string contactTypeID)
        {
            // True marks the contact type enabled; the ID stays a string all the way down to the
            // data layer.
            ContactTypesDL.ChangeContactTypeStatus(contactTypeID,true);
        }

        /// <summary>
        /// Disables the Contacttype
        /// </summary>
        /// <param name="contactTypeID">Contact Type Id</param>
        public static void DisableContactType(string contactTypeID)
        {
            // False marks it disabled, so it then appears in the disabled list instead of the
            // enabled one.
            ContactTypesDL.ChangeContactTypeStatus(contactTypeID,false);
        }

        /// <summary>
        /// Inserts the new Contact Type. 
        /// </summary>
        /// <param name="contactType">Contact Type Name</param>
        /// <param name="createdBy">User Name</param>
        public static void InsertContactType(string contactType, string createdBy)
        {
            // createdBy is the acting user's name, recorded with the new contact type.
            ContactTypesDL.InsertContactType(contactType, createdBy);
        }

        /// <summary>
        /// Updates the Contact type if the user changes any value. 
        /// </summary>
        /// <param name="contactTypeID">Contacttype Id</param>
        /// <param name="contactType">Contact Type Value</param>
        /// <param name="createdBy">User Name</param>
        public static void UpdateContactType(string contactTypeID, string contactType, string createdBy)
        {
            // createdBy goes in again on update, so the same parameter records who made the
            // change.
            ContactTypesDL.UpdateContactType(contactTypeID, contactType,createdBy);
        }

    }
}
