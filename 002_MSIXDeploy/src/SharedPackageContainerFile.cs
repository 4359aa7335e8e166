/*
 * Models the items a deployment window shows for MSIX packages stored as VHD/VHDX images. It
 * covers container definition files saved as XML, disk images found on a share, packages mounted
 * on this machine, and per-operation timing records from deployment logs. A mounted package's
 * volume comes from Get-Volume on its partition, and its identity from the AppXManifest.xml under
 * its access paths. That identity then builds the package full and family names and feeds the
 * Get-AppxPackage staged and registered checks. Mounted and share items point at each other
 * through MatchingUncItem and MatchingMountedPackage, so error text and state can be merged for
 * display.
 */
namespace MSIXDeploy
{
    using MSIXDeploy.SharedPackageContainer;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml;

    /// <summary>
    /// One shared-package-container definition file on disk. It pairs the file's paths with the
    /// parsed container object and an optional match among installed containers.
    /// </summary>
    public class SharedPackageContainerFileItem
    {
        public string FullFilePath
        {
            get; set;
        }

        public string RelativeFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty container, so SaveFile and CloneFrom have an object to work with
        /// before any file is loaded.
        /// </summary>
        public AppSharedPackageContainer appSharedPackageContainer { get; set; } = new AppSharedPackageContainer(null);
        /// <summary>
        /// Stays null until matching code assigns an installed container. The three Get* display
        /// properties below all key off whether it is non-null.
        /// </summary>
        public SharedPackageContainerInstalledItem MatchingInstalledItem { get; set; } = null;
        public bool GetHasMatchingInstalled
        {
            get
            {
                if ( MatchingInstalledItem != null ) return true;
                return false;
            }
        }

        /// <summary>
        /// Highlights the item with the ConditionImportantGood resource when a matching installed
        /// container exists. Otherwise it uses the normal foreground. The cast yields null if the
        /// resource is missing or is not a SolidColorBrush.
        /// </summary>
        public SolidColorBrush GetIsDeployedBrush
        {
            get
            {
                if ( GetHasMatchingInstalled ) return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }

        public FontWeight GetIsDeployedFontWeight
        {
            get
            {
                if ( GetHasMatchingInstalled ) return FontWeights.UltraBold;
                return FontWeights.Normal;
            }
        }

        /// <summary>
        /// Copies the paths and a deep clone of the container, so edits to this copy's container do
        /// not reach the source item. MatchingInstalledItem is not copied and keeps whatever this
        /// instance already held. A null RelativeFilePath on the source throws.
        /// </summary>
        public void CloneFrom(SharedPackageContainerFileItem item )
        {
            this.FullFilePath = item.FullFilePath;
            this.RelativeFilePath = (string) item.RelativeFilePath.Clone();
            this.appSharedPackageContainer = item.appSharedPackageContainer.DeepClone();
        }
        /// <summary>
        /// Writes the container as a fresh XML document to FullFilePath. The declaration goes in
        /// first, and WriteNode then adds the container's own content.
        /// </summary>
        public void SaveFile()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xDec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild( xDec );
            this.appSharedPackageContainer.WriteNode( doc );
            // XmlDocument.Save replaces any existing file at this path and throws if the path is
            // null or not writable.
            doc.Save( this.FullFilePath);
        }
    }

    /// <summary>
    /// A package image mounted on this machine. The partition and volume are looked up through
    /// PowerShell. Identity fields are read from the AppXManifest.xml found on the mounted volume,
    /// and staged and registered status is checked with Get-AppxPackage. Failures are kept as text
    /// in the Stashed* properties for display, not thrown.
    /// </summary>
    public class DeployedVHDxsPackageItem
    {
        /// <summary>
        /// A PowerShell prefix that sets the Bypass execution policy for the current process only.
        /// It does so only when neither the user nor the machine Group Policy scope defines a
        /// policy, so a policy set through either scope is left alone.
        /// </summary>
        public string ExPolicy = "if ( (get-executionpolicy -scope UserPolicy) -eq 'Undefined' -and (get-executionpolicy -scope MachinePolicy) -eq 'Undefined' ) { Set-ExecutionPolicy -ExecutionPolicy Bypass -Scope Process -Force };";
        /// <summary>
        /// Null until a manifest Identity Name is read. Manifest_Name_Brush tests this field
        /// directly, because the public getter never returns null.
        /// </summary>
        private string _Manifest_Name = null;
        public string Location
        {
            get;
            set;
        }

