/*
 * Lets users view and edit documents whose format code is "TEXT". Preview decodes the stored bytes
 * into one reused text control. Open writes the bytes to a uniquely named file, registers that
 * path with the shared static Watcher and launches it in the application associated with its
 * extension. When the Watcher reports a change to that path, the file is read back with retries,
 * the bytes are copied into the document if they differ, and ViewerDiscarded is raised. Initialize
 * must run first to supply the document and context.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using DiagnosticsProcess = System.Diagnostics.Process;
using System.Diagnostics;

using MinoTia.Utilities;
using MinoTia.DocumentManagement.Utilities;
using MinoTia.DocumentManagement.Unknown.Properties;
using MinoTia.DocumentManagement.Controls;
using MinoTia.Mts.Data.Interfaces;
using MinoTia.Plugins;
using MinoTia.HL7.ITS;

using FileUtil = MinoTia.Utilities.FileUtil;

namespace MinoTia.DocumentManagement.Unknown
{
	public class TextDocumentViewer : IDocumentViewer, IPlugin
	{
		/// <summary>
		/// Number of open attempts GetData makes; with a 500 ms pause after each failure it waits
		/// about five seconds before giving up.
		/// </summary>
		private const int MAX_RETRIES = 10;
		private const string FORMAT = "TEXT";
		private DMContext _context = null;
		private IFile	_file = null;
		private TextViewerControl	_preview = null;
		private string _filterPattern = "*.txt"; 
		private string _fileName;
		public TextDocumentViewer()
		{
			_preview = new TextViewerControl();
			_preview.Visible = false;
			_preview.Dock = DockStyle.Fill;
		}

		#region Implementation of IDocumentViewer
		public  bool AllowAttach
		{
			get {return true;}
		}
		public  bool AllowNew
		{
			get {return false;}
		}

		public bool CanHandleFile(IFile file)
		{
			// Selection goes only by format code; files made by CreateFile carry this code because
			// PluginName returns FORMAT.
			if (file.FormatCode == FORMAT)
			{
				return true;
			}
			
			return false;
		}
		public  bool CanHandleFile(string fileName,byte[] data)
		{
			// Matching by name or content is never done, so this viewer is chosen only through the
			// IFile overload.
			return false;
		}
		public IFile Clone(IFile file, string newName)
		{
			return CreateFile(file.Data, newName);
		}
        public  IFile CreateFile(byte[] data, string name)
		{
            IFile item = DocumentManagementUtility.CreateFile(_context, name, PluginName, "text/plain", data);
			item.ClassCode = PluginName;
            item.Properties["typeCode"] = new CV("34108-1", "2.16.840.1.113883.6.1", "LOINC", null, "Outpatient Evaluation And Management", null);

            return item;
		}
        public string DisplayName 
		{
			get {return Resources.TextDocumentString;}
		}

		public string FilterPattern
		{
			get { return _filterPattern; }
			set { _filterPattern = value; }
		}
        public string TemplateFilterPattern 
		{
			get {  throw new Exception("The method or operation is not implemented.");}
		}
        public IFile GetFile()
		{
			return _file;
		}
        public Icon GetIcon(IFile file)
		{
			return Resources.TextDocumentIcon;
		}
		public Icon Icon
		{
			get {return Resources.TextDocumentIcon;}
		}
		public void Initialize(ITemplate template, IFile file, DMContext data)
		{
			_file    = file;
			_context = data;
		}
        public void New()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public void Open()
		{
			string ext = FileUtil.GetExtension(_file.Name);  
			// An empty extension, or one listed in DangerousExtensions, stops Open before any file
			// is written or launched.
			if (string.IsNullOrEmpty(ext) || DangerousExtensions.Contains(ext))
			{
				throw new Exception("Bad file extension");
			}
			// The GUID prefix keeps temp names distinct when documents share a name, and the name
			// still ends with the original extension so the shell can pick the associated
			// application.
			string fname = "GUID" + Guid.NewGuid().ToString().Replace("-","_") + "FNAME"  + _file.Name;
			_fileName = DocumentManagementUtility.CreateFile(fname,  _file.Data);
			Watcher.Add(_fileName);
			// Watcher.FileChanged is static, so removing before adding keeps this instance at a
			// single subscription even when Open runs repeatedly.
			Watcher.FileChanged -= new FileChangedEvent(Watcher_FileChanged);
			Watcher.FileChanged += new FileChangedEvent(Watcher_FileChanged);

			DiagnosticsProcess.Start(_fileName);
		}
		public IPreviewControl Preview
		{
			get 
			{ 
				
				string text = "";
				// With no document or no data the control shows an empty string rather than text
				// left from an earlier document.
				if ((_file != null ) && (_file.Data != null))
				{
					text = ConvertUtil.GetString(_file.Data);
				}

				_preview.Text = text;
				return new PreviewControlBase(_preview, null, null);
			}

		}
		public void Print(int copies)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public void ShowPrintPreview()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public bool Sign()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		ViewerDiscardedEventHandler ViewerDiscardedEvent = null;
		public event ViewerDiscardedEventHandler ViewerDiscarded
		{
			add{ ViewerDiscardedEvent  += value; }
			remove{ViewerDiscardedEvent  -= value;}
		}

		public IDocumentViewerLite CreateNewDocumentViewerLite()
		{
			return null;
		}
        public string PluginName
		{
			get {return FORMAT;}
		}

		private void Watcher_FileChanged(string fileName)
		{
			
			System.Diagnostics.Trace.WriteLine("FileChanged: " + fileName);
			try
			{
				// Every viewer hears every Watcher event, so this keeps only this instance's temp
				// copy. Watcher passes back the same string given to Add, so an exact comparison
				// matches.
				if (fileName != _fileName)
					return;

				bool isModified = false;
				// read the data insid ea try loop becaus the timing is a bit tricky
				// this will ensure that we retry a few times with some delay if
				// the document editore is still hanging around 
				byte[] data = this.GetData(); 
				// Unchanged bytes still raise ViewerDiscarded, only with isModified false.
				if (!DocumentManagementUtility.CompareArrays(data, _file.Data))
				{
					_file.Data = data;
					isModified = true;
				}

				OnViewerDiscarded(new ViewerDiscardedEventArgs(isModified));

			}
			catch(Exception e)
			{
				// A failed read, including GetData running out of retries, ends here; it is traced
				// and no ViewerDiscarded event is raised.
				System.Diagnostics.Trace.WriteLine(this.ToString());
				System.Diagnostics.Trace.WriteLine(e.Message);
				while (e.InnerException != null)
				{
					System.Diagnostics.Trace.WriteLine(e.Message);
					e = e.InnerException;
				}
				System.Diagnostics.Trace.WriteLine(e.StackTrace);
				System.Diagnostics.Trace.WriteLine("-------------");
			}
		}

		private byte[] GetData()
		{
			FileStream file = null;
			Exception e = null;
			int retry;
			for (retry = 0; retry < MAX_RETRIES; retry++ )
			{
				try
				{
					// Opening can fail while the editor still holds the file; each failure is kept
					// and retried after a 500 ms sleep.
					file = File.OpenRead(_fileName);
				}
				catch (Exception ex)
				{
					e = ex;
					System.Threading.Thread.Sleep(500);
					continue;
				}
				break;
			}
			// When every attempt failed, the last exception is rethrown to Watcher_FileChanged.
			if (file == null)
				throw e;

			byte[] b = new byte[file.Length];
			file.Read(b, 0, (int)file.Length);
			file.Close();
			return b;
		}
		protected void OnViewerDiscarded(ViewerDiscardedEventArgs e)
		{
			if (ViewerDiscardedEvent != null) 
				ViewerDiscardedEvent(this, e);
		}
		#endregion
	}
}
