/*
 * Holds one shared package container and the package-family entries that belong to it.
 */
using System.Collections.Generic;

namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds data about one SharedPackageContainer.
	/// </summary>
	public class SpcSqlData
	{
		public int _SharedPackageContainerID { get; set; }
		public string Id { get; set; }
		public string Name { get; set; }
		public int User { get; set; }
		/// <summary>
		/// Starts empty, so a container with no member packages has an empty list, not null.
		/// </summary>
		public List<SpcPackageSqlData> SpcPackageSqlDataList { get; set; } = new List<SpcPackageSqlData>();
	}
}
