/*
 * Runs the risk questionnaire and the task pages as an admin through SiteClient, and checks stored
 * scores, tasks and contact checks through the business layer. PublishQuestion stages a
 * one-question category and publishes it. Range finds or adds a score range at a given threshold,
 * Responses builds an AppRisk response document naming one answer id, and Find opens an
 * application on a page by searching for its id. The first test answers, saves and submits, then
 * deletes its category and republishes. The second maps tasks to score ranges and records a
 * completion date, and the third calls the contact check directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Xunit;

namespace SPM.Tests
{
    // Workflow/Default.aspx (the risk questionnaire) and Workflow/Tasks.aspx over HTTP. The
    // published questionnaire, the workflow and the score ranges are shared with other tests:
    // these add their own and never assume they are alone in them.
    [Collection("Assessment")]
    public class RiskTests
    {
        const string Questionnaire = "/Workflow/Default.aspx", Tasks = "/Workflow/Tasks.aspx";

        /// <summary>A category with one question, answers "No" (weight 0) and "Yes" (weight yesWt), added on the questions page and published.</summary>
        static string PublishQuestion(string category, string question, int yesWt)
        {
            // Prefix of the first question in the first category's question repeater; its two
            // answer rows are rptAnswers$ctl00 and ctl01.
            const string Q = "rptCategory$ctl00$rptQuestions$ctl01$";
            string id = Guid.NewGuid().ToString();
            // The category is stored under a new Guid before its questions page opens, instead of
            // being added through the categories page.
            CategoryBL.UpdateCategory(id, category, "admin");
            SiteClient site = new SiteClient("admin").Get("/Admin/Risk/Questions.aspx?ID=" + id);
            // As on the admin page, the first answer gets "No" with no weight, then Add Answer
            // opens a second row, which gets "Yes" with weight yesWt before Submit saves staging.
            site.PostBack(null, site.Name(Q + "txtQuestionTxt"), question, site.Name(Q + "rptAnswers$ctl00$txtAnswerText"), "No",
                site.Name(Q + "rptAnswers$ctl01$btnAnsAdd"), "Add Answer");
            site.PostBack(null, site.Name(Q + "rptAnswers$ctl01$txtAnswerText"), "Yes", site.Name(Q + "rptAnswers$ctl01$txtAnswerWt"), yesWt.ToString(),
                site.Name("rptCategory$ctl01$btnSubmit"), "Submit");
            // Publishing puts the question on the questionnaire the tests answer.
            CategoryBL.PublishStagingAssessment();
            return id;
        }

        /// <summary>The score range at exactly this threshold, added when there is none.</summary>
        static int Range(int threshold)
        {
            // The loop has no exit condition of its own. Each pass looks the threshold up and
            // returns its id when found; otherwise it adds the range and looks again.
            for (int i = 0; ; i++)
            {
                DataRow[] rows = ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetScoreRangesList").Tables[0].Select("ThresholdValue = " + threshold);
                if (rows.Length > 0) return (int)rows[0]["ScoreRangeID"];
                // A failed save is swallowed only on the first pass. A second failure propagates,
                // so the loop cannot keep spinning on a save that keeps failing.
                try { ScoreRangeBL.SaveNewScoreRange(SiteClient.Unique("Risk"), threshold, "admin"); }
                catch (Exception) when (i == 0) { }   // another test added it meanwhile
            }
        }

        static MemoryStream Responses(string answerID)
        {
            // One response row with the elements a questionnaire submission carries; only the
            // AnswerID varies.
            return new MemoryStream(Encoding.UTF8.GetBytes("<AppRisk><Responses><Category>Risk</Category><SortOrder>1</SortOrder>"
                + "<Question>Anything?</Question><Answer>Yes</Answer><RCount>1</RCount><AnswerID>" + answerID + "</AnswerID></Responses></AppRisk>"));
        }

        static SiteClient Find(string page, int app)
        {
            SiteClient site = new SiteClient("admin").Get(page);
            // Search type 1 searches by application id; the application is then picked from the
            // result list and opened with Go.
            site.PostBack(null, site.Name("rdsearchType"), "1", site.Name("txtSearch"), app.ToString(), site.Name("btnSearch"), "Search");
            return site.PostBack(null, site.Name("lstApplicationNames"), app.ToString(), site.Name("btnGo"), "Go");
        }

        [Fact]
        public void AnswersAreSavedThenSubmittedScoredAndLocked()
        {
            string name = SiteClient.Unique("Risk"), question = "Takes payments " + name + "?";
            string category = PublishQuestion(name, question, 4);
            try
            {
                int app = ApplicationTests.NewApplication(SiteClient.Unique("App"));
                int[] max = ScoreRangeBL.GetQuestionMaxAnswerWts();
                if (max[0] > max[1]) Range(max[0]);   // else the page refuses answers that could score above every range

                SiteClient site = new SiteClient("admin").Get(Questionnaire);
                // A search by id with non-numeric text is refused with an alert.
                site.PostBack(null, site.Name("rdsearchType"), "1", site.Name("txtSearch"), "abc", site.Name("btnSearch"), "Search");
                Assert.Contains("Invalid Application ID was entered.", site.Alert());
                site = Find(Questionnaire, app);
                // A new application's questionnaire starts In Progress.
                Assert.Contains("In Progress", site.Html);

                // "Yes" to our question, the lightest answer to every other one; the score is their weights' sum.
                DataTable answers = EVMETIAAssessmentBL.dsLoadDataSet("SPM_spgetAnswers").Tables[0];
                // The question is found by its tagged, unique text among the published questions,
                // and its "Yes" answer id comes from the answers table.
                string qid = EVMETIAAssessmentBL.dsLoadDataSet("SPM_spgetQuestions").Tables[0].Select("QuestionText = '" + question + "'")[0]["QuestionID"].ToString();
                string yes = answers.Select("QuestionID = '" + qid + "' AND AnswerText = 'Yes'")[0]["AnswerID"].ToString();
                List<string> form = new List<string>();
                int score = 0;
                // One match per answer dropdown; Singleline lets .*? span the options up to that
                // dropdown's closing tag.
                foreach (Match select in Regex.Matches(site.Html, "<select name=\"([^\"]*ddlAnswers)\".*?</select>", RegexOptions.Singleline))
                {
                    // Sort key: our "Yes" answer gets -1 so it comes first, and every other option
                    // sorts by its weight, so the lightest is picked. For example, options No (0)
                    // and Yes (4) on our question give Yes, and 4 is added to the expected score.
                    DataRow pick = Regex.Matches(select.Value, "value=\"([^\"]+)\"").Cast<Match>()
                        .Select(o => answers.Select("AnswerID = '" + o.Groups[1].Value + "'")[0])
                        .OrderBy(a => a["AnswerID"].ToString() == yes ? -1 : (int)a["AnswerWt"]).First();
                    // The form is built as alternating field names and values, the shape PostBack
                    // takes.
                    form.Add(select.Groups[1].Value);
                    form.Add(pick["AnswerID"].ToString());
                    score += (int)pick["AnswerWt"];
                }
                // Save stores the answers without submitting, so no score exists yet and
                // GetValidateScoreExist gives -1.
                site.PostBack(null, form.Concat(new[] { site.Name("btnSave"), "Save" }).ToArray());
                Assert.Equal("The answers were successfully saved into the system.", site.Alert());
                Assert.Equal(-1, EVMETIAAssessmentBL.GetValidateScoreExist(app));

                site.Get(Questionnaire + "?ID=" + app);
                // The saved "Yes" comes back as the selected option of our dropdown.
                Assert.Matches("<option[^>]*selected[^>]*value=\"" + yes + "\"", site.Html);
                site.PostBack(null, site.Name("btnSubmit"), "Submit");
                Assert.Equal("The answers were successfully submitted to the system.", site.Alert());
                // Submit scores the assessment, and the stored score must equal the weights summed
                // above.
                Assert.Equal(score, EVMETIAAssessmentBL.GetValidateScoreExist(app));

                // Locked: shown as answered, with no Save or Submit, and refused if sent again.
                site.Get(Questionnaire + "?ID=" + app);
                Assert.Contains("Completed", site.Html);
                // A completed questionnaire shows each answer as text under its question instead
                // of as a dropdown.
                Assert.Matches(Regex.Escape(question) + "</span>\\s*<br />\\s*<span[^>]*>Yes<", site.Html);
                Assert.DoesNotContain("btnSave", site.Html);
                // AddResponses on an already submitted application throws, with a message starting
                // with the APMError017 code.
                Exception e = Assert.ThrowsAny<Exception>(() => EVMETIAAssessmentBL.AddResponses(Guid.NewGuid(), Responses(yes), app, false, "admin"));
                Assert.StartsWith("APMError017", e.Message);
            }
            finally
            {
                // The category leaves staging, and staging is republished when it is publishable,
                // so the published questionnaire follows.
                CategoryBL.DeleteCategory(category);
                if (CategoryBL.IsAssessmentPublishable()) CategoryBL.PublishStagingAssessment();
            }
        }

        static string TaskID(string name)
        {
            // Task names carry the run's tag, so the first match is the test's own task; null
            // means it is not in the current workflow.
            DataRow[] rows = ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetTasks").Tables[0].Select("TaskName = '" + name + "'");
            return rows.Length > 0 ? rows[0]["TaskID"].ToString() : null;
        }

        [Fact]
        public void TasksOfTheScoreRangeTakeCompletionDates()
        {
            // Eight hex characters tag the names of this run's workflow, its two groups and its
            // two tasks.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8), mapped = "Mapped " + id, other = "Unmapped " + id;
            int app = 0;
            // Another test may submit a new workflow (new task ids) meanwhile: then map again and retry.
            for (int attempt = 0; attempt < 3 && (attempt == 0 || EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppTasksByAppID", app).Tables[0].Rows.Count == 0); attempt++)
            {
                // The loop runs at least once and repeats, up to three times in all, while the
                // application just made has no tasks. The workflow is added only when the task is
                // missing, then each task is mapped to a range.
                if (TaskID(mapped) == null) WorkflowTests.AddToWorkflow("WF " + id, "Risk LC " + id, mapped, "Other LC " + id, other);
                ScoreRangeTaskBL.CreateMapping(Range(0), TaskID(mapped), "admin");
                // The second task's threshold is a random negative number between -int.MaxValue+1
                // and -1000, far below the zero score.
                ScoreRangeTaskBL.CreateMapping(Range(-new Random().Next(1000, int.MaxValue)), TaskID(other), "admin");
                app = ApplicationTests.NewApplication(SiteClient.Unique("App"));
                // Submitted with an answer that is not in the published questionnaire: scores 0.
                EVMETIAAssessmentBL.AddResponses(Guid.NewGuid(), Responses(Guid.NewGuid().ToString()), app, true, "admin");
            }
            // An answer id that is not in the questionnaire adds nothing, so the score is 0.
            Assert.Equal(0, EVMETIAAssessmentBL.GetValidateScoreExist(app));

            SiteClient site = Find(Tasks, app);
            // Only tasks mapped to the application's score range are listed, each under its group;
            // the other task and its group are absent.
            Assert.Contains("Risk LC " + id, site.Html);
            // A task without a completed date is shown in red.
            Assert.Contains("color:Red'>" + mapped + "<", site.Html);
            Assert.DoesNotContain("Other LC " + id, site.Html);
            Assert.DoesNotContain(other, site.Html);
            // The name of the Completed Date input that follows the mapped task's name.
            string date = Regex.Match(site.Html, mapped + "</span>\\s*Completed Date:\\s*<input[^>]*name=\"([^\"]*)\"").Groups[1].Value;

            site.PostBack(null, date, "12/31/1752", site.Name("btnSubmit"), "Save");
            // The page rejects this date with an Invalid Input alert, and the task stays red.
            Assert.Contains("Invalid Input: Completed Date", site.Alert());
            Assert.Contains("color:Red'>" + mapped + "<", site.Html);

            site.PostBack(null, date, "05/01/2024", site.Name("btnSubmit"), "Save");
            // A valid date is saved, the task turns green, and the stored CompletedDate matches
            // it.
            Assert.Equal("The dates were successfully saved into the system.", site.Alert());
            Assert.Contains("color:Green'>" + mapped + "<", site.Html);
            DataRow task = EVMETIAAssessmentBL.dsLoadAssessmentDataSet("SPM_spGetAppTasksByAppID", app).Tables[0].Select("TaskName = '" + mapped + "'")[0];
            Assert.Equal(new DateTime(2024, 5, 1), (DateTime)task["CompletedDate"]);
        }

        // With RestictUpdatesToContacts TRUE both pages let a user update only when this check
        // (SPM_spContactUser) is not 0. The site's web.config has it FALSE, and changing it would
        // restart the site under the other tests, so the check is tested here directly.
        [Fact]
        public void OnlyTheApplicationsContactsPassTheContactCheck()
        {
            int app = ApplicationTests.NewApplication(SiteClient.Unique("App"));
            // contact1 and admin pass with a non-zero result, while a new user from
            // UsersTests.NewUser gets 0.
            Assert.NotEqual(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(app, "contact1"));
            Assert.NotEqual(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(app, "admin"));
            Assert.Equal(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(app, UsersTests.NewUser(false, true)));
        }
    }
}
