/*
 * Lets a user find an application and record completion dates for its life-cycle tasks. A numeric
 * ID in the query string opens the task view directly; otherwise the user searches by ID or name,
 * picks a result, and btnGo shows it. BindAppInfo fills the header labels and the overall status,
 * and it hides Submit when updates are limited to contacts and the user is not one. BindRepeaters
 * binds the life cycles, and their item-bound handler loads each cycle's tasks into a nested
 * repeater. On submit, UpdateDates gathers the valid completed dates from the nested repeaters
 * into XML, saves them, and the page is rebound; hfAppID carries the application ID between
 * postbacks.
 */
using System;
using System.IO;
using System.Data;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Microsoft.Security.Application;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;


/// <summary>
/// Needs read-write session state for the cached user and the login name, which the permission
/// checks and the save both use.
/// </summary>
public class Workflow_Tasks : Microsoft.ACEEngineering.ErrorHandling.BasePage, System.Web.SessionState.IRequiresSessionState
{
    protected RadioButtonList rdsearchType;
    protected TextBox txtSearch;
    protected Button btnSearch;
    protected RequiredFieldValidator reqAppName;
    protected RegularExpressionValidator reguAppName;
    protected ValidationSummary commonValidation;
    protected Label lblResult;
    protected ListBox lstApplicationNames;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected Button btnGo;
    protected ValidationSummary ValidationSummary1;
    protected Panel pnlSearch;
    protected Label lblAppIDText;
    protected Label lblAppID;
    protected HiddenField hfAppID;
    protected Label lblAppInfoText;
    protected Label lblAppName;
    protected Label lblVersionText;
    protected Label lblVersion;
    protected Label lblStatusText;
    protected Label lblStatus;
    protected Label lblErrorText;
    protected Label lblError;
    protected Panel pnlError;
    protected Repeater rptLifeCycle;
    protected Panel pnlLifeCycle;
    protected Button btnSubmit;
    protected Button btnCancel;
    protected ValidationSummary vsOrganization;
    protected Panel pnlButtons;
    protected Panel Panel1;
    protected Panel pnlAppTask;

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
    /// The cached user is revalidated when it is missing or older than AbsoluteExpiration minutes.
    /// There is no admin check here; update rights are checked per application instead.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        if (Session["user"] == null) ValidateUser();
        else
        {
            UserCDE uCDE = (UserCDE)Session["user"];
            if (uCDE.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now) ValidateUser();
        }

