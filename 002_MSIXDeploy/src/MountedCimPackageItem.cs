/*
 * Describes one mounted CIM volume holding an MSIX package. The constructor stores the volume path
 * and serial, then GetInternalDetails walks the volume's folders and hands file lists to
 * ProcessFiList, which reads identity fields from AppxManifest.xml; TestIfJunctionExists runs
 * last. GeneratePackageFullNameString joins the identity fields into a package full name, which
 * the junction test uses as a folder name. Scanning errors are swallowed, so a volume without a
 * readable manifest still yields an item whose name shows as Unknown. TryUnMount parses a GUID out
 * of the volume path for the native CimIfDisMount entry point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace MSIXDeploy
{
    public class MountedCimPackageItem
    {
        public string Volume { get; set; }
        public string Serial { get; set; }
        public string RootFolder { get; set; }
        public string SubRootFolder { get; set; }
        private string _Manifest_Name;
        public string Manifest_Name
        {
            get
            {
                if (_Manifest_Name != null)
                {
                    return (_Manifest_Name);
                }
                else
                {
                    return ("Unknown");
                }
            }
            set
            {
                _Manifest_Name = value;
            }
        }

        public string Manifest_Publisher { get; set; }
        public string Manifest_PublisherId { get; set; }
        public string Manifest_Version { get; set; }
        public string Manifest_ProcessorArchitecture { get; set; }
        public bool JunctionExists { get; set; }
        public bool IsRegistered { get; set; }

        /// <summary>
        /// Tests the backing field rather than Manifest_Name, whose getter substitutes Unknown and
        /// is never null. A name never read from a manifest thus gets the ConditionImportantBad
        /// brush.
        /// </summary>
        public SolidColorBrush Manifest_Name_Brush
        {
            get
            {
                if (_Manifest_Name == null)
                {
                    return Application.Current.Resources["ConditionImportantBad"] as SolidColorBrush;
                }
                else
                {
                    return Application.Current.Resources["BasicForeground"] as SolidColorBrush;
                }
            }
        }

        public MountedCimPackageItem(string volume, string serial)
        {
            this.Volume = volume;
            this.Serial = serial;
            this.GetInternalDetails();
        }

        [DllImport("CimIf.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "CimIfDisMount")]
        static extern IntPtr CimIfDisMount(ref Guid InterfaceGuid);

        public void TryUnMount()
        {
            // Takes the text between the first { and the last } of Volume; for a path ending in
            // Volume{G}\ that is G. The Guid constructor throws if that text is not a GUID.
            int guidStartPos = this.Volume.IndexOf("{") + 1;
            int guidEndPos = this.Volume.LastIndexOf("}");
            string theguid = this.Volume.Substring(guidStartPos, guidEndPos - guidStartPos);
            var theguidfinal = new Guid(theguid);
            MountedCimPackageItem.CimIfDisMount(ref theguidfinal);
        }

        public string GeneratePackageFullNameString()
        {
            return (this.Manifest_Name + "_" + Manifest_Version + "_" + Manifest_ProcessorArchitecture + "__" + Manifest_PublisherId);
        }

        /// <summary>
        /// Looks for a junction named after the package full name under the fixed C:\temp\Cimfs
        /// folder. It records the result in JunctionExists and returns it; any exception, such as a
        /// missing path, counts as no junction.
        /// </summary>
        public bool TestIfJunctionExists()
        {
            var provider = NCode.ReparsePoints.ReparsePointFactory.Provider;

            try
            {
                string theJunction = @"C:\temp\Cimfs\" + this.GeneratePackageFullNameString();
                var theLink = provider.GetLink(theJunction);
                if (theLink.Type == NCode.ReparsePoints.LinkType.Junction)
                {
                    this.JunctionExists = true;
                    return (true);
                }
            }
            catch { }

            this.JunctionExists = false;
            return (false);
        }

        private void GetInternalDetails()
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(this.Volume);
                int numOfFiles = dInfo.EnumerateFiles().Count();
                int numOfDirectories = dInfo.EnumerateDirectories().Count();

                // Each top-level folder overwrites RootFolder, so after the loop it holds the last
                // folder visited. A folder with files directly inside is searched there. A folder
                // without files has each of its subfolders searched one level deeper, and
                // SubRootFolder likewise ends on the last one.
                foreach (DirectoryInfo subDir in dInfo.EnumerateDirectories())
                {
                    this.RootFolder = subDir.Name;
                    IEnumerable<FileInfo> fiList = subDir.EnumerateFiles();
                    IEnumerable<DirectoryInfo> diList = subDir.EnumerateDirectories();

                    try
                    {
                        if (fiList.Count() > 0)
                        {
                            ProcessFiList(fiList);
                        }
                        else
                        {
                            try
                            {
                                foreach (DirectoryInfo subSubDir in diList)
                                {
                                    {
                                        try
                                        {
                                            this.SubRootFolder = subSubDir.Name;
                                            fiList = subSubDir.EnumerateFiles();
                                            ProcessFiList(fiList);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // Runs even when the scan failed, so JunctionExists is set before the constructor
            // returns. If no manifest was read, the name tested is Unknown followed by four
            // underscores.
            this.TestIfJunctionExists();
        }

        private void ProcessFiList(IEnumerable<FileInfo> fiList)
        {
            try
            {
                foreach (FileInfo subsubDir in fiList)
                {
                    // An unreadable or malformed file is skipped, and the loop moves on to the
                    // next file.
                    try
                    {
                        // The comparison ignores case, so AppxManifest.xml matches in any casing.
                        if (subsubDir.Name.ToUpperInvariant().Equals("APPXMANIFEST.XML"))
                        {
                            XmlDocument manifestDoc = new XmlDocument();
                            using (StreamReader manifestReader = new StreamReader(subsubDir.FullName))
                            {
                                manifestDoc.Load(manifestReader);

                                // Every Identity element found is read, and each recognised
                                // attribute overwrites the earlier value. With several Identity
                                // elements, the last one wins per attribute; other attributes are
                                // ignored.
                                XmlNodeList IdentityNodeList = manifestDoc.GetElementsByTagName("Identity");
                                if (IdentityNodeList.Count > 0)
                                {
                                    foreach (XmlNode identityNode in IdentityNodeList)
                                    {
                                        foreach (XmlAttribute identityAttribute in identityNode.Attributes)
                                        {
                                            switch (identityAttribute.Name)
                                            {
                                                case "Name":
                                                    this.Manifest_Name = identityAttribute.Value;
                                                    break;
                                                case "Publisher":
                                                    this.Manifest_Publisher = identityAttribute.Value;
                                                    // The publisher id is derived from the publisher
                                                    // string at the same moment, so the two fields stay
                                                    // paired.
                                                    this.Manifest_PublisherId = Base32Encoding.ComputePublisherIdHash(this.Manifest_Publisher);
                                                    break;
                                                case "Version":
                                                    this.Manifest_Version = identityAttribute.Value;
                                                    break;
                                                case "ProcessorArchitecture":
                                                    this.Manifest_ProcessorArchitecture = identityAttribute.Value;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                manifestDoc = null;
                            }
                        }
                    }
                    catch (Exception e) { }
                }
            }
            catch { }
        }
    }
}
