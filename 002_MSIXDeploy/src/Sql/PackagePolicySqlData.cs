namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds Policy data about the Package
	/// For Example:  Perhaps either the CreateOneDriveFolder (U0_int64:7) or CreateSkyDriveFolder (U0_int64:7) is the entry
	/// </summary>
	public class PackagePolicySqlData
	{
		/// <summary>
		/// Each policy holds either a text or a numeric value, so one of ValueString and
		/// ValueNumber may be unused.
		/// </summary>
		public uint _PackagePolicyID { get; set; }
		public string Name { get; set; }
		public string ValueString { get; set; }
		public uint ValueNumber { get; set; }
	}
}
