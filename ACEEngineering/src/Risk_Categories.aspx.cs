/*
 * Lets an administrator manage the assessment's risk categories and publish the assessment. Each
 * request first makes sure Session holds an active user, revalidating it after the configured
 * absolute expiration, and then checks that the user is an admin; otherwise it redirects. Adding,
 * editing or deleting a category, or creating a staging copy, is followed by
 * ValidateCategoryQuestions. That method sets the status label, the error panel and the Publish
 * button from CategoryBL's published and publishable checks. Publish and Preview both hand off to
 * the workflow page and differ only in the Action value they pass.
 */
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
using System.Text;


/// <summary>
/// Implements IRequiresSessionState so the page gets read-write session state. The cached user and
/// login name that every handler reads depend on it.
/// </summary>
public class Admin_Risk_Categories : Microsoft.ACEEngineering.ErrorHandling.BasePage, System.Web.SessionState.IRequiresSessionState
{
    protected TextBox txtCatName;
    protected Button btnSave;
    protected ValidationSummary valiAllValidations;
    protected RequiredFieldValidator reqName;
    protected RegularExpressionValidator regexName;
    protected GridView gridCategory;
    protected ValidationSummary vsCategory;
    protected ObjectDataSource obdsCategory;
    protected Label lblMsg3;
    protected Label lblMsg;
    protected Panel pnlError;
    protected Button Button1;
    protected Button btnPreview;
    protected Button btnPublish;

    /// <summary>
    /// Typed shortcut to the current request's profile, cast to DefaultProfile.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected System.Web.HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// Order matters here. The session user must be in place before Session["loginname"] is read
    /// for the admin check, and ValidateUser ends the response with a redirect for inactive users.
    /// Example: a user cached at 10:00 with AbsoluteExpiration set to 30 is revalidated on any
    /// request from 10:30 on.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null) ValidateUser();
        else
        {
            UserCDE uCDE = (UserCDE)Session["user"];
            if (uCDE.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now) ValidateUser();
        }

