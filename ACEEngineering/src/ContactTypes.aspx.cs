/*
 * Lets an administrator add contact types and see them in two grids, one for enabled types and one
 * for disabled ones. Page_Load validates the session user again in the same way as the other
 * pages. It then sends anyone whom UsersBL does not report as an admin to Home.aspx. Saving
 * inserts the typed name under the login alias and rebinds both grids, and a delete in either grid
 * rebinds the other. The enabled grid asks for confirmation before disabling a type, reports a
 * failed update as a duplicate, and disables the command cell of one fixed contact type ID.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.DirectoryServices;
using Microsoft.ACEEngineering.Utility;
using Microsoft.Security.Application;

public partial class Admin_ContactTypes : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null)
            ValidateUser();
        else
        {
            UserCDE user;
            user = (UserCDE)Session["user"];
            if (user.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now)
                ValidateUser();

        }
        // The admin check runs on every request, postbacks included. It reads the loginname that
        // ValidateUser stored in this or an earlier request.
        bool isAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (isAdmin == false)
        {
            Response.Redirect("~/Home.aspx");
        }

        
    }

    /// <summary>
    /// Returns the lowercased text after the first backslash, so "DOM\User1" gives "user1". A name
    /// without a backslash leaves words[1] out of range.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        //Domain + "\" + alias <keep the alias>
        domainAndAlias = domainAndAlias.ToLower();
        char[] delimiterChars = { '\\' };
        string[] words = new string[2];
        words = domainAndAlias.Split(delimiterChars);
        return words[1];
    }

    /// <summary>
    /// An active user is kept in Session together with its alias, which Page_Load's admin check
    /// reads. An inactive user goes to the no-access page.
    /// </summary>
    private void ValidateUser()
    {
        string name = this.GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE user = UsersBL.ValidateUser(name);
        if (user.Active)
        {
            Session["user"] = user;
            Session["loginname"] = user.UserAlias;
        }
        else
        {
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");

        }
    }

    

    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            try
            {
                // After the insert, the box is cleared and both grids are rebound so the new type
                // appears. If the insert throws, the typed text stays in the box.
                ContactTypesBL.InsertContactType(txtContactType.Text, Session["loginname"].ToString());
                txtContactType.Text = null;
                gridContactTypeEnabled.DataBind();
                gridContactTypeDisabled.DataBind();
            }
            catch (Exception ex)
            {
                // Exceptions with the "APMError" prefix are shown on this page. Any other
                // exception on a non-local request transfers to the generic error page.
                string messagePrefix = ex.Message.Substring(0, 8);
                Page p = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, p, Session, Request);
                if (!Request.IsLocal && messagePrefix != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                }
            }
        }
        else
        {
            StringBuilder sb = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator v in Validators)
            {
                if (!v.IsValid)
                {
                    sb.Append("- " + v.ErrorMessage + "\\n");
                }
            }
            Page p = this.Page;
            CommonProcess.CreateMessageAlert(ref p, sb.ToString(), "errorkey");
        }
    }

    protected void gridContactTypeEnabled_RowDeleted(Object sender, GridViewDeletedEventArgs e)
    {
        // A delete in either grid rebinds the other grid, so both lists reflect the change in the
        // same response.
        gridContactTypeDisabled.DataBind();
    }

    protected void gridContactTypeDisabled_RowDeleted(Object sender, GridViewDeletedEventArgs e)
    {
        gridContactTypeEnabled.DataBind();
    }

    protected void gridContactTypeEnabled_RowUpdated(object sender, GridViewUpdatedEventArgs e)
    {
        // Any update exception is reported as a duplicate name. Setting ExceptionHandled stops it
        // from propagating, and KeepInEditMode leaves the row open for correction.
        if (e.Exception != null)
        {
            Page p = this.Page;
            CommonProcess.CreateMessageAlert(ref p, "Duplicate Contact Type was entered.", "errorkey");
            e.ExceptionHandled = true;
            e.KeepInEditMode = true;
        }
    }

    protected void gridContactTypeEnabled_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {

            foreach (Control cbutton in e.Row.Cells[0].Controls)
            {
                // Only controls whose direct base class is LinkButton match here; a control of
                // exactly type LinkButton has a base of WebControl and is skipped.
                if (cbutton.GetType().BaseType == typeof(LinkButton))
                {
                    LinkButton linkButton;

                    linkButton = (LinkButton)cbutton;
                    if (linkButton.CommandName == "Delete")
                        linkButton.OnClientClick = "return confirm('Are you sure you want to disable this Contact Type?');";
                }
            }

            // DataItem is cast to ContactTypeCDE, so the grid must be bound to those objects. The
            // row with this fixed ID gets its whole command cell disabled.
            ContactTypeCDE contactType = (ContactTypeCDE)e.Row.DataItem;
            if (contactType.ContactTypeID == "99998b54-da83-4d1a-858c-43a377b86c9e")
            {
                e.Row.Cells[0].Enabled = false;
            }
        }
    }
}
