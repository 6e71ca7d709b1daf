/*
 * Drives the application pages through SiteClient, which fetches a page and posts its controls
 * back, and reads the returned HTML with regular expressions. NewOrganization, NewContactType and
 * NewApplication call the business layer directly to create fresh data; other test classes call
 * them too. Each test gets a unique name from SiteClient.Unique, so tests do not collide over
 * names. The lifecycle image test uses a plain HttpClient instead, so that it can check the raw
 * bytes and the status code.
 */
using System;
using System.Net;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Xunit;

namespace SPM.Tests
{
    // The application data entry and view pages and the lifecycle graphics, over HTTP.
    public class ApplicationTests
    {
        /// <summary>
        /// Edit mode is reached with "?action=edit&amp;id=" on Entry, and View takes "?ID=".
        /// </summary>
        const string Entry = "/Application/ApplicationDataEntry.aspx", View = "/Application/ApplicationDataEntryView.aspx";

        /// <summary>A new top-level organization's ID.</summary>
        public static int NewOrganization()
        {
            string name = SiteClient.Unique("Org");
            // The test relies on an ID of 0 creating a new organization; a parent of 0 puts it at
            // the top level, like the parent value "0" on the Organization page.
            OrganizationBL.UpdateOrgByOrgID(0, name, 0, "admin");
            // The ID is not returned by the add, so it is found by scanning the flat list for the
            // first row with the new name.
            foreach (DataRow row in EVMETIAAssessmentBL.dsLoadDataSet("SPM_spGetFlatOrgList").Tables[0].Rows)
                if (row["OrgName"].ToString() == name) return (int)row["OrgID"];
            throw new Exception("organization not added");
        }

        /// <summary>A new enabled contact type's ID.</summary>
        public static string NewContactType()
        {
            string name = SiteClient.Unique("Type");
            ContactTypesBL.InsertContactType(name, "admin");
            return ContactTypesBL.GetEnabledContactTypes("ASC").Find(t => t.ContactType == name).ContactTypeID;
        }

        /// <summary>
        /// Adds an application as the data entry page does (ApplicationsBL.InsertApplication): owned
        /// by ownerAlias, with one contact "contact1" of a new contact type; returns its ID.
        /// </summary>
        public static int NewApplication(string name, string ownerAlias = "admin")
        {
            ApplicationCDE app = new ApplicationCDE
            {
                ApplicationName = name, Version = "1.0", Description = "Test application", OrgID = NewOrganization(),
                StartDate = new DateTime(2024, 1, 15).ToString(), CompletionDate = new DateTime(2024, 6, 30).ToString(),
                Active = true, CreatedBy = ownerAlias
            };
            // The XML holds two Contacts elements: contact1 with the new type and an email, and
            // ownerAlias under a fixed contact type ID with no email.
            string contacts = "<ContactList>"
                + "<Contacts><ContactName>Contact One</ContactName><ContactTypeID>" + NewContactType() + "</ContactTypeID><ContactEmail>contact1@example.com</ContactEmail><ContactAlias>contact1</ContactAlias></Contacts>"
                + "<Contacts><ContactName>" + ownerAlias + "</ContactName><ContactTypeID>99998b54-da83-4d1a-858c-43a377b86c9e</ContactTypeID><ContactAlias>" + ownerAlias + "</ContactAlias></Contacts>"
                + "</ContactList>";
            // InsertApplication returns the new ID as a string; int.Parse throws if it is not a
            // number.
            return int.Parse(ApplicationsBL.InsertApplication(app, "", contacts));
        }

        /// <summary>Searches on the view page and returns the IDs listed.</summary>
        static string Search(SiteClient site, string searchType, string text)
        {
            // As the tests use it, searchType "0" searches by name and "1" by ID. The caller
            // matches the listed options in the returned HTML.
            site.Get(View).PostBack(null, site.Name("rdsearchType"), searchType, site.Name("txtSearch"), text, site.Name("btnSearch"), "Search");
            return site.Html;
        }

        static SiteClient AddContact(SiteClient site, string alias, string typeID)
        {
            return site.PostBack(null, site.Name("txtInsertAlias"), alias, site.Name("ddlInsertContactType"), typeID,
                site.Name("txtInsertName"), "Name " + alias, site.Name("txtInsertEmail"), alias + "@example.com", site.Name("btnAdd"), "Add Contact");
        }

