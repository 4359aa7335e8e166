/*
 * Main window of a deployment tool. It loads its settings from the registry, scans a configured
 * share folder in the background, and sorts the files found into packages, bundles, .appinstaller
 * files, VHD or VHDX images and shared package container files. It then finds what is installed on
 * this machine: packages through PackageManager, shared package containers through
 * StateRepositoryIF, and mounted images through the image-list control. Share items and installed
 * items are linked in both directions so the grids can show matches. The full refresh has to set
 * UncPackageItemList and UncBundleItemList before RefreshInstalledPackages runs, because that
 * method links against them. Static helpers run PowerShell and other executables on behalf of the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using MSIXDeploy.Sql;
using MSIXDeploy.UserControls;

namespace MSIXDeploy
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loaded from the registry in the constructor, edited on the Settings tab, and saved again
        /// by Button_SaveSettings_Click.
        /// </summary>
        public MainConfiguration ToolConfiguration { get; } = new MainConfiguration();
        public InitialSessionState MsixDeployRunspaceConfig { get; } = InitialSessionState.CreateDefault();

        /// <summary>
        /// Replaced on every full refresh; RefreshInstalledPackages links against whatever lists
        /// are current when it starts.
        /// </summary>
        public List<UncPackageItem> UncPackageItemList { get; set; } = new List<UncPackageItem>();
        public List<UncBundleItem> UncBundleItemList { get; set; } = new List<UncBundleItem>();
        /// <summary>
        /// Must be set before the editor's Save button is clicked, because the save handler writes
        /// into it without a null check.
        /// </summary>
        public SharedPackageContainerFileItem SharedPackageContainerItem_UnderEdit { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            ToolConfiguration.ReadFromRegistry();
            TB_SourceFolder.Text = ToolConfiguration.SourceFolder;
            TB_LimitSourceLevels.Text = ToolConfiguration.LimitSourceLevels.ToString();
            TB_ReplacementUri.Text = ToolConfiguration.ReplacementUri;
            Radio_Unc.IsChecked = true;
            // An async void call from the constructor returns at its first await, so the window
            // appears while the share is still being scanned.
            StartMajorRefresh_AllPackageTabs();
        }

        public static MainWindow FindMainWindow(DependencyObject dependencyObject)
        {
            // GetWindow gives null for an object that is not in a window, so the application's
            // main window is used instead; the result is null if that window is not a MainWindow.
            return (Window.GetWindow(dependencyObject) ?? Application.Current.MainWindow) as MainWindow;
        }

        /// <summary>
        /// Runs the script synchronously in an external Windows PowerShell, in the working folder,
        /// after the execution policy prefix. True when it exits with 0 and writes no error.
        /// </summary>
        public static bool PsHelperOutsideContainer(string script, string workingFolder)
        {
            // The script becomes the rest of the command line unchanged, so callers must escape
            // any quotes inside values themselves, as the Ps_ methods do.
            ProcessStartInfo info = new ProcessStartInfo("powershell.exe", "-NoProfile -Command " + new DeployedVHDxsPackageItem().ExPolicy + script)
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                // Standard error is read to the end before WaitForExit; waiting first could block
                // for good once the redirected pipe buffer fills. Standard output is not
                // redirected.
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Fails on a non-zero exit code, and also when standard error holds anything other
                // than whitespace, even if the exit code is 0.
                return process.ExitCode == 0 && errors.Trim().Length == 0;
            }
        }

        public static void ExeHelper(string exe, string args, string workingFolder)
        {
            // Starts the process and returns at once, with no wait and no check of its exit code.
            Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = workingFolder, UseShellExecute = false });
        }

        public static ImageSource GetSourceFromEmbeddedPng(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // OnLoad decodes the whole image now, so the stream can be disposed when the using
                // block ends without the image losing its data.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public static bool Ps_AddSharedPackageContainers(string xmlPath, bool forceApplicationShutdown, bool merge, bool force)
        {
            // Single quotes are doubled for a PowerShell single-quoted string, so
            // C:\O'Neil\spc.xml becomes 'C:\O''Neil\spc.xml'; each switch is added only when its
            // flag is true.
            return PsHelperOutsideContainer("Add-AppSharedPackageContainer -Path '" + xmlPath.Replace("'", "''") + "'"
                + (forceApplicationShutdown ? " -ForceApplicationShutdown" : "")
                + (merge ? " -Merge" : "")
                + (force ? " -Force" : ""), System.Environment.CurrentDirectory);
        }

        public static bool Ps_RemoveSharedPackageContainers(string name, bool forceApplicationShutdown, bool allUsers)
        {
            // The same quoting applies to the container name, and -AllUsers is added only when
            // requested.
            return PsHelperOutsideContainer("Remove-AppSharedPackageContainer -Name '" + name.Replace("'", "''") + "'"
                + (forceApplicationShutdown ? " -ForceApplicationShutdown" : "")
                + (allUsers ? " -AllUsers" : ""), System.Environment.CurrentDirectory);
        }

        /// <summary>
        /// Scans the share and lists what is installed, then fills every tab and links the two.
        /// </summary>
        public async void StartMajorRefresh_AllPackageTabs()
        {
            // Null scans every extension; after each await the code continues on the UI thread, so
            // the controls can be set directly.
            ShareScan scan = await ScanShareInBackground(null);
            UncPackageItemList = scan.Packages;
            UncBundleItemList = scan.Bundles;
            uc_packagelist.UncDataGrid.ItemsSource = UncPackageItemList;
            uc_packagelist.uncStatsCount = scan.Stats;
            uc_packagelist.TextBlock_StatCounts.Text = scan.Stats.GetStatString();
            uc_bundlelist.UncBundleDataGrid.ItemsSource = UncBundleItemList;
            uc_appinstallerlist.AppInstallerFileDataGrid.ItemsSource = scan.AppInstallers;
            // These run one after another. Installed packages come first because they link against
            // the lists set just above; the containers and images use the lists of this scan.
            await RefreshInstalledPackages();
            await RefreshSharedContainers(scan.ContainerFiles);
            await RefreshVHDxs(scan.VHDxs);
        }

        public async void StartMajorRefresh_TabSharedContainers()
        {
            // Only .xml files are read, so this scan's other lists are empty and left unused.
            ShareScan scan = await ScanShareInBackground(".xml");
            await RefreshSharedContainers(scan.ContainerFiles);
        }

        public async void UpdateInstalledListInBackground()
        {
            await RefreshInstalledPackages();
        }

        public async void MasterAppInstallerRefresh()
        {
            // Only .appinstaller files are read, and only the appinstaller grid is rebound.
            ShareScan scan = await ScanShareInBackground(".appinstaller");
            uc_appinstallerlist.AppInstallerFileDataGrid.ItemsSource = scan.AppInstallers;
        }

        private async Task<ShareScan> ScanShareInBackground(string onlyExtension)
        {
            // The settings are read here, on the UI thread, and passed into the task as values.
            string root = ToolConfiguration.SourceFolder;
            int levels = ToolConfiguration.LimitSourceLevels;
            ShareScan scan = await Task.Run(() => new ShareScan(root, levels, onlyExtension));
            // Message is null after a scan that succeeded, which clears any earlier status text.
            StatusText.Text = scan.Message;
            return scan;
        }

        /// <summary>
        /// Lists the packages installed for this user, with what their install folder holds, and
        /// links them both ways to the share's packages (same family) and bundles (same identity).
        /// </summary>
        private async Task RefreshInstalledPackages()
        {
            // The lists are taken on the UI thread before the task starts, so a refresh that
            // replaces the fields meanwhile does not change what this run links.
            List<UncPackageItem> packages = UncPackageItemList;
            List<UncBundleItem> bundles = UncBundleItemList;
            List<DeployedPackageGenericItem> installed = await Task.Run(() =>
            {
                List<DeployedPackageGenericItem> items = new List<DeployedPackageGenericItem>();
                foreach (global::Windows.ApplicationModel.Package package in new global::Windows.Management.Deployment.PackageManager().FindPackagesForUser(""))
                {
                    DeployedPackageManagerItem pmItem = new DeployedPackageManagerItem(package);
                    try
                    {
                        string folder = package.InstalledLocation.Path;
                        pmItem._UsesIlv = uc_packagelist.DoesManifestHaveIlv(Path.Combine(folder, "AppxManifest.xml"));
                        foreach (string file in Directory.EnumerateFiles(folder).Select(Path.GetFileName))
                        {
                            // Only the top level of the install folder is searched, and only file
                            // names are stored; when several files match a rule, the last one
                            // enumerated wins.
                            if (file.Equals("config.json", StringComparison.OrdinalIgnoreCase)) pmItem.RelativeJsonPath = file;
                            if (file.EndsWith(".appinstaller", StringComparison.OrdinalIgnoreCase)) pmItem.InternalAppInstallerPath = file;
                            if (file.EndsWith("AnalysisReport.xml", StringComparison.OrdinalIgnoreCase)) pmItem.InternalAnalysisPath = file;
                        }
                    }
                    catch
                    {
                        // a package without a readable install folder is listed as it is
                    }
                    items.Add(new DeployedPackageGenericItem(pmItem));
                }
                foreach (UncPackageItem package in packages)
                {
                    package.MatchingDeployedPackageItem = items.Find(i => string.Equals(i.PackageFamilyName, package.PackageFamilyName, StringComparison.OrdinalIgnoreCase));
                    if (package.MatchingDeployedPackageItem != null) package.MatchingDeployedPackageItem.matchedUncPackage = package;
                }
                foreach (UncBundleItem bundle in bundles)
                {
                    // Bundles are matched on exact, case-sensitive Name and Publisher, skipping
                    // resource packages, because a bundle's own identity carries no single package
                    // family name.
                    bundle.MatchingDeployedPackageItem = items.Find(i => !i.IsResourcePackage && i.Name == bundle.Manifest_Name && i.Publisher == bundle.Manifest_Publisher);
                    if (bundle.MatchingDeployedPackageItem != null) bundle.MatchingDeployedPackageItem.matchedUncBundle = bundle;
                }
                return items;
            });
            // The share grids keep the same objects, so they are refreshed to show the matches set
            // in the background.
            uc_packagelist.InstalledPackageDataGrid.ItemsSource = installed;
            uc_packagelist.UncDataGrid.Items.Refresh();
            uc_bundlelist.UncBundleDataGrid.Items.Refresh();
        }

        /// <summary>
        /// Lists the installed shared package containers from the state repository and links them
        /// by name, both ways, to the container files of the share.
        /// </summary>
        private async Task RefreshSharedContainers(List<SharedPackageContainerFileItem> files)
        {
            List<SharedPackageContainerInstalledItem> installed = await Task.Run(() =>
            {
                try
                {
                    // Each container's package family names are put in the order of their Index.
                    // Any failure while reading the state repository gives null, which is used
                    // below to mean the feature is not supported.
                    return new StateRepositoryIF().GetSpcData().Select(spc => new SharedPackageContainerInstalledItem
                    {
                        sspc = new SimpleSharedPackageContainer
                        {
                            Id = spc.Id,
                            Name = spc.Name,
                            PackageFamilyNames = spc.SpcPackageSqlDataList.OrderBy(family => family.Index).Select(family => family.PackageFamilyName).ToList()
                        }
                    }).ToList();
                }
                catch
                {
                    return null;
                }
            });
            uc_sharedPackageContainerList.SetIsFeatureSupported(installed != null);
            // After the support flag is set, null becomes an empty list so the matching loop and
            // the grid still work.
            installed ??= new List<SharedPackageContainerInstalledItem>();
            foreach (SharedPackageContainerFileItem file in files)
            {
                // Names are compared exactly and with case; the back-link lets the installed grid
                // show which file each container came from.
                file.MatchingInstalledItem = installed.Find(i => i.Name == file.appSharedPackageContainer.Name);
                if (file.MatchingInstalledItem != null) file.MatchingInstalledItem.MatchingFileItem = file;
            }
            uc_sharedPackageContainerList.SharedPackageContainerFileDataGrid.ItemsSource = files;
            uc_sharedPackageContainerList.SharedPackageContainerInstalledDataGrid.ItemsSource = installed;
        }

        /// <summary>
        /// Finds which share images are mounted, and whether their package is staged and registered.
        /// The control's query runs here, on the UI thread, as it reaches this window; the package
        /// checks run in the background.
        /// </summary>
        private async Task RefreshVHDxs(List<UncVHDxsPackageItem> images)
        {
            // The list is bound before it is filled and refreshed at the end, so the grid shows
            // every mounted image once the loop is done.
            List<DeployedVHDxsPackageItem> mounted = new List<DeployedVHDxsPackageItem>();
            uc_vhdxspackagelist.UncVHDxsDataGrid.ItemsSource = images;
            uc_vhdxspackagelist.DeployedVHDxsDataGrid.ItemsSource = mounted;
            foreach (UncVHDxsPackageItem image in images)
            {
                // Null means the image is not mounted, and then nothing about it is changed.
                DeployedVHDxsPackageItem deployed = uc_vhdxspackagelist.GetDeploymentStateOfUnc(image.PackageFilePath);
                if (deployed == null) continue;
                image.MatchingMountedPackage = deployed;
                deployed.MatchingUncItem = image;
                image.IsMounted = true;
                // Each staged and registered check runs off the UI thread and is awaited in turn,
                // so the images are checked one at a time while the window stays responsive.
                await Task.Run(() =>
                {
                    image.IsStaged = deployed.VerifyIfPackageStaged(null);
                    image.IsRegistered = deployed.VerifyIfPackageRegistered(null);
                });
                mounted.Add(deployed);
            }
            uc_vhdxspackagelist.UncVHDxsDataGrid.Items.Refresh();
            uc_vhdxspackagelist.DeployedVHDxsDataGrid.Items.Refresh();
        }

        private void Radio_PackageView_Checked(object sender, RoutedEventArgs e)
        {
            // The handler can run before uc_packagelist has been assigned; it then does nothing.
            if (uc_packagelist == null) return;
            uc_packagelist.UncDataGrid.Visibility = Radio_Unc.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            uc_packagelist.InstalledPackageDataGrid.Visibility = Radio_Installed.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Writes the editor's file name and container name into the container under edit, saves
        /// it and returns to the list; a file that cannot be written keeps the editor open.
        /// </summary>
        private void Button_SaveSharedPackageContainer_Click(object sender, RoutedEventArgs e)
        {
            // The values are copied into the item before saving, so when saving fails the item
            // keeps the edited values even though the file was not written.
            SharedPackageContainerItem_UnderEdit.FullFilePath = uc_sharedPackageContainerEditor.Filename.Text;
            SharedPackageContainerItem_UnderEdit.appSharedPackageContainer.Name = uc_sharedPackageContainerEditor.SPC_Name.Text;
            try
            {
                SharedPackageContainerItem_UnderEdit.SaveFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Unable to save the shared package container file");
                return;
            }
            // The cancel handler is reused to switch back to the list view, and only the .xml
            // files are then scanned again.
            Button_CancelSharedPackageContainer_Click(sender, e);
            StartMajorRefresh_TabSharedContainers();
        }

        private void Button_CancelSharedPackageContainer_Click(object sender, RoutedEventArgs e)
        {
            SharedPackagedContainerEditorHolder.Visibility = Visibility.Collapsed;
            TabSPCHeaderRowInEditView.Visibility = Visibility.Collapsed;
            TabSPCHeaderRowInListView.Visibility = Visibility.Visible;
            SharedPackageContainerHolder.Visibility = Visibility.Visible;
        }

        private void Button_Refresh_Click(object sender, RoutedEventArgs e)
        {
            StartMajorRefresh_AllPackageTabs();
        }

        private void Button_SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            ToolConfiguration.SourceFolder = TB_SourceFolder.Text;
            // Text that is not a number, or a negative value, keeps the previous limit; writing
            // the effective value back means that entering -3 or abc shows the old number again.
            if (int.TryParse(TB_LimitSourceLevels.Text, out int levels) && levels >= 0)
            {
                ToolConfiguration.LimitSourceLevels = levels;
            }
            TB_LimitSourceLevels.Text = ToolConfiguration.LimitSourceLevels.ToString();
            ToolConfiguration.ReplacementUri = TB_ReplacementUri.Text;
            ToolConfiguration.SaveToRegistry();
            // A full refresh follows so a changed share folder or level limit takes effect at
            // once.
            StartMajorRefresh_AllPackageTabs();
        }

        /// <summary>
        /// What the share holds: the files found under its root, at most the given number of folder
        /// levels below it (0: no limit), each read into its list; only one extension when named.
        /// </summary>
        private class ShareScan
        {
            public readonly List<UncPackageItem> Packages = new List<UncPackageItem>();
            public readonly List<UncBundleItem> Bundles = new List<UncBundleItem>();
            public readonly List<UncAppInstallerItem> AppInstallers = new List<UncAppInstallerItem>();
            public readonly List<UncVHDxsPackageItem> VHDxs = new List<UncVHDxsPackageItem>();
            public readonly List<SharedPackageContainerFileItem> ContainerFiles = new List<SharedPackageContainerFileItem>();
            public readonly UncStatsCount Stats = new UncStatsCount();
            /// <summary>
            /// Null when the scan succeeded; set only when the root is missing or the enumeration
            /// fails.
            /// </summary>
            public readonly string Message;

            public ShareScan(string root, int levels, string onlyExtension)
            {
                // With no usable root every list stays empty and only the message is set.
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                {
                    Message = "The share folder \"" + root + "\" is not set or not found: set it on the Settings tab.";
                    return;
                }
                // A limit of 0 turns into int.MaxValue, meaning no limit; a limit of 2 reads the
                // root, its subfolders and their subfolders, but nothing deeper.
                EnumerationOptions options = new EnumerationOptions { RecurseSubdirectories = true, MaxRecursionDepth = levels > 0 ? levels : int.MaxValue };
                try
                {
                    foreach (FileInfo file in new DirectoryInfo(root).EnumerateFiles("*", options))
                    {
                        // Extensions are put in lower case so PACKAGE.MSIX matches too;
                        // onlyExtension must therefore be given in lower case with its dot.
                        string extension = file.Extension.ToLowerInvariant();
                        if (onlyExtension == null || extension == onlyExtension)
                        {
                            Read(file, extension, root);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the enumeration ends the scan; the lists keep whatever was
                    // read before it.
                    Message = "Reading the share folder failed: " + ex.Message;
                }
            }

            private void Read(FileInfo file, string extension, string root)
            {
                // Replaces the root with a marker: for root C:\Share and file C:\Share\apps\a.vhdx
                // the result is [UncBase]\apps\a.vhdx.
                string relativePath = "[UncBase]" + file.FullName.Substring(root.Length);
                try
                {
                    switch (extension)
                    {
                        case ".msix":
                        case ".appx":
                            Packages.Add(new UncPackageItem(file, root, Stats));
                            break;
                        case ".msixbundle":
                        case ".appxbundle":
                            Bundles.Add(new UncBundleItem(file, root));
                            break;
                        case ".appinstaller":
                            AppInstallers.Add(new UncAppInstallerItem { FullFilePath = file.FullName, appInstaller = new AppInstaller.AppInstaller(LoadXml(file)) });
                            break;
                        case ".vhd":
                        case ".vhdx":
                            VHDxs.Add(new UncVHDxsPackageItem(file.FullName, relativePath));
                            break;
                        case ".xml":
                            XmlElement element = LoadXml(file);
                            // Only XML files whose root element is AppSharedPackageContainer are
                            // listed; other XML files are skipped.
                            if (element.LocalName == "AppSharedPackageContainer")
                            {
                                ContainerFiles.Add(new SharedPackageContainerFileItem { FullFilePath = file.FullName, RelativeFilePath = relativePath, appSharedPackageContainer = new SharedPackageContainer.AppSharedPackageContainer(element) });
                            }
                            break;
                    }
                }
                catch
                {
                    // a file that cannot be read is left out of its list
                }
            }

            private static XmlElement LoadXml(FileInfo file)
            {
                // With no XmlResolver, external DTDs and entities referenced by the file are not
                // fetched.
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.Load(file.FullName);
                return doc.DocumentElement;
            }
        }
    }
}
