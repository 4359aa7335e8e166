using System;

namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds data about one SharedPackageContainer Package.  
	/// There can be many packages in a container
	/// </summary>
	public class SpcPackageSqlData
	{
		public int _SharedPackageContainerPackageFamilyID { get; set; }
		/// <summary>
		/// Key of the owning SpcSqlData row.
		/// </summary>
		public int SharedPackageContainer { get; set; }
		public string PackageFamilyName { get; set; }
		/// <summary>
		/// Position of the family within its container.
		/// </summary>
		public int Index { get; set; }
	}
}