        if (!IsPostBack)
        {


            int intAppId = 0;
            // TryParse yields false for a missing or non-numeric ID, so for example ?ID=abc leads
            // to the search panel.
            bool blInt = int.TryParse(Request.QueryString["ID"], out intAppId);

            if (blInt)
            {
                // Any failure while binding the given ID sends the user back to this page without
                // a query string, which shows the search panel.
                try
                {
                    hfAppID.Value = intAppId.ToString();
                    pnlSearch.Visible = false;
                    pnlAppTask.Visible = true;
                    btnCancel.ToolTip = "Back to View Application Data";
                    BindAppInfo(intAppId);
                    BindRepeaters(intAppId);
                }
                catch 
                { 
                    Response.Redirect("~/Workflow/Tasks.aspx");
                    
                }

               
            }
            else
            {
                btnCancel.ToolTip = "Back to Update Task Status - Application Quick Search";
            }
        }

    }
    /// <summary>
    /// Lowercases a DOMAIN\alias name and returns the part after the first backslash. With no
    /// backslash, reading index 1 throws.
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
    /// Caches an active user and its alias in Session. An inactive user is redirected to the
    /// no-access page, which ends the request.
    /// </summary>
    private void ValidateUser()
    {
        string alias = GiveMeAlias(HttpContext.Current.User.Identity.Name);

        UserCDE uCDE;
        uCDE = UsersBL.ValidateUser(alias);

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
    /// Search type 1 means lookup by numeric ID. Any other selection searches by the raw text as a
    /// name, with ID 0. Non-numeric text under type 1 raises APMError021, which the catch reports
    /// without leaving the page.
    /// </summary>
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            int intSearchType = int.Parse(rdsearchType.SelectedValue);
            int intID = 0;
            bool blInt = int.TryParse(txtSearch.Text, out intID);

            if (intSearchType == 1)
            {
                try
                {
                    if (blInt)
                        Search(string.Empty, intID);
                    else
                        throw new Exception("APMError021");
                }
                catch (Exception ex)
                {
                    string strError = ex.Message.Substring(0, 8);
                    System.Web.UI.Page page = this.Page;
                    CommonProcess.APMErrorHandling(ex, Request.IsLocal, page, Session, Request);
                    if (Request.IsLocal == false && strError != "APMError")
                    {

                        Server.ClearError();
                        Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                    }

                }
            }
            else 
                Search(txtSearch.Text, 0);
        }
        else
        {
            // A fixed message is shown whichever validator failed.
            string strMessage = "Please correct the following:\\n- Required Field: Application Name/ID";

             System.Web.UI.Page page = this.Page;
             CommonProcess.CreateMessageAlert(ref page, strMessage, "errorkey");
        }

    }

    /// <summary>
    /// Refills the list from the returned ArrayList, whose elements are cast to ListItem, and then
    /// shows the list, its label and the Go button. On an error that does not transfer away, all
    /// three are hidden.
    /// </summary>
    protected void Search(string name, int id)
    {
        try
        {
            ArrayList apps = ApplicationsBL.GetSearchApplicationData(name, id);
            lstApplicationNames.Items.Clear();
            foreach (ListItem appItem in apps)
            {

                lstApplicationNames.Items.Add(appItem);

            }
            lstApplicationNames.Visible = true;
            lblResult.Visible = true;
            btnGo.Visible = true;
        }
        catch (Exception ex)
        {
            string strError = ex.Message.Substring(0, 8);

            System.Web.UI.Page page = this.Page;
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, page , Session, Request);
            if (Request.IsLocal == false && strError != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }
            btnGo.Visible = false;
            lstApplicationNames.Visible = false;
            lblResult.Visible = false;

        }
    }

    /// <summary>
    /// The selected list value is the application ID. The task panels are shown and the error panel
    /// reset before binding, because BindAppInfo and BindRepeaters may show the error panel again.
    /// </summary>
    protected void btnGo_Click(object sender, EventArgs e)
    {
        if (lstApplicationNames.SelectedIndex != -1)
        {


                int intAppID = int.Parse(lstApplicationNames.SelectedValue);

                pnlSearch.Visible = false;
                pnlAppTask.Visible = true;
                pnlLifeCycle.Visible = true;
                pnlError.Visible = false;
                btnSubmit.Visible = true;

                BindAppInfo(intAppID);
                BindRepeaters(intAppID);

        }
        else
        {
            string strMessage = "No application was selected.";

            System.Web.UI.Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page, strMessage, "errorkey");
        }
    }

    /// <summary>
    /// Status starts as Completed and switches to In Progress if any life-cycle row has status
    /// "red". Example: rows green, red, green give In Progress. The ID, name and version are
    /// HTML-encoded because label text is rendered as markup; the status strings carry their own
    /// font tags.
    /// </summary>
    protected void BindAppInfo(int appID)
    {
        ApplicationCDE app = EVMETIAAssessmentBL.GetApplicationInfoByAppID(appID);

        hfAppID.Value = appID.ToString();

        lblAppID.Text = Microsoft.Security.Application.AntiXss.HtmlEncode(app.ApplicationID.ToString());
        lblAppName.Text = Microsoft.Security.Application.AntiXss.HtmlEncode(app.ApplicationName);
        lblVersion.Text = Microsoft.Security.Application.AntiXss.HtmlEncode(app.Version);

        lblStatus.Text = "<font color='green'>Completed</font>";
        DataSet ds = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppLifeCyclesStatusByAppID", appID);

        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            if (dr["status"].ToString() == "red")
            {
                lblStatus.Text = "<font color='red'>In Progress</font>";
            }
        }

        // Runs last so that a permission failure overwrites the status label with Error.
        ValidateUserContact(appID, Session["loginname"].ToString());

    }

    /// <summary>
    /// Hides Submit and shows the permission error when CanUpdateApplication refuses this
    /// application.
    /// </summary>
    private void ValidateUserContact(int intAppid, string strUserAlias)
    {
        if (!CanUpdateApplication(intAppid))
        {
            btnSubmit.Visible = false;
            pnlError.Visible = true;
            lblStatus.Text = "Error";
            lblError.Text = "Insufficient Permissions to Update";
        }

    }

    /// <summary>
    /// Anyone may update unless the RestictUpdatesToContacts setting equals TRUE in any letter
    /// case. In that case, the count returned for this application and login must be nonzero.
    /// </summary>
    private bool CanUpdateApplication(int intAppid)
    {
        if (ConfigurationManager.AppSettings["RestictUpdatesToContacts"].ToUpper() == "TRUE")
        {
            int intcount = EVMETIAAssessmentBL.RestictUpdatesToContacts(intAppid, Session["loginname"].ToString());
            return intcount != 0;
        }
        return true;
    }

    /// <summary>
    /// An application with no life cycles gets an error in place of an empty repeater, and Submit
    /// is hidden. ValidateAssessmentTaken separates a scored assessment that matched no tasks from
    /// one never submitted.
    /// </summary>
    protected void BindRepeaters(int appID)
    {

        DataTable dt = new DataTable();

        dt = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppLifeCyclesByAppID", appID).Tables[0];

        if (dt.DefaultView.Count != 0)
        {
            rptLifeCycle.DataSource = dt;
            rptLifeCycle.DataBind();
        }
        else
        {
            lblStatus.Text = "Error";
            pnlError.Visible = true;
            btnSubmit.Visible = false;
            pnlLifeCycle.Visible = false;
            if (ValidateAssessmentTaken(appID))
                lblError.Text = "No tasks were assigned for the score range this application generated.";
            else
                lblError.Text = "The responses for this application have not been submitted and no tasks have been generated.";
        }

    }

    /// <summary>
    /// Dates are saved only when the user may update. The app info and repeaters are rebound either
    /// way, so the status and dates show what is now stored.
    /// </summary>
    protected void SubmitClick(Object source, EventArgs e)
    {
        
        if (Page.IsValid)
        {
            int intAppId = int.Parse(hfAppID.Value);
            if (CanUpdateApplication(intAppId))
                UpdateDates();

            BindAppInfo(intAppId);
            BindRepeaters(intAppId);


        }

        else
        {
            StringBuilder strMessage = new StringBuilder("Please correct the following:\\n");

            foreach (IValidator validator in Validators)
            {

                if (!validator.IsValid)
                {
                    strMessage.Append("- " + validator.ErrorMessage + "\\n");
                }

            }
            System.Web.UI.Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page, strMessage.ToString(), "errorkey");

        }


    }

    /// <summary>
    /// Query-string keys match case-insensitively, so this finds the ID value used on load and
    /// returns to that application's view. Otherwise the page resets to the search panel and clears
    /// the stored ID.
    /// </summary>
    protected void CancelClick(Object source, EventArgs e)
    {
 
        if (Request.QueryString["id"] != null)
            Response.Redirect("~/Application/ApplicationDataEntryView.aspx?id=" + hfAppID.Value);
        else
        {
            Session["search"] = null;
            pnlSearch.Visible = true;
            hfAppID.Value = null;
            pnlAppTask.Visible = false;
        }



    }

    /// <summary>
    /// A score of -1 from GetValidateScoreExist means no submitted assessment; any other value
    /// counts as taken.
    /// </summary>
    private bool ValidateAssessmentTaken(int intAppID)
    {
        int TotalPercentage = EVMETIAAssessmentBL.GetValidateScoreExist(intAppID);


        if (TotalPercentage == -1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Loads all tasks for the application once per call and filters them for each life-cycle item
    /// by that item's LifeCycleID text box. It walks rptLifeCycle.Items rather than only e.Item, so
    /// every item present at the time of the call is processed.
    /// </summary>
    protected void rptLifeCycle_ItemDataBound(Object source, RepeaterItemEventArgs e)
    {
        DataView dvAppTasks;

        dvAppTasks = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppTasksByAppID", int.Parse(hfAppID.Value)).Tables[0].DefaultView;

        foreach (RepeaterItem ctlRepeaterItem in rptLifeCycle.Items)
        {

            TextBox txtLifeCycleID =
              (TextBox)ctlRepeaterItem.FindControl("txtLifeCycleID");


            // Quotes in the ID are doubled so the value stays inside the RowFilter string literal;
            // for example, a'b becomes 'a''b'.
            dvAppTasks.RowFilter = "LifeCycleID='" + txtLifeCycleID.Text.Replace("'", "''") + "'";

            if (dvAppTasks.Count == 0)
            {

                Label lblNoTasks =
                (Label)ctlRepeaterItem.FindControl("lblNoTasks");

                lblNoTasks.Text = "No Tasks";
            }
            else
            {
                Repeater rptSubTask = (Repeater)ctlRepeaterItem.FindControl("rptTasks");

                // Binding enumerates the view while this item's filter is set, so changing the
                // filter for the next item leaves these rows unchanged.
                rptSubTask.DataSource = dvAppTasks;

                rptSubTask.DataBind();

                foreach (RepeaterItem ctlRepeaterSubItem in rptSubTask.Items)
                {
                    TextBox txtCompleteDate =
                        (TextBox)ctlRepeaterSubItem.FindControl("txtCompletedDate");

                    // Removes the midnight time part so a date-only value shows without its time.
                    txtCompleteDate.Text = txtCompleteDate.Text.Replace(" 12:00:00 AM", "");

                    PlaceHolder phCompleteDate =
                        (PlaceHolder)ctlRepeaterSubItem.FindControl("phCompletedDate");

                    // Each task gets a calendar icon with the same ID. Each repeater item is a
                    // naming container, which keeps the rendered IDs distinct.
                    Image imgDateSelector = new Image();
                    imgDateSelector.ImageUrl = this.Request.ApplicationPath + "/Images/calendar.png";
                    imgDateSelector.AlternateText = "Select date from calendar.";
                    imgDateSelector.ID = "imgCompleteDate";
                    imgDateSelector.Width = Unit.Pixel(20);
                    imgDateSelector.Height = Unit.Pixel(20);
                    phCompleteDate.Controls.Add(imgDateSelector);


                }

            }



        }

    }

    /// <summary>
    /// Builds one Dates row per task that has a valid completed date and sends the whole set to the
    /// save as XML. Tasks with blank dates are left out of it.
    /// </summary>
    private void UpdateDates()
    {

        try
        {
            DataTable dtDates = new DataTable("Dates");
            DataColumn[] dcol = new DataColumn[4];


            dcol[0] = new DataColumn("ApplicationTaskID", Type.GetType("System.String"));
            dtDates.Columns.Add(dcol[0]);
            dcol[1] = new DataColumn("ModifiedBy", Type.GetType("System.String"));
            dtDates.Columns.Add(dcol[1]);
            dcol[2] = new DataColumn("ModifiedDate", Type.GetType("System.DateTime"));
            dtDates.Columns.Add(dcol[2]);
            dcol[3] = new DataColumn("CompletedDate", Type.GetType("System.DateTime"));
            dcol[3].AllowDBNull = true;
            dtDates.Columns.Add(dcol[3]);

            // When written as XML, the DataSet and table names become the root element name and
            // the per-row element name.
            DataSet ds = new DataSet("SPMApplicationTaskTracking");
            ds.Tables.Add(dtDates);




            foreach (RepeaterItem ctlRepeaterItem in rptLifeCycle.Items)
            {
                // The row array is sized to the task count and indexed by the task's position, so
                // each task gets its own slot. Each row is also added to dtDates as soon as it is
                // made.
                int intCountSubRPTItems = 0;
                int intSubrptCounter = 0;

                Repeater rptTasks =
                    (Repeater)ctlRepeaterItem.FindControl("rptTasks");

                foreach (RepeaterItem ctlRepeaterSubItem in rptTasks.Items)
                {
                    intCountSubRPTItems = rptTasks.Items.Count;
                    TextBox txtTaskID =
                        (TextBox)ctlRepeaterSubItem.FindControl("txtTaskID");

                    string strTask = txtTaskID.Text.ToUpper();

                    TextBox txtCompleteDate =
                        (TextBox)ctlRepeaterSubItem.FindControl("txtCompletedDate");

                    string strCompleteDate = txtCompleteDate.Text;

                    DataRow[] dr = new DataRow[intCountSubRPTItems];

                    if (!string.IsNullOrEmpty(strCompleteDate))
                    {

                        try
                        {

                            bool blResult;
                            DateTime dt;
                            
                            // A date that fails to parse, or falls before the minimum checked
                            // below, jumps to the catch. The catch alerts about it while the loop
                            // goes on with the remaining tasks, so valid dates from the same
                            // submit are still saved.
                            blResult = DateTime.TryParse(strCompleteDate, out dt);
                            if (!blResult)
                                throw new Exception();

                            if (dt < Convert.ToDateTime("1/1/1753"))
                                throw new Exception();


                            dr[intSubrptCounter] = dtDates.NewRow();
                            dr[intSubrptCounter]["ApplicationTaskID"] = strTask;
                            dr[intSubrptCounter]["ModifiedBy"] = Session["loginname"].ToString();
                            // ModifiedDate gets today's date as a short-date string, and
                            // CompletedDate gets the raw text. The DateTime columns convert both
                            // strings.
                            dr[intSubrptCounter]["ModifiedDate"] = DateTime.Now.Date.ToShortDateString();
                            dr[intSubrptCounter]["CompletedDate"] = strCompleteDate;
                            dtDates.Rows.Add(dr[intSubrptCounter]);

                        }

                        catch 
                        {
                            string strMessage = "Please correct the following:\\n- Invalid Input: Completed Date";

                            System.Web.UI.Page page = this.Page;
                            CommonProcess.CreateMessageAlert(ref page, strMessage, "errorkey");
                        }
                    }
                    intSubrptCounter++;

                }
            }


            MemoryStream DataStream = new MemoryStream();
            ds.WriteXml(DataStream, XmlWriteMode.IgnoreSchema);
            DataStream.Position = 0;
            StreamReader sr = new StreamReader(DataStream);
            // The replace below removes only midnight times with offsets from -00 to -09. For
            // example, T00:00:00-08:00 disappears and leaves just the date, while other offsets
            // stay in the XML.
            string xmlData = sr.ReadToEnd();

            // Replaces the time zone in the xml file
            xmlData = Regex.Replace(xmlData, "T00:00:00-0[0-9]:00", "");

            // The save is keyed by hfAppID and the current login. The success alert is raised even
            // when some dates were rejected above.
            EVMETIAAssessmentBL.UpdateApplicationTaskDates(xmlData, int.Parse(hfAppID.Value), Session["loginname"].ToString());

            System.Web.UI.Page page1 = this.Page;
            CommonProcess.CreateMessageAlert(ref page1, "The dates were successfully saved into the system.", "errorkey");

        }
        catch (Exception ex)
        {
            // The failure is shown (local or APMError) or logged, as in the other handlers; other
            // errors on a non-local request go to the generic error page.
            System.Web.UI.Page errorPage = this.Page;
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, errorPage, Session, Request);
            if (!Request.IsLocal && !ex.Message.StartsWith("APMError"))
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }
            // After the exception has been handled, any failing validators are also listed in an
            // alert.
            StringBuilder strMessage = new StringBuilder("Please correct the following:\\n");

            foreach (IValidator validator in Validators)
            {

                if (!validator.IsValid)
                {
                    strMessage.Append("- " + validator.ErrorMessage + "\\n");
                }

            }

            System.Web.UI.Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page, strMessage.ToString(), "errorkey");

        }
    }
    /// <summary>
    /// Returns the "completed" or "pending" app setting depending on whether the date text is blank
    /// after trimming; for example, "  " yields pending.
    /// </summary>
    public string ReturnColorStatus(string completedate)
    {
        if (completedate.Trim().Length != 0)
            return ConfigurationManager.AppSettings["completed"].ToString();
        else
            return ConfigurationManager.AppSettings["pending"].ToString();
    }

}
