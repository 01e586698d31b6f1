/*
 * Tests the main form's maintenance buttons on databases that Import just wrote. Imported runs
 * Ui.Import, then puts the output database's path into txtXmlFile, which is the box these buttons
 * read. The tests then call the Dump, Compress and SQL handlers and check the files and rows they
 * leave behind.
 */
using System.IO;
using System.Windows.Forms;
using Pocket_e_Sword_Importer;
using Xunit;

/// <summary>
/// The main form's hidden buttons, on databases that Import wrote.
/// </summary>
public class MaintenanceTests
{
	readonly BPEST form = new BPEST();
	readonly string folder = Ui.NewFolder();

	string Imported(string xml, string name)
	{
		Ui.Import(form, folder, xml);
		return Open(Path.Combine(folder, "out", name));
	}

	string Open(string file)
	{
		// The XML-file box also names the database for the dump, compress and SQL buttons.
		Ui.Field<TextBox>(form, "txtXmlFile").Text = file;
		return file;
	}

	const string Commentary = "<Commentary><Details Type='Commentary' Abbreviation='CM'></Details>" +
		"<c b='1' c='1' v='1'>one</c><c b='1' c='1' v='2'>two</c><c b='2' c='1' v='1'>last</c></Commentary>";

	[Fact]
	public void Dump2txtWritesEachScriptureOrComment()
	{
		string bible = Imported("<Bible><Details Type='Bible' Abbreviation='BB'></Details><v b='1' c='1' v='1'>In the beginning</v></Bible>", "BB.bbl");
		Ui.Click(form, "btnDump_Click");
		string[] lines = File.ReadAllLines(bible + ".txt");
		// Only one verse was imported, yet the dump has 66 lines, and the first is that verse.
		Assert.Equal(66, lines.Length);
		Assert.Equal("In the beginning", lines[0]);

		string commentary = Imported(Commentary, "CM.cmt");
		Ui.Click(form, "btnDump_Click");
		// A commentary dump writes one line per comment, in the stored order.
		Assert.Equal(new[] { "one", "two", "last" }, File.ReadAllLines(commentary + ".txt"));
	}

	[Fact]
	public void CompressTruncatesIntoSdfAndBack()
	{
		string commentary = Imported(Commentary, "CM.cmt");
		// Answering Yes to the truncate prompt leads to the success message. The compressed copy
		// is CM.sdf next to CM.cmt. After truncation only "one" and "last" remain, so the second
		// book-1 comment is dropped.
		Assert.Equal(new[] { "Truncate the database?", "Compress Successful for " + commentary },
			Ui.Answering(() => Ui.Click(form, "btnCompress_Click"), box => box.DialogResult = DialogResult.Yes));
		string sdf = Path.Combine(folder, "out", "CM.sdf");
		Assert.Equal(new[] { "one", "last" }, Ui.Rows(sdf, "select Comments from Commentary"));

		// With CM.cmt deleted, compressing the .sdf writes CM.cmt again. This direction asks no
		// question, so only the success message appears.
		File.Delete(commentary);
		Open(sdf);
		Assert.Equal(new[] { "Compress Successful for " + sdf }, Ui.Answering(() => Ui.Click(form, "btnCompress_Click")));
		Assert.Equal(new[] { "one", "last" }, Ui.Rows(commentary, "select Comments from Commentary"));

		string missing = Open(Path.Combine(folder, "none.sdf"));
		// A missing .sdf still gives exactly one message, and it is not the success message.
		Assert.NotEqual("Compress Successful for " + missing, Assert.Single(Ui.Answering(() => Ui.Click(form, "btnCompress_Click"))));
	}

	[Fact]
	public void ExecuteSqlCreatesTheDatabaseAndCountsRows()
	{
		TextBox sql = Ui.Field<TextBox>(form, "txtSQL");
		// new.sdf does not exist yet, so the first statement must create the database before
		// running.
		string database = Open(Path.Combine(folder, "new.sdf"));
		sql.Text = "create table T (a int)";
		Ui.Answering(() => Ui.Click(form, "btnSQL_Click"));
		sql.Text = "insert into T select 1 union select 2";
		// The insert adds two rows, and the count is reported with the form's own wording.
		Assert.Equal(new[] { "Rows Effected: 2" }, Ui.Answering(() => Ui.Click(form, "btnSQL_Click")));
		Assert.Equal(new[] { "1", "2" }, Ui.Rows(database, "select a from T"));
	}
}
