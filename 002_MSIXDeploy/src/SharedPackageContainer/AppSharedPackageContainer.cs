using System.Collections.Generic;
using System.Xml;

namespace MSIXDeploy.SharedPackageContainer
{
    /// <summary>
    /// A shared package container file: &lt;AppSharedPackageContainer Name="…"&gt; holding one
    /// &lt;PackageFamily Name="…"/&gt; per family, in priority order. A null node gives a new, empty
    /// container.
    /// </summary>
    public class AppSharedPackageContainer
    {
        public string Name { get; set; }
        public List<PackageFamily> PackageFamilyList { get; set; } = new List<PackageFamily>();

        public AppSharedPackageContainer(XmlNode node)
        {
            if (node == null) return;
            Name = node.Attributes?["Name"]?.Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == "PackageFamily") PackageFamilyList.Add(new PackageFamily(child));
            }
        }

        public AppSharedPackageContainer DeepClone()
        {
            AppSharedPackageContainer clone = new AppSharedPackageContainer(null) { Name = Name };
            PackageFamilyList.ForEach(family => clone.PackageFamilyList.Add(new PackageFamily(null) { Name = family.Name }));
            return clone;
        }

        /// <summary>
        /// Appends the container element, with its families, to the document.
        /// </summary>
        public void WriteNode(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("AppSharedPackageContainer");
            element.SetAttribute("Name", Name ?? "");
            foreach (PackageFamily family in PackageFamilyList)
            {
                XmlElement familyElement = doc.CreateElement("PackageFamily");
                familyElement.SetAttribute("Name", family.Name ?? "");
                element.AppendChild(familyElement);
            }
            doc.AppendChild(element);
        }
    }

    public class PackageFamily
    {
        public string Name { get; set; }

        public PackageFamily(XmlNode node)
        {
            Name = node?.Attributes?["Name"]?.Value;
        }
    }
}
