/*
 * Tests the installer lock kept in METADATA.DBINPROCESSSTATE of the source database. A second
 * instance is refused with 31010 and the holder's name, and StealLock lets it take the lock over.
 * Jobs return 31011 for an instance without the lock. Each test unlocks at the end so the next one
 * starts free.
 */
using System.Data;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class MDInstallerLockTests
    {
        [Fact]
        public void ALockIsTakenRefusedStolenAndReleased()
        {
            MDInstaller oFirst = new MDInstaller(), oSecond = new MDInstaller();
            Assert.True(oFirst.Lock("alice", TestDatabase.Provider).IsSuccess);
            StaticHelpers.LogIt("locked", "", TestDatabase.Provider);
            // SetStartingLogKey records the highest LOGKEY, here the row just logged, and
            // GetStartingLogKey hands that value back.
            Assert.True(oFirst.SetStartingLogKey(TestDatabase.Provider).IsSuccess);
            int iLogKey;
            oFirst.GetStartingLogKey(out iLogKey);
            Assert.Equal(TestDatabase.Query("SELECT MAX(LOGKEY) AS K FROM METADATA.DBLOG").Rows[0]["K"], iLogKey);

            Result oResult = oSecond.Lock("bob", TestDatabase.Provider);
            Assert.Equal(31010, oResult.Code);
            // The refusal's description ends with the current holder's name.
            Assert.EndsWith("alice", oResult.Description);

            Assert.True(oSecond.StealLock("bob", TestDatabase.Provider).IsSuccess);
            // After the steal, a fresh instance is refused and the description names the new
            // holder.
            oResult = new MDInstaller().Lock("alice", TestDatabase.Provider);
            Assert.Equal(31010, oResult.Code);
            Assert.EndsWith("bob", oResult.Description);

            Assert.True(oSecond.UnLock(TestDatabase.Provider).IsSuccess);
            // Unlocking leaves no row with a STARTDTTM, which is why a third instance can lock
            // again.
            Assert.Equal(0, TestDatabase.Query("SELECT MODBY FROM METADATA.DBINPROCESSSTATE WHERE STARTDTTM IS NOT NULL").Rows.Count);
            MDInstaller oThird = new MDInstaller();
            Assert.True(oThird.Lock("alice", TestDatabase.Provider).IsSuccess);
            Assert.True(oThird.UnLock(TestDatabase.Provider).IsSuccess);
        }

        [Fact]
        public void JobsRefuseAnInstanceWithoutTheLock()
        {
            MDInstaller oHolder = new MDInstaller(), oRefused = new MDInstaller();
            Assert.True(oHolder.Lock("alice", TestDatabase.Provider).IsSuccess);
            try
            {
                Assert.Equal(31010, oRefused.Lock("bob", TestDatabase.Provider).Code);
                Assert.Equal(31011, oRefused.ImportMetaData("", TestDatabase.Provider, null, null, false, false, null).Code);
                // A fresh instance that never called Lock is refused as well, just like the one
                // whose Lock was refused.
                Assert.Equal(31011, new MDInstaller().CreateDBAlterationForProductFamilies(new System.Collections.ArrayList { "Inventory" }, false, TestDatabase.Provider, null, false, false, null).Code);
            }
            finally
            {
                oHolder.UnLock(TestDatabase.Provider);
            }
        }

        [Fact]
        public void AMissingLockTableMeansFree()
        {
            TestDatabase.Execute("DROP TABLE METADATA.DBINPROCESSSTATE");
            MDInstaller oInstaller = new MDInstaller();
            try
            {
                Assert.True(oInstaller.Lock("alice", TestDatabase.Provider).IsSuccess);
            }
            finally
            {
                // Recreated in finally with the columns the lock uses and an identity starting at
                // 1000, so later tests find the table again.
                TestDatabase.Execute("CREATE TABLE METADATA.DBINPROCESSSTATE (INPROCESSKEY INTEGER IDENTITY(1000,1), STARTDTTM DATETIME, MODBY NVARCHAR(50), PRIMARY KEY(INPROCESSKEY))");
            }
            // The flag was set, so this instance may run the jobs and release.
            Assert.True(oInstaller.UnLock(TestDatabase.Provider).IsSuccess);
        }
    }
}
