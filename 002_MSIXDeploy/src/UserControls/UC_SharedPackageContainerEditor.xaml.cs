/*
 * Edits one shared package container held by a SharedPackageContainerFileItem. InitializeFields
 * must run first: it stores the item and the UNC package list, and binds the container's
 * PackageFamilyList to the SPC_Packages grid. The add, move-up, move-down and remove handlers then
 * change that same list in place. Each one calls Items.Refresh so the grid redraws from the
 * changed list. A chain of SizeChanged handlers passes the control's size down from the base grid
 * to the detail grid, then to the package holder and the package grid, taking off fixed amounts of
 * height along the way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using System.Windows.Controls.Primitives;
using MSIXDeploy.Windows;

namespace MSIXDeploy.UserControls
{
    /// <summary>
    /// Interaction logic for UC_SharedPackageContainerEditor.xaml
    /// </summary>
    public partial class UC_SharedPackageContainerEditor : UserControl
    {
        #region variables
        /// <summary>
        /// The item whose container is shown and changed. Every handler edits its
        /// appSharedPackageContainer.PackageFamilyList directly, so all changes land on this
        /// object.
        /// </summary>
        public SharedPackageContainerFileItem ItemUnderEdit;
        /// <summary>
        /// Rows offered by the picker dialog in Button_AddFamily_Click; set by InitializeFields.
        /// </summary>
        private List<UncPackageItem> UncPackageItemList;

        #endregion variables

        public UC_SharedPackageContainerEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before any button handler runs, because those handlers read ItemUnderEdit
        /// without checking it. The grid is bound to the family list object itself, so later edits
        /// to that list appear after a refresh.
        /// </summary>
        public void InitializeFields(SharedPackageContainerFileItem itemUnderEdit, List<UncPackageItem> uncPackageItemList)
        {
            ItemUnderEdit = itemUnderEdit;
            UncPackageItemList = uncPackageItemList;

            this.Filename.Text = ItemUnderEdit.FullFilePath;
            this.SPC_Name.Text = ItemUnderEdit.appSharedPackageContainer.Name;
            this.SPC_Packages.ItemsSource = ItemUnderEdit.appSharedPackageContainer.PackageFamilyList;
        }

        private void Button_AddFamily_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the picker closes. After that, the rows still selected in
            // its UncDataGrid are read directly.
            PickUncPackages pickPackages = new(UncPackageItemList, false);
            pickPackages.ShowDialog();

            foreach (var item in pickPackages.UncDataGrid.SelectedItems)
            {
                // The exact type comparison skips rows of any other type, including subclasses of
                // UncPackageItem.
                if (item.GetType() == typeof(UncPackageItem))
                {
                    UncPackageItem uncItem = (UncPackageItem)item;
                    // Duplicates are skipped by family name, so a package whose family is already
                    // listed adds nothing.
                    if (!IsItemInCurrentList(uncItem))
                    {
                        // Each new family is inserted at index 0. Picking A then B gives a list
                        // starting B, A, followed by the families already there.
                        SharedPackageContainer.PackageFamily newPackageFamily = new(null);
                        newPackageFamily.Name = uncItem.PackageFamilyName;
                        ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.Insert(0, newPackageFamily);
                    }
                }
            }
            SPC_Packages.Items.Refresh();
        }

        private void Button_MoveFamilyUp_Click(object sender, RoutedEventArgs e)
        {
            int index = this.SPC_Packages.SelectedIndex;
            // A SelectedIndex of -1 means nothing is selected, and index 0 cannot move up. For
            // example, index 2 is removed and reinserted at 1, swapping it with the family above.
            if (index > 0 && index < this.SPC_Packages.Items.Count)
            {
                // The grid's index is used on the list, which relies on the grid showing the list
                // in its own order.
                SharedPackageContainer.PackageFamily item = ItemUnderEdit.appSharedPackageContainer.PackageFamilyList[index];
                ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.RemoveAt(index);
                ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.Insert((index - 1), item);
                SPC_Packages.Items.Refresh();
            }
        }

        private void Button_MoveFamilyDown_Click(object sender, RoutedEventArgs e)
        {
            int index = this.SPC_Packages.SelectedIndex;
            // The upper bound is Count - 1 so the last row cannot move down. With three rows,
            // index 1 moves to 2 and index 2 is refused.
            if (index >= 0 && index < (this.SPC_Packages.Items.Count - 1))
            {
                SharedPackageContainer.PackageFamily item = ItemUnderEdit.appSharedPackageContainer.PackageFamilyList[index];
                ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.RemoveAt(index);
                ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.Insert((index + 1), item);
                SPC_Packages.Items.Refresh();
            }
        }

        private void Button_RemoveFamily_Click(object sender, RoutedEventArgs e)
        {
            int index = this.SPC_Packages.SelectedIndex;
            // -1 (no selection) and out-of-range indexes leave the list untouched.
            if (index >= 0 && index < this.SPC_Packages.Items.Count)
            {
                ItemUnderEdit.appSharedPackageContainer.PackageFamilyList.RemoveAt(index);
                SPC_Packages.Items.Refresh();
            }
        }
        /// <summary>
        /// Linear search comparing each family Name with the package's family name using string
        /// Equals, which is case-sensitive and ordinal.
        /// </summary>
        public bool IsItemInCurrentList(UncPackageItem item)
        {
            foreach (var myItem in ItemUnderEdit.appSharedPackageContainer.PackageFamilyList)
            {
                if (myItem.Name.Equals(item.PackageFamilyName)) { return true; }
            }
            return false;
        }

        #region Automated-Sizing
        /// <summary>
        /// Start of the sizing chain: the base grid takes the control's full size.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UC_SharedPackageContainerEditor_BaseGrid.Height = e.NewSize.Height;
            this.UC_SharedPackageContainerEditor_BaseGrid.Width = e.NewSize.Width;
        }

        private void UC_SharedPackageContainerEditor_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double workingHeight = e.NewSize.Height;
                double workingWidth = e.NewSize.Width;

                // 44 is subtracted only when the height exceeds it. For example, 300 gives 256,
                // and 40 stays 40.
                if (workingHeight > 44.0)
                {
                    workingHeight -= 44.0;
                }
                // Subtracting 0.0 leaves the width as received.
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.UC_SharedPackageContainerEditor_DetailGrid.Height = workingHeight;
                this.UC_SharedPackageContainerEditor_DetailGrid.Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }
        private void UC_SharedPackageContainerEditor_DetailGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double workingHeight = e.NewSize.Height;
                double workingWidth = e.NewSize.Width;

                // 66 is subtracted only above 66, so a detail grid height of 256 gives the package
                // holder 190.
                if (workingHeight > 66.0)
                {
                    workingHeight -= 66.0;
                }
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.SPC_PackageHolder.Height = workingHeight;
                this.SPC_PackageHolder.Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }

        private void SPC_PackageHolder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The holder's size passes to the package grid unchanged.
                double workingHeight = e.NewSize.Height;
                double workingWidth = e.NewSize.Width;

                if (workingHeight > 0.0)
                {
                    workingHeight -= 0.0;
                }
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.SPC_Packages.Height = workingHeight;
                this.SPC_Packages.Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }

        private void SPC_Packages_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Uses the parent's actual size rather than e.NewSize. If the parent is not a
                // Grid, the cast throws and the catch ignores it.
                double workingHeight = ((Grid)(this.SPC_Packages.Parent)).ActualHeight;
                double workingWidth = ((Grid)(this.SPC_Packages.Parent)).ActualWidth;

                if (workingHeight > 0.0)
                {
                    workingHeight -= 0.0;
                }
                if (workingWidth > 0.0)
                {
                    workingWidth -= 0.0;
                }

                this.SPC_Packages.Height = workingHeight;
                this.SPC_Packages.Width = workingWidth;

                // The first column gets the width less 5. For example, a parent 400 wide gives the
                // grid 400 and its first column 395.
                if (workingWidth > 5)
                {
                    workingWidth -= 5;
                }

                this.SPC_Packages.Columns[0].Width = workingWidth;
            }
            catch
            {
                // in case the grid doesn't have sizing yet
            }
        }

        #endregion Automated-Sizing
    }
}
