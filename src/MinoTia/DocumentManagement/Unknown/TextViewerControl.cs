using System.Windows.Forms;

namespace MinoTia.DocumentManagement.Unknown
{
	/// <summary>
	/// Shows the text of a document, read-only.
	/// </summary>
	public class TextViewerControl : TextBox
	{
		/// <summary>
		/// Read-only, multiline text box. Its text is set by the viewer's Preview getter.
		/// </summary>
		public TextViewerControl()
		{
			Multiline = true;
			ReadOnly = true;
			ScrollBars = ScrollBars.Both;
		}
	}
}
