// Example: plays the setup's part for the InstallCAB custom action, since a Windows Installer setup
// can't run here. It hands InstallCAB the setup's "dest" (the first argument, ending with a path
// separator) and runs the after-install step as installutil calls it.
using System.Collections;
using System.Configuration.Install;
using System.Reflection;

class RunSetup
{
	static void Main(string[] args)
	{
		InstallCAB.InstallCAB step = new InstallCAB.InstallCAB();
		step.Context = new InstallContext();
		step.Context.Parameters["dest"] = args[0];
		typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(step, new object[] { new Hashtable() });
	}
}
