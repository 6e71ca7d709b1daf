/*
 * Shows the search page after making sure the session holds a current user, reloading it by
 * Windows alias when it is missing or older than the configured AbsoluteExpiration minutes.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;

public partial class Search_Search : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null) ValidateUser();
        else
        {
            UserCDE oUser = (UserCDE)Session["user"];
            if (oUser.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now) ValidateUser();
        }
    }

    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] sepparator = { '\\' };
        string[] domainAndAliasSplit = new string[2];
        domainAndAliasSplit = domainAndAlias.Split(sepparator);

        // "Domain\User" yields "user"; a name without a backslash throws here.
        return domainAndAliasSplit[1];
    }
   
    private void ValidateUser()
    {
        string strAlias = GiveMeAlias(HttpContext.Current.User.Identity.Name);

        UserCDE oUser = UsersBL.ValidateUser(strAlias);

        // Inactive users are redirected to the no-access page instead of being stored in session.
        if (oUser.Active)
        {
            Session["user"] = oUser;
            Session["loginname"] = oUser.UserAlias;
        }
        else
        {
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
        }
    }
}
