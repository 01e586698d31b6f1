// Stand-in for the Windows CE application manager (CEAPPMGR.EXE), the host program that installs
// CAB files on a connected device and can't be had here. Given an INI file, it prints the component
// and the CAB files that it would send to the device, or an error and exit code 1.
// "CEAPPMGR.exe /register" puts its own path into the App Paths key that the real manager owns.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

class CEAPPMGR
{
	static int Main(string[] args)
	{
		if (args.Length == 1 && args[0] == "/register")
		{
			Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE")
				.SetValue("", typeof(CEAPPMGR).Assembly.Location);
			return 0;
		}
		try
		{
			// Keys are "section.key", compared without case.
			Dictionary<string, string> ini = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string section = "";
			foreach (string line in File.ReadAllLines(args[0]))
			{
				string text = line.Trim();
				if (text.StartsWith("["))
					section = text.Trim('[', ']');
				else if (text.Contains("="))
					ini[section + "." + text.Substring(0, text.IndexOf('=')).Trim()] = text.Substring(text.IndexOf('=') + 1).Trim();
			}
			string component = ini["CEAppManager.Component"];
			Console.WriteLine("Component: " + component + " (" + ini[component + ".Description"] + ")");
			foreach (string cab in ini[component + ".CabFiles"].Split(','))
				Console.WriteLine("CAB file to send to the device: " + cab.Trim());
			return 0;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("CEAPPMGR: cannot read the INI file: " + e.Message);
			return 1;
		}
	}
}
