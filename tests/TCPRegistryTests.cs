/*
 * Checks the reserved-port bookkeeping against a Mono registry of its own. A saved state keeps
 * only the entry that was there first, the configured entry is added once however often the call
 * is made, and the installer's uninstall step takes out that entry and keeps the other one.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Dratavo.Diagnostics;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Utils;
using Dratavo.ERG.WindowsServiceHost;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Works on a registry and log folder of its own, with the service's shipped settings (port 8080).
    /// </summary>
    public class TCPRegistryTests
    {
        private const string ParametersKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";

        /// <summary>
        /// Runs before the class's first test, so the registry and the log are redirected to a new
        /// temporary folder before the test touches them.
        /// </summary>
        static TCPRegistryTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", root);
            Environment.SetEnvironmentVariable("PROGRAMDATA", root);
        }

        private static string[] ReservedPorts()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ParametersKey))
            {
                // Returns null when the value is missing.
                return (string[])key.GetValue("ReservedPorts");
            }
        }

        [Fact]
        public void PortEntryIsAddedOnceAndUninstallTakesOutOnlyIt()
        {
            // Seeds one unrelated entry so the test can show that it survives both add and remove.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ParametersKey))
            {
                key.SetValue("ReservedPorts", new[] { "50000-50000" }, RegistryValueKind.MultiString);
            }

            var config = ConfigurationReader.GetInstance();
            var registry = TCPRegistry.GetInstance();
            var savedState = new Hashtable();
            registry.SaveInitRegistryState(savedState);
            registry.AddResigtryEntry(ProgramTrace.GetInstance(config), config);
            // The second call finds "8080-8080" already present and only logs it.
            registry.AddResigtryEntry(ProgramTrace.GetInstance(config), config);

            Assert.Equal(new[] { "50000-50000" }, (string[])savedState["ReservedPorts"]);
            Assert.Equal(new[] { "50000-50000", "8080-8080" }, ReservedPorts());

            // installutil /u calls OnAfterUninstall on the installer the same way.
            typeof(ProjectInstaller).GetMethod("OnAfterUninstall", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new ProjectInstaller(), new object[] { new Hashtable() });

            // Only the seeded entry is left after the uninstall step.
            Assert.Equal(new[] { "50000-50000" }, ReservedPorts());
        }
    }
}
