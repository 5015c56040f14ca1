/*
 * NUnit tests of the viewer plug-ins: discovery by reflection as the example host does it, the
 * metadata given by CreateFile and Clone, preview contents, icons, and the Open path. Open writes
 * a temp copy whose name matches "GUID*FNAME" followed by the file name, watches that copy and
 * reads edits back into the file. One test counts the handlers on the private static FileChanged
 * event of the internal Watcher type through reflection. The tests write into the temp folder, and
 * only the Open test deletes its copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using MinoTia.DocumentManagement.Viewers;
using MinoTia.HL7.ITS;
using MinoTia.Mts.Data.Interfaces;
using MinoTia.Plugins;

namespace MinoTia.DocumentManagement.Unknown.Tests
{
	[TestFixture]
	public class ViewerTests
	{
		#region Discovery and attaching
		[Test]
		public void HostFindsBothPluginsWithTheirNamesAndIcons()
		{
			List<string> found = new List<string>();
			// Sorting makes the check independent of export order; exactly these two plug-ins must
			// be found.
			foreach (Type type in typeof(TextDocumentViewer).Assembly.GetExportedTypes())
			{
				if (typeof(IPlugin).IsAssignableFrom(type))
				{
					IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
					IDocumentViewer viewer = (IDocumentViewer)plugin;
					Assert.AreEqual(new Size(32, 32), viewer.Icon.Size);
					found.Add(plugin.PluginName + " " + viewer.DisplayName + " " + viewer.FilterPattern);
				}
			}
			found.Sort();
			Assert.AreEqual(new string[] { "TEXT Text *.txt", "Unknown Unknown *.*" }, found.ToArray());
		}

		[Test]
		public void TextViewerAttachesTextFilesAndHandlesOnlyThem()
		{
			TextDocumentViewer viewer = new TextDocumentViewer();
			// The clone takes the new name but keeps the format, MIME type, class code and the
			// typeCode property set by CreateFile.
			IFile file = viewer.Clone(viewer.CreateFile(new byte[] { 65 }, "a.txt"), "b.txt");
			Assert.AreEqual(new string[] { "b.txt", "TEXT", "text/plain", "TEXT" }, new string[] { file.Name, file.FormatCode, file.MimeType, file.ClassCode });
			CV typeCode = (CV)file.Properties["typeCode"];
			Assert.AreEqual("34108-1 LOINC", typeCode.Code + " " + typeCode.CodeSystemName);
			Assert.IsTrue(viewer.CanHandleFile(file));

			UnknownDocumentViewer unknown = new UnknownDocumentViewer();
			IFile other = unknown.CreateFile(new byte[] { 65 }, "c.txt");
			// A .txt name is not enough: the Unknown viewer's file has format UNKNOWN, and the
			// Text viewer rejects it, while the Unknown viewer accepts the Text viewer's file.
			Assert.IsFalse(viewer.CanHandleFile(other));
			Assert.IsTrue(unknown.CanHandleFile(file));
		}

		[Test]
		public void UnknownViewerSetsMimeTypeByExtension()
		{
			UnknownDocumentViewer viewer = new UnknownDocumentViewer();
			// The MIME type follows the extension with case ignored ("PDF" gives application/pdf),
			// and Clone sets it again from the new name.
			IFile pdf = viewer.CreateFile(new byte[] { 1 }, "Scan.PDF");
			Assert.AreEqual(new string[] { "UNKNOWN", "application/pdf", "CORRESPONDENCE" }, new string[] { pdf.FormatCode, pdf.MimeType, pdf.ClassCode });
			Assert.AreEqual("text/xml", viewer.Clone(pdf, "note.xml").MimeType);
			Assert.AreEqual("application/docx", viewer.CreateFile(new byte[] { 1 }, "letter.docx").MimeType);
		}
		#endregion

		#region Preview and icons
		[Test]
		public void TextPreviewShowsTheDocumentsText()
		{
			TextDocumentViewer viewer = new TextDocumentViewer();
			viewer.Initialize(null, viewer.CreateFile(Encoding.UTF8.GetBytes("line one\r\nline two"), "a.txt"), new DMContext());
			Assert.AreEqual("line one\r\nline two", viewer.Preview.Control.Text);
		}

		[Test]
		public void UnknownPreviewButtonOpensTheDocument()
		{
			UnknownDocumentViewer viewer = new UnknownDocumentViewer();
			// "scan" has no extension, so the preview button's Open is refused.
			viewer.Initialize(null, viewer.CreateFile(new byte[] { 1 }, "scan"), new DMContext());
			Control control = viewer.Preview.Control;
			// Button.PerformClick clicks only when the button can be selected, which needs it
			// visible.
			control.Visible = true;
			Button button = null;
			foreach (Control child in control.Controls)
			{
				if (child is Button)
					button = (Button)child;
			}
			// The exception comes straight out of PerformClick, through the control's OpenDocument
			// event into Open.
			Exception e = Assert.Throws<Exception>(delegate { button.PerformClick(); });
			Assert.AreEqual("Bad file extension", e.Message);
		}

		[Test]
		public void IconsComeFromTheResourcesAndTheSystem()
		{
			TextDocumentViewer text = new TextDocumentViewer();
			Assert.AreEqual(new Size(32, 32), text.GetIcon(text.CreateFile(new byte[] { 1 }, "a.txt")).Size);
			UnknownDocumentViewer unknown = new UnknownDocumentViewer();
			Bitmap own = unknown.Icon.ToBitmap();
			Bitmap associated = unknown.GetIcon(unknown.CreateFile(new byte[] { 1 }, "scan.pdf")).ToBitmap();
			// The centre pixel of the plug-in's own icon must differ from the system's icon for
			// .pdf, so the test depends on the machine having a .pdf association.
			Assert.AreNotEqual(own.GetPixel(16, 16), associated.GetPixel(16, 16));
		}
		#endregion

		#region Open
		[Test]
		public void EditsToTheOpenedCopyComeBackToTheFile()
		{
			// A fresh name keeps copies left by other runs out of the "GUID*FNAME" search.
			string name = Guid.NewGuid().ToString("N") + ".txt";
			TextDocumentViewer viewer = new TextDocumentViewer();
			IFile file = viewer.CreateFile(Encoding.UTF8.GetBytes("before"), name);
			viewer.Initialize(null, file, new DMContext());
			bool modified = false;
			int discarded = 0;
			viewer.ViewerDiscarded += delegate(object sender, ViewerDiscardedEventArgs e) { discarded++; modified |= e.IsModified; };
			try
			{
				viewer.Open();
			}
			catch (Win32Exception)
			{
				// Mono 6.8 can't launch the document's application (see README.md).
			}
			string[] copies = Directory.GetFiles(Path.GetTempPath(), "GUID*FNAME" + name);
			Assert.AreEqual(1, copies.Length);
			byte[] edited = Encoding.UTF8.GetBytes("after the edit");
			File.WriteAllBytes(copies[0], edited);
			// The test polls for at most 50 × 100 ms = 5 s for the watcher to report the edit.
			for (int i = 0; i < 50 && !modified; i++)
				Thread.Sleep(100);
			Assert.IsTrue(modified);
			Assert.AreEqual(edited, file.Data);
			// Reading the copy back is no change of it: the events stop.
			Thread.Sleep(500);
			// The count taken after 500 ms must stay the same through one more second.
			int settled = discarded;
			Thread.Sleep(1000);
			Assert.AreEqual(settled, discarded);
			// Opening again, as Print and ShowPrintPreview also do, adds no second handler to the Watcher.
			UnknownDocumentViewer unknown = new UnknownDocumentViewer();
			unknown.Initialize(null, file, new DMContext());
			int handlers = WatcherHandlers();
			foreach (TestDelegate open in new TestDelegate[] { viewer.Open, unknown.Open, delegate { unknown.Print(1); }, unknown.ShowPrintPreview })
			{
				try
				{
					open();
				}
				catch (Win32Exception)
				{
				}
			}
			// The copies are deleted before the final assert, so a failure there still leaves no
			// files behind.
			foreach (string copy in Directory.GetFiles(Path.GetTempPath(), "GUID*FNAME" + name))
				File.Delete(copy);
			// The +1 is the Unknown viewer's handler, added by its first call; the Text viewer's
			// repeated Open and Unknown's later calls add none.
			Assert.AreEqual(handlers + 1, WatcherHandlers());
		}

		/// <summary>
		/// The event's backing field holds its delegate. This helper is called only after an Open
		/// has subscribed, so the field is not null here.
		/// </summary>
		private static int WatcherHandlers()
		{
			FieldInfo field = typeof(TextDocumentViewer).Assembly.GetType("MinoTia.DocumentManagement.Unknown.Watcher").GetField("FileChanged", BindingFlags.NonPublic | BindingFlags.Static);
			Delegate handlers = (Delegate)field.GetValue(null);
			return handlers.GetInvocationList().Length;
		}

		[Test]
		public void OpenRefusesMissingAndDangerousExtensions()
		{
			// The names cover a missing extension, an uppercase dangerous one and a script. Each
			// must be refused before any temp copy is written.
			foreach (string name in new string[] { "notes", "Setup.EXE", "run.vbs" })
			{
				TextDocumentViewer viewer = new TextDocumentViewer();
				viewer.Initialize(null, viewer.CreateFile(new byte[] { 1 }, name), new DMContext());
				Exception e = Assert.Throws<Exception>(viewer.Open);
				Assert.AreEqual("Bad file extension", e.Message);
				Assert.AreEqual(0, Directory.GetFiles(Path.GetTempPath(), "GUID*FNAME" + name).Length);
			}
		}
		#endregion
	}
}
