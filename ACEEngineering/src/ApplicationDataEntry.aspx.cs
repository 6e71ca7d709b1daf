/*
 * Code-behind for a Web Forms page that adds, copies and edits application records, together with
 * their contacts and selected attributes. Page_Load checks the session user against an expiry
 * setting and restores the active tab from ViewState["view"] ("new" or "edit"). On first load it
 * fills the lists and picks add, copy (add with an ID) or edit mode from the query string. The
 * contact list lives in ViewState["contactlist"], where the grid handlers and btnAdd_Click change
 * it. Submit and update turn it into XML through ParseContactsXML and pass it to ApplicationsBL
 * with a comma-joined string of the selected attribute values. Errors whose message starts with
 * "APMError" stay on the page; other errors can send the request to a generic error page.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Web.UI;
using System.Data;
using System.IO;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.ACEEngineering.SPM.ErrorHandling;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.Security.Application;
using System.Web.Security;
using System.Configuration;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;



public partial class ApplicationDataEntry : Microsoft.ACEEngineering.ErrorHandling.BasePage, IRequiresSessionState
{
    /// <summary>
    /// Runs on every request. The session user is loaded again when it is missing or when its Time
    /// plus AbsoluteExpiration minutes has passed. For example, with Time 10:00 and a setting of
    /// 30, any request at 10:30 or later calls ValidateUser. The tab styling is then reapplied from
    /// ViewState, and the mode defaults to "new" on the first visit.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["user"] == null)
            ValidateUser();
        else
        {
            UserCDE user = (UserCDE)Session["user"];
            if (user.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= System.DateTime.Now)
                ValidateUser();
        }

        if (ViewState["view"] != null)
        {

            SetTabActive(ViewState["view"].ToString());
        }
        else
        {
            ViewState["view"] = "new";
            SetTabActive(ViewState["view"].ToString());
        }


        // btnSubmit_Click sets this flag just before it redirects back here. Clearing it before
        // the alert is built makes the success message appear once only.
        if (Session["finishAdd"] != null)
        {
            Session["finishAdd"] = null;
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, "Application added sucessfully", "errorkey");
        }


        int id = 0;
        // If ID is missing or not an integer, idIsValid is false and id is 0. The add and edit
        // branches then skip loading existing data.
        bool idIsValid = int.TryParse(Request.QueryString["ID"], out id);
        string action = Request.QueryString["action"];

        // The lists are filled before FillAppInfo and FillEditData run, because those methods
        // select items in ddlOrgName and lstAttribute, and the btnAdd enabling reads the item
        // count of ddlInsertContactType.
        if (!this.Page.IsPostBack)
        {
            LoadOrganizationDDL();
            LoadContactTypeDDL();
            LoadPropertyDDL();
            LoadPropertyListBox();

            // With action=add and a valid ID, the page copies an application:
            // SetAddApplicationActive clears the form, then FillAppInfo(id, true) refills it from
            // the source record. Without an ID this is a plain add.
            if (action == "add")
            {
                SetNew();
                SetAddApplicationActive();
                if (idIsValid)
                {
                    txtApplicationID.Text = id.ToString();
                    FillAppInfo(id, true);
                }
            }
            else if (action == "edit")
            {
                // Edit mode with a valid ID opens the editor straight away; without one it shows
                // the search panel so the user can find the application to edit.
                SetEdit();
                if (idIsValid) FillEditData(id);
                else SetEditApplicationActive();
            }
            else
            {
                SetNew();
                SetAddApplicationActive();
            }
        }
    }

    /// <summary>
    /// Lowercases the identity name and returns the piece after the first backslash. For example,
    /// "DOMAIN\JSmith" gives "jsmith". A name with no backslash leaves Split with one element, so
    /// parts[1] throws IndexOutOfRangeException.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] backslash = { '\\' };
        string[] parts = new string[2];
        parts = domainAndAlias.Split(backslash);
        return parts[1];
    }

    /// <summary>
    /// Looks up the caller's alias through UsersBL. An active user is stored in the session, and
    /// most handlers later read Session["loginname"]. An inactive user is redirected to
    /// NoAccess.htm, which ends the response.
    /// </summary>
    private void ValidateUser()
    {
        string alias;
        alias = GiveMeAlias(System.Web.HttpContext.Current.User.Identity.Name);
        UserCDE user;
        user = UsersBL.ValidateUser(alias);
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

    /// <summary>
    /// When RestictUpdatesToContacts is anything other than "TRUE" (compared case-insensitively),
    /// every user may update. Otherwise the business layer's result for this application and login
    /// decides, and zero means the user is refused. A missing setting makes ToString throw.
    /// </summary>
    private bool CanUpdateApplication(int intAppid)
    {
        if (ConfigurationManager.AppSettings["RestictUpdatesToContacts"].ToString().ToUpper() != "TRUE")
            return true;
        return EVMETIAAssessmentBL.RestictUpdatesToContacts(intAppid, Session["loginname"].ToString()) != 0;
    }

    /// <summary>
    /// Shows the form as read-only or editable, using the same contact check as
    /// CanUpdateApplication. When the setting is off nothing changes, so the controls keep the
    /// state they already had.
    /// </summary>
    private void ValidateUserContact(int intAppid, string strUserAlias)
    {

        if (ConfigurationManager.AppSettings["RestictUpdatesToContacts"].ToString().ToUpper() == "TRUE")
        {
            int isContact;
            isContact = EVMETIAAssessmentBL.RestictUpdatesToContacts(intAppid, Session["loginname"].ToString());

            // A zero result means the user is not a contact of this application: the metadata
            // panel and contact inputs are disabled, and grid column 0 is hidden.
            // gridAppContact_RowDataBound looks for the row command links in column 0.
            if (isContact == 0)
            {
                pnlError.Visible = true;
                btnUpdate.Visible = false;
                btnReset.Text = "Cancel";
                btnAdd.Enabled = false;
                pnlAppMetaData.Enabled = false;
                btnFindUser.Enabled = false;
                gridApplicationContact.Columns[0].Visible = false;
            }
            else
            {
                pnlError.Visible = false;
                btnUpdate.Visible = true;
                btnReset.Text = "Cancel";
                btnAdd.Enabled = true;
                pnlAppMetaData.Enabled = true;
                btnFindUser.Enabled = true;
                gridApplicationContact.Columns[0].Visible = true;
            }
        }
    }

    /// <summary>
    /// Validates the "app" and "edit" groups explicitly before IsValid is read. It builds the
    /// record from the form, takes the ID from txtAppID, checks the contact restriction and then
    /// writes. Attribute values and contact XML go to ApplicationsBL.UpdateApplication. Failures in
    /// ParseContactsXML, such as inactive contacts, land in the catch below.
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        Validate("app");
        Validate("edit");
        if (this.Page.IsValid)
        {
            Page workpage;
            try
            {
                ApplicationCDE app = LoadAppDatafromForm();
                app.ModifiedBy = Session["loginname"].ToString();
                app.ApplicationID = int.Parse(txtAppID.Text);
                // A refused user gets the read-only layout, and the handler returns before
                // anything is written.
                if (!CanUpdateApplication(app.ApplicationID))
                {
                    ValidateUserContact(app.ApplicationID, Session["loginname"].ToString());
                    return;
                }
                string attributeID = ExtractAttributeGuids();
                string contactXML = ParseContactsXML();

                ApplicationsBL.UpdateApplication(app, attributeID, ParseContactsXML());

                // No ID in the query string means the user reached the editor through the search
                // panel, so the page resets to a fresh search. With an ID, Session["appUpd"] is
                // set and the user goes back to the view page for that ID.
                if (Request.QueryString["ID"] == null)
                {
                    workpage = this.Page;
                    CommonProcess.CreateMessageAlert(ref workpage, "Application updated sucessfully", "errorkey");
                    pnlApplication.Visible = false;
                    pnlSearch.Visible = true;
                    lstApplicationNames.Visible = false;
                    lblResult.Visible = false;
                    btnGo.Visible = false;
                    txtSearch.Text = null;
                    rdsearchType.SelectedValue = "0";
                }
                else
                {
                    Session["appUpd"] = "true";
                    int id = int.Parse(Request.QueryString["id"]);
                    // The redirect does not end the request, so no ThreadAbortException reaches
                    // the catch block below.
                    Response.Redirect("~/Application/ApplicationDataEntryView.aspx?ID=" + id, false);
                }
            }
            catch (Exception ex)
            {
                // The first eight characters are compared with "APMError", which is also eight
                // characters long. For example, "APMError031" keeps the user on the page after
                // APMErrorHandling. Any other message on a non-local request clears the error and
                // transfers to the generic error page.
                string errorCode = ex.Message.Substring(0,8);
                workpage = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, workpage, Session, Request);
                if (!Request.IsLocal && errorCode != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                }
            }

        }
        else
        {
            // Gathers the message of each failing validator into one alert text. The separators
            // are written as a backslash followed by n, not as a newline character.
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
        }
    }


    /// <summary>
    /// Opens the application picked in the search result list. Its value is parsed as the integer
    /// ID. When validation fails, the update button is hidden.
    /// </summary>
    protected void btnGo_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {
            int appid = int.Parse(lstApplicationNames.SelectedItem.Value);
            FillEditData(appid);
        }
        else
        {
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
            btnUpdate.Visible = false;
        }
    }


    /// <summary>
    /// Switches the panels to edit layout and then loads the record. ValidateUserContact runs last,
    /// so for a user who is not a contact its settings override the btnAdd and btnUpdate state set
    /// above.
    /// </summary>
    private void FillEditData(int appID)
    {
        pnlApplication.Visible = true;
        pnlError.Visible = false;
        pnlCopy.Visible = false;
        pnlApplicationID.Visible = true;
        pnlCompletedDate.Visible = true;
        pnlAppPropertyAdd.Visible = true;
        pnlAppContact.Visible = true;
        pnlContactError.Visible = false;
        pnlSearch.Visible = false;

        btnSubmit.Visible = false;
        btnUpdate.Visible = true;
        btnReset.Visible = true;
        btnReset.Text = "Cancel";
        // Adding contacts is disabled when ddlInsertContactType holds exactly one item.
        if (ddlInsertContactType.Items.Count == 1) btnAdd.Enabled = false;
        else btnAdd.Enabled = true;
        FillAppInfo(appID, false);
        ValidateUserContact(appID, Session["loginname"].ToString());
    }

    /// <summary>
    /// Fills the result list with the ListItems that GetSearchApplicationData returns, casting each
    /// element. A failure is handled like the other handlers' failures, and the result controls are
    /// then hidden.
    /// </summary>
    protected void Search(string name, int id)
    {
        try
        {
            ArrayList data = ApplicationsBL.GetSearchApplicationData(name, id);
            lstApplicationNames.Items.Clear();
            foreach (ListItem item in data)
            {
                lstApplicationNames.Items.Add(item);
            }

            lstApplicationNames.Visible = true;
            lblResult.Visible = true;
            btnGo.Visible = true;
        }
        catch (Exception ex)
        {
            string errorCode = ex.Message.Substring(0, 8);
            Page workpage = this.Page;
            CommonProcess.APMErrorHandling(ex, Request.IsLocal, workpage, Session, Request);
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

    /// <summary>
    /// A search type of 1 means search by numeric ID: text that does not parse raises APMError021,
    /// which the catch treats as a known error. Any other search type searches by name and passes 0
    /// as the ID.
    /// </summary>
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {
            int selectValue = int.Parse(rdsearchType.SelectedValue);
            if (selectValue == 1)
            {
                try
                {
                    int appId;
                    bool Parsed = int.TryParse(txtSearch.Text, out appId);
                    if (Parsed)
                        Search(txtSearch.Text, appId);
                    else throw new Exception("APMError021");
                    
                }
                catch (Exception ex)
                {
                    string errorCode = ex.Message.Substring(0, 8);
                    Page workpage = this.Page;
                    CommonProcess.APMErrorHandling(ex, Request.IsLocal, workpage, Session, Request);
                    if (!Request.IsLocal && errorCode != "APMError")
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
                string msg = "Please correct the following:\\n- Required Field: Application Name/ID";
                Page workpage = this.Page;
                CommonProcess.CreateMessageAlert(ref workpage, msg, "errorkey");
        }
    }

    /// <summary>
    /// Records "new" as the mode. It removes any class from the edit and view tabs and marks the
    /// add tab "active".
    /// </summary>
    private void SetNew()
    {
        ViewState["view"] = "new";
        editl.Attributes.Remove("class");
        viewl.Attributes.Remove("class");
        addl.Attributes.Add("class", "active");
    }

    /// <summary>
    /// Clears the stored search and goes to the view page. The default Redirect ends the request.
    /// </summary>
    protected void lbview_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntryView.aspx");
    }

    /// <summary>
    /// Records "edit" as the mode and marks only the edit tab "active".
    /// </summary>
    private void SetEdit()
    {
        ViewState["view"] = "edit";
        viewl.Attributes.Remove("class");
        addl.Attributes.Remove("class");
        editl.Attributes.Add("class", "active");
    }

    /// <summary>
    /// Clears the stored search and reloads this page in edit mode, which shows the search panel.
    /// </summary>
    protected void lbedit_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntry.aspx?action=edit");
    }

    /// <summary>
    /// Rejects the list with APMError031 if any contact is inactive. Only contacts loaded from the
    /// database can be inactive, because added or edited contacts are always set active. The table
    /// is wrapped in a DataSet named "ContactList" and written without a schema. The stream is
    /// rewound before it is read, so ReadToEnd returns the whole document.
    /// </summary>
    private string ParseContactsXML()
    {
        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];
        foreach (ApplicationContactCDE aCDE in cList)
        {
            if (!aCDE.Active)
            {
                throw new Exception("APMError031");
            }
        }

        DataSet contactSet = new DataSet("ContactList");
        contactSet.Tables.Add(dtContacts());
        MemoryStream xmlStream = new MemoryStream();
        contactSet.WriteXml(xmlStream, XmlWriteMode.IgnoreSchema);
        xmlStream.Position = 0;
        StreamReader xmlReader = new StreamReader(xmlStream);

        //test for datetime for sqlserver
        string tempXml;
        tempXml = xmlReader.ReadToEnd();
        tempXml = tempXml.Replace("T00:00:00-0[0-9]:00", "");
        
        xmlReader.Dispose();
        return tempXml;
    }

    /// <summary>
    /// Builds four string columns and one row for each contact, in list order. One more row is
    /// added for the logged-in user. The array is sized Count + 1 to hold that row: with 3 contacts
    /// the rows are 0–2 and the user is row 3. The user row is added even if the user already
    /// appears in the list.
    /// </summary>
    private DataTable dtContacts()
    {
        DataTable dt = new DataTable("Contacts");

        DataColumn[] dc = new DataColumn[4];
        dc[0] = new DataColumn("ContactName", System.Type.GetType("System.String"));
        dt.Columns.Add(dc[0]);
        dc[1] = new DataColumn("ContactTypeID", System.Type.GetType("System.String"));
        dt.Columns.Add(dc[1]);
        dc[2] = new DataColumn("ContactEmail", System.Type.GetType("System.String"));
        dt.Columns.Add(dc[2]);
        dc[3] = new DataColumn("ContactAlias", System.Type.GetType("System.String"));
        dt.Columns.Add(dc[3]);

        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];

        DataRow[] dr = new DataRow[cList.Count + 1];
        int i = 0;
        foreach (ApplicationContactCDE item in cList)
        {
            dr[i] = dt.NewRow();
            dr[i]["ContactName"] = item.Name;
            dr[i]["ContactTypeID"] = item.ContactTypeID;
            dr[i]["ContactEmail"] = item.Email;
            dr[i]["ContactAlias"] = item.Alias;
            dt.Rows.Add(dr[i]);
            i++;
        }

        UserCDE user = UsersBL.GetUserByUserAlias(Session["loginname"].ToString());
        dr[i] = dt.NewRow();
        dr[i]["ContactName"] = user.UserName;
        // This is the same contact type ID that LoadContactTypeDDL and gridAppContact_RowEditing
        // leave out of their lists. Only this appended row ever carries it.
        dr[i]["ContactTypeID"] = "99998b54-da83-4d1a-858c-43a377b86c9e";
        dr[i]["ContactEmail"] = user.UserEmail;   
        dr[i]["ContactAlias"] = user.UserAlias;
        dt.Rows.Add(dr[i]);

        return dt;
    }


    /// <summary>
    /// Joins the values of the selected items, each followed by a comma, so the string ends in one.
    /// For example, two selections give "a,b," and no selection gives "".
    /// </summary>
    private string ExtractAttributeGuids()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        foreach(ListItem t in lstAttribute.Items)
        {
            if(t.Selected)
                sb.Append( t.Value + "," );
        }

        return sb.ToString();
    }

    /// <summary>
    /// Inserts a new application with its attributes and contacts, then redirects to a clean page
    /// that shows the finishAdd alert. Unlike the other handlers, a non-"APMError" failure here
    /// transfers to the generic page even for local requests.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {
            Page workpage;
            try
            {

                ApplicationCDE app = LoadAppDatafromForm();
                string attributeID = ExtractAttributeGuids();
                string contactXML = ParseContactsXML();

                string newAppId = ApplicationsBL.InsertApplication(app, attributeID, contactXML);
                Session["finishAdd"] = "true";

                // The redirect does not end the request, so no ThreadAbortException reaches the
                // catch block below.
                Response.Redirect("~/Application/ApplicationDataEntry.aspx", false);
            }
            catch (Exception ex)
            {
                string errorCode = ex.Message.Substring(0, 8);
                workpage = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, workpage, Session, Request);
                if (errorCode != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                }
            }


        }
        else
        {
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
        }
    }

    /// <summary>
    /// Clears the stored search and reloads the page in add mode.
    /// </summary>
    protected void lbnew_Click(object sender, EventArgs e)
    {
        Session["search"] = null;
        Response.Redirect("~/Application/ApplicationDataEntry.aspx");
    }


    /// <summary>
    /// In add mode, Reset reloads a blank page. In edit mode, Cancel returns either to the search
    /// panel or to the view page, depending on whether an ID was passed. Request.QueryString
    /// lookups ignore case, so "ID" and "id" read the same key.
    /// </summary>
    protected void btnReset_Click(object sender, EventArgs e)
    {
        string tabs = ViewState["view"].ToString();

        if (tabs == "new")
        {
            Response.Redirect("~/Application/ApplicationDataEntry.aspx");
        }
        else
        {
            if (Request.QueryString["ID"] == null)
            {
                pnlApplication.Visible = false;
                pnlSearch.Visible = true;
            }
            else
            {
                int id = int.Parse(Request.QueryString["id"]);
                Response.Redirect("~/Application/ApplicationDataEntryView.aspx?id=" + id);
            }
        }
    }

    /// <summary>
    /// Dates are parsed with DateTime.Parse and stored back as strings. An empty or unparseable
    /// date throws FormatException, whose message is not an "APMError" one, so the caller's catch
    /// treats it as an unknown error. The actual completed date is read only in edit mode.
    /// </summary>
    public ApplicationCDE LoadAppDatafromForm()
    {
        ApplicationCDE app = new ApplicationCDE();
        app.ApplicationName = txtApplicationName.Text;
        app.OrgID = int.Parse(ddlOrgName.SelectedValue);
        app.ApplicationVersion = txtVersion.Text;
        app.Active = true;
        app.Description = txtDescription.Text;
        app.StartDate = System.DateTime.Parse(txtStartDate.Text).ToString();
        app.CompletionDate = System.DateTime.Parse(txtCompletionDate.Text).ToString();

        if (ViewState["view"].ToString() == "edit")
        {
            app.ActualCompletedDate = txtActualCompletedDate.Text;
        }

        app.CreatedBy = Session["loginname"].ToString();
        app.Active = true;
        app.ApplicationID = int.Parse(appID.Value);

        return app;

    }


    /// <summary>
    /// Redirects to the copy path of Page_Load (action=add with the entered ID).
    /// </summary>
    protected void btnCopy_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {
            Response.Redirect("~/Application/ApplicationDataEntry.aspx?action=add&id=" + txtApplicationID.Text);
        }
        else
        {
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
        }
    }

    /// <summary>
    /// Replaces each LDAP filter special character with a backslash and its two-digit hex code. For
    /// example, "a*b" becomes "a\2ab". The input is read one character at a time, so backslashes
    /// added during escaping are never escaped again.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        StringBuilder escaped = new StringBuilder();
        foreach (char ch in value)
        {
            switch (ch)
            {
                case '\\': escaped.Append("\\5c"); break;
                case '*': escaped.Append("\\2a"); break;
                case '(': escaped.Append("\\28"); break;
                case ')': escaped.Append("\\29"); break;
                case '\0': escaped.Append("\\00"); break;
                default: escaped.Append(ch); break;
            }
        }
        return escaped.ToString();
    }

    /// <summary>
    /// Searches the current user's own domain (the part before the backslash in the identity name)
    /// for a user whose sAMAccountName is the escaped alias, loading a single property. An empty
    /// alias, no match or any exception gives "". If the property has several values, the last one
    /// wins.
    /// </summary>
    private string LookupAlias(string strAlias, string strProperty)
    {
        string[] split = new string[2];
        string strMyUser;
        if (!string.IsNullOrEmpty(strAlias))
        {
            strMyUser = User.Identity.Name;
            strMyUser = strMyUser.ToLower();
            char[] backslash = { '\\' };
            split = strMyUser.Split(backslash);
            string mydomain = split[0];
            strMyUser = split[1];

            string p_stsLDAPCatalog = "";
            p_stsLDAPCatalog = "LDAP://" + mydomain.ToLower();

            try
            {
                DirectoryEntry entry = new DirectoryEntry(p_stsLDAPCatalog);
                DirectorySearcher srch = new DirectorySearcher(entry);
                srch.Filter = "(&(objectClass=user)(sAMAccountName=" + EscapeLdapFilterValue(strAlias) + "))";
                srch.PropertiesToLoad.Add(strProperty);

                SearchResult srchResult = srch.FindOne();
                if ((srchResult != null))
                {
                    // The result is reset before the loop, so a found entry without the property
                    // also gives "".
                    strMyUser = "";
                    ResultPropertyCollection rcol = srchResult.Properties;
                    foreach (var myCollObj in rcol[strProperty])
                    {
                        strMyUser = myCollObj.ToString();
                    }
                }
                else
                {
                    strMyUser = "";
                }
                entry.Dispose();
                srch.Dispose();
            }
            catch
            {
                strMyUser = "";
            }

        }
        else
        {
            strMyUser = "";
        }

        // A "cn" value longer than 99 characters is cut to its first 100. A 150-character name
        // becomes 100 characters; a name of 99 or fewer is kept whole.
        if (strMyUser.Length > 99 && strProperty == "cn")
            strMyUser = strMyUser.Substring(0,100);
        return strMyUser;


    }

    /// <summary>
    /// Fills the form from the stored application. With isCopy set, the actual completed date is
    /// skipped and the current user is shown as owner. In both modes the attribute selections and
    /// contact list are loaded, so a copy starts with the source's contacts in ViewState.
    /// </summary>
    private void FillAppInfo(int appID, bool isCopy)
    {
        try
        {
            ApplicationCDE application;
            application = ApplicationsBL.GetApplicationDataByID(appID);

            txtAppID.Text = appID.ToString();
            txtApplicationName.Text = application.ApplicationName;
            ddlOrgName.SelectedValue = application.OrgID.ToString();
            txtVersion.Text = application.ApplicationVersion;
            txtDescription.Text = application.Description;
            txtStartDate.Text = System.DateTime.Parse(application.StartDate.ToString()).ToShortDateString();
            txtCompletionDate.Text = System.DateTime.Parse(application.CompletionDate.ToString()).ToShortDateString();

            if (!isCopy)
            {

                if (!string.IsNullOrEmpty(application.ActualCompletedDate))
                {
                    txtActualCompletedDate.Text = System.DateTime.Parse(application.ActualCompletedDate).ToShortDateString();
                }
                lblAppOwnerText.Text = AntiXss.HtmlEncode(application.ContactAlias);
            }
            else
            {
                lblAppOwnerText.Text = AntiXss.HtmlEncode(Session["loginname"].ToString());
            }

            //propertyList
            List<PropertyCDE> properites=ApplicationsBL.GetSelectedAttributesforApplication(appID);
            ViewState["propertylist"] = properites;

            ListItem li = null;
            if (properites.Count > 0)
            {
                foreach (PropertyCDE cde in properites)
                {
                    li = new ListItem();
                    li.Text = cde.AttributeName;
                    li.Value = cde.AttributeID;
                    // Contains compares both text and value of the ListItem, so an attribute is
                    // selected only when both still match the loaded entry.
                    if (lstAttribute.Items.Contains(li)) lstAttribute.Items.FindByValue(li.Value).Selected = true;
                    li = null;
                }
            }





            //contactList
            List<ApplicationContactCDE> contactList = ApplicationsBL.GetContactsByAppID(application.ApplicationID);
            ViewState["contactlist"] = contactList;
            gridApplicationContact.DataSource = contactList;
            // Resets the grid to its first page so that the newly loaded list is not shown at an
            // old page index.
            if (contactList.Count > 0) gridApplicationContact.PageIndex = 0;
            gridApplicationContact.DataBind();
        }
        catch (Exception ex)
        {
            // In edit mode any failure, such as an unknown ID, sends the user back to a blank add
            // page. In other modes the usual "APMError" handling runs.
            if (ViewState["view"].ToString() == "edit")
            {
                Response.Redirect("~/Application/ApplicationDataEntry.aspx");
            }
            else
            {
                string errorCode = ex.Message.Substring(0, 8);
                Page workpage = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, workpage, Session, Request);
                if (!Request.IsLocal && errorCode != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                }
            }

        }

    }

    /// <summary>
    /// Turns the row's position on its page into its position in the whole list. For example, with
    /// PageSize 10, page index 2 and row 3, entry 23 is removed. The error panel is hidden before
    /// DataBind, so RowDataBound shows it again only if an inactive row remains on the displayed
    /// page.
    /// </summary>
    protected void gridAppContact_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];
        cList.RemoveAt(e.RowIndex + (gridApplicationContact.PageIndex * gridApplicationContact.PageSize));
        ViewState["contactlist"] = cList;

        pnlContactError.Visible = false;
        gridApplicationContact.DataSource = cList;
        gridApplicationContact.DataBind();

    }

    /// <summary>
    /// The grid keeps no data source across postbacks, so each handler rebinds from the ViewState
    /// list after changing the page or edit index.
    /// </summary>
    protected void gridAppContact_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];
        gridApplicationContact.PageIndex = e.NewPageIndex;
        ViewState["contactlist"] = cList;
        gridApplicationContact.DataSource = cList;
        gridApplicationContact.DataBind();
    }

    /// <summary>
    /// After the grid is rebound in edit mode, the edit row's drop-down is filled with the enabled
    /// contact types, and the row's current type is preselected. The current type is read from the
    /// grid's DataKeys. Rows and DataKeys are indexed within the current page.
    /// </summary>
    protected void gridAppContact_RowEditing(object sender, GridViewEditEventArgs e)
    {
        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];

        gridApplicationContact.EditIndex = e.NewEditIndex;
        ViewState["contactlist"] = cList;
        gridApplicationContact.DataSource = cList;
        gridApplicationContact.DataBind();

        DropDownList contactTypeUpdateDrop = (DropDownList)
                 gridApplicationContact.Rows[e.NewEditIndex].
                 FindControl("ddlEditContactType");

        List<ContactTypeCDE> lcontactTypesList = ContactTypesBL.GetEnabledContactTypes("ASC");
        string editContactType = gridApplicationContact.DataKeys[e.NewEditIndex].Value.ToString();
        foreach(ContactTypeCDE ctc in lcontactTypesList)
        {
            ListItem li = new ListItem();
            li.Text = ctc.ContactType;
            li.Value = ctc.ContactTypeID;

            if (editContactType == ctc.ContactTypeID) li.Selected = true;
            //dont add system
            if (li.Value != "99998b54-da83-4d1a-858c-43a377b86c9e") contactTypeUpdateDrop.Items.Add(li);
        }

        contactTypeUpdateDrop.DataBind();

    }

    protected void gridAppContact_RowCancel(object sender, GridViewCancelEditEventArgs e)
    { 
 
        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];

        gridApplicationContact.EditIndex = -1;
        ViewState["contactlist"] = cList;
        gridApplicationContact.DataSource = cList;
        gridApplicationContact.DataBind();
    }

    /// <summary>
    /// Reads the edited values from the edit row's template controls. The update is refused when
    /// another entry already has the same alias and contact type.
    /// </summary>
    protected void gridAppContact_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {

        List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];

        TextBox txtContactAlias = (TextBox)
                 gridApplicationContact.Rows[gridApplicationContact.EditIndex].
                 FindControl("txtEditAlias");


        DropDownList ddlContactType = (DropDownList)
        gridApplicationContact.Rows[gridApplicationContact.EditIndex].
        FindControl("ddlEditContactType");

        TextBox txtContactName = (TextBox)
                 gridApplicationContact.Rows[gridApplicationContact.EditIndex].
                 FindControl("txtEditName");

        TextBox txtContactEmail = (TextBox)
                 gridApplicationContact.Rows[gridApplicationContact.EditIndex].
                 FindControl("txtEditEmail");

        int index = 0;

        // Absolute list position of the edited row, found the same way as in delete: RowIndex +
        // PageIndex * PageSize. Equality with index below lets the row match itself without
        // counting as a duplicate.
        int editedIndex = e.RowIndex + (gridApplicationContact.PageIndex * gridApplicationContact.PageSize);
        foreach (ApplicationContactCDE a in cList)
        {
            if (txtContactAlias.Text == a.Alias && ddlContactType.SelectedItem.Value == a.ContactTypeID && editedIndex != index)
            {
                Page workpage = this.Page;
                CommonProcess.CreateMessageAlert(ref workpage, "An Application Contact with the same Alias and Contact Type already exists.", "errorkey");
                return;
            }
            index++;
        }


            // The edited entry is replaced by a new object rather than changed in place, so
            // editing an inactive contact makes it active and lets ParseContactsXML accept the
            // list.
            ApplicationContactCDE contact = new ApplicationContactCDE();
            contact.Alias = txtContactAlias.Text;
            contact.Name = txtContactName.Text;
            contact.Email = txtContactEmail.Text;
            contact.Active = true;
            contact.ContactTypeID = ddlContactType.SelectedItem.Value;
            contact.ContactTypeName = ddlContactType.SelectedItem.Text;

            cList.RemoveAt(editedIndex);
            cList.Insert(editedIndex, contact);

            pnlContactError.Visible = false;
            gridApplicationContact.EditIndex = -1;
            ViewState["contactlist"] = cList;
            gridApplicationContact.DataSource = cList;
            gridApplicationContact.DataBind();
    }

    /// <summary>
    /// Runs two directory lookups, one for "cn" and one for "mail". The "not found" alert appears
    /// only when both come back empty; otherwise both fields are overwritten, even with an empty
    /// value.
    /// </summary>
    protected void btnFindUser_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {
            string strAlias, strUser, strEmail;
            strAlias = txtInsertAlias.Text;
            strUser = LookupAlias(strAlias, "cn");
            strEmail = LookupAlias(strAlias, "mail");

            if (string.IsNullOrEmpty(strUser) && string.IsNullOrEmpty(strEmail))
            {
                Page workpage = this.Page;
                CommonProcess.CreateMessageAlert(ref workpage, "No user was found", "updateuser");
            }
            else
            {
                txtInsertEmail.Text = strEmail;
                txtInsertName.Text = strUser;
            }
        }
        else
        {
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
        }
    }

    /// <summary>
    /// A duplicate is the same alias with the same contact type, compared case-sensitively; one
    /// alias may appear under different types. After the contact is added, the input fields are
    /// cleared for the next entry.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        if (this.Page.IsValid)
        {

            ApplicationContactCDE contact = new ApplicationContactCDE();
            contact.Alias = txtInsertAlias.Text;
            contact.ContactTypeID = ddlInsertContactType.SelectedValue;
            contact.Name = txtInsertName.Text;
            contact.Email = txtInsertEmail.Text;
            contact.ContactTypeName = ddlInsertContactType.Items[ddlInsertContactType.SelectedIndex].Text;
            contact.Active = true;

            List<ApplicationContactCDE> cList = (List<ApplicationContactCDE>)ViewState["contactlist"];

            foreach (ApplicationContactCDE a in cList)
            {
                if (contact.Alias == a.Alias && contact.ContactTypeID == a.ContactTypeID)
                {
                    Page workpage = this.Page;
                    CommonProcess.CreateMessageAlert(ref workpage, "An Application Contact with the same alias already exists.", "errorkey");
                    return;
                }
            }


            cList.Add(contact);
            ViewState["contactlist"] = cList;
            gridApplicationContact.DataSource = cList;
            gridApplicationContact.DataBind();
            txtInsertAlias.Text = null;
            ddlInsertContactType.SelectedIndex = -1;
            txtInsertName.Text = null;
            txtInsertEmail.Text = null;
        }
        else
        {
            StringBuilder errors = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    errors.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page workpage = this.Page;
            CommonProcess.CreateMessageAlert(ref workpage, errors.ToString(), "errorkey");
        }
    }
    /// <summary>
    /// Shows the search panel with no results. It resets the search type to "0", which
    /// btnSearch_Click treats as a search by name.
    /// </summary>
    private void SetEditApplicationActive()
    {
        pnlApplication.Visible = false;
        pnlSearch.Visible = true;
        btnGo.Visible = false;
        lstApplicationNames.Visible = false;
        lblResult.Visible = false;
        rdsearchType.SelectedValue = "0";
        txtSearch.Text = null;

        
    }
    /// <summary>
    /// Reapplies the tab styling, then appends a new active property to ViewState["propertylist"]
    /// unless an entry with the same AttributeID is already there.
    /// </summary>
    protected void btnInsertProperty_Click(object sender, EventArgs e)
    {
        SetTabActive(ViewState["view"].ToString());
        PropertyCDE p = new PropertyCDE();
        p.Active = true;
        List<PropertyCDE> properties = (List<PropertyCDE>)ViewState["propertylist"];
        foreach (PropertyCDE pCDE in properties)
        {
            if (pCDE.AttributeID == p.AttributeID)
            {
                Page workpage = this.Page;
                CommonProcess.CreateMessageAlert(ref workpage, "The selected Application Property already exists.", "errorkey");
                return;
            }
        }



        properties.Add(p);
        ViewState["propertylist"] = properties;

    }

    /// <summary>
    /// Binds the organization list to the DataSet that EVMETIAAssessmentBL loads for the stored
    /// procedure name. DataBind copies the rows into list items, so the DataSet can be disposed
    /// straight away.
    /// </summary>
    private void LoadOrganizationDDL()
    {

        DataSet ds = EVMETIAAssessmentBL.dsLoadDataSet("SPM_spGetFlatOrgList");

        ddlOrgName.DataSource = ds;
        ddlOrgName.DataBind(); ;
        ds.Dispose();
    }

    /// <summary>
    /// Appends each enabled contact type in ascending order, leaving out the contact type ID that
    /// dtContacts reserves for the logged-in user's row.
    /// </summary>
    private void LoadContactTypeDDL()
    {
        List<ContactTypeCDE> tempList = ContactTypesBL.GetEnabledContactTypes("ASC");
        foreach (ContactTypeCDE item in tempList)
        {
            ListItem li = new ListItem();
            li.Text = item.ContactType;
            li.Value = item.ContactTypeID;
            if (li.Value != "99998b54-da83-4d1a-858c-43a377b86c9e")
            {
                ddlInsertContactType.Items.Add(li);
            }
        }

    }

    private void LoadPropertyDDL()
    {
        List<PropertyCDE> tempList = AttributesBL.GetEnableAttributes("ASC");
        foreach (PropertyCDE item in tempList)
        {
            ListItem li = new ListItem();
            li.Text = item.AttributeName;
            li.Value = item.AttributeID;
        }

    }

    /// <summary>
    /// Appends every enabled attribute in ascending order. These items are what FillAppInfo selects
    /// and ExtractAttributeGuids reads.
    /// </summary>
    private void LoadPropertyListBox()
    {
        List<PropertyCDE> tempList = AttributesBL.GetEnableAttributes("ASC");
        foreach (PropertyCDE item in tempList)
        {
            ListItem li = new ListItem();
            li.Text = item.AttributeName;
            li.Value = item.AttributeID;
            lstAttribute.Items.Add(li);
        }
    }
    /// <summary>
    /// Adds a confirm prompt to the Delete link in column 0. The BaseType check matches controls
    /// whose direct base class is LinkButton, not LinkButton itself. Inactive contacts are shown in
    /// red with "(Inactive)" after their type, and the contact error panel is made visible.
    /// </summary>
    protected void gridAppContact_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            foreach (Control c in e.Row.Cells[0].Controls)
            {
                if (c.GetType().BaseType == typeof(LinkButton))
                {
                    LinkButton b = (LinkButton)c;
                    if (b.CommandName == "Delete") b.OnClientClick = "return confirm('Are you sure you want to remove this Application Contact?');";
                }

            }

            ApplicationContactCDE aCDE = (ApplicationContactCDE)e.Row.DataItem;

            if(!aCDE.Active)
            {
                e.Row.Cells[1].ForeColor = System.Drawing.Color.Red;
                e.Row.Cells[2].ForeColor = System.Drawing.Color.Red;
                e.Row.Cells[3].ForeColor = System.Drawing.Color.Red;
                e.Row.Cells[4].ForeColor = System.Drawing.Color.Red;
                Label contype = (Label)e.Row.FindControl("lblContactType");
                if (contype != null)
                {
                    contype.Text = aCDE.ContactTypeName + " (Inactive)";
                }
                pnlContactError.Visible = true;
            }

      
        }
    }

    /// <summary>
    /// Any value other than "new" is treated as edit mode.
    /// </summary>
    private void SetTabActive(string tab)
    {
        if (tab == "new") SetNew();
        else SetEdit();
    }

    /// <summary>
    /// Adds a delete confirmation to property rows and shows inactive properties in red with
    /// "(Inactive)" after the name.
    /// </summary>
    protected void gvProperty_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            foreach (Control c in e.Row.Cells[0].Controls)
            {
                if (c.GetType().BaseType == typeof(LinkButton))
                {
                    LinkButton b = (LinkButton)c;
                    if (b.CommandName == "Delete") b.OnClientClick = "return confirm('Are you sure you want to remove this Application Property?');";
                }

                PropertyCDE pCDE = (PropertyCDE)e.Row.DataItem;
                if (!pCDE.Active)
                {
                    e.Row.Cells[1].ForeColor = System.Drawing.Color.Red;
                    Label l = (Label)e.Row.FindControl("lblGProperty");
                    l.Text = pCDE.AttributeName + " (Inactive)";
                }
            }
        }
    }


    /// <summary>
    /// Switches to the add layout and clears every input. The owner is shown as the current user.
    /// It also stores fresh empty contact and property lists in ViewState, which later handlers
    /// cast and use without a null check, so this must run before them in add mode.
    /// </summary>
    private void SetAddApplicationActive()
    { 
        pnlApplication.Visible = true;
        pnlError.Visible = false;
        pnlCopy.Visible = true;
        pnlApplicationID.Visible = false;
        pnlCompletedDate.Visible = false;
        pnlAppPropertyAdd.Visible = true;
        pnlAppContactAdd.Visible = true;
        pnlContactError.Visible = false;
        pnlSearch.Visible = false;

        btnSubmit.Visible = true;
        btnUpdate.Visible = false;
        btnReset.Visible = true;
        btnReset.Text = "Reset";

        if (ddlInsertContactType.Items.Count == 1) btnAdd.Enabled = false;
        else btnAdd.Enabled = true;

        txtApplicationID.Text = null;
        txtApplicationName.Text = null;
        ddlOrgName.SelectedIndex = -1;
        txtVersion.Text = null;
        txtDescription.Text = null;
        txtStartDate.Text = null;
        txtCompletionDate.Text = null;
        txtActualCompletedDate.Text = null;
        txtInsertAlias.Text = null;
        ddlInsertContactType.SelectedIndex = -1;
        txtInsertEmail.Text = null;
        txtInsertName.Text = null;
        lblAppOwnerText.Text = AntiXss.HtmlEncode(Session["loginname"].ToString());


        List<ApplicationContactCDE> contactList = new List<ApplicationContactCDE>();
        ViewState["contactlist"] = contactList;
        gridApplicationContact.DataSource = contactList;
        gridApplicationContact.DataBind();

        List<PropertyCDE> properites = new List<PropertyCDE>();
        ViewState["propertylist"] = properites;

    }

}
