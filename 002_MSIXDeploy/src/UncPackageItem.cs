using System;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace MSIXDeploy
{
    /// <summary>
    /// One row in the share's package list (.msix or .appx), read from the package file as a zip
    /// archive when constructed and again on QueryUncPackageItem.
    /// </summary>
    public class UncPackageItem
    {
        public string PackageRelativePath { get; set; }
        public string PackageFilePath { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }

        public string Manifest_Name { get; set; }
        public string Manifest_Publisher { get; set; }
        public string Manifest_Version { get; set; }
        public string Manifest_ProcessorArchitecture { get; set; }
        public string PackageFamilyName { get; set; }

        /// <summary>
        /// The package holds a PsfLauncher.
        /// </summary>
        public bool UsesPsf { get; set; }
        public bool MatchesReportSearch { get; set; }
        public DeployedPackageGenericItem MatchingDeployedPackageItem { get; set; }

        /// <summary>
        /// An unreadable or non-zip file throws, so no item is created.
        /// </summary>
        public UncPackageItem(FileInfo file, string basefolder)
        {
            PackageFilePath = file.FullName;
            PackageRelativePath = "[UncBase]" + file.FullName.Substring(basefolder.Length);
            QueryUncPackageItem();
        }

        /// <summary>
        /// Reads the package file again: its time, the Identity of its AppxManifest.xml and whether
        /// it holds a PsfLauncher.
        /// </summary>
        public void QueryUncPackageItem()
        {
            LastWriteTimeUtc = File.GetLastWriteTimeUtc(PackageFilePath);
            UsesPsf = false;
            using (ZipArchive zipArchive = ZipFile.OpenRead(PackageFilePath))
            {
                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                    if (entry.Name.StartsWith("PsfLauncher", StringComparison.OrdinalIgnoreCase))
                    {
                        UsesPsf = true;
                    }
                    else if (entry.FullName.Equals("AppxManifest.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlDocument manifest = new XmlDocument { XmlResolver = null };
                        using (Stream stream = entry.Open())
                        {
                            manifest.Load(stream);
                        }
                        XmlNode identity = manifest.GetElementsByTagName("Identity")[0];
                        Manifest_Name = identity?.Attributes["Name"]?.Value;
                        Manifest_Publisher = identity?.Attributes["Publisher"]?.Value;
                        Manifest_Version = identity?.Attributes["Version"]?.Value;
                        Manifest_ProcessorArchitecture = identity?.Attributes["ProcessorArchitecture"]?.Value;
                    }
                }
            }
            if (Manifest_Publisher != null)
            {
                PackageFamilyName = Manifest_Name + "_" + Base32Encoding.ComputePublisherIdHash(Manifest_Publisher);
            }
        }

        public void InstallUncPackageItem()
        {
            // Single quotes are doubled so the path stays one PowerShell literal string.
            MainWindow.PsHelperOutsideContainer("Add-AppXPackage -Path '" + PackageFilePath.Replace("'", "''") + "'", Environment.CurrentDirectory);
        }

        /// <summary>
        /// Throws NullReferenceException when the package is not installed.
        /// </summary>
        public void UnInstallUncPackageItem()
        {
            string fullName = MatchingDeployedPackageItem.PackageFullName;
            MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + fullName.Replace("'", "''") + "'", Environment.CurrentDirectory);
        }
    }
}
