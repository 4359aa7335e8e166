namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application Execution Alias.
	/// </summary>
	public class ApplicationExtAppExecutionAliasSqlData
	{
		/// <summary>
		/// Row key of the alias entry; Extension and Application hold the keys of its owning rows.
		/// </summary>
		public uint _AppExecutionAliasID { get; set; }
		public string Alias { get; set; }
		public uint Extension { get; set; }
		public uint Application { get; set; }
		public uint Flags { get; set; }
	}
}
