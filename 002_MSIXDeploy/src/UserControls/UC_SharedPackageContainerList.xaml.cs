/*
 * Shows two grids of shared package containers and drives their context menus: one grid of
 * container definition files and one of installed containers. Selecting a cell or releasing the
 * right mouse button selects the whole row and recomputes which menu items show. That choice
 * depends on IsSpcFeatureSupported, which SetIsFeatureSupported sets. Edit copies the chosen file
 * item into the main window, loads the copy into the editor control and swaps the visible panels.
 * Install and both uninstall paths call static Ps_ methods on MainWindow and then refresh the
 * shared container tab. Sizing handlers pass the control's size to the base grid and both data
 * grids.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MSIXDeploy.UserControls
{
    /// <summary>
    /// Interaction logic for UC_SharedPackageContainerList.xaml
    /// </summary>
    public partial class SharedPackageContainerList : UserControl
    {
        #region variables

        // only try to uninstall or install when the feature is supported
        private bool IsSpcFeatureSupported;

        #endregion variables

        public SharedPackageContainerList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Until this is called the flag keeps its default of false. In that state install and
        /// uninstall do nothing, and their menu items are hidden.
        /// </summary>
        public void SetIsFeatureSupported(bool isSupported)
        {
            IsSpcFeatureSupported = isSupported;
        }

        /// <summary>
        /// Makes the row of the first selected cell the SelectedItem, so the menu handlers, which
        /// read SelectedIndex, act on that row.
        /// </summary>
        private void SharedPackageContainerFileDataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            try
            {
                // An empty grid returns early. The catch below swallows any exception, such as the
                // cast failing when the cell's item is not a SharedPackageContainerFileItem.
                if (this.SharedPackageContainerFileDataGrid.Items.Count == 0) { return; }
                if (this.SharedPackageContainerFileDataGrid.SelectedCells.Count > 0)
                {
                    var cell_info = this.SharedPackageContainerFileDataGrid.SelectedCells[0];
                    var item = (SharedPackageContainerFileItem)cell_info.Item;
                    this.SharedPackageContainerFileDataGrid.SelectedItem = item;

                    // Update Context Menu Items
                    SharedPackageContainerFile_UpdateContextMenuItems(item);
                }
            }
            catch
            {
                // a survivable exception during a sor operation, carry on
            }
        }

        /// <summary>
        /// Does the same row selection and menu update as the cell handler, then places the context
        /// menu at the mouse pointer. The as-cast gives null for a row of another type, and the
        /// menu update treats null as no row chosen.
        /// </summary>
        private void DG_SharedPackageContainerFile_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.SharedPackageContainerFileDataGrid.Items.Count == 0) { return; }
                DataGrid dataGrid = sender as DataGrid;
                // The as-cast on sender gives null if it is not a DataGrid; the resulting
                // exception lands in the catch.
                if (dataGrid.SelectedCells.Count > 0)
                {
                    var item = dataGrid.SelectedCells[0].Item as SharedPackageContainerFileItem;
                    dataGrid.SelectedItem = item;

                    // Update Context Menu Items
                    SharedPackageContainerFile_UpdateContextMenuItems(item);

                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch
            {
                // a survivable exception during a sort operation, carry on
            }
        }
        private void SpgMi_Edit_MouseClick(object sender, RoutedEventArgs e)
        {
            int selectedIndex = this.SharedPackageContainerFileDataGrid.SelectedIndex;
            // Acts only when a row is selected; -1 and out-of-range indexes do nothing.
            if (selectedIndex >= 0 && selectedIndex < this.SharedPackageContainerFileDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow mainWindow = MainWindow.FindMainWindow(this);
                // Items is read by index, so the row matches what the grid shows in its current
                // sort order.
                var item = this.SharedPackageContainerFileDataGrid.Items[selectedIndex] as SharedPackageContainerFileItem;

                // this creates a new object so that the origonal is preserved
                mainWindow.SharedPackageContainerItem_UnderEdit = new();
                // The main window's SharedPackageContainerItem_UnderEdit holds the copy. The
                // editor then receives that copy together with the main window's UNC package list.
                mainWindow.SharedPackageContainerItem_UnderEdit.CloneFrom(item);
                mainWindow.uc_sharedPackageContainerEditor.InitializeFields(mainWindow.SharedPackageContainerItem_UnderEdit, mainWindow.UncPackageItemList);

                // flip visibility on the dock panels
                mainWindow.SharedPackageContainerHolder.Visibility = Visibility.Collapsed;
                // Both list-view parts are collapsed before the edit-view header and editor holder
                // are made visible, so only one view shows at a time.
                mainWindow.TabSPCHeaderRowInListView.Visibility = Visibility.Collapsed;

                mainWindow.TabSPCHeaderRowInEditView.Visibility = Visibility.Visible;
                mainWindow.SharedPackagedContainerEditorHolder.Visibility = Visibility.Visible;

                // The wait cursor is cleared before the refresh below starts.
                Mouse.OverrideCursor = null;

                // Since this could change the list of packages that applied to content, must refresh it all
                mainWindow.StartMajorRefresh_AllPackageTabs();
            }
        }
        private void SpgMi_Install_MouseClick(object sender, RoutedEventArgs e)
        {
            // only enabled when feature is supported
            if (this.IsSpcFeatureSupported)
            {
                // Same selection rule as Edit: a missing or out-of-range selection does nothing.
                int selectedIndex = this.SharedPackageContainerFileDataGrid.SelectedIndex;
                if (selectedIndex >= 0 && selectedIndex < this.SharedPackageContainerFileDataGrid.Items.Count)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    var item = this.SharedPackageContainerFileDataGrid.Items[selectedIndex] as SharedPackageContainerFileItem;
                    // Installs from the selected file's full path, passing three false flags, then
                    // refreshes the shared container tab so the installed grid and menu state
                    // reflect the result.
                    MainWindow.Ps_AddSharedPackageContainers(item.FullFilePath, false, false, false);
                    MainWindow mainWindow = MainWindow.FindMainWindow(this);
                    mainWindow.StartMajorRefresh_TabSharedContainers();
                    Mouse.OverrideCursor = null;
                }
            }
        }
        private void SharedPackageContainerInstalledDataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            try
            {
                // Mirrors the file grid handler but casts rows to
                // SharedPackageContainerInstalledItem.
                if (this.SharedPackageContainerInstalledDataGrid.Items.Count == 0) { return; }
                if (this.SharedPackageContainerInstalledDataGrid.SelectedCells.Count > 0)
                {
                    var cell_info = this.SharedPackageContainerInstalledDataGrid.SelectedCells[0];
                    var item = (SharedPackageContainerInstalledItem)cell_info.Item;
                    this.SharedPackageContainerInstalledDataGrid.SelectedItem = item;

                    // Update Context Menu Items
                    SharedPackageContainerInstalled_UpdateContextMenuItems(item);
                }
            }
            catch
            {
                // a survivable exception during a sor operation, carry on
            }
        }

        private void DG_SharedPackageContainerInstalled_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An empty installed grid returns before any cast or selection change.
                if (this.SharedPackageContainerInstalledDataGrid.Items.Count == 0) { return; }
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid.SelectedCells.Count > 0)
                {
                    var item = dataGrid.SelectedCells[0].Item as SharedPackageContainerInstalledItem;
                    dataGrid.SelectedItem = item;

                    // Update Context Menu Items
                    SharedPackageContainerInstalled_UpdateContextMenuItems(item);

                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch
            {
                // a survivable exception during a sort operation, carry on
            }
        }
        /// <summary>
        /// Uninstalls from the file grid, using the name of the installed container matched to the
        /// selected file rather than the file itself.
        /// </summary>
        private void SpgMi_Uninstall_MouseClick(object sender, RoutedEventArgs e)
        {
            // only enabled when feature is supported
            if (this.IsSpcFeatureSupported)
            {
                int selectedIndex = this.SharedPackageContainerFileDataGrid.SelectedIndex;
                if (selectedIndex >= 0 && selectedIndex < this.SharedPackageContainerFileDataGrid.Items.Count)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        var item = this.SharedPackageContainerFileDataGrid.Items[selectedIndex] as SharedPackageContainerFileItem;
                        // Any exception from the lookup or the removal is swallowed, including the
                        // one raised when the file has no MatchingInstalledItem. The tab is still
                        // refreshed and the cursor reset afterwards.
                        MainWindow.Ps_RemoveSharedPackageContainers(item.MatchingInstalledItem.Name, false, false);
                    }
                    catch
                    {
                        // eat it
                    }
                    MainWindow mainWindow = MainWindow.FindMainWindow(this);
                    mainWindow.StartMajorRefresh_TabSharedContainers();
                    Mouse.OverrideCursor = null;
                }
            }
        }
        /// <summary>
        /// Uninstalls from the installed grid, using the row's own Name. The flow is the same as
        /// SpgMi_Uninstall_MouseClick: swallow any exception, refresh the tab, reset the cursor.
        /// </summary>
        private void SpgMi_Uninstall2_MouseClick(object sender, RoutedEventArgs e)
        {
            // only enabled when feature is supported
            if (this.IsSpcFeatureSupported)
            {
                int selectedIndex = this.SharedPackageContainerInstalledDataGrid.SelectedIndex;
                if (selectedIndex >= 0 && selectedIndex < this.SharedPackageContainerInstalledDataGrid.Items.Count)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        var item = this.SharedPackageContainerInstalledDataGrid.Items[selectedIndex] as SharedPackageContainerInstalledItem;
                        MainWindow.Ps_RemoveSharedPackageContainers(item.Name, false, false);
                    }
                    catch
                    {
                        // eat it
                    }
                    MainWindow mainWindow = MainWindow.FindMainWindow(this);
                    mainWindow.StartMajorRefresh_TabSharedContainers();
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// A row counts as present only when it has a non-null FullFilePath. With the feature
        /// supported, exactly one of Install or Uninstall is shown, chosen by whether the file has
        /// a matching installed container. Without support, both are hidden and the header gets a
        /// tooltip. With no row, Edit and Install are hidden while Uninstall keeps whatever state
        /// it had.
        /// </summary>
        private void SharedPackageContainerFile_UpdateContextMenuItems(SharedPackageContainerFileItem item)
        {
            if (item != null && item.FullFilePath != null)
            {
                Set_MI_Enabled(this.SpgMi_Edit);
                if (this.IsSpcFeatureSupported)
                {
                    // A null MatchingInstalledItem means no installed container corresponds to
                    // this file, so only Install is offered.
                    if (item.MatchingInstalledItem == null)
                    {
                        Set_MI_Enabled(this.SpgMi_Install);
                        Set_MI_Disabled(this.SpgMi_Uninstall);
                    }
                    else
                    {
                        Set_MI_Disabled(this.SpgMi_Install);
                        Set_MI_Enabled(this.SpgMi_Uninstall);
                    }
                }
                else
                {
                    // The tooltip is set here and is not cleared in any other branch shown, so it
                    // stays once set.
                    this.SpgMi_Header1.ToolTip = "Feature not supported on this OS";
                    Set_MI_Disabled(this.SpgMi_Install);
                    Set_MI_Disabled(this.SpgMi_Uninstall);
                }
            }
            else
            {
                Set_MI_Disabled(this.SpgMi_Edit);
                Set_MI_Disabled(this.SpgMi_Install);
            }
        }
        /// <summary>
        /// Only SpgMi_Uninstall2 belongs to the installed grid's menu; it shows whenever a row is
        /// present.
        /// </summary>
        private void SharedPackageContainerInstalled_UpdateContextMenuItems(SharedPackageContainerInstalledItem item)
        {
            if (item != null)
            {
                Set_MI_Enabled(this.SpgMi_Uninstall2);
            }
            else
            {
                Set_MI_Disabled(this.SpgMi_Uninstall2);
            }
        }

        #region MenuItem-Helpers
        /// <summary>
        /// Disabled items are also collapsed, so they vanish from the menu. The brush comes from
        /// application resources, and the as-cast gives null if the key holds something other than
        /// a SolidColorBrush.
        /// </summary>
        private void Set_MI_Disabled(MenuItem mi)
        {
            mi.IsEnabled = false;
            mi.Visibility = Visibility.Collapsed;
            mi.FontWeight = FontWeights.UltraLight;
            mi.Foreground = Application.Current.Resources["DisabledTabsForegroundBrush"] as SolidColorBrush;
        }

        /// <summary>
        /// Reverses Set_MI_Disabled. Visibility and IsEnabled are always set together, so a shown
        /// item is always clickable.
        /// </summary>
        private void Set_MI_Enabled(MenuItem mi)
        {
            mi.IsEnabled = true;
            mi.Visibility = Visibility.Visible;
            mi.FontWeight = FontWeights.SemiBold;
            mi.Foreground = Application.Current.Resources["BasicForeground"] as SolidColorBrush;
        }
        #endregion MenuItem-Helpers

        #region Automated-Sizing
        /// <summary>
        /// Start of the sizing chain: the base grid takes the control's full size.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.sharedPackageContainerList_BaseGrid.Height = e.NewSize.Height;
            this.sharedPackageContainerList_BaseGrid.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Both data grids are given the full size of the base grid.
        /// </summary>
        private void sharedPackageContainerList_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SharedPackageContainerFileDataGrid.Height = e.NewSize.Height;
            this.SharedPackageContainerFileDataGrid.Width = e.NewSize.Width;
            this.SharedPackageContainerInstalledDataGrid.Height = e.NewSize.Height;
            this.SharedPackageContainerInstalledDataGrid.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Sizes from the parent Grid's actual size. If the parent is not a Grid, the cast throws
        /// and the catch ignores it. Setting Height and Width here can raise SizeChanged again only
        /// if the size actually changes.
        /// </summary>
        private void SharedPackageContainerFileDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double workingHeight = ((Grid)(this.SharedPackageContainerFileDataGrid.Parent)).ActualHeight;
                double workingWidth = ((Grid)(this.SharedPackageContainerFileDataGrid.Parent)).ActualWidth;

                if (workingHeight > 0.0)
                {
                    workingHeight -= 0.0;
                }
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.SharedPackageContainerFileDataGrid.Height = workingHeight;
                this.SharedPackageContainerFileDataGrid.Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }

        /// <summary>
        /// Same sizing as the file grid handler, applied to the installed grid from its own parent.
        /// </summary>
        private void SharedPackageContainerInstalledDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double workingHeight = ((Grid)(this.SharedPackageContainerInstalledDataGrid.Parent)).ActualHeight;
                double workingWidth = ((Grid)(this.SharedPackageContainerInstalledDataGrid.Parent)).ActualWidth;

                if (workingHeight > 0.0)
                {
                    workingHeight -= 0.0;
                }
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.SharedPackageContainerInstalledDataGrid.Height = workingHeight;
                this.SharedPackageContainerInstalledDataGrid.Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }

        #endregion Automated-Sizing
    }
}
