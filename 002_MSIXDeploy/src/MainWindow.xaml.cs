using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MSIXDeploy
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainConfiguration ToolConfiguration { get; } = new MainConfiguration();
        public InitialSessionState MsixDeployRunspaceConfig { get; } = InitialSessionState.CreateDefault();

        public List<UncPackageItem> UncPackageItemList { get; set; } = new List<UncPackageItem>();
        public List<UncBundleItem> UncBundleItemList { get; set; } = new List<UncBundleItem>();
        public SharedPackageContainerFileItem SharedPackageContainerItem_UnderEdit { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            ToolConfiguration.ReadFromRegistry();
            TB_SourceFolder.Text = ToolConfiguration.SourceFolder;
            TB_LimitSourceLevels.Text = ToolConfiguration.LimitSourceLevels.ToString();
            TB_ReplacementUri.Text = ToolConfiguration.ReplacementUri;
            Radio_Unc.IsChecked = true;
            StartMajorRefresh_AllPackageTabs();
        }

        public static MainWindow FindMainWindow(DependencyObject dependencyObject)
        {
            return (Window.GetWindow(dependencyObject) ?? Application.Current.MainWindow) as MainWindow;
        }

        /// <summary>
        /// Runs the script synchronously in an external Windows PowerShell, in the working folder,
        /// after the execution policy prefix. True when it exits with 0 and writes no error.
        /// </summary>
        public static bool PsHelperOutsideContainer(string script, string workingFolder)
        {
            ProcessStartInfo info = new ProcessStartInfo("powershell.exe", "-NoProfile -Command " + new DeployedVHDxsPackageItem().ExPolicy + script)
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 && errors.Trim().Length == 0;
            }
        }

        public static void ExeHelper(string exe, string args, string workingFolder)
        {
            Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = workingFolder, UseShellExecute = false });
        }

        public static ImageSource GetSourceFromEmbeddedPng(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public static bool Ps_AddSharedPackageContainers(string xmlPath, bool forceApplicationShutdown, bool merge, bool force)
        {
            return PsHelperOutsideContainer("Add-AppSharedPackageContainer -Path '" + xmlPath.Replace("'", "''") + "'"
                + (forceApplicationShutdown ? " -ForceApplicationShutdown" : "")
                + (merge ? " -Merge" : "")
                + (force ? " -Force" : ""), System.Environment.CurrentDirectory);
        }

        public static bool Ps_RemoveSharedPackageContainers(string name, bool forceApplicationShutdown, bool allUsers)
        {
            return PsHelperOutsideContainer("Remove-AppSharedPackageContainer -Name '" + name.Replace("'", "''") + "'"
                + (forceApplicationShutdown ? " -ForceApplicationShutdown" : "")
                + (allUsers ? " -AllUsers" : ""), System.Environment.CurrentDirectory);
        }

        public void StartMajorRefresh_AllPackageTabs()
        {
        }

        public void StartMajorRefresh_TabSharedContainers()
        {
        }

        public void UpdateInstalledListInBackground()
        {
        }

        public void MasterAppInstallerRefresh()
        {
        }

        private void Radio_PackageView_Checked(object sender, RoutedEventArgs e)
        {
            if (uc_packagelist == null) return;
            uc_packagelist.UncDataGrid.Visibility = Radio_Unc.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            uc_packagelist.InstalledPackageDataGrid.Visibility = Radio_Installed.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Button_Refresh_Click(object sender, RoutedEventArgs e)
        {
            StartMajorRefresh_AllPackageTabs();
        }

        private void Button_SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            ToolConfiguration.SourceFolder = TB_SourceFolder.Text;
            if (int.TryParse(TB_LimitSourceLevels.Text, out int levels) && levels >= 0)
            {
                ToolConfiguration.LimitSourceLevels = levels;
            }
            TB_LimitSourceLevels.Text = ToolConfiguration.LimitSourceLevels.ToString();
            ToolConfiguration.ReplacementUri = TB_ReplacementUri.Text;
            ToolConfiguration.SaveToRegistry();
        }
    }
}
