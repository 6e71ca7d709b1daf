/*
 * Manages an organization hierarchy shown as a tree, with a panel for adding, editing or deleting
 * one organization. After the same session and admin checks as the other admin pages, the first
 * load adds the root level from the children of 0. Deeper levels load on demand when a node with
 * children is expanded. Postbacks fill the parent drop-down once and hide Delete; Delete reappears
 * only when the selected organization has no children. Submit and Delete write through
 * OrganizationBL and then redirect, which rebuilds the tree from fresh data.
 */
using System;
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
using System.Collections.Generic;
using Microsoft.ACEEngineering.Utility;
using Microsoft.Security.Application;

public partial class Admin_Organization : Microsoft.ACEEngineering.ErrorHandling.BasePage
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
        bool isAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (isAdmin == false)
        {
            Response.Redirect("~/Home.aspx");
        }

        
        // The root level is added only on the first load, so postbacks do not add the nodes twice.
        if (this.Page.IsPostBack == false)
            PopulateRootLevel();
        else
        {
            Load_OrgsParentDDL();
            // Delete is hidden on every postback. Because Page_Load runs before control events,
            // SelectedNodeChanged can show it again later in the same request.
            btnDelete.Visible = false;
            
        }

        
    }

    private string GiveMeAlias(string domainAndAlias)
    {
        //Domain + "\" + alias <keep the alias>
        domainAndAlias = domainAndAlias.ToLower();
        char[] delimiterChars = { '\\' };
        string[] words = new string[2];
        words = domainAndAlias.Split(delimiterChars);
        return words[1];
    }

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

    private void PopulateRootLevel()
    {
        // A parent ID of 0 asks for the top-level organizations.
        List<OrganizationCDE> tvList = OrganizationBL.GetChildOrgs(0);
        PopulateNodes(tvList, tvOrganization.Nodes);
    }

    protected void TVOrganization_TreeNodePopulate(Object sender, TreeNodeEventArgs e)
    {
        PopulateSubLevel(e.Node);
    }

    private void PopulateSubLevel(TreeNode parentNode)
    {
        int parentID;

        // The node's Value holds the OrgID that PopulateNodes stored, so it parses back to the
        // parent ID.
        parentID = int.Parse(parentNode.Value);
        List<OrganizationCDE> tvList = OrganizationBL.GetChildOrgs(parentID);
        PopulateNodes(tvList, parentNode.ChildNodes);

    }

    private void PopulateNodes(List<OrganizationCDE> orgList, TreeNodeCollection nodes)
    {
        foreach (OrganizationCDE org in orgList)
        {
            TreeNode tNode = new TreeNode();
            // The display text is HTML-encoded, and Value keeps the raw numeric ID for later
            // lookups.
            tNode.Text = AntiXss.HtmlEncode(org.OrgName);
            tNode.Value = org.OrgID.ToString();
            nodes.Add(tNode);
            // A node with children gets an expander and loads its children through
            // TreeNodePopulate on first expand. A node without children gets no expander.
            tNode.PopulateOnDemand = (org.ChildCount > 0);
            // Expanded is set after PopulateOnDemand (it was set before): Mono populates an
            // on-demand node when it is expanded, and an expanded node never populated showed
            // neither children nor an expand control.
            tNode.Expanded = true;
        }
    }

    

    protected void lnkAddOrg_Click(Object sender, EventArgs e)
    {
        pnlManageOrg.Visible = true;
        // SelectedIndex -1 clears the parent choice, and the empty txtOrgID makes SubmitClick pass
        // ID 0.
        ddlOrgParent.SelectedIndex = -1;
        txtOrgName.Text = null;
        txtOrgID.Text = null;
        lblActionType.Text = "Add Organization";
        if (tvOrganization.SelectedNode != null)
        {
            tvOrganization.SelectedNode.Selected = false;
        }
    }

    protected void CancelClick(Object source, EventArgs e)
    {
        // Cancel resets the same fields as Add, hides the panel and clears the tree selection.
        pnlManageOrg.Visible = false;
        ddlOrgParent.SelectedIndex = -1;
        txtOrgName.Text = null;
        txtOrgID.Text = null;
        if (tvOrganization.SelectedNode != null)
        {
            tvOrganization.SelectedNode.Selected = false;
        }
    }
    protected void tvOrganization_SelectedNodeChanged(Object sender, EventArgs e)
    {
        // Mono raises this event also when Cancel or Add Organization clears the selection;
        // there is no node then (and no edit form to show).
        if (tvOrganization.SelectedNode == null)
            return;
        pnlManageOrg.Visible = true;
        TreeNode node = tvOrganization.SelectedNode;

        lblActionType.Text = "Edit Organization";
        // A top-level node selects the drop-down's first entry; any other node selects its
        // parent's OrgID.
        if (node.Parent == null)
            ddlOrgParent.SelectedIndex = 0;
        else
            ddlOrgParent.SelectedValue = node.Parent.Value;
        OrganizationCDE org = OrganizationBL.GetOrgByOrgID(int.Parse(node.Value));
        txtOrgID.Text = org.OrgID.ToString();
        txtOrgName.Text = org.OrgName;
        // Delete is offered only for an organization with no children.
        if (org.ChildCount == 0)
            btnDelete.Visible = true;
        

    }

    private void Load_OrgsParentDDL()
    {
        // Binds only while the list holds exactly one item, so it loads once and later postbacks
        // keep the bound list.
        if (ddlOrgParent.Items.Count == 1)
        {
            ddlOrgParent.DataSource = OrganizationBL.dsLoadDataSet("SPM_spGetParentOrgs");
            ddlOrgParent.DataBind();
        }
    }

    protected void SubmitClick(Object source, EventArgs e)
    {
        if (Page.IsValid)
        {
            try
            {
                int oID = 0;
                // An empty or non-numeric ID, as left by Add Organization, gives oID 0. An ID
                // loaded from a selected node passes that organization's ID.
                bool isValidID = int.TryParse(txtOrgID.Text, out oID);
                // The parent drop-down's selected value is parsed as an integer parent ID.
                OrganizationBL.UpdateOrgByOrgID(oID, txtOrgName.Text, int.Parse(ddlOrgParent.SelectedValue), Session["loginname"].ToString());

                // The redirect reloads the page so the tree rebuilds with the change. It does not
                // end the request, so no ThreadAbortException reaches the catch block.
                Response.Redirect("~/Admin/Organization.aspx", false);
                
            }
            catch(Exception ex)
            {
                // Exceptions with the "APMError" prefix stay on this page. Any other exception on
                // a non-local request goes to the generic error page.
                string messagePrefix = ex.Message.Substring(0, 8);
                Page p = this.Page;
                CommonProcess.APMErrorHandling(ex, Request.IsLocal, p, Session, Request);
                if (!Request.IsLocal && messagePrefix != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer("~/Errors/GenericErrorPage.htm");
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
                    sb.Append("- "+v.ErrorMessage + "\\n");
                }
            }
            Page p = this.Page;
            CommonProcess.CreateMessageAlert(ref p, sb.ToString(), "errorkey");
        }
    }

    

    protected void DeleteClick(Object source, EventArgs e)
    {
        // Deletes the organization whose ID the edit form holds; the button shows only for a
        // childless organization. The redirect then rebuilds the tree without it.
        OrganizationBL.DeleteOrgByOrgID(int.Parse(txtOrgID.Text));
        Response.Redirect("~/Admin/Organization.aspx");
        
    }
    
}
