using System;

namespace Microsoft.ACEEngineering.ErrorHandling

{
    public class BasePage: System.Web.UI.Page
    {

        public BasePage()
        {
            
            this.Error += new EventHandler(BasePage_Error);
        }

        void BasePage_Error(object sender, EventArgs e)
        {
            Exception objErr = Server.GetLastError();
            Server.ClearError();

            string strMessage = objErr.Message.ToString();
            if (strMessage.Substring(0, 12) == "A potentiall")
                Response.Redirect(Request.ApplicationPath + "/Errors/MaliciousInput.htm");
        }
    }
}
