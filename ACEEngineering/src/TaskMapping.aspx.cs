/*
 * Lets an administrator pick a score range from a drop-down and move tasks between two grids: one
 * lists tasks mapped to that range, the other lists tasks not mapped to it. On each request the
 * code rebuilds the session user from the Windows identity when it is missing or expired,
 * redirects non-admins to the home page, and fills the drop-down once. Both grids get the selected
 * range ID through their data source Selecting handlers. The Delete command is repurposed in each
 * grid: on the mapped grid it removes the mapping, and on the unmapped grid it creates one. After
 * either change, the opposite grid is rebound.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

public partial class Admin_Workflow_TaskMapping : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    
    protected  void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null)
            ValidateUser();
        else
        {
            UserCDE entity = (UserCDE)Session["user"];
            // The session lifetime in minutes comes from the AbsoluteExpiration app setting. With
            // Time at 10:00 and a value of 30, any request at or after 10:30 revalidates the user.
            double minutes = int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString());
            if ((entity.Time.AddMinutes(minutes) <= DateTime.Now))
                ValidateUser();
        }

        // This must run after the block above because it reads Session["loginname"], which
        // ValidateUser sets. Response.Redirect ends the request for non-admins.
        bool isAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (!isAdmin)
            Response.Redirect("~/Home.aspx");

        LoadScoreRanges();

    }
    /// <summary>
    /// Returns the lower-cased text after the backslash in a DOMAIN\alias name, so "Dom\JDoe" gives
    /// "jdoe". A name with no backslash makes name[1] throw.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] delimit = { '\\' };
        string[] name = new string[2];
        name = domainAndAlias.Split(delimit);
        return name[1];
    }

    /// <summary>
    /// Caches the user record and alias in session only when the record is active. Inactive users
    /// are redirected to the no-access page.
    /// </summary>
    private void ValidateUser()
    {
        string alias = GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE objValidatedUser = UsersBL.ValidateUser(alias);

        if (objValidatedUser.Active)
        {
            Session["user"] = objValidatedUser;
            Session["loginname"] = objValidatedUser.UserAlias;
        }
        else
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
    }

    
    protected void LoadScoreRanges()
    {
        // Binds only while the list is empty, so on postbacks the selection held in view state is
        // kept.
        if (ddlScoreRange.Items.Count == 0)
        {
            ddlScoreRange.DataSource = ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetScoreRangesList");
            ddlScoreRange.DataBind();
        }


        // If the list is still empty after binding, no score ranges exist, so the grids are hidden
        // and the error panel is shown.
        if (ddlScoreRange.Items.Count == 0)
        {
            pnlError.Visible = true;
            pnlGrid.Visible = false;
            ddlScoreRange.DataSource = ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetScoreRangesList");
            ddlScoreRange.DataBind();
        }
        else
        {
            pnlError.Visible = false;
            pnlGrid.Visible = true;
        }

    }
    /// <summary>
    /// A row deleted here becomes an unmapped task, so the other grid is rebound to show it.
    /// </summary>
    protected void gridTaskMappingEnabled_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {
        gridTaskMappingDisabled.DataBind();
    }
    
    protected void gridTaskMappingDisabled_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {
        gridTaskMappingEnabled.DataBind();
    }

    /// <summary>
    /// Passes the selected range as the data source's first select parameter. With no ranges, the
    /// select is cancelled.
    /// </summary>
    protected void gridTaskMappingEnabled_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        //check for valid range so that an error does not occur in which it does not
        //find a ScoreRangeID of 0

        if (ddlScoreRange.Items.Count > 0)
        {
            e.InputParameters[0] = int.Parse(ddlScoreRange.SelectedValue);
        }
        else
        {
            e.Cancel = true;
        }
    }

    protected void gridTaskMappingDisabled_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        if (ddlScoreRange.Items.Count > 0)
        {
            e.InputParameters[0] = int.Parse(ddlScoreRange.SelectedValue);

        }
        else
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Removes the mapping between the selected range and the task. The row's data key holds the
    /// task ID.
    /// </summary>
    protected void gridTaskMappingEnabled_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        int ScoreRangeID = int.Parse(ddlScoreRange.SelectedValue);
        string strTaskID = gridTaskMappingEnabled.DataKeys[e.RowIndex].Value.ToString();

        try
        {
            ScoreRangeTaskBL.DeleteMapping(ScoreRangeID, strTaskID);
        }
        catch (Exception err)
        {
            // Compares the first eight characters, the length of "APMError". On a non-local
            // request, any other error ends on the generic error page.
            string errmsg = err.Message.Substring(0, 8);
            CommonProcess.APMErrorHandling(err, Request.IsLocal, Page, Session, Request);
            if (!Request.IsLocal && errmsg != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }
        }
    }
    /// <summary>
    /// In the unmapped grid, the Delete command creates a mapping for the task instead, passing the
    /// current login name.
    /// </summary>
    protected void gridTaskMappingDisabled_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        int ScoreRangeID = int.Parse(ddlScoreRange.SelectedValue);
        string strTaskID = gridTaskMappingDisabled.DataKeys[e.RowIndex].Value.ToString();

        try
        {
            ScoreRangeTaskBL.CreateMapping(ScoreRangeID, strTaskID, Session["loginname"].ToString());
        }
        catch (Exception err)
        {
            string errmsg = err.Message.Substring(0, 8);
            CommonProcess.APMErrorHandling(err, Request.IsLocal, Page, Session, Request);
            if (!Request.IsLocal && errmsg != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }
        }
    }

    /// <summary>
    /// A new range restarts both grids at page 0, because the old page index may not exist in the
    /// new lists.
    /// </summary>
    protected void ddlScoreRange_SelectedIndexChanged(object sender, EventArgs e)
    {
        gridTaskMappingEnabled.PageIndex = 0;
        gridTaskMappingEnabled.DataBind();
        gridTaskMappingDisabled.PageIndex = 0;
        gridTaskMappingDisabled.DataBind();

    }
    protected void gridTaskMappingEnabled_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        //Find the LinkButton control in buttonfield and add delete confirmation:
        foreach (Control control in e.Row.Cells[0].Controls)
        {
            // Matches controls whose immediate base type is LinkButton, so a control whose type is
            // LinkButton itself is skipped.
            if (control.GetType().BaseType == typeof(LinkButton))
            {
                LinkButton button = (LinkButton)control;
                if (button.CommandName == "Delete")
                    button.OnClientClick = "return confirm('Are you sure you want to remove this Score Range - Task Mapping?');";
            }
        }
    }
}
