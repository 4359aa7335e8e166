namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds data about a extension to the Package. Specific to the derived application
	/// Such as Host_RuntimeDependency, Host_BasicServices, Host_BasicServices, windows.FileExplorerContextMenus, windows.removableDevice etc.
	/// Some of those are found in: <uap10:InstalledLocationVirtualization Enabled="true"/>
	/// or <uap10:Extensions>
	/// or <InstalledLocationVirtualization Enabled="true"/>
	/// </summary>
	public class PackageExtensionSqlData
	{
		/// <summary>
		/// Unlike the application-level types, this has no Application link, because the extension
		/// belongs to the package as a whole.
		/// </summary>
		public uint PackageExtensionID { get; set; }
		public string Category { get; set; }
		public uint Activation { get; set; }
		public string HostId { get; set; }
		public string Executable { get; set; }
		public string Entrypoint { get; set;}
		public string RuntimeType { get; set;}
		public string StartPage { get; set;}
		/// <summary>
		/// Raw flag bits, kept uncoded as read from the database.
		/// </summary>
		public uint Flags { get; set;}
		public string Parameters { get; set;}
		public string CurrentDirectoryPath { get; set;}
	}
}
