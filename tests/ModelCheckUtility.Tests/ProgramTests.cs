/*
 * Runs the built program as its own dotnet process, each time in a fresh temporary copy of its
 * directory, and checks the exit code, the console output and the XML file it writes for -x.
 * Settings builds a ModelCheckSettings.xml text, Run copies the program, puts that file beside it
 * or leaves none, runs it and reads back what it printed and wrote, and ModelNumbers and
 * ExitAndResult reduce a run to the values the assertions compare. Because every Run works in its
 * own directory, no test sees another's settings or result file.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace ModelCheckUtility.Tests
{
    // The program as its users run it, against the stand-in router (R7000, ReadyShareSupportedLevel 29,
    // shares USB_Storage and T_Drive) and ReadyNAS (RN214) that stubs/devices.sh starts.
    public class ProgramTests
    {
        private const string Url = "http://localhost/currentsetting.htm";
        private const string NasUdn = "uuid:5265616479-4e41-5300-0000-0022f0a1b2c3";

        /// <summary>
        /// Single throws unless exactly one assembly metadata entry has the key ProgramDirectory,
        /// and that makes the type fail to initialise for every test.
        /// </summary>
        private static readonly string ProgramDirectory = typeof(ProgramTests).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramDirectory").Value;

        /// <summary>
        /// The parameter order differs from the element order, and level defaults to 8; for
        /// example, Settings(5, 0, 8, "R7000") gives Flag 5, ReadyShareSupportedLevel 8,
        /// SupportedDevices 0 and one Model R7000, while no models give an empty Models element.
        /// </summary>
        private static string Settings(int flag, int supportedDevices, int level = 8, params string[] models)
        {
            return new XElement("Settings", new XElement("Flag", flag), new XElement("ReadyShareSupportedLevel", level),
                new XElement("SupportedDevices", supportedDevices),
                new XElement("Models", models.Select(model => new XElement("Model", model)))).ToString();
        }

        // settings: the ModelCheckSettings.xml beside the program, null for none.
        // Returns the exit code, the console and the -x file (null when none is written).
        private static (int Exit, string Console, XElement Result) Run(string settings, params string[] args)
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            try
            {
                foreach (string file in Directory.GetFiles(ProgramDirectory))
                {
                    File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
                }
                string settingsFile = Path.Combine(directory, "ModelCheckSettings.xml");
                // The copy loop also brings the shipped settings file along, so it is deleted here
                // to make null mean no settings file at all.
                File.Delete(settingsFile);
                if (settings != null)
                {
                    File.WriteAllText(settingsFile, settings);
                }
                string output = Path.Combine(directory, "result.xml");
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                start.ArgumentList.Add(Path.Combine(directory, "ModelCheckUtility.dll"));
                // -x is always added after the caller's arguments, so a null Result means the
                // program chose to write no file.
                foreach (string arg in args.Concat(new[] { "-x", output }))
                {
                    start.ArgumentList.Add(arg);
                }
                using (Process process = Process.Start(start))
                {
                    // Standard output is read to its end before WaitForExit, so the program cannot
                    // block on a full pipe while the test waits for it to exit.
                    string console = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The result file is loaded here, because the finally block deletes the
                    // directory before the caller could read it.
                    return (process.ExitCode, console, File.Exists(output) ? XElement.Load(output) : null);
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        private static string[] ModelNumbers(XElement result)
        {
            // Devices come in document order, and a Device without a ModelNumber gives a null
            // entry.
            return result.Descendants("Device").Select(device => (string)device.Element("ModelNumber")).ToArray();
        }

        [Fact]
        public void WithoutUrlOrModelExitsTwoAndWritesNothing()
        {
            // A missing -u or a missing -m each gives exit code 2 and no result file.
            Assert.Equal((2, (XElement)null), ExitAndResult(Run(null, "-m", "R7000")));
            Assert.Equal((2, (XElement)null), ExitAndResult(Run(null, "-u", Url)));
        }

        [Fact]
        public void ShippedSettingsBesideTheProgramAreRead()
        {
            // only the shipped file's Models (R7000) lets the router pass with another -m; its SupportedDevices 2 adds the NAS
            var run = Run(File.ReadAllText(Path.Combine(ProgramDirectory, "ModelCheckSettings.xml")), "-u", Url, "-m", "WNR3500L");

            Assert.Equal(0, run.Exit);
            Assert.Equal(new[] { "R7000", "RN214" }, ModelNumbers(run.Result));
        }

        [Fact]
        public void RouterPassingTheChecksIsWritten()
        {
            var run = Run(Settings(1, 0), "-u", Url, "-m", "r7000");

            Assert.Equal(0, run.Exit);
            XElement device = Assert.Single(run.Result.Descendants("Device"));
            Assert.Equal("R7000", (string)device.Element("ModelNumber"));
            // The names are sorted so that the assertion does not depend on the order in which the
            // shares are written.
            Assert.Equal(new[] { "T_Drive", "USB_Storage" }, device.Descendants("DriveType").Select(type => type.Value).OrderBy(name => name));
            XElement ids = Assert.Single(device.Descendants("DeviceIds"));
            Assert.Equal("127.0.0.1", (string)ids.Element("IPAddress"));
            Assert.Equal("00-00-00-00-00-00", (string)ids.Element("MAC"));

            // a page without ReadyShareSupportedLevel passes when the level isn't checked
            Assert.Equal(new[] { "R7000" }, ModelNumbers(Run(Settings(1, 0), "-u", "http://localhost/nolevel.htm", "-m", "R7000").Result));
        }

        [Fact]
        public void RouterFailingTheModelCheckWritesNothing()
        {
            // A router that fails the checks is not an error: the exit code stays 0, but no file
            // is written.
            Assert.Equal((0, (XElement)null), ExitAndResult(Run(Settings(1, 0), "-u", Url, "-m", "WNR3500L")));
        }

        [Fact]
        public void CheckOnlySettingsModelsLetsOnlyTheSettingsModelsDecide()
        {
            // With Flag 5, the settings' Models decide and -m does not: R7000 in the list passes
            // despite -m WNR3500L, and a list holding only WNR3500L fails even with -m R7000.
            Assert.Equal(new[] { "R7000" }, ModelNumbers(Run(Settings(5, 0, 8, "R7000"), "-u", Url, "-m", "WNR3500L").Result));
            Assert.Equal((0, (XElement)null), ExitAndResult(Run(Settings(5, 0, 8, "WNR3500L"), "-u", Url, "-m", "R7000")));
        }

        [Fact]
        public void CheckRSLevelNeedsEveryRequiredBit()
        {
            // The router's level 29 is 16+8+4+1, so a required 12 (8+4) is covered and passes,
            // while 10 (8+2) needs bit 2, which 29 lacks, so it fails.
            Assert.Equal(new[] { "R7000" }, ModelNumbers(Run(Settings(3, 0, 12), "-u", Url, "-m", "R7000").Result));
            Assert.Equal((0, (XElement)null), ExitAndResult(Run(Settings(3, 0, 10), "-u", Url, "-m", "R7000")));
        }

        [Fact]
        public void UnreachableRouterExitsTwo()
        {
            // Nothing listens on port 1, so the page cannot be read.
            Assert.Equal((2, (XElement)null), ExitAndResult(Run(Settings(1, 0), "-u", "http://localhost:1/currentsetting.htm", "-m", "R7000")));
        }

        [Fact]
        public void ReadyNasFoundOverUPnPIsPrintedAndWritten()
        {
            // With SupportedDevices 1, only the NAS is written, even though R7000 passes the model
            // check.
            var run = Run(Settings(1, 1), "-u", Url, "-m", "R7000");

            Assert.Equal(0, run.Exit);
            // The expected text has two spaces after the equals sign.
            Assert.Contains("Model Name =  ReadyNAS", run.Console);
            XElement device = Assert.Single(run.Result.Descendants("Device"));
            Assert.Equal("RN214", (string)device.Element("ModelNumber"));
            Assert.Equal("SHARE", (string)device.Descendants("DriveType").Single());
            Assert.Equal("127.0.0.1", (string)device.Descendants("IPAddress").Single());
            // The MAC element holds the NAS's UDN, not a hardware address.
            Assert.Equal(NasUdn, (string)device.Descendants("MAC").Single());
        }

        [Fact]
        public void WithoutSettingsBothRouterAndReadyNasAreWritten()
        {
            var run = Run(null, "-u", Url, "-m", "R7000");

            Assert.Equal(0, run.Exit);
            Assert.Equal(new[] { "R7000", "RN214" }, ModelNumbers(run.Result));
        }

        [Fact]
        public void BothKindsWriteOnlyTheNasWhenTheRouterFailsTheChecks()
        {
            Assert.Equal(new[] { "RN214" }, ModelNumbers(Run(Settings(1, 2), "-u", Url, "-m", "WNR3500L").Result));
        }

        /// <summary>
        /// The console text is dropped so that tuple equality compares only the exit code and the
        /// result; callers cast null to XElement to give that tuple element a type.
        /// </summary>
        private static (int, XElement) ExitAndResult((int Exit, string Console, XElement Result) run)
        {
            return (run.Exit, run.Result);
        }
    }
}
