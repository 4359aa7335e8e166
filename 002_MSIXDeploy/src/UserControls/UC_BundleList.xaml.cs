/*
 * Drives a WPF list of bundles. It keeps the base grid and the data grid sized to the control,
 * keeps the selected row in step with the selected cell, and shows either an install or an
 * uninstall context-menu item depending on whether the selected bundle is deployed. The install
 * and uninstall actions work on the row at SelectedIndex, which the selection and right-click
 * handlers keep on the clicked row. After either action, the main window refreshes every package
 * tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MSIXDeploy.UserControls
{
    public partial class UC_BundleList : UserControl
    {
        public UC_BundleList()
        {
            InitializeComponent();
        }
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Setting the base grid's size raises its SizeChanged, which in turn sizes the data
            // grid.
            this.UC_BundleList_BaseGrid.Height = e.NewSize.Height;
            this.UC_BundleList_BaseGrid.Width = e.NewSize.Width;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UC_BundleList_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UncBundleDataGrid.Height = e.NewSize.Height;
            this.UncBundleDataGrid.Width = e.NewSize.Width;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UncBundleDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Requires the data grid's parent to be a Grid. Any failure here is swallowed and
                // the grid keeps its previous size.
                double h = ((Grid)this.UncBundleDataGrid.Parent).ActualHeight;
                double w = ((Grid)this.UncBundleDataGrid.Parent).ActualWidth;

                if (h > 0)
                    h -= 0.0;
                if (w > 0)
                    w -= 0.0;

                this.UncBundleDataGrid.Height = h;
                this.UncBundleDataGrid.Width = w;
            }
            catch { return; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UncBundleDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // This handler has no empty-Items check. When no cells are selected, nothing
                // happens.
                if (this.UncBundleDataGrid.SelectedCells.Count > 0)
                {
                    DataGridCellInfo cell = this.UncBundleDataGrid.SelectedCells[0];

                    // Copying the first cell's row into SelectedItem keeps SelectedIndex on that
                    // row for the install and uninstall handlers. A failed cast is swallowed by
                    // the catch.
                    UncBundleItem bItem = (UncBundleItem)cell.Item;

                    this.UncBundleDataGrid.SelectedItem = bItem;

                    UncBundles_UpdateContextMenuItems(bItem);
                }
            }
            catch { }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void DG_UncBundles_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;

                if (dataGrid.SelectedCells.Count > 0)
                {
                    // A row that is not an UncBundleItem gives null here. Reading IsDeployed on it
                    // inside the menu update then throws, the catch swallows it, and the menu
                    // stays as it was.
                    UncBundleItem uItem = dataGrid.SelectedCells[0].Item as UncBundleItem;

                    dataGrid.SelectedItem = uItem;

                    UncBundles_UpdateContextMenuItems(uItem);

                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                }
            }
            catch { }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UncBundles_UpdateContextMenuItems(UncBundleItem bItem)
        {
            // Exactly one of the two items is visible. Any value other than IsDeployed true offers
            // install, and true offers uninstall.
            if (bItem.IsDeployed == true)
            {
                UncBMi_InstallBundle.Visibility = Visibility.Collapsed; ;
                UncBMi_UninstallBundle.Visibility = Visibility.Visible;
            }
            else
            {
                UncBMi_InstallBundle.Visibility = Visibility.Visible;
                UncBMi_UninstallBundle.Visibility = Visibility.Collapsed;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UncBMi_Install_MouseClick(object sender, RoutedEventArgs e)
        {
            // An index of -1 (no selection) or one past the end skips both the action and the
            // cursor change.
            int cIndex = this.UncBundleDataGrid.SelectedIndex;

            if (cIndex < this.UncBundleDataGrid.Items.Count && cIndex >= 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    UncBundleItem bItem = (UncBundleItem)this.UncBundleDataGrid.Items[cIndex];
                    bItem.InstallUncBundleItem();

                    MainWindow mw = MainWindow.FindMainWindow(this);
                    // The refresh runs only if InstallUncBundleItem returns without throwing. An
                    // exception goes straight to the message box and skips the refresh.
                    mw.StartMajorRefresh_AllPackageTabs();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error deploying bundle.");
                }
                // The cursor is cleared after the catch, so the wait cursor does not stay on after
                // an error.
                Mouse.OverrideCursor = null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UncBMi_Uninstall_MouseClick(object sender, RoutedEventArgs e)
        {
            int cIndex = this.UncBundleDataGrid.SelectedIndex;

            if (cIndex < this.UncBundleDataGrid.Items.Count && cIndex >= 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    UncBundleItem bItem = (UncBundleItem)this.UncBundleDataGrid.Items[cIndex];
                    // Works like install: uninstall, then refresh all package tabs, and any
                    // exception is shown in a message box instead of the refresh.
                    bItem.UnInstallUncBundleItem();

                    MainWindow mw = MainWindow.FindMainWindow(this);
                    mw.StartMajorRefresh_AllPackageTabs();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error removing bundle.");
                }
                Mouse.OverrideCursor = null;
            }
        }
    }
}
