/*
 * Wraps one installed AppxPackage for display and adds the data the app matches to it: its
 * state-repository rows, any matching UNC package or bundle, and several paths. Most members are
 * read-only properties that turn that state into strings, brushes and font weights for data
 * binding. The only action is uninstalling, which builds a PowerShell command and hands it to
 * MainWindow.
 */
using Microsoft.Windows.Appx.PackageManager.Commands;
using MSIXDeploy.Sql;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MSIXDeploy
{
	/// <summary>
	/// Hold additional info about each DeployedPackageItem
	/// </summary>
	public class DeployedPackageItem
	{
		public AppxPackage appxPackage { get; set; }
		public PackageSqlData packageSqlData { get; set;}
		public UncPackageItem matchedUncPackage { get; set; }
		public UncBundleItem matchedUncBundle { get; set; }
		public bool HideMicrosoftPackages { get; set; } = true;
		public string RelativeJsonPath { get; set; }
		public string InternalAppInstallerPath { get; set; }
		public string InternalAnalysisPath { get; set; }
		/// <summary>
		/// False only when the package reports NonRemovable. It reads appxPackage directly, so it
		/// throws if the constructor was given null.
		/// </summary>
		public bool Removable
		{
			get
			{
				if (appxPackage.NonRemovable)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// Any value other than 2, including 0 or an unset value, is shown as "APPX" by AppxOrMsix.
		/// </summary>
		public uint _AppxOrMsix { get; set; } = 1; // 1 = APPX; 2 = MSIX
		public string AppxOrMsix
		{
			get
			{
				if (_AppxOrMsix == 1)
					return "APPX";
				else if (_AppxOrMsix == 2)
					return "MSIX";
				else
					return "APPX";
			}
		}

		/// <summary>
		/// Three-state flag: null means not yet known, and UsesIlv then shows an empty string
		/// rather than "False".
		/// </summary>
		public bool? _UsesIlv { get; set; } = null;
		public string UsesIlv
		{
			get
			{
				if (_UsesIlv == true)
					return "True";
				else if (_UsesIlv == false)
					return "False";
				else if (_UsesIlv == null)
					return "";
				return "";
			}
		}
		/// <summary>
		/// A match on either the package or the bundle counts, so this text, the brush and the font
		/// weight below all change together.
		/// </summary>
		public string FoundMatchingUnc
		{
			get
			{
				if (matchedUncPackage != null || matchedUncBundle is not null)
					return "True";
				else
					return "False";
			}
		}
		/// <summary>
		/// Looks up application resources by key; the "as" cast yields null if a key holds
		/// something other than a SolidColorBrush.
		/// </summary>
		public SolidColorBrush FoundMatchingUncBrush
		{
			get
			{
				if (matchedUncPackage != null || matchedUncBundle is not null)
					return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
				else
					return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
			}
		}
		public FontWeight FoundMatchingUncFontWeight
		{
			get
			{
				if (matchedUncPackage != null || matchedUncBundle is not null)
					return FontWeights.UltraBold;
				else
					return FontWeights.Normal;
			}
		}

		/// <summary>
		/// Returns lowercase "true" or "false", unlike the capitalised strings of the other flags,
		/// so bindings comparing text must match the case.
		/// </summary>
		public string HasAnyDependencies
		{
			get
			{
				if (appxPackage.Dependencies.Count() > 0)
					return "true";
				else
					return "false"; 
			}
		}

		public DeployedPackageItem(AppxPackage appxpkg)
		{
			appxPackage = appxpkg;
		}

		/// <summary>
		/// Uninstall this Deployed Package
		/// </summary>
		public void UnInstallDeployedPackageItem()
		{
			// Doubling each single quote keeps the name intact inside the PowerShell single-quoted
			// literal, e.g. a'b becomes 'a''b'. A null name becomes an empty string.
			string packageFullName = (appxPackage.PackageFullName ?? "").Replace("'", "''");
			string command = "Remove-AppXPackage -Package '" + packageFullName + "'";
			MainWindow.PsHelperOutsideContainer(command, Environment.CurrentDirectory);
		}
	}
}
