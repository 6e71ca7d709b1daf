/*
 * Advanced-search user control that lists applications filtered by attributes, name, score
 * threshold and organization. The search criteria live in ViewState: btnSearch_Click writes them,
 * obdsAppList_Selecting reads them as the data source's five input parameters, and
 * gridAppList_Sorting adds the sort expression. Before leaving for an application page, RowCommand
 * copies the criteria and the grid page into an AdvSearchCDE in Session["search"]. On a later
 * first load, Page_Load restores the controls and the grid from that object and then clears it.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;

public partial class Controls_SPMSearch : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            this.GetAttributes();
            this.GetScores();
            this.GetOrgNameList();
            this.gridAppList.Visible = false;

            // Starting the sort key as empty means the Selecting handler can call ToString on it
            // before any column has been sorted.
            this.ViewState["exprAndDir"] = string.Empty;

            // Restore prior search results
            AdvSearchCDE asCDE = (AdvSearchCDE)Session["search"];
            // A restore needs both the saved search and the fView session entry. Whether or not it
            // happens, both entries are cleared below, so the next visit starts blank. During a
            // restore, every attribute whose value appears in the saved comma list is selected
            // again.
            if (asCDE != null && Session["fView"] != null)
            {
                // Clear the session
                Session["search"] = null;

                // Restore the selected options
                for (int i = 0; i < lstAttributes.Items.Count; i++)
                    if (asCDE.Attributes.Contains(lstAttributes.Items[i].Value)) 
                        lstAttributes.Items[i].Selected = true;
                
                this.txtAppName.Text = asCDE.ApplicatioName;
                this.drpThreshold.SelectedValue = asCDE.Score.ToString();
                this.drpOrganization.SelectedValue = asCDE.Organization.ToString();

                // Reload the search settings
                string AttributeValues = CommonProcess.GetCommaSeparatedValuesofSelectedItems(this.lstAttributes);
                // The ViewState criteria are rebuilt from the restored controls, because the
                // Selecting handler reads only ViewState and not the controls.
                this.ViewState["enabledatt"] = AttributeValues.Trim();
                this.ViewState["app"] = txtAppName.Text;
                this.ViewState["threshold"] = this.drpThreshold.SelectedValue;
                this.ViewState["organization"] = this.drpOrganization.SelectedValue;
                this.ViewState["exprAndDir"] = asCDE.SortExpr;

                this.gridAppList.Visible = true;
                // The saved page index is set before DataBind, so the grid reopens on the page the
                // user left.
                this.gridAppList.PageIndex = asCDE.Page;
                this.gridAppList.DataBind();

                // This is a bit ridiculous, but for some reason data doesn't load the first time..
                if (this.gridAppList.Rows.Count == 0 && this.gridAppList.PageCount >= 1)
                {
                    this.gridAppList.DataBind();
                }          
            }
            // Clear the session
            Session["fView"] = null;
            Session["search"] = null;
        }
    }

    private void GetOrgNameList()
    {
        // Each returned element is cast to ListItem in the foreach; an element of any other type
        // throws InvalidCastException.
        ArrayList items = SearchBL.GetOrganizationsDDL();
        foreach (ListItem li in items)
        {
            this.drpOrganization.Items.Add(li);
        }
        this.drpOrganization.SelectedIndex = 0;
        this.drpOrganization.DataBind();
    }

    private void GetAttributes()
    {
        ArrayList items = SearchBL.GetAttributes();

        foreach (ListItem li in items)
        {
            lstAttributes.Items.Add(li);
        }
        // An index of -1 clears any selection, so a new search starts with no attributes chosen.
        lstAttributes.SelectedIndex = -1;
        lstAttributes.DataBind();
    }

    private void GetScores()
    {
        ArrayList items = new ArrayList();
        items = SearchBL.GetThresholdScores();

        foreach (ListItem li in items)
        {
            drpThreshold.Items.Add(li);
        }
        this.drpThreshold.SelectedIndex = 0;
        this.drpThreshold.DataBind();

        // Set the threshold text to greater than
        if (!(this.drpThreshold.Items.Count == 1))
        {
            // Only the second item gets the suffix, for example "50" becomes "50 (or greater)";
            // when the list has exactly one item, nothing changes.
            string s = this.drpThreshold.Items[1].Text;
            this.drpThreshold.Items[1].Text = s + " (or greater)";
        }
    }

    protected void obdsAppList_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        // Each parameter is set by position, 0 to 4. An empty attribute list and an empty name are
        // passed as null; threshold and organization are parsed as integers, so a non-numeric
        // value throws FormatException. All four criteria keys must already be in ViewState, or
        // ToString fails on null.
        if (string.IsNullOrEmpty(this.ViewState["enabledatt"].ToString()))
            e.InputParameters[0] = null;
        else
            e.InputParameters[0] = this.ViewState["enabledatt"].ToString();

        if (this.ViewState["app"].ToString().Length > 0)
            e.InputParameters[1] = this.ViewState["app"].ToString();
        else
            e.InputParameters[1] = null;

        e.InputParameters[2] = Convert.ToInt32(this.ViewState["threshold"].ToString());
        e.InputParameters[3] = Convert.ToInt32(this.ViewState["organization"].ToString());
        e.InputParameters[4] = this.ViewState["exprAndDir"].ToString();
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        // The list keeps its trailing comma, for example "2,5,"; no selection stores an empty
        // string, which the Selecting handler turns into null.
        this.ViewState["enabledatt"] = CommonProcess.GetCommaSeparatedValuesofSelectedItems(this.lstAttributes);
        this.ViewState["app"] = txtAppName.Text;
        this.ViewState["threshold"] = this.drpThreshold.SelectedValue;
        this.ViewState["organization"] = this.drpOrganization.SelectedValue;

        this.gridAppList.Visible = true;
        // A new search always starts on the first page, whatever page the grid showed before.
        this.gridAppList.PageIndex = 0;
        this.gridAppList.DataBind();
    }

    public void gridAppList_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            //Trim the string because SQLDateTime is overflowing
            string tmp_time = e.Row.Cells[4].Text;
            // Removes a midnight time from column 4, so "1/5/2007 12:00AM" becomes "1/5/2007"; any
            // other time is left as it is.
            e.Row.Cells[4].Text = tmp_time.Replace(" 12:00AM", "");
        }
    }

    public void gridAppList_Sorting(object sender, GridViewSortEventArgs e)
    {
        string exp = null;
        
        string direction = string.Empty;
        
        // Only a descending sort adds "DESC". Ascending leaves a trailing space that Trim removes,
        // so "Name " is stored as "Name"; the Selecting handler passes the stored value as
        // parameter 4.
        if (e.SortDirection.ToString().Contains("Desc")) direction = "DESC";    

        exp = e.SortExpression + " " + direction;

        this.ViewState["exprAndDir"] = exp.Trim();
    }

    protected void obdsASearch_Selected(object sender, ObjectDataSourceStatusEventArgs e)
    {
        // Only the Int32 return, which is the record count, updates the caption; row-data returns
        // and the null of a failed select are ignored.
        if(e.ReturnValue is Int32)
        {
            int records = (int)e.ReturnValue;
            gridAppList.Caption = "Advanced Search Results - " + records + " record(s) found";
        }
    }

    public void gridAppList_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "select")
        {
            // Save the state of the search prior to navigating away
            AdvSearchCDE curSearch = new AdvSearchCDE();
            // The same five ViewState criteria and the grid page are saved, so Page_Load can
            // rebuild the same search when the user comes back. Int32.Parse and Convert.ToInt32
            // throw if the stored values are not numeric.
            curSearch.Attributes = ViewState["enabledatt"].ToString();
            curSearch.ApplicatioName = ViewState["app"].ToString();
            curSearch.Score = Int32.Parse(ViewState["threshold"].ToString());
            curSearch.Organization = Convert.ToInt32(ViewState["organization"].ToString());
            curSearch.Page = this.gridAppList.PageIndex;
            curSearch.SortExpr = ViewState["exprAndDir"].ToString();

            Session["search"] = curSearch;

            // Nav to the current app view page
            Response.Redirect("~/Application/ApplicationDataEntryView.aspx?id=" + e.CommandArgument);
        }
    }

}
