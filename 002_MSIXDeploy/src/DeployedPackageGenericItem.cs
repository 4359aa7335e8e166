/*
 * Presents one installed package to the views through a single set of properties, whether it was
 * read through the Windows package manager API (pmItem) or through the PowerShell Appx module
 * (psItem). Each constructor fills one of the two wrapped items. Most getters read pmItem first,
 * fall back to psItem, and otherwise return a fixed default. Setters write to whichever items are
 * present. Brushes and font weights come from the wrapped items or from named application
 * resources, so Application.Current must exist when they are read. Removal is passed through to
 * the wrapped item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Windows.ApplicationModel;

namespace MSIXDeploy
{
    public class DeployedPackageGenericItem
    {
        /// <summary>
        /// Set by the constructor that takes a DeployedPackageManagerItem. When non-null it answers
        /// first in the getters below, except the IsSpecialPackage brush and font weight.
        /// </summary>
        public DeployedPackageManagerItem pmItem { get; set; }
        /// <summary>
        /// Set by the other constructor. Most getters consult it only when pmItem is null.
        /// </summary>
        public DeployedPackagePsItem psItem { get; set; }

        /// <summary>
        /// The getter prefers pmItem. The setter writes the same value into every wrapped item that
        /// is present, so later reads agree whichever item answers.
        /// </summary>
        public UncPackageItem matchedUncPackage 
        {
            get 
            {
                if (pmItem != null)
                    return pmItem.matchedUncPackage;
                if(psItem != null)
                    return psItem.matchedUncPackage;
                return null;
            }
            set
            {
                if (pmItem != null)
                    pmItem.matchedUncPackage = value;
                if (psItem != null)
                    psItem.matchedUncPackage = value;
            }
        }

        /// <summary>
        /// Same read and write pattern as matchedUncPackage. A match here also makes the wrapped
        /// item's FoundMatchingUnc, brush and font weight report a match.
        /// </summary>
        public UncBundleItem matchedUncBundle
        {
            get
            {
                if (pmItem != null)
                    return pmItem.matchedUncBundle;
                if (psItem != null)
                    return psItem.matchedUncBundle;
                return null;
            }
            set
            {
                if (pmItem != null)
                    pmItem.matchedUncBundle = value;
                if (psItem != null)
                    psItem.matchedUncBundle = value;
            }
        }

        public bool HideMicrosoftPackages
        {
            get
            {
                if (pmItem != null)
                    return pmItem.HideMicrosoftPackages;
                if (psItem != null)
                    return psItem.HideMicrosoftPackages;
                // With no wrapped item this reports true, which is also the starting value in both
                // wrapped types.
                return true;
            }

            set
            {
                if (pmItem != null)
                    pmItem.HideMicrosoftPackages = value;
                if (psItem != null)
                    psItem.HideMicrosoftPackages = value;
            }
        }


        /// <summary>
        /// On the manager item this path also drives GetPsfIlv: a non-null value yields a Psf
        /// label.
        /// </summary>
        public string RelativeJsonPath 
        {
            get
            {
                if (pmItem != null)
                    return pmItem.RelativeJsonPath;
                if (psItem != null)
                    return psItem.RelativeJsonPath;
                return null;
            }

            set
            {
                if (pmItem != null)
                    pmItem.RelativeJsonPath = value;
                if (psItem != null)
                    psItem.RelativeJsonPath = value;
            }
        }

        public string InternalAppInstallerPath
        {
            get
            {
                if (pmItem != null)
                    return pmItem.InternalAppInstallerPath;
                if (psItem != null)
                    return psItem.InternalAppInstallerPath;
                return null;
            }

            set
            {
                if (pmItem != null)
                    pmItem.InternalAppInstallerPath = value;
                if (psItem != null)
                    psItem.InternalAppInstallerPath = value;
            }
        }

        public string InternalAnalysisPath
        {
            get
            {
                if (pmItem != null)
                    return pmItem.InternalAnalysisPath;
                if(psItem != null)
                    return psItem.InternalAnalysisPath;
                return null;
            }

            set
            {
                if (pmItem != null)
                    pmItem.InternalAnalysisPath = value;
                if (psItem != null)
                    psItem.InternalAnalysisPath = value;    
            }
        }

        /// <summary>
        /// The manager item answers from a name it copied in its constructor; the PowerShell item
        /// answers straight from appxPackage. There is no setter, so the name cannot be changed
        /// through this wrapper.
        /// </summary>
        public string Name
        {
            get
            {
                if (pmItem != null)
                    return pmItem.Name;
                if (psItem != null)
                    return psItem.appxPackage.Name;
                return null;
            }
        }

        public SolidColorBrush FoundMatchingUncBrush
        {
            get
            {
                if (pmItem != null)
                    return pmItem.FoundMatchingUncBrush;
                if (psItem != null)
                    return psItem.FoundMatchingUncBrush;
                // Used when neither item is present. It yields the BasicForeground resource, or
                // null if that resource is not a SolidColorBrush, since 'as' returns null rather
                // than throwing.
                return System.Windows.Application.Current.Resources["BasicForeground"] as System.Windows.Media.SolidColorBrush;
            }
        }

        public System.Windows.FontWeight FoundMatchingUncFontWeight
        {
            get
            {
                if (pmItem != null)
                    return pmItem.FoundMatchingUncFontWeight;
                if (psItem != null)
                    return psItem.FoundMatchingUncFontWeight;
                return System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Lowercase "true" or "false" text, with "false" when nothing is wrapped.
        /// </summary>
        public string HasAnyDependencies
        {
            get
            {
                if (pmItem != null)
                    return pmItem.HasAnyDependencies;
                if (psItem != null)
                    return psItem.HasAnyDependencies;
                return "false";
            }
        }

        /// <summary>
        /// Computed from this wrapper's IsFrameworkPackage, where a null flag already reads as
        /// false, so an unknown flag collapses the element.
        /// </summary>
        public System.Windows.Visibility GetManifest_IsFrameworkPackage
        {
            get
            {
                if(IsFrameworkPackage == true)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility GetManifest_IsResourcePackage
        {
            get
            {
                if(IsResourcePackage == true)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }

        public string IsSpecialPackageString
        {
            get
            {
                if (pmItem != null)
                    return pmItem.IsSpecialPackageString;
                if (psItem != null)
                    return psItem.IsSpecialPackageString;
                return null;
            }
        }

        /// <summary>
        /// Unlike the other getters, psItem is checked after pmItem and overwrites bSpecial, so the
        /// PowerShell item decides if both are set. Framework or resource packages get the
        /// ConditionImportantDifferent brush; all others get BasicForeground.
        /// </summary>
        public SolidColorBrush IsSpecialPackageBrush
        {
            get
            {
                bool bSpecial = false;
                if(pmItem != null)
                    bSpecial = pmItem.IsSpecialPackageBoolean;
                if (psItem != null)
                    bSpecial = psItem.IsSpecialPackageBoolean;

                if (bSpecial == true)
                    return System.Windows.Application.Current.Resources["ConditionImportantDifferent"] as System.Windows.Media.SolidColorBrush;

                return System.Windows.Application.Current.Resources["BasicForeground"] as System.Windows.Media.SolidColorBrush;
            }
        }

        /// <summary>
        /// Uses the same ordering as the brush above. Special packages are drawn ExtraBlack and the
        /// rest Normal.
        /// </summary>
        public System.Windows.FontWeight IsSpecialPackageFontWeight
        {
            get
            {
                bool bSpecial = false;
                if (pmItem != null)
                    bSpecial = pmItem.IsSpecialPackageBoolean;
                if (psItem != null)
                    bSpecial = psItem.IsSpecialPackageBoolean;

                if (bSpecial == true)
                    return System.Windows.FontWeights.ExtraBlack;

                return System.Windows.FontWeights.Normal;
            }
        }


        /// <summary>
        /// Leaves psItem null, so every getter answers from the manager item.
        /// </summary>
        public DeployedPackageGenericItem(DeployedPackageManagerItem item)
        {
            this.pmItem = item;
        }

        public DeployedPackageGenericItem(DeployedPackagePsItem item)
        {
            this.psItem = item;
        }

        public string PackageFamilyName
        {
            get
            {
                if (pmItem != null)
                    return pmItem.package.Id.FamilyName;
                if(psItem != null)
                    return psItem.appxPackage.PackageFamilyName;
                return null;
            }
        }

        public string PackageFullName
        {
            get
            {
                if(pmItem != null)
                    return pmItem.package.Id.FullName;
                if(psItem != null)
                    return psItem.appxPackage.PackageFullName;
                return null;
            }
        }

        /// <summary>
        /// The manager item builds a dotted four-part string from the version fields; the
        /// PowerShell item's Version value is returned as it is.
        /// </summary>
        public string GetVersion
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetVersionString;
                if(psItem != null)
                    return psItem.appxPackage.Version;
                return null;
            }
        }

        public string Publisher
        {
            get
            {
                if (pmItem != null)
                    return pmItem.package.Id.Publisher;
                if (psItem != null)
                    return psItem.appxPackage.Publisher;
                return null;
            }
        }

        public string GetArchitecture
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetArchitecture;
                // The PowerShell item uses the architecture enum's ToString. The manager item maps
                // values through its own switch, with "Unknown" for unlisted values.
                if (psItem != null)
                    return psItem.appxPackage.Architecture.ToString();
                return null;
            }
        }

        /// <summary>
        /// Only the manager item supplies a signature kind. A PowerShell item and the empty case
        /// both give null.
        /// </summary>
        public string GetSignatureKind
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetSignatureKind;
                if (psItem != null)
                {
                    return null;
                }
                return null;
            }
        }

        public string InstallLocation
        {
            get
            {
                if (pmItem != null)
                    return pmItem.package.InstalledLocation.Path;
                if (psItem != null)
                    return psItem.appxPackage.InstallLocation;
                return null;
            }
        }

        /// <summary>
        /// Comes only from the manager item. Callers get null for a PowerShell item and must check
        /// before enumerating.
        /// </summary>
        public IReadOnlyList<Package> Dependencies
        {
            get
            {
                if (pmItem != null)
                    return pmItem.package.Dependencies;
                return null;
            }
        }

        /// <summary>
        /// Builds a new list of dependency full names on every read. The list is empty, never null,
        /// for a PowerShell item or a package without dependencies.
        /// </summary>
        public List<string> GetDependencyNames
        {
            get
            {
                List<string> dependNames = new List<string>();
                if (pmItem != null)
                {
                    foreach (Package item in pmItem.package.Dependencies)
                    {
                        dependNames.Add(item.Id.FullName);
                    }
                }
                return dependNames;
            }
        }

        /// <summary>
        /// The manager item gives comma-joined status words or "OK"; the PowerShell item gives its
        /// status value's ToString.
        /// </summary>
        public string GetStatus
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetStatus;
                if (psItem != null)
                    return psItem.appxPackage.Status.ToString();
                return null;
            }
        }

        /// <summary>
        /// The manager item reports a constant true; the PowerShell item reports the negation of
        /// its NonRemovable flag.
        /// </summary>
        public bool GetRemovable
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetRemovable;
                if (psItem != null)
                    return psItem.Removable;
                return false;
            }
        }

        public string GetAppxOrMsix
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetAppxOrMsix;
                if (psItem != null)
                    return psItem.AppxOrMsix;
                return null;
            }
        }

        /// <summary>
        /// GetValueOrDefault turns an unknown (null) flag into false;
        /// GetManifest_IsFrameworkPackage reads this result.
        /// </summary>
        public bool IsFrameworkPackage
        {
            get
            {
                if (pmItem != null)
                    return pmItem.IsFrameworkPackage.GetValueOrDefault();
                if (psItem != null)
                    return psItem.IsFrameworkPackage.GetValueOrDefault();
                return false;
            }
        }

        public bool IsResourcePackage
        {
            get
            {
                if (pmItem != null)
                    return pmItem.IsResourcePackage.GetValueOrDefault();
                if (psItem != null)
                    return psItem.IsResourcePackage.GetValueOrDefault();
                return false;
            }
        }


        public string UsesIlv
        {
            get
            {
                if (pmItem != null)
                    return pmItem.UsesIlv;
                if (psItem != null)
                    return psItem.UsesIlv;
                return null;
            }
        }

        public bool bUsesIlv
        {
            get
            {
                if (pmItem != null)
                    return pmItem.bUsesIlv;
                if (psItem != null)
                    return psItem.bUsesIlv;
                return false;
            }
        }

        /// <summary>
        /// The two sources answer differently here. The manager item gives "Psf", "Psf+Ilv", "ILV"
        /// or null, based on RelativeJsonPath and the ILV flag. The PowerShell item gives its
        /// UsesIlv text: "True", "False" or empty.
        /// </summary>
        public string GetPsfIlv
        {
            get
            {
                if (pmItem != null)
                    return pmItem.GetPsfIlv;
                if (psItem != null)
                    return psItem.UsesIlv;
                return null;
            }
        }

        /// <summary>
        /// The wrapped items answer "True" or "False"; with neither present the fallback is
        /// lowercase "false".
        /// </summary>
        public string FoundMatchingUnc
        {
            get
            {
                if (pmItem != null)
                    return pmItem.FoundMatchingUnc;
                if (psItem != null)
                    return psItem.FoundMatchingUnc;
                return "false";
            }
        }
        

        /// <summary>
        /// Uninstalls through each wrapped item that is present, in turn. An
        /// InvalidOperationException from the first one ends the call before the second runs.
        /// </summary>
        public void UnInstallDeployedPackageItem()
        {
            if (pmItem != null)
                pmItem.UnInstallDeployedPackageItem();
            if (psItem != null)
                psItem.UnInstallDeployedPackageItem();
        }
    }
}
