/*
 * Holds one application extension row, keyed to its application through Application. It also
 * carries a WPF panel and optional file-type and protocol detail objects so the UI can bind to one
 * object.
 */
using System.Windows;
using System.Windows.Controls;

namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application Extension.
	/// </summary>
	public class ApplicationExtensionSqlData
	{
		public uint _ApplicationExtensionID { get; set; }
		public uint Application { get; set; }   // Foreign-Key

		public string Category { get; set; }
		public uint Activation { get; set; }

		public string HostId { get; set; }
		public string Executable { get; set; }
		public string Entrypoint { get; set; }
		public string RuntimeType { get; set; }
		public string StartPage { get; set; }
		public string ResourceGroup { get; set; }

		public uint Flags { get; set; }
		public uint Subsystem { get; set; }
		public string Parameters { get; set; }
		public string CurrentDirectoryPath { get; set; }

		/// <summary>
		/// A WPF element stored with the row data, so instances must be created and used on the UI
		/// thread.
		/// </summary>
		public StackPanel ExtensionDetail { get; set;}
		public ApplicationExtFileTypeAssociationSqlData FTA_Details { get; set;}
		public ApplicationExtProtocolSqlData Protocol_Details { get; set;}

	}
}
