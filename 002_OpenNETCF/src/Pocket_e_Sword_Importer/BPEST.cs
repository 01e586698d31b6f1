/*
 * Converts an XML file of bibles, commentaries or dictionaries into SQL Server Compact database
 * files, driven from a small Windows Forms window. The Import button streams the XML with
 * XmlTextReader. Start elements gather attributes, text nodes gather the body, and end elements
 * write a row through one of three connections. Each connection is opened when first needed, from
 * an embedded template file when the target is missing. Form fields carry state between these
 * steps and between runs, such as the SQL being built, the details type and the run and stop
 * flags. Hidden buttons can dump, compact or run raw SQL against an existing file.
 */
using System;
using BeST;
using System.IO;
using System.Xml;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using OpenNETCF.Windows.Forms;
namespace Pocket_e_Sword_Importer
{
	public class BPEST : System.Windows.Forms.Form
	{
		private System.Windows.Forms.OpenFileDialog ImportDlg;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.TextBox txtXmlFile;
		private System.Windows.Forms.TextBox txtBookStatus;
		private System.Windows.Forms.TextBox txtChapterStatus;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuSelectFile;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label lblXmlFile;
		private System.Windows.Forms.Button btnDump;
		private System.Windows.Forms.Button btnCompress;
		private System.Windows.Forms.TextBox txtSQL;
		private System.Windows.Forms.Button btnSQL;
		private System.Windows.Forms.Label lblDestFolder;
		private System.Windows.Forms.TextBox txtDestFolder;
		private System.Windows.Forms.MenuItem menuSelectDest;

		private bool ForceRTL = false;
		/// <summary>
		/// Set by the Stop toggle or by Exit; the import loop checks it after each node and breaks
		/// out.
		/// </summary>
		private bool quitNow = false;
		/// <summary>
		/// True while an import runs, so a second click on the Import button acts as Stop instead
		/// of starting another run.
		/// </summary>
		private bool running = false;
		private System.Windows.Forms.MenuItem menuAbout;

		/// <summary>
		/// Value of the Details element's Type attribute, or BIBLE when absent; writeBibleDetails
		/// compares it case-insensitively to choose which file receives the details.
		/// </summary>
		private string DetailsType = "";
		/// <summary>
		/// Destination folder plus newBible.bbl; the other output names are derived from it by
		/// replacing newBible and the extension.
		/// </summary>
		private string newFile;
		private SqlCeConnection bibleConnection = null;
		/// <summary>
		/// Holds the SQL being built or last run. Details attributes accumulate here as "name =
		/// value, " pairs, and the error handlers write it to a log file.
		/// </summary>
		private string commandString = "";
		private bool tryUpdatingCommentary = false; //If commentaries aren't new, use updates instead of inserts
		private bool tryUpdatingDictionary = false; //If dictionaries aren't new, use updates instead of inserts
		private SqlCeConnection dictionaryConnection = null;
		/// <summary>
		/// Each command object is created once and reused; its Connection is reassigned whenever
		/// the matching connection is opened or reopened.
		/// </summary>
		private SqlCeCommand dictionaryCommand = new SqlCeCommand();
		private System.Windows.Forms.Label lblVerseNumber;
		private SqlCeConnection commentaryConnection = null;
		private SqlCeCommand commentaryCommand = new SqlCeCommand();
		private SqlCeCommand bibleCommand = new SqlCeCommand();
		/// <summary>
		/// Used as the output file name when the XML carries no Abbreviation attribute.
		/// </summary>
		private string BibleAbbreviation = "PEI";
		private string BibleDescription = "";
		private string BibleComments = "";

		/// <summary>
		/// Set once a dictionary topic looks like a Strong's number, so the details flag is written
		/// only once per run.
		/// </summary>
		private bool dictionaryHasStrongs = false;
		/// <summary>
		/// Password placed in every connection string this form builds.
		/// </summary>
		private string eSwordPW = "";

		private OpenNETCF.Windows.Forms.FolderBrowserDialog myDlg;

		public BPEST()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// One folder browser serves both the XML file picker and the destination folder
			// picker.
			myDlg = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
		}

