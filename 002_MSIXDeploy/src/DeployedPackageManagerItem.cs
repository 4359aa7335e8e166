/*
 * Wraps a Windows.ApplicationModel.Package obtained from the package manager API and turns its
 * fields into display strings, brushes and font weights for the views. The constructor copies the
 * name and the framework and resource flags out of the package once. Architecture, version,
 * signature, status and dependencies are read from the package on each access. The UNC matches,
 * paths, ILV flag and APPX/MSIX code are plain settable properties with no link to the package.
 * Removal runs a Remove-AppXPackage command through MainWindow's PowerShell helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace MSIXDeploy
{
    public class DeployedPackageManagerItem
    {
        /// <summary>
        /// Must be non-null: the constructor and most getters dereference it without a check.
        /// </summary>
        public Package package { get; set; }

        public UncPackageItem matchedUncPackage { get; set; }
        public UncBundleItem matchedUncBundle { get; set; }

        public bool HideMicrosoftPackages { get; set; } = true;

        public string Name { get; set; }
        public string RelativeJsonPath { get; set; }

        public string InternalAppInstallerPath { get; set; }

        public string InternalAnalysisPath { get; set; }

        /// <summary>
        /// Nullable so a flag can be unknown. The initial false is replaced by the package's own
        /// value in the constructor.
        /// </summary>
        public bool? IsFrameworkPackage { get; set; } = false;
        public bool? IsResourcePackage { get; set; } = false;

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
        /// Framework is tested first, so a package flagged as both framework and resource reads
        /// "Framework".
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
        /// Maps the processor architecture to a fixed label. Any value not listed reads "Unknown".
        /// </summary>
        public string GetArchitecture
        {
            get
            {
                switch(package.Id.Architecture)
                {
                    case global::Windows.System.ProcessorArchitecture.X86:
                        return "X86";
                    case global::Windows.System.ProcessorArchitecture.Arm:
                        return "Arm";
                    case global::Windows.System.ProcessorArchitecture.X64:
                        return "X64";
                    case global::Windows.System.ProcessorArchitecture.Neutral:
                        return "Neutral";
                    case global::Windows.System.ProcessorArchitecture.Arm64:
                        return "Arm64";
                    case global::Windows.System.ProcessorArchitecture.X86OnArm64:
                        return "X86OnArm64";
                    default:
                        return "Unknown";
                }
            }
        }

        public string GetVersionString
        {
            get
            {
                return ""
                    + package.Id.Version.Major.ToString()
                    + "." + package.Id.Version.Minor.ToString()+
                    "." + package.Id.Version.Build.ToString()+
                    "." + package.Id.Version.Revision.ToString();
                
            }
        }


        /// <summary>
        /// Unlisted signature kinds read "Unknown".
        /// </summary>
        public string GetSignatureKind
        {
            get
            {
                switch(package.SignatureKind)
                {
                    case global::Windows.ApplicationModel.PackageSignatureKind.None:
                        return "None";
                    case global::Windows.ApplicationModel.PackageSignatureKind.Developer:
                        return "Developer";
                    case global::Windows.ApplicationModel.PackageSignatureKind.Enterprise:
                        return "Enterprise";
                    case global::Windows.ApplicationModel.PackageSignatureKind.Store:
                        return "Store";
                    case global::Windows.ApplicationModel.PackageSignatureKind.System:
                        return "System";
                    default :
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Numeric kind code read by GetAppxOrMsix. 2 shows as MSIX, and every other value, 0 and
        /// the default 1 included, shows as APPX.
        /// </summary>
        public uint _AppxOrMsix { get; set; } = 1; // default to APPX

        /// <summary>
        /// Tri-state flag. Null means not determined: UsesIlv then shows an empty string and
        /// bUsesIlv reads false.
        /// </summary>
        public bool? _UsesIlv { get; set; } = null;

        /// <summary>
        /// A non-null RelativeJsonPath marks the package as Psf, with "+Ilv" added when ILV is
        /// used. Without a path the label is "ILV" if ILV is used, otherwise null. For example, a
        /// set path with _UsesIlv null gives "Psf".
        /// </summary>
        public string GetPsfIlv
        {
            get
            {
                if (RelativeJsonPath != null)
                {
                    if (bUsesIlv == true)
                        return "Psf+Ilv";
                    else
                        return "Psf";
                }
                else
                {
                    if(bUsesIlv == true)
                        return "ILV";
                }
                return null;
            }
        }

        /// <summary>
        /// Adds one comma-terminated word for each status flag that is set, then drops the final
        /// comma; with no flag set it returns "OK". For example, Disabled and Tampered give
        /// "Disabled,Tampered". DataOffline and PackageOffline both add the word Offline.
        /// </summary>
        public string GetStatus
        {
            get
            {
                string status = "";
                if (package.Status.DataOffline)
                    status += "Offline,";
                if(package.Status.DependencyIssue)
                    status += "Dependency,";
                if(package.Status.Disabled)
                    status += "Disabled,";
                if(package.Status.IsPartiallyStaged)
                    status += "PartiallyStaged,";
                if(package.Status.LicenseIssue)
                    status += "LicenseIssue,";
                if(package.Status.Modified)
                    status += "Modified,";
                if(package.Status.NeedsRemediation)
                    status += "NeedsRemediation,";
                if(package.Status.NotAvailable)
                    status += "NotAvailable,";
                if(package.Status.PackageOffline)
                    status += "Offline,";
                if(package.Status.Servicing)
                    status += "Servicing,";
                if(package.Status.Tampered)
                    status += "Tampered,";
                
                if(status.Length == 0)
                    status = "OK";
                else
                    status = status.Substring(0, status.Length -1);
                return status;
            }
        }

        /// <summary>
        /// Constant true for every package read this way.
        /// </summary>
        public bool GetRemovable
        {
            get
            {
                return true;
            }
        }


        public string GetAppxOrMsix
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

        /// <summary>
        /// A match on either the package or the bundle counts. The text is capitalised "True" or
        /// "False".
        /// </summary>
        public string FoundMatchingUnc
        {
            get
            {
                if(matchedUncPackage != null || matchedUncBundle != null)
                    return "True";
                return "False";
            }
        }

        /// <summary>
        /// Gives the ConditionImportantGood resource brush when either match is set, otherwise
        /// BasicForeground. The same condition selects UltraBold in the font weight below.
        /// </summary>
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
        /// Count() enumerates the package's Dependencies; any non-empty list gives lowercase
        /// "true".
        /// </summary>
        public string HasAnyDependencies
        {
            get
            {
                if (package.Dependencies.Count() > 0)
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



        /// <summary>
        /// Copies the name and both flags once. Assigning a different package later through the
        /// setter does not refresh Name, IsFrameworkPackage or IsResourcePackage.
        /// </summary>
        public DeployedPackageManagerItem(Package pmPackage)
        {
            this.package = pmPackage;
            this.Name = package.Id.Name;

            IsFrameworkPackage = package.IsFramework;
            IsResourcePackage = package.IsResourcePackage;
        }

        /// <summary>
        /// Doubles every single quote so the full name stays inside the PowerShell single-quoted
        /// literal; for example, a'b becomes 'a''b'. Environment.CurrentDirectory is passed to the
        /// helper, and a false result becomes an InvalidOperationException naming the package.
        /// </summary>
        public void UnInstallDeployedPackageItem()
        {
            string fullname = package.Id.FullName;
            if (!MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + fullname.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Remove-AppXPackage did not succeed for " + fullname);
        }

    }
}
