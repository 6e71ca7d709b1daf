/*
 * Exercises the portal's widget data through WidgetDataAccess and the page that hosts the widgets.
 * Each test makes a fresh alias, so users start unregistered and results do not depend on earlier
 * runs. Rows come back as dictionaries of strings, so flags and numbers are compared as text such
 * as "True" or "3". Registration through CreateDefaultWidgets must come before any per-user call
 * succeeds. The last test shows that opening the page performs that registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Data;
using Xunit;

namespace SPM.Tests
{
    // The widget library's portal database through WidgetDataAccess, and its example page.
    public class WidgetTests
    {
        /// <summary>
        /// "w" plus 10 hex digits, distinct from the users tests' "u" aliases.
        /// </summary>
        static string NewAlias() { return "w" + Guid.NewGuid().ToString("N").Substring(0, 10); }

        static Dictionary<string, string> Instance(WidgetDataAccess data, string alias, string widgetId)
        {
            // Null when the user has no instance of that widget. Throws if there is more than one.
            return data.GetUserWidgetInstances(alias).SingleOrDefault(i => i["WidgetId"] == widgetId);
        }

        [Fact]
        public void NewUserIsRegisteredWithTheDefaultWidgets()
        {
            WidgetDataAccess data = new WidgetDataAccess();
            string alias = NewAlias();
            Assert.False(data.IsUserRegistered(alias));
            // True on the first call only. The uppercase lookup shows aliases match regardless of
            // case.
            Assert.True(data.CreateDefaultWidgets(alias));
            Assert.True(data.IsUserRegistered(alias.ToUpper()));
            Assert.True(data.GetUserId(alias) > 0);
            Assert.False(data.CreateDefaultWidgets(alias)); // registered already

            List<Dictionary<string, string>> defaults = data.GetWidgetList().Where(w => w["IsDefault"] == "True").ToList();
            List<Dictionary<string, string>> mine = data.GetUserWidgetInstances(alias);
            Assert.NotEmpty(defaults);
            // Sequence equality also checks order: the instances come back in the same order as
            // the default widgets in the list.
            Assert.Equal(defaults.Select(w => w["WidgetId"]), mine.Select(i => i["WidgetId"]));
            Assert.Equal(defaults.Select(w => w["Name"] + "|" + w["DefaultState"]), mine.Select(i => i["Title"] + "|" + i["State"]));
            Assert.All(mine, i => Assert.Equal(data.GetUserId(alias).ToString(), i["UserId"]));
        }

        [Fact]
        public void AddMoveResizeSaveStateAndDeleteAWidget()
        {
            WidgetDataAccess data = new WidgetDataAccess();
            string alias = NewAlias();
            data.CreateDefaultWidgets(alias);
            // A non-default widget, so the new user does not already hold an instance of it.
            int id = int.Parse(data.GetWidgetList().First(w => w["IsDefault"] == "False")["WidgetId"]);

            Assert.True(data.AddWidget(alias, id, 1, 2, 1, "Mine", "first", 1));
            Assert.False(data.AddWidget(alias, id, 1, 2, 1, "Again", "again", 1)); // he has it already
            Assert.True(data.SaveWidgetPosition(alias, id, 4, 3));
            Assert.True(data.ModifyWidgetSize(alias, id, 0));
            Assert.True(data.SaveWidgetState(alias, id, "second"));
            Dictionary<string, string> widget = Instance(data, alias, id.ToString());
            // each call changed only what it sent
            Assert.Equal(new[] { "3", "4", "0", "Mine", "second", "1" },
                new[] { widget["ColumnNo"], widget["OrderNo"], widget["Expanded"], widget["Title"], widget["State"], widget["VersionNo"] });
            Assert.Equal(id.ToString(), data.GetUserWidgetInstances(alias).Last()["WidgetId"]); // column 3 comes last

            // UpdateWidget replaces title, state and version together.
            Assert.True(data.UpdateWidget(alias, id, 1, 1, 1, "Renamed", "third", 2));
            Assert.Equal("Renamed|third|2", string.Join("|", new[] { "Title", "State", "VersionNo" }.Select(k => Instance(data, alias, id.ToString())[k])));

            Assert.True(data.DeleteWidget(alias, id));
            Assert.Null(Instance(data, alias, id.ToString()));
            // After deletion, the same calls on that widget return false instead of throwing.
            Assert.False(data.DeleteWidget(alias, id));
            Assert.False(data.SaveWidgetState(alias, id, "gone"));
            // A widget id of -1 is refused even for a registered user.
            Assert.False(data.AddWidget(alias, -1, 1, 1, 1, "No such widget", "", 1));
        }

        [Fact]
        public void UnknownUserHasNoIdNoWidgetsAndCannotChangeAny()
        {
            WidgetDataAccess data = new WidgetDataAccess();
            string alias = NewAlias();
            // Any listed widget serves, since the user is never registered.
            int id = int.Parse(data.GetWidgetList()[0]["WidgetId"]);
            // An unknown alias gets id 0.
            Assert.Equal(0, data.GetUserId(alias));
            Assert.Empty(data.GetUserWidgetInstances(alias));
            Assert.False(data.AddWidget(alias, id, 1, 1, 1, "T", "S", 1));
            Assert.False(data.ModifyWidgetSize(alias, id, 0));
            Assert.False(data.DeleteWidget(alias, id));
            Assert.False(data.IsUserRegistered(alias)); // none of that registered him
        }

        [Fact]
        public void ExamplePageRegistersTheUserAndShowsHisWidgetsInHosts()
        {
            string alias = NewAlias();
            // Opening the page as a fresh alias is the only step that can register that user here.
            string html = new SiteClient(alias).Get("/Widgets.aspx").Html;
            WidgetDataAccess data = new WidgetDataAccess();
            Assert.True(data.IsUserRegistered(alias));
            List<Dictionary<string, string>> mine = data.GetUserWidgetInstances(alias);
            // Splitting on the class text gives one more piece than there are matches, for example
            // 3 hosts give 4 pieces.
            Assert.Equal(mine.Count, html.Split(new[] { "class=\"widget\"" }, StringSplitOptions.None).Length - 1);
            foreach (Dictionary<string, string> i in mine)
                Assert.Matches("<h3>" + Regex.Escape(i["Title"]) + "</h3>\\s*<span id=\"[^\"]*Widget" + i["WidgetInstanceId"] + "_Text\">" + Regex.Escape(i["State"]) + "</span>", html);
        }
    }
}
