/*
 * Edits one App Installer file in a WPF form. InitializeFields copies the parsed model in
 * ItemUnderEdit.appInstaller into text boxes, check boxes and six data grids, and Saveit writes
 * the form back into that model and serializes it as XML. The main bundle and main package browse
 * handlers, and the add and remove handlers for dependencies, optional and related packages,
 * change the model directly as the user picks entries from the bundle and package lists passed to
 * InitializeFields, so InitializeFields must run before any of them. SetEnablment keeps the
 * update-setting controls consistent and is rerun by the check box handlers, while the size
 * handlers stretch fields and grids to the available width.
 */
using MSIXDeploy.AppInstaller;
using MSIXDeploy.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace MSIXDeploy.UserControls
{
    /// <summary>
    /// Interaction logic for UC_AppInstallerEditor.xaml
    /// </summary>
    public partial class UC_AppInstallerEditor : UserControl
    {
        /// <summary>
        /// Model being edited, set by InitializeFields and changed in place by the pick, add and
        /// remove handlers and by Saveit. Most handlers dereference it and its appInstaller without
        /// a null check, so it has to be set before the form is used.
        /// </summary>
        public UncAppInstallerItem ItemUnderEdit;   // The UNCAppInstallerItem object.

        /// <summary>
        /// Candidate packages and bundles offered by the pickers; InitializeFields stores the
        /// references it is given, and no copy is made.
        /// </summary>
        List<UncPackageItem> UncPackageItemList;
        List<UncBundleItem> UncBundleItemList;

        public UC_AppInstallerEditor()
        {
            InitializeComponent();
            // CB_Force is disabled here, but SetEnablment below finds no box checked and enables
            // it again, so the form starts with Force enabled and the hours box and prompt boxes
            // disabled.
            CB_Force.IsEnabled = false;
            CB_OnLaunch.IsChecked = false;
            CB_Background.IsChecked = false;
            TB_OnLaunch.Text = "";
            SetEnablment();
        }


        /// <summary>
        /// Initialize the fields on the form in preparation for editing.
        /// </summary>
        /// <param name="itemUnderEdit">The item selected for editing.</param>
        public void InitializeFields(UncAppInstallerItem itemUnderEdit, List<UncPackageItem> uncPackageItemList, List<UncBundleItem> uncBundleItemList)
        {
            // Every check box and the hours text are reset first because the same control is
            // reused for different items and the branches below only set some of them. For
            // example, HoursBetweenUpdateChecks is copied only when present, so without this reset
            // the previous item's hours would remain. Setting IsChecked in code also raises the
            // Checked and Unchecked handlers, which call SetEnablment.
            CB_Force.IsChecked = false;
            CB_OnLaunch.IsChecked = false;
            CB_Background.IsChecked = false;
            TB_OnLaunch.Text = "";
            CB_ShowPrompt.IsChecked = false;
            CB_UpdateBlocksActivation.IsChecked = false;

            // Only the reference is kept, so every later edit writes straight into this object.
            ItemUnderEdit = itemUnderEdit;

            // Kept for the pickers opened by the browse and add handlers.
            UncPackageItemList = uncPackageItemList;
            UncBundleItemList = uncBundleItemList;

            // Initialize the Fields
            Filename.Text = ItemUnderEdit.FullFilePath;
            // The file's own Version and Uri are shown as plain text and copied back as typed by
            // Saveit.
            Version.Text = ItemUnderEdit.appInstaller.Version;
            URI.Text = ItemUnderEdit.appInstaller.Uri;

            // Main Bundle Items
            if(ItemUnderEdit.appInstaller.mainBundle != null)
            {
                MainBundleUri.Text = ItemUnderEdit.appInstaller.mainBundle.Uri;
                // The model holds no local path for the main bundle, so the Local box starts with
                // the same Uri and only gets a file path when MainBundle_BrowseClick picks one.
                MainBundleLocal.Text = ItemUnderEdit.appInstaller.mainBundle.Uri;
                MainBundleName.Text = ItemUnderEdit.appInstaller.mainBundle.Name;
                MainBundleVersion.Text = ItemUnderEdit.appInstaller.mainBundle.Version;
                MainBundlePublisher.Text = ItemUnderEdit.appInstaller.mainBundle.Publisher;
            }
            else
            {
                // With no main bundle, all five fields are cleared so values from a previously
                // edited item do not carry over.
                MainBundleUri.Text = "";
                MainBundleLocal.Text = "";
                MainBundleName.Text = "";
                MainBundleVersion.Text = "";
                MainBundlePublisher.Text = "";
            }

            // Main Package Items
            if(ItemUnderEdit.appInstaller.mainPackage != null)
            {
                MainPackageUri.Text = ItemUnderEdit.appInstaller.mainPackage.Uri;
                MainPackageLocal.Text = ItemUnderEdit.appInstaller.mainPackage.Uri;
                MainPackageName.Text = ItemUnderEdit.appInstaller.mainPackage.Name;
                MainPackageVersion.Text = ItemUnderEdit.appInstaller.mainPackage.Version;
                MainPackagePublisher.Text = ItemUnderEdit.appInstaller.mainPackage.Publisher;
                MainPackageProcessorArchitecture.Text = ItemUnderEdit.appInstaller.mainPackage.ProcessorArchitecture;
            }
            else
            {
                // Same clearing for the six main package fields when the model has no main
                // package.
                MainPackageUri.Text = "";
                MainPackageLocal.Text = "";
                MainPackageName.Text = "";
                MainPackageVersion.Text = "";
                MainPackagePublisher.Text = "";
                MainPackageProcessorArchitecture.Text = "";
            }
            #region Dependency initialize.
            // Dependencies
            if(ItemUnderEdit.appInstaller.dependencies != null)
            {
                // Each grid is bound to the model's own list, so the remove handlers can use the
                // grid's SelectedIndex as an index into that list. When the section is absent the
                // grid is unbound, and an add handler rebinds it once it creates the section.
                Dependencies_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.dependencies.BundleList;
                Dependencies_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.dependencies.PackageList;
            }
            else
            {
                Dependencies_BundleDG.ItemsSource = null;
                Dependencies_PackageDG.ItemsSource = null;
            }
            #endregion
            #region Optionals initialize.
            // Optionals
            if(ItemUnderEdit.appInstaller.optionalPackages != null)
            {
                // Same binding rule as the dependency grids, here for the optional packages
                // section.
                Optionals_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.optionalPackages.BundleList;
                Optionals_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.optionalPackages.PackageList;
            }
            else
            {
                Optionals_BundleDG.ItemsSource = null;
                Optionals_PackageDG.ItemsSource = null;
            }
            #endregion
            #region Related Packages initialize.
            // Related Packges
            if(ItemUnderEdit.appInstaller.relatedPackages != null)
            {
                // Same binding rule for the related packages section.
                Relateds_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.relatedPackages.BundleList;
                Relateds_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.relatedPackages.PackageList;
            }
            else
            {
                Relateds_BundleDG.ItemsSource = null;
                Relateds_PackageDG.ItemsSource = null;
            }
            #endregion
            #region Update Settings
            // A present UpdateSettings element checks the boxes for those of its children that
            // exist; an absent one leaves everything unchecked from the reset above.
            if(ItemUnderEdit.appInstaller.updateSettings != null)
            {
                if(ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion != null)
                {
                    // Case-insensitive match: a textvalue of "True" or "TRUE" checks Force, and
                    // any other text leaves it unchecked.
                    if(ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion.textvalue.ToLower().Equals("true"))
                    {
                        CB_Force.IsChecked = true;
                    }
                    else
                    {
                        CB_Force.IsChecked = false;
                    }
                }
                else
                {
                    CB_Force.IsChecked = false;
                }

                if(ItemUnderEdit.appInstaller.updateSettings.onLaunch != null)
                {
                    // The presence of OnLaunch alone checks the box, even with no attributes; a
                    // missing HoursBetweenUpdateChecks leaves TB_OnLaunch empty from the reset.
                    CB_OnLaunch.IsChecked = true;
                    if(ItemUnderEdit.appInstaller.updateSettings.onLaunch.HoursBetweenUpdateChecks != null)
                    {
                        TB_OnLaunch.Text = ItemUnderEdit.appInstaller.updateSettings.onLaunch.HoursBetweenUpdateChecks;
                    }
                    if(ItemUnderEdit.appInstaller.updateSettings.onLaunch.ShowPrompt != null)
                    {
                        // ShowPrompt equal to "true" in any case checks the prompt box.
                        // UpdateBlocksActivation is read only in that case, so its value "true"
                        // with ShowPrompt false or absent is shown unchecked.
                        if(ItemUnderEdit.appInstaller.updateSettings.onLaunch.ShowPrompt.ToLower().Equals("true"))
                        {
                            CB_ShowPrompt.IsChecked = true;
                            if(ItemUnderEdit.appInstaller.updateSettings.onLaunch.UpdateBlocksActivation != null)
                            {
                                if(ItemUnderEdit.appInstaller.updateSettings.onLaunch.UpdateBlocksActivation.ToLower().Equals("true"))
                                {
                                    CB_UpdateBlocksActivation.IsChecked = true;
                                }
                                else
                                {
                                    CB_UpdateBlocksActivation.IsChecked = false;
                                }
                            }
                        }
                        else
                        {
                            CB_ShowPrompt.IsChecked = false;
                        }
                    }
                    else
                    {
                        CB_ShowPrompt.IsChecked = false;
                    }
                }
                else
                {
                    CB_OnLaunch.IsChecked = false;
                }

                // Only the element's presence is read; no value of it is used.
                if(ItemUnderEdit.appInstaller.updateSettings.automaticBackgroundTask != null)
                {
                    CB_Background.IsChecked = true;
                }
                else
                {
                    CB_Background.IsChecked = false;
                }
            }
            else
            {
                // These IsEnabled values are replaced by the SetEnablment call below, which with
                // nothing checked disables TB_OnLaunch and enables CB_Force.
                CB_OnLaunch.IsChecked = false;
                TB_OnLaunch.IsEnabled = false;
                CB_Background.IsChecked = false;
                CB_Force.IsEnabled = false;
            }
            #endregion

            // Run last so the enabled states follow the final check box values, whatever order the
            // Checked events fired in while the boxes were set.
            SetEnablment();
        }

        /// <summary>
        /// Lets the user pick a bundle from UncBundleItemList and makes it the main bundle. It
        /// fills the main bundle fields and model from the bundle's manifest data, then removes the
        /// main package, matching UIValidation, which rejects a file with both set.
        /// </summary>
        private void MainBundle_BrowseClick(object sender, RoutedEventArgs e)
        {
            // Source of ToolConfiguration, whose SourceFolder and ReplacementUri turn a local path
            // into the Uri written to the file.
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            // The picker gets true only from the two main-entry browse handlers; every add handler
            // passes false.
            PickUncBundles pickUncBundles = new PickUncBundles(UncBundleItemList, true);
            pickUncBundles.ShowDialog();

            // SelectedItems is read after the modal dialog closes, whatever its result. Each
            // selected bundle overwrites the same fields, so with several selected the last one
            // wins, and with none selected nothing changes.
            foreach(var item in pickUncBundles.UncDataGrid.SelectedItems)
            {
                // Exact type match, so only UncBundleItem itself is handled and derived types are
                // skipped.
                if(item.GetType() == typeof(UncBundleItem))
                {
                    UncBundleItem uncBundleItem = (UncBundleItem)item;
                    MainBundleLocal.Text = uncBundleItem.BundleFilePath;
                    if(ItemUnderEdit.appInstaller.mainBundle == null)
                    {
                        // Created empty on the first pick so the assignments below have a target.
                        ItemUnderEdit.appInstaller.mainBundle = new AppInstaller.MainBundle(null);
                    }

                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null &&
                        mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        // Replaces every occurrence of SourceFolder, ordinal and case-sensitive,
                        // with ReplacementUri, then turns backslashes into slashes. For example,
                        // path C:\Src\App\a.msixbundle with SourceFolder C:\Src and ReplacementUri
                        // R gives R\App\a.msixbundle, then R/App/a.msixbundle. If SourceFolder
                        // does not occur, only the slashes change; string.Replace throws for a
                        // null or empty SourceFolder.
                        string ReplacedUrl = uncBundleItem.BundleFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUrl = ReplacedUrl.Replace("\\", "/");
                        // Chained assignment: the model's Uri is set and the same string is shown
                        // in the Uri box.
                        MainBundleUri.Text = ItemUnderEdit.appInstaller.mainBundle.Uri = ReplacedUrl;
                    }
                    else
                    {
                        // With no replacement configured, the local path itself becomes the Uri,
                        // backslashes included.
                        MainBundleUri.Text = ItemUnderEdit.appInstaller.mainBundle.Uri = uncBundleItem.BundleFilePath;
                    }

                    MainBundleName.Text = ItemUnderEdit.appInstaller.mainBundle.Name = uncBundleItem.Manifest_Name;
                    MainBundlePublisher.Text = ItemUnderEdit.appInstaller.mainBundle.Publisher = uncBundleItem.Manifest_Publisher;
                    MainBundleVersion.Text = ItemUnderEdit.appInstaller.mainBundle.Version = uncBundleItem.Manifest_Version;

                    // Removes the main package from both the model and the form, so only the new
                    // main bundle remains.
                    ItemUnderEdit.appInstaller.mainPackage = null;
                    MainPackageLocal.Text = "";
                    MainPackageUri.Text = "";
                    MainPackageName.Text = "";
                    MainPackageProcessorArchitecture.Text = "";
                    MainPackagePublisher.Text = "";
                    MainPackageVersion.Text = "";
                }
            }

        }

        /// <summary>
        /// Does for a main package what MainBundle_BrowseClick does for a bundle, and also copies
        /// the processor architecture. Afterwards the main bundle is cleared.
        /// </summary>
        private void MainPackage_BrowseClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncPackages pickPackages = new PickUncPackages(UncPackageItemList, true);
            pickPackages.ShowDialog();

            foreach(var item in pickPackages.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncPackageItem))
                {
                    UncPackageItem uncPackageItem = (UncPackageItem)item;
                    MainPackageLocal.Text = uncPackageItem.PackageFilePath;
                    if(ItemUnderEdit.appInstaller.mainPackage == null)
                    {
                        ItemUnderEdit.appInstaller.mainPackage = new MainPackage(null);
                    }
                    #region url-local
                    // The local path is written as the Uri first. The block below replaces it when
                    // ReplacementUri is set, so this line covers the case with no replacement.
                    MainPackageUri.Text = ItemUnderEdit.appInstaller.mainPackage.Uri = uncPackageItem.PackageFilePath;

                    if(ItemUnderEdit.appInstaller.mainPackage == null)
                    {
                        ItemUnderEdit.appInstaller.mainPackage = new MainPackage(null);
                    }
                    #endregion url-local

                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null &&
                        mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        // Same SourceFolder-to-ReplacementUri rewrite and backslash conversion as
                        // for the main bundle.
                        string ReplacedUri = uncPackageItem.PackageFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        MainPackageUri.Text = ItemUnderEdit.appInstaller.mainPackage.Uri = ReplacedUri;
                    }

                    MainPackageName.Text = ItemUnderEdit.appInstaller.mainPackage.Name = uncPackageItem.Manifest_Name;
                    MainPackageProcessorArchitecture.Text = ItemUnderEdit.appInstaller.mainPackage.ProcessorArchitecture = uncPackageItem.Manifest_ProcessorArchitecture;
                    MainPackagePublisher.Text = ItemUnderEdit.appInstaller.mainPackage.Publisher = uncPackageItem.Manifest_Publisher;
                    MainPackageVersion.Text = ItemUnderEdit.appInstaller.mainPackage.Version = uncPackageItem.Manifest_Version;

                    // Removes the main bundle, so after a pick only the main package is set.
                    ItemUnderEdit.appInstaller.mainBundle = null;
                    MainBundleLocal.Text = "";
                    MainBundleUri.Text = "";
                    MainBundleName.Text = "";
                    MainBundleVersion.Text = "";
                    MainBundlePublisher.Text = "";
                }
            }
        }

        /// <summary>
        /// Appends one Bundle to the dependencies for each selected bundle and creates the
        /// Dependencies section on first use. Name, Publisher and Version come from the manifest,
        /// and Uri comes from the local path, rewritten when ReplacementUri is set. Entries already
        /// in the list are not checked, so picking the same bundle twice adds it twice.
        /// </summary>
        private void But_Dep_Bundle_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncBundles pickUncBundles = new PickUncBundles(UncBundleItemList, false);
            pickUncBundles.ShowDialog();

            foreach(var item in pickUncBundles.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncBundleItem))
                {
                    UncBundleItem uncBundleItem = (UncBundleItem)item;

                    if(ItemUnderEdit.appInstaller.dependencies == null)
                    {
                        ItemUnderEdit.appInstaller.dependencies = new AppInstaller.Dependencies(null);
                    }
                    // A new Bundle per selection, so no two list entries share an object.
                    AppInstaller.Bundle bundle = new Bundle(null);
                    bundle.Name = uncBundleItem.Manifest_Name;
                    bundle.Publisher = uncBundleItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncBundleItem.BundleFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        bundle.Uri = ReplacedUri;
                    }
                    else
                    {
                        bundle.Uri = uncBundleItem.BundleFilePath;
                    }

                    bundle.Version = uncBundleItem.Manifest_Version;
                    // Appended at the end, so it appears as the last grid row after the refresh
                    // below.
                    ItemUnderEdit.appInstaller.dependencies.BundleList.Add(bundle);
                }
            }
            // Rebinds after the loop because the section may have just been created while the grid
            // was unbound; ?. leaves the grid unbound when nothing was picked and the section is
            // still null. Refresh is needed because List<T> raises no change notifications to the
            // grid.
            Dependencies_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.dependencies?.BundleList;
            Dependencies_BundleDG.Items.Refresh();
        }

        /// <summary>
        /// Package counterpart of But_Dep_Bundle_Add_Click that also copies ProcessorArchitecture
        /// into each new Package.
        /// </summary>
        private void But_Dep_Pkg_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncPackages pickPackages = new PickUncPackages(UncPackageItemList, false);
            pickPackages.ShowDialog();
            foreach(var item in pickPackages.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncPackageItem))
                {
                    UncPackageItem uncPackageItem = (UncPackageItem)item;
                    if(ItemUnderEdit.appInstaller.dependencies == null)
                    {
                        ItemUnderEdit.appInstaller.dependencies = new AppInstaller.Dependencies(null);
                    }
                    // Package entries, like bundle entries, take their Name from the manifest name.
                    AppInstaller.Package package = new Package(null);
                    package.Name = uncPackageItem.Manifest_Name;
                    package.ProcessorArchitecture = uncPackageItem.Manifest_ProcessorArchitecture;
                    package.Publisher = uncPackageItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncPackageItem.PackageFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        package.Uri = ReplacedUri;
                    }
                    else
                    {
                        package.Uri = uncPackageItem.PackageFilePath;
                    }

                    package.Version = uncPackageItem.Manifest_Version;
                    ItemUnderEdit.appInstaller.dependencies.PackageList.Add(package);
                }
            }
            // Same rebind and refresh as for dependency bundles.
            Dependencies_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.dependencies?.PackageList;
            Dependencies_PackageDG.Items.Refresh();

        }

        /// <summary>
        /// Removes the one row at the grid's SelectedIndex from the bound list, and a SelectedIndex
        /// of -1 for no selection is ignored. This relies on the grid showing BundleList in list
        /// order, as bound by InitializeFields or the add handler.
        /// </summary>
        private void But_Dep_Bundle_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Dependencies_BundleDG.SelectedIndex;
            if(index >= 0 && index < Dependencies_BundleDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.dependencies.BundleList.RemoveAt(index);
            }
            // Redraws the rows after the list was changed underneath the grid.
            Dependencies_BundleDG.Items.Refresh();
        }

        /// <summary>
        /// Same single-row removal for dependency packages.
        /// </summary>
        private void But_Dep_Pkg_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Dependencies_PackageDG.SelectedIndex;
            if(index >= 0 && index < Dependencies_PackageDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.dependencies.PackageList.RemoveAt(index);
            }
            Dependencies_PackageDG.Items.Refresh();
        }

        /// <summary>
        /// Adds bundles to the optional packages section, created on first use, by the same steps
        /// as But_Dep_Bundle_Add_Click.
        /// </summary>
        private void But_Opt_Bundle_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncBundles pickUncBundles = new PickUncBundles(UncBundleItemList, false);
            pickUncBundles.ShowDialog();

            foreach(var item in pickUncBundles.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncBundleItem))
                {
                    UncBundleItem uncBundleItem = (UncBundleItem)item;

                    if(ItemUnderEdit.appInstaller.optionalPackages == null)
                    {
                        ItemUnderEdit.appInstaller.optionalPackages = new AppInstaller.OptionalPackages(null);
                    }
                    AppInstaller.Bundle bundle = new Bundle(null);
                    bundle.Name = uncBundleItem.Manifest_Name;
                    bundle.Publisher = uncBundleItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncBundleItem.BundleFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        bundle.Uri = ReplacedUri;
                    }
                    else
                    {
                        bundle.Uri = uncBundleItem.BundleFilePath;
                    }

                    bundle.Version = uncBundleItem.Manifest_Version;
                    ItemUnderEdit.appInstaller.optionalPackages.BundleList.Add(bundle);
                }
            }
            Optionals_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.optionalPackages?.BundleList;
            Optionals_BundleDG.Items.Refresh();
        }

        /// <summary>
        /// Optional packages version of the package add handler, with the same Uri rewrite and
        /// duplicate behaviour.
        /// </summary>
        private void But_Opt_Pkg_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncPackages pickPackages = new PickUncPackages(UncPackageItemList, false);
            pickPackages.ShowDialog();

            foreach(var item in pickPackages.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncPackageItem))
                {
                    UncPackageItem uncPackageItem = (UncPackageItem)item;
                    if(ItemUnderEdit.appInstaller.optionalPackages == null)
                    {
                        ItemUnderEdit.appInstaller.optionalPackages = new AppInstaller.OptionalPackages(null);
                    }
                    AppInstaller.Package package = new Package(null);
                    package.Name = uncPackageItem.Manifest_Name;
                    package.ProcessorArchitecture = uncPackageItem.Manifest_ProcessorArchitecture;
                    package.Publisher = uncPackageItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncPackageItem.PackageFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        package.Uri = ReplacedUri;
                    }
                    else
                    {
                        package.Uri = uncPackageItem.PackageFilePath;
                    }

                    package.Version = uncPackageItem.Manifest_Version;
                    ItemUnderEdit.appInstaller.optionalPackages.PackageList.Add(package);
                }
            }
            Optionals_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.optionalPackages?.PackageList;
            Optionals_PackageDG.Items.Refresh();

        }
        /// <summary>
        /// Removes the selected optional bundle, with the same index rule as the dependency
        /// removes.
        /// </summary>
        private void But_Opt_Bundle_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Optionals_BundleDG.SelectedIndex;
            if(index >= 0 && index < Optionals_BundleDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.optionalPackages.BundleList.RemoveAt(index);
            }
            Optionals_BundleDG.Items.Refresh();
        }

        /// <summary>
        /// Removes the selected optional package by its grid index.
        /// </summary>
        private void But_Opt_Pkg_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Optionals_PackageDG.SelectedIndex;
            if(index >= 0 && index < Optionals_PackageDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.optionalPackages.PackageList.RemoveAt(index);
            }
            Optionals_PackageDG.Items.Refresh();
        }

        /// <summary>
        /// Adds bundles to the related packages section, created on first use, by the same steps as
        /// the other bundle add handlers.
        /// </summary>
        private void But_Rel_Bundle_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncBundles pickUncBundles = new PickUncBundles(UncBundleItemList, false);
            pickUncBundles.ShowDialog();

            foreach(var item in pickUncBundles.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncBundleItem))
                {
                    UncBundleItem uncBundleItem = (UncBundleItem)item;

                    if(ItemUnderEdit.appInstaller.relatedPackages == null)
                    {
                        ItemUnderEdit.appInstaller.relatedPackages = new AppInstaller.RelatedPackages(null);
                    }
                    AppInstaller.Bundle bundle = new Bundle(null);
                    bundle.Name = uncBundleItem.Manifest_Name;
                    bundle.Publisher = uncBundleItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncBundleItem.BundleFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        bundle.Uri = ReplacedUri;
                    }
                    else
                    {
                        bundle.Uri = uncBundleItem.BundleFilePath;
                    }

                    bundle.Version = uncBundleItem.Manifest_Version;
                    ItemUnderEdit.appInstaller.relatedPackages.BundleList.Add(bundle);
                }
            }

            Relateds_BundleDG.ItemsSource = ItemUnderEdit.appInstaller.relatedPackages?.BundleList;
            Relateds_BundleDG.Items.Refresh();

        }

        /// <summary>
        /// Related packages version of the package add handler.
        /// </summary>
        private void But_Rel_Pkg_Add_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);

            PickUncPackages pickPackages = new PickUncPackages(UncPackageItemList, false);
            pickPackages.ShowDialog();
            foreach(var item in pickPackages.UncDataGrid.SelectedItems)
            {
                if(item.GetType() == typeof(UncPackageItem))
                {
                    UncPackageItem uncPackageItem = (UncPackageItem)item;
                    if(ItemUnderEdit.appInstaller.relatedPackages == null)
                    {
                        ItemUnderEdit.appInstaller.relatedPackages = new AppInstaller.RelatedPackages(null);
                    }
                    AppInstaller.Package package = new Package(null);
                    package.Name = uncPackageItem.Manifest_Name;
                    package.ProcessorArchitecture = uncPackageItem.Manifest_ProcessorArchitecture;
                    package.Publisher = uncPackageItem.Manifest_Publisher;
                    // if there is a sourceoverride, then we need to alter the text
                    if(mainWindow.ToolConfiguration.ReplacementUri != null && mainWindow.ToolConfiguration.ReplacementUri.Length > 0)
                    {
                        string ReplacedUri = uncPackageItem.PackageFilePath.Replace(mainWindow.ToolConfiguration.SourceFolder, mainWindow.ToolConfiguration.ReplacementUri);

                        ReplacedUri = ReplacedUri.Replace("\\", "/");
                        package.Uri = ReplacedUri;
                    }
                    else
                    {
                        package.Uri = uncPackageItem.PackageFilePath;
                    }

                    package.Version = uncPackageItem.Manifest_Version;
                    ItemUnderEdit.appInstaller.relatedPackages.PackageList.Add(package);
                }
            }
            Relateds_PackageDG.ItemsSource = ItemUnderEdit.appInstaller.relatedPackages?.PackageList;
            Relateds_PackageDG.Items.Refresh();

        }
        /// <summary>
        /// Removes the selected related bundle by its grid index.
        /// </summary>
        private void But_Rel_Bundle_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Relateds_BundleDG.SelectedIndex;
            if(index >= 0 && index < Relateds_BundleDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.relatedPackages.BundleList.RemoveAt(index);
            }
            Relateds_BundleDG.Items.Refresh();
        }
        /// <summary>
        /// Removes the selected related package by its grid index.
        /// </summary>
        private void But_Rel_Pkg_Rem_Click(object sender, RoutedEventArgs e)
        {
            int index = Relateds_PackageDG.SelectedIndex;
            if(index >= 0 && index < Relateds_PackageDG.Items.Count)
            {
                ItemUnderEdit.appInstaller.relatedPackages.PackageList.RemoveAt(index);
            }
            Relateds_PackageDG.Items.Refresh();
        }

        /// <summary>
        /// Returns to the file list without saving: the list grid is shown and this editor is
        /// collapsed. Text boxes and check boxes are not written to the model, but the changes the
        /// pick, add and remove handlers already made to ItemUnderEdit.appInstaller stay in place.
        /// </summary>
        private void CloseNoSave_Button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.FindMainWindow(this);
            mainWindow.uc_appinstallerlist.AppInstallerFileDataGrid.Visibility = Visibility.Visible;
            mainWindow.uc_appinstallerlist.UcAppInstallerEditorImpl.Visibility = Visibility.Collapsed;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Saveit returns false on invalid input or a cancelled dialog, and the editor then
            // stays open with the marked fields and the edits.
            if (!Saveit()) return;
            MainWindow mainWindow = MainWindow.FindMainWindow(this);
            mainWindow.uc_appinstallerlist.AppInstallerFileDataGrid.Visibility = Visibility.Visible;
            mainWindow.uc_appinstallerlist.UcAppInstallerEditorImpl.Visibility = Visibility.Collapsed;
            // Runs only after Saveit has written the file and the editor has been hidden.
            mainWindow.MasterAppInstallerRefresh();
        }

        /// <summary>
        /// Validates the form, asks for a file name if there is none, copies the form into
        /// ItemUnderEdit.appInstaller and writes it as XML to FullFilePath. Returns false for
        /// invalid input, a cancelled dialog or a file that cannot be deleted, and true once saved;
        /// exceptions from xdoc.Save are not caught here.
        /// </summary>
        private bool Saveit()
        {
            // UIValidation has already marked the bad fields, so the message only tells the user
            // to look for them.
            if(!UIValidation())
            {
                MessageBox.Show("One or more items are invalid.", "AppInstaller file editor");
                return false;
            }

            // if there is no Filename
            if(Filename.Text.Length == 0)
            {
                // An empty Filename means a new file, so the user chooses where to write it.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // Three filter entries: .appinstaller files, .xml files and any file.
                saveFileDialog.Filter = "AppInstaller|*.appinstaller|XML|*.xml|All Files|*.*";
                saveFileDialog.Title = "Select the new name/location for the AppInstaller file.";

                // ShowDialog returns bool?, so comparing with true treats both false and null as a
                // cancel.
                if(saveFileDialog.ShowDialog() == true)
                {
                    // Update the Filename variable and the Filename field
                    Filename.Text = saveFileDialog.FileName;
                    // If the file exists in that folder, delete it. (The overwrite isnt working properly)
                    if(System.IO.File.Exists(saveFileDialog.FileName))
                    {
                        // A failed delete, for example when another process holds the file open,
                        // stops the save before any model field changes. Filename.Text is already
                        // set by then, so the next save skips the dialog and tries the same path
                        // again.
                        try
                        {
                            System.IO.File.Delete(saveFileDialog.FileName);
                        }
                        catch
                        {
                            MessageBox.Show("Unable to overwrite file, file is in use.", "PririTro: Save Error", MessageBoxButton.OK);
                            return false;
                        }
                    }
                }
                else
                {   // user hit cancel
                    return false;
                }
            }

            #region appInstaller Sections
            // From here on the model is overwritten from the form. The dependency, optional and
            // related lists are not touched because their handlers already edited them.
            ItemUnderEdit.FullFilePath = Filename.Text;
            ItemUnderEdit.appInstaller.Version = Version.Text;
            ItemUnderEdit.appInstaller.Uri = URI.Text;


            // Main Bundle
            if(MainBundleUri.Text.Length > 0)
            {
                // Validation guarantees that exactly one of the two main Uris is non-empty, so
                // exactly one of these two blocks runs, and it drops the other element from the
                // model.
                if(ItemUnderEdit.appInstaller.mainBundle == null)
                {
                    ItemUnderEdit.appInstaller.mainBundle = new MainBundle(null);
                }
                // The Local box is not stored; only the Uri and the manifest fields go into the
                // model.
                ItemUnderEdit.appInstaller.mainBundle.Uri = MainBundleUri.Text;
                ItemUnderEdit.appInstaller.mainBundle.Name = MainBundleName.Text;
                ItemUnderEdit.appInstaller.mainBundle.Publisher = MainBundlePublisher.Text;
                ItemUnderEdit.appInstaller.mainBundle.Version = MainBundleVersion.Text;
                ItemUnderEdit.appInstaller.mainPackage = null;
            }

            // Main Package
            if(MainPackageUri.Text.Length > 0)
            {
                if(ItemUnderEdit.appInstaller.mainPackage == null)
                {
                    ItemUnderEdit.appInstaller.mainPackage = new MainPackage(null);
                }
                ItemUnderEdit.appInstaller.mainPackage.Uri = MainPackageUri.Text;
                ItemUnderEdit.appInstaller.mainPackage.Name = MainPackageName.Text;
                ItemUnderEdit.appInstaller.mainPackage.Publisher = MainPackagePublisher.Text;
                ItemUnderEdit.appInstaller.mainPackage.Version = MainPackageVersion.Text;
                ItemUnderEdit.appInstaller.mainPackage.ProcessorArchitecture = MainPackageProcessorArchitecture.Text;
                ItemUnderEdit.appInstaller.mainBundle = null;
            }

            #region Updatesettings
            // Update settings
            if((CB_Force.IsChecked == true) || (CB_OnLaunch.IsChecked == true) || (CB_Background.IsChecked == true))
            {
                // A new UpdateSettings replaces the old one, so the saved settings come only from
                // the three check boxes below.
                ItemUnderEdit.appInstaller.updateSettings = new UpdateSettings(null);

                // forceUpdateFromAnyVersion
                if(CB_Force.IsChecked == true)
                {
                    if(ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion == null)
                    {
                        ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion = new ForceUpdateFromAnyVersion(null);
                    }
                    // Written as the text "true". An unchecked Force box removes the element
                    // instead of writing false.
                    ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion.textvalue = "true";
                }
                else
                {
                    ItemUnderEdit.appInstaller.updateSettings.forceUpdateFromAnyVersion = null;
                }

                // OnLaunch
                if(CB_OnLaunch.IsChecked == true)
                {
                    ItemUnderEdit.appInstaller.updateSettings.onLaunch = new OnLaunch(null);
                    // The hours text is copied as typed, including an empty string. UIValidation
                    // has already limited non-empty text to a whole number from 0 to 254.
                    ItemUnderEdit.appInstaller.updateSettings.onLaunch.HoursBetweenUpdateChecks = TB_OnLaunch.Text;

                    if(CB_ShowPrompt.IsChecked == true)
                    {
                        // Unlike Force, ShowPrompt is written as "false" when unchecked, and
                        // UpdateBlocksActivation is kept only while ShowPrompt is true.
                        ItemUnderEdit.appInstaller.updateSettings.onLaunch.ShowPrompt = "true";
                        if(CB_UpdateBlocksActivation.IsChecked == true)
                        {
                            ItemUnderEdit.appInstaller.updateSettings.onLaunch.UpdateBlocksActivation = "true";
                        }
                        else
                        {
                            ItemUnderEdit.appInstaller.updateSettings.onLaunch.UpdateBlocksActivation = null;
                        }
                    }
                    else
                    {
                        ItemUnderEdit.appInstaller.updateSettings.onLaunch.ShowPrompt = "false";
                        ItemUnderEdit.appInstaller.updateSettings.onLaunch.UpdateBlocksActivation = null;
                    }
                }
                else
                {
                    ItemUnderEdit.appInstaller.updateSettings.onLaunch = null;
                }

                // Automatic Background Task
                if(CB_Background.IsChecked == true)
                {
                    // An empty element; only its presence is written.
                    ItemUnderEdit.appInstaller.updateSettings.automaticBackgroundTask = new AutomaticBackgroundTask(null);
                }
                else
                {
                    ItemUnderEdit.appInstaller.updateSettings.automaticBackgroundTask = null;
                }

            }
            else
            {
                // if nothing was checked, just force it to be it to null
                ItemUnderEdit.appInstaller.updateSettings = null;
            }
            #endregion

            #endregion

            // create the document and add it to the tree
            System.Xml.XmlDocument xdoc = new XmlDocument();
            // Declares XML 1.0 with utf-8 encoding and no standalone attribute. It is appended
            // before WriteNode adds the content, because an XmlDocument only accepts a declaration
            // as its first node.
            XmlDeclaration xmldecl = xdoc.CreateXmlDeclaration("1.0", "utf-8", null);

            // add the xmlDecl node to the document
            xdoc.AppendChild(xmldecl);

            // adding root node

            ItemUnderEdit.appInstaller.WriteNode(xdoc);

            // save the file out
            xdoc.Save(ItemUnderEdit.FullFilePath);
            // Reached only after xdoc.Save returned without throwing.
            return true;
        }

        /// <summary>
        /// Validate the fields
        /// </summary>
        /// <returns></returns>
        private bool UIValidation()
        {
            // Both main Uri boxes start out marked good and are marked bad only when neither or
            // both are filled, which keeps exactly one main entry in the file. For example, a
            // bundle Uri with an empty package Uri passes, while both empty or both filled fails.
            MainBundleUri.BorderBrush = Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
            MainPackageUri.BorderBrush = Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
            if(MainBundleUri.Text.Length == 0 && MainPackageUri.Text.Length == 0)
            {
                MainBundleUri.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                MainPackageUri.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                return (false);
            }
            if(MainBundleUri.Text.Length > 0 && MainPackageUri.Text.Length > 0)
            {
                MainBundleUri.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                MainPackageUri.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                return (false);
            }

            // An empty hours box is accepted, even when CB_OnLaunch is unchecked. Otherwise
            // Convert.ToInt32 must parse the text and the value must lie from 0 to 254: "24"
            // passes, "255" and "-1" fail the range check, and "abc" or a value beyond Int32
            // throws and is caught as invalid.
            try
            {
                if(TB_OnLaunch.Text.Length > 0)
                {
                    int number = Convert.ToInt32(TB_OnLaunch.Text);
                    if(number < 0 || number >= 255)
                    {
                        TB_OnLaunch.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                        return (false);
                    }
                }
                // The hours border is reset only here, so after an early return for the main Uris
                // an earlier red border on TB_OnLaunch stays.
                TB_OnLaunch.BorderBrush = Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;

            }
            catch
            {
                TB_OnLaunch.BorderBrush = Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                return (false);
            }

            return (true);

        }

        /// <summary>
        /// Keeps the base grid the same size as the control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UC_AppInstallerEditor_BaseGrid.Height = e.NewSize.Height;
            UC_AppInstallerEditor_BaseGrid.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Sizes the detail grid 20 narrower than the base grid's new width to leave room for a
        /// scrollbar; for example, 800 becomes 780, while a width of 20 or less is used unchanged.
        /// Any exception is swallowed and leaves the width as it was.
        /// </summary>
        private void UC_AppInstallerEditor_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double newHeight = e.NewSize.Height;
                double newWidth = e.NewSize.Width;
                double DeductForLabel = 36.0f, DeductForScrollbar = 20.0f;

                if(newHeight > DeductForLabel)
                {
                    newHeight = newHeight - DeductForLabel;
                }
                if(newWidth > DeductForScrollbar)
                {
                    newWidth = newWidth - DeductForScrollbar;
                }

                #region UC_AppInstallerEditor_DetailGrid
                UC_AppInstallerEditor_DetailGrid.Width = newWidth;
                #endregion UC_AppInstallerEditor_DetailGrid
            }
            catch
            {

            }

        }

        /// <summary>
        /// Gives the text fields and all six grids the width left after the detail grid's first and
        /// third columns plus 25. For example, columns of 150 and 30 give 205, so a width of 780
        /// becomes 575, and at 205 or less the full width is used. columns[2] needs at least three
        /// column definitions; otherwise the exception is swallowed and no width changes.
        /// </summary>
        private void UC_AppInstallerEditor_DetailGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double newHeight = e.NewSize.Height;
                double newWidth = e.NewSize.Width;


                List<ColumnDefinition> columns = UC_AppInstallerEditor_DetailGrid.ColumnDefinitions.ToList();
                double DeductForColumns = columns[0].ActualWidth + columns[2].ActualWidth + 5.0f, DeductForScrollbar = 20.0f;

                #region vertical scrollbar !! Leaving this for possible future need
                if(newHeight > 0.0f)
                {
                    newHeight = newHeight - 0.0f;
                }
                #endregion vertical scrollbar !! Leaving this for possible future need

                #region horizontal scrollbar

                if(newWidth > (DeductForColumns + DeductForScrollbar))
                {
                    newWidth = newWidth - (DeductForColumns + DeductForScrollbar);
                }
                #endregion horizontal scrollbar

                #region Widths
                // set widths based on available space
                Filename.Width = newWidth;
                Version.Width = newWidth;
                URI.Width = newWidth;
                Dependencies_BundleDG.Width = newWidth;
                Dependencies_PackageDG.Width = newWidth;
                Optionals_BundleDG.Width = newWidth;
                Optionals_PackageDG.Width = newWidth;
                Relateds_BundleDG.Width = newWidth;
                Relateds_PackageDG.Width = newWidth;
                #endregion Widths
            }
            catch
            {

            }

        }

        /// <summary>
        /// Sets the grid's explicit Width to the width it was just laid out at, which fixes it at
        /// that value until another width is assigned.
        /// </summary>
        private void Dependencies_BundleDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Dependencies_BundleDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Same width pinning as Dependencies_BundleDG_SizeChanged, for the dependency package
        /// grid.
        /// </summary>
        private void Dependencies_PackageDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Dependencies_PackageDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Same width pinning, for the optional bundle grid.
        /// </summary>
        private void Optionals_BundleDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Optionals_BundleDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Same width pinning, for the optional package grid.
        /// </summary>
        private void Optionals_PackageDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Optionals_PackageDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Same width pinning, for the related bundle grid.
        /// </summary>
        private void Relateds_BundleDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Relateds_BundleDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Same width pinning, for the related package grid.
        /// </summary>
        private void Relateds_PackageDG_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Relateds_PackageDG.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Because settings are dependent on each other, this code handles this condition.
        /// </summary>
        private void SetEnablment()
        {
            // Set up visibility of related fields
            // if any of these are checked, set everything visible otherwise hide the rest
            if((CB_Force.IsChecked == true) || (CB_Background.IsChecked == true) || (CB_OnLaunch.IsChecked == true))
            {
                // Reached when at least one box is checked. With OnLaunch checked, the hours box
                // and ShowPrompt are enabled, UpdateBlocksActivation is enabled only while
                // ShowPrompt is checked, and Force stays enabled; for example, OnLaunch plus
                // ShowPrompt enables all four controls.
                if(CB_OnLaunch.IsChecked == true)
                {
                    TB_OnLaunch.IsEnabled = true;
                    CB_ShowPrompt.IsEnabled = true;
                    if(CB_ShowPrompt.IsChecked == true)
                    {
                        CB_UpdateBlocksActivation.IsEnabled = true; ;
                    }
                    else
                    {
                        CB_UpdateBlocksActivation.IsEnabled = false;
                    }
                    CB_Force.IsEnabled = true;
                }
                else
                {
                    // Force or Background checked without OnLaunch disables all four controls,
                    // Force included; for example, Background alone leaves CB_Force disabled.
                    TB_OnLaunch.IsEnabled = false;
                    CB_ShowPrompt.IsEnabled = false;
                    CB_UpdateBlocksActivation.IsEnabled = false;
                    CB_Force.IsEnabled = false;
                }
            }
            else
            {
                // With nothing checked, the OnLaunch-dependent controls are disabled and only
                // Force is enabled.
                TB_OnLaunch.IsEnabled = false;
                CB_ShowPrompt.IsEnabled = false;
                CB_UpdateBlocksActivation.IsEnabled = false;
                CB_Force.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each check box handler only recomputes the enabled states. They also fire when
        /// InitializeFields sets IsChecked in code.
        /// </summary>
        private void CB_OnLaunch_Checked(object sender, RoutedEventArgs e)
        {
            SetEnablment();
        }

        private void CB_OnLaunch_Unchecked(object sender, RoutedEventArgs e)
        {
            SetEnablment();
        }

        /// <summary>
        /// Checking Background can change which branch SetEnablment takes; with OnLaunch unchecked
        /// it disables Force.
        /// </summary>
        private void CB_Background_Checked(object sender, RoutedEventArgs e)
        {
            SetEnablment();
        }

        /// <summary>
        /// ShowPrompt decides whether UpdateBlocksActivation is enabled, so both of its state
        /// changes rerun SetEnablment.
        /// </summary>
        private void CB_ShowPrompt_Checked(object sender, RoutedEventArgs e)
        {
            SetEnablment();
        }

        private void CB_ShowPrompt_Unchecked(object sender, RoutedEventArgs e)
        {
            SetEnablment();
        }
    }
}
