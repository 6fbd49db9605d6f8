/*
 * Runs the Bridge jobs shared by both versions. Each test project supplies Start, which runs the
 * window on a request file and an output path and returns the BridgeHarness outcome.
 * BridgeHarness.File deletes any earlier file of that name before writing the request, so output
 * files from a previous run cannot satisfy the checks. The tests cover a normal reply, an error
 * reply, an empty reply and the removal of a stale authentication file.
 */
using System.IO;
using LORLANIX.Tests;
using Xunit;

namespace LORLANIX.Bridge.Tests
{
    /// <summary>The jobs both Bridge versions share (B2, B3, B5, B6); each test project gives Start.</summary>
    public partial class BridgeTests
    {
        [Fact]
        public void RoundTripWritesTheReplyWithCrlfAndCloses()
        {
            // The request uses bare LF line ends, and the expected output has CRLF on every line,
            // including the last.
            string request = BridgeHarness.File("ok.inw3", "ERR:0\nA01 Code one\nB02 Code two\n");
            string output = BridgeHarness.File("ok.out");

            var outcome = Start(request, output);

            Assert.True(outcome.ClosedItself);
            Assert.Empty(outcome.Dialogs);
            // The status texts are captured when the window is first shown and again as it closes.
            Assert.Contains("CodeFinder is still running", outcome.ShownAtStart);
            Assert.Contains("CodeFinder is ready for next session", outcome.ShownAtEnd);
            Assert.Equal("ERR:0\r\nA01 Code one\r\nB02 Code two\r\n", File.ReadAllText(output));
        }

        [Fact]
        public void ErrorReplyOpensErrorWindowAndWritesNothing()
        {
            // A first line other than ERR:0 is an error reply, and its text is shown in fError.
            string request = BridgeHarness.File("err.inw3", "ERR:3 Invalid abstract\n");
            string output = BridgeHarness.File("err.out");

            var outcome = Start(request, output);

            string dialog = Assert.Single(outcome.Dialogs);
            Assert.StartsWith("fError: ", dialog);
            Assert.Contains("ERR:3 Invalid abstract\r\n", dialog);
            Assert.True(outcome.ClosedItself);
            // File deleted the output path before the run, so its absence means the Bridge wrote
            // nothing.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void EmptyReplySaysInvalidAndWritesNothing()
        {
            string request = BridgeHarness.File("empty.inw3", "");
            string output = BridgeHarness.File("empty.out");

            var outcome = Start(request, output);

            // Exactly one dialog opens, and its texts include "Invalid".
            Assert.Contains("Invalid", Assert.Single(outcome.Dialogs));
            Assert.True(outcome.ClosedItself);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void StaleAuthenticationFileIsRemovedOnLoad()
        {
            // The harness points XDG_CONFIG_HOME at Work/appdata, so the Bridge's settings folder
            // is created here.
            string folder = Path.Combine(BridgeHarness.Work, "appdata", "WRBridge");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "AuthenticationSetting.txt"), "stale");
            Start(BridgeHarness.File("auth.inw3", "ERR:0\n"), BridgeHarness.File("auth.out"));
            // When the tag file was the only content, the whole folder is removed.
            Assert.False(Directory.Exists(folder));

            // A folder that holds other files keeps them, and only the tag file goes.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "AuthenticationSetting.txt"), "stale");
            File.WriteAllText(Path.Combine(folder, "other.txt"), "kept");
            // The same request and output names are reused, and File deletes and rewrites them for
            // this second run.
            Start(BridgeHarness.File("auth.inw3", "ERR:0\n"), BridgeHarness.File("auth.out"));
            Assert.False(File.Exists(Path.Combine(folder, "AuthenticationSetting.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "other.txt")));
        }
    }
}