        public string UniqueID
        {
            get;
            set;
        }

        public string DeciveID
        {
            get;
            set;
        }

        /// <summary>
        /// Mount points of the volume. Entries may carry double or single quotes, which
        /// GetInternalDetailsFromManifest strips before use. Only the first entry is shown by
        /// MountLocation.
        /// </summary>
        public string[] AccessPaths
        {
            get;
            set;
        }

        public PSObject PartitionPsObject
        {
            get;
            set;
        }

        public PSObject VolumePsObject
        {
            get;
            set;
        }

        public string VolumePath
        {
            get;
            set;
        }

        public string RootFolder
        {
            get;
            set;
        }
        public string SubRootFolder
        {
            get;
            set;
        }
        /// <summary>
        /// Full path of the first AppXManifest.xml found by findManifest. Only findManifest assigns
        /// it here, and no code in this class sets it back to null.
        /// </summary>
        public string AppXManifestFile
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the placeholder "Unknown" while no name has been read. The verify methods and
        /// brushes therefore treat a manifest whose Name is literally "Unknown" the same as a
        /// missing one.
        /// </summary>
        public string Manifest_Name
        {
            get
            {
                if ( _Manifest_Name != null )
                    return _Manifest_Name;
                return "Unknown";
            }
            set
            {
                _Manifest_Name = value;
            }
        }

        public string Manifest_Publisher
        {
            get;
            set;
        }

        /// <summary>
        /// Derived from Manifest_Publisher through Base32Encoding.ComputePublisherIdHash each time
        /// a Publisher attribute is read. It fills the last segment of both package name
        /// properties.
        /// </summary>
        public string Manifest_PublisherId
        {
            get;
            set;
        }

        public string Manifest_Version
        {
            get;
            set;
        }

        public string Manifest_ProcessorArchitecture
        {
            get;
            set;
        }

        /// <summary>
        /// The verify methods only ever set this and IsStaged to true. A failed check leaves an
        /// earlier true value in place.
        /// </summary>
        public bool IsRegistered
        {
            get;
            set;
        }

        public bool IsStaged
        {
            get; 
            set;
        }

        public bool IsMounted
        {
            get;
            set;
        }

        /// <summary>
        /// From just doing staging stash error, if there is one 
        /// </summary>
        public string StashedStagedError
        {
            get;
            set;
        }

        public string StashedStagedUserInfo
        {
            get;
            set;
        }

        public string StashedStagedStatus
        {
            get;
            set;
        }

        public string StashedRegisteredError
        {
            get;
            set;
        }

        /// <summary>
        /// Joins this item's staging error with the one on the matching share item, separated by
        /// CRLF. With no stashed error and a share error "X", the result is "\r\nX", with a leading
        /// line break. With neither, it is an empty string.
        /// </summary>
        public string GetStagingError
        {
            get
            {
                string error = StashedStagedError;
                if ( error == null) error = "";
                if ( MatchingUncItem != null)
                {
                    if ( MatchingUncItem.StagingError != null)
                    {
                        error = error + "\r\n" + MatchingUncItem.StagingError;
                    }
                }
                return error;
            }
        }
        /// <summary>
        /// Same merge as GetStagingError, but for registration errors.
        /// </summary>
        public string GetRegistrationError
        {
            get
            {
                string error = StashedRegisteredError;
                if ( error == null ) error = "";
                if (MatchingUncItem != null)
                {
                    if (MatchingUncItem.RegistrationError != null)
                    {
                        error = error + "\r\n" + MatchingUncItem.RegistrationError;
                    }
                }
                return error;
            }
        }

        public string GetStagingStatus
        {
            get
            {
                return StashedStagedStatus;
            }
        }
        public string GetStagingUserData
        {
            get
            {
                return StashedStagedUserInfo;
            }
        }

