namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application Extensions Protocols
	/// </summary>
	public class ApplicationExtProtocolSqlData
	{
		/// <summary>
		/// Row key; Extension and Application link the protocol to its owning rows.
		/// </summary>
		public uint _ProtocolID { get; set; }
		public string ProtocolName { get; set; }
		public uint ReturnResults { get; set; }
		public uint Extension { get; set; }
		public uint Application { get; set; }
		public string ProgID { get; set; }
	}
}
