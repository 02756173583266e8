/*
 * Checks how the installer creates the default login in the access-control tables. On an empty
 * database it must add the login, one Admin role, that role's sub-role and user links, and twelve
 * rights. A login that already exists under a different letter case keeps its own fields and only
 * gains the links and rights, even when the call runs twice. Each test clears all five tables in
 * finally, because the assertions count whole tables.
 */
using System.Data;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class DefaultLoginTests
    {
        /// <summary>
        /// Deletes every row of the five tables, not only the test's own. Both tests count whole
        /// tables and so assume they start empty.
        /// </summary>
        private static void RemoveLoginRows()
        {
            foreach (string sTable in new[] { "ZACCUSR", "ACCESSROLES", "SUBROLES", "ROLEUSERS", "ROLERIGHTS" })
            {
                TestDatabase.Execute("DELETE FROM CORE_ACCESSCONTROL." + sTable);
            }
        }

        [Fact]
        public void CreatesTheDefaultLoginItsAdminRoleAndRights()
        {
            try
            {
                // The login is read back by the upper-case name the installer writes. EXPDAYS 0
                // and ROLEADMIN 'Y' are the values a newly created login must carry.
                Assert.True(new MDInstaller().CreateDefaultLoginAfterChecking(TestDatabase.Provider, false, true, false).IsSuccess);
                DataRow oUser = TestDatabase.Query("SELECT USRKEY, EXPDAYS, UNIQUEPWD, ROLEADMIN FROM CORE_ACCESSCONTROL.ZACCUSR WHERE USRNAME = 'WELRIRIX8'").Rows[0];
                Assert.Equal(0, oUser["EXPDAYS"]);
                Assert.Equal("Y", oUser["ROLEADMIN"]);
                object oRoleKey = TestDatabase.Query("SELECT ROLEKEY FROM CORE_ACCESSCONTROL.ACCESSROLES WHERE ROLENAME = 'Admin'").Rows[0]["ROLEKEY"];
                // The Admin role must sit under parent 999 in SUBROLES and be linked exactly once
                // to the new login.
                Assert.Equal(1, TestDatabase.Query("SELECT PARENT FROM CORE_ACCESSCONTROL.SUBROLES WHERE PARENT = 999 AND ROLEKEY = " + oRoleKey).Rows.Count);
                Assert.Equal(1, TestDatabase.Query("SELECT USRKEY FROM CORE_ACCESSCONTROL.ROLEUSERS WHERE USRKEY = " + oUser["USRKEY"] + " AND ROLEKEY = " + oRoleKey).Rows.Count);
                // The role gets twelve rights. The next check counts the whole role table, so no
                // role other than Admin may appear.
                Assert.Equal(12, TestDatabase.Query("SELECT ACCESSID FROM CORE_ACCESSCONTROL.ROLERIGHTS WHERE ROLEKEY = " + oRoleKey).Rows.Count);
                Assert.Equal(1, TestDatabase.Query("SELECT ROLEKEY FROM CORE_ACCESSCONTROL.ACCESSROLES").Rows.Count);
            }
            finally
            {
                RemoveLoginRows();
            }
        }

        [Fact]
        public void AnExistingLoginIsLeftAloneAndGetsTheRights()
        {
            // The row is stored in mixed case. The single-user count below holds only if the
            // installer matches it to its upper-case default name instead of adding a second
            // login.
            TestDatabase.Execute("INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (EMPID, USRNAME, ROLEADMIN) VALUES ('E1', 'Welririx8', 'N')");
            try
            {
                MDInstaller oInstaller = new MDInstaller();
                Assert.True(oInstaller.CreateDefaultLoginAfterChecking(TestDatabase.Provider, false, false, false).IsSuccess);
                // The repeated call must not duplicate the role link or the twelve rights, nor
                // touch EMPID and ROLEADMIN.
                Assert.True(oInstaller.CreateDefaultLoginAfterChecking(TestDatabase.Provider, false, false, false).IsSuccess);
                DataTable oUsers = TestDatabase.Query("SELECT USRKEY, EMPID, ROLEADMIN FROM CORE_ACCESSCONTROL.ZACCUSR");
                Assert.Equal(1, oUsers.Rows.Count);
                Assert.Equal("E1", oUsers.Rows[0]["EMPID"]);
                Assert.Equal("N", oUsers.Rows[0]["ROLEADMIN"]);
                Assert.Equal(1, TestDatabase.Query("SELECT ROLEKEY FROM CORE_ACCESSCONTROL.ROLEUSERS WHERE USRKEY = " + oUsers.Rows[0]["USRKEY"]).Rows.Count);
                Assert.Equal(12, TestDatabase.Query("SELECT ACCESSID FROM CORE_ACCESSCONTROL.ROLERIGHTS").Rows.Count);
            }
            finally
            {
                RemoveLoginRows();
            }
        }
    }
}
