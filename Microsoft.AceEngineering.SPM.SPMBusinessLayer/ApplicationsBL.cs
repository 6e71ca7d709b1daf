/*
 * Static pass-through layer for application records: each method forwards its arguments unchanged
 * to the matching ApplicationsDL call and returns that result with no checks, caching or shared
 * state, so all behaviour on empty, missing or duplicate input comes from the data layer.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class ApplicationsBL
    {
        /// <summary>
        /// Stores a new application with its attribute and contact lists as given; unlike
        /// InsertApplication it returns nothing to the caller.
        /// </summary>
        public static void EnterApplication
            (ApplicationCDE appData, string attributeList, string contactsList)
        {
            ApplicationsDL.EnterApplication(appData, attributeList, contactsList);
        }

        public static ApplicationCDE GetApplication(string name, int appID)
        {
            return ApplicationsDL.GetData(name, appID);

        }

        public static ArrayList GetSearchApplicationData(string name, int appID)
        {
            return ApplicationsDL.GetSearchApplicationData(name, appID);
        }

        public static void UpdateApplication
               (ApplicationCDE appData, string attributeList, string contactsList)
        {
            ApplicationsDL.UpdateApplication(appData, attributeList, contactsList);
        }

        public static ApplicationCDE GetApplicationDataByID(int appID)
        {
            return ApplicationsDL.GetApplicationDataByID(appID);
        }

        public static List<ApplicationContactCDE> GetContactsByAppID(int appID)
        {
            return ApplicationsDL.GetContactsByAppID(appID);
        }

        /// <summary>
        /// Forwards to ApplicationsDL.GetSelectedAttributeData, so a search for the data-layer
        /// method must use that name rather than this one.
        /// </summary>
        public static List<PropertyCDE> GetSelectedAttributesforApplication(int appID)
        {
            return ApplicationsDL.GetSelectedAttributeData(appID);
        }
        public static string InsertApplication(ApplicationCDE app, string attributeList, string contactsListXML)
        {
            return ApplicationsDL.InsertApplication(app, attributeList, contactsListXML);
        }    
    }
}
