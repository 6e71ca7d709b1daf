/*
 * Drives a task risk impact assessment page with three modes chosen by the query string: an Action
 * preview of published or staging questions, an ID view of one application's assessment, or a
 * quick search that leads to one. Categories are bound to rptCategory, whose item-bound handler
 * fills each category's questions and each question's answer dropdown. An application that already
 * has a score instead binds rtpCategory1 to its stored results. BindAppInfo then preselects
 * answers from the saved assessment XML and runs MaxThreshold. Save and Submit both turn the
 * dropdown choices into an AppRisk dataset, write it as XML and pass it to the business layer,
 * with Submit also locking it.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.AceEngineering.SPM;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using System.Security.Principal;

using System.Xml;
using System.IO;
using Microsoft.ACEEngineering.ErrorHandling;
using Microsoft.ACEEngineering.SPM.ErrorHandling;
using Microsoft.ACEEngineering.Utility;
using Microsoft.Security.Application;


public partial class Risk_Default : BasePage
{
    /// <summary>
    /// Scratch holder for the category, its question count and the current question and answer
    /// while UploadResponses builds rows; Question and Answer are overwritten for every question.
    /// </summary>
    public class clsResponse
    {
        public string Category;
        public int ResponseCount;
        public string Question;
        public string Answer;
    }

    /// <summary>
    /// Hides Save and Submit when the highest possible total answer weight exceeds the threshold,
    /// e.g. MaxTotal 120 against MaxThreshold 100. The error panel is shown only while the status
    /// still reads In Progress, so a completed assessment just loses the buttons; a null threshold
    /// leaves the page unchanged.
    /// </summary>
    protected void MaxThreshold()
    {
        ThresholdCDE threshold = EVMETIAAssessmentBL.GetQuestionMaxAnswerWt();
        if (threshold != null)
        {
            if (threshold.MaxTotal > threshold.MaxThreshold)
            {
                btnSubmit.Visible = false;
                btnSave.Visible = false;
                if (lblStatus.Text.Equals("In Progress"))
                {
                    lblError.Text = "The score ranges and answer weights do not match. Please notify your system administrator.";
                    lblStatus.Text = "Error";
                    pnlError.Visible = true;
                }
                return;
            }
        }        
    }
    
    /// <summary>
    /// Binds the completed-assessment repeater to the categories stored for this application; its
    /// item-bound handler then fills each category's questions.
    /// </summary>
    protected void BindCatRepeaters1(int appID)
    {
        rtpCategory1.DataSource = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAssesmentCategories", appID).Tables[0];
        rtpCategory1.DataBind();       
    }
    
    /// <summary>
    /// Action 2 selects the staging category procedure and any other value selects the published
    /// one; binding raises rptCategory_ItemDataBound, which fills questions and answers.
    /// </summary>
    protected void BindCatRepeaters(int action)
    {
        String strProcName = "SPM_spgetCategory";
        if (action == 2)
            strProcName = "APM_spgetStagingCategory";

        rptCategory.DataSource = EVMETIAAssessmentBL.dsLoadDataSet(strProcName).Tables[0];
        rptCategory.DataBind();       
    }
    
    /// <summary>
    /// Lower-cases the DOMAIN\alias login and returns the part after the first backslash; a name
    /// with no backslash makes the indexing throw.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        return (domainAndAlias.Split('\\'))[1];
    }
    /// <summary>
    /// Caches the active user and alias in session for later handlers, which read loginname; an
    /// inactive user is redirected to the no-access page.
    /// </summary>
    private void ValidateUser()
    {
        string userAlias = GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE user = UsersBL.ValidateUser(userAlias);
        if (user.Active)
        {
            Session["user"] = user;
            Session["loginname"] = user.UserAlias;
            return;
        }
        else
        {
            Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
        }
    }
    /// <summary>
    /// Re-runs user validation when no user is cached, or when the cached Time plus
    /// AbsoluteExpiration minutes has passed, e.g. Time 10:00 with 20 expires at 10:20. This runs
    /// on every request, postbacks included, before any mode handling.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null)
        {
            ValidateUser();
        }
        else
        {
            UserCDE userobj = (UserCDE)Session["user"];
            if (userobj.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now)
                ValidateUser();
        }

        int intAction = 0;
        int intAppID = 0;
        bool blHasAppID = int.TryParse(Request.QueryString["ID"], out intAppID);
        bool blHasAction = int.TryParse(Request.QueryString["Action"], out intAction);

        if (!Page.IsPostBack)
        {
            

            // A present Action takes precedence over ID. Action mode is a read-only preview in
            // which sample labels replace application data and Save and Submit are hidden; values
            // other than 1 or 2 send the user back to the workflow page.
            if (blHasAction)
            {
                if (intAction == 1)            // Preview as per Task Risk Impact Assesment
                    lblStatus.Text = "Preview Published Task Risk Impact Assessment";
                else if (intAction == 2)
                    lblStatus.Text = "Preview Staging Task Risk Impact Assessment";
                else
                    Response.Redirect("~/Workflow/Default.aspx");

                lblAppID.Text = "Sample Application ID";
                lblAppName.Text = "Sample Application Name";
                lblVersion.Text = "Sample Application Version";
                pnlSearch.Visible = false;
                pnlAppAssessment.Visible = true;
                pnlAssessmentNotCompleted.Visible = true;
                
                btnSave.Visible = false;
                btnCancel.ToolTip = "Back to Risk Impact Assessment";
                btnSubmit.Visible = false;
                BindCatRepeaters(intAction);
            }
            else if (blHasAppID)
            {

                try
                {
                    // Kept in the hidden field so that later postbacks, such as saving, repeater
                    // binding and contact checks, know the application.
                    hfAppID.Value = intAppID.ToString();
                    int intScore = EVMETIAAssessmentBL.GetValidateScoreExist(intAppID);
                    pnlSearch.Visible = false;
                    pnlAppAssessment.Visible = true;
                    btnCancel.ToolTip = "Back to View Application Data";

                    // A score of -1 marks an assessment that is not yet completed and stays
                    // editable; any other value shows the stored results read-only.
                    if (intScore == -1)
                    {
                        btnSave.Visible = true;
                        btnSubmit.Visible = true;
                        lblStatus.Text = "In Progress";
                        // May hide Save and Submit again when contact restriction is on and the
                        // user is not a contact of this application.
                        ValidateUserContact(intAppID, Session["loginname"].ToString());

                        pnlAssessmentNotCompleted.Visible = true;
                        pnlAssessmentCompleted.Visible = false;

                        BindCatRepeaters(0);
                    }
                    else
                    {
                        btnSave.Visible = false;
                        btnSubmit.Visible = false;
                        lblStatus.Text = "<font color='green'>Completed</font>";
                        pnlAssessmentCompleted.Visible = true;
                        pnlAssessmentNotCompleted.Visible = false;

                        BindCatRepeaters1(intAppID);
                    }
                    // Runs after the repeaters are bound because it preselects answers in the
                    // dropdowns they created.
                    BindAppInfo(intAppID);


                }
                catch
                {
                    // Any failure while loading the application, such as an unknown ID, sends the
                    // user back to the workflow page.
                    Response.Redirect("~/Workflow/Default.aspx");

                }

            }
            else
            {
                btnCancel.ToolTip = "Back to Task Risk Impact Assessment - Application Quick Search";
            }
        }
    }
    protected void CancelClick(object source, EventArgs e)
    {
        // Query string keys are matched without regard to case, so this test and the parse of ID
        // read the same value; a non-numeric id makes the parse throw.
        if (Request.QueryString["id"] != null)
        {
            int appID = int.Parse(Request.QueryString["ID"]);
            Response.Redirect("~/Application/ApplicationDataEntryView.aspx?id=" + appID);
        }
        else if (Request.QueryString["action"] != null)
        {
            Response.Redirect("~/Admin/Risk/Categories.aspx");
        }
        else
        {
            // With neither ID nor Action, the page returns to its search panel and clears the
            // stored search.
            Session["search"] = null;
            pnlAppAssessment.Visible = false;
            pnlSearch.Visible = true;
        }
    }

    /// <summary>
    /// Submit locks the responses, while Save stores them and keeps them editable.
    /// </summary>
    protected void SubmitClick(object source, EventArgs e)
    {
        UploadResponses(true);
    }

    protected void SaveClick(object source, EventArgs e)
    {
        UploadResponses(false);
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            // Search type 1 searches by numeric ID; any other value searches by name text.
            int intSearchType = int.Parse(rdsearchType.SelectedValue);
            int intID;
            bool blInt = int.TryParse(txtSearch.Text, out intID);
            if (intSearchType == 1)
            {
                try
                {
                    // A non-numeric ID raises an exception whose message is an APMError code, so
                    // it takes the shared error path below rather than the generic error page.
                    if (blInt)
                        Search(string.Empty, intID);
                    else
                        throw new Exception("APMError021");

                }
                catch (Exception ex)
                {
                     // The first eight characters decide the path. Messages starting with APMError
                     // stay on this page after CommonProcess.APMErrorHandling, while other errors
                     // on remote requests are cleared and transferred to the generic error page.
                     String StrMsg = ex.Message.Substring(0, 8);
                     CommonProcess.APMErrorHandling(ex, Request.IsLocal, this.Page, Session, Request);
                            
                     if (!Request.IsLocal && StrMsg != "APMError")
                     {
                         Server.ClearError();
                         Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                     }
                }
            }
            else
            {
                Search(txtSearch.Text, 0);
            }
        }
        else
        {
            // The doubled backslash puts a literal backslash-n sequence in the message text.
            String strMessage = "Please correct the following:\\n- Required Field: Application Name/ID";
            Page thisPage = this.Page;
            CommonProcess.CreateMessageAlert(ref thisPage, strMessage, "errorkey" );
        }
        
    }

    /// <summary>
    /// Only one criterion is used: callers pass an empty name with an ID, or a name with id 0.
    /// Every element of the returned ArrayList must be a ListItem, because the loop casts each one.
    /// </summary>
    protected void Search(string name, int id)
    {
        
        try
        {
            ArrayList AppData = ApplicationsBL.GetSearchApplicationData(name,id);
            // Cleared first so that repeated searches do not pile up results.
            lstApplicationNames.Items.Clear();
            foreach (ListItem appNames in AppData)
            {

                lstApplicationNames.Items.Add(appNames);
            }
            lstApplicationNames.Visible = true;
            lblResult.Visible = true;
            btnGo.Visible = true;
        }
        catch (Exception ex)
        {
            
            String StrMsg =  ex.Message.Substring(0,8);
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, this.Page, Session, Request);
            if (!Request.IsLocal && StrMsg != "APMError")
            {
                Server.ClearError();
                Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
            }

            // On failure the results list and the Go button are hidden, so no earlier result can
            // still be chosen.
            btnGo.Visible = false;
            lstApplicationNames.Visible = false;
            lblResult.Visible = false;
        }

    }

    /// <summary>
    /// Shows the HTML-encoded application details. When saved assessment XML exists, it selects in
    /// each ddlAnswers the first option whose GUID appears as an AnswerID under AppRisk/Responses,
    /// which is the shape UploadResponses writes.
    /// </summary>
    protected void BindAppInfo(int intAppID)
    {
        
        
            ApplicationCDE objAppCde = EVMETIAAssessmentBL.GetApplicationInfoByAppID(intAppID);
            lblAppID.Text = AntiXss.HtmlEncode(objAppCde.ApplicationID.ToString());
            lblAppName.Text = AntiXss.HtmlEncode(objAppCde.ApplicationName);
            lblVersion.Text = AntiXss.HtmlEncode(objAppCde.ApplicationVersion);
            String assessmentData = objAppCde.AssessmentData;

            // Only rptCategory dropdowns are preselected; on the first load of a completed
            // assessment that repeater is not bound, so the loop finds no items.
            if (assessmentData != string.Empty)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(assessmentData);

                foreach (RepeaterItem catItem in rptCategory.Items)
                {
                    Repeater rptQuestions = ((Repeater)catItem.FindControl("rptQuestions"));
                    foreach (RepeaterItem questItem in rptQuestions.Items)
                    {
                        DropDownList ddl = (DropDownList)questItem.FindControl("ddlAnswers");
                        foreach (ListItem li in ddl.Items)
                        {
                            if (li.Value != string.Empty)
                            {
                                // Empty values are skipped; any other option value must parse as a
                                // GUID or the constructor throws.
                                Guid guid = new Guid(li.Value);

                                XmlNode root = doc.DocumentElement;
                                // A Guid formats as lowercase hyphenated text, so a match needs
                                // the XML to hold AnswerID in that same form.
                                XmlNode targetNode = root.SelectSingleNode("//AppRisk/Responses/AnswerID[.  ='" + guid + "']");
                                if (targetNode != null)
                                {
                                    ddl.SelectedValue = guid.ToString();
                                    break;

                                }
                            
                            }
                        }
                        
                    }

                }

            }
            // Checked last so the threshold error can replace the status set by the caller.
            MaxThreshold();



        
    }


/// <summary>
/// Loads the application's stored question rows, then walks every rtpCategory1 item on each call.
/// It filters the rows by category name and numbers the questions from 1 within each category.
/// </summary>
protected void rptCategory1_ItemDataBound(object source, RepeaterItemEventArgs e)
    {

        int intAppID = int.Parse(hfAppID.Value);
        DataView dvQuestions = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAssesmentQuestions",intAppID).Tables[0].DefaultView;
        DataView dvAnswer = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAssesmentQuestions",intAppID).Tables[0].DefaultView;

        foreach (RepeaterItem catItem in rtpCategory1.Items)
        {
            Label lblCatName = ((Label)catItem.FindControl("lblCatName"));
            // Doubling single quotes keeps names that contain apostrophes valid in the RowFilter
            // expression.
            dvQuestions.RowFilter = "Category='" + lblCatName.Text.ToUpper().Replace("'", "''") + "'";

            Repeater rptQuestions1 = ((Repeater)catItem.FindControl("rptQuestions1"));
            rptQuestions1.DataSource = dvQuestions;
            rptQuestions1.DataBind();

            int intSeqOrder = 1;

            foreach (RepeaterItem questItem in rptQuestions1.Items)
            {
                Label lblSeqOrder1 = ((Label)questItem.FindControl("lblSeqOrder1"));
                lblSeqOrder1.Text = intSeqOrder.ToString();

                Label lblQuestText1 = ((Label)questItem.FindControl("lblQuestText1"));
                dvAnswer.RowFilter = "Question='" + lblQuestText1.Text.ToUpper().Replace("'", "''") + "'";

                Label lblAnswer1 = ((Label)questItem.FindControl("lblAnswer1"));
                string Qustion_text = dvAnswer.ToString();

                intSeqOrder = intSeqOrder + 1;
            }
        }
    }



    /// <summary>
    /// Chooses the published or staging question and answer procedures from the Action parameter
    /// and loads each once. For each category it filters questions by txtCatID, and for each
    /// question it fills ddlAnswers with the answers filtered by txtQuestID.
    /// </summary>
    protected void rptCategory_ItemDataBound(object source, RepeaterItemEventArgs e)
    {

        int intAction = 0;
        bool blHasAction = int.TryParse(Request.QueryString["Action"], out intAction);

        string strQuestionsProc = "SPM_spgetQuestions";
        string strAnswersProc = "SPM_spgetAnswers";

        if (intAction == 2)
        {
            strQuestionsProc = "APM_spgetStagingQuestions";
            strAnswersProc = "APM_spgetStagingAnswers";
        }
        DataView vwQuestion = EVMETIAAssessmentBL.dsLoadDataSet(strQuestionsProc).Tables[0].DefaultView;
        DataView vwAnswer = EVMETIAAssessmentBL.dsLoadDataSet(strAnswersProc).Tables[0].DefaultView;

        foreach (RepeaterItem catItem in rptCategory.Items)
        {

            TextBox txtCatID = ((TextBox)catItem.FindControl("txtCatID"));
            vwQuestion.RowFilter = "QuestionCategoryID='" + txtCatID.Text.ToUpper() + "'";

            Repeater rptQuestions = ((Repeater)catItem.FindControl("rptQuestions"));
            rptQuestions.DataSource = vwQuestion;
            rptQuestions.DataBind();

             // Numbering restarts at 1 in each category; UploadResponses later parses these labels
             // as indexes into its per-category row array.
             int intSeqOrder = 1;
            
            foreach (RepeaterItem questItem in rptQuestions.Items)
            {
                Label lblSeqOrder = ((Label)questItem.FindControl("lblSeqOrder"));
                lblSeqOrder.Text = intSeqOrder.ToString(); 

                TextBox txtQuestID = ((TextBox)questItem.FindControl("txtQuestID"));
                vwAnswer.RowFilter = "QuestionID='" + txtQuestID.Text.ToUpper() + "'";

                DropDownList ddl = (DropDownList)questItem.FindControl("ddlAnswers");
                // The answer values bound here are the GUIDs that BindAppInfo matches and
                // UploadResponses stores as AnswerID.
                ddl.DataSource = vwAnswer;
                ddl.DataBind();

                intSeqOrder = intSeqOrder + 1;
            }

            
        }
    }
    /// <summary>
    /// Builds an AppRisk dataset with one AppInfo row and one Responses row per question, writes it
    /// as XML without a schema and passes it to AddResponses. When isLocked is true, the page
    /// switches to completed mode afterwards.
    /// </summary>
    private void UploadResponses(bool isLocked)
    {
        try
        {
            int intAppID = int.Parse(hfAppID.Value);


            // The dataset and table names become the XML element names, which gives
            // AppRisk/Responses/AnswerID, the path BindAppInfo searches.
            DataSet objDS = new DataSet("AppRisk");
            
            //Add app info
            DataTable dtAppInfo = new DataTable("AppInfo");

            DataColumn[] colAppInfo = new DataColumn[3];
            colAppInfo[0] = new DataColumn("AppID", Type.GetType("System.Int32"));
            dtAppInfo.Columns.Add(colAppInfo[0]);

            colAppInfo[1] = new DataColumn("CreatedBy", Type.GetType("System.String"));
            dtAppInfo.Columns.Add(colAppInfo[1]);

            colAppInfo[2] = new DataColumn("CreatedDate", Type.GetType("System.DateTime"));
            dtAppInfo.Columns.Add(colAppInfo[2]);

            DataRow aiRow = dtAppInfo.NewRow();
            aiRow["AppID"] = intAppID;
            // Needs the alias cached by ValidateUser; the same value is passed to AddResponses.
            aiRow["CreatedBy"] = Session["loginname"].ToString(); 
            aiRow["CreatedDate"] = DateTime.Now;
            dtAppInfo.Rows.Add(aiRow);
            objDS.Tables.Add(dtAppInfo);

            //Add response data
            DataTable dtResp = new DataTable("Responses");
            DataColumn[] colResp = new DataColumn[6];

            colResp[0] = new DataColumn("Category", Type.GetType("System.String"));
            dtResp.Columns.Add(colResp[0]);

            colResp[1] = new DataColumn("SortOrder", Type.GetType("System.Int32"));
            dtResp.Columns.Add(colResp[1]);

            colResp[2] = new DataColumn("Question", Type.GetType("System.String"));
            dtResp.Columns.Add(colResp[2]);

            colResp[3] = new DataColumn("Answer", Type.GetType("System.String"));
            dtResp.Columns.Add(colResp[3]);

            colResp[4] = new DataColumn("RCount", Type.GetType("System.Int32"));
            dtResp.Columns.Add(colResp[4]);

            colResp[5] = new DataColumn("AnswerID", Type.GetType("System.String"));
            dtResp.Columns.Add(colResp[5]);

            objDS.Tables.Add(dtResp);


            string strAnswerID = null;

            //Load structures to enumerate answers
            int newRowCount = 0;
            foreach (RepeaterItem catItem in rptCategory.Items)
            {
                TextBox txtCatName = ((TextBox)catItem.FindControl("txtCatName"));
                string catVal = txtCatName.Text;

                clsResponse clsRx = new clsResponse();
                clsRx.Category = txtCatName.Text;

                Repeater rptQuestions = ((Repeater)catItem.FindControl("rptQuestions"));
                clsRx.ResponseCount = rptQuestions.Items.Count;
                // Sized one larger than the question count because rows are indexed by sort order
                // starting at 1: three questions give an array of four, with slots 1 to 3 used.
                newRowCount = rptQuestions.Items.Count + 1;

                DataRow[] drRespTable = new DataRow[newRowCount];

                foreach (RepeaterItem questItem in rptQuestions.Items)
                {
                    TextBox txtQuestionTxt = ((TextBox)questItem.FindControl("txtQuestionTxt"));
                    string strQuestionText = txtQuestionTxt.Text;
                    clsRx.Question = strQuestionText;

                    Label lblSeqOrder = ((Label)questItem.FindControl("lblSeqOrder"));
                    // Reads the number written by rptCategory_ItemDataBound, so the repeaters must
                    // have been bound with numbering before this runs.
                    int intSortOrder = int.Parse(lblSeqOrder.Text);


                    DropDownList ddl = (DropDownList)questItem.FindControl("ddlAnswers");
                    // With no explicit choice, a DropDownList reports its first option; a dropdown
                    // with no options leaves SelectedItem null.
                    string strAnswerDesc = ddl.SelectedItem.Text;
                    clsRx.Answer = strAnswerDesc;
                        
                    strAnswerID = ddl.SelectedValue;

                    /*Assing values to the dataset*/

                    drRespTable[intSortOrder] = dtResp.NewRow();

                    drRespTable[intSortOrder]["Category"] = clsRx.Category;
                    drRespTable[intSortOrder]["SortOrder"] = intSortOrder;
                    drRespTable[intSortOrder]["Question"] = strQuestionText;
                    drRespTable[intSortOrder]["Answer"] = strAnswerDesc;                    
                    drRespTable[intSortOrder]["AnswerID"] = strAnswerID;
                    // RCount repeats the category's question count on every row of that category.
                    drRespTable[intSortOrder]["RCount"] = clsRx.ResponseCount;
                   

                    dtResp.Rows.Add(drRespTable[intSortOrder]);


                }


            }


            // A new identifier is made on every call, so each save or submit is passed as its own
            // response set.
            Guid responseGUID = Guid.NewGuid();
            MemoryStream xmlStream = new MemoryStream();
            objDS.WriteXml(xmlStream, XmlWriteMode.IgnoreSchema);
            // Rewound so that AddResponses reads the XML from the start.
            xmlStream.Position = 0;

 
            EVMETIAAssessmentBL.AddResponses(responseGUID, xmlStream, intAppID, isLocked,Session["loginname"].ToString());

            
                Page thisForm = this.Page;

                if (isLocked)
                    CommonProcess.CreateMessageAlert(ref thisForm, "The answers were successfully submitted to the system.", "errorkey");
                else
                    CommonProcess.CreateMessageAlert(ref thisForm, "The answers were successfully saved into the system.", "errorkey");

                if (isLocked)
                {
                    btnSave.Visible = false;
                    btnSubmit.Visible = false;
                    lblStatus.Text = "<font color='green'>Completed</font>";
                    pnlAssessmentCompleted.Visible = true;
                    pnlAssessmentNotCompleted.Visible = false;
                    // Clearing the source and binding rtpCategory1 switches the view to the stored
                    // results that were just submitted.
                    rptCategory.DataSource = null;
                    BindCatRepeaters1(intAppID);
                }

        }
        catch (Exception ex)
        {

            // Uses the same APMError prefix rule as the search handlers; here the transfer path is
            // app-relative with ~.
            String StrMsg = ex.Message.Substring(0, 8);

            Page thisForm = this.Page;
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, thisForm, Session, Request);
            
            
            if (!Request.IsLocal && StrMsg != "APMError")
            {
                Server.ClearError();
                Server.Transfer("~/Errors/GenericErrorPage.htm");
            }

        }

    }

    /// <summary>
    /// When RestictUpdatesToContacts is TRUE in any letter case, it shows a permissions error and
    /// hides Save and Submit if the business layer counts zero contact matches. It reads the
    /// application from hfAppID and the login from session, so both callers set hfAppID first.
    /// </summary>
    private void ValidateUserContact(int intAppid, string strUserAlias)
    {
       
        if (ConfigurationManager.AppSettings["RestictUpdatesToContacts"].ToUpper() == "TRUE")
        {
            int intappID = int.Parse(hfAppID.Value);

            int intContactCount = EVMETIAAssessmentBL.RestictUpdatesToContacts(intappID, Session["loginname"].ToString());
            if (intContactCount == 0)
            {
                btnSave.Visible = false;
                btnSubmit.Visible = false;
                pnlError.Visible = true;
                lblStatus.Text = "Error";
                lblError.Text = "Insufficient Permissions to Update";
            }
        }
    }
    /// <summary>
    /// Repeats the ID-mode setup of Page_Load for the chosen list entry and also hides any earlier
    /// error panel; unlike Page_Load, failures here are not caught.
    /// </summary>
    protected void btnGo_Click(object sender, EventArgs e)
    {
        // A SelectedIndex of -1 means no entry is chosen, which only raises an alert.
        if (lstApplicationNames.SelectedIndex != -1)
        {
            int intAppID = int.Parse(lstApplicationNames.SelectedValue);
            hfAppID.Value = intAppID.ToString();
            int intScore = EVMETIAAssessmentBL.GetValidateScoreExist(intAppID);
            pnlSearch.Visible = false;
            pnlError.Visible = false;
            pnlAppAssessment.Visible = true;

            if (intScore == -1)
            {
                btnSave.Visible = true;
                btnSubmit.Visible = true;
                lblStatus.Text = "In Progress";
                ValidateUserContact(intAppID, Session["loginname"].ToString());

                pnlAssessmentNotCompleted.Visible = true;
                pnlAssessmentCompleted.Visible = false;

                BindCatRepeaters(0);
            }
            else
            {
                btnSave.Visible = false;
                btnSubmit.Visible = false;
                lblStatus.Text = "<font color='green'>Completed</font>";
                pnlAssessmentCompleted.Visible = true;
                pnlAssessmentNotCompleted.Visible = false;

                BindCatRepeaters1(intAppID);
            }
            BindAppInfo(intAppID);

        }
        else
        {

            Page thisForm = this.Page;
            CommonProcess.CreateMessageAlert(ref thisForm, "No application was selected.", "errorkey" );
        }
    }
}
