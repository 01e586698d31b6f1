/*
 * Each test writes XML through Ui.Import, runs the main form's Import, and checks the messages
 * that come back. It then reads the output database with SQLite through Ui.Rows. Each output file
 * is named after the Details Abbreviation and placed under folder/out, with an extension per type
 * as these tests show: .bbl for Bible, .cmt for Commentary and .dct for Dictionary.
 */
using System.IO;
using System.Windows.Forms;
using Pocket_e_Sword_Importer;
using Xunit;

public class ImportTests
{
	readonly BPEST form = new BPEST();
	readonly string folder = Ui.NewFolder();

	string Out(string name)
	{
		// Ui.Import sets the destination box to folder\out, so every output lands there.
		return Path.Combine(folder, "out", name);
	}

	[Fact]
	public void BibleWritesDetailsAndVerses()
	{
		Assert.Equal(new[] { "Import of KJT Complete" }, Ui.Import(form, folder,
			"<Bible><Details Type='Bible' Abbreviation='KJT' Description='Test Bible' Strongs='1' OT='1' NT='0' Font='Arial'>Some comments</Details>" +
			"<v b='1' c='1' v='1'>In the beginning</v><v b='1' c='1' v='2'>the earth's</v><v b='67' c='1' v='1'>Tobit</v></Bible>"));
		Assert.Equal(new[] { "KJT|Test Bible|Some comments|1|1|1|0|Arial" }, Ui.Rows(Out("KJT.bbl"), "select * from Details"));
		// The filter drops rows with empty Scripture, except in book 1. There the two written
		// verses must be the only rows. Book 67 shows that a book beyond 66 is still stored.
		Assert.Equal(new[] { "1|1|1|In the beginning", "1|1|2|the earth's", "67|1|1|Tobit" },
			Ui.Rows(Out("KJT.bbl"), "select * from Bible where Scripture <> '' or Book = 1 order by Book, Verse"));
	}

	[Fact]
	public void CommentaryInsertsThenUpdatesAnExistingFile()
	{
		// The first import creates TCM.cmt. When ve is absent, the end verse equals the start
		// verse, as in 1|1|4|4.
		Ui.Import(form, folder, "<Commentary><Details Type='Commentary' Abbreviation='TCM' Description='Cmt'>notes</Details>" +
			"<c b='1' c='1' v='1'>first</c><c b='1' c='1' v='2' ve='3'>range</c><c b='1' c='1' v='4'>single</c></Commentary>");
		// The second import into the same file updates the 1:1 comment in place and inserts
		// chapter 2. It keeps rows the new XML does not mention, such as the 2–3 range.
		Assert.Equal(new[] { "Import of TCM Complete" }, Ui.Import(form, folder,
			"<Commentary><Details Type='Commentary' Abbreviation='TCM' Description='Cmt'>notes</Details>" +
			"<c b='1' c='1' v='1'>changed</c><c b='1' c='2' v='1'>new</c></Commentary>"));
		Assert.Equal(new[] { "1|1|1|1|changed", "1|1|2|3|range", "1|1|4|4|single", "1|2|1|1|new" },
			Ui.Rows(Out("TCM.cmt"), "select * from Commentary order by Chapter, StartVerse"));
		Assert.Equal(new[] { "TCM|Cmt|notes" }, Ui.Rows(Out("TCM.cmt"), "select Abbreviation, Description, Comments from Details"));
	}

	[Fact]
	public void DictionariesInOneRunEachGetTheirOwnDetails()
	{
		Ui.Import(form, folder, "<Dictionary><Details Type='Dictionary' Abbreviation='DA' Description='A'>about A</Details>" +
			"<d tn='H1234'>a Hebrew word</d><d tn='Love'>God's love</d></Dictionary>");
		// Both imports use one form, yet each file gets its own Details row. Empty Details text
		// gives an empty Comments column in DB's row.
		Ui.Import(form, folder, "<Dictionary><Details Type='Dictionary' Abbreviation='DB' Description='B'></Details><d tn='G25'>agapao</d></Dictionary>");
		Assert.Equal(new[] { "H1234|a Hebrew word", "Love|God's love" }, Ui.Rows(Out("DA.dct"), "select * from Dictionary"));
		Assert.Equal(new[] { "DA|A|about A|1" }, Ui.Rows(Out("DA.dct"), "select * from Details"));
		Assert.Equal(new[] { "G25|agapao" }, Ui.Rows(Out("DB.dct"), "select * from Dictionary"));
		Assert.Equal(new[] { "DB|B||1" }, Ui.Rows(Out("DB.dct"), "select * from Details"));
	}

	[Fact]
	public void ImportClickedWhileRunningStops()
	{
		TextBox book = Ui.Field<TextBox>(form, "txtBookStatus");
		// The TextChanged event fires during the import, so this clicks Import again while book 2
		// is being processed. The import must stop with only book 1 written, and the button must
		// return to "Import".
		book.TextChanged += delegate { if (book.Text == "Book: 2") Ui.Click(form, "btnImport_Click"); };
		Ui.Import(form, folder, "<Bible><Details Type='Bible' Abbreviation='STP'></Details>" +
			"<v b='1' c='1' v='2'>one</v><v b='2' c='1' v='2'>two</v><v b='3' c='1' v='2'>three</v></Bible>");
		Assert.Equal(new[] { "1" }, Ui.Rows(Out("STP.bbl"), "select Book from Bible where Scripture <> ''"));
		Assert.Equal("Import", Ui.Field<Button>(form, "btnImport").Text);
	}

	[Fact]
	public void BrokenXmlIsReportedBeforeAnyDetails()
	{
		// The device's folder where a failed import's SQL is written.
		Directory.CreateDirectory(@"\Program files");
		// Unclosed XML must give exactly one message.
		Assert.Single(Ui.Import(form, folder, "<Bible><v b='1' c='1' v='1'>broken</Bible>"));
	}

	[Fact]
	public void MissingXmlFileWritesNothing()
	{
		Ui.Field<TextBox>(form, "txtXmlFile").Text = Ui.Device(folder) + "\\none.xml";
		Ui.Field<TextBox>(form, "txtDestFolder").Text = Ui.Device(folder);
		// A missing XML file gives one message holding the path as typed. No file is created in
		// the folder.
		Assert.Equal(new[] { "Cannot Find " + Ui.Device(folder) + "\\none.xml" }, Ui.Answering(() => Ui.Click(form, "btnImport_Click")));
		Assert.Empty(Directory.GetFiles(folder));
	}
}
