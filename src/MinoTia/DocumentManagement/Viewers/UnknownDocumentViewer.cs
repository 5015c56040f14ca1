/*
 * Acts as a catch-all viewer that accepts any file and never creates new documents. Its preview is
 * a lazily built control whose OpenDocument event calls Open, as Print and ShowPrintPreview do.
 * Open copies the document bytes to a uniquely named file, registers it with the static Watcher
 * and launches it with the associated application. A later change report for that path reads the
 * file back with retries, stores differing bytes into the document and raises ViewerDiscarded.
 * CreateFile derives a MIME type from the name's extension, and Initialize must run first to
 * supply the document and context.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MinoTia.DocumentManagement.Unknown;
using MinoTia.DocumentManagement.Unknown.Properties;
using MinoTia.DocumentManagement.Controls;
using MinoTia.DocumentManagement.Utilities;
using MinoTia.Utilities;
using MinoTia.Mts.Data.Interfaces;
using MinoTia.Plugins;
using MinoTia.HL7.ITS;

using FileUtil=MinoTia.Utilities.FileUtil;


namespace MinoTia.DocumentManagement.Viewers
{
    public class UnknownDocumentViewer : IDocumentViewer, IPlugin
	{
        public UnknownDocumentViewer()
		{
			// Intentionally left blank.
		}
        private string _filterPattern = "*.*"; 
        private const int MAX_RETRIES = 10;
        private IFile _document = null;
        private string _fileName = null;
        private UnknownViewerControl _viewer = null;
        private DMContext _context = null;

        #region Implementation of IDocumentViewer
        public bool AllowNew
        {
            get
            {
                // cannot create new documents of this type.
                return false;
            }
        }
        public bool AllowAttach
		{
			get {return true;}
		}
		/// <summary>
		/// Both overloads accept every file, whatever its format, name or content.
		/// </summary>
		public bool CanHandleFile(IFile file)
        {
            return true;
        }
        public bool CanHandleFile(string fileName, byte[] data)
        {
            return true;
        }
        public IFile Clone(IFile file, string newName)
        {
            return CreateFile(file.Data, newName);
        }
        public string DisplayName
        {
            get { return "Unknown"; }
        }

        public string FilterPattern
        {
            get { return _filterPattern; }
            set { _filterPattern = value; }
        }
        public string TemplateFilterPattern
        {
            get
            {
                return "";
            }
        }
        public IFile GetFile()
        {
            return _document;
        }
        public Icon Icon
        {
            get { return Resources.Unknown_32_32b; }
        }
        public void Initialize(ITemplate template, IFile document, DMContext data)
        {
            _document = document;
            _context = data;
        }
        /// <summary>
        /// not implemented
        /// </summary>
        public void New()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public void Open()
		{
			string ext = FileUtil.GetExtension(_document.Name);  
            // Empty extensions and those in DangerousExtensions are rejected before anything is
            // written to disk or launched.
            if (string.IsNullOrEmpty(ext) || DangerousExtensions.Contains(ext))
            {
				throw new Exception("Bad file extension");
            }
            string fname = "GUID" + Guid.NewGuid().ToString().Replace("-","_") +"FNAME"  +_document.Name;
			_fileName = DocumentManagementUtility.CreateFile(fname,  _document.Data);

			Watcher.Add(_fileName);
			// The event is static and shared by all viewers, so unsubscribing first leaves this
			// instance with exactly one handler after repeated Open calls.
			Watcher.FileChanged -= new FileChangedEvent(Watcher_FileChanged);
			Watcher.FileChanged += new FileChangedEvent(Watcher_FileChanged);

		
			System.Diagnostics.Process.Start(_fileName);

        }
        public IPreviewControl Preview
        {
            get
            {
				// GetForm builds the control once and reuses it; each access only wraps it in a
				// new PreviewControlBase.
				return new PreviewControlBase(this.GetForm, null, null);
            }
        }
        /// <summary>
        /// Printing is handed to the external application: both this method and ShowPrintPreview
        /// just call Open, and copies is not used.
        /// </summary>
        public void Print(int copies)
        {
            // Just show the doc in an external app.
			Open();
        }
        public void ShowPrintPreview()
        {
            // Just show the doc in an external app.
			Open();
        }
        public event ViewerDiscardedEventHandler ViewerDiscarded;

		public IDocumentViewerLite CreateNewDocumentViewerLite()
		{
			return null;
		}
        public string PluginName
        {
            get { return "Unknown"; }
        }
		#endregion
		private void Watcher_FileChanged(string fileName)
		{
			System.Diagnostics.Trace.WriteLine("FileChanged: " + fileName);
			try
			{
				// Events for other viewers' temp files arrive here too and are ignored.
				if (fileName != _fileName)
					return;
				
				bool isModified = false;
				byte[] data = this.GetData(); 
				// Unchanged bytes still raise ViewerDiscarded, with isModified false.
				if (!DocumentManagementUtility.CompareArrays(data, _document.Data))
				{
					_document.Data = data;
					isModified = true;
				}

				OnViewerDiscarded(new ViewerDiscardedEventArgs(isModified));

			}
			catch(Exception e)
			{
				// A failed read is traced as the messages down the inner-exception chain plus the
				// innermost stack trace, and no ViewerDiscarded is raised.
				System.Diagnostics.Trace.WriteLine(ToString());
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
			// Up to ten attempts 500 ms apart, about five seconds in all; if none opens the file,
			// the last exception is rethrown.
			for (retry = 0; retry < MAX_RETRIES; retry++ )
			{
				try
				{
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
			if (file == null)
				throw e;

			byte[] b = new byte[file.Length];
			file.Read(b, 0, (int)file.Length);
			file.Close();
			return b;
		}
		protected void OnViewerDiscarded(ViewerDiscardedEventArgs e)
		{
			if (ViewerDiscarded != null) 
				ViewerDiscarded(this, e);
		}
		private Control GetForm
		{
			get
			{
				// Created on first access only; hooking OpenDocument here lets the preview control
				// request that the document be opened externally.
				if (_viewer == null)
				{
					_viewer = new UnknownViewerControl();
					_viewer.Visible = false;
					_viewer.OpenDocument += new System.EventHandler(_viewer_OpenDocument);
					_viewer.Dock = DockStyle.Fill;
				}
				return _viewer;
			}
		}

		private void _viewer_OpenDocument(object sender, System.EventArgs e)
		{
			this.Open();
		}

		public IFile CreateFile(byte[] data, string name)
        {
            // Path.GetExtension keeps the dot, so "Scan.PDF" gives ".PDF", then "PDF", which
            // GetMimeType maps to "application/pdf"; a name without an extension gives "".
            IFile item = DocumentManagementUtility.CreateFile(_context, name, "UNKNOWN", GetMimeType(Path.GetExtension(name).Replace(".", "")), data);
            // Every file created here gets format "UNKNOWN" and class "CORRESPONDENCE", whatever
            // its actual type.
            item.ClassCode = "CORRESPONDENCE";
            item.Properties["typeCode"] = new CV("34108-1", "2.16.840.1.113883.6.1", "LOINC", null, "Outpatient Evaluation And Management", null);

            return item;
        }
        public Icon GetIcon(IFile file)
        {
            string ext = FileUtil.GetExtension(file.Name);
            // A missing extension is passed as "" so the icon lookup still runs; when it returns
            // null the generic Unknown icon is used.
            if (string.IsNullOrEmpty(ext))
                ext="";
            Icon icoReturnValue = Win32.GetIconFromExtension(ext);
            if (icoReturnValue == null)
                return Icon;

            return icoReturnValue;
        }

        public bool Sign()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        private string GetMimeType(string extension)
        {
            // Lowercasing makes the match case-insensitive. Anything outside the three known cases
            // becomes "application/" plus the extension, e.g. "docx" gives "application/docx" and
            // "" gives "application/".
            extension = extension.ToLower();
            switch (extension)
            {
                case "pdf":
                    return "application/pdf";
                case "txt":
                    return "text/plain";
                case "xml":
                    return "text/xml";
                default:
                    return "application/" + extension;
            }
		}
	}
}
