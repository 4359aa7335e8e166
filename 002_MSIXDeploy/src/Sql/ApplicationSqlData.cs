/*
 * Holds one application entry read for a package; _ApplicationID is its key, and PackageSqlData
 * keeps these in ApplicationSqlList.
 */
namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application.
	/// </summary>
	public class ApplicationSqlData
	{
		public uint _ApplicationID { get; set; }
		public string PackageRelativeApplicationId { get; set; }
		public uint ApplicationType { get; set; }
		public uint Subsystem { get; set; }
		public uint AppListEntry { get; set; }
		public string VisualGroup { get; set; }
		public string Executable { get; set; }
		public string Entrypoint { get; set; }
		public string CurrentDirectoryPath { get; set; }
		public string Parameters { get; set; }
	}
}
