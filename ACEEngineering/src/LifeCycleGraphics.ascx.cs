/*
 * Shows an application's lifecycle status. It binds per-lifecycle status rows from a stored
 * procedure to an image repeater, then sets two link labels: one for the assessment and one for
 * the tasks. LoadAppStatus is the public entry point and takes an application id. It relies on
 * ValidateAssessmentTaken to choose between completed text and in-progress or explanatory text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMDataLayer;

public partial class Controls_LifeCycleGraphics : System.Web.UI.UserControl
{
    public void LoadAppStatus(int iAppId)
    {
        // Binding has to happen first, because the loop below reads and updates the bound repeater
        // items.
        rptImages.DataSource = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppLifeCyclesStatusByAppID", iAppId);
        rptImages.DataBind();
        
        //Intialize 
        Repeater rt1 = (Repeater)FindControl("rptImages");

        // With no assessment, both labels show in-progress text and the task rows are not updated.
        if (ValidateAssessmentTaken(iAppId))
        {
            lblRIAStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Default.aspx?id=" + iAppId + "\">Completed</a>";
            // No bound rows means no tasks apply, so the tasks label shows the no-tasks message
            // instead.
            if (rt1.Items.Count != 0)
            {
                // Set to Completed before the loop so any red row can overwrite it; for example,
                // rows green, red, green end as In Progress.
                lblUTSStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Tasks.aspx?id=" + iAppId + "\">Completed</a>";
                foreach (RepeaterItem item in rt1.Items)
                {
                    // Every item template must contain lnkTasks and hfStatus controls, or the
                    // member access on the cast result throws.
                    HyperLink hl = (HyperLink)item.FindControl("lnkTasks");
                    hl.NavigateUrl = Request.ApplicationPath + "/Workflow/Tasks.aspx?ID=" + iAppId;
                    HiddenField hfStatusColor = ((HiddenField)item.FindControl("hfStatus"));
                    // Any single red row marks the tasks as In Progress; if there are none, they
                    // stay Completed.
                    if (hfStatusColor.Value == "red")
                    {
                        lblUTSStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Tasks.aspx?id=" + iAppId + "\">In Progress</a>";
                    }
                }
            }
            else 
            {
                lblUTSStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Tasks.aspx?id=" + iAppId + "\">No tasks were assigned for the score range this application generated.</a>";
            }
        }
        else
        {
            lblRIAStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Default.aspx?id=" + iAppId + "\">In Progress</a>";
            lblUTSStatus.Text = "<a href=\"" + Request.ApplicationPath + "/Workflow/Tasks.aspx?id=" + iAppId + "\">The responses for this application have not been submitted and no tasks have been generated.</a>";
        }
    }

    private bool ValidateAssessmentTaken(int intAppID)
    {
        // The business layer returns the stored score for this application id.
        int score = EVMETIAAssessmentBL.GetValidateScoreExist(intAppID);
        // A result of -1 means no score exists; any other value counts as assessment taken.
        if (score == -1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
}
