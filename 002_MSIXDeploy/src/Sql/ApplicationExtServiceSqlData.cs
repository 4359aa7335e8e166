namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application Service.
	/// </summary>
	public class ApplicationExtServiceSqlData
	{
		/// <summary>
		/// Row key of the service entry; Extension and Application link it to its owning rows.
		/// </summary>
		public uint _AppServiceID { get; set; }
		public string Name { get; set; }
		public uint Extension { get; set; }
		public uint Application { get; set; }
	}
}