        bool blAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        // Response.Redirect ends the request, so only admins reach the publish-status setup below.
        if (!blAdmin)
            Response.Redirect("~/Home.aspx");
        // Publish status is computed on the first load only. Later postbacks keep the control
        // state through view state, and each change handler recomputes the status itself.
        if (!IsPostBack)
        {
   
            ValidateCategoryQuestions();
        }


    }
    /// <summary>
    /// Lowercases a DOMAIN\alias name and returns the part after the first backslash. With no
    /// backslash the split yields a single element, and reading index 1 throws.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] splitter = { '\\' };
        string[] splitStr = new string[2];
        splitStr = domainAndAlias.Split(splitter);
        return splitStr[1];
    }
    /// <summary>
    /// Looks up the user by alias and caches both the user object and its alias in Session. An
    /// inactive user is sent to the no-access page, and that redirect ends the request before
    /// anything reads the session values.
    /// </summary>
    private void ValidateUser()
    {
        string alias = GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE uCDE = UsersBL.ValidateUser(alias);

        if (uCDE.Active)
        {
            Session["user"] = uCDE;
            Session["loginname"] = uCDE.UserAlias;
        }
        else
        {
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
        }



    }
    /// <summary>
    /// Published takes precedence: an already-published assessment disables Publish whatever its
    /// publishability. Otherwise Publish is enabled exactly when IsAssessmentPublishable is true,
    /// and its false case is reported to the user as categories still lacking questions.
    /// </summary>
    private void ValidateCategoryQuestions()
    {
        if (CategoryBL.IsAssessmentPublished())
        {
            lblMsg3.Text = "Cannot be Published";
            lblMsg.Text = "There have been no changes to the assessment to publish.";
            pnlError.Visible = true;
            btnPublish.Enabled = false;
            return;
        }
        else
        {

            if (CategoryBL.IsAssessmentPublishable())
            {
                // The status text carries inline markup, so the label renders it in green.
                lblMsg3.Text = "<font style=\"color:Green\">Publishable</font>";
                pnlError.Visible = false;
                btnPublish.Enabled = true;
            }
            else
            {
                lblMsg3.Text = "Cannot be Published";
                lblMsg.Text = "Cannot publish the assessment until all categories have questions. ";
                pnlError.Visible = true;
                btnPublish.Enabled = false;
            }
        }
    }

    /// <summary>
    /// Inserts the category under a freshly generated GUID through UpdateCategory. It then
    /// refreshes the publish status and the grid and clears the text box. When the page fails
    /// validation, the messages of all failing validators are gathered into one alert instead.
    /// </summary>
    protected void Category_Add(object sender, System.EventArgs e)
    {
       
        string strNewDescription = txtCatName.Text;

        if (Page.IsValid)
        {
            try
            {

                CategoryBL.UpdateCategory(Guid.NewGuid().ToString(), txtCatName.Text, Session["loginname"].ToString());
                ValidateCategoryQuestions();

                gridCategory.DataBind();

                txtCatName.Text = null;
                
 
            }

            catch (Exception ex)
            {
                // A message whose first eight characters are APMError counts as handled:
                // APMErrorHandling reports it and the user stays on the page. Any other error on a
                // non-local request transfers to the generic error page.
                string strError = ex.Message.Substring(0, 8);
                System.Web.UI.Page page = this.Page;
                Microsoft.ACEEngineering.Utility.CommonProcess.APMErrorHandling(ex, Request.IsLocal, page, Session, Request);

                if (Request.IsLocal == false && strError != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer("~/Errors/GenericErrorPage.htm");
                }
            }
        }
        else
        {
            // The doubled backslash writes the two characters backslash and n, not a real newline,
            // between the listed items.
            StringBuilder strMessage = new StringBuilder("Please correct the following:\\n");

            foreach (IValidator validator in Validators)
            {

                if (!validator.IsValid)
                {
                    strMessage.Append("- " + validator.ErrorMessage + "\\n");
                }

            }

            System.Web.UI.Page page = this.Page;
            Microsoft.ACEEngineering.Utility.CommonProcess.CreateMessageAlert(ref page, strMessage.ToString(), "errorkey");
        }

    }

    /// <summary>
    /// Deleting a category can change whether the assessment is publishable, so the status is
    /// recomputed.
    /// </summary>
    protected void gridCategory_RowDeleted(object sender, GridViewDeletedEventArgs e)
    {
        ValidateCategoryQuestions();
    }

    protected void gridCategory_RowUpdated(object sender, GridViewUpdatedEventArgs e)
    {
        // A duplicate name (APMError020) is reported, and the row stays in edit mode so the user
        // can correct it; any other update failure goes on to the error page.
        if (e.Exception != null)
        {
            if (!e.Exception.GetBaseException().Message.StartsWith("APMError020"))
                return;
            System.Web.UI.Page page = this.Page;
            Microsoft.ACEEngineering.Utility.CommonProcess.CreateMessageAlert(ref page, "Duplicate Category was entered.", "errorkey");
            e.ExceptionHandled = true;
            e.KeepInEditMode = true;
        }
        else
        {
            ValidateCategoryQuestions();
        }

    }
    /// <summary>
    /// Adds a browser confirm prompt to the Delete link in the first cell. Only controls whose
    /// direct base type is LinkButton are checked, so an instance of LinkButton itself would not
    /// match.
    /// </summary>
    protected void gridCategory_RowDataBound(object sender, GridViewRowEventArgs e)
    {

        foreach (Control c in e.Row.Cells[0].Controls)
        {
            if (c.GetType().BaseType == typeof(LinkButton))
            {
                LinkButton lb = (LinkButton)c;

                if (lb.CommandName == "Delete")
                    lb.OnClientClick = "return confirm('Are you sure you want to delete this Category?');";
            }
        }

    }

    /// <summary>
    /// The grid is rebound after CreateStagingAssessment so it shows the data as it stands
    /// afterwards. Publish status is recomputed last, from that same state.
    /// </summary>
    protected void CreateStagingDB(object sender, EventArgs e)
    {
        CategoryBL.CreateStagingAssessment();
        gridCategory.DataBind();
        ValidateCategoryQuestions();


    }
    /// <summary>
    /// The redirect runs only after publishing returns, and it ends the request.
    /// </summary>
    protected void PublishStaging(object sender, EventArgs e)
    {
        CategoryBL.PublishStagingAssessment();
        Response.Redirect("~/Workflow/Default.aspx?Action=1");
    }
    /// <summary>
    /// Only redirects; nothing is staged or published by this handler.
    /// </summary>
    protected void PreviewStaging(object sender, EventArgs e)
    {
        Response.Redirect("~/Workflow/Default.aspx?Action=2");
    }




}
