using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;



public partial class Admin_ManageAttributes : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    /// <summary>
    /// Same session rebuild and admin check as the other admin pages; non-admins are redirected to
    /// the home page.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        //checking to see if users session is there other wise call Validate method to set the session
        if (Session["user"] == null)
        {      //Validate User
            ValidateUser();
        }
        else
        {
            //check if absolute time limit is reached. Then end session
            UserCDE user = (UserCDE)Session["user"];
            if (user.Time.AddMinutes(int.Parse(System.Configuration.ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now)
            {
                //Validate User
                ValidateUser();
            }
        }

        bool blnAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (blnAdmin == false)
            Response.Redirect("~/Home.aspx");
    }

    #region Validate Methods 
    /// <summary>
    /// Expects "DOMAIN\alias"; a name without a backslash makes parts[1] throw.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] separator = { '\\' };
        String[] parts = new String[2];
        parts = domainAndAlias.Split(separator);
        return parts[1];
    }

    /// <summary>
    /// Method to Validate the user against the AD Auth is success
    /// </summary>    
    private void ValidateUser()
    {
        string LoginName = GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE _returnCDE = UsersBL.ValidateUser(LoginName);

        if (_returnCDE.Active)
        {   //Set Session User Object
            Session["user"] = _returnCDE;
            //store login for later use
            Session["loginname"] = _returnCDE.UserAlias;
        }
        else
        {
            //End the Request and Go to NoAcess page.
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
        }
    }
    #endregion

    /// <summary>
    /// A Delete on one grid moves a property to the other list, so the opposite grid is rebound to
    /// show the change.
    /// </summary>
    protected void gridPropertyDisabled_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {
        gridPropertyEnabled.DataBind();
    }
    protected void gridPropertyEnabled_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {
        gridPropertyDisabled.DataBind();
    }
    protected void gridPropertyEnabled_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        //Adding javascript confirmation on gridview delete buttons.
        foreach (Control ctrl in e.Row.Cells[0].Controls)
        {
            // Only controls whose direct base type is LinkButton are matched; a LinkButton itself,
            // or a class two levels down from it, is not matched.
            if (ctrl.GetType().BaseType == typeof(LinkButton))
            {
                LinkButton LinkBtnTxt = (LinkButton)ctrl;
                // Only Delete buttons get the prompt; on this grid Delete disables the property
                // instead of removing it.
                if (LinkBtnTxt.CommandName == "Delete")
                    LinkBtnTxt.OnClientClick = "return confirm('Are you sure you want to disable this Property?');";
            }
        }
    }
    
}
