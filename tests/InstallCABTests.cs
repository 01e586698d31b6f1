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
	[Fact]
	public void AfterInstallStartsTheRegisteredManagerWithTheIni()
	{
		string folder = Ui.NewFolder();
		string manager = Path.Combine(folder, "manager.sh");
		string arguments = Path.Combine(folder, "arguments.txt");
		// The manager that the test registers writes down how many arguments it got, and the first.
		File.WriteAllText(manager, "#!/bin/sh\necho \"$#:$1\" > '" + arguments + ".new' && mv '" + arguments + ".new' '" + arguments + "'\n");
		Process.Start("chmod", "+x " + manager).WaitForExit();
		RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE");
		object registered = key.GetValue("");
		key.SetValue("", manager);
		try
		{
			InstallCAB.InstallCAB step = new InstallCAB.InstallCAB();
			step.Context = new InstallContext();
			step.Context.Parameters["dest"] = folder + "/";
			typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(step, new object[] { new Hashtable() });
			for (int i = 0; i < 100 && !File.Exists(arguments); i++)
				Thread.Sleep(100);
			Assert.Equal("1:" + folder + "/BPeST Installer.ini", File.ReadAllText(arguments).Trim());
		}
		finally
		{
			if (registered == null)
				key.DeleteValue("");
			else
				key.SetValue("", registered);
		}
	}
}
