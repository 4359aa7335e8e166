/*
 * Builds small zip files on disk that look like MSIX packages and bundles, and checks what
 * UncPackageItem and UncBundleItem read from them. The checks cover identity, family name,
 * share-relative path, PSF use and bundle contents. Manifest and WriteZip are shared with
 * ShareStatsAndContainerTests.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace MSIXDeploy.Tests
{
    public class SharePackageTests
    {
        internal const string Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";

        internal static string Manifest(string name, string extraBody = "")
        {
            return "<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\">"
                + "<Identity Name=\"" + name + "\" Publisher=\"" + Publisher + "\" Version=\"1.2.3.4\" ProcessorArchitecture=\"x64\" />"
                + extraBody + "</Package>";
        }

        /// <summary>
        /// Writes a zip holding the given entries (name, text) into folder and returns its FileInfo.
        /// </summary>
        internal static FileInfo WriteZip(string folder, string fileName, params (string Name, string Text)[] entries)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            // Create mode lets only one entry be written at a time, so each writer is disposed
            // before the next entry is made. Disposing the archive writes the zip directory that
            // readers need.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach ((string name, string text) in entries)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
            }
            return new FileInfo(path);
        }

        [Fact]
        public void UncPackageItem_ReadsIdentityFamilyAndPsf()
        {
            string share = Directory.CreateTempSubdirectory().FullName;
            FileInfo plain = WriteZip(Path.Combine(share, "sub"), "plain.msix", ("AppxManifest.xml", Manifest("Contoso.Plain")));
            FileInfo psf = WriteZip(share, "psf.msix", ("AppxManifest.xml", Manifest("Contoso.Psf")), ("PsfLauncher64.exe", "x"));

            UncPackageItem plainItem = new UncPackageItem(plain, share);
            UncPackageItem psfItem = new UncPackageItem(psf, share);

            Assert.Equal(("Contoso.Plain", Publisher, "1.2.3.4", "x64"), (plainItem.Manifest_Name, plainItem.Manifest_Publisher, plainItem.Manifest_Version, plainItem.Manifest_ProcessorArchitecture));
            Assert.Equal("Contoso.Plain_8wekyb3d8bbwe", plainItem.PackageFamilyName);
            // UncPackageItem cuts the share path off the front of the full name, so the separator
            // after it stays. For example, share + sub + plain.msix becomes [UncBase], separator,
            // sub, separator, plain.msix.
            Assert.Equal("[UncBase]" + Path.DirectorySeparatorChar + "sub" + Path.DirectorySeparatorChar + "plain.msix", plainItem.PackageRelativePath);
            Assert.False(plainItem.UsesPsf);
            Assert.True(psfItem.UsesPsf);
        }

        [Fact]
        public void UncBundleItem_ReadsIdentityAndPackages()
        {
            string share = Directory.CreateTempSubdirectory().FullName;
            string bundleManifest = "<Bundle xmlns=\"http://schemas.microsoft.com/appx/2013/bundle\">"
                + "<Identity Name=\"Contoso.Suite\" Publisher=\"CN=Contoso\" Version=\"5.0.0.0\" />"
                + "<Packages><Package Type=\"application\" Version=\"5.0.0.0\" Architecture=\"x64\" FileName=\"Suite_x64.msix\" /></Packages></Bundle>";
            // The bundle manifest sits under AppxMetadata, and the archive also holds the one
            // package file that the manifest names.
            FileInfo bundle = WriteZip(share, "suite.appxbundle", ("AppxMetadata/AppxBundleManifest.xml", bundleManifest), ("Suite_x64.msix", "x"));

            UncBundleItem item = new UncBundleItem(bundle, share);

            Assert.Equal(("Contoso.Suite", "CN=Contoso", "5.0.0.0"), (item.Manifest_Name, item.Manifest_Publisher, item.Manifest_Version));
            Assert.True(item.IsMSIXBundle);
            Assert.Equal("x64", Assert.Single(item.BundlePackageItemList).Architecture);
            // IngredientCount is 2 for this archive of two entries, while the manifest lists a
            // single package.
            Assert.Equal(2, item.IngredientCount);
        }
    }
}
