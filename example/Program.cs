/*
 * Loads the viewer plug-ins from the MinoTia.DocumentManagement.Unknown assembly and lets them
 * attach and preview the file named by the first argument. Main creates an instance of each
 * exported IPlugin type and uses it as an IDocumentViewer. The first viewer whose filter pattern
 * matches the file name creates the file. The first viewer that accepts that file is then shown in
 * a form with an Open button. The static fields carry that file and viewer from Main to Show and
 * to the event handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MinoTia.Mts.Data.Interfaces;
using MinoTia.Plugins;

namespace MinoTia.DocumentManagement.Example
{
	/// <summary>
	/// Example host: does the MinoTia client's part for the viewer plug-ins.
	/// </summary>
	public class Program
	{
		private static IFile _file;
		private static IDocumentViewer _viewer;

		[STAThread]
		public static void Main(string[] args)
		{
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			List<IDocumentViewer> viewers = new List<IDocumentViewer>();
			foreach (Type type in Assembly.Load("MinoTia.DocumentManagement.Unknown").GetExportedTypes())
			{
				if (typeof(IPlugin).IsAssignableFrom(type))
				{
					// Specific filters are inserted at index 0 and "*.*" is appended. Text (*.txt)
					// and Unknown (*.*) therefore give [Text, Unknown] in either load order, and
					// several specific viewers end up in reverse load order.
					IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
					IDocumentViewer viewer = (IDocumentViewer)plugin;
					Console.WriteLine("Plug-in {0}: {1} ({2})", plugin.PluginName, viewer.DisplayName, viewer.FilterPattern);
					// The catch-all goes last.
					viewers.Insert(viewer.FilterPattern == "*.*" ? viewers.Count : 0, viewer);
				}
			}

			// args[0] must be given. Only the bare name is used for matching and naming, while the
			// whole file is read from the full path.
			string name = Path.GetFileName(args[0]);
			DMContext context = new DMContext();
			foreach (IDocumentViewer viewer in viewers)
			{
				// "*.txt".TrimStart('*') gives ".txt", so "Notes.TXT" matches because case is
				// ignored, while "*.*" matches any name.
				if (viewer.FilterPattern == "*.*" || name.EndsWith(viewer.FilterPattern.TrimStart('*'), StringComparison.OrdinalIgnoreCase))
				{
					// The viewer gets only the context here; Show initializes the chosen viewer
					// again, this time with the file.
					viewer.Initialize(null, null, context);
					_file = viewer.CreateFile(File.ReadAllBytes(args[0]), name);
					break;
				}
			}
			Console.WriteLine("Attached {0}: format {1}, {2}", _file.Name, _file.FormatCode, _file.MimeType);

			// This second pass chooses by CanHandleFile on the created file, not by name, so the
			// viewer shown need not be the one that created the file.
			foreach (IDocumentViewer viewer in viewers)
			{
				if (viewer.CanHandleFile(_file))
				{
					_viewer = viewer;
					Show(context);
					break;
				}
			}
		}

		/// <summary>
		/// Application.Run blocks until the form is closed, so Main returns only after that.
		/// </summary>
		private static void Show(DMContext context)
		{
			_viewer.Initialize(null, _file, context);
			_viewer.ViewerDiscarded += new ViewerDiscardedEventHandler(viewer_ViewerDiscarded);
			Form form = new Form();
			form.Text = _viewer.DisplayName;
			form.Icon = _viewer.GetIcon(_file);
			Control preview = _viewer.Preview.Control;
			preview.Visible = true;
			form.Controls.Add(preview);
			Button open = new Button();
			open.Text = "Open";
			open.Dock = DockStyle.Bottom;
			open.Click += new EventHandler(open_Click);
			form.Controls.Add(open);
			Application.Run(form);
		}

		/// <summary>
		/// Errors from Open, such as a refused extension, are printed here, so they never reach
		/// Application_ThreadException.
		/// </summary>
		private static void open_Click(object sender, EventArgs e)
		{
			try
			{
				_viewer.Open();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Open failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Main attaches this handler before any form exists, so exceptions left unhandled in UI
		/// event handlers are printed here instead of raising the default error dialog.
		/// </summary>
		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Console.WriteLine("Error: " + e.Exception.Message);
		}

		/// <summary>
		/// _file.Data shows the length after any edits that the viewer has written back into the
		/// file.
		/// </summary>
		private static void viewer_ViewerDiscarded(object sender, ViewerDiscardedEventArgs e)
		{
			Console.WriteLine("ViewerDiscarded: modified {0}, {1} bytes", e.IsModified, _file.Data.Length);
		}
	}
}
