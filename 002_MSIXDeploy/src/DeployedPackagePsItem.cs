/*
 * Wraps an AppxPackage object from the PowerShell Appx module and gives it display properties
 * parallel to the manager-API item, so DeployedPackageGenericItem can forward to either. The
 * constructor rejects null and copies the framework and resource flags. The other properties
 * derive from those flags, from the settable UNC matches and ILV flag, or straight from the
 * AppxPackage. Removal uses the same Remove-AppXPackage command as the manager item.
 */
using Microsoft.Windows.Appx.PackageManager.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace MSIXDeploy
{
    public class DeployedPackagePsItem
    {
        /// <summary>
        /// Inverts the package's NonRemovable flag; DeployedPackageGenericItem exposes it as
        /// GetRemovable.
        /// </summary>
        public bool Removable
        {
            get
            {
                return !appxPackage.NonRemovable;
            }
        }

        /// <summary>
        /// Non-null after construction unless it is reassigned through the public setter.
        /// </summary>
        public AppxPackage appxPackage { get; set; }

        public UncPackageItem matchedUncPackage { get; set; }
        public UncBundleItem matchedUncBundle { get; set; }

        public bool HideMicrosoftPackages { get; set; } = true;

        public bool? IsFrameworkPackage { get; set; } = false;
        public bool? IsResourcePackage { get; set; } = false;

        public string RelativeJsonPath { get; set; }

        public string InternalAppInstallerPath { get; set; }

        public string InternalAnalysisPath { get; set; }

        /// <summary>
        /// Same code scheme as the manager item: 2 shows as MSIX, and every other value, including
        /// the default 1, shows as APPX.
        /// </summary>
        public uint _AppxOrMsix { get; set; } = 1; // default to APPX

        public string AppxOrMsix
        {
            get
            {
                switch (_AppxOrMsix)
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
        /// Null means ILV use is unknown: UsesIlv then returns an empty string and bUsesIlv returns
        /// false.
        /// </summary>
        public bool? _UsesIlv { get; set; } = null;

        public string UsesIlv
        {
            get
            {
                if (_UsesIlv == true)
                    return "True";
                if (_UsesIlv == false)
                    return "False";
                return "";
            }
        }

        public bool bUsesIlv
        {
            get
            {
                return _UsesIlv.GetValueOrDefault();
            }
        }

        public string FoundMatchingUnc
        {
            get
            {
                if (matchedUncPackage != null || matchedUncBundle != null)
                    return "True";
                return "False";
            }
        }

        public System.Windows.Media.SolidColorBrush FoundMatchingUncBrush
        {
            get
            {
                if (matchedUncPackage != null || matchedUncBundle != null)
                    return System.Windows.Application.Current.Resources["ConditionImportantGood"] as System.Windows.Media.SolidColorBrush;
                return System.Windows.Application.Current.Resources["BasicForeground"] as System.Windows.Media.SolidColorBrush;
            }
        }

        public System.Windows.FontWeight FoundMatchingUncFontWeight
        {
            get
            {
                if (matchedUncPackage != null || matchedUncBundle != null)
                    return System.Windows.FontWeights.UltraBold;
                return System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Lowercase "true" when the package lists at least one dependency, otherwise "false".
        /// </summary>
        public string HasAnyDependencies
        {
            get
            {
                if (appxPackage.Dependencies.Count() > 0)
                    return "true";
                return "false";
            }
        }

        public System.Windows.Visibility GetManifest_IsFrameworkPackage
        {
            get
            {
                if (IsFrameworkPackage == true)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility GetManifest_IsResourcePackage
        {
            get
            {
                if (IsResourcePackage == true)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }


        public bool IsSpecialPackageBoolean
        {
            get
            {
                if (IsFrameworkPackage == true)
                    return true;
                if (IsResourcePackage == true)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Framework is checked first, so a package flagged as both reads "Framework".
        /// </summary>
        public string IsSpecialPackageString
        {
            get
            {
                if (IsFrameworkPackage == true)
                    return "Framework";
                if (IsResourcePackage == true)
                    return "Resource";
                return "Normal";
            }
        }

        /// <summary>
        /// Null is rejected up front because the flags and most getters dereference appxPackage.
        /// </summary>
        public DeployedPackagePsItem(AppxPackage appxpkg)
        {
            this.appxPackage = appxpkg ?? throw new ArgumentNullException("appxpkg");

            IsFrameworkPackage = appxPackage.IsFramework;
            IsResourcePackage = appxPackage.IsResourcePackage;
        }

        /// <summary>
        /// Same quoting rule as the manager item: single quotes in the full name are doubled before
        /// it goes into a single-quoted PowerShell argument. A false result from the helper throws.
        /// </summary>
        public void UnInstallDeployedPackageItem()
        {
            string fullname = appxPackage.PackageFullName;
            if (!MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + fullname.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Remove-AppXPackage did not succeed for " + fullname);
        }
    }
}
