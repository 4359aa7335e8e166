using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using MSIXDeploy.UserControls;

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
        /// An unreadable or non-zip file throws, so no item is created. When stats is given, the
        /// package is counted in it.
        /// </summary>
        public UncPackageItem(FileInfo file, string basefolder, UncStatsCount stats = null)
        {
            PackageFilePath = file.FullName;
            PackageRelativePath = "[UncBase]" + file.FullName.Substring(basefolder.Length);
            ReadPackage(stats);
        }

        /// <summary>
        /// Reads the package file again.
        /// </summary>
        public void QueryUncPackageItem()
        {
            ReadPackage(null);
        }

        /// <summary>
        /// Reads the file's time, the Identity of its AppxManifest.xml and whether it holds a
        /// PsfLauncher; with stats, also counts what the package holds: PSF executables, the
        /// fixups its config.json names, WebView2 files, and the manifest's installed location
        /// virtualization, service extension and unvirtualized resources capability.
        /// </summary>
        private void ReadPackage(UncStatsCount stats)
        {
            LastWriteTimeUtc = File.GetLastWriteTimeUtc(PackageFilePath);
            UsesPsf = false;
            bool ftaCom = false, webView2 = false;
            string config = "";
            XmlDocument manifest = new XmlDocument { XmlResolver = null };
            using (ZipArchive zipArchive = ZipFile.OpenRead(PackageFilePath))
            {
                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                    UsesPsf |= entry.Name.StartsWith("PsfLauncher", StringComparison.OrdinalIgnoreCase);
                    ftaCom |= entry.Name.StartsWith("PsfFtaCom", StringComparison.OrdinalIgnoreCase);
                    webView2 |= entry.Name.Contains("WebView2", StringComparison.OrdinalIgnoreCase);
                    if (entry.Name.Equals("config.json", StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                        {
                            config += reader.ReadToEnd();
                        }
                    }
                    else if (entry.FullName.Equals("AppxManifest.xml", StringComparison.OrdinalIgnoreCase))
                    {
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
            if (stats == null) return;

            string categories = "", capabilities = "";
            foreach (XmlElement element in manifest.GetElementsByTagName("*"))
            {
                categories += " " + element.GetAttribute("Category") + " ";
                if (element.LocalName == "Capability") capabilities += " " + element.GetAttribute("Name") + " ";
            }
            stats.TotalPkgs++;
            if (UsesPsf) stats.PsfLaunchers++;
            if (ftaCom) stats.PsfFtaComs++;
            if (config.Contains("FileRedirectionFixup", StringComparison.OrdinalIgnoreCase)) stats.PsfFrfFixups++;
            if (config.Contains("MFRFixup", StringComparison.OrdinalIgnoreCase)) stats.PsfMfrFixups++;
            if (config.Contains("RegLegacyFixups", StringComparison.OrdinalIgnoreCase)) stats.PsfRegLegs++;
            if (config.Contains("DynamicLibraryFixup", StringComparison.OrdinalIgnoreCase)) stats.PsfDynDlls++;
            if (config.Contains("EnvVarFixup", StringComparison.OrdinalIgnoreCase)) stats.PsfEnvVars++;
            if (categories.Contains(" windows.installedLocationVirtualization ")) stats.Ilvs++;
            if (webView2) stats.WebView2s++;
            if (categories.Contains(" windows.service ")) stats.Services++;
            if (capabilities.Contains(" unvirtualizedResources ")) stats.UnVirtualizeds++;
        }

        public void InstallUncPackageItem()
        {
            // Single quotes are doubled so the path stays one PowerShell literal string.
            if (!MainWindow.PsHelperOutsideContainer("Add-AppXPackage -Path '" + PackageFilePath.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Add-AppXPackage did not succeed for " + PackageFilePath);
        }

        /// <summary>
        /// Throws NullReferenceException when the package is not installed.
        /// </summary>
        public void UnInstallUncPackageItem()
        {
            string fullName = MatchingDeployedPackageItem.PackageFullName;
            if (!MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + fullName.Replace("'", "''") + "'", Environment.CurrentDirectory))
                throw new InvalidOperationException("Remove-AppXPackage did not succeed for " + fullName);
        }
    }
}
