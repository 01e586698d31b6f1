/*
 * Asks for one line of text in a modal form. GetResponse fills a new InputBox's caption, label and
 * text box, shows it, and reads the text back only when the dialog ends with OK.
 */
using System.Windows.Forms;

namespace PrinerexPocketESwordTool
{
	/// <summary>
	/// Modal form that asks for one line of text.
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.TextBox txtResponse;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public InputBox()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblPrompt = new System.Windows.Forms.Label();
			this.txtResponse = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			// 
			// lblPrompt
			// 
			this.lblPrompt.Location = new System.Drawing.Point(8, 8);
			this.lblPrompt.Size = new System.Drawing.Size(224, 16);
			// 
			// txtResponse
			// 
			this.txtResponse.Location = new System.Drawing.Point(8, 32);
			this.txtResponse.Size = new System.Drawing.Size(224, 21);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(160, 64);
			this.btnOK.Size = new System.Drawing.Size(72, 24);
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(8, 64);
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.Text = "Cancel";
			// 
			// InputBox
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(240, 96);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtResponse);
			this.Controls.Add(this.lblPrompt);
		}

		/// <summary>
		/// Asks for a line of text: the text on OK, "" on Cancel.
		/// </summary>
		public static string GetResponse(string title, string prompt, string defaultText)
		{
			InputBox box = new InputBox();
			box.Text = title;
			box.lblPrompt.Text = prompt;
			box.txtResponse.Text = defaultText;
			// The text is read before Dispose below. Cancel, Esc, or any result other than OK
			// gives the empty string.
			string response = box.ShowDialog() == DialogResult.OK ? box.txtResponse.Text : "";
			box.Dispose();
			return response;
		}
	}
}
