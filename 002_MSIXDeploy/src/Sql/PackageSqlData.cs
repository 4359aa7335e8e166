/*
 * Gathers one package's state-repository fields together with lists of its properties, policies,
 * extensions, applications and application extensions. The raw numeric fields are kept as read,
 * and paired Get properties turn them into display text: known codes gain a label, flag fields
 * become hexadecimal, and OS versions are unpacked from a 64-bit value. Every child list starts
 * empty, so a reader can add rows without creating the list first.
 */
using System.Collections.Generic;

namespace MSIXDeploy.Sql
{
	/// <summary>
	/// Holds the sqlite database entries read from the Package tables
	/// of the state repository StateRepository-Machine.srd
	/// </summary>
	public class PackageSqlData
	{
		/// <summary>
		/// Set by the code that fills this object; the getters below do not check it and format
		/// whatever values are present.
		/// </summary>
		public bool DataValid { get; set; }
		public string PackageFullName { get; set; }
		public uint PackageID { get; set; }
		public uint Package_IsInbox { get; set; }
		public uint Package_PackageFamily { get; set; }
		public uint Package_Architecture { get; set; }
		public uint Package_PackageType { get; set; }
		public uint Package_Flags { get; set; }
		public uint Package_Flags2 { get; set; }
		public uint Package_Capabilities { get; set; }
		public uint Package_SignatureOrigin { get; set; }
		public uint Package_PackageOrigin { get; set; }
		public uint Package_Enterprise { get; set; }
		public ulong Package_OSMinVersion { get; set; }
		public ulong Package_OSMaxVersionTested { get; set; }
		public uint Package_SourceBundle { get; set; }
		public uint PackageIdenityID {  get; set; }
		public string PackageSource { get; set; }


		/// <summary>
		/// Only 0, 9 and 11 get a name; any other code is shown as its plain decimal number, e.g. 5
		/// becomes "5".
		/// </summary>
		public string GetPackage_Architecture
		{
			get
			{
				return Package_Architecture switch
				{
					0 => "x86",
					9 => "X64",
					11 => "Neutral",
					_ => Package_Architecture.ToString(),
				};
			}
		}
		/// <summary>
		/// Only 1 and 4 get a label in parentheses; 2, 8 and any other value show just the number.
		/// </summary>
		public string GetPackage_PackageType
		{
			get
			{
				return Package_PackageType switch
				{
					1 => "1 (Package)",
					2 => "2",
					4 => "4 (DPI)",
					8 => "8",
					_ => Package_PackageType.ToString(),
				};
			}
		}
		/// <summary>
		/// Uppercase hexadecimal with no zero padding, e.g. 255 becomes "0xFF" and 0 becomes "0x0".
		/// The same format is used for Flags2, Capabilities and Enterprise.
		/// </summary>
		public string GetPackage_Flags
		{
			get
			{
				return "0x" + Package_Flags.ToString("X");
			}
		}
		public string GetPackage_Flags2
		{
			get
			{
				return "0x" + Package_Flags2.ToString("X");
			}
		}
		public string GetPackage_Capabilities
		{
			get
			{
				return "0x" + Package_Capabilities.ToString("X");
			}
		}
		/// <summary>
		/// The label is added to the hex text, e.g. 2 gives "0x2 (Microsoft)"; unlisted values show
		/// only "0x" plus the hex digits.
		/// </summary>
		public string GetPackage_SignatureOrigin
		{
			get
			{
				return Package_SignatureOrigin switch
				{
					1 => "0x" + Package_SignatureOrigin.ToString("X") + " (SelfSigned)",
					2 => "0x" + Package_SignatureOrigin.ToString("X") + " (Microsoft)",
					_ => "0x" + Package_SignatureOrigin.ToString("X"),
				};
			}
		}
		/// <summary>
		/// Same format as the signature origin: 3 and 5 get a label, any other value is bare hex.
		/// </summary>
		public string GetPackage_PackageOrigin
		{
			get
			{
				return Package_PackageOrigin switch
				{
					3 => "0x" + Package_PackageOrigin.ToString("X") + " (Store)",
					5 => "0x" + Package_PackageOrigin.ToString("X") + " (Side Loaded)",
					_ => "0x" + Package_PackageOrigin.ToString("X"),
				};
			}
		}
		public string GetPackage_Enterprise
		{
			get
			{
				return "0x" + Package_Enterprise.ToString("X");
			}
		}
		public string GetPackage_MinOSVersion
		{
			get
			{
				return ConvertToOSVersion(Package_OSMinVersion);
			}
		}
		public string GetPackage_MaxOSVersionTested
		{
			get
			{
				return ConvertToOSVersion(Package_OSMaxVersionTested);
			}
		}
		private string ConvertToOSVersion(ulong version)
		{
			uint major = (uint)((version & 0xFFFF000000000000L) >> 48);
			uint minor = (uint)((version & 0x0000FFFF00000000L) >> 32);
			uint build = (uint)((version & 0x00000000FFFF0000L) >> 16);
			uint revision = (uint)((version & 0x000000000000FFFFL));

			return major.ToString() + "." + minor.ToString() + "." + build.ToString() + "." + revision.ToString();
		}


		/// <summary>
		/// Each list starts empty rather than null, so a package with no rows of a kind still gives
		/// an empty list to enumerate.
		/// </summary>
		public List<PackagePropertySqlData> PackageSqlPropertyList { get; set; } = new List<PackagePropertySqlData>();
		public List<PackagePolicySqlData> PackagePolicySqlList { get; set; } = new List<PackagePolicySqlData>();
		public List<PackageExtensionSqlData> PackageExtensionSqlList { get; set; } = new List<PackageExtensionSqlData>();
		public List<ApplicationSqlData> ApplicationSqlList { get; set; } = new List<ApplicationSqlData>();
		public List<ApplicationExtensionSqlData> ApplicationExtensionSqlList { get; set; } = new List<ApplicationExtensionSqlData>();
		public List<ApplicationExtAppExecutionAliasSqlData> ApplicationExtAppExecutionAliasSqlList { get; set; } = new List<ApplicationExtAppExecutionAliasSqlData>();
		public List<ApplicationExtFileTypeAssociationSqlData> ApplicationExtFileTypeAssociationSqlList { get; set; } = new List<ApplicationExtFileTypeAssociationSqlData>();
		public List<ApplicationExtProtocolSqlData> ApplicationExtProtocolSqlList { get; set; } = new List<ApplicationExtProtocolSqlData>();
		public List<ApplicationExtServiceSqlData> ApplicationExtServiceSqlList { get; set; } = new List<ApplicationExtServiceSqlData>();

		public bool TreeViewItemsBuilt { get; set; } = true;
	}
}
