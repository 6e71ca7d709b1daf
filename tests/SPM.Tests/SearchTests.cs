/*
 * Exercises the advanced application search through SiteClient and the assessment report through
 * SearchBL, each on data made for the test under a random tag. NewOrg saves an organization and
 * reads its id back from the search's organization list by display path. NewApp inserts an
 * application under an organization with the given attributes. Caption and Rows read the result
 * count and the app numbers on the grid page shown. Because every name carries the tag, a name
 * search for it matches only this test's twelve applications.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Xunit;

namespace SPM.Tests
{
    // The advanced search (Application/Search.aspx + Controls/SPMSearch.ascx) over HTTP, and the
    // assessment report through SearchBL.
    public class SearchTests
    {
        /// <summary>An organization saved as the organizations page saves it; its id from the search's list.</summary>
        static int NewOrg(string name, int parentId, string path)
        {
            // The organization is saved with id 0. Its id is then found in the dropdown, whose
            // text for a child is its parent's path joined with " > ".
            OrganizationBL.UpdateOrgByOrgID(0, name, parentId, "admin");
            foreach (ListItem li in SearchBL.GetOrganizationsDDL())
                if (li.Text == path) return int.Parse(li.Value);
            throw new Exception("organization " + path + " not listed");
        }

        /// <summary>An application saved as the data-entry page saves a new one (the signed-in user as owner).</summary>
        static int NewApp(string name, int orgId, int week, string attributes)
        {
            ApplicationCDE app = new ApplicationCDE();
            app.ApplicationName = name;
            app.ApplicationVersion = "1.0";
            app.Description = "search test";
            // Start dates lie a week apart per number, so app 01 starts seven days after the base
            // date.
            app.StartDate = new DateTime(2008, 1, 1).AddDays(7 * week).ToString();
            app.CompletionDate = new DateTime(2009, 1, 1).ToString();
            app.OrgID = orgId;
            app.Active = true;
            app.CreatedBy = "admin";
            // The signed-in admin is the only contact, in the ContactList form that
            // InsertApplication takes.
            string contacts = "<ContactList><Contacts><ContactName>Administrator</ContactName>"
                + "<ContactTypeID>99998b54-da83-4d1a-858c-43a377b86c9e</ContactTypeID>"
                + "<ContactEmail>admin@localhost</ContactEmail><ContactAlias>admin</ContactAlias></Contacts></ContactList>";
            // InsertApplication returns the new id as text.
            return int.Parse(ApplicationsBL.InsertApplication(app, attributes, contacts));
        }

        static string Caption(SiteClient site)
        {
            // Empty when no search has run, since no caption is rendered then.
            return Regex.Match(site.Html, "Advanced Search Results - \\d+ record\\(s\\) found").Value;
        }

        static string Rows(SiteClient site)
        {
            List<string> names = new List<string>();
            // Each row's name link ends in "App NN"; the two digits are collected in page order,
            // so a page reads like 01,02,03.
            foreach (Match m in Regex.Matches(site.Html, "lnkApp&#39;,&#39;&#39;\\)\">[^<]* App (\\d+)</a>"))
                names.Add(m.Groups[1].Value);
            return string.Join(",", names);
        }

        [Fact]
        public void SearchSortPageOpenAndComeBack()
        {
            string tag = "srch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int top = NewOrg(tag + " Top", 0, tag + " Top");
            int child = NewOrg(tag + " Child", top, tag + " Top > " + tag + " Child");
            int other = NewOrg(tag + " Other", 0, tag + " Other");
            string internet = null;
            foreach (ListItem li in SearchBL.GetAttributes())
                if (li.Text == "Internet Facing") internet = li.Value;
            // 01..11 alternate between Top and its Child; 01..03 are internet facing; 12 is elsewhere.
            for (int i = 1; i <= 12; i++)
                NewApp(tag + " App " + i.ToString("00"), i == 12 ? other : i % 2 == 0 ? top : child, i, i <= 3 ? internet + "," : "");

            SiteClient site = new SiteClient("admin").Get("/Application/Search.aspx");
            // The grid's name shares btnSearch's naming prefix inside the control, so it is
            // derived from that name.
            string grid = site.Name("btnSearch").Replace("btnSearch", "gridAppList");
            // The upper-cased tag still matches, so the name search ignores case.
            site.PostBack(null, site.Name("txtAppName"), tag.ToUpper(), site.Name("btnSearch"), "Search");
            Assert.Equal("Advanced Search Results - 12 record(s) found", Caption(site));
            // The first page holds ten of the twelve rows.
            Assert.Equal("01,02,03,04,05,06,07,08,09,10", Rows(site));
            Assert.Contains(">Jan  8 2008<", site.Html);   // SQL Server's date text, cut to the date at midnight

            site.PostBack(grid, "__EVENTARGUMENT", "Sort$AppName");
            site.PostBack(grid, "__EVENTARGUMENT", "Sort$AppName");
            // The first Sort on AppName sorts ascending and the second reverses it, so the twelve
            // run from 12 down and the first page ends at 03.
            Assert.Equal("12,11,10,09,08,07,06,05,04,03", Rows(site));
            site.PostBack(grid, "__EVENTARGUMENT", "Page$2");
            // Page 2 holds the last two of the descending order.
            Assert.Equal("02,01", Rows(site));

            // Open 01 from page 2, then come back from its view page to the same search.
            string link = Regex.Match(site.Html, "__doPostBack\\(&#39;([^&]*lnkApp)&#39;,&#39;&#39;\\)\">[^<]* App 01<").Groups[1].Value;
            // Posting the link's own target opens that application's view page.
            site.PostBack(link);
            Assert.Contains("/Application/ApplicationDataEntryView.aspx?id=", site.Url);
            Assert.Contains(tag + " App 01", site.Html);
            // Back returns to the search with its criteria, sort and page restored, as the checks
            // below show.
            site.PostBack(null, site.Name("btnBack"), "Back");
            Assert.EndsWith("/Application/Search.aspx", site.Url);
            Assert.Equal("Advanced Search Results - 12 record(s) found", Caption(site));
            Assert.Equal("02,01", Rows(site));
            Assert.Equal(tag.ToUpper(), site.FormFields()[site.Name("txtAppName")]);

            // An organization takes in the ones below it; attributes narrow within it (the sort stays).
            site.PostBack(null, site.Name("drpOrganization"), top.ToString(), site.Name("btnSearch"), "Search");
            // Top takes in its Child, so every app but 12 matches: 11 records.
            Assert.Equal("Advanced Search Results - 11 record(s) found", Caption(site));
            site.PostBack(null, site.Name("drpOrganization"), child.ToString(), site.Name("btnSearch"), "Search");
            // Child holds only the odd numbers, still in descending order.
            Assert.Equal("11,09,07,05,03,01", Rows(site));
            site.PostBack(null, site.Name("lstAttributes"), internet, site.Name("btnSearch"), "Search");
            // Attributes narrow within Child: only 01 and 03 are both odd and internet facing.
            Assert.Equal("03,01", Rows(site));

            // A fresh visit (not back from a view) starts empty.
            site.Get("/Application/Search.aspx");
            // No caption and an empty name box show that nothing was carried over.
            Assert.Equal("", Caption(site));
            Assert.Equal("", site.FormFields()[site.Name("txtAppName")]);
        }

        [Fact]
        public void AssessmentReportGivesTheSavedAnswersInOrder()
        {
            string tag = "srch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int org = NewOrg(tag, 0, tag);
            int app = NewApp(tag + " App 01", org, 1, "");
            // A new application has no saved answers, so its report is empty.
            Assert.Empty(SearchBL.GetAssesmentReport(app));

            // The questionnaire's AppRisk document, built and saved as Risk/Default.aspx does.
            DataSet ds = new DataSet("AppRisk");
            // Table and column names become the element names of the written XML, so they follow
            // the AppRisk layout that AddResponses reads.
            DataTable info = ds.Tables.Add("AppInfo");
            info.Columns.Add("AppID", typeof(int));
            info.Columns.Add("CreatedBy", typeof(string));
            info.Columns.Add("CreatedDate", typeof(DateTime));
            info.Rows.Add(app, "admin", DateTime.Now);
            DataTable resp = ds.Tables.Add("Responses");
            resp.Columns.Add("Category", typeof(string));
            resp.Columns.Add("SortOrder", typeof(int));
            resp.Columns.Add("Question", typeof(string));
            resp.Columns.Add("Answer", typeof(string));
            resp.Columns.Add("RCount", typeof(int));
            resp.Columns.Add("AnswerID", typeof(string));
            // Text holding &, < and > must come back from the XML round trip unchanged.
            resp.Rows.Add("Data & Access", 1, "Is data <classified>?", "Yes", 2, Guid.NewGuid().ToString());
            resp.Rows.Add("Data & Access", 2, "Who reads it?", "Staff only", 2, Guid.NewGuid().ToString());
            resp.Rows.Add("Hosting", 1, "Where is it hosted?", "Own data centre", 1, Guid.NewGuid().ToString());
            MemoryStream xml = new MemoryStream();
            // IgnoreSchema writes only the data, with no inline schema.
            ds.WriteXml(xml, XmlWriteMode.IgnoreSchema);
            // Rewind so that AddResponses reads from the start of the stream.
            xml.Position = 0;
            EVMETIAAssessmentBL.AddResponses(Guid.NewGuid(), xml, app, true, "admin");   // submitted

            List<AssesmentCDE> report = SearchBL.GetAssesmentReport(app);
            // One report entry per response row, ordered by category and then by sort order.
            Assert.Equal(3, report.Count);
            Assert.Equal("Data & Access|1|Is data <classified>?|Yes", report[0].Category + "|" + report[0].SortOrder + "|" + report[0].Question + "|" + report[0].Answer);
            Assert.Equal("Data & Access|2|Staff only", report[1].Category + "|" + report[1].SortOrder + "|" + report[1].Answer);
            Assert.Equal("Hosting|1|Own data centre", report[2].Category + "|" + report[2].SortOrder + "|" + report[2].Answer);
        }
    }
}
