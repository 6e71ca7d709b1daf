/*
 * Drives the risk-assessment admin pages as a signed-in admin through SiteClient, then checks the
 * results both in the returned HTML and through the business-layer classes. Each test makes its
 * own category with a random name from NewName. AddCategory reads the new category's id out of the
 * grid's link, and AddQuestions fills the category with two questions by replaying the postbacks a
 * person would make. Row turns that id into the grid row index that the Edit and Delete postback
 * arguments need. Tests that keep their category delete it in a finally block, and the publishing
 * test also republishes staging when it can.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Xunit;

namespace SPM.Tests
{
    // Admin/Risk/Categories.aspx and Questions.aspx over HTTP: staging categories, their questions
    // and answers, publishing. Publishing and creating staging replace a whole copy of the
    // assessment; test classes that publish too can join the "Assessment" collection to run apart.
    [Collection("Assessment")]
    public class AssessmentTests
    {
        const string Cats = "/Admin/Risk/Categories.aspx";
        /// <summary>
        /// Full name of the categories GridView, used as the postback event target for its row
        /// commands; the row index travels in __EVENTARGUMENT.
        /// </summary>
        const string Grid = "ctl00$ContentPlaceHolder1$gridCategory";
        /// <summary>
        /// Name prefix for controls in the first category's question repeater: ctl01 is the first
        /// question row and ctl02 the second, and within each question rptAnswers$ctl00 and ctl01
        /// are its first and second answer rows.
        /// </summary>
        const string Q = "rptCategory$ctl00$rptQuestions$";
        /// <summary>
        /// The Submit button's name lies under rptCategory$ctl01, a different repeater item from
        /// the questions' ctl00.
        /// </summary>
        const string Submit = "rptCategory$ctl01$btnSubmit";

        /// <summary>
        /// Twelve hex characters of a fresh Guid keep names distinct between runs and tests, so the
        /// page's duplicate-name check never fires by accident.
        /// </summary>
        static string NewName() { return "AT " + Guid.NewGuid().ToString("N").Substring(0, 12); }

        /// <summary>Adds a category on the categories page; gives its id (from its questions link).</summary>
        static string AddCategory(SiteClient site, string name)
        {
            // The add is posted from a freshly loaded categories page.
            site.Get(Cats);
            site.PostBack(null, site.Name("txtCatName"), name, site.Name("btnSave"), "Add");
            // After the add, the grid lists the category as a link to Questions.aspx?ID=<guid>
            // whose text is the name, and group 1 takes that guid. When nothing matches, the
            // result is an empty string.
            return Regex.Match(site.Html, "Questions\\.aspx\\?ID=([0-9a-f-]+)\">" + name + "<").Groups[1].Value;
        }

        /// <summary>The category's row in the grid (rows are links to the questions, in grid order).</summary>
        static int Row(SiteClient site, string id)
        {
            // Every category row carries one such link, so match i is grid row i among the rows
            // rendered on this page.
            MatchCollection links = Regex.Matches(site.Html, "Questions\\.aspx\\?ID=([0-9a-f-]+)\"");
            for (int i = 0; i < links.Count; i++)
                if (links[i].Groups[1].Value == id) return i;
            // -1 means the id is not in the grid; the delete checks rely on this.
            return -1;
        }

        /// <summary>
        /// As an admin would: the blank question gets text and answer "No" (weight 0), Add Answer,
        /// "Yes" weight 7, Add Question, the new one gets "Yes" weight 3, Submit.
        /// </summary>
        static void AddQuestions(SiteClient site, string id)
        {
            site.Get("/Admin/Risk/Questions.aspx?ID=" + id);
            // A new category's questions page shows one blank question (ctl01) with a blank answer
            // row. This fills that question and its answer "No" with no weight, and presses Add
            // Answer to get a second answer row.
            site.PostBack(null, site.Name(Q + "ctl01$txtQuestionTxt"), "Stores data?",
                site.Name(Q + "ctl01$rptAnswers$ctl00$txtAnswerText"), "No",
                site.Name(Q + "ctl01$rptAnswers$ctl01$btnAnsAdd"), "Add Answer");
            // The second answer row gets "Yes" with weight 7. Add Question, sent in the same
            // request, appends question ctl02 with its own blank answer row.
            site.PostBack(null, site.Name(Q + "ctl01$rptAnswers$ctl01$txtAnswerText"), "Yes",
                site.Name(Q + "ctl01$rptAnswers$ctl01$txtAnswerWt"), "7",
                site.Name(Q + "ctl02$btnAddQuest"), "Add Question");
            // Question two gets a single answer, and Submit saves staging. A successful submit
            // lands back on the categories page, which the EndsWith check relies on.
            site.PostBack(null, site.Name(Q + "ctl02$txtQuestionTxt"), "Internet facing?",
                site.Name(Q + "ctl02$rptAnswers$ctl00$txtAnswerText"), "Yes",
                site.Name(Q + "ctl02$rptAnswers$ctl00$txtAnswerWt"), "3",
                site.Name(Submit), "Submit");
            Assert.EndsWith(Cats, site.Url);
        }

        [Fact]
        public void QuestionsAreSubmittedReorderedDeletedAndReadBack()
        {
            SiteClient site = new SiteClient("admin");
            string id = AddCategory(site, NewName());
            try
            {
                AddQuestions(site, id);
                // Reloading shows what was stored rather than what was just posted.
                site.Get("/Admin/Risk/Questions.aspx?ID=" + id);
                Assert.Contains("Stores data?", site.Html);
                // The answer's text box and its weight box are neighbours in the markup, so "Yes"
                // followed by a weight input holding 7 shows the weight was kept with its answer.
                Assert.Matches("value=\"Yes\"[^>]*txtAnswerText\"[^>]*/>\\s*<input[^>]*value=\"7\"[^>]*txtAnswerWt", site.Html);

                // Swap the questions, delete the answer "No", submit: read back in the new order.
                site.PostBack(null, site.Name(Q + "ctl01$txtSeqOrder"), "2", site.Name(Q + "ctl02$txtSeqOrder"), "1",
                    site.Name(Q + "ctl01$rptAnswers$ctl00$chkDelete"), "on", site.Name("btnDelete"), "Delete Checked");
                // The deletion and the new order reach storage only with Submit; the reload checks
                // both.
                site.PostBack(null, site.Name(Submit), "Submit");
                site.Get("/Admin/Risk/Questions.aspx?ID=" + id);
                // Comparing positions in the HTML checks display order: with the sequence numbers
                // swapped, "Internet facing?" must now come first.
                Assert.True(site.Html.IndexOf("Internet facing?") < site.Html.IndexOf("Stores data?"));
                Assert.DoesNotContain("value=\"No\"", site.Html);

                // The same question text twice in the category is refused (APMError018).
                site.PostBack(null, site.Name(Q + "ctl02$txtQuestionTxt"), "internet FACING?", site.Name(Submit), "Submit");
                // After the swap, ctl02 holds "Stores data?" and ctl01 holds "Internet facing?".
                // Renaming ctl02 to "internet FACING?" is refused, so the duplicate check ignores
                // case.
                Assert.Contains("Duplicate question for the category has been entered.", site.Html);
                // A refused submit stays on the questions page instead of going back to the
                // categories page.
                Assert.Contains("/Admin/Risk/Questions.aspx", site.Url);
            }
            finally { CategoryBL.DeleteCategory(id); }
        }

        [Fact]
        public void AQuestionWithoutAnswersLeavesTheAnswersOfTheNext()
        {
            SiteClient site = new SiteClient("admin");
            string id = AddCategory(site, NewName());
            try
            {
                site.Get("/Admin/Risk/Questions.aspx?ID=" + id);
                // Add Question is pressed while the first question has only its blank answer row;
                // the new question ctl02 then gets the answer.
                site.PostBack(null, site.Name(Q + "ctl01$txtQuestionTxt"), "Unanswered?", site.Name(Q + "ctl02$btnAddQuest"), "Add Question");
                site.PostBack(null, site.Name(Q + "ctl02$txtQuestionTxt"), "Answered?",
                    site.Name(Q + "ctl02$rptAnswers$ctl00$txtAnswerText"), "Maybe",
                    site.Name(Q + "ctl02$rptAnswers$ctl00$txtAnswerWt"), "2", site.Name("btnSaveQuest"), "Save");
                // After Save the page still shows "Maybe" with weight 2, so the second question
                // kept its answer even though the first question has none.
                Assert.Matches("value=\"Maybe\"[^>]*txtAnswerText\"[^>]*/>\\s*<input[^>]*value=\"2\"[^>]*txtAnswerWt", site.Html);
                // Its blank answer row is no answer: Submit is refused.
                site.PostBack(null, site.Name(Submit), "Submit");
                // The refusal arrives as a script alert, read with Alert, not as page text.
                Assert.Equal("All questions must have at least one answer.", site.Alert());
            }
            finally { CategoryBL.DeleteCategory(id); }
        }

        [Fact]
        public void CategoryWithoutQuestionsBlocksPublishAndIsRenamedAndDeleted()
        {
            SiteClient site = new SiteClient("admin");
            string name = NewName(), renamed = name + " renamed";
            string id = AddCategory(site, name);
            // An empty id would mean the category's link was not found after the add.
            Assert.NotEqual("", id);
            // A category with no questions makes the page warn and render Publish disabled.
            Assert.Contains("Cannot publish the assessment until all categories have questions.", site.Html);
            Assert.Matches("<input[^>]*btnPublish\"[^>]*disabled", site.Html);

            // The duplicate check ignores case: the upper-cased name of the same category is
            // refused.
            site.PostBack(null, site.Name("txtCatName"), name.ToUpper(), site.Name("btnSave"), "Add");
            Assert.Contains("Duplicate category has been entered.", site.Html);

            // Edit$<row> puts that grid row into edit mode, which shows the txtEditName box
            // holding the current name.
            site.PostBack(Grid, "__EVENTARGUMENT", "Edit$" + Row(site, id));
            Assert.Matches("value=\"" + name + "\"[^>]*txtEditName", site.Html);
            // The Update link's target is read from the edit row's __doPostBack call (quotes
            // encoded as &#39;), because its ctl number depends on the row.
            string update = Regex.Match(site.Html, "__doPostBack\\(&#39;([^&]*gridCategory\\$ctl\\d+\\$ctl00)&#39;").Groups[1].Value;
            site.PostBack(update, site.Name("txtEditName"), renamed);
            Assert.Contains(">" + renamed + "<", site.Html);

            // Deleting through the grid removes the test's own category, so this test needs no
            // finally block; afterwards Row finds no link for it.
            site.PostBack(Grid, "__EVENTARGUMENT", "Delete$" + Row(site, id));
            Assert.Equal(-1, Row(site, id));
        }

        [Fact]
        public void PublishFillsThePublishedQuestionnaireAndCreateStagingCopiesItBack()
        {
            SiteClient site = new SiteClient("admin");
            string name = NewName();
            string id = AddCategory(site, name);
            try
            {
                AddQuestions(site, id);
                site.Get(Cats);
                // Another test's category may lack questions at this moment: then publish as the button would.
                if (Regex.IsMatch(site.Html, "<input[^>]*btnPublish\"[^>]*disabled")) CategoryBL.PublishStagingAssessment();
                else
                {
                    // Publishing through the button redirects to the questionnaire with Action=1.
                    site.PostBack(null, site.Name("btnPublish"), "Publish");
                    Assert.EndsWith("/Workflow/Default.aspx?Action=1", site.Url);
                }
                // These procedures read the published questionnaire, so the new category must
                // appear there once, with both of its questions.
                DataTable cats = EVMETIAAssessmentBL.dsLoadDataSet("SPM_spgetCategory").Tables[0];
                Assert.Single(cats.Select("CategoryName = '" + name + "'"));
                Assert.Equal(2, EVMETIAAssessmentBL.dsLoadDataSet("SPM_spgetQuestions").Tables[0].Select("QuestionCategoryID = '" + id + "'").Length);

                // Preview goes to the same page with Action=2.
                site.Get(Cats).PostBack(null, site.Name("btnPreview"), "Preview");
                Assert.EndsWith("/Workflow/Default.aspx?Action=2", site.Url);

                // Dropped from staging only, the category comes back with Create Staging.
                CategoryBL.DeleteCategory(id);
                // DeleteCategory drops only the staging copy: the grid no longer lists the id,
                // while the published copy still holds the category.
                site.Get(Cats);
                Assert.Equal(-1, Row(site, id));
                // Create Staging copies the published assessment back into staging, so the deleted
                // category reappears by name.
                site.PostBack(null, site.Name("Button1"), "Create Staging");
                Assert.Contains(">" + name + "<", site.Html);
            }
            finally
            {
                // Create Staging brought the category back, so it is deleted again. Staging is
                // then republished when IsAssessmentPublishable allows it, so the published copy
                // follows staging.
                CategoryBL.DeleteCategory(id);
                if (CategoryBL.IsAssessmentPublishable()) CategoryBL.PublishStagingAssessment();
            }
        }
    }
}
