/*
 * Wraps one installed AppxPackage for display in a WPF list, pairing it with optional SQL data and
 * a matched UNC package or bundle, and exposing string, brush and font-weight properties for
 * binding. The three FoundMatchingUnc properties share one test, a match in either
 * matchedUncPackage or matchedUncBundle, so they change together. UnInstallInstalledPackageItem
 * removes the wrapped package by its full name through a PowerShell command.
 */
using Microsoft.Windows.Appx.PackageManager.Commands;
using MSIXDeploy.Sql;
using System;
using System.Windows;
using System.Windows.Media;

namespace MSIXDeploy
{
    public class InstalledPackageItem
    {
        public AppxPackage appxPackage { get; set; }
        public PackageSqlData packageSqlData { get; set; }
        public UncPackageItem matchedUncPackage { get; set; }
        public UncBundleItem matchedUncBundle { get; set; }
        public bool HideMicrosoftPackages { get; set; } = true;
        /// <summary>
        /// Inverse of the wrapped package's NonRemovable flag.
        /// </summary>
        public bool Removable
        {
            get
            {
                return !this.appxPackage.NonRemovable;
            }
        }
        /// <summary>
        /// Numeric kind code: 2 shows as MSIX, while 1 (the default) and any other value show as
        /// APPX.
        /// </summary>
        public uint _AppxOrMsix { get; set; } = 1;
        public string AppxOrMsix
        {
            get
            {
                switch (this._AppxOrMsix)
                {
                    case 1:
                        return "APPX";
                    case 2:
                        return "MSIX";
                    default:
                        return "APPX";
                }
            }
        }
        /// <summary>
        /// Tri-state flag: null means unknown, and UsesIlv renders it as an empty string rather
        /// than True or False.
        /// </summary>
        public bool? _UsesIlv { get; set; }
        public string UsesIlv
        {
            get
            {
                if (this._UsesIlv == true)
                {
                    return "True";
                }
                else if (this._UsesIlv == false)
                {
                    return "False";
                }
                else
                {
                    return "";
                }
            }
        }
        public string RelativeJsonPath { get; set; }
        public string InternalAppInstallerPath { get; set; }
        public string FoundMatchingUnc
        {
            get
            {
                if (matchedUncPackage != null || matchedUncBundle != null)
                {
                    return ("True");
                }
                else
                {
                    return ("False");
                }
            }
        }
        public SolidColorBrush FoundMatchingUncBrush
        {
            get
            {
                if (this.matchedUncPackage != null || matchedUncBundle != null)
                {
                    return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                }
                else
                {
                    return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
                }
            }
        }
        public FontWeight FoundMatchingUncFontWeight
        {
            get
            {
                if (this.matchedUncPackage != null || matchedUncBundle != null)
                {
                    return (FontWeights.UltraBold);
                }
                else
                {
                    return (FontWeights.Normal);
                }
            }
        }

        public InstalledPackageItem(AppxPackage appxpkg)
        {
            this.appxPackage = appxpkg;
        }

        public void UnInstallInstalledPackageItem()
        {
            // The name is wrapped in single quotes for PowerShell, where a literal quote is
            // written twice, so a name containing ' stays one argument. A null name becomes ''.
            // The command is run with the process's current directory.
            string packageFullName = this.appxPackage.PackageFullName;
            MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + (packageFullName ?? "").Replace("'", "''") + "'", Environment.CurrentDirectory);
        }
    }
}
