/*
 * Runs InstallCAB's after-install step through reflection, the way installutil calls it. A shell
 * script registered under the App Paths key acts as the manager. The test checks two things: with
 * no key, the step goes on without failing; with the key, the script is started with one argument,
 * the INI file in the dest folder. Any registration that was there before is put back afterwards.
 */
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

public class InstallCABTests
{
	const string ManagerKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE";

	static void AfterInstall(string folder)
	{
		InstallCAB.InstallCAB step = new InstallCAB.InstallCAB();
		step.Context = new InstallContext();
		// dest ends with a separator, so the INI path becomes folder + "/BPeST Installer.ini", as
		// asserted below.
		step.Context.Parameters["dest"] = folder + "/";
		typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(step, new object[] { new Hashtable() });
	}

	[Fact]
	public void AfterInstallStartsTheRegisteredManagerWithTheIni()
	{
		string folder = Ui.NewFolder();
		string manager = Path.Combine(folder, "manager.sh");
		string arguments = Path.Combine(folder, "arguments.txt");
		// The manager that the test registers writes down how many arguments it got, and the first.
		File.WriteAllText(manager, "#!/bin/sh\necho \"$#:$1\" > '" + arguments + ".new' && mv '" + arguments + ".new' '" + arguments + "'\n");
		// The script must be executable so that it can be started directly as the registered
		// program.
		Process.Start("chmod", "+x " + manager).WaitForExit();
		RegistryKey key = Registry.LocalMachine.OpenSubKey(ManagerKey);
		object registered = key == null ? null : key.GetValue("");
		try
		{
			// Without the manager's key, the install goes on.
			Registry.LocalMachine.DeleteSubKeyTree(ManagerKey, false);
			AfterInstall(folder);

			Registry.LocalMachine.CreateSubKey(ManagerKey).SetValue("", manager);
			AfterInstall(folder);
			// The manager may start after AfterInstall returns, so the test polls up to 100 times
			// at 100 ms, about 10 seconds.
			for (int i = 0; i < 100 && !File.Exists(arguments); i++)
				Thread.Sleep(100);
			Assert.Equal("1:" + folder + "/BPeST Installer.ini", File.ReadAllText(arguments).Trim());
		}
		finally
		{
			// Restores the earlier registration, or leaves no key if there was none before.
			Registry.LocalMachine.DeleteSubKeyTree(ManagerKey, false);
			if (registered != null)
				Registry.LocalMachine.CreateSubKey(ManagerKey).SetValue("", registered);
		}
	}
}
