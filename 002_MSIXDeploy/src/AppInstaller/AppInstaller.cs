/*
 * Reads an .appinstaller XML document into an object tree and writes that tree back out. The
 * AppInstaller constructor goes through the direct children of the root and hands each known
 * element to its class; each class reads its own attributes or children. The WriteNode methods
 * then rebuild the same elements in a fixed order. Bundle and Package share their attribute
 * handling, and the subclass supplies the element name. The three package sections share one
 * list-based class. The internal Xml helper reads attributes even when a node or attribute is
 * missing, skips empty values when writing, and creates each child element in its parent's
 * namespace.
 */
using System.Collections.Generic;
using System.Xml;

namespace MSIXDeploy.AppInstaller
{
    /// <summary>
    /// The root of an .appinstaller file. Each class of this schema is built from its element
    /// (null gives a new, empty one) and writes the same element back with WriteNode; children are
    /// written in the root's XML namespace.
    /// </summary>
    public class AppInstaller
    {
        /// <summary>
        /// The namespace used for a tree built from null; when a node is read, it is replaced by
        /// that node's namespace, so writing back keeps the namespace of the file that was read.
        /// </summary>
        private readonly string _namespace = "http://schemas.microsoft.com/appx/appinstaller/2018";

        public string Uri { get; set; }
        public string Version { get; set; }
        public MainBundle mainBundle { get; set; }
        public MainPackage mainPackage { get; set; }
        public OptionalPackages optionalPackages { get; set; }
        public RelatedPackages relatedPackages { get; set; }
        public Dependencies dependencies { get; set; }
        public UpdateSettings updateSettings { get; set; }

