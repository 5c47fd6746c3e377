/*
 * Runs the WebDAV plugin's install and uninstall programs as separate mono processes against a
 * temporary package folder and site folder, then inspects the site's web.config and bin folder.
 * The constructor builds a package whose InstalledLocation.ini points at the site, next to a small
 * text file named IISWebDAVPlugin.dll. That lets each test check that the file was copied by
 * reading its text back. Run is shared with EntitiesExampleTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the install and uninstall steps under mono the way the README starts them.
    /// </summary>
    public class WebDAVStepTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from an empty folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "webdav-" + Guid.NewGuid().ToString("N"));
        private string Package { get { return Path.Combine(root, "pkg"); } }
        private string Site { get { return Path.Combine(root, "site"); } }
        private string WebConfig { get { return Path.Combine(Site, "web.config"); } }
        private string Dll { get { return Path.Combine(Site, "bin", "IISWebDAVPlugin.dll"); } }

        public WebDAVStepTests()
        {
            Directory.CreateDirectory(Package);
            Directory.CreateDirectory(Site);
            // Saved the way text editors do, with a line break at the end
            File.WriteAllText(Path.Combine(Package, "InstalledLocation.ini"), Site + Environment.NewLine);
            File.WriteAllText(Path.Combine(Package, "IISWebDAVPlugin.dll"), "plugin");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The assembly path is quoted, but the other args are joined by single spaces, so each arg
        /// must contain no spaces. Standard output is read to the end before WaitForExit, so a full
        /// pipe can't stall the child process.
        /// </summary>
        internal static int Run(Type program, string programData, out string output, params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + program.Assembly.Location + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The child process writes its log under this folder; the uninstall test reads it from
            // DRATAVO/GarnoDex.log.
            start.EnvironmentVariables["PROGRAMDATA"] = programData;
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Install's exit code and output are discarded; the tests judge it by the files it leaves.
        /// </summary>
        private int Install() { return Run(typeof(TestApp.Program), root, out _, Package); }

        private int Uninstall() { return Run(typeof(UninstallApp.Program), root, out _, Package); }

        /// <summary>
        /// Loads the file again on each call, so it shows the state after the last run.
        /// </summary>
        private XElement WebServer() { return XDocument.Load(WebConfig).Root.Element("system.webServer"); }

        [Fact]
        public void InstallIntoSiteWithoutWebConfigAddsPluginAndSections()
        {
            Install();

            Assert.Equal("plugin", File.ReadAllText(Dll));
            var handlers = WebServer().Elements("handlers").Single().Elements().ToList();
            // Handler order matters here: the remove of WebDAVSearchHandler comes before the add
            // of NtfsSearchHttpHandler.
            Assert.Equal(new[] { "remove", "add" }, handlers.Select(e => e.Name.LocalName));
            Assert.Equal("WebDAVSearchHandler", (string)handlers[0].Attribute("name"));
            Assert.Equal("NtfsSearchHttpHandler", (string)handlers[1].Attribute("name"));
            Assert.Equal("RangeRequestHttpModule", (string)WebServer().Elements("modules").Single().Element("add").Attribute("name"));
        }

        [Fact]
        public void InstallAgainKeepsOtherSettingsWithoutDoublingSections()
        {
            // The starting config holds an app setting, a defaultDocument element and a handler
            // named Old, which the tests below check after two installs.
            File.WriteAllText(WebConfig, "<configuration><appSettings><add key=\"k\" value=\"v\" /></appSettings>"
                + "<system.webServer><defaultDocument /><handlers><add name=\"Old\" /></handlers></system.webServer></configuration>");

            Install();
            Install();

            var config = XDocument.Load(WebConfig).Root;
            Assert.Equal("v", (string)config.Element("appSettings").Element("add").Attribute("value"));
            Assert.NotNull(WebServer().Element("defaultDocument"));
            // A single add entry means Old is gone and the second install did not add the handler
            // again.
            Assert.Equal("NtfsSearchHttpHandler", (string)WebServer().Elements("handlers").Single().Elements("add").Single().Attribute("name"));
            Assert.Single(WebServer().Elements("modules"));
        }

        [Fact]
        public void UninstallAfterInstallRemovesPluginAndSectionsAndLogs()
        {
            Install();
            var log = Path.Combine(root, "DRATAVO", "GarnoDex.log");
            // Deleting the log written during install makes its first line the first one written
            // by uninstall.
            File.Delete(log);

            Assert.Equal(0, Uninstall());

            Assert.False(File.Exists(Dll));
            Assert.Empty(WebServer().Elements());
            var lines = File.ReadAllLines(log);
            Assert.Matches(@"^.+ : WebFeatures : Information : Uninstallation started$", lines[0]);
            Assert.EndsWith(" : WebFeatures : Information : Uninstallation Successfull", lines.Last());
        }

        [Fact]
        public void UninstallWithoutSettingsFileFailsAndTouchesNothing()
        {
            Install();
            // Without the ini, uninstall has no site path; it must exit with 1 and leave the
            // plugin and web.config as they were.
            File.Delete(Path.Combine(Package, "InstalledLocation.ini"));
            var before = File.ReadAllText(WebConfig);

            Assert.Equal(1, Uninstall());

            Assert.True(File.Exists(Dll));
            Assert.Equal(before, File.ReadAllText(WebConfig));
        }
    }
}
