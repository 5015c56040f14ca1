// Stand-in for the MinoTia host framework (the MinoTia client's preview controls), which can't be had:
// only what the plug-ins, the example host and the tests use.
using System.Windows.Forms;

namespace MinoTia.DocumentManagement.Controls
{
	/// <summary>
	/// Hands the host the control that shows a document's preview.
	/// </summary>
	public interface IPreviewControl
	{
		Control Control { get; }
	}

	public class PreviewControlBase : IPreviewControl
	{
		private Control _control;

		public PreviewControlBase(Control control, object menu, object toolBar)
		{
			_control = control;
		}

		public Control Control
		{
			get { return _control; }
		}
	}
}
