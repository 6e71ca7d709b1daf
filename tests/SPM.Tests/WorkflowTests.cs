using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Xunit;

namespace SPM.Tests
{
    // The workflow page (lifecycles and tasks) and the score range - task mapping, over HTTP.
    // There is one active workflow, shared with other tests: these add to it and never assume
    // they are alone in it.
    // Submitting a workflow replaces its tasks, so this joins the tests that map and read them.
    [Collection("Assessment")]
    public class WorkflowTests
    {
        const string WorkflowPage = "/Admin/Workflow/Workflow.aspx", MappingPage = "/Admin/Workflow/TaskMapping.aspx";

        /// <summary>The name of the last field whose name ends with the pattern (the blank row is last).</summary>
        static string LastField(SiteClient site, string pattern)
        {
            MatchCollection m = Regex.Matches(site.Html, "name=\"([^\"]*" + pattern + ")\"");
            Assert.True(m.Count > 0, "no field " + pattern);
            return m[m.Count - 1].Groups[1].Value;
        }

        /// <summary>The name of the text box that shows the given value.</summary>
        static string FieldWithValue(SiteClient site, string value)
        {
            Match m = Regex.Match(site.Html, "<input(?=[^>]*value=\"" + Regex.Escape(value) + "\")[^>]*name=\"([^\"]*)\"");
            Assert.True(m.Success, "no field shows " + value);
            return m.Groups[1].Value;
        }

        /// <summary>Types a lifecycle and its first task into the blank lifecycle row, and saves.</summary>
        static void AddLifeCycle(SiteClient site, string lifeCycle, string task, params string[] more)
        {
            string field = LastField(site, @"rptLifeCycles\$ctl\d+\$txtLifeCycleName");
            string row = field.Substring(0, field.Length - "txtLifeCycleName".Length);
            site.PostBack(null, new[] { field, lifeCycle, row + "rptTaskItems$ctl00$txtTSName", task, site.Name("btnSave"), "Save" }.Concat(more).ToArray());
            Assert.Contains(lifeCycle, site.Html);
        }

        /// <summary>Submits the active workflow, renamed, with the lifecycles and tasks (pairs) added.</summary>
        internal static void AddToWorkflow(string workflowName, params string[] lifeCycleTaskPairs)
        {
            SiteClient site = new SiteClient("admin").Get(WorkflowPage);
            for (int i = 0; i < lifeCycleTaskPairs.Length; i += 2)
                AddLifeCycle(site, lifeCycleTaskPairs[i], lifeCycleTaskPairs[i + 1], site.Name("txtWkfwName"), workflowName);
            site.PostBack(null, site.Name("btnSubmit"), "Submit");
            Assert.EndsWith("/Home.aspx", site.Url);
        }

        [Fact]
        public void BuildSubmitAndReadBackWorkflow()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            SiteClient site = new SiteClient("admin").Get(WorkflowPage);
            AddLifeCycle(site, "Plan " + id, "Scope " + id, site.Name("txtWkfwName"), "WF " + id, site.Name("txtWorkFlowDesc"), "Built by a test");
            AddLifeCycle(site, "Ship " + id, "Release " + id);
            // A second task in Plan's blank task row, and a lifecycle that is then removed.
            string planRow = FieldWithValue(site, "Plan " + id).Replace("txtLifeCycleName", "");
            site.PostBack(null, LastField(site, Regex.Escape(planRow) + @"rptTaskItems\$ctl\d+\$txtTSName"), "Estimate " + id, site.Name("btnSave"), "Save");
            AddLifeCycle(site, "Drop " + id, "Gone " + id);
            // Clearing a name and submitting at once removes the lifecycle and the tasks it had.
            site.PostBack(null, FieldWithValue(site, "Drop " + id), "", site.Name("btnSubmit"), "Submit");
            Assert.EndsWith("/Home.aspx", site.Url);

            site.Get(WorkflowPage);
            Assert.Equal("WF " + id, WebUtilityDecode(Regex.Match(site.Html, "<input(?=[^>]*txtWkfwName)[^>]*value=\"([^\"]*)\"").Groups[1].Value));
            Assert.Contains("Built by a test", site.Html);
            int[] at = new[] { "Plan ", "Scope ", "Estimate ", "Ship ", "Release " }.Select(s => site.Html.IndexOf("\"" + s + id + "\"")).ToArray();
            Assert.True(at.All(i => i > 0) && at.SequenceEqual(at.OrderBy(i => i)), "lifecycles and tasks read back in order");
            Assert.DoesNotContain("Drop " + id, site.Html);
            Assert.DoesNotContain("Gone " + id, site.Html);
        }

