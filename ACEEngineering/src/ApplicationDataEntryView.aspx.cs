/*
 * Shows one application's stored data read-only, or a quick search for choosing one. Page_Load
 * first validates the session user again when none is stored or when the stored Time plus the
 * AbsoluteExpiration minutes has passed. On the first load, a numeric ID query value shows the
 * application panel; any other value shows the search panel. A search fills a list through
 * ApplicationsBL, and Go loads the chosen application through FillAppInfo and LCGraphics. The
 * session keys user, loginname, appUpd, search and fView are shared with other pages, and search
 * decides where Back leads.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.ACEEngineering.Utility;
using System.Configuration.Provider;
using System.Text;
using Microsoft.Security.Application;

public partial class ApplicationDataEntryView : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing user, or one whose Time plus AbsoluteExpiration minutes is now or earlier, is
        // validated again. For example, with a setting of 30 and a Time of 10:00, a request at
        // 10:30 validates the user again.
        if (Session["user"] == null)
            ValidateUser();
        else
        {
            UserCDE user;
            user = (UserCDE)Session["user"];
            if (user.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now)
                ValidateUser();

        }
        int id = 0;
        // TryParse sets id to 0 and returns false for a missing or non-numeric ID, and that false
        // selects the search panel below.
        bool idIsValid = int.TryParse(Request.QueryString["ID"], out id);
        if (!Page.IsPostBack)
        {
            if (idIsValid)
            {
                //Application was updated sucessfully. Do not show search page.
                //Load alert.
                if (Session["appUpd"] != null)
                {
                    // The appUpd key is cleared as soon as it is read, so the update alert shows
                    // only on the first view after an update.
                    Session["appUpd"] = null;

                    Page p = this.Page;
                    CommonProcess.CreateMessageAlert(ref p, "Application updated sucessfully", "errorkey");
                }
                pnlSearch.Visible = false;
                pnlApplication.Visible = true;
                FillAppInfo(id);
                LCGraphics.LoadAppStatus(id);

            }
            else
            {
                pnlSearch.Visible = true;
                pnlApplication.Visible = false;
            }
            //Helps identify if the user is on search page or not.
            if (Session["search"] == null)
            {
                btnBack.ToolTip = "Back to View Application Data - Application Quick Search";
            }
            else
            {
                btnBack.ToolTip = "Back to Advanced Search";
            }

        }
        
    }
    
    /// <summary>
    /// Lowercases a "domain\alias" name and returns the part after the first backslash. For
    /// example, "DOM\User1" gives "user1". The name must contain a backslash, or words[1] is out of
    /// range.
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
    /// Looks the alias up through UsersBL. An active user and its alias are kept in Session, where
    /// Page_Load and the other pages read them. An inactive user is sent to the no-access page.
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


    #region "Quick Search"

    protected void btnGo_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            // The selected item's Value is parsed as the application ID that FillAppInfo and
            // LoadAppStatus both take.
            int appID = int.Parse(lstApplicationNames.SelectedItem.Value);
            pnlSearch.Visible = false;
            pnlApplication.Visible = true;
            FillAppInfo(appID);
            LCGraphics.LoadAppStatus(appID);
        }
        else
        {
            // Collects the message of each failed validator into one alert. The doubled backslash
            // puts the two characters backslash and n into the text, not a newline.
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
    /// <summary>
    /// Replaces the list with the ApplicationsBL results for the name or ID and shows the result
    /// controls. On failure the controls are hidden again.
    /// </summary>
    protected void Search(string name, int id)
    {
        try
        {
            ArrayList list = ApplicationsBL.GetSearchApplicationData(name, id);
            lstApplicationNames.Items.Clear();
            foreach (ListItem l in list)
            {

                lstApplicationNames.Items.Add(l);

            }

            pnlSearch.Visible = true;
            lstApplicationNames.Visible = true;
            lblResult.Visible = true;
            btnGo.Visible = true;
        }
        catch (Exception ex)
        {
            // The first eight characters separate "APMError" codes from other exceptions. On a
            // non-local request, any other exception clears the error and transfers to the generic
            // error page.
            string errorCode = ex.Message.Substring(0, 8);
            Page p = this.Page;
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, p, Session, Request);
            if (!Request.IsLocal && errorCode != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }
            btnGo.Visible = false;
            lstApplicationNames.Visible = false;
            lblResult.Visible = false;
        }
        
    }
    //Handle text boxes that has an id field.
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            // A value of 1 searches by ID. Any other value searches by the typed name and passes 0
            // as the ID.
            int searchCase = int.Parse(rdsearchType.SelectedValue);
            int appId;
            bool appIdIsValid = int.TryParse(txtSearch.Text, out appId);
            switch (searchCase)
            {
                //Case Application ID
                case 1:
                    try
                    {

                        // Non-numeric text in an ID search throws APMError021. That error takes
                        // the APMError path, so the user stays on this page.
                        if (appIdIsValid)
                            Search(txtSearch.Text, appId);
                        else
                            throw new Exception("APMError021");

                    }
                    catch (Exception ex)
                    {
                        string errorCode = ex.Message.Substring(0, 8);
                        Page p = this.Page;
                        CommonProcess.APMErrorHandling(ex, Request.IsLocal, p, Session, Request);
                        if (!Request.IsLocal && errorCode != "APMError")
                        {
                            Server.ClearError();
                            Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                        }
                    }
                    break;
                //Case Application Name
                default:
                    Search(txtSearch.Text, 0);
                    break;
            }

        }
        else
        {
            string err = "Please correct the following:\\n- Required Field: Application Name/ID";
            Page p = this.Page;
            CommonProcess.CreateMessageAlert(ref p, err, "errorkey");
        }
    }

    #endregion

    #region "Main Menu Navigation"
    protected void lbview_Click(object sender, EventArgs e)
    {
        // Clearing search makes Back on the next view return to the quick search instead of
        // Advanced Search.
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntryView.aspx");
    }

    protected void lbedit_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntry.aspx?action=edit");

    }

    protected void lbnew_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntry.aspx");
    }

    #endregion

    #region "App Data Methods"

    protected void btnBack_Click(object sender, EventArgs e)
    {
        // When another page has set search, Back sets fView and goes to Search.aspx. Otherwise it
        // reloads this page without an ID, which shows the quick search.
        if (Session["search"] == null)
        {
            Response.Redirect("~/Application/ApplicationDataEntryView.aspx");
        }
        else
        {
            Session["fView"] = "true";
            Response.Redirect("~/Application/Search.aspx");
        }
    }

    /// <summary>
    /// Puts each text field into its label after HtmlEncode. Start and completion dates go through
    /// ToString and then Parse to get the short date form. The actual completion date is set only
    /// when it is non-empty. Any failure, such as an unparsable date, clears search and reloads the
    /// quick search page.
    /// </summary>
    private void FillAppInfo(int appID)
    {
        try
        {
            ApplicationCDE app = ApplicationsBL.GetApplicationDataByID(appID);
            lblVAppID.Text = AntiXss.HtmlEncode(app.ApplicationID.ToString());
            lblVAppName.Text = AntiXss.HtmlEncode(app.ApplicationName);
            lblVAppOwner.Text = AntiXss.HtmlEncode(app.ContactAlias);
            lblVOrgName.Text = AntiXss.HtmlEncode(app.OrganizationName);
            lblVVersionNumber.Text = AntiXss.HtmlEncode(app.ApplicationVersion);
            lblVDescription.Text = AntiXss.HtmlEncode(app.Description);
            lblVStartDate.Text = DateTime.Parse(app.StartDate.ToString()).ToShortDateString();
            lblVEstimatedCompDate.Text = DateTime.Parse(app.CompletionDate.ToString()).ToShortDateString();
            if (!string.IsNullOrEmpty(app.ActualCompletedDate))
                lblVActualCompletedDate.Text = DateTime.Parse(app.ActualCompletedDate).ToShortDateString();
            // The grids bind after lblVAppID is set because their data sources' Selecting handlers
            // read the application ID from that label.
            gvProperty.DataBind();
            gridApplicationContact.DataBind();
        }
        catch
        {
            Session["search"] = null;
            Response.Redirect("~/Application/ApplicationDataEntryView.aspx");
        }

    }


    protected void lnkedit_Click(object sender, EventArgs e)
    {
        // For an integer ID, the encoded label text is just its digits, so it can go straight into
        // the query string.
        Response.Redirect("~/Application/ApplicationDataEntry.aspx?action=edit&id=" + lblVAppID.Text);
    }

    protected void lnkCopy_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        // A copy opens the entry page with action=add and the ID of the application being copied.
        Response.Redirect("~/Application/ApplicationDataEntry.aspx?action=add&id=" + lblVAppID.Text);
    }
    protected void obdsContact_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        // Supplies the first query parameter from the shown application ID, so the label must hold
        // an integer before the grid binds.
        e.InputParameters[0] = int.Parse(lblVAppID.Text);
    }

    protected void obdsProperty_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        e.InputParameters[0] = int.Parse(lblVAppID.Text);
    }

    #endregion
}
