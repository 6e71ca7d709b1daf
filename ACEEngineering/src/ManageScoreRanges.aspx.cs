using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

public partial class Admin_ManageScoreRanges : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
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
        // Called on every request, including postbacks, so the threshold lock follows the current
        // answer weights.
        MaxThreshold();
    }

    #region Validate Methods 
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

    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            // Variables for creating the Score Range.
            string strScoreName = String.Empty;
            int intThreshold = 0;
            // Throws FormatException on non-numeric input; this runs before the try block, so that
            // exception is not caught here.
            intThreshold = int.Parse(Server.HtmlEncode(txtThreshold.Text));

            // Try to create the Score Range
            try
            {
                strScoreName = txtScoreName.Text.Trim();

                // Save the Score range
                ScoreRangeBL.SaveNewScoreRange(strScoreName, intThreshold, Session["loginname"].ToString());

                // Reset Form.
                txtThreshold.Text = null;
                txtScoreName.Text = null;
                gridScoreRanges.DataBind();
                // The threshold lock is recomputed after the save because the new range can change
                // the maximum.
                this.MaxThreshold();
            }
            catch (Exception ex)
            {
                String strError = ex.Message.Substring(0, 8);
               
                Page _page = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, _page, Session, Request);
                if (!Request.IsLocal && strError != "APMError")
                   {
                       Server.ClearError();
                       Server.Transfer(Request.ApplicationPath+ "/Errors/GenericErrorPage.htm");
                   }
            }
        }
        else
        {
            StringBuilder _validationMessage = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator _validator in Validators)
            {
                if (!_validator.IsValid)
                {
                    _validationMessage.Append("- " + _validator.ErrorMessage + "\\n");
                }
            }
          Page _page = this.Page;
           CommonProcess.CreateMessageAlert(ref _page, _validationMessage.ToString(), "errorkey");
        }
    }

    #region Button Events
    protected void Grid_RowUpdated(object sender, GridViewUpdatedEventArgs e)
    {
        if (e.Exception != null)
        {
            // Assumes the data source wraps the real error as InnerException; a message shorter
            // than eight characters makes Substring throw.
            string strError = e.Exception.InnerException.Message.Substring(0, 8);
            Page _page = this.Page;
            CommonProcess.APMErrorHandling(e.Exception.InnerException, Request.IsLocal, _page, Session, Request);
            if (!Request.IsLocal && strError != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath+  "/Errors/GenericErrorPage.htm");
            }
            else
            {
                // When the error is shown on the page instead, the row stays in edit mode so the
                // user's input is not lost.
                e.KeepInEditMode = true;
                e.ExceptionHandled = true;
            }
        }
    }
    protected void MaxThreshold()
    {
        //This function will set Threshold value if there's a Score Range present with max % value of weightArray
       
        int[] weightArray=ScoreRangeBL.GetQuestionMaxAnswerWts();
        // Element 0 is compared as the highest threshold and element 1 as the highest answer
        // weight; the array must have at least two items.
        int maxThreshold = weightArray[0];
        int maxAnswerWt = weightArray[1];
        // Once a threshold is above the highest possible answer weight, the field is locked at
        // that value and the error panel is shown.
        if (maxThreshold > maxAnswerWt)
        {
            txtThreshold.Text = maxThreshold.ToString();
            txtThreshold.Enabled = false;
            pnlError.Visible = true;
        }
        else 
        {
            txtThreshold.Enabled = true;
            pnlError.Visible = false;
        }
    }
    protected void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        //Adding javascript confirmation on gridview delete buttons.
        foreach (Control ctrl in e.Row.Cells[0].Controls)
        {
            // Only controls whose direct base type is LinkButton are matched.
            if (ctrl.GetType().BaseType == typeof(LinkButton))
            {
                LinkButton LinkBtnTxt = (LinkButton)ctrl;
                if (LinkBtnTxt.CommandName == "Delete")
                    LinkBtnTxt.OnClientClick = "return confirm('Are you sure you want to delete this Score Range?');";
            }
        }

    }

    protected void Grid_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {

        if (e.Exception != null)
        {
            // A message shorter than eight characters makes Substring throw.
            string strError = e.Exception.InnerException.Message.Substring(0, 8);
            Page _page = this.Page;
            CommonProcess.APMErrorHandling(e.Exception.InnerException, Request.IsLocal, _page, Session, Request);
            if (!Request.IsLocal && strError != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath+  "/Errors/GenericErrorPage.htm");
            }
            else
            {  e.ExceptionHandled = true;
            }
        }
        else
        {
            //To Set the Grid to First Page whenever tehre are no records in the 
            //last shown Page of gridview after deletion of the row (Record)

            int iRowCount = gridScoreRanges.Rows.Count;

            //this line determines whether the gridview is showing its last page. 
            //Starts counting its pages from zero.
            if (iRowCount == 1 && gridScoreRanges.PageIndex >0)
                gridScoreRanges.PageIndex = gridScoreRanges.PageIndex - 1;
        }
        // Runs after both success and handled failure so the threshold lock matches the remaining
        // ranges.
        MaxThreshold();
    }
    #endregion
}
