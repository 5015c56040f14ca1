using System;
using System.Windows.Forms;

namespace MinoTia.DocumentManagement.Unknown
{
	/// <summary>
	/// Shown for a document that can't be previewed; its button asks to open the document in its own application.
	/// </summary>
	public class UnknownViewerControl : UserControl
	{
		private Label _message = new Label();
		private Button _open = new Button();

		public event EventHandler OpenDocument;

		public UnknownViewerControl()
		{
			_message.Text = "This document can't be previewed.";
			_message.Dock = DockStyle.Top;
			_open.Text = "Open";
			_open.Dock = DockStyle.Top;
			_open.Click += new EventHandler(_open_Click);
			// Top-docked controls dock in reverse order of adding, so the label added last sits
			// above the button.
			Controls.Add(_open);
			Controls.Add(_message);
		}

		/// <summary>
		/// With no handler attached, a click does nothing.
		/// </summary>
		private void _open_Click(object sender, EventArgs e)
		{
			if (OpenDocument != null)
				OpenDocument(this, e);
		}
	}
}
