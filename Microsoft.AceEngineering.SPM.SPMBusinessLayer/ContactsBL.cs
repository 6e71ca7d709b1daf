/*
 * Reads an application's contacts from ContactsDL; the method is an instance member, so callers
 * must create a ContactsBL first.
 */
using System.Collections;
using Microsoft.AceEngineering.SPM.SPMDataLayer;

namespace Microsoft.AceEngineering.SPM.SPMBusinessLayer
{
    public class ContactsBL
    {
        public ArrayList GetContactsforApplication(int appID)
        {
            return ContactsDL.GetContactsData(appID);
        }

    }
}
