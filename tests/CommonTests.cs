/*
 * Tests Common's email check, activation when the server cannot be reached, the trial rule in
 * ReadRegistration and the output path rules in GetOutputFile. Static fields such as ActivationUrl
 * and the output options are set directly before the call under test. The registry key is removed
 * before and after each test, and a temporary folder is created and then deleted for the path
 * cases.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using uMark_PDF;
using Xunit;

namespace PdfWatermarker.Tests
{
    /// <summary>
    /// Common keeps its state in static fields and the registry; xunit runs the tests of one class
    /// one at a time, and each starts and ends without the program's registry key.
    /// </summary>
    public class CommonTests : IDisposable
    {
        private const string RegistryPath = @"Software\Landaren\uMark-PDF";

        public CommonTests()
        {
            // false makes the delete succeed when the key is already missing.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
        }

        [Theory]
        [InlineData("buyer@example.com", true)]
        [InlineData("first.last@mail.example.org", true)]
        [InlineData("buyer@example", false)]
        [InlineData("buyer.example.com", false)]
        [InlineData("buyer @example.com", false)]
        [InlineData("   ", false)]
        public void IsValidEmail_AcceptsNameAtDomainWithDot(string email, bool valid)
        {
            Assert.Equal(valid, Common.IsValidEmail(email));
        }

        [Fact]
        public void ActivateEmail_ServerUnreachable_ReturnsZeroStoresNothingAndLogs()
        {
            // Port 0 gets a free port from the system, and stopping the listener leaves nothing on
            // it. The request is then refused, DownloadString throws WebException, and
            // ActivateEmail returns 0.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Common.ActivationUrl = "http://localhost:" + port + "/activate";
            string log = Common.AppDataFolder + @"\uMark.log";
            // The log is appended to, so growth past its earlier length shows that the failure was
            // written.
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.Equal(0, Common.ActivateEmail("buyer@example.com"));

            Assert.Equal("", Common.GetRegValue(Registry.CurrentUser, RegistryPath, "Email"));
            Assert.False(Common.IsActivated);
            Assert.True(new FileInfo(log).Length > logLength);
        }

        /// <summary>
        /// TrialDay is the days since registration plus 1. Two days ago gives 3 and Pro. Fifteen
        /// days ago gives 16, which is past the 15-day limit, so the mode is Free though still
        /// activated. With an order, the mode is Pro and TrialDay stays 0, whatever the date.
        /// </summary>
        [Theory]
        [InlineData(null, null, Common.Mode.Free, 0, false)]
        [InlineData(2, null, Common.Mode.Pro, 3, true)]
        [InlineData(15, null, Common.Mode.Free, 16, true)]
        [InlineData(40, "True", Common.Mode.Pro, 0, true)]
        public void ReadRegistration_AppliesTheTrialRule(int? daysAgo, string orderFound, Common.Mode mode, int trialDay, bool activated)
        {
            if (daysAgo != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    key.SetValue("Email", "buyer@example.com");
                    key.SetValue("RegistrationDate", DateTime.Today.AddDays(-daysAgo.Value).ToString("yyyy-MM-dd"));
                    if (orderFound != null)
                    {
                        key.SetValue("OrderFound", orderFound);
                    }
                }
            }

            Common.ReadRegistration();

            Assert.Equal(mode, Common.ProgramMode);
            Assert.Equal(trialDay, Common.TrialDay);
            Assert.Equal(activated, Common.IsActivated);
        }

        /// <summary>
        /// Paths are relative to a temporary folder; "chosen" stands for the folder picked in
        /// Output Options and "OriginalFolder" for its marker value.
        /// </summary>
        [Theory]
        [InlineData("chosen", false, false, "_wm", "in/sub", "chosen/report_wm.pdf")]
        [InlineData("chosen", true, false, "", "in", "chosen/sub/report.pdf")]
        [InlineData("chosen", true, false, "", null, "chosen/report.pdf")]
        [InlineData("OriginalFolder", false, false, "_wm", null, "in/sub/report_wm.pdf")]
        [InlineData("OriginalFolder", false, true, "", null, "in/sub/report.PDF")]
        public void GetOutputFile_FollowsTheOutputOptions(string outputPath, bool preserve, bool overwrite, string suffix, string addedFrom, string expected)
        {
            // The random name keeps each case in its own folder, which the finally block removes.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Func<string, string> under = relative => Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
            Common.OutputPath = outputPath == "OriginalFolder" ? outputPath : under(outputPath);
            Common.PreserveFolderStructure = preserve;
            Common.Overwrite = overwrite;
            Common.Suffix = suffix;
            try
            {
                // The input always has the upper-case ".PDF" extension. The output gets ".pdf"
                // from GetOutputFile, except with Overwrite, which returns the input unchanged.
                // With preserve on and the file added from "in", the relative part of "in/sub" is
                // "sub".
                string output = Common.GetOutputFile(under("in/sub/report.PDF"), addedFrom == null ? null : under(addedFrom));

                Assert.Equal(under(expected), output);
                // A chosen folder must exist after the call, because GetOutputFile creates it. The
                // OriginalFolder cases, including the Overwrite one, create nothing.
                Assert.True(Directory.Exists(Path.GetDirectoryName(output)) || outputPath == "OriginalFolder");
            }
            finally
            {
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }
            }
        }
    }
}