        /// <summary>
        /// Visible when either this item or its matching share item carries a staging error. An
        /// empty but non-null error string still counts as present.
        /// </summary>
        public Visibility StagingErrorVisibility
        {
            get
            {
                if ( StashedStagedError == null )
                {
                    if (MatchingUncItem == null || MatchingUncItem.StagingError == null)
                        return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible when either this item or its matching share item has a registration error, by
        /// the same rules as StagingErrorVisibility.
        /// </summary>
        public Visibility RegistrationErrorVisibility
        {
            get
            {
                if (StashedRegisteredError == null )
                {
                    if (MatchingUncItem == null || MatchingUncItem.RegistrationError == null)
                        return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Unlike the error visibilities, this collapses for an empty string as well as for null.
        /// </summary>
        public Visibility StagingStatusVisibility
        {
            get
            {
                if ( GetStagingStatus == null || GetStagingStatus.Length == 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility StagingUserDataVisibility
        {
            get
            {
                if ( GetStagingUserData == null || GetStagingUserData.Length == 0 )
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public UncVHDxsPackageItem MatchingUncItem
        {
            get;
            set;
        }

        /// <summary>
        /// Shows the first access path only when IsMounted is true and at least one path exists.
        /// Every other case shows "Not Mounted".
        /// </summary>
        public string MountLocation
        {
            get
            {
                if ( IsMounted )
                {
                    if ( AccessPaths != null && AccessPaths.Length > 0 )
                        return AccessPaths[0];
                    else
                    {
                        return "Not Mounted"; 
                    }
                }
                else
                {
                    return "Not Mounted";
                }
            }
        }

        /// <summary>
        /// Built on every read from the current manifest fields, so it changes as soon as those
        /// fields are set.
        /// </summary>
        public string PackageFullName
        {
            get
            {
                return GeneratePackageFullNameString();
            }
        }

        /// <summary>
        /// Name and publisher id joined by one underscore. For example, Name "App" with publisher
        /// id "abc" gives "App_abc".
        /// </summary>
        public string PackageFamilyName
        {
            get
            {
                return Manifest_Name + "_" + this.Manifest_PublisherId;
            }
        }

        /// <summary>
        /// Points at the manifest inside the installed package's folder under the fixed Program
        /// Files WindowsApps path, named by PackageFullName. It is not where the mounted image's
        /// manifest lives; that path is AppXManifestFile.
        /// </summary>
        public string PFAppXManifestFile
        {
            get
            {
                return @"C:\Program Files\WindowsApps\" + this.PackageFullName + @"\AppXManifest.xml";
            }
        }

        /// <summary>
        /// Flags the name in the ConditionImportantBad colour when no real name has been read.
        /// </summary>
        public SolidColorBrush Manifest_Name_Brush
        {
            get
            {
                if ( _Manifest_Name == null || _Manifest_Name.Equals("Unknown"))
                {
                    return Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                }
                return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }
        /// <summary>
        /// The reverse of Manifest_Name_Brush. It shows the good colour only once a real manifest
        /// name is known.
        /// </summary>
        public SolidColorBrush MatchingUncPackagePath_Brush
        {
            get
            {
                if ( _Manifest_Name == null || Manifest_Name.Equals("Unknown"))
                {
                    return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
                }
                return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
            }
        }
        /// <summary>
        /// Fills the Manifest_* fields from the Identity element of the first AppXManifest.xml
        /// found under the access paths. Paths are tried in order, and the loop stops after the
        /// first one that yields a manifest. Any exception, such as an unreadable directory or
        /// malformed XML, is swallowed. Fields read before the failure keep their values, and the
        /// rest stay as they were.
        /// </summary>
        public void GetInternalDetailsFromManifest()
        {
            try
            {
                if (AccessPaths != null)
                {
                    foreach ( string accessPath in AccessPaths )
                    {
                        // Quotes are removed because a quoted mount path would not resolve as a
                        // directory.
                        DirectoryInfo di = new DirectoryInfo(DeQuote(accessPath));
                        if (di != null)
                        {
                            // find the manifest file 
                            findManifest(di);
                            // a match ?
                            if ( AppXManifestFile != null )
                            {
                                XmlDocument doc = new XmlDocument();
                                using (StreamReader reader = new StreamReader(AppXManifestFile))
                                {
                                    doc.Load(reader);
                                    // GetElementsByTagName matches every element whose qualified
                                    // name is "Identity". If there is more than one, later
                                    // elements overwrite the values taken from earlier ones.
                                    // Attributes other than the four listed are ignored.
                                    XmlNodeList nodes = doc.GetElementsByTagName("Identity");
                                    foreach( XmlNode node in nodes)
                                    {
                                        XmlAttributeCollection atts = node.Attributes;
                                        foreach ( XmlAttribute att in atts)
                                        {
                                            switch (att.Name)
                                            {
                                                case "Name":
                                                    this.Manifest_Name = att.Value;
                                                    break;
                                                case "Publisher":
                                                    this.Manifest_Publisher = att.Value;
                                                    this.Manifest_PublisherId = Base32Encoding.ComputePublisherIdHash(this.Manifest_Publisher);
                                                    break;
                                                case "Version":
                                                    this.Manifest_Version = att.Value;
                                                    break;
                                                case "ProcessorArchitecture":
                                                    this.Manifest_ProcessorArchitecture = att.Value;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                    doc = null;
                                }

                                // Ends the whole method after the first manifest is read, so
                                // remaining access paths are not searched.
                                return; // one match is enough
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // not much we can do here
            }
        }

        /// <summary>
        /// Records the partition, then asks Get-Volume in the given runspace for its volume. The
        /// volume object and path are stored only when the command reports no errors and returns
        /// exactly one result. Otherwise they keep their earlier values. Exceptions are swallowed
        /// as well, for example from a runspace that is not open.
        /// </summary>
        public void GetVolumeFromPartition( Runspace myRs, PSObject partitionResult)
        {
            // Assigned before the try block, so the partition is kept even when the volume lookup
            // fails.
            this.PartitionPsObject = partitionResult;
            try
            {
                Pipeline executionPipeline = myRs.CreatePipeline();
                Command getVolume = new Command("Get-Volume");
                getVolume.Parameters.Add("Partition", partitionResult);
                executionPipeline.Commands.Add(getVolume);
                Collection<PSObject> results = executionPipeline.Invoke();
                // The error stream is read until it ends, which empties it before the method
                // returns. Nothing from it is stored on this object.
                if (executionPipeline.HadErrors)
                {
                    while (executionPipeline.Error.EndOfPipeline is false)
                    {
                        string errorText = "";
                        PSObject o = executionPipeline.Error.Read() as PSObject;
                        if (o != null)
                        {
                            if (errorText.Length > 0)
                            {
                                errorText = errorText + "\n";
                            }
                            errorText += o.ToString();
                        }
                    }
                }
                else if (results.Count == 1)
                {
                    // The volume object is stored before Path is read. If the result has no Path
                    // member, the following line throws and is swallowed, which leaves
                    // VolumePsObject set but VolumePath unchanged.
                    this.VolumePsObject = results[0];
                    // The as-cast gives null when Path is not a string.
                    this.VolumePath = results[0].Members["Path"].Value as string;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Depth-first search for AppXManifest.xml. A directory's own file wins over its
        /// subdirectories, and subdirectories are visited in the order GetDirectories returns them.
        /// The search stops as soon as AppXManifestFile is non-null.
        /// </summary>
        private void findManifest( DirectoryInfo di)
        {
            if ( File.Exists( di.FullName + "\\AppXManifest.xml"))
            {
                AppXManifestFile = di.FullName + "\\AppXManifest.xml";
                return; 
            }
            // GetDirectories throws on directories that cannot be listed. The exception rises to
            // GetInternalDetailsFromManifest, which swallows it and ends the search.
            foreach ( DirectoryInfo subDirectory in di.GetDirectories())
            {
                this.findManifest( subDirectory);
                if ( AppXManifestFile != null)
                {
                    break;
                }
            }
        }

        private string GeneratePackageFullNameString()
        {
            return Manifest_Name + "_" + Manifest_Version + "_" + Manifest_ProcessorArchitecture + "__" + Manifest_PublisherId;
        }

        /// <summary>
        /// Strips every double and single quote anywhere in the path, not only at its ends. Null
        /// passes through as null.
        /// </summary>
        private string DeQuote( string path)
        {
            if (path == null)
            {
                return null;
            }
            return path.Replace("\"", "").Replace("'", "");
        }

        /// <summary>
        /// Checks whether any user has the package staged, and records the outcome in IsStaged and
        /// StashedStagedError. The runspace argument is not used. The script runs through
        /// MainWindow.PsHelperOutsideContainer, and a true return counts as staged. The method
        /// returns true only on that success path.
        /// </summary>
        public bool VerifyIfPackageStaged( Runspace  myRs)
        {
            bool isStaged = false;
            if ( Manifest_Name != null && !Manifest_Name.Equals("Unknown"))
            {
                // -AllUsers makes this a machine-wide check, so a package staged for any user
                // counts; VerifyIfPackageRegistered omits it and so checks only the current user.
                // Get-AppxPackage finds nothing without an error, so the script fails on its own then.
                string script = "if (-not (Get-AppxPackage -AllUsers -Name '" + Manifest_Name.Replace("'", "''") + "')) { exit 1 }";
                try
                {
                    // The name is embedded in a single-quoted PowerShell string, with each '
                    // doubled so the quote stays literal. For example, a'b becomes 'a''b'.
                    if ( MainWindow.PsHelperOutsideContainer(script, Environment.CurrentDirectory) )
                    {
                        isStaged = true;
                        this.IsStaged = true;
                        this.StashedStagedError = null;
                    }
                    else
                    {
                        this.StashedStagedError = "PostCheck: Not staged.";
                    }
                }
                catch (Exception ex)
                {
                    // The script text is added to the message, so the failing command is shown
                    // alongside the error.
                    this.StashedStagedError = "PsCheck: Exception " + ex.Message + $"\r\n           script=\"{script}\"";
                }
            }
            else
            {
                // Without a real manifest name there is nothing to query, so the check is recorded
                // as failed without running PowerShell.
                this.StashedStagedError = "PosCheck: Did not know package name.";
            }
            return isStaged;
        }

        /// <summary>
        /// Same flow as VerifyIfPackageStaged, but without -AllUsers, and the outcome goes to
        /// IsRegistered and StashedRegisteredError. Unlike the staging check, the exception text
        /// does not include the script.
        /// </summary>
        public bool VerifyIfPackageRegistered( Runspace myRs)
        {
            bool isregistered = false;
            if ( Manifest_Name != null && !Manifest_Name.Equals("Unknown"))
            {
                try
                {
                    if (MainWindow.PsHelperOutsideContainer( "if (-not (Get-AppxPackage -Name '" + Manifest_Name.Replace("'", "''") + "')) { exit 1 }", System.Environment.CurrentDirectory ))
                    {
                        isregistered = true;
                        this.IsRegistered = true;
                        this.StashedRegisteredError = null;
                    }
                    else
                    {
                        this.StashedRegisteredError = "PostCheck: Not registered.";
                    }
                }
                catch (Exception ex)
                {
                    this.StashedRegisteredError = "PsCheck: Exception " + ex.Message;
                }
            }
            else
            {
                this.StashedRegisteredError = "Pscheck: Did not know package name.";
            }
            return isregistered;
        }
    }

    /// <summary>
    /// A VHD or VHDX package file found under a share root. It holds its size and date, the errors
    /// from mount, stage and register attempts, a link to the matching mounted package, and
    /// tri-state flags that drive the State text and colour brushes.
    /// </summary>
    public class UncVHDxsPackageItem
    {
        /// <summary>
        /// path relative to the root, and including root
        /// </summary>
        public String PackageRelativePath { get; set; }
        /// <summary>
        /// The absolute path including all of the network file system 
        /// </summary>
        public String PackageFilePath { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }

        /// <summary>
        /// Set from FileInfo.Length at construction. The cast to ulong is lossless because a file
        /// length is never negative.
        /// </summary>
        public ulong Size { get; set; }

        /// <summary>
        /// Reads the file length and date at construction, so the path must name an existing file or
        /// FileInfo.Length throws; they are not refreshed later.
        /// </summary>
        public UncVHDxsPackageItem(string path, string relativepath)
        {
            this.PackageFilePath = path;
            this.PackageRelativePath = relativepath;
            System.IO.FileInfo curFile = new System.IO.FileInfo(path);
            Size = (ulong)curFile.Length;
            LastWriteTimeUtc = curFile.LastWriteTimeUtc;
        }

        public string MountingError
        {
            get;
            set;
        }
        public string StagingError
        {
            get;
            set;
        }
        public string RegistrationError
        {
            get;
            set;
        }

        public Visibility MountingErrorVisibility
        {
            get
            {
                if (MountingError == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility StagingErrorVisibility
        {
            get
            {
                if (StagingError == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility RegistrationErrorVisibility
        {
            get
            {
                if (RegistrationError == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public DeployedVHDxsPackageItem MatchingMountedPackage
        {
            get;
            set;
        }

        /// <summary>
        /// The comparison ignores case through ToLower. ".vhdx" names do not end with ".vhd", so at
        /// most one of IsVHD and IsVHDx is true. A null PackageRelativePath throws.
        /// </summary>
        public bool IsVHD
        {
            get
            {
                return PackageRelativePath.ToLower().EndsWith(".vhd");
            }
        }

        public bool IsVHDx
        {
            get
            {
                return PackageRelativePath.ToLower().EndsWith(".vhdx");
            }
        }

        /// <summary>
        /// Formats with thousands separators in the invariant culture, so 1234567 bytes shows as
        /// "1,234,567" on every machine locale.
        /// </summary>
        public String GetSize
        {
            get
            {
                if (Size >= 0)
                    return Size.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
                return "-    ";

            }
        }

        /// <summary>
        /// Nullable so the flags can also hold null. Null is treated like false by every check
        /// below, since those checks compare against true.
        /// </summary>
        public bool? IsMounted { get; set; } = false;
        public bool? IsStaged { get; set; } = false;
        public bool? IsRegistered { get; set; } = false; 

        /// <summary>
        /// The getter is true when at least one of the three flags is true.
        /// </summary>
        public bool? IsDeployed
        {
            get
            {
                if (IsMounted == true || IsStaged == true || IsRegistered == true)
                    return true;
                return false;
            }
            set
            {
                IsMounted = true;
                IsStaged = true;
                IsRegistered = true;
            }
        }

        /// <summary>
        /// Reports the furthest stage reached, checked from Registered down to Mounted. With
        /// IsMounted and IsStaged true but IsRegistered false, the result is "Staged".
        /// </summary>
        public string State
        {
            get
            {
                if ( IsRegistered == true)
                    return "Registered";
                if ( IsStaged == true)
                    return "Staged";
                if ( IsMounted == true)
                    return "Mounted";
                return "Not deployed";
            }
        }

        /// <summary>
        /// The three Found* brushes colour each stage independently, so a registered package that
        /// is not flagged as mounted still shows the mount stage in the normal colour.
        /// </summary>
        public SolidColorBrush FoundMatchingMountedBrush
        {
            get
            {
                if (IsMounted == true)
                return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }

        public SolidColorBrush FoundMatchingStagedBrush
        {
            get
            {
                if (IsStaged == true)
                    return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }

        public SolidColorBrush FoundMatchingRegisteredBrush
        {
            get
            {
                if (IsRegistered == true)
                    return Application.Current.Resources["ConditionImportantGood"] as SolidColorBrush;
                return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
            }
        }
    }

    /// <summary>
    /// One deployment timing record. Its TimesString holds "label:value ms" pairs. Setting it
    /// rebuilds a horizontal bar of coloured blocks, one block per timed step, with widths scaled
    /// by ratio. OperationTypeBrush and DeploymentTypeDescription turn the operation code into a
    /// colour and a text line.
    /// </summary>
    public class LogPerfEntry
    {
        public string Name { get; set; }
        public string DeploymentOperation { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Replaced with a new panel each time TimesString is set, so any view holding the old
        /// panel must read this property again.
        /// </summary>
        public StackPanel Times { get; set; }
        /// <summary>
        /// Sum of every step drawn in Times, including unrecognised labels. The overall time is not
        /// included. It is reset to zero on each TimesString assignment.
        /// </summary>
        public int addedtime { get; set; }

        public string OverallTimeAsString { get; set; }

        private string _TimesString = null;
        /// <summary>
        /// Stores the raw text, then parses it into Times, OverallTime and addedtime. The value
        /// must not be null, because Split would throw after the field and panel are already
        /// replaced. Each value must parse as an integer, or Convert.ToInt32 throws out of the
        /// setter with only part of the bar built.
        /// </summary>
        public string TimesString { get { return _TimesString; } 
            set
            {
                _TimesString = value;
                Times = new StackPanel();
                Times.Orientation = Orientation.Horizontal;
                // break times up into borders
                string[] delimiters = ["ms"];
                // Splitting on "ms" cuts the text into one piece per step. For example, "Overall
                // time:120ms\r\nGap:5ms" gives "Overall time:120", "\r\nGap:5" and a trailing "".
                // A label that itself contained "ms" would be cut apart here.
                string[] times = value.Split(delimiters, StringSplitOptions.None);
                addedtime = 0;
                foreach (string time in times)
                {
                    // Pieces without exactly one colon are skipped, which removes the empty tail
                    // left after the last "ms".
                    string[] labelAmt = time.Split(':');
                    if (labelAmt.Count() != 2)
                        continue;
                    // Only a CRLF directly at the start is removed, so "\r\nGap" matches the "Gap"
                    // case. Other leading whitespace stays part of the label and falls through to
                    // the default case.
                    if (labelAmt[0].StartsWith("\r\n"))
                        labelAmt[0] = labelAmt[0].Substring(2);
                    switch (labelAmt[0])
                    {
                        // The overall time only sets OverallTime and its text. It adds no block
                        // and is not counted in addedtime.
                        case "Overall time":
                            OverallTime = Convert.ToInt32(labelAmt[1]);
                            OverallTimeAsString = labelAmt[1] + " ms";
                            break;
                        // Each known label draws a 16-pixel-high block whose width is ratio times
                        // the milliseconds. With ratio 0.5, "Gap:40" gives a grey block 20 pixels
                        // wide, plus a tooltip "Gap 40 ms".
                        case "Gap":
                            int thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border gapTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Gray),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(gapTime);
                            break;
                        case "Enqueue cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border enqueueTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Green),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(enqueueTime);
                            break;
                        case "Dequeue delay":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border dequeueTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Blue),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(dequeueTime);
                            break;
                        case "Bundle processing cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border bundleProcessingTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Purple),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(bundleProcessingTime);
                            break;
                        case "Indexing cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border indexingTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Yellow),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(indexingTime);
                            break;
                        case "Resolve dependency cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border resolveDependencyTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Brown),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(resolveDependencyTime);
                            break;
                        case "Check approval cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border checkApprovalTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.LightGreen),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(checkApprovalTime);
                            break;
                        case "Evaluation cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border evaluationTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Chocolate),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(evaluationTime);
                            break;
                        case "Hardlinking evaluation cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border hardLinkingEvaluationTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.BurlyWood),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(hardLinkingEvaluationTime);
                            break;
                        case "Stage required cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border stageRequiredTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.LightCyan),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(stageRequiredTime);
                            break;
                        case "Flushing and closing files cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border flushingClosingFilesTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Crimson),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(flushingClosingFilesTime);
                            break;
                        case "Machine register cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border machineRegisterTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.CornflowerBlue),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(machineRegisterTime);
                            break;
                        case "Stage user data cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border stageUserData = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Peru),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(stageUserData);
                            break;
                        case "Registration cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border registrationTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Plum),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(registrationTime);
                            break;
                        case "Repository commit transaction cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border repositoryCommitTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.DarkOrange),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(repositoryCommitTime);
                            break;
                        case "Data flush cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border dataFlushTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Cornsilk),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(dataFlushTime);
                            break;
                        case "Post DeStage repository commit transaction cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border postDestageRepositoryCommitTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.DarkOliveGreen),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(postDestageRepositoryCommitTime);
                            break;
                        case "Remaining cost":
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border remainingTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.BlueViolet),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(remainingTime);
                            break;
                        // Unrecognised labels are still counted and drawn, in black, so the bar
                        // stays complete when new step names appear.
                        default:
                            thisTime = Convert.ToInt32(labelAmt[1]);
                            addedtime += thisTime;
                            Border unknownTime = new()
                            {
                                Height = 16.0,
                                Width = ratio * thisTime,
                                Background = new SolidColorBrush(Colors.Black),
                                ToolTip = labelAmt[0] + " " + labelAmt[1] + " ms"
                            };
                            Times.Children.Add(unknownTime);
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// In the light theme, the colours for operation codes 1, 4, 6 and 11 are fixed; other
        /// themes take them from the RecordType* resources. A new brush is created on each read in
        /// the light theme. DeploymentOperation must be non-null, or Equals throws.
        /// </summary>
        public SolidColorBrush OperationTypeBrush
        {
            get
            {
                if ( App.currentTheme == Theme.Light)
                {
                    if (DeploymentOperation.Equals("1"))
                        return new SolidColorBrush(Colors.DarkOliveGreen);
                    if (DeploymentOperation.Equals("4"))
                        return new SolidColorBrush(Colors.SlateBlue);
                    if (DeploymentOperation.Equals("6"))
                        return new SolidColorBrush(Colors.DarkGreen);
                    if (DeploymentOperation.Equals("11"))
                        return new SolidColorBrush(Colors.DarkSeaGreen);

                    return new SolidColorBrush(Colors.Black);
                }
                if (DeploymentOperation.Equals("1"))
                    return Application.Current.Resources["RecordType1Color"] as SolidColorBrush;
                if (DeploymentOperation.Equals("4"))
                    return Application.Current.Resources["RecordType4Color"] as SolidColorBrush;
                if (DeploymentOperation.Equals("6"))
                    return Application.Current.Resources["RecordType6Color"] as SolidColorBrush;
                if (DeploymentOperation.Equals("11"))
                    return Application.Current.Resources["RecordType11Color"] as SolidColorBrush;
                return Application.Current.Resources["RecordTypeDefaultColor"] as SolidColorBrush;

            }
        }
        /// <summary>
        /// Codes 1, 4, 6 and 11 get a descriptive verb phrase. Any other code is shown as its raw
        /// value. For example, code 4 with OverallTime 120 reads "Stage Package took 120 ms at "
        /// followed by the timestamp.
        /// </summary>
        public string DeploymentTypeDescription
        {
            get
            {
                if (DeploymentOperation.Equals("1"))
                    return "Add/Update Package took " + OverallTime.ToString() + " ms at " + Timestamp.ToString();
                if (DeploymentOperation.Equals("4"))
                    return "Stage Package took " + OverallTime.ToString() + " ms at " + Timestamp.ToString();
                if (DeploymentOperation.Equals("6"))
                    return "Register Package took " + OverallTime.ToString() + " ms at " + Timestamp.ToString();
                if (DeploymentOperation.Equals("11"))
                    return "Stage UserData Package took " + OverallTime.ToString() + " ms at " + Timestamp.ToString();
                return DeploymentOperation + " took " + OverallTime.ToString() + " ms at " + Timestamp.ToString();
            }
        }

        /// <summary>
        /// Zero until a TimesString containing an "Overall time" piece is parsed.
        /// </summary>
        public int OverallTime
        {
            get;
            set;
        }

        /// <summary>
        /// Reparses the stored text so the block widths follow a changed ratio. TimesString must
        /// have been set first, or the null text makes the setter throw.
        /// </summary>
        public void UpdateTimesForRatio()
        {
            this.TimesString = _TimesString; 
        }

        /// <summary>
        /// Pixels per millisecond for the blocks in Times. It takes effect only at the next
        /// TimesString assignment or UpdateTimesForRatio call.
        /// </summary>
        public double ratio
        {
            get;
            set;
        } = 1.0;
    }
}
