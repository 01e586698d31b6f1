/*
 * Launches the application manager registered under App Paths after installation, passing it the
 * quoted path of an INI file in the install destination; without that entry nothing is launched.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;

namespace InstallCAB
{
    [RunInstaller(true)]

    public class InstallCAB : Installer
    {
        private string appManagerIniFile;

        public InstallCAB()
        {
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            Process pProcess = new Process();
            // The quotes keep a destination with spaces as one argument; "dest" must end with a
            // separator because the file name is appended directly.
            appManagerIniFile = "\"" + Context.Parameters["dest"] + "BPeST Installer.ini" + "\"";
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey runAs = rk.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE");
            // Without the application manager there is nothing to hand the INI file to.
            if (runAs != null)
            {
                // The key's unnamed default value holds the executable path.
                string exePath = runAs.GetValue("").ToString();
                runAs.Close();
                pProcess.StartInfo.FileName = exePath;
                pProcess.StartInfo.Arguments = appManagerIniFile;
                pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                pProcess.Start();
                // Only the handle is released; the launched process is not waited on.
                pProcess.Dispose();
            }
            base.OnAfterInstall(savedState);
        }
    }
}
