/*
 * Lists VHDx package images from a share in one grid and the mounted images in another, and
 * deploys or removes them through right-click menus. Deploying runs three steps in order: mount
 * the image read-only into a folder under C:\Apps, stage the package in place from that folder,
 * then register it. Removal runs the reverse: deregister, destage, dismount. Each step records its
 * outcome in flags and error strings on the grid item, and every menu action ends by asking the
 * main window to refresh all package tabs. PowerShell work goes either to runspaces built from the
 * main window's shared configuration or to a separate Windows PowerShell 5.1 process.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Media;
using MSIXDeploy.Windows;

namespace MSIXDeploy.UserControls
{
    public partial class UC_VHDxsPackageList : UserControl
    {
        /// <summary>
        /// PowerShell prefix that switches the process-scope execution policy to Bypass, but only
        /// when both the UserPolicy and MachinePolicy scopes are Undefined, so a policy set by
        /// Group Policy is left as it is.
        /// </summary>
        public string ExPolicy = "if ( (get-executionpolicy -scope UserPolicy) -eq 'Undefined' -and (get-executionpolicy -scope MachinePolicy) -eq 'Undefined' ) { Set-ExecutionPolicy -ExecutionPolicy Bypass -Scope Process -Force };";
        public UC_VHDxsPackageList()
        {
            InitializeComponent();
        }

        #region VHDx package list related ----------------------------------------------------------------------------------------
        /// <summary>
        /// Keeps the row selection in step with cell clicks: the first selected cell's row becomes
        /// SelectedItem and the context menu is rebuilt for it. Any exception, such as the cast
        /// failing on a row that is not a package item, is ignored and the menu stays as it was.
        /// </summary>
        private void UncVHDxsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.UncVHDxsDataGrid.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.UncVHDxsDataGrid.SelectedCells[0];
                    UncVHDxsPackageItem pItem = (UncVHDxsPackageItem)dgci.Item;
                    this.UncVHDxsDataGrid.SelectedItem = pItem;
                    UncVHDxsPkgs_UpdateContentMenuItems(pItem);
                }
            }
            catch { }
        }
        /// <summary>
        /// On right-click, rebuilds the menu from the current SelectedIndex so it matches the row
        /// before it opens. The bounds check skips the case where nothing is selected (index -1).
        /// </summary>
        private void DG_UncVHDxsPkgs_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                int selectedRow = this.UncVHDxsDataGrid.SelectedIndex;
                if (selectedRow >= 0 && selectedRow < this.UncVHDxsDataGrid.Items.Count)
                {
                    UncVHDxsPackageItem pItem = (UncVHDxsPackageItem)this.UncVHDxsDataGrid.Items[selectedRow];
                    UncVHDxsPkgs_UpdateContentMenuItems(pItem);
                }
            }
            catch { }
        }
        /// <summary>
        /// Picks which actions the menu shows. A registered item offers only remove. An
        /// unregistered item offers deploy, and offers remove only when it is mounted, so a
        /// half-deployed image can still be cleaned up.
        /// </summary>
        private void UncVHDxsPkgs_UpdateContentMenuItems(UncVHDxsPackageItem pItem)
        {
            if (pItem.IsRegistered == true)
            {
                // Hiding here collapses the item rather than greying it out; see Set_MI_Disabled.
                Set_MI_Disabled(this.UncVHDxsMi_Deploy);
                Set_MI_Enabled(this.UncVHDxsMi_DeDeploy);
            }
            else
            {
                Set_MI_Enabled(this.UncVHDxsMi_Deploy);
                if (pItem.IsMounted == false)
                {
                    Set_MI_Disabled(this.UncVHDxsMi_DeDeploy);
                }
                else
                {
                    Set_MI_Enabled(this.UncVHDxsMi_DeDeploy);
                }
            }
        }
        /// <summary>
        /// Deploys the selected image while showing the wait cursor.
        /// </summary>
        private void UncVHDxsMi_Deploy_MouseClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                int selectedRow = this.UncVHDxsDataGrid.SelectedIndex;
                if (selectedRow >= 0 && selectedRow < this.UncVHDxsDataGrid.Items.Count)
                {
                    UncVHDxsPackageItem iItem = (UncVHDxsPackageItem)this.UncVHDxsDataGrid.Items[selectedRow];
                    // Builds a fresh runspace for this action from the main window's shared
                    // configuration.
                    Runspace myRs = RunspaceFactory.CreateRunspace(MainWindow.FindMainWindow(this).MsixDeployRunspaceConfig);
                    myRs.Open();
                    // The && short-circuits, so staging runs only after a successful mount, and
                    // registration only after both steps return true.
                    if (Perform_MountUncVHDxsPackageItem(myRs, iItem) && Perform_StageUncVHDxsPackageItem(iItem) )
                    {
                        Perform_RegisterUncVHDxsPackageItem(iItem);
                    }
                    myRs.Close();
                }
            }
            catch { }
            finally
            {
                // Runs after success, failure or a swallowed exception, so the tabs refresh and
                // the cursor is always restored.
                MainWindow.FindMainWindow(this).StartMajorRefresh_AllPackageTabs();
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Removes the selected image in reverse deploy order. The return values are ignored, so
        /// each step is attempted even when an earlier one fails. The wait cursor is only set once
        /// a valid row is known.
        /// </summary>
        private void UncVHDxsMi_DeDeploy_MouseClick(object sender, RoutedEventArgs e)
        {
            int selectedRow = this.UncVHDxsDataGrid.SelectedIndex;
            if (selectedRow >= 0 && selectedRow < this.UncVHDxsDataGrid.Items.Count)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    UncVHDxsPackageItem iItem = (UncVHDxsPackageItem)this.UncVHDxsDataGrid.Items[selectedRow];
                    Runspace myRs = RunspaceFactory.CreateRunspace(MainWindow.FindMainWindow(this).MsixDeployRunspaceConfig);
                    myRs.Open();
                    Perform_DeRegisterUncVHDxsPackageItem(iItem);
                    Perform_DeStageUncVHDxsPackageItem(iItem);
                    Perform_DeMountUncVHDxsPackageItem(myRs, iItem);
                    myRs.Close();
                }
                catch { }
                finally
                {
                    MainWindow.FindMainWindow(this).StartMajorRefresh_AllPackageTabs();
                    Mouse.OverrideCursor = null;
                }
            }
        }
        /// <summary>
        /// Mounts the image at C:\Apps\&lt;image file name&gt; and returns true only when a
        /// manifest can be read from the mounted files. On failure, MountingError explains why,
        /// except when the mount folder is already occupied.
        /// </summary>
        private bool Perform_MountUncVHDxsPackageItem(Runspace myRs, UncVHDxsPackageItem iItem)
        {
            bool bMounted = false;
            try
            {
                // Takes the text after the last backslash. For example, \\server\share\App.vhdx
                // gives "C:\Apps\App.vhdx" including the quotes. The quoted form is stored in
                // AccessPaths later, and the quotes are trimmed for the script.
                string accessPath = "\"C:\\Apps\\" + iItem.PackageFilePath.Substring(iItem.PackageFilePath.LastIndexOf("\\") + 1) + "\"";
                // Mounts read-only with no drive letter, keeps only partitions that carry a
                // volume, and adds the folder as their access path so the image contents appear
                // inside it.
                string pString = "Mount-DiskImage -ImagePath \"" + EscapeForPsDoubleQuotes(iItem.PackageFilePath) + "\" -PassThru -NoDriveLetter -Access ReadOnly | Get-Disk | Get-Partition | where { ($_ | Get-Volume) -ne $Null } | Add-PartitionAccessPath -AccessPath \"" + EscapeForPsDoubleQuotes(accessPath.Trim('"')) + "\"";
                DirectoryInfo rdi = new DirectoryInfo("C:\\Apps");
                // Creates the C:\Apps root on first use.
                if (rdi == null || !rdi.Exists)
                {
                    rdi.Create();
                }
                DirectoryInfo di = new DirectoryInfo("C:\\Apps\\" + iItem.PackageFilePath.Substring(iItem.PackageFilePath.LastIndexOf("\\") + 1));
                // A folder that still has content means something is already mounted or left
                // there, so the method returns false without touching it. An empty folder is
                // deleted and recreated.
                if (di != null && di.Exists)
                {
                    try
                    {
                        if (di.EnumerateFiles().Count() > 0 || di.EnumerateDirectories().Count() > 0)
                        {
                            return false;
                        }
                    }
                    catch { }
                    // If enumeration above threw, Delete still runs. Delete fails on a folder that
                    // is not empty, and that lands in the outer catch as a mounting exception.
                    di.Delete();
                }
                // The mount point has to exist as an empty folder before Add-PartitionAccessPath
                // can use it.
                di.Create();
                // The helper's return value is not checked. Success is judged afterwards by
                // whether files appeared in the folder.
                MainWindow.PsHelperOutsideContainer(pString, Environment.CurrentDirectory); 
                di = new DirectoryInfo("C:\\Apps\\" + iItem.PackageFilePath.Substring(iItem.PackageFilePath.LastIndexOf("\\") + 1));
                // A fresh DirectoryInfo is used so the folder's contents are read again after the
                // mount.
                if (di != null && di.Exists)
                {
                    try
                    {
                        if (di.EnumerateFiles().Count() > 0 || di.EnumerateDirectories().Count() > 0)
                        {
                            // Links the new mounted item and the source item both ways. The link
                            // stays in place even if no manifest is found below.
                            DeployedVHDxsPackageItem dvItem = new DeployedVHDxsPackageItem() { MatchingUncItem = iItem, IsRegistered = false };
                            iItem.MatchingMountedPackage = dvItem;
                            dvItem.AccessPaths = new string[] { accessPath };
                            dvItem.GetInternalDetailsFromManifest();
                            // A null or "Unknown" manifest name counts as a failed mount, even
                            // though the disk may in fact be attached.
                            if (dvItem.Manifest_Name != null && !dvItem.Manifest_Name.Equals("Unknown"))
                            {
                                iItem.IsMounted = true;
                                iItem.MountingError = null;
                                bMounted = true;
                            }
                            else
                            {
                                iItem.MountingError = "Unable to find Manifest.";
                            }

                        }
                        else
                        {
                            iItem.MountingError = "Unable to find mounted package files.";
                        }
                    }
                    catch
                    {
                        iItem.MountingError = "Unable to find mounted package files (Exception).";
                    }
                }
            }
            catch (Exception e)
            {
                iItem.MountingError = "Exception mounting: " + e.Message;
            }
            return bMounted;
        }
        /// <summary>
        /// Dismounts the image through the given runspace and returns true once Dismount-DiskImage
        /// reports no errors and the mount folder is gone or empty.
        /// </summary>
        private bool Perform_DeMountUncVHDxsPackageItem(Runspace myRs, UncVHDxsPackageItem iItem)
        {
            bool bDeMounted = false;
            try
            {
                Pipeline myPL = myRs.CreatePipeline();
                Command myCmd = new Command("Dismount-DiskImage");
                myCmd.Parameters.Add("ImagePath", iItem.PackageFilePath);
                myPL.Commands.Add(myCmd);
                Collection<PSObject> results = myPL.Invoke();
                // On errors, the error records are read until the stream ends, the flags are left
                // unchanged, and false is returned.
                if (myPL.HadErrors)
                {
                    while (!myPL.Error.EndOfPipeline)
                    {
                        string temp = "";
                        PSObject obj = myPL.Error.Read() as PSObject;
                        if (obj != null)
                        {
                            if (temp.Length > 0)
                            {
                                temp += "\n";
                            }
                            temp += obj.ToString();
                        }
                    }
                }
                else
                {
                    foreach (PSObject result in results)
                    {
                        string uString = result.ToString();
                    }
                    // Clears the mounted flag on both linked items before the folder cleanup, so
                    // they read as dismounted even if the cleanup below returns false.
                    iItem.IsMounted = false;
                    if (iItem.MatchingMountedPackage != null)
                    {
                        iItem.MatchingMountedPackage.IsMounted = false;
                    }
                    bDeMounted = true;
                    DirectoryInfo rdi = new DirectoryInfo("C:\\Apps\\" + iItem.PackageFilePath.Substring(iItem.PackageFilePath.LastIndexOf("\\") + 1));
                    if (rdi != null && rdi.Exists)
                    {
                        try
                        {
                            // Content left in the folder makes the method return false although
                            // the dismount itself succeeded. An empty folder is removed.
                            if (rdi.EnumerateFiles().Count() > 0 || rdi.EnumerateDirectories().Count() > 0)
                            {
                                return false;
                            }
                        }
                        catch { }
                        rdi.Delete();
                    }
                }
            }
            catch { }
            return bDeMounted;
        }
        /// <summary>
        /// Stages the mounted package in place, and reports success only if the follow-up check
        /// finds the package staged. Without a linked item and manifest path, it returns false and
        /// leaves StagingError unchanged.
        /// </summary>
        private bool Perform_StageUncVHDxsPackageItem(UncVHDxsPackageItem iItem)
        {
            bool bStaged = false;
            try
            {
                if (iItem.MatchingMountedPackage != null && iItem.MatchingMountedPackage.AppXManifestFile != null)
                {
                    string manifestFile = iItem.MatchingMountedPackage.AppXManifestFile;
                    Uri packageUri = new Uri(manifestFile.Substring(0, manifestFile.LastIndexOf("\\")).Replace("\\\\?\\", "file:///"));
                    // The returned code is not consulted. Staging is confirmed by querying the
                    // system afterwards.
                    StageSynchronouslyViaExternalPowerShell(iItem, packageUri);
                    if (VerifyIfPackagePublishedToAllUsers(iItem))
                    {
                        iItem.IsStaged = true;
                        iItem.StagingError = null;
                        bStaged = true;
                    }
                    else
                    {
                        iItem.StagingError = "Staging (External PowerShell) failed.";
                    }
                }
            }
            catch { }
            return bStaged;
        }
        /// <summary>
        /// Builds one script and runs it in a separate PowerShell process through the main window
        /// helper. The script stages the folder in place with the Windows Runtime PackageManager
        /// and waits for the result. This method's own return value stays 0.
        /// </summary>
        private int StageSynchronouslyViaExternalPowerShell(UncVHDxsPackageItem iItem, Uri packageMountedUri)
        {
            int rCode = 0;
            try
            {
                string psString1 = "[int]$RetCode=0;";
                // Loads the Windows Runtime PackageManager type and the assembly that bridges
                // WinRT async operations to .NET tasks.
                string psString2 = "[Windows.Management.Deployment.PackageManager,Windows.Management.Deployment,ContentType=WindowsRuntime] | Out-Null;Add-Type -AssemblyName System.Runtime.WindowsRuntime\n;";
                // Finds the generic AsTask overload for IAsyncOperationWithProgress by its
                // signature text, then closes it over DeploymentResult and DeploymentProgress, so
                // the staging operation can be awaited as a Task.
                string psString3 = "$asTask = ([System.WindowsRuntimeSystemExtensions].GetMethods() | Where-Object { $_.ToString() -eq 'System.Threading.Tasks.Task`1[TResult] AsTask[TResult,TProgress](Windows.Foundation.IAsyncOperationWithProgress`2[TResult,TProgress])' })[0];";
                string psString4 = "$asTaskAsyncOperation = $asTask.MakeGenericMethod([Windows.Management.Deployment.DeploymentResult], [Windows.Management.Deployment.DeploymentProgress]);";
                string psString5 = "$packageManager = New-Object -TypeName Windows.Management.Deployment.PackageManager;";
                string psString6 = "$folderAbsoluteUri='" + EscapeForPsSingleQuotes(packageMountedUri.ToString()) + "';";
                // StageInPlace registers the package contents where they lie on the mounted
                // volume, without copying them.
                string psString7 = "$asyncOperation = $packageManager.StagePackageAsync($folderAbsoluteUri, $null, 'StageInPlace') ;";
                // Polls once a second until the task reaches RanToCompletion or Faulted. The
                // script returns 1 on completion, -2 on fault, and -1 when no operation was
                // returned.
                string psString8 = "if ($asyncOperation -ne $null) {  $stagingResult = $asTaskAsyncOperation.Invoke($null, @($asyncOperation));  while ($stagingResult.Status -ne 'RanToCompletion' -and $stagingResult.Status -ne 'Faulted') { start-sleep 1 };  if ($stagingResult.Status -eq 'RanToCompletion') { $RetCode=1 } else { $RetCode=-2 }} else { $RetCode=-1 };";
                string psString9 = " return $RetCode";
                MainWindow.PsHelperOutsideContainer(psString1 + psString2 + psString3 + psString4 + psString5 + psString6 + psString7 + psString8 + psString9, Environment.CurrentDirectory);
                // This placeholder is replaced by the caller, with null after a successful check
                // or with a failure message otherwise.
                iItem.StagingError = "pending...";
            }
            catch (Exception e)
            {
                iItem.IsStaged = false;
                iItem.StagingError = "Exception external staging the package: " + e.Message;
            }
            return rCode;
        }
        /// <summary>
        /// Removes the staged package in two passes, each in its own out-of-process Windows
        /// PowerShell 5.1. A null linked item makes both passes throw inside their catches, and the
        /// method returns false.
        /// </summary>
        private bool Perform_DeStageUncVHDxsPackageItem(UncVHDxsPackageItem iItem) 
        {
            bool bDeStaged = false;
            // This removes the package for each user that has it
            try
            {
                // Looks up every user who has a package with this manifest name, and removes the
                // package by full name for each user's SID.
                string psString = "(Get-AppxPackage -AllUsers -Name '" + EscapeForPsSingleQuotes(iItem.MatchingMountedPackage.Manifest_Name) + "') | foreach { $_.PackageUserInformation } | foreach { $_.UserSecurityId.Sid } | foreach { Remove-AppxPackage -User $_ -Package '" + EscapeForPsSingleQuotes(iItem.MatchingMountedPackage.PackageFullName) + "'} ";
                using (PowerShellProcessInstance psProcess = new PowerShellProcessInstance(new Version(5, 1), null, null, false))
                {
                    string psExePath = psProcess.Process.StartInfo.FileName;
                    // Lowercases the path so the match ignores case, then points a 32-bit host at
                    // sysnative so the 64-bit powershell.exe starts and the Appx cmdlets act on
                    // the native package store.
                    psExePath = psExePath.ToLowerInvariant().Replace("\\syswow64\\", "\\sysnative\\");
                    psProcess.Process.StartInfo.FileName = psExePath;
                    // The runspace lives in the launched process. Disposing it and the process
                    // instance ends that process after each pass.
                    using (Runspace rs = RunspaceFactory.CreateOutOfProcessRunspace(null, psProcess))
                    {
                        rs.Open();
                        using (PowerShell ps = PowerShell.Create())
                        {
                            ps.Runspace = rs;
                            ps.AddScript(psString);
                            Collection<PSObject> results = ps.Invoke();
                            foreach (PSObject result in results)
                            {
                                string uString = result.ToString();
                            }
                        }
                    }
                }
            }
            catch { }
            // This removes the package for all users
            try
            {
                // The all-users removal is the pass whose success updates the flags.
                string psString = "Remove-AppxPackage -AllUsers -Package '" + EscapeForPsSingleQuotes(iItem.MatchingMountedPackage.PackageFullName) + "'";
                using (PowerShellProcessInstance psProcess = new PowerShellProcessInstance(new Version(5, 1), null, null, false))
                {
                    string psExePath = psProcess.Process.StartInfo.FileName;
                    psExePath = psExePath.ToLowerInvariant().Replace("\\syswow64\\", "\\sysnative\\");
                    psProcess.Process.StartInfo.FileName = psExePath;
                    using (Runspace rs = RunspaceFactory.CreateOutOfProcessRunspace(null, psProcess))
                    {
                        rs.Open();
                        using (PowerShell ps = PowerShell.Create())
                        {
                            ps.Runspace = rs;
                            ps.AddScript(psString);
                            Collection<PSObject> results = ps.Invoke();
                            foreach (PSObject result in results)
                            {
                                string uString = result.ToString();
                            }
                            // Success here only means Invoke returned without throwing.
                            // Non-terminating errors in the error stream are not inspected.
                            iItem.IsStaged = false;
                            if (iItem.MatchingMountedPackage != null)
                            {
                                iItem.MatchingMountedPackage.IsStaged = false;
                            }
                            bDeStaged = true;
                        }
                    }
                }
            }
            catch { }
            return bDeStaged;
        }
        /// <summary>
        /// Registers the staged package for the current user from its manifest under Program
        /// Files\WindowsApps, in a 64-bit Windows PowerShell 5.1 process. It needs a linked mounted
        /// item with access paths.
        /// </summary>
        private bool Perform_RegisterUncVHDxsPackageItem(UncVHDxsPackageItem iItem)
        {
            bool bRegistered = false;
            try
            {
                if (iItem.MatchingMountedPackage != null && iItem.MatchingMountedPackage.AccessPaths != null)
                {
                    string mManifestLocation = Environment.GetEnvironmentVariable("ProgramFiles") + "\\WindowsApps\\" + iItem.MatchingMountedPackage.PackageFullName + "\\AppXManifest.xml";
                    string psString1 = "Add-AppxPackage " + " -Path '" + EscapeForPsSingleQuotes(mManifestLocation) + "' " + " -DisableDevelopmentMode " + " -Register ";

                    using (PowerShellProcessInstance psProcess = new PowerShellProcessInstance(new Version(5, 1), null, null, false))
                    {
                        string psExePath = psProcess.Process.StartInfo.FileName;
                        psExePath = psExePath.ToLowerInvariant().Replace("\\syswow64\\", "\\sysnative\\");
                        psProcess.Process.StartInfo.FileName = psExePath;
                        using (Runspace rs = RunspaceFactory.CreateOutOfProcessRunspace(null, psProcess))
                        {
                            rs.Open();
                            using (PowerShell ps = PowerShell.Create())
                            {
                                ps.Runspace = rs;
                                ps.AddScript(psString1);
                                Collection<PSObject> results = ps.Invoke();
                                // A generic message is set first, and replaced below by the full
                                // error text.
                                if (ps.HadErrors)
                                {
                                    iItem.RegistrationError = "Error registering the package.";
                                }
                                foreach (PSObject result in results)
                                {
                                    string uString = result.ToString();
                                }
                                if (ps.HadErrors)
                                {
                                    string allErrors = "";
                                    // Joins every error record with CRLF, so RegistrationError
                                    // shows all the reasons, not just the first.
                                    foreach (ErrorRecord oneError in ps.Streams.Error)
                                    {
                                        if (allErrors.Length > 0)
                                        {
                                            allErrors += "\r\n";
                                        }
                                        allErrors += oneError.ToString();
                                    }
                                    iItem.RegistrationError = allErrors;
                                }
                                else
                                {
                                    // RegistrationError is cleared only when the linked item
                                    // exists, and that item's registered flag is set at the same
                                    // time.
                                    iItem.IsRegistered = true;
                                    if( iItem.MatchingMountedPackage != null )
                                    {
                                        iItem.MatchingMountedPackage.IsRegistered = true;
                                        iItem.RegistrationError = null;
                                    }
                                    bRegistered = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    iItem.RegistrationError = "Unable to register: No path.";
                }
            }
            catch (Exception e)
            {
                iItem.RegistrationError = "Exception registering: " + e.Message;
            }
            return bRegistered;
        }
        /// <summary>
        /// Deregisters the package only when a mounted item is linked, because the full name comes
        /// from that item. Otherwise it returns false.
        /// </summary>
        private bool Perform_DeRegisterUncVHDxsPackageItem(UncVHDxsPackageItem iItem)
        {
            bool bDeRegistered = false;
            try
            {
                if (iItem.MatchingMountedPackage != null)
                {
                    bDeRegistered = Perform_DeRegisterUncVHDxsPackageItemSynchronouslyViaExternalPowerShell(iItem);
                }
            }
            catch { }
            return bDeRegistered;
        }
        /// <summary>
        /// Removes the package for the current user only (no -AllUsers) in a separate process, and
        /// returns the helper's success value.
        /// </summary>
        private bool Perform_DeRegisterUncVHDxsPackageItemSynchronouslyViaExternalPowerShell(UncVHDxsPackageItem iItem)
        {
            bool bDeRegistered = false;
            try
            {
                string fullname = iItem.MatchingMountedPackage.PackageFullName;
                bDeRegistered = MainWindow.PsHelperOutsideContainer("Remove-AppXPackage -Package '" + EscapeForPsSingleQuotes(fullname) + "'", Environment.CurrentDirectory);
            }
            catch { }
            return bDeRegistered;
        }
        // helper
        private void Set_MI_Disabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Collapsed;
            mi.FontWeight = FontWeights.UltraLight;
            mi.Foreground = Application.Current.Resources["DisabledTabsForegroundBrush"] as SolidColorBrush;
        }
        /// <summary>
        /// Restores visibility and normal emphasis with the app's basic foreground brush.
        /// </summary>
        private void Set_MI_Enabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Visible;
            mi.FontWeight = FontWeights.SemiBold;
            mi.Foreground = Application.Current.Resources["BasicForeground"] as SolidColorBrush;
        }
        /// <summary>
        /// Makes text safe inside a PowerShell single-quoted string by doubling every quote
        /// character PowerShell treats as a single quote, including the typographic ones U+2018,
        /// U+2019, U+201A and U+201B. For example, O'Brien becomes O''Brien. Null becomes an empty
        /// string.
        /// </summary>
        private static string EscapeForPsSingleQuotes(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("'", "''").Replace("\u2018", "\u2018\u2018").Replace("\u2019", "\u2019\u2019").Replace("\u201A", "\u201A\u201A").Replace("\u201B", "\u201B\u201B");
        }
        /// <summary>
        /// Escapes text for a PowerShell double-quoted string with the backtick. The backtick is
        /// doubled first so the escapes added later are not doubled again. For example, a$b"c
        /// becomes a`$b`"c. Curly double quotes are escaped as well. Null becomes an empty string.
        /// </summary>
        private static string EscapeForPsDoubleQuotes(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("`", "``").Replace("$", "`$").Replace("\"", "`\"").Replace("\u201C", "`\u201C").Replace("\u201D", "`\u201D").Replace("\u201E", "`\u201E");
        }
        /// <summary>
        /// Rebuilds the mounted state for an image path by finding the attached disk whose Location
        /// matches it and reading its single partition. It returns null when nothing matches or any
        /// query fails.
        /// </summary>
        internal DeployedVHDxsPackageItem GetDeploymentStateOfUnc(string pUncPath)
        {
            DeployedVHDxsPackageItem dvItem = null;
            try
            {
                using Runspace myRs = RunspaceFactory.CreateRunspace(MainWindow.FindMainWindow(this).MsixDeployRunspaceConfig);
                myRs.Open();
                // Get the disk
                Pipeline myPL = myRs.CreatePipeline();
                // Get-Disk reports the image file path in Location for an attached virtual disk,
                // which makes that property the link back to the source path.
                String myString = "Get-Disk | Where-Object { $_.Location -EQ \"" + EscapeForPsDoubleQuotes(pUncPath) + "\" }";
                myPL.Commands.AddScript(myString);
                Collection<PSObject> results = myPL.Invoke();
                // Query errors are drained from the stream, and the method returns null.
                if (myPL.HadErrors)
                {
                    while (!myPL.Error.EndOfPipeline)
                    {
                        string temp = "";
                        PSObject obj = myPL.Error.Read() as PSObject;
                        if (obj != null)
                        {
                            if (temp.Length > 0)
                            {
                                temp += "\n";
                            }
                            temp += obj.ToString();
                        }
                    }
                }
                else if (results.Count > 0)
                {
                    foreach (PSObject result in results)
                    {
                        string pString = result.ToString();
                        string pLocation = null;
                        string pUniqueId = null;
                        string pNumber = null;
                        
                        try
                        {
                            // Each property read is guarded separately, so a disk object missing
                            // one property still yields the others as null.
                            pLocation = Convert.ToString(result.Members["Location"].Value);
                        }
                        catch { }
                        try
                        {
                            pUniqueId = Convert.ToString(result.Members["UniqueID"].Value);
                        }
                        catch { }
                        try
                        {
                            pNumber = Convert.ToString(result.Members["Number"].Value);
                        }
                        catch { }
                        // Compares again, ignoring case, and requires a UniqueId, which the
                        // partition lookup needs.
                        if (pLocation != null && pLocation.ToLower().Equals(pUncPath.ToLower()) && pUniqueId != null)
                        {
                            // Get the partion on the Disk
                            try
                            {
                                pString = "";
                                Pipeline pPL = myRs.CreatePipeline();
                                Command pCmdGetDisk = new Command("Get-Disk");
                                // Reselects the disk by UniqueId and pipes it to Get-Partition.
                                pCmdGetDisk.Parameters.Add("UniqueId", pUniqueId);
                                pPL.Commands.Add(pCmdGetDisk);
                                Command pCmdGetPartition = new Command("Get-Partition");
                                pPL.Commands.Add(pCmdGetPartition);
                                Collection<PSObject> pResults = pPL.Invoke();
                                if (pPL.HadErrors)
                                {
                                    while (!pPL.Error.EndOfPipeline)
                                    {
                                        string temp = "";
                                        PSObject obj = pPL.Error.Read() as PSObject;
                                        if (obj != null)
                                        {
                                            if (temp.Length > 0)
                                            {
                                                temp += "\n";
                                            }
                                            temp += obj.ToString();
                                        }
                                    }
                                }
                                else if ( pResults.Count == 1)
                                {
                                    // Only a disk with exactly one partition is accepted. Zero or
                                    // several partitions leave the result unset for this disk.
                                    try
                                    {
                                        // A cast failure or a manifest read failure is swallowed.
                                        // If several disks match, the last one that succeeds is
                                        // the one returned.
                                        string[] paths = (string[])pResults[0].Members["AccessPaths"].Value;
                                        // A freshly found disk is marked mounted only. Staging and
                                        // registration are false here and are not queried.
                                        dvItem = new DeployedVHDxsPackageItem() { Location = pLocation, UniqueID = pUniqueId, AccessPaths = paths, IsMounted = true, IsStaged = false, IsRegistered=false };
                                        dvItem.GetVolumeFromPartition(myRs, pResults[0]);
                                        dvItem.GetInternalDetailsFromManifest();
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return dvItem;
        }
        /// <summary>
        /// Asks the linked mounted item, in a new runspace, whether the package is staged. The
        /// method only ever sets IsStaged to true and never clears it.
        /// </summary>
        private bool VerifyIfPackagePublishedToAllUsers(UncVHDxsPackageItem iItem)
        {
            bool bStaged = false;
            if (iItem.MatchingMountedPackage != null)
            {
                Runspace myRs = RunspaceFactory.CreateRunspace(MainWindow.FindMainWindow(this).MsixDeployRunspaceConfig);
                myRs.Open();
                if (iItem.MatchingMountedPackage.VerifyIfPackageStaged(myRs))
                {
                    iItem.IsStaged = true;
                    bStaged = true;
                }
                myRs.Close();
            }
            return bStaged;
        }
        #endregion
        #region Deployed VHDx package list related ----------------------------------------------------------------------------------------
        /// <summary>
        /// Same selection sync as the source grid, for the mounted-image grid.
        /// </summary>
        private void DeployedVHDxsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.DeployedVHDxsDataGrid.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.DeployedVHDxsDataGrid.SelectedCells[0];
                    DeployedVHDxsPackageItem pItem = (DeployedVHDxsPackageItem)dgci.Item;
                    this.DeployedVHDxsDataGrid.SelectedItem = pItem;
                    DeployedVHDxsPkgs_UpdateContentMenuItems(pItem);
                }
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds the menu for the selected mounted row on right-click.
        /// </summary>
        private void DG_DeployedVHDxsPkgs_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                int selectedRow = this.DeployedVHDxsDataGrid.SelectedIndex;
                if (selectedRow >= 0 && selectedRow < this.DeployedVHDxsDataGrid.Items.Count)
                {
                    DeployedVHDxsPackageItem pItem = (DeployedVHDxsPackageItem)this.DeployedVHDxsDataGrid.Items[selectedRow];
                    DeployedVHDxsPkgs_UpdateContentMenuItems(pItem);
                }
            }
            catch { }
        }
        /// <summary>
        /// A mounted item always offers both actions, whatever its state.
        /// </summary>
        private void DeployedVHDxsPkgs_UpdateContentMenuItems(DeployedVHDxsPackageItem pItem) 
        {
            Set_MI_Enabled(this.DeployedVHDxsMi_Show);
            Set_MI_Enabled(this.DeployedVHDxsMi_DeDeploy);
        }
        /// <summary>
        /// Opens a window listing the mounted files, titled with the manifest name.
        /// </summary>
        private void DeployedVHDxsMi_DisplayFiles_MouseClick(object sender, RoutedEventArgs e)
        {
            int selectedRow = this.DeployedVHDxsDataGrid.SelectedIndex;
            if (selectedRow >= 0 && selectedRow < this.DeployedVHDxsDataGrid.Items.Count)
            {
                DeployedVHDxsPackageItem iItem = (DeployedVHDxsPackageItem)this.DeployedVHDxsDataGrid.Items[selectedRow];
                // The access path may come back wrapped in quotes.
                new DirectoryWindow(iItem.Manifest_Name, iItem.MountLocation.Trim('"')).Show();
            }
        }
        /// <summary>
        /// Removes a mounted image only if it is linked to a source item, since the removal steps
        /// work on that item. Without the link, only the refresh in finally runs.
        /// </summary>
        private void DeployedVHDxsMi_DeDeploy_MouseClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                int selectedRow = this.DeployedVHDxsDataGrid.SelectedIndex;
                if (selectedRow >= 0 && selectedRow < this.DeployedVHDxsDataGrid.Items.Count)
                {
                    DeployedVHDxsPackageItem iItem = (DeployedVHDxsPackageItem)this.DeployedVHDxsDataGrid.Items[selectedRow];
                    if (iItem.MatchingUncItem != null)
                    {
                        UncVHDxsPackageItem mItem = iItem.MatchingUncItem;
                        Runspace myRs = RunspaceFactory.CreateRunspace(MainWindow.FindMainWindow(this).MsixDeployRunspaceConfig);
                        myRs.Open();
                        Perform_DeRegisterUncVHDxsPackageItem(mItem);
                        Perform_DeStageUncVHDxsPackageItem(mItem);
                        Perform_DeMountUncVHDxsPackageItem(myRs, mItem);
                        myRs.Close();
                    }
                }
            }
            catch { }
            finally
            {
                MainWindow.FindMainWindow(this).StartMajorRefresh_AllPackageTabs();
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// The four size-change handlers have empty bodies, so resizing runs no code in this
        /// control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void UC_VHDxsPackageList_BaseGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void UncVHDxsDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void DeployedVHDxsDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }
        #endregion
    }
}
