namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Hold data about Application File Type Association.
	/// </summary>
	public class ApplicationExtFileTypeAssociationSqlData
	{
		/// <summary>
		/// Row key; Extension and Application link the association to its owning rows.
		/// </summary>
		public uint _FileTypeAssociationID { get; set; }
		public string FileType { get; set; }
		public string ContentType { get; set; }
		public uint Extension { get; set; }
		public uint Application { get; set; }
		public string ProgID { get; set; }
	}
}
