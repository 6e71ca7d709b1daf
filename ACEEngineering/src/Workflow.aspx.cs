/*
 * Loads the active workflow, its lifecycles and its tasks, shows them in text boxes and nested
 * repeaters, and sends the edits to the database as three XML documents. On the first request the
 * data comes from the database. Save rebuilds all three sets from the form with fresh upper-case
 * GUIDs and writes them into memory streams. It then sets a flag so that the same binding methods
 * read back from those streams. Submit runs Save first and then uploads the three stream contents
 * through one stored procedure call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.ACEEngineering.Utility;

public partial class Admin_Workflow_Workflow : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    #region ClassLevel Declared Variables
    /// <summary>
    /// 0 makes dsLoadDataSet query the database; WorkFlow_Save sets it to 1 so later loads in the
    /// same request read the XML streams instead. The page object is created anew for each request,
    /// so this flag and the streams start empty every time.
    /// </summary>
    int intMemLoaded = 0;
    string strUserID;
    /// <summary>
    /// Today's date as a culture-formatted short date string, with no time part. It is assigned
    /// into DateTime columns, which parse it back into a date at midnight.
    /// </summary>
    string dtCreatedDate = DateTime.Now.Date.ToShortDateString();
    string strConn = System.Configuration.ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString;
    /// <summary>
    /// Holds the workflow, lifecycle and task XML that WorkFlow_Save writes, in that order.
    /// dsLoadDataSet and WorkFlow_Submit read them back.
    /// </summary>
    MemoryStream xmlStreamWF = new MemoryStream();
    MemoryStream xmlStreamLC = new MemoryStream();
    MemoryStream xmlStreamTS = new MemoryStream();
    #endregion

    #region Page Methods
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
            // The session lasts at most AbsoluteExpiration minutes (an app setting) from the
            // user's stored Time; after that the user is looked up again. Example: Time 09:00 and
            // setting 60 means revalidation at or after 10:00.
            if (user.Time.AddMinutes(int.Parse(System.Configuration.ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now)
            {
                //Validate User
                ValidateUser();
            }
        }

        // By this point ValidateUser has set loginname, or it has redirected an inactive user away
        // (which ends the request). Non-admins are sent to the home page.
        bool blnAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
        if (blnAdmin == false)
            Response.Redirect("~/Home.aspx");

        // Kept in a field because WorkFlow_Save stamps it into every CreatedBy and ModifiedBy
        // column.
        strUserID = Session["loginname"].ToString();
        // Binding from the database happens only on the first GET. On postbacks the repeaters are
        // rebuilt from view state, so WorkFlow_Save can read what the user typed.
        if (this.Page.IsPostBack == false)
        {
            BindWorkFlow();
            BindRepeater();
        }
    }

    /// <summary>
    /// Lower-cases a "DOMAIN\alias" identity name and returns the part after the first backslash.
    /// Example: "CORP\JDoe" splits into "corp" and "jdoe", and "jdoe" is returned.
    /// </summary>
    private string GiveMeAlias(string domainAndAlias)
    {
        domainAndAlias = domainAndAlias.ToLower();
        char[] separator = { '\\' };
        String[] parts = new String[2];
        // Split replaces the two-slot array made above; the number of parts depends on the number
        // of backslashes.
        parts = domainAndAlias.Split(separator);
        return parts[1];
    }

    /// <summary>
    /// Method to Validate the user against the AD Auth is success
    /// </summary>    
    private void ValidateUser()
    {
        // The Windows identity name is reduced to the alias that UsersBL.ValidateUser looks up.
        string LoginName = GiveMeAlias(HttpContext.Current.User.Identity.Name);
        UserCDE _returnCDE = UsersBL.ValidateUser(LoginName);

        // Only an active user gets the session entries; anyone else is redirected before Page_Load
        // reads Session["loginname"].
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

    #region WorkFlow Binding
    /// <summary>
    /// this method binds the data of workflow
    /// </summary>
    protected void BindWorkFlow()
    {
        // Reads the first row of the active workflow and fills the ID, name and description boxes.
        // BindRepeater filters lifecycles by the ID box, so this must run first.
        DataTable dtWorkFlow = new DataTable();
        // Get the WorkFlow Details
        dtWorkFlow = dsLoadDataSet("SPM_spGetActiveWorkflow").Tables[0];

        // With no workflow row the boxes keep their current text.
        if (dtWorkFlow.Rows.Count != 0)
        {
            // Bind text Box values
            this.txtWkfwID.Text = dtWorkFlow.Rows[0]["WorkflowID"].ToString();
            this.txtWkfwName.Text = dtWorkFlow.Rows[0]["WorkFlowName"].ToString();
            this.txtWorkFlowDesc.Text = dtWorkFlow.Rows[0]["Description"].ToString();
        }
    }
    #endregion

    #region LifeCycle and Tasks Binding
    /// <summary>
    /// Binds one lifecycle repeater item per lifecycle of the workflow in txtWkfwID, plus a blank
    /// item for a new entry. Each item then gets its own task repeater with the tasks of that
    /// lifecycle, plus one blank task item.
    /// </summary>
    protected void BindRepeater()
    {
        #region Bind LifeCycles
        // Saved IDs are upper-case GUIDs, so the filter values below are upper-cased to match.
        // AddNew appends an empty row to the view, and that row renders as the blank entry.
        DataView dvLifeCycles = dsLoadDataSet("SPM_spGetLifeCycles").Tables[0].DefaultView;
        //Apply Filters to dvLifeCycles
        dvLifeCycles.RowFilter = "WorkFlowID='" + txtWkfwID.Text.ToUpper() + "'";

        //Insert a new row
        dvLifeCycles.AddNew();

        // Setting the Repeater values.
        rptLifeCycles.DataSource = dvLifeCycles;
        // The task loop depends on this bind, because it reads each item's txtLCID box to pick
        // that lifecycle's tasks.
        rptLifeCycles.DataBind();
        #endregion

        // Find teh Tasks Repeater associated to this LifeCycle.
        foreach (RepeaterItem rptLifeCyclesItem in rptLifeCycles.Items)
        {
            #region Bind Tasks

            // The task set is loaded again for every lifecycle item, and each copy is filtered to
            // a single lifecycle.
            DataView dvTasks = dsLoadDataSet("SPM_spGetTasks").Tables[0].DefaultView;
            TextBox txtLCID = (TextBox)rptLifeCyclesItem.FindControl("txtLCID");

            //Apply Filters to dvTasks
            dvTasks.RowFilter = "LifeCycleID='" + txtLCID.Text.ToUpper() + "'";

            //Insert a new row
            dvTasks.AddNew();

            // Bind the Repeater for Tasks
            Repeater rptTaskItem = (Repeater)rptLifeCyclesItem.FindControl("rptTaskItems"); 
            rptTaskItem.DataSource = dvTasks;
            rptTaskItem.DataBind();
            # endregion
        }
    }
    #endregion

    #region Load DataSet
    /// <summary>
    /// This method is used to load the dataset.
    /// First member load, it will fetch the data from SPM Storage system
    /// then on have In-Memory loading of the dataset.
    /// </summary>
    /// <param name="strStoredProc">The name of the Stored Proc</param>
    /// <returns>Dataset</returns>
    protected DataSet dsLoadDataSet(string strStoredProc)
    {
        // Each call returns a new DataSet, so filters and added rows on one result do not affect
        // another.
        DataSet DS = new DataSet();
        if (intMemLoaded == 0)
        {
            // The procedure name alone is sent as command text, and SQL Server runs it as a
            // procedure call with no parameters.
            using (SqlConnection myConnection = new SqlConnection(strConn))
            {
                myConnection.Open();
                SqlDataAdapter myAdapter = new SqlDataAdapter(strStoredProc, myConnection);
                myAdapter.Fill(DS);
                myConnection.Close();
            }
        }
        else
        {
            // The procedure name selects the stream; any name other than the first two reads the
            // task stream.
            if (strStoredProc == "SPM_spGetActiveWorkflow")
            {
                // The position is reset because writing, or an earlier read, leaves the stream at
                // its end.
                xmlStreamWF.Position = 0;
                // The XML carries no schema, so ReadXml infers the columns from the elements and
                // reads their values as strings.
                XmlTextReader xmlread = new XmlTextReader(xmlStreamWF);
                DS.ReadXml(xmlread);
            }
            else if (strStoredProc == "SPM_spGetLifeCycles")
            {
                xmlStreamLC.Position = 0;
                XmlTextReader xmlread = new XmlTextReader(xmlStreamLC);
                DS.ReadXml(xmlread);
            }
            else
            {
                xmlStreamTS.Position = 0;
                XmlTextReader xmlread = new XmlTextReader(xmlStreamTS);
                DS.ReadXml(xmlread);
            }
            // A table written with no rows reads back as no table at all; the stored procedure's
            // columns, without its rows, stand in for it.
            if (DS.Tables.Count == 0)
            {
                // The procedure is run again only for its column layout, so the RowFilter
                // expressions in BindRepeater still find the WorkFlowID and LifeCycleID columns.
                new SqlDataAdapter(strStoredProc, strConn).Fill(DS);
                DS.Clear();
            }
        }

        return DS;
    }
    #endregion

    #region Save
    /// <summary>
    /// this method is used to save the data aith in memory
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void WorkFlow_Save(object sender, EventArgs e)
    {
        // Runs the page validators explicitly so Page.IsValid is set here; WorkFlow_Submit checks
        // the same flag after calling this method.
        Validate();
        if (!Page.IsValid)
        {
            // "\\n" puts a backslash and an n into the text, not a newline character.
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
        else
        {
            int intLifeCycles = 0;
            int intLifeCycleIndex = 0;
            // Every new workflow, lifecycle and task row is written with Status or Active set to
            // 1.
            int intStatus = 1;

            #region Workflow Parent Table create
            // The table names and DataSet names become the element names of the written XML. For
            // example, the root element is SPMMasterWorkFlow and each row is a Workflow element,
            // so renaming them changes the documents that the upload procedure receives.
            DataTable dtWorkFlow = new DataTable("Workflow");
            DataColumn[] wfColumns = new DataColumn[6];

            wfColumns[0] = new DataColumn("WorkFlowID", System.Type.GetType("System.String"));
            dtWorkFlow.Columns.Add(wfColumns[0]);

            wfColumns[1] = new DataColumn("WorkFlowName", System.Type.GetType("System.String"));
            dtWorkFlow.Columns.Add(wfColumns[1]);

            wfColumns[2] = new DataColumn("Description", System.Type.GetType("System.String"));
            dtWorkFlow.Columns.Add(wfColumns[2]);
            
            wfColumns[3] = new DataColumn("Status", System.Type.GetType("System.Int32"));
            dtWorkFlow.Columns.Add(wfColumns[3]);

            wfColumns[4] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
            dtWorkFlow.Columns.Add(wfColumns[4]);

            wfColumns[5] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
            dtWorkFlow.Columns.Add(wfColumns[5]);

            DataSet dsSPMMasterWorkFlow = new DataSet("SPMMasterWorkFlow");
            dsSPMMasterWorkFlow.Tables.Add(dtWorkFlow);
            #endregion
            
            #region LifeCycles Parent Table create
            DataTable dtLifeCycles = new DataTable("LifeCycles");
            DataColumn[] lifeCyclesColumns = new DataColumn[10];

            lifeCyclesColumns[0] = new DataColumn("WorkFlowID", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[0]);

            lifeCyclesColumns[1] = new DataColumn("LifeCycleID", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[1]);

            lifeCyclesColumns[2] = new DataColumn("Active", System.Type.GetType("System.Int32"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[2]);

            lifeCyclesColumns[3] = new DataColumn("LifeCycleName", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[3]);

            lifeCyclesColumns[4] = new DataColumn("Description", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[4]);

            lifeCyclesColumns[5] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[5]);

            lifeCyclesColumns[6] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[6]);

            lifeCyclesColumns[7] = new DataColumn("ModifiedBy", System.Type.GetType("System.String"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[7]);

            lifeCyclesColumns[8] = new DataColumn("ModifiedDate", System.Type.GetType("System.DateTime"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[8]);

            lifeCyclesColumns[9] = new DataColumn("Order", System.Type.GetType("System.Int32"));
            dtLifeCycles.Columns.Add(lifeCyclesColumns[9]);

            DataSet dsSPMLifeCycles = new DataSet("SPMMasterLifeCycle");
            dsSPMLifeCycles.Tables.Add(dtLifeCycles);
            #endregion

            #region Tasks Repeater Table create
            DataTable dtTasks = new DataTable("Tasks");
            DataColumn[] TasksColumns = new DataColumn[7];

            TasksColumns[0] = new DataColumn("TaskID", System.Type.GetType("System.String"));
            dtTasks.Columns.Add(TasksColumns[0]);

            TasksColumns[1] = new DataColumn("LifeCycleID", System.Type.GetType("System.String"));
            dtTasks.Columns.Add(TasksColumns[1]);

            TasksColumns[2] = new DataColumn("TaskName", System.Type.GetType("System.String"));
            dtTasks.Columns.Add(TasksColumns[2]);

            TasksColumns[3] = new DataColumn("Description", System.Type.GetType("System.String"));
            dtTasks.Columns.Add(TasksColumns[3]);

            TasksColumns[4] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
            dtTasks.Columns.Add(TasksColumns[4]);

            TasksColumns[5] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
            dtTasks.Columns.Add(TasksColumns[5]);

            TasksColumns[6] = new DataColumn("Active", System.Type.GetType("System.Int32"));
            dtTasks.Columns.Add(TasksColumns[6]);

            DataSet dsSPMTasks = new DataSet("SPMTasks");
            dsSPMTasks.Tables.Add(dtTasks);
            #endregion

            #region Generate WorkFlow XML
            // Generate GUID for the WorkFlowID.
            Guid gwfID = Guid.NewGuid();
            // A new ID on every save, so the saved workflow never reuses the ID shown in
            // txtWkfwID; lifecycles and tasks also get fresh IDs below.
            String strWFID = gwfID.ToString().ToUpper();

            // Get the WorkFlow Details
            String strWFName = txtWkfwName.Text;
            String strWFDescription = txtWorkFlowDesc.Text;

            // An empty workflow name adds no rows to any of the three tables, but empty documents
            // are still written to the streams below.
            if (!String.IsNullOrEmpty(strWFName))
            {
                DataRow drWorkFlow = dtWorkFlow.NewRow();
                drWorkFlow["WorkFlowID"] = strWFID;
                drWorkFlow["WorkFlowName"] = strWFName;
                drWorkFlow["Description"] = strWFDescription;
                drWorkFlow["Status"] = intStatus;
                drWorkFlow["CreatedDate"] = dtCreatedDate;
                drWorkFlow["CreatedBy"] = strUserID;
                dtWorkFlow.Rows.Add(drWorkFlow);
                // The row arrays have one slot per repeater item plus one spare. Each index moves
                // forward once per item, skipped or not, so it stays within range.
                intLifeCycles = rptLifeCycles.Items.Count + 1;
            #endregion
                DataRow[] drLifeCycles = new DataRow[intLifeCycles];

                #region Generate LifeCycle XML
                
                foreach (RepeaterItem rptLifeCyclesItem in rptLifeCycles.Items)
                {
                    // Generate GUID for the LifeCycleID.
                    gwfID = Guid.NewGuid();
                    // This ID is created before the name check and also serves as the LifeCycleID
                    // of this item's tasks.
                    String strLCID = gwfID.ToString().ToUpper();

                    // Get the LifeCylce Details

                    TextBox txtLCName = (TextBox)rptLifeCyclesItem.FindControl("txtLifeCycleName");
                    String strLCName = txtLCName.Text;

                    TextBox txtLCDesc = (TextBox)rptLifeCyclesItem.FindControl("txtLifecycleDesc");
                    String strLCDescription = txtLCDesc.Text;

                    // Unnamed lifecycles, including the blank item BindRepeater adds, are left
                    // out.
                    if (!String.IsNullOrEmpty(strLCName))
                    {
                        drLifeCycles[intLifeCycleIndex] = dtLifeCycles.NewRow();
                        drLifeCycles[intLifeCycleIndex]["WorkFlowID"] = strWFID;
                        drLifeCycles[intLifeCycleIndex]["LifeCycleID"] = strLCID;
                        drLifeCycles[intLifeCycleIndex]["Active"] = intStatus;
                        drLifeCycles[intLifeCycleIndex]["LifeCycleName"] = strLCName;
                        drLifeCycles[intLifeCycleIndex]["Description"] = strLCDescription;
                        drLifeCycles[intLifeCycleIndex]["CreatedDate"] = dtCreatedDate;
                        drLifeCycles[intLifeCycleIndex]["CreatedBy"] = strUserID;
                        drLifeCycles[intLifeCycleIndex]["ModifiedBy"] = strUserID;
                        drLifeCycles[intLifeCycleIndex]["ModifiedDate"] = dtCreatedDate;
                        // Order follows the position in the repeater, and intLifeCycleIndex is
                        // incremented even for skipped rows, so skipping an empty lifecycle leaves
                        // a gap. Example: if items 1 and 3 are named, they get Order 1 and 3.
                        drLifeCycles[intLifeCycleIndex]["Order"] = intLifeCycleIndex + 1;
                        dtLifeCycles.Rows.Add(drLifeCycles[intLifeCycleIndex]);
                        
                    }
                    intLifeCycleIndex++;
                    #endregion
                    #region Generate Tasks XML

                    Repeater rptTaskItems = (Repeater)rptLifeCyclesItem.FindControl("rptTaskItems");              
                    
                    // Get the count of the Repeater, to know how many loops for Tasks.
                    int intItemCountTS = 0;
                    // Sized like the lifecycle array, with one slot per task item plus one.
                    intItemCountTS = rptTaskItems.Items.Count + 1;

                    int intIncTS = 0;
                    DataRow[] drTasks = new DataRow[intItemCountTS];
                    foreach (RepeaterItem rptTaskItemsItem in rptTaskItems.Items)
                    {
                        // Generate GUID for the TaskID.
                        gwfID = Guid.NewGuid();
                        String strTSID = gwfID.ToString().ToUpper();

                        // Get the Task Details
                        TextBox txtTSName = (TextBox)rptTaskItemsItem.FindControl("txtTSName");
                        String strTSName = txtTSName.Text;

                        TextBox txtTSDesc = (TextBox)rptTaskItemsItem.FindControl("txtTSDesc");
                        String strTSDesc = txtTSDesc.Text;


                        // Tasks of a lifecycle skipped for having no name are left out with it.
                        if (!String.IsNullOrEmpty(strTSName) && !String.IsNullOrEmpty(strLCName))
                        {
                            // Only named tasks under a named lifecycle get a row; the blank task
                            // item is skipped by its empty name.
                            drTasks[intIncTS] = dtTasks.NewRow();
                            drTasks[intIncTS]["TaskID"] = strTSID;
                            // Each task links to the new GUID of its lifecycle.
                            drTasks[intIncTS]["LifeCycleID"] = strLCID;
                            drTasks[intIncTS]["Active"] = intStatus;
                            drTasks[intIncTS]["TaskName"] = strTSName;
                            drTasks[intIncTS]["Description"] = strTSDesc;
                            drTasks[intIncTS]["CreatedDate"] = dtCreatedDate;
                            drTasks[intIncTS]["CreatedBy"] = strUserID;
                            dtTasks.Rows.Add(drTasks[intIncTS]);
                        }
                        intIncTS++;
                    }
                    #endregion
                }



            }



            // IgnoreSchema writes only the data. DateTime values come out as XML dates with a time
            // and a UTC offset, and WorkFlow_Submit later trims that part away.
            dsSPMMasterWorkFlow.WriteXml(xmlStreamWF, XmlWriteMode.IgnoreSchema);
            dsSPMLifeCycles.WriteXml(xmlStreamLC, XmlWriteMode.IgnoreSchema);
            dsSPMTasks.WriteXml(xmlStreamTS, XmlWriteMode.IgnoreSchema);

            // From here on, dsLoadDataSet reads the streams just written, so the rebind shows the
            // saved data with its new IDs plus fresh blank items.
            intMemLoaded = 1;
            BindWorkFlow();
            BindRepeater();
        }
    }
    #endregion
    #region Submit
    protected void WorkFlow_Submit(object sender, EventArgs e)
    {
        // If validation fails, Save only shows an alert and writes nothing; nothing is uploaded.
        WorkFlow_Save(sender, e);
        // Save has just filled the three streams, unless validation failed.
        if (!Page.IsValid)
            return;

        SqlConnection objConn = new SqlConnection(strConn);
        objConn.Open();

        // Save's write left each stream at its end; reading starts from the beginning.
        xmlStreamWF.Position = 0;
        xmlStreamLC.Position = 0;
        xmlStreamTS.Position = 0;
        StreamReader sRead = new StreamReader(xmlStreamWF);
        StreamReader sReadLC = new StreamReader(xmlStreamLC);
        StreamReader sReadTS = new StreamReader(xmlStreamTS);
        String sXmlDocWF = sRead.ReadToEnd();
        String sXmlDocLC = sReadLC.ReadToEnd();
        String sXmlDocTS = sReadTS.ReadToEnd();

        // Disposing a StreamReader also disposes its MemoryStream, so the streams cannot be read
        // again after this.
        sRead.Dispose();
        sReadLC.Dispose();
        sReadTS.Dispose();

        // Removes a midnight time with a negative offset of one to nine hours, so only the date
        // remains. Example: a value ending "T00:00:00-05:00" is cut back to its date part. Other
        // offsets do not match the pattern and are left in place.
        sXmlDocWF = Regex.Replace(sXmlDocWF, "T00:00:00-0[0-9]:00", "");
        sXmlDocLC = Regex.Replace(sXmlDocLC, "T00:00:00-0[0-9]:00", "");
        sXmlDocTS = Regex.Replace(sXmlDocTS, "T00:00:00-0[0-9]:00", "");

        try
        {
            SqlCommand spmSubmit = new SqlCommand("SPM_spUploadWorkFlowLifeCycles", objConn);
            spmSubmit.CommandType = CommandType.StoredProcedure;

            // The three documents go in as typed XML parameters of one procedure call, which does
            // the database writes.
            spmSubmit.Parameters.Add("@XmlWFDocument", SqlDbType.Xml).Value = sXmlDocWF;
            spmSubmit.Parameters.Add("@XmlLCDocument", SqlDbType.Xml).Value = sXmlDocLC;
            spmSubmit.Parameters.Add("@XmlTSDocument", SqlDbType.Xml).Value = sXmlDocTS;

            spmSubmit.ExecuteNonQuery();
            spmSubmit.Dispose();

            // Only a successful upload goes on to the home page; the redirect does not end the
            // request, so no ThreadAbortException reaches the catch block.
            Response.Redirect(Request.ApplicationPath + "/Home.aspx", false);
        }
        catch (Exception myex)
        {
            // The first eight characters of the message are compared with "APMError" to tell the
            // application's own errors from any other exception.
            String strError = myex.Message.Substring(0, 8);
            Page _page = this.Page;
            CommonProcess.APMErrorHandling(myex, Request.IsLocal, _page, Session, Request);
            // Off the local machine, errors other than APMError replace the page with the generic
            // error page. Otherwise CommonProcess.APMErrorHandling's handling stands and the page
            // renders.
            if (!Request.IsLocal && strError != "APMError")
            {
                Server.ClearError();
                Server.Transfer("~/Errors/GenericErrorPage.htm");
            }

        }
        finally
        {
            // Closes the connection whether the upload succeeded or threw.
            objConn.Close();            
        }
    }
    #endregion
}
