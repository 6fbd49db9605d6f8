/*
 * Exercises a data session against the shared database from the MdasDatabase fixture: connecting,
 * user security and lock release, loading the field layout, saving settings and windows, looking
 * up texts, and closing. Each test opens sessions through db.Open and checks results both through
 * the session and directly in the tables with db.Scalar. The database is shared by every test in
 * the class, so rows one test writes (settings, locks, logins) stay for the others. The login
 * check therefore counts rows before acting and compares against that count.
 */
using System;
using System.Data;
using System.Linq;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Global;
using Xunit;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>Connecting, the user and its security, the application, settings, texts, closing.</summary>
    [Collection("MDAS")]
    public class SessionTests : IClassFixture<MdasDatabase>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and passes the same instance to every
        /// test's constructor.
        /// </summary>
        readonly MdasDatabase db;
        public SessionTests(MdasDatabase db) { this.db = db; }

        [Fact]
        public void ConnectAnswersEmptyOrTheErrorTextAndQuickConnectsToAnotherCatalogue()
        {
            var connection = new DataConnection();
            // An empty answer means success, so a connection is usable only after DCInitialize has
            // returned "".
            Assert.Equal("", connection.DCInitialize("mdas", db.Server));
            Assert.Equal("mdas", connection.MainConnection().Database);
            // QuickConnection takes its own catalogue name, so it can reach another catalogue on
            // the same server.
            Assert.Equal("archive", connection.QuickConnection("archive", db.Server).Database);

            // Binding to port 0 gets a free loopback port, and stopping the listener leaves
            // nothing listening there. The connection to it then fails and DCInitialize must
            // answer with a non-empty error text.
            var unused = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            unused.Start();
            int port = ((System.Net.IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            Assert.NotEqual("", new DataConnection().DCInitialize("mdas", "127.0.0.1," + port));
        }

        [Fact]
        public void UserSecurityComesFromTheUserRowAndStartReleasesTheUsersLocks()
        {
            // One lock each for user 1 and user 2, so releasing only user 2's locks can be told
            // apart from releasing all of them.
            db.Query($"INSERT INTO tMDAS_Record_Lock (RecordID, UserID, DateLocked) VALUES ('{Guid.NewGuid()}', 1, '2024-01-01 00:00:00.000'), ('{Guid.NewGuid()}', 2, '2024-01-01 00:00:00.000')");
            // A host that knows the user's code before signing in releases that user's locks.
            var clerk = db.Open("clerk", userCode: "2");
            Assert.Equal(0, Convert.ToInt32(db.Scalar("select count(*) from tMDAS_Record_Lock where UserID = 2")));
            Assert.Equal(1, Convert.ToInt32(db.Scalar("select count(*) from tMDAS_Record_Lock where UserID = 1")));
            // A host that starts before any user is known releases no one's locks.
            db.Open("clerk");
            // After an open with no user code, user 1's lock is still there.
            Assert.Equal(1, Convert.ToInt32(db.Scalar("select count(*) from tMDAS_Record_Lock where UserID = 1")));

            var admin = db.Open("admin");

            Assert.Equal("1", admin.Data.UserID);
            Assert.Equal("200409", admin.Data.UserSensitivityLevel);
            // The admin row yields the widest access level and every capability flag checked here.
            Assert.Equal(M20GlobalVaribles.g_SecurityLevels.ReadWriteAddDeletePurge, admin.Security.MDAS_AccessLevel);
            Assert.True(admin.Security.MDAS_CanAccessMDAS && admin.Security.MDAS_CanPrint && admin.Security.MDAS_CanExport);
            Assert.True(admin.Security.MDAS_CanAddLayer && admin.Security.MDAS_CanAddPrivacyLayer && admin.Security.MDAS_CanLockRecord);
            Assert.Equal("Admin User", admin.Security.M20_UserDescription);

            Assert.Equal("2", clerk.Data.UserID);
            Assert.True(clerk.Security.MDAS_CanSaveRecord);
            // Each of these clerk flags is false even though saving is allowed, so capabilities
            // are set one by one rather than all from one level.
            Assert.False(clerk.Security.MDAS_CanAddRecord || clerk.Security.MDAS_CanPrint || clerk.Security.MDAS_CanSaveLayer || clerk.Security.MDAS_CanLockRecord);
            Assert.Equal(M20GlobalVaribles.g_SecurityLevels.Read, clerk.Security.MDAS_LayerAccessLevel);

            // The guest is refused access, but the sensitivity level still equals the admin's.
            var guest = db.Open("guest");
            Assert.False(guest.Security.MDAS_CanAccessMDAS);
            Assert.Equal("200409", guest.Data.UserSensitivityLevel);
        }

        [Fact]
        public void ApplicationLoadsTheLayoutOfUserOrRoleTheSettingsAndTheLoginRow()
        {
            var admin = db.Open("admin");
            admin.Load(Ids.D);
            // The layout is read as each field row's Header_User, in the order FieldList returns
            // them.
            var fields = admin.Data.FieldList().Cast<DataRowView>().Select(r => r["Header_User"].ToString()).ToArray();
            Assert.Equal(new[] { "Group", "Note", "Privacy", "Visit" }, fields);
            // The stored 180 wins over the default 150 passed in. A missing setting would give
            // back the default.
            Assert.Equal(180, admin.Data.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Field_CW", 150));
            Assert.Equal(200, admin.Data.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Data_CW", 200));
            // Setting the application again reads the layout afresh.
            admin.Data.ApplicationID = "1";
            // Loading again after ApplicationID is reassigned must give the same four headers in
            // the same order.
            admin.Load(Ids.D);
            Assert.Equal(fields, admin.Data.FieldList().Cast<DataRowView>().Select(r => r["Header_User"].ToString()).ToArray());

            // The clerk's role (1) has the layout stored under user 1.
            var clerk = db.Open("clerk");
            clerk.Load(Ids.D);
            // The clerk's own user has no layout, so the four fields come through its role.
            Assert.Equal(4, clerk.Data.FieldList().Count);

            // Earlier opens in the shared database may already have added login rows for user 2,
            // so the count is taken first.
            int logins = Convert.ToInt32(db.Scalar("select count(*) from tMDAS_SYS_Login where UserID = 2"));
            clerk.Data.M20ApplicationClosing += (s, e) => { };
            clerk.Data.CloseThisApplication();
            // Closing completes exactly one login row, with both LoginTime and LogoutTime filled
            // in.
            Assert.Equal(logins + 1, Convert.ToInt32(db.Scalar("select count(*) from tMDAS_SYS_Login where UserID = 2 and LogoutTime is not null and LoginTime is not null")));
        }

        [Fact]
        public void SettingsAndWindowsAreSavedAndCloseReleasesLocksAndRaisesClosing()
        {
            var admin = db.Open("admin");
            admin.Data.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Field_CW", "222");
            admin.Data.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Data_CW", "333");
            // With an int default the stored text "222" comes back parsed as 222. The overload
            // without a default gives back the raw text.
            Assert.Equal(222, admin.Data.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Field_CW", 150));
            Assert.Equal("333", admin.Data.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Data_CW"));

            Assert.Empty(admin.Data.LoadUserWindows());
            admin.Data.SaveUserWindows(new byte[] { 1, 2, 3 });
            // The bytes are read back through a fresh session, so they must have been stored in
            // the database, not only kept in memory.
            Assert.Equal(new byte[] { 1, 2, 3 }, db.Open("admin").Data.LoadUserWindows());

            admin.Data.CurrentRecord = Ids.D;
            // LockMDASRecord answers false for this record here.
            Assert.False(admin.Data.LockMDASRecord());
            bool closing = false;
            admin.Data.M20ApplicationClosing += (s, e) => closing = true;
            admin.Data.CloseThisApplication();

            // The handler attached above must have run before CloseThisApplication returned.
            Assert.True(closing);
            // Settings are stored as text in W_CustomUserSettingsMDAS, keyed by user and property.
            Assert.Equal("222", db.Scalar("select Val from W_CustomUserSettingsMDAS where UserID = 1 and Property = 'MDAS_M20Grid_grdMainGrid_Field_CW'"));
            Assert.Equal("333", db.Scalar("select Val from W_CustomUserSettingsMDAS where UserID = 1 and Property = 'MDAS_M20Grid_grdMainGrid_Data_CW'"));
            // After closing, none of user 1's locks remain.
            Assert.Equal(0, Convert.ToInt32(db.Scalar("select count(*) from tMDAS_Record_Lock where UserID = 1")));
        }

        [Fact]
        public void TextsComeFromTheResourceAndMessageTables()
        {
            var admin = db.Open("admin");
            Assert.Equal("OK", admin.Data.GetResourceString(M20GlobalVaribles.T_OK));
            // An id with no resource text gives an empty string, not an exception.
            Assert.Equal("", admin.Data.GetResourceString(1));
            Assert.Equal("Record Audit Trail", admin.Data.GetSystemString(M20GlobalVaribles.T_AUDIT));
            var message = admin.Data.GetSystemMessage("1");
            // Assert.Single also checks that message "1" has exactly one row.
            Assert.Equal("The record is locked by another user.", Assert.Single(message.Cast<DataRowView>())["MessageText"]);
        }

        [Fact]
        public void WinRecsCommandLineAndHelpFile()
        {
            var admin = db.Open("admin");
            admin.Load(Ids.A);
            // The command line carries the connection's server and catalogue, the signed-in user's
            // name and password, and /L and /R values from the session loaded on Ids.A.
            Assert.Equal($"/S {db.Server} /D mdas /U admin /P secret /L 3 /R 1001", admin.Data.LaunchWinrecs());
            Assert.Equal("MDASHelp.chm", admin.Data.MDASHelpFileName());
        }
    }
}
