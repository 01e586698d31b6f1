/*
 * Starts the program's Main through reflection. A timer, running inside Main's message loop, finds
 * the visible main form, records its first menu, and calls Exit. A second test checks that About
 * builds its version from the assembly file's last write time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pocket_e_Sword_Importer;
using Xunit;

public class ProgramTests
{
	[Fact]
	public void MainShowsTheMainWindowAndExitEndsIt()
	{
		BPEST shown = null;
		string[] menu = null;
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			shown = Application.OpenForms.OfType<BPEST>().FirstOrDefault(form => form.Visible);
			if (shown == null)
				return;
			timer.Stop();
			menu = shown.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray();
			Ui.Click(shown, "menuExit_Click");
		};
		timer.Start();
		// Invoke blocks until Main's message loop ends when Exit closes the form. The timer's
		// ticks run inside that loop.
		typeof(BPEST).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		timer.Dispose();
		Assert.Equal(new[] { "Open XML", "Select Destination Folder", "About BPeST", "Exit" }, menu);
		Assert.Equal("Import", Ui.Field<Button>(shown, "btnImport").Text);
		Assert.False(shown.Visible);
	}

	[Fact]
	public void AboutShowsTheBuildDateAsVersion()
	{
		DateTime built = File.GetLastWriteTime(typeof(BPEST).Assembly.Location);
		string about = Ui.Answering(() => Ui.Click(new BPEST(), "menuAbout_Click")).Single();
		// The version is year.month.day with no zero padding. For example, a file written on the
		// fifth day of the third month ends in ".3.5".
		Assert.EndsWith("\nVersion: " + built.Year + "." + built.Month + "." + built.Day, about);
	}
}
