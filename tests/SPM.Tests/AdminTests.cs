using System;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Xunit;

namespace SPM.Tests
{
    // Admin/ContactTypes.aspx, ManageAttributes.aspx, ManageScoreRanges.aspx and Organization.aspx
    // over HTTP.
    // Joins the tests that publish the questionnaire: the score-range checks read its maximum.
    [Collection("Assessment")]
    public class AdminTests
    {
        const string P = "ctl00$ContentPlaceHolder1$";

        /// <summary>The grid's data row (from 0) that shows the text, or -1.</summary>
        static int Row(SiteClient site, string grid, string text)
        {
            string table = Regex.Match(site.Html, "<table[^>]*id=\"[^\"]*_" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            string[] rows = Regex.Split(table, "<tr");
            for (int i = 2; i < rows.Length; i++)
                if (rows[i].Contains(">" + text + "<") || rows[i].Contains("value=\"" + text + "\"")) return i - 2;
            return -1;
        }

        /// <summary>The text of the alert the page shows, if any.</summary>

        /// <summary>The name of the text box in the row being edited.</summary>
        static string EditBox(SiteClient site, string grid)
        {
            return Regex.Match(site.Html, "<input type=\"text\"[^>]*name=\"(" + Regex.Escape(P + grid) + "\\$[^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void ContactTypeIsAddedRenamedDisabledAndEnabled()
        {
            const string Enabled = "gridContactTypeEnabled", Disabled = "gridContactTypeDisabled";
            SiteClient site = new SiteClient("admin").Get("/Admin/ContactTypes.aspx");
            // The system contact type can be neither edited nor disabled.
            Assert.Matches("<td disabled=\"disabled\">(?:(?!</td>).)*Edit(?:(?!</tr>).)*>Application Owner<", site.Html);

            string name = SiteClient.Unique("Type"), renamed = name + " B";
            site.PostBack(null, site.Name("txtContactType"), name, site.Name("btnSave"), "Save");
            Assert.True(Row(site, Enabled, name) >= 0);
            // The same name in another case is refused (APMError014), so is none.
            site.PostBack(null, site.Name("txtContactType"), name.ToUpper(), site.Name("btnSave"), "Save");
            Assert.Equal("Duplicate Contact Type was entered.", site.Alert());
            site.PostBack(null, site.Name("txtContactType"), "", site.Name("btnSave"), "Save");
            Assert.Contains("Enter a contact type.", site.Alert());

            // A rename to a name taken is refused and the row stays in edit.
            int row = Row(site, Enabled, name);
            site.PostBack(P + Enabled, "__EVENTARGUMENT", "Edit$" + row);
            site.PostBack(P + Enabled, EditBox(site, Enabled), "application OWNER", "__EVENTARGUMENT", "Update$" + row);
            Assert.Equal("Duplicate Contact Type was entered.", site.Alert());
            site.PostBack(P + Enabled, EditBox(site, Enabled), renamed, "__EVENTARGUMENT", "Update$" + row);
            Assert.Equal(-1, Row(site, Enabled, name));
            Assert.True(Row(site, Enabled, renamed) >= 0);

            site.PostBack(P + Enabled, "__EVENTARGUMENT", "Delete$" + Row(site, Enabled, renamed));
            Assert.Equal(-1, Row(site, Enabled, renamed));
            site.PostBack(P + Disabled, "__EVENTARGUMENT", "Delete$" + Row(site, Disabled, renamed));
            Assert.Equal(-1, Row(site, Disabled, renamed));
            Assert.True(Row(site, Enabled, renamed) >= 0);
        }

        [Fact]
        public void AttributeIsDisabledAndEnabled()
        {
            const string Name = "Hosted by a Third Party", Enabled = "gridPropertyEnabled", Disabled = "gridPropertyDisabled";
            SiteClient site = new SiteClient("admin").Get("/Admin/ManageAttributes.aspx");
            try
            {
                site.PostBack(P + Enabled, "__EVENTARGUMENT", "Delete$" + Row(site, Enabled, Name));
                Assert.Equal(-1, Row(site, Enabled, Name));
                Assert.DoesNotContain(AttributesBL.GetEnableAttributes("ASC"), a => a.AttributeName == Name);
                site.PostBack(P + Disabled, "__EVENTARGUMENT", "Delete$" + Row(site, Disabled, Name));
                Assert.Equal(-1, Row(site, Disabled, Name));
                Assert.True(Row(site, Enabled, Name) >= 0);
            }
            finally
            {
                foreach (PropertyCDE a in AttributesBL.GetDisableAttributes("ASC"))
                    if (a.AttributeName == Name) AttributesBL.EnableAttribute(a.AttributeID, "admin");
            }
        }

        [Fact]
        public void ScoreRangeIsAddedRenamedAndDeleted()
        {
            const string Grid = "gridScoreRanges";
            SiteClient site = new SiteClient("admin");
            string name = SiteClient.Unique("Range"), renamed = name + " B";

            // While the questionnaire can score above every range, the page asks for a range at its
            // maximum score: the threshold is locked at it.
            int[] max = ScoreRangeBL.GetQuestionMaxAnswerWts();
            site.Get("/Admin/ManageScoreRanges.aspx");
            Assert.Equal(max[0] > max[1], site.Html.Contains("pnlError"));
            if (max[0] > max[1])
            {
                Assert.Matches("value=\"" + max[0] + "\"[^>]*txtThreshold\"[^>]*disabled", site.Html);
                site.PostBack(null, site.Name("txtScoreName"), SiteClient.Unique("Top"), site.Name("btnSave"), "Save");
                Assert.DoesNotContain("pnlError", site.Html);
            }

            // Above every other threshold, so the grid sorted by range, descending, shows it first.
            int threshold = 2000000000 + new Random().Next(100000000);
            site.PostBack(null, site.Name("txtScoreName"), name, site.Name("txtThreshold"), threshold.ToString(), site.Name("btnSave"), "Save");
            Assert.Equal("", site.Alert());
            site.PostBack(P + Grid, "__EVENTARGUMENT", "Sort$ScoreRangeValue");
            site.PostBack(P + Grid, "__EVENTARGUMENT", "Sort$ScoreRangeValue");
            Assert.Equal(0, Row(site, Grid, name));
            Assert.Contains(" - " + threshold + "<", site.Html);
            Assert.Equal(threshold, ScoreRangeBL.GetQuestionMaxAnswerWts()[1]);

            // A threshold that is taken, or no number, is refused.
            site.PostBack(null, site.Name("txtScoreName"), SiteClient.Unique("Range"), site.Name("txtThreshold"), threshold.ToString(), site.Name("btnSave"), "Save");
            Assert.Equal("The new defined score threshold conflicts with existing threshold value in system.", site.Alert());
            site.PostBack(null, site.Name("txtScoreName"), SiteClient.Unique("Range"), site.Name("txtThreshold"), "ten", site.Name("btnSave"), "Save");
            Assert.Contains("The threshold must be a whole number.", site.Alert());

            site.PostBack(P + Grid, "__EVENTARGUMENT", "Edit$0");
            site.PostBack(P + Grid, EditBox(site, Grid), renamed, "__EVENTARGUMENT", "Update$0");
            Assert.Equal(0, Row(site, Grid, renamed));
            site.PostBack(P + Grid, "__EVENTARGUMENT", "Delete$0");
            Assert.Equal(-1, Row(site, Grid, renamed));
            Assert.DoesNotContain(ScoreRangeBL.GetAllScoreData("", 0, int.MaxValue), r => r.ScoreName == renamed);
        }

        /// <summary>The tree node's postback argument ("sel|path") for the organization's name.</summary>
        static string Node(SiteClient site, string name)
        {
            return Regex.Match(site.Html, "&#39;(sel\\|[0-9_]+)&#39;\\)\">" + name + "<").Groups[1].Value;
        }

        /// <summary>Add Organization, then Save with the parent picked by its list text.</summary>
        static SiteClient AddOrg(SiteClient site, string name, string parent)
        {
            site.PostBack(site.Target("lnkAddOrg"));
            string value = parent == null ? "0" : Regex.Match(site.Html, "<option value=\"(\\d+)\">" + parent + "</option>").Groups[1].Value;
            return site.PostBack(null, site.Name("ddlOrgParent"), value, site.Name("txtOrgName"), name, site.Name("btnSubmit"), "Save");
        }

        [Fact]
        public void OrganizationIsAddedUnderItsParentRenamedAndDeleted()
        {
            const string Tree = P + "tvOrganization";
            SiteClient site = new SiteClient("admin").Get("/Admin/Organization.aspx");
            string top = SiteClient.Unique("Org"), child = SiteClient.Unique("Unit"), renamed = child + " B";
            AddOrg(site, top, null);
            AddOrg(site, child, top);
            Assert.EndsWith("/Admin/Organization.aspx", site.Url);
            string parentPath = Node(site, top).Substring(4);
            Assert.StartsWith(parentPath + "_", Node(site, child).Substring(4));

            // A parent with children offers no delete; its child does, with the parent picked.
            site.PostBack(Tree, "__EVENTARGUMENT", Node(site, top));
            Assert.Contains("Edit Organization", site.Html);
            Assert.DoesNotContain("btnDelete", site.Html);
            site.PostBack(Tree, "__EVENTARGUMENT", Node(site, child));
            Assert.Contains("btnDelete", site.Html);
            Assert.Matches("<option selected=\"selected\" value=\"\\d+\">" + top + "</option>", site.Html);

            // Saved from another machine, the rename redirects back to the page.
            site.RemoteAddress = "203.0.113.7";
            site.PostBack(null, site.Name("txtOrgName"), renamed, site.Name("btnSubmit"), "Save");
            Assert.Equal(HttpStatusCode.Found, site.Status);
            Assert.DoesNotContain("Something went wrong", site.Html);
            site.RemoteAddress = null;
            site.Get("/Admin/Organization.aspx");
            Assert.Equal("", Node(site, child));
            Assert.StartsWith(parentPath + "_", Node(site, renamed).Substring(4));

            // A name its siblings have (in any case), and a move to the top level, are refused.
            AddOrg(site, renamed.ToUpper(), top);
            Assert.Equal("Organization already exists at the selected level.", site.Alert());
            site.PostBack(Tree, "__EVENTARGUMENT", Node(site, renamed));
            site.PostBack(null, site.Name("ddlOrgParent"), "0", site.Name("btnSubmit"), "Save");
            Assert.Equal("Lower Level Organizations cannot be moved to the top level.", site.Alert());

            // Delete shows on selecting a node afresh (a node already selected raises no event).
            site.PostBack(null, site.Name("btnCancel"), "Cancel");
            site.PostBack(Tree, "__EVENTARGUMENT", Node(site, renamed));
            site.PostBack(null, site.Name("btnDelete"), "Delete");
            Assert.Equal("", Node(site, renamed));
            site.PostBack(Tree, "__EVENTARGUMENT", Node(site, top));
            site.PostBack(null, site.Name("btnDelete"), "Delete");
            Assert.Equal("", Node(site, top));
            // No organization has that id: an empty one comes back.
            Assert.Equal("", OrganizationBL.GetOrgByOrgID(-1).OrgName);
        }
    }
}
