namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds List of Property Names from the Package
	/// for Example:  HasAdaptiveCardExtension (0), HasBackgroundTask (1), HasFileTypeHandler (0),HasRemovableStorage (8)
	/// </summary>
	public class PackagePropertySqlData
	{
		/// <summary>
		/// Row key; only the property name is kept, not its value.
		/// </summary>
		public uint PackagePropertyID { get; set; }
		public string PropertyName { get; set; }
	}
}
