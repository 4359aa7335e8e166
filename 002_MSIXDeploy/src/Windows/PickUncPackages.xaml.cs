/*
 * Shows a given list of package items in a data grid for the user to select from, either one row
 * or many, as chosen by the constructor flag. Size changes are passed down step by step. The
 * window's size sets PrimaryGrid's size with a margin taken off, PrimaryGrid sets UncDataGrid's
 * size with room left below it, and UncDataGrid reapplies its own new size. The Select button only
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MSIXDeploy.Windows
{
    /// <summary>
    /// Interaction logic for PickUncPackages.xaml
    /// </summary>
    public partial class PickUncPackages : Window
    {
        List<UncPackageItem> UncPackageItemList;

        public PickUncPackages(List<UncPackageItem> uncPackageItemList, bool SingleSelectionMode = false)
        {
            InitializeComponent();

            UncPackageItemList = uncPackageItemList;
            // The grid is bound to the caller's own list, not a copy, so the rows it shows are
            // those list objects.
            UncDataGrid.ItemsSource = UncPackageItemList;

            if (SingleSelectionMode)
            {
                UncDataGrid.SelectionMode = DataGridSelectionMode.Single;
                Title = "Select Package (Singleselect)";
            }
            else
            {
                UncDataGrid.SelectionMode = DataGridSelectionMode.Extended;
                Title = "Select Packages (Multiselect)";
            }
        }

        /// <summary>
        /// The height is reduced by 24 and the width by 5 only when each exceeds that margin. A
        /// 600×400 window gives a 595×376 PrimaryGrid.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;
            double newWidth = e.NewSize.Width;

            if (newHeight > 24)
            {
                newHeight -= 24.0d;
            }

            if (newWidth > 5)
            {
                newWidth -= 5.0d;
            }

            PrimaryGrid.Height = newHeight;
            PrimaryGrid.Width = newWidth;
        }

        /// <summary>
        /// The height is reduced by 27 when it exceeds 27, so a 376-high PrimaryGrid gives a
        /// 349-high UncDataGrid.
        /// </summary>
        private void PrimaryGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;
            double newWidth = e.NewSize.Width;

            if (newHeight > 27)
            {
                newHeight -= 27.0d;
            }

            if (newWidth > 0)
            {
                newWidth -= 0.0d;
            }

            UncDataGrid.Height = newHeight;
            UncDataGrid.Width = newWidth;
        }

        private void UncDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;
            double newWidth = e.NewSize.Width;

            if (newHeight > 0)
            {
                newHeight -= 0.0d;
            }

            if (newWidth > 0)
            {
                newWidth -= 0.0d;
            }

            UncDataGrid.Height = newHeight;
            UncDataGrid.Width = newWidth;
        }

        private void Button_Select_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
