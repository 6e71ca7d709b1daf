/*
 * Administers application users after the same session-expiry and admin checks used on other admin
 * pages. Add mode looks up Active Directory accounts by alias prefix and fills the form from a
 * chosen result. Edit mode searches the user store, lists matches and loads one record into the
 * same form. The current mode ("add" or "edit") is kept in view state under the VIEW key. It
 * decides how SubmitClick resets the page and which tab link gets the "active" class after each
 * postback. New and existing users are both written through one insert-or-update call, keyed by
 * the GUID held in txtUserID.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;
using System.DirectoryServices;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.ACEEngineering.Utility;
using System.Collections.Generic;
using System.Text;

public partial class Admin_Users_Users : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    #region PageEvents
    /// <summary>
    /// View-state key for the page mode and its two values. Every handler that restyles the tabs
    /// reads it.
    /// </summary>
    private static string VIEW="view";
    private static string ADD="add";
    private static string EDIT="edit";
protected void Page_Load(object sender, System.EventArgs e)
    {
        if (Session["user"] == null)
            ValidateUser();
        else
        {
            UserCDE entity = (UserCDE)Session["user"];
            // The cached user is revalidated once Time plus AbsoluteExpiration minutes has been
            // reached, e.g. 10:00 plus 30 at 10:30.
            double minutes = int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString());
            if ((entity.Time.AddMinutes(minutes) <= DateTime.Now))
                ValidateUser();
        }

        // Relies on Session["loginname"] being set by ValidateUser. Non-admins are redirected
        // before any mode is stored.
        bool isAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (!isAdmin)
            Response.Redirect("~/Home.aspx");
        
        
        // The first load starts in add mode. Postbacks keep whatever mode the handlers stored.
        if (!Page.IsPostBack)
        {
            ViewState[VIEW] = ADD;
        }
    }

    /// <summary>
    /// Returns the lower-cased text after the backslash in a DOMAIN\alias name. A name with no
    /// backslash makes name[1] throw.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] delimit = {'\\'}; 
        string[] name = new string[2];
        name = domainAndAlias.Split(delimit);
        return name[1];
    }
    
    /// <summary>
    /// Caches an active user's record and alias in session. Inactive users are sent to the
    /// no-access page.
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
            Response.Redirect(Request.ApplicationPath +"/Errors/NoAccess.htm");
    }
    #endregion
    
    #region AddEditEvents
    /// <summary>
    /// Switches to add mode. It hides the search panel, clears the form (including the hidden user
    /// ID, so SubmitClick creates a fresh GUID) and shows the directory lookup button.
    /// </summary>
    protected void lbnew_Click(object sender, System.EventArgs e)
    {
        pnlSearch.Visible = false;
        btnCancel.Visible = false;
        txtUserID.Text = null;
        pnlUser.Visible = true;
        txtUserAlias.Text = null;
        txtUserName.Text = null;
        txtUserEmail.Text = null;
        chkIsAdmin.Checked = false;
        chkActive.Checked = false;
        gridUserSearchEdit.Visible = false;
        btnFindUser.Visible = true;
        ViewState[VIEW] = ADD;
        editl.Attributes.Remove("class");
        addl.Attributes.Add("class", "active");
        
    }

    /// <summary>
    /// Switches to edit mode. It shows an empty search set to the first search type, and hides the
    /// form, the results and the directory lookup until a user is chosen.
    /// </summary>
    protected void lbedit_Click(object sender, System.EventArgs e)
    {
        pnlSearch.Visible = true;
        pnlUser.Visible = false;
        gridUserSearchEdit.Visible = false;
        btnCancel.Visible = true;
        btnSearch.Visible = true;
        btnGo.Visible = false;
        txtSearch.Text = null;
        lstUserNames.Visible = false;
        lblResult.Visible = false;
        btnFindUser.Visible = false;
        rdsearchType.SelectedIndex = 0;
        ViewState[VIEW] = EDIT;
        addl.Attributes.Remove("class");
        editl.Attributes.Add("class", "active");
        
        
    }
    #endregion
    #region SearchExistingUsers
    /// <summary>
    /// The radio list's selected value is parsed as the numeric search type. Failed server
    /// validation only raises an alert.
    /// </summary>
    protected void btnSearch_Click(object sender, System.EventArgs e)
    {
        if (Page.IsValid)
            SearchResults(txtSearch.Text, int.Parse(rdsearchType.SelectedValue));
        else
        {
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                "Server Side Validation Failed.", "errorkey");
        }
        addl.Attributes.Remove("class");
        editl.Attributes.Add("class", "active");
        
    }
    #endregion
    #region SearchResults
    /// <summary>
    /// Binds the first table of the search result to the list. With zero rows, the list, label and
    /// Go button are hidden and an alert is shown.
    /// </summary>
    protected void SearchResults(string name, int sType)
    {
        
        DataView users = UsersBL.dsSearchUser(name, sType).Tables[0].DefaultView;
        lstUserNames.DataSource = users;
        
        lstUserNames.DataBind();
        if (users.Count == 0)
        {
            lstUserNames.Visible = false;
            lblResult.Visible = false;
            btnGo.Visible = false;
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                "No users found.", "errorkey");
        }
        else
        {
            lstUserNames.Visible = true;
            lblResult.Visible = true;
            btnGo.Visible = true;
        }
        users.Dispose();
    }
    #endregion
    #region Go
    protected void GoClick(object sender, System.EventArgs e)
    {
        // SelectedIndex of -1 means nothing is picked. Otherwise the item's value is the user GUID
        // passed to GetUser.
        if (lstUserNames.SelectedIndex != -1)
        {
            GetUser(lstUserNames.SelectedItem.Value);
            pnlSearch.Visible = false;
            pnlUser.Visible = true;
        }
        else
        {
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                "No user was selected.", "errorkey");
            ViewState[VIEW] = EDIT;
        }
        addl.Attributes.Remove("class");
        editl.Attributes.Add("class", "active");
        
    }
    #endregion
    #region GetUser
    /// <summary>
    /// Fills the form from the first row returned for the GUID, so a GUID with no row makes user[0]
    /// throw. IsAdmin and Active are parsed from their text, such as "True" or "False".
    /// </summary>
    protected void GetUser(string strGUID)
    {
        DataView user = UsersBL.dsSearchUserByGuid(strGUID).Tables[0].DefaultView;
        
        txtUserID.Text = user[0].Row["UserGuid"].ToString();
        txtUserName.Text = user[0].Row["UserName"].ToString();
        txtUserEmail.Text = user[0].Row["UserEmail"].ToString();
        txtUserAlias.Text = user[0].Row["UserAlias"].ToString();
        chkIsAdmin.Checked = Convert.ToBoolean(user[0].Row["IsAdmin"].ToString());
        chkActive.Checked = Convert.ToBoolean(user[0].Row["Active"].ToString());
        user.Dispose();
    }
    #endregion
    #region Cancel
    /// <summary>
    /// Returns to the search list and clears the hidden user ID that GetUser filled.
    /// </summary>
    protected void CancelClick(object source, EventArgs e)
    {
        pnlUser.Visible = false;
        pnlSearch.Visible = true;
        txtUserID.Text = null;
        addl.Attributes.Remove("class");
        editl.Attributes.Add("class", "active");
    }
    #endregion
    #region Submit
    protected void SubmitClick(object source, EventArgs e)
    {
        if (Page.IsValid)
        {
            Guid userGuid = new Guid();

            // An empty txtUserID means a new user, who gets a fresh GUID. A filled one holds the
            // GUID loaded by GetUser, and new Guid(text) throws if the text is not in GUID format.
            if (!string.IsNullOrEmpty(txtUserID.Text))
                userGuid = new Guid(txtUserID.Text);
            else
                userGuid = Guid.NewGuid();
            try
            {
                // One call writes both new and existing users, passing the current login name with
                // the field values.
                UsersBL.UpdateInsertUser(userGuid, txtUserName.Text, txtUserAlias.Text, 
                    txtUserEmail.Text, chkIsAdmin.Checked, chkActive.Checked, Session["loginname"].ToString());
                // After an edit, the page returns to an empty search. After an add, the form is
                // cleared for the next entry and stays in add mode.
                if (ViewState[VIEW].ToString() == EDIT)
                {
                    pnlUser.Visible = false;
                    pnlSearch.Visible = true;
                    rdsearchType.SelectedIndex = 0;
                    btnGo.Visible = false;
                    lstUserNames.Visible = false;
                    lblResult.Visible = false;
                    txtUserID.Text = null;
                    txtSearch.Text = null;
                    addl.Attributes.Remove("class");
                    editl.Attributes.Add("class", "active");
                    Page page = this.Page;
                    CommonProcess.CreateMessageAlert(ref page,
                        "User updated successfully.", "updateuser");
                }
                if (ViewState[VIEW].ToString() == ADD)
                {
                    txtUserAlias.Text = null;
                    txtUserEmail.Text = null;
                    txtUserName.Text = null;
                    chkActive.Checked = false;
                    chkIsAdmin.Checked = false;
                    editl.Attributes.Remove("class");
                    addl.Attributes.Add("class", "active");
                    Page page = this.Page;
                    CommonProcess.CreateMessageAlert(ref page,
                        "User added successfully.", "adduser");
                    gridUserSearchEdit.Visible = false;
                }
            }
            catch (Exception error)
            {
                // Only errors whose message begins with "APMError" are handled here; all others
                // are rethrown as they are.
                if (!error.Message.StartsWith("APMError"))
                    throw;
                // Handles the APMError, then restores the tab styling for the stored mode.
                CommonProcess.APMErrorHandling(error, Request.IsLocal, Page, Session, Request);
                if (ViewState[VIEW].ToString() == EDIT)
                {
                    addl.Attributes.Remove("class");
                    editl.Attributes.Add("class", "active");
                }
                if (ViewState[VIEW].ToString() == ADD)
                {
                    editl.Attributes.Remove("class");
                    addl.Attributes.Add("class", "active");
                }

            }
        }
        else
        {
            //Send validation error messages to the user 
            StringBuilder ValidationMessage = new StringBuilder("Please correct the following:\\n");
            // Gathers the message of every failed validator. Each "\\n" puts a backslash and an n
            // into the text, not a line break.
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    ValidationMessage.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                ValidationMessage.ToString(), "errorkey");
            if (ViewState[VIEW].ToString() == EDIT)
            {
                addl.Attributes.Remove("class");
                editl.Attributes.Add("class", "active");
            }
            else
            {
                editl.Attributes.Remove("class");
                addl.Attributes.Add("class", "active");

            }
        }
        
    }
    #endregion
    #region FindUser
    protected void FindUserClick(object sender, EventArgs e)
    {
        if (Page.IsValid)
        {
            // The directory search needs at least three characters after trimming, so "ab" is
            // refused while "abc" searches.
            if (txtUserAlias.Text.Trim().Length >= 3)
            {
                string alias = txtUserAlias.Text.Trim();
                // The trimmed alias is saved in view state so that paging can repeat the same
                // lookup.
                this.ViewState["txtUserAlias"] = alias;
                List<UserADData> users = LookupAlias(alias );
                gridUserSearchEdit.Visible = true;
                gridUserSearchEdit.DataSource = users;
                gridUserSearchEdit.DataBind();
                // Name and email stay empty until a row of the lookup grid is selected.
                txtUserName.Text = System.String.Empty;
                txtUserEmail.Text = System.String.Empty;
            }
            else
            {
                Page page = this.Page;
                CommonProcess.CreateMessageAlert(ref page,
                    "Please enter minimum of 3 characters to search in Active Directory.", "searchUser");
            }
        }
        else
        {
            //Send validation error messages to the user 
            StringBuilder ValidationMessage = new StringBuilder("Please correct the following:\\n");
            foreach (IValidator val in Validators)
            {
                if (!val.IsValid)
                {
                    ValidationMessage.Append("- " + val.ErrorMessage + "\\n");
                }
            }
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                ValidationMessage.ToString(), "errorkey");
        }
        // Restores the active tab from the stored mode, whichever branch ran above.
        if (ViewState[VIEW].ToString() == EDIT)
        {
            addl.Attributes.Remove("class");
            editl.Attributes.Add("class", "active");
        }
        else
        {
            editl.Attributes.Remove("class");
            addl.Attributes.Add("class", "active");
        }
    }
    #endregion
    #region Lookup Alias
    /// <summary>
    /// This method makes call to ldap search for user with given alias.
    /// </summary>
    /// <param name="strAlias">String</param>
    /// <returns>List</returns>
    private List<UserADData> LookupAlias(string strAlias)
    {
        // Searches the signed-in user's domain for person accounts whose sAMAccountName starts
        // with strAlias. It returns one UserADData for each result that has a mail value. Any
        // exception, including the one thrown for an empty alias, is caught, shown as an alert,
        // and turned into a null return.
        string[] nameParts = new string[2];
        DirectoryEntry theDirectory = null;
        DirectorySearcher dirSearch = null;
        List<UserADData> objUsers = null;
        SearchResultCollection dirSearchResults = null;
        try
        {

            if (string.IsNullOrEmpty(strAlias))
                throw new Exception("Error: Missing Lookup Alias.");

            string myAlias = User.Identity.Name;
            myAlias = myAlias.ToLower();
            char[] delimit = {'\\'};

            nameParts  = myAlias.Split(delimit);
            string Domain = nameParts[0];
            myAlias = nameParts[1];
            string path = "";
            path += "LDAP://" + Domain.Trim().ToLower();

            objUsers = new List<UserADData>();
            theDirectory = new DirectoryEntry(path);

            dirSearch = new DirectorySearcher(theDirectory);
            // The escaped alias is followed by an unescaped "*", so it matches accounts whose
            // sAMAccountName starts with the input. The NOT term is bracketed, as standard filter
            // syntax needs; Mono's LDAP client refuses "(!objectClass=computer)" (Filter Error).
            dirSearch.Filter = "(&(objectClass=person)(objectClass=user)(!(objectClass=computer))(sAMAccountName=" + EscapeLdapFilterValue(strAlias) + "*))";
            dirSearch.PropertiesToLoad.Add("mail");
            dirSearch.PropertiesToLoad.Add("cn");
            dirSearch.PropertiesToLoad.Add("sAMAccountName");
            dirSearch.PropertiesToLoad.Add("displayName");
            // The most results the search returns comes from the pageSizeforAD app setting.
            dirSearch.SizeLimit = int.Parse(ConfigurationManager.AppSettings["pageSizeforAD"].Trim());
            dirSearchResults = dirSearch.FindAll();
            int counter = dirSearchResults.Count; 
            UserADData objUserData = null;
            if (null != dirSearchResults)
            {
                for (int i = 0; i < dirSearchResults.Count; i++)
                {
                    // Results without a mail value are skipped. Alias and name are copied only
                    // when present and are otherwise left unset. All three are read from a
                    // DirectoryEntry obtained for each result.
                    if (dirSearchResults[i].Properties["mail"] != null && dirSearchResults[i].Properties["mail"].Count != 0)
                    {
                        objUserData = new UserADData();
                        if (dirSearchResults[i].Properties["mail"] != null && dirSearchResults[i].Properties["mail"].Count != 0) 
                            objUserData.Email = (string)dirSearchResults[i].GetDirectoryEntry().Properties["mail"].Value;
                        if (dirSearchResults[i].Properties["sAMAccountName"] != null && dirSearchResults[i].Properties["sAMAccountName"].Count != 0 && (dirSearchResults[i].Properties["mail"] != null && dirSearchResults[i].Properties["mail"].Count != 0))
                            objUserData.Alias = (string)dirSearchResults[i].GetDirectoryEntry().Properties["sAMAccountName"].Value;

                        if (dirSearchResults[i].Properties["displayName"] != null && dirSearchResults[i].Properties["displayName"].Count != 0 && (dirSearchResults[i].Properties["mail"] != null && dirSearchResults[i].Properties["mail"].Count != 0))
                            objUserData.Name = (string)dirSearchResults[i].GetDirectoryEntry().Properties["displayName"].Value;
                        objUsers.Add(objUserData);
                        objUserData = null;
                    }
                }
            }
        }
        catch (Exception)
        {
            objUsers = null;
            Page page = this.Page;
            CommonProcess.CreateMessageAlert(ref page,
                "Error: Unknown error, while searching the users in Active Directory.", "errorkey");
            Server.ClearError();
        }
        finally
        {
            // The search objects are disposed whether the search succeeded or failed.
            if (theDirectory != null)
                theDirectory.Dispose();
            if (dirSearch != null)
                dirSearch.Dispose();
            if (dirSearchResults != null)
                dirSearchResults.Dispose();
        }
        

        return objUsers;
    }

    /// <summary>
    /// Replaces backslash, asterisk, parentheses and NUL with a backslash and two hex digits so
    /// they match literally in the filter. For example, "a*b(" becomes "a\2ab\28".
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

    #endregion
    #region gridUserSearchEdit_RowCommand
    protected void gridUserSearchEdit_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName.Equals("select"))
        {
            // The command argument is the row index on the current page. It selects both the row's
            // data key, used as the alias, and its cells.
            int row = Convert.ToInt32(e.CommandArgument);
            string userAlias = this.gridUserSearchEdit.DataKeys[row].Value.ToString().Trim(); 
            // Cells 1 and 2 are expected to hold the name and the email, HTML-encoded by the grid.
            string userName = Server.HtmlDecode(this.gridUserSearchEdit.Rows[row].Cells[1].Text).Trim(); 
            string userEmail = Server.HtmlDecode(this.gridUserSearchEdit.Rows[row].Cells[2].Text).Trim(); 
            txtUserAlias.Text = userAlias;
            txtUserEmail.Text = userEmail;
            txtUserName.Text = userName;
        }
    }
    protected void gridUserSearchEdit_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // Paging rebinds from a fresh directory lookup with the alias saved by FindUserClick,
        // since the list bound earlier is not kept across postbacks. The alias box is set back to
        // that same value.
        txtUserAlias.Text = this.ViewState["txtUserAlias"].ToString();  
        List<UserADData> objUsers = LookupAlias(this.ViewState["txtUserAlias"].ToString());
        gridUserSearchEdit.PageIndex = e.NewPageIndex;
        gridUserSearchEdit.Visible = true;
        gridUserSearchEdit.DataSource = objUsers;
        gridUserSearchEdit.DataBind();
    }    
    #endregion
}
