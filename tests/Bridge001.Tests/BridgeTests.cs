using System.IO;
using LORLANIX.Bridge3M;
using LORLANIX.Tests;
using Microsoft.Win32;
using Xunit;

namespace LORLANIX.Bridge001.Tests
{
    [Collection("Bridge window")]
    public class BridgeTests
    {
        public BridgeTests()
        {
            BridgeHarness.Init();
            SetCodeFinder(Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
        }

        static void SetCodeFinder(string dllPath)
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\3M", false);
            if (dllPath != null)
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\3M\HIS\Interface").SetValue("Cfint32DllPath", dllPath);
        }

        /// <summary>Starts the Bridge as WinRecs does: exe path first, then the three keywords.</summary>
        static BridgeHarness.Outcome Start(string request, string output, int seconds = 5)
        {
            var session = new cSession();
            session.Initialize("\"C:\\WinRecs\\LORLANIXBridge3M.exe\" TYPE=1 INTERFACE=" + request + " BATCHOUT=" + output);
            return BridgeHarness.Run(new fBridge(session), seconds);
        }

        [Fact]
        public void CommandLineGivesRequestAndOutputFiles()
        {
            var session = new cSession();
            session.Initialize("\"C:\\WinRecs\\LORLANIXBridge3M.exe\" TYPE=1 INTERFACE=C:\\Temp\\abc.inw3 BATCHOUT=C:\\Temp\\out.txt");

            Assert.Equal("C:\\Temp\\abc.inw3", session.WinRecsFileName);
            Assert.Equal("C:\\Temp\\out.txt", session.ThreeMFileName);
            Assert.Equal(eBridgeType.Close, session.BridgeType);
        }

        [Fact]
        public void RoundTripWritesTheReplyWithCrlfAndCloses()
        {
            string request = BridgeHarness.File("ok.inw3", "ERR:0\nA01 Code one\nB02 Code two\n");
            string output = BridgeHarness.File("ok.out");

            var outcome = Start(request, output);

            Assert.True(outcome.ClosedItself);
            Assert.Empty(outcome.Dialogs);
            Assert.Contains("CodeFinder is ready for next session", outcome.ShownAtEnd);
            Assert.Equal("ERR:0\r\nA01 Code one\r\nB02 Code two\r\n", File.ReadAllText(output));
        }

        [Fact]
        public void ErrorReplyOpensErrorWindowAndWritesNothing()
        {
            string request = BridgeHarness.File("err.inw3", "ERR:3 Invalid abstract\n");
            string output = BridgeHarness.File("err.out");

            var outcome = Start(request, output);

            string dialog = Assert.Single(outcome.Dialogs);
            Assert.StartsWith("fError: ", dialog);
            Assert.Contains("ERR:3 Invalid abstract\r\n", dialog);
            Assert.True(outcome.ClosedItself);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void CodeFinderNotLoadableShowsErrorAndStaysOpen()
        {
            string output = BridgeHarness.File("fail.out");

            SetCodeFinder(null);
            var noKey = Start(BridgeHarness.File("fail.inw3", "ERR:0\nA\n"), output, 2);
            SetCodeFinder(Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
            var noRequest = Start(BridgeHarness.File("missing.inw3"), output, 2);

            foreach (var outcome in new[] { noKey, noRequest })
            {
                Assert.False(outcome.ClosedItself);
                Assert.Contains("CodeFinder failed to load", outcome.ShownAtEnd);
            }
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void EmptyReplySaysInvalidAndWritesNothing()
        {
            string request = BridgeHarness.File("empty.inw3", "");
            string output = BridgeHarness.File("empty.out");

            var outcome = Start(request, output);

            Assert.Contains("Invalid", Assert.Single(outcome.Dialogs));
            Assert.True(outcome.ClosedItself);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void StaleAuthenticationFileIsRemovedOnLoad()
        {
            string folder = Path.Combine(BridgeHarness.Work, "appdata", "WRBridge");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "AuthenticationSetting.txt"), "stale");
            Start(BridgeHarness.File("auth.inw3", "ERR:0\n"), BridgeHarness.File("auth.out"));
            Assert.False(Directory.Exists(folder));

            // A folder that holds other files keeps them, and only the tag file goes.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "AuthenticationSetting.txt"), "stale");
            File.WriteAllText(Path.Combine(folder, "other.txt"), "kept");
            Start(BridgeHarness.File("auth.inw3", "ERR:0\n"), BridgeHarness.File("auth.out"));
            Assert.False(File.Exists(Path.Combine(folder, "AuthenticationSetting.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "other.txt")));
        }
    }
}
