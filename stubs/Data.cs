// Stand-in for the MinoTia host framework (the MinoTia client's file model and HL7 types), which can't be had:
// only what the plug-ins, the example host and the tests use.
using System.Collections.Generic;

namespace MinoTia.Mts.Data.Interfaces
{
	public interface IFile
	{
		string Name { get; }
		byte[] Data { get; set; }
		string FormatCode { get; }
		string MimeType { get; }
		string ClassCode { get; set; }
		IDictionary<string, object> Properties { get; }
	}

	public interface ITemplate
	{
	}

	public class DocumentFile : IFile
	{
		private string _name;
		private byte[] _data;
		private string _formatCode;
		private string _mimeType;
		private string _classCode;
		private IDictionary<string, object> _properties = new Dictionary<string, object>();

		public DocumentFile(string name, string formatCode, string mimeType, byte[] data)
		{
			_name = name;
			_formatCode = formatCode;
			_mimeType = mimeType;
			_data = data;
		}

		#region Implementation of IFile
		public string Name
		{
			get { return _name; }
		}
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}
		public string FormatCode
		{
			get { return _formatCode; }
		}
		public string MimeType
		{
			get { return _mimeType; }
		}
		public string ClassCode
		{
			get { return _classCode; }
			set { _classCode = value; }
		}
		public IDictionary<string, object> Properties
		{
			get { return _properties; }
		}
		#endregion
	}
}

namespace MinoTia.HL7.ITS
{
	/// <summary>
	/// HL7 coded value.
	/// </summary>
	public class CV
	{
		public readonly string Code;
		public readonly string CodeSystem;
		public readonly string CodeSystemName;
		public readonly string CodeSystemVersion;
		public readonly string DisplayName;
		public readonly string OriginalText;

		public CV(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName, string originalText)
		{
			Code = code;
			CodeSystem = codeSystem;
			CodeSystemName = codeSystemName;
			CodeSystemVersion = codeSystemVersion;
			DisplayName = displayName;
			OriginalText = originalText;
		}
	}
}
