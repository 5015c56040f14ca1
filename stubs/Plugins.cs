// Stand-in for the MinoTia host framework (the MinoTia client's plug-in interfaces), which can't be had:
// only what the plug-ins, the example host and the tests use.
using System;
using System.Drawing;
using MinoTia.DocumentManagement.Controls;
using MinoTia.Mts.Data.Interfaces;

namespace MinoTia.Plugins
{
	public interface IPlugin
	{
		string PluginName { get; }
	}
}

namespace MinoTia.DocumentManagement
{
	public interface IDocumentViewer
	{
		bool AllowNew { get; }
		bool AllowAttach { get; }
		bool CanHandleFile(IFile file);
		bool CanHandleFile(string fileName, byte[] data);
		IFile Clone(IFile file, string newName);
		IFile CreateFile(byte[] data, string name);
		string DisplayName { get; }
		string FilterPattern { get; set; }
		string TemplateFilterPattern { get; }
		IFile GetFile();
		Icon GetIcon(IFile file);
		Icon Icon { get; }
		void Initialize(ITemplate template, IFile file, DMContext data);
		void New();
		void Open();
		IPreviewControl Preview { get; }
		void Print(int copies);
		void ShowPrintPreview();
		event ViewerDiscardedEventHandler ViewerDiscarded;
		IDocumentViewerLite CreateNewDocumentViewerLite();
	}

	public interface IDocumentViewerLite
	{
	}

	public delegate void ViewerDiscardedEventHandler(object sender, ViewerDiscardedEventArgs e);

	public class ViewerDiscardedEventArgs : EventArgs
	{
		private bool _isModified;

		public ViewerDiscardedEventArgs(bool isModified)
		{
			_isModified = isModified;
		}

		public bool IsModified
		{
			get { return _isModified; }
		}
	}

	/// <summary>
	/// The context that documents are created in.
	/// </summary>
	public class DMContext
	{
	}
}
