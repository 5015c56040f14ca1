using System;
using System.IO;
using System.Collections;
using DiagnosticsProcess = System.Diagnostics.Process;

namespace MinoTia.DocumentManagement.Unknown
{
    /**********************************
	 *	WARNING: FileChangedEvents are NOT GUARANTEED 
	 & Issue: Lost events: FileSystemWatcher can skip events if the rate of events is high. 
	 & This is caused by a race condition between two rapid file system events.
	**********************************/
    delegate void FileChangedEvent(string fileName);

    /// <summary>
    /// There is a bug in the runtime that does not allow watching a single file with
    /// more than one watcher.  This class solves that by holding a list of file
    /// names being watched and then raising and event that the viewers hook to
    /// </summary>

    class Watcher
	{
		//**! presently the watcher does nto storea reference to the document so _watchedDocuments 
		//** will increase sizes over time
		static Hashtable _watchedDocuments = new Hashtable();
		/// <summary>
		/// One watcher covers the whole temp folder, where every viewer's copy is written. It is
		/// shared by all viewers.
		/// </summary>
		static System.IO.FileSystemWatcher _watcher = new System.IO.FileSystemWatcher();
		
		/// <summary>
		/// Every subscribed viewer gets every watched change and must check the name itself.
		/// </summary>
		internal static event FileChangedEvent FileChanged;
		static Watcher()
		{
		// Any setup failure is swallowed, and the watcher then raises no events.
		try 
			{
				_watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
				_watcher.Path = System.IO.Path.GetTempPath();

				_watcher.NotifyFilter = NotifyFilters.FileName 
					| NotifyFilters.DirectoryName 
					| NotifyFilters.Attributes 
					| NotifyFilters.Size 
					| NotifyFilters.LastWrite 
					| NotifyFilters.CreationTime;

				_watcher.EnableRaisingEvents = true;
			}
			catch
			{
			}
	
		}
		/// <summary>
		/// A name already present is ignored. The viewers never call Remove, so entries stay for
		/// the life of the process.
		/// </summary>
		public static void Add(string fileName)
		{
			try 
			{
				if (!_watchedDocuments.Contains(fileName)) 
				{
					lock(_watchedDocuments.SyncRoot) 
					{
						_watchedDocuments.Add(fileName,fileName);
					}
				}
			}
			catch
			{
			}
		}
		public static void Remove(string fileName)
		{
			try 
			{
				if (_watchedDocuments.Contains(fileName)) 
				{
					lock(_watchedDocuments.SyncRoot) 
					{
						_watchedDocuments.Remove(fileName);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only Changed events are relayed. The name match ignores case, and handlers run while the
		/// lock is held. One save can raise several events, each one relayed.
		/// </summary>
		private static void _watcher_Changed(object sender,System.IO.FileSystemEventArgs e)
		{
			try 
			{
				if (e.ChangeType != (WatcherChangeTypes.Changed))
					return;

				lock(_watchedDocuments.SyncRoot) 
				{
					foreach(DictionaryEntry d in _watchedDocuments) 
					{
						if (e.FullPath.ToUpper() == ((string)d.Value).ToUpper()) 
						{
							if (FileChanged != null) 
							{
								FileChanged((string)d.Value);
							}
						}
					}
				}
			}
			catch(Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				System.Diagnostics.Trace.WriteLine(ex.Source);
				System.Diagnostics.Trace.WriteLine(ex.StackTrace);

			}
		}
	}
}