        static string[] Form(SiteClient site, string name, string version, string start)
        {
            // The ten strings are five name/value pairs, indices 0 to 9. Callers resize the array
            // to append more pairs.
            return new[] { site.Name("txtApplicationName"), name, site.Name("txtVersion"), version, site.Name("txtDescription"), "About " + name,
                site.Name("txtStartDate"), start, site.Name("txtCompletionDate"), "06/30/2024" };
        }

        [Fact]
        public void AddWithContactsAndAttributeThenFindByNameAndView()
        {
            string name = SiteClient.Unique("App"), typeID = NewContactType();
            int org = NewOrganization();
            SiteClient site = new SiteClient("admin").Get(Entry);
            AddContact(site, "alice", typeID);
            // Find User looks up the alias and fills the email box with "jsmith@localhost".
            site.PostBack(null, site.Name("txtInsertAlias"), "jsmith", site.Name("btnFindUser"), "Find User");
            Assert.Contains("value=\"jsmith@localhost\"", site.Html);
            // Only the type is posted with Add. The check below shows that the looked-up user was
            // added with the lookup's name.
            site.PostBack(null, site.Name("ddlInsertContactType"), typeID, site.Name("btnAdd"), "Add Contact");
            Assert.Contains("Jane Smith", site.Html);
            // The attribute is posted by its option value, read from the list, not by its text.
            string attribute = Regex.Match(site.Html, "<option value=\"([^\"]+)\">Internet Facing<").Groups[1].Value;
            string[] form = Form(site, name, "1.0", "01/15/2024");
            // The array grows from 10 to 16 entries, so indices 10 to 15 take three more pairs:
            // organization, attribute and the Submit button.
            Array.Resize(ref form, form.Length + 6);
            form[10] = site.Name("ddlOrgName"); form[11] = org.ToString();
            form[12] = site.Name("lstAttribute"); form[13] = attribute;
            form[14] = site.Name("btnSubmit"); form[15] = "Submit";
            site.PostBack(null, form);
            Assert.Contains("Application added sucessfully", site.Html);

            // The upper-cased search text checks that name search ignores case. The backreference
            // \1 requires the option text to end with the same ID as its value, e.g. value 42 with
            // text "Name(42)".
            Match found = Regex.Match(Search(site, "0", name.ToUpper()), "<option value=\"(\\d+)\">" + name + "\\(\\1\\)</option>");
            Assert.True(found.Success, "not found by name");
            site.PostBack(null, site.Name("lstApplicationNames"), found.Groups[1].Value, site.Name("btnGo"), "Go");
            Assert.Matches("lblVAppName\">" + name + "<", site.Html);
            Assert.Matches("lblVAppOwner\">admin<", site.Html);
            Assert.Contains("About " + name, site.Html);
            Assert.Contains("Name alice", site.Html);
            Assert.Contains("<td>Jane Smith</td><td>jsmith@localhost</td>", site.Html);
            Assert.Contains("Internet Facing", site.Html);
            // A new application has no submitted responses, and the view says so.
            Assert.Contains("responses for this application have not been submitted", site.Html);
        }

        [Fact]
        public void FindByIdAndRefuseNonNumericId()
        {
            string name = SiteClient.Unique("App");
            int id = NewApplication(name);
            Assert.Contains("<option value=\"" + id + "\">" + name + "(" + id + ")</option>", Search(new SiteClient("admin"), "1", id.ToString()));
            Assert.Contains("Invalid Application ID was entered.", Search(new SiteClient("admin"), "1", "abc"));
        }

        [Fact]
        public void EditChangesDataAndDeletesContact()
        {
            string name = SiteClient.Unique("App");
            int id = NewApplication(name);
            // A user other than the owner edits. The owner label is still admin afterwards.
            SiteClient site = new SiteClient(UsersTests.NewUser(false, true)).Get(Entry + "?action=edit&id=" + id);
            Assert.Contains("contact1@example.com", site.Html);
            // Row 0 of the contact grid is contact1, the first contact NewApplication put in its
            // XML.
            site.PostBack(site.Target("gridApplicationContact"), "__EVENTARGUMENT", "Delete$0");
            Assert.DoesNotContain("contact1@example.com", site.Html);
            site.PostBack(null, site.Name("txtVersion"), "2.0", site.Name("txtActualCompletedDate"), "07/01/2024", site.Name("btnUpdate"), "Update");
            Assert.Contains("Application updated sucessfully", site.Html);
            // A successful update leaves the browser on the view page for the same ID.
            Assert.Contains(View + "?ID=" + id, site.Url);
            Assert.Matches("lblVVersionNumber\">2.0<", site.Html);
            // The optional zeros accept the date with or without leading zeros.
            Assert.Matches("lblVActualCompletedDate\">0?7/0?1/2024<", site.Html);
            Assert.DoesNotContain("contact1", site.Html);
            Assert.Matches("lblVAppOwner\">admin<", site.Html);
            // The description box went back as Mono renders it, with two tabs before the text.
            Assert.Equal("Test application", ApplicationsBL.GetApplicationDataByID(id).Description);
        }

