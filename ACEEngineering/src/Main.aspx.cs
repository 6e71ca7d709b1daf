/*
 * Makes sure the session holds an active, validated user before the page renders, then clears any
 * saved search. A user is revalidated when none is cached or when the cached one has expired;
 * ValidateUser turns the Windows login into an alias, looks the user up through UsersBL, and
 * either caches the user or redirects to the no-access page.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

public partial class Main : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] != null)
        {
            UserCDE uCDE = (UserCDE)Session["user"];
            // Absolute Expiration
            if ((uCDE.Time.AddMinutes(Convert.ToInt32((System.Configuration.ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())))) <= System.DateTime.Now)
            {
                // The cached user expires once its Time plus the AbsoluteExpiration setting, in
                // minutes, is reached: with Time 9:00 and a setting of 30, any load at or after
                // 9:30 revalidates.
                ValidateUser();
            }
        }
        else
        {
            ValidateUser();
        }
        // Clear prior search results
        Session["search"] = null;
    }

    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        // Split: to get the domain and alias separated
        char[] seperate ={ '\\' };
        string[] loginTokens = new string[2];
        loginTokens = domainAndAlias.Split(seperate);
        // For "DOMAIN\User" the lowered split gives ["domain", "user"], so "user" is returned; a
        // name without a backslash splits into one element and this index throws.
        return loginTokens[1]; // Alias
    }

    private void ValidateUser()
    {
        string user = GiveMeAlias(System.Web.HttpContext.Current.User.Identity.Name);

        UserCDE curUser = UsersBL.ValidateUser(user);

        if (curUser.Active)
        {
            Session["user"] = curUser;
            Session["loginname"] = curUser.UserAlias;
        }
        else
        {
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
        }
    }

}
