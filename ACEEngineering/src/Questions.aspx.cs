/*
 * Lets an administrator edit the questions and answers of one question category, named by the ID
 * query-string value, and send them to the database. Page_Load checks the session user and the
 * admin flag, then binds the category repeater; binding a category fills its nested question and
 * answer repeaters from stored procedures. Each button postback runs rptCategory_Save, which reads
 * every text box back into Questions and Answers tables and adds any requested blank rows. It then
 * writes both tables as XML into in-memory streams and rebinds, so the rebound repeaters read
 * those streams instead of the database. Submit passes the same XML documents to one stored
 * procedure.
 */
using System;
using System.Data;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.XPath;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using Microsoft.ApplicationBlocks.Data;
using Microsoft.ACEEngineering.Utility;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;

public partial class Admin_Risk_Questions : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
  #region Variables

  /// <summary>
  /// Midnight of the current day, stamped as CreatedDate on every question and answer row that
  /// rptCategory_Save builds.
  /// </summary>
  private DateTime dtCreatedDate = DateTime.Now.Date;
  /// <summary>
  /// Connection string named SPMSQL, used by all database calls on this page.
  /// </summary>
  private string strConn = ConfigurationManager.ConnectionStrings["SPMSQL"].ConnectionString.ToString();
  private string strUserID;
  /// <summary>
  /// These streams are instance fields, so each request starts with them empty; the question and
  /// answer streams hold the rows written by rptCategory_Save for dsLoadDataSet and
  /// rptCategory_Submit to read back.
  /// </summary>
  MemoryStream xmlStreamCat = new MemoryStream();
  MemoryStream xmlStreamQues = new MemoryStream();
  MemoryStream xmlStreamAns = new MemoryStream();
  /// <summary>
  /// Carries the question ID of the last answer row bound, so the answers footer can put it on its
  /// add button.
  /// </summary>
  private string strAddQuestionID;
  /// <summary>
  /// Pending action for rptCategory_Save: "AddQuest", "AddAns" or "Delete"; the add branches reset
  /// it to null after inserting one blank row.
  /// </summary>
  private string strAddType;
  /// <summary>
  /// 0 until rptCategory_Save has written the XML streams in this request, then 1, which makes
  /// dsLoadDataSet read the streams instead of the database.
  /// </summary>
  private int intMemLoaded;
  /// <summary>
  /// Set to 1 by rptCategory_Save when a question with text keeps no answer; the submit command
  /// checks it.
  /// </summary>
  private int intAnsMissing;
  private Guid gdCatID;

  #endregion

  protected void Page_Load(object sender, EventArgs e)
  {
    // A missing session user, or one whose Time plus AbsoluteExpiration minutes has passed (Time
    // 10:00 with 30 expires at 10:30), is looked up again by Windows alias.
    if (Session["user"] == null) ValidateUser();
    else
    {
      UserCDE oUser = (UserCDE)Session["user"];
      if (oUser.Time.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpiration"].ToString())) <= DateTime.Now) ValidateUser();
    }
    // Runs on every request, postbacks included, and depends on ValidateUser having filled
    // Session["loginname"].
    bool blIsAdmin = UsersBL.GetUserAdmin(Session["loginname"].ToString());
    if (!blIsAdmin) Response.Redirect("~/Home.aspx");

    try
    {
      // The Guid constructor throws on a missing or malformed ID, which lands in the catch and
      // returns the user to the category list.
      gdCatID = new Guid(Request.QueryString["ID"]);
      strUserID = Session["loginname"].ToString();

      Session["CatID"]= gdCatID;
      Session["CatName"] = null;

        // Only the first request binds here; on postbacks, binding happens through
        // rptCategory_Save.
        if (!Page.IsPostBack)
      {
        // Starts empty, so no question matches an add-answer target until an answers footer button
        // supplies a question ID.
        Session["QuestionID"] = "";
        BindCatRepeater();
      }
    }
    catch (Exception)
    {
        Response.Redirect(Request.ApplicationPath + "/Admin/Risk/Categories.aspx");
    }
  }

  /// <summary>
  /// Lowercases a "domain\alias" name and returns the part after the first backslash: "Domain\User"
  /// gives "user". A name with no backslash leaves a one-element array, and indexing [1] throws.
  /// </summary>
  private string GiveMeAlias(string domainAndAlias)
  {
    domainAndAlias = domainAndAlias.ToLower();
    char[] sepparator = { '\\' };
    string[] domainAndAliasSplit = new string[2];
    domainAndAliasSplit = domainAndAlias.Split(sepparator);

    return domainAndAliasSplit[1];
  }

  private void ValidateUser()
  {
    // The alias comes from the authenticated identity of the current request.
    string strAlias = GiveMeAlias(HttpContext.Current.User.Identity.Name);

    UserCDE oUser = UsersBL.ValidateUser(strAlias);

    // Only an active user is stored in session; any other user is redirected to the no-access
    // page.
    if (oUser.Active)
    {
      Session["user"] = oUser;
      Session["loginname"] = oUser.UserAlias;
    }
    else
    {
      Response.Redirect(Request.ApplicationPath + "/Errors/NoAccess.htm");
    }
  }

  /// <summary>
  /// For some reason the repeater output is not updated with the edits.
  /// So I switched to xml for a memory cache.
  /// </summary>
  protected DataSet dsLoadDataSet(string strStoredProc)
  {
    DataSet dsRetVal = new DataSet();

    // The Guid constructor ignores case, so ToUpper does not change the value; it becomes the ID
    // of the blank question row added below.
    Guid gdNextTempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());
    Guid gdAnsTempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());

    if (strStoredProc == "APM_spgetStagingAnswers")
    {
        // On the first bind of a request the answers come from the database; after
        // rptCategory_Save they come from the XML it wrote.
        if (intMemLoaded == 0)
        {
            dsRetVal = SqlHelper.ExecuteDataset(strConn, CommandType.StoredProcedure, strStoredProc);
        }
        else
        {
            // WriteXml left the stream positioned at its end, so it is rewound before reading.
            // Because the XML was written without a schema, ReadXml infers the columns, and they
            // come back as strings.
            xmlStreamAns.Position = 0;
            XmlTextReader xmlReader = new XmlTextReader(xmlStreamAns);
            dsRetVal.ReadXml(xmlReader);
        }
        // When the source yields no table, an empty Answers table is added, so callers can always
        // use Tables[0].
        if (dsRetVal.Tables.Count == 0) dsRetVal.Tables.Add(dtLoadDataTable("Answers"));
    }
    else if (strStoredProc == "APM_spgetStagingQuestions")
    {
      if (intMemLoaded == 0)
      {
        dsRetVal = SqlHelper.ExecuteDataset(strConn, CommandType.StoredProcedure, strStoredProc);
      }
      else
      {
        xmlStreamQues.Position = 0;
        XmlTextReader xmlReader = new XmlTextReader(xmlStreamQues);
        dsRetVal.ReadXml(xmlReader);
      }
      // The same fallback for questions also seeds one blank question, sequence 1, for the current
      // category, giving the page a row to type into.
      if (dsRetVal.Tables.Count == 0)
      {
          dsRetVal.Tables.Add(dtLoadDataTable("Questions"));
          DataRow rowQuestions = dsRetVal.Tables[0].NewRow();              // Now add 1 of each
          rowQuestions["QuestionID"] = gdNextTempID;
          rowQuestions["QuestionCategoryID"] = gdCatID;
          rowQuestions["QuestionText"] = "";
          rowQuestions["SequenceOrder"] = 1;
          dsRetVal.Tables[0].Rows.InsertAt(rowQuestions, 0);
      }
    }
    else
    {
      // Every other procedure name is always read from the database.
      dsRetVal = SqlHelper.ExecuteDataset(strConn, CommandType.StoredProcedure, strStoredProc);
    }
    return dsRetVal;
  }

  /// <summary>
  /// Builds the empty Questions or Answers schema that rptCategory_Save also uses, so blank rows
  /// bind with the same fields; any other name gives a table with no columns.
  /// </summary>
  protected DataTable dtLoadDataTable(string strTableName)
  {
    DataTable dtRetVal = new DataTable(strTableName);
    if (strTableName == "Questions")
      {
      DataColumn[] arrColumns = new DataColumn[9];
      arrColumns[0] = new DataColumn("QuestionID", System.Type.GetType("System.String"));
      dtRetVal.Columns.Add(arrColumns[0]);
      arrColumns[1] = new DataColumn("QuestionName", System.Type.GetType("System.String"));
      dtRetVal.Columns.Add(arrColumns[1]);
      arrColumns[2] = new DataColumn("QuestionText", System.Type.GetType("System.String"));
      dtRetVal.Columns.Add(arrColumns[2]);
      arrColumns[3] = new DataColumn("QuestionCategoryID", System.Type.GetType("System.String"));
      dtRetVal.Columns.Add(arrColumns[3]);
      arrColumns[4] = new DataColumn("QuestionType", System.Type.GetType("System.Int32"));
      dtRetVal.Columns.Add(arrColumns[4]);
      arrColumns[5] = new DataColumn("Weight", System.Type.GetType("System.Int32"));
      dtRetVal.Columns.Add(arrColumns[5]);
      arrColumns[6] = new DataColumn("SequenceOrder", System.Type.GetType("System.Int32"));
      dtRetVal.Columns.Add(arrColumns[6]);
      arrColumns[7] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
      dtRetVal.Columns.Add(arrColumns[7]);
      arrColumns[8] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
      dtRetVal.Columns.Add(arrColumns[8]);
      }
    if (strTableName == "Answers")
    {
        DataColumn[] arrColumns = new DataColumn[8];
        arrColumns[0] = new DataColumn("QuestionID", System.Type.GetType("System.String"));
        dtRetVal.Columns.Add(arrColumns[0]);
        arrColumns[1] = new DataColumn("AnswerID", System.Type.GetType("System.String"));
        dtRetVal.Columns.Add(arrColumns[1]);
        arrColumns[2] = new DataColumn("AnswerName", System.Type.GetType("System.String"));
        dtRetVal.Columns.Add(arrColumns[2]);
        arrColumns[3] = new DataColumn("AnswerText", System.Type.GetType("System.String"));
        dtRetVal.Columns.Add(arrColumns[3]);
        arrColumns[4] = new DataColumn("AnswerOrder", System.Type.GetType("System.Int32"));
        dtRetVal.Columns.Add(arrColumns[4]);
        arrColumns[5] = new DataColumn("AnswerWt", System.Type.GetType("System.Int32"));
        dtRetVal.Columns.Add(arrColumns[5]);
        arrColumns[6] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
        dtRetVal.Columns.Add(arrColumns[6]);
        arrColumns[7] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
        dtRetVal.Columns.Add(arrColumns[7]);
    }
    return dtRetVal;
  }

  protected void BindCatRepeater()
  {
    // Category rows are always read from the database, never from the XML streams.
    DataSet dsCategory = dsLoadDataSet("APM_spgetStagingCategory");
    DataView dvCategory = dsCategory.Tables[0].DefaultView;
     
     // Session["CatID"] must be non-null here, or ToString throws; Page_Load sets it before its
     // own call.
     if(!String.IsNullOrEmpty(Session["CatID"].ToString()))
    {
        // Narrows the view to the category from the query string by comparing QuestionCategoryID
        // to the Guid's text.
        dvCategory.RowFilter = "QuestionCategoryID = '" + Session["CatID"].ToString() + "'";
    }

    rptCategory.DataSource = dvCategory;
    rptCategory.DataBind();
    // Writes the unfiltered category set, without schema, into xmlStreamCat.
    dsCategory.WriteXml(xmlStreamCat, XmlWriteMode.IgnoreSchema);
  }

  protected void rptCategory_ItemDataBound(object sender, RepeaterItemEventArgs e)
  {
      // Both sets are loaded once per event and then narrowed with RowFilter for each category and
      // each question.
      DataView dvQuestions = dsLoadDataSet("APM_spgetStagingQuestions").Tables[0].DefaultView;
      DataView dvAns = dsLoadDataSet("APM_spgetStagingAnswers").Tables[0].DefaultView;
      Guid gdNextTempID;
      DataRow rowBlank;

      foreach (RepeaterItem item in rptCategory.Items)
      {
          TextBox txtCatID = (TextBox)item.FindControl("txtCatID");
          TextBox txtCatName = (TextBox)item.FindControl("txtCatName");

          string strCatID = txtCatID.Text;
          // RowFilter string comparisons ignore case by default, so the ToUpper does not change
          // which rows match.
          dvQuestions.RowFilter = "QuestionCategoryID='" + strCatID.ToUpper() + "'";

          // Exposes the category being bound through session while its questions bind; both keys
          // are cleared after the loop.
          Session["CatID"] = strCatID;
          Session["CatName"] = txtCatName.Text;

          int intQuestCount = dvQuestions.Count;
          Repeater rptQuestions = (Repeater)item.FindControl("rptQuestions");

          // A category with no questions is bound to a one-row table holding a blank question,
          // sequence 1, so its answer repeater and add buttons still render.
          if (intQuestCount == 0)
          {
              DataTable dtQuestions = new DataTable();
              gdNextTempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());
              dtQuestions = dtLoadDataTable("Questions");                 // Create a blank Datatable.
              rowBlank = dtQuestions.NewRow();              // Now add 1 of each
              rowBlank["QuestionCategoryID"] = strCatID;
              rowBlank["QuestionID"] = gdNextTempID;
              rowBlank["QuestionText"] = "";
              rowBlank["SequenceOrder"] = 1;
              dtQuestions.Rows.InsertAt(rowBlank, 0);
              // From here, dvQuestions points at the one-row table instead of the loaded
              // questions.
              dvQuestions = dtQuestions.DefaultView;
          }

         rptQuestions.DataSource = dvQuestions;
         rptQuestions.DataBind();


            // Display answers

          foreach (RepeaterItem itemQ in rptQuestions.Items)
          {
              DataTable dtAns = new DataTable();
              Guid gdAnsTempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());
              TextBox txtQuestID = (TextBox)itemQ.FindControl("txtQuestID");

              // Each question's answers are found by matching the hidden question ID text against
              // the loaded answer set.
              dvAns.RowFilter = "QuestionID='" + txtQuestID.Text.ToUpper() + "'";

              // When a question has no answers, one blank answer with weight 0 and order 1 is
              // bound to its repeater; dvAns keeps the loaded answers for the later questions.
              if (dvAns.Count == 0)
              {
                  dtAns = dtLoadDataTable("Answers");         // Create a blank Datatable.
                  rowBlank = dtAns.NewRow();                   // Now add a blank set of answers
                  rowBlank["QuestionID"] = txtQuestID.Text;
                  rowBlank["AnswerID"] = gdAnsTempID;
                  rowBlank["AnswerText"] = "";
                  rowBlank["AnswerWt"] = 0;
                  rowBlank["AnswerOrder"] = 1;
                  dtAns.Rows.InsertAt(rowBlank, 0);
              }

              Repeater rptAnswers = (Repeater)itemQ.FindControl("rptAnswers");
              // Binds the filtered answers, or the one-row blank table when nothing matched.
              rptAnswers.DataSource = dvAns.Count == 0 ? dtAns.DefaultView : dvAns;
              rptAnswers.DataBind();
          }
      }
        Session["CatID"] = null;
        Session["CatName"] = null;
    }

    protected void rptQuestions_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
    }

    /// <summary>
    /// Data items bind before the footer, so the footer reads strAddQuestionID from the last item
    /// bound above it.
    /// </summary>
    protected void rptAnswers_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Footer)
        {

            Button AnsAddBtn = (Button)e.Item.FindControl("btnAnsAdd");
            // With answers bound for question Q, the footer button's CommandArgument becomes Q's
            // ID, which rptAnswers_ItemCommand copies into Session["QuestionID"].
            AnsAddBtn.CommandArgument = strAddQuestionID;
        }
        if ((e.Item.ItemType == ListItemType.AlternatingItem) ||(e.Item.ItemType == ListItemType.Item))
        {
            TextBox txtQuestAnsID = (TextBox)e.Item.FindControl("txtQuestAnsID");
            strAddQuestionID = txtQuestAnsID.Text;
        }
    }

  #region Handle Clicks

    /// <summary>
    /// Saves without redirecting and with validation, then sends the questionnaire only when it is
    /// valid and every question has at least one answer.
    /// </summary>
    void rptCategory_ItemCommand(object source, RepeaterCommandEventArgs e)
  {
    // Saves with validation and rebinds first, so intAnsMissing and Page.IsValid reflect the
    // values just posted.
    if (e.CommandName == "submit")
    {
      rptCategory_Save(false, true, false);
      // A missing answer stops the submit even when every validator passed.
      if (intAnsMissing == 1)
      {
        string strMessageText = "All questions must have at least one answer.";
        Page objPage = Page;
        CommonProcess.CreateMessageAlert(ref objPage, strMessageText, "errorkey");
      }

      else if (Page.IsValid)
      {
          // The XML streams were filled by the save above, in this same request, which
          // rptCategory_Submit needs.
          rptCategory_Submit();
      }
    }
  }

  protected void rptQuestions_ItemCommand(object source, RepeaterCommandEventArgs e)
  {
    // Any other command name still saves, leaving strAddType unchanged.
    if (e.CommandName == "AddQuest")
    {
      strAddType = "AddQuest";
    }
    // The save appends one blank question, plus one blank answer for it, to the first category it
    // walks.
    rptCategory_Save(false, true, false);
  }

  protected void rptAnswers_ItemCommand(object source, CommandEventArgs e)
  {
    if (e.CommandName == "AddAns")
    {
      strAddType = "AddAns";
      // The question ID from the footer's CommandArgument picks which question gets the blank
      // answer during the save.
      Session["QuestionID"] = (string)e.CommandArgument;
    }
    rptCategory_Save(false, true, false);
  }

  protected void DeleteBtn_Click(Object sender, CommandEventArgs e)
  {
    if ((string)e.CommandArgument == "Delete")
    {
      // Saving without validation drops every question or answer whose delete box is checked.
      strAddType = "Delete";
      Session["QuestionID"] = "";
      rptCategory_Save(false, false, false);
    }
  }

  protected void CancelBtn_Click(Object sender, CommandEventArgs e)
  {
    // Leaves without saving; edits held only in the page's XML streams are lost.
    Response.Redirect("Categories.aspx");
  }

  #endregion

  /// <summary>
  /// blRedirect false rebinds the page after saving; blValidate runs the page validators first,
  /// skips the save when they fail and makes delete boxes be ignored; blRenumber replaces typed
  /// orders with 1, 2, 3, and so on. Each call here passes false for blRedirect and blRenumber.
  /// </summary>
  private void rptCategory_Save(bool blRedirect, bool blValidate, bool blRenumber)
  {
    bool blIsValid = true;
    // Failed validators are gathered into one alert; "\\n" puts a literal backslash-n into the
    // message text for the alert script.
    if (blValidate)
    {
      Validate();
      if (!Page.IsValid)
      {
        blIsValid = false;
        StringBuilder sb = new StringBuilder("Please correct the following:\\n");
        foreach (IValidator oValidator in Validators)
        {
          if (!oValidator.IsValid)
          {
            sb.Append("- " + oValidator.ErrorMessage + "\\n");
          }
        }
        Page objPage = Page;
        CommonProcess.CreateMessageAlert(ref objPage, sb.ToString(), "errorkey");
      }
    }

    // Reached when validation is off or passed; otherwise nothing is saved or rebound.
    if (blValidate == false || (blValidate && blIsValid))
    {
      // intTest stays 0 and fills QuestionType and Weight of every saved question.
      int intTest = 0;
      int intOrder = 0;
      int intRows = 0;
      int intQOrder = 0;
      int intAnsWt = 0;
      int intOldOrder = 0;

      DataTable dtAnswers = new DataTable("Answers");
      DataTable dtQuestions = new DataTable("Questions");
      // The tables are new, so these column blocks always run and match dtLoadDataTable.
      if (dtQuestions.Columns.Count == 0)
      {
          DataColumn[] arrColumns = new DataColumn[9];
          arrColumns[0] = new DataColumn("QuestionID", System.Type.GetType("System.String"));
          dtQuestions.Columns.Add(arrColumns[0]);
          arrColumns[1] = new DataColumn("QuestionName", System.Type.GetType("System.String"));
          dtQuestions.Columns.Add(arrColumns[1]);
          arrColumns[2] = new DataColumn("QuestionText", System.Type.GetType("System.String"));
          dtQuestions.Columns.Add(arrColumns[2]);
          arrColumns[3] = new DataColumn("QuestionCategoryID", System.Type.GetType("System.String"));
          dtQuestions.Columns.Add(arrColumns[3]);
          arrColumns[4] = new DataColumn("QuestionType", System.Type.GetType("System.Int32"));
          dtQuestions.Columns.Add(arrColumns[4]);
          arrColumns[5] = new DataColumn("Weight", System.Type.GetType("System.Int32"));
          dtQuestions.Columns.Add(arrColumns[5]);
          arrColumns[6] = new DataColumn("SequenceOrder", System.Type.GetType("System.Int32"));
          dtQuestions.Columns.Add(arrColumns[6]);
          arrColumns[7] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
          dtQuestions.Columns.Add(arrColumns[7]);
          arrColumns[8] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
          dtQuestions.Columns.Add(arrColumns[8]);
      }

      // The DataSet names become the root elements of the XML written to the streams.
      DataSet dsQuestions = new DataSet("SPMQuestions");
      dsQuestions.Tables.Add(dtQuestions);

      if (dtAnswers.Columns.Count == 0)
      {
          DataColumn[] arrColumns = new DataColumn[8];
          arrColumns[0] = new DataColumn("QuestionID", System.Type.GetType("System.String"));
          dtAnswers.Columns.Add(arrColumns[0]);
          arrColumns[1] = new DataColumn("AnswerID", System.Type.GetType("System.String"));
          dtAnswers.Columns.Add(arrColumns[1]);
          arrColumns[2] = new DataColumn("AnswerName", System.Type.GetType("System.String"));
          dtAnswers.Columns.Add(arrColumns[2]);
          arrColumns[3] = new DataColumn("AnswerText", System.Type.GetType("System.String"));
          dtAnswers.Columns.Add(arrColumns[3]);
          arrColumns[4] = new DataColumn("AnswerOrder", System.Type.GetType("System.Int32"));
          dtAnswers.Columns.Add(arrColumns[4]);
          arrColumns[5] = new DataColumn("AnswerWt", System.Type.GetType("System.Int32"));
          dtAnswers.Columns.Add(arrColumns[5]);
          arrColumns[6] = new DataColumn("CreatedBy", System.Type.GetType("System.String"));
          dtAnswers.Columns.Add(arrColumns[6]);
          arrColumns[7] = new DataColumn("CreatedDate", System.Type.GetType("System.DateTime"));
          dtAnswers.Columns.Add(arrColumns[7]);
      }

      DataSet dsAnswers = new DataSet("SPMAnswers");
      dsAnswers.Tables.Add(dtAnswers);

      foreach (RepeaterItem itemCat in rptCategory.Items)
      {
        TextBox txtCatID = (TextBox)itemCat.FindControl("txtCatID");
        string strCatIDCat = txtCatID.Text;
        Repeater rptQuestions = (Repeater)itemCat.FindControl("rptQuestions");
        int intCount = 0;
        int intStartOrder = 1;
        // One extra slot because drQuest is indexed by intCount, which is already 1 for the first
        // question.
        intRows = rptQuestions.Items.Count + 1;
        DataRow[] drQuest = new DataRow[intRows];
        foreach (RepeaterItem itemQ in rptQuestions.Items)
        {
            string strNewID = System.Guid.NewGuid().ToString().ToUpper();

            TextBox txtSeqOrder = (TextBox)itemQ.FindControl("txtSeqOrder");
            // Text that fails to parse leaves intOrder at 0.
            bool blQuestion = Int32.TryParse(txtSeqOrder.Text, out intOrder);
            // With renumbering, kept questions get 1, 2, 3 in page order, because intStartOrder
            // grows only when a row is saved.
            if (blRenumber) { intOrder = intStartOrder; }

            TextBox txtQuestID = (TextBox)itemQ.FindControl("txtQuestID");
            string strQuestID = txtQuestID.Text;
            // A question posted without an ID is given a new uppercase Guid, which its answers
            // below also use.
            if (strQuestID == "") { strQuestID = strNewID.ToUpper(); }

            TextBox txtQuestName = (TextBox)itemQ.FindControl("txtQuestionTxt");
            string strQuestionTxt = txtQuestName.Text;
            intCount++;

            CheckBox chkQDelete = (CheckBox)itemQ.FindControl("chkDeleteQuest");
            // When validating, delete boxes are ignored and the question is kept; otherwise a
            // checked box skips the question and all its answers.
            if (chkQDelete.Checked == false || blValidate)
            {
                // A question with empty text is not saved, though its answers still are under its
                // ID.
                if (strQuestionTxt.Length >= 1)
                {
                    drQuest[intCount] = dtQuestions.NewRow();
                    drQuest[intCount]["QuestionID"] = strQuestID;
                    drQuest[intCount]["QuestionName"] = strQuestionTxt;
                    drQuest[intCount]["QuestionText"] = strQuestionTxt;
                    drQuest[intCount]["QuestionCategoryID"] = strCatIDCat;
                    drQuest[intCount]["QuestionType"] = intTest;
                    drQuest[intCount]["Weight"] = intTest;
                    drQuest[intCount]["SequenceOrder"] = intOrder;
                    drQuest[intCount]["CreatedDate"] = dtCreatedDate;
                    drQuest[intCount]["CreatedBy"] = strUserID;
                    dsQuestions.Tables[0].Rows.Add(drQuest[intCount]);
                    intStartOrder += 1;
                }

                int intAnsRow = 0;
                Repeater rptAnswers = (Repeater)itemQ.FindControl("rptAnswers");
                // Counts saved answers from 1, so the value is still 1 after the loop when none
                // were kept.
                int intCountAns = 1;
                int intRow = rptAnswers.Items.Count + 1;
                DataRow[] drAnswers = new DataRow[intRow];
                foreach (RepeaterItem item in rptAnswers.Items)
                {
                    string strAnsID = System.Guid.NewGuid().ToString().ToUpper();

                    TextBox txtOrder = (TextBox)item.FindControl("txtOrder");
                    // A failed parse leaves the order at 0, which still passes the order check
                    // below.
                    bool blAnswer = Int32.TryParse(txtOrder.Text, out intQOrder);
                    if (blRenumber) { intQOrder = intCountAns; }

                    TextBox txtAnswerID = (TextBox)item.FindControl("txtAnswerID");
                    string strAnswerID = txtAnswerID.Text;
                    if (strAnswerID == "") { strAnswerID = strAnsID.ToUpper(); }

                    TextBox txtAnswerText = (TextBox)item.FindControl("txtAnswerText");
                    string strAnswerText = txtAnswerText.Text;

                    TextBox txtAnswerWt = (TextBox)item.FindControl("txtAnswerWt");
                    // A weight that fails to parse is saved as 0.
                    bool blAnswerWt = Int32.TryParse(txtAnswerWt.Text, out intAnsWt);

                    CheckBox chkDelete = (CheckBox)item.FindControl("chkDelete");
                    if (chkDelete.Checked == false || blValidate)
                    {
                      // An answer is kept only when its order is 0 or more and its text is not
                      // empty; a blank answer row is dropped here.
                      if (intQOrder >= 0 & strAnswerText.Length >= 1)
                      {
                          drAnswers[intAnsRow] = dtAnswers.NewRow();
                          drAnswers[intAnsRow]["QuestionID"] = strQuestID;
                          drAnswers[intAnsRow]["AnswerID"] = strAnswerID;
                          drAnswers[intAnsRow]["AnswerName"] = strAnswerText;
                          drAnswers[intAnsRow]["AnswerText"] = strAnswerText;
                          drAnswers[intAnsRow]["AnswerOrder"] = intQOrder;
                          drAnswers[intAnsRow]["AnswerWt"] = intAnsWt;
                          drAnswers[intAnsRow]["CreatedDate"] = dtCreatedDate;
                          drAnswers[intAnsRow]["CreatedBy"] = strUserID;
                          dsAnswers.Tables[0].Rows.Add(drAnswers[intAnsRow]);
                          intCountAns += 1;
                      }
                    }
                    intAnsRow++;
                  }
                  // A question with text but no answer stored (only the blank answer row, or none)
                  // flags the page as invalid for Submit. Once set, the flag is never cleared during
                  // this request.
                  if (intCountAns == 1 && strQuestionTxt.Length >= 1) intAnsMissing = 1;
                  // One past the number of answer items shown: with two answers, a newly added
                  // answer gets order 3.
                  intOldOrder = intAnsRow + 1;
                }

            // Now to add new records up here since we are dealing with repeaters
            if (strAddType == "AddAns" && Session["QuestionID"].ToString() == strQuestID)
            {
                string ItemTempID = System.Guid.NewGuid().ToString().ToUpper();
                DataRow rowAnswers = dtAnswers.NewRow();
                rowAnswers["QuestionID"] = strQuestID;
                rowAnswers["AnswerID"] = ItemTempID;
                rowAnswers["AnswerText"] = "";
                rowAnswers["AnswerWt"] = 0;
                rowAnswers["AnswerOrder"] = intOldOrder;
                // InsertAt appends when the index exceeds the row count; with 2 answers stored,
                // index 23 puts the blank answer at the end.
                dtAnswers.Rows.InsertAt(rowAnswers, (intOldOrder + 20));
                strAddType = null;
            }
        }                         // Done with repeaters

        // Checked after all of a category's questions, so the blank question lands after them.
        if (strAddType == "AddQuest")
        {
            Guid QtempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());
            Guid tempID = new Guid(System.Guid.NewGuid().ToString().ToUpper());

            DataRow rowQuestions = dtQuestions.NewRow();
            rowQuestions["QuestionID"] = QtempID;
            rowQuestions["QuestionCategoryID"] = strCatIDCat;
            rowQuestions["QuestionText"] = "";
            rowQuestions["SequenceOrder"] = intCount + 1;
            // With 3 question items, the blank question gets sequence 4, and index 23 appends it
            // unless the table already holds more rows.
            dtQuestions.Rows.InsertAt(rowQuestions, (intCount + 20));
            strAddType = null;
            // The new question's ID becomes the session target for a later add-answer command.
            Session["QuestionID"] = QtempID;
            DataRow rowAnswers = dtAnswers.NewRow();
            rowAnswers["QuestionID"] = QtempID;
            rowAnswers["AnswerID"] = tempID;
            rowAnswers["AnswerText"] = "";
            rowAnswers["AnswerWt"] = 0;
            rowAnswers["AnswerOrder"] = 1;
            // Seeds the new question with one blank answer, so its answer repeater renders after
            // the rebind.
            dtAnswers.Rows.InsertAt(rowAnswers, intOldOrder);
        }
      }

        // These streams are what dsLoadDataSet reads during the rebind below and what
        // rptCategory_Submit sends.
        dsQuestions.WriteXml(xmlStreamQues, XmlWriteMode.IgnoreSchema);
        dsAnswers.WriteXml(xmlStreamAns, XmlWriteMode.IgnoreSchema);
        // Must be set before BindCatRepeater, or the rebind would reload from the database and
        // lose the edits.
        intMemLoaded = 1;

        dsQuestions.Clear();
        dsAnswers.Clear();
        dsQuestions.Dispose();
        dsAnswers.Dispose();
        
        // The rebind shows the saved rows plus any blank rows added above.
        if (!blRedirect)
        {
            BindCatRepeater();
        }
    }
  }
    private void rptCategory_Submit()
    {
        // Both XML documents are passed with the category ID to one stored procedure, which
        // replaces the questionnaire. myPointConn is never opened; sqlConn carries the command and
        // is closed in the finally block.
        SqlConnection sqlConn = new SqlConnection(strConn);
        // Opened before the try, so a failed open is not handled by the catch below.
        sqlConn.Open();

        // Rewound because WriteXml left both streams at their end; without this, ReadToEnd would
        // return empty text.
        xmlStreamAns.Position = 0;
        xmlStreamQues.Position = 0;
        StreamReader TextAns = new StreamReader(xmlStreamAns);
        StreamReader TextQues = new StreamReader(xmlStreamQues);

        string  XmlAnsDocument = TextAns.ReadToEnd();
        string  XmlQuestDocument = TextQues.ReadToEnd();
 

        SqlConnection myPointConn = new SqlConnection(strConn);
        using (myPointConn)
        {
            try
            {
                // The category ID is read again from the query string; a malformed value throws a
                // FormatException, which this catch does not handle.
                gdCatID = new Guid(Request.QueryString["ID"]);
                SqlCommand cmdLoad = new SqlCommand("SPM_spUploadAdminQuestionnaire", sqlConn);
                cmdLoad.CommandType = System.Data.CommandType.StoredProcedure;
                cmdLoad.Parameters.Add("@QuestionCategoryID", SqlDbType.UniqueIdentifier).Value = gdCatID;
                cmdLoad.Parameters.Add("@XmlAnsDocument", SqlDbType.Xml).Value = XmlAnsDocument;
                cmdLoad.Parameters.Add("@XmlQuestDocument", SqlDbType.Xml).Value = XmlQuestDocument;
                cmdLoad.ExecuteNonQuery();
                // On success the user returns to the category list.
                Response.Redirect(Request.ApplicationPath + "/Admin/Risk/Categories.aspx");
           }
            catch (SqlException sqlExcep)
            {
                // The first eight characters of the database message are compared to "APMError"
                // below.
                string strErr = sqlExcep.Message.Substring(0, 8);
                CommonProcess.APMErrorHandling(sqlExcep, Request.IsLocal, Page, Session, Request);
                // Errors whose message starts with "APMError", and any error on a local request,
                // stay on this page after the error handler runs; others go to the generic error
                // page.
                if (!Request.IsLocal && strErr != "APMError")
                {
                    Server.ClearError();
                    Server.Transfer(Request.ApplicationPath + "/Errors/GenericErrorPage.htm");
                }
            }
            finally
            {
                // Runs on every exit from the try, including the redirect, releasing the readers
                // and the connection.
                TextAns.Close();
                TextQues.Close();
                sqlConn.Close();
            }
        }
    }
    #region Additional Page_Init Code

    override protected void OnInit(EventArgs e)
  {
    base.OnInit(e);
    // Attaches the category command handler during Init, before postback events are raised.
    this.rptCategory.ItemCommand += new RepeaterCommandEventHandler(rptCategory_ItemCommand);
  }

  #endregion
}
