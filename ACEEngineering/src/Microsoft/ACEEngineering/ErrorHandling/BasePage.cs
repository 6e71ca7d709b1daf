/*
 * Base page that handles unhandled page errors: request-validation failures are cleared and
 * redirected to a static page, and all other errors pass through unchanged.
 */
using System;

namespace Microsoft.ACEEngineering.ErrorHandling

{
    public class BasePage: System.Web.UI.Page
    {

        public BasePage()
        {
            
            // Subscribing in the constructor gives every derived page this handler with no further
            // call.
            this.Error += new EventHandler(BasePage_Error);
        }

        void BasePage_Error(object sender, EventArgs e)
        {
            Exception objErr = Server.GetLastError();

            // Only request validation's error is cleared and redirected; any other goes on to the
            // customErrors page.
            string strMessage = objErr.Message;
            if (strMessage.StartsWith("A potentiall"))
            {
                Server.ClearError();
                Response.Redirect(Request.ApplicationPath + "/Errors/MaliciousInput.htm");
            }
        }
    }
}
