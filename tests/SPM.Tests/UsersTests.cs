/*
 * Calls the users' business-layer methods directly, without the site. NewUser inserts a user with
 * a unique alias and returns it, and the tests here and in UsersPageTests build on that. Each
 * check then reads the user back through validation, the admin flag, search by name or alias, or
 * lookup by guid.
 */
using System;
using System.Data;
using Microsoft.AceEngineering.SPM.SPMBusinessLayer;
using Microsoft.AceEngineering.SPM.SPMCustomDataEntity;
using Xunit;

namespace SPM.Tests
{
    // The users' procedures, through UsersBL -> UsersDL -> SqlHelper -> SqlClient -> the stand-in.
    public class UsersTests
    {
        /// <summary>Adds a user the way the users page does, with a fresh alias.</summary>
        public static string NewUser(bool isAdmin, bool isActive)
        {
            // "u" plus 10 hex digits, 11 characters, so no two runs share an alias.
            string alias = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // A new guid makes this an insert. The name "Test " plus the alias is what the page
            // tests search for and match.
            UsersBL.UpdateInsertUser(Guid.NewGuid(), "Test " + alias, alias, alias + "@example.com", isAdmin, isActive, "admin");
            return alias;
        }

        [Fact]
        public void ValidateUserGivesActiveAndAdminFlags()
        {
            UserCDE admin = UsersBL.ValidateUser("admin");
            Assert.True(admin.Active);
            Assert.True(admin.Admin);
            Assert.Equal("admin", admin.UserAlias);

            string alias = NewUser(false, true);
            UserCDE user = UsersBL.ValidateUser(alias);
            Assert.True(user.Active);
            Assert.False(user.Admin);

            // An alias never added still yields a user object, with Active false.
            Assert.False(UsersBL.ValidateUser("nobody" + Guid.NewGuid().ToString("N")).Active);
            // Admin but inactive: Active is false despite the admin flag.
            Assert.False(UsersBL.ValidateUser(NewUser(true, false)).Active);
        }

        [Fact]
        public void GetUserAdmin()
        {
            Assert.True(UsersBL.GetUserAdmin("admin"));
            Assert.False(UsersBL.GetUserAdmin(NewUser(false, true)));
        }

        [Fact]
        public void InsertThenUpdateThenSearch()
        {
            string alias = NewUser(false, true);
            // Search type 1 is by name. The alias inside the name makes exactly one row the
            // expected result.
            DataTable byName = UsersBL.dsSearchUser("Test " + alias, 1).Tables[0];
            Assert.Equal(1, byName.Rows.Count);
            string guid = byName.Rows[0]["UserGuid"].ToString();

            // Passing the existing guid updates that user instead of adding one.
            UsersBL.UpdateInsertUser(new Guid(guid), "Renamed " + alias, alias, alias + "@example.org", true, true, "admin");
            DataRow row = UsersBL.dsSearchUserByGuid(guid).Tables[0].Rows[0];
            Assert.Equal("Renamed " + alias, row["UserName"].ToString());
            Assert.True(UsersBL.GetUserAdmin(alias));
            UserCDE user = UsersBL.GetUserByUserAlias(alias);
            Assert.Equal(alias + "@example.org", user.UserEmail);

            DataTable byAlias = UsersBL.dsSearchUser(alias, 2).Tables[0];
            Assert.Equal(1, byAlias.Rows.Count);
        }

        [Fact]
        public void DuplicateAliasIsRefused()
        {
            string alias = NewUser(false, true);
            // Same alias with a new guid must throw, with a message starting "APMError".
            Exception e = Assert.ThrowsAny<Exception>(() => UsersBL.UpdateInsertUser(Guid.NewGuid(), "Other", alias, "o@example.com", false, true, "admin"));
            Assert.StartsWith("APMError", e.Message);
        }
    }
}
