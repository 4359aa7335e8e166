/*
 * Drives a WPF list of App Installer entries. It keeps the base grid and the data grids sized to
 * the control, keeps the row selection in step with the selected cell, and shows or hides the Edit
 * and Install context-menu items depending on whether the selected entry has a file path. The New
 * and Edit actions give an item and the main window's package and bundle lists to the embedded
 * editor, which then takes the grid's place. Install builds an Add-AppXPackage command for the
 * selected file, runs it through the main window's helper, and then has the main window refresh
 * its App Installer data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MSIXDeploy.UserControls
{
    public partial class UC_AppInstallerList : UserControl
    {
        public UC_AppInstallerList()
        {
            InitializeComponent();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Giving the base grid the control's new size raises the base grid's own SizeChanged,
            // which then sizes the data grids, so a resize passes down in two steps.
            this.UC_AppInstallerList_BaseGrid.Height = e.NewSize.Height;
            this.UC_AppInstallerList_BaseGrid.Width = e.NewSize.Width;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UC_AppInstallerList_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.AppInstallerFileDataGrid.Height = e.NewSize.Height;
            this.AppInstallerFileDataGrid.Width = e.NewSize.Width;

            // The installed grid is sized only when it exists, and then it gets the same full area
            // as the file grid.
            if (AppInstallerInstalledDataGrid != null)
            {
                this.AppInstallerInstalledDataGrid.Height = e.NewSize.Height;
                this.AppInstallerInstalledDataGrid.Width = e.NewSize.Width;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppInstallerFileDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Sizes the file grid from its parent's actual size. The cast requires the parent
                // to be a Grid, and any failure is swallowed by the catch, which leaves the size
                // as it was.
                double h = ((Grid)this.AppInstallerFileDataGrid.Parent).ActualHeight;
                double w = ((Grid)this.AppInstallerFileDataGrid.Parent).ActualWidth;

                if (h > 0)
                    h -= 0.0;
                if (w > 0)
                    w -= 0.0;

                this.AppInstallerFileDataGrid.Height = h;
                this.AppInstallerFileDataGrid.Width = w;
            }
            catch { return; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppInstallerInstalledDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Intentional no-op
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppInstallerFileDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // An empty grid has no row to act on, so the menu state is left unchanged.
                if (this.AppInstallerFileDataGrid.Items.Count == 0) { return; }

                if (this.AppInstallerFileDataGrid.SelectedCells.Count > 0)
                {
                    // Only the first selected cell is used. Its row item is copied into
                    // SelectedItem so that SelectedIndex, which the Edit and Install handlers
                    // read, points at that row.
                    DataGridCellInfo cell = this.AppInstallerFileDataGrid.SelectedCells[0];

                    // This is a direct cast, so a row that is not an UncAppInstallerItem throws,
                    // the catch swallows it, and the menu is not updated.
                    UncAppInstallerItem cItem = (UncAppInstallerItem)cell.Item;

                    this.AppInstallerFileDataGrid.SelectedItem = cItem;

                    AppInstallerFile_UpdateContextMenuItems(cItem);
                }
            }
            catch { }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppInstallerInstalledDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Intentional no-op
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void DG_AppInstallerFile_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.AppInstallerFileDataGrid.Items.Count == 0) { return; }

                DataGrid dataGrid = sender as DataGrid;

                if (dataGrid.SelectedCells.Count > 0)
                {
                    // Unlike the cast in the selection handler, `as` gives null for a row of
                    // another type. A null item then disables Edit and Install instead of
                    // throwing. A null sender throws and is swallowed.
                    UncAppInstallerItem uItem = dataGrid.SelectedCells[0].Item as UncAppInstallerItem;

                    dataGrid.SelectedItem = uItem;

                    AppInstallerFile_UpdateContextMenuItems(uItem);

                    // Opens the grid's context menu at the mouse pointer instead of the default
                    // placement.
                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch { }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void DG_AppInstallerInstalled_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Intentional no-op
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppInstallerFile_UpdateContextMenuItems(UncAppInstallerItem item)
        {
            // Edit and Install need a file path, so both are offered only when the item exists and
            // its FullFilePath is set. New is not changed here.
            if (item != null && item.FullFilePath != null)
            {
                Set_MI_Enabled(AiMi_Edit);
                Set_MI_Enabled(AiMi_Install);
            }
            else
            {
                Set_MI_Disabled(AiMi_Edit);
                Set_MI_Disabled(AiMi_Install);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void Set_MI_Disabled(MenuItem mi)
        {
            // A disabled item is also collapsed, so it disappears from the menu instead of showing
            // greyed out.
            mi.IsEnabled = false;
            mi.Visibility = Visibility.Collapsed;
            mi.FontWeight = FontWeights.UltraLight;
            // The brush comes from the application resources. If the key is missing or the
            // resource is not a SolidColorBrush, `as` gives null.
            mi.Foreground = Application.Current.Resources["DisabledTabsForegroundBrush"] as SolidColorBrush;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void Set_MI_Enabled(MenuItem mi)
        {
            mi.IsEnabled = true;
            mi.Visibility = Visibility.Visible;
            mi.FontWeight = FontWeights.SemiBold;
            mi.Foreground = Application.Current.Resources["BasicForeground"] as SolidColorBrush;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AiMi_New_MouseClick(object sender, RoutedEventArgs e)
        {
            // Builds a blank item around a new AppInstaller created with null and hands it to the
            // same editor that Edit uses.
            UncAppInstallerItem uncITem = new UncAppInstallerItem();
            uncITem.appInstaller = new AppInstaller.AppInstaller(null);

            MainWindow mw = MainWindow.FindMainWindow(this);

            // This handler has no try/catch, so an exception from finding the main window or
            // initializing the editor leaves the handler and the grid stays visible.
            this.UcAppInstallerEditorImpl.InitializeFields(uncITem, mw.UncPackageItemList, mw.UncBundleItemList);

            // Hiding the grid and showing the editor makes the editor replace the list in the same
            // space.
            this.AppInstallerFileDataGrid.Visibility = Visibility.Collapsed;
            this.UcAppInstallerEditorImpl.Visibility = Visibility.Visible;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AiMi_Edit_MouseClick(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. The range check rejects that value and
            // also any index past the end of Items.
            int cIndex = this.AppInstallerFileDataGrid.SelectedIndex;

            if (cIndex < this.AppInstallerFileDataGrid.Items.Count && cIndex >= 0)
            {
                try
                {
                    UncAppInstallerItem uncITem = (UncAppInstallerItem)this.AppInstallerFileDataGrid.Items[cIndex];

                    MainWindow mw = MainWindow.FindMainWindow(this);

                    this.UcAppInstallerEditorImpl.InitializeFields(uncITem, mw.UncPackageItemList, mw.UncBundleItemList);

                    this.AppInstallerFileDataGrid.Visibility = Visibility.Collapsed;
                    this.UcAppInstallerEditorImpl.Visibility = Visibility.Visible;
                }
                catch { }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AiMi_Install_MouseClick(object sender, RoutedEventArgs e)
        {
            int cIndex = this.AppInstallerFileDataGrid.SelectedIndex;

            if (cIndex < this.AppInstallerFileDataGrid.Items.Count && cIndex >= 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    UncAppInstallerItem aiItem = (UncAppInstallerItem)this.AppInstallerFileDataGrid.Items[cIndex];
                    string filePath = aiItem.FullFilePath;
                    // Single quotes in the path are doubled, which is how PowerShell escapes them
                    // inside a single-quoted string. For example, C:\a'b.appinstaller becomes
                    // 'C:\a''b.appinstaller'. A null path becomes an empty string, which gives
                    // -Path ''.
                    string psCommand = @"Add-AppXPackage -AppInstallerFile -Path '" + (filePath ?? string.Empty).Replace("'", "''") + "'";
                    // A false result only shows an error message, and the code still goes on to
                    // the refresh.
                    if (!MainWindow.PsHelperOutsideContainer(psCommand, Environment.CurrentDirectory))
                    {
                        MessageBox.Show("Add-AppXPackage did not succeed for " + filePath, "Error installing AppInstaller file");
                    }

                    // The refresh runs after success and after a reported failure, but not when an
                    // earlier line throws.
                    MainWindow mw = MainWindow.FindMainWindow(this);
                    mw.MasterAppInstallerRefresh();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error installing AppInstaller file");
                }
                // The wait cursor is reset after the catch, so it is cleared whether the install
                // succeeded, returned false or threw.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
