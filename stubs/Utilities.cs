// Stand-in for the MinoTia host framework (the MinoTia client's utilities), which can't be had:
// only what the plug-ins, the example host and the tests use.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using MinoTia.DocumentManagement;
using MinoTia.Mts.Data.Interfaces;

namespace MinoTia.DocumentManagement.Utilities
{
	public static class DocumentManagementUtility
	{
		public static IFile CreateFile(DMContext context, string name, string formatCode, string mimeType, byte[] data)
		{
			return new DocumentFile(name, formatCode, mimeType, data);
		}

		/// <summary>
		/// Writes the data to a file of that name in the temp folder and returns its full path.
		/// </summary>
		public static string CreateFile(string fileName, byte[] data)
		{
			string path = Path.Combine(Path.GetTempPath(), fileName);
			File.WriteAllBytes(path, data);
			return path;
		}

		public static bool CompareArrays(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The extensions that must never be handed to the shell: executables and scripts.
	/// </summary>
	public static class DangerousExtensions
	{
		private static readonly string[] _extensions = new string[] {
			"exe", "com", "bat", "cmd", "pif", "scr", "vbs", "vbe", "js", "jse", "wsf", "wsh",
			"msi", "msp", "cpl", "hta", "lnk", "reg", "ps1", "jar", "sh" };

		public static bool Contains(string extension)
		{
			return Array.IndexOf(_extensions, extension.ToLower()) >= 0;
		}
	}
}

namespace MinoTia.Utilities
{
	public static class FileUtil
	{
		/// <summary>
		/// The extension without its dot, "" where there is none.
		/// </summary>
		public static string GetExtension(string fileName)
		{
			return Path.GetExtension(fileName).TrimStart('.');
		}
	}

	public static class ConvertUtil
	{
		/// <summary>
		/// The text of the bytes, honouring a byte-order mark (UTF-8 without one).
		/// </summary>
		public static string GetString(byte[] data)
		{
			using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
			{
				return reader.ReadToEnd();
			}
		}
	}

	public static class Win32
	{
		/// <summary>
		/// Stands in for the shell's icon lookup: the icon associated with an empty temp file of that extension.
		/// </summary>
		public static Icon GetIconFromExtension(string extension)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "." + extension);
			File.Create(path).Close();
			try
			{
				return Icon.ExtractAssociatedIcon(path);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
