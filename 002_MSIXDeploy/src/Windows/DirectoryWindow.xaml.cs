/*
 * Shows a directory on disk as a tree. The constructor stores the root path, and InitializeDisplay
 * loads three icons. CreateTviPackageFolderEntry then walks the whole directory recursively before
 * the window is shown, making one TreeViewItem per folder and file, with headers built by the two
 * stack-panel builders. Failures while reading folders or files add to ErrorCount, which the walk
 * shares with InitializeDisplay, and any nonzero count turns the root's name red. The Expand All
 * and Collapse All buttons walk the finished tree through ExpandOrCollapseAll.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MSIXDeploy.Windows
{
    /// <summary>
    /// Interaction logic for DirectoryWindow.xaml
    /// </summary>
    public partial class DirectoryWindow : Window
    {
        /// <summary>
        /// These are read from application resources when the window is created, before the
        /// constructor body runs.
        /// </summary>
        private FontFamily UseFontFamily =
              Application.Current.Resources["BaseFontFamily"] as FontFamily;

        /// <summary>
        /// If the resource is missing or is not a double, "as double?" gives null and the cast
        /// throws, so construction fails.
        /// </summary>
        private double UseFontSize =
              (double)(Application.Current.Resources["BaseFontSizeMinus2"] as double?);
        private double ItemFontSize =
              (double)(Application.Current.Resources["BaseFontSize"] as double?);

        /// <summary>
        /// This is set once by the constructor and read only by InitializeDisplay, which builds the
        /// tree from it.
        /// </summary>
        private string rootPath;
        /// <summary>
        /// The root of the built tree; the expand and collapse buttons start from its children.
        /// </summary>
        private TreeViewItem tviPackageNode;

        private ImageSource ImageSourceContainerTop;
        private ImageSource ImageSourceContainerMerge;
        private ImageSource ImageSourceFileNormal;

        /// <summary>
        /// Counts every folder or file read that threw anywhere in the recursive walk; it is reset
        /// before each build.
        /// </summary>
        private int ErrorCount;

        /// <summary>
        /// The whole tree is built here, through InitializeDisplay, so a large root directory
        /// delays the window opening.
        /// </summary>
        public DirectoryWindow(string title, string RootPath)
        {
            InitializeComponent();

            Title = title;
            rootPath = RootPath;

            InitializeDisplay();
        }

        private void InitializeDisplay()
        {
            System.Reflection.Assembly WindowAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The icons must be loaded before the walk, because the stack-panel builders copy
            // these fields into each Image.
            ImageSourceContainerTop = MainWindow.GetSourceFromEmbeddedPng(
                                        WindowAssembly,
                                        "MSIXDeploy.Images.IconContainerTop16x12.png");
            ImageSourceContainerMerge = MainWindow.GetSourceFromEmbeddedPng(
                                                WindowAssembly,
                                                "MSIXDeploy.Images.IconContainerMerge16x12.png");
            ImageSourceFileNormal = MainWindow.GetSourceFromEmbeddedPng(
                                                WindowAssembly,
                                                "MSIXDeploy.Images.FileGeneric16x12.png");
            ErrorCount = 0;

            // The root gets the top-level icon and is expanded; every deeper folder uses the merge
            // icon and starts collapsed.
            DirectoryInfo pInfo = new DirectoryInfo(rootPath);

            tviPackageNode = CreateTviPackageFolderEntry(pInfo, isTopLevel: true);
            tviPackageNode.IsExpanded = true;
            TV_ViewVirtualFolders.Items.Add(tviPackageNode);

            // The root header is the StackPanel from CreateTviDirectoryStackPanel, so Children[1]
            // is its name TextBlock, after the icon at index 0.
            if (ErrorCount != 0)
            {
                try
                {
                    ((tviPackageNode.Header as StackPanel).Children[1] as TextBlock).Foreground =
                        Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds one folder node with its subfolders first and its files after, so folders list
        /// above files. A directory that cannot be listed still returns a node, with a red "Bad
        /// Folders" or "Bad Files" child that carries the exception message. The file pass runs
        /// even when the folder pass failed.
        /// </summary>
        private TreeViewItem CreateTviPackageFolderEntry(DirectoryInfo dInfo, bool isTopLevel = false)
        {
            TreeViewItem tvi = new TreeViewItem();

            // A flags enum prints as a comma list, for example "Hidden, Directory" for a hidden
            // folder.
            StackPanel sp = CreateTviDirectoryStackPanel(dInfo.Name, dInfo.Attributes.ToString(), isTopLevel);
            tvi.Header = sp;

            try
            {
                DirectoryInfo[] ChildDirectories = dInfo.GetDirectories();
                if ((ChildDirectories != null) && (ChildDirectories.Length != 0))
                {
                    foreach (DirectoryInfo ChildDirectory in ChildDirectories)
                    {
                        // This per-child catch lets the remaining siblings still be added when one
                        // subfolder's build throws.
                        try
                        {
                            TreeViewItem tviFolder = CreateTviPackageFolderEntry(ChildDirectory);
                            tvi.Items.Add(tviFolder);
                        }
                        catch (Exception)
                        {
                            ErrorCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when GetDirectories itself throws, for example when access to the folder
                // is denied.
                ErrorCount++;

                TreeViewItem tviFolder = new TreeViewItem();

                TextBlock tblockFolderError = new TextBlock();
                tblockFolderError.Text = "Bad Folders: " + ex.Message;
                tblockFolderError.Foreground =
                        Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                tviFolder.Header = tblockFolderError;
                tvi.Items.Add(tviFolder);

            }

            try
            {
                // EnumerateFiles reads lazily, so an error can come partway through the loop;
                // files added before it stay in the node.
                foreach (FileInfo fileInfo in dInfo.EnumerateFiles())
                {
                    try
                    {
                        TreeViewItem tviFile = new TreeViewItem();
                        StackPanel spFile = CreateTviFileStackPanel(fileInfo);
                        tviFile.Header = spFile;
                        tvi.Items.Add(tviFile);
                    }
                    catch (Exception)
                    {
                        ErrorCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorCount++;
                TreeViewItem tviFile = new TreeViewItem();

                TextBlock tblockFileError = new TextBlock();
                tblockFileError.Text = "Bad Files: " + ex.Message;
                tblockFileError.Foreground =
                        Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                tviFile.Header = tblockFileError;
                tvi.Items.Add(tviFile);
            }

            return tvi;
        }

        /// <summary>
        /// A null Attributes leaves out the attribute TextBlock, so the panel then has only the
        /// icon and the name.
        /// </summary>
        private StackPanel CreateTviDirectoryStackPanel(string name, string Attributes, bool IsTopLevel = false)
        {
            Image icon = new Image();
            if (IsTopLevel)
            {
                icon.Source = ImageSourceContainerTop;
            }
            else
            {
                icon.Source = ImageSourceContainerMerge;
            }

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(icon);

            TextBlock tblockName = new TextBlock();
            tblockName.Text = name;
            tblockName.Style = (Style)Application.Current.Resources["TVI_Named_Field"];
            sp.Children.Add(tblockName);

            if (Attributes != null)
            {
                TextBlock tblockAtt = new TextBlock();
                tblockAtt.Text = Attributes;
                tblockAtt.Style = (Style)Application.Current.Resources["TVI_Att_Field"];
                sp.Children.Add(tblockAtt);
            }

            return sp;
        }

        private StackPanel CreateTviFileStackPanel(FileInfo fInfo)
        {
            Image icon = new Image();
            icon.Source = ImageSourceFileNormal;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(icon);

            TextBlock tblockName = new TextBlock();
            tblockName.Text = fInfo.Name;
            tblockName.Style = (Style)Application.Current.Resources["TVI_Named_Field"];
            sp.Children.Add(tblockName);

            // N0 with the invariant culture groups thousands with commas and has no decimals: a
            // length of 1234567 shows as "1,234,567 bytes".
            string ByteCount = (fInfo.Length).ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + " bytes";
            if (ByteCount != null)
            {
                TextBlock tblockAtt = new TextBlock();
                tblockAtt.Text = ByteCount;
                tblockAtt.Style = (Style)Application.Current.Resources["TVI_Att_Field"];
                sp.Children.Add(tblockAtt);
            }

            return sp;
        }

        /// <summary>
        /// The button acts on the root's children only, so the root itself stays expanded and the
        /// top level stays visible.
        /// </summary>
        private void Button_CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if ((tviPackageNode != null) && (tviPackageNode.HasItems == true))
                {
                    foreach (TreeViewItem tvi in tviPackageNode.Items)
                    {
                        ExpandOrCollapseAll(tvi, false);
                    }
                }

                // This also clears the Files_Info text.
                Files_Info.Text = "";
            }
            catch (Exception)
            {
            }

            // The empty catch above lets this line run after any exception, so the wait cursor is
            // always cleared.
            Mouse.OverrideCursor = null;
        }

        private void Button_ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if ((tviPackageNode != null) && (tviPackageNode.HasItems == true))
                {
                    foreach (TreeViewItem tvi in tviPackageNode.Items)
                    {
                        ExpandOrCollapseAll(tvi, true);
                    }
                }

                Files_Info.Text = "";
            }
            catch
            {
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Leaf items are left unchanged, because IsExpanded is set only on nodes that have
        /// children; the call then recurses into those children.
        /// </summary>
        internal void ExpandOrCollapseAll(TreeViewItem tvi, bool action)
        {
            // Recursive function for expand/collapse
            if (tvi.HasItems == true)
            {
                tvi.IsExpanded = action;
                // Forces a layout pass on this node before its children are visited.
                tvi.UpdateLayout();

                foreach (TreeViewItem tviInner in tvi.Items)
                {
                    ExpandOrCollapseAll(tviInner, action);
                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void TV_ViewVirtualFolders_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void PrimaryGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
