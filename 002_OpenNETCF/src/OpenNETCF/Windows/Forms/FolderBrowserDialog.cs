using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Displays a dialog that allows the user to select a folder.
	/// </summary>
	public class FolderBrowserDialog : CommonDialog
	{
		/// <summary>
		/// Every member delegates to this form. Creating it loads the icons and builds the root
		/// folder tree.
		/// </summary>
		private InnerFolderBrowserDialog m_dialog;

		/// <summary>
		/// Constructor
		/// </summary>
		public FolderBrowserDialog()
		{
			m_dialog = new InnerFolderBrowserDialog();
		}

		/// <summary>
		/// Gets or sets the text on the form's caption bar.
		/// </summary>
		///	<value>
		///	A string containing the contents of the caption bar.
		///	</value>
		public string Text
		{
			get { return m_dialog.Text; }
			set { m_dialog.Text = value; }
		}

		/// <summary>
		/// Shows the Folder Browser Dialog
		/// </summary>
        /// <returns>DialogResult</returns>
		public new DialogResult ShowDialog()
		{
			// Hides CommonDialog.ShowDialog with 'new', so a call through a CommonDialog-typed
			// reference does not reach this method.
			return m_dialog.ShowDialog();
		}

        /// <summary>
        /// Resets all user settings
        /// </summary>
		public override void Reset()
		{
			// Clears the selected path and rebuilds the tree from the root.
			m_dialog.Reset();
		}

		/// <summary>
		/// Shows the inner form for CommonDialog.ShowDialog; true when it was accepted.
		/// </summary>
		protected override bool RunDialog(System.IntPtr hwndOwner)
		{
			return m_dialog.ShowDialog() == DialogResult.OK;
		}

        /// <summary>
        /// Indicates whether the Browser should Display Files
        /// </summary>
        public bool ShowFiles
        {
            get { return m_dialog.ShowFiles; }
            set { m_dialog.ShowFiles  = value; }
        }

        /// <summary>
        /// Indicates whether the Browser should Display File Extensions 
        /// (Ignored if ShowFiles = false);
        /// </summary>
        public bool ShowFileExtension
        {
            get { return m_dialog.ShowFileExtension; }
            set { m_dialog.ShowFileExtension = value; }
        }

        /// <summary>
        /// Gets or sets the current file name filter string, which 
        /// determines the choices that appear in the "Files of type" box in the dialog box.
        /// </summary>
        public string Filter
        {
            get { return m_dialog.Filter; }
            set { m_dialog.Filter = value; }
        }

        /// <summary>
        /// The path selected by the user.
        /// Set this property to change the path selected.
        /// </summary>
		public string SelectedPath
		{
			get { return m_dialog.SelectedPath; }
			set { m_dialog.SelectedPath = value; }
		}

        /// <summary>
        /// The file name selected by the user.  Returns "" if ShowFiles = false
        /// </summary>
        public string SelectedFile
        {
            // Read-only. It returns the full path from the list's second column, whatever
            // ShowFileExtension is set to.
            get { return m_dialog.SelectedFile; }
        }

        /// <summary>
        /// Indicates whether the Folder Browser Shows the New Folder Button
        /// </summary>
        public bool ShowNewFolderButton
        {
            get { return m_dialog.ShowNewFolderButton; }
            set { m_dialog.ShowNewFolderButton = value; }
        }

        /// <summary>
        /// Disposes the inner form with the component, whichever reference disposes it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_dialog.Dispose();
            }
            base.Dispose(disposing);
        }
	 

	}
}