        public AppInstaller(XmlNode node)
        {
            // With a null node every property stays null, and WriteNode then writes only an empty
            // root element in the default namespace.
            if (node == null) return;
            _namespace = node.NamespaceURI;
            Uri = Xml.Attribute(node, "Uri");
            Version = Xml.Attribute(node, "Version");
            // Only direct children are examined. Unknown element names are ignored, so they are
            // lost on writing, and when an element repeats, the last one read wins.
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.LocalName)
                {
                    case "MainBundle":
                        mainBundle = new MainBundle(child);
                        break;
                    case "MainPackage":
                        mainPackage = new MainPackage(child);
                        break;
                    case "OptionalPackages":
                        optionalPackages = new OptionalPackages(child);
                        break;
                    case "RelatedPackages":
                        relatedPackages = new RelatedPackages(child);
                        break;
                    case "Dependencies":
                        dependencies = new Dependencies(child);
                        break;
                    case "UpdateSettings":
                        updateSettings = new UpdateSettings(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Appends the AppInstaller element, with everything under it, to the document.
        /// </summary>
        public void WriteNode(XmlDocument doc)
        {
            // The root is appended straight to the document, and an XmlDocument allows only one
            // document element, so the document passed in must not already have a root.
            XmlElement element = doc.CreateElement("AppInstaller", _namespace);
            doc.AppendChild(element);
            Xml.SetAttribute(element, "Uri", Uri);
            Xml.SetAttribute(element, "Version", Version);
            // Sections are written in this fixed order whatever their order in the input file; a
            // section left null is not written.
            mainBundle?.WriteNode(element);
            mainPackage?.WriteNode(element);
            optionalPackages?.WriteNode(element);
            relatedPackages?.WriteNode(element);
            dependencies?.WriteNode(element);
            updateSettings?.WriteNode(element);
        }
    }

    /// <summary>
    /// Holds the four attributes shared by bundle and package elements; with a null node all of
    /// them read as null.
    /// </summary>
    public class Bundle
    {
        private readonly string _elementName;

        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string Uri { get; set; }

        /// <summary>
        /// The public constructor fixes the element name as Bundle; the protected one lets
        /// MainBundle and the package classes supply their own.
        /// </summary>
        public Bundle(XmlNode node) : this(node, "Bundle")
        {
        }

        protected Bundle(XmlNode node, string elementName)
        {
            _elementName = elementName;
            Name = Xml.Attribute(node, "Name");
            Publisher = Xml.Attribute(node, "Publisher");
            Version = Xml.Attribute(node, "Version");
            Uri = Xml.Attribute(node, "Uri");
        }

        /// <summary>
        /// Attributes are written as Name, Publisher, Version, then any extra attributes from a
        /// subclass, then Uri; any of them that is null or empty is left out.
        /// </summary>
        public void WriteNode(XmlElement parent)
        {
            XmlElement element = Xml.AppendElement(parent, _elementName);
            Xml.SetAttribute(element, "Name", Name);
            Xml.SetAttribute(element, "Publisher", Publisher);
            Xml.SetAttribute(element, "Version", Version);
            WriteMoreAttributes(element);
            Xml.SetAttribute(element, "Uri", Uri);
        }

        /// <summary>
        /// Called between Version and Uri, so attributes added by a subclass land in that position.
        /// </summary>
        protected virtual void WriteMoreAttributes(XmlElement element)
        {
        }
    }

    public class MainBundle : Bundle
    {
        public MainBundle(XmlNode node) : base(node, "MainBundle")
        {
        }
    }

    /// <summary>
    /// Adds ProcessorArchitecture to the Bundle attributes; its override places that attribute
    /// after Version and before Uri.
    /// </summary>
    public class Package : Bundle
    {
        public string ProcessorArchitecture { get; set; }

        public Package(XmlNode node) : this(node, "Package")
        {
        }

        protected Package(XmlNode node, string elementName) : base(node, elementName)
        {
            ProcessorArchitecture = Xml.Attribute(node, "ProcessorArchitecture");
        }

        protected override void WriteMoreAttributes(XmlElement element)
        {
            Xml.SetAttribute(element, "ProcessorArchitecture", ProcessorArchitecture);
        }
    }

    public class MainPackage : Package
    {
        public MainPackage(XmlNode node) : base(node, "MainPackage")
        {
        }
    }

    /// <summary>
    /// A section holding Bundle and Package elements; on writing, the bundles come first.
    /// </summary>
    public class PackageSection
    {
        /// <summary>
        /// The element name written by WriteNode, supplied by each subclass.
        /// </summary>
        private readonly string _elementName;

        public List<Bundle> BundleList { get; set; } = new List<Bundle>();
        public List<Package> PackageList { get; set; } = new List<Package>();

        /// <summary>
        /// Protected, so only the three named sections create it. A null node gives empty lists,
        /// and WriteNode still writes the section element with no children.
        /// </summary>
        protected PackageSection(XmlNode node, string elementName)
        {
            _elementName = elementName;
            if (node == null) return;
            // Bundle and Package children kept in separate lists lose their order relative to each
            // other: input Package, Bundle, Package is written back as Bundle, Package, Package.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == "Bundle") BundleList.Add(new Bundle(child));
                if (child.LocalName == "Package") PackageList.Add(new Package(child));
            }
        }

        public void WriteNode(XmlElement parent)
        {
            XmlElement element = Xml.AppendElement(parent, _elementName);
            BundleList.ForEach(bundle => bundle.WriteNode(element));
            PackageList.ForEach(package => package.WriteNode(element));
        }
    }

    public class OptionalPackages : PackageSection
    {
        public OptionalPackages(XmlNode node) : base(node, "OptionalPackages")
        {
        }
    }

    public class RelatedPackages : PackageSection
    {
        public RelatedPackages(XmlNode node) : base(node, "RelatedPackages")
        {
        }
    }

    public class Dependencies : PackageSection
    {
        public Dependencies(XmlNode node) : base(node, "Dependencies")
        {
        }
    }

    public class UpdateSettings
    {
        /// <summary>
        /// Each setting stays null when its element is absent, and a null setting is not written.
        /// </summary>
        public OnLaunch onLaunch { get; set; }
        public ForceUpdateFromAnyVersion forceUpdateFromAnyVersion { get; set; }
        public AutomaticBackgroundTask automaticBackgroundTask { get; set; }

