/*
 * Drives the running site over HTTP through SiteClient, signing in under an alias and checking the
 * returned markup or the final URL after redirects. Each test builds its own client, so tests
 * share no cookies or pages. They share only the users database, which supplies the admin alias
 * and fresh users from UsersTests.NewUser.
 */
using Xunit;

namespace SPM.Tests
{
    // Signing in, the master page, the home page and refused input, over HTTP.
    public class SiteTests
    {
        [Fact]
        public void AdminSeesHomeWithAliasAndAdminLinks()
        {
            SiteClient site = new SiteClient("admin").Get("/");
            Assert.Contains("Welcome to SPM", site.Html);
            // The pattern needs the element after lblname to hold exactly the text admin, so the
            // page must show the signed-in alias.
            Assert.Matches("lblname\"[^>]*>admin<", site.Html);
            Assert.Contains("lbnUsers", site.Html);
            Assert.Contains("lbnMapping", site.Html);
        }

        [Fact]
        public void NonAdminSeesNoAdminLinks()
        {
            // NewUser(false, true) gives an active non-admin with a fresh alias, so the entry link
            // must appear but the users link must not.
            SiteClient site = new SiteClient(UsersTests.NewUser(false, true)).Get("/Home.aspx");
            Assert.Contains("Welcome to SPM", site.Html);
            Assert.Contains("lbnEntry", site.Html);
            Assert.DoesNotContain("lbnUsers", site.Html);
        }

        [Fact]
        public void UnknownAliasLandsOnNoAccess()
        {
            SiteClient site = new SiteClient("stranger").Get("/Home.aspx");
            // Url is the address after SiteClient has followed any 301 to 303 redirects, so its
            // ending shows where the unknown alias was sent.
            Assert.EndsWith("/Errors/NoAccess.htm", site.Url);
            Assert.Contains("No access", site.Html);
        }

        [Fact]
        public void NavigationLinkRedirectsToItsPage()
        {
            SiteClient site = new SiteClient("admin").Get("/Home.aspx");
            // Posting the link's UniqueID as __EVENTTARGET acts as a click on it.
            site.PostBack(site.Target("lbnHome"));
            Assert.EndsWith("/Home.aspx", site.Url);
            Assert.Contains("Welcome to SPM", site.Html);
        }

        [Fact]
        public void MarkupInAFieldLandsOnMaliciousInput()
        {
            SiteClient site = new SiteClient("admin").Get("/Admin/ContactTypes.aspx");
            // The field's name and value plus the button's name and text make the post look like a
            // Save click with markup in the field.
            site.PostBack(null, site.Name("txtContactType"), "<script>", site.Name("btnSave"), "Save");
            Assert.EndsWith("/Errors/MaliciousInput.htm", site.Url);
        }

        [Fact]
        public void FailedRemoteRequestShowsTheGenericErrorPage()
        {
            SiteClient site = new SiteClient("admin").Get("/Workflow/Tasks.aspx");
            // Set after the GET, so only the postback goes over FastCGI, with this as REMOTE_ADDR
            // instead of a local address.
            site.RemoteAddress = "203.0.113.7";
            // PostgreSQL refuses the NUL in the name: the page transfers to the generic error page.
            site.PostBack(null, site.Name("txtSearch"), "x\0y", site.Name("btnSearch"), "Search");
            Assert.Contains("Something went wrong while handling your request", site.Html);
        }
    }
}