        [Fact]
        public void ContactsAndOwnerCountAsContacts()
        {
            int id = NewApplication(SiteClient.Unique("App"));
            // A listed contact gives a nonzero result, and so does the owner in upper case. An
            // alias not on the application gives 0.
            Assert.NotEqual(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(id, "contact1"));
            Assert.NotEqual(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(id, "ADMIN"));
            Assert.Equal(0, EVMETIAAssessmentBL.RestictUpdatesToContacts(id, "someone"));
        }

        [Fact]
        public void CopyIsANewApplicationOwnedByTheCopier()
        {
            string name = SiteClient.Unique("App"), copier = UsersTests.NewUser(false, true);
            int id = NewApplication(name);
            SiteClient site = new SiteClient(copier).Get(View + "?ID=" + id);
            // Copy opens the entry form filled with the original's data, but with the copier as
            // owner.
            site.PostBack(site.Target("lnkCopy"));
            Assert.Contains("value=\"" + name + "\"", site.Html);
            Assert.Matches("lblAppOwnerText\">" + copier + "<", site.Html);
            site.PostBack(null, site.Name("txtApplicationName"), name + " copy", site.Name("btnSubmit"), "Submit");
            Assert.Contains("Application added sucessfully", site.Html);

            // The first option in the search results is taken as the copy's ID.
            string copyID = Regex.Match(Search(site, "0", name + " copy"), "<option value=\"(\\d+)\"").Groups[1].Value;
            site.Get(View + "?ID=" + copyID);
            Assert.Matches("lblVAppOwner\">" + copier + "<", site.Html);
            Assert.Contains("contact1@example.com", site.Html);
            // The original keeps its owner after being copied.
            Assert.Matches("lblVAppOwner\">admin<", site.Get(View + "?ID=" + id).Html);
        }

        [Fact]
        public void BadInputIsRefusedWithThePagesMessage()
        {
            string name = SiteClient.Unique("App");
            NewApplication(name);
            SiteClient site = new SiteClient("admin").Get(Entry);
            // Only an invalid start date is posted, so the validation summary lists the missing
            // name and organization as well.
            site.PostBack(null, site.Name("txtStartDate"), "someday", site.Name("btnSubmit"), "Submit");
            Assert.Contains("Please correct the following:", site.Html);
            Assert.Contains("Required Field: Application Name", site.Html);
            Assert.Contains("Required Field: Organization", site.Html);
            Assert.Contains("Invalid Input: Start Date", site.Html);

            string[] form = Form(site, name, "1.0", "01/15/2024");
            // Two pairs are appended at indices 10 to 13: a new organization and Submit. Name and
            // version 1.0 repeat the application added above.
            Array.Resize(ref form, form.Length + 4);
            form[10] = site.Name("ddlOrgName"); form[11] = NewOrganization().ToString();
            form[12] = site.Name("btnSubmit"); form[13] = "Submit";
            // A fresh page is fetched so the earlier failed postback's state does not carry into
            // this one.
            site.Get(Entry).PostBack(null, form);
            Assert.Contains("The Application Name with the same version number already exists.", site.Html);
        }

        [Fact]
        public void LifecycleImageIsAJpegForGreenAndRed()
        {
            HttpClient http = new HttpClient();
            // The request sends Basic credentials for the admin account in the Authorization
            // header.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("localhost\\admin:x")));
            foreach (string status in new[] { "green", "red" })
            {
                HttpResponseMessage response = http.GetAsync(SiteClient.Root + "/Controls/temp/LifecycleGraphics.aspx?LC=Design&Status=" + status).Result;
                byte[] image = response.Content.ReadAsByteArrayAsync().Result;
                Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
                // JPEG data starts with the bytes FF D8. The length check rules out a near-empty
                // body, and the status names the failing case.
                Assert.True(image.Length > 100 && image[0] == 0xFF && image[1] == 0xD8, status);
            }
            // A page error is not swallowed into an empty page: without a status the page fails.
            Assert.Equal(HttpStatusCode.InternalServerError, http.GetAsync(SiteClient.Root + "/Controls/temp/LifecycleGraphics.aspx?LC=Design").Result.StatusCode);
        }
    }
}
