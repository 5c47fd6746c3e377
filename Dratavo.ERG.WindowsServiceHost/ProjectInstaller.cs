/*
 * Installs the Windows service "DRATAVO surf ERG" to run under LocalSystem with automatic start,
 * and hooks the install and uninstall stages. Before install it checks whether a service with that
 * name already exists. If one does, it sets a flag, skips saving the initial registry state, and
 * leaves the service unstarted. On a fresh install the registry state is saved into the
 * installer's saved state, and the service is started once serviceInstaller1 finishes. After
 * uninstall the registry entries and the event log source are removed, and any error is ignored.
 */
#region Usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Dratavo.ERG.Server.Utils;
using System.ComponentModel;

#endregion

namespace Dratavo.ERG.WindowsServiceHost
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Set only in OnBeforeInstall and read in serviceInstaller1_AfterInstall, so the
        /// before-install stage must run on this same instance first; a fresh instance treats the
        /// install as new.
        /// </summary>
        private bool alreadyExits = false;

        private IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller1;

        public ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            //start service if its first installation after install
            if (!alreadyExits)
            {
                // The name given here must equal serviceInstaller1.ServiceName, or Start cannot
                // find the service and throws.
                using (ServiceController serviceController = new ServiceController("DRATAVO surf ERG"))
                {
                    serviceController.Start();
                }
            }
        }

        /// <summary>
        /// Runs after the service is removed. It removes the registry entries and the event
        /// source, and any exception is swallowed so the uninstall run still completes.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            var conf = Dratavo.ERG.Server.Configuration.ConfigurationReader.GetInstance();

            try
            {
                var registry = TCPRegistry.GetInstance();
                registry.RemoveResigtryEntry(conf);
               
                string sourceName = "DRATAVO surf ERG";

                if (EventLog.SourceExists(sourceName))
                {
                    EventLog.DeleteEventSource(sourceName);
                }

                base.OnAfterUninstall(savedState);
            }
            catch (Exception) { }
        }


        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // For an existing service the method returns before base.OnBeforeInstall, so no
            // registry state is saved and the after-install handler does not start the service.
            if (DoesServiceExist("DRATAVO surf ERG"))
            {
                alreadyExits = true;
                return;
            }

            var conf = Dratavo.ERG.Server.Configuration.ConfigurationReader.GetInstance();

            var registry = TCPRegistry.GetInstance();

            // Saved into the installer's savedState dictionary before the base call, so the state
            // is recorded before the service itself is installed.
            registry.SaveInitRegistryState(savedState);

            base.OnBeforeInstall(savedState);
        }

        private bool DoesServiceExist(string serviceName)
        {
            var services = ServiceController.GetServices();
            // Compares ServiceName with ==, so the match is case-sensitive and display names are
            // not checked.
            var service = services.FirstOrDefault(s => s.ServiceName == serviceName);

            return service != null;
        }

        private void LogInEvenViewr(string message, EventLogEntryType type, int eventID)
        {
            string sourceName = "DRATAVO surf ERG";
            string logName = "Application";
            if (!EventLog.SourceExists(sourceName))
            {
                // The source is created under the Application log only on first use; later calls
                // reuse it.
                EventLog.CreateEventSource(sourceName, logName);
            }

            EventLog.WriteEntry(sourceName, message, type, eventID);
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);

            this.serviceInstaller1.Description = "DRATAVO surf ERG";
            this.serviceInstaller1.DisplayName = "DRATAVO surf ERG";
            this.serviceInstaller1.ServiceName = "DRATAVO surf ERG";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new InstallEventHandler(this.serviceInstaller1_AfterInstall);

            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }
    }
}
