/*
 * Describes one MSIX or APPX bundle file found under a base folder, for display in bundle
 * installer lists. The constructor does all the reading. It opens the file as a zip archive,
 * counts its entries, sums their uncompressed sizes and hands any bundle manifest entry to
 * ScanManifestFromZip. That method fills the identity fields and BundlePackageItemList. Deployment
 * state comes from MatchingDeployedPackageItem, which is assigned from outside, and the brush and
 * font-weight getters turn it into display styling. InstallUncBundleItem and
 * UnInstallUncBundleItem run PowerShell through MainWindow.PsHelperOutsideContainer and throw when
 * that call reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace MSIXDeploy
{
    public class UncBundleItem
    {

        public string BundleRelativePath { get; set; }
        public string BundleFilePath { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }

        private ulong _CompressSize;
        public ulong CompressedSize
        {
            get
            {
                return _CompressSize;
            }
            set
            {
                _CompressSize = value;
            }
        }
        private ulong _UncompressedSize;
        public ulong UnCompressedSize
        {
            get
            {
                return _UncompressedSize;
            }
            set
            {
                _UncompressedSize = value;
            }
        }

        public string Manifest_Name { get; set; }
        public string Manifest_Publisher { get; set; }
        public string Manifest_Version { get; set; }
        public DeployedPackageGenericItem MatchingDeployedPackageItem { get; set; }
        public bool IsMSIXBundle { get; set; }
        /// <summary>
        /// Set by the constructor to the number of entries in the archive, counting every entry and
        /// not just packages, so the -1 default is replaced once construction succeeds.
        /// </summary>
        public int IngredientCount { get; set; } = -1;


        /// <summary>
        /// The string getters show raw byte counts in decimal, with no units or scaling.
        /// </summary>
        public string GetCompressedSize
        {
            get
            {
                return CompressedSize.ToString();
            }
        }
        public string GetUnCompressedSize
        {
            get
            {
                return UnCompressedSize.ToString();
            }
        }

        //used for bundle installer lists currently only unc share source page
        public bool IsDeployed
        {
            get
            {
                if(MatchingDeployedPackageItem != null)
                {
                    return true;
                }
                return false;
            }
        }

        public string GetIsDeployed
        {
            get
            {
                return IsDeployed.ToString();
            }
        }

        /// <summary>
        /// Resources are looked up by key in the running WPF application, and the "as" cast yields
        /// null if a key is missing or holds something other than a SolidColorBrush.
        /// </summary>
        public SolidColorBrush GetIsDeployedBrush
        {
            get
            {
                if (IsDeployed == true)
                {
                    return System.Windows.Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                }
                return System.Windows.Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }
        public FontWeight GetIsDeployedFontWeight
        {
            get
            {
                if (IsDeployed == true)
                {
                    return FontWeights.UltraBold;
                }
                return FontWeights.Normal;
            }
        }


        public string GetIsMsixBundle
        {
            get
            {
                return IsMSIXBundle.ToString();
            }
        }
        /// <summary>
        /// Returns the bad-condition brush when the file was not recognised as MSIX and the
        /// good-condition brush otherwise.
        /// </summary>
        public SolidColorBrush GetIsNotMsixBrush
        {
            get
            {
                if (this.IsMSIXBundle == false)
                {
                    return System.Windows.Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                }
                return System.Windows.Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
            }
        }

        /// <summary>
        /// Filled only by ScanManifestFromZip, with one item per Package element in the manifest,
        /// and stays empty if no manifest entry is found.
        /// </summary>
        public List<BundlePackageItem> BundlePackageItemList { get; set; } = new List<BundlePackageItem>();

        /// <summary>
        /// The file must be a readable zip archive, because a failure in ZipFile.Open propagates
        /// and no object is created. Basefolder must be a prefix of file.FullName that is no longer
        /// than it.
        /// </summary>
        public UncBundleItem(FileInfo file, string basefolder)
        {
            BundleFilePath = file.FullName;

            // For example, basefolder "\\h\s" has length 5, so file "\\h\s\a.msixbundle" gives
            // "[UncBase]\a.msixbundle".
            BundleRelativePath = "[UncBase]" + file.FullName.Substring(basefolder.Length);

            LastWriteTimeUtc = file.LastWriteTimeUtc;

            // The check ignores case, and IsMSIXBundle can also become true later from a .msix
            // package name in the manifest. Nothing sets it back to false.
            if (this.BundleFilePath.ToLower().EndsWith(".msixbundle") == true)
            {
                this.IsMSIXBundle = true;
            }

            // CompressedSize is the on-disk file length, and UnCompressedSize is the sum of entry
            // lengths, so entries of 100 and 250 bytes give 350.
            this.CompressedSize = (ulong) file.Length;

            using (ZipArchive zipArchive = ZipFile.Open(this.BundleFilePath, ZipArchiveMode.Read))
            {
                ulong uncompressedTotal = 0;
                IngredientCount = zipArchive.Entries.Count;
                foreach (ZipArchiveEntry zae in zipArchive.Entries)
                {
                    // A failure on one entry is ignored and the loop moves on, so the total can
                    // leave out entries that threw.
                    try
                    {
                        uncompressedTotal = uncompressedTotal + (ulong)zae.Length;
                        // Name is the entry's file-name part, so this matches a manifest in any
                        // folder inside the archive, such as AppxMetadata/AppxBundleManifest.xml.
                        if (zae.Name.ToLower().EndsWith("appxbundlemanifest.xml") == true)
                        {
                            this.ScanManifestFromZip(zae);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                this.UnCompressedSize = uncompressedTotal;
            }
        }

        public void InstallUncBundleItem()
        {
            // Single quotes are doubled to keep the path inside a single-quoted PowerShell string,
            // so C:\a'b.msix becomes 'C:\a''b.msix'.
            if (!MainWindow.PsHelperOutsideContainer("Add-AppXPackage -Path '" + this.BundleFilePath.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Add-AppXPackage did not succeed for " + this.BundleFilePath);
        }

        /// <summary>
        /// Call this only when IsDeployed is true, because it reads PackageFullName from
        /// MatchingDeployedPackageItem without a null check.
        /// </summary>
        public void UnInstallUncBundleItem()
        {
            var pn = this.MatchingDeployedPackageItem.PackageFullName;
            if (!MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + pn.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Remove-AppXPackage did not succeed for " + pn);
        }

        /// <summary>
        /// A parse error anywhere is ignored, so fields and packages read before the error are kept
        /// and the rest stay unset.
        /// </summary>
        private void ScanManifestFromZip(ZipArchiveEntry zae)
        {
            try
            {
                using (Stream stream = zae.Open())
                {
                    XmlDocument bundleManifest = new XmlDocument();
                    // A null resolver stops the load from fetching external DTDs or entities that
                    // the manifest refers to.
                    bundleManifest.XmlResolver = null;
                    bundleManifest.Load(stream);

                    // Elements are matched by tag name, so a prefixed element would not match, and
                    // if several Identity elements exist the last value of each attribute wins.
                    foreach (System.Xml.XmlNode xnode in bundleManifest.GetElementsByTagName("Identity"))
                    {
                        foreach (System.Xml.XmlAttribute xatt in xnode.Attributes)
                        {
                            switch (xatt.Name)
                            {
                                case "Name":
                                    this.Manifest_Name = xatt.Value;
                                    break;
                                case "Publisher":
                                    this.Manifest_Publisher = xatt.Value;
                                    break;
                                case "Version":
                                    this.Manifest_Version = xatt.Value;
                                    break;
                            }
                        }
                    }
                    //now we need to get each sub element later when we want to process package contents.
                    foreach (System.Xml.XmlNode xnode_pkg in bundleManifest.GetElementsByTagName("Package"))
                    {
                        // Attribute values are stored as the raw strings from the XML, with Size
                        // and Offset left unparsed.
                        BundlePackageItem bundlePackage = new BundlePackageItem();

                        foreach (System.Xml.XmlAttribute xatt in xnode_pkg.Attributes)
                        {
                            switch (xatt.Name)
                            {
                                case "FileName":
                                    bundlePackage.FileName = xatt.Value;

                                    // One package file name ending in .msix is enough to mark the
                                    // whole bundle as MSIX.
                                    if (bundlePackage.FileName.ToLower().EndsWith(".msix") == true)
                                    {
                                        this.IsMSIXBundle = true;
                                    }

                                    break;
                                case "Architecture":
                                    bundlePackage.Architecture = xatt.Value;
                                    break;
                                case "Size":
                                    bundlePackage.Size = xatt.Value;
                                    break;
                                case "Offset":
                                    bundlePackage.Offset = xatt.Value;
                                    break;
                                case "Version":
                                    bundlePackage.Version = xatt.Value;
                                    break;
                                case "Type":
                                    bundlePackage.Type = xatt.Value;
                                    break;
                                case "ResourceId":
                                    bundlePackage.ResourceId = xatt.Value;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Each Package element is added even when it has none of the known
                        // attributes, leaving those properties null.
                        this.BundlePackageItemList.Add(bundlePackage);
                    }


                }
            }
            catch
            {
            }
        }
    }



    //represents information from a zip
    public class BundlePackageItem
    {
        /// <summary>
        /// These properties mirror the attributes of one Package element in a bundle manifest.
        /// </summary>
        public string FileName { get; set; }
        public string Architecture { get; set; }
        public string Size { get; set; }
        public string Offset { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
        public string ResourceId { get; set; }


        /// <summary>
        /// Not computed here, so it stays false until other code sets it.
        /// </summary>
        public bool IsDeployed { get; set; }



        /// <summary>
        /// Uses the same resource keys and null-on-missing lookup as
        /// UncBundleItem.GetIsDeployedBrush.
        /// </summary>
        public SolidColorBrush GetIsDeployedBrush
        {
            get
            {
                if (IsDeployed == true)
                {
                    return System.Windows.Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                }
                return System.Windows.Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }
        public FontWeight GetIsDeployedFontWeight
        {
            get
            {
                if (IsDeployed == true)
                {
                    return FontWeights.UltraBold;
                }
                return FontWeights.Normal;
            }
        }

    }

}
