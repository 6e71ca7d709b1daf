using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.Security.Application;

public partial class MasterPage : System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Set the username in the master page from the session
        string userAlias = this.Session["loginname"].ToString();
        // The alias is HTML-encoded before it is shown in the label.
        this.lblname.Text = AntiXss.HtmlEncode(userAlias);

        // Set the admin menu link to hide or show depending on the current user
        this.pnlAdminNav.Visible = UsersBL.GetUserAdmin(userAlias);
    }

    /// <summary>
    /// Expects a "DOMAIN\alias" name and returns the lower-cased part after the first backslash; a
    /// name without a backslash makes the index of 1 throw.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        // Split: to get the domain and alias separated
        char[] seperate ={ '\\' };
        string[] loginTokens = new string[2];
        loginTokens = domainAndAlias.Split(seperate);
        return loginTokens[1]; // Alias
    }

    private void ValidateUser()
    {
        string user = GiveMeAlias(System.Web.HttpContext.Current.User.Identity.Name);

        UserCDE curUser = UsersBL.ValidateUser(user);

        // Inactive users are sent to the no-access page instead of getting session values.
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

    protected void lbnHome_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to home
        Response.Redirect("~/Home.aspx");
    }

    protected void lbnEntry_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to data entry
        Response.Redirect("~/Application/ApplicationDataEntry.aspx");
    }

    protected void lbnSearch_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to search
        Response.Redirect("~/Application/Search.aspx");
    }

    protected void lbnRisk_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to workflow
        Response.Redirect("~/Workflow/Default.aspx");
    }

    protected void lbnStatus_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to status
        Response.Redirect("~/Workflow/Tasks.aspx");
    }

    protected void lbnUsers_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to users
        Response.Redirect("~/Admin/Users/Users.aspx");
    }

    protected void lbnTypes_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to contact types
        Response.Redirect("~/Admin/ContactTypes.aspx");
    }

    protected void lbnOrg_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to organization
        Response.Redirect("~/Admin/Organization.aspx");
    }

    protected void lbnAssessment_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to assessment
        Response.Redirect("~/Admin/Risk/Categories.aspx");
    }

    protected void lbnAttributes_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to attributes
        Response.Redirect("~/Admin/ManageAttributes.aspx");
    }

    protected void lbnRanges_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to score ranges
        Response.Redirect("~/Admin/ManageScoreRanges.aspx");
    }

    protected void lbnWorkflow_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to workflow
        Response.Redirect("~/Admin/Workflow/Workflow.aspx");
    }

    protected void lbnMapping_Click(object sender, EventArgs e)
    {
        // Clear prior search results
        this.Session["search"] = null;

        // Navigate to workflow mapping
        Response.Redirect("~/Admin/Workflow/TaskMapping.aspx");
    }

}
