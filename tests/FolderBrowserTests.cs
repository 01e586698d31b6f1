/*
 * These tests drive BPEST's folder browser the way a user would. Each test gets its own main form
 * and temp folder. A menu handler opens the browser, and the callback passed to Ui.Answering
 * handles the modal browser by selecting tree nodes and list items and calling its button handlers
 * through reflection. The tests then check what lands in the main form's text boxes, and what the
 * browser's own tree, list and New Folder button do.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pocket_e_Sword_Importer;
using PrinerexPocketESwordTool;
using Xunit;

public class FolderBrowserTests : System.IDisposable
{
	readonly BPEST form = new BPEST();
	/// <summary>
	/// xUnit makes a new instance for each Fact, so every test gets a fresh form and a folder of
	/// its own.
	/// </summary>
	readonly string folder = Ui.NewFolder();

	public FolderBrowserTests()
	{
		// Open XML works only while the main form, and so its Import button, is shown.
		form.Show();
	}

	public void Dispose()
	{
		// xUnit calls Dispose after each test, so each test's shown form is closed before the next
		// test starts.
		form.Close();
	}

	/// <summary>
	/// Clicks down the browser's tree, one folder of the path at a time.
	/// </summary>
	static TreeNode Choose(Form browser, string path)
	{
		TreeView tree = Ui.Field<TreeView>(browser, "tvFolders");
		// Starts at the root node. Splitting "/tmp/bpestX" on '/' gives an empty first piece,
		// which is dropped, leaving "tmp" and "bpestX". First throws if a name is not among the
		// current node's children. Each level is selected before its children are searched, which
		// is the order a user clicks through.
		TreeNode node = tree.Nodes[0];
		foreach (string name in path.Split('/').Where(name => name != ""))
		{
			node = node.Nodes.Cast<TreeNode>().First(child => child.Text == name);
			tree.SelectedNode = node;
		}
		return node;
	}

	[Fact]
	public void OpenXmlPutsTheChosenFileIntoTheXmlBox()
	{
		string input = Path.Combine(folder, "in");
		Directory.CreateDirectory(Path.Combine(input, "sub"));
		File.WriteAllText(Path.Combine(input, "bible.XML"), "");
		File.WriteAllText(Path.Combine(input, "notes.txt"), "");
		Ui.Answering(() => Ui.Click(form, "menuSelectFile_Click"), browser =>
		{
			// Only the folder "sub" appears under the input folder. Only bible.XML is listed, not
			// notes.txt, so the file filter accepts the upper-case extension.
			Assert.Equal(new[] { "sub" }, Choose(browser, input).Nodes.Cast<TreeNode>().Select(node => node.Text));
			ListView files = Ui.Field<ListView>(browser, "lvFiles");
			Assert.Equal(new[] { "bible.XML" }, files.Items.Cast<ListViewItem>().Select(item => item.Text));
			files.Items[0].Selected = true;
			Ui.Click(browser, "btnSelect_Click");
		});
		// The chosen file comes back in the host's own path form, as Path.Combine builds it.
		Assert.Equal(Path.Combine(input, "bible.XML"), Ui.Field<TextBox>(form, "txtXmlFile").Text);
	}

	[Fact]
	public void SelectDestinationOpensAtTheBoxPathAndCancelKeepsIt()
	{
		TextBox destination = Ui.Field<TextBox>(form, "txtDestFolder");
		Directory.CreateDirectory(Path.Combine(folder, "out"));
		// The box holds the device form of the path, with backslashes, as a user would type it.
		destination.Text = Ui.Device(folder) + "\\out";
		Ui.Answering(() => Ui.Click(form, "menuSelectDest_Click"), browser =>
		{
			// The browser opens with the box's path already selected. The tree's FullPath uses
			// backslashes, so it matches the Device form.
			Assert.Equal(destination.Text, Ui.Field<TreeView>(browser, "tvFolders").SelectedNode.FullPath);
			Choose(browser, folder);
			Ui.Click(browser, "btnSelect_Click");
		});
		Assert.Equal(Ui.Device(folder), destination.Text);

		// A path that doesn't exist leaves the tree where it was.
		destination.Text = Ui.Device(folder) + "\\missing";
		Ui.Answering(() => Ui.Click(form, "menuSelectDest_Click"), browser =>
		{
			// The missing path is not selected. The browser keeps the folder chosen in the
			// previous opening.
			Assert.Equal(Ui.Device(folder), Ui.Field<TreeView>(browser, "tvFolders").SelectedNode.FullPath);
			Ui.Click(browser, "btnCancel_Click");
		});
		// Cancel leaves the box as it was, even though that path does not exist.
		Assert.Equal(Ui.Device(folder) + "\\missing", destination.Text);
	}

	[Fact]
	public void NewFolderIsCreatedUnderTheSelectedOne()
	{
		TextBox destination = Ui.Field<TextBox>(form, "txtDestFolder");
		string answer = null;
		// Handles three kinds of modal form. The InputBox gets the current answer and OK. The
		// browser gets New Folder clicked, then Cancel if that click did not close it. Any other
		// form, such as a message box, gets OK.
		System.Action<Form> newFolder = dialog =>
		{
			if (dialog is InputBox)
			{
				Ui.Field<TextBox>(dialog, "txtResponse").Text = answer;
				dialog.DialogResult = DialogResult.OK;
			}
			else if (dialog.GetType().Name == "InnerFolderBrowserDialog")
			{
				// Mono keeps the last DialogResult: None tells whether New Folder closed the dialog.
				dialog.DialogResult = DialogResult.None;
				Ui.Click(dialog, "btnNewFolder_Click");
				if (dialog.DialogResult == DialogResult.None)
					dialog.DialogResult = DialogResult.Cancel;
			}
			else
				dialog.DialogResult = DialogResult.OK;
		};

		destination.Text = Ui.Device(folder);
		answer = "made";
		// Message returns a plain form's caption. So the two entries are the browser's "Dest
		// Folder" caption and the prompt's "Create Folder" caption, answered in that order.
		Assert.Equal(new[] { "Dest Folder", "Create Folder" }, Ui.Answering(() => Ui.Click(form, "menuSelectDest_Click"), newFolder));
		Assert.Equal(Ui.Device(folder) + "\\made", destination.Text);
		Assert.True(Directory.Exists(Path.Combine(folder, "made")));

		destination.Text = Ui.Device(folder);
		// The empty name is tried with no check on its messages. The 300-character name is longer
		// than common file systems allow, so one answered form must show exactly "Error creating
		// folder".
		answer = "";
		Ui.Answering(() => Ui.Click(form, "menuSelectDest_Click"), newFolder);
		answer = new string('x', 300);
		Assert.Contains("Error creating folder", Ui.Answering(() => Ui.Click(form, "menuSelectDest_Click"), newFolder));
		// Neither the empty name nor the overlong one left a directory, and the box keeps the
		// folder.
		Assert.Equal(new[] { Path.Combine(folder, "made") }, Directory.GetDirectories(folder));
		Assert.Equal(Ui.Device(folder), destination.Text);
	}

	[Fact]
	public void WithoutExtensionsTheListDropsTheLastOne()
	{
		File.WriteAllText(Path.Combine(folder, "a.b.txt"), "");
		File.WriteAllText(Path.Combine(folder, "plain"), "");
		// The dialog is never shown. Setting SelectedPath is enough to fill the inner form's file
		// list.
		OpenNETCF.Windows.Forms.FolderBrowserDialog dialog = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
		dialog.ShowFiles = true;
		dialog.ShowFileExtension = false;
		dialog.SelectedPath = Ui.Device(folder);
		ListView files = Ui.Field<ListView>(Ui.Field<Form>(dialog, "m_dialog"), "lvFiles");
		// Only the last extension is dropped: "a.b.txt" becomes "a.b" and "plain" stays. The list
		// is sorted because its order is not part of the check.
		Assert.Equal(new[] { "a.b", "plain" }, files.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(name => name));
		// No list item was selected, so SelectedFile is empty.
		Assert.Equal("", dialog.SelectedFile);
	}
}
