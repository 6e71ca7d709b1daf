/*
 * Drives the admin users page over HTTP. Open walks the Edit tab, the search and the pick from the
 * list. Field reads what a browser would post back. Directory people are written with ldapadd
 * before the page's Find is used. Each test uses fresh aliases from NewUser or a random prefix, so
 * reruns do not collide. Each PostBack replaces the client's page, so every step reads control
 * names from the previous response.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace SPM.Tests
{
    // The admin users page (~/Admin/Users/Users.aspx) over HTTP, with the directory stand-in.
    public class UsersPageTests
    {
        /// <summary>
        /// Relative to SiteClient.Root.
        /// </summary>
        private const string Page = "/Admin/Users/Users.aspx";

        /// <summary>
        /// An unchecked box is missing from FormFields and gives null. A checked box without a
        /// value attribute gives "on".
        /// </summary>
        private static string Field(SiteClient site, string id)
        {
            string value;
            return site.FormFields().TryGetValue(site.Name(id), out value) ? value : null;
        }

        /// <summary>Edit tab, search by name (1) or alias (2), pick the user and Go.</summary>
        private static SiteClient Open(string alias, string searchType, string text)
        {
            SiteClient site = new SiteClient("admin").Get(Page);
            // The lbedit link switches the page to its Edit tab. The search controls read next
            // come from that response.
            site.PostBack(site.Target("lbedit"));
            site.PostBack(null, site.Name("rdsearchType"), searchType, site.Name("txtSearch"), text, site.Name("btnSearch"), "Search");
            // NewUser names every user "Test " plus the alias, so the option is found by that
            // text. Its value attribute is what lstUserNames must post.
            Match option = Regex.Match(site.Html, "<option value=\"([^\"]*)\">Test " + alias + "<");
            Assert.True(option.Success, "not listed: " + alias);
            return site.PostBack(null, site.Name("lstUserNames"), option.Groups[1].Value, site.Name("btnGo"), "Go");
        }

        [Fact]
        public void SearchByNameAndByAliasOpensTheUser()
        {
            string alias = UsersTests.NewUser(false, true);
            // Lowercase "test" and only the first 8 characters of the alias: for u0123456789 the
            // search text is "test u0123456", so Open passes only if the name search matches a
            // leading part regardless of case.
            Open(alias, "1", "test " + alias.Substring(0, 8));
            // The uppercased alias requires the alias search to ignore case.
            SiteClient site = Open(alias, "2", alias.ToUpper());
            Assert.Equal(alias, Field(site, "txtUserAlias"));
            Assert.Equal("Test " + alias, Field(site, "txtUserName"));
            Assert.Equal(alias + "@example.com", Field(site, "txtUserEmail"));
            // Null because the box is unchecked for a non-admin, so it is not posted.
            Assert.Null(Field(site, "chkIsAdmin"));
            Assert.Equal("on", Field(site, "chkActive"));
        }

        [Fact]
        public void EditSavesAdminAndActiveFlags()
        {
            string alias = UsersTests.NewUser(false, true);
            SiteClient site = Open(alias, "2", alias);
            // A null value removes chkActive from the post, the same as unchecking it.
            site.PostBack(null, site.Name("chkIsAdmin"), "on", site.Name("chkActive"), null, site.Name("btnSubmit"), "Submit");
            Assert.Contains("User updated successfully.", site.Html);

            site = Open(alias, "2", alias);
            Assert.Equal("on", Field(site, "chkIsAdmin"));
            Assert.Null(Field(site, "chkActive"));
            // Once inactive, the user's own sign-in is sent to the no-access page.
            Assert.EndsWith("/Errors/NoAccess.htm", new SiteClient(alias).Get("/Home.aspx").Url);
        }

        [Fact]
        public void AddUserFoundInDirectorySignsIn()
        {
            // Three directory people share a fresh prefix; the one without mail is not offered.
            string prefix = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string ldif = "";
            foreach (string s in new[] { "a", "b", "c" })
                ldif += "dn: cn=" + prefix + s + ",dc=localhost\nobjectClass: user\ncn: " + prefix + s + "\nsn: " + s +
                    "\ndisplayName: Person " + s.ToUpper() + "\nsAMAccountName: " + prefix + s + "\n" + (s == "c" ? "" : "mail: " + prefix + s + "@localhost\n") + "\n";
            LdapAdd(ldif);

            SiteClient site = new SiteClient("admin").Get(Page);
            site.PostBack(null, site.Name("txtUserAlias"), prefix, site.Name("btnFindUser"), "Find in Directory");
            // Two Select links: a and b. c is left out for having no mail.
            Assert.Equal(2, Regex.Matches(site.Html, ">Select<").Count);
            Assert.DoesNotContain(prefix + "c", site.Html);

            // The grid rows are zero-based, so select$1 picks the second row, which the next lines
            // show is prefix+b.
            site.PostBack(site.Target("gridUserSearchEdit"), "__EVENTARGUMENT", "select$1");
            Assert.Equal(prefix + "b", Field(site, "txtUserAlias"));
            Assert.Equal("Person B", Field(site, "txtUserName"));
            Assert.Equal(prefix + "b@localhost", Field(site, "txtUserEmail"));
            site.PostBack(null, site.Name("chkActive"), "on", site.Name("btnSubmit"), "Submit");
            Assert.Contains("User added successfully.", site.Html);
            // A new client signed in as the added alias reaches the home page.
            Assert.Contains("Welcome to SPM", new SiteClient(prefix + "b").Get("/Home.aspx").Html);

            // The same alias again is refused with the procedure's message.
            site.PostBack(null, site.Name("txtUserAlias"), prefix + "b", site.Name("txtUserName"), "Again", site.Name("btnSubmit"), "Submit");
            Assert.Contains("The user alias already exists.", site.Html);
        }

        [Fact]
        public void DirectoryNameWithApostropheIsStoredAsItIs()
        {
            string alias = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            LdapAdd("dn: cn=" + alias + ",dc=localhost\nobjectClass: user\ncn: " + alias + "\nsn: O'Brien\ndisplayName: Sean O'Brien\nsAMAccountName: "
                + alias + "\nmail: " + alias + "@localhost\n");
            SiteClient site = new SiteClient("admin").Get(Page);
            site.PostBack(null, site.Name("txtUserAlias"), alias, site.Name("btnFindUser"), "Find in Directory");
            site.PostBack(site.Target("gridUserSearchEdit"), "__EVENTARGUMENT", "select$0");
            Assert.Equal("Sean O'Brien", Field(site, "txtUserName"));
            site.PostBack(null, site.Name("chkActive"), "on", site.Name("btnSubmit"), "Submit");
            Assert.Contains("User added successfully.", site.Html);
            // Read back through the business layer, so the apostrophe must survive the database
            // insert and not only the page.
            Assert.Equal("Sean O'Brien", Microsoft.AceEngineering.SPM.SPMBusinessLayer.UsersBL.GetUserByUserAlias(alias).UserName);
        }

        [Fact]
        public void FindWithoutAliasShowsThePagesMessage()
        {
            SiteClient site = new SiteClient("admin").Get(Page);
            // The alias field is posted as the page shows it, which here is empty.
            site.PostBack(null, site.Name("btnFindUser"), "Find in Directory");
            Assert.Contains("Please enter minimum of 3 characters to search in Active Directory.", site.Html);
        }

        [Fact]
        public void NonAdminIsSentHome()
        {
            SiteClient site = new SiteClient(UsersTests.NewUser(false, true)).Get(Page);
            // Url after redirects, so a non-admin ends on the home page instead of the users page.
            Assert.EndsWith("/Home.aspx", site.Url);
        }

        private static void LdapAdd(string ldif)
        {
            // A simple bind (-x) to the local directory as its admin entry. The LDIF is passed on
            // standard input.
            ProcessStartInfo start = new ProcessStartInfo("ldapadd", "-x -H ldap://127.0.0.1 -D cn=admin,dc=localhost -w admin")
            { UseShellExecute = false, RedirectStandardInput = true };
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(ldif);
                // Closing the input ends ldapadd's read. Without it, WaitForExit would wait
                // forever.
                p.StandardInput.Close();
                p.WaitForExit();
                // A nonzero exit, for example on a duplicate dn, fails the test before the page is
                // used.
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