        [Fact]
        public void SaveALifeCycleWithoutTaskThenAddItsTask()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8), plan = "Plan " + id, scope = "Scope " + id;
            SiteClient site = new SiteClient("admin").Get(WorkflowPage);
            // Every other lifecycle and task is cleared: no task anywhere in the workflow.
            List<string> form = Regex.Matches(site.Html, "name=\"([^\"]*\\$(?:txtLifeCycleName|txtTSName))\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, "" }).ToList();
            form.AddRange(new[] { LastField(site, "txtLifeCycleName"), plan, site.Name("txtWkfwName"), "WF " + id, site.Name("btnSave"), "Save" });
            site.PostBack(null, form.ToArray());
            string planRow = FieldWithValue(site, plan).Replace("txtLifeCycleName", "");
            site.PostBack(null, planRow + "rptTaskItems$ctl00$txtTSName", scope, site.Name("btnSubmit"), "Submit");
            Assert.EndsWith("/Home.aspx", site.Url);

            string lifeCycle = ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetLifeCycles").Tables[0].Select("LifeCycleName = '" + plan + "'")[0]["LifeCycleID"].ToString();
            Assert.Equal(lifeCycle, ScoreRangeTaskBL.dsLoadDataSet("SPM_spGetTasks").Tables[0].Select("TaskName = '" + scope + "'")[0]["LifeCycleID"].ToString());
        }

        [Fact]
        public void SaveOrSubmitWithoutWorkflowNameOrWithTooLongADescriptionAlerts()
        {
            SiteClient site = new SiteClient("admin").Get(WorkflowPage);
            site.PostBack(null, site.Name("txtWkfwName"), "", site.Name("btnSave"), "Save");
            Assert.Contains("Please correct the following:", site.Html);
            Assert.Contains("Workflow Name is required.", site.Html);

            // Submit stays on the page with the alert, and so does a submit the procedure refuses.
            site.PostBack(null, site.Name("txtWkfwName"), "", site.Name("btnSubmit"), "Submit");
            Assert.EndsWith(WorkflowPage, site.Url);
            Assert.Contains("Workflow Name is required.", site.Alert());
            site.PostBack(null, site.Name("txtWkfwName"), SiteClient.Unique("WF"), site.Name("txtWorkFlowDesc"), new string('d', 1001), site.Name("btnSubmit"), "Submit");
            Assert.EndsWith(WorkflowPage, site.Url);
            Assert.Equal("Invalid Input: Description field exceeds maximum length of 1000 characters.", site.Alert());
        }

        static string WebUtilityDecode(string s) { return System.Net.WebUtility.HtmlDecode(s); }

        /// <summary>The (lifecycle, task) rows a mapping grid shows.</summary>
        static List<string[]> Rows(SiteClient site, string grid)
        {
            string table = Regex.Match(site.Html, "id=\"[^\"]*" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(table, "<td><a[^>]*>(?:Map|Remove)</a></td><td>([^<]*)</td><td>([^<]*)</td>").Cast<Match>()
                .Select(m => new[] { WebUtilityDecode(m.Groups[1].Value), WebUtilityDecode(m.Groups[2].Value) }).ToList();
        }

        /// <summary>The mapping page with a new score range picked, and at least two tasks to map.</summary>
        static SiteClient OpenNewRange()
        {
            string name = "Range " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A negative threshold: no application's score falls into this range.
            ScoreRangeBL.SaveNewScoreRange(name, -new Random().Next(1000, int.MaxValue), "admin");
            SiteClient site = new SiteClient("admin").Get(MappingPage);
            if (Rows(site, "gridTaskMappingDisabled").Count < 2)
            {
                string id = Guid.NewGuid().ToString("N").Substring(0, 8);
                AddToWorkflow("WF " + id, "Review " + id, "Beta " + id, "Audit " + id, "alpha " + id);
                site.Get(MappingPage);
            }
            string value = Regex.Match(site.Html, "<option[^>]*value=\"(\\d+)\">" + name + "</option>").Groups[1].Value;
            return site.PostBack(site.Name("ddlScoreRange"), site.Name("ddlScoreRange"), value);
        }

        static string Grid(SiteClient site, string grid)
        {
            return site.Name("ddlScoreRange").Replace("ddlScoreRange", grid);
        }

        [Fact]
        public void MapAndUnmapTaskMovesItBetweenGrids()
        {
            SiteClient site = OpenNewRange();
            Assert.Empty(Rows(site, "gridTaskMappingEnabled"));
            string[] task = Rows(site, "gridTaskMappingDisabled")[0];

            site.PostBack(Grid(site, "gridTaskMappingDisabled"), "__EVENTARGUMENT", "Delete$0");
            Assert.Equal(new[] { task }, Rows(site, "gridTaskMappingEnabled"));
            Assert.DoesNotContain(Rows(site, "gridTaskMappingDisabled"), r => r.SequenceEqual(task));

            site.PostBack(Grid(site, "gridTaskMappingEnabled"), "__EVENTARGUMENT", "Delete$0");
            Assert.Empty(Rows(site, "gridTaskMappingEnabled"));
            Assert.Equal(task, Rows(site, "gridTaskMappingDisabled")[0]);
        }

        [Fact]
        public void GridSortsByTaskNameBothWays()
        {
            SiteClient site = OpenNewRange();
            Func<List<string[]>, List<string>> names = rows => rows.Select(r => r[1].ToLowerInvariant()).ToList();

            site.PostBack(Grid(site, "gridTaskMappingDisabled"), "__EVENTARGUMENT", "Sort$TaskName");
            List<string> up = names(Rows(site, "gridTaskMappingDisabled"));
            Assert.True(up.Count > 1);
            Assert.Equal(up.OrderBy(n => n, StringComparer.Ordinal), up);

            site.PostBack(Grid(site, "gridTaskMappingDisabled"), "__EVENTARGUMENT", "Sort$TaskName");
            List<string> down = names(Rows(site, "gridTaskMappingDisabled"));
            Assert.Equal(down.OrderByDescending(n => n, StringComparer.Ordinal), down);
            Assert.NotEqual(up, down);
        }
    }
}