		/// <summary>
		/// Designer layout; the dump, compress and SQL controls start hidden, so only the file
		/// boxes, the Import button and the menu are visible.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BPEST));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuSelectFile = new System.Windows.Forms.MenuItem();
			this.menuSelectDest = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.ImportDlg = new System.Windows.Forms.OpenFileDialog();
			this.txtXmlFile = new System.Windows.Forms.TextBox();
			this.btnImport = new System.Windows.Forms.Button();
			this.txtBookStatus = new System.Windows.Forms.TextBox();
			this.txtChapterStatus = new System.Windows.Forms.TextBox();
			this.lblXmlFile = new System.Windows.Forms.Label();
			this.btnDump = new System.Windows.Forms.Button();
			this.btnCompress = new System.Windows.Forms.Button();
			this.txtSQL = new System.Windows.Forms.TextBox();
			this.btnSQL = new System.Windows.Forms.Button();
			this.txtDestFolder = new System.Windows.Forms.TextBox();
			this.lblDestFolder = new System.Windows.Forms.Label();
			this.lblVerseNumber = new System.Windows.Forms.Label();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuFile);
			// 
			// menuFile
			// 
			this.menuFile.MenuItems.Add(this.menuSelectFile);
			this.menuFile.MenuItems.Add(this.menuSelectDest);
			this.menuFile.MenuItems.Add(this.menuAbout);
			this.menuFile.MenuItems.Add(this.menuExit);
			this.menuFile.Text = "File";
			this.menuFile.Click += new System.EventHandler(this.menuFile_Click);
			// 
			// menuSelectFile
			// 
			this.menuSelectFile.Text = "Open XML";
			this.menuSelectFile.Click += new System.EventHandler(this.menuSelectFile_Click);
			// 
			// menuSelectDest
			// 
			this.menuSelectDest.Text = "Select Destination Folder";
			this.menuSelectDest.Click += new System.EventHandler(this.menuSelectDest_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Text = "About BPeST";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// ImportDlg
			// 
			this.ImportDlg.InitialDirectory = "\\";
			// 
			// txtXmlFile
			// 
			this.txtXmlFile.Location = new System.Drawing.Point(8, 16);
			this.txtXmlFile.Size = new System.Drawing.Size(224, 21);
			// 
			// btnImport
			// 
			this.btnImport.Location = new System.Drawing.Point(160, 139);
			this.btnImport.Size = new System.Drawing.Size(72, 20);
			this.btnImport.Text = "Import";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// txtBookStatus
			// 
			this.txtBookStatus.Location = new System.Drawing.Point(8, 88);
			this.txtBookStatus.ReadOnly = true;
			this.txtBookStatus.Size = new System.Drawing.Size(160, 21);
			this.txtBookStatus.Visible = false;
			// 
			// txtChapterStatus
			// 
			this.txtChapterStatus.Location = new System.Drawing.Point(8, 112);
			this.txtChapterStatus.ReadOnly = true;
			this.txtChapterStatus.Size = new System.Drawing.Size(160, 21);
			this.txtChapterStatus.Visible = false;
			// 
			// lblXmlFile
			// 
			this.lblXmlFile.Location = new System.Drawing.Point(8, 0);
			this.lblXmlFile.Size = new System.Drawing.Size(100, 16);
			this.lblXmlFile.Text = "XML File to Load";
			// 
			// btnDump
			// 
			this.btnDump.Location = new System.Drawing.Point(96, 189);
			this.btnDump.Size = new System.Drawing.Size(72, 20);
			this.btnDump.Text = "dump2txt";
			this.btnDump.Visible = false;
			this.btnDump.Click += new System.EventHandler(this.btnDump_Click);
			// 
			// btnCompress
			// 
			this.btnCompress.Location = new System.Drawing.Point(16, 189);
			this.btnCompress.Size = new System.Drawing.Size(72, 20);
			this.btnCompress.Text = "compress";
			this.btnCompress.Visible = false;
			this.btnCompress.Click += new System.EventHandler(this.btnCompress_Click);
			// 
			// txtSQL
			// 
			this.txtSQL.Location = new System.Drawing.Point(104, 165);
			this.txtSQL.Size = new System.Drawing.Size(128, 21);
			this.txtSQL.Text = "create table Bible (Book int, Chapter int, Verse int, Scripture";
			this.txtSQL.Visible = false;
			// 
			// btnSQL
			// 
			this.btnSQL.Location = new System.Drawing.Point(0, 165);
			this.btnSQL.Size = new System.Drawing.Size(96, 20);
			this.btnSQL.Text = "Execute SQL";
			this.btnSQL.Visible = false;
			this.btnSQL.Click += new System.EventHandler(this.btnSQL_Click);
			// 
			// txtDestFolder
			// 
			this.txtDestFolder.Location = new System.Drawing.Point(8, 64);
			this.txtDestFolder.Size = new System.Drawing.Size(224, 21);
			this.txtDestFolder.Text = "\\Program Files\\Pocket e-Sword";
			// 
			// lblDestFolder
			// 
			this.lblDestFolder.Location = new System.Drawing.Point(8, 48);
			this.lblDestFolder.Size = new System.Drawing.Size(88, 16);
			this.lblDestFolder.Text = "Save File(s) To:";
			// 
			// lblVerseNumber
			// 
			this.lblVerseNumber.Location = new System.Drawing.Point(8, 139);
			this.lblVerseNumber.Size = new System.Drawing.Size(146, 20);
			// 
			// BPEST
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblVerseNumber);
			this.Controls.Add(this.lblDestFolder);
			this.Controls.Add(this.txtDestFolder);
			this.Controls.Add(this.btnSQL);
			this.Controls.Add(this.txtSQL);
			this.Controls.Add(this.btnCompress);
			this.Controls.Add(this.btnDump);
			this.Controls.Add(this.lblXmlFile);
			this.Controls.Add(this.txtChapterStatus);
			this.Controls.Add(this.txtBookStatus);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.txtXmlFile);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Text = "Tom's Pocket E-Sword Tool";

		}

		static void Main()
		{
			Application.Run(new BPEST());
		}

		/// <summary>
		/// Opens the commentary database at the given path with .bbl swapped for .cmt. A missing
		/// file is first written from the embedded template. An existing file sets
		/// tryUpdatingCommentary, so rows are updated before any insert.
		/// </summary>
		private SqlCeConnection newCommentary(string bibleFile)
		{
			string commentaryFile = bibleFile.Replace(".bbl",".cmt");
			if (!File.Exists(commentaryFile))
			{
				//Copy Template
				EmbeddedResource.WriteBinaryAssembly("commentary.cmt", commentaryFile);
			}
			else
			{
				tryUpdatingCommentary = true;
			}
			SqlCeConnection pocketConnection = new SqlCeConnection(@"data source=""" + commentaryFile + @""";password=""" + eSwordPW + @"""");
			pocketConnection.Open();
			return pocketConnection;
		}

		/// <summary>
		/// Same as newCommentary but for the .dct dictionary file and its template; an existing
		/// file sets tryUpdatingDictionary.
		/// </summary>
		private SqlCeConnection newDictionary(string bibleFile)
		{
			string dictionaryFile = bibleFile.Replace(".bbl",".dct");
			if (!File.Exists(dictionaryFile))
			{
				//Copy Template
				EmbeddedResource.WriteBinaryAssembly("dictionaryTemplate.dct", dictionaryFile);
			}
			else
			{
				tryUpdatingDictionary = true;
			}
			SqlCeConnection pocketConnection = new SqlCeConnection(@"data source=""" + dictionaryFile + @""";password=""" + eSwordPW + @"""");
			pocketConnection.Open();
			return pocketConnection;
		}

		/// <summary>
		/// Ensures the folder part of the path exists, taken as everything before the last
		/// backslash, then opens the file. For example, \Data\KJV.bbl creates \Data if needed and
		/// copies the template to KJV.bbl when absent.
		/// </summary>
		private SqlCeConnection newBible(string bibleFile)
		{
			if (!Directory.Exists(bibleFile.Substring(0,bibleFile.LastIndexOf("\\"))))
			{
				Directory.CreateDirectory(bibleFile.Substring(0,bibleFile.LastIndexOf("\\")));
			}
			// Forward slashes are removed after the folder check, so a name such as A/B.bbl
			// becomes AB.bbl.
			bibleFile = bibleFile.Replace("/", "");
			if (!File.Exists(bibleFile))
			{
				//Copy Template
				EmbeddedResource.WriteBinaryAssembly("template.bbl", bibleFile);
			}
			SqlCeConnection pocketConnection = new SqlCeConnection(@"data source=""" + bibleFile + @""";password=""" + eSwordPW + @"""");
			pocketConnection.Open();
			return pocketConnection;
		}

		/// <summary>
		/// Removes both slash characters so a details value can serve as a single file-name
		/// segment; KJV/A becomes KJVA.
		/// </summary>
		private static string FileNamePart(string name)
		{
			return name.Replace("\\", "").Replace("/", "");
		}

		/// <summary>
		/// Normalizes a numeric attribute for SQL text: "1" gives 1, and any value Convert.ToInt32
		/// rejects, such as "yes", gives 0.
		/// </summary>
		private static string SqlNumber(string value)
		{
			try
			{
				return Convert.ToInt32(value).ToString();
			}
			catch
			{
				return "0";
			}
		}

		/// <summary>
		/// We need to call this when we have the Type, Abbreviation, Comments and Description set appropriately
		/// </summary>
		private void writeBibleDetails()
		{
			// Comments may come from a text node inside Details rather than an attribute; they are
			// appended only if an attribute did not already add them.
			if(BibleComments != "" && commandString.IndexOf("Comments = '") == -1) { commandString += " Comments = '" + BibleComments + "', "; }

			//Update/Create the new database
			if (DetailsType.ToUpper() == "BIBLE" && bibleConnection == null)
			{
				//Write bible details
				bibleConnection = newBible(newFile.Replace("newBible", FileNamePart(BibleAbbreviation)));
				bibleCommand.Connection = bibleConnection;
				// Drops the trailing ", " of the last pair, so " Abbreviation = 'KJV', OT = 1, "
				// becomes "update details set  Abbreviation = 'KJV', OT = 1". This assumes at
				// least one pair was collected.
				commandString = "update details set " + commandString.Substring(0, commandString.Length-2);
				bibleCommand.CommandText = commandString;
				bibleCommand.ExecuteNonQuery();
			}

			// Each branch runs only while its connection is still null, so the details update
			// happens once per file type per run. If a closing C or D tag already opened its
			// connection, this step is skipped.
			if (DetailsType.ToUpper() == "COMMENTARY" && commentaryConnection == null)
			{
				//Write commentary details
				commentaryConnection = newCommentary(newFile.Replace("newBible", FileNamePart(BibleAbbreviation)).Replace(".bbl", ".cmt"));
				commentaryCommand.Connection = commentaryConnection;
				commandString = "update details set " + commandString.Substring(0, commandString.Length-2);
				commentaryCommand.CommandText = commandString;
				commentaryCommand.ExecuteNonQuery();
			}
			if (DetailsType.ToUpper() == "DICTIONARY" && dictionaryConnection == null)
			{
				//Write dictionary details
				dictionaryConnection = newDictionary(newFile.Replace("newBible", FileNamePart(BibleAbbreviation)).Replace(".bbl", ".dct"));
				dictionaryCommand.Connection = dictionaryConnection;
				commandString = "update details set " + commandString.Substring(0, commandString.Length-2);
				dictionaryCommand.CommandText = commandString;
				dictionaryCommand.ExecuteNonQuery();
			}

			//At this point, comments and description have been written to the appropriate connection.
			//No need to dispose of connection because chances are, we haven't used that connection
			//by the time we get here. Will only cause problems when attempting to use the same file
			//twice in the same run.
		}

		/// <summary>
		/// Runs one import: the first click starts reading, and a click during a run only sets the
		/// stop flag. Rows are written as each closing V, C or D tag is seen, using the values
		/// gathered from that element's attributes and text. The closing Details tag writes the
		/// file's details row.
		/// </summary>
		private void btnImport_Click(object sender, System.EventArgs e)
		{
			//Reused prepare statements are getting too long. When the exception is thrown, then
			//refresh the bibleConnection.
			int commands = 0;

			//Cancel the reading if they try to import while we're reading another file.
			if (running && !quitNow)
			{
				// The loop still running in the earlier click sees quitNow after its next DoEvents
				// and leaves.
				quitNow = true;
				running = false;
				return;
			}

			quitNow = false;
			running = true;

			string tag = "";
			txtBookStatus.Visible = true;
			txtChapterStatus.Visible = true;
			btnImport.Text = "Stop";

			// Example: destination \Program Files\Bibles gives \Program Files\Bibles\newBible.bbl,
			// and the folder is created if absent.
			newFile = (txtDestFolder.Text.EndsWith("\\") ? txtDestFolder.Text : txtDestFolder.Text + "\\");
			Directory.CreateDirectory(newFile);
			newFile += "newBible.bbl";

			// Returns before any reader or connection is opened, restoring the button text and the
			// running flag.
			if (!File.Exists(txtXmlFile.Text))
			{
				MessageBox.Show("Cannot Find " + txtXmlFile.Text, "BPeST File Error");
				btnImport.Text = "Import";
				running = false;
				return;
			}

			XmlTextReader textReader = new XmlTextReader(txtXmlFile.Text);
			int book = 0;
			int chapter = 0;
			int verse = 0;
			int verseEnd = 0;
			string scripture = "";
			string dictionaryTopic = "";
			// Whitespace nodes are skipped, so only real text reaches the Text case and overwrites
			// the body.
			textReader.WhitespaceHandling = WhitespaceHandling.None;
			try
			{
				// Read until end of file
				while (textReader.Read())
				{
					// Lets button clicks, including Stop, be processed during the long read loop.
					Application.DoEvents();
					if (quitNow) { break; }

					// Read your node based on this.
					// if node type is an element
					switch (textReader.NodeType)
					{
						case XmlNodeType.Element: // The node is an element
							switch(textReader.Name.ToUpper())
							{
								case "D":
									// Clears the body so an element with no text does not reuse
									// the previous entry's text.
									scripture = "";
									tag = "D";
									if (textReader.HasAttributes)
									{
										for (int i = 0; i < textReader.AttributeCount; i++)
										{
											textReader.MoveToAttribute(i);
											switch(textReader.Name)
											{
												case "tn":
													// Undoes doubled quotes and then doubles every
													// quote, so input it''s and it's both become it''s
													// for the SQL literal.
													dictionaryTopic = textReader.Value.Replace("''", "'").Replace("'", "''");
													// Keeps the escaped topic under 50 characters. When
													// position 49 is a quote, cutting at 48 avoids
													// leaving half of a doubled pair; a 60-character
													// topic with a quote at 49 keeps 48 characters.
													if (dictionaryTopic.Length >= 50)
													{
														if(dictionaryTopic[49] == '\'')
														{
															dictionaryTopic = dictionaryTopic.Substring(0, 48);
														}
														else
														{
															dictionaryTopic = dictionaryTopic.Substring(0, 49);
														}
													}
													// A topic such as H430 or g25 marks the dictionary
													// as Strong's-numbered: its first letter is H or G,
													// its second character is a digit and it is longer
													// than two characters. This relies on
													// dictionaryCommand already having a connection,
													// which writeBibleDetails sets up when Details has
													// Type Dictionary.
													if(!dictionaryHasStrongs && dictionaryTopic.Substring(0, 1).IndexOfAny("HhGg".ToCharArray()) != -1 && dictionaryTopic.Length > 2 && dictionaryTopic[1] >= '0' && dictionaryTopic[1] <= '9')
													{
														//we've got Strong's numbered Topics!
														commandString = "update details set Strongs = 1";
														dictionaryCommand.CommandText = commandString;
														dictionaryCommand.ExecuteNonQuery();
														dictionaryHasStrongs = true;
													}
													break;
											}
										}
									}
									// Returns the reader from the last attribute to the element so
									// the next Read continues normally.
									textReader.MoveToElement();
									txtBookStatus.Text = "Topic: " + dictionaryTopic;
									txtChapterStatus.Text = "";
									break;
								case "V":
									scripture = "";
									tag = "V";
									if (textReader.HasAttributes)
									{
										for (int i = 0; i < textReader.AttributeCount; i++)
										{
											textReader.MoveToAttribute(i);
											switch(textReader.Name)
											{
												case "ve":
													// Absent attributes keep their earlier values, so a
													// V element without b or c stays in the previous
													// book and chapter.
													verseEnd = Convert.ToInt16(textReader.Value);
													break;
												case "v":
													verse = Convert.ToInt16(textReader.Value);
													break;
												case "b":
													book = Convert.ToInt16(textReader.Value);
													break;
												case "c":
													chapter = Convert.ToInt16(textReader.Value);
													break;
											}
										}
										lblVerseNumber.Text = verse.ToString();
										textReader.MoveToElement();
										txtBookStatus.Text = "Book: " + book.ToString();
										txtChapterStatus.Text = "Chapter: " + chapter.ToString();
									}
									break;

								case "C"://Commentary
									scripture = "";
									// verseEnd is reset for each commentary, so an entry without
									// ve covers only its start verse.
									verseEnd = 0;
									tag = "C";
									//Columns: Book, Chapter, StartVerse, EndVerse, Comments
									if (textReader.HasAttributes)
									{
										for (int i = 0; i < textReader.AttributeCount; i++)
										{
											textReader.MoveToAttribute(i);
											switch(textReader.Name)
											{
												case "v":
													verse = Convert.ToInt16(textReader.Value);
													break;
												case "b":
													book = Convert.ToInt16(textReader.Value);
													break;
												case "c":
													chapter = Convert.ToInt16(textReader.Value);
													break;
												case "ve":
													verseEnd = Convert.ToInt16(textReader.Value);
													break;
											}
										}
										lblVerseNumber.Text = verse.ToString();
										textReader.MoveToElement();
										txtBookStatus.Text = "Book: " + book.ToString();
										txtChapterStatus.Text = "Chapter: " + chapter.ToString();
									}
									break;

								case "DETAILS":
									tag = "Details";
									// Defaults to BIBLE and clears the accumulated SQL before this
									// element's attributes are read.
									DetailsType = "BIBLE";
									commandString = "";
									if (textReader.HasAttributes)
									{
										for (int i = 0; i < textReader.AttributeCount; i++)
										{
											textReader.MoveToAttribute(i);
											switch(textReader.Name)
											{
												case "Type":
													DetailsType = textReader.Value;
													break;
												case "Abbreviation":
													// The abbreviation goes both into the SQL list and
													// into BibleAbbreviation, which later names the
													// output file.
													commandString += " Abbreviation = '" + textReader.Value.Replace("''", "'").Replace("'", "''") + "', ";
													BibleAbbreviation = textReader.Value.Replace("''", "'").Replace("'", "''");
													break;
												case "Description":
													BibleDescription = textReader.Value.Replace("''", "'").Replace("'", "''");
													commandString += "Description = '" + textReader.Value.Replace("''", "'").Replace("'", "''") + "', ";
													break;
												case "Comments":
													BibleComments = textReader.Value.Replace("''", "'").Replace("'", "''");
													commandString += "Comments = '" + textReader.Value.Replace("''", "'").Replace("'", "''") + "', ";
													break;
												case "Strongs":
													commandString += "Strongs = " + SqlNumber(textReader.Value) + ", ";
													break;
												case "Apocrypha":
													// Apocrypha, OT, Font and NT are skipped for
													// dictionaries; this depends on Type coming before
													// them in the attribute order.
													if (DetailsType.ToUpper() != "DICTIONARY")
													{
														commandString += "Apocrypha = " + SqlNumber(textReader.Value) + ", ";
													}
													break;
												case "OT":
													if (DetailsType.ToUpper() != "DICTIONARY")
													{
														commandString += "OT = " + SqlNumber(textReader.Value) + ", ";
													}
													break;
												case "Font":
													if (DetailsType.ToUpper() != "DICTIONARY")
													{
														commandString += "Font = '" + textReader.Value.Replace("''", "'").Replace("'", "''") + "', ";
													}
													break;
												case "NT":
													if(DetailsType.ToUpper() != "DICTIONARY")
													{
														commandString += "NT = " + SqlNumber(textReader.Value) + ", ";
													}
													break;
												default:
													break;
											}
											
										}
										textReader.MoveToElement();
									}
									break;
							}
							break;
						case XmlNodeType.EndElement: // The node is an end element
							switch(textReader.Name.ToUpper())
							{
								case "V":
									//open the db and scripture table
									if (bibleConnection == null)
									{
										// The bible file is opened on the first verse; if Details
										// already opened it under the abbreviation's name, that
										// connection is reused.
										bibleConnection = newBible(newFile);
										bibleCommand.Connection = bibleConnection;
									}
									// One counter is shared by bible, commentary and dictionary
									// writes. Statements run with counts 0 to 199; on the 201st
									// the connection is closed and reopened and the count
									// restarts.
									if (commands++ >= 200)
									{
										bibleConnection.Close();
										bibleConnection.Open();
										bibleCommand.Connection = bibleConnection;
										commands = 0;
									}
									// For books 1–66, the chapter 1 verse 1 row is updated in
									// place, so those rows are expected in the template file;
									// every other verse is inserted.
									if(chapter == 1 && verse == 1 && book <= 66)
									{
										commandString = "update bible set scripture = '" + scripture + "' where Book = " + book.ToString() + " and Chapter = 1 and Verse = 1";
									}
									else
									{
										commandString = "insert into bible (Book, Chapter, Verse, Scripture) values (" + book.ToString() + ", " + chapter.ToString() + ", " + verse.ToString() + ", '" + scripture + "')";
									}
									bibleCommand.CommandText = commandString;
									bibleCommand.ExecuteNonQuery();
									// Any book number above 66 marks the file as containing
									// apocrypha; this update repeats for each such verse.
									if(book > 66)
									{
										commandString = "update details set Apocrypha = 1";
										bibleCommand.CommandText = commandString;
										bibleCommand.ExecuteNonQuery();
									}
									break;
								case "C":
									//Commentary 
									if (commentaryConnection == null)
									{
										// Named after the Description attribute, whereas
										// writeBibleDetails uses the abbreviation. The first
										// commentary also copies the abbreviation, comments and
										// description into Details.
										commentaryConnection = newCommentary(newFile.Replace("newBible", FileNamePart(BibleDescription)).Replace(".bbl", ".cmt"));
										commentaryCommand.Connection = commentaryConnection;
										commentaryCommand.CommandText = "update Details set Abbreviation = '" + BibleAbbreviation + "', Comments = '" + BibleComments + "', Description = '" + BibleDescription + "'";
										commentaryCommand.ExecuteNonQuery();
									}
									if (commands++ >= 200)
									{
										commentaryConnection.Close();
										commentaryConnection.Open();
										commentaryCommand.Connection = commentaryConnection;
										commands = 0;
									}
									if(tryUpdatingCommentary)
									{
										//If the commentary file isn't new, I need to try updates instead of inserts
										commandString = "update Commentary set Comments = '" + scripture + "' where Book = " + book.ToString() + " and Chapter = " + chapter.ToString() + " and StartVerse = " + verse.ToString() + " and EndVerse = " + (verseEnd == 0 ? verse.ToString() : verseEnd.ToString());
										commentaryCommand.CommandText = commandString;
										// No row matched, so the entry is inserted instead.
										if(commentaryCommand.ExecuteNonQuery() < 1)
										{
											commandString = "insert into Commentary (Book, Chapter, StartVerse, EndVerse, Comments) values (" + book.ToString() + ", " + chapter.ToString() + ", " + verse.ToString() + ", " + (verseEnd == 0 ? verse.ToString() : verseEnd.ToString()) + ", '" + scripture + "')";
											commentaryCommand.CommandText = commandString;
											commentaryCommand.ExecuteNonQuery();
										}
									}
									else
									{
										//totally insert
										commandString = "insert into Commentary (Book, Chapter, StartVerse, EndVerse, Comments) values (" + book.ToString() + ", " + chapter.ToString() + ", " + verse.ToString() + ", " + (verseEnd == 0 ? verse.ToString() : verseEnd.ToString()) + ", '" + scripture + "')";
										commentaryCommand.CommandText = commandString;
										commentaryCommand.ExecuteNonQuery();
									}
									break;
								case "D"://Dictionary
									if (dictionaryConnection == null)
									{
										dictionaryConnection = newDictionary(newFile.Replace("newBible", FileNamePart(BibleDescription)).Replace(".bbl", ".dct"));
										dictionaryCommand.Connection = dictionaryConnection;
										dictionaryCommand.CommandText = "update Details set Abbreviation = '" + BibleAbbreviation + "', Comments = '" + BibleComments + "', Description = '" + BibleDescription + "'";
										dictionaryCommand.ExecuteNonQuery();
									}
									if (commands++ >= 200)
									{
										dictionaryConnection.Close();
										dictionaryConnection.Open();
										dictionaryCommand.Connection = dictionaryConnection;
										commands = 0;
									}
									if(tryUpdatingDictionary)
									{
										//If the dictionary file isn't new, I need to try updates instead of inserts
										commandString = "update dictionary set Definition = '" + scripture + "' where Topic = '" + dictionaryTopic + "'";
										dictionaryCommand.CommandText = commandString;
										if(dictionaryCommand.ExecuteNonQuery() < 1)
										{
											commandString = "insert into dictionary (Topic, Definition) values ('" + dictionaryTopic + "', '" + scripture + "')";
											dictionaryCommand.CommandText = commandString;
											dictionaryCommand.ExecuteNonQuery();
										}
									}
									else
									{
										commandString = "insert into dictionary (Topic, Definition) values ('" + dictionaryTopic + "', '" + scripture + "')";
										dictionaryCommand.CommandText = commandString;
										dictionaryCommand.ExecuteNonQuery();
									}
									break;
								case "DETAILS":
									//Try to write the Details, in case we got any showstopper Bible() issues
									writeBibleDetails();
									break;
							}
							break;
						case XmlNodeType.Text: //Display the text in each element.
						case XmlNodeType.CDATA:
							// Body text of V, C or D goes to scripture; any other text, such as
							// text inside Details, becomes BibleComments. Only the last text node
							// before the end tag is kept.
							if (tag == "C" || tag == "V" || tag == "D")
							{
								scripture = textReader.Value.Replace("''", "'").Replace("'", "''");
							}
							else
							{
								BibleComments = textReader.Value.Replace("''", "'").Replace("'", "''");
							}
							break;
						case XmlNodeType.Attribute: //Ignore attribute type
							break;
					}
				}
				// Reached both at end of file and after Stop; the connections are closed here, but
				// the fields are cleared only below.
				if(textReader != null) 
				{
					textReader.Close();
				}
				if(bibleConnection != null) 
				{
					bibleConnection.Close();
				}
				if(commentaryConnection != null) 
				{
					commentaryConnection.Close();
				}
				if(dictionaryConnection != null) 
				{
					dictionaryConnection.Close();
				}
			}
			catch(SqlCeException ex)
			{
				MessageBox.Show(ex.Message);
				// Writes the statement held at failure time to a log under \Program files,
				// replacing any earlier log; the method then returns without the reset below.
				StreamWriter sqlceWriter  = new StreamWriter(File.Create(@"\Program files\out.txt"), System.Text.Encoding.Unicode);
				sqlceWriter.Write(commandString);
				sqlceWriter.Close();
				return;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				StreamWriter eWriter  = new StreamWriter(File.Create(@"\Program files\out.txt"), System.Text.Encoding.Unicode);
				eWriter.Write(commandString);
				eWriter.Close();
				return;
			}
			
			// Resets per-run state so the next import opens fresh connections and detects Strong's
			// topics again. A stopped run also reaches the completion message.
			txtBookStatus.Visible = false;
			txtChapterStatus.Visible = false;
			btnImport.Text = "Import";
			running = false;
			bibleConnection = null;
			commentaryConnection = null;
			dictionaryConnection = null;
			BibleComments = "";
			dictionaryHasStrongs = false;
			MessageBox.Show("Import of " + BibleAbbreviation + " Complete");
		}

		private void OpenFind()
		{
			// The wait cursor shows only while the dialog is configured; the browser lists XML
			// files with their extensions.
			Cursor.Current = Cursors.WaitCursor;
			myDlg.ShowFiles = true;
			myDlg.ShowFileExtension = true;
			myDlg.ShowNewFolderButton = true;
			myDlg.Filter = "XML Files(*.XML)|*.XML";
			Cursor.Current = Cursors.Default;

			if (myDlg.ShowDialog() == DialogResult.OK)
			{
				txtXmlFile.Text = myDlg.SelectedFile;
			}
		}

		
		private void btnOpenFind_Click(object sender, System.EventArgs e)
		{
			// This handler and menuSelectFile_Click open the picker only while the Import button
			// is visible.
			if (btnImport.Visible)
			{
				OpenFind();
			}
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			// Sets the stop flag before exiting, so a running import loop breaks on its next node.
			quitNow = true;
			Application.Exit();
		}

		private void menuSelectFile_Click(object sender, System.EventArgs e)
		{
			if (btnImport.Visible)
			{
				OpenFind();
			}
		}

		/// <summary>
		/// Treats the path in the XML box as a database file. It writes one column of every row to
		/// the same path with .txt appended: Comments for .cmt files and Scripture otherwise.
		/// </summary>
		private void btnDump_Click(object sender, System.EventArgs e)
		{
			//Prepare the command 
			SqlCeConnection pocketConnection = null;
			try
			{
				pocketConnection = new SqlCeConnection(@"data source=""" + txtXmlFile.Text + @""";password=""" + eSwordPW + @"""");
				pocketConnection.Open();
			}
			catch(SqlCeException sce)
			{
				MessageBox.Show(sce.Message);
				return;
			}
			SqlCeCommand selectCmd;
			if (txtXmlFile.Text.EndsWith(".cmt"))
			{
				selectCmd = new SqlCeCommand("Select Comments from Commentary");
			}
			else
			{
				selectCmd = new SqlCeCommand("select Scripture from Bible");
			}
			selectCmd.Connection = pocketConnection;

			// CloseConnection makes closing the reader in the finally block also close the
			// database connection.
			SqlCeDataReader rdr = selectCmd.ExecuteReader(CommandBehavior.CloseConnection);
			StreamWriter sw = new StreamWriter(txtXmlFile.Text + ".txt");
			try
			{
				while (rdr.Read())
				{
					Application.DoEvents();
					sw.WriteLine(rdr.GetString(0));
				}
			}
			finally
			{
				rdr.Close(); 
				sw.Close();
			}
		}

		/// <summary>
		/// A path containing .sdf is compacted into a .cmt file with the same base name. Any other
		/// path may first be truncated and is then compacted into an .sdf; \Temp\kjv.bbl produces
		/// \Temp\kjv.sdf.
		/// </summary>
		private void btnCompress_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (txtXmlFile.Text.IndexOf(".sdf") > -1)
				{
					//Open said file and execute
					SqlCeEngine en = new SqlCeEngine("data source = \"" + txtXmlFile.Text + "\";password=\"DB_PASSWORD\"");
					// The base name is the text before the first dot. An existing target is
					// deleted first because compaction writes a new file.
					if (File.Exists(txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".cmt"))
					{
						File.Delete(txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".cmt");
					}
					en.Compact("data source = \"" + txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".cmt\";password=\"" + eSwordPW + "\"");
				}
				else
				{
					//Shall we truncate?
					if (MessageBox.Show("Truncate the database?", "Truncate", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						SqlCeConnection daConnection = new SqlCeConnection("data source = \"" + txtXmlFile.Text + "\";password=\"" + eSwordPW + "\"");
						daConnection.Open();
						SqlCeCommand daCommand = new SqlCeCommand();
						daCommand.Connection = daConnection;
						if (txtXmlFile.Text.IndexOf(".cmt") > -1)
						{
							// For each of books 1–66, deletes every commentary whose start verse
							// is not 1, reopening the connection after each book.
							for (int i=1; i<=66; i++)
							{
								daCommand.CommandText = "Delete from Commentary where startverse <> 1 and book = " + i.ToString();
								daCommand.ExecuteNonQuery();
								daConnection.Close();
								daConnection.Open();
								daCommand.Connection = daConnection;
							}
						}
						else
						{
							// Same per-book loop for the Bible table, keeping only verse 1 rows of
							// books 1–66.
							for (int i=1; i<=66; i++)
							{
								daCommand.CommandText = "Delete from Bible where verse <> 1 and book = " + i.ToString();
								daCommand.ExecuteNonQuery();
								daConnection.Close();
								daConnection.Open();
								daCommand.Connection = daConnection;
							}
						}
						daConnection.Close();
					}
						

					//Open said file and execute
					SqlCeEngine en = new SqlCeEngine("data source = \"" + txtXmlFile.Text + "\";password=\"" + eSwordPW + "\"");
					if (File.Exists(txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".sdf"))
					{
						File.Delete(txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".sdf");
					}
					en.Compact("data source = \"" + txtXmlFile.Text.Substring(0, txtXmlFile.Text.IndexOf(".")) + ".sdf\";password=\"DB_PASSWORD\"");
				}

				MessageBox.Show("Compress Successful for " + txtXmlFile.Text);
			}
			catch(SqlCeException sce)
			{
				MessageBox.Show(sce.Message);
			}
		}

		/// <summary>
		/// Creates an empty database when the path does not exist, runs the typed statement as a
		/// non-query and shows the affected row count.
		/// </summary>
		private void btnSQL_Click(object sender, System.EventArgs e)
		{
			SqlCeConnection pocketConnection = null;
			try
			{
				//Open or create the connection
				if(!File.Exists(txtXmlFile.Text))
				{
					SqlCeEngine en = new SqlCeEngine("data source = \"" + txtXmlFile.Text + "\";password=\"" + eSwordPW + "\"");
					en.CreateDatabase();
				}
				pocketConnection = new SqlCeConnection(@"data source=""" + txtXmlFile.Text + @""";password=""" + eSwordPW + @"""");
				pocketConnection.Open();
				SqlCeCommand theCommand = new SqlCeCommand(txtSQL.Text, pocketConnection);
				MessageBox.Show("Rows Effected: " + theCommand.ExecuteNonQuery().ToString());
				pocketConnection.Close();
			}
			catch(SqlCeException sce)
			{
				MessageBox.Show(sce.Message);
				if (pocketConnection != null) { pocketConnection.Close(); }
			}
		}

		private void menuFile_Click(object sender, System.EventArgs e)
		{
			
		}

		private void menuSelectDest_Click(object sender, System.EventArgs e)
		{
			// Starts the browser at the current destination and shows folders only; a confirmed
			// choice replaces the destination text.
			myDlg.Text = "Dest Folder";
			myDlg.ShowFiles = false;
			myDlg.ShowNewFolderButton = true;
			myDlg.SelectedPath = txtDestFolder.Text;

			if (myDlg.ShowDialog() == DialogResult.OK)
			{
				txtDestFolder.Text = myDlg.SelectedPath;
			}
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			// Parses the embedded build-date text with en-US rules, so the result does not depend
			// on the device culture, then shows it as year.month.day.
			DateTime compileDate = Convert.ToDateTime(EmbeddedResource.ReadEmbeddedFile("compileDate.txt"), new System.Globalization.CultureInfo("en-US"));
			MessageBox.Show("Tom's Pocket e-Sword Tool" +
				"\nThis tool takes bibles, commentaries and dictionaries formatted in " +
				"\na specific .xml format and imports them into files" +
				"\nused by Pocket e-Sword (www.e-sword.net)" +
				"\nVersion: " + compileDate.Year + "." + compileDate.Month + "." + compileDate.Day
				, "About BPeST");
		}
	}
}