        public UpdateSettings(XmlNode node)
        {
            // A null node leaves all three settings null, and writing then produces an empty
            // UpdateSettings element.
            if (node == null) return;
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.LocalName)
                {
                    case "OnLaunch":
                        onLaunch = new OnLaunch(child);
                        break;
                    case "ForceUpdateFromAnyVersion":
                        forceUpdateFromAnyVersion = new ForceUpdateFromAnyVersion(child);
                        break;
                    case "AutomaticBackgroundTask":
                        automaticBackgroundTask = new AutomaticBackgroundTask(child);
                        break;
                }
            }
        }

        public void WriteNode(XmlElement parent)
        {
            XmlElement element = Xml.AppendElement(parent, "UpdateSettings");
            onLaunch?.WriteNode(element);
            forceUpdateFromAnyVersion?.WriteNode(element);
            automaticBackgroundTask?.WriteNode(element);
        }
    }

    public class OnLaunch
    {
        public string HoursBetweenUpdateChecks { get; set; }
        public string ShowPrompt { get; set; }
        public string UpdateBlocksActivation { get; set; }

        /// <summary>
        /// Values are kept as the strings found in the file, with no parsing, so they are written
        /// back exactly as read; a missing attribute reads as null and is left out on writing.
        /// </summary>
        public OnLaunch(XmlNode node)
        {
            HoursBetweenUpdateChecks = Xml.Attribute(node, "HoursBetweenUpdateChecks");
            ShowPrompt = Xml.Attribute(node, "ShowPrompt");
            UpdateBlocksActivation = Xml.Attribute(node, "UpdateBlocksActivation");
        }

        public void WriteNode(XmlElement parent)
        {
            XmlElement element = Xml.AppendElement(parent, "OnLaunch");
            Xml.SetAttribute(element, "HoursBetweenUpdateChecks", HoursBetweenUpdateChecks);
            Xml.SetAttribute(element, "ShowPrompt", ShowPrompt);
            Xml.SetAttribute(element, "UpdateBlocksActivation", UpdateBlocksActivation);
        }
    }

    public class ForceUpdateFromAnyVersion
    {
        public string textvalue { get; set; }

        public ForceUpdateFromAnyVersion(XmlNode node)
        {
            // InnerText joins the text of any nested elements into one string; a null node gives
            // null, which is written as an empty element.
            textvalue = node?.InnerText;
        }

        public void WriteNode(XmlElement parent)
        {
            Xml.AppendElement(parent, "ForceUpdateFromAnyVersion").InnerText = textvalue ?? "";
        }
    }

    public class AutomaticBackgroundTask
    {
        /// <summary>
        /// The node is not read, since the element holds no data here; writing always produces an
        /// empty element.
        /// </summary>
        public AutomaticBackgroundTask(XmlNode node)
        {
        }

        public void WriteNode(XmlElement parent)
        {
            Xml.AppendElement(parent, "AutomaticBackgroundTask");
        }
    }

    internal static class Xml
    {
        internal static string Attribute(XmlNode node, string name)
        {
            // Gives null when the node is null, when it has no attribute collection, or when the
            // attribute is missing.
            return node?.Attributes?[name]?.Value;
        }

        /// <summary>
        /// A null or empty value writes no attribute.
        /// </summary>
        internal static void SetAttribute(XmlElement element, string name, string value)
        {
            // An attribute read as an empty string is therefore dropped when the tree is written
            // back.
            if (!string.IsNullOrEmpty(value)) element.SetAttribute(name, value);
        }

        internal static XmlElement AppendElement(XmlElement parent, string name)
        {
            // The child is created in its parent's namespace URI, so the whole tree stays in the
            // namespace chosen at the root.
            XmlElement element = parent.OwnerDocument.CreateElement(name, parent.NamespaceURI);
            parent.AppendChild(element);
            return element;
        }
    }
}
