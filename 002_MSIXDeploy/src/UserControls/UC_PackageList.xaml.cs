/*
 * Code-behind for a WPF control with two package grids. UncDataGrid holds UncPackageItem rows for
 * package files, and InstalledPackageDataGrid holds DeployedPackageGenericItem rows for deployed
 * packages. Selection and right-click handlers show or collapse context menu items to match the
 * row's state. Each menu click then reads the grid's SelectedIndex again and acts on that row, in
 * one of three ways: it calls a method on the row object, starts an external process, or builds an
 * Invoke-CommandInDesktopPackage command string that MainWindow.PsHelperOutsideContainer runs so
 * the tool starts in the package's context. File injection runs cmd COPY inside the package,
 * taking sources from the psfd folder beside this assembly and the app context from the first
 * Application Id in AppXManifest.xml. Report viewing and report search open package files as zip
 * archives and read entries whose names end with AnalysisReport.xml.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace MSIXDeploy.UserControls
{
    public partial class UC_PackageList : UserControl
    {
        public UncStatsCount uncStatsCount = new UncStatsCount();

        public UC_PackageList()
        {
            // InitializeComponent loads the XAML and assigns the named fields such as UncDataGrid
            // and the menu items, so it must run before any handler below touches them.
            InitializeComponent();
        }

        #region Context Menu Handling
        /*** Grid UnC Context Menu***/

        #region UnC Grid Events
        private void UncDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (UncDataGrid.SelectedCells.Count > 0)
                {
                    // Every selected cell updates the menu in turn, so with several cells or rows
                    // selected the item of the last cell enumerated decides which entries end up
                    // visible. A cell whose Item is not a UncPackageItem throws on the cast, which
                    // ends the loop silently.
                    foreach (var cell in UncDataGrid.SelectedCells)
                    {
                        var pItem = (UncPackageItem)cell.Item;
                        UncPkgs_UpdateContextMenuItems(pItem);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the first selected cell counts here. Its row is made the SelectedItem so that the
        /// menu click handlers, which read SelectedIndex, act on the same row whose state set the
        /// menu.
        /// </summary>
        private void InstalledPackageDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (InstalledPackageDataGrid.SelectedCells.Count > 0)
                {
                    var cell = InstalledPackageDataGrid.SelectedCells[0];
                    var iItem = (DeployedPackageGenericItem)cell.Item;
                    InstalledPackageDataGrid.SelectedItem = iItem;
                    InstalledPkgs_UpdateContextMenuItems(iItem);
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Runs on right-button release: the first selected cell's row becomes SelectedItem before
        /// the menu state is set, and MousePoint placement opens the context menu at the pointer. A
        /// sender that is not a DataGrid, or a row of another type, gives null from the as casts;
        /// the resulting exception is discarded and the menu keeps its previous state.
        /// </summary>
        private void DG_UncPkgs_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid.SelectedCells.Count > 0)
                {
                    var uncItem = dataGrid.SelectedCells[0].Item as UncPackageItem;
                    dataGrid.SelectedItem = uncItem;
                    UncPkgs_UpdateContextMenuItems(uncItem);
                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same sequence as the package-file grid, for DeployedPackageGenericItem rows: select the
        /// first cell's row, set the menu for it, then place the menu at the pointer.
        /// </summary>
        private void InstalledPackageDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid.SelectedCells.Count > 0)
                {
                    var iItem = dataGrid.SelectedCells[0].Item as DeployedPackageGenericItem;
                    dataGrid.SelectedItem = iItem;
                    InstalledPkgs_UpdateContextMenuItems(iItem);
                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch { }
        }

        /// <summary>
        /// Query and the editor entry are always offered. The other entries follow
        /// MatchingDeployedPackageItem and UsesPsf, so the menu reflects whether this package file
        /// already has a deployed match.
        /// </summary>
        private void UncPkgs_UpdateContextMenuItems(UncPackageItem pItem)
        {
            Set_MI_Enabled(UncMi_QueryPkg);

            // Install and uninstall exclude each other: a row with no deployed match can only be
            // installed, and a row with one can only be uninstalled or jumped to.
            if (pItem.MatchingDeployedPackageItem == null)
            {
                Set_MI_Enabled(UncMi_InstallPkg);
            }
            else
            {
                Set_MI_Disabled(UncMi_InstallPkg);
            }

            if (pItem.MatchingDeployedPackageItem != null)
            {
                Set_MI_Enabled(UncMi_UninstallPkg);
            }
            else
            {
                Set_MI_Disabled(UncMi_UninstallPkg);
            }
            

            if (pItem.MatchingDeployedPackageItem != null)
            {
                Set_MI_Enabled(UncMi_JumpToIP);
            }
            else
            {
                Set_MI_Disabled(UncMi_JumpToIP);
            }
            

            // The automatic-fix entry is shown only when UsesPsf is not true. The plain editor
            // entry stays visible in both cases.
            Set_MI_Enabled(UncMi_TMEditX);
            if (pItem.UsesPsf != true)
            {
                Set_MI_Enabled(UncMi_TMEditXAutoFix);
            }
            else
            {
                Set_MI_Disabled(UncMi_TMEditXAutoFix);
            }
        }

        /// <summary>
        /// Shows or collapses each installed-grid entry from the row's flags and paths. Browse,
        /// manifest view, user data folder and the cmd entry are always shown; the rest depend on
        /// the row's data.
        /// </summary>
        private void InstalledPkgs_UpdateContextMenuItems(DeployedPackageGenericItem iItem)
        {

            // Uninstall is collapsed when GetRemovable is false and shown otherwise.
            if (iItem.GetRemovable == false)
            {
                Set_MI_Disabled(InstalledMi_UninstallPkg);
            }
            else
            {
                Set_MI_Enabled(InstalledMi_UninstallPkg);
            }

            // UncMi_JumpToUncP lives in this menu despite its prefix; it needs a matched
            // package-file row to select, so it is collapsed when matchedUncPackage is null.
            if (iItem.matchedUncPackage != null)
            {
                Set_MI_Enabled(UncMi_JumpToUncP);
            }
            else
            {
                Set_MI_Disabled(UncMi_JumpToUncP);
            }
            Set_MI_Enabled(InstalledMi_BrowseInstallFolder);
            Set_MI_Enabled(InstalledMi_ViewManifest);

            // Viewing and editing the JSON file both need RelativeJsonPath, because both handlers
            // join it to InstallLocation to build the file path.
            if (iItem.RelativeJsonPath != null)
            {
                Set_MI_Enabled(InstalledMi_ViewJson);
            }
            else
            {
                Set_MI_Disabled(InstalledMi_ViewJson);
            }

            // The app installer view is offered only when InternalAppInstallerPath is set, since
            // its handler opens that relative path.
            if (iItem.InternalAppInstallerPath != null)
            {
                Set_MI_Enabled(InstalledMi_ViewInternalAppInstaller);
            }
            else
            {
                Set_MI_Disabled(InstalledMi_ViewInternalAppInstaller);
            }

            Set_MI_Enabled(InstalledMi_BrowseUserDataFolder);
            Set_MI_Enabled(InstalledMi_Run_Cmd_InPkg);

            if (iItem.RelativeJsonPath != null)
            {
                Set_MI_Enabled(InstalledMi_Edit_ConfigJson_InPkg);
            }
            else
            {
                Set_MI_Disabled(InstalledMi_Edit_ConfigJson_InPkg);
            }

            // The six injection entries need both conditions at once: bUsesIlv must be true and
            // RelativeJsonPath must be set. If either is missing, all six are collapsed together.
            if (iItem.bUsesIlv == true && iItem.RelativeJsonPath != null)
            {
                Set_MI_Enabled(InstalledMi_Add_PsfLauncher_InPkg);
                Set_MI_Enabled(InstalledMi_Add_FrfFixup_InPkg);
                Set_MI_Enabled(InstalledMi_Add_MfrFixup_InPkg);
                Set_MI_Enabled(InstalledMi_Add_RegLeg_InPkg);
                Set_MI_Enabled(InstalledMi_Add_DynDll_InPkg);
                Set_MI_Enabled(InstalledMi_Add_EnvVar_InPkg);
            }
            else
            {
                Set_MI_Disabled(InstalledMi_Add_PsfLauncher_InPkg);
                Set_MI_Disabled(InstalledMi_Add_FrfFixup_InPkg);
                Set_MI_Disabled(InstalledMi_Add_MfrFixup_InPkg);
                Set_MI_Disabled(InstalledMi_Add_RegLeg_InPkg);
                Set_MI_Disabled(InstalledMi_Add_DynDll_InPkg);
                Set_MI_Disabled(InstalledMi_Add_EnvVar_InPkg);
            }

        }

        /// <summary>
        /// A disabled item is hidden with Collapsed, so it takes no space in the menu; it is not
        /// greyed out in place. The brush is read from Application.Current resources, and the as
        /// cast yields null if that key holds something other than a SolidColorBrush.
        /// </summary>
        private void Set_MI_Disabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Collapsed;
            mi.FontWeight = FontWeights.UltraLight;
            mi.Foreground = Application.Current.Resources["DisabledTabsForegroundBrush"] as SolidColorBrush;
        }

        /// <summary>
        /// Reverses Set_MI_Disabled: the item becomes visible, semibold and drawn with the
        /// BasicForeground brush. Both helpers run on every menu update, so an item's look depends
        /// only on the last row inspected.
        /// </summary>
        private void Set_MI_Enabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Visible;
            mi.FontWeight = FontWeights.SemiBold;

            mi.Foreground = Application.Current.Resources["BasicForeground"] as SolidColorBrush;
        }

        #region UnC Grid ContextMenuItems

        /// <summary>
        /// Wraps the query in a wait cursor and refreshes the grid so the changed row values show.
        /// RunSingleUncPackageQuery sets and clears the cursor itself, so the cursor is already
        /// back to normal when the outer Refresh runs.
        /// </summary>
        private void UncMi_Query_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;

            RunSingleUncPackageQuery(sender, e);

            UncDataGrid.Items.Refresh();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Queries only the row at SelectedIndex, not every selected row. The bounds check covers
        /// the -1 a grid reports with no selection. Errors from QueryUncPackageItem are discarded,
        /// so a failed query leaves the row as it was and shows no message.
        /// </summary>
        void RunSingleUncPackageQuery(object sender, RoutedEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                int selectedindx = UncDataGrid.SelectedIndex;
                if (selectedindx >= 0 && selectedindx < UncDataGrid.Items.Count)
                {
                    var pItem = (UncPackageItem)UncDataGrid.Items[selectedindx];
                    pItem.QueryUncPackageItem();
                    UncDataGrid.Items.Refresh();
                }
            }
            catch
            {

            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Installs every selected row, not just the focused one. A failure shows a message box
        /// titled with that row's PackageFamilyName, and the loop carries on, so with three rows
        /// selected and one failing, the other two are still installed.
        /// </summary>
        private void UncMi_Install_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;

            foreach (var item in UncDataGrid.SelectedItems)
            {
                try
                {
                    var pItem = (UncPackageItem)item;
                    pItem.InstallUncPackageItem();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error deploying package " + ((UncPackageItem)item).PackageFamilyName);
                }
            }

            // The main window refreshes all package tabs once, after every selected row has been
            // processed, rather than once per package.
            MainWindow winMain = MainWindow.FindMainWindow(this);
            winMain.StartMajorRefresh_AllPackageTabs();

            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Uninstalls every selected row with the same per-row error handling as install. A failing
        /// row shows its PackageFamilyName in the message box title and does not stop the others.
        /// </summary>
        private void UncMi_Uninstall_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;

            foreach (var item in UncDataGrid.SelectedItems)
            {
                try
                {
                    var pItem = (UncPackageItem)item;
                    pItem.UnInstallUncPackageItem();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error uninstalling package " + ((UncPackageItem)item).PackageFamilyName);
                }
            }

            MainWindow winMain = MainWindow.FindMainWindow(this);
            winMain.StartMajorRefresh_AllPackageTabs();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Switches the main window to the installed view by checking Radio_Installed, then selects
        /// and scrolls to the deployed item matched to this package-file row. The menu shows this
        /// entry only when MatchingDeployedPackageItem is set.
        /// </summary>
        private void UncMi_JumpToIP_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = UncDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < UncDataGrid.Items.Count)
            {
                try
                {
                    MainWindow winMain = MainWindow.FindMainWindow(this);
                    winMain.Radio_Installed.IsChecked = true;

                    var pItem = (UncPackageItem)UncDataGrid.Items[selectedindx];
                    InstalledPackageDataGrid.SelectedItem = pItem.MatchingDeployedPackageItem;
                    InstalledPackageDataGrid.ScrollIntoView(pItem.MatchingDeployedPackageItem);

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Starts the external editor executable on the package file. The path is wrapped in quotes
        /// so a path with spaces stays a single argument. A start failure, such as the executable
        /// not being found, is discarded.
        /// </summary>
        private void UncMi_TMEditX_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = UncDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < UncDataGrid.Items.Count)
            {
                try
                {
                    var pItem = (UncPackageItem)UncDataGrid.Items[selectedindx];

                    var info = new ProcessStartInfo("TMEditX.exe")
                    {
                        Arguments = "\"" + pItem.PackageFilePath + "\""
                    };

                    System.Diagnostics.Process.Start(info);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Starts the same executable with two switches placed before the quoted path. For
        /// C:\Pkgs\My App.msix the argument string is /ApplyAllFixes /AutoSaveAsMsix "C:\Pkgs\My
        /// App.msix".
        /// </summary>
        private void UncMi_TMEditXAutoFix_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = UncDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < UncDataGrid.Items.Count)
            {
                try
                {
                    var pItem = (UncPackageItem)UncDataGrid.Items[selectedindx];

                    var info = new ProcessStartInfo("TMEditX.exe")
                    {
                        Arguments = "/ApplyAllFixes /AutoSaveAsMsix \"" + pItem.PackageFilePath + "\""
                    };

                    Process.Start(info);
                }
                catch
                {

                }
            }

        }

        #endregion
        #region Installed Grid ContextMenuItems

        /// <summary>
        /// Uninstalls only the row at SelectedIndex, then asks the main window to rebuild just the
        /// installed list in the background; package-file uninstall refreshes all tabs instead. The
        /// cursor is reset after the catch, so it returns to normal on success and on failure.
        /// </summary>
        private void InstalledMi_Uninstall_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    iItem.UnInstallDeployedPackageItem();
                    MainWindow winMain = MainWindow.FindMainWindow(this);
                    winMain.UpdateInstalledListInBackground();

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error uninstalling package");
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Mirror of the installed-view jump: it checks Radio_Unc to switch views, then selects and
        /// scrolls to matchedUncPackage in UncDataGrid.
        /// </summary>
        private void UncMi_JumpToUncP_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    MainWindow winMain = MainWindow.FindMainWindow(this);
                    winMain.Radio_Unc.IsChecked = true;

                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    UncDataGrid.SelectedItem = iItem.matchedUncPackage;
                    UncDataGrid.ScrollIntoView(iItem.matchedUncPackage);
                }
                catch
                {

                }
            }

        }

        private void InstalledMi_BrowseInstallFolder_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];

                    var info = new ProcessStartInfo("Explorer.exe")
                    {
                        Arguments = @iItem.InstallLocation
                    };

                    System.Diagnostics.Process.Start(info);

                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the package's per-user data folder. For a PackageFamilyName of Sample.App_x1y2z3
        /// the argument is %LOCALAPPDATA%\Packages\Sample.App_x1y2z3, with the local application
        /// data path expanded. No check is made that the folder exists.
        /// </summary>
        private void InstalledMi_BrowseUserDataFolder_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];

                    var info = new ProcessStartInfo("Explorer.exe")
                    {
                        Arguments = @Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName
                    };

                    Process.Start(info);

                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// UseShellExecute with the Open verb hands AppXManifest.xml to whatever program the shell
        /// has registered for its file type. The JSON, app installer and analysis report views
        /// below use the same pattern.
        /// </summary>
        private void InstalledMi_ViewManifest_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var info = new ProcessStartInfo(@iItem.InstallLocation + "\\AppXManifest.xml")
                    {
                        UseShellExecute = true,
                        Verb = "Open"
                    };
                    Process.Start(info);

                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// RelativeJsonPath is joined to InstallLocation with one backslash: C:\Pkg and
        /// cfg\config.json give C:\Pkg\cfg\config.json.
        /// </summary>
        private void InstalledMi_ViewJson_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var info = new ProcessStartInfo(@iItem.InstallLocation + "\\" + iItem.RelativeJsonPath)
                    {
                        UseShellExecute = true,
                        Verb = "Open"
                    };
                    Process.Start(info);
                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// InternalAppInstallerPath is joined to InstallLocation the same way and opened with the
        /// shell's handler for that file type.
        /// </summary>
        private void InstalledMi_ViewInternalAppInstaller_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var info = new ProcessStartInfo(@iItem.InstallLocation + "\\" + iItem.InternalAppInstallerPath)
                    {
                        UseShellExecute = true,
                        Verb = "Open"
                    };
                    Process.Start(info);
                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the file at InternalAnalysisPath under InstallLocation with the shell's Open verb.
        /// Errors are discarded, and the cursor is cleared afterwards.
        /// </summary>
        private void InstalledMi_ViewInternalAnalysisReport_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var info = new ProcessStartInfo(@iItem.InstallLocation + "\\" + iItem.InternalAnalysisPath)
                    {
                        UseShellExecute = true,
                        Verb = "Open"
                    };
                    System.Diagnostics.Process.Start(info);
                }
                catch
                {

                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Runs the metadata viewer outside the package on the install folder. ShowMetadata builds
        /// its argument only from its second parameter, so passing InstallLocation twice makes the
        /// install folder the one scanned.
        /// </summary>
        private void InstalledMi_Run_ViewMetadata_Pkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    ShowMetadata(iItem.InstallLocation, iItem.InstallLocation);
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Run_ViewMetadata_User_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // The WritablePackageRoot under LocalCache\Local\Microsoft in the package's
                    // data folder is tried first. If it is absent, the data folder itself is used.
                    // If neither exists, a message box reports it and the viewer is not started.
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName + "\\LocalCache\\Local\\Microsoft\\WritablePackageRoot";

                    if (!Directory.Exists(folder))
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName;

                    if (Directory.Exists(folder))
                        ShowMetadata(iItem.InstallLocation, folder);
                    else
                        MessageBox.Show("User Folder not found.", "View Metadata", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Opens cmd.exe in the package context. For package family P and first Application Id A,
        /// the PowerShell text is Invoke-CommandInDesktopPackage -PackageFamilyName P -AppId A
        /// -PreventBreakaway -Command cmd.exe. The install folder is the working directory. Nothing
        /// runs when the manifest yields no Id.
        /// </summary>
        private void InstalledMi_Run_Cmd_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

                    if (AppId != null)
                    {
                        var RunCmdInPkg = "Invoke-CommandInDesktopPackage" +
                                        " -PackageFamilyName " + iItem.PackageFamilyName +
                                        " -AppId " + AppId +
                                        " -PreventBreakaway" +
                                        " -Command cmd.exe";

                        MainWindow.PsHelperOutsideContainer(RunCmdInPkg, iItem.InstallLocation);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Same command shape as the cmd entry, with wt.exe as the command and the install folder
        /// as the working directory.
        /// </summary>
        private void InstalledMi_Run_WindowsTerminal_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

                    if (AppId != null)
                    {
                        var RunWtInPkg = "Invoke-CommandInDesktopPackage" +
                                            " -PackageFamilyName " + iItem.PackageFamilyName +
                                            " -AppId " + AppId +
                                            " -PreventBreakaway" +
                                            " -Command wt.exe";

                        MainWindow.PsHelperOutsideContainer(RunWtInPkg, iItem.InstallLocation);
                    }
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Run_Explorer_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

                    if (AppId != null)
                    {
                        // The quoting is layered. With InstallLocation C:\Pkg, the tail reads
                        // -Args \"/separate,/select "C:\Pkg\VFS"\": the escaped outer quotes hold
                        // the whole argument string, and the plain inner quotes hold the VFS path.
                        var RunExplorerInPkg = "Invoke-CommandInDesktopPackage" +
                                            " -PackageFamilyName " + iItem.PackageFamilyName +
                                            " -AppId " + AppId +
                                            " -PreventBreakaway" +
                                            " -Command explorer.exe" +
                                            " -Args \\\"" + "/separate," + "/select " + "\"" + iItem.InstallLocation + "\\VFS\"" + "\\\"";

                        MainWindow.PsHelperOutsideContainer(RunExplorerInPkg, iItem.InstallLocation);
                    }
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Unlike the other launch entries, this command has no -PreventBreakaway and uses the
        /// process's current directory as the working directory instead of the install folder.
        /// </summary>
        private void InstalledMi_Run_RegEdit_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

                    if (AppId != null)
                    {
                        var RunRegEdit = "Invoke-CommandInDesktopPackage" +
                                        " -PackageFamilyName " + iItem.PackageFamilyName +
                                        " -AppId " + AppId +
                                        " -Command Regedit.exe";

                        MainWindow.PsHelperOutsideContainer(RunRegEdit, Environment.CurrentDirectory);
                    }
                }
                catch
                {

                }
            }

        }

        private void InstalledMi_Edit_ConfigJson_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

                    // Both the Application Id and RelativeJsonPath are required. Notepad is named
                    // by a full path in escaped quotes, and the JSON path is passed in single
                    // quotes with escaped double quotes inside.
                    if (AppId != null && iItem.RelativeJsonPath != null)
                    {
                        string jsonPath = iItem.InstallLocation + "\\" + iItem.RelativeJsonPath;
                        string prefix = "Invoke-CommandInDesktopPackage" +
                                                " -PackageFamilyName " + iItem.PackageFamilyName +
                                                " -AppId " + AppId +
                                                " -Command \\\"C:\\\\Windows\\\\System32\\\\notepad.exe\\\"";

                        // The working directory is the JSON file's folder, found by cutting at the
                        // last backslash: C:\Pkg\cfg\config.json gives C:\Pkg\cfg.
                        string folder = jsonPath.Substring(0, jsonPath.LastIndexOf("\\"));
                        MainWindow.PsHelperOutsideContainer(prefix + " -Args '\\\"" + jsonPath + "\\\"'", folder);
                    }
                }
                catch
                {

                }
            }
        }



        /// <summary>
        /// Copies the two launcher executables, then four runtime files, from psfd into the install
        /// folder. Each copy is a separate PowerShell invocation run inside the package, and each
        /// helper reads the manifest again to get the Application Id.
        /// </summary>
        private void InstalledMi_Add_PsfLauncher_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];

                    InjectLaunchersDbgIntoPackage(iItem);

                    InjectRuntimeIntoPackage(iItem, "PsfRuntime32.dll");
                    InjectRuntimeIntoPackage(iItem, "PsfRuntime64.dll");
                    InjectRuntimeIntoPackage(iItem, "PsfRunDll32.exe");
                    InjectRuntimeIntoPackage(iItem, "PsfRunDll64.exe");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Add_FrfFixup_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Each fixup entry differs only in the name passed. InjectFixupIntoPackage
                    // appends 64.dll and 32.dll, so this name becomes FileRedirectionFixup64.dll
                    // and FileRedirectionFixup32.dll.
                    InjectFixupIntoPackage(iItem, "FileRedirectionFixup");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Add_MfrFixup_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Adds MfrFixup64.dll and MfrFixup32.dll, each only if present in psfd and not
                    // already in the package.
                    InjectFixupIntoPackage(iItem, "MfrFixup");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Add_RegLeg_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Adds the RegLegacyFixup DLL pair under the same existence rules as the other
                    // fixups.
                    InjectFixupIntoPackage(iItem, "RegLegacyFixup");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Add_DynDll_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Adds the DynamicLibraryFixup DLL pair under the same existence rules.
                    InjectFixupIntoPackage(iItem, "DynamicLibraryFixup");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Add_EnvVar_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Adds the EnvVarFixup DLL pair under the same existence rules.
                    InjectFixupIntoPackage(iItem, "EnvVarFixup");
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Run_ViewMetadata_Pkg_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Starts the metadata viewer from inside the package context and scans the
                    // install folder.
                    ShowMetadata_InPkg(iItem.PackageFamilyName, iItem.InstallLocation, iItem.InstallLocation);
                }
                catch
                {

                }
            }
        }

        private void InstalledMi_Run_ViewMetadata_User_InPkg_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int selectedindx = InstalledPackageDataGrid.SelectedIndex;

            if (selectedindx >= 0 && selectedindx < InstalledPackageDataGrid.Items.Count)
            {
                try
                {
                    var iItem = (DeployedPackageGenericItem)InstalledPackageDataGrid.Items[selectedindx];
                    // Uses the same folder choice as the outside-package user view, but the viewer
                    // is started inside the package through ShowMetadata_InPkg.
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName + "\\LocalCache\\Local\\Microsoft\\WritablePackageRoot";

                    if (!Directory.Exists(folder))
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName;

                    if (Directory.Exists(folder))
                        ShowMetadata_InPkg(iItem.PackageFamilyName, iItem.InstallLocation, folder);
                    else
                        MessageBox.Show("User Folder not found.", "View Metadata", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch
                {

                }
            }
        }

        private void ShowMetadata(string PackageRoot, string folder)
        {
            try
            {
                var CurrLoc = Assembly.GetExecutingAssembly().Location;
                CurrLoc = CurrLoc.Substring(0, CurrLoc.LastIndexOf('\\') + 1);

                string exeName = CurrLoc + "ViewMetadata.exe";
                string args = "\"" + folder + "/*\"";

                MainWindow.ExeHelper(exeName, args, Environment.CurrentDirectory);
            }
            catch { }
        }

        private void ShowMetadata_InPkg(string PackageFamilyName, string PackageRoot, string folder)
        {
            try
            {
                var AppId = GetFirstApplicationFromManifest(PackageRoot + "\\AppXManifest.xml");
                if (AppId != null)
                {
                    string prefix = "Invoke-CommandInDesktopPackage" +
                                                " -PackageFamilyName " + PackageFamilyName +
                                                " -AppId " + AppId;

                    var CurrLoc = Assembly.GetExecutingAssembly().Location;
                    CurrLoc = CurrLoc.Substring(0, CurrLoc.LastIndexOf('\\') + 1);
                    MainWindow.PsHelperOutsideContainer(prefix + " -Command \"" + CurrLoc + "ViewMetadata.exe\"" + " -Args '\\\"" + folder + "/*\\\" '", Environment.CurrentDirectory);
                }
            }
            catch { }
        }





        /// <summary>
        /// Copies the 64-bit build of one fixup DLL from psfd, then the 32-bit build, into the
        /// package. Each copy happens only if its source exists and the file is in neither the
        /// install folder nor the user's WritablePackageRoot. The destination passed is the install
        /// folder, so COPY keeps the source file name. If only the 32-bit source exists, only that
        /// file is copied.
        /// </summary>
        private void InjectFixupIntoPackage(DeployedPackageGenericItem iItem, string FixupName)
        {
            var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

            if (AppId != null)
            {
                Assembly currAssm = Assembly.GetExecutingAssembly();
                var CurrLoc = currAssm.Location.Substring(0, currAssm.Location.LastIndexOf("\\") + 1);

                string fixupInCurr64 = CurrLoc + "psfd\\" + FixupName + "64.dll";
                FileInfo f1 = new FileInfo(fixupInCurr64);
                FileInfo f2i64 = new FileInfo(iItem.InstallLocation + "\\" + FixupName + "64.dll");
                FileInfo f2u64 = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName + "\\LocalCache\\Local\\Microsoft\\WritablePackageRoot\\" + FixupName + "64.dll");

                if (f1.Exists && !f2i64.Exists && !f2u64.Exists)
                {
                    InjectFileIntoPackage(fixupInCurr64, iItem.InstallLocation, iItem.PackageFamilyName, AppId, iItem.InstallLocation);
                }

                string fixupInCurr32 = CurrLoc + "psfd\\" + FixupName + "32.dll";
                FileInfo f3 = new FileInfo(fixupInCurr32);
                FileInfo f2i32 = new FileInfo(iItem.InstallLocation + "\\" + FixupName + "32.dll");
                FileInfo f2u32 = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + iItem.PackageFamilyName + "\\LocalCache\\Local\\Microsoft\\WritablePackageRoot\\" + FixupName + "32.dll");

                if (f3.Exists && !f2i32.Exists && !f2u32.Exists)
                {
                    InjectFileIntoPackage(fixupInCurr32, iItem.InstallLocation, iItem.PackageFamilyName, AppId, iItem.InstallLocation);
                }

            }
        }

        /// <summary>
        /// Launchers are copied without existence checks, to full destination paths that rename
        /// them: psfd\PsfLauncher64.exe is written as PsfLauncher_Dbg64.exe in the install folder.
        /// COPY /Y replaces any file already there.
        /// </summary>
        private void InjectLaunchersDbgIntoPackage(DeployedPackageGenericItem iItem)
        {
            Assembly currAssm = Assembly.GetExecutingAssembly();
            var CurrLoc = currAssm.Location.Substring(0, currAssm.Location.LastIndexOf("\\") + 1);

            string PsfLauncherDbg64Src = CurrLoc + "psfd\\PsfLauncher64.exe";
            string PsfLauncherDbg32Src = CurrLoc + "psfd\\PsfLauncher32.exe";

            var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

            if (AppId != null)
            {
                string PsfLauncherDbg64Dest = iItem.InstallLocation + "\\PsfLauncher_Dbg64.exe";
                string PsfLauncherDbg32Dest = iItem.InstallLocation + "\\PsfLauncher_Dbg32.exe";

                InjectFileIntoPackage(PsfLauncherDbg64Src, PsfLauncherDbg64Dest, iItem.PackageFamilyName, AppId, iItem.InstallLocation);
                InjectFileIntoPackage(PsfLauncherDbg32Src, PsfLauncherDbg32Dest, iItem.PackageFamilyName, AppId, iItem.InstallLocation);
            }
        }

        /// <summary>
        /// Copies one psfd file into the install folder under the same name, with no existence
        /// check. COPY /Y replaces a file already present.
        /// </summary>
        private void InjectRuntimeIntoPackage(DeployedPackageGenericItem iItem, string filename)
        {
            Assembly currAssm = Assembly.GetExecutingAssembly();
            var CurrLoc = currAssm.Location.Substring(0, currAssm.Location.LastIndexOf("\\") + 1);

            string RuntimeSrc = CurrLoc + "psfd\\" + filename;

            var AppId = GetFirstApplicationFromManifest(iItem.InstallLocation + "\\AppXManifest.xml");

            if (AppId != null)
            {
                string RuntimeDest = iItem.InstallLocation + "\\" + filename;

                InjectFileIntoPackage(RuntimeSrc, RuntimeDest, iItem.PackageFamilyName, AppId, iItem.InstallLocation);
            }
        }

        /// <summary>
        /// Runs cmd COPY inside the package through PowerShell. With source S and destination D,
        /// the Args part reads \"/c COPY /Y `\"S`\" `\"D`\"\". The backtick is PowerShell's escape
        /// character, so each path keeps its quotes through both quoting layers and may contain
        /// spaces.
        /// </summary>
        private void InjectFileIntoPackage(string source, string dest, string PackageFamilyName, string AppID, string CurrDir)
        {
            string prefix = "Invoke-CommandInDesktopPackage";
            prefix += " -PackageFamilyName " + PackageFamilyName;
            prefix += " -AppId " + AppID;
            prefix += " -PreventBreakaway";
            prefix += " -Command cmd.exe";
            prefix += " -Args \\\"";

            string copyCMD = prefix + "/c COPY /Y `\\\"" + source + "`\\\"" + " `\\\"" + dest + "`\\\"";
            copyCMD += "\\\"";

            MainWindow.PsHelperOutsideContainer(copyCMD, CurrDir);
        }

        /// <summary>
        /// Returns the Id attribute of the first element named Application, matched by name as
        /// written in the file. If the file cannot be loaded, has no such element, or the first one
        /// has no Id attribute (the null Value lookup throws), the catch leaves AppId null. Every
        /// caller then skips its action.
        /// </summary>
        private string GetFirstApplicationFromManifest(string filename)
        {
            string AppId = null;
            try
            {
                XmlDocument manxml = new XmlDocument();
                manxml.Load(filename);
                var apps = manxml.GetElementsByTagName("Application");
                foreach (XmlNode app in apps)
                {
                    if (app.Attributes != null)
                    {
                        AppId = app.Attributes["Id"].Value;
                        return AppId;
                    }
                }

            }
            catch { }

            return AppId;
        }

        /// <summary>
        /// Returns true as soon as an element named uap10:Extension has Category
        /// windows.installedLocationVirtualization. The match is on the prefixed name as written,
        /// so the same element under a different prefix is not found. A load failure returns false.
        /// </summary>
        internal bool DoesManifestHaveIlv(string filename)
        {
            try
            {
                XmlDocument manxml = new XmlDocument();
                manxml.Load(filename);
                var nodes = manxml.GetElementsByTagName("uap10:Extension");
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes != null)
                    {
                        if (node.Attributes["Category"].Value == "windows.installedLocationVirtualization")
                        {

                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Puts a backtick before each space for a PowerShell command line: My App becomes My\`
        /// App, with a backslash, a backtick and then the space.
        /// </summary>
        private string EscapeSpaces(string input)
        {
            return input.Replace(" ", "\\` ");
        }

        #endregion
        #endregion Context Menu Handling

        /// <summary>
        /// Refreshes the TreeView that is the second child of the clicked button's parent Grid,
        /// then the installed grid, so both re-read their bound data. A different layout makes the
        /// cast return null and the call throw.
        /// </summary>
        private void Treeview_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = InstalledPackageDataGrid.SelectedItem;

            var grid = button.Parent as Grid;
            TreeView treeView = grid.Children[1] as TreeView;

            var itm = treeView.Items[0];
            treeView.Items.Refresh();
            InstalledPackageDataGrid.Items.Refresh();
        }


        // Opens the analysis report stored inside the package file
        private void AppReportButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button's DataContext is expected to be the package file path as a string. Any
            // other DataContext gives null, ZipFile.Open then throws, and the outer catch absorbs
            // it.
            string packageFilePath = (sender as Button).DataContext as string;

            // A package file that cannot be opened, corrupt or locked, shows no report.
            try
            {
                using (ZipArchive archive = ZipFile.Open(packageFilePath, ZipArchiveMode.Read))
                {
                    // Every entry whose name ends with AnalysisReport.xml is opened, so a package
                    // holding two such entries opens two viewers. Name is the file part of the
                    // entry path, so folders inside the archive do not affect the match.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        try
                        {
                            if (entry.Name.EndsWith("AnalysisReport.xml", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    // Each report is written to a new random temp file name ending
                                    // in .xml, which gives the shell a real file whose extension
                                    // it can associate with a viewer.
                                    string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
                                    using (Stream stream = entry.Open())
                                    {
                                        using (FileStream fileStream = new FileStream(tempPath, FileMode.Create))
                                        {
                                            stream.CopyTo(fileStream);
                                        }
                                    }
                                    var info = new ProcessStartInfo(@tempPath)
                                    {
                                        UseShellExecute = true,
                                        Verb = "Open"
                                    };
                                    System.Diagnostics.Process.Start(info);
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        private void Button_SearchReports_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The button stays disabled for the whole scan and is re-enabled only after the count
            // and grid are updated.
            Button_SearchReports.IsEnabled = false;
            var matchCount = 0;
            foreach (UncPackageItem item in UncDataGrid.ItemsSource)
            {
                // Flags are reset before each search, so rows marked by an earlier search are
                // cleared, including rows whose file no longer exists.
                item.MatchesReportSearch = false;

                if (File.Exists(item.PackageFilePath))
                {
                    // A package file that cannot be opened, corrupt or locked, is skipped.
                    try
                    {
                        using (ZipArchive archive = ZipFile.Open(item.PackageFilePath, ZipArchiveMode.Read))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                try
                                {
                                    if (entry.Name.EndsWith("AnalysisReport.xml", StringComparison.OrdinalIgnoreCase))
                                    {
                                        try
                                        {
                                            using (Stream stream = entry.Open())
                                            using (TextReader tr = new StreamReader(stream))
                                            {
                                                // Case-insensitive substring search over the whole
                                                // report text. An empty search box matches every
                                                // package that has a report, because IndexOf with an
                                                // empty string returns 0.
                                                if (tr.ReadToEnd().IndexOf(TextBox_SearchReports.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                                                {
                                                    item.MatchesReportSearch = true;
                                                    matchCount++;
                                                }
                                            }
                                        }
                                        catch { }
                                        // Only the first report entry in each package is searched:
                                        // break ends the entry loop whether that entry matched or
                                        // could be read. matchCount therefore counts packages, not
                                        // entries.
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
            }
            // With three matching packages the text becomes " 3 found "; with none the count is
            // hidden rather than showing zero.
            if (matchCount > 0)
            {
                TextBlock_SearchCount.Text = " " + matchCount.ToString() + " found ";
                TextBlock_SearchCount.Visibility = Visibility.Visible;
            }
            else
                TextBlock_SearchCount.Visibility = Visibility.Collapsed;

            Mouse.OverrideCursor = null;
            Button_SearchReports.IsEnabled = true;
            // Refresh makes the grid re-read MatchesReportSearch for every row, since the flags
            // were changed on the items directly.
            UncDataGrid.Items.Refresh();
        }

        private void UncDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // The search panel is shown only while the package-file grid has focus, because the
            // search runs over UncDataGrid rows only.
            Grid_SearchReports.Visibility = Visibility.Visible;
        }

        private void InstalledPackageDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving to the installed grid hides the search panel again.
            Grid_SearchReports.Visibility = Visibility.Collapsed;
        }

        private void TextBox_SearchReports_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key released in the search box hides the last count, so a count is never shown
            // next to search text it was not computed for.
            TextBlock_SearchCount.Visibility = Visibility.Collapsed;
        }
    }
}
