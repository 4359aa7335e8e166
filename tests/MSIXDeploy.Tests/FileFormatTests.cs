/*
 * Checks that the file models read and write their XML faithfully. An app installer file parsed
 * from text is written back to the same string, and a new one built from scratch carries only the
 * values that were set. A shared package container file item is copied, edited and saved without
 * changing its source, and the publisher id hash gives a fixed expected value. The Load and Write
 * helpers turn text into an XmlDocument and an AppInstaller back into its OuterXml, so each test
 * compares models against plain strings.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using MSIXDeploy.SharedPackageContainer;
using Xunit;

namespace MSIXDeploy.Tests
{
    public class FileFormatTests
    {
        /// <summary>
        /// Uses the 2021 schema namespace and sets every section the first test asserts on: main
        /// bundle, optional packages, dependencies and update settings. The exact text also fixes
        /// attribute order and self-closing elements, which Write must reproduce for the round trip
        /// to pass.
        /// </summary>
        private const string AppInstallerXml =
            "<AppInstaller Uri=\"https://host/app.appinstaller\" Version=\"1.0.0.0\" xmlns=\"http://schemas.microsoft.com/appx/appinstaller/2021\">"
            + "<MainBundle Name=\"Contoso.App\" Publisher=\"CN=Contoso\" Version=\"2.0.0.0\" Uri=\"https://host/app.msixbundle\" />"
            + "<OptionalPackages><Bundle Name=\"Contoso.Extra\" Publisher=\"CN=Contoso\" Version=\"1.0.0.0\" Uri=\"https://host/extra.msixbundle\" /></OptionalPackages>"
            + "<Dependencies><Package Name=\"Contoso.Runtime\" Publisher=\"CN=Contoso\" Version=\"3.0.0.0\" ProcessorArchitecture=\"x64\" Uri=\"https://host/runtime.msix\" /></Dependencies>"
            + "<UpdateSettings><OnLaunch HoursBetweenUpdateChecks=\"12\" ShowPrompt=\"true\" UpdateBlocksActivation=\"true\" />"
            + "<ForceUpdateFromAnyVersion>true</ForceUpdateFromAnyVersion><AutomaticBackgroundTask /></UpdateSettings>"
            + "</AppInstaller>";

        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// A fresh XmlDocument has no declaration, so OuterXml holds just what WriteNode appended;
        /// that lets the first test compare it with AppInstallerXml character for character.
        /// </summary>
        private static string Write(AppInstaller.AppInstaller appInstaller)
        {
            XmlDocument doc = new XmlDocument();
            appInstaller.WriteNode(doc);
            return doc.OuterXml;
        }

        [Fact]
        public void AppInstaller_ReadAndWrittenBack_KeepsItsContent()
        {
            AppInstaller.AppInstaller appInstaller = new AppInstaller.AppInstaller(Load(AppInstallerXml).DocumentElement);

            Assert.Equal("Contoso.App", appInstaller.mainBundle.Name);
            Assert.Null(appInstaller.mainPackage);
            Assert.Equal("x64", appInstaller.dependencies.PackageList[0].ProcessorArchitecture);
            Assert.Equal("12", appInstaller.updateSettings.onLaunch.HoursBetweenUpdateChecks);
            Assert.Equal("true", appInstaller.updateSettings.forceUpdateFromAnyVersion.textvalue);
            Assert.NotNull(appInstaller.updateSettings.automaticBackgroundTask);
            // The written text must equal the input, so the writer keeps the 2021 namespace read
            // from the file instead of the one it uses for a new file.
            Assert.Equal(AppInstallerXml, Write(appInstaller));
        }

        [Fact]
        public void AppInstaller_NewWithMainPackage_WritesOnlyWhatWasSetAndNoEmptyAttribute()
        {
            AppInstaller.AppInstaller appInstaller = new AppInstaller.AppInstaller(null) { Uri = "https://host/new.appinstaller", Version = "1.0.0.0" };
            appInstaller.mainPackage = new AppInstaller.MainPackage(null) { Name = "Contoso.Tool", Publisher = "CN=Contoso", Version = "1.2.3.4", ProcessorArchitecture = "x86", Uri = "https://host/tool.msix" };
            appInstaller.updateSettings = new AppInstaller.UpdateSettings(null) { onLaunch = new AppInstaller.OnLaunch(null) { HoursBetweenUpdateChecks = "", ShowPrompt = "false" } };

            XElement written = XElement.Parse(Write(appInstaller));
            // An AppInstaller built from null is written in the 2018 namespace, unlike the 2021
            // one kept by the round trip above.
            XNamespace ns = "http://schemas.microsoft.com/appx/appinstaller/2018";

            Assert.Equal(ns + "AppInstaller", written.Name);
            Assert.Equal("x86", (string)written.Element(ns + "MainPackage").Attribute("ProcessorArchitecture"));
            XElement onLaunch = written.Element(ns + "UpdateSettings").Element(ns + "OnLaunch");
            // HoursBetweenUpdateChecks was set to an empty string and UpdateBlocksActivation was
            // never set, so both must be left out rather than written empty.
            Assert.Null(onLaunch.Attribute("HoursBetweenUpdateChecks"));
            Assert.Null(onLaunch.Attribute("UpdateBlocksActivation"));
            Assert.Null(written.Element(ns + "Dependencies"));
            Assert.Null(written.Element(ns + "MainBundle"));
        }

        [Fact]
        public void SharedPackageContainerFile_ClonedEditedAndSaved_LeavesTheOriginal()
        {
            string xml = "<AppSharedPackageContainer Name=\"Tools\"><PackageFamily Name=\"A_1\" /><PackageFamily Name=\"B_2\" /></AppSharedPackageContainer>";
            SharedPackageContainerFileItem original = new SharedPackageContainerFileItem
            {
                FullFilePath = Path.GetTempFileName(),
                RelativeFilePath = "[UncBase]\\tools.xml",
                appSharedPackageContainer = new AppSharedPackageContainer(Load(xml).DocumentElement),
            };

            SharedPackageContainerFileItem edited = new SharedPackageContainerFileItem();
            // CloneFrom must copy the container deeply: the rename and insert below go to the
            // copy's own objects, and the asserts on original show the source kept its name and
            // two families.
            edited.CloneFrom(original);
            edited.appSharedPackageContainer.Name = "Renamed";
            edited.appSharedPackageContainer.PackageFamilyList.Insert(0, new PackageFamily(null) { Name = "C_3" });
            edited.SaveFile();

            Assert.Equal("Tools", original.appSharedPackageContainer.Name);
            Assert.Equal(2, original.appSharedPackageContainer.PackageFamilyList.Count);
            XmlDocument saved = new XmlDocument();
            saved.Load(edited.FullFilePath);
            // SaveFile writes an XML declaration before the root element.
            Assert.IsType<XmlDeclaration>(saved.FirstChild);
            AppSharedPackageContainer reread = new AppSharedPackageContainer(saved.DocumentElement);
            Assert.Equal("Renamed", reread.Name);
            // Inserting at 0 shows that family order, the container's priority order, survives
            // saving and rereading.
            Assert.Equal(new[] { "C_3", "A_1", "B_2" }, reread.PackageFamilyList.ConvertAll(f => f.Name));
        }

        [Fact]
        public void PublisherId_MatchesTheKnownValue()
        {
            // The same hash is the family-name suffix expected in SharePackageTests, which uses
            // this publisher string.
            Assert.Equal("8wekyb3d8bbwe", Base32Encoding.ComputePublisherIdHash("CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US"));
        }
    }
}
