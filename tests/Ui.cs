using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

// The forms share one display and one set of open forms.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the program's forms as a user would: handlers are called as their controls call them, and
/// each modal form that opens meanwhile is answered by the test.
/// </summary>
static class Ui
{
	public static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	public static void Click(object owner, string handler)
	{
		owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(owner, new object[] { owner, EventArgs.Empty });
	}

	/// <summary>
	/// A message box's text, or another form's caption.
	/// </summary>
	public static string Message(Form form)
	{
		FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
		return text == null ? form.Text : (string)text.GetValue(form);
	}

	/// <summary>
	/// Runs the action while a timer answers each modal form that opens: by the answer given, else
	/// with OK. Returns the message of each form answered, in order.
	/// </summary>
	public static List<string> Answering(Action action, Action<Form> answer = null)
	{
		List<string> shown = new List<string>();
		HashSet<Form> seen = new HashSet<Form>();
		HashSet<Form> answered = new HashSet<Form>();
		Exception failure = null;
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				// A form is answered on the tick after it is first seen, once its modal loop runs.
				if (form.Modal && form.Visible && !seen.Add(form) && answered.Add(form))
				{
					shown.Add(Message(form));
					// Answered from the message queue, so that the timer goes on while an answer
					// opens another modal form.
					form.BeginInvoke((MethodInvoker)delegate
					{
						try
						{
							if (answer != null)
								answer(form);
							else
								form.DialogResult = DialogResult.OK;
						}
						catch (Exception e)
						{
							// A failed check closes the form, and the test fails when the action returns.
							failure = failure ?? e;
							form.DialogResult = DialogResult.Cancel;
						}
					});
				}
			}
		};
		timer.Start();
		try
		{
			action();
		}
		finally
		{
			timer.Dispose();
		}
		if (failure != null)
			throw failure;
		return shown;
	}

	/// <summary>
	/// Imports the XML into folder\out, as typed into the main form's boxes; returns the messages.
	/// </summary>
	public static List<string> Import(Pocket_e_Sword_Importer.BPEST form, string folder, string xml)
	{
		string file = Path.Combine(folder, "in.xml");
		File.WriteAllText(file, xml);
		Field<TextBox>(form, "txtXmlFile").Text = Device(file);
		Field<TextBox>(form, "txtDestFolder").Text = Device(folder) + "\\out";
		return Answering(() => Click(form, "btnImport_Click"));
	}

	/// <summary>
	/// A new folder for one test, without dots, since the program cuts names at the first '.'.
	/// </summary>
	public static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "bpest" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The device's form of a path, as a user types it: "\tmp\x" for /tmp/x.
	/// </summary>
	public static string Device(string path)
	{
		return path.Replace('/', '\\');
	}

	public static List<string> Rows(string database, string sql)
	{
		List<string> rows = new List<string>();
		using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
		{
			connection.Open();
			using (SqliteDataReader reader = new SqliteCommand(sql, connection).ExecuteReader())
			{
				while (reader.Read())
				{
					string[] values = new string[reader.FieldCount];
					for (int i = 0; i < values.Length; i++)
						values[i] = Convert.ToString(reader.GetValue(i));
					rows.Add(string.Join("|", values));
				}
			}
		}
		return rows;
	}
}
